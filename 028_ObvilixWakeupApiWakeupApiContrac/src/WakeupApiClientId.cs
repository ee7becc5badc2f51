/*
 * Wraps a Guid as a client identifier with value semantics. Equals, ==, != and GetHashCode all
 * look only at the Guid, so separately built instances with the same Guid compare equal. A null or
 * empty string given to the string constructor yields Guid.Empty, while Parse passes its input
 * straight to the Guid constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Obvilix.WakeupApi.WakeupApiContract
{
    [Serializable]
    public sealed class WakeupApiClientId
    {
        Guid m_ClientGuid;
        /// <summary>
        /// Each read returns a new instance holding the same Guid, which is equal but not the same
        /// reference.
        /// </summary>
        [DataMember]
        public WakeupApiClientId OpenWolClientId
        {
            //For the web service backward compatibility purposes.
            get { return new WakeupApiClientId(m_ClientGuid); }
            // Assigned values are discarded, so this property never changes the id.
            set { }
        }
        public WakeupApiClientId()
        {

        }

        public WakeupApiClientId(Guid initialVal)
        {
            m_ClientGuid = initialVal;
        }

        public WakeupApiClientId(string initialValueGuidString)
        {
            // Only null and empty strings map to Guid.Empty; any other string must be in a valid
            // Guid format or the Guid constructor throws.
            if ((initialValueGuidString == null) ||
                (initialValueGuidString.Length == 0) )
            {
                m_ClientGuid = Guid.Empty;
                return;
            }
            m_ClientGuid = new Guid(initialValueGuidString);
        }

        /// <summary>
        /// A null src throws, because its field is read directly.
        /// </summary>
        public WakeupApiClientId(WakeupApiClientId src)
        {
            m_ClientGuid = src.m_ClientGuid;
        }

        public Guid Guid
        {
            get { return m_ClientGuid; }
        }

        public override bool Equals(Object obj)
        {
            WakeupApiClientId id2;
            id2 = obj as WakeupApiClientId;
            // The casts to Object make this a reference check and avoid the overloaded ==, which
            // itself calls Equals.
            if ((Object) id2 == null)
            {
                return false;
            }

            return m_ClientGuid.Equals(id2.m_ClientGuid);
        }

        public override int GetHashCode()
        {
            // The hash XORs the Guid's four 32-bit words, so equal Guids give equal hashes, and
            // Guid.Empty hashes to 0.
            byte[] ba = m_ClientGuid.ToByteArray();
            int i1 = BitConverter.ToInt32(ba, 0);
            int i2 = BitConverter.ToInt32(ba, 4);
            int i3 = BitConverter.ToInt32(ba, 8);
            int i4 = BitConverter.ToInt32(ba, 12);

            return i1 ^ i2 ^ i3 ^ i4;
        }

        public override string ToString()
        {
            // The "B" format wraps the hyphenated digits in braces.
            return m_ClientGuid.ToString("B");
        }

        public static WakeupApiClientId Parse(string clientIdString)
        {
            // Unlike the string constructor, null or empty input is not special-cased here.
            Guid id = new Guid(clientIdString);
            return new WakeupApiClientId(id);
        }

        public static bool operator == (WakeupApiClientId openWOLClientId1, WakeupApiClientId openWOLClientId2)
        {
            // This also covers two nulls, which compare equal.
            if ((Object) openWOLClientId1 == (Object) openWOLClientId2)
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((Object) openWOLClientId1 == null) || ((Object) openWOLClientId2 == null))
            {
                return false;
            }
            return openWOLClientId1.Equals(openWOLClientId2);
        }

        public static bool operator != (WakeupApiClientId openWOLClientId1, WakeupApiClientId openWOLClientId2)
        {
            return !(openWOLClientId1 == openWOLClientId2);
        }
    }
}
