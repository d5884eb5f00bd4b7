// Stand-in for the maker's DataImportExport library: the export settings kept in the project file,
// and the request through which the export window pulls the records to export.
using System;
using System.Collections.Generic;
using System.Data;

namespace DataImportExport
{
    /// <summary>The export settings; stored in the project file (Common.Enums.SerializeObject).</summary>
    [Serializable]
    public class ExportOptions
    {
        /// <summary>The last file exported to.</summary>
        public string FileName { get; set; }

        /// <summary>The 1-based index of the file type in the program's Save As list; 0 when unset.</summary>
        public int SaveAsFileType { get; set; }

        /// <summary>The exported fields, in order; empty for all.</summary>
        public string[] Fields { get; set; } = new string[0];

        public bool SelectedRowsOnly { get; set; }

        public bool ExportPictures { get; set; }

        /// <summary>The folder the records' pictures are exported to.</summary>
        public string PicturesDirectory { get; set; }

        /// <summary>The field whose value names each exported picture; empty to keep the picture's own name.</summary>
        public string PictureNameField { get; set; }

        /// <summary>Whether each exported record gets <see cref="ExportField"/> marked and written back.</summary>
        public bool UpdateExportField { get; set; }

        /// <summary>
        /// The field marking exported records: a yes/no field is set, a date field gets the export
        /// time, a number field counts the exports, a text field gets the export time as text.
        /// </summary>
        public string ExportField { get; set; }

        /// <param name="basePathWithoutExt">The project file's path without its extension.</param>
        public static ExportOptions CreateDefault(string basePathWithoutExt)
        {
            return new ExportOptions { PicturesDirectory = basePathWithoutExt + " pictures" };
        }
    }

    /// <summary>Asks the program for the records to export.</summary>
    public delegate void FillRowsToExportEventHandler(ExportParameters parameters);

    public class ExportParameters
    {
        public ExportParameters(bool exportSelectedRowsOnly)
        {
            ExportSelectedRowsOnly = exportSelectedRowsOnly;
        }

        public bool ExportSelectedRowsOnly { get; }

        /// <summary>The records to export, filled by the program.</summary>
        public IEnumerable<DataRow> DataRows { get; set; }

        public int DataRowCount { get; set; }
    }
}
