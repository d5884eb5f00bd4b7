using ZalvaZo.Cloud.BL;
using ZalvaZo.Cloud.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CardProduction.Properties;
using UI.Common;
using System.Diagnostics;
using System.Windows.Forms;
using ZalvaZo.Common;
using ZalvaZo.Common.Variables;
using System.IO;
using ZalvaZo.Common.Logging;
using System.Threading;
using System.Reflection;
using System.ServiceModel.Channels;
using Message = System.ServiceModel.Channels.Message;
using System.Drawing;
using System.Drawing.Imaging;
using ZalvaZo.Common.Extensions;
using System.Web.Http;
using System.Web.Http.SelfHost;
using System.Net.Http.Formatting;
using System.Net.Http;
using AForge.Imaging.Filters;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using BLM;
using CardPrinter;
using BL;


namespace CardProduction.PrintingServer
{
    public class PrintServer : IPrintServer
    {
        IVariableProvider variables;
        FormTakePicture formTakePicture;
        HttpSelfHostServer server;
        ICardProductionApp app;
        CloudProject lastOpenedProject;
        ProjectSettings projectSettings;

        /// <summary>
        /// Self-host configuration that switches the binding to transport security, so it expects
        /// an https base address.
        /// </summary>
        class MyHttpsSelfHostConfiguration : HttpSelfHostConfiguration
        {
            public MyHttpsSelfHostConfiguration(string baseAddress) :
                base(baseAddress)
            {
            }

            public MyHttpsSelfHostConfiguration(Uri baseAddress) : base(baseAddress)
            {
            }

            protected override System.ServiceModel.Channels.BindingParameterCollection OnConfigureBinding(
                System.Web.Http.SelfHost.Channels.HttpBinding httpBinding)
            {
                // Transport mode is set before the base call so the binding parameters built by
                // the base already carry it.
                httpBinding.Security.Mode =
                    System.Web.Http.SelfHost.Channels.HttpBindingSecurityMode.Transport;

                return base.OnConfigureBinding(httpBinding);
            }
        }

        /// <summary>
        /// Under Mono the HTTP channel asks the message encoder whether it takes a request's content
        /// type also when the request has none (a POST with an empty body, as a web client sends one
        /// whose values are all in the query string). The self-host's encoder refuses a missing one
        /// with an exception, and Mono then leaves the request unanswered and stops that receive.
        /// This encoder takes such a request to the self-host's encoder as it is.
        /// </summary>
        class RequestWithoutContentTypeEncoder : MessageEncoder
        {
            readonly MessageEncoder encoder;

            public RequestWithoutContentTypeEncoder(MessageEncoder encoder)
            {
                this.encoder = encoder;
            }

            public override string ContentType => encoder.ContentType;

            public override string MediaType => encoder.MediaType;

            public override MessageVersion MessageVersion => encoder.MessageVersion;

            public override bool IsContentTypeSupported(string contentType) => contentType == null || encoder.IsContentTypeSupported(contentType);

            public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType) =>
                encoder.ReadMessage(buffer, bufferManager, contentType);

            public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType) =>
                encoder.ReadMessage(stream, maxSizeOfHeaders, contentType);

