// Stand-in for the maker's DataImportExport library: the import window, which adds the records of
// a CSV, TXT or Excel 2003 file to the project's database table.
using System;
using System.Windows.Forms;
using Common;
using DataImportExport.Connections;
using DataImportExport.Formats;

namespace DataImportExport
{
    public class FormImport : Form
    {
        private readonly ProjectConnectionSettings connection;
        private readonly TextBox file = new TextBox { Left = 12, Top = 56, Width = 380 };

        public FormImport(ProjectConnectionSettings connection, BLM.ImportSettingsXml importSettings, BLM.ProjectSettings projectSettings)
        {
            this.connection = connection;

            Text = "Import into " + TableImporter.GetTableName(connection);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(440, 130);
            var browse = new Button { Left = 398, Top = 54, Width = 30, Text = "..." };
            browse.Click += (s, e) => Browse();
            var import = new Button { Left = 272, Top = 94, Width = 75, Text = "Import" };
            import.Click += (s, e) => RunImport();
            var close = new Button { Left = 353, Top = 94, Width = 75, Text = "Close", DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Left = 12, Top = 12, Width = 416, Height = 36, Text = "A CSV, TXT (tab separated) or Excel 2003 (*.xls) file whose first row names the table's columns:" },
                file, browse, import, close,
            });
            AcceptButton = import;
            CancelButton = close;
        }

        /// <summary>Raised after the file's records were added to the table.</summary>
        public event EventHandler ImportCompleted;

        private void Browse()
        {
            using (var dialog = new OpenFileDialog { Filter = "CSV files (*.csv)|*.csv|TXT files (*.txt)|*.txt|Excel 2003 (*.xls)|*.xls", FileName = file.Text })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) file.Text = dialog.FileName;
            }
        }

        private void RunImport()
        {
            try
            {
                int count = TableImporter.Import(connection, FileFormats.Read(file.Text));
                ImportCompleted?.Invoke(this, EventArgs.Empty);
                MessageBox.Show(this, string.Format("{0} records imported.", count), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
