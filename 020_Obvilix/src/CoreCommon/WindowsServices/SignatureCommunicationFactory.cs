/*
 * Attaches ServerSignatureMessageInspectorBehaviour, so every outgoing request from the derived
 * factories is signed with the given certificate. The buffer limit it passes is the settings'
 * MaxReceivedMessageSize.
 */
using System.Collections.Generic;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using Obvilix.CoreCommon.MessageHeaders;
using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon.WindowsServices
{
    public abstract class SignatureCommunicationFactory : CommunicationFactory
    {
        protected SignatureCommunicationFactory(CommunicationFactorySettings settings) : base(settings)
        {
        }

        public override void AddSignatureBehaviour(KeyedByTypeCollection<IEndpointBehavior> behaviours,
                                                   ObvilixCertificate certificate)
        {
            // A KeyedByTypeCollection holds one instance per type, so adding this behaviour again
            // to the same collection throws.
            var clientSigner = new ServerSignatureMessageInspectorBehaviour(certificate, base.MaxMessageSize);
            behaviours.Add(clientSigner);
        }
    }
}
