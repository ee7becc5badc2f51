// Part of the Microsoft.Web.Administration stand-in (see ServerManager.cs).
using System;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        internal SiteCollection(ServerManager manager, XElement element) : base(element, "site", e => new Site(manager, e))
        {
        }

        public Site this[string name]
        {
            get { return Find("name", name); }
        }
    }

    public class Site : ConfigurationElement
    {
        private readonly ServerManager m_Manager;

        internal Site(ServerManager manager, XElement element) : base(element)
        {
            m_Manager = manager;
        }

        public string Name
        {
            get { return Get("name", null); }
        }

        public long Id
        {
            get { return long.Parse(Get("id", "0")); }
            set { SetAttributeValue("id", value); }
        }

        public bool ServerAutoStart
        {
            get { return bool.Parse(Get("serverAutoStart", "true")); }
            set { SetAttributeValue("serverAutoStart", value); }
        }

        public ObjectState State
        {
            // State is read from the stored state attribute and, without one, follows
            // ServerAutoStart, whereas IIS reports whether the site is actually running.
            get { return (ObjectState)Enum.Parse(typeof(ObjectState), Get("state", ServerAutoStart ? "Started" : "Stopped")); }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(Element); }
        }

        public BindingCollection Bindings
        {
            get { return new BindingCollection(Child(Element, "bindings")); }
        }

        public ObjectState Start()
        {
            return SetState(ObjectState.Started);
        }

        public ObjectState Stop()
        {
            return SetState(ObjectState.Stopped);
        }

        private ObjectState SetState(ObjectState state)
        {
            SetAttributeValue("state", state);
            m_Manager.SaveState("sites", Name, state);
            return state;
        }
    }

    public class ApplicationCollection : ConfigurationElementCollectionBase<Application>
    {
        internal ApplicationCollection(XElement element) : base(element, "application", e => new Application(e))
        {
        }

        public Application this[string path]
        {
            get { return Find("path", path); }
        }
    }

    public class Application : ConfigurationElement
    {
        internal Application(XElement element) : base(element)
        {
        }

        public string Path
        {
            get { return Get("path", null); }
        }

        public string ApplicationPoolName
        {
            get { return Get("applicationPool", string.Empty); }
        }

        public string EnabledProtocols
        {
            get { return Get("enabledProtocols", "http"); }
            set { SetAttributeValue("enabledProtocols", value); }
        }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(Element); }
        }
    }

    public class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XElement element) : base(element, "virtualDirectory", e => new VirtualDirectory(e))
        {
        }
    }

    public class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement element) : base(element)
        {
        }

        public string PhysicalPath
        {
            get { return Get("physicalPath", null); }
        }
    }

    public class BindingCollection : ConfigurationElementCollectionBase<Binding>
    {
        internal BindingCollection(XElement element) : base(element, "binding", e => new Binding(e))
        {
        }
    }

    public class Binding : ConfigurationElement
    {
        internal Binding(XElement element) : base(element)
        {
        }

        public string BindingInformation
        {
            get { return Get("bindingInformation", null); }
        }
    }
}
