/*
 * Client endpoint behaviour that attaches a ContentEncodingClientMessageInspector and passes on
 * the key delegate it was given. The dispatch, validation and binding-parameter hooks do nothing.
 * Because the constructor rejects a null delegate, the inspector always has a delegate to call.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon.MessageEncoding
{
    internal class ContentEncodingInspectorBehaviour : IEndpointBehavior
    {
        #region Members
        Func<ObvilixSymmetricKey> m_GetKey;
        #endregion

        #region Initialization
        /// <exception cref="ArgumentNullException"></exception>
        public ContentEncodingInspectorBehaviour(Func<ObvilixSymmetricKey> getEncryptionKeyDelegate)
        {
            if (getEncryptionKeyDelegate == null)
            {
                throw new ArgumentNullException("getEncryptionKeyDelegate");
            }
            m_GetKey = getEncryptionKeyDelegate;
        }
        #endregion

        #region IEndpointBehavior Members
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Each client runtime gets its own inspector, but all of them share this one delegate,
            // so they all see the same current key.
            var messageInspector = new ContentEncodingClientMessageInspector(m_GetKey);
            clientRuntime.MessageInspectors.Add(messageInspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {

        }
        #endregion
    }
}
