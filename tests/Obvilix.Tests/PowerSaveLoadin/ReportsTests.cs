/*
 * Runs PowerSave reports end to end through a real MultiServerConsole built over a window. A
 * recording host acts as the connected server and forwards report and window calls to that
 * console. The loadin is found through the loadin XML files and initialized with that client.
 * Report work finishes on other threads, so tests poll with SpinWait for up to 30 seconds. Dialogs
 * are driven by reflection on their private controls, or by a WinForms timer that hands each open
 * form to a closer while a modal loop pumps messages. Each test restores the data folder when it
 * ends.
 */
extern alias PowerSave;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Core.Console;
using PowerSave::Obvilix.Console.MMC;
using Xunit;
using ReportInfo = Obvilix.Console.SDK.ReportInfo;
using Timer = System.Windows.Forms.Timer;

namespace Obvilix.Tests.PowerSave
{
    public class ReportsTests
    {
        public ReportsTests()
        {
            PowerSaveResourceMgr.Initialize("Obvilix.Console.MMC.PowerSaveResources", typeof(Policy).Assembly);
            // Core resources are initialized only once; the PowerSave resources are loaded again
            // for every test.
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
        }

        /// <summary>
        /// Looks for a field, then a property, then a method with the name, and returns the first
        /// found, invoking a method with args. A name that is none of these makes GetMethod return
        /// null, so the call throws.
        /// </summary>
        private static object Member(object owner, string name, params object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            FieldInfo field = owner.GetType().GetField(name, flags);
            if (field != null) return field.GetValue(owner);
            PropertyInfo property = owner.GetType().GetProperty(name, flags);
            if (property != null) return property.GetValue(owner);
            return owner.GetType().GetMethod(name, flags).Invoke(owner, args);
        }

        /// <summary>
        /// A user's click on the day in the calendar.
        /// </summary>
        private static void ClickDay(Pabo.Calendar.MonthCalendar calendar, DateTime day)
        {
            // The cell index counts days from the first date on the grid. For example, a grid
            // starting 3 days before the 1st gives index 3 for the 1st.
            int index = (day - (DateTime)Member(calendar, "GridStart")).Days;
            Rectangle box = (Rectangle)Member(calendar, "DayRect", index);
            // A single left mouse-down at the cell's centre; a cell at (10, 20) sized 30×16 is
            // clicked at (25, 28).
            Member(calendar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, box.X + box.Width / 2, box.Y + box.Height / 2, 0));
        }

        /// <summary>
        /// The console host over a window, and the connected server played by a recording host
        /// that, as the console's server client does, hands the report and window calls on to it.
        /// </summary>
        private static ICoreConsole ConnectedClient(MultiServerConsole console, out PsHost server)
        {
            // Only these calls reach the console; every other call the server host cannot answer
            // from its Values gets null.
            string[] hostCalls = { "get_ReportManager", "get_CurrentReports", "BeginNewReport", "FinalizeReport", "ReportCancelledSubscribe",
                "ReportCancelledUnsubscribe", "ShowMessageBox", "ShowDialog", "GetConsoleScopeNode", "SelectScopeNode" };
            ICoreConsole client = PsHost.Of<ICoreConsole>(out server);
            server.Values["ServerId"] = new ServerId();
            // The recorded interface method is invoked on the console with the same arguments.
            server.Answer = call => hostCalls.Contains(call.MethodName) ? call.MethodBase.Invoke(console, call.Args) : null;
            return client;
        }

        private static Loadin PowerSave(ICoreConsole client)
        {
            // Single throws unless exactly one parsed loadin has a DLL path ending in
            // PowerSaveLoadin.dll.
            LoadinInfo info = LoadinInfoManager.ParseLoadinXmlFiles(null)
                .Single(i => i.LoadinDllPath != null && i.LoadinDllPath.EndsWith("PowerSaveLoadin.dll"));
            // The loadin object is created only after the DLL's info has been extracted, and it is
            // initialized with the client before its configuration is set.
            info.ExtractLoadinInfoFromDll();
            Loadin loadin = info.CreateLoadinObject(CultureInfo.InvariantCulture, false);
            loadin.Initialize(client);
            // The configuration the server client gives its loadins on connecting.
            loadin.ServerConfiguration = new PowerSaveServerConfiguration(true);
            return loadin;
        }

