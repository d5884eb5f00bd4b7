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
                cp.EndInvoke(cp.BeginInvoke(null,null));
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
                
                DataView dv = (DataView)dataGridView.DataSource;
                dv.Table.RejectChanges();
                dataGridView.BindingContext[dataGridView.DataSource].CancelCurrentEdit();

                CancelChanges(false);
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
                if (pdc.PrintConditionsPass(RowToDictionary(operation.Row)) == false || string.IsNullOrEmpty(pdc.UpdateColumnOnPrint) || !dtRecords.Columns.Contains(pdc.UpdateColumnOnPrint)) { continue; }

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
            if (this.CurrentRuntimeProjectSettings.SingleProjectSettings == null || string.IsNullOrEmpty(this.CurrentRuntimeProjectSettings.SingleProjectSettings.CardName))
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

                    if (imgProp.DS_COLUMN_TYPE == (int)Common.Enums.ImageColumnType.FilePath)///photo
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

        private void UpdateUnderlyingDataSource(DataGridViewRow row, string columnName, object data)
        {
            bool oldDuring = duringGridViewUpdate;
            duringGridViewUpdate = true;

            try
            {
                row.Cells[columnName].Value = data;
                DataRowView rowView = (System.Data.DataRowView)row.DataBoundItem;
                rowView.BeginEdit();
                row.Cells[columnName].Value = data;
                row.Cells[columnName].Value = row.Cells[columnName].FormattedValue;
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
                    Common.RegistrySettingsProvider.SaveKeyValue(projectName, "AutoNum", frmAutoNum.AutoNumValue, Common.RegistrySettingsProvider.SettingsLevel.Project);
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
                dir = Path.GetDirectoryName(Common.FileHelpers.GetExeDirectory());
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
                UpdateDataSource(new[] { row });
            });
            exportWindow.SetOptions(options);
            exportWindow.SetAvailableFields(availableFields);
            exportWindow.IgnoreConfiguration = ignoreConfiguration;
            exportWindow.ShowDialog();

            options.SaveAsFileType = type;
            options.FileName = file;
            exportWindow.SaveOptions(options);
            exportWindow.Dispose();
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
            this.UpdateDataSource(new[] { row });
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
                    LoadData(true);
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

        #region Controls added with InitializeComponent

        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemResetToolbar;
        private System.Windows.Forms.ToolStripMenuItem resetColumnOrdersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resetColumnWidthsToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripExportImages;
        private System.Windows.Forms.ToolStripButton toolStripButtonRefresh;
        private System.Windows.Forms.ToolStripButton toolStripButtonCancelSorting;
        private System.Windows.Forms.ToolStripButton toolStripCanonCamera;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStripMain = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItemFile = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openMultiDesignToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.reloadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetAllSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recentProjectsToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.recentProjectsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.addNewRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.commitDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteRecordsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.allToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.searchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemView = new System.Windows.Forms.ToolStripMenuItem();
            this.justGridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.justFormToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gridFormToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.rightToLeftToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.leftToRightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.resetColumnOrdersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetColumnWidthsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemResetToolbar = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDatabase = new System.Windows.Forms.ToolStripMenuItem();
            this.importDataFromExcelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportDataToExcelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.quickExportDataMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.changeColumnsOrderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.reseedAutoNumberFieldsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoNumberOptionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPrintOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printPreviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripPageSetup = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.cancelPrintingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemMacros = new System.Windows.Forms.ToolStripMenuItem();
            this.sequenceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateFieldsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTools = new System.Windows.Forms.ToolStripMenuItem();
            this.selectTwainSourceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemResetImage = new System.Windows.Forms.ToolStripMenuItem();
            this.customizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.windowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printStatusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemProjectInformation = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.registrationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.splitContainerMain = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.dataGridView = new DataGridViewEx.DataGridViewEx();
            this.toolStripFile = new System.Windows.Forms.ToolStrip();
            this.openToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonReloadProject = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSaveProjectSettings = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonPrint = new System.Windows.Forms.ToolStripDropDownButton();
            this.menuItemPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemFastPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripButtonPrintPreview = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonPrintEP = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonImport = new System.Windows.Forms.ToolStripButton();
            this.toolStripDropDownButtonExport = new System.Windows.Forms.ToolStripDropDownButton();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.quickExportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripDropDownButtonWindows = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripMenuItemShowPreviewWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemShowImageWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemShowPrintStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemShowPrintSummary = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripButtonSearch = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonClearFilter = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonClearErrors = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonResetSettings = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigator = new System.Windows.Forms.BindingNavigator(this.components);
            this.bindingNavigatorMoveFirstItem = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigatorMovePreviousItem = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigatorSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.bindingNavigatorPositionItem = new System.Windows.Forms.ToolStripTextBox();
            this.bindingNavigatorCountItem = new System.Windows.Forms.ToolStripLabel();
            this.bindingNavigatorSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.bindingNavigatorMoveNextItem = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigatorMoveLastItem = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigatorSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.bindingNavigatorAddNewItem = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigatorDeleteItem = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonCommit = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonUndo = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonCancelSorting = new System.Windows.Forms.ToolStripButton();
            this.toolStripDropDownButtonSelectRecords = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripMenuItemSelectNumberOfRecords = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSelectAllTillLast = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSelectedItems = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBoxPagingMode = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabelPageSize = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBoxPageSize = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripImages = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonLoadImage = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonImagePropertie = new System.Windows.Forms.ToolStripButton();
            this.toolStripDropDownButtonTwain = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripMenuItemTwainRun = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTwainFastRun = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripButtonWebCam = new System.Windows.Forms.ToolStripButton();
            this.toolStripCanonCamera = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripExportImages = new System.Windows.Forms.ToolStripButton();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.labelLoading = new System.Windows.Forms.ToolStripStatusLabel();
            this.progressBarLoading = new System.Windows.Forms.ToolStripProgressBar();
            this.bindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            this.openProjectFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.openMultiDesignDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveExcelFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.pd = new System.Drawing.Printing.PrintDocument();
            this.printDialog1 = new System.Windows.Forms.PrintDialog();
            this.psd = new System.Windows.Forms.PageSetupDialog();
            this.dataGridFilterExtender1 = new GridViewExtensions.DataGridFilterExtender(this.components);
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.notifyIconContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStripMain.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).BeginInit();
            this.splitContainerMain.Panel2.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.toolStripFile.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bindingNavigator)).BeginInit();
            this.bindingNavigator.SuspendLayout();
            this.toolStripImages.SuspendLayout();
            this.statusStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).BeginInit();
            this.notifyIconContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStripMain
            // 
            this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemFile,
            this.toolStripMenuItemEdit,
            this.toolStripMenuItemView,
            this.toolStripMenuItemDatabase,
            this.toolStripMenuItemPrintOptions,
            this.toolStripMenuItemMacros,
            this.toolStripMenuItemTools,
            this.windowsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStripMain.Location = new System.Drawing.Point(0, 0);
            this.menuStripMain.Name = "menuStripMain";
            this.menuStripMain.Size = new System.Drawing.Size(1000, 24);
            this.menuStripMain.TabIndex = 0;
            this.menuStripMain.Text = "menuStripMain";
            // 
            // toolStripMenuItemFile
            // 
            // The first 10 items are fixed: ReloadRecentProjectsMenu keeps them and rebuilds
            // everything after them, then appends toolStripSeparator7 and Exit again.
            this.toolStripMenuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.openMultiDesignToolStripMenuItem,
            this.toolStripSeparator,
            this.reloadToolStripMenuItem,
            this.closeToolStripMenuItem,
            this.toolStripSeparator1,
            this.saveToolStripMenuItem,
            this.resetAllSettingsToolStripMenuItem,
            this.recentProjectsToolStripSeparator,
            this.recentProjectsToolStripMenuItem,
            this.toolStripSeparator7,
            this.exitToolStripMenuItem});
            this.toolStripMenuItemFile.Name = "toolStripMenuItemFile";
            this.toolStripMenuItemFile.Size = new System.Drawing.Size(37, 20);
            this.toolStripMenuItemFile.Text = "&File";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Image = global::CardProduction.Properties.Resources.Open_32;
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.openToolStripMenuItem.Text = "&Open...";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // openMultiDesignToolStripMenuItem
            // 
            this.openMultiDesignToolStripMenuItem.Name = "openMultiDesignToolStripMenuItem";
            this.openMultiDesignToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.openMultiDesignToolStripMenuItem.Text = "Open &Multi Design Project...";
            this.openMultiDesignToolStripMenuItem.Click += new System.EventHandler(this.openMultiDesignToolStripMenuItem_Click);
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new System.Drawing.Size(227, 6);
            // 
            // reloadToolStripMenuItem
            // 
            this.reloadToolStripMenuItem.Image = global::CardProduction.Properties.Resources.Refresh;
            this.reloadToolStripMenuItem.Name = "reloadToolStripMenuItem";
            this.reloadToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.reloadToolStripMenuItem.Text = "&Reload Project";
            this.reloadToolStripMenuItem.Click += new System.EventHandler(this.reloadToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Image = global::CardProduction.Properties.Resources.Close_32;
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.closeToolStripMenuItem.Text = "&Close Project";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(227, 6);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Image = global::CardProduction.Properties.Resources.Save_16b;
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.saveToolStripMenuItem.Text = "&Save Settings";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // resetAllSettingsToolStripMenuItem
            // 
            this.resetAllSettingsToolStripMenuItem.Image = global::CardProduction.Properties.Resources.Reset_32;
            this.resetAllSettingsToolStripMenuItem.Name = "resetAllSettingsToolStripMenuItem";
            this.resetAllSettingsToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.resetAllSettingsToolStripMenuItem.Text = "Reset &All Settings";
            this.resetAllSettingsToolStripMenuItem.Click += new System.EventHandler(this.resetAllSettingsToolStripMenuItem_Click);
            // 
            // recentProjectsToolStripSeparator
            // 
            this.recentProjectsToolStripSeparator.Name = "recentProjectsToolStripSeparator";
            this.recentProjectsToolStripSeparator.Size = new System.Drawing.Size(227, 6);
            // 
            // recentProjectsToolStripMenuItem
            // 
            // A caption over the recent projects list that follows it; it does nothing itself.
            this.recentProjectsToolStripMenuItem.Enabled = false;
            this.recentProjectsToolStripMenuItem.Name = "recentProjectsToolStripMenuItem";
            this.recentProjectsToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.recentProjectsToolStripMenuItem.Text = "Recent Projects";
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(227, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // toolStripMenuItemEdit
            // 
            this.toolStripMenuItemEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addNewRowToolStripMenuItem,
            this.commitDataToolStripMenuItem,
            this.deleteRecordsToolStripMenuItem,
            this.toolStripSeparator6,
            this.searchToolStripMenuItem});
            this.toolStripMenuItemEdit.Name = "toolStripMenuItemEdit";
            this.toolStripMenuItemEdit.Size = new System.Drawing.Size(39, 20);
            this.toolStripMenuItemEdit.Text = "&Edit";
            // 
            // addNewRowToolStripMenuItem
            // 
            // F2 is handled by ShortcutsManager; only its text is shown here.
            this.addNewRowToolStripMenuItem.Image = global::CardProduction.Properties.Resources.Add_16;
            this.addNewRowToolStripMenuItem.Name = "addNewRowToolStripMenuItem";
            this.addNewRowToolStripMenuItem.ShortcutKeyDisplayString = "F2";
            this.addNewRowToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.addNewRowToolStripMenuItem.Text = "&Add New Record";
            this.addNewRowToolStripMenuItem.Click += new System.EventHandler(this.addNewRowToolStripMenuItem_Click);
            // 
            // commitDataToolStripMenuItem
            // 
            // F3 is handled by ShortcutsManager; only its text is shown here.
            this.commitDataToolStripMenuItem.Image = global::CardProduction.Properties.Resources.SaveAllHS;
            this.commitDataToolStripMenuItem.Name = "commitDataToolStripMenuItem";
            this.commitDataToolStripMenuItem.ShortcutKeyDisplayString = "F3";
            this.commitDataToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.commitDataToolStripMenuItem.Text = "&Commit Data";
            this.commitDataToolStripMenuItem.Click += new System.EventHandler(this.commitDataToolStripMenuItem_Click);
            // 
            // deleteRecordsToolStripMenuItem
            // 
            this.deleteRecordsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.allToolStripMenuItem,
            this.selectedToolStripMenuItem});
            this.deleteRecordsToolStripMenuItem.Image = global::CardProduction.Properties.Resources.DeleteHS;
            this.deleteRecordsToolStripMenuItem.Name = "deleteRecordsToolStripMenuItem";
            this.deleteRecordsToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.deleteRecordsToolStripMenuItem.Text = "&Delete Records";
            // 
            // allToolStripMenuItem
            // 
            this.allToolStripMenuItem.Name = "allToolStripMenuItem";
            this.allToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.allToolStripMenuItem.Text = "&All";
            this.allToolStripMenuItem.Click += new System.EventHandler(this.allToolStripMenuItem_Click);
            // 
            // selectedToolStripMenuItem
            // 
            this.selectedToolStripMenuItem.Name = "selectedToolStripMenuItem";
            this.selectedToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.selectedToolStripMenuItem.Text = "&Selected";
            this.selectedToolStripMenuItem.Click += new System.EventHandler(this.deleteSelectedToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(197, 6);
            // 
            // searchToolStripMenuItem
            // 
            this.searchToolStripMenuItem.Image = global::CardProduction.Properties.Resources.Search16;
            this.searchToolStripMenuItem.Name = "searchToolStripMenuItem";
            this.searchToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.searchToolStripMenuItem.Text = "&Search...";
            this.searchToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonSearch_Click);
            // 
            // toolStripMenuItemView
            // 
            this.toolStripMenuItemView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.justGridToolStripMenuItem,
            this.justFormToolStripMenuItem,
            this.gridFormToolStripMenuItem,
            this.toolStripSeparator2,
            this.rightToLeftToolStripMenuItem,
            this.leftToRightToolStripMenuItem,
            this.toolStripSeparator5,
            this.resetColumnOrdersToolStripMenuItem,
            this.resetColumnWidthsToolStripMenuItem,
            this.toolStripMenuItemResetToolbar});
            this.toolStripMenuItemView.Name = "toolStripMenuItemView";
            this.toolStripMenuItemView.Size = new System.Drawing.Size(44, 20);
            this.toolStripMenuItemView.Text = "&View";
            // 
            // justGridToolStripMenuItem
            // 
            this.justGridToolStripMenuItem.Name = "justGridToolStripMenuItem";
            this.justGridToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.justGridToolStripMenuItem.Text = "Just &Grid";
            this.justGridToolStripMenuItem.Click += new System.EventHandler(this.justGridToolStripMenuItem_Click);
            // 
            // justFormToolStripMenuItem
            // 
            this.justFormToolStripMenuItem.Name = "justFormToolStripMenuItem";
            this.justFormToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.justFormToolStripMenuItem.Text = "Just &Form";
            this.justFormToolStripMenuItem.Click += new System.EventHandler(this.justFormToolStripMenuItem_Click);
            // 
            // gridFormToolStripMenuItem
            // 
            this.gridFormToolStripMenuItem.Name = "gridFormToolStripMenuItem";
            this.gridFormToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.gridFormToolStripMenuItem.Text = "Grid &+ Form";
            this.gridFormToolStripMenuItem.Click += new System.EventHandler(this.gridFormToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(197, 6);
            // 
            // rightToLeftToolStripMenuItem
            // 
            this.rightToLeftToolStripMenuItem.Name = "rightToLeftToolStripMenuItem";
            this.rightToLeftToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.rightToLeftToolStripMenuItem.Text = "&Right To Left";
            this.rightToLeftToolStripMenuItem.Click += new System.EventHandler(this.rightToLeftToolStripMenuItem_Click);
            // 
            // leftToRightToolStripMenuItem
            // 
            this.leftToRightToolStripMenuItem.Name = "leftToRightToolStripMenuItem";
            this.leftToRightToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.leftToRightToolStripMenuItem.Text = "&Left To Right";
            this.leftToRightToolStripMenuItem.Click += new System.EventHandler(this.leftToRightToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(197, 6);
            // 
            // resetColumnOrdersToolStripMenuItem
            // 
            this.resetColumnOrdersToolStripMenuItem.Name = "resetColumnOrdersToolStripMenuItem";
            this.resetColumnOrdersToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.resetColumnOrdersToolStripMenuItem.Text = "Reset Column &Orders";
            this.resetColumnOrdersToolStripMenuItem.Click += new System.EventHandler(this.resetColumnOrdersToolStripMenuItem_Click);
            // 
            // resetColumnWidthsToolStripMenuItem
            // 
            this.resetColumnWidthsToolStripMenuItem.Name = "resetColumnWidthsToolStripMenuItem";
            this.resetColumnWidthsToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.resetColumnWidthsToolStripMenuItem.Text = "Reset Column &Widths";
            this.resetColumnWidthsToolStripMenuItem.Click += new System.EventHandler(this.resetColumnWidthsToolStripMenuItem_Click);
            // 
            // toolStripMenuItemResetToolbar
            // 
            this.toolStripMenuItemResetToolbar.Name = "toolStripMenuItemResetToolbar";
            this.toolStripMenuItemResetToolbar.Size = new System.Drawing.Size(200, 22);
            this.toolStripMenuItemResetToolbar.Text = "Reset &Toolbar";
            this.toolStripMenuItemResetToolbar.Click += new System.EventHandler(this.toolStripMenuItemResetToolbar_Click);
            // 
            // toolStripMenuItemDatabase
            // 
            this.toolStripMenuItemDatabase.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.importDataFromExcelToolStripMenuItem,
            this.exportDataToExcelToolStripMenuItem,
            this.quickExportDataMenuItem,
            this.toolStripSeparator3,
            this.changeColumnsOrderToolStripMenuItem,
            this.toolStripSeparator4,
            this.reseedAutoNumberFieldsToolStripMenuItem,
            this.autoNumberOptionsToolStripMenuItem});
            this.toolStripMenuItemDatabase.Name = "toolStripMenuItemDatabase";
            this.toolStripMenuItemDatabase.Size = new System.Drawing.Size(67, 20);
            this.toolStripMenuItemDatabase.Text = "&Database";
            this.toolStripMenuItemDatabase.DropDownOpening += new System.EventHandler(this.databaseToolStripMenuItem_DropDownOpening);
            // 
            // importDataFromExcelToolStripMenuItem
            // 
            this.importDataFromExcelToolStripMenuItem.Image = global::CardProduction.Properties.Resources.fileimport;
            this.importDataFromExcelToolStripMenuItem.Name = "importDataFromExcelToolStripMenuItem";
            this.importDataFromExcelToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.importDataFromExcelToolStripMenuItem.Text = "&Import Data...";
            this.importDataFromExcelToolStripMenuItem.Click += new System.EventHandler(this.importDataFromExcelToolStripMenuItem_Click);
            // 
            // exportDataToExcelToolStripMenuItem
            // 
            this.exportDataToExcelToolStripMenuItem.Image = global::CardProduction.Properties.Resources.fileexport;
            this.exportDataToExcelToolStripMenuItem.Name = "exportDataToExcelToolStripMenuItem";
            this.exportDataToExcelToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.exportDataToExcelToolStripMenuItem.Text = "&Export Data...";
            this.exportDataToExcelToolStripMenuItem.Click += new System.EventHandler(this.exportDataToExcelToolStripMenuItem_Click);
            // 
            // quickExportDataMenuItem
            // 
            this.quickExportDataMenuItem.Name = "quickExportDataMenuItem";
            this.quickExportDataMenuItem.Size = new System.Drawing.Size(230, 22);
            this.quickExportDataMenuItem.Text = "&Quick Export Data";
            this.quickExportDataMenuItem.Click += new System.EventHandler(this.quickExportDataMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(227, 6);
            // 
            // changeColumnsOrderToolStripMenuItem
            // 
            this.changeColumnsOrderToolStripMenuItem.Name = "changeColumnsOrderToolStripMenuItem";
            this.changeColumnsOrderToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.changeColumnsOrderToolStripMenuItem.Text = "Change Columns &Order...";
            this.changeColumnsOrderToolStripMenuItem.Click += new System.EventHandler(this.changeColumnsOrderToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(227, 6);
            // 
            // reseedAutoNumberFieldsToolStripMenuItem
            // 
            this.reseedAutoNumberFieldsToolStripMenuItem.Name = "reseedAutoNumberFieldsToolStripMenuItem";
            this.reseedAutoNumberFieldsToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.reseedAutoNumberFieldsToolStripMenuItem.Text = "&Reseed Auto Number Fields";
            this.reseedAutoNumberFieldsToolStripMenuItem.Click += new System.EventHandler(this.resetAutonumber_Click);
            // 
            // autoNumberOptionsToolStripMenuItem
            // 
            this.autoNumberOptionsToolStripMenuItem.Name = "autoNumberOptionsToolStripMenuItem";
            this.autoNumberOptionsToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.autoNumberOptionsToolStripMenuItem.Text = "&Auto Number Options...";
            this.autoNumberOptionsToolStripMenuItem.Click += new System.EventHandler(this.autoNumberOptionsToolStripMenuItem_Click);
            // 
            // toolStripMenuItemPrintOptions
            // 
            this.toolStripMenuItemPrintOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.printToolStripMenuItem,
            this.printPreviewToolStripMenuItem,
            this.toolStripPageSetup,
            this.toolStripSeparator8,
            this.cancelPrintingToolStripMenuItem});
            this.toolStripMenuItemPrintOptions.Name = "toolStripMenuItemPrintOptions";
            this.toolStripMenuItemPrintOptions.Size = new System.Drawing.Size(44, 20);
            this.toolStripMenuItemPrintOptions.Text = "&Print";
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Image = global::CardProduction.Properties.Resources.PrintHS;
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.printToolStripMenuItem.Text = "&Print...";
            this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
            // 
            // printPreviewToolStripMenuItem
            // 
            this.printPreviewToolStripMenuItem.Image = global::CardProduction.Properties.Resources.PrintPreviewHS;
            this.printPreviewToolStripMenuItem.Name = "printPreviewToolStripMenuItem";
            this.printPreviewToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.printPreviewToolStripMenuItem.Text = "Print Pre&view";
            this.printPreviewToolStripMenuItem.Click += new System.EventHandler(this.printPreviewToolStripMenuItem_Click);
            // 
            // toolStripPageSetup
            // 
            this.toolStripPageSetup.Image = global::CardProduction.Properties.Resources.PrintSetupHS;
            this.toolStripPageSetup.Name = "toolStripPageSetup";
            this.toolStripPageSetup.Size = new System.Drawing.Size(180, 22);
            this.toolStripPageSetup.Text = "Page Set&up...";
            this.toolStripPageSetup.Click += new System.EventHandler(this.toolStripPageSetup_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(177, 6);
            // 
            // cancelPrintingToolStripMenuItem
            // 
            this.cancelPrintingToolStripMenuItem.Image = global::CardProduction.Properties.Resources.Cancel_32;
            this.cancelPrintingToolStripMenuItem.Name = "cancelPrintingToolStripMenuItem";
            this.cancelPrintingToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.cancelPrintingToolStripMenuItem.Text = "&Cancel Printing";
            this.cancelPrintingToolStripMenuItem.Click += new System.EventHandler(this.cancelPrintingToolStripMenuItem_Click);
            // 
            // toolStripMenuItemMacros
            // 
            this.toolStripMenuItemMacros.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sequenceToolStripMenuItem,
            this.updateFieldsToolStripMenuItem});
            this.toolStripMenuItemMacros.Name = "toolStripMenuItemMacros";
            this.toolStripMenuItemMacros.Size = new System.Drawing.Size(58, 20);
            this.toolStripMenuItemMacros.Text = "&Macros";
            // 
            // sequenceToolStripMenuItem
            // 
            this.sequenceToolStripMenuItem.Name = "sequenceToolStripMenuItem";
            this.sequenceToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.sequenceToolStripMenuItem.Text = "&Sequence...";
            this.sequenceToolStripMenuItem.Click += new System.EventHandler(this.sequenceToolStripMenuItem_Click);
            // 
            // updateFieldsToolStripMenuItem
            // 
            this.updateFieldsToolStripMenuItem.Name = "updateFieldsToolStripMenuItem";
            this.updateFieldsToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.updateFieldsToolStripMenuItem.Text = "&Update Fields...";
            this.updateFieldsToolStripMenuItem.Click += new System.EventHandler(this.updateFieldsToolStripMenuItem_Click);
            // 
            // toolStripMenuItemTools
            // 
            this.toolStripMenuItemTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectTwainSourceMenuItem,
            this.menuItemResetImage,
            this.customizeToolStripMenuItem,
            this.optionsToolStripMenuItem});
            this.toolStripMenuItemTools.Name = "toolStripMenuItemTools";
            this.toolStripMenuItemTools.Size = new System.Drawing.Size(46, 20);
            this.toolStripMenuItemTools.Text = "&Tools";
            // 
            // selectTwainSourceMenuItem
            // 
            this.selectTwainSourceMenuItem.Image = global::CardProduction.Properties.Resources.twain;
            this.selectTwainSourceMenuItem.Name = "selectTwainSourceMenuItem";
            this.selectTwainSourceMenuItem.Size = new System.Drawing.Size(190, 22);
            this.selectTwainSourceMenuItem.Text = "Select TWAIN &Source...";
            this.selectTwainSourceMenuItem.Click += new System.EventHandler(this.selectTwainSourceMenuItem_Click);
            // 
            // menuItemResetImage
            // 
            this.menuItemResetImage.Name = "menuItemResetImage";
            this.menuItemResetImage.Size = new System.Drawing.Size(190, 22);
            this.menuItemResetImage.Text = "&Reset Image";
            this.menuItemResetImage.Click += new System.EventHandler(this.menuItemResetImage_Click);
            // 
            // customizeToolStripMenuItem
            // 
            this.customizeToolStripMenuItem.Name = "customizeToolStripMenuItem";
            this.customizeToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.customizeToolStripMenuItem.Text = "&Customize";
            this.customizeToolStripMenuItem.Click += new System.EventHandler(this.customizeToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.optionsToolStripMenuItem.Text = "&Options";
            // 
            // windowsToolStripMenuItem
            // 
            this.windowsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.printStatusToolStripMenuItem});
            this.windowsToolStripMenuItem.Name = "windowsToolStripMenuItem";
            this.windowsToolStripMenuItem.Size = new System.Drawing.Size(68, 20);
            this.windowsToolStripMenuItem.Text = "&Windows";
            // 
            // printStatusToolStripMenuItem
            // 
            this.printStatusToolStripMenuItem.Name = "printStatusToolStripMenuItem";
            this.printStatusToolStripMenuItem.Size = new System.Drawing.Size(150, 22);
            this.printStatusToolStripMenuItem.Text = "Print &Status";
            this.printStatusToolStripMenuItem.Click += new System.EventHandler(this.printStatusToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemProjectInformation,
            this.toolStripMenuItem2,
            this.registrationToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            this.helpToolStripMenuItem.DropDownOpening += new System.EventHandler(this.helpToolStripMenuItem_DropDownOpening);
            // 
            // menuItemProjectInformation
            // 
            this.menuItemProjectInformation.Image = global::CardProduction.Properties.Resources.infoBubble;
            this.menuItemProjectInformation.Name = "menuItemProjectInformation";
            this.menuItemProjectInformation.Size = new System.Drawing.Size(190, 22);
            this.menuItemProjectInformation.Text = "Project &Information...";
            this.menuItemProjectInformation.Click += new System.EventHandler(this.projectInformationToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(187, 6);
            // 
            // registrationToolStripMenuItem
            // 
            this.registrationToolStripMenuItem.Name = "registrationToolStripMenuItem";
            this.registrationToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.registrationToolStripMenuItem.Text = "&Registration...";
            this.registrationToolStripMenuItem.Click += new System.EventHandler(this.registrationToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.aboutToolStripMenuItem.Text = "&About...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.pnlMain);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(1000, 569);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 24);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(1000, 654);
            this.toolStripContainer1.TabIndex = 1;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            // Row 1: toolStripFile. Row 2: bindingNavigator, then toolStripImages (as in
            // ApplyDefaultToolStripsLayout).
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStripFile);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.bindingNavigator);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStripImages);
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.splitContainerMain);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(1000, 569);
            this.pnlMain.TabIndex = 0;
            this.pnlMain.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlMain_Paint);
            // 
            // splitContainerMain
            // 
            // Panel1 gets the form panel in Init; Panel2 holds the grid.
            this.splitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerMain.Location = new System.Drawing.Point(0, 0);
            this.splitContainerMain.Name = "splitContainerMain";
            this.splitContainerMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerMain.Panel2
            // 
            this.splitContainerMain.Panel2.Controls.Add(this.panel1);
            this.splitContainerMain.Size = new System.Drawing.Size(1000, 569);
            this.splitContainerMain.SplitterDistance = 280;
            this.splitContainerMain.TabIndex = 0;
            // 
            // panel1
            // 
            // panel1_EnabledChanged is not wired: under Mono every modal dialog owned by this
            // form (open file, message boxes) toggles Enabled down to this panel, and the
            // handler reads gridStyle, which is null until a project has been opened.
            this.panel1.Controls.Add(this.dataGridView);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1000, 285);
            this.panel1.TabIndex = 0;
            // 
            // dataGridView
            // 
            // RowEnter, GotFocus and LostFocus are hooked by the code itself (Init and
            // BindFormViewControls), so they are not wired here.
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.Location = new System.Drawing.Point(0, 0);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.Size = new System.Drawing.Size(1000, 285);
            this.dataGridView.TabIndex = 0;
            this.dataGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dataGridView_CellValidating);
            this.dataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellValueChanged);
            this.dataGridView.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView_ColumnHeaderMouseClick);
            this.dataGridView.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.dataGridView_ColumnWidthChanged);
            this.dataGridView.CurrentCellChanged += new System.EventHandler(this.dataGridView_CurrentCellChanged);
            this.dataGridView.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridView_DataError);
            this.dataGridView.RowLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_RowLeave);
            this.dataGridView.RowValidated += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_RowValidated);
            this.dataGridView.RowValidating += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dataGridView_RowValidating);
            this.dataGridView.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dataGridView_RowsRemoved);
            this.dataGridView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView_KeyDown);
            this.dataGridView.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.dataGridView_KeyPress);
            // 
            // toolStripFile
            // 
            this.toolStripFile.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripFile.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStripFile.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripButton,
            this.toolStripButtonReloadProject,
            this.toolStripButtonSaveProjectSettings,
            this.toolStripSeparator10,
            this.toolStripButtonPrint,
            this.toolStripButtonPrintPreview,
            this.toolStripButtonPrintEP,
            this.toolStripSeparator11,
            this.toolStripButtonImport,
            this.toolStripDropDownButtonExport,
            this.toolStripSeparator12,
            this.toolStripDropDownButtonWindows,
            this.toolStripButtonSearch,
            this.toolStripButtonClearFilter,
            this.toolStripButtonClearErrors,
            this.toolStripButtonResetSettings});
            this.toolStripFile.Location = new System.Drawing.Point(3, 0);
            this.toolStripFile.Name = "toolStripFile";
            this.toolStripFile.Size = new System.Drawing.Size(860, 55);
            this.toolStripFile.TabIndex = 0;
            this.toolStripFile.Text = "File";
            // 
            // openToolStripButton
            // 
            this.openToolStripButton.Image = global::CardProduction.Properties.Resources.Open_32;
            this.openToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.openToolStripButton.Name = "openToolStripButton";
            this.openToolStripButton.Size = new System.Drawing.Size(40, 52);
            this.openToolStripButton.Text = "Open";
            this.openToolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.openToolStripButton.ToolTipText = "Open Project";
            this.openToolStripButton.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // toolStripButtonReloadProject
            // 
            this.toolStripButtonReloadProject.Image = global::CardProduction.Properties.Resources.Refresh_32;
            this.toolStripButtonReloadProject.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonReloadProject.Name = "toolStripButtonReloadProject";
            this.toolStripButtonReloadProject.Size = new System.Drawing.Size(47, 52);
            this.toolStripButtonReloadProject.Text = "Reload";
            this.toolStripButtonReloadProject.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonReloadProject.ToolTipText = "Reload Project";
            this.toolStripButtonReloadProject.Click += new System.EventHandler(this.buttonReloadProject_Click);
            // 
            // toolStripButtonSaveProjectSettings
            // 
            this.toolStripButtonSaveProjectSettings.Image = global::CardProduction.Properties.Resources.Save_32;
            this.toolStripButtonSaveProjectSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSaveProjectSettings.Name = "toolStripButtonSaveProjectSettings";
            this.toolStripButtonSaveProjectSettings.Size = new System.Drawing.Size(35, 52);
            this.toolStripButtonSaveProjectSettings.Text = "Save";
            this.toolStripButtonSaveProjectSettings.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonSaveProjectSettings.ToolTipText = "Save Project Settings";
            this.toolStripButtonSaveProjectSettings.Click += new System.EventHandler(this.saveToolStripButton_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(6, 55);
            // 
            // toolStripButtonPrint
            // 
            this.toolStripButtonPrint.DoubleClickEnabled = true;
            this.toolStripButtonPrint.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemPrint,
            this.menuItemFastPrint});
            this.toolStripButtonPrint.Image = global::CardProduction.Properties.Resources.Print_32;
            this.toolStripButtonPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPrint.Name = "toolStripButtonPrint";
            this.toolStripButtonPrint.Size = new System.Drawing.Size(45, 52);
            this.toolStripButtonPrint.Text = "Print";
            this.toolStripButtonPrint.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonPrint.DoubleClick += new System.EventHandler(this.toolStripButtonPrint_DoubleClick);
            // 
            // menuItemPrint
            // 
            this.menuItemPrint.Image = global::CardProduction.Properties.Resources.PrintHS;
            this.menuItemPrint.Name = "menuItemPrint";
            this.menuItemPrint.Size = new System.Drawing.Size(160, 22);
            this.menuItemPrint.Text = "&Print...";
            this.menuItemPrint.Click += new System.EventHandler(this.menuItemPrint_Click);
            // 
            // menuItemFastPrint
            // 
            // F4 is handled by ShortcutsManager; only its text is shown here.
            this.menuItemFastPrint.Image = global::CardProduction.Properties.Resources.FastPrint_32;
            this.menuItemFastPrint.Name = "menuItemFastPrint";
            this.menuItemFastPrint.ShortcutKeyDisplayString = "F4";
            this.menuItemFastPrint.Size = new System.Drawing.Size(160, 22);
            this.menuItemFastPrint.Text = "&Fast Print";
            this.menuItemFastPrint.Click += new System.EventHandler(this.menuItemFastPrint_Click);
            // 
            // toolStripButtonPrintPreview
            // 
            this.toolStripButtonPrintPreview.Image = global::CardProduction.Properties.Resources.PrintPreview_32;
            this.toolStripButtonPrintPreview.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPrintPreview.Name = "toolStripButtonPrintPreview";
            this.toolStripButtonPrintPreview.Size = new System.Drawing.Size(80, 52);
            this.toolStripButtonPrintPreview.Text = "Print Preview";
            this.toolStripButtonPrintPreview.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonPrintPreview.Click += new System.EventHandler(this.toolStripButtonPrintPreview_Click);
            // 
            // toolStripButtonPrintEP
            // 
            // F9 is handled by ShortcutsManager; only its text is shown here.
            this.toolStripButtonPrintEP.Image = global::CardProduction.Properties.Resources.Print_321;
            this.toolStripButtonPrintEP.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPrintEP.Name = "toolStripButtonPrintEP";
            this.toolStripButtonPrintEP.Size = new System.Drawing.Size(55, 52);
            this.toolStripButtonPrintEP.Text = "Print EP";
            this.toolStripButtonPrintEP.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonPrintEP.ToolTipText = "Print with External Project (F9)";
            this.toolStripButtonPrintEP.Click += new System.EventHandler(this.toolStripButtonPrintEP_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(6, 55);
            // 
            // toolStripButtonImport
            // 
            this.toolStripButtonImport.Image = global::CardProduction.Properties.Resources.Import_32;
            this.toolStripButtonImport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonImport.Name = "toolStripButtonImport";
            this.toolStripButtonImport.Size = new System.Drawing.Size(47, 52);
            this.toolStripButtonImport.Text = "Import";
            this.toolStripButtonImport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonImport.Click += new System.EventHandler(this.toolStripButtonImport_Click);
            // 
            // toolStripDropDownButtonExport
            // 
            this.toolStripDropDownButtonExport.DoubleClickEnabled = true;
            this.toolStripDropDownButtonExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportToolStripMenuItem,
            this.quickExportToolStripMenuItem});
            this.toolStripDropDownButtonExport.Image = global::CardProduction.Properties.Resources.Export_32;
            this.toolStripDropDownButtonExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonExport.Name = "toolStripDropDownButtonExport";
            this.toolStripDropDownButtonExport.Size = new System.Drawing.Size(53, 52);
            this.toolStripDropDownButtonExport.Text = "Export";
            this.toolStripDropDownButtonExport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripDropDownButtonExport.DoubleClick += new System.EventHandler(this.toolStripDropDownButtonExport_DoubleClick);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.Image = global::CardProduction.Properties.Resources.fileexport;
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.exportToolStripMenuItem.Text = "&Export...";
            this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
            // 
            // quickExportToolStripMenuItem
            // 
            this.quickExportToolStripMenuItem.Name = "quickExportToolStripMenuItem";
            this.quickExportToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.quickExportToolStripMenuItem.Text = "&Quick Export";
            this.quickExportToolStripMenuItem.Click += new System.EventHandler(this.quickExportToolStripMenuItem_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(6, 55);
            // 
            // toolStripDropDownButtonWindows
            // 
            this.toolStripDropDownButtonWindows.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemShowPreviewWindow,
            this.toolStripMenuItemShowImageWindow,
            this.toolStripMenuItemShowPrintStatus,
            this.toolStripMenuItemShowPrintSummary});
            this.toolStripDropDownButtonWindows.Image = global::CardProduction.Properties.Resources.Widnows_32;
            this.toolStripDropDownButtonWindows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonWindows.Name = "toolStripDropDownButtonWindows";
            this.toolStripDropDownButtonWindows.Size = new System.Drawing.Size(66, 52);
            this.toolStripDropDownButtonWindows.Text = "Windows";
            this.toolStripDropDownButtonWindows.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripMenuItemShowPreviewWindow
            // 
            this.toolStripMenuItemShowPreviewWindow.Image = global::CardProduction.Properties.Resources.PREVIEW;
            this.toolStripMenuItemShowPreviewWindow.Name = "toolStripMenuItemShowPreviewWindow";
            this.toolStripMenuItemShowPreviewWindow.Size = new System.Drawing.Size(170, 22);
            this.toolStripMenuItemShowPreviewWindow.Text = "&Preview Window";
            this.toolStripMenuItemShowPreviewWindow.Click += new System.EventHandler(this.toolStripMenuItemShowPreviewWindow_Click);
            // 
            // toolStripMenuItemShowImageWindow
            // 
            this.toolStripMenuItemShowImageWindow.Image = global::CardProduction.Properties.Resources.DummyImage;
            this.toolStripMenuItemShowImageWindow.Name = "toolStripMenuItemShowImageWindow";
            this.toolStripMenuItemShowImageWindow.Size = new System.Drawing.Size(170, 22);
            this.toolStripMenuItemShowImageWindow.Text = "&Image Window";
            this.toolStripMenuItemShowImageWindow.Click += new System.EventHandler(this.toolStripMenuItemShowImageWindow_Click);
            // 
            // toolStripMenuItemShowPrintStatus
            // 
            this.toolStripMenuItemShowPrintStatus.Image = global::CardProduction.Properties.Resources.searchPrinter;
            this.toolStripMenuItemShowPrintStatus.Name = "toolStripMenuItemShowPrintStatus";
            this.toolStripMenuItemShowPrintStatus.Size = new System.Drawing.Size(170, 22);
            this.toolStripMenuItemShowPrintStatus.Text = "Print &Status";
            this.toolStripMenuItemShowPrintStatus.Click += new System.EventHandler(this.toolStripMenuItemShowPrintStatus_Click);
            // 
            // toolStripMenuItemShowPrintSummary
            // 
            this.toolStripMenuItemShowPrintSummary.Name = "toolStripMenuItemShowPrintSummary";
            this.toolStripMenuItemShowPrintSummary.Size = new System.Drawing.Size(170, 22);
            this.toolStripMenuItemShowPrintSummary.Text = "Print S&ummary";
            this.toolStripMenuItemShowPrintSummary.Click += new System.EventHandler(this.toolStripMenuItemShowPrintSummary_Click);
            // 
            // toolStripButtonSearch
            // 
            this.toolStripButtonSearch.Image = global::CardProduction.Properties.Resources.Search_32;
            this.toolStripButtonSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSearch.Name = "toolStripButtonSearch";
            this.toolStripButtonSearch.Size = new System.Drawing.Size(46, 52);
            this.toolStripButtonSearch.Text = "Search";
            this.toolStripButtonSearch.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonSearch.Click += new System.EventHandler(this.toolStripButtonSearch_Click);
            // 
            // toolStripButtonClearFilter
            // 
            this.toolStripButtonClearFilter.Image = global::CardProduction.Properties.Resources.Filters_32;
            this.toolStripButtonClearFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonClearFilter.Name = "toolStripButtonClearFilter";
            this.toolStripButtonClearFilter.Size = new System.Drawing.Size(70, 52);
            this.toolStripButtonClearFilter.Text = "Clear Filter";
            this.toolStripButtonClearFilter.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonClearFilter.Click += new System.EventHandler(this.toolStripButtonClearFilter_Click);
            // 
            // toolStripButtonClearErrors
            // 
            this.toolStripButtonClearErrors.Image = global::CardProduction.Properties.Resources.ClearErrors_32;
            this.toolStripButtonClearErrors.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonClearErrors.Name = "toolStripButtonClearErrors";
            this.toolStripButtonClearErrors.Size = new System.Drawing.Size(73, 52);
            this.toolStripButtonClearErrors.Text = "Clear Errors";
            this.toolStripButtonClearErrors.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonClearErrors.Click += new System.EventHandler(this.toolStripButtonClearErrors_Click);
            // 
            // toolStripButtonResetSettings
            // 
            this.toolStripButtonResetSettings.Image = global::CardProduction.Properties.Resources.Reset_32;
            this.toolStripButtonResetSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonResetSettings.Name = "toolStripButtonResetSettings";
            this.toolStripButtonResetSettings.Size = new System.Drawing.Size(84, 52);
            this.toolStripButtonResetSettings.Text = "Reset Settings";
            this.toolStripButtonResetSettings.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonResetSettings.Click += new System.EventHandler(this.toolStripButtonResetSettings_Click);
            // 
            // bindingNavigator
            // 
            // The navigator is not bound to bindingSource1 and its standard items are left
            // unassigned: the code writes the position and count text itself (UpdateNavigator)
            // and adds, deletes and moves through its own handlers, with paging.
            this.bindingNavigator.AddNewItem = null;
            this.bindingNavigator.CountItem = null;
            this.bindingNavigator.DeleteItem = null;
            this.bindingNavigator.Dock = System.Windows.Forms.DockStyle.None;
            this.bindingNavigator.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bindingNavigatorMoveFirstItem,
            this.bindingNavigatorMovePreviousItem,
            this.bindingNavigatorSeparator,
            this.bindingNavigatorPositionItem,
            this.bindingNavigatorCountItem,
            this.bindingNavigatorSeparator1,
            this.bindingNavigatorMoveNextItem,
            this.bindingNavigatorMoveLastItem,
            this.bindingNavigatorSeparator2,
            this.bindingNavigatorAddNewItem,
            this.bindingNavigatorDeleteItem,
            this.toolStripButtonCommit,
            this.toolStripButtonUndo,
            this.toolStripSeparator13,
            this.toolStripButtonRefresh,
            this.toolStripButtonCancelSorting,
            this.toolStripDropDownButtonSelectRecords,
            this.toolStripSelectedItems,
            this.toolStripComboBoxPagingMode,
            this.toolStripLabelPageSize,
            this.toolStripComboBoxPageSize});
            this.bindingNavigator.Location = new System.Drawing.Point(3, 55);
            this.bindingNavigator.MoveFirstItem = null;
            this.bindingNavigator.MoveLastItem = null;
            this.bindingNavigator.MoveNextItem = null;
            this.bindingNavigator.MovePreviousItem = null;
            this.bindingNavigator.Name = "bindingNavigator";
            this.bindingNavigator.PositionItem = null;
            this.bindingNavigator.Size = new System.Drawing.Size(860, 25);
            // Under Mono only a stretched strip keeps to the window's width, so its last items
            // (paging) go to the overflow button instead of beyond the window's edge.
            this.bindingNavigator.Stretch = true;
            this.bindingNavigator.TabIndex = 1;
            this.bindingNavigator.Text = "Navigator";
            this.bindingNavigator.EnabledChanged += new System.EventHandler(this.bindingNavigator_EnabledChanged);
            // 
            // bindingNavigatorMoveFirstItem
            // 
            this.bindingNavigatorMoveFirstItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.bindingNavigatorMoveFirstItem.Name = "bindingNavigatorMoveFirstItem";
            this.bindingNavigatorMoveFirstItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorMoveFirstItem.Size = new System.Drawing.Size(33, 22);
            this.bindingNavigatorMoveFirstItem.Text = "First";
            this.bindingNavigatorMoveFirstItem.ToolTipText = "Move first";
            this.bindingNavigatorMoveFirstItem.Click += new System.EventHandler(this.bindingNavigatorMoveFirstItem_Click);
            // 
            // bindingNavigatorMovePreviousItem
            // 
            this.bindingNavigatorMovePreviousItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.bindingNavigatorMovePreviousItem.Name = "bindingNavigatorMovePreviousItem";
            this.bindingNavigatorMovePreviousItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorMovePreviousItem.Size = new System.Drawing.Size(56, 22);
            this.bindingNavigatorMovePreviousItem.Text = "Previous";
            this.bindingNavigatorMovePreviousItem.ToolTipText = "Move previous";
            this.bindingNavigatorMovePreviousItem.Click += new System.EventHandler(this.bindingNavigatorMovePreviousItem_Click);
            // 
            // bindingNavigatorSeparator
            // 
            this.bindingNavigatorSeparator.Name = "bindingNavigatorSeparator";
            this.bindingNavigatorSeparator.Size = new System.Drawing.Size(6, 25);
            // 
            // bindingNavigatorPositionItem
            // 
            this.bindingNavigatorPositionItem.AccessibleName = "Position";
            this.bindingNavigatorPositionItem.AutoSize = false;
            this.bindingNavigatorPositionItem.Name = "bindingNavigatorPositionItem";
            this.bindingNavigatorPositionItem.Size = new System.Drawing.Size(50, 23);
            // Mono sizes a tool-strip text box by its text, which leaves an empty box no room.
            this.bindingNavigatorPositionItem.TextBox.MinimumSize = new System.Drawing.Size(50, 0);
            this.bindingNavigatorPositionItem.Text = "0";
            this.bindingNavigatorPositionItem.ToolTipText = "Current position";
            // 
            // bindingNavigatorCountItem
            // 
            this.bindingNavigatorCountItem.Name = "bindingNavigatorCountItem";
            this.bindingNavigatorCountItem.Size = new System.Drawing.Size(35, 22);
            this.bindingNavigatorCountItem.Text = "of 0";
            this.bindingNavigatorCountItem.ToolTipText = "Total number of records";
            // 
            // bindingNavigatorSeparator1
            // 
            this.bindingNavigatorSeparator1.Name = "bindingNavigatorSeparator1";
            this.bindingNavigatorSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // bindingNavigatorMoveNextItem
            // 
            this.bindingNavigatorMoveNextItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.bindingNavigatorMoveNextItem.Name = "bindingNavigatorMoveNextItem";
            this.bindingNavigatorMoveNextItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorMoveNextItem.Size = new System.Drawing.Size(35, 22);
            this.bindingNavigatorMoveNextItem.Text = "Next";
            this.bindingNavigatorMoveNextItem.ToolTipText = "Move next";
            this.bindingNavigatorMoveNextItem.Click += new System.EventHandler(this.bindingNavigatorMoveNextItem_Click);
            // 
            // bindingNavigatorMoveLastItem
            // 
            this.bindingNavigatorMoveLastItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.bindingNavigatorMoveLastItem.Name = "bindingNavigatorMoveLastItem";
            this.bindingNavigatorMoveLastItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorMoveLastItem.Size = new System.Drawing.Size(32, 22);
            this.bindingNavigatorMoveLastItem.Text = "Last";
            this.bindingNavigatorMoveLastItem.ToolTipText = "Move last";
            this.bindingNavigatorMoveLastItem.Click += new System.EventHandler(this.bindingNavigatorMoveLastItem_Click);
            // 
            // bindingNavigatorSeparator2
            // 
            this.bindingNavigatorSeparator2.Name = "bindingNavigatorSeparator2";
            this.bindingNavigatorSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // bindingNavigatorAddNewItem
            // 
            this.bindingNavigatorAddNewItem.Image = global::CardProduction.Properties.Resources.Add_16;
            this.bindingNavigatorAddNewItem.Name = "bindingNavigatorAddNewItem";
            this.bindingNavigatorAddNewItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorAddNewItem.Size = new System.Drawing.Size(71, 22);
            this.bindingNavigatorAddNewItem.Text = "Add New";
            this.bindingNavigatorAddNewItem.ToolTipText = "Add new record (F2)";
            this.bindingNavigatorAddNewItem.Click += new System.EventHandler(this.addNewRowToolStripMenuItem_Click);
            // 
            // bindingNavigatorDeleteItem
            // 
            this.bindingNavigatorDeleteItem.Image = global::CardProduction.Properties.Resources.DeleteHS;
            this.bindingNavigatorDeleteItem.Name = "bindingNavigatorDeleteItem";
            this.bindingNavigatorDeleteItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorDeleteItem.Size = new System.Drawing.Size(60, 22);
            this.bindingNavigatorDeleteItem.Text = "Delete";
            this.bindingNavigatorDeleteItem.ToolTipText = "Delete selected records";
            this.bindingNavigatorDeleteItem.Click += new System.EventHandler(this.bindingNavigatorDeleteItem_Click);
            // 
            // toolStripButtonCommit
            // 
            this.toolStripButtonCommit.Image = global::CardProduction.Properties.Resources.SaveAllHS;
            this.toolStripButtonCommit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCommit.Name = "toolStripButtonCommit";
            this.toolStripButtonCommit.Size = new System.Drawing.Size(67, 22);
            this.toolStripButtonCommit.Text = "Commit";
            this.toolStripButtonCommit.ToolTipText = "Commit changes (F3)";
            this.toolStripButtonCommit.Click += new System.EventHandler(this.commitDataToolStripMenuItem_Click);
            // 
            // toolStripButtonUndo
            // 
            this.toolStripButtonUndo.Image = global::CardProduction.Properties.Resources.Edit_UndoHS;
            this.toolStripButtonUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonUndo.Name = "toolStripButtonUndo";
            this.toolStripButtonUndo.Size = new System.Drawing.Size(56, 22);
            this.toolStripButtonUndo.Text = "Undo";
            this.toolStripButtonUndo.ToolTipText = "Undo changes";
            this.toolStripButtonUndo.Click += new System.EventHandler(this.toolStripButtonUndo_Click);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            this.toolStripSeparator13.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonRefresh
            // 
            this.toolStripButtonRefresh.Image = global::CardProduction.Properties.Resources.Refresh;
            this.toolStripButtonRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonRefresh.Name = "toolStripButtonRefresh";
            this.toolStripButtonRefresh.Size = new System.Drawing.Size(66, 22);
            this.toolStripButtonRefresh.Text = "Refresh";
            this.toolStripButtonRefresh.ToolTipText = "Refresh data";
            this.toolStripButtonRefresh.Click += new System.EventHandler(this.toolStripButtonRefresh_Click);
            // 
            // toolStripButtonCancelSorting
            // 
            this.toolStripButtonCancelSorting.Image = global::CardProduction.Properties.Resources.cancel_sort;
            this.toolStripButtonCancelSorting.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCancelSorting.Name = "toolStripButtonCancelSorting";
            this.toolStripButtonCancelSorting.Size = new System.Drawing.Size(101, 22);
            this.toolStripButtonCancelSorting.Text = "Cancel Sorting";
            this.toolStripButtonCancelSorting.Click += new System.EventHandler(this.toolStripButtonCancelSorting_Click);
            // 
            // toolStripDropDownButtonSelectRecords
            // 
            this.toolStripDropDownButtonSelectRecords.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemSelectNumberOfRecords,
            this.toolStripMenuItemSelectAllTillLast});
            this.toolStripDropDownButtonSelectRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonSelectRecords.Name = "toolStripDropDownButtonSelectRecords";
            this.toolStripDropDownButtonSelectRecords.Size = new System.Drawing.Size(97, 22);
            this.toolStripDropDownButtonSelectRecords.Text = "Select Records";
            // 
            // toolStripMenuItemSelectNumberOfRecords
            // 
            this.toolStripMenuItemSelectNumberOfRecords.Name = "toolStripMenuItemSelectNumberOfRecords";
            this.toolStripMenuItemSelectNumberOfRecords.Size = new System.Drawing.Size(220, 22);
            this.toolStripMenuItemSelectNumberOfRecords.Text = "Select &Number of Records...";
            this.toolStripMenuItemSelectNumberOfRecords.Click += new System.EventHandler(this.toolStripMenuItemSelectNumberOfRecords_Click);
            // 
            // toolStripMenuItemSelectAllTillLast
            // 
            this.toolStripMenuItemSelectAllTillLast.Name = "toolStripMenuItemSelectAllTillLast";
            this.toolStripMenuItemSelectAllTillLast.Size = new System.Drawing.Size(220, 22);
            this.toolStripMenuItemSelectAllTillLast.Text = "Select All Till &Last";
            this.toolStripMenuItemSelectAllTillLast.Click += new System.EventHandler(this.toolStripMenuItemSelectAllTillLast_Click);
            // 
            // toolStripSelectedItems
            // 
            this.toolStripSelectedItems.Name = "toolStripSelectedItems";
            this.toolStripSelectedItems.Size = new System.Drawing.Size(105, 22);
            this.toolStripSelectedItems.Text = "0 Selected Records";
            // 
            // toolStripComboBoxPagingMode
            // 
            // Its items are added in Init.
            this.toolStripComboBoxPagingMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxPagingMode.Name = "toolStripComboBoxPagingMode";
            this.toolStripComboBoxPagingMode.Size = new System.Drawing.Size(121, 25);
            this.toolStripComboBoxPagingMode.ToolTipText = "Paging Mode";
            this.toolStripComboBoxPagingMode.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBoxPagingMode_SelectedIndexChanged);
            // 
            // toolStripLabelPageSize
            // 
            this.toolStripLabelPageSize.Name = "toolStripLabelPageSize";
            this.toolStripLabelPageSize.Size = new System.Drawing.Size(57, 22);
            this.toolStripLabelPageSize.Text = "Page Size:";
            // 
            // toolStripComboBoxPageSize
            // 
            this.toolStripComboBoxPageSize.Items.AddRange(new object[] {
            "10",
            "20",
            "50",
            "100",
            "200",
            "500"});
            this.toolStripComboBoxPageSize.Name = "toolStripComboBoxPageSize";
            this.toolStripComboBoxPageSize.Size = new System.Drawing.Size(75, 25);
            this.toolStripComboBoxPageSize.ToolTipText = "Records per page";
            this.toolStripComboBoxPageSize.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBoxPageSize_SelectedIndexChanged);
            this.toolStripComboBoxPageSize.KeyDown += new System.Windows.Forms.KeyEventHandler(this.toolStripComboBoxPageSize_KeyDown);
            // 
            // toolStripImages
            // 
            this.toolStripImages.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripImages.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonLoadImage,
            this.toolStripButtonImagePropertie,
            this.toolStripDropDownButtonTwain,
            this.toolStripButtonWebCam,
            this.toolStripCanonCamera,
            this.toolStripSeparator9,
            this.toolStripExportImages});
            this.toolStripImages.Location = new System.Drawing.Point(888, 55);
            this.toolStripImages.Name = "toolStripImages";
            this.toolStripImages.Size = new System.Drawing.Size(560, 25);
            this.toolStripImages.TabIndex = 2;
            this.toolStripImages.Text = "Images";
            // 
            // toolStripButtonLoadImage
            // 
            // F7 is handled by ShortcutsManager; only its text is shown here.
            this.toolStripButtonLoadImage.Image = global::CardProduction.Properties.Resources.man;
            this.toolStripButtonLoadImage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonLoadImage.Name = "toolStripButtonLoadImage";
            this.toolStripButtonLoadImage.Size = new System.Drawing.Size(88, 22);
            this.toolStripButtonLoadImage.Text = "Load Image";
            this.toolStripButtonLoadImage.ToolTipText = "Load Image (F7)";
            this.toolStripButtonLoadImage.Click += new System.EventHandler(this.toolStripButtonLoadImage_Click);
            // 
            // toolStripButtonImagePropertie
            // 
            this.toolStripButtonImagePropertie.Image = global::CardProduction.Properties.Resources.PropertiesHS;
            this.toolStripButtonImagePropertie.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonImagePropertie.Name = "toolStripButtonImagePropertie";
            this.toolStripButtonImagePropertie.Size = new System.Drawing.Size(114, 22);
            this.toolStripButtonImagePropertie.Text = "Image Properties";
            this.toolStripButtonImagePropertie.Click += new System.EventHandler(this.toolStripButtonImagePropertie_Click);
            // 
            // toolStripDropDownButtonTwain
            // 
            this.toolStripDropDownButtonTwain.DoubleClickEnabled = true;
            this.toolStripDropDownButtonTwain.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemTwainRun,
            this.toolStripMenuItemTwainFastRun});
            this.toolStripDropDownButtonTwain.Image = global::CardProduction.Properties.Resources.twain;
            this.toolStripDropDownButtonTwain.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonTwain.Name = "toolStripDropDownButtonTwain";
            this.toolStripDropDownButtonTwain.Size = new System.Drawing.Size(69, 22);
            this.toolStripDropDownButtonTwain.Text = "TWAIN";
            this.toolStripDropDownButtonTwain.DoubleClick += new System.EventHandler(this.toolStripDropDownButtonTwain_DoubleClick);
            // 
            // toolStripMenuItemTwainRun
            // 
            this.toolStripMenuItemTwainRun.Image = global::CardProduction.Properties.Resources.Camera_16;
            this.toolStripMenuItemTwainRun.Name = "toolStripMenuItemTwainRun";
            this.toolStripMenuItemTwainRun.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItemTwainRun.Text = "&Run TWAIN";
            this.toolStripMenuItemTwainRun.Click += new System.EventHandler(this.toolStripMenuItemTwainRun_Click);
            // 
            // toolStripMenuItemTwainFastRun
            // 
            // F6 is handled by ShortcutsManager (fast TWAIN, or the webcam when the project says
            // so); only its text is shown here.
            this.toolStripMenuItemTwainFastRun.Name = "toolStripMenuItemTwainFastRun";
            this.toolStripMenuItemTwainFastRun.ShortcutKeyDisplayString = "F6";
            this.toolStripMenuItemTwainFastRun.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItemTwainFastRun.Text = "&Fast Run TWAIN";
            this.toolStripMenuItemTwainFastRun.Click += new System.EventHandler(this.toolStripMenuItemTwainFastRun_Click);
            // 
            // toolStripButtonWebCam
            // 
            this.toolStripButtonWebCam.Image = global::CardProduction.Properties.Resources.icon_camera;
            this.toolStripButtonWebCam.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonWebCam.Name = "toolStripButtonWebCam";
            this.toolStripButtonWebCam.Size = new System.Drawing.Size(75, 22);
            this.toolStripButtonWebCam.Text = "Web Cam";
            this.toolStripButtonWebCam.Click += new System.EventHandler(this.useWebCamToolStripMenuItem_Click);
            // 
            // toolStripCanonCamera
            // 
            this.toolStripCanonCamera.Image = global::CardProduction.Properties.Resources.camera;
            this.toolStripCanonCamera.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripCanonCamera.Name = "toolStripCanonCamera";
            this.toolStripCanonCamera.Size = new System.Drawing.Size(102, 22);
            this.toolStripCanonCamera.Text = "Canon Camera";
            this.toolStripCanonCamera.Click += new System.EventHandler(this.toolStripCanonCamera_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripExportImages
            // 
            this.toolStripExportImages.Image = global::CardProduction.Properties.Resources.Export_321;
            this.toolStripExportImages.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripExportImages.Name = "toolStripExportImages";
            this.toolStripExportImages.Size = new System.Drawing.Size(99, 22);
            this.toolStripExportImages.Text = "Export Images";
            this.toolStripExportImages.Click += new System.EventHandler(this.toolStripExportImages_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelLoading,
            this.progressBarLoading});
            this.statusStrip.Location = new System.Drawing.Point(0, 678);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(1000, 22);
            this.statusStrip.TabIndex = 2;
            this.statusStrip.Text = "statusStrip";
            // 
            // labelLoading
            // 
            this.labelLoading.Name = "labelLoading";
            this.labelLoading.Size = new System.Drawing.Size(59, 17);
            this.labelLoading.Text = "Loading...";
            this.labelLoading.Visible = false;
            // 
            // progressBarLoading
            // 
            this.progressBarLoading.Name = "progressBarLoading";
            this.progressBarLoading.Size = new System.Drawing.Size(100, 16);
            this.progressBarLoading.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBarLoading.Visible = false;
            // 
            // openProjectFileDialog
            // 
            // Its Filter and InitialDirectory are set by OpenProject.
            this.openProjectFileDialog.Title = "Open Project";
            // 
            // openMultiDesignDialog
            // 
            this.openMultiDesignDialog.Filter = "Multi Design Project (*.mds)|*.mds";
            this.openMultiDesignDialog.Title = "Open Multi Design Project";
            // 
            // saveExcelFileDialog
            // 
            this.saveExcelFileDialog.DefaultExt = "xls";
            this.saveExcelFileDialog.Filter = "Excel 2003 (*.xls)|*.xls";
            // 
            // pd
            // 
            this.pd.BeginPrint += new System.Drawing.Printing.PrintEventHandler(this.printDocument1_BeginPrint);
            this.pd.EndPrint += new System.Drawing.Printing.PrintEventHandler(this.printDocument1_EndPrint);
            // 
            // printDialog1
            // 
            this.printDialog1.Document = this.pd;
            this.printDialog1.UseEXDialog = true;
            // 
            // psd
            // 
            this.psd.Document = this.pd;
            // 
            // dataGridFilterExtender1
            // 
            // Its DataGridView is set in Init.
            this.dataGridFilterExtender1.FiltersChanged += new System.EventHandler(this.dataGridFilterExtender1_FiltersChanged);
            this.dataGridFilterExtender1.FiltersCleared += new System.EventHandler(this.dataGridFilterExtender1_FiltersCleared);
            // 
            // notifyIcon
            // 
            // Shown only in print-server mode (Init).
            this.notifyIcon.ContextMenuStrip = this.notifyIconContextMenuStrip;
            this.notifyIcon.Icon = System.Drawing.SystemIcons.Application;
            this.notifyIcon.Text = "Card Production";
            this.notifyIcon.Visible = false;
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            // 
            // notifyIconContextMenuStrip
            // 
            this.notifyIconContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem1});
            this.notifyIconContextMenuStrip.Name = "notifyIconContextMenuStrip";
            this.notifyIconContextMenuStrip.Size = new System.Drawing.Size(93, 26);
            // 
            // exitToolStripMenuItem1
            // 
            this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
            this.exitToolStripMenuItem1.Size = new System.Drawing.Size(92, 22);
            this.exitToolStripMenuItem1.Text = "E&xit";
            this.exitToolStripMenuItem1.Click += new System.EventHandler(this.exitToolStripMenuItem1_Click);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 700);
            this.Controls.Add(this.toolStripContainer1);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStripMain);
            this.MainMenuStrip = this.menuStripMain;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Card Production";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_Closing);
            this.menuStripMain.ResumeLayout(false);
            this.menuStripMain.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.pnlMain.ResumeLayout(false);
            this.splitContainerMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).EndInit();
            this.splitContainerMain.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.toolStripFile.ResumeLayout(false);
            this.toolStripFile.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bindingNavigator)).EndInit();
            this.bindingNavigator.ResumeLayout(false);
            this.bindingNavigator.PerformLayout();
            this.toolStripImages.ResumeLayout(false);
            this.toolStripImages.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).EndInit();
            this.notifyIconContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
