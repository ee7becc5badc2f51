using Obvilix.Console.DataStore;

namespace Obvilix.Console.MMC
{
	/// <summary>
	/// Class constructed to manage the datastore from within the console.  This class
	/// implements all of the console's datastore functionality specifically as it
	/// relates a single server (thereby limiting the visible workstations to the 
	/// console to only those on the current server).  This class implements the same
	/// interface as DatastoreAccessClient
	/// </summary>
	public class DataStoreAccessor : DataStoreAccess
	{
		private CoreServiceClient CoreClient { get; set; }
	
		/// <summary>
		/// Notification and the underlying client go to the base; the core client is only stored.
		/// </summary>
		internal DataStoreAccessor(CoreServiceClient coreClient, bool enableNotification, DataStoreAccessClient client)
            : base(enableNotification, client)
		{						
			this.CoreClient = coreClient;
		}
	}
}
