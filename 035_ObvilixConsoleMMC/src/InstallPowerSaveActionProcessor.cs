/*
 * Installs the power save workstation client on one workstation. Server operating systems are
 * refused. For any other workstation, the installer for its bitness is copied over and run through
 * the remote Install method with MSI properties built from the parameters. The copied file is then
 * deleted. The MSI exit code decides success. After a successful install the processor waits for
 * the workstation to report the install, and the reboot expectation comes from the workstation's
 * last known version and event.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Reflection;
using System.IO;
using System.Collections.Generic;

namespace Obvilix.Console.MMC
{
    [Serializable]
    class InstallPowerSaveActionParams : TaskActionParams
    {
        // Suppress the Reboot
        private bool m_bSuppressReboot;
        /// <summary>
        /// When non-empty, passed to the installer as the PSPIDKEY property.
        /// </summary>
        private string m_license;
        private string m_defaultPSConfig;

        public InstallPowerSaveActionParams(bool bSuppressReboot)
            : base(PowerSaveConstants.installPowerSaveClient)
        {
            this.m_bSuppressReboot = bSuppressReboot;
            this.m_license = "";
            this.m_defaultPSConfig = "";
        }

        /// <summary>
        /// Copies all three fields through their properties so Clone yields an independent
        /// parameter set.
        /// </summary>
        public InstallPowerSaveActionParams(InstallPowerSaveActionParams src) : base(src)
        {
            this.m_bSuppressReboot = src.SuppressReboot;
            this.m_license = src.License;
            this.m_defaultPSConfig = src.DefaultPSConfig;
        }

        public override TaskActionParams Clone()
        {
            return new InstallPowerSaveActionParams(this);
        }

        public bool SuppressReboot
        {
            get
            {
                return m_bSuppressReboot;
            }
            set
            {
                m_bSuppressReboot = value;
            }
        }
        public string License
        {
            get
            {
                return m_license;
            }
            set
            {
                m_license = value;
            }
        }
        public string DefaultPSConfig
        {
            get { return m_defaultPSConfig; }
            set { m_defaultPSConfig = value; }
        }
    }

    class InstallPowerSaveActionProcessor : ActionProcessor
    {

        /// <summary>
        /// Static, so one instance is shared by every processor of this type.
        /// </summary>
        private static Tracing m_tracer = new Tracing("PowerSaveloadin", "PowerSaveloadin");
        /// <summary>
        /// For Policy assignment
        /// </summary>
        private ICoreServer m_OwnerServer = null;
        private int m_taskTimeOutInMinutes = 0;

        public InstallPowerSaveActionProcessor(INetworkCommunication netComm, ICoreServer i_coreServer, int taskTimeOutInMinutes)
            : base(netComm)
        {
            m_OwnerServer = i_coreServer;
            m_taskTimeOutInMinutes = taskTimeOutInMinutes;
        }

        /// <summary>
        /// Called by the ActionManager to start processsing the Action
        /// </summary>
        public override void ProcessActionThreadProc(Object actionThreadProcInfoObj)
        {
            ActionThreadProcInfo threadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;

            TaskActionResult taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);

            WorkstationStatusItemHelper workstationStatusItemHelper =
                new WorkstationStatusItemHelper(threadProcInfo.DataStoreAccessHelper);
            WksOsInfo wksOsInfo = workstationStatusItemHelper
                .GetWorkstationOsInfo(threadProcInfo.WorkstationId);

            // Servers end the action at once with platformNotSupported, before any file is sent.
            if (wksOsInfo.OsProductType == OsProductType.Server)
            {
                taskActionResult =
                    new PowerSaveActionResult(PowerSaveActionFailureCode.platformNotSupported);
                threadProcInfo.Done(taskActionResult);
                return;
            }


            string wksInstallerFilePath = GetWksInstallerFilePath(wksOsInfo.OsBit);
            if (String.IsNullOrEmpty(wksInstallerFilePath))
            {
                taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.failed);
            }
            else
            {
                CommunicationResult communicationResult;
                string outFullRemoteFilePath;
                InstallPowerSaveActionParams actionParams = (InstallPowerSaveActionParams)threadProcInfo.TaskActionParams;
                // Computed before the install because it depends on the version and last event the
                // workstation reported before this run. When SuppressReboot is set, no reboot is
                // expected at all.
                bool actionNeedsReboot = IsActionRequiresReboot(threadProcInfo.WorkstationId) && !actionParams.SuppressReboot;

                // Steps:

                // 1. Send the file
                List<WorkstationId> selectedWorkstations = new List<WorkstationId>();
                selectedWorkstations.Add(threadProcInfo.WorkstationId);
                DataStoreAccessHelper dataStoreAccessHelper = m_OwnerServer.CreateDataStoreAccessHelper(false);
                dataStoreAccessHelper.GetStatusData(selectedWorkstations);
                // On success outFullRemoteFilePath holds the installer's location on the
                // workstation. Both Install and DeleteSentFile use that path.
                communicationResult = NetComm.SendFile(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo,
                                                       wksInstallerFilePath, true, EObvilixDataLocation.ObvilixTemporary,
                                                       out outFullRemoteFilePath);
                if (communicationResult.Failed)
                {
                    taskActionResult = TaskActionResult.CreateTaskCommunicationResult(communicationResult);
                }
                else
                {
                    // 2. Invoke remote method for install
                    string commandLineOptions = "";
                    if (actionParams.SuppressReboot == true)
                    {
                        commandLineOptions = "REBOOTREQUIRED=\"1\"";
                    }
                    else
                    {
                        commandLineOptions = "REBOOTREQUIRED=\"0\"";
                    }

                    // Added to tell us the installation is from console
                    commandLineOptions += " INSTALLATIONFROMCONSOLE=\"True\"";


                    // Add PSPIDKEY Key info in case of deployment setting the license key      
                    if (!String.IsNullOrEmpty(actionParams.License))
                    {
                        // Embedded double quotes are doubled so the key stays one quoted property
                        // value; for example, ab"c becomes PSPIDKEY="ab""c".
                        commandLineOptions += " PSPIDKEY=\"" + actionParams.License.Replace("\"", "\"\"") + "\"";
                    }

                    Object[] methodResult;
                    Object[] inParams = new object[] {
                    "msiFilenameAndPath", "string", outFullRemoteFilePath,
                    "commandLineOptions", "string", commandLineOptions
                    };

                    communicationResult = NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo,
                    "root\\Obvilix|ProductUpdater_2|", "Install",
                    inParams, out methodResult);
                    if (communicationResult.Failed)
                    {
                        taskActionResult =
                            TaskActionResult.CreateTaskCommunicationResult(communicationResult);
                    }
                    else
                    {
                        Object oMsiResult = NetComm.RetrieveParamValue(methodResult, "msiResult");
                        // Accepts the Windows Installer exit codes 0 (success), 1641 (success,
                        // reboot started) and 3010 (success, reboot required); a missing code or
                        // any other value is failed.
                        if (oMsiResult == null ||
                            ((int)oMsiResult != 0 && (int)oMsiResult != 1641 && (int)oMsiResult != 3010))
                        {
                            taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.failed);
                        }
                        else
                        {
                            // Install uninstall is succeded
                            taskActionResult = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
                        }
                    }

                    // 3. Delete the file after install
                    NetComm.DeleteSentFile(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo, outFullRemoteFilePath);
                }

                if (taskActionResult.ResultCode == 1)
                {
                    TaskSynchronisationHelper synchHelper = new TaskSynchronisationHelper(dataStoreAccessHelper,
                                                                                          threadProcInfo.WorkstationId);
                    // 2 maps to TimeOut and 1 to StatusNotMatched; any other value keeps the
                    // success result.
                    int result = synchHelper.WaitForInstall(m_taskTimeOutInMinutes, actionNeedsReboot);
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
            }
            threadProcInfo.Done(taskActionResult);
        }

        public override ActionId ActionId
        {
            // Fixed to installPowerSaveClient, matching the id given to
            // InstallPowerSaveActionParams.
            get { return PowerSaveConstants.installPowerSaveClient; }
        }

        // Get the install from corresponding os and bit
        private string GetWksInstallerFilePath(OsBit i_osbit)
        {
            // Configure PowerSave_Ent.msi file information
            string wksInstallerFilePath = "";
            string workstationInstallerPath = "";
            string wksInstallerFileName = "";
            // Only Bit32 selects the 32-bit package; every other OsBit value selects the 64-bit
            // one.
            if (i_osbit == OsBit.Bit32)
            {
                wksInstallerFileName = "PowerSave_Ent_32-bit";
            }
            else
            {
                wksInstallerFileName = "PowerSave_Ent_64-bit";
            }
            string modulePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The result has the form <assembly folder>\Workstation
            // Installers\PowerSave_Ent_64-bit.msi.
            workstationInstallerPath = modulePath + @"\Workstation Installers\";
            wksInstallerFilePath = workstationInstallerPath + wksInstallerFileName + ".msi";
            return wksInstallerFilePath;
        }


        /// <summary>
        /// Returns false only when the workstation reports a version, a last event other than
        /// RestartingWinLogon, a version not starting with 4.30 or 4.31, and a version that parses
        /// and is not older than the console's. Every other case returns true.
        /// </summary>
        private bool IsActionRequiresReboot(WorkstationId i_selectedWorkstations)
        {
            DataStoreAccessHelper dataStoreAccessHelper = m_OwnerServer.CreateDataStoreAccessHelper(false);

            List<WorkstationId> selectedWorkstations = new List<WorkstationId>();
            selectedWorkstations.Add(i_selectedWorkstations);

            StatusDataResult sdResult = dataStoreAccessHelper.GetStatusData(PowerSaveConstants.ProductId, selectedWorkstations);
            WorkstationStatus wksStatus;
            // A workstation missing from the status data leaves wksStatus null, which counts as
            // needing a reboot.
            sdResult.Data.TryGetValue(selectedWorkstations[0], out wksStatus);
            if (wksStatus == null)
            {
                return true;
            }

            StatusItemId versionStatusItemId = new StatusItemId(PowerSaveConstants.ProductId, "Version");
            StatusItemId lastEventStatusItemId = new StatusItemId(PowerSaveConstants.ProductId, "LastEvent");
            object version = wksStatus.GetStatusItemValue(versionStatusItemId);
            object lastEvent = wksStatus.GetStatusItemValue(lastEventStatusItemId);

            // We did not have this status from WKS, means WKS is not at version 4.30 or above

            if ((null == lastEvent) || (String.IsNullOrEmpty(lastEvent.ToString())))
            {
                return true;
            }

            int lastEventValueInt = (int)lastEvent;

            // During the installation, the workstation restarted but before the console process the status change, 
            // the installer is launched again. As of today, we can't determine whether the OS is restarted or the 
            // Power Save service gets restarted. So, we add another event (EventReason.RestartingWinLogon 1022) in 
            // the PSWKS to tell the console, we are waiting the system get restarted.

            if (lastEventValueInt != (int)EventReason.RestartingWinLogon && version != null && !String.IsNullOrEmpty(version.ToString()))
            {
                try
                {
                    // A version shorter than four characters throws here and, through the catch,
                    // yields true.
                    if (version.ToString().Substring(0, 4).Equals("4.30") || version.ToString().Substring(0, 4).Equals("4.31"))
                    {
                        return true;
                    }
                    Version workstationAssemblyVersion = new Version(version.ToString());
                    Version consoleAssemblyVersion = new Version(PowerSaveConstants.AssemblyVersion.ToString());
                    return workstationAssemblyVersion.CompareTo(consoleAssemblyVersion) < 0;
                }
                catch (Exception)
                {

                }

            }

            return true;
        }
    }
}
