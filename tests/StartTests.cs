/*
 * Checks how the main window starts, with each test run on the UI thread through TestApp.Run. With
 * a licence, the title shows who it is registered to and the File and Help menus are present. An
 * exception thrown while painting is reported in an error box and does not close the window.
 * Without a licence, Init stops with an exception and registering a key fails.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Common.Licensing;
using Xunit;

namespace CardProduction.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowStartsBehindTheLicenceWithItsMenus()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.Start();
                try
                {
                    Assert.False(form.IsDisposed);
                    Assert.Contains("RegisteredTo : Test Company", form.Text);
                    // Looks for the menu strip among the form's controls and their direct
                    // children, so it is found whether it sits on the form itself or one container
                    // down.
                    MenuStrip menu = form.Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.OfType<Control>())).OfType<MenuStrip>().First();
                    // Ampersands mark mnemonic keys in menu text, so they are removed and "&File"
                    // compares as "File".
                    string[] menus = menu.Items.Cast<ToolStripItem>().Select(i => i.Text.Replace("&", "")).ToArray();
                    Assert.Contains("File", menus);
                    Assert.Contains("Help", menus);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void AnExceptionOnTheWindowsThreadIsReportedAndTheWindowStays()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.Start();
                try
                {
                    using (var dialogs = new DialogWatcher())
                    {
                        bool failed = false;
                        form.Paint += (s, e) =>
                        {
                            // The flag makes the handler throw only on the first paint, so later
                            // repaints pass without error.
                            if (failed) return;
                            failed = true;
                            throw new InvalidOperationException("Something broke");
                        };
                        form.Invalidate();
                        // The failure message says whether Paint ran at all, which tells a missing
                        // repaint apart from a missing dialog.
                        Assert.True(TestApp.Pump(() => dialogs.Texts.Count > 0), "no error box, painted: " + failed);
                        Assert.Contains("Something broke", dialogs.Texts[0]);
                    }
                    Assert.False(form.IsDisposed);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void StartStopsAtTheLicenceCheckWithoutALicence()
        {
            TestApp.Run(() =>
            {
                // Installing null clears the licence, so Init reaches the licence check and fails
                // there.
                LicenseManager.Current.Install(null);
                Program.PrintServerMode = false;
                var form = new FormMain();
                try
                {
                    var ex = Assert.Throws<Exception>(() => form.Init());
                    Assert.Equal("Failed to load a license", ex.Message);
                    Assert.False(LicenseManager.Current.Register("ANY-KEY", out _));
                }
                finally
                {
                    // The form was built directly rather than through TestApp.Start, so it is
                    // unhooked and disposed here rather than closed.
                    TestApp.Unhook(form);
                    form.Dispose();
                }
            });
        }
    }
}
