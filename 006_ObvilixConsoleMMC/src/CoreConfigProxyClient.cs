/*
 * Keeps a client-side view of the core's per-product loadin configuration and writes changes back
 * to the core under a server lock. Reads go from the typed properties through Core and
 * RetrieveServerSettings, which serves a cached entry or fetches one with RetrieveFromServer.
 * Setters change the CoreConfiguration that Core returns and pass it to SaveSettings, which locks
 * the product, saves, unlocks, and throws if the save did not succeed. A published
 * "CoreConfig/Config" event drops a product's cache entry, fetches it again and gives it to the
 * matching loadin. The web console setup calls start a one-minute keep-alive timer, which a
 * "CoreConfig/WebConsole" result event stops before OnWebWolInitializationResult is raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using AgentConfig = Obvilix.Console.Common.AgentConfig;
using LockId = Obvilix.Console.Common.LockId;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Core specific configuration management
    /// </summary>
    public class CoreConfigProxyClient : WcfDuplexClient<ICoreConfigContract>, IRemoteLock
    {
        /// <summary>
        /// Set to true after a web console setup request has been sent to the service.
        /// </summary>
        private bool WaitingForWebWolResult { get; set; }

        /// <summary>
        /// Created by ConfigureIIS, InitializeWebWolConsole and InitializeWakeupService, and
        /// released by ClearTimer. It ticks every minute and calls OnKeepAliveTimer.
        /// </summary>
        private Timer KeepAliveForWebWolResult { get; set; }

        private int TaskHistoryExpiryDays { get; set; }

        /// <summary>
        /// Calls Login on the server from construction onward. Disposing sets it to null, and a
        /// null value means the logout has already run.
        /// </summary>
        private Timer RefreshLoginTimer { get; set; }

        /// <summary>
        /// Keys returned by Lock are registered with this client, and Unlock removes them. It gets
        /// the keep-alive interval and this proxy as its IRemoteLock.
        /// </summary>
        private RemoteLockClient LockClient { get; set; }

        /// <summary>
        /// Occurs when the server configuration is changed
        /// </summary>
        public event LoadinConfigurationChangedHandler OnLoadinConfigurationChanged;
    
        /// <summary>
        /// Occurs when web wol initialization result is received
        /// </summary>
        public event WebWolInitializationResultHandler OnWebWolInitializationResult;
        #region Constructors

        // *************************************************************************
        // Constructors
        // *************************************************************************

        /// <summary>
        /// Initializes a new instance of the CoreConfigProxyClient class
        /// </summary>
        protected internal CoreConfigProxyClient(CoreServiceClient coreClient)
            : base(coreClient, "CoreConfig.svc")
        {
            // This must be set before refreshInterval is computed, because that calculation reads
            // CoreClient.ServerReceiveTimeout.
            CoreClient = coreClient;
            ServerConfigurationCache = new Dictionary<ProductId, ServerLoadinConfiguration>();
            LockClient = new RemoteLockClient(ConsoleConstants.LockKeepAliveInterval, this);

            WaitingForWebWolResult = false;
            KeepAliveForWebWolResult = null;

            // The interval is 90% of the receive timeout, so a login is repeated before the
            // timeout runs out. For example, a 10-minute timeout gives a 9-minute refresh.
            TimeSpan refreshInterval = TimeSpan.FromMilliseconds(CoreClient.ServerReceiveTimeout.TotalMilliseconds * 0.9);

            // With a due time of zero, the first Login runs at once on a thread-pool thread, while
            // the constructor is still finishing.
            RefreshLoginTimer = new Timer(RefreshUserTimer, null, TimeSpan.Zero, refreshInterval);

            // The name passed here is compared with each event's "__name__" value by
            // EventServiceClient. Changes then reach HandleConfigurationChangeEvent, and install
            // results reach HandleWebConsoleResultEvent.
            coreClient.ServiceEvents.Subscribe("CoreConfig/Config", HandleConfigurationChangeEvent);

            coreClient.ServiceEvents.Subscribe("CoreConfig/WebConsole", HandleWebConsoleResultEvent);

        }

        #endregion
        #region Properties

        // *************************************************************************
        // Properties
        // *************************************************************************

        /// <summary>
        /// Loadin cache map indexed by product id
        /// </summary>
        private Dictionary<ProductId, ServerLoadinConfiguration> ServerConfigurationCache { get; set; }

        /// <summary>
        /// Get the Core Service Client Object Factory
        /// </summary>
        protected CoreServiceClient CoreClient { get; set; }

        /// <summary>
        /// Gets or sets Core certificate information
        /// </summary>
        public CertificateConfiguration Certificate
        {
            // The getter goes through Core, so a cache miss causes a server fetch. If the server
            // has no configuration, the value comes from a default CoreConfiguration.
            get { return Core.Certificate; }
            set
            {
                // Core returns the cached instance when one exists, so this assignment changes the
                // cached object before SaveSettings sends it; if the save fails SaveSettings drops
                // it from the cache.
                CoreConfiguration core = Core;
                core.Certificate = value;
                SaveSettings(core);
            }
        }

        /// <summary>
        /// Gets or sets Core SQL Server connection parameters
        /// </summary>
        public SqlConfiguration DataStoreConfig
        {
            get { return Core.DataStore; }
            set
            {
                // This follows the same read-modify-save pattern as Certificate. A failed save
                // throws ConsoleException from SaveSettings.
                CoreConfiguration core = Core;
                core.DataStore = value;
                SaveSettings(core);
            }
        }

        /// <summary>
        /// Gets or sets Core WebConsole HTTP access information
        /// </summary>
        public WebConsoleConfiguration WebConsole
        {
            get { return Core.WebConsole; }
            set
            {
                CoreConfiguration core = Core;
                core.WebConsole = value;
                SaveSettings(core);
            }
        }

        /// <summary>
        /// Gets or sets the Core Alert configuration
        /// </summary>
        public AlertsConfiguration Alerts
        {
            get { return Core.Alerts; }
            set
            {
                CoreConfiguration core = Core;
                core.Alerts = value;
                SaveSettings(core);
            }
        }

        /// <summary>
        /// Gets or sets SMTP server parameters for use by the Alert subsystem
        /// </summary>
        public SmtpServerConfiguration SmtpServer
        {
            get { return Core.SmtpServer; }
            set
            {
                CoreConfiguration core = Core;
                core.SmtpServer = value;
                SaveSettings(core);
            }
        }

        /// <summary>
        /// Gets or sets Core ETL configuration parameters (including database)
        /// </summary>
        public CoreEtlConfiguration CoreEtl
        {
            get { return Core.CoreEtl; }
            set
            {
                CoreConfiguration core = Core;
                core.CoreEtl = value;
                SaveSettings(core);
            }
        }

        /// <summary>
        /// Gets or sets the Core loadin configuration
        /// </summary>
        public CoreConfiguration Core
        {
            get
            {
                // The entry stored for the core product id must be a CoreConfiguration, or this
                // cast throws InvalidCastException.
                CoreConfiguration configuration = (CoreConfiguration)RetrieveServerSettings(ObvilixCoreConstants.CoreLoadinProductId);

                if (configuration == null)
                {
                    // This default instance is not cached. Each call without server data therefore
                    // gets a new object, and changes to it persist only if a setter saves it.
                    configuration = new CoreConfiguration();
                }

                return configuration;
            }

            set
            {
                // This throws ConsoleException when the lock or the save fails.
                SaveSettings(value);
            }
        }

        /// <summary>
        /// Gets or sets the Core alerts configuration
        /// </summary>
        public CoreAlertsConfiguration CoreAlertsConfig
        {
            get { return Core.CoreAlertsConfig; }
            set
            {
                CoreConfiguration core = Core;
                core.CoreAlertsConfig = value;
                SaveSettings(core);
            }
        }

        #endregion
        #region Public Interface
        // *************************************************************************
        // Public Interface
        // *************************************************************************

        /// <summary>
        /// Initializes all loadins with their configuration
        /// </summary>
        public void InitializeLoadins()
        {
            // Each loadin gets its configuration from the cache, or from the server on a miss.
            foreach (Loadin loadin in CoreClient.LoadinManager.Loadins)
            {
                ServerLoadinConfiguration configuration = LoadServerConfiguration(loadin.ProductInfo.ProductId);

                if (configuration != null)
                {
                    AssignConfiguration(loadin, configuration);
                }
                else
                {
                    // When there is no configuration, the loadin keeps its existing
                    // ServerConfiguration object and only its Product is set to the loadin's own
                    // id.
                    loadin.ServerConfiguration.Product = loadin.ProductInfo.ProductId;
                }
            }
        }

        /// <summary>
        /// Gets a list of packages that should be installed for the web console
        /// </summary>
        public List<string> GetIISPackagesRequiredForWebConsole()
        {
            // An error returns an empty list, so a failed call cannot be told apart from "nothing
            // required".
            return RemoteCall(service => service.GetIISPackagesRequiredForWebConsole()).OnError(() => {

                return new List<string>();
            }).Execute();
        }

        /// <summary>
        /// Configures IIS for Wake on LAN Web console.
        /// </summary>
        public void ConfigureIIS()
        {
            // The keep-alive timer starts only if service.ConfigureIIS returns without throwing.
            // Its first tick comes after one minute, then every minute until ClearTimer runs.
            RemoteCall(service =>
            {
                service.ConfigureIIS();

                WaitingForWebWolResult = true;

                KeepAliveForWebWolResult = new Timer(OnKeepAliveTimer);

                KeepAliveForWebWolResult.Change(new TimeSpan(0, 1, 0), new TimeSpan(0, 1, 0));
            }).Execute();
           
        }

        /// <summary>
        /// Sends the web console configuration and then starts the same one-minute keep-alive timer
        /// as ConfigureIIS. The result arrives later as a "CoreConfig/WebConsole" event.
        /// </summary>
        public void InitializeWebWolConsole(WebConsoleConfiguration configuration)
        {
            RemoteCall(service =>
            {
                service.InitializeWolWebConsole(configuration);

                WaitingForWebWolResult = true;

                KeepAliveForWebWolResult = new Timer(OnKeepAliveTimer);

                KeepAliveForWebWolResult.Change(new TimeSpan(0, 1, 0), new TimeSpan(0, 1, 0));
                
            }).Execute();
            
        }

        /// <summary>
        /// Follows the same request-then-keep-alive pattern as InitializeWebWolConsole, but for the
        /// wakeup service.
        /// </summary>
        public void InitializeWakeupService(WebConsoleConfiguration configuration)
        {
            RemoteCall(service =>
            {
                service.InitializeWakeupService(configuration);

                WaitingForWebWolResult = true;

                KeepAliveForWebWolResult = new Timer(OnKeepAliveTimer);

                KeepAliveForWebWolResult.Change(new TimeSpan(0, 1, 0), new TimeSpan(0, 1, 0));
                
            }).Execute();
            
        }

        /// <summary>
        /// Gets a value indicating whether a specified port is already allocated or in use.
        /// </summary>
        public bool IsPortAvailable(int portNumber)
        {
            // An error returns false, so a port that could not be checked is treated as not
            // available.
            return RemoteCall(service => service.IsPortAvailable(portNumber)).OnError(() =>
            {
                return false;
            }).Execute();
        }

        /// <summary>
        /// Gets a value indicated if IIS is installed on the system
        /// </summary>
        /// <returns>IIS installation status</returns>
        public bool IsIISInstalled()
        {
            return RemoteCall(service => service.IsIISInstalled()).OnError(() =>
            {
                return false;
            }).Execute();
        }

        /// <summary>
        /// The installer transformation combines the agent settings with the current Core
        /// configuration. Reading Core may itself fetch from the server.
        /// </summary>
        public FileId CreateWorkstationInstaller(AgentConfig config)
        {
            return RemoteCall(service =>
            {
                var transformation = WindowsInstallerTransformation.Create(config, Core);

                return service.CreateWorkstationInstaller(transformation);
            }).Execute();
        }

        /// <summary>
        /// The file is downloaded through the shared FileManager, not through this service.
        /// </summary>
        public Stream DownloadWorkstationInstaller(FileId installerFile)
        {
            return CoreClient.FileManager.DownloadFile(installerFile);
        }

        public bool RemoveWorkstationInstaller(FileId installerFile)
        {
            return CoreClient.FileManager.RemoveFile(installerFile);
        }

        /// <summary>
        /// Only ServerLoadinConfiguration instances are sent. Any other LoadinConfiguration type is
        /// logged and returns false without a remote call.
        /// </summary>
        public bool SaveConfiguration(LockId key, LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                // The caller supplies the lock key, for example one obtained from Lock. This
                // method does not acquire or release the lock itself.
                return RemoteCall(service => service.SetConfiguration(key, (ServerLoadinConfiguration)configuration)).OnError(() =>
                {
                    return false;
                }).Execute();
            }
            else
            {
                Tracer.Error(string.Format("SaveConfiguration: invalid configuration type {0}, expecting {1}",configuration.GetType().Name,typeof(ServerLoadinConfiguration).Name));
            }
            return false;
        }

        /// <summary>
        /// Locks the configuration database for exclusive write access
        /// </summary>
        /// <param name="product">Product to lock</param>
        /// <returns>Lock token</returns>
        public LockId Lock(ProductId product)
        {
            // The key is handed to LockClient only after service.Lock has returned it.
            return RemoteCall(service =>
            {
                var key = service.Lock(product);

                LockClient.MonitorKey(key);

                return key;

            }).Execute();
        }

        /// <summary>
        /// Checks for the product's write access lock
        /// </summary>
        /// <param name="product">Product to test for a lock</param>
        /// <returns>True if a valid lock exists on the product, otherwise false</returns>
        public bool IsLocked(ProductId product)
        {
            return RemoteCall(service => service.IsLocked(product)).OnError(() =>
            {
                return false;
            }).Execute();
        }

        /// <summary>
        /// Unlocks a write lock
        /// </summary>
        /// <param name="key">Lock to release</param>
        /// <param name="product">Lock key product</param>
        public bool Unlock(LockId key, ProductId product)
        {
            return RemoteCall(service =>
            {
                // Monitoring stops before the server unlock is attempted. The key is therefore no
                // longer monitored even if service.Unlock fails and false is returned.
                LockClient.RemoveMonitor(key);

                return service.Unlock(key, product);

            }).OnError(() =>
            {
                return false;
            }).Execute();
        }

        /// <summary>
        /// Refreshes the lock on a existing key
        /// </summary>
        /// <param name="key">Lock to refresh</param>
        public bool RefreshLock(LockId key)
        {
            // Returns the server's answer, so a key that was not renewed is reported.
            return RemoteCall(service => service.RefreshLock(key)).Execute();
        }

        /// <summary>
        /// Requests a backup of the server configuration
        /// </summary>
        public bool BackupServerConfig()
        {
            // An error returns false.
            return RemoteCall(service => service.BackupServerConfig()).OnError(() =>
            {
                return false;
            }).Execute();
        }

        #endregion
        #region Virtual Methods
        // *************************************************************************
        // Virtual Methods
        // *************************************************************************

        // -------------------------------------------------------------------------
        /// <summary>
        /// Update loadin with latest configuration and send notification
        /// </summary>
        protected virtual void UpdateConfiguration(ProductId product, Loadin loadin, ServerLoadinConfiguration configuration)
        {
            // The configuration is assigned before subscribers are notified, so handlers of
            // OnLoadinConfigurationChanged see the new value on the loadin.
            AssignConfiguration(loadin, configuration);

            if (OnLoadinConfigurationChanged != null)
            {
                OnLoadinConfigurationChanged(product);
            }
        }
        #endregion
        #region Private Methods
        // *************************************************************************
        // Private Methods
        // *************************************************************************

        // -------------------------------------------------------------------------
        private void AssignConfiguration(Loadin loadin, ServerLoadinConfiguration configuration)
        {
            // An exception thrown while assigning to the loadin is logged and not rethrown. One
            // failing loadin therefore does not stop the InitializeLoadins loop or the change
            // event handling.
            try
            {
                loadin.ServerConfiguration = configuration;

            }
            catch (Exception e)
            {
                Tracer.Error(string.Format("Failed to assign configuration for loadin {0}", loadin.ProductInfo.DisplayName), e);
            }
        }

        // -------------------------------------------------------------------------
        private void HandleConfigurationChangeEvent(object sender, PublishedEventArgs args)
        {
            // The event details carry the changed product as a GUID under "product".
            Guid productGuid = args.Details.Get<Guid>("product");
            Tracer.Trace(string.Format("Handling configuration changed event for product {0}", productGuid));

            ProductId product           = new ProductId(productGuid);

            // The entry is evicted first so that RetrieveServerSettings goes to the server instead
            // of returning the stale cached value. A non-null result is cached again.
            ServerConfigurationCache.Remove(product);

            ServerLoadinConfiguration newConfig = RetrieveServerSettings(product);
            Loadin loadin = CoreClient.LoadinManager.FindLoadin(product);

            // If the server returns nothing, or no loadin matches the product, the cache entry
            // stays removed and no notification is raised.
            if (newConfig != null && loadin != null)
            {
                // The loadin update and the OnLoadinConfigurationChanged call run through
                // SynchronizedInvoke rather than directly in this handler.
                SynchronizedInvoke(() =>
                {
                    UpdateConfiguration(product, loadin, newConfig);
                });
            }
        }

        private void HandleWebConsoleResultEvent(object sender, PublishedEventArgs args)
        {
            Tracer.Trace("Handling web console install result event");

            // The install result comes from three event detail fields: the process error code, the
            // package manager error and the module type.
            int exeProcessError = args.Details.Get<int>("ExeProcessError");
            EPackageManagerErrorCodes managerError = args.Details.Get<EPackageManagerErrorCodes>("ManagerError");
            EModuleType module = args.Details.Get<EModuleType>("Module");

            WebConsoleInstallResult result = new WebConsoleInstallResult(module, exeProcessError, managerError);

            // The keep-alive timer is stopped on any result, whatever its error codes.
            ClearTimer();

            // Copying the handler to a local keeps the null check and the invocation on the same
            // delegate, even if a subscriber is removed in between.
            WebWolInitializationResultHandler handle = OnWebWolInitializationResult;

            if (handle != null)
            {
                SynchronizedInvoke(() => handle(result));
            }
        }

        #endregion
        #region Proxy Data Accessors
        // *************************************************************************
        // Accessors
        // *************************************************************************

        /// <summary>
        /// Call to get the configuration parameters for a specified loadin
        /// </summary>
        public ServerLoadinConfiguration LoadServerConfiguration(ProductId product)
        {
            // This gives the same result as RetrieveServerSettings: the cached entry when there is
            // one, otherwise a fetch that is cached when not null.
            return RetrieveServerSettings(product);
        }

        /// <summary>
        /// The service creates the certificate file and returns its FileId.
        /// DownloadServerCertificate and RemoveServerCertificate then take that FileId.
        /// </summary>
        public FileId CreateServerCertificate(string password)
        {
            return RemoteCall(service =>
            {
                return service.CreateServerCertificate(password);

            }).Execute();
        }

        public Stream DownloadServerCertificate(FileId exportCertificateFile)
        {
            return CoreClient.FileManager.DownloadFile(exportCertificateFile);
        }

        /// <summary>
        /// Removal goes through the config service, unlike RemoveWorkstationInstaller, which goes
        /// through FileManager. An error returns false.
        /// </summary>
        public bool RemoveServerCertificate(FileId exportCertificateFile)
        {
            return RemoteCall(service =>
            {
                return service.RemoveServerCertificate(exportCertificateFile);

            }).OnError(() =>
            {
                return false;

            }).Execute();
        }

        /// <summary>
        /// Counts the users the server reports as logged in. An error returns 0.
        /// </summary>
        public int GetNumberOfConnectedConsoles()
        {
            return RemoteCall(service =>
            {
                var users = service.GetLoggedInUsers();

                return users.Count();

            }).OnError(() =>
            {
                return 0;

            }).Execute();
        }

        #endregion
        #region Destructor

        // *************************************************************************
        // Destructor
        // *************************************************************************

        // -------------------------------------------------------------------------
        protected override void GCDisposing()
        {
            // Only the keep-alive timer is released on this path. The login timer and the logout
            // are handled only in Disposing.
            ClearTimer();

            base.GCDisposing();
        }

        // -------------------------------------------------------------------------
        protected override void Disposing()
        {
            // Logout is attempted only while RefreshLoginTimer is non-null, so a second Disposing
            // does not log out again. A failed logout is logged, so the timer disposal and
            // base.Disposing still run.
            ClearTimer();

            if (RefreshLoginTimer != null)
            {
                try
                {
                    RemoteCall(service => service.Logout()).Execute();
                }
                catch (Exception e)
                {
                    Tracer.Error("Logout failed during dispose", e);
                }

                RefreshLoginTimer.Dispose();
                RefreshLoginTimer = null;
            }

            base.Disposing();
        }
        #endregion

        
        /// <summary>
        /// Safe to call repeatedly: after the first call the timer is null and nothing happens.
        /// </summary>
        protected void ClearTimer()
        {
            if (KeepAliveForWebWolResult != null)
            {
                KeepAliveForWebWolResult.Dispose();
                KeepAliveForWebWolResult = null;
            }
        }

        protected void OnKeepAliveTimer(object timer)
        {
            // If nobody is listening for the result, there is no reason to keep the session alive,
            // so the timer stops itself.
            if(OnWebWolInitializationResult == null)
            {
                ClearTimer();

                return;
            }
        
            // Sends a keep-alive to the server while the result is outstanding.
            RemoteCall(service =>
            {
                return service.KeepAlive();
            }).OnError(() =>
            {
                // A failed keep-alive stops the timer. The boolean result of KeepAlive is not used
                // either way.
                ClearTimer();

                return false;
            }).Execute();
        }

        // -------------------------------------------------------------------------
        protected ServerLoadinConfiguration RetrieveServerSettings(ProductId product)
        {
            ServerLoadinConfiguration data;

            // Null results are not cached, so a product with no configuration is requested from
            // the server again on every call.
            if (!ServerConfigurationCache.TryGetValue(product, out data))
            {
                data = RetrieveFromServer(product);

                if (data != null)
                {
                    ServerConfigurationCache[product] = data;
                }
            }

            return data;
        }

        // -------------------------------------------------------------------------
        protected virtual ServerLoadinConfiguration RetrieveFromServer(ProductId product)
        {
            // The requested id is stamped on the returned configuration, because SaveSettings and
            // the cache both use data.Product.
            return RemoteCall(service =>
            {
                var configuration = service.GetConfiguration(product);

                if (configuration != null)
                {
                    configuration.Product = product;
                }

                return configuration;

            }).Execute();
        }

        // -------------------------------------------------------------------------
        protected bool SaveSettings(ServerLoadinConfiguration data)
        {
            // The lock is taken directly from the service, not through Lock, so this key is never
            // registered with LockClient. If service.Lock throws, Finally still runs with lockId
            // still null.
            LockId lockId = null;

            bool saved = RemoteCall(service =>
            {
                lockId = service.Lock(data.Product);

                return service.SetConfiguration(lockId, data);

            }).OnError(() =>
            {
                // Any failure during lock or save is reported as false.
                return false;
            }).Finally(() =>
            {
                // The lock is released on the Finally path, so it is released whether
                // SetConfiguration succeeded, returned false or threw.
                Unlock(lockId, data.Product);
                
            }).Execute();

            // The property setters have no result to report it in, so a save that did not happen
            // throws, and the cached configuration that holds the unsaved value is dropped.
            if (!saved)
            {
                ServerConfigurationCache.Remove(data.Product);
                throw new ConsoleException("The configuration of product " + data.Product + " was not saved");
            }
            return saved;
        }

        // -------------------------------------------------------------------------
        private void RefreshUserTimer(object state)
        {
            // The exception is logged inside the timer callback, because an unhandled exception in
            // a System.Threading.Timer callback would end the process.
            try
            {
                RemoteCall(service =>
                {
                    service.Login();

                }).Execute();
            }
            catch (Exception e)
            {
                Tracer.Error("Unhandled exception during user refresh timer", e);
            }
        }
    }
}
