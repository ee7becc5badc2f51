/*
 * Base for loadin configuration pages: it holds the configuration object shared with derived
 * pages, optional lists of privileges needed to view or edit, and a cacheable flag that starts
 * true. OnConfigChanged forwards to the subclass's ConfigChanged only while the page is
 * initialized and not yet destroyed, so a change notice that arrives before setup or after
 * teardown is dropped.
 */
using System;
using System.Collections.Generic;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// CorePropertyPage is the base class for all of the loadin configuration pages
    /// in the Core SDK
    /// </summary>
    public abstract class CorePropertyPage : PropertyPage
    {
        protected List<Privilege> m_requiredEditPrivileges;
        protected List<Privilege> m_requiredViewPrivileges;

        public Boolean CanBeCached { get; set; }

        protected LoadinConfiguration CoreConfigurationData
        {
            get;
            set;
        }

        protected abstract void ConfigChanged();

        public List<Privilege> RequiredEditPrivileges
        {
            get { return m_requiredEditPrivileges; }
        }

        public List<Privilege> RequiredViewPrivileges
        {
            get { return m_requiredViewPrivileges; }
        }

        public CorePropertyPage(LoadinConfiguration configuration)
        {
            CoreConfigurationData = configuration;
            CanBeCached = true;
            m_requiredEditPrivileges = null;
            m_requiredViewPrivileges = null;
        }

        public void OnConfigChanged()
        {
            if (Initialized && !Destroyed)
            {
                ConfigChanged();
            }
        }
    }
}
