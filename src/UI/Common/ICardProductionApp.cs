using System.Collections.Generic;
using System.Drawing;
using ZalvaZo.Cloud.BL;

namespace UI.Common
{
    /// <summary>
    /// The main form as the print server drives it.
    /// </summary>
    public interface ICardProductionApp
    {
        /// <summary>
        /// True when the current project was kept, false when the project was loaded now.
        /// </summary>
        bool EnsureProjectIsLoaded(string projectFilePath, CloudProject cloudProject, bool sdkMode);

        /// <summary>
        /// Replaces the records with this one; byte[] columns take Base64 strings.
        /// </summary>
        void LoadData(Dictionary<string, object> record);

        /// <summary>
        /// The current record's card: [front, back].
        /// </summary>
        Bitmap[] GetCardPreview();

        bool PrintFast();
        bool IsSDKMode();
    }
}
