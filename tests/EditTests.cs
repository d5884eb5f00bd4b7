/*
 * Exercises record editing on copies of the sample project: adding and committing through the form
 * view, grid edits and their validation, undo and Escape, deletion with rights checks, filters and
 * header sorts, search, the numbering and update macros, record selection and auto-number
 * reseeding. Most results are checked twice: in the database through TestApp.Query and in what the
 * grid shows. WithSample opens the project and installs one DialogWatcher for the whole test. That
 * watcher answers every message box Yes while recording its text in said, and passes any other
 * dialog to the test's own dialogs action. Small helpers imitate keys, mouse clicks and typing by
 * calling protected WinForms methods through reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CardProduction.Tests
{
    /// <summary>Edit records (job 3): add, commit, undo, delete, filter, sort, search and the macros, on the sample project.</summary>
    public class EditTests
    {
        /// <summary>Opens the sample, runs the steps and closes it; the dialogs are answered by <paramref name="dialogs"/>.</summary>
        private static void WithSample(Action<FormMain, string, List<string>> steps, Action<Form> dialogs = null)
        {
            TestApp.Run(() =>
            {
                FormMain form = TestApp.OpenSample(out string dir);
                var said = new List<string>();
                // filled remembers which dialogs were already handed to dialogs. The watcher can
                // see the same open form again, and it must be filled in only once.
                var filled = new HashSet<Form>();
                // A program dialog is filled in after the watcher's tick, so the boxes it opens are answered too.
                var watcher = new DialogWatcher(f =>
                {
                    // A message box is recognised by having a private msgbox_text field. Every
                    // such box is answered Yes so that confirmations go through, and its text is
                    // recorded for the asserts.
                    if (f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance) != null)
                    {
                        said.Add(DialogWatcher.TextOf(f));
                        return DialogResult.Yes;
                    }
                    // dialogs is called only for dialogs that are not message boxes. A test that
                    // passes no action must therefore open no other dialog.
                    if (filled.Add(f)) f.BeginInvoke(new Action(() => dialogs(f)));
                    return null;
                });
                try
                {
                    steps(form, dir, said);
                }
                finally
                {
                    // Disposed in finally, so a failing step does not leave the watcher answering
                    // dialogs.
                    watcher.Dispose();
                    TestApp.Close(form);
                }
            });
        }

        /// <summary>
        /// Form view controls are found by name anywhere inside the form panel. The [0] index
        /// throws if the name is absent.
        /// </summary>
        private static Control View(FormMain form, string name) => TestApp.Field<Panel>(form, "formPanel").Controls.Find(name, true)[0];

        internal static void Type(FormMain form, string name, string text)
        {
            // Focus comes first, as with a user typing, so the text changes while that control is
            // active.
            View(form, name).Focus();
            View(form, name).Text = text;
        }

        private static T Find<T>(Control owner, string name) where T : Control => (T)owner.Controls.Find(name, true)[0];

        private static void Press(Keys key)
        {
            // Builds a key message for the key and hands it straight to ShortcutsManager's filter,
            // as if the window had received it. This is how F2 and F3 reach their shortcuts
            // without a real keyboard.
            var up = Message.Create(IntPtr.Zero, 0x101, (IntPtr)(int)key, IntPtr.Zero);
            ShortcutsManager.Instance.PreFilterMessage(ref up);
            // The condition never holds, so Pump just lets queued UI work run before the test goes
            // on.
            TestApp.Pump(() => false, 100);
        }

        private static void Raise(Control control, string method, EventArgs e)
        {
            // Invokes a protected method by name, as the control itself would on a real event,
            // then lets the message loop run. A wrong name makes GetMethod return null, and the
            // call then throws.
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
            TestApp.Pump(() => false, 100);
        }

        /// <summary>Types the text into the grid's cell, leaving it in edit.</summary>
        private static void Edit(DataGridView grid, int row, string column, string text)
        {
            grid.CurrentCell = grid.Rows[row].Cells[column];
            TypeInCell(grid, text);
        }

        /// <summary>Types the text into the grid's current cell, leaving it in edit.</summary>
        private static void TypeInCell(DataGridView grid, string text)
        {
            // BeginEdit(true) creates EditingControl. The typed value stays in that editor until
            // the edit is ended or the cell is left.
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
        }

        /// <summary>
        /// Reads one column of every database row, ordered by Id, and joins the values with commas.
        /// The sample's Id column gives "1,2,3,4,5", and null values give empty entries, as in
        /// ",C007,C008,C009,".
        /// </summary>
        private static string Rows(string dir, string column) =>
            string.Join(",", TestApp.Query(dir, "SELECT " + column + " FROM People ORDER BY Id").Rows.Cast<DataRow>().Select(r => r[0]));

        /// <summary>
        /// Does the same for the grid while skipping its new-record row, so this string and the
        /// database string compare directly.
        /// </summary>
        private static string Shown(FormMain form, string column) =>
            string.Join(",", TestApp.Grid(form).Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells[column].Value));

        private static void Reloaded(FormMain form)
        {
            // A fixed wait comes first so the filter or sort has begun reloading. The test then
            // waits until the grid has the view's row count plus one row for the new-record line.
            TestApp.Pump(() => false, 300);
            TestApp.Pump(() => TestApp.Grid(form).Rows.Count == TestApp.Records(form).DefaultView.Count + 1);
        }

        [Fact]
        public void ARecordAddedEditedCommittedAndDeletedIsSoInTheDatabase()
        {
            WithSample((form, dir, said) =>
            {
                // F2 starts a new record through the shortcut manager, and the form view fills
                // Kind with its default.
                Press(Keys.F2);
                Assert.Equal("Visitor", View(form, "ddKind").Text);
                Type(form, "txtFirstName", "Rina");
                Type(form, "txtLastName", "Golan");
                // The confirmation box must repeat the last name, or the commit is refused; the
                // next test shows that refusal.
                Type(form, "confirmLastName", "Golan");
                // F3 commits the record. The database gives it Id 6, and the grid shows that Id as
                // a long, the type SQLite returns for integers.
                Press(Keys.F3);
                Assert.Equal("1,2,3,4,5,6", Rows(dir, "Id"));
                Assert.Equal("Rina Golan Visitor", string.Join(" ", TestApp.Query(dir, "SELECT FirstName, LastName, Kind FROM People WHERE Id = 6").Rows[0].ItemArray));
                Assert.Equal(6L, TestApp.Grid(form).CurrentRow.Cells["Id"].Value);

                Type(form, "txtFirstName", "Rinat");
                // The confirmation box is filled again before the change to the same record is
                // committed.
                Type(form, "confirmLastName", "Golan");
                TestApp.Click(form, "commitDataToolStripMenuItem");
                Assert.Equal("Rinat", TestApp.Query(dir, "SELECT FirstName FROM People WHERE Id = 6").Rows[0][0]);

                // Delete works on selected rows, so the current row is selected first. The Yes
                // answer to the count prompt lets the deletion proceed.
                TestApp.Grid(form).CurrentRow.Selected = true;
                TestApp.Click(form, "bindingNavigatorDeleteItem");
                Assert.Equal(new[] { "Delete: Delete all 1 records ?" }, said);
                Assert.Equal("1,2,3,4,5", Rows(dir, "Id"));
                Assert.Equal("1,2,3,4,5", Shown(form, "Id"));
            });
        }

        [Fact]
        public void CommittingAConfirmBoxThatDoesNotMatchIsRefused()
        {
            WithSample((form, dir, said) =>
            {
                TestApp.Grid(form).CurrentCell = TestApp.Grid(form).Rows[1].Cells["LastName"];
                // A last name that differs from its confirmation makes Commit show one refusal box
                // and write nothing. The database keeps the original five last names.
                Type(form, "txtLastName", "Levy");
                Type(form, "confirmLastName", "Levi");
                TestApp.Click(form, "commitDataToolStripMenuItem");
                Assert.Equal("Confirmation: Confirmation failed for field txtLastName.\n\nPlease type the value Levy into the confirmation box", Assert.Single(said));
                Assert.Equal("Cohen,Levi,Mizrahi,Peretz,Shalev", Rows(dir, "LastName"));

                Type(form, "confirmLastName", "Levy");
                // Once the two values match, moving focus from the form view to the grid commits
                // the change without another box.
                TestApp.Grid(form).Focus();
                TestApp.Pump(() => false, 100);
                Assert.Single(said);
                Assert.Equal("Cohen,Levy,Mizrahi,Peretz,Shalev", Rows(dir, "LastName"));
            });
        }

        [Fact]
        public void UndoneAndEscapedEditsAreNotWritten()
        {
            WithSample((form, dir, said) =>
            {
                DataGridView grid = TestApp.Grid(form);
                grid.CurrentCell = grid.Rows[1].Cells["FirstName"];
                Type(form, "txtFirstName", "Avraham");
                Type(form, "confirmLastName", "Levi");
                // Undo restores the form view's value before anything is written.
                TestApp.Click(form, "toolStripButtonUndo");
                Assert.Equal("Avi", View(form, "txtFirstName").Text);

                // Undo also drops a record just started with F2.
                Press(Keys.F2);
                Type(form, "txtFirstName", "Rina");
                TestApp.Click(form, "toolStripButtonUndo");
                grid.CurrentCell = grid.Rows[1].Cells["FirstName"];
                Type(form, "txtFirstName", "Avraham");
                // Character 27 is Escape. Pressed in the form view's text box, it cancels the
                // typed change.
                Raise(View(form, "txtFirstName"), "OnKeyPress", new KeyPressEventArgs((char)27));
                Assert.Equal("Avi", View(form, "txtFirstName").Text);

                grid.CurrentCell = grid.Rows[2].Cells["FirstName"];
                grid.BeginEdit(true);
                grid.EditingControl.Text = "Naomi";
                // EndEdit keeps the change in the row without writing it. Escape on the grid then
                // cancels the row's change, so Commit finds nothing to write and no box appears.
                grid.EndEdit();
                Raise(grid, "OnKeyPress", new KeyPressEventArgs((char)27));
                TestApp.Click(form, "commitDataToolStripMenuItem");
                Assert.Empty(said);
                // Both the database and the grid still hold the original first names.
                Assert.Equal("Dana,Avi,Noa,Yoni,Tamar", Rows(dir, "FirstName"));
                Assert.Equal("Dana,Avi,Noa,Yoni,Tamar", Shown(form, "FirstName"));
            });
        }

        [Fact]
        public void AGridEditIsWrittenOnLeavingTheRowAndABadValueIsReported()
        {
            WithSample((form, dir, said) =>
            {
                DataGridView grid = TestApp.Grid(form);
                grid.CurrentCell = grid.Rows[1].Cells["FirstName"];
                grid.BeginEdit(true);
                grid.EditingControl.Text = "Avraham";
                // Moving the current cell to another row ends the edit and writes the row, so the
                // database already holds the new name.
                grid.CurrentCell = grid.Rows[2].Cells["PrintCount"];
                Assert.Equal("Dana,Avraham,Noa,Yoni,Tamar", Rows(dir, "FirstName"));

                grid.BeginEdit(true);
                // A non-number in PrintCount fails when the row is left: one error box appears and
                // the current row stays at index 2. CancelEdit then drops the bad value so that
                // closing finds nothing pending.
                grid.EditingControl.Text = "many";
                grid.CurrentCell = grid.Rows[3].Cells["PrintCount"];
                Assert.StartsWith("Error: Failed to commit data.", Assert.Single(said));
                Assert.Equal(2, grid.CurrentRow.Index);
                grid.CancelEdit();
            });
        }

        [Fact]
        public void AfterAGridEditOfTheLastRowEnterLeadsToTheNewLineAndMovesFromItGoWhereAsked()
        {
            WithSample((form, dir, said) =>
            {
                DataGridView grid = TestApp.Grid(form);
                Edit(grid, 4, "FirstName", "Tami");
                // ProcessEnterKey is protected. Invoking it with Enter after editing the last
                // record writes that record and moves to the new-record row.
                typeof(DataGridView).GetMethod("ProcessEnterKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { Keys.Enter });
                TestApp.Pump(() => false, 100);
                Assert.Equal("Dana,Avi,Noa,Yoni,Tami", Rows(dir, "FirstName"));
                Assert.Equal(grid.NewRowIndex, grid.CurrentCell.RowIndex);

                TestApp.Click(form, "bindingNavigatorMoveFirstItem");
                Assert.Equal(0, grid.CurrentCell.RowIndex);
                // Leaving the untouched new-record line must go where asked, whether by setting
                // the current cell or through a search, and must show no box.
                grid.CurrentCell = grid.Rows[grid.NewRowIndex].Cells["FirstName"];
                grid.CurrentCell = grid.Rows[2].Cells["FirstName"];
                Assert.Equal(2, grid.CurrentCell.RowIndex);
                grid.CurrentCell = grid.Rows[grid.NewRowIndex].Cells["FirstName"];
                TestApp.Click(form, "searchToolStripMenuItem");
                Form search = TestApp.Field<Form>(form, "searchForm");
                Find<TextBox>(search, "txtSearch").Text = "Avi";
                Find<Button>(search, "btnSearch").PerformClick();
                Assert.Equal(1, grid.CurrentCell.RowIndex);
                Assert.Empty(said);

                // The line's index is kept because WinForms adds a fresh new-record row below once
                // typing starts on this one. Both cells are filled, and moving to row 0 commits
                // them as one record.
                int line = grid.NewRowIndex;
                Edit(grid, line, "FirstName", "Rina");
                Edit(grid, line, "LastName", "Golan");
                grid.CurrentCell = grid.Rows[0].Cells["FirstName"];
                Assert.Equal("Dana,Avi,Noa,Yoni,Tami,Rina", Rows(dir, "FirstName"));
            });
        }

        /// <summary>Clicks a cell of the grid, as the mouse does.</summary>
        private static void ClickCell(DataGridView grid, int row, string column)
        {
            // The mouse-down lands 5 pixels inside the cell's visible rectangle. A cell scrolled
            // out of view gets an empty rectangle, so the cell must be on screen.
            Rectangle cell = grid.GetCellDisplayRectangle(grid.Columns[column].Index, row, false);
            Raise(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0));
        }

        [Fact]
        public void ARecordTypedCellByCellOnTheNewLineIsValidatedOnlyWhenItsRowIsLeft()
        {
            WithSample((form, dir, said) =>
            {
                DataGridView grid = TestApp.Grid(form);
                int line = grid.NewRowIndex;
                ClickCell(grid, line, "FirstName");
                TypeInCell(grid, "Rina");
                // Tab is raised through ProcessDataGridViewKey to move to the next cell of the
                // same new line.
                Raise(grid, "ProcessDataGridViewKey", new KeyEventArgs(Keys.Tab));
                TypeInCell(grid, "Golan");
                ClickCell(grid, line, "Kind");
                // Moving between cells of the new line keeps it uncommitted: no box appears and
                // there are still five Ids.
                Assert.Equal(line, grid.CurrentCell.RowIndex);
                Assert.Empty(said);
                Assert.Equal("1,2,3,4,5", Rows(dir, "Id"));
                // Leaving the row commits it, once and without a box.
                ClickCell(grid, 0, "FirstName");
                Assert.Empty(said);
                Assert.Equal("Dana,Avi,Noa,Yoni,Tamar,Rina", Rows(dir, "FirstName"));

                ClickCell(grid, grid.NewRowIndex, "FirstName");
                // A new line with only a first name breaks the not-null rule on LastName when it
                // is left. This is reported in one box, and no row is added beyond the six.
                TypeInCell(grid, "Noam");
                ClickCell(grid, 0, "FirstName");
                Assert.Contains("Column 'LastName' does not allow nulls", Assert.Single(said));
                Assert.Equal("1,2,3,4,5,6", Rows(dir, "Id"));
            });
        }

        [Fact]
        public void CellsOfTheUntouchedNewLineAreClickedInTurnAndARecordTypedThere()
        {
            WithSample((form, dir, said) =>
            {
                DataGridView grid = TestApp.Grid(form);
                int line = grid.NewRowIndex;
                // Clicking from cell to cell on the untouched new line keeps the current row
                // there. LastName is then typed before FirstName, and Enter commits both without a
                // box.
                ClickCell(grid, line, "FirstName");
                ClickCell(grid, line, "LastName");
                Assert.Equal(line, grid.CurrentCell.RowIndex);
                TypeInCell(grid, "Golan");
                ClickCell(grid, line, "FirstName");
                TypeInCell(grid, "Rina");
                Raise(grid, "ProcessDataGridViewKey", new KeyEventArgs(Keys.Enter));
                Assert.Empty(said);
                Assert.Equal("Dana,Avi,Noa,Yoni,Tamar,Rina", Rows(dir, "FirstName"));
            });
        }

        [Fact]
        public void OnlyTheColumnsTheGridConfigurationMarksReadOnlyCannotBeEditedInTheGrid()
        {
            TestApp.Run(() =>
            {
                // The project's grid configuration gains an entry marking CardName read-only. Kind
                // and BirthDate have no such entry and stay editable.
                FormMain form = ImageTests.OpenChanged(out _, "</Columns>", "<Item><ColumnName>CardName</ColumnName><ReadOnly>true</ReadOnly></Item></Columns>");
                try
                {
                    DataGridView grid = TestApp.Grid(form);
                    Func<string, bool> editable = column =>
                    {
                        grid.CurrentCell = grid.Rows[0].Cells[column];
                        // BeginEdit returns false for a read-only cell. The edit is then cancelled
                        // and ended so that each probe leaves the grid idle.
                        bool editing = grid.BeginEdit(true);
                        grid.CancelEdit();
                        grid.EndEdit();
                        return editing;
                    };
                    Assert.True(editable("Kind"));
                    Assert.True(editable("BirthDate"));
                    Assert.False(editable("CardName"));
                }
                finally
                {
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void DeleteKeyAsksFirstAndDeleteAllNeedsAnAdmin()
        {
            string users = BLM.LoginService.UsersFilePath;
            // The users file gives clerk only the Print right and boss the Admin right. It is
            // written before the window opens, and finally deletes it and logs out, so later tests
            // start with no user.
            File.WriteAllText(users, "clerk|pw|Print\nboss|secret|Admin\n");
            // The dialogs action reads login, so changing it partway through the test changes who
            // logs in at the next login prompt.
            string login = "clerk";
            try
            {
                WithSample((form, dir, said) =>
                {
                    DataGridView grid = TestApp.Grid(form);
                    grid.CurrentCell = grid.Rows[1].Cells["FirstName"];
                    grid.Rows[2].Selected = true;
                    // With row 1 current and row 2 also selected, Delete asks about 2 records and
                    // removes Ids 2 and 3.
                    Raise(grid, "OnKeyDown", new KeyEventArgs(Keys.Delete));
                    Assert.Equal("Delete: Delete all 2 records ?", Assert.Single(said));
                    Assert.Equal("1,4,5", Rows(dir, "Id"));
                    Assert.Equal("1,4,5", Shown(form, "Id"));

                    // Delete All first logs in as clerk and is refused. As boss it asks about the
                    // 3 remaining records and empties the table. That prompt is second to last
                    // because another box follows it.
                    TestApp.Click(form, "allToolStripMenuItem");
                    Assert.Equal("Error: You are not authorized to perform this action", said.Last());
                    login = "boss";
                    TestApp.Click(form, "allToolStripMenuItem");
                    Assert.Equal("Delete: Are you sure you want to delete 3 records?", said[said.Count - 2]);
                    Assert.Equal("", Rows(dir, "Id"));

                    // The form view of an empty table starts a record.
                    View(form, "txtFirstName").Focus();
                    Type(form, "txtFirstName", "Rina");
                    Type(form, "txtLastName", "Golan");
                    Type(form, "confirmLastName", "Golan");
                    TestApp.Click(form, "commitDataToolStripMenuItem");
                    Assert.Equal("Rina", Rows(dir, "FirstName"));
                    // Committing the new record adds no box, so the last text recorded is still
                    // the one from Delete All.
                    Assert.Equal("Delete: Deleting finished.", said.Last());
                }, f =>
                {
                    // The login dialog's first text box is the user name and its last is the
                    // password, both chosen from the current login.
                    f.Controls.OfType<TextBox>().First().Text = login;
                    f.Controls.OfType<TextBox>().Last().Text = login == "boss" ? "secret" : "pw";
                    ((IButtonControl)f.AcceptButton).PerformClick();
                });
            }
            finally
            {
                File.Delete(users);
                BLM.LoginService.Instance.Logout();
            }
        }

        [Fact]
        public void FiltersAndHeaderSortsChangeWhichRecordsShowAndTheirOrder()
        {
            WithSample((form, dir, said) =>
            {
                // The filter boxes sit in panels beside the grid, each tagged with its column
                // name.
                TextBox kind = TestApp.Grid(form).Parent.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<TextBox>()).First(t => (string)t.Tag == "Kind");
                // A partial value still filters: two of the five records have a Kind that matches
                // it.
                kind.Text = "Sta";
                Reloaded(form);
                Assert.Equal("Dana,Noa", Shown(form, "FirstName"));

                // A new record offers the filter's values.
                kind.Text = "Staff";
                Reloaded(form);
                // With a filter set, Add asks whether to reuse the filter's values. The Yes answer
                // puts the filter's Kind into the new record, which Undo then drops.
                TestApp.Click(form, "bindingNavigatorAddNewItem");
                Assert.Equal("New: Would like to reuse the current filter's values when adding new record?", Assert.Single(said));
                Assert.Equal("Staff", View(form, "ddKind").Text);
                TestApp.Click(form, "toolStripButtonUndo");

                TestApp.Click(form, "toolStripButtonClearFilter");
                Reloaded(form);
                DataGridView grid = TestApp.Grid(form);
                // Row index -1 marks a header click. The first click sorts ascending, the second
                // descending, and Cancel Sorting brings back the database order.
                var header = new DataGridViewCellMouseEventArgs(grid.Columns["FirstName"].Index, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Raise(grid, "OnColumnHeaderMouseClick", header);
                Reloaded(form);
                Assert.Equal("Avi,Dana,Noa,Tamar,Yoni", Shown(form, "FirstName"));
                Raise(grid, "OnColumnHeaderMouseClick", header);
                Reloaded(form);
                Assert.Equal("Yoni,Tamar,Noa,Dana,Avi", Shown(form, "FirstName"));
                TestApp.Click(form, "toolStripButtonCancelSorting");
                Reloaded(form);
                Assert.Equal("Dana,Avi,Noa,Yoni,Tamar", Shown(form, "FirstName"));
            });
        }

        [Fact]
        public void SearchFindsForwardAndBackwardWithWildcardsAndSaysNoMatch()
        {
            WithSample((form, dir, said) =>
            {
                DataGridView grid = TestApp.Grid(form);
                grid.CurrentCell = grid.Rows[0].Cells["LastName"];
                TestApp.Click(form, "searchToolStripMenuItem");
                Form search = TestApp.Field<Form>(form, "searchForm");
                // find types the text and presses the given button. On a match it returns the
                // current row's last name; otherwise it returns the result text.
                Func<string, string, string> find = (text, button) =>
                {
                    Find<TextBox>(search, "txtSearch").Text = text;
                    Find<Button>(search, button).PerformClick();
                    string result = Find<TextBox>(search, "txtResult").Text;
                    return result == "Match" ? (string)grid.CurrentRow.Cells["LastName"].Value : result;
                };

                // Searches run from the current row and wrap around. A pattern must match the
                // whole last name, with * standing for any run of letters, so a prefix without *
                // finds nothing. From row 0, repeated forward searches for *i alternate between
                // rows 1 and 2 by wrapping past the end, and btnPre walks backward in the same
                // way. A lone * reports No match.
                Assert.Equal("Mizrahi", find("Mizrahi", "btnSearch"));
                Assert.Equal("No match", find("Mizrah", "btnSearch"));
                Assert.Equal("Peretz", find("Pe*", "btnSearch"));
                Assert.Equal("Shalev", find("*ale*", "btnSearch"));
                Assert.Equal("Levi", find("*i", "btnSearch"));
                Assert.Equal("Mizrahi", find("*i", "btnSearch"));
                Assert.Equal("Levi", find("*i", "btnSearch"));
                Assert.Equal("Mizrahi", find("*i", "btnPre"));
                Assert.Equal("Levi", find("*i", "btnPre"));
                Assert.Equal("Cohen", find("Co*", "btnSearch"));
                grid.CurrentCell = grid.Rows[2].Cells["LastName"];
                Assert.Equal("Cohen", find("Co*", "btnPre"));
                Assert.Equal("No match", find("Nobody", "btnSearch"));
                Assert.Equal("No match", find("*", "btnSearch"));

                // From Current, ticked before the text is typed, searches on from the current row; unticked, from the top.
                grid.CurrentCell = grid.Rows[1].Cells["LastName"];
                // With From Current ticked at row 1, the first last name containing e after that
                // row is found, at index 3. Unticked, the search starts from the top and finds row
                // 0.
                Find<CheckBox>(search, "chkFromCurrent").Checked = true;
                Assert.Equal("Peretz", find("*e*", "btnSearch"));
                Find<CheckBox>(search, "chkFromCurrent").Checked = false;
                Assert.Equal("Cohen", find("*e*", "btnSearch"));

                // Incremental search moves as the text is typed, with no button press, and S finds
                // the fifth record. Select then selects only the current row, index 4.
                Find<CheckBox>(search, "chIncremental").Checked = true;
                Find<TextBox>(search, "txtSearch").Text = "S";
                Assert.Equal("Shalev", grid.CurrentRow.Cells["LastName"].Value);
                grid.ClearSelection();
                Find<Button>(search, "btnSelect").PerformClick();
                Assert.Equal(4, Assert.Single(grid.SelectedRows.Cast<DataGridViewRow>()).Index);
            });
        }

        [Fact]
        public void MacrosNumberAndUpdateTheChosenRowsInTheDatabase()
        {
            WithSample((form, dir, said) =>
            {
                TestApp.Grid(form).CurrentCell = TestApp.Grid(form).Rows[1].Cells["CardName"];
                TestApp.Click(form, "sequenceToolStripMenuItem");
                // The sequence dialog answered below numbers 3 rows, starting at the second row,
                // from 7 with 3 digits and the prefix C. This gives C007 to C009 on Ids 2 to 4,
                // and the other rows stay empty.
                Assert.Equal(",C007,C008,C009,", Rows(dir, "CardName"));
                TestApp.Click(form, "updateFieldsToolStripMenuItem");
                // The update sets CardName to VIP only on rows whose Kind is Staff, the first and
                // third, overwriting the C007 given to the third.
                Assert.Equal("VIP,C007,VIP,C009,", Rows(dir, "CardName"));
                // said may hold the done text more than once. Distinct checks that it is the only
                // text recorded.
                Assert.Equal(new[] { "Update: Writing to database is done." }, said.Distinct());
            }, f =>
            {
                if (f is FormSequence)
                {
                    // The current cell chose the column and the first row.
                    Assert.Equal("CardName", Find<ComboBox>(f, "cmbFillColumn").SelectedItem);
                    // The dialog counts rows from one, so grid row index 1 shows as 2.
                    Assert.Equal(2, Find<NumericUpDown>(f, "numStartRow").Value);
                    Find<NumericUpDown>(f, "numUpdateCount").Value = 3;
                    Find<NumericUpDown>(f, "numStartValue").Value = 7;
                    Find<NumericUpDown>(f, "numLeadingCount").Value = 3;
                    Find<TextBox>(f, "txtPrefix").Text = "C";
                    Find<Button>(f, "btnUpdate").PerformClick();
                    Find<Button>(f, "btnClose").PerformClick();
                    return;
                }
                ComboBox[] columns = f.Controls.OfType<ComboBox>().ToArray();
                TextBox[] values = f.Controls.OfType<TextBox>().ToArray();
                columns[0].SelectedItem = "CardName";
                values[0].Text = "VIP";
                // The first pair sets CardName to VIP. With the last radio button chosen, the
                // second pair limits the update to rows whose Kind is Staff, as the result above
                // shows.
                f.Controls.OfType<RadioButton>().Last().Checked = true;
                columns[1].SelectedItem = "Kind";
                values[1].Text = "Staff";
                ((IButtonControl)f.AcceptButton).PerformClick();
                f.Close();
            });
        }

        [Fact]
        public void RecordsAreSelectedFromTheCurrentOne()
        {
            WithSample((form, dir, said) =>
            {
                DataGridView grid = TestApp.Grid(form);
                grid.CurrentCell = grid.Rows[1].Cells["FirstName"];
                // The count dialog is answered with 3, and the selection starts at the current
                // row, giving indexes 1 to 3. Select All Till Last from index 3 then selects 3 and
                // 4.
                TestApp.Click(form, "toolStripMenuItemSelectNumberOfRecords");
                Assert.Equal(new[] { 1, 2, 3 }, grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i));
                grid.ClearSelection();
                grid.CurrentCell = grid.Rows[3].Cells["FirstName"];
                TestApp.Click(form, "toolStripMenuItemSelectAllTillLast");
                Assert.Equal(new[] { 3, 4 }, grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i));
            }, f =>
            {
                f.Controls.OfType<TextBox>().First().Text = "3";
                ((IButtonControl)f.AcceptButton).PerformClick();
            });
        }

        [Fact]
        public void AutoNumbersAreReseededAndTheirOptionKept()
        {
            WithSample((form, dir, said) =>
            {
                TestApp.Grid(form).CurrentCell = TestApp.Grid(form).Rows[4].Cells["FirstName"];
                TestApp.Grid(form).CurrentRow.Selected = true;
                // Deleting the selected fifth record leaves SQLite's sequence at 5, the highest Id
                // ever issued. Reseeding lowers it to 4, the highest Id left.
                TestApp.Click(form, "selectedToolStripMenuItem");
                Assert.Equal(5L, TestApp.Query(dir, "SELECT seq FROM sqlite_sequence").Rows[0][0]);
                TestApp.Click(form, "reseedAutoNumberFieldsToolStripMenuItem");
                Assert.Equal(4L, TestApp.Query(dir, "SELECT seq FROM sqlite_sequence").Rows[0][0]);
                // Reseeding reloads the records, which are awaited before the next step.
                TestApp.WaitForRecords(form);

                // The auto-number option is stored in the registry under the project's name.
                // finally deletes that key so the value does not carry over to other runs.
                string project = TestApp.Field<string>(form, "projectName");
                try
                {
                    TestApp.Click(form, "autoNumberOptionsToolStripMenuItem");
                    // With nothing stored, the option dialog is not opened and a box says so. Once
                    // 5 is stored, the dialog opens showing 5 and saves the 12 typed into it.
                    Assert.Equal("Auto Numbering: AutoNumber is not set.", said.Last());
                    Common.RegistrySettingsProvider.SaveKeyValue(project, "AutoNum", 5, Common.RegistrySettingsProvider.SettingsLevel.Project);
                    TestApp.Click(form, "autoNumberOptionsToolStripMenuItem");
                    Assert.Equal(12, Common.RegistrySettingsProvider.GetKeyValue(project, "AutoNum", Common.RegistrySettingsProvider.SettingsLevel.Project));
                }
                finally
                {
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Common.RegistrySettingsProvider.RootKey + @"\" + project, false);
                }
            }, f =>
            {
                // Single throws unless the dialog has exactly one number box.
                var number = f.Controls.OfType<NumericUpDown>().Single();
                Assert.Equal(5, number.Value);
                number.Value = 12;
                ((IButtonControl)f.AcceptButton).PerformClick();
            });
        }
    }
}
