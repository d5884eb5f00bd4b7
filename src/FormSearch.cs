/*
 * A search dialog finds text in one chosen visible column of the owning main form's grid. On load
 * it lists the grid's visible column headers and maps each header to its column name. A search
 * trims the typed text, turns leading or trailing asterisks into a search type, and moves the
 * grid's current cell to the chosen column on the current row. It then passes the string, type,
 * direction and start flag to the main form's ManualSearch, where -1 means no match. The shared
 * flag isStartFromTop decides whether Find searches with Next or Forward and which buttons SetupUI
 * enables; it is set by From Current, column changes and text edits, and cleared after a match.
 */
namespace CardProduction
{
    using Common;
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows.Forms;

    internal class FormSearch : Form
    {
        private Button btnClose;
        private Button btnPre;
        private Button btnSearch;
        private Button btnSelect;
        private CheckBox chIncremental;
        private CheckBox chkFromCurrent;
        private System.ComponentModel.IContainer components = null;
        private ComboBox cmbColumns;
        /// <summary>
        /// Maps the header text shown in cmbColumns to the grid column's Name, because the row's
        /// Cells indexer in MoveSearchCursor takes the Name, not the header.
        /// </summary>
        private NameValueCollection columnNamesByHeader = null;
        /// <summary>
        /// True until a search matches; while true, Find uses Next, reads "Find", and leaves Find
        /// Previous disabled.
        /// </summary>
        private bool isStartFromTop = true;
        private Label label1;
        private Label label2;
        private Label label4;
        /// <summary>
        /// Used only to call ManualSearch; every other grid access goes through base.Owner, which
        /// must also be a FormMain for the casts to succeed.
        /// </summary>
        private FormMain mainForm;
        private TextBox txtResult;
        private TextBox txtSearch;

        public FormSearch(FormMain mainForm)
        {
            this.mainForm = mainForm;
            this.InitializeComponent();
            this.columnNamesByHeader = new NameValueCollection();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Dispose(true);
        }

        private void btnClose_Click_1(object sender, EventArgs e)
        {
            this.Dispose(true);
        }

        /// <summary>
        /// MoveSearchCursor leaves the buttons disabled, so SetupUI must run afterwards to enable
        /// them again.
        /// </summary>
        internal void btnPre_Click(object sender, EventArgs e)
        {
            this.MoveSearchCursor(Enums.SearchDirection.Backward);
            this.FocusSearchText();
            this.SetupUI();
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            this.StartSearching();
            this.FocusSearchText();
        }

        /// <summary>
        /// Selects whichever row is current in the owner's grid, where a matching search may have
        /// left the cursor.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            ((FormMain)base.Owner).DataGridViewReference.CurrentRow.Selected = true;
            this.FocusSearchText();
        }

        private void button2_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Incremental mode hides both find buttons because each text change runs its own search.
        /// </summary>
        private void chIncremental_CheckedChanged(object sender, EventArgs e)
        {
            this.btnSearch.Visible = !this.chIncremental.Checked;
            this.btnPre.Visible = !this.chIncremental.Checked;
        }

        private void chkFromCurrent_CheckedChanged(object sender, EventArgs e)
        {
            // Ticked, the next search starts from the current row; unticked, from the top.
            this.isStartFromTop = !this.chkFromCurrent.Checked;
            this.SetupUI();
        }

        /// <summary>
        /// A new column restarts the search the same way a text edit does: from the top, unless
        /// From Current is ticked.
        /// </summary>
        private void cmbColumns_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.isStartFromTop = !this.chkFromCurrent.Checked;
            this.SetupUI();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs from Load, once Owner is set.
        /// </summary>
        private void FillDropDownColumns()
        {
            this.cmbColumns.Items.Clear();
            DataGridViewColumnCollection columns = ((FormMain)base.Owner).DataGridViewReference.Columns;
            foreach (DataGridViewColumn column in columns)
            {
                if (column.Visible)
                {
                    this.cmbColumns.Items.Add(column.HeaderText);
                    // Set, not Add: Add appends under the same key, and two visible columns with
                    // one header would give a comma-joined name that the grid cannot resolve.
                    this.columnNamesByHeader[column.HeaderText] = column.Name;
                }
                // This check sits inside the loop, so the selection is set again after every
                // column. The final selection is the header of the column holding the grid's
                // current cell, which needs a current cell to exist.
                if (this.cmbColumns.Items.Count > 0)
                {
                    this.cmbColumns.SelectedItem = ((FormMain)base.Owner).DataGridViewReference.Columns[((FormMain)base.Owner).DataGridViewReference.CurrentCell.ColumnIndex].HeaderText;
                }
            }
        }

        private void FocusSearchText()
        {
            this.txtSearch.Focus();
            this.txtSearch.SelectAll();
        }

