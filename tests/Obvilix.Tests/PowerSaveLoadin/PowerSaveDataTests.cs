/*
 * Tests for PowerSave data: the default configuration resource, the licence dialog's retrieve step
 * and a policy's trip through the plan XML. TestTaskFactory and TestTaskProcessor let a test run a
 * task without a server. The processor keeps each enqueued task and the last subscriber, so a test
 * can fill in a task's result and raise its finished event itself. The constructor loads the
 * PowerSave resources, and xUnit runs it before every test, so each test can look up its strings
 * and objects.
 */
extern alias PowerSave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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
        /// Names each workstation by its id's string and ignores the action behaviour it is given.
        /// </summary>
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
                // Forwards to the three-argument CreateTask, so the behaviour argument has no
                // effect on the task.
                return CreateTask(configuration, workstations, tense);
            }
        }

        /// <summary>
        /// Keeps the tasks enqueued; a task's status is its own workstation list.
        /// </summary>
        private class TestTaskProcessor : ITaskProcessor
        {
            /// <summary>
            /// Holds tasks in the order EnqueueTask received them; the licence test expects exactly
            /// one.
            /// </summary>
            public readonly List<Task> Enqueued = new List<Task>();
            /// <summary>
            /// Only the most recent subscriber is kept, whatever task id or event type it
            /// subscribed with.
            /// </summary>
            public ITaskEventSubscriber Subscriber;

            /// <summary>
            /// Each read returns a new factory, so no state is shared between task creations.
            /// </summary>
            public TaskFactory Factory { get { return new TestTaskFactory(); } }
            public void EnqueueTask(Task task) { Enqueued.Add(task); }
            public void DeleteTask(TaskId tid) { }
            public IEnumerable<TaskStatus> GetTaskStatus() { return null; }
            public IEnumerable<TaskStatus> GetTaskStatus(WorkstationId workstation) { return null; }
            public IEnumerable<TaskStatus> GetTaskStatus(ActionId action) { return null; }
            public TaskStatus GetTaskStatus(TaskId tid) { return null; }
            /// <summary>
            /// Looks the task up by id in Enqueued and returns that task's own workstation list,
            /// which carries the ActionResult a test set on it.
            /// </summary>
            public TaskWorkstations GetTaskWorkstationsStatus(TaskId tid) { return Enqueued.Find(t => t.Id.Equals(tid)).Workstations; }
            public void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber) { Subscriber = subscriber; }
            public void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber) { }
        }

        public PowerSaveDataTests()
        {
            // Resource lookups in these tests resolve against this base name in the assembly that
            // defines Policy.
            PowerSaveResourceMgr.Initialize("Obvilix.Console.MMC.PowerSaveResources", typeof(Policy).Assembly);
        }

        [Fact]
        public void DefaultConfigurationHoldsTheDefaultPolicyAndTheVersionTheServerStamps()
        {
            // The resource is an XML string; it is used twice, once deserialized and once parsed
            // as raw XML.
            string xml = (string)PowerSaveResourceMgr.GetObject("DefaultPsConfig");

            // Only the Policy part of the deserialized settings is checked here.
            Policy policy = ObjectToXmlSerializer.DeserializeXMLToObject<PowerSaveConfigSettings>(xml).Policy;
            Assert.Equal("Default", policy.Name);
            // The notes the server replaces with their localized names.
            Assert.Equal(new[] { "Work Day", "Evening", "Maintenance" }, policy.PowerSchedules.ConvertAll(e => e.Note).ToArray());
            Assert.Single(policy.EnergyCosts);
            // The Version attribute is checked on the raw document rather than on the deserialized
            // object.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // If the root has no ProductInfo child, SelectSingleNode returns null and this line
            // throws instead of failing the assertion.
            Assert.NotNull(doc.DocumentElement.SelectSingleNode("ProductInfo").Attributes["Version"]);
        }

        [Fact]
        public void LicenceRetrieveRunsATaskAndShowsItsResult()
        {
            TestTaskProcessor taskProcessor = new TestTaskProcessor();
            // The dialog is built with a null argument, and disposing it ends the test.
            using (PowerSaveLicenseDlg dlg = new PowerSaveLicenseDlg(null))
            {
                dlg.SetTaskProcessor(taskProcessor);
                // The one workstation is named PC-01, and the status message checked below must
                // contain that name.
                dlg.SelectedWorkstations = new TaskWorkstations(new[] { new WorkstationInfo(new WorkstationId(), "PC-01") });
                // Apply starts disabled so that the later assertion shows the finished event
                // turned it on.
                dlg.ApplyEnabled = false;

                dlg.HandleRetrieveAction();

                Task task = Assert.Single(taskProcessor.Enqueued);
                Assert.IsType<GetPSLicenseInfoActionParams>(task.Configuration);
                // Retrieve stays disabled while the task is outstanding.
                Assert.False(dlg.RetrieveEnabled);

                // The result goes on the task's first and only workstation, with no_failure as its
                // code.
                task.Workstations.All[0].ActionResult = new GetPSLicenseInfoActionResult(PowerSaveActionFailureCode.no_failure);
                // The finished event is raised synchronously through the subscriber the dialog
                // registered, so the assertions below see its effects at once.
                taskProcessor.Subscriber.OnTaskEvent(task.Id, task, ETaskEventType.taskFinished);

                // With "PC-01" formatted into the localized template, the status message names the
                // workstation.
                Assert.Equal(string.Format(PowerSaveResourceMgr.GetString("tag_pc_StatusMsgRetrievedLicenseInfoFor"), "PC-01"), dlg.StatusMessage);
                Assert.True(dlg.ApplyEnabled);
                Assert.True(dlg.RetrieveEnabled);
            }
        }

        [Fact]
        public void APolicyWithTwoProgramGroupsKeepsBothThroughItsPlansXml()
        {
            PowerSaveServerConfiguration saved = new PowerSaveServerConfiguration();
            CPowerPolicy policy = new CPowerPolicy();
            policy.PowerPolicyName = "Office";
            foreach (string name in new[] { "Editors", "Viewers" })
            {
                // Both groups are created with true as the second argument, and each gets one
                // program.
                ProgramGroup group = new ProgramGroup(name, true);
                // The program name is the group name lowercased plus .exe, e.g. "Editors" gives
                // "editors.exe".
                group.Programs.Add(new ProgramEnabled(name.ToLower() + ".exe", true));
                policy.InactivityDefinition.ProgramGroupsDef.AddProgramGroup(group);
            }
            saved.PowerPolicyNameToValue.Add(policy.PowerPolicyName, policy);
            CPowerPlan plan = new CPowerPlan();
            plan.PowerPlanName = "Week";
            // The event refers to the policy only by its name, "Office"; restoring the plan
            // section is expected to bring the policy back.
            plan.AddScheduleEvent(new ScheduleEvent { StartTime = "08:00 AM", WeekDays = "1", PolicyName = "Office" });
            saved.AddPowerPlan(plan);
            StringBuilder xml = new StringBuilder();
            // Fragment conformance lets the writer take the section without a single document
            // root.
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                saved.WritePowerPlanSection(writer, "Week");
            }

            PowerSaveServerConfiguration restored = new PowerSaveServerConfiguration();
            // A null plan is passed by reference for the import argument.
            CPowerPlan noImport = null;
            // The reader also uses fragment conformance, and it skips whitespace so the written
            // layout does not matter.
            using (XmlReader reader = XmlReader.Create(new StringReader(xml.ToString()), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, IgnoreWhitespace = true }))
            {
                restored.ReadPowerPlansFromXml(reader, ref noImport);
            }

            CPowerPolicy read;
            Assert.True(restored.TryGetPowerPolicyFormName("Office", out read));
            List<ProgramGroup> groups = read.InactivityDefinition.ProgramGroupsDef.GetVector();
            // The groups must come back in the order they were added, each with its one program.
            Assert.Equal(new[] { "Editors", "Viewers" }, groups.Select(g => g.GroupName).ToArray());
            Assert.Equal(new[] { "editors.exe", "viewers.exe" }, groups.Select(g => g.Programs.Single().ProgramName).ToArray());
        }
    }
}
