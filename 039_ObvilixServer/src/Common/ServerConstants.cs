/*
 * Central store of the server's fixed names, defaults and derived paths. Const members hold file
 * names, ports, database names and default settings. Static properties build full paths by joining
 * the machine-wide common application data folder with ApplicationDataDir or ProductDataDir, and
 * read version and product data from the executing assembly by reflection on each access. Static
 * TimeSpan and int fields hold defaults for remote actions, alerts and scheduling. Most path
 * properties build on ServerConfigPath or the same folder prefix, so changing ApplicationDataDir
 * moves them together.
 */
using System.IO;
using System;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Reflection;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Common
{
	public static class ServerConstants
	{
        #region Directories
        /// <summary>
        /// Both directory constants begin and end with a backslash, so they are concatenated
        /// straight onto the common application data folder, and file names are appended with no
        /// separator of their own.
        /// </summary>
        public const string ProductDataDir = "\\Obvilix\\Obvilix Core 3\\Data\\";
        public const string ApplicationDataDir = "\\Obvilix\\Obvilix Core 3\\Server\\";
        public const string ServerConfigFilename = "ServerConfig.xml";
        public const string BackupServerConfigFilename = "BackupServerConfig.xml";
        public const string UserGroupsFileName = "UserGroups.bin";
        public const string ConfigActionBehaviourFileName = "ActionBehaviour.bin";
        public const string LoadinConfigurationFile = "loadinConfig.bin";
        public const string UpgradeDirName = "Upgrade";
        public const string CoreConsoleDataFilename = "CoreConsoleData.xml";
        public const string AutoInstallDirName = "AutoInstall";
        public const string AutoInstallErrorDirName = "AutoInstallError";
        public const string UpdateManagerMutexName = "Obvilix.Server.Common.UpdateManagerMutex";
        public const string neighbourhoodGroupsFileName = "NeighbourhoodGroups.bin";
        public const string ldapGroupsFileName = "LDAPGroups.bin";
        #endregion

        /// <summary>
        /// Read from the assembly that contains this class on every access; Version.ToString gives
        /// all four parts, major.minor.build.revision.
        /// </summary>
        public static string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public static VersionNumber AssemblyVersionNumber
        {
            get
            {
                // Wraps the same assembly version in a VersionNumber, building a new instance on
                // each read.
                return new VersionNumber(Assembly.GetExecutingAssembly().GetName().Version);
            }
        }

        public static string AssemblyProduct
        {
            get
            {
                object[] objs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // An assembly without an AssemblyProductAttribute yields an empty string rather
                // than null.
                if (objs.Length == 0)
                {
                    return string.Empty;
                }
                else
                {
                    return ((AssemblyProductAttribute)objs[0]).Product;
                }
            }
        }

        /// <summary>
        /// Returns the same value as AssemblyVersionNumber, the server assembly's own version.
        /// </summary>
        public static VersionNumber MinimumConsoleVersion
        {
            get
            {
                return new VersionNumber(Assembly.GetExecutingAssembly().GetName().Version);
            }
        }

        /// <summary>
        /// Ten minutes; a new TimeSpan is built on each read.
        /// </summary>
        public static TimeSpan DefaultWcfSecureBindingMaxClockSkew
        {
            get
            {
                return new TimeSpan(0, 10, 0);
            }
        }
		
        #region Core Ports & Web Constants
        /// <summary>
        /// Const values are copied into calling assemblies at compile time, so changing any const
        /// here needs those assemblies rebuilt as well.
        /// </summary>
        public const int DefaultServicePortNumber = 7753;
        public const int DefaultEventReceiverSvcPort = 7752;
        public const int DefaultSoapOutgoingPort = 7751;

        public const int ServiceRecoveryRestarts = 10;
        #endregion

        #region Default Sql Config Constants

        public const string DefaultDataStoreSqlServerHostName = @"";
        public const string DefaultDataStoreSqlServerInstanceName = "";
        public const bool DefaultDataStoreUseSqlAuthentication = false;
        public const string DefaultDataStoreSqlServerLoginUserId = "";
        public const string DefaultDataStoreSqlServerLoginPassword = "";
        /// <summary>
        /// 360 seconds is six minutes.
        /// </summary>
        public const int DefaultSqlCommandTimeoutSeconds = 360;
        public const int DefaultSqlCmdTimeoutWhenPopulatingLogEventsCache = 5400; // 90 minutes
        public const bool DefaultUpgradeLogEventsTableToAllowNullsForXmlGuid = false;

        public const string DefaultDataStoreSqlServerMasterKeyPw = @"MASTER_KEY_PASSWORD_PLACEHOLDER";
        public const string SecurityDatabaseName = "FCCMembership";
        public const string CoreDatabaseName = "ObvilixCore";
        public const string ReportingDatabaseName = "ObvilixCoreReporting";
        public const string Fcc24DatabaseName = "ObvilixEnterpriseDatabase";
        public const double CoreDatabaseDataFileGrowthKb = 102400; // 100 MB = 102400 KB
        
        public const string CLRFCCReportingKeyLogin = "CLRFCCReportingKeyLogin";
        public const string CLRObvilixCoreDBKey = "CLRObvilixCoreDBKey";
        public const string CLRObvilixCoreDBKeyLogin = "CLRObvilixCoreDBKeyLogin";
        
        #endregion

        /// <summary>
        /// The Global\ prefix follows the Windows convention for a kernel object name visible
        /// across all sessions.
        /// </summary>
        public const string TriggerScheduledTaskEventName = "Global\\F8F637AA-DE7A-4e74-BB15-78C766493FF0";
        public const string ScheduledTasksFilename = "ScheduleTaskIds.txt";

        /// <summary>
        /// Example: a location of C:\Server\Bin gives "C:\Server\Bin\"; a directory already ending
        /// in \ or / is returned as is, so callers can append a file name directly.
        /// </summary>
        public static string GetExecutionDir()
        {
            string loc = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            char c = loc[loc.Length - 1];
            if (c == '\\' || c == '/')
                return loc;
            return loc + Path.DirectorySeparatorChar;
        }
        #region Web Console Constants
        public const string WebSiteName = @"ObvilixWebSiteV30";
        public const string WolPath = @"\ObvilixCoreWebConsole\Wol";

        public const string AppPool = "ObvilixCoreWebConsole";
        public const string WakeupApiServiceAppPool = "ObvilixWakeupApiService";
        public const string FarWebConsoleAlias = "ObvilixCoreWebConsole";
        public const string FarWakeupApiServiceAlias = "WakeupApi";
        public const string FarWebWOLServiceName = "WakeupApi";
        public const string WakeupApiPath = @"\WakeupApi";
        public const string WolAlias = @"Wol";
        public const string BindingProtocol = "http";
        public const string BindingIPAdr = "*";

        public static string ScheduledTasksFilepath
        {
            get
            {
                // Joined without separators because ApplicationDataDir already ends in a
                // backslash.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + ApplicationDataDir + ScheduledTasksFilename;
            }
        }

        public static string WebSitePhysicalPath
        {
            get
            {
                // Unlike ServerConfigPath, this folder path has no trailing separator, so the
                // properties below add "\" before each sub-folder name.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + ApplicationDataDir + WebSiteName;
            }
        }

        public static string FarWebConsoleDirectoryPhysicalPath
        {
            get
            {
                // Sits under WebSitePhysicalPath; the Wol folder in WolDirectoryPhysicalPath is
                // nested one level further inside it.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + ApplicationDataDir + WebSiteName + @"\" + FarWebConsoleAlias;
            }
        }

        public static string FarWebWOLServiceDirectoryPhysicalPath
        {
            get
            {
                // FarWebWOLServiceName and FarWakeupApiServiceAlias hold the same text, so this
                // folder name matches that alias.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + ApplicationDataDir + WebSiteName + @"\" + FarWebWOLServiceName;
            }
        }
        public static string WolDirectoryPhysicalPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + ApplicationDataDir + WebSiteName + @"\" + FarWebConsoleAlias + @"\" + WolAlias;
            }
        }
        public static string LoadinConfigurationPath
        {
            get
            {
                // Ends with a backslash, so file names can be appended directly.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + ApplicationDataDir + "loadins\\";
            }
        }
        public static string FileManagerPersistentStore
        {
            get
            {
                return ServerConfigPath + Path.DirectorySeparatorChar + "fileManager.bin";
            }
        }

        public const string AnonWebUserName = "Obvilix Web WOL";

        public const string NetworkDiscoveryUserName = "ObvilixCoreNetEnum";
        #endregion

        public static string DefaultServerGuid = "00000000-0000-0000-0000-000000000000";

        public static string ProductDataPath
        {
            // Built like ServerConfigPath but with ProductDataDir, giving the Data folder beside
            // the Server folder.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + ServerConstants.ProductDataDir; }
        }

        public static string BackupDataFolder
        {
            get
            {
                // ServerConfigPath already ends in a backslash, so this gives a Backup sub-folder
                // that also ends in one.
                return ServerConstants.ServerConfigPath + @"Backup\";
            }
        }

        public static string ServerConfigPath
        {
            get 
            {
                // Read from the environment on each access, so every derived path follows the
                // machine's common application data location.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + ServerConstants.ApplicationDataDir;
            }
        }

        public static string StoredProceduresFileName
        {
            get
            {
                return "StoredProcedures.dll";
            }
        }

        public static string StoredProceduresFilepath
        {
            // The result of SnapinDllExecutionDir is joined to the file name directly, with no
            // separator inserted here.
            get { return Console.Common.ConsoleConstants.SnapinDllExecutionDir() + StoredProceduresFileName; }
        }

        public static string LegacyStoredProceduresFileName
        {
            get
            {
                return "LegacyStoredProcedures.dll";
            }
        }

        public static string LegacyStoredProceduresFilepath
        {
            get { return Console.Common.ConsoleConstants.SnapinDllExecutionDir() + LegacyStoredProceduresFileName; }
        }

        public static string CoreConsoleDataFilePath
        {
            // Places CoreConsoleData.xml directly inside the server config folder.
            get { return ServerConfigPath + CoreConsoleDataFilename; }
        }

        /// <summary>
        /// The spaces inside these literals are part of the values, so any code that builds or
        /// matches these strings depends on them.
        /// </summary>
        public static string ScheduledTaskStringGuid = "TaskGuid: ";
        public static string ScheduledTaskStringTimeTicksUtc = " Ticks(UTC): ";

        public static string ScheduledTaskGuidToken = "/guid";
        public static string MisfiredTaskGuidToken = "/misfiredguid";
        public static string ExpectedFireTimeToken = "/ExpectedFireTime:";

        /// <summary>
        /// These static fields, unlike the consts, are read at run time and can be reassigned by
        /// any code in the process, changing the default for every later reader.
        /// </summary>
        public static TimeSpan DefaultScheduledTaskActivationTimeWindow = new TimeSpan(0, 0, 30);
        /// <summary>
        /// Holds one minute as a TimeSpan.
        /// </summary>
        public static TimeSpan DefaultAlertsEmailThrottleMS = new TimeSpan(0, 1, 0);

        public const string DefaultCoreAnalyticsURL = "http://updates.example/req/FCCRedirector.aspx?id=772";
        public const string CoreAnalyticsHeader = "x-farccauth:ANALYTICS_AUTH_TOKEN_PLACEHOLDER";

        #region Timeout constants for remote actions
        /// <summary>
        /// Read with the matching polling value, 15 minutes at 20 seconds gives 45 polls, and 5
        /// minutes at 20 seconds gives 15.
        /// </summary>
        public static TimeSpan DefaultInstallTimeout = new TimeSpan(0, 15, 0);
        public static TimeSpan DefaultInstallPolling = new TimeSpan(0, 0, 20);
        public static TimeSpan DefaultUpgradeTimeout = new TimeSpan(0, 15, 0);
        public static TimeSpan DefaultUpgradePolling = new TimeSpan(0, 0, 20);
        public static TimeSpan DefaultUninstallTimeout = new TimeSpan(0, 5, 0);
        public static TimeSpan DefaultUninstallPolling = new TimeSpan(0, 0, 20);
        /// <summary>
        /// One minute.
        /// </summary>
        public static TimeSpan DefaultUninstallFailureTimeout = new TimeSpan(0, 1, 0);
        public static TimeSpan DefaultTakeOverTimeout = new TimeSpan(0, 5, 0);
        public static TimeSpan DefaultTakeOverPolling = new TimeSpan(0, 0, 20);
        public static TimeSpan DefaultChangeServerTimeout = new TimeSpan(0, 5, 0);
        public static TimeSpan DefaultChangeServerPolling = new TimeSpan(0, 0, 20);
        public static int DefaultRemoteLaunchMaxParallelThreads = 50;
        #endregion

        #region Auto Refresh Wks Status Constants

        /// <summary>
        /// Three minutes here and five minutes on the next line.
        /// </summary>
        public static TimeSpan DefaultThresholdForAutoRefreshWksStatus = TimeSpan.FromMinutes(3);
        public static TimeSpan DefaultThresholdForRefreshWksStatusBasedOnLastEventOrStatusUpdate = TimeSpan.FromMinutes(5);

        #endregion

        public const int DefaultRDBExpiryDays = 90;
        public const bool DefaultAlertsEnabled = true;
        public const bool DefaultEnableAlertsUserInterface = true;
        public const int DefaultODBExpiryDays = 7;
        public const string DefaultAlertsFileLocation = @"ScheduledAlerts.bin";
        
        #region Alerts Default Config values
        public const bool DefaultEnableEmailNotification = false;
        /// <summary>
        /// Six hours.
        /// </summary>
        public static TimeSpan DefaultSqlExpressNearCapacityDetectFrequency = new TimeSpan(6, 0, 0);

        // 24 hours = 1 day 
        public static TimeSpan DefaultSqlExpressNearCapacityAlertPollingInterval = new TimeSpan(1, 0, 0, 0);
        public static TimeSpan DefaultLowDiskSpaceAlertPollingInterval = new TimeSpan(1, 0, 0, 0);

        // 24 hours = 1 day 
        public static TimeSpan DefaultEmailFailureAlertSceduleTime = new TimeSpan(1, 0, 0, 0);
        /// <summary>
        /// 60000 ms is one minute.
        /// </summary>
        public const int DefaultWorkstationEtlMinimumFrequencyMs = 60000;
        public const int DefaultMaxChunkSizeForBulkETL = 250;
        #endregion


        public const int MinNotificationPollingIntervalSeconds = 1;
        /// <summary>
        /// 120 seconds is two minutes; the minimum above is one second.
        /// </summary>
        public const int DefaultNotificationPollingIntervalSeconds = 120;
        /// <summary>
        /// Percentages out of 100.
        /// </summary>
        public const int DefaultAllowedMaxDiskUsagePercent = 90;
        public const int DefaultAllowedMaxCapacityOfExpressDatabaseInPercent = 90;

        public const bool DefaultUseNetExeAsBackupToWNetOpenEnum = false;
    }

}
