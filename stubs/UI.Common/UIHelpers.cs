// Stand-in for the maker's UI.Common library (UIHelpers): the program's message, question and
// error boxes, shown with the standard Windows Forms MessageBox, and the column order dialog.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace UI.Common
{
    public static class UIHelpers
    {
        public static void MessageBox(IWin32Window owner, string text, string caption, MessageBoxIcon icon)
        {
            System.Windows.Forms.MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, icon);
        }

        /// <summary>Asks with OK and Cancel.</summary>
        public static DialogResult QuestionBox(IWin32Window owner, string text, string caption)
        {
            return QuestionBox(owner, text, caption, MessageBoxButtons.OKCancel);
        }

        public static DialogResult QuestionBox(IWin32Window owner, string text, string caption, MessageBoxButtons buttons,
                                               MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            return System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, MessageBoxIcon.Question, defaultButton);
        }

        public static void ErrorBox(IWin32Window owner, Exception ex, bool fatal = false)
        {
            global::Common.Logger.Instance.Error(ex);
            System.Windows.Forms.MessageBox.Show(owner, ex.Message, fatal ? "Fatal Error" : "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ErrorBox(IWin32Window owner, string message)
        {
            System.Windows.Forms.MessageBox.Show(owner, message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Lets the user put the columns of the project's table in order and stores it in
        /// <see cref="BLM.ProjectSettings.ColumnsOrder"/>; true when the user pressed OK.
        /// </summary>
        /// <param name="showDescriptions">List the columns by their configured description where they have one.</param>
        public static bool ShowSelectColumnsOrderDialog(BLM.ProjectSettings settings, global::Common.ProjectConnectionSettings connectionSettings, bool showDescriptions)
        {
            // The saved order first (the columns that still exist), then the others in table order.
            List<string> tableColumns = GetColumnNames(connectionSettings);
            string[] saved = settings.ColumnsOrder.Get() ?? new string[0];
            List<string> columns = saved.Where(tableColumns.Contains).Concat(tableColumns.Where(c => !saved.Contains(c))).ToList();

            using (var form = new Form())
            {
                var list = new ListBox { Left = 12, Top = 12, Width = 220, Height = 260 };
                var up = new Button { Text = "Move &Up", Left = 244, Top = 12, Width = 90 };
                var down = new Button { Text = "Move &Down", Left = 244, Top = 44, Width = 90 };
                var ok = new Button { Text = "OK", Left = 244, Top = 218, Width = 90, DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", Left = 244, Top = 250, Width = 90, DialogResult = DialogResult.Cancel };
                foreach (string column in columns)
                {
                    var description = showDescriptions ? connectionSettings.GridConfiguration[column]?.ColumnDescription : null;
                    list.Items.Add(new global::Common.ComboBoxItem(string.IsNullOrWhiteSpace(description) ? column : description, column));
                }
                EventHandler move = (s, e) =>
                {
                    int from = list.SelectedIndex, to = from + (s == up ? -1 : 1);
                    if (from < 0 || to < 0 || to >= list.Items.Count) return;
                    object item = list.Items[from];
                    list.Items.RemoveAt(from);
                    list.Items.Insert(to, item);
                    list.SelectedIndex = to;
                };
                up.Click += move;
                down.Click += move;
                form.Controls.AddRange(new Control[] { list, up, down, ok, cancel });
                form.Text = "Columns Order";
                form.ClientSize = new System.Drawing.Size(346, 284);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = form.MinimizeBox = false;
                form.ShowInTaskbar = false;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() != DialogResult.OK) return false;
                settings.ColumnsOrder.Set(list.Items.Cast<global::Common.ComboBoxItem>().Select(i => (string)i.Value).ToArray());
                return true;
            }
        }

        /// <summary>The columns the project's first query returns.</summary>
        private static List<string> GetColumnNames(global::Common.ProjectConnectionSettings connectionSettings)
        {
            var provider = new global::Common.DbFactoryProvider(connectionSettings.ProviderName);
            using (var connection = provider.GetConnection())
            {
                connection.ConnectionString = connectionSettings.ConnectionString;
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = connectionSettings.QueryStrings[0];
                    using (var reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                    {
                        return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                    }
                }
            }
        }
    }
}
