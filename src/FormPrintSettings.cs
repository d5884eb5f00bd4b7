/*
 * A modal dialog that collects print options before a print run: which rows to print, a From/To
 * range, how many copies, which encoding plugins are on, and optional printer and project
 * overrides. Callers set the Enabled properties and MultiDesignProject before showing the dialog.
 * On Load, the printing security settings can then further disable magnetic-stripe and smartcard
 * encoding. The getters read the controls live, so they report whatever the dialog holds when
 * read. Change Printer and Change Project store their choices in override fields, and the Reset
 * methods clear them.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Printing;
using Common;
using BLM;
namespace CardProduction
{
	public class FormPrintSettings : Form
	{
        /// <summary>
        /// Supplies the names and files offered by Change Project; while it is null that button
        /// does nothing.
        /// </summary>
        private MultiDesignProject multiProject;

		private GroupBox groupBoxSettings;
		private RadioButton rbtnCurrent;
		private RadioButton rbtnAll;
		private Button btnPrint;
		private Button btnCancel;
        private CheckBox chPrintAtEnd;
        private NumericUpDown numericTo;
        private NumericUpDown numericFrom;
        private RadioButton rbtnAllRows;
        private RadioButton radioButton1;
        private Label label2;
        private Label label1;
        private CheckBox chEncodeSmartcard;
        private RadioButton rbtnSelected;
        private CheckBox chEncodeMagnetic;
        private bool printAll = false;
        private bool printRange = false;
        private bool printAtTheEnd = false;
        private int printFrom = 0;
        private int printTo = 0;
        private bool encodeSmartCard = false;
        private bool encodeMagneticStripe = true;
        /// <summary>
        /// Its PrinterSettings seed the Change Printer dialog, so it must be non-null before that
        /// button is clicked.
        /// </summary>
        private PrintDocument pd = null;
        private GroupBox groupBoxPrinter;
        private Button btnChangePrinter;
        private Label labelPrinter;
        private CheckBox checkBoxInetPlug;
        private GroupBox groupBoxProject;
        private Label labelProject;
        private Button buttonChangeProject;
        private CheckBox checkBoxEMPlug;
        /// <summary>
        /// Remembers the last SmartCardEnabled value so rbtnApplicationMode_CheckedChanged cannot
        /// re-enable the smartcard box once it has been marked unavailable.
        /// </summary>
        private bool isSmartCardAvailable = true;
        /// <summary>
        /// Display name of the chosen project; null means no project override.
        /// </summary>
        private String overwriteProject = null;
        /// <summary>
        /// Null means no printer override; only a completed Change Printer dialog sets it.
        /// </summary>
        private System.Drawing.Printing.PrinterSettings overwritePrinterSettings = null;
        private NumericUpDown numericUpDownCopies;
        private Label label3;
        private CheckBox checkBoxMifare;
        private GroupBox groupBox1;
        private CheckBox checkBoxNFCPlug;
        private System.ComponentModel.IContainer components = null;

		public FormPrintSettings( PrintDocument pd )
		{
            this.pd = pd;
            this.multiProject = null;
			//
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
        }

        public MultiDesignProject MultiDesignProject
        {

            get
            {
                return this.multiProject;
            }
            set
            {
                this.multiProject = value;
            }
        }


        /// <summary>
        /// The project group sits at x 641 and is 200 wide, so the form is widened to 860 to show
        /// it and narrowed to 650 when it is hidden. WinForms reports Visible as false while the
        /// form itself is not shown, so the getter mirrors the setting only while the dialog is on
        /// screen.
        /// </summary>
        public bool AllowChangeProject
        {
            get
            {
                return this.groupBoxProject.Visible;
            }
            set
            {

                if (!value)
                {
                    this.Width = 650;
                }
                else
                {
                    this.Width = 860;

                }
                this.groupBoxProject.Visible = value;
            }
        }


        /// <summary>
        /// Disabling also unchecks the box, so SmartCardChecked never reports true for an option
        /// the caller turned off.
        /// </summary>
        public Boolean SmartCardEnabled
        {
            set
            {
                this.chEncodeSmartcard.Enabled = value;
                if (!value)
                {
                    this.chEncodeSmartcard.Checked = false;
                }
                this.isSmartCardAvailable = value;
            }
        }


        public Boolean SmartCardChecked
        {
            get
            {
                return this.chEncodeSmartcard.Checked;
            }
            set
            {
                this.chEncodeSmartcard.Checked = value;
            }
        }

        /// <summary>
        /// Same pattern as the other plugin switches: turning a switch off also clears its check,
        /// so the matching Checked getter returns false.
        /// </summary>
        public Boolean InetPlugEnabled
        {
            get
            {
                return this.checkBoxInetPlug.Enabled;
            }
            set
            {
                this.checkBoxInetPlug.Enabled = value;
                if (!value)
                {
                    this.checkBoxInetPlug.Checked = false;
                }
            }
        }

        public Boolean InetPlugChecked
        {
            get
            {
                return checkBoxInetPlug.Checked;
            }

        }

        public Boolean NFCPlugEnabled
        {
            get
            {
                return this.checkBoxNFCPlug.Enabled;
            }
            set
            {
                this.checkBoxNFCPlug.Enabled = value;
                if (!value)
                {
                    this.checkBoxNFCPlug.Checked = false;
                }
            }
        }

        public Boolean MifarePlugEnabled
        {
            get
            {
                return this.checkBoxMifare.Enabled;
            }
            set
            {
                this.checkBoxMifare.Enabled = value;
                if (!value)
                {
                    this.checkBoxMifare.Checked = false;
                }
            }
        }

        public Boolean EMPlugEnabled
        {
            get
            {
                return this.checkBoxEMPlug.Enabled;
            }
            set
            {
                this.checkBoxEMPlug.Enabled = value;
                if (!value)
                {
                    this.checkBoxEMPlug.Checked = false;
                }
            }
        }

        public Boolean EMPlugChecked
        {
            get
            {
                return checkBoxEMPlug.Checked;
            }

        }
        public Boolean MifarePlugChecked
        {
            get
            {
                return checkBoxMifare.Checked;
            }

        }
        public Boolean NFCPlugChecked
        {
            get
            {
                return checkBoxNFCPlug.Checked;
            }
        }


        /// <summary>
        /// Write-only; frmPrintMode_Load also goes through this setter, so a security-driven
        /// disable unchecks the box the same way.
        /// </summary>
        public Boolean MagneticStripeEnabled
        {
            set
            {
                this.chEncodeMagnetic.Enabled = value;
                if (!value)
                {
                    this.chEncodeMagnetic.Checked = false;
                }
            }
        }

        public Boolean MagneticStripeChecked
        {
            get
            {
                return chEncodeMagnetic.Checked;
            }

        }

        public Boolean PrintSelected
        {
            get
            {
                return rbtnSelected.Checked;
            }
            set
            {
                rbtnSelected.Checked = value;
            }
        }

        public int PrintTo
        {
            get
            {
                // The designer starts From at 0 and To at 10 with no decimal places, so the
                // conversion yields whole numbers. The two controls are not tied together, so From
                // can exceed To.
                return Convert.ToInt32(numericTo.Value);
            }
            set
            {
                printTo = value;
            }
        }

        public int PrintFrom
        {
            get
            {
                return Convert.ToInt32(numericFrom.Value);
            }
            set
            {
                printFrom = value;
            }
        }

        public bool PrintAtTheEnd
        {
            get
            {
                return chPrintAtEnd.Checked;
            }
            set
            {
                printAtTheEnd = value;
            }
        }

        /// <summary>
        /// Reads the Print range button, which shares groupBoxSettings with Print All, so at most
        /// one of PrintRange and PrintAll is true; Print All starts checked.
        /// </summary>
        public bool PrintRange
        {
            get
            {
                return radioButton1.Checked;
            }
            set
            {
                printRange = value;
            }
        }

        public bool PrintAll
        {
            get
            {
                return rbtnAllRows.Checked;
            }
            set
            {
                printAll = value;
            }
        }

        /// <summary>
        /// Current row, Print Selected and All rows are sibling radio buttons on the form, so at
        /// most one is checked; Current row is the default.
        /// </summary>
        public bool PrintCurrentRowOnly
        {
            get
            {
                return rbtnCurrent.Checked;
            }
            set
            {
                rbtnCurrent.Checked = value;
            }
        }

        private void frmPrintMode_Load(object sender, EventArgs e)
        {
            // Runs once on Load, after the caller has set the Enabled properties, so the AND below
            // sees the caller's choices.
            var securitySettings = SecurityConfiguration.GetPrintingSecuritySettings();
            if (securitySettings.Count == 0)
            {
                return;
            }
            else
            {
                // Each flag is ANDed with the current Enabled state so the security settings can
                // only disable an option, never re-enable one a caller turned off; an option they
                // disable is also unchecked. An empty settings collection leaves every option as
                // the caller configured it.
                this.MagneticStripeEnabled = securitySettings["MagneticField"] && this.chEncodeMagnetic.Enabled;
                this.SmartCardEnabled = securitySettings["SmartCardField"] && this.chEncodeSmartcard.Enabled;
            }
        }

        /// <summary>
        /// The range settings apply only to the all-rows mode, which is why the designer also
        /// starts this group disabled to match the default Current row choice.
        /// </summary>
        private void rbtnCurrent_CheckedChanged(object sender, EventArgs e)
        {
            groupBoxSettings.Enabled = false;
        }

        private void rbtnAll_CheckedChanged(object sender, EventArgs e)
        {
            groupBoxSettings.Enabled = true;
        }

        /// <summary>
        /// Print All ignores From, To and at the end, so they are greyed out here and re-enabled by
        /// radioButton1_CheckedChanged. The designer checks Print All before attaching this
        /// handler, so at startup these controls are greyed only through their disabled parent
        /// group.
        /// </summary>
        private void rbtnAllRows_CheckedChanged(object sender, EventArgs e)
        {
            chPrintAtEnd.Enabled = false;
            numericFrom.Enabled = false;
            numericTo.Enabled = false;
        }

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            chPrintAtEnd.Enabled = true;
            numericFrom.Enabled = true;
            numericTo.Enabled = true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The designer already gives btnCancel DialogResult.Cancel and makes it the
            // CancelButton; setting it here as well keeps the result explicit before Close.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnChangePrinter_Click(object sender, EventArgs e)
        {
            // A null result leaves the override, the label and the stored name unchanged.
            System.Drawing.Printing.PrinterSettings psNew = PrinterHelpers.ShowPrintDialogAndSaveSettingsIntoOS(this, this.pd.PrinterSettings);
            if(psNew != null)
            {
                this.overwritePrinterSettings = psNew;
                this.labelPrinter.Text = psNew.PrinterName;
                // Persists the chosen printer name at user level under
                // PrintSettings/DefaultPrinterName.
                RegistrySettingsProvider.SaveKeyValue("PrintSettings", "DefaultPrinterName", psNew.PrinterName, RegistrySettingsProvider.SettingsLevel.user);
            }
            

        }

        private void buttonChangeProject_Click(object sender, EventArgs e)
        {
            if (this.multiProject == null)
            {
                return;
            }

            String[] values = this.multiProject.ProjectsNames;
            String[] keys = this.multiProject.ProjectsFiles;

            // Names are shown and files are the keys. The first name is the initial choice, or an
            // empty string when the project has no entries.
            using (FormSelectString f = new FormSelectString("Select Project", null, "Project", values, keys, values.Length>0 ? values[0]:"", true))

            {

                if (f.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    this.labelProject.Text = f.SelectedString;
                    // The Tag keeps the selected value for SelectedProjectPath, while
                    // overwriteProject keeps the display name.
                    this.labelProject.Tag = f.SelectedValue;
                    this.overwriteProject = f.SelectedString;
                }
            }
        }

        private void rbtnApplicationMode_CheckedChanged(object sender, EventArgs e)
        {
            // Re-enables the box only when SmartCardEnabled last allowed it, so an unavailable
            // smartcard stays off in every mode.
            if (this.isSmartCardAvailable)
            {
                this.chEncodeSmartcard.Enabled = true;
            }
        }

        private void rbtnBatch_CheckedChanged(object sender, EventArgs e)
        {
            this.chEncodeSmartcard.Enabled = false;
        }

        public String OverwriteProject
        {
            get
            {
                return this.overwriteProject;
            }

        }

        /// <summary>
        /// Clearing the Tag makes SelectedProjectPath return null again, and OverwriteProject and
        /// SelectedProject both return null.
        /// </summary>
        public void ResetOverwriteProject()
        {
            this.overwriteProject = null;
            this.labelProject.Text = "";
            this.labelProject.Tag = null;

        }

        public System.Drawing.Printing.PrinterSettings OverwritePrinterSettings
        {
            get
            {
                return this.overwritePrinterSettings;
            }

        }

        /// <summary>
        /// Drops the override so OverwritePrinterSettings returns null; the caller supplies the
        /// name to display.
        /// </summary>
        public void ResetOverwritePrinterSettings(string printerName)
        {
            this.overwritePrinterSettings = null;
            this.labelPrinter.Text = printerName;

        }
        

        public String SelectedProjectPath
        {
            get
            {

                // Null until a project is picked through Change Project or after
                // ResetOverwriteProject.
                return (String)this.labelProject.Tag;
            }

        }

        public int Copies
        {
            get
            {
                // The designer limits the control to 1 through 500 with no decimals. A WinForms
                // NumericUpDown throws ArgumentOutOfRangeException when assigned a value outside
                // that range, so the setter accepts only 1 to 500.
                return (int)this.numericUpDownCopies.Value;
            }
            set
            {
                this.numericUpDownCopies.Value = value;

            }
        }

        /// <summary>
        /// Returns the same display name as OverwriteProject, not the path; use SelectedProjectPath
        /// for the value kept in the label's Tag.
        /// </summary>
        public String SelectedProject
        {
            get
            {
                return this.overwriteProject;
            }
        }

      


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes the designer's component container when present, then lets the base Form
			// release its controls.
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.groupBoxSettings = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.chPrintAtEnd = new System.Windows.Forms.CheckBox();
            this.numericTo = new System.Windows.Forms.NumericUpDown();
            this.numericFrom = new System.Windows.Forms.NumericUpDown();
            this.rbtnAllRows = new System.Windows.Forms.RadioButton();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.rbtnCurrent = new System.Windows.Forms.RadioButton();
            this.rbtnAll = new System.Windows.Forms.RadioButton();
            this.chEncodeSmartcard = new System.Windows.Forms.CheckBox();
            this.rbtnSelected = new System.Windows.Forms.RadioButton();
            this.chEncodeMagnetic = new System.Windows.Forms.CheckBox();
            this.groupBoxPrinter = new System.Windows.Forms.GroupBox();
            this.labelPrinter = new System.Windows.Forms.Label();
            this.btnChangePrinter = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnPrint = new System.Windows.Forms.Button();
            this.checkBoxInetPlug = new System.Windows.Forms.CheckBox();
            this.groupBoxProject = new System.Windows.Forms.GroupBox();
            this.labelProject = new System.Windows.Forms.Label();
            this.buttonChangeProject = new System.Windows.Forms.Button();
            this.checkBoxEMPlug = new System.Windows.Forms.CheckBox();
            this.numericUpDownCopies = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.checkBoxMifare = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBoxNFCPlug = new System.Windows.Forms.CheckBox();
            this.groupBoxSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericTo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericFrom)).BeginInit();
            this.groupBoxPrinter.SuspendLayout();
            this.groupBoxProject.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCopies)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxSettings
            // 
            this.groupBoxSettings.Controls.Add(this.label2);
            this.groupBoxSettings.Controls.Add(this.label1);
            this.groupBoxSettings.Controls.Add(this.chPrintAtEnd);
            this.groupBoxSettings.Controls.Add(this.numericTo);
            this.groupBoxSettings.Controls.Add(this.numericFrom);
            this.groupBoxSettings.Controls.Add(this.rbtnAllRows);
            this.groupBoxSettings.Controls.Add(this.radioButton1);
            this.groupBoxSettings.Enabled = false;
            this.groupBoxSettings.Location = new System.Drawing.Point(12, 45);
            this.groupBoxSettings.Name = "groupBoxSettings";
            this.groupBoxSettings.Size = new System.Drawing.Size(196, 153);
            this.groupBoxSettings.TabIndex = 0;
            this.groupBoxSettings.TabStop = false;
            this.groupBoxSettings.Text = "Settings";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 118);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "To";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 87);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(30, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "From";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chPrintAtEnd
            // 
            this.chPrintAtEnd.AutoSize = true;
            this.chPrintAtEnd.Checked = true;
            this.chPrintAtEnd.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chPrintAtEnd.Location = new System.Drawing.Point(100, 51);
            this.chPrintAtEnd.Name = "chPrintAtEnd";
            this.chPrintAtEnd.Size = new System.Drawing.Size(74, 17);
            this.chPrintAtEnd.TabIndex = 5;
            this.chPrintAtEnd.Text = "at the end";
            // 
            // numericTo
            // 
            this.numericTo.Location = new System.Drawing.Point(60, 116);
            this.numericTo.Name = "numericTo";
            this.numericTo.Size = new System.Drawing.Size(120, 20);
            this.numericTo.TabIndex = 4;
            this.numericTo.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // numericFrom
            // 
            this.numericFrom.Location = new System.Drawing.Point(60, 84);
            this.numericFrom.Name = "numericFrom";
            this.numericFrom.Size = new System.Drawing.Size(120, 20);
            this.numericFrom.TabIndex = 3;
            // 
            // rbtnAllRows
            // 
            this.rbtnAllRows.AutoSize = true;
            this.rbtnAllRows.Checked = true;
            this.rbtnAllRows.Location = new System.Drawing.Point(6, 19);
            this.rbtnAllRows.Name = "rbtnAllRows";
            this.rbtnAllRows.Size = new System.Drawing.Size(60, 17);
            this.rbtnAllRows.TabIndex = 2;
            this.rbtnAllRows.TabStop = true;
            this.rbtnAllRows.Text = "Print All";
            this.rbtnAllRows.CheckedChanged += new System.EventHandler(this.rbtnAllRows_CheckedChanged);
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Location = new System.Drawing.Point(6, 51);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(76, 17);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.Text = "Print range";
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // rbtnCurrent
            // 
            this.rbtnCurrent.AutoSize = true;
            this.rbtnCurrent.Checked = true;
            this.rbtnCurrent.Location = new System.Drawing.Point(15, 12);
            this.rbtnCurrent.Name = "rbtnCurrent";
            this.rbtnCurrent.Size = new System.Drawing.Size(79, 17);
            this.rbtnCurrent.TabIndex = 1;
            this.rbtnCurrent.TabStop = true;
            this.rbtnCurrent.Text = "Current row";
            this.rbtnCurrent.CheckedChanged += new System.EventHandler(this.rbtnCurrent_CheckedChanged);
            // 
            // rbtnAll
            // 
            this.rbtnAll.AutoSize = true;
            this.rbtnAll.Location = new System.Drawing.Point(269, 12);
            this.rbtnAll.Name = "rbtnAll";
            this.rbtnAll.Size = new System.Drawing.Size(123, 17);
            this.rbtnAll.TabIndex = 2;
            this.rbtnAll.Text = "All rows (one by one)";
            this.rbtnAll.CheckedChanged += new System.EventHandler(this.rbtnAll_CheckedChanged);
            // 
            // chEncodeSmartcard
            // 
            this.chEncodeSmartcard.AutoSize = true;
            this.chEncodeSmartcard.Checked = true;
            this.chEncodeSmartcard.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chEncodeSmartcard.Location = new System.Drawing.Point(16, 41);
            this.chEncodeSmartcard.Name = "chEncodeSmartcard";
            this.chEncodeSmartcard.Size = new System.Drawing.Size(112, 17);
            this.chEncodeSmartcard.TabIndex = 5;
            this.chEncodeSmartcard.Text = "Encode smartcard";
            // 
            // rbtnSelected
            // 
            this.rbtnSelected.AutoSize = true;
            this.rbtnSelected.Location = new System.Drawing.Point(151, 11);
            this.rbtnSelected.Name = "rbtnSelected";
            this.rbtnSelected.Size = new System.Drawing.Size(91, 17);
            this.rbtnSelected.TabIndex = 6;
            this.rbtnSelected.Text = "Print Selected";
            // 
            // chEncodeMagnetic
            // 
            this.chEncodeMagnetic.AutoSize = true;
            this.chEncodeMagnetic.Checked = true;
            this.chEncodeMagnetic.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chEncodeMagnetic.Location = new System.Drawing.Point(16, 20);
            this.chEncodeMagnetic.Name = "chEncodeMagnetic";
            this.chEncodeMagnetic.Size = new System.Drawing.Size(140, 17);
            this.chEncodeMagnetic.TabIndex = 7;
            this.chEncodeMagnetic.Text = "Encode Magnetic Stripe";
            // 
            // groupBoxPrinter
            // 
            this.groupBoxPrinter.Controls.Add(this.labelPrinter);
            this.groupBoxPrinter.Controls.Add(this.btnChangePrinter);
            this.groupBoxPrinter.Location = new System.Drawing.Point(214, 45);
            this.groupBoxPrinter.Name = "groupBoxPrinter";
            this.groupBoxPrinter.Size = new System.Drawing.Size(200, 153);
            this.groupBoxPrinter.TabIndex = 9;
            this.groupBoxPrinter.TabStop = false;
            this.groupBoxPrinter.Text = "Printer";
            // 
            // labelPrinter
            // 
            this.labelPrinter.BackColor = System.Drawing.Color.White;
            this.labelPrinter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelPrinter.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.labelPrinter.Location = new System.Drawing.Point(7, 19);
            this.labelPrinter.Name = "labelPrinter";
            this.labelPrinter.Size = new System.Drawing.Size(187, 49);
            this.labelPrinter.TabIndex = 2;
            this.labelPrinter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnChangePrinter
            // 
            this.btnChangePrinter.Image = global::CardProduction.Properties.Resources.PrintSetupHS;
            this.btnChangePrinter.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChangePrinter.Location = new System.Drawing.Point(46, 91);
            this.btnChangePrinter.Name = "btnChangePrinter";
            this.btnChangePrinter.Size = new System.Drawing.Size(120, 23);
            this.btnChangePrinter.TabIndex = 0;
            this.btnChangePrinter.Text = "Change Printer";
            this.btnChangePrinter.UseVisualStyleBackColor = true;
            this.btnChangePrinter.Click += new System.EventHandler(this.btnChangePrinter_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Image = global::CardProduction.Properties.Resources.RightsRestrictedHS;
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new System.Drawing.Point(771, 222);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPrint.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnPrint.Image = global::CardProduction.Properties.Resources.PrintHS;
            this.btnPrint.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPrint.Location = new System.Drawing.Point(690, 222);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(75, 23);
            this.btnPrint.TabIndex = 3;
            this.btnPrint.Text = "Print";
            // 
            // checkBoxInetPlug
            // 
            this.checkBoxInetPlug.AutoSize = true;
            this.checkBoxInetPlug.Checked = true;
            this.checkBoxInetPlug.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxInetPlug.Location = new System.Drawing.Point(16, 85);
            this.checkBoxInetPlug.Name = "checkBoxInetPlug";
            this.checkBoxInetPlug.Size = new System.Drawing.Size(104, 17);
            this.checkBoxInetPlug.TabIndex = 10;
            this.checkBoxInetPlug.Text = "Enable Inet Plug";
            this.checkBoxInetPlug.UseVisualStyleBackColor = true;
            // 
            // groupBoxProject
            // 
            this.groupBoxProject.Controls.Add(this.labelProject);
            this.groupBoxProject.Controls.Add(this.buttonChangeProject);
            this.groupBoxProject.Location = new System.Drawing.Point(641, 45);
            this.groupBoxProject.Name = "groupBoxProject";
            this.groupBoxProject.Size = new System.Drawing.Size(200, 153);
            this.groupBoxProject.TabIndex = 11;
            this.groupBoxProject.TabStop = false;
            this.groupBoxProject.Text = "Project";
            // 
            // labelProject
            // 
            this.labelProject.BackColor = System.Drawing.Color.White;
            this.labelProject.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelProject.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.labelProject.Location = new System.Drawing.Point(7, 19);
            this.labelProject.Name = "labelProject";
            this.labelProject.Size = new System.Drawing.Size(187, 49);
            this.labelProject.TabIndex = 2;
            this.labelProject.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonChangeProject
            // 
            this.buttonChangeProject.Image = global::CardProduction.Properties.Resources.PrintSetupHS;
            this.buttonChangeProject.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonChangeProject.Location = new System.Drawing.Point(46, 91);
            this.buttonChangeProject.Name = "buttonChangeProject";
            this.buttonChangeProject.Size = new System.Drawing.Size(120, 23);
            this.buttonChangeProject.TabIndex = 0;
            this.buttonChangeProject.Text = "Change Project";
            this.buttonChangeProject.UseVisualStyleBackColor = true;
            this.buttonChangeProject.Click += new System.EventHandler(this.buttonChangeProject_Click);
            // 
            // checkBoxEMPlug
            // 
            this.checkBoxEMPlug.AutoSize = true;
            this.checkBoxEMPlug.Checked = true;
            this.checkBoxEMPlug.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxEMPlug.Location = new System.Drawing.Point(16, 106);
            this.checkBoxEMPlug.Name = "checkBoxEMPlug";
            this.checkBoxEMPlug.Size = new System.Drawing.Size(102, 17);
            this.checkBoxEMPlug.TabIndex = 12;
            this.checkBoxEMPlug.Text = "Enable EM Plug";
            this.checkBoxEMPlug.UseVisualStyleBackColor = true;
            // 
            // numericUpDownCopies
            // 
            this.numericUpDownCopies.Location = new System.Drawing.Point(472, 12);
            this.numericUpDownCopies.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numericUpDownCopies.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownCopies.Name = "numericUpDownCopies";
            this.numericUpDownCopies.Size = new System.Drawing.Size(120, 20);
            this.numericUpDownCopies.TabIndex = 14;
            this.numericUpDownCopies.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(420, 14);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(39, 13);
            this.label3.TabIndex = 13;
            this.label3.Text = "Copies";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkBoxMifare
            // 
            this.checkBoxMifare.AutoSize = true;
            this.checkBoxMifare.Checked = true;
            this.checkBoxMifare.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMifare.Location = new System.Drawing.Point(16, 64);
            this.checkBoxMifare.Name = "checkBoxMifare";
            this.checkBoxMifare.Size = new System.Drawing.Size(110, 17);
            this.checkBoxMifare.TabIndex = 15;
            this.checkBoxMifare.Text = "Enable Mifare 1K ";
            this.checkBoxMifare.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxNFCPlug);
            this.groupBox1.Controls.Add(this.checkBoxMifare);
            this.groupBox1.Controls.Add(this.chEncodeSmartcard);
            this.groupBox1.Controls.Add(this.chEncodeMagnetic);
            this.groupBox1.Controls.Add(this.checkBoxInetPlug);
            this.groupBox1.Controls.Add(this.checkBoxEMPlug);
            this.groupBox1.Location = new System.Drawing.Point(437, 45);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(184, 153);
            this.groupBox1.TabIndex = 16;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Plugins";
            // 
            // checkBoxNFCPlug
            // 
            this.checkBoxNFCPlug.AutoSize = true;
            this.checkBoxNFCPlug.Checked = true;
            this.checkBoxNFCPlug.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNFCPlug.Location = new System.Drawing.Point(16, 130);
            this.checkBoxNFCPlug.Name = "checkBoxNFCPlug";
            this.checkBoxNFCPlug.Size = new System.Drawing.Size(107, 17);
            this.checkBoxNFCPlug.TabIndex = 16;
            this.checkBoxNFCPlug.Text = "Enable NFC Plug";
            this.checkBoxNFCPlug.UseVisualStyleBackColor = true;
            // 
            // FormPrintSettings
            // 
            this.AcceptButton = this.btnPrint;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(878, 257);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.numericUpDownCopies);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.groupBoxProject);
            this.Controls.Add(this.groupBoxPrinter);
            this.Controls.Add(this.rbtnSelected);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.rbtnAll);
            this.Controls.Add(this.rbtnCurrent);
            this.Controls.Add(this.groupBoxSettings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormPrintSettings";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Print Mode";
            this.Load += new System.EventHandler(this.frmPrintMode_Load);
            this.groupBoxSettings.ResumeLayout(false);
            this.groupBoxSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericTo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericFrom)).EndInit();
            this.groupBoxPrinter.ResumeLayout(false);
            this.groupBoxProject.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCopies)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
	}
}
