// Stand-in for the maker's DesignerControls library: the text a bound control shows (each bound
// column's value between its prefix and suffix), and the drawing of text on a card side.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common;
using static Common.Enums;

namespace DesignerControls
{
    public static class DataSourceMethods
    {
        /// <summary>
        /// The text of a bound control for a grid row: for each label property row, its prefix, the
        /// cell's formatted value and its suffix, joined by the separator. When a record is given,
        /// the values are read from it instead of the grid.
        /// </summary>
        public static string GetDataFromDataSourceFilterForTextObjects(DataSourceProperties filter, DataGridView grid, int rowIndex, string separator, Dictionary<string, object> record)
        {
            return ComposeText(filter, column => record != null ? ValueOf(record, column) : grid.Rows[rowIndex].Cells[column].FormattedValue, separator);
        }

        internal static string ComposeText(DataSourceProperties filter, Func<string, object> valueOf, string separator)
        {
            return string.Join(separator, filter.TBL_LabelProperties.Rows.Cast<DataSourceProperties.TBL_LabelPropertiesRow>()
                .Select(p => p.PREFIX_VALUE + Convert.ToString(valueOf(p.DATA_COLUMN_NAME.Trim())) + p.SUFFIX_VALUE));
        }

        /// <summary>The record's value of a column; null when the record has no such column.</summary>
        internal static object ValueOf(Dictionary<string, object> record, string column)
        {
            record.TryGetValue(column, out object value);
            return value;
        }

        /// <summary>The column a control is bound to (its first label property row), or null.</summary>
        internal static string BoundColumn(DataSources dataSource, DataSourceProperties filter)
        {
            return dataSource == DataSources.DataSource && filter != null && filter.TBL_LabelProperties.Count > 0
                ? filter.TBL_LabelProperties[0].DATA_COLUMN_NAME.Trim()
                : null;
        }

        /// <summary>Draws a control's text at its bounds in card units, with its font at its true size.</summary>
        internal static void DrawText(Graphics g, Control control, string text, RectangleF bounds, ContentAlignment alignment)
        {
            ContentAlignmentDetails details = AlignmentHelprs.GetContentAlignmentDetails(alignment);
            // A card unit is 0.1 mm, so a point (1/72 in) is 254/72 units.
            using (var font = new Font(control.Font.FontFamily, control.Font.SizeInPoints * 254f / 72f, control.Font.Style, GraphicsUnit.World))
            using (var brush = new SolidBrush(control.ForeColor))
            using (var format = new StringFormat { Alignment = details.Alignment, LineAlignment = details.LineAlignment })
            {
                if (control.RightToLeft == RightToLeft.Yes) format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                g.DrawString(text, font, brush, bounds, format);
            }
        }
    }

    public class ContentAlignmentDetails
    {
        public StringAlignment Alignment { get; set; }

        public StringAlignment LineAlignment { get; set; }
    }

    public static class AlignmentHelprs
    {
        /// <summary>The horizontal and vertical string alignments of a content alignment.</summary>
        public static ContentAlignmentDetails GetContentAlignmentDetails(ContentAlignment alignment)
        {
            int bits = (int)alignment;
            return new ContentAlignmentDetails
            {
                Alignment = (bits & 0x444) != 0 ? StringAlignment.Far : (bits & 0x222) != 0 ? StringAlignment.Center : StringAlignment.Near,
                LineAlignment = (bits & 0x700) != 0 ? StringAlignment.Far : (bits & 0x070) != 0 ? StringAlignment.Center : StringAlignment.Near,
            };
        }
    }
}
