using System;
using System.Collections.Generic;
using System.Text;
using Obvilix.Console.SDK;
using System.Runtime.InteropServices;
using Obvilix.Console.SDK.ServerLoadin;
using Obvilix.Console.SDK.ClientLoadin;
using Obvilix.Console.Common;
using System.Windows.Forms;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Datastore;
using System.Threading;
using Microsoft.SqlServer.Management.Common;
using Obvilix.Core.Extensions;


namespace Obvilix.Console.MMC
{
    public partial class PowerSaveLoadin : Loadin, IActionHandler
    {
        #region Private Methods
        /// <summary>
        /// This method adds on line workstation to Dictionary which will be used to start sync Task
        /// In this method we also check that whether any of these onlie workstation is having different policy Id as that of groups policy id. if so then policy ids will be sent to client.
        /// </summary>
        /// <param name="dictWksStatusInfo"></param>
        /// <param name="dictWksToSync"></param>
        private void AddOnlineWksListPerPolicyId(Dictionary<WorkstationId, WorkstationStatus> dictWksStatusInfo, ref Dictionary<int, List<WorkstationId>> dictWksToSync)
        {
            // The default policy id is looked up once per call and stands in for a status value of
            // 1 and for a stored id of 0.
            ReportingDatabaseHandler objRDBHandler = new ReportingDatabaseHandler(OwnerServer.RDBConnectionString);
            int DefaultPolicyId = objRDBHandler.GetPolicyIdFromName("Default");
            Dictionary<WorkstationId, WorkstationStatus> dictWksStatusToSend = new Dictionary<WorkstationId, WorkstationStatus>();
            foreach (WorkstationId wksId in dictWksStatusInfo.Keys)
            {
                object objPolicyId = dictWksStatusInfo[wksId].GetStatusItemValue(m_sidPsPolicyId);
                object objOnlieStatusValue = dictWksStatusInfo[wksId].GetStatusItemValue(PowerSaveConstants.sidOnlineOfflineStatus);
                object objPsPowerPlan = dictWksStatusInfo[wksId].GetStatusItemValue(m_sidPsPowerPlan);
                object objPolicyTS = dictWksStatusInfo[wksId].GetStatusItemValue(m_sidPsPolicyTimeStamp);
                // Workstations that report no policy timestamp are skipped entirely, so neither
                // the sync list nor the tracked online state changes for them.
                if (objPolicyTS != null)//this is special case where wksStatus is update before new code,
                // For these workstation server will get update for WksStatus but there wont be any policyTimeStamp or Online\Offline Status,
                // for this type of workstation we do not want to update policy id in DB.
                {
                    if (objOnlieStatusValue != null)//this is special case where wksStatus is update before new code,
                    // For these workstation server will get update for WksStatus but there wont be any policyTimeStamp or Online\Offline Status,
                    // for this type of workstation we do not want to update policy id in DB.
                    {
                        int iOnlineStatus = 0;
                        int iVal = 0;
                        // Only a parsable online status together with a non-negative integer
                        // policy id goes further; anything else leaves the workstation untouched,
                        // including its entry in _SyncTaskWksInfo.
                        if (int.TryParse(objOnlieStatusValue.ToString(), out iOnlineStatus) && objPolicyId != null && int.TryParse(objPolicyId.ToString(), out iVal) && iVal >= 0)
                        {
                            long TimeStampDiffrenceInMin = 0;
                            // A timestamp that does not parse leaves the difference at 0, which
                            // counts the same as a matching timestamp.
                            long.TryParse(objPolicyTS.ToString(), out TimeStampDiffrenceInMin);

                            // Only status 2 can add a workstation to the sync list; any other
                            // parsed status is just recorded below.
                            if (iOnlineStatus == 2)
                            {
                                //if Status received is online this could mean earlier workstation status was offline and we are receiving status update for it.
                                //if it is online and existing status is not sync request then we need to add these workstation to dict for sync request
                                //In this case where workstation was offline and the policy ids are different, we need to give preference to policy id given by server than what client has,
                                //because this time client was offline but there might be policy id mismatch we need to give preference to  policy id of database.
                                int activePolicyid = 0;
                                // A workstation is queued on its first status of 2, on a change to
                                // 2 from another state, or when the timestamp difference is 0. A
                                // repeated 2 with a nonzero difference is not queued again.
                                if (!_SyncTaskWksInfo.ContainsKey(wksId) || _SyncTaskWksInfo[wksId] != 2 || TimeStampDiffrenceInMin == 0)
                                {
                                    // A reported policy id of 1 is treated as the default policy.
                                    // For example, with Default stored as 7, a reported 1 becomes
                                    // 7.
                                    iVal = iVal == 1 ? DefaultPolicyId : iVal;
                                    if (objPsPowerPlan != null)
                                    {
                                        int.TryParse(objPsPowerPlan.ToString(), out activePolicyid);
                                    }
                                    // A workstation on the default policy that reports an active
                                    // power plan has its policy resolved from that plan's name, or
                                    // else from the workstation's stored policy id.
                                    if (iVal == DefaultPolicyId && activePolicyid != 0)
                                    {
                                        if (PowerSaveServerConfiguration.PowerPlanIdToName.ContainsKey(activePolicyid))
                                        {
                                            string policyname = PowerSaveServerConfiguration.PowerPlanIdToName[activePolicyid];
                                            iVal = objRDBHandler.GetPolicyIdFromName(policyname);
                                        }
                                        else
                                            iVal = objRDBHandler.GetWorkstationPolicyId(wksId);



                                        // With no resolved policy the workstation falls back to
                                        // default and is synced. Otherwise its recorded policy id
                                        // is corrected, and it is left out of the sync list for
                                        // this pass.
                                        if (iVal == 0)
                                        {
                                            iVal = DefaultPolicyId;
                                        }
                                        else
                                        {
                                            List<StatusItem> statusUpdate = new List<StatusItem>();
                                            statusUpdate.Add(new StatusItem(m_sidPsPolicyId, StatusItemType.Integer, iVal));
                                            WorkstationStatus wksStatus1 = new WorkstationStatus(wksId, statusUpdate);
                                            dictWksStatusToSend.Add(wksId, wksStatus1);
                                            // This skips the _SyncTaskWksInfo update below, so the
                                            // next status 2 for this workstation still counts as a
                                            // change.
                                            continue;
                                        }


                                    }
                                    if (!dictWksToSync.ContainsKey(iVal))
                                    {
                                        dictWksToSync.Add(iVal, new List<WorkstationId>());
                                    }


                                    // Duplicates are avoided because the same dictionary can be
                                    // filled across several calls (it is passed by ref).
                                    if (!dictWksToSync[iVal].Contains(wksId))
                                    {
                                        dictWksToSync[iVal].Add(wksId);
                                    }
                                }
                            }
                            // The last online status is remembered per workstation, so later calls
                            // can tell a transition to 2 from a repeated 2.
                            _SyncTaskWksInfo[wksId] = iOnlineStatus;
                        }
                    }
                }
            }

            // Corrected policy ids are written only after the loop, so no status updates are
            // issued while the input dictionary is being enumerated.
            if (dictWksStatusToSend.Count > 0)
            {
                DataStoreAccessHelper objHelper = OwnerServer.CreateDataStoreAccessHelper();
                foreach (WorkstationStatus wksS in dictWksStatusToSend.Values)
                {
                    objHelper.UpdateStatus(wksS);
                }
            }
        }

