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
            string[] name = server.Name.Split(new[] { '\\' }, 2);
            var authInfo = new AuthenticationInfo();
            authInfo.UseSqlAuth = !server.ConnectionContext.LoginSecure;
            if (authInfo.UseSqlAuth)
            {
                authInfo.UserId = server.ConnectionContext.Login;
                authInfo.Password = server.ConnectionContext.Password;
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
