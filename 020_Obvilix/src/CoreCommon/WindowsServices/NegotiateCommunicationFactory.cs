/*
 * Builds a WSHttpBinding without WCF security, taking its timeouts, sizes and reader quotas from
 * the shared settings. It uses the plain ObvilixWorkstation path, as SecureCommunicationFactory
 * does, and gets its request signing from SignatureCommunicationFactory.
 */
using Obvilix.CoreCommon.MessageHeaders;
using Obvilix.CoreWorkstation;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Obvilix.CoreCommon.WindowsServices
{
    public class NegotiateCommunicationFactory : SignatureCommunicationFactory
    {
        protected override string ServicesPath
        {
            get { return ServicesPathBase; }
        }

        public NegotiateCommunicationFactory(CommunicationFactorySettings settings) : base(settings)
        {
        }

        public override Binding CreateBinding()
        {
            var binding = new WSHttpBinding
            {
                Security = { Mode = SecurityMode.None },
                SendTimeout = Settings.SendTimeout,
                ReceiveTimeout = Settings.ReceiveTimeout,
                MaxBufferPoolSize = Settings.MaxBufferPoolSize,
                MaxReceivedMessageSize = Settings.MaxReceivedMessageSize,
                ReaderQuotas = Settings.ReaderQuotas.ToDictionaryQuotas(),
                Name = "CoreWorkstation-SecureNegotiation"
            };

            return binding;
        }
    }
}
