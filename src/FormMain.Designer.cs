using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RunTimeControls;

namespace CardProduction
{ 
    public partial class FormMain 
    { 
        

        private void DeleteSelectedRows()
        {
            duringDeleteRows = true;
            try
            {
                bool hasNewRow = false;
                List<DataGridViewRow> rowList = new List<DataGridViewRow>();
                foreach (DataGridViewRow row in dataGridView.SelectedRows)
                {
                    if (row.IsNewRow == true)
                    {
                        hasNewRow = true;
                        continue;
                    }
                    rowList.Add(row);
                }

                int cnt = rowList.Count;
                if (cnt == 0)
                {
                    return;
                }

                string msg = string.Format("Delete all {0} records ?", cnt);
                DialogResult res = UI.Common.UIHelpers.QuestionBox(this, msg, "Delete", MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1);
                if (res != DialogResult.Yes)
                {
                    return;
                }

                logger.Debug("Deleting " + cnt + " rows");

                foreach (DataGridViewRow row in rowList)
                {
                    DataRowView drv = (DataRowView)row.DataBoundItem;
                    drv.Row.Delete();
                }

                UpdateDataSource();
                totalRowCount -= cnt;
                UpdateNavigator();
                if (hasNewRow == true)
                {
                    dataGridView.CurrentCell = dataGridView.Rows[0].Cells[0];
                }
            }
            catch (Exception ex)
            {
                logger.Error("Failed to delete selected rows. Error is: " + ex.ToString());
                UI.Common.UIHelpers.MessageBox(this, "Failed to delete selected records", "Delete", MessageBoxIcon.Error);
            }
            finally
            {
                duringDeleteRows = false;
                UpdateAllViews();
            }
        }

        public void HookExternalDialogCloseEvent(Common.Enums.ProductionExternalDialogs dialog)
        {
            if(dialog == Common.Enums.ProductionExternalDialogs.ImageProperties)
            {
                UpdateImagePreviewWindow(this.dataGridView.CurrentRow);                
            }
            openDialogs.Remove(dialog);
        }

  
        internal System.Collections.ArrayList DataGridViewSetColumnIndex(int index)
        {
            System.Collections.ArrayList reverseColumnOrder = new System.Collections.ArrayList();

            System.Collections.IEnumerator enumerator = this.dataGridView.Columns.GetEnumerator();

   
            while (enumerator.MoveNext())
            {
            }
            return reverseColumnOrder;
        }


        
        #region GridView Events

        void ClearErrors()
        {
            try
            {
                DataRow[] errorsList = dtRecords.GetErrors();
                foreach (DataRow row in errorsList)
                {
                    row.ClearErrors();
                    dataGridView.Invalidate();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(this, ex, false);
            }
        }

        void dataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            if (duringCancelChanges)
                return;
            logger.ErrorFormat("{0}\r\n{1}\r\n{2}", e.ColumnIndex, e.Exception, e.RowIndex);

            if (e.Exception != null && e.Exception.Source == "System.Drawing")
                e.ThrowException = false;
            else
            {
                if (formViewEditing || formViewAdding)
                    e.ThrowException = true;
                ShowCommitError(e.Exception);
                e.Cancel = true;
                hasChanges = true;
            }
        }

        private void ShowCommitError(Exception err)
        {
            if (err != null)
                UI.Common.UIHelpers.MessageBox(this, "Failed to commit data.\n\n" + err.Message, "Error", MessageBoxIcon.Error);
            else
                UI.Common.UIHelpers.MessageBox(this, "Failed to commit data.", "Error", MessageBoxIcon.Error);
        }

