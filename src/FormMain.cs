/*
 * Main window for entering and printing card records: the loaded project's rows sit in a DataTable
 * shown both in a grid and in a runtime form panel, and the window coordinates the print, preview,
 * status and search windows around them. The constructor only builds the designer controls; Init
 * must run next to wire dependency injection, the optional print server, the tool windows, the
 * idle-time toolbar refresh, the search timer, the plugins, the shortcuts and the license check,
 * and Load then authenticates. While records are edited, a set of flags records whether the form
 * view or the grid is adding or editing and whether values changed. The form panel's control
 * handlers set those flags, push control values into the grid's current row and, when focus leaves
 * the panel, either commit or cancel the pending edit.
 */
using AForge.Imaging;
using BL;
using BLM;
using Common;
using static Common.Enums;
using Common.Licensing;
using Common.Project;
using CardPrinter.Preview;
using CardProduction.Properties;
using ZalvaZo.Cloud.BL;
using ZalvaZo.Common;
using DataGridViewEx;
using DataImportExport;
using DesignerControls;
using GridViewExtensions;
using log4net;
using Plugins.Common;
using ProductionPrintLog;
using CardPrinter;
using RunTimeControls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using CardProduction.PrintingServer;
namespace CardProduction
{
    public sealed partial class FormMain : Form, IProductionProject, IPluginHost, IPrintReport, UI.Common.ICardProductionApp
    {
        /// <summary>
        /// Projects kept by string key; Init creates it empty, so it is null until Init has run.
        /// </summary>
        private Dictionary<string, RuntimeProjectSettings> loadedProjects;

        /// <summary>
        /// Settings of the project that is active at run time; null until a project is chosen.
        /// </summary>
        private RuntimeProjectSettings currentRuntimeProjectSettings = null;

        private string currentProjectPath = string.Empty;
        private WorkPanel currentWorkPanel;
        private BackWorkPanel currentBackPanel;

        /// <summary>
        /// Init points this at the form panel when the split container's second panel is collapsed
        /// and at the grid otherwise.
        /// </summary>
        private Control currentFormViewControl = null;

        private DateTime currentProjectModifiedDate;

        private bool isTwainEnable = true;
        private bool isWebCamEnable = false;
        /// <summary>
        /// Action tied to F6; it starts as the Twain value, matching isTwainEnable being true and
        /// isWebCamEnable false.
        /// </summary>
        private string f6DefaultAction = "Twain";

        private CloudProject cloudProject = null;

        private ProjectSettings currentProjectSettings;

        private bool sdkMode = false;
        private string searchWord = string.Empty;

        /// <summary>
        /// Starts at -1 rather than 0.
        /// </summary>
        private int imageAutoNumber = -1;
        private string projectName = string.Empty;
        private int controlID;
        private Common.ProjectConnectionSettings projConnSettings;
        private Common.GridStyle gridStyle;
        private FormPrintSettings printSettingsDialog;
        private FormPrintStatus printStatusWindow;
        /// <summary>
        /// Records of the loaded project, shared by the grid, the form panel and the edit logic;
        /// formPanel_Enter treats null the same as an empty table.
        /// </summary>
        private DataTable dtRecords;

        /// <summary>
        /// Created in Init; because SynchronizingObject is this form, Elapsed runs on the UI thread
        /// and can touch controls directly.
        /// </summary>
        private System.Timers.Timer searchTimer;

        private bool clearSearchWord;

        private string printerName;

        private MultiDesignProject multiDesignProject;
        private bool isMultiDesignProject;
        private List<string> multiDesignAvailableValues;
        private string multiDesignFile = string.Empty;
        private bool multiDesignUsePrimaryProjectPrinter = true;
        private bool multiDesignUsePrimaryProjectUpdatePrintColumnName = true;
        private RuntimeProjectSettings multiDesignPrimaryProject = null;
        private string multiDesignOverwritePrinterName = null;
        private string multiDesignOverwriteColumn = null;
        private List<MultiDesignSingleProjectSettings> multiDesignProjects = null;
        private MultiProjectSettings multiDesignProjectSettings = null;
        private PluginsLoader pluginsLoader;

