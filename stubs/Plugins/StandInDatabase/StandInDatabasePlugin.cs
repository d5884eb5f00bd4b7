// Stand-in database plug-in for the program's Plugins folder, for a database plug-in that cannot
// be had. With a database plug-in loaded the program writes no records, so it is installed alone,
// when wanted.
using System.IO;
using System.Xml.Linq;
using Plugins.Common;

namespace Plugins.StandIn
{
    /// <summary>
    /// Narrows the project's query and names its key as DatabasePlugin.xml next to the plug-in says:
    /// &lt;DatabasePlugin&gt;&lt;Filter&gt;SQL condition&lt;/Filter&gt;&lt;PrimaryKey&gt;column,column&lt;/PrimaryKey&gt;&lt;/DatabasePlugin&gt;.
    /// Without the file (or an element) the project's query (or key) is kept.
    /// </summary>
    public class StandInDatabasePlugin : IDatabasePlugin
    {
        private readonly XElement settings;

        public StandInDatabasePlugin(IPluginHost host)
        {
            string file = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "DatabasePlugin.xml");
            settings = File.Exists(file) ? XDocument.Load(file).Root : new XElement("DatabasePlugin");
        }

        public string UpdateQuery(string baseQuery)
        {
            string filter = (string)settings.Element("Filter");
            return filter == null ? baseQuery : "SELECT * FROM (" + baseQuery + ") AS q WHERE " + filter;
        }

        public string[] GetPrimaryKey()
        {
            return ((string)settings.Element("PrimaryKey"))?.Split(',');
        }
    }
}
