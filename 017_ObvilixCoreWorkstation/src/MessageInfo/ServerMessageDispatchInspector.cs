/*
 * A dispatch inspector that looks for a "ServerSignature" header on each inbound request. If the
 * header is found, the inspector buffers the message and attaches a ServerSignatureContext to the
 * current OperationContext, so service code can check the signature later. Requests without the
 * header pass through unchanged.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace Obvilix.CoreWorkstation.MessageInfo
{
    /// <summary>
    /// Captures an inbound signauture header value and records it
    /// </summary>
    public class ServerMessageDispatchInspector : IDispatchMessageInspector
    {
        private int MaxMessageSize
        {
            get;
            set;
        }

        public ServerMessageDispatchInspector(int maxMessageSize)
        {
            this.MaxMessageSize = maxMessageSize;
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // FindHeader returns -1 when the header is absent.
            int headerIndex = GetServerHeaderIndex(request.Headers);
            if(headerIndex != -1)
            {
                // Buffering consumes the message, because a WCF message can be read only once.
                // Messages larger than MaxMessageSize fail here.
                MessageBuffer buffer = request.CreateBufferedCopy(MaxMessageSize);

                // use the original reader to avoid duplicate serialization/deserialization
                XmlDictionaryReader headerReader = OperationContext.Current.RequestContext.RequestMessage.Headers.GetReaderAtHeader(headerIndex);

                // The extension makes the signature header available for the rest of this call.
                ServerSignatureContext signatureContext = new ServerSignatureContext(new ServerSignatureMessageHeader(buffer, headerReader));
                OperationContext.Current.Extensions.Add(signatureContext);
           
                // create a copy of the original message to return to the pipeline
                request = buffer.CreateMessage();
            }
            // The returned correlation state is passed to BeforeSendReply, which does nothing with
            // it.
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }
 
        private int GetServerHeaderIndex(MessageHeaders headers)
        {
            return headers.FindHeader("ServerSignature", "http://www.obvilix.com");
        }
    }
}
