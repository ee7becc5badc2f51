using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Windows.Forms;
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Server.Common;
using Obvilix.Server.Core;
using Xunit;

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
            var window = new Control();
            window.CreateControl();
            var console = new MultiServerConsole(window);
            console.LoadLoadins();
            return console;
        }

        [Fact]
        public void ConsoleLoadsTheCoreLoadinFromCoreLoadinDllFirst()
        {
            var console = StartConsole();

            var core = Assert.IsType<ObvilixCoreLoadin>(console.LoadinManager.CoreLoadin);
            Assert.Same(core, console.LoadinManager.Loadins[0]);
            Assert.True(core.HelpContexts.Validate());
            Assert.IsType<CoreLoadinConsoleConfiguration>(core.ConsoleConfiguration);
            Assert.True(console.HasLoadin(core.ProductInfo.ProductId));
        }

        [Fact]
        public void ConsoleFindsTheStatusOfTheUnconfiguredServerAndReportsItNotConfigured()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var tcpServices = new WcfServiceHost("127.0.0.1:" + port, null, new Tracing("CoreServer", "Tests"), factory => new ServiceHost[0]);
            var status = new CoreStatusServer(() => new List<LoadinInfo>());
            ServiceHost host = tcpServices.MakeUnsecureServiceHost("CoreStatus.svc", status);
            host.Open();
            try
            {
                var console = StartConsole();
                var client = new ConsoleServiceClient(console, "127.0.0.1:" + port);

                var e = Assert.Throws<ServerNotConfiguredException>(() => console.Connect(client, new CoreServiceConnectStatus()));

                // Product version 4.50 reads as 4.5.0, above the 3.31 from which the code checks
                // configuration first; the fresh server has no certificate yet.
                Assert.Equal(string.Format(ConsoleResourceMgr.GetString("tag_sncex_ServerCertificateNotConfigured"), "127.0.0.1:" + port), e.Message);
                Assert.False(client.Connected);
                Assert.Empty(console.GetAllCoreClients());

                // The snap-in start makes the same attempt and reports it in a message box.
                var snapIn = new ObvilixSnapIn { ServerName = "127.0.0.1:" + port };
                var boxes = new List<string>();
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
    }
}
