// Stand-in for the maker's Common library: a project's database connection (ADO.NET provider,
// connection string, the query of each table), its grid configuration and its reserved fields.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Common
{
    [Serializable]
    public class ProjectConnectionSettings
    {
        /// <summary>The ADO.NET provider's invariant name (DbProviderFactories).</summary>
        public string ProviderName { get; set; }
        public string ConnectionString { get; set; }
        public Enums.DBTypes DBType { get; set; }
        /// <summary>Each table's name with the query that selects its records; the first is the project's.</summary>
        public NameValueCollection QueryStrings { get; } = new NameValueCollection();
        public GridConfiguration GridConfiguration { get; set; } = new GridConfiguration();
        public ReservedFieldsMappingConfiguration ReservedFieldsMappingConfiguration { get; set; } = new ReservedFieldsMappingConfiguration();
        public bool AllowNewRows { get; set; } = true;
        public bool AllowDeleteRows { get; set; } = true;
        public bool IsDataSourceUpdatable { get; set; } = true;
        public bool EnablePaging { get; set; }
        public bool AllowChangingPagingMode { get; set; } = true;
        public int DefaultPageSize { get; set; } = 20;
        public bool ActivateFilteringOnEnter { get; set; }
        public Enums.PrintImageOptions PrintImageOptions { get; set; }
    }

    /// <summary>The configured grid columns, by column name.</summary>
    [Serializable]
    public class GridConfiguration
    {
        public GridColumnConfigurationItem[] Columns { get; set; } = new GridColumnConfigurationItem[0];

        public GridColumnConfigurationItem this[string columnName] => Columns.FirstOrDefault(c => c.ColumnName == columnName);

        public IEnumerable<GridColumnConfigurationItem> AllValues => Columns;
    }

    [Serializable]
    public class GridColumnConfigurationItem
    {
        public string ColumnName { get; set; }
        public string ColumnDescription { get; set; }
        public bool ReadOnly { get; set; }
        public bool Frozen { get; set; }
        public bool Visible { get; set; } = true;
        /// <summary>A .NET format string, or "CUSTOM" for <see cref="CustomFormat"/>.</summary>
        public string Format { get; set; }
        public string CustomFormat { get; set; }
        public Enums.ColumnTextAlign Align { get; set; }
        /// <summary>The value a new record starts with; null for none.</summary>
        public string DefaultValue { get; set; }
    }

    /// <summary>The columns the program itself writes or keys on.</summary>
    [Serializable]
    public class ReservedFieldsMappingConfiguration
    {
        public string PrimaryKeyField { get; set; }
        public string PrintDateField { get; set; }
        public string PrintCountField { get; set; }
        public string PictureTakenDateField { get; set; }
    }

    [Serializable]
    public class GridStyle
    {
        public CellStyle ColumnHeader { get; set; } = new CellStyle();
        public CellStyle RowHeader { get; set; } = new CellStyle();
        public CellStyle DataCell { get; set; } = new CellStyle { BackColor = System.Drawing.SystemColors.Window, ForeColor = System.Drawing.SystemColors.WindowText };

        [Serializable]
        public class CellStyle
        {
            public System.Drawing.Font Font { get; set; } = System.Windows.Forms.Control.DefaultFont;
            public System.Drawing.Color ForeColor { get; set; } = System.Drawing.SystemColors.ControlText;
            public System.Drawing.Color BackColor { get; set; } = System.Drawing.SystemColors.Control;
        }
    }

    [Serializable]
    public class ImageCompression
    {
        public bool Enabled { get; set; }
        /// <summary>JPEG quality, 0 to 100.</summary>
        public long Quality { get; set; } = 90;
    }
}
