/*
 * Client message inspector that marks outgoing HTTP requests as encrypted content whenever a
 * session key exists. Before each send it calls the key delegate. If the delegate returns a key,
 * an HTTP request property with Content-Encoding x-3des is set on the message; otherwise the
 * request goes out unchanged.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Net;
using Obvilix.Core;
using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon.MessageEncoding
{
    internal class ContentEncodingClientMessageInspector : IClientMessageInspector
    {
        #region Members
        Func<ObvilixSymmetricKey> m_GetKey;
        #endregion

        #region Properties
    /// <summary>
    /// The delegate is invoked on every read, so the answer follows the current key.
    /// </summary>
    private bool NeedContentEncodingHeader { get { return m_GetKey.Invoke() != null; } }
        #endregion

        #region IServiceMessageInspector Members
        public ContentEncodingClientMessageInspector(Func<ObvilixSymmetricKey> getEncryptionKeyDelegate)
        {
            m_GetKey = getEncryptionKeyDelegate;
        }

        void IClientMessageInspector.AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        object IClientMessageInspector.BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            if (NeedContentEncodingHeader)
            {
                var httpHeader = new HttpRequestMessageProperty();
                httpHeader.Headers.Add(HttpRequestHeader.ContentEncoding, "x-3des");
                // Assigning by name replaces any HTTP request property already attached to the
                // message.
                request.Properties[HttpRequestMessageProperty.Name] = httpHeader;
            }
            return null;
        }
        #endregion
    }
}
