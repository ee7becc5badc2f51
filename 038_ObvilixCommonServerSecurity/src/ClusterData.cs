using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

using Obvilix.Console.Common;


namespace Obvilix.Common.Server.Security
{
    public class SecureCommCS
    {

        /// <summary>
        /// Generates a TripleDES 192 bit key for the session
        /// </summary>
        /// <returns>
        ///  SymmetricKey containing a byte array with the plaintext key, ready for encryption.
        /// </returns>
        public static SymmetricKey GenerateSymmetricKey()
        {
            return new SymmetricKey(CryptoLibrary.Generate3DESKey());
        }


        /// <summary>
        /// This method decodes the 'NegotiateKeyResponse' into a psuedo-SessionState object.  
        /// 
        /// This method is intended for use for 'v3.0' message NegotiateKeyResponse. Do not use this for newer versions.
        /// 
        /// </summary>
        /// <param name="responseString">This is the response received from the NegotiateKey function call.</param>
        /// <param name="certificateName"></param>
        /// Specifies the X.509 Certificate Common name to retrieve the local machine's private key.
        /// The appropriate private key component of the certificate is used to decode the negotiateKey message 
        /// (Public-key wrapped 192-bit TripleDES session key and the associated SessionState data)
        /// <param name="certificateThumbprint"></param>
        /// Specifies the exact certificate-thumbprint to retreive the local machine's private key. The supplied thumbprint is compared to the certificate found in the 
        /// X509 certificate store as per the certificate name (CN) and the appropriate private key component is used to decode theme essage
        /// <param name="bResponseCameFromDifferentPlatform"></param>
        /// A boolean, used by the native Win32 interop consumer to specify that the NegotiateKeyResponse message has its bytes in reverse order.
        /// The decryption process will then undo the reversed bits
        /// 
        /// Any other software specification that calls this method should specify the 'false' parameter for this parameter 
        ///  
        ///  
        /// <returns> 
        /// A SessionState object that contains the negotiated key, session ID, session-startup time and “lifetime” or “numUsesAllowed” as a parameter. 
        /// 
        /// You should store this SessionState object in your client-service context (or cookie), and this object should be passed to the core-SecureCommCS messages that require confidential transport.
        /// </returns>
        public static SessionState DecodeNegotiateKeyResponse(
            string responseString,
            string certificateName,
            string certificateThumbprint,
            bool bResponseCameFromDifferentPlatform
            )
        {
            X509Certificate2 x509Cert = new Obvilix.Common.CertificateManager.CertificateManager(certificateName).GetCertificateFromStore(
                certificateName,
                certificateThumbprint,
                System.Security.Cryptography.X509Certificates.StoreName.My,
                System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine
                );

            if (x509Cert == null)
            {
                String sMsg = "Cannot find the required certificate containing the private key for '" + certificateName + "', (thumbprint = " + certificateThumbprint + ") used to decode the negotiateKeyResponse.";

                throw new InvalidOperationException(sMsg);

            }

            if (!x509Cert.HasPrivateKey)
            {
                String sMsg = "Cannot find the required private key for '" + certificateName + "', (thumbprint = " + certificateThumbprint + ") used to decode the negotiateKeyResponse.";

                throw new KeyNotFoundException(sMsg);
            }

            return DecodeNegotiateKeyResponse(responseString, x509Cert, bResponseCameFromDifferentPlatform);

        }

