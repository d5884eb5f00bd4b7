/*
 * Reads a project design file (XML) into cached per-file runtime settings and switches the main
 * form between them, and also loads the form-wide view options kept in the same file.
 * LoadProjectSettingsByFilePath parses a file only on its first full load, building the front and
 * back work panels, connection, printer and plug-in settings. It then makes that entry current and
 * picks the printer and user-settings object for single or multi-design mode. In multi-design mode
 * the row-based loaders map a grid row to a design, through the multiDesignProjects list, before
 * they delegate to it. The other Load* helpers each read one node, fall back to a default when it
 * is missing, and write a form field or control. CleanUI resets that shared state, including the
 * cache of loaded projects, so the next load parses again.
 */
namespace CardProduction
{
    using ZalvaZo.Common;
    using DataImportExport;
    using DataImportExport.Connections;
    using DataImportExport.Formats;
    using DesignerControls;
    using GridViewExtensions;
    using RunTimeControls;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.Odbc;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Common;
    using static Common.Enums;
    using Common.Project;
    using Common.UI;
    using Plugins.Common;
    using UI.Common;
    public sealed partial class FormMain : Form, IProductionProject, IPluginHost, IPrintReport, ICardProductionApp
    {
        private void UpdatePageSizeUI()
        {
            // The flag stays raised while the page-size controls are rewritten, so code that reads
            // duringPageSizeUIUpdating can tell these changes come from here and not from the
            // user; the finally block lowers it even if a setter throws.
            this.duringPageSizeUIUpdating = true;
            try
            {
                // The combo box and its label are shown only when paging is enabled, but the text
                // is refreshed from pageSize in either mode, so it is current when paging is
                // turned on later.
                this.toolStripComboBoxPageSize.Visible = this.pagingMode == PagingMode.Enable;
                this.toolStripComboBoxPageSize.Text = this.pageSize.ToString();
                this.toolStripLabelPageSize.Visible = this.pagingMode == PagingMode.Enable;
            }
            finally
            {
                this.duringPageSizeUIUpdating = false;
            }
        }

        void LoadPrintEPSettings(System.Xml.XmlElement xmlRoot)
        {
            // The leading // makes XPath search the whole document, so the node is found at any
            // depth, not only as a direct child of xmlRoot.
            System.Xml.XmlNode node = xmlRoot.SelectSingleNode("//PrintEPFilePath");
            if (node == null)
            {
                // A missing node clears the path. The toolbar button is not hidden here; CleanUI
                // is what hides it again.
                this.printEPFilePath = null;
                return;
            }
            printEPFilePath = node.InnerText;
            // An empty element leaves printEPFilePath as an empty string and the button as it was;
            // only a non-empty path shows the button.
            if (!string.IsNullOrEmpty(printEPFilePath))
                this.toolStripButtonPrintEP.Visible = true;
        }
        public void LoadProjectSettingsByProjectName(string projectName)
        {
            // Name lookup goes through multiDesignProject, which is used only in multi-design
            // mode, so any other mode is refused with an exception rather than ignored.
            if (!this.isMultiDesignProject)
            {
                throw new InvalidOperationException("Cannot load project settings by project name when not running under multi design mode");
            }
            // The mapped project supplies the design file path, and LoadProjectSettingsByFilePath
            // then parses it or reuses its cached entry.
            BLM.MappedProject project = this.multiDesignProject.GetProjectByName(projectName);
            this.LoadProjectSettingsByFilePath(project.FilePath);
        }

        private void LoadProjectSettingsByCurrentRow()
        {
            // Unlike the by-name variant, this is a silent no-op outside multi-design mode and
            // when the grid has no current row, so it can be called on every row change.
            if (!this.isMultiDesignProject)
            {
                return;
            }

            DataGridViewRow row = this.dataGridView.CurrentRow;
            if (row == null)
            {
                return;
            }

            this.LoadProjectSettingsByRow(row);
        }

        void LoadProjectSettingsByRow(DataGridViewRow row)
        {
            if (!this.isMultiDesignProject)
            {
                return;
            }

            string projectFilePath = null;

            // The row is mapped to a design by its column values; a null result means no mapping
            // rule, default included, matched the row.
            var settings = this.FindSingleProjectSettingsByRow(row);
            if (settings != null)
            {
                projectFilePath = settings.ProjectPath;
            }

            if (projectFilePath == null)
            {
                logger.Debug("Current row has no associated project (even not a default)");
                // in that case even default project does not associated with provided value
                // reset UI and clear current settings

                this.currentWorkPanel = null;
                // Only the panels and runtime settings are cleared; currentProjectSettings,
                // currentProjectPath and the printer keep the values of the last loaded design.
                this.currentBackPanel = null;
                this.CurrentRuntimeProjectSettings = null;
                return;
            }

            this.LoadProjectSettingsByFilePath(projectFilePath);
        }

