/*
 * Pushes a power save policy to one workstation and then waits until the workstation reports that
 * policy back. It first rejects workstations whose stored version is below 4.5. It then
 * deserializes the policy XML from the task parameters, wraps it in PowerSaveConfigSettings and
 * calls SetConfig remotely. On success it zeroes a non-zero PowerPlanId status item and uses
 * TaskSynchronisationHelper to poll until PolicyId and PolicyTimeStamp equal the values just sent,
 * or until the timeout passes. Both the early upgrade exit and the end of the method report their
 * outcome through threadProcInfo.Done.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Action processor whose thread procedure runs the policy push and the follow-up status wait
    /// for a single workstation.
    /// </summary>
    class ReassignPolicyActionProcessor : ActionProcessor
    {
        #region Private members
        Obvilix.Console.Common.Tracing m_tracer = new Obvilix.Console.Common.Tracing("PowerSaveloadin", "PowerSaveloadin");
        /// <summary>
        /// Set by the constructor and returned unchanged from the ActionId override.
        /// </summary>
        ActionId m_thisActionId;
        /// <summary>
        /// Used only to create the data store helper that serves the status snapshot, the
        /// PowerPlanId update and the polling wait.
        /// </summary>
        ICoreServer m_OwnerServer;
        /// <summary>
        /// Timeout in minutes passed to WaitForStatusChanged, which turns it into seconds.
        /// </summary>
        int m_taskTimeOutInMinutes;
        #endregion

        #region Constructors
        public ReassignPolicyActionProcessor(ActionId actionId, INetworkCommunication netComm, 
            ICoreServer i_coreServer, int taskTimeOutInMinutes) : base(netComm)
        {
            m_thisActionId = actionId;
            m_OwnerServer = i_coreServer;
            m_taskTimeOutInMinutes = taskTimeOutInMinutes;
        }
        #endregion

        #region Overrides
        public override ActionId ActionId
        {
            get { return m_thisActionId; }
        }

        public override void ProcessActionThreadProc(object actionThreadProcInfoObj)
        {
            ActionThreadProcInfo threadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;
            // Starts as failed, so if the task carries no ReassignPolicyActionParams the result
            // stays failed and the status wait below is skipped.
            TaskActionResult result = new PowerSaveActionResult(PowerSaveActionFailureCode.failed);
            
            // These defaults never reach the wait, because the wait runs only on no_failure, and
            // that result is reached only after both values are read from the policy.
            int policyId = 0;
            long policyTimeStamp = 0;
            // Check to version to make sure it supports power save policy configuration change
            WorkstationStatusItemHelper helper = new WorkstationStatusItemHelper(threadProcInfo.DataStoreAccessHelper);
            string version = helper.GetPSWorksationVersion(threadProcInfo.WorkstationId);
            VersionNumber wksVersion;
            // An empty version skips the check, and a version string that VersionNumber cannot
            // parse is swallowed by the empty catch, so both cases go on to the configuration
            // push.
            if (!string.IsNullOrEmpty(version))
            {
                try
                {
                    wksVersion = new VersionNumber(version);
                    // For example, "4.3" gives Major 4 and Minor 3 < 5, so an upgrade is needed,
                    // and "3.9" fails on Major < 4; "4.5" and "5.0" pass.
                    if (wksVersion.Major < 4 || (wksVersion.Major == 4 && wksVersion.Minor < 5))
                    {
                        result = new PowerSaveActionResult(PowerSaveActionFailureCode.wksNeedToUpgrade);
                        threadProcInfo.Done(result);
                        return;
                    }
                }
                catch (Exception)
                { }
            }
            ReassignPolicyActionParams actParams = (ReassignPolicyActionParams)threadProcInfo.TaskActionParams;
            List<WorkstationId> lstWks = new List<WorkstationId>();
            lstWks.Add(threadProcInfo.WorkstationId);
            // A fresh helper from the owner server rather than
            // threadProcInfo.DataStoreAccessHelper; the snapshot, the PowerPlanId reset and the
            // polling below all use it.
            DataStoreAccessHelper dataStoreAccessHelper = ((ICoreBase)m_OwnerServer).CreateDataStoreAccessHelper(false);
            // The snapshot is taken before SetConfig is called, and the PowerPlanId check further
            // down reads this snapshot rather than newer data.
            StatusDataResult statusDataResult = dataStoreAccessHelper.GetStatusData(lstWks);
            if (actParams != null)
            {
                object[] outputParams;
                PowerSaveConfigSettings configSettings = new PowerSaveConfigSettings();
                configSettings.Policy = ObjectToXmlSerializer.DeserializeXMLToObject<Policy>(actParams.PolicySettingsXml);
                // Id and Timestamp are kept because the wait below succeeds only when the
                // workstation reports exactly these two values.
                policyId = configSettings.Policy.Id;
                policyTimeStamp = configSettings.Policy.Timestamp;
                string powerSaveConfigXmlStr = ObjectToXmlSerializer.SerializeObjectToXML(configSettings);
                // Arguments are the remote provider path, the method name and one name, type,
                // value triplet that carries the serialized settings.
                CommunicationResult commResult = base.NetComm.InvokeRemoteMethod(
                    threadProcInfo.WorkstationId, (ConnectionInfo)threadProcInfo.ConnectionInfo,
                    "root\\Obvilix|PowerSave|",
                    "SetConfig",
                    new object[] {"ConfigXml", "string", 
                        powerSaveConfigXmlStr},
                    out outputParams);

                if (commResult.Failed)
                {
                    result = TaskActionResult.CreateTaskCommunicationResult(commResult);
                }
                else
                {
                    result = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);

                    // ResultCode mapping: 0 gives no_failure, a missing value gives failed, the
                    // wksTrialExpired value gives trialExpired, and any other value gives failed.
                    object commandResult = NetComm.RetrieveParamValue(outputParams, "ResultCode");

                    if (commandResult != null && (int)commandResult == 0)
                    {
                        result = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
                    }
                    else if (commandResult == null)
                    {
                        result = new SetPowerSaveConfigActionResult(PowerSaveActionFailureCode.failed);
                    }
                    else if (int.Parse(commandResult.ToString()) == (int)wksSetPowerSaveConfigSettingsResult.wksTrialExpired)
                    {
                        result = new SetPowerSaveConfigActionResult(PowerSaveActionFailureCode.trialExpired);
                    }
                    else
                    {
                        result = new SetPowerSaveConfigActionResult(PowerSaveActionFailureCode.failed);
                    }
                }
            }

            if (result.ResultCode == (int)PowerSaveActionFailureCode.no_failure)
            {
                // Reset the power plan when the workstation has one set
                if (statusDataResult.Data.ContainsKey(threadProcInfo.WorkstationId))
                {
                    WorkstationStatus wksStatus = statusDataResult.Data[threadProcInfo.WorkstationId];
                    if (wksStatus != null)
                    {
                        Obvilix.Console.SDK.StatusItemId powerPlanStatusItem = new Obvilix.Console.SDK.StatusItemId(PowerSaveConstants.ProductId, "PowerPlanId");
                        Object powerPlanValue = wksStatus.GetStatusItemValue(powerPlanStatusItem);
                        int powerPlanId = 0;
                        // Only a value that parses to a non-zero int triggers the reset, so
                        // missing, non-numeric or already-zero values leave the stored status
                        // alone.
                        if (powerPlanValue != null && int.TryParse(powerPlanValue.ToString(), out powerPlanId) && powerPlanId != 0)
                        {
                            List<Obvilix.Console.SDK.StatusItem> statusItens = new List<Obvilix.Console.SDK.StatusItem>();
                            // The WorkstationStatus sent to UpdateStatus holds only this one Int32
                            // item, set to 0.
                            statusItens.Add(new Obvilix.Console.SDK.StatusItem(powerPlanStatusItem, Obvilix.Console.SDK.StatusItemType.Int32, 0));
                            Obvilix.Console.SDK.WorkstationStatus workstationStatus = new Obvilix.Console.SDK.WorkstationStatus(threadProcInfo.WorkstationId, statusItens);
                            dataStoreAccessHelper.UpdateStatus(workstationStatus);
                        }
                    }
                }

                TaskSynchronisationHelper taskSharedData = new TaskSynchronisationHelper(dataStoreAccessHelper, threadProcInfo.WorkstationId);
                StatusItemId policyIdStatusItem = new StatusItemId(PowerSaveConstants.ProductId, "PolicyId");
                StatusItemId policyTimestampStatusItem = new StatusItemId(PowerSaveConstants.ProductId, "PolicyTimeStamp");
                Dictionary<StatusItemId, StatusItemParam> dictstatusitem = new Dictionary<StatusItemId, StatusItemParam>();
                // Both conditions use Equals, so the wait succeeds only when both reported values
                // match the sent ones as strings.
                StatusItemParam statusItemParam = new StatusItemParam(policyId, OperationEnum.Equals);
                dictstatusitem.Add(policyIdStatusItem, statusItemParam);
                statusItemParam = new StatusItemParam(policyTimeStamp, OperationEnum.Equals);
                dictstatusitem.Add(policyTimestampStatusItem, statusItemParam);
                // Returns 0 when both match, 2 when the timeout passes, or the last check's value
                // if an exception stops the loop.
                int retStatus = taskSharedData.WaitForStatusChanged(dictstatusitem, m_taskTimeOutInMinutes);
                // Only 1 and 2 replace the result; 0 and any other value leave the no_failure
                // result in place.
                switch (retStatus)
                {
                    case (1):
                        result = new PowerSaveActionResult(PowerSaveActionFailureCode.StatusNotMatched);
                        break;
                    case (2):
                        result = new PowerSaveActionResult(PowerSaveActionFailureCode.TimeOut);
                        break;
                }
            }
            threadProcInfo.Done(result);
        }
        #endregion
    }

    
}
