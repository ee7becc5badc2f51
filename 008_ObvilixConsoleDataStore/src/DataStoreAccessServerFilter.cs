/*
 * Limits data-store results to the server this process is configured as, by wrapping another
 * DataStoreAccessBase and filtering the tables its queries return. OnServerIdChangedHandler runs
 * from the constructor and builds three things: a ServerId status item, the name of the
 * status-table column holding that item, and two DataTable.Select expressions, one for rows
 * matching this server's id and one for rows that do not. Every query override passes its table
 * through FilterTableByServer. The two incremental status queries first report rows from other
 * servers through NotifyWrongServerId. UpdateStatus makes sure the status it passes on carries a
 * ServerId item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;

namespace Obvilix.Console.DataStore
{
	public class DataStoreAccessServerFilter : DataStoreAccessDecorator
	{
		private StatusItem ServerStatusItem { get; set; }

		private StatusItemId ServerStatusItemId { get; set; }

		private string ServerIdFilterQuery { get; set; }

		private string NotServerIdFilterQuery { get; set; }

		/// <summary>
		/// Name of the column each filter looks for; a table without it passes through unchanged.
		/// </summary>
		private string ServerIdColumn { get; set; }

		public DataStoreAccessServerFilter(DataStoreAccessBase cdsa)
		  : base(cdsa)
		{
			// Called once with null arguments to fill the ServerId item, the column name and the
			// filter expressions. Every filtered method and UpdateStatus reads these, so this call
			// has to come before any query.
			OnServerIdChangedHandler(null, null);

			m_tracer.Trace("Starting WCF DataStoreAccess");
		}

		// Last chance to destroy any remaining resource
		protected override void Dispose(bool isDisposing)
		{
			base.Dispose(isDisposing);
		}

		#region Filtered Methods

		/// <summary>
		/// Every log-history override follows the same steps: take the wrapped store's result, cast
		/// it to DSAHLogHistoryResult (another type throws InvalidCastException), filter its table,
		/// then build a new result around the filtered copy using the same workstation argument.
		/// </summary>
		public override Obvilix.Console.SDK.Datastore.LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids)
		{
			DSAHLogHistoryResult logHistoryResult = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuids);

			return new DSAHLogHistoryResult(workstationGuids, FilterTableByServer(logHistoryResult.DataTable));
		}

		public override Obvilix.Console.SDK.Datastore.LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId)
		{
			DSAHLogHistoryResult lhr = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuids, productId);
			return new DSAHLogHistoryResult(workstationGuids, FilterTableByServer(lhr.DataTable));
		}

		public override Obvilix.Console.SDK.Datastore.LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
		{
			DSAHLogHistoryResult lhr = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuids, productId, actionEventId);
			return new DSAHLogHistoryResult(workstationGuids, FilterTableByServer(lhr.DataTable));
		}

		public override Obvilix.Console.SDK.Datastore.LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId)
		{
			DSAHLogHistoryResult lhr = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuid, productId);
			return new DSAHLogHistoryResult(workstationGuid, FilterTableByServer(lhr.DataTable));
		}

		public override Obvilix.Console.SDK.Datastore.LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId)
		{
			DSAHLogHistoryResult lhr = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuid, productId, actionEventId);
			return new DSAHLogHistoryResult(workstationGuid, FilterTableByServer(lhr.DataTable));
		}

		public override Obvilix.Console.SDK.Datastore.LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
		{
			DSAHLogHistoryResult lhr = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuids, dtFromIncl, dtToIncl);
			return new DSAHLogHistoryResult(workstationGuids, FilterTableByServer(lhr.DataTable));
		}

		public override Obvilix.Console.SDK.Datastore.LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
		{
			DSAHLogHistoryResult lhr = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuid, dtFromIncl, dtToIncl);
			return new DSAHLogHistoryResult(workstationGuid, FilterTableByServer(lhr.DataTable));
		}

		public override Obvilix.Console.SDK.Datastore.LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
		{
			DSAHLogHistoryResult lhr = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuid, maxItems, dtEndExcl);
			return new DSAHLogHistoryResult(workstationGuid, FilterTableByServer(lhr.DataTable));
		}

		public override Obvilix.Console.SDK.Datastore.LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events)
		{
			DSAHLogHistoryResult lhr = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuid, events);
			return new DSAHLogHistoryResult(workstationGuid, FilterTableByServer(lhr.DataTable));
		}

		public override Obvilix.Console.SDK.Datastore.LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events)
		{
			DSAHLogHistoryResult lhr = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuids, events);
			return new DSAHLogHistoryResult(workstationGuids, FilterTableByServer(lhr.DataTable));
		}

		public override Obvilix.Console.SDK.Datastore.LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
		{
			DSAHLogHistoryResult lhr = (DSAHLogHistoryResult)base.GetLogHistory(workstationGuids, events, dtFromIncl, dtToIncl);
			return new DSAHLogHistoryResult(workstationGuids, FilterTableByServer(lhr.DataTable));
		}

		public override StatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
		{
			StatusDataResult statusData = base.GetWorkstationsByCoreStatusFlags(flags);
			return new DSAHStatusDataResult(FilterTableByServer(statusData.DataTable));
		}

		public override StatusDataResult GetStatusDataAll()
		{
			StatusDataResult statusData = base.GetStatusDataAll();
			return new DSAHStatusDataResult(FilterTableByServer(statusData.DataTable));
		}

		public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
		{
			StatusDataResult statusData = base.GetStatusData(workstationGuids);
			return new DSAHStatusDataResult(FilterTableByServer(statusData.DataTable));
		}

		public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
		{
			// Requests the ServerId item when the caller did not, because without that column in
			// the result FilterTableByServer would return the table unfiltered. The caller's own
			// list is changed, so it still holds the extra id after the call.
			if (!statusItemsIds.Contains(ServerStatusItemId))
			{
				statusItemsIds.Add(ServerStatusItemId);
			}
			StatusDataResult statusData = base.GetStatusData(statusItemsIds);
			return new DSAHStatusDataResult(FilterTableByServer(statusData.DataTable));
		}

		public override StatusDataResult GetStatusData(ProductId prodId, List<WorkstationId> workstationGuids)
		{
			StatusDataResult statusData = base.GetStatusData(prodId, workstationGuids);
			return new DSAHStatusDataResult(FilterTableByServer(statusData.DataTable));
		}

		public override StatusDataResult GetStatusDataRecent()
		{
			StatusDataResult result = base.GetStatusDataRecent();
			// Reporting has to run on the unfiltered table, before FilterTableByServer removes the
			// rows from other servers that it looks for.
			NotifyWrongServerId(result);
			return new DSAHStatusDataResult(FilterTableByServer(result.DataTable));
		}

		public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
		{
			StatusDataResult result = base.GetStatusDataRecent2(prm);
			NotifyWrongServerId(result);
			return new DSAHStatusDataResult(FilterTableByServer(result.DataTable));
		}

		public override RecentSwitchesIdResult GetRecentSwitchesId()
		{
			RecentSwitchesIdResult result = base.GetRecentSwitchesId();
			return new DSAHRecentSwitchesResult(FilterTableByServer(result.DataTable));
		}
		#endregion

		#region Overriden Methods
		public override int UpdateStatus(WorkstationStatus workstationStatus)
		{
			// A status that already carries a ServerId item is passed on as is, even when that id
			// belongs to another server. Otherwise a new WorkstationStatus is built from a copy of
			// its items plus this server's item.
			if (workstationStatus[ServerStatusItemId] == null)
			{
				List<StatusItem> list = new List<StatusItem>(workstationStatus.StatusItems);
				list.Add(ServerStatusItem);
				workstationStatus = new WorkstationStatus(workstationStatus.WorkstationId, list);
			}
			return base.UpdateStatus(workstationStatus);
		}
		#endregion

		#region Events Handlers

		private void OnServerIdChangedHandler(object sender, Obvilix.Console.Common.PropertyChangedEventArgs args)
		{
			ServerStatusItemId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "ServerId");
			// The value is a Guid parsed from the text of the configured ServerId, so text that is
			// not in a GUID format makes new Guid throw FormatException, including during
			// construction.
			ServerStatusItem = new StatusItem(ServerStatusItemId, StatusItemType.Guid, new Guid(ServerConfig.Instance.ServerId.ToString()));
			// The filters and NotifyWrongServerId look for exactly this column name; if the status
			// table names the column differently, they leave every table untouched.
			ServerIdColumn = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_ServerId";
			// For a server id whose text is S, the two expressions become ServerIdColumn='S' and
			// ServerIdColumn<>'S', with the id inserted inside single quotes as is.
			ServerIdFilterQuery = String.Format("{0}='{1}'", ServerIdColumn, ServerConfig.Instance.ServerId.ToString());
			NotServerIdFilterQuery = String.Format("{0}<>'{1}'", ServerIdColumn, ServerConfig.Instance.ServerId.ToString());
		}
		#endregion

		#region Privates

		/// <summary>
		/// Gathers the MachineId of every row whose ServerId differs from this server's, skipping
		/// DBNull ids, and raises one BadServerSource notification for the whole batch. Nothing is
		/// raised when the column is missing or no such row has a MachineId. A MachineId that is
		/// not a string makes the cast throw.
		/// </summary>
		private void NotifyWrongServerId(StatusDataResult statusData)
		{
			DataTable table = statusData.DataTable;
			if (table.Columns.Contains(ServerIdColumn))
			{
				List<WorkstationId> workstationIds = new List<WorkstationId>();
				DataRow[] rows = table.Select(NotServerIdFilterQuery);
				foreach (DataRow row in rows)
				{
					object workstationId = row["MachineId"];
					if (!(workstationId is DBNull))
					{
						WorkstationId id = new WorkstationId((string)workstationId);
						workstationIds.Add(id);
					}
				}
				if (workstationIds.Any())
				{
					ChangeEventArgs args = new ChangeEventArgs(EnterpiseNotification.BadServerSource, workstationIds);
					NotifySubscribers(this, args);
				}
			}
		}

		/// <summary>
		/// Clone copies the columns but no rows, and ImportRow copies each matching row into the
		/// clone. For example, three rows of which two carry this server's id give a new two-row
		/// table. Without the column, the same table instance is returned, not a copy.
		/// </summary>
		private DataTable FilterTableByServer(DataTable table)
		{
			if (table.Columns.Contains(ServerIdColumn))
			{
				DataTable resultTable = table.Clone();
				DataRow[] rows = table.Select(ServerIdFilterQuery);
				foreach (DataRow row in rows)
				{
					resultTable.ImportRow(row);
				}
				return resultTable;
			}
			return table;
		}
		#endregion
	}
}
