// Stand-in for the maker's DataGridViewEx library: the program's record grid. Under Mono a
// DataGridView loses track of its bound rows when the list changes under it (a table's rows
// cleared and merged, a new row committed, the record of the new-row line dropped, rows deleted),
// makes no column for a binary field, does not validate the row it leaves, handles keys again that
// KeyDown handlers handled and orders tied columns in any order; this grid behaves as on Windows
// there, and keeps its rows and current cell in step with the list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace DataGridViewEx
{
    public class DataGridViewEx : DataGridView
    {
        /// <summary>Mono's rebuild of the grid's rows from its list; null on a runtime without it.</summary>
        private static readonly MethodInfo ResetRows = typeof(DataGridView).GetMethod("ResetRows", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Mono's flag of a record being added on the new-row line, and its current cell; null elsewhere.</summary>
        private static readonly FieldInfo NewRowEditing = typeof(DataGridView).GetField("new_row_editing", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo CurrentCellField = typeof(DataGridView).GetField("currentCell", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Mono's list of a grid's columns (BaseCollection.list) and a column's display index.</summary>
        private static readonly FieldInfo ColumnList = typeof(BaseCollection).GetField("list", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo ColumnDisplayIndex = typeof(DataGridViewColumn).GetField("displayIndex", BindingFlags.NonPublic | BindingFlags.Instance);

        private CurrencyManager manager;
        private bool addingRow;

        /// <summary>Set while Mono ends the edit of a cell of the record being added (OnCellEndEdit).</summary>
        private bool endingAdd;

        public DataGridViewEx()
        {
            if (ColumnList != null && ColumnDisplayIndex != null && Columns.Count == 0)
            {
                ColumnList.SetValue(Columns, new DisplayOrderedColumns());
            }
        }

        private int BoundRowCount => Rows.Count - (AllowUserToAddRows ? 1 : 0);

        /// <summary>A bound record's error (DataRow.RowError) shows on its row, as on Windows; Mono's grid does not read it.</summary>
        protected override void OnRowPrePaint(DataGridViewRowPrePaintEventArgs e)
        {
            DataGridViewRow row = Rows[e.RowIndex];
            string error = (row.DataBoundItem as IDataErrorInfo)?.Error ?? "";
            if (row.ErrorText != error) row.ErrorText = error;
            base.OnRowPrePaint(e);
        }

        protected override void OnDataSourceChanged(EventArgs e)
        {
            base.OnDataSourceChanged(e);
            if (DataSource == null)
            {
                // The columns standing in for binary fields go with the binding, as Mono's own do.
                foreach (DataGridViewColumn column in Columns.OfType<DataGridViewImageColumn>().Where(c => c.CellTemplate is BinaryImageCell).ToArray())
                {
                    Columns.Remove(column);
                }
            }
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

            /// <summary>A picture set as the value is stored as its bytes, as Windows converts it.</summary>
            protected override bool SetValue(int rowIndex, object value)
            {
                return base.SetValue(rowIndex, value is Image image ? new ImageConverter().ConvertTo(image, typeof(byte[])) : value);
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

        /// <summary>
        /// A key the KeyDown handlers handled (the program's Delete) is not handled again. Enter in a
        /// cell of the record being added ends the cell's edit first (the record keeps its row, see
        /// OnCellEndEdit), so that it then moves down to the new-row line, leaving the record, as on Windows.
        /// </summary>
        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            if (!e.Handled && e.KeyCode == Keys.Enter && IsCurrentCellInEditMode && AddingOnNewRow) EndEdit();
            return e.Handled || base.ProcessDataGridViewKey(e);
        }

        /// <summary>Whether the current cell is on the record being added on the new-row line (Mono only).</summary>
        private bool AddingOnNewRow => NewRowEditing != null && CurrentCell != null && CurrentCell.RowIndex == NewRowIndex && (bool)NewRowEditing.GetValue(this);

        /// <summary>
        /// Mono's EndEdit of a cell of the record being added takes the record for a row of its own
        /// and moves on to a fresh new-row line below it. As on Windows, the current cell stays on the
        /// record's row, whose other cells can then be typed; the row is validated when it is left.
        /// </summary>
        protected override void OnCellEndEdit(DataGridViewCellEventArgs e)
        {
            endingAdd = AddingOnNewRow;
            base.OnCellEndEdit(e);
        }

        /// <summary>
        /// The current cell landing on the new-row line adds a record, except while the list is
        /// being reset and the rows have not followed it yet. Mono moves the current cell away
        /// while it swaps the line for the record's row; the cell is put on that row after.
        /// </summary>
        protected override void OnUserAddedRow(DataGridViewRowEventArgs e)
        {
            if (manager != null && BoundRowCount != manager.Count) return;
            int column = CurrentCell?.ColumnIndex ?? 0;
            KeepingCurrentCell(() => base.OnUserAddedRow(e));
            if (CurrentCellField != null) base.SetCurrentCellAddressCore(column, NewRowIndex, true, false, false);
        }

        /// <summary>
        /// Leaving the new-row line while its record is untouched drops the record first: Mono
        /// drops it only after it picked the cell to go to (a cell of the old rows), and then
        /// goes back to the line, adding a record again. Mono moves off a row without validating
        /// it: as on Windows, the cell is validated (its edit ended) and RowValidating and
        /// RowValidated are raised first, and a cancelled validation keeps the row. Moves the list
        /// makes (its position or rows changing) and moves off a dropped record are not validated.
        /// A move to another cell of the untouched record keeps it, where Mono drops it and enters a
        /// cell of the row it removed.
        /// </summary>
        protected override bool SetCurrentCellAddressCore(int columnIndex, int rowIndex, bool setAnchorCellAddress, bool validateCurrentCell, bool throughMouseClick)
        {
            if (addingRow && CurrentCellField != null) return true;
            bool ended = endingAdd;
            endingAdd = false;
            if (ended && rowIndex == NewRowIndex) return false;
            bool untouched = AddingOnNewRow && !IsCurrentCellInEditMode && rowIndex >= 0;
            bool keep = untouched && rowIndex == CurrentCell.RowIndex;
            if (untouched && !keep)
            {
                KeepingCurrentCell(() => CancelEdit());
            }
            int row = CurrentCell == null ? -1 : CurrentCellAddress.Y;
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
            // Mono drops the record on any move while it is flagged as being added; OnUserAddedRow
            // adds no second one meanwhile, since the list holds one more record than the rows.
            if (keep) NewRowEditing.SetValue(this, false);
            try
            {
                return base.SetCurrentCellAddressCore(columnIndex, rowIndex, setAnchorCellAddress, validateCurrentCell, throughMouseClick);
            }
            finally
            {
                if (keep) NewRowEditing.SetValue(this, true);
            }
        }

        /// <summary>Runs the grid's own change of the new-row line without moving the current cell; a current cell whose row went is dropped.</summary>
        private void KeepingCurrentCell(Action change)
        {
            addingRow = true;
            try
            {
                change();
            }
            finally
            {
                addingRow = false;
                if (CurrentCell != null && CurrentCell.DataGridView == null) CurrentCellField?.SetValue(this, null);
            }
        }

        /// <summary>
        /// Mono sorts the columns by display index with ties in any order, so a column given the
        /// index of another may stay behind it. Here the column given an index takes that place
        /// and the columns between move aside, as in .NET.
        /// </summary>
        private class DisplayOrderedColumns : ArrayList
        {
            /// <summary>Each column's place when the columns were last put in order.</summary>
            private readonly Dictionary<object, int> places = new Dictionary<object, int>();

            /// <summary>Called by Mono to sort the columns by display index.</summary>
            public override Array ToArray(Type type)
            {
                DataGridViewColumn[] order = this.Cast<DataGridViewColumn>().OrderBy(c => c.DisplayIndex)
                    .ThenBy(c => places.TryGetValue(c, out int was) ? Math.Sign(c.DisplayIndex - was) : 0).ToArray();
                places.Clear();
                for (int i = 0; i < order.Length; i++)
                {
                    places[order[i]] = i;
                    ColumnDisplayIndex.SetValue(order[i], i);
                }
                return order;
            }
        }
    }
}
