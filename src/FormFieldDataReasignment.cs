/*
 * A modal dialog that writes one typed value into a column of the DataTable the caller passes in.
 * The DataTable setter must run before Update is clicked, because it fills both column lists and
 * the click handler reads the table. Each click converts the text once, then walks the rows
 * matching the table's default view filter. If that option is chosen, it also skips rows whose
 * filter column differs as text from the typed filter value. A click that wrote any row sets
 * isUpdated, which OnFormClosing turns into the dialog's result.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common;

namespace CardProduction
{
    /// <summary>
    /// Macros > Update fields: writes one value into a column of the rows the grid shows, all of
    /// them or those where another column holds a given value. The changes stay in the table;
    /// the dialog closes with Yes when it changed it, so the caller writes them to the database.
    /// </summary>
    public class FormFieldDataReasignment : Form
    {
        private DataTable dataTable;
        private bool isUpdated;
        private readonly ComboBox cmbColumn;
        private readonly TextBox txtValue;
        private readonly RadioButton rbAllRows;
        private readonly RadioButton rbFilteredRows;
        private readonly ComboBox cmbFilterColumn;
        private readonly TextBox txtFilterValue;
        private readonly Label lblResult;

        public FormFieldDataReasignment()
        {
            cmbColumn = new ComboBox { Left = 110, Top = 12, Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
            txtValue = new TextBox { Left = 110, Top = 42, Width = 200 };
            rbAllRows = new RadioButton { Text = "All rows", Left = 12, Top = 78, Width = 200, Checked = true };
            rbFilteredRows = new RadioButton { Text = "Rows where", Left = 12, Top = 106, Width = 95 };
            cmbFilterColumn = new ComboBox { Left = 110, Top = 104, Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
            txtFilterValue = new TextBox { Left = 254, Top = 104, Width = 120 };
            lblResult = new Label { Left = 12, Top = 142, Width = 200 };
            var btnUpdate = new Button { Text = "Update", Left = 218, Top = 138, Width = 75 };
            var btnClose = new Button { Text = "Close", Left = 299, Top = 138, Width = 75 };
            btnUpdate.Click += btnUpdate_Click;
            // Close is used instead of a DialogResult on the button, so OnFormClosing alone
            // decides the result.
            btnClose.Click += (s, e) => Close();
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Column:", Left = 12, Top = 15, Width = 95 }, cmbColumn,
                new Label { Text = "Value:", Left = 12, Top = 45, Width = 95 }, txtValue,
                new Label { Text = "(empty: no value)", Left = 316, Top = 45, Width = 100 },
                rbAllRows, rbFilteredRows, cmbFilterColumn,
                new Label { Text = "=", Left = 236, Top = 107, Width = 15 }, txtFilterValue,
                lblResult, btnUpdate, btnClose,
            });
            // Enter runs an update rather than closing, so several updates can be made before the
            // dialog is closed.
            AcceptButton = btnUpdate;
            CancelButton = btnClose;
            ClientSize = new Size(420, 173);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Update Fields";
        }

        public DataTable DataTable
        {
            set
            {
                dataTable = value;
                cmbColumn.Items.Clear();
                // Read-only columns are left out of the target list, because assigning a read-only
                // DataColumn throws. The filter list keeps every column, since filter columns are
                // only read.
                cmbColumn.Items.AddRange(dataTable.Columns.Cast<DataColumn>().Where(c => !c.ReadOnly).Select(c => c.ColumnName).ToArray());
                cmbFilterColumn.Items.Clear();
                cmbFilterColumn.Items.AddRange(dataTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
                // An index of -1 leaves the box with no selection when the list is empty; setting
                // 0 on an empty ComboBox would throw.
                cmbColumn.SelectedIndex = cmbColumn.Items.Count > 0 ? 0 : -1;
                cmbFilterColumn.SelectedIndex = cmbFilterColumn.Items.Count > 0 ? 0 : -1;
            }
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                // The value text is converted to this column's DataType with the current culture.
                // For an Int32 column, "42" becomes 42 and empty text becomes DBNull, while "abc"
                // throws into the catch below.
                DataColumn column = dataTable.Columns[(string)cmbColumn.SelectedItem];
                // Converted once, so a value the column cannot hold changes no row.
                object value = txtValue.Text.Length == 0 ? DBNull.Value : Convert.ChangeType(txtValue.Text, column.DataType);
                int count = 0;
                // The rows the grid shows, as in FormSequence.
                foreach (DataRow row in dataTable.Select(dataTable.DefaultView.RowFilter))
                {
                    // The filter compares the cell's ToString with the typed text, exactly and
                    // case-sensitively. An Int32 cell holding 7 matches "7" but not "07", and a
                    // DBNull cell, whose text is empty, matches only an empty filter value.
                    if (rbFilteredRows.Checked && row[(string)cmbFilterColumn.SelectedItem].ToString() != txtFilterValue.Text)
                    {
                        continue;
                    }
                    row[column] = value;
                    count++;
                }
                // |= keeps an earlier true, so a later click that matches no row does not clear
                // the flag.
                isUpdated |= count > 0;
                lblResult.Text = count + " row(s) updated.";
            }
            catch (Exception ex)
            {
                CommonDialogs.ShowErrorBox("Update failed. Exception: {0}", ex.Message);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // This runs on every close (Close button, Escape or the title bar), so the caller
            // learns only whether rows were written, not how the dialog was closed.
            DialogResult = isUpdated ? DialogResult.Yes : DialogResult.No;
            base.OnFormClosing(e);
        }
    }
}
