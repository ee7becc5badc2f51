/*
 * Serves the database-manager contract over WCF by handing each operation to DatabaseManager,
 * either to a per-call instance or to its static members. Quick checks run synchronously. Database
 * initialization and reporting-database creation are wrapped in ServerAsyncResult objects that
 * start their work before Begin returns; their End methods cast the handle back and read the
 * outcome. Server discovery uses DiscoverServersAsyncResult instead. Each End method expects the
 * exact object that its own Begin method returned.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.ServiceInfrastructure.Logging;
using Obvilix.Server.Common;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Per-call instancing gives every request a fresh object, so the Manager and tracer built in
    /// the constructor are never shared between requests.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DatabaseManagerServer : IDatabaseManagerContract
    {
        /// <summary>
        /// Gets or sets the manager.
        /// </summary>
        /// <value>
        /// The manager.
        /// </value>
        private DatabaseManager Manager { get; set; }
        private Tracing m_trace;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseManagerServer"/> class.
        /// </summary>
        public DatabaseManagerServer()
        {
            m_trace = new Obvilix.Console.Common.Tracing("CoreServer", "DBDeployment");
            // Instance-member calls such as GetDatabaseStatus and IsDatabaseInstalled go through
            // this default-configured manager. TestConnection, IsUserSysAdmin and
            // InitializeDatabase use static members and do not touch it.
            Manager = new DatabaseManager();
        }

        public string GetNtAuthorityUserName(string hostName)
        {
            return Manager.GetNtAuthorityUserName(hostName);
        }

        public EDatabaseStatus GetDatabaseStatus(String databaseName, String hostname, String instanceName, AuthenticationInfo authentication)
        {
            return Manager.GetDatabaseStatus(databaseName, hostname, instanceName, authentication);
        }

        public IAsyncResult BeginInitializeDatabase(string hostName, string instanceName, AuthenticationInfo authInfo, AuthenticationInfo dbAdminAuthInfo, AsyncCallback callback, object state)
        {
            // The lambda captures the arguments and calls the static initializer. Execute starts
            // the work, so it is already running when the handle reaches the caller. The callback
            // and state travel with the result object.
            var ar = new ServerAsyncResult<InitializeDatabaseResult>(() => DatabaseManager.InitializeDatabase(hostName, instanceName, authInfo, dbAdminAuthInfo), callback, state);
            ar.Execute();
            return ar;
        }

        public InitializeDatabaseResult EndInitializeDatabase(IAsyncResult asyncResult)
        {
            // The cast succeeds only for the object BeginInitializeDatabase returned; any other
            // IAsyncResult throws InvalidCastException.
            var ar = (ServerAsyncResult<InitializeDatabaseResult>)asyncResult;
            return ar.GetResult();
        }

        /// <summary>
        /// Test Database connection.
        /// </summary>
        /// <param name="hostName">Name of the host.</param>
        /// <param name="instanceName">Name of the instance.</param>
        /// <param name="authInfo">The authentication information.</param>
        /// <returns></returns>
        public TestConnectionResult TestConnection(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            return DatabaseManager.TestConnection(hostName, instanceName, authInfo);
        }

        /// <summary>
        /// Checks if the user is a sysadmin on the server instance.
        /// </summary>
        /// <param name="hostName">Name of the host.</param>
        /// <param name="instanceName">Name of the instance.</param>
        /// <param name="authInfo">he authentication information.</param>
        /// <returns>True if the user is a sysadmin; Otherwise False.</returns>
        public bool IsUserSysAdmin(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            return DatabaseManager.IsUserSysAdmin(hostName, instanceName, authInfo);
        }

        public IAsyncResult BeginDiscoverServerNames(AsyncCallback callback, object state)
        {
            // The constructor queues discovery on the thread pool, so returning the new object is
            // all that is needed to start it.
            return new DiscoverServersAsyncResult(callback, state);
        }

        public List<string> EndDiscoverServerNames(IAsyncResult asyncResult)
        {
            // Results is assigned only when discovery completes, and this method does not wait.
            // Before completion it returns null; after a failed discovery it is an empty list.
            return ((DiscoverServersAsyncResult)asyncResult).Results;
        }

        public SqlConfiguration GetConfiguration()
        {
            var s = ServerConfig.Instance.DataStore;
            // Returns a new object holding the stored data-store settings, password included.
            // Setting its properties does not change the configuration it was read from.
            return new SqlConfiguration
                       {
                           HostName = s.HostName,
                           InstanceName = s.InstanceName,
                           UserId = s.UserId,
                           Password = s.Password,
                           ServerName = s.ServerName,
                           UseSqlAuthentication = s.UseSqlAuthentication
                       };
        }

        /// <summary>
        /// Determines whether database is installed by specified database name.
        /// </summary>
        /// <param name="databaseName">Name of the database to check.</param>
        /// <returns>true if database is installed; otherwise false.</returns>
        public bool IsDatabaseInstalled(string databaseName)
        {
            return Manager.IsDatabaseInstalled(databaseName);
        }

        public IAsyncResult BeginInitializeSecurityDatabase(List<string> privGroupsNames, string topLevelAdminGroupName, string coreAdminName, string coreAdminPassword, string coreAdminEmail, AuthenticationInfo adminAuthInfo, AsyncCallback callback, object state)
        {
            var ar = new ServerAsyncResult<InitializeDatabaseResult>(() =>
            {
                var securityDBDeployment = new SecurityDBDeployment();
                // DeploySecurityDB reports every failure by throwing, so Success is returned only
                // after it finishes. The configuration is saved only on that path.
                securityDBDeployment.DeploySecurityDB(privGroupsNames, topLevelAdminGroupName, coreAdminName, coreAdminPassword, coreAdminEmail, adminAuthInfo);
                ServerConfig.Save();
                return InitializeDatabaseResult.Success;
            }, callback, state);
            ar.Execute();
            return ar;
        }

        public InitializeDatabaseResult EndInitializeSecurityDatabase(IAsyncResult asyncResult)
        {
            var ar = (ServerAsyncResult<InitializeDatabaseResult>)asyncResult;
            return ar.GetResult();
        }

        public IAsyncResult BeginInitializeReportingDatabase(AuthenticationInfo authInfo, AsyncCallback callback, object state)
        {
            var ar = new ServerAsyncResult<InitializeDatabaseResult>(() =>
            {
                try {
                    DatabaseManager manager;
                    // With explicit credentials the manager targets the configured host and
                    // instance. Without them, a default manager is built only to supply its stored
                    // AuthInfo.
                    if (authInfo != null)
                    {
                        var hostName   = ServerConfig.Instance.DataStore.HostName;
                        var instanceName = ServerConfig.Instance.DataStore.InstanceName;
                        manager = new DatabaseManager(hostName, instanceName, authInfo);
                    }
                    else
                    {
                        manager = new DatabaseManager();
                        authInfo = manager.AuthInfo;
                    }
                    // Creation runs through this call's Manager, not the local manager, using
                    // whichever credentials were chosen above.
                    return Manager.CreateReportingDatabase(authInfo);
            } finally {
                // The finally block saves the configuration whether creation returns or throws.
                ServerConfig.Save();
            }}, callback, state);
            ar.Execute();
            return ar;
        }

        public InitializeDatabaseResult EndInitializeReportingDatabase(IAsyncResult asyncResult)
        {
            // The same pairing rule applies here: the handle must come from
            // BeginInitializeReportingDatabase.
            var ar = (ServerAsyncResult<InitializeDatabaseResult>)asyncResult;
            return ar.GetResult();
        }
    }
}