        private Common.ImageCompression imageCompression;

        private RemoteCam.FormCanonMain frmRemoteCam;

        private List<Common.Enums.ProductionExternalDialogs> openDialogs;

        private ProductionLogWriter logWriter;

        private FormSearch searchForm;

        /// <summary>
        /// Created in Init in the signaled state, so a wait on it does not block until something
        /// resets it.
        /// </summary>
        private ManualResetEvent updateEvent;

        private bool hasPrimaryKey;
        private bool hasSingleAutoIncPrimaryKey;
        private DataColumn[] primaryKey = null;

        /// <summary>
        /// Design surface built in Init over serviceContainer; the designer host is taken from it
        /// as a service.
        /// </summary>
        private DesignSurface DSurf = null;
        private IServiceContainer serviceContainer = null;
        private IDesignerHost host = null;

        private ExportOptions exportOptions = null;

        private RecentProjects recentProjects;

        private bool isDataBinded = true;

        /// <summary>
        /// Shortcut to the application's default settings object, read with the same instance as
        /// Properties.Settings.Default.
        /// </summary>
        private CardProduction.Properties.Settings settings = CardProduction.Properties.Settings.Default;

        private PreviewDialog previewWindow;

        private RecentProjectsStorage recentProjectsStorage;

        private bool isRightToLeftSetting = false;

        private bool isSaveSorting = false;
        private string tableSort;
        private List<string> sortedColumns;
        private string sortOrder;
        private Dictionary<string, int> columnsOrders;

        private Dictionary<string, int> columnsWidths;

        private Common.Project.ProductionViewMode viewMode = ProductionViewMode.GridView;

        private ToolWindowsManager toolWindowsManager;

        private BackgroundWorker printWorker = new BackgroundWorker();

        private Control lastControl = null;
        private IRunTimeControl lastFocusedControlInsideFormView = null;

        /// <summary>
        /// Form-view edit flags: formViewEditing is set on a value change of an existing row, and
        /// formViewAdding marks a new row; ClearUIStates resets both.
        /// </summary>
        private bool formViewEditing = false;
        private bool formViewAdding = false;

        /// <summary>
        /// Grid counterparts of the form-view edit flags, also reset by ClearUIStates.
        /// </summary>
        private bool gridViewAdding = false;
        private bool gridViewEditing = false;

        /// <summary>
        /// The during* flags mark an operation in progress so that handlers it triggers can tell;
        /// for example cntr_ValueChanged returns early while duringFormViewUpdate is set.
        /// </summary>
        private bool duringAddingNewRecord = false;
        private bool duringUpdateDataSource = false;
        private bool duringUpdateAllViews = false;
        private bool duringFormViewUpdate = false;
        private bool duringGridViewUpdate = false;
        private bool duringLoadPreviewDialogSettings = false;
        private bool duringApplyPrintStatusWindowSettings = false;
        private bool duringCleanUI = false;

        private bool printJobIsRunning = false;
        private bool printCancellationPending = false;

        /// <summary>
        /// Set by any user change of a form-panel control; cntr_Validating and formPanel_Validating
        /// do nothing for a row while it is false.
        /// </summary>
        private bool hasChanges = false;

        /// <summary>
        /// Set only for the body of CancelChanges and cleared in a finally, so it is false again
        /// even if the cancel throws.
        /// </summary>
        private bool duringCancelChanges = false;

        private bool duringDeleteRows = false;

        private bool duringClearFilters = false;

        private bool duringTwain = false;

        private List<DataColumn> imageColumns = new List<DataColumn>();
        private List<string> currentRowBadImageColumns = new List<string>();
        /// <summary>
        /// An int rather than a bool.
        /// </summary>
        private int suspendLoadImageUpdate = 0;
        private bool ignoreUpdateAllViews = false;
        private int ignoreUpdatePreview = 0;

        private bool isCommitting = false;

        private string photoColumn = string.Empty;
        private string oldPhotoValue = string.Empty;

