// Stand-in for the maker's Common library (Common.MagneticStrip): the text of a record's magnetic
// stripe tracks, from a magnetic stripe control's bindings.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Common.Enums;

namespace Common.MagneticStrip
{
    public static class MagneticStripUtils
    {
        /// <summary>
        /// The enabled tracks of a row: for each track (TBL_MagneticFields), its label property rows
        /// (RelatedId = the track's id), each the prefix, the column's value and the suffix. A track
        /// is enabled by its first label property row.
        /// </summary>
        public static Dictionary<MagneticFieldTrack, string> GetTracks(DataSourceProperties properties, DataTable table, int rowIndex)
        {
            var tracks = new Dictionary<MagneticFieldTrack, string>();
            DataRow row = table.Rows[rowIndex];
            foreach (DataSourceProperties.TBL_MagneticFieldsRow track in properties.TBL_MagneticFields.Rows)
            {
                DataSourceProperties.TBL_LabelPropertiesRow[] labels = properties.TBL_LabelProperties.Select("RelatedId=" + track.id);
                if (labels.Length == 0 || !labels[0].IS_ENABLED) continue;
                tracks[(MagneticFieldTrack)track.TRACK_NUMBER] = string.Concat(labels.Select(label =>
                {
                    string column = label.DATA_COLUMN_NAME.Trim();
                    return label.PREFIX_VALUE + (table.Columns.Contains(column) ? Convert.ToString(row[column]) : "") + label.SUFFIX_VALUE;
                }));
            }
            return tracks;
        }
    }
}
