// Stand-in for the maker's Common library: where the program keeps its per-user values (the
// registry, which Mono keeps under ~/.mono/registry), and the recent projects list.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Common
{
    public static class RegistrySettingsProvider
    {
        public enum SettingsLevel
        {
            User,
            user = User,
            Project = User,
            HKEY_LOCAL_MACHINE,
        }

        public const string RootKey = @"Software\CardProduction";

        private static RegistryKey Hive(SettingsLevel level)
        {
            return level == SettingsLevel.HKEY_LOCAL_MACHINE ? Registry.LocalMachine : Registry.CurrentUser;
        }

        public static void SaveKeyValue(string section, string key, object value, SettingsLevel level)
        {
            using (RegistryKey k = Hive(level).CreateSubKey(RootKey + @"\" + section))
            {
                k.SetValue(key, value);
            }
        }

        /// <summary>The value saved under the section and key, or null when there is none.</summary>
        public static object GetKeyValue(string section, string key, SettingsLevel level)
        {
            using (RegistryKey k = Hive(level).OpenSubKey(RootKey + @"\" + section))
            {
                return k?.GetValue(key);
            }
        }
    }

    /// <summary>The folder of the program's per-user files.</summary>
    public static class UserFolders
    {
        public static string AppData
        {
            get
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CardProduction");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    /// <summary>A named list of project paths, kept in a file of the user's folder.</summary>
    public class RecentProjectsStorage
    {
        private readonly string file;

        public RecentProjectsStorage(string name)
        {
            file = Path.Combine(UserFolders.AppData, name + ".txt");
            Items = new StringCollection();
            if (File.Exists(file))
            {
                Items.AddRange(File.ReadAllLines(file).Where(l => l.Length > 0).ToArray());
            }
        }

        public StringCollection Items { get; }

        public void Save()
        {
            File.WriteAllLines(file, Items.Cast<string>());
        }
    }

    /// <summary>The most recently opened projects, newest first.</summary>
    public class RecentProjects
    {
        public const int MaxCount = 9;

        private readonly RecentProjectsStorage storage;

        public RecentProjects(RecentProjectsStorage storage)
        {
            this.storage = storage;
        }

        public StringCollection GetList()
        {
            return storage.Items;
        }

        public void AddProject(string path)
        {
            storage.Items.Remove(path);
            storage.Items.Insert(0, path);
            while (storage.Items.Count > MaxCount)
            {
                storage.Items.RemoveAt(storage.Items.Count - 1);
            }
        }
    }
}
