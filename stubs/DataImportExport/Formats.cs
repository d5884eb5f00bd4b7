// Stand-in for the maker's DataImportExport library, its file formats: records written to and
// read from CSV, TXT (tab separated), PRN (fixed-width columns) and Excel 2003 .xls (through NPOI).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace DataImportExport.Formats
{
    public static class FileFormats
    {
        /// <summary>The most records an Excel 2003 sheet holds below its header row.</summary>
        public const int MaxXlsRecords = 65535;

        private static readonly Encoding TextEncoding = new UTF8Encoding(true);

        /// <summary>Writes the fields of the rows, under a header row of field names, in the format the file's extension names.</summary>
        /// <exception cref="NotSupportedException">No format of that extension can be written here.</exception>
        public static void Write(string path, IList<string> fields, IList<DataRow> rows)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".csv":
                    File.WriteAllText(path, ToDelimitedText(fields, rows, ','), TextEncoding);
                    break;
                case ".txt":
                    File.WriteAllText(path, ToDelimitedText(fields, rows, '\t'), TextEncoding);
                    break;
                case ".prn":
                    File.WriteAllText(path, ToPrnText(fields, rows), TextEncoding);
                    break;
                case ".xls":
                    WriteXls(path, fields, rows);
                    break;
                default:
                    throw new NotSupportedException(string.Format(
                        "Files of type {0} cannot be written here. Choose Excel 2003 (*.xls), CSV, TXT or PRN.", Path.GetExtension(path)));
            }
        }

        /// <summary>Reads a file's records: the header row first, then one array of values a record.</summary>
        public static List<object[]> Read(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".csv":
                    return ParseDelimitedText(File.ReadAllText(path), ',');
                case ".txt":
                    return ParseDelimitedText(File.ReadAllText(path), '\t');
                case ".xls":
                    return ReadXls(path);
                default:
                    throw new NotSupportedException(string.Format(
                        "Files of type {0} cannot be read here. Choose a CSV, TXT or Excel 2003 (*.xls) file.", Path.GetExtension(path)));
            }
        }

        /// <summary>A value as text in the current culture; empty for none and for pictures.</summary>
        public static string FormatValue(object value)
        {
            return value is byte[] ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// One line a record, values separated by the delimiter; a value holding the delimiter, a
        /// quote, a line break or edge spaces is quoted, its quotes doubled (RFC 4180).
        /// </summary>
        public static string ToDelimitedText(IList<string> fields, IEnumerable<DataRow> rows, char delimiter)
        {
            var text = new StringBuilder();
            AppendDelimitedLine(text, fields, delimiter);
            foreach (DataRow row in rows)
            {
                AppendDelimitedLine(text, fields.Select(f => FormatValue(row[f])), delimiter);
            }
            return text.ToString();
        }

        private static void AppendDelimitedLine(StringBuilder text, IEnumerable<string> values, char delimiter)
        {
            text.Append(string.Join(delimiter.ToString(), values.Select(v => Quote(v, delimiter)))).Append("\r\n");
        }

        private static string Quote(string value, char delimiter)
        {
            bool quote = value.IndexOfAny(new[] { delimiter, '"', '\r', '\n' }) >= 0 || value.Trim() != value;
            return quote ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }

        /// <summary>Reads delimited text written as <see cref="ToDelimitedText"/> writes it; blank lines are skipped.</summary>
        public static List<object[]> ParseDelimitedText(string text, char delimiter)
        {
            var records = new List<object[]>();
            var values = new List<object>();
            var value = new StringBuilder();
            bool quoted = false, started = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') value.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') value.Append(text[++i]);
                    else quoted = false;
                }
                else if (c == '"')
                {
                    quoted = started = true;
                }
                else if (c == delimiter)
                {
                    values.Add(value.ToString());
                    value.Clear();
                    started = true;
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    EndRecord(records, values, value, ref started);
                }
                else
                {
                    value.Append(c);
                    started = true;
                }
            }
            EndRecord(records, values, value, ref started);
            return records;
        }

        private static void EndRecord(List<object[]> records, List<object> values, StringBuilder value, ref bool started)
        {
            if (started)
            {
                values.Add(value.ToString());
                records.Add(values.ToArray());
            }
            values.Clear();
            value.Clear();
            started = false;
        }

        /// <summary>
        /// Fixed-width columns: each as wide as its longest value or field name, separated by a space,
        /// line breaks inside values turned into spaces.
        /// </summary>
        public static string ToPrnText(IList<string> fields, IEnumerable<DataRow> rows)
        {
            var lines = new List<string[]> { fields.ToArray() };
            lines.AddRange(rows.Select(row => fields.Select(f => FormatValue(row[f]).Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ')).ToArray()));
            int[] widths = fields.Select((f, i) => lines.Max(l => l[i].Length)).ToArray();
            var text = new StringBuilder();
            foreach (string[] line in lines)
            {
                text.Append(string.Join(" ", line.Select((v, i) => v.PadRight(widths[i]))).TrimEnd()).Append("\r\n");
            }
            return text.ToString();
        }

        private static void WriteXls(string path, IList<string> fields, IList<DataRow> rows)
        {
            if (rows.Count > MaxXlsRecords)
            {
                throw new InvalidOperationException(string.Format("An Excel 2003 sheet holds at most {0} records; {1} were to be exported.", MaxXlsRecords, rows.Count));
            }
            var book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("Export");
            ICellStyle dateStyle = book.CreateCellStyle();
            dateStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("m/d/yy h:mm");
            IRow header = sheet.CreateRow(0);
            for (int i = 0; i < fields.Count; i++)
            {
                header.CreateCell(i).SetCellValue(fields[i]);
            }
            for (int r = 0; r < rows.Count; r++)
            {
                IRow line = sheet.CreateRow(r + 1);
                for (int i = 0; i < fields.Count; i++)
                {
                    object value = rows[r][fields[i]];
                    ICell cell = line.CreateCell(i);
                    if (value is bool b) cell.SetCellValue(b);
                    else if (value is DateTime d)
                    {
                        cell.SetCellValue(d);
                        cell.CellStyle = dateStyle;
                    }
                    else if (value is byte || value is short || value is int || value is long || value is float || value is double || value is decimal)
                    {
                        cell.SetCellValue(Convert.ToDouble(value));
                    }
                    else if (value != DBNull.Value && !(value is byte[])) cell.SetCellValue(FormatValue(value));
                }
            }
            using (FileStream file = File.Create(path))
            {
                book.Write(file);
            }
        }

        private static List<object[]> ReadXls(string path)
        {
            ISheet sheet;
            using (FileStream file = File.OpenRead(path))
            {
                sheet = new HSSFWorkbook(file).GetSheetAt(0);
            }
            var records = new List<object[]>();
            for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                IRow line = sheet.GetRow(r);
                if (line == null || line.LastCellNum <= 0) continue;
                var values = new object[line.LastCellNum];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = CellValue(line.GetCell(i));
                }
                records.Add(values);
            }
            return records;
        }

        private static object CellValue(ICell cell)
        {
            CellType type = cell == null ? CellType.Blank : cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    return DateUtil.IsCellDateFormatted(cell) ? (object)cell.DateCellValue : cell.NumericCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                case CellType.String:
                    return cell.StringCellValue;
                default:
                    return null;
            }
        }
    }
}
