/*
 * Applies per-column grid settings and user permissions to the records grid, handles record
 * navigation, and keeps the form view, previews, confirm boxes and navigator in step with the
 * current grid row. ConfigureDataGrid sets columns up after binding: read-only state, visibility,
 * formats, headers, key-column colouring, display order and, for MS Access sources, AutoNumber
 * columns read via DAO. When the current cell moves to another row,
 * dataGridView_CurrentCellChanged runs UpdateAllViews, which validates the row and then refreshes
 * each view from it. Shared "during…" flags on the form stop these handlers from re-entering each
 * other while binding, updating or deleting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using BLM;
using Common;
using static Common.Enums;
using DesignerControls;
using Plugins.Common;
using RunTimeControls;
using UI.Common;

namespace CardProduction
{
    public sealed partial class FormMain : Form, IProductionProject, IPluginHost, IPrintReport, ICardProductionApp
    {
        /// <summary>
        /// Runs after the grid's columns exist and turns the project's connection and grid settings
        /// into column state. Steps are ordered: per-column configuration first, then alignment,
        /// then display order, and AutoNumber columns are made read-only last so that no
        /// configuration entry can make them editable again.
        /// </summary>
        private void ConfigureDataGrid()
        {
            // Raised for the whole method so other handlers can tell these column changes apart
            // from user edits; the finally block clears it even if a step throws.
            duringGridViewUpdate = true;

            try
            {
                // A null user leaves the choice to the project settings: each permission test
                // below passes when no user is logged in.
                UserDetails user = LoginService.Instance.User;

                bindingNavigatorAddNewItem.Enabled = (projConnSettings.AllowNewRows == true && (user == null || user.CanAddRecords == true));
                dataGridView.AllowUserToDeleteRows = (projConnSettings.AllowDeleteRows == true && (user == null || user.CanDeleteRecords == true));
                bindingNavigatorDeleteItem.Enabled = (projConnSettings.AllowDeleteRows == true && (user == null || user.CanDeleteRecords == true));
                // The grid is read-only when the data source cannot be updated, or when a
                // logged-in user lacks edit rights.
                dataGridView.ReadOnly = (projConnSettings.IsDataSourceUpdatable == false || (user != null && user.CanEditRecords == false));

                SetGridStyle();

                List<string> primaryKeyColumns = new List<string>();

                // Key columns are collected only when records are loaded and a primary key is
                // known; otherwise no header is coloured.
                if (dtRecords != null && primaryKey != null)
                {
                    foreach (DataColumn col in primaryKey)
                    {
                        primaryKeyColumns.Add(col.ColumnName);
                    }
                }

                bool primaryKeyFound = false;

                foreach (DataGridViewColumn column in dataGridView.Columns)
                {
                    // Columns without a configuration entry come back null and keep the defaults
                    // they got from binding.
                    GridColumnConfigurationItem confColumn = projConnSettings.GridConfiguration[column.Name];

                    if (confColumn != null)
                    {
                        // Configuration can only make a column read-only, never editable: a column
                        // already read-only, for example from the data source, keeps that state.
                        if (!column.ReadOnly)
                        {
                            column.ReadOnly = confColumn.ReadOnly;
                        }

                        column.Frozen = confColumn.Frozen;
                        column.Visible = confColumn.Visible;
                        string format = confColumn.Format;

                        if (!string.IsNullOrEmpty(format))
                        {
                            // The value "CUSTOM" selects the user-supplied format string; any
                            // other non-empty value is used as the format itself, such as "N2" or
                            // "d".
                            column.DefaultCellStyle.Format = (format == "CUSTOM" ? confColumn.CustomFormat : confColumn.Format);
                        }

                        // Header text falls back in order: configured description, then configured
                        // column name, then the grid column's own name.
                        if (!StringUtils.IsNullOrWhitespace(confColumn.ColumnDescription))
                        {
                            column.HeaderText = confColumn.ColumnDescription;
                        }
                        else if (!StringUtils.IsNullOrWhitespace(confColumn.ColumnName))
                        {
                            column.HeaderText = confColumn.ColumnName;
                        }
                        else
                        {
                            column.HeaderText = column.Name;
                        }
                    }

                    if (primaryKeyColumns.Contains(column.Name))
                    {
                        // The key-column header colour is a per-user registry setting stored as an
                        // ARGB integer; blue is used when the value is missing.
                        object indexColorArgbObj = RegistrySettingsProvider.GetKeyValue("ProductionSettings",
                                                                                    "IndexColor",
                                                                                    RegistrySettingsProvider.SettingsLevel.User);

                        if (indexColorArgbObj == null)
                        {
                            indexColorArgbObj = Color.Blue.ToArgb();
                        }

                        int indexColorArgb = (int)indexColorArgbObj;
                        logger.Debug("indexColorArgb for column header is: " + indexColorArgb);
                        logger.Debug("Setting fore color for column header: " + column.Name);
                        column.HeaderCell.Style.ForeColor = Color.FromArgb(indexColorArgb);
                        primaryKeyFound = true;
                    }
                }

                if (!primaryKeyFound)
                {
                    logger.Debug("Primay key column was not found and no color was changed");
                }

                // FixGridColumnsAlignment depends on the same GridConfiguration lookup and runs
                // after the per-column loop so it sees the final column set.
                FixGridColumnsAlignment(); // Fix grid columns alignment

                // Prunes the columnsOrders dictionary of columns the current table no longer has
                // before any ordering is applied.
                FixGridColumnsOrders(); // Fix grid column orders

                // Set column orders
                ProjectSettings projectSettings = this.CurrentProjectSettings;
                // Saved order is a list of column names; a null result leaves the grid in its
                // bound order.
                string[] columnsOrder = projectSettings.ColumnsOrder.Get();

                if (columnsOrder != null)
                {
                    for (int i = 0; i < columnsOrder.Length; i++)
                    {
                        string columnName = columnsOrder[i];
                        DataGridViewColumn column = dataGridView.Columns[columnName];
                        if (column != null)
                        {
                            // Listed columns take their list position as DisplayIndex, clamped to
                            // the last valid index when the list is longer than the grid. With
                            // columns Id, Name, Date, Code and saved order Name, Id, Name gets 0
                            // and Id gets 1.
                            column.DisplayIndex = Math.Min(i, dataGridView.Columns.Count - 1);
                        }
                    }

                    // Columns absent from the saved list are placed after the listed ones in their
                    // current collection order; continuing the example, Date gets 2 and Code gets
                    // 3.
                    int displayIndex = columnsOrder.Length;

                    foreach (DataGridViewColumn column in dataGridView.Columns)
                    {
                        // Stops once every index slot up to the column count has been handed out,
                        // so no DisplayIndex is set out of range.
                        if (displayIndex >= dataGridView.Columns.Count)
                        {
                            break;
                        }
                        if (Array.IndexOf(columnsOrder, column.DataPropertyName) != -1)
                        {
                            continue;
                        }
                        column.DisplayIndex = displayIndex++;
                    }
                }

                // Empty for any source other than a local MS Access file, so this loop normally
                // changes nothing for other databases.
                string[] autoUpdatedByDBColumns = GetAutoUpdatedByDBColumns();

                foreach (string columnName in autoUpdatedByDBColumns)
                {
                    if (dataGridView.Columns.Contains(columnName))
                    {
                        dataGridView.Columns[columnName].ReadOnly = true;
                    }
                }

                // Repaints the grid and its container so header colours and formats show without
                // waiting for another paint.
                dataGridView.Invalidate();
                pnlMain.Invalidate();
            }
            finally
            {
                duringGridViewUpdate = false;
            }
        }

        /// <summary>
        /// Returns the names of AutoNumber fields of the table behind the first query, reading the
        /// table's schema through DAO; every failure or unsupported case yields an empty array
        /// instead of throwing.
        /// </summary>
        private string[] GetAutoUpdatedByDBColumns()
        {
            if (this.IsCloudProject)
            {
                return new string[0];
            }

            if (!IsMsAccess)
                return new string[0];

            // Only the provider's connection string parser is used here, to pull the database file
            // path out of the stored connection string.
            DbProviderFactory factory = DbProviderFactories.GetFactory(projConnSettings.ProviderName);
            DbConnectionStringBuilder connectionStringBuilder = factory.CreateConnectionStringBuilder();
            connectionStringBuilder.ConnectionString = projConnSettings.ConnectionString;

            object dbFilePathObj;
            // At this point we already know the connection uses file paths, and which key to search
            if (!connectionStringBuilder.TryGetValue("Data Source", out dbFilePathObj))
                return new string[0];

            string dbFilePath = (string)dbFilePathObj;

            // Only the first query string is inspected; a table name the helper cannot find in
            // brackets ends the lookup.
            string tableName = ExtractTableNameFromQuery(projConnSettings.QueryStrings[0]);
            if (tableName == null)
            {
                return new string[0];
            }

            DAO._DBEngine dbEngine = null;
            DAO.Database database = null;
            DAO.TableDef tableDef = null;

            try
            {
                dbEngine = CreateDBEngine(dbFilePath);
                database = dbEngine.OpenDatabase(dbFilePath);

                // Table names are compared case-sensitively and the first match is kept.
                foreach (DAO.TableDef currentTableDef in database.TableDefs)
                {
                    if (currentTableDef.Name == tableName)
                    {
                        tableDef = currentTableDef;
                        break;
                    }
                }

                if (tableDef == null)
                {
                    return new string[0];
                }

                List<string> columns = new List<string>();

                foreach (DAO.Field currentField in tableDef.Fields)
                {
                    if (IsAutoNumber(currentField))
                    {
                        columns.Add(currentField.Name);
                    }
                }

                // Example: a table with an AutoNumber "ID" and plain "Name" and "Photo" fields
                // yields just "ID".
                return columns.ToArray();
            }
            catch (Exception ex)
            {
                // Errors here are logged and swallowed, so a DAO or COM failure only means no
                // columns are forced read-only.
                logger.Error("Failed to read MS-Access AutoNumber columns");
                logger.Error("Error is: " + ex.ToString());
                return new string[0];
            }
            finally
            {
                // COM objects are released in reverse order of acquisition, table definition, then
                // database, then engine, so the engine outlives objects taken from it.
                if (tableDef != null)
                {
                    Marshal.ReleaseComObject(tableDef);
                }
                if (database != null)
                {
                    Marshal.ReleaseComObject(database);
                }
                if (dbEngine != null)
                {
                    Marshal.ReleaseComObject(dbEngine);
                }
            }
        }

        // Creating an instance of DBEngine.
        private DAO._DBEngine CreateDBEngine(string dbFilePath)
        {
            // The extension test is case-sensitive, so only a lowercase ".accdb" takes the first
            // branch; every other path, including ".mdb", uses DBEngineClass.
            string fileExtension = Path.GetExtension(dbFilePath);

            if (fileExtension == ".accdb")
            {
                // The engine for this file type is created from its COM class id instead of a type
                // reference, then cast to the DAO engine interface used by the caller.
                Type appType = Type.GetTypeFromCLSID(new Guid("CD7791B9-43FD-42C5-AE42-8DD2811F0419"));
                return (DAO._DBEngine)(Microsoft.Office.Interop.Access.Dao.DBEngine)Activator.CreateInstance(appType);
            }
            else
            {
                return new DAO.DBEngineClass();
            }
        }

        /// <summary>
        /// Tests one bit of the DAO field attribute mask; other bits set on the same field do not
        /// affect the result.
        /// </summary>
        private bool IsAutoNumber(DAO.Field field)
        {
            const int dbAutoIncrField = 16;

            return (field.Attributes & dbAutoIncrField) == dbAutoIncrField;
        }

        /// <summary>
        /// Takes the first bracketed name after the first case-insensitive "From". For "SELECT *
        /// FROM [Cards] WHERE Id &gt; 0" it returns "Cards"; unbracketed names such as "FROM Cards"
        /// give null.
        /// </summary>
        private string ExtractTableNameFromQuery(string query)
        {
            int fromIndex = query.IndexOf("From", StringComparison.InvariantCultureIgnoreCase);
            if (fromIndex == -1)
            {
                return null;
            }

            int tableStartIndex = query.IndexOf('[', fromIndex);
            if (tableStartIndex == -1)
            {
                return null;
            }

            int tableEndIndex = query.IndexOf(']', tableStartIndex);
            if (tableEndIndex == -1)
            {
                return null;
            }

            // Brackets are excluded: start + 1 skips "[" and the length stops just before "]".
            return query.Substring(tableStartIndex + 1, tableEndIndex - tableStartIndex - 1);
        }

        /// <summary>
        /// Removes entries for columns missing from the loaded table and closes the gaps they
        /// leave, keeping the remaining order values a dense sequence.
        /// </summary>
        private void FixGridColumnsOrders()
        {
            if (columnsOrders != null && dtRecords != null)
            {
                // Missing names are gathered first because removing keys while enumerating the
                // dictionary would throw.
                List<string> columnsThatDoNotExist = new List<string>();

                foreach (string columnName in columnsOrders.Keys)
                {
                    if (!dtRecords.Columns.Contains(columnName))
                    {
                        columnsThatDoNotExist.Add(columnName);
                    }
                }

                foreach (string currentColumnName in columnsThatDoNotExist)
                {
                    // Each removed order shifts every later one down by one. With A:0, B:1, C:2,
                    // D:3 and B missing, B is removed and C becomes 1, D becomes 2.
                    int currentOrder = columnsOrders[currentColumnName];
                    columnsOrders.Remove(currentColumnName);
                    List<string> columnsToDecrement = new List<string>();

                    foreach (string columnName in columnsOrders.Keys)
                    {
                        if (columnsOrders[columnName] > currentOrder)
                        {
                            columnsToDecrement.Add(columnName);
                        }
                    }

                    // The decrement is done in a second pass for the same reason: values cannot be
                    // changed while the Keys collection is being enumerated.
                    foreach (string columnName in columnsToDecrement)
                    {
                        columnsOrders[columnName] = columnsOrders[columnName] - 1;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the columns alignment in the UI grid according to the column configuration settings
        /// </summary>
        private void FixGridColumnsAlignment()
        {
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                GridColumnConfigurationItem confColumn = projConnSettings.GridConfiguration[column.Name];

                if (confColumn != null)
                {
                    // Columns whose alignment matches no case keep their current alignment.
                    switch (confColumn.Align)
                    {
                        case ColumnTextAlign.Center:
                            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            break;
                        case ColumnTextAlign.Left:
                            // In right-to-left layout the sides are swapped, so "Left" means the
                            // reading start of the line and lands on the right edge.
                            column.DefaultCellStyle.Alignment = (this.isRightToLeftSetting) ? DataGridViewContentAlignment.MiddleRight : DataGridViewContentAlignment.MiddleLeft;
                            break;
                        case ColumnTextAlign.Right:
                            column.DefaultCellStyle.Alignment = (this.isRightToLeftSetting) ? DataGridViewContentAlignment.MiddleLeft : DataGridViewContentAlignment.MiddleRight;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Places a new control on a work panel, optionally at a drop position, and gives it a
        /// unique name built from the item type string.
        /// </summary>
        private void AddWorkObject(BaseWorkPanel workPanel, Control cntr, string strItem, DragEventArgs e, bool setLocation, ActiveWorkPanel activePanel)
        {
            workPanel.Controls.Add(cntr);

            if (setLocation)
            {
                Point location = new Point();

                if (e != null)
                {
                    // The drag event carries screen coordinates, converted here with
                    // PointToClient; without a drag event the control is put at (5, 5).
                    location = cntr.PointToClient(new Point(e.X, e.Y));
                }
                else
                {
                    location.X = 5;
                    location.Y = 5;
                }

                cntr.Location = location;
            }

            // Naming runs after the control is added, so every added control gets a name whether
            // or not it was positioned.
            cntr.Name = GetItemName(strItem);
        }

        /// <summary>
        /// Postfix increment: the current id goes into the name and the counter then advances. With
        /// controlID 3, "Label" becomes "Label3" and the next call uses 4.
        /// </summary>
        private string GetItemName(string cnt)
        {
            return cnt + controlID++;
        }

        /// <summary>
        /// The four navigator button handlers only forward to the Move methods, which handle both
        /// paging and in-grid movement.
        /// </summary>
        private void bindingNavigatorMoveNextItem_Click(object sender, EventArgs e)
        {
            MoveNext();
        }

        private void bindingNavigatorMoveLastItem_Click(object sender, EventArgs e)
        {
            MoveLast();
        }

        private void bindingNavigatorMoveFirstItem_Click(object sender, EventArgs e)
        {
            MoveFirst();
        }

        private void bindingNavigatorMovePreviousItem_Click(object sender, EventArgs e)
        {
            MovePrev();
        }

        /// <summary>
        /// In paging mode this moves by reloading pages; otherwise it moves the current cell within
        /// the loaded rows, keeping the same column.
        /// </summary>
        private void MoveLast()
        {
            try
            {
                if (pagingMode == PagingMode.Enable)
                {
                    // The page number -1 is passed to LoadDataSource through currentPage, which
                    // decides how it is applied.
                    currentPage = -1;
                    LoadDataSource(false, false, null, true);
                }
                else
                {
                    if (dataGridView.Rows.Count == 0)
                    {
                        return;
                    }

                    int colIndex = dataGridView.CurrentCell.ColumnIndex;
                    // Keeps the user's column while jumping to the last row.
                    dataGridView.CurrentCell = dataGridView.Rows[dataGridView.Rows.Count - 1].Cells[colIndex];
                }

                UpdateNavigator();
            }
            catch (Exception exception)
            {
                logger.Error(exception.ToString());
                UIHelpers.ErrorBox(this, exception);
            }
        }

        private void MoveFirst()
        {
            try
            {
                if (pagingMode == PagingMode.Enable)
                {
                    // Reloads page 1 in paging mode instead of only moving within the rows already
                    // shown.
                    currentPage = 1;
                    LoadDataSource(false, false, null, true);
                }
                else
                {
                    if (dataGridView.Rows.Count == 0)
                    {
                        return;
                    }

                    int colIndex = dataGridView.CurrentCell.ColumnIndex;
                    dataGridView.CurrentCell = dataGridView.Rows[0].Cells[colIndex];
                }

                UpdateNavigator();
            }
            catch (Exception exception)
            {
                logger.Error(exception.ToString());
                UIHelpers.ErrorBox(this, exception);
            }
        }

        private void MoveNext()
        {
            try
            {
                if (pagingMode == PagingMode.Enable)
                {
                    // The page index is clamped at totalPageCount, so "next" on page 5 of 5
                    // reloads page 5.
                    currentPage++;
                    if (currentPage > totalPageCount)
                    {
                        currentPage = totalPageCount;
                    }
                    LoadDataSource(false, false, null, true);
                }
                else
                {
                    // An empty grid, or one without a current cell, has nothing to move from.
                    if (dataGridView.CurrentCell == null)
                    {
                        return;
                    }

                    int rowIndex = dataGridView.CurrentCell.RowIndex;

                    // Already on the last row: nothing changes and the navigator is not refreshed.
                    if (rowIndex + 1 == dataGridView.Rows.Count)
                    {
                        return;
                    }

                    int colIndex = dataGridView.CurrentCell.ColumnIndex;
                    dataGridView.CurrentCell = dataGridView.Rows[rowIndex + 1].Cells[colIndex];
                }

                UpdateNavigator();
            }
            catch (Exception exception)
            {
                logger.Error(exception.ToString());
                UIHelpers.ErrorBox(this, exception);
            }
        }

        private void MovePrev()
        {
            try
            {
                if (pagingMode == PagingMode.Enable)
                {
                    // Clamped at 1, so "previous" on the first page reloads page 1.
                    currentPage--;
                    if (currentPage < 1)
                    {
                        currentPage = 1;
                    }
                    LoadDataSource(false, false, null, true);
                }
                else
                {
                    // An empty grid, or one without a current cell, has nothing to move from.
                    if (dataGridView.CurrentCell == null)
                    {
                        return;
                    }

                    int rowIndex = dataGridView.CurrentCell.RowIndex;

                    // Already on the first row: the method returns without refreshing the
                    // navigator.
                    if (rowIndex == 0)
                    {
                        return;
                    }

                    int colIndex = dataGridView.CurrentCell.ColumnIndex;
                    dataGridView.CurrentCell = dataGridView.Rows[rowIndex - 1].Cells[colIndex];
                }

                UpdateNavigator();
            }
            catch (Exception exception)
            {
                logger.Error(exception.ToString());
                UIHelpers.ErrorBox(this, exception);
            }
        }

        /// <summary>
        /// Refreshes the dependent views only when the current row actually changes, not on every
        /// cell move within a row.
        /// </summary>
        private void dataGridView_CurrentCellChanged(object sender, EventArgs e)
        {
            try
            {
                if (IsCloudProject)
                {
                    return;
                }

                // Each flag marks a bulk operation under way; row changes caused by those
                // operations must not trigger a view refresh.
                if (duringDataBinding || duringUpdateDataSource || duringCleanUI || duringCancelChanges || duringDeleteRows)
                {
                    return;
                }

                // While a new record is being entered in the form view, grid cell moves must not
                // overwrite the form with another row's values.
                if ((formViewAdding && this.HasFormView))
                    return;

                int rowIndex = -1;
                DataGridViewRow currRow = dataGridView.CurrentRow;
                if (currRow != null)
                {
                    rowIndex = currRow.Index;
                }

                // Moving from cell (3, 1) to (3, 2) keeps row index 3 and is ignored; -1 stands
                // for "no row recorded", so the first change, or one with no current row, is
                // always processed.
                if (lastSelectedRowIndex == -1 || lastSelectedRowIndex != rowIndex)
                {
                    // Row-specific project settings are loaded before the views update so the
                    // views render with that row's settings.
                    LoadProjectSettingsByRow(currRow);
                    UpdateAllViews();
                    UpdateNavigator();
                    lastSelectedRowIndex = rowIndex;
                }
            }
            catch
            {
                // Any failure here only shows a message; lastSelectedRowIndex is not updated, so
                // the next cell change retries the refresh.
                UIHelpers.MessageBox(this, "Failed to update all views with current selection. Some views might display old data.", "Error", MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Refreshes every view that depends on the current grid row in a fixed order.
        /// </summary>
        private void UpdateAllViews()
        {
            // Returns at once during a data source update or a running refresh; the flag below
            // prevents re-entry from events raised by the refresh itself.
            if (this.ignoreUpdateAllViews || this.duringUpdateAllViews || this.duringUpdateDataSource)
            {
                return;
            }

            this.duringUpdateAllViews = true;

            try
            {
                DataGridViewRow currentRow = this.dataGridView.CurrentRow;
                // Validation runs first so the row errors and the list of bad image columns are
                // current before the views and row styles read them.
                this.ValidateRow(currentRow);
                this.UpdateFormView(currentRow);
                this.UpdatePreviewWindow(currentRow);
                this.UpdateImagePreviewWindow(currentRow);
                this.UpdateGridStyles();
                this.UpdateRowStyle(currentRow);
                this.UpdateConfirmBoxes();
                this.UpdateNavigator();
            }
            finally
            {
                this.duringUpdateAllViews = false;
            }
        }

        /// <summary>
        /// Enable or disable the confirm boxed according to the current state of the productio application.
        /// The confirm boxes should change when a row is added, a row is choosen or the add/edit button is pressed.
        /// </summary>
        private void UpdateConfirmBoxes()
        {
            // Confirm boxes are enabled only while the form view is adding or editing a record.
            bool enableConfirmBoxes = false;
            if (this.formViewAdding || this.formViewEditing)
            {
                enableConfirmBoxes = true;
            }

            // Acts only on a change of state, so repeated calls in the same mode leave the boxes
            // and their text untouched.
            if (this.confirmBoxesEnabled == enableConfirmBoxes)
                return;

            IEnumerable<RunTimeConfirmBoxControl> controls = ControlHelpers.GetControlsByType<RunTimeConfirmBoxControl>(this.formPanel, true);
            
            foreach (RunTimeConfirmBoxControl confirmBox in controls)
            {
                confirmBox.Enabled = enableConfirmBoxes;
                // The text is cleared on each switch, so a confirmation typed in one add or edit
                // session does not carry into the next.
                confirmBox.Text = "";
            }

            this.confirmBoxesEnabled = enableConfirmBoxes;
        }

        /// <summary>
        /// Rebuilds the row's error text from scratch and returns false if the multi-design value
        /// or any stored image is invalid; a null or unbound row is treated as valid.
        /// </summary>
        private bool ValidateRow( DataGridViewRow row )
        {
            bool isValid = true;
            DataRow dataRow = this.ToDataRow(row);

            if (row != null && dataRow != null)
            {
                // Earlier errors are cleared first so AppendRowError only accumulates this pass's
                // problems.
                dataRow.RowError = string.Empty;

                // Check for multi-design validation
                if (this.isMultiDesignProject)
                {
                    if (!multiDesignProject.IsValidDiscriminator(dataRow))
                    {
                        this.AppendRowError(dataRow, "Multi Design value is not valid");
                        isValid = false;
                    }
                }

                // The bad-column list is shared state describing the current row only, so it is
                // emptied on every validation.
                this.currentRowBadImageColumns.Clear();

                foreach (DataColumn imageColumn in this.imageColumns)
                {
                    object val = dataRow[imageColumn];

                    // Empty image cells are not errors.
                    if (val == DBNull.Value)
                    {
                        continue;
                    }

                    // Image columns are expected to hold raw bytes; each one is decoded fully to
                    // check it.
                    byte[] bytes = (byte[]) val;
                    if (!IsImageOK(bytes))
                    {
                        this.AppendRowError(dataRow, "Invalid image found for column \"" + imageColumn.ColumnName + "\"");
                        this.currentRowBadImageColumns.Add(imageColumn.ColumnName);
                        isValid = false;
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// An image counts as valid only when it can be decoded from the bytes; the decoded image
        /// is disposed straight away since only success matters.
        /// </summary>
        private bool IsImageOK(byte[] bytes)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    Image.FromStream(ms).Dispose();
                }
                return true;
            }
            catch (Exception ex)
            { 
                logger.Error("Failed to load image for current row. Bytes length is: " + bytes.Length);
                logger.Error("Error is: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Adds an error to any text already on the row, separated by a newline: "" plus "A" gives
        /// "A", then "A" plus "B" gives "A\nB".
        /// </summary>
        private void AppendRowError(DataRow row, string error)
        {
            StringBuilder sb = new StringBuilder(row.RowError);

            if (sb.Length > 0)
            {
                sb.Append("\n");
            }

            sb.Append(error);

            row.RowError = sb.ToString();
        }

        /// <summary>
        /// Empties the data-bound form view controls when there is no current row; controls bound
        /// to other sources keep their values.
        /// </summary>
        void ClearFormViewValues()
        {
            foreach (Control item in formPanel.Controls)
            {
                // Exact type comparison: subclasses of these controls are not matched here, unlike
                // the "is" checks in UpdateFormView.
                if (item.GetType().Equals(typeof(RunTimeFormLabel)))
                {
                    if (((RunTimeFormLabel)item).DataSource == DataSources.DataSource)
                        ((RunTimeFormLabel)item).Text = string.Empty;
                }
                if (item.GetType().Equals(typeof(RunTimeTextBoxControl)))
                {
                    if (((RunTimeTextBoxControl)item).DataSource == DataSources.DataSource)
                        ((RunTimeTextBoxControl)item).Text = string.Empty;
                }
                // Loading is raised around the clear so the drop-down can tell this reset apart
                // from a user selection; its items and text are cleared whatever its data source.
                if (item.GetType().Equals(typeof(RunTimeDropDownControl)))
                {
                    ((RunTimeDropDownControl)item).Loading = true;
                    if (((RunTimeDropDownControl)item).DataSource == DataSources.DataSource)
                        ((RunTimeDropDownControl)item).BaseDataSource = null;
                    ((RunTimeDropDownControl)item).Items.Clear();
                    ((RunTimeDropDownControl)item).Text = string.Empty;
                    ((RunTimeDropDownControl)item).Loading = false;
                }
                if (item.GetType().Equals(typeof(RunTimeImageControl)))
                {
                    if (((RunTimeImageControl)item).DataSource == DataSources.DataSource)
                        ((RunTimeImageControl)item).Image = null;
                }
            }
        }

        /// <summary>
        /// Copies the values of one grid row into the data-bound controls of the form panel; a null
        /// row clears them instead.
        /// </summary>
        private void UpdateFormView(DataGridViewRow row)
        {
            List<string> formViewErrors = new List<string>(); // We would like to show the form view errors only at the end of the rundown, so we will save it in this collection.
            // Guards against re-entry while setting control values raises change events that could
            // lead back here.
            if (duringFormViewUpdate) { return; }
            duringFormViewUpdate = true;

            try
            {
                if (row == null)
                {
                    // Clear everything
                    ClearFormViewValues();
                    return;
                }

                foreach (Control item in formPanel.Controls)
                {
                    if (item is RunTimeTextBoxControl)
                    {
                        // Text box
                        RunTimeTextBoxControl textBox = (RunTimeTextBoxControl)item;
                        // Only the first label-properties row is used for a text box, and a filter
                        // with no rows skips the control.
                        if (textBox.DataSource == DataSources.DataSource && textBox.DataSourceFilter != null && textBox.DataSourceFilter.TBL_LabelProperties.Count > 0)
                        {
                            DataSourceProperties.TBL_LabelPropertiesRow lbl = textBox.DataSourceFilter.TBL_LabelProperties[0];
                            string dataColumnName = lbl.DATA_COLUMN_NAME.Trim();

                            if (dtRecords.Columns.Contains(dataColumnName))
                            {
                                // FormattedValue is used, so the grid column's display format also
                                // applies in the form view.
                                textBox.Text = row.Cells[dataColumnName].FormattedValue.ToString();
                            }
                            else
                            {
                                formViewErrors.Add(string.Format("Error with text box \"{0}\": column \"{1}\" does not exist in database", textBox.Name, dataColumnName));
                            }
                        }
                    }
                    if (item is RunTimeFormLabel)
                    {
                        // Label
                        RunTimeFormLabel label = (RunTimeFormLabel)item;
                        // As for text boxes, a label whose filter has no rows is skipped.
                        if (label.DataSource == DataSources.DataSource && label.DataSourceFilter != null && label.DataSourceFilter.TBL_LabelProperties.Count > 0)
                        {
                            DataSourceProperties.TBL_LabelPropertiesRow lbl = label.DataSourceFilter.TBL_LabelProperties[0];
                            string dataColumnName = lbl.DATA_COLUMN_NAME.Trim();

                            if (dtRecords.Columns.Contains(dataColumnName))
                            {
                                // Label text is produced by the shared data-source helper from the
                                // grid and row index, so prefixes and suffixes defined in the
                                // filter apply as well.
                                label.Text = DataSourceMethods.GetDataFromDataSourceFilterForTextObjects(label.DataSourceFilter, this.dataGridView, row.Index, string.Empty, null);
                            }
                            else
                            {
                                formViewErrors.Add(string.Format("Error with label \"{0}\": column \"{1}\" does not exist in database", label.Name, dataColumnName));
                            }
                        }
                    }
                    if (item is RunTimeDropDownControl)
                    {
                        // DropDown control
                        RunTimeDropDownControl dropDown = (RunTimeDropDownControl)item;

                        if (dropDown.DataSource == DataSources.DataSource && dropDown.DataSourceFilter != null)
                        {
                            // Constant values instead of database.
                            if (dropDown.CustomItems != null && dropDown.CustomItems.Length > 0)
                            {
                                DataSourceProperties dsFilter = dropDown.DataSourceFilter;
                                string[] data = dropDown.CustomItems;
                                DataSourceProperties.TBL_LabelPropertiesDataTable labelProps = dsFilter.TBL_LabelProperties;
                                dropDown.Loading = true;
                                // Fixed items are wrapped in a table whose display and value
                                // members are the same string, so matching a value means matching
                                // the item text.
                                DataTable dt = new DataTable();
                                DataColumn column = new DataColumn("dispMember", typeof(string));
                                dt.Columns.Add(column);
                                column = new DataColumn("valMember", typeof(string));
                                dt.Columns.Add(column);

                                foreach (var customItem in data)
                                {
                                    DataRow dr = dt.NewRow();
                                    dr["dispMember"] = customItem;
                                    dr["valMember"] = customItem;
                                    dt.Rows.Add(dr);
                                }
 
                                dt.AcceptChanges();
                                item.Text = string.Empty;
                                dropDown.BaseDataSource = dt;
                                dropDown.ValueMember = dt.Columns[0].ColumnName;
                                dropDown.DisplayMember = dt.Columns[0].ColumnName;

                                foreach (DataSourceProperties.TBL_LabelPropertiesRow lblProp in labelProps.Rows)
                                {
                                    // The stored value is wrapped in the configured prefix and
                                    // suffix before matching: prefix "ID-", cell value 7 and empty
                                    // suffix select "ID-7".
                                    dropDown.SelectedValue = lblProp.PREFIX_VALUE + row.Cells[lblProp.DATA_COLUMN_NAME.Trim()].Value + lblProp.SUFFIX_VALUE;
                                    if (dropDown.SelectedValue == null)
                                    {
                                        // When no item matches, SelectedValue is null and the
                                        // composed value is appended to the text so it still
                                        // shows; with several label-properties rows each
                                        // overwrites the selection while the text accumulates.
                                        item.Text += lblProp.PREFIX_VALUE + row.Cells[lblProp.DATA_COLUMN_NAME.Trim()].Value + lblProp.SUFFIX_VALUE;
                                    }
                                }
                                dropDown.Loading = false;
                            }
                            else
                            {
                                DataSourceProperties dsFilter = dropDown.DataSourceFilter;
                                DataSourceProperties dsFilterForValues = dropDown.DataSourceFilterForValues;

                                List<string> loadingErrors = new List<string>();
                                // Lookup values come from the separate values filter; errors found
                                // while loading are collected instead of thrown.
                                DataTable dt = this.LoadLookupDataSource(dsFilterForValues, loadingErrors);

                                if (dt != null)
                                {
                                    DataSourceProperties.TBL_LabelPropertiesDataTable labelProps = dsFilter.TBL_LabelProperties;
                                    DataSourceProperties.TBL_DropDownPropertiesDataTable dropDownProps = dsFilter.TBL_DropDownProperties;
                                    dropDown.Loading = true;
                                    item.Text = string.Empty;
                                    dropDown.BaseDataSource = dt;
                                    // Value and display both use the lookup table's first column.
                                    dropDown.ValueMember = dt.Columns[0].ColumnName;
                                    dropDown.DisplayMember = dt.Columns[0].ColumnName;

                                    foreach (DataSourceProperties.TBL_LabelPropertiesRow lblProp in labelProps.Rows)
                                    {
                                        if (row.Cells[lblProp.DATA_COLUMN_NAME.Trim()].Value != DBNull.Value)
                                        {
                                            dropDown.SelectedValue = lblProp.PREFIX_VALUE + row.Cells[lblProp.DATA_COLUMN_NAME.Trim()].Value + lblProp.SUFFIX_VALUE;
                                            if (dropDown.SelectedValue == null)
                                            {
                                                item.Text += lblProp.PREFIX_VALUE + row.Cells[lblProp.DATA_COLUMN_NAME.Trim()].Value + lblProp.SUFFIX_VALUE;
                                            }
                                        }
                                        else
                                        {
                                            // A null cell adds only the prefix and suffix to the
                                            // text and leaves the selection as it was.
                                            item.Text += lblProp.PREFIX_VALUE + lblProp.SUFFIX_VALUE;
                                        }
                                    }
                                    dropDown.Loading = false;
                                }
                                if (loadingErrors.Count > 0)
                                {
                                    // Only the first loading error is reported for each drop-down.
                                    formViewErrors.Add(string.Format("Error with ComboBox control \"{0}\": {1}", dropDown.Name, loadingErrors[0]));
                                }
                            }
                        }
                    }
                    if (item is RunTimeImageControl)
                    {
                        BindFormViewImageControlValues(row, (RunTimeImageControl)item, formViewErrors);
                    }
                }
            }
            finally
            {
                duringFormViewUpdate = false;
            }
        }

        /// <summary>
        /// Shows the image for a row in an image control, from a file path or from bytes stored in
        /// the column; whenever no image could be shown, the control gets the default image.
        /// </summary>
        private void BindFormViewImageControlValues(DataGridViewRow row, ImageControl imageControl, List<string> bindErrors)
        {
            // Controls not bound to the data source, or with a negative image-properties id,
            // return before IsLoading is set and keep their current image.
            if (imageControl.DataSource != DataSources.DataSource || imageControl.DataSourceFilter2 < 0)
            {
                return;
            }

            imageControl.IsLoading = true;

            bool imageWasShown = false;

            DataSourceProperties dataSourceProperties = this.multiDesignPrimaryProject.DataSourceProperties;

            if (row != null && dataSourceProperties != null)
            {
                // The image settings row is looked up by the id held in DataSourceFilter2; if none
                // exists the default image is shown.
                DataRow[] rows = dataSourceProperties.TBL_ImageProperties.Select(string.Format("id='{0}'", imageControl.DataSourceFilter2));
                if (rows.Length > 0)
                {
                    DataSourceProperties.TBL_ImagePropertiesRow imageProps = (DataSourceProperties.TBL_ImagePropertiesRow)rows[0];

                    string columnName = imageProps.DS_COLUMN_NAME.Trim();

                    if (!dataGridView.Columns.Contains(columnName))
                    {
                        if (bindErrors != null)
                        {
                            bindErrors.Add(string.Format("Error with image control \"{0}\": column \"{1}\" does not exist in database", imageControl.Name, columnName));
                        }
                    }
                    else
                    {
                        object imageColumnValue = row.Cells[columnName].Value;

                        if (imageColumnValue != null && imageColumnValue != DBNull.Value)
                        {
                            ImageColumnType columnType = (ImageColumnType) imageProps.DS_COLUMN_TYPE;

                            if (columnType == ImageColumnType.FilePath)
                            {
                                string imageFilePath = imageColumnValue.ToString().Trim();
                                if (imageFilePath != string.Empty)
                                {
                                    // With ED_SAVE_FULL_PATH the value is resolved by itself,
                                    // relative paths against the current directory; otherwise it
                                    // is joined to the initial folder, so "Images" and "a.png"
                                    // give "Images\a.png".
                                    string fullImagePath = imageProps.ED_SAVE_FULL_PATH
                                                               ? Path.GetFullPath(imageColumnValue.ToString().Trim())
                                                               : Path.Combine(imageProps.DS_INIT_PATH, imageColumnValue.ToString());

                                    try
                                    {
                                        if (File.Exists(fullImagePath))
                                        {
                                            imageControl.LoadParallelyFromFile(fullImagePath);
                                            imageWasShown = true;
                                        }
                                        else
                                        {
                                            // Showing row error
                                            DataRow dataRow = ((DataRowView) row.DataBoundItem).Row;
                                            // A missing file replaces the row's error text with
                                            // this message instead of appending to it.
                                            dataRow.RowError = "Could not find file " + fullImagePath;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Load errors are only logged; imageWasShown stays false,
                                        // so the default image is shown.
                                        logger.Error("Encountered error while trying to load image: " + imageColumnValue + ". Error is: " + ex.ToString());
                                    }
                                }
                            }
                            else
                            {
                                // For stored images, the Bitmap is built over the memory stream,
                                // which stays open for as long as the Bitmap lives, as GDI+ requires.
                                try
                                {
                                    byte[] bytes = (byte[]) imageColumnValue;
                                    MemoryStream ms = new MemoryStream();
                                    ms.Write(bytes, 0, bytes.Length);
                                    ms.Position = 0;
                                    Bitmap imageFromDb = new Bitmap(ms);
                                    imageControl.Image = imageFromDb;
                                    imageControl.IsLoading = false;
                                    imageWasShown = true;
                                }
                                catch (Exception ex)
                                {
                                    // Any failure, including a value that is not a byte array, is
                                    // logged as a warning and falls through to the default image.
                                    logger.WarnFormat("Cannot show image: {0}", ex.Message);
                                }
                            }
                        }
                    }
                }
            }

            if (!imageWasShown)
            {
                imageControl.Image = ImageControl.DefaultImage;
                imageControl.IsLoading = false;
            }
        }

        /// <summary>
        /// Returns the DataRow behind a grid row, or null when the row is null or has no bound
        /// item.
        /// </summary>
        private DataRow ToDataRow(DataGridViewRow row)
        {
            if (row == null)
            {
                return null;
            }

            DataRowView rowView = (DataRowView)row.DataBoundItem;

            if (rowView == null)
            {
                return null;
            }

            return rowView.Row;
        }
    }
}
