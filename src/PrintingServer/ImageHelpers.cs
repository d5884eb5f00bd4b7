using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

namespace CardProduction.PrintingServer
{
    public class ImageHelpers
    {
        public static byte[] GetImageBytes(Image image)
        {
            MemoryStream ms = new MemoryStream();
            image.Save(ms, ImageFormat.Jpeg);
            var res = ms.GetBuffer();
            return res;
        }
    }
}
