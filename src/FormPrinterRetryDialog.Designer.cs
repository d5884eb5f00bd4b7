using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Printing;

namespace CardProduction
{
    partial class FormPrinterRetry
    {
        private System.Windows.Forms.Label label1;

        private System.Windows.Forms.Button waitButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button cancelAllButton;

        private System.Windows.Forms.Button ejectCardButton;

        private System.Windows.Forms.Button cancelJobButton;

        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.waitButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ejectCardButton = new System.Windows.Forms.Button();
            this.cancelJobButton = new System.Windows.Forms.Button();
            this.cancelAllButton = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(58, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(266, 26);
            this.label1.TabIndex = 0;
            this.label1.Text = "Timeout expired while waiting for printer READY status.\r\nWhat to do next?";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // waitButton
            // 
            this.waitButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.waitButton.Location = new System.Drawing.Point(12, 86);
            this.waitButton.Name = "waitButton";
            this.waitButton.Size = new System.Drawing.Size(84, 23);
            this.waitButton.TabIndex = 1;
            this.waitButton.Text = "Keep waiting";
            this.waitButton.UseVisualStyleBackColor = true;
            this.waitButton.Click += new System.EventHandler(this.waitButton_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.ejectCardButton);
            this.panel1.Controls.Add(this.cancelJobButton);
            this.panel1.Controls.Add(this.cancelAllButton);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.waitButton);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(386, 120);
            this.panel1.TabIndex = 2;
            // 
            // ejectCardButton
            // 
            this.ejectCardButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ejectCardButton.Location = new System.Drawing.Point(290, 86);
            this.ejectCardButton.Name = "ejectCardButton";
            this.ejectCardButton.Size = new System.Drawing.Size(84, 23);
            this.ejectCardButton.TabIndex = 4;
            this.ejectCardButton.Text = "Eject card";
            this.ejectCardButton.UseVisualStyleBackColor = true;
            this.ejectCardButton.Click += new System.EventHandler(this.ejectCardButton_Click);
            // 
            // cancelJobButton
            // 
            this.cancelJobButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelJobButton.Location = new System.Drawing.Point(102, 86);
            this.cancelJobButton.Name = "cancelJobButton";
            this.cancelJobButton.Size = new System.Drawing.Size(88, 23);
            this.cancelJobButton.TabIndex = 3;
            this.cancelJobButton.Text = "Cancel job";
            this.cancelJobButton.UseVisualStyleBackColor = true;
            this.cancelJobButton.Click += new System.EventHandler(this.cancelJobButton_Click);
            // 
            // cancelAllButton
            // 
            this.cancelAllButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelAllButton.Location = new System.Drawing.Point(196, 86);
            this.cancelAllButton.Name = "cancelAllButton";
            this.cancelAllButton.Size = new System.Drawing.Size(88, 23);
            this.cancelAllButton.TabIndex = 2;
            this.cancelAllButton.Text = "Cancel all";
            this.cancelAllButton.UseVisualStyleBackColor = true;
            this.cancelAllButton.Click += new System.EventHandler(this.cancelAllButton_Click);
            // 
            // PrinterRetryDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(386, 120);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PrinterRetryDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Printing failed";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
