/*
 * Holds the data types and delegate signatures that the main form uses while it loads projects and
 * prints cards. RuntimeProjectSettings describes the loaded project, and
 * MultiDesignSingleProjectSettings describes a single project entry, each with its own plugin
 * settings. A print run keeps one PrintOperationState, and each row being printed gets a
 * PrintRowOperationState that refers back to it. In both settings classes, the Has...Plug methods
 * report a plugin only when its settings object is set and its Enabled flag is true.
 */
using System;
using System.Data;
using System.Drawing.Printing;
using System.Windows.Forms;

using BLM;

using Common;
using static Common.Enums;

using DesignerControls;

using Plugins.Common;
using Plugins.EM;

using PluginContracts;

using UI.Common;

using DataSourceProperties = Common.DataSourceProperties;

namespace CardProduction
{
    public sealed partial class FormMain : Form, IProductionProject, IPluginHost, IPrintReport, ICardProductionApp
    {
        /// <summary>
        /// Groups the work panels, printer, connection, data source and plugin settings of the
        /// project in use. Any of the four plugin properties may be null, so callers test them
        /// through the Has...Plug methods instead of reading Enabled directly.
        /// </summary>
        private class RuntimeProjectSettings
        {
            public string ProjectPath
            {
                get;
                set;
            }

            public WorkPanel Front
            {
                get;
                set;
            }

            public BackWorkPanel Back
            {
                get;
                set;
            }

            public string DefaultPrinterName
            {
                get;
                set;
            }

            public ProjectConnectionSettings ConnectionSettings
            {
                get;
                set;
            }

            public DataSourceProperties DataSourceProperties
            {
                get;
                set;
            }

            public InetPlugSettings InetPlug
            {
                get;
                set;
            }

            public EMPlugSettings EMPlug
            {
                get;
                set;
            }

            public IMifarePlugSettings MifarePlug
            {
                get;
                set;
            }

            public INfcPlugSettings NfcPlug
            {
                get;
                set;
            }

            /// <summary>
            /// Holds the per-entry settings as a separate object, which carries its own copies of
            /// the connection and plugin settings apart from those above.
            /// </summary>
            public MultiDesignSingleProjectSettings SingleProjectSettings
            {
                get;
                set;
            }

            public Card Card { get; set; }

            /// <summary>
            /// Because of the short-circuit &amp;&amp;, Enabled is read only when InetPlug is not
            /// null, so a missing settings object gives false instead of an exception. The three
            /// checks below work the same way.
            /// </summary>
            public Boolean HasInetPlug()
            {
                return InetPlug != null && InetPlug.Enabled;
            }

            public Boolean HasEMPlug()
            {
                return EMPlug != null && EMPlug.Enabled;
            }

            public Boolean HasMifarePlug()
            {
                return MifarePlug != null && MifarePlug.Enabled;
            }

            public Boolean HasNfcPlug()
            {
                return NfcPlug != null && NfcPlug.Enabled;
            }
        }

        /// <summary>
        /// Settings for one project entry: its path, name, printer, connection, plugins and
        /// mapping. Its Has...Plug methods use the same null-then-Enabled test as
        /// RuntimeProjectSettings.
        /// </summary>
        public class MultiDesignSingleProjectSettings
        {
            public string ProjectPath
            {
                get;
                set;
            }

            public String ProjectName
            {
                get;
                set;
            }

            public String PrinterName
            {
                get;
                set;
            }

            public String ColumnValue
            {
                get;
                set;
            }

            public ProjectConnectionSettings ConnectionSettings
            {
                get;
                set;
            }

            public InetPlugSettings InetPlug
            {
                get;
                set;
            }

            public EMPlugSettings EMPlug
            {
                get;
                set;
            }

            public IMifarePlugSettings MifarePlug
            {
                get;
                set;
            }

            public INfcPlugSettings NfcPlug
            {
                get;
                set;
            }

            /// <summary>
            /// AgeMappedProject and SimpleMappedProject are separate properties, and nothing in
            /// this class stops both or neither of them from being set.
            /// </summary>
            public AgeMappedProject AgeMappedProject
            {
                get;
                set;
            }

            public SimpleMappedProject SimpleMappedProject
            {
                get;
                set;
            }

            public String CardName { get; set; }

            public ProjectSettings UserSettings { get; set; }