        /// <summary>
        /// Overloaded method that returns psuedo-SessionState object (negotiated keys + session metadata as a PSESSION_STATE_HANDLE array of bytes)
        /// </summary>
        /// <param name="responseString"></param>
        /// This is the response received from the NegotiateKey function call.
        /// <param name="certificate"></param>
        /// <param name="bResponseCameFromDifferentPlatform"></param>
        /// A boolean, used by the native Win32 interop consumer to specify that the NegotiateKeyResponse message has its bytes in reverse order.
        /// The decryption process will then undo the reversed bits.
        /// Any other software specification that calls this method should specify the 'false' parameter for this parameter 
        ///  
        ///  
        /// <returns> 
        /// A SessionState object that contains the negotiated key, session ID, session-startup time and “lifetime” or “numUsesAllowed” as a parameter. 
        /// 
        /// You should store this SessionState object in your client-service context (or cookie), and this object should be passed to the core-SecureCommCS messages that require confidential transport.
        /// </returns>
        public static SessionState DecodeNegotiateKeyResponse(
            string responseString,
            X509Certificate2 certificate,
            bool bResponseCameFromDifferentPlatform)
        {
            Byte[] ByteStolenMsg = Convert.FromBase64String(responseString);
            System.Security.Cryptography.RSACryptoServiceProvider objRSAPrivateEncryption = (System.Security.Cryptography.RSACryptoServiceProvider)certificate.PrivateKey;
            SessionState returnSessionState = null;
            Byte[] ByteDecryptedMsgPartial = null;
            try
            {
                ByteDecryptedMsgPartial = CryptoLibrary.RSADecrypt(ByteStolenMsg, objRSAPrivateEncryption, false, bResponseCameFromDifferentPlatform);

            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                string strException = "There was an error decrypting the message. Security properties may not be configured properly. ";
                throw new SecureCommException(SecureCommException.ESecureCommReason.PrivatePublicKeyMismatch, strException);
            }
            if (ByteDecryptedMsgPartial != null)
            {
                returnSessionState = GetSessionStateFromNegotiateKeyResponse(ByteDecryptedMsgPartial, false);
            }
            return returnSessionState;
        }


        /// <summary>
        /// Method that encodes the client's response message that is returned to the client as a Negotiate KeyResponse Message
        /// </summary>
        /// <param name="key">
        /// A SymmetricKey object containing the 3DES key and the size of the key (in bytes).
        /// </param>
        /// <param name="clientTime">
        /// pusedo-SessionState 'clientTime' parameter. 
        /// 
        /// This is a DateTime object to be included in the returned message's pusedo-SessionState object.
        /// 
        /// The Session state's clientTime parameter is compared against existing ClientTime values that are stored in existing negotiatedKey component values.   
        ///   This is a replay-protection mechanism to help prevent against session-replay attacks  
        /// </param>
        /// 
        /// <param name="certificate">
        /// The certificate and its public key, used for encrypting the message payload.
        /// </param>
        /// <param name="numAllowedUsers">
        /// Specifies how many messages should be decrypted on the server-backend for each sessionID
        ///  - set this to '-1' for backward compat.  
        /// </param>
        /// <param name="lifetime">
        /// The time-period [i.e. TimeSpan object] for which this session should remain valid.  This should normally be three to five minutes)
        /// A TimeSpan of 0 seconds means this is only valid until the randomly-generated session ID has been used.
        /// </param>
        /// <param name="sessionState">
        /// An output parameter that is a SessionState object that contains the symmetric session key, session ID, session-startup time, its corresponding sessionKeySize in bytes 
        /// and its “numUsesAllowed per session ” or “lifetime of session” as session parameters. 
        /// 
        /// You should store this SessionState object in your client-service context (or cookie), and this object should be passed to the core-SecureCommCS messages that require confidential transport.
        /// </param>
        public static string EncodeNegotiateKeyResponse(
     SymmetricKey key,
     DateTime clientTime,
     X509Certificate2 certificate,
     int numAllowedUsers,
     TimeSpan lifetime,
     out SessionState sessionState
     )
        {
            sessionState = new SessionState();
            sessionState.SessionKey = key;
            sessionState.LastCallerTime = clientTime;
            sessionState.RemainingUses = numAllowedUsers;
            sessionState.SessionLifeTime = lifetime;
            byte[] randomBytes = new byte[4];
            using (System.Security.Cryptography.RNGCryptoServiceProvider i_Rand = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                i_Rand.GetBytes(randomBytes);
            }
            sessionState.SessionId = BitConverter.ToUInt32(randomBytes, 0) & 0x7FFFFFFF;
            sessionState.SessionStartTime = clientTime;

            Byte[] ByteMsg = SerializeSessionStateIntoNegotiateKeyResponseMessage(sessionState);

            System.Security.Cryptography.RSACryptoServiceProvider objRSAEncryption = (System.Security.Cryptography.RSACryptoServiceProvider)certificate.PublicKey.Key;

            return System.Convert.ToBase64String(CryptoLibrary.RSAEncrypt(ByteMsg, objRSAEncryption, false));
        }


