/*
 * Extension that re-encodes any Image as JPEG bytes through an in-memory stream, whatever its
 * original format.
 */
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

namespace CardProduction.PrintingServer
{
    public static class ImageHelpers
    {
        public static byte[] GetImageBytes(this Image image)
        {
            MemoryStream ms = new MemoryStream();
            image.Save(ms, ImageFormat.Jpeg);
            return ms.ToArray();
        }
    }
}
