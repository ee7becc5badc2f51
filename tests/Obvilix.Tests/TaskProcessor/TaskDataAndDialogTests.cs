/*
 * Tests converting task data to and from data-map XML, and the two scheduling dialogs. Parameters
 * and results are written with DataMapSerializer and read back through ActionDataConverter,
 * including data stored in the older BinaryFormatter form under OldActionDataName. The dialog
 * tests build each dialog against an ICoreConsole made with RealProxy. ConsoleProxy answers only
 * the TaskProcessor getter, returning a TaskProcessorProxy that answers only Factory, and every
 * other member returns null. Controls are found by name and set as a user would set them before OK
 * is clicked.
 */
using System;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using System.Xml.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core.Server;
using Obvilix.Server.TaskProcessor;
using Xunit;

namespace Obvilix.Tests.TaskProcessor
{
    public class TaskDataAndDialogTests
    {
        [Fact]
        public void TaskDataRoundTripsThroughTheDataMapXmlTheTaskTablesStore()
        {
            // TestCore.Echo serves only as the action id here; no task runs.
            var data = new TaskActionData(TestCore.Echo);
            data["count"] = 42;
            data["when"] = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);
            data["id"] = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
            // Together these cover int, DateTime, Guid, TimeSpan and a nested map, each compared
            // after the round trip.
            data["wait"] = TimeSpan.FromMinutes(90);
            var nested = new TaskActionLogEntry(0);
            nested["file"] = "setup.exe";
            data["inner"] = nested;
            // A key starting with DetailPrefix becomes a detail entry whose value is split at the
            // semicolon. "tag_target;C:\setup" reads back as display name id tag_target and value
            // C:\setup.
            data[ActionDataConverter.DetailPrefix + "target"] = "tag_target;C:\\setup";
            string xml = new DataMapSerializer(data).ToXmlString();

            // The task name is passed separately. "copy" is what read.TaskName must carry, because
            // the data's own TaskName is never set.
            var read = (TaskActionData)new ActionDataConverter().MakeActionParameters("copy", TestCore.Echo, XElement.Parse(xml));

            Assert.Equal("copy", read.TaskName);
            Assert.Equal(42, read.Get<int>("count"));
            Assert.Equal(data.Get<DateTime>("when"), read.Get<DateTime>("when"));
            Assert.Equal(data.Get<Guid>("id"), read.Get<Guid>("id"));
            Assert.Equal(TimeSpan.FromMinutes(90), read.Get<TimeSpan>("wait"));
            Assert.Equal("setup.exe", read.Get<IActionDataMap>("inner").Get<string>("file"));
            Assert.Equal("tag_target", read.Details["target"].DisplayNameId);
            Assert.Equal("C:\\setup", read.Details["target"].Value);
        }

        [Fact]
        public void ActionResultKeepsItsCodeDataAndFinishTime()
        {
            var entry = new TaskActionLogEntry(7);
            entry["reason"] = "disk full";
            var finished = new DateTime(2024, 1, 2, 3, 4, 5);

            // The start time passed is one minute before the finish time, and only the finish time
            // is expected back in Time.
            var result = (TaskActionLogEntry)new ActionDataConverter().MakeActionResult(7, finished.AddMinutes(-1), finished, XElement.Parse(new DataMapSerializer(entry).ToXmlString()));

            Assert.Equal(7, result.ResultCode);
            Assert.Equal("disk full", result.Get<string>("reason"));
            Assert.Equal(finished, result.Time);
        }

        [Fact]
        public void OldTaskDataIsReadBackOnlyWhenItHoldsTheTypesTaskDataHolds()
        {
            var saved = new TaskActionData(TestCore.Echo) { TaskName = "saved" };
            saved["count"] = 3;

            // saved is a TaskActionData and comes back with its contents. VersionParams is
            // refused, but the refusal still yields a TaskActionData that carries only the task
            // name "copy" given to the converter.
            var read = OldData(saved);
            var refused = OldData(new VersionParams());

            Assert.Equal("saved", read.TaskName);
            Assert.Equal(3, ((TaskActionData)read).Get<int>("count"));
            Assert.Equal("copy", Assert.IsType<TaskActionData>(refused).TaskName);
        }

        /// <summary>
        /// Serializes the object with BinaryFormatter, stores the bytes as Base64 under
        /// OldActionDataName in a fresh data map, and reads that map back through the converter.
        /// </summary>
        static TaskActionParams OldData(object stored)
        {
            var mem = new System.IO.MemoryStream();
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(mem, stored);
            var data = new TaskActionData(TestCore.Echo);
            data[ActionDataConverter.OldActionDataName] = Convert.ToBase64String(mem.ToArray());
            return new ActionDataConverter().MakeActionParameters("copy", TestCore.Echo, XElement.Parse(new DataMapSerializer(data).ToXmlString()));
        }

