namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// Encapsulates registering an instance of a service with the platform.
	/// </summary>
	public class WorkstationService : Disposable
	{
		/// <summary>
		/// Gets the context.
		/// </summary>
		/// <value>The context.</value>
		public IPCServiceContext Context { get; protected set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkstationService"/> class and registers it with the platform.
		/// </summary>
		protected WorkstationService()
		{
			IPCServiceInfo info = CorePlatform.CreateServiceInfo(this);
			Context = CorePlatform.RegisterService(info);
		}

		/// <summary>
		/// Releases all resources belonging to the object
		/// </summary>
		protected override void ManagedDispose()
		{
			CorePlatform.UnregisterService(Context);
			base.ManagedDispose();
		}
	}
}