        /// <summary>
        /// Built with the field so it is never null; Init docks it to fill and adds it to the split
        /// container's first panel.
        /// </summary>
        private readonly RunTimeFormPanel formPanel = new RunTimeFormPanel();

        /// <summary>
        /// True while focus is inside the form panel, kept by its Enter and Leave handlers;
        /// CancelChanges reads it to decide whether to move focus away.
        /// </summary>
        private bool formPanelEntered = false;

        private bool forceExit = false;

        private int spoolEmptyTimeout = 0;

        private int printPageNumber = 0;

        #region - Paging -

        /// <summary>
        /// Current page number, starting at 1.
        /// </summary>
        private int currentPage = 1;
        private int pageSize = 20;
        private int totalRowCount = -1;
        private int totalPageCount = -1;

        private string orderByColumnName = null;
        private bool orderByASC = true;

        /// <summary>
        /// Starts disabled, while Init selects index 0 of the paging combo, the item holding
        /// PagingMode.Enable.
        /// </summary>
        private PagingMode pagingMode = PagingMode.Disable;
        private bool duringUIUpdating = false;
        private bool duringPageSizeUIUpdating = false;
        private int lastSelectedRowIndex = -1;

        #endregion - Paging -

        private bool exitApplicationCancelled = false;

        private PrintJobMode printJobControlMode = PrintJobMode.PrintString;

        private bool confirmBoxesEnabled;

        private string printEPFilePath = null;
        private bool printEPIsRunning = false;

        #region - Async Data Loading -

        private bool duringDataBinding = false;

        private ComponentOperationDelegate operationLoadingData = null;

        #endregion - Async Data Loading -

        #region - Layout Settings -

        private FormWindowState lastWindowStateBeforeMinimized;

        #endregion - Layout Settings -

        private readonly ILog logger = Logger.Instance;

        public FormPrintSummary formPrintSummary;

        #region Autonumber backup/restore

        private int? restoreFirstDisplayColumnIndex = null;
        private int? restoreColumnIndex = null;
        private int? restoreRowIndex = null;

        #endregion Autonumber backup/restore