        /// <summary>
        /// These group are default for PowerSave and are read only(Aggregate Category Groups)
        /// </summary>
        private void InitializeCustomGroups()
        {
            ReportingDatabaseHandler objRDBHandler = new ReportingDatabaseHandler(OwnerServer.RDBConnectionString);
            // One group is created per stored policy; groups that already exist by name are left
            // as they are.
            Dictionary<string, Policy> groupNameToPolicyMap = objRDBHandler.GetAllPolicy();

            foreach (Policy policy in groupNameToPolicyMap.Values)
            {
                PolicyGroupManager.CreatePolicyGroupIfRequired(OwnerServer.GroupsManager, policy);
            }

            //// Create Wks Running Older Product subgroup
            PowerSaveServerConfiguration.CreateWksRunningOlderProductSubGroup(OwnerServer.GroupsManager);

            //// Create PowerSave License subgroup
            PowerSaveServerConfiguration.CreatePowerSaveLicenseSubGroup(OwnerServer.GroupsManager);

            // The ids of these two hidden groups are stored in fields;
            // MembershipChangedGroupEventHandler compares against m_PSUninitializedGroupId.
            CreateUninitializedPSSubGroup(OwnerServer.GroupsManager);

            CreateWksWithPSHigherThan4Point5SubGroup(OwnerServer.GroupsManager);
        }

