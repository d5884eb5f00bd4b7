// Stand-in for the maker's GridViewExtensions library: a row of filter text boxes above a grid's
// columns; what the user types there narrows the records the program loads.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Common;

namespace GridViewExtensions
{
    public enum FilterPosition
    {
        Hidden,
        Exposed,
    }

    /// <summary>
    /// Keeps a filter text for each bound column of <see cref="DataGridView"/> (typed in a box above
    /// the column) and adds them to the program's record query (<see cref="FillQueryBuilder"/>).
    /// The program reloads its records when <see cref="FiltersChanged"/> or <see cref="FiltersCleared"/> is raised.
    /// </summary>
    public class DataGridFilterExtender : Component
    {
        /// <summary>The applied filters: column name → typed text.</summary>
        private readonly Dictionary<string, string> filters = new Dictionary<string, string>();
        private readonly Dictionary<string, TextBox> boxes = new Dictionary<string, TextBox>();
        private readonly Panel panel = new Panel { Dock = DockStyle.Top };
        private DataGridView grid;
        private FilterPosition filterBoxPosition = FilterPosition.Exposed;
        private bool settingTexts;

        public DataGridFilterExtender()
        {
            panel.Height = new TextBox().PreferredHeight;
        }

        public DataGridFilterExtender(IContainer container) : this()
        {
            container.Add(this);
        }

        public event EventHandler FiltersChanged;

        public event EventHandler FiltersCleared;

        /// <summary>The grid filtered; the filter row is placed above it, in its parent.</summary>
        public DataGridView DataGridView
        {
            get => grid;
            set
            {
                grid = value;
                grid.ParentChanged += (s, e) => AttachPanel();
                grid.DataSourceChanged += (s, e) => { if (!IgnoreDataSourceChanged) UpdateFilters(); };
                grid.ColumnWidthChanged += (s, e) => LayoutBoxes();
                grid.ColumnDisplayIndexChanged += (s, e) => LayoutBoxes();
                grid.ColumnStateChanged += (s, e) => LayoutBoxes();
                grid.RowHeadersWidthChanged += (s, e) => LayoutBoxes();
                grid.Scroll += (s, e) => LayoutBoxes();
                grid.SizeChanged += (s, e) => LayoutBoxes();
                AttachPanel();
                UpdateFilters();
            }
        }

        public FilterPosition FilterBoxPosition
        {
            get => filterBoxPosition;
            set
            {
                filterBoxPosition = value;
                panel.Visible = value == FilterPosition.Exposed;
            }
        }

        public bool Enabled
        {
            get => panel.Enabled;
            set => panel.Enabled = value;
        }

        /// <summary>A filter the table starts from; the program only clears it.</summary>
        public string CurrentTableBaseFilter { get; set; }

        /// <summary>While set, a new data source on the grid does not rebuild the filter row (the program calls <see cref="UpdateFilters"/>).</summary>
        public bool IgnoreDataSourceChanged { get; set; }

        /// <summary>Whether a filter applies on every key typed; when not, it applies on Enter.</summary>
        public bool RaiseChangedEventOnEveryKey { get; set; } = true;

        /// <summary>Makes a filter box for each bound column the grid has, and drops the filters of columns it no longer has.</summary>
        public void UpdateFilters()
        {
            var columns = grid.Columns.Cast<DataGridViewColumn>()
                .Where(c => !string.IsNullOrEmpty(c.DataPropertyName) && !(c is DataGridViewImageColumn) && c.ValueType != typeof(byte[])).Select(c => c.Name).ToList();
            foreach (string name in boxes.Keys.Except(columns).ToList())
            {
                boxes[name].Dispose();
                boxes.Remove(name);
            }
            if (columns.Count > 0)
            {
                foreach (string name in filters.Keys.Except(columns).ToList()) filters.Remove(name);
            }
            foreach (string name in columns.Where(c => !boxes.ContainsKey(c)))
            {
                var box = new TextBox { Tag = name };
                box.TextChanged += (s, e) => { if (!settingTexts && RaiseChangedEventOnEveryKey) ApplyFilter(box); };
                box.KeyDown += (s, e) =>
                {
                    if (e.KeyCode != Keys.Enter) return;
                    e.SuppressKeyPress = true;
                    ApplyFilter(box);
                };
                boxes.Add(name, box);
                panel.Controls.Add(box);
            }
            ShowFilterTexts();
            LayoutBoxes();
        }