        private static MultiServerConsole StartConsole()
        {
            Control window = new Control();
            // The window's handle is created before the console is built over it.
            window.CreateControl();
            return new MultiServerConsole(window);
        }

        /// <summary>
        /// Runs the action while a timer hands each window it opens to the closer.
        /// </summary>
        private static void WithWindows(Action<Form> closer, Action action)
        {
            // A WinForms timer ticks only while messages are pumped on this thread, for example
            // inside a modal dialog's loop.
            Timer timer = new Timer { Interval = 100 };
            // The open forms are copied first because the closer may close forms, which changes
            // Application.OpenForms while it is being enumerated.
            timer.Tick += (s, a) => Application.OpenForms.Cast<Form>().ToList().ForEach(closer);
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Stopped in finally, so no later tick closes windows for another step.
                timer.Stop();
            }
        }

        private static string Html(MultiServerConsole console, ReportInfo report)
        {
            // Extracts the stored report into a temp directory and reads its base HTML file from
            // there.
            ReportInfo extracted = ((ReportManager)console.ReportManager).ExtractReport(report.ReportId);
            return File.ReadAllText(Path.Combine(extracted.TempDir, report.BaseHtmlFilename));
        }

        [Fact]
        public void NewReportDialogHandsOnTheChosenTypeAndDateRange()
        {
            ReportGenerationArgs args = new ReportGenerationArgs();
            // The range runs from the first of the current month to today.
            DateTime today = DateTime.Today, first = new DateTime(today.Year, today.Month, 1);
            // args is passed by reference and starts as a full operation report.
            using (NewReportDialog dialog = new NewReportDialog(new List<ReportInfo>(), PSReportType.fullOperation, ref args, new List<ConsoleGroupInfo>()))
            {
                // The dialog is shown so that its controls exist before they are set and clicked.
                dialog.Show();
                ((ComboBox)Member(dialog, "cmbReportType")).SelectedValue = "SavingByPowerPlan";
                ClickDay((Pabo.Calendar.MonthCalendar)Member(dialog, "calenderFrom"), first);
                ClickDay((Pabo.Calendar.MonthCalendar)Member(dialog, "calenderTo"), today);

                ((Button)Member(dialog, "btnOK")).PerformClick();

                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            // Choosing "SavingByPowerPlan" yields the customPolicy report type.
            Assert.Equal(PSCustomReportType.customPolicy, args.m_ePSCustomReportType);
            Assert.Equal(first, args.m_dtFrom);
            // Only the date of the end bound is compared, so a time of day on it is allowed.
            Assert.Equal(today, args.m_dtTo.Date);
            Assert.EndsWith(PowerSaveResourceMgr.GetString("tag_nrd_FullOperation"), args.m_reportName);
        }

        [Fact]
        public void ConfigurationSettingsReportIsCheckedInAndSelectedUnderTheReportsNodeAndTheDaysSecondIsNumbered()
        {
            // The data folder is restored when this block ends.
            using (new DataFolder())
            {
                MultiServerConsole console = StartConsole();
                PsHost server;
                ICoreConsole client = ConnectedClient(console, out server);
                server.Values["CreateDataStoreAccessHelper"] = new ComputedStatusDataStoreAccess(false);
                Loadin loadin = PowerSave(client);
                List<WorkstationInfo> selection = new List<WorkstationInfo> {
                    new WorkstationInfo(new WorkstationId(), "PC-01"), new WorkstationInfo(new WorkstationId(), "PC-02") };

                loadin.GenerateReport(PowerSaveConstants.powerSaveConfigSettingsReport, selection);

                // Generation finishes on another thread; the test waits up to 30000 ms for a scope
                // node to be selected.
                Assert.True(SpinWait.SpinUntil(() => console.SelectedScopeNode != null, 30000), "no report was selected");
                // The second argument of BeginNewReport is the report's info.
                ReportInfo report = (ReportInfo)server.CallsTo("BeginNewReport").Single().Args[1];
                Assert.Equal(report.DisplayName, console.SelectedScopeNode.DisplayName);
                Assert.Equal("Reports", console.SelectedScopeNode.ScopeNodeParent.DisplayName);
                Assert.EndsWith(PowerSaveResourceMgr.GetString("tag_wlv_ConfigurationSettingsReport"), report.DisplayName);
                Assert.Equal(EReportState.ReportStateCheckIn, report.ReportState);
                Assert.Contains("<html", Html(console, report));

                // The day's second configuration report takes the next free name.
                loadin.GenerateReport(PowerSaveConstants.powerSaveConfigSettingsReport, selection);
                // The wait ends once a node with another name is selected, that is, the second
                // report.
                Assert.True(SpinWait.SpinUntil(() => console.SelectedScopeNode.DisplayName != report.DisplayName, 30000), "no second report was selected");
                // A second report on the same day is named after the first with " (1)" appended,
                // e.g. "X" then "X (1)".
                Assert.Equal(report.DisplayName + " (1)", ((ReportInfo)server.CallsTo("BeginNewReport")[1].Args[1]).DisplayName);
            }
        }

        [Fact]
        public void SavingsReportForTwoWorkstationsIsCheckedInWithBothAndAnEmptySelectionIsRefused()
        {
            using (new DataFolder())
            {
                MultiServerConsole console = StartConsole();
                PsHost server, groups;
                ICoreConsole client = ConnectedClient(console, out server);
                server.Values["GroupsManager"] = PsHost.Of<IWorkstationGroupsManager>(out groups);
                // The groups manager reports no groups.
                groups.Values["GetAllGroups"] = new List<GroupId>();
                // Every report task will answer with rows for PC-01 and PC-02.
                ReportTasks tasks = new ReportTasks("PC-01", "PC-02");
                server.Values["TaskProcessor"] = tasks;
                Loadin loadin = PowerSave(client);
                List<WorkstationInfo> selection = new List<WorkstationInfo> {
                    new WorkstationInfo(new WorkstationId(), "PC-01"), new WorkstationInfo(new WorkstationId(), "PC-02") };

                // The timer clicks OK on the new report dialog and leaves other windows open.
                WithWindows(form => { if (form is NewReportDialog) ((Button)Member(form, "btnOK")).PerformClick(); },
                    () => loadin.GenerateReport(PowerSaveConstants.powerSaveFullReport, selection));

                Assert.True(SpinWait.SpinUntil(() => server.CallsTo("FinalizeReport").Count > 0, 30000), "the report was not finalized");
                // The first argument of the first FinalizeReport call is the report id, which the
                // console's report manager resolves to the stored info.
                ReportInfo report = ((ReportManager)console.ReportManager).GetReportInfo((ReportId)server.CallsTo("FinalizeReport")[0].Args[0]);
                Assert.Equal(EReportState.ReportStateCheckIn, report.ReportState);
                // The report task is created for the first selected workstation only. Both names
                // still reach the HTML because the task's result carries both rows.
                Assert.Equal(selection.Take(1).Select(w => w.Id), tasks.RunOn);
                string html = Html(console, report);
                Assert.Contains("PC-01", html);
                Assert.Contains("PC-02", html);

                // No workstation selected: the code's message, and no report.
                WithWindows(form => form.Close(), () => loadin.GenerateReport(PowerSaveConstants.powerSaveFullReport, new List<WorkstationInfo>()));
                // Exactly one message box was shown, with the no-workstation text as its first
                // argument.
                Assert.Equal(PowerSaveResourceMgr.GetString("tag_NoWorkstationReportingError"), server.CallsTo("ShowMessageBox").Single().Args[0]);
                // Still only the first report's BeginNewReport call: the empty selection started
                // no report.
                Assert.Single(server.CallsTo("BeginNewReport"));
            }
        }

        /// <summary>
        /// The server's task processor: a report task ends at once with the savings of the named
        /// workstations, as the server's report action would read them from its database.
        /// </summary>
        private class ReportTasks : TaskFactory, ITaskProcessor
        {
            private readonly string[] m_names;
            private Task m_task;
            private ITaskEventSubscriber m_subscriber;
            /// <summary>
            /// Collects the ids of every CreateTaskWorkstations call, in order.
            /// </summary>
            public List<WorkstationId> RunOn = new List<WorkstationId>();

            public ReportTasks(params string[] names) { m_names = names; }

            public TaskFactory Factory => this;
            public override TaskWorkstations CreateTaskWorkstations(IEnumerable<WorkstationId> workstations)
            {
                RunOn.AddRange(workstations);
                return new TaskWorkstations(workstations.Select(id => new WorkstationInfo(id, id.ToString())));
            }
            public override Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense, ActionBehaviour behaviour) => CreateTask(configuration, workstations, tense);
            public void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber) { m_subscriber = subscriber; }
            public void EnqueueTask(Task task)
            {
                m_task = task;
                GenerateReportActionResult result = new GenerateReportActionResult(PowerSaveActionFailureCode.no_failure);
                // One row per configured name, with only the workstation name filled in.
                result.ReportDataItems = m_names.Select(n => new ReportData { wksName = n }).ToList();
                task.Workstations.All[0].ActionResult = result;
                ThreadPool.QueueUserWorkItem(s => m_subscriber.OnTaskEvent(task.Id, task, ETaskEventType.taskFinished));
            }
            public TaskWorkstations GetTaskWorkstationsStatus(TaskId tid) => m_task.Workstations;
            public void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber) { }
            public void DeleteTask(TaskId tid) { }
            public IEnumerable<TaskStatus> GetTaskStatus() => null;
            public IEnumerable<TaskStatus> GetTaskStatus(WorkstationId workstation) => null;
            public IEnumerable<TaskStatus> GetTaskStatus(ActionId action) => null;
            public TaskStatus GetTaskStatus(TaskId tid) => null;
        }

        [Theory]
        [InlineData(PSReportType.auditOnly, "<powersavereport", "Audit Only Report:")]
        [InlineData(PSReportType.systemActivity, "<systemactivity", "System activity from")]
        public void EachReportTypeIsFiledAsXmlAndTheHtmlOfItsTransform(PSReportType type, string xmlMark, string htmlMark)
        {
            using (new DataFolder())
            {
                MultiServerConsole console = StartConsole();
                PsHost server;
                ICoreConsole client = ConnectedClient(console, out server);
                server.Values["GetServerLoadinConfiguration"] = new PowerSaveServerConfiguration(true);
                ReportGenerationArgs args = new ReportGenerationArgs();
                args.m_psReportType = type;
                // The report is named "Week 12" and stored in the Reporting repository.
                args.m_reportInfo = new ReportInfo(PowerSaveConstants.ProductId, new VersionNumber(PowerSaveConstants.AssemblyVersion), true, "Week 12", "", RepositoryLocation.Reporting);
                // The report is created in the manager by reference before BeginNewReport gives it
                // its id.
                client.ReportManager.CreateReport(ref args.m_reportInfo);
                args.m_reportId = client.BeginNewReport("Week 12", args.m_reportInfo, "", "");

                // The handler gets no workstations by server and an empty list.
                new ServerBasedReportHandler(client, null, args, new Dictionary<string, List<WorkstationId>>(), new List<string>()).StartReportGeneration();

                Assert.True(SpinWait.SpinUntil(() => server.CallsTo("FinalizeReport").Count > 0, 30000), "the report was not finalized");
                Assert.Equal(EReportState.ReportStateCheckIn, args.m_reportInfo.ReportState);
                // The base HTML file name is the display name plus .htm, so "Week 12" gives "Week
                // 12.htm".
                Assert.Equal("Week 12.htm", args.m_reportInfo.BaseHtmlFilename);
                ReportInfo extracted = ((ReportManager)console.ReportManager).ExtractReport(args.m_reportId);
                // The XML is filed next to the HTML under the same name with .xml.
                Assert.Contains(xmlMark, File.ReadAllText(Path.Combine(extracted.TempDir, "Week 12.xml")));
                Assert.Contains(htmlMark, File.ReadAllText(Path.Combine(extracted.TempDir, "Week 12.htm")));
            }
        }
    }
}
