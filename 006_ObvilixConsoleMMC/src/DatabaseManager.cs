using System;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Common.Database;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{	
	/// <summary>
	/// Client for DatabaseManager.svc; this part only answers whether the data store has been
	/// configured.
	/// </summary>
	public class DatabaseManager : DatabaseManagerProxyClient
	{		
		/// <summary>
		/// Core Client where the Core Services design interface is located
		/// </summary>
		private CoreServiceClient CoreClient { get; set; }

		/// <summary>
		/// Indicates we are being disposed
		/// </summary>
		private bool Disposed { get; set; }

		internal DatabaseManager(CoreServiceClient coreClient)
            : base(coreClient, "DatabaseManager.svc")
        {
            Disposed = false;
            CoreClient = coreClient;
        }
		
	    /// <summary>
	    /// Reads cached configuration on the core client and makes no service call.
	    /// </summary>
	    public bool IsConfigured()
		{
            var cfg = CoreClient.Configuration.DataStoreConfig;
            // A missing data store configuration is treated as not configured instead of throwing.
            if (cfg == null)
                return false;

            return cfg.Configured;
		}		
	}
}