        /// <summary>
        /// Determine if a column is editable in form
        /// must be a text box and not read only
        /// box has a binding to this column
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        private bool CanEditColumnInForm(int columnIndex)
        {
            bool result = false;
            foreach (Control c in formPanel.Controls)
            {
                if (c.GetType() == typeof(RunTimeControls.RunTimeTextBoxControl))
                {
                    RunTimeTextBoxControl rttb = (RunTimeTextBoxControl)c;
                    if (!rttb.ReadOnly && rttb.DataSourceFilter != null)
                    {
                        string columnName = rttb.DataSourceFilter.TBL_LabelProperties[0].DATA_COLUMN_NAME.Trim();
                        if (dataGridView.Columns[columnName] != null && columnIndex == dataGridView.Columns[columnName].Index)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                
                else if (c.GetType() == typeof(RunTimeControls.RunTimeDropDownControl))
                {
                    RunTimeDropDownControl rttb = (RunTimeDropDownControl)c;
                    if (rttb.DataSourceFilter != null && (rttb.DataSourceFilterForValues != null || (rttb.CustomItems != null && rttb.CustomItems.Length > 0)))
                    {
                        string columnName = ((Common.DataSourceProperties.TBL_LabelPropertiesRow)rttb.DataSourceFilter.TBL_LabelProperties.Rows[0]).DATA_COLUMN_NAME.Trim();
                        if (dataGridView.Columns[columnName] != null && columnIndex == dataGridView.Columns[columnName].Index)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                
            }
            return result;
        }
        #endregion
        #region Toolstrip buttons

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Exit(true);
        }
       

        #endregion
        #region Print status

        private void printStatusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowPrintStatus();
        }

        private void ShowPrintStatus()
        {
            if (Program.PrintServerMode == true)
                return;

            if (printStatusWindow.Visible == false)
            {
                printStatusWindow.Show();
            }
        }

        private void ShowPrintSummary()
        {
            formPrintSummary.Show();
        }
        #endregion
        #region Columns events


        private void dataGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            SaveGridColumnSettings(e.Column);
        }

        private void SaveGridColumnSettings(DataGridViewColumn col)
        {
            Common.RegistrySettingsProvider.SaveKeyValue(projectName, col.Name, col.Width, Common.RegistrySettingsProvider.SettingsLevel.User);
        }
        #endregion
        #region Indexing DGV
        
        private void AsyncBuildIndexGV(DataGridView dgv)
        {
            
        }

        private void IndexerDGV()
        {
            AsyncBuildIndexGVDelegate ab = new AsyncBuildIndexGVDelegate(AsyncBuildIndexGV);
            IAsyncResult ar = ab.BeginInvoke(this.dataGridView,null,null);
        }

        #endregion

        private void cancelPrintingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                
                CancelPrintingDelegate cp = CancelPrinting;
                cp.BeginInvoke(null,null);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(this, ex, false);
            }
        }