        // when we select another project, we need
        //    new SmartCardProject
        //    new work-panels (+ back), load settings
        /// <summary>
        /// Loads a new project. Sets SmartCardProject, UI
        /// </summary>
        /// <param name="projectFilePath"></param>
        public void LoadProjectSettingsByFilePath(string projectFilePath, System.Xml.XmlElement hintXmlRoot = null)
        {
            // On a cache hit the whole parsing block is skipped and the method goes straight to
            // making the cached entry current.
            FormMain.RuntimeProjectSettings newRuntimeSettings;
            // Projects are cached by file path, so each design file is parsed only until it first
            // loads in full. Later loads reuse the same panels and settings, and any hintXmlRoot
            // passed then is ignored.
            if (!this.loadedProjects.TryGetValue(projectFilePath, out newRuntimeSettings))
            {
                newRuntimeSettings = new RuntimeProjectSettings();
                newRuntimeSettings.ProjectPath = projectFilePath;

                // A caller that has already parsed the file can pass its root element as
                // hintXmlRoot to avoid a second parse; otherwise the file at projectFilePath is
                // loaded here.
                var xmlRoot = hintXmlRoot;
                if (hintXmlRoot == null)
                {
                    var xmlDoc = new System.Xml.XmlDocument();
                    xmlDoc.Load(projectFilePath);
                    xmlRoot = xmlDoc.DocumentElement;
                }

                // An empty or missing DataSourceProperties setting yields a fresh empty object, so
                // later code can rely on it being non-null.
                var settings = this.GetXmlSetting(xmlRoot, "DataSourceProperties", string.Empty);
                if (string.IsNullOrEmpty(settings))
                {
                    newRuntimeSettings.DataSourceProperties = new DataSourceProperties();
                }
                else
                {
                    newRuntimeSettings.DataSourceProperties = (DataSourceProperties) Enums.DesirializeObject(settings);
                }

                // The front panel must be created before LoadWorkPanelData adds its child controls
                // to it. Both panels must be filled before BindPanelChildValues runs over their
                // Controls collections.
                newRuntimeSettings.Front = this.LoadWorkPanel(xmlRoot);
                this.LoadWorkPanelData(xmlRoot, newRuntimeSettings.Front);
                newRuntimeSettings.Back = this.LoadBackPanel(xmlRoot);
                this.BindPanelChildValues(newRuntimeSettings, newRuntimeSettings.Front.Controls, null);
                // A design without a BackPanel node has a null Back, so binding is done only for
                // the front in that case.
                if (newRuntimeSettings.Back != null)
                {
                    this.BindPanelChildValues(newRuntimeSettings, newRuntimeSettings.Back.Controls, null);
                }

                if (newRuntimeSettings.Front.IsBadge)
                {
                    // note: we're ignoring back here!
                    BLM.ProjectReader reader = new BLM.ProjectReader();
                    // For badge designs the file is read a second time through ProjectReader,
                    // always from projectFilePath even when hintXmlRoot was given, and only the
                    // first card (index 0) is kept.
                    var project = reader.Read(projectFilePath, /* validate: */ true, /* convert toMultiDesign: */ false);
                    newRuntimeSettings.Card = project.GetCard(0);
                }

                newRuntimeSettings.DefaultPrinterName = this.LoadDefaultProjectPrinter(xmlRoot);
                // LoadConnectionSettings throws when the file has no DataSource node, which aborts
                // the load before anything is added to the cache.
                var connectionSettings = this.LoadConnectionSettings(xmlRoot);
                newRuntimeSettings.ConnectionSettings = connectionSettings;
                // Per-design settings are only looked up in multi-design mode, for any design but
                // the external project of a running print EP. In every other case they stay null,
                // and the InetPlug settings come from the project file instead.
                if (this.isMultiDesignProject && !(this.printEPIsRunning && projectFilePath == this.printEPFilePath))
                {
                    // This lookup throws when the path is not in multiDesignProjects, so past this
                    // point in multi-design mode SingleProjectSettings is either null (print EP
                    // config project) or a real entry.
                    newRuntimeSettings.SingleProjectSettings = this.GetSingleProjectSettingsByProjectPath(projectFilePath);
                }
                else
                {
                    newRuntimeSettings.SingleProjectSettings = null;
                }

                if (newRuntimeSettings.SingleProjectSettings != null)
                {
                    // A design with its own per-design entry takes the InetPlug settings from that
                    // entry. Any InetPluginSettings node in the file is then ignored; otherwise
                    // the file value is used, and a value that fails to deserialize gives null
                    // instead of an error.
                    newRuntimeSettings.InetPlug = newRuntimeSettings.SingleProjectSettings.InetPlug;
                }
                else
                {
                    newRuntimeSettings.InetPlug = this.LoadInetPlugSettings(xmlRoot, ignoreErrors: true);
                }

                // Only a fully loaded project goes into the cache, so a file that failed to load
                // is read again when it is next requested.
                this.loadedProjects.Add(projectFilePath, newRuntimeSettings);
                // Count is checked after the Add, so it is 1 only for the first project cached
                // since the last CleanUI; that one becomes the primary project whose printer other
                // designs may share.
                if (this.loadedProjects.Count == 1)
                {
                    this.multiDesignPrimaryProject = newRuntimeSettings;
                }
            }

            // The previous entry is kept because, under print EP, its per-design settings choose
            // the config project below.
            var oldRuntimeSettings = this.currentRuntimeProjectSettings;

            this.CurrentRuntimeProjectSettings = newRuntimeSettings; // set to new
            this.currentProjectPath = projectFilePath;
            // The last-write time of the file is recorded with the path, so it can later be
            // compared with the file on disk.
            this.currentProjectModifiedDate = System.IO.File.GetLastWriteTime(this.currentProjectPath);

            // These fields point at the cached panel instances, so every load of the same design
            // reuses the same controls.
            this.currentWorkPanel = newRuntimeSettings.Front;
            this.currentBackPanel = newRuntimeSettings.Back;
            
            // note: printername is a single property for service
            if (!this.printEPIsRunning && this.isMultiDesignProject && !string.IsNullOrEmpty(this.multiDesignOverwritePrinterName))
            {
                // use overwrite (we can do that because it will not contain dynamic 'Use primary project' value
                this.PrinterName = this.GetSingleProjectSettingsByProjectName(this.multiDesignOverwritePrinterName).PrinterName;
            }
            else if (!this.printEPIsRunning && this.isMultiDesignProject && this.multiDesignUsePrimaryProjectPrinter)
            {
                // primary project always contain static name
                this.PrinterName = this.multiDesignPrimaryProject.DefaultPrinterName;
            }
            else
            {
                // regular print-name or a primary project from single service (can never happen actually)
                this.PrinterName = newRuntimeSettings.DefaultPrinterName;
            }


            // Printer choice, in priority order outside print EP in multi-design mode: first the
            // design named by multiDesignOverwritePrinterName, then the primary project's default
            // printer. In every other case the design's own DefaultPrinterName is used, which is
            // an empty string when the file names none.
            if (this.isMultiDesignProject)
            {
                // first time we're trying to load that project
                // set multi-designer's current work project as regular project settings
                if (this.printEPIsRunning)
                {
                    // get project name from current project settings: we are matching one of the project
                    // according to subset match rules, however for print ep we need to ensure we are always loading this is the config project
                    // otherwise we may end up having requested project with 'Review' triggered option off (from other project), which will cause exception

                    if (oldRuntimeSettings != null && oldRuntimeSettings.SingleProjectSettings != null)
                    {
                        // Under print EP the config project name from the previous settings is
                        // used, not the one matched for this row. Previous settings that were
                        // themselves loaded under print EP have none, and the config project set
                        // then stays current.
                        var projectName = oldRuntimeSettings.SingleProjectSettings.UserSettings; // use config project name (don't run project subset matching)
                        this.multiDesignProjectSettings.SetCurrentProject(projectName);
                    }
                }
                else
                {
                    // SingleProjectSettings is never null on this branch, because outside print EP
                    // the lookup above either found the design's entry or threw.
                    this.CurrentProjectSettings = this.multiDesignProjectSettings;
                    this.multiDesignProjectSettings.SetCurrentProject(newRuntimeSettings.SingleProjectSettings.UserSettings);
                }
            }
            else
            {
                // In single-design mode a new ProjectSettings object is opened from the project
                // path on every call, including cache hits, unlike the cached runtime settings.
                this.CurrentProjectSettings = BLM.ProjectSettings.OpenProduction(newRuntimeSettings.ProjectPath);
            }
        }

