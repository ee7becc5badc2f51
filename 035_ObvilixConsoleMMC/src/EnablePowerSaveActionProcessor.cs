/*
 * Enables or disables power save on one workstation, but only after checking the workstation's
 * power save version against the console's. EnablePowerSaveActionParams carries only the action
 * id, and that id decides which way the remote SetEnabled call goes. ProcessActionThreadProc reads
 * the workstation version from status data and can stop early with wksNeedToUpgrade. Otherwise it
 * makes the remote call and maps the returned ResultCode to a PowerSaveActionResult. Every path
 * ends by passing that result to threadProcInfo.Done.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;

namespace Obvilix.Console.MMC
{
    [Serializable]
    class EnablePowerSaveActionParams : TaskActionParams
    {
        //no additional parameters are required here
        public EnablePowerSaveActionParams(ActionId enableOrDisable) : base(enableOrDisable)
        {

        }

        /// <summary>
        /// Copy constructor used by Clone; the base copy is enough because this class declares no
        /// fields of its own.
        /// </summary>
        public EnablePowerSaveActionParams(EnablePowerSaveActionParams src):base(src)
        {
        }


        public override TaskActionParams Clone()
        {
            return new EnablePowerSaveActionParams(this);
        }
    }

    class EnablePowerSaveActionProcessor : ActionProcessor
    {
        private ActionId m_thisActionId = null;
        private Tracing m_tracer = new Tracing("PowerSaveLoadin", "EnablePsActionHandler");
        public EnablePowerSaveActionProcessor(ActionId actionId, INetworkCommunication netComm)
            : base(netComm)
        {
            m_thisActionId = actionId;
        }

        public override ActionId ActionId
        {
            get { return m_thisActionId; }
        }

        /// <summary>
        /// Runs on the action thread with an ActionThreadProcInfo that supplies the workstation,
        /// its connection, the data store helper and the parameters; it reports exactly once
        /// through Done.
        /// </summary>
        public override void ProcessActionThreadProc(Object actionThreadProcInfoObj)
        {
            ActionThreadProcInfo threadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;

            TaskActionResult taskActionResult;

            //To make sure that PS is not enabled when the WKS PS version is lower than the CC PS version
            PowerSaveActionResult isPsVersionLowerActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
            WorkstationStatusItemHelper workstationStatusItemHelper = new WorkstationStatusItemHelper(threadProcInfo.DataStoreAccessHelper);
            // An empty or null version skips the version check, and the remote call is still
            // attempted.
            string wksPSVersion = workstationStatusItemHelper.GetPSWorksationVersion(threadProcInfo.WorkstationId);
            if (!string.IsNullOrEmpty(wksPSVersion))
            {
                VersionNumber wksCLPSVersion = new VersionNumber(wksPSVersion);
                VersionNumber csPSVersion = new VersionNumber(PowerSaveConstants.AssemblyVersion);
                // Only the Build components are compared. For example, a console at x.y.120.z and
                // a workstation at x.y.115.z gives 120 > 115, so the action reports
                // wksNeedToUpgrade and never calls the workstation.
                int wksPSVer = wksCLPSVersion.Build;
                int csPSVer = csPSVersion.Build;

                if (csPSVer > wksPSVer)
                {
                    isPsVersionLowerActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.wksNeedToUpgrade);
                    taskActionResult = isPsVersionLowerActionResult;
                    threadProcInfo.Done(taskActionResult);
                    return;
                }
            }
            try
            {
                EnablePowerSaveActionParams actionParams = (EnablePowerSaveActionParams)threadProcInfo.TaskActionParams;
                // True only for powerSaveEnable; any other action id sends false to SetEnabled.
                bool PSenable = actionParams.ActionId.Equals(PowerSaveConstants.powerSaveEnable) ? true : false;
                Object[] methodResult;
                CommunicationResult communicationResult = NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo,
                        "root\\Obvilix|PowerSave", "SetEnabled",
                        new object[] { PSenable },
                        out methodResult);

                if (communicationResult.Failed)
                {

                    taskActionResult = TaskActionResult.CreateTaskCommunicationResult(communicationResult);

                }
                else
                {
                    taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
                }
                // variables are in Capital Later.... 
                Object oRetVal = NetComm.RetrieveParamValue(methodResult, "ResultCode");
                // The outcome is finally set from the ResultCode output value: 0 gives no_failure,
                // and a missing or non-zero value gives trialExpired.
                if (oRetVal != null && (int)oRetVal == 0)
                {
                    taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
                }
                else
                {
                    taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.trialExpired);
                }
            }
            catch
            {
                // Any exception in the block, including a failed params cast or a ResultCode that
                // is not an int, is reported as failed.
                taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.failed);
            }
            threadProcInfo.Done(taskActionResult);
        }




    }


}
