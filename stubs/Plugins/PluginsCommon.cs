// Stand-in for the maker's Plugins.Common library: the contracts between the program (the plug-in
// host) and its plug-ins, and the settings of the Inet serial reader a project keeps.
using System;
using System.Data;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Plugins.Common
{
    /// <summary>Where plug-ins and encoders tell the user how printing goes (the print status window).</summary>
    public interface IPrintReport
    {
        void Message(string text);
    }

    public interface IProductionProject
    {
        string GetPrinterName();
    }

    /// <summary>The program as its plug-ins see it.</summary>
    public interface IPluginHost
    {
        IWin32Window MainWindow { get; }

        /// <summary>Closes the program; false when closing was cancelled.</summary>
        bool Close();

        IPrintReport GetPrintReport();

        void ReloadData();

        void CommitChanges();

        event PrintEventHandler PrintDocumentBegin;

        event PrintEventHandler PrintDocumentEnd;

        event EventHandler PrintCancelled;

        event EventHandler PrintFailed;

        event EventHandler PrintEnd;
    }

    /// <summary>One row of a print run, as handed to the smart-card plug-ins.</summary>
    public class PrintRowEventArgs : EventArgs
    {
        public PrintRowEventArgs(DataRow row, string printerName, IPrintReport report, Exception error)
        {
            Row = row;
            PrinterName = printerName;
            Report = report;
            Error = error;
        }

        public DataRow Row { get; }

        public string PrinterName { get; }

        public IPrintReport Report { get; }

        /// <summary>Why the row failed; null but for OnPrintRowFail.</summary>
        public Exception Error { get; }
    }

    /// <summary>
    /// Encodes the chip of each printed card. A design names its plug-in (by class name) and the
    /// data handed to Prepare; Encode throws when the card cannot be encoded.
    /// </summary>
    public interface ISmartCardPlugin
    {
        /// <summary>Whether the plug-in runs for every card, even when smart-card encoding is unchecked.</summary>
        bool Required { get; }

        void Prepare(string pluginData);

        void OnPrintBegin();

        void OnPrintEnd();

        void OnPrintRowBegin(PrintRowEventArgs e);

        void Encode(PrintRowEventArgs e);

        void OnPrintRowComplete(PrintRowEventArgs e);

        void OnPrintRowCancel(PrintRowEventArgs e);

        void OnPrintRowFail(PrintRowEventArgs e);

        void OnPrintRowEnd(PrintRowEventArgs e);

        /// <summary>A picture was captured into the row.</summary>
        void OnImageCapture(DataRow row);
    }

    public class LoginDetails
    {
        public string UserName { get; set; }
    }

    /// <summary>Signs the user in through an external login system.</summary>
    public interface ILoginPlugin
    {
        /// <summary>The signed-in user, or null when the login failed or was cancelled.</summary>
        LoginDetails Login();
    }

    /// <summary>Adapts how the program reads the project's database.</summary>
    public interface IDatabasePlugin
    {
        string UpdateQuery(string baseQuery);

        /// <summary>The key columns to use instead of the project's; null or empty to keep the project's.</summary>
        string[] GetPrimaryKey();
    }

    /// <summary>The card types the printer's proximity reader reads (InetPlugSettings.CardType names one).</summary>
    public enum FargoCardType
    {
        Prox,
        iClass,
        Mifare,
        EM,
    }

    /// <summary>The proximity (Inet) reader in the card printer.</summary>
    public interface IInetPlugin
    {
        /// <summary>Waits for a card in the reader and returns its serial number (hex digits).</summary>
        /// <param name="readyTimeout">Seconds to wait for a card.</param>
        /// <exception cref="TimeoutException">No card arrived in time.</exception>
        string ReadSerial(string printerName, string serialPortName, FargoCardType cardType, int readyTimeout);

        void Eject(string printerName);
    }

    /// <summary>
    /// A project's Inet reader settings: where the serial read is written (UpdateColumn1, the
    /// sub-number and the custom columns) and how it is cut.
    /// </summary>
    [Serializable]
    public class InetPlugSettings
    {
        public bool Enabled { get; set; }
        public string CardType { get; set; }
        public string SerialPortName { get; set; }
        public int ReadyTimeout { get; set; }
        /// <summary>Seconds to wait after each printed card.</summary>
        public int PreviousJobTimeout { get; set; }
        /// <summary>1-based start and length of the serial kept.</summary>
        public int SNStart { get; set; }
        public int SNLength { get; set; }
        public string UpdateColumn1 { get; set; }
        public bool EnableSubNumber { get; set; }
        public string SubNumberColumn { get; set; }
        public int SubNumberStart { get; set; }
        public int SubNumberLength { get; set; }
        public string CustRowTo { get; set; }
        public string CustFieldNum { get; set; }
        public string CustFieldVal { get; set; }
        /// <summary>Milliseconds CustFieldNum keeps CustFieldVal.</summary>
        public int DelayBeforeUpdate { get; set; }
        public bool IsParityCheck { get; set; }
    }
}

namespace Plugins.Common.Properties
{
    /// <summary>The resources of the Plugins.Common library; the program names the class (an alias) but reads none.</summary>
    public static class Resources
    {
    }
}
