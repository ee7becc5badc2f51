/*
 * Describes one kind of alert: an id made from product and alert type, an owner, a severity, short
 * and long text, and the AlertBehaviour that lists what is done when the alert arrives. Equality
 * and hashing use only the id, so two models with different names or severity but the same product
 * and type count as equal. The copy constructor builds new id, owner, string and behaviour
 * objects. The AlertBehaviour getter hands out a fresh copy each time, so changes to a returned
 * behaviour reach the model only when written back through the setter.
 */
using System;
using System.ComponentModel;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// An AlertModel contains the information necessary to display alerts
    /// to the User.
    /// </summary>
    [Serializable]
    public class AlertModel
    {
        /// The following enum is archived in event log and used in data base.
        /// They cannot be changed - or old alerts will not be displayed properly on internal & external consoles


        public enum EOwnerType
        {
            [Description("tag_asn_AlertModelOwnerType_LoadinUser")]
            LoadinUser = 1,
            [Description("tag_asn_AlertModelOwnerType_User")]
            User = 2
        }

        /// <summary>
        /// Lower numbers mean higher severity (High is 0, Low is 2), so sorting by the numeric
        /// value puts the most severe alerts first.
        /// </summary>
        public enum ESeverity
        {
            [Description("tag_asn_AlertsNodeName_HighSeverity")]
            High = 0,
            [Description("tag_asn_AlertsNodeName_MediumSeverity")]
            Medium = 1,
            [Description("tag_asn_AlertsNodeName_LowSeverity")]
            Low = 2
        }

        private AlertModelId m_id;

        private User m_owner;
        private ESeverity m_severity;
        private String m_shortName;
        private String m_longDescription;
        private AlertBehaviour m_behaviour;

        public AlertModelId AlertModelId
        {
            get { return m_id; }
        }

        public User Owner
        {
            get { return m_owner; }
            set { m_owner = value; }
        }

        public ESeverity Severity
        {
            get { return m_severity; }
            set { m_severity = value; }
        }

        public String ShortName
        {
            get { return m_shortName; }
            set { m_shortName = value; }
        }

        public String LongDescription
        {
            get { return m_longDescription; }
            set { m_longDescription = value; }
        }

        public AlertBehaviour AlertBehaviour
        {
            // Each read builds a new AlertBehaviour from the stored one, so editing the result
            // leaves this model unchanged; the setter stores the given instance itself, not a
            // copy.
            get { return new AlertBehaviour(m_behaviour); }
            set { m_behaviour = value; }
        }


        public AlertModel(
            ProductId product,
            int alertTypeId,
            User owner,
            ESeverity severity,
            String shortName,
            String longDescription,
            AlertBehaviour behaviour)

        {
            m_id = new AlertModelId(product, alertTypeId);
            m_owner = owner;
            m_severity = severity;
            m_shortName = shortName;
            m_longDescription = longDescription;
            m_behaviour = behaviour;
        }

        public AlertModel(AlertModel alertModel)
        {
            m_id = new AlertModelId(alertModel.m_id);
            // The owner is rebuilt from its Name alone, so only the name carries over to the copy.
            m_owner = new User(alertModel.m_owner.Name);
            m_severity = alertModel.m_severity;
            m_shortName = String.Copy(alertModel.m_shortName);
            m_longDescription = String.Copy(alertModel.m_longDescription);
            m_behaviour = new AlertBehaviour(alertModel.m_behaviour);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            AlertModel am = obj as AlertModel;
            // This comparison goes through the overloaded == below, which is true when am is null,
            // so any object that is not an AlertModel makes Equals return false.
            if (((AlertModel)null) == am) return false;

            return m_id.Equals(am.AlertModelId);
        }

        public static bool operator ==(AlertModel a, AlertModel b)
        {
            // If both are null, or both are same instance, return true.
            if ((Object)a == (Object)b) return true;

            // If one is null, but not both, return false.
            if (((Object)a == null) || ((Object)b == null)) return false;

            // then let the standard logic do its thing...
            return a.Equals(b);
        }

        public static bool operator !=(AlertModel a, AlertModel b)
        {
            // reuse the operator above !
            return !(a == b);
        }

        public override int GetHashCode()
        {
            return m_id.GetHashCode();
        }

        public override String ToString()
        {
            // Uses the normalized id form, product id then ':' then alert type id, so models from
            // different products stay distinguishable.
            return "{" + m_id.ToString(true) + ", " +
            m_owner.Name + ", " +
            m_shortName + ", " +
            m_longDescription + ", " +
            m_severity.ToString() + "}";
        }
    }
}
