// Stand-in for the maker's Common library: the properties read from a project file's control node.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

namespace Common
{
    public class PropertiesCollection
    {
        internal readonly Dictionary<string, XmlElement> Raw = new Dictionary<string, XmlElement>();

        public IEnumerable<string> Names => Raw.Keys;

        /// <summary>The value of a property converted to the given type, or null when the node has none.</summary>
        public object Get(string name, Type type)
        {
            return Raw.TryGetValue(name, out XmlElement element) ? Enums.ReadProperty(element, type) : null;
        }

        /// <summary>
        /// The value of a property, typed as a control's property of that name is, a flag as bool,
        /// otherwise its text; null when the node has none.
        /// </summary>
        public object this[string name]
        {
            get
            {
                if (!Raw.TryGetValue(name, out XmlElement element)) return null;
                PropertyDescriptor known = TypeDescriptor.GetProperties(typeof(Panel))[name];
                if (known != null) return Enums.ReadProperty(element, known.PropertyType);
                return bool.TryParse(element.InnerText, out bool flag) ? (object)flag : element.InnerText;
            }
        }
    }
}
