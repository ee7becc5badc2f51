using System;
using Obvilix.Common.Services;
using Obvilix.Console.DataStore;

namespace Obvilix.Server.DBMaintenance
{
    /// <summary>
    /// Part of a database upgrade: brings the CLR stored procedures of ObvilixCore up to the
    /// StoredProcedures.dll beside the program, through DatabaseManager, on the upgrade's server.
    /// </summary>
    public class SPUpgrade
    {
        public void UpgradeSP(Microsoft.SqlServer.Management.Smo.Server server)
        {
            // The upgrade's ServerConnection holds only a connection string, which SMO does not read
            // into its server name and login: host, instance and login are taken from the string.
            var connection = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(server.ConnectionContext.ConnectionString);
            string[] name = connection.DataSource.Split(new[] { '\\' }, 2);
            var authInfo = new AuthenticationInfo();
            authInfo.UseSqlAuth = !connection.IntegratedSecurity;
            // An empty user id makes DatabaseManager connect as the current Windows user.
            authInfo.UserId = string.Empty;
            if (authInfo.UseSqlAuth)
            {
                authInfo.UserId = connection.UserID;
                authInfo.Password = connection.Password;
            }

            var manager = new DatabaseManager(name[0], name.Length > 1 ? name[1] : string.Empty, authInfo);
            UpgradeStoredProceduresResult result = manager.UpgradeStoredProcedures();
            if (result != UpgradeStoredProceduresResult.Ok)
            {
                throw new ApplicationException("Stored procedure upgrade failed: " + result);
            }
        }
    }
}
