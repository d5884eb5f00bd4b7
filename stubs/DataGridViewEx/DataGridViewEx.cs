// Stand-in for the maker's DataGridViewEx library: the program's record grid. Under Mono a
// DataGridView loses track of its bound rows when the list changes under it (a table's rows
// cleared and merged, a new row committed) and makes no column for a binary field; this grid
// keeps them in step with the list and makes that column as on Windows.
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

        private void List_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (!addingRow && ResetRows != null && BoundRowCount != manager.Count)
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
