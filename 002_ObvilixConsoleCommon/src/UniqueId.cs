/*
 * Provides GUID-based identifiers and a text MAC address wrapper. UniqueId is an abstract base:
 * subclasses pick a constructor to get a new GUID, an existing one, one parsed from a string, or a
 * copy of another id. Equality, ordering, hashing and text output all come from that single GUID
 * field. WorkstationId repeats the same scheme as a sealed standalone class and exposes its GUID
 * publicly. MACAddress keeps the string exactly as given and parses bytes from it only when
 * MacBytes is read.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Security;

namespace Obvilix.Console.Common
{
	//---------------------------------------------------------------
	// class UniqueId
	//---------------------------------------------------------------
	[Serializable]
	[DataContractAttribute]
	public abstract class UniqueId : IComparable<UniqueId>
	{
		//---------------------------------------------------------------
		// data members
		//---------------------------------------------------------------
		[DataMember]
		private Guid m_Guid;

		//---------------------------------------------------------------
		// UniqueId
		//---------------------------------------------------------------
		protected UniqueId()
		{
			// A fresh random GUID, so default-constructed ids are distinct in practice and compare
			// unequal unless one is copied from another.
			m_Guid = Guid.NewGuid();
		}

		//---------------------------------------------------------------
		// UniqueId
		//---------------------------------------------------------------
		protected UniqueId(Guid guidToUse)
		{
			m_Guid = guidToUse;
		}

		//---------------------------------------------------------------
		// UniqueId
		//---------------------------------------------------------------
		protected UniqueId(string guidString)
		{
			// Null or empty input is not an error here; it yields Guid.Empty.
			if (string.IsNullOrEmpty(guidString))
			{
				m_Guid = Guid.Empty;
			}
			else
			{
				try
				{
					// Any text Guid cannot parse throws, and the catch below turns that into
					// Guid.Empty.
					m_Guid = new Guid(guidString);
				}
				catch (Exception e)
				{
					// The bad string is logged as an error and the id falls back to Guid.Empty, so
					// every invalid string produces an id equal to one built from an empty string.
					Tracing tracer = new Tracing("CoreSDK", "UniqueId");
					tracer.Error(string.Format("Invalid string '{0}' for unique id, using default value", guidString), e);
					m_Guid = Guid.Empty;
				}
			}
		}

		//---------------------------------------------------------------
		// UniqueId
		//---------------------------------------------------------------
		protected UniqueId(UniqueId src)
		{
			// Guid is a value type, so this copies the value and the two ids share no state; src
			// must not be null.
			m_Guid = src.m_Guid;
		}

		//---------------------------------------------------------------
		// Equals
		//---------------------------------------------------------------
		public override bool Equals(object obj)
		{
			// Any object that is not a UniqueId, including null, gives false; two different
			// subclasses holding the same GUID compare equal, because only the GUID is compared.
			UniqueId ud = obj as UniqueId;
			if (null == ud)
			{
				return false;
			}

			return m_Guid.Equals(ud.m_Guid);
		}

		//---------------------------------------------------------------
		// CompareTo
		//---------------------------------------------------------------
		public int CompareTo(UniqueId other)
		{
			// other must not be null, since its field is read directly.
			return m_Guid.CompareTo(other.m_Guid);
		}

		//---------------------------------------------------------------
		// operator ==
		//---------------------------------------------------------------
		public static bool operator ==(UniqueId a, UniqueId b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				// This check covers both-null and same-instance without calling Equals.
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				// The casts to object keep this test from re-entering the overloaded operator.
				return false;
			}

			// Return true if the fields match:
			return a.Equals(b);
		}

		//---------------------------------------------------------------
		// operator !=
		//---------------------------------------------------------------
		public static bool operator !=(UniqueId a, UniqueId b)
		{
			return !(a == b);
		}

		//---------------------------------------------------------------
		// GetHashCode
		//---------------------------------------------------------------
		public override int GetHashCode()
		{
			// Splits the 16 GUID bytes into four 32-bit ints and XORs them, so equal GUIDs always
			// give equal hashes, matching Equals.
			byte[] x = m_Guid.ToByteArray();
			int a, b, c, d;

			a = BitConverter.ToInt32(x, 0);
			b = BitConverter.ToInt32(x, 4);
			c = BitConverter.ToInt32(x, 8);
			d = BitConverter.ToInt32(x, 12);

			return (a ^ b ^ c ^ d);
		}

		//---------------------------------------------------------------
		// Id
		//---------------------------------------------------------------
		protected Guid Id
		{
			get { return m_Guid; }
		}

		public override string ToString()
		{
			// "D" gives 32 hex digits grouped 8-4-4-4-12 with hyphens and no braces.
			return m_Guid.ToString("D");
		}
	}

	[Serializable]
	public class MACAddress
	{
		private string m_MAC;

		public MACAddress(string mac)
		{
			m_MAC = mac;
		}

		public override string ToString()
		{
			return m_MAC;
		}

		public byte[] MacBytes
		{
			get
			{
				// For "00-1A-2B-3C-4D-5E" this gives six parts, parsed as hex into bytes 0x00,
				// 0x1A, 0x2B, 0x3C, 0x4D, 0x5E; the array length follows the part count rather
				// than being fixed at six, and a non-hex or empty part makes byte.Parse throw.
				string[] macBytesString = m_MAC.Split(new char[] { ':', '-' });
				byte[] macBytes = new byte[macBytesString.Length];
				for (int i = 0; i < macBytesString.Length; ++i)
				{
					macBytes[i] = byte.Parse(macBytesString[i], System.Globalization.NumberStyles.HexNumber);
				}
				return macBytes;
			}
		}

		public override bool Equals(object obj)
		{
			if (null == obj)
			{
				return false;
			}
			// Compares against obj.ToString() with ordinal, case-sensitive string equality, so a
			// plain string with identical text is equal, while "00-1a" and "00:1A" both differ
			// from "00-1A".
			string toCompare = obj.ToString();
			return m_MAC.Equals(toCompare);

		}

		public override int GetHashCode()
		{
			// Hashing the same string keeps this consistent with Equals between MACAddress
			// instances.
			return m_MAC.GetHashCode();
		}
	}

	//---------------------------------------------------------------
	// class WorkstationId
	//---------------------------------------------------------------
	[Serializable]
	public sealed class WorkstationId : IComparable<WorkstationId>
	{
		//---------------------------------------------------------------
		// data members
		//---------------------------------------------------------------
		private Guid m_wksGuid;

		//---------------------------------------------------------------
		// WorkstationId
		//---------------------------------------------------------------
		public WorkstationId()
		{
			m_wksGuid = Guid.NewGuid();
		}

		//---------------------------------------------------------------
		// WorkstationId
		//---------------------------------------------------------------
		public WorkstationId(Guid guidToUse)
		{
			m_wksGuid = guidToUse;
		}

		//---------------------------------------------------------------
		// WorkstationId
		//---------------------------------------------------------------
		public WorkstationId(string guidString)
		{
			// Unlike UniqueId, null or unparsable text throws here instead of falling back to
			// Guid.Empty.
			m_wksGuid = new Guid(guidString);
		}

		public WorkstationId(WorkstationId src)
		{
			m_wksGuid = src.m_wksGuid;
		}

		//---------------------------------------------------------------
		// Equals
		//---------------------------------------------------------------
		public override bool Equals(object obj)
		{
			if (null == obj)
			{
				return false;
			}

			// A non-null obj must be a WorkstationId; any other type makes this cast throw rather
			// than return false.
			return m_wksGuid.Equals(((WorkstationId)obj).m_wksGuid);
		}

		//---------------------------------------------------------------
		// CompareTo
		//---------------------------------------------------------------
		public int CompareTo(WorkstationId other)
		{
			// other must not be null.
			return m_wksGuid.CompareTo(other.m_wksGuid);
		}

		//---------------------------------------------------------------
		// operator ==
		//---------------------------------------------------------------
		public static bool operator ==(WorkstationId a, WorkstationId b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			// Return true if the fields match:
			return a.Equals(b);
		}

		//---------------------------------------------------------------
		// operator !=
		//---------------------------------------------------------------
		public static bool operator !=(WorkstationId a, WorkstationId b)
		{
			return !(a == b);
		}

		//---------------------------------------------------------------
		// GetHashCode
		//---------------------------------------------------------------
		public override int GetHashCode()
		{
			// Same XOR fold of four 32-bit words as UniqueId, consistent with Equals.
			byte[] x = m_wksGuid.ToByteArray();
			int a, b, c, d;

			a = BitConverter.ToInt32(x, 0);
			b = BitConverter.ToInt32(x, 4);
			c = BitConverter.ToInt32(x, 8);
			d = BitConverter.ToInt32(x, 12);

			return (a ^ b ^ c ^ d);
		}

		//---------------------------------------------------------------
		// ToString
		//---------------------------------------------------------------
		public override string ToString()
		{
			return m_wksGuid.ToString("D");
		}

		/// <summary>
		/// Unlike UniqueId's protected Id, the raw GUID is public here.
		/// </summary>
		public Guid guid
		{
			get { return m_wksGuid; }
		}
	}
}
