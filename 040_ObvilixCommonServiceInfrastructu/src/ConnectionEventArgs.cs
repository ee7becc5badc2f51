/*
 * Connection event data; only a Faulted raise fills ErrorCode and Exception, while Opened and
 * Closed leave them at their defaults.
 */
using System;

namespace Obvilix.Common.ServiceInfrastructure
{
    public enum EConnectionError
    {
        CallbackFault,
        ContractFault,
        eHeartbeatFailure
    }

    public class ConnectionEventArgs : EventArgs
    {
        public EConnectionError ErrorCode { get; set; }

        public Exception Exception { get; set; }
    }
}
