/*
 * Checks the server signature header. The core's private-key certificate signs a message buffer,
 * and the header is attached to a message and sent through a text encoder. After reading it back,
 * the header's data and signature are checked with the public certificate. A message whose body
 * differs from the signed one must fail that check.
 */
using System.ServiceModel.Channels;
using Obvilix.CoreWorkstation;
using Xunit;

namespace Obvilix.Tests.Agent
{
    public class ServerSignatureTests
    {
        // Sends the message through a text encoder, as the wire does, and reads the signature back.
        static ServerSignatureMessageHeader Receive(Message message)
        {
            // A plain text encoder, so the header has to survive a round trip through serialized
            // XML.
            var encoder = new TextMessageEncodingBindingElement().CreateMessageEncoderFactory().Encoder;
            var buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            Message received = encoder.ReadMessage(encoder.WriteMessage(message, int.MaxValue, buffers), buffers);
            // The header is found by its name and namespace; -1 means it did not survive the round
            // trip.
            int index = received.Headers.FindHeader("ServerSignature", "http://www.obvilix.com");
            Assert.NotEqual(-1, index);
            // The header is rebuilt from a buffered copy of the received message and a reader at
            // the header, which gives both the received data and the signature.
            return new ServerSignatureMessageHeader(received.CreateBufferedCopy(int.MaxValue), received.Headers.GetReaderAtHeader(index));
        }

        static Message Signed(string body, string sentBody)
        {
            var core = new ObvilixCertificate(TestCertificate.WithPrivateKey());
            // The signature is computed over this buffer, which holds the body to be signed.
            MessageBuffer buffer = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "urn:Restart", body).CreateBufferedCopy(int.MaxValue);
            var header = new ServerSignatureMessageHeader(buffer, core);
            // The message actually sent can have a different body, so a test can present a
            // signature that does not match the content.
            Message message = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "urn:Restart", sentBody);
            message.Headers.Add(header);
            return message;
        }

        [Fact]
        public void SignatureWrittenByCoreIsVerifiedWithItsPublicKey()
        {
            ServerSignatureMessageHeader header = Receive(Signed("force", "force"));

            // Both bodies are "force", so the data and signature match under the core's public
            // key.
            Assert.True(new ObvilixCertificate(TestCertificate.PublicOnly()).ValidateSignature(header.MessageData, header.Signature));
        }

        [Fact]
        public void AlteredMessageFailsVerification()
        {
            ServerSignatureMessageHeader header = Receive(Signed("force", "altered"));

            // The signature covers "force" but the message carries "altered", so verification
            // returns false.
            Assert.False(new ObvilixCertificate(TestCertificate.PublicOnly()).ValidateSignature(header.MessageData, header.Signature));
        }
    }
}
