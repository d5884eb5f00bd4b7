// Stand-in for the maker's licensing library (Common.Licensing). The licence server cannot be had:
// this stand-in refuses every licence and every key, so the program stops at its licence check.
// Only a test's own call (Install) puts the manager into a licensed state.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;

namespace Common.Licensing
{
    public class License
    {
        public bool IsTemporary { get; set; }
        public string UserCompany { get; set; }
        /// <summary>The database kinds the licence allows, e.g. "sqlite" or "access12 2003".</summary>
        public List<string> Databases { get; } = new List<string>();
    }

    public class LicenseManager
    {
        public static LicenseManager Current { get; } = new LicenseManager();

        /// <summary>The loaded licence; null while there is none.</summary>
        public License License { get; private set; }

        public bool Validate()
        {
            return License != null;
        }

        /// <summary>Registers a key with the licence server; this stand-in's server refuses every key.</summary>
        public bool Register(string key, out string error)
        {
            error = "The licence key was refused.";
            return false;
        }

        /// <summary>Puts a licence in place. Nothing in the program calls this; tests do.</summary>
        public void Install(License license)
        {
            License = license;
        }
    }

    public static class LicensingHelper
    {
        /// <summary>Loads the licence; false when there is no valid licence (always, but for tests).</summary>
        public static bool LoadLicense(IWin32Window owner, ILog log)
        {
            if (!LicenseManager.Current.Validate())
            {
                log.Error("No valid licence was found");
                return false;
            }
            return true;
        }
    }

    /// <summary>Asks for a licence key and registers it.</summary>
    public class RegisterWindow : Form
    {
        private readonly TextBox keyBox = new TextBox { Dock = DockStyle.Top };

        public RegisterWindow()
        {
            Text = "Registration";
            ClientSize = new System.Drawing.Size(360, 90);
            StartPosition = FormStartPosition.CenterScreen;
            var label = new Label { Text = "Licence key:", Dock = DockStyle.Top };
            var register = new Button { Text = "Register", Dock = DockStyle.Bottom };
            register.Click += (s, e) =>
            {
                if (LicenseManager.Current.Register(keyBox.Text, out string error))
                {
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            Controls.Add(keyBox);
            Controls.Add(label);
            Controls.Add(register);
            AcceptButton = register;
        }
    }
}
