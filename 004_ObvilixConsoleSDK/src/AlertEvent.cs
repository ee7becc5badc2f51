/*
 * Carries the details of a change to the alert list as event data: a flags value naming the kind
 * of change, the affected alert ids, optional old and new values, and, for workstation deletions,
 * the deleted workstation ids. Subscribers test the kind with IncludesEventType, which needs every
 * bit of the asked-for type to be set, so one mask can cover several kinds at once. The alert
 * constructor keeps the caller's list itself, while the workstation constructor copies its input
 * and leaves an empty alert list with null old and new values.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Event that is created when a change is made to the list of alerts
    /// </summary>
    [Serializable]
    public class AlertEvent : EventArgs
    {
        /// <summary>
        /// Each kind is a distinct power of two, so kinds can be OR-ed into a mask; all sets the
        /// low 16 bits and so includes every kind defined here, and the aliases reuse the same bits
        /// rather than adding new ones.
        /// </summary>
        [Flags]
        public enum EAlertEventType
        {
            none = 0,
            alertAdded = 1,
            alertDeleted = 2,
            alertStatusUpdated = 4,
            alertModelUpdated = 8,
            wksDeleted = 16,
            all = 0xFFFF,

            // Other names the alert managers and their console give the same events.
            AddAlert = alertAdded,
            DeleteAlert = alertDeleted,
            UpdateAlert = alertStatusUpdated,
            AlertStatusChange = alertStatusUpdated,
            Status = alertStatusUpdated,
            AlertUpdated = alertModelUpdated,
            AlertDelete = wksDeleted,
            WorkstationDeleted = wksDeleted,
            Any = all
        }

        private EAlertEventType m_eventType;
        private List<AlertId> m_alerts;

        private object m_oldValue;
        private object m_newValue;

		// workstations deleted
        private List<WorkstationId> m_deletedWks;

        public EAlertEventType EventType
        {
            get { return m_eventType; }
        }

        public List<AlertId> AlertIds
        {
            get { return m_alerts; }
        }

        public object OldValue
        {
            get { return m_oldValue; }
        }

        public object NewValue
        {
            get { return m_newValue; }
        }

        public List<WorkstationId> DeletedWks
        {
            get { return m_deletedWks; }
        }

        /// <summary>
        /// True only when all bits of eventType are in eventMask: a mask of alertAdded|alertDeleted
        /// (3) tested for alertDeleted (2) gives 3 &amp; 2 = 2, so true. Testing for none (0) is
        /// true for any mask.
        /// </summary>
        public static bool IncludesEventType(EAlertEventType eventMask, EAlertEventType eventType)
        {
            return ((eventMask & eventType) == eventType);
        }

        public AlertEvent(
            EAlertEventType eventType,
            List<AlertId> ids,
            object oldValue,
            object newValue)
        {
            m_eventType = eventType;
            m_alerts = ids;
            m_oldValue = oldValue;
            m_newValue = newValue;
        }

        public AlertEvent(
            EAlertEventType eventType,
            List<WorkstationId> deletedWks)
        {
            m_eventType = eventType;
            m_deletedWks = new List<WorkstationId>();
            // AddRange copies the ids, so later changes to the caller's list do not show up here;
            // a null list throws ArgumentNullException.
            m_deletedWks.AddRange(deletedWks);
            m_alerts = new List<AlertId>();
            m_oldValue = null;
            m_newValue = null;
        }

        public bool IncludesEventType(EAlertEventType eventType)
        {
            return ((m_eventType & eventType) == eventType);
        }

        private AlertEvent()
        {
        }
    }
}
