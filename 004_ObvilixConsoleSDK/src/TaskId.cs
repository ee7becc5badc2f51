/*
 * Identifies a task by a GUID that is generated, parsed from a string or copied from another id.
 * Equality, hashing and the == operators all compare the GUID value, so two separate instances
 * holding the same GUID are equal.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Obvilix.Console.SDK
{
	/// <summary>
	/// All API accept this class
	/// </summary>
	[Serializable]
	public class TaskId
	{
		#region Member variables
		//if any changes made in the member varibales please increment the Version ID
		//@ Using GUID to guarantee uniqueness across all the systems in the world
		private Guid m_TaskGuid;
		#endregion Member variables

		#region Methods
		public TaskId()
		{
			m_TaskGuid = Guid.NewGuid();
		}

		public TaskId(String guidString)
		{
			// The Guid constructor throws when the string is not in a GUID format it accepts.
			this.m_TaskGuid = new Guid(guidString);
		}

		public TaskId(TaskId src)
		{
			m_TaskGuid = src.m_TaskGuid;
		}
		#endregion Methods

		#region Properties
		public Guid guid
		{
			get { return m_TaskGuid; }
		}
		#endregion Properties

		#region Object implementations
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			return ( ((TaskId)obj).m_TaskGuid.Equals ( m_TaskGuid ) );
		}

		public override Int32 GetHashCode()
		{
			// Splits the 16 GUID bytes into four 32-bit integers at offsets 0, 4, 8 and 12 and
			// XORs them together.
			Byte[] allbytes = m_TaskGuid.ToByteArray ();
			int num1 = BitConverter.ToInt32( allbytes, 0 );
			int num2 = BitConverter.ToInt32( allbytes, 4 );
			int num3 = BitConverter.ToInt32( allbytes, 8 );
			int num4 = BitConverter.ToInt32( allbytes, 12 );
			return ( ( ( num1 ^ num2 ) ^ num3 ) ^ num4 );
		}

		public override String ToString ()
		{
			// The B format puts the hyphenated digits inside braces.
			return m_TaskGuid.ToString("B");
		}
		#endregion Object implementations

		#region Operator overloads

		public static Boolean operator == ( TaskId a, TaskId b)
		{
			// Object.Equals is true when both refer to the same object or both are null, before
			// the null checks below.
			if ( Object.Equals ( a, b ))
				return true;

			if (Object.Equals ( a, null) || Object.Equals (b, null)) 
				return false;

			return a.Equals (b);
		}

		public static Boolean operator != ( TaskId a, TaskId b )
		{
			return !(a==b);
		}

		#endregion Operator overloads
	}
}
