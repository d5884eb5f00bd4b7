/*
 * Lets the user bring in a picture from a file, a TWAIN source or a webcam, adjust it, mark a crop
 * area and store the result for the current row through FormMain. File loads go through a path
 * queue polled by a BackgroundWorker started in the constructor; the worker decodes only the
 * newest path and hands the bitmap back through ReportProgress to BindImage. BindImage makes the
 * bitmap originalImage, which the form owns and disposes, and feeds it to
 * pictureBoxAdjustControl1, whose filters are applied to a fresh copy on each save. Cropping maps
 * the lblCrop rectangle, a child of the zoomed pictureBox, back to image pixels. Window placement,
 * crop rectangle, ratio and panel visibility are read from the project settings on Load and
 * written back on move, resize and closing.
 */
namespace CardProduction
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Drawing;
    using BL;
    using CardPrinter;
    using System.IO;
    using System.Threading;
    using DesignerControls;
    using Castle.Windsor;
    using System.ComponentModel;
    using Microsoft.Win32.SafeHandles;
    using AForge.Imaging.Filters;
    using Common;
    using static Common.Enums;
    using BLM;
    using TwainGui;
    using UI.Common;

    /// <summary>
    /// Form for crop and save image
    /// </summary>
    public class FormSaveImage : Form
    {
        #region Fields
        /// <summary>
        /// Crop frame placed inside pictureBox, so its Location and Size are in picture-box client
        /// coordinates; CropImage scales them to image pixels, and its size drives the crop ratio
        /// label.
        /// </summary>
        private readonly CropLabel lblCrop;
        /// <summary>
        /// Handle helper wired to lblCrop on Load; its Ratio is the height-per-width value used for
        /// the default frame and stored in the settings.
        /// </summary>
        private readonly PickBox pix;
        /// <summary>
        /// Starts true because InitializeComponent places both adjustment panels in basePanel;
        /// ToggleAdjustmentControls flips it after each move.
        /// </summary>
        private bool isAdjustingVisible = true;
        /// <summary>
        /// The unfiltered image owned by this form; it is disposed before each replacement and on
        /// Dispose, and IsBound is true while it is set.
        /// </summary>
        private Image originalImage = null;
        private bool autoCloseOnSave = false;
        /// <summary>
        /// Raised while BindImage resets numRotateAngle to 0, so numRotateAngle_ValueChanged does
        /// not rotate the new image.
        /// </summary>
        private bool duringImageBinding = false;
        /// <summary>
        /// Auto-reset signal set by LoadImageFromFile to wake the worker before its 100 ms timeout
        /// runs out.
        /// </summary>
        private readonly AutoResetEvent ev = new AutoResetEvent(false);
        /// <summary>
        /// Pending load requests, guarded by lock(this); the worker takes only the last entry and
        /// drops the rest.
        /// </summary>
        private readonly List<object> queue = new List<object>();
        private readonly BackgroundWorker loadImageWorker = new BackgroundWorker();
        private FormMain formMain;
        #endregion Fields

        #region Constructor
        /// <summary>
        /// Creates FormSaveImage
        /// </summary>
        public FormSaveImage(FormMain formMain)
        {
            // Must be set before anything reads UserSettings, which goes through formMain.
            this.formMain = formMain;
            InitializeComponent();
            autoCloseOnSave = false;
            // Links the adjust control to the picture box before any image is bound.
            pictureBoxAdjustControl1.BindPictureBox(pictureBox);

            lblCrop = new CropLabel();
            lblCrop.SizeChanged += lblCrop_SizeChanged;


            pix = new PickBox();
            
            loadImageWorker.DoWork += loadImageWorker_DoWork;
            loadImageWorker.RunWorkerCompleted += loadImageWorker_RunWorkerCompleted;
            loadImageWorker.ProgressChanged += loadImageWorker_ProgressChanged;
            loadImageWorker.WorkerReportsProgress = true;
            loadImageWorker.WorkerSupportsCancellation = true;
            // The worker starts here and keeps looping until it sees the CancelAsync from
            // FormClosing or Dispose.
            loadImageWorker.RunWorkerAsync();
        }

     
     


        #endregion Constructor

        #region Overrides
        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Form" /> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases originalImage, which this form owns.
                DisposeImage();
                // The worker's loop ends here too when the owner's closing skipped its cancel.
                loadImageWorker.CancelAsync();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Overrides

        #region Event Handlers
        /// <summary>
        /// Handles resize event for the crop window 
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">Arguments of event</param>
        private void lblCrop_SizeChanged(object sender, EventArgs e)
        {
            // Shows height over width; a frame 190 wide and 228 high prints h=1.200.
            lblCropRatio.Text = string.Format("Crop Ratio: w=1 h={0:0.000}", (lblCrop.Height) / ((double)lblCrop.Width));
        }

        /// <summary>
        /// Receives what the worker reported: a decoded Bitmap is bound, and anything else, such as
        /// the null sent for a missing file, binds a copy of the default image.
        /// </summary>
        private void loadImageWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            bool imageLoaded = false;

            if (e.UserState is Bitmap)
            {
                this.BindImage((Bitmap)e.UserState);
                imageLoaded = true;
            }
            else
            {
                this.BindImage(null);
                imageLoaded = true;
            }
            if (!imageLoaded)
            {
                ClearImage();
            }

            // Refreshes the image ratio label from what pictureBox now shows.
            UpdateImageRatio();

        }

        private void loadImageWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
           
        }

        private void loadImageWorker_DoWork(object sender, DoWorkEventArgs e)
        {
              // Each pass waits up to 100 ms for ev, so a cancel request is noticed within about
              // that time even with no loads pending.
              while (true)
            {
                ev.WaitOne(100, false);

                if (loadImageWorker.CancellationPending)
                {
                    return;
                }

                object o = null;
                // Only the newest queued path is kept, so clicking through several files quickly
                // loads just the last one.
                lock(this)
                {
                    if (queue.Count > 0)
                    {
                        o = queue[queue.Count - 1];
                        queue.Clear();
                    }
                }

                try
                {
                    bool imageLoaded = false;
                    // Only string paths are handled; any other item is dropped without a report.
                    if (o is string)
                    {
                        string imagePath = (string)o;
                        if (File.Exists(imagePath))
                        {
                            Common.Logger.Instance.InfoFormat("Loading image from \"{0}\"", imagePath);

                            // Reading the whole file first leaves no file handle open after the
                            // load; the MemoryStream is not disposed because GDI+ needs a bitmap's
                            // source stream for the bitmap's life.
                            var bytes = File.ReadAllBytes(imagePath);
                            var mem = new MemoryStream();
                            mem.Write(bytes, 0, bytes.Length);
                            mem.Position = 0;
                            var img = new Bitmap(mem);
                            // The bitmap crosses to the form through ReportProgress; the
                            // percentage value is not used.
                            loadImageWorker.ReportProgress(100, img);
                            imageLoaded = true;
                        }

                        if (!imageLoaded)
                        {
                            // A missing path still reports, with null, so the form shows the
                            // default image instead of the blank left by ClearImage.
                            loadImageWorker.ReportProgress(100, null);

                        }
                    }

                }
                catch( Exception exc)
                {
                    // Read and decode failures are only logged; the loop goes on and the picture
                    // stays cleared.
                    Common.Logger.Instance.ErrorFormat("Failed to load image: {0}", exc);
                }

            } 

        }

        /// <summary>
        /// Sets external image into crop and save dlg
        /// </summary>
        /// <param name="img">Image to bind</param>
        public void LoadExternalImage(Bitmap img)
        {

            // Binds directly on the calling thread, skipping the worker queue used for paths.
            BindImage(img);
            UpdateImageRatio();
        }

        /// <summary>
        /// Sets external image into crop and save dlg
        /// </summary>
        /// <param name="path">Image path</param>
        internal void LoadExternalImage(string path)
        {
            // Goes through the worker queue, the same as files picked in the open dialog.
            LoadImageFromFile(path);
        }

        #endregion Event Handlers

        #region Methods
        /// <summary>
        /// Returns value that indicates whether image is bound or null
        /// </summary>
        bool IsBound { get => originalImage != null; }


        /// <summary>
        /// Crop image
        /// </summary>
        /// <param name="image">Source image</param>
        /// <returns>Cropped image</returns>
        private Image CropImage(Image image)
        {
            // The frame's rectangle in picture-box coordinates, where Zoom mode leaves empty bars
            // on two sides of the image.
            Rectangle dest = new Rectangle(lblCrop.Location, lblCrop.Size);

            // First assume the width limits the zoom, so one box pixel equals ratio image pixels.
            double ratio = ((double)image.Width) / pictureBox.Width;

            Rectangle imageRect;

            // Width-limited case: the image has bars above and below, so the top bar's height in
            // image pixels is subtracted from Y. For a 1000x500 image in a 400x400 box, ratio is
            // 2.5, the bar is (1000-500)/2 = 250, and a frame at (40,150) sized 80x96 becomes
            // (100,125) sized 200x240.
            if (pictureBox.Height * ratio >= image.Height)
            {
                imageRect = new Rectangle((int)(dest.X * ratio), (int)(dest.Y * ratio - (pictureBox.Height * ratio - image.Height) / 2),
                    (int)(dest.Width * ratio), (int)(dest.Height * ratio));
            }
            else
            {
                // Height-limited case: scale by height and subtract the side bar from X instead; a
                // 500x1000 image in the same box gives ratio 2.5 and a bar of 250.
                ratio = ((double)image.Height) / pictureBox.Height;
                imageRect = new Rectangle((int)(dest.X * ratio - (pictureBox.Width * ratio - image.Width) / 2), (int)(dest.Y * ratio),
                   (int)(dest.Width * ratio), (int)(dest.Height * ratio));
            }

            Crop crop = new Crop(imageRect);

            // The cast requires a Bitmap; the AForge filter returns a new bitmap, which the caller
            // must dispose.
            return crop.Apply((Bitmap)image);
        }

        /// <summary>
        /// Initializes the dialog box on window load
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">An System.EventArgs that contains the event data</param>
        private void dlgImageSave_Load(object sender, EventArgs e)
        {
            // The panels are removed before the saved size is applied, so the stored size is not
            // shrunk a second time by the toggle.
            if (!this.UserSettings.ViewImageWindowIsImageAdjustingDetailsVisible.Get())
            {
                ToggleAdjustmentControls();
            }

            this.Location = this.UserSettings.ViewImageWindowLocation.Get();
            this.Size = this.UserSettings.ViewImageWindowSize.Get();

            lblCrop.BackColor = Color.Transparent;
            lblCrop.AutoSize = false;

            // As a child of pictureBox, the frame's coordinates are relative to the picture, which
            // CropImage relies on.
            pictureBox.Controls.Add(lblCrop);

            pix.WireControl(lblCrop);

            lblCrop.BringToFront();

            pix.Ratio = this.UserSettings.ViewImageWindowCropRatio.Get();

            // A stored rectangle is reused only when it is non-empty and the stored ratio is
            // positive; otherwise the frame is rebuilt from the picture size.
            if (this.UserSettings.ViewImageWindowCropRectangle.Get() != Rectangle.Empty && this.UserSettings.ViewImageWindowCropRatio.Get() > 0)
            {
                lblCrop.Location = this.UserSettings.ViewImageWindowCropRectangle.Get().Location;
                lblCrop.Size = this.UserSettings.ViewImageWindowCropRectangle.Get().Size;
            }
            else
            {
                SetDefaultCropSize();
            }
            saveWindowSizeCheckBox.Checked = this.UserSettings.ViewImageWindowSaveSize.Get();
            pix.RebindControl(lblCrop);

            // With Save Window Size off, the restored size and frame are replaced by the minimum
            // size for the current layout and a default frame.
            if (!saveWindowSizeCheckBox.Checked)
            {
                SetToMinimumSize();
                SetDefaultCropSize();
            }

            // Subscribed last so the restores above do not write back to the settings.
            this.LocationChanged += FormSaveImage_LocationChanged;
            this.SizeChanged += FormSaveImage_SizeChanged;
        }

        public void OpenExternalImage()
        {
            LoadImage();
        }

        /// <summary>
        /// Loads image from disk
        /// </summary>
        public void LoadImage()
        {
            openImageDialog.Filter = "Joint Photographic Expert Group (*.JPG;*.JPEG)|*.JPG;*.JPEG" +
                                     "|Graphics Interchange Format (*.GIF)|*.GIF" +
                                     "|Tagged Image File Format (*.TIF;*.TIFF)|*.TIF;*.TIFF" +
                                     "|Portable Network Graphics (*.PNG)|*.PNG" +
                                     "|Bitmap Image File (*.BMP)|*.BMP" +
                                     "|All image formats (*.GIF;*.JPG;*.JPEG;*.TIF;*.TIFF;*.PNG;*.BMP)|*.GIF;*.JPG;*.JPEG;*.TIF;*.TIFF;*.PNG;*.BMP";
            // FilterIndex is 1-based, so 6 selects the combined All image formats entry.
            openImageDialog.FilterIndex = 6;
            openImageDialog.InitialDirectory =
                BLM.ProjectSettings.GetImagesDirectory(this.UserSettings);
            if (openImageDialog.ShowDialog(this) == DialogResult.OK)
            {
                // The chosen folder becomes the start folder next time.
                this.UserSettings.ImagesDirectory.Set(System.IO.Path.GetDirectoryName(openImageDialog.FileName));
                LoadImageFromFile(openImageDialog.FileName);
            }
        }

        /// <summary>
        /// Disposes the image
        /// </summary>
        private void DisposeImage()
        {
            if (originalImage != null)
            {
                originalImage.Dispose();
                // Setting the field to null makes repeated calls do nothing.
                originalImage = null;
            }
        }
        private void ClearImage()
        {
            // The adjust control is handed null first, so it no longer points at the image being
            // disposed.
            pictureBoxAdjustControl1.BindImage(null);
            DisposeImage();
        }
        /// <summary>
        /// Loads image from file
        /// </summary>
        /// <param name="fPath">Image path</param>
        private void LoadImageFromFile(string fPath)
        {
            // The old image is removed at once, so the picture stays blank until the worker
            // reports.
            ClearImage();
            lock(this)
            {
                // Add and Set happen under the same lock the worker takes to drain the queue.
                queue.Add(fPath);
                ev.Set();
            }
        }

        /// <summary>
        /// Shows image
        /// </summary>
        /// <param name="img">Image to bind</param>
        public void BindImage(Image img)
        {
            duringImageBinding = true;
            if (img == null)
            {
                // Null becomes a fresh copy of the default image, so disposing originalImage later
                // never touches ImageControl.DefaultImage itself.
                img = new Bitmap(ImageControl.DefaultImage);
            }
            try
            {
                numRotateAngle.Value = 0;
                // The new image goes to the adjust control first; only then is the previous
                // original released and replaced.
                pictureBoxAdjustControl1.BindImage( img);
                DisposeImage();
                originalImage = img;
                lblCrop.BringToFront();
                pix.RebindControl(lblCrop);
                
            }
            finally
            {
                // Runs even when binding throws, so the buttons and the rotate guard match the
                // final state.
                UpdateButtons();
                duringImageBinding = false;
            }
        }

        /// <summary>
        /// Updates button according to model state
        /// </summary>
        private void UpdateButtons()
        {
            try
            {
                // Every editing and saving control follows IsBound; they start disabled in
                // InitializeComponent.
                btnFlipVertical.Enabled = IsBound;
                btnFlipHorizontal.Enabled = IsBound;
                numRotateAngle.Enabled = IsBound;
                btnSave.Enabled = IsBound;
                btnCropSave.Enabled = IsBound;
                pictureBoxAdjustControl1.Enabled = IsBound;
                btnDefaultCropSize.Enabled = IsBound;
                resetButton.Enabled = IsBound;
            }
            catch(Exception exc)
            {

            }
           
        }

        /// <summary>
        /// Invokes CropAndSave
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">An System.EventArgs that contains the event data</param>
        private void btnCropSave_Click(object sender, EventArgs e)
        {
            CropAndSave();
        }

        /// <summary>
        /// Crops and saves image
        /// </summary>
        private void CropAndSave()
        {
            // Nothing happens until an image is bound.
            if (!IsBound)
            {
                return;
            }

            Image tmpImage = null;
            Image cropImage = null;
            // Image updates in FormMain stay suspended through commit and save, and the finally
            // block resumes them on every path.
            formMain.SuspendLoadImageUpdate();
            try
            {
                // Filters are applied to a new image, so originalImage keeps its unfiltered pixels
                // until a save succeeds.
                tmpImage = pictureBoxAdjustControl1.ApplyFilters(originalImage);
                cropImage = CropImage(tmpImage);
                // Pending row edits are committed before the image is written; if the commit or
                // the save fails, the dialog keeps its current image and the cropped copy is freed
                // in finally.
                if( !formMain.CommitChanges() )
                {
                    // failed to save changes
                    return;
                }
                if (false == formMain.SaveImageToDataSourceForCurrentRow(cropImage))
                {
                    return;
                }
                // On success the cropped, filtered image becomes the new original, so later saves
                // start from it.
                pictureBoxAdjustControl1.BindImage( cropImage);
                DisposeImage();
                originalImage = cropImage;
                // Clearing the local hands ownership to originalImage, so the finally block does
                // not dispose it.
                cropImage = null;

                if (autoCloseOnSave)
                {
                    Close();
                }
            }
            finally
            {
                if (cropImage != null)
                {
                    cropImage.Dispose();
                }
                if (tmpImage != null)
                {
                    tmpImage.Dispose();
                }
                formMain.ResumeLoadImageUpdate();
            }
        }

        private void UpdateImageRatio()
        {
            // Reads the displayed image rather than originalImage, so the label matches what
            // pictureBox holds.
            if (pictureBox.Image != null)
            {
                // The ratio is shown as height per unit width.
                lblImageRatio.Text = String.Format("Image Ratio: w=1 h={0:0.000}",
                    pictureBox.Image.Height * 1.0 / pictureBox.Image.Width);
            }
            else
            {
                lblImageRatio.Text = "Image Ratio: --";
            }
        }

        /// <summary>
        /// Saves image
        /// </summary>
        private bool SaveImage()
        {
            // With nothing displayed this counts as success, letting btnSave_Click go on to
            // auto-close.
            if (pictureBox.Image != null)
            {
                // The filtered copy exists only for the save and is disposed by using.
                using (Image tmpImage = pictureBoxAdjustControl1.ApplyFilters(originalImage))
                {
                    return formMain.SaveImageToDataSourceForCurrentRow(tmpImage);
                }
            }
            return true;
        }
        /// <summary>
        /// Invokes SaveImage
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">An System.EventArgs that contains the event data</param>
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Unlike CropAndSave, updates resume right after the commit, before the image is
                // saved.
                formMain.SuspendLoadImageUpdate();
                try
                {
                    if (!formMain.CommitChanges())
                    {
                        // failed to save changes
                        return;
                    }
                }
                finally
                {
                    formMain.ResumeLoadImageUpdate();
                }

                // A failed save keeps the dialog open with the user's image.
                if (!SaveImage())
                {
                    return;
                }

                if (autoCloseOnSave)
                {
                    Close();
                }
            }
            catch (Exception exc)
            {
                // Any exception from the commit or the save ends in this message box, and the
                // dialog stays open.
                UIHelpers.MessageBox(
                   this,
                   "Failed to save image. Error is: " + exc.Message, "Save", MessageBoxIcon.Hand);

            }
        }

        private void dlgImageSave_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When the owner is closing, only the settings are saved; the worker is then stopped
            // in Dispose.
            if (e.CloseReason != CloseReason.FormOwnerClosing)
            {
                try
                {
                    ((FormMain)Owner).HookExternalDialogCloseEvent(ProductionExternalDialogs.D03ImportImage);
                    // Failures in the owner notification or the cancel are swallowed, so closing
                    // goes on to save the settings.
                    loadImageWorker.CancelAsync();
                }catch(Exception exc)
                {

                }
               
                // Marks the window hidden for the project on any close except the owner's.
                this.UserSettings.ViewImageWindowIsVisible.Set(false);
            }
            // Runs for every close reason.
            SaveSettings();
        }

        private void SaveSettings()
        {
            this.UserSettings.ViewImageWindowLocation.Set(this.Location);
            this.UserSettings.ViewImageWindowSize.Set(this.Size);
            // Ratio and rectangle are read back by dlgImageSave_Load the next time the form opens.
            this.UserSettings.ViewImageWindowCropRatio.Set(pix.Ratio);
            this.UserSettings.ViewImageWindowCropRectangle.Set(new Rectangle(lblCrop.Location,lblCrop.Size));
            this.UserSettings.ViewImageWindowSaveSize.Set(saveWindowSizeCheckBox.Checked);
            this.UserSettings.ViewImageWindowIsImageAdjustingDetailsVisible.Set(isAdjustingVisible);
        }

        /// <summary>
        /// Updates PickBox
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">An System.EventArgs that contains the event data</param>
        private void chkProportion_CheckedChanged(object sender, EventArgs e)
        {
            // The lock state is pushed to the PickBox and its handles are redrawn.
            pix.LockProportion = lockProportionCheckBox.Checked;
            pix.ShowHandles();
        }

        private void SetDefaultCropSize()
        {
            if (lblCrop != null)
            {
                // Frame height starts at the picture height less one handle box, then drops to a
                // multiple of 6 so that height / 1.2, that is height * 5 / 6, is a whole number:
                // 229 becomes 228, giving a width of 190.
                lblCrop.Height = pictureBox.Height - pix.HandleBoxHeight;
                while (lblCrop.Height % 6 != 0)
                {
                    lblCrop.Height--;
                }
                // Overwrites any saved ratio with 1.2 height per width.
                pix.Ratio = 1.2;
                lblCrop.Width = (int)(lblCrop.Height / pix.Ratio);
                lblCrop.Left = (pictureBox.Width - lblCrop.Width) / 2;
                // Vertical centering allows for half a handle box.
                lblCrop.Top = (pictureBox.Height - (lblCrop.Height + pix.HandleBoxHeight / 2)) / 2;
                pix.RebindControl(lblCrop);
            }
        }
        private void btnDefaultCropSize_Click(object sender, EventArgs e)
        {
            SetDefaultCropSize();
        }

        private void resetButton_Click(object sender, EventArgs e)
        {
            // Resets the filters and the rotate box; this reset of numRotateAngle is not guarded,
            // so it passes through numRotateAngle_ValueChanged.
            pictureBoxAdjustControl1.Reset();
            numRotateAngle.Value = 0;
        }

        private void hideEditingButton_Click(object sender, EventArgs e)
        {
            ToggleAdjustmentControls();
        }

        private void ToggleAdjustmentControls()
        {
            // Hiding: the panels leave basePanel, anchors are frozen so the shrink does not move
            // the remaining controls, and the minimum is lowered before shrinking so the form can
            // get smaller than 420x504.
            if (isAdjustingVisible)
            {
                basePanel.Controls.Remove(hidablePanel);
                basePanel.Controls.Remove(pnlManipulation);
                LockItems();
                MinimumSize = new Size(305, 272);
                // Shrinks by the right panel's width and the bottom panel's height.
                Size = new Size(Size.Width - pnlManipulation.Width, Size.Height - hidablePanel.Height);
                UnlockItems();
            }
            else
            {
                LockItems();
                // Showing: grow first, then raise the minimum, then put the panels back and
                // re-place hidablePanel along the bottom, left of pnlManipulation.
                Size = new Size(Size.Width + pnlManipulation.Width, Size.Height + hidablePanel.Height);
                MinimumSize = new Size(420, 504);
                basePanel.Controls.Add(hidablePanel);
                basePanel.Controls.Add(pnlManipulation);
                hidablePanel.Top = basePanel.Height - hidablePanel.Height;
                hidablePanel.Width = basePanel.Width - pnlManipulation.Width;
                UnlockItems();
            }
            isAdjustingVisible = !isAdjustingVisible;
        }

        /// <summary>
        /// Used on Load when the window size is not to be kept.
        /// </summary>
        private void SetToMinimumSize()
        {
            // These sizes match the minimums set in ToggleAdjustmentControls for each state.
            if (isAdjustingVisible)
            {
                MinimumSize = new Size(420, 504);
                Size = MinimumSize;
            }
            else
            {
                MinimumSize = new Size(305, 272);
                Size = MinimumSize;
            }
        }

        private void UnlockItems()
        {
            // Restores the resizing anchors after LockItems: the picture box stretches, and the
            // bottom-row controls follow the lower edge.
            pictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lblCropRatio.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblImageRatio.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonWebCam.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnCropSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnLoadImage.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnTwain.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            hideEditingButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnFlipVertical.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnFlipVertical.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lblRotateAngle.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            numRotateAngle.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        }
        private void LockItems()
        {
            // Pins controls to the top-left so a size change made in code does not shift or
            // stretch them.
            pictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            buttonWebCam.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            lblCropRatio.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            lblImageRatio.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            btnSave.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            btnCropSave.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            btnLoadImage.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            btnTwain.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            hideEditingButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            btnFlipVertical.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnFlipVertical.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lblRotateAngle.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            numRotateAngle.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        }
        #endregion Methods

        #region Flip Buttons
        /// <summary>
        /// Invokes TwainMethods.OpenWindow
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">An System.EventArgs that contains the event data</param>
        private void btnTwain_Click(object sender, EventArgs e)
        {
            // The TWAIN window returns its image through OnGotImage.
            TwainMethods.OpenWindow(this, OnGotImage, true);
        }

        /// <summary>
        /// Shared callback for TWAIN and webcam; the image is bound directly, and any error is
        /// shown in a box rather than thrown.
        /// </summary>
        private void OnGotImage(Image image)
        {
            try
            {
                this.BindImage(image);
            }
            catch (Exception exp)
            {
                CommonDialogs.ShowErrorBox("Error while saving TWAIN image: {0}", exp.Message);
            }
        }

        private void saveSizeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            pix.LockProportion = lockProportionCheckBox.Checked;
            pix.ShowHandles();
        }

        private void btnFlipVertical_Click(object sender, EventArgs e)
        {
            this.pictureBoxAdjustControl1.FlipVertical();
        }

        private void btnFlipHorizontal_Click(object sender, EventArgs e)
        {
            this.pictureBoxAdjustControl1.FlipHorizontal();

        }

        private void numRotateAngle_ValueChanged(object sender, EventArgs e)
        {
            // Skips the reset to 0 made in BindImage, so binding does not rotate the new image.
            if (duringImageBinding)
            {
                return;
            }


            // The angle range is -360 to 360, set in InitializeComponent.
            this.pictureBoxAdjustControl1.PictureRotate(this.numRotateAngle.Value);
        }
        #endregion Flip Buttons

        private void btnLoadImage_Click(object sender, EventArgs e)
        {
            OpenExternalImage();
        }

        #region Properties
        /// <summary>
        /// When true, a successful Save or Crop &amp; Save closes the dialog.
        /// </summary>
        public bool AutoCloseOnSave
        {
            get { return autoCloseOnSave; }
            set { autoCloseOnSave = value; }
        }

        #endregion Properties

        private void FormSaveImage_LocationChanged(object sender, EventArgs e)
        {
            // Location and size are written to the settings on every move or resize, not only on
            // close.
            UserSettings.ViewImageWindowLocation.Set(Location);
        }

        private void FormSaveImage_SizeChanged(object sender, EventArgs e)
        {
            UserSettings.ViewImageWindowSize.Set(Size);
        }

        /// <summary>
        /// Read through formMain each time, so the settings follow whichever project is current.
        /// </summary>
        private ProjectSettings UserSettings => formMain.CurrentProjectSettings;

        private void buttonWebCam_Click(object sender, EventArgs e)
        {
            // Webcam images arrive through the same OnGotImage callback as TWAIN.
            WebCamGui.WebCamGuiMethods.OpenWebCamWindow(OnGotImage);
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnCropSave;
        private System.Windows.Forms.Button btnLoadImage;
        private System.Windows.Forms.OpenFileDialog openImageDialog;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.CheckBox lockProportionCheckBox;
        private System.Windows.Forms.Button btnDefaultCropSize;
        private System.Windows.Forms.Panel basePanel;
        private Common.DataSourceProperties _dataSourceProperties1;
        private Common.PictureBoxAdjustControl pictureBoxAdjustControl1;
        private System.Windows.Forms.Button resetButton;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.Button hideEditingButton;
        private System.Windows.Forms.Panel hidablePanel;
        private System.Windows.Forms.Button btnTwain;
        private System.Windows.Forms.CheckBox saveWindowSizeCheckBox;
        private System.Windows.Forms.Label lblCropRatio;
        private System.Windows.Forms.Label lblImageRatio;
        private System.Windows.Forms.Panel pnlManipulation;
        private System.Windows.Forms.Button btnFlipVertical;
        private System.Windows.Forms.Label lblRotateAngle;
        private System.Windows.Forms.Button btnFlipHorizontal;
        private System.Windows.Forms.NumericUpDown numRotateAngle;
        private System.Windows.Forms.Button buttonWebCam;

        /// <summary>
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            this.btnClose = new System.Windows.Forms.Button();
            this.btnCropSave = new System.Windows.Forms.Button();
            this.btnLoadImage = new System.Windows.Forms.Button();
            this.openImageDialog = new System.Windows.Forms.OpenFileDialog();
            this.btnSave = new System.Windows.Forms.Button();
            this.lockProportionCheckBox = new System.Windows.Forms.CheckBox();
            this.btnDefaultCropSize = new System.Windows.Forms.Button();
            this.basePanel = new System.Windows.Forms.Panel();
            this.buttonWebCam = new System.Windows.Forms.Button();
            this.pnlManipulation = new System.Windows.Forms.Panel();
            this.numRotateAngle = new System.Windows.Forms.NumericUpDown();
            this.lblRotateAngle = new System.Windows.Forms.Label();
            this.btnFlipHorizontal = new System.Windows.Forms.Button();
            this.btnFlipVertical = new System.Windows.Forms.Button();
            this.lblImageRatio = new System.Windows.Forms.Label();
            this.lblCropRatio = new System.Windows.Forms.Label();
            this.btnTwain = new System.Windows.Forms.Button();
            this.hidablePanel = new System.Windows.Forms.Panel();
            this.saveWindowSizeCheckBox = new System.Windows.Forms.CheckBox();
            this.pictureBoxAdjustControl1 = new Common.PictureBoxAdjustControl();
            this.resetButton = new System.Windows.Forms.Button();
            this.hideEditingButton = new System.Windows.Forms.Button();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this._dataSourceProperties1 = new Common.DataSourceProperties();
            this.basePanel.SuspendLayout();
            this.pnlManipulation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numRotateAngle)).BeginInit();
            this.hidablePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dataSourceProperties1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnClose.Location = new System.Drawing.Point(507, 513);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 48;
            this.btnClose.Text = "Close";
            // 
            // btnCropSave
            // 
            this.btnCropSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCropSave.Enabled = false;
            this.btnCropSave.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.btnCropSave.Location = new System.Drawing.Point(60, 257);
            this.btnCropSave.Name = "btnCropSave";
            this.btnCropSave.Size = new System.Drawing.Size(65, 20);
            this.btnCropSave.TabIndex = 65;
            this.btnCropSave.Text = "Crop && Save";
            this.btnCropSave.Click += new System.EventHandler(this.btnCropSave_Click);
            // 
            // btnLoadImage
            // 
            this.btnLoadImage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnLoadImage.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.btnLoadImage.Location = new System.Drawing.Point(131, 257);
            this.btnLoadImage.Name = "btnLoadImage";
            this.btnLoadImage.Size = new System.Drawing.Size(65, 20);
            this.btnLoadImage.TabIndex = 66;
            this.btnLoadImage.Text = "Load Image";
            this.btnLoadImage.Click += new System.EventHandler(this.btnLoadImage_Click);
            // 
            // openImageDialog
            // 
            this.openImageDialog.RestoreDirectory = true;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSave.Enabled = false;
            this.btnSave.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.btnSave.Location = new System.Drawing.Point(4, 257);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(50, 20);
            this.btnSave.TabIndex = 68;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // lockProportionCheckBox
            // 
            this.lockProportionCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lockProportionCheckBox.AutoSize = true;
            this.lockProportionCheckBox.Checked = true;
            this.lockProportionCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.lockProportionCheckBox.Enabled = false;
            this.lockProportionCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.lockProportionCheckBox.Location = new System.Drawing.Point(247, 196);
            this.lockProportionCheckBox.Name = "lockProportionCheckBox";
            this.lockProportionCheckBox.Padding = new System.Windows.Forms.Padding(0, 0, 14, 0);
            this.lockProportionCheckBox.Size = new System.Drawing.Size(102, 16);
            this.lockProportionCheckBox.TabIndex = 69;
            this.lockProportionCheckBox.Text = "Lock Proportion";
            this.lockProportionCheckBox.CheckedChanged += new System.EventHandler(this.chkProportion_CheckedChanged);
            // 
            // btnDefaultCropSize
            // 
            this.btnDefaultCropSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDefaultCropSize.Enabled = false;
            this.btnDefaultCropSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.btnDefaultCropSize.Location = new System.Drawing.Point(3, 193);
            this.btnDefaultCropSize.Name = "btnDefaultCropSize";
            this.btnDefaultCropSize.Size = new System.Drawing.Size(95, 20);
            this.btnDefaultCropSize.TabIndex = 70;
            this.btnDefaultCropSize.Text = "Set default croping size";
            this.btnDefaultCropSize.Click += new System.EventHandler(this.btnDefaultCropSize_Click);
            // 
            // basePanel
            // 
            this.basePanel.Controls.Add(this.buttonWebCam);
            this.basePanel.Controls.Add(this.pnlManipulation);
            this.basePanel.Controls.Add(this.lblImageRatio);
            this.basePanel.Controls.Add(this.lblCropRatio);
            this.basePanel.Controls.Add(this.btnTwain);
            this.basePanel.Controls.Add(this.hidablePanel);
            this.basePanel.Controls.Add(this.hideEditingButton);
            this.basePanel.Controls.Add(this.pictureBox);
            this.basePanel.Controls.Add(this.btnCropSave);
            this.basePanel.Controls.Add(this.btnLoadImage);
            this.basePanel.Controls.Add(this.btnSave);
            this.basePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.basePanel.Location = new System.Drawing.Point(0, 0);
            this.basePanel.Name = "basePanel";
            this.basePanel.Size = new System.Drawing.Size(464, 509);
            this.basePanel.TabIndex = 71;
            // 
            // buttonWebCam
            // 
            this.buttonWebCam.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonWebCam.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.buttonWebCam.Location = new System.Drawing.Point(202, 257);
            this.buttonWebCam.Name = "buttonWebCam";
            this.buttonWebCam.Size = new System.Drawing.Size(40, 20);
            this.buttonWebCam.TabIndex = 78;
            this.buttonWebCam.Text = "WebCam";
            this.buttonWebCam.UseVisualStyleBackColor = true;
            this.buttonWebCam.Click += new System.EventHandler(this.buttonWebCam_Click);
            // 
            // pnlManipulation
            // 
            this.pnlManipulation.Controls.Add(this.numRotateAngle);
            this.pnlManipulation.Controls.Add(this.lblRotateAngle);
            this.pnlManipulation.Controls.Add(this.btnFlipHorizontal);
            this.pnlManipulation.Controls.Add(this.btnFlipVertical);
            this.pnlManipulation.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlManipulation.Location = new System.Drawing.Point(352, 0);
            this.pnlManipulation.Name = "pnlManipulation";
            this.pnlManipulation.Size = new System.Drawing.Size(112, 509);
            this.pnlManipulation.TabIndex = 72;
            // 
            // numRotateAngle
            // 
            this.numRotateAngle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numRotateAngle.Enabled = false;
            this.numRotateAngle.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.numRotateAngle.Location = new System.Drawing.Point(14, 90);
            this.numRotateAngle.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.numRotateAngle.Minimum = new decimal(new int[] {
            360,
            0,
            0,
            -2147483648});
            this.numRotateAngle.Name = "numRotateAngle";
            this.numRotateAngle.Size = new System.Drawing.Size(92, 18);
            this.numRotateAngle.TabIndex = 81;
            this.numRotateAngle.ValueChanged += new System.EventHandler(this.numRotateAngle_ValueChanged);
            // 
            // lblRotateAngle
            // 
            this.lblRotateAngle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblRotateAngle.AutoSize = true;
            this.lblRotateAngle.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.lblRotateAngle.Location = new System.Drawing.Point(12, 75);
            this.lblRotateAngle.Name = "lblRotateAngle";
            this.lblRotateAngle.Size = new System.Drawing.Size(99, 12);
            this.lblRotateAngle.TabIndex = 80;
            this.lblRotateAngle.Text = "Rotate Angle, Degrees";
            // 
            // btnFlipHorizontal
            // 
            this.btnFlipHorizontal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFlipHorizontal.Enabled = false;
            this.btnFlipHorizontal.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.btnFlipHorizontal.Location = new System.Drawing.Point(12, 38);
            this.btnFlipHorizontal.Name = "btnFlipHorizontal";
            this.btnFlipHorizontal.Size = new System.Drawing.Size(94, 20);
            this.btnFlipHorizontal.TabIndex = 70;
            this.btnFlipHorizontal.Text = "Flip Horizontal";
            this.btnFlipHorizontal.Click += new System.EventHandler(this.btnFlipHorizontal_Click);
            // 
            // btnFlipVertical
            // 
            this.btnFlipVertical.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFlipVertical.Enabled = false;
            this.btnFlipVertical.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.btnFlipVertical.Location = new System.Drawing.Point(12, 12);
            this.btnFlipVertical.Name = "btnFlipVertical";
            this.btnFlipVertical.Size = new System.Drawing.Size(94, 20);
            this.btnFlipVertical.TabIndex = 69;
            this.btnFlipVertical.Text = "Flip Vertical";
            this.btnFlipVertical.Click += new System.EventHandler(this.btnFlipVertical_Click);
            // 
            // lblImageRatio
            // 
            this.lblImageRatio.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblImageRatio.AutoSize = true;
            this.lblImageRatio.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.lblImageRatio.Location = new System.Drawing.Point(143, 242);
            this.lblImageRatio.Name = "lblImageRatio";
            this.lblImageRatio.Size = new System.Drawing.Size(105, 12);
            this.lblImageRatio.TabIndex = 80;
            this.lblImageRatio.Text = "Image Ratio: w=1  h=1.2";
            // 
            // lblCropRatio
            // 
            this.lblCropRatio.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblCropRatio.AutoSize = true;
            this.lblCropRatio.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.lblCropRatio.Location = new System.Drawing.Point(12, 242);
            this.lblCropRatio.Name = "lblCropRatio";
            this.lblCropRatio.Size = new System.Drawing.Size(99, 12);
            this.lblCropRatio.TabIndex = 79;
            this.lblCropRatio.Text = "Crop Ratio: w=1  h=1.2";
            // 
            // btnTwain
            // 
            this.btnTwain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTwain.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.btnTwain.Location = new System.Drawing.Point(248, 257);
            this.btnTwain.Name = "btnTwain";
            this.btnTwain.Size = new System.Drawing.Size(40, 20);
            this.btnTwain.TabIndex = 77;
            this.btnTwain.Text = "Twain";
            this.btnTwain.UseVisualStyleBackColor = true;
            this.btnTwain.Click += new System.EventHandler(this.btnTwain_Click);
            // 
            // hidablePanel
            // 
            this.hidablePanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.hidablePanel.Controls.Add(this.saveWindowSizeCheckBox);
            this.hidablePanel.Controls.Add(this.pictureBoxAdjustControl1);
            this.hidablePanel.Controls.Add(this.btnDefaultCropSize);
            this.hidablePanel.Controls.Add(this.resetButton);
            this.hidablePanel.Controls.Add(this.lockProportionCheckBox);
            this.hidablePanel.Location = new System.Drawing.Point(0, 277);
            this.hidablePanel.Name = "hidablePanel";
            this.hidablePanel.Size = new System.Drawing.Size(352, 232);
            this.hidablePanel.TabIndex = 76;
            // 
            // saveWindowSizeCheckBox
            // 
            this.saveWindowSizeCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.saveWindowSizeCheckBox.AutoSize = true;
            this.saveWindowSizeCheckBox.Enabled = false;
            this.saveWindowSizeCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.saveWindowSizeCheckBox.Location = new System.Drawing.Point(247, 213);
            this.saveWindowSizeCheckBox.Name = "saveWindowSizeCheckBox";
            this.saveWindowSizeCheckBox.Size = new System.Drawing.Size(102, 16);
            this.saveWindowSizeCheckBox.TabIndex = 72;
            this.saveWindowSizeCheckBox.Text = "Save Window Size";
            this.saveWindowSizeCheckBox.CheckedChanged += new System.EventHandler(this.saveSizeCheckBox_CheckedChanged);
            // 
            // pictureBoxAdjustControl1
            // 
            this.pictureBoxAdjustControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBoxAdjustControl1.Enabled = false;
            this.pictureBoxAdjustControl1.Location = new System.Drawing.Point(4, 6);
            this.pictureBoxAdjustControl1.Name = "pictureBoxAdjustControl1";
            this.pictureBoxAdjustControl1.Size = new System.Drawing.Size(348, 183);
            this.pictureBoxAdjustControl1.TabIndex = 72;
            // 
            // resetButton
            // 
            this.resetButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.resetButton.Enabled = false;
            this.resetButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.resetButton.Location = new System.Drawing.Point(101, 193);
            this.resetButton.Name = "resetButton";
            this.resetButton.Size = new System.Drawing.Size(77, 20);
            this.resetButton.TabIndex = 73;
            this.resetButton.Text = "Reset Image";
            this.resetButton.UseVisualStyleBackColor = true;
            this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
            // 
            // hideEditingButton
            // 
            this.hideEditingButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.hideEditingButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.hideEditingButton.Location = new System.Drawing.Point(294, 257);
            this.hideEditingButton.Name = "hideEditingButton";
            this.hideEditingButton.Size = new System.Drawing.Size(40, 20);
            this.hideEditingButton.TabIndex = 75;
            this.hideEditingButton.Text = "Adj.";
            this.hideEditingButton.UseVisualStyleBackColor = true;
            this.hideEditingButton.Click += new System.EventHandler(this.hideEditingButton_Click);
            // 
            // pictureBox
            // 
            this.pictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox.BackColor = System.Drawing.Color.White;
            this.pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox.Location = new System.Drawing.Point(4, 3);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(348, 236);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 74;
            this.pictureBox.TabStop = false;
            // 
            // _dataSourceProperties1
            // 
            this._dataSourceProperties1.DataSetName = "DataSourseProperties";
            this._dataSourceProperties1.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // FormSaveImage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(464, 509);
            this.Controls.Add(this.basePanel);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(420, 504);
            this.Name = "FormSaveImage";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Save Image";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.dlgImageSave_FormClosing);
            this.Load += new System.EventHandler(this.dlgImageSave_Load);
            this.basePanel.ResumeLayout(false);
            this.basePanel.PerformLayout();
            this.pnlManipulation.ResumeLayout(false);
            this.pnlManipulation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numRotateAngle)).EndInit();
            this.hidablePanel.ResumeLayout(false);
            this.hidablePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dataSourceProperties1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