        /// <summary>
        /// Create PS4.5 appliqued Wks group It will keep currently online workstations which are above version 4.50.3220.0
        /// </summary>
        private void CreateWksWithPSHigherThan4Point5SubGroup(IWorkstationGroupsManager groupManager)
        {
            WorkstationFilter filter = groupManager.Factory.CreateFilter();

            Rule rule = groupManager.Factory.CreateRule();
            // Members must be above 4.50.3220.0, report online status 2, and have a last event
            // other than 1022.
            rule.Add(groupManager.Factory.CreateVersionClause(m_sidPsVersion, EClauseOperations.GreaterThan, new VersionNumber("4.50.3220.0")));
            rule.Add(groupManager.Factory.CreateIntClause(PowerSaveConstants.sidOnlineOfflineStatus, EClauseOperations.Equals, 2));
            rule.Add(groupManager.Factory.CreateIntClause(m_sidPsLastEvent, EClauseOperations.NotEqual, 1022));
            filter.AddRule(rule);

            GroupInfo groupInfo = null;

            // Create subgroup under PS licensed group.
            groupInfo = groupManager.Factory.CreateProductGroup(PowerSaveConstants.ProductId, PowerSaveConstants.WksWithPSHigherThan4Point5, filter);
            groupInfo.Name = PowerSaveConstants.WksWithPSHigherThan4Point5;
            groupInfo.Visible = false;
            groupManager.AddGroup(groupInfo);

            m_WksWithPSHigherThan4Point5 = groupInfo.Id;
        }


        /// <summary>
        /// Create sub group for the type of workstations which are uninitialized client. State of client was unknown in past version, so need separate subgroup for those type of the wks
        /// </summary>
        private void CreateUninitializedPSSubGroup(IWorkstationGroupsManager groupManager)
        {
            WorkstationFilter filter = groupManager.Factory.CreateFilter();

            Rule rule = groupManager.Factory.CreateRule();
            // The version is matched on the first 7 characters of this assembly's version string.
            rule.Add(groupManager.Factory.CreateRegExpClause(m_sidPsVersion, EClauseOperations.Equals, PowerSaveConstants.AssemblyVersion.Substring(0, 7), EStringCompareOptions.IgnoreCase));
            // The status flags must be strictly greater than 1073741824 (2^30).
            rule.Add(groupManager.Factory.CreateIntClause(m_sidPsStatusFlags, EClauseOperations.GreaterThan, 1073741824));
            rule.Add(groupManager.Factory.CreateIntClause(m_sidPsLastEvent, EClauseOperations.NotEqual, 1022));

            filter.AddRule(rule);

            GroupInfo groupInfo = null;

            // Create subgroup under PS licensed group.
            groupInfo = groupManager.Factory.CreateProductGroup(PowerSaveConstants.ProductId, PowerSaveConstants.powerSaveUninitializedGroupName, filter);
            groupInfo.Name = PowerSaveConstants.powerSaveUninitializedGroupName;
            groupInfo.Visible = false;
            groupManager.AddGroup(groupInfo);

            m_PSUninitializedGroupId = groupInfo.Id;
        }
        #endregion

        #region Public Methods
        private delegate void WelcomeNotificationDlgDelegate();

        /// <summary>
        /// Queues the PowerSave client initialization task for workstations joining the uninitialized group.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void MembershipChangedGroupEventHandler(object sender, GroupEventArgs args)
        {
            // Only workstations joining the uninitialized group trigger initialization; leaving
            // workstations and other groups are ignored.
            if (args.AffectedGroup == m_PSUninitializedGroupId)
            {
                //Enqueue syncTask...
                TaskWorkstations wksToSync = OwnerServer.TaskProcessor.Factory.CreateTaskWorkstations(args.WorkstationsJoining);
                // Nothing is queued if no workstations are joining.
                if (wksToSync.Count > 0)
                {
                    // This delay is just give the agent some to women up and so the initalize task can be queued up.
                    System.Threading.Thread.Sleep(5000);
                    //Run Task
                    InitializePSParams initializeParam = new InitializePSParams(PowerSaveConstants.initializePS);
                    initializeParam.TaskName = PowerSaveResourceMgr.GetString("tag_wlv_initializingPSClient");
                    Obvilix.Console.SDK.Task taskToQueue = OwnerServer.TaskProcessor.Factory.CreateTask(initializeParam, wksToSync, ETaskTense.Now);
                    // CreateTask may return null, in which case nothing is enqueued.
                    if (taskToQueue != null)
                    {
                        OwnerServer.TaskProcessor.EnqueueTask(taskToQueue);
                    }
                }
            }
        }
        #endregion
    }
}
