/*
 * Reads the core's status through the "CoreStatus.svc" endpoint, using a non-secure remote call
 * state. Retrieve lets exceptions reach the caller. Status returns a default CoreStatus when the
 * call fails.
 */
using System;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Client proxy to the core status service
    /// </summary>
    public class CoreStatusProxyClient : WcfClient<ICoreStatusContract>
    {
        // *************************************************************************
        // Constructors
        // *************************************************************************

        // -------------------------------------------------------------------------
        public CoreStatusProxyClient(CoreServiceClient coreClient)
            : base(coreClient, "CoreStatus.svc")
        {
            // Replaces the call state with a NonSecureRemoteCallState for the same endpoint, so
            // status requests go through that non-secure call path.
            RCState = new NonSecureRemoteCallState<ICoreStatusContract>(coreClient, "CoreStatus.svc");
        }

        // *************************************************************************
        // Public Interface
        // *************************************************************************

        // -------------------------------------------------------------------------
        public CoreStatus Retrieve()
        {
            // Throws<Exception> passes failures to the caller instead of turning them into a
            // default value.
            return RemoteCall(service => service.Retrieve()).Throws<Exception>().Execute();
        }

        // -------------------------------------------------------------------------
        public CoreStatus Status
        {
            get
            {
                // A failed call returns a new, default CoreStatus.
                return RemoteCall(service => service.Retrieve()).OnError(() => new CoreStatus()).Execute();
            }
        }
    }
}
