using System;

namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// Specifies that this class or interface implements a specified event. Client can subscribe to this event using subscription service
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true, AllowMultiple = true)]
	public class ObvilixEventAttribute : Attribute
	{
		/// <summary>
		/// Worstation event to subscribe to
		/// </summary>
		public string EventName { get; set; }

		/// <summary>
		/// Initializes the <see cref="ObvilixEventAttribute"/> to subscribe to the specified workstation event name
		/// </summary>
		/// <param name="eventName">Name of event to subscribe to</param>
		public ObvilixEventAttribute(string eventName)
		{
			EventName = eventName;
		}
	}

	/// <summary>
	/// Specifies that this property retrieval should be reported to Core Server
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public class ObvilixPropertyAttribute : Attribute
	{
		/// <summary>
		/// Gets or sets whether retrieval of this property should be reported as a Core Client Property Retrieval event
		/// </summary>
		public bool ReportToCore { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ObvilixPropertyAttribute"/> class.
		/// </summary>
		public ObvilixPropertyAttribute()
		{
			ReportToCore = false;
		}
	}

	/// <summary>
	/// Identifies a class or interface that defines a service
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
	public class ObvilixServiceAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ObvilixServiceAttribute"/> class.
		/// </summary>
		/// <param name="address">The string representation of the service's bind endpoint</param>
		public ObvilixServiceAttribute(string address)
		{
			Address = new Uri(address);
		}

		/// <summary>
		/// Gets the service bind address
		/// </summary>
		/// <value>The address.</value>
		public Uri Address { get; private set; }
	}
}
