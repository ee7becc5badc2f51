namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// Implemented by services that need to know when the platform starts or stops them: OnStart runs
	/// after the service is registered, OnStop before it is unregistered.
	/// </summary>
	public interface IServiceControl
	{
		/// <summary>
		/// Called once the service is registered with the platform.
		/// </summary>
		void OnStart();

		/// <summary>
		/// Called when the service is unregistered from the platform.
		/// </summary>
		void OnStop();
	}
}
