using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;


namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// This class contains identity information common to all users of the 
	/// </summary>
	[DataContract(Namespace = "http://www.obvilix.com")]
	public class SecuritySessionId : UniqueId
	{
	}

	/// <summary>
	/// This class contains information about a security session that all
	/// interface users must contain. This should be considered as part of
	/// a Security Session ID for uses other than methods on ConsoleService
	/// that need to be addressed publically.
	/// </summary>
	[DataContract(Namespace = "http://www.obvilix.com")]
	public class SecuritySessionInfo
	{
		/// <summary>
		/// The number of times this session can be used. 0 indicates that
		/// it can be used indefinitely as long as the expiration time
		/// hasn't passed.
		/// </summary>
		/// <value>The maximum uses.</value>
		[DataMember]
		public int MaximumUses { get; set; }
		/// <summary>
		/// The time at which the session expires. Users must login
		/// after this time period has passed.
		/// </summary>
		/// <value>The expiry.</value>
		[DataMember]
		public DateTime Expiry { get; set; }

		/// <summary>
		/// The time elapsed bool
		/// </summary>
		/// <value><c>true</c> if [time expired]; otherwise, <c>false</c>.</value>
		public bool TimeExpired { get { return DateTime.Now > this.Expiry; } }

		/// <summary>
		/// Constructor.
		/// </summary>
		public SecuritySessionInfo()
		{
			MaximumUses = 0;
			Expiry = DateTime.Now;
		}

	}
}
