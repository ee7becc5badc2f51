using System;
using System.Diagnostics;
using System.IO;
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
    }
}
