using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Obvilix.Console.Common;
using Obvilix.Common.CertificateManager;


namespace Obvilix.Common.Server.Security
{
    /// <summary>
    /// CryptoLibrary provides basic functions for the Secure Communications Library
    /// </summary>
    public class CryptoLibrary
    {
        private RSACryptoServiceProvider m_RSACryptoServiceProvider;

        public CryptoLibrary()
        {
            m_RSACryptoServiceProvider = new RSACryptoServiceProvider(2048);
        }


        /// <summary>Generates an RSA public key parameters to be used for RSA encryption.</summary>
        /// <returns>
        /// A Public RSA Key parameter  
        ///      Modulus (Base64 encoded)
        ///      Exponent (Base64 encoded - Exponent is typically 10001)
        /// </returns>
        public RSAParameters GenerateRSAPublicParameters()
        {
            if (m_RSACryptoServiceProvider == null)
            {
                m_RSACryptoServiceProvider = new RSACryptoServiceProvider();
            }


            return m_RSACryptoServiceProvider.ExportParameters(false);
        }

        /// <summary>Generates an RSA private key parameters to be used for RSA decryption.</summary>
        /// <returns>
        /// A Private RSA Key parameter
        ///      Modulus (Base64 encoded)
        ///      Exponent (Base64 encoded - Exponent is typically 10001)
        ///      D
        ///      DP
        ///      DQ
        ///      P
        ///      Q
        ///      InverseQ
        /// </returns>
        public RSAParameters GenerateRSAPrivateParameters()
        {
            if (m_RSACryptoServiceProvider == null)
            {
                m_RSACryptoServiceProvider = new RSACryptoServiceProvider();
            }
            return m_RSACryptoServiceProvider.ExportParameters(true);
        }


        /// <summary>Encrypts data using a RSA public key</summary>
        /// <param name="DataToEncrypt">Ciphertext to encrypt</param>
        /// <param name="rsaCryptoServiceProvider">RSACryptoServiceProvider object or derived class</param>
        /// <param name="DoOAEPPadding">TRUE caller wants OAEP padding. False if Windows Legacy should be used.</param>
        /// <returns>The encrypted ciphertext, in a binary form</returns>
        public static byte[] RSAEncrypt(byte[] DataToEncrypt, RSACryptoServiceProvider rsaCryptoServiceProvider, bool DoOAEPPadding)
        {
            try
            {
                return rsaCryptoServiceProvider.Encrypt(DataToEncrypt, DoOAEPPadding);
            }

            catch (CryptographicException e)
            {
                Tracing i_Trace = new Tracing("CoreServer", "CryptoLib");
                string sMsg = "Error in CryptoLib.RSAEncrypt: Cryptographic exception encountered. ";
                if ((e.Message != null) && (e.Message != string.Empty))
                {
                    sMsg += ("Exception: " + e.Message);
                }

                if ((e.InnerException != null) && (e.Message != null) && (e.Message != string.Empty))
                {
                    sMsg += ("Exception: " + e.Message);
                }

                i_Trace.Error(sMsg, e);
                return null;
            }
        }

        /// <summary>Decrypts data using a RSA private key. Data is assumed in big-endian format.</summary>
        /// <param name="DataToDecrypt">Ciphertext data stream to decrypt</param>
        /// <param name="rsaCryptoServiceProvider">RSACryptoServiceProvider object or derived class</param>
        /// <param name="DoOAEPPadding">TRUE caller wants OAEP padding. False if Windows Legacy should be used.</param>
        /// <param name="bReverseBytes">Whether the DataToDencrypt bytes should be reversed before decrypting ( The CryptoLibrary expects the byte data to be in little-endian format)</param>
        /// <returns>The decrypted ciphertext</returns>
        public static byte[] RSADecrypt(byte[] DataToDecrypt, RSACryptoServiceProvider rsaCryptoServiceProvider, bool DoOAEPPadding, bool bReverseBytes)
        {
            byte[] bytesToDecrypt = null;


            try
            {
                // reverse the bytes in the byte[] array
                if (bReverseBytes == true)
                    bytesToDecrypt = DataToDecrypt.Reverse().ToArray();
                else
                    bytesToDecrypt = DataToDecrypt;
                return rsaCryptoServiceProvider.Decrypt(bytesToDecrypt, DoOAEPPadding);
            }

            catch (CryptographicException e)
            {
                Tracing i_Trace = new Tracing("CoreServer", "CryptoLib");
                string sMsg = "Error in CryptoLib.RSADecrypt: Cryptographic exception encountered. ";
                if ((e.Message != null) && (e.Message != string.Empty))
                {
                    sMsg += ("Exception: " + e.Message);
                }

                if ((e.InnerException != null) && (e.Message != null) && (e.Message != string.Empty))
                {
                    sMsg += ("Exception: " + e.Message);
                }

                i_Trace.Error(sMsg, e);
                throw;
            }
        }

