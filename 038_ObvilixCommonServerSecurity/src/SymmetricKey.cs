/*
 * Holds a symmetric key as a private byte array, built from raw bytes or a Base64 string, and
 * exposes those bytes and their count; null or empty input is rejected up front.
 */
using System;

namespace Obvilix.Common.Server.Security
{
    public class SymmetricKey
    {
        private byte[] m_key;

        public SymmetricKey(byte[] key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("Key cannot be null");
            }
            if (key.Length == 0)
            {
                throw new ArgumentOutOfRangeException("Key cannot be empty");
            }

            // A fresh array is filled, so later changes to the caller's array leave this key
            // untouched.
            m_key = new byte[key.Length];
            Buffer.BlockCopy(key, 0 /*src pos*/, m_key, 0 /*dest pos*/, key.Length);
        }

        public SymmetricKey(string base64EncodedKey)
        {
            if (base64EncodedKey == null)
            {
                throw new ArgumentNullException("Key cannot be null");
            }
            // Whitespace-only text counts as empty; malformed Base64 fails in FromBase64String
            // below.
            if (base64EncodedKey.Trim().Equals(string.Empty))
            {
                throw new ArgumentOutOfRangeException("Key cannot be empty");
            }

            m_key = Convert.FromBase64String(base64EncodedKey);
        }

        public uint KeySizeInBytes
        {
            get
            {
                return Convert.ToUInt32(m_key.Length);
            }
        }

        public byte[] KeyBytes
        {
            // Hands out the internal array itself, so writes by a caller change this key.
            get { return m_key; }
        }
    }
}
