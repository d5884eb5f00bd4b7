/*
 * Declares a delegate type that takes a Windows Forms key and returns a bool.
 */
#region Using Directives


#endregion

namespace CardProduction
{
    public delegate bool ShortcutEventHandler(System.Windows.Forms.Keys key);

}
