/*
 * Runs the set-consumption-profile action for one workstation on a worker thread. It first
 * compares the build number of the workstation's recorded package with the server's assembly
 * build. If the workstation is older, it reports wksNeedToUpgrade and stops without contacting it.
 * Otherwise it invokes the remote SetConsumptionProfile method with the profile XML from the
 * action parameters. Management exceptions are mapped to accessDenied, notFound or
 * systemManagementException, and any other exception to failed, before the result goes back
 * through Done.
 */
using System;
using System.Runtime.Remoting.Messaging;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.MMC;
using System.ServiceModel;
using Obvilix.Console.Data.Concrete;
using System.Management;

namespace Obvilix.Console.MMC
{
    class ConsumptionProfileActionProcessor : ActionProcessor
    {
        /// <summary>
        /// Returned by ActionId, so this one processor class answers to whatever action id it was
        /// constructed with.
        /// </summary>
        ActionId m_thisActionId;
        Tracing m_tracer = new Tracing("PowerSaveLoadin", "ConsumptionProfileActionHandler");

        public ConsumptionProfileActionProcessor(ActionId actionId, INetworkCommunication netComm)
            : base(netComm)
        {
            m_thisActionId = actionId;
        }

        public override ActionId ActionId
        {
            get
            {
                return m_thisActionId;
            }
        }

        public override void ProcessActionThreadProc(object actionThreadProcInfoObj)
        {
            ActionThreadProcInfo actionThreadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;
            TaskActionResult ret = null;

            // Starts as no_failure and is replaced only by the catch blocks before it is reported
            // at the end.
            PowerSaveActionResult powerSaveActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);

            // Determine if ws package is old or not
            WorkstationStatusItemHelper workstationStatusItemHelper = new WorkstationStatusItemHelper(actionThreadProcInfo.DataStoreAccessHelper);
            string workstationVersion = workstationStatusItemHelper.GetPSWorksationVersion(actionThreadProcInfo.WorkstationId);

            // A null or empty version skips the build check, so a workstation with no recorded
            // version goes straight to the remote call.
            if (!string.IsNullOrEmpty(workstationVersion))
            {
                VersionNumber workstationVersionNumber = new VersionNumber(workstationVersion);
                VersionNumber serverVersionNumber = new VersionNumber(PowerSaveConstants.AssemblyVersion);
                // Only the build parts are compared: a workstation at x.y.100 against a server at
                // x.y.120 must upgrade, while 120 against 100 proceeds; major and minor parts play
                // no part.
                int workstationBuildNumber = workstationVersionNumber.Build;
                int serverBuildNumber = serverVersionNumber.Build;

                if (serverBuildNumber > workstationBuildNumber)
                {
                    powerSaveActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.wksNeedToUpgrade);
                    ret = powerSaveActionResult;
                    // Reports here and returns, so the upgrade case never reaches the Done call at
                    // the end.
                    actionThreadProcInfo.Done(ret);

                    return;
                }
            }


            // Continue if package is new
            try
            {
                // The cast sits inside the try, so parameters of another type end up in the
                // general catch as failed.
                SetConsumptionProfileActionParams myParams = (SetConsumptionProfileActionParams)actionThreadProcInfo.TaskActionParams;

                //Set Consumption Profile
                object[] outValueArray;
                CommunicationResult commResult;

                // The WMI-style namespace and method name are passed as strings, with the profile
                // XML as the only input argument.
                commResult = this.NetComm.InvokeRemoteMethod(actionThreadProcInfo.WorkstationId, actionThreadProcInfo.ConnectionInfo,
                    "root\\Obvilix|PowerSave", "SetConsumptionProfile", new object[] { myParams.ConsumptionProfileXml }, out outValueArray);

                if (commResult.Failed)
                    ret = TaskActionResult.CreateTaskCommunicationResult(commResult);
                else
                    ret = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);

                object resultObj = NetComm.RetrieveParamValue(outValueArray, "ResultCode");

                // A ResultCode of 0 counts as success; a missing code or any other value is
                // treated as trialExpired.
                if (resultObj != null && (int)resultObj == 0)
                    ret = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
                else
                    ret = new PowerSaveActionResult(PowerSaveActionFailureCode.trialExpired);

            }
            catch (ManagementException ex)
            {
                // AccessDenied and NotFound get their own failure codes; every other management
                // status is reported as systemManagementException.
                if (ex.ErrorCode == ManagementStatus.AccessDenied)
                    powerSaveActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.accessDenied);
                else if (ex.ErrorCode == ManagementStatus.NotFound)
                    powerSaveActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.notFound);
                else
                    powerSaveActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.systemManagementException);
            }
            catch (System.Exception)
            {
                powerSaveActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.failed);
            }

            // Reports powerSaveActionResult, which holds no_failure unless a catch block replaced
            // it.
            ret = powerSaveActionResult;
            actionThreadProcInfo.Done(ret);
        }
    }
}
