/*
 * Exposes policy and consumption-profile operations as one shared WCF service, and passes each
 * call to a ReportingDatabaseHandler under a single lock so that database calls never overlap.
 * Inserting or updating a policy, deleting one, or copying onto an existing name also refreshes
 * the policy's hidden group filter, waits two seconds, and then queues a reassign-policy task on
 * the non-Mac workstations in the group named "PSHPPG-" plus the policy id. On delete, those
 * workstations receive the settings of the policy named "Default" instead. The constructor reads
 * the connection string from the server it is given, so that server must already have the string.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Core.LoadIn.Extensions.Common;

namespace Obvilix.Console.MMC
{
	/// <summary>
	/// With InstanceContextMode.Single, one object serves every client call, so the handler and the
	/// lock below are shared by all concurrent requests.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	class PowerSaveRDBService : IPowerSaveRDBServiceContract, IRDBObjectServiceContract
	{
		#region Private Fields

		private ReportingDatabaseHandler _RDBHandler;
		/// <summary>
		/// Guards every use of _RDBHandler. SyncWksPolicySettings uses the handler without locking,
		/// so it must only be called by a method that already holds this lock.
		/// </summary>
		private object _RDBLock;

		#endregion

		#region Public Constructors

		public PowerSaveRDBService(ICoreServer server)
		{
			CoreServer = server;
            // The handler is created once here and reused for the life of the service, so a later
            // change to CoreServer does not change the database this service uses.
            _RDBHandler = new ReportingDatabaseHandler(CoreServer.RDBConnectionString);
            _RDBLock = new object();	
		}

        #endregion

		#region Public Properties
        public ICoreServer CoreServer { get; set; }

		#endregion
	
		#region IPowerSaveRDBService Members
        public int InsertOrUpdatePolicy(Policy policy)
        {
            int policyId = 0;
            lock (_RDBLock)
            {
                // The returned id is the caller's result; the group filter and workstation sync
                // below do not change it.
                policyId = _RDBHandler.InsertOrUpdatePolicySettings(policy);

                // Update the hidden policy group filter for this policy
                PolicyGroupManager.UpdateHiddenPolicyGroupFilter(CoreServer.GroupsManager, policy);
                // This sleep runs while the lock is held, so every other call to this service
                // waits at least two seconds too.
                System.Threading.Thread.Sleep(2000);
                SyncWksPolicySettings(policy, false);
            }
            
            return policyId;
        }

        public bool RenamePolicy(int policyId, string newName)
        {
            bool bRenamed = false;
            lock (_RDBLock)
            {
                // Update the name of the Policy
                bRenamed = _RDBHandler.RenamePolicy(policyId, newName);
            }
            return bRenamed;
        }

        public bool DeletePolicy(Policy policy)
        {
            bool deleted = false;

            lock (_RDBLock)
            {
                deleted = _RDBHandler.DeletePolicy(policy.Id);

                if (deleted)
                {
                    // The deleted policy gets the current time in ticks as its Timestamp before
                    // its group filter is updated.
                    policy.Timestamp = DateTime.Now.Ticks;
                    // Update the hidden policy group filter for this policy
                    PolicyGroupManager.UpdateHiddenPolicyGroupFilter(CoreServer.GroupsManager, policy);
                    System.Threading.Thread.Sleep(2000);
                    //Now sync all the policy groups assigned to it
                    SyncWksPolicySettings(policy, true);
                }
            }

            return deleted;

        }

        public Policy CopyPolicy(string sourcePolicyName, string destinationPolicyName)
        {
            Policy destPolicy = null;
            lock (_RDBLock)
            {
                // Looked up before the copy so that it tells whether the destination name already
                // existed. A result of 0 means a new policy, which only needs its group created;
                // any other id means an existing policy was overwritten, so its filter is updated
                // and its workstations are resynced.
                int destPolicyId = _RDBHandler.GetPolicyIdFromName(destinationPolicyName);
                destPolicy = _RDBHandler.CopyPolicy(sourcePolicyName, destinationPolicyName);
                if (null != destPolicy)
                {
                    if (0 == destPolicyId)
                    {
                        PolicyGroupManager.CreatePolicyGroupIfRequired(CoreServer.GroupsManager, destPolicy);
                    }
                    else
                    {
                        PolicyGroupManager.UpdateHiddenPolicyGroupFilter(CoreServer.GroupsManager, destPolicy);
                        System.Threading.Thread.Sleep(2000);
                        //Now sync all the policy groups assigned to it
                        SyncWksPolicySettings(destPolicy, false);
                    }
                }
            }
            return destPolicy;
        }

        public Policy GetPolicy(int policyId)
        {
            Policy policy;
            lock (_RDBLock)
            {
                policy = _RDBHandler.GetPolicy(policyId);
            }
            return policy;
        }

        public ConsumptionProfile InsertOrUpdateConsumptionProfile(ConsumptionProfile consumptionProfile)
        {
            ConsumptionProfile retEcp;
            lock (_RDBLock)
            {
                retEcp = _RDBHandler.InsertOrUpdateConsumptionProfile(consumptionProfile);
            }
            return retEcp;
        }

        public void DeleteConsumptionProfile(int ecpId)
        {
            lock (_RDBLock)
            {
                _RDBHandler.DeleteConsumptionProfile(ecpId);
            }
        }

        public Dictionary<int, ConsumptionProfile> GetAllConsumptionProfile(bool bAddMacECP)
        {
            Dictionary<int, ConsumptionProfile> retEcps;
            lock (_RDBLock)
            {
                retEcps = _RDBHandler.GetAllConsumptionProfile(bAddMacECP);
            } 
            return retEcps;
        }

        public string GetConsumptionProfileName(int ecpId)
        {
            string retStr;
            lock (_RDBLock)
            {
                retStr = _RDBHandler.GetConsumptionProfileName(ecpId);
            }
            return retStr;
        }

		#endregion

        #region Private Methods

        /// <summary>
        /// Builds one reassign-policy task carrying the policy serialized to XML, then sends it to
        /// the policy's hidden group. If that group does not exist, it returns without queuing
        /// anything.
        /// </summary>
        private void SyncWksPolicySettings(Policy policy, bool bPolicyDeleted)
        {
            GroupId groupId;
            ReassignPolicyActionParams param = new ReassignPolicyActionParams(PowerSaveConstants.reassignPolicy);
            param.TaskName = PowerSaveResourceMgr.GetString("tag_wlv_ReassignPolicyDisplayName");

            if (bPolicyDeleted)
            {
                // For example, a policy with Id 7 maps to the group "PSHPPG-7".
                if (false == PolicyGroupManager.IsGroupExist(CoreServer.GroupsManager, "PSHPPG-" + policy.Id.ToString(), out groupId))
                {
                    return;
                }

                //Assign the Default policy to all workstations assigned to this policy group
                int defaultPolicyId = _RDBHandler.GetPolicyIdFromName("Default");
                // The policy variable is replaced by the Default policy, but groupId still refers
                // to the deleted policy's group. Its workstations therefore get the Default
                // settings.
                policy = _RDBHandler.GetPolicy(defaultPolicyId); //Get Default policy settings
                param.PolicySettingsXml = ObjectToXmlSerializer.SerializeObjectToXML(policy);
            }
            else
            {
                if (false == PolicyGroupManager.IsGroupExist(CoreServer.GroupsManager, "PSHPPG-" + policy.Id.ToString(), out groupId))
                {
                    return;
                }

                param.PolicySettingsXml = ObjectToXmlSerializer.SerializeObjectToXML(policy);
            }

            EDisplayOptions options = EDisplayOptions.none;
            // The caller always passes none, so the task keeps the display options the factory
            // gave it.
            AddTaskOnAllWksInGroup(CoreServer, groupId, param, options);
        }

        private void AddTaskOnAllWksInGroup(ICoreBase owner, GroupId groupId, TaskActionParams param, EDisplayOptions eDisplayOptions)
        {
            //Do a check to make sure there are workstations in the group	
            GroupContents CurrentGroupContents = owner.GroupsManager.GetGroupContents(groupId);
            // A missing group or an empty group means no task is created.
            if (CurrentGroupContents != null && CurrentGroupContents.Workstations.Count > 0)
            {
                WorkstationStatusItemHelper wksHelper = new WorkstationStatusItemHelper(owner.CreateDataStoreAccessHelper());
                // Remove all MAC workstations from this list
                List<Obvilix.Console.Common.WorkstationId> validWksId = wksHelper.RemoveMacWorkstations(CurrentGroupContents.Workstations);
                // If every workstation in the group was a Mac, there is nobody left to target, so
                // no task is queued.
                if (0 == validWksId.Count)
                {
                    return;
                }
                TaskWorkstations wksList = owner.TaskProcessor.Factory.CreateTaskWorkstations(validWksId);
                // Created in the Present tense for exactly the filtered workstation list.
                Task AddTask = owner.TaskProcessor.Factory.CreateTask(param, wksList, ETaskTense.Present);

                // Apply the requested display option
                if (eDisplayOptions != EDisplayOptions.none)
                {
                    AddTask.DisplayOptions = eDisplayOptions;
                }

                //Check to ensure task is valid
                if (AddTask != null)
                {
                    // The task is handed to the task processor's queue. This method does not wait
                    // for the task to run.
                    owner.TaskProcessor.EnqueueTask(AddTask);
                }
            }
        }
        #endregion
    }
}
