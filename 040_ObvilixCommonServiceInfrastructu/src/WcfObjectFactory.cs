using CommonTypes.CommonEntities;
using Obvilix.Server.Common;
using System;
using System.Reflection;
using System.ServiceModel.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Xml;

namespace Obvilix.Common.ServiceInfrastructure
{
    public delegate void ConnectionChangedDelegate(object sender, ConnectionEventArgs args);

    /// <summary>
    /// Base for server and client WCF plumbing; subclasses set the limits and timeouts below before
    /// any binding or host is built, since every binding but the unsecured client's copies them at
    /// build time.
    /// </summary>
    public class WcfObjectFactory
    {
        /// <summary>
        /// Set to v3.0 by the constructor and used as a path segment in every address, so both ends
        /// must agree on it.
        /// </summary>
        private readonly String m_FactoryVersion;

        /// <summary>
        /// Limits that subclasses set; left unset they stay at 0 or TimeSpan.Zero and are copied
        /// that way by ConfigureTCPBinding and ApplyServiceBehaviours.
        /// </summary>
        protected Boolean IncludeExceptionDetailsInFaults { get; set; }
        protected Int32 MaxConcurrentCalls { get; set; }
        protected Int32 MaxConcurrentInstances { get; set; }
        protected Int32 MaxConcurrentSessions { get; set; }
        protected Int32 MaxBufferSize { get; set; }
        protected Int32 MaxBufferPoolSize { get; set; }
        protected Int32 MaxReceivedMessageSize { get; set; }
        protected TimeSpan SendTimeout { get; set; }
        protected TimeSpan ReceiveTimeout { get; set; }
        protected Int32 MaxItemsInObjectGraph { get; set; }
        /// <summary>
        /// Created with framework defaults in the constructor; ConfigureTCPBinding copies its five
        /// fields into each binding's own quotas object, not the object itself.
        /// </summary>
        protected XmlDictionaryReaderQuotas ReaderQuotas { get; set; }

        private String m_RemoteHost;

        /// <summary>
        /// Read by GetAddress each time, so a change affects only bindings, factories and hosts
        /// built afterwards.
        /// </summary>
        public String RemoteHost
        {
            get { return m_RemoteHost; }
            protected set { m_RemoteHost = value; }
        }

        /// <summary>
        /// Connected starts true before any channel opens; only GenerateClosedEvent and
        /// GenerateFaultedEvent clear it here.
        /// </summary>
        protected WcfObjectFactory(String remoteHostAddress)
        {
            Connected = true;

            m_Credentials = new WcfClientCredentials();

            m_RemoteHost = remoteHostAddress;

            m_FactoryVersion = "v3.0";

            ReaderQuotas = new XmlDictionaryReaderQuotas();
        }

        public Boolean Connected { get; protected set; }

        /// <summary>
        /// Created empty; GetOneWayClientFactory reads its certificate name, user name and password
        /// on each call, so set them before building a secure client factory.
        /// </summary>
        private WcfClientCredentials m_Credentials;

        public WcfClientCredentials Credentials
        {
            get { return m_Credentials; }
        }

        /// <summary>
        /// Events published by the server's services; a factory has no event client of its own,
        /// so only client factories that poll the event service supply one.
        /// </summary>
        public virtual IEventClient ServiceEvents
        {
            get { return null; }
        }

        /// <summary>
        /// Raised only through the Generate methods below, on the raising thread, with handlers run
        /// synchronously.
        /// </summary>
        public event ConnectionChangedDelegate Opened;
        public event ConnectionChangedDelegate Faulted;
        public event ConnectionChangedDelegate Closed;

        /// <summary>
        /// Plain TCP with no security and no credentials; the address uses the net.tcp scheme of
        /// the unsecured binding. The binding keeps the framework defaults, because a console
        /// reads the server's limits through it before it has any of its own.
        /// </summary>
        internal virtual ChannelFactory<T> GetOneWayNonSecureClientFactory<T>(String objectName)
        {
            var nonSecureBinding = GetNonSecureBinding();
            var endpointAddress = new EndpointAddress(GetAddress(objectName, nonSecureBinding));
            var factory = new ChannelFactory<T>(nonSecureBinding, endpointAddress);

            // Raises every operation's serializer MaxItemsInObjectGraph to Int32.MaxValue on the
            // client side.
            ConfigureClientEndPoint(factory.Endpoint);

            return factory;
        }

