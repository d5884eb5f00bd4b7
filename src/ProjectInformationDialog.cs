/*
 * A read-only dialog that shows where a project and its data are. The caller fills the five string
 * properties before showing it; each property simply reads or writes one text box. AddField places
 * a caption and box pair on a numbered row, so the constructor only lists captions in display
 * order. The only button is OK, which also serves as the cancel button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CardProduction
{
    /// <summary>Help > Project Information: shows where the open project and its data are.</summary>
    public class ProjectInformationDialog : Form
    {
        private readonly TextBox textProjectName;
        private readonly TextBox textProjectPath;
        private readonly TextBox textImageDirPath;
        private readonly TextBox textDatabasePath;
        private readonly TextBox textUsedTables;

        public ProjectInformationDialog()
        {
            textProjectName = AddField("Project name:", 0);
            textProjectPath = AddField("Project folder:", 1);
            textImageDirPath = AddField("Images folder:", 2);
            textDatabasePath = AddField("Database:", 3);
            textUsedTables = AddField("Tables:", 4);
            var ok = new Button { Text = "OK", Left = 365, Top = 162, Width = 75, DialogResult = DialogResult.OK };
            Controls.Add(ok);
            AcceptButton = ok;
            // Escape presses OK as well, so the keyboard gives one result whichever key is used.
            CancelButton = ok;
            ClientSize = new Size(452, 197);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Project Information";
        }

        public string ProjectName
        {
            get { return textProjectName.Text; }
            set { textProjectName.Text = value; }
        }

        public string ProjectPath
        {
            get { return textProjectPath.Text; }
            set { textProjectPath.Text = value; }
        }

        public string ImageDirPath
        {
            get { return textImageDirPath.Text; }
            set { textImageDirPath.Text = value; }
        }

        public string DatabasePath
        {
            get { return textDatabasePath.Text; }
            set { textDatabasePath.Text = value; }
        }

        public string UsedTables
        {
            get { return textUsedTables.Text; }
            set { textUsedTables.Text = value; }
        }

        /// <summary>A caption and a read-only box (its text can be copied) on the given line.</summary>
        private TextBox AddField(string caption, int line)
        {
            // Rows are 30 pixels apart. With line = 4 (Tables) the box sits at 12 + 4 * 30 = 132,
            // and its label 3 pixels lower so the text lines up with the box. The OK button at 162
            // sits just below that last row.
            var box = new TextBox { Left = 110, Top = 12 + line * 30, Width = 330, ReadOnly = true };
            Controls.Add(new Label { Text = caption, Left = 12, Top = 15 + line * 30, Width = 95 });
            Controls.Add(box);
            return box;
        }
    }
}
