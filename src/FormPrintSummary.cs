using System;
using System.Drawing;
using System.Windows.Forms;

namespace CardProduction
{
    /// <summary>
    /// Lists the rows of the last print job with how each ended. Closing it only hides it, so it
    /// can be shown for the next job.
    /// </summary>
    public class FormPrintSummary : Form
    {
        private readonly ListView listRows;
        private readonly CheckBox checkDontShowNextTime;

        public FormPrintSummary()
        {
            listRows = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
            listRows.Columns.Add("ID", 100);
            listRows.Columns.Add("Status", 80);
            listRows.Columns.Add("Message", 260);
            checkDontShowNextTime = new CheckBox { Dock = DockStyle.Bottom, Text = "Don't show this window next time" };
            Controls.AddRange(new Control[] { listRows, checkDontShowNextTime });
            ClientSize = new Size(460, 240);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Print Summary";
        }

        public bool DontShowNextTime
        {
            get { return checkDontShowNextTime.Checked; }
            set { checkDontShowNextTime.Checked = value; }
        }

        /// <summary>Starts the summary of a new print job.</summary>
        public void OnBeginPrint()
        {
            listRows.Items.Clear();
        }

        /// <summary>
        /// Shows how the row's printing ended, on the row's one line (a later copy of the row updates
        /// it); may be called from any thread.
        /// </summary>
        public void OnRowSummary(PrintRowSummary summary)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<PrintRowSummary>(OnRowSummary), summary);
                return;
            }
            listRows.Items.RemoveByKey(summary.ID);
            listRows.Items.Add(new ListViewItem(new[] { summary.ID, summary.Status.ToString(), summary.Message }) { Name = summary.ID }).EnsureVisible();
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
