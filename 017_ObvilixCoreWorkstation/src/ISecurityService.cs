using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// The workstation's security service. It holds the public certificate of the core server that
	/// manages this workstation; signatures on messages from the core are checked against it.
	/// </summary>
	[ServiceContract(Namespace = "http://www.obvilix.com", Name = "Security")]
	public interface ISecurityService : IObvilixWorkstationService
	{
		/// <summary>
		/// Gets the core server's public certificate.
		/// </summary>
		ObvilixCertificate CorePublicKey { [OperationContract] get; }
	}
}
