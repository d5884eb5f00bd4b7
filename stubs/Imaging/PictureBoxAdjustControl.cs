// Stand-in for the maker's Common.PictureBoxAdjustControl: the adjust panel of the image windows,
// which flips and rotates the bound picture and shows the result in the bound PictureBox.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Common
{
    public class PictureBoxAdjustControl : UserControl
    {
        private PictureBox pictureBox;
        private Image source;
        private bool flipX;
        private bool flipY;
        private float angle;

        public void BindPictureBox(PictureBox box)
        {
            pictureBox = box;
        }

        /// <summary>
        /// Shows the image with no adjustments; null clears the box. The image stays the caller's.
        /// </summary>
        public void BindImage(Image img)
        {
            source = img;
            Reset();
        }

        public void Reset()
        {
            flipX = flipY = false;
            angle = 0;
            UpdatePreview();
        }

        public void FlipHorizontal()
        {
            flipX = !flipX;
            UpdatePreview();
        }

        public void FlipVertical()
        {
            flipY = !flipY;
            UpdatePreview();
        }

        /// <summary>Turns the picture clockwise by this many degrees from its unrotated position.</summary>
        public void PictureRotate(decimal degrees)
        {
            angle = (float)degrees;
            UpdatePreview();
        }

        /// <summary>
        /// A new Bitmap, the caller's, of the image flipped and then rotated as set; a rotated
        /// picture grows to hold its corners, on white.
        /// </summary>
        public Image ApplyFilters(Image image)
        {
            if (!flipX && !flipY && angle % 360 == 0)
            {
                return new Bitmap(image);
            }
            double radians = angle * Math.PI / 180;
            double cos = Math.Abs(Math.Cos(radians)), sin = Math.Abs(Math.Sin(radians));
            var result = new Bitmap((int)Math.Round(image.Width * cos + image.Height * sin), (int)Math.Round(image.Width * sin + image.Height * cos));
            using (Graphics g = Graphics.FromImage(result))
            {
                g.Clear(Color.White);
                g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                g.TranslateTransform(result.Width / 2f, result.Height / 2f);
                g.RotateTransform(angle);
                g.ScaleTransform(flipX ? -1 : 1, flipY ? -1 : 1);
                g.DrawImage(image, -image.Width / 2f, -image.Height / 2f, image.Width, image.Height);
            }
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && pictureBox != null)
            {
                pictureBox.Image?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void UpdatePreview()
        {
            if (pictureBox == null)
            {
                return;
            }
            Image shown = pictureBox.Image;
            pictureBox.Image = source == null ? null : ApplyFilters(source);
            shown?.Dispose();
        }
    }
}
