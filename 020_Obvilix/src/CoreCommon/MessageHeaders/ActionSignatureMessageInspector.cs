/*
 * Signs outgoing requests and checks incoming ones with ActionSignatureHeader, and can serve as
 * either a client or a dispatch inspector. On the client it adds a header signed with the
 * certificate it was given. On the service it rejects a request with no header and validates the
 * header against the CorePublicKey fetched from ISecurityService. Reply hooks do nothing.
 */
using Obvilix.CoreWorkstation;
using System;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Obvilix.CoreCommon.MessageHeaders
{
    internal class ActionSignatureMessageInspector : IClientMessageInspector, IDispatchMessageInspector
    {
        private ObvilixCertificate Certificate { get; set; }

        public ActionSignatureMessageInspector(ObvilixCertificate certificate)
        {
            if (certificate == null) throw new ArgumentNullException("certificate");

            Certificate = certificate;
        }

        #region IClientMessageInspector

        /// <summary>
        /// Replies are neither signed nor checked.
        /// </summary>
        void IClientMessageInspector.AfterReceiveReply(ref Message reply, Object correlationState)
        {
        }

        object IClientMessageInspector.BeforeSendRequest(ref System.ServiceModel.Channels.Message request, 
                                                         IClientChannel channel)
        {
            // Empty messages are sent unsigned, and the service side likewise skips validation for
            // empty messages.
            if (!request.IsEmpty)
            {
                SignAction(request);
            }

            // Returns no correlation state, since the reply hooks need none.
            return null;
        }
        #endregion

        #region IDispatchMessageInspector
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            if (!request.IsEmpty)
            {
                ValidateSignature(request);
            }

            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }
        #endregion

        private void ValidateSignature(Message request)
        {
            var headers = request.Headers;
            var headerReader = ActionSignatureHeader.GetHeaderReader(headers);
            // A non-empty request without the header is refused outright.
            if (headerReader == null)
            {
                throw new SecurityException("Invalid signature");
            }

            // The signature is checked against the action the message declares, so a header moved
            // to a request with another action does not validate.
            string action = headers.Action;
            var signatureHeader = new ActionSignatureHeader(action, headerReader);
            // Validation uses the public key obtained from the security service, not the
            // certificate held by this inspector, which is only used for signing.
            CorePlatform.Using<ISecurityService>(security =>
                                                     {
                                                         var serverKey = security.CorePublicKey;
                                                         signatureHeader.Validate(serverKey);
                                                     });

        }

        private void SignAction(Message request)
        {
            var header = new ActionSignatureHeader(request.Headers.Action, Certificate);
            request.Headers.Add(header);
        }
    }
}