        /// <summary>
        /// Strips the asterisks through the ref parameter and returns the matching type. Examples:
        /// "abc*" becomes "abc" with StartWith, "*abc" becomes "abc" with EndWith, and "abc" stays
        /// Normal. When Incremental is ticked, that type wins and the string is left unchanged.
        /// </summary>
        private Enums.SearchTypes GetSearchType(ref string searchString)
        {
            if (this.chIncremental.Checked)
            {
                return Enums.SearchTypes.Incremental;
            }
            // Both ends starred is checked first. Otherwise "*abc*" would be taken as EndWith and
            // keep its trailing asterisk. Example: "*abc*" becomes "abc" with type Full.
            // A lone "*" is left to the next test, which empties it (an empty search matches
            // nothing).
            if (searchString.Length > 1 && searchString.StartsWith("*") && searchString.EndsWith("*"))
            {
                searchString = searchString.Remove(0, 1);
                searchString = searchString.Remove(searchString.Length - 1);
                return Enums.SearchTypes.Full;
            }
            if (searchString.StartsWith("*"))
            {
                searchString = searchString.Remove(0, 1);
                return Enums.SearchTypes.EndWith;
            }
            if (searchString.EndsWith("*"))
            {
                searchString = searchString.Remove(searchString.Length - 1);
                return Enums.SearchTypes.StartWith;
            }
            return Enums.SearchTypes.Normal;
        }