            public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset) =>
                encoder.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);

            public override void WriteMessage(Message message, Stream stream) => encoder.WriteMessage(message, stream);
        }

        public PrintServer(IVariableProvider variables)
        {
            this.variables = variables;
            this.app = null;
        }

        async Task IPrintServer.Start()
        {
            // MaxReceivedMessageSize is raised to int.MaxValue so large request bodies, such as
            // images, are not rejected by the default limit.
            var config =
                new HttpSelfHostConfiguration("http://localhost:" + CardProduction.Properties.Settings.Default.PrintServerPort)
                {
                    MaxReceivedMessageSize = int.MaxValue,
                    // Under Mono the self-host waits for this many requests at once, each wait
                    // holding a pool thread (also after the server closes), and a request the
                    // program keeps waiting (a TakePicture whose picture is not taken) keeps its
                    // place until the program restarts. With the default (100 per processor) the
                    // pool grows for minutes and requests stall; 16 keep the threads level and
                    // leave room for the other requests beside 15 such waiting ones.
                    MaxConcurrentRequests = 16
                };

            // Any URL of up to two segments maps to MainController: the first names the action,
            // Main when absent, and the second is an optional id.
            config.Routes.MapHttpRoute("API Default", "{action}/{id}", new { controller = "Main", action = "Main", id = RouteParameter.Optional });

            config.Filters.Add(new CloudExceptionFilterAttribute());

            server = new HttpSelfHostServer(config);
            Task open = server.OpenAsync();
            await Task.WhenAny(open).ConfigureAwait(false);

            // Mono's race: its channel listener may end the self-host's first accept on a pool
            // thread before BeginAcceptChannel has the accept's result, which it then finds null;
            // the open fails there with a NullReferenceException while the accept goes on and the
            // server listens. Such an open counts as opened; any other failure is thrown.
            if (!(open.Exception?.InnerException is NullReferenceException race && race.TargetSite?.Name == "BeginAcceptChannel"))
            {
                await open.ConfigureAwait(false);
            }

            // The opened listener wraps Mono's HTTP channel listener, which holds the encoder it
            // reads each request with; a listener without such a property is left as it is.
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            object listener = typeof(HttpSelfHostServer).GetField("_listener", hidden)?.GetValue(server);
            object httpListener = listener?.GetType().GetField("_innerChannelListener", hidden)?.GetValue(listener);
            PropertyInfo encoder = httpListener?.GetType().GetProperty("MessageEncoder", hidden);
            encoder?.SetValue(httpListener, new RequestWithoutContentTypeEncoder((MessageEncoder)encoder.GetValue(httpListener)));
        }

        /// <summary>
        /// Reuses the cached project while the id matches; a different id fetches it from the
        /// server and reopens its "Production_ServerMode" settings.
        /// </summary>
        private CloudProject OpenProject(String webServerUrl, String authToken, int projectId)
        {
            if (lastOpenedProject == null ||
                lastOpenedProject.ID != projectId)
            {
                var projectStore = DIContainer.Instance.Resolve<IProjectStore>();
                var oldProject = lastOpenedProject;
                var oldProjectSettings = projectSettings;

                var project = projectStore.OpenProjectFromServer(webServerUrl, authToken, projectId);
                projectSettings = ProjectSettings.Open(project.ManifestFilePath, "Production_ServerMode");
                lastOpenedProject = project;

                // The previous settings are saved only after the new project opened, so a failed
                // open leaves the old project and settings current.
                if (oldProjectSettings != null)
                {
                    oldProjectSettings.Save();
                }
            }

            return lastOpenedProject;
        }

        private void LoadMember(String webServerUrl, String authToken, int projectId, String cardType, String ssn)
        {
            var project = OpenProject(webServerUrl, authToken, projectId);

            PrintDetailsDTO data;

            // The service instance is created per call with this URL and token, and is disposed
            // when the request ends.
            using (var httpService = DIContainer.Instance.Resolve<IHttpService>(new { webServerUrl, authToken }))
            {
                String qparams;
                using (var queryParams = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                new KeyValuePair<string, string>("cardType", cardType),
                new KeyValuePair<string, string>("lastModified", project.LastModified.ToISOString())
                }))
                {
                    // FormUrlEncodedContent is used only to escape the card type and timestamp
                    // into a query string; the content is disposed once read.
                    qparams = queryParams.ReadAsStringAsync().Result;
                }
                data = httpService.Get<PrintDetailsDTO>(
                    String.Format("api/print/GetDetails/{0}?{1}",
                    ssn, qparams));
            }

            LoadMember(project, data, cardType);
        }

        void LoadMember(String webServerUrl, String authToken, int projectId, int cardId)
        {
            var project = OpenProject(webServerUrl, authToken, projectId);

            PrintDetailsDTO data;

            using (var httpService = DIContainer.Instance.Resolve<IHttpService>(new { webServerUrl, authToken }))
            {
                // The server receives the local project's last-modified time as a query value.
                data = httpService.Get<PrintDetailsDTO>("api/print/GetDetailsByCardID/" + cardId + "?lastModified=" + project.LastModified.ToISOString());
            }

            // The card type comes from the server response, because only the card id is known
            // here.
            LoadMember(project, data, data.Card.CardType);
        }

        /// <summary>
        /// Resolved lazily on first use rather than in the constructor, which sets it to null.
        /// </summary>
        ICardProductionApp App
        {
            get
            {
                if (this.app == null)
                {
                    this.app = DIContainer.Instance.Resolve<ICardProductionApp>();
                }

                return this.app;
            }
        }

        /// <summary>
        /// Order matters: project data and image are updated first, then the card design is loaded,
        /// and only then are member fields mapped and loaded into it.
        /// </summary>
        void LoadMember(CloudProject cloudProject, PrintDetailsDTO printDetails, String cardType)
        {
            cloudProject.Update(printDetails.Project);
            cloudProject.UpdateImage(cardType, printDetails.Member);
            var cloudCard = cloudProject.GetCardByID(cardType);
            String cardPath = cloudCard.FilePath;

            // When the project could not be ensured as loaded, the cached picture form is dropped
            // so the next TakePicture builds a new one from current settings.
            if (App.EnsureProjectIsLoaded(cardPath, cloudProject, false) == false)
            {
                formTakePicture = null;
            }

            var fields = cloudProject.MapMember(printDetails);

            App.LoadData(fields);
        }

        void IPrintServer.Print(String webServerUrl, String authToken, int projectId, int cardId)
        {
            LoadMember(webServerUrl, authToken, projectId, cardId);
            if (!App.PrintFast())
            {
                throw new Exception("The card was not printed");
            }
        }

        /// <summary>
        /// Returns false when the card was not printed or on any exception instead of throwing; each
        /// step is appended to log.log in the working directory.
        /// </summary>
        bool IPrintServer.PrintMember(string projectFilePath, Dictionary<string, object> fields)
        {
            try
            {
                File.AppendAllText("log.log", "Before EnsureProjectIsLoaded : projectFilePath- " + projectFilePath + Environment.NewLine);
                App.EnsureProjectIsLoaded(projectFilePath, null, true);
                File.AppendAllText("log.log", "After EnsureProjectIsLoaded : projectFilePath- " + projectFilePath + Environment.NewLine);
                File.AppendAllText("log.log", "fields : Count- " + fields.Count);
                foreach (var item in fields)
                {
                    File.AppendAllText("log.log", "\t" + item.Key + "-" + item.Value + Environment.NewLine);
                }
                App.LoadData(fields);
                File.AppendAllText("log.log", "After LoadData" + Environment.NewLine);
                File.AppendAllText("log.log", "Before PrintFast : " + Environment.NewLine);
                bool printed = App.PrintFast();
                File.AppendAllText("log.log", "After PrintFast : " + Environment.NewLine);
                return printed;
            }
            catch (Exception ex)
            {
                File.AppendAllText("log.log", Environment.NewLine + " ERROR : " + ex.StackTrace);
                return false;
            }
        }

        Bitmap[] IPrintServer.Preview(String webServerUrl, String authToken, int projectId, String cardName, String ssn)
        {
            LoadMember(webServerUrl, authToken, projectId, cardName, ssn);
            return App.GetCardPreview();
        }


        /// <summary>
        /// Blocks the calling thread until the picture form reports a result; returns true when an
        /// image was taken, and rethrows any upload error here.
        /// </summary>
        bool IPrintServer.TakePicture(String webServerUrl, String authToken, int projectId, String ssn)
        {
            object ev = new object();
            Exception err = null;
            bool taken = false;
            bool done = false;

            // Send runs the block on the UI thread and waits for it, so the form is created and
            // shown from that thread.
            Program.SynchronizationContext.Send((_ =>
            {
                OpenProject(webServerUrl, authToken, projectId);

                // The form is reused across calls and only its image is reset.
                if (formTakePicture == null)
                {
                    formTakePicture = new FormTakePicture(projectSettings);
                    formTakePicture.TopLevel = true;
                    formTakePicture.TopMost = true;
                }
                else
                {
                    formTakePicture.ResetImage();
                }

                formTakePicture.Hide();
                // Replaced on each call so the callback captures this call's url, token, ssn and
                // wait object.
                formTakePicture.Closed = (Image image) =>
                {
                    try
                    {

                        if (image != null)
                        {
                            // Set before the upload, so an image that fails to upload still counts
                            // as taken, and the error is thrown as well.
                            taken = true;
                            using (var httpService = DIContainer.Instance.Resolve<IHttpService>(new { webServerUrl, authToken }))
                            {
                                var request = new UpdateImageRequestDTO
                                {
                                    Image = image.GetImageBytes()
                                };
                                httpService.Post<UpdateImageRequestDTO, UpdateImageResponseDTO>("api/member/UpdateImage/" + ssn, request);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        err = ex;
                    }
                    finally
                    {
                        lock (ev)
                        {
                            done = true;
                            Monitor.PulseAll(ev);
                        }
                    }
                };
                formTakePicture.RunTwain(true);
            }), null);

            lock (ev)
            {
                // Waits for the pulse from the Closed callback unless it came already (the form
                // may close before this thread gets here); the lock on ev is released while
                // waiting.
                while (!done)
                {
                    Monitor.Wait(ev);
                }

                if (err != null)
                {
                    throw err;
                }
            }
            return taken;
        }
    }
}
