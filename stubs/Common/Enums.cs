// Stand-in for the maker's Common library (Common.Enums): the shared enumerations, the text
// serialization of the settings objects a project file stores, and the loading of the design's
// controls from a project file's <Control type="..."> nodes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Common
{
    public static class Enums
    {
        public enum DataSources
        {
            NONE = 0,
            DataSource = 1,
            DATABASE = DataSource,
            Constant = 2,
        }

        public enum MagneticFieldTrack
        {
            TRACK_1 = 1,
            TRACK_2 = 2,
            TRACK_3 = 3,
        }

        public enum DBTypes
        {
            Unknown = 0,
            mssql2005 = 1,
            SQLSERVER = mssql2005,
            oracle = 2,
            access12_2003 = 3,
            ACCESS = access12_2003,
            sqlite = 4,
        }

        public enum ProductionExternalDialogs
        {
            ImageProperties,
            CanonCamera,
            D03ImportImage,
        }

        /// <summary>The search dialog's names and FormMain.ManualSearch's names of one set of values.</summary>
        public enum SearchTypes
        {
            STARTS_WITH = 0,
            StartWith = STARTS_WITH,
            ENDS_WITH = 1,
            EndWith = ENDS_WITH,
            EXACT_FROM_START = 2,
            Incremental = EXACT_FROM_START,
            PART_OF_STRING = 3,
            Full = PART_OF_STRING,
            EXACT = 4,
            Normal = EXACT,
        }

        public enum SearchDirection
        {
            NONE = 0,
            Next = NONE,
            FORWARD = 1,
            Forward = FORWARD,
            REVERSE = 2,
            Backward = REVERSE,
        }

        public enum ImageColumnType
        {
            Binary = 0,
            FilePath = 1,
            FileName = FilePath,
        }

        public enum PrintImageOptions
        {
            Dialog = 0,
            AutoContinue = 1,
            Skip = 2,
        }

        public enum ColumnTextAlign
        {
            Left,
            Center,
            Right,
        }

        #region Serialization

        /// <summary>
        /// Serializes a settings object to escaped XML text: a project file stores it as an
        /// element's text, writing it through InnerXml and reading it back through InnerText.
        /// </summary>
        public static string SerializeObject(object obj)
        {
            var doc = new XmlDocument();
            doc.AppendChild(WriteValue(doc, TypeName(obj.GetType()), obj));
            return SecurityElement.Escape(doc.OuterXml);
        }

        /// <summary>Reads back an object from the XML text of a setting (the element's name is its type's).</summary>
        public static object DesirializeObject(string text)
        {
            var doc = new XmlDocument();
            doc.LoadXml(text.Trim());
            return ReadObject(doc.DocumentElement);
        }

        private static string TypeName(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return "Dictionary";
            return type.Name;
        }

        private static Type FindType(string name)
        {
            if (name == "String") return typeof(string);
            if (name == "Dictionary") return typeof(Dictionary<string, int>);
            return typeof(Enums).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && !t.IsNested && (t.IsSerializable || typeof(DataSet).IsAssignableFrom(t)))
                ?? throw new InvalidDataException("Unknown setting type: " + name);
        }

        /// <summary>Reads an element whose name names the object's type.</summary>
        public static object ReadObject(XmlElement element)
        {
            return ReadValue(element, FindType(element.Name));
        }

        private static object ReadValue(XmlElement element, Type type)
        {
            if (typeof(DataSet).IsAssignableFrom(type))
            {
                var ds = (DataSet)Activator.CreateInstance(type);
                XmlElement data = element.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == ds.DataSetName) ?? element;
                ds.ReadXml(new XmlNodeReader(data), XmlReadMode.IgnoreSchema);
                ds.AcceptChanges();
                return ds;
            }
            if (type == typeof(NameValueCollection))
            {
                var list = new NameValueCollection();
                foreach (XmlElement item in element.SelectNodes("Item"))
                    list.Add(item.GetAttribute("key"), item.InnerText);
                return list;
            }
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                var dict = (IDictionary)Activator.CreateInstance(type);
                Type valueType = type.GetGenericArguments()[1];
                foreach (XmlElement item in element.SelectNodes("Item"))
                    dict[item.GetAttribute("key")] = ConvertFromText(item.InnerText, valueType);
                return dict;
            }
            if (type.IsArray)
            {
                Type itemType = type.GetElementType();
                var items = element.SelectNodes("Item").Cast<XmlElement>().Select(i => ReadValue(i, itemType)).ToArray();
                Array array = Array.CreateInstance(itemType, items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            if (!element.ChildNodes.OfType<XmlElement>().Any() && IsText(type))
            {
                return ConvertFromText(element.InnerText, type);
            }
            object obj = Activator.CreateInstance(type, true);
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                PropertyInfo prop = type.GetProperty(child.Name);
                if (prop == null || !prop.CanWrite && !IsFilledInPlace(prop.PropertyType)) continue;
                object value = ReadValue(child, prop.PropertyType);
                if (prop.CanWrite) prop.SetValue(obj, value);
                else FillInPlace(prop.GetValue(obj), value);
            }
            return obj;
        }

        private static bool IsText(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == typeof(string) || type == typeof(object) || type.IsPrimitive || type.IsEnum || typeof(System.Drawing.Image).IsAssignableFrom(type)
                || TypeDescriptor.GetConverter(type).CanConvertFrom(typeof(string));
        }

        private static bool IsFilledInPlace(Type type)
        {
            return typeof(NameValueCollection).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type);
        }

        private static void FillInPlace(object target, object values)
        {
            if (target is NameValueCollection nvc) nvc.Add((NameValueCollection)values);
            else foreach (DictionaryEntry e in (IDictionary)values) ((IDictionary)target)[e.Key] = e.Value;
        }

        private static object ConvertFromText(string text, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (string.IsNullOrEmpty(text)) return null;
                type = underlying;
            }
            if (type == typeof(string) || type == typeof(object)) return text;
            if (typeof(System.Drawing.Image).IsAssignableFrom(type))
            {
                return string.IsNullOrWhiteSpace(text) ? null : System.Drawing.Image.FromStream(new MemoryStream(Convert.FromBase64String(text)));
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        private static string ConvertToText(object value)
        {
            if (value is string s) return s;
            if (value is System.Drawing.Image image)
            {
                using (var ms = new MemoryStream())
                {
                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
            return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
        }

        private static XmlElement WriteValue(XmlDocument doc, string name, object value)
        {
            XmlElement element = doc.CreateElement(name);
            if (value == null) return element;
            Type type = value.GetType();
            if (value is DataSet ds)
            {
                var sb = new StringBuilder();
                using (var w = new StringWriter(sb)) ds.WriteXml(w, XmlWriteMode.IgnoreSchema);
                var data = new XmlDocument();
                data.LoadXml(sb.ToString());
                foreach (XmlNode table in data.DocumentElement.ChildNodes)
                {
                    element.AppendChild(doc.ImportNode(table, true));
                }
            }
            else if (value is NameValueCollection nvc)
            {
                foreach (string key in nvc.AllKeys)
                    element.AppendChild(WriteItem(doc, key, nvc[key]));
            }
            else if (value is IDictionary dict)
            {
                foreach (DictionaryEntry e in dict)
                    element.AppendChild(WriteItem(doc, e.Key.ToString(), e.Value));
            }
            else if (value is Array array)
            {
                foreach (object item in array)
                    element.AppendChild(WriteValue(doc, "Item", item));
            }
            else if (IsText(type))
            {
                element.InnerText = ConvertToText(value);
            }
            else
            {
                foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (prop.GetIndexParameters().Length > 0 || !(prop.CanWrite || IsFilledInPlace(prop.PropertyType))) continue;
                    object propValue = prop.GetValue(value);
                    if (propValue != null) element.AppendChild(WriteValue(doc, prop.Name, propValue));
                }
            }
            return element;
        }

        private static XmlElement WriteItem(XmlDocument doc, string key, object value)
        {
            XmlElement item = doc.CreateElement("Item");
            item.SetAttribute("key", key);
            if (value != null) item.InnerText = ConvertToText(value);
            return item;
        }

        #endregion Serialization

        #region Controls

        /// <summary>
        /// The properties of a &lt;Control&gt; node: each child element names a property; its text is
        /// the value in invariant form, or its single child element is a serialized object.
        /// </summary>
        public static PropertiesCollection LoadProperties(XmlNode node)
        {
            var props = new PropertiesCollection();
            foreach (XmlElement child in node.ChildNodes.OfType<XmlElement>())
            {
                props.Raw[child.Name] = child;
            }
            return props;
        }

        private static Type ControlType(XmlNode node)
        {
            string typeName = ((XmlElement)node).GetAttribute("type");
            return typeof(Enums).Assembly.GetType(typeName) ?? throw new InvalidDataException("Unknown control type: " + typeName);
        }

        private static Control CreateControl(Type type, XmlNode node)
        {
            var control = (Control)Activator.CreateInstance(type);
            ApplyProperties(control, LoadProperties(node));
            return control;
        }

        /// <summary>Sets the properties of a control (or component) from a node's properties.</summary>
        public static void ApplyProperties(object target, PropertiesCollection props)
        {
            PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(target);
            foreach (string name in props.Names)
            {
                PropertyDescriptor descriptor = descriptors[name];
                if (descriptor == null || descriptor.IsReadOnly) continue;
                descriptor.SetValue(target, props.Get(name, descriptor.PropertyType));
            }
        }

        /// <summary>Builds a panel (a work panel of the card design) from its node.</summary>
        public static Control LoadControl(XmlNode node)
        {
            return CreateControl(ControlType(node), node);
        }

        /// <summary>Builds one of the card design's controls from its node.</summary>
        public static Control LoadDesignTimeControl(XmlNode node, IDesignerHost host, bool stream)
        {
            return CreateControl(ControlType(node), node);
        }

        /// <summary>
        /// Builds a form view control from its node: a designer type DesignerControls.FormXControl
        /// is produced as its run-time type RunTimeControls.RunTimeXControl.
        /// </summary>
        public static Control LoadRunTimeControl(XmlNode node)
        {
            Type type = ControlType(node);
            if (type.Namespace == "DesignerControls" && type.Name.StartsWith("Form"))
            {
                type = typeof(Enums).Assembly.GetType("RunTimeControls.RunTime" + type.Name.Substring(4)) ?? type;
            }
            return CreateControl(type, node);
        }

        #endregion Controls

        /// <summary>
        /// A property's value: its element's text, its child elements (a data set's tables, a
        /// list's items, an object's properties), or a single child element naming the type of
        /// the serialized object it holds.
        /// </summary>
        internal static object ReadProperty(XmlElement element, Type type)
        {
            XmlElement child = element.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            Type named = child == null ? null : FindTypeOrNull(child.Name);
            if (named != null && type.IsAssignableFrom(named) && !IsFilledInPlace(type) && !type.IsArray)
            {
                return ReadValue(child, named);
            }
            return ReadValue(element, type);
        }

        private static Type FindTypeOrNull(string name)
        {
            try { return FindType(name); } catch (InvalidDataException) { return null; }
        }
    }
}

namespace Common
{
    /// <summary>How a print job is followed up: by the operating system, or by asking on each card.</summary>
    public enum PrintJobMode
    {
        ByOperatingSystem,
        PrintString,
        YesNoAlwaysAskInet,
    }
}
