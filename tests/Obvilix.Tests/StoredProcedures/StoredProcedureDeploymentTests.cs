/*
 * Checks the SQL that DatabaseManager generates when it deploys CLR stored procedures and
 * functions. The manager's private Server property is read by reflection and its ConnectionContext
 * is switched to CaptureSql, so statements are recorded rather than executed. The private
 * CreateAssembly and DeployStoredProcedures methods are then invoked by reflection, and the
 * captured batches are joined and searched with regular expressions and substring checks. Expected
 * procedure counts come from reflecting over the built assemblies, so adding a public static
 * method there raises the number of CREATE PROCEDURE statements the test requires.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Obvilix.Common.Services;
using Obvilix.Console.DataStore;
using Xunit;

namespace Obvilix.Tests.StoredProcedures
{
    public class StoredProcedureDeploymentTests
    {
        [Fact]
        public void DeploymentDeclaresEveryProcedureAndFunctionOfStoredProceduresDll()
        {
            // Uses SQL authentication with explicit credentials. The empty second argument is
            // passed as it stands.
            var manager = new DatabaseManager("127.0.0.1", string.Empty, new AuthenticationInfo { UseSqlAuth = true, UserId = "sa", Password = "pw" });
            // Server is non-public, so reflection is the only way to reach the SMO object that
            // does the capturing. If the property is renamed, GetProperty returns null and this
            // line throws.
            var server = (Microsoft.SqlServer.Management.Smo.Server)typeof(DatabaseManager).GetProperty("Server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            // From here on, statements sent through this connection are added to CapturedSql
            // instead of running, so the assertions read exactly what deployment would have
            // executed.
            server.ConnectionContext.SqlExecutionModes = SqlExecutionModes.CaptureSql;
            // StoredProcedures.dll is expected beside the test binaries.
            string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StoredProcedures.dll");

            var deploy = typeof(DatabaseManager).GetMethod("DeployStoredProcedures", BindingFlags.NonPublic | BindingFlags.Instance);
            // The first argument is the target database. The bool result must report success.
            Assert.True((bool)deploy.Invoke(manager, new object[] { "ObvilixCore", dll }));

            string sql = string.Join("\n", server.ConnectionContext.CapturedSql.Text.Cast<string>());
            // Each public static method of the StoredProcedures class is expected to produce one
            // CREATE PROCEDURE, so the expected count follows the class rather than a fixed
            // number. Functions are checked separately and must number exactly two.
            int procedures = typeof(global::StoredProcedures).GetMethods(BindingFlags.Public | BindingFlags.Static).Length;
            // The escaped brackets make the pattern count only [dbo] procedure creations.
            Assert.Equal(procedures, Regex.Matches(sql, @"CREATE PROCEDURE \[dbo\]").Count);
            Assert.Equal(2, Regex.Matches(sql, @"CREATE FUNCTION \[dbo\]").Count);
            // The full statements fix the generated SQL parameter types, the OUTPUT marker,
            // EXECUTE AS CALLER, and the assembly.class.method external name.
            Assert.Contains("CREATE PROCEDURE [dbo].[GetLKSTimestamp] @serverId [nvarchar](4000),@maxTmpStmp [varbinary](8000) OUTPUT WITH EXECUTE AS CALLER AS EXTERNAL NAME [StoredProcedures].[StoredProcedures].[GetLKSTimestamp]", sql);
            Assert.Contains("CREATE PROCEDURE [dbo].[PopRecentEventFilterMatches] WITH EXECUTE AS CALLER AS EXTERNAL NAME [StoredProcedures].[StoredProcedures].[PopRecentEventFilterMatches]", sql);
            Assert.Contains("CREATE FUNCTION [dbo].[IsInRange] (@ipAddresses [nvarchar](4000),@ipFrom [nvarchar](4000),@ipTo [nvarchar](4000)) RETURNS INT AS EXTERNAL NAME [StoredProcedures].[UserDefinedFunctions].[IsInRange]", sql);
            Assert.Contains("CREATE FUNCTION [dbo].[GetProductIdFromProductGuid] (@productGuid [nvarchar](4000)) RETURNS INT AS EXTERNAL NAME [StoredProcedures].[UserDefinedFunctions].[GetProductIdFromProductGuid]", sql);
            // Old definitions of every name are dropped first.
            Assert.True(sql.IndexOf("DROP PROCEDURE [dbo].[GetLKSTimestamp]") < sql.IndexOf("CREATE PROCEDURE [dbo].[GetLKSTimestamp]"));
        }

        [Fact]
        public void ReportingDeploymentCreatesRDBStoredProceduresAndDeclaresEveryProcedureOfIt()
        {
            var manager = new DatabaseManager("127.0.0.1", string.Empty, new AuthenticationInfo { UseSqlAuth = true, UserId = "sa", Password = "pw" });
            var server = (Microsoft.SqlServer.Management.Smo.Server)typeof(DatabaseManager).GetProperty("Server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            server.ConnectionContext.SqlExecutionModes = SqlExecutionModes.CaptureSql;
            // The file DeployReportingDatabase installs into ObvilixCoreReporting, after the tables script.
            string dll = Obvilix.Console.Common.ConsoleConstants.SnapinDllExecutionDir() + "RDBStoredProcedures.dll";

            // CreateAssembly takes the database, the assembly name and the file, and must report
            // DeploymentResult.Ok before procedures are declared from that assembly.
            var create = typeof(DatabaseManager).GetMethod("CreateAssembly", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(DeploymentResult.Ok, create.Invoke(manager, new object[] { "ObvilixCoreReporting", "RDBStoredProcedures", dll }));
            var deploy = typeof(DatabaseManager).GetMethod("DeployStoredProcedures", BindingFlags.NonPublic | BindingFlags.Instance);
            // The procedures are read from the same file, this time declared into
            // ObvilixCoreReporting.
            Assert.True((bool)deploy.Invoke(manager, new object[] { "ObvilixCoreReporting", dll }));

            string sql = string.Join("\n", server.ConnectionContext.CapturedSql.Text.Cast<string>());
            // The captured batch switches databases with USE, which shows the statements target
            // the reporting database.
            Assert.Contains("USE ObvilixCoreReporting", sql);
            // CREATE ASSEMBLY embeds the file's bytes as a hexadecimal literal. Only its leading
            // bytes are matched here.
            Assert.Contains("CREATE ASSEMBLY RDBStoredProcedures FROM 0x4D5A", sql);
            // Alert history (AlertsReportingDataStoreaAccess) calls these by name.
            string[] procedures = Assembly.LoadFrom(dll).GetType("FCC_ReportingSP").GetMethods(BindingFlags.Public | BindingFlags.Static).Select(m => m.Name).ToArray();
            // Checked for each public static method of FCC_ReportingSP. The trailing space in the
            // pattern stops a name from being matched by a longer name starting with it, for
            // example AddAlert inside AddAlertX.
            Assert.All(procedures, name => Assert.Contains("CREATE PROCEDURE [dbo].[" + name + "] ", sql));
            Assert.Contains("CREATE PROCEDURE [dbo].[AddAlert] @AlertDefinitionId [int],@AlertStatusId [int],@LogTime [datetime],@AlertDescription [nvarchar](4000) WITH EXECUTE AS CALLER AS EXTERNAL NAME [RDBStoredProcedures].[FCC_ReportingSP].[AddAlert]", sql);
        }
    }
}
