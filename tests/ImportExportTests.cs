/*
 * Drives the program's export and import commands end to end on a fresh copy of the sample
 * project, then checks the files written, the database and the grid. Each test clicks a menu or
 * toolbar item by name through Export or Import. A DialogWatcher passes every form that opens to
 * Answer, which fills the Save As dialog, sets up the export or import window and queues a click
 * on its accept button. The message texts collected meanwhile come back for assertions, and files
 * are read back with File, NPOI and SQL queries on the copy.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DataImportExport;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace CardProduction.Tests
{
    /// <summary>Data > Export, Quick Export, the Export button and Import, on a copy of the sample project.</summary>
    public class ImportExportTests
    {
        /// <summary>
        /// One-based positions in the Save As file type list; Answer selects index type - 1, so Csv
        /// picks the third entry. Zero is passed only with a null file, which cancels the dialog
        /// before the type is used.
        /// </summary>
        private const int Xls = 1, Csv = 3, Prn = 5, Mdb = 6;

        [Fact]
        public void DataExportWritesTheChosenFieldsOfEveryRecordAndMarksThemExported()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                try
                {
                    string file = Path.Combine(dir, "people.csv");
                    // Exactly these three fields are checked, and each exported record is marked
                    // by setting the window's last combo box to Exported.
                    string[] texts = Export(form, "exportDataToExcelToolStripMenuItem", file, Csv, w =>
                    {
                        ChooseFields(w, "FirstName", "LastName", "Kind");
                        w.Controls.OfType<CheckBox>().Single(c => c.Text.StartsWith("Mark")).Checked = true;
                        w.Controls.OfType<ComboBox>().Last().SelectedItem = "Exported";
                    });

                    Assert.Equal(new[] { "Export: 5 records exported to " + file + "." }, texts);
                    // A header of the chosen field names, then one unquoted line per record, since
                    // none of these values needs quoting.
                    Assert.Equal(new[] { "FirstName,LastName,Kind", "Dana,Cohen,Staff", "Avi,Levi,Student", "Noa,Mizrahi,Staff", "Yoni,Peretz,Student", "Tamar,Shalev,Visitor" },
                        File.ReadAllLines(file));
                    // The marking is checked in the database itself: no People row may keep a null
                    // Exported value.
                    Assert.Equal(0, TestApp.Query(dir, "SELECT Id FROM People WHERE Exported IS NULL").Rows.Count);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void ExportButtonWritesOnlyTheSelectedRecordsToXls()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                try
                {
                    DataGridView grid = TestApp.Grid(form);
                    // Clearing first leaves only rows 3 and 1 selected; the sheet lists them in
                    // grid order, row 1 first.
                    grid.ClearSelection();
                    grid.Rows[3].Selected = grid.Rows[1].Selected = true;
                    string file = Path.Combine(dir, "people.xls");
                    Export(form, "exportToolStripMenuItem", file, Xls, w => w.Controls.OfType<RadioButton>().Single(r => r.Text.StartsWith("Selected")).Checked = true);

                    ISheet sheet;
                    using (FileStream stream = File.OpenRead(file))
                    {
                        sheet = new HSSFWorkbook(stream).GetSheetAt(0);
                    }
                    // LastRowNum is zero based: row 0 holds the headers and rows 1 and 2 hold the
                    // two selected records.
                    Assert.Equal(2, sheet.LastRowNum);
                    // With no field choice made, the header row matches the grid's column names in
                    // order.
                    Assert.Equal(grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name), sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
                    Assert.Equal(new[] { "Avi", "Yoni" }, new[] { sheet.GetRow(1), sheet.GetRow(2) }.Select(r => r.GetCell(1).StringCellValue));
                    // Column 0 is the Id, stored as a number cell, so the exported records are
                    // those with Ids 2 and 4.
                    Assert.Equal(new[] { 2.0, 4.0 }, new[] { sheet.GetRow(1), sheet.GetRow(2) }.Select(r => r.GetCell(0).NumericCellValue));
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void QuickExportReusesTheLastFileWithoutAskingAlsoAfterReopeningTheProject()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                string file = Path.Combine(dir, "people.csv");
                try
                {
                    // The first export fixes the file, the CSV type and two fields; quick export
                    // must reuse all three.
                    Export(form, "exportDataToExcelToolStripMenuItem", file, Csv, w => ChooseFields(w, "Id", "LastName"));
                    // Overwriting with a single line lets the line count prove that the file was
                    // written again.
                    File.WriteAllText(file, "old");
                    // A null file makes Answer cancel any Save As, so the success message proves
                    // nothing was asked; six lines are the header plus five records.
                    Assert.Equal(new[] { "Export: 5 records exported to " + file + "." }, Export(form, "quickExportDataMenuItem", null, 0, null));
                    Assert.Equal(6, File.ReadAllLines(file).Length);
                }
                finally
                {
                    TestApp.Close(form);
                }

                // The options are kept in the project file: the reopened project's Export button,
                // double clicked with quick export as the project's default action, writes the same file.
                form = TestApp.Start();
                try
                {
                    // A newly started program loads the people.cdp from the first part, so the
                    // export options can only come from that file.
                    Assert.True(form.LoadSingleProject(Path.Combine(dir, "people.cdp"), false, null, false));
                    TestApp.WaitForRecords(form);
                    form.CurrentProjectSettings.DefaultExportActionIsQuickExport.Set(true);
                    File.WriteAllText(file, "old");
                    using (var watcher = new DialogWatcher(f => Answer(f, null, 0, null)))
                    {
                        ToolStripItem button = TestApp.Field<ToolStripItem>(form, "toolStripDropDownButtonExport");
                        // ToolStripItem.OnDoubleClick is protected, so it is invoked through
                        // reflection to raise the double click.
                        typeof(ToolStripItem).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
                        Assert.Equal(new[] { "Export: 5 records exported to " + file + "." }, watcher.Texts);
                    }
                    // The header proves that the field choice from the first part was restored
                    // with the project.
                    Assert.Equal("Id,LastName", File.ReadLines(file).First());
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void ExportFollowsTheFormatRulesAndRefusesTypesItCannotWrite()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                try
                {
                    // The edits change only the loaded records in memory, and the exports below
                    // write these changed values.
                    DataRow dana = TestApp.Records(form).Rows[0];
                    // A leading space, an embedded comma and embedded quotes each force CSV
                    // quoting.
                    dana["FirstName"] = " Dana";
                    dana["LastName"] = "Cohen, \"Jr\"";
                    string csv = Path.Combine(dir, "people.csv"), prn = Path.Combine(dir, "people.prn"), mdb = Path.Combine(dir, "people.mdb");

                    Export(form, "exportDataToExcelToolStripMenuItem", csv, Csv, w => ChooseFields(w, "Id", "FirstName", "LastName"));
                    // Id stays bare, the name with a leading space is quoted, and the last name is
                    // quoted with each inner quote doubled.
                    Assert.Equal("1,\" Dana\",\"Cohen, \"\"Jr\"\"\"", File.ReadAllLines(csv)[1]);

                    // A null choose leaves the field choice of the previous export, so the PRN has
                    // the same three columns.
                    Export(form, "exportDataToExcelToolStripMenuItem", prn, Prn, null);
                    // Each column except the last is padded to a fixed width, here 2 for Id and 9
                    // for FirstName, followed by one space, with no quoting: the five-character
                    // first name gets four pad spaces plus the separator.
                    Assert.Equal(new[] { "Id FirstName LastName", "1   Dana     Cohen, \"Jr\"", "2  Avi       Levi" }, File.ReadLines(prn).Take(3));

                    // The .mdb entry can be chosen in the list, but the export is refused with a
                    // message.
                    string[] texts = Export(form, "exportDataToExcelToolStripMenuItem", mdb, Mdb, null);
                    Assert.Contains("Files of type .mdb cannot be written here", texts[0]);
                    Assert.False(File.Exists(mdb));
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void ImportAddsTheRecordsOfACsvFileAndTheGridShowsThem()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                try
                {
                    string file = Path.Combine(dir, "new.csv");
                    // Three records: the second has a quoted two-word last name and an empty
                    // BirthDate, and the others have ISO dates.
                    File.WriteAllText(file, "FirstName,LastName,Kind,BirthDate\r\nRina,Katz,Staff,1991-03-04\r\nOmer,\"Ben David\",Student,\r\nLior,Gold,Visitor,2011-07-08\r\n");
                    string[] texts = Import(form, "importDataFromExcelToolStripMenuItem", file);

                    Assert.Equal(new[] { "Import into People: 3 records imported." }, texts);
                    // The sample's Ids run to 5, so Ids above 5 are the imported rows, read back
                    // in Id order.
                    Assert.Equal(new[] { "Rina Katz", "Omer Ben David", "Lior Gold" },
                        TestApp.Query(dir, "SELECT FirstName || ' ' || LastName FROM People WHERE Id > 5 ORDER BY Id").Rows.Cast<DataRow>().Select(r => r[0]));
                    // The grid refreshes later, so Pump waits for nine rows: eight records plus
                    // the grid's empty new-record row.
                    Assert.True(TestApp.Pump(() => TestApp.Grid(form).Rows.Count == 9));
                    // Grid row 6 is the second imported record, and its last name arrives without
                    // the CSV quotes.
                    Assert.Equal("Ben David", TestApp.Grid(form).Rows[6].Cells["LastName"].Value);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void ImportRefusesAFileNamingAColumnTheTableLacksAndWritesNothing()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                try
                {
                    string file = Path.Combine(dir, "bad.csv");
                    File.WriteAllText(file, "FirstName,LastName,Nickname\r\nRina,Katz,Ri\r\n");
                    // The toolbar button is used here to show that it leads to the same import as
                    // the menu item.
                    string[] texts = Import(form, "toolStripButtonImport", file);

                    Assert.Equal("Import into People: The table People has no column named \"Nickname\". Nothing was imported.", texts[0]);
                    // The whole file is refused: the database keeps five records and the grid
                    // keeps six rows, counting the new-record row.
                    Assert.Equal(5, TestApp.Query(dir, "SELECT Id FROM People").Rows.Count);
                    Assert.Equal(6, TestApp.Grid(form).Rows.Count);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        /// <summary>Clicks the item, answers Save As with the file and type, then exports with the window's choices; returns the messages shown.</summary>
        private static string[] Export(FormMain form, string item, string file, int type, Action<Form> choose)
        {
            using (var watcher = new DialogWatcher(f => Answer(f, file, type, choose)))
            {
                TestApp.Click(form, item);
                // Keeps only texts containing ": ", which drops forms listed by their title alone
                // and keeps messages such as "Export: ...".
                return watcher.Texts.Where(t => t.Contains(": ")).ToArray();
            }
        }

        private static string[] Import(FormMain form, string item, string file)
        {
            // Import expects no Save As; the null file cancels one if it appears, and the window's
            // only text box gets the path.
            using (var watcher = new DialogWatcher(f => Answer(f, null, 0, w => w.Controls.OfType<TextBox>().Single().Text = file)))
            {
                TestApp.Click(form, item);
                return watcher.Texts.Where(t => t.Contains(": ")).ToArray();
            }
        }

        /// <summary>
        /// Answers the Save As dialog with the file and type (cancels it when there is none), sets up
        /// the export or import window and clicks its button, closes it when it is left open after
        /// an error, and answers message boxes with OK.
        /// </summary>
        private static DialogResult? Answer(Form f, string file, int type, Action<Form> setUp)
        {
            // A Save As dialog is hosted in a form whose private owner field holds the FileDialog;
            // other forms lack that field or hold another owner, so they fall through.
            object owner = f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f);
            if (owner is FileDialog dialog)
            {
                if (file == null) return DialogResult.Cancel;
                // The dialog's private controls are set as a user would set them: the type by
                // zero-based index, then the name, and then the Save handler runs.
                FileDialogField<ComboBox>(dialog, "fileTypeComboBox").SelectedIndex = type - 1;
                FileDialogField<ComboBox>(dialog, "fileNameComboBox").Text = file;
                typeof(FileDialog).GetMethod("OnClickOpenSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, EventArgs.Empty });
                return null;
            }
            if (f is ExportWindow || f is FormImport)
            {
                // An ExportWindow with IgnoreConfiguration set gets no set-up and no click.
                if ((f as ExportWindow)?.IgnoreConfiguration == true) return null;
                // A tagged window was answered already; if it is still the topmost open form after
                // its click, an error kept it open and it is cancelled, otherwise a form above it
                // is still being answered.
                if (f.Tag != null) return Application.OpenForms.Cast<Form>().Last() == f ? DialogResult.Cancel : (DialogResult?)null;
                // The tag makes the set-up and the click happen once per window, however often the
                // form comes back here.
                f.Tag = "answered";
                setUp?.Invoke(f);
                // The click is queued on the window's message loop, so it runs after this method
                // returns and while the window is showing.
                f.BeginInvoke((Action)(() => ((Button)f.AcceptButton).PerformClick()));
                return null;
            }
            // Any other form is a message box and is answered with OK.
            return DialogResult.OK;
        }

        private static void ChooseFields(Form exportWindow, params string[] fields)
        {
            CheckedListBox list = exportWindow.Controls.OfType<CheckedListBox>().Single();
            for (int i = 0; i < list.Items.Count; i++)
            {
                // Every field is set either checked or unchecked, so choices from an earlier
                // export do not carry over.
                list.SetItemChecked(i, fields.Contains(list.Items[i]));
            }
        }

        /// <summary>
        /// Reads a private FileDialog field by name; a missing field gives a null FieldInfo, and a
        /// field of another type fails the cast.
        /// </summary>
        private static T FileDialogField<T>(FileDialog dialog, string name) => (T)typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
    }
}
