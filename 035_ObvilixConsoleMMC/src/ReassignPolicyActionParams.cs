using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Action parameter class. Carries the action specific information.
    /// Any object that is passed between this app domain and the app domain of the ActionManager
    /// should be made serializable.
    /// </summary>
    [Serializable]
    class ReassignPolicyActionParams : TaskActionParams
    {
        // Any action specific parameters are encapsulated in this object. 

        // Adding new members to the class
        // -------------------------------
        // (a) Add the member
        // (b) Add references in Clone to duplicate the added members

        protected string m_PolicySettingsXml;
        /// <summary>
        /// XML of the policy settings to assign. Like every member here, it must be copied in the
        /// copy constructor, or cloned parameters lose it.
        /// </summary>
        public string PolicySettingsXml
        {
            get { return m_PolicySettingsXml; }
            set { m_PolicySettingsXml = value; }
        }

        public ReassignPolicyActionParams(ActionId actionId)
            : base(actionId)
        {
        }

        public ReassignPolicyActionParams(ReassignPolicyActionParams src) : base(src)
        {
            m_PolicySettingsXml = src.m_PolicySettingsXml;
        }

        public override TaskActionParams Clone()
        {
            return new ReassignPolicyActionParams(this);
        }
    }
}
