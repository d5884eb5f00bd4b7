// Stand-in for the maker's UI.Common library (FormLogin): the sign-in window. It signs in through
// BLM.LoginService.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UI.Common
{
    /// <summary>Closes with OK only once the user is signed in; a wrong name or password keeps it open.</summary>
    public class FormLogin : Form
    {
        private readonly TextBox userName;
        private readonly TextBox password;

        /// <param name="allowCancel">Whether the user may close the window without signing in.</param>
        /// <param name="lastUserName">The name the user name box starts with.</param>
        public FormLogin(bool allowCancel, string lastUserName)
        {
            userName = new TextBox { Left = 100, Top = 12, Width = 180, Text = lastUserName ?? "" };
            password = new TextBox { Left = 100, Top = 42, Width = 180, UseSystemPasswordChar = true };
            var ok = new Button { Text = "OK", Left = 124, Top = 78, Width = 75 };
            var cancel = new Button { Text = "Cancel", Left = 205, Top = 78, Width = 75, DialogResult = DialogResult.Cancel, Visible = allowCancel };
            ok.Click += ok_Click;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "User name:", Left = 12, Top = 15, Width = 85 }, userName,
                new Label { Text = "Password:", Left = 12, Top = 45, Width = 85 }, password,
                ok, cancel,
            });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(292, 113);
            ControlBox = allowCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Login";
            Shown += (s, e) => (userName.Text.Length > 0 ? password : userName).Focus();
        }

        private void ok_Click(object sender, EventArgs e)
        {
            if (BLM.LoginService.Instance.Login(userName.Text.Trim(), password.Text))
            {
                DialogResult = DialogResult.OK;
                return;
            }
            UIHelpers.MessageBox(this, "Wrong user name or password.", "Login", MessageBoxIcon.Error);
            password.SelectAll();
            password.Focus();
        }
    }
}
