// Stand-in for the maker's Common library: DataSourceProperties, the typed data set a design
// control (or the project) keeps its bindings in: which column a label, text box or magnetic
// track shows, how an image field is stored, and which table a drop-down lists.
using System;
using System.Data;
using System.Linq;

namespace Common
{
    [Serializable]
    public class DataSourceProperties : DataSet
    {
        public DataSourceProperties()
        {
            DataSetName = "DataSourceProperties";
            Tables.Add(TBL_LabelProperties = new TBL_LabelPropertiesDataTable());
            Tables.Add(TBL_MagneticFields = new TBL_MagneticFieldsDataTable());
            Tables.Add(TBL_ImageProperties = new TBL_ImagePropertiesDataTable());
            Tables.Add(TBL_DropDownProperties = new TBL_DropDownPropertiesDataTable());
        }

        public TBL_LabelPropertiesDataTable TBL_LabelProperties { get; }
        public TBL_MagneticFieldsDataTable TBL_MagneticFields { get; }
        public TBL_ImagePropertiesDataTable TBL_ImageProperties { get; }
        public TBL_DropDownPropertiesDataTable TBL_DropDownProperties { get; }

        /// <summary>A table whose rows are of one typed row class.</summary>
        public abstract class TypedTable<TRow> : DataTable where TRow : DataRow
        {
            protected TypedTable(string name, params (string Name, Type Type)[] columns) : base(name)
            {
                foreach (var c in columns)
                {
                    Columns.Add(c.Name, c.Type);
                }
            }

            public TRow this[int index] => (TRow)Rows[index];

            public int Count => Rows.Count;

            public new TRow[] Select(string filterExpression) => base.Select(filterExpression).Cast<TRow>().ToArray();

            public new TRow NewRow() => (TRow)base.NewRow();

            protected override Type GetRowType() => typeof(TRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => (TRow)Activator.CreateInstance(typeof(TRow), builder);
        }

        /// <summary>Typed access to a row's columns; a null cell reads as the type's empty value.</summary>
        public abstract class TypedRow : DataRow
        {
            protected TypedRow(DataRowBuilder builder) : base(builder) { }

            protected T Get<T>(string column, T empty = default(T)) => Table.Columns.Contains(column) && !IsNull(column) ? (T)this[column] : empty;

            protected void Set(string column, object value) => this[column] = value ?? DBNull.Value;
        }

        public class TBL_LabelPropertiesDataTable : TypedTable<TBL_LabelPropertiesRow>
        {
            public TBL_LabelPropertiesDataTable() : base("TBL_LabelProperties", ("id", typeof(int)), ("RelatedId", typeof(int)), ("DATA_COLUMN_NAME", typeof(string)),
                ("PREFIX_VALUE", typeof(string)), ("SUFFIX_VALUE", typeof(string)), ("IS_ENABLED", typeof(bool))) { }
        }

        public class TBL_LabelPropertiesRow : TypedRow
        {
            public TBL_LabelPropertiesRow(DataRowBuilder builder) : base(builder) { }
            public int id { get => Get<int>("id"); set => Set("id", value); }
            public int RelatedId { get => Get<int>("RelatedId"); set => Set("RelatedId", value); }
            public string DATA_COLUMN_NAME { get => Get("DATA_COLUMN_NAME", ""); set => Set("DATA_COLUMN_NAME", value); }
            public string PREFIX_VALUE { get => Get("PREFIX_VALUE", ""); set => Set("PREFIX_VALUE", value); }
            public string SUFFIX_VALUE { get => Get("SUFFIX_VALUE", ""); set => Set("SUFFIX_VALUE", value); }
            public bool IS_ENABLED { get => Get("IS_ENABLED", true); set => Set("IS_ENABLED", value); }
            public bool IsPREFIX_VALUENull() => IsNull("PREFIX_VALUE");
            public bool IsSUFFIX_VALUENull() => IsNull("SUFFIX_VALUE");
        }

        public class TBL_MagneticFieldsDataTable : TypedTable<TBL_MagneticFieldsRow>
        {
            public TBL_MagneticFieldsDataTable() : base("TBL_MagneticFields", ("id", typeof(int)), ("TRACK_NUMBER", typeof(int))) { }
        }

        public class TBL_MagneticFieldsRow : TypedRow
        {
            public TBL_MagneticFieldsRow(DataRowBuilder builder) : base(builder) { }
            public int id { get => Get<int>("id"); set => Set("id", value); }
            public int TRACK_NUMBER { get => Get<int>("TRACK_NUMBER"); set => Set("TRACK_NUMBER", value); }
        }

        public class TBL_ImagePropertiesDataTable : TypedTable<TBL_ImagePropertiesRow>
        {
            public TBL_ImagePropertiesDataTable() : base("TBL_ImageProperties", ("id", typeof(int)), ("DS_COLUMN_NAME", typeof(string)), ("DS_COLUMN_TYPE", typeof(int)),
                ("DS_INIT_PATH", typeof(string)), ("ED_SAVE_FULL_PATH", typeof(bool)), ("ED_IMAGE_EXTENSION", typeof(string)), ("ED_FILE_NAME_COLUMNS", typeof(string))) { }
        }

        public class TBL_ImagePropertiesRow : TypedRow
        {
            public TBL_ImagePropertiesRow(DataRowBuilder builder) : base(builder) { }
            public int id { get => Get<int>("id"); set => Set("id", value); }
            public string DS_COLUMN_NAME { get => Get("DS_COLUMN_NAME", ""); set => Set("DS_COLUMN_NAME", value); }
            /// <summary>How the column holds the image: an <see cref="Enums.ImageColumnType"/>.</summary>
            public int DS_COLUMN_TYPE { get => Get<int>("DS_COLUMN_TYPE"); set => Set("DS_COLUMN_TYPE", value); }
            /// <summary>The folder image file names are relative to.</summary>
            public string DS_INIT_PATH { get => Get("DS_INIT_PATH", ""); set => Set("DS_INIT_PATH", value); }
            /// <summary>Whether the column holds the image's full path rather than its name.</summary>
            public bool ED_SAVE_FULL_PATH { get => Get<bool>("ED_SAVE_FULL_PATH"); set => Set("ED_SAVE_FULL_PATH", value); }
            public string ED_IMAGE_EXTENSION { get => Get("ED_IMAGE_EXTENSION", ".jpg"); set => Set("ED_IMAGE_EXTENSION", value); }
            /// <summary>The columns, comma separated, whose values make a saved image's file name.</summary>
            public string ED_FILE_NAME_COLUMNS { get => Get("ED_FILE_NAME_COLUMNS", ""); set => Set("ED_FILE_NAME_COLUMNS", value); }
        }

        public class TBL_DropDownPropertiesDataTable : TypedTable<TBL_DropDownPropertiesRow>
        {
            public TBL_DropDownPropertiesDataTable() : base("TBL_DropDownProperties", ("DS_TABLE_NAME", typeof(string)), ("DS_TABLE_COLUMN_NAME", typeof(string))) { }
        }

        public class TBL_DropDownPropertiesRow : TypedRow
        {
            public TBL_DropDownPropertiesRow(DataRowBuilder builder) : base(builder) { }
            public string DS_TABLE_NAME { get => Get("DS_TABLE_NAME", ""); set => Set("DS_TABLE_NAME", value); }
            public string DS_TABLE_COLUMN_NAME { get => Get("DS_TABLE_COLUMN_NAME", ""); set => Set("DS_TABLE_COLUMN_NAME", value); }
        }
    }
}
