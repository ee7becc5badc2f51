/*
 * Drives the power save loadin's action processors without a real server or agent. A remoting
 * proxy stands in for the server and is put into a private field of the loadin. It serves an
 * in-memory status store and a database connection string that no server answers. The fake network
 * layers either record each remote call and fail it, or answer every call with success and no
 * output. Each task is run through the processor that GetActionProcessor returns, with a
 * ThreadInfo that keeps the result passed to Done. Tests then compare the recorded method names
 * and parameter arrays with what each action should send. They also check that some actions send
 * nothing.
 */
extern alias PowerSave;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using PowerSave::Obvilix.Console.MMC;
using Xunit;

namespace Obvilix.Tests.PowerSave
{
    public class ActionsTests
    {
        /// <summary>
        /// The server: an in-memory status store and a reporting database that can't be reached.
        /// </summary>
        private class ServerProxy : RealProxy
        {
            /// <summary>
            /// Created once per proxy, so every processor in a test reads and writes the same
            /// status data.
            /// </summary>
            public readonly DataStoreAccessHelper Store = new ComputedStatusDataStoreAccess(false);

            /// <summary>
            /// The transparent proxy made from this instance implements ICoreServer, and each call
            /// reaches Invoke.
            /// </summary>
            public ServerProxy() : base(typeof(ICoreServer)) { }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                // Calls are told apart only by method name: the helper method returns the store,
                // the property getter returns a connection string to port 1 with a two-second
                // timeout, and every other call returns null.
                object value = call.MethodName == "CreateDataStoreAccessHelper" ? Store
                    : call.MethodName == "get_RDBConnectionString" ? "Data Source=127.0.0.1,1;Connect Timeout=2" : null;
                // Returns the value with no out arguments and the caller's call context.
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        private class FailedResult : CommunicationResult
        {
            public FailedResult(int code) : base(code) { }
            public override CommunicationResult Clone() { return new FailedResult(ResultCode); }
            /// <summary>
            /// Success depends only on the code: zero succeeds and any other code fails.
            /// </summary>
            public override bool Succeeded { get { return ResultCode == 0; } }
            public override bool Failed { get { return ResultCode != 0; } }
            public override string FailureMessage { get { return "unreachable"; } }
        }

        /// <summary>
        /// The agent's side: files arrive; every method call is recorded and then fails as unreachable.
        /// </summary>
        private class RecordingNetComm : INetworkCommunication
        {
            /// <summary>
            /// Each entry is { service name, method name, input parameter array }, in call order.
            /// </summary>
            public readonly List<object[]> Calls = new List<object[]>();

