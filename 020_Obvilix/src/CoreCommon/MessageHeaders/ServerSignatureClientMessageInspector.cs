/*
 * Adds a ServerSignatureMessageHeader to every non-empty outgoing request and writes each reply to
 * the trace log. Signing copies the request into a buffer limited by MaxMessageSize, builds the
 * header from that buffer and then replaces the request with a fresh copy that carries the header.
 * ServerSignatureMessageInspectorBehaviour creates it with the factory's MaxMessageSize.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Obvilix.CoreWorkstation;
using Obvilix.Console.Common;

namespace Obvilix.CoreCommon.MessageHeaders
{
    internal class ServerSignatureClientMessageInspector : IClientMessageInspector
    {
        private int MaxMessageSize { get; set; }

        private ObvilixCertificate Certificate { get; set; }

        public ServerSignatureClientMessageInspector(ObvilixCertificate certificate, int maxMessageSize)
        {
            MaxMessageSize = maxMessageSize;
            Certificate = certificate;
        }

        void IClientMessageInspector.AfterReceiveReply(ref Message reply, object correlationState)
        {
            // Replies whose text contains a faultcode element are logged as warnings and all other
            // replies as traces, with the full message text in both cases.
            Tracing eventLogger = new Tracing("CoreServer", "Communication");
            if (reply != null)
            {
                if (reply.ToString().Contains("<faultcode>"))
                    eventLogger.Warning(string.Format("***### AfterReceiveReply, reply.IsFault: {0}, reply.Version: {1}, \nreply: {2}", reply.IsFault, reply.Version, reply.ToString()));
                else
                    eventLogger.Trace(string.Format("***### AfterReceiveReply, reply.IsFault: {0}, reply.Version: {1}, \nreply: {2}", reply.IsFault, reply.Version, reply.ToString()));
            }
            else
                eventLogger.Trace("***### AfterReceiveReply, reply is NULL.");
        }

        object IClientMessageInspector.BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            if (!request.IsEmpty)
            {
                SignMessage(ref request);
            }

            return null;
        }

        private void SignMessage(ref Message request)
        {
            // A message body can be read only once, so the request is buffered and the header and
            // the outgoing message each take their own copy from the buffer; a request larger than
            // MaxMessageSize fails here.
            var fakeRequest = request.CreateBufferedCopy(MaxMessageSize);
            var header = new ServerSignatureMessageHeader(fakeRequest, Certificate);
            // Passed by ref because the caller's request is replaced by the new copy, to which the
            // header is then added.
            request = fakeRequest.CreateMessage();
            request.Headers.Add(header);
        }
    }
}
