// Stand-in for the maker's BLM library: a user's settings for one project (window places, export
// and view choices), kept per user in an XML file of the user's folder, one file per project file
// and section.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace BLM
{
    /// <summary>Where settings keep their values as text.</summary>
    public interface ISettingsStore
    {
        string GetValue(string name);
        void SetValue(string name, string value);
    }

    /// <summary>One setting of a store: its saved value, or its default.</summary>
    public class Setting<T>
    {
        private readonly ISettingsStore owner;
        private readonly string name;
        private readonly T defaultValue;

        internal Setting(ISettingsStore owner, string name, T defaultValue)
        {
            this.owner = owner;
            this.name = name;
            this.defaultValue = defaultValue;
        }

        public T Get()
        {
            string text = owner.GetValue(name);
            if (text == null) return defaultValue;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsArray)
            {
                return (T)(object)text.Split('\n').Where(s => s.Length > 0).ToArray();
            }
            return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        public void Set(T value)
        {
            if (value == null)
            {
                owner.SetValue(name, null);
            }
            else if (value is string[] items)
            {
                owner.SetValue(name, string.Join("\n", items));
            }
            else
            {
                owner.SetValue(name, TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value));
            }
        }
    }

    public class ProjectSettings : ISettingsStore
    {
        public const string ProductionSection = "Production";

        private readonly string storeFile;
        private Dictionary<string, string> values;

        protected ProjectSettings(string filePath, string type)
        {
            FilePath = filePath;
            Type = type;
            string name = Path.GetFileName(filePath);
            string hash;
            using (var md5 = MD5.Create())
            {
                hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFullPath(filePath)))).Replace("-", "").Substring(0, 8);
            }
            string dir = Path.Combine(Common.UserFolders.AppData, "ProjectSettings", type);
            Directory.CreateDirectory(dir);
            storeFile = Path.Combine(dir, name + "." + hash + ".xml");
            values = Load(storeFile);
        }

        /// <summary>The project file the settings belong to.</summary>
        public string FilePath { get; }

        /// <summary>The section: which use of the project the settings are for.</summary>
        public string Type { get; }

        public static ProjectSettings Open(string projectFilePath, string section)
        {
            return new ProjectSettings(projectFilePath, section);
        }

        public static ProjectSettings OpenProduction(string projectFilePath)
        {
            return Open(projectFilePath, ProductionSection);
        }

        public static MultiProjectSettings OpenProductionMDS(string multiDesignFilePath)
        {
            return new MultiProjectSettings(multiDesignFilePath, ProductionSection);
        }

        /// <summary>The folder image dialogs start in: the one last used, else the project's.</summary>
        public static string GetImagesDirectory(ProjectSettings settings)
        {
            string dir = settings?.ImagesDirectory.Get();
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir)) return dir;
            return settings == null ? Environment.CurrentDirectory : Path.GetDirectoryName(Path.GetFullPath(settings.FilePath));
        }

        private static Dictionary<string, string> Load(string file)
        {
            if (!File.Exists(file)) return new Dictionary<string, string>();
            return XDocument.Load(file).Root.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
        }

        public virtual string GetValue(string name)
        {
            return values.TryGetValue(name, out string v) ? v : null;
        }

        public virtual void SetValue(string name, string value)
        {
            if (value == null) values.Remove(name);
            else values[name] = value;
        }

        public virtual void Save()
        {
            new XDocument(new XElement("Settings", values.Select(kv => new XElement(kv.Key, kv.Value)))).Save(storeFile);
        }

        /// <summary>Drops every saved value, so each setting reads its default.</summary>
        public virtual void Reset(bool save)
        {
            values = new Dictionary<string, string>();
            if (save) Save();
        }

        private Setting<T> S<T>(string name, T defaultValue = default(T))
        {
            return new Setting<T>(this, name, defaultValue);
        }

        public Setting<bool> ViewImageWindowIsVisible => S<bool>(nameof(ViewImageWindowIsVisible));
        public Setting<bool> ViewImageWindowIsImageAdjustingDetailsVisible => S(nameof(ViewImageWindowIsImageAdjustingDetailsVisible), true);
        public Setting<Point> ViewImageWindowLocation => S(nameof(ViewImageWindowLocation), new Point(100, 100));
        public Setting<Size> ViewImageWindowSize => S(nameof(ViewImageWindowSize), new Size(480, 560));
        public Setting<double> ViewImageWindowCropRatio => S(nameof(ViewImageWindowCropRatio), 1.25);
        public Setting<Rectangle> ViewImageWindowCropRectangle => S(nameof(ViewImageWindowCropRectangle), Rectangle.Empty);
        public Setting<bool> ViewImageWindowSaveSize => S<bool>(nameof(ViewImageWindowSaveSize));
        public Setting<string> ImagesDirectory => S<string>(nameof(ImagesDirectory));

        public Setting<bool> PreviewWindowIsVisible => S<bool>(nameof(PreviewWindowIsVisible));
        public Setting<Point> PreviewWindowLocation => S(nameof(PreviewWindowLocation), new Point(150, 150));
        public Setting<string> PreviewWindowMode => S(nameof(PreviewWindowMode), "FrontAndBack");
        public Setting<double> PreviewWindowZoom => S(nameof(PreviewWindowZoom), 1.0);
        public Setting<string> PreviewWindowOrientation => S(nameof(PreviewWindowOrientation), "Horizontal");
        public Setting<bool> PreviewWindowMagneticStripeIsVisible => S<bool>(nameof(PreviewWindowMagneticStripeIsVisible));

        public Setting<bool> PrintStatusWindowIsVisible => S<bool>(nameof(PrintStatusWindowIsVisible));
        public Setting<Point> PrintStatusWindowLocation => S(nameof(PrintStatusWindowLocation), new Point(200, 200));
        public Setting<bool> PrintSummaryWindowIsVisible => S(nameof(PrintSummaryWindowIsVisible), true);
        public Setting<bool> ShowPrintStatusWindowOnPrinting => S(nameof(ShowPrintStatusWindowOnPrinting), true);

        public Setting<bool> DefaultPrintActionIsFastPrint => S<bool>(nameof(DefaultPrintActionIsFastPrint));
        public Setting<bool> DefaultExportActionIsQuickExport => S<bool>(nameof(DefaultExportActionIsQuickExport));
        public Setting<bool> DefaultTwainActionIsFastTwain => S<bool>(nameof(DefaultTwainActionIsFastTwain));

        public Setting<bool> AllowChangeColumnOrder => S(nameof(AllowChangeColumnOrder), true);
        public Setting<string[]> ColumnsOrder => S<string[]>(nameof(ColumnsOrder));
        public Setting<string> FieldConfirmationErrorMessage => S<string>(nameof(FieldConfirmationErrorMessage));
        public Setting<string> WorkspaceDirectory => S<string>(nameof(WorkspaceDirectory));

        public Setting<bool?> ExportPictures => S<bool?>(nameof(ExportPictures));
        public Setting<bool?> UpdateExportField => S<bool?>(nameof(UpdateExportField));
        public Setting<string> ExportDirectory => S<string>(nameof(ExportDirectory));
        public Setting<string> ExportFileName => S(nameof(ExportFileName), "Export_{yyyyMMdd}");
        public Setting<bool?> EnableMSAccessOptimization => S<bool?>(nameof(EnableMSAccessOptimization));

        public ImportSettingsXml ImportSettingsXml { get; } = new ImportSettingsXml();
    }

    /// <summary>
    /// The settings of a multi-design project: each design has its own, and the settings read
    /// those of the current design, else the project's own, which follow every change (so a
    /// window shown on one design stays shown on a design that has no choice of its own).
    /// </summary>
    public class MultiProjectSettings : ProjectSettings
    {
        private readonly Dictionary<string, ProjectSettings> designs = new Dictionary<string, ProjectSettings>();
        private ProjectSettings current;

        internal MultiProjectSettings(string filePath, string type) : base(filePath, type)
        {
        }

        /// <summary>The settings of one design of the multi-design project, made on first use.</summary>
        public ProjectSettings GetCreateProject(string projectPath)
        {
            if (!designs.TryGetValue(projectPath, out ProjectSettings settings))
            {
                settings = Open(projectPath, Type + "MDS");
                designs.Add(projectPath, settings);
            }
            return settings;
        }

        public void SetCurrentProject(ProjectSettings settings)
        {
            current = settings;
        }

        public override string GetValue(string name)
        {
            return current?.GetValue(name) ?? base.GetValue(name);
        }

        public override void SetValue(string name, string value)
        {
            current?.SetValue(name, value);
            base.SetValue(name, value);
        }

        public override void Save()
        {
            base.Save();
            foreach (ProjectSettings design in designs.Values) design.Save();
        }

        public override void Reset(bool save)
        {
            base.Reset(save);
            foreach (ProjectSettings design in designs.Values) design.Reset(save);
        }
    }

    /// <summary>The import window's options.</summary>
    [Serializable]
    public class ImportSettingsXml
    {
        public bool EnableMSAccessOptimization { get; set; }
    }
}
