// Stand-in for the Windows service control manager, which starts the "Obvilix Core 3 Event
// Receiver" service. Run it under Debian's mono-service, which calls the service's OnStart and,
// on SIGTERM or SIGINT, its OnStop:
//   cd bin && MONO_IOMAP=all mono-service --no-daemon EventReceiverServiceStart.exe
// EventReceiver.exe's own Main first sets the service's recovery options in the service control
// manager and opens the Windows firewall, neither of which exists here; this start does only what
// the service host does.
using System.ServiceProcess;
using Obvilix.Console.EventReceiver;

namespace Obvilix.Stubs.EventReceiverServiceStart
{
  static class Program
  {
    static void Main()
    {
      ServiceBase.Run(new EventReceiverWcfHost());
    }
  }
}
