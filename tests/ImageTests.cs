/*
 * Tests that drive the running main form to check photo handling. Each test runs inside
 * TestApp.Run and opens the sample project, either as it is or with its text edited by
 * OpenChanged. It then acts through menu clicks, simulated function keys, or private fields and
 * methods reached by reflection. Results are checked in the image window, the records table, the
 * database read through TestApp.Query, and the files in the photos folder. Dialogs the steps open
 * are answered by a DialogWatcher, either one built by Answer or one given fixed results. Every
 * test closes the image window before the main form in a finally block, so no window outlasts a
 * failing test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Common;
using Xunit;
using static Common.Enums;

namespace CardProduction.Tests
{
    /// <summary>
    /// Photos (job 4): the image window, loading, cropping and saving a picture into the record,
    /// the capture devices' stand-ins, export of the images and the image check before printing.
    /// </summary>
    public class ImageTests
    {
        /// <summary>Opens a copy of the sample project with its file changed (each old text replaced by the new one after it), as File > Open does.</summary>
        internal static FormMain OpenChanged(out string dir, params string[] changes)
        {
            dir = TestApp.CopySample();
            string project = Path.Combine(dir, "people.cdp");
            string text = File.ReadAllText(project);
            // The changes are read as pairs: changes[i] is the text to find and changes[i + 1] is
            // its replacement. An odd count makes the last changes[i + 1] throw
            // IndexOutOfRangeException.
            for (int i = 0; i < changes.Length; i += 2)
            {
                // string.Replace changes every occurrence, so a search text found twice is
                // replaced twice. A text that is not found leaves the project unchanged and raises
                // no error.
                text = text.Replace(changes[i], changes[i + 1]);
            }
            // The edited text is written back before the form starts, so the load below reads the
            // changed project.
            File.WriteAllText(project, text);
            // The working folder is set to the copy before the form starts, so anything the
            // program resolves against the current directory points into this copy.
            Directory.SetCurrentDirectory(dir);
            FormMain form = TestApp.Start();
            // Asserts that the load reported success, then waits for the records so callers can
            // select rows at once.
            Assert.True(form.LoadSingleProject(project, false, null, false));
            TestApp.WaitForRecords(form);
            return form;
        }

        /// <summary>The card's back gets a second photo, from the binary field PhotoData.</summary>
        private const string BackPhoto = "<Control type=\"DesignerControls.ImageControl\"><Location>600, 300</Location><Size>120, 150</Size>"
            + "<DataSource>DataSource</DataSource><DataSourceFilter2>2</DataSourceFilter2></Control></BackPanel>";

        /// <summary>
        /// Answers the dialogs a step opens and records what they said: a file dialog (a capture
        /// stand-in's or Load Image's) with the file, once it has shown for half a second (Mono's
        /// thumbnail worker needs it), a folder dialog with the folder, the field chooser with the
        /// field, any other with OK. A file dialog's title is recorded too.
        /// </summary>
        internal static DialogWatcher Answer(string path, string field = null)
        {
            // watcher is declared before it is built so the lambda can capture it and add titles
            // to watcher.Texts; it is assigned before any dialog can appear.
            DialogWatcher watcher = null;
            watcher = new DialogWatcher(f =>
            {
                // A form hosting a common dialog keeps it in its private "owner" field. Forms
                // without that field give null through ?. and fall through to the checks below.
                if (f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) is CommonDialog dialog)
                {
                    // The form's Tag carries state across repeated callbacks. On first sight it is
                    // stamped with the time; once more than 500 ms have passed it is set to
                    // DateTime.MaxValue, and DateTime.Now can never exceed that, so each dialog is
                    // answered only once.
                    if (!(f.Tag is DateTime shown))
                    {
                        f.Tag = DateTime.Now;
                    }
                    else if (DateTime.Now > shown.AddMilliseconds(500))
                    {
                        f.Tag = DateTime.MaxValue;
                        if (dialog is FileDialog)
                        {
                            watcher.Texts.Add(f.Text);
                            // The path is typed into the dialog's file-name box and its open/save
                            // button is clicked, as a user would do.
                            TestApp.Field<ComboBox>(dialog, "fileNameComboBox").Text = path;
                            TestApp.Field<Button>(dialog, "openSaveButton").PerformClick();
                        }
                        else
                        {
                            ((FolderBrowserDialog)dialog).SelectedPath = path;
                            // A folder dialog takes the path as its selected folder and is closed
                            // by its own OK button.
                            TestApp.Field<Button>(dialog, "okButton").PerformClick();
                        }
                    }
                    // A common dialog never gets a result from this lambda; it closes only through
                    // the button clicked above.
                    return null;
                }
                if (f is FormSelectString select)
                {
                    // Single() throws unless the chooser holds exactly one ComboBox. Selecting
                    // field picks the binary field the save should use.
                    select.Controls.OfType<ComboBox>().Single().SelectedItem = field;
                }
                // Every other form, message boxes included, gets OK; the field chooser also gets
                // OK once its field is selected.
                return DialogResult.OK;
            });
            return watcher;
        }

        /// <summary>
        /// GetWindow gives null when no image window is open. Close and the check after a capture's
        /// save both rely on that.
        /// </summary>
        private static FormSaveImage ImageWindow(FormMain form) => TestApp.Field<ToolWindowsManager>(form, "toolWindowsManager").GetWindow<FormSaveImage>();

        /// <summary>Whether the image window shows the image file (the "no picture" placeholder for null): its size and a pixel of the body.</summary>
        private static bool Shows(FormSaveImage window, string file)
        {
            // The shown picture is only read here and not disposed; the expected one is disposed
            // by the using below.
            var shown = (Bitmap)TestApp.Field<PictureBox>(window, "pictureBox").Image;
            using (var expected = file == null ? new Bitmap(DesignerControls.ImageControl.DefaultImage) : new Bitmap(file))
            {
                // A null image (window not yet filled) gives false, so Pump keeps polling. Only
                // the size and the pixel at (60, 130) are compared, so two pictures of equal size
                // that share that pixel would also match.
                return shown != null && shown.Size == expected.Size && shown.GetPixel(60, 130) == expected.GetPixel(60, 130);
            }
        }

        /// <summary>Closes the image window (Mono leaves a disposed window's own windows open), then the main window.</summary>
        private static void Close(FormMain form)
        {
            // ?. covers the case where the image window was never opened or has already closed
            // itself.
            ImageWindow(form)?.Close();
            TestApp.Close(form);
        }

        private static void Select(FormMain form, int row)
        {
            // Setting CurrentCell moves the current record. Pump with a condition that is never
            // met keeps the message loop running for the given 100, so the selection change is
            // handled before returning.
            TestApp.Grid(form).CurrentCell = TestApp.Grid(form).Rows[row].Cells[1];
            TestApp.Pump(() => false, 100);
        }

        /// <summary>Presses a function key as the program's shortcut filter sees it (key up).</summary>
        private static void Press(Keys key)
        {
            // Only Msg and WParam are set, and the filter is called directly, so no window handle
            // or message queue is involved.
            var message = new Message { Msg = 0x101, WParam = (IntPtr)key };
            ShortcutsManager.Instance.PreFilterMessage(ref message);
        }

        [Fact]
        public void TheImageWindowShowsTheCurrentRecordsPhotoFlagsAMissingOneAndOpensWhereItWas()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                try
                {
                    TestApp.Click(form, "toolStripMenuItemShowImageWindow");
                    FormSaveImage window = ImageWindow(form);
                    // Rows 0 and 1 have photo files in the copy, and row 4 names a file that is
                    // missing.
                    Select(form, 1);
                    Assert.True(TestApp.Pump(() => Shows(window, Path.Combine(dir, "photos", "Levi_Avi.jpg"))));
                    Select(form, 0);
                    Assert.True(TestApp.Pump(() => Shows(window, Path.Combine(dir, "photos", "Cohen_Dana.jpg"))));
                    Select(form, 4);
                    Assert.True(TestApp.Pump(() => Shows(window, null)));
                    // A missing file shows the placeholder and also sets the row's error to the
                    // relative path the record holds.
                    Assert.Equal("Could not find file " + Path.Combine("photos", "Shalev_Tamar.jpg"), TestApp.Records(form).Rows[4].RowError);

                    // Reloading the project opens the window again, where the user left it.
                    window.Location = new Point(150, 120);
                    TestApp.Click(form, "toolStripButtonReloadProject");
                    TestApp.WaitForRecords(form);
                    Assert.NotSame(window, ImageWindow(form));
                    // The reloaded project builds a new window object, but it reopens at the
                    // location the old one had.
                    Assert.Equal(new Point(150, 120), ImageWindow(form).Location);
                }
                finally
                {
                    Close(form);
                }
            });
        }

        [Fact]
        public void APictureLoadedWithF7CroppedAndSavedIsNamedByTheRecordAndStampsTheCaptureDate()
        {
            TestApp.Run(() =>
            {
                // A constant image (a logo) on the card is no image of the record to reset.
                FormMain form = OpenChanged(out string dir, "</FrontPanel>", "<Control type=\"DesignerControls.ImageControl\"><Location>700, 30</Location><Size>120, 60</Size></Control></FrontPanel>");
                try
                {
                    // Row 4 is the record with Id 5, whose photo file is missing.
                    Select(form, 4);
                    using (var boxes = Answer(Path.Combine(dir, "photos", "Levi_Avi.jpg")))
                    {
                        // Answer's OK confirms the reset question; the added logo has no data
                        // source, so only the record's Photo column is cleared to NULL.
                        TestApp.Click(form, "menuItemResetImage");
                        Assert.Equal(DBNull.Value, TestApp.Query(dir, "SELECT Photo FROM People WHERE Id = 5").Rows[0][0]);
                        // F7 opens the load dialog, which Answer fills with Levi_Avi.jpg.
                        Press(Keys.F7);
                        FormSaveImage window = ImageWindow(form);
                        Assert.True(TestApp.Pump(() => Shows(window, Path.Combine(dir, "photos", "Levi_Avi.jpg"))));
                        TestApp.Field<Button>(window, "btnFlipHorizontal").PerformClick();
                        TestApp.Field<NumericUpDown>(window, "numRotateAngle").Value = 90;
                        // The picture is flipped and turned 90 degrees before Crop & Save, so the
                        // saved part comes from a 150 x 120 picture.
                        TestApp.Field<Button>(window, "btnCropSave").PerformClick();
                        Assert.Equal("Reset Image: Reset all images for current record ?", boxes.Texts[0]);
                        // Exactly two texts are recorded: the reset question and the load dialog.
                        Assert.Equal(2, boxes.Texts.Count);
                    }
                    System.Data.DataRow record = TestApp.Query(dir, "SELECT Photo, PictureTaken FROM People WHERE Id = 5").Rows[0];
                    // The saved file takes the record's name, not the name of the loaded file, and
                    // the capture date column is filled.
                    Assert.Equal("Shalev_Tamar.jpg", record["Photo"]);
                    Assert.NotEqual(DBNull.Value, record["PictureTaken"]);
                    using (var saved = new Bitmap(Path.Combine(dir, "photos", "Shalev_Tamar.jpg")))
                    {
                        // The crop frame's part (1.2 times as high as wide) of the turned picture, 150 x 120.
                        Assert.InRange(saved.Height / (double)saved.Width, 1.15, 1.25);
                        // With the turned picture 120 high, the crop part can be at most 120 high.
                        Assert.InRange(saved.Height, 100, 120);
                    }
                }
                finally
                {
                    Close(form);
                }
            });
        }

        [Fact]
        public void SavingIntoTheBinaryFieldAsksWhichFieldAndStoresThePicturesBytes()
        {
            TestApp.Run(() =>
            {
                // The edit adds a back photo bound to PhotoData and swaps Twain for WebCam, so F6
                // runs the webcam capture.
                FormMain form = OpenChanged(out string dir, "</BackPanel>", BackPhoto, ">Twain<", ">WebCam<");
                try
                {
                    // "PhotoData" is the answer the field chooser gets when the save asks which
                    // field to use.
                    using (var boxes = Answer(Path.Combine(dir, "photos", "Levi_Avi.jpg"), "PhotoData"))
                    {
                        // F6 takes the picture with the webcam, as the project says.
                        Press(Keys.F6);
                        Assert.StartsWith("Web Camera", boxes.Texts.Single());
                        // btnSave stores the picture; the watcher answers each dialog the save
                        // raises.
                        TestApp.Field<Button>(ImageWindow(form), "btnSave").PerformClick();
                        Assert.Equal("Save Image", boxes.Texts.Last());
                    }
                    // A window the capture opened closes once its picture is saved.
                    Assert.Null(ImageWindow(form));
                    // Id 1 is row 0, the current record after loading.
                    System.Data.DataRow record = TestApp.Query(dir, "SELECT PhotoData, PictureTaken, Photo FROM People WHERE Id = 1").Rows[0];
                    using (var stored = new Bitmap(new MemoryStream((byte[])record["PhotoData"])))
                    {
                        // The stored bytes decode to 120 x 150, the size of the back photo
                        // control.
                        Assert.Equal(new Size(120, 150), stored.Size);
                    }
                    Assert.NotEqual(DBNull.Value, record["PictureTaken"]);
                    // Saving into the binary field leaves the file name column unchanged.
                    Assert.Equal("Cohen_Dana.jpg", record["Photo"]);
                }
                finally
                {
                    Close(form);
                }
            });
        }

        [Fact]
        public void TwainFastTwainAndTheCanonWindowBringTheirPictureIntoTheImageWindow()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                string Photo(string name) => Path.Combine(dir, "photos", name + ".jpg");
                try
                {
                    using (var boxes = Answer(Photo("Levi_Avi")))
                    {
                        TestApp.Click(form, "toolStripMenuItemTwainRun");
                        Assert.StartsWith("Select Source", boxes.Texts[0]);
                        // Running TWAIN from the menu first asks for a source, then shows the
                        // TWAIN dialog.
                        Assert.StartsWith("TWAIN", boxes.Texts[1]);
                    }
                    Assert.True(Shows(ImageWindow(form), Photo("Levi_Avi")));

                    // F6 runs the fast TWAIN, as the sample project says: no source to pick.
                    using (var boxes = Answer(Photo("Mizrahi_Noa")))
                    {
                        Press(Keys.F6);
                        // The fast TWAIN opens only its own dialog.
                        Assert.StartsWith("TWAIN", boxes.Texts.Single());
                    }
                    Assert.True(Shows(ImageWindow(form), Photo("Mizrahi_Noa")));

                    using (Answer(Photo("Peretz_Yoni")))
                    {
                        TestApp.Click(form, "toolStripCanonCamera");
                        var canon = Application.OpenForms.OfType<RemoteCam.FormCanonMain>().Single();
                        // The Canon window has one button; clicking it takes the picture Answer
                        // supplies.
                        canon.Controls.OfType<Button>().Single().PerformClick();
                        Assert.True(Shows(ImageWindow(form), Photo("Peretz_Yoni")));
                        canon.Close();
                    }
                    // Its closing was told to the main window, which opens it again.
                    TestApp.Click(form, "toolStripCanonCamera");
                    // Single() confirms a fresh Canon window opened after the first one closed.
                    Application.OpenForms.OfType<RemoteCam.FormCanonMain>().Single().Close();
                }
                finally
                {
                    Close(form);
                }
            });
        }

        [Fact]
        public void ExportImagesWritesTheImageOfEachRecordThatHasOne()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                try
                {
                    string folder = Directory.CreateDirectory(Path.Combine(dir, "export")).FullName;
                    using (var boxes = Answer(folder))
                    {
                        TestApp.Click(form, "toolStripExportImages");
                        // Only four of the five records are exported, because row 4's file is
                        // missing.
                        Assert.Contains("4 of 5 records", boxes.Texts.Single());
                    }
                    // Exported files keep the source names; OrderBy makes the check independent of
                    // the order GetFiles returns.
                    Assert.Equal(new[] { "Cohen_Dana.jpg", "Levi_Avi.jpg", "Mizrahi_Noa.jpg", "Peretz_Yoni.jpg" },
                        Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
                }
                finally
                {
                    Close(form);
                }
            });
        }

        [Fact]
        public void TheFileNameComesFromTheRecordAndANewNameOrAnExistingFileIsAskedAbout()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                System.Data.DataTable records = TestApp.Records(form);
                try
                {
                    DialogResult conflict = DialogResult.Yes;
                    using (var picture = new Bitmap(Path.Combine(dir, "photos", "Levi_Avi.jpg")))
                    using (var boxes = new DialogWatcher(f => f.Text == "Name conflict" ? conflict : f.Text == "Save Image" ? DialogResult.Cancel : DialogResult.OK))
                    {
                        // A character a file name cannot hold becomes "_"; Yes takes the new name.
                        Select(form, 3);
                        // The file name is built as LastName_FirstName, so "Yo/ni" becomes
                        // Peretz_Yo_ni.jpg.
                        records.Rows[3]["FirstName"] = "Yo/ni";
                        Assert.True(form.SaveImageToDataSourceForCurrentRow(picture));
                        Assert.Contains("'Peretz_Yo_ni.jpg'", boxes.Texts.Single());
                        Assert.Equal("Peretz_Yo_ni.jpg", TestApp.Query(dir, "SELECT Photo FROM People WHERE Id = 4").Rows[0][0]);
                        Assert.True(File.Exists(Path.Combine(dir, "photos", "Peretz_Yo_ni.jpg")));

                        // No keeps the record's name, whose file is replaced only on OK.
                        conflict = DialogResult.No;
                        Select(form, 2);
                        records.Rows[2]["FirstName"] = "Noam";
                        long size = new FileInfo(Path.Combine(dir, "photos", "Mizrahi_Noa.jpg")).Length;
                        // No keeps Mizrahi_Noa.jpg; that file exists and "Save Image" is
                        // cancelled, so the save returns false and the file keeps its length.
                        Assert.False(form.SaveImageToDataSourceForCurrentRow(picture));
                        Assert.StartsWith("Save Image: Image \"" + Path.Combine("photos", "Mizrahi_Noa.jpg") + "\" already exists.", boxes.Texts.Last());
                        Assert.Equal(size, new FileInfo(Path.Combine(dir, "photos", "Mizrahi_Noa.jpg")).Length);

                        // An empty part of the name is an error on the record.
                        Select(form, 1);
                        records.Rows[1]["FirstName"] = "";
                        Assert.False(form.SaveImageToDataSourceForCurrentRow(picture));
                        // An empty FirstName stops the save and puts the reason on the row rather
                        // than in a dialog.
                        Assert.Equal("The column 'FirstName' used in the image file name is empty", records.Rows[1].RowError);
                    }
                }
                finally
                {
                    Close(form);
                }
            });
        }

        /// <summary>CheckImageBeforePrinting on a record: whether it is printed, and the reason when not.</summary>
        private static (bool, string) Check(FormMain form, int row, PrintImageOptions option)
        {
            // The print option is set on the form's private settings before each call, so one
            // record can be checked under several options.
            TestApp.Field<ProjectConnectionSettings>(form, "projConnSettings").PrintImageOptions = option;
            object[] args = { TestApp.Grid(form).Rows[row], null };
            // Reflection writes the method's out parameter back into args[1], which becomes the
            // returned reason.
            bool print = (bool)typeof(FormMain).GetMethod("CheckImageBeforePrinting", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
            return (print, (string)args[1]);
        }

        [Fact]
        public void TheImageCheckBeforePrintingPrintsSkipsOrAsksAsTheProjectSays()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                try
                {
                    string missing = "Image " + Path.Combine("photos", "Shalev_Tamar.jpg") + " not not found";
                    const string empty = "Image column does not contain value.";
                    // Row 3 loses its file name, while row 4's file is missing, so the two failure
                    // reasons can be told apart.
                    TestApp.Records(form).Rows[3]["Photo"] = DBNull.Value;
                    Assert.Equal((true, null), Check(form, 0, PrintImageOptions.Skip));
                    Assert.Equal((false, missing), Check(form, 4, PrintImageOptions.Skip));
                    Assert.Equal((false, empty), Check(form, 3, PrintImageOptions.Skip));
                    Assert.Equal((true, null), Check(form, 4, PrintImageOptions.AutoContinue));
                    // AutoContinue prints both the missing and the empty case, without a reason.
                    Assert.Equal((true, null), Check(form, 3, PrintImageOptions.AutoContinue));
                    using (var boxes = new DialogWatcher(DialogResult.Cancel))
                    {
                        // Under Dialog, Cancel keeps the record from printing and still returns
                        // the missing-file reason.
                        Assert.Equal((false, missing), Check(form, 4, PrintImageOptions.Dialog));
                        Assert.StartsWith("print: Image " + Path.Combine("photos", "Shalev_Tamar.jpg") + " does not exists.", boxes.Texts.Single());
                    }
                    using (new DialogWatcher(DialogResult.OK))
                    {
                        // OK in the Dialog case prints the record with the empty photo column.
                        Assert.Equal((true, null), Check(form, 3, PrintImageOptions.Dialog));
                    }
                }
                finally
                {
                    Close(form);
                }
            });
        }

        [Fact]
        public void TheImageCheckOfABinaryPhotoSkipsUnreadableBytes()
        {
            TestApp.Run(() =>
            {
                // DataSourceFilter2 set to 2 makes the photo come from the binary PhotoData field
                // rather than a file.
                FormMain form = OpenChanged(out string dir, "<DataSourceFilter2>1<", "<DataSourceFilter2>2<");
                try
                {
                    System.Data.DataTable records = TestApp.Records(form);
                    records.Rows[1]["PhotoData"] = File.ReadAllBytes(Path.Combine(dir, "photos", "Levi_Avi.jpg"));
                    // Three bytes that decode to no image give "Couldn't load image." under Skip,
                    // but AutoContinue still prints.
                    records.Rows[2]["PhotoData"] = new byte[] { 1, 2, 3 };
                    Assert.Equal((true, null), Check(form, 1, PrintImageOptions.Skip));
                    Assert.Equal((false, "Couldn't load image."), Check(form, 2, PrintImageOptions.Skip));
                    Assert.Equal((true, null), Check(form, 2, PrintImageOptions.AutoContinue));
                    // Row 3 has no PhotoData value, so it reports an empty column.
                    Assert.Equal((false, "Image column does not contain value."), Check(form, 3, PrintImageOptions.Skip));
                }
                finally
                {
                    Close(form);
                }
            });
        }
    }
}
