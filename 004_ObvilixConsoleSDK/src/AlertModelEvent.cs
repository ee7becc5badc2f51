/*
 * Event data for a change to alert models: a flags value for the kind of change, the affected
 * model id, and the model before and after the change. IncludesEventType, static or on an
 * instance, is true only when every bit of the asked-for type is set, so a single test can check
 * combined kinds. The parameterless constructor is private, so instances come from the
 * four-argument constructor, which stores all values as given.
 */
using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Event that is created when a change is made to the AlertModels
    /// </summary>
    [Serializable]
    public class AlertModelEvent : EventArgs
    {
        [Flags]
        public enum EAlertModelEventType
        {
            none = 0,
            alertModelAdded = 1,
            alertModelDeleted = 2,
            alertModelUpdated = 4,

            /// <summary>
            /// all sets the low 16 bits, so it includes each kind defined here; the aliases below
            /// reuse the same bits rather than adding new ones.
            /// </summary>
            all = 0xFFFF,

            // Other names the alert managers and their console give the same events.
            ModelAdded = alertModelAdded,
            Created = alertModelAdded,
            ModelRemoved = alertModelDeleted,
            Deleted = alertModelDeleted,
            ModelUpdated = alertModelUpdated,
            Updated = alertModelUpdated,
            Any = all
        }

        private EAlertModelEventType m_eventType;
        private AlertModelId m_alertModelId;

        private AlertModel m_oldValue;
        private AlertModel m_newValue;

        public EAlertModelEventType EventType
        {
            get { return m_eventType; }
        }

        public AlertModelId AlertModelId
        {
            get { return m_alertModelId; }
        }

        public AlertModel OldValue
        {
            get { return m_oldValue; }
        }

        public AlertModel NewValue
        {
            get { return m_newValue; }
        }


        public static bool IncludesEventType(EAlertModelEventType eventMask, EAlertModelEventType eventType)
        {
            return ((eventMask & eventType) == eventType);
        }


        public AlertModelEvent(
            EAlertModelEventType eventType,
            AlertModelId alertModelId,
            AlertModel oldValue,
            AlertModel newValue)
        {
            m_eventType = eventType;
            m_alertModelId = alertModelId;
            m_oldValue = oldValue;
            m_newValue = newValue;
        }

        public bool IncludesEventType(EAlertModelEventType eventType)
        {
            return ((m_eventType & eventType) == eventType);
        }

        private AlertModelEvent()
        {
        }
    }
}
