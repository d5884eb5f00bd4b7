// Stand-in for the maker's ProductionPrintLog library (ProductionLogWriter): the production log of
// a project, written through the program's log.
namespace ProductionPrintLog
{
    public class ProductionLogWriter
    {
        private readonly string projectName;
        private readonly string userName;
        private readonly global::Common.ProjectConnectionSettings connectionSettings;

        /// <summary>Logs that the user starts production of the project.</summary>
        public ProductionLogWriter(string projectName, string userName, global::Common.ProjectConnectionSettings connectionSettings)
        {
            this.projectName = projectName;
            this.userName = userName;
            this.connectionSettings = connectionSettings;
            global::Common.Logger.Instance.InfoFormat("Production of project '{0}' started by '{1}'", projectName, userName);
        }
    }
}
