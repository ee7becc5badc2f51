using System.ServiceModel;

namespace Obvilix.CoreWorkstation.MessageInfo
{
    /// <summary>
    /// This should always be attached to the current OperationContext in order to access the server signature header
    /// </summary>
    class ServerSignatureContext : IExtension<InstanceContext>, IExtension<OperationContext>
    {
        private ServerSignatureMessageHeader SignatureHeader
        {
            get;
            set;
        }

        public ServerSignatureContext(ServerSignatureMessageHeader signatureHeader)
        {
            this.SignatureHeader = signatureHeader;
        }

        /// <summary>
        /// Verifies whether this message was sent by the core
        /// </summary>
        public bool IsSigned()
        {
            bool validSignature = false;
            // The check runs inside the security service callback. validSignature stays false if
            // the callback never runs.
            CorePlatform.Using<ISecurityService>((ISecurityService service) =>
            {
                ObvilixCertificate publicKey = service.CorePublicKey;
                // The signature over the captured message data is checked against the core's
                // public key.
                validSignature = publicKey.ValidateSignature(SignatureHeader.MessageData, SignatureHeader.Signature);
            });
            return validSignature;
        }

        #region IExtension members
        /// <summary>
        /// The attach and detach hooks are empty on purpose. This extension only holds the captured
        /// header and needs no owner state.
        /// </summary>
        public void Attach(InstanceContext owner)
        {
        }

        public void Detach(InstanceContext owner)
        {
        }

        public void Attach(OperationContext owner)
        {
        }

        public void Detach(OperationContext owner)
        {
        }
        #endregion
    }
}
