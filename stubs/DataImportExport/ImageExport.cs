// Stand-in for the maker's DataImportExport library, its picture export: each record's image (a
// file the record names, or the record's picture bytes) written to a folder, one file a record.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Common;
using DataImportExport.Formats;

namespace DataImportExport
{
    public class ImageExport
    {
        /// <summary>
        /// Asks for the folder (kept in the options), then exports the image of every record the
        /// grid shows, named by the options' picture name field.
        /// </summary>
        public void DoExport(DataGridView grid, ExportOptions options, string dbPath, DataSourceProperties.TBL_ImagePropertiesRow filter, DataSourceProperties dsp)
        {
            Form owner = grid.FindForm();
            using (var dialog = new FolderBrowserDialog { Description = "Export the images of " + dbPath + " (" + filter.DS_COLUMN_NAME + ") to:", SelectedPath = options.PicturesDirectory ?? "" })
            {
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                {
                    return;
                }
                options.PicturesDirectory = dialog.SelectedPath;
            }
            DataRow[] rows = grid.Rows.Cast<DataGridViewRow>().Select(r => r.DataBoundItem).OfType<DataRowView>().Select(v => v.Row).ToArray();
            int exported = 0;
            for (int i = 0; i < rows.Length; i++)
            {
                if (ExportImage(rows[i], filter, options.PicturesDirectory, options.PictureNameField, i + 1)) exported++;
            }
            MessageBox.Show(owner, string.Format("The images of {0} of {1} records were exported to {2}.", exported, rows.Length, options.PicturesDirectory),
                "Export Images", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Writes the record's image into the folder, named by the value of <paramref name="nameField"/>,
        /// or else by the image file's own name, or else by <paramref name="number"/>. A file-path
        /// image is resolved against DS_INIT_PATH unless full paths are saved.
        /// </summary>
        /// <returns>False when the record has no image, or its image file is missing.</returns>
        public static bool ExportImage(DataRow row, DataSourceProperties.TBL_ImagePropertiesRow image, string folder, string nameField, int number)
        {
            object value = row[image.DS_COLUMN_NAME];
            byte[] bytes = value as byte[];
            string source = null;
            if ((Enums.ImageColumnType)image.DS_COLUMN_TYPE == Enums.ImageColumnType.Binary)
            {
                if (bytes == null || bytes.Length == 0) return false;
            }
            else
            {
                source = FileFormats.FormatValue(value);
                if (source == "") return false;
                if (!image.ED_SAVE_FULL_PATH) source = Path.Combine(image.DS_INIT_PATH, source);
                if (!File.Exists(source)) return false;
            }
            string name = string.IsNullOrEmpty(nameField) ? null : FileFormats.FormatValue(row[nameField]);
            if (string.IsNullOrEmpty(name)) name = source != null ? Path.GetFileNameWithoutExtension(source) : number.ToString();
            name = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            string target = Path.Combine(folder, name + (source != null ? Path.GetExtension(source) : "." + image.ED_IMAGE_EXTENSION.TrimStart('.')));
            Directory.CreateDirectory(folder);
            if (source != null) File.Copy(source, target, true);
            else File.WriteAllBytes(target, bytes);
            return true;
        }
    }
}