        #region Controls

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.BindingNavigator bindingNavigator;
        private System.Windows.Forms.ToolStripLabel bindingNavigatorCountItem;
        private System.Windows.Forms.ToolStripSeparator bindingNavigatorSeparator;
        private System.Windows.Forms.ToolStripTextBox bindingNavigatorPositionItem;
        private System.Windows.Forms.ToolStripSeparator bindingNavigatorSeparator1;
        private System.Windows.Forms.ToolStripSeparator bindingNavigatorSeparator2;
        private System.Windows.Forms.MenuStrip menuStripMain;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemFile;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator recentProjectsToolStripSeparator;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTools;
        private System.Windows.Forms.ToolStripMenuItem customizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.BindingSource bindingSource1;
        private System.Windows.Forms.OpenFileDialog openProjectFileDialog;
        private System.Windows.Forms.PrintDialog printDialog1;
        private System.Windows.Forms.PageSetupDialog psd;
        private System.Windows.Forms.ToolStripMenuItem toolStripPageSetup;
        private System.Windows.Forms.OpenFileDialog openMultiDesignDialog;
        private System.Windows.Forms.ToolStripMenuItem autoNumberOptionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportDataToExcelToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog saveExcelFileDialog;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStrip toolStripImages;
        private System.Windows.Forms.ToolStripButton bindingNavigatorAddNewItem;
        private System.Windows.Forms.ToolStripButton bindingNavigatorMoveFirstItem;
        private System.Windows.Forms.ToolStripButton bindingNavigatorMovePreviousItem;
        private System.Windows.Forms.ToolStripButton bindingNavigatorMoveNextItem;
        private System.Windows.Forms.ToolStripButton bindingNavigatorMoveLastItem;
        private System.Windows.Forms.ToolStripButton bindingNavigatorDeleteItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openMultiDesignToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printPreviewToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButtonLoadImage;
        private System.Windows.Forms.ToolStripButton toolStripButtonImagePropertie;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem recentProjectsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemPrintOptions;
        private System.Windows.Forms.ToolStripMenuItem windowsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printStatusToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemEdit;
        private System.Windows.Forms.ToolStripMenuItem searchToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cancelPrintingToolStripMenuItem;
        private GridViewExtensions.DataGridFilterExtender dataGridFilterExtender1;
        private System.Windows.Forms.SplitContainer splitContainerMain;
        private System.Windows.Forms.ToolStripButton toolStripButtonCommit;
        private System.Windows.Forms.ToolStripButton toolStripButtonUndo;
        private System.Windows.Forms.ToolStripMenuItem importDataFromExcelToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemView;
        private System.Windows.Forms.ToolStripMenuItem justGridToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem justFormToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gridFormToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem rightToLeftToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem leftToRightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDatabase;
        private System.Windows.Forms.ToolStripMenuItem reseedAutoNumberFieldsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectTwainSourceMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem menuItemProjectInformation;
        private System.Windows.Forms.ToolStripMenuItem quickExportDataMenuItem;
        private System.Drawing.Printing.PrintDocument pd;
        private System.Windows.Forms.ToolStripMenuItem reloadToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem commitDataToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addNewRowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteRecordsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem allToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemMacros;
        private System.Windows.Forms.ToolStripMenuItem updateFieldsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sequenceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem registrationToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxPagingMode;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel labelLoading;
        private System.Windows.Forms.ToolStripProgressBar progressBarLoading;
        private System.Windows.Forms.ToolStripMenuItem menuItemResetImage;
        private System.Windows.Forms.ToolStripButton toolStripButtonPrintEP;
        private System.Windows.Forms.ToolStripLabel toolStripLabelPageSize;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxPageSize;
        private System.Windows.Forms.ToolStripMenuItem changeColumnsOrderToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem resetAllSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStrip toolStripFile;
        private System.Windows.Forms.ToolStripButton openToolStripButton;
        private System.Windows.Forms.ToolStripButton toolStripButtonReloadProject;
        private System.Windows.Forms.ToolStripButton toolStripButtonSaveProjectSettings;
        private System.Windows.Forms.ToolStripDropDownButton toolStripButtonPrint;
        private System.Windows.Forms.ToolStripMenuItem menuItemPrint;
        private System.Windows.Forms.ToolStripMenuItem menuItemFastPrint;
        private System.Windows.Forms.ToolStripButton toolStripButtonPrintPreview;
        private System.Windows.Forms.ToolStripButton toolStripButtonImport;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonExport;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem quickExportToolStripMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonWindows;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemShowPreviewWindow;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemShowImageWindow;
        private System.Windows.Forms.ToolStripButton toolStripButtonSearch;
        private System.Windows.Forms.ToolStripButton toolStripButtonClearErrors;
        private System.Windows.Forms.ToolStripButton toolStripButtonClearFilter;
        private System.Windows.Forms.ToolStripButton toolStripButtonResetSettings;
        private System.Windows.Forms.ToolStripLabel toolStripSelectedItems;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonTwain;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTwainRun;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTwainFastRun;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonSelectRecords;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSelectNumberOfRecords;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSelectAllTillLast;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemShowPrintStatus;
        private DataGridViewEx.DataGridViewEx dataGridView;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemShowPrintSummary;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip notifyIconContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem1;
        private System.Windows.Forms.ToolStripButton toolStripButtonWebCam;

        #endregion Controls

        public event System.Drawing.Printing.PrintEventHandler PrintDocumentBegin;

        public event System.Drawing.Printing.PrintEventHandler PrintDocumentEnd;

        public event EventHandler PrintCancelled;

        public event EventHandler PrintFailed;

        public event EventHandler PrintEnd;

        #region Methods

        /// <summary>
        /// Only builds the designer controls; everything else is set up in Init, which must be
        /// called before the form is used.
        /// </summary>
        public FormMain()
        {
            InitializeComponent();
        }

