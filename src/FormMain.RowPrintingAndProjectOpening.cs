/*
 * Handles the per-row side of card printing and the opening of projects for the main production
 * form. For each grid row, the OnPrintRow* handlers record a summary entry (except in print
 * preview) and pass a PrintRowEventArgs, built with the printer name of the shared print document
 * pd, to every plugin held in the row's operation state. PrintSingleCard hooks temporary handlers
 * onto pd, prints or previews, and then unhooks them. Helper methods choose the smart card
 * plugins, wait for the printer spool, read a proximity serial through the Inet plugin, and write
 * derived values back into the row and the data source. Opening a project sends .cdp files to
 * LoadSingleProject and .mds files to OpenMultiProject. LoadSingleProject resets form state, reads
 * the project XML, checks the database type against the license, connects, loads plug settings and
 * binds the UI.
 */
#region using

using Common;
using Common.DB;
using static Common.Enums;
using Common.Licensing;
using ZalvaZo.Cloud.BL;
using ZalvaZo.Common;
using DesignerControls;
using GridViewExtensions;
using log4net.Core;
using Plugins;
using Plugins.Common;
using Plugins.EM;
using Plugins.EM.Plugin;
using ProductionPrintLog;
// ReSharper disable SuspiciousTypeConversion.Global
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.SelfHost;
using System.Windows.Forms;
using System.Xml;
using BL;
using BLM;
using BLM.AppXml;
using BLM.Mifare;
using CardProduction.Devices;
using CardProduction.Properties;
using Timer = System.Windows.Forms.Timer;

using Plugin.FactorySolution;
using Castle.Windsor;
using PluginContracts;

using Help = System.Windows.Forms.Help;
using System.Windows.Forms.VisualStyles;
using System.Drawing.Drawing2D;
using UI.Common;
using ZalvaZo.Cloud.Protocol;
using System.Text;
using System.Web.Http.Controllers;

using System.Media;

using Castle.Windsor.Installer;
using ThreadState = System.Threading.ThreadState;
using ParameterizedThreadStart = System.Threading.ParameterizedThreadStart;



#endregion using

namespace CardProduction
{
    /// <summary>
    /// The Card production form
    /// </summary>
    public sealed partial class FormMain : Form, IProductionProject, IPluginHost, IPrintReport, ICardProductionApp
    {

        /// <summary>
        /// Reports the row's key as indented progress text, then tells each plugin in the operation
        /// that the row is starting. The arguments carry no exception.
        /// </summary>
        private void OnPrintRowBegin(DataGridViewRow row, PrintRowOperationState operation)
        {
            // Only the first primary key column is shown, so a composite key appears by its first
            // part alone. The cell is looked up by that column's name in the grid row.
            ReportPrintProgress(
                "    " + row.Cells[primaryKey[0].ColumnName].Value
            );
            // The printer name is read from pd at the moment of the call, so it reflects the
            // printer the user chose in the current print settings.
            var args = new PrintRowEventArgs(operation.DataRow, pd.PrinterSettings.PrinterName, operation.Report,
                                             null);
            foreach (var plugin in operation.Plugins)
            {
                plugin.OnPrintRowBegin(args);
            }
        }

        /// <summary>
        /// Records a Completed entry with an empty message and then notifies the plugins. Preview
        /// runs leave the summary window untouched but still reach the plugins.
        /// </summary>
        private void OnPrintRowComplete(PrintRowOperationState operation)
        {
            if (!operation.PrintPreview)
                formPrintSummary.OnRowSummary(new PrintRowSummary()
                {
                    Row = operation.Row,
                    DataRow = operation.DataRow,
                    Status = PrintRowStatus.Completed,
                    Message = "",
                    ID = operation.RowID,
                });
            var args = new PrintRowEventArgs(operation.DataRow, pd.PrinterSettings.PrinterName, operation.Report, null);
            foreach (var plugin in operation.Plugins)
            {
                plugin.OnPrintRowComplete(args);
            }
        }

        /// <summary>
        /// Logs the cancellation, records a Cancelled entry that carries the exception message, and
        /// notifies the plugins. Unlike OnPrintRowFail, this method passes null to the plugins
        /// instead of the exception.
        /// </summary>
        private void OnPrintRowCancel(PrintRowOperationState operation, CardPrintCancelledException err)
        {
            logger.Debug("OnPrintRowCancel");
            logger.Debug(err.ToString());

            if (!operation.PrintPreview)
                formPrintSummary.OnRowSummary(new PrintRowSummary()
                {
                    Row = operation.Row,
                    DataRow = operation.DataRow,
                    Status = PrintRowStatus.Cancelled,
                    Message = err.Message,
                    ID = operation.RowID,
                });

            var args = new PrintRowEventArgs(operation.DataRow, pd.PrinterSettings.PrinterName, operation.Report, null);
            foreach (var plugin in operation.Plugins)
            {
                plugin.OnPrintRowCancel(args);
            }
        }

        /// <summary>
        /// Logs the failure, records a Failed entry, and is the only row handler that passes the
        /// exception itself into PrintRowEventArgs, so plugins can inspect what went wrong.
        /// </summary>
        private void OnPrintRowFail(PrintRowOperationState operation, Exception err)
        {
            logger.Debug("OnPrintRowFail");
            logger.Debug(err.ToString());
            if (!operation.PrintPreview)
                formPrintSummary.OnRowSummary(new PrintRowSummary()
                {
                    Row = operation.Row,
                    DataRow = operation.DataRow,
                    Status = PrintRowStatus.Failed,
                    Message = err.Message,
                    ID = operation.RowID,
                });

            var args = new PrintRowEventArgs(operation.DataRow, pd.PrinterSettings.PrinterName, operation.Report, err);
            foreach (var plugin in operation.Plugins)
            {
                plugin.OnPrintRowFail(args);
            }
        }

