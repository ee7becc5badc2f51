using System;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The workstation events the reports read, under the names of the workstation's power
    /// actions. The codes are those of EPowerSaveEvent that the workstation logs.
    /// </summary>
    public enum ReportEvent
    {
        power_save_display_off_ac = EPowerSaveEvent.MonitorOff,
        core_hibernate_suspending = EPowerSaveEvent.AboutToHibernate,
        core_system_suspending = EPowerSaveEvent.AboutToStandby,
        core_shutdown_service_received = EPowerSaveEvent.AboutToShutdown,
        core_power_key_button_pressed = EPowerSaveEvent.Shutdown,
        core_service_installed = EPowerSaveEvent.PowerSaveStarted,
        core_service_removed = EPowerSaveEvent.Uninstalled,
        power_save_display_off_ac_audit = EPowerSaveEvent.Audit_MonitorOff,
        power_save_display_off_dc_audit = EPowerSaveEvent.Audit_MonitorOff,
        core_agent_system_hibernate_audit = EPowerSaveEvent.Audit_Hibernate,
        core_agent_system_standby_sleep_audit = EPowerSaveEvent.Audit_Standby,
        core_agent_shutdown_audit = EPowerSaveEvent.Audit_Shutdown,
        native_power_save_monitor_power_off_idle = EPowerSaveEvent.Native_MonitorOff,
        native_suspend_hibernate = EPowerSaveEvent.Native_Hibernate,
        native_suspend_sleep = EPowerSaveEvent.Native_Standby,
        native_suspend_shutdown = EPowerSaveEvent.Native_Shutdown
    }

    /// <summary>
    /// The workstation events the savings calculation reads, by the power action each reports.
    /// </summary>
    public enum WorkstationPowerAction
    {
        WORKSTATION_TEMP_INSTANT_EVENT = EPowerSaveEvent.Unknown,
        WORKSTATION_FULL_POWER_ACTION_MONITOR_OFF = EPowerSaveEvent.MonitorOff,
        WORKSTATION_FULL_POWER_ACTION_HIBERNATE = EPowerSaveEvent.AboutToHibernate,
        WORKSTATION_FULL_POWER_ACTION_STANDBY = EPowerSaveEvent.AboutToStandby,
        WORKSTATION_FULL_POWER_ACTION_POWER_OFF = EPowerSaveEvent.AboutToShutdown,
        WORKSTATION_FULL_POWER_ACTION_POWER_OFF_WITHOUT_SHUTDOWN = EPowerSaveEvent.Shutdown,
        WORKSTATION_PESMANAGER_LOGOUT = EPowerSaveEvent.Logoff,
        WORKSTATION_STARTED = EPowerSaveEvent.Startup,
        WORKSTATION_USER_ACTIVITY_DETECTED = EPowerSaveEvent.ActivityAfterPsAction,
        WORKSTATION_PESMANAGER_LOGIN = EPowerSaveEvent.PowerSaveStarted,
        WORKSTATION_PES_SERVICE_STOPPED = EPowerSaveEvent.Uninstalled,
        WORKSTATION_FULL_POWER_ACTION_MONITOR_OFF_AUDIT = EPowerSaveEvent.Audit_MonitorOff,
        WORKSTATION_FULL_POWER_ACTION_HIBERNATE_AUDIT = EPowerSaveEvent.Audit_Hibernate,
        WORKSTATION_FULL_POWER_ACTION_STANDBY_AUDIT = EPowerSaveEvent.Audit_Standby,
        WORKSTATION_FULL_POWER_ACTION_POWER_OFF_AUDIT = EPowerSaveEvent.Audit_Shutdown,
        WORKSTATION_NATIVE_POWER_ACTION_MONITOR_OFF = EPowerSaveEvent.Native_MonitorOff,
        WORKSTATION_NATIVE_POWER_ACTION_HIBERNATE = EPowerSaveEvent.Native_Hibernate,
        WORKSTATION_NATIVE_POWER_ACTION_STAND_BY = EPowerSaveEvent.Native_Standby,
        WORKSTATION_NATIVE_POWER_ACTION_POWER_OFF = EPowerSaveEvent.Native_Shutdown,
        WORKSTATION_NATIVE_POWER_ACTION_POWER_OFF_WITHOUT_SHUTDOWN = EPowerSaveEvent.Native_Shutdown
    }

    /// <summary>
    /// Why the workstation logged its last event; 1022 says it waits for the system to restart.
    /// </summary>
    public enum EventReason
    {
        RestartingWinLogon = 1022
    }

    /// <summary>
    /// The log ids of the user's requests to adjust or revert the policy's sensitivity.
    /// </summary>
    public enum PowerSaveLogIds
    {
        ILID_LOG_REASONS_CPA_TYPE_I_POLICY_USER_ADJUST_POLICIES = EPowerSaveEvent.IncreasePolicySensitivityRequest,
        ILID_LOG_REASONS_CPA_TYPE_I_POLICY_USER_REVERT_ADJUSTMENT = EPowerSaveEvent.DecreasePolicySensitivityRequest
    }

    public static class Constant
    {
        /// <summary>
        /// The last event a workstation logs once its loadin runs.
        /// </summary>
        public enum LoadinTypeEvent
        {
            ProductConsoleLoadin = 1022
        }
    }

    /// <summary>
    /// The result codes of the workstation's SetConfig method; 0 is success.
    /// </summary>
    public enum wksSetPowerSaveConfigSettingsResult
    {
        wksSuccess = 0,
        wksFailed = 1,
        wksTrialExpired = 2
    }

    /// <summary>
    /// The Power Save alert models; the numbers are the product alert ids stored with alerts.
    /// </summary>
    public enum PowerSaveAlertModelType
    {
        LicenseExpired = Alerts.PowerSaveAlertModel.ProductLicenseExpired,
        WorkstationRunningOlderProductVersion = Alerts.PowerSaveAlertModel.WksRunningOlderProductVersion,
        PolicyAdjustmentRequest = Alerts.PowerSaveAlertModel.PolicyAdjustmentRequest
    }

    /// <summary>
    /// The values of LicenseInfo.Type.
    /// </summary>
    public static class LicenseType
    {
        public const int ProductEvaluation = 0;
        public const int Purchased = 1;
        public const int Expired = 2;
        public const int Rental = 3;
    }

    /// <summary>
    /// Names of the Power Save status columns, as PowerSaveLoadin declares them.
    /// </summary>
    public static class PowerSaveStatusItemIds
    {
        public const string LicName = "License";
        public const string VersionName = "Version";
        public const string LastEvents = "LastEvent";
    }

    /// <summary>
    /// The weekday bits of a schedule, Sunday first.
    /// </summary>
    [Flags]
    public enum PSScheduleWeekday
    {
        sunday = 0x01,
        monday = 0x02,
        tuesday = 0x04,
        wednesday = 0x08,
        thursday = 0x10,
        friday = 0x20,
        saturday = 0x40
    }

    /// <summary>
    /// The values of the WindowsPowerOptions status column.
    /// </summary>
    public enum EWindowsPowerOptions
    {
        Allow = 0,
        Override = 1
    }

    public enum EProviderIds
    {
        IdForDefaultProvider = 0
    }

    public enum EPowerCostIds
    {
        IdForDefaultPowerCosts = 0
    }
}
