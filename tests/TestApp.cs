using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Common.Licensing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CardProduction.Tests
{
    /// <summary>
    /// Starts the program's main window as Program.Main does, behind the licence check: the test's
    /// own call installs a licence first. All window work runs on one UI thread.
    /// </summary>
    public static class TestApp
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static TestApp()
        {
            string home = Path.Combine(Path.GetTempPath(), "CardProductionTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            var thread = new Thread(() =>
            {
                foreach (Action a in work.GetConsumingEnumerable()) a();
            }) { IsBackground = true, Name = "UI Thread" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>Runs the action on the UI thread and waits for it; its exception is rethrown here.</summary>
        public static void Run(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) throw new Exception(error.Message, error);
        }

        public static void InstallLicense()
        {
            LicenseManager.Current.Install(new License { UserCompany = "Test Company", Databases = { "sqlite" } });
        }

        /// <summary>Builds the main window in desktop mode, runs Init and shows it (on the UI thread).</summary>
        public static FormMain Start()
        {
            InstallLicense();
            Program.PrintServerMode = false;
            var form = new FormMain();
            form.Init();
            form.Show();
            Pump(() => false, 200);
            return form;
        }

        /// <summary>Processes window messages until the condition holds; false when it timed out.</summary>
        public static bool Pump(Func<bool> until, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (until()) return true;
                Thread.Sleep(20);
            }
            return until();
        }

        public static void Close(FormMain form)
        {
            form.Dispose();
            Pump(() => false, 100);
        }
    }
}
