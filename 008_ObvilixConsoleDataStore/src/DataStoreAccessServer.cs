/*
 * Exposes the data store to WCF callers by wrapping another DataStoreAccessBase and turning each
 * inherited query's result into a Wcf result type that can be sent back. The incremental status
 * and switch queries work through shared state on DataStore. The caller's timestamp is written
 * there before the query runs, and the value DataStore holds afterwards is copied into the
 * result's TimeStamp. The timestamp is held on DataStore and not passed as an argument, so the
 * write, the query and the read-back must happen in that order within one call.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System.Collections.Generic;

namespace Obvilix.Console.DataStore
{
	// All the methods that are called by a WCF request are defined here
	public class DataStoreAccessServer : DataStoreAccessDecorator, IDataStoreAccessContract
	{
		#region constructors
		/// <summary>
		/// Hands the wrapped store to the decorator base; no other setup happens here.
		/// </summary>
		public DataStoreAccessServer(DataStoreAccessBase cdsa)
			: base(cdsa)
		{
		}
		#endregion
		#region IDataStoreAccessContract Members

		public WcfStatusDataResult GetAllStatusData()
		{
			// No timestamp is taken in, but the current DataStore.StatusTimeStamp is returned with
			// the full snapshot, giving the caller a value it can pass to GetStatusDataRecent
			// later.
			return new WcfStatusDataResult(GetStatusDataAll().DataTable) { TimeStamp = DataStore.StatusTimeStamp };
		}

		public WcfStatusDataResult GetStatusDataRecent(byte[] timeStamp)
		{
			// This must be set before the query, because the inherited GetStatusDataRecent takes
			// no timestamp argument and this shared value is the only way the caller's timestamp
			// reaches it here.
			DataStore.StatusTimeStamp = timeStamp;
			return new WcfStatusDataResult(GetStatusDataRecent().DataTable) { TimeStamp = DataStore.StatusTimeStamp };
		}

		public WcfStatusDataResult WcfGetStatusDataRecent2(byte[] timeStamp, params StatusItemId[] prm)
		{
			// Handles the timestamp the same way as GetStatusDataRecent, and passes prm through
			// unchanged.
			DataStore.StatusTimeStamp = timeStamp;
			return new WcfStatusDataResult(GetStatusDataRecent2(prm).DataTable)
			{
				TimeStamp = DataStore.StatusTimeStamp
			};
		}

		public WcfStatusDataResult GetStatusData(byte[] timeStamp, List<WorkstationId> workstations)
		{
			DataStore.StatusTimeStamp = timeStamp;
			return new WcfStatusDataResult(GetStatusData(workstations).DataTable) { TimeStamp = DataStore.StatusTimeStamp };
		}

		public WcfStatusDataResult WcfGetStatusData(List<StatusItemId> statusItemsIds)
		{
			// This neither sets nor returns a timestamp, so TimeStamp keeps whatever value
			// WcfStatusDataResult's constructor gives it.
			return new WcfStatusDataResult(GetStatusData(statusItemsIds).DataTable);
		}

		public WcfStatusDataResult GetProductStatusData(byte[] timeStamp, ProductId product, List<WorkstationId> workstations)
		{
			DataStore.StatusTimeStamp = timeStamp;
			return new WcfStatusDataResult(GetStatusData(product, workstations).DataTable) { TimeStamp = DataStore.StatusTimeStamp };
		}

		public WcfStatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
		{
			// base. is required here. This method has the same name and parameter as the inherited
			// one and differs only in return type, so it hides that method, and an unqualified
			// call would bind to itself and recurse.
			return new WcfStatusDataResult(base.GetWorkstationsByCoreStatusFlags(flags).DataTable);
		}

		public WcfRecentSwitchesIdResult GetRecentSwitchesId(byte[] timeStamp)
		{
			// Switches are tracked through SwitchesTimeStamp, a separate property from
			// StatusTimeStamp, using the same set-query-read order.
			DataStore.SwitchesTimeStamp = timeStamp;
			return new WcfRecentSwitchesIdResult(GetRecentSwitchesId().DataTable) { TimeStamp = DataStore.SwitchesTimeStamp };
		}

		public WcfLogHistoryResult GetLogHistoryWorkstations(List<WorkstationId> workstations)
		{
			// Each log-history call casts the inherited result to DSAHLogHistoryResult, the type
			// WcfLogHistoryResult is built from. A result of any other type makes the cast throw
			// InvalidCastException.
			return new WcfLogHistoryResult((DSAHLogHistoryResult)GetLogHistory(workstations));
		}

		public WcfLogHistoryResult GetLogHistoryByTime(List<WorkstationId> workstationGuids, System.DateTime dtFromIncl, System.DateTime dtToIncl)
		{
			return new WcfLogHistoryResult((DSAHLogHistoryResult)GetLogHistory(workstationGuids, dtFromIncl, dtToIncl));
		}

		public WcfLogHistoryResult GetSingleWksLogHistoryByTime(WorkstationId workstationGuid, System.DateTime dtFromIncl, System.DateTime dtToIncl)
		{
			return new WcfLogHistoryResult((DSAHLogHistoryResult)GetLogHistory(workstationGuid, dtFromIncl, dtToIncl));
		}

		public WcfLogHistoryResult GetLogHistoryMaxItems(WorkstationId workstationGuid, int maxItems, System.DateTime dtEndExcl)
		{
			return new WcfLogHistoryResult((DSAHLogHistoryResult)GetLogHistory(workstationGuid, maxItems, dtEndExcl));
		}

		public WcfLogHistoryResult GetLogHistoryByProductId(List<WorkstationId> workstations, ProductId productId)
		{
			return new WcfLogHistoryResult((DSAHLogHistoryResult)GetLogHistory(workstations, productId));
		}

		public WcfLogHistoryResult GetSingleWksLogHistoryByProductId(WorkstationId workstation, ProductId productId)
		{
			return new WcfLogHistoryResult((DSAHLogHistoryResult)GetLogHistory(workstation, productId));
		}

		public WcfLogHistoryResult GetSingleWksLogHistoryByProductIdAndEventId(WorkstationId workstation, ProductId productId, int actionEventId)
		{
			return new WcfLogHistoryResult((DSAHLogHistoryResult)GetLogHistory(workstation, productId, actionEventId));
		}

		public WcfLogHistoryResult GetLogHistoryByProductIdAndEventId(List<WorkstationId> workstations, ProductId productId, int actionEventId)
		{
			return new WcfLogHistoryResult((DSAHLogHistoryResult)GetLogHistory(workstations, productId, actionEventId));
		}

		public WcfLogHistoryResult GetLogHistoryByEvents(List<WorkstationId> workstations, List<ProductEventId> events)
		{
			return new WcfLogHistoryResult((DSAHLogHistoryResult)GetLogHistory(workstations, events));
		}

		public WcfLogHistoryResult GetSingleWksLogHistoryByEvents(WorkstationId workstation, List<ProductEventId> events)
		{
			return new WcfLogHistoryResult((DSAHLogHistoryResult)GetLogHistory(workstation, events));
		}

		public WcfLogHistoryResult GetLogHistoryByEventsAndTime(List<WorkstationId> workstations, List<ProductEventId> events, System.DateTime dtFromIncl, System.DateTime dtToIncl)
		{
			return new WcfLogHistoryResult((DSAHLogHistoryResult)GetLogHistory(workstations, events, dtFromIncl, dtToIncl));
		}

		#endregion
	}
}
