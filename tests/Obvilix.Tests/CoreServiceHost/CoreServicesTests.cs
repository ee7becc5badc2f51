/*
 * Exercises the core server's services in the test process against the product's data folder,
 * which DataFolder puts back in Dispose. It covers the core status service over unsecured net.tcp,
 * the long-poll event server, the file manager service and its underlying store, and the
 * configuration service with its lock. Hosts listen on ports from FreePort, which binds to port 0
 * to get one from the operating system and releases it for the WCF host. The configuration test
 * changes shared ServerConfig state and the server config file, so it restores and saves the old
 * value in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using Obvilix.Server.Core;
using Xunit;

namespace Obvilix.Tests.Core
{
    public class CoreServicesTests : IDisposable
    {
        // The product's data folder, put back as this test found it.
        readonly DataFolder m_DataFolder = new DataFolder();

        public void Dispose()
        {
            m_DataFolder.Dispose();
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void CoreStatusServiceAnswersOnNetTcpAndIsOnlineOnlyOnceConfigured()
        {
            int port = FreePort();
            var tcpServices = new Obvilix.Server.Core.WcfServiceHost("127.0.0.1:" + port, null, new Tracing("CoreServer", "Tests"), factory => new ServiceHost[0]);
            var status = new CoreStatusServer(() => new List<LoadinInfo>());
            ServiceHost host = tcpServices.MakeUnsecureServiceHost("CoreStatus.svc", status);
            host.Open();
            try
            {
                // The address is the host, the ObvilixService/v3.0 path and the name given to
                // MakeUnsecureServiceHost; security is off to match the unsecured host.
                var channels = new ChannelFactory<ICoreStatusContract>(new NetTcpBinding(SecurityMode.None),
                    "net.tcp://127.0.0.1:" + port + "/ObvilixService/v3.0/CoreStatus.svc");
                // Online is set to true here, yet the reply must still say offline, which shows
                // that IsOnline also depends on the server being configured.
                status.Online = true;
                status.CurrentTaskStatus = ECurrentTaskStatus.entRunning;

                CoreStatus reply = channels.CreateChannel().Retrieve();
                Assert.Equal(ServerConfig.Instance.ServerId, reply.ServerId);
                Assert.Equal(ECurrentTaskStatus.entRunning, reply.CurrentTaskStatus);
                // No database is configured here, so the server is not reported online.
                Assert.False(reply.IsServerConfigured);
                Assert.False(reply.IsOnline);
                channels.Close();
            }
            finally
            {
                host.Close();
                tcpServices.Shutdown();
            }
        }

        [Fact]
        public void WaitingPollIsAnsweredByThePublishedEvent()
        {
            using (var events = new LongPollEventServer(TimeSpan.FromMinutes(5)))
            {
                // The tip is the number the next published event receives, as the later
                // EndGetRecentEvents and Get(tip) confirm.
                int tip = events.GetTip();
                var answered = new ManualResetEvent(false);
                // Polling from the tip with nothing newer leaves the call pending; the callback
                // sets the wait handle when it completes.
                IAsyncResult poll = events.BeginGetRecentEvents(tip, 10, result => answered.Set(), null);
                Assert.False(poll.IsCompleted);

                var info = new ServerEventInfo();
                info["product"] = Guid.Empty;
                events.Publish("CoreConfig/Config", info);

                Assert.True(answered.WaitOne(5000));
                // The pending poll completes with only the one new event's number.
                Assert.Equal(new List<int> { tip }, events.EndGetRecentEvents(poll));
                Assert.Equal("CoreConfig/Config", events.Get(tip).Get<string>(ServerEventInfo.EventName));
                // A client behind the tip is answered at once.
                Assert.True(events.BeginGetRecentEvents(tip, 10, null, null).CompletedSynchronously);
            }
        }

        [Fact]
        public void FileManagerUploadsListsRenamesMovesDownloadsAndRemovesAFile()
        {
            var server = new FileManagerServer();
            IFileManagerContract files = server;
            FileId id = files.UploadFile(new MemoryStream(Encoding.UTF8.GetBytes("payload")));
            try
            {
                Assert.Contains(id, files.GetFiles());
                Assert.True(files.Rename(id, "update.msi"));
                Assert.Equal("update.msi", files.GetFileName(id));
                // A new name containing a path separator is refused with ArgumentException, so a
                // file cannot be renamed out of its folder.
                Assert.Throws<ArgumentException>(() => files.Rename(id, ".." + Path.DirectorySeparatorChar + "x"));
                // After the move to Permanent, the FileManagerServer created below still knows the
                // file by its new name.
                Assert.True(files.Move(id, EFileManagerLocation.Permanent));
                using (var reader = new StreamReader(files.DownloadFile(id)))
                {
                    Assert.Equal("payload", reader.ReadToEnd());
                }

                // Only permanent files are listed again after a restart.
                var restarted = new FileManagerServer();
                Assert.Equal("update.msi", restarted.GetFileName(id));
            }
            finally
            {
                Assert.True(files.RemoveFile(id, true));
            }
            Assert.False(files.FileExists(id));
            Assert.DoesNotContain(id, files.GetFiles());
            server.Shutdown();
        }

        [Fact]
        public void FileManagerRemovingOneStreamFileKeepsTheOthers()
        {
            string repository = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The store is built directly on a new temp folder with its index file inside, so it
            // does not touch the product's data folder.
            var manager = new Obvilix.CoreCommon.FileManager(Path.Combine(repository, "index.bin"), repository);
            try
            {
                FileId first = manager.AddFile(new MemoryStream(Encoding.UTF8.GetBytes("first")));
                FileId second = manager.AddFile(new MemoryStream(Encoding.UTF8.GetBytes("second")));

                // Removing one added file has to leave the other one reachable.
                Assert.True(manager.RemoveFile(first));
                Assert.True(manager.FileExists(second));
            }
            finally
            {
                manager.Shutdown();
                Directory.Delete(repository, true);
            }
        }

        [Fact]
        public void ConfigurationServiceChangesTheCoreConfigurationUnderItsLockAndServerConfigFollows()
        {
            var loadins = new LoadinManagerServer(null);
            var fileManager = new FileManagerServer();
            var service = new CoreConfigServer(fileManager, loadins);
            service.Initialize(loadins);
            ProductId core = ObvilixCoreConstants.CoreLoadinProductId;
            // ServerConfig.Instance is shared process state; the old expiry value is kept so
            // finally can restore and save it.
            int oldDays = ServerConfig.Instance.Alerts.AlertsODBExpiryDays;
            try
            {
                var configuration = (CoreConfiguration)service.GetConfiguration(core);
                Assert.Equal(oldDays, configuration.Alerts.AlertsODBExpiryDays);
                configuration.Alerts.AlertsODBExpiryDays = oldDays + 3;

                // The configuration crosses the service boundary as its base type.
                var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(ServerLoadinConfiguration), CoreConfigKnownTypes.GetKnownTypes(null));
                var buffer = new MemoryStream();
                serializer.WriteObject(buffer, configuration);
                buffer.Position = 0;
                configuration = (CoreConfiguration)serializer.ReadObject(buffer);
                Assert.Equal(oldDays + 3, configuration.Alerts.AlertsODBExpiryDays);

                // A LockId that did not come from Lock is refused.
                Assert.False(service.SetConfiguration(new LockId(), configuration));
                LockId key = service.Lock(core);
                Assert.True(service.IsLocked(core));
                // With the key returned by Lock the change is accepted, and the same key releases
                // the lock.
                Assert.True(service.SetConfiguration(key, configuration));
                Assert.True(service.Unlock(key, core));

                // The saved file holds the new value as an attribute, and GetConfiguration returns
                // it as well, so ServerConfig follows the service's change.
                string file = File.ReadAllText(ServerConstants.ServerConfigPath + ServerConstants.ServerConfigFilename);
                Assert.Contains("<AlertsODBExpiryDays value=\"" + (oldDays + 3) + "\" />", file);
                Assert.Equal(oldDays + 3, ((CoreConfiguration)service.GetConfiguration(core)).Alerts.AlertsODBExpiryDays);
            }
            finally
            {
                ServerConfig.Instance.Alerts.AlertsODBExpiryDays = oldDays;
                ServerConfig.Save();
                service.Shutdown();
                fileManager.Shutdown();
            }
        }
    }
}
