using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Obvilix.Tests.DBUpgradeConsole
{
    public class DBUpgradeConsoleTests
    {
        // Nothing listens on port 1, so the connection is refused at once.
        const string Unreachable = "Data Source=127.0.0.1,1;Initial Catalog=ObvilixCore;User ID=sa;Password=pw;Connect Timeout=5";

        static int Run(string arguments, out string output)
        {
            var start = new ProcessStartInfo("mono", "DBUpgradeConsole.exe " + arguments)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return (sbyte)process.ExitCode;
            }
        }

        [Fact]
        public void UsageErrorsShowHelpOrAnErrorAndExitWithMinusOne()
        {
            string output;
            Assert.Equal(-1, Run("", out output));
            Assert.Contains("SYNTAX", output);
            Assert.Equal(-1, Run("repair", out output));
            Assert.Contains("SYNTAX", output);
            Assert.Equal(-1, Run("check a b c", out output));
            Assert.Contains("Invalid number of arguments", output);
        }

        [Fact]
        public void CheckOfAnUnreachableDatabaseReportsThatItNeedsUpgrading()
        {
            string output;
            Assert.Equal(100, Run("check \"" + Unreachable + "\"", out output));
            Assert.Contains("Database needs to be upgraded", output);
        }

        [Fact]
        public void UpgradeOfAnUnreachableDatabaseFails()
        {
            string output;
            Assert.Equal(-20, Run("upgrade \"" + Unreachable + "\"", out output));
        }

        [Fact]
        public void StoredProcedureUpgradeConnectsToTheUpgradedServerWithItsLogin()
        {
            // As DBUpgrade.DoUpgrade builds it; run by Mono's C# shell in its own process, since SMO's
            // SqlClient (no native network library here) ends the process after its connection
            // attempt. Its own HOME holds the registry values that turn the product's tracing on.
            string home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string tracing = Path.Combine(home, ".mono/registry/CurrentUser/software/obvilix/core console/tracing");
            Directory.CreateDirectory(tracing);
            File.WriteAllText(Path.Combine(tracing, "values.xml"), "<values><value name=\"EnableTracing\" type=\"string\">true</value><value name=\"TracingDefault\" type=\"string\">true</value></values>");
            File.WriteAllText(Path.Combine(home, "upgrade.cs"),
                "foreach (string s in new[] { \"" + Unreachable + "\", \"Data Source=127.0.0.1,1;Initial Catalog=ObvilixCore;Integrated Security=true\" })\n" +
                "try { new Obvilix.Server.DBMaintenance.SPUpgrade().UpgradeSP(new Microsoft.SqlServer.Management.Smo.Server(new Microsoft.SqlServer.Management.Common.ServerConnection { ConnectionString = s, StatementTimeout = 21600 })); }\n" +
                "catch (Exception e) { Console.WriteLine(e.GetType().Name + \": \" + e.Message); }\n");
            var start = new ProcessStartInfo("csharp", "-r:Microsoft.SqlServer.ConnectionInfo.dll -r:Microsoft.SqlServer.Smo.dll -r:DataStoreAccess.dll \"" + Path.Combine(home, "upgrade.cs") + "\"")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            string output;
            using (Process process = Process.Start(start))
            {
                process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
            Directory.Delete(home, true);

            Assert.Contains("Will connect to database server '127.0.0.1,1' using SQL Authentication and user 'sa'.", output);
            Assert.Contains("Will connect to database server '127.0.0.1,1' using Windows Authentication and current user", output);
            Assert.Equal(2, output.Split('\n').Count(line => line.StartsWith("ConnectionFailureException: Failed to connect to server 127.0.0.1,1.")));
        }
    }
}
