// Stand-in for the maker's CardPrinter library: draws a card side, with the record's values loaded
// into its controls by CardDataLoader, onto a printed page.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;
using DesignerControls;
using static Common.Enums;

namespace CardPrinter
{
    public class CardPrinterManager
    {
        /// <summary>Print units (1/100 in) per card unit (0.1 mm).</summary>
        private const float CardUnitToPrintUnit = 0.39370078f;

        private readonly PrintPageEventArgs page;

        private WorkPanel front;

        private BackWorkPanel back;

        public CardPrinterManager(PrintPageEventArgs page)
        {
            this.page = page;
        }

        /// <summary>Scale the drawn side for speed rather than quality.</summary>
        public bool IsOptimized { get; set; }

        /// <summary>The card's orientation: a card printer feeds cards landscape, so a portrait card is printed turned a quarter.</summary>
        public CardOrientation PreviewOrientation { get; set; }

        public bool IsBackSideHasePrintControls => back != null && back.HasPrintedContent;

        public void AddFrontControl(WorkPanel panel)
        {
            front = panel;
        }

        public void AddBackControl(BackWorkPanel panel)
        {
            back = panel;
        }

        public void GenerateFrontSide(float scale)
        {
            Generate(front, scale);
        }

        public void GenerateBackSide(float scale)
        {
            Generate(back, scale);
        }

        /// <summary>
        /// Draws a side at the page's origin as the preview draws it, one pixel per card unit
        /// (254 dpi); the page's drawing state is left as it was.
        /// </summary>
        private void Generate(BaseWorkPanel panel, float scale)
        {
            Graphics g = page.Graphics;
            GraphicsState state = g.Save();
            try
            {
                g.InterpolationMode = IsOptimized ? InterpolationMode.Low : InterpolationMode.HighQualityBicubic;
                g.ScaleTransform(CardUnitToPrintUnit * scale, CardUnitToPrintUnit * scale);
                if (PreviewOrientation == CardOrientation.Portrait)
                {
                    g.TranslateTransform(panel.Height, 0);
                    g.RotateTransform(90);
                }
                using (Bitmap side = panel.RenderCard(false))
                {
                    g.DrawImage(side, 0, 0, panel.Width, panel.Height);
                }
            }
            finally
            {
                g.Restore(state);
            }
        }
    }

    /// <summary>Loads a record's values into a card side's controls.</summary>
    public class CardDataLoader
    {
        private readonly bool useDefaultImage;

        /// <param name="useDefaultImage">Show the "no picture" placeholder for a bound image without a picture.</param>
        public CardDataLoader(bool useDefaultImage)
        {
            this.useDefaultImage = useDefaultImage;
        }

        /// <param name="imagesDir">The cloud project's image folder that image file names are under, or null.</param>
        public void LoadCardData(Control panel, Dictionary<string, object> rowData, string imagesDir)
        {
            foreach (Control control in panel.Controls)
            {
                (control as ICardElement)?.LoadData(rowData, imagesDir);
                if (useDefaultImage && control is ImageControl image && image.DataSource == DataSources.DataSource
                    && image.DataSourcePropertyWrapper != null && image.Image == null)
                {
                    image.Image = ImageControl.DefaultImage;
                }
            }
        }
    }
}
