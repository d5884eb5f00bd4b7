/*
 * Shows, checks and saves the card image for the selected grid row, and opens multi-design
 * projects. The image column is found by taking image controls on the work, back and form panels,
 * reading their filter ids, and looking those ids up in TBL_ImageProperties. A column of type
 * FilePath holds a path, which is resolved against DS_INIT_PATH unless the full path was saved. A
 * column of any other type holds encoded image bytes. The preview window, the pre-print check and
 * the save path all read the cell in these two ways. Opening a multi-design file reads the
 * settings of each mapped project, links per-project user settings, and then loads the primary
 * project as the working project.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using DesignerControls;
using System.Xml;
using System.Drawing.Imaging;
using System.Drawing;
using System.Xml.Serialization;
using Common;
using Common.Project;
using Common.Licensing;
using BL;
using UI.Common;
using System.Data.OleDb;
using ProductionPrintLog;
using CardPrinter;
using static Common.Enums;
using log4net;
using RunTimeControls;
using System.Diagnostics;
using BLM;



namespace CardProduction
{
    public sealed partial class FormMain : Form , Plugins.Common.IProductionProject, Plugins.Common.IPluginHost, Plugins.Common.IPrintReport, UI.Common.ICardProductionApp
    {
        /// <summary>
        /// Opens the preview tool window or reuses it, then fills it from the current row. Any
        /// failure is logged and shown to the user in an error box.
        /// </summary>
        private void ShowImageWindowForCurrentRow()
        {
            try
            {

                // The window has to exist first, because UpdateImagePreviewWindow returns at once
                // when GetWindow finds no open window.
                EnsureFormSaveImageIsOpened();

                UpdateImagePreviewWindow(dataGridView.CurrentRow);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }

        }

        /// <summary>
        /// Loads the image of one grid row into the preview window. It reads the column of the
        /// lowest-id bound image filter. A path cell is loaded as a file, and a binary cell is
        /// decoded to a Bitmap. In every other case LoadExternalImage is called with an empty path.
        /// Failures are only logged here, with no dialog, unlike ShowImageWindowForCurrentRow.
        /// </summary>
        private void UpdateImagePreviewWindow(DataGridViewRow row)
        {
            // This is a counter, and any positive value skips the update entirely. The preview
            // then keeps whatever it showed before.
            if (suspendLoadImageUpdate > 0)
                return;
            try
            {
                FormSaveImage imagePreview = this.toolWindowsManager.GetWindow<FormSaveImage>();
                if (imagePreview == null) return;

                if (CurrentDataSourceProperties == null)
                {
                    imagePreview.LoadExternalImage(string.Empty);
                    return;
                }

                // Only one column is previewed, even when several image controls are bound: the
                // one whose filter id is the lowest. A null row or an empty TBL_ImageProperties
                // table clears the preview.
                if (row != null && this.CurrentDataSourceProperties.TBL_ImageProperties.Count > 0)
                {
                    var filter = GetFirstImageDataSourceFilter();
                    if (filter != null)
                    {
                        bool hasImagePathDefined = false;
                        // FilePath is the only type treated as a path. Every other column type is
                        // read as a byte array.
                        ImageColumnType typeColumn = (ImageColumnType)filter.DS_COLUMN_TYPE;
                        string columnName = filter.DS_COLUMN_NAME;
                        if (typeColumn == ImageColumnType.FilePath)
                        {
                            // The cell counts as set only when it is not null, not DBNull, and not
                            // an empty string. Whitespace is not trimmed here.
                            if (row.Cells[columnName].Value != null && row.Cells[columnName].Value != DBNull.Value && row.Cells[columnName].Value.ToString() != string.Empty)
                                hasImagePathDefined = true;

                            if (hasImagePathDefined)
                            {
                                string imagePath = row.Cells[columnName].Value.ToString();
                                // For example, DS_INIT_PATH "C:\Images" and a cell value "a.jpg"
                                // give "C:\Images\a.jpg". If the cell value is already rooted,
                                // Path.Combine returns it unchanged.
                                if (!filter.ED_SAVE_FULL_PATH) imagePath = Path.Combine(filter.DS_INIT_PATH, imagePath);
                                if (File.Exists(imagePath)) imagePreview.LoadExternalImage(imagePath);
                                else
                                {
                                    imagePreview.LoadExternalImage(string.Empty);
                                    // The grid row gets an error text naming the missing path, so
                                    // the problem stays visible in the grid after the preview is
                                    // cleared.
                                    ToDataRow(row).RowError = string.Format("Could not find file {0}", imagePath);
                                }   
                            }
                            else
                            {
                                imagePreview.LoadExternalImage(string.Empty);
                            }
                        }
                        else
                        {
                            if (row.Cells[columnName].Value != null && row.Cells[columnName].Value != DBNull.Value)
                                hasImagePathDefined = true;

                            Bitmap finalBitMap = null;
                            if (hasImagePathDefined)
                            {
                                // If the cell holds something other than a byte[], the cast
                                // throws. The outer catch then only logs it, and the preview keeps
                                // its previous content.
                                byte[] imageBytes = (byte[])row.Cells[columnName].Value;
                                try
                                {
                                    // The stream stays open for as long as the bitmap lives, as
                                    // GDI+ requires.
                                    finalBitMap = (Bitmap)Image.FromStream(new MemoryStream(imageBytes));
                                }
                                catch
                                {
                                    // Undecodable bytes are logged with their length. The row is
                                    // then treated as having no image, which clears the preview.
                                    logger.Warn("Failed to load image for current row. Bytes length is: " + imageBytes.Length);
                                    hasImagePathDefined = false;
                                }
                            }

                            if (hasImagePathDefined)
                            {
                                imagePreview.LoadExternalImage(finalBitMap);
                            }
                            else
                            {
                                imagePreview.LoadExternalImage(string.Empty);
                            }
                        }
                    }
                }
                else
                {
                    imagePreview.LoadExternalImage(string.Empty);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Decides whether a row may be printed with respect to its image. True means print; false
        /// means skip the row, with message set for the caller. With no data source it returns
        /// false and leaves message unchanged. With no image properties it returns true. A missing
        /// file, unreadable bytes or an empty cell is settled by
        /// projConnSettings.PrintImageOptions: AutoContinue prints, Skip refuses, and Dialog asks,
        /// where OK prints and Cancel refuses. With no bound image control, filter is null and the
        /// empty-cell rule applies.
        /// </summary>
        private bool CheckImageBeforePrinting(DataGridViewRow row, ref string message)
        {
            if (CurrentDataSourceProperties == null)
                return false;

            if (CurrentDataSourceProperties.TBL_ImageProperties.Count == 0)
                return true;

            bool hasImageDefined = false;
            var filter = GetFirstImageDataSourceFilter();
            if (filter != null)
            {
                if (filter.DS_COLUMN_TYPE == (int)ImageColumnType.FilePath)
                {
                    // This uses the same emptiness test as the preview: the value must be
                    // non-null, non-DBNull and a non-empty string.
                    if (row.Cells[filter.DS_COLUMN_NAME].Value != null && row.Cells[filter.DS_COLUMN_NAME].Value != DBNull.Value && row.Cells[filter.DS_COLUMN_NAME].Value.ToString() != string.Empty)
                        hasImageDefined = true;

                    if (hasImageDefined)
                    {
                        string imagePath = row.Cells[filter.DS_COLUMN_NAME].Value.ToString();
                        if (!filter.ED_SAVE_FULL_PATH) imagePath = Path.Combine(filter.DS_INIT_PATH, imagePath);
                        // For path columns only the file's existence is checked. The file is not
                        // opened or decoded before printing.
                        if (!System.IO.File.Exists(imagePath))
                        {
                            switch (projConnSettings.PrintImageOptions)
                            {
                                case PrintImageOptions.AutoContinue:
                                    return true;
                                case PrintImageOptions.Dialog:
                                    logger.Error(string.Format("Image {0} does not exists.\r\n", imagePath));
                                    if (UIHelpers.QuestionBox(this, string.Format(
                                        "Image {0} does not exists.\r\nPress OK to print blank image or Cancel to cancel the current row printing.", imagePath),
                                            "print") == System.Windows.Forms.DialogResult.Cancel)
                                    {
                                        message = string.Format("Image {0} not not found", imagePath);
                                        return false;
                                    }
                                    // OK in the dialog leaves the switch and reaches the return
                                    // true below, so the row prints with a blank image.
                                    break;
                                case PrintImageOptions.Skip:
                                    message = string.Format("Image {0} not not found", imagePath);
                                    return false;
                            }
                        }
                        // This return is also reached for any PrintImageOptions value that is not
                        // handled in the switch.
                        return true;
                    }
                }
                else
                {
                    if (row.Cells[filter.DS_COLUMN_NAME].Value != null && row.Cells[filter.DS_COLUMN_NAME].Value != DBNull.Value)
                        hasImageDefined = true;

                    if (hasImageDefined)
                    {
                        try
                        {
                            // A cell that is not a byte[] throws here and lands in the catch. It
                            // is then handled exactly like bytes that fail to decode.
                            byte[] bytesOut = (byte[])row.Cells[filter.DS_COLUMN_NAME].Value;
                            using (MemoryStream ms = new MemoryStream(bytesOut))
                            {
                                // The image is decoded only to prove the bytes are a readable
                                // image. The decoded result is not used and is released at once.
                                Image.FromStream(ms).Dispose();
                            }
                            return true;
                        }
                        catch (Exception ex)
                        {
                            switch (projConnSettings.PrintImageOptions)
                            {
                                case PrintImageOptions.AutoContinue:
                                    return true;
                                case PrintImageOptions.Dialog:
                                    logger.Error(string.Format("Couldn't load image.\r\n{0}", ex.ToString()));
                                    if (UIHelpers.QuestionBox(this, "Couldn't load image.\r\nPress OK to print blank image or Cancel to cancel the current row printing.", "print") == System.Windows.Forms.DialogResult.Cancel)
                                    {
                                        message = "Couldn't load image.";
                                        return false;
                                    }
                                    break;
                                case PrintImageOptions.Skip:
                                    message = "Couldn't load image.";
                                    return false;
                            }
                            // Reached after OK in the dialog, or for an unlisted option value, so
                            // the row prints.
                            return true;
                        }
                    }
                }
            }

            // Reached when the image cell is empty, or when no image control is bound so filter
            // was null.
            if (!hasImageDefined)
            {
                switch (projConnSettings.PrintImageOptions)
                {
                    case PrintImageOptions.AutoContinue:
                        return true;
                    case PrintImageOptions.Dialog:
                        logger.Error(string.Format("Image column does not contain value.\r\n"));
                        if (UIHelpers.QuestionBox(this, "Image column does not contain value.\r\nPress OK to print blank image or Cancel to cancel the current row printing.",
                            "print") == System.Windows.Forms.DialogResult.Cancel)
                        {
                            message = "Image column does not contain value.";
                            return false;
                        }
                        break;
                    case PrintImageOptions.Skip:
                        message = "Image column does not contain value.";
                        return false;
                }
                return true;
            }

            return true;
        }

        /// <summary>
        /// Returns the open preview window, creating it through the factory when toolWindowsManager
        /// needs a new one. The factory binds the new form to this main form and subscribes to
        /// VisibleChanged, so the window's visibility is tracked in project settings.
        /// </summary>
        private FormSaveImage EnsureFormSaveImageIsOpened()
        {

            return this.toolWindowsManager.OpenWindow(new FormFactory<FormSaveImage>(() =>
                                                        {
                                                            var form = new FormSaveImage(this);
                                                            form.VisibleChanged += formSaveImage_VisibleChanged;
                                                            return form;
                                                        }));
        }

        /// <summary>
        /// Stores the preview window's current visibility in CurrentProjectSettings every time it
        /// is shown or hidden. Senders of any other type are ignored.
        /// </summary>
        void formSaveImage_VisibleChanged(object sender, EventArgs e)
        {
            var form = sender as FormSaveImage;
            if (form == null) return;

            CurrentProjectSettings.ViewImageWindowIsVisible.Set(form.Visible);
        }

        /// <summary>
        /// Handles the toolbar button by running the same load path as the public LoadImage.
        /// </summary>
        private void toolStripButtonLoadImage_Click(object sender, EventArgs e)
        {
            LoadImage();
        }

        /// <summary>
        /// Starts interactive image loading through the preview window. Errors are logged and shown
        /// in an error box.
        /// </summary>
        public void LoadImage()
        {
            try
            {
                // Nothing happens when the grid is read-only or no row is selected. No message is
                // shown in that case.
                if (dataGridView.ReadOnly == false && dataGridView.CurrentRow != null)
                {
                    FormSaveImage imagePreview = EnsureFormSaveImageIsOpened();
                    imagePreview.LoadImage();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                UIHelpers.ErrorBox(this, ex);
            }
        }

     
        /// <summary>
        /// Writes encoded bytes into the filter's column of the given row, repaints the grid, then
        /// commits through UpdateDataSource. The cell is updated first so that the repaint and the
        /// commit both see the new value.
        /// </summary>
        public void SaveImageToDataSourceBinary(DataGridViewRow row, byte[] b, Common.DataSourceProperties.TBL_ImagePropertiesRow filter)
        {
            UpdateUnderlyingDataSource(row, filter.DS_COLUMN_NAME, b);
            dataGridView.Invalidate(dataGridView.ClientRectangle);
            UpdateDataSource();
        }

        /// <summary>
        /// Returns the automatic image name for the current row in the column the user chooses. It
        /// throws when no image control is bound, when TBL_ImageProperties is empty, or when name
        /// creation fails. It returns null if the user cancels the column choice.
        /// </summary>
        public string GetImageNameToSave()
        {
            DataGridViewRow row = dataGridView.CurrentRow;

            //
            // For multiple data source filters, let user select the name of the column to bind to
            //
            Common.DataSourceProperties.TBL_ImagePropertiesRow[] dataSourceFilters = GetBoundImageFields();
            Common.DataSourceProperties.TBL_ImagePropertiesRow selectedFilter = null;

            // Bound fields are checked first, so an empty properties table also leads to this
            // first exception, since GetBoundImageFields finds no rows to return.
            if (dataSourceFilters.Length == 0)
            {
                throw new Exception("No image control was found that can be updated");
            }

            if (CurrentDataSourceProperties.TBL_ImageProperties.Count == 0)
            {
                throw new Exception("TBL_ImageProperties is empty");
            }

            // The dialog appears only when two or more distinct columns are bound. With exactly
            // one column, that column is used without asking.
            if (dataSourceFilters.Length > 1)
            {
                string[] columnNames = dataSourceFilters.Wrap().Select(i => i.DS_COLUMN_NAME).ToArray();

                // The dialog lists the column names, preselects the first one, and returns the
                // matching TBL_ImagePropertiesRow as SelectedValue.
                using (var formSelect = new FormSelectString("Save Image", "Select the field that will be used to store the image", "Image", columnNames, dataSourceFilters, columnNames[0], true))
                {
                    if (formSelect.ShowDialog(this) == DialogResult.OK)
                    {
                        selectedFilter = (Common.DataSourceProperties.TBL_ImagePropertiesRow)formSelect.SelectedValue;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                selectedFilter = dataSourceFilters[0];
            }

           

            bool hasImagePath = false;
            if (row.Cells[selectedFilter.DS_COLUMN_NAME].Value != null && row.Cells[selectedFilter.DS_COLUMN_NAME].Value != DBNull.Value)
            {
                hasImagePath = true;
            }

            ImageColumnType typeColumn = (ImageColumnType)selectedFilter.DS_COLUMN_TYPE;

            if (hasImagePath)
            {
                string imagePath = row.Cells[selectedFilter.DS_COLUMN_NAME].Value.ToString().Trim();
                if (imagePath == string.Empty) hasImagePath = false;
            }

            string imageName = null;
            string errMessage = null;
            // On failure CreateAutoImageName fills errMessage, and that text becomes the exception
            // message.
            bool ok = ImageNameCombiner.CreateAutoImageName(ref imageName, row, CurrentDataSourceProperties, selectedFilter, ref errMessage);
            if (!ok)
            {
                throw new Exception(errMessage);
            }

            return imageName;
        }

        /// <summary>
        /// Stores an image for the current row in the chosen image column, as a file whose path
        /// goes into the cell or as encoded bytes in the cell. It returns false on cancel or
        /// failure. When the column-choice dialog is dismissed, selectedFilter stays null, the save
        /// block is skipped, and the method returns true. Failures are logged, set as the row's
        /// error text and shown in an error box.
        /// </summary>
        public bool SaveImageToDataSourceForCurrentRow(System.Drawing.Image image)
        {
            DataGridViewRow row = dataGridView.CurrentRow;
            try
            {
                //
                // For multiple data source filters, let user select the name of the column to bind to
                //
                var dataSourceFilters = GetBoundImageFields();
                Common.DataSourceProperties.TBL_ImagePropertiesRow selectedFilter = null;

                if (dataSourceFilters.Length == 0)
                {
                    // With no bound image column the user is told and nothing is written.
                    UIHelpers.MessageBox(this, "No image control was found that can be updated", "Save Image", MessageBoxIcon.Hand);
                    return false;
                }

                if (dataSourceFilters.Length > 1)
                {
                    string[] columnNames = dataSourceFilters.Wrap().Select(i => i.DS_COLUMN_NAME).ToArray();

                    using (var formSelect = new FormSelectString("Save Image", "Select the field that will be used to store the image", "Image", columnNames, dataSourceFilters, columnNames[0], true))
                    {
                        if (formSelect.ShowDialog(this) == DialogResult.OK)
                        {
                            selectedFilter = (Common.DataSourceProperties.TBL_ImagePropertiesRow)formSelect.SelectedValue;
                        }
                    }
                }
                else
                {
                    selectedFilter = dataSourceFilters[0];
                }


                if (this.CurrentDataSourceProperties.TBL_ImageProperties.Count > 0 && row != null && selectedFilter != null)
                {
                    //
                    // Check if current record has image or not
                    // 
                    bool hasImagePath = false;
                    // Any non-null, non-DBNull value counts as an existing image. For path
                    // columns, a blank or whitespace-only path is reset to false just below.
                    if (row.Cells[selectedFilter.DS_COLUMN_NAME].Value != null && row.Cells[selectedFilter.DS_COLUMN_NAME].Value != DBNull.Value)
                    {
                        hasImagePath = true;
                    }

                    ImageColumnType typeColumn = (ImageColumnType)selectedFilter.DS_COLUMN_TYPE;
                    if (typeColumn == ImageColumnType.FilePath)
                    {
                        if (hasImagePath)
                        {
                            string imagePath = row.Cells[selectedFilter.DS_COLUMN_NAME].Value.ToString().Trim();
                            if (imagePath == string.Empty) hasImagePath = false;
                        }

                        string imageName = null;
                        string errMessage = null;
                        // The automatic name is always computed. It becomes the new file name when
                        // the cell is empty, and is compared with the stored name when the cell is
                        // set.
                        bool ok = ImageNameCombiner.CreateAutoImageName(ref imageName, row, CurrentDataSourceProperties, selectedFilter, ref errMessage);
                        if (!ok)
                        {
                            throw new Exception(errMessage);
                        }
                        logger.Debug("Computed image name is: " + imageName);
                        string storedImagePath;

                        // When the cell already has a path, that path is the base, so its
                        // directory is kept. Otherwise the computed name alone becomes the stored
                        // path.
                        if (hasImagePath)
                        {
                            storedImagePath = row.Cells[selectedFilter.DS_COLUMN_NAME].Value.ToString();
                        }
                        else
                        {
                            storedImagePath = imageName;
                        }

                        // For example, a stored "photos\123.jpg" gives oldFileName "123.jpg" and
                        // imageDir "photos". With a bare computed name, imageDir is empty.
                        string oldFileName = Path.GetFileName(storedImagePath);
                        string imageDir = Path.GetDirectoryName(storedImagePath);

                        logger.Debug("DB file name is: " + storedImagePath);

                        //
                        // If we got a database file, ask if user wants to overwrite it
                        // 
                        if (hasImagePath)
                        {
                            // The names are compared without regard to case, so "123.JPG" against
                            // "123.jpg" raises no prompt. Yes keeps the computed name, No keeps
                            // the stored name, and Cancel returns before any file is touched.
                            if (String.Compare(imageName, oldFileName, true) != 0)
                            {
                                DialogResult r = UIHelpers.QuestionBox(this,
                                        string.Format("You selected an image with a name that is different than the current name. Please select:\n\n    'Yes' to overwrite current name with '{0}'\n    'No' to keep the current name which is '{1}'",
                                        imageName,
                                        oldFileName),
                                        "Name conflict",
                                        MessageBoxButtons.YesNoCancel);
                                if (r == DialogResult.Yes)
                                {
                                    logger.Debug("User selected to overwrite DB name with the computed name");
                                }
                                else if (r == DialogResult.No)
                                {
                                    imageName = oldFileName;
                                    logger.Debug("User selected to use DB name and not the computed one");
                                }
                                else
                                {
                                    logger.Debug("User cancelled the save operation");
                                    return false;
                                }
                            }

                            // The chosen name is put back into the original directory. For
                            // example, imageDir "photos" and imageName "456.jpg" give
                            // "photos\456.jpg".
                            storedImagePath = Path.Combine(imageDir, imageName);
                        }

                        string fullPath;

                        // A rooted stored path is used as it is. A relative one is resolved
                        // against the column's DS_INIT_PATH.
                        if (Path.IsPathRooted(storedImagePath))
                        {
                            fullPath = storedImagePath;
                        }
                        else
                        {
                            fullPath = Path.Combine(selectedFilter.DS_INIT_PATH, storedImagePath);
                        }

                        logger.Debug("New image db file path is: " + fullPath);

                        string dirPath = Path.GetDirectoryName(fullPath);
                        // Directory.CreateDirectory also creates any missing parent folders of the
                        // target path.
                        if (!Directory.Exists(dirPath))
                        {
                            Directory.CreateDirectory(dirPath);
                        }

                        // An existing file is replaced only after the user confirms. It is deleted
                        // before Image.Save writes the new file.
                        if (System.IO.File.Exists(fullPath))
                        {
                            if (UIHelpers.QuestionBox(this, "Image \"" + fullPath + "\" already exists.\r\nOverwrite existing image ?", "Save Image", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                            {
                                logger.Debug("User selected to not overwrite current image file");
                                return false;
                            }
                            File.Delete(fullPath);
                        }


                        // The output format comes from the column's configured extension, not from
                        // the extension of the target path.
                        ImageFormat fmt = BitmapManipulator.ImageFormatFromExtension(selectedFilter.ED_IMAGE_EXTENSION);

                        // With compression on, the codec for the format is used with a quality
                        // parameter. Otherwise Image.Save uses the format's default encoder
                        // settings.
                        if (imageCompression.Enabled)
                        { // Encoder parameter for image quality

                            EncoderParameters eps = GetEncoderParameters(imageCompression.Quality);
                            image.Save(fullPath, BitmapManipulator.FindCodecForFormat(fmt), eps);
                        }
                        else
                        {
                            image.Save(fullPath, fmt);
                        }

                        // The editing icon is shown only while the cell value is being written,
                        // and is turned off again right after the update.
                        dataGridView.ShowEditingIcon = true;

                        string imagePathToUse;
                        // With ED_SAVE_FULL_PATH set the cell gets the absolute path. Otherwise it
                        // gets storedImagePath, which may still be rooted if the old cell value
                        // was rooted.
                        if (selectedFilter.ED_SAVE_FULL_PATH)
                        {
                            imagePathToUse = fullPath;
                        }
                        else
                        {
                            imagePathToUse = storedImagePath;
                        }

                        logger.Debug("Updating database with image file path: " + imagePathToUse);
                        UpdateUnderlyingDataSource(row, selectedFilter.DS_COLUMN_NAME, imagePathToUse);
                        dataGridView.ShowEditingIcon = false;
                        dataGridView.Invalidate(dataGridView.ClientRectangle);
                        UpdateDataSource();

                        // The capture date is updated after the cell is committed. Unlike the
                        // binary branch, no smart card plugin is notified on this path.
                        UpdateCaptureDate(row);
                    }
                    else
                    {
                        //
                        // The column contains binary, so ask if the user wants to override old image
                        //
                        if (hasImagePath)
                        {
                            // Cancelling reloads the preview from the unchanged cell and returns
                            // false. Nothing is written.
                            if (UIHelpers.QuestionBox(this, "Do you want to replace existing image ?", "image replace", MessageBoxButtons.OKCancel) ==
                                                                                                                DialogResult.Cancel)
                            {
                                UpdateImagePreviewWindow(row);
                                return false;
                            }
                        }

                        using (MemoryStream newFile = new MemoryStream())
                        {
                            EncoderParameters ep = null;
                            // Binary columns are always encoded through the format's codec with a
                            // quality parameter. The quality is 100 when compression is off.
                            if (imageCompression.Enabled)
                            {
                                ep = GetEncoderParameters(imageCompression.Quality);
                            }
                            else
                            {
                                ep = GetEncoderParameters(100); // 100% quality
                            }
                            // The image is encoded into memory, and the buffer is copied with
                            // ToArray before being written into the cell.
                            image.Save(newFile, BitmapManipulator.FindCodecForFormat(BitmapManipulator.ImageFormatFromExtension(selectedFilter.ED_IMAGE_EXTENSION)), ep);
                            byte[] b = newFile.ToArray();
                            SaveImageToDataSourceBinary(row, b, selectedFilter);
                            newFile.Close();
                        }
                        UpdateCaptureDate(row);

                        //
                        // Call all plugins with ISmartCardPlugin interface to update their custom columns
                        //
                        foreach (Plugins.Common.ISmartCardPlugin sp in this.pluginsLoader.SmartCardPlugins)
                        {
                            // Each smart card plugin receives the row's underlying DataRow after
                            // the new bytes and capture date are in place, so plugins can update
                            // their own columns.
                            sp.OnImageCapture(ToDataRow(row));
                        }
                    }

                    // Both branches end by refreshing the form view and the card preview for the
                    // row.
                    UpdateFormView(row);
                    UpdatePreviewWindow(row);
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Failed to save image: {0}", ex);
                // The exception message becomes the row's error text, and the grid is refreshed so
                // the error shows at once.
                ToDataRow(row).RowError = ex.Message;
                dataGridView.Refresh();
                UIHelpers.ErrorBox(this, ex);
                return false;
            }
        }


        /// <summary>
        /// Builds an encoder parameter set with a single Encoder.Quality entry. For example, 75
        /// asks a JPEG codec for quality 75 on its 0 to 100 scale.
        /// </summary>
        private static EncoderParameters GetEncoderParameters(long quality)
        {
            EncoderParameters eps = new EncoderParameters(1);

            var ep = new EncoderParameter(Encoder.Quality, quality);

            eps.Param[0] = ep;

            return eps;
        }

        

        
        /// <summary>
        /// Collects the image columns bound on screen. Filter ids are gathered from ImageControl on
        /// the work and back panels and from RunTimeImageControl on the form panel, and a negative
        /// id means unbound. Each id is looked up by id in TBL_ImageProperties, and ids with no row
        /// are dropped. When two filters share a column name, only the first in panel order is
        /// kept.
        /// </summary>
        private Common.DataSourceProperties.TBL_ImagePropertiesRow[] GetBoundImageFields()
        {
            List<int> imageIndices = new List<int>();

            if (currentWorkPanel != null)
            {
                foreach (Control c in currentWorkPanel.Controls)
                {
                    // The exact type is compared, so controls of a type derived from ImageControl
                    // are not collected.
                    if (c.GetType() == typeof(ImageControl))
                    {
                        ImageControl img = (ImageControl)c;
                        if (img.DataSourceFilter2 > -1)
                        {
                            imageIndices.Add(img.DataSourceFilter2);
                        }
                    }
                }
            }

            if (currentBackPanel != null)
            {
                foreach (Control c in currentBackPanel.Controls)
                {
                    if (c.GetType() == typeof(ImageControl))
                    {
                        ImageControl img = (ImageControl)c;
                        if (img.DataSourceFilter2 > -1)
                        {
                            imageIndices.Add(img.DataSourceFilter2);
                        }
                    }
                }
            }

            if (formPanel != null)
            {
                foreach (Control c in formPanel.Controls)
                {
                    if (c.GetType() == typeof (RunTimeImageControl))
                    {
                        RunTimeImageControl img = (RunTimeImageControl) c;
                        if (img.DataSourceFilter2 > -1)
                        {
                            imageIndices.Add(img.DataSourceFilter2);
                        }
                    }
                }
            }
            //
            // Only allow columns that are defined in main fields
            //

            List<Common.DataSourceProperties.TBL_ImagePropertiesRow> boundColumns = new List<Common.DataSourceProperties.TBL_ImagePropertiesRow>();
            List<string> boundColumnNamesAdded = new List<string>();
            foreach (int index in imageIndices)
            {
                // DataTable.Select finds the properties row by its id. The id is an int, so the
                // quoted filter text is a plain number.
                var rows = this.CurrentDataSourceProperties.TBL_ImageProperties.Select(string.Format("id='{0}'", index));
                if (rows != null && rows.Length > 0)
                {
                    var filter = (rows[0]) as Common.DataSourceProperties.TBL_ImagePropertiesRow;
                    // Duplicates are detected by column name, not by filter id. Two controls with
                    // different ids on the same column therefore yield one entry.
                    if (!boundColumnNamesAdded.Contains(filter.DS_COLUMN_NAME))
                    {
                        boundColumns.Add(filter);
                        boundColumnNamesAdded.Add(filter.DS_COLUMN_NAME);
                    }
                }
            }

            return boundColumns.ToArray();
        }

        /// <summary>
        /// Try to find the first image control based on filter id
        /// </summary>
        /// <returns></returns>
        private Common.DataSourceProperties.TBL_ImagePropertiesRow GetFirstImageDataSourceFilter()
        {
            // int.MaxValue marks that no bound control has been seen. Each bound control lowers
            // it; for example, ids 3 and 1 on the panels leave 1.
            int imageIndex = int.MaxValue;

            if (currentWorkPanel != null)
            {
                foreach (Control c in currentWorkPanel.Controls)
                {
                    if (c.GetType() == typeof(ImageControl))
                    {
                        ImageControl img = (ImageControl)c;
                        if (img.DataSourceFilter2 > -1)
                        {
                            imageIndex = Math.Min(img.DataSourceFilter2, imageIndex);
                        }
                    }
                }
            }

            if (currentBackPanel != null)
            {
                foreach (Control c in currentBackPanel.Controls)
                {
                    if (c.GetType() == typeof(ImageControl))
                    {
                        ImageControl img = (ImageControl)c;
                        if (img.DataSourceFilter2 > -1)
                        {
                            imageIndex = Math.Min(img.DataSourceFilter2, imageIndex);
                        }
                    }
                }
            }

            if (formPanel != null)
            {
                foreach (Control c in formPanel.Controls)
                {
                    if (c.GetType() == typeof(RunTimeImageControl))
                    {
                        RunTimeImageControl img = (RunTimeImageControl)c;
                        if (img.DataSourceFilter2 > -1)
                        {
                            imageIndex = Math.Min(img.DataSourceFilter2, imageIndex);
                        }
                    }
                }
            }
            //
            // Only allow columns that are defined in main fields
            //
            Common.DataSourceProperties.TBL_ImagePropertiesRow filter = null;

            // With no bound image control the method returns null. Callers then treat the row as
            // having no image defined.
            if (imageIndex != int.MaxValue)
            {
                var rows = this.CurrentDataSourceProperties.TBL_ImageProperties.Select(string.Format("id='{0}'", imageIndex));
                if (rows != null && rows.Length > 0)
                {
                    filter = (rows[0]) as Common.DataSourceProperties.TBL_ImagePropertiesRow;
                }
            }

            return filter;
        }


        /// <summary>
        /// Handles the menu item by letting the user pick a multi-design file and open it.
        /// </summary>
        private void openMultiDesignToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenMultiProject();
        }

        /// <summary>
        /// Opens a multi-design file and makes its primary project the working project. The
        /// previous multi-design flag and file name are captured first, and the catch restores
        /// them. If LoadSingleProject returns false, they are not restored. Each mapped project
        /// file is loaded as XML to read its default printer, connection settings and plugin
        /// settings. Any mode other than Simple or AgeBased throws.
        /// </summary>
        private bool OpenMultiProject(string filePath)
        {
            bool isMultiProject = this.isMultiDesignProject;
            string mdpFile = this.multiDesignFile;
            try
            {
                // The current UI is cleared before anything is loaded, so a failed open leaves the
                // previous project unloaded.
                CleanUI();

                this.isMultiDesignProject = true;
                this.multiDesignFile = filePath;
                
                multiDesignProject = new BLM.MultiDesignProject();
                multiDesignProject.Open(filePath);

                multiDesignProjects = new List<MultiDesignSingleProjectSettings>();
                
                multiDesignOverwritePrinterName = multiDesignProject.OverwritePrinter;
                multiDesignOverwriteColumn = multiDesignProject.OverwriteColumn;

                if (multiDesignProject.Mode == BLM.MappingMode.Simple)
                {
                    // multiDesignAvailableValues is rebuilt only in Simple mode. In AgeBased mode
                    // it keeps its previous value.
                    multiDesignAvailableValues = new List<string>();
                    foreach (BLM.SimpleMappedProject v in multiDesignProject.Xml.SimpleMapping)
                    {
                        multiDesignAvailableValues.Add(v.COLUMN_VALUE);
                    }

                    // When either override is set, both use-primary flags become false. Only when
                    // both overrides are empty are the flags read from the XML.
                    if (!string.IsNullOrEmpty(multiDesignProject.OverwritePrinter) || !string.IsNullOrEmpty(multiDesignProject.OverwriteColumn))
                    {
                        multiDesignUsePrimaryProjectPrinter = false;
                        multiDesignUsePrimaryProjectUpdatePrintColumnName = false;
                    }
                    else
                    {
                        multiDesignUsePrimaryProjectPrinter = multiDesignProject.Xml.USE_PRIMARY_PROJECT_PRINTER;
                        multiDesignUsePrimaryProjectUpdatePrintColumnName = multiDesignProject.Xml.USE_PRIMARY_PROJECT_UPDATEPRINT_COLUMNNAME;
                    }

                    foreach (BLM.SimpleMappedProject p in multiDesignProject.Xml.SimpleMapping)
                    {
                        XmlDocument xml = new XmlDocument();
                        // Each mapped project file is loaded in full. An unreadable file throws
                        // and aborts the whole open through the catch.
                        xml.Load(p.FILE_PATH);
                        string printerName = LoadDefaultProjectPrinter(xml.DocumentElement);
                        MultiDesignSingleProjectSettings mdsproject = new MultiDesignSingleProjectSettings
                        {
                            ProjectPath = p.FILE_PATH,
                            ProjectName = p.PROJECT_NAME,
                            ColumnValue = p.COLUMN_VALUE,
                            PrinterName = printerName,
                            ConnectionSettings = LoadConnectionSettings(xml.DocumentElement),
                            InetPlug = LoadInetPlugSettings(xml.DocumentElement, false),
                            AgeMappedProject = null,
                            SimpleMappedProject = p,
                            CardName = null,
                            UserSettings = ProjectSettings.OpenProduction(p.FILE_PATH)
                        };
                        multiDesignProjects.Add(mdsproject);
                    }
                }
                else if (multiDesignProject.Mode == BLM.MappingMode.AgeBased)
                {
                    foreach (BLM.AgeMappedProject p in multiDesignProject.AgeMappedProjects)
                    {
                        // In AgeBased mode the file path comes from looking up the mapped
                        // project's name in the multi-design project.
                        string projpath = multiDesignProject.GetProjectByName(p.ProjectName).FilePath;
                        XmlDocument xml = new XmlDocument();
                        xml.Load(projpath);
                        string printerName = LoadDefaultProjectPrinter(xml.DocumentElement);
                        MultiDesignSingleProjectSettings mdsproject = new MultiDesignSingleProjectSettings
                        {
                            ProjectPath = projpath,
                            ProjectName = p.ProjectName,
                            ColumnValue = null,
                            PrinterName = printerName,
                            ConnectionSettings = LoadConnectionSettings(xml.DocumentElement),
                            InetPlug = LoadInetPlugSettings(xml.DocumentElement, false),
                            AgeMappedProject = p,
                            SimpleMappedProject = null,
                            CardName = p.CardName,
                            UserSettings = ProjectSettings.OpenProduction(projpath)
                        };
                        multiDesignProjects.Add(mdsproject);
                    }
                }
                else
                {
                    throw new Exception("Unexpected multi project mode " + multiDesignProject.Mode);
                }

                // These settings belong to the multi-design file itself and are opened by its
                // path.
                multiDesignProjectSettings = ProjectSettings.OpenProductionMDS(filePath);

                // Link each multi design project to its own project settings
                foreach (MultiDesignSingleProjectSettings mp in multiDesignProjects)
                {
                    // Each UserSettings value set in the initializers above is replaced here by
                    // the entry keyed by project path in the multi-design settings.
                    mp.UserSettings = multiDesignProjectSettings.GetCreateProject(mp.ProjectPath);
                }

                // Open primary project from multidesign one

                string primaryPath = this.multiDesignProject.GetPrimaryProjectPath();

                // A failed primary load returns false, and the multi-design fields set above stay
                // in place.
                if (!LoadSingleProject(primaryPath, true, null, false))
                {
                    return false;
                }

                // The title shows the file name without extension, 30 spaces, then the
                // registration state. When Validate is false the state text is empty, yet the
                // company is still appended for a non-temporary license.
                this.Text = string.Format("Card Production - MultiDesign Project {0}{1}{2}{3} ",
                    Path.GetFileNameWithoutExtension(filePath),
                        new string(' ', 30),
                        LicenseManager.Current.Validate() ? (!LicenseManager.Current.License.IsTemporary ? ("RegisteredTo : ") : "NOT REGISTERED") : "",
                        !LicenseManager.Current.License.IsTemporary ? LicenseManager.Current.License.UserCompany : "");

                // The recent-projects list is saved at once, and the menu is rebuilt from it.
                recentProjects.AddProject(filePath);
                recentProjectsStorage.Save();
                ReloadRecentProjectsMenu();
                return true;
                
            }
            catch (Exception ex)
            {
                // The catch restores the previous multi-design flag and file, then reports the
                // error with its message.
                this.isMultiDesignProject = isMultiProject;
                this.multiDesignFile = mdpFile;
                logger.ErrorFormat("Cannot load multidesign: {0}", ex);
                UIHelpers.MessageBox(this,
                            "Failed to open multi design project at " + filePath + "\n\nError is: " + ex.Message,
                            "Open",
                            MessageBoxIcon.Hand);
                return false;
            }
        }

        /// <summary>
        /// Reads a boolean by XPath, starting at the document element. A missing node or text that
        /// Boolean.TryParse rejects gives defValue. For example, "True" gives true, while "1" gives
        /// defValue.
        /// </summary>
        private bool ParseNode(XmlDocument xml, string selector, bool defValue)
        {
            bool ret = defValue;
            XmlNode node = xml.DocumentElement.SelectSingleNode(selector);

            if (node != null)
            {
                if (!Boolean.TryParse(node.InnerText, out ret))
                {
                    ret = defValue;
                }
            }

            return ret;
        }

        /// <summary>
        /// The result of the path overload is ignored. Failures are already reported to the user
        /// inside it.
        /// </summary>
        private void OpenMultiProject()
        {
            if (openMultiDesignDialog.ShowDialog(this) == DialogResult.OK)
            {
                OpenMultiProject(openMultiDesignDialog.FileName);
            }
        }
    }
}
