/*
 * Keeps one workstation's reporting row and derives its power-save state from the last event it
 * reported. Setting LastEventId drives that derivation. Three private mappers turn the event id
 * into the previous power action, the power-save mode and, when recognised, the native power
 * action, and the same setter recomputes whether power save counts as installed. LastEventTime
 * also fills FirstEventTime on its first assignment. Extra-data XML is parsed into a document held
 * on the instance.
 */
using System;
using System.Xml;

namespace Obvilix.Console.MMC
{
    
    /// <summary>
    /// This class has details of the workstations present in a SQL Server table.
    /// </summary>
    class WorkstationDetails
    {
        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }
        public string Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }
        public int ConsumptionProfileId
        {
            get { return m_ConsumptionPrifileId; }
            set { m_ConsumptionPrifileId = value; }
        }
        public int PolicyId
        {
            get { return m_PolicyId; }
            set { m_PolicyId = value; }
        }
        public PowerAction PrevPowerAction
        {
            get { return m_PrevPowerAction; }
            set { m_PrevPowerAction = value; }
        }

        public PowerAction PrevNativePowerAction
        {
            get { return m_PrevNativePowerAction; }
            set { m_PrevNativePowerAction = value; }
        }


        public EPowerSaveMode PrevPowerActionMode
        {
            get { return m_PrevPowerActionMode; }
            set { m_PrevPowerActionMode = value; }
        }
        public DateTime LastEventTime
        {
            get { return m_LastEventTime; }
            set
            {
                // A DateTime left at its default value has year 1, so the first set of
                // LastEventTime also fills FirstEventTime; later sets leave FirstEventTime alone
                // unless it was set back to a year-1 value.
                if (m_FirstEventTime.Year == 1)
                {
                    m_FirstEventTime = value;
                }
                m_LastEventTime = value;
            }
        }

        public DateTime FirstEventTime
        {
            get { return m_FirstEventTime; }
            set { m_FirstEventTime = value; }
        }

        public bool IsPowerSaveInstalled
        {
            get { return m_IsPowerSaveInstalled; }
            set { m_IsPowerSaveInstalled = value; }
        }
        public int PowerProviderId
        {
            get { return m_PowerProviderId; }
            set { m_PowerProviderId = value; }
        }
        public PowerData PowerData
        {
            get { return m_powerData; }
            set { m_powerData = value; }
        }
        public int PowerCostId
        {
            get { return m_PowerCostId; }
            set { m_PowerCostId = value; }
        }
        public bool IsPresentInPSEWorkstationTable
        {
            get { return m_IsPresentInPSEWorkstationTable; }
            set { m_IsPresentInPSEWorkstationTable = value; }
        }
        public WeekdaysCostTimeSlots DaysCostTimeSlots
        {
            get { return m_WeekdaysCostTimeSlots; }
            set { m_WeekdaysCostTimeSlots = value; }
        }

        public int LastEventId
        {
            get { return m_LastEventId; }
            set
            {
                // Every assignment recomputes all the derived properties from the stored id, even
                // when the same id is set again.
                m_LastEventId = value;
                // Ids outside the full and audit lists return the current PrevPowerAction, so a
                // user-activity event, for example, leaves the last full or audit action in place.
                PrevPowerAction = GetWorkstationPowerActionFromEvent(m_LastEventId);
                // The mode has no carry-over: any id outside the full and audit lists sets it to
                // disable.
                PrevPowerActionMode = GetWorkstationPowerActionModeFromEvent(m_LastEventId);

                PowerAction nativeAction;
                // PrevNativePowerAction changes only when the id maps to a native action or to one
                // of the not-power-saving events; other ids keep the previous value.
                if (GetNativeActionFromEvent(m_LastEventId, out nativeAction))
                {
                    PrevNativePowerAction = nativeAction;
                }

                // Only the service-stopped event marks power save as not installed; every other
                // id, unrecognised ones included, marks it installed.
                IsPowerSaveInstalled = (m_LastEventId == (int)WorkstationPowerAction.WORKSTATION_PES_SERVICE_STOPPED) ? false : true;
            }
        }

        public XmlDocument LastExtraDataXmlDoc
        {
            get { return m_lastExtraDataXmlDoc; }
            set { m_lastExtraDataXmlDoc = value; }
        }

        public void SetExtraDataXml(string xmlString)
        {
            // A null string clears the stored document instead of parsing.
            if (xmlString == null)
            {
                m_lastExtraDataXmlDoc = null;
                return;
            }

            // An existing document is reused, so a string that parses replaces its previous
            // content.
            if (m_lastExtraDataXmlDoc == null)
            {
                m_lastExtraDataXmlDoc = new XmlDocument();
            }

            // Parse failures are caught here, so callers receive no exception from a malformed
            // string.
            try
            {
                m_lastExtraDataXmlDoc.LoadXml(xmlString);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps the native action ids, plus the started, login, logout, user-activity and temporary
        /// instant events (as notPowerSaving), to a PowerAction. Any other id gives unknown and a
        /// false result, and the caller then keeps its previous native action.
        /// </summary>
        private bool GetNativeActionFromEvent(int eventId, out PowerAction nativeAction)
        {
            nativeAction = PowerAction.unknown;
            if (eventId == (int)WorkstationPowerAction.WORKSTATION_NATIVE_POWER_ACTION_MONITOR_OFF)
            {
                nativeAction = PowerAction.native_monitorStandbyAndOff;
            }
            else if (eventId == (int)WorkstationPowerAction.WORKSTATION_NATIVE_POWER_ACTION_HIBERNATE)
            {
                nativeAction = PowerAction.native_pcHibernate;
            }
            else if (eventId == (int)WorkstationPowerAction.WORKSTATION_NATIVE_POWER_ACTION_STAND_BY)
            {
                nativeAction = PowerAction.native_pcStandby;
            }

            else if (eventId == (int)WorkstationPowerAction.WORKSTATION_NATIVE_POWER_ACTION_POWER_OFF ||
                eventId == (int)WorkstationPowerAction.WORKSTATION_NATIVE_POWER_ACTION_POWER_OFF_WITHOUT_SHUTDOWN)
            {
                nativeAction = PowerAction.native_pcOff;
            }

            else if (eventId == (int)WorkstationPowerAction.WORKSTATION_TEMP_INSTANT_EVENT
                || eventId == (int)WorkstationPowerAction.WORKSTATION_STARTED
                || eventId == (int)WorkstationPowerAction.WORKSTATION_PESMANAGER_LOGIN
                || eventId == (int)WorkstationPowerAction.WORKSTATION_USER_ACTIVITY_DETECTED
                || eventId == (int)WorkstationPowerAction.WORKSTATION_PESMANAGER_LOGOUT)
            {
                nativeAction = PowerAction.notPowerSaving;
            }

            return !(nativeAction == PowerAction.unknown);
        }

        /// <summary>
        /// Starts from PrevPowerAction so unmatched ids return the current action; both power-off
        /// variants map to full_pcOff, and each audit id maps to its audit action.
        /// </summary>
        private PowerAction GetWorkstationPowerActionFromEvent(int eventId)
        {
            PowerAction eventPowerAction = PrevPowerAction;
            if (eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_MONITOR_OFF)
            {
                eventPowerAction = PowerAction.full_monitorStandbyAndOff;
            }
            else if (eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_HIBERNATE)
            {
                eventPowerAction = PowerAction.full_pcHibernate;
            }
            else if (eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_STANDBY)
            {
                eventPowerAction = PowerAction.full_pcStandby;
            }
            else if (eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_POWER_OFF ||
                eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_POWER_OFF_WITHOUT_SHUTDOWN)
            {
                eventPowerAction = PowerAction.full_pcOff;
            }

            else if (eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_MONITOR_OFF_AUDIT)
            {
                eventPowerAction = PowerAction.audit_monitorStandbyAndOff;
            }
            else if (eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_HIBERNATE_AUDIT)
            {
                eventPowerAction = PowerAction.audit_pcHibernate;
            }
            else if (eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_STANDBY_AUDIT)
            {
                eventPowerAction = PowerAction.audit_pcStandby;
            }

            else if (eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_POWER_OFF_AUDIT)
            {
                eventPowerAction = PowerAction.audit_pcOff;
            }

            return eventPowerAction;
        }

        /// <summary>
        /// The five full action ids give full, the four audit ids give audit, and every other id
        /// gives disable.
        /// </summary>
        private EPowerSaveMode GetWorkstationPowerActionModeFromEvent(int eventId)
        {
            EPowerSaveMode eventPowerActionMode = EPowerSaveMode.disable;

            if (eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_MONITOR_OFF
                || eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_HIBERNATE
                || eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_STANDBY
                || eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_POWER_OFF
                || eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_POWER_OFF_WITHOUT_SHUTDOWN)
            {
                eventPowerActionMode = EPowerSaveMode.full;
            }

            else if (eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_MONITOR_OFF_AUDIT
                || eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_HIBERNATE_AUDIT
                || eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_STANDBY_AUDIT
                || eventId == (int)WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_POWER_OFF_AUDIT)
            {
                eventPowerActionMode = EPowerSaveMode.audit;
            }

            return eventPowerActionMode;
        }

        private int m_Id;
        private string m_Guid;
        private int m_ConsumptionPrifileId;
        private int m_PolicyId;
        /// <summary>
        /// Both previous actions start as notPowerSaving, so a workstation with no event yet shows
        /// no saving action.
        /// </summary>
        private PowerAction m_PrevPowerAction = PowerAction.notPowerSaving;
        private PowerAction m_PrevNativePowerAction = PowerAction.notPowerSaving;
        private EPowerSaveMode m_PrevPowerActionMode;
        private DateTime m_LastEventTime;
        /// <summary>
        /// Stays at the DateTime default until the first LastEventTime set; the year-1 check in
        /// that setter depends on it.
        /// </summary>
        private DateTime m_FirstEventTime;
        private int m_LastEventId;
        private bool m_IsPowerSaveInstalled;
        /// <summary>
        /// The provider and cost ids start at the default provider and default cost entries until
        /// they are set.
        /// </summary>
        private int m_PowerProviderId = (int)EProviderIds.IdForDefaultProvider;
        private PowerData m_powerData;
        private int m_PowerCostId = (int)EPowerCostIds.IdForDefaultPowerCosts;
        private bool m_IsPresentInPSEWorkstationTable;
        private WeekdaysCostTimeSlots m_WeekdaysCostTimeSlots;
        private XmlDocument m_lastExtraDataXmlDoc;

    }
}
