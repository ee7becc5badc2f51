// Plain stand-in for IIS's configuration API (Microsoft.Web.Administration), which these machines
// lack. It holds only the members the web console managers (048, 049) call. Sites, application
// pools, applications, virtual directories and bindings live in an applicationHost.config-like
// XML file (ServerManager.ConfigFilePath); CommitChanges writes it, and a site's or pool's
// Start/Stop is recorded at once, as IIS does. Nothing is served.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Started,
        Stopped
    }

    public enum ManagedPipelineMode
    {
        Integrated
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem
    }

    public class ServerManager
    {
        /// <summary>
        /// Where the stand-in keeps its configuration.
        /// </summary>
        public static string ConfigFilePath
        {
            get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IIS"), "applicationHost.config"); }
        }

        private readonly XDocument m_Document;

        public ServerManager()
        {
            m_Document = File.Exists(ConfigFilePath)
                ? XDocument.Load(ConfigFilePath)
                : new XDocument(new XElement("configuration"));
        }

        internal XElement Section(params string[] names)
        {
            return ConfigurationElement.Child(m_Document.Root, names);
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection(this, Section("system.applicationHost", "sites")); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(this, Section("system.applicationHost", "applicationPools")); }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(m_Document.Root);
        }

        public Configuration GetWebConfiguration(string siteName)
        {
            // A site's web configuration is kept in a location element of this same document,
            // which is added when it is missing; IIS reads the site's own web.config file instead.
            XElement location = m_Document.Root.Elements("location").FirstOrDefault(e => (string)e.Attribute("path") == siteName);
            if (location == null)
            {
                location = new XElement("location", new XAttribute("path", siteName));
                m_Document.Root.Add(location);
            }
            return new Configuration(location);
        }

        public void CommitChanges()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            m_Document.Save(ConfigFilePath);
        }

        /// <summary>
        /// Records a run-time state at once in the stored configuration, leaving the rest of it as
        /// it is.
        /// </summary>
        internal void SaveState(string collectionName, string name, ObjectState state)
        {
            ServerManager stored = new ServerManager();
            XElement collection = stored.Section("system.applicationHost", collectionName);
            foreach (XElement element in collection.Elements().Where(e => (string)e.Attribute("name") == name))
            {
                element.SetAttributeValue("state", state.ToString());
            }
            stored.CommitChanges();
        }
    }

    public class Configuration
    {
        private readonly XElement m_Root;

        internal Configuration(XElement root)
        {
            m_Root = root;
        }

        public ConfigurationSection GetSection(string sectionPath)
        {
            // Each part of the slash-separated path becomes a nested element, made if it is
            // absent, so any section path is accepted; IIS rejects a section that its schema does
            // not declare.
            return new ConfigurationSection(ConfigurationElement.Child(m_Root, sectionPath.Split('/')));
        }
    }

    public class ConfigurationAttribute
    {
        private readonly XElement m_Element;
        private readonly string m_Name;

        internal ConfigurationAttribute(XElement element, string name)
        {
            m_Element = element;
            m_Name = name;
        }

        public object Value
        {
            // The getter always gives the attribute's text, or null when the attribute is missing,
            // where IIS gives a typed value such as a bool or a number.
            get { return (string)m_Element.Attribute(m_Name); }
            set { m_Element.SetAttributeValue(m_Name, value == null ? null : value.ToString()); }
        }
    }

    public class ConfigurationElement
    {
        internal ConfigurationElement(XElement element)
        {
            Element = element;
        }

        internal XElement Element { get; private set; }

        internal static XElement Child(XElement parent, params string[] names)
        {
            foreach (string name in names)
            {
                XElement child = parent.Element(name);
                if (child == null)
                {
                    child = new XElement(name);
                    parent.Add(child);
                }
                parent = child;
            }
            return parent;
        }

        public object GetAttributeValue(string attributeName)
        {
            return GetAttribute(attributeName).Value;
        }

        public void SetAttributeValue(string attributeName, object value)
        {
            GetAttribute(attributeName).Value = value;
        }

        public ConfigurationAttribute GetAttribute(string attributeName)
        {
            return new ConfigurationAttribute(Element, attributeName);
        }

        public ConfigurationElementCollection GetCollection(string collectionName)
        {
            return new ConfigurationElementCollection(Child(Element, collectionName));
        }

        internal string Get(string name, string defaultValue)
        {
            return (string)Element.Attribute(name) ?? defaultValue;
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement element) : base(element)
        {
        }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(Element);
        }
    }

    /// <summary>
    /// The child elements of one element, each wrapped as T.
    /// </summary>
    public class ConfigurationElementCollectionBase<T> : ConfigurationElement, IEnumerable<T> where T : ConfigurationElement
    {
        private readonly string m_ItemName;
        private readonly Func<XElement, T> m_Wrap;

        internal ConfigurationElementCollectionBase(XElement element, string itemName, Func<XElement, T> wrap) : base(element)
        {
            m_ItemName = itemName;
            m_Wrap = wrap;
        }

        private IEnumerable<XElement> Items
        {
            get { return m_ItemName == null ? Element.Elements() : Element.Elements(m_ItemName); }
        }

        public int Count
        {
            get { return Items.Count(); }
        }

        public T this[int index]
        {
            get { return m_Wrap(Items.ElementAt(index)); }
        }

        public T CreateElement()
        {
            return m_Wrap(new XElement(m_ItemName));
        }

        public T Add(T element)
        {
            Element.Add(element.Element);
            return element;
        }

        public void Remove(T element)
        {
            Items.Where(e => e == element.Element).ToList().ForEach(e => e.Remove());
        }

        public void Clear()
        {
            Items.ToList().ForEach(e => e.Remove());
        }

        protected T Find(string attributeName, string value)
        {
            XElement found = Items.FirstOrDefault(e => (string)e.Attribute(attributeName) == value);
            return found == null ? null : m_Wrap(found);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.ToList().Select(m_Wrap).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ConfigurationElementCollection : ConfigurationElementCollectionBase<ConfigurationElement>
    {
        internal ConfigurationElementCollection(XElement element) : base(element, null, e => new ConfigurationElement(e))
        {
        }
    }
}
