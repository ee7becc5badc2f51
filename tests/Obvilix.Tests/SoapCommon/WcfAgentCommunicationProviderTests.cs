/*
 * Exercises WcfAgentCommunicationProvider against a local AgentHost listening on 127.0.0.1. The
 * constructor swaps ServerConfig's process-wide default certificate for a test certificate with
 * its private key and gives the agent only the public half. Dispose disposes the provider and the
 * agent, then restores the saved certificate so later tests sharing ServerConfig see it unchanged.
 * The tests invoke a remote method and read its output, push a file in chunks and delete it, and
 * check that a workstation whose agent never answers is recorded offline in TestCore's in-memory
 * status.
 */
using System;
using System.IO;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.CoreServer.Communication;
using Obvilix.Server.Common;
using Obvilix.Stubs.AgentHost;
using Obvilix.Tests.Agent;
using Xunit;

namespace Obvilix.Tests.SoapCommon
{
    public class WcfAgentCommunicationProviderTests : IDisposable
    {
        readonly TestCore m_Core = new TestCore();
        readonly WcfAgentCommunicationProvider m_Provider;
        readonly AgentHost m_Agent;
        readonly WorkstationId m_Workstation = new WorkstationId(Guid.NewGuid());
        /// <summary>
        /// The same port number is handed to the AgentHost in the constructor, so calls the
        /// provider makes through this connection reach that agent.
        /// </summary>
        readonly ConnectionInfo m_Connection = new ConnectionInfo { WorkstationName = "127.0.0.1", WksPortNo = TestCore.FreePort() };
        /// <summary>
        /// Captured during field initialisation, which runs before the constructor body replaces
        /// the default certificate, so Dispose can put back what ServerConfig held before this
        /// test.
        /// </summary>
        readonly CertificateConfig m_OldCertificate = ServerConfig.Instance.DefaultCertificate;

        public WcfAgentCommunicationProviderTests()
        {
            var certificate = TestCertificate.WithPrivateKey();
            // Set before the agent and provider are created. The agent receives only the public
            // part of the same test certificate.
            ServerConfig.Instance.DefaultCertificate = new CertificateConfig { CertificateName = "test", CertificateThumbprint = certificate.Thumbprint };
            m_Agent = new AgentHost(m_Connection.WksPortNo, TestCertificate.PublicOnly());
            m_Provider = new WcfAgentCommunicationProvider(m_Core);
        }

        public void Dispose()
        {
            m_Provider.Dispose();
            m_Agent.Dispose();
            ServerConfig.Instance.DefaultCertificate = m_OldCertificate;
        }

        [Fact]
        public void ActionReachesAgentAndItsResultComesBack()
        {
            // Start is called per test. WorkstationThatDoesNotAnswerIsMarkedOffline never starts
            // the agent, and that is what makes its call fail.
            m_Agent.Start();
            string marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            object[] output;
            // Parameters travel as flat name, type, value triples. Here two string parameters give
            // the program /bin/sh and a -c command line that writes the marker file.
            CommunicationResult result = m_Provider.InvokeRemoteMethod(m_Workstation, m_Connection, "root\\Obvilix|ProductUpdater_2|", "CreateProcess",
                new object[] { "processFilenameAndPath", "string", "/bin/sh", "processCommandLineOptions", "string", "-c \"echo ran > " + marker + "\"" }, out output);

            Assert.True(result.Succeeded);
            // Output comes back in the same triple layout: the name, the type name produced by
            // typeof(int).ToString(), and the value 0.
            Assert.Equal(new object[] { "createProcessResult", typeof(int).ToString(), 0 }, output);
            // The address that answered is tried first next time.
            Assert.Equal("127.0.0.1", m_Core.Value(m_Workstation, WorkstationStatusExtensions.StatusItems.BestAddress));
            // The started process runs on its own after the call returns, so the marker is polled
            // up to 50 times at 100 ms, about 5 seconds, before the assertion.
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.True(File.Exists(marker));
            File.Delete(marker);
        }

        [Fact]
        public void FileIsPushedInChunksAndDeleted()
        {
            m_Agent.Start();
            int oldChunkSize = ServerConfig.Instance.WorkstationCommunication.FileChunkSize;
            // 1000-byte chunks against the 2500-byte file below force three transfers of 1000,
            // 1000 and 500 bytes. The old size is restored in finally because ServerConfig is
            // shared.
            ServerConfig.Instance.WorkstationCommunication.FileChunkSize = 1000;
            string file = Path.GetTempFileName();
            try
            {
                var content = new byte[2500];
                new Random().NextBytes(content);
                File.WriteAllBytes(file, content);

                string pushed;
                // The path where the agent stored the file is returned in pushed. The test reads
                // it directly because the agent runs on the same machine.
                CommunicationResult result = m_Provider.SendFile(m_Workstation, m_Connection, file, true, EObvilixDataLocation.ObvilixTemporary, out pushed);

                Assert.True(result.Succeeded);
                Assert.Equal(content, File.ReadAllBytes(pushed));
                Assert.True(m_Provider.DeleteSentFile(m_Workstation, m_Connection, pushed).Succeeded);
                Assert.False(File.Exists(pushed));
            }
            finally
            {
                ServerConfig.Instance.WorkstationCommunication.FileChunkSize = oldChunkSize;
                File.Delete(file);
            }
        }

        [Fact]
        public void WorkstationThatDoesNotAnswerIsMarkedOffline()
        {
            // The workstation is seeded as Online first, so the final assertion can only pass if
            // the failed call changed the status.
            var online = new StatusItem(WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId, StatusItemType.Enumeration, (int)StatusColumnValues.Online);
            m_Core.Update(new[] { new WorkstationStatus(m_Workstation, new System.Collections.Generic.List<StatusItem> { online }) });

            object[] output;
            // The agent was never started, so nothing listens on the port and the exception
            // propagates out of InvokeRemoteMethod.
            Assert.Throws<EndpointNotFoundException>(() => m_Provider.InvokeRemoteMethod(m_Workstation, m_Connection, "root\\Obvilix|ProductUpdater_2|", "CreateProcess",
                new object[] { "processFilenameAndPath", "string", "/bin/true" }, out output));

            Assert.Equal((int)StatusColumnValues.Offline, m_Core.Value(m_Workstation, WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId));
        }
    }
}