        /// <summary>
        /// Wraps currentRuntimeProjectSettings so every change is logged; assigning null is allowed
        /// and is the way LoadProjectSettingsByRow clears the current design.
        /// </summary>
        RuntimeProjectSettings CurrentRuntimeProjectSettings
        {
            get
            {
                return this.currentRuntimeProjectSettings;
            }
            set
            {
                // The null case is handled on its own because value.ProjectPath cannot be read for
                // the log message.
                if (value == null)
                {
                    logger.Debug("Reseting current project settings to NULL");
                    this.currentRuntimeProjectSettings = value;
                    return;
                }
                logger.Debug("Changing current runtime settings to: " + value.ProjectPath);
                this.currentRuntimeProjectSettings = value;
            }
        }

        // for multi service this is just a project name, for single it's filePath+userSettings
        public BLM.ProjectSettings CurrentProjectSettings
        {
            get
            {
                return this.currentProjectSettings;
            }
            set
            {
                // Type and FilePath are read only when value is not null, so assigning null is
                // logged as "null" instead of failing.
                logger.Debug("Changing current user settings to: " + (value == null ? "null" : value.Type + ", " + value.FilePath));
                this.currentProjectSettings = value;
            }
        }

        MultiDesignSingleProjectSettings GetSingleProjectSettingsByProjectPath(string projectPath)
        {
            // Matching is an exact, case-sensitive string comparison on the path, and the first
            // entry that matches wins, so two entries with the same path cannot both be reached.
            foreach (var proj in this.multiDesignProjects)
            {
                if (proj.ProjectPath == projectPath)
                {
                    return proj;
                }
            }

            // this cannot happen normally
            throw new Exception("Project: " + projectPath + " was not found");
        }

        MultiDesignSingleProjectSettings GetSingleProjectSettingsByProjectName(string projectName)
        {
            // Same exact first-match search as by path, but on ProjectName; used both for row
            // mapping and for the printer override name.
            foreach (var proj in this.multiDesignProjects)
            {
                if (proj.ProjectName == projectName)
                {
                    return proj;
                }
            }

            // this cannot happen normally
            throw new Exception("Project: " + projectName + " was not found");
        }

        MultiDesignSingleProjectSettings FindSingleProjectSettingsByColumnValue(string columnValue)
        {
            // Unlike the two Get* lookups, this Find* variant returns null when no entry has the
            // given column value.
            foreach (var proj in this.multiDesignProjects)
            {
                if (proj.ColumnValue == columnValue)
                {
                    return proj;
                }
            }

            return null;
        }

        MultiDesignSingleProjectSettings FindSingleProjectSettingsByRow(DataGridViewRow row)
        {
            MultiDesignSingleProjectSettings ret = null;
            // The row is turned into a dictionary of its cell values, which multiDesignProject
            // matches against its mapping rules to get a project name.
            var rowdict = this.RowToDictionary(row);
            var projectName = this.multiDesignProject.FindMappedProject(rowdict);
            if (projectName != null)
            {
                // A name that mapping returns but that is absent from multiDesignProjects makes
                // this call throw instead of returning null.
                ret = this.GetSingleProjectSettingsByProjectName(projectName);
            }

            return ret;
        }

