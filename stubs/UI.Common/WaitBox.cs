// Stand-in for the maker's UI.Common library (WaitBox): the modeless "please wait" box shown
// during long operations on the UI thread.
using System.Drawing;
using System.Windows.Forms;

namespace UI.Common
{
    public class WaitBox : Form
    {
        public WaitBox()
        {
            Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = "Please wait..." });
            ClientSize = new Size(240, 60);
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Card Production";
        }
    }
}
