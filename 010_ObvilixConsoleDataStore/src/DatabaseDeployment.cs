/*
 * Declares result codes for deployment and stored-procedure upgrades, with explicit numbers that
 * stay fixed even if members are reordered.
 */
using System;
using Obvilix.Console.Common;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.Data.SqlClient;
using Obvilix.Server.Common;
using Obvilix.Server.DBMaintenance;
using Obvilix.Common.Services;

namespace Obvilix.Console.DataStore
{
    public enum DeploymentResult
    {
      Ok = 0,
      Restart = 1,
      Failure = 2
    }

    public enum UpgradeStoredProceduresResult
    {
      Ok = 0,
      DowngradeNotSupported = 1,
      UpgradeFailed = 2
    }
}
