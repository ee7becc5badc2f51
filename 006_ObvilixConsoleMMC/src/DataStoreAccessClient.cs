using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common;
using System.ServiceModel;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.DataStore;
using Obvilix.Common.DataStore;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
	/// <summary>
	/// Proxy class for accessing the core's DataStoreAccess.svc through WCF
	/// This class implements a local cache of the WCF DataStoreAccess data base or, more precisely,
	/// an individual workstation cache for the console.  The base class manages the actual local caching
	/// of the data.
	/// </summary>
	public class DataStoreAccessClient : Obvilix.Console.DataStore.DataStoreAccessClient
	{
		/// <summary>
		/// Estimated status work per workstation (used for progress and estimated time left calculations) while building cache.
		/// </summary>
		private Int32 StatusWorkPerWorkstation { get; set; }

		/// <summary>
		/// Number of workstations to retrieve data for at once while building cache.
		/// </summary>
		private Int32 CacheWorkstationsPerCall { get; set; }

		/// <summary>
        /// Core Client.
		/// </summary>
		private CoreServiceClient CoreClient { get; set; }

		/// <summary>
		/// Status during connecting data store.
		/// </summary>
		private CoreServiceConnectStatus Status { get; set; }

		/// <summary>
		/// List of workstations being loaded into the cache.
		/// </summary>
		private List<WorkstationId> Workstations { get; set; }
	
		public ServerId ServerId { get; private set; }

		/// <summary>
		/// File (Server)id in string format
		/// </summary>
		private string ServerIdString { get; set; }

		/// <summary>
		/// Status item that signals workstations belonging to our server.
		/// </summary>
		private StatusItemId ServerStatusItemId { get; set; }

		/// <summary>
		/// Expression used to filter out current workstation
		/// </summary>
		private string WorkstationCacheTableFilter { get; set; }

		/// <summary>
		/// Server id is captured once here; the cache filter and AddToCache both compare against
		/// this string for the life of the client.
		/// </summary>
		internal DataStoreAccessClient(CoreServiceClient coreClient) : base(coreClient, "DataStoreAccess.svc")
		{
			CoreClient = coreClient;
			Status = null;
			ServerStatusItemId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "ServerId");
			ServerIdString = CoreClient.ServerStatus.ServerId.ToString();
			ServerId = new ServerId(CoreClient.ServerStatus.ServerId);

			// Build the workstation cache table filter (which filters out the current workstation)
			WorkstationCacheTableFilter = string.Format("tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_ServerId<>'{0}'", this.ServerIdString);
		}

		/// <summary>
		/// Build the workstation status cache for this server's workstations.
		/// </summary>
		/// <param name="status"></param>
		internal void ValidateWorkstationCache(CoreServiceConnectStatus status)
		{
			// Kept so FullCacheUpdate can report progress; FullCacheUpdate sets it back to null
			// when it finishes.
			Status = status;

			// Progress weight per workstation scales with the number of loadins, e.g. 4 loadins
			// gives 4000 units per workstation.
			StatusWorkPerWorkstation = 1000 * CoreClient.LoadinManager.Loadins.Count;

			CacheWorkstationsPerCall = ConsoleConfig.WorkstationCachingInitialBuildChunkSize;

			// The cache is emptied before the rebuild, so entries for workstations that are no
			// longer listed do not survive.
			ClearCache();
			
			RemoteCall(delegate(IDataStoreAccessContract service)
			{
				Workstations = service.GetAllWorkstations();
				Tracer.Trace(string.Format("Build status cache for {0} workstation(s)", Workstations.Count));

                // Sub-status message is cleared so the combined Message shows only the download
                // text and no stale loadin detail.
                Status.LoadinStatus.Message = null;
                status.Message = ConsoleResourceMgr.GetString("tag_dsaClient_DownloadingWorkstationData");

                // Total work must be added before FullCacheUpdate calls CompleteWork, because
                // CompleteWork throws once completed exceeds total.
                Status.AddWork(Workstations.Count * StatusWorkPerWorkstation);
                FullCacheUpdate();

			}).Execute();
		}

		/// <summary>
		/// Determine whether the given collection of workstations exist in the cache
		/// </summary>
		/// <param name="workstation"></param>
		/// <returns></returns>
		internal bool ContainsWorkstations(WorkstationId workstation)
		{
			// Only workstations that passed this server's filter are in the cache, so this returns
			// false for other servers' workstations.
			return Cache.Keys.Contains(workstation);
		}

		/// <summary>
		/// Filter workstations to compare against guids in the cache
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		internal List<WorkstationId> FilterWorkstations(List<WorkstationId> input)
		{
			// Keeps the input order and any duplicates; an empty input gives an empty list.
			List<WorkstationId> filtered = new List<WorkstationId>();
			foreach (WorkstationId input_guid in input)
			{
				if (Cache.Keys.Contains(input_guid))
				{
					filtered.Add(input_guid);
				}
			}

			return filtered;
		}

		/// <summary>
		/// Get all workstations names usable for filtering or human readable output
		/// </summary>
		/// <returns></returns>
		internal Dictionary<WorkstationId, string> GetAllWksNames()
		{
			return this.GetWorkstationNames();
		}

		/// <summary>
		/// Get all of the managed workstations
		/// </summary>
		/// <returns></returns>
		internal List<WorkstationId> GetAllWorkstations()
		{
			return this.GetWorkstations();
		}

		/// <summary>
		/// Get the group of workstations satisying the status flags
		/// </summary>
		/// <param name="flags">Some combination of CoreStatusFlags</param>
		/// <returns>A data table containing the workstations individual data</returns>
		internal System.Data.DataTable GetWorkstationsByCoreStatusFlags(int flags)
		{
			// The service returns a wrapper type, and only its DataTable is passed back to the
			// caller.
			return RemoteCall<DataTable>(delegate(IDataStoreAccessContract service)
			{
				// This is how you populate a local data table with the results of a service
				// call that sends back a faster serializable version of a data table called
				// a WcfStatusDataTable.  It's not widely known that the deserialization process
				// is very computationally expensive, so use WcfStatusDataTable whenever possible.
				return service.GetWorkstationsByCoreStatusFlags(flags).DataTable;
				
			}).Execute();
		}

		/// <summary>
		/// Get the status of the given product for a given list of workstations
		/// </summary>
		/// <param name="product"></param>
		/// <param name="workstations"></param>
		/// <returns></returns>
		internal System.Data.DataTable GetStatusData(ProductId product, List<WorkstationId> workstations)
		{
			return BuildProductDataResult(product, workstations).DataTable;
		}

		/// <summary>
		/// Get the status of the all loadins for a given list of workstations
		/// </summary>
		/// <param name="workstations"></param>
		/// <returns></returns>
		internal System.Data.DataTable GetStatusData(List<WorkstationId> workstations)
		{
			return BuildStatusDataResult(workstations).DataTable;
		}

		/// <summary>
		/// Get the status of the all loadins for all workstations
		/// </summary>
		/// <returns></returns>
		internal System.Data.DataTable GetStatusDataAll()
		{
			return BuildStatusDataResult().DataTable;
		}

		/// <summary>
		/// GetLogHistoryWorkstations
		/// </summary>
		/// <param name="workstationGuids"></param>
		/// <returns></returns>
		internal DataTable GetLogHistoryWorkstations(List<WorkstationId> workstationGuids)
		{
			return RemoteCall<DataTable>(delegate(IDataStoreAccessContract service)
			{
				return service.GetLogHistoryWorkstations(workstationGuids).DataTable;
			}).Execute();
        }

        /// <summary>
        /// Get the log history belonging to given list of workstations and between given time
        /// </summary>
        /// <param name="workstationGuids"></param>
        /// <returns></returns>
        internal DataTable GetLogHistoryByTime(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return RemoteCall<DataTable>(delegate(IDataStoreAccessContract service)
            {
                return service.GetLogHistoryByTime(workstationGuids, dtFromIncl, dtToIncl).DataTable;
            }).Execute();
        }

        /// <summary>
        /// Get the single workstation's log history by time
        /// </summary>
        /// <param name="workstationGuid"></param>
        /// <param name="dtFromIncl"></param>
        /// <param name="dtToIncl"></param>
        /// <returns></returns>
        internal DataTable GetSingleWksLogHistoryByTime(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return RemoteCall<DataTable>(delegate(IDataStoreAccessContract service)
            {
                return service.GetSingleWksLogHistoryByTime(workstationGuid, dtFromIncl, dtToIncl).DataTable;
            }).Execute();
        }

        /// <summary>
        /// GetLogHistoryMaxItems
        /// </summary>
        /// <param name="workstationGuid"></param>
        /// <param name="maxItems"></param>
        /// <param name="dtEndExcl"></param>
        /// <returns></returns>
        internal DataTable GetLogHistoryMaxItems(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            return RemoteCall<DataTable>(delegate(IDataStoreAccessContract service)
            {
                return service.GetLogHistoryMaxItems(workstationGuid, maxItems, dtEndExcl).DataTable;
            }).Execute();
        }

        #region WorkstationCache

		/// <summary>
		/// Try to add this workstation to our local cache in which we store all workstations
		/// owned by our server.
		/// </summary>
		/// <param name="workstation"></param>
		/// <param name="status"></param>
		/// <returns>True is this workstation was added.  False otherwise.</returns>
		protected override bool AddToCache(WorkstationId workstation, WorkstationStatus status)
		{
			object server_id = status[ServerStatusItemId];
			// Only workstations whose ServerId status item matches this server, ignoring case,
			// reach the base cache; a missing item rejects the workstation.
			return server_id != null && server_id.ToString() != null && server_id.ToString().Equals(this.ServerIdString, StringComparison.OrdinalIgnoreCase) && base.AddToCache(workstation, status);
		}

		/// <summary>
		/// Override which ensures that the database changed event is NOT sent for any newly added
		/// workstations.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		protected override bool AddDataToCache(Dictionary<WorkstationId, WorkstationStatus> data)
		{

			// Remember any guids that we are kicking out of the cache
			// Note that we do not need to keep track of the ones we are adding
			// because the base class will do that for us as below
			List<WorkstationId> removed_workstations = new List<WorkstationId>();
			
			bool changed = false;
			foreach (KeyValuePair<WorkstationId, WorkstationStatus> workstation in data)
			{
				// Read before AddToCache, because it shows whether a rejection means the
				// workstation moved away from this server.
				bool was_in_cache = this.Cache.ContainsKey(workstation.Key);

				// A rejection here for a workstation already cached means it left this server, so
				// it is removed below.
				bool added = this.AddToCache(workstation.Key, workstation.Value); // <--- THIS IS WHERE THIS CLASS'S FILTER IS DONE
				changed = changed || added;

				// Keep track of workstations that move off of our server
				// These workstations need to be removed from the cache
				// and a removal event needs to be sent out.
				if (was_in_cache && !added)
				{
					// Removed directly from Cache so the deletion event below is the only notice
					// sent for it.
					this.Cache.Remove(workstation.Key);
					removed_workstations.Add(workstation.Key);
				}
			}

			// Send out a notification of removed workstations (if any)
			if (removed_workstations.Count > 0)
			{
				// One event carries every removed workstation from this batch; no event is sent
				// when nothing was removed.
				FireDatabaseChangedEvent(new ChangeEventArgs(EnterpiseNotification.DeletedWorkstations, removed_workstations));
			}

			return changed;
		}

		/// <summary>
		/// Update the table cache to include only data from workstations accessable
		/// through the current core.
		/// </summary>
		/// <param name="table"></param>
		protected override void UpdateTableCache(DataTable table)
		{
			// Remove rows not belonging to the current server
			if (table.Rows.Count > 0)
			{		
				// Select materialises the matching rows into an array first, so removing them from
				// the table while looping is allowed.
				foreach (DataRow row in table.Select(WorkstationCacheTableFilter))
				{
					table.Rows.Remove(row);
				}

				// Accept changes and clear the delete list since we will need to cache
                // the data locally but not send that data to the server
				table.AcceptChanges();
			}
			// The base always receives the table, filtered only when it had rows.
			base.UpdateTableCache(table);
		}

		/// <summary>
		/// Override to iterate through a subset of all workstations in the database in
		/// order to build the cache in chunks and notify the calling function of the 
		/// progress as it does so (both for performance and usability reasons)
		/// </summary>
		protected override void FullCacheUpdate()
		{
			RemoteCall(delegate(IDataStoreAccessContract service)
			{
				// Indicate that we are building the cache
				this.BuildingStatusCache = true;

				// Refresh entire catalogue
				WcfStatusDataResult result = service.GetStatusData(null, new List<WorkstationId>() { new WorkstationId() });
				byte[] last_update = result.TimeStamp;

				List<WorkstationId> work_chunk = new List<WorkstationId>();
				lock (Cache)
				{
					// Cancellation is checked between chunks, so a cancel stops after the current
					// chunk and leaves the cache partly built.
					while (Workstations.Count > 0 && !Status.Cancelled)
					{
						work_chunk.AddRange(Workstations.Take(CacheWorkstationsPerCall));
						// Removes exactly what Take copied, e.g. 250 left with a chunk size of 100
						// gives chunks of 100, 100 and 50.
						Workstations.RemoveRange(0, work_chunk.Count);

						Tracer.Trace(string.Format("Retrieving status information for {0} workstation(s)", work_chunk.Count));
						result = service.GetStatusData(last_update, work_chunk);
						DSAHStatusDataResult dsah_result = new DSAHStatusDataResult(result.DataTable);

						// The table is filtered to this server before the per-workstation entries
						// are added to the cache.
						UpdateTableCache(result.DataTable);

						foreach (KeyValuePair<WorkstationId, WorkstationStatus> each in dsah_result.Data)
						{
							AddToCache(each.Key, each.Value);
							// Called once per returned row set, so workstations missing from the
							// reply leave their share of the total work never completed.
							this.Status.CompleteWork(this.StatusWorkPerWorkstation);
						}

						work_chunk.Clear();
					}
				}

				// Only reached when the remote delegate completes; the stamp from before the
				// chunks becomes the base for later incremental updates.
				LastStatus = last_update;

			}).Finally(delegate
			{
				// Indicate that we have completed the cache building process
				this.BuildingStatusCache = false;

			}).Execute();

			Tracer.Trace("Finished workstation status cache");
			// Released afterwards; ValidateWorkstationCache must run again before another full
			// update, or Workstations is null.
			Workstations = null;
			Status = null;
		}
		#endregion
	}
}
