// Stand-in for the maker's BLM library: the global configuration, and sign-in. Sign-in is a
// service that cannot be had: the users and their rights come from a plain file next to the
// program (users.txt: one user a line, "name|password|right,right,...").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BLM
{
    public enum LogonWays
    {
        None,
        Internal,
        External,
    }

    /// <summary>The program-wide settings, kept in GlobalConfiguration.xml next to the program.</summary>
    public class GlobalConfiguration : ISettingsStore
    {
        private static GlobalConfiguration instance;
        private readonly Dictionary<string, string> values;

        private GlobalConfiguration()
        {
            values = File.Exists(FilePath)
                ? XDocument.Load(FilePath).Root.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value)
                : new Dictionary<string, string>();
        }

        public static string FilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GlobalConfiguration.xml");

        public static GlobalConfiguration Instance => instance ?? (instance = new GlobalConfiguration());

        /// <summary>Reads the file again (after it was changed).</summary>
        public static void Reload()
        {
            instance = null;
        }

        public LogonWays LogonWays
        {
            get { return (LogonWays)Enum.Parse(typeof(LogonWays), ((ISettingsStore)this).GetValue("LogonWays") ?? "None"); }
            set { ((ISettingsStore)this).SetValue("LogonWays", value.ToString()); }
        }

        public bool AutoOpenLastProject
        {
            get { return bool.Parse(((ISettingsStore)this).GetValue("AutoOpenLastProject") ?? "false"); }
            set { ((ISettingsStore)this).SetValue("AutoOpenLastProject", value.ToString()); }
        }

        public Setting<string> WorkspaceDirectory => new Setting<string>(this, "WorkspaceDirectory", null);

        string ISettingsStore.GetValue(string name)
        {
            return values.TryGetValue(name, out string v) && v.Length > 0 ? v : null;
        }

        void ISettingsStore.SetValue(string name, string value)
        {
            values[name] = value ?? "";
        }

        public static void Save()
        {
            new XDocument(new XElement("GlobalConfiguration", Instance.values.Select(kv => new XElement(kv.Key, kv.Value)))).Save(FilePath);
        }
    }

    public class UserDetails
    {
        public string LoginName { get; set; }
        public bool IsAdmin { get; set; }
        public bool CanPrint { get; set; }
        public bool CanImportData { get; set; }
        public bool CanExportData { get; set; }
        public bool CanAddRecords { get; set; }
        public bool CanDeleteRecords { get; set; }
        public bool CanEditRecords { get; set; }
        public bool CanCaptureAndSaveImage { get; set; }
    }

    /// <summary>Signs users in against users.txt next to the program.</summary>
    public class LoginService
    {
        public static LoginService Instance { get; } = new LoginService();

        public static string UsersFilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.txt");

        /// <summary>The signed-in user; null when nobody is.</summary>
        public UserDetails User { get; private set; }

        /// <summary>Whether the user may work: someone signed in, or no sign-in is configured.</summary>
        public bool IsLoggedIn => User != null || GlobalConfiguration.Instance.LogonWays == LogonWays.None;

        private static IEnumerable<string[]> Users()
        {
            if (!File.Exists(UsersFilePath)) return Enumerable.Empty<string[]>();
            return File.ReadAllLines(UsersFilePath).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => l.Split('|'));
        }

        private static UserDetails ToUser(string[] fields)
        {
            var rights = new HashSet<string>((fields.Length > 2 ? fields[2] : "").Split(',').Select(r => r.Trim()), StringComparer.OrdinalIgnoreCase);
            bool all = rights.Contains("Admin");
            return new UserDetails
            {
                LoginName = fields[0],
                IsAdmin = all,
                CanPrint = all || rights.Contains("Print"),
                CanImportData = all || rights.Contains("ImportData"),
                CanExportData = all || rights.Contains("ExportData"),
                CanAddRecords = all || rights.Contains("AddRecords"),
                CanDeleteRecords = all || rights.Contains("DeleteRecords"),
                CanEditRecords = all || rights.Contains("EditRecords"),
                CanCaptureAndSaveImage = all || rights.Contains("CaptureAndSaveImage"),
            };
        }

        /// <summary>Signs a user in by name and password; false, and the signed-in user unchanged, when they do not match.</summary>
        public bool Login(string userName, string password)
        {
            string[] user = Users().FirstOrDefault(u => string.Equals(u[0], userName, StringComparison.OrdinalIgnoreCase) && u.Length > 1 && u[1] == password);
            if (user == null) return false;
            User = ToUser(user);
            return true;
        }

        /// <summary>Signs in a user an external login system has already checked; its rights come from users.txt.</summary>
        public void ExternalLogin(string userName)
        {
            string[] user = Users().FirstOrDefault(u => string.Equals(u[0], userName, StringComparison.OrdinalIgnoreCase));
            User = user != null ? ToUser(user) : new UserDetails { LoginName = userName };
        }

        public void Logout()
        {
            User = null;
        }
    }
}
