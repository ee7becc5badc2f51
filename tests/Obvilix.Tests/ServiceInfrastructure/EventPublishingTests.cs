/*
 * Checks that a service hosted through TestFactory publishes its events to that factory only while
 * the host's instance provider holds the instance. PublisherService raises OnEvent with a
 * ServerEventInfo that carries the changed value. The test takes the instance straight from the
 * dispatcher's IInstanceProvider rather than over a channel, calls Change, then releases the
 * instance to see events stop and Dispose run.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using Obvilix.Common.ServiceInfrastructure;
using Xunit;

namespace Obvilix.Tests.ServiceInfrastructure
{
    [ServiceContract(Namespace = "Obvilix.Tests")]
    public interface IPublisherContract
    {
        [OperationContract]
        void Change(string value);
    }

    public class PublisherService : IPublisherContract, IEventPublisher, IDisposable
    {
        public event Action<object, PublishedEventArgs> OnEvent;
        /// <summary>
        /// Set by Dispose so the test can see that releasing the instance disposed it.
        /// </summary>
        public bool Disposed;

        public void Change(string value)
        {
            var info = new ServerEventInfo();
            info["value"] = value;
            // The null-conditional invoke lets Change run when nothing is subscribed to OnEvent.
            OnEvent?.Invoke(this, new PublishedEventArgs("Publisher", info));
        }

        public void Dispose() { Disposed = true; }
    }

    public class EventPublishingTests
    {
        [Fact]
        public void EventPublishedByHostedServiceReachesItsFactoryUntilReleased()
        {
            var factory = new TestFactory(null);
            ServiceHost host = factory.MakeServiceHost<PublisherService>("Publisher.svc");
            host.Open();
            try
            {
                // Uses the first endpoint of the first channel dispatcher to reach the instance
                // provider, so an instance can be created and released without any client.
                var dispatcher = (ChannelDispatcher)host.ChannelDispatchers[0];
                IInstanceProvider provider = dispatcher.Endpoints[0].DispatchRuntime.InstanceProvider;
                var context = new InstanceContext(host);
                var service = (PublisherService)provider.GetInstance(context);

                service.Change("first");
                PublishedEventArgs args = Assert.Single(factory.Received);
                Assert.Equal("Publisher", args.Name);
                Assert.Equal("first", args.Details.Get<string>("value"));

                // After release, the second Change must add nothing to Received, and the instance
                // must have been disposed.
                provider.ReleaseInstance(context, service);
                service.Change("second");
                Assert.Single(factory.Received);
                Assert.True(service.Disposed);
            }
            finally
            {
                host.Abort();
            }
        }
    }
}
