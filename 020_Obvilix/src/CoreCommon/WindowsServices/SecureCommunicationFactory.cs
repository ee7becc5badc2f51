/*
 * Builds a custom binding from the parts of a WSHttpBinding, swapping its message encoder for a
 * SecureEncoderBindingElement that wraps the original encoder and gets a symmetric key from a
 * delegate. Signing comes from SignatureCommunicationFactory, and GetSecurityKey exposes the same
 * key source.
 */
using Obvilix.CoreCommon.MessageEncoding;
using Obvilix.CoreCommon.MessageHeaders;
using Obvilix.CoreWorkstation;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Obvilix.CoreCommon.WindowsServices
{
    public class SecureCommunicationFactory : SignatureCommunicationFactory
    {
        /// <summary>
        /// Called each time a key is needed rather than once, so a key that changes is picked up
        /// without rebuilding the factory.
        /// </summary>
        private Func<ObvilixSymmetricKey> GetSymmetricKey { get; set; }

        protected override string ServicesPath
        {
            get { return ServicesPathBase; }
        }

        public SecureCommunicationFactory(CommunicationFactorySettings settings, Func<ObvilixSymmetricKey> getSymmetricKey)
            : base(settings)
        {
            if (getSymmetricKey == null) throw new ArgumentNullException("getSymmetricKey");

            GetSymmetricKey = getSymmetricKey;
        }

        public override Binding CreateBinding()
        {
            var wsHttpBinding = new WSHttpBinding
            {
                Security = { Mode = SecurityMode.None },
                SendTimeout = Settings.SendTimeout,
                ReceiveTimeout = Settings.ReceiveTimeout,
                MaxBufferPoolSize = Settings.MaxBufferPoolSize,
                MaxReceivedMessageSize = Settings.MaxReceivedMessageSize,
                ReaderQuotas = Settings.ReaderQuotas.ToDictionaryQuotas()
            };

            // The element order in the stack matters, so the encoder's position is recorded before
            // it is removed.
            var bindingElements = wsHttpBinding.CreateBindingElements();
            var defaultMessageEncoding = bindingElements.Find<MessageEncodingBindingElement>();
            int index = bindingElements.IndexOf(defaultMessageEncoding);
            bindingElements.Remove(defaultMessageEncoding);

            // The default encoder is wrapped rather than dropped, and the new element goes back at
            // the same index so it sits where the old encoder was.
            var secureEncoding = new SecureEncoderBindingElement(GetSymmetricKey, defaultMessageEncoding);
            bindingElements.Insert(index, secureEncoding);

            // Timeouts are properties of the binding rather than of its elements, so they are
            // copied again onto the new CustomBinding.
            var binding = new CustomBinding(bindingElements)
            {
                Name = "CoreWorkstation-Secure",
                SendTimeout = Settings.SendTimeout,
                ReceiveTimeout = Settings.ReceiveTimeout
            };

            return binding;
        }

        public override ObvilixSymmetricKey GetSecurityKey()
        {
            // Invokes the delegate on every call, so callers get whatever key it currently
            // returns.
            return GetSymmetricKey.Invoke();
        }
    }
}