        /// <summary>The applied filters as "column=text".</summary>
        public string[] GetFilters()
        {
            return filters.Select(f => f.Key + "=" + f.Value).ToArray();
        }

        /// <summary>Replaces the filters with the given "column=text" ones.</summary>
        public void SetFilters(string[] values)
        {
            filters.Clear();
            foreach (string value in values)
            {
                int i = value.IndexOf('=');
                if (i > 0 && i < value.Length - 1) filters[value.Substring(0, i)] = value.Substring(i + 1);
            }
            ShowFilterTexts();
            FiltersChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A copy of the filters as values of their columns' types (a new record can start with
        /// them); a filter with a wildcard, or not a value of its column's type, is left out.
        /// </summary>
        public Dictionary<string, object> GetFiltersValues()
        {
            var values = new Dictionary<string, object>();
            foreach (var filter in filters.Where(f => !f.Value.Contains("*") && grid.Columns.Contains(f.Key)))
            {
                Type type = grid.Columns[filter.Key].ValueType ?? typeof(string);
                try
                {
                    values.Add(filter.Key, TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.CurrentCulture, filter.Value));
                }
                catch (Exception)
                {
                    // Not a value of the column's type (converters throw Exception itself).
                }
            }
            return values;
        }

        /// <summary>Clears the filters; raises <see cref="FiltersCleared"/> when there were any.</summary>
        public void ClearFilters()
        {
            bool hadFilters = filters.Count > 0;
            filters.Clear();
            ShowFilterTexts();
            if (hadFilters) FiltersCleared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Adds a condition for each filter: its column's text is like the filter's pattern.</summary>
        public void FillQueryBuilder(DbQueryBuilder builder)
        {
            foreach (var filter in filters)
            {
                builder.AddFilter(filter.Key, ToLikePattern(filter.Value));
            }
        }

        /// <summary>The LIKE pattern of a typed filter: a <c>*</c> matches any text; text without one matches the values starting with it.</summary>
        public static string ToLikePattern(string text)
        {
            return text.Contains("*") ? text.Replace('*', '%') : text + "%";
        }

        private void ApplyFilter(TextBox box)
        {
            string name = (string)box.Tag, text = box.Text.Trim();
            filters.TryGetValue(name, out string old);
            if ((old ?? "") == text) return;
            if (text == "") filters.Remove(name);
            else filters[name] = text;
            FiltersChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ShowFilterTexts()
        {
            settingTexts = true;
            try
            {
                foreach (var box in boxes)
                {
                    filters.TryGetValue(box.Key, out string text);
                    if (box.Value.Text != (text ?? "")) box.Value.Text = text;
                }
            }
            finally
            {
                settingTexts = false;
            }
        }

        private void AttachPanel()
        {
            if (grid.Parent == null || panel.Parent == grid.Parent) return;
            grid.Parent.Controls.Add(panel);
            // Docking goes from the back: the grid in front takes the room the filter row leaves.
            grid.BringToFront();
        }

        /// <summary>Puts each filter box over its column as the grid shows it now.</summary>
        private void LayoutBoxes()
        {
            foreach (var box in boxes)
            {
                DataGridViewColumn column = grid.Columns[box.Key];
                System.Drawing.Rectangle bounds = column == null ? System.Drawing.Rectangle.Empty : grid.GetColumnDisplayRectangle(column.Index, false);
                box.Value.Visible = bounds.Width > 0;
                box.Value.SetBounds(grid.Left - panel.Left + bounds.X, 0, bounds.Width, panel.Height);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) panel.Dispose();
            base.Dispose(disposing);
        }
    }
}
