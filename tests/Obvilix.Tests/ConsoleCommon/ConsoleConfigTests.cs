/*
 * Checks that ConsoleConfig saves its settings to the config file and reloads them, with the saved
 * push-agent password never written into the file as plain text. The reports folder is restored
 * and credential saving is switched off afterwards, after which the saved password reads as empty.
 */
using System.IO;
using Obvilix.Console.Common;
using Xunit;

namespace Obvilix.Tests.ConsoleCommon
{
    public class ConsoleConfigTests
    {
        [Fact]
        public void SettingsAreSavedToTheConfigFileAndReadBack()
        {
            CoreResourcesTests.InitResources();
            if (!ConsoleConfig.InitializeDone)
            {
                ConsoleConfig.Initialize();
            }
            string reportsDir = ConsoleConfig.ReportsDir;
            try
            {
                ConsoleConfig.ReportsDir = @"C:\Reports";
                ConsoleConfig.PushAgent_SaveWksCredentialsFlag = true;
                ConsoleConfig.SavedPushAgentCredentialsPassword = "s3cret";
                Assert.DoesNotContain("s3cret", File.ReadAllText(ConsoleConfig.ConfigFilename));

                // Reading CreatedAccountSIDs reloads every setting from the file.
                Assert.NotNull(ConsoleConfig.CreatedAccountSIDs);
                // The folder set without a trailing backslash comes back with one added.
                Assert.Equal(@"C:\Reports\", ConsoleConfig.ReportsDir);
                Assert.Equal("s3cret", ConsoleConfig.SavedPushAgentCredentialsPassword);
            }
            finally
            {
                ConsoleConfig.ReportsDir = reportsDir;
                ConsoleConfig.PushAgent_SaveWksCredentialsFlag = false;
            }
            Assert.Equal(string.Empty, ConsoleConfig.SavedPushAgentCredentialsPassword);
        }
    }
}
