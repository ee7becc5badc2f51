/*
 * Switches the factory's client channels and service endpoints to the named pipe transport while
 * EnableNamedPipeBinding is true, and falls back to the base factory otherwise. Two bindings are
 * built. A non-secure one keeps WCF's default limits and serves one-way non-secure clients and
 * endpoints added through AddNetNamedPipeBinding. A secured one carries the factory's size and
 * timeout settings and serves regular one-way clients and the main service endpoint. The secured
 * binding is further adjusted per contract for streaming or asynchronous operations.
 */
namespace Obvilix.Common.ServiceInfrastructure
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;

    /// <summary>
    /// Wcf Named Pipes Object Factory
    /// This Factory creates named pipes protocol based service communication
    /// </summary>
    public class WcfNamedPipeObjectFactory : WcfObjectFactory
    {
        /// <summary>
        /// Set to true by the constructor. The protected setter lets subclasses turn named pipes
        /// off, after which every override delegates to the base factory.
        /// </summary>
        public bool EnableNamedPipeBinding { get; protected set; }

        protected WcfNamedPipeObjectFactory()
            : this("localhost")
        {
        }

        protected WcfNamedPipeObjectFactory(string remoteHostname)
            : base(remoteHostname)
        {
            this.EnableNamedPipeBinding = true;
        }

        internal override System.ServiceModel.ChannelFactory<T> GetOneWayNonSecureClientFactory<T>(string objectName)
        {
            if (this.EnableNamedPipeBinding)
            {
                var binding = this.CreateNonSecureBinding();
                var endpoint = new EndpointAddress(this.GetAddress(objectName, binding));
                return new System.ServiceModel.ChannelFactory<T>(binding, endpoint);
            }

            return base.GetOneWayNonSecureClientFactory<T>(objectName);
        }

        internal override System.ServiceModel.ChannelFactory<T> GetOneWayClientFactory<T>(string objectName)
        {
            if (this.EnableNamedPipeBinding)
            {
                var binding = this.GetNamePipeBinding(typeof(T));
                var endpoint = new EndpointAddress(this.GetAddress(objectName, binding));
                return new System.ServiceModel.ChannelFactory<T>(binding, endpoint);
            }

            return base.GetOneWayClientFactory<T>(objectName);
        }

        protected void AddNetNamedPipeBinding<T>(ServiceHost host, string objectName)
        {
            if (this.EnableNamedPipeBinding)
            {
                var contractType = typeof(T);
                var serviceContractType = this.GetServiceContract(contractType);
                Binding binding = this.CreateNonSecureBinding();
                Uri uri = this.GetAddress(objectName, binding);
                // This endpoint uses the non-secure binding, so it has no transport security and
                // none of the factory's size or timeout settings.
                host.AddServiceEndpoint(serviceContractType, binding, uri);
            }
        }

        protected override void ConfigureServiceHost(ServiceHost host, Type contractType, string objectName)
        {
            // On the named pipe path, the endpoint is added first, then the factory's service
            // behaviours and instance provider are applied to the host.
            if (this.EnableNamedPipeBinding)
            {
                var binding = this.GetNamePipeBinding(contractType);
                var uri = this.GetAddress(objectName, binding);
                host.AddServiceEndpoint(contractType, binding, uri);
                this.ApplyServiceBehaviours(host);
                this.AddInstanceProvider(host);
            }
            else
            {
                base.ConfigureServiceHost(host, contractType, objectName);
            }
        }

        /// <summary>
        /// Only the security mode is set, so every limit and timeout keeps the WCF default unless a
        /// caller changes it.
        /// </summary>
        protected virtual NetNamedPipeBinding CreateNonSecureBinding()
        {
            return new NetNamedPipeBinding
            {
                Security = { Mode = NetNamedPipeSecurityMode.None }
            };
        }

        /// <summary>
        /// Copies the factory's buffer size, message size, timeout and reader quota settings onto a
        /// binding; here only GetNamePipeBinding calls it.
        /// </summary>
        protected virtual void ConfigureNamedPipeBinding(NetNamedPipeBinding binding)
        {
            binding.MaxBufferSize = this.MaxBufferSize;
            binding.MaxBufferPoolSize = this.MaxBufferPoolSize;
            binding.MaxReceivedMessageSize = this.MaxReceivedMessageSize;

            binding.SendTimeout = this.SendTimeout;
            binding.ReceiveTimeout = this.ReceiveTimeout;

            binding.ReaderQuotas.MaxArrayLength = this.ReaderQuotas.MaxArrayLength;
            binding.ReaderQuotas.MaxBytesPerRead = this.ReaderQuotas.MaxBytesPerRead;
            binding.ReaderQuotas.MaxDepth = this.ReaderQuotas.MaxDepth;
            binding.ReaderQuotas.MaxNameTableCharCount = this.ReaderQuotas.MaxNameTableCharCount;
            binding.ReaderQuotas.MaxStringContentLength = this.ReaderQuotas.MaxStringContentLength;
        }

        protected virtual Binding GetNamePipeBinding(Type contractType)
        {
            var binding = this.CreateNonSecureBinding();
            this.ConfigureNamedPipeBinding(binding);
            // Security is switched to Transport with EncryptAndSign after the limits are copied,
            // replacing the None mode the binding was created with.
            binding.Security.Mode = NetNamedPipeSecurityMode.Transport;
            binding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign;

            // Streaming is checked first, so a contract that both streams and has async operations
            // gets only the streaming changes. The receive size limit is raised to int.MaxValue,
            // replacing the factory value copied above.
            if (ContractCanStream(contractType))
            {
                binding.TransferMode = TransferMode.Streamed;
                binding.MaxReceivedMessageSize = int.MaxValue;
            }
            else if (ContractHasAsync(contractType))
            {
                // Asynchronous contracts send with half the receive timeout. For example, a
                // ReceiveTimeout of 10 minutes gives a SendTimeout of 5 minutes (300000 ms),
                // replacing the factory's SendTimeout.
                binding.SendTimeout = TimeSpan.FromMilliseconds(binding.ReceiveTimeout.TotalMilliseconds * 0.5f);
            }

            return binding;
        }
    }
}
