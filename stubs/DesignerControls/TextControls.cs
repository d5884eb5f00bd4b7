// Stand-in for the maker's DesignerControls library: the card's text controls (label, print date,
// barcodes). Each shows its own Text, or, bound to columns, the record's values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Common;
using static Common.Enums;

namespace DesignerControls
{
    /// <summary>A card control showing a text: its own, or its bound columns' values.</summary>
    public abstract class CardTextControl : Control, ICardElement
    {
        public DataSources DataSource { get; set; }

        /// <summary>The bound columns, with their prefixes and suffixes (TBL_LabelProperties).</summary>
        public DataSourceProperties DataSourceFilter { get; set; }

        public ContentAlignment TextAlign { get; set; } = ContentAlignment.TopLeft;

        public virtual void LoadData(Dictionary<string, object> record, string imagesDir)
        {
            if (DataSource == DataSources.DataSource && DataSourceFilter != null)
            {
                Text = DataSourceMethods.ComposeText(DataSourceFilter, column => DataSourceMethods.ValueOf(record, column), "");
            }
        }

        public abstract void Draw(Graphics g);
    }

    public class LabelControl : CardTextControl
    {
        public override void Draw(Graphics g)
        {
            DataSourceMethods.DrawText(g, this, Text, Bounds, TextAlign);
        }
    }

    /// <summary>A label showing the date the card is printed; printing can also write it into a column.</summary>
    public class PrintDateControl : LabelControl
    {
        /// <summary>The date's format (DateTime format string).</summary>
        public string DateFormat { get; set; } = "d";

        /// <summary>Days added to the print date (e.g. an expiry date).</summary>
        public int OffsetDays { get; set; }

        /// <summary>The column printing writes the date into; none when empty.</summary>
        public string UpdateColumnOnPrint { get; set; }

        /// <summary>A DataTable filter expression on the record; the date is printed only for records it selects.</summary>
        public string PrintCondition { get; set; }

        public bool PrintConditionsPass(Dictionary<string, object> row)
        {
            if (string.IsNullOrWhiteSpace(PrintCondition)) return true;
            var table = new DataTable { Locale = CultureInfo.InvariantCulture };
            foreach (string column in row.Keys)
            {
                table.Columns.Add(column);
            }
            table.Rows.Add(row.Values.Select(v => v == DBNull.Value ? v : Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray());
            return table.Select(PrintCondition).Length > 0;
        }

        public DateTime AddOffset(DateTime date) => date.AddDays(OffsetDays);

        public string GetFormattedText(DateTime date) => AddOffset(date).ToString(DateFormat);

        public override void LoadData(Dictionary<string, object> record, string imagesDir)
        {
            Text = PrintConditionsPass(record) ? GetFormattedText(DateTime.Now) : "";
        }
    }

    /// <summary>A Code 39 barcode of the text, with the text below it.</summary>
    public class BarCodeControl : CardTextControl
    {
        private const string Code39Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%*";

        /// <summary>Per character, its nine bars and spaces from the left, a 1 for a wide one.</summary>
        private static readonly int[] Code39Patterns =
        {
            0x034, 0x121, 0x061, 0x160, 0x031, 0x130, 0x070, 0x025, 0x124, 0x064, 0x109, 0x049, 0x148, 0x019, 0x118,
            0x058, 0x00D, 0x10C, 0x04C, 0x01C, 0x103, 0x043, 0x142, 0x013, 0x112, 0x052, 0x007, 0x106, 0x046, 0x016,
            0x181, 0x0C1, 0x1C0, 0x091, 0x190, 0x0D0, 0x085, 0x184, 0x0C4, 0x0A8, 0x0A2, 0x08A, 0x02A, 0x094,
        };

        public override void Draw(Graphics g)
        {
            var code = "*" + new string(Text.ToUpperInvariant().Where(c => c != '*' && Code39Chars.IndexOf(c) >= 0).ToArray()) + "*";
            // A character is 6 narrow and 3 wide (3 units) elements and a narrow gap.
            float unit = Width / (code.Length * 16f - 1);
            float barsHeight = Height * 0.75f;
            float x = Left;
            using (var brush = new SolidBrush(ForeColor))
            {
                foreach (char c in code)
                {
                    int pattern = Code39Patterns[Code39Chars.IndexOf(c)];
                    for (int element = 0; element < 9; element++)
                    {
                        float width = (pattern >> (8 - element) & 1) == 1 ? 3 * unit : unit;
                        if (element % 2 == 0) g.FillRectangle(brush, x, Top, width, barsHeight);
                        x += width;
                    }
                    x += unit;
                }
            }
            DataSourceMethods.DrawText(g, this, Text, new RectangleF(Left, Top + barsHeight, Width, Height - barsHeight), ContentAlignment.MiddleCenter);
        }

        /// <summary>
        /// Draws the text's bits as a grid of modules in a frame (a plain 2D pattern, not a
        /// scannable symbol): <paramref name="aspect"/> columns for each row.
        /// </summary>
        protected void DrawModules(Graphics g, float aspect)
        {
            var bits = new BitArray(Encoding.UTF8.GetBytes(Text));
            int columns = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(bits.Length * aspect)));
            int rows = Math.Max(1, (bits.Length + columns - 1) / columns);
            float module = Math.Min((float)Width / (columns + 2), (float)Height / (rows + 2));
            using (var brush = new SolidBrush(ForeColor))
            using (var pen = new Pen(ForeColor, module / 2))
            {
                g.DrawRectangle(pen, Left, Top, module * (columns + 2), module * (rows + 2));
                for (int i = 0; i < bits.Length; i++)
                {
                    if (bits[i]) g.FillRectangle(brush, Left + module * (1 + i % columns), Top + module * (1 + i / columns), module, module);
                }
            }
        }
    }

    public class QRBarCodeControl : BarCodeControl
    {
        public override void Draw(Graphics g) => DrawModules(g, 1);
    }

    public class PDF417BarCodeControl : BarCodeControl
    {
        public override void Draw(Graphics g) => DrawModules(g, 4);
    }
}
