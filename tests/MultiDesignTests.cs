/*
 * Opens multi-design projects, in which each record is shown and printed on one of several card
 * designs chosen from a field of the record. The tests check the design shown, the row errors, the
 * printed cards, the saved settings and the values stamped back into the database. OpenMds opens a
 * project on a fresh copy of the sample, Design reads the heading of the card shown, and Front
 * with Pixels turns a preview into an array of ARGB values. Printed cards are found by comparing
 * those arrays with the first page image of each new PDF that Pdfs lists, collected by Printed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Common;
using Xunit;

namespace CardProduction.Tests
{
    /// <summary>Multi-design projects: the sample's people.mds (by Kind) and ages.mds (by BirthDate).</summary>
    public class MultiDesignTests
    {
        /// <summary>Opens a copy of a sample .mds as the recent list and Reload do; before that, runs the SQL on the copy's database.</summary>
        private static FormMain OpenMds(out string dir, string mds, string sql = null, Action<string> prepare = null)
        {
            // Each call gets its own copy, so database edits and saved files leave the sample and
            // the other tests untouched.
            dir = TestApp.CopySample();
            // The copy becomes the working directory before the program starts, so relative paths
            // resolve into it.
            Directory.SetCurrentDirectory(dir);
            // The SQL runs before the program starts, so the program loads the changed data.
            if (sql != null) TestApp.Query(dir, sql);
            prepare?.Invoke(dir);
            FormMain form = TestApp.Start();
            // LoadProject is private, so it is invoked through reflection; it returns whether the
            // project opened.
            MethodInfo load = typeof(FormMain).GetMethod("LoadProject", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True((bool)load.Invoke(form, new object[] { Path.Combine(dir, mds) }));
            TestApp.WaitForRecords(form);
            return form;
        }

        /// <summary>The heading of the card design shown for the current record; null when none.</summary>
        private static string Design(FormMain form)
        {
            // currentWorkPanel is null when no design applies to the current record.
            Control panel = TestApp.Field<Control>(form, "currentWorkPanel");
            // First throws if a panel exists but none of its children has the heading prefix.
            return panel?.Controls.Cast<Control>().First(c => c.Text.StartsWith("ACME ")).Text;
        }

        private static void MoveTo(FormMain form, int row)
        {
            DataGridView grid = TestApp.Grid(form);
            grid.CurrentCell = grid.Rows[row].Cells["FirstName"];
            // The condition is never true, so this always pumps for the full 200 ms, giving the
            // program time to react to the move.
            TestApp.Pump(() => false, 200);
        }

        /// <summary>Prints the selected rows (else the current one) through the Print Mode dialog; the answer may work the dialogs first.</summary>
        private static void Print(FormMain form, Func<Form, DialogResult?> answer = null)
        {
            using (new DialogWatcher(answer ?? (f => DialogResult.OK)))
            {
                TestApp.Click(form, "printToolStripMenuItem");
            }
        }

        /// <summary>The front of the current record's card as the program draws it.</summary>
        private static int[] Front(FormMain form, int row)
        {
            MoveTo(form, row);
            // The cast to ICardProductionApp reaches GetCardPreview, whose first image is the
            // front of the card.
            return Pixels(((UI.Common.ICardProductionApp)form).GetCardPreview()[0]);
        }

        private static int[] Pixels(Image image)
        {
            using (var bitmap = new Bitmap(image))
            {
                // Locking in 32bpp ARGB converts any source format, so arrays from previews and
                // from printed PNGs compare value by value; rows of that format have no padding,
                // so a 2×3 image gives six ints.
                BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var pixels = new int[bitmap.Width * bitmap.Height];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                bitmap.UnlockBits(data);
                return pixels;
            }
        }

        /// <summary>The documents CUPS-PDF has printed so far (PDFs in ~/PDF).</summary>
        private static string[] Pdfs() => PrintTests.PdfFolder().GetFiles("*.pdf").Select(f => f.FullName).ToArray();

        /// <summary>
        /// The card fronts printed since the documents given that are the test's own (others print
        /// at the same time), once there are that many.
        /// </summary>
        private static int[][] Printed(string[] before, Func<int[], bool> own, int count)
        {
            // Fronts already extracted, keyed by PDF path, kept across pump rounds so that each
            // file is converted only once.
            var fronts = new Dictionary<string, int[]>();
            TestApp.Pump(() =>
            {
                // PDFs that existed before the print, and those already converted, are skipped.
                foreach (string pdf in Pdfs().Except(before).Where(f => !fronts.ContainsKey(f)))
                {
                    // A unique prefix keeps the image files of runs happening at the same time
                    // apart.
                    string prefix = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                    // pdfimages writes the images of page 1 only as PNG files, and the first one
                    // is named prefix-000.png.
                    Process.Start("pdfimages", "-f 1 -l 1 -png \"" + pdf + "\" " + prefix).WaitForExit();
                    // A PDF that is still being written may yield no image; it is not recorded, so
                    // the next round tries it again.
                    if (File.Exists(prefix + "-000.png")) fronts[pdf] = Pixels(Image.FromFile(prefix + "-000.png"));
                }
                // Done once enough fronts pass the test's own check; Pump gives up after 30
                // seconds, and the caller then asserts on whatever was found.
                return fronts.Values.Count(own) >= count;
            }, 30000);
            return fronts.Values.Where(own).ToArray();
        }

        [Fact]
        public void EachRecordShowsAndPrintsTheDesignOfItsKind()
        {
            TestApp.Run(() =>
            {
                // A random six-character suffix on every last name makes this run's cards differ
                // from any other test's; record 5 loses its photo.
                FormMain form = OpenMds(out string dir, "people.mds",
                    "UPDATE People SET LastName = LastName || '-" + Guid.NewGuid().ToString("N").Substring(0, 6) + "', Photo = CASE Id WHEN 5 THEN NULL ELSE Photo END");
                try
                {
                    Assert.Equal(5, TestApp.Records(form).Rows.Count);
                    Assert.StartsWith("Card Production - MultiDesign Project people ", form.Text);
                    Assert.Equal("ACME STAFF", Design(form));
                    // The preview window is opened here and must still be visible after moving to
                    // the next record.
                    TestApp.Click(form, "toolStripMenuItemShowPreviewWindow");
                    TestApp.Click(form, "bindingNavigatorMoveNextItem");
                    Assert.Equal("ACME STUDENT", Design(form));
                    // An empty RowError shows that a design was found for the student record.
                    Assert.Equal("", TestApp.Records(form).Rows[1].RowError);
                    Assert.True(TestApp.Field<Form>(form, "previewWindow").Visible);

                    // Visitor maps to no design: no card, and the row tells why (Tamar's photo file is
                    // missing, an error that would take the row's place).
                    MoveTo(form, 4);
                    Assert.Null(Design(form));
                    Assert.Equal("Multi Design value is not valid", TestApp.Records(form).Rows[4].RowError);
                    // The grid shows the row error only after a refresh, so Pump waits for it.
                    Assert.True(TestApp.Pump(() => TestApp.Grid(form).Rows[4].ErrorText != ""));

                    // Previews of the first two records, taken before printing, are the fronts the
                    // printer is expected to produce.
                    int[] dana = Front(form, 0), avi = Front(form, 1);
                    string[] before = Pdfs();
                    TestApp.Grid(form).Rows[0].Selected = true;
                    Print(form);
                    // Two cards are expected, one matching each preview; other tests' cards cannot
                    // match because of the unique last names.
                    int[][] cards = Printed(before, f => f.SequenceEqual(dana) || f.SequenceEqual(avi), 2);
                    Assert.Single(cards, f => f.SequenceEqual(dana));
                    Assert.Single(cards, f => f.SequenceEqual(avi));

                    // Change Project in the Print Mode dialog: the student prints on the staff design.
                    before = Pdfs();
                    // With nothing selected, only the current record, the student, is printed.
                    TestApp.Grid(form).ClearSelection();
                    bool asked = false;
                    Print(form, f =>
                    {
                        // The project picker gets Staff as the design to print on.
                        if (f is FormSelectString) f.Controls.OfType<ComboBox>().Single().Text = "Staff";
                        // Once a project has been chosen, the settings dialog is answered with OK,
                        // as are all other forms.
                        if (!(f is FormPrintSettings settings) || settings.OverwriteProject != null) return DialogResult.OK;
                        // The first time, Change Project is clicked from the message loop, and the
                        // null return keeps the dialog open for that click.
                        if (!asked) f.BeginInvoke((Action)TestApp.Field<Button>(f, "buttonChangeProject").PerformClick);
                        asked = true;
                        return null;
                    });
                    // Known by the staff design's background in the corner, which the student's is not.
                    int corner = dana.Length - 5;
                    // The check only means something if the two designs differ at that pixel.
                    Assert.NotEqual(dana[corner], avi[corner]);
                    // Exactly one new front must have the staff size and the staff corner colour.
                    Assert.Single(Printed(before, f => f.Length == dana.Length && f[corner] == dana[corner], 1));
                    // The override applies only to that print, so the design shown stays the
                    // student's.
                    Assert.Equal("ACME STUDENT", Design(form));
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void SaveSettingsWritesThePrimaryDesignsFileAndLeavesTheOthers()
        {
            TestApp.Run(() =>
            {
                FormMain form = OpenMds(out string dir, "people.mds");
                try
                {
                    // Read first to prove that saving leaves the student design's file unchanged.
                    string student = File.ReadAllText(Path.Combine(dir, "student.cdp"));
                    MoveTo(form, 1);
                    Assert.Equal("ACME STUDENT", Design(form));
                    // The current record is a student, yet the new width is saved to staff.cdp,
                    // the primary design's file.
                    TestApp.Grid(form).Columns["FirstName"].Width = 180;
                    TestApp.Click(form, "saveToolStripMenuItem");
                    Assert.Equal(student, File.ReadAllText(Path.Combine(dir, "student.cdp")));
                    var staff = new System.Xml.XmlDocument();
                    staff.Load(Path.Combine(dir, "staff.cdp"));
                    // The widths are stored as text that holds item markup, so InnerText contains
                    // the Item element literally.
                    Assert.Contains("<Item key=\"FirstName\">180</Item>", staff.SelectSingleNode("/Project/Settings/ColumnsWidths").InnerText);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void PrintEpGoesOnWhenTheOperatorMovesToAnotherRecordMeanwhile()
        {
            TestApp.Run(() =>
            {
                FormMain form = OpenMds(out string dir, "people.mds", prepare: d =>
                {
                    string staff = Path.Combine(d, "staff.cdp");
                    // Adds a PrintEPFilePath element to the staff design before the program
                    // starts.
                    File.WriteAllText(staff, File.ReadAllText(staff).Replace("</Project>", "<PrintEPFilePath>people-ep.cdp</PrintEPFilePath></Project>"));
                });
                try
                {
                    TestApp.Grid(form).Rows[1].Selected = true;
                    // Created without using so that it can be disposed, and its texts checked,
                    // once the print has returned.
                    var watcher = new DialogWatcher();
                    // The operator moves to the next record while the first card prints.
                    bool moved = false;
                    // The handler moves only once, on the first PrintDocumentBegin, while that
                    // card is being printed.
                    form.PrintDocumentBegin += (s, e) => { if (!moved) TestApp.Click(form, "bindingNavigatorMoveNextItem"); moved = true; };
                    TestApp.Click(form, "toolStripButtonPrintEP");
                    watcher.Dispose();
                    // No dialog or message box appeared during the print.
                    Assert.Empty(watcher.Texts);
                    // The second column of each summary row holds that row's status.
                    var summary = TestApp.Field<ListView>(TestApp.Field<FormPrintSummary>(form, "formPrintSummary"), "listRows");
                    Assert.Equal(new[] { "Completed", "Completed" }, summary.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
                    Assert.Equal("ACME STAFF", Design(form));
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void AgeBasedProjectPicksTheDesignByAgeAndStampsTheCardName()
        {
            TestApp.Run(() =>
            {
                // Born exactly 18 years before today, with the time written in the same form as
                // the stored values.
                string adult = DateTime.Today.AddYears(-18).ToString("yyyy-MM-dd 00:00:00");
                // One day later: this person turns 18 tomorrow and so still counts as a child.
                string child = DateTime.Today.AddYears(-18).AddDays(1).ToString("yyyy-MM-dd 00:00:00");
                FormMain form = OpenMds(out string dir, "ages.mds",
                    "UPDATE People SET BirthDate = CASE Id WHEN 1 THEN '" + adult + "' WHEN 2 THEN '" + child + "' WHEN 3 THEN NULL ELSE BirthDate END");
                try
                {
                    Assert.Equal("ACME STAFF", Design(form));
                    TestApp.Click(form, "bindingNavigatorMoveNextItem");
                    Assert.Equal("ACME STUDENT", Design(form));
                    TestApp.Click(form, "bindingNavigatorMoveNextItem");
                    Assert.Null(Design(form));
                    Assert.Equal("Multi Design value is not valid", TestApp.Records(form).Rows[2].RowError);

                    MoveTo(form, 1);
                    // Prints with the child record current.
                    Print(form);
                    // Printing stamps the design's card name into the record only later, so the
                    // query is retried.
                    Assert.True(TestApp.Pump(() => TestApp.Query(dir, "SELECT CardName FROM People WHERE Id = 2").Rows[0][0] as string == "Child card"));
                    // The adult record was not printed, so its CardName stays null.
                    Assert.Equal(DBNull.Value, TestApp.Query(dir, "SELECT CardName FROM People WHERE Id = 1").Rows[0][0]);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }
    }
}
