// Stand-in for the maker's UI.Common library (FormError): the error report window.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UI.Common
{
    /// <summary>Shows an error's message and its details (the exception's text with its stack).</summary>
    public class FormError : Form
    {
        private FormError(Exception ex, bool fatal)
        {
            var message = new Label { Left = 12, Top = 12, Width = 456, Height = 40, Text = ex.Message + (fatal ? "\n\nThe program will close." : "") };
            var details = new TextBox
            {
                Left = 12, Top = 56, Width = 456, Height = 180,
                Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both,
                Text = ex.ToString(),
            };
            var ok = new Button { Text = "OK", Left = 393, Top = 248, Width = 75, DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { message, details, ok });
            AcceptButton = ok;
            CancelButton = ok;
            ClientSize = new Size(480, 283);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = fatal ? "Fatal Error" : "Error";
        }

        /// <param name="fatal">The program ends after the window closes; the window says so.</param>
        public static void ShowDialog(IWin32Window owner, Exception ex, bool fatal)
        {
            using (var form = new FormError(ex, fatal))
            {
                form.ShowDialog(owner);
            }
        }
    }
}