        /// <summary>
        /// SuspendLayout and ResumeLayout wrap the setup so layout runs once. The Close button is
        /// wired to btnClose_Click_1.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtSearch = new TextBox();
            this.chIncremental = new CheckBox();
            this.btnSearch = new Button();
            this.cmbColumns = new ComboBox();
            this.btnPre = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label4 = new Label();
            this.txtResult = new TextBox();
            this.btnSelect = new Button();
            this.chkFromCurrent = new CheckBox();
            this.btnClose = new Button();
            base.SuspendLayout();
            this.txtSearch.Location = new System.Drawing.Point(0x34, 0x17);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(0x110, 20);
            this.txtSearch.TabIndex = 0;
            this.txtSearch.KeyPress += new KeyPressEventHandler(this.txtSearch_KeyPress);
            this.txtSearch.TextChanged += new EventHandler(this.txtSearch_TextChanged);
            this.chIncremental.AutoSize = true;
            this.chIncremental.Location = new System.Drawing.Point(4, 0);
            this.chIncremental.Name = "chIncremental";
            this.chIncremental.Size = new System.Drawing.Size(0x76, 0x11);
            this.chIncremental.TabIndex = 1;
            this.chIncremental.Text = "Incremental Search";
            this.chIncremental.CheckedChanged += new EventHandler(this.chIncremental_CheckedChanged);
            this.btnSearch.Location = new System.Drawing.Point(4, 0x6f);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(0x53, 20);
            this.btnSearch.TabIndex = 2;
            this.btnSearch.Text = "Find";
            this.btnSearch.Click += new EventHandler(this.btnSearch_Click);
            this.cmbColumns.FormattingEnabled = true;
            this.cmbColumns.Location = new System.Drawing.Point(0x34, 50);
            this.cmbColumns.Name = "cmbColumns";
            this.cmbColumns.Size = new System.Drawing.Size(0x110, 0x15);
            this.cmbColumns.TabIndex = 3;
            this.cmbColumns.SelectedIndexChanged += new EventHandler(this.cmbColumns_SelectedIndexChanged);
            this.btnPre.Location = new System.Drawing.Point(0x5d, 0x6f);
            this.btnPre.Name = "btnPre";
            this.btnPre.Size = new System.Drawing.Size(0x53, 20);
            this.btnPre.TabIndex = 5;
            this.btnPre.Text = "Find Previous";
            this.btnPre.Click += new EventHandler(this.btnPre_Click);
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 0x1a);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(30, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Find:";
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(5, 0x34);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0x20, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Field:";
            this.label2.Click += new EventHandler(this.label2_Click);
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(5, 0x4c);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(40, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "Result:";
            this.txtResult.BorderStyle = BorderStyle.FixedSingle;
            this.txtResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0xb1);
            this.txtResult.Location = new System.Drawing.Point(0x34, 0x4c);
            this.txtResult.Name = "txtResult";
            this.txtResult.ReadOnly = true;
            this.txtResult.Size = new System.Drawing.Size(0x110, 20);
            this.txtResult.TabIndex = 11;
            this.btnSelect.Location = new System.Drawing.Point(0xb6, 0x6f);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(0x44, 20);
            this.btnSelect.TabIndex = 12;
            this.btnSelect.Text = "Select";
            this.btnSelect.Click += new EventHandler(this.btnSelect_Click);
            this.chkFromCurrent.AutoSize = true;
            this.chkFromCurrent.Location = new System.Drawing.Point(0x80, 0);
            this.chkFromCurrent.Name = "chkFromCurrent";
            this.chkFromCurrent.Size = new System.Drawing.Size(0x56, 0x11);
            this.chkFromCurrent.TabIndex = 0x11;
            this.chkFromCurrent.Text = "From Current";
            this.chkFromCurrent.UseVisualStyleBackColor = true;
            this.chkFromCurrent.CheckedChanged += new EventHandler(this.chkFromCurrent_CheckedChanged);
            this.btnClose.Location = new System.Drawing.Point(0x100, 0x6f);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(0x44, 20);
            this.btnClose.TabIndex = 0x12;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new EventHandler(this.btnClose_Click_1);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(0x150, 0x91);
            base.Controls.Add(this.btnClose);
            base.Controls.Add(this.chkFromCurrent);
            base.Controls.Add(this.btnSelect);
            base.Controls.Add(this.txtResult);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.btnPre);
            base.Controls.Add(this.cmbColumns);
            base.Controls.Add(this.btnSearch);
            base.Controls.Add(this.chIncremental);
            base.Controls.Add(this.txtSearch);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "frmSearch";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Search";
            base.FormClosed += new FormClosedEventHandler(this.frmSearch_FormClosed);
            base.Load += new EventHandler(this.frmSearch_Load);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// The form is disposed on close, so it cannot be shown again after it closes.
        /// </summary>
        private void frmSearch_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.Dispose(true);
        }

        /// <summary>
        /// The columns are filled before SetupUI so that the selection change fired during filling
        /// does not leave the buttons out of step.
        /// </summary>
        private void frmSearch_Load(object sender, EventArgs e)
        {
            this.FillDropDownColumns();
            this.SetupUI();
        }

        private void label2_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Disables the buttons and calls Update so "Searching....." paints before the search runs
        /// on the same thread. The buttons come back only through SetupUI.
        /// </summary>
        private void MoveSearchCursor(Enums.SearchDirection direction)
        {
            this.txtResult.Text = "Searching.....";
            this.btnSearch.Enabled = false;
            this.btnPre.Enabled = false;
            this.btnSelect.Enabled = false;
            this.Update();
            string searchString = this.txtSearch.Text.Trim();
            Enums.SearchTypes searchType = this.GetSearchType(ref searchString);
            // Needs a selected column; with no selection, SelectedItem is null and this line
            // throws.
            string columnName = this.columnNamesByHeader[this.cmbColumns.SelectedItem.ToString().Trim()].Trim();
            ((FormMain)base.Owner).DataGridViewReference.CurrentCell = ((FormMain)base.Owner).DataGridViewReference.CurrentRow.Cells[columnName];
            // Only -1 counts as no match; any other return value is treated as a match.
            if (this.mainForm.ManualSearch(searchString, searchType, direction, this.isStartFromTop) == -1)
            {
                this.txtResult.ForeColor = System.Drawing.Color.Red;
                this.txtResult.Text = "No match";
            }
            else
            {
                this.txtResult.ForeColor = System.Drawing.Color.Green;
                this.txtResult.Text = "Match";
                // After a match, Find becomes Find Next (Forward) and Find Previous becomes
                // available. A miss leaves the flag unchanged.
                this.isStartFromTop = false;
            }
            this.txtResult.SelectAll();
        }

        /// <summary>
        /// Sets one of three states. In incremental mode, both find buttons and From Current are
        /// disabled. After a match, the button shows "Find Next" and Find Previous is enabled. On a
        /// fresh start, the button shows "Find" and Find Previous stays disabled.
        /// </summary>
        private void SetupUI()
        {
            if (this.chIncremental.Checked)
            {
                this.btnSearch.Enabled = false;
                this.btnPre.Enabled = false;
                this.chkFromCurrent.Enabled = false;
            }
            else if (!this.isStartFromTop)
            {
                this.btnSearch.Enabled = true;
                this.btnSearch.Text = "Find Next";
                this.btnPre.Enabled = true;
                this.chkFromCurrent.Enabled = true;
            }
            else
            {
                this.btnSearch.Enabled = true;
                this.btnSearch.Text = "Find";
                this.btnPre.Enabled = false;
                this.chkFromCurrent.Enabled = true;
            }
            this.btnSelect.Enabled = true;
            this.btnClose.Enabled = true;
            this.Update();
        }

        private void StartSearching()
        {
            if (this.isStartFromTop)
            {
                // The first search uses Next and later ones use Forward. The difference lies in
                // ManualSearch.
                this.MoveSearchCursor(Enums.SearchDirection.Next);
            }
            else
            {
                this.MoveSearchCursor(Enums.SearchDirection.Forward);
            }
            this.SetupUI();
        }

        private void txtSearch_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter acts the same as pressing Find.
            if (e.KeyChar == (char)Keys.Enter)
            {
                this.StartSearching();
                this.FocusSearchText();
            }
        }

        private void txtSearch_TextChanged(object sender, EventArgs e)
        {
            // Runs the search synchronously through Invoke on the owner's thread. It passes the
            // trimmed text with no asterisk parsing, always searches Forward without starting from
            // the top, and ignores the result, so txtResult does not change in this mode.
            if (this.chIncremental.Checked)
            {
                ((FormMain)base.Owner).Invoke(new FormMain.ManualSearchDelegate(((FormMain)base.Owner).ManualSearch), new object[] { this.txtSearch.Text.Trim(), Enums.SearchTypes.Incremental, Enums.SearchDirection.Forward, false });
            }
            else
            {
                // Editing the text in normal mode restarts the next search from the top, or from
                // the current row when From Current is ticked.
                this.isStartFromTop = !this.chkFromCurrent.Checked;
                this.SetupUI();
            }
        }
    }
}
