/*
 * Holds one power-save configuration in memory and moves it between the console's property
 * bindings, XML text and XML files. The state sits in several definition objects plus the active
 * power plan id and name, and the public properties read and write those objects directly. ToXml
 * writes only the sections whose template flags are selected. FromXml walks the XML node by node,
 * fills the same objects and returns the flags of the sections it met. FromOldXml turns a pre-4
 * file into a power plan and policy; IsOlderVersionXML decides which reader applies, and
 * CheckParameters validates against the limit constants.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text;
using System.Threading;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.DomainClient;
using Obvilix.Console.Protocol;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The definition objects are created once with the instance; the XML readers overwrite their
    /// fields in place, while the DeepFreezeException and program-group setters swap the referenced
    /// object.
    /// </summary>
    public class PowerSaveConfiguration
    {
        private Obvilix.Console.Common.Tracing m_tracer = new Tracing("PowerSave", "console");
        /// <summary>
        /// Action settings (monitor-off and power-off) reached only through the properties and
        /// CheckParameters; neither XML reader nor ToXml touches this object, since FromOldXml
        /// fills the ConfigAction of a new policy instead.
        /// </summary>
        private ConfigAction m_ConfigAction = new ConfigAction();
        /// <summary>
        /// Inactivity thresholds behind the CPU, disk and program properties and
        /// CheckInactivityDefParameters; FromOldXml writes to the policy's own
        /// InactivityDefinition, not to this one.
        /// </summary>
        private InactivityDefinition m_InactivityDef = new InactivityDefinition();
        /// <summary>
        /// Holds most administrator-level options: mode, password, license, Windows and workstation
        /// options, the consumption profile and save-documents settings.
        /// </summary>
        private AdministratorDefinition m_AdministratorDef = new AdministratorDefinition();
        /// <summary>
        /// Its defaults are set in the constructor, so it holds values even when no exceptions
        /// section is ever read.
        /// </summary>
        private SDeepFreezeException m_DFException = new SDeepFreezeException();
        /// <summary>
        /// Keeps the critical and non-critical program group sets, which FromXml refills and ToXml
        /// writes under application_monitoring.
        /// </summary>
        private CApplicationMonitoring m_ApplicationMonitoring = new CApplicationMonitoring();
        /// <summary>
        /// User notification settings, read and written through the user_notification element.
        /// </summary>
        private UserNotificationSettings m_UserNotifSettings = new UserNotificationSettings();
        /// <summary>
        /// Active power plan id kept outside AdministratorDef; -2 marks a plan carried inside the
        /// XML itself, such as the one built by FromOldXml, and 0 is the fallback when a name
        /// lookup fails.
        /// </summary>
        private int m_iActivePowerPlan;
        /// <summary>
        /// Name used by ToXml to choose which plan the server settings write, and updated from the
        /// plan body when FromXml loads one.
        /// </summary>
        private string m_sActivePowerPlanName;  
        /// <summary>
        /// Server-side settings that read and write power plan sections and look up consumption
        /// profile data; FromXml and ToXml call it without a null check.
        /// </summary>
        private PowerSaveServerConfiguration m_PowerSaveSettings;

        #region Configuration XML tags and values
        // xml tags for power save configuration
        private const string m_csPSConfig = "powersave_configuration";
        // xml attributes
        private const string m_csCurrDocVersion = "1.0";
        /// <summary>
        /// Attribute read by IsOlderVersionXML on the productinfo element; ToXml writes the same
        /// literal text there.
        /// </summary>
        private const string m_csVersion = "version";
        /// <summary>
        /// Written on the root element with the value 1.0; no reader in this class looks at it.
        /// </summary>
        private const string m_csDocVersion = "docVersion";
        // xml tag names
        private const string m_csActions = "actions";
        /// <summary>
        /// Element and attribute names shared by ToXml, FromXml, FromOldXml and ReadProgramGroup;
        /// the switch statements match them exactly, so changing one changes the file format and
        /// earlier files stop matching their cases.
        /// </summary>
        private const string m_csPSEnabled = "powersave_enabled";
        private const string m_csPSMode = "powersave_mode";
        private const string m_csMonitorAfter = "monitor_afterkbormouse";
        private const string m_csOverrideWindowsPowerOptions = "override_windows_poweroptions";
        private const string m_csResumePasswordChallenge = "resume_password_challenge";
        private const string m_csLogoffBeforePoweroff = "logoff_before_poweroff";
        private const string m_csInactivity = "timeout_actions";
        private const string m_csName = "name";
        private const string m_csValue = "value";
        private const string m_csTimeout = "timeout";
        private const string m_csTimespan = "timespan";
        private const string m_csEnabled = "enabled";
        private const string m_csUserNotif = "user_notification";
        private const string m_csUserNotifImageFileName = "image_filename";
        private const string m_csUNCancelEnabled = "cancel_enabled";
        private const string m_csMessage = "message";
        private const string m_csLogoff = "logoff_setting";
        private const string m_csMonitoroff = "monitoroff_setting";
        private const string m_csPoweroff = "poweroff_setting";
        private const string m_csDefaultEnabled = "default_enabled";
        /// <summary>
        /// Values of the old poweroff_setting value attribute, compared by FromOldXml after
        /// lowercasing; any other text falls to standby.
        /// </summary>
        private const string m_csStandby = "standby";
        private const string m_csHibernate = "hibernate";
        private const string m_csShutdown = "shutdown";
        private const string m_csDefinitions = "definitions";
        private const string m_csInactivityDefs = "inactivity_definitions";
        private const string m_csDiskUsage = "diskusage_setting";
        private const string m_csCpuUsage = "cpuusage_setting";
        private const string m_csPercentage = "percentage";
        private const string m_csInterval = "interval";
        private const string m_csProgramsSetting = "programs_setting";
        private const string m_csGroups = "groups";
        private const string m_csProgramsGroup = "programs_group";
        private const string m_csProgram = "program";
        private const string m_csExceptions = "exceptions";
        /// <summary>
        /// Mixed-case element name; C# string comparison is case-sensitive, so the reader only
        /// recognises this exact spelling.
        /// </summary>
        private const string m_csDeepFreeze = "DeepFreeze";
        private const string m_csExceptionEnabled = "exception_enabled";
        private const string m_csNoShutdownInMaintenance = "no_shutdown_in_maintenance";
        private const string m_csNoShutdownIfMaintenanceScheduled = "no_shutdown_if_maintenance_scheduled";
        private const string m_csHourInAdvance = "hours_in_advance";
        private const string m_csDfInfoLifetimeMinutes = "df_info_lifetime_minutes";
        private const string m_csProductInfo = "productinfo";
        private const string m_csProductVersion = "version";
        private const string m_csAdministrators = "administrator";
        private const string m_csPasswordProtection = "password_protection";
        private const string m_csEnergyConsumptionProfiles = "energy_consumption_profiles";
        private const string m_csEnergyConsumptionProfile = "energy_consumption_profile";
        private const string m_csDiscoveredMonitor = "discovered_monitor";
        private const string m_csDiscoveredComputer = "discovered_computer";
        private const string m_csMonitorOnPower = "monitor_on_power";
        private const string m_csEnergyCost = "energycost";
        private const string m_csMonitorStandbyPower = "monitor_standby_power";
        private const string m_csComputerOnPower = "computer_on_power";
        private const string m_csComputerStandbyPower = "computer_standby_power";
        private const string m_csStealthMode = "stealth_mode";
        private const string m_csHideSystemTrayIcon = "hide_system_tray_icon";
        private const string m_csHideStartMenuIcon = "hide_start_menu_icon";
        private const string m_csHideEcoFactsMessage = "hide_eco_facts_message";
        private const string m_csWorkstationOption = "workstation_option";
        private const string m_csStayAwake = "stay_awake";
        private const string m_csStayAwakeHours = "awake_hours";
        /// <summary>
        /// Attributes of the licensekey element: value holds the key, type an integer license type
        /// and expirydate a Windows file time as a 64-bit integer.
        /// </summary>
        private const string m_csLicensekey = "licensekey";
        private const string m_csLicenseType = "type";
        private const string m_csExpiryDate = "expirydate";
        /// <summary>
        /// Shared id attribute for power_plan and energy_consumption_profile; both readers parse it
        /// with Int32.Parse, so non-numeric text throws.
        /// </summary>
        private const string m_csId = "id";
        private const string m_csActiveConsumptionProfileId = "active_consumptionprofile_id";
        //Version 4.0
        private const string m_csPowerPlan = "power_plan";
        /// <summary>
        /// Container elements in the new format; FromXml ignores the containers themselves and
        /// matches their children by name.
        /// </summary>
        private const string m_csApplicationMonitoring = "application_monitoring";
        private const string m_csManageMonitorPower = "manage_monitor_power";
        private const string m_csCriticalApplications = "critical_applications";
        private const string m_csNonCriticalApplications = "noncritical_applications";
        private const string m_csWindowsOption = "windows_option";
        private const string m_csKeyboardEnabled = "keyboard_enabled";
        private const string m_csMouseEnabled = "mouse_enabled";
        private const string m_csNetworkcardEnabled = "networkcard_enabled";
        private const string m_csSaveOpenDocuments = "save_open_documents";
        private const string m_csLocation = "location";
        private const string m_csNotifyOnceCopySaved = "notify_once_copy_saved";
        /// <summary>
        /// Carries three separate attributes for keyboard, mouse and network card wake-up rather
        /// than one enabled flag.
        /// </summary>
        private const string m_csWakeByDevice = "wakebydevice";
        private const string m_csLocalWakeup = "local_wakeup";
        /// <summary>
        /// Hour count stored with local_wakeup; a missing attribute reads back as 1.
        /// </summary>
        private const string m_csDeferPowerMgmtHours = "defer_powermgmt_hours";
      
        // xml tag values
        private const string m_csTRUE = "true";
        private const string m_csFALSE = "false";
        #endregion

        #region Defaults
        // Power Save settings
        private const bool m_bManagePower = true;
        /// <summary>
        /// Default returned by GetManagePowerDefaults together with m_bManagePower.
        /// </summary>
        private const bool m_bWaitForFirstActivity = false;

        // Power Off settings
        private const bool m_bManageMonitor = true;
        /// <summary>
        /// Monitor-off limits in minutes, 1 to 1440; the minimum of 1 also serves as the one-minute
        /// gap CheckConfigActionsParameters keeps between monitor-off and power-off.
        /// </summary>
        private const uint m_MonitorOffTimeoutMinM = 1;      // time in min
        private const uint m_MonitorOffTimeoutMaxM = 1440;    //24 hours in min
        /// <summary>
        /// Also reused by FromOldXml as the battery hard-disk timeout of the converted policy.
        /// </summary>
        private const uint m_MonitorOffTimeoutDefaultM = 10; //10 min

        /// <summary>
        /// Power-off limits in minutes, 1 to 1440, used by CheckConfigActionsParameters and
        /// GetReducePwrTimeoutLimits.
        /// </summary>
        private const bool m_bReducePower = true;
        private const uint m_ReducePwrTimeoutMinM = 1;
        private const uint m_ReducePwrTimeoutMaxM = 1440;
        /// <summary>
        /// Default for the old poweroff timeout and, halved by integer division, the battery
        /// timeout: 30 gives 15.
        /// </summary>
        private const uint m_ReducePwrTimeoutDefaultM = 30;

        private const EPoweroffState m_eInitialState = EPoweroffState.EPoweroffState_Shutdown;
        private const Boolean m_bShutdownIfNotSupported = true;

        // User notificaiton settings
        private const string m_sDefaultMessage = "";
        private const bool m_bNotifyUser = true;
        /// <summary>
        /// Notification lead time in seconds: GetNotifyUserAdvanceLimits reports 1 to the 3600 in
        /// m_ReducePwrTimeoutMaxS.
        /// </summary>
        private const uint m_NotifyUserAdvanceMinS = 1;
        private const uint m_ReducePwrTimeoutMaxS = 3600; //60 min
        private const uint m_ReducePwrTimeoutDefaultS = 20;

        //Disk Inactivity settings
        private const bool m_bUseDiskUtil = false;
        /// <summary>
        /// Disk usage threshold 5 to 100 percent and sampling interval 1 to 1440, checked in
        /// CheckInactivityDefParameters.
        /// </summary>
        private const uint m_DiskUtilMinPct = 5;
        private const uint m_DiskUtilMaxPct = 100;
        /// <summary>
        /// Default disk percentage used by FromOldXml when the old disk element has no percentage
        /// attribute.
        /// </summary>
        private const uint m_DiskUtilDefaultPct = 25;
        private const uint m_DiskUtilSamplingMinS = 1;
        private const uint m_DiskUtilSamplingMaxS = 1440;
        private const uint m_DiskUtilSamplingDefaultS = 20;
        //Cpu inactivity settings
        private const bool m_bUseCpuUtil = false;
        /// <summary>
        /// CPU usage threshold 1 to 100 percent; the sampling interval minimum is 2, not 1 as for
        /// disk.
        /// </summary>
        private const uint m_CpuUtilMinPct = 1;
        private const uint m_CpuUtilMaxPct = 100;
        private const uint m_CpuUtilDefaultPct = 25;
        private const uint m_CpuUtilSamplingMinS = 2;
        private const uint m_CpuUtilSamplingMaxS = 1440;
        private const uint m_CpuUtilSamplingDefaultS = 20;

        // Exceptions settings
        private const uint m_DFTimeUntilMaintenanceMinH = 1;
        private const uint m_DFTimeUntilMaintenanceMaxH = 24;
        private const uint m_DFTimeUntilMaintenanceDefaultH = 6;

        // Running Programs settings
        private const bool m_bUseRunningPrograms = false;

        #endregion

        /// <summary>
        /// The settings object is needed only by the power plan and consumption profile paths, but
        /// those call it directly, so it has to be set before they run.
        /// </summary>
        public PowerSaveConfiguration(PowerSaveServerConfiguration powerSaveSettings)
        {
            // Gives the exception object its starting values so CheckInactivityDefParameters has
            // hours to check even before any XML is read.
            m_DFException.SetDefaults();
            this.m_PowerSaveSettings = powerSaveSettings;
        }
        #region get defaults and limits

        /// <summary>
        /// Returns the compile-time defaults, not the current state; callers use them to reset
        /// controls.
        /// </summary>
        public void GetManagePowerDefaults(out bool bManagePower, out bool bWaitForFirstActivity)
        {
            bManagePower = m_bManagePower;
            bWaitForFirstActivity = m_bWaitForFirstActivity;
        }

        /// <summary>
        /// Range getters such as this one feed the editing controls with the same constants the
        /// Check methods enforce, so a value accepted by a control passes the range test.
        /// </summary>
        public void GetMonitorOffTimeoutLimits(out uint minVal, out uint maxVal)
        {
            minVal = m_MonitorOffTimeoutMinM;
            maxVal = m_MonitorOffTimeoutMaxM;
        }

        public void GetReducePwrTimeoutLimits(out uint minVal, out uint maxVal)
        {
            minVal = m_ReducePwrTimeoutMinM;
            maxVal = m_ReducePwrTimeoutMaxM;
        }

        /// <summary>
        /// The maximum comes from m_ReducePwrTimeoutMaxS, giving 1 to 3600 seconds.
        /// </summary>
        public void GetNotifyUserAdvanceLimits(out uint minVal, out uint maxVal)
        {
            minVal = m_NotifyUserAdvanceMinS;
            maxVal = m_ReducePwrTimeoutMaxS;
        }

        /// <summary>
        /// Disk usage percentage range, 5 to 100.
        /// </summary>
        public void GetDiskUtiLimits(out uint minVal, out uint maxVal)
        {
            minVal = m_DiskUtilMinPct;
            maxVal = m_DiskUtilMaxPct;
        }

        /// <summary>
        /// Disk sampling interval range, 1 to 1440.
        /// </summary>
        public void GetDiskUtilSamplingLimits(out uint minVal, out uint maxVal)
        {
            minVal = m_DiskUtilSamplingMinS;
            maxVal = m_DiskUtilSamplingMaxS;
        }

        /// <summary>
        /// CPU usage percentage range, 1 to 100.
        /// </summary>
        public void GetCpuUtilLimits(out uint minVal, out uint maxVal)
        {
            minVal = m_CpuUtilMinPct;
            maxVal = m_CpuUtilMaxPct;
        }

        /// <summary>
        /// CPU sampling interval range, 2 to 1440.
        /// </summary>
        public void GetCpuUtilSamplingLimits(out uint minVal, out uint maxVal)
        {
            minVal = m_CpuUtilSamplingMinS;
            maxVal = m_CpuUtilSamplingMaxS;
        }

        /// <summary>
        /// Maintenance lead time range in hours, 1 to 24.
        /// </summary>
        public void GetDFTimeUntilMaintenanceLimits(out uint minVal, out uint maxVal)
        {
            minVal = m_DFTimeUntilMaintenanceMinH;
            maxVal = m_DFTimeUntilMaintenanceMaxH;
        }
      
        /// <summary>
        /// Default for program monitoring, false.
        /// </summary>
        public void GetRunningProgramsDefaults(out bool bUseRunningPrograms)
        {
            bUseRunningPrograms = m_bUseRunningPrograms;
        }

        #endregion

        #region Refelection to Controls
        //--------------------------------------------------------
        // access objects for later changes
        //--------------------------------------------------------
       

        // Power Save Mode
        public EPowerSaveMode CurrPowerSaveMode
        {
            // ToXml writes this enum with ToString, and FromXml maps the attribute back to 1 only
            // when it lowercases to "full", otherwise to 0.
            get { return m_AdministratorDef.CurrPowerSaveMode; }
            set { m_AdministratorDef.CurrPowerSaveMode = value; }
        }

        //Windows Power Options
        public Boolean OverrideWindowsPowerOptions
        {
            // Written under windows_option together with ResumePasswordChallenge and
            // LogoffBeforePoweroff, all three sharing the WindowsPowerOptions template flag.
            get { return m_AdministratorDef.OverrideWindowsPowerOptions; }
            set { m_AdministratorDef.OverrideWindowsPowerOptions = value; }
        }

        public Boolean ResumePasswordChallenge
        {
            get { return m_AdministratorDef.ResumePasswordChallenge; }
            set { m_AdministratorDef.ResumePasswordChallenge= value; }
        }

        public Boolean LogoffBeforePoweroff
        {
            get { return m_AdministratorDef.LogoffBeforePoweroff; }
            set { m_AdministratorDef.LogoffBeforePoweroff= value; }
        }

        //WakeByDevice
        public Boolean AllowKeyboardToWakup
        {
            // The three wake-up flags are written as attributes of one wakebydevice element;
            // FromOldXml sets all three to true.
            get { return m_AdministratorDef.AllowKeyboardToWakup; }
            set { m_AdministratorDef.AllowKeyboardToWakup = value; }
        }

        public Boolean AllowMouseToWakup
        {
            get { return m_AdministratorDef.AllowMouseToWakeup; }
            set { m_AdministratorDef.AllowMouseToWakeup = value; }
        }

        public Boolean AllowNICToWakup
        {
            get { return m_AdministratorDef.AllowNICToWakeup; }
            set { m_AdministratorDef.AllowNICToWakeup = value; }
        }

        public bool ManageOnFirstActivity
        {
            // Maps to the action object's MonitorAfterKBorMouse flag.
            get { return m_ConfigAction.MonitorAfterKBorMouse; }
            set { m_ConfigAction.MonitorAfterKBorMouse = value; }
        }

        public bool MonitorOff
        {
            get { return m_ConfigAction.MonitoroffEnabled; }
            set { m_ConfigAction.MonitoroffEnabled = value; }
        }

        public uint MonitorOffTimeout
        {
            // Minutes, 1 to 1440; validation can raise PoweroffTimeout relative to this value.
            get { return m_ConfigAction.uiMonitoroffTimeout; }
            set { m_ConfigAction.uiMonitoroffTimeout = value; }
        }

        public bool Poweroff
        {
            get { return m_ConfigAction.PoweroffEnabled; }
            set { m_ConfigAction.PoweroffEnabled = value; }
        }

        public uint PoweroffTimeout
        {
            // Minutes, 1 to 1440; CheckConfigActionsParameters may overwrite it when both actions
            // are enabled, so the value read after validation can differ from the one set.
            get { return m_ConfigAction.uiPoweroffTimeout; }
            set { m_ConfigAction.uiPoweroffTimeout = value; }
        }

        public Boolean ShutdownDefaultEnabled
        {
            get { return m_ConfigAction.ShutdownDefaultEnabled; }
            set { m_ConfigAction.ShutdownDefaultEnabled = value;}
        }

        public EPoweroffState PoweroffState
        {
            // Power-off target state; FromOldXml chooses it from the old value attribute,
            // defaulting to standby.
            get { return m_ConfigAction.PoweroffState; }
            set { m_ConfigAction.PoweroffState = value; }
        }

        public bool UserNotifEnabled
        {
            get { return m_UserNotifSettings.UserNotificationEnabled; }
            set { m_UserNotifSettings.UserNotificationEnabled = value; }
        }

        public bool UserNotifCancelEnabled
        {
            get { return m_UserNotifSettings.CancelEnabled; }
            set { m_UserNotifSettings.CancelEnabled = value; }
        }

        public uint UserNotifTimespan
        {
            // Seconds; FromXml parses the attribute as a 16-bit unsigned integer and uses 30 when
            // it is missing.
            get { return m_UserNotifSettings.UserNotificationTimespanS; }
            set { m_UserNotifSettings.UserNotificationTimespanS = value; }
        }

        public String UserNotifMessage
        {
            // Written as the text content of user_notification and read back as the node after the
            // element.
            get { return m_UserNotifSettings.UserNotificationMessage; }
            set { m_UserNotifSettings.UserNotificationMessage = value; }
        }

        public String UserNotifImageFileName
        {
            // FromXml uses "Default" when the image attribute is absent.
            get { return m_UserNotifSettings.UserNotificationImageName; }
            set { m_UserNotifSettings.UserNotificationImageName = value; }
        }

        public bool MonitorMouseKeyboard
        {
            get { return GetMonitorMouseKeyboard(); }
            set { SetMonitorMouseKeyboard(value); }
        }

        public bool MonitorCpu
        {
            // CPU monitoring flags and thresholds live in the inactivity definition, not in the
            // action object.
            get { return m_InactivityDef.MonitorCPU; }
            set { m_InactivityDef.MonitorCPU = value; }
        }

        public uint CpuInterval
        {
            // Seconds, 2 to 1440 according to the CPU sampling limits.
            get { return m_InactivityDef.CpuUsageInterval; }
            set { m_InactivityDef.CpuUsageInterval = value; }
        }

        public uint CpuPercent
        {
            get { return m_InactivityDef.CpuUsagePercentage; }
            set { m_InactivityDef.CpuUsagePercentage = value; }
        }

        public bool MonitorDisk
        {
            // Disk monitoring flag; its percentage and interval are checked in
            // CheckInactivityDefParameters.
            get { return m_InactivityDef.MonitorDisk; }
            set { m_InactivityDef.MonitorDisk = value; }
        }

        public uint DiskUsagePercentage
        {
            get { return m_InactivityDef.DiskUsagePercentage; }
            set { m_InactivityDef.DiskUsagePercentage = value; }
        }

        public uint DiskUsageInterval
        {
            get { return m_InactivityDef.DiskUsageInterval; }
            set { m_InactivityDef.DiskUsageInterval = value; }
        }

        public bool MonitorPrograms
        {
            // Routed through private helpers that read and write the inactivity definition's
            // MonitorPrograms flag.
            get { return GetMonitorPrograms(); }
            set { SetMonitorPrograms(value); }
        }

        public bool MonitorCriticalPrograms
        {
            // Whether critical applications are monitored; written as the enabled attribute of
            // critical_applications.
            get { return m_ApplicationMonitoring.MonitorCriticalApps;}
            set { m_ApplicationMonitoring.MonitorCriticalApps = value; }
        }

        public bool ManageMonotorPower
        {
            get { return m_ApplicationMonitoring.ManageMonitorPower; }
            set { m_ApplicationMonitoring.ManageMonitorPower = value; }
        }

        public bool IgnoreNonCriticalPrograms
        {
            get { return m_ApplicationMonitoring.IgnoreNonCriticalApps; }
            set { m_ApplicationMonitoring.IgnoreNonCriticalApps = value; }
        }

        public ProgramGroupsDef ProgramGroups
        {
            // These are the inactivity definition's groups, separate from the critical and
            // non-critical sets held by application monitoring.
            get { return GetProgramGroupsDef(); }
            set { SetProgramGroupsDef(value); }
        }

        public ProgramGroupsDef CriticalProgramGroups
        {
            // FromXml clears this set before adding the group it reads; FromOldXml adds a default
            // group without clearing.
            get { return m_ApplicationMonitoring.CriticalProgramGroupsDef; }
            set { m_ApplicationMonitoring.CriticalProgramGroupsDef = value; }
        }

        public ProgramGroupsDef NonCriticalProgramGroups
        {
            get { return m_ApplicationMonitoring.NonCriticalProgramGroupsDef; }
            set { m_ApplicationMonitoring.NonCriticalProgramGroupsDef = value; }
        }

        public SDeepFreezeException DeepFreezeException
        {
            // The setter swaps the whole object, so later validation and XML writes use whichever
            // instance was assigned last.
            get { return m_DFException;}
            set { m_DFException = value; }
        }

        public Boolean PasswordProtection
        {
            // Turns on the password checks in CheckAdministratorDefParameters.
            get { return m_AdministratorDef.EnablePasswordProtection; }
            set { m_AdministratorDef.EnablePasswordProtection= value; }
        }

        public String Password
        {
            // Kept in readable form in memory; ToXml writes the EncryptString result when
            // encryption succeeds.
            get { return m_AdministratorDef.Password; }
            set { m_AdministratorDef.Password= value; }
        }

        public String ConfirmPassword
        {
            // Compared with Password during validation; both XML readers set it to the same value
            // as Password.
            get { return m_AdministratorDef.ConfirmPassword; }
            set { m_AdministratorDef.ConfirmPassword = value; }
        }

        public int ActiveECPId
        {
            // Consumption profile id written to XML; FromXml uses 0 when the attribute is missing.
            get { return m_AdministratorDef.ActiveECPId;}
            set {m_AdministratorDef.ActiveECPId = value; }
        }

        public String ActiveECPName
        {
            // ToXml looks up the power figures by this name and falls back to "Default Consumption
            // Profile" when the lookup fails.
            get { return m_AdministratorDef.ActiveECPName; }
            set {m_AdministratorDef.ActiveECPName = value; }
        }

        public String DiscoveredMonitor
        {
            // Read-only here; only the XML readers set it, and ToXml always writes an empty
            // attribute for it.
            get { return m_AdministratorDef.DiscoveredMonitor; }                        
        }

        public String DiscoveredComputer
        {
            get { return m_AdministratorDef.DiscoveredComputer; }            
        }

        public bool HideSystemTrayIcon
        {
            get { return m_AdministratorDef.HideSystemTrayIcon; }
            set { m_AdministratorDef.HideSystemTrayIcon = value; }
        }

        public bool HideEcoFactsMessage
        {
            get { return m_AdministratorDef.HideEcoFactsMessage; }
            set { m_AdministratorDef.HideEcoFactsMessage = value; }
        }

        public bool StayAwakeMode
        {
            // Written under stay_awake; FromXml defaults the flag to false and the hours to 1.
            get { return m_AdministratorDef.StayAwakeMode; }
            set { m_AdministratorDef.StayAwakeMode = value; }
        }

        public int StayAwakeHours
        {
            get { return m_AdministratorDef.StayAwakeHours; }
            set { m_AdministratorDef.StayAwakeHours = value; }
        }

        public String LicenseKey
        {
            // After an import it holds the decrypted key when decryption succeeds; ToXml encrypts
            // it again only on export.
            get { return m_AdministratorDef.LicenseKey; }
            set { m_AdministratorDef.LicenseKey = value; }
        }

        public bool LicenseKeyChanged
        {
            // Only when this is true does validation run the license check and the expiry check.
            get { return m_AdministratorDef.LicenseKeyChanged;}
            set { m_AdministratorDef.LicenseKeyChanged = value; }
        }

        public EPowerSaveLicenseType LicenseKeyType
        {
            get { return m_AdministratorDef.LicenseType; }
            set { m_AdministratorDef.LicenseType = value; }
        }

        public String ExpiryDate
        {
            // Display text: FromXml converts the file time attribute with the "MMMM dd, yyyy"
            // pattern, or leaves it empty when the attribute is empty.
            get { return m_AdministratorDef.ExpiryDate; }
            set { m_AdministratorDef.ExpiryDate = value; }
        }

        public Boolean SaveOpenDocuments
        {
            // Written with SaveLocation and NotifyUserOnceDocSaved as three attributes of
            // save_open_documents.
            get { return m_AdministratorDef.SaveOpenDocuments; }
            set { m_AdministratorDef.SaveOpenDocuments = value; }
        }

        public String SaveLocation
        {
            get { return m_AdministratorDef.SaveLocation; }
            set { m_AdministratorDef.SaveLocation = value; }
        }

        public Boolean NotifyUserOnceDocSaved
        {
            get { return m_AdministratorDef.NotifyUserOnceDocSaved; }
            set { m_AdministratorDef.NotifyUserOnceDocSaved = value; }
        }

        public int ActivePowerPlanId
        {
            // Stored in this class rather than AdministratorDef; -2 marks a plan whose body is
            // carried in the XML.
            get { return m_iActivePowerPlan; }
            set { m_iActivePowerPlan = value; }
        }

        public String ActivePowerPlanName
        {
            get { return m_sActivePowerPlanName; }
            set { m_sActivePowerPlanName = value; }
        }
        
        /// <summary>
        /// Written under local_wakeup together with DeferPowerManagementHours.
        /// </summary>
        public Boolean LocalWakeupEnabled
        {
            get { return m_AdministratorDef.LocalWakeupEnabled; }
            set { m_AdministratorDef.LocalWakeupEnabled = value; }
        }

        public int DeferPowerManagementHours
        {
            get { return m_AdministratorDef.DeferPowerManagementHours; }
            set { m_AdministratorDef.DeferPowerManagementHours = value; }
        }
        #endregion

        /// <summary>
        /// Runs either the full set of policy checks or only the administrator checks; Error
        /// receives the message of the first failing step, and the first steps can also change
        /// PoweroffTimeout as a side effect.
        /// </summary>
        public bool CheckParameters(bool bAdminSettingsOnly, out String Error)
        {
            bool bValid = true;
            Error = String.Empty;

            if (!bAdminSettingsOnly)
            {
                #region Monitor and Power off timeout
                // Range checks for both action timeouts; when both actions are enabled this also
                // moves the power-off timeout past the monitor-off timeout.
                bValid = CheckConfigActionsParameters(out Error);
                #endregion

                #region Check Inactivity Definition                
                if (bValid)
                {
                    // Cleared so that Error holds only the message of the step that fails.
                    Error = String.Empty;
                    bValid = CheckInactivityDefParameters(out Error);
                }
                #endregion

                #region Power save and Poweroff action
                if (bValid)
                {
                    // A policy with both monitor-off and power-off disabled would do nothing, so
                    // at least one of the two must be enabled.
                    if (!m_ConfigAction.MonitoroffEnabled && !m_ConfigAction.PoweroffEnabled)
                    {
                        bValid = false;
                        Error = PowerSaveResourceMgr.GetString("tag_EnableAtLeastOneAction");
                    }
                }
                #endregion

                #region 3rd-Party CM compatiblity check
                // Both values come from the action and inactivity objects; this is read even when
                // an earlier step failed, but it is only compared inside the bValid branch.
                uint uiMinActionTimeout = m_ConfigAction.MinTimeoutS;
                uint MaxInactivityTimespan = 0;

                if (bValid)
                {
                    MaxInactivityTimespan = m_InactivityDef.MaxTimespanS;

                    // The longest inactivity span must stay below the shortest action timeout: 599
                    // against 600 passes, while 600 against 600 or 700 against 600 fails.
                    if (MaxInactivityTimespan >= uiMinActionTimeout)
                    {
                        bValid = false;
                        Error = PowerSaveResourceMgr.GetString("tag_pscs_InactivityIntervalTooBig");
                    }
                }
                #endregion
            }
            else
            {
                // In admin-only mode the action and inactivity values are not checked at all.
                bValid = CheckAdministratorDefParameters(out Error);
            }

            return bValid;
        }

        /// <summary>
        /// Checks both timeouts against 1 to 1440 minutes and, when valid, makes power-off come
        /// after monitor-off; the adjustment writes back into m_ConfigAction.
        /// </summary>
        private bool CheckConfigActionsParameters(out String csError)
        {
            bool bValid = true;
            csError = "";

            string csItemError;
            // A monitor-off timeout of 0 or 1441 fails, and the message is formatted with the two
            // limits so the user sees the allowed range.
            if ((m_ConfigAction.uiMonitoroffTimeout < m_MonitorOffTimeoutMinM) || (m_ConfigAction.uiMonitoroffTimeout > m_MonitorOffTimeoutMaxM))
            {
                csItemError = string.Format(PowerSaveResourceMgr.GetString("tag_pscs_MonitorOffTimeoutNotInRange"), m_MonitorOffTimeoutMinM, m_MonitorOffTimeoutMaxM);
                csError += csItemError;
                bValid = false;
            }

            if ((bValid) && (m_ConfigAction.uiPoweroffTimeout < m_ReducePwrTimeoutMinM) || (m_ConfigAction.uiPoweroffTimeout > m_ReducePwrTimeoutMaxM))
            {
                csItemError = string.Format(PowerSaveResourceMgr.GetString("tag_pscs_PowerOffTimeoutNotInRange"), m_ReducePwrTimeoutMinM, m_ReducePwrTimeoutMaxM);
                csError += csItemError;
                bValid = false;
            }

            if ((bValid) && (m_ConfigAction.MonitoroffEnabled) && (m_ConfigAction.PoweroffEnabled))
            {
                // At the maximum there is no room for a later power-off, so power-off is set to
                // 1440 too: monitor-off 1440 with power-off 60 ends as 1440 and 1440.
                if (m_ConfigAction.uiMonitoroffTimeout == m_MonitorOffTimeoutMaxM)
                {
                    m_ConfigAction.uiPoweroffTimeout = m_MonitorOffTimeoutMaxM;
                }
                else if ((m_ConfigAction.uiMonitoroffTimeout != m_MonitorOffTimeoutMinM) && (m_ConfigAction.uiMonitoroffTimeout >= m_ConfigAction.uiPoweroffTimeout))
                {
                    m_ConfigAction.uiPoweroffTimeout = m_ConfigAction.uiMonitoroffTimeout + m_MonitorOffTimeoutMinM;
                }
            }

            return bValid;
        }

        /// <summary>
        /// Checks sampling intervals and percentages for disk and CPU, plus the DeepFreeze lead
        /// time; any value outside its range makes the method return false.
        /// </summary>
        private bool CheckInactivityDefParameters(out String csError)
        {
            bool bValid = true;
            csError = String.Empty;

            string csItemError;
            //Disk Sampling Time
            if (m_InactivityDef.DiskUsageInterval < m_DiskUtilSamplingMinS || m_InactivityDef.DiskUsageInterval > m_DiskUtilSamplingMaxS)
            {
                // Disk sampling must be 1 to 1440; the message shows both limits.
                csItemError = string.Format(PowerSaveResourceMgr.GetString("tag_pscs_DiskSampleTimeNotInRange"), m_DiskUtilSamplingMinS, m_DiskUtilSamplingMaxS);
                csError += csItemError;
                bValid = false;
            }

            // Disk Usage Percentage
            if ((bValid) && (m_InactivityDef.DiskUsagePercentage < m_DiskUtilMinPct) || (m_InactivityDef.DiskUsagePercentage > m_DiskUtilMaxPct))
            {
                // Disk usage must be 5 to 100 percent, so 4 or 101 fail.
                csItemError = string.Format(PowerSaveResourceMgr.GetString("tag_pscs_DiskUsageTimeNotInRange"), m_DiskUtilMinPct, m_DiskUtilMaxPct);
                csError += csItemError;
                bValid = false;
            }
            //Cpu Sampling Time
            if ((bValid) && (m_InactivityDef.CpuUsageInterval < m_CpuUtilSamplingMinS) || (m_InactivityDef.CpuUsageInterval > m_CpuUtilSamplingMaxS))
            {
                // CPU sampling must be 2 to 1440, so 1 fails here although the same value passes
                // for disk.
                csItemError = string.Format(PowerSaveResourceMgr.GetString("tag_pscs_CpuSamplingTimeNotInRange"), m_CpuUtilSamplingMinS, m_CpuUtilSamplingMaxS);
                csError += csItemError;
                bValid = false;
            }

            // Cpu Usage Percentage
            if ((bValid) && (m_InactivityDef.CpuUsagePercentage < m_CpuUtilMinPct) || (m_InactivityDef.CpuUsagePercentage > m_CpuUtilMaxPct))
            {
                // CPU usage must be 1 to 100 percent.
                csItemError = string.Format(PowerSaveResourceMgr.GetString("tag_pscs_CpuUsageNotInRange"), m_CpuUtilMinPct, m_CpuUtilMaxPct);
                csError += csItemError;
                bValid = false;
            }

            // DF Exceptions
            if ((bValid) && (m_DFException.MaxAllowedTimeUntilMaintenanceHours < m_DFTimeUntilMaintenanceMinH) || (m_DFException.MaxAllowedTimeUntilMaintenanceHours > m_DFTimeUntilMaintenanceMaxH))
            {
                // The DeepFreeze lead time must be 1 to 24 hours; the value is an int on the
                // exception object, compared against the unsigned limits.
                csItemError = string.Format(PowerSaveResourceMgr.GetString("tag_pscs_DFTimeNotInRange"), m_DFTimeUntilMaintenanceMinH, m_DFTimeUntilMaintenanceMaxH);
                csError += csItemError;
                bValid = false;
            }

            return bValid;
        }

        /// <summary>
        /// Checks the password and, when the license key was changed, its validity and expiry; each
        /// step runs only while earlier ones passed.
        /// </summary>
        private bool CheckAdministratorDefParameters(out String csError)
        {
            bool bValid = true;
            csError = String.Empty;
            string csItemError;

            if (m_AdministratorDef.EnablePasswordProtection)
            {
                    // With protection on, a null, empty or four-character password such as "abcd"
                    // fails; five characters pass this step.
                    if (String.IsNullOrEmpty(m_AdministratorDef.Password) || m_AdministratorDef.Password.Length < 5)
                    {
                        csItemError = PowerSaveResourceMgr.GetString("tag_pscs_LessThanFiveChar");
                        csError += csItemError;
                        bValid = false;
                    }
             }

             // Leading or trailing whitespace is rejected by comparing lengths: " abcde" has
             // length 6 but TrimStart gives 5, so it fails; inner spaces such as "ab cde" pass.
             if (bValid && m_AdministratorDef.EnablePasswordProtection)
            {
                int inputLength = m_AdministratorDef.Password.Length;
                int trimLength = m_AdministratorDef.Password.TrimStart().Length;
                int trimRightLength = m_AdministratorDef.Password.TrimEnd().Length;

                if (inputLength > trimLength || inputLength > trimRightLength)
                {
                    csItemError = PowerSaveResourceMgr.GetString("tag_tar_passwordWithSpacesErrMsg");
                    csError += csItemError;
                    bValid = false;
                }
            }

            // Compares by string value, so case and every character count; this step runs whether
            // or not protection is enabled.
            if ((bValid) && (m_AdministratorDef.Password != m_AdministratorDef.ConfirmPassword))
            {
                csItemError = PowerSaveResourceMgr.GetString("tag_pscs_NewAndConfirmPwdNotSame");
                csError += csItemError;
                bValid = false;
            }

             // Filled by the license validator through its ref parameters.
             bool bExpired = false;
             int iActiveNodesLimit = 0;
             int iTotalnodesLimit = 0;

            // Key is valid
            if ((bValid) && (m_AdministratorDef.LicenseKeyChanged)  
                         && (!PowerSaveLiscenseManager._ValidateLicense(m_AdministratorDef.LicenseKey, ref bExpired, ref iActiveNodesLimit, ref iTotalnodesLimit)))
            {
                // Only a changed key is validated, so a key loaded from XML and left untouched is
                // not checked again.
                csItemError = PowerSaveResourceMgr.GetString("tag_tar_invalidLicenseKey");
                csError += csItemError;
                bValid = false;
            }

             // Key is not expired
            if ((bValid) && (m_AdministratorDef.LicenseKeyChanged))
             {
                 // Reached only after the validator has returned true for the changed key, so
                 // bExpired holds the result of that call.
                 if (bExpired)
                 {
                     csItemError = PowerSaveResourceMgr.GetString("tag_tar_ExpiredLicenseKey");
                     csError += csItemError;
                     bValid = false;
                 }

            }

            return bValid;
        }

        #region Power Save configuration file XML mapping

        //Write all power settings to the XML
        public void ToXmlString(out String configXml)
        {
            // Writes every section with bExport false, so the license key is written as stored;
            // ToXml closes the writer, which completes the text in the StringBuilder before it is
            // read.
            configXml = "";
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.Unicode;
            // Tab indentation adds whitespace nodes; FromXmlFile discards them, and the other read
            // paths step over nodes whose names match no case.
            settings.Indent = true;
            settings.IndentChars = "\t";
            XmlWriter writer = XmlWriter.Create(sb, settings);
            ToXml(writer, EPowerSaveTemplateNodes.All,false);
            configXml = sb.ToString();                    
        }

        //Write only the power setting that have been selected in template to the XML
        public void ToXmlString(EPowerSaveTemplateNodes selectedNodesBitFlags, out String configXml)
        {
            // Same as the parameterless overload, but only the sections whose flags are set in
            // selectedNodesBitFlags are written; passing All gives the same output.
            configXml = "";
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.Unicode;
            settings.Indent = true;
            settings.IndentChars = "\t";
            XmlWriter writer = XmlWriter.Create(sb, settings);
            ToXml(writer, selectedNodesBitFlags,false);
            configXml= sb.ToString();           
        }

        //Write the power config to an XML file
        public void ToXmlFile(EPowerSaveTemplateNodes selectedNodesBitFlags, string fileName)
        {
            // Writes the selected sections to a file as an export; XmlWriter.Create on a file name
            // creates the file or replaces an existing one.
            XmlWriter writer = null;
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.Unicode;
                settings.Indent = true;
                settings.IndentChars = "\t";
                writer = XmlWriter.Create(fileName, settings);
                // Passing true marks this as an export, so the license key is encrypted.
                // Exceptions reach the caller.
                ToXml(writer, selectedNodesBitFlags, true);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        //Populate power save configuration from XML string
        public bool FromXmlString(string configXmlStr)
        {
            // The string is turned into UTF-16 bytes and read with bImport false, so the license
            // key is kept as stored and its type and expiry are read. Any exception, such as
            // malformed XML or a non-numeric id, is swallowed and false is returned, but fields
            // set before the failure keep their new values.
            Stream xmlStream = new MemoryStream(Encoding.Unicode.GetBytes(configXmlStr));
            bool bSuccess = false;
            try
            {
                XmlReader reader = XmlReader.Create(xmlStream);
                EPowerSaveTemplateNodes eTemporate;
                // The section flags are not passed on to the caller here.
                bSuccess =  FromXml(reader, false, out eTemporate);                
            }
            catch (Exception)
            {
            }
            return bSuccess;
        }

        //Populate power save configuration from XML file
        public bool FromXmlFile(string fileName, out EPowerSaveTemplateNodes ePowerSaveTemplateNodes)
        {
            // Reads a file as an import, so the license key is decrypted and the power plan body
            // is loaded. Exceptions reach the caller after the reader is closed, and the flags
            // tell which sections the file held.
            XmlTextReader xmlTextReader = null;
            bool bSuccess = false;
            try
            {
                xmlTextReader = new XmlTextReader(fileName);
                // With no resolver the reader does not fetch external resources that the file
                // refers to, such as a DTD.
                xmlTextReader.XmlResolver = null;
                // Drops whitespace nodes so the readers see only elements and text.
                xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
                bSuccess = FromXml(xmlTextReader, true, out ePowerSaveTemplateNodes);
            }
            finally
            {
                if (xmlTextReader != null)
                {
                    xmlTextReader.Close();
                }                
            }
            return bSuccess;            
        }

        /// <summary>
        /// Reads a file the console saved itself (bImport false), so the license type and expiry
        /// come from the file and the section flags are discarded.
        /// </summary>
        public bool FromXmlFile(string fileName)
        {
            XmlTextReader xmlTextReader = null;
            bool bSuccess = false;
            try
            {
                xmlTextReader = new XmlTextReader(fileName);
                xmlTextReader.XmlResolver = null;
                xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;

                EPowerSaveTemplateNodes ePowerSaveTemplateNodes;
                bSuccess = FromXml(xmlTextReader, false, out ePowerSaveTemplateNodes);
            }
            finally
            {
                if (xmlTextReader != null)
                {
                    xmlTextReader.Close();
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Reads the reader forward to its end and dispatches on each element name. Known elements
        /// fill the state objects, and most of them add a template flag. Import mode changes how
        /// the power plan and license key are handled. Returns true when at least one flagged
        /// section was found; an element with no flag, such as hide_system_tray_icon, does not
        /// count.
        /// </summary>
        public bool FromXml(XmlReader reader, bool bImport, out EPowerSaveTemplateNodes ePowerSaveTemplateNodes)
        {
            string csItemValue = "";
            ProgramGroup progGroup = null;
            // Starts empty so the result lists only sections present in this XML.
            ePowerSaveTemplateNodes = EPowerSaveTemplateNodes.None;

            while (reader.Read())
            {
                // Skipping end tags means each case sees only start or empty elements; text and
                // whitespace nodes have no matching name and fall to the default.
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    continue;
                }

                string csName = reader.Name;
                switch (csName)
                {
                    // Containers carry no values of their own; their children are matched by their
                    // own cases as the reader passes them.
                    case m_csPSConfig:
                        // Just a tag for accros all entire Power Save configuration file, 
                        // no need to do anything.
                        break;
                    case m_csProductInfo:
                        break;

                    case m_csApplicationMonitoring:
                        break;

                    case m_csAdministrators:
                        break;

                    case m_csWindowsOption:
                        break;
                    #region new add stealth mode 4.0.8.1122
                    // Only the flag is set here; the hide_system_tray_icon and
                    // hide_eco_facts_message children are handled by their own cases.
                    case m_csStealthMode:
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.StealthMode;
                        break;
                    #endregion
                    #region new add power plan 4.0.8.1031
                    case m_csPowerPlan:
                        // A missing id gives 0 and a missing name gives "Default Power Plan";
                        // Int32.Parse throws on non-numeric text.
                        m_iActivePowerPlan = reader.MoveToAttribute(m_csId) ? Int32.Parse(reader.Value) : 0;
                        m_sActivePowerPlanName = reader.MoveToAttribute(m_csName) ? reader.Value : "Default Power Plan";
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.PowerPlan;

                        // The plan body is loaded from the XML on import, or when the id is -2,
                        // which marks a plan carried inside the file; otherwise only the id and
                        // name are kept.
                        if (bImport || (m_iActivePowerPlan == -2))
                        {
                            CPowerPlan oPowerPlanToLoad = new CPowerPlan();
                            oPowerPlanToLoad.PowerPlanName = m_sActivePowerPlanName;
                            oPowerPlanToLoad.PowerPlanId = m_iActivePowerPlan;
                            // The server settings read the plan body from the current reader
                            // position and may change the plan name, which replaces the name read
                            // from the attribute.
                            m_PowerSaveSettings.ReadPowerPlansFromXml(reader, ref oPowerPlanToLoad);
                            m_sActivePowerPlanName = oPowerPlanToLoad.PowerPlanName;

                            // For an imported plan the file's id means nothing locally, so the id
                            // is looked up by name; a name the settings don't know gives -1, which
                            // becomes 0. A -2 plan keeps its id.
                            if (m_iActivePowerPlan != -2)
                            {
                                int iNewPowerPlanId = m_PowerSaveSettings.GetPowerPlanIdFromName(m_sActivePowerPlanName);
                                if (iNewPowerPlanId == -1)
                                {
                                    iNewPowerPlanId = 0;
                                }
                                m_iActivePowerPlan = iNewPowerPlanId;
                            }
                        }

                        break;
                    #endregion
                    #region new add application monitoring critical
                    case m_csCriticalApplications:
                        // Boolean.ToString writes "True" and "False", while XmlConvert.ToBoolean
                        // accepts only lowercase "true" or "false" (or 1 and 0), so values are
                        // lowercased before parsing; a missing attribute gives false.
                        m_ApplicationMonitoring.MonitorCriticalApps = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        m_ApplicationMonitoring.ManageMonitorPower = reader.MoveToAttribute(m_csManageMonitorPower) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        // Returns from the attribute to the element, because IsEmptyElement is
                        // false while the reader sits on an attribute.
                        reader.MoveToElement();

                        // An empty element has no groups, so the existing critical groups are kept
                        // unchanged.
                        if (reader.NodeType == XmlNodeType.EndElement || reader.IsEmptyElement)
                        {
                            break;
                        }
                        // Cleared before ReadProgramGroup so that the section from the XML
                        // replaces, rather than adds to, the current set.
                        m_ApplicationMonitoring.CriticalProgramGroupsDef.RemoveAllProgramGroups();

                        // Reads forward through the section up to its end tag and returns the
                        // group it built, or null if none was found.
                        progGroup = ReadProgramGroup(ref reader, false);
                        if (progGroup != null)
                        {
                            m_ApplicationMonitoring.CriticalProgramGroupsDef.AddProgramGroup(progGroup);
                        }
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.CriticalApplication;
                        break;
                    #endregion
                    #region new add  application monitoring non critical
                    case m_csNonCriticalApplications:
                        // Only the enabled flag exists for non-critical applications; it maps to
                        // IgnoreNonCriticalApps.
                        m_ApplicationMonitoring.IgnoreNonCriticalApps = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        reader.MoveToElement();

                        // As with critical applications, an empty element leaves the existing
                        // groups in place.
                        if (reader.NodeType == XmlNodeType.EndElement || reader.IsEmptyElement)
                        {
                            break;
                        }
                        m_ApplicationMonitoring.NonCriticalProgramGroupsDef.RemoveAllProgramGroups();

                        progGroup = ReadProgramGroup(ref reader, false);
                        if (progGroup != null)
                        {
                            m_ApplicationMonitoring.NonCriticalProgramGroupsDef.AddProgramGroup(progGroup);
                        }

                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.NonCriticalApplication;
                        break;
                    #endregion
                    case m_csUserNotif:

                        // Defaults for missing attributes: enabled true, 30 seconds, cancel false,
                        // image "Default"; a timespan above 65535 makes ToUInt16 throw.
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.UserNotification;
                        m_UserNotifSettings.UserNotificationEnabled  = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : true;
                        m_UserNotifSettings.UserNotificationTimespanS = reader.MoveToAttribute(m_csTimespan) ? XmlConvert.ToUInt16(reader.Value) : (ushort)30;
                        m_UserNotifSettings.CancelEnabled = reader.MoveToAttribute(m_csUNCancelEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        m_UserNotifSettings.UserNotificationImageName = reader.MoveToAttribute(m_csUserNotifImageFileName) ? reader.Value : "Default";
                        // Read moves from the attributes to the next node, which ToXml's
                        // WriteString makes the message text; if another node follows instead, its
                        // Value is taken.
                        m_UserNotifSettings.UserNotificationMessage = reader.Read() ? reader.Value : "";
                        break;

                    #region new add consumption profile 4.0.8.1031
                    case m_csEnergyConsumptionProfile:
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.EnergyConsumptionProfile;

                        // Missing attributes give id 0, the default profile name and empty
                        // discovered names; a non-numeric id throws.
                        m_AdministratorDef.ActiveECPId = reader.MoveToAttribute(m_csId) ? Int32.Parse(reader.Value) : 0;
                        m_AdministratorDef.ActiveECPName = reader.MoveToAttribute(m_csName) ? reader.Value : "Default Consumption Profile";
                        m_AdministratorDef.DiscoveredMonitor = reader.MoveToAttribute(m_csDiscoveredMonitor) ? reader.Value : "";
                        m_AdministratorDef.DiscoveredComputer = reader.MoveToAttribute(m_csDiscoveredComputer) ? reader.Value : "";
                        break;
                    #endregion

                    #region new add power mode 4.0.8.1031
                    case m_csPSMode:
                        // "Full" in any case gives mode 1; any other text or a missing attribute
                        // gives 0.
                        m_AdministratorDef.CurrPowerSaveMode = (EPowerSaveMode) ((reader.MoveToAttribute(m_csValue) ? (reader.Value.ToLower() == "full") : false) ? 1 : 0);
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.Mode;
                        break;
                    #endregion
                    #region new add password protection 4.0.8.1031
                    case m_csPasswordProtection:

                        // The move result is not checked, so the enabled attribute is expected to
                        // be present for the value read next to mean anything.
                        reader.MoveToAttribute(m_csEnabled);
                        m_AdministratorDef.EnablePasswordProtection = XmlConvert.ToBoolean(reader.Value.ToLower());
                        if (m_AdministratorDef.EnablePasswordProtection)
                        {
                            csItemValue = reader.MoveToAttribute(m_csValue) ? reader.Value : "";

                            String sDecPassword = "";
                            // If decryption fails, the raw attribute text is kept as the password.
                            if (MsiHelper.DecryptString(csItemValue, ref sDecPassword))
                            {
                                csItemValue = sDecPassword;
                            }

                            // Setting both fields to the same value lets the confirmation check
                            // pass after loading.
                            m_AdministratorDef.Password = m_AdministratorDef.ConfirmPassword = csItemValue;
                        }

                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.PasswordProtection;
                        break;
                    #endregion

                    #region new add override windows power options 4.0.8.1031
                    case m_csOverrideWindowsPowerOptions:
                        // Override Windows power options                          
                        m_AdministratorDef.OverrideWindowsPowerOptions = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.WindowsPowerOptions;
                        break;
                    #endregion
                    #region new add resume password challenge 4.0.8.1031
                    case m_csResumePasswordChallenge:
                        //Resume Password Challenge
                        m_AdministratorDef.ResumePasswordChallenge = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.WindowsPowerOptions;
                        break;
                    #endregion
                    #region new add logoff before poweroff 4.0.8.1031
                    case m_csLogoffBeforePoweroff:
                        //Logoff before Poweroff
                        m_AdministratorDef.LogoffBeforePoweroff = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.WindowsPowerOptions;
                        break;
                    #endregion
                    #region new add Wake By Device 4.0.8.1031
                    case m_csWakeByDevice:
                        //Wake By Device
                        m_AdministratorDef.AllowKeyboardToWakup = reader.MoveToAttribute(m_csKeyboardEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        m_AdministratorDef.AllowMouseToWakeup = reader.MoveToAttribute(m_csMouseEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        m_AdministratorDef.AllowNICToWakeup = reader.MoveToAttribute(m_csNetworkcardEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.WakebyDevice;
                        break;
                    #endregion

                    #region new add hide system tray icon 4.0.8.1031
                    case m_csHideSystemTrayIcon:
                        // Hide system tray icon 
                        m_AdministratorDef.HideSystemTrayIcon = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        break;
                    #endregion
                    #region new add hide eco facts message 4.0.8.1122
                    case m_csHideEcoFactsMessage:                       
                        // Like the tray icon option, this is nested under stealth_mode and adds no
                        // flag.
                        m_AdministratorDef.HideEcoFactsMessage = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;                        
                        break;
                     #endregion
                    #region new add stay awake mode 4.0.8.1031

                    case m_csStayAwake:
                        // Stay Awake Mode
                        m_AdministratorDef.StayAwakeMode = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        // A missing hours attribute gives 1; Int32.Parse throws on non-numeric
                        // text.
                        m_AdministratorDef.StayAwakeHours = reader.MoveToAttribute(m_csStayAwakeHours) ? Int32.Parse(reader.Value) : 1;
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.StayAwake;
                        break;
                    #endregion
                    #region new add local wake up 4.0.8.1031
                    
                    case m_csLocalWakeup:
                        // Local Wakeup
                        m_AdministratorDef.LocalWakeupEnabled = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        // Defer hours default to 1 when the attribute is absent.
                        m_AdministratorDef.DeferPowerManagementHours = reader.MoveToAttribute(m_csDeferPowerMgmtHours) ? Int32.Parse(reader.Value) : 1;
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.LocalWakeup;
                        break;
                    #endregion
                    #region 4.0.8.1031
                    case m_csSaveOpenDocuments:
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.SaveOpenDocuments;
                        // Missing attributes give false, an empty location and no notification.
                        m_AdministratorDef.SaveOpenDocuments= reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        m_AdministratorDef.SaveLocation =  reader.MoveToAttribute(m_csLocation) ? reader.Value : "";
                        m_AdministratorDef.NotifyUserOnceDocSaved = reader.MoveToAttribute(m_csNotifyOnceCopySaved) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                                                
                        break;
                    #endregion

                    case m_csExceptions:                        

                        // The flag is set before the loop, so even an exceptions element with no
                        // known children counts as a section.
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.DeepFreezeCompatibility;

                        // Reads the children until the first end tag. With ToXml's layout,
                        // DeepFreeze contains two empty child elements, so the loop stops at the
                        // closing tag of DeepFreeze after both children have been read.
                        do     // DeepFreeze Exceptions and Shutdown exceptions
                        {
                            reader.Read();
                            if ((reader.NodeType != XmlNodeType.EndElement) && (reader.Name != m_csExceptions))
                            {
                                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == m_csDeepFreeze))
                                {
                                    // The move result is ignored; with the attribute present,
                                    // Value holds its text.
                                    reader.MoveToAttribute(m_csExceptionEnabled);
                                    m_DFException.DeepFreezeExceptionEnabled = XmlConvert.ToBoolean(reader.Value.ToLower());
                                }

                                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == m_csNoShutdownInMaintenance))
                                {
                                    reader.MoveToAttribute(m_csEnabled);
                                    m_DFException.NoShutdownInMaintenanceMode = XmlConvert.ToBoolean(reader.Value.ToLower());
                                }

                                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == m_csNoShutdownIfMaintenanceScheduled))
                                {
                                    reader.MoveToAttribute(m_csEnabled);
                                    m_DFException.NoShutdownIfMaintenanceModeScheduled = XmlConvert.ToBoolean(reader.Value.ToLower());

                                    reader.MoveToAttribute(m_csHourInAdvance);
                                    // Hours and info lifetime are parsed with Int32.Parse, so a
                                    // missing or non-numeric attribute makes the read throw.
                                    m_DFException.MaxAllowedTimeUntilMaintenanceHours = Int32.Parse(reader.Value);

                                    reader.MoveToAttribute(m_csDfInfoLifetimeMinutes);
                                    m_DFException.DfInfoLifetimeMinutes = Int32.Parse(reader.Value);
                                }
                            }
                        } while ((reader.NodeType != XmlNodeType.EndElement) && (reader.Name != m_csExceptions));                        
                        break;

                    case m_csLicensekey: 
                        // The license key is the About section of a template.
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.About;
                        reader.MoveToAttribute(m_csValue);
                        // A missing or empty value gives an empty key.
                        m_AdministratorDef.LicenseKey = String.IsNullOrEmpty(reader.Value) ? "" : reader.Value;

                        if (bImport == false)
                        {
                            // Reading the console's own output: ToXml writes type and expirydate
                            // as empty strings, so they read back as Unmanaged and an empty
                            // expiry.
                            reader.MoveToAttribute(m_csLicenseType);
                            m_AdministratorDef.LicenseType = (EPowerSaveLicenseType)(String.IsNullOrEmpty(reader.Value)?(int)EPowerSaveLicenseType.Unmanaged:Int32.Parse(reader.Value));

                            reader.MoveToAttribute(m_csExpiryDate);
                            // A non-empty expiry is a Windows file time in UTC, converted to
                            // display text with the "MMMM dd, yyyy" pattern.
                            m_AdministratorDef.ExpiryDate = String.IsNullOrEmpty(reader.Value) ? "" : DateTime.FromFileTimeUtc(XmlConvert.ToInt64(reader.Value)).ToString("MMMM dd, yyyy");
                        }
                        else
                        {
                            // On import the type is set to None, and a key that decrypts replaces
                            // the stored text; a key that doesn't decrypt is kept as written.
                            m_AdministratorDef.LicenseType = EPowerSaveLicenseType.None;
                            String sDecKey = "";
                            if (MsiHelper.DecryptString(m_AdministratorDef.LicenseKey, ref sDecKey))
                            {
                                m_AdministratorDef.LicenseKey = sDecKey;
                            }
                        }
                        break;

                    default:
                        // Unknown names are skipped; continue and break have the same effect here
                        // since nothing follows the switch in the loop.
                        continue;
                }
            }
            // True only when some flagged section was seen, so a file with only unknown or
            // container elements gives false.
            return (ePowerSaveTemplateNodes != EPowerSaveTemplateNodes.None);
        }

        /// <summary>
        /// Returns false only when a productinfo element carries a version whose major part is 4 or
        /// more. A major part of 3, a missing attribute, a parse failure or no productinfo element
        /// at all give true.
        /// </summary>
        public bool IsOlderVersionXML(string fileName)
        {
            bool bIsOlderVersion = true;
            XmlTextReader xmlTextReader = null;
            // The reader is created before any try block, so an exception from the constructor
            // reaches the caller directly.
            xmlTextReader = new XmlTextReader(fileName);
            xmlTextReader.XmlResolver = null;
            xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;

            while (xmlTextReader.Read())
            {
                if (xmlTextReader.NodeType == XmlNodeType.EndElement)
                {
                    continue;
                }

                string csName = xmlTextReader.Name;
                switch (csName)
                {
                    case m_csProductInfo:
                        try
                        {                            
                            // GetAttribute returns null when the attribute is missing, which
                            // leaves the result at true.
                            string sProductVersion = xmlTextReader.GetAttribute(m_csVersion);
                            if (xmlTextReader != null)
                            {
                                // Nothing else in the file is needed once productinfo is found, so
                                // the reader is closed before the version is parsed.
                                xmlTextReader.Close();
                            }

                            VersionNumber xmlTemplateVersion = null;
                            if ((!String.IsNullOrEmpty(sProductVersion)))
                            {
                                xmlTemplateVersion = new VersionNumber(sProductVersion);

                                // Only the major number decides the format: a version with major 4
                                // or 5 is the current format, one with major 3 is older.
                                if (xmlTemplateVersion.Major >= 4)
                                {
                                    bIsOlderVersion = false;
                                }                               
                            }                            
                            return bIsOlderVersion;
                        }
                        catch (Exception)
                        {
                            // A version text VersionNumber cannot parse is treated as an older
                            // file.
                            return bIsOlderVersion;
                        }

                    default:
                        continue;
                }
            }            
            // Reached only when the whole file had no productinfo element.
            if (xmlTextReader != null)
            {
                xmlTextReader.Close();
            }

            return bIsOlderVersion;
        }

        /// <summary>
        /// Opens the file with the same reader settings as FromXmlFile and hands back the converted
        /// plan and policy; exceptions reach the caller after the reader is closed.
        /// </summary>
        public bool FromOldXml(string fileName, out EPowerSaveTemplateNodes ePowerSaveTemplateNodes, out CPowerPlan i_oldPowerPlan, out CPowerPolicy i_oldPowerPolicy)
        {
            XmlTextReader xmlTextReader = null;
            bool bSuccess = false;
            try
            {
                xmlTextReader = new XmlTextReader(fileName);
                xmlTextReader.XmlResolver = null;
                xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
                bSuccess = FromOldXml(xmlTextReader, out ePowerSaveTemplateNodes, out i_oldPowerPlan, out i_oldPowerPolicy);
            }
            finally
            {
                if (xmlTextReader != null)
                {
                    xmlTextReader.Close();
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Converts a pre-4 file. It first builds a default plan with id -2 and a policy, then maps
        /// the old elements onto that policy and onto this object's administrator, notification and
        /// exception settings. At the end it attaches the schedule event and returns both objects.
        /// </summary>
        private bool FromOldXml(XmlReader reader, out EPowerSaveTemplateNodes ePowerSaveTemplateNodes, out CPowerPlan i_oldPowerPlan, out CPowerPolicy i_oldPowerPolicy)
        {
            // Old files are always treated as imports, which sends the license key down the import
            // branch.
            bool bImport = true;
            string csItemValue = "";
            ProgramGroup progGroup = null;
            ePowerSaveTemplateNodes = EPowerSaveTemplateNodes.None;

            #region Create default power plan
            CPowerPolicy oPowerPolicy = new CPowerPolicy();
            // Policy and plan names come from localized resources, so they follow the console's
            // language.
            oPowerPolicy.PowerPolicyName = PowerSaveResourceMgr.GetString("tag_ppced_OldPowerPolicy");
            CPowerPlan oPowerPlan = new CPowerPlan();
            // Id -2 marks the plan as carried inline, which ToXml and FromXml keep apart from
            // plans looked up by name.
            oPowerPlan.PowerPlanId = -2;
            oPowerPlan.PowerPlanName = PowerSaveResourceMgr.GetString("tag_ppced_OldPowerPlan");

            ScheduleEvent scheduleEvent = new ScheduleEvent();
            // One event at 08:00 AM on days 0 to 6, all seven days of the week, runs the converted
            // policy without waking the machine.
            scheduleEvent.StartTime = "08:00 AM";
            scheduleEvent.WeekDays = "0:1:2:3:4:5:6";
            scheduleEvent.PolicyName = oPowerPolicy.PowerPolicyName;
            scheduleEvent.Wakeup = false;

            ActivePowerPlanName = oPowerPlan.PowerPlanName;
            // Makes the converted plan the active one for this configuration.
            ActivePowerPlanId = -2;

            ProgramGroup criticalAppNG = new ProgramGroup("Critical Applications", true);
            // Added to whatever groups the set already holds; nothing here clears it first.
            CriticalProgramGroups.AddProgramGroup(criticalAppNG);

            ProgramGroup noncriticalAppNG = new ProgramGroup("Non-Critical Applications", true);
            NonCriticalProgramGroups.AddProgramGroup(noncriticalAppNG);

            // Old files have no wake-by-device settings, so all three devices are allowed.
            AllowKeyboardToWakup = true;
            AllowMouseToWakup = true;
            AllowNICToWakup = true;
            #endregion

            while (reader.Read())
            {
                if(reader.NodeType == XmlNodeType.EndElement)
                {
                    continue;
                }
                
                string csName = reader.Name;
                switch (csName)
                {
                    case m_csProductInfo: break;
                    case m_csPSConfig: break;
                    case m_csApplicationMonitoring: break;
                    case m_csAdministrators: break;
                    case m_csWindowsOption: break;

                    #region Administrator definitions
                    case m_csActions:
                            // Override Windows power options
                            ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.WindowsPowerOptions;
                            ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.WakebyDevice;
                            m_AdministratorDef.OverrideWindowsPowerOptions = reader.MoveToAttribute(m_csOverrideWindowsPowerOptions) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                            // The old format has no such options, so both are reset to false.
                            m_AdministratorDef.ResumePasswordChallenge = false;
                            m_AdministratorDef.LogoffBeforePoweroff = false;
                            //Power Save Mode
                            ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.Mode;
                            // Same mapping as the new format: "full" gives mode 1, anything else
                            // 0.
                            m_AdministratorDef.CurrPowerSaveMode = (EPowerSaveMode) ((reader.MoveToAttribute(m_csPSMode) ? (reader.Value.ToLower() == "full") : false) ? 1 : 0);
                            oPowerPolicy.ConfigAction.MonitorAfterKBorMouse = reader.MoveToAttribute(m_csMonitorAfter) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                    break;
                    case m_csMonitoroff:
                //Power Plan
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.PowerPlan;
                        oPowerPolicy.ConfigAction.MonitoroffEnabled = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        // A missing timeout gives 1 minute; the battery timeout copies the
                        // plugged-in value, and both are counted in minutes.
                        oPowerPolicy.ConfigAction.PluggedInMonitoroffTimeout = (uint)(reader.MoveToAttribute(m_csTimeout) ? XmlConvert.ToUInt32(reader.Value.ToLower()) : 1);
                        oPowerPolicy.ConfigAction.PluggedInMonitoroffTimeoutInHours = false;
                        oPowerPolicy.ConfigAction.BatteryMonitoroffTimeout = oPowerPolicy.ConfigAction.PluggedInMonitoroffTimeout;
                        oPowerPolicy.ConfigAction.BatteryMonitoroffTimeoutInHours = false;
                        break;
                    case m_csLogoff:
                        // The old logoff element carries no values that are read; its presence
                        // sets fixed hard-disk settings: disabled, 15 minutes plugged in and 10 on
                        // battery.
                        oPowerPolicy.ConfigAction.TurnOffHDDEnabled = false;
                        oPowerPolicy.ConfigAction.PluggedInTurnOffHDDTimeout = 15;
                        oPowerPolicy.ConfigAction.PluggedInTurnOffHDDTimeoutInHours = false;
                        oPowerPolicy.ConfigAction.BatteryTurnOffHDDTimeout = m_MonitorOffTimeoutDefaultM;
                        oPowerPolicy.ConfigAction.BatteryTurnOffHDDTimeoutInHours = false;
                        break;
                    case m_csPoweroff:
                        oPowerPolicy.ConfigAction.PoweroffEnabled = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        // A missing timeout gives 30 minutes plugged in, and battery is fixed at
                        // half of that default, 15, whatever the file says.
                        oPowerPolicy.ConfigAction.PluggedInPoweroffTimeout = (uint)(reader.MoveToAttribute(m_csTimeout) ? XmlConvert.ToUInt32(reader.Value.ToLower()) : m_ReducePwrTimeoutDefaultM);
                        oPowerPolicy.ConfigAction.PluggedInPoweroffTimeoutInHours = false;
                        oPowerPolicy.ConfigAction.BatteryPoweroffTimeout = m_ReducePwrTimeoutDefaultM / 2;
                        oPowerPolicy.ConfigAction.BatteryPoweroffTimeoutInHours = false;
                        oPowerPolicy.ConfigAction.ShutdownDefaultEnabled = reader.MoveToAttribute(m_csDefaultEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        // A missing value attribute gives standby; after lowercasing, "shutdown"
                        // and "hibernate" pick those states and any other text falls to standby.
                        csItemValue = reader.MoveToAttribute(m_csValue) ? reader.Value : m_csStandby;
                        csItemValue = csItemValue.ToLower();
                        switch (csItemValue)
                        {
                            default:
                            case m_csStandby:
                                oPowerPolicy.ConfigAction.PoweroffState = EPoweroffState.EPoweroffState_Standby;
                                break;
                            case m_csShutdown:
                                oPowerPolicy.ConfigAction.PoweroffState = EPoweroffState.EPoweroffState_Shutdown;
                                break;
                            case m_csHibernate:
                                oPowerPolicy.ConfigAction.PoweroffState = EPoweroffState.EPoweroffState_Hibernate;
                                break;
                        }
                        break;
                        case m_csUserNotif:
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.UserNotification;
                        // Same attribute handling as the user_notification case in FromXml.
                        m_UserNotifSettings.UserNotificationEnabled = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : true;
                        m_UserNotifSettings.UserNotificationTimespanS = reader.MoveToAttribute(m_csTimespan) ? XmlConvert.ToUInt16(reader.Value) : (ushort)30;
                        m_UserNotifSettings.CancelEnabled = reader.MoveToAttribute(m_csUNCancelEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                        m_UserNotifSettings.UserNotificationImageName = reader.MoveToAttribute(m_csUserNotifImageFileName) ? reader.Value : "Default";
                        m_UserNotifSettings.UserNotificationMessage = reader.Read() ? reader.Value : "";
                        break;
                    #endregion

                    #region InactivityDefinitions
                    case m_csDiskUsage:
                        // Missing attributes give monitoring on, 25 percent and 20 seconds; the
                        // battery threshold is fixed at 40 percent.
                        oPowerPolicy.InactivityDefinition.MonitorDisk = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : true;
                        oPowerPolicy.InactivityDefinition.PluggedInDiskUsagePercentage = (uint)(reader.MoveToAttribute(m_csPercentage) ? XmlConvert.ToUInt32(reader.Value.ToLower()) : m_DiskUtilDefaultPct);
                        oPowerPolicy.InactivityDefinition.BatteryDiskUsagePercentage = 40;
                        oPowerPolicy.InactivityDefinition.DiskUsageInterval = (uint)(reader.MoveToAttribute(m_csInterval) ? XmlConvert.ToUInt32(reader.Value.ToLower()) : 20);
                        break;

                    case m_csCpuUsage:
                        // Same defaults as disk; network monitoring, absent from old files, is set
                        // off with fixed 25, 40 and 20 values.
                        oPowerPolicy.InactivityDefinition.MonitorCPU = reader.MoveToAttribute(m_csEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : true;
                        oPowerPolicy.InactivityDefinition.PluggedInCpuUsagePercentage = (uint)(reader.MoveToAttribute(m_csPercentage) ? XmlConvert.ToUInt32(reader.Value.ToLower()) : 25);
                        oPowerPolicy.InactivityDefinition.BatteryCpuUsagePercentage = 40;
                        oPowerPolicy.InactivityDefinition.CpuUsageInterval = (uint)(reader.MoveToAttribute(m_csInterval) ? XmlConvert.ToUInt32(reader.Value.ToLower()) : 20);
                        //Monitor Network Usage
                        oPowerPolicy.InactivityDefinition.MonitorNetwork = false;
                        oPowerPolicy.InactivityDefinition.PluggedInNetworkUsagePercentage = 25;
                        oPowerPolicy.InactivityDefinition.BatteryNetworkUsagePercentage = 40;
                        oPowerPolicy.InactivityDefinition.NetworkUsageInterval = 20;
                        break;

                    case m_csGroups:                        
                        bool bMonitorPrograms = false;
                        // Old files nest groups under a groups element, which is why the
                        // older-version flag lets ReadProgramGroup stop there.
                        progGroup = ReadProgramGroup(ref reader, true);
                        // If the reader reaches the end of the document without finding a
                        // programs_group, ReadProgramGroup gives null, and no group is added.
                        if (progGroup != null)
                        {
                            oPowerPolicy.InactivityDefinition.ProgramGroupsDef.AddProgramGroup(progGroup);
                        }
                        // Program monitoring and monitor power management are turned on only when
                        // the group holds at least one program.
                        if (progGroup != null && progGroup.Programs.Count > 0)
                        {
                            bMonitorPrograms = true;
                        }
                        oPowerPolicy.InactivityDefinition.MonitorPrograms = bMonitorPrograms;
                        oPowerPolicy.InactivityDefinition.ManageMonitorPower = bMonitorPrograms;
                        break;

                    #endregion

                    #region Exceptions
                    case m_csExceptions:
                        // DeepFreeze compatibile option and delayed DeepFreeze maintenance mode shutdown options
                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.DeepFreezeCompatibility;
                        // Same child-reading loop as in FromXml: it stops at the first end tag.
                        do
                        {                           
                            reader.Read();
                            if ((reader.NodeType != XmlNodeType.EndElement) && (reader.Name != m_csExceptions))
                            {
                                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == m_csDeepFreeze))
                                {
                                    reader.MoveToAttribute(m_csExceptionEnabled);
                                    m_DFException.DeepFreezeExceptionEnabled = XmlConvert.ToBoolean(reader.Value.ToLower());
                                }

                                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == m_csNoShutdownInMaintenance))
                                {
                                    reader.MoveToAttribute(m_csEnabled);
                                    m_DFException.NoShutdownInMaintenanceMode = XmlConvert.ToBoolean(reader.Value.ToLower());
                                }

                                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == m_csNoShutdownIfMaintenanceScheduled))
                                {
                                    reader.MoveToAttribute(m_csEnabled);
                                    m_DFException.NoShutdownIfMaintenanceModeScheduled = XmlConvert.ToBoolean(reader.Value.ToLower());

                                    reader.MoveToAttribute(m_csHourInAdvance);
                                    m_DFException.MaxAllowedTimeUntilMaintenanceHours = Int32.Parse(reader.Value);

                                    reader.MoveToAttribute(m_csDfInfoLifetimeMinutes);
                                    m_DFException.DfInfoLifetimeMinutes = Int32.Parse(reader.Value);
                                }
                            }
                        } while ((reader.NodeType != XmlNodeType.EndElement) && (reader.Name != m_csExceptions));
                        break;
                    #endregion

                    case m_csPasswordProtection:
                        // Administrator Password protection
                        reader.MoveToAttribute(m_csEnabled);
                        m_AdministratorDef.EnablePasswordProtection = XmlConvert.ToBoolean(reader.Value.ToLower());
                        if (m_AdministratorDef.EnablePasswordProtection)
                        {
                            csItemValue = reader.MoveToAttribute(m_csValue) ? reader.Value : "";
                            m_AdministratorDef.Password = m_AdministratorDef.ConfirmPassword = csItemValue;
                        }

                        ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.PasswordProtection;                        
                        break;

                    case m_csEnergyConsumptionProfile:
                            // Same mapping as the energy_consumption_profile case in FromXml.
                            ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.EnergyConsumptionProfile;

                            m_AdministratorDef.ActiveECPId = reader.MoveToAttribute(m_csId) ? Int32.Parse(reader.Value) : 0;
                            m_AdministratorDef.ActiveECPName = reader.MoveToAttribute(m_csName) ? reader.Value : "Default Consumption Profile";
                            m_AdministratorDef.DiscoveredMonitor = reader.MoveToAttribute(m_csDiscoveredMonitor) ? reader.Value : "";
                            m_AdministratorDef.DiscoveredComputer = reader.MoveToAttribute(m_csDiscoveredComputer) ? reader.Value : "";
                            break;
                     case m_csStealthMode:
                            // Only marks the section; its child elements have their own cases.
                            ePowerSaveTemplateNodes |= EPowerSaveTemplateNodes.StealthMode;                           
                            break;
                    case m_csLicensekey:
                            reader.MoveToAttribute(m_csValue);
                            m_AdministratorDef.LicenseKey = String.IsNullOrEmpty(reader.Value) ? "" : reader.Value;

                            // bImport is always true here, so the else branch runs: the type
                            // becomes None and the key is kept as written, without decryption. No
                            // flag is added for the key.
                            if (bImport == false)
                            {
                                reader.MoveToAttribute(m_csLicenseType);
                                m_AdministratorDef.LicenseType  = (EPowerSaveLicenseType)(String.IsNullOrEmpty(reader.Value) ? (int)EPowerSaveLicenseType.Unmanaged : Int32.Parse(reader.Value));

                                reader.MoveToAttribute(m_csExpiryDate);
                                m_AdministratorDef.ExpiryDate = String.IsNullOrEmpty(reader.Value) ? "" : DateTime.FromFileTimeUtc(XmlConvert.ToInt64(reader.Value)).ToString("MMMM dd, yyyy");
                            }
                            else
                            {
                                m_AdministratorDef.LicenseType = EPowerSaveLicenseType.None;
                            }
                            break;
                    case m_csHideSystemTrayIcon:
                            // Hide system tray icon 
                            reader.MoveToAttribute(m_csEnabled);
                            m_AdministratorDef.HideSystemTrayIcon = XmlConvert.ToBoolean(reader.Value.ToLower());
                            break;
                    case m_csHideStartMenuIcon:
                            // The presence of the old start-menu element resets the newer stealth
                            // and stay-awake options: eco facts shown, stay-awake off, 1 hour.
                            m_AdministratorDef.HideEcoFactsMessage = false;
                            m_AdministratorDef.StayAwakeMode = false;
                            m_AdministratorDef.StayAwakeHours = 1;
                            break;

                    default:
                        continue;
                }
            }

            #region Set default power plan
            // The schedule event is attached only after parsing, and the out parameters are
            // assigned only here, so they are set once the whole file has been read.
            oPowerPlan.AddScheduleEvent(scheduleEvent);
            i_oldPowerPlan = oPowerPlan;
            i_oldPowerPolicy = oPowerPolicy;
            #endregion

            // As in FromXml, true only when some flagged section was seen.
            return (ePowerSaveTemplateNodes != EPowerSaveTemplateNodes.None);
        }

        private bool GetMonitorMouseKeyboard()
        {
            bool bMon = false;
            
            return bMon;
        }

        private void SetMonitorMouseKeyboard(bool bNewValue)
        {
        }

        private bool GetMonitorPrograms()
        {
            bool bMon = false;

            // Reads the inactivity definition's program monitoring flag behind MonitorPrograms.
            bMon = m_InactivityDef.MonitorPrograms;
            return bMon;
        }

        private void SetMonitorPrograms(bool bMon)
        {
            // Writes the flag straight into the inactivity definition.
            m_InactivityDef.MonitorPrograms = bMon;
        }

        private ProgramGroupsDef GetProgramGroupsDef()
        {
            ProgramGroupsDef pgd = null;

            // Returns the inactivity definition's own program groups object.
            pgd = m_InactivityDef.ProgramGroupsDef;

            return pgd;
        }

        private void SetProgramGroupsDef(ProgramGroupsDef pgd)
        {
            // Replaces the program groups object held by the inactivity definition.
            m_InactivityDef.ProgramGroupsDef = pgd;
        }

        /// <summary>
        /// Writes the root element and productinfo, then each section whose flag is selected, in a
        /// fixed order. A container element is opened when any of its children is selected. The
        /// writer is closed in all cases, so callers must not use it afterwards.
        /// </summary>
        private void ToXml(XmlWriter writer, EPowerSaveTemplateNodes SelectedNodesBitFlags, bool bExport)
        {
            // IsAll holds only when every bit of All is present, so one extra flag makes no
            // difference but a missing one does.
            bool IsAll = ((int)EPowerSaveTemplateNodes.All & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.All ? true : false;

            try
            {
                #region Start XML    
                // Declares a standalone document.
                writer.WriteStartDocument(true);
                writer.WriteStartElement(m_csPSConfig);
                writer.WriteAttributeString(m_csDocVersion, m_csCurrDocVersion);
                writer.WriteStartElement(m_csProductInfo);
                // This literal matches m_csVersion, which IsOlderVersionXML reads to tell new
                // files from old ones.
                writer.WriteAttributeString("version", PowerSaveConstants.AssemblyVersion);
                writer.WriteEndElement();                
                #endregion                    

                #region Power Plan                 
                if (IsAll || ((int)EPowerSaveTemplateNodes.PowerPlan & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.PowerPlan)
                {
                    // The server settings write the whole plan section for the active plan name,
                    // which FromXml later reads through the same settings object.
                    m_PowerSaveSettings.WritePowerPlanSection(writer, m_sActivePowerPlanName);
                }
                #endregion

                #region Application Monitoring
                // The application_monitoring container is written when either child is selected,
                // and each child is then checked on its own.
                if ((IsAll) || ((((int)EPowerSaveTemplateNodes.CriticalApplication & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.CriticalApplication)
                                || (((int)EPowerSaveTemplateNodes.NonCriticalApplication & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.NonCriticalApplication)))
                {
                    writer.WriteStartElement(m_csApplicationMonitoring);

                    if ((IsAll) || (((int)EPowerSaveTemplateNodes.CriticalApplication & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.CriticalApplication))
                    {
                        writer.WriteStartElement(m_csCriticalApplications);
                        // Booleans are written with ToString as "True" or "False", which is why
                        // every reader lowercases before XmlConvert.ToBoolean.
                        writer.WriteAttributeString(m_csEnabled, m_ApplicationMonitoring.MonitorCriticalApps.ToString());
                        writer.WriteAttributeString(m_csManageMonitorPower, m_ApplicationMonitoring.ManageMonitorPower.ToString());
                        WriteProgramGroups(writer, m_ApplicationMonitoring.CriticalProgramGroupsDef);
                        writer.WriteEndElement();
                    }

                    if ((IsAll) || (((int)EPowerSaveTemplateNodes.NonCriticalApplication & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.NonCriticalApplication))
                    {
                        writer.WriteStartElement(m_csNonCriticalApplications);
                        writer.WriteAttributeString(m_csEnabled, m_ApplicationMonitoring.IgnoreNonCriticalApps.ToString());
                        WriteProgramGroups(writer, m_ApplicationMonitoring.NonCriticalProgramGroupsDef); 
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                #endregion

                #region User Notification
                if ((IsAll) || ((int)EPowerSaveTemplateNodes.UserNotification & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.UserNotification)
                {
                    writer.WriteStartElement(m_csUserNotif);
                    writer.WriteAttributeString(m_csEnabled, m_UserNotifSettings.UserNotificationEnabled.ToString());
                    writer.WriteAttributeString(m_csTimespan, m_UserNotifSettings.UserNotificationTimespanS.ToString());
                    writer.WriteAttributeString(m_csUNCancelEnabled, m_UserNotifSettings.CancelEnabled.ToString());
                    writer.WriteAttributeString(m_csUserNotifImageFileName, m_UserNotifSettings.UserNotificationImageName);
                    // The message becomes the element's text content, which FromXml reads with one
                    // Read after the attributes.
                    writer.WriteString(m_UserNotifSettings.UserNotificationMessage);
                    writer.WriteEndElement();
                }
                #endregion

                #region consumption profile
                if ((IsAll) || ((int)EPowerSaveTemplateNodes.EnergyConsumptionProfile & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.EnergyConsumptionProfile)
                {
                    writer.WriteStartElement(m_csEnergyConsumptionProfile);
                    writer.WriteAttributeString(m_csId, m_AdministratorDef.ActiveECPId.ToString());
                    writer.WriteAttributeString(m_csName, m_AdministratorDef.ActiveECPName);                    
                    // Discovered names are written empty whatever the state holds.
                    writer.WriteAttributeString(m_csDiscoveredMonitor,"");
                    writer.WriteAttributeString(m_csDiscoveredComputer,"");
                    PowerData activeECP = new PowerData(); //Active consumption profile = default, user defined or any selected device
                    // If the active profile name isn't found, the default profile's figures are
                    // used instead.
                    if (!m_PowerSaveSettings.TryGetPowerDataFormECPName(m_AdministratorDef.ActiveECPName, out activeECP)) //if the fetch fails, fall back to the default consumption profile
                        m_PowerSaveSettings.TryGetPowerDataFormECPName("Default Consumption Profile", out activeECP);

                    writer.WriteStartElement(m_csMonitorOnPower);
                    writer.WriteAttributeString(m_csValue, activeECP.MonitorOnPowerW.ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement(m_csMonitorStandbyPower);
                    writer.WriteAttributeString(m_csValue, activeECP.MonitorStandbyPowerW.ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement(m_csComputerOnPower);
                    writer.WriteAttributeString(m_csValue, activeECP.ComputerOnPowerW.ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement(m_csComputerStandbyPower);
                    writer.WriteAttributeString(m_csValue, activeECP.ComputerStandbyPowerW.ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement(m_csEnergyCost);
                    // The price is formatted with up to three decimals and no trailing zeros:
                    // 0.12345 becomes "0.123" and 0.1 becomes "0.1".
                    writer.WriteAttributeString(m_csValue, activeECP.ElectrictyPriceMoneyUnitsPerKWh.ToString("0.###"));  
                    writer.WriteEndElement();
                    writer.WriteEndElement();                    
                }
                #endregion

                #region Power Mode
                // The administrator container is written when mode or password protection is
                // selected, and each child is checked again inside.
                if ((IsAll) || ((int)EPowerSaveTemplateNodes.Mode & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.Mode ||
                    ((int)EPowerSaveTemplateNodes.PasswordProtection & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.PasswordProtection)
                {
                    writer.WriteStartElement(m_csAdministrators);
                    if ((IsAll) || ((int)EPowerSaveTemplateNodes.Mode & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.Mode) 
                    {
                        writer.WriteStartElement(m_csPSMode);
                        writer.WriteAttributeString(m_csValue, CurrPowerSaveMode.ToString());
                        writer.WriteEndElement();
                    }

                #region Password Protection
                    if ((IsAll) || ((int)EPowerSaveTemplateNodes.PasswordProtection & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.PasswordProtection)
                    {
                        string temp = m_AdministratorDef.Password;

                        String sEncPassword = "";
                        // If encryption fails, the password is written as held in memory; FromXml
                        // keeps the raw text when it cannot decrypt, so such a value still reads
                        // back.
                        if (MsiHelper.EncryptString(temp, out sEncPassword))
                        {
                            temp = sEncPassword;
                        }

                        writer.WriteStartElement(m_csPasswordProtection);
                        writer.WriteAttributeString(m_csEnabled, m_AdministratorDef.EnablePasswordProtection.ToString());
                        writer.WriteAttributeString(m_csValue, temp);
                        writer.WriteEndElement();
                    }
                #endregion

                    writer.WriteEndElement();
                }
                #endregion

                #region Windows Options
                // windows_option holds the three Windows options and wakebydevice; either flag
                // opens the container.
                if ((IsAll) || ((((int)EPowerSaveTemplateNodes.WindowsPowerOptions & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.WindowsPowerOptions) ||
                    (((int)EPowerSaveTemplateNodes.WakebyDevice & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.WakebyDevice)))
                {
                    writer.WriteStartElement(m_csWindowsOption);
                    if ((IsAll) || ((int)EPowerSaveTemplateNodes.WindowsPowerOptions & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.WindowsPowerOptions)
                    {
                        writer.WriteStartElement(m_csOverrideWindowsPowerOptions);
                        writer.WriteAttributeString(m_csEnabled, m_AdministratorDef.OverrideWindowsPowerOptions.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement(m_csResumePasswordChallenge);
                        writer.WriteAttributeString(m_csEnabled, m_AdministratorDef.ResumePasswordChallenge.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement(m_csLogoffBeforePoweroff);
                        writer.WriteAttributeString(m_csEnabled, m_AdministratorDef.LogoffBeforePoweroff.ToString());
                        writer.WriteEndElement();
                    }

                     if ((IsAll) || ((int)EPowerSaveTemplateNodes.WakebyDevice & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.WakebyDevice)
                    {
                        writer.WriteStartElement(m_csWakeByDevice);
                        writer.WriteAttributeString(m_csKeyboardEnabled, m_AdministratorDef.AllowKeyboardToWakup.ToString());
                        writer.WriteAttributeString(m_csMouseEnabled, m_AdministratorDef.AllowMouseToWakeup.ToString());
                        writer.WriteAttributeString(m_csNetworkcardEnabled, m_AdministratorDef.AllowNICToWakeup.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                #endregion

                #region Workstation Options
                // workstation_option is written when stealth, stay-awake or local wake-up is
                // selected.
                if ((IsAll) || ((((int)EPowerSaveTemplateNodes.StealthMode & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.StealthMode)
                            || (((int)EPowerSaveTemplateNodes.StayAwake & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.StayAwake)
                            || (((int)EPowerSaveTemplateNodes.LocalWakeup & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.LocalWakeup)))
                {
                    writer.WriteStartElement(m_csWorkstationOption);
                    if ((IsAll) || ((int)EPowerSaveTemplateNodes.StealthMode & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.StealthMode)
                    {
                        #region Stealth Mode
                        // Stealth mode nests the tray icon and eco facts elements, which FromXml
                        // reads as separate cases without a flag of their own.
                        writer.WriteStartElement(m_csStealthMode);
                        writer.WriteStartElement(m_csHideSystemTrayIcon); 
                        writer.WriteAttributeString(m_csEnabled, m_AdministratorDef.HideSystemTrayIcon.ToString());
                        writer.WriteEndElement();
                        writer.WriteStartElement(m_csHideEcoFactsMessage); 
                        writer.WriteAttributeString(m_csEnabled, m_AdministratorDef.HideEcoFactsMessage.ToString());
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        #endregion
                    }

                    if ((IsAll) || ((int)EPowerSaveTemplateNodes.StayAwake & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.StayAwake)
                    {
                        #region Stay Awake
                        writer.WriteStartElement(m_csStayAwake);
                        writer.WriteAttributeString(m_csEnabled, m_AdministratorDef.StayAwakeMode.ToString());
                        writer.WriteAttributeString(m_csStayAwakeHours, m_AdministratorDef.StayAwakeHours.ToString());
                        writer.WriteEndElement();
                        #endregion
                    }

                    if ((IsAll) || ((int)EPowerSaveTemplateNodes.LocalWakeup & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.LocalWakeup)
                    {
                        #region Local wakeup
                        writer.WriteStartElement(m_csLocalWakeup);
                        writer.WriteAttributeString(m_csEnabled, m_AdministratorDef.LocalWakeupEnabled.ToString());
                        writer.WriteAttributeString(m_csDeferPowerMgmtHours, m_AdministratorDef.DeferPowerManagementHours.ToString());
                        writer.WriteEndElement();
                        #endregion
                    }

                    writer.WriteEndElement();
                }
                #endregion

                #region Save Open Documents
                if  ((IsAll) || ((int)EPowerSaveTemplateNodes.SaveOpenDocuments & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.SaveOpenDocuments)
                {
                    writer.WriteStartElement(m_csSaveOpenDocuments);
                    writer.WriteAttributeString(m_csEnabled, m_AdministratorDef.SaveOpenDocuments.ToString());
                    writer.WriteAttributeString(m_csLocation, m_AdministratorDef.SaveLocation);
                    writer.WriteAttributeString(m_csNotifyOnceCopySaved, m_AdministratorDef.NotifyUserOnceDocSaved.ToString());
                    writer.WriteEndElement();
                }
                #endregion

                #region Exceptions
                if ((IsAll) || ((int)EPowerSaveTemplateNodes.DeepFreezeCompatibility & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.DeepFreezeCompatibility)
                {
                    writer.WriteStartElement(m_csExceptions);
                    // DeepFreeze stays open around the two maintenance elements, so the reader's
                    // loop ends at its closing tag after both have been read.
                    writer.WriteStartElement(m_csDeepFreeze);
                    writer.WriteAttributeString(m_csExceptionEnabled, m_DFException.DeepFreezeExceptionEnabled.ToString());
                    writer.WriteStartElement(m_csNoShutdownInMaintenance);
                    writer.WriteAttributeString(m_csEnabled, m_DFException.NoShutdownInMaintenanceMode.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement(m_csNoShutdownIfMaintenanceScheduled);
                    writer.WriteAttributeString(m_csEnabled, m_DFException.NoShutdownIfMaintenanceModeScheduled.ToString());
                    writer.WriteAttributeString(m_csHourInAdvance, m_DFException.MaxAllowedTimeUntilMaintenanceHours.ToString());
                    writer.WriteAttributeString(m_csDfInfoLifetimeMinutes, m_DFException.DfInfoLifetimeMinutes.ToString());
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                #endregion

                #region License Key
                if ((IsAll) || ((int)EPowerSaveTemplateNodes.About & (int)SelectedNodesBitFlags) == (int)EPowerSaveTemplateNodes.About)
                {
                    writer.WriteStartElement(m_csLicensekey);
                    // Type and expiry are written empty, so a non-import read gives Unmanaged and
                    // an empty expiry, and an import sets type None.
                    writer.WriteAttributeString(m_csLicenseType, "");

                    String sEncKey = "";
                    string temp=m_AdministratorDef.LicenseKey;
                    // The key is encrypted only for exports and only when encryption succeeds;
                    // otherwise it is written as held.
                    if (bExport && MsiHelper.EncryptString(temp, out sEncKey))
                    {
                        temp = sEncKey;
                    }

                    writer.WriteAttributeString(m_csValue, temp);
                    writer.WriteAttributeString(m_csExpiryDate, "");
                    writer.WriteEndElement();
                }
                #endregion
                
                // Closes the root powersave_configuration element.
                writer.WriteEndElement();                
            }
            finally
            {
                // last, so that everything done already with no exceptions thrown will always be written to XML doc file                
                writer.Flush();
                // Closing ends the output, so ToXmlString can read the StringBuilder and
                // ToXmlFile's own Close finds the writer already closed.
                writer.Close();
            }
        }

        /// <summary>
        /// Writes one programs_group element per group with its name and enabled flag, and inside
        /// it one program element per program with the name as text; ReadProgramGroup reads this
        /// same layout.
        /// </summary>
        private void WriteProgramGroups(XmlWriter writer, ProgramGroupsDef programGroupsDef)
        {
            List<ProgramGroup> vProgGroup = programGroupsDef.GetVector();

            for (int j = 0; j < vProgGroup.Count; j++)
            {
                ProgramGroup progGrp = vProgGroup[j];
                writer.WriteStartElement(m_csProgramsGroup);
                writer.WriteAttributeString(m_csName, progGrp.GroupName);
                writer.WriteAttributeString(m_csEnabled, progGrp.Enabled.ToString());

                int nProgram;
                ProgramEnabled progEnabled;
                for (nProgram = 0; nProgram < progGrp.Programs.Count; nProgram++)
                {
                    progEnabled = progGrp.Programs[nProgram];
                    writer.WriteStartElement(m_csProgram);
                    writer.WriteAttributeString(m_csEnabled, progEnabled.Enabled.ToString());
                    // The program name is written as element text, which the reader picks up with
                    // one Read after the enabled attribute.
                    writer.WriteValue(progEnabled.ProgramName.ToString());
                    writer.WriteEndElement();
                }                
                writer.WriteEndElement();
            }
        }
        
        /// <summary>
        /// Reads forward until the end of a critical or non-critical section, or, for older files,
        /// until a groups node, and returns the group it last started, or null if none appeared.
        /// The reader is advanced in place, so the caller continues after the section.
        /// </summary>
        private ProgramGroup ReadProgramGroup(ref XmlReader reader, bool bOlderVersion)
        {
            ProgramGroup ProgroupResult = null;

            // Returns null when the document ends before any programs_group is found.
            while (reader.Read())
            {
                //Reads in group name and status
                if (reader.NodeType == XmlNodeType.Element && reader.Name == m_csProgramsGroup)
                {
                    // The move results are not checked, so name and enabled are expected on every
                    // programs_group.
                    reader.MoveToAttribute(m_csName);
                    String csName = reader.Value;
                    reader.MoveToAttribute(m_csEnabled);
                    bool bEnabled = XmlConvert.ToBoolean(reader.Value.ToLower());

                    ProgroupResult = new ProgramGroup(csName, bEnabled);
                                        
                    // Moves back from the attribute to the element, because IsEmptyElement tells
                    // nothing while the reader sits on an attribute.
                    reader.MoveToElement();
                    // If the program group element is not empty, read in its programs
                    if (!reader.IsEmptyElement)
                    {                        
                        reader.Read();
                        // Program nodes are read until the programs_group end tag, or a groups
                        // node in old files, comes up.
                        while ((reader.Name != m_csProgramsGroup) && (reader.Name != m_csGroups))
                        {
                            //Reads in program status and name
                            if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                // End tags inside the group, such as those closing each program,
                                // are stepped over.
                                reader.Read();                                
                            }
                            else
                            {
                                if (reader.NodeType == XmlNodeType.Element && reader.Name == m_csProgram)
                                {
                                    reader.MoveToAttribute(m_csEnabled);
                                    bool eEnabled = XmlConvert.ToBoolean(reader.Value.ToLower());
                                    // One Read moves from the enabled attribute to the text node
                                    // that holds the program name.
                                    reader.Read();
                                    String csProgramName = reader.Value;
                                    ProgramEnabled prog = new ProgramEnabled(csProgramName, eEnabled);

                                    if (ProgroupResult != null)
                                    {
                                        ProgroupResult.Programs.Add(prog);
                                    }
                                }

                                // Moves on from the name text or from an element that isn't a
                                // program, so the loop makes progress on every pass.
                                reader.Read();
                            }
                        }
                    }
                }
                else if ((reader.NodeType == XmlNodeType.EndElement && (reader.Name == m_csCriticalApplications || reader.Name == m_csNonCriticalApplications)) ||
                         (bOlderVersion && reader.Name == m_csGroups))
                {
                    // The end of the section, or a groups node in older files, ends the read and
                    // leaves the reader there for the caller.
                    break;
                }
            }
            // Null when no programs_group was met before the stop condition or the document end.
            return ProgroupResult;
        }        
        #endregion      
    }  
}
