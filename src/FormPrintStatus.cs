using System;
using System.Drawing;
using System.Windows.Forms;

namespace CardProduction
{
    /// <summary>
    /// The print status tool window: one line per step of the print job. Closing it only hides it,
    /// so the main window can show it again.
    /// </summary>
    public class FormPrintStatus : Form
    {
        private readonly ListBox listProgress;

        public FormPrintStatus(FormMain owner)
        {
            Owner = owner;
            listProgress = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, HorizontalScrollbar = true };
            Controls.Add(listProgress);
            ClientSize = new Size(320, 200);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Print Status";
        }

        public void ClearReport()
        {
            listProgress.Items.Clear();
        }

        /// <summary>Adds a line to the report; may be called from any thread.</summary>
        public void ReportProgress(string message)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(ReportProgress), message);
                return;
            }
            listProgress.Items.Add(message);
            listProgress.TopIndex = listProgress.Items.Count - 1;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