        public void Init()
        {
            // Runs first so the container can resolve services, such as the print server below.
            DIConfig.Configure(this);

            if (Program.PrintServerMode)
            {
                var server = ZalvaZo.Common.DIContainer.Instance.Resolve<IPrintServer>();
                // Wait blocks the UI thread until the print server's start task completes, and an
                // exception from the start surfaces here as an AggregateException.
                server.Start().Wait();
                notifyIcon.Visible = true;
            }

            // Runs before the DesignMode check, so the toolbars and menu get their first state in
            // the designer too.
            UpdateTopLevelControls();

            if (DesignMode) return;

            // Unhandled exceptions on UI threads are routed to this form's handler.
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;

            toolWindowsManager = new ToolWindowsManager(this);

            printSettingsDialog = new FormPrintSettings(pd);

            // A single preview window is created for the session; its FormClosing handler hides it
            // and cancels the close, so these subscriptions stay valid.
            previewWindow = new PreviewDialog();
            previewWindow.Owner = this;
            previewWindow.Changed += previewDialog_Changed;
            previewWindow.LocationChanged += previewDialog_LocationChanged;
            previewWindow.FormClosing += previewDialog_FormClosing;
            previewWindow.Closed += previewDialog_Closed;
            previewWindow.VisibleChanged += previewDialog_VisibleChanged;

            printStatusWindow = new FormPrintStatus(this);
            printStatusWindow.VisibleChanged += printStatusForm_VisibleChanged;
            printStatusWindow.FormClosed += printStatusWindow_FormClosed;

            // Idle fires each time the message queue empties, so toolbar and menu states are
            // refreshed after every burst of user input.
            System.Windows.Forms.Application.Idle += new EventHandler(Application_Idle);

            toolStripComboBoxPagingMode.Visible = false;
            // Each combo item pairs the shown text with its PagingMode value.
            toolStripComboBoxPagingMode.Items.Add(new ComboBoxItem("Use Paging", PagingMode.Enable));
            toolStripComboBoxPagingMode.Items.Add(new ComboBoxItem("Don't Use Paging", PagingMode.Disable));
            toolStripComboBoxPagingMode.SelectedIndex = 0;
            formPanel.Dock = DockStyle.Fill;
            formPanel.AutoScroll = true;
            formPanel.Click += formPanel_Click;
            formPanel.GotFocus += formPanel_GotFocus;
            formPanel.Enter += formPanel_Enter;
            formPanel.Leave += formPanel_Leave;
            // The form panel shares the first split panel with whatever the designer placed there,
            // filling it because of Dock.Fill.
            splitContainerMain.Panel1.Controls.Add(formPanel);

            recentProjectsStorage = new RecentProjectsStorage("ProductionRecentProjects");
            recentProjects = new RecentProjects(recentProjectsStorage);

            // Page setup defaults to landscape.
            psd.PageSettings.Landscape = true;

            searchTimer = new System.Timers.Timer();
            searchTimer.SynchronizingObject = this;
            searchTimer.Enabled = true;
            searchTimer.Interval = CardProduction.Properties.Settings.Default.search_timer_interval;
            searchTimer.Elapsed += searchTimer_Elapsed;

            pluginsLoader = new PluginsLoader(this);
            // Plugins load here, before Load runs, because Authenticate needs
            // pluginsLoader.LoginPlugin in the external logon mode.
            pluginsLoader.Load();

            openDialogs = new List<Common.Enums.ProductionExternalDialogs>();

            updateEvent = new ManualResetEvent(true);

            dataGridView.RowEnter += new DataGridViewCellEventHandler(dataGridView_RowEnter);

            serviceContainer = new ServiceContainer();
            DSurf = new DesignSurface(serviceContainer);
            host = DSurf.GetService(typeof(IDesignerHost)) as IDesignerHost;

            // If the second split panel is collapsed only the form view is visible, so it becomes
            // the current view control; otherwise the grid is.
            currentFormViewControl = splitContainerMain.Panel2Collapsed ? formPanel as Control : dataGridView;

            loadedProjects = new Dictionary<string, RuntimeProjectSettings>();

            formPanel.Validating += new System.ComponentModel.CancelEventHandler(formPanel_Validating);

            // Each shortcut runs its action and returns true, so the manager handles the key
            // whatever the action did.
            ShortcutsManager.Instance.AddKeyDefinition(Keys.F2, (Keys key) => { AddNew(); return true; });
            ShortcutsManager.Instance.AddKeyDefinition(Keys.F3, (Keys key) => { CommitChanges(); return true; });
            ShortcutsManager.Instance.AddKeyDefinition(Keys.F4, (Keys key) => { PrintFast(); return true; });
            ShortcutsManager.Instance.AddKeyDefinition(Keys.F7, (Keys key) => { LoadImage(); return true; });
            ShortcutsManager.Instance.AddKeyDefinition(Keys.F9, (Keys key) => { PrintEP(); return true; });

            // Attaches the column filter extender to the grid.
            dataGridFilterExtender1.DataGridView = dataGridView;

            formPrintSummary = new FormPrintSummary();
            formPrintSummary.Owner = this;

            confirmBoxesEnabled = true;

            // Without a license Init stops here with an exception, after the windows, plugins and
            // shortcuts above are already set up.
            if (!LicensingHelper.LoadLicense(this, logger))
            {
                throw new Exception("Failed to load a license");
            }

            // The title is a fixed prefix, 30 spaces, then a registration status and a company
            // name. A validated temporary license gives "NOT REGISTERED" and no company; a
            // validated permanent license gives "RegisteredTo : " plus UserCompany; a license that
            // fails validation but is not temporary shows only the company.
            Text = $"Card Production - {new string(' ', 30)}{(Common.Licensing.LicenseManager.Current.Validate() ? (Common.Licensing.LicenseManager.Current.License.IsTemporary ? "NOT REGISTERED" : "RegisteredTo : ") : "")}{(!Common.Licensing.LicenseManager.Current.License.IsTemporary ? Common.Licensing.LicenseManager.Current.License.UserCompany : "")}";

            // Forces the form's handle to be created now instead of when it is first shown.
            CreateControl();
        }

