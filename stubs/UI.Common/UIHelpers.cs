// Stand-in for the maker's UI.Common library (UIHelpers): the program's message, question and
// error boxes, shown with the standard Windows Forms MessageBox.
using System;
using System.Windows.Forms;

namespace UI.Common
{
    public static class UIHelpers
    {
        public static void ErrorBox(IWin32Window owner, Exception ex, bool fatal = false)
        {
            global::Common.Logger.Instance.Error(ex);
            System.Windows.Forms.MessageBox.Show(owner, ex.Message, fatal ? "Fatal Error" : "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