        /// <summary>
        /// Overloaded method that provides the functionality of EncodeNegotiateKeyResponse( X509Cert..) if the consumer passes the Certificate Common Name as a parameter instead
        /// </summary>
        public static string EncodeNegotiateKeyResponse(
            SymmetricKey key,
            DateTime clientTime,
            string certificateName,
            string certificateThumbprint,
            int numAllowedUsers,
            TimeSpan lifetime,
            out SessionState sessionState
            )
        {
            Obvilix.Common.CertificateManager.CertificateManager certMgr = new Obvilix.Common.CertificateManager.CertificateManager(certificateName);
            return EncodeNegotiateKeyResponse(key, clientTime, certMgr.Certificate, numAllowedUsers, lifetime, out sessionState);

        }


        /// <summary>
        /// This method decodes the ciphertext only using the supplied symmetric key.  
        /// </summary>
        /// <param name="ciphertext">
        /// The ciphertext to be decrypted is received from a request or is encoded for a response. It is hereby assumed to be encoded in Base64 format.
        /// A Secure Communications Exception may be thrown in the event there are issues decrypting the data
        /// </param>
        /// <param name="symmKey">The symmetric 3DES key.</param>
        /// <returns>Returns the decrypted message</returns>
        public static string DecryptMessage(string ciphertext, SymmetricKey symmKey)
        {

            Byte[] bytesDecryptSessionKey = symmKey.KeyBytes;
            if ((bytesDecryptSessionKey != null) && (bytesDecryptSessionKey.Length != 0))
            {
                try
                {
                    return CryptoLibrary.Decrypt3DES(ciphertext, bytesDecryptSessionKey);
                }
                catch (Exception e)
                {
                    String str = "Error decrypting ciphertext. The ciphertext and/or session key may be invalid. ";

                    //retry decrypting using the decoding from base64 method;
                    // A 'double-encoding' situation can occur if the ciphertext was double-encoded into base64 and only the 'first round of complete base64' was encoded on the client-side application before invoking the interop.jar wrapper

                    try
                    {
                        Byte[] decodingFromBase64Helper = Convert.FromBase64String(ciphertext);
                        return CryptoLibrary.Decrypt3DES(System.Text.Encoding.Unicode.GetString(decodingFromBase64Helper), bytesDecryptSessionKey);
                    }
                    catch (FormatException)
                    {
                        /* Do nothing, as the ciphertext is malformed and cannot be successfully decrypted. 
                         * The exception from the first decryption attempt is retained below.
                         * */
                    }
                    catch (ArgumentNullException)
                    {
                        String exceptionStr = "Error decrypting ciphertext (2): The redecoding the ciphertext from Base64 returned a null byte array, the ciphertext is either encoded-empty or is is represents an empty encoded byte array.";

                        throw new SecureCommException(SecureCommException.ESecureCommReason.ErrorDecryptingData, exceptionStr, e);

                    }

                    throw new SecureCommException(SecureCommException.ESecureCommReason.ErrorDecryptingData, str, e);
                }
            }
            else
            {
                throw new InvalidOperationException("The SymmetricKey stored in the SessionState cannot be null nor be empty");
            }

        }


        /// <summary>
        /// This method encodes the plaintext using the supplied symmetric key ONLY.  
        /// </summary>
        /// <param name="plainText">
        /// The plaintext is the content to be encrypted using 3DES
        /// </param>
        /// <param name="symmKey">
        /// The symmetric key containing the key bytes and the size of the key in bytes.
        /// A Secure Communications Exception is thrown in the event there are issues encrypting the data
        /// </param>
        /// <returns> 
        /// This will return the message encrypted in Base64 encoding.
        /// 
        /// This method expects the key to be a 24-byte encryption key for 3DES.
        /// 
        /// The decryption logic, for compatible 'core-server' versions, is a mirror of this function 
        /// </returns>
        public static string EncryptMessage(string plainText, SymmetricKey symmKey)
        {
            Byte[] bytesEncryptSessionKey = symmKey.KeyBytes;
            if ((bytesEncryptSessionKey != null) && (bytesEncryptSessionKey.Length != 0))
            {
                try
                {
                    string s1 = CryptoLibrary.Encrypt3DES(plainText, bytesEncryptSessionKey);

                    return s1;
                }
                catch (Exception ex)
                {
                    string strException = "Error encrypting plaintext. ";

                    throw new SecureCommException(SecureCommException.ESecureCommReason.ErrorEncryptingData,
                        strException, ex);
                }
            }
            else
            {
                throw new InvalidOperationException("The SymmetricKey stored in the SessionState cannot be null nor be empty");
            }

        }


