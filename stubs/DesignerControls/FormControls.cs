// Stand-in for the maker's DesignerControls library: the design types of the form view's text box
// and confirm box (the form view builds their RunTimeControls subclasses). A text box placed on a
// card side draws its text there like a label.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Common;
using static Common.Enums;

namespace DesignerControls
{
    public class FormTextBoxControl : TextBox, ICardElement
    {
        public DataSources DataSource { get; set; }

        /// <summary>The bound column (the first TBL_LabelProperties row) with its prefix and suffix.</summary>
        public DataSourceProperties DataSourceFilter { get; set; }

        public void LoadData(Dictionary<string, object> record, string imagesDir)
        {
            if (DataSource == DataSources.DataSource && DataSourceFilter != null)
            {
                Text = DataSourceMethods.ComposeText(DataSourceFilter, column => DataSourceMethods.ValueOf(record, column), "");
            }
        }

        public void Draw(Graphics g)
        {
            var alignment = TextAlign == HorizontalAlignment.Center ? ContentAlignment.MiddleCenter
                : TextAlign == HorizontalAlignment.Right ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
            DataSourceMethods.DrawText(g, this, Text, Bounds, alignment);
        }
    }

    /// <summary>A box where the user types a field's value again to confirm it.</summary>
    public class FormConfirmBoxControl : TextBox
    {
        /// <summary>The name of the form view text box whose value must be typed again.</summary>
        public string ControlToValidate { get; set; }
    }
}
