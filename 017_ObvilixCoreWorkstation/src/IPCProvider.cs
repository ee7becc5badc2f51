using System;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// Thrown when communication with some service in Core fails
	/// </summary>
	[Serializable]
	public class IPCCommunicationException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IPCCommunicationException"/> class.
		/// </summary>
		public IPCCommunicationException()
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IPCCommunicationException"/> class.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		public IPCCommunicationException(string message)
			: base(message)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IPCCommunicationException"/> class.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception. If the <paramref name="innerException"/> parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		public IPCCommunicationException(string message, Exception innerException)
			: base(message, innerException)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:System.Exception"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
		/// <exception cref="T:System.ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
		/// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult"/> is zero (0).</exception>
		protected IPCCommunicationException(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// Thrown when service was called without providing service context that is required for that service
	/// </summary>
	[Serializable]
	public sealed class IPCServiceContextRequiredException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IPCServiceContextRequiredException"/> class.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		public IPCServiceContextRequiredException(string message)
			: base(message)
		{

		}

		internal IPCServiceContextRequiredException(string message, Exception innerException)
			: base(message, innerException)
		{

		}


		/// <summary>
		/// Initializes a new instance of the <see cref="T:System.Exception"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
		/// <exception cref="T:System.ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
		/// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult"/> is zero (0).</exception>
		protected IPCServiceContextRequiredException(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// Implementations of this class know how to interprocess communicationn protocol to connect to the server
	/// </summary>
	public abstract class IPCProvider : Disposable
	{
		/// <summary>
		/// Has message info?
		/// </summary>
		/// <value><c>true</c> if [has message info]; otherwise, <c>false</c>.</value>
		public abstract bool HasMessageInfo { get; }

		/// <summary>
		/// Gets the message info.
		/// </summary>
		/// <returns>IPCMessageInfo.</returns>
		public abstract IPCMessageInfo GetMessageInfo();

		/// <summary>
		/// Determines whether this instance [can generate address] for the specified service type
		/// </summary>
		/// <param name="serviceType">Type of the service.</param>
		/// <returns><c>true</c> if this instance [can generate address] the specified service type; otherwise, <c>false</c>.</returns>
		public abstract bool CanGenerateAddress(Type serviceType);

		/// <summary>
		/// Gets the address.
		/// </summary>
		/// <param name="serviceType">Type of the service.</param>
		/// <returns>Uri.</returns>
		public abstract Uri GetAddress(Type serviceType);

		/// <summary>
		/// Determines whether this instance [can use address] specifed
		/// </summary>
		/// <param name="address">The address.</param>
		/// <returns><c>true</c> if this instance [can use address] the specified address; otherwise, <c>false</c>.</returns>
		public abstract bool CanUseAddress(Uri address);

		/// <summary>
		/// Uses the specified interface and service at this address to dispatch an event, etc.
		/// </summary>
		/// <typeparam name="TService">The type of the T service.</typeparam>
		/// <param name="context">The context.</param>
		/// <param name="address">The address.</param>
		/// <param name="lambda">The lambda.</param>
		public abstract void Using<TService>(IPCServiceContext context, Uri address, Action<TService> lambda);

		/// <summary>
		/// Creates the service information for an instance of an object or an object type
		/// </summary>
		/// <param name="instance">The instance.</param>
		/// <returns>IPCServiceInfo.</returns>
		public abstract IPCServiceInfo CreateServiceInfo(object instance);

		/// <summary>
		/// Registers the specified service into the platform's service collection.
		/// </summary>
		/// <param name="serviceInfo">The service.</param>
		/// <returns>IPCServiceContext.</returns>
		public abstract IPCServiceContext RegisterService(IPCServiceInfo serviceInfo);

		/// <summary>
		/// Unregisters the specified service.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <returns><c>true</c> if service was unregistered, <c>false</c> otherwise</returns>
		public abstract bool UnregisterService(IPCServiceContext context);
	}
}
