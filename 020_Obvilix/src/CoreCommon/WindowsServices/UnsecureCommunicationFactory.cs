/*
 * Builds a streamed HTTP binding with no transport security, where the message encoder is replaced
 * by a SOAP 1.2 text encoder using WS-Addressing 1.0 and UTF-8. Endpoints sit under their own
 * Unsecure path, and the action-signature behaviour is attached so both client and service sign or
 * check each request's action.
 */
using Obvilix.CoreCommon.MessageHeaders;
using Obvilix.CoreWorkstation;
using System;
using System.Collections.Generic;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Obvilix.CoreCommon.WindowsServices
{
    public class UnsecureCommunicationFactory : CommunicationFactory
    {
        protected override string ServicesPath
        {
            get { return "ObvilixWorkstation/Unsecure"; }
        }

        public UnsecureCommunicationFactory(CommunicationFactorySettings settings)
            : base(settings)
        {
        }

        public override Binding CreateBinding()
        {
            var httpBinding = new BasicHttpBinding();
            httpBinding.Security.Mode = BasicHttpSecurityMode.None;
            // Streamed transfer passes bodies through without buffering them whole, bounded by
            // MaxReceivedMessageSize.
            httpBinding.TransferMode = TransferMode.Streamed;
            httpBinding.SendTimeout = Settings.SendTimeout;
            httpBinding.ReceiveTimeout = Settings.ReceiveTimeout;
            httpBinding.MaxBufferPoolSize = Settings.MaxBufferPoolSize;
            httpBinding.MaxBufferSize = Settings.MaxBufferSize;
            httpBinding.MaxReceivedMessageSize = Settings.MaxReceivedMessageSize;
            httpBinding.ReaderQuotas = Settings.ReaderQuotas.ToDictionaryQuotas();
            // Array and string quotas are raised to the maximum whatever the settings hold.
            httpBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            httpBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;


            var bindingElements = httpBinding.CreateBindingElements();

            // BasicHttpBinding's own text encoder would send SOAP 1.1, so it is removed before the
            // SOAP 1.2 one is added.
            var textMessageEncoding = bindingElements.Find<TextMessageEncodingBindingElement>();
            if (textMessageEncoding != null)
            {
                bindingElements.Remove(textMessageEncoding);
            }

            textMessageEncoding = new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8);
            // Index 0 puts the encoder at the front of the stack, ahead of the transport, which
            // must stay last.
            bindingElements.Insert(0, textMessageEncoding);

            var binding = new CustomBinding(bindingElements)
            {
                Name = "CoreWorkstation-Unsecure"
            };

            return binding;
        }

        public override void AddSignatureBehaviour(KeyedByTypeCollection<IEndpointBehavior> behaviours,
                                                   ObvilixCertificate certificate)
        {
            // Gives both sides an ActionSignatureMessageInspector: clients sign the action and the
            // service checks it.
            var actionSignatureBehaviour = new ActionSignatureMessageInspectorBehaviour(certificate);
            behaviours.Add(actionSignatureBehaviour);
        }
    }
}
