// Stand-in for the maker's Common library: the small pick-from-list and type-a-value dialogs.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Common
{
    /// <summary>Lets the user pick one of a list of names; each name stands for the value at its index.</summary>
    public class FormSelectString : Form
    {
        private readonly ComboBox combo;
        private readonly object[] values;

        /// <param name="prompt">Text above the list; null for none.</param>
        /// <param name="label">Text beside the list.</param>
        /// <param name="values">The value of each name, in the same order.</param>
        /// <param name="selectedString">The name chosen at first.</param>
        /// <param name="listOnly">True: only a listed name can be chosen; false: any text may be typed.</param>
        public FormSelectString(string title, string prompt, string label, string[] displayNames, object[] values, string selectedString, bool listOnly)
        {
            this.values = values;
            combo = new ComboBox { Left = 100, Top = 40, Width = 220, DropDownStyle = listOnly ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown };
            combo.Items.AddRange(displayNames);
            combo.SelectedItem = selectedString;
            if (!listOnly)
            {
                combo.Text = selectedString;
            }
            var ok = new Button { Text = "OK", Left = 164, Top = 76, Width = 75, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Left = 245, Top = 76, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = prompt ?? "", Left = 12, Top = 12, Width = 308 },
                new Label { Text = label + ":", Left = 12, Top = 43, Width = 85 }, combo,
                ok, cancel,
            });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(332, 111);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = title;
        }

        public string SelectedString => combo.Text;

        /// <summary>The value of the chosen name; null when the text is not one of the names.</summary>
        public object SelectedValue => combo.FindStringExact(combo.Text) is int i && i >= 0 ? values[i] : null;
    }

    /// <summary>Asks for one value of a given type; OK is taken only when the text converts to it.</summary>
    public class FormInput : Form
    {
        private readonly TextBox input;
        private readonly Type valueType;
        private object value;

        public FormInput(string title, string prompt, Type valueType)
        {
            this.valueType = valueType;
            input = new TextBox { Left = 12, Top = 36, Width = 308 };
            var ok = new Button { Text = "OK", Left = 164, Top = 70, Width = 75 };
            var cancel = new Button { Text = "Cancel", Left = 245, Top = 70, Width = 75, DialogResult = DialogResult.Cancel };
            ok.Click += ok_Click;
            Controls.AddRange(new Control[] { new Label { Text = prompt, Left = 12, Top = 12, Width = 308 }, input, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(332, 105);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = title;
        }

        /// <summary>The value entered, when the value type is int.</summary>
        public int InputInteger => (int)value;

        private void ok_Click(object sender, EventArgs e)
        {
            try
            {
                value = TypeDescriptor.GetConverter(valueType).ConvertFromString(input.Text.Trim());
                DialogResult = DialogResult.OK;
            }
            catch (Exception)
            {
                MessageBox.Show(this, "\"" + input.Text + "\" is not a valid " + valueType.Name + " value.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                input.SelectAll();
                input.Focus();
            }
        }
    }
}
