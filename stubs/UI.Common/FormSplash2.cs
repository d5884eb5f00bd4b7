// Stand-in for the maker's UI.Common library (FormSplash2): the splash shown while the program
// starts.
using System.Drawing;
using System.Windows.Forms;

namespace UI.Common
{
    /// <summary>
    /// Shown on the UI thread before the message loop runs. Its timer ticks only once a message
    /// loop runs, so the splash closes a short while after it opened, or as soon as the main
    /// window's loop starts when the start takes longer.
    /// </summary>
    public class FormSplash2 : Form
    {
        private FormSplash2()
        {
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(Font.FontFamily, 16F, FontStyle.Bold),
                Text = "Card Production\n\nLoading...",
            });
            BackColor = SystemColors.Window;
            ClientSize = new Size(360, 160);
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            var timer = new Timer { Interval = 1500 };
            timer.Tick += (s, e) =>
            {
                timer.Dispose();
                Dispose();
            };
            timer.Start();
        }

        public static void Open()
        {
            var splash = new FormSplash2();
            splash.Show();
            splash.Refresh();
        }
    }
}
