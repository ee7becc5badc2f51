using System;


namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// This class defines a service context in which to perform a call or register a service. It allows all
	/// callers to determine the identity of the caller for security purposes and to make logical assumptions
	/// about the capabilities of the caller. You might use states like FD, DeepFreeze, Linux, Windows, PCLockdown,
	/// Core Server, Self Management Portal, etc.
	/// </summary>
	public class IPCServiceContext
	{
		/// <summary>
		/// Gets the state.
		/// </summary>
		/// <value>The state.</value>
		public object State { get; set; }

		/// <summary>
		/// Gets the default.
		/// </summary>
		/// <value>The default.</value>
		public static readonly IPCServiceContext Default;
		/// <summary>
		/// Gets the service hash.
		/// </summary>
		/// <value>The service hash.</value>
		int ServiceHash { get; set; }

		static IPCServiceContext()
		{
			Default = new IPCServiceContext(IPCServiceInfo.Anonymous);
		}

		/// <summary>
		/// Gets the service information.
		/// </summary>
		/// <value>The service information.</value>
		public IPCServiceInfo ServiceInfo { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="IPCServiceContext"/> class.
		/// </summary>
		/// <param name="serviceInfo">The service info.</param>
		public IPCServiceContext(IPCServiceInfo serviceInfo)
		{
			ServiceInfo = serviceInfo;
			ServiceHash = ServiceInfo.GetHashCode();
		}

		/// <summary>
		/// The equals function.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if (obj == this)
			{
				return true;
			}

			IPCServiceContext context = obj as IPCServiceContext;
			if (context == null)
			{
				return false;
			}

			return this.ServiceInfo.Equals(context.ServiceInfo);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
		public override int GetHashCode()
		{
			return ServiceHash;
		}
	}
}
