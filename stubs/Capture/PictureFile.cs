// Shared by the capture stand-ins (TwainGui, WebCamGui, RemoteCam): scanners and cameras cannot be
// had here, so each hands over a picture the user picks from a file instead.
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Capture
{
    internal static class PictureFile
    {
        /// <summary>A new Bitmap of the image file the user picks in a modal OpenFileDialog; null when cancelled.</summary>
        public static Bitmap Pick(IWin32Window owner, string title)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Title = title;
                dlg.Filter = "Image files (*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff)|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff|All files (*.*)|*.*";
                if (dlg.ShowDialog(owner) != DialogResult.OK)
                {
                    return null;
                }
                using (var stream = new MemoryStream(File.ReadAllBytes(dlg.FileName)))
                using (Image image = Image.FromStream(stream))
                {
                    return new Bitmap(image);
                }
            }
        }
    }
}
