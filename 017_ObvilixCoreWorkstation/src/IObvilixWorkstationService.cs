namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// Base of every workstation service contract. The platform generates addresses for the
	/// services that derive from it (see WcfProvider.CanGenerateAddress).
	/// </summary>
	public interface IObvilixWorkstationService
	{
	}
}