        /// <summary>
        /// This method extracts the Negotiate KeyResponse details and packages them into a SessionState object.  
        /// </summary>
        /// <param name="negotiateKeyResponseStruct">
        /// This is the response received from the NegotiateKey function call which has been decrypted.
        /// </param>
        /// <returns> 
        /// The Session State contains the negotiated key, session ID, session-startup time and “lifetime” or “numUsesAllowed” as a parameter.
        /// </returns>


        private static SessionState GetSessionStateFromNegotiateKeyResponse(Byte[] negotiateKeyResponseStruct,
            bool reverseByteOrder
            )
        {
            //Function should compile this SessionState 
            Byte[] SessionKeyStorage = null;
            SessionState returnSessionState = new SessionState();
            int index = 0;
            Byte[] VersionNumber_Storage = new Byte[4];       //4 bytes        
            for (int counter = 0; counter < 4; counter++)
            {
                VersionNumber_Storage[counter] = negotiateKeyResponseStruct[index++];
            }
            Byte[] KeySizeBytes = new Byte[4];       //4 bytes        
            for (int counter = 0; counter < KeySizeBytes.Length; counter++)
            {
                KeySizeBytes[counter] = negotiateKeyResponseStruct[index++];
            }
            uint KeySizeBytes2 = BitConverter.ToUInt32(KeySizeBytes, 0);
            Byte[] dataKey = new Byte[KeySizeBytes2];
            for (int counter = 0; counter < KeySizeBytes2; counter++)
            {
                dataKey[counter] = negotiateKeyResponseStruct[index++];
            }
            Byte[] SessionId_Storage = new Byte[4];       //4 bytes        
            for (int counter = 0; counter < 4; counter++)
            {
                SessionId_Storage[counter] = negotiateKeyResponseStruct[index++];
            }
            Byte[] StartTime_Storage = new Byte[8];       //8 bytes        
            for (int counter = 0; counter < 8; counter++)
            {
                StartTime_Storage[counter] = negotiateKeyResponseStruct[index++];
            }
            Byte[] ClientTime_Storage = new Byte[8];       //8 bytes        
            for (int counter = 0; counter < 8; counter++)
            {
                ClientTime_Storage[counter] = negotiateKeyResponseStruct[index++];
            }
            Byte[] sessionLifetime_Storage = new Byte[4];       //4 bytes        
            for (int counter = 0; counter < 4; counter++)
            {
                sessionLifetime_Storage[counter] = negotiateKeyResponseStruct[index++];
            }
            Byte[] RemainingUses_Storage = new Byte[4];       //4 bytes        
            for (int counter = 0; counter < 4; counter++)
            {
                RemainingUses_Storage[counter] = negotiateKeyResponseStruct[index++];
            }

            int versionNumberOnServer = BitConverter.ToInt32(VersionNumber_Storage, 0);
            //if the server byte-streamed the resulting bytes in reverse order, we need to byte-swap the session key byte array
            returnSessionState.VersionNumber = versionNumberOnServer;
            if (reverseByteOrder)
            {
                Byte[] reverseDataKey = new Byte[KeySizeBytes2];

                for (int i = 0; i < KeySizeBytes2; ++i)
                {
                    reverseDataKey[i] = dataKey[KeySizeBytes2 - 1 - i];
                }

                SessionKeyStorage = reverseDataKey;
            }
            else
            {
                /* consider this as .Net->NativeCpp or .Net->Java interop call by default) */
                SessionKeyStorage = dataKey;
            }

            DateTime time_epoch_start = new DateTime(1970, 1, 1, 0, 0, 0);  //This is the UTC epoch start time)
            DateTime returndata_StartTime = time_epoch_start;
            DateTime returndata_ClientTime = time_epoch_start;

            returnSessionState.SessionKey = new SymmetricKey(SessionKeyStorage);
            returnSessionState.SessionId = BitConverter.ToUInt32(SessionId_Storage, 0);
            TimeSpan t_Start = TimeSpan.FromSeconds(BitConverter.ToInt64(StartTime_Storage, 0));
            returnSessionState.SessionStartTime = returndata_StartTime.Add(t_Start);
            TimeSpan t_Client = TimeSpan.FromSeconds(BitConverter.ToInt64(ClientTime_Storage, 0));
            returnSessionState.LastCallerTime = returndata_ClientTime.Add(t_Client);
            returnSessionState.SessionLifeTime = TimeSpan.FromSeconds(BitConverter.ToUInt32(sessionLifetime_Storage, 0));
            returnSessionState.RemainingUses = BitConverter.ToInt32(RemainingUses_Storage, 0);

            return returnSessionState;
        }

