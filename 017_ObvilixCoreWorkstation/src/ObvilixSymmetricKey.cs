using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.IO;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// This class defines the symmetric key used to encrypt data
    /// </summary>
    [DataContract(Namespace = "http://www.obvilix.com")]
    public class ObvilixSymmetricKey
    {
        [DataMember]
        byte[] IV { get; set; }
        [DataMember]
        byte[] Key { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ObvilixSymmetricKey"/> class.
		/// </summary>
		/// <param name="copy">The copy.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		public ObvilixSymmetricKey(ObvilixSymmetricKey copy)
        {
            if (copy == null)
            {
                throw new ArgumentNullException("copy");
            }

            this.Key = copy.Key;
            this.IV = copy.IV;
        }

        /// <summary>
        /// Initializes a new instance with a newly generated key and IV
        /// </summary>
        public ObvilixSymmetricKey()
        {
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.GenerateIV();
            tdes.GenerateKey();
            this.Key = tdes.Key;
            this.IV = tdes.IV;
            tdes.Clear();
        }

        /// <summary>
        /// Converts to Rijndael.
        /// </summary>
        /// <returns>RijndaelManaged.</returns>
        public RijndaelManaged ToRijndael()
        {
            RijndaelManaged rijndael = new RijndaelManaged() { Key = this.Key };
            byte[] iv = new byte[rijndael.BlockSize / 8];
            Array.Copy(this.IV, iv, Math.Min(this.IV.Length, iv.Length));
            rijndael.IV = iv;
            return rijndael;
        }

        /// <summary>
        /// Converts to triple DES.
        /// </summary>
        /// <returns>TripleDESCryptoServiceProvider.</returns>
        public TripleDESCryptoServiceProvider ToTripleDES()
        {
            return new TripleDESCryptoServiceProvider() { Key = this.Key, IV = this.IV };
        }

        /// <summary>
        /// Encrypts the specified certificate.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void Encrypt(ObvilixCertificate certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            this.IV = certificate.Encrypt(this.IV);
            this.Key = certificate.Encrypt(this.Key);
        }

        /// <summary>
        /// Decrypts the specified certificate.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.InvalidOperationException">Certificate must have private key to decrypt SymmetricKey</exception>
        public void Decrypt(ObvilixCertificate certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            if (!certificate.Certificate.HasPrivateKey)
            {
                throw new InvalidOperationException("Certificate must have private key to decrypt SymmetricKey");
            }

            RSACryptoServiceProvider rsa =
                certificate.Certificate.PrivateKey as RSACryptoServiceProvider;
            this.IV = rsa.Decrypt(this.IV, true);
            this.Key = rsa.Decrypt(this.Key, true);
        }

        /// <summary>
        /// Encrypts data using the triple DES key/IV
        /// </summary>
        /// <param name="plaintextBytes"></param>
        /// <returns></returns>
        public byte[] Encrypt(byte[] plaintextBytes)
        {
            if (plaintextBytes == null)
            {
                throw new ArgumentNullException("plaintextBytes");
            }

            byte[] ciphertextBytes;
            ICryptoTransform cryptor = ToTripleDES().CreateEncryptor();
            using (MemoryStream memoryWriter = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(memoryWriter, cryptor, CryptoStreamMode.Write))
                {
                    csEncrypt.Write(plaintextBytes, 0, plaintextBytes.Length);
                    csEncrypt.FlushFinalBlock();
                }

                ciphertextBytes = memoryWriter.ToArray();
            }
            return ciphertextBytes;
        }

        /// <summary>
        /// Decrypts data using the triple DES key/IV
        /// </summary>
        /// <param name="ciphertextBytes"></param>
        /// <returns></returns>
        public byte[] Decrypt(byte[] ciphertextBytes)
        {
            if (ciphertextBytes == null)
            {
                throw new ArgumentNullException("ciphertextBytes");
            }

            byte[] plaintextBytes = new byte[ciphertextBytes.Length];
            int decryptedByteCount = 0;

            ICryptoTransform cryptor = ToTripleDES().CreateDecryptor();
            using (MemoryStream memoryReader = new MemoryStream(ciphertextBytes))
            {
                using (CryptoStream csDecrypt = new CryptoStream(memoryReader, cryptor, CryptoStreamMode.Read))
                {
                    decryptedByteCount = csDecrypt.Read(plaintextBytes, 0, plaintextBytes.Length);
                }
            }
            byte[] outbuf = new byte[decryptedByteCount];
            Array.Copy(plaintextBytes, outbuf, decryptedByteCount);
            return outbuf;
        }
    }
}