        private void SetGridSortMode()
        {
            foreach (DataGridViewColumn col in this.dataGridView.Columns)
            {
                // Programmatic mode stops DataGridView from sorting on a header click; columns are
                // sorted only by code, which can still show the sort glyph.
                col.SortMode = DataGridViewColumnSortMode.Programmatic;
            }
        }

        /// <summary>
        /// Checks every data-bound control in one panel and appends a readable message to
        /// bindErrors for each column name that the grid does not have; panelName only prefixes the
        /// messages. Controls are matched by the short type name, so a type with any other name is
        /// skipped without a check.
        /// </summary>
        private void CheckPanelBinding(Control.ControlCollection controls, string panelName, List<string> bindErrors)
        {
            foreach (Control ctrl in controls)
            {
                switch(ctrl.GetType().Name)
                {
                    case "LabelControl":
                        {
                            // label control
                            var lbl = (DesignerControls.LabelControl)ctrl;

                            // The font check runs for every label, whether or not it is bound to
                            // the data source.
                            var fontHelper = new FontsHelper();

                            if (!fontHelper.IsFontInstalled(lbl.Font.OriginalFontName))
                            {
                                bindErrors.Add(string.Format("Font \"{0}\" is not installed", lbl.Font.OriginalFontName));
                            }

                            // Only labels bound to the data source with filter settings are
                            // checked. The column comes from the first TBL_LabelProperties row,
                            // trimmed, so a stored " Name " is checked as "Name".
                            if (lbl.DataSource == Enums.DataSources.DataSource && lbl.DataSourceFilter != null)
                            {
                                var colName = ((DataSourceProperties.TBL_LabelPropertiesRow)lbl.DataSourceFilter.TBL_LabelProperties.Rows[0]).DATA_COLUMN_NAME.Trim();
                                // Columns.Contains tests the grid's column names, so the check
                                // works only after the grid has been bound to the records.
                                if (!this.dataGridView.Columns.Contains(colName))
                                {
                                    if (bindErrors != null)
                                        bindErrors.Add(
                                            string.Format("\"{0}\". Error with label control \"{1}\": column \"{2}\" does not exist in database",
                                            panelName, lbl.Name, colName));
                                }
                            }
                        }
                        break;
                    case "FormTextBoxControl":
                        {
                            // textbox
                            var txt = (DesignerControls.FormTextBoxControl)ctrl;
                            // Text boxes follow the same rule as labels: only the first
                            // label-properties row is checked, and only for data-source-bound
                            // controls.
                            if (txt.DataSource == Enums.DataSources.DataSource && txt.DataSourceFilter != null)
                            {
                                var colName = ((DataSourceProperties.TBL_LabelPropertiesRow)txt.DataSourceFilter.TBL_LabelProperties.Rows[0]).DATA_COLUMN_NAME.Trim();
                                if (!this.dataGridView.Columns.Contains(colName))
                                {
                                    if (bindErrors != null)
                                        bindErrors.Add(
                                            string.Format("\"{0}\". Error with TextBox control \"{1}\": column \"{2}\" does not exist in database",
                                            panelName, txt.Name, colName));
                                }
                            }
                        }
                        break;
                    case "MagneticPathControl":
                        {
                            // magnetic
                            var mag = (DesignerControls.MagneticPathControl)ctrl;
                            if (mag.DataSource == Enums.DataSources.DataSource && mag.DataSourceFilter != null)
                            {
                                // A magnetic control keeps one TBL_MagneticFields row per track,
                                // and its label rows are tied to a track through RelatedId.
                                var tblRecords = mag.DataSourceFilter.TBL_MagneticFields;
                                var tblLabels = mag.DataSourceFilter.TBL_LabelProperties;

                                foreach (DataSourceProperties.TBL_MagneticFieldsRow rec in tblRecords.Rows)
                                {
                                    Enums.MagneticFieldTrack trackNumber = (Enums.MagneticFieldTrack)rec.TRACK_NUMBER;

                                    // DataTable.Select with the filter "RelatedId=" plus the id
                                    // returns the label rows of this track; for id 3 the filter is
                                    // "RelatedId=3".
                                    var rows = (DataSourceProperties.TBL_LabelPropertiesRow[])tblLabels.Select("RelatedId=" + rec.id);
                                    // A track is checked only when it has label rows and the first
                                    // of them is enabled; the enabled flag of the later rows is
                                    // not looked at.
                                    if (rows != null && rows.Length > 0 && rows[0].IS_ENABLED)
                                    {
                                        foreach (var lbl in rows)
                                        {
                                            var colName = lbl.DATA_COLUMN_NAME.Trim();
                                            // The "--- None ---" entry stands for a field with no
                                            // column chosen, so it is not reported as missing.
                                            if (!this.dataGridView.Columns.Contains(colName) && colName != "--- None ---")
                                            {
                                                if (bindErrors != null)
                                                    bindErrors.Add(
                                                        string.Format("\"{0}\". Error with magnetic control \"{1}\": column \"{2}\" does not exist in database",
                                                        panelName, mag.Name, colName));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case "BarCodeControl":
                        {
                            // barcode
                            var brc = (BarCodeControl)ctrl;
                            // Barcode, QR and PDF417 controls are checked exactly like labels,
                            // through the first row of their own label-properties table.
                            if (brc.DataSource == Enums.DataSources.DataSource && brc.DataSourceFilter != null)
                            {
                                var colName = ((DataSourceProperties.TBL_LabelPropertiesRow)brc.DataSourceFilter.TBL_LabelProperties.Rows[0]).DATA_COLUMN_NAME.Trim();
                                if (!this.dataGridView.Columns.Contains(colName))
                                {
                                    if (bindErrors != null)
                                        bindErrors.Add(
                                            string.Format("\"{0}\". Error with barcode control \"{1}\": column \"{2}\" does not exist in database",
                                            panelName, brc.Name, colName));
                                }
                            }
                        }
                        break;
                    case "QRBarCodeControl":
                        {
                            // barcode
                            var brc = (QRBarCodeControl)ctrl;
                            if (brc.DataSource == Enums.DataSources.DataSource && brc.DataSourceFilter != null)
                            {
                                var colName = ((DataSourceProperties.TBL_LabelPropertiesRow)brc.DataSourceFilter.TBL_LabelProperties.Rows[0]).DATA_COLUMN_NAME.Trim();
                                if (!this.dataGridView.Columns.Contains(colName))
                                {
                                    if (bindErrors != null)
                                        bindErrors.Add(
                                            string.Format("\"{0}\". Error with barcode control \"{1}\": column \"{2}\" does not exist in database",
                                            panelName, brc.Name, colName));
                                }
                            }
                        }
                        break;
                    case "PDF417BarCodeControl":
                        {
                            // barcode
                            var brc = (PDF417BarCodeControl)ctrl;
                            if (brc.DataSource == Enums.DataSources.DataSource && brc.DataSourceFilter != null)
                            {
                                var colName = ((DataSourceProperties.TBL_LabelPropertiesRow)brc.DataSourceFilter.TBL_LabelProperties.Rows[0]).DATA_COLUMN_NAME.Trim();
                                if (!this.dataGridView.Columns.Contains(colName))
                                {
                                    if (bindErrors != null)
                                        bindErrors.Add(
                                            string.Format("\"{0}\". Error with barcode control \"{1}\": column \"{2}\" does not exist in database",
                                            panelName, brc.Name, colName));
                                }
                            }
                        }
                        break;
                    case "ImageControl":
                        {
                            var imgControl = (ImageControl) ctrl;
                            // An image keeps only an id in DataSourceFilter2, and a negative id
                            // means no properties are stored. The column name is looked up in the
                            // current data source properties, not in the control itself.
                            if (imgControl.DataSource == Enums.DataSources.DataSource && imgControl.DataSourceFilter2 >= 0)
                            {
                                // The filter quotes the id, for example id='5', and a missing row
                                // just skips the check; see the note below about images with an id
                                // but no saved properties.
                                var rows = this.CurrentDataSourceProperties.TBL_ImageProperties.Select(string.Format("id='{0}'", imgControl.DataSourceFilter2));
                                if (rows.Length > 0)
                                {
                                    var row = (DataSourceProperties.TBL_ImagePropertiesRow) rows[0];
                                    // it could be that image is initialized with id only but no property was saved
                                    // e.g. initialized from plugin or automatically
                                    var colName = row.DS_COLUMN_NAME.Trim();
                                    if (!this.dataGridView.Columns.Contains(colName))
                                    {
                                        if (bindErrors != null)
                                            bindErrors.Add(
                                                string.Format("\"{0}\". Error with image control \"{1}\": column \"{2}\" does not exist in database",
                                                    panelName, imgControl.Name, colName));
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }

        void CheckBackPanelBinding(List<string> bindErrors)
        {
        }
        /// <summary>
        /// Returns printer name
        /// </summary>
        /// <param name="xmlRoot"></param>
        private string LoadDefaultProjectPrinter(System.Xml.XmlElement xmlRoot)
        {
            // The fallback is an empty string, not null, so callers get a string either way; an
            // empty element also gives the fallback.
            var ret = "";
            var defaultPrinterNode = xmlRoot.SelectSingleNode("//DefaultPrinterName");
            if (defaultPrinterNode != null && !string.IsNullOrEmpty(defaultPrinterNode.InnerText))
            {
                // The element holds a serialized object, not plain text, so its content is passed
                // through DesirializeObject and cast to string.
                ret = (string)Enums.DesirializeObject(defaultPrinterNode.InnerText);
            }

            return ret;
        }

        private void LoadImageCompression(System.Xml.XmlElement xmlRoot)
        {
            var node = xmlRoot.SelectSingleNode("//ImageCompression");
            // A missing or empty ImageCompression node gives a default ImageCompression instance,
            // so the field is always assigned.
            this.imageCompression = node != null && !string.IsNullOrEmpty(node.InnerText) ?
                                            (ImageCompression)Enums.DesirializeObject(node.InnerText.Trim()) :
                                            new ImageCompression();
        }

        private void LoadSpoolEmptyTimeout(System.Xml.XmlElement xmlRoot)
        {
            var node = xmlRoot.SelectSingleNode("//SpoolEmptyTimeout");
            // The timeout falls back to 60 when the node is missing or empty. Text that is not a
            // whole number makes int.Parse throw, and the error is not caught here.
            this.spoolEmptyTimeout = node != null && !string.IsNullOrEmpty(node.InnerText) ?
                                            int.Parse(node.InnerText.Trim()) : 60;
        }

        private void LoadRightToLeftSetting(System.Xml.XmlElement xmlRoot)
        {
            // The current culture's text direction is the default, and the file overrides it only
            // with a parseable true or false.
            this.isRightToLeftSetting = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft;
            var node = xmlRoot.SelectSingleNode("//RightToLeft");
            if (node == null)
                return;

            bool isRightToLeft;
            // For a missing node or unparseable text the field keeps the culture value, but the
            // split container's RightToLeft is not changed; it is set only when the file gives a
            // valid value.
            if (!bool.TryParse(node.InnerText.Trim(), out isRightToLeft))
                return;

            this.isRightToLeftSetting = isRightToLeft;

            this.splitContainerMain.RightToLeft = isRightToLeftSetting ? RightToLeft.Yes : RightToLeft.No;
        }

        private void LoadSaveSorting(System.Xml.XmlElement xmlRoot)
        {
            var node = xmlRoot.SelectSingleNode("//SaveSorting");
            // bool.TryParse sets its out argument to false when it fails, so unparseable text also
            // turns saving of the sort order off.
            if (node == null)
                this.isSaveSorting = false;
            else
                bool.TryParse(node.InnerText.Trim(), out this.isSaveSorting);
        }

        private void LoadExportOptions(System.Xml.XmlElement xmlRoot)
        {
            var node = xmlRoot.SelectSingleNode("//ExportOptions");
            // Without a stored value the defaults are built from the project path without its
            // extension, so "dir/card.xml" gives "dir/card". This needs currentProjectPath to be
            // set first, by loading a project.
            this.exportOptions =
                node != null && !string.IsNullOrEmpty(node.InnerText) ? (ExportOptions)Enums.DesirializeObject(node.InnerText.Trim()) : ExportOptions.CreateDefault(Path.Combine(Path.GetDirectoryName(this.currentProjectPath), Path.GetFileNameWithoutExtension(this.currentProjectPath)));
        }

        private InetPlugSettings LoadInetPlugSettings(System.Xml.XmlElement xmlRoot, bool ignoreErrors)
        {
            var node = xmlRoot.SelectSingleNode("//InetPluginSettings");
            // A missing or empty node means the project has no plug-in settings, and null is
            // returned.
            if (node == null || string.IsNullOrEmpty(node.InnerText))
            {
                return null;
            }

            try
            {
                // NOTE:
                // for multi service, this setting contain all plug-ins (facad mode)
                // for production, this setting contain and instantiate an single plug-in
                return (InetPlugSettings)Enums.DesirializeObject(node.InnerText);
            }
            catch (Exception)
            {
                // With ignoreErrors a value that cannot be deserialized yields null, as if the
                // setting were missing; otherwise the original exception propagates.
                if (!ignoreErrors)
                    throw;
            }

            return null;
        }

        private void LoadFormView(System.Xml.XmlElement xmlRoot)
        {
            // The logged-in user, which may be null, decides below whether the form fields can be
            // edited.
            BLM.UserDetails user = BLM.LoginService.Instance.User;
            // EP need to have it because we're calling refresh at the end regardless its existence
            var frmView = xmlRoot.SelectSingleNode("//FormView");
            if (frmView != null)
            {
                // The design surface node holds the form's own appearance, and the five properties
                // are copied to formPanel through TypeDescriptor, the same way the designer stores
                // them.
                var formSurfaceNode = xmlRoot.SelectSingleNode("//FormView/Control[@type = \"DesignerServicesImpl.FormDesignSurfaceImpl\"]");
                if (formSurfaceNode != null)
                {
                    PropertiesCollection settings = Enums.LoadProperties(formSurfaceNode);
                    if (settings != null)
                    {
                        var props = TypeDescriptor.GetProperties(this.formPanel);
                        props["BackColor"].SetValue(this.formPanel, settings["BackColor"]);
                        props["BackgroundImage"].SetValue(this.formPanel, settings["BackgroundImage"]);
                        props["BackgroundImageLayout"].SetValue(this.formPanel, settings["BackgroundImageLayout"]);
                        props["EmbeddedResource"].SetValue(this.formPanel, settings["EmbeddedResource"]);
                        props["BackgroundImagePath"].SetValue(this.formPanel, settings["BackgroundImagePath"]);
                    }
                }

                // When the background is not an embedded resource it is loaded from
                // BackgroundImagePath; any failure is swallowed and leaves whatever background was
                // already set.
                if (!this.formPanel.EmbeddedResource)
                {
                    // load pictures from files
                    try
                    {
                        if (!string.IsNullOrEmpty(this.formPanel.BackgroundImagePath))
                        {
                            // Image.FromFile keeps the file open while the image lives, so the
                            // pixels are copied into a new Bitmap and the original is disposed,
                            // which frees the file.
                            using (var img = System.Drawing.Image.FromFile(this.formPanel.BackgroundImagePath)) // it's locking the file
                            {
                                this.formPanel.BackgroundImage = new Bitmap(img);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // some UT tests
                    }
                }

                // Every other control under FormView becomes a runtime control on formPanel, in
                // document order.
                var formElementNodes = xmlRoot.SelectNodes("//FormView/Control[@type != \"DesignerServicesImpl.FormDesignSurfaceImpl\"]");
                if (formElementNodes != null)
                {
                    foreach (System.Xml.XmlNode node in formElementNodes)
                    {
                        var ctrl = Enums.LoadRunTimeControl(node);                        

                        if (ctrl.GetType() == typeof(RunTimeTextBoxControl))
                        {
                            var rt = (RunTimeTextBoxControl) ctrl;
                            // A text box stays read-only if the form already made it so; with no
                            // user logged in the form setting alone decides.
                            if (user != null)
                            {
                                // in case when it is not set by form properties
                                rt.ReadOnly = rt.ReadOnly || !user.CanEditRecords;
                            }    
                        }
                        if (ctrl.GetType() == typeof(RunTimeDropDownControl))
                        {
                            var ddl = (RunTimeDropDownControl)ctrl;
                            // A drop-down is enabled when there is no user or the user may edit
                            // records; any Enabled value loaded with the control is overwritten.
                            ddl.Enabled = user == null || user.CanEditRecords;
                        }

                        this.formPanel.Controls.Add(ctrl);
                    }
                }
            }

        }

        private BackWorkPanel LoadBackPanel(System.Xml.XmlElement xmlRoot)
        {
            BackWorkPanel ret = null;
            // The back panel is optional: without a BackWorkPanel node, null is returned and the
            // caller skips binding it.
            var backPanelNode = xmlRoot.SelectSingleNode("//BackPanel/Control[@type=\"DesignerControls.BackWorkPanel\"]");
            if (backPanelNode != null)
            {
                ret = (BackWorkPanel)Enums.LoadControl(backPanelNode);
                // The panel gets a generated name from its type name instead of the name stored in
                // the file.
                ret.Name = this.GetItemName(ret.GetType().Name);
                var controlNodes = xmlRoot.SelectNodes("//BackPanel/Control[@type != \"DesignerControls.BackWorkPanel\"]");
                foreach (System.Xml.XmlNode node in controlNodes)
                {
                    // Design-time controls are created with this.host. Passing false for updating
                    // the UI keeps AddWorkObject from refreshing the designer while the panel is
                    // built.
                    var control = Enums.LoadDesignTimeControl(node, this.host, /*stream: */false);

                    // ReinitTree is run when design panel is shown
                    this.AddWorkObject(ret, control, control.GetType().Name, null, false, ActiveWorkPanel.BACK_PANEL);
                }
            }

            return ret;
        }

        private void LoadWorkPanelData(System.Xml.XmlElement xmlRoot, WorkPanel panel)
        {
            // All FrontPanel controls except the WorkPanel node itself are added to the panel that
            // LoadWorkPanel created.
            var controlNodes = xmlRoot.SelectNodes("//FrontPanel/Control[@type != \"DesignerControls.WorkPanel\"]");
            foreach (System.Xml.XmlNode node in controlNodes)
            {
                    var control = Enums.LoadDesignTimeControl(node, this.host, /*stream: */false);
                    // Smart card controls are still added but made invisible, for the reason given
                    // in the note below.
                    if (control.GetType() == typeof(DesignerControls.SmartCardControl))
                    {
                        // for SKDemo only: smartCard is partially connected to Controls tree (it is added in the code as it's demo only)
                        // we should not add it as it will conflict with actually used control from BadgeLanguage.pc
                        control.Visible = false;
                    }

                    this.AddWorkObject(panel, control, control.GetType().Name, null, /*update UI*/false, ActiveWorkPanel.FRONT_PANEL);
            }
        }

        private ProjectConnectionSettings LoadConnectionSettings(System.Xml.XmlElement xmlRoot)
        {
            // Unlike the other settings, a missing DataSource node is an error and stops the
            // project load; an empty node gives default connection settings.
            var node = xmlRoot.SelectSingleNode("//DataSource");
            if (node == null)
            {
                throw new Exception("Unable to load data source settings");
            }

            var ret = !string.IsNullOrEmpty(node.InnerText.Trim()) ?
                                            (ProjectConnectionSettings)Enums.DesirializeObject(node.InnerText.Trim()) :
                                            new ProjectConnectionSettings();
            logger.DebugFormat("Connection settings: {0}", ret != null ? "<configured>" : "<not configured>");
            return ret;
        }

        private void LoadGridStyle(System.Xml.XmlElement xmlRoot)
        {
            var node = xmlRoot.SelectSingleNode("//GridStyle");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                this.gridStyle = (GridStyle)Enums.DesirializeObject(node.InnerText.Trim());
            }
            else
            {
                this.gridStyle = new GridStyle();
            }
        }

        private void LoadCameraSettings(System.Xml.XmlElement xmlRoot)
        {
            // Each camera setting changes its field only when its node has text, so a missing node
            // keeps the previous value. Non-boolean text makes bool.Parse throw.
            var node = xmlRoot.SelectSingleNode("//AllowTwain");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                this.isTwainEnable = bool.Parse(node.InnerText.Trim());
            }

            node = xmlRoot.SelectSingleNode("//AllowWebCam");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                this.isWebCamEnable = bool.Parse(node.InnerText.Trim());
            }

            node = xmlRoot.SelectSingleNode("//F6CameraDefaultAction");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                this.f6DefaultAction = node.InnerText.Trim();
            }

            // The toolbar buttons follow the two flags whether they came from this file or from
            // earlier state.
            this.toolStripButtonWebCam.Enabled = this.isWebCamEnable;
            this.toolStripDropDownButtonTwain.Enabled = this.isTwainEnable;

            // Only the exact text "WebCam" maps F6 to the web camera. Any other value, or no value
            // at all, maps it to TWAIN; the key definition is added again on each call.
            if (this.f6DefaultAction == "WebCam")
            {
                ShortcutsManager.Instance.AddKeyDefinition(Keys.F6, new ShortcutEventHandler(key =>
                {
                    this.RunWebCam();
                    return true;
                }));
            }
            else
            {
                ShortcutsManager.Instance.AddKeyDefinition(Keys.F6, new ShortcutEventHandler(key =>
                {
                    this.RunTwain(true);
                    return true;
                }));
            }
        }

        private void LoadViewSettings(System.Xml.XmlDocument xml)
        {
            // SplitterPosition is stored as a fraction of the split container height and parsed
            // with the invariant culture, so "0.5" reads the same in every locale. A bad value
            // here, or a bad ViewMode, throws outside the try below.
            double splitterPosition = double.Parse(this.GetXmlSetting(xml, "SplitterPosition", "0.5"), CultureInfo.InvariantCulture);
            this.viewMode = (ProductionViewMode)Enum.Parse(typeof(ProductionViewMode), this.GetXmlSetting(xml, "ViewMode", "JustGridAndForm"));
            try
            {
                // The distance is the fraction times the container height, clamped to 0 and the
                // form height: 0.5 with a 600-pixel container gives 300.
                this.splitContainerMain.SplitterDistance = Math.Min(this.Height, Math.Max(0, (int)(splitterPosition * this.splitContainerMain.Height)));
                // JustGrid collapses Panel1 and JustForm collapses Panel2; any other mode shows
                // both.
                this.splitContainerMain.Panel1Collapsed = this.viewMode == ProductionViewMode.JustGrid;
                this.splitContainerMain.Panel2Collapsed = this.viewMode == ProductionViewMode.JustForm;

                var orders = this.GetXmlSetting(xml, "ColumnsOrders", "");
                var widths = this.GetXmlSetting(xml, "ColumnsWidths", "");
                // Column orders and widths are serialized dictionaries keyed by string. An empty
                // setting gives null, which callers must treat as no saved layout.
                this.columnsOrders = !string.IsNullOrEmpty(orders) ? (Dictionary<string, int>)Enums.DesirializeObject(orders) : null;
                this.columnsWidths = !string.IsNullOrEmpty(widths) ? (Dictionary<string, int>)Enums.DesirializeObject(widths) : null;
            }
            catch (Exception)
            {
            }
        }

        private string GetXmlSetting(System.Xml.XmlDocument xml, string name, string defaultValue)
        {
            // A document with no root element is rejected with an exception rather than passed on
            // as a null root.
            var xmlRoot = xml.DocumentElement;
            if (xmlRoot == null)
            {
                throw new Exception("Invalid project file");
            }

            return this.GetXmlSetting(xmlRoot, name, defaultValue);
        }

        private string GetXmlSetting(System.Xml.XmlElement xmlRoot, string name, string defaultValue)
        {
            // A Settings element is needed to run the second search. Because the pattern passed to
            // it starts with //, that search still covers the whole document, not only the
            // Settings subtree.
            var settingsNode = xmlRoot.SelectSingleNode("//Settings");
            var node = settingsNode.SelectSingleNode(string.Format("//{0}", name));
            var ret = defaultValue;
            if (node != null)
            {
                // InnerText is returned as-is, so an element that exists but is empty gives an
                // empty string, not the default; callers such as LoadViewSettings then check for
                // empty themselves.
                ret = node.InnerText;
            }

            return ret;
        }

        private WorkPanel LoadWorkPanel(System.Xml.XmlElement xmlRoot)
        {
            // The front panel node is expected in every design; LoadWorkPanelData later fills the
            // panel returned here.
            var panelNode = xmlRoot.SelectSingleNode("//FrontPanel/Control[@type=\"DesignerControls.WorkPanel\"]");
            var ret = (WorkPanel)Enums.LoadControl(panelNode);
            // As with the back panel, the stored name is replaced by one generated from the type
            // name.
            ret.Name = this.GetItemName(ret.GetType().Name);
            return ret;
        }

        private void CleanUI()
        {
            // have to run this in order to unbind all controls
            // to be able to update
            // it could be avoided by holing a mapped property as well

            try
            {
                // The flag stays raised during the whole reset and is lowered in finally, so code
                // that reads duringCleanUI can tell changes made here from user actions even if a
                // step throws.
                this.duringCleanUI = true;

                // to get rid of bindings
                this.UnbindFormViewControls();

                this.ClearFilters();

                this.previewWindow.Hide(); // just hide, so we can restore window size
                this.printStatusWindow.ClearReport();
                this.toolWindowsManager.CloseWindow<FormSaveImage>();
                this.projConnSettings = null;
                this.projectName = null;
                this.currentProjectPath = null;
                this.currentProjectModifiedDate = DateTime.MinValue;
                this.cloudProject = null;
                this.sdkMode = false;

                // Clearing formPanel removes the runtime controls that LoadFormView added, and the
                // background is reset so the next form starts from system colours.
                this.formPanel.Controls.Clear();

                this.formPanel.BackgroundImage = null;
                this.formPanel.BackgroundImageLayout = ImageLayout.None;
                this.formPanel.BackgroundImagePath = null;
                this.formPanel.BackColor = SystemColors.Control;

                // Panel1 is emptied and formPanel put back, so it is again the only control there.
                this.splitContainerMain.Panel1.Controls.Clear();
                this.splitContainerMain.Panel1.Controls.Add(this.formPanel);

                this.dataGridView.DataSource = null;

                this.currentWorkPanel = null;
                this.currentBackPanel = null;

                // multi design state
                this.loadedProjects.Clear();
                this.multiDesignProject = null;
                this.isMultiDesignProject = false;
                this.multiDesignFile = null;
                this.multiDesignProjectSettings = null;

                this.SetRecords(null);

                this.bindingSource1.DataSource = null;


                this.splitContainerMain.Panel1Collapsed = false;
                this.splitContainerMain.Panel2Collapsed = false;
                // Project commands are disabled until a new project is loaded; both split panels
                // are shown again whatever the previous view mode was.
                this.EnableProjectControls(false);

                this.bindingNavigatorCountItem.Text = "";
                this.bindingNavigatorPositionItem.Text = "";

                // The print EP button and path are reset here, because LoadPrintEPSettings only
                // ever shows the button.
                this.toolStripButtonPrintEP.Visible = false;
                this.printEPFilePath = null;
            }
            finally
            {
                this.duringCleanUI = false;
            }
        }       
    }
}
