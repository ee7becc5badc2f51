using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Core.Server
{
    /// <summary>
    /// DataStoreAccess.svc, one instance per call: the database rows of this server, with the
    /// computed status (kept in memory, shared by all instances) merged in and tagged with this
    /// server's id.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DataStoreAccessServerComplete : DataStoreAccessServer
    {
        /// <summary>
        /// Computed status of all workstations, shared with the server's status provider.
        /// </summary>
        public static readonly ComputedStatusStorage ComputedStorage = new ComputedStatusStorage();

        /// <summary>
        /// The items the loadins mark as computed; filled when the product tables are checked.
        /// </summary>
        public static readonly List<StatusItemId> ComputedItems = new List<StatusItemId>();

        public DataStoreAccessServerComplete()
            : base(CreateDataStore())
        {
        }

        private static DataStoreAccessBase CreateDataStore()
        {
            var combined = new CombinedDataStorePerCall(
                new DataStoreAccessServerFilter(ConsoleDataStoreAccess.CreateServerDataStoreAccess(false)),
                new DataStoreAddServer(new ComputedStatusDataStoreAccess(false, ComputedStorage)));
            combined.ComputedItemsList.AddRange(ComputedItems);
            return combined;
        }
    }
}
