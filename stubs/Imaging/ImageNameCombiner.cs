// Stand-in for the maker's Common.ImageNameCombiner: the file name a record's photo is saved
// under, made from the record's values.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Common
{
    public static class ImageNameCombiner
    {
        /// <summary>
        /// Joins with "_" the row's values of the columns listed in the filter's
        /// ED_FILE_NAME_COLUMNS, puts "_" for each character a file name cannot hold and adds
        /// ED_IMAGE_EXTENSION. False, with the reason in errMessage, when no column is listed or
        /// a listed column is missing or empty.
        /// </summary>
        public static bool CreateAutoImageName(ref string imageName, DataGridViewRow row, DataSourceProperties dsp,
                                               DataSourceProperties.TBL_ImagePropertiesRow filter, ref string errMessage)
        {
            string[] columns = filter.ED_FILE_NAME_COLUMNS.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToArray();
            if (columns.Length == 0)
            {
                errMessage = "No columns are set to make the image file name from";
                return false;
            }
            var values = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                if (!row.DataGridView.Columns.Contains(columns[i]))
                {
                    errMessage = string.Format("The column '{0}' used in the image file name does not exist", columns[i]);
                    return false;
                }
                values[i] = Convert.ToString(row.Cells[columns[i]].Value, CultureInfo.InvariantCulture).Trim();
                if (values[i].Length == 0)
                {
                    errMessage = string.Format("The column '{0}' used in the image file name is empty", columns[i]);
                    return false;
                }
            }
            string name = new string(string.Join("_", values).Select(c => c < ' ' || "\\/:*?\"<>|".IndexOf(c) >= 0 ? '_' : c).ToArray());
            imageName = name + "." + filter.ED_IMAGE_EXTENSION.TrimStart('.');
            return true;
        }
    }
}
