/*
 * Binding element that puts the secure encoder into a WCF binding in place of a plain message
 * encoder. It holds another encoding element, such as text or binary, together with a delegate
 * that returns the current session key. CreateMessageEncoderFactory combines the two into a
 * SecureEncoderFactory. Message version and reader quotas are forwarded to the wrapped element.
 * The channel build methods register this element in the binding parameters so that the transport
 * below finds it as its encoder.
 */
using System;
using System.ServiceModel.Channels;
using System.Xml;

using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon.MessageEncoding
{
    internal class SecureEncoderBindingElement : MessageEncodingBindingElement
    {
        /// <summary>
        /// Handed unchanged to each encoder factory this element creates; it is never called here.
        /// </summary>
        private Func<ObvilixSymmetricKey> m_GetRijndaelDelegate;
        private MessageEncodingBindingElement m_InnerBindingElement;

        /// <summary>
        /// This constructor gets the message encoding (for example, Text or Binary) to use.
        /// </summary>
        /// <param name="getRijndael">a delegate returning the current session's symmetric key.</param>
        /// <param name="messageEncoderBindingElement">the encoding message factory</param>
        public SecureEncoderBindingElement(Func<ObvilixSymmetricKey> getRijndael, MessageEncodingBindingElement messageEncoderBindingElement)
        {
            m_GetRijndaelDelegate = getRijndael;
            m_InnerBindingElement = messageEncoderBindingElement;
        }

        /// <summary>
        /// Take the message encoding type and convert it into a MessageEncoderFactory.
        /// </summary>
        /// <returns>The encoder factory to use.</returns>
        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            return new SecureEncoderFactory(m_GetRijndaelDelegate, m_InnerBindingElement.CreateMessageEncoderFactory());
        }

        public override MessageVersion MessageVersion
        {
            get
            {
                return m_InnerBindingElement.MessageVersion;
            }
            set
            {
                // Setting the version changes the wrapped element, which every clone shares.
                m_InnerBindingElement.MessageVersion = value;
            }
        }

        public override BindingElement Clone()
        {
            // The clone shares the wrapped element and the delegate rather than copying them, so a
            // version set on either object is seen by both.
            return new SecureEncoderBindingElement(m_GetRijndaelDelegate, m_InnerBindingElement);
        }

        /// <exception cref="ArgumentNullException"></exception>
        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            // Adding this element to the binding parameters lets the transport below find the
            // message encoding element to use.
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelFactory<TChannel>();
        }

        /// <exception cref="ArgumentNullException"></exception>
        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelListener<TChannel>();
        }

        /// <exception cref="ArgumentNullException"></exception>
        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            context.BindingParameters.Add(this);
            return context.CanBuildInnerChannelListener<TChannel>();
        }

        public override T GetProperty<T>(BindingContext context)
        {
            // Only reader quotas come from the wrapped element; every other property request goes
            // through the base lookup.
            if (typeof(T) == typeof(XmlDictionaryReaderQuotas))
            {
                return m_InnerBindingElement.GetProperty<T>(context);
            }
            return base.GetProperty<T>(context);
        }
    }
}
