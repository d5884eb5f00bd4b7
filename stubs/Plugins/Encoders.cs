// Stand-in for the maker's card encoder plug-ins (Plugins.EM, PluginContracts, Plugin.FactorySolution,
// BLM.Mifare, Nfc): the EM, Mifare 1K and NFC encoders of the card printer are devices that cannot be
// had. Each takes its settings from the project file, checks that the row's data fits its card,
// and writes what it encoded to the print report and the log; data that does not fit fails the row.
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;
using PluginContracts;
using Plugins.Common;

namespace Plugins.Common
{
    internal static class EncoderHelpers
    {
        /// <summary>
        /// The settings object kept in the project file as the text of the named element (the XML of
        /// Enums.SerializeObject); null, so the encoder is off, when the element is absent or empty.
        /// </summary>
        public static object LoadSettings(string projectFilePath, string elementName)
        {
            var xml = new XmlDocument();
            xml.Load(projectFilePath);
            XmlNode node = xml.SelectSingleNode("//" + elementName);
            return node == null || string.IsNullOrWhiteSpace(node.InnerText) ? null : global::Common.Enums.DesirializeObject(node.InnerText);
        }

        public static void Report(IPrintReport report, string text)
        {
            global::Common.Logger.Instance.Info(text);
            report.Message(text);
        }
    }
}

namespace Plugins.EM
{
    [Serializable]
    public class EMPlugSettings
    {
        public bool Enabled { get; set; }

        /// <summary>The column whose value is the number written to the card.</summary>
        public string FieldName { get; set; }
    }
}

namespace Plugins.EM.Plugin
{
    /// <summary>Writes a 40-bit card number (EM4102 style) to the EM card in the printer.</summary>
    public class EMPlugin
    {
        private readonly string printerName;
        private readonly IPrintReport report;

        public EMPlugin(EMPlugSettings settings, string printerName, IPrintReport report)
        {
            this.printerName = printerName;
            this.report = report;
        }

        /// <summary>The project's &lt;EMPluginSettings&gt;; null when it has none.</summary>
        public static EMPlugSettings LoadSettings(string projectFilePath)
        {
            return (EMPlugSettings)EncoderHelpers.LoadSettings(projectFilePath, "EMPluginSettings");
        }

        public void Encode(object rowKey)
        {
            if (!ulong.TryParse(Convert.ToString(rowKey, CultureInfo.InvariantCulture), out ulong number) || number > 0xFFFFFFFFFF)
            {
                throw new ArgumentException("The EM card number must be a number of at most 40 bits: '" + rowKey + "'");
            }
            EncoderHelpers.Report(report, string.Format("EM card encoded on {0}: {1:X10}", printerName, number));
        }
    }
}

namespace PluginContracts
{
    /// <summary>One 16-byte block of a Mifare 1K card and the column whose text is written to it.</summary>
    public class MifareBlock
    {
        public int Block { get; set; }
        public string FieldName { get; set; }
    }

    public interface IMifarePlugSettings
    {
        bool Enabled { get; }
        MifareBlock[] Blocks { get; }
    }

    public interface IMifarePlugin
    {
        /// <param name="key">The sectors' key A; null for the factory key.</param>
        void Encode(MifareBlock[] blocks, DataRow row, byte[] key);
    }

    public interface INfcPlugSettings
    {
        bool Enabled { get; }

        /// <summary>The column whose text is written to the tag.</summary>
        string FieldName { get; }
    }

    public interface INfcPlugin
    {
        void Encode(INfcPlugSettings settings, DataRow row);
    }
}

namespace Plugin.FactorySolution
{
    public static class PluginFactory
    {
        public static IMifarePlugin CreateMifarePlug(IMifarePlugSettings settings, string printerName, IPrintReport report)
        {
            return new BLM.Mifare.MifarePlugin(printerName, report);
        }

        public static INfcPlugin CreateNfcPlug(INfcPlugSettings settings, string printerName, IPrintReport report)
        {
            return new Nfc.NfcPlugin(printerName, report);
        }
    }
}

namespace BLM.Mifare
{
    [Serializable]
    public class MifarePlugSettings : IMifarePlugSettings
    {
        public bool Enabled { get; set; }
        public MifareBlock[] Blocks { get; set; }
    }

    public class MifarePlugin : IMifarePlugin
    {
        private readonly string printerName;
        private readonly IPrintReport report;

        public MifarePlugin(string printerName, IPrintReport report)
        {
            this.printerName = printerName;
            this.report = report;
        }

        /// <summary>The project's &lt;MifarePluginSettings&gt;; null when it has none.</summary>
        public static IMifarePlugSettings LoadSettings(string projectFilePath)
        {
            return (IMifarePlugSettings)EncoderHelpers.LoadSettings(projectFilePath, "MifarePluginSettings");
        }

        /// <summary>Block 0 (the maker's) and each sector's last block (its keys) cannot take data.</summary>
        public void Encode(MifareBlock[] blocks, DataRow row, byte[] key)
        {
            foreach (MifareBlock block in blocks)
            {
                byte[] data = Encoding.UTF8.GetBytes(Convert.ToString(row[block.FieldName], CultureInfo.InvariantCulture));
                if (block.Block <= 0 || block.Block >= 64 || block.Block % 4 == 3)
                {
                    throw new ArgumentException("Mifare 1K block " + block.Block + " cannot hold data");
                }
                if (data.Length > 16)
                {
                    throw new ArgumentException(block.FieldName + " does not fit in a 16-byte Mifare block");
                }
                Array.Resize(ref data, 16);
                EncoderHelpers.Report(report, string.Format("Mifare block {0} encoded on {1} with key {2}: {3}", block.Block, printerName,
                    key == null ? "FFFFFFFFFFFF" : BitConverter.ToString(key).Replace("-", ""), BitConverter.ToString(data).Replace("-", "")));
            }
        }
    }
}

namespace Nfc
{
    [Serializable]
    public class NfcPlugSettings : INfcPlugSettings
    {
        public bool Enabled { get; set; }
        public string FieldName { get; set; }
    }

    public class NfcPlugin : INfcPlugin
    {
        private readonly string printerName;
        private readonly IPrintReport report;

        public NfcPlugin(string printerName, IPrintReport report)
        {
            this.printerName = printerName;
            this.report = report;
        }

        /// <summary>The project's &lt;NfcPluginSettings&gt;; null when it has none.</summary>
        public static INfcPlugSettings LoadSettings(string projectFilePath)
        {
            return (INfcPlugSettings)EncoderHelpers.LoadSettings(projectFilePath, "NfcPluginSettings");
        }

        public void Encode(INfcPlugSettings settings, DataRow row)
        {
            EncoderHelpers.Report(report, string.Format("NFC tag encoded on {0}: {1}", printerName, row[settings.FieldName]));
        }
    }
}
