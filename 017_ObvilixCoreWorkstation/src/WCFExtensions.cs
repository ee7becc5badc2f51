using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Security;
using Obvilix.CoreWorkstation;
using Obvilix.CoreWorkstation.Hosting;


namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// Collection of generally useful and generally unrelated extensions to WCF.
	/// </summary>
	public static class WCFExtensions
	{
		/// <summary>
		/// Gets the service context.
		/// </summary>
		/// <returns>IPCServiceContext.</returns>
		/// <exception cref="System.InvalidOperationException">OperationContext.Current.Host is wrong type</exception>
		/// <exception cref="System.InvalidOperationException">Cannot get IPCServiceContext when there is no operation context</exception>
		public static IPCServiceContext GetServiceContext()
		{
			// if we are within a call, we could be a local (IPC or WCF) call
			if (LocalServiceScope.Current != null)
			{
				return LocalServiceScope.Current.Callee;
			}

			// if we are anywhere within a using block, we could be a remote stubbed service call; return the context
			// for that remote service
			if (LocalUsingScope.Current != null)
			{
				return LocalUsingScope.Current.Service;
			}

			// if we're within a WCF call, get the context from the host service
			if (OperationContext.Current != null)
			{
				IPCServiceHost host = OperationContext.Current.Host as IPCServiceHost;
				if (host == null)
				{
					throw new InvalidOperationException("OperationContext.Current.Host is wrong type");
				}

				// we received a WCF call into this service and we're using a custom binding 
				// to add an IPCServiceContext to the IPCServiceHost so we can look it up
				return host.Context;
			}

			throw new InvalidOperationException("Cannot get IPCServiceContext when there is no operation context");
		}

		/// <summary>
		/// Throws the context required exception.
		/// </summary>
		/// <param name="message">The message.</param>
		public static void ThrowContextRequiredException(string message)
		{
			throw new FaultException<IPCServiceContextRequiredException>(
					new IPCServiceContextRequiredException(message),
					message);
		}

		/// <summary>
		/// Safely closes the communication object, creating a new tracer to actually record 
		/// exceptions during the closing, if an exception is thrown.
		/// </summary>
		/// <param name="communicationObject">The communication object.</param>
		public static void SafeClose(this ICommunicationObject communicationObject)
		{
			CoreTracer tracer = CorePlatform.Factory.CreateTracer("SafeClose");
			SafeClose(communicationObject, tracer);
		}

		/// <summary>
		/// Safes the close.
		/// </summary>
		/// <param name="communicationObject">The communication object.</param>
		/// <param name="tracer">The tracer.</param>
		public static void SafeClose(this ICommunicationObject communicationObject, CoreTracer tracer)
		{
			if (communicationObject != null)
			{
				try
				{
					if (communicationObject.State != CommunicationState.Faulted)
					{
						tracer.Trace("Closing communication channel");
						communicationObject.Close();
					}
					else
					{
						tracer.Trace("Aborting faulted communication channel");
						communicationObject.Abort();
					}
				}
				catch (Exception e)
				{
					tracer.Trace(e, "Ignoring exception while closing communication object");
					communicationObject.Abort();
				}
			}
		}
	}
}
