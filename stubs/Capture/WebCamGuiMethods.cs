// Stand-in for the maker's WebCamGui library (the web camera window): the captured frame is a
// picture the user picks from a file (see PictureFile).
using System;
using System.Drawing;
using Capture;

namespace WebCamGui
{
    public static class WebCamGuiMethods
    {
        /// <summary>Opens the camera window, modally, and hands the captured frame to onImage on this thread.</summary>
        public static void OpenWebCamWindow(Action<Bitmap> onImage)
        {
            Bitmap image = PictureFile.Pick(null, "Web Camera: pick the picture to capture");
            if (image != null)
            {
                onImage(image);
            }
        }
    }
}
