using System;
using System.Runtime.Serialization;


namespace Obvilix.Common.Server.Security
{
    /// <summary>
    /// You will get this, don't catch it unless you actually need to.  
    /// </summary>
    public class InvalidSessionException : Exception
    {
        public InvalidSessionException()
            : base()
        {
        }

        public InvalidSessionException(string message)
            : base(message)
        {
        }
        public InvalidSessionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public InvalidSessionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    public class SessionState
    {
        public const int SESSIONSTATE_VERSION_NUMBER = 101;            // CS library supports SessionStateVersion=101 (JSON-RPC)
        public const int SESSIONSTATE_VERSION_NUMBER_CORE_30 = 100;    // Used to compare whether we are dealing with a post-CoreServer 3.0 release (i.e. JSON-RPC))

        private int m_sessionStateVersion;
        private uint m_sessionId;
        private uint m_keySizeBytes;
        private Byte[] m_SessionKey;
        private DateTime m_sessionStartTime;
        private TimeSpan m_sessionLifeTime;
        private int m_remainingUses;    // always <= 0 if lifetime used, if uses used this is >=0
        private DateTime m_lastCallerTime;

        /// <summary>
        /// Version number of the SessionState
        /// </summary>
        public int VersionNumber
        {
            get { return m_sessionStateVersion; }
            set { m_sessionStateVersion = value; }
        }

        public uint SessionId
        {
            get { return m_sessionId; }
            set { m_sessionId = value; }
        }

        public SymmetricKey SessionKey
        {
            get { return GetSymmetricKey(); }

            set
            {
                m_SessionKey = value.KeyBytes;
                m_keySizeBytes = value.KeySizeInBytes;
            }
        }

        public DateTime SessionStartTime
        {
            get { return m_sessionStartTime; }
            set { m_sessionStartTime = value; }
        }

        public TimeSpan SessionLifeTime
        {
            get { return m_sessionLifeTime; }
            set { m_sessionLifeTime = value; }
        }

        public int RemainingUses
        {
            get { return m_remainingUses; }
            set { m_remainingUses = value; }
        }

        public DateTime LastCallerTime
        {
            get { return m_lastCallerTime; }
            set { m_lastCallerTime = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public SessionState()
        {
            m_sessionStateVersion = SESSIONSTATE_VERSION_NUMBER;
            m_sessionId = 0;
            m_keySizeBytes = 0;
            m_SessionKey = null;
            m_sessionStartTime = new DateTime(0).ToUniversalTime();
            m_sessionLifeTime = new TimeSpan(0);
            m_remainingUses = -1;
            m_lastCallerTime = new DateTime(0).ToUniversalTime();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="sessionStateToClone"></param>
        public SessionState(SessionState sessionStateToClone)
        {
            m_sessionStateVersion = sessionStateToClone.m_sessionStateVersion;
            m_sessionId = sessionStateToClone.m_sessionId;
            m_keySizeBytes = sessionStateToClone.m_keySizeBytes;

            m_SessionKey = new Byte[sessionStateToClone.m_keySizeBytes];
            for (int i = 0; i < sessionStateToClone.m_keySizeBytes; ++i)
            {
                m_SessionKey[i] = sessionStateToClone.m_SessionKey[i];
            }

            m_sessionStartTime = sessionStateToClone.m_sessionStartTime;
            m_sessionLifeTime = sessionStateToClone.m_sessionLifeTime;
            m_remainingUses = sessionStateToClone.m_remainingUses;
            m_lastCallerTime = sessionStateToClone.m_lastCallerTime;
        }

        /// <summary>
        /// Returns a SymmetricKey object that stores the Sessionkey's Key Byte array and its corresponding keysize.
        /// 
        ///  Dev Notes:
        ///  For every time that this key is requested, a new object (with a copy of the key material) is created. This is fine, since the
        ///  returned key is used as a 'return-type' to permit the encryption of front-end data.
        /// </summary>
        /// <returns>
        /// Returns a copy of the SymmetricKey stored into the SessionStateObject. This key should ONLY be used as a data-encrypting key in an EncryptMessage(plainText, key) function call.
        /// </returns>
        protected SymmetricKey GetSymmetricKey()
        {
            if (m_SessionKey == null)
            {
                return null;
            }
            else if (m_keySizeBytes == 0)
            {
                return null;
            }
            else
            {
                return new SymmetricKey(m_SessionKey);
            }
        }
    }
}