        /// <summary>
        /// Marked Serializable so BinaryFormatter accepts it. Its Version field is what the test
        /// expects the converter to refuse.
        /// </summary>
        [Serializable]
        class VersionParams : TaskActionParams
        {
            public Version Version = new Version(1, 0);

            public VersionParams() : base(TestCore.Echo) { }

            public override TaskActionParams Clone() { return this; }
        }

        [Fact]
        public void StoredTasksAreReadOnlyFromTheDatabaseAndNoneWhenItCannotBeReached()
        {
            // DatabaseStorage is built without settings. The test expects an empty result, not an
            // exception, when no database can be reached.
            Assert.Empty(new DatabaseStorage().GetDBTasks());
        }

        [Fact]
        public void SchedulingDialogReturnsTheWeeklyTriggerTheUserChose()
        {
            // ConsoleResourceMgr is process-wide and another test may already have initialised it,
            // so it is initialised only once.
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
            // The transparent proxy is typed as ICoreConsole, and every call made on it goes to
            // ConsoleProxy.Invoke.
            var console = (ICoreConsole)new ConsoleProxy().GetTransparentProxy();
            // This is tomorrow at 6:30. Only TimeOfDay is compared, so the date part does not
            // matter.
            var chosen = DateTime.Today.AddDays(1).AddHours(6).AddMinutes(30);
            using (var dialog = new TaskSchedulerDlg(console, "Nightly backup", null))
            {
                // Show is non-modal, so the test keeps running. It also makes the form visible,
                // which PerformClick needs before it will click a button.
                dialog.Show();
                Control<RadioButton>(dialog, "radioButton_Weekly").Checked = true;
                Control<CheckBox>(dialog, "checkMonday").Checked = true;
                Control<CheckBox>(dialog, "checkFriday").Checked = true;
                Control<NumericUpDown>(dialog, "numericWeeksInterval").Value = 2;
                Control<DateTimePicker>(dialog, "weeklyPicker").Value = chosen;
                Control<Button>(dialog, "btnOK").PerformClick();

                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                // Single requires exactly one trigger.
                var trigger = Assert.IsType<WeeklyTrigger>(dialog.GetSchedule().Single());
                // The two checked days combine into one flags value.
                Assert.Equal(DaysOfTheWeek.Monday | DaysOfTheWeek.Friday, trigger.WeekDays);
                Assert.Equal(2, trigger.WeeklyInterval);
                Assert.Equal(chosen.TimeOfDay, trigger.FireTime.TimeOfDay);
            }
        }

        [Fact]
        public void TaskDialogsMonthlyDayOfWeekModeTakesTheFirstWeekdayWhenTheUserKeepsTheDefaultDay()
        {
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
            var console = (ICoreConsole)new ConsoleProxy().GetTransparentProxy();
            var behaviour = new ActionBehaviour();
            using (var dialog = new ScheduledOrImmediateTaskDlg(console, "Monthly report", null, null, ref behaviour))
            {
                dialog.Show();
                Control<RadioButton>(dialog, "radioScheduled").Checked = true;
                Control<RadioButton>(dialog, "radioMonthly").Checked = true;
                // Day-of-week mode is selected but no day is picked. Only January is checked, so
                // the default day stays in place.
                Control<RadioButton>(dialog, "radioDayOfWeek").Checked = true;
                Control<CheckBox>(dialog, "checkJan").Checked = true;
                Control<Button>(dialog, "btnOk").PerformClick();

                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                var trigger = Assert.IsType<MonthlyDayOfTheWeekTrigger>(dialog.GetSchedule().Single());
                // When the default day is kept, WeekDays comes out as Sunday.
                Assert.Equal(DaysOfTheWeek.Sunday, trigger.WeekDays);
            }
        }

        /// <summary>
        /// With searchAll true, Find descends into nested containers. Single throws if the name is
        /// missing or repeated, so a renamed designer control fails the test immediately.
        /// </summary>
        static T Control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// The console the dialog asks for the task processor's factory.
        /// </summary>
        class ConsoleProxy : RealProxy
        {
            /// <summary>
            /// There is one factory per console proxy, and each TaskProcessor read wraps it in a
            /// new TaskProcessorProxy.
            /// </summary>
            readonly TaskFactoryBase m_Factory = new TaskFactoryBase();

            public ConsoleProxy() : base(typeof(ICoreConsole)) { }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                // A property getter arrives as a method call named get_ followed by the property
                // name. Any other call returns null.
                object result = call.MethodName == "get_TaskProcessor" ? new TaskProcessorProxy(m_Factory).GetTransparentProxy() : null;
                // The ReturnMessage carries no out arguments; it hands the result back to the
                // transparent proxy's caller.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        class TaskProcessorProxy : RealProxy
        {
            readonly TaskFactory m_Factory;

            public TaskProcessorProxy(TaskFactory factory) : base(typeof(ITaskProcessor)) { m_Factory = factory; }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                // Only Factory returns something. Every other ITaskProcessor member returns null.
                return new ReturnMessage(call.MethodName == "get_Factory" ? m_Factory : null, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
