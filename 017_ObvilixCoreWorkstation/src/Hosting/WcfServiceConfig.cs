using System.ServiceModel;
using System.ServiceModel.Channels;
using Obvilix.CoreCommon;

namespace Obvilix.CoreWorkstation.Hosting
{
	/// <summary>
	/// Settings of the services the platform hosts for other processes on this machine, and the
	/// binding they use (named pipes).
	/// </summary>
	public class WcfServiceConfig : CommunicationFactorySettings
	{
		/// <summary>
		/// Creates the binding of the platform's local services from these settings.
		/// </summary>
		public Binding CreateBinding()
		{
			return new NetNamedPipeBinding
			{
				SendTimeout = SendTimeout,
				ReceiveTimeout = ReceiveTimeout,
				ReaderQuotas = ReaderQuotas.ToDictionaryQuotas()
			};
		}
	}
}
