/*
 * Serves recent status by merging persisted rows with status that is computed on each call for the
 * same workstations.
 */
using System.Linq;
using Obvilix.Console.SDK;
using Obvilix.Console.DataStore;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Core.Server
{
    public class CombinedDataStorePerCall : CombinedStatusDataStore
    {
        public CombinedDataStorePerCall(DataStoreAccessBase persisted, DataStoreAccessBase computed)
            : base(persisted, computed)
        {
        }

        public override StatusDataResult GetStatusDataRecent()
        {
            StatusDataResult persist = Persisted.GetStatusDataRecent();
            // Computed status is requested only for the workstations that the persisted result
            // already holds.
            StatusDataResult compute = Computed.GetStatusData(persist.Data.Keys.ToList<WorkstationId>());
            return Merger.Merge(persist, compute);
        }
    }
}
