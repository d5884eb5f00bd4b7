// Stand-in for the maker's DataGridViewEx library: the program's record grid. Under Mono a
// DataGridView loses track of its bound rows when the list changes under it (a table's rows
// cleared and merged, a new row committed, rows deleted), makes no column for a binary field,
// does not validate the row it leaves and handles keys again that KeyDown handlers handled;
// this grid behaves as on Windows there.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace DataGridViewEx
{
    public class DataGridViewEx : DataGridView
    {
        /// <summary>Mono's rebuild of the grid's rows from its list; null on a runtime without it.</summary>
        private static readonly MethodInfo ResetRows = typeof(DataGridView).GetMethod("ResetRows", BindingFlags.NonPublic | BindingFlags.Instance);

        private CurrencyManager manager;
        private bool addingRow;

        private int BoundRowCount => Rows.Count - (AllowUserToAddRows ? 1 : 0);

        protected override void OnDataSourceChanged(EventArgs e)
        {
            base.OnDataSourceChanged(e);
            WatchList();
        }

        protected override void OnBindingContextChanged(EventArgs e)
        {
            base.OnBindingContextChanged(e);
            WatchList();
        }

        /// <summary>
        /// Mono makes no column for a binary field; as on Windows, an image column stands in its
        /// place, so the grid's columns stand where the table's do.
        /// </summary>
        protected override void OnDataBindingComplete(DataGridViewBindingCompleteEventArgs e)
        {
            base.OnDataBindingComplete(e);
            PropertyDescriptorCollection properties = AutoGenerateColumns && DataSource != null && BindingContext != null ? BindingContext[DataSource, DataMember].GetItemProperties() : null;
            for (int i = 0; properties != null && i < properties.Count; i++)
            {
                if (properties[i].PropertyType == typeof(byte[]) && (!Columns.Contains(properties[i].Name) || Columns[properties[i].Name].Index != i))
                {
                    // Mono keeps this column when it binds again, and adds its own ones after it.
                    if (Columns.Contains(properties[i].Name)) Columns.Remove(properties[i].Name);
                    Columns.Insert(i, new DataGridViewImageColumn { Name = properties[i].Name, DataPropertyName = properties[i].Name, ValueType = typeof(byte[]), CellTemplate = new BinaryImageCell() });
                }
            }
        }

        private void WatchList()
        {
            if (manager != null) manager.ListChanged -= List_ListChanged;
            manager = DataSource == null || BindingContext == null ? null : (CurrencyManager)BindingContext[DataSource, DataMember];
            if (manager != null) manager.ListChanged += List_ListChanged;
        }

        /// <summary>
        /// A changed item does not change the count: rows out of step then are a removal or an
        /// addition the grid is still making (its handlers run while it makes it), so they stay.
        /// </summary>
        private void List_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (!addingRow && ResetRows != null && e.ListChangedType != ListChangedType.ItemChanged && BoundRowCount != manager.Count)
            {
                ResetRows.Invoke(this, null);
            }
        }

        /// <summary>
        /// Mono moves off a row without validating it: as on Windows, the cell is validated (its
        /// edit ended) and RowValidating and RowValidated are raised first, and a cancelled
        /// validation keeps the row. Moves the list makes (its position or rows changing) are not
        /// validated.
        /// </summary>
        protected override bool SetCurrentCellAddressCore(int columnIndex, int rowIndex, bool setAnchorCellAddress, bool validateCurrentCell, bool throughMouseClick)
        {
            int row = CurrentCellAddress.Y;
            if (row >= 0 && rowIndex >= 0 && rowIndex != row && manager != null && manager.Position != rowIndex && BoundRowCount == manager.Count)
            {
                if (IsCurrentCellInEditMode)
                {
                    if (!EndEdit()) return false;
                }
                else
                {
                    // Mono validates a cell only while it is edited; its event data has no public constructor.
                    var cell = (DataGridViewCellValidatingEventArgs)Activator.CreateInstance(typeof(DataGridViewCellValidatingEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { CurrentCellAddress.X, row, CurrentCell.FormattedValue }, null);
                    OnCellValidating(cell);
                    if (cell.Cancel) return false;
                }
                var e = new DataGridViewCellCancelEventArgs(CurrentCellAddress.X, row);
                OnRowValidating(e);
                if (e.Cancel) return false;
                OnRowValidated(new DataGridViewCellEventArgs(CurrentCellAddress.X, row));
            }
            return base.SetCurrentCellAddressCore(columnIndex, rowIndex, setAnchorCellAddress, validateCurrentCell, throughMouseClick);
        }

        /// <summary>Shows a binary value as the picture it holds, or nothing when it holds none.</summary>
        private class BinaryImageCell : DataGridViewImageCell
        {
            protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
            {
                try
                {
                    return value is byte[] bytes ? Image.FromStream(new MemoryStream(bytes)) : null;
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Mono's column Clone hands the column's header cell to the copy (the program copies the
        /// grid's columns into its sequence dialog); the column takes a header cell of its own again.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            foreach (DataGridViewColumn column in Columns)
            {
                if (column.HeaderCell.OwningColumn != column) column.HeaderCell = (DataGridViewColumnHeaderCell)column.HeaderCell.Clone();
            }
            base.OnPaint(e);
        }

        /// <summary>A key the KeyDown handlers handled (the program's Delete) is not handled again.</summary>
        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            return e.Handled || base.ProcessDataGridViewKey(e);
        }

        /// <summary>
        /// The current cell landing on the new-row line adds a record, except while the list is
        /// being reset and the rows have not followed it yet.
        /// </summary>
        protected override void OnUserAddedRow(DataGridViewRowEventArgs e)
        {
            if (manager != null && BoundRowCount != manager.Count) return;
            addingRow = true;
            try
            {
                base.OnUserAddedRow(e);
            }
            finally
            {
                addingRow = false;
            }
        }
    }
}
