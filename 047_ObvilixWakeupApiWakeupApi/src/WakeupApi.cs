/*
 * Finds workstations by name, IP address, subnet or group, and queues tasks that wake them.
 * WakeupApi declares the operations. WakeupApiImpl builds a ServerStandin and a Parameters bundle
 * in its constructor. It answers each lookup by loading the installed managed workstations into a
 * DataTable and filtering rows with a DataTable.Select expression. Group lookups run each group's
 * filter against every workstation's status data. A wakeup creates a task through the standin's
 * task processor, records its id in m_CurrentTasksList and subscribes to its events. Each event is
 * handled on a new thread, which raises OpenWolTaskEvent once when a tracked wakeup task
 * completes. WebWakeupImpl adds a DataTable query of managed workstations that can be limited to
 * one group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Common.Groups;
using System.Threading;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Server.Common;
using Obvilix.Server.Core;
using Obvilix.Server.TaskProcessor;
using Obvilix.Server.TaskProcessor.Tasks;

namespace Obvilix.WakeupApi.WakeupApi
{
    public abstract class WakeupApi
    {
        /// <summary>Returns workstations with prefix as given name </summary>
        ///
        /// <param name="wksName"> wks name </param>
        ///
        /// <returns> else null. </returns>
        ///
        /// <remarks> 27/10/2017. </remarks>

        public abstract string[] GetWorkstations(string wksName);

        /// <summary>Returns all the workstations known to Console Web. </summary>
        ///
        /// <returns> null if no wks is found. else array contianning list of wks</returns>
        ///
        /// <remarks> 27/10/2017. </remarks>

        public abstract string[] GetAllWorkstations();

        /// <summary>Returns the wks with same IP address, else null. </summary>
        ///
        /// <param name="ip"> IP address of wks. </param>
        ///
        /// <returns> null if not found. Else the wks name. </returns>
        ///
        /// <remarks> 27/10/2017. </remarks>

        public abstract string GetWorkstationByIP(string ip);

        /// <summary>Returns all the wks from a subnet. </summary>
        ///
        /// <param name="ip"> IP address within the subnet. </param>
        /// <param name="subMin"> Lowest host number to include. </param>
        /// <param name="subMax"> Highest host number to include. </param>
        ///
        /// <returns> Retruns array of wks name within the given host range of the subnet. </returns>
        ///
        /// <remarks> 27/10/2017. </remarks>

        public abstract string[] GetWorkstationsBySubnet(string ip, byte subMin, byte subMax);   //assumed to be incomplete address

         /// <summary>Returns all the wks within a workstation group. </summary>
        ///
        /// <param name="groupName"> Name of the group. </param>
        ///
        /// <returns> Array of wks if group exists, else null. </returns>
        ///
        /// <remarks> 27/10/2017. </remarks>

        public abstract string[] GetWorkstationsInGroup(string groupName);

        /// <summary>
        /// Returns the names of all groups and their subgroups without duplicates, or null when
        /// there are none or listing them fails.
        /// </summary>
        public abstract string[] GetWorkstationGroups();

        /// <summary>Enqueues wakeup task for specified wkss. </summary>
        ///
        /// <param name="wksNames"> List of wks to be woken up. </param>
        ///
        /// <returns> null if there are issues in task processor. Else return task Id. </returns>
        ///
        /// <remarks> 27/10/2017. </remarks>

        public abstract TaskId WakeUpWorkstations(string[] wksNames);

        /// <summary>Enqueues wkateup task fot specified workstation group.
        /// Please check for license before calling this api. </summary>
        ///
        /// <param name="wksGroupName"> Name of the group. </param>
        ///
        /// <returns> Return task Id. Else null. </returns>
        ///
        /// <remarks> 27/10/2017. </remarks>

        public abstract TaskId WakeUpWorkstationsFromGroup(string wksGroupName);
    }

    /// <summary>
    /// Also subscribes itself to task events, which is how wakeup results reach OpenWolTaskEvent.
    /// </summary>
    public class WakeupApiImpl : WakeupApi, ITaskEventSubscriber
    {
        /// <summary>
        /// Data table columns are named with this prefix plus a column name, except MachineId,
        /// which is used without the prefix.
        /// </summary>
        protected const string StatusColumnPrefix = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_";
        protected const string MachineNameColumn = "MachineName";
        protected const string MachineIdColumn = "MachineId";
        protected const string IpAddressesColumn = "IpAddresses";

        /// <summary>
        /// Passed as the event-type mask for every task this class subscribes to.
        /// </summary>
        private const ETaskEventType AllTaskEvents = (ETaskEventType)0xFFFF;
        /// <summary>
        /// The task factory's membership getter is set to return this name just before each wakeup
        /// task is created.
        /// </summary>
        private const string WebWolUserName = "Obvilix Web WOL";

        /// <summary>
        /// Raised only for wakeup tasks, once per task, after completion; the message is empty when
        /// every workstation succeeded.
        /// </summary>
        public delegate void DelegateOnWakeupTaskComplete(bool success, TaskId taskId,string StatusMessage);
        public event DelegateOnWakeupTaskComplete OpenWolTaskEvent;

        public ServerStandin Standin { get; private set; }
        private Parameters m_Parameters;
        public Parameters  Parameters { get { return m_Parameters; } }

        /// <summary>
        /// Gives null when Parameters or its loadin is missing; the cast throws
        /// InvalidCastException if the loadin holds a different configuration type.
        /// </summary>
        private CoreConfiguration CoreServerConfig
        {
            get
            {
                CoreConfiguration config = null;
                if (m_Parameters != null && m_Parameters.coreLoadin != null)
                {
                    config = (CoreConfiguration)m_Parameters.coreLoadin.ServerConfiguration;
                }
                return config;
            }
        }

        private Tracing m_Tracer;

        /// <summary>
        /// The resource manager and console config are set up only if not done already; the
        /// ServerStandin built below reads ConsoleResourceMgr.CurrCulture in its constructor.
        /// </summary>
        public WakeupApiImpl()
        {
            m_Tracer = new Tracing("OpenWOLService", "OpenWOLHelper");

            m_Parameters = new Parameters();
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
            if (!ConsoleConfig.InitializeDone)
            {
                ConsoleConfig.Initialize();
            }

            // The same processor is given to the standin and stored in Parameters, so enqueueing,
            // status queries and event subscriptions all use one instance.
            ITaskProcessor taskProcessor = new WolTaskProcessor(new WcfServiceFactory());
            // With null groups and email managers, the standin builds its own groups manager and
            // its EmailManager returns null.
            ServerStandin standInServer = new ServerStandin(ConsoleDataStoreAccess.CreateServerDataStoreAccess(false), null, null, taskProcessor);
            Standin = standInServer;

            // Stays null if the loadin lists no action with the wakeup id; HandleTaskEvent later
            // reads this ActionId when a task completes.
            ActionInfo wakeUpActionInfo = null;
            foreach (var info in standInServer.coreLoadin.GetAllActionInfo())
            {
                if (info.ActionId.Equals(CoreLoadinConstants.wakeupActionId))
                {
                    wakeUpActionInfo = info;
                    break;
                }
            }

            m_Parameters.serverStandin = standInServer;
            m_Parameters.wakeUpActionInfo = wakeUpActionInfo;
            m_Parameters.coreLoadin = standInServer.coreLoadin;
            m_Parameters.groupManager = standInServer.GroupManager;
            m_Parameters.taskProcessorHelper = taskProcessor;
        }

        /// <summary>
        /// Ids of tasks enqueued here that have not completed yet. The list is read and changed
        /// from the threads HandleTaskEvent runs on, under a lock on the list itself.
        /// </summary>
        private List<TaskId> m_CurrentTasksList = new List<TaskId>();


        /// <summary>
        /// Matches names by prefix. For example, "Lab" becomes the filter MachineName like 'Lab%'
        /// on the prefixed column. Gives null for no match or a data store failure.
        /// </summary>
        public override string[] GetWorkstations(string wksName)
        {

            List<String> wksList = GetFilteredWksNames(MachineNameColumn, "'" + EscapeFilterValue(wksName) + "%'", "like", false, 0, 0);
            if (wksList == null || wksList.Count == 0)
            {
                return null;
            }

            return wksList.ToArray();
        }

        /// <summary>
        /// A null operator and value make GetFilteredWksNames keep every row.
        /// </summary>
        public override string[] GetAllWorkstations()
        {
            List<String> wksList = GetFilteredWksNames(MachineNameColumn, null, null,false, 0, 0);
            if (wksList == null || wksList.Count == 0)
            {
                return null;
            }

            return wksList.ToArray();
        }


        /// <summary>
        /// Requires an exact match on the IP column and returns the first matching row's name.
        /// </summary>
        public override string GetWorkstationByIP(string ip)
        {
            List<String> wksList = GetFilteredWksNames(IpAddressesColumn, "'" + EscapeFilterValue(ip) + "'", "=",false, 0, 0);
            if (wksList == null || wksList.Count == 0)
            {
                return null;
            }
            m_Tracer.Assert(wksList.Count != 1, "There are more than one workstations with same Ip Address.");

            return wksList[0];
        }


        public override string[] GetWorkstationsBySubnet(string ip, byte subMin, byte subMax)
        {

            string subNet = ip.Substring(0, ip.LastIndexOf(".") + 1);
            List<String> wksList = GetFilteredWksNames(IpAddressesColumn, "'" + EscapeFilterValue(subNet) + "%'", "like", true, subMin, subMax);
            if (wksList == null || wksList.Count == 0)
            {
                return null;
            }

            return wksList.ToArray();
        }


        /// <summary>
        /// Takes the first group whose name matches case-insensitively in the current culture.
        /// Evaluates its filter against each workstation's status data and turns the matching ids
        /// into an "in" filter on MachineId. For example, ids A and B give MachineId in ('A','B').
        /// Gives null when no group matches or the group has no members.
        /// </summary>
        public override string[] GetWorkstationsInGroup(string groupName)
        {

            //Find the groupID of the required group with given groupname
            List<GroupId> groups = m_Parameters.groupManager.GetAllGroups();
            GroupInfo wksGroup = null;
            List<String> wksList = null;

            foreach (GroupId group in groups)
            {
                GroupInfo groupInfo = m_Parameters.groupManager.GetGroupInfo(group);
                if (groupInfo != null && groupInfo.Name.Equals(groupName, StringComparison.CurrentCultureIgnoreCase))
                {
                    wksGroup = groupInfo;
                    break;
                }
            }

            //Get all computers and their data status.
            StatusDataResult statusData = m_Parameters.groupManager.DataStore.GetStatusDataAll();
            List<WorkstationId> wksIdList = new List<WorkstationId>();
            foreach (var wks in statusData.Data)
            {
                if (wksGroup != null && wksGroup.Filter.Evaluate(wks.Value))
                {
                    wksIdList.Add(wks.Key);
                }
            }

            if (wksGroup != null)
            {
                if (wksIdList == null || wksIdList.Count == 0)
                {
                    return null;
                }
                System.Text.StringBuilder wksIdString = new System.Text.StringBuilder();

                foreach (WorkstationId wks in wksIdList)
                {
                    wksIdString.Append("'" + EscapeFilterValue(wks.ToString()) + "'" + ",");
                }
                //Remove the trailing comma
                string wksIds = wksIdString.ToString();
                wksIds = wksIds.Substring(0, wksIds.Length - 1);

                wksList = this.GetFilteredWksNames(MachineIdColumn, "(" + wksIds + ")", "in", false, 0, 0);
            }

            if (wksList != null)
            {
                return wksList.ToArray();

            }

            return null;
        }

        /// <summary>
        /// Any exception while walking the groups, including one from the recursive helper, makes
        /// the whole call return null.
        /// </summary>
        public override string[] GetWorkstationGroups()
        {
            List<string> wksGroupNames = new List<string>();
            try
            {
                List<GroupId> groups = m_Parameters.groupManager.GetAllGroups();
                foreach (GroupId group in groups)
                {
                    GetWorkstationGroups(group, ref wksGroupNames);
                }
            }
            catch
            {
                return null;
            }

            if (wksGroupNames.Count == 0)
            {
                return null;
            }
            return wksGroupNames.ToArray();
        }


        /// <summary>
        /// Resolves the names to workstation records; a null or empty list, or a data store
        /// failure, enqueues nothing and returns null. The task object is assigned before
        /// EnqueueTask, so if enqueueing or subscribing throws afterwards, the exception is logged
        /// and the id is still returned.
        /// </summary>
        public override TaskId WakeUpWorkstations(string[] wksNames)
        {
            List<WorkstationInfo> workstations = GetWorkStationsToEnqueue(wksNames);
            Task task = null;
            try
            {
                if (null != workstations)
                {
                    TaskActionParams params2 = null;

                    // The wait time and the wait-for-ping flag both come from the core loadin's
                    // server configuration.
                    CoreConfiguration coreServerConfig = CoreServerConfig;

                    params2 = WakeupActionProcessor.GetActionParams(coreServerConfig.MaxWaitTimeForWorkstationWakeup,
                        coreServerConfig.WakeupActionWaitsForPing);

                    m_Parameters.serverStandin.TaskProcessor.Factory.SetMembershipManagerGetter(() => WebWolUserName);
                    task = m_Parameters.serverStandin.TaskProcessor.Factory.CreateTask(params2,
                        new TaskWorkstations(workstations), ETaskTense.Future, new ActionBehaviour());
                    m_Parameters.serverStandin.TaskProcessor.EnqueueTask(task);
                    if (task != null)
                    {
                        // HandleTaskEvent reads and removes ids on other threads, so the list is
                        // changed only under its lock.
                        lock (m_CurrentTasksList)
                        {
                            m_CurrentTasksList.Add(task.Id);
                        }
                    }
                    // The id is recorded before subscribing, so an event arriving right away is
                    // not dropped by HandleTaskEvent's tracking check.
                    m_Parameters.taskProcessorHelper.SubscribeToTaskEvents(task.Id, AllTaskEvents, this);
                }
            }
            catch (PipeException ex)
            {
                m_Tracer.Error("Obvilix Web Console can't communicate with Obvilix Core Console service.", ex);
            }
            catch (ConsoleCommunicationException ex)
            {
                m_Tracer.Error("Obvilix Web Console can't communicate with Obvilix Core Console service.", ex);
            }
            catch (Exception ex)
            {
                m_Tracer.Error("Obvilix Web Console can't communicate with Obvilix Core Console service.", ex);
            }
            return task != null ? task.Id : null;
        }

        /// <summary>
        /// A group with no members gives null from GetWorkstationsInGroup, which WakeUpWorkstations
        /// turns into a null result; any exception also gives null.
        /// </summary>
        public override TaskId WakeUpWorkstationsFromGroup(string wksGroupName)
        {
            try
            {
                string[] wksNames = GetWorkstationsInGroup(wksGroupName);
                return WakeUpWorkstations(wksNames);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Doubling single quotes keeps the value inside its quoted literal in a DataTable
        /// expression. For example, O'Brien becomes O''Brien.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private List<string> GetFilteredWksNames(string columnToFilter, string valueToMatch, string comparisonOperator, bool filterByIPAddress, int minimumSubnet, int maximumSubnet)
        {

            DataTable dataTable = new DataTable();
            List<String> retList = new List<string>();
            try
            {
                using (var dataStore = new WebWakeupDataStoreAccess())
                {
                    dataTable = dataStore.GetInstalledManagedWorkstations(null);
                }
            }
            catch (DataStoreException ex)
            {
                m_Tracer.Error(ex);
                return null;
            }

            string wksColumn = StatusColumnPrefix + MachineNameColumn;
            string colToSearch = columnToFilter; //Incase of machine id, we get plain column name, so append table prefix.
            if (!columnToFilter.Equals(MachineIdColumn, StringComparison.CurrentCultureIgnoreCase))
            {
                colToSearch = StatusColumnPrefix + columnToFilter;
            }

            
            DataRow[] row = null;
            if (!string.IsNullOrEmpty(comparisonOperator) && !string.IsNullOrEmpty(valueToMatch))
            {
                string filter = string.Format("{0} {1} {2}",colToSearch, comparisonOperator, valueToMatch);
                m_Tracer.Trace("filter exp : " + filter);
                row = dataTable.Select(filter);
            }
            else
            {
                // The unfiltered path copies every row into an array so the loop below treats both
                // paths alike.
                row = new DataRow[dataTable.Rows.Count];
                dataTable.Rows.CopyTo(row, 0);
            }

            if (row == null || row.Length == 0)
            {
                return null;
            }

            string strMac = string.Empty;

            foreach (DataRow drResult in row)
            {
                // Rows with a null, empty or non-string machine name are skipped.
                strMac = drResult[wksColumn] as string;

                if (!string.IsNullOrEmpty(strMac))
                {
                    if (filterByIPAddress == true)
                    {
                        //We need to collect all entries as single IP machine can be running on multiple NIC.
                        string ip = drResult[colToSearch] as string;
                        int host = Convert.ToInt32(ip.Substring(ip.LastIndexOf(".") + 1));
                        if (host < minimumSubnet || host > maximumSubnet)
                        {
                            continue;
                        }
                    }
                    retList.Add(strMac);
                }
            }

            return retList;
        }

        /// <summary>
        /// Depth first: a group's name is added, unless already present in an exact-case match,
        /// before its children are visited. Empty names are skipped, but their children are still
        /// walked.
        /// </summary>
        private void GetWorkstationGroups(GroupId groupId, ref List<string> groupNames)
        {
            GroupInfo groupInfo = m_Parameters.groupManager.GetGroupInfo(groupId);
            if (!string.IsNullOrEmpty(groupInfo.Name) && groupNames.IndexOf(groupInfo.Name) == -1)
            {
                groupNames.Add(groupInfo.Name);
            }

            List<GroupId> subGroups = m_Parameters.groupManager.GetGroupChildren(groupId);
            if (subGroups.Count > 0)
            {
                foreach (GroupId subgroup in subGroups)
                {
                    GetWorkstationGroups(subgroup, ref groupNames);
                }
            }
        }

        /// <summary>
        /// Builds a list such as ('PC1','PC2') and selects rows whose prefixed name column is in
        /// it. Each match becomes a WorkstationInfo holding its MachineId. Names that match no row
        /// are left out without notice. Gives null for null or empty input or a data store failure.
        /// </summary>
        private List<WorkstationInfo> GetWorkStationsToEnqueue(string[] wksNames)
        {
            List<WorkstationInfo> wksInfo = new List<WorkstationInfo>();

            System.Text.StringBuilder strfilter = new System.Text.StringBuilder();
            if (null == wksNames || wksNames.Length == 0)
            {
                return null;
            }

            foreach (string strTemp in wksNames)
            {
                strfilter.Append("'" + EscapeFilterValue(strTemp) + "',");
            }
            //Remove the trailing comma
            string tmp = strfilter.ToString();
            // Strips the trailing comma and wraps the values in parentheses for the "in" operator.
            tmp = "(" + tmp.Substring(0, tmp.Length - 1) + ")";

            DataTable dataTable = new DataTable();
            try
            {
                using (var dataStore = new WebWakeupDataStoreAccess())
                {
                    dataTable = dataStore.GetInstalledManagedWorkstations(null);
                }
            }
            catch (DataStoreException ex)
            {
                m_Tracer.Error(ex);
                return null;
            }

            string strFilter = StatusColumnPrefix + MachineNameColumn;

            var result = dataTable.Select(strFilter + " in " + tmp);

            string strName = string.Empty;
            string macdID = string.Empty;
            foreach (DataRow drResult in result)
            {
                strName = drResult[strFilter] as string;
                macdID = drResult[MachineIdColumn] as string;

                if (!string.IsNullOrEmpty(strName))
                {
                    WorkstationInfo ws = new WorkstationInfo(new WorkstationId(macdID), strName);
                    wksInfo.Add(ws);
                }
            }
            return wksInfo;
        }

        /// <summary>
        /// Called by the task processor. The event is copied into a TaskResult and handled on a new
        /// thread, so this callback does not wait for status queries. Any exception here is
        /// swallowed.
        /// </summary>
        public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            try
            {
                TaskResult result = new TaskResult();
                result.TaskId = taskId;
                result.TaskEventType = taskEventType;

                Thread thrdTaskResult = new Thread(new ParameterizedThreadStart(HandleTaskEvent));
                thrdTaskResult.Start(result);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ignores tasks this instance did not enqueue. Only the thread whose Remove succeeds
        /// handles completion, so OpenWolTaskEvent fires at most once per task. For a wakeup
        /// action, the message lists the failed display names, such as "Unable to wake following
        /// workstations PC1,PC2.". Retry, timeout and unexpected events build a message, but
        /// isWakeup stays false for them, so nothing is raised.
        /// </summary>
        private void HandleTaskEvent(object obj)
        {
            TaskResult taskResult = (TaskResult)obj;
            TaskId taskId = taskResult.TaskId;
            ETaskEventType taskEventType = taskResult.TaskEventType;

            lock (m_CurrentTasksList)
            {
                // The lock is held only for this check and is released before the remote status
                // queries below.
                if (m_CurrentTasksList.Count == 0 || !m_CurrentTasksList.Contains(taskId))
                {
                    return;
                }
            }

            string message = string.Empty;
            bool success = false;

            bool isWakeup = false;
            TaskStatus task = null;
            TaskWorkstations taskWsStatus = null;
            try
            {
                task = m_Parameters.serverStandin.TaskProcessor.GetTaskStatus(taskId);
                taskWsStatus = m_Parameters.serverStandin.TaskProcessor.GetTaskWorkstationsStatus(taskId);
            }
            catch
            {
                return;
            }

            if (task == null)
            {
                return;
            }


            // The event type is tested as a bit flag, so a completion flag combined with others
            // still takes this branch.
            if ((taskEventType & ETaskEventType.Option_TaskCompleted_DoNotRepeat) == ETaskEventType.Option_TaskCompleted_DoNotRepeat)
            {
                lock (m_CurrentTasksList)
                {
                    if (!m_CurrentTasksList.Remove(taskId))
                    {
                        return;
                    }
                }
                if (task.TaskActionParams.ActionId.Equals(m_Parameters.wakeUpActionInfo.ActionId))
                {
                    isWakeup = true;
                    if (!taskWsStatus.AllWorkstationsSucceeded)
                    {
                        string[] failedWks = new string[taskWsStatus.Failed.Count<WorkstationTaskStatus>()];
                        int counter = 0;
                        foreach (WorkstationTaskStatus wksTaskStatus in taskWsStatus.Failed)
                        {
                            failedWks[counter++] = wksTaskStatus.WorkstationDisplayName;
                        }
                        message = string.Format("Unable to wake following workstations {0}.", string.Join(",", failedWks));
                    }
                    else
                    {
                        success = true;
                    }
                }
            }
            else if ((taskEventType & ETaskEventType.WorkstationRetriesExhaustedTask) == ETaskEventType.WorkstationRetriesExhaustedTask)
            {
                // The message wording depends on whether one workstation, every workstation or
                // only some of them are waiting to be retried.
                if (taskWsStatus.Count == 1)
                {
                    message = string.Format("The selected workstation is offline. The specified action will be automatically repeated until {0} or until the workstation comes online.", task.ExpiryTime);
                }
                else if (taskWsStatus.AllWorkstationsFailed)
                {
                    message = string.Format("All of the selected workstations are offline. The specified action will be automatically repeated until {0} or until the workstations become available.", task.ExpiryTime);

                }
                else
                {
                    message = string.Format("Some target computers are offline. The Configuration has been applied to online computers and will automatically retry offline computers until {0} or until all offline computers come online.", task.ExpiryTime);
                }
            }
            else if ((taskEventType & ETaskEventType.WorkstationTimeoutTask) == ETaskEventType.WorkstationTimeoutTask)
            {
                // Names only the first workstation in the task.
                message = string.Format("Unable to retrieve settings for {0}. \nReason: The computer is currently unavailable.", taskWsStatus.All[0].WorkstationDisplayName);
            }
            else
            {
                message = string.Format("Got an unexpected event type for task: {0}", taskId.ToString());
            }

            // Subscribers run on this handler's thread, not on the caller's thread.
            if (OpenWolTaskEvent != null)
            {
                if (isWakeup == true)
                {
                    OpenWolTaskEvent(success, taskId, message);
                }
            }
        }
        /// <summary>
        /// Task processor used by this API; its cache synchronization does nothing, and it is built
        /// with a null second base argument.
        /// </summary>
        private class WolTaskProcessor : TaskProcessorHelper
        {
            public WolTaskProcessor(WcfObjectFactory factory)
                : base(factory, null)
            {
            }

            protected override void SynchronizeTaskCache(int delayBetweenNotifications)
            {
            }
        }

        /// <summary>
        /// Carries one event's id and type as the single object a ParameterizedThreadStart accepts.
        /// </summary>
        public struct TaskResult
        {
            public TaskId TaskId;
            public ETaskEventType TaskEventType;
        }
    }

    /// <summary>
    /// Filled once by the WakeupApiImpl constructor and then read through the Parameters property.
    /// </summary>
    public class Parameters
    {
        public ServerStandin serverStandin;
        public Obvilix.Console.MMC.ObvilixCoreLoadin coreLoadin;
        public ActionInfo wakeUpActionInfo;
        public ITaskProcessor taskProcessorHelper;
        public WorkstationGroupsManagerServer groupManager;
    }

    public class WebWakeupImpl : WakeupApiImpl
    {
        private Tracing m_tracing = new Tracing("CoreConsole", "WebWakeupImpl");

        public WebWakeupImpl()
            : base()
        {
        }

        /// <summary>
        /// Always sets wksStatus to every workstation's status data, whatever the filter type. For
        /// InGroup, value1 is a group name matched case-insensitively. The members found by the
        /// group's filter go into a one-column MachineId table, which is passed to the data store
        /// together with the status table. For other filter types, value1 and value2 go to the data
        /// store as they are.
        /// </summary>
        public DataTable GetManagedWorkstations(ManagedWksFiler filterType, object value1, object value2, ref Dictionary<WorkstationId, WorkstationStatus> wksStatus)
        {
            DataTable dtManagedWks = new DataTable();

            WorkstationGroupsManagerServer lobjWorkstationGroupsManagerServer = this.Parameters.groupManager;

            using (WebWakeupDataStoreAccess dataStoreAccess = new WebWakeupDataStoreAccess())
            {
            StatusDataResult statusData = lobjWorkstationGroupsManagerServer.DataStore.GetStatusDataAll();
            wksStatus = statusData.Data;
            
            if (filterType == ManagedWksFiler.InGroup)
            {
                string groupName = value1 as string;
                if (string.IsNullOrEmpty(groupName))
                {
                    // An empty group name gives an empty table, but wksStatus has already been
                    // filled.
                    return dtManagedWks;
                }

                //Find the groupID of the required group with given groupname
                List<GroupId> groups = lobjWorkstationGroupsManagerServer.GetAllGroups();
                GroupInfo wksGroup = null;
                foreach (GroupId group in groups)
                {
                    GroupInfo groupInfo = lobjWorkstationGroupsManagerServer.GetGroupInfo(group);
                    if (groupInfo != null && groupInfo.Name.Equals(groupName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        wksGroup = groupInfo;
                        break;
                    }
                }

                if(wksGroup!=null)
                {
                    List<WorkstationId> wksIdList = new List<WorkstationId>();
                    DataTable wksTable = new DataTable("GroupWks");

                    DataColumn colMachine = new DataColumn();
                    colMachine.DataType = System.Type.GetType("System.String");
                    colMachine.ColumnName = MachineIdColumn;
                    wksTable.Columns.Add(colMachine);

                    foreach (var wks in statusData.Data)
                    {
                        if (wksGroup.Filter.Evaluate(wks.Value))
                        {
                            wksIdList.Add(wks.Key);
                            DataRow wksRow = wksTable.NewRow();
                            wksRow[MachineIdColumn] = wks.Key;
                            wksTable.Rows.Add(wksRow);
                        }
                    }

                    // The data store is queried only when both the status table and the member
                    // table have rows; otherwise an empty table is returned.
                    if (statusData.DataTable.Rows.Count > 0 && wksTable.Rows.Count > 0)
                    {
                        dtManagedWks = dataStoreAccess.GetManagedWorkstations(filterType, statusData.DataTable, wksTable);
                    }

                }

            }
            else
            {
                dtManagedWks = dataStoreAccess.GetManagedWorkstations(filterType, value1, value2);
            }
            }
            return dtManagedWks;
        }
    }
}
