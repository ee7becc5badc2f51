using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Linq;

using Obvilix.CoreWorkstation.MessageInfo;

namespace Obvilix.CoreWorkstation.Hosting
{
    /// <summary>
    /// Implements a WCF factory based on the scheme provided in a configuration
    /// </summary>
    internal class WcfFactory
    {
        private WcfServiceConfig Configuration
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes this factory
        /// </summary>
        /// <param name="configuration">
        /// The configuration to use for new bindings and endpoints
        /// </param>
        public WcfFactory(WcfServiceConfig configuration)
        {
            this.Configuration = configuration;
        }

        internal EndpointAddress GetServiceAddress(string serviceName)
        {
            return GetServiceEndpointAddress(WcfProvider.AddressScheme, serviceName);
        }

        /// <summary>
        /// Creates a channel factory using the configured WCF binding
        /// </summary>
        internal ChannelFactory<T> CreateChannelFactory<T>(Uri address)
        {
            try
            {
                // create binding and endpoint address
                Binding binding = Configuration.CreateBinding();
                // The client address is rebuilt from the last URI segment and the binding's
                // scheme, so only the service name carries over.
                EndpointAddress wcfAddress = ConvertIpcToWcfAddress(binding, address);

                // create the channel factory and return it after adding inspectors
                ChannelFactory<T> channelFactory = new ChannelFactory<T>(binding, wcfAddress);
                // Adds the message inspector so that calls from this factory go through the same
                // buffering path as the host, under the same size limit.
                channelFactory.Endpoint.Behaviors.Add(new IpcMessageInspectorBehaviour(Configuration.MaxBufferSize));
                return channelFactory;
            }
            catch (InvalidOperationException e)
            {
                // Only InvalidOperationException is wrapped. Any other exception reaches the
                // caller unchanged.
                throw new IPCCommunicationException(String.Format("Could not create channel factory for {0}", address), e);
            }
        }

        /// <summary>
        /// Creates a new service host instance given a context and service Info using the configured
        /// WCF bindings
        /// </summary>
        internal ServiceHost CreateServiceHost(WcfServiceInfo serviceInfo, IPCServiceContext context)
        {
            // Create binding and endpoint address
            Binding binding = Configuration.CreateBinding();
            EndpointAddress address = ConvertIpcToWcfAddress(binding, serviceInfo.Address);

            // create the service host
            ServiceHost serviceHost;
            // Instance may be a Type or an object, and each picks a different host constructor.
            if (serviceInfo.Instance is Type)
                serviceHost = new IPCServiceHost(context, (Type)serviceInfo.Instance);
            else
                serviceHost = new IPCServiceHost(context, serviceInfo.Instance);

            // add the service endpoint to the host        
            serviceHost.AddServiceEndpoint(serviceInfo.ContractType, binding, address.Uri);
            IPCMessageHeader header = new IPCMessageHeader(context);
            // Endpoints[0] is the endpoint added just above, since it is the only one at this
            // point. The header carries the context into each message.
            serviceHost.Description.Endpoints[0].Behaviors.Add(new IpcMessageInspectorBehaviour(Configuration.MaxBufferSize, header));
            // Configuration has to happen before Open, because WCF locks the description once the
            // host is opened.
            ConfigureServiceHost(serviceHost);

            // open the host
            serviceHost.Open();
            return serviceHost;
        }

        private void ConfigureServiceHost(ServiceHost host)
        {
            // set the service behaviour properties
            ServiceBehaviorAttribute behaviour = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            if (behaviour == null)
                throw new InvalidOperationException("Service did not supply a default behaviour");

            // Turning this off keeps calls from being marshalled onto the synchronization context
            // of the thread that opened the host.
            behaviour.UseSynchronizationContext = false;
            behaviour.IncludeExceptionDetailInFaults = Configuration.IncludeExceptionDetailsInFaults;
            behaviour.MaxItemsInObjectGraph = Configuration.MaxItemsInObjectGraph;

            // make sure the debug behaviour is in there
            ServiceDebugBehavior debugger = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            // Both this check and the behaviour check above only ever find behaviours that
            // ServiceHost adds by default, so failing either means the host was built in an
            // unusual way.
            if (debugger == null)
                throw new InvalidOperationException("Service did not have debug behaviour");

            debugger.IncludeExceptionDetailInFaults = Configuration.IncludeExceptionDetailsInFaults;

            // set the throttling restrictions
            ServiceThrottlingBehavior throttler = host.Description.Behaviors.Find<ServiceThrottlingBehavior>();

            // if the service does not have this ahead of time, add it
            if (throttler == null)
            {
                // create a new throttle
                throttler = new ServiceThrottlingBehavior();
                host.Description.Behaviors.Add(throttler);
            }
            throttler.MaxConcurrentCalls = Configuration.MaxConcurrentCalls;
            throttler.MaxConcurrentInstances = Configuration.MaxConcurrentInstances;
            throttler.MaxConcurrentSessions = Configuration.MaxConcurrentSessions;
        }

        /// <summary>
        /// Converts the IPC uri back into a WCF formatted address
        /// </summary>
        private EndpointAddress ConvertIpcToWcfAddress(Binding binding, Uri ipcAddress)
        {
            // For example, a URI ending in /FileManager maps to
            // <scheme>://localhost/Obvilix/WorkstationServices/FileManager.
            return GetServiceEndpointAddress(binding.Scheme, ipcAddress.Segments.Last());
        }

        private EndpointAddress GetServiceEndpointAddress(string scheme, string serviceName)
        {
            return new EndpointAddress(String.Format("{0}://{1}/{2}/{3}",scheme,"localhost","Obvilix/WorkstationServices",serviceName));
        }
    }
}
