/*
 * Provides an unsigned, unsecured BasicHttpBinding under its own Open path. It creates default
 * settings for itself, but the binding keeps BasicHttpBinding defaults and none of the settings
 * values are copied onto it.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon.WindowsServices
{
    public class OpenEndpointCommunicationFactory : CommunicationFactory
    {
        protected override string ServicesPath
        {
            // Gives these endpoints a URL path of their own, separate from the other factories.
            get { return "Open/ObvilixWorkstation"; }
        }

        public OpenEndpointCommunicationFactory() : base(new CommunicationFactorySettings())
        {
        }

        public override Binding CreateBinding()
        {
            var binding = new BasicHttpBinding
            {
                Security = { Mode = BasicHttpSecurityMode.None }
            };

            return binding;
        }

        /// <summary>
        /// Adds nothing, so endpoints from this factory are not signed.
        /// </summary>
        public override void AddSignatureBehaviour(KeyedByTypeCollection<IEndpointBehavior> behaviours,
                                                   ObvilixCertificate certificate)
        {
        }
    }
}
