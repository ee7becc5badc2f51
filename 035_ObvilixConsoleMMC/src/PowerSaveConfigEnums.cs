/*
 * Declares the event codes reported by the core console and by the power-save agent, an internal
 * contract for configuration pages, and the internal monitor power modes. Each event enum brackets
 * its codes between a LowerBound and an UpperBound member, so a code can be checked by range, and
 * every code between them carries a tag_ Description.
 */
using System;
using System.ComponentModel;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Codes come in two blocks: Unknown is 1201 and the members after it count up to
    /// SystemShutdown at 1212, then ServiceStarted restarts at 1300 and the service members
    /// continue to UpgradeFailed at 1305.
    /// </summary>
    public enum ECoreConsoleEvent
    {
        LowerBound = 1200,

        [System.ComponentModel.Description("tag_sar_Unknown")]
        Unknown = ECoreConsoleEvent.LowerBound+1,

        [Description("tag_sar_AboutToStandby")]
        Standby,

        [Description("tag_sar_StandbyFailed")]
        StandbyFailed,

        [Description("tag_sar_Hibernate")]
        Hibernate,

        [Description("tag_sar_HibernateFailed")]
        HibernateFailed,		

        [Description("tag_sar_AboutToShutdown")]
        Shutdown,

        /// <summary>
        /// Tags do not follow member names: Shutdown carries tag_sar_AboutToShutdown and
        /// ShutdownFailed carries tag_sar_Shutdown.
        /// </summary>
        [Description("tag_sar_Shutdown")]
        ShutdownFailed,

        [Description("tag_sar_LogoffUser")]
        LogoffUser,

        [Description("tag_sar_ResumeFromStandby")]
        ResumeFromStandby,

        [Description("tag_sar_ResumeFromHibernate")]
        ResumeFromHibernate,

        [Description("tag_sar_ResumeFromStandbyOrHibernate")]
        ResumeFromStandbyOrHibernate,

        [Description("tag_sar_SystemShutdown")]
        SystemShutdown,

        /// <summary>
        /// Pinning this to 1300 leaves 1213 to 1299 unused, and adding a member to the first block
        /// does not shift any service code.
        /// </summary>
        [Description("tag_sar_ServiceStarted")]
        ServiceStarted = ECoreConsoleEvent.LowerBound+100,

        [Description("tag_sar_ServiceStopped")]
        ServiceStopped,		

        [Description("tag_sar_AboutToUninstall")]
        Uninstall,		

        [Description("tag_sar_UninstallFailed")]
        UninstallFailed,		

        [Description("tag_sar_AboutToUpgrade")] 
        Upgrade,		

        [Description("tag_sar_UpgradeFailed")]
        UpgradeFailed,

        /// <summary>
        /// Follows UpgradeFailed, so it is 1306, one past the last real code.
        /// </summary>
        UpperBound
    };

    /// <summary>
    /// Only Unknown (1001) is explicit, so every other code depends on declaration order: the nine
    /// APM events run 1002 to 1010 and MonitorOff is 1011.
    /// </summary>
    public enum EPowerSaveEvent
    {
        LowerBound = 1000,

        [Description("tag_ahi_Unknown")]
        Unknown = EPowerSaveEvent.LowerBound + 1,

        [Description("tag_ahi_EPowerSaveEvent_APMPOWERSTATUSCHANGE")]
        EPowerSaveEvent_APMPOWERSTATUSCHANGE,

        [Description("tag_ahi_EPowerSaveEvent_APMBATTERYLOW")]
        EPowerSaveEvent_APMBATTERYLOW,

        [Description("tag_ahi_EPowerSaveEvent_APMOEMEVENT")]
        EPowerSaveEvent_APMOEMEVENT,

        [Description("tag_ahi_EPowerSaveEvent_APMQUERYSUSPEND")]
        EPowerSaveEvent_APMQUERYSUSPEND,

        [Description("tag_ahi_EPowerSaveEvent_APMQUERYSUSPENDFAILED")]
        EPowerSaveEvent_APMQUERYSUSPENDFAILED,

        [Description("tag_ahi_EPowerSaveEvent_APMRESUMEAUTOMATIC")]
        EPowerSaveEvent_APMRESUMEAUTOMATIC,

        [Description("tag_ahi_EPowerSaveEvent_APMRESUMECRITICAL")]
        EPowerSaveEvent_APMRESUMECRITICAL,

        [Description("tag_ahi_EPowerSaveEvent_APMRESUMESUSPEND")]
        EPowerSaveEvent_APMRESUMESUSPEND,

        [Description("tag_ahi_EPowerSaveEvent_APMSUSPEND")]
        EPowerSaveEvent_APMSUSPEND,

        [Description("tag_ahi_MonitorOff")]
        MonitorOff,

        [Description("tag_ahi_AboutToHibernate")]
        AboutToHibernate,

        [Description("tag_ahi_HibernateFailed")]
        HibernateFailed,

        [Description("tag_ahi_AboutToStandby")]
        AboutToStandby,

        [Description("tag_ahi_StandbyFailed")]
        StandbyFailed,

        [Description("tag_ahi_AboutToShutdown")]
        AboutToShutdown,

        [Description("tag_ahi_ShutdownFailed")]
        ShutdownFailed,

        [Description("tag_ahi_Logoff")]
        Logoff,

        [Description("tag_ahi_Startup")]
        Startup,

        [Description("tag_ahi_ActivityAfterPsAction")]
        ActivityAfterPsAction,

        [Description("tag_ahi_PowerSaveStarted")]
        PowerSaveStarted,

        [Description("tag_ahi_Uninstalled")]
        Uninstalled,

        [Description("tag_ahi_ConsoleShutdownWks")]	
        ConsoleShutdownWks,	

        [Description("tag_ahi_Shutdown")]	
        Shutdown,

        [Description("tag_ahi_TrialExpired")]	
        TrialExpired,

        [Description("tag_ahi_BetaExpired")]	
        BetaExpired,

        [Description("tag_ahi_WorkstationJoinFromOtherConsoleAbort")]	
        WorkstationJoinFromOtherConsoleAborted,

        /// <summary>
        /// Audit_ members (1028 to 1031) and Native_ members (1032 to 1035) follow the same
        /// MonitorOff, Hibernate, Standby, Shutdown order.
        /// </summary>
        [Description("tag_ahi_Audit_MonitorOff")]	
        Audit_MonitorOff,

        [Description("tag_ahi_Audit_Hibernate")]
        Audit_Hibernate,

        [Description("tag_ahi_Audit_Standby")]
        Audit_Standby,

        [Description("tag_ahi_Audit_Shutdown")]
        Audit_Shutdown,

        [Description("tag_ahi_Native_MonitorOff")]	
        Native_MonitorOff,

        [Description("tag_ahi_Native_Hibernate")]
        Native_Hibernate,

        [Description("tag_ahi_Native_Standby")]
        Native_Standby,

        [Description("tag_ahi_Native_Shutdown")]
        Native_Shutdown,

        [Description("tag_ahi_RequestingHDPowerDown")]
        RequestingHDPowerDown,

        [Description("tag_ahi_IncreasePolicySensitivityRequest")]
        IncreasePolicySensitivityRequest,

        [Description("tag_ahi_DecreasePolicySensitivityRequest")]
        DecreasePolicySensitivityRequest,

        /// <summary>
        /// Equals 1039 here; inserting a member anywhere above shifts every later code, including
        /// this bound.
        /// </summary>
        UpperBound
    };

    /// <summary>
    /// Load, save and validate calls each return bool, and IsPageDirty has both getter and setter,
    /// so the implementer and its callers can each change the dirty flag.
    /// </summary>
    internal interface IPowerSaveConfigHelper
    {
        bool SaveConfigSettings();
        bool LoadConfigSettings();
        bool ValidatePage(bool i_bIsCancel);
        bool IsPageDirty
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Implicit values run from 0 to 4; notPowerSaving is 4 here but 12 in PowerAction, and there
    /// is no unknown member, so the two enums cannot be cast to each other.
    /// </summary>
    internal enum MonitorPowerMode
    {
        standbyAndOff,				// Monitor off occurs at the sam etime as Full/Audit/Native PcStandby, PcHibernate, PcOff
        full_standbyAndOff,			// Monitor off occurs at the sam etime as Full PcStandby, PcHibernate, PcOff
        audit_standbyAndOff,		// Monitor off occurs at the sam etime as Audit PcStandby, PcHibernate, PcOff
        native_standbyAndOff,		// Monitor off occurs at the sam etime as Native PcStandby, PcHibernate, PcOff
        notPowerSaving,
    };
}
