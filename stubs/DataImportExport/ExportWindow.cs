// Stand-in for the maker's DataImportExport library: the export window (fields, all or selected
// records, pictures, the field marking exported records) and the export it runs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Common;
using DataImportExport.Formats;

namespace DataImportExport
{
    public class ExportWindow : Form
    {
        private readonly string fileName;
        private readonly DataSourceProperties.TBL_ImagePropertiesRow[] imageFields;
        private readonly FillRowsToExportEventHandler fillRows;
        private readonly Action<ExportParameters, DataRow> rowExported;
        private readonly CheckedListBox fieldList = new CheckedListBox { Left = 12, Top = 56, Width = 200, Height = 260, CheckOnClick = true };
        private readonly RadioButton allRows = new RadioButton { Left = 224, Top = 56, Width = 204, Text = "All records", Checked = true };
        private readonly RadioButton selectedRows = new RadioButton { Left = 224, Top = 80, Width = 204, Text = "Selected records only" };
        private readonly CheckBox exportPictures = new CheckBox { Left = 224, Top = 116, Width = 204, Text = "Export pictures to folder:" };
        private readonly TextBox picturesDirectory = new TextBox { Left = 224, Top = 140, Width = 170 };
        private readonly ComboBox pictureNameField = new ComboBox { Left = 224, Top = 186, Width = 204, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox updateExportField = new CheckBox { Left = 224, Top = 222, Width = 204, Text = "Mark exported records in field:" };
        private readonly ComboBox exportField = new ComboBox { Left = 224, Top = 246, Width = 204, DropDownStyle = ComboBoxStyle.DropDownList };

        /// <param name="fileName">The file to export to; its extension names the format.</param>
        /// <param name="rowExported">Called after each record is exported, to write back its export field.</param>
        public ExportWindow(string fileName, string[] availableFields, DataSourceProperties.TBL_ImagePropertiesRow[] imageFields, ProjectConnectionSettings connection,
            FillRowsToExportEventHandler fillRows, Action<ExportParameters, DataRow> rowExported)
        {
            this.fileName = fileName;
            this.imageFields = imageFields;
            this.fillRows = fillRows;
            this.rowExported = rowExported;

            Text = "Export";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(440, 370);
            var browse = new Button { Left = 398, Top = 138, Width = 30, Text = "..." };
            browse.Click += (s, e) => BrowsePicturesDirectory();
            var export = new Button { Left = 272, Top = 334, Width = 75, Text = "Export" };
            export.Click += (s, e) => RunExport();
            var cancel = new Button { Left = 353, Top = 334, Width = 75, Text = "Cancel", DialogResult = DialogResult.Cancel };
            exportPictures.Enabled = picturesDirectory.Enabled = browse.Enabled = pictureNameField.Enabled = imageFields.Length > 0;
            Controls.AddRange(new Control[]
            {
                new Label { Left = 12, Top = 12, Width = 416, AutoEllipsis = true, Text = "Export to: " + fileName },
                new Label { Left = 12, Top = 38, Width = 200, Text = "Fields:" },
                fieldList, allRows, selectedRows, exportPictures, picturesDirectory, browse,
                new Label { Left = 224, Top = 168, Width = 204, Text = "Named by field (blank: own name):" },
                pictureNameField, updateExportField, exportField, export, cancel,
            });
            AcceptButton = export;
            CancelButton = cancel;
            SetAvailableFields(availableFields);
        }

        /// <summary>When set, the window exports with its options as soon as it shows, and closes (quick export).</summary>
        public bool IgnoreConfiguration { get; set; }

        public void SetOptions(ExportOptions options)
        {
            for (int i = 0; i < fieldList.Items.Count; i++)
            {
                fieldList.SetItemChecked(i, options.Fields.Length == 0 || options.Fields.Contains((string)fieldList.Items[i]));
            }
            selectedRows.Checked = options.SelectedRowsOnly;
            allRows.Checked = !options.SelectedRowsOnly;
            exportPictures.Checked = options.ExportPictures;
            picturesDirectory.Text = options.PicturesDirectory;
            pictureNameField.SelectedIndex = pictureNameField.Items.IndexOf(options.PictureNameField ?? "");
            updateExportField.Checked = options.UpdateExportField;
            exportField.SelectedIndex = options.ExportField == null ? -1 : exportField.Items.IndexOf(options.ExportField);
        }

        /// <summary>Writes the window's choices into the options.</summary>
        public void SaveOptions(ExportOptions options)
        {
            options.Fields = fieldList.CheckedItems.Count == fieldList.Items.Count ? new string[0] : fieldList.CheckedItems.Cast<string>().ToArray();
            options.SelectedRowsOnly = selectedRows.Checked;
            options.ExportPictures = exportPictures.Checked;
            options.PicturesDirectory = picturesDirectory.Text;
            options.PictureNameField = pictureNameField.SelectedItem as string ?? "";
            options.UpdateExportField = updateExportField.Checked;
            options.ExportField = exportField.SelectedItem as string;
        }

        /// <summary>Lists the fields to choose from; a field listed before keeps its choice, a new one is chosen.</summary>
        public void SetAvailableFields(string[] fields)
        {
            var left = fieldList.Items.Cast<string>().Where((f, i) => !fieldList.GetItemChecked(i)).ToList();
            object pictureName = pictureNameField.SelectedItem, marked = exportField.SelectedItem;
            fieldList.Items.Clear();
            pictureNameField.Items.Clear();
            exportField.Items.Clear();
            pictureNameField.Items.Add("");
            foreach (string field in fields)
            {
                fieldList.Items.Add(field, !left.Contains(field));
                pictureNameField.Items.Add(field);
                exportField.Items.Add(field);
            }
            pictureNameField.SelectedIndex = Math.Max(0, pictureNameField.Items.IndexOf(pictureName ?? ""));
            exportField.SelectedIndex = marked == null ? -1 : exportField.Items.IndexOf(marked);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (IgnoreConfiguration)
            {
                RunExport();
                Close();
            }
        }

        private void BrowsePicturesDirectory()
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = picturesDirectory.Text })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) picturesDirectory.Text = dialog.SelectedPath;
            }
        }

        private void RunExport()
        {
            var options = new ExportOptions();
            SaveOptions(options);
            try
            {
                int count = Export(fileName, options, fieldList.Items.Cast<string>().ToArray(), imageFields, fillRows, rowExported);
                MessageBox.Show(this, string.Format("{0} records exported to {1}.", count, fileName), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes the file with the records the program hands over, then for each record exports its
        /// pictures, marks its export field and calls <paramref name="rowExported"/>.
        /// </summary>
        /// <param name="availableFields">The fields in export order; the options' fields choose among them.</param>
        /// <returns>The number of records exported.</returns>
        public static int Export(string fileName, ExportOptions options, string[] availableFields, DataSourceProperties.TBL_ImagePropertiesRow[] imageFields,
            FillRowsToExportEventHandler fillRows, Action<ExportParameters, DataRow> rowExported)
        {
            var parameters = new ExportParameters(options.SelectedRowsOnly);
            fillRows(parameters);
            List<DataRow> rows = parameters.DataRows.ToList();
            if (parameters.ExportSelectedRowsOnly)
            {
                // The grid lists selected rows last selected first.
                rows = rows.OrderBy(r => r.Table.Rows.IndexOf(r)).ToList();
            }
            string[] fields = availableFields.Where(f => (options.Fields.Length == 0 || options.Fields.Contains(f)) && (rows.Count == 0 || rows[0].Table.Columns.Contains(f))).ToArray();
            if (fields.Length == 0)
            {
                throw new InvalidOperationException("Choose at least one field to export.");
            }
            if (options.UpdateExportField && string.IsNullOrEmpty(options.ExportField))
            {
                throw new InvalidOperationException("Choose the field that marks exported records.");
            }
            FileFormats.Write(fileName, fields, rows);
            string picturesDirectory = string.IsNullOrEmpty(options.PicturesDirectory) ? Path.ChangeExtension(fileName, null) + " pictures" : options.PicturesDirectory;
            for (int i = 0; i < rows.Count; i++)
            {
                if (options.ExportPictures)
                {
                    foreach (DataSourceProperties.TBL_ImagePropertiesRow image in imageFields)
                    {
                        string folder = imageFields.Length > 1 ? Path.Combine(picturesDirectory, image.DS_COLUMN_NAME) : picturesDirectory;
                        ImageExport.ExportImage(rows[i], image, folder, options.PictureNameField, i + 1);
                    }
                }
                if (options.UpdateExportField)
                {
                    MarkExported(rows[i], options.ExportField);
                }
                rowExported(parameters, rows[i]);
            }
            return rows.Count;
        }

        /// <summary>Marks a record exported as <see cref="ExportOptions.ExportField"/> tells.</summary>
        public static void MarkExported(DataRow row, string field)
        {
            DataColumn column = row.Table.Columns[field];
            Type type = column.DataType;
            if (type == typeof(bool)) row[column] = true;
            else if (type == typeof(DateTime)) row[column] = DateTime.Now;
            else if (type == typeof(string)) row[column] = DateTime.Now.ToString(CultureInfo.CurrentCulture);
            else row[column] = Convert.ChangeType((row.IsNull(column) ? 0 : Convert.ToInt64(row[column])) + 1, type);
        }
    }
}
