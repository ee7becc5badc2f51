/*
 * Defines two settings holders for application monitoring. UserNotificationSettings is a plain set
 * of notification fields. CApplicationMonitoring pairs three switches with two separate
 * ProgramGroupsDef objects, one for critical and one for non-critical programs. Its constructor
 * fills both with empty definitions, so they can be read without null checks unless null is
 * assigned later.
 */
using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// A plain value holder with no constructor: the timespan starts at 0, both flags at false and
    /// both strings at null.
    /// </summary>
    class UserNotificationSettings : XmlSerializerComparable
    {
        /// <summary>
        /// Unsigned, so a negative span cannot be stored.
        /// </summary>
        private uint m_uiUserNotificationTimespanS;
        private bool m_bUserNotificationEnabled;
        private bool m_bCancelEnabled;
        private string m_strUserNotificationMessage;
        private string m_strUserNotificationImageName;

        public uint UserNotificationTimespanS
        {
            get { return m_uiUserNotificationTimespanS; }
            set { m_uiUserNotificationTimespanS = value; }
        }
        public bool UserNotificationEnabled
        {
            get { return m_bUserNotificationEnabled; }
            set { m_bUserNotificationEnabled = value; }
        }
        public bool CancelEnabled
        {
            get { return m_bCancelEnabled; }
            set { m_bCancelEnabled = value; }
        }
        public string UserNotificationMessage
        {
            get { return m_strUserNotificationMessage; }
            set { m_strUserNotificationMessage = value; }
        }
        public string UserNotificationImageName
        {
            get { return m_strUserNotificationImageName; }
            set { m_strUserNotificationImageName = value; }
        }
    };

    class CApplicationMonitoring : XmlSerializerComparable
    {
        private bool m_bMonitorCriticalApps;
        private bool m_bManageMonitorPower;
        private bool m_bIgnoreNonCriticalApps;
        /// <summary>
        /// Critical and non-critical groups are separate objects; nothing here stops the same
        /// program from appearing in both.
        /// </summary>
        private ProgramGroupsDef m_pCriticalProgramGroupsDef;
        private ProgramGroupsDef m_pNonCriticalProgramGroupsDef;

        public bool MonitorCriticalApps
        {
            get { return m_bMonitorCriticalApps; }
            set { m_bMonitorCriticalApps = value; }
        }
        public bool ManageMonitorPower
        {
            get { return m_bManageMonitorPower; }
            set { m_bManageMonitorPower = value; }
        }
        public bool IgnoreNonCriticalApps
        {
            get { return m_bIgnoreNonCriticalApps; }
            set { m_bIgnoreNonCriticalApps = value; }
        }
        public ProgramGroupsDef CriticalProgramGroupsDef
        {
            get { return m_pCriticalProgramGroupsDef; }
            set { m_pCriticalProgramGroupsDef = value; }
        }
        public ProgramGroupsDef NonCriticalProgramGroupsDef
        {
            get { return m_pNonCriticalProgramGroupsDef; }
            set { m_pNonCriticalProgramGroupsDef = value; }
        }

        /// <summary>
        /// Creates two distinct empty ProgramGroupsDef instances, so adding to one never shows in
        /// the other. The setters still accept null afterwards.
        /// </summary>
        public CApplicationMonitoring()
        {
            CriticalProgramGroupsDef = new ProgramGroupsDef();
            NonCriticalProgramGroupsDef = new ProgramGroupsDef();
        }
    };

}
