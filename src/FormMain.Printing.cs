/*
 * Commits form-view edits into the record grid and runs print jobs over grid rows. A commit checks
 * confirmation boxes, copies the last focused form control's value into its cell, ends pending
 * edits and saves through UpdateDataSource. Each print entry point builds a PrintOperationState
 * and passes it to DoPrint. DoPrint blocks a second job through printJobIsRunning, sets up a fresh
 * printSettingsDialog and hands off to PrintRows. PrintRows picks the rows, can poll printer
 * status on a pool thread, and prints each row through PrintRow, which runs the encoding steps
 * with cancellation checks between them. The dialog's choices, the cancellation flag and the
 * ignoreUpdatePreview counter are state shared across these steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BLM;
using Common;
using DesignerControls;
using log4net;
using Plugins.Common;
using RunTimeControls;
using UI.Common;
using Fargo.PrinterSDK;

namespace CardProduction
{
	public sealed partial class FormMain : Form, IProductionProject, IPluginHost, IPrintReport, ICardProductionApp
	{
		

		/// <summary>
		/// Stops at the first confirmation box that fails, so at most one error message is shown
		/// per commit; with no confirmation boxes on formPanel it returns true.
		/// </summary>
		bool ValidateConfirmBoxControls()
		{
			FormConfirmBoxControl[] confirmBoxControls = Common.ControlHelpers.GetControlsByType< RunTimeConfirmBoxControl>(formPanel, true, true);

			foreach (FormConfirmBoxControl confirmBox in confirmBoxControls)
			{
				if (!Validate(confirmBox))
					return false;
			}
			return true;
		}

		/// <summary>
		/// A box passes when it names no control to check or when no control with that name is
		/// found in formPanel.
		/// </summary>
		bool Validate(FormConfirmBoxControl confirmBox)
		{
			if (string.IsNullOrEmpty(confirmBox.ControlToValidate))
				return true;

			// The named target is cast to a text box, so ControlToValidate must name a
			// RunTimeTextBoxControl.
			RunTimeTextBoxControl textBox = (RunTimeTextBoxControl)Common.ControlHelpers.FindControlByName(formPanel, confirmBox.ControlToValidate);
			if (textBox == null)
				return true;

			string confirmBoxValue = confirmBox.Text;
			object textboxValue = textBox.GetValue();
			// Uses the value object's own Equals against the typed text, so for a string value
			// "1234" the box must hold exactly "1234".
			if (!textboxValue.Equals(confirmBoxValue))
			{
				// The configured message may use {0} for the field name and {1} for the expected
				// value; an empty setting falls back to the built-in text below.
				string fieldConfirmationErrorMessage = currentProjectSettings.FieldConfirmationErrorMessage.Get();
				if (string.IsNullOrEmpty(fieldConfirmationErrorMessage))
					fieldConfirmationErrorMessage =	"Confirmation failed for field {0}.\n\nPlease type the value {1} into the confirmation box";

				fieldConfirmationErrorMessage = string.Format(fieldConfirmationErrorMessage, confirmBox.ControlToValidate, textboxValue.ToString());
				UIHelpers.MessageBox(this, fieldConfirmationErrorMessage, "Confirmation", MessageBoxIcon.Error);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Order matters: confirmation boxes are checked before anything is written, the focused
		/// control's value is pushed into the row, and both edit layers are ended so the data row
		/// holds every change before UpdateDataSource saves. Any exception is shown through
		/// ShowCommitError and gives false.
		/// </summary>
		public bool CommitChanges()
		{

			try
			{
				// The row is captured before saving so the same row is used to reload project
				// settings afterwards.
				DataGridViewRow row = dataGridView.CurrentRow;

				if (formViewAdding || formViewEditing)
				{
					if (!ValidateConfirmBoxControls())
						return false;
					// The last focused form control may hold a value its cell has not received
					// yet, so it is copied into the current row here.
					if (lastFocusedControlInsideFormView != null)
						UpdateGridCellByFormViewControl(row, lastFocusedControlInsideFormView);
				}

				dataGridView.EndEdit();
				GridCurrencyManager.EndCurrentEdit();

				if (!UpdateDataSource())
					return false;

				// UI state is cleared and settings reloaded only after a successful save; a failed
				// save returns before this point.
				ClearUIStates();
				LoadProjectSettingsByRow(row);
				UpdateAllViews();

				return true;
			}
			catch (Exception ex)
			{
				ShowCommitError(ex);
				return false;
			}
		}

		/// <summary>
		/// Writes a form control's value into the grid cell named by its data member; a null data
		/// member or null value leaves the cell unchanged.
		/// </summary>
		private void UpdateGridCellByFormViewControl(DataGridViewRow row, IRunTimeControl runtimeControl)
		{
			string controlName = runtimeControl.GetDataMember();
			if (controlName == null)
				return;

			object controlPrintValue = runtimeControl.GetValue();
			if (controlPrintValue == null)
				return;

			// The previous flag value is kept and restored in finally, so a nested call does not
			// clear an outer update's flag.
			bool localDuringGridViewUpdate = duringGridViewUpdate;
			duringGridViewUpdate = true;

			try
			{
				// The null-row return sits inside try so the flag is still restored.
				if (row == null)
					return;
				row.Cells[controlName].Value = controlPrintValue;
			}
			finally
			{
				duringGridViewUpdate = localDuringGridViewUpdate;
			}
		}

		/// <summary>
		/// Always passes while isCommitting is set. Otherwise it checks only when the value
		/// changed, the column is marked Unique and the new value is not empty. oldValue must not
		/// be null, since Equals is called on it.
		/// </summary>
		private bool ValidateCellUniqueness(string columnName, string oldValue, string newValue)
		{
			if (isCommitting)
				return true;

			if (!oldValue.Equals(newValue))
			{
				if (dtRecords.Columns[columnName].Unique && newValue != String.Empty)
				{
					bool valueExistsInTable = ValueExistsInTable(newValue, columnName);
					if (valueExistsInTable)
					{
						UIHelpers.MessageBox(this, string.Format("Column '{0}' is constrained to be unique. Value '{1}' is already present.", columnName, newValue), "Error", MessageBoxIcon.Error);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Linear scan of every row comparing upper-cased text, so "abc" matches an existing "ABC";
		/// a null value or unknown column gives false.
		/// </summary>
		private bool ValueExistsInTable(string newValue, string columnName)
		{
			bool exists = false;
			if (newValue != null)
			{
				int columnIndex = dtRecords.Columns.IndexOf(columnName);
				if (columnIndex != -1)
				{
					foreach (DataRow row in dtRecords.Rows)
					{
						if (row.ItemArray[columnIndex].ToString().ToUpper().Equals(newValue.ToUpper()))
						{
							exists = true;
							break;
						}
					}
				}
			}
			return exists;
		}

		/// <summary>
		/// Records the focused form control; the as cast leaves lastFocusedControlInsideFormView
		/// null for controls that are not IRunTimeControl, and CommitChanges then skips the cell
		/// copy.
		/// </summary>
		private void FormControls_GotFocus(object sender, EventArgs e)
		{
			currentFormViewControl = (Control)sender;
			lastFocusedControlInsideFormView = sender as IRunTimeControl;
		}

		private void FormControls_LostFocus(object sender, EventArgs e)
		{
			lastControl = (Control)sender;
		}

		/// <summary>
		/// Grid focus updates currentFormViewControl but leaves lastFocusedControlInsideFormView as
		/// it was.
		/// </summary>
		private void dataGridView_GotFocus(object sender, EventArgs e)
		{
			currentFormViewControl = (Control)sender;
		}

		private void dataGridView_LostFocus(object sender, EventArgs e)
		{
			lastControl = (Control)sender;
		}

		/// <summary>
		/// Logs the exception as fatal, then shows it to the user without closing the form.
		/// </summary>
		private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			Common.Logger.Instance.FatalFormat("Unhandled exception occured in Main Application thread: {0}", e.Exception);

			UIHelpers.ErrorBox(this, e.Exception, false);
		}

		/// <summary>
		/// Counts processes with this process's name; more than one means another instance exists,
		/// so the current (newer) process warns and kills itself, skipping any further shutdown
		/// code.
		/// </summary>
		private void CheckRunningProcess()
		{
			System.Diagnostics.Process[] otherProcess = null;

			otherProcess = System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName);

			if (otherProcess.Length > 1)
			{
				UIHelpers.MessageBox(
					this,
					"There is another instance of this application that is running.",
					"Card Production",
					MessageBoxIcon.Warning);

				System.Diagnostics.Process.GetCurrentProcess().Kill();
			}
		}

		/// <summary>
		/// Disabling leaves the cell back color as it is; enabling resets it to the grid style's
		/// data cell color.
		/// </summary>
		private void EnableGrid(bool enabled)
		{
			logger.Debug("EnableGrid: " + enabled.ToString());

			splitContainerMain.Enabled = enabled;
			dataGridView.Enabled = enabled;
			if (enabled)
			{
				dataGridView.DefaultCellStyle.BackColor = gridStyle.DataCell.BackColor;
			}
		}

		/// <summary>
		/// Canceles printing. Should be called from the background thread.
		/// </summary>
		public void CancelPrinting()
		{
			// Sets only the pending flag; the running job notices it at PrintRow's next
			// CheckIfPrintIsCanceled, so the step in progress finishes first. Nothing happens when
			// no job is running.
			if (IsPrintJobRunning)
			{
				ReportPrintProgressAsync("Canceling print...");
				printCancellationPending = true;
			}
		}

		private void toolStripButtonFastPrint_Click(object sender, EventArgs e)
		{
			PrintFast();
		}

		/// <summary>
		/// Default state: the print settings dialog is shown before printing.
		/// </summary>
		private void PrintNormal()
		{
			logger.Debug("PrintNormal - BEGIN");

			PrintOperationState printState = new PrintOperationState();
			DoPrint(printState);
		}

		/// <summary>
		/// Skips the settings dialog and uses the defaults ConfigurePrintSettingsDialog sets;
		/// returns DoPrint's result.
		/// </summary>
		public bool PrintFast()
		{
			logger.Debug("PrintFast");

			PrintOperationState printState = new PrintOperationState();
			printState.IsPrintFast = true;

			return DoPrint(printState);
		}

		private void PrintEP()
		{
			logger.Debug("PrintEP - BEGIN");

			// Only null is checked here; the path is handed to DoPrint as it is.
			if (printEPFilePath == null)
			{
				logger.Debug("printEPFilePath is empty, cancel printing");
				return;
			}

			PrintOperationState printState = new PrintOperationState();
			printState.IsExternalProject = true;
			printState.ExternalProjectFilePath = printEPFilePath;
			DoPrint(printState);
		}

		/// <summary>
		/// Current project is a badge project
		/// </summary>
		private bool IsBadgeProject
		{
			// A multi-design project is never treated as a badge project; otherwise the front
			// side's setting decides.
			get
			{
				if (isMultiDesignProject)
					return false;

				return currentRuntimeProjectSettings.Front.IsBadge;
			}
		}

		private void PrintPreview()
		{
			logger.Debug("PrintPreview - BEGIN");

			try
			{
				// Badge projects may preview several rows; card projects need a single selected
				// row.
				if (dataGridView.SelectedRows.Count > 1 && !IsBadgeProject)
				{
					UIHelpers.MessageBox(this, "Print preview is available only for single record selection. Please change your selection and try again", "Print Preview", MessageBoxIcon.Error);
					return;
				}

				PrintOperationState printState = new PrintOperationState();
				printState.IsPrintPreview = true;
				DoPrint(printState);
			}
			catch (Exception ex)
			{
				logger.Error(ex.ToString());
				UIHelpers.ErrorBox(this, ex, false);
			}
		}

		/// <summary>
		/// Returns false when another job runs, the dialog is cancelled, an exception escapes or
		/// the run ends Failed. An empty grid returns true. Exceptions, including cancellation
		/// rethrown by PrintRows, end in the outer catch and show a message box unless
		/// PrintServerMode is set.
		/// </summary>
		public bool DoPrint(PrintOperationState printState)
		{
            try
            {
                #region Log print params
                logger.Debug("DoPrint - BEGIN");

                logger.Debug("    ExternalProjectFilePath: " + printState.ExternalProjectFilePath);
                logger.Debug("    IsBadgeProject: " + printState.IsBadgeProject);
                logger.Debug("    IsExternalProject: " + printState.IsExternalProject);
                logger.Debug("    IsPrintFast: " + printState.IsPrintFast);
                logger.Debug("    IsPrintPreview: " + printState.IsPrintPreview);
                logger.Debug("    OriginalProject: " + printState.OriginalProject);
                logger.Debug("    OverwritePrinter: " + printState.OverwritePrinterSettings);
                logger.Debug("    OverwritePrinter: " + printState.OverwritePrinterSettings);
                #endregion Log print params
                if (IsPrintJobRunning)
                {
                    UIHelpers.MessageBox(this, "Another print job is in progress.\r\nPlease wait for job end.", "Print", MessageBoxIcon.Warning);
                    return false;
                }

                // Saved so the current cell can be restored after a completed job.
                DataGridViewCell savedCell = dataGridView.CurrentCell;

                // Both flags are set before the inner try so its finally always clears the running
                // flag; that flag also ends the status polling loop in PrintRows.
                printCancellationPending = false;
                printJobIsRunning = true;
                try
                {
                    if (dataGridView.Rows.Count == 0)
                    {
                        logger.Debug("No rows in grid. Print is cancelled");
                        return true;
                    }

                    // The grid's new-row placeholder is deselected so it is not counted as a
                    // selected row.
                    DataGridViewRow lastRow = dataGridView.Rows[dataGridView.Rows.Count - 1];
                    if (lastRow.IsNewRow && lastRow.Selected)
                    {
                        logger.Debug("Selecting last row since it is the new row line");
                        lastRow.Selected = false;
                    }
                    if (!ConfigurePrintSettingsDialog(printState))
                    {
                        logger.Debug("ConfigurePrintSettingsDialog returned false. Print is cancelled");
                        return false;
                    }
                    // Only normal print and preview show the dialog; fast and external-project
                    // prints use the defaults from ConfigurePrintSettingsDialog.
                    if (!printState.IsPrintFast && !printState.IsExternalProject)
                    {
                        DialogResult printSettingsDialogResult = printSettingsDialog.ShowDialog(this);
                        if ((printSettingsDialogResult != DialogResult.OK))
                        {
                            logger.Debug("printSettingsDialog.ShowDialog returned non OK DialogResult. Print is cancelled");
                            return false;
                        }
                        printState.OverwritePrinterSettings = printSettingsDialog.OverwritePrinterSettings;
                        // An empty choice becomes null because PrintRow tests OverwriteProject
                        // against null.
                        printState.OverwriteProject = String.IsNullOrEmpty(printSettingsDialog.OverwriteProject) ? null : printSettingsDialog.OverwriteProject;

                        logger.Debug("printState.OverwritePrinter: " + printState.OverwritePrinterSettings);
                        logger.Debug("printState.OverwriteProject: " + printState.OverwriteProject);
                    }

                    if (!printState.IsPrintPreview && CurrentProjectSettings.ShowPrintStatusWindowOnPrinting.Get())
                    {
                        ShowPrintStatus();
                    }
                    // StandardPrintController prints without the framework's progress dialog.
                    pd.PrintController = new StandardPrintController();
                    printState.OriginalProject = currentProjectPath;

                    if (printState.IsExternalProject)
                    {
                        printEPIsRunning = true;
                    }

                    // Set here so PrintRows takes the badge path for single-design badge projects.
                    if (!isMultiDesignProject && currentRuntimeProjectSettings.Front.IsBadge)
                    {
                        printState.IsBadgeProject = true;
                    }

                    PrintRows(printState);
                    // A run that failed was reported by PrintRows; the caller learns of it here.
                    return printState.Status != PrintStatus.Failed;
                }
                finally
                {
                    // Runs on every exit path: clears the job flags, restores the project and
                    // moves focus back to the grid. The saved cell is reselected only when the run
                    // completed.
                    printJobIsRunning = false;

                    if (printState.IsExternalProject)
                    {
                        printEPIsRunning = false;
                    }

                    RestoreProject(printState);

                    dataGridView.Focus();
                    if (printState.Status == PrintStatus.Completed)
                    {
                        dataGridView.CurrentCell = savedCell;
                        dataGridView.CurrentCell.Selected = true;
                    }
                }
            }
            catch(Exception ex)
            {
                if (!settings.PrintServerMode)
                {
                    MessageBox.Show(ex.Message);
                }

                return false;
            }
				
		}

		/// <summary>
		/// False when no Inet plugin is loaded. For multi-design it is true if any project behind
		/// the selected cells uses the plug; otherwise the current project's plug must exist and be
		/// enabled.
		/// </summary>
		private bool HasInetPlug()
		{
			if (pluginsLoader.InetPlugin == null)
			{
				return false;
			}

			if (isMultiDesignProject)
			{
				MultiDesignSingleProjectSettings[] projects = GetProjectsFromSelectedCells();
				foreach (var project in projects)
				{
					if (project.HasInetPlug())
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				return (CurrentRuntimeProjectSettings.InetPlug != null
					&& CurrentRuntimeProjectSettings.InetPlug.Enabled);
			}
		}

		/// <summary>
		/// Same pattern as HasInetPlug: any selected multi-design project with an NFC plug, or the
		/// current project's setting; there is no loaded-plugin check here.
		/// </summary>
		public bool HasNfc()
		{
			if (isMultiDesignProject)
			{
				MultiDesignSingleProjectSettings[] projects = GetProjectsFromSelectedCells();
				foreach (var project in projects)
				{
					if (project.HasNfcPlug())
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				return CurrentRuntimeProjectSettings.HasNfcPlug();
			}
		}

		/// <summary>
		/// Any selected multi-design project with a Mifare plug, or the current project's setting.
		/// </summary>
		public bool HasMifare()
		{
			if (isMultiDesignProject)
			{
				MultiDesignSingleProjectSettings[] projects = GetProjectsFromSelectedCells();
				foreach (var project in projects)
				{
					if (project.HasMifarePlug())
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				return CurrentRuntimeProjectSettings.HasMifarePlug();
			}
		}

		/// <summary>
		/// Any selected multi-design project with an EM plug, or the current project's setting.
		/// </summary>
		public bool HasEMPlug()
		{
			if (isMultiDesignProject)
			{
				MultiDesignSingleProjectSettings[] projects = GetProjectsFromSelectedCells();
				foreach (var project in projects)
				{
					if (project.HasEMPlug())
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				return CurrentRuntimeProjectSettings.HasEMPlug();
			}
		}

		/// <summary>
		/// Creates a new dialog bound to pd for every job; PrintRows, CollectRowsToPrint and the
		/// encoders later read its checked options and copy count. Always returns true.
		/// </summary>
		private bool ConfigurePrintSettingsDialog(PrintOperationState printState)
		{
			printSettingsDialog = new FormPrintSettings(pd);
			logger.Debug("ConfigurePrintSettingsDialog - BEGIN");
			printSettingsDialog.MultiDesignProject = multiDesignProject;
			printSettingsDialog.AllowChangeProject = isMultiDesignProject && !printState.IsExternalProject;

			// Preview turns off every encoder plug.
			if (printState.IsPrintPreview)
			{
				printSettingsDialog.InetPlugEnabled = false;
				printSettingsDialog.EMPlugEnabled = false;
				printSettingsDialog.MifarePlugEnabled = false;
				printSettingsDialog.NFCPlugEnabled = false;
			}
			else
			{
				printSettingsDialog.InetPlugEnabled = HasInetPlug();
				printSettingsDialog.EMPlugEnabled = HasEMPlug(); 
				printSettingsDialog.MifarePlugEnabled = HasMifare();
				printSettingsDialog.NFCPlugEnabled = HasNfc();
			}

			// Magnetic stripe encoding is offered only when the back panel holds a
			// MagneticPathControl and this is not a preview.
			if (!printState.IsPrintPreview && currentBackPanel != null && Common.ControlHelpers.FindControlByType(currentBackPanel, typeof(MagneticPathControl)) != null)
			{
				printSettingsDialog.MagneticStripeEnabled = true;
			}
			else
			{
				printSettingsDialog.MagneticStripeEnabled = false;
			}

			// Smart card encoding is both offered and pre-checked when the work panel holds a
			// SmartCardControl.
			if (!printState.IsPrintPreview && Common.ControlHelpers.FindControlByType(currentWorkPanel, typeof(SmartCardControl)) != null)
			{
				printSettingsDialog.SmartCardEnabled = true;
				printSettingsDialog.SmartCardChecked = true;
			}
			else
			{
				printSettingsDialog.SmartCardEnabled = false;
				printSettingsDialog.SmartCardChecked = false;
			}

			// Defaults the row choice: the selected rows when any are selected, else only the
			// current row.
			if (dataGridView.SelectedRows.Count > 0)
			{
				printSettingsDialog.PrintSelected = true;
			}
			else
			{
				printSettingsDialog.PrintCurrentRowOnly = true;
			}

			// Copies always starts at 1; only the shown dialog can change it.
			printSettingsDialog.Copies = 1;

			if (isMultiDesignProject)
			{
				printSettingsDialog.ResetOverwriteProject();
			}

			string printerName;

			RuntimeProjectSettings projectSettings = CurrentRuntimeProjectSettings;

			// "Depends" is used when several multi-design rows are selected and
			// AllSingleProjectsHaveTheSamePrinter returns false. That check covers every project
			// in multiDesignProjects, not only the selected ones.
			if (isMultiDesignProject && dataGridView.SelectedRows.Count > 1 && !AllSingleProjectsHaveTheSamePrinter())
			{
				printerName = "Depends";
			}
			else if (projectSettings != null)
			{
				printerName = PrinterName;
			}
			else
			{
				printerName = "";
			}

			// The name is resolved together with pd's current printer name, and the result
			// preselects the printer the dialog offers to override.
			string selectedRealPrinterName = BLM.PrinterNames.GetRealPrinterName(printerName, pd.PrinterSettings.PrinterName);

			printSettingsDialog.ResetOverwritePrinterSettings(selectedRealPrinterName);

			return true;
		}

		/// <summary>
		/// A set multi-design override printer counts as a match. Otherwise the first project's
		/// printer is the reference: A, A, B returns false at B, and an empty list returns true.
		/// </summary>
		private bool AllSingleProjectsHaveTheSamePrinter()
		{
			if (!String.IsNullOrEmpty(multiDesignOverwritePrinterName))
			{
				return true;
			}

			string singleProjectPrinterName = null;
			foreach (MultiDesignSingleProjectSettings settings in multiDesignProjects)
			{
				if (singleProjectPrinterName == null)
				{
					singleProjectPrinterName = settings.PrinterName;
				}
				else if (settings.PrinterName != singleProjectPrinterName)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Several selected cells in one row map to the same project; Contains keeps one entry
		/// each, in first-seen order.
		/// </summary>
		private MultiDesignSingleProjectSettings[] GetProjectsFromSelectedCells()
		{
			List<MultiDesignSingleProjectSettings> projects = new List<MultiDesignSingleProjectSettings>();
			foreach (DataGridViewCell cell in dataGridView.SelectedCells)
			{
				DataGridViewRow row = dataGridView.Rows[cell.RowIndex];
				MultiDesignSingleProjectSettings settings = FindSingleProjectSettingsByRow(row);
				if (settings != null)
				{
					if (!projects.Contains(settings))
						projects.Add(settings);
				}
			}
			return projects.ToArray() ;
		}

		private void printToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Print();
		}

		/// <summary>
		/// Exceptions from PrintNormal are logged and shown instead of reaching the menu handler's
		/// caller.
		/// </summary>
		private void Print()
		{
			try
			{
				PrintNormal();
			}
			catch (Exception ex)
			{
				logger.Error(ex.ToString());
				UIHelpers.ErrorBox(this, ex, false);
			}
		}

		private bool IsPrintJobRunning
		{
			get {
				return printJobIsRunning;
			}
		}

		/// <summary>
		/// Posts the message to the UI thread without waiting, so background threads can report
		/// progress; before the form's handle exists the message is dropped.
		/// </summary>
		private void ReportPrintProgressAsync(string msg)
		{
			if (!this.IsHandleCreated)
			{
				return;
			}
			this.BeginInvoke(new MethodInvoker(delegate
			{
				printStatusWindow.ReportProgress(msg);
			}));
		}

		/// <summary>
		/// Calls the status window directly, so it must run on the UI thread.
		/// </summary>
		private void ReportPrintProgress(string msg)
		{
			printStatusWindow.ReportProgress(msg);
		}
		/// <summary>
		/// Plugins report through this interface from any thread, so it uses the asynchronous
		/// variant.
		/// </summary>
		void IPrintReport.Message(string text)
		{
			ReportPrintProgressAsync(text);
		}
		/// <summary>
		/// Paints the row and its header with the grid's selection colors, so it looks selected
		/// whatever its real selection state.
		/// </summary>
		private void ColorRowAsSelected(DataGridViewRow row)
		{
			if (row != null)
			{
				row.DefaultCellStyle.BackColor = dataGridView.DefaultCellStyle.SelectionBackColor;
				row.DefaultCellStyle.ForeColor = dataGridView.DefaultCellStyle.SelectionForeColor;
				row.HeaderCell.Style.BackColor = dataGridView.DefaultCellStyle.SelectionBackColor;
				row.HeaderCell.Style.ForeColor = dataGridView.DefaultCellStyle.SelectionForeColor;
			}
		}

		/// <summary>
		/// Restores the row and header colors from gridStyle, undoing ColorRowAsSelected.
		/// </summary>
		private void ColorRowAsDefault(DataGridViewRow row)
		{
			if (row != null)
			{
				row.DefaultCellStyle.BackColor = gridStyle.DataCell.BackColor;
				row.DefaultCellStyle.ForeColor = gridStyle.DataCell.ForeColor;
				row.HeaderCell.Style.BackColor = gridStyle.RowHeader.BackColor;
				row.HeaderCell.Style.ForeColor = gridStyle.RowHeader.ForeColor;
			}
		}

		/// <summary>
		/// Collects the rows, starts optional status polling, loads external project and printer
		/// settings, then prints badges in one batch or card rows one by one. Cancellation is
		/// rethrown; other failures raise OnPrintFailed and end here.
		/// </summary>
		private void PrintRows(PrintOperationState printState)
		{
			logger.Debug("PrintRows - BEGIN");
			DataGridViewRow[] rows = CollectRowsToPrint();
			printState.Rows = rows;
			// An empty choice, such as an invalid range, shows a message and returns before any
			// print event is raised.
			if (rows.Length == 0)
			{
				UIHelpers.MessageBox(this, "No record was selected", "Print", MessageBoxIcon.Error);
				return;
			}

			ISmartCardPlugin[] smartCardPlugins = PrepareSmartCardPlugins(printState);

			printState.Plugins = smartCardPlugins;

			logger.Debug("    IsPrintPreview: " + printState.IsPrintPreview);
			logger.Debug("    IsPrintFast: " + printState.IsPrintFast);
			logger.Debug("    IsExternalProject: " + printState.IsExternalProject);
			logger.Debug("    Rows: " + printState.Rows.Length);
			logger.Debug("    Plugins: " + printState.Plugins.Length);
			logger.Debug("    Overwrite Project: " + printState.OverwriteProject);
			logger.Debug("    Overwrite Printer: " + (printState.OverwritePrinterSettings == null ? "" : printState.OverwritePrinterSettings.PrinterName));
			logger.Debug("    OriginalProject: " + printState.OriginalProject);
			logger.Debug("    ExternalProjectFilePath: " + printState.ExternalProjectFilePath);

			OnPrintBegin(printState);  // raise event
			// Status is read from the override printer when one was chosen, else from pd's
			// printer.
			PrinterInfo pInfo = new PrinterInfo((printState.OverwritePrinterSettings ?? pd.PrinterSettings).PrinterName);
			var successEvent = new AutoResetEvent(false);
			var errorEvent = new AutoResetEvent(false);
			// Left as an already finished task when polling is off, so the ContinueWith in finally
			// disposes the events at once.
			Task statusPolling = Task.CompletedTask;

			// The setting is compared as the string "True"; preview never polls.
			if (settings.IS_PRINT_STATUS_CHECKED == "True" && !printState.IsPrintPreview)
				statusPolling = Task.Factory.StartNew(() =>
				{
					// Status polling runs on a pool thread every 100 ms while the rows print on
					// this thread. It stops once the success condition has been met or the job has ended.
					var waitingStates = new List<CurrentActivity>() { CurrentActivity.Idle, CurrentActivity.Feeding, CurrentActivity.Jobfinished };
					// An activity is recorded only when it differs from the last one, so repeated
					// readings add nothing.
					var activities = new List<CurrentActivity>();
					while (printJobIsRunning)
					{
						var activity =  pInfo.CurrentActivity();
						if (activities.LastOrDefault() != activity)
						{
							// HostPause or Error signals the error event but polling goes on, so
							// success can still follow.
							if(activity == CurrentActivity.HostPause || activity == CurrentActivity.Error)
								errorEvent.Set();
							activities.Add(activity);
							// Success needs Idle, Feeding and Jobfinished each seen at least once,
							// in any order; for example Idle, Printing, Feeding, Jobfinished
							// succeeds at Jobfinished.
							if (activities.Intersect(waitingStates).Count() == waitingStates.Count)
							{
								successEvent.Set();
								break;
							}
						}
						Thread.Sleep(100);
					}
				});

			if (printState.IsExternalProject)
			{
				// External projects are loaded once for the whole run; ProjectChanged is then set
				// for RestoreProject in DoPrint's finally.
				LoadProjectSettingsByFilePath(printState.ExternalProjectFilePath, null);
				printState.ProjectChanged = true;
			}

			// && binds tighter than ||: printer settings load for single-design jobs with no
			// override printer and a default other than "Last Used", and always for external
			// projects.
			if (!isMultiDesignProject && printState.OverwritePrinterSettings == null && CurrentRuntimeProjectSettings.DefaultPrinterName != "Last Used" || printState.IsExternalProject)
			{
				LoadPrinterSettings();
			}

			try
			{
				try
				{
					if (printState.IsBadgeProject)
					{
						// Badge runs pass every row's fields, the copy count and the card settings
						// to one controller instead of the per-row loop.
						List<RowData> rowData = new List<RowData>();
						foreach (DataGridViewRow row in rows)
						{
							rowData.Add(new RowData { Fields = RowToDictionary(row) });
						}

						var printController = new PrintBadgeController(PrinterSettings, rowData.ToArray(), printSettingsDialog.Copies, currentRuntimeProjectSettings.Card, printState.IsPrintPreview);
						printController.Start(this);
					}
					else
					{
						// Raised only for card runs; the matching decrement in finally is skipped
						// for badge runs.
						ignoreUpdatePreview++;
						for (int rowIndex = 0; rowIndex < printState.Rows.Length; rowIndex++)
						{
							DataGridViewRow row = printState.Rows[rowIndex];

							// Copies of a row print back to back: rows A, B with 2 copies give A,
							// A, B, B. A row is deselected after each successful copy.
							for (int copyIndex = 0; copyIndex < printSettingsDialog.Copies; copyIndex++)
							{
								// The row id is the value of the first primary key column.
								string rowId = row.Cells[primaryKey[0].ColumnName].Value.ToString();

								logger.Debug("PrintRow - BEGIN: " + rowId + ", " + (rowIndex + 1) + "/" + printState.Rows.Length);
								try
								{
									PrintRow(printState, row, rowId);
									row.Selected = false;
								}
								finally
								{
									logger.Debug("PrintRow - END: " + rowId + ", " + (rowIndex + 1) + "/" + printState.Rows.Length);
								}
							}
						}
					}

					if (Properties.Settings.Default.IS_PRINT_STATUS_CHECKED == "True" && !printState.IsPrintPreview)
					{
						// Waits up to PRINT_SUCCESS_TIMEOUT milliseconds after all rows are sent.
						// A signal set earlier still counts, since an AutoResetEvent stays set
						// until a wait takes it. Index 0 is success, 1 the printer error; the
						// timeout and the error throw into the general catch below.
						int index = WaitHandle.WaitAny(new[] { successEvent, errorEvent }, int.Parse(settings.PRINT_SUCCESS_TIMEOUT));
						if (index == WaitHandle.WaitTimeout)
							throw new TimeoutException();
						if (index == 1)
							throw new OperationCanceledException();
					}

					// Reached only when every row printed and any status wait succeeded.
					OnPrintCompleted(printState);
				}
				catch (CardPrintCancelledException ex)
				{
					// Cancellation is rethrown after the event is raised, so it passes through
					// PrintRows to the caller. Other failures are reported through OnPrintFailed
					// and end here; the Failed status tells DoPrint's caller.
					OnPrintCancelled(printState, ex);
					throw;
				}
				catch (Exception ex)
				{
					OnPrintFailed(printState, ex);
				}
			}
			finally
			{
				// Raised for every outcome of the try, including the rethrown cancellation.
				OnPrintEnd(printState); // raise event
				// Only a card run raised the counter; a badge run left it as it was.
				if (!printState.IsBadgeProject)
					ignoreUpdatePreview--;
				// The wait events are released once the status polling, which may still set them, has ended.
				statusPolling.ContinueWith(task => { successEvent.Dispose(); errorEvent.Dispose(); });
				// Logged after the events are handed to the continuation, which may dispose them
				// later.
				logger.Debug("PrintRows - END");
			}
		}

		/// <summary>
		/// Resolves the project's default printer name. A false result from the loader cancels the
		/// whole print; a null printer keeps the current settings.
		/// </summary>
		private void LoadPrinterSettings()
		{
			string selectedPrinterName = CurrentRuntimeProjectSettings.DefaultPrinterName;
			selectedPrinterName = BLM.PrinterNames.GetRealPrinterName(selectedPrinterName, null);

			PrinterSettings selectedPrinter;
			if (!PrinterHelpers.LoadOSPrinterSetting(this, selectedPrinterName, out selectedPrinter, true))
			{
				throw new CardPrintCancelledException("Print cancelled");
			}
			if (selectedPrinter != null)
			{
				PrinterSettings = selectedPrinter;
			}
		}

		/// <summary>
		/// The modes are tested in this order and only the first set one applies. New-row
		/// placeholders are removed from any result.
		/// </summary>
		private DataGridViewRow[] CollectRowsToPrint()
		{
			List<DataGridViewRow> rows = new List<DataGridViewRow>();
			if (printSettingsDialog.PrintCurrentRowOnly)
			{
				DataGridViewRow currentRow = dataGridView.CurrentRow;
				if (currentRow != null)
				{
					rows.Add(currentRow);
				}
			}
			else if (printSettingsDialog.PrintSelected)
			{
				foreach (DataGridViewRow row in dataGridView.SelectedRows)
				{
					// Inserting at 0 reverses the order in which SelectedRows lists the rows.
					rows.Insert(0, row);
				}
			}
			else if (printSettingsDialog.PrintAll)
			{
				for (int rowIndex = 0; rowIndex < dataGridView.Rows.Count; rowIndex++)
				{
					rows.Add(dataGridView.Rows[rowIndex]);
				}
			}
			else if (printSettingsDialog.PrintRange)
			{
				// The range is 1-based: From 2, To 4 gives indices 1 to 3. Reversed or
				// out-of-bounds ranges add nothing.
				var from = printSettingsDialog.PrintFrom - 1;
				var to = printSettingsDialog.PrintTo - 1;

				if (from <= to && from >= 0 && to < dataGridView.Rows.Count)
				{
					for (int rowIndex = from; rowIndex <= to; rowIndex++)
					{
						rows.Add(dataGridView.Rows[rowIndex]);
					}
				}
			}
			return rows.Where(row => !row.IsNewRow).ToArray();
		}

		/// <summary>
		/// Card images are checked first. Each update runs independently, and any one that changes
		/// data marks the row so PrintRow saves it after printing.
		/// </summary>
		private void PrePrintRow(PrintRowOperationState operation)
		{
			CheckCardImages(operation.Row);

			if (UpdatePrintDate(operation))
			{
				operation.DataSourceUpdated = true;
			}
			if (UpdatePrintCount(operation))
			{
				operation.DataSourceUpdated = true;
			}
			if (UpdateCardName(operation))
			{
				operation.DataSourceUpdated = true;
			}
		}

		/// <summary>
		/// Prints one copy of one row. A chosen override project wins over loading each
		/// multi-design row's own project; an override printer is applied after any project load.
		/// </summary>
		private void PrintRow(PrintOperationState printState, DataGridViewRow row, string rowId)
		{
			if (printState.OverwriteProject != null)
			{
				LoadProjectSettingsByProjectName(printState.OverwriteProject);
				printState.ProjectChanged = true;
			}

			else if (isMultiDesignProject && !printState.IsExternalProject)
			{
				LoadProjectSettingsByRow(row);
				printState.ProjectChanged = true;
			}

			if (printState.OverwritePrinterSettings != null)
			{
				PrinterSettings = printState.OverwritePrinterSettings;
			}

			bool printSucceeded = false;
			// The grid row must be bound to a DataRowView; the cast throws otherwise.
			DataRow rowData = ((DataRowView)row.DataBoundItem).Row;
			PrintRowOperationState rowState = new PrintRowOperationState(printState, row, rowId, this);
			try
			{
				PrePrintRow(rowState);
				OnPrintRowBegin(row, rowState); // raise row event
				// Cancellation is checked between steps, so a pending cancel stops the row before
				// its next encoder or the card print.
				CheckIfPrintIsCanceled();

				ReadDataUsingInetPlugin(row);
				CheckIfPrintIsCanceled();

				EncodeEMCard(row, this);
				CheckIfPrintIsCanceled();


				EncodeSmartCard(rowState);
				CheckIfPrintIsCanceled();

				EncodeMifare(rowState, this);
				CheckIfPrintIsCanceled();

				// Encoding order is Inet read, EM, smart card, Mifare, then NFC; the card is
				// printed last, after all encoding.
				EncodeNfc(rowState, this);
				
				PrintSingleCard(rowState);
				CheckIfPrintIsCanceled();

				// With the Inet plug checked in YesNoAlwaysAskInet mode, the thread waits
				// PreviousJobTimeout seconds after each card; for example 5 gives a 5000 ms sleep.
				if ((pluginsLoader.InetPlugin != null) && (printSettingsDialog.InetPlugChecked) && (printJobControlMode == PrintJobMode.YesNoAlwaysAskInet) && (CurrentRuntimeProjectSettings.InetPlug != null))
				{
					if (CurrentRuntimeProjectSettings.InetPlug.PreviousJobTimeout > 0)
					{
						Thread.Sleep(CurrentRuntimeProjectSettings.InetPlug.PreviousJobTimeout * 1000);
					}
				}
				// Saves only when PrePrintRow changed the data, such as print date or count.
				if (rowState.DataSourceUpdated)
				{
					UpdateDataSource();
				}
				OnPrintRowComplete(rowState); // raise event
				// Set only after every step and the row-complete event have run.
				printSucceeded = true; // for rejectChanges
			}
			catch (CardPrintCancelledException ex)
			{
				OnPrintRowCancel(rowState, ex);
				throw;
			}
			catch (Exception ex)
			{

				// A failed row gets the error text in RowError and a progress message, then the
				// exception is rethrown, which stops the remaining rows and copies.
				OnPrintRowFail(rowState, ex);

				logger.Error(ex);
				((DataRowView)row.DataBoundItem).Row.RowError = ex.Message;
				ReportPrintProgressAsync("Print failed with error: " + ex.Message);
				throw;
			}
			finally
			{
				// Cancelled or failed rows reject pending changes, undoing unsaved PrePrintRow
				// updates before the row-end event.
				if (!printSucceeded)
				{
					DataRowView dataRow = row.DataBoundItem as DataRowView;
					if (dataRow != null)
					{
						dataRow.Row.RejectChanges();
					}
				}
				OnPrintRowEnd(rowState); // raise event
			}
		}

		/// <summary>
		/// Does nothing unless Mifare is checked in the dialog. Each call creates a plugin for pd's
		/// printer and encodes the project's configured blocks from the row's data.
		/// </summary>
		private void EncodeMifare(PrintRowOperationState operation, IPrintReport printReport)
		{
			if (!printSettingsDialog.MifarePlugChecked)
			{
				return;
			}

			ReportPrintProgressAsync("Mifare plug is enabled");
			PluginContracts.IMifarePlugSettings settings = CurrentRuntimeProjectSettings.MifarePlug;
			PluginContracts.IMifarePlugin mifarePlugin = Plugin.FactorySolution.PluginFactory.CreateMifarePlug(CurrentRuntimeProjectSettings.MifarePlug, pd.PrinterSettings.PrinterName, printReport);
			mifarePlugin.Encode(settings.Blocks, operation.DataRow, null);
		}

		/// <summary>
		/// Does nothing unless NFC is checked. Each call creates a plugin for pd's printer and
		/// encodes with the project's NFC settings and the row's data.
		/// </summary>
		private void EncodeNfc(PrintRowOperationState operation, IPrintReport printReport)
		{
			if (!printSettingsDialog.NFCPlugChecked)
			{
				return;
			}

			ReportPrintProgressAsync("Nfc plug is enabled");
			PluginContracts.INfcPlugSettings settings = CurrentRuntimeProjectSettings.NfcPlug;
			PluginContracts.INfcPlugin nfcPlugin = Plugin.FactorySolution.PluginFactory.CreateNfcPlug(CurrentRuntimeProjectSettings.NfcPlug, pd.PrinterSettings.PrinterName, printReport);
			nfcPlugin.Encode(settings, operation.DataRow);
		}
	}
}
