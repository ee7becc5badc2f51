using System;
using System.Text;

namespace Obvilix.Server.SoapComm
{
    /// <summary>
    /// A base64 encoder/decoder.
    /// </summary>
    public static class Base64Codec
    {
        #region Constructors

        /// <summary>
        /// The class holds no state, so this static constructor has nothing to set up.
        /// </summary>
        static Base64Codec()
        {
        }

        #endregion

        #region Encoder/Decoders

        /// <summary>
        /// Encodes a string to a base64 string.
        /// </summary>
        /// <param name="strToEncode">The un-encoded string.</param>
        /// <returns>The base64 encoded string</returns>
        public static string EncodeString(string strToEncode)
        {
            // This seems to be required to make sure that a \0
            // gets sent over otherwise the encoded byte-stream
            // ends up being null...
            string toEncode = strToEncode + "\0";
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(toEncode));
        }

        /// <summary>
        /// Decodes a base64 encoded string to a unicode string
        /// </summary>
        /// <param name="b64StrToDecode">The base64 encoded string</param>
        /// <returns>The unicode string</returns>
        public static string DecodeToUnicodeString(string b64StrToDecode)
        {
            byte[] codedBytes = Convert.FromBase64String(b64StrToDecode);

            // This reads the bytes as UTF-16 little-endian, two bytes per character, not as the
            // UTF-8 that EncodeString writes.
            return Encoding.Unicode.GetString(codedBytes);
        }

        /// <summary>
        /// Decodes a base64 encoded string to a UTF8 string
        /// </summary>
        /// <param name="b64StrToDecode">The base64 encoded string</param>
        /// <returns>The UTF8 encoded string</returns>
        public static string DecodeToUTF8String(string b64StrToDecode)
        {
            byte[] codedBytes = Convert.FromBase64String(b64StrToDecode);

            return Encoding.UTF8.GetString(codedBytes);
        }

        /// <summary>
        /// Encodes a signed integer to a base64  string.
        /// </summary>
        /// <param name="intToEncode">The signed integer to encode</param>
        public static string EncodeInt(int intToEncode)
        {
            // The number is sent as its decimal text rather than as raw bytes, so it goes through
            // EncodeString and picks up the trailing null.
            return EncodeString(Convert.ToString(intToEncode));
        }

        /// <summary>
        /// Decodes a signed int encoded into base64 string.
        /// </summary>
        /// <param name="b64StrToDecode">The encoded int</param>
        /// <returns>A signed integer</returns>
        public static int DecodeToInt(string b64StrToDecode)
        {
            // This throws FormatException when the decoded text is not a number in Int32 range.
            return Convert.ToInt32(DecodeToUTF8String(b64StrToDecode));
        }

        /// <summary>
        /// Encodes a binary stream to a base64 byte-stream
        /// </summary>
        /// <param name="binaryBytesToEncode"></param>
        public static string EncodeBinary(byte[] binaryBytesToEncode)
        {
            return Convert.ToBase64String(binaryBytesToEncode);
        }

        /// <summary>
        /// Decodes a base64 byte-stream back into a binary stream
        /// </summary>
        /// <param name="b64StrToDecode">The base64 string</param>
        public static byte[] DecodeToBinaryBytes(string b64StrToDecode)
        {
            return Convert.FromBase64String(b64StrToDecode);
        }

        #endregion
    }
}
