// Stand-in for the maker's DesignerControls library: the card's magnetic stripe and smart-card chip
// controls. They mark what an encoder writes; the card's drawing shows the stripe only in preview.
using System.Windows.Forms;
using Common;
using static Common.Enums;

namespace DesignerControls
{
    /// <summary>The sentinels a printer's magnetic encoder expects around each track (Fargo's).</summary>
    public class MagneticStripConfiguration
    {
        public string ManufacturerEncoding => "~";

        public string TrackOneStart => "%";

        public string TrackOneStop => "?";

        public string TrackTwoStart => ";";

        public string TrackTwoStop => "?";

        public string TrackThreeStart => ";";

        public string TrackThreeStop => "?";
    }

    public class MagneticPathControl : Control
    {
        public DataSources DataSource { get; set; }

        /// <summary>The tracks (TBL_MagneticFields) and their columns (TBL_LabelProperties rows by RelatedId).</summary>
        public DataSourceProperties DataSourceFilter { get; set; }

        /// <summary>The constant tracks, used when the control is not bound.</summary>
        public string TrackOne { get; set; }

        public string TrackTwo { get; set; }

        public string TrackThree { get; set; }

        public MagneticStripConfiguration GetMagneticStripConfiguration() => new MagneticStripConfiguration();
    }

    /// <summary>The chip of a smart card: the plug-in that encodes it and that plug-in's data.</summary>
    public class SmartCardControl : Control
    {
        public string PluginName { get; set; }

        public string PluginData { get; set; }
    }
}
