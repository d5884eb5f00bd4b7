// Stand-in for the maker's RunTimeControls library: the form view's controls. FormMain fills them
// from the current record and writes an edited control's value back into its bound column.
using System;
using System.Globalization;
using System.Windows.Forms;
using Common;
using DesignerControls;
using static Common.Enums;

namespace RunTimeControls
{
    /// <summary>A form view control that edits a column of the record.</summary>
    public interface IRunTimeControl
    {
        /// <summary>Raised when the control's value changes.</summary>
        event EventHandler ValueChanged;

        /// <summary>The bound column, or null.</summary>
        string GetDataMember();

        object GetValue();
    }

    /// <summary>The form view's surface.</summary>
    public class RunTimeFormPanel : Panel
    {
        private bool entered;

        /// <summary>Whether the background image is stored in the project (else it is read from BackgroundImagePath).</summary>
        public bool EmbeddedResource { get; set; }

        public string BackgroundImagePath { get; set; }

        /// <summary>
        /// Mono raises Enter again each time the focus moves from one of the panel's controls to
        /// another; as on Windows, the panel is entered once until it is left.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            if (entered) return;
            entered = true;
            base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            entered = false;
            base.OnLeave(e);
        }
    }

    public class RunTimeTextBoxControl : FormTextBoxControl, IRunTimeControl
    {
        public event EventHandler ValueChanged;

        public string GetDataMember() => DataSourceMethods.BoundColumn(DataSource, DataSourceFilter);

        public object GetValue() => Text;

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            ValueChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// A drop-down whose items are its CustomItems, or a lookup table's column
    /// (DataSourceFilterForValues); its value goes to the bound column.
    /// </summary>
    public class RunTimeDropDownControl : ComboBox, IRunTimeControl
    {
        public event EventHandler ValueChanged;

        public new DataSources DataSource { get; set; }

        public DataSourceProperties DataSourceFilter { get; set; }

        /// <summary>The lookup table and column of the items (TBL_DropDownProperties).</summary>
        public DataSourceProperties DataSourceFilterForValues { get; set; }

        public string[] CustomItems { get; set; }

        /// <summary>Set while FormMain fills the control, so no ValueChanged is raised.</summary>
        public bool Loading { get; set; }

        /// <summary>The list the items come from (ComboBox.DataSource).</summary>
        public object BaseDataSource
        {
            get => base.DataSource;
            set => base.DataSource = value;
        }

        /// <summary>The selected item's value; setting a value that is not in the list selects nothing.</summary>
        public new object SelectedValue
        {
            get => base.SelectedValue;
            set
            {
                base.SelectedValue = value;
                if (Convert.ToString(base.SelectedValue, CultureInfo.InvariantCulture) != Convert.ToString(value, CultureInfo.InvariantCulture))
                {
                    SelectedIndex = -1;
                }
            }
        }

        public string GetDataMember() => DataSourceMethods.BoundColumn(DataSource, DataSourceFilter);

        public object GetValue() => SelectedValue ?? Text;

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (!Loading) ValueChanged?.Invoke(this, e);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (!Loading) ValueChanged?.Invoke(this, e);
        }
    }

    public class RunTimeConfirmBoxControl : FormConfirmBoxControl
    {
    }

    public class RunTimeImageControl : ImageControl
    {
    }

    /// <summary>A label showing its own text, or its bound columns' values.</summary>
    public class RunTimeFormLabel : Label
    {
        public DataSources DataSource { get; set; }

        public DataSourceProperties DataSourceFilter { get; set; }
    }
}
