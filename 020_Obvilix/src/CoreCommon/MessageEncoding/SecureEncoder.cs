/*
 * Message encoder that wraps another encoder, triple-DES encrypts its output and decrypts input
 * before the inner encoder reads it. Before every read and write it asks the owning factory's key
 * delegate for the current session key, and it throws InvalidOperationException when there is
 * none. Buffered writes let the inner encoder serialize into a buffer from the manager and then
 * encrypt into a new buffer at the same offset. Buffered reads decrypt into a new buffer that
 * keeps the original prefix. The stream read copies the whole input into memory and reuses the
 * buffered path, and the stream write goes through a CryptoStream. Content type, media type and
 * message version all come from the inner encoder.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel.Channels;

using Obvilix.CoreWorkstation;
using Obvilix.Console.Common;

namespace Obvilix.CoreCommon.MessageEncoding
{
    internal class SecureEncoder : MessageEncoder
    {
        #region Properties
        /// <summary>
        /// Does the actual serialization; this class only adds encryption around it.
        /// </summary>
        MessageEncoder m_InnerEncoder;
        private Tracing Tracer { get; set; }
        /// <summary>
        /// The owning factory. Its GetSymmetricKey property is read on each message, so a delegate
        /// assigned later is used from then on.
        /// </summary>
        SecureEncoderFactory m_Factory;
        #endregion

        #region Hook Method
        /// <exception cref="ArgumentNullException"></exception>
        public SecureEncoder(SecureEncoderFactory factory, MessageEncoder encoder)
        {
            if (encoder == null)
            {
                throw new ArgumentNullException("messageEncoder", "A valid message encoder must be passed to the SecureEncoderFactory");
            }

            if (factory == null)
            {
                throw new ArgumentNullException("factory", "A valid message encoder must be passed to the SecureEncoderFactory");
            }

            m_Factory = factory;
            m_InnerEncoder = encoder;
            Tracer = new Tracing("CoreWorkstation", "Encoder");
        }
        #endregion

        #region Overridden Members
        public override string ContentType
        {
            get
            {
                return m_InnerEncoder.ContentType;
            }
        }

        public override string MediaType
        {
            get
            {
                return m_InnerEncoder.MediaType;
            }
        }

        public override MessageVersion MessageVersion
        {
            get
            {
                return m_InnerEncoder.MessageVersion;
            }
        }

        /// <exception cref="InvalidOperationException"></exception>
        public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
        {
            // The key is fetched per message, so a key that appears or changes between messages is
            // picked up. A null key aborts before any bytes are decrypted.
            ObvilixSymmetricKey key = m_Factory.GetSymmetricKey();
            if (key == null)
            {
                Tracer.Trace("Aborting communication because there is not session key negotiated yet");
                throw new InvalidOperationException();
            }
            return Read(key.ToTripleDES(), buffer, bufferManager);
        }

        /// <exception cref="InvalidOperationException"></exception>
        public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
        {
            ObvilixSymmetricKey key = m_Factory.GetSymmetricKey();
            if (key == null)
            {
                Tracer.Trace("Aborting communication because there is not session key negotiated yet");
                throw new InvalidOperationException();
            }
            // Encrypts with the same per-message key lookup as the buffered read.
            return Write(key.ToTripleDES(), message, maxMessageSize, bufferManager, messageOffset);
        }

        /// <summary>
        /// Mono's HTTP transport reads whole messages through this overload.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
        {
            // Copies the entire stream into memory and routes it through the buffered overload,
            // using a buffer manager with a zero-size pool and a maximum buffer size of
            // int.MaxValue. maxSizeOfHeaders is not used.
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return ReadMessage(new ArraySegment<byte>(buffer.ToArray()), BufferManager.CreateBufferManager(0, int.MaxValue), contentType);
        }

        /// <summary>
        /// Mono's HTTP transport writes whole messages through this overload.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public override void WriteMessage(Message message, Stream stream)
        {
            ObvilixSymmetricKey key = m_Factory.GetSymmetricKey();
            if (key == null)
            {
                Tracer.Trace("Aborting communication because there is not session key negotiated yet");
                throw new InvalidOperationException();
            }
            Tracer.Trace("Writing secured message");
            // The CryptoStream wraps the caller's stream, so ciphertext goes straight to it as the
            // inner encoder writes. FlushFinalBlock must come after the inner write, or the final
            // padded block is never emitted. The CryptoStream is not disposed; disposing it would
            // also close the caller's stream.
            var cryptStream = new CryptoStream(stream, key.ToTripleDES().CreateEncryptor(), CryptoStreamMode.Write);
            m_InnerEncoder.WriteMessage(message, cryptStream);
            cryptStream.FlushFinalBlock();
        }
        #endregion

        #region Implementation Helpers
        private ArraySegment<byte> EncryptBuffer(ICryptoTransform encryptor, ArraySegment<byte> buffer, BufferManager bufferManager, int messageOffset)
        {
            // Encrypts the whole segment into memory. Disposing the CryptoStream writes the final
            // block before ToArray reads the ciphertext, so the output can be longer than the
            // input.
            var memoryStream = new MemoryStream();
            using (var cryptStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            {
                cryptStream.Write(buffer.Array, buffer.Offset, buffer.Count);
            }
            byte[] encryptedBytes = memoryStream.ToArray();

            int totalLength = messageOffset + encryptedBytes.Length;
            // TakeBuffer may return a larger array, and the first messageOffset bytes are left
            // unwritten. For example, an offset of 4 with 104 ciphertext bytes needs an array of
            // at least 108.
            byte[] targetBytes = bufferManager.TakeBuffer(totalLength);

            Array.Copy(encryptedBytes, 0, targetBytes, messageOffset, encryptedBytes.Length);
            // The plaintext buffer came from this manager through the inner encoder, and it is
            // handed back once it has been encrypted.
            bufferManager.ReturnBuffer(buffer.Array);
            ArraySegment<byte> result = new ArraySegment<byte>(targetBytes, messageOffset, encryptedBytes.Length);
            return result;
        }

        private ArraySegment<byte> DecryptBuffer(ICryptoTransform decryptor, ArraySegment<byte> buffer, BufferManager bufferManager)
        {
            // Reads the ciphertext through a view over the incoming segment without copying it
            // first.
            var memoryStream = new MemoryStream(buffer.Array, buffer.Offset, buffer.Count);

            var decryptedStream = new MemoryStream();
            // Plaintext is never longer than its ciphertext, so a buffer of buffer.Count bytes is
            // large enough to hold it.
            byte[] bytes = bufferManager.TakeBuffer(buffer.Count);
            using (var cryptStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
            {
                int eads = cryptStream.Read(bytes, 0, buffer.Count);
                decryptedStream.Write(bytes, 0, eads);
            }
            bufferManager.ReturnBuffer(bytes);

            byte[] decryptedBytes = decryptedStream.ToArray();
            // The result keeps the original offset: the bytes before buffer.Offset are copied over
            // unchanged and the plaintext follows. For example, offset 4 with 104 ciphertext bytes
            // that decrypt to 100 gives a segment at 4 of length 100, in an array of at least 104.
            byte[] targetBytes = bufferManager.TakeBuffer(decryptedBytes.Length + buffer.Offset);

            Array.Copy(buffer.Array, 0, targetBytes, 0, buffer.Offset);
            Array.Copy(decryptedBytes, 0, targetBytes, buffer.Offset, decryptedBytes.Length);
            ArraySegment<byte> result = new ArraySegment<byte>(targetBytes, buffer.Offset, decryptedBytes.Length);
            // The ciphertext array goes back to the manager once its contents have been copied
            // out.
            bufferManager.ReturnBuffer(buffer.Array);
            return result;
        }

        private Message Read(SymmetricAlgorithm algorithm, ArraySegment<byte> buffer, BufferManager bufferManager)
        {
            try
            {
                Tracer.Trace("Reading secured message");
                ICryptoTransform decryptor = algorithm.CreateDecryptor();
                ArraySegment<byte> decryptedMessage = DecryptBuffer(decryptor, buffer, bufferManager);
                Message message = m_InnerEncoder.ReadMessage(decryptedMessage, bufferManager);
                // Records this encoder, not the inner one, as the message's encoder, so anything
                // that later uses the message's encoder goes through encryption.
                message.Properties.Encoder = this;
                return message;
            }
            catch (CryptographicException)
            {
                throw;
            }
            catch (Exception exc)
            {
                Tracer.Trace("Unhandled exception during read", exc);
                throw;
            }
        }

        private ArraySegment<byte> Write(SymmetricAlgorithm algorithm, Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
        {
            try
            {
                Tracer.Trace("Writing secured message");
                // The inner encoder serializes the plaintext at messageOffset and applies
                // maxMessageSize to the plaintext.
                ArraySegment<byte> result = m_InnerEncoder.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
                ICryptoTransform encryptor = algorithm.CreateEncryptor();
                return EncryptBuffer(encryptor, result, bufferManager, messageOffset);
            }
            catch (Exception exc)
            {
                // Write failures are logged as warnings, while read failures are logged as plain
                // traces.
                Tracer.Warning("Unhandled exception during write", exc);
                throw;
            }
        }
        #endregion
    }
}
