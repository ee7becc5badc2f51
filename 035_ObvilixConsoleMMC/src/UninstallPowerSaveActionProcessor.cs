/*
 * Uninstalls the power save client from one workstation and then waits for the workstation to
 * report the uninstall. It sends the MsiProductName from the task parameters to the remote
 * UninstallByName method and treats msiResult values 0, 1641 and 3010 as success. On success it
 * polls through TaskSynchronisationHelper.WaitForUnInstallEvent until the expected events appear
 * or the timeout passes. ActionId is fixed at uninstallPowerSaveClient.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    class UninstallPowerSaveActionProcessor : ActionProcessor
    {
        #region Private members
        private static Obvilix.Console.Common.Tracing m_tracer = new Obvilix.Console.Common.Tracing("PowerSaveloadin", "PowerSaveloadin");
        ICoreServer m_OwnerServer;
        int m_taskTimeOutInMinutes;
        #endregion

        #region Constructors
        public UninstallPowerSaveActionProcessor(INetworkCommunication netComm, 
            ICoreServer i_coreServer, int taskTimeOutInMinutes) : base(netComm)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("PowerSaveloadin", "PowerSaveloadin");
            m_OwnerServer = i_coreServer;
            m_taskTimeOutInMinutes = taskTimeOutInMinutes;
        }
        #endregion
        #region Overrides
        public override void ProcessActionThreadProc(object actionThreadProcInfoObj)
        {
            ActionThreadProcInfo threadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;
            TaskActionResult result = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);

            // Reads only MsiProductName; the uninstall method and the product code held in the
            // parameters are not consulted here.
            string productName = ((UninstallPowerSaveActionParams)threadProcInfo.TaskActionParams).MsiProductName;
            object[] outputParams;
            // Remote arguments are passed as flat name, type, value triplets.
            object[] inputParams = new Object[] { "msiProductName",
                "string", productName};

            List<WorkstationId> lstWks = new List<WorkstationId>();
            lstWks.Add(threadProcInfo.WorkstationId);
            DataStoreAccessHelper dataStoreAccessHelper = ((ICoreBase)m_OwnerServer).CreateDataStoreAccessHelper(false);
            StatusDataResult statusDataResult = dataStoreAccessHelper.GetStatusData(lstWks);

            CommunicationResult commResult = base.NetComm.InvokeRemoteMethod( 
                threadProcInfo.WorkstationId, (ConnectionInfo)threadProcInfo.ConnectionInfo, 
                "root\\Obvilix|ProductUpdater_2|", 
                "UninstallByName", inputParams, 
                out outputParams);

            if (commResult.Failed)
            {
                result = TaskActionResult.CreateTaskCommunicationResult(commResult);
            }
            else
            {
                object returnCode = base.NetComm.RetrieveParamValue(outputParams, "msiResult");
                // A missing msiResult, or any value other than 0, 1641 or 3010, is a failure;
                // Windows Installer reports 1641 and 3010 for success with a restart initiated or
                // required.
                if (returnCode == null || ((int)returnCode != 0 && (int)returnCode != 1641 && (int)returnCode != 3010))
                {
                    result = new PowerSaveActionResult(PowerSaveActionFailureCode.failed);
                }
                else
                {
                    result = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
                }
            }

            if (result.ResultCode == (int)PowerSaveActionFailureCode.no_failure)
            {
                TaskSynchronisationHelper statusWaiter =
                    new TaskSynchronisationHelper(dataStoreAccessHelper,
                    threadProcInfo.WorkstationId);

                // Returns 0 once the uninstall event follows a newer service start, or 2 on
                // timeout; only 1 and 2 replace the no_failure result.
                int retStatus = statusWaiter.WaitForUnInstallEvent(m_taskTimeOutInMinutes);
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

        public override ActionId ActionId
        {
            get { return PowerSaveConstants.uninstallPowerSaveClient; }
        }
        #endregion
    }
}
