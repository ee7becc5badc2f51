/*
 * Brings a workstation's license and policy into line with the console. It first reads the
 * workstation's current PolicyId, PolicyTimeStamp and License status values. It then sends
 * SetLicense only when the console's license key differs from the workstation's, and always sends
 * the resolved policy as XML through SetConfig. The remote call results are not inspected. Success
 * is judged by waiting until the workstation reports the same policy id, timestamp and, if one
 * exists, the license key.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Collections.Generic;
using System.Threading;
namespace Obvilix.Console.MMC
{
    // InitializePS action
    [Serializable]
    class InitializePSParams : TaskActionParams
    {
        public InitializePSParams(ActionId actionId)
            : base(actionId)
        {
        }

        /// <summary>
        /// Copy constructor for Clone; no fields beyond the base are declared.
        /// </summary>
        public InitializePSParams(InitializePSParams src) : base(src)
        {
        }

        public override TaskActionParams Clone()
        {
            return new InitializePSParams(this);
        }
    }

    class InitializePowerSaveProcessor : ActionProcessor
    {
        private ActionId m_thisActionId = null;
        /// <summary>
        /// Supplies the stored license key that is sent to the workstation.
        /// </summary>
        private PowerSaveServerConfiguration m_PowerSaveServerConfiguration = null;
        /// <summary>
        /// For Policy assignment
        /// </summary>
        private ICoreServer m_OwnerServer = null;
        private int m_taskTimeOutInMinutes = 0;
        // Initialize the tracer
        private Tracing m_tracer = new Tracing("PowerSaveLoadin", "InitializePowerSaveProcessor");

        public InitializePowerSaveProcessor(ActionId actionId, INetworkCommunication netComm,
            PowerSaveServerConfiguration PowerSaveServerConfiguration, ICoreServer i_coreServer, int taskTimeOutInMinutes)
            : base(netComm)
        {
            m_thisActionId = actionId;
            m_PowerSaveServerConfiguration = PowerSaveServerConfiguration;
            m_OwnerServer = i_coreServer;
            m_taskTimeOutInMinutes = taskTimeOutInMinutes;
        }

        public override ActionId ActionId
        {
            get { return m_thisActionId; }
        }

        public override void ProcessActionThreadProc(Object actionThreadProcInfoObj)
        {
            TaskActionResult taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
            ActionThreadProcInfo threadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;


            WorkstationStatusItemHelper workstationStatusItemHelper = new WorkstationStatusItemHelper(threadProcInfo.DataStoreAccessHelper);
            List<string> statusItemIdList = new List<string>();
            statusItemIdList.Add("PolicyId");
            statusItemIdList.Add("PolicyTimeStamp");
            statusItemIdList.Add("License");

            // The returned dictionary is indexed directly by the three requested ids.
            Dictionary<string, string> statsDictionary = workstationStatusItemHelper.GetStatusItemValues(threadProcInfo.WorkstationId, statusItemIdList);

            String policyId = statsDictionary["PolicyId"];
            String policyTimeStamp = statsDictionary["PolicyTimeStamp"];
            String licenseKeyInStatusItem = statsDictionary["License"];

            InitializePSParams actionParams = (InitializePSParams)threadProcInfo.TaskActionParams;
            List<WorkstationId> selectedWorkstations = new List<WorkstationId>();
            selectedWorkstations.Add(threadProcInfo.WorkstationId);
            DataStoreAccessHelper dataStoreAccessHelper = m_OwnerServer.CreateDataStoreAccessHelper(false);
            dataStoreAccessHelper.GetStatusData(selectedWorkstations);
            bool bTimeOut = false;

            String licenseKey = "";
            // The stored key is decrypted into licenseKey. If decryption fails, the stored value
            // is used as it is. If no key is stored, licenseKey stays empty, and later SetLicense
            // and the license check are both skipped.
            if (!String.IsNullOrEmpty(m_PowerSaveServerConfiguration.LicenseInfoDetails.Key) && !MsiHelper.DecryptString(m_PowerSaveServerConfiguration.LicenseInfoDetails.Key, ref licenseKey))
            {
                licenseKey = m_PowerSaveServerConfiguration.LicenseInfoDetails.Key;
            }

            PowerSaveConfigSettings policyObject = null;
            if (actionParams != null)
            {
                Object[] methodResult;
                
                // Avoids resending the license when the workstation already reports the same key.
                if (!String.IsNullOrEmpty(licenseKey) && !licenseKeyInStatusItem.Equals(licenseKey))
                {
                    NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo,
                        "root\\Obvilix|PowerSave|", "SetLicense",
                        new object[] { "LicenseKey", "string", licenseKey },
                        out methodResult);
                }

                // Either no policy object or a policy object without a Policy ends the action as
                // failed before SetConfig is sent.
                policyObject = GetPolicyObjectFromWksId(threadProcInfo);
                if (policyObject == null || policyObject.Policy == null)
                {
                    taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.failed);
                    threadProcInfo.Done(taskActionResult);
                    return;
                }

                // The whole PowerSaveConfigSettings object is serialized to XML and passed as the
                // ConfigXml string.
                NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo,
                        "root\\Obvilix|PowerSave|", "SetConfig",
                        new object[] { "ConfigXml", "string", ObjectToXmlSerializer.SerializeObjectToXML(policyObject) },
                        out methodResult);
            }
            
            if ((bTimeOut) && (taskActionResult.ResultCode == 1))
            {
                taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.TimeOut);
            }

            // When actionParams is null, policyObject stays null and this block is skipped.
            if (taskActionResult.ResultCode == 1 && policyObject != null)
            {
                TaskSynchronisationHelper synchHelper = new TaskSynchronisationHelper(dataStoreAccessHelper, threadProcInfo.WorkstationId);
                StatusItemId idForIdAfterPolicyApply = new StatusItemId(PowerSaveConstants.ProductId, "PolicyId");
                StatusItemId timeStampForIdAfterPolicyApply = new StatusItemId(PowerSaveConstants.ProductId, "PolicyTimeStamp");
                StatusItemId licenseItem = new StatusItemId(PowerSaveConstants.ProductId, "License");
                Dictionary<StatusItemId, StatusItemParam> statusItemsToCheck = new Dictionary<StatusItemId, StatusItemParam>();

                // The same variable is reused for each entry. Each Add stores the object built
                // just before it, so the three entries stay distinct.
                StatusItemParam paramForIdAfterPolicyApply = new StatusItemParam(policyObject.Policy.Id, OperationEnum.Equals);
                statusItemsToCheck.Add(idForIdAfterPolicyApply, paramForIdAfterPolicyApply);

                paramForIdAfterPolicyApply = new StatusItemParam(policyObject.Policy.Timestamp, OperationEnum.Equals);
                statusItemsToCheck.Add(timeStampForIdAfterPolicyApply, paramForIdAfterPolicyApply);

                if (!String.IsNullOrEmpty(licenseKey))
                {
                    paramForIdAfterPolicyApply = new StatusItemParam(licenseKey, OperationEnum.Equals);
                    statusItemsToCheck.Add(licenseItem, paramForIdAfterPolicyApply);
                }

                // Added to give some time for PS Wks to write to status data store.
                Thread.Sleep(30000);
                // The 30-second sleep comes on top of this wait, so the action can take up to the
                // timeout plus 30 seconds.
                int result = synchHelper.WaitForStatusChanged(statusItemsToCheck, m_taskTimeOutInMinutes);
                // 2 maps to TimeOut and 1 to StatusNotMatched; any other value keeps the current
                // result.
                switch (result)
                {
                    case 2:
                        taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.TimeOut);
                        break;
                    case 1:
                        taskActionResult =
                            new PowerSaveActionResult(PowerSaveActionFailureCode.StatusNotMatched);
                        break;
                }
            }
            threadProcInfo.Done(taskActionResult);
        }

        #region Private Methods
        /// <summary>
        /// Resolves the policy to send. A workstation policy id of 0, or an id with no matching
        /// policy in the reporting database, falls back to the policy named Default. The returned
        /// object is never null, but its Policy can be null if the fallback lookup finds nothing.
        /// </summary>
        private PowerSaveConfigSettings GetPolicyObjectFromWksId(ActionThreadProcInfo threadProcInfo)
        {
            PowerSaveConfigSettings policyToBeTransferred = null;

            WorkstationStatusItemHelper workstationStatusItemHelper = new WorkstationStatusItemHelper(threadProcInfo.DataStoreAccessHelper);
            int policyIdToGet = workstationStatusItemHelper.GetWorkstationPolicyId(threadProcInfo.WorkstationId);
            // Policy Id is 0 represents Default Policy
            if (policyIdToGet != 0)
            {
                ReportingDatabaseHandler rdHandler = new ReportingDatabaseHandler(m_OwnerServer.RDBConnectionString);
                Policy pol = rdHandler.GetPolicy(policyIdToGet);
                if (pol != null)
                {
                    policyToBeTransferred = new PowerSaveConfigSettings();
                    policyToBeTransferred.Policy = pol;
                }
            }

            if (policyToBeTransferred == null)
            {
                policyToBeTransferred = new PowerSaveConfigSettings();
                ReportingDatabaseHandler rdHandler = new ReportingDatabaseHandler(m_OwnerServer.RDBConnectionString);
                policyIdToGet = rdHandler.GetPolicyIdFromName("Default");
                policyToBeTransferred.Policy = rdHandler.GetPolicy(policyIdToGet);
            }
            return policyToBeTransferred;
        }

        #endregion
    }


}
