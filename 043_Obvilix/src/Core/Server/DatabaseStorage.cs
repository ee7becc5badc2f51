/*
 * Loads and prunes this server's task records in SQL Server. GetDBTasks reads tasks created after
 * a cutoff date, or with Tense 3 whatever their age, and ConvertToDBTasks turns each row into a
 * DBTask. Each task's workstations come from further queries: a planned list for scheduled tasks,
 * or per-workstation results merged with the task queue for the rest. The cutoff is fixed once in
 * the constructor and shared by the reads and the deletes through OldestAllowedTaskTime.
 * DeleteRemoteLaunchTasks removes expired remote-launch tasks along with their files,
 * DeleteOldDBTasks removes the other expired tasks, and DeleteAllTasksFromDB removes every task of
 * this server. The public methods log exceptions instead of throwing them, so on a failure callers
 * get empty or partial results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core.WorkstationCommunication.Shared.Common;
using Obvilix.Server.Common;

namespace Obvilix.Core.Server
{
	public class DatabaseStorage
	{
		/// <summary>
		/// Cutoff at midnight of the day the instance was built. It is not recomputed, so an
		/// instance that lives past midnight keeps using the older cutoff.
		/// </summary>
		DateTime m_oldestAllowedTaskTime = DateTime.MinValue;
		private Tracing m_tracer = new Tracing("TaskProcessor", "DatabaseStorage");
		public DatabaseStorage()
		{
			TimeSpan taskHistoryExpiry = ServerConfig.Instance.TaskProcessor.TaskHistoryExpiry;
			// Caps retention at ten days. With a configured expiry of 30 days the cutoff is today
			// minus 10 days. With 3 days it is today minus 3 days. 10.5 days is above 10 and is
			// cut to exactly 10.
			if (taskHistoryExpiry.TotalDays > 10)
				taskHistoryExpiry = new TimeSpan(10, 0, 0, 0);
			m_oldestAllowedTaskTime = DateTime.Today - taskHistoryExpiry;
		}

		/// <summary>
		/// Returns an empty list if the query fails. Rows that fail conversion are logged and left
		/// out, so the result can hold fewer tasks than the query returned.
		/// </summary>
		public List<DBTask> GetDBTasks()
		{
			List<DBTask> dbDBTasks = new List<DBTask>();
			SqlConnection connection = null;
			SqlCommand cmd = null;
			DataTable dtDBTasks = new DataTable("DBTasks");
			try
			{
				using (connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					StringBuilder getTaskDetailsQuery = new StringBuilder();
					getTaskDetailsQuery.AppendLine("SELECT * FROM [tbl_Tasks]");
					getTaskDetailsQuery.AppendLine("INNER JOIN [tbl_TaskActionInfo] ON [tbl_TaskActionInfo].[TaskActionInfoId] = [tbl_Tasks].[TaskActionInfoId]");
					getTaskDetailsQuery.AppendLine("INNER JOIN [tbl_Products] ON [tbl_Products].[ProductId] = [tbl_TaskActionInfo].[ProductId]");
					// Keeps this server's tasks created strictly after the cutoff, plus Tense 3
					// tasks of any age. The deletes use <= and != 3, so a task created exactly at
					// the cutoff is never read and is eligible for deletion.
					getTaskDetailsQuery.Append("WHERE (([tbl_Tasks].[CreatedTime] > @oldestAllowedTaskTime OR ([tbl_Tasks].[Tense] = 3)) AND [tbl_TaskActionInfo].[ServerId] = @serverId)");
					cmd = new SqlCommand(getTaskDetailsQuery.ToString(), connection);
					cmd.Parameters.AddWithValue("@oldestAllowedTaskTime", OldestAllowedTaskTime);
					// The server id is sent as its string form, both here and in every delete
					// query.
					cmd.Parameters.AddWithValue("@serverId", ServerConfig.Instance.ServerId.ToString());
					cmd.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					SqlDataAdapter dataAdapter = new SqlDataAdapter();
					dataAdapter.SelectCommand = cmd;
					connection.Open();
					dataAdapter.Fill(dtDBTasks);
					m_tracer.Trace(string.Format("In DatabaseStorage.GetDBTasks(), got {0} tasks.", dtDBTasks.Rows.Count));
				}
				// Conversion runs after the using block has closed this connection. The table is
				// already filled in memory, and every row then opens its own connections for the
				// workstation queries.
				ConvertToDBTasks(dtDBTasks, out dbDBTasks);
			}
			catch (Exception ex)
			{
				m_tracer.Error("Got exception in DatabaseStorage.GetDBTasks().", ex);
			}
			finally
			{
				if (dtDBTasks != null)
				{
					dtDBTasks.Dispose();
					dtDBTasks = null;
				}
				if (connection != null && connection.State == ConnectionState.Open)
				{
					connection.Close();
					connection.Dispose();
					connection = null;
				}
				if (cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
			return dbDBTasks;
		}

		/// <summary>
		/// Builds one DBTask per row. A row that fails any cast, conversion or XML parse is logged
		/// and skipped, and the loop goes on. The TaskId is built outside the per-row try, so a
		/// failure there escapes to GetDBTasks. Because out aliases the caller's variable,
		/// GetDBTasks then returns the tasks converted before that row.
		/// </summary>
		void ConvertToDBTasks(DataTable dbTaskTable, out List<DBTask> dbTaskList)
		{
			dbTaskList = new List<DBTask>();
			if (dbTaskTable != null && dbTaskTable.Rows.Count > 0)
			{
				foreach (DataRow row in dbTaskTable.Rows)
				{
					//For each task, get properties from this row
					TaskId taskGuid = new TaskId(row["TaskGuid"].ToString());
					try
					{
						DBTask dbTask = new DBTask();
						dbTask.Id = Convert.ToInt32(row["TaskId"]);
						dbTask.TaskGuid = taskGuid;
						dbTask.TaskActionInfoId = Convert.ToInt32(row["TaskActionInfoId"]);
						dbTask.TaskCreationTime = (DateTime)row["CreatedTime"];
						dbTask.Name = (string)row["Name"];
						dbTask.IsScheduled = Convert.ToBoolean(row["IsScheduled"]);
						dbTask.Owner = (string)row["Owner"];
						// Only GroupName is checked for DBNull. A DBNull in Name or Owner makes
						// the direct string cast throw, and that drops the row.
						dbTask.GroupName = row["GroupName"] is System.DBNull ? null : (string)row["GroupName"];
						dbTask.BehaviourRetryTime = Convert.ToInt32(row["BehaviourRetryTime"]);
						dbTask.BehaviourTimeLimit = Convert.ToInt32(row["BehaviourTimeLimit"]);
						dbTask.BehaviourParallelWorkstations = Convert.ToInt32(row["BehaviourParallelWorkstations"]);
						dbTask.BehaviourAttributes = Convert.ToInt32(row["BehaviourAttributes"]);
						dbTask.ProcessingAttributes = Convert.ToInt32(row["ProcessingAttributes"]);
						// Tense is stored as an integer. The value 3 is the one both queries keep
						// regardless of age.
						dbTask.Tense = (ETaskTense)Convert.ToInt32(row["Tense"]);
						dbTask.DisplayOptions = (EDisplayOptions)Convert.ToInt32(row["DisplayOptions"]);
						dbTask.TaskActionData = row["ActionData"].ToString();
						dbTask.ActionId = row["ActionId"].ToString();
						dbTask.ProductId = row["ProductGuid"].ToString();
						dbTask.EditableAttributes = Convert.ToInt32(row["EditableAttributes"]);
						dbTask.VisibleAttributes = Convert.ToInt32(row["VisibleAttributes"]);
						DateTime? taskFinishTime = null;
						ActionDataConverter actionDataConverter = new ActionDataConverter();
						// Scheduled tasks read their planned workstation list and get no finish
						// time. Other tasks read their recorded results, which can also supply a
						// finish time.
						if (dbTask.IsScheduled)
						{
							dbTask.TaskWorkstations = GetScheduledTaskWorkstations(dbTask.Id);
						}
						else
						{
							dbTask.TaskWorkstations = GetTaskWorkstations(dbTask.Id, out taskFinishTime);
						}
						if (!string.IsNullOrEmpty(dbTask.GroupName))
						{
							// The group is resolved from its name only when a name exists. It is
							// set on the workstation collection, which
							// GetScheduledTaskWorkstations and GetTaskWorkstations always return
							// non-null.
							dbTask.TaskWorkstations.GroupId = actionDataConverter.GetGroup(dbTask.GroupName);
						}
						// Falls back to the creation time when no result row has a finish time,
						// which is always the case for scheduled tasks.
						dbTask.TaskProcessFinishTime = taskFinishTime.HasValue ? taskFinishTime.Value : dbTask.TaskCreationTime;

						// ActionData must be well-formed XML. If parsing fails, the row is dropped
						// even though its workstations were already loaded.
						XElement actionDataXml = XElement.Parse(dbTask.TaskActionData);
						ActionId wksAction = new ActionId(new ProductId(dbTask.ProductId), dbTask.ActionId);
						dbTask.TaskActionParams = actionDataConverter.MakeActionParameters(dbTask.Name, wksAction, actionDataXml);
						dbTaskList.Add(dbTask);
					}
					catch (Exception e)
					{
						m_tracer.Error("Got exception in DatabaseStorage.ConverToDBTasks(). Failed to convert task having TaskId: " + taskGuid.ToString(), e);
					}
				}
			}
		}

		/// <summary>
		/// Never returns null. On any failure it returns an empty collection from the finally
		/// block. The integer taskId is formatted straight into the WHERE clause.
		/// </summary>
		TaskWorkstations GetScheduledTaskWorkstations(int taskId)
		{
			TaskWorkstations wksInfo = null;
			SqlConnection connection = null;
			SqlCommand cmd = null;
			DataTable dtTaskWksInfo = new DataTable("dbScheduledTaskWorkstations");
			try
			{
				StringBuilder getTaskWorkstationsQuery = new StringBuilder();
				getTaskWorkstationsQuery.AppendLine("SELECT * FROM [tbl_TaskScheduledWorkstations]");
				getTaskWorkstationsQuery.AppendLine("INNER JOIN [tbl_Workstations] ON [tbl_Workstations].[WorkstationId] = [tbl_TaskScheduledWorkstations].[WorkstationId]");
				getTaskWorkstationsQuery.AppendFormat("WHERE [TaskId] = {0}", taskId);
				using (connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					cmd = new SqlCommand(getTaskWorkstationsQuery.ToString(), connection);
					cmd.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					SqlDataAdapter dataAdapter = new SqlDataAdapter();
					dataAdapter.SelectCommand = cmd;
					connection.Open();
					dataAdapter.Fill(dtTaskWksInfo);
				}
				wksInfo = ConvertScheduledWksToTaskWorkstations(dtTaskWksInfo);
			}
			catch (Exception ex)
			{
				m_tracer.Error("Got excepetion in DatabaseStorage.GetScheduledTaskWorkstations()", ex);
			}
			finally
			{
				if (dtTaskWksInfo != null)
				{
					dtTaskWksInfo.Dispose();
					dtTaskWksInfo = null;
				}
				if (cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if (wksInfo == null)
				{
					wksInfo = new TaskWorkstations(new List<WorkstationInfo>());
				}
			}
			return wksInfo;
		}

		/// <summary>
		/// Turns each joined row into a WorkstationInfo from MachineId and Name. A failing row
		/// stops the loop but keeps the workstations added before it.
		/// </summary>
		TaskWorkstations ConvertScheduledWksToTaskWorkstations(DataTable dbWksTable)
		{
			List<WorkstationInfo> taskWorkstations = new List<WorkstationInfo>();
			if (dbWksTable != null && dbWksTable.Rows.Count > 0)
			{
				try
				{
					foreach (DataRow row in dbWksTable.Rows)
					{
						WorkstationId wksId = new WorkstationId(row["MachineId"].ToString());
						string wksName = (string)row["Name"];
						WorkstationInfo wks = new WorkstationInfo(wksId, wksName);
						taskWorkstations.Add(wks);
					}
				}
				catch (Exception ex)
				{
					m_tracer.Error("Got exception in DatabaseStorage.ConvertScheduledWksToTaskWorkstations().", ex);
				}
			}
			return new TaskWorkstations(taskWorkstations);
		}

		/// <summary>
		/// Returns recorded results merged with the current queue, and sets taskfinishTime from the
		/// first row. In SQL Server, NULL sorts last under DESC, so the first row carries the
		/// latest finish time if any row has one.
		/// </summary>
		TaskWorkstations GetTaskWorkstations(int taskId, out DateTime? taskfinishTime)
		{
			SqlConnection connection = null;
			SqlCommand cmd = null;
			DataTable dtTaskWksInfo = new DataTable("dbTaskWorkstations");
			TaskWorkstations wksInfo = null;
			taskfinishTime = null;
			List<WorkstationInfo> queuedWksInfo = new List<WorkstationInfo>();
			try
			{
				StringBuilder getTaskWorkstationsQuery = new StringBuilder();
				getTaskWorkstationsQuery.AppendLine("SELECT * FROM [tbl_TaskActionResult]");
				getTaskWorkstationsQuery.AppendLine("INNER JOIN [tbl_Workstations] ON [tbl_TaskActionResult].[WorkstationId] = [tbl_Workstations].[WorkstationId]");
				getTaskWorkstationsQuery.AppendFormat("WHERE [TaskId] = {0} ORDER BY [FinishTime] DESC", taskId);
				using (connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					cmd = new SqlCommand(getTaskWorkstationsQuery.ToString(), connection);
					cmd.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					SqlDataAdapter dataAdapter = new SqlDataAdapter();
					dataAdapter.SelectCommand = cmd;
					connection.Open();
					dataAdapter.Fill(dtTaskWksInfo);
				}
				// The queue is read only after the results query succeeds. Queue membership is
				// what ConvertToTaskWorkstations uses to tell a pending workstation from a
				// finished one.
				queuedWksInfo = GetQueuedWorkstations(taskId);
				wksInfo = ConvertToTaskWorkstations(dtTaskWksInfo, queuedWksInfo, out taskfinishTime);
			}
			catch (Exception ex)
			{
				m_tracer.Error("Got excepetion in DatabaseStorage.GetTaskWorkstations()", ex);
			}
			finally
			{
				if (dtTaskWksInfo != null)
				{
					dtTaskWksInfo.Dispose();
					dtTaskWksInfo = null;
				}
				if (cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				// Like the scheduled variant, this guarantees a non-null collection even when a
				// query or the conversion throws.
				if (wksInfo == null)
				{
					wksInfo = new TaskWorkstations(new List<WorkstationInfo>());
				}
			}
			return wksInfo;
		}

		/// <summary>
		/// Lists workstations that still have an entry in tbl_TaskQueue for this task. On an error
		/// it logs and returns whatever it collected up to that point, possibly nothing.
		/// </summary>
		List<WorkstationInfo> GetQueuedWorkstations(int taskId)
		{
			SqlConnection connection = null;
			SqlCommand cmd = null;
			DataTable dtTaskWksInfo = new DataTable("dbQueuedTaskWorkstations");
			List<WorkstationInfo> wks = new List<WorkstationInfo>();
			try
			{
				StringBuilder getTaskWorkstationsQuery = new StringBuilder();
				getTaskWorkstationsQuery.AppendLine("SELECT [tbl_Workstations].[MachineId], [tbl_Workstations].[Name] FROM [tbl_TaskQueue]");
				getTaskWorkstationsQuery.AppendLine("INNER JOIN [tbl_Workstations] ON [tbl_TaskQueue].[WorkstationId] = [tbl_Workstations].[WorkstationId]");
				getTaskWorkstationsQuery.AppendFormat("WHERE [TaskId] = {0}", taskId);
				using (connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					cmd = new SqlCommand(getTaskWorkstationsQuery.ToString(), connection);
					cmd.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					SqlDataAdapter dataAdapter = new SqlDataAdapter();
					dataAdapter.SelectCommand = cmd;
					connection.Open();
					dataAdapter.Fill(dtTaskWksInfo);
				}
				if (dtTaskWksInfo != null && dtTaskWksInfo.Rows.Count > 0)
				{
					foreach (DataRow row in dtTaskWksInfo.Rows)
					{
						WorkstationId wksId = new WorkstationId(row["MachineId"].ToString());
						string wksName = (string)row["Name"];
						WorkstationInfo wksInfo = new WorkstationInfo(wksId, wksName);
						wks.Add(wksInfo);
					}
				}
			}
			catch (Exception ex)
			{
				m_tracer.Error("Got excepetion in DatabaseStorage.GetQueuedWorkstations()", ex);
			}
			finally
			{
				if (dtTaskWksInfo != null)
				{
					dtTaskWksInfo.Dispose();
					dtTaskWksInfo = null;
				}
				if (cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
			return wks;
		}

		/// <summary>
		/// Works out each workstation's state. Not queued gives ActionCompleted when ResultCode
		/// equals ActionResultCode.OK, and ActionFailed otherwise. Queued with an ApproveAction or
		/// Synchronize entry gives WaitingForApproval, and queued with any other entry gives
		/// Queued. When result rows exist, only workstations that have result rows appear.
		/// Queued-only workstations are added only when the result table is empty.
		/// </summary>
		TaskWorkstations ConvertToTaskWorkstations(DataTable dbWksTable,List<WorkstationInfo> queuedWksInfoList, out DateTime? taskfinishTime)
		{
			List<DBTaskWorkstation> dbTaskWksList = new List<DBTaskWorkstation>();
			// The counter only marks the first row. For example, if the first row finished at some
			// time T, taskfinishTime becomes T. If it has no finish time, every row lacks one, and
			// taskfinishTime stays null.
			int count = 1;
			taskfinishTime = null;
			if (dbWksTable != null && dbWksTable.Rows.Count > 0)
			{
				try
				{
					foreach (DataRow row in dbWksTable.Rows)
					{
						//For each Workstation, get properties from this row
						WorkstationId wksId = new WorkstationId(row["MachineId"].ToString());
						string wksName = (string)row["Name"];
						DateTime startTime = (DateTime)row["StartTime"];
						// A missing finish time becomes DateTime.MinValue. That value is both
						// skipped for taskfinishTime and passed on as is into MakeActionResult.
						DateTime finishTime = row["FinishTime"] is System.DBNull ? DateTime.MinValue : (DateTime)row["FinishTime"];
						if (count == 1)
						{
							if (finishTime != DateTime.MinValue)
							{
								taskfinishTime = finishTime;
							}
							count++;
						}
						// ActionType and ResultCode are read as integers and compared against enum
						// values.
						ActionLogEntryType actionType = (ActionLogEntryType)Convert.ToInt32(row["ActionType"]);
						int resultCode = Convert.ToInt32(row["ResultCode"]);
						EWksState wksCurrentState = EWksState.Queued;
						// Matches on the workstation id, not the name.
						if (queuedWksInfoList.FirstOrDefault(wks => wks.Id == wksId) == null)
						{
							wksCurrentState = (resultCode == (int)ActionResultCode.OK) ? EWksState.ActionCompleted : EWksState.ActionFailed;
						}
						else
						{
							if (actionType == ActionLogEntryType.ApproveAction || actionType == ActionLogEntryType.Synchronize)
							{
								wksCurrentState = EWksState.WaitingForApproval;
							}
						}
						// An unparseable ActionData throws here and ends the whole loop.
						// Workstations built before that row are kept.
						XElement actionDataXml = XElement.Parse(row["ActionData"].ToString());
						WorkstationInfo wksInfo = new WorkstationInfo(wksId, wksName);
						WorkstationTaskStatus taskStatus = new WorkstationTaskStatus(wksInfo, wksCurrentState);
						ActionDataConverter actionDataConverter = new ActionDataConverter();
						taskStatus.ActionResult = actionDataConverter.MakeActionResult(resultCode, startTime, finishTime, actionDataXml);
						DBTaskWorkstation dbTaskWks = new DBTaskWorkstation();
						dbTaskWks.WorkstationInfo = wksInfo;
						dbTaskWks.WorkstationTaskStatus = taskStatus;
						dbTaskWksList.Add(dbTaskWks);
					}
				}
				catch (Exception ex)
				{
					m_tracer.Error("Got exception in DatabaseStorage.ConvertToTaskWorkstations().", ex);
				}
			}
			else
			{
				if (queuedWksInfoList.Count > 0)
				{
					// Queued-only workstations get a status but no ActionResult, because they have
					// no result row.
					EWksState wksCurrentState = EWksState.Queued;
					foreach (WorkstationInfo queueWks in queuedWksInfoList)
					{
						WorkstationTaskStatus taskStatus = new WorkstationTaskStatus(queueWks, wksCurrentState);
						DBTaskWorkstation dbTaskWks = new DBTaskWorkstation();
						dbTaskWks.WorkstationInfo = queueWks;
						dbTaskWks.WorkstationTaskStatus = taskStatus;
						dbTaskWksList.Add(dbTaskWks);
					}
				}
			}
			// The collection is created from the workstation list first. Each status is then
			// stored through the indexer keyed by workstation id.
			TaskWorkstations taskWorkstations = new TaskWorkstations(dbTaskWksList.Select(taskWks => taskWks.WorkstationInfo).ToList());
			foreach (DBTaskWorkstation taskWks in dbTaskWksList)
			{
				taskWorkstations[taskWks.WorkstationInfo.Id] = taskWks.WorkstationTaskStatus;
			}
			return taskWorkstations;
		}

		/// <summary>
		/// installedProductsString goes verbatim inside NOT IN (...), so it must already be a
		/// comma-separated list of quoted product GUIDs. An empty string produces NOT IN (), which
		/// SQL Server rejects. That error is logged and nothing is deleted.
		/// </summary>
		public void DeleteOldDBTasks(string installedProductsString)
		{
			SqlConnection connection = null;
			SqlCommand cmd = null;
			try
			{
				using (connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					StringBuilder deleteTasksQuery = new StringBuilder();
					// Expired rows are deleted only if they are not in the subquery set. That set
					// holds this server's remote-launch tasks, which DeleteRemoteLaunchTasks
					// removes together with their files, and tasks of products that are no longer
					// installed. Both the subquery and the outer delete filter by server, so only
					// this server's expired tasks are deleted.
					deleteTasksQuery.Append("DELETE FROM [tbl_Tasks] WHERE [tbl_Tasks].[CreatedTime] <= @oldestAllowedTaskTime AND [tbl_Tasks].[Tense] != 3 ");
					deleteTasksQuery.Append("AND [tbl_Tasks].[TaskActionInfoId] IN (SELECT [tbl_TaskActionInfo].[TaskActionInfoId] FROM [tbl_TaskActionInfo] WHERE [tbl_TaskActionInfo].[ServerId] = @serverId) ");
					deleteTasksQuery.AppendLine("AND [tbl_Tasks].[TaskId] NOT IN");
					deleteTasksQuery.AppendLine("(SELECT [tbl_Tasks].[TaskId] FROM [tbl_Tasks]");
					deleteTasksQuery.AppendLine("INNER JOIN [tbl_TaskActionInfo] ON [tbl_TaskActionInfo].[TaskActionInfoId] = [tbl_Tasks].[TaskActionInfoId]");
					deleteTasksQuery.AppendLine("INNER JOIN [tbl_Products] ON [tbl_Products].[ProductId] = [tbl_TaskActionInfo].[ProductId]");
					deleteTasksQuery.AppendFormat("WHERE [tbl_TaskActionInfo].[ServerId] = @serverId AND ([tbl_TaskActionInfo].[ActionId] = 'remoteLaunchActionId' OR [tbl_Products].[ProductGuid] NOT IN ({0})))", installedProductsString);
					cmd = new SqlCommand(deleteTasksQuery.ToString(), connection);
					cmd.Parameters.AddWithValue("@oldestAllowedTaskTime", OldestAllowedTaskTime);
					cmd.Parameters.AddWithValue("@serverId", ServerConfig.Instance.ServerId.ToString());
					cmd.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					connection.Open();
					// The count covers the DELETE on tbl_Tasks and is only traced.
					int rowsAffected = cmd.ExecuteNonQuery();
					m_tracer.Trace(string.Format("In DatabaseStorage.DeleteOldDBTasks(), deleted {0} tasks.", rowsAffected));
				}
			}
			catch (Exception ex)
			{
				m_tracer.Error("Got exception in DatabaseStorage.DeleteOldDBTasks().", ex);
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				// The using block has already disposed the connection by this point. The state
				// check keeps Close from running on a connection that is already closed.
				if (connection != null && connection.State != ConnectionState.Closed)
				{
					connection.Close();
					connection.Dispose();
					connection = null;
				}
			}
		}

		/// <summary>
		/// Finds this server's expired remote-launch tasks with the same age and Tense rules
		/// DeleteOldDBTasks uses, removes each task's file through core.FileManager, and then
		/// deletes those task rows. A failure in the initial query is logged and nothing is
		/// removed.
		/// </summary>
		public void DeleteRemoteLaunchTasks(ICoreBase core)
		{
			SqlConnection connection = null;
			SqlCommand cmd = null;
			DataTable dtDBTasks = new DataTable("DBTasks");
			try
			{
				using (connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					//Fetch task details from tbl_Tasks for remote launch tasks, having ActionId = remoteLaunchActionId and CreatedTime < today - TaskHistoryExpiry and ServerId = current serverId 
					StringBuilder getTaskDetailsQuery = new StringBuilder();
					getTaskDetailsQuery.AppendLine("SELECT [tbl_Tasks].[TaskGuid], [tbl_Tasks].[Name], [tbl_Tasks].[ActionData], [tbl_TaskActionInfo].[ActionId], [tbl_Products].[ProductGuid] FROM [tbl_Tasks]");
					getTaskDetailsQuery.AppendLine("INNER JOIN [tbl_TaskActionInfo] ON [tbl_TaskActionInfo].[TaskActionInfoId] = [tbl_Tasks].[TaskActionInfoId]");
					getTaskDetailsQuery.AppendLine("INNER JOIN [tbl_Products] ON [tbl_Products].[ProductId] = [tbl_TaskActionInfo].[ProductId]");
					getTaskDetailsQuery.Append("WHERE [tbl_TaskActionInfo].[ServerId] = @serverId AND [tbl_Tasks].[CreatedTime] <= @oldestAllowedTaskTime AND [tbl_Tasks].[Tense] != 3 ");
					getTaskDetailsQuery.Append("AND [tbl_TaskActionInfo].[ActionId] = 'remoteLaunchActionId'");
					cmd = new SqlCommand(getTaskDetailsQuery.ToString(), connection);
					cmd.Parameters.AddWithValue("@serverId", ServerConfig.Instance.ServerId.ToString());
					cmd.Parameters.AddWithValue("@oldestAllowedTaskTime", OldestAllowedTaskTime);
					cmd.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					SqlDataAdapter dataAdapter = new SqlDataAdapter();
					dataAdapter.SelectCommand = cmd;
					connection.Open();
					dataAdapter.Fill(dtDBTasks);
					m_tracer.Trace(string.Format("In DatabaseStorage.DeleteRemoteLaunchTasks(), got {0} remote launch tasks.", dtDBTasks.Rows.Count));
				}
				if (dtDBTasks != null && dtDBTasks.Rows.Count > 0)
				{
					List<TaskId> remoteLaunchTaskList = new List<TaskId>();
					ActionDataConverter actionDataConverter = new ActionDataConverter();
					foreach (DataRow row in dtDBTasks.Rows)
					{
						TaskId taskGuid = new TaskId(row["TaskGuid"].ToString());
						// The id is recorded before the per-row try, so the task row is deleted
						// even if its file cannot be found or removed.
						remoteLaunchTaskList.Add(taskGuid);
						try
						{
							string name = row["Name"].ToString();
							string actionData = row["ActionData"].ToString();
							string actionId = row["ActionId"].ToString();
							string productId = row["ProductGuid"].ToString();
							XElement actionDataXml = XElement.Parse(actionData);
							ActionId wksAction = new ActionId(new ProductId(productId), actionId);
							TaskActionParams taskParams = actionDataConverter.MakeActionParameters(name, wksAction, actionDataXml);
							if (taskParams != null)
							{
								// A file is removed only when the parameters are a TaskActionData
								// that holds a fileId entry. Other tasks are just deleted from the
								// table.
								TaskActionData actionTaskParms = taskParams as TaskActionData;
								object value;
								string key = "fileId";
								if (actionTaskParms != null && actionTaskParms.TryGetValue(key, out value))
								{
									FileId fileId = new FileId();
									string strVal = actionTaskParms.Get<string>(key);
									// The stored fileId string must be a valid Guid. Otherwise the
									// constructor throws, the error is logged for this task, and
									// its row is still deleted.
									Guid g = new Guid(strVal);
									// FileId is created empty, and then the private m_Guid field
									// declared on UniqueId is set by reflection. The stored Guid
									// becomes the file's identity before RemoveFile is called.
									typeof(UniqueId).GetField("m_Guid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(fileId, g);
									core.FileManager.RemoveFile(fileId);
								}
							}
						}
						catch (Exception ex)
						{
							m_tracer.Error("Got error in DatabaseStorage.DeleteRemoteLaunchTasks(), while trying to delete remote launch task having taskGuid: " + taskGuid, ex);
						}
					}
					if (remoteLaunchTaskList.Count > 0)
					{
						DeleteRemoteLaunchTasksFromDB(remoteLaunchTaskList);
					}
				}
			}
			catch (Exception ex)
			{
				m_tracer.Error("Got exception in DatabaseStorage.DeleteRemoteLaunchTasks().", ex);
			}
			finally
			{
				if (dtDBTasks != null)
				{
					dtDBTasks.Dispose();
					dtDBTasks = null;
				}
				if (cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if (connection != null && connection.State != ConnectionState.Closed)
				{
					connection.Close();
					connection.Dispose();
					connection = null;
				}
			}
		}

		/// <summary>
		/// Deletes by TaskGuid in a single statement. For TaskIds t1 and t2 the clause becomes IN
		/// ('t1','t2'). An empty list yields an empty string, and no query runs.
		/// </summary>
		void DeleteRemoteLaunchTasksFromDB(List<TaskId> remoteLaunchTaskList)
		{
			List<string> lstTaskIds = new List<string>();
			lstTaskIds = remoteLaunchTaskList.Select(task => "'" + task.ToString() + "'").ToList<string>();
			string taskList = string.Join(",", lstTaskIds.ToArray());
			if (!string.IsNullOrEmpty(taskList))
			{
				SqlConnection connection = null;
				SqlCommand cmd = null;
				try
				{
					using (connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
					{
						cmd = new SqlCommand(string.Format("DELETE FROM [tbl_Tasks] WHERE [tbl_Tasks].[TaskGuid] IN ({0})", taskList), connection);
						cmd.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
						connection.Open();
						int rowsAffected = cmd.ExecuteNonQuery();
						m_tracer.Trace(string.Format("In DatabaseStorage.DeleteRemoteLaunchTasksFromDB(), deleted {0} tasks.", rowsAffected));
					}
				}
				catch (Exception ex)
				{
					m_tracer.Error("Got exception in DatabaseStorage.DeleteRemoteLaunchTasksFromDB().", ex);
				}
				finally
				{
					if (cmd != null)
					{
						cmd.Dispose();
						cmd = null;
					}
					if (connection != null && connection.State != ConnectionState.Closed)
					{
						connection.Close();
						connection.Dispose();
						connection = null;
					}
				}
			}
		}

		/// <summary>
		/// Deletes every task of this server regardless of age, Tense or product. Unlike
		/// DeleteRemoteLaunchTasks, it removes no files.
		/// </summary>
		public void DeleteAllTasksFromDB()
		{
			SqlConnection connection = null;
			SqlCommand cmd = null;
			try
			{
				using (connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					StringBuilder deleteAllTasksQuery = new StringBuilder();
					deleteAllTasksQuery.AppendLine("DELETE FROM [tbl_Tasks]");
					deleteAllTasksQuery.AppendLine("WHERE [tbl_Tasks].[TaskId] IN");
					deleteAllTasksQuery.AppendLine("(SELECT [tbl_Tasks].[TaskId] FROM [tbl_Tasks]");
					deleteAllTasksQuery.AppendLine("INNER JOIN [tbl_TaskActionInfo] ON [tbl_TaskActionInfo].[TaskActionInfoId] = [tbl_Tasks].[TaskActionInfoId]");
					deleteAllTasksQuery.Append("WHERE [tbl_TaskActionInfo].[ServerId] = @serverId)");
					cmd = new SqlCommand(deleteAllTasksQuery.ToString(), connection);
					cmd.Parameters.AddWithValue("@serverId", ServerConfig.Instance.ServerId.ToString());
					cmd.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					connection.Open();
					int rowsAffected = cmd.ExecuteNonQuery();
					m_tracer.Trace(string.Format("In DatabaseStorage.DeleteAllTasksFromDB(), deleted {0} tasks.", rowsAffected));
				}
			}
			catch (Exception ex)
			{
				m_tracer.Error("Got exception in DatabaseStorage.DeleteAllTasksFromDB().", ex);
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if (connection != null && connection.State != ConnectionState.Closed)
				{
					connection.Close();
					connection.Dispose();
					connection = null;
				}
			}
		}

		/// <summary>
		/// The cutoff is passed to SQL as text in ISO 8601 form, not as a DateTime parameter, so
		/// the server converts it back the same way whatever its date settings. A change to this format
		/// changes which rows the reads and deletes treat as expired.
		/// </summary>
		private string OldestAllowedTaskTime
		{
			get
			{
				// Because the cutoff comes from DateTime.Today, the time part is always 00:00:00.
				return m_oldestAllowedTaskTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
			}
		}
	}

	/// <summary>
	/// Pairs a workstation with its status while ConvertToTaskWorkstations collects rows, before
	/// both go into the TaskWorkstations collection.
	/// </summary>
	class DBTaskWorkstation
	{
		public WorkstationInfo WorkstationInfo
		{
			get;
			set;
		}

		public WorkstationTaskStatus WorkstationTaskStatus
		{
			get;
			set;
		}
	}
}
