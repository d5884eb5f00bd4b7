/*
 * Drives the card program's printing end to end on a Linux CUPS-PDF printer and checks what
 * reaches ~/PDF, the database and the program's own windows. Test copies the sample project and
 * gives its people unique last names. It can also edit the copy first, then opens the copy in the
 * main window and runs one scenario. Scenarios start printing through menu clicks, synthesized key
 * releases or direct calls, and answer the dialogs that appear through DialogWatcher callbacks.
 * Results are read back by polling the PDF folder and converting each file with pdfimages and
 * pdftotext. The print summary, status list and People table are read through reflection and SQL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Plugins.Common;
using Xunit;

namespace CardProduction.Tests
{
    /// <summary>
    /// Printing on the CUPS-PDF card printer. Others may print at the same time, so a test knows its
    /// own cards by their look: its copy of the sample gives its people last names of their own.
    /// </summary>
    public class PrintTests
    {
        /// <summary>
        /// Runs the test on the main window with a copy of the sample open, made ready by the
        /// preparation (given the copy's folder) and with last names of its own.
        /// </summary>
        private static void Test(Action<FormMain, string> test, Action<string> prepare = null, string project = "people.cdp")
        {
            TestApp.Run(() =>
            {
                string dir = TestApp.CopySample();
                prepare?.Invoke(dir);
                // The suffix is six hex characters from a fresh GUID, appended with SQLite's ||
                // operator. That makes every name in this copy distinct from those of tests
                // running at the same time, so their PDFs can be told apart by content alone.
                TestApp.Query(dir, "UPDATE People SET LastName = LastName || '-" + Guid.NewGuid().ToString("N").Substring(0, 6) + "'");
                Directory.SetCurrentDirectory(dir);
                FormMain form = TestApp.Start();
                try
                {
                    // The load must succeed before the grid is awaited; a failed load stops the
                    // test here rather than inside the scenario.
                    Assert.True(form.LoadSingleProject(Path.Combine(dir, project), false, null, false));
                    TestApp.WaitForRecords(form);
                    test(form, dir);
                }
                finally
                {
                    // The window is closed in finally, so a failed assertion never leaves it open
                    // for the next test.
                    TestApp.Close(form);
                }
            });
        }

        private static void AddToProject(string dir, string settings)
        {
            string file = Path.Combine(dir, "people.cdp");
            // Settings go in just before the closing </Project> tag, so they become the last
            // children of the project root. Every test that calls this runs it from its
            // preparation, before the project is loaded.
            File.WriteAllText(file, File.ReadAllText(file).Replace("</Project>", settings + "</Project>"));
        }

        /// <summary>Releases a function key as ShortcutsManager sees it.</summary>
        private static void Key(Keys key)
        {
            // 0x101 is the Windows key-up message. Handing it straight to ShortcutsManager's
            // filter triggers the shortcut without any window having focus.
            Message m = Message.Create(IntPtr.Zero, 0x101, (IntPtr)(int)key, IntPtr.Zero);
            ShortcutsManager.Instance.PreFilterMessage(ref m);
        }

        /// <summary>Prints with the key, answering OK to any dialog; returns what the dialogs said.</summary>
        private static List<string> Press(Keys key)
        {
            // The watcher is created before the key is sent, so dialogs opened while the shortcut
            // runs are answered and their texts recorded. The texts are read before the watcher is
            // disposed.
            using (var watcher = new DialogWatcher())
            {
                Key(key);
                return watcher.Texts;
            }
        }

        /// <summary>The card sides of a record, front and back, as the program draws them.</summary>
        private static Bitmap[] Card(FormMain form, int row)
        {
            // Moving the current cell to the row makes that record the one the preview draws. Each
            // side is copied into a new Bitmap so later redraws cannot change what the test
            // compares.
            TestApp.Grid(form).CurrentCell = TestApp.Grid(form).Rows[row].Cells[1];
            return ((UI.Common.ICardProductionApp)form).GetCardPreview().Select(side => new Bitmap(side)).ToArray();
        }

        private static bool Same(Image a, Image b)
        {
            // Sizes are compared first, so images of different shapes fail without reading their
            // pixels.
            return a.Size == b.Size && Pixels(a).SequenceEqual(Pixels(b));
        }

        private static int[] Pixels(Image image)
        {
            using (var bitmap = new Bitmap(image))
            {
                // Locking as 32bpp ARGB gives one int per pixel whatever the source format, so two
                // images compare equal only when every colour and alpha value matches.
                BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var pixels = new int[bitmap.Width * bitmap.Height];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                bitmap.UnlockBits(data);
                return pixels;
            }
        }

        /// <summary>
        /// The PDFs CUPS-PDF has written since the time, each as the reader reads it, once the
        /// condition holds for them (or 30 s have passed).
        /// </summary>
        internal static List<T> Printed<T>(DateTime since, Func<string, T> read, Func<List<T>, bool> until)
        {
            var documents = new List<T>();
            // The list is rebuilt and reassigned on every pump, so the condition always sees the
            // latest files. If the 30-second limit runs out, the last list read is still returned
            // for the assertions to inspect. Files are ordered by write time, and only those
            // written at or after since are kept.
            TestApp.Pump(() => until(documents = PdfFolder().GetFiles("*.pdf")
                .Where(f => f.LastWriteTime >= since).OrderBy(f => f.LastWriteTime).Select(f => read(f.FullName)).ToList()), 30000);
            return documents;
        }

        /// <summary>The folder CUPS-PDF prints into, ~/PDF (made when nothing has printed yet).</summary>
        internal static DirectoryInfo PdfFolder() => Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF"));

        /// <summary>The page images of a PDF (each page holds the card side as one image).</summary>
        private static Bitmap[] Pages(string pdf)
        {
            // A fresh GUID-named folder keeps pages from concurrent calls apart.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // pdfimages writes each image as p-NNN.png under the folder. Its numbers are
            // zero-padded, so sorting the names yields page order.
            Output("pdfimages", "-png \"" + pdf + "\" " + folder + "/p");
            // Each PNG is read into memory before decoding, because a Bitmap built from a file
            // path keeps the file open and the folder could then not be deleted.
            Bitmap[] pages = Directory.GetFiles(folder).OrderBy(f => f).Select(f => new Bitmap(new MemoryStream(File.ReadAllBytes(f)))).ToArray();
            Directory.Delete(folder, true);
            return pages;
        }

        /// <summary>The text of a PDF.</summary>
        internal static string Text(string pdf) => Output("pdftotext", "\"" + pdf + "\" -");

        private static string Output(string program, string arguments)
        {
            // Standard output is redirected, so the text is read to its end before the process is
            // disposed.
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                return process.StandardOutput.ReadToEnd();
            }
        }

        /// <summary>The lines of the print summary window: ID, status and message.</summary>
        private static string[] Summary(FormMain form)
        {
            // Both the summary form and its list are private fields reached by name. Each line
            // joins the ID, status and message columns with spaces and is trimmed, so a row
            // without a message reads like "1 Completed".
            return TestApp.Field<ListView>(TestApp.Field<FormPrintSummary>(form, "formPrintSummary"), "listRows").Items.Cast<ListViewItem>()
                .Select(item => string.Join(" ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)).Trim()).ToArray();
        }

        private static string[] Status(FormMain form)
        {
            // The status window's list holds the progress lines in the order they were added, so
            // Last() is the final state of the run.
            return TestApp.Field<ListBox>(TestApp.Field<FormPrintStatus>(form, "printStatusWindow"), "listProgress").Items.Cast<string>().ToArray();
        }

        /// <summary>Each record's id, whether it has a print date, and its print count, as the database has them.</summary>
        private static string Rows(string dir, string columns = "Id, PrintDate IS NOT NULL, PrintCount")
        {
            // Rows are joined with semicolons and columns with commas. A NULL column appears as
            // nothing, so an unprinted record reads "2,0," because its count is empty.
            return string.Join(";", TestApp.Query(dir, "SELECT " + columns + " FROM People ORDER BY Id").Rows
                .Cast<System.Data.DataRow>().Select(r => string.Join(",", r.ItemArray)));
        }

        [Fact]
        public void PrintingTwoSelectedRecordsWithTwoCopiesPrintsEachTwiceFrontThenBackAndStampsThem() => Test((form, dir) =>
        {
            // Both previews are rendered before printing, so they show the records as they were
            // drawn for the page.
            Bitmap[] first = Card(form, 0), third = Card(form, 2);
            DataGridView grid = TestApp.Grid(form);
            // The watcher answers every dialog except the print mode form with OK. The mode form
            // is handled in steps over repeated callbacks, and Tag marks that its first step is
            // done.
            using (var watcher = new DialogWatcher(f =>
            {
                var mode = f as FormPrintSettings;
                if (mode == null)
                    return DialogResult.OK;
                // Change Printer (its print dialog is answered OK), then 2 copies and Print.
                if (mode.Tag == null)
                {
                    mode.Tag = "printer";
                    // The click is posted with BeginInvoke so the callback returns first. The
                    // printer dialog then opens from the mode form's own message loop, where the
                    // watcher answers it with OK.
                    mode.BeginInvoke(new Action(() => TestApp.Field<Button>(mode, "btnChangePrinter").PerformClick()));
                }
                else if (mode.OverwritePrinterSettings != null)
                {
                    TestApp.Field<NumericUpDown>(mode, "numericUpDownCopies").Value = 2;
                    TestApp.Field<Button>(mode, "btnPrint").PerformClick();
                }
                // Returning null leaves the form open; it closes only when its own Print button is
                // clicked.
                return null;
            }))
            {
                TestApp.Click(form, "toolStripPageSetup");
                // Page Setup was answered with OK, and the document's page settings are then
                // landscape.
                Assert.True(TestApp.Field<PrintDocument>(form, "pd").DefaultPageSettings.Landscape);
                grid.ClearSelection();
                grid.Rows[0].Selected = true;
                grid.Rows[2].Selected = true;
                // Captured before printing starts, so only PDFs written by this run are
                // considered.
                DateTime start = DateTime.Now;
                TestApp.Click(form, "printToolStripMenuItem");

                Assert.Equal(new[] { "Page Setup", "Print" }, watcher.Texts);
                // Each card's page also carries its magnetic stripe's track 2 (the record's id) for the driver.
                Func<Tuple<Bitmap[], string>, Bitmap[], int, bool> isCard = (document, card, id) => document.Item1.Length == 2 && Same(document.Item1[0], card[0])
                    && Same(document.Item1[1], card[1]) && document.Item2.Replace(" ", "").StartsWith("~2;" + id + "?");
                var printed = Printed(start, pdf => Tuple.Create(Pages(pdf), Text(pdf)),
                    documents => documents.Count(d => isCard(d, first, 1)) == 2 && documents.Count(d => isCard(d, third, 3)) == 2);
                Assert.Equal(2, printed.Count(d => isCard(d, first, 1)));
                Assert.Equal(2, printed.Count(d => isCard(d, third, 3)));
            }
            // Only records 1 and 3 gain a print date, and each has count 2 for its two copies;
            // records 2, 4 and 5 stay unstamped.
            Assert.Equal("1,1,2;2,0,;3,1,2;4,0,;5,0,", Rows(dir));
            Assert.Equal(new[] { "1 Completed", "3 Completed" }, Summary(form));
            Assert.Contains("Printing 2 cards, 2 copies", Status(form));
            Assert.Equal("Completed", Status(form).Last());
        });

        [Fact]
        public void PreviewShowsOneRecordsCardAndStampsNothing() => Test((form, dir) =>
        {
            int pages = 0;
            // Counts every page the print document draws, whether for a preview or a printer.
            TestApp.Field<PrintDocument>(form, "pd").PrintPage += (s, e) => pages++;
            DataGridView grid = TestApp.Grid(form);
            // A preview stays open until it has drawn two pages, the front and back; every other
            // dialog gets OK.
            using (var watcher = new DialogWatcher(f => f is PrintPreviewDialog && pages < 2 ? (DialogResult?)null : DialogResult.OK))
            {
                // Row 1 is added to the selection the grid already has, so more than one record is
                // selected and the preview is refused before drawing.
                grid.Rows[1].Selected = true;
                TestApp.Click(form, "toolStripButtonPrintPreview");
                Assert.Equal(0, pages);

                // With only row 1 selected the preview proceeds.
                grid.ClearSelection();
                grid.Rows[1].Selected = true;
                var time = Stopwatch.StartNew();
                TestApp.Click(form, "toolStripButtonPrintPreview");
                // No printer job comes of a preview, so nothing waits for one.
                Assert.InRange(time.Elapsed.TotalSeconds, 0, 15);

                // The recorded texts are the refusal message, then the Print Mode form, then the
                // preview window, whose text is empty.
                Assert.Equal(new[] { "Print Preview: Print preview is available only for single record selection. Please change your selection and try again", "Print Mode", "" }, watcher.Texts);
            }
            Assert.Equal(2, pages);
            // No record gains a print date or count from a preview, and no summary line is
            // written.
            Assert.Equal("1,0,;2,0,;3,0,;4,0,;5,0,", Rows(dir));
            Assert.Empty(Summary(form));
        });

        [Fact]
        public void PrintEpPrintsWithTheExternalDesignAndComesBackToTheProject() => Test((form, dir) =>
        {
            Assert.True(TestApp.Field<ToolStripItem>(form, "toolStripButtonPrintEP").Visible);
            var front = TestApp.Field<Control>(form, "currentWorkPanel");
            DateTime start = DateTime.Now;
            // F9 prints with the external design, and no dialog is expected.
            Assert.Empty(Press(Keys.F9));
            // The external design keeps the record it printed: drawn again, it is the printed page.
            object external = ((System.Collections.IDictionary)TestApp.Field<object>(form, "loadedProjects"))["people-ep.cdp"];
            Bitmap pass = ((DesignerControls.WorkPanel)external.GetType().GetProperty("Front").GetValue(external)).RenderCard(false);
            Func<Bitmap[], bool> isPass = d => d.Length == 1 && Same(d[0], pass);
            Assert.Contains(Printed(start, Pages, documents => documents.Any(isPass)), d => isPass(d));
            // Gold at (5,5) shows the rendered image is the external design's, not a blank panel.
            Assert.Equal(Color.Gold.ToArgb(), pass.GetPixel(5, 5).ToArgb());
            // After the run both the project path and the very same work panel object are back, so
            // the main project was not reloaded.
            Assert.Equal(Path.Combine(dir, "people.cdp"), TestApp.Field<string>(form, "currentProjectPath"));
            Assert.Same(front, TestApp.Field<Control>(form, "currentWorkPanel"));
            Assert.Equal("1 Completed", Summary(form).Single());
            // Only the first record is printed and stamped with count 1; the rest of the string is
            // not checked.
            Assert.StartsWith("1,1,1;2,0,", Rows(dir));
        }, dir => AddToProject(dir, "<PrintEPFilePath>people-ep.cdp</PrintEPFilePath>"));

        [Fact]
        public void CancellingDuringARunStopsItAtTheNextCardAndReportsItCancelled() => Test((form, dir) =>
        {
            int cards = 0;
            // PrintDocumentBegin fires once per card. On the second card, cancel is clicked and
            // the test pumps until the cancellation flag is set, up to 5 s, before letting that
            // card go on.
            form.PrintDocumentBegin += (s, e) =>
            {
                if (++cards < 2)
                    return;
                TestApp.Click(form, "cancelPrintingToolStripMenuItem");
                TestApp.Pump(() => TestApp.Field<bool>(form, "printCancellationPending"), 5000);
            };
            TestApp.Grid(form).SelectAll();
            // F4 prints all selected rows; the returned dialog texts are not checked.
            Press(Keys.F4);
            // The card being begun when cancel was pressed is reported Cancelled, and no later
            // card gets a summary line.
            Assert.Equal(new[] { "1 Completed", "2 Cancelled Print cancelled" }, Summary(form));
            Assert.Equal("Canceled", Status(form).Last());
            Assert.Equal("1,1,1;2,0,;3,0,;4,0,;5,0,", Rows(dir));
            // The grid is enabled again after a cancelled run.
            Assert.True(TestApp.Grid(form).Enabled);
        });

        [Fact]
        public void PrintingOnAPrinterThatIsNotInstalledFailsTheRowWithAnErrorBox() => Test((form, dir) =>
        {
            // The printer is gone from CUPS: Mono checks the name as it is set, and keeps it.
            try
            {
                // The catch lets the test go on whether or not the setter throws, since the name
                // is kept either way.
                TestApp.Field<PrintDocument>(form, "pd").PrinterSettings.PrinterName = "NoSuchCardPrinter";
            }
            catch (NullReferenceException)
            {
            }
            // The current row becomes record 2, so that is the record Fast Print sends.
            TestApp.Grid(form).CurrentCell = TestApp.Grid(form).Rows[1].Cells[1];
            using (var watcher = new DialogWatcher())
            {
                // Fast Print, as the menu and the print server call it, says the run failed.
                Assert.False(((UI.Common.ICardProductionApp)form).PrintFast());
                Assert.Equal(new[] { "Print Error: Error occuried while printing: Settings to access printer 'NoSuchCardPrinter' are not valid." }, watcher.Texts);
            }
            // The failure is written on the row's RowError as well as in the error box and the
            // summary.
            Assert.Contains("NoSuchCardPrinter", TestApp.Records(form).Rows[1].RowError);
            Assert.Equal("2 Failed Settings to access printer 'NoSuchCardPrinter' are not valid.", Summary(form).Single());
            // No record is stamped when the printer cannot be reached.
            Assert.Equal("1,0,;2,0,;3,0,;4,0,;5,0,", Rows(dir));
        });

        [Fact]
        public void RowsToPrintFollowTheModeChosenInThePrintModeDialog() => Test((form, dir) =>
        {
            DataGridView grid = TestApp.Grid(form);
            // The current row is record 4 and record 2 is selected as well.
            grid.CurrentCell = grid.Rows[3].Cells[1];
            grid.Rows[1].Selected = true;
            // A fresh mode dialog is put in the form's private field so CollectRowsToPrint reads
            // its options without showing it. The method is invoked by reflection and the Id cell
            // of each returned row is read.
            var dialog = new FormPrintSettings(TestApp.Field<PrintDocument>(form, "pd"));
            const System.Reflection.BindingFlags own = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            typeof(FormMain).GetField("printSettingsDialog", own).SetValue(form, dialog);
            Func<string> rows = () => string.Join(",", ((DataGridViewRow[])typeof(FormMain).GetMethod("CollectRowsToPrint", own).Invoke(form, null)).Select(row => row.Cells["Id"].Value));

            dialog.PrintCurrentRowOnly = true;
            Assert.Equal("4", rows());
            dialog.PrintSelected = true;
            // The current row comes first, then the other selected rows.
            Assert.Equal("4,2", rows());
            // All rows (one by one): every record, not the grid's new-row line.
            TestApp.Field<RadioButton>(dialog, "rbtnAll").Checked = true;
            Assert.Equal("1,2,3,4,5", rows());
            TestApp.Field<RadioButton>(dialog, "radioButton1").Checked = true;
            // The range is by row number; a To past the last record stops at record 5, and a From
            // above To gives no rows at all.
            TestApp.Field<NumericUpDown>(dialog, "numericFrom").Value = 2;
            TestApp.Field<NumericUpDown>(dialog, "numericTo").Value = 6;
            Assert.Equal("2,3,4,5", rows());
            TestApp.Field<NumericUpDown>(dialog, "numericFrom").Value = 5;
            TestApp.Field<NumericUpDown>(dialog, "numericTo").Value = 4;
            Assert.Equal("", rows());
        });

        [Fact]
        public void ThePrintModeDialogKeepsItsCopiesForgetsAResetProjectAndUnchecksAForbiddenEncoding() => Test((form, dir) =>
        {
            var designs = new BLM.MultiDesignProject();
            designs.Open(Path.Combine(dir, "people.mds"));
            // Copies is set before the dialog is shown; the assertion checks that the value
            // survives as given.
            var dialog = new FormPrintSettings(TestApp.Field<PrintDocument>(form, "pd")) { Copies = 3, MagneticStripeEnabled = true, MultiDesignProject = designs };
            Assert.Equal(3, dialog.Copies);

            // The machine's printing security forbids the magnetic stripe, which the dialog checks by default.
            Common.RegistrySettingsProvider.SaveKeyValue("PrintingSecurity", "MagneticField", "False", Common.RegistrySettingsProvider.SettingsLevel.HKEY_LOCAL_MACHINE);
            string chosen = null;
            int ticks = 0;
            try
            {
                // Change Project picks the staff design; the reset then forgets it.
                using (new DialogWatcher(f =>
                {
                    // The project picker gets "Staff" typed into its one combo box and is answered
                    // with OK.
                    if (f is Common.FormSelectString)
                    {
                        f.Controls.OfType<ComboBox>().Single().Text = "Staff";
                        return DialogResult.OK;
                    }
                    // On the first callback for the mode dialog, Change Project is posted so it
                    // runs after the callback returns. Later callbacks leave the dialog open until
                    // a project has been chosen or 50 callbacks have passed.
                    if (ticks++ == 0)
                        f.BeginInvoke((Action)TestApp.Field<Button>(f, "buttonChangeProject").PerformClick);
                    if (dialog.SelectedProjectPath == null && ticks < 50)
                        return null;
                    // The chosen path is kept before the reset clears it, so both can be asserted.
                    chosen = dialog.SelectedProjectPath;
                    dialog.ResetOverwriteProject();
                    return DialogResult.OK;
                }))
                {
                    dialog.ShowDialog(form);
                }
            }
            finally
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(Common.RegistrySettingsProvider.RootKey + @"\PrintingSecurity");
            }
            Assert.Equal(Path.Combine(dir, "staff.cdp"), chosen);
            Assert.Null(dialog.SelectedProjectPath);
            // Although MagneticStripeEnabled was set, the stripe is unchecked because the
            // machine's security setting forbids it.
            Assert.False(dialog.MagneticStripeChecked);
        });

        /// <summary>The proximity reader of the card printer, fed with the serials of the cards to come.</summary>
        private class Reader : IInetPlugin
        {
            /// <summary>
            /// Serials are handed out in queue order, one per card read.
            /// </summary>
            public readonly Queue<string> Cards = new Queue<string>();

            public string ReadSerial(string printerName, string serialPortName, FargoCardType cardType, int readyTimeout)
            {
                // An empty queue throws TimeoutException, which is how the test makes the program
                // see a reader timeout.
                if (Cards.Count == 0)
                    throw new TimeoutException();
                return Cards.Dequeue();
            }

            public void Eject(string printerName)
            {
            }
        }

        [Fact]
        public void AReaderTimeOutAsksWhatToDoAndEachSerialIsStoredInDecimalAndInHexWithParity() => Test((form, dir) =>
        {
            var reader = new Reader();
            // The InetPlugin property is set by reflection on the form's own plugin loader, so
            // printing reads serials from this reader.
            typeof(PluginsLoader).GetProperty("InetPlugin").SetValue(TestApp.Field<PluginsLoader>(form, "pluginsLoader"), reader);
            TestApp.Grid(form).Rows[1].Selected = true;
            using (var watcher = new DialogWatcher(f =>
            {
                // Only the printer retry window is handled specially; any other dialog is answered
                // with OK.
                if (!(f is FormPrinterRetry))
                    return DialogResult.OK;
                // The cards arrive while the operator keeps waiting; bit 31 alone is odd parity, bits 31 and 30 even.
                reader.Cards.Enqueue("FF80000001");
                reader.Cards.Enqueue("FFC0000001");
                // Cards are queued before Wait is clicked, so the next reads succeed. The callback
                // returns null and leaves the window's outcome to that click.
                TestApp.Field<Button>(f, "waitButton").PerformClick();
                return null;
            }))
            {
                // Rows 0 and 1 end up printed, and the two queued serials go to them in order.
                Key(Keys.F4);
                Assert.Empty(watcher.Texts);
            }
            Assert.Equal(new[] { "1 Completed", "2 Completed" }, Summary(form));
            // The expected decimal values are the eight hex digits after the serial's first two:
            // 80000001 is 2147483649 and C0000001 is 3221225473. Record 3 has neither column set.
            Assert.StartsWith("2147483649,180000001;3221225473,C0000001;,;", Rows(dir, "CardNumber, CardHex"));
        }, dir =>
        {
            TestApp.Query(dir, "ALTER TABLE People ADD COLUMN CardNumber TEXT");
            TestApp.Query(dir, "ALTER TABLE People ADD COLUMN CardHex TEXT");
            // SNStart 3 and SNLength 8 select the part of the serial the test expects. With parity
            // checking on, the serial goes to CardNumber and the hex form to CardHex.
            AddToProject(dir, "<InetPluginSettings><![CDATA[<InetPlugSettings><Enabled>true</Enabled><CardType>Prox</CardType><SNStart>3</SNStart><SNLength>8</SNLength>"
                + "<UpdateColumn1>CardNumber</UpdateColumn1><CustRowTo>CardHex</CustRowTo><CustFieldNum></CustFieldNum><IsParityCheck>true</IsParityCheck></InetPlugSettings>]]></InetPluginSettings>");
        });

        [Fact]
        public void AReaderWithOnlyASubNumberColumnStoresThePartOfTheSerialAsked() => Test((form, dir) =>
        {
            var reader = new Reader();
            reader.Cards.Enqueue("FF0001E240");
            typeof(PluginsLoader).GetProperty("InetPlugin").SetValue(TestApp.Field<PluginsLoader>(form, "pluginsLoader"), reader);
            Assert.Empty(Press(Keys.F4));
            Assert.Equal("1 Completed", Summary(form).Single());
            // From FF0001E240 the serial part 0001E240 is 123456 in decimal, and the sub number's
            // start 1 and length 4 give 1234. Only record 1 is printed.
            Assert.Equal("1234;;;;", Rows(dir, "CardNumber"));
        }, dir =>
        {
            TestApp.Query(dir, "ALTER TABLE People ADD COLUMN CardNumber TEXT");
            AddToProject(dir, "<InetPluginSettings><![CDATA[<InetPlugSettings><Enabled>true</Enabled><CardType>Prox</CardType><SNStart>3</SNStart><SNLength>8</SNLength>"
                + "<EnableSubNumber>true</EnableSubNumber><SubNumberColumn>CardNumber</SubNumberColumn><SubNumberStart>1</SubNumberStart><SubNumberLength>4</SubNumberLength></InetPlugSettings>]]></InetPluginSettings>");
        });

        [Fact]
        public void AnExternalDesignThatFailsToLoadFailsTheSameWayEachTime() => Test((form, dir) =>
        {
            // F9 is pressed twice with the same broken external design, and neither press may show
            // a dialog.
            Assert.Empty(Press(Keys.F9));
            Assert.Empty(Press(Keys.F9));
            // Each time the design fails before any card, and no card is tried on a half-loaded design.
            Assert.Empty(Summary(form));
            // Each run announces one card and then stops, with no summary line for either run.
            Assert.Equal(new[] { "Printing 1 cards, 1 copies", "Printing 1 cards, 1 copies" }, Status(form));
        }, dir =>
        {
            AddToProject(dir, "<PrintEPFilePath>people-ep.cdp</PrintEPFilePath>");
            string ep = Path.Combine(dir, "people-ep.cdp");
            // The self-closing tag becomes an unclosed opening tag, so the external project file
            // is no longer well-formed XML.
            File.WriteAllText(ep, File.ReadAllText(ep).Replace("<DataSourceProperties />", "<DataSourceProperties>"));
        });

        [Fact]
        public void TheProjectsEncodersWriteEachCardAndDataThatDoesNotFitFailsItsRow() => Test((form, dir) =>
        {
            TestApp.Grid(form).Rows[1].Selected = true;
            // Record 2's FirstName is 19 characters, longer than the 16-byte block, so only record
            // 2 fails. The current row, record 1, is printed and stamped.
            Assert.Equal(new[] { "Print Error: Error occuried while printing: FirstName does not fit in a 16-byte Mifare block" }, Press(Keys.F4));
            Assert.Equal(new[] { "1 Completed", "2 Failed FirstName does not fit in a 16-byte Mifare block" }, Summary(form));
            // Assert.Subset only requires these lines to be among the status lines, in any order;
            // other lines may appear too.
            Assert.Subset(new HashSet<string>(Status(form)), new HashSet<string> { "EM card encoded on CardPrinter: 0000000001", "NFC tag encoded on CardPrinter: Staff",
                "Mifare block 4 encoded on CardPrinter with key FFFFFFFFFFFF: 44616E61000000000000000000000000", "EM card encoded on CardPrinter: 0000000002" });
            Assert.Equal("1,1,1;2,0,;3,0,;4,0,;5,0,", Rows(dir));
        }, dir =>
        {
            AddToProject(dir, "<EMPluginSettings><![CDATA[<EMPlugSettings><Enabled>true</Enabled><FieldName>Id</FieldName></EMPlugSettings>]]></EMPluginSettings>"
                + "<MifarePluginSettings><![CDATA[<MifarePlugSettings><Enabled>true</Enabled><Blocks><Item><Block>4</Block><FieldName>FirstName</FieldName></Item></Blocks></MifarePlugSettings>]]></MifarePluginSettings>"
                + "<NfcPluginSettings><![CDATA[<NfcPlugSettings><Enabled>true</Enabled><FieldName>Kind</FieldName></NfcPlugSettings>]]></NfcPluginSettings>");
            // Only record 2 gets the long name; the other records keep theirs.
            TestApp.Query(dir, "UPDATE People SET FirstName = 'Avi-Avraham-Avinoam' WHERE Id = 2");
        });

        // The sample's card, less its bar code and photo and with a mark of the test for the company's
        // name, made a badge design: two badges across, three down. (Mono's printer graphics misplace
        // text drawn in a box, so the names on the sheet are not read.)
        private static readonly string mark = "B" + Guid.NewGuid().ToString("N").Substring(0, 6);

        [Fact]
        public void ABadgeProjectPrintsTheSelectedRecordsAsOneSheetOfBadges() => Test((form, dir) =>
        {
            TestApp.Grid(form).SelectAll();
            DateTime start = DateTime.Now;
            Assert.Empty(Press(Keys.F4));
            // Single requires exactly one PDF from this run to contain the mark.
            string sheet = Printed(start, Text, texts => texts.Any(t => t.Contains(mark))).Single(t => t.Contains(mark));
            // Splitting on the mark yields one more piece than there are marks, so five marks mean
            // all five selected records are on the sheet.
            Assert.Equal(5, sheet.Split(new[] { mark }, StringSplitOptions.None).Length - 1);
            // pdftotext ends each page with a form feed, so a single form feed means the five
            // badges fit on one page.
            Assert.Equal(1, sheet.Count(c => c == '\f'));
            // The card preview's refresh is as it was before the run.
            Assert.Equal(0, TestApp.Field<int>(form, "ignoreUpdatePreview"));
        }, Badges, "badges.cdp");

        [Fact]
        public void ABadgeSheetPrintedFromItsPreviewHoldsTheBadges() => Test((form, dir) =>
        {
            TestApp.Grid(form).SelectAll();
            DateTime start = DateTime.Now;
            using (new DialogWatcher(f =>
            {
                if (!(f is PrintPreviewDialog))
                    return DialogResult.OK;
                // The preview draws the document, then its Print button prints it (Mono's button only
                // writes a line).
                PrintDocument document = ((PrintPreviewDialog)f).Document;
                // The document is first drawn through a preview controller, then printed for real
                // through a standard controller, and the dialog is answered with OK.
                document.PrintController = new PreviewPrintController();
                document.Print();
                document.PrintController = new StandardPrintController();
                document.Print();
                return DialogResult.OK;
            }))
            {
                TestApp.Click(form, "toolStripButtonPrintPreview");
            }
            // A missing sheet becomes an empty string, so the count assertion reports the failure
            // instead of FirstOrDefault throwing.
            string sheet = Printed(start, Text, texts => texts.Any(t => t.Contains(mark))).FirstOrDefault(t => t.Contains(mark)) ?? "";
            Assert.Equal(5, sheet.Split(new[] { mark }, StringSplitOptions.None).Length - 1);
        }, Badges, "badges.cdp");

        private static void Badges(string dir)
        {
            // The badge project is derived from the copy's people.cdp and saved next to it as
            // badges.cdp.
            XDocument project = XDocument.Load(Path.Combine(dir, "people.cdp"));
            // The array is taken before anything is removed, so its indices follow the panel's
            // original child order.
            XElement[] front = project.Root.Element("FrontPanel").Elements().ToArray();
            // Every label control is kept, and of the other controls only the first stays.
            front.Where(c => !((string)c.Attribute("type")).EndsWith("LabelControl")).Skip(1).Remove();
            // The badge layout is added to the panel's first child: two across and three down.
            front[0].Add(new XElement("IsBadge", "true"), new XElement("BadgeCountX", 2), new XElement("BadgeCountY", 3));
            // The mark replaces the text of the panel's second child, so each badge printed
            // carries it.
            front[1].Element("Text").Value = mark;
            project.Save(Path.Combine(dir, "badges.cdp"));
        }
    }
}