        private void toolStripFilter_Click(object sender, EventArgs e)
        {
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            try
            {
                if (toolStripButtonClearFilter.Checked == true)
                {
                    dataGridFilterExtender1.FilterBoxPosition = GridViewExtensions.FilterPosition.Hidden;
                }
                else
                {
                    ClearFilters();
                    dataGridFilterExtender1.FilterBoxPosition = GridViewExtensions.FilterPosition.Exposed;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(this, ex, false);
            }
        }

        private void cancelPrintToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                CancelPrinting();
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(this, ex, false);
            }
        }

        private void pnlMain_Paint(object sender, PaintEventArgs e)
        {

        }

        private void clearFilterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                dataGridFilterExtender1.ClearFilters();
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(this, ex, false);
            }
        }

        private void ClearFilters()
        {
            try
            {
                dataGridFilterExtender1.ClearFilters();
                dataGridFilterExtender1.CurrentTableBaseFilter = null;
            }
            finally
            {
                
            }

        }

        private void toolStripButtonUndo_Click(object sender, EventArgs e)
        {
            
            try
            {
                
                DataGridViewRow crrRow = dataGridView.CurrentRow;
                
                DataView dv = (DataView)dataGridView.DataSource;
                dv.Table.RejectChanges();
                dataGridView.BindingContext[dataGridView.DataSource].CancelCurrentEdit();

                if (formViewAdding == true)
                    DeleteRow(crrRow, false);
                else
                    UpdateFormView(crrRow);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(this, ex, false);
            }
            
        }
        #region Printing

        #region Field updates
        public void UpdateCaptureDate(DataGridViewRow row)
        {
            string capture_date_field = projConnSettings.ReservedFieldsMappingConfiguration.PictureTakenDateField;
            if (!string.IsNullOrEmpty(capture_date_field))
            {
                if (row != null)
                {
                    if (dataGridView.Columns.Contains(capture_date_field))
                    {
                        try
                        {
                            UpdateUnderlyingDataSource(row, capture_date_field, System.DateTime.Now.ToString());
                            dataGridView.Invalidate(dataGridView.ClientRectangle);
                            UpdateDataSource();
                        }
                        catch (Exception ex)
                        {
                            UI.Common.UIHelpers.MessageBox( this,"Could not update picture capture field. Failed with error:\r\n" + ex.Message, "Field Update", MessageBoxIcon.Error);
                        }
                    }
                }
            }
        }

        private bool UpdatePrintDate(PrintRowOperationState operation)
        {
            if (operation.PrintState.IsPrintPreview == true)
                return false;

            System.Windows.Forms.DataGridViewRow row = operation.Row;
            bool updated = false;

            string print_date_field = null;
            var now = DateTime.Now;

            if (this.isMultiDesignProject && !string.IsNullOrEmpty(this.multiDesignOverwriteColumn) && !printEPIsRunning)
            {
                print_date_field = GetSingleProjectSettingsByProjectName(this.multiDesignOverwriteColumn).ConnectionSettings.ReservedFieldsMappingConfiguration.PrintDateField;
            }
            else if(this.isMultiDesignProject && this.multiDesignUsePrimaryProjectUpdatePrintColumnName && !printEPIsRunning)
            {
                print_date_field = projConnSettings.ReservedFieldsMappingConfiguration.PrintDateField;
            }
            else
            {
                print_date_field = CurrentRuntimeProjectSettings.ConnectionSettings.ReservedFieldsMappingConfiguration.PrintDateField;
            }

            if (!string.IsNullOrEmpty(print_date_field) && dataGridView.Columns.Contains(print_date_field))
            {
                UpdateUnderlyingDataSource(row, print_date_field, now.ToString());
                dataGridView.Invalidate(dataGridView.ClientRectangle);
                updated = true;
            }
            System.Windows.Forms.Control[] printDateControls = Common.ControlHelpers.GetControlsByType(new Control[] { this.currentWorkPanel, this.currentBackPanel }, typeof(DesignerControls.PrintDateControl), false, false);

            foreach (Control control in printDateControls)
            {
                DesignerControls.PrintDateControl pdc = (DesignerControls.PrintDateControl)control;
                if (pdc.PrintConditionsPass(RowToDictionary(operation.Row)) == false || string.IsNullOrEmpty(pdc.UpdateColumnOnPrint)) { continue; }

                var col = dtRecords.Columns[pdc.UpdateColumnOnPrint];

                object write_data;

                if (col.DataType == typeof(DateTime))
                {
                    write_data = pdc.AddOffset(now);
                }
                else
                {
                    write_data = pdc.GetFormattedText(now);
                }
                UpdateUnderlyingDataSource(row, pdc.UpdateColumnOnPrint, write_data);
                updated = true;
            }

            return updated;

        }

        private bool UpdateCardName(PrintRowOperationState printRowState)
        {
            if (printRowState.PrintState.IsPrintPreview == true)
                return false;

            DataGridViewRow row = printRowState.Row;
            if (this.CurrentRuntimeProjectSettings.SingleProjectSettings != null && string.IsNullOrEmpty(this.CurrentRuntimeProjectSettings.SingleProjectSettings.CardName))
            {
                return false;
            }
            else if (this.isMultiDesignProject && this.multiDesignProject.Mode == BLM.MappingMode.ColumnSplit && printEPIsRunning == false)
            {
                UpdateUnderlyingDataSource(row, multiDesignProject.Xml.AgeMapping.CardNameColumn, this.CurrentRuntimeProjectSettings.SingleProjectSettings.CardName);
                return true;
            }
            else
                return false;
        }


        private bool UpdatePrintCount(PrintRowOperationState printRowState)
        {
            if (printRowState.PrintState.IsPrintPreview == true)
                return false;

            DataGridViewRow row = printRowState.Row;

            string print_count_field = CurrentRuntimeProjectSettings.ConnectionSettings.ReservedFieldsMappingConfiguration.PrintCountField;
            if (!string.IsNullOrEmpty(print_count_field) && dataGridView.Columns.Contains(print_count_field))
            {
                object data = row.Cells[print_count_field].Value;
                if (data == null || data == DBNull.Value)
                {
                    UpdateUnderlyingDataSource(row, print_count_field, 1);
                }
                else
                {
                    data = row.Cells[print_count_field].Value;
                    if (data != null)
                    {
                        int cnt = int.Parse(data.ToString().Trim());
                        cnt++;
                        UpdateUnderlyingDataSource(row, print_count_field, cnt);
                    }
                }

                dataGridView.Invalidate(dataGridView.ClientRectangle);
                UpdateDataSource();

                return true;
            }


            return false;
        }
        #endregion
        #endregion

        private void toolStripButtonImagePropertie_Click(object sender, EventArgs e)
        {
            ShowImagePropertiesForCurrentRow();
        }

        private void ShowImagePropertiesForCurrentRow()
        {
            try
            {
                DataGridViewRow crrRow = this.dataGridView.CurrentRow;
                //check if we have image properties

                Common.DataSourceProperties.TBL_ImagePropertiesRow imgProp = this.GetFirstImageDataSourceFilter();
                if (this.CurrentDataSourceProperties.TBL_ImageProperties.Count > 0 && crrRow != null && imgProp != null)
                {

                    if (imgProp.DS_COLUMN_TYPE == 1)///photo
                    {
                        string imgName = string.Empty;
                        bool hasImage = false;
                        if (crrRow.Cells[imgProp.DS_COLUMN_NAME].Value != null && crrRow.Cells[imgProp.DS_COLUMN_NAME].Value != DBNull.Value && crrRow.Cells[imgProp.DS_COLUMN_NAME].Value.ToString() != string.Empty)
                        {
                            hasImage = true;
                            imgName = crrRow.Cells[imgProp.DS_COLUMN_NAME].Value.ToString();
                        }

                        if (hasImage == false)
                        {
                            UI.Common.UIHelpers.MessageBox(this, "The image does not exists.", "Image Properties", MessageBoxIcon.Error);
                            return;
                        }


                        string imageLocation = string.Empty;

                        imageLocation = Path.Combine(imgProp.DS_INIT_PATH, imgName);
                        try
                        {
                            if (!File.Exists(imageLocation))
                            {
                                UI.Common.UIHelpers.MessageBox(this, "The image\r\n" + imageLocation + "\r\n does not exists.", "Image Properties", MessageBoxIcon.Error);
                                return;
                            }

                            using (Bitmap bmp = (Bitmap)Bitmap.FromFile(imageLocation))
                            {
                                UI.Common.UIHelpers.MessageBox(this, "Image name " + imgName + "\r\nLocation " + imageLocation, "Image Properties", MessageBoxIcon.Information);
                                bmp.Dispose();
                            }


                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex.ToString());
                            UI.Common.UIHelpers.MessageBox(this, "Could not get image. Failed with error\r\n" + ex.Message, "Save", MessageBoxIcon.Error);
                            return;
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(this, ex, false);
            }
        }

        private void UpdateUnderlyingDataSource(DataGridViewRow row, string columnNane, object data)
        {
            bool oldDuring = duringGridViewUpdate;
            duringGridViewUpdate = true;

            try
            {
                row.Cells[columnNane].Value = data;
                DataRowView rowView = (System.Data.DataRowView)row.DataBoundItem;
                rowView.BeginEdit();
                row.Cells[columnNane].Value = data;
                row.Cells[columnNane].Value = row.Cells[columnNane].FormattedValue;
                rowView.EndEdit();
            }
            catch (Exception ex)
            {
                logger.Error("Failed to update underlying data source.\r\nException details :\r\n" + ex.ToString());
                UI.Common.UIHelpers.MessageBox(this, "Failed to update underlying data source.\r\nException details :\r\n" + ex.Message, "Data source", MessageBoxIcon.Error);
            }
            finally
            {
                duringGridViewUpdate = oldDuring;
            }

        }

        private void exportDataToExcelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Export(false);
        }

        private void autoNumberOptionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                object val = Common.RegistrySettingsProvider.GetKeyValue(projectName, "AutoNum", Common.RegistrySettingsProvider.SettingsLevel.Project);
                if (val == null)
                {
                    UI.Common.UIHelpers.MessageBox(this, "AutoNumber is not set.", "Auto Numbering", MessageBoxIcon.Information);
                    return;
                }

                imageAutoNumber = (int)Common.RegistrySettingsProvider.GetKeyValue(projectName, "AutoNum", Common.RegistrySettingsProvider.SettingsLevel.Project);
                var frmAutoNum = new FormAutoNumber();
                frmAutoNum.AutoNumValue = imageAutoNumber;
                if (frmAutoNum.ShowDialog(this) == DialogResult.OK)
                {
                    Common.RegistrySettingsProvider.SaveKeyValue(projectName, "AutoNum", imageAutoNumber, Common.RegistrySettingsProvider.SettingsLevel.Project);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(this, ex,false);
            }
        }

        void Export(bool quickExport)
        {
            try
            {
                ExportData(quickExport);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(this, ex, false);
            }
        }

        void ExportData(bool quickExport)
        {
            try
            {
                if (string.IsNullOrEmpty(projectName))
                    throw new ApplicationException("No project opened");

                var displayedFieldNames = new List<string>();
                foreach (DataGridViewColumn col in this.dataGridView.Columns)
                {
                    displayedFieldNames.Add(col.Name);
                }

                Common.DataSourceProperties.TBL_ImagePropertiesRow[] imageFields = GetBoundImageFields();

                this.exportOptions.ExportPictures = this.CurrentProjectSettings.ExportPictures.Get() ?? false;
                this.exportOptions.UpdateExportField = this.CurrentProjectSettings.UpdateExportField.Get() ?? false;

                ShowExportUI(imageFields, projConnSettings, FillRowsToExport, CommitRowChanges, exportOptions, quickExport, displayedFieldNames.ToArray(), CurrentProjectSettings);

                this.CurrentProjectSettings.ExportPictures.Set(exportOptions.ExportPictures);
                this.CurrentProjectSettings.UpdateExportField.Set(exportOptions.UpdateExportField);
                SaveSettings();
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(this, ex, false);
            }
        }

        public string GetExportDirectory(BLM.ProjectSettings settings)
        {
            string dir = settings.ExportDirectory.Get();
            if(string.IsNullOrEmpty(dir) == false && Directory.Exists(dir))
            {
                return dir;
            }
            else
            {
                dir = Path.GetDirectoryName(ComputerGuard.Common.FileHelpers.GetExeDirectory());
            }
            return dir;
        }

        public void ShowExportUI(
            Common.DataSourceProperties.TBL_ImagePropertiesRow[] imageFields,
            Common.ProjectConnectionSettings projectConnSettings,
            DataImportExport.FillRowsToExportEventHandler rowsToExport,
            Action<DataRow> commitRowChanges,
            DataImportExport.ExportOptions options,
            bool ignoreConfiguration,
            string[] availableFields,
            BLM.ProjectSettings userSettings)
        {
            string file = options.FileName;
            int type = options.SaveAsFileType;

            bool showquickExport = ignoreConfiguration && string.IsNullOrEmpty(options.FileName) == false && File.Exists(options.FileName) == true;

            if (showquickExport == false)
            {
                using (SaveFileDialog saveAsFileDialog = CreateExportSaveAsDialog(options))
                {
                    saveAsFileDialog.InitialDirectory = GetExportDirectory(userSettings);
                    saveAsFileDialog.FileName = TranslateStringWithDateFormat(userSettings.ExportFileName.Get());

                    if (saveAsFileDialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }

                    file = saveAsFileDialog.FileName;

                    type = saveAsFileDialog.FilterIndex;

                    if (string.IsNullOrEmpty(userSettings.ExportDirectory.Get()) == false)
                    {
                        userSettings.ExportDirectory.Set(Path.GetDirectoryName(saveAsFileDialog.FileName));
                    }
                    if (string.IsNullOrEmpty(userSettings.ExportFileName.Get()) == false)
                    {
                        userSettings.ExportFileName.Set(Path.GetFileName(saveAsFileDialog.FileName));
                    }

                }
            }

            DataImportExport.ExportWindow exportWindow = new DataImportExport.ExportWindow(file, availableFields, imageFields, projectConnSettings, rowsToExport, (exportParameters, row) =>
            {
                UpdateDataSource(row);
            });
            exportWindow.SetOptions(options);
            exportWindow.SetAvailableFields(availableFields);
            exportWindow.IgnoreConfiguration = ignoreConfiguration;
            exportWindow.ShowDialog();

            options.SaveAsFileType = type;
            options.FileName = file;
            exportWindow.SaveOptions(options);
        }

        private string TranslateStringWithDateFormat(string str)
        {
            if (string.IsNullOrEmpty(str) == true)
                return str;
            int i = str.IndexOf("{");
            if (i == -1)
            {
                return str;
            }
            int c = str.IndexOf("}", i + 1);
            if (c == -1)
            {
                return str;
            }

            string formattingArgs = str.Substring(i + 1, (c - i) - 1);
            string result = str.Substring(0, i) + DateTime.Now.ToString(formattingArgs) + str.Substring(c + 1);
            return result;
        }
        SaveFileDialog CreateExportSaveAsDialog(DataImportExport.ExportOptions options)
        {
            SaveFileDialog saveAsFileDialog = new SaveFileDialog();

            saveAsFileDialog.FileName = "export";

            saveAsFileDialog.Filter = "Excel 2003 (*.xls)|*.xls|" +
                                        "Excel 2007 (*.xlsb)|*.xlsb|" +
                                        "CSV files (*.csv)|*.csv|" +
                                        "TXT files (*.txt)|*.txt|" +
                                        "PRN files (*.prn)|*.prn|" +
                                        "Microsoft Access file (*.mdb)|*.mdb";
            saveAsFileDialog.AddExtension = true;
            saveAsFileDialog.RestoreDirectory = true;

            saveAsFileDialog.FileName = !string.IsNullOrEmpty(options.FileName) ? Path.GetFileName(options.FileName) : "export";
            if (options.SaveAsFileType > 0)
            {
                saveAsFileDialog.FilterIndex = options.SaveAsFileType;
            }


            return saveAsFileDialog;
        }

        /// <summary>
        /// Commits a changed row to the UI
        /// 
        /// This is called from the export form after each record is exported.
        /// </summary>
        /// <param name="row"></param>
        void CommitRowChanges(DataRow row)
        {
            this.UpdateDataSource(row);
        }

        /// <summary>
        /// This is called from the export form to fetch the rows required to be exported
        /// </summary>
        void FillRowsToExport(DataImportExport.ExportParameters parameters)
        {
            int rowCount;
            System.Collections.IEnumerable gridRows;

            if (parameters.ExportSelectedRowsOnly == true)
            {
                gridRows = dataGridView.SelectedRows;
                rowCount = dataGridView.SelectedRows.Count;
            }
            else
            {
                gridRows = dataGridView.Rows;
                rowCount = dataGridView.Rows.Count - 1;
            }

            parameters.DataRows = GetRowsToExportEnumerable(gridRows);
            parameters.DataRowCount = rowCount;
        }

        IEnumerable<DataRow> GetRowsToExportEnumerable(System.Collections.IEnumerable dataGridViewRows)
        {
            foreach (DataGridViewRow viewRow in dataGridViewRows)
            {
                if (!viewRow.IsNewRow)
                {
                    yield return ((DataRowView)viewRow.DataBoundItem).Row;
                }
            }
        }

        private void importDataFromExcelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Import();
        }

        void Import()
        {
            try
            {
                if (string.IsNullOrEmpty(projectName))
                    throw new ApplicationException("No project opened");

                bool? enableAccessOptimization = this.CurrentProjectSettings.EnableMSAccessOptimization.Get();

                if (enableAccessOptimization.HasValue)
                    this.CurrentProjectSettings.ImportSettingsXml.EnableMSAccessOptimization = enableAccessOptimization.Value;

                DoImport(this, CurrentProjectSettings.ImportSettingsXml, projConnSettings, (object s, EventArgs a) =>
                {
                    LoadData();
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(this, ex, false);
            }
        }

        public void DoImport(System.Windows.Forms.IWin32Window owner, BLM.ImportSettingsXml importSettings, Common.ProjectConnectionSettings proj, EventHandler importCompleted)
        {
            using (DataImportExport.FormImport frmImport = new DataImportExport.FormImport(proj
                                            , importSettings
                                            , CurrentProjectSettings))
            {
                frmImport.ImportCompleted += importCompleted;
                try
                {
                    frmImport.ShowDialog(owner);
                }
                finally
                {
                    frmImport.ImportCompleted -= importCompleted;
                }
            }
        }



        private void AddNew()
        {
            if (hasChanges == true)
            {
                if (CommitChanges() == false)
                    return;
                
            }

            //we don't want to reload data ... we just want to add new

            
            var filters = dataGridFilterExtender1.GetFiltersValues();
            if(filters.Count > 0)
            {
                DialogResult answer = UI.Common.UIHelpers.QuestionBox(this, "Would like to reuse the current filter's values when adding new record?", "New", MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button1);
                if(answer == DialogResult.No)
                {
                    filters.Clear();
                }
                else if(answer == DialogResult.Cancel)
                {
                    return;
                }
            }

            duringAddingNewRecord = true;
            ignoreUpdateAllViews = true;
            try
            {
                GridCurrencyManager.AddNew();


                if (HasFormView == true)
                {
                   SelectFirstEditableControlInsideFormView();

                   this.formViewAdding = true;
                }
                else
                {
                    dataGridView.BeginEdit(false);
                    this.gridViewAdding = true;
                }

                var newRow = dataGridView.CurrentRow;
                foreach(var kv in filters)
                {
                    newRow.Cells[kv.Key].Value = kv.Value;
                }
                UpdateRowStyle(newRow);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(this, ex, false);
            }
            finally
            {
                duringAddingNewRecord = false;
                ignoreUpdateAllViews = false;
                UpdateAllViews();
            }

            
        }

        

        private void SelectFirstEditableControlInsideFormView()
        {
            Control ctrl = GetFirstEditableFormControl();
            if (ctrl != null)
                ctrl.Focus();
        }
        private Control GetFirstEditableFormControl()
        {
            Control result = null;
            int tabIndex = Int32.MaxValue;
            foreach (Control c in this.formPanel.Controls)
            {
                if (c.GetType() == typeof(RunTimeControls.RunTimeTextBoxControl))
                {
                    RunTimeTextBoxControl rttb = (RunTimeTextBoxControl)c;
                    if (rttb.ReadOnly == false)
                    {
                        if (rttb.TabIndex < tabIndex)
                        {
                            tabIndex = rttb.TabIndex;
                            result = c;
                        }
                    }
                }
                else if (c.GetType() == typeof(RunTimeControls.RunTimeDropDownControl))
                {
                    RunTimeDropDownControl rttb = (RunTimeDropDownControl)c;
                    if (rttb.TabIndex < tabIndex)
                    {
                        tabIndex = rttb.TabIndex;
                        result = c;
                    }
                }
            }
            return result;
        }

        private void OnlyEditNew(bool enable)
        {
            dataGridFilterExtender1.Enabled = !enable;
            this.bindingNavigatorMoveFirstItem.Enabled = !enable;
            this.bindingNavigatorMovePreviousItem.Enabled = !enable;
            this.bindingNavigatorMoveNextItem.Enabled = !enable;
            this.bindingNavigatorMoveLastItem.Enabled = !enable;
            this.bindingNavigatorAddNewItem.Enabled = !enable;
            this.menuStripMain.Enabled = !enable;
            reloadToolStripMenuItem.Enabled = !enable;
            openToolStripMenuItem.Enabled = !enable;
            openMultiDesignToolStripMenuItem.Enabled = !enable;
            saveToolStripMenuItem.Enabled = !enable;
            toolStripMenuItemPrintOptions.Enabled = !enable;
            searchToolStripMenuItem.Enabled = !enable;
            quickExportDataMenuItem.Enabled = !enable;
        }
    }
}
