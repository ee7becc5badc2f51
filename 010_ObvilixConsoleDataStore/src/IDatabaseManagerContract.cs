/*
 * WCF contract for database setup and inspection: status and connection tests, sysadmin checks,
 * discovery of server names, and initialization of the main, security and reporting databases. The
 * slow operations use the Begin/End asynchronous pattern, so the service can process them without
 * holding a thread for the whole call.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.Services;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// DatabaseManager.svc: database test, initialisation and status calls
    /// (DatabaseManagerServer implements it, DatabaseManagerProxyClient calls it).
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.DataStore")]
    public interface IDatabaseManagerContract
    {
        [OperationContract]
        string GetNtAuthorityUserName(string hostName);

        [OperationContract]
        EDatabaseStatus GetDatabaseStatus(String databaseName, String hostname, String instanceName, AuthenticationInfo authentication);

        /// <summary>
        /// With AsyncPattern = true, WCF combines BeginInitializeDatabase and EndInitializeDatabase
        /// into a single operation, InitializeDatabase. The End method therefore carries no
        /// OperationContract attribute, and its return type is the operation's result.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginInitializeDatabase(string hostName, string instanceName, AuthenticationInfo authInfo, AuthenticationInfo dbAdminAuthInfo, AsyncCallback callback, object state);

        InitializeDatabaseResult EndInitializeDatabase(IAsyncResult asyncResult);

        [OperationContract]
        TestConnectionResult TestConnection(string hostName, string instanceName, AuthenticationInfo authInfo);

        [OperationContract]
        bool IsUserSysAdmin(string hostName, string instanceName, AuthenticationInfo authInfo);

        /// <summary>
        /// The same Begin/End pairing, here producing the list of discovered server names.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginDiscoverServerNames(AsyncCallback callback, object state);

        List<string> EndDiscoverServerNames(IAsyncResult asyncResult);

        [OperationContract]
        bool IsDatabaseInstalled(string databaseName);

        /// <summary>
        /// Takes the credentials as plain parameters, unlike the other initialization calls, which
        /// take AuthenticationInfo for both parts.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginInitializeSecurityDatabase(List<string> privGroupsNames, string topLevelAdminGroupName, string coreAdminName, string coreAdminPassword, string coreAdminEmail, AuthenticationInfo adminAuthInfo, AsyncCallback callback, object state);

        InitializeDatabaseResult EndInitializeSecurityDatabase(IAsyncResult asyncResult);

        /// <summary>
        /// Asynchronous like the other initialization calls, but takes only one AuthenticationInfo.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginInitializeReportingDatabase(AuthenticationInfo authInfo, AsyncCallback callback, object state);

        InitializeDatabaseResult EndInitializeReportingDatabase(IAsyncResult asyncResult);
    }
}
