// Stand-in for the maker's RemoteCam library (the Canon camera window): Take Picture hands over a
// picture the user picks from a file (see PictureFile).
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Capture;
using static Common.Enums;

namespace RemoteCam
{
    /// <summary>
    /// Shown by the main window with itself as owner. This library cannot name the program's
    /// types, so it calls the owner's methods by name: the picture goes to OnGotTwainImage(Bitmap),
    /// the camera callback, and closing is told through HookExternalDialogCloseEvent.
    /// </summary>
    public class FormCanonMain : Form
    {
        public FormCanonMain()
        {
            Text = "Canon Camera";
            ClientSize = new Size(240, 56);
            var take = new Button { Text = "Take Picture", Location = new Point(12, 15), Size = new Size(100, 26) };
            take.Click += (s, e) =>
            {
                Bitmap image = PictureFile.Pick(this, "Canon Camera: pick the picture to take");
                if (image != null)
                {
                    CallOwner("OnGotTwainImage", image);
                }
            };
            Controls.Add(take);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            CallOwner("HookExternalDialogCloseEvent", ProductionExternalDialogs.CanonCamera);
        }

        private void CallOwner(string method, object arg)
        {
            Owner?.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { arg.GetType() }, null)?.Invoke(Owner, new[] { arg });
        }
    }
}
