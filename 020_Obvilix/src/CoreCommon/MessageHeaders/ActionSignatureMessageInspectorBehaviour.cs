/*
 * Adds an ActionSignatureMessageInspector to a client runtime or to a service endpoint's dispatch
 * runtime, whichever the endpoint it is applied to uses. Both sides get a new inspector built from
 * the same certificate. UnsecureCommunicationFactory attaches it through AddSignatureBehaviour.
 */
using Obvilix.CoreWorkstation;
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Obvilix.CoreCommon.MessageHeaders
{
    public class ActionSignatureMessageInspectorBehaviour : IEndpointBehavior
    {
        private ObvilixCertificate Certificate { get; set; }

        public ActionSignatureMessageInspectorBehaviour(ObvilixCertificate certificate)
        {
            // Checks for null here, so a missing certificate fails when the behaviour is built
            // rather than when an endpoint opens.
            if (certificate == null) throw new ArgumentNullException("certificate");

            Certificate = certificate;
        }

        #region IEndpointBehavior Members

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            var inspector = new ActionSignatureMessageInspector(Certificate);
            // Client side: outgoing requests get an action signature header.
            clientRuntime.MessageInspectors.Add(inspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            var inspector = new ActionSignatureMessageInspector(Certificate);
            // Service side: incoming requests must carry a valid action signature header.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        #endregion
    }
}
