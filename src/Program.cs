/*
 * Starts the desktop application: it sets up log4net, names the UI thread and prunes old logs,
 * then configures Windows Forms, reads the command-line switches, captures a synchronization
 * context and builds the main form. The PrintServerMode setting decides whether the message loop
 * shows that form or runs with no form at all. The automation server starts only when "/remote" is
 * passed. An exception that reaches the catch is logged and shown in an error box.
 */
using System;
using System.Windows.Forms;
using log4net;
using System.Threading;
using Common;

namespace CardProduction
{
    internal static class Program
    {
        /// <summary>
        /// Assigned once in Main, after Windows Forms is configured and before the main form is
        /// built; read through the read-only property below.
        /// </summary>
        private static SynchronizationContext syncContext;
        public static bool PrintServerMode;
                
        public static SynchronizationContext SynchronizationContext {
            get { return syncContext; }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();
            Thread.CurrentThread.Name = "UI Thread";
            ILog log = Logger.Instance;
            Helpers.DeleteOldLogFiles(log);
            log.Info("Log started");
            Helpers.DumpAppDetails(log);
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.AddMessageFilter(ShortcutsManager.Instance);
                // Windows Forms requires this call before any window is created, so it must stay
                // ahead of the splash screen and the main form.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                CommandLineOptions options = ParseCommandLineOptions(args, log);
                syncContext = new WindowsFormsSynchronizationContext();
                PrintServerMode = Properties.Settings.Default.PrintServerMode;
                UI.Common.FormSplash2.Open();
                FormMain form = new FormMain();
                form.Init();
                if (options.EnableAutomationServer)
                    AutomationServer.Start(form, options.ServerName, options.ServerPort);
                if (PrintServerMode)
                {
                    // With no form, the loop keeps running until Application.Exit is called; the
                    // initialized form is not shown by this call.
                    Application.Run();
                }
                else
                {
                    Application.Run(form);
                }
                log.Info("Log ended");                
            }
            catch (Exception ex)
            {
                log.Debug("Unhandled exception at main method");
                log.Debug(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(null, ex, true);
            }
        }
        /// <summary>
        /// Matching is case-sensitive, unknown arguments are ignored, and a repeated switch
        /// overrides the earlier one.
        /// </summary>
        private static CommandLineOptions ParseCommandLineOptions(string[] args, ILog log)
        {
            CommandLineOptions options = new CommandLineOptions();
            options.EnableAutomationServer = false;
            options.ServerName = "CardProductionServer";
            options.ServerPort = 12345;
            foreach (string arg in args)
            {
                if (arg == "/remote")
                {
                    options.EnableAutomationServer = true;
                }
                else if (arg.StartsWith("/serverName="))
                {
                    options.ServerName = arg.Substring("/serverName=".Length);
                }
                else if (arg.StartsWith("/serverPort="))
                {
                    // "/serverPort=8080" gives 8080; a non-numeric value makes int.Parse throw,
                    // and Main's catch handles it.
                    options.ServerPort = int.Parse(arg.Substring("/serverPort=".Length));
                }
            }
            return options;
        }
    }

    class CommandLineOptions{
        public bool EnableAutomationServer { get; set; }
        public string ServerName{get;set;}
        public int ServerPort{get;set;}
    }
}
