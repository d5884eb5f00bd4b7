/*
 * Handles the main form's menu and toolbar commands and keeps the preview and print-status windows
 * in step with the grid and the project settings. Preview content flows from the grid's current
 * row through BuildPreviewData into previewWindow.Set. LoadPreviewDialogSettings then reapplies
 * the persisted window state from CurrentProjectSettings, and the save handlers write that state
 * back when the windows change. Flags such as duringLoadPreviewDialogSettings,
 * duringApplyPrintStatusWindowSettings, duringClearFilters, duringDataBinding, duringUIUpdating
 * and the ignoreUpdatePreview counter keep event handlers quiet while state is set by code. This
 * stops restored values from being echoed back and stops reloads from triggering further reloads.
 * Most command handlers log an exception and show it in an error box instead of letting it escape
 * the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BL;
using CardPrinter;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using Common;
using UI.Common;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using Plugins.Common;
using Plugins;

namespace CardProduction
{
    public sealed partial class FormMain : Form, IProductionProject, IPluginHost, IPrintReport, UI.Common.ICardProductionApp
    {
        /// <summary>
        /// Menu entry for CommitChanges. Unlike most handlers here it has no try/catch, so an
        /// exception from CommitChanges leaves this handler unhandled.
        /// </summary>
        private void commitDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CommitChanges();
        }

        /// <summary>
        /// The order matters. EndEdit moves the editing control's value into the grid cell,
        /// EndCurrentEdit then pushes the row into the bound data row, and only after both does
        /// UpdateDataSource see the edit.
        /// </summary>
        private void CommitEdit()
        {
            // Required in .NET 2.0 to commit editing of boolean columns (in SQL)
            dataGridView.EndEdit(DataGridViewDataErrorContexts.Commit);

            // Required in .NET 2.0 in oredr to commit any other data row
            GridCurrencyManager.EndCurrentEdit();

            UpdateDataSource();
        }

        /// <summary>
        /// Resolved through BindingContext with the grid's own DataSource and DataMember, so it is
        /// the same manager the grid uses. It is looked up on each access, so it follows the grid
        /// when it is rebound.
        /// </summary>
        private CurrencyManager GridCurrencyManager
        {
            get
            {
                return (CurrencyManager)dataGridView.BindingContext[dataGridView.DataSource, dataGridView.DataMember];
            }
        }

        /// <summary>
        /// The menu item and the toolbar button below run the same SaveSettings call with the same
        /// log-and-show error handling.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                SaveSettings();
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        private void saveToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                SaveSettings();
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        private void previewButton_Click(object sender, EventArgs e)
        {
            TogglePreviewWindow();
        }
        
        /// <summary>
        /// Keys are compared case-insensitively, so a lookup of "NAME" finds the value stored under
        /// column "Name". Every grid column gets an entry, which keeps the key set the same whether
        /// or not a row is given.
        /// </summary>
        private Dictionary<string, object> BuildPreviewData(DataGridViewRow row)
        {
            Dictionary<string, object> previewData = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

            if (row != null)
            {
                foreach (DataGridViewColumn c in dataGridView.Columns)
                {
                    // A database null is passed through as DBNull rather than formatted, so the
                    // preview can tell a missing value from an empty string.
                    if (row.Cells[c.Name].Value == System.DBNull.Value)
                    {
                        previewData[c.Name] = System.DBNull.Value;
                        continue;
                    }

                    object formattedValue = System.DBNull.Value;
                    // Columns listed in currentRowBadImageColumns get DBNull instead of their
                    // data, so the preview gets no value for that image column.
                    if (!currentRowBadImageColumns.Contains(c.Name)) // Ignore data of bad image in row 
                    {
                        // FormattedValue gives the value as the grid displays it, after column
                        // formatting, not the raw stored value.
                        formattedValue = row.Cells[c.Name].FormattedValue;
                    }

                    previewData[c.Name] = formattedValue;
                }
            }
            else
            {
                // With no row, for example no current row in the grid, every field is DBNull, so
                // the preview shows the design with no bound data.
                foreach (DataGridViewColumn c in dataGridView.Columns)
                {
                    previewData[c.Name] = System.DBNull.Value;
                }
            }
            return previewData;
        }

        /// <summary>
        /// Returning when the window is already visible avoids a second data load. Show(this) makes
        /// the main form the owner of the modeless window. Activate hands focus back to the main
        /// form so keyboard input stays in the grid.
        /// </summary>
        private void ShowPreviewWindow()
        {
            if (previewWindow.Visible)
                return;
            previewWindow.Show(this); // Modeless
            // UpdatePreviewWindow reapplies the stored PreviewWindowIsVisible, so the window stays
            // open only if that setting has been saved as true by then, for example by
            // SavePreviewDialogSettings.
            UpdatePreviewWindow(dataGridView.CurrentRow);
            Activate();
        }

        private void TogglePreviewWindow()
        {
            try
            {
                if (previewWindow.Visible)
                {
                    previewWindow.Hide();
                }
                else
                {
                    ShowPreviewWindow();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }

        }
        
        /// <summary>
        /// Only the location is written here, and nothing is written while
        /// LoadPreviewDialogSettings is applying values. Otherwise a half-restored window state
        /// would be saved over the stored one.
        /// </summary>
        private void previewDialog_LocationChanged(object sender, EventArgs e)
        {
            if (duringLoadPreviewDialogSettings)
                return;
            CurrentProjectSettings.PreviewWindowLocation.Set(previewWindow.Location);
        }

        /// <summary>
        /// Writes back the full preview state on any change, except while LoadPreviewDialogSettings
        /// is applying it.
        /// </summary>
        private void previewDialog_Changed(object sender, EventArgs e)
        {
            if (duringLoadPreviewDialogSettings)
                return;
            SavePreviewDialogSettings();
        }

        /// <summary>
        /// Closing the preview also saves its state, unless it happens while settings are being
        /// loaded.
        /// </summary>
        private void previewDialog_Closed(object sender, EventArgs e)
        {
            if (duringLoadPreviewDialogSettings)
                return;
            SavePreviewDialogSettings();
        }

        /// <summary>
        /// Saves on each show or hide, so the stored PreviewWindowIsVisible follows the window.
        /// </summary>
        private void previewDialog_VisibleChanged(object sender, EventArgs e)
        {
            if (duringLoadPreviewDialogSettings)
                return;
            SavePreviewDialogSettings();
        }

        /// <summary>
        /// Does nothing while ApplyPrintStatusWindowSettings is running, or when no project
        /// settings exist, for example before a project is loaded.
        /// </summary>
        private void SavePrintStatusSettings()
        {
            if (duringApplyPrintStatusWindowSettings)
                return;

            if (CurrentProjectSettings == null)
                return;
            BLM.ProjectSettings projectSettings = CurrentProjectSettings;
            projectSettings.PrintStatusWindowIsVisible.Set(printStatusWindow.Visible);
            projectSettings.PrintStatusWindowLocation.Set(printStatusWindow.Location);
        }

        /// <summary>
        /// The flag is set for the whole apply. Setting Visible can raise the VisibleChanged
        /// handler, which would otherwise save the new visibility with the old location before the
        /// location line runs. The finally block clears the flag on the early return and on
        /// exceptions too.
        /// </summary>
        private void ApplyPrintStatusWindowSettings()
        {
            duringApplyPrintStatusWindowSettings = true;
            try
            {
                if (CurrentProjectSettings == null)
                    return;
                printStatusWindow.Visible = CurrentProjectSettings.PrintStatusWindowIsVisible.Get();
                printStatusWindow.Location = CurrentProjectSettings.PrintStatusWindowLocation.Get();
            }
            finally
            {
                duringApplyPrintStatusWindowSettings = false;
            }
        }

        private void printStatusForm_VisibleChanged(object sender, EventArgs e)
        {
            SavePrintStatusSettings();
        }

        private void printStatusWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            SavePrintStatusSettings();
        }

        /// <summary>
        /// Mode and Orientation are stored as enum names and read back with Enum.Parse in
        /// LoadPreviewDialogSettings. Renaming an enum member makes a stored name fail to parse on
        /// load. Like the load, this needs CurrentProjectSettings, but here null simply skips the
        /// save.
        /// </summary>
        private void SavePreviewDialogSettings()
        {
            if (CurrentProjectSettings == null)
                return;
            BLM.ProjectSettings projectSettings = CurrentProjectSettings;
            projectSettings.PreviewWindowIsVisible.Set(previewWindow.Visible);
            projectSettings.PreviewWindowLocation.Set(previewWindow.Location);
            projectSettings.PreviewWindowMode.Set(previewWindow.Mode.ToString());
            projectSettings.PreviewWindowZoom.Set(previewWindow.Zoom);
            projectSettings.PreviewWindowOrientation.Set(previewWindow.Orientation.ToString());
            projectSettings.PreviewWindowMagneticStripeIsVisible.Set(previewWindow.IsMagneticStripeVisible);
        }

        /// <summary>
        /// Skipped while ignoreUpdatePreview is above zero. CurrentProjectSettings is used without
        /// a null check, so callers must have project settings available.
        /// </summary>
        private void LoadPreviewDialogSettings()
        {
            if (ignoreUpdatePreview > 0)
            {
                return;
            }
            duringLoadPreviewDialogSettings = true;
            try
            {
                // DisableUpdateUI is paired with EnableUpdateUI in the finally block, so the
                // window is re-enabled even if a stored value fails to parse.
                previewWindow.DisableUpdateUI();
                BLM.ProjectSettings projectSettings = CurrentProjectSettings;
                previewWindow.Visible = projectSettings.PreviewWindowIsVisible.Get();
                previewWindow.Location = projectSettings.PreviewWindowLocation.Get();
                // Enum.Parse throws ArgumentException if the stored text is not a member name. The
                // exception leaves this method after the finally block has run.
                previewWindow.Orientation = (Orientation)Enum.Parse(typeof(Orientation), projectSettings.PreviewWindowOrientation.Get());
                previewWindow.Mode = (CardPrinter.Preview.PreviewPanelMode)Enum.Parse(typeof(CardPrinter.Preview.PreviewPanelMode), projectSettings.PreviewWindowMode.Get());

                double previewWindowZoom = projectSettings.PreviewWindowZoom.Get();
                // Stored zoom outside the range above 0.01 up to 1 falls back to 1. For example,
                // 0.005 becomes 1, 1.5 becomes 1, and 0.5 is kept.
                if (previewWindowZoom == 0 || previewWindowZoom <= 0.01 || previewWindowZoom > 1)
                {
                    previewWindowZoom = 1;
                }

                // Card might be with such an extreme ratio that zoom of 100% active it spacial panel providing empty space
                previewWindowZoom = Math.Min(5, previewWindowZoom);

                previewWindow.Zoom = previewWindowZoom;
                previewWindow.SetMagneticStripeVisibility(projectSettings.PreviewWindowMagneticStripeIsVisible.Get());
            }
            finally
            {
                duringLoadPreviewDialogSettings = false;
                previewWindow.EnableUpdateUI(false);
            }
        }

        /// <summary>
        /// Public entry point for refreshing the preview from a grid row. It does nothing while
        /// ignoreUpdatePreview is positive or in sdkMode.
        /// </summary>
        public void UpdatePreviewWindow(DataGridViewRow row)
        {
            if (ignoreUpdatePreview > 0)
            {
                return;
            }
            if (sdkMode)
            {
                return;
            }

            try
            {
                previewWindow.DisableUpdateUI();
                // Build a row filled DataRow from the selected Row - used as bind/preview data. 
                // It was validated that no binded data is inside an image control
                if (CurrentRuntimeProjectSettings == null)
                {
                    // Without runtime project settings the preview is cleared with nulls, and the
                    // stored window settings are not reapplied.
                    previewWindow.Set(null, null, null);
                }
                else
                {
                    // Passes the front and back design panels and the row's field values.
                    // LoadPreviewDialogSettings then restores visibility, location, orientation,
                    // mode, zoom and magnetic stripe from the project settings.
                    previewWindow.Set(currentWorkPanel, currentBackPanel, BuildPreviewData(row));

                    LoadPreviewDialogSettings();
                }
            }
            finally
            {
                // Runs in the finally block so updates are re-enabled even when Set throws. The
                // cloud project's image directory is passed only when a cloud project is open, and
                // null otherwise.
                previewWindow.EnableUpdateUI(cloudProject != null, cloudProject != null ? cloudProject.ImagesDirPath : null);
            }
        }

        #region Layout

        /// <summary>
        /// Shows only Panel1 of the split container. The un-collapse is done before the collapse,
        /// so the two panels are never both collapsed in between.
        /// </summary>
        private void justFormToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                splitContainerMain.Panel1Collapsed = false;
                splitContainerMain.Panel2Collapsed = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }
       
        /// <summary>
        /// Mirror of the previous handler: Panel1 is collapsed and Panel2 is shown.
        /// </summary>
        private void justGridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                splitContainerMain.Panel1Collapsed = true;
                splitContainerMain.Panel2Collapsed = false;
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        /// <summary>
        /// Shows both panels of the split container.
        /// </summary>
        private void gridFormToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                splitContainerMain.Panel1Collapsed = false;
                splitContainerMain.Panel2Collapsed = false;
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        private void rightToLeftToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                ChangeUIRight2Left(RightToLeft.Yes);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        private void leftToRightToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                ChangeUIRight2Left(RightToLeft.No);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }


        /// <summary>
        /// Records the choice in isRightToLeftSetting and applies it only to formPanel and the
        /// grid, not to the whole form. FixGridColumnsAlignment then realigns the grid columns for
        /// the new direction.
        /// </summary>
        private void ChangeUIRight2Left(RightToLeft r2l)
        {
            isRightToLeftSetting = r2l == RightToLeft.Yes;
            formPanel.RightToLeft = r2l;
            dataGridView.RightToLeft = r2l;
            FixGridColumnsAlignment();
        }

        

        #endregion Layout menu

        #region reset all

        /// <summary>
        /// Uses the first auto-increment column of primaryKey as the identity column. If no key
        /// column is auto-increment, the empty string is passed as the column name.
        /// </summary>
        private void resetAutonumber_Click(object sender, EventArgs e)
        {
            try
            {

                string idColStr = String.Empty;
                foreach (DataColumn col in primaryKey)
                {
                    if (col.AutoIncrement)
                    {
                        idColStr = col.ColumnName;
                        break;
                    }

                }

                Common.DB.DbUtils.ResetIdentity(projConnSettings.ProviderName, projConnSettings.ConnectionString, dtRecords.TableName, idColStr);
                // The project is reloaded after the database reset so the grid shows data read
                // again from the database.
                LoadSingleProject(currentProjectPath, false, null, false);

            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);

            }
        }

        /// <summary>
        /// Marks the table's auto-increment key column with seed 1, so values generated locally for
        /// new rows start from 1. The column is looked up by name in dtRecords. Nothing happens
        /// when dtRecords is null or no key column is auto-increment.
        /// </summary>
        private void SetAutoIncrementColumnDefaults()
        {
            if (dtRecords != null)
            {
                string idColStr = string.Empty;
                foreach (DataColumn col in primaryKey)
                {
                    if (col.AutoIncrement)
                    {
                        idColStr = col.ColumnName;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(idColStr))
                {
                    dtRecords.Columns[idColStr].AutoIncrement = true;
                    dtRecords.Columns[idColStr].AutoIncrementSeed = 1;
                }

            }

        }


        /// <summary>
        /// Sets each column's DisplayIndex to its position in the Columns collection, which undoes
        /// any reordering done by dragging.
        /// </summary>
        private void resetColumnOrdersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < dataGridView.Columns.Count; i++)
                {
                    dataGridView.Columns[i].DisplayIndex = i;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        /// <summary>
        /// Every column gets the fixed width of 100 pixels, whatever its content.
        /// </summary>
        private void resetColumnWidthsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < dataGridView.Columns.Count; i++)
                {
                    dataGridView.Columns[i].Width = 100;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        /// <summary>
        /// Opens the TWAIN device selection dialog, with this form as the owner.
        /// </summary>
        private void selectTwainSourceMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                TwainGui.TwainMethods.SelectDevice(this);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }
        #endregion

        #region help

        private void projectInformationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Each field falls back to a bracketed placeholder. The name and path need the
                // project file to exist, the database name comes from the connection string, and
                // the image directory comes from the first image data source filter.
                using (ProjectInformationDialog pid = new ProjectInformationDialog())
                {
                    pid.ProjectName = File.Exists(currentProjectPath) ? Path.GetFileNameWithoutExtension(currentProjectPath) : "<Not named>";
                    pid.ProjectPath = File.Exists(currentProjectPath) ? Path.GetDirectoryName(currentProjectPath) : "<Does not exist>";
                    pid.ImageDirPath = GetImageDirectory() ?? "<Not set>";

                    pid.DatabasePath = (projConnSettings == null || StringUtils.IsNullOrWhitespace(projConnSettings.ConnectionString)) ? "<Not set>" : Common.DB.ConnectionStringUtils.GetDatabaseName(projConnSettings.ConnectionString);
                    pid.UsedTables = GetUsedTables();
                    // GetUsedTables returns an empty string when no query strings are configured,
                    // which is shown as "<Not set>".
                    pid.UsedTables = string.IsNullOrEmpty(pid.UsedTables) ? "<Not set>" : pid.UsedTables;

                    pid.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        /// <summary>
        /// Joins the keys of projConnSettings.QueryStrings with commas. For example, keys "Cards"
        /// and "Staff" give "Cards,Staff". Duplicate keys are added once, compared
        /// case-sensitively. With no settings or no keys the result is the empty string.
        /// </summary>
        private string GetUsedTables()
        {
            List<string> tables = new List<string>();
            if (projConnSettings != null && projConnSettings.QueryStrings.Count > 0)
            {
                foreach (string tableName in projConnSettings.QueryStrings.AllKeys)
                {
                    if (!tables.Contains(tableName))
                        tables.Add(tableName);
                }
            }
            return string.Join(",", tables.ToArray());
        }


        /// <summary>
        /// Returns the DS_INIT_PATH of the first image data source filter, or null when the image
        /// properties table is empty or no filter is found.
        /// </summary>
        private string GetImageDirectory()
        {
            string imageDir = null;
            DataSourceProperties.TBL_ImagePropertiesRow firstImageFilter = GetFirstImageDataSourceFilter();
            
            if (CurrentDataSourceProperties.TBL_ImageProperties.Count > 0 && firstImageFilter != null)
            {
                
                imageDir = firstImageFilter.DS_INIT_PATH;                
            }
            return imageDir;
        }


        /// <summary>
        /// The toolbar button and the menu item below both call ExportData(true) with the same
        /// error handling.
        /// </summary>
        private void quickExportButton_Click(object sender, EventArgs e)
        {
            try
            {
                ExportData(true);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        private void quickExportDataMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                ExportData(true);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }


        #endregion

        private void dataGridFilterExtender1_FiltersChanged(object sender, EventArgs e)
        {
            OnFiltersChanged();
        }

        /// <summary>
        /// Reloading is skipped while filters are being cleared or data is being bound, since those
        /// operations raise filter events themselves. The third LoadDataSource argument is the
        /// paging mode, as ChangePagingMode shows, and null passes none.
        /// </summary>
        private void OnFiltersChanged()
        {
            if (duringClearFilters)
                return;
            if (duringDataBinding)
                return;
            LoadDataSource(false, true, null, true);
        }

        /// <summary>
        /// With paging enabled, clearing filters only empties the local rows and does not reload.
        /// Otherwise it reloads like any other filter change.
        /// </summary>
        private void dataGridFilterExtender1_FiltersCleared(object sender, EventArgs e)
        {
            if (pagingMode == PagingMode.Enable)
            {
                dtRecords.Rows.Clear();
            }
            else
            {
                OnFiltersChanged();
            }
        }

        /// <summary>
        /// The reload command is ignored in print server mode.
        /// </summary>
        private void reloadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (Program.PrintServerMode)
                return;
            ReloadProject();
        }

        /// <summary>
        /// EnsureNoPendingChanges(true) discards unsaved row edits rather than keeping them, so
        /// this always proceeds. Project and global settings are saved first so the reload reads
        /// the current layout and options. Multi-design projects reopen from multiDesignFile, and
        /// single projects reload with the same cloud project and sdkMode.
        /// </summary>
        private void ReloadProject()
        {
            if (!EnsureNoPendingChanges(true))
            {
                return;
            }
            SaveSettings();
            BLM.GlobalConfiguration.Save();
            if (isMultiDesignProject)
            {
                OpenMultiProject(multiDesignFile);
            }
            else
            {
                LoadSingleProject(currentProjectPath, false, cloudProject, sdkMode);
            }
        }

        /// <summary>
        /// Returns true when there are no changes. With autoRejectChanges it cancels pending
        /// changes and returns true. Otherwise it returns false, telling the caller to stop.
        /// </summary>
        private bool EnsureNoPendingChanges(bool autoRejectChanges)
        {
            if (!hasChanges)
                return true;

            if (autoRejectChanges)
            {
                CancelChanges(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// When compression is off, the same image instance is returned. When it is on, a new
        /// bitmap copy is re-encoded at imageCompression.Quality for the given extension. Callers
        /// therefore cannot assume they received a new object.
        /// </summary>
        private System.Drawing.Image ApplyCompression(System.Drawing.Image image, string extension)
        {
            if (imageCompression.Enabled)
            {
                image = BitmapManipulator.ChangeBitmapQuality(new Bitmap(image), imageCompression.Quality, extension);
            }
            return image;
        }

        /// <summary>
        /// Selects all text only when the given cell is the current one and its editor is a
        /// TextBox. Check box or combo box editors give null from the cast, and nothing happens.
        /// </summary>
        private void SelectCellText(int columnIndex, int rowIndex)
        {
            if (dataGridView.CurrentCell == dataGridView[columnIndex, rowIndex])
            {
                TextBox textBox = dataGridView.EditingControl as TextBox;
                if (textBox != null)
                {
                    textBox.SelectAll();
                }
            }
        }

        private void panel1_EnabledChanged(object sender, EventArgs e)
        {
            // To avoid a grid with scrollbar black in its bg while not visible
            if (panel1.Enabled)
            {
                // When the panel is enabled again, the configured data-cell back color from
                // gridStyle is restored.
                dataGridView.DefaultCellStyle.BackColor = gridStyle.DataCell.BackColor;
            }
            else
            {
                dataGridView.DefaultCellStyle.BackColor = System.Drawing.Color.LightGray;
            }
        }

        /// <summary>
        /// Menu entry for AddNew. This handler has no try/catch of its own.
        /// </summary>
        private void addNewRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddNew();
        }

        private void customizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        /// <summary>
        /// Columns holding byte[] data, such as binary images, are not sortable. The grid column
        /// index is used directly as an index into dtRecords.Columns, so the grid columns must be
        /// in the same order as the table's columns.
        /// </summary>
        private void dataGridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (dtRecords.Columns[e.ColumnIndex].DataType == typeof(byte[]))
            {
                return;
            }

            string selectedColumnName = dtRecords.Columns[e.ColumnIndex].ColumnName;
            SortBy(selectedColumnName);
        }

        /// <summary>
        /// Clicking a new column sorts it ascending and returns to page 1. Clicking the same column
        /// again flips the direction and keeps the page. For example, clicking "Name" twice gives
        /// ascending, then descending. Either way the data is reloaded with the new order.
        /// </summary>
        private void SortBy(string selectedColumnName)
        {
            if (selectedColumnName != orderByColumnName)
            {
                orderByColumnName = selectedColumnName;
                orderByASC = true;
                currentPage = 1;
            }
            else
            {
                orderByASC = !orderByASC;
            }
            LoadDataSource(false, true, null, true);
        }

        /// <summary>
        /// Normalises tableSort. A single column with no direction gets " ASC" appended, and its
        /// name is bracketed, so "Name" becomes "[Name] ASC" and "Name DESC" "[Name] DESC". For a
        /// list of several columns, every direction is rewritten to sortOrder; for example,
        /// "A ASC, B DESC" with sortOrder "ASC" becomes "A ASC, B ASC".
        /// </summary>
        private void FixTableSortString()
        {
            if (!String.IsNullOrEmpty(tableSort))
            {
                if (!tableSort.Contains(","))
                {
                    if (!tableSort.Contains("DESC") && !tableSort.Contains("ASC"))
                    {
                        tableSort = tableSort + " ASC";
                    }
                    if (tableSort[0] != '[')
                    {
                        string realColName = tableSort.Split(' ')[0];
                        tableSort = string.Format("[{0}]{1}", realColName, tableSort.Substring(realColName.Length));
                    }
                }
                else
                {
                    // A sortOrder other than exactly "ASC" or "DESC" leaves a multi-column string
                    // unchanged.
                    switch (sortOrder)
                    {
                        case "ASC":
                            tableSort = tableSort.Replace("DESC", sortOrder);
                            break;
                        case "DESC":
                            tableSort = tableSort.Replace("ASC", sortOrder);
                            break;
                    }
                }
            }
        }

        private void toolStripExportImages_Click(object sender, EventArgs e)
        {
            try
            {
                ExportImages();
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        /// <summary>
        /// Exports images for the lowest-numbered exportable image data source. It reports a
        /// missing project or a missing exportable image to the user. SaveSettings runs only after
        /// DoExport returns, since an exception jumps straight to the catch block.
        /// </summary>
        private void ExportImages()
        {
            try
            {
                if (String.IsNullOrEmpty(projectName))
                {
                    throw new System.ApplicationException("No project opened");
                }
                DataSourceProperties.TBL_ImagePropertiesRow firstExportableImagePropertiesRow = GetFirstExportableImageDataSourceFilter();
                if (firstExportableImagePropertiesRow == null)
                {
                    UIHelpers.ErrorBox(this, "No image with set property 'Ext' exists");
                    return;
                }

                DataImportExport.ImageExport imageExporting = new DataImportExport.ImageExport();

                // The database name is worked out the same way as in the project information
                // dialog, with "<Not set>" when there is no connection string.
                string dbPath = (projConnSettings == null || StringUtils.IsNullOrWhitespace(projConnSettings.ConnectionString)) ? "<Not set>" : Common.DB.ConnectionStringUtils.GetDatabaseName(projConnSettings.ConnectionString);
                imageExporting.DoExport(dataGridView, exportOptions, dbPath, firstExportableImagePropertiesRow, CurrentDataSourceProperties);

                SaveSettings();
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        /// <summary>
        /// Scans the top-level controls of the front and back design panels for ImageControl, and
        /// formPanel for RunTimeImageControl. The type comparison is exact, so subclasses are not
        /// matched. The smallest non-negative DataSourceFilter2 among exportable controls wins. For
        /// example, ids 3 and 1 give 1, which is then looked up as id='1' in TBL_ImageProperties.
        /// int.MaxValue serves as the marker for none found, which returns null, as does an id with
        /// no matching row.
        /// </summary>
        private DataSourceProperties.TBL_ImagePropertiesRow GetFirstExportableImageDataSourceFilter()
        {
            int minDS_FilterID = int.MaxValue;

            foreach (Control control in currentWorkPanel.Controls)
            {
                if (control.GetType() == typeof(DesignerControls.ImageControl))
                {
                    DesignerControls.ImageControl ic = (DesignerControls.ImageControl)control;
                    if (ic.DataSourceFilter2 > -1 && ic.IsExportable)
                    {
                        minDS_FilterID = Math.Min(ic.DataSourceFilter2, minDS_FilterID);
                    }
                }
            }

            foreach (Control control in currentBackPanel.Controls)
            {
                if (control.GetType() == typeof(DesignerControls.ImageControl))
                {
                    DesignerControls.ImageControl ic = (DesignerControls.ImageControl)control;
                    if (ic.DataSourceFilter2 > -1 && ic.IsExportable)
                    {
                        minDS_FilterID = Math.Min(ic.DataSourceFilter2, minDS_FilterID);
                    }
                }
            }

            foreach (Control control in formPanel.Controls)
            {
                if (control.GetType() == typeof(RunTimeControls.RunTimeImageControl))
                {
                    RunTimeControls.RunTimeImageControl ic = (RunTimeControls.RunTimeImageControl)control;
                    if (ic.DataSourceFilter2 > -1 && ic.IsExportable)
                    {
                        minDS_FilterID = Math.Min(ic.DataSourceFilter2, minDS_FilterID);
                    }
                }
            }

            DataSourceProperties.TBL_ImagePropertiesRow firstExportableImagePropertiesRow = null;
            if (minDS_FilterID != int.MaxValue)
            {
                DataRow[] sf = CurrentDataSourceProperties.TBL_ImageProperties.Select(String.Format("id='{0}'", minDS_FilterID));
                if (sf != null && sf.Length > 0)
                {
                    firstExportableImagePropertiesRow = sf[0] as DataSourceProperties.TBL_ImagePropertiesRow;
                }
            }

            return firstExportableImagePropertiesRow;
        }

        /// <summary>
        /// Deleting all records requires admin rights, possibly confirmed by a login prompt, and
        /// then a Yes answer. The prompt shows the current dtRecords row count.
        /// </summary>
        private void allToolStripMenuItem_Click(object sender, EventArgs e)
        {

            try
            {
                if (!CanActAsAdmin())
                {
                    UIHelpers.ErrorBox(this, "You are not authorized to perform this action");
                    return;
                }

                if (UIHelpers.QuestionBox(this, "Are you sure you want to delete " +
                    dtRecords.Rows.Count + " records?", "Delete",
                    MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    DeleteAllRecords();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        private void deleteSelectedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeleteSelectedRows();
        }

        /// <summary>
        /// A user who is not an admin gets a login dialog. Only after it returns OK is the
        /// logged-in user checked again for admin rights. With no logged-in user a fresh
        /// UserDetails stands in, and cancelling the dialog gives false.
        /// </summary>
        private bool CanActAsAdmin()
        {
            var user = BLM.LoginService.Instance.User ?? new BLM.UserDetails();
            bool canAct = user.IsAdmin;

            if (!user.IsAdmin)
            {
                // Ask for password
                using (FormLogin frm = new FormLogin(true, settings.userName))
                {
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        if (BLM.LoginService.Instance.User.IsAdmin)
                        {
                            canAct = true;
                        }
                    }
                }
            }
            return canAct;
        }

        /// <summary>
        /// The wait box is centred on the form. For example, a form 800 wide and a box 200 wide
        /// give x = 300. DoEvents lets it paint before the long loop runs.
        /// </summary>
        private void DeleteAllRecords()
        {
            if (dtRecords != null && dtRecords.Rows != null)
            {
                try
                {
                    using (WaitBox waitBox = new WaitBox())
                    {
                        waitBox.Location = new Point(this.Width / 2 - waitBox.Width / 2, this.Height / 2 - waitBox.Height / 2);
                        waitBox.Show(this);
                        Application.DoEvents();

                        // The CurrentCellChanged and RowsRemoved handlers are detached for the
                        // bulk delete, so they do not run once per row. They are attached again
                        // after the loop.
                        dataGridView.CurrentCellChanged -= dataGridView_CurrentCellChanged;
                        dataGridView.RowsRemoved -= dataGridView_RowsRemoved;
                        
                        // The loop runs backwards because Delete on a newly added row removes it
                        // from Rows at once. A forward index would then skip the following row.
                        for(int i = dtRecords.Rows.Count - 1; i >= 0 ; i--)
                        {
                            dtRecords.Rows[i].Delete();
                        }

                        dataGridView.RowsRemoved += dataGridView_RowsRemoved;
                        dataGridView.CurrentCellChanged += dataGridView_CurrentCellChanged;

                        // UpdateDataSource pushes the deletions to the database, and
                        // UpdateAllViews refreshes the displays afterwards.
                        UpdateDataSource();
                        UpdateAllViews();
                    }
                    UIHelpers.MessageBox(this, "Deleting finished.", "Delete", MessageBoxIcon.Asterisk);
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("Failed to delete all records: {0}", ex);
                    UIHelpers.ErrorBox(this, ex);
                }
            }
        }

        private void updateFieldsToolStripMenuItem_Click(object sender, EventArgs e)
        {

            try
            {
                // Pending grid edits are committed before the dialog works on dtRecords.
                CommitChanges();

                using (FormFieldDataReasignment frm = new FormFieldDataReasignment())
                {
                    frm.DataTable = dtRecords;
                    // The dialog signals that the new values should be applied with
                    // DialogResult.Yes, not OK. Its edits to dtRecords are then written out with
                    // UpdateDataSource.
                    if (frm.ShowDialog() == DialogResult.Yes)
                    {
                        using (WaitBox waitBox = new WaitBox())
                        {
                            waitBox.Location = new Point(this.Width / 2 - waitBox.Width / 2, this.Height / 2 - waitBox.Height / 2);
                            waitBox.Show(this);
                            Application.DoEvents();

                            UpdateDataSource();
                            UpdateAllViews();
                        }
                        UIHelpers.MessageBox(this, "Writing to database is done.", "Update", MessageBoxIcon.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        private void sequenceToolStripMenuItem_Click(object sender, EventArgs e)
        {

            try
            {
                CommitChanges();

                using (FormSequence frm = new FormSequence())
                {
                    // The current cell's position, when one exists, is passed to the sequence
                    // dialog as its starting column and row.
                    if (dataGridView.CurrentCell != null)
                    {
                        frm.PrimaryColumnIndex = dataGridView.CurrentCell.ColumnIndex;
                        frm.PrimaryRowIndex = dataGridView.CurrentCell.RowIndex;
                    }
                    frm.DataTable = dtRecords;
                    frm.MainDGVColumns = dataGridView.Columns;
                    
                    // As with field reassignment, Yes means the dialog changed dtRecords, which is
                    // then saved and all views are refreshed.
                    if (frm.ShowDialog() == DialogResult.Yes)
                    {
                        using (WaitBox waitBox = new WaitBox())
                        {
                            waitBox.Location = new Point(this.Width / 2 - waitBox.Width / 2, this.Height / 2 - waitBox.Height / 2);
                            waitBox.Show(this);
                            Application.DoEvents();

                            UpdateDataSource();
                            UpdateAllViews();
                        }
                        UIHelpers.MessageBox(this, "Writing to database is done.", "Update", MessageBoxIcon.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

        #region register menu

        private void registrationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                using (Common.Licensing.RegisterWindow rw = new Common.Licensing.RegisterWindow())
                {
                    rw.ShowDialog();
                    // The title is the project name and 30 spaces, then the license part. A
                    // validating non-temporary license adds "RegisteredTo : " and the company. A
                    // validating temporary license adds "NOT REGISTERED". A license that fails
                    // validation adds nothing there, though the company is still added when the
                    // license is not temporary.
                    this.Text = string.Format("Card Production - Project {0}{1}{2}{3} ", projectName, new string(' ', 30),
                                              Common.Licensing.LicenseManager.Current.Validate() ? (!Common.Licensing.LicenseManager.Current.License.IsTemporary ? "RegisteredTo : " : "NOT REGISTERED") : "", !Common.Licensing.LicenseManager.Current.License.IsTemporary ? Common.Licensing.LicenseManager.Current.License.UserCompany : "");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }
        #endregion

        private void toolStripComboBoxPagingMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selection changes made by code while the UI is being updated are ignored. So is a
            // cleared selection.
            if (duringUIUpdating)
                return;

            ComboBoxItem item = (ComboBoxItem)toolStripComboBoxPagingMode.SelectedItem;
            if (item == null)
                return;

            PagingMode newPagingMode = (PagingMode)item.Value;
            ChangePagingMode(newPagingMode);
        }

        /// <summary>
        /// Changing the paging mode reloads the data only when a project path is set.
        /// </summary>
        private void ChangePagingMode(PagingMode pagingMode)
        {
            if (!String.IsNullOrEmpty(currentProjectPath))
            {
                LoadDataSource(false, true, pagingMode, true);
            }
        }
        
        // An instance of DataGridView to provide fast cell-based way to access his properties
        // This just exposes the already created ctrol since it cannot have an argument type of "DesignerDataGridView"  (the windows data grid view implemented with designer support)
        public DataGridView DataGridViewReference
        {
            get
            {
                return dataGridView;
            }
        }

        /// <summary>
        /// Leaving the new-row placeholder ends form-view adding, so later row changes update the
        /// form view again.
        /// </summary>
        private void dataGridView_RowLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (dataGridView.Rows[e.RowIndex].IsNewRow)
            {
                formViewAdding = false;
            }
        }

        /// <summary>
        /// The new-row placeholder is ignored. The form view is refreshed only when it is neither
        /// adding nor editing, so in-progress form input is not overwritten. The row style is
        /// updated on every entered row.
        /// </summary>
        private void dataGridView_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow enteredRow = dataGridView.Rows[e.RowIndex];

            if (enteredRow.IsNewRow) return;

            if (!formViewAdding && !formViewEditing)
            {
                UpdateFormView(enteredRow);
            }

            UpdateRowStyle(enteredRow);
        }

        /// <summary>
        /// Both properties read projConnSettings without a null check, so they need connection
        /// settings to be loaded.
        /// </summary>
        private bool IsMsAccess { get { return projConnSettings.DBType == Common.Enums.DBTypes.ACCESS; } }
        private bool IsSQLServer { get { return projConnSettings.DBType == Common.Enums.DBTypes.SQLSERVER; } }
    }
}