        /// <summary>
        /// This method returns a byte-stream of data serialized into an ordered sequence that can be unpackaged on the native target-platform.
        /// </summary>
        /// <param name="sessionStateToSerialize">
        /// The SessionState Data that is to be serialized into a byte array
        /// </param>
        /// <returns> 
        /// An ordered byte-stream sequence of data that represents the SessionState data as a byte array to machines of different architectures
        /// </returns>
        private static Byte[] SerializeSessionStateIntoNegotiateKeyResponseMessage(SessionState sessionStateToSerialize)
        {
            //           parameter name   size    comment
            //            ---   version_number   32/uint32 bits - First element of challenge string. (The central system stores this in its database)
            //            ---   key_size        32/uint32-bit 32-bit unsigned int, specifies the number of bytes of the proceeding key.
            //            ---   key (two-way)   i.e.   length = <KeySize>(uint32 bytes) bytes > set to 24 long for 3DES.
            //            ---   SessionId       32/uint32 bits . Randomized number generated for this request. (Avoid replay attacks)
            //            ---   Time started    64/UNIX-epochtime in Seconds. The current time of the machine running this portion of the code.
            //            ---   Time stamp      64/UNIX-epoch time in Seconds. The time the deployment task should be used till. (This is stored in the DB)
            //            ---   SessionLifetime 32/uint32 bits (in seconds). i.e. how long a session state will last before it expires
            //            ---   RemainingUses   32/int32 bits. i.e. the amount of uses left for this session
            //            

            int numBytesOfVersionNum = 0x04;            // 4 bytes
            int numBytesOfKeySize = 0x04;               // 4 bytes  -- length of the key used.

            int numBytesOfSessionId = 0x04;             // 4 bytes  
            int numBytesOfTimestamp = 0x08;             // 8 bytes (time_t object is 8 bytes)
            int numBytesOfClientTime = 0x08;           // 8 bytes (also a time_t object)
            int numBytesOfSessionLifetime = 0x04;       // 4 bytes  --- The length of the session's lifetime in seconds
            int numBytesOfUsesLeft = 0x04;              // 4 bytes --- The number of uses left

            int numBytesOfKey = Convert.ToInt32(sessionStateToSerialize.SessionKey.KeySizeInBytes);

            // This is how many bytes we send to the central-server versus just the front-end payload:
            int getMsgSize = (
                numBytesOfVersionNum +
                numBytesOfKeySize +
                numBytesOfKey +
                numBytesOfSessionId +
                numBytesOfTimestamp +
                numBytesOfClientTime +
                numBytesOfSessionLifetime +
                numBytesOfUsesLeft
                );

            //This is only a helper-datatype that is used to collect the bytes to return (since a byte-stream datatype does not exist in .Net). I can send this to the callee (interop) using .Net byte-array datatype

            List<byte> i_list = new List<byte>(0);

            SymmetricKey sessionKeyToUse = sessionStateToSerialize.SessionKey;

            Byte[] pbyKeyVal = sessionKeyToUse.KeyBytes;
            uint dwKeyLen = sessionKeyToUse.KeySizeInBytes;

            DateTime timeEpochStart = new DateTime(1970, 1, 1, 0, 0, 0);
            Byte[] cCopyBytes;

            int bytesWritten = 0x00;

            //1-untrusted - add version number
            cCopyBytes = System.BitConverter.GetBytes(sessionStateToSerialize.VersionNumber);
            i_list.AddRange(cCopyBytes);
            bytesWritten += cCopyBytes.Length;      //This is a double-check to ensure messages always have the expected length

            //2-add key size
            cCopyBytes = System.BitConverter.GetBytes(dwKeyLen);
            i_list.AddRange(cCopyBytes);
            bytesWritten += cCopyBytes.Length;

            //3-add key
            i_list.AddRange(pbyKeyVal);
            bytesWritten += pbyKeyVal.Length;

            //4-untrusted - add random id
            cCopyBytes = System.BitConverter.GetBytes(sessionStateToSerialize.SessionId);
            i_list.AddRange(cCopyBytes);
            bytesWritten += cCopyBytes.Length;

            //5-add start time
            TimeSpan t_localTimeSessionTool = (sessionStateToSerialize.SessionStartTime - timeEpochStart);

            cCopyBytes = System.BitConverter.GetBytes(System.Convert.ToInt64(t_localTimeSessionTool.TotalSeconds));
            i_list.AddRange(cCopyBytes);
            bytesWritten += cCopyBytes.Length;

            //6-add time stamp (client-time)
            //timestamp should be from central server

            TimeSpan t_clientTimeSessionTool = (sessionStateToSerialize.LastCallerTime - timeEpochStart);

            cCopyBytes = System.BitConverter.GetBytes(System.Convert.ToInt64(t_clientTimeSessionTool.TotalSeconds));
            i_list.AddRange(cCopyBytes);
            bytesWritten += cCopyBytes.Length;

            //7-add session lifetime
            cCopyBytes = System.BitConverter.GetBytes(Convert.ToUInt32(sessionStateToSerialize.SessionLifeTime.TotalSeconds));
            i_list.AddRange(cCopyBytes);
            bytesWritten += cCopyBytes.Length;

            //8-add remaining uses
            cCopyBytes = System.BitConverter.GetBytes(sessionStateToSerialize.RemainingUses);
            i_list.AddRange(cCopyBytes);
            bytesWritten += cCopyBytes.Length;

            //The bytesWritten counter's value MUST ALWAYS match the expected message size once data has been serialized into the i_list.

            if (bytesWritten != getMsgSize)
            {
                throw new System.IO.InvalidDataException("The written-bytes counter does not match the expected data size");
            }

            if (i_list.Count != getMsgSize)
            {
                throw new System.IO.InvalidDataException("The size of the data that was written is not the expected data size");
            }

            return i_list.ToArray();

        }




    }



