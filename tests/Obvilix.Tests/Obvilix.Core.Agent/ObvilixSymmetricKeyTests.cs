/*
 * Checks the symmetric key both ways. Data encrypted with a key decrypts back to the same bytes. A
 * copy of the key can be encrypted with the core's public certificate, recovered with the private
 * key, and still decrypt data sealed by the original.
 */
using System.Linq;
using System.Text;
using Obvilix.CoreWorkstation;
using Xunit;

namespace Obvilix.Tests.Agent
{
    public class ObvilixSymmetricKeyTests
    {
        [Fact]
        public void EncryptsAndDecryptsData()
        {
            var key = new ObvilixSymmetricKey();
            // Seventeen characters repeated 300 times give 5100 bytes, enough to span many cipher
            // blocks.
            byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("workstation data ", 300)));

            byte[] cipher = key.Encrypt(data);

            // Only the first data.Length bytes are compared, because the cipher can be longer than
            // the input.
            Assert.NotEqual(data, cipher.Take(data.Length).ToArray());
            Assert.Equal(data, key.Decrypt(cipher));
        }

        [Fact]
        public void KeyEncryptedWithCorePublicKeyIsRecoveredWithItsPrivateKey()
        {
            var key = new ObvilixSymmetricKey();
            byte[] cipher = key.Encrypt(Encoding.UTF8.GetBytes("secret"));

            // The agent sends the session key encrypted with the core's public certificate.
            var sent = new ObvilixSymmetricKey(key);
            // The copy is encrypted, so the original key stays usable.
            sent.Encrypt(new ObvilixCertificate(TestCertificate.PublicOnly()));

            sent.Decrypt(new ObvilixCertificate(TestCertificate.WithPrivateKey()));
            // The recovered copy decrypts a cipher made by the original key, which shows the copy
            // carries the same key material.
            Assert.Equal("secret", Encoding.UTF8.GetString(sent.Decrypt(cipher)));
        }
    }
}
