using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// This class defines a structure containing information about an application locally on this machine
	/// </summary>
	[DataContract(Namespace = "http://www.obvilix.com")]
	public class PlatformApplication
	{
		/// <summary>
		/// Gets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		[DataMember]
		public string Id { get; set; }

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		[DataMember]
		public string Name { get; set; }

		/// <summary>
		/// Gets the publisher.
		/// </summary>
		/// <value>The publisher.</value>
		[DataMember]
		public string Publisher { get; set; }

		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <value>The version.</value>
		[DataMember]
		public string Version { get; set; }

		/// <summary>
		/// Gets the install date.
		/// </summary>
		/// <value>The install date.</value>
		[DataMember]
		public DateTime InstallDate { get; set; }
	}
}