        /// <returns>False in cause of login failure.</returns>
        public bool Load()
        {
            // -- Attempt a log in.
            return Authenticate();
        }

        /// <summary>
        /// Returns true when login succeeds or no login is needed; any LogonWays value other than
        /// External or Internal falls through to true.
        /// </summary>
        private bool Authenticate()
        {
            logger.Debug("FormMain.Authenticate");

            // -- If he don't need to use a login (Login Plugin or Internal login)
            // -- quit the function.
            switch (GlobalConfiguration.Instance.LogonWays)
            {
                case LogonWays.External:
                    // External logon needs a login plugin; without one the user is told and login
                    // fails.
                    if (pluginsLoader.LoginPlugin == null)
                    {
                        UI.Common.UIHelpers.MessageBox(this, "Application is configured to use external login system but no login plugin was found", "Login", MessageBoxIcon.Hand);
                        return false;
                    }

                    // A null result from the plugin counts as a failed or cancelled login;
                    // otherwise only the user name is passed to the login service.
                    LoginDetails logDetails = pluginsLoader.LoginPlugin.Login();
                    if (logDetails != null)
                    {
                        LoginService.Instance.ExternalLogin(logDetails.UserName);
                        return true;
                    }

                    return false;

                case LogonWays.Internal:
                    // Internal logon uses the built-in login dialog; only its failure stops the
                    // start-up.
                    if (!ShowLoginForm())
                    {
                        return false;
                    }

                    break;
            }

            return true;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Puts the top tool strips back into a fixed arrangement: the file strip on the first
        /// line, and the binding navigator followed by the image strip on the second.
        /// </summary>
        private void ApplyDefaultToolStripsLayout()
        {
            // Layout is suspended while strips are removed and re-added, so the panel rearranges
            // once, in the finally.
            toolStripContainer1.TopToolStripPanel.SuspendLayout();

            try
            {
                var line1 = new ToolStrip[] { toolStripFile };
                var line2 = new ToolStrip[] { bindingNavigator, toolStripImages };

                var lines = new List<ToolStrip[]> { line1, line2 };

                foreach (ToolStrip[] line in lines)
                {
                    foreach (ToolStrip ts in line)
                    {
                        // Every strip is removed first so that re-adding them in order decides
                        // their placement.
                        toolStripContainer1.TopToolStripPanel.Controls.Remove(ts);
                    }
                }

                for (int x = 0; x < lines.Count; x++)
                {
                    ToolStrip[] line = lines[x];
                    int col = 0;
                    int? row = null;
                    foreach (ToolStrip ts in line)
                    {
                        // The first strip of a line is placed at Y = line index × 100 (0, then
                        // 100), and later strips reuse the Y the first one received. Example: the
                        // navigator goes to (0, 100); if the panel puts it at Y 25 and it is 200
                        // wide, the image strip goes to (225, 25).
                        ts.Location = new Point(col, row ?? x * 100);
                        toolStripContainer1.TopToolStripPanel.Controls.Add(ts);

                        // The next strip starts 25 pixels after the right edge of this one, and
                        // the Y is read back after Add so the rest of the line follows where the
                        // panel actually placed it.
                        col = ts.Location.X + ts.Width + 25;
                        row = ts.Location.Y;
                    }
                }
            }
            finally
            {
                toolStripContainer1.TopToolStripPanel.ResumeLayout();
            }
        }

        private void previewDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the preview window only hides it and cancels the close, so the same instance
            // and its event handlers stay in use for the session. The exceptions are the owner
            // form closing and the application's exit or the system's shutdown, where the close
            // must go through or the main form's shutdown or the exit would be blocked.
            if (e.CloseReason == CloseReason.FormOwnerClosing || e.CloseReason == CloseReason.ApplicationExitCall || e.CloseReason == CloseReason.WindowsShutDown) return;

            previewWindow.Hide();
            e.Cancel = true;
        }

