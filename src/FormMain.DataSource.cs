/*
 * Loads a project's database rows into the DataTable behind the grid, and writes the grid's layout
 * and sort back into the project XML file. Connect first checks the connection string and may ask
 * the user to find a missing database file. It then loads only the schema through LoadDataSource,
 * which also sets dtRecords, the primary key and orderByColumnName, and requires a primary key.
 * Last it calls LoadData, which runs the count and page queries in a background operation and
 * passes the results back to the form's thread through BeginInvoke. LoadSchema must run before
 * LoadData, because the paging and sorting in LoadDataAsync read orderByColumnName. Cloud and SDK
 * projects take their columns from elsewhere and skip LoadData entirely.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Xml;
using Common;
using BLM;
using CardPrinter;
using UI.Common;
using ZalvaZo.Common;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using AForge.Imaging;
using System.Xml.XPath;
using System.Data.Common;
using System.Data.OleDb;
using System.Security.Principal;
using System.Security.AccessControl;
using Plugins.Common;
using System.Drawing;
using System.ComponentModel;
using System.Reflection;
using ZalvaZo.Cloud.BL;
using System.Media;
using System.Web.Http;
using System.Web.Http.SelfHost;
using ZalvaZo.Cloud.Protocol;
using System.Text.RegularExpressions;

namespace CardProduction
{
    public sealed partial class FormMain : Form, IProductionProject, IPluginHost, IPrintReport, UI.Common.ICardProductionApp
    {
        /// <summary>
        /// Turns the project menu and toolbar items on or off together. Import, export and print
        /// items also need the matching right of the logged-in user.
        /// </summary>
        private void EnableProjectControls(bool isEnabled)
        {
            UserDetails user = LoginService.Instance.User;
            // When LoginService has no user, every right counts as granted. In that case each item
            // simply follows isEnabled.
            importDataFromExcelToolStripMenuItem.Enabled = isEnabled && ((user == null) || user.CanImportData);
            exportDataToExcelToolStripMenuItem.Enabled = isEnabled && ((user == null) || user.CanExportData);
            quickExportDataMenuItem.Enabled = isEnabled && ((user == null) || user.CanExportData);

            toolStripButtonImport.Enabled = isEnabled && ((user == null) || user.CanImportData);
            toolStripButtonPrintPreview.Enabled = isEnabled && ((user == null) || user.CanPrint);

            // The grid/form layout and text-direction items depend on isEnabled alone.
            justGridToolStripMenuItem.Enabled = isEnabled;
            justFormToolStripMenuItem.Enabled = isEnabled;
            gridFormToolStripMenuItem.Enabled = isEnabled;

            rightToLeftToolStripMenuItem.Enabled = isEnabled;
            leftToRightToolStripMenuItem.Enabled = isEnabled;
        }


        private void SaveSettings()
        {
            // The stored flag is the inverse of the dialog's "don't show next time" choice.
            // Ticking that box saves false.
            if (CurrentProjectSettings != null)
            {
                CurrentProjectSettings.PrintSummaryWindowIsVisible.Set(!formPrintSummary.DontShowNextTime);
            }

            // The form's settings are those of the project it opened (a multi-design project's
            // primary one), so only that file takes them; the other designs keep their own.
            foreach (RuntimeProjectSettings projSettings in loadedProjects.Values)
            {
                if (projSettings == multiDesignPrimaryProject)
                    SaveProject(projSettings);
            }
        }

        /// <summary>
        /// Rewrites the settings elements in the project file on disk. It loads the file,
        /// overwrites each setting and saves it back to the same path. Nothing is written,
        /// CurrentProjectSettings.Save included, unless a project name, a loaded record table and a
        /// project path are all present.
        /// </summary>
        private void SaveProject(RuntimeProjectSettings projectSettings)
        {
            if (!String.IsNullOrEmpty(projectName) && dtRecords != null && !String.IsNullOrEmpty(projectSettings.ProjectPath))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(projectSettings.ProjectPath);

                SaveXmlSetting(xmlDoc, "ExportOptions", Common.Enums.SerializeObject(exportOptions));

                // Writing an empty TableSort when sorting is not to be saved clears any sort
                // stored earlier in the file. Without it, the old sort would come back on the next
                // open.
                if (isSaveSorting)
                {
                    SaveXmlSetting(xmlDoc, "TableSort", tableSort);
                }
                else
                {
                    SaveXmlSetting(xmlDoc, "TableSort", String.Empty);
                }

                // The splitter is stored as a fraction of the container height, so it scales with
                // window size. For example, 300 / 800 is stored as "0.375". Invariant culture
                // keeps the decimal point a '.' on every locale.
                SaveXmlSetting(xmlDoc, "SplitterPosition", ((double)splitContainerMain.SplitterDistance / splitContainerMain.Height).ToString(CultureInfo.InvariantCulture));
                // Orders and widths are keyed by column Name, so reapplying them matches columns
                // by name rather than by position.
                SaveXmlSetting(xmlDoc, "ColumnsOrders", Common.Enums.SerializeObject(GetGridColumnsOrders()));
                SaveXmlSetting(xmlDoc, "ColumnsWidths", Common.Enums.SerializeObject(GetGridColumnsWidths()));
                xmlDoc.Save(projectSettings.ProjectPath);

                if (CurrentProjectSettings != null)
                {
                    CurrentProjectSettings.Save();
                }
            }
        }

        /// <summary>
        /// Finds or creates the element for one setting and replaces its contents with
        /// value.ToString(). A missing document element is reported as an invalid project file.
        /// </summary>
        private void SaveXmlSetting(XmlDocument xml, String name, object value)
        {
            XmlElement xmlRoot = xml.DocumentElement;
            if (xmlRoot == null)
            {
                throw new Exception("Invalid project file");
            }

            // The "//Settings" path searches the whole document, so the first Settings element at
            // any depth is used.
            XmlNode xmlSettings = xmlRoot.SelectSingleNode("//Settings");

            // The "//name" path also searches the whole document, not only the Settings node. The
            // first element with that name anywhere is updated. A new element is appended under
            // Settings only when no such element exists at all.
            XmlNode xmlValue = xmlSettings.SelectSingleNode(String.Format("//{0}", name));
            if (xmlValue == null)
            {
                xmlValue = xml.CreateElement(name);
                xmlSettings.AppendChild(xmlValue);
            }
            // InnerXml parses the string as markup, so serialized content becomes child nodes. The
            // text must be well-formed XML, or XmlDocument throws.
            xmlValue.InnerXml = value.ToString();
        }

        /// <summary>
        /// Maps each grid column name to its current DisplayIndex. Because the indexer assigns, a
        /// repeated name keeps the last column's value.
        /// </summary>
        private Dictionary<string, int> GetGridColumnsOrders()
        {
            Dictionary<string, int> retVal = new Dictionary<string, int>();
            foreach (DataGridViewColumn dataGridViewColumn in dataGridView.Columns)
            {
                retVal[dataGridViewColumn.Name] = dataGridViewColumn.DisplayIndex;
            }
            return retVal;
        }

        private Dictionary<string, int> GetGridColumnsWidths()
        {
            Dictionary<string, int> retVal = new Dictionary<string, int>();
            foreach (DataGridViewColumn dataGridViewColumn in dataGridView.Columns)
            {
                retVal[dataGridViewColumn.Name] = dataGridViewColumn.Width;
            }
            return retVal;
        }

        /// <summary>
        /// Tests the project connection by opening and at once closing it. With throwException
        /// true, the original exception is rethrown unchanged. Otherwise the user sees the error
        /// message, the full exception is logged, and false is returned.
        /// </summary>
        private bool ConnectToDB(bool throwException)
        {
            var factory = new Common.DbFactoryProvider(projConnSettings.ProviderName);
            using (var conn = factory.GetConnection())
            {
                conn.ConnectionString = projConnSettings.ConnectionString;
                try
                {
                    conn.Open();
                    conn.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    if (throwException) throw;
                    UI.Common.UIHelpers.MessageBox(this, "Could not connect to database. Failed with error :\r\n" + ex.Message, "Load Project", MessageBoxIcon.Error);
                    logger.Error(ex.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Replaces the record table. The old table's TableNewRow handler is removed and the table
        /// is disposed first, so it no longer fills defaults. A null argument leaves dtRecords null
        /// and subscribes nothing.
        /// </summary>
        private void SetRecords(DataTable records)
        {
            if (dtRecords != null)
            {
                dtRecords.TableNewRow -= this.dtRecords_TableNewRow;
                dtRecords.Dispose();
                dtRecords = null;
            }
            dtRecords = records;
            if (dtRecords != null)
            {
                logger.Debug("SetRecords  -  Total Records :  " + dtRecords.Rows.Count);
                dtRecords.TableNewRow += this.dtRecords_TableNewRow;
            }
        }

        /// <summary>
        /// Fills every configured non-null default into a row as the table creates it. Columns with
        /// a null DefaultValue stay untouched. Each ColumnName must exist in dtRecords, or the row
        /// indexer throws.
        /// </summary>
        private void dtRecords_TableNewRow(object sender, DataTableNewRowEventArgs e)
        {
            foreach (GridColumnConfigurationItem fieldConfig in projConnSettings.GridConfiguration.AllValues)
            {
                if (fieldConfig.DefaultValue != null)
                {
                    e.Row[fieldConfig.ColumnName] = fieldConfig.DefaultValue;
                }
            }
        }

        /// <summary>
        /// Loads one column of values for a lookup. Table and column come from the first drop-down
        /// property. It first tests the connection with ConnectToDB(false), which may show its own
        /// error box, then opens a second connection for the query. Failures never throw: they add
        /// a text to errors (when a list is given) and return null.
        /// </summary>
        private DataTable LoadLookupDataSource(DataSourceProperties props, List<string> errors)
        {

            if (!this.ConnectToDB(false))
            {
                return null;
            }
            var factory = new Common.DbFactoryProvider(projConnSettings.ProviderName);
            using (var conn = factory.GetConnection())
            {
                conn.ConnectionString = projConnSettings.ConnectionString;
                try
                {
                    conn.Open();
                    DbCommand cmd = conn.CreateCommand();
                    DataTable tbl = new DataTable();
                    tbl.RemotingFormat = SerializationFormat.Binary;

                    cmd.CommandType = CommandType.Text;

                    // The column and table names are placed in the SQL text exactly as stored, so
                    // they must already be valid identifiers for the target database.
                    cmd.CommandText = "select " + props.TBL_DropDownProperties[0].DS_TABLE_COLUMN_NAME + " from " + props.TBL_DropDownProperties[0].DS_TABLE_NAME;
                    DbDataAdapter da = factory.GetDataAdapter(cmd);
                    // FillSchema runs before Fill so the table gets the source's column types and
                    // keys. Together with AddWithKey this lets Fill merge on keys. AcceptChanges
                    // then leaves every row Unchanged.
                    da.FillSchema(tbl, SchemaType.Source);
                    da.FillLoadOption = System.Data.LoadOption.OverwriteChanges;
                    da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    da.MissingMappingAction = MissingMappingAction.Passthrough;
                    da.Fill(tbl);
                    tbl.AcceptChanges();
                    return tbl;
                }
                catch (IndexOutOfRangeException)
                {
                    // An IndexOutOfRangeException here is reported as the value filter not being
                    // set.
                    if (errors != null)
                    {
                        errors.Add("DataSourceFilterForValues is not set");
                    }
                    return null;
                }
                catch (OleDbException)
                {
                    // Every OleDbException is reported as the lookup column not existing. Other
                    // providers' errors fall through to the general catch with their own message.
                    if (errors != null)
                    {
                        errors.Add(String.Format("column \"{0}\" does not exist in database", props.TBL_DropDownProperties[0].DS_TABLE_COLUMN_NAME));
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    if (errors != null)
                    {
                        errors.Add(ex.Message);
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Makes sure a file-based database named in "Data Source" exists before connecting. Cloud
        /// projects and connection strings that need no file pass straight through.
        /// </summary>
        private void ValidateConnectionString()
        {
            if (IsCloudProject)
            {
                return;
            }

            if (!Common.DB.ConnectionStringUtils.ConnectionStringRequiresExisitingFile(projConnSettings.ConnectionString))
            {
                return;
            }

            Dictionary<string, string> connParams = Common.DB.ConnectionStringUtils.GetParams(projConnSettings.ConnectionString);
            String fileName = connParams["Data Source"];
            if (File.Exists(fileName)) return;

            // In print-server mode nobody is asked and a missing file is an error at once.
            // Otherwise answering No also throws.
            if (Program.PrintServerMode || (UI.Common.UIHelpers.QuestionBox(this, "Database file does not exist. Would you like to locate it?", "Connect to Database", MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1) != DialogResult.Yes))
            {
                throw new Exception("Database file does not exist: " + fileName);
            }

            // Cancelling the file dialog raises CancelCurrentOperationException rather than a
            // plain error, so callers can treat it as a user cancel.
            if (ShowOpenFileBox(Path.GetFileName(connParams["Data Source"]), out fileName) != DialogResult.OK)
            {
                throw new CancelCurrentOperationException();
            }
            // Replace swaps every occurrence of the old path text in the connection string for the
            // chosen file. Only the in-memory settings change here.
            projConnSettings.ConnectionString = projConnSettings.ConnectionString.Replace(connParams["Data Source"], fileName);
        }

        private void ValidateDataSourceScheme()
        {
            if (IsCloudProject)
            {
                return;
            }

            // We don't support configurations in which the database has no primary key
            if (!hasPrimaryKey)
            {
                // hasPrimaryKey is set by LoadPrimaryKey during LoadSchema, so this check is only
                // meaningful after the schema has been loaded.
                throw new Exception("No support for databases with no primary key column");
            }
        }

        /// <summary>
        /// Opens the project's data source in a fixed order. A blank connection string loads
        /// nothing at all.
        /// </summary>
        private void Connect()
        {
            if (StringUtils.IsNullOrWhitespace(projConnSettings.ConnectionString))
            {
                return;
            }
            ValidateConnectionString();
            // loadData is false, so only the schema and primary key are loaded here. The
            // resetCurrentPage value passed in is not used on this path.
            LoadDataSource(true, true, null, false);
            ValidateDataSourceScheme();

            // Data loads only after the primary-key check passes, always starting from page 1 in
            // the form's current paging mode.
            LoadData(true);
        }

        /// <summary>
        /// Prefills the dialog with only the file name part of the old path. fileName stays null
        /// unless the user confirms with OK.
        /// </summary>
        private DialogResult ShowOpenFileBox(String originalFileName, out String fileName)
        {
            fileName = null;
            DialogResult result;
            using (OpenFileDialog openFileBox = new OpenFileDialog())
            {
                openFileBox.FileName = originalFileName;
                result = openFileBox.ShowDialog();
                if (result == DialogResult.OK)
                {
                    fileName = openFileBox.FileName;
                }
            }
            return result;
        }

        /// <summary>
        /// Reloads schema and/or data under a wait cursor. A non-blank first query string is
        /// required. LoadData only starts a background load, so the cursor may be released before
        /// the rows arrive.
        /// </summary>
        private void LoadDataSource(bool reloadSchema, bool resetCurrentPage, PagingMode? pagingMode = null, bool loadData = true)
        {
            logger.Debug("Try to load datasource.");
            using (CursorGuard g = new CursorGuard(Cursors.WaitCursor))
            {
                if (projConnSettings.QueryStrings.Count == 0 || StringUtils.IsNullOrWhitespace(projConnSettings.QueryStrings[0]))
                {
                    throw new Exception("Data source query is not set for this project");
                }
                // The current cell and first visible column are saved so UpdateDataControls can
                // put the user back after rebinding. With no current cell, all three restore
                // values are cleared and nothing is restored.
                if (dataGridView.CurrentCell == null)
                {
                    restoreFirstDisplayColumnIndex = null;
                    restoreColumnIndex = null;
                    restoreRowIndex = null;
                }
                else
                {
                    restoreFirstDisplayColumnIndex = dataGridView.FirstDisplayedScrollingColumnIndex;
                    restoreColumnIndex = dataGridView.CurrentCell.ColumnIndex;
                    restoreRowIndex = dataGridView.CurrentCell.RowIndex;
                }
                if (reloadSchema)
                {
                    logger.Debug("Try to load Schema.");
                    LoadSchema();
                    logger.Debug("After load Schema.");
                }
                if (loadData)
                {
                    logger.Debug("Try to load Data.");
                    LoadData(resetCurrentPage, pagingMode);
                    logger.Debug("After load Data.");
                }
            }
        }

        /// <summary>
        /// Starts a background load of the current page (or all rows) and hands the results to the
        /// form on completion. Cloud and SDK projects return at once. Fields the worker needs are
        /// copied into locals first. The form's paging fields change only inside the Completed
        /// handler, on the form's thread.
        /// </summary>
        private void LoadData(bool resetCurrentPage, PagingMode? pagingMode = null)
        {
            if (IsCloudProject || sdkMode)
            {
                return;
            }

            // With resetCurrentPage the load starts at page 1. Otherwise it keeps the form's page,
            // where -1 asks LoadDataAsync for the last page.
            int totalRowCount = -1, totalPageCount = -1, currentPage = resetCurrentPage ? 1 : this.currentPage, pageSize = this.pageSize;
            string providerName = projConnSettings.ProviderName;
            string connStr = projConnSettings.ConnectionString;
            string baseQuery = projConnSettings.QueryStrings[0];
            DataTable newTbl = new DataTable();
            DbConnection con = null;

            logger.Debug("LoadData BEGIN");
            logger.Debug("    Base query is: " + baseQuery);

            // A database plugin may rewrite the base query before filters, paging and sorting are
            // added to it.
            if (pluginsLoader.DatabasePlugin != null)
            {
                baseQuery = pluginsLoader.DatabasePlugin.UpdateQuery(baseQuery);
                logger.Debug("Base query was modified by Database plugin. New value is: " + baseQuery);
            }

            if (!pagingMode.HasValue)
            {
                pagingMode = this.pagingMode;
            }

            bool enablePaging = pagingMode == PagingMode.Enable;
            var factory = new Common.DbFactoryProvider(providerName);
            var builder = new Common.DbQueryBuilder(baseQuery, projConnSettings.DBType == Common.Enums.DBTypes.mssql2005);
            // The builder is handed to the filter extender before the worker runs, so the count
            // and the fill both see the grid's filters.
            dataGridFilterExtender1.FillQueryBuilder(builder);

            // LoadDataAsync writes con through its out parameter, so the Cancelling handler can
            // close that connection. It is the one used for the schema and count; the final fill
            // runs on a separate adaptor connection.
            var oprLoad = new ComponentOperationDelegate((opr) =>
            {
                LoadDataAsync(out totalRowCount, ref totalPageCount, ref currentPage, pageSize, enablePaging, connStr, newTbl, out con, factory, builder);
            });

            // Set only when a cancel actually closed a connection. It then suppresses applying
            // results and showing error boxes.
            bool cancelled = false;

            oprLoad.Cancelling += (sender, args) =>
            {
                logger.Warn("operation.Cancelling.");
                // Each handler ignores events from an operation that has since been replaced in
                // operationLoadingData. This keeps an older load from overwriting or reporting
                // over a newer one.
                if (sender != operationLoadingData) return;
                if (con != null)
                {
                    logger.Warn("operation.Cancelling = Close connection");
                    con.Close();
                    cancelled = true;
                }
            };

            oprLoad.Completed += (sender, args) =>
            {
                logger.Warn("operation.Completed.");
                if (sender != operationLoadingData) return;
                // BeginInvoke queues the update onto the form's thread, where the grid and the
                // form's fields are touched.
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    logger.Debug("operation.Completed. Invoke CursorGuard.");
                    if (!cancelled)
                    {
                        using (var g = new CursorGuard(Cursors.WaitCursor))
                        {

                            // The worker's page counts, current page and paging mode become the
                            // form's state only here, after success.
                            this.totalPageCount = totalPageCount;
                            this.totalRowCount = totalRowCount;
                            this.currentPage = currentPage;
                            this.pagingMode = pagingMode.Value;

                            lastSelectedRowIndex = -1;

                            try
                            {
                                // duringUpdateDataSource is true while rows are replaced. The
                                // finally resets it even if the merge throws.
                                duringUpdateDataSource = true;
                                if (dtRecords == null)
                                {
                                    SetRecords(newTbl);
                                }
                                else
                                {
                                    // After the first load the same table is cleared and merged
                                    // into instead of replaced. That keeps the grid and binding
                                    // source bound to dtRecords.DefaultView and the TableNewRow
                                    // handler attached.
                                    dtRecords.Rows.Clear();
                                    dtRecords.Merge(newTbl);
                                }
                            }
                            finally
                            {
                                duringUpdateDataSource = false;
                            }

                            logger.Debug("load data: LoadProjectSettingsByCurrentRow");
                            // After the rows change, settings for the current row are reloaded
                            // first, then all views, then the navigator text that reads
                            // totalRowCount and totalPageCount.
                            LoadProjectSettingsByCurrentRow();
                            logger.Debug("load data: After LoadProjectSettingsByCurrentRow");
                            UpdateAllViews();
                            logger.Debug("load data: After UpdateAllViews");
                            UpdateNavigator();
                            logger.Debug("load data: After UpdateNavigator");
                        }
                    }
                }));
            };

            oprLoad.Failed += (sender, args) =>
            {
                logger.Debug("operation.Failed.");
                if (sender != operationLoadingData) return;
                if (!cancelled)
                {
                    logger.Debug("operation.Failed !cancelled");
                    this.BeginInvoke(new MethodInvoker(() =>
                    {
                        // Failed and InternalError show the same message, but only for the live
                        // operation and only when it was not cancelled.
                        UI.Common.UIHelpers.MessageBox(this, "Encountered an internal error during operation: " + args.Err.Message, this.Text, MessageBoxIcon.Error);
                    }));
                }
            };

            oprLoad.InternalError += (sender, args) =>
            {
                if (sender != operationLoadingData) return;
                logger.Debug("operation.InternalError");
                if (!cancelled)
                {
                    this.BeginInvoke(new MethodInvoker(() =>
                    {
                        UI.Common.UIHelpers.MessageBox(this, "Encountered an internal error during operation: " + args.Err.Message, this.Text, MessageBoxIcon.Error);
                    }));
                }

            };

            // Stopped refreshes the paging combo and page size even after a cancel.
            // UpdatePagingModeUI also hides the loading label and progress bar.
            oprLoad.Stopped += (sender, args) =>
            {
                logger.Debug("operation.Stopped.");
                if (sender != operationLoadingData) return;
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    UpdatePagingModeUI();
                    UpdatePageSizeUI();
                }));
            };

            // The new operation is published before the old one is cancelled, so the old
            // operation's handlers already see a different operationLoadingData and drop their
            // events.
            var oprOld = operationLoadingData;
            operationLoadingData = oprLoad;

            if (oprOld != null)
            {
                oprOld.Cancel();
            }

            operationLoadingData.StartAsync();

            logger.Debug("operationLoadingData.StartAsync()");

            // The form's thread waits up to 850 ms. If the load is still running, the loading
            // label and progress bar appear until the Stopped handler hides them.
            if (!operationLoadingData.WaitForCompletion(850))
            {
                logger.Debug("this.progressBarLoading.Visible = true");
                labelLoading.Visible = progressBarLoading.Visible = true;
            }
        }

        /// <summary>
        /// Runs on the background operation in three steps. First the schema query fills newTbl's
        /// columns. Then the count query sets totalRowCount. Finally the builder gets paging or
        /// sorting, and the rows are filled into newTbl. With paging off, totalPageCount keeps the
        /// caller's value of -1.
        /// </summary>
        private void LoadDataAsync(out int totalRowCount, ref int totalPageCount, ref int currentPage, int pageSize, bool enablePaging, string connStr, DataTable newTbl, out DbConnection connection, Common.DbFactoryProvider provider, Common.DbQueryBuilder builder)
        {
            using (connection = provider.GetConnection())
            {
                connection.ConnectionString = connStr;
                connection.Open();

                using (DbCommand cmd = connection.CreateCommand())
                {
                    //The locale must be set to InvariantCulture, so sorting will be consistent no matter the machine's locale.
                    //Previously, we had this line in the DataTable's constructor, but then a bug started manifesting in cloud projects
                    //in which converting a data table to XML (by calling WriteXml) caused the resulting output to have an empty <Result /> element
                    //(only when the client's locale was Hebrew)
                    //Moving the InvariantCulture assignment here fixes this issue:
                    newTbl.Locale = CultureInfo.InvariantCulture;
                    // Binary remoting format only affects how the table serializes, not the query.
                    newTbl.RemotingFormat = SerializationFormat.Binary;
                    cmd.CommandType = CommandType.Text;
                    using (DbDataAdapter dataAdapter = provider.GetDataAdapter(cmd))
                    {
                        // Get Schema
                        cmd.CommandText = builder.GetSchemaQuery();
                        logger.Debug("load data:" + cmd.CommandText);
                        // The schema comes from the builder's schema query, before any count,
                        // paging or sorting is applied to the builder.
                        dataAdapter.FillSchema(newTbl, SchemaType.Source);
                        logger.Debug("load data: After fill schema");

                        // Get Data Count
                        builder.ApplyCountQuery(new DbCommandAdaptorOnDbCommand(provider, cmd));

                        // Execute Query
                        totalRowCount = Convert.ToInt32(cmd.ExecuteScalar());
                        logger.Debug("load data: After ApplyCountQuery");
                        if (enablePaging)
                        {
                            // Pages are rounded up. For example, 95 rows at 20 per page give
                            // ceil(4.75) = 5 pages.
                            totalPageCount = (int)Math.Ceiling((totalRowCount * 1.0) / pageSize);
                        }
                    }
                }
            }
            if (enablePaging)
            {
                // A page of -1 means "last page" and is turned into the page count just computed.
                // For example, it becomes 5 for 95 rows at 20 per page.
                if (currentPage == -1)
                {
                    currentPage = totalPageCount;
                }
                builder.AddPaging(orderByColumnName, orderByASC, currentPage, pageSize);
            }
            else
            {
                // Without paging, Oracle queries get no ORDER BY from the builder. All other types
                // are sorted on orderByColumnName.
                if (projConnSettings.DBType != Common.Enums.DBTypes.oracle)
                {
                    builder.AddSorting(orderByColumnName, orderByASC);
                }
            }

            DbConnectionAdaptor connAdaptor;
            // Paged Access 2003 projects are filled through a DAO adaptor opened on the database
            // file from "Data Source". Every other case uses a provider connection with the same
            // connection string.
            if (projConnSettings.DBType == Common.Enums.DBTypes.access12_2003 && enablePaging)
            {
                Dictionary<string, string> connParams = Common.DB.ConnectionStringUtils.GetParams(projConnSettings.ConnectionString);
                String fileName = connParams["Data Source"];
                connAdaptor = new DbConnectionAdaptorOnDAO(fileName);
            }
            else
            {
                connAdaptor = new DbConnectionAdaptorOnDbConnection(provider, connStr);
            }
            using (connAdaptor)
            {
                using (var cmdAdaptor = connAdaptor.CreateCommand())
                {
                    // The builder now holds the filters plus paging or sorting. The adaptor's
                    // command fills the rows into the table that already has the schema.
                    builder.ApplyQuery(cmdAdaptor);
                    cmdAdaptor.Fill(newTbl);
                }
            }
        }
        /// <summary>
        /// Syncs the paging combo with pagingMode: index 0 for enabled, 1 otherwise. It also hides
        /// the loading indicators. duringUIUpdating is true around the SelectedIndex change and is
        /// reset in finally.
        /// </summary>
        private void UpdatePagingModeUI()
        {
            duringUIUpdating = true;
            try
            {
                toolStripComboBoxPagingMode.SelectedIndex = (pagingMode == PagingMode.Enable) ? 0 : 1;
                labelLoading.Visible = progressBarLoading.Visible = false;
            }
            finally
            {
                duringUIUpdating = false;
            }
        }

        /// <summary>
        /// Builds an empty table with the project's columns and key, makes it dtRecords, and
        /// rebinds the grid. Cloud projects take columns from the manifest fields: "date" fields
        /// become DateTime, all others keep DataColumn's default string type. Their key is the
        /// column mapped from "Member.SSN". Other projects read the schema from the database
        /// through the base query with no filters.
        /// </summary>
        private void LoadSchema()
        {
            string providerName = projConnSettings.ProviderName;
            string connStr = projConnSettings.ConnectionString;
            string baseQuery = projConnSettings.QueryStrings[0];
            DataTable newTbl = new DataTable();

            if (IsCloudProject)
            {
                // Create the columns from the cloudProject config
                foreach (ProjectFieldXml field in cloudProject.Manifest.Fields)
                {
                    DataColumn col = new DataColumn(field.Target);
                    if (field.FieldType == "date")
                    {
                        col.DataType = typeof(DateTime);
                    }

                    newTbl.Columns.Add(col);
                }

                newTbl.PrimaryKey = new DataColumn[] { newTbl.Columns[cloudProject.GetTargetColumnName("Member.SSN")] };
            }
            else
            {
                var factory = new Common.DbFactoryProvider(providerName);
                using (var conn = factory.GetConnection())
                {
                    conn.ConnectionString = connStr;

                    conn.Open();

                    //using - closes the command when it goes out of scope
                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        //The locale must be set to InvariantCulture, so sorting will be consistent no matter the machine's locale.
                        //Previously, we had this line in the DataTable's constructor, but then a bug started manifesting in cloud projects
                        //in which converting a data table to XML (by calling WriteXml) caused the resulting output to have an empty <Result /> element
                        //(only when the client's locale was Hebrew)
                        //Moving the InvariantCulture assignment here fixes this issue:
                        newTbl.Locale = CultureInfo.InvariantCulture;
                        newTbl.RemotingFormat = SerializationFormat.Binary;
                        cmd.CommandType = CommandType.Text;

                        using (DbDataAdapter dataAdapter = factory.GetDataAdapter(cmd))
                        {
                            // The second argument is false here even for SQL Server 2005, since
                            // only the schema query is needed.
                            var builder = new Common.DbQueryBuilder(baseQuery, false);

                            // Get Schema
                            cmd.CommandText = builder.GetSchemaQuery();
                            dataAdapter.FillSchema(newTbl, SchemaType.Source);
                        }
                    }
                }
            }

            // SetRecords disposes the previous table, so after a schema reload dtRecords has
            // columns but no rows until LoadData merges them in.
            SetRecords(newTbl);

            // Binary columns are collected afresh on every schema load, so the list always matches
            // the current table.
            imageColumns.Clear();
            foreach (DataColumn column in dtRecords.Columns)
            {
                if (column.DataType == typeof(byte[]))
                {
                    imageColumns.Add(column);
                }
            }

            // The key must be chosen after the new table is in place, because LoadPrimaryKey reads
            // dtRecords' columns.
            LoadPrimaryKey();

            UpdateDataControls();
        }

        /// <summary>
        /// Rebinds the binding source and grid to the table's default view, then restores the saved
        /// cell position. IgnoreDataSourceChanged and duringDataBinding stay true for the whole
        /// rebinding and are reset in finally.
        /// </summary>
        private void UpdateDataControls()
        {
            try
            {
                duringDataBinding = true;
                bindingSource1.DataSource = dtRecords.DefaultView;
                dataGridFilterExtender1.IgnoreDataSourceChanged = true;
                dataGridView.DataSource = dtRecords.DefaultView;

                // Only restoreColumnIndex is tested, because LoadDataSource always sets or clears
                // all three restore values together.
                if (restoreColumnIndex != null)
                {
                    // A saved row at or past the grid's last row falls back to row 0. For example,
                    // row 9 in a 10-row grid gives 9 >= 9, so the first row is used. The restore
                    // values are then cleared so they apply once.
                    if (restoreRowIndex.Value >= dataGridView.Rows.Count - 1)
                    {
                        restoreRowIndex = 0;
                    }
                    dataGridView.FirstDisplayedScrollingColumnIndex = restoreFirstDisplayColumnIndex.Value;
                    dataGridView.CurrentCell = dataGridView[restoreColumnIndex.Value, restoreRowIndex.Value];

                    restoreColumnIndex = null;
                    restoreRowIndex = null;
                    restoreFirstDisplayColumnIndex = null;
                }
                // With filtering on Enter configured, the filter extender no longer fires on every
                // key.
                dataGridFilterExtender1.RaiseChangedEventOnEveryKey = projConnSettings.ActivateFilteringOnEnter == false;

                this.LoadProjectSettingsByCurrentRow();

                dataGridFilterExtender1.UpdateFilters();
            }
            finally
            {
                dataGridFilterExtender1.IgnoreDataSourceChanged = false;
                duringDataBinding = false;
            }
        }

        /// <summary>
        /// Writes the navigator's position and totals. When paged, the position is the page number
        /// and the count reads like "of 5 Pages, 95 Records". Otherwise it is the 1-based current
        /// row, or "1" with no current row. Delete is enabled only for a current row that is not
        /// the new-row placeholder.
        /// </summary>
        private void UpdateNavigator()
        {
            DataGridViewRow row = dataGridView.CurrentRow;

            if (pagingMode == PagingMode.Enable)
            {
                bindingNavigatorPositionItem.Text = currentPage.ToString();
                bindingNavigatorCountItem.Text = String.Format("of {0} Pages, {1} Records", totalPageCount, totalRowCount);
            }
            else
            {
                bindingNavigatorPositionItem.Text = (row == null) ? "1" : (row.Index + 1).ToString();
                bindingNavigatorCountItem.Text = String.Format("of {0} Records", totalRowCount);
            }

            toolStripSelectedItems.Text = String.Format("{0} Selected Records", dataGridView.SelectedRows.Count);

            bindingNavigatorDeleteItem.Enabled = row != null && !row.IsNewRow;
        }

        /// <summary>
        /// Applies tableSort to the default view and sets header sort glyphs. Every column in
        /// sortedColumns gets the single direction in sortOrder; all other columns are cleared. An
        /// empty tableSort falls back to ascending on the first key column, or on the first table
        /// column when there is no key.
        /// </summary>
        private void SetGridViewSortings()
        {
            if (dtRecords != null)
            {
                int updatedColumnIndex = -1;
                string primKeyName = "";
                object primKeyValue = null;
                if (dataGridView.CurrentCell != null)
                {
                    updatedColumnIndex = dataGridView.CurrentCell.ColumnIndex;
                    primKeyName = primaryKey.Length == 0 ? null : primaryKey[0].ColumnName;
                    primKeyValue = primaryKey.Length == 0 ? null : dataGridView[primKeyName, dataGridView.CurrentCell.RowIndex].Value;
                }
                if (dtRecords.Columns.Count > 0)
                {
                    if (!String.IsNullOrEmpty(tableSort))
                    {
                        try
                        {
                            // If tableSort names something the view cannot sort by, setting Sort
                            // throws and the empty catch leaves the view and glyphs as they stood.
                            dtRecords.DefaultView.Sort = tableSort;
                            foreach (DataGridViewColumn column in dataGridView.Columns)
                            {
                                if (sortedColumns.Contains(column.Name))
                                {
                                    if (sortOrder.Equals("ASC"))
                                    {
                                        dataGridView.Columns[column.Index].HeaderCell.SortGlyphDirection = SortOrder.Ascending;
                                    }
                                    else if (sortOrder.Equals("DESC"))
                                    {
                                        dataGridView.Columns[column.Index].HeaderCell.SortGlyphDirection = SortOrder.Descending;
                                    }
                                }
                                else
                                {
                                    dataGridView.Columns[column.Index].HeaderCell.SortGlyphDirection = SortOrder.None;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            //do nothing
                        }
                    }
                    else
                    {
                        // by default check if primary key column is there and set the sorting to it (ASC)
                        if (primaryKey.Length != 0)
                        {
                            // The column name is bracketed so names with spaces are valid in
                            // DataView sort syntax. The new default is also recorded in tableSort,
                            // sortedColumns and sortOrder, so later saves and glyph updates see
                            // it.
                            tableSort = String.Format("[{0}] ASC", primaryKey[0].ColumnName);
                            if (dataGridView.Columns[primaryKey[0].ColumnName] != null)
                            {
                                dataGridView.Columns[primaryKey[0].ColumnName].HeaderCell.SortGlyphDirection = SortOrder.Ascending;
                            }
                            sortedColumns.Add(primaryKey[0].ColumnName);
                            sortOrder = "ASC";
                        }
                        else if (dtRecords.Columns.Count > 0)
                        {
                            tableSort = String.Format("[{0}] ASC", dtRecords.Columns[0].ColumnName);
                            if (dataGridView.Columns[dtRecords.Columns[0].ColumnName] != null)
                            {
                                dataGridView.Columns[dtRecords.Columns[0].ColumnName].HeaderCell.SortGlyphDirection = SortOrder.Ascending;
                            }
                            sortedColumns.Add(dtRecords.Columns[0].ColumnName);
                            sortOrder = "ASC";
                        }

                        dtRecords.DefaultView.Sort = tableSort;
                    }
                }
            }
        }

        /// <summary>
        /// Strips brackets and " ASC"/" DESC" from a sort string, then splits it on commas. For
        /// example, "[A] ASC,[B] DESC" becomes "A,B" and then ["A","B"]. Names are not trimmed, so
        /// a space after a comma stays at the front of the next name. A null or empty string gives
        /// an empty list.
        /// </summary>
        private List<string> ParseSortedColumnNames(string sortString)
        {
            List<string> sortedColumnNames = new List<string>();
            if (!String.IsNullOrEmpty(sortString))
            {
                string[] sortedColumnNamesArray = Regex.Replace(sortString, @"\]|\[|( ASC)|( DESC)", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string name in sortedColumnNamesArray)
                {
                    sortedColumnNames.Add(name);
                }
            }

            return sortedColumnNames;
        }

        private string ParseFirstSortOrder(string sortString)
        {
            string retVal = String.Empty;
            if (!String.IsNullOrEmpty(sortString))
            {
                // For example, "[Id] DESC,[Name] ASC" splits into "[Id] DESC" and "[Name] ASC".
                // Only the first part is inspected, giving "DESC". A null or empty string returns
                // an empty string.
                string[] colsAndOrders = sortString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (colsAndOrders.Length > 0)
                {
                    // Only the first column's direction, the word that ends it, is used, so a
                    // column name holding "ASC" or "DESC" does not count; a column with no
                    // direction counts as ascending.
                    if (colsAndOrders[0].TrimEnd().EndsWith(" ASC"))
                    {
                        retVal = "ASC";
                    }
                    else if (colsAndOrders[0].TrimEnd().EndsWith(" DESC"))
                    {
                        retVal = "DESC";
                    }
                    else
                    {
                        retVal = "ASC";
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Picks the key columns in a fixed order of preference. A loaded database plugin's names
        /// win, and the project's configured field is then ignored. Otherwise the configured
        /// PrimaryKeyField is used. Failing both, the key FillSchema put on the table is used.
        /// Names that match no column throw. The local primaryKey shadows the field, which is
        /// assigned only at the end.
        /// </summary>
        private void LoadPrimaryKey()
        {
            hasSingleAutoIncPrimaryKey = false;
            DataColumn[] primaryKey = null;

            if (pluginsLoader.DatabasePlugin != null)
            {
                string[] newPrimaryKey = pluginsLoader.DatabasePlugin.GetPrimaryKey();
                if (newPrimaryKey != null && newPrimaryKey.Length > 0)
                {
                    primaryKey = new DataColumn[newPrimaryKey.Length];
                    for (int i = 0; i < newPrimaryKey.Length; i++)
                    {
                        string columnName = newPrimaryKey[i];
                        DataColumn column = dtRecords.Columns[columnName];
                        if (column == null)
                        {
                            throw new Exception("Invalid column name \"" + columnName + "\" returned by database plugin");
                        }
                        primaryKey[i] = column;
                    }
                }
            }
            else
            {
                // There is no plugin...
                // Define the primary key as the column configured in the project's config file
                String projectPrimaryKeyField = projConnSettings.ReservedFieldsMappingConfiguration.PrimaryKeyField;
                if (!String.IsNullOrEmpty(projectPrimaryKeyField))
                {
                    DataColumn column = dtRecords.Columns[projectPrimaryKeyField];
                    if (column == null)
                    {
                        throw new Exception("Invalid project configuration. Primary key refrences a non existant column named " + projectPrimaryKeyField);
                    }
                    primaryKey = new[] { column };
                }
            }

            if (primaryKey == null)
            {
                //Use the data table primary key only if a primary key was not specified inside the project's config
                if (dtRecords.PrimaryKey.Length == 0)
                {
                    // With no key from any source, the key becomes an empty array, hasPrimaryKey
                    // false and ordering falls back to the first column. Connect then stops with
                    // an error for non-cloud projects.
                    this.primaryKey = new DataColumn[0];
                    this.hasPrimaryKey = false;
                    this.orderByColumnName = dtRecords.Columns[0].ColumnName;
                    return;
                }
                primaryKey = dtRecords.PrimaryKey;
            }

            this.primaryKey = primaryKey;
            this.hasPrimaryKey = true;
            // Paging and sorting in LoadDataAsync order by the first key column.
            this.orderByColumnName = primaryKey[0].ColumnName;
            if (this.primaryKey.Length == 1)
            {
                DataColumn column = this.primaryKey[0];
                if (column.AutoIncrement)
                {
                    // A single auto-increment key counts down from -1, so rows added locally get
                    // -1, -2, -3 instead of continuing the database's sequence.
                    column.AutoIncrementStep = -1;
                    column.AutoIncrementSeed = -1;
                    hasSingleAutoIncPrimaryKey = true;
                }
            }
        }

        /// <summary>
        /// Copies the font and colours from gridStyle onto the column-header, row-header and
        /// data-cell default styles of the grid.
        /// </summary>
        private void SetGridStyle()
        {
            dataGridView.ColumnHeadersDefaultCellStyle.Font = gridStyle.ColumnHeader.Font;
            dataGridView.ColumnHeadersDefaultCellStyle.ForeColor = gridStyle.ColumnHeader.ForeColor;
            dataGridView.ColumnHeadersDefaultCellStyle.BackColor = gridStyle.ColumnHeader.BackColor;

            dataGridView.RowHeadersDefaultCellStyle.Font = gridStyle.RowHeader.Font;
            dataGridView.RowHeadersDefaultCellStyle.ForeColor = gridStyle.RowHeader.ForeColor;
            dataGridView.RowHeadersDefaultCellStyle.BackColor = gridStyle.RowHeader.BackColor;

            dataGridView.DefaultCellStyle.Font = gridStyle.DataCell.Font;
            dataGridView.DefaultCellStyle.ForeColor = gridStyle.DataCell.ForeColor;
            dataGridView.DefaultCellStyle.BackColor = gridStyle.DataCell.BackColor;
        }
    }
}
