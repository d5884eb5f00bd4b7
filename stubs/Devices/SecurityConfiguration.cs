// Stand-in for the maker's Common library (SecurityConfiguration): which encodings the machine's
// administrator allows when printing. Kept in the machine's settings (RegistrySettingsProvider,
// HKEY_LOCAL_MACHINE, section "PrintingSecurity", values "True"/"False").
using System.Collections.Generic;

namespace Common
{
    public static class SecurityConfiguration
    {
        /// <summary>
        /// "MagneticField" and "SmartCardField": whether magnetic-stripe and smart-card encoding are
        /// allowed; one that is not set is allowed. Empty when neither is set.
        /// </summary>
        public static Dictionary<string, bool> GetPrintingSecuritySettings()
        {
            var settings = new Dictionary<string, bool>();
            object magnetic = Get("MagneticField");
            object smartCard = Get("SmartCardField");
            if (magnetic != null || smartCard != null)
            {
                settings["MagneticField"] = magnetic == null || bool.Parse(magnetic.ToString());
                settings["SmartCardField"] = smartCard == null || bool.Parse(smartCard.ToString());
            }
            return settings;
        }

        private static object Get(string key)
        {
            return RegistrySettingsProvider.GetKeyValue("PrintingSecurity", key, RegistrySettingsProvider.SettingsLevel.HKEY_LOCAL_MACHINE);
        }
    }
}
