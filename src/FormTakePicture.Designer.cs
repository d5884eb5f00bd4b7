namespace CardProduction
{
    partial class FormTakePicture
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.btnClose = new System.Windows.Forms.Button();
            this.basePanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblImageRatio = new System.Windows.Forms.Label();
            this.lblCropRatio = new System.Windows.Forms.Label();
            this.hidablePanel = new System.Windows.Forms.Panel();
            this.pictureBoxAdjustControl1 = new Common.PictureBoxAdjustControl();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.pnlManipulation = new System.Windows.Forms.Panel();
            this.numRotateAngle = new System.Windows.Forms.NumericUpDown();
            this.lockProportionCheckBox = new System.Windows.Forms.CheckBox();
            this.btnDefaultCropSize = new System.Windows.Forms.Button();
            this.lblRotateAngle = new System.Windows.Forms.Label();
            this.resetButton = new System.Windows.Forms.Button();
            this.btnTwain = new System.Windows.Forms.Button();
            this.btnFlipHorizontal = new System.Windows.Forms.Button();
            this.btnFlipVertical = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCropSave = new System.Windows.Forms.Button();
            this.btnLoadImage = new System.Windows.Forms.Button();
            this.buttonSelectSource = new System.Windows.Forms.Button();
            this.basePanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.hidablePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.pnlManipulation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numRotateAngle)).BeginInit();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnClose.Location = new System.Drawing.Point(507, 544);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 48;
            this.btnClose.Text = "Close";
            // 
            // basePanel
            // 
            this.basePanel.Controls.Add(this.panel1);
            this.basePanel.Controls.Add(this.pnlManipulation);
            this.basePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.basePanel.Location = new System.Drawing.Point(0, 0);
            this.basePanel.Name = "basePanel";
            this.basePanel.Size = new System.Drawing.Size(460, 465);
            this.basePanel.TabIndex = 71;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblImageRatio);
            this.panel1.Controls.Add(this.lblCropRatio);
            this.panel1.Controls.Add(this.hidablePanel);
            this.panel1.Controls.Add(this.pictureBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(332, 465);
            this.panel1.TabIndex = 73;
            // 
            // lblImageRatio
            // 
            this.lblImageRatio.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblImageRatio.AutoSize = true;
            this.lblImageRatio.Location = new System.Drawing.Point(143, 237);
            this.lblImageRatio.Name = "lblImageRatio";
            this.lblImageRatio.Size = new System.Drawing.Size(123, 13);
            this.lblImageRatio.TabIndex = 89;
            this.lblImageRatio.Text = "Image Ratio: w=1  h=1.2";
            // 
            // lblCropRatio
            // 
            this.lblCropRatio.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblCropRatio.AutoSize = true;
            this.lblCropRatio.Location = new System.Drawing.Point(12, 237);
            this.lblCropRatio.Name = "lblCropRatio";
            this.lblCropRatio.Size = new System.Drawing.Size(116, 13);
            this.lblCropRatio.TabIndex = 88;
            this.lblCropRatio.Text = "Crop Ratio: w=1  h=1.2";
            // 
            // hidablePanel
            // 
            this.hidablePanel.Controls.Add(this.pictureBoxAdjustControl1);
            this.hidablePanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hidablePanel.Location = new System.Drawing.Point(0, 261);
            this.hidablePanel.Name = "hidablePanel";
            this.hidablePanel.Size = new System.Drawing.Size(332, 204);
            this.hidablePanel.TabIndex = 86;
            // 
            // pictureBoxAdjustControl1
            // 
            this.pictureBoxAdjustControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBoxAdjustControl1.Enabled = false;
            this.pictureBoxAdjustControl1.Location = new System.Drawing.Point(12, 0);
            this.pictureBoxAdjustControl1.Name = "pictureBoxAdjustControl1";
            this.pictureBoxAdjustControl1.Size = new System.Drawing.Size(320, 192);
            this.pictureBoxAdjustControl1.TabIndex = 72;
            // 
            // pictureBox
            // 
            this.pictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox.BackColor = System.Drawing.Color.White;
            this.pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox.Location = new System.Drawing.Point(12, 6);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(320, 218);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 84;
            this.pictureBox.TabStop = false;
            // 
            // pnlManipulation
            // 
            this.pnlManipulation.Controls.Add(this.buttonSelectSource);
            this.pnlManipulation.Controls.Add(this.numRotateAngle);
            this.pnlManipulation.Controls.Add(this.lockProportionCheckBox);
            this.pnlManipulation.Controls.Add(this.btnDefaultCropSize);
            this.pnlManipulation.Controls.Add(this.lblRotateAngle);
            this.pnlManipulation.Controls.Add(this.resetButton);
            this.pnlManipulation.Controls.Add(this.btnTwain);
            this.pnlManipulation.Controls.Add(this.btnFlipHorizontal);
            this.pnlManipulation.Controls.Add(this.btnFlipVertical);
            this.pnlManipulation.Controls.Add(this.btnSave);
            this.pnlManipulation.Controls.Add(this.btnCropSave);
            this.pnlManipulation.Controls.Add(this.btnLoadImage);
            this.pnlManipulation.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlManipulation.Location = new System.Drawing.Point(332, 0);
            this.pnlManipulation.Name = "pnlManipulation";
            this.pnlManipulation.Size = new System.Drawing.Size(128, 465);
            this.pnlManipulation.TabIndex = 72;
            // 
            // numRotateAngle
            // 
            this.numRotateAngle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.numRotateAngle.AutoSize = true;
            this.numRotateAngle.Enabled = false;
            this.numRotateAngle.Location = new System.Drawing.Point(13, 298);
            this.numRotateAngle.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.numRotateAngle.Minimum = new decimal(new int[] {
            360,
            0,
            0,
            -2147483648});
            this.numRotateAngle.Name = "numRotateAngle";
            this.numRotateAngle.Size = new System.Drawing.Size(101, 20);
            this.numRotateAngle.TabIndex = 81;
            this.numRotateAngle.ValueChanged += new System.EventHandler(this.numRotateAngle_ValueChanged);
            // 
            // lockProportionCheckBox
            // 
            this.lockProportionCheckBox.AutoSize = true;
            this.lockProportionCheckBox.Checked = true;
            this.lockProportionCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.lockProportionCheckBox.Enabled = false;
            this.lockProportionCheckBox.Location = new System.Drawing.Point(13, 336);
            this.lockProportionCheckBox.Name = "lockProportionCheckBox";
            this.lockProportionCheckBox.Size = new System.Drawing.Size(101, 17);
            this.lockProportionCheckBox.TabIndex = 69;
            this.lockProportionCheckBox.Text = "Lock Proportion";
            // 
            // btnDefaultCropSize
            // 
            this.btnDefaultCropSize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDefaultCropSize.Enabled = false;
            this.btnDefaultCropSize.Location = new System.Drawing.Point(13, 244);
            this.btnDefaultCropSize.Name = "btnDefaultCropSize";
            this.btnDefaultCropSize.Size = new System.Drawing.Size(101, 23);
            this.btnDefaultCropSize.TabIndex = 70;
            this.btnDefaultCropSize.Text = "Default Crop";
            this.btnDefaultCropSize.Click += new System.EventHandler(this.btnDefaultCropSize_Click);
            // 
            // lblRotateAngle
            // 
            this.lblRotateAngle.AutoSize = true;
            this.lblRotateAngle.Location = new System.Drawing.Point(11, 282);
            this.lblRotateAngle.Margin = new System.Windows.Forms.Padding(0);
            this.lblRotateAngle.Name = "lblRotateAngle";
            this.lblRotateAngle.Size = new System.Drawing.Size(39, 13);
            this.lblRotateAngle.TabIndex = 80;
            this.lblRotateAngle.Text = "Rotate";
            // 
            // resetButton
            // 
            this.resetButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resetButton.Enabled = false;
            this.resetButton.Location = new System.Drawing.Point(13, 215);
            this.resetButton.Name = "resetButton";
            this.resetButton.Size = new System.Drawing.Size(101, 23);
            this.resetButton.TabIndex = 73;
            this.resetButton.Text = "Reset Image";
            this.resetButton.UseVisualStyleBackColor = true;
            this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
            // 
            // btnTwain
            // 
            this.btnTwain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTwain.Location = new System.Drawing.Point(13, 128);
            this.btnTwain.Name = "btnTwain";
            this.btnTwain.Size = new System.Drawing.Size(101, 23);
            this.btnTwain.TabIndex = 87;
            this.btnTwain.Text = "Camera";
            this.btnTwain.UseVisualStyleBackColor = true;
            this.btnTwain.Click += new System.EventHandler(this.btnTwain_Click);
            // 
            // btnFlipHorizontal
            // 
            this.btnFlipHorizontal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFlipHorizontal.Enabled = false;
            this.btnFlipHorizontal.Location = new System.Drawing.Point(13, 186);
            this.btnFlipHorizontal.Name = "btnFlipHorizontal";
            this.btnFlipHorizontal.Size = new System.Drawing.Size(101, 23);
            this.btnFlipHorizontal.TabIndex = 70;
            this.btnFlipHorizontal.Text = "Flip Horizontal";
            this.btnFlipHorizontal.Click += new System.EventHandler(this.btnFlipHorizontal_Click);
            // 
            // btnFlipVertical
            // 
            this.btnFlipVertical.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFlipVertical.Enabled = false;
            this.btnFlipVertical.Location = new System.Drawing.Point(13, 157);
            this.btnFlipVertical.Name = "btnFlipVertical";
            this.btnFlipVertical.Size = new System.Drawing.Size(101, 23);
            this.btnFlipVertical.TabIndex = 69;
            this.btnFlipVertical.Text = "Flip Vertical";
            this.btnFlipVertical.Click += new System.EventHandler(this.btnFlipVertical_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Enabled = false;
            this.btnSave.Location = new System.Drawing.Point(13, 12);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(101, 23);
            this.btnSave.TabIndex = 83;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCropSave
            // 
            this.btnCropSave.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCropSave.Enabled = false;
            this.btnCropSave.Location = new System.Drawing.Point(13, 41);
            this.btnCropSave.Name = "btnCropSave";
            this.btnCropSave.Size = new System.Drawing.Size(101, 23);
            this.btnCropSave.TabIndex = 81;
            this.btnCropSave.Text = "Crop && Save";
            this.btnCropSave.Click += new System.EventHandler(this.btnCropSave_Click);
            // 
            // btnLoadImage
            // 
            this.btnLoadImage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLoadImage.Location = new System.Drawing.Point(13, 70);
            this.btnLoadImage.Name = "btnLoadImage";
            this.btnLoadImage.Size = new System.Drawing.Size(101, 23);
            this.btnLoadImage.TabIndex = 82;
            this.btnLoadImage.Text = "Browse";
            this.btnLoadImage.Click += new System.EventHandler(this.btnLoadImage_Click);
            // 
            // buttonSelectSource
            // 
            this.buttonSelectSource.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectSource.Location = new System.Drawing.Point(13, 99);
            this.buttonSelectSource.Name = "buttonSelectSource";
            this.buttonSelectSource.Size = new System.Drawing.Size(101, 23);
            this.buttonSelectSource.TabIndex = 88;
            this.buttonSelectSource.Text = "Select Source";
            this.buttonSelectSource.UseVisualStyleBackColor = true;
            this.buttonSelectSource.Click += new System.EventHandler(this.buttonSelectSource_Click);
            // 
            // FormTakePicture
            // 
            this.ClientSize = new System.Drawing.Size(460, 465);
            this.Controls.Add(this.basePanel);
            this.Controls.Add(this.btnClose);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(420, 504);
            this.Name = "FormTakePicture";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Take Picture";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormTakePicture_FormClosing);
            this.basePanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.hidablePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.pnlManipulation.ResumeLayout(false);
            this.pnlManipulation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numRotateAngle)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Panel basePanel;
        private System.Windows.Forms.Panel pnlManipulation;
        private System.Windows.Forms.Button btnFlipVertical;
        private System.Windows.Forms.Label lblRotateAngle;
        private System.Windows.Forms.Button btnFlipHorizontal;
        private System.Windows.Forms.NumericUpDown numRotateAngle;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblImageRatio;
        private System.Windows.Forms.Label lblCropRatio;
        private System.Windows.Forms.Button btnTwain;
        private System.Windows.Forms.Panel hidablePanel;
        private Common.PictureBoxAdjustControl pictureBoxAdjustControl1;
        private System.Windows.Forms.Button btnDefaultCropSize;
        private System.Windows.Forms.Button resetButton;
        private System.Windows.Forms.CheckBox lockProportionCheckBox;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.Button btnCropSave;
        private System.Windows.Forms.Button btnLoadImage;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button buttonSelectSource;
    }
}
