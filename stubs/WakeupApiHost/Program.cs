// Stand-in for IIS's part in the Wakeup API: IIS serves WakeupApiService.svc of the "/WakeupApi"
// application of the server's web site, as WakeupApiServiceManager configures it (kept here by the
// Microsoft.Web.Administration stand-in). This creates the real WakeupApiService at that site's port
// and application path and serves it until the process is stopped (Ctrl-C or kill):
//   cd bin && MONO_IOMAP=all mono WakeupApiHost.exe
// Mono has no dual http channel for the duplex contract, so it listens on net.tcp. Where the site has
// no WakeupApi application yet (on Windows the console's set-up has the server make it), it is made
// here through WakeupApiServiceManager on the web console's port.
using System;
using System.ServiceModel;
using System.Threading;
using Microsoft.Web.Administration;
using Obvilix.Server.Common;
using Obvilix.WakeupApi.WakeupApi;
using Obvilix.WakeupApi.WakeupApiContract;
using Obvilix.WakeupApiManager;

namespace Obvilix.Stubs.WakeupApiHost
{
  static class Program
  {
    static int Main()
    {
      Site site = new ServerManager().Sites[ServerConfig.Instance.WebConsole.SiteName];
      if (site == null || site.Applications["/WakeupApi"] == null)
      {
        new WakeupApiServiceManager(ServerConfig.Instance.WebConsole.WebWolConsole.PortNumber).ConfigureWebService();
        site = new ServerManager().Sites[ServerConfig.Instance.WebConsole.SiteName];
      }
      Application application = site.Applications["/WakeupApi"];
      if (!application.EnabledProtocols.Contains("http"))
      {
        System.Console.WriteLine("The WakeupApi application of the web site is disabled.");
        return 1;
      }
      string address = "net.tcp://" + ServerConfig.Instance.HostName + ":" + site.Bindings[0].BindingInformation.Split(':')[1] + application.Path + "/WakeupApiService.svc";
      using (var host = new ServiceHost(new WakeupApiService(), new Uri(address)))
      {
        host.AddServiceEndpoint(typeof(IWakeupApi), new NetTcpBinding(SecurityMode.None), "");
        host.Open();
        System.Console.WriteLine("WakeupApiService listens on " + address);
        Thread.Sleep(Timeout.Infinite);
      }
      return 0;
    }
  }
}
