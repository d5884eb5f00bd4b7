/*
 * Drives the main window through its browsing features on a copied sample project: opening,
 * navigating, paging, reloading, closing, saving settings, column order, view modes and the help
 * dialogs. Each test runs inside TestApp.Run, opens a window through TestApp, and reaches private
 * controls and fields by name through TestApp.Field and TestApp.Click. Every test closes the
 * window in a finally block, so a failing assert leaves no form behind for the next test. Dialogs
 * the program opens are either filled in by a DialogWatcher callback or only have their texts
 * recorded in its Texts list. Loads that finish after a click are awaited with WaitForRecords or
 * Pump before anything is asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CardProduction.Tests
{
    public class BrowseTests
    {
        [Fact]
        public void OpeningTheSampleShowsItsRecordsAndTheCurrentOneInTheFormView()
        {
            TestApp.Run(() =>
            {
                // OpenSample opens a copy of the sample project, which holds five records with the
                // first one current. The grid and the form panel must both show that same row.
                FormMain form = TestApp.OpenSample(out string dir);
                try
                {
                    Assert.Equal(5, TestApp.Records(form).Rows.Count);
                    Assert.Equal("Dana", TestApp.Grid(form).CurrentRow.Cells["FirstName"].Value);
                    Panel formPanel = TestApp.Field<Panel>(form, "formPanel");
                    // Find is called with true, so it also searches nested controls and finds the
                    // box wherever the layout puts it inside the panel. The [0] index throws if no
                    // control has that name.
                    Assert.Equal("Dana", formPanel.Controls.Find("txtFirstName", true)[0].Text);

                    // Moving with the navigator changes the current record. The form panel must
                    // follow it and show the second record's first name.
                    TestApp.Click(form, "bindingNavigatorMoveNextItem");
                    Assert.Equal("Avi", formPanel.Controls.Find("txtFirstName", true)[0].Text);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void OpenButtonRecentProjectsMenuAndAutoOpenLoadTheProject()
        {
            TestApp.Run(() =>
            {
                // The project is opened from a fresh copy, so the recent-projects entry and the
                // auto-open setting point at a file this test owns.
                string path = Path.Combine(TestApp.CopySample(), "people.cdp");
                Directory.SetCurrentDirectory(Path.GetDirectoryName(path));
                FormMain form = TestApp.Start();
                try
                {
                    // The file dialog, as a user fills it: the file name, then Open.
                    using (new DialogWatcher(f =>
                    {
                        // The file name box is the combo box whose style is DropDown, which makes
                        // it editable. Typing the full path there avoids browsing the folders.
                        f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                        // The Open click is posted with BeginInvoke, so it runs after the callback
                        // returns. Returning null leaves the dialog open for that click to close.
                        f.BeginInvoke(new Action(f.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick));
                        return null;
                    }))
                    {
                        // The click opens a modal file dialog. The watcher must therefore exist
                        // before the click, and it is disposed only after the click returns.
                        TestApp.Click(form, "openToolStripButton");
                    }
                    // Waits for the records to load before closing, so that Close acts on a loaded
                    // project.
                    TestApp.WaitForRecords(form);

                    TestApp.Click(form, "closeToolStripMenuItem");
                    // Records gives null once the project is closed.
                    Assert.Null(TestApp.Records(form));
                    // Opening the project added its path to the File menu's recent list, and
                    // clicking that entry opens it again.
                    RecentItem(form, path).PerformClick();
                    TestApp.WaitForRecords(form);
                    Assert.Equal(5, TestApp.Records(form).Rows.Count);
                }
                finally
                {
                    TestApp.Close(form);
                }

                // AutoOpenLastProject is a global setting. It is turned on only for this second
                // start and restored in finally, so other tests start with no project open.
                BLM.GlobalConfiguration.Instance.AutoOpenLastProject = true;
                try
                {
                    form = TestApp.Start();
                    TestApp.WaitForRecords(form);
                    // The newly started window opened the last project by itself, so its current
                    // path is the copy opened above.
                    Assert.Equal(path, TestApp.Field<string>(form, "currentProjectPath"));
                }
                finally
                {
                    BLM.GlobalConfiguration.Instance.AutoOpenLastProject = false;
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void NavigatorMovesThroughTheRecordsAndShowsThePositionAndTheCard()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out _);
                try
                {
                    // The position box counts from one: the first record shows 1, and the count
                    // label gives the total number of records.
                    ToolStripTextBox position = TestApp.Field<ToolStripTextBox>(form, "bindingNavigatorPositionItem");
                    Assert.Equal("1", position.Text);
                    Assert.True(position.TextBox.Width >= 40, "the position box has room for its text");
                    Assert.Equal("of 5 Records", TestApp.Field<ToolStripLabel>(form, "bindingNavigatorCountItem").Text);

                    // The menu item creates the preview window and leaves it open. Its private
                    // data dictionary holds the field values of the card it shows.
                    TestApp.Click(form, "toolStripMenuItemShowPreviewWindow");
                    Form preview = TestApp.Field<Form>(form, "previewWindow");
                    Assert.True(preview.Visible);

                    // Created without a callback, the watcher only records the texts of dialogs
                    // that appear. Navigation is expected to open none, and this is checked after
                    // the watcher is disposed.
                    var watcher = new DialogWatcher();
                    TestApp.Click(form, "bindingNavigatorMoveNextItem");
                    TestApp.Click(form, "bindingNavigatorMoveNextItem");
                    // Two Next clicks from record 1 land on record 3, and Previous then goes back
                    // to 2. The preview's data follows each move.
                    Assert.Equal("3", position.Text);
                    Assert.Equal("Noa", TestApp.Field<Dictionary<string, object>>(preview, "data")["FirstName"]);
                    TestApp.Click(form, "bindingNavigatorMovePreviousItem");
                    Assert.Equal("2", position.Text);
                    Assert.Equal("Avi", TestApp.Field<Dictionary<string, object>>(preview, "data")["FirstName"]);
                    // Last goes to the grid's new-record row; the one before it is the last record.
                    TestApp.Click(form, "bindingNavigatorMoveLastItem");
                    TestApp.Click(form, "bindingNavigatorMovePreviousItem");
                    // Trace: Last followed by Previous gives position 5 of 5, which is the last
                    // data record.
                    Assert.Equal("5", position.Text);
                    Assert.Equal("Tamar", TestApp.Grid(form).CurrentRow.Cells["FirstName"].Value);
                    TestApp.Click(form, "bindingNavigatorMoveFirstItem");
                    Assert.Equal("1", position.Text);
                    Assert.Equal("Dana", TestApp.Field<Dictionary<string, object>>(preview, "data")["FirstName"]);
                    // Navigating must not filter rows out: the table's default view still holds
                    // all five records.
                    Assert.Equal(5, TestApp.Records(form).DefaultView.Count);
                    watcher.Dispose();
                    Assert.Empty(watcher.Texts);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void PagingShowsOnePageAtATime()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out _);
                try
                {
                    // The paging items fit the window (the navigator's overflow holds what does not).
                    Assert.True(TestApp.Field<ToolStrip>(form, "bindingNavigator").Width <= form.ClientSize.Width);
                    // Choosing the first paging mode makes the page size box available. Pump waits
                    // until it is.
                    TestApp.Field<ToolStripComboBox>(form, "toolStripComboBoxPagingMode").SelectedIndex = 0;
                    ToolStripComboBox pageSize = TestApp.Field<ToolStripComboBox>(form, "toolStripComboBoxPageSize");
                    Assert.True(TestApp.Pump(() => pageSize.Available));

                    pageSize.Text = "2";
                    // The page size is applied when Return is pressed. OnKeyDown is protected, so
                    // it is invoked through reflection on ToolStripControlHost to raise the key as
                    // the box itself would.
                    typeof(ToolStripControlHost).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(pageSize, new object[] { new KeyEventArgs(Keys.Return) });
                    // With a page size of 2, the five records make 3 pages of 2, 2 and 1 rows. The
                    // table then holds only the first page's 2 rows, and the label counts pages
                    // and records.
                    Assert.True(TestApp.Pump(() => TestApp.Records(form).Rows.Count == 2));
                    Assert.Equal("of 3 Pages, 5 Records", TestApp.Field<ToolStripLabel>(form, "bindingNavigatorCountItem").Text);

                    // Next now moves by a whole page, so page 2 starts with the third record.
                    TestApp.Click(form, "bindingNavigatorMoveNextItem");
                    Assert.True(TestApp.Pump(() => "Noa".Equals(TestApp.Records(form).Rows[0]["FirstName"])));
                    // Last goes to page 3, whose single row is the fifth record. The position box
                    // shows the page number, 3, not a record number.
                    TestApp.Click(form, "bindingNavigatorMoveLastItem");
                    Assert.True(TestApp.Pump(() => TestApp.Records(form).Rows.Count == 1));
                    Assert.Equal("Tamar", TestApp.Records(form).Rows[0]["FirstName"]);
                    Assert.Equal("3", TestApp.Field<ToolStripTextBox>(form, "bindingNavigatorPositionItem").Text);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void ReloadShowsARecordChangedInTheDatabase()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                try
                {
                    // The change is written straight to the sample database outside the window, so
                    // only a reload can bring it into the grid.
                    TestApp.Query(dir, "UPDATE People SET FirstName = 'Dina' WHERE Id = 1");
                    TestApp.Click(form, "reloadToolStripMenuItem");
                    TestApp.WaitForRecords(form);
                    Assert.Equal("Dina", TestApp.Grid(form).Rows[0].Cells["FirstName"].Value);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void CloseEmptiesTheWindowAndAMissingProjectGivesAnErrorBox()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                string path = Path.Combine(dir, "people.cdp");
                try
                {
                    // Close must leave the window empty: no table, no grid columns, no controls in
                    // the form view and an empty position box.
                    TestApp.Click(form, "closeToolStripMenuItem");
                    Assert.Null(TestApp.Records(form));
                    Assert.Equal(0, TestApp.Grid(form).Columns.Count);
                    Assert.Empty(TestApp.Field<Panel>(form, "formPanel").Controls);
                    Assert.Equal("", TestApp.Field<ToolStripTextBox>(form, "bindingNavigatorPositionItem").Text);

                    // The project file is moved away rather than deleted, so it can be put back
                    // for the second half of the test.
                    File.Move(path, path + ".away");
                    using (var watcher = new DialogWatcher())
                    {
                        RecentItem(form, path).PerformClick();
                        // The failed open shows one box whose text includes the path, and it
                        // leaves no table loaded.
                        Assert.Contains("Error: The file " + path + " does not exists", watcher.Texts);
                    }
                    Assert.Null(TestApp.Records(form));

                    // Once the file is back, the same recent entry opens it again. A failed open
                    // must therefore neither remove the entry nor leave the grid unable to load.
                    File.Move(path + ".away", path);
                    RecentItem(form, path).PerformClick();
                    TestApp.WaitForRecords(form);
                    Assert.Equal(5, TestApp.Records(form).Rows.Count);
                    // The failed load left the grid's layout to run again.
                    Assert.Equal(0, TestApp.Field<int>(TestApp.Grid(form), "layout_suspended"));
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void SaveSettingsWritesTheColumnWidthsIntoTheProjectFile()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                try
                {
                    // The width is changed by hand and then reset. The saved value therefore shows
                    // that the reset, not the manual change, reached the project file.
                    TestApp.Grid(form).Columns["FirstName"].Width = 180;
                    TestApp.Click(form, "resetColumnWidthsToolStripMenuItem");
                    // The reset gives this column a width of 100 in the sample.
                    Assert.Equal(100, TestApp.Grid(form).Columns["FirstName"].Width);

                    TestApp.Click(form, "saveToolStripMenuItem");
                    var xml = new System.Xml.XmlDocument();
                    xml.Load(Path.Combine(dir, "people.cdp"));
                    // The project file keeps widths and orders as escaped XML text inside one
                    // element, so InnerText yields the item markup searched here. In the default
                    // order, LastName sits at index 2.
                    Assert.Contains("<Item key=\"FirstName\">100</Item>", xml.SelectSingleNode("/Project/Settings/ColumnsWidths").InnerText);
                    Assert.Contains("<Item key=\"LastName\">2</Item>", xml.SelectSingleNode("/Project/Settings/ColumnsOrders").InnerText);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void ASavedSortOfOneColumnKeepsItsDirection()
        {
            TestApp.Run(() =>
            {
                // OpenChanged opens a copy whose project file has the first text replaced by the
                // second. Here that inserts a saved descending sort on LastName just before the
                // ViewMode element.
                FormMain form = ImageTests.OpenChanged(out string dir, "<ViewMode>", "<SaveSorting>true</SaveSorting><TableSort>LastName DESC</TableSort><ViewMode>");
                try
                {
                    TestApp.Click(form, "saveToolStripMenuItem");
                    var xml = new System.Xml.XmlDocument();
                    xml.Load(Path.Combine(dir, "people.cdp"));
                    // Saving writes the column name back in brackets and keeps the DESC direction.
                    Assert.Equal("[LastName] DESC", xml.SelectSingleNode("/Project/Settings/TableSort").InnerText);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void ColumnOrderIsChangedKeptOnReloadAndReset()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out _);
                // A local function, so each assert reads the column from the grid as it stands at
                // that moment.
                DataGridViewColumn LastName() => TestApp.Grid(form).Columns["LastName"];
                try
                {
                    // The columns order dialog: LastName one place up, then OK.
                    using (new DialogWatcher(f =>
                    {
                        // The dialog's list holds column names. LastName is selected by its
                        // position in that list, then moved up one place.
                        var list = f.Controls.OfType<ListBox>().First();
                        list.SelectedIndex = list.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf("LastName");
                        f.Controls.OfType<Button>().First(b => b.Text == "Move &Up").PerformClick();
                        return DialogResult.OK;
                    }))
                    {
                        TestApp.Click(form, "changeColumnsOrderToolStripMenuItem");
                    }
                    // Changing the order reloads the records, which are awaited before checking
                    // that LastName moved from display index 2 to 1.
                    TestApp.WaitForRecords(form);
                    Assert.Equal(1, LastName().DisplayIndex);

                    // Reset Column Orders shows the default index 2, yet the reload after it
                    // brings back 1, so the stored order outlives that reset. Only Reset All
                    // Settings clears it for good.
                    TestApp.Click(form, "resetColumnOrdersToolStripMenuItem");
                    Assert.Equal(2, LastName().DisplayIndex);

                    TestApp.Click(form, "reloadToolStripMenuItem");
                    TestApp.WaitForRecords(form);
                    Assert.Equal(1, LastName().DisplayIndex);

                    TestApp.Click(form, "resetAllSettingsToolStripMenuItem");
                    TestApp.WaitForRecords(form);
                    Assert.Equal(2, LastName().DisplayIndex);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void ViewModesDirectionAndToolbarLayout()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out _);
                DataGridView grid = TestApp.Grid(form);
                Panel formPanel = TestApp.Field<Panel>(form, "formPanel");
                try
                {
                    // Each view-mode item decides which of the grid and the form panel is visible:
                    // only the form, only the grid, or both.
                    TestApp.Click(form, "justFormToolStripMenuItem");
                    Assert.True(formPanel.Visible && !grid.Visible);
                    TestApp.Click(form, "justGridToolStripMenuItem");
                    Assert.True(!formPanel.Visible && grid.Visible);
                    TestApp.Click(form, "gridFormToolStripMenuItem");
                    Assert.True(formPanel.Visible && grid.Visible);

                    // Right-to-left layout is applied to both the grid and the form panel, and
                    // left-to-right undoes it.
                    TestApp.Click(form, "rightToLeftToolStripMenuItem");
                    Assert.Equal(RightToLeft.Yes, grid.RightToLeft);
                    Assert.Equal(RightToLeft.Yes, formPanel.RightToLeft);
                    TestApp.Click(form, "leftToRightToolStripMenuItem");
                    Assert.Equal(RightToLeft.No, grid.RightToLeft);

                    // A strip the user moved away comes back to the top.
                    var container = TestApp.Field<ToolStripContainer>(form, "toolStripContainer1");
                    var navigator = TestApp.Field<ToolStrip>(form, "bindingNavigator");
                    // Putting the navigator into the bottom panel does what a user's drag would
                    // do.
                    container.BottomToolStripPanel.Controls.Add(navigator);
                    TestApp.Click(form, "toolStripMenuItemResetToolbar");
                    Assert.Same(container.TopToolStripPanel, navigator.Parent);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void HelpShowsTheProjectAndAboutAndRegistrationRefusesTheKey()
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                // The title is kept so that, after the refused registration, the test can check it
                // is unchanged.
                string title = form.Text;
                try
                {
                    var fields = new List<string>();
                    using (new DialogWatcher(f =>
                    {
                        // The project information dialog is only read. Its text boxes, in order,
                        // give the project name, folder, images folder, database file and table.
                        fields.AddRange(f.Controls.OfType<TextBox>().Select(t => t.Text));
                        return DialogResult.OK;
                    }))
                    {
                        TestApp.Click(form, "menuItemProjectInformation");
                    }
                    Assert.Equal(new[] { "people", dir, "photos", "people.db", "People" }, fields);

                    using (var watcher = new DialogWatcher())
                    {
                        TestApp.Click(form, "aboutToolStripMenuItem");
                        // The About box is recognised only by its text.
                        Assert.Equal(new[] { "About Card Production" }, watcher.Texts);
                    }

                    // A key typed and registered: the refusal box, then the window is closed.
                    bool registered = false, refused = false;
                    // The callback sees both the register window and the box that window opens. On
                    // its first visit to the register window it types a key and posts a click on
                    // the first button. The refusal box is answered OK and marks refused. The next
                    // visit to the register window after that cancels it.
                    using (var watcher = new DialogWatcher(f =>
                    {
                        if (!(f is Common.Licensing.RegisterWindow))
                        {
                            refused = true;
                            return DialogResult.OK;
                        }
                        if (refused) return DialogResult.Cancel;
                        if (!registered)
                        {
                            registered = true;
                            f.Controls.OfType<TextBox>().First().Text = "ABCD-1234";
                            f.BeginInvoke(new Action(f.Controls.OfType<Button>().First().PerformClick));
                        }
                        return null;
                    }))
                    {
                        TestApp.Click(form, "registrationToolStripMenuItem");
                        // The watcher records both dialogs, and this assert fixes their order: the
                        // refusal box first, then the register window.
                        Assert.Equal(new[] { "Registration: The licence key was refused.", "Registration" }, watcher.Texts);
                    }
                    // A refused key leaves the window title unchanged.
                    Assert.Equal(title, form.Text);
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void ConstantImagesLoadAndBindingErrorsAreListed()
        {
            TestApp.Run(() =>
            {
                var errors = new List<string>();
                // form starts as null because OpenSample runs inside the watcher's using block. If
                // OpenSample throws, finally must skip closing a window that never opened.
                FormMain form = null;
                try
                {
                    using (new DialogWatcher(f =>
                    {
                        // The binding errors dialog lists each problem as a string in its list
                        // boxes. They are collected and the dialog answered OK so that opening can
                        // finish.
                        errors.AddRange(f.Controls.OfType<ListBox>().SelectMany(l => l.Items.Cast<string>()));
                        return DialogResult.OK;
                    }))
                    {
                        form = TestApp.OpenSample(out _, "checks.cdp");
                    }
                    // The checks project holds three problems, reported in this order: a missing
                    // image file, a font that is not installed, and a label bound to a column that
                    // is not in the database.
                    Assert.Equal(3, errors.Count);
                    Assert.Equal("Image file does not exist: photos/stamp.png", errors[0]);
                    Assert.Equal("Font \"No Such Font\" is not installed", errors[1]);
                    Assert.Matches("Error with label control .*: column \"Department\" does not exist in database", errors[2]);

                    Control front = TestApp.Field<Control>(form, "currentWorkPanel");
                    // The label whose font is missing stays on the card.
                    Assert.Single(front.Controls.Cast<Control>(), c => c.Text == "Serving since 1990" && !c.IsDisposed);
                    // An image control on the card loads its picture from a path relative to the
                    // project.
                    Assert.NotNull(front.Controls.OfType<DesignerControls.ImageControl>().First(i => i.ImagePath == "photos/Levi_Avi.jpg").Image);
                    Panel formPanel = TestApp.Field<Panel>(form, "formPanel");
                    Assert.NotNull(formPanel.BackgroundImage);
                    var formImage = formPanel.Controls.OfType<DesignerControls.ImageControl>().First();
                    // The form view's image is not set yet when the window opens, so Pump waits
                    // for it to load.
                    Assert.True(TestApp.Pump(() => formImage.Image != null));
                }
                finally
                {
                    if (form != null) TestApp.Close(form);
                }
            });
        }

        /// <summary>The File menu's recent projects entry of the project file.</summary>
        private static ToolStripItem RecentItem(FormMain form, string path)
        {
            // Each recent entry carries its project path in Tag. First throws if the path is not
            // in the menu.
            return TestApp.Field<ToolStripMenuItem>(form, "toolStripMenuItemFile").DropDownItems.Cast<ToolStripItem>().First(i => path.Equals(i.Tag));
        }
    }
}
