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
                    Assert.True(form.Visible);
                    Assert.Contains("RegisteredTo : Test Company", form.Text);
                    MenuStrip menu = form.Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.OfType<Control>())).OfType<MenuStrip>().First();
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
        public void StartStopsAtTheLicenceCheckWithoutALicence()
        {
            TestApp.Run(() =>
            {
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
                    form.Dispose();
                }
            });
        }
    }
}
