// Stand-in for the maker's DataGridViewEx library: the program's record grid. Under Mono a
// DataGridView loses track of its bound rows when the list changes under it (a table's rows
// cleared and merged, a new row committed); this grid keeps them in step with the list.
using System;
using System.ComponentModel;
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
            WatchList();
        }

        protected override void OnBindingContextChanged(EventArgs e)
        {
            base.OnBindingContextChanged(e);
            WatchList();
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
