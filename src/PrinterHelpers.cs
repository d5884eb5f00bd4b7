using System;
using System.Linq;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using log4net;
using System.Windows.Forms;
using UI.Common;

namespace CardProduction
{
    public class PrinterHelpers
    {
        private static readonly ILog log = Common.Logger.Instance;

        /// <summary>
        /// A DLL that is a part of FabroNetAPI project, thus we need to copy it from there.
        /// Post build even in FabroNetAPI project must contain a command 
        /// copy $(TargetPath) $(SolutionDir)$(ConfigurationName)
        /// to copy the DLL explicitely after each build
        /// </summary>
        /// <param name="printerName"></param>
        /// <param name="hDevMode"></param>
        [ DllImport("UnmanagedHelpers.dll", EntryPoint = "GetPrinterHdevMode", CharSet = CharSet.Unicode, PreserveSig=false)]
        public static extern void GetPrinterSettings(string printerName, out IntPtr hDevMode); 

        /// <summary>
        /// PreserveSig is false, so a failing HRESULT from the native call surfaces as a managed
        /// exception instead of a return value.
        /// </summary>
        [ DllImport("UnmanagedHelpers.dll", EntryPoint = "SetPrinterHdevMode", CharSet= CharSet.Unicode, PreserveSig=false)]
        public static extern void SavePrinterSettings(string printerName, IntPtr hDevMode);

        /// <summary>
        /// Reads the printer settings from the host OS settings
        /// </summary>
        /// <param name="settings">the settings read, null if reading failed</param>
        /// <returns>false if reading failed and the user chose not to continue, true otherwise</returns>
        public static bool LoadOSPrinterSetting(IWin32Window owner, string printerName, out PrinterSettings settings, bool quietMode)
        {
            settings = null;
            try
            {
                // This calls the managed overload below, which logs and rethrows whatever the
                // native read raises.
                settings = GetPrinterSettings(printerName);             
                return true;
            }
            catch (UnauthorizedAccessException ex)
            {
                log.Warn("Failed to read printer settings. Error is: " + ex.ToString());
                return true;
            }
            catch (Exception) {
                // In quiet mode no dialog may block, so any failure is treated as "continue" with
                // settings left null.
                if (quietMode)
                {
                    return true;
                }
                // Yes is the default button, so pressing Enter continues with settings still null.
                DialogResult dialogResult = UIHelpers.QuestionBox(owner, "Failed to load printer settings.\n\nPrinter settings being used by the application might be different than the one you previously set.\n\nIn case you select to continue with current operation please review the printer settings before actually printing.\n\nContinue ?", "Printer Settings", MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1);
                if (dialogResult == DialogResult.Yes)
                {
                    return true;
                }
                else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns settings built from the printer's stored DEVMODE; any failure is logged and
        /// rethrown to the caller.
        /// </summary>
        public static PrinterSettings GetPrinterSettings(string printerName){
            IntPtr hDevMode = IntPtr.Zero;
            try
            {
                GetPrinterSettings(printerName, out hDevMode);
                PrinterSettings settings = new PrinterSettings();
                settings.PrinterName = printerName;
                // SetHdevmode copies the DEVMODE into the settings object, which is why the handle
                // can be freed in the finally block.
                settings.SetHdevmode(hDevMode);
                return settings;
            }
            catch (Exception ex) {
                log.Error("Failed to read printer settings. Error is: " + ex.ToString());
                throw;
            }
            finally
            {
                // Runs on success and failure; if the native call threw before assigning, hDevMode
                // is still IntPtr.Zero.
                Marshal.FreeHGlobal(hDevMode);
            }
        }

        /// <summary>
        /// Copies only the listed page and copy fields plus the printer name; the DEVMODE of the
        /// source, such as paper or orientation, is not copied.
        /// </summary>
        public static PrinterSettings ClonePrinterSettings(PrinterSettings printerSettings)
        {
            PrinterSettings cloned = new PrinterSettings();
            cloned.PrinterName = printerSettings.PrinterName;
            cloned.Collate = printerSettings.Collate;
            cloned.Copies = printerSettings.Copies;
            cloned.Duplex = printerSettings.Duplex;
            cloned.FromPage = printerSettings.FromPage;
            cloned.MaximumPage = printerSettings.MaximumPage;
            cloned.MinimumPage = printerSettings.MinimumPage;
            cloned.PrintRange = printerSettings.PrintRange;
            cloned.PrintToFile = printerSettings.PrintToFile;
            cloned.ToPage = printerSettings.ToPage;
            return cloned;
        }

        /// <summary>
        /// Show print dialog box, using passed printerSettings for initial state. 
        /// if user presses Ok in the dialog, user changed settings will be returned, null otherwise.
        /// Save the user changed settings into OS
        /// </summary>
        /// <param name="owner">owner Windows Form</param>
        /// <param name="printerSettings">passed printerSettings</param>
        /// <returns>user selected printer settings. Null is returned if a user cancels the printing dialog</returns>
        public static PrinterSettings ShowPrintDialogAndSaveSettingsIntoOS(IWin32Window owner, PrinterSettings printerSettings) {
            IntPtr hDevMode = IntPtr.Zero;
            try
            {
                using (PrintDialog dialog = new PrintDialog())
                {                    
                    dialog.UseEXDialog = true;
                    // A clone is passed so that changes made in the dialog never alter the
                    // caller's object, even when the user cancels.
                    dialog.PrinterSettings = ClonePrinterSettings(printerSettings);
                    DialogResult dialogResult = dialog.ShowDialog(owner);
                    // On cancel nothing is saved to the OS and null is returned; the finally block
                    // still runs with a zero handle.
                    if (dialogResult != DialogResult.OK)
                    {
                        return null;
                    }
                    try
                    {
                        // GetHdevmode allocates a new global block owned by this method, which is
                        // released in the outer finally.
                        hDevMode = dialog.PrinterSettings.GetHdevmode();
                        SavePrinterSettings(dialog.PrinterSettings.PrinterName, hDevMode);
                    }
                    catch (Exception ex) when (ex is UnauthorizedAccessException || ex is NotImplementedException) {
                        log.Error("PrinterHelpers.SavePrinterSettings failed with error: " + ex.ToString());
                    }
                    return dialog.PrinterSettings;
                }
            }
            finally {
                Marshal.FreeHGlobal(hDevMode);
            }
        }
    }
}
