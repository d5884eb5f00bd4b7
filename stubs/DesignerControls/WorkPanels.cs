// Stand-in for the maker's DesignerControls library: the card's sides (work panels). A side holds
// the card's controls in card units (1 unit = 0.1 mm, so a CR80 card is 856 x 540) and draws them,
// with a record's values loaded into them, for the preview window and the printer.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

namespace DesignerControls
{
    public enum CardOrientation
    {
        Landscape,
        Portrait,
    }

    /// <summary>A control of a card side: it shows a record's values and draws itself at its bounds.</summary>
    public interface ICardElement
    {
        /// <summary>Shows the record's values (column name to value); a constant control keeps its own.</summary>
        void LoadData(Dictionary<string, object> record, string imagesDir);

        /// <summary>Draws the control at its bounds, in card units.</summary>
        void Draw(Graphics g);
    }

    public abstract class BaseWorkPanel : Control
    {
        protected BaseWorkPanel()
        {
            BackColor = Color.White;
            Size = new Size(856, 540);
        }

        /// <summary>Whether printing this side puts anything on the card (the magnetic stripe does not).</summary>
        public bool HasPrintedContent => BackgroundImage != null || Controls.Cast<Control>().Any(c => c.Visible && c is ICardElement);

        /// <summary>
        /// Draws the side in card units: its background, then its controls from the bottom of the
        /// z-order (the last in Controls) to the top (the first).
        /// </summary>
        public void DrawCard(Graphics g, bool showMagneticStripe)
        {
            using (var brush = new SolidBrush(BackColor))
            {
                g.FillRectangle(brush, 0, 0, Width, Height);
            }
            if (BackgroundImage != null)
            {
                g.DrawImage(BackgroundImage, new Rectangle(Point.Empty, Size));
            }
            for (int i = Controls.Count - 1; i >= 0; i--)
            {
                Control control = Controls[i];
                if (!control.Visible) continue;
                if (control is MagneticPathControl)
                {
                    if (showMagneticStripe) g.FillRectangle(Brushes.DimGray, control.Bounds);
                }
                else
                {
                    (control as ICardElement)?.Draw(g);
                }
            }
        }

        /// <summary>The side as a bitmap of one pixel per card unit.</summary>
        public Bitmap RenderCard(bool showMagneticStripe)
        {
            var bitmap = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
                DrawCard(g, showMagneticStripe);
            }
            return bitmap;
        }
    }

    /// <summary>The card's front.</summary>
    public class WorkPanel : BaseWorkPanel
    {
        /// <summary>A badge design is printed as sheets of badges (PrintBadgeController), not as cards.</summary>
        public bool IsBadge { get; set; }

        /// <summary>Where the first badge sits on the sheet, in card units.</summary>
        public Point BadgePageOrigin { get; set; }

        /// <summary>The gap between neighbouring badges, in card units.</summary>
        public Size BadgeBetweenMargin { get; set; }

        public int BadgeCountX { get; set; } = 1;

        public int BadgeCountY { get; set; } = 1;

        /// <summary>A card taller than wide is a portrait card.</summary>
        public CardOrientation ControlOrientation => Height > Width ? CardOrientation.Portrait : CardOrientation.Landscape;
    }

    /// <summary>The card's back.</summary>
    public class BackWorkPanel : BaseWorkPanel
    {
    }
}
