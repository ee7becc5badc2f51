/*
 * Runs several power save toggles on a single workstation through one processor. The action id
 * picks the remote method to call: SetEnabled, SetWindowsPowerOptions, SetPasswordProtection or
 * SetStealthMode. Arguments are passed as name, type and value triplets. The remote call's outcome
 * becomes a PowerSaveActionResult. On success the processor waits, up to the configured timeout,
 * for the workstation status data to show the new value before calling Done.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Obvilix.Console.MMC
{
    [Serializable]
    class GenericPowerSaveActionParams : TaskActionParams
    {
        /// <summary>
        /// This is used only for SetPasswordProtection queries. This will contain the entered password.
        /// </summary>
        protected string m_OptionalParamString = null;
        public string OptionalParamString
        {
            get { return m_OptionalParamString; }
            set { m_OptionalParamString = value; }
        }

        public GenericPowerSaveActionParams(ActionId enableOrDisable)
            : base(enableOrDisable)
        {
        }

        /// <summary>
        /// Copies the optional string so a cloned parameter set still carries the password for a
        /// password protection action.
        /// </summary>
        public GenericPowerSaveActionParams(GenericPowerSaveActionParams src) : base(src)
        {
            m_OptionalParamString = src.m_OptionalParamString;
        }

        public override TaskActionParams Clone()
        {
            return new GenericPowerSaveActionParams(this);
        }
    }

    class GenericPowerSaveActionProcessor : ActionProcessor
    {
        private ActionId m_thisActionId = null;
        /// <summary>
        /// For Definitions datastore access
        /// </summary>
        private ICoreServer m_OwnerServer = null;
        /// <summary>
        /// Passed as the limit to WaitForStatusChanged after a successful call.
        /// </summary>
        private int m_taskTimeOutInMinutes = 0;
        private Tracing m_tracer = new Tracing("PowerSaveLoadin", "GenericPowerSaveActionHandler");

        public GenericPowerSaveActionProcessor(ActionId actionId, INetworkCommunication netComm, 
            ICoreServer i_coreServer, int taskTimeOutInMinutes)
            : base(netComm)
        {
            m_thisActionId = actionId;
            m_OwnerServer = i_coreServer;
            m_taskTimeOutInMinutes = taskTimeOutInMinutes;
        }

        public override ActionId ActionId
        {
            get { return m_thisActionId; }
        }

        public override void ProcessActionThreadProc(Object actionThreadProcInfoObj)
        {
            ActionThreadProcInfo threadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;
            // Returned unchanged when the parameters are null, so a missing parameter set reports
            // no_failure without contacting the workstation.
            TaskActionResult taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);

            GenericPowerSaveActionParams actionParams = (GenericPowerSaveActionParams)threadProcInfo.TaskActionParams;
            // Stays empty for the password and stealth actions, which means no status item is
            // checked for them afterwards.
            string statusItemId = "";
            bool boolStatusValue = false;
            if (actionParams == null)
            {
                threadProcInfo.Done(taskActionResult);
                return;
            }
            Object[] methodResult;
            CommunicationResult communicationResult;
            List<WorkstationId> selectedWorkstations = new List<WorkstationId>();
            selectedWorkstations.Add(threadProcInfo.WorkstationId);
            DataStoreAccessHelper dataStoreAccessHelper = m_OwnerServer.CreateDataStoreAccessHelper(false);
            // Loads status data for this one workstation into the helper that
            // TaskSynchronisationHelper later polls.
            dataStoreAccessHelper.GetStatusData(selectedWorkstations);

            if (actionParams.ActionId.Equals(PowerSaveConstants.powerSaveEnable) ||
                actionParams.ActionId.Equals(PowerSaveConstants.schedulePowerSaveEnable) ||
                actionParams.ActionId.Equals(PowerSaveConstants.powerSaveDisable) ||
                actionParams.ActionId.Equals(PowerSaveConstants.schedulePowerSaveDisable))
            {
                statusItemId = "Mode"; 
                // Immediate and scheduled enable both give true, and the two disable ids give
                // false; the same value is later expected in the Mode status item.
                boolStatusValue = actionParams.ActionId.Equals(PowerSaveConstants.powerSaveEnable) ||
                                  actionParams.ActionId.Equals(PowerSaveConstants.schedulePowerSaveEnable) ? true : false;
                communicationResult = NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo,
                        "root\\Obvilix|PowerSave|", "SetEnabled",
                        new object[] { "Enabled", "boolean", boolStatusValue },
                        out methodResult);

            }
            else if (actionParams.ActionId.Equals(PowerSaveConstants.overrideWindowsPowerOptions) ||
                   actionParams.ActionId.Equals(PowerSaveConstants.allowWindowsPowerOptions))
            {
                statusItemId = "WindowsPowerOptions"; 
                // Override gives true and allow gives false; the value is later expected in
                // WindowsPowerOptions.
                boolStatusValue = actionParams.ActionId.Equals(PowerSaveConstants.overrideWindowsPowerOptions) ? true : false;
                communicationResult = NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo,
                        "root\\Obvilix|PowerSave|", "SetWindowsPowerOptions",
                        new object[] { "Override", "boolean", boolStatusValue },
                        out methodResult);
            }

            else if (actionParams.ActionId.Equals(PowerSaveConstants.passwordProtectionEnable) ||
                     actionParams.ActionId.Equals(PowerSaveConstants.passwordProtectionDisable))
            {
                boolStatusValue = actionParams.ActionId.Equals(PowerSaveConstants.passwordProtectionEnable) ? true : false;
                //The statusItemId not needed here as we don't need those statusitem feedback for this method.

                communicationResult = NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo,
                        "root\\Obvilix|PowerSave|", "SetPasswordProtection",
                        new object[] { "Enabled", "boolean", boolStatusValue,
                                       "Password", "string", actionParams.OptionalParamString,
                                       "Upgrade", "boolean",false
                               },
                        out methodResult);
            }

            else if (actionParams.ActionId.Equals(PowerSaveConstants.enableStealthMode) ||
                     actionParams.ActionId.Equals(PowerSaveConstants.disableStealthMode))
            {
                boolStatusValue = actionParams.ActionId.Equals(PowerSaveConstants.enableStealthMode) ? true : false;
                //The statusItemId not needed here as we don't need those statusitem feedback for this method.

                communicationResult = NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo,
                        "root\\Obvilix|PowerSave|", "SetStealthMode",
                        new object[] { "Enabled", "boolean", boolStatusValue },
                        out methodResult);
            }

            else
            {
                // Any action id outside the four handled pairs is rejected by throwing.
                throw new Exception();
            }

            if (communicationResult.Failed)
            {
                taskActionResult = TaskActionResult.CreateTaskCommunicationResult(communicationResult);
            }
            else
            {
                taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
                // A non-empty result is read for a boolean ReturnValue: true gives no_failure, and
                // false or missing gives trialExpired. An empty or null result array gives failed.
                if (methodResult != null && methodResult.Length > 0)
                {
                    object oRetVal = NetComm.RetrieveParamValue(methodResult, "ReturnValue");
                    if (oRetVal != null && (bool)oRetVal)
                    {
                        taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
                    }
                    else
                    {
                        taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.trialExpired);
                    }
                }
                else
                {
                    taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.failed);
                }
            }
            // Only a result whose ResultCode is 1 goes on to wait for the workstation's status to
            // reflect the change.
            if (taskActionResult.ResultCode == 1)
            {
                TaskSynchronisationHelper synchHelper = new TaskSynchronisationHelper(dataStoreAccessHelper, threadProcInfo.WorkstationId);
                Dictionary<StatusItemId, object> statusItemsToCheck = new Dictionary<StatusItemId, object>();
                // When no status item applies, an empty dictionary is passed to the wait.
                if (!string.IsNullOrEmpty(statusItemId))
                {
                    // The boolean is stored as 1 or 0. For example, powerSaveDisable expects Mode
                    // to become 0, and overrideWindowsPowerOptions expects WindowsPowerOptions to
                    // become 1.
                    int statusItemValue = (boolStatusValue == true) ? 1 : 0;
                    StatusItemId statusItemIdToCheck = new StatusItemId(PowerSaveConstants.ProductId, statusItemId);
                    statusItemsToCheck.Add(statusItemIdToCheck, statusItemValue);
                }
                int result = synchHelper.WaitForStatusChanged(statusItemsToCheck, m_taskTimeOutInMinutes);
                // A wait result of 2 becomes TimeOut and 1 becomes StatusNotMatched; any other
                // value keeps the current result.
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
    }
}
