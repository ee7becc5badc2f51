/*
 * Holds the power-save policy pieces. ConfigAction covers switching off the monitor, hard disk and
 * power. InactivityDefinition covers the disk, CPU, network and program checks, and
 * SDeepFreezeException covers maintenance-related exceptions to shutdown. Most members are plain
 * stored values, and the logic sits in three members: MinTimeoutS takes the smallest enabled
 * monitor-off or power-off timeout, MaxTimespanS takes the longest enabled disk or CPU interval,
 * and SetDefaults fills in fixed starting values when called.
 */
using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC 
{
    /// <summary>
    /// [Serializable] marks the type for runtime formatters, which serialize its private fields.
    /// </summary>
    [Serializable]
    public class ConfigAction : XmlSerializerComparable
    {
        /// <summary>
        /// Starts at the enum's zero value; the constructor leaves it untouched.
        /// </summary>
        private EPoweroffState m_ePoweroffState;
        private bool m_bMonitorAfterKBorMouse;
        private bool m_bMonitoroffEnabled;
        /// <summary>
        /// Each *InHours flag is named after the uint timeout it pairs with. The class only stores
        /// these flags and uses none of them in a calculation.
        /// </summary>
        private bool m_bPluggedInMonitoroffTimeoutInHours;
        private bool m_bBatteryMonitoroffTimeoutInHours;
        private bool m_bTurnOffHDDEnabled;
        private bool m_bPluggedInTurnOffHDDTimeoutInHours;
        private bool m_bBatteryTurnOffHDDTimeoutInHours;
        private bool m_bPoweroffEnabled;
        private bool m_bPluggedInPoweroffTimeoutInHours;
        private bool m_bBatteryPoweroffTimeoutInHours;
        private bool m_bShutdownDefaultEnabled;
        /// <summary>
        /// The unqualified monitor-off and power-off timeouts are the only ones GetMinTimeOut
        /// reads. The PluggedIn and Battery variants are only stored.
        /// </summary>
        private uint m_uiMonitoroffTimeout;
        private uint m_uiPluggedInMonitoroffTimeout;
        private uint m_uiBatteryMonitoroffTimeout;
        /// <summary>
        /// The hard-disk timeouts are not read by GetMinTimeOut, so they never affect MinTimeoutS,
        /// even though TurnOffHDDEnabled starts true.
        /// </summary>
        private uint m_uiTurnOffHDDTimeout;
        private uint m_uiPluggedInTurnOffHDDTimeout;
        private uint m_uiBatteryTurnOffHDDTimeout;
        private uint m_uiPoweroffTimeout;
        private uint m_uiPluggedInPoweroffTimeout;
        private uint m_uiBatteryPoweroffTimeout;

        public bool MonitorAfterKBorMouse
        {
            get { return m_bMonitorAfterKBorMouse; }
            set { m_bMonitorAfterKBorMouse = value; }
        }
        public bool MonitoroffEnabled
        {
            get { return m_bMonitoroffEnabled; }
            set { m_bMonitoroffEnabled = value; }
        }
        /// <summary>
        /// The public name keeps the lower-case ui prefix. This is the monitor-off value that
        /// GetMinTimeOut compares.
        /// </summary>
        public uint uiMonitoroffTimeout
        {
            get { return m_uiMonitoroffTimeout; }
            set { m_uiMonitoroffTimeout = value; }
        }
        public uint PluggedInMonitoroffTimeout
        {
            get { return m_uiPluggedInMonitoroffTimeout; }
            set { m_uiPluggedInMonitoroffTimeout = value; }
        }
        public bool PluggedInMonitoroffTimeoutInHours
        {
            get { return m_bPluggedInMonitoroffTimeoutInHours; }
            set { m_bPluggedInMonitoroffTimeoutInHours = value; }
        }
        public uint BatteryMonitoroffTimeout
        {
            get { return m_uiBatteryMonitoroffTimeout; }
            set { m_uiBatteryMonitoroffTimeout = value; }
        }
        public bool BatteryMonitoroffTimeoutInHours
        {
            get { return m_bBatteryMonitoroffTimeoutInHours; }
            set { m_bBatteryMonitoroffTimeoutInHours = value; }
        }
        public bool TurnOffHDDEnabled
        {
            get { return m_bTurnOffHDDEnabled; }
            set { m_bTurnOffHDDEnabled = value; }
        }
        public uint TurnOffHDDTimeout
        {
            get { return m_uiTurnOffHDDTimeout; }
            set { m_uiTurnOffHDDTimeout = value; }
        }
        public uint PluggedInTurnOffHDDTimeout
        {
            get { return m_uiPluggedInTurnOffHDDTimeout; }
            set { m_uiPluggedInTurnOffHDDTimeout = value; }
        }
        public bool PluggedInTurnOffHDDTimeoutInHours
        {
            get { return m_bPluggedInTurnOffHDDTimeoutInHours; }
            set { m_bPluggedInTurnOffHDDTimeoutInHours = value; }
        }
        public uint BatteryTurnOffHDDTimeout
        {
            get { return m_uiBatteryTurnOffHDDTimeout; }
            set { m_uiBatteryTurnOffHDDTimeout = value; }
        }
        public bool BatteryTurnOffHDDTimeoutInHours
        {
            get { return m_bBatteryTurnOffHDDTimeoutInHours; }
            set { m_bBatteryTurnOffHDDTimeoutInHours = value; }
        }
        public bool PoweroffEnabled
        {
            get { return m_bPoweroffEnabled; }
            set { m_bPoweroffEnabled = value; }
        }
        /// <summary>
        /// The power-off value that GetMinTimeOut compares against the monitor-off one.
        /// </summary>
        public uint uiPoweroffTimeout
        {
            get { return m_uiPoweroffTimeout; }
            set { m_uiPoweroffTimeout = value; }
        }
        public uint PluggedInPoweroffTimeout
        {
            get { return m_uiPluggedInPoweroffTimeout; }
            set { m_uiPluggedInPoweroffTimeout = value; }
        }
        public bool PluggedInPoweroffTimeoutInHours
        {
            get { return m_bPluggedInPoweroffTimeoutInHours; }
            set { m_bPluggedInPoweroffTimeoutInHours = value; }
        }
        public uint BatteryPoweroffTimeout
        {
            get { return m_uiBatteryPoweroffTimeout; }
            set { m_uiBatteryPoweroffTimeout = value; }
        }
        public bool BatteryPoweroffTimeoutInHours
        {
            get { return m_bBatteryPoweroffTimeoutInHours; }
            set { m_bBatteryPoweroffTimeoutInHours = value; }
        }
        /// <summary>
        /// Not set by the constructor, so it starts false, unlike the three enable flags.
        /// </summary>
        public bool ShutdownDefaultEnabled
        {
            get { return m_bShutdownDefaultEnabled; }
            set { m_bShutdownDefaultEnabled = value; }
        }

        public EPoweroffState PoweroffState
        {
            get { return m_ePoweroffState; }
            set { m_ePoweroffState = value; }
        }

        // Constructor
        public ConfigAction()
        {
            // The three enable flags start true, but every timeout starts at 0, so a fresh
            // instance reports a MinTimeoutS of 0 until timeouts are assigned.
            PoweroffEnabled = true;
            TurnOffHDDEnabled = true;
            MonitoroffEnabled = true;
        }

        /// <summary>
        /// Seconds form of GetMinTimeOut's result. For example, with monitor-off at 10 and
        /// power-off at 30, both enabled, the minimum is 10 and this returns 600.
        /// </summary>
        public uint MinTimeoutS
        {
            get
            {
                // Exists only to satisfy the ref parameter; the action mask it receives is
                // discarded here.
                int nAction = 0;
                uint uiMinTimeoutMin = GetMinTimeOut(ref nAction);
                return uiMinTimeoutMin * 60;    // Convert to sec
            }
        }

        // Returns minimum timeout. If nothing is configured returns zero
        protected uint GetMinTimeOut(ref int nAction)
        {
            // Resets the caller's mask so bits from an earlier call do not carry over. Bit value 1
            // is added for monitor-off and 4 for power-off when they take part.
            nAction = 0;
            uint Timeoutmin = 0;
            // Tracks whether an enabled timeout has been seen yet. The first one is taken as is
            // instead of being compared with the starting 0, which Math.Min would always keep.
            bool bTimeoutInitialized = false;

            // Monitor-off is checked first, so on this branch the flag is still false and its
            // timeout seeds the minimum.
            if (MonitoroffEnabled)
            {
                if (bTimeoutInitialized)
                {
                    Timeoutmin = Math.Min(Timeoutmin, uiMonitoroffTimeout);
                }
                else
                {
                    Timeoutmin = uiMonitoroffTimeout;
                    bTimeoutInitialized = true;
                }
                nAction |= 1;

            }
            // Power-off either seeds the minimum, when monitor-off is disabled, or lowers it.
            // Monitor-off 15 and power-off 5 give 5, with a mask of 1|4 = 5.
            if (PoweroffEnabled)
            {
                if (bTimeoutInitialized)
                {
                    Timeoutmin = Math.Min(Timeoutmin, uiPoweroffTimeout);
                }
                else
                {
                    Timeoutmin = uiPoweroffTimeout;
                    bTimeoutInitialized = true;
                }
                nAction |= 4;
            }
            // With neither action enabled, the result is 0 and the mask is 0. An enabled timeout
            // of 0 also yields 0, so only the mask tells the two cases apart.
            return Timeoutmin;
        }
    };

    /// <summary>
    /// Like ConfigAction, this is marked [Serializable] for runtime formatters.
    /// </summary>
    [Serializable]
    public class InactivityDefinition : XmlSerializerComparable 
    {
        private bool m_bMonitorDisk;
        private bool m_bMonitorCPU;
        private bool m_bMonitorNetwork;
        private bool m_bMonitorPrograms;
        private bool m_bManageMonitorPower;
        /// <summary>
        /// Each resource has a general value plus PluggedIn and Battery variants. Only the Interval
        /// values feed MaxTimespanS; the percentages are only stored.
        /// </summary>
        private uint m_uiDiskUsagePercentage;
        private uint m_uiPluggedInDiskUsagePercentage;
        private uint m_uiBatteryDiskUsagePercentage;
        private uint m_uiDiskUsageInterval;
        private uint m_uiCpuUsagePercentage;
        private uint m_uiPluggedInCpuUsagePercentage;
        private uint m_uiBatteryCpuUsagePercentage;
        private uint m_uiCpuUsageInterval;
        private uint m_uiNetworkUsagePercentage;
        private uint m_uiPluggedInNetworkUsagePercentage;
        private uint m_uiBatteryNetworkUsagePercentage;
        /// <summary>
        /// NetworkUsageInterval is not part of MaxTimespanS, even when MonitorNetwork is on.
        /// </summary>
        private uint m_uiNetworkUsageInterval;
        private ProgramGroupsDef m_ProgramGroupsDef;

        public bool MonitorDisk
        {
            get { return m_bMonitorDisk; }
            set { m_bMonitorDisk = value; }
        }
        public uint DiskUsagePercentage
        {
            get { return m_uiDiskUsagePercentage; }
            set { m_uiDiskUsagePercentage = value; }
        }
        public uint PluggedInDiskUsagePercentage
        {
            get { return m_uiPluggedInDiskUsagePercentage; }
            set { m_uiPluggedInDiskUsagePercentage = value; }
        }
        public uint BatteryDiskUsagePercentage
        {
            get { return m_uiBatteryDiskUsagePercentage; }
            set { m_uiBatteryDiskUsagePercentage = value; }
        }
        public uint DiskUsageInterval
        {
            get { return m_uiDiskUsageInterval; }
            set { m_uiDiskUsageInterval = value; }
        }
        public bool MonitorCPU
        {
            get { return m_bMonitorCPU; }
            set { m_bMonitorCPU = value; }
        }
        public uint CpuUsagePercentage
        {
            get { return m_uiCpuUsagePercentage; }
            set { m_uiCpuUsagePercentage = value; }
        }
        public uint PluggedInCpuUsagePercentage
        {
            get { return m_uiPluggedInCpuUsagePercentage; }
            set { m_uiPluggedInCpuUsagePercentage = value; }
        }
        public uint BatteryCpuUsagePercentage
        {
            get { return m_uiBatteryCpuUsagePercentage; }
            set { m_uiBatteryCpuUsagePercentage = value; }
        }
        public uint CpuUsageInterval
        {
            get { return m_uiCpuUsageInterval; }
            set { m_uiCpuUsageInterval = value; }
        }
        public bool MonitorNetwork
        {
            get { return m_bMonitorNetwork; }
            set { m_bMonitorNetwork = value; }
        }
        public uint NetworkUsagePercentage
        {
            get { return m_uiNetworkUsagePercentage; }
            set { m_uiNetworkUsagePercentage = value; }
        }
        public uint PluggedInNetworkUsagePercentage
        {
            get { return m_uiPluggedInNetworkUsagePercentage; }
            set { m_uiPluggedInNetworkUsagePercentage = value; }
        }
        public uint BatteryNetworkUsagePercentage
        {
            get { return m_uiBatteryNetworkUsagePercentage; }
            set { m_uiBatteryNetworkUsagePercentage = value; }
        }
        public uint NetworkUsageInterval
        {
            get { return m_uiNetworkUsageInterval; }
            set { m_uiNetworkUsageInterval = value; }
        }
        public bool MonitorPrograms
        {
            get { return m_bMonitorPrograms; }
            set { m_bMonitorPrograms = value; }
        }
        public bool ManageMonitorPower
        {
            get { return m_bManageMonitorPower; }
            set { m_bManageMonitorPower = value; }
        }
        public ProgramGroupsDef ProgramGroupsDef
        {
            get { return m_ProgramGroupsDef; }
            set { m_ProgramGroupsDef = value; }
        }

        /// <summary>
        /// Starts with an empty ProgramGroupsDef, so the property is non-null until null is
        /// assigned to it.
        /// </summary>
        public InactivityDefinition()
        {
            ProgramGroupsDef = new ProgramGroupsDef();
        }
    
        /// <summary>
        /// Returns the longest sampling interval among the enabled disk and CPU checks. With disk
        /// 30 and CPU 60 both enabled it returns 60; with CPU off it returns 30.
        /// </summary>
        public uint MaxTimespanS
        {
            get
            {
                // Starting at 0 lets Math.Max return the first enabled interval, and gives 0 when
                // neither disk nor CPU monitoring is on.
                uint Timespan = 0;

                if (MonitorDisk)
                { Timespan = Math.Max(Timespan, DiskUsageInterval); }
                if (MonitorCPU)
                { Timespan = Math.Max(Timespan, CpuUsageInterval); }
                return Timespan;
            }
        }
    };

    /// <summary>
    /// Unlike the two classes above, this has no [Serializable] attribute. Its values stay at false
    /// and 0 until SetDefaults runs.
    /// </summary>
    public class SDeepFreezeException : XmlSerializerComparable 
    {
        /// <summary>
        /// Fields without an access modifier are private in C#, the same as the explicitly private
        /// fields elsewhere.
        /// </summary>
        int		    m_iMaxAllowedTimeUntilMaintenanceHours;
        int		    m_iDfInfoLifetimeMinutes;
        bool		m_bDeepFreezeExceptionEnabled;
        bool		m_bNoShutdownInMaintenanceMode;
        bool		m_bNoShutdownIfMaintenanceModeScheduled;

        public bool DeepFreezeExceptionEnabled
        {
            get { return m_bDeepFreezeExceptionEnabled; }
            set { m_bDeepFreezeExceptionEnabled = value; }
        }
        public bool NoShutdownInMaintenanceMode
        {
            get { return m_bNoShutdownInMaintenanceMode; }
            set { m_bNoShutdownInMaintenanceMode = value; }
        }
        public bool NoShutdownIfMaintenanceModeScheduled
        {
            get { return m_bNoShutdownIfMaintenanceModeScheduled; }
            set { m_bNoShutdownIfMaintenanceModeScheduled = value; }
        }
        public int MaxAllowedTimeUntilMaintenanceHours
        {
            get { return m_iMaxAllowedTimeUntilMaintenanceHours; }
            set { m_iMaxAllowedTimeUntilMaintenanceHours = value; }
        }
        public int DfInfoLifetimeMinutes
        {
            get { return m_iDfInfoLifetimeMinutes; }
            set { m_iDfInfoLifetimeMinutes = value; }
        }

        /// <summary>
        /// Applies the starting policy: all three switches on, a 6-hour maximum and a 5-minute
        /// lifetime. No constructor calls it, so a new instance keeps false and 0 until this is
        /// called.
        /// </summary>
        public void SetDefaults()
        {
            DeepFreezeExceptionEnabled = true;
            NoShutdownInMaintenanceMode = true;
            NoShutdownIfMaintenanceModeScheduled = true;
            MaxAllowedTimeUntilMaintenanceHours = 6;
            DfInfoLifetimeMinutes = 5;
        }
        /// <summary>
        /// A fixed ceiling of 72 hours, returned regardless of state. The default of 6 lies within
        /// it, but the MaxAllowedTimeUntilMaintenanceHours setter does not apply it.
        /// </summary>
        public int HoursUntilMaintenanceUpperLimit
        {
            get { return 72; }
        }

    };
}