        internal virtual ChannelFactory<T> GetOneWayClientFactory<T>(String objectName)
        {
            // The security mode comes from the contract T, so streaming and non-streaming
            // contracts get different bindings.
            Binding binding = GetBinding(typeof(T));

            // The DNS identity must match the name on the server's certificate, otherwise the
            // client rejects the service during the message-security handshake.
            var endpoint  = EndpointIdentity.CreateDnsIdentity(Credentials.CertificateName);
            var address = new EndpointAddress(GetAddress(objectName, binding), endpoint);

            var factory = new ChannelFactory<T>(binding, address);

            // The server certificate is accepted if it is in the trusted people store or chains to
            // a trusted root.
            factory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.PeerOrChainTrust;
            // Sent as message credentials, because GetBinding sets the message client credential
            // type to UserName in both of its branches.
            factory.Credentials.UserName.UserName = Credentials.UserName;
            factory.Credentials.UserName.Password = Credentials.Password;

            ConfigureClientEndPoint(factory.Endpoint);

            return factory;
        }

        /// <summary>
        /// T must implement a service contract, otherwise GetServiceContract throws
        /// InvalidOperationException. WcfServiceHost keeps the type so MakeInstance can build
        /// instances with its parameterless constructor.
        /// </summary>
        public virtual ServiceHost MakeServiceHost<T>(String objectName)
        {
            Type poco = typeof(T);
            Type contractType = GetServiceContract(poco);

            var host = new WcfServiceHost(poco);

            ConfigureServiceHost(host, contractType, objectName);

            return host;

        }

        /// <summary>
        /// All calls go to the one instance given; WCF requires such a service to use
        /// InstanceContextMode.Single, or opening the host fails.
        /// </summary>
        public virtual ServiceHost MakeServiceHost<T>(string objectName, T singletonInstance)
        {
            Type poco = typeof(T);

            Type contractType = GetServiceContract(poco);

            var host = new WcfServiceHost(singletonInstance);

            ConfigureServiceHost(host, contractType, objectName);

            return host;
        }

        /// <summary>
        /// Unlike the secure hosts, this adds no instance provider and no SecurityBehavior, and it
        /// leaves calls, instances and sessions unthrottled.
        /// </summary>
        public virtual ServiceHost MakeUnsecureServiceHost<T>(string objectName, T singletonInstance)
        {
            Type poco = typeof(T);

            Type contractType = GetServiceContract(poco);

            // A plain ServiceHost with WebHttpBehavior on the web endpoint only: Mono's
            // WebServiceHost puts that behaviour on the net.tcp endpoint too and fails to open.
            var host = new ServiceHost(singletonInstance);

            // Carries the configured limits but keeps SecurityMode.None, so callers send no
            // credentials.
            var binding = GetNonSecureBinding();
            ConfigureTCPBinding(binding);
            var address = GetAddress(objectName, binding);
            host.AddServiceEndpoint(contractType, binding, address);

            // The web endpoint's URL comes whole from configuration, not from GetAddress, so it
            // need not follow the ObvilixService path.
            if (ServerConfig.Instance.EnableCoreStatusWebPage)
            {
                var webhttpbinding = new WebHttpBinding(WebHttpSecurityMode.None);
                address = new Uri(ServerConfig.Instance.CoreStatusWebPageURL);
                host.AddServiceEndpoint(contractType, webhttpbinding, address).Behaviors.Add(new WebHttpBehavior());
            }
            // Runs after both endpoints are added, so its endpoint loop reaches the web endpoint
            // too.
            ApplyServiceBehaviours(host);
            var throttleBehaviour = host.Description.Behaviors.Find<ServiceThrottlingBehavior>();
            if(throttleBehaviour == null)
            {
                throttleBehaviour = new ServiceThrottlingBehavior();
                host.Description.Behaviors.Add(throttleBehaviour);
            }
            // Overwrites the limits that ApplyServiceBehaviours just copied from the properties,
            // so this host is unthrottled whatever a subclass set; calling them in the other order
            // would bring the limits back.
            throttleBehaviour.MaxConcurrentCalls = Int32.MaxValue;
            throttleBehaviour.MaxConcurrentInstances = Int32.MaxValue;
            throttleBehaviour.MaxConcurrentSessions = Int32.MaxValue;

            return host;
        }

