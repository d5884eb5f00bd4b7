/*
 * Manages the main form's grid editing state, image reset, the card printing callbacks and the
 * toolbar and menu handlers, many of which only forward to methods elsewhere in the form. Grid
 * edits flow through CellValueChanged, RowValidating and RowValidated, which share the
 * formViewAdding, formViewEditing, gridViewAdding and gridViewEditing flags and commit through
 * CommitChanges. UpdateRowStyle paints the current row header pink while those flags or hasChanges
 * mark it dirty. Printing goes card by card: OnPrintBegin prepares plugins and the summary window,
 * OnPrintDocumentPage draws the front and then, on a second page, the back, with printPageNumber
 * as the side counter, and OnPrintEnd unlocks the grid and notifies plugins. The
 * ICardProductionApp and IPluginHost members let a host drive the form, load one record and print
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using BLM;
using System.IO;
using Plugins.Common;
using AForge.Imaging;
using System.Linq;
using UI.Common;
using System.Drawing;
using System.Transactions;
using System.Drawing.Printing;
using System.Media;
using BL;
using ZalvaZo.Common;
using CardPrinter;
using Resource = Plugins.Common.Properties.Resources;
using DesignerControls;
using ZalvaZo.Cloud.BL;

namespace CardProduction
{
    public sealed partial class FormMain : Form, IProductionProject, IPluginHost, IPrintReport, UI.Common.ICardProductionApp
    {
        /// <summary>
        /// Pushes a row that is still being added in the grid into the bound table and then into
        /// the data source. EndEdit only commits the cell editor. EndCurrentEdit on the
        /// CurrencyManager then ends the row-level edit of the DataRowView, so the row exists in
        /// the table before UpdateDataSource runs. Rows that are already committed are left alone.
        /// </summary>
        private void CommitGridNewRow()
        {
            DataGridViewRow currentRow = dataGridView.CurrentRow;
            if (currentRow == null) return;
            // Both the grid's placeholder row and a DataRowView that is still new count as an
            // uncommitted addition. The || short-circuits, so the cast is never reached for the
            // placeholder row.
            if (currentRow.IsNewRow || ((DataRowView)currentRow.DataBoundItem).IsNew)
            {
                dataGridView.EndEdit(DataGridViewDataErrorContexts.Commit);
                CurrencyManager currencyManager = (CurrencyManager)dataGridView.BindingContext[dataGridView.DataSource, dataGridView.DataMember];
                currencyManager.EndCurrentEdit();
                UpdateDataSource();
                // Clearing the flag ends form-view add mode, so EditingOrAdding and UpdateRowStyle
                // no longer treat the row as being added.
                formViewAdding = false;
            }
        }
        /// <summary>
        /// Marks the form as holding unsaved changes whenever a cell value changes. Changes raised
        /// while duringGridViewUpdate is set come from code refreshing the grid, so they are
        /// ignored.
        /// </summary>
        void dataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (duringGridViewUpdate)
                return;
            hasChanges = true;
            // A change counts as a grid edit only when no form-view add, form-view edit or grid
            // add is already running, so an add keeps its own mode.
            if (!formViewAdding && !formViewEditing && !gridViewAdding)
            {
                gridViewEditing = true;
            }
            // Repaints the header of the changed row. It only turns pink if that row is also the
            // grid's current row.
            UpdateRowStyle(dataGridView.Rows[e.RowIndex]);
        }

        /// <summary>
        /// True when the form panel holds at least one control.
        /// </summary>
        bool HasFormView
        {
            get
            {
                return formPanel.Controls.Count > 0;
            }
        }

        /// <summary>
        /// Moves the current cell to the second-to-last row, treating the final row as the
        /// placeholder for new rows. Example: with 5 rows, index 3 becomes current. With one row or
        /// none there is nothing before the placeholder, so nothing moves.
        /// </summary>
        private void MoveToLastNonEmptyRowInGridView()
        {
            int rowsCount = dataGridView.Rows.Count;
            if (rowsCount <= 1)
                return;
            dataGridView.CurrentCell = dataGridView.Rows[dataGridView.Rows.Count - 2].Cells[0];
        }
        /// <summary>
        /// Moves the current cell to the final row, which the code uses as the new-row placeholder.
        /// With 5 rows this is index 4. The method returns early at one row or fewer.
        /// </summary>
        private void MoveToNewRowInGridView()
        {
            int rowsCount = dataGridView.Rows.Count;
            if (rowsCount <= 1)
                return;
            dataGridView.CurrentCell = dataGridView.Rows[dataGridView.Rows.Count - 1].Cells[0];
        }
        /// <summary>
        /// Shows the sort arrow on the column named by orderByColumnName, pointing up when
        /// orderByASC is set. The string indexer gives null when no column has that name, and then
        /// no glyph is set.
        /// </summary>
        private void UpdateGridStyles()
        {
            DataGridViewColumn orderColumn = dataGridView.Columns[orderByColumnName];
            if (orderColumn != null)
            {
                orderColumn.HeaderCell.SortGlyphDirection = orderByASC ? SortOrder.Ascending : SortOrder.Descending;
            }
        }

        private void UpdateStyleForCurrentRow()
        {
            UpdateRowStyle(dataGridView.CurrentRow);
        }
        /// <summary>
        /// Colours a row header pink to mark the current row as dirty, and otherwise resets it to
        /// the default header colour. The pink case needs all of these: a bound DataRowView, a row
        /// that is not the placeholder, the row being the grid's current row, and either hasChanges
        /// or a form-view edit or add. Only the current row qualifies, so calling this again on a
        /// row after leaving it clears its marker.
        /// </summary>
        void UpdateRowStyle(DataGridViewRow row)
        {
            if (row == null) return;
            DataRowView currentRowFromGridView = null;
            try
            {
                // The 'as' cast gives null for rows with no DataRowView behind them. The catch
                // covers DataBoundItem throwing when the data is empty and leaves the value null,
                // which selects the default colour.
                currentRowFromGridView = row.DataBoundItem as DataRowView;
            }
            catch
            {
                // avoid null exception when data is empty
            }
            // This is the header cell's own style object, so setting BackColor on it changes the
            // grid directly.
            DataGridViewCellStyle style = row.HeaderCell.Style;
            if (currentRowFromGridView != null
                && row != null
                && !row.IsNewRow
                && row == dataGridView.CurrentRow
                && ((hasChanges || formViewEditing) || formViewAdding))
            {
                style.BackColor = Color.Pink;
            }
            else
            {
                style.BackColor = dataGridView.RowHeadersDefaultCellStyle.BackColor;
            }
        }

        /// <summary>
        /// True while any of the four add or edit modes is active. RowValidated uses it to skip
        /// work when nothing is pending.
        /// </summary>
        bool EditingOrAdding
        {
            get
            {
                return formViewAdding || formViewEditing || gridViewAdding || gridViewEditing;
            }
        }
        /// <summary>
        /// Calls nest through a counter, so two suspends need two resumes before the count is back
        /// where it started.
        /// </summary>
        public void SuspendLoadImageUpdate()
        {
            suspendLoadImageUpdate++;
        }

        /// <summary>
        /// Undoes one SuspendLoadImageUpdate call. The calls should be paired so the counter
        /// returns to its starting value.
        /// </summary>
        public void ResumeLoadImageUpdate()
        {
            suspendLoadImageUpdate--;
        }
        /// <summary>
        /// Passes the filter strings straight to the grid's filter extender.
        /// </summary>
        internal void SetFilters(string[] filters)
        {
            dataGridFilterExtender1.SetFilters(filters);
        }
        #region ImagesWindow
        /// <summary>
        /// Clears every image column of the current record after the user confirms, then updates
        /// the data source and redraws. Image controls are gathered from the front, back and form
        /// panels. A column bound on more than one panel is cleared once per control, which has the
        /// same effect as clearing it once.
        /// </summary>
        private void menuItemResetImage_Click(object sender, EventArgs e)
        {
            DataGridViewCell currentCell = dataGridView.CurrentCell;
            if (currentCell == null)
                return;
            DesignerControls.ImageControl[] imageControls = GetImageControls();
            // With no image controls the user is told so and nothing changes. Otherwise, answering
            // No also leaves the record untouched.
            if (imageControls.Length == 0)
            {
                UIHelpers.MessageBox(this, "Current record does not have any image", "Reset Image", MessageBoxIcon.Information);
                return;
            }
            else if (UIHelpers.QuestionBox(this, "Reset all images for current record ?", "Reset Image", MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1) == DialogResult.No)
            {
                return;
            }
            foreach (var imageControl in imageControls)
            {
                string columnName = (string)imageControl.DataSourcePropertyWrapper;
                // A constant image has no column in the record.
                if (columnName == null) continue;
                // The grid's row index addresses dtRecords directly, so this treats grid row n as
                // table row n.
                dtRecords.Rows[currentCell.RowIndex][columnName] = DBNull.Value;
            }
            // UpdateDataSource receives the cleared values before UpdateAllViews redraws the
            // panels, so the images vanish from every view.
            UpdateDataSource();
            UpdateAllViews();
        }
        /// <summary>
        /// Collects image controls that are direct children of the front panel, the back panel and
        /// the form panel, in that order. Only each panel's own Controls collection is scanned, so
        /// image controls nested in containers are not found. The result may be empty but is never
        /// null.
        /// </summary>
        private DesignerControls.ImageControl[] GetImageControls()
        {
            List<DesignerControls.ImageControl> imageControls = new List<DesignerControls.ImageControl>();
            foreach (Control control in currentWorkPanel.Controls)
            {
                if (control is DesignerControls.ImageControl)
                {
                    imageControls.Add((DesignerControls.ImageControl)control);
                }
            }
            foreach (Control control in currentBackPanel.Controls)
            {
                if (control is DesignerControls.ImageControl)
                {
                    imageControls.Add((DesignerControls.ImageControl)control);
                }
            }
            foreach (Control control in formPanel.Controls)
            {
                if (control is DesignerControls.ImageControl)
                {
                    imageControls.Add((DesignerControls.ImageControl)control);
                }
            }
            return imageControls.ToArray();
        }
        #endregion
        #region ICardProductionApp Members

        /// <summary>
        /// Runs a delegate on the UI thread through this form's handle, or through the owner form's
        /// handle when this form has none yet. The 'new' modifier hides Control.Invoke, so only
        /// callers holding a FormMain or interface reference reach this version.
        /// </summary>
        public new object Invoke(Delegate method)
        {
            Control control;
            if (IsHandleCreated)
                control = this;
            else
                control = this.Owner;
            return control.Invoke(method);
        }

        /// <summary>
        /// Uses the same handle fallback as the overload above, and passes args to the delegate.
        /// </summary>
        public new object Invoke(Delegate method, params object[] args)
        {
            Control control;
            if (IsHandleCreated)
                control = this;
            else
                control = this.Owner;
            return control.Invoke(method, args);
        }

        /// <summary>
        /// Stores the logical printer name and applies the matching real name to the print
        /// document. Setting the same value again returns early, so no second lookup happens.
        /// </summary>
        public string PrinterName
        {
            get
            {
                return printerName;
            }
            set
            {
                if (printerName == value)
                    return;
                printerName = value;
                // The stored name and the name the document uses can differ. PrinterNames maps one
                // to the other and is also given the document's current printer.
                string realPrinterName = PrinterNames.GetRealPrinterName(printerName, pd.PrinterSettings.PrinterName);
                logger.Debug("Changing printer name to " + realPrinterName);
                pd.PrinterSettings.PrinterName = realPrinterName;
            }
        }

        /// <summary>
        /// Replaces the print document's whole settings object, including the printer chosen
        /// through PrinterName. The setter reads value.PrinterName for the log before assigning, so
        /// a null value throws before anything changes.
        /// </summary>
        public PrinterSettings PrinterSettings
        {
            get
            {
                return pd.PrinterSettings;
            }
            set
            {
                logger.Debug("Changing printer settings to " + value.PrinterName);
                pd.PrinterSettings = value;
            }
        }

        /// <summary>
        /// Returns the printer the print document will actually use, which may differ from the name
        /// stored by the PrinterName property.
        /// </summary>
        string IProductionProject.GetPrinterName()
        {
            return pd.PrinterSettings.PrinterName;
        }

        #endregion
        #region Print

        /// <summary>
        /// Forces the window handle to be created, so Invoke can use this form even before it is
        /// shown.
        /// </summary>
        public void EnsureHandleWasCreated()
        {
            this.CreateHandle();
        }

        #region print button

        /// <summary>
        /// A click while a print run is active is ignored, so two runs never overlap from this
        /// button.
        /// </summary>
        private void toolStripButtonPrintEP_Click(object sender, EventArgs e)
        {
            if (printEPIsRunning)
                return;
            PrintEP();
        }
        #endregion

        /// <summary>
        /// Goes back to the design that was open when printing started, but only if the print run
        /// loaded a different one. Multi-design projects pick the design from the current row
        /// again. Other projects reload the file kept in the print state. All views are redrawn
        /// afterwards.
        /// </summary>
        private void RestoreProject(PrintOperationState printState)
        {
            if (!printState.ProjectChanged)
                return;
            if (isMultiDesignProject)
                LoadProjectSettingsByCurrentRow();
            else
                LoadProjectSettingsByFilePath(printState.OriginalProject, null);
            UpdateAllViews();
        }

        /// <summary>
        /// Forwards the begin event of one card's print document to PrintDocumentBegin subscribers,
        /// with the form as the sender.
        /// </summary>
        void OnPrintDocumentBegin(DataGridViewRow row, PrintEventArgs e)
        {
            if (PrintDocumentBegin != null)
                PrintDocumentBegin(this, e);
        }
        /// <summary>
        /// Raises PrintDocumentEnd and then checks Cancel, which may have been set by a handler or
        /// by the page callback. A cancelled document becomes a CardPrintCancelledException thrown
        /// to the caller, instead of a normal return.
        /// </summary>
        void OnPrintDocumentEnd(DataGridViewRow row, PrintEventArgs e)
        {
            if (PrintDocumentEnd != null)
                PrintDocumentEnd(this, e);
            if (e.Cancel)
            {
                throw new Common.CardPrintCancelledException("User cancelled print job");
            }
        }

        /// <summary>
        /// Draws one side of a card per call: printPageNumber 0 means the front, and any other
        /// value means the back. When the front is done and the back panel has printable controls,
        /// HasMorePages is set and the counter moves to 1, so the print system calls back for the
        /// back side. Every path that finishes a card resets the counter to 0 for the next row. Any
        /// exception is logged and turned into e.Cancel on the page event rather than being thrown.
        /// </summary>
        void OnPrintDocumentPage(DataGridViewRow row, PrintPageEventArgs e)
        {
            try
            {
                // Called between the data load, drawing and encoding steps, so a pending cancel is
                // noticed before more work is done.
                CheckIfPrintIsCanceled();
                Dictionary<string, object> rowData
                    = RowToDictionary(row);
                CardPrinterManager cardPrinterManager = new CardPrinterManager(e);
                cardPrinterManager.IsOptimized = false;
                if (printPageNumber == 0)
                {
                    // With no front panel nothing is drawn, and the counter stays at 0.
                    if (currentWorkPanel != null)
                    {
                        currentWorkPanel.RightToLeft = splitContainerMain.RightToLeft;
                        // The row's values are loaded into the front panel's controls. Images are
                        // taken from the cloud project's image folder when one is open; otherwise
                        // null is passed.
                        CardDataLoader cardDataLoader = new CardDataLoader(false);
                        cardDataLoader.LoadCardData(currentWorkPanel, rowData, cloudProject != null ? cloudProject.ImagesDirPath : null);
                        CheckIfPrintIsCanceled();
                        cardPrinterManager.PreviewOrientation = currentWorkPanel.ControlOrientation;
                        cardPrinterManager.AddFrontControl(currentWorkPanel);
                        cardPrinterManager.GenerateFrontSide(1f);
                        CheckIfPrintIsCanceled();
                        // The magnetic stripe is encoded only for real printing, never in preview,
                        // and only when it is checked in the print settings dialog.
                        if (!pd.PrintController.IsPreview)
                        {
                            if (printSettingsDialog.MagneticStripeChecked)
                            {
                                EncodeMagneticStripe(row, cardPrinterManager, e.Graphics);

                            }
                        }

                        // The back panel is attached here only to ask whether it has anything to
                        // print. Its data is loaded on the next call.
                        if (currentBackPanel != null)
                        {
                            currentBackPanel.RightToLeft = splitContainerMain.RightToLeft;
                            cardPrinterManager.AddBackControl(currentBackPanel);
                            if (cardPrinterManager.IsBackSideHasePrintControls)
                            {
                                e.HasMorePages = true;
                                printPageNumber++;
                            }
                            else
                            {
                                e.HasMorePages = false;
                                printPageNumber = 0;
                            }
                        }
                        else
                        {
                            e.HasMorePages = false;
                            printPageNumber = 0;
                        }
                    }
                }
                else
                {
                    if (currentBackPanel != null)
                    {
                        currentBackPanel.RightToLeft = splitContainerMain.RightToLeft;
                        CardDataLoader cardDataLoader = new CardDataLoader(false);
                        cardDataLoader.LoadCardData(currentBackPanel, rowData, cloudProject != null ? cloudProject.ImagesDirPath : null);
                        CheckIfPrintIsCanceled();
                        // The preview orientation comes from the front panel, so both sides of the
                        // card share it.
                        cardPrinterManager.PreviewOrientation = currentWorkPanel.ControlOrientation;
                        cardPrinterManager.AddBackControl(currentBackPanel);
                        cardPrinterManager.GenerateBackSide(1f);
                        CheckIfPrintIsCanceled();
                    }
                    // The back is always a card's last page, so the counter is reset for the next
                    // row.
                    e.HasMorePages = false;
                    printPageNumber = 0;
                }
            }
            catch (Exception ex)
            {
                logger.Error("OnPrintDocument - ERROR: " + ex.ToString());
                // Setting Cancel stops the job, and the exception goes no further than this
                // method.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Builds a map from column name to the row's displayed value, for CardDataLoader.
        /// FormattedValue is used, so values arrive as the grid shows them. DBNull cells and
        /// columns listed in currentRowBadImageColumns both map to DBNull, so a bad image prints as
        /// empty. Every grid column appears as a key, hidden ones included.
        /// </summary>
        private Dictionary<string, object> RowToDictionary(DataGridViewRow row)
        {
            Dictionary<string, object> rowData = new Dictionary<string, object>();
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                if (row.Cells[column.Name].Value != DBNull.Value)
                {
                    if (!currentRowBadImageColumns.Contains(column.Name))
                    {
                        rowData[column.Name] = row.Cells[column.Name].FormattedValue;
                    }
                    else
                    {
                        rowData[column.Name] = DBNull.Value;
                    }
                }
                else
                {
                    rowData[column.Name] = DBNull.Value;
                }
            }
            return rowData;
        }

        /// <summary>
        /// Marks the run as running, locks the grid, reports the card and copy counts, and tells
        /// each plugin that printing is starting. Only the first primary key column is logged for
        /// each row, so a composite key shows just its first part.
        /// </summary>
        void OnPrintBegin(PrintOperationState printState)
        {
            logger.Debug("OnPrintBegin - BEGIN");
            printState.Status = PrintStatus.Running;
            EnableGrid(false);
            // Example: with 3 rows and 2 copies, the status reads "Printing 3 cards, 2 copies".
            ReportPrintProgress("Printing " + printState.Rows.Length + " cards, " + printSettingsDialog.Copies + " copies");

            foreach (ISmartCardPlugin plugin in printState.Plugins)
            {
                plugin.OnPrintBegin();
            }
            logger.Debug("The following rows will be printed: ");
            foreach (DataGridViewRow row in printState.Rows)
            {
                string cardPrimaryKey = row.Cells[primaryKey[0].ColumnName].Value.ToString();
                logger.Debug("    " + cardPrimaryKey);
            }

            // The summary is prepared for every real print run, even when DontShowNextTime keeps
            // the window hidden. Previews skip it entirely.
            if (!printState.IsPrintPreview)
            {
                formPrintSummary.OnBeginPrint();
                if (!formPrintSummary.DontShowNextTime)
                {
                    formPrintSummary.Show();
                }
            }
        }

        /// <summary>
        /// Records success in the state and in the progress text. PrintEnd is raised separately, by
        /// OnPrintEnd.
        /// </summary>
        void OnPrintCompleted(PrintOperationState printOperationState)
        {
            logger.Debug("OnPrintCompleted");
            printOperationState.Status = PrintStatus.Completed;
            ReportPrintProgress("Completed");
        }

        /// <summary>
        /// Cancellation is logged at debug level, unlike failures. It raises PrintCancelled so a
        /// host can react.
        /// </summary>
        void OnPrintCancelled(PrintOperationState printOperationState, Common.CardPrintCancelledException ex)
        {
            logger.Debug("OnPrintCancelled");
            logger.Debug(ex);
            printOperationState.Status = PrintStatus.Cancelled;
            ReportPrintProgress("Canceled");
            if (PrintCancelled != null)
                PrintCancelled(this, EventArgs.Empty);
        }

        /// <summary>
        /// Logs the full exception, shows the user only its message, updates the progress text and
        /// raises PrintFailed.
        /// </summary>
        void OnPrintFailed(PrintOperationState printOperationState, Exception err)
        {
            logger.Error("OnPrintFailed");
            logger.Error(err.ToString());
            printOperationState.Status = PrintStatus.Failed;
            UIHelpers.MessageBox(this, string.Format("Error occuried while printing: {0}", err.Message), "Print Error", MessageBoxIcon.Error);
            ReportPrintProgress("Failed: " + err.Message);
            if (PrintFailed != null)
                PrintFailed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Re-enables the grid and tells each plugin that printing is over. A null state skips the
        /// plugin calls but still re-enables the grid and raises PrintEnd.
        /// </summary>
        void OnPrintEnd(PrintOperationState operationState)
        {
            EnableGrid(true);
            if (operationState != null)
            {
                foreach (ISmartCardPlugin plugin in operationState.Plugins)
                {
                    plugin.OnPrintEnd();
                }
            }
            if (PrintEnd != null)
                PrintEnd(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// A selection change and pressing Return in the page size box both apply the size through
        /// the same method.
        /// </summary>
        private void toolStripComboBoxPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedPageSizeChanged();
        }

        private void toolStripComboBoxPageSize_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                SelectedPageSizeChanged();
            }
        }

        /// <summary>
        /// Applies the page size typed or picked in the toolbar box, then reloads the grid. Text
        /// that is not an integer is ignored, and so are changes made while
        /// duringPageSizeUIUpdating is set. Example: "50" sets pageSize to 50 and reloads; "abc"
        /// leaves pageSize unchanged; "0" or "-5" parse and are stored as they are.
        /// </summary>
        private void SelectedPageSizeChanged()
        {
            if (duringPageSizeUIUpdating)
                return;
            int newPageSize;
            if (!int.TryParse(toolStripComboBoxPageSize.Text, out newPageSize))
            {
                return;
            }
            pageSize = newPageSize;
            LoadDataSource(false, false, null, true);
        }

        private void changeColumnsOrderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeColumnsOrder();
        }

        /// <summary>
        /// Lets the user reorder columns, then saves the project settings and reloads the project
        /// so the grid uses the new order. It does nothing without runtime settings, refuses when
        /// the project forbids reordering, and stops if the dialog returns false.
        /// </summary>
        void ChangeColumnsOrder()
        {
            if (CurrentRuntimeProjectSettings == null)
                return;
            if (!CurrentProjectSettings.AllowChangeColumnOrder.Get())
            {
                UIHelpers.MessageBox(this, "You are not allowed to change columns order", "Column Order", MessageBoxIcon.Error);
                return;
            }

            if (!UIHelpers.ShowSelectColumnsOrderDialog(CurrentProjectSettings, CurrentRuntimeProjectSettings.ConnectionSettings, true))
                return;
            CurrentProjectSettings.Save();
            ReloadProject();
        }

        #region File Menu
        /// <summary>
        /// The item's state is read from the user's permission each time the menu opens, so a
        /// permission change shows on the next opening.
        /// </summary>
        private void databaseToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            changeColumnsOrderToolStripMenuItem.Enabled
                = Permission.ChangeColumnOrder.Allow;
        }

        private void resetAllSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResetAllSettings();
        }

        /// <summary>
        /// Resets the project settings and reloads the project so the defaults take effect. With no
        /// project open, nothing happens.
        /// </summary>
        private void ResetAllSettings()
        {
            if (CurrentProjectSettings == null)
                return;
            CurrentProjectSettings.Reset(true);
            ReloadProject();
        }

        #endregion

        #region toolStripPrint
        private void buttonPrint_Click(object sender, EventArgs e)
        {
            Print();
        }
        private void toolStripPrint_VisibleChanged(object sender, EventArgs e)
        {
        }
        #endregion
        #region toolStripSearch
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            // Unlike the page size change and the host reload, this reload passes true for the
            // first two flags.
            LoadDataSource(true, true, null, true);
        }
        private void toolStripFilter_Click_1(object sender, EventArgs e)
        {
            ApplyFilter();
        }
        private void bindingNavigator_EnabledChanged(object sender, EventArgs e)
        {
        }
        #endregion
        #region toolStripTools
        private void buttonClose_Click(object sender, EventArgs e)
        {
            CleanUI();
        }
        #endregion
        #region toolStripOpen
        private void toolStripMenuItemResetToolbar_Click(object sender, EventArgs e)
        {
            ApplyDefaultToolStripsLayout();
        }

        private void openToolStripButton_Click(object sender, EventArgs e)
        {
            OpenProject();
        }

        private void buttonReloadProject_Click(object sender, EventArgs e)
        {
            ReloadProject();
        }

        #endregion
        #region toolStripSettings
        private void saveToolStripButton_Click_1(object sender, EventArgs e)
        {
            SaveSettings();
        }

        private void importToolStripButton_Click(object sender, EventArgs e)
        {
            Import();
        }

        private void exportToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            Export(false);
        }

        private void quickExportToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            Export(true);
        }

        private void buttonCancelPrint_Click(object sender, EventArgs e)
        {
            CancelPrinting();
        }

        #endregion
        #region Main Menu
        /// <summary>
        /// Shows the project-dependent menus only while a project path is set.
        /// </summary>
        void UpdateMainMenu()
        {
            toolStripMenuItemEdit.Visible = HasOpenedProject;
            toolStripMenuItemTools.Visible = HasOpenedProject;
            toolStripMenuItemView.Visible = HasOpenedProject;
            toolStripMenuItemDatabase.Visible = HasOpenedProject;
            toolStripMenuItemPrintOptions.Visible = HasOpenedProject;
            toolStripMenuItemMacros.Visible = HasOpenedProject;
        }
        #endregion
        #region ToolStrips
        /// <summary>
        /// Enables project tools only while a project is open. The file toolbar follows the login
        /// state instead, so it can be usable with no project open.
        /// </summary>
        void UpdateToolStrips()
        {
            toolStripButtonImport.Enabled = HasOpenedProject;
            toolStripDropDownButtonExport.Enabled = HasOpenedProject;
            toolStripButtonPrint.Enabled = HasOpenedProject;
            toolStripButtonPrintPreview.Enabled = HasOpenedProject;
            toolStripButtonSearch.Enabled = HasOpenedProject;
            toolStripButtonClearErrors.Enabled = HasOpenedProject;
            toolStripButtonClearFilter.Enabled = HasOpenedProject;
            toolStripButtonResetSettings.Enabled = HasOpenedProject;
            toolStripFile.Enabled = LoginService.Instance.IsLoggedIn;
            toolStripButtonReloadProject.Enabled = HasOpenedProject;
            toolStripButtonSaveProjectSettings.Enabled = HasOpenedProject;
            bindingNavigator.Enabled = HasOpenedProject;
            toolStripImages.Enabled = HasOpenedProject;
            toolStripDropDownButtonWindows.Enabled = HasOpenedProject;
            toolStripDropDownButtonSelectRecords.Enabled = HasOpenedProject;
        }
        #endregion

        /// <summary>
        /// Determines whether User has opened project
        /// </summary>
        public bool HasOpenedProject
        {
            // A project counts as open whenever the path is non-empty; the file itself is not
            // checked.
            get { return !String.IsNullOrEmpty(currentProjectPath); }
        }
        private void toolStripMore_VisibleChanged(object sender, EventArgs e)
        {
        }

        private void helpToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            menuItemProjectInformation.Visible = HasOpenedProject;
        }

        /// <summary>
        /// A double-click runs the project's default print action: fast print when the setting is
        /// on, otherwise normal print.
        /// </summary>
        private void toolStripButtonPrint_DoubleClick(object sender, System.EventArgs e)
        {
            if (CurrentProjectSettings.DefaultPrintActionIsFastPrint.Get())
            {
                PrintFast();
            }
            else
            {
                Print();
            }
        }

        private void menuItemPrint_Click(object sender, System.EventArgs e)
        {
            Print();
        }

        private void toolStripButtonPrintPreview_Click(object sender, EventArgs e)
        {
            PrintPreview();
        }

        private void toolStripButtonImport_Click(object sender, EventArgs e)
        {
            Import();
        }

        private void exportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Export(false);
        }

        private void quickExportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Export(true);
        }

        private void toolStripDropDownButtonExport_DoubleClick(object sender, EventArgs e)
        {
            // A double-click runs quick export or the full export, depending on the project's
            // default export setting.
            if (CurrentProjectSettings.DefaultExportActionIsQuickExport.Get())
            {
                Export(true);
            }
            else
            {
                Export(false);
            }
        }

        private void toolStripMenuItemShowPreviewWindow_Click(object sender, EventArgs e)
        {
            ShowPreviewWindow();
        }

        private void toolStripMenuItemShowImageWindow_Click(object sender, EventArgs e)
        {
            ShowImageWindowForCurrentRow();
        }

        private void toolStripButtonSearch_Click(object sender, EventArgs e)
        {
            Search();
        }
        private void toolStripButtonClearErrors_Click(object sender, EventArgs e)
        {
            ClearErrors();
        }

        private void toolStripButtonClearFilter_Click(object sender, EventArgs e)
        {
            ClearFilters();
        }

        private void toolStripButtonResetAllSettings_Click(object sender, EventArgs e)
        {
            ResetAllSettings();
        }

        private void toolStripButtonResetSettings_Click(object sender, EventArgs e)
        {
            ResetAllSettings();
        }

        private void menuItemFastPrint_Click(object sender, EventArgs e)
        {
            PrintFast();
        }

        private void toolStripMenuItemTwainRun_Click(object sender, EventArgs e)
        {
            RunTwain(false);
        }

        private void toolStripMenuItemTwainFastRun_Click(object sender, EventArgs e)
        {
            RunTwain(true);
        }

        private void toolStripDropDownButtonTwain_DoubleClick(object sender, EventArgs e)
        {
            // The project setting chooses between fast and normal scanning.
            RunTwain(CurrentProjectSettings.DefaultTwainActionIsFastTwain.Get());
        }

        /// <summary>
        /// While the form view is adding or editing, the grid refuses to let the user leave the
        /// current cell.
        /// </summary>
        private void dataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (formViewAdding || formViewEditing)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs after the grid has left a row. It commits any grid add or edit, clears the edit
        /// modes and repaints the row header. Nothing happens when no mode is active or while
        /// changes are being cancelled. If the commit fails, the modes stay set and the row keeps
        /// its marker.
        /// </summary>
        private void dataGridView_RowValidated(object sender, DataGridViewCellEventArgs e)
        {
            if (!EditingOrAdding)
                return;
            if (duringCancelChanges)
                return;
            if (gridViewAdding || gridViewEditing)
            {
                if (!CommitChanges())
                    return;
            }
            ClearUIStates();
            UpdateRowStyle(dataGridView.Rows[e.RowIndex]);
        }

        /// <summary>
        /// Commits before the grid leaves a row. A failed commit puts the grid back into edit mode
        /// and cancels the row change, so the user stays on the row.
        /// </summary>
        private void dataGridView_RowValidating(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (gridViewAdding || gridViewEditing)
            {
                if (!CommitChanges())
                {
                    dataGridView.BeginEdit(true);
                    e.Cancel = true;
                }
                else
                {
                }
            }
        }

        /// <summary>
        /// Delete removes the selected rows through DeleteSelectedRows, and Ctrl+A selects all data
        /// rows. Both keys are marked as handled.
        /// </summary>
        private void dataGridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                e.Handled = true;
                DeleteSelectedRows();
            }
            else if ((e.KeyCode == Keys.A) && (e.Modifiers == Keys.Control))
            {
                SelectAllRows();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Selects every row except the final placeholder, then refreshes the navigator. When only
        /// the placeholder row exists, the loop runs zero times.
        /// </summary>
        void SelectAllRows()
        {
            for (int i = 0; i < dataGridView.Rows.Count - 1; i++)
            {
                dataGridView.Rows[i].Selected = true;
            }
            UpdateNavigator();
        }
        #region KeyMap
        private void dataGridView_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Escape pressed in the grid cancels the pending changes.
            if (e.KeyChar == (char)Keys.Escape)
            {
                CancelChanges(true);
            }
        }
        #endregion
        #region selectRecordsMenuItems
        private void toolStripMenuItemSelectNumberOfRecords_Click(object sender, EventArgs e)
        {
            // Asks for a count and selects that many rows, starting at the current one. A
            // cancelled dialog selects nothing.
            using (Common.FormInput fi = new Common.FormInput("Select Records", "Enter the number of records to select", typeof(int)))
            {
                if (fi.ShowDialog(this) == DialogResult.OK)
                {
                    SelectNumberOfRecords(fi.InputInteger);
                }
            }
        }

        private void toolStripMenuItemSelectAllTillLast_Click(object sender, EventArgs e)
        {
            SelectAllTillLast();
        }

        /// <summary>
        /// Selects num rows starting at the current row and moves the current cell to the last of
        /// them. Example: current index 3, num 4, 10 rows: lastIndex is 6 and rows 3 to 6 are
        /// selected. The loop and lastIndex stop before the placeholder row. With num 0 or less,
        /// nothing is selected.
        /// </summary>
        void SelectNumberOfRecords(int num)
        {
            int i = dataGridView.CurrentRow.Index;
            int lastIndex = Math.Min(i + num - 1, dataGridView.Rows.Count - 2);
            if (lastIndex >= i)
                dataGridView.CurrentCell = dataGridView.Rows[lastIndex].Cells[0];
            for (int j = 0; j < num; j++)
            {
                if (i + j + 1 >= dataGridView.Rows.Count)
                    return;
                dataGridView.Rows[i + j].Selected = true;
            }
        }
        /// <summary>
        /// Selects from the current row up to the last data row, stopping before the final
        /// placeholder row. Example: with current index 2 and 6 rows, rows 2, 3 and 4 are selected.
        /// A current row is required.
        /// </summary>
        void SelectAllTillLast()
        {
            for (int i = dataGridView.CurrentRow.Index; i < dataGridView.Rows.Count - 1; i++)
            {
                dataGridView.Rows[i].Selected = true;
            }
        }
        #endregion

        private void toolStripMenuItemShowPrintStatus_Click(object sender, EventArgs e)
        {
            ShowPrintStatus();
        }

        /// <summary>
        /// Asks the form to close and reports whether it did. exitApplicationCancelled is read
        /// after Close returns, so it reflects what happened during that call.
        /// </summary>
        bool IPluginHost.Close()
        {
            Close();
            if (exitApplicationCancelled)
                return false;
            return true;
        }

        IWin32Window IPluginHost.MainWindow
        {
            get { return this; }
        }

        IPrintReport IPluginHost.GetPrintReport()
        {
            return this;
        }

        void IPluginHost.ReloadData()
        {
            // A host reload uses the same arguments as a page size change.
            LoadDataSource(false, false, null, true);
        }

        void IPluginHost.CommitChanges()
        {
            CommitChanges();
        }

        /// <summary>
        /// Pumps pending window messages before reading the flag, so a cancel click waiting in the
        /// queue gets handled before the value is returned. This lets a long print on the UI thread
        /// still see a cancel.
        /// </summary>
        public bool PrintCancellationPending
        {
            get
            {
                System.Windows.Forms.Application.DoEvents();
                return printCancellationPending;
            }
        }

        private void toolStripMenuItemShowPrintSummary_Click(object sender, EventArgs e)
        {
            ShowPrintSummary();
        }

        public bool IsCloudProject
        {
            get { return cloudProject != null; }
        }

        /// <summary>
        /// In print server mode, minimising hides the form. Any other window state is remembered,
        /// so a double-click on the tray icon can restore it.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (Program.PrintServerMode)
            {
                if (WindowState == FormWindowState.Minimized)
                {
                    Hide();
                }
                else
                {
                    // Minimized is never stored here, so restoring never brings back a minimised
                    // window.
                    lastWindowStateBeforeMinimized = WindowState;
                }
            }
        }

        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            if (Program.PrintServerMode)
            {
                // The form is shown first and then given its remembered state, so it comes back at
                // its last normal or maximised size.
                Show();
                WindowState = lastWindowStateBeforeMinimized;
                Activate();
            }
        }

        private void exitToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Exit(true);
        }

        /// <summary>
        /// Decides whether a load request can reuse the project that is already open. Reuse needs
        /// three things: a cloud project or print server mode, the same path compared without
        /// regard to case, and a file not written since it was loaded. Example: same path, but the
        /// file changed after currentProjectModifiedDate, so the project is loaded again.
        /// </summary>
        bool CanKeepCurrentProject(string requiredProjectFilePath)
        {
            if (!IsCloudProject && !Program.PrintServerMode)
            {
                return false;
            }
            if (string.Compare(currentProjectPath, requiredProjectFilePath, true) != 0)
            {
                return false;
            }
            // For a missing file, GetLastWriteTime returns a very early date, so this check
            // passes.
            if (File.GetLastWriteTime(currentProjectPath) > currentProjectModifiedDate)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the open project is kept and false after loading the requested one, so
        /// the caller knows whether a fresh load happened. The cloudProject parameter hides the
        /// field, and CanKeepCurrentProject still checks the project that is currently open, not
        /// the one passed in.
        /// </summary>
        bool ICardProductionApp.EnsureProjectIsLoaded(string projectFilePath, CloudProject cloudProject, bool sdkMode)
        {
            if (cloudProject != null && sdkMode)
            {
                throw new Exception("Cloud project and SDK mode cannot be both truthy");
            }
            if (CanKeepCurrentProject(projectFilePath))
            {
                return true;
            }
            else
            {
                LoadSingleProject(projectFilePath, false, cloudProject, sdkMode);
                return false;
            }
        }

        /// <summary>
        /// Replaces the table contents with exactly one record. Keys with no matching column are
        /// ignored. String values for byte[] columns are treated as Base64. AcceptChanges marks the
        /// new row as unchanged, so it does not count as a pending edit. Errors are written to the
        /// log file and rethrown, so the caller does not go on with no record.
        /// </summary>
        void ICardProductionApp.LoadData(Dictionary<string, object> record)
        {
            try
            {
                dtRecords.Rows.Clear();
                DataRow rowData = dtRecords.NewRow();
                // Every entry is appended to log.log in the current directory, with its value
                // included.
                File.AppendAllText("log.log","Create Row in Load data:"+Environment.NewLine);
                foreach (var item in record)
                {
                    File.AppendAllText("log.log", "Current Entry: " + item.Key + " :" +item.Value);
                    if (!dtRecords.Columns.Contains(item.Key))
                        continue;
                    if (dtRecords.Columns[item.Key].DataType == typeof(byte[])
                        && item.Value is string)
                    {
                        // Text that is not valid Base64 makes FromBase64String throw a
                        // FormatException, which the catch below logs and rethrows.
                        byte[] buffer = Convert.FromBase64String((string)item.Value);
                        rowData[item.Key] = buffer;
                    }
                    else
                    {
                        // Values are stored as given. A value the column's type cannot take makes
                        // this assignment throw, and the error is logged and rethrown.
                        rowData[item.Key] = item.Value;
                    }
                }
                dtRecords.Rows.Add(rowData);
                dtRecords.AcceptChanges();
            }
            catch(Exception e)
            {
               File.AppendAllText("log.log", "ERROR IN MAIN: " +e.Message+":"+e.StackTrace);
               throw;
            }
        }
        /// <summary>
        /// Renders the current row in the preview window first, so the returned bitmaps match that
        /// row.
        /// </summary>
        Bitmap[] ICardProductionApp.GetCardPreview()
        {
            UpdatePreviewWindow(dataGridView.CurrentRow);
            return previewWindow.LastRenderedBitmaps;
        }

        bool ICardProductionApp.PrintFast()
        {
            return PrintFast();
        }

        bool ICardProductionApp.IsSDKMode()
        {
            return sdkMode;
        }

        private void useWebCamToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunWebCam();
        }

        /// <summary>
        /// duringTwain guards against re-entry: a call made while it is set returns at once. The
        /// finally block clears the flag even if opening the window throws.
        /// </summary>
        private void RunWebCam()
        {
            if (duringTwain)
                return;
            duringTwain = true;
            try
            {
                // OnGotTwainImage is passed as the callback for the images captured from the
                // webcam.
                WebCamGui.WebCamGuiMethods.OpenWebCamWindow(this.OnGotTwainImage);
            }
            finally
            {
                duringTwain = false;
            }
        }

        /// <summary>
        /// Disposes the designer components before the base form releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
