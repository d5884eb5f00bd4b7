/*
 * Lets the user bring in an image from a file or a TWAIN source, adjust it through the shared
 * adjust control and hand the result back through the Closed callback. The form owns the current
 * image in the image field: BindImage replaces it and disposes the old one, and UpdateButtons
 * enables the editing controls whenever IsBound is true. A CropLabel placed on the picture box and
 * driven by a PickBox marks the crop area, and CropImage maps that rectangle from box pixels to
 * image pixels. Save and Crop & Save apply the adjust control's filters, rebind the result and
 * call Done, which hides the form and posts the callback; a user close becomes a hide with a null
 * result.
 */
using System;
using System.Windows.Forms;
using DesignerControls;
using AForge.Imaging.Filters;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Common;
using System.Threading;
using UI.Common;
using BLM;


namespace CardProduction
{
    public partial class FormTakePicture : Form
    {
        /// <summary>
        /// Crop frame; OnLoad adds it to pictureBox.Controls, so its Location is in picture box
        /// client coordinates, which CropImage relies on.
        /// </summary>
        private readonly CropLabel lblCrop;
        private readonly PickBox pix;
        /// <summary>
        /// Image owned by the form; DisposeImage disposes it whenever it is replaced and when the
        /// form is disposed, and IsBound tests it for null.
        /// </summary>
        private Image image;
        private ProjectSettings projectSettings;
        /// <summary>
        /// Callback set through Closed and invoked asynchronously from Done with the saved image,
        /// or null when the form is closed without saving.
        /// </summary>
        private Action<Image> closed;
        /// <summary>
        /// True while hidablePanel and pnlManipulation sit in basePanel; ToggleAdjustmentControls
        /// flips it and SaveSettings stores it.
        /// </summary>
        bool isAdjustingVisible = true;
        bool duringTwain;
        /// <summary>
        /// Set only inside BindImage so that resetting numRotateAngle to 0 for a new image does not
        /// also trigger a rotation.
        /// </summary>
        bool duringImageBinding = false;

        public FormTakePicture(ProjectSettings projectSettings)
        {
            this.projectSettings = projectSettings;
            duringTwain = false;
            InitializeComponent();
            // Must follow InitializeComponent, which creates both controls.
            pictureBoxAdjustControl1.BindPictureBox(pictureBox);
            lblCrop = new CropLabel();
            // Keeps lblCropRatio in step with every resize of the crop frame.
            lblCrop.SizeChanged += lblCrop_SizeChanged;
            pix = new PickBox();
        }

