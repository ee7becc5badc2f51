/*
 * Builds a WCF binding, the service URL that goes with it, and the message-signing endpoint
 * behaviour, all from one shared CommunicationFactorySettings instance. Subclasses supply the
 * binding, the URL path segment and the signing behaviour, while the base class keeps the settings
 * and exposes the message size limit. GetEndpointAddress reads the binding's Scheme, so
 * CreateBinding has to run before it.
 */
using Obvilix.CoreCommon.MessageEncoding;
using Obvilix.CoreCommon.WindowsServices;
using Obvilix.CoreWorkstation;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Obvilix.CoreCommon
{
    public abstract class CommunicationFactory
    {
        protected const string ServicesPathBase = "ObvilixWorkstation";
        /// <summary>
        /// Path segment placed between the port and the contract name in every address this factory
        /// builds.
        /// </summary>
        protected abstract string ServicesPath { get; }

        public int MaxMessageSize
        {
            get { return Settings.MaxReceivedMessageSize; }
        }

        /// <summary>
        /// Shared by the subclasses, which copy timeouts, sizes and quotas from it when building
        /// their bindings.
        /// </summary>
        protected CommunicationFactorySettings Settings { get; set; }

        protected CommunicationFactory(CommunicationFactorySettings settings)
        {
            Settings = settings;
        }

        public abstract Binding CreateBinding();

        public string GetEndpointAddress(Binding binding, string workstationAddress, int portNumber, string contract)
        {
            return String.Format("{0}://{1}:{2}/{3}/{4}", binding.Scheme, workstationAddress, portNumber, ServicesPath,
                                            contract);
        }

        /// <summary>
        /// Subclasses add their own signing behaviour to the collection, or add nothing at all.
        /// </summary>
        public abstract void AddSignatureBehaviour(KeyedByTypeCollection<IEndpointBehavior> behaviours,
                                                   ObvilixCertificate certificate);

        /// <summary>
        /// Returns null unless overridden; SecureCommunicationFactory overrides it to hand out its
        /// key.
        /// </summary>
        public virtual ObvilixSymmetricKey GetSecurityKey()
        {
            return null;
        }
    }
}
