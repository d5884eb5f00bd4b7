/*
 * Fills one column of a DataTable with a counter formatted as prefix plus zero-padded number, over
 * the rows its default view shows, and can append new rows when the run passes the last row. The
 * caller sets DataTable and MainDGVColumns, and optionally PrimaryColumnIndex and PrimaryRowIndex,
 * before Load builds the column list, the template row for new records and the numeric limits.
 * Each Update click writes through UpdateValues, then re-reads the rows so counts and limits
 * follow the changed table.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Common;
using UI.Common;

namespace CardProduction
{
	public class FormSequence : Form
	{
		/// <summary>
		/// Edited in place: filled values and appended rows go straight into the caller's table.
		/// </summary>
		private DataTable dataTable;

		/// <summary>
		/// Rows in the order the default view filters and sorts them; the one-based start row
		/// indexes into this array.
		/// </summary>
		private DataRow[] gridRows;

		/// <summary>
		/// Set as soon as an update begins, even if it then fails, and turned into Yes or No when
		/// the form closes.
		/// </summary>
		private bool isUpdated = false;

		/// <summary>
		/// One-based; the setter adds one to a zero-based index, so the default 1 means the first
		/// row.
		/// </summary>
		private int primaryRowIndex = 1;

		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Button btnUpdate;

		private System.Windows.Forms.Button btnClose;

		private ComboBox cmbFillColumn;

		private System.Windows.Forms.Label label1;

		private System.Windows.Forms.Label label2;

		private NumericUpDown numStartValue;

		private NumericUpDown numUpdateCount;

		private System.Windows.Forms.Label label5;

		private NumericUpDown numStartRow;

		private System.Windows.Forms.Label label6;

		private System.Windows.Forms.Label label4;

		private System.Windows.Forms.Label lblGridRowsCount;

		private DataGridView newRowValuesDGV;

		private CheckBox chkAddNew;

		private System.Windows.Forms.Label lblNewAvailable;

		private NumericUpDown numLeadingCount;

		private System.Windows.Forms.Label label3;

		private TextBox txtPrefix;

		private System.Windows.Forms.Label label7;
		/// <summary>
		/// Column j of these must line up with table column j, since UpdateValues copies template
		/// cells into new rows by position.
		/// </summary>
		public DataGridViewColumnCollection MainDGVColumns
		{
			get;
			set;
		}

		public DataTable DataTable
		{
			set
			{
				dataTable = value;
			}
		}

		[System.ComponentModel.DefaultValue(-1)]
		public int PrimaryColumnIndex
		{
			get;
			set;
		}

		public int PrimaryRowIndex
		{
			get
			{
				return primaryRowIndex;
			}

			set
			{
				primaryRowIndex = value + 1;
			}
		}

		public FormSequence()
		{
			InitializeComponent();
			newRowValuesDGV.Width = Width - 48;
			// The designer caps the count at 1; this lets it reach any int.
			numUpdateCount.Maximum = int.MaxValue;
		}

		private void dlgSequence_Load(object sender, EventArgs e)
		{
			LoadData();
		}

		private void RefreshGridRows()
		{
			// Uses the view's own filter and sort so row numbers match what the main grid shows.
			gridRows = dataTable.Select(dataTable.DefaultView.RowFilter, dataTable.DefaultView.Sort);
		}

		private void UpdateNumberFields()
		{
			// One past the last row is allowed, so a run can start after the end and consist only
			// of appended rows.
			numStartRow.Maximum = gridRows.Length + 1;
			lblGridRowsCount.Text = gridRows.Length.ToString();
		}

		private void LoadData()
		{
			// Returns true only when the table has no primary key and more than one unique column.
			if (CannotAddNew())
			{
				lblNewAvailable.Text = "Not Availalbe";
				chkAddNew.Enabled = false;
			}
			else
			{
				lblNewAvailable.Text = "";
				FillNewRowValuesDGV();
			}

			RefreshGridRows();
			cmbFillColumn.Items.Clear();
			foreach (DataColumn col in dataTable.Columns)
			{
				cmbFillColumn.Items.Add(col.ColumnName);
			}
			if (PrimaryColumnIndex >= 0)
			{
				cmbFillColumn.SelectedIndex = PrimaryColumnIndex;
			}
			// Example: 10 rows and PrimaryRowIndex 4 give start row 4 and update count 7, covering
			// rows 4 to 10.
			if (gridRows.Length >= 1 &&
				PrimaryRowIndex >= 1)
			{
				numStartRow.Maximum = gridRows.Length + 1;
				numStartRow.Value = PrimaryRowIndex;
				numUpdateCount.Value = gridRows.Length - numStartRow.Value + 1;
			}
			else
			{
				numStartRow.Maximum = 1;
				numStartRow.Value = 1;
				numUpdateCount.Minimum = 1;
				numUpdateCount.Value = 1;
			}
			lblGridRowsCount.Text = gridRows.Length.ToString();
			// Keeps start value plus count minus one within int range, so the counter cannot
			// overflow: a count of 5 caps the start at int.MaxValue - 4.
			numStartValue.Maximum = int.MaxValue - numUpdateCount.Value + 1;
		}

		private bool CannotAddNew()
		{
			bool retVal = dataTable.PrimaryKey.Length == 0;
			int uniqueColumnCount = 0;
			foreach (DataColumn col in dataTable.Columns)
			{
				if (col.Unique)
				{
					uniqueColumnCount++;
				}
			}
			retVal = retVal && uniqueColumnCount > 1;
			return retVal;
		}

		private void FillNewRowValuesDGV()
		{
			for (int i = newRowValuesDGV.Rows.Count - 1; i >= 0; i--)
			{
				// Removes index 0 once per existing row, which empties the grid.
				newRowValuesDGV.Rows.RemoveAt(0);
			}
			for (int i = newRowValuesDGV.Columns.Count - 1; i >= 0; i--)
			{
				newRowValuesDGV.Columns.RemoveAt(0);
			}

			for (int i = 0; i < MainDGVColumns.Count; i++)
			{
				newRowValuesDGV.Columns.Add((DataGridViewColumn)MainDGVColumns[i].Clone());
				newRowValuesDGV.Columns[i].ValueType = MainDGVColumns[i].ValueType;
			}

			// This single row holds the values each appended record gets outside the fill column.
			newRowValuesDGV.Rows.Add();
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			DialogResult = isUpdated ? DialogResult.Yes : DialogResult.No;
			Close();
		}

		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			// The warning does not stop the update: only the available rows are filled and nothing
			// is appended.
			if (!chkAddNew.Checked &&
				gridRows.Length - numStartRow.Value + 1 - numUpdateCount.Value < 0)
			{
				CommonDialogs.ShowWarningBox("Update count is bigger than records available. New records will not be added because option was not selected.");
			}
			try
			{
				UpdateValues();
			}
			catch (Exception ex)
			{
				CommonDialogs.ShowErrorBox("Update failed. Exception: {0}", ex.Message);
			}
			finally
			{
				// Runs after a failure too, since some rows may already be changed or appended.
				RefreshGridRows();
				UpdateNumberFields();
			}
		}

		private void UpdateValues()
		{
			isUpdated = true;
			int startValue = (int)numStartValue.Value;
			// Caps the count at the rows left from the start row: 10 rows, start 8 and count 5
			// leave 3, so rows 8 to 10 are filled and, with appending on, 2 rows are added.
			int rowsToUpdateCount = (int)(gridRows.Length - numStartRow.Value + 1 - numUpdateCount.Value) >= 0 ? (int)numUpdateCount.Value : (int)(gridRows.Length - numStartRow.Value + 1);
			int fillColumnIndex = dataTable.Columns.IndexOf(cmbFillColumn.SelectedItem.ToString());
			string prefix = txtPrefix.Text.Trim();
			for (int i = 0; i < rowsToUpdateCount; i++)
			{
				// Pads to numLeadingCount digits: prefix "A", width 4 and value 7 give "A0007";
				// width 0 adds no padding.
				gridRows[(int)numStartRow.Value - 1 + i][fillColumnIndex] = string.Format("{0}{1:D" + numLeadingCount.Value + "}", prefix, startValue++);
			}

			if (chkAddNew.Checked)
			{
				// The counter goes on where the filled rows stopped; empty template cells become
				// DBNull.
				for (int i = rowsToUpdateCount; i < numUpdateCount.Value; i++)
				{
					DataRow newRow = dataTable.NewRow();
					for (int j = 0; j < newRowValuesDGV.Columns.Count; j++)
					{
						if (j != fillColumnIndex)
						{
							newRow[j] = newRowValuesDGV[j, 0].Value ?? DBNull.Value;
						}
						else
						{
							newRow[j] = string.Format("{0}{1:D" + numLeadingCount.Value + "}", prefix, startValue++);
						}
					}
					dataTable.Rows.Add(newRow);
				}
			}
		}

		private void numStartRow_ValueChanged(object sender, EventArgs e)
		{
		}

		private void chkAddNew_CheckedChanged(object sender, EventArgs e)
		{
			newRowValuesDGV.Enabled = chkAddNew.Checked;
			if (chkAddNew.Checked)
			{
				// With appending on, the fill column is forced to the first primary key column, or
				// the first column if there is none, and locked.
				cmbFillColumn.SelectedItem = dataTable.PrimaryKey.Length > 0 ? dataTable.PrimaryKey[0].ColumnName : cmbFillColumn.Items[0];
				cmbFillColumn.Enabled = false;
				if (dataTable.PrimaryKey.Length > 0)
				{
					// Read-only because UpdateValues writes the counter into this column anyway.
					newRowValuesDGV[dataTable.PrimaryKey[0].ColumnName, 0].ReadOnly = true;
				}
			}
			else
			{
				cmbFillColumn.Enabled = true;
			}
		}

		private void dlgSequence_Resize(object sender, EventArgs e)
		{
			newRowValuesDGV.Width = this.Width - 48;
		}

		private void newRowValuesDGV_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			CommonDialogs.ShowErrorBox("Exception: {0}", e.Exception.Message);
			// Suppresses the grid's exception and cancels the change so the cell can be corrected.
			e.ThrowException = false;
			e.Cancel = true;
		}

		private void newRowValuesDGV_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
		}

		private void numUpdateCount_ValueChanged(object sender, EventArgs e)
		{
			numStartValue.Maximum = int.MaxValue - numUpdateCount.Value + 1;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			btnUpdate = new System.Windows.Forms.Button();
			btnClose = new System.Windows.Forms.Button();
			cmbFillColumn = new ComboBox();
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			numStartValue = new NumericUpDown();
			numUpdateCount = new NumericUpDown();
			label5 = new System.Windows.Forms.Label();
			numStartRow = new NumericUpDown();
			label6 = new System.Windows.Forms.Label();
			label4 = new System.Windows.Forms.Label();
			lblGridRowsCount = new System.Windows.Forms.Label();
			newRowValuesDGV = new DataGridView();
			chkAddNew = new CheckBox();
			lblNewAvailable = new System.Windows.Forms.Label();
			numLeadingCount = new NumericUpDown();
			label3 = new System.Windows.Forms.Label();
			txtPrefix = new TextBox();
			label7 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(numStartValue)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numUpdateCount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numStartRow)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(newRowValuesDGV)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numLeadingCount)).BeginInit();
			SuspendLayout();
			// 
			// btnUpdate
			// 
			btnUpdate.Location = new System.Drawing.Point(108, 193);
			btnUpdate.Name = "btnUpdate";
			btnUpdate.Size = new System.Drawing.Size(75, 23);
			btnUpdate.TabIndex = 0;
			btnUpdate.Text = "Update";
			btnUpdate.UseVisualStyleBackColor = true;
			btnUpdate.Click += btnUpdate_Click;
			// 
			// btnClose
			// 
			btnClose.Location = new System.Drawing.Point(202, 193);
			btnClose.Name = "btnClose";
			btnClose.Size = new System.Drawing.Size(75, 23);
			btnClose.TabIndex = 1;
			btnClose.Text = "Close";
			btnClose.UseVisualStyleBackColor = true;
			btnClose.Click += btnClose_Click;
			// 
			// cmbFillColumn
			// 
			cmbFillColumn.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbFillColumn.FormattingEnabled = true;
			cmbFillColumn.Location = new System.Drawing.Point(15, 25);
			cmbFillColumn.Name = "cmbFillColumn";
			cmbFillColumn.Size = new System.Drawing.Size(127, 21);
			cmbFillColumn.TabIndex = 2;
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(12, 9);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(57, 13);
			label1.TabIndex = 3;
			label1.Text = "Fill Column";
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(245, 9);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(59, 13);
			label2.TabIndex = 4;
			label2.Text = "Start Value";
			// 
			// numStartValue
			// 
			numStartValue.Location = new System.Drawing.Point(248, 25);
			numStartValue.Maximum = new decimal(new int[] { 1, 0, 0, 0 });
			numStartValue.Name = "numStartValue";
			numStartValue.Size = new System.Drawing.Size(126, 20);
			numStartValue.TabIndex = 5;
			numStartValue.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// numUpdateCount
			// 
			numUpdateCount.Location = new System.Drawing.Point(151, 88);
			numUpdateCount.Maximum = new decimal(new int[] { 1, 0, 0, 0 });
			numUpdateCount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			numUpdateCount.Name = "numUpdateCount";
			numUpdateCount.Size = new System.Drawing.Size(99, 20);
			numUpdateCount.TabIndex = 6;
			numUpdateCount.Value = new decimal(new int[] { 1, 0, 0, 0 });
			numUpdateCount.ValueChanged += numUpdateCount_ValueChanged;
			// 
			// label5
			// 
			label5.AutoSize = true;
			label5.Location = new System.Drawing.Point(148, 72);
			label5.Name = "label5";
			label5.Size = new System.Drawing.Size(73, 13);
			label5.TabIndex = 13;
			label5.Text = "Update Count";
			// 
			// numStartRow
			// 
			numStartRow.Location = new System.Drawing.Point(16, 88);
			numStartRow.Maximum = new decimal(new int[] { 1, 0, 0, 0 });
			numStartRow.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			numStartRow.Name = "numStartRow";
			numStartRow.Size = new System.Drawing.Size(126, 20);
			numStartRow.TabIndex = 11;
			numStartRow.Value = new decimal(new int[] { 1, 0, 0, 0 });
			numStartRow.ValueChanged += numStartRow_ValueChanged;
			// 
			// label6
			// 
			label6.AutoSize = true;
			label6.Location = new System.Drawing.Point(13, 59);
			label6.Name = "label6";
			label6.Size = new System.Drawing.Size(90, 13);
			label6.TabIndex = 10;
			label6.Text = "Grid Rows Count:";
			// 
			// label4
			// 
			label4.AutoSize = true;
			label4.Location = new System.Drawing.Point(12, 72);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(83, 13);
			label4.TabIndex = 14;
			label4.Text = "Start Row Index";
			// 
			// lblGridRowsCount
			// 
			lblGridRowsCount.AutoSize = true;
			lblGridRowsCount.Location = new System.Drawing.Point(100, 59);
			lblGridRowsCount.Name = "lblGridRowsCount";
			lblGridRowsCount.Size = new System.Drawing.Size(13, 13);
			lblGridRowsCount.TabIndex = 15;
			lblGridRowsCount.Text = "0";
			// 
			// newRowValuesDGV
			// 
			newRowValuesDGV.AllowUserToAddRows = false;
			newRowValuesDGV.AllowUserToDeleteRows = false;
			newRowValuesDGV.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			newRowValuesDGV.Enabled = false;
			newRowValuesDGV.Location = new System.Drawing.Point(16, 137);
			newRowValuesDGV.Name = "newRowValuesDGV";
			newRowValuesDGV.RowHeadersVisible = false;
			newRowValuesDGV.Size = new System.Drawing.Size(370, 42);
			newRowValuesDGV.TabIndex = 16;
			newRowValuesDGV.CellValidating += newRowValuesDGV_CellValidating;
			newRowValuesDGV.DataError += newRowValuesDGV_DataError;
			// 
			// chkAddNew
			// 
			chkAddNew.AutoSize = true;
			chkAddNew.Location = new System.Drawing.Point(16, 114);
			chkAddNew.Name = "chkAddNew";
			chkAddNew.Size = new System.Drawing.Size(163, 17);
			chkAddNew.TabIndex = 17;
			chkAddNew.Text = "Add New Records If Needed";
			chkAddNew.UseVisualStyleBackColor = true;
			chkAddNew.CheckedChanged += chkAddNew_CheckedChanged;
			// 
			// lblNewAvailable
			// 
			lblNewAvailable.AutoSize = true;
			lblNewAvailable.Location = new System.Drawing.Point(185, 115);
			lblNewAvailable.Name = "lblNewAvailable";
			lblNewAvailable.Size = new System.Drawing.Size(69, 13);
			lblNewAvailable.TabIndex = 18;
			lblNewAvailable.Text = "Not available";
			// 
			// numLeadingCount
			// 
			numLeadingCount.Location = new System.Drawing.Point(380, 26);
			numLeadingCount.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
			numLeadingCount.Name = "numLeadingCount";
			numLeadingCount.Size = new System.Drawing.Size(72, 20);
			numLeadingCount.TabIndex = 19;
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.Location = new System.Drawing.Point(377, 9);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(106, 13);
			label3.TabIndex = 20;
			label3.Text = "Leading Zeros Count";
			// 
			// txtPrefix
			// 
			txtPrefix.Location = new System.Drawing.Point(154, 26);
			txtPrefix.Name = "txtPrefix";
			txtPrefix.Size = new System.Drawing.Size(88, 20);
			txtPrefix.TabIndex = 21;
			// 
			// label7
			// 
			label7.AutoSize = true;
			label7.Location = new System.Drawing.Point(151, 10);
			label7.Name = "label7";
			label7.Size = new System.Drawing.Size(33, 13);
			label7.TabIndex = 22;
			label7.Text = "Prefix";
			// 
			// FormSequence
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(483, 232);
			Controls.Add(label7);
			Controls.Add(txtPrefix);
			Controls.Add(label3);
			Controls.Add(numLeadingCount);
			Controls.Add(lblNewAvailable);
			Controls.Add(chkAddNew);
			Controls.Add(newRowValuesDGV);
			Controls.Add(lblGridRowsCount);
			Controls.Add(label4);
			Controls.Add(label5);
			Controls.Add(numStartRow);
			Controls.Add(label6);
			Controls.Add(numUpdateCount);
			Controls.Add(numStartValue);
			Controls.Add(label2);
			Controls.Add(label1);
			Controls.Add(cmbFillColumn);
			Controls.Add(btnClose);
			Controls.Add(btnUpdate);
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			Name = "dlgSequence";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Sequence";
			Load += dlgSequence_Load;
			Resize += dlgSequence_Resize;
			((System.ComponentModel.ISupportInitialize)(numStartValue)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numUpdateCount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numStartRow)).EndInit();
			((System.ComponentModel.ISupportInitialize)(newRowValuesDGV)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numLeadingCount)).EndInit();
			ResumeLayout(false);
			PerformLayout();

		}
	}
}
