/*
 * Shows a modal dialog, after the printer fails to report READY before a timeout, that asks
 * whether to keep waiting, cancel the job, cancel all jobs or eject the card. ShowAsDialog blocks
 * on ShowDialog until a button handler stores the choice in UserResult and closes the form. It
 * then reads UserResult before the using block disposes the dialog.
 */
using System.Windows.Forms;

namespace CardProduction
{
    public partial class FormPrinterRetry : Form
    {
        public enum PrinterRetryDialogResult
        {
            KeepWaiting,
            CancelCurrentJob,
            CancelAllJobs,
            EjectCard
        }

        /// <summary>
        /// If the dialog closes without any button handler running, this keeps its default value,
        /// KeepWaiting, which is the first enum member (0).
        /// </summary>
        public FormPrinterRetry.PrinterRetryDialogResult UserResult
        {
            get;
            set;
        }

        public FormPrinterRetry()
        {
            InitializeComponent();
        }

        public static FormPrinterRetry.PrinterRetryDialogResult ShowAsDialog(Form parent)
        {
            using (var dialog = new FormPrinterRetry())
            {
                dialog.ShowDialog(parent);
                return dialog.UserResult;
            }
        }

        private void waitButton_Click(object sender, System.EventArgs e)
        {
            UserResult = PrinterRetryDialogResult.KeepWaiting;
            Close();
        }

        private void cancelJobButton_Click(object sender, System.EventArgs e)
        {
            UserResult = PrinterRetryDialogResult.CancelCurrentJob;
            Close();
        }

        private void cancelAllButton_Click(object sender, System.EventArgs e)
        {
            UserResult = PrinterRetryDialogResult.CancelAllJobs;
            Close();
        }

        private void ejectCardButton_Click(object sender, System.EventArgs e)
        {
            UserResult = PrinterRetryDialogResult.EjectCard;
            Close();
        }
    }
}
