// Stand-in for the Windows service control manager, which starts the CaldeTix service (the
// Obvilix core server). Run it under Debian's mono-service, which calls the service's OnStart and,
// on SIGTERM or SIGINT, its OnStop:
//   cd bin && MONO_IOMAP=all mono-service --no-daemon ServerServiceStart.exe
// ObvilixServer.exe's own Main first sets the service's recovery options in the service control
// manager, which does not exist here; this start does only what the service host does.
using System.ServiceProcess;
using Obvilix.Server;

namespace Obvilix.Stubs.ServerServiceStart
{
  static class Program
  {
    static void Main()
    {
      ServiceBase.Run(new CaldeTix());
    }
  }
}
