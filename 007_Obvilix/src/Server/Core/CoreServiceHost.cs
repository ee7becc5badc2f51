/*
 * Builds, starts, restarts and tears down the server core's WCF endpoints and subsystems, and acts
 * as the ICoreServer that those subsystems receive. Startup depends on network availability. When
 * the network is up, InitializeCoreService creates the hosts and managers on the calling thread. A
 * separate thread then validates the SQL configuration, waits for the update manager process,
 * starts the core service and subscribes to configuration changes. If the database is unreachable,
 * that thread stops the core service and a one-shot timer polls the database every 5000 ms until a
 * new finish thread can run. Configuration-change handlers and the finish paths share one lock,
 * and ShutdownCoreServiceHost, called among others when the network drops, performs the full
 * teardown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Obvilix.Common.FirewallConfig;
using Obvilix.Common.Groups;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.Utils;
using Obvilix.Core.Common;
using Obvilix.Core.FileManager;
using Obvilix.Core.Server;
using Obvilix.Core.Server.Alerts;
using Obvilix.Core.Server.EventNotification;
using Obvilix.Server.Common;
using Obvilix.Server.DiscoveryGroupsManager;
using Obvilix.Server.Scheduler;
using Obvilix.Server.TaskProcessor;
using Obvilix.Server.WebConsole;
using Obvilix.WakeupApiManager;
using CoreStatus = Obvilix.Common.Services.CoreStatus;
using EDatabaseStatus = Obvilix.Common.Services.EDatabaseStatus;
using EDatabaseVersion = Obvilix.Common.Services.EDatabaseVersion;
using ESqlServerStatus = Obvilix.Common.Services.ESqlServerStatus;
using EWebAppFlags = Obvilix.Common.Services.EWebAppFlags;
using Process = System.Diagnostics.Process;
using TestConnectionResult = Obvilix.Common.Services.TestConnectionResult;

namespace Obvilix.Server.Core
{
    /// <summary>
    /// Implements ICoreServer by exposing the subsystems it owns. Most of these properties return
    /// null until InitializeWcfServices or StartCoreService has assigned the backing field.
    /// </summary>
    public class CoreServiceHost : ICoreServer
    {
        public CoreServiceHost(string hostingAddress, string serviceName)
        {
            // The tracer is created first because the network check at the end of the constructor
            // may already trace and run InitializeCoreService.
            m_tracer = new Tracing("CoreServer", "CoreServiceHost");
            // On first run, when the configured id still equals the default GUID, this generates
            // and saves a machine id; later runs leave it unchanged.
            SetUpMachineId();

            HostingAddress = hostingAddress;
            // Starts as shut down, so ShutdownCoreServiceHost does nothing until
            // FinishServiceInitializationThread clears the flag.
            m_bIsCoreServiceShutdown = true;
            // Later network up and down transitions re-enter the same handler on a system thread,
            // which either starts initialization or tears the host down.
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChange;
            // Runs the initial check synchronously. When the network is already available,
            // InitializeCoreService executes inside this constructor and the finish thread is
            // started before the constructor returns.
            OnNetworkAvailabilityChange(null, null);
            m_ServiceName = serviceName;
            // Built with only a callback, so the timer starts disarmed;
            // OnDatabaseConnectivityFault and OnDatabaseConnectivityTimer arm it as a one-shot
            // through Change.
            m_databaseConnectivityTimer = new Timer(OnDatabaseConnectivityTimer);
        }

        /// <summary>
        /// Shuts down the core
        /// </summary>
        public void ShutdownCoreServiceHost()
        {
            // The flag makes teardown run at most once per successful initialization. It is set
            // before the first step, and only FinishServiceInitializationThread sets it back to
            // false.
            if (m_bIsCoreServiceShutdown == false)
            {
                m_bIsCoreServiceShutdown = true;

                try
                {
                    // Unsubscribing first keeps handlers such as OnServiceConfigurationChange from
                    // restarting services while they are being shut down.
                    UnsubscribeFromServerConfigChanges();
                    // Marks the status server offline before its own host is closed.
                    CoreStatusServer.Online = false;
                    StopCoreStatusService();
                    TcpServices.Shutdown();
                    NamedPipeServices.Shutdown();
                    m_tracer.TraceLogInfo("Stopped Obvilix Core Service due to service shutdown.", true);
                    // Loadins are given at most ConsoleConstants.MaxLoadinShutdownDelay to stop.
                    LoadinManager.Shutdown(ConsoleConstants.MaxLoadinShutdownDelay);
                    AlertsManagerServer.Shutdown();
                    CoreConfiguration.Shutdown();
                    SchedulerService.Shutdown();
                    TaskProcessorServer.Shutdown();
                    GroupsManagerServer.Shutdown();
                    m_FileManagerServer.Shutdown();
                    LdapGroupsManager.Shutdown();
                    EventService.Dispose();
                    // The event filter and notification managers are created only in
                    // StartCoreService, so they are null if the core service never started.
                    if(EventFilterManagerServer != null)
                        EventFilterManagerServer.Dispose();
                    if (EventNotificationManagerServer != null)
                    {
                        EventNotificationManagerServer.Stop();
                        EventNotificationManagerServer.Dispose();
                    }
                    m_maintenanceThread.Stop();
                }
                catch (Exception ex)
                {
                    // Any failure is logged and rethrown to the caller, and the firewall close
                    // below is then not reached.
                    m_tracer.Error("Unhandled exception while shutting down core service host", ex);

                    throw;
                }

                // Closes the port that InitializeCoreService opened, read from the current
                // configuration; a port change while running was already applied to the firewall
                // by OnServicePortChanged.
                CloseFirewallPort(ServerConfig.Instance.ServicePortNumber);
            }
        }

        /// <summary>
        /// Shared lock for starting and stopping the core service and the named-pipe services.
        /// FinishInitializationWithUpdateManager calls OnNamedPipeConfigChanged while holding it,
        /// which works because Monitor locks are reentrant on the same thread.
        /// </summary>
        private readonly object m_SyncObject = new object();
        private object Sync
        {
            get { return m_SyncObject; }
        }
        /// <summary>
        /// Non-null while a finish thread exists. OnNetworkAvailabilityChange and
        /// OnDatabaseConnectivityTimer only start a new one when this is null, and the thread
        /// clears it in its finally block.
        /// </summary>
        private Thread FinishInitializationThread { get; set; }
        private string HostingAddress { get; set; }
        /// <summary>
        /// Derived from a fresh status snapshot rather than a stored flag, so it reflects the
        /// status server's online state at the moment of the call.
        /// </summary>
        private bool ServiceStarted { get { return Status.IsOnline; } }
        private WcfServiceHost TcpServices { get; set; }
        private WcfServiceHost NamedPipeServices { get; set; }
        private ServiceHost CoreStatusService { get; set; }
        private CoreConfigServer CoreConfiguration { get; set; }
        private FileManagerServer m_FileManagerServer { get; set; }
        private TaskProcessorServer TaskProcessorServer { get; set; }
        private LoadinManagerServer LoadinManager { get; set; }
        private CoreStatusServer CoreStatusServer { get; set; }
        private WorkstationGroupsManagerServer GroupsManagerServer { get; set; }
        private EmailManager EmailManagerServer { get; set; }
        private AlertsManagerServer AlertsManagerServer { get; set; }
        private SchedulerService SchedulerService { get; set; }
        private LdapGroupsServer LdapGroupsManager { get; set; }
        private LongPollEventServer EventService { get; set; }
        private EventFilterManager EventFilterManagerServer { get; set; }
        private EventFilterSubscriptionManager EventNotificationManagerServer { get; set; }

        /// <summary>
        /// Any exception from the IIS assembly check is treated as false, which makes
        /// OnWebWolConfigChanged turn off both the WOL site and the wakeup API.
        /// </summary>
        private bool CanEnableWebWol
        {
            get
            {
                try
                {
                    return WolSiteManager.IISAssemblyIsLoaded();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private Tracing m_tracer;
        private MaintenanceThread m_maintenanceThread;
        private bool m_bIsCoreServiceShutdown;
        private Timer m_databaseConnectivityTimer;
        /// <summary>
        /// Used as a signal. ValidateSqlConfig throws a ConsoleException with this exact text, and
        /// FinishServiceInitializationThread compares the message against it to choose the database
        /// retry path instead of stopping the service.
        /// </summary>
        private const string m_databaseNotReachableExceptionMessage= "Database is not reachable.";
        /// <summary>
        /// Delay before each database reachability retry. It is used as a due time with an infinite
        /// period, so each arming fires once.
        /// </summary>
        private const uint DatabaseConnectivityTimerPeriodMs = 5000;
        
        /// <summary>
        /// returns the Core Status
        /// </summary>
        public CoreStatus Status
        {
            // Before InitializeWcfServices creates the status server, a newly constructed
            // CoreStatus is returned instead of throwing.
            get
            {
                if (CoreStatusServer == null)
                {
                    return new CoreStatus();
                }
                return CoreStatusServer.Retrieve();
            }
        }

        /// <summary>
        /// Returns the loadins.
        /// </summary>
        public LoadinManagerBase Loadins
        {
            // Null until InitializeWcfServices creates the loadin manager.
            get { return LoadinManager; }
        }
        #region ICoreBase
        /// <summary>
        /// Assigned by StartCoreService and replaced on every start; WorkstationStatus and
        /// AdvancedWorkstationStatus both expose this same object.
        /// </summary>
        private Obvilix.Console.DataStore.WorkstationStatusProvider m_WorkstationStatusProvider;
        private readonly string m_ServiceName;

        /// <summary>
        /// Service Name
        /// </summary>
        public string ServiceName
        {
            get { return m_ServiceName; }
        }
        #endregion

        #region ICoreServer
        /// <summary>
        /// Obvilix Core Version
        /// </summary>
        public VersionNumber ObvilixCoreVersion
        {
            get { return ServerConstants.AssemblyVersionNumber; }
        }

        /// <summary>
        /// Obvilix Core Capabilities
        /// </summary>
        public Capability[] ObvilixCoreCapabilities
        {
            get
            {
                return ObvilixCoreConstants.g_CoreCapabilities;
            }
        }

        /// <summary>
        /// The groups manager
        /// </summary>
        public IWorkstationGroupsManager GroupsManager
        {
            // Null until InitializeWcfServices runs, as are the email manager, task processor and
            // file manager exposed below.
            get { return GroupsManagerServer; }
        }

        /// <summary>
        /// The email manager
        /// </summary>
        public IEmailManager EmailManager
        {
            get { return EmailManagerServer; }
        }

        /// <summary>
        /// The alerts manager
        /// </summary>
        public IAlertsManager AlertsManager { get; private set; }

        /// <summary>
        /// The taks processor
        /// </summary>
        public ITaskProcessor TaskProcessor
        {
            get { return TaskProcessorServer; }
        }

        /// <summary>
        /// The file manager for update packages
        /// </summary>
        public IFileManager FileManager
        {
            get { return m_FileManagerServer; }
        }

        /// <summary>
        /// The notification manager
        /// </summary>
        public IEventFilterSubscriptionManager EventNotificationManager
        {
            // Null until the first StartCoreService, like the event filter manager below; each
            // restart replaces both with new instances.
            get { return EventNotificationManagerServer; }
        }

        /// <summary>
        /// The message queue manager
        /// </summary>
        public IEventFilterFactory EventFilterManager
        {
            get { return EventFilterManagerServer; }
        }

        /// <summary>
        /// Gets the Core relational database connection string
        /// </summary>
        public string RDBConnectionString { get { return ServerConfig.Instance.DataStore.RDBConnectionString; } }

        /// <summary>
        /// Creates a class for accessing the underlying data store.
        /// </summary>
        /// <returns></returns>
        public DataStoreAccessHelper CreateDataStoreAccessHelper()
        {
            // Convenience overload that asks for an accessor without notification.
            return CreateDataStoreAccessHelper(false);
        }
        public DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification)
        {
            return ConsoleDataStoreAccess.CreateServerDataStoreAccess(withNotification);
        }

        /// <summary>
        /// Workstation Status, provides access to workstation installation status information
        /// for any Obvilix Core product.
        /// </summary>
        public IWorkstationStatusProvider WorkstationStatus
        {
            get { return m_WorkstationStatusProvider; }
        }

        /// <summary>
        /// Advanced Workstation Status, provides extended access to workstation installation status information
        /// for any Obvilix Core product.
        /// </summary>
        public IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus
        {
            get { return m_WorkstationStatusProvider;}
        }

        /// <summary>
        /// Returns the default directory to store temporary loadin configuration files
        /// </summary>
        /// <param name="id">The product id</param>
        /// <returns>The default directory to store temporary loadin configuration files</returns>
        public string GetLoadinConfigDir(ProductId id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the near directory to store temporary data
        /// </summary>
        /// <param name="id">The product id</param>
        /// <returns>The directory to store temporary data</returns>
        public string GetLoadinTempDir(ProductId id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Determines whether or not a specific loadin is installed
        /// </summary>
        /// <param name="id">The product id</param>
        /// <returns>Whether or not a specific loadin is installed</returns>
        public bool HasLoadin(ProductId id)
        {
            // Throws NullReferenceException if called before InitializeWcfServices has created the
            // loadin manager.
            return LoadinManager.HasLoadin(id);
        }

        /// <summary>
        /// Saves the configuration for the specified loadin, automatically manages the lock 
        /// </summary>
        /// <param name="configuration">
        /// The configuration. Configuration type must match with the type 
        /// used in LoadinInfo.ServerConfigType
        /// </param>
        public bool SaveConfiguration(LoadinConfiguration configuration)
        {
            // Determine if we received a valid configuration type
            if (configuration is ServerLoadinConfiguration)
            {
                // The lock is taken inside the try so the finally releases it whether
                // SetConfiguration returns false or throws. If Lock itself throws, Unlock is still
                // called with a null id. The save result is returned and the unlock result is
                // ignored.
                LockId lockId = null;
                try
                {
                    lockId = CoreConfiguration.Lock(configuration.Product);
                    return SaveConfiguration(lockId, configuration);
                }
                finally
                {
                    Unlock(lockId, configuration);
                }
            }
            else
            {
                // Any other configuration type is rejected without locking and reported as a
                // failed save.
                m_tracer.Error(String.Format("SaveConfiguration: Invalid configuration type: expected {0}, actually received {1}", typeof(ServerLoadinConfiguration).Name, configuration.GetType().Name));
                return false;
            }
        }

        /// <summary>
        /// Saves the configuration for the specified loadin
        /// </summary>
        /// <param name="key">
        /// The lock id for the configuration, should be the same key as the one that was used to
        /// lock the configuration object
        /// </param>
        /// <param name="configuration">
        /// The configuration. Configuration type must match with the type 
        /// used in ProductInfo.ServerConfigType
        /// </param>
        public bool SaveConfiguration(LockId key, LoadinConfiguration configuration)
        {
            // Determine if we received a valid configuration type
            if (configuration is ServerLoadinConfiguration)
            {
                // Passes the caller's lock id on unchanged; CoreConfiguration decides whether it
                // matches the lock being held.
                return CoreConfiguration.SetConfiguration(key, (ServerLoadinConfiguration)configuration);
            }
            else
            {
                m_tracer.Error(String.Format("Lock: Invalid configuration type: expected {0}, actually received {1}", typeof(ServerLoadinConfiguration).Name, configuration.GetType().Name));
                return false;
            }
        }

        /// <summary>
        /// Locks the configuration for a loadin and returns a lock id
        /// </summary>
        /// <param name="configuration">
        /// The configuration. Configuration type must match with the type 
        /// used in ProductInfo.ServerConfigType
        /// </param>
        /// <returns></returns>
        public LockId Lock(LoadinConfiguration configuration)
        {
            // Determine if we received a valid configuration type
            if (configuration is ServerLoadinConfiguration)
            {
                // Returns null for an unsupported configuration type, so callers must check the id
                // before saving or unlocking with it.
                return CoreConfiguration.Lock(configuration.Product);
            }
            else
            {
                m_tracer.Error(String.Format("Lock: Invalid configuration type: expected {0}, actually received {1}", typeof(ServerLoadinConfiguration).Name, configuration.GetType().Name));
                return null;
            }
        }

        /// <summary>
        /// Determines if a configuration is locked
        /// </summary>
        /// <param name="configuration">
        /// The configuration. Configuration type must match with the type 
        /// used in ProductInfo.ServerConfigType
        /// </param>
        /// <returns></returns>
        public bool IsLocked(LoadinConfiguration configuration)
        {
            // Determine if we received a valid configuration type
            if (configuration is ServerLoadinConfiguration)
            {
                // Locking is keyed by the configuration's product, so two configuration objects of
                // the same product share one lock.
                return CoreConfiguration.IsLocked(configuration.Product);
            }
            else
            {
                m_tracer.Error(String.Format("IsLocked: Invalid configuration type: expected {0}, actually received {1}", typeof(ServerLoadinConfiguration).Name, configuration.GetType().Name));
                return false;
            }
        }

        /// <summary>
        /// Unlocks a configuration using the lock id provided; returns false if the lock id provided is incorrect.
        /// </summary>
        /// <param name="key">Lock Id</param>
        /// <param name="configuration">
        /// The configuration. Configuration type must match with the type 
        /// used in ProductInfo.ServerConfigType
        /// </param>
        /// <returns></returns>
        public bool Unlock(LockId key, LoadinConfiguration configuration)
        {
            // Determine if we received a valid configuration type
            if (configuration is ServerLoadinConfiguration)
            {
                // Returns whatever CoreConfiguration reports, and false for an unsupported type.
                return CoreConfiguration.Unlock(key, configuration.Product);
            }
            else
            {
                m_tracer.Error(String.Format("Unlock: Invalid configuration type: expected {0}, actually received {1}", typeof(ServerLoadinConfiguration).Name, configuration.GetType().Name));
                return false;
            }
        }
        #endregion

        #region Core Initialization Methods

        /// <summary>
        /// This method creates the database if it doesn't exist,
        /// for each product loadin it creates the product table 
        /// if it doesn't exist and compares it to the table defined
        /// by the StatusInfo in the loadin.
        /// 
        /// This method is called whenever the database configuration is changed.
        /// </summary>
        /// <returns></returns>
        private bool CreateProductStatusTablesInDb()
        {
            // Called from InitializeDatabase on every core service start. DataStoreException and
            // SqlException are logged and turned into false; any other exception propagates to the
            // caller.
            try
            {
                // The static list of computed item ids is rebuilt from scratch on each run, so a
                // restart after a configuration change doesn't add duplicates. StartCoreService
                // later copies this list into the workstation status provider.
                Obvilix.Core.Server.DataStoreAccessServerComplete.ComputedItems.Clear();

                StatusItemFilter filter = new StatusItemFilter();
                using (var dataStoreAccess = ConsoleDataStoreAccess.CreateSpecialDataStore())
                {
                    // Collects every loadin's product id, whether its table was created or only
                    // checked, for SetLoadedProducts below.
                    List<string> productIds = new List<string>();
                    foreach (Loadin loadin in LoadinManager.Loadins)
                    {
                        productIds.Add(loadin.ProductInfo.ProductId.ToString());
                        // determine if the table for the product already exists
                        if (dataStoreAccess.IsProductTableCreated(loadin.ProductInfo.ProductId) == false)
                        {
                            // the table doesn't exist, create it using the loadin's StatusItemInfo list
                            var persitedItems = filter.GetPersistedItems(loadin.StatusInfo);
                            // Persisted items become table columns. Computed items are never
                            // stored and are only registered by id.
                            var computedItems = filter.GetComputedItems(loadin.StatusInfo);
                            Obvilix.Core.Server.DataStoreAccessServerComplete.ComputedItems.AddRange(computedItems.Select(i => i.StatusItemId));
                            
                            // For example, a loadin with three persisted items and one computed
                            // item gets a table built from the three, and the computed item's id
                            // goes into the shared list.
                            dataStoreAccess.CreateProductStatusTable(loadin.ProductInfo, persitedItems.ToList());
                        }
                        else
                        {
                            // the table does exist, need to compare it to the loadin's StatusItemInfo list and update if necessary
                            var persitedItems = filter.GetPersistedItems(loadin.StatusInfo);
                            var computedItems = filter.GetComputedItems(loadin.StatusInfo);
                            Obvilix.Core.Server.DataStoreAccessServerComplete.ComputedItems.AddRange(computedItems.Select(i => i.StatusItemId));
                            
                            // The existing table is compared against the same persisted item list
                            // and updated if necessary.
                            dataStoreAccess.CheckProductLoadin(loadin.ProductInfo, persitedItems.ToList());
                        }
                    }

                    // Reports the full product id list to the data store once every table has been
                    // created or checked.
                    dataStoreAccess.SetLoadedProducts(productIds);
                }
            }
            catch (DataStoreException ex)
            {
                HandleCoreServiceHostInitializationFailed(ConsoleResourceMgr.GetString("tag_cs_FailedToCreateorUpdateTableDefinition"), ex);
                return false;
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // The SqlException is traced directly here, unlike the DataStoreException branch,
                // and then goes to the same failure handler.
                m_tracer.Error(ex);
                HandleCoreServiceHostInitializationFailed(ConsoleResourceMgr.GetString("tag_cs_FailedToCreateorUpdateTableDefinition"), ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills the data store mapping for all current loadins. Only DataStoreException is caught
        /// and turned into false.
        /// </summary>
        private bool InitializaMap()
        {
            try
            {
                using (var dataStoreAccess = ConsoleDataStoreAccess.CreateSpecialDataStore())
                {
                    dataStoreAccess.InitializeMap(LoadinManager.Loadins);
                    return true;
                }
            }
            catch (DataStoreException ex)
            {
                m_tracer.Error(ex);
                HandleCoreServiceHostInitializationFailed(ConsoleResourceMgr.GetString("tag_cs_FailedToPopulateMappingTable"), ex);
                return false;
            }
        }

        /// <summary>
        /// Resets the cache behind the main data store connection string on each start. Only
        /// DataStoreException is caught.
        /// </summary>
        private bool ResetODBCache()
        {
            try
            {
                ODBCacheProvider cacheProvider = new ODBCacheProvider(ServerConfig.Instance.DataStore.ConnectionString);
                cacheProvider.ResetCache();
                return true;
            }
            catch (DataStoreException ex)
            {
                m_tracer.Error(ex);
                HandleCoreServiceHostInitializationFailed(ConsoleResourceMgr.GetString("tag_cs_FailedToResetODBCache"), ex);
                return false;
            }
        }

        /// <summary>
        /// Runs table creation, mapping and cache reset in that order and stops at the first step
        /// that returns false; that step has already logged its own warning.
        /// </summary>
        private bool InitializeDatabase()
        {
            m_tracer.Trace("In InitializeDatabase(), about to call CreateProductStatusTablesInDb()");
            if (CreateProductStatusTablesInDb() == false) return false;

            m_tracer.Trace("In InitializeDatabase(), about to call InitializaMap()");
            if (InitializaMap() == false) return false;

            if (ResetODBCache() == false) return false;

            return true;
        }

        /// <summary>
        /// Logs the given message as a warning; neither overload stops the service or throws.
        /// </summary>
        private void HandleCoreServiceHostInitializationFailed(string errorMessage)
        {
            m_tracer.Warning(
                String.Format("Core service could not be started. Error message: '{0}'.",
                                                 errorMessage));
        }

        /// <summary>
        /// Logs a fixed warning text together with the exception.
        /// </summary>
        private void HandleCoreServiceHostInitializationFailed(string errorMessage, Exception ex)
        {
            m_tracer.Warning("Core service could not be started.", ex);
        }

        /// <summary>
        /// Runs whenever ServerConfig reloads. The WOL Created flag is refreshed from IIS only when
        /// the IIS check is usable. The database status fields are then recomputed, and a machine
        /// id is generated if the reloaded configuration holds the default GUID. A ConsoleException
        /// from ValidateSqlConfig, raised when the database is unreachable, propagates out of this
        /// handler.
        /// </summary>
        private void OnServerConfigReload()
        {
            if (CanEnableWebWol)
            {
                ServerConfig.Instance.WebConsole.WebWolConsole.Created =
                    WolSiteManager.IsWolWebSiteCreated(ServerConfig.Instance.WebConsole.SiteName);
            }
            ValidateSqlConfig();
            SetUpMachineId();
        }

        /// <summary>
        /// This method generates a unique GUID for the particular server based on the physical 
        /// Address of the machine.
        /// 
        /// (refer to the implementation of 'ServerGuidGenerator.GetMachineId()' for more details)
        /// </summary>
        private void SetUpMachineId()
        {
            // Only the default GUID triggers generation, so resetting MachineId to that value in
            // the configuration makes the next reload generate and save a new id.
            if (ServerConfig.Instance.MachineId == ServerConstants.DefaultServerGuid)
            {
                ServerGuidGenerator serverGuidGenerator = new ServerGuidGenerator();
                
                // A null id aborts with NullReferenceException before the configuration is changed
                // or saved.
                string serverId = serverGuidGenerator.GetMachineId();
                
                if (serverId == null)
                    throw new NullReferenceException("ServerId cannot be null");

                // Store Password and MasterKeyPassword prior to saving the ServerConfig
                // Because the way ServerConfig.Save() is implemented, the password and 
                // masterkeypassword fields would be removed from the following call if 
                // they were left intact.
                string DbPassword = ServerConfig.Instance.DataStore.Password;
                string DbMasterKeyPassword = ServerConfig.Instance.DataStore.MasterKeyPassword;

                ServerConfig.Instance.MachineId = serverId;

                // Put back the saved passwords before saving the ServerConfig. DO NOT REMOVE
                // MIGHT NOT SEEM NEEDED IN THIS PARTICULAR SCENARIO but there could be a case
                // where the masterpassword hasn't been supplied yet (e.g. In the console first
                // time connection process) and thus removing them might have an undesired impact.
                ServerConfig.Instance.DataStore.Password = DbPassword;
                ServerConfig.Instance.DataStore.MasterKeyPassword = DbMasterKeyPassword;

                // Persists the new id together with the restored passwords.
                ServerConfig.Save();
            }
        }

        /// <summary>
        /// Called at the end of FinishServiceInitializationThread. A finish thread that runs after
        /// network recovery subscribes again, since ShutdownCoreServiceHost removed the previous
        /// handlers.
        /// </summary>
        private void SubscribeToServerConfigChanges()
        {
            ServerConfig.OnReload += OnServerConfigReload;
            ServerConfig.Subscribe(EWatchableServerProperties.ENamedPipesEnabled, OnNamedPipeConfigChanged);
            ServerConfig.Subscribe(EWatchableServerProperties.ECoreStatusServerEnabled, OnCoreStatusServiceConfigChanged);
            ServerConfig.Subscribe(EWatchableServerProperties.EWAPIAndWOLWebEnabled, OnWebWolConfigChanged);
            ServerConfig.Subscribe(EWatchableServerProperties.EServicePortNumber, OnServicePortChanged);
            ServerConfig.Subscribe(EWatchableServerProperties.ECoreServiceReset, OnServiceConfigurationChange);
        }

        /// <summary>
        /// Must mirror SubscribeToServerConfigChanges handler for handler; a handler left
        /// subscribed would keep reacting to configuration changes after shutdown.
        /// </summary>
        private void UnsubscribeFromServerConfigChanges()
        {
            ServerConfig.OnReload -= OnServerConfigReload;
            ServerConfig.Unsubscribe(EWatchableServerProperties.ENamedPipesEnabled, OnNamedPipeConfigChanged);
            ServerConfig.Unsubscribe(EWatchableServerProperties.ECoreStatusServerEnabled, OnCoreStatusServiceConfigChanged);
            ServerConfig.Unsubscribe(EWatchableServerProperties.ECoreServiceReset, OnServiceConfigurationChange);
            ServerConfig.Unsubscribe(EWatchableServerProperties.EWAPIAndWOLWebEnabled, OnWebWolConfigChanged);
            ServerConfig.Unsubscribe(EWatchableServerProperties.EServicePortNumber, OnServicePortChanged);
        }

        /// <summary>
        /// The values arrive boxed, and the casts require them to be int. For example, a change
        /// from 8080 to 8090 closes the rule for 8080 and then opens one for 8090. This handler
        /// only adjusts the firewall.
        /// </summary>
        private void OnServicePortChanged(object sender, PropertyChangedEventArgs args)
        {
            m_tracer.Trace(String.Format("Service port number changed, adjusting firewall.  Old: {0}, new: {1}", args.OldValue, args.NewValue));
            CloseFirewallPort((int)args.OldValue);
            OpenFirewallPort((int)args.NewValue);
        }

        /// <summary>
        /// Polls the IIS web service (W3SVC) up to 20 times, waiting up to 3 seconds per attempt.
        /// It returns quietly even if the service never reaches Running, and the caller continues
        /// regardless.
        /// </summary>
        private void EnsureDependentServicesRunning()
        {
            bool IsDependentServiceRunning = false;
            int nTries = 1;
            int MaxAttempts = 20;
            var nTimeout = new TimeSpan(0, 0, 3); // 3 seconds
            do
            {
                try
                {
                    var webServiceController = new System.ServiceProcess.ServiceController("W3SVC");
                    // The flag is read before any start, so a start that succeeds inside
                    // WaitForStatus is only seen on the next pass. Example: attempt 1 sees
                    // Stopped, starts the service and waits; the flag is still false, so attempt 2
                    // reads Running and the loop ends.
                    IsDependentServiceRunning = webServiceController.Status == System.ServiceProcess.ServiceControllerStatus.Running;
                    if (!IsDependentServiceRunning)
                    {
                        // Only a Stopped service is started; in any other state, such as a pending
                        // start, the attempt just waits.
                        if (webServiceController.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                        {
                            webServiceController.Start();
                        }
                        webServiceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, nTimeout);
                    }
                }
                catch (Exception e)
                {
                    // Errors such as a WaitForStatus timeout or a missing service are traced, and
                    // the loop tries again until MaxAttempts is used up.
                    m_tracer.Trace("Got exception in CoreServiceHost.EnsureDependentServicesRunning(). attempt: " + nTries, e);
                }
                ++nTries;
            }
            while (!IsDependentServiceRunning && nTries <= MaxAttempts);
        }

        /// <summary>
        /// Called with null arguments from InitializeWcfServices and again when the WAPI/WOL web
        /// setting changes. It brings the IIS sites in line with the configuration and saves the
        /// configuration in every branch, including when IIS support is unavailable and both
        /// features are forced off.
        /// </summary>
        private void OnWebWolConfigChanged(object sender, PropertyChangedEventArgs args)
        {
            var wolConfig = ServerConfig.Instance.WebConsole.WebWolConsole;
            var wakeupConfig = ServerConfig.Instance.WebConsole.WakeupAPI;
            if (CanEnableWebWol)
            {
                wolConfig.Created = WolSiteManager.IsWolWebSiteCreated(wolConfig.SiteName);
                // Sites are configured only when the WOL site already exists in IIS; otherwise the
                // enabled flags stay as they are.
                if (wolConfig.Created)
                {
                    //Ensure dependent Web services are running before starting WAPI and WOL Web sites
                    EnsureDependentServicesRunning();
                    // The main site is started by a fixed name, while the started check below uses
                    // the configured WOL site name.
                    WolSiteManager.StartWebSite("ObvilixWebSiteV30");
                    var wolSiteManager = new WolSiteManager(wolConfig.PortNumber);
                    wolSiteManager.SetPortNumber(wolConfig.PortNumber);
                    wolSiteManager.EnableWolService(wolConfig.Enabled);
                    var wakeupService = new WakeupApiServiceManager(wolConfig.PortNumber);
                    wakeupService.EnableWakeupApiService(wakeupConfig.Enabled);
                    // If the site did not start, both features are recorded as disabled in the
                    // configuration saved below.
                    if (!WolSiteManager.IsSiteStarted(wolConfig.SiteName))
                    {
                        wolConfig.Enabled = false;
                        wakeupConfig.Enabled = false;
                    }
                    if (wolConfig.Enabled)
                    {
                        // When writing the show-all flag to the web app fails, the stored
                        // configuration value is inverted.
                        if (WolSiteManager.SetFaronicTags(EWebAppFlags.WEBWOL_SHOW_ALL_USERS, wolConfig.ShowAllManagedWorkstations.ToString()) == false)
                        {
                            wolConfig.ShowAllManagedWorkstations = !wolConfig.ShowAllManagedWorkstations;
                        }
                    }

                }
            }
            else
            {
                wolConfig.Enabled = false;
                wakeupConfig.Enabled = false;
            }
            ServerConfig.Save();
        }

        /// <summary>
        /// Brings the named-pipe services in line with EnabledNamedPipeConnections and does nothing
        /// when they already match. Example: with the services stopped and the setting true, they
        /// are started; a second call in that state finds Started true and returns without change.
        /// </summary>
        private void OnNamedPipeConfigChanged(object sender, PropertyChangedEventArgs args)
        {
            lock (Sync)
            {
                if (!NamedPipeServices.Started && ServerConfig.Instance.EnabledNamedPipeConnections)
                {
                    m_tracer.Trace("Starting NetNamedPipe services");
                    NamedPipeServices.StartServices();
                    return;
                }

                if (NamedPipeServices.Started && !ServerConfig.Instance.EnabledNamedPipeConnections)
                {
                    m_tracer.Trace("Stopping NetNamedPipe services");
                    NamedPipeServices.StopServices();
                    return;
                }
            }
        }
        
        /// <summary>
        /// Recreates the status endpoint from scratch on every call. The old host is closed first,
        /// which also resets CoreStatusService to null, so the null check below passes whenever the
        /// service is enabled.
        /// </summary>
        private void OnCoreStatusServiceConfigChanged(object sender, PropertyChangedEventArgs args)
        {
            StopCoreStatusService();

            if (ServerConfig.Instance.EnableCoreStatusService && CoreStatusService == null)
            {
                try
                {
                    string endpointName = "CoreStatus.svc";

                    // One host serves the single CoreStatusServer instance over an unsecured TCP
                    // binding and, with the binding added next, over a named pipe under the same
                    // endpoint name.
                    CoreStatusService = TcpServices.MakeUnsecureServiceHost(endpointName, CoreStatusServer);

                    NamedPipeServices.AddNamedPipeBinding<CoreStatusServer>(CoreStatusService, endpointName);
                    CoreStatusService.Open();
                    m_tracer.Trace("Started core status service");
                }
                catch (Exception e)
                {
                    m_tracer.Error("Error starting core status service", e);
                    // On failure the field is reset, so a later configuration change can try
                    // again.
                    CoreStatusService = null;
                }
            }
        }

        /// <summary>
        /// Handles a core service reset request. Under the lock, a running service is stopped and
        /// the loadins and configuration server are rebuilt. Outside the lock, the database status
        /// is revalidated and FinishInitializationWithoutUpdateManager restarts the service if the
        /// configuration is complete. A ConsoleException from ValidateSqlConfig about an
        /// unreachable database propagates out of this handler, and the restart is then skipped.
        /// </summary>
        private void OnServiceConfigurationChange(object sender, PropertyChangedEventArgs args)
        {
            m_tracer.Trace("CoreServiceHost.OnServiceConfigurationChange: WAITING FOR SYNCLOCK");
            lock (Sync)
            {
                m_tracer.Trace("CoreServiceHost.OnServiceConfigurationChange: --> GOT SYNCLOCK");

                if (ServiceStarted)
                {
                    m_tracer.Trace("CoreServiceHost.OnServiceConfigurationChange: --> stopping core service");

                    StopCoreService();
                    VersionNumber CoreVersion = new VersionNumber(ConsoleConstants.AssemblyVersion);
                    // Loadins are recreated before the configuration server is reinitialized,
                    // because Initialize receives the loadin manager holding the new set. Initial
                    // creation in InitializeWcfServices passes true as the last argument, while
                    // this path passes false.
                    LoadinManager.CreateLoadins(ConsoleResourceMgr.CurrCulture, CoreVersion, false, false);
                    CoreConfiguration.Initialize(LoadinManager);
                    m_tracer.TraceLogInfo("Stopped services due to configuration change.", true);

                    //We don't start the services until FinishInitializationWithoutUpdateManager() in case we need to do some maintenance like decrypting passwords.
                }

                m_tracer.Trace("CoreServiceHost.OnServiceConfigurationChange: --> RELEASING SYNCLOCK");
            }

            //This will also start the core service if the database check passes.
            ValidateSqlConfig();
            FinishInitializationWithoutUpdateManager();
        }

        /// <summary>
        /// Writes four status fields to ServerConfig.DataStore. With no data store configured, they
        /// are set to Unknown and DatabaseVersion_UnInitialized. When a data store is configured
        /// but unreachable, the sentinel ConsoleException is thrown before any field is written, so
        /// the previous values stay.
        /// </summary>
        private void ValidateSqlConfig()
        {
            EDatabaseStatus enterpriseDatabaseStatus = EDatabaseStatus.Unknown;
            EDatabaseStatus membershipDatabaseStatus = EDatabaseStatus.Unknown;
            EDatabaseVersion coreDatabaseVersion = EDatabaseVersion.DatabaseVersion_UnInitialized;
            EDatabaseStatus reportingDatabaseStatus = EDatabaseStatus.Unknown;
            if (ServerConfig.Instance.DataStore.Configured)
            {
                if (IsDatabaseReachable() == false)
                {
                    throw new ConsoleException(m_databaseNotReachableExceptionMessage);
                }

                var dbManager = new DatabaseManager();
                enterpriseDatabaseStatus = dbManager.GetDatabaseStatus("ObvilixCore");
                membershipDatabaseStatus = dbManager.GetDatabaseStatus("FCCMembership");

                // The core schema version is read only when the main database reports Ok;
                // otherwise it stays UnInitialized.
                if (enterpriseDatabaseStatus == EDatabaseStatus.Ok)
                {
                    coreDatabaseVersion = dbManager.GetCoreDatabaseVersion();
                }

                reportingDatabaseStatus = dbManager.GetDatabaseStatus("ObvilixCoreReporting");


            }
            ServerConfig.Instance.DataStore.EnterpriseDatabaseStatus = enterpriseDatabaseStatus;
            ServerConfig.Instance.DataStore.MembershipDatabaseStatus = membershipDatabaseStatus;
            ServerConfig.Instance.DataStore.ReportingDatabaseStatus = reportingDatabaseStatus;
            ServerConfig.Instance.DataStore.CoreDatabaseVersion = coreDatabaseVersion;
        }

        /// <summary>
        /// Adds the firewall exception for the WCF console port through FirewallConfigWrapper.
        /// </summary>
        private void OpenFirewallPort(int port)
        {
            m_tracer.Trace("Opening firewall port number: " + port);

            FirewallConfigWrapper.GetCurrentDir();
            FirewallConfigWrapper.OpenFirewallPort_ConsoleWCF(port);
        }

        private void CloseFirewallPort(int port)
        {
            m_tracer.Trace("Closing firewall port number: " + port);

            FirewallConfigWrapper.CloseFirewallPort_ConsoleWCF(port);
        }

        /// <summary>
        /// Close is tried first, and the host is aborted if Close fails. The field is cleared in
        /// every case, so OnCoreStatusServiceConfigChanged can create a fresh host.
        /// </summary>
        private void StopCoreStatusService()
        {
            if (CoreStatusService != null)
            {
                try
                {
                    CoreStatusService.Close();
                    m_tracer.Trace("Stopped core status service");
                }
                catch (Exception e)
                {
                    m_tracer.Error("Unhandled exception while shutting down core status service", e);
                    CoreStatusService.Abort();
                }
                finally
                {
                    CoreStatusService = null;
                }
            }
        }
        #endregion        

        /// <summary>
        /// Passed to the groups manager as its display-string callback. An item missing from
        /// workstationStatus yields an empty string. Anchor items are rendered by their loadin.
        /// Other items show their value through ToString or, when the value is null or DBNull, the
        /// item's NoValueDisplayString. Example: a non-anchor item with value 42 returns "42".
        /// </summary>
        private string GetColumnDisplayString(StatusItemId siId, WorkstationStatus workstationStatus)
        {
            StatusItemInfo statusItemInfo = null;
            string sRetValue = String.Empty;
            StatusItem si = workstationStatus[siId];
            if (si != null)
            {
                Loadin loadin = LoadinManager.FindLoadin(siId.ProductId);
                if (loadin != null)
                {
                    // Linear search through the loadin's item definitions for the one with the
                    // same id.
                    foreach (StatusItemInfo sii in loadin.StatusInfo)
                    {
                        if (sii.StatusItemId.Equals(siId))
                        {
                            statusItemInfo = sii;
                            break;
                        }
                    }

                    m_tracer.Assert(statusItemInfo != null, "GetColumnDisplayString 1");
                    // if the target cell is an anchor cell
                    if (statusItemInfo != null && (statusItemInfo.Options & StatusItemOptions.Anchor) == StatusItemOptions.Anchor)
                    {
                        // A NullReferenceException from the loadin's renderer is logged and turned
                        // into an empty string; other exceptions propagate.
                        try
                        {
                            sRetValue = loadin.GetStatusItemDisplayString(statusItemInfo, workstationStatus);
                        }
                        catch (NullReferenceException ex)
                        {
                            m_tracer.Error("Got NullReferenceException calling handlerLoadin.GetStatusItemDisplayString()", ex);

                            sRetValue = String.Empty;
                        }
                    }
                    else
                    {
                        if (si.Value == null || si.Value is DBNull)
                        {
                            // If no matching StatusItemInfo was found and the cell is not an
                            // anchor, an empty value is shown as an empty string.
                            sRetValue = statusItemInfo != null ? statusItemInfo.NoValueDisplayString : String.Empty;
                        }
                        else
                        {
                            sRetValue = si.Value.ToString();
                        }
                    }
                }
                else
                {
                    //Issue a warning only once a day.
                    LogUtility logUtil = new LogUtility();
                    // Warns at most once per local calendar day for all missing product ids
                    // together, because one fixed key records the last log time. Example: a last
                    // log yesterday at 23:59 and a call today at 00:01 give different dates, so it
                    // logs and records the time; later calls today stay silent.
                    DateTime dLastLog = logUtil.GetLastLogTime("CoreServiceHost_CannotFindLoadin");
                    DateTime dNow = DateTime.Now.Date;

                    if (!dNow.Equals(dLastLog.Date))
                    {
                        logUtil.SetLastLogTime("CoreServiceHost_CannotFindLoadin");
                        string sMessage = String.Format("Cannot find loadin with product id: {0}", siId.ProductId);
                        m_tracer.Warning(sMessage);
                    }
                }
            }
            return sRetValue;
        }

        #region Service initialization

        /// <summary>
        /// Runs on the finish thread and holds the lock for the whole update manager run. Handlers
        /// that need the lock therefore wait until the update manager process has exited and the
        /// core service start attempt is over.
        /// </summary>
        private void FinishInitializationWithUpdateManager()
        {
            m_tracer.Trace("CoreServiceHost.FinishInitializationWithUpdateManager: WAITING FOR SYNCLOCK");
            lock (Sync)
            {
                m_tracer.Trace("CoreServiceHost.FinishInitializationWithUpdateManager: --> GOT SYNCLOCK");

                // Reuses a running UpdateManager process if there is one; otherwise it launches a
                // new one.
                Process updateManager = LaunchUpdateManager();

                // the update manager may notify the server to start it's services
                OnNamedPipeConfigChanged(null, null);

                // blocks until the update manager process has ended to ensure that it finishes
                // before the core server attempts to start the core service.
                WaitForExit(updateManager);

                // The update manager may have committed changes that require a configuration
                // or we may have skipped attemping to start a core service because it's not
                // configured, either way the following block will start the core service if its
                // needed.
                if (ServerConfig.Instance.Configured && !ServiceStarted)
                {
                    m_tracer.Trace("CoreServiceHost.FinishInitializationWithUpdateManager: --> starting core service");
                    StartCoreService();
                }

                m_tracer.Trace("CoreServiceHost.FinishInitializationWithUpdateManager: --> RELEASING SYNCLOCK");
            }
        }

        /// <summary>
        /// Used after a configuration reset instead of the update-manager path. The named-pipe
        /// handler is called before taking the lock because it takes the same lock itself. The
        /// service is started only when the configuration is complete and the service is not
        /// already online.
        /// </summary>
        private void FinishInitializationWithoutUpdateManager()
        {
            OnNamedPipeConfigChanged(null, null);

            m_tracer.Trace("CoreServiceHost.FinishInitializationWithoutUpdateManager: WAITING FOR SYNCLOCK");
            lock (Sync)
            {
                m_tracer.Trace("CoreServiceHost.FinishInitializationWithoutUpdateManager: --> GOT SYNCLOCK");

                if (ServerConfig.Instance.Configured && !ServiceStarted)
                {
                    m_tracer.Trace("CoreServiceHost.FinishInitializationWithoutUpdateManager: --> starting core service");
                    StartCoreService();
                }

                m_tracer.Trace("CoreServiceHost.FinishInitializationWithoutUpdateManager: --> RELEASING SYNCLOCK");
            }
        }

        /// <summary>
        /// Reports whether the framework considers any network connection available.
        /// </summary>
        private bool NetworkConnectionReady()
        {
            m_tracer.Trace("NetworkConnectionReady: GetIsNetworkAvailable = " + NetworkInterface.GetIsNetworkAvailable());
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Called from the finish thread when ValidateSqlConfig reports the database as
        /// unreachable. It stops the core service and arms the timer once for
        /// DatabaseConnectivityTimerPeriodMs; the timer callback takes over from there.
        /// </summary>
        private void OnDatabaseConnectivityFault(object sender, EventArgs args)
        {
            m_tracer.Warning("The Obvilix Core Service initialization has detected that the database server is not reachable." +
                "  The initialization will be retried in " + DatabaseConnectivityTimerPeriodMs + "ms.");

            try
            {
                StopCoreService();
                
                m_databaseConnectivityTimer.Change(DatabaseConnectivityTimerPeriodMs, System.Threading.Timeout.Infinite);
            }
            catch (Exception ex)
            {
                m_tracer.Error("Unhandled exception while shutting down core service host", ex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. When the database answers and no finish thread exists, the
        /// timer is disarmed and a new finish thread runs the whole sequence again, reusing the
        /// hosts from the last InitializeCoreService. When the database doesn't answer, the timer
        /// is rearmed for another single shot. When it answers while a finish thread still exists,
        /// nothing is rearmed and polling stops.
        /// </summary>
        private void OnDatabaseConnectivityTimer(object state)
        {
            bool bDatabaseIsReachable = IsDatabaseReachable();
            if (bDatabaseIsReachable)
            {
                m_tracer.Trace("Database has become available.");

                if (FinishInitializationThread == null)
                {
                    m_databaseConnectivityTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    FinishInitializationThread = new Thread(FinishServiceInitializationThread);
                    FinishInitializationThread.Start();
                }
            }
            else
            {
                m_tracer.Trace("The database server required by the Obvilix Core Server is still not reachable.  Next attempt in " + DatabaseConnectivityTimerPeriodMs + "ms.");
                m_databaseConnectivityTimer.Change(DatabaseConnectivityTimerPeriodMs, System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// Tests the configured SQL server and stores the result in DataStore.ServerStatus as a
        /// side effect. Not configured gives PingDidNotReceive and false. Configured with a
        /// ConnectionFailed result gives SqlAlive and false. Any other test result gives
        /// SqlServerOK and true.
        /// </summary>
        private bool IsDatabaseReachable()
        {
            ESqlServerStatus retVal = ESqlServerStatus.PingDidNotReceive;

            if (ServerConfig.Instance.DataStore.Configured)
            {
                var databaseManager = new DatabaseManager();
                var databaseManagerServer = new DatabaseManagerServer();

                if (databaseManagerServer.TestConnection(databaseManager.HostName, databaseManager.InstanceName, databaseManager.AuthInfo) == TestConnectionResult.ConnectionFailed)
                {
                    retVal = ESqlServerStatus.SqlAlive;
                }
                else
                {
                    retVal = ESqlServerStatus.SqlServerOK;
                }
            }
            ServerConfig.Instance.DataStore.ServerStatus = retVal;

            return retVal == ESqlServerStatus.SqlServerOK;
        }

        /// <summary>
        /// Runs from the constructor and on each network availability change. When the network is
        /// available, it initializes only if no finish thread exists and the service is not online.
        /// When the network is lost, it waits for any running finish thread, then shuts the host
        /// down, logging any failure instead of throwing it.
        /// </summary>
        private void OnNetworkAvailabilityChange(object sender, NetworkAvailabilityEventArgs args)
        {
            m_tracer.Trace("OnNetworkAvailabilityChange called.");

            if (NetworkConnectionReady())
            {
                m_tracer.Trace("Network has become available.");

                if (FinishInitializationThread == null && !ServiceStarted)
                {
                    // The thread object is assigned before InitializeCoreService runs, so the
                    // field already blocks a second initialization from a concurrent event while
                    // the hosts are being created. InitializeCoreService creates new hosts and
                    // managers each time this branch runs.
                    FinishInitializationThread = new Thread(FinishServiceInitializationThread);
                    InitializeCoreService();
                    FinishInitializationThread.Start();
                }
            }
            else
            {
                try
                {
                    m_tracer.Error("Shutting down Obvilix Core Service because network is no longer available.");
                    // Waits for a running initialization to finish before clearing the reference,
                    // so the host is not shut down while startup is still in progress.
                    Thread initializationThread = FinishInitializationThread;
                    if (initializationThread != null)
                    {
                        initializationThread.Join();
                    }
                    FinishInitializationThread = null;
                    ShutdownCoreServiceHost();
                }
                catch (Exception ex)
                {
                    m_tracer.Error("Unhandled exception while shutting down core service host", ex);
                }
            }
        }

        /// <summary>
        /// Body of the finish thread. The shutdown flag is cleared first, so a network loss during
        /// or after startup tears the host down. A ConsoleException carrying the database sentinel
        /// message hands over to the retry timer; any other ConsoleException stops the Windows
        /// service by name. The finally block clears the thread field, so later network or timer
        /// events can start a new thread.
        /// </summary>
        private void FinishServiceInitializationThread()
        {
            try
            {
                m_bIsCoreServiceShutdown = false;

                ValidateSqlConfig();

                // Saves the database status fields that ValidateSqlConfig just wrote.
                ServerConfig.Save();

                FinishInitializationWithUpdateManager();

                // Reached only when the start sequence completed without a ConsoleException, so
                // configuration handlers become active only after startup.
                SubscribeToServerConfigChanges();
            }
            catch (ConsoleException e)
            {
                m_tracer.Trace("In CoreServiceHost.Initialize: the service initialization failed with ConsoleException", e);
                if (e.Message.Equals(m_databaseNotReachableExceptionMessage))
                {
                    OnDatabaseConnectivityFault(this, null);
                }
                else
                {
                    ShutdownServiceByName();
                }
            }
            finally
            {
                FinishInitializationThread = null;
            }
        }

        /// <summary>
        /// Finds the service whose name equals ServiceName exactly and requests Stop if it is not
        /// already stopped. With no match, or with the service already stopped, it does nothing.
        /// </summary>
        private void ShutdownServiceByName()
        {
            foreach (System.ServiceProcess.ServiceController sc in System.ServiceProcess.ServiceController.GetServices())
            {
                m_tracer.Trace("Looking for a service: " + ServiceName);

                if (sc.ServiceName == ServiceName)
                {
                    m_tracer.Trace("The Obvilix service has been found.");

                    if (sc.Status != System.ServiceProcess.ServiceControllerStatus.Stopped)
                    {
                        m_tracer.Trace("The Obvilix service is about to be stopped.");    

                        sc.Stop();

                        //We cannot wait for the return of the stop command since it happens asynchronously.
                        return;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Runs synchronously on the thread that saw the network come up, before the finish thread
        /// starts. It does the one-time process setup and creates all hosts and subsystems through
        /// InitializeWcfServices. It also creates the maintenance thread, which StartCoreService
        /// starts later, and opens the service port in the firewall.
        /// </summary>
        private void InitializeCoreService()
        {
            m_tracer.Trace("in InitializeCoreService()");

            m_tracer.Trace("initializing resource mgr and ConsoleConfig");
            // The resource manager and console configuration are initialized once per process;
            // calls after a network recovery skip them.
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources",
                    typeof(Obvilix.Console.Common.ConsoleResourceMgr).Assembly);
            }

            if (!ConsoleConfig.InitializeDone)
            {
                ConsoleConfig.Initialize();
            }

            // ensure that no account has the "force guest" bit set
            try
            {
                // Opens the LSA key for writing. A missing key returns null and is skipped, and
                // any failure is only logged.
                var lsaKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    @"SYSTEM\CurrentControlSet\Control\Lsa", true);
                if (lsaKey != null)
                {
                    lsaKey.SetValue("forceguest", 0);
                }
            }
            catch (Exception ex)
            {
                m_tracer.Warning("Failed to clear forceguest bit: " + ex.Message);
            }

            InitializeWcfServices();

            m_maintenanceThread = new MaintenanceThread(m_tracer, this);

            // Opens the port from the current configuration; ShutdownCoreServiceHost closes the
            // port that is configured at that time.
            OpenFirewallPort(ServerConfig.Instance.ServicePortNumber);

            // Network Enumeration not displaying groups in LAN
            try
            {
                // Creates the local network-browsing account only if it doesn't exist, with a
                // password computed from the server id. Result codes are only asserted and any
                // exception is logged, so startup continues even without the account.
                if (!UserAccountMgr.AccountExists("ObvilixCoreNetEnum"))
                {
                    // user credentials and account details
                    UserCredentials userCredentials = new UserCredentials()
                    {
                        userName = "ObvilixCoreNetEnum",
                        password = UserAccountMgr.ComputeStrongPasswordFromUniqueString(ServerConfig.Instance.ServerId.ToString()),
                        domain = Environment.MachineName,
                        pwNeverExpires = true,
                        accountDescription = "Obvilix Core Network Discovery User"
                    };

                    RetErrorCode result =
                        UserAccountMgr.CreateNewUserAccount(userCredentials, System.Security.Principal.WellKnownSidType.BuiltinUsersSid);
                    m_tracer.Assert(result == RetErrorCode.OK, "result == RetErrorCode.OK");

                    // this code is to set all permissions required by windows so that the user
                    // will be able to log on.  This code should be here because it is required
                    // for invisible accounts while on the welcome screen, so that the account
                    // will be able to access managed workstations in LAN-Mode / invisible-mode.
                    bool addPermissionPertainingToLogon_WasSuccessful =
                        UserAccountMgr.AddUserPermissionsPertainingToLogon("ObvilixCoreNetEnum");

					m_tracer.Assert(addPermissionPertainingToLogon_WasSuccessful, "addPermissionPertainingToLogon_WasSuccessful == true ");
                }
            }
            catch (Exception accountCreationException)
            {
                m_tracer.Error("Failed checking for or creating the network browsing account", accountCreationException);
            }
        }

        /// <summary>
        /// Given to CoreStatusServer before the loadin manager exists; until then it returns an
        /// empty list rather than null.
        /// </summary>
        private IEnumerable<LoadinInfo> GetLoadinInfo()
        {
            if (LoadinManager != null)
            {
                return LoadinManager.LoadinInfo;
            }

            return new List<LoadinInfo>();
        }

        /// <summary>
        /// Creates every host and subsystem in dependency order. PopulateWcfServicesList passes
        /// instances such as TaskProcessorServer and LoadinManager that are assigned further down,
        /// so the WCF service list is complete only once this method has finished. StartCoreService
        /// starts the TCP services later.
        /// </summary>
        private void InitializeWcfServices()
        {
            m_tracer.Trace("Initializing WCF Services at : " + HostingAddress);
            TcpServices = new WcfServiceHost(HostingAddress, (ICoreServer)this, m_tracer, PopulateWcfServicesList);
            // The named-pipe host takes no address; OnNamedPipeConfigChanged starts and stops it.
            NamedPipeServices = new WcfServiceHost((ICoreServer)this, m_tracer, PopulateWcfServicesList);

            m_tracer.Trace("Initializing CoreStatusServer");
            CoreStatusServer = new CoreStatusServer(GetLoadinInfo);
            // If enabled, the status endpoint is opened here, before any loadin or manager exists,
            // so the progress states that StartCoreService writes can be read during startup.
            OnCoreStatusServiceConfigChanged(null, null);

            //Need to retrieve upgrade task owner while we still can have the console managed account.
            GetUpgradeTaskOwner();

            // NOTE:  Anything that required the LoadinManager should be initialized after this.
            m_tracer.Trace("Creating LoadinManager");
            LoadinManager = new LoadinManagerServer(this);
            m_tracer.Trace("About to create loadin objects");
            VersionNumber CoreVersion = new VersionNumber(ConsoleConstants.AssemblyVersion);
            LoadinManager.CreateLoadins(ConsoleResourceMgr.CurrCulture, CoreVersion, false, true);
            RestoreFCC24Tasks();
            m_tracer.Trace("Initializing event service");
            EventService = new LongPollEventServer(ServerConfig.Instance.ServiceConfig.ReceiveTimeout);
            // Events raised by the TCP host are republished through the long-poll event service,
            // which must exist before the handler is attached.
            TcpServices.OnServiceEvent += HandleServiceEvent;

            m_tracer.Trace("Initializing FileManager");
            m_FileManagerServer = new FileManagerServer();

            m_tracer.Trace("Initializing Configuration manager");
            // The configuration server needs both the file manager and the loadin manager, so it
            // is created after both.
            CoreConfiguration = new CoreConfigServer(m_FileManagerServer, LoadinManager);
            CoreConfiguration.Initialize(LoadinManager);

            m_tracer.Trace("Initializing SchedulerService");
            SchedulerService = new SchedulerService();
            
            m_tracer.Trace("Initializing TaskProcessor");
            TaskProcessorServer = new TaskProcessorServer(this, LoadinManager);

            m_tracer.Trace("Initializing GroupsManager");
            // The groups manager renders column values through GetColumnDisplayString and is
            // initialized with the loadins created above.
            GroupsManagerServer = new WorkstationGroupsManagerServer(this, GetColumnDisplayString);
            GroupsManagerServer.Initialize(LoadinManager.Loadins);

            m_tracer.Trace("Initializing EmailManager");
            EmailManagerServer = new EmailManager();

            m_tracer.Trace("Initializing AlertsManager");
            // One AlertsManager instance backs both the public AlertsManager property and the
            // WCF-facing AlertsManagerServer.
            var alertManager = new AlertsManager(LoadinManager);
            AlertsManager = alertManager;
            AlertsManagerServer = new AlertsManagerServer(alertManager, this);

            m_tracer.Trace("Initializing LdapGroupsServer");
            LdapGroupsManager = new LdapGroupsServer();
            LdapGroupsManager.LoadLdapGroups();

            //Creates WebWol and WakeupAPI as needed
            ServerConfig.EnsureWebWolFilesExists();
            // The WOL and wakeup files are created if needed before OnWebWolConfigChanged
            // configures the IIS sites.
            ServerConfig.EnsureWakeupServiceFilesExists();

            //Now enable the WebWolServer 
            OnWebWolConfigChanged(null, null);
        }

        /// <summary>
        /// Forwards each event's name and details unchanged to long-poll subscribers.
        /// </summary>
        private void HandleServiceEvent(object sender, PublishedEventArgs args)
        {
            EventService.Publish(args.Name, args.Details);
        }
        #endregion        

        #region upgrade from Obvilix Core 2.4

        /// <summary>
        /// Cleans up the upgrade folder and resolves the owner of the upgraded tasks.
        /// </summary>
        private void RestoreFCC24Tasks()
        {
            // the directory where the files are stored
            string sComonAppData = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Same folder path as in GetUpgradeTaskOwner, so the two must be changed together.
            // Without the folder there is nothing to clean up.
            string upgradeFolderPath = sComonAppData + "\\Obvilix\\Obvilix Core 3\\Server\\Upgrade";
            if (!System.IO.Directory.Exists(upgradeFolderPath))
                return;

            string taskOwnerFilePath = System.IO.Path.Combine(upgradeFolderPath, "TasksOwner.txt");

            // Check for tasks files (.dat) in the upgradeFolder
            // If no task exists
            // 		Delete tasks schedules (.bin) and task owner (.txt) from the upgrade directory 
            string[] actualUpgradeTasks = null;
            actualUpgradeTasks = System.IO.Directory.GetFiles(upgradeFolderPath, "*.dat");
            // With no .dat task files present, the schedules and owner files are deleted.
            if (actualUpgradeTasks != null && actualUpgradeTasks.Length == 0)
            {
                string schedulesFilePath = System.IO.Path.Combine(upgradeFolderPath, "TaskSchedules.bin");
                if (System.IO.File.Exists(schedulesFilePath))
                    System.IO.File.Delete(schedulesFilePath);

                if (System.IO.File.Exists(taskOwnerFilePath))
                    System.IO.File.Delete(taskOwnerFilePath);
            }


            // Check for any file in upgradeFolder
            // If no file exists 
            //		Delete upgrade folder 
            //		return
            actualUpgradeTasks = System.IO.Directory.GetFiles(upgradeFolderPath);
            // Example: a folder holding only TaskSchedules.bin and TasksOwner.txt loses both files
            // above, is empty here, and is deleted recursively.
            if (actualUpgradeTasks == null || actualUpgradeTasks.Length == 0)
            {
                System.IO.Directory.Delete(upgradeFolderPath, true);
                return;
            }
            //Check if any Console tasks (.dat):
            //	Get the alert tasks owner
            string sOwner = GetUpgradeTaskOwner();

            //	Check if Obvilix Core 2.4 tasks exist
            string core24TaskFileName = ObvilixCoreConstants.CoreLoadinProductId.ToString() + ".dat";
            // Stops here unless the core product's own task file, named from its product id plus
            // .dat, is present.
            if (!System.IO.File.Exists(System.IO.Path.Combine(upgradeFolderPath, core24TaskFileName)))
                return;

            User owner = new User(sOwner);
        }

        /// <summary>
        /// Resolves the owner of upgraded tasks from TasksOwner.txt in the upgrade folder, and
        /// returns an empty string when the folder doesn't exist. A missing file, an empty first
        /// line, or a user unknown to membership is replaced by GetDefaultTaskOwner and written
        /// back. Example: if the file names a deleted user, the first administrator found is
        /// returned and the file is rewritten with that name.
        /// </summary>
        string GetUpgradeTaskOwner()
        {
            // the directory where the files are stored
            string sComonAppData = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string sConfigFolderPath = sComonAppData + "\\Obvilix\\Obvilix Core 3\\Server\\Upgrade";
            string sConfigFilePath = System.IO.Path.Combine(sConfigFolderPath, "TasksOwner.txt");

			string sUsername = string.Empty;

			if(!System.IO.Directory.Exists(sConfigFolderPath))
				return sUsername;

			// If the txt file containing the owner information doesn't exist,
			// or if the owner is null, empty or is not a valid
			//		Create a task owner (administrator user) and save it in the txt file.
			// Return owner (always valid)
			if(System.IO.File.Exists(sConfigFilePath))
			{
				// Only the first line is read. ReadLine returns null for an empty file, which the
				// check below treats like an empty name.
				using(System.IO.TextReader taskOwnerReader = new System.IO.StreamReader(sConfigFilePath))
				{
					sUsername = taskOwnerReader.ReadLine();
				}

				MembershipManager membership = new MembershipManager();
				if(string.IsNullOrEmpty(sUsername) || !membership.UserExists(sUsername))
				{
					sUsername = GetDefaultTaskOwner();
					CreateTaskOwnerFile(sUsername, sConfigFilePath);
				}
			}
			else
			{
                sUsername = GetDefaultTaskOwner();
				CreateTaskOwnerFile(sUsername, sConfigFilePath);
			}

			return sUsername;
        }

		/// <summary>
		/// An empty name writes no file, so when there are no users the owner is looked up again
		/// next time. File.Create replaces any existing file.
		/// </summary>
		void CreateTaskOwnerFile(string sUsername, string taskOwnerFilePath)
		{
			if(!string.IsNullOrEmpty(sUsername))
			{
				using(System.IO.TextWriter taskOwnerWriter = new System.IO.StreamWriter(System.IO.File.Create(taskOwnerFilePath)))
				{
					taskOwnerWriter.WriteLine(sUsername);
				}
			}
		}

		/// <summary>
		/// Picks the first user, in GetAllUsers order, who is in the administrator role named by
		/// the string exactly as it stands. With no such user it returns the first user, and with
		/// no users at all an empty string.
		/// </summary>
		string GetDefaultTaskOwner()
		{
			string defaultTaskOwner = string.Empty;
            MembershipManager membership = new MembershipManager();
			string[] users = membership.GetAllUsers();
			if(users != null && users.Length > 0)
			{
				foreach(string user in users)
				{
					if(new RoleManager().IsUserInRole(user, "{b6267655-c0de-4057-b801-f9ff8612a9c9}:Administrator"))
					{
						defaultTaskOwner = user;
						break;
					}
				}
                if (string.IsNullOrEmpty(defaultTaskOwner))
                    defaultTaskOwner = users[0];
			}

			return defaultTaskOwner;
		}
          
        /// <summary>
        /// For each non-core loadin whose default privilege groups all have no members, every user
        /// of the core administrator role is added to that loadin's first group whose identifier
        /// contains Administrator. Example: group A with 0 users and group B with 2 users give one
        /// non-empty group, so that loadin is skipped.
        /// </summary>
        private void AddAdminsForAllProducts()
        {
            var loadins = LoadinManager.Loadins.Where(loadin => loadin.ProductInfo.ProductId != ObvilixCoreConstants.CoreLoadinProductId);
            RoleManager rm = new RoleManager();
            foreach (Loadin loadin in loadins)
            {
                // Counts the groups that already have users. A count of 0, which includes a loadin
                // with no default groups at all, means nobody holds any of that loadin's
                // privileges yet.
                if ((loadin.DefaultPrivilegeGroups.Select(privGroup => rm.GetUsersInRole(privGroup.Identifier).Length == 0).Where(r => !r).Count()) == 0)//No one has any privilege group of the product yet
                {
                    // First throws InvalidOperationException when no group matches.
                    // StartCoreService catches it around the whole call, so the remaining loadins
                    // are then skipped.
                    PrivilegeGroup _PrivilegeGroup = loadin.DefaultPrivilegeGroups.First(privGroup => privGroup.Identifier.Contains("Administrator"));
                    if (_PrivilegeGroup != null)
                    {

                        var users = rm.GetUsersInRole("{b6267655-c0de-4057-b801-f9ff8612a9c9}:Administrator");
                        rm.AddUsersToRole(users, _PrivilegeGroup.Identifier);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a role for each distinct default privilege group identifier of the non-core
        /// loadins that doesn't already exist. Example: groups X:Admin, X:User and Y:Admin with the
        /// existing role X:Admin lead to X:User and Y:Admin being created.
        /// </summary>
        private void CheckPrivilegeGroupsInDB()
        {
            var pgsLists = LoadinManager.Loadins.Where(loadin => loadin.ProductInfo.ProductId != ObvilixCoreConstants.CoreLoadinProductId).Select(loadin => loadin.DefaultPrivilegeGroups);
            var pgList = new List<string>();
            if (pgsLists != null)
            {
                foreach (var pgs in pgsLists)
                    foreach (var pg in pgs)
                    {
                        if (!pgList.Exists(i => i == pg.Identifier))
                        {
                            pgList.Add(pg.Identifier);
                        }
                    }
            }
            var rm = new RoleManager();
            var roles = rm.GetAllRoles();
            // Except also removes duplicates, so each missing role is created once.
            foreach (var pg in pgList.Except(roles))
            {
                rm.CreateRole(pg);
            }
        }


        #endregion

        #region Service startup methods

        /// <summary>
        /// Called with the lock held from the finish paths. Each stage sets CurrentTaskStatus
        /// first, so clients of the status endpoint can see which step is running or has failed.
        /// The database is initialized first because that step rebuilds the computed item list
        /// copied below.
        /// </summary>
        void StartCoreService()
        {
            // Show starting  state.
            CoreStatusServer.CurrentTaskStatus = Obvilix.Common.Services.ECurrentTaskStatus.entStarting;

            InitializeDatabase();

            var persistedStore = new PersistedStatusProvider();
            // Handlers left on the shared computed storage by an earlier provider are removed
            // before the new provider is built on it.
            DataStoreAccessServerComplete.ComputedStorage.ClearEventHandlers();
            var computedStore = new ComputedStatusProvider(DataStoreAccessServerComplete.ComputedStorage);
            m_WorkstationStatusProvider = new WorkstationStatusProvider(persistedStore, computedStore);
            // The provider's change event is given a delay of
            // ConsoleConfig.MinimumTimeBetweenDatabaseNotificationsMS milliseconds.
            m_WorkstationStatusProvider.ComputedStoreChangedEvent.SetDelay(TimeSpan.FromMilliseconds(ConsoleConfig.MinimumTimeBetweenDatabaseNotificationsMS));
            foreach (var compId in DataStoreAccessServerComplete.ComputedItems)
            {
                m_WorkstationStatusProvider.ComputedItems.Add(compId);
            }

            // Start Servers and Services
            CoreStatusServer.CurrentTaskStatus = Obvilix.Common.Services.ECurrentTaskStatus.entStartingServers;
            TcpServices.StartServices();
            // A failed TCP start only changes the status value; the remaining steps still run.
            if (!TcpServices.Started)
            {
                // Show error state
                CoreStatusServer.CurrentTaskStatus = Obvilix.Common.Services.ECurrentTaskStatus.entStartingServersFailed;
            }

            // Trace the Core service start up.                        
            m_tracer.TraceLogInfo("Started Obvilix Core Service.", true);
                       
            // Update product status after loadin has been initialized
            CheckPrivilegeGroupsInDB();

            // Roles are created first so the admin copy below can add users to them; errors in the
            // copy are logged and don't stop startup.
            try
            {
                AddAdminsForAllProducts();
            }
            catch (Exception ex)
            {
                m_tracer.Error("Error while adding admins for products", ex);
            }

            // New event managers are created on every start; StopCoreService disposes the previous
            // ones.
            EventFilterManagerServer = new EventFilterManager(ServerConfig.Instance.DataStore.ConnectionString);
            EventNotificationManagerServer = new EventFilterSubscriptionManager(ServerConfig.Instance.DataStore.ConnectionString);

            CoreStatusServer.CurrentTaskStatus = Obvilix.Common.Services.ECurrentTaskStatus.entStartingEventFilterSubscriptionManager;
            EventNotificationManagerServer.Start();

            CoreStatusServer.CurrentTaskStatus = Obvilix.Common.Services.ECurrentTaskStatus.entStartingWorkstationGroupManager;
            GroupsManagerServer.StartContentManager();

            // Initialize and start the loadins
            CoreStatusServer.CurrentTaskStatus = Obvilix.Common.Services.ECurrentTaskStatus.entStartingLoadins;
            // Loadins are initialized after the groups content manager starts. Task actions they
            // add during initialization are synchronized right after.
            LoadinManager.InitializeLoadins(this);

            TaskProcessorServer.ProductActionBehaviours.SynchronizeActionsAddedDuringLoadinsInitialization(LoadinManager.Loadins);

            // Start AlertsManager
            CoreStatusServer.CurrentTaskStatus = Obvilix.Common.Services.ECurrentTaskStatus.entStartingAlertManager;
            AlertsManagerServer.Initialize();

            // Enable receives
            CoreStatusServer.CurrentTaskStatus = Obvilix.Common.Services.ECurrentTaskStatus.entEnablingTaskProcessor;
            TaskProcessorServer.StartProcessingTasks();

            // Online is set only after every subsystem above has been started, and the maintenance
            // thread starts last.
            CoreStatusServer.Online = true;

            // Show Normal State
            CoreStatusServer.CurrentTaskStatus = Obvilix.Common.Services.ECurrentTaskStatus.entRunning;

            // Start updating the Core SqlServer about the status of the core.
            m_maintenanceThread.Start();
        }

        /// <summary>
        /// Stops only what StartCoreService started; the configuration, scheduler, file, LDAP and
        /// event services stay alive for the next start, and only ShutdownCoreServiceHost shuts
        /// those down too. Online is cleared first, so status readers see the service as stopped
        /// while teardown proceeds.
        /// </summary>
        void StopCoreService()
        {
            m_tracer.Trace("StopCoreService: CoreStatusServer.Online = false");
            CoreStatusServer.Online = false;

            // Shutdown the objects
            TcpServices.StopServices();
            LoadinManager.Shutdown(ConsoleConstants.MaxLoadinShutdownDelay);
            AlertsManagerServer.Shutdown();
            GroupsManagerServer.StopContentManager();
            TaskProcessorServer.StopProcessingTasks();

            if(EventFilterManagerServer != null)
                EventFilterManagerServer.Dispose();

            if (EventNotificationManagerServer != null)
            {
                EventNotificationManagerServer.Stop();
                EventNotificationManagerServer.Dispose();
            }

            // Stop updating the Core SQL Server
            m_maintenanceThread.Stop();
        }

        /// <summary>
        /// Builds the WCF service list for both hosts. Entries given an instance serve that
        /// existing object, and the others are given only a type. Every instance passed here must
        /// already be assigned when a host asks for the list.
        /// </summary>
        private IEnumerable<ServiceHost> PopulateWcfServicesList(WcfObjectFactory factory)
        {
            return new List<ServiceHost>
                       {
                           factory.MakeServiceHost<DatabaseManagerServer>("DatabaseManager.svc"),
                           factory.MakeServiceHost<MembershipManager>("MembershipManager.svc"),
                           factory.MakeServiceHost<RoleManager>("RoleManager.svc"),
                           factory.MakeServiceHost<LdapGroupsServer>("LdapGroupsManager.svc", LdapGroupsManager),
                           factory.MakeServiceHost<NetNeighbourhoodManager>("NetNeighbourhoodManager.svc"),
                           factory.MakeServiceHost<DataStoreAccessServerComplete>("DataStoreAccess.svc"),
                           factory.MakeServiceHost<TaskProcessorServer>("TaskProcessor.svc", TaskProcessorServer),
                           factory.MakeServiceHost<WorkstationGroupsManagerServer>("GroupsManager.svc", GroupsManagerServer),
                           factory.MakeServiceHost<CoreConfigServer>("CoreConfig.svc", CoreConfiguration),
                           factory.MakeServiceHost<AlertsManagerServer>("AlertsManager.svc", AlertsManagerServer),
                           factory.MakeServiceHost<LoadinManagerServer>("LoadinManager.svc", LoadinManager),
                           factory.MakeServiceHost<FileManagerServer>("FileManager.svc", m_FileManagerServer),
                           factory.MakeServiceHost<LongPollEventServer>("EventService.svc", EventService)
                       };
        }
        #endregion

        #region Update Manager Methods

        private bool CreateServerAutoInstallDirIfMissing()
        {
            return CreateDirIfMissing(ServerConfig.Instance.AutoInstall.AutoInstallDirectoryPath);
        }

        private bool CreateServerAutoInstallErrorDirIfMissing()
        {
            return CreateDirIfMissing(ServerConfig.Instance.AutoInstall.AutoInstallErrorDirectoryPath);
        }

        /// <summary>
        /// Returns true when the directory exists or was created. Every failure is logged and
        /// returned as false, never thrown.
        /// </summary>
        private bool CreateDirIfMissing(string dirToCreate)
        {
            bool bRetVal = false;
            try
            {
                if (System.IO.Directory.Exists(dirToCreate))
                {
                    m_tracer.Trace("Directory exists: " + dirToCreate);
                    bRetVal = true;
                }
                else
                {
                    m_tracer.Trace("Creating directory: " + dirToCreate);
                    if (System.IO.Directory.CreateDirectory(dirToCreate).Exists)
                    {
                        bRetVal = true;
                    }
                    else
                    {
                        m_tracer.Error("No exception occurred while creating directory, however the directory does not exist: " + dirToCreate);
                    }
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error("Exception while creating directory: " + dirToCreate, ex);
            }
            return bRetVal;
        }

        /// <summary>
        /// Makes sure both auto-install directories exist, then returns the process the caller will
        /// wait on. An UpdateManager that is already running is reused, so only one instance runs.
        /// Otherwise UpdateManager.exe is started from the execution directory with the two
        /// directory paths as quoted arguments, for example "P" "E" for paths P and E.
        /// </summary>
        private Process LaunchUpdateManager()
        {
            CreateServerAutoInstallDirIfMissing();
            CreateServerAutoInstallErrorDirIfMissing();

            const string sUpdateManagerProcessName = "UpdateManager";

            // Matches by process name, without the .exe extension.
            Process[] existingUpdateManagers = Process.GetProcessesByName(sUpdateManagerProcessName);

            if (existingUpdateManagers.Any())
            {
                m_tracer.Trace("UpdateManager.exe is already running, will not run a second instance");
                m_tracer.Assert(existingUpdateManagers.Count() < 2, "There should be at most one UpdateManager process running at one time.");

                return existingUpdateManagers[0];
            }

            System.Diagnostics.ProcessStartInfo updateManagerStartInfo = new System.Diagnostics.ProcessStartInfo();
            updateManagerStartInfo.FileName = "UpdateManager.exe";
            updateManagerStartInfo.Arguments = string.Format("\"{0}\" \"{1}\"", ServerConfig.Instance.AutoInstall.AutoInstallDirectoryPath, ServerConfig.Instance.AutoInstall.AutoInstallErrorDirectoryPath);
            updateManagerStartInfo.WorkingDirectory = ServerConstants.GetExecutionDir();
            updateManagerStartInfo.CreateNoWindow = true;

            var updateManager = new Process {StartInfo = updateManagerStartInfo};

            updateManager.Start();

            return updateManager;
        }

        /// <summary>
        /// Blocks until the process exits, with no overall timeout, by retrying WaitForExit(5000)
        /// every 5 seconds. The name and exit code are read in try blocks because reading them can
        /// throw, and in that case a placeholder is logged.
        /// </summary>
        private void WaitForExit(Process process)
        {
            if (process == null)
            {
                m_tracer.Trace("WaitForExit: process was null, do nothing");
                return;
            }

            string sProcessName = String.Empty;
            try
            {
                sProcessName = process.ProcessName;
            }
            catch (Exception)
            {
                sProcessName = "{name not available}";
            }

            m_tracer.Trace("Will wait for process \"" + sProcessName + "\" to exit");

            do
            {
                // returns false if hasn't exited yet
            } while (!process.WaitForExit(5000));

            string sExitCode = String.Empty;

            try
            {
                sExitCode = process.ExitCode.ToString();
            }
            catch (Exception)
            {
                sExitCode = "{exit code not available}";
            }

            m_tracer.Trace("Process \"" + sProcessName + "\" has exited with exit code: " + sExitCode);
        }
        #endregion            
    }
}
