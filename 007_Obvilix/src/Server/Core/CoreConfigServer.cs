/*
 * Serves the loadins' server configuration over WCF as one shared instance that many calls use at
 * once. The core loadin's settings are copied field by field between a CoreConfiguration and the
 * ServerConfig singleton. Every other loadin's settings go through a repository that Initialize
 * rebuilds. A writer first takes a LockId from Lock for the product, and SetConfiguration refuses
 * a key the lock manager does not hold for it. Changes, whether they come from ServerConfig's
 * subscription or from the repository's event, are pushed onto the matching Loadin and then
 * published through OnEvent. The same contract also tracks connected console users, backs up the
 * configuration file, sets up IIS and the web services on pool threads, and uploads installer and
 * certificate files through the file manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Obvilix.Common.CertificateManager;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using Obvilix.Server.WebConsole;
using Obvilix.WakeupApiManager;

namespace Obvilix.Server.Core
{
    /// <summary>
    /// CoreConfig.svc: the server configuration of the loadins. The core loadin's configuration is
    /// ServerConfig.xml; the others are kept by a LoadinConfigurationRepository in the loadins
    /// folder. Every change is published as "CoreConfig/Config" with the product's guid, and the
    /// results of the web console jobs as "CoreConfig/WebConsole".
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class CoreConfigServer : ICoreConfigContract, IEventPublisher
    {
        private Tracing Tracer { get; set; }

        private FileManagerServer FileManager { get; set; }

        private LoadinManagerServer LoadinManager { get; set; }

        /// <summary>
        /// Null until Initialize runs and again after Shutdown; GetConfiguration and
        /// SetConfiguration for any non-core product read it, so they need Initialize to have run
        /// first.
        /// </summary>
        private LoadinConfigurationRepository<ServerLoadinConfiguration> Repository { get; set; }

        /// <summary>
        /// Holds the per-product edit locks and is built with the groups manager's lock keep-alive
        /// period; Shutdown disposes it.
        /// </summary>
        private RemoteLockManager<ProductId> LockManager { get; set; }

        /// <summary>
        /// Raised on different threads: web console results come from a pool thread, configuration
        /// changes from whichever thread reports them.
        /// </summary>
        public event Action<object, PublishedEventArgs> OnEvent;

        internal CoreConfigServer(FileManagerServer fileManager, LoadinManagerServer loadinManager)
        {
            Tracer = new Tracing("CoreServer", "CoreConfigServer");
            FileManager = fileManager;
            LoadinManager = loadinManager;
            // Created once per instance and kept across repeated Initialize calls, so locks taken
            // before a reload of the loadins stay valid.
            LockManager = new RemoteLockManager<ProductId>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
            // Stays subscribed for the life of the instance until Shutdown removes it; the handler
            // uses LoadinManager, which is already set at this point.
            ServerConfig.Subscribe(EWatchableServerProperties.CoreConfiguration, OnCoreConfigurationChanged);
        }

        /// <summary>
        /// Hands every loadin its stored server configuration; runs again whenever the loadins are
        /// created anew.
        /// </summary>
        public void Initialize(LoadinManagerServer loadinManager)
        {
            LoadinManager = loadinManager;
            // Unhooks and disposes the previous repository first, so a repeated Initialize leaves
            // only one open repository and one handler on it.
            CloseRepository();
            // Must be assigned before the loop, because GetConfiguration reads Repository for
            // every loadin except the core one.
            Repository = new LoadinConfigurationRepository<ServerLoadinConfiguration>(ServerConstants.LoadinConfigurationPath, loadinManager);
            Repository.OnConfigurationChanged += OnLoadinConfigurationChanged;

            foreach (Loadin loadin in loadinManager.Loadins)
            {
                ServerLoadinConfiguration configuration = GetConfiguration(loadin.ProductInfo.ProductId);
                // For a loadin with nothing stored, GetConfiguration hands back that loadin's own
                // object, so the comparison leaves it unassigned; a null result leaves the loadin
                // unchanged.
                if (configuration != null && configuration != loadin.ServerConfiguration)
                {
                    loadin.ServerConfiguration = configuration;
                }
            }
        }

        public void Shutdown()
        {
            // Callbacks from ServerConfig stop first, then the repository closes and the lock
            // manager is disposed.
            ServerConfig.Unsubscribe(EWatchableServerProperties.CoreConfiguration, OnCoreConfigurationChanged);
            CloseRepository();
            LockManager.Dispose();
        }

        /// <summary>
        /// The core loadin's configuration as ServerConfig.xml holds it now.
        /// </summary>
        public static ServerLoadinConfiguration RetrieveCoreLoadinConfiguration()
        {
            ServerConfig config = ServerConfig.Instance;
            // Builds a new object on every call, so callers can change it without touching
            // ServerConfig.Instance; ApplyCoreConfiguration copies the same fields in the other
            // direction.
            var core = new CoreConfiguration();

            core.Certificate.CertificateName = config.DefaultCertificate.CertificateName;
            core.Certificate.CertificateThumbprint = config.DefaultCertificate.CertificateThumbprint;

            core.DataStore.HostName = config.DataStore.HostName;
            core.DataStore.InstanceName = config.DataStore.InstanceName;
            core.DataStore.ServerName = config.DataStore.ServerName;
            core.DataStore.UseSqlAuthentication = config.DataStore.UseSqlAuthentication;
            core.DataStore.UserId = config.DataStore.UserId;
            core.DataStore.Password = config.DataStore.Password;

            // The web console group merges two ServerConfig sections: the port and the show-all
            // flag come from WebWolConsole, and the wakeup flag comes from WakeupAPI.
            core.WebConsole.PortNumber = config.WebConsole.WebWolConsole.PortNumber;
            core.WebConsole.WebWolEnabled = config.WebConsole.WebWolConsole.Enabled;
            core.WebConsole.WakeupApiEnabled = config.WebConsole.WakeupAPI.Enabled;
            core.WebConsole.ShowAllManagedWorkstations = config.WebConsole.WebWolConsole.ShowAllManagedWorkstations;

            core.Alerts.AlertsEnabled = config.Alerts.AlertsEnabled;
            core.Alerts.AlertsRDBExpiryDays = config.Alerts.AlertsRDBExpiryDays;
            core.Alerts.AlertsODBExpiryDays = config.Alerts.AlertsODBExpiryDays;
            core.Alerts.EnableAlertsEmailNotification = config.Alerts.EnableAlertsEmailNotification;

            core.SmtpServer.HostName = config.SmtpServer.HostName;
            core.SmtpServer.PortNumber = config.SmtpServer.PortNumber;
            core.SmtpServer.EnableSsl = config.SmtpServer.EnableSsl;
            core.SmtpServer.UserName = config.SmtpServer.UserName;
            core.SmtpServer.Password = config.SmtpServer.Password;

            // The core action settings sit at the top level of CoreConfiguration, not in a
            // sub-object.
            core.AllowedServerActions = config.CoreActions.AllowedServerActions;
            core.MaxWaitTimeForWorkstationWakeup = config.CoreActions.MaxWaitTimeForWorkstationWakeup;
            core.WakeupActionWaitsForPing = config.CoreActions.WakeupActionWaitsForPing;

            return core;
        }

        #region ICoreConfigContract

        public ServerLoadinConfiguration GetConfiguration(ProductId product)
        {
            // The core product never goes to the repository; its settings are rebuilt from
            // ServerConfig on each call.
            if (product == ObvilixCoreConstants.CoreLoadinProductId)
            {
                return RetrieveCoreLoadinConfiguration();
            }

            ServerLoadinConfiguration configuration = Repository.Retrieve(product);
            if (configuration == null)
            {
                // Nothing stored yet: the loadin's own (default) configuration.
                Loadin loadin = LoadinManager.FindLoadin(product);
                configuration = loadin != null ? loadin.ServerConfiguration : null;
            }
            // Null when neither the repository nor a loaded loadin knows the product.
            return configuration;
        }

        /// <summary>
        /// The product travels outside the configuration's XML, so a configuration that arrives
        /// without one belongs to the loadin whose configuration is of its type.
        /// </summary>
        public bool SetConfiguration(LockId key, ServerLoadinConfiguration configuration)
        {
            // A CoreConfiguration is always filed under the core product, whatever its Product
            // field holds.
            ProductId product = configuration is CoreConfiguration ? ObvilixCoreConstants.CoreLoadinProductId : configuration.Product;
            if (product == null)
            {
                // Matches on the exact runtime type, so the first loadin whose current
                // configuration has that type wins; a derived type does not match its base.
                Loadin owner = LoadinManager.Loadins.FirstOrDefault(l => l.ServerConfiguration != null && l.ServerConfiguration.GetType() == configuration.GetType());
                product = owner != null ? owner.ProductInfo.ProductId : null;
            }

            // The caller must pass the key that Lock returned for this product; an unresolved
            // product or a key that does not hold the lock returns false and changes nothing.
            if (product == null || !LockManager.IsLocked(key, product))
            {
                Tracer.Error("SetConfiguration: the configuration of product " + product + " is not locked by key " + key);
                return false;
            }

            // Stamped before either branch, so the object that is stored or assigned carries its
            // product even when it arrived without one.
            configuration.Product = product;
            if (product == ObvilixCoreConstants.CoreLoadinProductId)
            {
                // Writes into the shared ServerConfig before Save, so the loadin's object and the
                // saved file agree.
                ApplyCoreConfiguration((CoreConfiguration)configuration);
                Loadin coreLoadin = LoadinManager.FindLoadin(product);
                if (coreLoadin != null)
                {
                    coreLoadin.ServerConfiguration = configuration;
                }
                // ServerConfig's file watcher reports the change to OnCoreConfigurationChanged.
                ServerConfig.Save();
                // Returns once Save returns; the change event is published later by the
                // ServerConfig subscription, not here.
                return true;
            }

            // The repository's answer is the result; OnLoadinConfigurationChanged updates the
            // loadin and publishes when the repository raises its change event.
            return Repository.Commit(product, configuration);
        }

        public LockId Lock(ProductId product)
        {
            // The returned key is what later SetConfiguration, Unlock and RefreshLock calls for
            // this product must pass.
            return LockManager.Lock(product);
        }

        public bool IsLocked(ProductId product)
        {
            // Takes no key, so it reports a lock held by anyone.
            return LockManager.IsAnyPartLocked(product);
        }

        public bool Unlock(LockId key, ProductId product)
        {
            return LockManager.Unlock(key, product);
        }

        public bool RefreshLock(LockId key)
        {
            LockManager.RefreshLock(key);
            // Always answers true; nothing the lock manager does with the key is reported back.
            return true;
        }

        /// <summary>
        /// Consoles log in when they connect and again periodically; each user is listed once.
        /// </summary>
        public void Login()
        {
            // Taken from the WCF security context of this call, or from the process user when
            // there is none.
            string user = CallingUser;
            // ConnectedUsers lives in ServerConfig, so every read and write of it here takes the
            // same m_CoreConsolesLock.
            lock (ServerConfig.m_CoreConsolesLock)
            {
                // The Contains check keeps repeated logins of one user to a single entry, so one
                // Logout removes what Login added.
                if (!ServerConfig.Instance.ConnectedUsers.Contains(user))
                {
                    ServerConfig.Instance.ConnectedUsers.Add(user);
                }
            }
        }

        public void Logout()
        {
            string user = CallingUser;
            lock (ServerConfig.m_CoreConsolesLock)
            {
                ServerConfig.Instance.ConnectedUsers.Remove(user);
            }
        }

        public List<string> GetLoggedInUsers()
        {
            lock (ServerConfig.m_CoreConsolesLock)
            {
                // Copied inside the lock so callers can enumerate the result while other calls
                // change the shared list.
                return new List<string>(ServerConfig.Instance.ConnectedUsers);
            }
        }

        public bool KeepAlive()
        {
            // A round trip only; it touches no state.
            return true;
        }

        public bool BackupServerConfig()
        {
            try
            {
                // CreateDirectory does nothing when the folder exists, and the true flag lets the
                // copy overwrite an earlier backup. Any failure, such as a missing source file, is
                // traced and returned as false.
                Directory.CreateDirectory(ServerConstants.BackupDataFolder);
                File.Copy(ServerConstants.ServerConfigPath + ServerConstants.ServerConfigFilename,
                    ServerConstants.BackupDataFolder + ServerConstants.BackupServerConfigFilename, true);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error("Error backing up the server configuration", ex);
                return false;
            }
        }

        public List<string> GetIISPackagesRequiredForWebConsole()
        {
            // Windows 8 and Server 2012 report version 6.2, so those and later systems get the
            // other package list.
            return new List<string>(Environment.OSVersion.Version >= new Version(6, 2) ? IISManager.PackagesWindows8Onwards : IISManager.Packages);
        }

        public bool IsIISInstalled()
        {
            try
            {
                // Any exception during the check counts as IIS not installed.
                return WolSiteManager.IISAssemblyIsLoaded();
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsPortAvailable(int portNumber)
        {
            return WolSiteManager.IsPortAvailable(portNumber);
        }

        public void ConfigureIIS()
        {
            // Returns at once; the outcome arrives later as a "CoreConfig/WebConsole" event for
            // module IIS.
            RunWebConsoleJob(EModuleType.IIS, () => new IISManager().ConfigureIIS());
        }

        public void InitializeWolWebConsole(WebConsoleConfiguration configuration)
        {
            RunWebConsoleJob(EModuleType.WebWol, () =>
            {
                // The site is configured first. Created records whether that succeeded, and
                // Enabled can be true only when it did, whatever the caller asked. Example: a
                // failed configure with WebWolEnabled true saves Created false and Enabled false.
                MgrResultCodes result = new WolSiteManager(configuration.PortNumber).ConfigureWebSite();
                WebWolConsoleConfig wolConfig = ServerConfig.Instance.WebConsole.WebWolConsole;
                wolConfig.PortNumber = configuration.PortNumber;
                wolConfig.ShowAllManagedWorkstations = configuration.ShowAllManagedWorkstations;
                wolConfig.Created = result.MgrErrCode == EPackageManagerErrorCodes.Success;
                wolConfig.Enabled = wolConfig.Created && configuration.WebWolEnabled;
                // Saved whether or not the configuration worked, so the port and display choice
                // sent by the console are kept either way.
                ServerConfig.Save();
                return result;
            });
        }

        public void InitializeWakeupService(WebConsoleConfiguration configuration)
        {
            RunWebConsoleJob(EModuleType.WakeupApi, () =>
            {
                MgrResultCodes result = new WakeupApiServiceManager(configuration.PortNumber).ConfigureWebService();
                // The service is enabled only when configuring succeeded and the caller asked for
                // it; the flag is saved in both cases.
                ServerConfig.Instance.WebConsole.WakeupAPI.Enabled = result.MgrErrCode == EPackageManagerErrorCodes.Success && configuration.WakeupApiEnabled;
                ServerConfig.Save();
                return result;
            });
        }

        /// <summary>
        /// The installer a console downloads: the agent configuration the workstation agent reads
        /// at its first start.
        /// </summary>
        public FileId CreateWorkstationInstaller(WindowsInstallerTransformation transformation)
        {
            // The XML is stored as UTF-8 under a fixed name in temporary storage; the stream is
            // disposed right after UploadFile returns.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(transformation.AgentConfigXml)))
            {
                return FileManager.UploadFile("AgentConfig.xml", EFileManagerLocation.Temporary, stream);
            }
        }

        /// <summary>
        /// Exports the server's certificate with its private key, protected by the password.
        /// </summary>
        public FileId CreateServerCertificate(string password)
        {
            CertificateConfig certificate = ServerConfig.Instance.DefaultCertificate;
            // Looks up the default certificate from ServerConfig by its name and thumbprint.
            X509Certificate2 serverCertificate = new CertificateManager(certificate.CertificateName, certificate.CertificateThumbprint).Certificate;
            if (serverCertificate.RawData == null)
            {
                Tracer.Error("CreateServerCertificate: the server certificate '" + certificate.CertificateName + "' was not found");
                return null;
            }

            // The password protects the exported PFX, which is named after the certificate;
            // RemoveServerCertificate takes the returned id to delete the file.
            using (var stream = new MemoryStream(serverCertificate.Export(X509ContentType.Pfx, password)))
            {
                return FileManager.UploadFile(certificate.CertificateName + ".pfx", EFileManagerLocation.Temporary, stream);
            }
        }

        public bool RemoveServerCertificate(FileId exportCertificateFile)
        {
            return FileManager.RemoveFile(exportCertificateFile);
        }

        #endregion

        private static string CallingUser
        {
            get
            {
                ServiceSecurityContext context = ServiceSecurityContext.Current;
                // Without a WCF security context, the name of the user running the process is
                // returned.
                return context != null ? context.PrimaryIdentity.Name : Environment.UserName;
            }
        }

        private void ApplyCoreConfiguration(CoreConfiguration core)
        {
            // Writes into the live ServerConfig.Instance without saving; SetConfiguration calls
            // Save afterwards.
            ServerConfig config = ServerConfig.Instance;

            config.DefaultCertificate.CertificateName = core.Certificate.CertificateName;
            config.DefaultCertificate.CertificateThumbprint = core.Certificate.CertificateThumbprint;

            config.DataStore.HostName = core.DataStore.HostName;
            config.DataStore.InstanceName = core.DataStore.InstanceName;
            config.DataStore.UseSqlAuthentication = core.DataStore.UseSqlAuthentication;
            config.DataStore.UserId = core.DataStore.UserId;
            config.DataStore.Password = core.DataStore.Password;

            config.WebConsole.WebWolConsole.PortNumber = core.WebConsole.PortNumber;
            config.WebConsole.WebWolConsole.Enabled = core.WebConsole.WebWolEnabled;
            config.WebConsole.WakeupAPI.Enabled = core.WebConsole.WakeupApiEnabled;
            config.WebConsole.WebWolConsole.ShowAllManagedWorkstations = core.WebConsole.ShowAllManagedWorkstations;

            config.Alerts.AlertsEnabled = core.Alerts.AlertsEnabled;
            config.Alerts.AlertsRDBExpiryDays = core.Alerts.AlertsRDBExpiryDays;
            config.Alerts.AlertsODBExpiryDays = core.Alerts.AlertsODBExpiryDays;
            config.Alerts.EnableAlertsEmailNotification = core.Alerts.EnableAlertsEmailNotification;

            config.SmtpServer.HostName = core.SmtpServer.HostName;
            config.SmtpServer.PortNumber = core.SmtpServer.PortNumber;
            config.SmtpServer.EnableSsl = core.SmtpServer.EnableSsl;
            config.SmtpServer.UserName = core.SmtpServer.UserName;
            config.SmtpServer.Password = core.SmtpServer.Password;

            config.CoreActions.AllowedServerActions = core.AllowedServerActions;
            config.CoreActions.MaxWaitTimeForWorkstationWakeup = core.MaxWaitTimeForWorkstationWakeup;
            config.CoreActions.WakeupActionWaitsForPing = core.WakeupActionWaitsForPing;
        }

        /// <summary>
        /// Web console jobs run on a pool thread; their result is published when they end.
        /// </summary>
        private void RunWebConsoleJob(EModuleType module, Func<MgrResultCodes> job)
        {
            // The caller returns at once. Exceptions are caught inside the work item, so none
            // escape on the pool thread and a failed job still publishes a result.
            ThreadPool.QueueUserWorkItem(state =>
            {
                MgrResultCodes result;
                try
                {
                    result = job();
                }
                catch (Exception ex)
                {
                    Tracer.Error("Web console job " + module + " failed", ex);
                    // A job that throws is reported as ExeErrCode -1 with GenericError, so
                    // listeners get exactly one event per job.
                    result = new MgrResultCodes { ExeErrCode = -1, MgrErrCode = EPackageManagerErrorCodes.GenericError };
                }

                // The event carries the module and both error codes as ints; listeners tell the
                // jobs apart by Module.
                var info = new ServerEventInfo();
                info["Module"] = (int)module;
                info["ExeProcessError"] = result.ExeErrCode;
                info["ManagerError"] = (int)result.MgrErrCode;
                Publish("CoreConfig/WebConsole", info);
            });
        }

        private void OnCoreConfigurationChanged(object sender, PropertyChangedEventArgs args)
        {
            // Runs on the thread that ServerConfig uses to report the change. The core loadin gets
            // a newly built configuration, and the event is published even when no core loadin is
            // loaded.
            Loadin coreLoadin = LoadinManager.FindLoadin(ObvilixCoreConstants.CoreLoadinProductId);
            if (coreLoadin != null)
            {
                coreLoadin.ServerConfiguration = RetrieveCoreLoadinConfiguration();
            }
            PublishConfigurationChanged(ObvilixCoreConstants.CoreLoadinProductId);
        }

        private void OnLoadinConfigurationChanged(ProductId product, ServerLoadinConfiguration configuration)
        {
            Loadin loadin = LoadinManager.FindLoadin(product);
            // The reference comparison skips reassigning an object the loadin already holds; the
            // change is published even for an unknown product.
            if (loadin != null && loadin.ServerConfiguration != configuration)
            {
                loadin.ServerConfiguration = configuration;
            }
            PublishConfigurationChanged(product);
        }

        private void PublishConfigurationChanged(ProductId product)
        {
            var info = new ServerEventInfo();
            // Only the product's guid travels in the event, not the configuration itself.
            info["product"] = product.Guid;
            Publish("CoreConfig/Config", info);
        }

        private void Publish(string name, ServerEventInfo info)
        {
            // Copied to a local, so a handler removed on another thread between the null check and
            // the call cannot cause a NullReferenceException.
            Action<object, PublishedEventArgs> handler = OnEvent;
            if (handler != null)
            {
                handler(this, new PublishedEventArgs(name, info));
            }
        }

        private void CloseRepository()
        {
            if (Repository != null)
            {
                // Unhooked before disposing, so a late change event from the old repository cannot
                // reach this instance; setting null makes a second call do nothing.
                Repository.OnConfigurationChanged -= OnLoadinConfigurationChanged;
                Repository.Dispose();
                Repository = null;
            }
        }
    }
}
