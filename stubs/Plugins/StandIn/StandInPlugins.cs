// Stand-in plug-ins for the program's Plugins folder, for what cannot be had: an external login
// system, the card printer's proximity (Inet) reader and a smart-card encoder. The database
// plug-in is in an assembly of its own (stubs/Plugins/StandInDatabase).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Plugins.Common;

namespace Plugins.StandIn
{
    /// <summary>The external login system: it signs in the user of the operating system.</summary>
    public class StandInLoginPlugin : ILoginPlugin
    {
        public StandInLoginPlugin(IPluginHost host)
        {
        }

        public LoginDetails Login()
        {
            return new LoginDetails { UserName = Environment.UserName };
        }
    }

    /// <summary>
    /// The printer's proximity reader. Its serial port is a text file here: each line is a card
    /// arriving in the reader, holding the card's serial number, and a read takes it out.
    /// </summary>
    public class StandInInetPlugin : IInetPlugin
    {
        public StandInInetPlugin(IPluginHost host)
        {
        }

        public string ReadSerial(string printerName, string serialPortName, FargoCardType cardType, int readyTimeout)
        {
            DateTime end = DateTime.Now.AddSeconds(readyTimeout);
            while (!File.Exists(serialPortName) || new FileInfo(serialPortName).Length == 0)
            {
                if (DateTime.Now >= end)
                {
                    throw new TimeoutException("No " + cardType + " card arrived in the reader of " + printerName);
                }
                Thread.Sleep(200);
            }
            string[] lines = File.ReadAllLines(serialPortName);
            File.WriteAllLines(serialPortName, lines.Skip(1));
            global::Common.Logger.Instance.Info("Card read in " + printerName + ": " + lines[0]);
            return lines[0].Trim();
        }

        public void Eject(string printerName)
        {
            global::Common.Logger.Instance.Info("Card ejected from " + printerName);
        }
    }

    /// <summary>
    /// Writes to the card's chip the row's columns that the card design's plug-in data names
    /// (separated by commas), telling each to the print report; a column the row lacks fails the card.
    /// </summary>
    public class StandInSmartCardPlugin : ISmartCardPlugin
    {
        private string[] columns = new string[0];

        public StandInSmartCardPlugin(IPluginHost host)
        {
        }

        public bool Required => false;

        public void Prepare(string pluginData)
        {
            columns = (pluginData ?? "").Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToArray();
        }

        public void Encode(PrintRowEventArgs e)
        {
            foreach (string column in columns)
            {
                string text = string.Format("Smart card encoded on {0}: {1} = {2}", e.PrinterName, column, e.Row[column]);
                Log(text);
                e.Report.Message(text);
            }
        }

        public void OnPrintBegin() => Log("Print begins");

        public void OnPrintEnd() => Log("Print ends");

        public void OnPrintRowBegin(PrintRowEventArgs e) => Log("Row begins");

        public void OnPrintRowComplete(PrintRowEventArgs e) => Log("Row completed");

        public void OnPrintRowCancel(PrintRowEventArgs e) => Log("Row cancelled");

        public void OnPrintRowFail(PrintRowEventArgs e) => Log("Row failed: " + e.Error.Message);

        public void OnPrintRowEnd(PrintRowEventArgs e) => Log("Row ends");

        public void OnImageCapture(System.Data.DataRow row) => Log("Image captured");

        private static void Log(string text)
        {
            global::Common.Logger.Instance.Info("Smart card plug-in: " + text);
        }
    }
}