        public void ResetImage() { pictureBox.Image = null; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeImage();
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void lblCrop_SizeChanged(object sender, EventArgs e)
        {
            // Height over width, shown to three decimals; a 175x210 frame shows h=1.200.
            lblCropRatio.Text = string.Format("Crop Ratio: w=1 h={0:0.000}", lblCrop.Height * 1.0 / lblCrop.Width);
        }

        private void LoadImageFromFile(string filePath)
        {
            Logger.Instance.InfoFormat("Loading image from \"{0}\"", filePath);

            // The file is read fully into memory and decoded from a MemoryStream, so the Bitmap
            // holds no handle on the file path; the stream stays open because a GDI+ Bitmap may
            // read from its stream for its whole lifetime.
            var bytes = System.IO.File.ReadAllBytes(filePath);
            var bitmap = new Bitmap(new System.IO.MemoryStream(bytes));

            BindImage(bitmap);
            // Runs after BindImage so the ratio reflects whatever the picture box shows once
            // binding is done.
            UpdateImageRatio();
        }

        private bool IsBound
        {
            get { return image != null; }
        }

        /// <summary>
        /// With Zoom size mode the image is scaled uniformly to fit the box and centred, so ratio
        /// is image pixels per box pixel along the axis that fills the box, and the centring offset
        /// is removed on the other axis. The input is cast to Bitmap and left undisposed; AForge's
        /// Crop returns a new bitmap.
        /// </summary>
        private Image CropImage(Image image)
        {
            var cropBound = new Rectangle(lblCrop.Location, lblCrop.Size);

            var ratio = image.Width * 1.0 / pictureBox.Width;
            Rectangle croppedBound;
            // two way to crop a picture
            if (pictureBox.Height * ratio >= image.Height)
            {
                // Image wider than the box: width fills it and bars lie above and below. Example:
                // a 640x300 image in a 320x218 box gives ratio 2, a scaled box height of 436 and a
                // Y shift of (436-300)/2 = 68, so a frame at Y=100 starts at image row 132.
                croppedBound = new Rectangle((int)(cropBound.X * ratio),
                    (int)(cropBound.Y * ratio - (pictureBox.Height * ratio - image.Height) / 2),
                    (int)(cropBound.Width * ratio),
                    (int)(cropBound.Height * ratio));
            }
            else
            {
                // Image taller than the box: height fills it and bars lie left and right. Example:
                // a 640x480 image in a 320x218 box gives ratio 480/218 ≈ 2.202, and X is shifted
                // by (320*2.202-640)/2 ≈ 32 pixels.
                ratio = image.Height * 1.0 / pictureBox.Height;
                croppedBound = new Rectangle((int)(cropBound.X * ratio - (pictureBox.Width * ratio - image.Width) / 2),
                    (int)(cropBound.Y * ratio),
                    (int)(cropBound.Width * ratio),
                    (int)(cropBound.Height * ratio));
            }

            var filter = new Crop(croppedBound);
            return filter.Apply((Bitmap)image);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Transparent so the picture shows through the frame; AutoSize off so the label keeps
            // the size SetDefaultCropSize gives it.
            lblCrop.BackColor = Color.Transparent;
            lblCrop.AutoSize = false;
            pictureBox.Controls.Add(lblCrop);

            // The frame must be on the picture box and wired to pix before SetDefaultCropSize
            // runs, since that reads pix.HandleBoxHeight and sets pix.Ratio.
            pix.WireControl(lblCrop);
            lblCrop.BringToFront();
            SetDefaultCropSize();
            pix.RebindControl(lblCrop);
            SetDefaultCropSize();
            this.LocationChanged += FormTakePicture_LocationChanged;
            this.SizeChanged += FormTakePicture_SizeChanged;
        }

        public void LoadImage()
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "Joint Photographic Expert Group (*.JPG;*.JPEG)|*.JPG;*.JPEG|Graphics Interchange Format (*.GIF)|*.GIF|Tagged Image File Format (*.TIF;*.TIFF)|*.TIF;*.TIFF|Portable Network Graphics (*.PNG)|*.PNG|Bitmap Image File (*.BMP)|*.BMP|All image formats (*.GIF;*.JPG;*.JPEG;*.TIF;*.TIFF;*.PNG;*.BMP)|*.GIF;*.JPG;*.JPEG;*.TIF;*.TIFF;*.PNG;*.BMP";
                // FilterIndex is 1-based, so 6 selects the "All image formats" entry.
                dlg.FilterIndex = 6;
                dlg.InitialDirectory = ProjectSettings.GetImagesDirectory(projectSettings);

                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // The chosen folder is stored back into the settings, so the next dialog opens
                    // where this one ended.
                    projectSettings.ImagesDirectory.Set(System.IO.Path.GetDirectoryName(dlg.FileName));
                    LoadImageFromFile(dlg.FileName);
                }
            }
        }

        /// <summary>
        /// Safe to call when nothing is bound; nulling the field makes IsBound false.
        /// </summary>
        private void DisposeImage()
        {
            if (image != null)
            {
                image.Dispose();
                image = null;
            }
        }

        private void ClearImage()
        {
            // The adjust control is unbound before the image is disposed.
            pictureBoxAdjustControl1.BindImage(null);
            DisposeImage();
        }

        /// <summary>
        /// Takes ownership of img. A null argument is replaced by a copy of the default image, so
        /// after a successful call image is never null. The new image is bound to the adjust
        /// control before the old one is disposed, and the finally block refreshes the buttons and
        /// clears the flag even if binding throws.
        /// </summary>
        private void BindImage(Image img)
        {
            duringImageBinding = true;
            if (img == null)
            {
                // A copy, so that disposing image later never touches the shared default.
                img = new Bitmap(DesignerControls.ImageControl.DefaultImage);
            }
            try
            {
                // Each new image starts unrotated; duringImageBinding keeps the ValueChanged
                // handler from calling PictureRotate here.
                numRotateAngle.Value = 0;
                pictureBoxAdjustControl1.BindImage(img);
                DisposeImage();
                image = img;
                lblCrop.BringToFront();
                pix.RebindControl(lblCrop);
            }
            finally
            {
                UpdateButtons();
                duringImageBinding = false;
            }
        }

        /// <summary>
        /// Browse, Camera and Select Source are not touched here, so they stay enabled whether or
        /// not an image is bound.
        /// </summary>
        private void UpdateButtons()
        {
            try
            {
                btnFlipVertical.Enabled = IsBound;
                btnFlipHorizontal.Enabled = IsBound;
                numRotateAngle.Enabled = IsBound;
                btnSave.Enabled = IsBound;
                btnCropSave.Enabled = IsBound;
                pictureBoxAdjustControl1.Enabled = IsBound;
                btnDefaultCropSize.Enabled = IsBound;
                resetButton.Enabled = IsBound;
            }
            catch (Exception)
            {
            }
        }

        private void btnCropSave_Click(object sender, EventArgs e)
        {
            CropAndSave();
        }

        /// <summary>
        /// Filters are applied into filtered and the crop goes into bitmap; filtered is treated as
        /// a temporary and disposed in finally. The cropped bitmap replaces image and is returned
        /// through Done. There is no catch here, so an exception from ApplyFilters or the crop
        /// propagates after cleanup.
        /// </summary>
        private void CropAndSave()
        {
            if (!IsBound)
            {
                return;
            }

            Image filtered = null;
            Image bitmap = null;

            try
            {
                filtered = pictureBoxAdjustControl1.ApplyFilters(image);
                bitmap = CropImage(filtered);
                pictureBoxAdjustControl1.BindImage(bitmap);
                DisposeImage();
                image = bitmap;
                // Ownership has passed to image, so the finally block must not dispose it.
                bitmap = null;
                Done(image);
            }
            finally
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
                if (filtered != null)
                {
                    filtered.Dispose();
                }
            }
        }

        private void UpdateImageRatio()
        {
            if (pictureBox.Image != null)
            {
                // Height over width; a 640x480 image shows h=0.750.
                lblImageRatio.Text = string.Format("Image Ratio: w=1 h={0:0.000}", pictureBox.Image.Height * 1.0 / pictureBox.Image.Width);
            }
            else
            {
                lblImageRatio.Text = "Image Ratio: --";
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Checks the displayed image rather than IsBound.
            if (pictureBox.Image == null)
            {
                return;
            }

            try
            {
                // The old image is disposed only after ApplyFilters succeeds and the new one is
                // bound, so the adjust control never holds a disposed image. On an exception
                // image still points at the undisposed original.
                Image previous = image;
                image = pictureBoxAdjustControl1.ApplyFilters(image);
                pictureBoxAdjustControl1.BindImage(image);
                previous.Dispose();
                Done(image);

            }

            catch (Exception ex)
            {
                UIHelpers.MessageBox(this, "Failed to save image. Error is: " + ex.Message, "Save", MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The callback receives the instance held in image, which the form disposes when another
        /// image is bound or the form is disposed, so a caller keeping it beyond that needs its own
        /// copy.
        /// </summary>
        private void Done(Image image)
        {
            this.Hide();
            // Posting defers the callback until the current handler returns. The lambda reads
            // closed when it runs, so a callback replaced before then is the one called.
            Program.SynchronizationContext.Post((state) =>
            {
                if (closed != null)
                {
                    closed(image);
                }

            }, null);
        }

        private void FormTakePicture_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Settings are saved on every close attempt, including cancelled ones.
            SaveSettings();

            // Any close other than the owner closing or the application's exit is cancelled and
            // turned into a hide. Done(null) tells the caller that no picture was taken.
            if (e.CloseReason != CloseReason.FormOwnerClosing && e.CloseReason != CloseReason.ApplicationExitCall)
            {
                projectSettings.ViewImageWindowIsVisible.Set(false);

                e.Cancel = true;
                this.Hide();
                Done(null);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        private void SaveSettings()
        {
            projectSettings.ViewImageWindowLocation.Set(this.Location);
            projectSettings.ViewImageWindowSize.Set(this.Size);
            // pix.Ratio is the height-over-width ratio that SetDefaultCropSize sets to 1.2.
            projectSettings.ViewImageWindowCropRatio.Set(pix.Ratio);
            projectSettings.ViewImageWindowCropRectangle.Set(new Rectangle(lblCrop.Location, lblCrop.Size));
            projectSettings.ViewImageWindowIsImageAdjustingDetailsVisible.Set(isAdjustingVisible);
        }

        private void chkProportion_CheckedChanged(object sender, EventArgs e)
        {
            pix.LockProportion = lockProportionCheckBox.Checked;
            pix.ShowHandles();
        }

        /// <summary>
        /// The height is the box height minus one handle box, rounded down to a multiple of 6, so
        /// height/1.2 is a whole number: 211 rounds to 210, giving width 175. The frame is then
        /// centred horizontally and, allowing half a handle box, vertically.
        /// </summary>
        private void SetDefaultCropSize()
        {
            if (lblCrop != null)
            {
                lblCrop.Height = pictureBox.Height - pix.HandleBoxHeight;
                while (lblCrop.Height % 6 != 0)
                {
                    lblCrop.Height--;
                }
                pix.Ratio = 1.2;
                lblCrop.Width = (int)(lblCrop.Height / pix.Ratio);
                lblCrop.Left = (pictureBox.Width - lblCrop.Width) / 2;
                lblCrop.Top = (pictureBox.Height - (lblCrop.Height + pix.HandleBoxHeight / 2)) / 2;
                pix.RebindControl(lblCrop);
            }
        }

        private void btnDefaultCropSize_Click(object sender, EventArgs e)
        {
            SetDefaultCropSize();
        }

        /// <summary>
        /// Setting the value here is not guarded by duringImageBinding, so if it was nonzero the
        /// handler also calls PictureRotate(0).
        /// </summary>
        private void resetButton_Click(object sender, EventArgs e)
        {
            pictureBoxAdjustControl1.Reset();
            numRotateAngle.Value = 0;
        }

        private void hideEditingButton_Click(object sender, EventArgs e)
        {
            ToggleAdjustmentControls();
        }

        /// <summary>
        /// LockItems pins children to the top-left while the form resizes so they are not
        /// stretched, and UnlockItems restores the resizing anchors. The minimum size is lowered
        /// before shrinking and raised after growing, because a Size below MinimumSize would be
        /// clamped.
        /// </summary>
        private void ToggleAdjustmentControls()
        {
            if (isAdjustingVisible)
            {
                basePanel.Controls.Remove(hidablePanel);
                basePanel.Controls.Remove(pnlManipulation);
                LockItems();
                this.MinimumSize = new Size(305, 272);
                Size = new Size(Size.Width - pnlManipulation.Width, Size.Height - hidablePanel.Height);
                UnlockItems();
            }
            else
            {
                LockItems();
                Size = new Size(Size.Width + pnlManipulation.Width, Size.Height + hidablePanel.Height);
                this.MinimumSize = new Size(420, 504);
                basePanel.Controls.Add(hidablePanel);
                basePanel.Controls.Add(pnlManipulation);
                // The panel is re-added by hand, so its position and width are set explicitly to
                // fit the current basePanel.
                hidablePanel.Top = basePanel.Height - hidablePanel.Height;
                hidablePanel.Width = basePanel.Width - pnlManipulation.Width;
                UnlockItems();
            }
            isAdjustingVisible = !isAdjustingVisible;
        }

        private void SetToMinimumSize()
        {
            if (isAdjustingVisible)
            {
                this.MinimumSize = new Size(420, 504);
                Size = this.MinimumSize;
            }
            else
            {
                this.MinimumSize = new Size(305, 272);
                Size = this.MinimumSize;
            }
        }

        private void UnlockItems()
        {
            pictureBox.Anchor = AnchorStyles.Right | AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom;
            lblCropRatio.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            lblImageRatio.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            btnSave.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            btnCropSave.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            btnLoadImage.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            btnTwain.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            btnFlipVertical.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            btnFlipVertical.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            lblRotateAngle.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            numRotateAngle.Anchor = AnchorStyles.Right | AnchorStyles.Top;
        }

        private void LockItems()
        {
            pictureBox.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            lblCropRatio.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            lblImageRatio.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            btnSave.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            btnCropSave.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            btnLoadImage.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            btnTwain.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            btnFlipVertical.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            btnFlipVertical.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            lblRotateAngle.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            numRotateAngle.Anchor = AnchorStyles.Right | AnchorStyles.Top;
        }

        /// <summary>
        /// Camera passes true and Select Source passes false. A second call while OpenWindow is
        /// still running returns at once, and the finally block clears the flag even if OpenWindow
        /// throws.
        /// </summary>
        public void RunTwain(bool fast)
        {
            if (duringTwain)
            {
                return;
            }

            duringTwain = true;
            try
            {
                TwainGui.TwainMethods.OpenWindow(this, OnGotTwainImage, fast);
            }
            finally
            {
                duringTwain = false;
            }
        }

        private void btnTwain_Click(object sender, EventArgs e)
        {
            RunTwain(true);
        }

        private void buttonSelectSource_Click(object sender, EventArgs e)
        {
            RunTwain(false);
        }

        private void OnGotTwainImage(Image image)
        {

            // The form may have been hidden by Done, so it is shown again before the image is
            // bound.
            if (!this.Visible)
            {
                Show();
            }

            try
            {
                BindImage(image);
            }
            catch (Exception ex)
            {
                // Binding errors are shown in a box rather than thrown back into the TWAIN code.
                CommonDialogs.ShowErrorBox("Error while saving TWAIN image: {0}", ex.Message);
            }
        }

        private void saveSizeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            pix.LockProportion = lockProportionCheckBox.Checked;
            pix.ShowHandles();
        }

        private void btnFlipVertical_Click(object sender, EventArgs e)
        {
            pictureBoxAdjustControl1.FlipVertical();
        }

        private void btnFlipHorizontal_Click(object sender, EventArgs e)
        {
            pictureBoxAdjustControl1.FlipHorizontal();
        }

        private void numRotateAngle_ValueChanged(object sender, EventArgs e)
        {
            if (duringImageBinding)
            {
                return;
            }

            // The designer limits the value to -360 through 360, and it is passed on as a decimal.
            pictureBoxAdjustControl1.PictureRotate(numRotateAngle.Value);
        }

        private void btnLoadImage_Click(object sender, EventArgs e)
        {
            LoadImage();
        }

        private void FormTakePicture_LocationChanged(object sender, EventArgs e)
        {
        }

        private void FormTakePicture_SizeChanged(object sender, EventArgs e)
        {
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }

        public Action<Image> Closed
        {
            get { return closed; }
            set { closed = value; }
        }



    }


}