        private void formPanel_Leave(object sender, EventArgs e)
        {
            formPanelEntered = false;
        }

        private void formPanel_Enter(object sender, EventArgs e)
        {
            // Entering the panel with no records, or before any table is loaded, starts a new
            // record right away; duringAddingNewRecord keeps a focus change caused by adding from
            // starting another one.
            formPanelEntered = true;

            if (!duringAddingNewRecord && (dtRecords == null || dtRecords.Rows.Count == 0))
            {
                AddNew();
            }
        }

        private void formPanel_GotFocus(object sender, EventArgs e)
        {
        }

        private void formPanel_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Resets the change flag and every add or edit flag of both views, so validation handlers
        /// see no edit in progress.
        /// </summary>
        private void ClearUIStates()
        {
            hasChanges = false;

            formViewAdding = false;
            formViewEditing = false;

            gridViewAdding = false;
            gridViewEditing = false;
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            OnApplicationIdle();
        }

        /// <summary>
        /// Called on every idle pass, so the work it does runs very often and should stay light.
        /// </summary>
        private void OnApplicationIdle()
        {
            UpdateTopLevelControls();
        }

        private void UpdateTopLevelControls()
        {
            UpdateToolStrips();
            UpdateMainMenu();
        }

        /// <summary>
        /// Removes the same handlers BindFormViewControls adds; Bind and Unbind must stay in pairs,
        /// since a second Bind without an Unbind attaches every handler twice.
        /// </summary>
        private void UnbindFormViewControls()
        {
            dataGridView.LostFocus -= dataGridView_LostFocus;
            dataGridView.GotFocus -= dataGridView_GotFocus;

            // Only children implementing IRunTimeControl are wired; other controls in the panel
            // are skipped.
            foreach (Control c in formPanel.Controls)
            {
                IRunTimeControl rc = c as IRunTimeControl;
                if (rc == null) continue;

                c.LostFocus -= FormControls_LostFocus;
                c.GotFocus -= FormControls_GotFocus;
                c.Validating -= cntr_Validating;
                c.KeyPress -= cntr_KeyPress;
                rc.ValueChanged -= cntr_ValueChanged;
            }
        }

