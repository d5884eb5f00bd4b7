// Stand-in for AForge.NET's AForge.Imaging.Filters.Crop (AForge is not served here): cuts a
// rectangle out of a bitmap.
using System.Drawing;

namespace AForge.Imaging.Filters
{
    public class Crop
    {
        private readonly Rectangle rect;

        public Crop(Rectangle rect)
        {
            this.rect = rect;
        }

        /// <summary>
        /// A new bitmap of the rectangle's size holding the part of the image under it; what lies
        /// outside the image stays transparent black. The image is left as it is.
        /// </summary>
        public Bitmap Apply(Bitmap image)
        {
            var result = new Bitmap(rect.Width, rect.Height);
            Rectangle part = Rectangle.Intersect(rect, new Rectangle(Point.Empty, image.Size));
            if (!part.IsEmpty)
            {
                using (Graphics g = Graphics.FromImage(result))
                {
                    g.DrawImage(image, new Rectangle(part.X - rect.X, part.Y - rect.Y, part.Width, part.Height), part, GraphicsUnit.Pixel);
                }
            }
            return result;
        }
    }
}