        /// <summary> Encrypts the plainTextToEncode array using AES
        /// </summary>
        /// 
        /// <param name="plainTextToEncode">Data to Encrypt</param>
        /// 
        /// <returns>A byte array containing the encrypted data, using AES</returns>
        public byte[] EncryptUsingAES(string plainTextToEncode)
        {
            ICryptoTransform cryptoTransform = SymmetricAlgorithm.Create("Rijndael").CreateEncryptor();

            System.Console.WriteLine("Plaintext message is: \"" + plainTextToEncode + "\"");
            byte[] plainTextInBytes = Encoding.UTF8.GetBytes(plainTextToEncode);

            // Write all the encrypted bytes into memory stream
            //--------------------------------------
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
            cryptoStream.Write(plainTextInBytes, 0, plainTextInBytes.Length);
            cryptoStream.Close();

            byte[] encryptedData = memoryStream.ToArray();

            // Convert them from bytes to hexadecimal string
            //----------------------------------------------------
            StringBuilder stringBuilder = new StringBuilder();
            foreach (byte data in encryptedData)
            {
                //Conversion of byte to hexadecimal
                // hex would be a lower case string.
                string hex = Convert.ToString(data, 16);

                stringBuilder.Append(hex);
            }
            string encryptedString = stringBuilder.ToString();


            System.Console.WriteLine("Encrypted string is (in Hexadecimal): \"" + encryptedString + "\"");

            return encryptedData;
        }

        /// <summary> Decrypts the chiphertext, using AES and returns the decoded plaintext.
        /// </summary>
        /// 
        /// <param name="encryptedData">Encrypted data.</param>
        /// 
        /// <returns>The decrypted plaintext as a string</returns>
        public string DecryptUsingAES(byte[] encryptedData)
        {
            ICryptoTransform cryptoTransform = SymmetricAlgorithm.Create("Rijndael").CreateDecryptor();

            // Convert them from bytes to hexadecimal string
            //----------------------------------------------------
            StringBuilder stringBuilder = new StringBuilder();
            foreach (byte data in encryptedData)
            {
                //Conversion of byte to hexadecimal
                // hex would be a lower case string.
                string hex = Convert.ToString(data, 16);

                stringBuilder.Append(hex);
            }
            string encryptedString = stringBuilder.ToString();
            System.Console.WriteLine("Encrypted data (in Hexadecimal) is: \"" + encryptedString + "\"");


            MemoryStream memoryStream = new System.IO.MemoryStream();

            CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);

            cryptoStream.Write(encryptedData, 0, encryptedData.Length);

            cryptoStream.Close();

            byte[] plaintext = memoryStream.ToArray();

            string plainTextReturned = Encoding.UTF8.GetString(plaintext);
            System.Console.WriteLine("Decrypted string is: \"" + plainTextReturned + "\"");

            return plainTextReturned;
        }

