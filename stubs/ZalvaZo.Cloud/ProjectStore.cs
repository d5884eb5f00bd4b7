// Stand-in for the maker's ZalvaZo.Cloud.BL library (IProjectStore): downloads a cloud project
// into a local folder.
using System;
using System.IO;
using ZalvaZo.Cloud.Protocol;
using ZalvaZo.Common;

namespace ZalvaZo.Cloud.BL
{
    public interface IProjectStore
    {
        CloudProject OpenProjectFromServer(string webServerUrl, string authToken, int projectId);
    }

    public class ProjectStore : IProjectStore
    {
        /// <summary>
        /// The project is kept under LocalApplicationData/CardProduction/CloudProjects/host_port/id.
        /// </summary>
        public CloudProject OpenProjectFromServer(string webServerUrl, string authToken, int projectId)
        {
            ProjectDTO project;
            using (var httpService = DIContainer.Instance.Resolve<IHttpService>(new { webServerUrl, authToken }))
            {
                project = httpService.Get<ProjectDTO>("api/project/Download/" + projectId);
            }

            var server = new Uri(webServerUrl);
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "CardProduction", "CloudProjects", server.Host + "_" + server.Port, projectId.ToString());
            var cloudProject = new CloudProject(directory);
            cloudProject.Update(project);
            return cloudProject;
        }
    }
}
