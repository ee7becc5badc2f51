using System;
using System.Linq;
using System.ServiceModel;
using Microsoft.Web.Administration;
using Obvilix.Server.Common;
using Obvilix.WakeupApi.WakeupApi;
using Obvilix.WakeupApi.WakeupApiContract;
using Obvilix.WakeupApiManager;
using Xunit;

namespace Obvilix.Tests.WakeupApi
{
    public class WakeupApiServiceTests
    {
        class Callback : IWakeupApiCallback
        {
            public void OnOpenWolResult(bool succeeded, string statusMessage)
            {
            }
        }

        [Fact]
        public void ServiceHostedWhereTheManagerPutsItAnswersALookup()
        {
            const int port = 7758;
            var manager = new WakeupApiServiceManager(port);
            Assert.Equal(0, manager.ConfigureWebService().ExeErrCode);
            Assert.True(manager.EnableWakeupApiService(true));

            // IIS would serve WakeupApiService.svc of the site's WakeupApi application on the site's http
            // binding; Mono has no dual http channel, so the duplex contract goes over net.tcp at that port and path.
            Site site = new ServerManager().Sites[ServerConfig.Instance.WebConsole.SiteName];
            Application application = site.Applications["/WakeupApi"];
            Assert.Equal("http", application.EnabledProtocols);
            string address = "net.tcp://localhost:" + site.Bindings.First().BindingInformation.Split(':')[1] + application.Path + "/WakeupApiService.svc";

            using (var host = new ServiceHost(new WakeupApiService(), new Uri(address)))
            {
                host.AddServiceEndpoint(typeof(IWakeupApi), new NetTcpBinding(SecurityMode.None), "");
                host.Open();
                var factory = new DuplexChannelFactory<IWakeupApi>(new InstanceContext(new Callback()), new NetTcpBinding(SecurityMode.None), address);
                IWakeupApi client = factory.CreateChannel();
                // The groups manager always holds its root group.
                Assert.Contains("Managed Workstations", client.GetWorkstationGroups());
                factory.Close();
            }
        }
    }
}
