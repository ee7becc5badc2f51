/*
 * A WCF ServiceHost that also carries the IPC context it was created for, so the host's address
 * can be read back from that context.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

namespace Obvilix.CoreWorkstation.Hosting
{
    internal class IPCServiceHost : ServiceHost
    {
        public IPCServiceContext Context
        {
            get;
            private set;
        }

        public Uri Address
        {
            get
            {
                // Needs a non-null Context with ServiceInfo, or this getter throws.
                return Context.ServiceInfo.Address;
            }
        }

        /// <summary>
        /// With a Type, WCF creates the service instances itself.
        /// </summary>
        public IPCServiceHost(IPCServiceContext context, Type instance, params Uri[] baseAddresses)
            :base(instance, baseAddresses)
        {
            this.Context = context;
        }

        /// <summary>
        /// With an object, WCF hosts that single existing instance for every call.
        /// </summary>
        public IPCServiceHost(IPCServiceContext context, Object instance, params Uri[] baseAddresses)
            : base(instance, baseAddresses)
        {
            this.Context = context;
        }
    }
}
