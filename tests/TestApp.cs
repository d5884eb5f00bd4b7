using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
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
            // Mono's file dialog opens in the folder it last showed, else in ~/Desktop, and stops on
            // an error box when that folder is gone, as on a fresh machine.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            var thread = new Thread(() =>
            {
                foreach (Action a in work.GetConsumingEnumerable()) a();
            }) { IsBackground = true, Name = "UI Thread" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>A test that did not end in time and holds the UI thread.</summary>
        private static bool held;

        /// <summary>
        /// Runs the action on the UI thread and waits for it (5 minutes at most; the tests after one
        /// that holds the thread fail at once); its exception is rethrown here.
        /// </summary>
        public static void Run(Action action)
        {
            Assert.False(held, "An earlier test holds the UI thread");
            Exception error = null;
            var done = new ManualResetEventSlim();
            work.Add(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
                finally { done.Set(); }
            });
            if (!done.Wait(TimeSpan.FromMinutes(5)))
            {
                held = true;
                throw new TimeoutException("The test did not end within 5 minutes");
            }
            if (error != null) throw new Exception(error.Message, error);
        }

        public static void InstallLicense()
        {
            LicenseManager.Current.Install(new License { UserCompany = "Test Company", Databases = { "sqlite" } });
        }

        /// <summary>
        /// Builds the main window, runs Init and, in desktop mode, shows it (on the UI thread). In
        /// print-server mode Init opens the HTTP server; the test closes it.
        /// </summary>
        public static FormMain Start(bool printServerMode = false)
        {
            InstallLicense();
            Program.PrintServerMode = printServerMode;
            // A window an earlier test left open would take part in this one (e.g. refuse an exit).
            foreach (Form open in Application.OpenForms.Cast<Form>().ToArray()) open.Dispose();
            // As Program.Main: a context that posts to this thread. An earlier test's exit disposes
            // Mono's control that the context posts through; it gets a new one.
            var poster = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            if (poster != null && ((Control)poster.GetValue(null)).IsDisposed)
            {
                var control = new Control();
                control.CreateControl();
                poster.SetValue(null, control);
            }
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            typeof(Program).GetField("syncContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, SynchronizationContext.Current);
            if (lastForm != null) Unhook(lastForm);
            var form = lastForm = new FormMain();
            form.Init();
            if (!printServerMode) form.Show();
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

        private static FormMain lastForm;

        /// <summary>Unhooks a window of an earlier test from the application's events.</summary>
        public static void Unhook(FormMain form)
        {
            Application.ThreadException -= (System.Threading.ThreadExceptionEventHandler)Delegate.CreateDelegate(typeof(System.Threading.ThreadExceptionEventHandler), form, "Application_ThreadException");
            Application.Idle -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, "Application_Idle");
        }

        public static void Close(FormMain form)
        {
            form.Dispose();
            Pump(() => false, 100);
        }

        /// <summary>A fresh copy of tests/Sample (the sample project, its database and photos), or of another folder of tests/, in a folder of its own.</summary>
        public static string CopySample(string folder = "Sample")
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            string dir = Path.Combine(Path.GetTempPath(), "CardProductionSample-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(dir, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return dir;
        }

        /// <summary>
        /// Starts the main window and opens a copy of the sample project as File > Open does, in
        /// the copy's folder (the project's paths are relative to it); waits for its records.
        /// </summary>
        public static FormMain OpenSample(out string dir, string project = "people.cdp")
        {
            dir = CopySample();
            Directory.SetCurrentDirectory(dir);
            FormMain form = Start();
            Assert.True(form.LoadSingleProject(Path.Combine(dir, project), false, null, false));
            WaitForRecords(form);
            return form;
        }

        /// <summary>Waits until the records are loaded into the grid.</summary>
        public static void WaitForRecords(FormMain form)
        {
            Assert.True(Pump(() => Records(form) != null && Records(form).Rows.Count > 0 && Grid(form).Rows.Count >= Records(form).DefaultView.Count));
            Pump(() => false, 200);
        }

        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new ArgumentException("No field " + name);
        }

        /// <summary>Clicks one of the main window's menu or toolbar items, by its field name.</summary>
        public static void Click(FormMain form, string item)
        {
            Field<ToolStripItem>(form, item).PerformClick();
            Pump(() => false, 100);
        }

        public static DataGridView Grid(FormMain form) => Field<DataGridView>(form, "dataGridView");

        public static System.Data.DataTable Records(FormMain form) => Field<System.Data.DataTable>(form, "dtRecords");

        /// <summary>Runs a query on the sample copy's database file, as another program would see it.</summary>
        public static System.Data.DataTable Query(string dir, string sql)
        {
            var factory = System.Data.Common.DbProviderFactories.GetFactory("Mono.Data.Sqlite");
            using (var connection = factory.CreateConnection())
            {
                connection.ConnectionString = "Data Source=" + Path.Combine(dir, "people.db");
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                var table = new System.Data.DataTable();
                table.Load(command.ExecuteReader());
                return table;
            }
        }
    }
}
