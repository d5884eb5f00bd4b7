// Stand-in for the maker's Common.BitmapManipulator: image formats by file extension, their GDI+
// encoders, and re-encoding at a quality.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Common
{
    public static class BitmapManipulator
    {
        /// <summary>The format of an image file extension (".jpg" or "jpg"); throws for one that is not an image's.</summary>
        public static ImageFormat ImageFormatFromExtension(string ext)
        {
            switch (ext.TrimStart('.').ToLowerInvariant())
            {
                case "jpg":
                case "jpeg":
                    return ImageFormat.Jpeg;
                case "png":
                    return ImageFormat.Png;
                case "bmp":
                    return ImageFormat.Bmp;
                case "gif":
                    return ImageFormat.Gif;
                case "tif":
                case "tiff":
                    return ImageFormat.Tiff;
                default:
                    throw new ArgumentException("Unknown image file extension: " + ext);
            }
        }

        /// <summary>The GDI+ encoder of the format, null when there is none.</summary>
        public static ImageCodecInfo FindCodecForFormat(ImageFormat format)
        {
            return ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.FormatID == format.Guid);
        }

        /// <summary>A new bitmap: the image encoded in the extension's format at this quality (0 to 100) and read back.</summary>
        public static Bitmap ChangeBitmapQuality(Bitmap image, long quality, string ext)
        {
            using (var stream = new MemoryStream())
            using (var parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                image.Save(stream, FindCodecForFormat(ImageFormatFromExtension(ext)), parameters);
                stream.Position = 0;
                using (Image encoded = Image.FromStream(stream))
                {
                    return new Bitmap(encoded);
                }
            }
        }
    }
}
