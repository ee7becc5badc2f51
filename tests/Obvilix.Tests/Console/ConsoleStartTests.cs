/*
 * Starts the console in the test process and checks three things. The core loadin is loaded first.
 * Connecting to a core status service whose server has no certificate fails with
 * ServerNotConfiguredException, both through the console and through the snap-in. The core
 * privilege check follows the roles that the role service returns for the logged-in user. Real WCF
 * hosts on free loopback ports serve the status, role and membership services, and StartConsole is
 * the shared start: it sets up the process-wide resource manager once, gives the console a created
 * control, and loads the loadins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Windows.Forms;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Server.Common;
using Obvilix.Server.Core;
using Xunit;
using WcfServiceHost = Obvilix.Server.Core.WcfServiceHost;

namespace Obvilix.Tests.Console
{
    public class ConsoleStartTests
    {
        static MultiServerConsole StartConsole()
        {
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
            // CreateControl makes the control's window handle now, so the console is handed a
            // control that already has one.
            var window = new Control();
            window.CreateControl();
            var console = new MultiServerConsole(window);
            // Loadins are loaded here, so every test that calls this helper finds LoadinManager
            // already filled.
            console.LoadLoadins();
            return console;
        }

        [Fact]
        public void ConsoleLoadsTheCoreLoadinFromCoreLoadinDllFirst()
        {
            var console = StartConsole();

            var core = Assert.IsType<ObvilixCoreLoadin>(console.LoadinManager.CoreLoadin);
            // The core loadin has to be at index 0 of the loadin list, not merely present in it.
            Assert.Same(core, console.LoadinManager.Loadins[0]);
            Assert.True(core.HelpContexts.Validate());
            Assert.IsType<CoreLoadinConsoleConfiguration>(core.ConsoleConfiguration);
            Assert.True(console.HasLoadin(core.ProductInfo.ProductId));
        }

        [Fact]
        public void ConsoleFindsTheStatusOfTheUnconfiguredServerAndReportsItNotConfigured()
        {
            // Binding to port 0 lets the operating system pick a free port; the listener is
            // stopped at once so the WCF host can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The host-factory lambda returns an empty array; the status service is added
            // separately through MakeUnsecureServiceHost.
            var tcpServices = new WcfServiceHost("127.0.0.1:" + port, null, new Tracing("CoreServer", "Tests"), factory => new ServiceHost[0]);
            var status = new CoreStatusServer(() => new List<LoadinInfo>());
            ServiceHost host = tcpServices.MakeUnsecureServiceHost("CoreStatus.svc", status);
            host.Open();
            try
            {
                var console = StartConsole();
                var client = new ConsoleServiceClient(console, "127.0.0.1:" + port);

                // Connect has to throw rather than return, and afterwards the client stays
                // disconnected and is not counted among the console's core clients.
                var e = Assert.Throws<ServerNotConfiguredException>(() => console.Connect(client, new CoreServiceConnectStatus()));

                // Product version 4.50 reads as 4.5.0, above the 3.31 from which the code checks
                // configuration first; the fresh server has no certificate yet.
                Assert.Equal(string.Format(ConsoleResourceMgr.GetString("tag_sncex_ServerCertificateNotConfigured"), "127.0.0.1:" + port), e.Message);
                Assert.False(client.Connected);
                Assert.Empty(console.GetAllCoreClients());

                // The snap-in start makes the same attempt and reports it in a message box.
                var snapIn = new ObvilixSnapIn { ServerName = "127.0.0.1:" + port };
                var boxes = new List<string>();
                // The snap-in shows a modal message box that would block Initialize; this WinForms
                // timer keeps ticking inside the box's message loop, then records each open form's
                // title and closes the form.
                var closer = new Timer { Interval = 100 };
                closer.Tick += (s, a) =>
                {
                    foreach (Form box in new List<Form>(Application.OpenForms.Cast<Form>()))
                    {
                        boxes.Add(box.Text);
                        box.Close();
                    }
                };
                closer.Start();
                snapIn.Initialize();
                closer.Stop();
                // Exactly one form has to be closed, and it has to be the error box.
                Assert.Equal(new[] { ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle") }, boxes);
                Assert.False(snapIn.Client.Connected);
                Assert.IsType<ObvilixCoreLoadin>(snapIn.Host.LoadinManager.CoreLoadin);
            }
            finally
            {
                host.Close();
                tcpServices.Shutdown();
            }
        }

        // The server's role and membership services with the users' roles and the logged-in user
        // given by the test (their ASP.NET providers need SQL Server).
        class ServerRoles : RoleManager, IRoleManagerBase
        {
            /// <summary>
            /// Maps a user name to its role strings; asking for a user who was never added makes
            /// the dictionary indexer throw KeyNotFoundException.
            /// </summary>
            public readonly Dictionary<string, string[]> OfUser = new Dictionary<string, string[]>();
            /// <summary>
            /// The method hides the base one with new; because the class lists IRoleManagerBase
            /// again, the interface maps to this version, so calls made through the service
            /// contract reach it.
            /// </summary>
            public new string[] GetRolesForUser(string userName) => OfUser[userName];
        }

        class ServerMembership : MembershipManager, IMembershipManager
        {
            /// <summary>
            /// Read on every GetLoggedInServiceUserName call, so the test can switch users between
            /// privilege checks.
            /// </summary>
            public string LoggedIn;
            public new string GetLoggedInServiceUserName() => LoggedIn;
        }

        // The console's client on the plain net.tcp binding (Mono lacks WCF message security), with
        // what its Connect would give it: its event client, the console's loadins and its role and
        // membership proxies. Each service has a port of its own: Mono's net.tcp listens once per port.
        class PlainClient : ConsoleServiceClient
        {
            /// <summary>
            /// Maps a service name, such as RoleManager.svc, to the port its host listens on; Serve
            /// fills it.
            /// </summary>
            readonly Dictionary<string, int> m_Ports;

            public PlainClient(MultiServerConsole console, Dictionary<string, int> ports) : base(console, "127.0.0.1")
            {
                m_Ports = ports;
                Set("EventService", new EventServiceClient(this));
                Set("LoadinManager", console.LoadinManager);
                // m_Ports is assigned before these proxy factory calls, so any address lookup they
                // make through the GetAddress override finds its port.
                Set("m_MembershipManagerProxy", CreateMembershipManagerProxy());
                Set("m_RoleManagerProxy", CreateRoleManagerProxy());
            }

            /// <summary>
            /// Every contract gets the non-secure binding, which matches hosts made by
            /// MakeUnsecureServiceHost.
            /// </summary>
            protected override System.ServiceModel.Channels.Binding GetBinding(Type contractType) => GetNonSecureBinding();

            /// <summary>
            /// Keeps the base address and swaps in the service's own port; an objectName missing
            /// from m_Ports throws KeyNotFoundException.
            /// </summary>
            protected override Uri GetAddress(string objectName, System.ServiceModel.Channels.Binding binding) =>
                new UriBuilder(base.GetAddress(objectName, binding)) { Port = m_Ports[objectName] }.Uri;

            /// <summary>
            /// Sets a CoreServiceClient member by name, public or not, trying a property first and
            /// then a field; a name that matches neither ends in an exception.
            /// </summary>
            void Set(string member, object value)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                // The lookup is made on CoreServiceClient rather than on this type, because
                // non-public members declared on a base class are not found through a derived
                // type.
                PropertyInfo property = typeof(CoreServiceClient).GetProperty(member, flags);
                if (property != null) property.SetValue(this, value);
                else typeof(CoreServiceClient).GetField(member, flags).SetValue(this, value);
            }
        }

        /// <summary>
        /// Opens one unsecured WCF host for a service on a fresh loopback port and records that
        /// port under the service name.
        /// </summary>
        static ServiceHost Serve<T>(string name, T service, Dictionary<string, int> ports)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ports[name] = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var tcpServices = new WcfServiceHost("127.0.0.1:" + ports[name], null, new Tracing("CoreServer", "Tests"), factory => new ServiceHost[0]);
            ServiceHost host = tcpServices.MakeUnsecureServiceHost(name, service);
            // Only the WcfServiceHost wrapper is shut down here; the returned ServiceHost is
            // opened below and later closed by the caller.
            tcpServices.Shutdown();
            host.Open();
            return host;
        }

        [Fact]
        public void CoreAdministratorsMayEditServerPropertiesAndUsersWithoutACoreRoleMayNot()
        {
            var roles = new ServerRoles();
            // The admin entry names the Administrator role under one product id and the operator
            // entry under another; the asserts expect only the first to grant the core privilege.
            roles.OfUser["admin"] = new[] { "{b6267655-c0de-4057-b801-f9ff8612a9c9}:Administrator" };
            roles.OfUser["operator"] = new[] { "93b64489-596e-4822-9c53-c072becb3085:Administrator" }; // PowerSave's administrators
            var membership = new ServerMembership();
            var ports = new Dictionary<string, int>();
            var hosts = new[] { Serve("RoleManager.svc", roles, ports), Serve("MembershipManager.svc", membership, ports) };
            try
            {
                var console = StartConsole();
                // Each call sets the logged-in user and builds a new client, so the two checks
                // share no state kept on a client.
                Func<string, bool> mayEditServer = user =>
                {
                    membership.LoggedIn = user;
                    return new PlainClient(console, ports).DoesCurrentUserHaveCorePrivilege("canEditPropertiesServer");
                };

                Assert.True(mayEditServer("admin"));
                Assert.False(mayEditServer("operator"));
            }
            finally
            {
                foreach (ServiceHost host in hosts) host.Close();
            }
        }
    }
}
