using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
	///<summary>
	/// This concrete class describes an IPC service, or common class that can communicate across
	/// process, machine, and the network.
	/// </summary>
	[DataContract(Namespace = "http://www.obvilix.com")]
	public class IPCServiceInfo
	{
		/// <summary>
		/// Gets the anonymous.
		/// </summary>
		/// <value>The anonymous.</value>
		public static readonly IPCServiceInfo Anonymous;

		static IPCServiceInfo()
		{
			Anonymous = new IPCServiceInfo("Anonymous", EndpointAddress.AnonymousUri);
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="IPCServiceInfo"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="address">The address.</param>
		public IPCServiceInfo(string name, Uri address)
		{
			Name = name;
			Address = address;
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		[DataMember]
		public string Name { get; protected set; }

		/// <summary>
		/// Gets the address.
		/// </summary>
		/// <value>The address.</value>
		[DataMember]
		public Uri Address { get; set; }


		/// <summary>
		/// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
		/// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			IPCServiceInfo info = obj as IPCServiceInfo;
			if (info == null)
			{
				return false;
			}

			if (info == this)
			{
				return true;
			}

			return info.Name == Name;
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String" /> that represents this instance.</returns>
		public override string ToString()
		{
			return Name;
		}
	}
}
