using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Obvilix.Console.SDK.Groups
{
	/// <summary>
	/// Group identity that is either a Guid or a trimmed, lower-cased string; the two kinds never
	/// compare equal.
	/// </summary>
	[Serializable]
	public sealed class GroupId : IComparable<GroupId>
	{
		private bool m_GroupId_Is_Guid = false;

		public GroupId()
		{
			m_GroupGuid = Guid.NewGuid();
			m_GroupId_Is_Guid = true;
		}

		public GroupId(Guid guidToUse)
		{
			m_GroupGuid = guidToUse;
			m_GroupId_Is_Guid = true;
		}

        public GroupId(string uniqueGroupIdString, bool stringIsGuid)
        {
            if (uniqueGroupIdString == null)
            {
                // The argument text becomes the parameter name of the exception, not its message.
                throw new System.ArgumentNullException("The uniqueGroupIdString cannot be null");
            }

            if (uniqueGroupIdString.Trim().Equals(string.Empty))
            {
                throw new System.ArgumentOutOfRangeException("The uniqueGroupIdString cannot be empty");
            }

            if (stringIsGuid)
            {
                try
                {
                    // Parse failures of any kind are rethrown as FormatException.
                    m_GroupGuid = new Guid(uniqueGroupIdString.Trim().ToLowerInvariant());
                    m_GroupId_Is_Guid = true;
                }
                catch (Exception)
                {
                    throw new System.FormatException("uniqueGroupIdString is not a formatted Guid of type \"B\" (Bracketed). Should be of the form: {dddddddd-dddd-dddd-dddd-dddddddddddd}");
                }
            }
            else
            {
                // Lower-casing makes string ids case-insensitive: "Foo " and "foo" are equal.
                m_GroupIdString = uniqueGroupIdString.Trim().ToLowerInvariant();
                m_GroupId_Is_Guid = false;
            }
        }

		/// <summary>
		/// Copies all three fields, keeping both kinds of state.
		/// </summary>
		public GroupId(GroupId src)
		{
			m_GroupGuid = src.m_GroupGuid;
			m_GroupIdString = src.m_GroupIdString;
			m_GroupId_Is_Guid = src.m_GroupId_Is_Guid;
		}

		/// <summary>
		/// Throws for string ids; check isGuid first.
		/// </summary>
		public Guid guid
		{
			get
			{
				if (m_GroupId_Is_Guid)
				{
					return m_GroupGuid;
				}
				throw new System.InvalidOperationException("GroupId is not a GUID type");
			}
		}

		public override bool Equals(object obj)
		{
			if ((object)this == obj) return true;

			GroupId objAsGroupId = obj as GroupId;
			if (objAsGroupId == null) return false; // bc obj is null

			// A Guid id and a string id are never equal, even if the text spells the same Guid.
			if (objAsGroupId.isGuid != this.isGuid) return false; // bc obj is not same type as this instance

			if (this.isGuid) return this.guid.Equals(objAsGroupId.guid);

			return this.m_GroupIdString.Equals(objAsGroupId.m_GroupIdString);
		}

		public static bool operator ==(GroupId a, GroupId b)
		{
			if (object.ReferenceEquals(a, b)) return true;
			if (((object)a == null) || ((object)b == null)) return false;

			return a.Equals(b);
		}

		public static bool operator !=(GroupId a, GroupId b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Order: equal returns 0, then within a kind by Guid or ordinal-sensitive string compare,
		/// and any Guid id sorts after every string id. A null other throws.
		/// </summary>
		public int CompareTo(GroupId other)
		{
			if (Equals(other))
				return 0;

			if (m_GroupId_Is_Guid.Equals(other.m_GroupId_Is_Guid))
			{
				if (m_GroupId_Is_Guid)
				{
					return this.m_GroupGuid.CompareTo(other.m_GroupGuid);
				}
				return this.m_GroupIdString.CompareTo(other.m_GroupIdString);
			}

			return m_GroupId_Is_Guid == true ? 1 : -1;
		}

		/// <summary>
		/// XOR of the four Guid words with the string's hash; string ids carry an empty Guid, Guid
		/// ids an empty string's hash, so equal ids hash alike.
		/// </summary>
		public override int GetHashCode()
		{
            var byteArray = m_GroupGuid.ToByteArray();
            var int1 = BitConverter.ToInt32(byteArray, 0);
            var int2 = BitConverter.ToInt32(byteArray, sizeof(Int32));
            var int3 = BitConverter.ToInt32(byteArray, sizeof(Int32) * 2);
            var int4 = BitConverter.ToInt32(byteArray, sizeof(Int32) * 3);
            var int5 = int1 ^ int2 ^ int3 ^ int4;
			return ((this.m_GroupId_Is_Guid) ? String.Empty : m_GroupIdString).GetHashCode() ^ int5;
		}

		public override string ToString()
		{
            if (m_GroupId_Is_Guid)
            {
                // Braced "B" form, which the string-parsing constructor accepts with stringIsGuid
                // true.
                return m_GroupGuid.ToString("B");
            }
			return this.m_GroupIdString;
		}

		public bool isGuid
		{
			get { return m_GroupId_Is_Guid; }
		}

		#region Serialization
		/// <summary>
		/// Serializes the GroupId into a byte array of this structure:
		/// 
		/// byte[0] //const byte const_byte_GroupIdIsGuid = 1 or const_byte_GroupIdIsString = 2
		/// byte[1...] // i.e. bytes 1 thru the end of the byte array
		/// if byte[0] is const_byte_GroupIdIsGuid => use 16 bytes to encode the Guid
		/// if byte[0] is const_byte_GroupIdIsString => use (byteArray.Length-1) bytes to encode the string
		/// </summary>
		/// <returns>Byte Array in the format: (1 byte - id/string + N bytes encoded Guid or the encoded string</returns>
		public byte[] ToByteArray()
		{
			// Format: one type byte, then 16 Guid bytes or UTF-16LE string bytes with no length
			// prefix.
			var list = new List<byte>();

            if (m_GroupId_Is_Guid)
            {
                list.Add(const_byte_GroupIdIsGuid);
                list.AddRange(m_GroupGuid.ToByteArray());
            }
            else
            {
                list.Add(const_byte_GroupIdIsString);
                list.AddRange(System.Text.Encoding.Unicode.GetBytes(m_GroupIdString));
            }

			return list.ToArray();
		}

		/// <summary>
		/// Instance fields used as constants; their values are the wire format and must not change.
		/// </summary>
		private byte const_byte_GroupIdIsGuid = 1;
		private byte const_byte_GroupIdIsString = 2;

		/// <summary>
		/// Deserializes the GroupId back into its original state from the byte array of this format:
		/// 
		/// byte[0] //const byte const_byte_GroupIdIsGuid = 1 or const_byte_GroupIdIsString = 2
		/// byte[1...] // i.e. bytes 1 thru the end of the byte array
		/// if byte[0] is const_byte_GroupIdIsGuid => use 16 bytes to encode the Guid
		/// if byte[0] is const_byte_GroupIdIsString => use (byteArray.Length-1) bytes to encode the string
		/// </summary>
		/// <param name="byteArray">byte array of the format:
		/// byte[0] //const byte const_byte_GroupIdIsGuid = 1 or const_byte_GroupIdIsString = 2
		/// byte[1...] // i.e. bytes 1 thru the end of the byte array
		/// if byte[0] is const_byte_GroupIdIsGuid => use 16 bytes to encode the Guid
		/// if byte[0] is const_byte_GroupIdIsString => use (byteArray.Length-1) bytes to encode the string
		/// </param>
		public GroupId(byte[] byteArray)
		{
			if (byteArray == null) throw new System.ArgumentNullException("The parameter \"byteArray\" cannot be null");
			if (byteArray.Length == 0) throw new System.ArgumentException("The parameter \"byteArray\" cannot be empty");

			List<byte> list;
			byte idType = byteArray[0];

            if (idType == const_byte_GroupIdIsGuid)
            {
                // Guid payload must be exactly 1 type byte plus 16.
                if (byteArray.Length != 17) throw new System.ArgumentOutOfRangeException("The number of bytes in the byte payload does not match 16 bytes");
                
                list = new List<byte>();
                for (int i = 1; i < byteArray.Length; i++)
                {
                    list.Add(byteArray[i]);
                }
                byte[] theGuid = list.ToArray();
                m_GroupGuid = new Guid(theGuid); ;
                m_GroupId_Is_Guid = true;
            }
            else if (idType == const_byte_GroupIdIsString)
            {
                list = new List<byte>();
                for (int i = 1; i < byteArray.Length; i++)
                {
                    list.Add(byteArray[i]);
                }
                byte[] theString = list.ToArray();
                // Trimmed and lower-cased again, matching the string constructor.
                m_GroupIdString = System.Text.Encoding.Unicode.GetString(theString).Trim().ToLowerInvariant();
                m_GroupId_Is_Guid = false;
            }
		}
		#endregion

		#region Private member variables
		private string m_GroupIdString = String.Empty;
		private Guid m_GroupGuid = Guid.Empty;
		#endregion
	}
}