            /// <summary>
            /// Returns false when InetPlug is null, because &amp;&amp; stops before Enabled is
            /// read.
            /// </summary>
            public bool HasInetPlug()
            {
                return InetPlug != null && InetPlug.Enabled;
            }

            public bool HasEMPlug()
            {
                return EMPlug != null && EMPlug.Enabled;
            }

            public bool HasMifarePlug()
            {
                return MifarePlug != null && MifarePlug.Enabled;
            }

            public bool HasNfcPlug()
            {
                return NfcPlug != null && NfcPlug.Enabled;
            }
        }

        /// <summary>
        /// State shared by one whole print run. Rows holds the grid rows to print, and Status holds
        /// the run's current PrintStatus value.
        /// </summary>
        public class PrintOperationState
        {
            public bool IsPrintPreview { get; set; }
            public Boolean IsPrintFast { get; set; }
            public Boolean IsExternalProject { get; set; }
            public String OverwriteProject { get; set; }
            public PrinterSettings OverwritePrinterSettings { get; set; }
            public String ExternalProjectFilePath { get; set; }
            public ISmartCardPlugin[] Plugins { get; set; }
            public IPrintReport Report { get; set; }
            public DataGridViewRow[] Rows { get; set; }
            public Boolean ProjectChanged { get; set; }
            public String OriginalProject { get; set; }
            public Boolean IsBadgeProject { get; set; }
            public PrintStatus Status { get; set; }
        }

        /// <summary>
        /// State for printing one grid row. It keeps a reference to the run's PrintOperationState
        /// instead of copying its values, so Plugins and PrintPreview always show the run's current
        /// settings.
        /// </summary>
        private class PrintRowOperationState
        {
            public PrintOperationState PrintState;
            public Boolean DataSourceUpdated;
            public DataGridViewRow Row;

            public String RowID;

            public IPrintReport Report;

            public PrintRowOperationState(PrintOperationState printState, DataGridViewRow row, String rowId, IPrintReport report)
            {
                PrintState = printState;
                // Each row starts with DataSourceUpdated set to false, and the flag is changed
                // only outside this constructor.
                DataSourceUpdated = false;
                Row = row;
                RowID = rowId;
                Report = report;
            }

            /// <summary>
            /// Gets the DataRow behind the grid row by casting DataBoundItem to DataRowView. This
            /// throws InvalidCastException when the row is bound to anything other than a
            /// DataRowView, and NullReferenceException when the row has no bound item.
            /// </summary>
            public DataRow DataRow
            {
                get
                {
                    return ((DataRowView)Row.DataBoundItem).Row;
                }
            }

            /// <summary>
            /// Forwards to the shared run state. The constructor does not check printState for
            /// null, so a null value fails here when the property is first read.
            /// </summary>
            public ISmartCardPlugin[] Plugins
            {
                get
                {
                    return PrintState.Plugins;
                }
            }

            /// <summary>
            /// Forwards to PrintState.IsPrintPreview in the same way as Plugins.
            /// </summary>
            public Boolean PrintPreview
            {
                get
                {
                    return PrintState.IsPrintPreview;
                }
            }
        }

        /// <summary>
        /// A test on a birth date that returns true or false.
        /// </summary>
        public delegate bool AgeFunc(DateTime birthday);
        private enum ActiveWorkPanel
        {
            FRONT_PANEL,
            BACK_PANEL
        }
        private delegate void AppendReportTextDelegate(string str);
        private delegate void EnableGridDelegate(Boolean enabled);
        /// <summary>
        /// The values that PrintOperationState.Status can take.
        /// </summary>
        public enum PrintStatus
        {
            Pending,
            Running,
            Failed,
            Cancelled,
            Completed
        }
        private delegate void SetToolStripTextDelegate(String text);
        internal delegate void CancelPrintingDelegate();
        internal delegate int ManualSearchDelegate(String searchString, SearchTypes searchType, SearchDirection direction, Boolean startFromTop);

        private delegate void AsyncBuildIndexGVDelegate(DataGridView dgv);

        private enum PagingMode
        {
            Disable,
            Enable
        }

        private delegate void ReloadDataDelegate(Boolean resetDataSource);
        private delegate void ReloadDataForSpecificRowDelegate(Boolean resetDataSource, Int32 rowIndex);
    }
}