    /// <summary>
    ///  A simple custom exception class setup. The intent of this class is that the front-end interop call consumer can elaborate further on the underlying issue 
    ///  Example scenario, if the consuming-user specifies the wrong public key and the session key negotiation process fails, the consumer can specify
    ///  that the potential underlying incompatibility may be the certificate contents and should be verified.
    /// </summary>

    #region CustomSecureCommException

    public class SecureCommException : Exception
    {
        private ESecureCommReason m_Reason;

        #region public Properties

        public ESecureCommReason Reason
        {
            get { return m_Reason; }
        }

        #endregion Properties

        #region constructors
        /// <summary> Main constructor for the SecureCommException
        /// </summary>
        /// 
        /// <param name="eSecureCommReason"> The reason the exception occured </param>
        public SecureCommException(ESecureCommReason eSecureCommReason)
        {
            this.m_Reason = eSecureCommReason;
        }


        /// <summary> Conctructor with error messages
        /// </summary>
        /// <param name="message"> the error message thrown</param>
        public SecureCommException(ESecureCommReason eSecureCommReason, string message)
            : base(message)
        {
            this.m_Reason = eSecureCommReason;
        }

        /// <summary> Conctructor with error messages and the reason for the Exception
        /// </summary>
        /// <param name="message"> the error message thrown</param>
        public SecureCommException(ESecureCommReason eSecureCommReason, string message, Exception innerException)
            : base(message, innerException)
        {
            this.m_Reason = eSecureCommReason;
        }

        public SecureCommException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
        #endregion

        #region Enums

        public enum ESecureCommReason
        {
            PrivatePublicKeyMismatch,
            SessionKeyMismatch,
            ErrorRetrievingSessionKeyResponse,
            ErrorEncryptingData,
            ErrorDecryptingData,
            ErrorRetrievingPublicKey,
            ESecureCommReason_Unknown
        };
        #endregion
    }   // SecureCommException
    #endregion

}