        /// <summary>
        /// Adds no summary entry and passes no exception. Plugins receive only the row, the printer
        /// name and the report, whatever the row's outcome was.
        /// </summary>
        private void OnPrintRowEnd(PrintRowOperationState operation)
        {
            logger.Debug("OnPrintRowEnd");
            var args = new PrintRowEventArgs(operation.DataRow, pd.PrinterSettings.PrinterName, operation.Report, null);
            foreach (var plugin in operation.Plugins)
            {
                plugin.OnPrintRowEnd(args);
            }
        }

        /// <summary>
        /// Selects the smart card plugins for a print run. Badge projects get an empty array. When
        /// the smart card option in the print settings is off, only loader plugins flagged Required
        /// are returned, and none are prepared here. When it is on, exactly one plugin is returned:
        /// the one named by the work panel's single SmartCardControl, prepared with that control's
        /// data. The Required plugins are not added in that branch.
        /// </summary>
        private ISmartCardPlugin[] PrepareSmartCardPlugins(PrintOperationState printState)
        {
            if (printState.IsBadgeProject)
                return new ISmartCardPlugin[0];

            List<ISmartCardPlugin> res = new List<ISmartCardPlugin>();
            if (!printSettingsDialog.SmartCardChecked)
            {
                foreach (var plugin in pluginsLoader.SmartCardPlugins)
                {
                    if (plugin.Required)
                        res.Add(plugin);
                }
            }
            else
            {
                SmartCardControl[] scControls = ControlHelpers.GetControlsByType<SmartCardControl>(currentWorkPanel, false);
                // The card must hold exactly one smart card control. Two controls and zero
                // controls each throw, with different messages, before any plugin is loaded.
                if (scControls.Length > 1)
                    throw new Exception("Currently there is no support for printing a card with more than one smart card control");
                if (scControls.Length == 0)
                    throw new Exception("The card has no smart card control to encode");
                // Get the single smart card control
                SmartCardControl scControl = scControls[0];

                ReportPrintProgressAsync(
                    "Loading smart card plugin: " + scControl.PluginName);
                ISmartCardPlugin plugin = pluginsLoader.GetSmartCardPlugin(scControl.PluginName);

                ReportPrintProgressAsync("Initializing smart card");
                String pluginData = scControl.PluginData;

                logger.Debug("Plugin data is: " + pluginData);

                logger.Debug("Calling SmartCardPlugin.Init");
                // Prepare runs before the plugin is added to the result, so if Prepare throws, the
                // exception propagates and no array is returned.
                plugin.Prepare(pluginData);
                logger.Debug("SmartCardPlugin.Init completed");

                res.Add(plugin);
            }

            return res.ToArray();
        }

