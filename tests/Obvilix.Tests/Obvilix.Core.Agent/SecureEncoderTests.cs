/*
 * Builds the message encoder that the secure communication factory puts into its binding, and
 * tests it directly. A message written with a session key must not show its body in plain text and
 * must read back with the same action and body. With no key, writing throws. With a different key,
 * reading the body fails.
 */
using System;
using System.ServiceModel.Channels;
using System.Text;
using Obvilix.CoreCommon;
using Obvilix.CoreCommon.WindowsServices;
using Obvilix.CoreWorkstation;
using Xunit;

namespace Obvilix.Tests.Agent
{
    public class SecureEncoderTests
    {
        /// <summary>
        /// The key is passed as a delegate, so each test decides what the encoder sees when it asks
        /// for the session key.
        /// </summary>
        static MessageEncoder SecureEncoder(Func<ObvilixSymmetricKey> key)
        {
            var binding = (CustomBinding)new SecureCommunicationFactory(new CommunicationFactorySettings(), key).CreateBinding();
            // Finds the encoding element in the custom binding and returns its encoder.
            return binding.Elements.Find<MessageEncodingBindingElement>().CreateMessageEncoderFactory().Encoder;
        }

        static ArraySegment<byte> Write(MessageEncoder encoder, string body)
        {
            var message = Message.CreateMessage(encoder.MessageVersion, "urn:test", body);
            // Writes the message to bytes, with 65536 as the largest size the encoder may write.
            return encoder.WriteMessage(message, 65536, BufferManager.CreateBufferManager(0, int.MaxValue));
        }

        [Fact]
        public void EncodesEncryptedAndDecodesWithSessionKey()
        {
            var key = new ObvilixSymmetricKey();
            MessageEncoder encoder = SecureEncoder(() => key);

            ArraySegment<byte> wire = Write(encoder, "workstation payload");
            // The bytes are read as UTF-8 text only to check that the body string does not appear
            // in them.
            string text = Encoding.UTF8.GetString(wire.Array, wire.Offset, wire.Count);
            Message read = encoder.ReadMessage(wire, BufferManager.CreateBufferManager(0, int.MaxValue));

            Assert.DoesNotContain("workstation payload", text);
            Assert.Equal("urn:test", read.Headers.Action);
            Assert.Equal("workstation payload", read.GetBody<string>());
        }

        [Fact]
        public void RefusesWithoutNegotiatedKeyAndFailsWithAnotherKey()
        {
            // A delegate that returns null stands for a session with no negotiated key.
            Assert.Throws<InvalidOperationException>(() => Write(SecureEncoder(() => null), "x"));

            ArraySegment<byte> wire = Write(SecureEncoder(() => new ObvilixSymmetricKey()), "workstation payload");
            MessageEncoder other = SecureEncoder(() => new ObvilixSymmetricKey());
            // Each new ObvilixSymmetricKey is a separate key, so the reader's key differs from the
            // writer's. GetBody forces the body to be decrypted, and any exception is accepted.
            Assert.ThrowsAny<Exception>(() => other.ReadMessage(wire, BufferManager.CreateBufferManager(0, int.MaxValue)).GetBody<string>());
        }
    }
}
