/*
 * Connects the console to a core server through a WCF factory, either over named pipes to the
 * local machine or to a remote host. Connect validates the server through the status proxy and
 * applies the server's WCF limits. It then builds the request-reply clients, the duplex proxies
 * and the loadins in a fixed order, reporting progress through a CoreServiceConnectStatus. The
 * guarded proxy properties, privilege checks and configuration lock and save routing all use those
 * objects, while dialogs, reports, scope nodes and invoke calls are forwarded to the parent
 * console. Disconnect and Dispose release the objects again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Obvilix.Common.Groups;
using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using LoadinConfiguration = Obvilix.Console.SDK.LoadinConfiguration;
using Privilege = Obvilix.Console.SDK.Privilege;
using System.Diagnostics;
using Obvilix.Console.Utilities;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Acts both as the factory passed as "this" to every proxy it creates and as the ICoreConsole
    /// the loadins see; the proxies it creates are disposed in Disconnect.
    /// </summary>
    public class CoreServiceClient : WcfNamedPipeObjectFactory, ICoreConsole, IDisposable
    {
        #region Private variables...

        /// <summary>
        /// Every UI, report, scope-node, console-configuration and invoke call is forwarded to this
        /// parent, and FinishInitialization subscribes to its OnConfigurationChanged event.
        /// </summary>
        private IMultiClientHost m_Console;                                // our parent console
        private WorkstationManager m_WorkstationManager;             // our workstation manager
        /// <summary>
        /// Built in CreateDuplexClients from two accessors over m_DataStoreClient, one without and
        /// one with change notification.
        /// </summary>
        private PersistedStatusProvider m_StatusProvider;                    // Expensive instance, holds two data store accessors and several types of caches
        private TaskProcessor m_TaskProcessorClient;                         // our task processor client object (also implements ITaskProcessor)
        private DataStoreAccessClient m_DataStoreClient;                     // our data store object (also implements IDataStoreAccessor)
        private DatabaseManager m_DatabaseManager;                           // our database manager
        private MembershipManagerProxy m_MembershipManagerProxy;             // membership manager proxy
        private RoleManagerProxy m_RoleManagerProxy;                         // role manager proxy
        private LdapGroupsProxy m_LdapGroupsProxy;                           // LDAP groups proxy
        private UpdateManagerProxyClient m_UpdateManagerProxyClient;         // the update manager proxy
        private NetNeighbourhoodProxy m_NetNeighbourhoodProxy;               // the network neighbourhood proxy
        private AlertsManagerProxy m_AlertsManagerProxy;                     // the alerts manager proxy

        #endregion Private variables
        #region Properties...

        /// <summary>
        /// Exposes the receive timeout, which ConfigureWcfServices copies from the server status
        /// during the connection test.
        /// </summary>
        internal TimeSpan ServerReceiveTimeout => base.ReceiveTimeout;

        /// <summary>
        /// Service-side name of the logged-in user, assigned only for non-named-pipe connections;
        /// the membership handler compares it with each event's user.
        /// </summary>
        private string CurrentUser { get; set; }

        /// <summary>
        /// One-shot switch: when true, the next GenerateFaultedEvent call is swallowed, and that
        /// call resets it to false.
        /// </summary>
        private bool DisableFaults { get; set; }

        private EventServiceClient EventService { get; set; }
        public override IEventClient ServiceEvents => EventService;

        /// <summary>
        /// Created in the constructors and replaced by SetAddress, not by Connect, so the server
        /// status can be read outside a connection.
        /// </summary>
        private CoreStatusProxyClient StatusProxy { get; set; }

        private WcfClient<IFileManagerContract> FileManagerClient { get; set; }

        /// <summary>
        /// Like the other guarded accessors here, access while disconnected only writes a trace;
        /// the field is returned anyway and is null before the first full Connect.
        /// </summary>
        private IWorkstationStatusProvider StatusProvider
        {
            get
            {
                if (!Connected)
                {
                    Tracer.Trace(@"Should not access StatusProvider, not connected.");
                }
                return m_StatusProvider;
            }
        }

        private TaskProcessor TaskProcessorClient
        {
            get
            {
                if (!Connected)
                {
                    Tracer.Trace(@"Should not access task processor, not connected.");
                }
                return m_TaskProcessorClient;
            }
        }

        private AlertsManagerProxy AlertsManagerProxy
        {
            get
            {
                if (!Connected)
                {
                    Tracer.Trace(@"Should not access alerts manager, not connected.");
                }
                return m_AlertsManagerProxy;
            }
        }
        #region ICoreConsoleCallback Members...

        protected Tracing Tracer { get; set; }
        /// <summary>
        /// The tracker passed to the most recent Connect call.
        /// </summary>
        internal CoreServiceConnectStatus ConnectStatus { get; private set; }

        internal DataStoreAccessClient DataStoreClient
        {
            get
            {
                if (!Connected)
                {
                    Tracer.Trace(@"Should not access data store client, not connected.");
                }
                return m_DataStoreClient;
            }
        }

        /// <summary>
        /// Built near the end of FinishInitialization, after the workstation cache has been
        /// validated.
        /// </summary>
        public WorkstationManager WorkstationManager
        {
            get
            {
                if (!Connected)
                {
                    Tracer.Trace(@"Shouldn't create wks management when not connected");
                }
                return m_WorkstationManager;
            }
        }

        /// <summary>
        /// Set in CreateRequestReplyClients; null until then.
        /// </summary>
        public LoadinManager LoadinManager { get; private set; }

        /// <summary>
        /// Throws NullReferenceException while LoadinManager is still null.
        /// </summary>
        public List<Loadin> Loadins => LoadinManager.Loadins;

        /// <summary>
        /// Status as held by StatusProxy; TestServerConnection and TestConnection query the server
        /// through its Retrieve call.
        /// </summary>
        public CoreStatus ServerStatus => StatusProxy.Status;

        public GroupsManager GroupsManagerReal { get; set; }

        public DatabaseManager DatabaseManager
        {
            get
            {
                if (!Connected)
                {
                    Tracer.Trace(@"Should not access database manager, not connected.");
                }
                return m_DatabaseManager;
            }
        }

        /// <summary>
        /// Set in CreateDuplexClients, so it stays null before a full Connect and in named-pipe
        /// mode when the server already reports itself configured.
        /// </summary>
        public CoreConfigProxyClient Configuration { get; private set; }

        public MembershipManagerProxy MembershipManagerProxy
        {
            get
            {
                if (!Connected)
                {
                    Tracer.Trace(@"Should not access membership manager proxy, not connected.");
                }
                return m_MembershipManagerProxy;
            }
        }

        public RoleManagerProxy RoleManagerProxy
        {
            get
            {
                if (!Connected)
                {
                    Tracer.Trace(@"Should not access role manager proxy, not connected.");
                }
                return m_RoleManagerProxy;
            }
        }

        public LdapGroupsProxy LdapGroupsProxy
        {
            get
            {
                if (!Connected)
                {
                    Tracer.Trace(@"Should not access ldap groups proxy, not connected.");
                }
                return m_LdapGroupsProxy;
            }
        }

        public UpdateManagerProxyClient UpdateManager => m_UpdateManagerProxyClient;

        public NetNeighbourhoodProxy NetNeighbourhoodProxy
        {
            get
            {
                if (!Connected)
                {
                    Tracer.Trace(@"Should not access net neighbourhood proxy, not connected.");
                }
                return m_NetNeighbourhoodProxy;
            }
        }

        /// <summary>
        /// Builds a new map on every read, keyed by privilege-group identifier, from the default
        /// groups of all loadins. Dictionary.Add throws ArgumentException if two loadins declare
        /// the same identifier. DoesUserHavePrivilege matches role names against these keys.
        /// </summary>
        public Dictionary<string, PrivilegeGroup> AllDefaultPrivilegeGroups
        {
            get
            {
                var privilegeGroups = new Dictionary<string, PrivilegeGroup>();
                foreach (var l in Loadins)
                {
                    foreach (var pg in l.DefaultPrivilegeGroups)
                    {
                        privilegeGroups.Add(pg.Identifier, pg);
                    }
                }
                return privilegeGroups;
            }
        }

        #endregion ICoreConsoleCallback Members
        #endregion Properties

        #region Constructors...

        /// <summary>
        ///     Default constructor: should create an instance through the Activator class.
        ///     It will use Named Pipes for communication
        /// </summary>
        /// <param name="console">the object instance that is the client (the &lt;console)</param>
        protected CoreServiceClient(IMultiClientHost console)
            : base("localhost")
        {
            // Named-pipe mode: TestServerConnection skips the version checks, and Connect skips
            // creating the proxies when the server is already configured.
            EnableNamedPipeBinding = true;
            Tracer = new Tracing("CoreConsole", "ServiceClient");
            m_Console = console;
            Connected = false;
            DisableFaults = false;
            StatusProxy = new CoreStatusProxyClient(this);
        }

        /// <summary>
        ///     For use with the Activator class to instantiate one of these over the network.
        /// </summary>
        /// <param name="console">parent console</param>
        /// <param name="remoteHost">name of machine we're connecting to</param>
        protected CoreServiceClient(IMultiClientHost console, string remoteHost)
            : base(remoteHost)
        {
            // Remote mode: TestServerConnection runs the full version and state checks, and
            // Connect reads the service user name into CurrentUser.
            EnableNamedPipeBinding = false;
            Tracer = new Tracing("CoreConsole", "ServiceClient");
            m_Console = console;
            Connected = false;
            DisableFaults = false;
            StatusProxy = new CoreStatusProxyClient(this);
        }

        /// <summary>
        /// </summary>
        /// <param name="console"></param>
        /// <param name="address"> host name of the server</param>
        /// <param name="port"> e.g. 8080 </param>
        protected CoreServiceClient(IMultiClientHost console, string address, int port)
            : this(console, address + ":" + port)
        {
        }

        /// <summary>
        /// Dispose(false) releases nothing, because all cleanup sits in the disposing branch.
        /// </summary>
        ~CoreServiceClient()
        {
            Dispose(false);
        }

        #endregion Constructors

        #region IDisposable Members...

        /// <summary>
        /// Suppressing finalization is possible because the finalizer would only call
        /// Dispose(false), which does nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // nulling out variables is also a way to reduce coupling (nulling any other out-of-scope)
        private void Dispose(bool isDispose)
        {
            // Managed objects are touched only on the explicit Dispose path, never from the
            // finalizer.
            if (isDispose)
            {
                // The subclass hook runs first, while any connection is still open.
                OnDispose();

                // Skipped when not connected, because Disconnect asserts that a connection is
                // live.
                if (Connected)
                {
                    Disconnect(); // disconnect the network objects
                }

                // The status proxy and the update manager outlive a single connection, because
                // they are created outside Connect and Disconnect. They are released here rather
                // than in Disconnect, after it, as a named-pipe Disconnect reads the server status.
                SafeDispose(StatusProxy);
                StatusProxy = null;
                SafeDispose(m_UpdateManagerProxyClient);
                m_UpdateManagerProxyClient = null;
            }
        }

        protected virtual void OnDispose()
        {
        }

        #endregion IDisposable Members

        #region Public methods...

        /// <summary>
        ///     Opens a connection to server
        /// </summary>
        /// <param name="status">our status tracker</param>
        public virtual void Connect(CoreServiceConnectStatus status)
        {
            try
            {
                // Connected is set before the server test, and the catch below clears it again if
                // any step throws, so a failed Connect leaves the client disconnected and
                // rethrows.
                Tracer.Assert(Connected == false, @"Can't connect twice");
                Connected = true;
                ConnectStatus = status;
                // Progress units are 1 here, then 3, 10 and 2 from the three creation steps, so 16
                // in all when every client is built.
                status.AddWork(1);
                status.Message = ConsoleResourceMgr.GetString(@"tag_coreServiceClient_statusTestingConnection");
                // Throws on an unreachable server, a failed version or state check, or a failed
                // test call, and that ends Connect through the catch.
                TestServerConnection();
                status.CompleteWork(1);

                // Created only after the connection test has passed.
                m_UpdateManagerProxyClient = new UpdateManagerProxyClient(this);

                status.Message = ConsoleResourceMgr.GetString(@"tag_coreServiceClient_statusCreatingObjects");
                // do this after we've passed the initial connection test.  If the server's not up, or of the wrong
                // version, we'll be kicked out already
                var isCoreConfigured = false;

                // In named-pipe mode, a server that already reports itself configured gets none of
                // the proxies, loadins or event subscriptions below. Disconnect repeats this test
                // to decide whether to unsubscribe.
                if (EnableNamedPipeBinding)
                {
                    //avoid creating the worstationmanager until then
                    isCoreConfigured = IsCoreServerConfigured();
                }

                if (!EnableNamedPipeBinding || !isCoreConfigured)
                {
                    CreateRequestReplyClients(status);
                    CreateDuplexClients(status);
                    FinishInitialization(status);
                }

                if(!EnableNamedPipeBinding)
                {
                    // Only the remote path records CurrentUser, which
                    // MembershipManagerProxy_OnMembershipManagerUpdated compares with each event's
                    // user.
                    CurrentUser = m_MembershipManagerProxy.GetLoggedInServiceUserName(); //Workaround for Core 4.09
                }
                
                // A cancelled connect is undone only after every creation step has finished, and
                // CurrentUser is then cleared too.
                if (status.Cancelled)
                {
                    Disconnect();
                    CurrentUser = null;
                }
            }
            catch (Exception)
            {
                Connected = false;
                throw;
            }
        }

        public bool IsCoreServerConfigured()
        {
            // Reads the status the proxy already holds; no Retrieve call is made here.
            var status = ServerStatus;
            Tracer.Trace(@"In CoreServiceClient::IsCoreServerConfigured(), coreStatus.IsServerConfigured = " + status.IsServerConfigured);
            return status.IsServerConfigured;
        }

        /// <summary>
        ///     close down the connection with Core using the Console api.
        /// </summary>
        public virtual void Disconnect()
        {
            // The assert only traces. Connected is cleared first, so the guarded accessors trace
            // while the objects below are being disposed.
            Tracer.Assert(Connected, @"Can't disconnect, not connected");
            if (Connected)
            {
                Connected = false;

                // Loadins are shut down, waiting at most ConsoleConstants.MaxLoadinShutdownDelay,
                // before any proxy is disposed.
                LoadinManager?.Shutdown(ConsoleConstants.MaxLoadinShutdownDelay);

                var isCoreConfigured = false;

                if (EnableNamedPipeBinding)
                {
                    isCoreConfigured = IsCoreServerConfigured();
                }

                // Unsubscribes under the same condition under which FinishInitialization
                // subscribed.
                if (!EnableNamedPipeBinding || !isCoreConfigured)
                {
                    Configuration.OnLoadinConfigurationChanged -= OnConfigurationChanged;
                    m_Console.OnConfigurationChanged -= HandleLoadinConfigurationChanges;
                }
                // SafeDispose skips fields that were never created, as in the configured
                // named-pipe case; the fields keep their references after disposal.
                SafeDispose(m_TaskProcessorClient);
                SafeDispose(m_DataStoreClient);
                SafeDispose(m_DatabaseManager);
                SafeDispose(m_MembershipManagerProxy);
                SafeDispose(m_RoleManagerProxy);
                SafeDispose(m_LdapGroupsProxy);
                SafeDispose(m_NetNeighbourhoodProxy);
                SafeDispose(Configuration);
                SafeDispose(GroupsManagerReal);
                SafeDispose(m_AlertsManagerProxy);
                SafeDispose(FileManagerClient);
                SafeDispose(EventService);

                // Raised only after every proxy has been released.
                GenerateClosedEvent();
            }
        }


        /// <summary>
        ///     Set credentials to use for logging in
        /// </summary>
        /// <param name="userName">user name</param>
        /// <param name="password">password</param>
        /// <param name="certificateName"></param>
        public void SetCredentials(string userName, string password, string certificateName)
        {
            // Only stores the values on the factory's Credentials; nothing is re-created here.
            Credentials.SetCredentials(userName, password, certificateName);
        }

        /// <summary>
        ///     Set host to use for logging in
        /// </summary>
        public void SetAddress(string host, int port)
        {
            // Both asserts only trace, and the guard below turns the call into a no-op when
            // connected or in named-pipe mode.
            Tracer.Assert(!Connected, @"Can't set address when already connected");
            Tracer.Assert(!EnableNamedPipeBinding, @"Can't set address for named pipe connection");

            if (!Connected && !EnableNamedPipeBinding)
            {
                // For example, host "srv" and port 8080 give RemoteHost "srv:8080", the same form
                // the three-argument constructor builds.
                RemoteHost = host + @":" + port;

                // The connection-independent objects are replaced so that the new instances are
                // made once RemoteHost holds the new address.
                SafeDispose(StatusProxy);
                StatusProxy = new CoreStatusProxyClient(this);

                SafeDispose(m_UpdateManagerProxyClient);
                m_UpdateManagerProxyClient = new UpdateManagerProxyClient(this);
            }
        }

        /// <summary>
        ///     Determine if we're connected to the server
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns>return true if connected, false otherwise</returns>
        public bool TestConnection(out string errorMessage, bool bForceValidation = false)
        {
            // errorMessage starts empty, and any exception in the block below is swallowed and
            // returns false.
            errorMessage = string.Empty;
            bool ret;
            try
            {
                var coreStatus = StatusProxy.Retrieve();

                // In named-pipe mode, a successful Retrieve alone counts as connected unless
                // bForceValidation is set.
                if (EnableNamedPipeBinding && !bForceValidation)
                {
                    ret = true;
                }
                else
                {

                    // Folds minor and hotfix into one number. Minor 3 and hotfix 1 give 31, which
                    // passes the threshold below; minor 2 and hotfix 9 give 29, which skips the
                    // configured and SQL checks.
                    var coreConfigureVersion = 10 * coreStatus.Version.Minor + coreStatus.Version.Hotfix;

                    // licenced core 3.12 or greater (SP1 and SP2)
                    if (coreStatus.Version.Major >= 3 && coreConfigureVersion >= 31)
                    {
                        // Wait for the first Core less than or equal to 3.3 has a server only installation.
                        // The console may not work properly with Core.
                        // To be more defensive, check these situations:
                        // - Core service is running but it's not configured for the first time
                        // - Core service is running but the database service is not running
                        if (!coreStatus.IsServerConfigured || !coreStatus.IsSqlServerRunning)
                        {
                            // Unlike TestServerConnection, nothing is thrown here: the exception
                            // is built only for its message. The result depends on IsOnline alone,
                            // so true can come back with a message set.
                            var serverNotAccessible = new ServerNotConfiguredException(RemoteHost, coreStatus, @"tag_cs_ServerNotAccessible");
                            errorMessage = serverNotAccessible.Message;
                        }
                    }

                    if (!coreStatus.IsOnline)
                    {
                        var serverNotInitialized = new ServerNotInitializedException(RemoteHost, coreStatus);
                        errorMessage = serverNotInitialized.Message;
                    }
                    ret = coreStatus.IsOnline;
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        ///     Determine if we're connected to the server
        /// </summary>
        /// <returns>return true if connected, false otherwise</returns>
        public bool TestConnectionCredentials()
        {
            try
            {
                // Runs the full TestServerConnection, which also reapplies the server's WCF
                // limits, and turns any exception into false.
                TestServerConnection();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //will check the current corePrivilege
        public bool DoesCurrentUserHaveCorePrivilege(string corePrivilegeName)
        {
            var hasPrivilege = false;
            // when using NamedPipeBinding Authentication, can't depend on local windows when being used
            // through TS.  Get the user name from the service instead.
            var username = MembershipManagerProxy.GetLoggedInServiceUserName();

            // LoadinManager and its CoreLoadin are dereferenced directly, so the loadins must
            // already exist.
            var coreProductPrivileges = LoadinManager.CoreLoadin.ProductPrivileges;
            // SingleOrDefault throws if more than one core privilege has this name. A name with no
            // match returns false without any role query.
            var editPushConfigurationPrivilege = coreProductPrivileges.SingleOrDefault(i => i.Name == corePrivilegeName);
            if (editPushConfigurationPrivilege != null)
            {
                hasPrivilege = DoesUserHavePrivilege(username, editPushConfigurationPrivilege);
            }
            return hasPrivilege;
        }

        public bool DoesUserHavePrivilege(string userName, IEnumerable<Privilege> privilegesToCheck)
        {
            var ret = false;
            // A null userName falls back to the name of the current thread's principal.
            userName = userName ?? Thread.CurrentPrincipal.Identity.Name;

            Tracer.Assert(RoleManagerProxy != null, @"DoesUserHavePrivilege 1");
            if (RoleManagerProxy == null)
            {
                throw new ConsoleException(@"RoleManagerProxy is null");
            }

            // Rebuilt from all loadins on every call.
            var privGroups = AllDefaultPrivilegeGroups;
            Tracer.Assert(privGroups != null && privGroups.Count > 0, @"DoesUserHavePrivilege 2");

            var roles = RoleManagerProxy.GetRolesForUser(userName);
            Tracer.Assert(roles != null, @"DoesUserHavePrivilege 3");
            if (roles != null)
            {
                // Each role name is looked up as a privilege-group identifier. The first role
                // whose group contains any requested privilege ends both loops with true. A null
                // role list, roles without a matching group, or an empty privilege list give
                // false.
                foreach (var roleName in roles)
                {
                    if (privGroups.ContainsKey(roleName))
                    {
                        foreach (var privilege in privilegesToCheck)
                        {
                            if (privGroups[roleName].Privileges.Contains(privilege))
                            {
                                ret = true;
                                break;
                            }
                        }
                    }
                    if (ret)
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        public bool DoesUserHavePrivilege(string userName, params Privilege[] privilegesToCheck)
        {
            // The cast selects the IEnumerable overload rather than recursing into this one.
            return DoesUserHavePrivilege(userName, (IEnumerable<Privilege>)privilegesToCheck);
        }

        /// <summary>
        ///     Refresh our workstation data
        /// </summary>
        public void RefreshWorkstationData(CoreServiceConnectStatus status)
        {
            // Goes through the guarded accessor, so a call while disconnected only traces before
            // it is made.
            DataStoreClient.ValidateWorkstationCache(status);
        }

        /// <summary>
        ///     Create a data store accessor.  May throw if we're in the process of shutting down (i.e., Core console service exists)
        /// </summary>
        public virtual DataStoreAccess CreateDataStore()
        {
            if (!Connected)
            {
                Tracer.Trace(@"Shouldn't create a DataStoreAccessor when not connected");
            }

            return CreateDataStore(false);
        }

        /// <summary>
        ///     Create a data store accessor, optionally with data store change notifications enabled
        ///     (for dynamic updating of data stores)
        /// </summary>
        public virtual DataStoreAccess CreateDataStore(bool enableNotification)
        {
            if (!Connected)
            {
                Tracer.Trace(@"Shouldn't create a DataStoreAccessor when not connected");
            }

            // Each call creates a new accessor over the shared m_DataStoreClient; the flag turns
            // on change notifications.
            return new DataStoreAccess(enableNotification, m_DataStoreClient);
        }

        /// <summary>
        ///     Create a filtered data store accesser.  This data store is not
        ///     used at this time.  Needs service filtering added to it
        ///     before it can be used.  Would be used by all consoles to store
        ///     lookup-specific information, such as "highest loaded CPU" etc.
        ///     or other SELECT * FROM ... WHERE cpuuse in highest type queries.
        /// </summary>
        public virtual FilteredDataStoreAccess CreateFilteredDataStore()
        {
            if (!Connected)
            {
                Tracer.Trace(@"Shouldn't create a filtered DataStoreAccessor when not connected");
            }
            // Wraps an accessor that has notifications enabled.
            return new FilteredDataStoreAccess(this, true, CreateDataStore(true));
        }

        #endregion Public methods
        #region Private methods...

        protected virtual void CreateRequestReplyClients(CoreServiceConnectStatus status)
        {
            // Three progress units, one each for the event service, the file manager and loadin
            // preparation.
            status.AddWork(3);

            Tracer.Trace(@"Initializing event service");
            EventService = new EventServiceClient(this);
            EventService.Initialize();
            status.CompleteWork(1);

            Tracer.Trace(@"Iniailizing file manager");
            FileManagerClient = new WcfClient<IFileManagerContract>(this, @"FileManager.svc");
            status.CompleteWork(1);

            Tracer.Trace("About to Prepare Loadin Xml Files");
            LoadinManager = new LoadinManager(this);
            // LoadinManager is created only here, and CreateLoadins, FinishInitialization and the
            // privilege checks all dereference it.
            LoadinManager.PrepareLoadins(EnableNamedPipeBinding);

            status.CompleteWork(1);
        }

        /// <summary>
        /// Runs Disconnect on a new thread, so the membership event handler returns without waiting
        /// for the teardown, which also disposes the proxy that raised the event.
        /// </summary>
        private void DisconnectInSeperateThread()
        {
            var disconnectThread = new Thread(DisconnectThreadProc);
            disconnectThread.Start();
        }

        private void DisconnectThreadProc()
        {
            Disconnect();
        }

        private void ReconnectThreadProc()
        {
            Disconnect();
        }

        /// <summary>
        /// Virtual creation hooks let a subclass substitute any proxy while CreateDuplexClients
        /// keeps the construction order.
        /// </summary>
        protected virtual CoreConfigProxyClient CreateConfigurationProxy()
        {
            return new CoreConfigProxyClient(this);
        }

        protected virtual TaskProcessor CreateTaskProcessorProxy()
        {
            return new TaskProcessor(this, this);
        }

        protected virtual DatabaseManager CreateDatabaseManagerProxy()
        {
            return new DatabaseManager(this);
        }

        protected virtual GroupsManager CreateGroupsManagerProxy()
        {
            return new GroupsManager(this, GetColumnDisplayString);
        }

        protected virtual AlertsManagerProxy CreateAlertsManagerProxy()
        {
            return new AlertsManagerProxy(this);
        }

        protected virtual DataStoreAccessClient CreateDataStoreClient()
        {
            return new DataStoreAccessClient(this);
        }

        protected virtual LdapGroupsProxy CreateLdapGroupsProxy()
        {
            return new LdapGroupsProxy(this);
        }

        protected virtual NetNeighbourhoodProxy CreateNetNeighbourhoodProxy()
        {
            return new NetNeighbourhoodProxy(this);
        }

        protected virtual MembershipManagerProxy CreateMembershipManagerProxy()
        {
            // Attaches the handler that disconnects when the current user is deleted or has their
            // roles changed.
            var membershipManager = new MembershipManagerProxy(this);
            membershipManager.OnMembershipManagerUpdated += MembershipManagerProxy_OnMembershipManagerUpdated;
            return membershipManager;
        }

        protected virtual RoleManagerProxy CreateRoleManagerProxy()
        {
            return new RoleManagerProxy(this);
        }

        protected virtual void CreateDuplexClients(CoreServiceConnectStatus status)
        {
            // Ten progress units, one per step below.
            status.AddWork(10);

            // Membership comes first; in remote mode Connect later reads CurrentUser through it.
            m_MembershipManagerProxy = CreateMembershipManagerProxy();
            status.CompleteWork(1);

            m_RoleManagerProxy = CreateRoleManagerProxy();
            status.CompleteWork(1);

            Configuration = CreateConfigurationProxy();
            status.CompleteWork(1);

            Tracer.Trace(@"Creating task processor");
            m_TaskProcessorClient = CreateTaskProcessorProxy();
            status.CompleteWork(1);

            m_DatabaseManager = CreateDatabaseManagerProxy();
            status.CompleteWork(1);

            Tracer.Trace(@"Creating data store access");
            // The data store client must exist before the status provider, because
            // CreateDataStoreAccessHelper wraps m_DataStoreClient; the provider gets one accessor
            // without notification and one with it.
            m_DataStoreClient = CreateDataStoreClient();
            m_StatusProvider = new PersistedStatusProvider(CreateDataStoreAccessHelper(), CreateDataStoreAccessHelper(true));
            status.CompleteWork(1);

            // The groups manager receives GetColumnDisplayString as its formatting callback.
            GroupsManagerReal = CreateGroupsManagerProxy();
            status.CompleteWork(1);

            Tracer.Trace(@"Creating alerts manager proxy");
            m_AlertsManagerProxy = CreateAlertsManagerProxy();
            status.CompleteWork(1);

            m_NetNeighbourhoodProxy = CreateNetNeighbourhoodProxy();
            status.CompleteWork(1);

            m_LdapGroupsProxy = CreateLdapGroupsProxy();
            status.CompleteWork(1);
        }

        protected virtual void FinishInitialization(CoreServiceConnectStatus status)
        {
            // Two progress units; the order of the steps below matters.
            status.AddWork(2);

            Tracer.Trace("About to Initialize Loadins");
            // Loadins are created before the server configuration initializes them, and before
            // CoreLoadin's help contexts are handed to the task processor.
            CreateLoadins();

            Configuration.InitializeLoadins();

            m_TaskProcessorClient.SetHelpContexts(LoadinManager.CoreLoadin.HelpContexts);
            status.CompleteWork(1);

            // The workstation cache is validated before the WorkstationManager is built.
            m_DataStoreClient.ValidateWorkstationCache(status);

            m_WorkstationManager = new WorkstationManager(this);

            InitializeLoadins();
            // Subscriptions come last, and Disconnect removes them under the same named-pipe
            // condition.
            Configuration.OnLoadinConfigurationChanged += OnConfigurationChanged;
            m_Console.OnConfigurationChanged += HandleLoadinConfigurationChanges;
            status.CompleteWork(1);
        }

       protected virtual void CreateLoadins()
        {
            // Passes the current console culture and the console assembly version; the two true
            // flags are forwarded unchanged.
            LoadinManager.CreateLoadins(ConsoleResourceMgr.CurrCulture, new VersionNumber(ConsoleConstants.AssemblyVersion), true, true);
        }

       protected virtual void InitializeLoadins()
       {
           // Passes this client as the ICoreConsole the loadins work against.
           LoadinManager.InitializeLoadins(this);
       } 
        
        #endregion Private methods
        #region ISynchronizeInvoke interface...

        /// <summary>
        /// ISynchronizeInvoke calls are forwarded to the parent console, so marshalling follows
        /// whatever thread that console uses.
        /// </summary>
        public bool InvokeRequired => m_Console.InvokeRequired;

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return m_Console.BeginInvoke(method, args);
        }

        public Object EndInvoke(IAsyncResult result)
        {
            return m_Console.EndInvoke(result);
        }

        public Object Invoke(Delegate method, object[] args)
        {
            return m_Console.Invoke(method, args);
        }
        #endregion ISynchronizeInvoke interface
        #region ICoreBase interface...

        public VersionNumber ObvilixCoreVersion => m_Console.ObvilixCoreVersion;

        public Capability[] ObvilixCoreCapabilities => m_Console.ObvilixCoreCapabilities;

        /// <summary>
        /// The explicit cast throws InvalidCastException if the parent console does not implement
        /// ICoreConsole.
        /// </summary>
        public IReportManager ReportManager => ((ICoreConsole)m_Console).ReportManager;

        /// <summary>
        /// Each read returns a new FileManager wrapper over the shared file manager client.
        /// </summary>
        public IFileManager FileManager => new FileManager(FileManagerClient);

        /// <summary>
        /// Both task processor views go through the guarded accessor, so access while disconnected
        /// is traced.
        /// </summary>
        public ITaskProcessor TaskProcessor => TaskProcessorClient;

        public TaskProcessor TaskProcessorHelper => TaskProcessorClient;

        public IEmailManager EmailManager => throw new NotImplementedException("You cannot (currently) access the server's email manager from the console");
        #endregion ICoreBase interface
        #region ICoreConsole interface...

        /// <summary>
        /// Always true, independent of Connected.
        /// </summary>
        public bool ConnectedToServer => true;

        /// <summary>
        /// This is "localhost" in named-pipe mode; in remote mode it is the string given, which
        /// after SetAddress has the "host:port" form.
        /// </summary>
        public virtual string CoreServerNodeName => RemoteHost;

        public ServerId ServerId
        {
            get
            {
                // Returns null when the status proxy or its status is missing; the asserts only
                // trace.
                ServerId ret = null;
                Tracer.Assert(StatusProxy != null, @"");
                Tracer.Assert(StatusProxy.Status != null, @"");
                if (StatusProxy != null && StatusProxy.Status != null)
                {
                    ret = StatusProxy.Status.ServerId;
                }
                return ret;
            }
        }

        /// <summary>
        /// The explicit interface member returns the same ServerId object as the public property.
        /// </summary>
        UniqueId ICoreConsole.ServerId => ServerId;

        /// <summary>
        ///     Get a loadin's configuration
        /// </summary>
        /// <param name="product">product id of loadin to query</param>
        /// <returns>console loadin configuration</returns>
        public ConsoleLoadinConfiguration GetConsoleLoadinConfiguration(ProductId product)
        {
            // Console-side configuration comes from the parent console, while
            // GetServerLoadinConfiguration asks the server.
            return m_Console.GetConsoleLoadinConfiguration(product);
        }

        /// <summary>
        ///     Get a loadin's server based configuration
        /// </summary>
        /// <param name="product">product id of loadin to query</param>
        /// <returns>server loadin configuration</returns>
        public ServerLoadinConfiguration GetServerLoadinConfiguration(ProductId product)
        {
            Tracer.Assert(Configuration != null, @"GetServerLoadinConfiguration: null != Configuration");
            // The assert only traces, so a null Configuration, as before Connect, throws
            // NullReferenceException here.
            return Configuration.LoadServerConfiguration(product);
        }

        /// <summary>
        /// The certificate and console-count calls go straight to the configuration proxy, which
        /// exists only after CreateDuplexClients.
        /// </summary>
        public FileId CreateServerCertificate(string password)
        {
            return Configuration.CreateServerCertificate(password);
        }

        public Stream DownloadServerCertificate(FileId exportCertificateFile)
        {
            return Configuration.DownloadServerCertificate(exportCertificateFile);
        }

        public bool RemoveServerCertificate(FileId exportCertificateFile)
        {
            return Configuration.RemoveServerCertificate(exportCertificateFile);
        }

        public int GetNumberOfConnectedConsoles()
        {
            return Configuration.GetNumberOfConnectedConsoles();
        }

        public IWorkstationGroupsManager GroupsManager => GroupsManagerReal;

        /// <summary>
        ///     Alerts manager. Manages the alert queue, persistence of alert settings for the UI, and sending of alerts.
        /// </summary>
        public IAlertsManager AlertsManager => AlertsManagerProxy;

        /// <summary>
        ///     Generic workstation status provider
        /// </summary>
        public IWorkstationStatusProvider WorkstationStatus => StatusProvider;

        public IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus => throw new NotImplementedException(@"Not here yet...");

        /// <summary>
        ///     Create a data store accessor.  May throw if we're in the process of shutting down (i.e., Core console service exists)
        /// </summary>
        public DataStoreAccessHelper CreateDataStoreAccessHelper()
        {
            // Returns the DataStoreAccess from the virtual CreateDataStore as its helper type, so
            // overrides of CreateDataStore apply here too.
            return CreateDataStore();
        }

        /// <summary>
        ///     Create a data store accessor.  May throw if we're in the process of shutting down (i.e., Core console service exists)
        /// </summary>
        public DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification)
        {
            return CreateDataStore(withNotification);
        }

        public string GetLoadinConfigDir(ProductId id)
        {
            throw new Exception(@"The method or operation is not implemented.");
        }

        public string GetLoadinTempDir(ProductId id)
        {
            throw new Exception(@"The method or operation is not implemented.");
        }

        public bool HasLoadin(ProductId id)
        {
            return LoadinManager.HasLoadin(id);
        }

        #region Report Manager handlers...

        public ReportId BeginNewReport(string reportName, ReportInfo reportInfo, string initialViewTitle, string initialViewMessage)
        {
            // Report calls pass straight through to the parent console.
            return m_Console.BeginNewReport(reportName, reportInfo, initialViewTitle, initialViewMessage);
        }

        public void UpdateReportStatus(ReportId id, int percentDone)
        {
            m_Console.UpdateReportStatus(id, percentDone);
        }

        public void FinalizeReport(ReportId id)
        {
            m_Console.FinalizeReport(id);
        }

        public void ReportCancelledSubscribe(ReportId reportId, ReportCancelledHandler handler)
        {
            m_Console.ReportCancelledSubscribe(reportId, handler);
        }

        public void ReportCancelledUnsubscribe(ReportId reportId, ReportCancelledHandler handler)
        {
            m_Console.ReportCancelledUnsubscribe(reportId, handler);
        }
        #endregion Report manager

        #region UI Helpers...

        public DialogResult ShowMessageBox(string dlgMessage, string dlgTitle, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Dialogs and help are shown by the parent console.
            return m_Console.ShowMessageBox(dlgMessage, dlgTitle, buttons, icon);
        }

        public DialogResult ShowMessageBox(string dlgMessage, string dlgTitle, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return m_Console.ShowMessageBox(dlgMessage, dlgTitle, buttons, icon, defaultButton);
        }

        public DialogResult ShowCommonDialog(CommonDialog commonDlg)
        {
            return m_Console.ShowCommonDialog(commonDlg);
        }

        public DialogResult ShowDialog(CoreForm dlgForm)
        {
            return m_Console.ShowDialog(dlgForm);
        }

        public void ShowHelp(string chmUri)
        {
            m_Console.ShowHelp(chmUri);
        }

        #endregion UI Helpers

        #region Active node scope handlers...

        public IConsoleScopeNode GetConsoleScopeNode(ConsoleNode nodeType)
        {
            // Returns null when there is no parent console; the assert only traces.
            IConsoleScopeNode ret = null;
            Tracer.Assert(m_Console != null, @"GetConsoleScopeNode");
            if (m_Console != null)
            {
                ret = m_Console.GetConsoleScopeNode(nodeType);
            }
            return ret;
        }

        public void SelectScopeNode(ScopeNodeId nodeId)
        {
            Tracer.Assert(m_Console != null, @"SelectScopeNode");
            if (m_Console != null)
            {
                m_Console.SelectScopeNode(nodeId);
            }
        }

        public void SelectScopeNode(IConsoleScopeNode scopeNode)
        {
            Tracer.Assert(m_Console != null, @"SelectScopeNode");
            if (m_Console != null)
            {
                m_Console.SelectScopeNode(scopeNode);
            }
        }
        #endregion Active node scope handlers
        #region Report Helpers...

        public IEnumerable<ReportInfo> CurrentReports => m_Console.CurrentReports;

        #endregion Report Helpers
        #region Loadin configuration...

        public bool SaveConfiguration(LoadinConfiguration configuration)
        {
            bool ret;

            // Server configurations are locked per product on the server, and console
            // configurations by the parent console. In both cases the lock is held only around the
            // save and is released in finally even if saving throws.
            if (configuration is ServerLoadinConfiguration)
            {
                var serverLoadinConfiguration = (ServerLoadinConfiguration)configuration;
                LockId tmpKey = null;
                try
                {
                    tmpKey = Configuration.Lock(serverLoadinConfiguration.Product);
                    ret = Configuration.SaveConfiguration(tmpKey, serverLoadinConfiguration);
                }
                finally
                {
                    Configuration.Unlock(tmpKey, serverLoadinConfiguration.Product);
                }
            }
            else if (configuration is ConsoleLoadinConfiguration)
            {
                var consoleLoadinConfiguration = (ConsoleLoadinConfiguration)configuration;
                // Here the lock is taken before the try, so Unlock runs only once Lock has
                // returned.
                var tmpKey = m_Console.Lock(configuration);
                try
                {
                    ret = m_Console.SaveConfiguration(tmpKey, configuration);
                }
                finally
                {
                    m_Console.Unlock(tmpKey, consoleLoadinConfiguration);
                }
            }
            else
            {
                // Any other configuration type is logged and rejected with false, without taking a
                // lock.
                Tracer.Error($@"SaveConfiguration: Invalid configuration type {configuration.GetType().Name}");
                return false;
            }

            return ret;
        }

        /// <summary>
        /// For callers that already hold a lock key: saves with that key and leaves locking and
        /// unlocking to them.
        /// </summary>
        public bool SaveConfiguration(LockId key, LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                return Configuration.SaveConfiguration(key, (ServerLoadinConfiguration)configuration);
            }
            if (configuration is ConsoleLoadinConfiguration)
            {
                return m_Console.SaveConfiguration(key, configuration);
            }

            Tracer.Error($@"SaveConfiguration: Invalid configuration type {configuration.GetType().Name}");
            return false;
        }

        /// <summary>
        /// Lock, IsLocked and Unlock route by configuration type in the same way; Lock returns null
        /// for an unknown type.
        /// </summary>
        public LockId Lock(LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                return Configuration.Lock(configuration.Product);
            }
            if (configuration is ConsoleLoadinConfiguration)
            {
                return m_Console.Lock(configuration);
            }

            Tracer.Error($@"Lock: Invalid configuration type {configuration.GetType().Name}");
            return null;
        }

        public bool IsLocked(LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                return Configuration.IsLocked(configuration.Product);
            }
            if (configuration is ConsoleLoadinConfiguration)
            {
                return m_Console.IsLocked(configuration);
            }

            Tracer.Error($@"IsLocked: Invalid configuration type {configuration.GetType().Name}");
            return false;
        }

        public bool Unlock(LockId key, LoadinConfiguration configuration)
        {
            if (configuration is ServerLoadinConfiguration)
            {
                return Configuration.Unlock(key, configuration.Product);
            }
            if (configuration is ConsoleLoadinConfiguration)
            {
                return m_Console.Unlock(key, configuration);
            }

            Tracer.Error($@"Unlock: Invalid configuration type {configuration.GetType().Name}");
            return false;
        }

        #endregion Loadin configuration
        #endregion ICoreConsole interface
        #region Protected helpers...

        /// <summary>
        /// Heartbeat failures are never forwarded, while other errors are traced and passed to the
        /// base class unless DisableFaults is set. DisableFaults is reset after every call, so it
        /// suppresses at most one fault.
        /// </summary>
        protected override void GenerateFaultedEvent(EConnectionError reason, Exception ex)
        {
            if (!DisableFaults)
            {
                if (reason != EConnectionError.eHeartbeatFailure)
                {
                    Tracer.Trace(@"Lost connection due to: " + ex.Message + @" at: " + ex.StackTrace);
                    base.GenerateFaultedEvent(reason, ex);
                }
            }
            else
            {
                Tracer.Error(@"Disable faults is true");
            }
            DisableFaults = false;
        }

        #endregion Protected helpers
        #region Event handlers...

        /// <summary>
        /// The replacement is created before the old proxy is disposed, so the field never points
        /// at a disposed instance. The workstation cache is then revalidated with a fresh status
        /// tracker.
        /// </summary>
        protected virtual internal void ResetDatabaseManager()
        {
            var oldDatabaseManager = m_DatabaseManager;
            m_DatabaseManager = CreateDatabaseManagerProxy();
            SafeDispose(oldDatabaseManager);

            RefreshWorkstationData(new CoreServiceConnectStatus());
        }

        protected void HandleLoadinConfigurationChanges(object sender, ConfigurationChangedEventArgs args)
        {
            // Handles console-side changes: the loadin's console configuration is reloaded from
            // the parent console, and unknown products are ignored without a log entry.
            var loadin = LoadinManager.FindLoadin(args.Product);
            if (loadin != null)
            {
                loadin.ConsoleConfiguration = m_Console.GetConsoleLoadinConfiguration(args.Product);
            }
        }

        protected void MembershipManagerProxy_OnMembershipManagerUpdated(object caller, MembershipManagerEventArgs args)
        {
            //Disconnect only if the current console user is effected
            if (!string.Equals(CurrentUser, args.User, StringComparison.CurrentCultureIgnoreCase))
            {
                // The comparison ignores case in the current culture. In named-pipe mode
                // CurrentUser stays null, so only an event with a null user passes this test.
                return;
            }

            // Only deletion of the user or a change to their roles disconnects; other event types
            // are ignored.
            switch (args.EventType)
            {
                case EMembershipEventType.UserDeleted:
                case EMembershipEventType.UserRolesChanged:
                    DisconnectInSeperateThread();
                    break;
            }
        }

        private void OnConfigurationChanged(ProductId product)
        {
            // Handles server-side changes; an unknown product is logged and ignored.
            var loadin = LoadinManager.FindLoadin(product);
            if (loadin == null)
            {
                Tracer.Error(@"Cannot find loadin to update configuration: " + product);
                return;
            }

            // A null configuration from the server keeps the loadin's current one and skips the
            // page notifications; otherwise every server property page is told to refresh.
            var cfg = Configuration.LoadServerConfiguration(product);
            if (cfg != null)
            {
                loadin.ServerConfiguration = cfg;
                foreach (var page in loadin.ServerPropertyPages)
                {
                    page.OnConfigChanged();
                }
            }
        }

        #endregion Event handlers   
        #region WCF Helpers...

        private void TestServerConnection()
        {
            // Connected is forced true for the checks and restored in finally, so the caller's
            // state is unchanged whether the test passes or throws.
            var connectedSaved = Connected;
            Connected = true;

            try
            {
                var coreStatus = StatusProxy.Retrieve();

                // Named-pipe connections skip every version and state check and go straight to
                // configuring WCF and making the test call.
                if (!EnableNamedPipeBinding)
                {
                    // Same folding as in TestConnection: minor 3 and hotfix 1 give 31, so a 3.x
                    // server at that level or later must be configured and have SQL running.
                    var coreConfigureVersion = 10 * coreStatus.Version.Minor + coreStatus.Version.Hotfix;
                    
                    // licenced core 3.12 or greater (SP1 and SP2)
                    if (coreStatus.Version.Major >= 3 && coreConfigureVersion >= 31)
                    {
                        // Wait for the first Core less than or equal to 3.3 has a server only installation.
                        // The console may not work properly with Core.
                        // To be more defensive, check these situations:
                        // - Core service is running but it's not configured for the first time
                        // - Core service is running but the database service is not running
                        if (!coreStatus.IsServerConfigured || !coreStatus.IsSqlServerRunning)
                        {
                            throw new ServerNotConfiguredException(RemoteHost, coreStatus, @"tag_sncex_ServerCannotAcceptRemoteConnections");
                        }
                    }

                    if (!coreStatus.IsOnline)
                    {
                        throw new ServerNotInitializedException(RemoteHost, coreStatus);
                    }
                    // The availability check has a lower bar: minor 1 and hotfix 1 give 11, which
                    // is checked, while minor 1 and hotfix 0 give exactly 10, which skips the
                    // check.
                    if (coreStatus.Version.Major >= 3 && coreConfigureVersion > 10)
                    {
                        if (!coreStatus.IsServerAvailable)
                        {
                            throw new ServerNotAvailableException();
                        }
                    }
                    // Compatibility is checked both ways: the console must meet the server's
                    // minimum console version, then the server must meet the console's minimum
                    // server version. Either failure throws ServerVersionMismatchException.
                    var consoleVersion = new VersionNumber(ConsoleConstants.AssemblyVersion);
                    if (consoleVersion < coreStatus.MinimumConsoleVersion)
                    {
                        throw new ServerVersionMismatchException(coreStatus.MinimumConsoleVersion, consoleVersion);
                    }

                    consoleVersion = ConsoleConstants.MinimumServerVersion;
                    if (coreStatus.Version < consoleVersion)
                    {
                        throw new ServerVersionMismatchException(coreStatus.Version, consoleVersion);
                    }
                }

                // configure our services
                ConfigureWcfServices(coreStatus);

                // The server's limits are set on this factory before this short-lived client is
                // created. Any failure of the test call is rethrown to the caller.
                using (var loadinManager = new WcfClient<ILoadinManagerContract>(this, @"LoadinManager.svc"))
                {
                    // test for running Core and the connection to it
                    // get a simple response from the server to ensure connection is valid
                    loadinManager.RemoteCall(x => x.GetInstalledLoadins()).Throws<Exception>().Execute();
                }
            }
            finally
            {
                Connected = connectedSaved;
            }
        }

        private void ConfigureWcfServices(CoreStatus status)
        {
            // Copies the server's fault-detail flag, buffer and message sizes, object-graph limit,
            // timeouts and XML reader quotas onto this factory, so they match the values the
            // server reports.
            IncludeExceptionDetailsInFaults = status.IncludeExceptionDetailsInFaults;
            MaxBufferSize = status.MaxBufferSize;
            MaxBufferPoolSize = status.MaxBufferPoolSize;
            MaxReceivedMessageSize = status.MaxReceivedMessageSize;
            MaxItemsInObjectGraph = status.MaxItemsInObjectGraph;
            SendTimeout = status.SendTimeout;
            ReceiveTimeout = status.ReceiveTimeout;
            ReaderQuotas.MaxArrayLength = status.XmlQuotas.MaxArrayLength;
            ReaderQuotas.MaxBytesPerRead = status.XmlQuotas.MaxBytesPerRead;
            ReaderQuotas.MaxDepth = status.XmlQuotas.MaxDepth;
            ReaderQuotas.MaxNameTableCharCount = status.XmlQuotas.MaxNameTableCharCount;
            ReaderQuotas.MaxStringContentLength = status.XmlQuotas.MaxStringContentLength;
        }

        #endregion WCF Helpers
        #region Miscellaneous helpers...

        private void SafeDispose(IDisposable disposable)
        {
            // Accepts null, so teardown can pass objects that were never created.
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Formats one status item for a column. The result is empty if the workstation has no such
        /// item or its loadin is unknown. Otherwise it is the loadin's own string for items flagged
        /// CanGenerateOwnDisplayString, the NoValueDisplayString for a null or DBNull value, or the
        /// value's ToString.
        /// </summary>
        private string GetColumnDisplayString(StatusItemId siId, WorkstationStatus workstationStatus)
        {
            StatusItemInfo statusInfo = null;

            var ret = string.Empty;
            var statusItem = workstationStatus[siId];
            if (statusItem == null)
            {
                return ret;
            }

            var loadin = LoadinManager.FindLoadin(siId.ProductId);
            if (loadin != null)
            {
                // Linear search for the StatusItemInfo matching this id. If none matches,
                // statusInfo stays null and only the value branches below can run.
                foreach (var info in loadin.StatusInfo)
                {
                    if (info.StatusItemId.Equals(siId))
                    {
                        statusInfo = info;
                        break;
                    }
                }
                Tracer.Assert(statusInfo != null);
                // Items marked CanGenerateOwnDisplayString are formatted by their loadin. A
                // NullReferenceException thrown by that code becomes an empty string.
                if (statusInfo != null && (statusInfo.Options & StatusItemOptions.CanGenerateOwnDisplayString) == StatusItemOptions.CanGenerateOwnDisplayString)
                {
                    try
                    {
                        ret = loadin.GetStatusItemDisplayString(statusInfo, workstationStatus);
                    }
                    catch (NullReferenceException e)
                    {
                        Tracer.Error(@"Got NullReferenceException calling handlerLoadin.GetStatusItemDisplayString()", e);
                        ret = string.Empty;
                    }
                }
                else if (statusItem.Value == null || statusItem.Value is DBNull)
                {
                    // Without a matching StatusItemInfo, a missing value shows as an empty string.
                    ret = statusInfo != null ? statusInfo.NoValueDisplayString : string.Empty;
                }
                else
                {
                    ret = statusItem.Value.ToString();
                }
            }
            else
            {
                Tracer.Trace(@"Cannot find loadin with product id: " + siId.ProductId);
            }
            return ret;
        }

        #endregion Miscellaneous helpers
    }
}