        /// <summary>
        /// Wires focus tracking on the grid and the edit handlers on each runtime control in the
        /// form panel; controls added to the panel later are not covered until this runs again.
        /// </summary>
        private void BindFormViewControls()
        {
            dataGridView.LostFocus += dataGridView_LostFocus;
            dataGridView.GotFocus += dataGridView_GotFocus;

            foreach (Control c in formPanel.Controls)
            {
                IRunTimeControl rc = c as IRunTimeControl;
                if (rc == null) continue;

                c.LostFocus += FormControls_LostFocus;
                c.GotFocus += FormControls_GotFocus;

                c.Validating += cntr_Validating;
                c.KeyPress += cntr_KeyPress;
                rc.ValueChanged += cntr_ValueChanged;
            }
        }

        private void cntr_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Escape in a form control discards the pending edit without rejecting the other table
            // changes.
            if (e.KeyChar == (char)Keys.Escape)
            {
                CancelChanges(false);
            }
        }

        private void cntr_ValueChanged(object sender, EventArgs e)
        {
            // Changes made by code while the form view is being refreshed are not user edits and
            // are ignored.
            if (duringFormViewUpdate) return;

            hasChanges = true;

            // When a new row is being added, the add flag stays in charge and the row is not
            // switched to editing, so its style and confirm boxes are not refreshed here.
            if (!formViewAdding)
            {
                formViewEditing = true;

                UpdateStyleForCurrentRow();
                UpdateConfirmBoxes();
            }
        }

        /// <summary>
        /// Copies the value of the control being left into the grid's current row, but only after a
        /// user change during an add or an edit.
        /// </summary>
        private void cntr_Validating(object sender, CancelEventArgs e)
        {
            try
            {
                if (!hasChanges) return; // -- Nothing new data.
                if (!formViewAdding && !formViewEditing) return; // -- If we are not editing or adding new records skip.

                IRunTimeControl cntr = sender as IRunTimeControl;
                if (cntr == null) return;

                DataGridViewRow vr = dataGridView.CurrentRow;
                // The value goes to the grid's current row, so that row must be the record shown
                // in the form view.
                UpdateGridCellByFormViewControl(vr, cntr);
            }
            catch (Exception ex)
            {
                // A failure is logged and shown, and Cancel keeps focus on the control so the
                // value can be fixed.
                logger.Error(ex.ToString());
                UI.Common.UIHelpers.ErrorBox(this, ex, false);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// When focus leaves the whole form panel during an add or an edit, pending changes are
        /// committed; if nothing changed, the edit is cancelled without rejecting the table's other
        /// changes.
        /// </summary>
        private void formPanel_Validating(object sender, CancelEventArgs e)
        {
            if (formViewEditing || formViewAdding)
            {
                if (hasChanges)
                {
                    if (!CommitChanges())
                    {
                        // A failed commit cancels validation, so focus stays in the panel with the
                        // edit still open.
                        e.Cancel = true;
                    }
                }
                else
                {
                    CancelChanges(false);
                }
            }
        }

        /// <summary>
        /// Ends the current edit of the bound row; when rejectDataTableChanges is true, all
        /// uncommitted changes in the records table are reverted first, not only this row's.
        /// </summary>
        private void CancelChanges(bool rejectDataTableChanges)
        {
            duringCancelChanges = true;

            try
            {
                if (rejectDataTableChanges)
                {
                    // RejectChanges reverts every row added, changed or deleted since the last
                    // accept, so this also drops other pending edits.
                    dtRecords.RejectChanges();
                }

                // Discards the pending edit of the current item through the grid's currency
                // manager.
                GridCurrencyManager.CancelCurrentEdit();

                // The flags are cleared before the views are refreshed and before focus moves, so
                // a Validating raised by the focus change below finds no edit in progress and
                // neither commits nor cancels again.
                ClearUIStates();
                UpdateAllViews();

                if (formPanelEntered)
                {
                    // If focus was in the form panel, it moves to the navigator's position box,
                    // which leaves the panel and clears formPanelEntered through the Leave
                    // handler.
                    bindingNavigatorPositionItem.Focus();
                }
            }
            finally
            {
                duringCancelChanges = false;
            }
        }

        #endregion Methods
    }
}
