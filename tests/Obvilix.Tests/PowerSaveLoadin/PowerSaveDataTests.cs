extern alias PowerSave;
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Xml;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using PowerSave::Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests.PowerSave
{
    public class PowerSaveDataTests
    {
        /// <summary>
        /// An interface whose calls are recorded by method name, answering from the values given.
        /// </summary>
        private class RecordingProxy : RealProxy
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly List<IMethodCallMessage> Calls = new List<IMethodCallMessage>();

            public RecordingProxy(Type type) : base(type) { }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                lock (Calls)
                {
                    Calls.Add(call);
                }
                object value;
                Values.TryGetValue(call.MethodName.Replace("get_", ""), out value);
                return new ReturnMessage(value, call.Args, call.ArgCount, call.LogicalCallContext, call);
            }
        }

        private class TestTaskFactory : TaskFactory
        {
            public override TaskWorkstations CreateTaskWorkstations(IEnumerable<WorkstationId> workstations)
            {
                List<WorkstationInfo> infos = new List<WorkstationInfo>();
                foreach (WorkstationId id in workstations)
                {
                    infos.Add(new WorkstationInfo(id, id.ToString()));
                }
                return new TaskWorkstations(infos);
            }

            public override Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense, ActionBehaviour taskActionBehaviour)
            {
                return CreateTask(configuration, workstations, tense);
            }
        }

        /// <summary>
        /// Keeps the tasks enqueued; a task's status is its own workstation list.
        /// </summary>
        private class TestTaskProcessor : ITaskProcessor
        {
            public readonly List<Task> Enqueued = new List<Task>();
            public ITaskEventSubscriber Subscriber;

            public TaskFactory Factory { get { return new TestTaskFactory(); } }
            public void EnqueueTask(Task task) { Enqueued.Add(task); }
            public void DeleteTask(TaskId tid) { }
            public IEnumerable<TaskStatus> GetTaskStatus() { return null; }
            public IEnumerable<TaskStatus> GetTaskStatus(WorkstationId workstation) { return null; }
            public IEnumerable<TaskStatus> GetTaskStatus(ActionId action) { return null; }
            public TaskStatus GetTaskStatus(TaskId tid) { return null; }
            public TaskWorkstations GetTaskWorkstationsStatus(TaskId tid) { return Enqueued.Find(t => t.Id.Equals(tid)).Workstations; }
            public void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber) { Subscriber = subscriber; }
            public void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber) { }
        }

        public PowerSaveDataTests()
        {
            PowerSaveResourceMgr.Initialize("Obvilix.Console.MMC.PowerSaveResources", typeof(Policy).Assembly);
        }

        [Fact]
        public void DefaultConfigurationHoldsTheDefaultPolicyAndTheVersionTheServerStamps()
        {
            string xml = (string)PowerSaveResourceMgr.GetObject("DefaultPsConfig");

            Policy policy = ObjectToXmlSerializer.DeserializeXMLToObject<PowerSaveConfigSettings>(xml).Policy;
            Assert.Equal("Default", policy.Name);
            // The notes the server replaces with their localized names.
            Assert.Equal(new[] { "Work Day", "Evening", "Maintenance" }, policy.PowerSchedules.ConvertAll(e => e.Note).ToArray());
            Assert.Single(policy.EnergyCosts);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            Assert.NotNull(doc.DocumentElement.SelectSingleNode("ProductInfo").Attributes["Version"]);
        }

        [Fact]
        public void LicenceRetrieveRunsATaskAndShowsItsResult()
        {
            TestTaskProcessor taskProcessor = new TestTaskProcessor();
            using (PowerSaveLicenseDlg dlg = new PowerSaveLicenseDlg(null))
            {
                dlg.SetTaskProcessor(taskProcessor);
                dlg.SelectedWorkstations = new TaskWorkstations(new[] { new WorkstationInfo(new WorkstationId(), "PC-01") });
                dlg.ApplyEnabled = false;

                dlg.HandleRetrieveAction();

                Task task = Assert.Single(taskProcessor.Enqueued);
                Assert.IsType<GetPSLicenseInfoActionParams>(task.Configuration);
                Assert.False(dlg.RetrieveEnabled);

                task.Workstations.All[0].ActionResult = new GetPSLicenseInfoActionResult(PowerSaveActionFailureCode.no_failure);
                taskProcessor.Subscriber.OnTaskEvent(task.Id, task, ETaskEventType.taskFinished);

                Assert.Equal(string.Format(PowerSaveResourceMgr.GetString("tag_pc_StatusMsgRetrievedLicenseInfoFor"), "PC-01"), dlg.StatusMessage);
                Assert.True(dlg.ApplyEnabled);
                Assert.True(dlg.RetrieveEnabled);
            }
        }

        [Fact]
        public void SavingsReportIsFiledAsXmlAndHtmlThroughItsTransform()
        {
            // Writes the report transforms where the console reads them, as the loadin does.
            PowerSaveServerConfiguration configuration = new PowerSaveServerConfiguration(true);
            RecordingProxy reportManager = new RecordingProxy(typeof(IReportManager));
            RecordingProxy console = new RecordingProxy(typeof(ICoreConsole));
            console.Values["GetServerLoadinConfiguration"] = configuration;
            console.Values["ReportManager"] = reportManager.GetTransparentProxy();
            ReportGenerationArgs args = new ReportGenerationArgs();
            args.m_psReportType = PSReportType.fullOperation;
            args.m_reportId = new ReportId();
            args.m_reportInfo = new ReportInfo();
            args.m_reportInfo.DisplayName = "Savings March";

            new ServerBasedReportHandler((ICoreConsole)console.GetTransparentProxy(), null, args,
                new Dictionary<string, List<WorkstationId>>(), new List<string>()).StartReportGeneration();

            for (int i = 0; i < 100 && !console.Calls.Exists(c => c.MethodName == "FinalizeReport"); i++)
            {
                Thread.Sleep(100);
            }
            List<IMethodCallMessage> files = reportManager.Calls.FindAll(c => c.MethodName == "AddFileContents");
            Assert.Equal(2, files.Count);
            Assert.Contains("<powersavereport title=\"Savings March\"", (string)files[0].Args[1]);
            Assert.Contains("Full Operation Report", (string)files[1].Args[1]);
            Assert.Equal(@"\Savings March.htm", files[1].Args[2]);
        }
    }
}
