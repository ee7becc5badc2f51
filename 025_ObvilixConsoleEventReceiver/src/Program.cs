using System;
using System.ServiceProcess;
using Obvilix.Console.Common;
using Obvilix.Console.EventReceiverWebService;
using Obvilix.Common.FirewallConfig;
using Obvilix.Server.Common;


namespace Obvilix.Console.EventReceiver
{
  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static void Main()
    {
      //Create the EventReceiverHost, but no need to dispose at the _end_ of Main() because the program
      //will exit right after it runs.
      EventReceiverWcfHost erh = new EventReceiverWcfHost();

      //set woindws recovery options to restart the service after 10 seconds if it fails.
      ServiceController svcController = new ServiceController(erh.ServiceName);
      svcController.SetCoreRecovery(10);

      // ServiceBase.Run blocks until the service stops, so the port stays open for the whole run
      // and is closed only after it returns.
      OpenFirewall();
      ServiceBase.Run(erh);
      CloseFirewall();
    }

    private static void OpenFirewall()
    {
      Tracing tracer = new Tracing("CoreConsole", "EventReceiverWcfHost");

      // No fallback port here: if the configuration cannot be read, the exception ends Main before
      // the service runs.
      int port = Obvilix.Server.Common.ServerConfig.Instance.SoapComm.EventReceiverPort;
      tracer.Trace(string.Format("In EventReceiver.Program.OpenFirewall(): Opening firewall port for Core Event Receiver (Port {0})", port));

      uint result = FirewallConfigWrapper.OpenFirewallPort_Console(port);

      // A nonzero result is failure; it is only traced and startup continues.
      if (0 != result)
      {
        tracer.Trace(string.Format("In EventReceiver.Program.OpenFirewall(): Failed to open firewall port {0} .", port));
      }
      else
      {
        tracer.Trace(string.Format("In EventReceiver.Program.OpenFirewall(): Firewall port {0} has been successfully opened. ", port));
      }
    }

    private static void CloseFirewall()
    {
      Tracing tracer = new Tracing("CoreConsole", "EventReceiverWcfHost");

      int port = Obvilix.Server.Common.ServerConfig.Instance.SoapComm.EventReceiverPort;
      tracer.Trace(string.Format("In EventReceiver.Program.CloseFirewall(): Closing firewall port for Core Event Receiver (Port {0})", port));

      uint result = FirewallConfigWrapper.CloseFirewallPort_Console(port);

      if (0 != result)
      {
        tracer.Trace(string.Format("In EventReceiver.Program.CloseFirewall(): Failed to close firewall port {0} .", port));
      }
      else
      {
        tracer.Trace(string.Format("In EventReceiver.Program.CloseFirewall(): Firewall port {0} has been successfully close. ", port));
      }
    }
  }
}
