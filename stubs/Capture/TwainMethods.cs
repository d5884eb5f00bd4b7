// Stand-in for the maker's TwainGui library (TWAIN scanners and cameras): its one "source" hands
// over a picture the user picks from a file (see PictureFile).
using System;
using System.Drawing;
using System.Windows.Forms;
using Capture;

namespace TwainGui
{
    public static class TwainMethods
    {
        private const string SourceName = "Image File (stand-in for a TWAIN scanner or camera)";

        /// <summary>
        /// Acquires one picture, modally, and hands it to onImage on this thread: fast takes it from
        /// the source straight away, otherwise the source is chosen first.
        /// </summary>
        public static void OpenWindow(IWin32Window owner, Action<Bitmap> onImage, bool fast)
        {
            if (!fast && !SelectDevice(owner))
            {
                return;
            }
            Bitmap image = PictureFile.Pick(owner, "TWAIN: " + SourceName);
            if (image != null)
            {
                onImage(image);
            }
        }

        /// <summary>Shows the TWAIN sources; true when the user takes the one there is.</summary>
        public static bool SelectDevice(IWin32Window owner)
        {
            return MessageBox.Show(owner, "Source: " + SourceName, "Select Source", MessageBoxButtons.OKCancel) == DialogResult.OK;
        }
    }
}
