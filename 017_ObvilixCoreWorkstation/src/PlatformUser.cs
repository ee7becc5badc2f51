using System.Runtime.Serialization;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// This class describes a user account present on a Windows machine
	/// </summary>
	[DataContract(Namespace = "http://www.obvilix.com")]
	public class PlatformUser
	{
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		[DataMember]
		public string Name { get; set; }

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		[DataMember]
		public string Id { get; set; }
	}
}
