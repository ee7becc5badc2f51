// Part of the Microsoft.Web.Administration stand-in (see ServerManager.cs).
using System;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
    {
        internal ApplicationPoolCollection(ServerManager manager, XElement element) : base(element, "add", e => new ApplicationPool(manager, e))
        {
        }

        public ApplicationPool this[string name]
        {
            get { return Find("name", name); }
        }

        public ApplicationPool Add(string name)
        {
            ApplicationPool pool = CreateElement();
            pool.SetAttributeValue("name", name);
            return Add(pool);
        }
    }

    public class ApplicationPool : ConfigurationElement
    {
        private readonly ServerManager m_Manager;

        internal ApplicationPool(ServerManager manager, XElement element) : base(element)
        {
            m_Manager = manager;
        }

        public string Name
        {
            get { return Get("name", null); }
        }

        /// <summary>
        /// These three properties can only be set here, and each setter stores the value's text;
        /// IIS's ApplicationPool can read them back as well.
        /// </summary>
        public ManagedPipelineMode ManagedPipelineMode
        {
            set { SetAttributeValue("managedPipelineMode", value); }
        }

        public bool Enable32BitAppOnWin64
        {
            set { SetAttributeValue("enable32BitAppOnWin64", value); }
        }

        public string ManagedRuntimeVersion
        {
            set { SetAttributeValue("managedRuntimeVersion", value); }
        }

        public ApplicationPoolProcessModel ProcessModel
        {
            get { return new ApplicationPoolProcessModel(Child(Element, "processModel")); }
        }

        public ObjectState State
        {
            // State comes from the stored state attribute, or Started when there is none, whereas
            // IIS reports whether the pool is actually running.
            get { return (ObjectState)Enum.Parse(typeof(ObjectState), Get("state", "Started")); }
        }

        public ObjectState Stop()
        {
            SetAttributeValue("state", ObjectState.Stopped);
            m_Manager.SaveState("applicationPools", Name, ObjectState.Stopped);
            return ObjectState.Stopped;
        }
    }

    public class ApplicationPoolProcessModel : ConfigurationElement
    {
        internal ApplicationPoolProcessModel(XElement element) : base(element)
        {
        }

        public ProcessModelIdentityType IdentityType
        {
            set { SetAttributeValue("identityType", value); }
        }
    }
}
