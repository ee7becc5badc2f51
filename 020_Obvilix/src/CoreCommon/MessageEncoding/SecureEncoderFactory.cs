/*
 * Encoder factory that builds one SecureEncoder around the wrapped factory's encoder and returns
 * that same encoder for every request. The encoder reads GetSymmetricKey from this factory on each
 * message, so assigning the property later changes where that encoder gets its key. A null wrapped
 * factory is rejected.
 */
using System;
using System.ServiceModel.Channels;

using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon.MessageEncoding
{
    internal class SecureEncoderFactory : MessageEncoderFactory
    {
        private MessageEncoder m_Encoder;

        internal Func<ObvilixSymmetricKey> GetSymmetricKey { get; set; }

        /// <exception cref="ArgumentNullException"></exception>
        public SecureEncoderFactory(Func<ObvilixSymmetricKey> getSymmetricKey, MessageEncoderFactory messageEncoderFactory)
        {
            if (messageEncoderFactory == null)
            {
                throw new ArgumentNullException("messageEncoderFactory", "A valid message encoder factory must be passed to the SecureEncoderFactory");
            }
            GetSymmetricKey = getSymmetricKey;
            m_Encoder = new SecureEncoder(this, messageEncoderFactory.Encoder);
        }

        public override MessageEncoder Encoder
        {
            get
            {
                return m_Encoder;
            }
        }

        public override MessageVersion MessageVersion
        {
            get
            {
                return m_Encoder.MessageVersion;
            }
        }
    }
}