        /// <summary>
        /// The endpoint is added before ApplyServiceBehaviours runs, because that method adjusts
        /// only the endpoints present when it is called.
        /// </summary>
        protected virtual void ConfigureServiceHost(ServiceHost host, Type contractType, String objectName)
        {
            Binding binding = GetBinding(contractType);

            Uri address = GetAddress(objectName, binding);

            host.AddServiceEndpoint(contractType, binding, address);

            ApplyServiceBehaviours(host);

            AddInstanceProvider(host);

            var securityBehavior = new SecurityBehavior(host);
            host.Description.Behaviors.Add(securityBehavior);
        }

        protected void AddInstanceProvider(ServiceHost host)
        {
            var instanceBehaviour = new InstanceProviderBehaviorAttribute(this);

            host.Description.Behaviors.Add(instanceBehaviour);
        }

        /// <summary>
        /// Throws ConsoleException if either of the two behaviours is missing; a missing throttling
        /// behaviour is created instead.
        /// </summary>
        protected void ApplyServiceBehaviours(ServiceHost host)
        {
            ServiceBehaviorAttribute serviceBehaviour = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();

            if (serviceBehaviour == null)
            {
                throw new Console.Common.ConsoleException("Service did not supply a default behaviour");
            }

            // Calls are dispatched on pool threads rather than through the synchronization context
            // of the thread that opened the host, such as a UI thread.
            serviceBehaviour.UseSynchronizationContext = false;
            serviceBehaviour.IncludeExceptionDetailInFaults = IncludeExceptionDetailsInFaults;
            serviceBehaviour.MaxItemsInObjectGraph = MaxItemsInObjectGraph;

            ServiceDebugBehavior debugBehavior = host.Description.Behaviors.Find<ServiceDebugBehavior>();

            if (debugBehavior == null)
            {
                throw new Console.Common.ConsoleException("Service did not have debug behaviour");
            }

            debugBehavior.IncludeExceptionDetailInFaults = IncludeExceptionDetailsInFaults;

            ServiceThrottlingBehavior throttlingBehavior = host.Description.Behaviors.Find<ServiceThrottlingBehavior>();

            if (throttlingBehavior == null)
            {
                throttlingBehavior = new ServiceThrottlingBehavior();
                host.Description.Behaviors.Add(throttlingBehavior);
            }

            throttlingBehavior.MaxConcurrentCalls = MaxConcurrentCalls;
            throttlingBehavior.MaxConcurrentInstances = MaxConcurrentInstances;
            throttlingBehavior.MaxConcurrentSessions = MaxConcurrentSessions;

            // Gives host endpoints the same Int32.MaxValue serializer graph limit that client
            // factories get.
            foreach (ServiceEndpoint ep in host.Description.Endpoints)
            {
                ConfigureClientEndPoint(ep);
            }

        }

