/*
 * Remote call state whose channel factory comes from the one-way non-secure client factory; lazy
 * creation and channel closing are inherited unchanged.
 */
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure
{
    public class NonSecureRemoteCallState<I> : RemoteCallState<I>
    {
        public NonSecureRemoteCallState(WcfObjectFactory wcfServiceFactory, string serviceName) : base(wcfServiceFactory, serviceName) { }

        protected override ChannelFactory<I> MakeChannelFactory()
        {
            return ServiceFactory.GetOneWayNonSecureClientFactory<I>(ServiceName);
        }
    }
}
