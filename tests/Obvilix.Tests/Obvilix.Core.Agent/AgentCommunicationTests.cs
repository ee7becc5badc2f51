/*
 * Starts an agent host on a free loopback port and a client factory that holds the core's
 * private-key certificate, then runs each call through a fresh channel that is closed after use.
 * The secure test has three steps. It reads the binding settings over an open endpoint. It asks
 * the router for a session key and decrypts that key with the client certificate. It then uses the
 * key to run a shell command on the agent, and the marker file the command writes shows the call
 * ran. The second test calls the launcher over the unsecure channel with a program that does not
 * exist.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.CoreCommon;
using Obvilix.CoreCommon.WindowsServices;
using Obvilix.CoreWorkstation;
using Obvilix.CoreWorkstation.Hosting;
using Obvilix.Stubs.AgentHost;
using Xunit;

namespace Obvilix.Tests.Agent
{
    public class AgentCommunicationTests : IDisposable
    {
        readonly AgentHost m_Agent;
        readonly WorkstationClientFactory m_Clients;

        public AgentCommunicationTests()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped again so
            // the agent can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The agent gets only the public certificate, while the client factory gets the
            // private key, so only the client side can decrypt what the agent encrypts.
            m_Agent = new AgentHost(port, TestCertificate.PublicOnly());
            m_Agent.Start();
            m_Clients = new WorkstationClientFactory(new ObvilixCertificate(TestCertificate.WithPrivateKey()), new WorkstationId(Guid.NewGuid()), new ConnectionInfo());
        }

        public void Dispose()
        {
            // Clients are disposed before the agent they connect to.
            m_Clients.Dispose();
            m_Agent.Dispose();
        }

        /// <summary>
        /// Creates a channel to the agent's loopback port, hands it to the action and closes it
        /// once the action returns.
        /// </summary>
        void Use<TService>(CommunicationFactory factory, Action<TService> action)
        {
            TService channel = m_Clients.CreateClient<TService>(factory, "127.0.0.1", m_Agent.Port);
            action(channel);
            ((ICommunicationObject)channel).Close();
        }

        [Fact]
        public void ServerNegotiatesSessionAndCallsAgentOverSecureChannel()
        {
            CommunicationFactorySettings settings = null;
            // The settings come back through the closure; the secure factories below need them
            // before they can build a binding.
            Use<IWorkstationStatus>(new OpenEndpointCommunicationFactory(), status => settings = status.GetSecureBindingParameters());
            // ReaderQuotas is no data member; the server fills it in, as WorkstationSession does.
            settings.ReaderQuotas = new XmlQuotas();

            SecuritySessionId session = null;
            ObvilixSymmetricKey key = null;
            // The negotiate factory is built from the settings fetched above and gets back a
            // session that expires one hour from now.
            Use<IRouterSecurityContract>(new NegotiateCommunicationFactory(settings), router =>
            {
                session = router.GenerateSessionKey(new SecuritySessionInfo { Expiry = DateTime.Now.AddHours(1) });
                key = router.RetrieveSessionKey(session);
                Assert.True(router.IsValid(session));
            });
            // The retrieved key arrives encrypted with the core's public certificate, so it has to
            // be decrypted with the private key before it can encrypt any messages.
            key.Decrypt(m_Clients.Certificate);

            // A unique temporary path, so the file's existence can only come from this run's
            // command.
            string marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            int result = -1;
            // The factory reads the key through a delegate, which returns the key decrypted above.
            Use<IProcessLauncherService>(new SecureCommunicationFactory(settings, () => key), launcher =>
                result = launcher.CreateProcessSync("", "", "/bin/sh", "-c \"echo ran > " + marker + "\""));

            Assert.Equal((int)ELaunchProcessResult.Success, result);
            Assert.True(File.Exists(marker));
            File.Delete(marker);
        }

        [Fact]
        public void UnsecureChannelCallCarriesActionSignature()
        {
            int result = -1;
            Use<IProcessLauncherService>(new UnsecureCommunicationFactory(new CommunicationFactorySettings()), launcher =>
                result = launcher.CreateProcessSync("", "", "/no/such/file", ""));

            // The call itself gets through the unsecure channel; the failure code comes from the
            // agent being unable to start the missing program.
            Assert.Equal((int)ELaunchProcessResult.CreateProcessError, result);
        }
    }
}
