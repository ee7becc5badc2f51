/*
 * Tests the ServerConfig singleton against its XML file on disk. A save writes the file, a file
 * watcher reads it back and raises OnReload, and subscribers to a watched property are told its
 * old and new values. SaveAndWaitForReload orders each save before the next step, so reloads and
 * writes never overlap. The data-store test checks that the password never reaches the file in
 * plain text while the connection strings are still built from it, and the last test pins the
 * folder layout under the common application data folder. Each test that changes the configuration
 * puts the old values back and saves again in a finally block.
 */
using System;
using System.IO;
using System.Threading;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Server.Common;
using Xunit;

namespace Obvilix.Tests.ServerCommon
{
    // The product's data folder is put back once all these tests ran, not after each one: the
    // ServerConfig singleton made it and watches it for the whole run, and does not make it again.
    public class ServerConfigTests : IClassFixture<DataFolder>
    {
        static string FilePath
        {
            // ServerConfigPath ends with a backslash, as the path test asserts, so plain
            // concatenation gives the full file path.
            get { return ServerConstants.ServerConfigPath + ServerConstants.ServerConfigFilename; }
        }

        /// <summary>
        /// Saves, then waits until the watcher has read the file back and watches it again, so no
        /// reload of an earlier save overwrites a later change or collides with a later write.
        /// </summary>
        static void SaveAndWaitForReload()
        {
            var reloaded = new ManualResetEvent(false);
            // Kept in a variable so the same delegate can be removed in the finally block.
            ServerConfigReloadHanlder onReload = () => reloaded.Set();
            ServerConfig.OnReload += onReload;
            try
            {
                ServerConfig.Save();
                // Fails the test if no reload arrives within 15 seconds, rather than waiting
                // forever.
                Assert.True(reloaded.WaitOne(TimeSpan.FromSeconds(15)));
            }
            finally
            {
                ServerConfig.OnReload -= onReload;
            }
            Thread.Sleep(500);
        }

        [Fact]
        public void SavesAndReloadsTheFileAndNotifiesSubscribersOfAWatchedProperty()
        {
            ServerConfig config = ServerConfig.Instance;
            int oldPort = config.ServicePortNumber;
            config.ServicePortNumber = 7760;
            SaveAndWaitForReload();
            // The value is saved as a value attribute on an element named after the property.
            Assert.Contains("<ServicePortNumber value=\"7760\" />", File.ReadAllText(FilePath));

            var notified = new ManualResetEvent(false);
            PropertyChangedEventArgs change = null;
            PropertyValueChangedHandler handler = (sender, args) => { change = args; notified.Set(); };
            ServerConfig.Subscribe(EWatchableServerProperties.EServicePortNumber, handler);
            try
            {
                // Sections after the port, some of them empty, are read as well.
                string edited = File.ReadAllText(FilePath).Replace("\"7760\"", "\"7761\"")
                    .Replace("<AlertsRDBExpiryDays value=\"90\" />", "<AlertsRDBExpiryDays value=\"45\" />");
                DataFolder.WhenFree(() => File.WriteAllText(FilePath, edited));

                // The change arrives only through the watcher reading the edited file, since no
                // Save is called here.
                Assert.True(notified.WaitOne(TimeSpan.FromSeconds(15)));
                Assert.Equal(7761, ServerConfig.Instance.ServicePortNumber);
                // The old value is the 7760 saved above, not the port the test started with.
                Assert.Equal(7760, change.OldValue);
                Assert.Equal(7761, change.NewValue);
                Assert.Equal(45, ServerConfig.Instance.Alerts.AlertsRDBExpiryDays);
            }
            finally
            {
                ServerConfig.Unsubscribe(EWatchableServerProperties.EServicePortNumber, handler);
                // Restores both edited values and saves, so later tests and runs see the original
                // file.
                ServerConfig.Instance.ServicePortNumber = oldPort;
                ServerConfig.Instance.Alerts.AlertsRDBExpiryDays = 90;
                SaveAndWaitForReload();
            }
        }

        [Fact]
        public void DataStoreKeepsItsPasswordEncryptedAndBuildsTheConnectionStrings()
        {
            SqlConfig old = ServerConfig.Instance.DataStore;
            SqlConfig dataStore = new SqlConfig();
            // A new SqlConfig replaces the current data store for this test only; the old one is
            // put back in the finally block.
            ServerConfig.Instance.DataStore = dataStore;
            try
            {
                dataStore.HostName = "dbhost";
                dataStore.InstanceName = "SQLEXPRESS";
                dataStore.UseSqlAuthentication = true;
                dataStore.UserId = "sa";
                dataStore.Password = "Secret-Pass1";
                SaveAndWaitForReload();

                // The password is absent from the file's text, yet the object in memory still
                // returns it in plain text.
                Assert.DoesNotContain("Secret-Pass1", File.ReadAllText(FilePath));
                Assert.Equal("Secret-Pass1", dataStore.Password);
                Assert.True(dataStore.Configured);
                // The data source is the host name and instance name joined with a backslash.
                Assert.Contains(@"Data Source=dbhost\SQLEXPRESS", dataStore.ConnectionString);
                Assert.Contains("Initial Catalog=ObvilixCore;", dataStore.ConnectionString);
                Assert.Contains("Initial Catalog=ObvilixCoreReporting", dataStore.RDBConnectionString);
                // With SQL authentication on, the security database connection string carries the
                // plain password.
                Assert.Contains("Password=Secret-Pass1", dataStore.SecurityDbConnString);
                // A configured data store still leaves the server unconfigured until its
                // databases are found in the expected state.
                Assert.False(ServerConfig.Instance.Configured);
            }
            finally
            {
                ServerConfig.Instance.DataStore = old;
                SaveAndWaitForReload();
            }
        }

        [Fact]
        public void PathsSitUnderTheCommonApplicationDataFolder()
        {
            string data = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Every folder ends with a backslash, and the backup folder sits directly under the
            // server folder.
            Assert.Equal(data + @"\Obvilix\Obvilix Core 3\Server\", ServerConstants.ServerConfigPath);
            Assert.Equal(ServerConstants.ServerConfigPath + @"Backup\", ServerConstants.BackupDataFolder);
            Assert.Equal(data + @"\Obvilix\Obvilix Core 3\Server\ObvilixWebSiteV30\ObvilixCoreWebConsole\Wol", ServerConstants.WolDirectoryPhysicalPath);
            // The execution folder is the folder of the assembly that defines ServerConstants,
            // with a trailing separator.
            Assert.Equal(Path.GetDirectoryName(typeof(ServerConstants).Assembly.Location) + Path.DirectorySeparatorChar, ServerConstants.GetExecutionDir());
        }
    }
}
