// Stand-in for the maker's Common library: small helpers the program calls (log files, controls,
// strings, paths, message boxes, the program's folder, tool windows, recent projects).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using log4net.Appender;

namespace Common
{
    public static class Helpers
    {
        /// <summary>Log files older than this many days are deleted at start.</summary>
        public const int LogFileDays = 30;

        /// <summary>Deletes the log folder's files that are older than <see cref="LogFileDays"/> days.</summary>
        public static void DeleteOldLogFiles(ILog log)
        {
            foreach (FileAppender appender in LogManager.GetRepository().GetAppenders().OfType<FileAppender>())
            {
                string folder = Path.GetDirectoryName(appender.File);
                if (folder == null || !Directory.Exists(folder)) continue;
                foreach (string file in Directory.GetFiles(folder))
                {
                    if (file != appender.File && File.GetLastWriteTime(file) < DateTime.Now.AddDays(-LogFileDays))
                    {
                        File.Delete(file);
                        log.Debug("Deleted old log file " + file);
                    }
                }
            }
        }

        public static void DumpAppDetails(ILog log)
        {
            Assembly app = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            log.Info(string.Format("{0} {1}, runtime {2}, {3}, user {4}", app.GetName().Name, app.GetName().Version,
                Environment.Version, Environment.OSVersion, Environment.UserName));
        }
    }

    public static class ControlHelpers
    {
        public static T[] GetControlsByType<T>(Control parent, bool recursive) where T : Control
        {
            return GetControlsByType<T>(parent, recursive, false);
        }

        /// <param name="includeParent">Whether the parent itself is returned when it is a T.</param>
        public static T[] GetControlsByType<T>(Control parent, bool recursive, bool includeParent) where T : Control
        {
            return GetControlsByType(new[] { parent }, typeof(T), recursive, includeParent).Cast<T>().ToArray();
        }

        /// <summary>The controls of the given type under each root (a null root is skipped).</summary>
        public static Control[] GetControlsByType(Control[] roots, Type type, bool recursive, bool includeParent)
        {
            var found = new List<Control>();
            foreach (Control root in roots.Where(r => r != null))
            {
                if (includeParent && type.IsInstanceOfType(root)) found.Add(root);
                Collect(root, type, recursive, found);
            }
            return found.ToArray();
        }

        private static void Collect(Control parent, Type type, bool recursive, List<Control> found)
        {
            foreach (Control c in parent.Controls)
            {
                if (type.IsInstanceOfType(c)) found.Add(c);
                if (recursive) Collect(c, type, true, found);
            }
        }

        public static Control FindControlByName(Control parent, string name)
        {
            if (parent == null || string.IsNullOrEmpty(name)) return null;
            return parent.Controls.Find(name, true).FirstOrDefault();
        }

        public static Control FindControlByType(Control parent, Type type)
        {
            if (parent == null) return null;
            return GetControlsByType(new[] { parent }, type, true, false).FirstOrDefault();
        }
    }

    public static class CollectionExtensions
    {
        /// <summary>Lets a caller without System.Linq project an array.</summary>
        public static Wrapper<T> Wrap<T>(this T[] items)
        {
            return new Wrapper<T>(items);
        }

        public class Wrapper<T>
        {
            private readonly T[] items;

            internal Wrapper(T[] items)
            {
                this.items = items;
            }

            public List<TResult> Select<TResult>(Func<T, TResult> selector)
            {
                return items.Select(selector).ToList();
            }
        }
    }

    public static class StringUtils
    {
        public static bool IsNullOrWhitespace(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }

    public static class PathUtils
    {
        public const int MaxLength = 50;

        /// <summary>A path short enough for a menu: the folders in the middle become "...".</summary>
        public static string Shorten(string path)
        {
            if (path == null || path.Length <= MaxLength) return path;
            string name = Path.GetFileName(path);
            string root = Path.GetPathRoot(path);
            return root + "..." + Path.DirectorySeparatorChar + name;
        }
    }

    public static class FileHelpers
    {
        /// <summary>The folder of the running program.</summary>
        public static string GetExeDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        }
    }

    public static class CommonDialogs
    {
        public static void ShowErrorBox(string format, params object[] args)
        {
            MessageBox.Show(string.Format(format, args), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowWarningBox(string message)
        {
            MessageBox.Show(message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>Thrown when the user cancels a card's printing.</summary>
    public class CardPrintCancelledException : Exception
    {
        public CardPrintCancelledException(string message) : base(message) { }
    }

    /// <summary>Thrown to abandon an operation the user cancelled; callers stop silently.</summary>
    public class CancelCurrentOperationException : Exception
    {
    }

    /// <summary>Shows a cursor until disposed, then restores the one before.</summary>
    public sealed class CursorGuard : IDisposable
    {
        private readonly Cursor previous;

        public CursorGuard(Cursor cursor)
        {
            previous = Cursor.Current;
            Cursor.Current = cursor;
        }

        public void Dispose()
        {
            Cursor.Current = previous;
        }
    }

    /// <summary>An item of a combo box: shows its text, carries its value.</summary>
    public class ComboBoxItem
    {
        public ComboBoxItem(string text, object value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; }
        public object Value { get; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>Creates a tool window when none of its type is open.</summary>
    public class FormFactory<T> where T : Form
    {
        private readonly Func<T> create;

        public FormFactory(Func<T> create)
        {
            this.create = create;
        }

        public T Create()
        {
            return create();
        }
    }

    /// <summary>Keeps at most one open tool window of each type, owned by the main window.</summary>
    public class ToolWindowsManager
    {
        private readonly Form owner;
        private readonly Dictionary<Type, Form> windows = new Dictionary<Type, Form>();

        public ToolWindowsManager(Form owner)
        {
            this.owner = owner;
        }

        public T GetWindow<T>() where T : Form
        {
            return windows.TryGetValue(typeof(T), out Form f) && !f.IsDisposed ? (T)f : null;
        }

        public T OpenWindow<T>(FormFactory<T> factory) where T : Form
        {
            T window = GetWindow<T>();
            if (window == null)
            {
                window = factory.Create();
                windows[typeof(T)] = window;
                window.FormClosed += (s, e) => windows.Remove(typeof(T));
            }
            if (!window.Visible)
            {
                // Mono centres a window shown with CenterParent after its Load; as on Windows, a
                // modeless one keeps the place its Load gives it.
                window.StartPosition = FormStartPosition.Manual;
                window.Show(owner);
            }
            return window;
        }

        public void CloseWindow<T>() where T : Form
        {
            GetWindow<T>()?.Close();
        }
    }
}
