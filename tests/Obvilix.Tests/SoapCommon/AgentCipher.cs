using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Obvilix.Tests.SoapCommon
{
    /// <summary>
    /// The agent's side of the session cipher: 3DES with the session key, the key's first 8 bytes
    /// as IV; it sends UTF-16 text and reads the server's UTF-8 text.
    /// </summary>
    static class AgentCipher
    {
        public static string Encrypt(string text, byte[] key)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            using (var tdes = Create(key))
            {
                return Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string Decrypt(string cipherText, byte[] key)
        {
            byte[] bytes = Convert.FromBase64String(cipherText);
            using (var tdes = Create(key))
            {
                return Encoding.UTF8.GetString(tdes.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        static TripleDES Create(byte[] key)
        {
            return new TripleDESCryptoServiceProvider { Key = key, IV = key.Take(8).ToArray() };
        }
    }
}
