using Castle.MicroKernel.Registration;
using CardProduction.PrintingServer;
using UI.Common;
using ZalvaZo.Cloud.BL;
using ZalvaZo.Common;
using ZalvaZo.Common.Logging;
using ZalvaZo.Common.Variables;

namespace CardProduction
{
    public static class DIConfig
    {
        /// <summary>
        /// Fills a new container with the services of the print server and the cloud client, and
        /// makes it DIContainer.Instance. The print server is one instance; an IHttpService is made
        /// per call with its webServerUrl and authToken.
        /// </summary>
        public static void Configure(FormMain form)
        {
            var globals = new Globals();
            // MainController reads the auth token from this header.
            globals.Set(Variables.AUTH_COOKIE_NAME, "CloudAuth");

            var container = new DIContainer();
            container.Register(
                Component.For<IPrintServer>().ImplementedBy<PrintServer>(),
                Component.For<ICardProductionApp>().Instance(form),
                Component.For<IVariableProvider, IGlobals>().Instance(globals),
                Component.For<IProjectStore>().ImplementedBy<ProjectStore>(),
                Component.For<IHttpService>().ImplementedBy<HttpService>().LifestyleTransient(),
                Component.For<ILogger>().ImplementedBy<Log4NetLogger>());
            DIContainer.Instance = container;
        }
    }
}
