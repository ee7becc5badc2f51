/*
 * Checks that the server report handler turns a finished report task into HTML from the transform
 * for its report type. Recording hosts supply the console, report manager and task processor. The
 * test starts generation, takes the task that was enqueued and attaches a result for two
 * workstations. It then raises the finished event and reads the HTML that went to the report
 * manager. Each test restores the data folder in Dispose.
 */
extern alias PowerSave;
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using PowerSave::Obvilix.Console.MMC;
using Xunit;

namespace Obvilix.Tests.PowerSave
{
    public class ReportTransformsTests : IDisposable
    {
        // The configuration writes the report transforms into the data folder, put back as it was.
        private readonly DataFolder m_DataFolder = new DataFolder();

        /// <summary>
        /// Gives every workstation the name PC-01, whatever its id.
        /// </summary>
        private class Factory : TaskFactory
        {
            public override TaskWorkstations CreateTaskWorkstations(IEnumerable<WorkstationId> workstations)
            {
                List<WorkstationInfo> infos = new List<WorkstationInfo>();
                foreach (WorkstationId id in workstations) infos.Add(new WorkstationInfo(id, "PC-01"));
                return new TaskWorkstations(infos);
            }

            public override Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense, ActionBehaviour behaviour)
            {
                return CreateTask(configuration, workstations, tense);
            }
        }

        public ReportTransformsTests()
        {
            PowerSaveResourceMgr.Initialize("Obvilix.Console.MMC.PowerSaveResources", typeof(Policy).Assembly);
        }

        public void Dispose()
        {
            m_DataFolder.Dispose();
        }

        /// <summary>
        /// Builds the report row of one workstation with its saved kWh.
        /// </summary>
        private static ReportData Workstation(string name, double kWh)
        {
            ReportData data = new ReportData();
            data.wksName = name;
            data.energySavedInKWHUnits = kWh;
            return data;
        }

        [Theory]
        [InlineData(PSReportType.summaryFull, "Full Operation Summary Report", "3.50")]
        [InlineData(PSReportType.detailedAudit, "Audit Mode Detailed Report", "PC-02")]
        public void SummaryAndDetailedReportsShowTheirDataInTheHtmlOfTheirTransform(PSReportType type, string heading, string data)
        {
            PsHost console, reports, tasks;
            // Returns the interface and, through out, the recording host behind it, whose Values
            // answer calls by name.
            ICoreConsole owner = PsHost.Of<ICoreConsole>(out console);
            ServerId server = new ServerId(Guid.NewGuid().ToString());
            console.Values["ServerId"] = server;
            console.Values["GetServerLoadinConfiguration"] = new PowerSaveServerConfiguration(true);
            console.Values["ReportManager"] = PsHost.Of<IReportManager>(out reports);
            console.Values["TaskProcessor"] = PsHost.Of<ITaskProcessor>(out tasks);
            tasks.Values["Factory"] = new Factory();
            ReportGenerationArgs args = new ReportGenerationArgs();
            args.m_psReportType = type;
            args.m_reportId = new ReportId();
            args.m_reportInfo = new ReportInfo();
            args.m_reportInfo.DisplayName = "March";
            // The two workstations are listed under the server id's string, matching the ServerId
            // put in the console's values.
            ServerBasedReportHandler handler = new ServerBasedReportHandler(owner, null, args, new Dictionary<string, List<WorkstationId>> {
                { server.ToString(), new List<WorkstationId> { new WorkstationId(), new WorkstationId() } } }, new List<string>());

            // The server's report task answers for both workstations.
            handler.StartReportGeneration();
            // The first argument of the first EnqueueTask call is the report task.
            Task task = (Task)tasks.CallsTo("EnqueueTask")[0].Args[0];
            GenerateReportActionResult result = new GenerateReportActionResult(PowerSaveActionFailureCode.no_failure);
            result.ReportDataItems.Add(Workstation("PC-01", 1.25));
            result.ReportDataItems.Add(Workstation("PC-02", 2.25));
            // Both rows go on the first workstation's result.
            task.Workstations.All[0].ActionResult = result;
            // From here on, GetTaskWorkstationsStatus returns this task's workstations and every
            // other unanswered call gives null.
            tasks.Answer = call => call.MethodName == "GetTaskWorkstationsStatus" ? task.Workstations : null;
            handler.OnTaskEvent(task.Id, task, ETaskEventType.taskFinished);

            // The second AddFileContents call's second argument is taken as the HTML.
            string html = (string)reports.CallsTo("AddFileContents")[1].Args[1];
            Assert.Contains(heading, html);
            Assert.Contains(data, html);
        }
    }
}
