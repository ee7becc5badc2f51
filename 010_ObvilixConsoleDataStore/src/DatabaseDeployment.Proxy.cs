using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.ServiceInfrastructure.IO;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Proxy client.
    /// </summary>
    public class DatabaseManagerProxyClient : WcfClientAsync<IDatabaseManagerContract>
    {
        /// <summary>
        /// Name of the membership database; the server side spells the same name out as a literal,
        /// so the two must be kept in step.
        /// </summary>
        public string SecurityDatabaseName => "FCCMembership";
        public string CoreDatabaseName => "ObvilixCore";

        private readonly TimeSpan MaxDatabaseCreateLoopInterval = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseManagerProxyClient"/> class.
        /// </summary>
        /// <param name="serviceFactory">The service factory.</param>
        /// <param name="wcfObjectName">Name of the WCF object in configuration files.</param>
        public DatabaseManagerProxyClient(WcfObjectFactory serviceFactory, string wcfObjectName) : base(serviceFactory, wcfObjectName)
        {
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
            // Any failure of the remote call, including a transport fault, is reported as
            // CantConnect rather than thrown.
            return RemoteCall(service => service.TestConnection(hostName, instanceName, authInfo))
                   .OnError(() => TestConnectionResult.CantConnect)
                   .Execute();
        }

        /// <summary>
        /// Prepares the datastore.
        /// </summary>
        /// <param name="hostName"></param>
        /// <param name="instanceName"></param>
        /// <param name="authInfo"></param>
        /// <param name="dbAdminAuthInfo"></param>
        /// <returns>A result with the status and related message to be displayed (if any).</returns>
        public IAsyncResult BeginInitializeDatabase(string hostName, string instanceName, AuthenticationInfo authInfo, AuthenticationInfo dbAdminAuthInfo)
        {
            // The callback and state are passed to the service as null; completion is observed
            // only through the returned result and the matching End call.
            return RemoteBegin(service => service.BeginInitializeDatabase(hostName, instanceName, authInfo, dbAdminAuthInfo, null, null)).Execute();
        }

        public InitializeDatabaseResult EndInitializeDatabase(IAsyncResult asyncResult)
        {
            // The returned IAsyncResult is the client wrapper; the service's own async result is
            // held in Instance and must be the one handed to the End operation.
            var ar = ((ClientAsyncResult<IDatabaseManagerContract>)asyncResult).Instance;
            return RemoteEnd(asyncResult, service => service.EndInitializeDatabase(ar)).Execute();
        }

        public IAsyncResult BeginInitializeSecurityDatabase(List<string> privGroupsNames, string topLevelAdminGroupName, string coreAdminName, string coreAdminPassword, string coreAdminEmail, AuthenticationInfo adminAuthInfo = null)
        {
            return RemoteBegin(service => service.BeginInitializeSecurityDatabase(privGroupsNames, topLevelAdminGroupName, coreAdminName, coreAdminPassword, coreAdminEmail, adminAuthInfo, null, null)).Execute();
        }

        public InitializeDatabaseResult EndInitializeSecurityDatabase(IAsyncResult asyncResult)
        {
            var ar = ((ClientAsyncResult<IDatabaseManagerContract>)asyncResult).Instance;
            return RemoteEnd(asyncResult, service => service.EndInitializeSecurityDatabase(ar)).Execute();
        }

        public IAsyncResult BeginInitializeReportingDatabase(AuthenticationInfo authInfo)
        {
            Tracer.Trace("Entered BeginInitializeReportingDatabase()");
            // The traces inside the lambda bracket the remote Begin call itself, separating it
            // from the outer entry trace.
            return RemoteBegin(service => {
                Tracer.Trace("Started DatabaseManagerProxyClient::BeginInitializeReportingDatabase()");
                var s = service.BeginInitializeReportingDatabase(authInfo, null, null);
                Tracer.Trace("Ended DatabaseManagerProxyClient::BeginInitializeReportingDatabase()");
                return s;
            }).Execute();
        }

        public InitializeDatabaseResult EndInitializeReportingDatabase(IAsyncResult asyncResult)
        {
            var ar = ((ClientAsyncResult<IDatabaseManagerContract>)asyncResult).Instance;
            return RemoteEnd(asyncResult, service => service.EndInitializeReportingDatabase(ar)).Execute();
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
            // A failed call yields false, so a caller cannot tell "not sysadmin" apart from
            // "server not reachable".
            return RemoteCall(service => service.IsUserSysAdmin(hostName, instanceName, authInfo))
                   .OnError(() => false)
                   .Execute();
        }

        

        public List<String> GetInstalledServerNames()
        {
            // The service's async result is captured from inside the Begin lambda because the End
            // operation needs it, not the client wrapper.
            IAsyncResult temp = null;
            var ai = RemoteBegin(service =>
            {
                temp = service.BeginDiscoverServerNames(null, null);
                return temp;
            }).Execute();

            // The End call can only run after the Begin lambda has assigned temp; otherwise null
            // reaches the service.
            return RemoteEnd(ai, service => service.EndDiscoverServerNames(temp)).Execute();
        }

        public String GetSqlServerName(string hostName, string instanceName)
        {
            // Only an empty instance name selects the default instance, giving just the host; a
            // null name yields "host\" followed by nothing. Example: "srv" and "SQLEXPRESS" give
            // "srv\SQLEXPRESS".
            if (string.Empty == instanceName)
              return hostName;
            else
              return hostName + "\\" + instanceName;
        }

        /// <summary>
        /// Determines whether database is installed by specified name.
        /// </summary>
        /// <param name="databaseName">Name of the database to check.</param>
        /// <returns>true if database is installed; otherwise false.</returns>
        public bool IsDatabaseInstalled(string databaseName)
        {
            // Errors are mapped to false, which reads the same as "not installed".
            return RemoteCall(service => service.IsDatabaseInstalled(databaseName))
                .OnError(() => false)
                .Execute();
        }

        public EDatabaseStatus GetDatabaseStatus(string databaseName, string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            // Any remote failure is reported as ServerNotAvailable.
            return RemoteCall(service => service.GetDatabaseStatus(databaseName, hostName, instanceName, authInfo))
                .OnError(() => EDatabaseStatus.ServerNotAvailable)
                .Execute();
        }

        public string GetNtAuthorityUserName(string hostName)
        {
            // On error an empty string is returned instead of an exception.
            return RemoteCall(service => service.GetNtAuthorityUserName(hostName))
                .OnError(() => string.Empty)
                .Execute();
        }
    }
}