        /// <summary>
        /// Polls the spool of the selected printer every 500 ms until it is empty, checking for
        /// cancellation on each pass. After spoolEmptyTimeout seconds it asks the user. With a
        /// timeout of 30, the question comes after about 60 polls. Answering No throws a plain
        /// exception, and Yes restarts the timer for another full period.
        /// </summary>
        private void WaitForSpoolEmpty()
        {
            DateTime startTime = DateTime.Now;
            while (!PrintSpool.IsEmpty(pd.PrinterSettings.PrinterName))
            {
                Thread.Sleep(500);
                CheckIfPrintIsCanceled();

                if (Math.Abs((DateTime.Now - startTime).TotalMilliseconds) >= spoolEmptyTimeout * 1000)
                {
                    if (UIHelpers.QuestionBox(this, "Printer spool is not ready, timeout expired. Continue waiting?", "Question",
                                              MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1) == DialogResult.No)
                        throw new Exception("Job was canceled by user");
                    else
                        startTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Cancellation is signalled by the dedicated CardPrintCancelledException type, so callers
        /// can tell a user cancel apart from a failure. ReadSerialUsingInetPlug rethrows this type
        /// unchanged.
        /// </summary>
        private void CheckIfPrintIsCanceled()
        {
            if (PrintCancellationPending)
            {
                throw new CardPrintCancelledException("Print cancelled");
            }
        }

        /// <summary>
        /// Three guards can skip the read silently: the Inet option is unchecked in the print
        /// settings, no Inet plugin is loaded, or the project's InetPlug settings are missing or
        /// disabled. ReadSerialUsingInetPlug reports failure through a false return, and this
        /// method turns that into an exception that carries its error text.
        /// </summary>
        private void ReadDataUsingInetPlugin(DataGridViewRow row)
        {
            if (!printSettingsDialog.InetPlugChecked)
                return;
            if (pluginsLoader.InetPlugin == null)
                return;
            if (CurrentRuntimeProjectSettings.InetPlug == null || !CurrentRuntimeProjectSettings.InetPlug.Enabled)
                return;

            string errText = string.Empty;
            bool successful = ReadSerialUsingInetPlug(row, ref errText);

            if (!successful)
                throw new Exception(errText);
        }

        /// <summary>
        /// When CheckImageBeforePrinting fails without giving a message, the exception falls back
        /// to a generic "Invalid card image" text.
        /// </summary>
        private void CheckCardImages(DataGridViewRow row)
        {
            string errMessage = string.Empty;
            if (!CheckImageBeforePrinting(row, ref errMessage))
            {
                if (string.IsNullOrEmpty(errMessage))
                    errMessage = "Invalid card image";
                throw new Exception(errMessage);
            }
        }

        /// <summary>
        /// Prints one row through the shared pd. The page handler is always attached, but the begin
        /// and end document handlers are attached only for real printing. Each handler is a lambda
        /// that captures this row and is kept in a local, so the finally block can remove that
        /// exact delegate. Without this, pd would keep the handlers, and later cards would fire
        /// them for earlier rows.
        /// </summary>
        private void PrintSingleCard(PrintRowOperationState printRowState)
        {
            DataGridViewRow row = printRowState.Row;
            var rowID = printRowState.RowID;
            logger.Debug("PrintSingleCard - BEGIN: " + rowID);

            // The page counter is reset so that page numbering for each card starts at zero.
            printPageNumber = 0;
            pd.DocumentName = string.Format("CardProduction - Card {0}", rowID);

            PrintEventHandler onPrintDocumentBegin = null;
            PrintEventHandler onPrintDocumentEnd = null;
            PrintPageEventHandler onPrintDocumentPage = null;

            if (!printRowState.PrintState.IsPrintPreview)
            {
                onPrintDocumentBegin = (sender, args) => { OnPrintDocumentBegin(row, args); };
                pd.BeginPrint += onPrintDocumentBegin;
                onPrintDocumentEnd = (sender, args) => { OnPrintDocumentEnd(row, args); };
                pd.EndPrint += onPrintDocumentEnd;
            }
            onPrintDocumentPage = (sender, args) => { OnPrintDocumentPage(row, args); };
            pd.PrintPage += onPrintDocumentPage;

            try
            {
                if (printRowState.PrintState.IsPrintPreview)
                {
                    // The preview dialog renders pd while the handlers are still attached.
                    // ShowDialog blocks until the user closes it, and the using block disposes the
                    // dialog afterwards.
                    using (PrintPreviewDialog printPreviewDialog = new PrintPreviewDialog())
                    {
                        printPreviewDialog.Document = pd;
                        printPreviewDialog.ShowDialog(this);
                    }
                }
                else
                {
                    // PrintDocument.Print runs the print loop synchronously and raises BeginPrint,
                    // PrintPage and EndPrint before it returns, so the handlers can be detached
                    // safely in finally.
                    pd.Print();
                }
            }
            finally
            {
                if (onPrintDocumentBegin != null)
                    pd.BeginPrint -= onPrintDocumentBegin;
                if (onPrintDocumentEnd != null)
                    pd.EndPrint -= onPrintDocumentEnd;
                if (onPrintDocumentPage != null)
                    pd.PrintPage -= onPrintDocumentPage;
            }
        }

        /// <summary>
        /// Returns null when no runtime project settings exist, that is, before a project has been
        /// loaded.
        /// </summary>
        private DataSourceProperties CurrentDataSourceProperties
        {
	        get
	        {
		        if (CurrentRuntimeProjectSettings == null)
			        return null;
		        return CurrentRuntimeProjectSettings.DataSourceProperties;
	        }
        }

        /// <summary>
        /// Runs only when the EM option is checked in the print settings. The row key is read from
        /// the grid cell named by the EM settings' FieldName. A new EMPlugin is built for each call
        /// from those settings, the printer name and the report callback, and then encodes that
        /// key.
        /// </summary>
        private void EncodeEMCard(DataGridViewRow row, IPrintReport printReport)
        {
            if (!printSettingsDialog.EMPlugChecked)
                return;

            ReportPrintProgressAsync("EM plug is enabled");
            EMPlugSettings plugSettings = CurrentRuntimeProjectSettings.EMPlug;

            logger.Debug("Reading row key from field: " + plugSettings.FieldName);
            object rowKey = row.Cells[plugSettings.FieldName].Value;

            EMPlugin emPlugin = new EMPlugin(CurrentRuntimeProjectSettings.EMPlug, pd.PrinterSettings.PrinterName, printReport);
            emPlugin.Encode(rowKey);
        }


        /// <summary>
        /// Reads a card serial from the proximity reader and stores derived values in the row.
        /// Returns true on success. A CardPrintCancelledException is rethrown. Any other error is
        /// logged and reported, ejects the card when it is considered present, fills errMessage,
        /// sets the bound DataRow's RowError, and returns false.
        /// </summary>
        public bool ReadSerialUsingInetPlug(DataGridViewRow row, ref string errMessage)
        {
            ReportPrintProgressAsync("Starting a proximity card process");
            bool cardArrived = false;
            try
            {
                ReportPrintProgressAsync("Inserting card to reader");
                // The card is treated as present before anything is read. Any later error,
                // including a bad CardType name or an empty serial, therefore leads to an eject,
                // unless a retry dialog choice clears the flag.
                cardArrived = true;
                var custFieldVal = CurrentRuntimeProjectSettings.InetPlug.CustFieldVal;
                var delayBeforeUpdate = CurrentRuntimeProjectSettings.InetPlug.DelayBeforeUpdate;
                var isParityCheck = CurrentRuntimeProjectSettings.InetPlug.IsParityCheck;
                // Enum.Parse throws for a CardType name that is not in FargoCardType. The outer
                // catch turns that exception into a false result.
                var cardType = (FargoCardType)Enum.Parse(typeof(FargoCardType), CurrentRuntimeProjectSettings.InetPlug.CardType);
                string cardNo = "";
                bool showDlg = true;

                // ReadSerial is repeated for as long as the user answers a timeout with
                // KeepWaiting. Only a successful read clears showDlg.
                while (showDlg)
                {
                    try
                    {
	                    logger.InfoFormat("printerName={0} serialPortName={1} cardType={2}", pd.PrinterSettings.PrinterName, CurrentRuntimeProjectSettings.InetPlug.SerialPortName, cardType);
                        cardNo = pluginsLoader.InetPlugin.ReadSerial(pd.PrinterSettings.PrinterName, CurrentRuntimeProjectSettings.InetPlug.SerialPortName, cardType, CurrentRuntimeProjectSettings.InetPlug.ReadyTimeout);
                        showDlg = false;
                    }
                    catch (TimeoutException)
                    {

                        // The default value covers the case where the dialog never assigns a
                        // result, and maps it to cancelling the current job.
                        FormPrinterRetry.PrinterRetryDialogResult dlgResult = FormPrinterRetry.PrinterRetryDialogResult.CancelCurrentJob;

                        // Invoke runs the retry dialog on the form's UI thread and waits for it to
                        // close, so dlgResult is set before the switch reads it.
                        Invoke((ThreadStart) (() => { dlgResult = FormPrinterRetry.ShowAsDialog(this); }));
                        // Outcomes: KeepWaiting reads again. CancelCurrentJob fails the row
                        // without ejecting. CancelAllJobs throws the cancel type, which the catch
                        // below rethrows. EjectCard fails the row and ejects the card.
                        switch (dlgResult)
                        {
                            case FormPrinterRetry.PrinterRetryDialogResult.KeepWaiting:
                                showDlg = true;
                                break;
                            case FormPrinterRetry.PrinterRetryDialogResult.CancelCurrentJob:
                                cardArrived = false;
                                throw new Exception("Canceled by user");
                            case FormPrinterRetry.PrinterRetryDialogResult.CancelAllJobs:
                                cardArrived = false;
                                throw new CardPrintCancelledException("All jobs canceled by user");
                            case FormPrinterRetry.PrinterRetryDialogResult.EjectCard:
                                cardArrived = true;
                                throw new Exception("Canceled by user");
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }


	            logger.InfoFormat("cardNo={0}", cardNo);

                // An empty serial counts as "card not arrived". Because cardArrived is still true
                // at this point, the catch ejects the card.
                if (string.IsNullOrEmpty(cardNo))
                    throw new ApplicationException(
                        "Could not read card.\r\nFailed with error : " + "\r\n Card not arrived proximity reader");

                ReportPrintProgressAsync(string.Format("Card arrived to reader. Card serial number: {0}", cardNo));
                // SNStart is 1-based and SNLength caps the result. For example, with "00A1B2C3",
                // SNStart 3 and SNLength 4, the text after the first two characters is "A1B2C3",
                // and the cap cuts it to "A1B2". An SNStart past the end of the serial gives "".
                cardNo = CurrentRuntimeProjectSettings.InetPlug.SNStart - 1 < cardNo.Length ? cardNo.Substring(CurrentRuntimeProjectSettings.InetPlug.SNStart - 1) : "";
                cardNo = cardNo.Length <= CurrentRuntimeProjectSettings.InetPlug.SNLength ? cardNo : cardNo.Substring(0, CurrentRuntimeProjectSettings.InetPlug.SNLength);

                // The trimmed serial is parsed only when an update column is configured, or when
                // sub-numbering is on and its column exists in the grid.
                if (!string.IsNullOrEmpty(CurrentRuntimeProjectSettings.InetPlug.UpdateColumn1) || (CurrentRuntimeProjectSettings.InetPlug.EnableSubNumber && dataGridView.Columns.Contains(CurrentRuntimeProjectSettings.InetPlug.SubNumberColumn)))
                {
                    // The serial is read as hexadecimal, so "A1B2" gives 41394. An empty or
                    // non-hex string throws FormatException, and the catch turns that into a
                    // failed row.
                    var num = Int64.Parse(cardNo, System.Globalization.NumberStyles.HexNumber);
                    logger.InfoFormat("num={0}", num);
                    ReportPrintProgressAsync(string.Format("Final card serial number: {0}", num));
                    if (!string.IsNullOrEmpty(CurrentRuntimeProjectSettings.InetPlug.UpdateColumn1))
                    {
                        // A configured update column that is not in the grid fails the row, so it
                        // is not skipped silently.
                        if (!dataGridView.Columns.Contains(CurrentRuntimeProjectSettings.InetPlug.UpdateColumn1))
                        {
                            throw new Exception(string.Format("Column {0} does not exist", CurrentRuntimeProjectSettings.InetPlug.UpdateColumn1));
                        }
                        // The cell receives the decimal text of the number.
                        // HexValueChangedExternally and RowEndEditingExternally both expect
                        // decimal text here.
                        row.Cells[CurrentRuntimeProjectSettings.InetPlug.UpdateColumn1].Value = num.ToString();
                    }

                    if (CurrentRuntimeProjectSettings.InetPlug.EnableSubNumber && dataGridView.Columns.Contains(CurrentRuntimeProjectSettings.InetPlug.SubNumberColumn))
                    {
                        // The sub-number is a 1-based slice of the decimal text. For example, with
                        // num 41394, SubNumberStart 2 and SubNumberLength 3, the slice from the
                        // second digit is "1394", and the cap cuts it to "139".
                        string numString = num.ToString();
                        numString = CurrentRuntimeProjectSettings.InetPlug.SubNumberStart - 1 < numString.Length ? numString.Substring(CurrentRuntimeProjectSettings.InetPlug.SubNumberStart - 1) : "";
                        numString = numString.Length <= CurrentRuntimeProjectSettings.InetPlug.SubNumberLength ? numString : numString.Substring(0, CurrentRuntimeProjectSettings.InetPlug.SubNumberLength);
                        logger.InfoFormat("num1={0}", numString);
                        row.Cells[CurrentRuntimeProjectSettings.InetPlug.SubNumberColumn].Value = numString;
                    }
                }

                // Re-validates the updated cell, when there is one. It clears the row error when
                // the cell is blank and marks it when the value is not a decimal Int64.
                if (!string.IsNullOrEmpty(CurrentRuntimeProjectSettings.InetPlug.UpdateColumn1))
                    HexValueChangedExternally(row, CurrentRuntimeProjectSettings.InetPlug.UpdateColumn1);
                // Repaints the whole client area so that the cells written directly above show at
                // once.
                dataGridView.Invalidate(dataGridView.ClientRectangle);

                // UpdateColumn1 is passed even when it is empty. RowEndEditingExternally acts only
                // on columns that exist in the grid.
                CommitChanges(row, CurrentRuntimeProjectSettings.InetPlug.UpdateColumn1,
                              CurrentRuntimeProjectSettings.InetPlug.CustRowTo,
                              CurrentRuntimeProjectSettings.InetPlug.CustFieldNum, custFieldVal, delayBeforeUpdate,
                              isParityCheck);
                ReportPrintProgressAsync("End proximity encoding");

                return true;
            }
            catch (CardPrintCancelledException)
            {
                // Rethrowing keeps an all-jobs cancel distinct from a single-row failure, so it is
                // never reduced to a false return.
                throw;
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                ReportPrintProgressAsync("Encoding failed with error " + ex.Message);
                // The eject command is sent only when the card is considered present, so choosing
                // CancelCurrentJob or CancelAllJobs leaves the card where it is.
                if (cardArrived)
                {
                    ReportPrintProgressAsync("Ejecting card");
                    pluginsLoader.InetPlugin.Eject(pd.PrinterSettings.PrinterName);
                }
                // The message reaches both the caller and the bound DataRow's RowError, so the
                // grid shows it on the row. The cast requires the grid row to be bound to a
                // DataRowView.
                errMessage = ex.Message;
                ((DataRowView)row.DataBoundItem).Row.RowError = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Works on the cell's FormattedValue, the text as displayed. A blank value calls
        /// ClearErrors, which removes every error on the DataRow, while a valid number empties only
        /// RowError.
        /// </summary>
        private void HexValueChangedExternally(DataGridViewRow row, string columnName)
        {
            var dataRow = ((DataRowView)row.DataBoundItem).Row;
            if (row.Cells[columnName].FormattedValue.ToString().Trim() == string.Empty)
                dataRow.ClearErrors();
            else
            {
                Int64 value;
                if (!(Int64.TryParse(row.Cells[columnName].FormattedValue.ToString(), out value)))
                {
                    dataRow.RowError = "Input value is not decimal value";
                }
                else
                {
                    dataRow.RowError = string.Empty;
                }
            }
        }

        /// <summary>
        /// The first EndCurrentEdit pushes pending grid edits into the data source, so
        /// RowEndEditingExternally reads committed values. The second commits the values it wrote.
        /// UpdateDataSource and UpdateFormView then run for the row.
        /// </summary>
        private void CommitChanges(DataGridViewRow row, string column1, string custRowTo, string custFieldNum, string custFieldVal, int delayBeforeUpdate, bool isParityCheck)
        {
            dataGridView.BindingContext[dataGridView.DataSource].EndCurrentEdit();

            RowEndEditingExternally(row, column1, custRowTo, custFieldNum, custFieldVal, delayBeforeUpdate, isParityCheck);

            dataGridView.BindingContext[dataGridView.DataSource].EndCurrentEdit();

            UpdateDataSource();
            UpdateFormView(row);
        }

        /// <summary>
        /// Writes derived values into the data source after a serial is read. custFieldNum gets
        /// custFieldVal briefly and is then restored, and custRowTo gets the hex form of column1
        /// when there is such a column.
        /// </summary>
        private void RowEndEditingExternally(DataGridViewRow row, string column1, string custRowTo, string custFieldNum, string custFieldVal, int delayBeforeUpdate, bool isParityCheck)
        {
            if (dataGridView.Columns.Contains(custFieldNum))
            {
                // The current value is kept in trimmed form so that it can be written back after
                // the delay. The restored value is the trimmed text, not the original object.
                var prevFieldNumVal = row.Cells[custFieldNum].Value.ToString().Trim();

                UpdateUnderlyingDataSource(row, custFieldNum, custFieldVal);
                // Saves the temporary custFieldVal, then waits delayBeforeUpdate milliseconds.
                // Thread.Sleep blocks the calling thread for that time. After the wait the old
                // value goes back, and CommitChanges saves it.
                UpdateDataSource();
                Thread.Sleep(delayBeforeUpdate);
                UpdateUnderlyingDataSource(row, custFieldNum, prevFieldNumVal);
            }
            // Runs only when both the target and the source columns exist, so an empty or unknown
            // column name skips this step.
            if (dataGridView.Columns.Contains(custRowTo) && dataGridView.Columns.Contains(column1))
            {
                // The target is cleared to DBNull first. If column1 holds text that does not parse
                // as an Int64, the target stays DBNull instead of keeping an older hex value.
                UpdateUnderlyingDataSource(row, custRowTo, DBNull.Value);
                // Blank source text gives an empty string in the target, not DBNull.
                if (row.Cells[column1].Value.ToString().Trim() == string.Empty)
                {
                    UpdateUnderlyingDataSource(row, custRowTo, string.Empty);
                }
                else
                {
                    Int64 value;

                    if (Int64.TryParse(row.Cells[column1].Value.ToString(), out value))
                    {
                        // convertToHex receives the decimal text. With parity off, "41394"
                        // becomes "A1B2".
                        UpdateUnderlyingDataSource(row, custRowTo, convertToHex(row.Cells[column1].Value.ToString(), isParityCheck));
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for text that is not an Int64. With parity off, it returns plain uppercase
        /// hex. With parity on, it counts the set bits among bits 31 down to 16 by shifting a copy
        /// left sixteen times and testing bit 31 each time. An odd count sets bit 32. For example,
        /// 65536 has only bit 16 set, so the count is 1 and the result is "100010000". 41394 has
        /// none of those bits set, so the result is "A1B2".
        /// </summary>
        private string convertToHex(string value, bool isParityCheck)
        {
            Int64 carryMask = 0x100000000; //2^32
            Int64 parityMask = 0x80000000; //2^31
            Int64 intVal;
            if (!(Int64.TryParse(value, out intVal)))
                return null;
            if (!isParityCheck)
                return intVal.ToString("X");

            Int64 parityCnt = 0;
            Int64 tmp = intVal;
            for (int i = 0; i < 16; i++)
            {
                parityCnt += (tmp & parityMask) == 0 ? 0 : 1;
                tmp = tmp << 1;
            }
            intVal = ((parityCnt % 2 == 0) ? intVal : intVal | carryMask);
            return intVal.ToString("X");
        }

        /// <summary>
        /// Shows the About dialog modally and disposes it afterwards. Any error is logged and shown
        /// to the user instead of propagating.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                AboutForm about = new AboutForm();
                about.ShowDialog(this);
                about.Dispose();
                about = null;
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex, false);
            }
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenProject();
        }

        /// <summary>
        /// The extension is compared in lower case. .cdp loads as a standalone project, with no
        /// cloud project and not in SDK mode, and .mds goes to the multi-design loader. Any other
        /// type shows an error box and returns false. Unlike OpenProject, this method does not
        /// change the workspace directory.
        /// </summary>
        private bool LoadProject(string path)
        {
            string ext = Path.GetExtension(path).ToLower();

            if (ext == ".cdp")
            {
                if (!LoadSingleProject(path, false, null, false))
                    return false;
            }
            else if (ext == ".mds")
            {
                if (!OpenMultiProject(path))
                    return false;
            }
            else
            {
                UIHelpers.MessageBox(this, "Unknown file type " + path, "Load Project",
                                     MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// With no image properties, all three image buttons are disabled. Otherwise each button is
        /// enabled when no user is logged in or the user may capture and save images, and the TWAIN
        /// button also needs isTwainEnable. For example, a logged-in user without capture rights
        /// gets all three disabled.
        /// </summary>
        private void SetImageMenus()
        {	       
            if (CurrentDataSourceProperties.TBL_ImageProperties.Count == 0)
            {
                toolStripDropDownButtonTwain.Enabled = false;
                toolStripButtonLoadImage.Enabled = false;
                toolStripButtonImagePropertie.Enabled = false;
               
            }
            else
            {
				UserDetails userDetails = LoginService.Instance.User;
                toolStripDropDownButtonTwain.Enabled = isTwainEnable && (userDetails == null || userDetails.CanCaptureAndSaveImage);
                toolStripButtonLoadImage.Enabled = (userDetails == null || userDetails.CanCaptureAndSaveImage);
                toolStripButtonImagePropertie.Enabled = (userDetails == null || userDetails.CanCaptureAndSaveImage);               
            }
        }

        /// <summary>
        /// Any file that is not .cdp goes to the multi-design loader, even though the filter lists
        /// only .cdp and .mds. The folder is stored as the project's workspace directory only after
        /// a successful load, and the WorkspaceDirectory property consults that setting second.
        /// </summary>
        private void OpenProject()
        {
            try
            {
                openProjectFileDialog.Filter = "Card Designer Project (*.cdp)|*.cdp|Multi Design Project (*.mds)|*.mds";
                openProjectFileDialog.InitialDirectory = WorkspaceDirectory;
                if (openProjectFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    string ext = Path.GetExtension(openProjectFileDialog.FileName);

                    if (ext.ToLower() == ".cdp")
                    {
                        if (!LoadSingleProject(openProjectFileDialog.FileName, false, null, false))
                            return;
                    }
                    else
                    {
                        if (!OpenMultiProject(openProjectFileDialog.FileName))
                            return;
                    }

                    CurrentProjectSettings.WorkspaceDirectory.Set(Path.GetDirectoryName(openProjectFileDialog.FileName));
                }
            }
            catch (Exception ex)
            {
                // The exception message is shown to the user and the full exception is logged.
                // Failures that the loaders report themselves return false and never reach this
                // handler.
                UIHelpers.MessageBox(this,
                                     "Unable to load project. Failed with error :\r\n" + ex.Message,
                                     "Open Project", MessageBoxIcon.Error);
                logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the first directory that exists on disk from three sources. The global
        /// configuration is checked first, then the current project's setting when a project is
        /// loaded, and finally Path.GetDirectoryName of the executable directory, which is returned
        /// without an existence check.
        /// </summary>
        public string WorkspaceDirectory
        {
            get
            {
                var workspaceDirectory = GlobalConfiguration.Instance.WorkspaceDirectory.Get();
                if (!string.IsNullOrEmpty(workspaceDirectory) && Directory.Exists(workspaceDirectory))
                {
                    return workspaceDirectory;
                }

                if (CurrentProjectSettings != null)
                {
                    workspaceDirectory = CurrentProjectSettings.WorkspaceDirectory.Get();
                    if (!string.IsNullOrEmpty(workspaceDirectory) && Directory.Exists(workspaceDirectory))
                        return workspaceDirectory;
                }

                // Default Workspace
                workspaceDirectory = Path.GetDirectoryName(FileHelpers.GetExeDirectory());
                return workspaceDirectory;
            }
        }

        /// <summary>
        /// The result of LoadProject is ignored here. LoadProject and LoadSingleProject already
        /// show a message box on failure.
        /// </summary>
        internal void LoadRemoteProject(string path)
        {
            if (!LoadProject(path))
            {
            }
        }

        /// <summary>
        /// Unbinds the grid from the project's records, adds a text column for each unknown key,
        /// then replaces all grid rows with one row holding the values.
        /// </summary>
        internal void LoadRemoteValues(Dictionary<string, object> values)
        {
            // A data-bound grid takes no rows of its own.
            dataGridView.DataSource = null;
            // Each key is first offered to the back panel's magnetic control and then also becomes
            // a grid column. A key such as "Mag1_Track2" therefore both fills a track and adds a
            // column.
            foreach (var key in values.Keys)
            {
                TryLoadMagneticPathRemoteValues(key, values[key]);
                if (!dataGridView.Columns.Contains(key))
                {
                    var column = new DataGridViewColumn
                    {
                        HeaderText = key,
                        Name = key,
                        CellTemplate = new DataGridViewTextBoxCell(),
                    };

                    dataGridView.Columns.Add(column);
                }
            }
            // Clearing the rows before adding one leaves exactly one row holding the values. Keys
            // missing from values leave their cells empty.
            dataGridView.Rows.Clear();
            var rowIndex = dataGridView.Rows.Add();
            foreach (var key in values.Keys)
            {
                dataGridView.Rows[rowIndex].Cells[key].Value = values[key];
            }
            // Selecting the first cell makes the new row current.
            dataGridView.CurrentCell = dataGridView.Rows[0].Cells[0];
        }

        /// <summary>
        /// Keys without an underscore are ignored. Otherwise the text before the first underscore
        /// must match the name of the first MagneticPathControl on the back panel, and the text
        /// after it picks the track. "Mag1_Track1" sets TrackOne, while "Mag1_x_Track1" yields the
        /// track "x" and is ignored. Track names are case-sensitive.
        /// </summary>
        private void TryLoadMagneticPathRemoteValues(string key, object value)
        {
            if (!key.Contains("_"))
            {
                return;
            }

            var magneticControl = (MagneticPathControl) ControlHelpers.FindControlByType(currentBackPanel, typeof (MagneticPathControl));
            var name = key.Split('_')[0];
            var track = key.Split('_')[1];
            if (null != magneticControl && magneticControl.Name == name)
            {
                if (track == "Track1")
                {
                    magneticControl.TrackOne = value.ToString();
                }
                else if (track == "Track2")
                {
                    magneticControl.TrackTwo = value.ToString();
                }
                else if (track == "Track3")
                {
                    magneticControl.TrackThree = value.ToString();
                }
            }
        }

        /// <summary>
        /// Loads one .cdp project into the form and returns true on success. CleanUI runs first
        /// only for a standalone load, so the sub-projects of a multi-design load keep the shared
        /// state. Any failure calls CleanUI and returns false. A CancelCurrentOperationException
        /// fails silently, and other exceptions show an error box.
        /// </summary>
        public bool LoadSingleProject(string path, bool isPartOfMultiDesignProjectLoading, CloudProject cloudProject, bool sdkMode)
        {
            // Binding and layout stay suspended for the whole load and are resumed when it ends,
            // whether it succeeded or failed.
            using (new CursorGuard(Cursors.WaitCursor))
            {
                bindingSource1.SuspendBinding();
                dataGridView.SuspendLayout();
                try
                {
                    // A missing file throws inside the try, so it takes the same CleanUI, error
                    // box and false path as any other failure.
                    if (!File.Exists(path))
                        throw new FileNotFoundException(string.Format("The file {0} does not exists", path));

                    if (!isPartOfMultiDesignProjectLoading)
                        CleanUI();

                    this.cloudProject = cloudProject;
                    this.sdkMode = sdkMode;

                    logger.InfoFormat("Path={0}", path);
                    XmlDocument xml = new XmlDocument();
                    xml.Load(path);
                    // Overrides are loaded next to the project file and applied to the connection
                    // settings before the database type check, so the license check sees the
                    // overridden values.
                    var projectOverrides = ProjectXml.TryLoadProjectOverrides(path);

                    XmlElement root = xml.DocumentElement;
                    if (root == null)
                        throw new Exception("Invalid project file");

                    formViewAdding = false;
                    lastControl = null;
                    oldPhotoValue = string.Empty;
                    photoColumn = string.Empty;
                    currentProjectPath = path;
                    currentProjectModifiedDate = File.GetLastWriteTime(currentProjectPath);
                    projectName = Path.GetFileNameWithoutExtension(path);
                    // The title shows the project name, thirty spaces and a license part. A valid,
                    // non-temporary license shows "RegisteredTo : " followed by the user's
                    // company, and a temporary one shows "NOT REGISTERED" with no company.
                    Text = string.Format("Card Production - Project {0}{1}{2}{3} ",
                                         projectName,
                                         new string(' ', 30),
                                         LicenseManager.Current.Validate() ? (LicenseManager.Current.License.IsTemporary ? "NOT REGISTERED" : "RegisteredTo : ") : "",
                                         (LicenseManager.Current.License.IsTemporary ? "" : LicenseManager.Current.License.UserCompany));

                    LoadRightToLeftSetting(root);

                    LoadSaveSorting(root);
                    LoadViewSettings(xml);
                    LoadCameraSettings(root);

                    projConnSettings = LoadConnectionSettings(root);

                    if (projectOverrides != null)
                        projectOverrides.Override(projConnSettings);

                    // The database check runs only when a connection string is present. An Unknown
                    // type is resolved from the provider and the connection string, and failing to
                    // resolve it aborts the load. The license list is matched against the enum
                    // name with underscores shown as spaces, so a value A_B is looked up as "A B".
                    if (projConnSettings != null && !string.IsNullOrEmpty(projConnSettings.ConnectionString))
                    {
                        if (projConnSettings.DBType == DBTypes.Unknown)
                        {
                            DBTypes dbType2;
                            if (!DbUtils.GetDBType(projConnSettings.ProviderName, projConnSettings.ConnectionString, out dbType2))
                                throw new Exception("Cannot validate choice.");

                            projConnSettings.DBType = dbType2;
                        }

                        if (!LicenseManager.Current.License.Databases.Contains(projConnSettings.DBType.ToString().Replace("_", " ")))
                        {
                            throw new Exception("Not allowed database type");
                        }
                    }

                    LoadGridStyle(root);
                    LoadProjectSettingsByFilePath(path, root);

                    // The form view is loaded before BindFormViewControls, so the bindings attach
                    // to the controls it creates.
                    LoadFormView(root);

                    LoadExportOptions(root);
                    LoadImageCompression(root);
                    LoadSpoolEmptyTimeout(root);

                    BindFormViewControls();

                    LoadPrintEPSettings(root);

                    // When sort saving is off, tableSort is empty, so sortedColumns and sortOrder
                    // are parsed from an empty string.
                    if (isSaveSorting)
                    {
                        tableSort = GetXmlSetting(xml, "TableSort", "");
                        FixTableSortString();
                    }
                    else
                        tableSort = string.Empty;

                    sortedColumns = ParseSortedColumnNames(tableSort);
                    sortOrder = ParseFirstSortOrder(tableSort);

                    // A missing setting defaults to ByOperatingSystem. A name that is not in
                    // PrintJobMode makes Enum.Parse throw, and the load fails.
                    printJobControlMode = (PrintJobMode)Enum.Parse(typeof(PrintJobMode), GetXmlSetting(xml, "PrintJobControlMode", "ByOperatingSystem"));

                    List<string> failedComponents = new List<string>();

                    // The paging combo visibility, paging mode and page size are set only when
                    // connection settings exist.
                    if (projConnSettings != null)
                    {
                        toolStripComboBoxPagingMode.Visible = projConnSettings.AllowChangingPagingMode;
                        pagingMode = projConnSettings.EnablePaging ? PagingMode.Enable : PagingMode.Disable;
                        UpdatePagingModeUI();
                        pageSize = projConnSettings.DefaultPageSize;
                        UpdatePageSizeUI();
                    }

                    orderByColumnName = null;
                    orderByASC = true;

                    // Connect runs before the plug settings and ConfigureDataGrid. Each plug's
                    // settings replace the earlier ones in CurrentRuntimeProjectSettings, where
                    // EncodeEMCard and ReadSerialUsingInetPlug read them during printing.
                    Connect();
                    LoadEMPlug(path);
                    LoadMifarePlug(path);
                    LoadNfcPlug(path);
                    ConfigureDataGrid();

                    var user = LoginService.Instance.User;
                    // The production log records the logged-in user's login name, or "user" when
                    // nobody is logged in.
                    logWriter = new ProductionLogWriter(projectName, user != null ? user.LoginName : "user",
                                                        projConnSettings);

                    // Only standalone loads are added to the recent projects list, so the
                    // sub-projects of a multi-design project do not appear there one by one.
                    if (!isPartOfMultiDesignProjectLoading)
                    {
                        recentProjects.AddProject(path);
                        recentProjectsStorage.Save();
                        ReloadRecentProjectsMenu();
                    }

                    IndexerDGV();
                    SetAutoIncrementColumnDefaults();

                    EnableProjectControls(true);

                    if (CurrentProjectSettings.ViewImageWindowIsVisible.Get())
                        EnsureFormSaveImageIsOpened();

                    // Binding problems from the constant values and from both panels are collected
                    // in failedComponents and shown together in one dialog, not as one error per
                    // control.
                    BindConstantFormValues(CurrentRuntimeProjectSettings, failedComponents);

                    CheckPanelBinding(currentWorkPanel.Controls, currentWorkPanel.Name, failedComponents);
                    CheckPanelBinding(currentBackPanel.Controls, currentBackPanel.Name, failedComponents);

                    // photoColumn takes the column of the first image filter, and becomes empty
                    // when the project has none.
                    DataSourceProperties.TBL_ImagePropertiesRow photoProperty = GetFirstImageDataSourceFilter();
                    if (photoProperty != null)
                        photoColumn = photoProperty.DS_COLUMN_NAME;
                    else photoColumn = string.Empty;

                    // SetImageMenus reads CurrentDataSourceProperties, which is valid here because
                    // the runtime project settings were loaded above.
                    SetImageMenus();

                    if (failedComponents.Count > 0)
                    {
                        ComponentErrorsDialog.Show(this, failedComponents);
                    }

                    SetGridSortMode();

                    ApplyPrintStatusWindowSettings();
                    formPrintSummary.DontShowNextTime = !CurrentProjectSettings.PrintSummaryWindowIsVisible.Get();

                    ClearUIStates();
                }
                catch (CancelCurrentOperationException)
                {
                    CleanUI();
                    return false;
                }
                catch (Exception ex)
                {
                    CleanUI();
                    string errMsg = ex.Message;
                    // This specific Base-64 message is replaced with "Bad project file format" for
                    // the user. The original exception is still logged in full.
                    if (ex.Message.CompareTo("Invalid character in a Base-64 string.") == 0)
                        errMsg = "Bad project file format";
                    logger.Debug("LoadSingleProject failed with error: " + ex.ToString());
                    UIHelpers.ErrorBox(this, errMsg);
                    return false;
                }
                finally
                {
                    // Layout and binding are resumed in the reverse order of suspension on every
                    // path, including the early return false in the catch blocks.
                    dataGridView.ResumeLayout();
                    bindingSource1.ResumeBinding();
                }
                return true;
            }            
        }

        /// <summary>
        /// The EM settings are read from the project file and replace any earlier ones.
        /// EncodeEMCard depends on this value during printing.
        /// </summary>
        private void LoadEMPlug(string projectFilePath)
        {
            CurrentRuntimeProjectSettings.EMPlug = EMPlugin.LoadSettings(projectFilePath);
        }

        /// <summary>
        /// The Mifare settings are read from the project file and replace any earlier ones in the
        /// runtime settings.
        /// </summary>
        private void LoadMifarePlug(string projectFilePath)
        {
            CurrentRuntimeProjectSettings.MifarePlug = MifarePlugin.LoadSettings(projectFilePath);
        }

        /// <summary>
        /// The NFC settings are read from the project file and replace any earlier ones in the
        /// runtime settings.
        /// </summary>
        private void LoadNfcPlug(string projectFilePath)
        {
            CurrentRuntimeProjectSettings.NfcPlug = Nfc.NfcPlugin.LoadSettings(projectFilePath);
        }
    }
}
