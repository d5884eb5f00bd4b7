// Stand-in for the maker's UI.Common library (AboutForm): the Help > About window.
using System.Drawing;
using System.Windows.Forms;

namespace UI.Common
{
    public class AboutForm : Form
    {
        public AboutForm()
        {
            var label = new Label
            {
                Left = 12, Top = 12, Width = 296, Height = 60,
                Text = "Card Production\n\nVersion " + Application.ProductVersion,
            };
            var ok = new Button { Text = "OK", Left = 233, Top = 84, Width = 75, DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { label, ok });
            AcceptButton = ok;
            CancelButton = ok;
            ClientSize = new Size(320, 119);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About Card Production";
        }
    }
}
