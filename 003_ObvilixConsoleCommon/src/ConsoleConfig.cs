/*
 * Holds the console's settings as process-wide static fields, with defaults set in code, loaded
 * from an XML file under the common application data folder and recorded under an HKLM registry
 * value. Initialize must run before anything else. It sets the defaults, makes sure the registry
 * value, the config file and the local web resources exist, then reads the file; the guarded
 * accessors throw until it finishes. Most accessors take one shared lock, and most setters rewrite
 * the whole file through ToXml, so a change is saved as soon as it is made. The saved push-agent
 * password is kept DPAPI-encrypted in the file, while EncryptData/DecryptData offer a separate
 * password-based Rijndael round trip.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Globalization;
using Microsoft.Win32;
using Obvilix.Core;


namespace Obvilix.Console.Common
{
	/// <summary>
	/// Static-only holder: every member is static, so there is one configuration per process,
	/// shared by all threads and guarded by syncObj.
	/// </summary>
	public class ConsoleConfig
   {
      /// <summary>
      /// Set to true only as the last step of Initialize, after the file has been read, so a failed
      /// read leaves it false and EnsureInitDone keeps throwing.
      /// </summary>
      private static bool m_bInitDone = false;
      /// <summary>
      /// Lock shared by Initialize and the accessors. C# lock is re-entrant, so a setter can call
      /// ToXml, and CreatedAccountSidAdd can call the CreatedAccountSIDs property, while already
      /// holding it.
      /// </summary>
      static private object syncObj = new object();
      static private object watcherSyncObj = new object();
      /// <summary>
      /// Created first in Initialize, because EnsureUserConfigRegKeyAndFileExist, FromXml and the
      /// encryption helpers report through it.
      /// </summary>
      private static Tracing m_tracer;

      /// <summary>
      /// Its default comes only from this initializer; SetupDefaultValues does not reset it.
      /// </summary>
      static private bool m_IgnoreDefaultMailClientReg = false;
      /// <summary>
      /// Defaults to true here; SetupDefaultValues leaves it alone, so only the file or the setter
      /// changes it.
      /// </summary>
      static private bool m_bShowIE6VersionNagDlg = true;
      static private string m_WksInstallDir = null;
      /// <summary>
      /// Filled from the SID elements of the config file; FromXml clears it when it meets the
      /// CreatedAccountSIDs element, so a re-read does not append duplicates.
      /// </summary>
      static private List<string> m_CreatedAccountSIDs = new List<string>();
      static private DateTime m_TrialExpiryDate = new DateTime(0);
      static private string m_WOLReminderFilePath;
      /// <summary>
      /// Constant returned by the Signature property.
      /// </summary>
      private const string m_signature = "Obvilix PWS";
      private const string appDataDir = "Application Data";

      /// <summary>
      /// Always ends in a backslash, so file and folder names are appended to it directly.
      /// </summary>
      static private string m_ConsoleDataDir;
      /// <summary>
      /// Starts as ConsoleConfig.xml under the console data dir; EnsureUserConfigRegKeyAndFileExist
      /// can replace it with the path stored in the registry.
      /// </summary>
      static private string m_ConfigFilepath;
      static private string m_ReportXsltFullFilePath;
      static private string m_ReportsDir;
      static private bool m_bAutoCheckForUpdates;
      static private bool m_bDisplayUserNameInConnectionLabel;
      static private bool m_bDisplayServerPortInConnectionLabel;
      static private bool m_ShowDialogsViaConsole;
      static private bool m_bSkipWksGuidCheck;
      static private int m_minNumLoadinsForAutoProductSubmenus;
      static private bool m_bAutoRediscoverNetworkNeighboursOnStartup;
      static private bool m_bAutoRecursivelyDiscoverNetworkNeighbours;
      static private int m_EnumSqlServersGuiTimeoutSeconds;
      static private bool m_DisableNewFeaturesDialog;
      static private bool m_EnableWorkstationViewRefresh;
      static private int m_DelayBetweenSynchronizeNotification;
      static private bool m_ShowLoadinOwnedTasks;
      static private bool m_EnableMultiServerAlertReportAction;
      static private int m_WorkstationCachingInitialBuildChunkSize;
      static private bool m_HideWorkstationStatusRefreshTask;
      static private bool m_RemoteConnectByName;
      /// <summary>
      /// Kept as a TimeSpan but stored in the file as whole minutes, in the
      /// LocalSubnetsUpdateFreqMin element.
      /// </summary>
      static private TimeSpan m_maxLocalSubnetsUpdateFreq;
      static private TimeSpan m_wolRelayCacheStaleTimeout;
      /// <summary>
      /// Filled field by field from ConsoleConstants in SetupDefaultValues and overridden by the
      /// Wol* elements of the file; WolConfigParameters returns it.
      /// </summary>
      static private SWolConfig m_CurrWolConfigParams;
      static private int m_MinimumTimeBetweenDatabaseNotificationsMS;
      static private SGarteLixXmlRequestSettings m_GarteLixXmlRequestSettings;
      static private bool m_bRunWorkstationCullThread;
      static private int m_MaxAutoReconnectAttempts;
      static private int m_DelayBetweenAutoReconnectMS;
      static private int m_MmcInternalCleanupTimeMS;

      /// <summary>
      /// Invariant culture for every number and bool written or parsed, so the file reads the same
      /// whatever the user's locale is.
      /// </summary>
      static private CultureInfo m_xmlCulture = CultureInfo.InvariantCulture;

      /// <summary>
      /// When this is false, ToXml blanks the four credential fields below in memory as well as in
      /// the file.
      /// </summary>
      static private bool m_pushAgent_Credentials_SaveWksCredentials = false;
      static private ConnectionType m_pushAgent_Credentials_ConnectionType = ConnectionType.Default;
      static private string m_pushAgent_Credentials_Domain = null;
      static private string m_pushAgent_Credentials_Username = null;
      /// <summary>
      /// Held in memory as plain text; only the copy written to the file is encrypted, through
      /// EncryptString_Base64.
      /// </summary>
      static private string m_pushAgent_Credentials_Password = null;
      private static EAlertsIndexingStyle m_alertsIndexingStyle = EAlertsIndexingStyle.ByDate;

      /// <summary>
      /// SetupDefaultValues sets this and the next field to empty strings, so after Initialize they
      /// are non-null unless a setter assigns null.
      /// </summary>
      private static string m_previousRemoteLaunchFilePath = null;
      private static string m_previousRemoteLaunchArgumentsToUse = null;

      /// <summary>
      /// Its ASCII bytes are the optional entropy passed to ProtectedData.Protect and Unprotect.
      /// Changing the returned text makes every stored EncryptedPassword undecryptable, and
      /// DecryptString_Base64 would then hand back an empty password.
      /// </summary>
      private static string HardcodedRandomlyGeneratedString
      {
         get
         {
            /*
             * This hardcoded string, plus the "DataProtectionScope.LocalMachine" below,
             * allows data to be encrypted in a way that can't be decrypted by other machine/accounts.
             */
            return "ENTROPY_PLACEHOLDER";
         }
      }

      /// <summary>
      /// Second input to ProtectedData together with the entropy above. A stored password can only
      /// be decrypted with the same scope it was encrypted with.
      /// </summary>
      private static DataProtectionScope ProtectionScope
      {
         get
         {
            /*
             * This is another parameter that determines what data can be decrypted by what other machine/accounts.  Using
             * DataProtectionScope.LocalMachine, it means that any process/account can decrypt data, as long as it's on the same
             * machine.
             */
            return DataProtectionScope.LocalMachine;
         }
      }

      /// <summary>
      /// Reads the version of the assembly that contains this class, through GetExecutingAssembly,
      /// not of the calling program.
      /// </summary>
      public static string AssemblyVersion
      {
         get
         {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
         }
      }

      /// <summary>
      /// Returns an empty string when the assembly carries no AssemblyCompany attribute, rather
      /// than throwing; AssemblyProduct and AssemblyCopyright follow the same pattern.
      /// </summary>
      public static string AssemblyCompany
      {
         get
         {
            object[] companyAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            if (companyAttributes.Length == 0)
            {
               return "";
            }
            return ((AssemblyCompanyAttribute)companyAttributes[0]).Company;
         }
      }

      public static string AssemblyProduct
      {
         get
         {
            object[] productAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (productAttributes.Length == 0)
            {
               return "";
            }
            return ((AssemblyProductAttribute)productAttributes[0]).Product;
         }
      }

      public static string AssemblyCopyright
      {
         get
         {
            object[] copyrightAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (copyrightAttributes.Length == 0)
            {
               return "";
            }
            return ((AssemblyCopyrightAttribute)copyrightAttributes[0]).Copyright;
         }
      }

      /// <summary>
      /// Returns the path actually used for reading and writing, which may have been taken from the
      /// registry during Initialize.
      /// </summary>
      public static string ConfigFilename
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_ConfigFilepath;
            }
         }
      }

      /// <summary>
      /// Skips EnsureInitDone. Before Initialize m_ConsoleDataDir is null, and string concatenation
      /// treats null as empty, so the result is just the bare file name.
      /// </summary>
      public static string DefaultCustomGroupsFile
      {
         get
         {
            return m_ConsoleDataDir + "UserDefinedGroups.bin2";
         }
      }

      /// <summary>
      /// Setting it saves immediately; FromXml reads it back from the WOLReminderFile element.
      /// </summary>
      public static string WOLReminderFile
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_WOLReminderFilePath;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_WOLReminderFilePath = value;
               ToXml();
            }
         }
      }

      /// <summary>
      /// Built from the per-user local application data folder, unlike the other paths here, which
      /// live under common application data. The private setter has an empty body, so assigning to
      /// it has no effect.
      /// </summary>
      public static string CoreServerConnectionsFile
      {
         get
         {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Obvilix\Obvilix Core 3\Console\CoreServers.bin";
         }
         private set
         {
         }
      }

      /// <summary>
      /// Used during Initialize, before m_bInitDone is set, which is why it and the two properties
      /// below skip the init check.
      /// </summary>
      private static string LocalWebPagesDir_NoInitCheck
      {
         get
         {
            return m_ConsoleDataDir + @"Webs\";
         }
      }

      private static string LocalHtmlIntroPageUri_NoInitCheck
      {
         get
         {
            return LocalWebPagesDir_NoInitCheck + @"ConsoleWelcome.htm";
         }
      }

      private static string WebHtmlIntroPageUri_NoInitCheck
      {
         get
         {
            return LocalWebPagesDir_NoInitCheck + @"ObvilixLabsWelcome.htm";
         }
      }

      /// <summary>
      /// Guard used by almost every accessor; it throws a plain Exception, not ConsoleException.
      /// </summary>
      private static void EnsureInitDone()
      {
         if (m_bInitDone == false)
         {
            throw new Exception("Init not done in ConsoleConfig");
         }
      }

      /// <summary>
      /// Returns or sets the folder where the reports (from workstations) will be saved to
      /// </summary>
      public static string ReportsDir
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_ReportsDir;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               // Normalises the folder so file names can be appended directly: "D:\Reports"
               // becomes "D:\Reports\". An empty value is kept as it is and only a warning is
               // traced.
               m_ReportsDir = AddTrailingSlashToFolderPath(value);
               ToXml();
            }
         }
      }

      /// <summary>
      /// Stays null until set. It is not among the elements ToXml writes or FromXml reads, so its
      /// value lasts only for the life of the process.
      /// </summary>
      public static string ReportXsltFullFilePath
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_ReportXsltFullFilePath;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_ReportXsltFullFilePath = value;
               ToXml();
            }
         }
      }

      /// <summary>
      /// Null until the file or the setter supplies it. A null is written as an empty attribute, so
      /// after a reload it comes back as an empty string, not null.
      /// </summary>
      public static string WorkstationInstallDir
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_WksInstallDir;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_WksInstallDir = value;
               ToXml();
            }
         }
      }

      public static bool AutoCheckForUpdates
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_bAutoCheckForUpdates;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_bAutoCheckForUpdates = value;
               ToXml();
            }
         }
      }

      public static bool DisplayUserNameInConnectionLabel
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_bDisplayUserNameInConnectionLabel;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_bDisplayUserNameInConnectionLabel = value;
               ToXml();
            }
         }
      }

      public static bool DisplayServerPortInConnectionLabel
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_bDisplayServerPortInConnectionLabel;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_bDisplayServerPortInConnectionLabel = value;
               ToXml();
            }
         }
      }

      public static bool ShowIE6VersionNagDlg
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_bShowIE6VersionNagDlg;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_bShowIE6VersionNagDlg = value;
               ToXml();
            }
         }
      }

      /// <summary>
      /// Read-only here; it can only be changed by editing the
      /// AutoRediscoverNetworkNeighboursOnStartup element in the file.
      /// </summary>
      public static bool AutoRediscoverNetworkNeighboursOnStartup
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_bAutoRediscoverNetworkNeighboursOnStartup;
            }
         }
      }

      /// <summary>
      /// Defaults to false in SetupDefaultValues and, like the property above, has no setter.
      /// </summary>
      public static bool AutoRecursivelyDiscoverNetworkNeighbours
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_bAutoRecursivelyDiscoverNetworkNeighbours;
            }
         }
      }

      public static bool DisableNewFeaturesDialog
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_DisableNewFeaturesDialog;
            }
         }
         set
         {
            EnsureInitDone();
            m_DisableNewFeaturesDialog = value;
            ToXml();
         }
      }

      public static bool EnableWorkstationViewRefresh
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_EnableWorkstationViewRefresh;
            }
         }
         set
         {
            EnsureInitDone();
            m_EnableWorkstationViewRefresh = value;
            ToXml();
         }
      }

      /// <summary>
      /// Defaults to 200 and is stored in the DelayBetweenSynchronizeNotification element.
      /// </summary>
      public static int DelayBetweenSynchronizeNotification
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_DelayBetweenSynchronizeNotification;
            }
         }
         set
         {
            EnsureInitDone();
            m_DelayBetweenSynchronizeNotification = value;
            ToXml();
         }
      }

      public static bool ShowLoadinOwnedTasks
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_ShowLoadinOwnedTasks;
            }
         }
         set
         {
            EnsureInitDone();
            m_ShowLoadinOwnedTasks = value;
            ToXml();
         }
      }

      /// <summary>
      /// This allows clients multiple connections to the same server.  The new connection will be forked off of the
      /// existing connection.  Console UI will change immensely, from allowing the user to specify multiple servers
      /// for MRI, to moving all CFX stuff to ws/group level.  Possibly other changes could be triggered by this as well.
      /// This used to be called EnableMultiViewLibraryEditor.
      /// </summary>
      public static bool EnableMultipleConnectionsToOneServer
      {
         get;
         private set;
      }


      /// <summary>
      /// This allows users to report on alerts from multiple servers, instead of just the focused server.
      /// Allows bulk wizard to report on data from multiple servers.  Also triggers "Globalized" UI (Console configurations,
      /// console query results, etc based upon multiple servers). 
      /// 2009/07/10 - The MMC was pretty much completely removed -- this paramater was shuttled off into obselete-land at that
      /// point, since if we're not MMC, we're all multi view anyway.
      /// </summary>
      [Obsolete("This property is obsolete, and should not be used.  It will not be saved in the config file, and the value will always default to \"true\".")]
      public static bool EnableMultiServerAlertReportAction
      {
         // The backing field is set to true by SetupDefaultValues. FromXml parses the matching
         // element but throws the value away, and ToXml never writes it, so this stays true unless
         // code assigns it.
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_EnableMultiServerAlertReportAction;
            }
         }
         set
         {
            EnsureInitDone();
            // Changes only the in-memory value; nothing is written to the file.
            m_EnableMultiServerAlertReportAction = value;
         }
      }

      /// <summary>
      /// When DataStore has to build a cache of WorkstationAttributes (in response to a cache refresh request),
      /// how many attribute entries should it create per write?  The bigger this number, the larger the exclusive write
      /// lock placed on the cache (whereby no other thread in DataStore (*ALL* of DataStore, not just the cache) can do
      /// anything), and so it makes sense to keep this at a manageable size as well
      /// </summary>
      public static int WorkstationCachingInitialBuildChunkSize
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_WorkstationCachingInitialBuildChunkSize;
            }
         }
         // The setter does not call ToXml itself, but the new value is written the next time any
         // other setter or Save rewrites the file.
         set
         {
            EnsureInitDone();
            m_WorkstationCachingInitialBuildChunkSize = value;
         }
      }

      public static bool HideWorkstationStatusRefreshTask
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_HideWorkstationStatusRefreshTask;
            }
         }
      }

      /// <summary>
      /// Persisted under the ConsoleSettings section; defaults to false.
      /// </summary>
      public static bool RemoteConnectByName
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_RemoteConnectByName;
            }
         }
         set
         {
            EnsureInitDone();
            m_RemoteConnectByName = value;
            ToXml();
         }
      }

      /// <summary>
      /// Returns the constant m_signature; the lock and init check are the only reason this can
      /// throw.
      /// </summary>
      public static string Signature
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_signature;
            }
         }
      }

      public static List<string> CreatedAccountSIDs
      {
         // Re-reads the whole file before returning. Every field present in the file is
         // overwritten, so in-memory changes that were never saved are lost. The list returned is
         // the live field, not a copy.
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               FromXml();
               return m_CreatedAccountSIDs;
            }
         }
         set
         {
            // Replaces the list reference and writes the file, so the SID elements on disk follow
            // the list.
            lock (syncObj)
            {
               EnsureInitDone();
               m_CreatedAccountSIDs = value;
               ToXml();
            }
         }
      }

      public static WorkstationId ConsoleGuid
      {
         // Each call wraps the same fixed GUID in a new WorkstationId.
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return new WorkstationId(new Guid("{2FA56068-B6A2-4763-AD00-6064183902DB}"));
            }
         }
      }

      /// <summary>
      /// Read-only; SetupDefaultValues sets it to false and only the SkipWksGuidCheck element in
      /// the file changes it.
      /// </summary>
      public static bool SkipWksGuidCheck
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_bSkipWksGuidCheck;
            }
         }
      }

      /// <summary>
      /// Holds the WOL techniques, ports, IPs and resend count from SetupDefaultValues and the Wol*
      /// and NumWolResends elements. ToXml writes none of them, so they can only be changed in the
      /// file.
      /// </summary>
      public static SWolConfig WolConfigParameters
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_CurrWolConfigParams;
            }
         }
      }
      
      /// <summary>
      /// If this is true, then we should use MessageBoxEx to display non-critical, non-information messages when possible.
      /// The intention is to provide a way for QA to verify that localization works 'properly' - since the MessageBox class doesn't support
      /// localized buttons, but MessageBoxEx does (and *anybody* in the console should be using MessageBoxEx if they want to display
      /// a messsage box).
      /// </summary>
      public static bool ShowDialogsViaConsole
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_ShowDialogsViaConsole;
            }
         }
      }

      /// <summary>
      /// Threshold used by UseLoadinProductSubmenus. It defaults to 2 and is persisted by the
      /// setter.
      /// </summary>
      public static int MinNumLoadinsForAutoProductSubmenus
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_minNumLoadinsForAutoProductSubmenus;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_minNumLoadinsForAutoProductSubmenus = value;
               ToXml();
            }
         }
      }

      /// <summary>
      /// No lock or init check: before Initialize this returns 0, afterwards the default 60 or the
      /// file's EnumSqlServersGuiTimeout value. The element name differs from the property name.
      /// </summary>
      public static int EnumSqlServersGuiTimeoutSeconds
      {
         get
         {
            return m_EnumSqlServersGuiTimeoutSeconds;
         }
      }

      /// <summary>
      /// Defaults to 3 * 1000 = 3000 and is read-only here.
      /// </summary>
      public static int MinimumTimeBetweenDatabaseNotificationsMS
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_MinimumTimeBetweenDatabaseNotificationsMS;
            }
         }
      }

      /// <summary>
      /// Same path that EnsureUserConfigRegKeyAndFileExist writes the XSLT resource to. There is no
      /// init check, so before Initialize it is a relative name.
      /// </summary>
      public static string HtmlIntroXslTransformUri
      {
         get
         {
            return LocalWebPagesDir_NoInitCheck + @"HtmlIntroPageTransform.xsl";
         }
      }

      /// <summary>
      /// Checks initialisation but does not take the lock.
      /// </summary>
      public static string ConsoleDataDir
      {
         get
         {
            EnsureInitDone();
            return m_ConsoleDataDir;
         }
      }

      public static string LocalWebPagesDir
      {
         get
         {
            EnsureInitDone();
            return LocalWebPagesDir_NoInitCheck;
         }
      }

      public static string LocalHtmlIntroPageUri
      {
         get
         {
            EnsureInitDone();
            return LocalHtmlIntroPageUri_NoInitCheck;
         }
      }

      public static string WebHtmlIntroPageUri
      {
         get
         {
            EnsureInitDone();
            return WebHtmlIntroPageUri_NoInitCheck;
         }
      }

      public static SGarteLixXmlRequestSettings GarteLixXmlRequestSettings
      {
         // The four values come from the ResponseType, TestingCode, EmailForErrors and
         // LanguageOverride elements. ToXml does not write them, and the setter only replaces the
         // in-memory copy, without the lock or the init check.
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_GarteLixXmlRequestSettings;
            }
         }
         set
         {
            m_GarteLixXmlRequestSettings = value;
         }
      }

      public static TimeSpan MaxLocalSubnetsUpdateFreq
      {
         // Defaults to ConsoleConstants.DefaultMaxLocalSubnetsUpdateFreqMin minutes. ToXml stores
         // (int)TotalMinutes, so a value of 90 seconds would be saved, and reloaded, as 1 minute.
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_maxLocalSubnetsUpdateFreq;
            }
         }
      }

      /// <summary>
      /// Stored the same way as MaxLocalSubnetsUpdateFreq, in whole minutes.
      /// </summary>
      public static TimeSpan WolRelayCacheStaleTimeout
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_wolRelayCacheStaleTimeout;
            }
         }
      }

      /// <summary>
      /// Read-only; defaults to false and is stored in the RunWorkstationCullThread element.
      /// </summary>
      public static bool RunWorkstationCullThread
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_bRunWorkstationCullThread;
            }
         }
      }

      /// <summary>
      /// Whether to ignore default mail client registry key on startup
      /// </summary>
      public static bool IgnoreDefaultMailClientReg
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_IgnoreDefaultMailClientReg;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_IgnoreDefaultMailClientReg = value;
               ToXml();
            }
         }
      }

      public static bool PushAgent_SaveWksCredentialsFlag
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_pushAgent_Credentials_SaveWksCredentials;
            }
         }
         // Setting this to false and saving also resets the stored connection type, domain,
         // username and password in memory, because ToXml clears them whenever the flag is false.
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_pushAgent_Credentials_SaveWksCredentials = value;
               ToXml();
            }
         }
      }

      /// <summary>
      /// Written as the enum name and parsed back case-insensitively by
      /// ReadConnectionTypeValueAttribute.
      /// </summary>
      public static ConnectionType SavedPushAgentCredentialsConnectionType
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_pushAgent_Credentials_ConnectionType;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_pushAgent_Credentials_ConnectionType = value;
               ToXml();
            }
         }
      }

      public static string SavedPushAgentCredentialsDomain
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_pushAgent_Credentials_Domain;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_pushAgent_Credentials_Domain = value;
               ToXml();
            }
         }
      }

      public static string SavedPushAgentCredentialsUsername
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_pushAgent_Credentials_Username;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_pushAgent_Credentials_Username = value;
               ToXml();
            }
         }
      }

      public static string PreviousRemoteLaunchFilePath
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_previousRemoteLaunchFilePath;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_previousRemoteLaunchFilePath = value;
               ToXml();
            }
         }
      }

      public static string PreviousRemoteLaunchArgumentsToUse
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_previousRemoteLaunchArgumentsToUse;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_previousRemoteLaunchArgumentsToUse = value;
               ToXml();
            }
         }
      }

      public static string SavedPushAgentCredentialsPassword
      {
         // Returns the decrypted plain-text password loaded from EncryptedPassword, or an empty
         // string if decryption failed.
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_pushAgent_Credentials_Password;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               m_pushAgent_Credentials_Password = value;
               ToXml();
            }
         }
      }

      /// <summary>
      /// Written as the enum member name, for example ByDate, and parsed back case-insensitively.
      /// </summary>
      public static EAlertsIndexingStyle AlertsIndexingStyle
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_alertsIndexingStyle;
            }
         }
         set
         {
            lock (syncObj)
            {
               EnsureInitDone();
               
               m_alertsIndexingStyle = value;
               ToXml();
            }
         }
      }

      /// <summary>
      /// Defaults to 10 and is read-only here.
      /// </summary>
      public static int MaxAutoReconnectAttempts
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_MaxAutoReconnectAttempts;
            }
         }
      }

      /// <summary>
      /// Defaults to 10000 and is read-only here, like MmcInternalCleanupTimeMS below.
      /// </summary>
      public static int DelayBetweenAutoReconnectMS
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_DelayBetweenAutoReconnectMS;
            }
         }
      }

      public static int MmcInternalCleanupTimeMS
      {
         get
         {
            lock (syncObj)
            {
               EnsureInitDone();
               return m_MmcInternalCleanupTimeMS;
            }
         }
      }

      /// <summary>
      /// The one accessor that never throws for lack of initialisation, so it can be used to test
      /// whether Initialize has run.
      /// </summary>
      public static bool InitializeDone
      {
         get
         {
            lock (syncObj)
            {
               return m_bInitDone;
            }
         }
      }

      /// <summary>
      /// Calling this again resets everything to defaults and re-reads the file. If any step
      /// throws, m_bInitDone stays as it was, false on a first call.
      /// </summary>
      public static void Initialize()
      {
         lock (syncObj)
         {
            // Can't use any other methods in this class because it might rely on the tracing being initialized
            m_tracer = new Tracing("CoreConsole", "ConsoleCommon");
            // Initialize all the values to their defaults
            SetupDefaultValues();
            // Runs before FromXml, so on a fresh machine it first writes a file full of defaults
            // that FromXml then reads back.
            EnsureUserConfigRegKeyAndFileExist();
            // Values present in the file override the defaults just set; elements that are missing
            // leave the defaults in place.
            FromXml();
            // Set only after the file was read without error, which opens the guarded accessors.
            m_bInitDone = true;
         }
      }

      /// <summary>
      /// Remembers the sidString as one that we created, so that it will be cleaned up from the machine later.
      /// </summary>
      /// <param name="sidString">The sidString of the account we created</param>
      public static void CreatedAccountSidAdd(string sidString)
      {
         // The property getter re-reads the file, the SID is appended, and the property setter
         // writes the file, so the list on disk is updated at once.
         lock (syncObj)
         {
            {
               EnsureInitDone();
               // A null SID is ignored. There is no duplicate check, so adding the same SID twice
               // stores it twice.
               if (sidString != null)
               {
                  List<string> createdAccntSids = CreatedAccountSIDs;
                  createdAccntSids.Add(sidString);
                  CreatedAccountSIDs = createdAccntSids;
               }
            }
         }
      }

      /// <summary>
      /// Tells the DataStore that the account we created (as identified by the sidString param) has been deleted and removed
      /// from the Workstation.  This will cause the Admin account maintenance worker thread to stop maintaining the account
      /// from now on, unless another call to CreatedAccountSidAdd() is made with the same account sidString.
      /// </summary>
      /// <param name="sidString">The sidString of the account.}</param>
      public static void CreatedAccountSidDelete(string sidString)
      {
         lock (syncObj)
         {
            {
               EnsureInitDone();

               if (sidString != null)
               {
                  List<string> createdAccntSids = CreatedAccountSIDs;
                  if (createdAccntSids.Contains(sidString))
                  {
                     // List.Remove drops only the first match, so a SID that was added twice is
                     // still stored once after a single delete.
                     createdAccntSids.Remove(sidString);
                     CreatedAccountSIDs = createdAccntSids;
                  }
               }
            }
         }

      }

      /// <summary>
      /// This will create a config file for deploying the workstation installer, if/when the user asks for a new such config
      /// file to be created.
      /// </summary>
      /// <param name="WksConfigfileFullpath">The full filepath for the config file, including the filename</param>
      /// <returns>True on success, false on failure</returns>
      public static bool CreateWksConfigFile(string WksConfigfileFullpath)
      {
         // Starts true and is cleared by the path check or by any exception, so the return value
         // reports both invalid input and write failures.
         bool isGood = true;
         lock (syncObj)
         {
            EnsureInitDone();
            try
            {
               // A null or empty path makes the method return false without touching the disk.
               isGood &= WksConfigfileFullpath != null && WksConfigfileFullpath.Length > 0;

               if (isGood)
               {
                  // File.CreateText overwrites an existing file, and the file gets only the
                  // comment header written below.
                  using (StreamWriter sw = File.CreateText(WksConfigfileFullpath))
                  {
                     sw.WriteLine("// Fill in the information that allows the Power Save workstations");
                     sw.WriteLine("//    to send logging information to the Console.");
                     sw.WriteLine("// LogHost:    Name or IP address of the Console");
                     sw.WriteLine("// Username:   Restricted Account which has been granted WMI \"Remote enable\" permission");
                     sw.WriteLine("// Password:   Password for the log account");
                     sw.WriteLine("// Domain:     If the log account is a domain account, then this is the domain.");
                     sw.WriteLine("//             If the log account is a local account on the Console machine,");
                     sw.WriteLine("//             then this is the name or IP address of the Console machine.");
                     sw.WriteLine("//             Any text after '//' is ignored");
                     sw.WriteLine("");
                     isGood = true;
                  }
               }
            }
            catch
            {
               isGood = false;
            }

            return isGood;
         }
      }

      /// <summary>
      /// If the computer on which this dll is running has more than one IP address, this function will
      /// return all of them.  If the computer has no IP address (ie, not connected to any network), the returned
      /// array will be 0 length.
      /// </summary>
      /// <returns>an array of of IP addresses in string form</returns>
      public static string[] SelfDiscoverIPAddresses()
      {
         List<string> retvals = new List<string>();

         lock (syncObj)
         {
            EnsureInitDone();

            // An empty host name asks DNS for the local machine's own addresses.
            IPAddress[] addresses = System.Net.Dns.GetHostAddresses("");

            for (int i = 0; i < addresses.Length; ++i)
            {
               // Keeps only IPv4 addresses; IPv6 addresses are dropped, so a machine with only
               // IPv6 gives an empty array.
               if (addresses[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
               {
                  retvals.Add(addresses[i].ToString());
               }
            }

            return retvals.ToArray();
         }
      }


      public static string EncryptData(string data, string password)
      {
         if (data == null)
         {
            throw new ArgumentNullException("data");
         }
         if (password == null)
         {
            throw new ArgumentNullException("password");
         }
         // Text goes through UTF-8 into the byte overload and comes out as Base64. An empty string
         // throws ArgumentNullException there, because the byte overload rejects zero-length
         // input.
         return Convert.ToBase64String(
                  EncryptData(
                     Encoding.UTF8.GetBytes(data),
                     password,
                     PaddingMode.ISO10126)
                  );
      }

      public static string DecryptData(string data, string password)
      {
         if (data == null)
         {
            throw new ArgumentNullException("data");
         }
         if (password == null)
         {
            throw new ArgumentNullException("password");
         }

         // Reverses EncryptData: Base64 decode, decrypt with the same password, then UTF-8 decode.
         // Malformed Base64 throws FormatException from Convert.
         byte[] decryptedBytes = DecryptData(
                                    Convert.FromBase64String(data),
                                    password,
                                    PaddingMode.ISO10126);
         return Encoding.UTF8.GetString(decryptedBytes);
      }

      public static void DeleteServerData()
      {
         string serverDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obvilix\Obvilix Core 3\Server\";
         // Recursive delete of the server's common application data folder. Directory.Delete
         // throws if the folder does not exist.
         Directory.Delete(serverDataFolder, true);
      }

      public static void DeleteUserData()
      {
         // Opened writable because its values, or the key itself, are removed below.
         RegistryKey consoleReg = Registry.LocalMachine.OpenSubKey(@"Software\Obvilix\Obvilix Core 3 Console", true);
         if (consoleReg != null)
         {
            string configFile = consoleReg.GetValue("ConsoleConfig") as string;
            if (configFile != null)
            {
               // Deletes the whole folder that holds the config file, not only the file.
               Directory.Delete(Path.GetDirectoryName(configFile), true);
            }
            // The key is deleted only when it has no subkeys; otherwise just its values are
            // cleared, so the subkeys survive.
            if (consoleReg.SubKeyCount == 0)
            {
               Registry.LocalMachine.DeleteSubKey(@"Software\Obvilix\Obvilix Core 3 Console");
            }
            else
            {
               string[] valueNames = consoleReg.GetValueNames();
               foreach (string valueName in valueNames)
               {
                  consoleReg.DeleteValue(valueName, false);
               }
            }
         }
         
         string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
         dataFolder += @"\Obvilix\Obvilix Core 3\Console\";
         // The default config file lives in this same folder, so it may already be gone by now;
         // the Exists check avoids an exception in that case.
         if (Directory.Exists(dataFolder))
         {
            Directory.Delete(dataFolder, true);
         }	
      }

      public static void Save()
      {
         // Writes the current in-memory values, including any changed through setters that do not
         // save on their own.
         ToXml();
      }

      public static bool UseLoadinProductSubmenus(int loadinCount)
      {
         // Strictly greater than: with the default threshold of 2, three loadins give true and two
         // give false. It throws before Initialize because the property checks for it.
         return loadinCount > MinNumLoadinsForAutoProductSubmenus;
      }

      /// <summary>
      /// Resets most fields to built-in defaults. IgnoreDefaultMailClientReg, ShowIE6VersionNagDlg,
      /// WorkstationInstallDir, ReportXsltFullFilePath and the push-agent credentials are not
      /// touched, so they keep their current values across a repeated Initialize.
      /// </summary>
      private static void SetupDefaultValues()
      {
         // This dir always gets set in any case
         m_ConsoleDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obvilix\Obvilix Core 3\Console\";


         ////////////////////////////////////////////////////
         // The actual user config file
         m_ConfigFilepath = m_ConsoleDataDir + @"ConsoleConfig.xml";
         m_DisableNewFeaturesDialog = false;
         m_WOLReminderFilePath = m_ConsoleDataDir + @"WOLReminder.txt";
         m_EnableWorkstationViewRefresh = true;
         m_DelayBetweenSynchronizeNotification = 200;
         EnableMultipleConnectionsToOneServer = false;
         m_ShowLoadinOwnedTasks = true;
         m_EnableMultiServerAlertReportAction = true;
         m_WorkstationCachingInitialBuildChunkSize = 250;
         m_HideWorkstationStatusRefreshTask = true;
         m_RemoteConnectByName = false;

         m_ReportsDir = m_ConsoleDataDir + @"Reports\";
         m_bAutoCheckForUpdates = true;
         m_bDisplayServerPortInConnectionLabel = false;
         m_bDisplayUserNameInConnectionLabel = true;
         m_ShowDialogsViaConsole = false;
         m_bAutoRediscoverNetworkNeighboursOnStartup = true;
         m_bAutoRecursivelyDiscoverNetworkNeighbours = false; // Hidden feature disabled
         m_EnumSqlServersGuiTimeoutSeconds = 60;
         m_bSkipWksGuidCheck = false;
         m_minNumLoadinsForAutoProductSubmenus = 2;
         // Cleared so that a repeated Initialize starts from an empty list before the file's SID
         // elements are added.
         m_CreatedAccountSIDs.Clear();
         m_maxLocalSubnetsUpdateFreq = new TimeSpan(0, ConsoleConstants.DefaultMaxLocalSubnetsUpdateFreqMin, 0);
         m_wolRelayCacheStaleTimeout = new TimeSpan(0, ConsoleConstants.DefaultWolRelayCacheStaleTimeoutMin, 0);
         m_CurrWolConfigParams.m_WolTechniquesToUse = ConsoleConstants.DefaultWolTechniquesToUse;
         // The default port and IP arrays are copied, so later changes to the config arrays cannot
         // alter the ConsoleConstants arrays.
         m_CurrWolConfigParams.m_WolPorts = new int[ConsoleConstants.DefaultWolPorts.Length];
         ConsoleConstants.DefaultWolPorts.CopyTo(m_CurrWolConfigParams.m_WolPorts,0);
         m_CurrWolConfigParams.m_WolIps = new int[ConsoleConstants.DefaultWolIPs.Length];
         ConsoleConstants.DefaultWolIPs.CopyTo(m_CurrWolConfigParams.m_WolIps,0);
         m_CurrWolConfigParams.m_WolResends = ConsoleConstants.DefaultWolResends;
         m_MinimumTimeBetweenDatabaseNotificationsMS = 3 * 1000;
         m_GarteLixXmlRequestSettings.responseType = EUpdatesResponseType.HTML;
         m_GarteLixXmlRequestSettings.testingCode = EUpdatesTestingCode.live;
         m_GarteLixXmlRequestSettings.emailAddressForErrors = "";
         m_GarteLixXmlRequestSettings.languageOverride = null;

         m_bRunWorkstationCullThread = false;

         m_MaxAutoReconnectAttempts = 10;
         m_DelayBetweenAutoReconnectMS = 10000;

         m_MmcInternalCleanupTimeMS = 10000;

         m_previousRemoteLaunchFilePath = string.Empty;
         m_previousRemoteLaunchArgumentsToUse = string.Empty;
      }

      /// <summary>
      /// Elements are matched by name wherever they appear, so the section wrappers written by
      /// ToXml, such as ConsoleSettings, just fall through the switch. Unknown names are ignored,
      /// and missing ones keep their current values. An IOException is retried up to five attempts,
      /// with 200 ms pauses between them. Any other exception is traced and rethrown wrapped in
      /// ConsoleException.
      /// </summary>
      private static void FromXml()
      {
         // This needs to open the file, because it is called in case the file has been changed on the disk from outside
         // this application.
         XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
         // Tell the xml reader to "assume" that it's looking at an xml fragment
         // By doing this, it means that:
         //    -no XmlDeclaration is allowed or expected
         //    -there doesn't *have* to be a root XmlElement type
         //    -"reserved" xml namespaces (such as "xml" and "xlml") are not enforced to be as specified
         xmlReaderSettings.ConformanceLevel = ConformanceLevel.Fragment;
         // Whitespace and comments are skipped, which is why the comment ToXml writes before the
         // root element does not stop the second Read from landing on
         // ObvilixCoreConsoleConfiguration.
         xmlReaderSettings.IgnoreWhitespace = true;
         xmlReaderSettings.IgnoreComments = true;

         // Counts failed attempts: after the fifth IOException the loop throws instead of
         // sleeping.
         int retryCount = 0;
         bool isGood = false;
         while (!isGood && retryCount < 5)
         {
            try
            {
               using (XmlReader reader = XmlReader.Create(m_ConfigFilepath, xmlReaderSettings))
               {
                  // Set once the file has been opened.
                  isGood = true;
                  bool firstXmlCheck = false;
                  // Try to read the <xml> node, and make sure it has version and encoding parsed correctly
                  // Move to the first node - this should be <xml version="1.0" encoding="UTF-16">
                  if (reader.Read() && reader.NodeType != XmlNodeType.EndElement && reader.Name.ToLower() == "xml")
                  {
                     // Move to the second node - this should be <ObvilixCoreConsoleConfiguration filever="2.0">
                     if (reader.Read() && reader.NodeType != XmlNodeType.EndElement && reader.Name == "ObvilixCoreConsoleConfiguration")
                     {
                        // If the attribute is missing, the reader stays on the element, whose
                        // Value is empty, so the version check below fails.
                        reader.MoveToAttribute("filever");
                        // Must match the filever value ToXml writes; any other version is rejected
                        // as an invalid format.
                        if (reader.Value == "2.0")
                        {
                           firstXmlCheck = true;
                        }
                     }
                  }

                  // Throw an exception if this is an invalid xml config
                  if (firstXmlCheck == false)
                  {
                     throw new ConsoleException("Invalid config xml format: " + m_ConfigFilepath);
                  }

                  while (reader.Read())
                  {
                     // Values live in the value attribute of start elements, so closing tags are
                     // skipped.
                     if (reader.NodeType != XmlNodeType.EndElement)
                     {
                        // Try to read all the various values
                        switch (reader.Name)
                        {
                           case "AutoCheckForUpdates":
                              m_bAutoCheckForUpdates = ReadBoolValueAttribute(reader);
                              break;
                           case "DisplayServerPortInConnectionLabel":
                              m_bDisplayServerPortInConnectionLabel = ReadBoolValueAttribute(reader);
                              break;
                           case "DisplayUserNameInConnectionLabel":
                              m_bDisplayUserNameInConnectionLabel = ReadBoolValueAttribute(reader);
                              break;
                           case "ShowDialogsViaConsole":
                              m_ShowDialogsViaConsole = ReadBoolValueAttribute(reader);
                              break;
                           case "SkipWksGuidCheck":
                              m_bSkipWksGuidCheck = ReadBoolValueAttribute(reader);
                              break;
                           case "MinNumLoadinsForAutoProductSubmenus":
                              m_minNumLoadinsForAutoProductSubmenus = ReadIntValueAttribute(reader);
                              break;
                           case "RunWorkstationCullThread":
                              m_bRunWorkstationCullThread = ReadBoolValueAttribute(reader);
                              break;
                           case "AutoRediscoverNetworkNeighboursOnStartup":
                              m_bAutoRediscoverNetworkNeighboursOnStartup = ReadBoolValueAttribute(reader);
                              break;
                           case "AutoRecursivelyDiscoverNetworkNeighbours":
                              m_bAutoRecursivelyDiscoverNetworkNeighbours = ReadBoolValueAttribute(reader);
                              break;
                           case "EnumSqlServersGuiTimeout":
                              m_EnumSqlServersGuiTimeoutSeconds = ReadIntValueAttribute(reader);
                              break;
                           case "ShowIE6VersionNagDlg":
                              m_bShowIE6VersionNagDlg = ReadBoolValueAttribute(reader);
                              break;
                           case "DisableNewFeaturesDialog":
                              m_DisableNewFeaturesDialog = ReadBoolValueAttribute(reader);
                              break;
                           case "EnableWorkstationViewRefresh":
                              m_EnableWorkstationViewRefresh = ReadBoolValueAttribute(reader);
                              break;
                           case "DelayBetweenSynchronizeNotification":
                              m_DelayBetweenSynchronizeNotification = ReadIntValueAttribute(reader);
                              break;
                           case "EnableMultipleConnectionsToOneServer":
                              EnableMultipleConnectionsToOneServer = ReadBoolValueAttribute(reader);
                              break;
                           case "ShowLoadinOwnedTasks":
                              m_ShowLoadinOwnedTasks = ReadBoolValueAttribute(reader);
                              break;
                           case "EnableMultiServerAlertReportAction":
                               // The value is parsed and discarded: a malformed value still
                               // throws, but the field keeps its default.
                               ReadBoolValueAttribute(reader);
                              break;
                           case "WOLReminderFile":
                              m_WOLReminderFilePath = ReadStringValueAttribute(reader);
                              break;
                           case "IgnoreDefaultMailClientReg":
                              m_IgnoreDefaultMailClientReg = ReadBoolValueAttribute(reader);
                              break;
                           case "ReportsDir":
                              m_ReportsDir = ReadStringValueAttribute(reader);
                              break;
                           case "WorkstationInstallDir":
                              m_WksInstallDir = ReadStringValueAttribute(reader);
                              break;
                           // The wrapper element comes before its SID children in the file, so
                           // clearing here means the SIDs that follow rebuild the list from
                           // scratch.
                           case "CreatedAccountSIDs":
                              // Clear the list and refill it
                              m_CreatedAccountSIDs.Clear();
                              break;
                           case "SID":
                              m_CreatedAccountSIDs.Add(ReadStringValueAttribute(reader));
                              break;
                           case "WolTechniquesToUse":
                              EWolTechnique tempWolTechniques = new EWolTechnique();
                              // On a parse failure the previously held techniques are kept.
                              if (ParseWolTechniquestToUse(ReadStringValueAttribute(reader), ref tempWolTechniques))
                              {
                                 m_CurrWolConfigParams.m_WolTechniquesToUse = tempWolTechniques;
                              }
                              break;
                           case "WolPortsList":
                              int[] tempWolPorts = null;
                              // "7; 9" gives [7, 9]. If any token is not an integer, the parse
                              // fails and the old port list is kept.
                              if (ParseIntsToArray(ReadStringValueAttribute(reader), ref tempWolPorts))
                              {
                                 m_CurrWolConfigParams.m_WolPorts = new int[tempWolPorts.Length];
                                 tempWolPorts.CopyTo(m_CurrWolConfigParams.m_WolPorts, 0);
                              }
                              break;
                           case "WolIpsList":
                              int[] tempWolIps = null;
                              if (ParseIntsToArray(ReadStringValueAttribute(reader), ref tempWolIps))
                              {
                                 m_CurrWolConfigParams.m_WolIps = new int[tempWolIps.Length];
                                 tempWolIps.CopyTo(m_CurrWolConfigParams.m_WolIps, 0);
                              }
                              break;
                           // Stored in the same WOL settings, read from the NumWolResends element.
                           case "NumWolResends":
                              m_CurrWolConfigParams.m_WolResends = ReadIntValueAttribute(reader);
                              break;
                           case "LocalSubnetsUpdateFreqMin":
                              // The file holds minutes: a value of 15 becomes a TimeSpan of 15
                              // minutes.
                              int maxLocalSubnetsUpdateFreqMin = ReadIntValueAttribute(reader);
                              m_maxLocalSubnetsUpdateFreq = new TimeSpan(0, maxLocalSubnetsUpdateFreqMin, 0);
                              break;
                           case "WolRelayCacheStaleTimeoutMin":
                              int wolRelayCacheStaleTimeoutMin = ReadIntValueAttribute(reader);
                              m_wolRelayCacheStaleTimeout = new TimeSpan(0, wolRelayCacheStaleTimeoutMin, 0);
                              break;
                           case "MinimumTimeBetweenDatabaseNotificationsMS":
                              m_MinimumTimeBetweenDatabaseNotificationsMS = ReadIntValueAttribute(reader);
                              break;
                           case "WorkstationCachingInitialBuildChunkSize":
                              m_WorkstationCachingInitialBuildChunkSize = ReadIntValueAttribute(reader);
                              break;
                           case "HideWorkstationStatusRefreshTask":
                              m_HideWorkstationStatusRefreshTask = ReadBoolValueAttribute(reader);
                              break;
                           case "ResponseType":
                              m_GarteLixXmlRequestSettings.SetResponseType(ReadStringValueAttribute(reader));
                              break;
                           case "TestingCode":
                              m_GarteLixXmlRequestSettings.SetTestingCode(ReadStringValueAttribute(reader));
                              break;
                           case "EmailForErrors":
                              m_GarteLixXmlRequestSettings.emailAddressForErrors = ReadStringValueAttribute(reader);
                              break;
                           case "LanguageOverride":
                              m_GarteLixXmlRequestSettings.languageOverride = ReadStringValueAttribute(reader);
                              break;
                           case "SaveCredentials":
                              m_pushAgent_Credentials_SaveWksCredentials = ReadBoolValueAttribute(reader);
                              break;
                           case "ConnectionType":
                              m_pushAgent_Credentials_ConnectionType = ReadConnectionTypeValueAttribute(reader);
                              break;
                           case "Domain":
                              m_pushAgent_Credentials_Domain = ReadStringValueAttribute(reader);
                              break;
                           case "Username":
                              m_pushAgent_Credentials_Username = ReadStringValueAttribute(reader);
                              break;
                           case "EncryptedPassword":
                              // Decrypt the string here
                              string decryptedPassword = string.Empty;
                              string encryptedPassword = ReadStringValueAttribute(reader);
                              // A blank attribute gives an empty password without calling DPAPI. A
                              // decryption failure also gives an empty string, because
                              // DecryptString_Base64 catches it.
                              if (encryptedPassword.Trim().Equals(string.Empty) == false)
                              {
                                 decryptedPassword = DecryptString_Base64(encryptedPassword);
                              }
                              m_pushAgent_Credentials_Password = decryptedPassword;
                              break;

                           case "AlertsIndexingStyle":
                              // Parsed case-insensitively; an unknown name throws and ends the
                              // load through the general catch.
                              m_alertsIndexingStyle = ReadAlertIndexingStyleValueAttribute(reader);
                              break;

                           case "MaxAutoReconnectAttempts":
                              m_MaxAutoReconnectAttempts = ReadIntValueAttribute(reader);
                              break;
                           case "DelayBetweenAutoReconnectMS":
                              m_DelayBetweenAutoReconnectMS = ReadIntValueAttribute(reader);
                              break;
                           case "MmcInternalCleanupTimeMS":
                              m_MmcInternalCleanupTimeMS = ReadIntValueAttribute(reader);
                              break;

                           case "RemoteLaunchFilePath":
                              m_previousRemoteLaunchFilePath = ReadStringValueAttribute(reader);
                              break;

                           case "RemoteLaunchArgumentsToUse":
                              m_previousRemoteLaunchArgumentsToUse = ReadStringValueAttribute(reader);
                              break;

                           case "RemoteConnectByName":
                              m_RemoteConnectByName = ReadBoolValueAttribute(reader);
                              break;
                        } // end switch
                     } // end if (!endDocument)
                  } // end while (reader.Read())
               } // end using (XmlReader reader ...
            } // end try
            catch (IOException ioException)
            {
               // Allow for retries - up to 5 times.
               retryCount++;
               // Attempts 1 to 4 sleep 200 ms and loop again; the fifth IOException throws with
               // the original error as the inner exception.
               if (retryCount < 5)
               {
                  Thread.Sleep(200);
               }
               else
               {
                  throw new ConsoleException("failed max retries in 'FromXml()'. See inner exception", ioException);
               }
            }
            catch (Exception e)
            {
               // Any other failure, such as a bad header or an unparsable value, is traced and
               // ends the load at once, with no retry.
               m_tracer.Error("Got exception in FromXml()", e);	
               throw new ConsoleException("See inner exception", e);
            }
         } // end while loop
      }

      /// <summary>
      /// If the element has no value attribute, the reader stays on the element, whose Value is
      /// empty, and Convert.ToInt32 throws a FormatException, which FromXml wraps in
      /// ConsoleException.
      /// </summary>
      private static int ReadIntValueAttribute(XmlReader reader)
      {
         reader.MoveToAttribute("value");
         return Convert.ToInt32(reader.Value, m_xmlCulture);
      }

      private static uint ReadUIntValueAttribute(XmlReader reader)
      {
         reader.MoveToAttribute("value");
         return Convert.ToUInt32(reader.Value, m_xmlCulture);
      }

      /// <summary>
      /// A missing attribute yields the element's empty Value rather than null.
      /// </summary>
      private static string ReadStringValueAttribute(XmlReader reader)
      {
         reader.MoveToAttribute("value");
         return reader.Value;
      }

      /// <summary>
      /// Accepts True or False in any letter case, as Boolean.Parse does; anything else throws.
      /// </summary>
      private static bool ReadBoolValueAttribute(XmlReader reader)
      {
         reader.MoveToAttribute("value");
         return Convert.ToBoolean(reader.Value, m_xmlCulture);
      }

      /// <summary>
      /// Enum names are matched case-insensitively; an unknown name throws ArgumentException.
      /// </summary>
      private static ConnectionType ReadConnectionTypeValueAttribute(XmlReader reader)
      {
         reader.MoveToAttribute("value");
         return (ConnectionType)Enum.Parse(typeof(ConnectionType), reader.Value, true);
      }

      private static EAlertsIndexingStyle ReadAlertIndexingStyleValueAttribute(XmlReader reader)
      {
         reader.MoveToAttribute("value");
         return (EAlertsIndexingStyle)Enum.Parse(typeof(EAlertsIndexingStyle), reader.Value, true);
      }

      /// <summary>
      /// Rewrites the whole file on every call, in UTF-16 with CRLF line breaks and three-space
      /// indentation. Each setting becomes an element with a value attribute, grouped into sections
      /// that FromXml ignores.
      /// </summary>
      private static void ToXml()
      {
         XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
         xmlWriterSettings.Indent = true;
         xmlWriterSettings.IndentChars = "   ";
         xmlWriterSettings.Encoding = Encoding.Unicode;
         xmlWriterSettings.NewLineChars = "\r\n";

         using (XmlWriter writer = XmlWriter.Create(m_ConfigFilepath, xmlWriterSettings))
         {
            // The first node is named "xml" because FromXml's header check requires it before the
            // root element.
            writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-16'");

            writer.WriteComment("On Vista, all manual edits to this file will be ignored unless you first elevate your privileges to 'Administrator'");
            writer.WriteStartElement("ObvilixCoreConsoleConfiguration");
            // This version string is what FromXml compares against.
            writer.WriteAttributeString("filever", "2.0");

            writer.WriteStartElement("ConsoleSettings");
            WriteElementWithAttributeValue(writer, "AutoCheckForUpdates", m_bAutoCheckForUpdates.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "DisplayUserNameInConnectionLabel", m_bDisplayUserNameInConnectionLabel.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "DisplayServerPortInConnectionLabel", m_bDisplayServerPortInConnectionLabel.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "ShowDialogsViaConsole", m_ShowDialogsViaConsole.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "SkipWksGuidCheck", m_bSkipWksGuidCheck.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "MinNumLoadinsForAutoProductSubmenus", m_minNumLoadinsForAutoProductSubmenus.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "RunWorkstationCullThread", m_bRunWorkstationCullThread.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "AutoRediscoverNetworkNeighboursOnStartup", m_bAutoRediscoverNetworkNeighboursOnStartup.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "AutoRecursivelyDiscoverNetworkNeighbours", m_bAutoRecursivelyDiscoverNetworkNeighbours.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "EnumSqlServersGuiTimeout", m_EnumSqlServersGuiTimeoutSeconds.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "ShowIE6VersionNagDlg", m_bShowIE6VersionNagDlg.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "DisableNewFeaturesDialog", m_DisableNewFeaturesDialog.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "EnableWorkstationViewRefresh", m_EnableWorkstationViewRefresh.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "DelayBetweenSynchronizeNotification", m_DelayBetweenSynchronizeNotification.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "EnableMultipleConnectionsToOneServer", EnableMultipleConnectionsToOneServer.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "ShowLoadinOwnedTasks", m_ShowLoadinOwnedTasks.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "HideWorkstationStatusRefreshTask", m_HideWorkstationStatusRefreshTask.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "RemoteConnectByName", m_RemoteConnectByName.ToString(m_xmlCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("WOLReminder");
            WriteElementWithAttributeValue(writer, "WOLReminderFile", m_WOLReminderFilePath);
            writer.WriteEndElement();

            writer.WriteStartElement("Reports");
            WriteElementWithAttributeValue(writer, "ReportsDir", m_ReportsDir);
            writer.WriteEndElement();

            writer.WriteStartElement("EventLog");
            writer.WriteEndElement();

            writer.WriteStartElement("WorkstationInstaller");
            WriteElementWithAttributeValue(writer, "WorkstationInstallDir", m_WksInstallDir);
            writer.WriteEndElement();

            // The SID elements are nested inside this wrapper, which FromXml uses to clear the
            // list before adding them.
            writer.WriteStartElement("CreatedAccountSIDs");
            foreach (string sid in m_CreatedAccountSIDs)
            {
               WriteElementWithAttributeValue(writer, "SID", sid);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("TaskProcessor");
            // The cast truncates: a span of 2.9 minutes is written as 2.
            WriteElementWithAttributeValue(writer, "LocalSubnetsUpdateFreqMin", ((int)m_maxLocalSubnetsUpdateFreq.TotalMinutes).ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "WolRelayCacheStaleTimeoutMin", ((int)m_wolRelayCacheStaleTimeout.TotalMinutes).ToString(m_xmlCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("DataStore");
            WriteElementWithAttributeValue(writer, "MinimumTimeBetweenDatabaseNotificationsMS", m_MinimumTimeBetweenDatabaseNotificationsMS.ToString());
            WriteElementWithAttributeValue(writer, "WorkstationCachingInitialBuildChunkSize", m_WorkstationCachingInitialBuildChunkSize.ToString(m_xmlCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("PushAgentCredentials");
            WriteElementWithAttributeValue(writer, "SaveCredentials", m_pushAgent_Credentials_SaveWksCredentials.ToString(m_xmlCulture));
            // Clears the in-memory credentials too, so after saving with the flag off the getters
            // return ConnectionType.Default and empty strings.
            if (m_pushAgent_Credentials_SaveWksCredentials == false)
            {
               m_pushAgent_Credentials_ConnectionType = ConnectionType.Default;
               m_pushAgent_Credentials_Domain = string.Empty;
               m_pushAgent_Credentials_Username = string.Empty;
               m_pushAgent_Credentials_Password = string.Empty;
            }
            WriteElementWithAttributeValue(writer, "ConnectionType", m_pushAgent_Credentials_ConnectionType.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "Domain", m_pushAgent_Credentials_Domain.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "Username", m_pushAgent_Credentials_Username.ToString(m_xmlCulture));
            // Encrypt password first
            string encryptedPassword2 = string.Empty;
            // A blank password is written as an empty attribute, which FromXml maps back to an
            // empty string without decrypting.
            if (m_pushAgent_Credentials_Password.Trim().Equals(string.Empty) == false)
            {
               // If encryption fails, the helper returns an empty string, so the stored password
               // would come back empty on the next load.
               encryptedPassword2 = EncryptString_Base64(m_pushAgent_Credentials_Password);
            }
            WriteElementWithAttributeValue(writer, "EncryptedPassword", encryptedPassword2.ToString(m_xmlCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("Alerts");
            WriteElementWithAttributeValue(writer, "AlertsIndexingStyle", m_alertsIndexingStyle.ToString(m_xmlCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("AutoReconnect");
            WriteElementWithAttributeValue(writer, "MaxAutoReconnectAttempts", m_MaxAutoReconnectAttempts.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "DelayBetweenAutoReconnectMS", m_DelayBetweenAutoReconnectMS.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "MmcInternalCleanupTimeMS", m_MmcInternalCleanupTimeMS.ToString(m_xmlCulture));
            writer.WriteEndElement();


            writer.WriteStartElement("RemoteLaunch");
            WriteElementWithAttributeValue(writer, "RemoteLaunchFilePath", m_previousRemoteLaunchFilePath.ToString(m_xmlCulture));
            WriteElementWithAttributeValue(writer, "RemoteLaunchArgumentsToUse", m_previousRemoteLaunchArgumentsToUse.ToString(m_xmlCulture));
            writer.WriteEndElement();

            // Closes the root element opened after the header comment.
            writer.WriteEndElement();
            writer.Flush();
            writer.Close();
         }
      }

      private static void WriteElementWithAttributeValue(XmlWriter xmlWriter, string elementName, string attributeValue)
      {
         // Null values become an empty attribute, so they reload as empty strings rather than
         // null.
         if (attributeValue == null)
         {
            attributeValue = "";
         }
         xmlWriter.WriteStartElement(elementName);
         xmlWriter.WriteAttributeString("value", attributeValue);
         xmlWriter.WriteEndElement();
      }

      /// <summary>
      /// Makes sure the registry value pointing at the config file exists, that the file exists,
      /// and that the web-page folder holds its images and XSLT. Existing files are left as they
      /// are, so each resource is written only when missing.
      /// </summary>
      private static void EnsureUserConfigRegKeyAndFileExist()
      {
         // I know it seems odd, but keep it in the registry anyway!
         bool needToCreateRegKeyAndFile = true;
         string parentFolder = null;

         RegistryKey orCreateKey = Registry.LocalMachine.OpenSubKey(@"Software\Obvilix\Obvilix Core 3 Console");

         // A missing key sets needToCreateRegKeyAndFile to false, and that false value is what
         // sends control into the creation branch below.
         if (orCreateKey == null)
         {
            needToCreateRegKeyAndFile = false;
         }
         else
         {
            // The registry value holds the full config file path, despite the variable's name.
            parentFolder = orCreateKey.GetValue("ConsoleConfig") as string;
            if (parentFolder == null)
            {
               needToCreateRegKeyAndFile = false;
            }
         }

         // See if either the regkey or its config file value doesn't exist.
         if (needToCreateRegKeyAndFile == false)
         {
            // CreateSubKey opens the key if it already exists, so this also covers a key whose
            // ConsoleConfig value is missing, and then writes the default path.
            orCreateKey = Registry.LocalMachine;
            orCreateKey = orCreateKey.CreateSubKey(@"Software\Obvilix\Obvilix Core 3 Console");
            orCreateKey.SetValue("ConsoleConfig", m_ConfigFilepath);

            parentFolder = m_ConfigFilepath;
         }

         string consoleConfigPath;
         // With no file at the recorded path, the folder is created, the path is adopted, and a
         // file of defaults is written for FromXml to read back.
         if (File.Exists(parentFolder) == false)
         {
            consoleConfigPath = Path.GetDirectoryName(parentFolder);
            if (!Directory.Exists(consoleConfigPath))
            {
               Directory.CreateDirectory(consoleConfigPath);
            }
         
            m_ConfigFilepath = parentFolder;
            ToXml();
         }

         // Copy resource files (html, jpg, etc) out to console dir.
         if (!Directory.Exists(LocalWebPagesDir_NoInitCheck))
         {
            Directory.CreateDirectory(LocalWebPagesDir_NoInitCheck);  
         }

         if (!Directory.Exists(LocalWebPagesDir_NoInitCheck + @"images\"))
         {
            Directory.CreateDirectory(LocalWebPagesDir_NoInitCheck + @"images\"); 
         }

         if (!File.Exists(LocalWebPagesDir_NoInitCheck + @"images\HtmlIntroBackground.jpg"))
         {
            // Pulled from the console resources and saved only when missing. The assert traces a
            // missing resource, and the save is then skipped.
            Object obj = ConsoleResourceMgr.GetObject("HtmlIntroBackground");
            m_tracer.Assert(obj != null, "EnsureUserConfigRegKeyAndFileExist() 1");
            if (obj != null)
            {
               (obj as Bitmap).Save(LocalWebPagesDir_NoInitCheck + @"images\HtmlIntroBackground.jpg");
            }
         }

         if (!File.Exists(LocalWebPagesDir_NoInitCheck + @"images\consoleLogo.jpg"))
         {
            Object obj = ConsoleResourceMgr.GetObject("consoleLogo");
            m_tracer.Assert(obj != null, "EnsureUserConfigRegKeyAndFileExist() 2");
            if (obj != null)
            {
               (obj as Bitmap).Save(LocalWebPagesDir_NoInitCheck + @"images\consoleLogo.jpg");
            }
         }

         if (!File.Exists(LocalWebPagesDir_NoInitCheck + @"images\line.gif"))
         {
            Object obj = ConsoleResourceMgr.GetObject("line");
            m_tracer.Assert(obj != null, "EnsureUserConfigRegKeyAndFileExist() 3");
            if (obj != null)
            {
               (obj as Bitmap).Save(LocalWebPagesDir_NoInitCheck + @"images\line.gif");
            }
         }

         if (!File.Exists(LocalWebPagesDir_NoInitCheck + @"images\lineBack.gif"))
         {
            Object obj = ConsoleResourceMgr.GetObject("lineBack");
            m_tracer.Assert(obj != null, "EnsureUserConfigRegKeyAndFileExist() 4");
            if (obj != null)
            {
               (obj as Bitmap).Save(LocalWebPagesDir_NoInitCheck + @"images\lineBack.gif");
            }
         }

         if (!File.Exists(LocalWebPagesDir_NoInitCheck + @"images\hashmarks.gif"))
         {
            Object obj = ConsoleResourceMgr.GetObject("hashmarks");
            m_tracer.Assert(obj != null, "EnsureUserConfigRegKeyAndFileExist() 5");
            if (obj != null)
            {
               (obj as Bitmap).Save(LocalWebPagesDir_NoInitCheck + @"images\hashmarks.gif");
            }
         }

         if (!File.Exists(LocalWebPagesDir_NoInitCheck + @"images\PageBackground.jpg"))
         {
            Object obj = ConsoleResourceMgr.GetObject("PageBackground");
            m_tracer.Assert(obj != null, "EnsureUserConfigRegKeyAndFileExist() 6");
            if (obj != null)
            {
               (obj as Bitmap).Save(LocalWebPagesDir_NoInitCheck + @"images\PageBackground.jpg");
            }
         }

         if (!File.Exists(LocalWebPagesDir_NoInitCheck + @"images\ObvilixCoreConsole.jpg"))
         {
            // ObvilixCoreConsole
            Object obj = ConsoleResourceMgr.GetObject("ObvilixCoreConsole");
            m_tracer.Assert(obj != null, "EnsureUserConfigRegKeyAndFileExist() 7");
            if (obj != null)
            {
               (obj as Bitmap).Save(LocalWebPagesDir_NoInitCheck + @"images\ObvilixCoreConsole.jpg");
            }
         }

         // Same path that HtmlIntroXslTransformUri returns.
         string xsltFilePath = LocalWebPagesDir_NoInitCheck + @"HtmlIntroPageTransform.xsl";
         if (!File.Exists(xsltFilePath))
         {
               Object obj = ConsoleResourceMgr.GetObject("HtmlIntroPageTransform");
               m_tracer.Assert(obj != null && obj.GetType() == typeof(String) && ((String)obj).Length > 0, "EnsureUserConfigRegKeyAndFileExist() 7");
               // Written only when the resource is a non-empty string, and saved as UTF-16 text.
               if (obj != null && obj.GetType() == typeof(String) && ((String)obj).Length > 0)
               {
                  string objAsString = obj as string;
                  using (FileStream fs = new FileStream(xsltFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                  {
                     using (StreamWriter outfile = new StreamWriter(fs, Encoding.Unicode))
                     {
                        outfile.Write(objAsString);
                        outfile.Close();
                        fs.Close();
                     }
                  }
               }
         }
      }

      /// <summary>
      /// Writes a string resource to destPath as UTF-16, replacing any existing file. A missing or
      /// empty resource is traced by the assert and nothing is written.
      /// </summary>
      private static void GetTextFileFromRes(string destPath, string textFileName)
      {
         Object obj = ConsoleResourceMgr.GetObject(textFileName);
         m_tracer.Assert(obj != null && obj.GetType() == typeof(String) && ((String)obj).Length > 0, "GetTextFileFromRes 1");
         if (obj != null && obj.GetType() == typeof(String) && ((String)obj).Length > 0)
         {
            string objAsString = obj as string;
            using (FileStream fs = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
               using (StreamWriter outfile = new StreamWriter(fs, Encoding.Unicode))
               {
                  outfile.Write(objAsString);
                  outfile.Close();
                  fs.Close();
               }
            }
         }
      }

      private static string AddTrailingSlashToFolderPath(string folderPath)
      {
         string returnPath = folderPath;

         // An empty path is kept empty, with a warning traced; a path that already ends in a
         // backslash is returned unchanged.
         if(returnPath.Length > 0)
         {
            if(returnPath[returnPath.Length - 1] != '\\')
            {
               returnPath += @"\";
            }
         }
         else
         {
            m_tracer.Warning("Caller attempted to set folder path to empty value -- this is unexpected behaviour, and probably indicates an error.");
         }

         return returnPath;
      }


      /// <summary>
      /// Replaces every whole line that contains matchString with customText, then rewrites the
      /// file as UTF-8 with a byte order mark and CRLF endings. For example, with matchString
      /// "TITLE" the line "&lt;p&gt;TITLE here&lt;/p&gt;" becomes customText, and every line, the
      /// last included, ends with CRLF.
      /// </summary>
      private static void ReplaceLineInFile(string htmlPageFilepath, string matchString, string customText)
      {
         string str = "";
         string tempString;

	      using (StreamReader textReader = new StreamReader(htmlPageFilepath, true))
	      {
			   while ((tempString = textReader.ReadLine()) != null)
			   {
                  if (tempString.Contains(matchString))
                  {
                     tempString = customText;
                  }
					   str = str + tempString + "\r\n";
			   }
			   textReader.Close();
	      }

         UTF8Encoding uTF8EncodingSignature = new UTF8Encoding(true);

	      using (StreamWriter outFile = new StreamWriter(htmlPageFilepath, false, uTF8EncodingSignature))
	      {
			   outFile.Write(str);
			   outFile.Close();
	      }
      }

      private static byte[] EncryptData(byte[] data, string password, PaddingMode paddingMode)
      {
         if ((data == null) || (data.Length == 0))
         {
            throw new ArgumentNullException("data");
         }
         if (password == null)
         {
            throw new ArgumentNullException("password");
         }

         // The same password and fixed salt always derive the same bytes, so a given password
         // always yields the same key and IV pair.
         PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, Encoding.UTF8.GetBytes("Salt"));
         RijndaelManaged rm = new RijndaelManaged { Padding = paddingMode };
         // The first 16 derived bytes are the key, which gives 128-bit Rijndael, and the next 16
         // are the IV. DecryptData must take them in the same order.
         ICryptoTransform trans = rm.CreateEncryptor(pdb.GetBytes(16), pdb.GetBytes(16));

         using (MemoryStream ms = new MemoryStream())
         {
            using (CryptoStream cs = new CryptoStream(ms, trans, CryptoStreamMode.Write))
            {
               cs.Write(data, 0, data.Length);
               // Flushing the final block writes the padding; the buffer is read while the streams
               // are still open.
               cs.FlushFinalBlock();
               return ms.ToArray();
            }
         }
      }

      private static byte[] DecryptData(byte[] data, string password, PaddingMode paddingMode)
      {
         if ((data == null) || (data.Length == 0))
         {
            throw new ArgumentNullException("data");
         }
         if (password == null)
         {
            throw new ArgumentNullException("password");
         }
         
         PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, Encoding.UTF8.GetBytes("Salt"));
         RijndaelManaged rm = new RijndaelManaged { Padding = paddingMode };
         ICryptoTransform trans = rm.CreateDecryptor(pdb.GetBytes(16), pdb.GetBytes(16));

         using (MemoryStream ms = new MemoryStream(data))
         {
            using (CryptoStream cs = new CryptoStream(ms, trans, CryptoStreamMode.Read))
            {
               // The plain text is never longer than the padded cipher text, so a buffer of the
               // input's length is large enough, and it is trimmed below to the bytes actually
               // read.
               byte[] decryptedData = new byte[data.Length];
               int num2 = cs.Read(decryptedData, 0, decryptedData.Length);
               if (num2 < decryptedData.Length)
               {
                  byte[] sizedDecryptedData = new byte[num2];
                  Buffer.BlockCopy(decryptedData, 0, sizedDecryptedData, 0, num2);
                  return sizedDecryptedData;
               }
               return decryptedData;
            }
         }
      }

      /// <summary>
      /// Splits on commas or semicolons and parses each trimmed token. "7, 9" gives [7, 9]. An
      /// empty string gives one empty token, int.Parse throws, and the method returns false. A null
      /// input also returns false. On false, callers keep their old array.
      /// </summary>
      private static bool ParseIntsToArray(string listString, ref int[] tempWolPorts)
      {
         bool readAllInts = true;
         
         try
         {
            // parse the semicolon or comma separated string into an array
            string[] strVals = listString.Split(new char[] { ',', ';' });
            
            tempWolPorts = new int[strVals.Length];

            for(int i = 0; i < strVals.Length; ++i)
            {
               // this is where an exception will come from if one of the numbers not a valid int.
               tempWolPorts[i] = int.Parse(strVals[i].Trim());
            }
         }
         catch(Exception ex)
         {
            string msg = ex.Message;
            readAllInts = false;
         }

         return readAllInts;
      }

      /// <summary>
      /// Splits on '|' and matches each trimmed token case-insensitively against the listed enum
      /// names, combining matches with OR. "Basic_0 | SendToIPs" sets those two flags. Unknown
      /// tokens are skipped, so the method still returns true; only an exception, such as a null
      /// input, returns false.
      /// </summary>
      private static bool ParseWolTechniquestToUse(string wolTechniques, ref EWolTechnique tempWolTechniquesToUse)
      {
         bool readAllTokens = false;
         
         try
         {
            // Starts from zero, so only the flags named in the string end up set.
            tempWolTechniquesToUse = 0;

            string[] stringTokens = wolTechniques.Split(new char[] { '|' });
            for(int i=0; i<stringTokens.Length; ++i)
            {
               string thisToken = stringTokens[i].Trim();
               if(thisToken.ToLower().Equals((EWolTechnique.None).ToString().ToLower()))
               {
                  tempWolTechniquesToUse |= EWolTechnique.None;
               }
               else if (thisToken.ToLower().Equals((EWolTechnique.Basic_0).ToString().ToLower()))
               {
                  tempWolTechniquesToUse |= EWolTechnique.Basic_0;
               }
               else if (thisToken.ToLower().Equals((EWolTechnique.Basic_255).ToString().ToLower()))
               {
                  tempWolTechniquesToUse |= EWolTechnique.Basic_255;
               }
               else if (thisToken.ToLower().Equals((EWolTechnique.SendToTargetIP).ToString().ToLower()))
               {
                  tempWolTechniquesToUse |= EWolTechnique.SendToTargetIP;
               }
               else if (thisToken.ToLower().Equals((EWolTechnique.SendToIPs).ToString().ToLower()))
               {
                  tempWolTechniquesToUse |= EWolTechnique.SendToIPs;
               }
               else if (thisToken.ToLower().Equals((EWolTechnique.UseLocalNetmask).ToString().ToLower()))
               {
                  tempWolTechniquesToUse |= EWolTechnique.UseLocalNetmask;
               }
               else if (thisToken.ToLower().Equals((EWolTechnique.UseTargetNetmask).ToString().ToLower()))
               {
                  tempWolTechniquesToUse |= EWolTechnique.UseTargetNetmask;
               }
            }
            
            readAllTokens = true;
         }
         catch(Exception ex)
         {
            string msg = ex.Message;
            readAllTokens = false;
         }

         return readAllTokens;
      }

      private static string EncryptString_Base64(string stringToEncrypt)
      {
         try
         {
            byte[] entropyBytes = Encoding.ASCII.GetBytes(HardcodedRandomlyGeneratedString);
            
            // The string is encoded as UTF-16 bytes, protected with the entropy and scope above,
            // and Base64-encoded for the XML attribute.
            byte[] encryptedBytes = ProtectedData.Protect(Encoding.Unicode.GetBytes(stringToEncrypt), entropyBytes, ProtectionScope);
            return Convert.ToBase64String(encryptedBytes);
         }
         catch (Exception e)
         {
            // Failures are traced and turned into an empty string, so the caller never sees the
            // exception.
            m_tracer.Error("ConsoleConfig: Error Encrypting data", e);
            return string.Empty;
         }
      }

      private static string DecryptString_Base64(string b64StringToDecrypt)
      {
         try
         {
            byte[] entropyBytes = Encoding.ASCII.GetBytes(HardcodedRandomlyGeneratedString);
            
            byte[] encryptedBytes = Convert.FromBase64String(b64StringToDecrypt);
            // Unprotect needs the same entropy and scope that were used to protect. Bad Base64, or
            // data protected on another machine, lands in the catch and yields an empty password.
            byte[] decryptedBytes = ProtectedData.Unprotect(encryptedBytes, entropyBytes, ProtectionScope);
            return Encoding.Unicode.GetString(decryptedBytes);
         }
         catch (Exception e)
         {
            m_tracer.Error("ConsoleConfig: Error Decrypting data", e);
            return string.Empty;
         }
      }
   }
}
