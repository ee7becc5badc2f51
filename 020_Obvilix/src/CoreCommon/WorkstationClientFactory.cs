/*
 * Creates WCF client channels to a workstation's services and caches one channel factory per
 * contract type, binding name and endpoint address. CreateClient checks its arguments, picks the
 * service name from the contract type, asks the communication factory for the binding and address,
 * and then uses a cached or new channel factory. A new factory gets the signature behaviour with
 * the certificate, the content-encoding behaviour when the binding contains the secure encoder,
 * and the behaviour that adds the workstation header. The certificate, which must have a private
 * key, and the header are fixed at construction and shared by every factory.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Obvilix.Core;
using Obvilix.CoreCommon.MessageEncoding;
using Obvilix.CoreWorkstation;
using Obvilix.Console.Common;

namespace Obvilix.CoreCommon
{
    public class WorkstationClientFactory : Disposable
    {
        /// <summary>
        /// Cache keyed by contract full name, binding name and address, guarded by locking on the
        /// dictionary itself.
        /// </summary>
        private Dictionary<string, ChannelFactory> Factories { get; set; }
        private ObvilixMessageHeader WorkstationIdHeader { get; set; }
        private bool HasCertificate { get { return Certificate != null; } }
        public ObvilixCertificate Certificate { get; private set; }

        public const string RouterServiceName = "WorkstationRouter";
        public const string RouterSecurityServiceName = "RouterSecurity";
        public const string StatusServiceName = "Status";

        public WorkstationClientFactory(ObvilixCertificate certificate, WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            if (!certificate.Certificate.HasPrivateKey)
            {
                throw new ArgumentException("Certificate must have a private key");
            }
            Factories = new Dictionary<string, ChannelFactory>();
            Certificate = certificate;
            WorkstationIdHeader = new ObvilixMessageHeader(workstation, connectionInfo);
        }

        public TService CreateClient<TService>(CommunicationFactory factory, string workstationAddress, int portNumber)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }
            if (workstationAddress == null)
            {
                throw new ArgumentNullException("workstationAddress");
            }
            if (workstationAddress == string.Empty)
            {
                throw new ArgumentException("Address cannot be empty");
            }
            if (portNumber < 0 || portNumber > 65535)
            {
                throw new ArgumentOutOfRangeException("portNumber");
            }
            if (!HasCertificate)
            {
                throw new InvalidOperationException("Cannot create a service client without a certificate.");
            }

            var binding = factory.CreateBinding();

            // Any contract type other than the two checked below is sent to the router service
            // name.
            var serviceName = RouterServiceName;
            if (typeof(TService).Equals(typeof(IRouterSecurityContract)))
            {
                serviceName = RouterSecurityServiceName;
            }
            else if (typeof(TService).Equals(typeof(IWorkstationStatus)))
            {
                serviceName = StatusServiceName;
            }

            var address = new EndpointAddress(factory.GetEndpointAddress(binding, workstationAddress, portNumber, serviceName ));
            
            return GetFactory<TService>(factory, binding, address).CreateChannel(address);
        }

        private ChannelFactory<TService> GetFactory<TService>(CommunicationFactory factory, Binding binding, EndpointAddress address)
        {
            // The key has the form Type:Binding@Address, so the same contract over another binding
            // or address gets its own factory.
            var name = typeof(TService).FullName + ":" + binding.Name + "@" + address.ToString();
            ChannelFactory factoryObj;
            lock (Factories)
            {
                if (!Factories.TryGetValue(name, out factoryObj))
                {
                    factoryObj = CreateFactory<TService>(factory, binding);
                    Factories.Add(name, factoryObj);
                }
            }
            // The cast holds because the key includes TService's full name, so the entry was
            // created by CreateFactory for that type.
            return (ChannelFactory<TService>) factoryObj;
        }

        private ChannelFactory<TService> CreateFactory<TService>(CommunicationFactory factory, Binding binding)
        {
            var serviceFactory = new ChannelFactory<TService>(binding);
            factory.AddSignatureBehaviour(serviceFactory.Endpoint.Behaviors, Certificate);
            // Bindings whose elements include the secure encoder also get a behaviour that sets
            // the x-3des content-encoding header whenever factory.GetSecurityKey returns a key.
            if( binding.CreateBindingElements().Find<SecureEncoderBindingElement>() != null )
            {
                var secureContentEncodingHeaderBehavior = new ContentEncodingInspectorBehaviour(factory.GetSecurityKey);
                serviceFactory.Endpoint.Behaviors.Add(secureContentEncodingHeaderBehavior);
            }

            // Every channel factory from this instance shares the one header built in the
            // constructor.
            var constantsHeaderBehavior = new ConstantsHeaderInspectorBehaviour(WorkstationIdHeader);
            serviceFactory.Endpoint.Behaviors.Add(constantsHeaderBehavior);
            return serviceFactory;
        }
    }
}
