// Stand-in for the maker's BLM library: printer names, project overrides and user permissions.
using System;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BLM
{
    public static class PrinterNames
    {
        public const string Default = "Default";
        public const string LastUsed = "Last Used";

        /// <summary>
        /// The installed printer a project's printer name means: an installed printer by its name,
        /// "Last Used" the one last chosen for printing, "Default" (or none) the system's default;
        /// a printer that is not installed gives the fallback, or the default when there is none.
        /// </summary>
        public static string GetRealPrinterName(string logicalName, string fallbackRealName)
        {
            string systemDefault = new PrinterSettings().PrinterName;
            if (string.IsNullOrEmpty(logicalName) || logicalName == Default) return systemDefault;
            if (logicalName == LastUsed)
            {
                return Common.RegistrySettingsProvider.GetKeyValue("PrintSettings", "DefaultPrinterName", Common.RegistrySettingsProvider.SettingsLevel.User) as string
                    ?? Common.RegistrySettingsProvider.GetKeyValue("PrintSettings", "DefaultPrinterName", Common.RegistrySettingsProvider.SettingsLevel.HKEY_LOCAL_MACHINE) as string
                    ?? systemDefault;
            }
            if (PrinterSettings.InstalledPrinters.Cast<string>().Contains(logicalName)) return logicalName;
            return fallbackRealName ?? systemDefault;
        }
    }
}

namespace BLM.AppXml
{
    /// <summary>
    /// A project's local overrides, kept beside the project file in "&lt;project file&gt;.override":
    /// &lt;ProjectOverrides&gt;&lt;ProviderName/&gt;&lt;ConnectionString/&gt;&lt;/ProjectOverrides&gt;; each element given replaces that setting.
    /// </summary>
    public class ProjectXml
    {
        private XElement root;

        public static ProjectXml TryLoadProjectOverrides(string projectPath)
        {
            string file = projectPath + ".override";
            return File.Exists(file) ? new ProjectXml { root = XDocument.Load(file).Root } : null;
        }

        public void Override(Common.ProjectConnectionSettings settings)
        {
            settings.ProviderName = (string)root.Element("ProviderName") ?? settings.ProviderName;
            settings.ConnectionString = (string)root.Element("ConnectionString") ?? settings.ConnectionString;
        }
    }
}

namespace BL
{
    /// <summary>What the signed-in user may do beyond the rights of <see cref="BLM.UserDetails"/>.</summary>
    public static class Permission
    {
        public class Right
        {
            internal Func<BLM.UserDetails, bool> Rule;

            /// <summary>True when nobody is signed in (no sign-in is configured) or the user has the right.</summary>
            public bool Allow => BLM.LoginService.Instance.User == null || Rule(BLM.LoginService.Instance.User);
        }

        public static Right ChangeColumnOrder { get; } = new Right { Rule = u => u.IsAdmin || u.CanEditRecords };
    }
}
