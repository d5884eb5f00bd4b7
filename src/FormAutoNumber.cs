/*
 * A small modal dialog holding one number box. The caller sets AutoNumValue before showing it and
 * reads it back after the dialog closes with OK. Enter and Escape press the OK and Cancel buttons.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CardProduction
{
    /// <summary>Image > Auto Number Options: edits the number the next automatic image name takes.</summary>
    public class FormAutoNumber : Form
    {
        private readonly NumericUpDown numAutoNum;

        public FormAutoNumber()
        {
            // Minimum and Maximum cover the whole int range. Any int the setter passes is
            // therefore in range (NumericUpDown throws outside Minimum..Maximum), and the getter's
            // cast back to int cannot overflow.
            numAutoNum = new NumericUpDown { Left = 130, Top = 12, Width = 150, Minimum = int.MinValue, Maximum = int.MaxValue };
            var ok = new Button { Text = "OK", Left = 124, Top = 48, Width = 75, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Left = 205, Top = 48, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { new Label { Text = "Next auto number:", Left = 12, Top = 15, Width = 115 }, numAutoNum, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(292, 83);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Auto Numbering";
        }

        public int AutoNumValue
        {
            get { return (int)numAutoNum.Value; }
            set { numAutoNum.Value = value; }
        }
    }
}