        /// <summary>
        /// Shared by client factories and host endpoints. An exception is traced, not rethrown, so
        /// operations after the failing one keep their default graph limit.
        /// </summary>
        private void ConfigureClientEndPoint(ServiceEndpoint endPoint)
        {
            try
            {
                foreach (OperationDescription op in endPoint.Contract.Operations)
                {
                    DataContractSerializerOperationBehavior dataContractBehavior = op.Behaviors.Find<DataContractSerializerOperationBehavior>();

                    if (dataContractBehavior != null)
                    {
                        dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                    }
                }
            }
            catch (Exception ex)
            {
                var fCoreTrace = new Console.Common.Tracing("CoreServer", nameof(WcfObjectFactory));
                fCoreTrace.Trace($"***### Got exception in ConfigureClientEndPoint(). Message: {ex.Message}{Environment.NewLine}StackTrace: {Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Returns the most derived interface carrying ServiceContractAttribute; when the type
        /// itself is a contract interface, it wins over inherited ones.
        /// </summary>
        protected virtual Type GetServiceContract(Type baseType)
        {
            // Example: for a class implementing IMembershipManager, GetInterfaces lists it and
            // IMembershipManagerBase in either order. If the base comes first, the derived
            // interface replaces it because the base is assignable from it; if the derived comes
            // first, the base does not replace it. Either way the result is IMembershipManager.
            // Between unrelated contracts, whichever GetInterfaces lists first stays.
            Type contract = null;

            foreach (Type iface in baseType.GetInterfaces())
            {
                Object[] attributes = iface.GetCustomAttributes(typeof(ServiceContractAttribute), true);

                if (attributes != null && attributes.Length > 0 && (contract == null || contract.IsAssignableFrom(iface)))
                {
                    contract = iface;
                }
            }

            // GetInterfaces on an interface lists only its base interfaces, not itself, so the
            // type is checked separately here.
            if (baseType.IsInterface)
            {
                Object[] attributes = baseType.GetCustomAttributes(typeof(ServiceContractAttribute), true);

                if (attributes != null && attributes.Length > 0)
                {
                    contract = baseType;
                }
            }


            if (contract == null)
            {
                throw new InvalidOperationException(String.Format("Type {0} does not implement the ServiceContractAttribute", baseType));
            }

            return contract;
        }

        protected virtual Uri GetAddress(String objectName, Binding binding)
        {
            return new Uri(binding.Scheme + "://" + m_RemoteHost + "/ObvilixService/" + m_FactoryVersion + "/" + objectName);
        }

        /// <summary>
        /// Sets only size limits, timeouts and quotas; security and transfer mode are left to the
        /// caller.
        /// </summary>
        protected virtual void ConfigureTCPBinding(NetTcpBinding binding)
        {
            binding.MaxBufferSize = MaxBufferSize;
            binding.MaxBufferPoolSize = MaxBufferPoolSize;
            binding.MaxReceivedMessageSize = MaxReceivedMessageSize;
            binding.SendTimeout = SendTimeout;
            binding.ReceiveTimeout = ReceiveTimeout;

            binding.ReaderQuotas.MaxArrayLength = ReaderQuotas.MaxArrayLength;
            binding.ReaderQuotas.MaxBytesPerRead = ReaderQuotas.MaxBytesPerRead;
            binding.ReaderQuotas.MaxDepth = ReaderQuotas.MaxDepth;
            binding.ReaderQuotas.MaxNameTableCharCount = ReaderQuotas.MaxNameTableCharCount;
            binding.ReaderQuotas.MaxStringContentLength = ReaderQuotas.MaxStringContentLength;
        }

        /// <summary>
        /// Returns a new binding with framework defaults on every call, so callers can change it
        /// freely; GetBinding starts from it and raises the security afterwards.
        /// </summary>
        protected virtual NetTcpBinding GetNonSecureBinding()
        {
            NetTcpBinding nonSecureBinding = new NetTcpBinding()
            {
                Security = { Mode = SecurityMode.None }
            };

            return nonSecureBinding;
        }

        protected virtual Binding GetBinding(Type contractType)
        {

            NetTcpBinding binding = GetNonSecureBinding();

            ConfigureTCPBinding(binding);

            // Set before the mode is chosen because both branches below carry user name message
            // credentials.
            binding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;

            // Example: any contract method that returns or takes a Stream picks this branch, with
            // a certificate on the TCP transport and the user name in the message.
            if (ContractCanStream(contractType))
            {
                binding.Security.Mode = SecurityMode.TransportWithMessageCredential;
                binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
                binding.TransferMode = TransferMode.Streamed;
                // Lifts the Int32 limit copied from MaxReceivedMessageSize so streamed bodies are
                // not capped; the fixed 30-minute timeouts replace the configured ones.
                binding.MaxReceivedMessageSize = long.MaxValue;
                binding.SendTimeout = new TimeSpan(0, 30, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
            }
            else
            {
                if (ContractHasAsync(contractType))
                {
                    // Example: a ReceiveTimeout of 10 minutes gives a SendTimeout of 5 minutes.
                    binding.SendTimeout = TimeSpan.FromMilliseconds(binding.ReceiveTimeout.TotalMilliseconds * 0.5);
                }

                binding.Security.Mode = SecurityMode.Message;

            }

            // Converting to a CustomBinding exposes the SecurityBindingElement, whose timestamp,
            // skew and replay settings NetTcpBinding does not surface; both modes chosen above
            // produce one.
            var customBinding = new CustomBinding(binding);
            var securityBindingElement = customBinding.Elements.Find<SecurityBindingElement>();

            // One value is used for all seven settings, on both the client and service side, so
            // timestamp validity, skew tolerance, replay detection and key rollover share a single
            // window.
            var maxClockOffset = ServerConstants.DefaultWcfSecureBindingMaxClockSkew;
            securityBindingElement.LocalClientSettings.TimestampValidityDuration = maxClockOffset;
            securityBindingElement.LocalClientSettings.MaxClockSkew = maxClockOffset;
            securityBindingElement.LocalClientSettings.ReplayWindow = maxClockOffset;
            securityBindingElement.LocalClientSettings.SessionKeyRolloverInterval = maxClockOffset;
            securityBindingElement.LocalServiceSettings.ReplayWindow = maxClockOffset;
            securityBindingElement.LocalServiceSettings.TimestampValidityDuration = maxClockOffset;
            securityBindingElement.LocalServiceSettings.MaxClockSkew = maxClockOffset;

            return customBinding;
        }

        /// <summary>
        /// Returns on the first Stream (or subclass) return type or parameter. Only methods
        /// declared on the chosen contract are checked, since GetMethods on an interface leaves out
        /// those of its base interfaces.
        /// </summary>
        protected bool ContractCanStream(Type contractType)
        {
            Type contract = GetServiceContract(contractType);
            var streamType = typeof(System.IO.Stream);

            foreach (var method in contract.GetMethods())
            {
                if (method.ReturnType.IsSubclassOf(streamType) || method.ReturnType == streamType)
                {
                    return true;
                }

                foreach (var parameter in method.GetParameters())
                {
                    if (parameter.ParameterType.IsSubclassOf(streamType) || parameter.ParameterType == streamType)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Looks only at return types: a Begin method returning IAsyncResult counts, so
        /// IEventService's BeginGetRecentEvents makes its binding halve the send timeout.
        /// </summary>
        protected bool ContractHasAsync(Type contractType)
        {
            Type contract = GetServiceContract(contractType);
            var asyncType = typeof(IAsyncResult);

            foreach (var method in contract.GetMethods())
            {
                if (method.ReturnType.IsSubclassOf(asyncType) || method.ReturnType == asyncType)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing here; subclasses override it to react to published server events.
        /// </summary>
        protected internal virtual void HandleServiceEvent(object sender, PublishedEventArgs args)
        {
        }

        /// <summary>
        /// Leaves Connected unchanged, so once a close or fault has cleared it, it stays false
        /// unless a subclass sets it again.
        /// </summary>
        protected internal virtual void GenerateOpenedEvent()
        {
            if (Opened != null)
            {
                Opened(this, new ConnectionEventArgs());
            }
        }

        /// <summary>
        /// Handlers get ErrorCode at its zero value, CallbackFault, and a null Exception; Connected
        /// is cleared only after they run, so they still see true.
        /// </summary>
        protected internal virtual void GenerateClosedEvent()
        {
            if (Closed != null)
            {
                Closed(this, new ConnectionEventArgs());
            }

            Connected = false;
        }

        /// <summary>
        /// As with the closed raise, Connected is cleared after the handlers return, so during the
        /// callback it still holds its earlier value.
        /// </summary>
        protected internal virtual void GenerateFaultedEvent(EConnectionError reason, Exception ex)
        {
            if (Faulted != null)
            {
                var eventArg = new ConnectionEventArgs();
                eventArg.ErrorCode = reason;
                eventArg.Exception = ex;

                Faulted(this, eventArg);
            }

            Connected = false;
        }
    }
}
