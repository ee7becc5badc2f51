/*
 * Entry point. It registers a last-chance logger for unhandled exceptions, applies
 * SetCoreRecovery(10) to a controller for the CaldeTix service name, and hands the service to
 * ServiceBase.Run, which blocks until the service stops.
 */
using Obvilix.Console.Common;
using Obvilix.Server.Common;
using System;
using System.ServiceProcess;

namespace Obvilix.Server
{
    internal static class Program
    {
        private static void Main()
        {
            // Add managed handler for logging unhandled exception before application shuts down
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(HandleUnhandledException);

            CaldeTix service = new CaldeTix();
            ServiceController sc = new ServiceController(service.ServiceName);
            sc.SetCoreRecovery(10);
            ServiceBase.Run(service);
        }

        private static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // A thrown object that is not an Exception is not logged.
            Exception e = args.ExceptionObject as Exception;
            if (e != null)
            {
                Tracing tracer = new Tracing("CoreServer", "CoreService");
                tracer.Error("Unhandled exception in CoreService, application is shutting down.", e);
            }
        }
    }
}
