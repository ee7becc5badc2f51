/*
 * Holds the server's settings as a process-wide singleton: it is filled with defaults, overlaid
 * from an XML file in the server config folder, upgraded to the current file version, and kept in
 * step with that file by a watcher. The static constructor builds the singleton, loads it, enables
 * the watcher, applies upgrades, deep-copies a snapshot into m_LastConfig and checks the
 * watchable-property table. When the file's last-write time changes, OnFileChangedEvent reloads
 * it, raises OnReload, diffs the singleton against the snapshot and runs the queued per-property
 * notifications that handlers registered through Subscribe receive. Loads and saves run in retry
 * loops and share m_AccessLock with Instance. Two static helpers lay out the web console and
 * wake-up service folders and copy their files from the snap-in directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Utility class for managing the server configuration
    /// </summary>
    public class ServerConfig : ServerConfigXmlBase, IDisposable
    {
        #region private members

        /// <summary>
        /// Written as the root's version attribute on save. A loaded file whose version is below
        /// this gets every upgrade step newer than its own version applied at startup.
        /// </summary>
        private const int FileVersion = 1;
        private SqlConfig m_SqlConfig;
        private SoapConfig m_SoapConfig;
        private DiscoveryGroupsConfig m_DiscoveryGroupsConfig;
        private CertificateConfig m_DefaultCertificate;
        /// <summary>
        /// The singleton returned by Instance and written by Save. It is assigned before its own
        /// first load so that LoadFromXml's Instance.CopyFrom targets it.
        /// </summary>
        private static ServerConfig m_CoreServerConfig;
        /// <summary>
        /// Guards file reads and writes, the comparison after a reload, and reads of Instance. As a
        /// Monitor lock it can be re-entered by the same thread, which happens when LoadFromXml
        /// reads Instance while already holding it.
        /// </summary>
        private static object m_AccessLock = new object();

        #endregion

        #region private properties

        /// <summary>
        /// Created first in the static constructor, before any instance exists, because the
        /// ServerConfigXmlBase constructor passes it to its base.
        /// </summary>
        [XmlIgnore]
        internal static Tracing Tracer { get; set; }

        /// <summary>
        /// Deep-copied snapshot of the last known settings. Each reload is diffed against it, and
        /// it is refreshed only when a difference is found. Its watcher is disposed right after
        /// creation and never enabled.
        /// </summary>
        private static ServerConfig m_LastConfig;

        public static object m_CoreConsolesLock = new object();

        #endregion

        #region Notification event

        /// <summary>
        /// Rebuilt on every file-triggered reload: it is cleared, filled with one deferred call per
        /// changed property, then invoked once outside the lock.
        /// </summary>
        private event Action OnPropertyChanged;

        #endregion

        #region private settings

        // We monitor changes to ServerConfig.xml in case we're running the core service
        // as well as in case we're run as the UI.

        private bool Disposed { get; set; }

        /// <summary>
        /// File watcher
        /// </summary>
        private FileSystemWatcher FileWatcher { get; set; }

        #endregion

        #region public properties

        /// <summary>
        /// Returns the name of the settings file.
        /// </summary>
        private string FileName
        {
            get { return "ServerConfig.xml"; }
        }

        /// <summary>
        /// Returns the full path of the config file
        /// </summary>
        private string FilePath
        {
            get { return ServerConstants.ServerConfigPath; }
        }

        /// <summary>
        /// Returns full path and file name of the settings file.
        /// </summary>
        private string FileFullName
        {
            // FilePath is concatenated directly with the name, so ServerConstants.ServerConfigPath
            // must end with a path separator for this to name a file inside that folder.
            get { return FilePath + FileName; }
        }

        [XmlIgnore]
        public ServerId ServerId
        {
            // A new ServerId is built from MachineId on each read, so it follows any reload of the
            // serverid attribute.
            get { return new ServerId(MachineId); }
        }

        /// <summary>
        /// Returns the workstation's host name.
        /// </summary>
        [XmlIgnore]
        public string HostName
        {
            // Resolves the local host name through DNS on every read rather than caching it, so
            // each read can block on name resolution or throw if it fails.
            get { return Dns.GetHostEntry(Dns.GetHostName()).HostName; }
        }

        [XmlIgnore]
        public bool Configured
        {
            get
            {
                // True only when the certificate and data store both report configured, the core
                // database is exactly Version4_17, the enterprise, reporting and membership
                // databases all report Successful, and MachineId differs from the default GUID
                // that SetupDefaultValues and LoadXml fall back to.
                return
                    DefaultCertificate.Configured &&
                    DataStore.Configured
                    && DataStore.CoreDatabaseVersion == EDatabaseVersion.Version4_17
                    && DataStore.EnterpriseDatabaseStatus == EDatabaseStatus.Successful
                    && DataStore.ReportingDatabaseStatus == EDatabaseStatus.Successful
                    && DataStore.MembershipDatabaseStatus == EDatabaseStatus.Successful
                    && MachineId != ServerConstants.DefaultServerGuid;
            }
        }

        [XmlIgnore]
        public string Version
        {
            get
            {
                return ServerConstants.AssemblyVersion;
            }
        }

        [XmlIgnore]
        public string ProductName
        {
            get
            {
                return ServerConstants.AssemblyProduct;
            }
        }

        // CORE-13445 start
        public int ServicePortNumber { get; set; }
        // CORE-13445 end

        [XmlIgnore]
        public int UpgradeVersion { get; private set; }

        /// <summary>
        /// XmlIgnore keeps this list runtime-only: it is never written to or read from the file,
        /// and SetupDefaultValues starts it empty.
        /// </summary>
        [XmlIgnore]
        public List<String> ConnectedUsers { get; set; }

        public TimeSpan LogEventsExpiry { get; set; }

        public DateTime LogCoreAnalytics { get; set; }

        public int MaxNoOfDaysToSendCoreAnalytics { get; set; }

        public string CoreAnalyticsURL { get; set; }
        
        /// <summary>
        /// Excluded from element serialization. It travels only as the serverid attribute through
        /// SaveXml and LoadXml, and ServerConfigXmlBase returns it as the encryption key.
        /// </summary>
        [XmlIgnore]
        public string MachineId { get; set; }

        public string CoreStatusWebPageURL { get; set; }

        public bool EnabledNamedPipeConnections { get; set; }

        public bool EnableCoreStatusService { get; set; }

        public bool EnableCoreStatusWebPage
        {
            get { return false; }
            set { return; }
        }

        public EAddressMode AddressMode { get; set; }

        public TimeSpan RemoteLaunchFileTransferTimeout { get; set; }

        public bool AutoRefreshWks { get; set; }

        public TimeSpan AutoRefreshWksDelay { get; set; }

        public AutoInstallConfig AutoInstall { get; set; }

        public WcfServiceConfig ServiceConfig { get; set; }

        public GroupsManagerConfig GroupsManager { get; set; }

        public SqlConfig DataStore
        {
            get { return m_SqlConfig; }
            set { m_SqlConfig = value; }
        }

        public TaskProcessorConfig TaskProcessor { get; set; }

        public SynchronousCoreActionsConfig CoreActions { get; set; }

        public SoapConfig SoapComm
        {
            get { return m_SoapConfig; }
            set { m_SoapConfig = value; }
        }

        public WorkstationCommunication WorkstationCommunication { get; set; }

        public WorkstationNotificationsConfig WorkstationNotifications { get; set; }

        public UpdateWindowsConfig UpdateWindows { get; set; }

        /// <summary>
        /// Gets/sets the DiscoveryGroupsConfig
        /// </summary>
        public DiscoveryGroupsConfig DiscoveryGroupsConfig
        {
            get { return m_DiscoveryGroupsConfig; }
            set { m_DiscoveryGroupsConfig = value; }
        }
        
        /// <summary>
        /// Gets/sets the default certificate
        /// </summary>
        public CertificateConfig DefaultCertificate
        {
            get { return m_DefaultCertificate; }
            set { m_DefaultCertificate = value; }
        }

        public WebConsoleConfig WebConsole { get; set; }

        public AlertsConfig Alerts { get; set; }

        public SmtpServerConfig SmtpServer { get; set; }

        public CoreEtlConfig CoreEtl { get; set; }

        public CoreStatusColumnConfiguration WorkstationOnlineStatusConfig { get; set; }

        public CoreAlertsConfig CoreAlerts { get; set; } 

        #endregion

        #region ui overrides

        protected override string FileDescription
        {
            get
            {
                return
                    "\r\n" +
                    "Server configuration.  The server will automatically reload this file when the stored contents change.\r\n" +
                    "NOTE: On Vista, all manual edits to this file will be ignored unless you first elevate your privileges to 'Administrator'\r\n"
                    ;
            }
        }

        #endregion

        #region events

        #region ConfigReload

        /// <summary>
        /// Static, and raised after each watcher-triggered reload whether or not any value changed.
        /// It fires before the property-level notifications and outside m_AccessLock.
        /// </summary>
        public static event ServerConfigReloadHanlder OnReload;

        #endregion

        #endregion

        #region methods

        #region WatchableServerPropertiesEvents

        /// <summary>
        /// Runs once at the end of the static constructor and reports problems through Tracer.Error
        /// instead of throwing, so a bad enum entry shows up in the trace rather than stopping
        /// startup.
        /// </summary>
        static void ValidateWatchables()
        {
            // Validate that every enum value of WatchableServerProperties has a WatchableAttribute

            Type watchablesType = typeof(EWatchableServerProperties);
            Type watchableAttributeType = typeof(WatchableAttribute);
            // The public static fields of an enum type are its named values, so the loop below
            // visits each EWatchableServerProperties member once.
            System.Reflection.BindingFlags fieldBindings = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetField;

            Type serverConfigType = typeof(ServerConfig);
            System.Reflection.BindingFlags propertyBindings = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public;
            // Only public instance properties count as targets, so a name that matches only a
            // private or static property is reported as invalid.
            System.Reflection.PropertyInfo[] availableProperties = serverConfigType.GetProperties(propertyBindings);

            foreach (System.Reflection.FieldInfo field in watchablesType.GetFields(fieldBindings))
            {
                WatchableAttribute[] atts = (field.GetCustomAttributes(watchableAttributeType, true) as WatchableAttribute[]);
                if (atts == null)
                {
                    Tracer.Error("EWatchable does not have WatchableAttribute: EWatchableServerProperties." + field.Name);
                }
                else
                {
                    // Any count other than exactly one lands here, including a member with no
                    // attribute at all, which yields an empty array.
                    if (atts.Length != 1)
                    {
                        Tracer.Error("Multiple WatchableAttributes for EWatchableServerProperties." + field.Name);
                    }
                    else
                    {
                        bool isValid = true;
                        // Once a name fails to match, isValid stays false and the remaining names
                        // are skipped. For names {"A","B"} where only A is a property, the first
                        // pass sets true, the second sets false, and the entry is reported.
                        foreach (string name in atts[0].Names)
                        {
                            if (isValid)
                            {
                                isValid = false;
                                foreach (System.Reflection.PropertyInfo property in availableProperties)
                                {
                                    if (name.Equals(property.Name))
                                    {
                                        isValid = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!isValid)
                        {
                            Tracer.Error("Invalid list of watchable names for EWatchableServerProperties." + field.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps an enum value to the property names in its WatchableAttribute by comparing each
        /// field's name with Enum.GetName for that value.
        /// </summary>
        static IEnumerable<string> GetWatchedProperties(EWatchableServerProperties watchable)
        {
            Type watchablesType = typeof(EWatchableServerProperties);
            Type watchableAttributeType = typeof(WatchableAttribute);
            System.Reflection.BindingFlags fieldBindings = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetField;

            foreach (System.Reflection.FieldInfo field in watchablesType.GetFields(fieldBindings))
            {
                if (field.Name.Equals(System.Enum.GetName(watchablesType, watchable)))
                    return (field.GetCustomAttributes(watchableAttributeType, true) as WatchableAttribute[])[0].Names;
            }
            // Reached when the value has no named member, such as an integer cast to the enum that
            // matches no field. In that case Enum.GetName returns null and no field name equals
            // it.
            throw new InvalidOperationException("No watchable properties for the given watchable: " + watchable);
        }

        /// <summary>
        /// This must be thread-safe, because the handler might be a console form that's not ready to handle notifications on the notification thread
        /// </summary>
        public static void Subscribe(EWatchableServerProperties watchable, PropertyValueChangedHandler handler)
        {
            // One watchable can cover several properties, so the handler is registered once per
            // name on the singleton. Unsubscribe must receive the same watchable and handler to
            // remove each of these registrations.
            foreach (string propertyName in GetWatchedProperties(watchable))
            {
                Instance.SubscribeToPropertyChangedEvent(propertyName, handler);
            }
        }

        /// <summary>
        /// This must be thread-safe, because the handler might be a console form that's not ready to be notified on the notification thread
        /// </summary>
        public static void Unsubscribe(EWatchableServerProperties watchable, PropertyValueChangedHandler handler)
        {
            foreach (string propertyName in GetWatchedProperties(watchable))
            {
                Instance.UnsubscribeFromPropertyChangedEvent(propertyName, handler);
            }
        }

        #endregion

        #region Serialization

        #region ObjectCloning

        protected override bool EvaluateProperty(System.Reflection.PropertyInfo property)
        {
            // By default, we compare all properties, as long as they are readable and writable.
            return true;
        }

        #endregion

        #region Destruction

        /// <summary>
        /// Destructor
        /// </summary>
        ~ServerConfig()
        {
            // Only Dispose(false) runs from the finalizer, and it releases nothing, because
            // Dispose(bool) disposes the watcher only when isDisposing is true.
            Dispose(false);
        }

        /// <summary>
        ///  Disposes the resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose and clean up all resources
        /// </summary>
        /// <param name="isDisposing">Indicate if it is a disposing</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // dispose if it is not already disposed
            if (!Disposed & isDisposing)
            {
                // Guarded by Disposed, so a second Dispose call does not dispose the watcher
                // again.
                FileWatcher.Dispose();
                Disposed = true;
            }
        }

        #endregion

        #region Save and Load Server Info

        /// <summary>
        /// Builds the web console site folder under the common application data folder and copies
        /// into it the pages, localized resources, assemblies and images the site needs, taking
        /// them from the snap-in execution directory. Only the assembly copies are retried; any
        /// other failed copy throws and stops the remaining steps.
        /// </summary>
        public static void EnsureWebWolFilesExists()
        {
            // The site folder is named by WebConsole.SiteName, so Instance.WebConsole and its
            // SiteName must be set before this runs.
            string webWOLSiteEnvVar = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obvilix\Obvilix Core 3\Server\" + ServerConfig.Instance.WebConsole.SiteName; //Use the CommonApplicationData Environment variable to derive the Virtual ProgramData path for the app
            string webWOLDir = webWOLSiteEnvVar + @"\ObvilixCoreWebConsole";
            if (!Directory.Exists(webWOLDir))
            {
                Directory.CreateDirectory(webWOLDir);
            }
            // This path ends with a separator, so the subfolder names below are appended directly.
            string webWolDir = webWOLDir + @"\" + "Wol" + @"\";
            // Directory.CreateDirectory creates every missing parent, so creating App_Data also
            // creates the Wol folder. Likewise, the first culture folder below also creates bin.
            if (!Directory.Exists(webWolDir + "App_Data"))
            {
                Directory.CreateDirectory(webWolDir + "App_Data");
            }
            string appLocalResourcesDir = webWolDir + "App_LocalResources";
            if (!Directory.Exists(appLocalResourcesDir) )
            {
                Directory.CreateDirectory(appLocalResourcesDir);
            }
            if (!Directory.Exists(webWolDir + "Images"))
            {
                Directory.CreateDirectory(webWolDir + "Images");
            }
            string webWolDirBinDir = webWolDir + "bin" + @"\";
            if (!Directory.Exists(webWolDirBinDir + "de"))
            {
                Directory.CreateDirectory(webWolDirBinDir + "de");
            }
            if (!Directory.Exists(webWolDirBinDir + "es"))
            {
                Directory.CreateDirectory(webWolDirBinDir + "es");
            }
            if (!Directory.Exists(webWolDirBinDir + "fr"))
            {
                Directory.CreateDirectory(webWolDirBinDir + "fr");
            }
            if (!Directory.Exists(webWolDirBinDir + "ja"))
            {
                Directory.CreateDirectory(webWolDirBinDir + "ja");
            }
            if (!Directory.Exists(webWolDirBinDir + "zh-chs"))
            {
                Directory.CreateDirectory(webWolDirBinDir + "zh-chs");
            }

            string consoleCommonResourcesDll = "ConsoleCommon.resources.dll";

            // Must list the same cultures as the folders created above, because each copy targets
            // bin plus the culture name.
            string[] localeArray = { "de",
                                     "es",
                                     "fr",
                                     "ja",
                                     "zh-chs"
                                   };

            string webWOLSourceDir;
            string snapinExecutionDir;

            snapinExecutionDir = ConsoleConstants.SnapinDllExecutionDir();
            webWOLSourceDir = snapinExecutionDir + @"WebSites\WebWol\";

            string sourceDir = snapinExecutionDir;

            // dll
            foreach (string locale in localeArray)
            {
                // Satellite resource assemblies come from the culture subfolders of the snap-in
                // directory. Overwrite is true, so reruns replace existing copies.
                File.Copy(sourceDir + locale + "\\" + consoleCommonResourcesDll, webWolDirBinDir + locale + "\\" + consoleCommonResourcesDll, true);
            }

            string ajaxControlToolkit = "AjaxControlToolkit.dll";
            string ajaxControlToolkitResources = "AjaxControlToolkit.resources.dll";
            foreach (string locale in localeArray)
            {
                // The neutral toolkit assembly goes to bin, and its resource assembly goes to each
                // culture folder.
                File.Copy(webWOLSourceDir + "Ajax" + @"\" + ajaxControlToolkit, webWolDirBinDir + ajaxControlToolkit, true);
                File.Copy(webWOLSourceDir + "Ajax" + @"\" + locale + @"\" + ajaxControlToolkitResources, webWolDirBinDir + locale + @"\" + ajaxControlToolkitResources, true);
            }

            // These pages and the config file go to the site root, not to bin.
            string[] webWolFilesToCopy = {"Default.aspx", "Global.asax", "web.config"}; 

            foreach (string fileName in webWolFilesToCopy)
            {
                File.Copy(webWOLSourceDir + fileName, webWolDir + @"\" + fileName, true );
            }

            string[] aspxResxFiles = {"Default.aspx.de.resx", "Default.aspx.es.resx", "Default.aspx.fr.resx", "Default.aspx.ja.resx", "Default.aspx.resx", "Default.aspx.zh-chs.resx"};
            foreach (string aspxResxFile in aspxResxFiles)
            {
                // Copies the neutral resource file and one file per culture for Default.aspx into
                // App_LocalResources.
                File.Copy(webWOLSourceDir + @"App_LocalResources\" + aspxResxFile, appLocalResourcesDir + @"\" + aspxResxFile, true);
            }
            string[] coreAndConsoleCommonAssembliesToCopy = {"CommonTypes.dll", 
                                                                "ConsoleCommon.dll", 
                                                                "ConsoleSDK.dll",
                                                                "CoreLoadin.dll",                                                               
                                                                "CoreServiceHost.dll",
                                                                "DataStoreAccess.dll",
                                                                "Obvilix.Core.WakeOnLan.dll",
                                                                "Obvilix.Core.Agent.dll",
                                                                "ServerCommon.dll",
                                                                "ServiceContracts.dll",
                                                                "ServiceInfrastructure.dll",
                                                                "TaskProcessor.dll",
                                                                "WebWOL.dll",
                                                                "SoapCommon.dll",
                                                                "WakeupApi.dll",                                                                                                                             
                                                                "GroupsManager.dll",
                                                                "LoadinManager.dll",
                                                                "WOL.dll"};   

            foreach (string assembly in coreAndConsoleCommonAssembliesToCopy)
            {
                // Each assembly gets up to three attempts. After failure i the thread sleeps
                // 150*i*i ms: 150, 600 and 1350 ms, about 2.1 s in all, counting a sleep after the
                // last failure.
                int maxAttempts = 3;

                string sourceAssembly = snapinExecutionDir  + assembly;
                string destAssembly = webWolDirBinDir + assembly;

                for (int i = 1; i <= maxAttempts; i++)
                {
                    try
                    {
                        File.Copy(sourceAssembly, destAssembly, true);
                    }
                    catch (System.Exception)
                    {
                        // A file that still fails after three attempts is only logged. The method
                        // goes on with the next assembly and does not throw.
                        Tracer.Warning("Unable to copy web site file to web site directory: " + sourceAssembly);                            
                        System.Threading.Thread.Sleep(150 * i * i);
                        continue;
                    }
                    // Reached only after a successful copy, ending the attempts for this assembly.
                    break;
                }
            }

            string[] defaultFilesToCopy = {"Banner.jpg", 
                                           "BannerBackground.jpg", 
                                           "BannerLeft.jpg", 
                                           "BannerRight.jpg", 
                                           "FrameBottom.gif", 
                                           "FrameBottomRepeat.gif", 
                                           "FrameLeftBottom.gif", 
                                           "FrameLeftTop.gif", 
                                           "FrameRightBottom.gif", 
                                           "FrameRightTop.gif", 
                                           "FrameTop.gif", 
                                           "FrameTopRepeat.gif", 
                                           "IsNotRelay.gif", 
                                           "LeftSide.gif", 
                                           "Relay.jpg", 
                                           "RightSide.gif"
                                          };

            foreach (string file in defaultFilesToCopy)
            {
                // The resource key is the file name up to its last dot; for example,
                // FrameTopRepeat.gif is looked up as FrameTopRepeat.
                object image = ConsoleResourceMgr.GetObject(file.Substring(0, file.LastIndexOf(".")));
                Tracer.Assert(image != null, "EnsureWebWolFilesExists");
                // A missing resource is reported through Tracer.Assert and then skipped, so that
                // image file is simply not written.
                if (image != null)
                {
                    (image as Bitmap).Save(webWolDir + @"Images\" + file);
                }
            }
        }

        /// <summary>
        /// Does for the wake-up API site what EnsureWebWolFilesExists does for the web console. It
        /// creates the WakeupApi folder tree under the same site folder, then copies culture
        /// resources, the service and config files, and assemblies, retrying only the assembly
        /// copies.
        /// </summary>
        public static void EnsureWakeupServiceFilesExists()
        {
            string sourceDir = string.Empty;
            // Uses the same site folder as the web console, so WebConsole.SiteName must be set
            // here too.
            string webWakeupApiSiteEnvVar = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obvilix\Obvilix Core 3\Server\" + ServerConfig.Instance.WebConsole.SiteName; //Use the CommonApplicationData Environment variable to derive the Virtual ProgramData path for the app
            
            string snapinSourceDir = ConsoleConstants.SnapinDllExecutionDir();
            sourceDir = snapinSourceDir + @"WebSites\WakeupApi\";

            string destDir = webWakeupApiSiteEnvVar + @"\WakeupApi";
            if (!Directory.Exists(destDir))
            {                
                Directory.CreateDirectory(destDir);
            }
            string wakeupApiAppDir = destDir + @"\";
            if (!Directory.Exists(wakeupApiAppDir + "App_Data"))
            {
                Directory.CreateDirectory(wakeupApiAppDir + "App_Data");
            }
            // The first culture folder created below also creates bin, since CreateDirectory
            // builds missing parents.
            string wakeupApiAppBinDir = destDir + @"\bin" + @"\";
            if (!Directory.Exists(wakeupApiAppBinDir + "de"))
            {
                Directory.CreateDirectory(wakeupApiAppBinDir + "de");
            }
            if (!Directory.Exists(wakeupApiAppBinDir + "es"))
            {
                Directory.CreateDirectory(wakeupApiAppBinDir + "es");
            }
            if (!Directory.Exists(wakeupApiAppBinDir + "fr"))
            {
                Directory.CreateDirectory(wakeupApiAppBinDir + "fr");
            }
            if (!Directory.Exists(wakeupApiAppBinDir + "ja"))
            {
                Directory.CreateDirectory(wakeupApiAppBinDir + "ja");
            }
            if (!Directory.Exists(wakeupApiAppBinDir + "zh-chs"))
            {
                Directory.CreateDirectory(wakeupApiAppBinDir + "zh-chs");
            }

            string consoleCommonResourcesDll = "ConsoleCommon.resources.dll";

            string[] localeArray = { "de",
                                     "es",
                                     "fr",
                                     "ja",
                                     "zh-chs"
                                   };



            // dll
            foreach (string locale in localeArray)
            {
                // These copies have no retry, so a missing or locked resource file throws and ends
                // the method.
                File.Copy(snapinSourceDir + locale + @"\" + consoleCommonResourcesDll, wakeupApiAppBinDir + locale + @"\" + consoleCommonResourcesDll, true);
            }

            string[] wakeupApiFilesToCopy = { "WakeupApiService.svc", "web.config" };

            foreach (string fileName in wakeupApiFilesToCopy)
            {
                // The service file and web.config go to the WakeupApi root, not to bin.
                File.Copy(sourceDir + fileName, destDir + @"\" + fileName, true);
            }
            string[] wakeupAssembliesToCopy = {"CommonTypes.dll", 
                                                "ConsoleCommon.dll", 
                                                "ConsoleSDK.dll",
                                                "CoreLoadin.dll",                                               
                                                "CoreServiceHost.dll",
                                                "DataStoreAccess.dll",
                                                "GroupsManager.dll",
                                                "LoadinManager.dll",
                                                "ServerCommon.dll",
                                                "ServiceContracts.dll",
                                                "ServiceInfrastructure.dll", 
                                                "SoapCommon.dll",                                               
                                                "TaskProcessor.dll",
                                                "WakeupApi.dll",
                                                "WakeupApiContract.dll",
                                                "WakeupApiService.dll",
                                                "Obvilix.Core.Agent.dll"};       
      
            foreach (string assembly in wakeupAssembliesToCopy)
            {                
                    // Same three-attempt pattern as the web console copy: sleeps of 150, 600 and
                    // 1350 ms, then a logged warning with no exception.
                    int maxAttempts = 3;

                    string sourceAssembly = snapinSourceDir + assembly;
                    string destAssembly = wakeupApiAppBinDir + assembly;

                    for (int i = 1; i <= maxAttempts; i++)
                    {
                        try
                        {
                            File.Copy(sourceAssembly, destAssembly, true);
                        }
                        catch (System.Exception)
                        {
                            Tracer.Warning("Unable to copy web site file to web site directory: " + sourceAssembly);                            
                            System.Threading.Thread.Sleep(150 * i * i);
                            continue;
                        }
                        break;
                    }
                
            }


        }

        /// <summary>
        /// Builds default settings.
        /// </summary>
        private void SetupDefaultValues()
        {
            // Runs on the singleton before the first load. When no file exists, LoadFromXml
            // returns without changes, so these are the effective settings, and because
            // UpgradeVersion equals FileVersion no upgrade steps run.
            this.UpgradeVersion = FileVersion;
            this.ServicePortNumber = ServerConstants.DefaultServicePortNumber;
            // The default GUID marks an unconfigured server; Configured stays false until a real
            // ID replaces it.
            this.MachineId = ServerConstants.DefaultServerGuid;
            // TimeSpan(5,0,0,0) is five days. Below, (1,0,0) is one hour and (0,5,0) is five
            // minutes.
            this.LogEventsExpiry = new TimeSpan(5, 0, 0, 0);
            this.RemoteLaunchFileTransferTimeout = new TimeSpan(1, 0, 0);
            this.AutoRefreshWks = false;
            this.AutoRefreshWksDelay = new TimeSpan(0, 5, 0);
            this.ConnectedUsers = new List<string>();
            this.DataStore = new SqlConfig("344_Grendel.Q92", 360);
            this.TaskProcessor = new TaskProcessorConfig();
            this.CoreActions = new SynchronousCoreActionsConfig();
            this.SoapComm = new SoapConfig();
            this.AutoInstall = new AutoInstallConfig();
            this.ServiceConfig = new WcfServiceConfig();
            this.DiscoveryGroupsConfig = new DiscoveryGroupsConfig();
            // Assigns the backing field directly, which matches what the DefaultCertificate setter
            // does, since that setter only stores the value.
            this.m_DefaultCertificate = new CertificateConfig();
            this.GroupsManager = new GroupsManagerConfig();
            this.WebConsole = new WebConsoleConfig();
            this.Alerts = new AlertsConfig();
            this.SmtpServer = new SmtpServerConfig();
            this.WorkstationCommunication = new WorkstationCommunication();
            this.WorkstationNotifications = new WorkstationNotificationsConfig();
            this.UpdateWindows = new UpdateWindowsConfig();
            this.CoreEtl = new CoreEtlConfig();
            this.WorkstationOnlineStatusConfig = new CoreStatusColumnConfiguration();
            this.CoreAlerts = new CoreAlertsConfig();
            this.EnableCoreStatusService = true;
            this.EnabledNamedPipeConnections = true;
            this.AddressMode = EAddressMode.Hostname;
            this.MaxNoOfDaysToSendCoreAnalytics = 90;
            this.CoreAnalyticsURL = string.Empty;
            this.CoreStatusWebPageURL = @"http://localhost/ObvilixCoreServer/";
            this.EnableCoreStatusWebPage = false;
        }

        /// <summary>
        /// Provides the ability to manipulate the resulting XML document.
        /// </summary>
        /// <param name="writer">XmlDocument</param>
        protected override void SaveXml(XmlWriter writer)
        {
            // Both values are XmlIgnore, so these root attributes are their only place in the
            // file. LoadXml reads the same two names back.
            writer.WriteAttributeString("version", UpgradeVersion.ToString());
            writer.WriteAttributeString("serverid", MachineId);
            base.SaveXml(writer);
        }

        /// <summary>
        /// Loads the settings from the config file.
        /// </summary>
        protected override void LoadXml(XmlReader reader)
        {
            // A missing attribute reads as 0, below FileVersion, so every upgrade applies. A
            // non-numeric value makes int.Parse throw, and the unreadable file is deleted.
            UpgradeVersion = int.Parse(reader.GetAttribute("version") ?? "0");
            // A file without serverid gets the default GUID, which leaves Configured false.
            MachineId = reader.GetAttribute("serverid") ?? ServerConstants.DefaultServerGuid;
            base.LoadXml(reader);
        }

        /// <summary>
        /// Provides the ability to manipulate the settings file after it has been imported.
        /// </summary>
        protected override void ReadProperty(XmlReader reader, System.Reflection.PropertyInfo property)
        {

            // Only WebConsole gets custom handling; every other property goes to the base reader.
            if (property.Name == "WebConsole")
            {
                // Advances the reader one node before the nested value is deserialized.
                reader.Read();
                try
                {
                    XmlSerializer serializer = new XmlSerializer(property.PropertyType);
                    object value = serializer.Deserialize(reader);

                    property.SetValue(this, value, null);
                }
                catch (InvalidOperationException)
                {
                    //This is a special way to upgrade from FC 3.1 to FC 4.0   
                    Tracer.Trace("Handled InvalidOperationException while reading WebConsole property, trying to deserialize using the FC3.1 type.");

                    // If the first read fails, the element is read again as the older
                    // WebWolConsoleConfig type and wrapped as WebWolConsole inside a fresh
                    // WebConsoleConfig. If this second read also fails, its exception leaves
                    // ReadProperty.
                    XmlSerializer serializer = new XmlSerializer(typeof(WebWolConsoleConfig));

                    WebWolConsoleConfig previousWebWolConsoleConfig = (WebWolConsoleConfig)serializer.Deserialize(reader);
                    WebConsoleConfig newWebConsoleConfig = new WebConsoleConfig();
                    newWebConsoleConfig.WebWolConsole = previousWebWolConsoleConfig;

                    
                    property.SetValue(this, newWebConsoleConfig, null);                    
                }            
            }
            else
            {
                base.ReadProperty(reader, property);
            }
        }

        /// <summary>
        /// Applies the upgrade for each version unless the version in the configuration element is already updated.
        /// </summary>
        /// <param name="oldVersion">int</param>
        private void ApplyUpdates(int oldVersion)
        {
            // Steps run in list order, and each runs only if its Version is above the file's. With
            // oldVersion 0, a version-1 step runs; with oldVersion 1, it does not.
            foreach (ServerConfigUpgrades.Upgrade upgrade in ServerConfigUpgrades.Upgrades)
            {
                if (upgrade.Version > oldVersion)
                {
                    upgrade.Apply(this);
                }
            }
        }

        private void EnsureServerDirectoryExists()
        {
            // Path.GetDirectoryName drops the last segment of FilePath, so if that path ends with
            // a separator, the config folder itself is what gets created.
            string directory = Path.GetDirectoryName(FilePath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        #region Config File Notification handling

        private void OnFileChangedEvent(object sender, FileSystemEventArgs fileChanged)
        {
            try
            {
                // Events stay off during the reload, so several Changed events from one write
                // cannot start overlapping reloads. The finally block turns them back on even if
                // the reload throws.
                FileWatcher.EnableRaisingEvents = false;

                Tracer.Trace("ServerConfig::OnFileChangedEvent");

                // Throws the last error if every attempt fails. The catch below only logs it, so
                // OnReload and the property handlers are not called for that change.
                LoadFromXmlWithRetry();

                // Copying the static event to a local before the null check keeps a concurrent
                // unsubscribe from leaving a null delegate to invoke.
                ServerConfigReloadHanlder handler = OnReload;
                if (handler != null)
                    handler();

                Action notificationDispatcher = null;

                lock (m_AccessLock)
                {
                    // Cleared so that only calls queued by the comparison below are dispatched.
                    // Each NotifyPropertyChange made during that comparison appends one.
                    OnPropertyChanged = null;

                    // A false result is taken to mean the settings differ from the snapshot. The
                    // snapshot is then refreshed, so the next reload compares against these
                    // values.
                    if (!Instance.EvaluatePropertyChanges(m_LastConfig))
                    {
                        // Updated the m_LastConfig object.
                        m_LastConfig.DeepCopyFrom(Instance);
                        ServerConfig.Tracer.Trace("Server config changed");
                    }
                    // Captured under the lock but invoked after it is released, so subscriber code
                    // runs without holding m_AccessLock and cannot block loads, saves or Instance
                    // reads on other threads.
                    notificationDispatcher = OnPropertyChanged;
                }

                if (notificationDispatcher != null)
                    notificationDispatcher();

            }
            catch (Exception e)
            {
                // Any failure, including a reload that used up its retries, is traced and
                // swallowed, so the exception does not escape the watcher's callback.
                Tracer.Trace("Unhandled exception while reloading server config", e);
            }
            finally
            {
                FileWatcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Defers instead of notifying at once. The property and its old and new values are
        /// captured in a closure and queued on OnPropertyChanged, to run after OnFileChangedEvent
        /// releases the lock.
        /// </summary>
        protected override void NotifyPropertyChange(System.Reflection.PropertyInfo property, object oldValue, object newValue)
        {
            OnPropertyChanged += delegate()
            {
                NotifyChanges(property, oldValue, newValue);
            };
        }

        /// <summary>
        /// Each queued call catches its own exception, so one failing subscriber does not stop the
        /// remaining calls in the multicast chain.
        /// </summary>
        private void NotifyChanges(System.Reflection.PropertyInfo property, object oldValue, object newValue)
        {
            try
            {
                base.NotifyPropertyChange(property, oldValue, newValue);
            }
            catch (Exception e)
            {
                ServerConfig.Tracer.Warning(string.Format("Unhandled exception while notifying subscribers that {0} changed", property.Name), e);
            }
        }

        #endregion

        private void SaveToXmlWithRetry()
        {
            // The delay doubles after every fourth attempt: 250 ms for the first three sleeps,
            // then 500 for the next four, then 1000, 2000 and 4000. The loop stops once another
            // sleep would bring the total to 25000 ms or more, which happens after 18 attempts and
            // 22750 ms slept.
            int delay = 250; // Double after every 4 attempts
            int sleep = 0;
            bool success = false;

            Exception lastException = null;

            for (int attemptCount = 1; true; attemptCount++)
            {
                try
                {
                    SaveToXml();
                    success = true;
                }
                catch (IOException e)
                {
                    Tracer.Trace("IO exception while saving server config xml.  Attempt " + attemptCount + " at ~" + sleep + "ms.");
                    success = false;
                    lastException = e;
                }
                catch (Exception e)
                {
                    Tracer.Trace("Exception while saving server config xml.  Attempt " + attemptCount + " at ~" + sleep + "ms.");
                    success = false;
                    lastException = e;
                }

                // Doubling is checked before the sleep, so the fourth failure already sleeps 500
                // ms.
                if (attemptCount % 4 == 0)
                {
                    delay *= 2;
                }

                // The check counts the sleep about to happen. After attempt 18, 22750 + 4000
                // reaches the limit and the loop ends without sleeping.
                if (success || (sleep + delay) >= 25000)
                {
                    break;
                }

                System.Threading.Thread.Sleep(delay);
                sleep += delay;
            }

            // A failed save is only logged. Unlike LoadFromXmlWithRetry it does not rethrow, so
            // Save returns normally.
            if (!success)
            {
                Tracer.Error("Cannot save " + FileName + " file after " + sleep + "ms.  No changes were made. ");
                if (lastException != null)
                {
                    Tracer.Error("Exception while saving file: ", lastException);
                }
            }
        }

        /// <summary>
        /// Saves the config file.
        /// </summary>
        private void SaveToXml()
        {
            // Only the singleton writes the file; any other instance returns here without saving.
            if (this != Instance)
            {
                Tracer.Trace("Save skipped - we are not the singleton instance");
                return;
            }

            lock (m_AccessLock)
            {
                // Open the config file for saving.
                try
                {
                    // File.Create creates or truncates the file. The write changes its last-write
                    // time, so the enabled watcher raises Changed and OnFileChangedEvent reloads
                    // and diffs the saved values.
                    using (FileStream stream = File.Create(FileFullName))
                    {
                        Tracer.Trace("ServerConfig::SaveToXml - file lock entered");
                        XmlSerializer serializer = new XmlSerializer(this.GetType());
                        serializer.Serialize(stream, this);
                        Tracer.Trace("ServerConfig::SaveToXml - file lock exited");
                    }
                }
                catch (Exception e)
                {
                    Tracer.Trace("Error while trying to save server configuration, re-throwing", e);
                    // Rethrown so the retry loop counts the failure and tries again.
                    throw;
                }
            }
            Tracer.Trace("Server config saved successfully");
        }

        /// <summary>
        /// This method implements retry logic around a call to LoadFromXml(). Because the file can be temporarily inaccessible
        /// due to a consumer (such as a console) reading the file.
        /// </summary>
        private void LoadFromXmlWithRetry()
        {       
            Tracer.Trace("ServerConfig::LoadFromXmlWithRetry called from " + Process.GetCurrentProcess().ProcessName);
            
            // Same schedule as SaveToXmlWithRetry: up to 18 attempts with about 22.75 s of
            // sleeping.
            int delay = 250; // Double after every 4 attempts
            int sleep = 0;
            bool success = false;

            Exception lastException = null;

            for (int attemptCount = 1; true; attemptCount++)
            {
                try
                {
                    LoadFromXml();
                    success = true;
                }
                catch (IOException e)
                {
                    Tracer.Trace("IO exception while reading server config xml.  Attempt " + attemptCount + " at ~" + sleep + "ms.");
                    success = false;
                    lastException = e;
                }
                catch (Exception e)
                {
                    Tracer.Trace("Exception while reading server config xml.  Attempt " + attemptCount + " at ~" + sleep + "ms.");
                    success = false;
                    lastException = e;
                }

                if (attemptCount % 4 == 0)
                {
                    delay *= 2;
                }

                if (success || (sleep + delay) >= 25000)
                {
                    break;
                }

                System.Threading.Thread.Sleep(delay);
                sleep += delay;
            }

            if (!success)
            {
                // Here sleep is the total time slept, for example 22750 ms when all 18 attempts
                // fail.
                Tracer.Error("Cannot read " + FileName + " file after " + sleep + "ms.  Giving up. ");
                if (lastException != null)
                {
                    Tracer.Error("Exception while reading file: ", lastException);
                    // Unlike the save path, a load that never succeeds rethrows. At startup this
                    // escapes the static constructor and surfaces as a
                    // TypeInitializationException; on a reload, OnFileChangedEvent catches it.
                    throw lastException;
                }
            }
        }

        /// <summary>
        /// Loads the server config file.
        /// </summary>
        private void LoadFromXml()
        {
            // Open the config file for reading.
            try
            {
                // The existence check and the read hold the same lock as SaveToXml, so within this
                // process a load never overlaps a write of the file.
                lock (m_AccessLock)
                {
                    if (!File.Exists(FileFullName))
                    {
                        // A missing file is not an error: the current values, which are the
                        // defaults on first load, are kept.
                        return;
                    }

                    // Open the file.
                    using (FileStream stream = File.OpenRead(FileFullName))
                    {
                        Tracer.Trace("ServerConfig::LoadFromXml - file lock entered");
                        XmlSerializer serializer = new XmlSerializer(this.GetType());
                        // The file is deserialized into a temporary instance whose values are
                        // copied into the singleton, so the singleton object itself stays the
                        // same. The using block disposes the temporary afterwards.
                        using (ServerConfig info = (ServerConfig)serializer.Deserialize(stream))
                        {
                            Instance.CopyFrom(info);
                        }
                        Tracer.Trace("ServerConfig::LoadFromXml - file lock exited");
                    }
                }
                Tracer.Trace("Done loading server config file");
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                // Only this exception type and the serializer's InvalidOperationException delete
                // the file; the next Save writes a new one from the values in memory.
                Tracer.Error("Serialization exception loading server config xml. Deleting file.", e);
                // The watcher handles only Changed, so the Deleted event from this removal does
                // not start a reload.
                File.Delete(FileFullName);
            }
            catch (InvalidOperationException e)
            {
                Tracer.Error("Exception deserializing server config xml. Deleting file.", e);
                File.Delete(FileFullName);
            }

            catch (IOException e)
            {
                Tracer.Trace("IO exception loading server config xml.  Re-throwing.", e);
                // Rethrown so LoadFromXmlWithRetry can retry.
                throw;
            }
            catch (Exception e)
            {
                Tracer.Trace("Exception loading server config xml.  Re-throwing.", e);
                throw;
            }
        }

        /// <summary>
        /// Initialize the static members of the ServerConfig class.
        /// </summary>
        static ServerConfig()
        {
            // Tracer must exist before the first instance is built, because every instance's base
            // constructor receives it.
            Tracer = new Tracing("CoreServer", "ServerConfig");
            Tracer.Trace("Initializing ServerConfig");

            // Instance is still null during this constructor call, so the private constructor
            // skips CopyFrom for this first instance.
            m_CoreServerConfig = new ServerConfig();
            m_CoreServerConfig.SetupDefaultValues();
            m_CoreServerConfig.LoadFromXmlWithRetry();
            // Only the singleton's watcher is enabled. File changes are followed from this point
            // on, after the initial load.
            m_CoreServerConfig.FileWatcher.EnableRaisingEvents = true;

            // A version-0 file, for example, records FileVersion here and then runs every step
            // newer than 0. UpgradeVersion is raised before the steps run, so they see the current
            // version.
            if (m_CoreServerConfig.UpgradeVersion < FileVersion)
            {
                // version upgrades are completed here.
                int oldVersion = m_CoreServerConfig.UpgradeVersion;

                m_CoreServerConfig.UpgradeVersion = FileVersion;
                m_CoreServerConfig.ApplyUpdates(oldVersion);
            }
            // The snapshot is a separate instance filled by deep copy, so it shares no nested
            // settings objects with the singleton. Its watcher is never enabled and is disposed at
            // once.
            m_LastConfig = new ServerConfig();
            m_LastConfig.DeepCopyFrom(m_CoreServerConfig);
            m_LastConfig.Dispose();
            // Runs last, after Tracer and the singleton exist.
            ValidateWatchables();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private ServerConfig()
        {
            // Must come before the watcher is built, because the FileSystemWatcher constructor
            // throws if the directory does not exist.
            EnsureServerDirectoryExists();

            FileInfo fileInfo = new FileInfo(FileFullName);

            // Watches only the config file's name within its folder.
            FileWatcher = new FileSystemWatcher(fileInfo.Directory.FullName, fileInfo.Name);

            // C3 standardizes on file change notifications.
            FileWatcher.NotifyFilter = NotifyFilters.LastWrite;

            // Notification registration only needs to happen once.
            FileWatcher.Changed += new FileSystemEventHandler(OnFileChangedEvent);

            this.Disposed = false;

            // Instances created after the singleton start as copies of its current values. During
            // the static constructor this is null and the copy is skipped.
            if (Instance != null)
                CopyFrom(Instance);
        }
        /// <summary>
        /// Writes out the ServerConfig file.
        /// </summary>
        public static void Save()
        {
            // Always saves the singleton, whichever instance the caller holds.
            m_CoreServerConfig.SaveToXmlWithRetry();
        }

        /// <summary>
        /// The instance of this singleton.  Do not use this object to modify the corecommand class.
        /// </summary>
        public static ServerConfig Instance
        {
            get
            {
                // Taken under m_AccessLock, so this read waits while a load, a save or a
                // post-reload comparison holds the lock.
                lock (m_AccessLock)
                {
                    return m_CoreServerConfig;
                }
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