        /// <summary>Encrypts plainText using AES-256 and the defined Passphrase,  initVector, saltValue, hashAlgorithm, initVector, passwordIterations, keySize.</summary>
        /// <param name="plainText">Data to encrypt</param>
        /// <param name="passPhrase">Used to derive encryption key</param>
        /// <param name="saltValue">Used to derive encryption key</param>
        /// <param name="hashAlgorithm">Used to derive encryption key</param>
        /// <param name="passwordIterations">Used to derive encryption key</param>
        /// <param name="initVector">Used to derive encryption key</param>
        /// <param name="keySize">Used to derive encryption key</param>
        /// <returns>Base64-encoded ciphertext</returns>
        public static string EncryptAES(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // Convert strings into byte arrays.
            // Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8 encoding.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our plaintext into a byte array.
            // Let us assume that plaintext contains UTF8-encoded characters.
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // First, we must create a password, from which the key will be derived.
            // This password will be generated from the specified passphrase and 
            // salt value. The password will be created using the specified hash 
            // algorithm. Password creation can be done in several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate encryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream();

            // Define cryptographic stream (always use Write mode for encryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            // Start encrypting.
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Finish encrypting.
            cryptoStream.FlushFinalBlock();

            // Convert our encrypted data from a memory stream into a byte array.
            byte[] cipherTextBytes = memoryStream.ToArray();

            // Close both streams.
            memoryStream.Close();
            cryptoStream.Close();

            // Convert encrypted data into a base64-encoded string.
            string cipherText = Convert.ToBase64String(cipherTextBytes);

            // Return encrypted string.
            return cipherText;
        }


        /// <summary>Decrypts cipherText using AES-256 and the defined Passphrase, initVector, saltValue, hashAlgorithm, initVector, passwordIterations, keySize.</summary>
        /// <param name="cipherText">Ciphertext to decrypt</param>
        /// <param name="passPhrase">Used to derive encryption key</param>
        /// <param name="saltValue">Used to derive encryption key</param>
        /// <param name="hashAlgorithm">Used to derive encryption key</param>
        /// <param name="passwordIterations">Used to derive encryption key</param>
        /// <param name="initVector">Used to derive encryption key</param>
        /// <param name="keySize">Used to derive encryption key</param>
        /// <returns>Decrypt plaintext</returns>
        public static string DecryptAES(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // Convert strings defining encryption key characteristics into byte arrays.
            // Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8 encoding.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            // First, we must create a password, from which the key will be 
            // derived. This password will be generated from the specified 
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate decryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

            // Define cryptographic stream (always use Read mode for encryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decrypting.
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

            // Close both streams.
            memoryStream.Close();
            cryptoStream.Close();

            // Convert decrypted data into a string. 
            // Let us assume that the original plaintext string was UTF8-encoded.
            string plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

            // Return decrypted string.
            return plainText;
        }

        /// <summary>Encrypts a string using TripleDES with the supplied 3DES key. This function will return a Base64 encoded string</summary> 
        /// <param name="plainText">The plain-text to encrypt</param>
        /// <param name="passKey">The 3DES key bytes</param>
        /// <returns>Returns a Base64 encoded string</returns>
        public static string Encrypt3DES(string plainText, byte[] passKey)
        {
            // Convert plaintext to byte array
            // Default string encoding in .NET is UTF-8, however this is a way to explicitly ensure it is encoded in UTF-8
            byte[] clearBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            byte[] pw = passKey;

            // Construct a TripleDES Key using our password.
            TripleDESCryptoServiceProvider tdesKey = new TripleDESCryptoServiceProvider();
            tdesKey.Mode = CipherMode.CBC; // Cipher Block Chaining is needed. The default mode is CBC anyways

            // Populate the Key valud of the TripleDES provider
            tdesKey.Key = pw;

            // Initialization vector is 8 bytes long.
            // If we use full 24 byte pw, .NET framework will throw an exception
            // Reserve the first 8 bytes of the 24 byte pw as the IV.
            byte[] iv = new byte[8];
            Array.Copy(pw, iv, 8);
            tdesKey.IV = iv;

            // Use PKCS7 padding
            tdesKey.Padding = PaddingMode.PKCS7;

            // Create an encryptor using our TripleDES provider
            ICryptoTransform enc = tdesKey.CreateEncryptor(pw, tdesKey.IV);

            // Create a crypto stream
            MemoryStream msEncrypt = new MemoryStream();
            CryptoStream encStream = new CryptoStream(msEncrypt, enc, CryptoStreamMode.Write);

            // Encrypt plainText into a byte array
            encStream.Write(clearBytes, 0, clearBytes.Length);
            encStream.FlushFinalBlock();
            encStream.Close();
            msEncrypt.Close();

            // Encode the encrypted byte array into Base64 format to ensure it is non-lossy
            // during the transmission over transport-level protocol
            return Convert.ToBase64String(msEncrypt.ToArray());
        }


