/*
 * Holds a named power policy made of a ConfigAction and an InactivityDefinition, with ToString
 * giving the name for display.
 */
using System;

namespace Obvilix.Console.MMC
{
    [Serializable]
    public class CPowerPolicy : Obvilix.Console.Common.XmlSerializerComparable
    {
        string m_strPowerPolicyName;
        ConfigAction m_cConfigAction ;
        InactivityDefinition m_iInactivityDefinition;
        public string PowerPolicyName
        {
            get { return this.m_strPowerPolicyName; }
            set { this.m_strPowerPolicyName = value; }
        }

        public ConfigAction ConfigAction
        { 
            get { return this.m_cConfigAction; } 
            set { this.m_cConfigAction = value; } 
        }

        public InactivityDefinition InactivityDefinition
        {
            get { return this.m_iInactivityDefinition; }
            set { this.m_iInactivityDefinition = value; }
        }
        /// <summary>
        /// Creates default ConfigAction and InactivityDefinition objects so both properties are
        /// non-null after construction. The name stays null until it is set, so ToString returns
        /// null until then.
        /// </summary>
        public CPowerPolicy()
        {
            this.ConfigAction = new ConfigAction();
            this.InactivityDefinition = new InactivityDefinition();
        }
        public override string ToString()
        {
            return this.PowerPolicyName;
        }
    }
}
