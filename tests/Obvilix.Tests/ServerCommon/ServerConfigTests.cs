using System;
using System.IO;
using System.Threading;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Server.Common;
using Xunit;

namespace Obvilix.Tests.ServerCommon
{
    public class ServerConfigTests : IDisposable
    {
        // The product's data folder, put back as this test found it.
        readonly DataFolder m_DataFolder = new DataFolder();

        public void Dispose()
        {
            m_DataFolder.Dispose();
        }

        static string FilePath
        {
            get { return ServerConstants.ServerConfigPath + ServerConstants.ServerConfigFilename; }
        }

        [Fact]
        public void SavesAndReloadsTheFileAndNotifiesSubscribersOfAWatchedProperty()
        {
            ServerConfig config = ServerConfig.Instance;
            int oldPort = config.ServicePortNumber;
            config.ServicePortNumber = 7760;
            ServerConfig.Save();
            Assert.Contains("<ServicePortNumber value=\"7760\" />", File.ReadAllText(FilePath));
            Thread.Sleep(1000); // lets the watcher reload the file just saved

            var notified = new ManualResetEvent(false);
            PropertyChangedEventArgs change = null;
            PropertyValueChangedHandler handler = (sender, args) => { change = args; notified.Set(); };
            ServerConfig.Subscribe(EWatchableServerProperties.EServicePortNumber, handler);
            try
            {
                // Sections after the port, some of them empty, are read as well.
                File.WriteAllText(FilePath, File.ReadAllText(FilePath).Replace("\"7760\"", "\"7761\"")
                    .Replace("<AlertsRDBExpiryDays value=\"90\" />", "<AlertsRDBExpiryDays value=\"45\" />"));

                Assert.True(notified.WaitOne(TimeSpan.FromSeconds(15)));
                Assert.Equal(7761, ServerConfig.Instance.ServicePortNumber);
                Assert.Equal(7760, change.OldValue);
                Assert.Equal(7761, change.NewValue);
                Assert.Equal(45, ServerConfig.Instance.Alerts.AlertsRDBExpiryDays);
            }
            finally
            {
                ServerConfig.Unsubscribe(EWatchableServerProperties.EServicePortNumber, handler);
                ServerConfig.Instance.ServicePortNumber = oldPort;
                ServerConfig.Instance.Alerts.AlertsRDBExpiryDays = 90;
                ServerConfig.Save();
            }
        }

        [Fact]
        public void DataStoreKeepsItsPasswordEncryptedAndBuildsTheConnectionStrings()
        {
            SqlConfig old = ServerConfig.Instance.DataStore;
            SqlConfig dataStore = new SqlConfig();
            ServerConfig.Instance.DataStore = dataStore;
            try
            {
                dataStore.HostName = "dbhost";
                dataStore.InstanceName = "SQLEXPRESS";
                dataStore.UseSqlAuthentication = true;
                dataStore.UserId = "sa";
                dataStore.Password = "Secret-Pass1";
                ServerConfig.Save();

                Assert.DoesNotContain("Secret-Pass1", File.ReadAllText(FilePath));
                Assert.Equal("Secret-Pass1", dataStore.Password);
                Assert.True(dataStore.Configured);
                Assert.Contains(@"Data Source=dbhost\SQLEXPRESS", dataStore.ConnectionString);
                Assert.Contains("Initial Catalog=ObvilixCore;", dataStore.ConnectionString);
                Assert.Contains("Initial Catalog=ObvilixCoreReporting", dataStore.RDBConnectionString);
                Assert.Contains("Password=Secret-Pass1", dataStore.SecurityDbConnString);
                // A configured data store still leaves the server unconfigured until its
                // databases are found in the expected state.
                Assert.False(ServerConfig.Instance.Configured);
            }
            finally
            {
                ServerConfig.Instance.DataStore = old;
                ServerConfig.Save();
            }
        }

        [Fact]
        public void PathsSitUnderTheCommonApplicationDataFolder()
        {
            string data = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            Assert.Equal(data + @"\Obvilix\Obvilix Core 3\Server\", ServerConstants.ServerConfigPath);
            Assert.Equal(ServerConstants.ServerConfigPath + @"Backup\", ServerConstants.BackupDataFolder);
            Assert.Equal(data + @"\Obvilix\Obvilix Core 3\Server\ObvilixWebSiteV30\ObvilixCoreWebConsole\Wol", ServerConstants.WolDirectoryPhysicalPath);
            Assert.Equal(Path.GetDirectoryName(typeof(ServerConstants).Assembly.Location) + Path.DirectorySeparatorChar, ServerConstants.GetExecutionDir());
        }
    }
}