        /// <summary>Decrypts a Base64 encoded cipher-text back into a string.</summary> 
        /// <param name="cipherText">The cipher-text to decrypt (Base64 encoded).</param>
        /// <param name="tdesKey">The 3DES key bytes.</param>
        /// <returns>Returns a Unicode-decoded string containing the decrypted cipher-text.</returns>
        public static string Decrypt3DES(string cipherText, byte[] tdesKey)
        {
            // Convert the text from Base64 to Binary
            byte[] ciphertext = Convert.FromBase64String(cipherText);

            byte[] passKey = tdesKey;

            // Set up our TripleDES Provider
            TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider()
            {
                Key = passKey,
                Mode = CipherMode.CBC
            };

            // Initialization vector is 8 bytes long.
            // If we use full 24 byte pw, .NET framework will throw an exception
            // Reserve the first 8 bytes of the 24 byte pw as the IV.
            byte[] iv = new byte[8];
            Array.Copy(tdesKey, iv, 8);
            tdesProvider.IV = iv;

            // Create our decryptor based our TripleDES Provider
            byte[] InitializationVector = tdesProvider.IV;
            ICryptoTransform tdesDecryptor = tdesProvider.CreateDecryptor(passKey, InitializationVector);

            // Decrypt the byte array containing our cipher-text into a plain-text byte array
            MemoryStream msDecrypt = new MemoryStream(ciphertext);
            CryptoStream csDecrypt = new CryptoStream(msDecrypt, tdesDecryptor, CryptoStreamMode.Read);

            // Since we don't know the size beforehand, decrypted bytes will never
            // be longer than cipher-text bytes, so use that
            byte[] decryptedBytes = new byte[ciphertext.Length];
            int numDecryptedBytes = csDecrypt.Read(decryptedBytes, 0, decryptedBytes.Length);
            msDecrypt.Close();
            csDecrypt.Close();

            // Turn the decrypted bytes back into a string (note numDecryptedBytes parameter -- it doesn't
            //  simply go from the starting index of 0 to the end -- our decrypted byte array may contain 
            //  trailing 0's that are not part of the text!)
            return Encoding.Unicode.GetString(decryptedBytes, 0, numDecryptedBytes);
        }

        /// <summary>Placeholder function, for future use, to encrypt the message using a Wrapped Key Blob either AES (or 3DES).</summary>
        public static string EncryptDataWithSessionKeyBlob(byte[] sessionKey, string b64Wrapped_b64RSASessionKeySimpleBlob)
        {
            return Encrypt3DES("Hello", sessionKey);
        }

        /// <summary>
        /// This function generates a 192-bit 3DES key
        /// </summary>
        /// <returns> a byte array containing the new 192-bit 3DES key</returns>
        public static byte[] Generate3DESKey()
        {
            TripleDESCryptoServiceProvider t1 = new TripleDESCryptoServiceProvider();
            t1.GenerateKey();

            return t1.Key;
        }

        /// <summary>
        /// Returns the IV vector for a given Triple DES (Des-Ede3) 192 bit symmetric key
        /// </summary>
        /// <param name="TripleDES192bitKey">A 192 bit key used to derive the IV</param>
        /// <returns>a byte array containing the IV used by a TripleDES (Des-Ede192 cipher)</returns>
        public static byte[] Derive_InitializationVector_From_3DESKey(byte[] TripleDES192bitKey)
        {
            TripleDESCryptoServiceProvider ti1 = new TripleDESCryptoServiceProvider();
            byte[] iv = new byte[8];
            Array.Copy(TripleDES192bitKey, iv, 8);
            return iv;
        }
    }
}
