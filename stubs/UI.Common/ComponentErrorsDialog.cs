// Stand-in for the maker's UI.Common library (ComponentErrorsDialog): lists the card components
// that failed to bind when a project opened.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace UI.Common
{
    public class ComponentErrorsDialog : Form
    {
        private ComponentErrorsDialog(List<string> errors)
        {
            var label = new Label { Left = 12, Top = 12, Width = 416, Height = 20, Text = "The following components have errors:" };
            var list = new ListBox { Left = 12, Top = 36, Width = 416, Height = 160, HorizontalScrollbar = true };
            list.Items.AddRange(errors.ToArray());
            var ok = new Button { Text = "OK", Left = 353, Top = 206, Width = 75, DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { label, list, ok });
            AcceptButton = ok;
            CancelButton = ok;
            ClientSize = new Size(440, 241);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Component Errors";
        }

        /// <summary>Shows the errors in a modal window.</summary>
        public static void Show(IWin32Window owner, List<string> errors)
        {
            using (var form = new ComponentErrorsDialog(errors))
            {
                form.ShowDialog(owner);
            }
        }
    }
}
