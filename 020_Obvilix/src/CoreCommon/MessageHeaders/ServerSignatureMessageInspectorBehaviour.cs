/*
 * Adds a ServerSignatureClientMessageInspector to client runtimes, passing on the certificate and
 * buffer limit it was given. Applying it to a service endpoint does nothing.
 * SignatureCommunicationFactory creates it with the factory's MaxMessageSize.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon.MessageHeaders
{
    internal class ServerSignatureMessageInspectorBehaviour : IEndpointBehavior
    {
        /// <summary>
        /// Used as the buffer limit when the inspector copies each request.
        /// </summary>
        private int MaxMessageSize { get; set; }

        private ObvilixCertificate Certificate { get; set; }

        public ServerSignatureMessageInspectorBehaviour(ObvilixCertificate certificate, int maxMessageSize)
        {
            MaxMessageSize = maxMessageSize;
            Certificate = certificate;
        }


        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            var inspector = new ServerSignatureClientMessageInspector(Certificate, MaxMessageSize);
            clientRuntime.MessageInspectors.Add(inspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
