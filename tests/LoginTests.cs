/*
 * Checks how the program signs a user in at start, how the signed-in user's rights enable its
 * commands, the reopening of the last project, and what the login, database and smart card
 * plug-ins change. Each test first builds a Configuration, which writes the global settings, a
 * users file and the chosen plug-in files beside the program, and removes them all on Dispose so
 * that no test sees another's setup. Answers for the login window come from the SignIn timer,
 * other dialogs are answered by a DialogWatcher, and the program itself is started through
 * TestApp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BLM;
using UI.Common;
using Xunit;

namespace CardProduction.Tests
{
    /// <summary>Sign-in at start (logon ways, user rights), auto-open of the last project, and the plug-ins.</summary>
    public class LoginTests
    {
        /// <summary>
        /// The plug-in folder beside the test program; Configuration creates it and deletes it
        /// again.
        /// </summary>
        private static readonly string Plugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");

        /// <summary>The stand-in plug-in assemblies: login, Inet reader and smart card; and the database plug-in.</summary>
        private const string StandInPlugins = "CardProduction.StandInPlugins.dll", DatabasePlugin = "CardProduction.StandInDatabasePlugin.dll";

        /// <summary>
        /// Puts GlobalConfiguration.xml, users.txt and the stand-in plug-in files named next to the
        /// program for one test, as the README says; Dispose removes them and signs the user out.
        /// </summary>
        private sealed class Configuration : IDisposable
        {
            public Configuration(string settings, params string[] plugins)
            {
                // The settings are wrapped in the root element, so an empty string gives a file
                // with no settings.
                File.WriteAllText(GlobalConfiguration.FilePath, "<GlobalConfiguration>" + settings + "</GlobalConfiguration>");
                // One user per line, as name|password|right: an Admin user, a user who may only
                // edit records, and the current system user, with an empty password, who may
                // export data.
                File.WriteAllLines(LoginService.UsersFilePath, new[] { "anna|secret|Admin", "bob|pw|EditRecords", Environment.UserName + "||ExportData" });
                // Reload makes the program read the file just written rather than whatever an
                // earlier test left.
                GlobalConfiguration.Reload();
                foreach (string plugin in plugins)
                {
                    // The folder is created only when a plug-in is copied, so a configuration
                    // without plug-ins leaves no Plugins folder.
                    Directory.CreateDirectory(Plugins);
                    // Each file is copied from the StandIn folder next to the tests, keeping its
                    // own name.
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandIn", plugin), Path.Combine(Plugins, plugin));
                }
            }

            public void Dispose()
            {
                File.Delete(GlobalConfiguration.FilePath);
                File.Delete(LoginService.UsersFilePath);
                // The recursive delete also removes files that a test wrote into the folder, such
                // as DatabasePlugin.xml.
                if (Directory.Exists(Plugins)) Directory.Delete(Plugins, true);
                // Reloading after the delete keeps later tests from running with this test's
                // settings.
                GlobalConfiguration.Reload();
                // Signing out keeps the user signed in during this test from staying signed in for
                // the next one.
                LoginService.Instance.Logout();
            }
        }

        /// <summary>Types each name and password in turn into the login window and clicks its OK.</summary>
        private static Timer SignIn(params string[] namesAndPasswords)
        {
            // Entries are used in pairs, name then password; an odd count would make the second
            // Dequeue throw.
            var queue = new Queue<string>(namesAndPasswords);
            // A Windows Forms timer ticks on the UI thread, so it keeps firing while the login
            // window's modal loop runs.
            var timer = new Timer { Interval = 150 };
            timer.Tick += (s, e) =>
            {
                // The tick acts only when the topmost modal form is the login window and pairs
                // remain; otherwise it does nothing.
                if (!(Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal) is FormLogin login) || queue.Count == 0) return;
                // The first two text boxes, in control order, take the name and the password.
                TextBox[] boxes = login.Controls.OfType<TextBox>().ToArray();
                boxes[0].Text = queue.Dequeue();
                boxes[1].Text = queue.Dequeue();
                login.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            };
            timer.Start();
            // The caller disposes the timer, and disposing it stops any further answers.
            return timer;
        }

        /// <summary>
        /// Reads the Enabled flag of a menu or toolbar item through the form's private field.
        /// </summary>
        private static bool Enabled(FormMain form, string item) => TestApp.Field<ToolStripItem>(form, item).Enabled;

        [Fact]
        public void InternalLogonRefusesAWrongPasswordAndEnablesTheMenusByTheUsersRights()
        {
            TestApp.Run(() =>
            {
                // Message boxes get OK, while the login window is left for SignIn to answer: the
                // first pair fails and the second signs in.
                using (new Configuration("<LogonWays>Internal</LogonWays>"))
                using (var boxes = new DialogWatcher(f => f is FormLogin ? (DialogResult?)null : DialogResult.OK))
                using (SignIn("bob", "wrong", "bob", "pw"))
                {
                    FormMain form = TestApp.OpenSample(out _);
                    try
                    {
                        // Exactly one message appears: the wrong password is refused once, and the
                        // second attempt signs in with no further message.
                        Assert.Equal(new[] { "Login: Wrong user name or password." }, boxes.Texts);
                        Assert.Equal("bob", LoginService.Instance.User.LoginName);
                        Assert.Equal("bob", Properties.Settings.Default.userName);
                        // The signed-in user's only right is EditRecords, so printing, fast
                        // printing, adding a record and loading an image stay disabled while the
                        // grid remains editable.
                        Assert.False(Enabled(form, "printToolStripMenuItem"));
                        Assert.False(Enabled(form, "menuItemFastPrint"));
                        Assert.False(Enabled(form, "bindingNavigatorAddNewItem"));
                        Assert.False(Enabled(form, "toolStripButtonLoadImage"));
                        Assert.False(TestApp.Grid(form).ReadOnly);
                    }
                    finally
                    {
                        TestApp.Close(form);
                    }
                }
            });
        }

        [Fact]
        public void ACancelledOrImpossibleSignInEndsTheProgram()
        {
            TestApp.Run(() =>
            {
                using (new Configuration("<LogonWays>Internal</LogonWays>"))
                using (var boxes = new DialogWatcher(DialogResult.Cancel))
                {
                    // Cancelling the login window ends start-up, and Start returns a form that is
                    // already disposed.
                    Assert.True(TestApp.Start().IsDisposed);
                    // The login window is listed by its title alone, and no message box follows
                    // it.
                    Assert.Equal(new[] { "Login" }, boxes.Texts);
                }
                // External logon with no plug-ins copied finds no login plug-in, so start-up shows
                // this message and ends.
                using (new Configuration("<LogonWays>External</LogonWays>"))
                using (var boxes = new DialogWatcher())
                {
                    Assert.True(TestApp.Start().IsDisposed);
                    Assert.Equal(new[] { "Login: Application is configured to use external login system but no login plugin was found" }, boxes.Texts);
                }
            });
        }

        [Fact]
        public void ExternalLogonSignsInTheUserTheLoginPluginReturns()
        {
            TestApp.Run(() =>
            {
                using (new Configuration("<LogonWays>External</LogonWays>", StandInPlugins))
                {
                    FormMain form = TestApp.Start();
                    try
                    {
                        // No login window appears here, because the plug-in supplies the user and
                        // the main form becomes visible.
                        Assert.True(form.Visible);
                        Assert.Equal(Environment.UserName, LoginService.Instance.User.LoginName);
                        // The rights match the users file line for the current system user, which
                        // grants ExportData only.
                        Assert.True(LoginService.Instance.User.CanExportData);
                        Assert.False(LoginService.Instance.User.CanPrint);
                    }
                    finally
                    {
                        TestApp.Close(form);
                    }
                }
            });
        }

        [Fact]
        public void AutoOpenLastProjectOpensTheLastProjectAtStart()
        {
            TestApp.Run(() =>
            {
                // Opening and closing the sample, before this test's configuration exists, makes
                // it the last project.
                TestApp.Close(TestApp.OpenSample(out string dir));
                using (new Configuration("<AutoOpenLastProject>true</AutoOpenLastProject>"))
                {
                    FormMain form = TestApp.Start();
                    try
                    {
                        // The test opens no project itself, so records arriving prove that the
                        // project was opened automatically.
                        TestApp.WaitForRecords(form);
                        // currentProjectPath is the form's private field naming the loaded
                        // project.
                        Assert.Equal(Path.Combine(dir, "people.cdp"), TestApp.Field<string>(form, "currentProjectPath"));
                    }
                    finally
                    {
                        TestApp.Close(form);
                    }
                }
            });
        }

        [Fact]
        public void TheDatabasePluginNarrowsTheProjectsRecords()
        {
            TestApp.Run(() =>
            {
                using (new Configuration("", StandInPlugins, DatabasePlugin))
                {
                    // This file is written after the constructor has copied the plug-ins, which
                    // also created the folder; the filter keeps Staff records only.
                    File.WriteAllText(Path.Combine(Plugins, "DatabasePlugin.xml"), "<DatabasePlugin><Filter>Kind = 'Staff'</Filter></DatabasePlugin>");
                    FormMain form = TestApp.OpenSample(out _);
                    try
                    {
                        // Only the two Staff records of the five remain, in their original order.
                        Assert.Equal(new[] { "Dana", "Noa" }, TestApp.Records(form).Rows.Cast<System.Data.DataRow>().Select(r => r["FirstName"]));
                    }
                    finally
                    {
                        TestApp.Close(form);
                    }
                }
            });
        }

        [Fact]
        public void WithTheDatabasePluginACardPrintedAfterADeletedRecordCarriesItsOwnMagneticTrack()
        {
            TestApp.Run(() =>
            {
                using (new Configuration("", DatabasePlugin))
                using (new DialogWatcher(DialogResult.Yes))
                {
                    FormMain form = TestApp.OpenSample(out _);
                    try
                    {
                        // The plug-in's records keep the deleted first record, which the grid no longer shows.
                        DataGridView grid = TestApp.Grid(form);
                        grid.Rows[0].Selected = true;
                        TestApp.Click(form, "bindingNavigatorDeleteItem");
                        // Grid row 3, counted after the delete, becomes current, and clearing the
                        // selection makes fast print print only that record.
                        grid.CurrentCell = grid.Rows[3].Cells[1];
                        grid.ClearSelection();
                        DateTime start = DateTime.Now;
                        TestApp.Click(form, "menuItemFastPrint");
                        // A printed text matches when, with its spaces removed, it begins with
                        // this literal.
                        Func<string, bool> last = text => text.Replace(" ", "").StartsWith("~2;5?");
                        // PrintTests.Printed gathers the texts printed since start and stops once
                        // one matches; at least one of them must match.
                        Assert.Contains(PrintTests.Printed(start, PrintTests.Text, texts => texts.Any(last)), t => last(t));
                    }
                    finally
                    {
                        TestApp.Close(form);
                    }
                }
            });
        }

        [Fact]
        public void WithoutTheDatabasePluginAFormViewEditAndAPrintedCardsStampsReachTheDatabase()
        {
            TestApp.Run(() =>
            {
                using (new Configuration("", StandInPlugins))
                using (new DialogWatcher())
                {
                    FormMain form = TestApp.OpenSample(out string dir);
                    try
                    {
                        // The current record is edited through the form view's boxes and then
                        // committed.
                        EditTests.Type(form, "txtFirstName", "Dina");
                        EditTests.Type(form, "confirmLastName", "Cohen");
                        TestApp.Click(form, "commitDataToolStripMenuItem");
                        TestApp.Click(form, "menuItemFastPrint");
                        // Saving and the print stamps reach the database only later, so the query
                        // is retried for up to 30 seconds until it finds a print date and a count
                        // of one.
                        Assert.True(TestApp.Pump(() => TestApp.Query(dir, "SELECT Id FROM People WHERE FirstName = 'Dina' AND PrintDate IS NOT NULL AND PrintCount = 1").Rows.Count == 1, 30000));
                    }
                    finally
                    {
                        TestApp.Close(form);
                    }
                }
            });
        }

        [Fact]
        public void TheSmartCardPluginEncodesEachPrintedCard()
        {
            TestApp.Run(() =>
            {
                using (new Configuration("", StandInPlugins))
                using (new DialogWatcher())
                {
                    // A SmartCardControl is inserted before the closing FrontPanel tag of the
                    // design, naming the plug-in and the fields it is given.
                    FormMain form = ImageTests.OpenChanged(out _, "</FrontPanel>",
                        "<Control type=\"DesignerControls.SmartCardControl\"><PluginName>StandInSmartCardPlugin</PluginName><PluginData>FirstName,LastName</PluginData></Control></FrontPanel>");
                    try
                    {
                        TestApp.Click(form, "menuItemFastPrint");
                        // The print status window's progress list, reached through private fields.
                        ListBox progress = TestApp.Field<ListBox>(TestApp.Field<Form>(form, "printStatusWindow"), "listProgress");
                        // Waits for the completion line first; the encoding line must then carry
                        // the current record's last name.
                        Assert.True(TestApp.Pump(() => progress.Items.Contains("Smart card encoding completed successfully")));
                        Assert.Contains("Smart card encoded on CardPrinter: LastName = Cohen", progress.Items.Cast<string>());
                    }
                    finally
                    {
                        TestApp.Close(form);
                    }
                }
            });
        }
    }
}