            public CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams)
            {
                Calls.Add(new object[] { serviceName, methodName, inputParams });
                outputParams = null;
                // Code 5 makes every remote call fail after it has been recorded.
                return new FailedResult(5);
            }
            public object RetrieveParamValue(object[] outParams, string sParamName) { return null; }
            public CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFullPathToFile)
            {
                // Backslashes become slashes so GetFileName also finds the name on Unix; for
                // example, a path ending in PowerSave_Ent_64-bit.msi becomes
                // C:\Temp\PowerSave_Ent_64-bit.msi, the value checked in the install call.
                assignedFullPathToFile = @"C:\Temp\" + System.IO.Path.GetFileName(fullPathAndFilenameOfFileToPush.Replace('\\', '/'));
                // Code 0, so the file transfer counts as successful.
                return new FailedResult(0);
            }
            public CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string filepathToDelete) { return new FailedResult(0); }
        }

        /// <summary>
        /// An agent that answers every call but sends no result parameters back.
        /// </summary>
        private class SilentNetComm : INetworkCommunication
        {
            public CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams)
            {
                outputParams = null;
                // Success with no output parameters, so a processor finds no result code in the
                // reply.
                return new FailedResult(0);
            }
            public object RetrieveParamValue(object[] outParams, string sParamName) { return null; }
            public CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFullPathToFile)
            {
                assignedFullPathToFile = null;
                return new FailedResult(0);
            }
            public CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string filepathToDelete) { return new FailedResult(0); }
        }

        /// <summary>
        /// Plain settable properties, except that the store comes from the constructor and there is
        /// no done event.
        /// </summary>
        private class ThreadInfo : ActionThreadProcInfo
        {
            private readonly DataStoreAccessHelper m_store;
            public ThreadInfo(DataStoreAccessHelper store) { m_store = store; }
            public override WorkstationId WorkstationId { get; set; }
            public override TaskActionParams TaskActionParams { get; set; }
            public override ConnectionInfo ConnectionInfo { get; set; }
            public override IWorkstationChannel SecureChannel { get; set; }
            public override IWorkstationChannel UnsecureChannel { get; set; }
            public override bool abortFlag { get; set; }
            public override TaskActionResult ThreadProcResult { get; set; }
            public override AutoResetEvent ThreadDoneEvent { get { return null; } }
            public override DataStoreAccessHelper DataStoreAccessHelper { get { return m_store; } }
            public override bool IsManagedWks { get; set; }
            public override void ReportProgress(TaskActionLogEntry entry) { }
            /// <summary>
            /// Keeps the result so the test can read it after the processor returns.
            /// </summary>
            public override void Done(TaskActionResult result) { ThreadProcResult = result; }
        }

        [Fact]
        public void EachActionGoesToItsProcessorWhichSendsTheWorkstationItsParameters()
        {
            PowerSaveLoadin loadin = new PowerSaveLoadin(CultureInfo.InvariantCulture, false);
            ServerProxy server = new ServerProxy();
            // Writes the private owner-server field of the base Loadin class through reflection,
            // so server calls reach the proxy.
            typeof(Loadin).GetField("m_ownerServer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loadin, server.GetTransparentProxy());
            loadin.ServerConfiguration = new PowerSaveServerConfiguration(true);
            RecordingNetComm netComm = new RecordingNetComm();
            // Initialize receives the recording network layer, and processors send their remote
            // calls through it.
            loadin.Initialize(CultureInfo.InvariantCulture, netComm);

            Dictionary<ActionId, Type> processors = new Dictionary<ActionId, Type> {
                { PowerSaveConstants.setPowerSaveConfig, typeof(ConfigPowerSaveActionProcessor) },
                { PowerSaveConstants.setEnergyConsumptionProfile, typeof(ConfigPowerSaveActionProcessor) },
                { PowerSaveConstants.setPowerPlan, typeof(ConfigPowerSaveActionProcessor) },
                { PowerSaveConstants.installPowerSaveClient, typeof(InstallPowerSaveActionProcessor) },
                { PowerSaveConstants.uninstallPowerSaveClient, typeof(UninstallPowerSaveActionProcessor) },
                { PowerSaveConstants.getPowerSaveLicenseInfo, typeof(ConfigPSLicenseInfoActionProcessor) },
                { PowerSaveConstants.powerSaveEnable, typeof(GenericPowerSaveActionProcessor) },
                { PowerSaveConstants.overrideWindowsPowerOptions, typeof(GenericPowerSaveActionProcessor) },
                { PowerSaveConstants.passwordProtectionEnable, typeof(GenericPowerSaveActionProcessor) },
                { PowerSaveConstants.disableStealthMode, typeof(GenericPowerSaveActionProcessor) },
                { PowerSaveConstants.powerSaveFullReport, typeof(GenerateReportActionProcessor) },
                { PowerSaveConstants.systemReassignPolicy, typeof(ReassignPolicyActionProcessor) },
                { PowerSaveConstants.initializePS, typeof(InitializePowerSaveProcessor) },
                { PowerSaveConstants.sendSavingsSummaryToWorkstation, typeof(UpdateSavingsActionProcessor) } };
            foreach (KeyValuePair<ActionId, Type> entry in processors)
            {
                // IsType requires the exact processor type, not a subclass.
                Assert.IsType(entry.Value, loadin.GetActionProcessor(entry.Key));
            }
            // Console-only actions have no processor.
            Assert.Null(loadin.GetActionProcessor(PowerSaveConstants.newPolicy));

            GenericPowerSaveActionParams password = new GenericPowerSaveActionParams(PowerSaveConstants.passwordProtectionEnable);
            password.OptionalParamString = "s3cret";
            UninstallPowerSaveActionParams uninstall = new UninstallPowerSaveActionParams("Power Save");
            ReassignPolicyActionParams reassign = new ReassignPolicyActionParams(PowerSaveConstants.reassignPolicy);
            reassign.PolicySettingsXml = ObjectToXmlSerializer.SerializeObjectToXML(new Policy { Name = "Office", Id = 7 });
            SetPSLicenseInfoActionParams licence = new SetPSLicenseInfoActionParams();
            licence.LicenseKey = "<license/>";
            // The order here matches the expected list of method names below, one recorded call
            // per task.
            TaskActionParams[] tasks = {
                new GenericPowerSaveActionParams(PowerSaveConstants.powerSaveDisable),
                new GenericPowerSaveActionParams(PowerSaveConstants.overrideWindowsPowerOptions),
                password,
                new GenericPowerSaveActionParams(PowerSaveConstants.enableStealthMode),
                new InstallPowerSaveActionParams(true),
                uninstall, reassign, licence, new GetPowerSaveConfigActionParams() };
            foreach (TaskActionParams task in tasks)
            {
                // A fresh ThreadInfo and workstation for each task, so no result carries over.
                ThreadInfo info = new ThreadInfo(server.Store);
                info.WorkstationId = new WorkstationId(Guid.NewGuid());
                info.TaskActionParams = task;
                loadin.GetActionProcessor(task.ActionId).ProcessActionThreadProc(info);
                // Even though every remote call fails with code 5, each processor ends with a
                // TaskCommunicationResult.
                Assert.IsType<TaskCommunicationResult>(info.ThreadProcResult);
            }

            Assert.Equal(new[] { "SetEnabled", "SetWindowsPowerOptions", "SetPasswordProtection", "SetStealthMode", "Install",
                "UninstallByName", "SetConfig", "SetLicenseInfo", "GetConfig" },
                netComm.Calls.ConvertAll(c => (string)c[1]).ToArray());
            // Parameters come as name, type, value triples; powerSaveDisable sends Enabled =
            // false.
            Assert.Equal(new object[] { "Enabled", "boolean", false }, netComm.Calls[0][2]);
            Assert.Equal(new object[] { "Override", "boolean", true }, netComm.Calls[1][2]);
            // The password action adds the password from OptionalParamString and Upgrade = false
            // to the Enabled triple.
            Assert.Equal(new object[] { "Enabled", "boolean", true, "Password", "string", "s3cret", "Upgrade", "boolean", false }, netComm.Calls[2][2]);
            Assert.Equal(new object[] { "Enabled", "boolean", true }, netComm.Calls[3][2]);
            // The MSI path is the one the SendFile stub assigned, and the options reflect the
            // install parameter passed as true.
            Assert.Equal(new object[] { "msiFilenameAndPath", "string", @"C:\Temp\PowerSave_Ent_64-bit.msi",
                "commandLineOptions", "string", "REBOOTREQUIRED=\"1\" INSTALLATIONFROMCONSOLE=\"True\"" }, netComm.Calls[4][2]);
            Assert.Equal(new object[] { "msiProductName", "string", "Power Save" }, netComm.Calls[5][2]);
            // Element 2 of the SetConfig inputs is the policy value; the policy name serialized
            // above must appear in it.
            Assert.Contains("Office", (string)((object[])netComm.Calls[6][2])[2]);
            Assert.Equal(new object[] { "LicenseInfoXml", "string", "<license/>" }, netComm.Calls[7][2]);

            // A consumption profile alone is kept as the workstation's status, with nothing sent.
            SetPowerSaveConfigActionParams profile = new SetPowerSaveConfigActionParams(PowerSaveConstants.setEnergyConsumptionProfile);
            profile.ConfigXml = "<powersave_configuration><ProductInfo/><energy_consumption_profile id=\"3\"/></powersave_configuration>";
            ThreadInfo profileInfo = new ThreadInfo(server.Store);
            profileInfo.WorkstationId = new WorkstationId(Guid.NewGuid());
            profileInfo.TaskActionParams = profile;
            loadin.GetActionProcessor(profile.ActionId).ProcessActionThreadProc(profileInfo);
            Assert.True(profileInfo.ThreadProcResult.Succeeded);
            // Still nine calls, so the profile action sent nothing to the workstation.
            Assert.Equal(9, netComm.Calls.Count);
            // The stored ConsumptionProfileId is 3, taken from the id attribute in the config XML.
            Assert.Equal(3, server.Store.GetStatusData(new List<WorkstationId> { profileInfo.WorkstationId }).Data[profileInfo.WorkstationId]
                .GetStatusItemValue(new StatusItemId(PowerSaveConstants.ProductId, "ConsumptionProfileId")));

            // Initializing reads the policy from the reporting database first; without it nothing is sent.
            ThreadInfo initialize = new ThreadInfo(server.Store);
            // Reuses the workstation from the profile step; the proxy's connection string points
            // at port 1, where nothing answers.
            initialize.WorkstationId = profileInfo.WorkstationId;
            initialize.TaskActionParams = new InitializePSParams(PowerSaveConstants.initializePS);
            // Mono's SqlClient reports the refused connection as a DbException or, at times, an InvalidOperationException.
            Exception noDatabase = Record.Exception(() =>
                loadin.GetActionProcessor(PowerSaveConstants.initializePS).ProcessActionThreadProc(initialize));
            // The exception text becomes the failure message, so an unexpected exception type can
            // be seen.
            Assert.True(noDatabase is System.Data.Common.DbException || noDatabase is InvalidOperationException, Convert.ToString(noDatabase));
            // A workstation without a policy gets no savings summary.
            ThreadInfo savings = new ThreadInfo(server.Store);
            // The same workstation again, which has no policy stored.
            savings.WorkstationId = profileInfo.WorkstationId;
            savings.TaskActionParams = new UpdateSavingsActionParams(PowerSaveConstants.sendSavingsSummaryToWorkstation);
            loadin.GetActionProcessor(PowerSaveConstants.sendSavingsSummaryToWorkstation).ProcessActionThreadProc(savings);
            Assert.True(savings.ThreadProcResult.Succeeded);
            // Still nine calls: the savings step sent nothing.
            Assert.Equal(9, netComm.Calls.Count);
        }

        [Fact]
        public void ASetConfigReplyWithoutAResultCodeEndsTheTaskAsFailed()
        {
            PowerSaveLoadin loadin = new PowerSaveLoadin(CultureInfo.InvariantCulture, false);
            ServerProxy server = new ServerProxy();
            typeof(Loadin).GetField("m_ownerServer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loadin, server.GetTransparentProxy());
            loadin.ServerConfiguration = new PowerSaveServerConfiguration(true);
            // Same setup as above, but every remote call succeeds and returns no output.
            loadin.Initialize(CultureInfo.InvariantCulture, new SilentNetComm());

            SetPowerSaveConfigActionParams config = new SetPowerSaveConfigActionParams(PowerSaveConstants.setPowerSaveConfig);
            // The config XML includes a Policy element, so the processor sends SetConfig and reads
            // a result code from the reply.
            config.ConfigXml = "<powersave_configuration><ProductInfo/><Policy/></powersave_configuration>";
            ThreadInfo info = new ThreadInfo(server.Store);
            info.WorkstationId = new WorkstationId(Guid.NewGuid());
            info.TaskActionParams = config;
            loadin.GetActionProcessor(config.ActionId).ProcessActionThreadProc(info);

            // With no output parameters there is no result code, so the task ends as failed even
            // though the call itself succeeded.
            Assert.False(info.ThreadProcResult.Succeeded);
        }
    }
}
