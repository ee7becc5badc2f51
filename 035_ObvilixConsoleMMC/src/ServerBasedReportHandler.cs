/*
 * Runs a report task on each connected server that holds selected workstations, then files a
 * single report once every task has finished. StartReportGeneration subscribes to cancellation,
 * creates the tasks, and registers each in m_pendingTasks before any is enqueued. Each
 * taskFinished event reaches OnTaskEvent, which removes its task, copies its workstations' action
 * results into m_results, and calls FileReport when the pending map becomes empty. FileReport
 * writes either the savings XML or the system activity XML from m_results, turns it into HTML with
 * the XSLT from the server configuration, and checks both files into the report manager.
 * m_pendingTasks is also the lock that guards m_results, and m_bReportCancelled is written by the
 * cancel event and read by FileReport.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Builds a savings or system activity report from the servers that hold the selected
    /// workstations: each server runs a report task (GenerateReportActionProcessor reads its
    /// reporting database or event log), and when all tasks have finished the results are written
    /// as one XML document, transformed with the report's XSLT and filed in the report repository.
    /// </summary>
    class ServerBasedReportHandler : ITaskEventSubscriber
    {
        #region Private Members

        private ICoreConsole m_console;
        private ICoreConsoleMultiServer m_multiServerConsole;
        private ReportGenerationArgs m_args;
        /// <summary>
        /// Keys are server ids in string form; FindServerConsole matches them against
        /// ServerId.ToString() of the connected consoles.
        /// </summary>
        private Dictionary<string, List<WorkstationId>> m_serverIdToWorkstations;
        private List<string> m_groupNames;
        /// <summary>
        /// Maps each task id to the processor that runs it, so the task's status can be read back
        /// from the right server when it finishes; locking on this map also guards m_results.
        /// </summary>
        private Dictionary<TaskId, ITaskProcessor> m_pendingTasks = new Dictionary<TaskId, ITaskProcessor>();
        /// <summary>
        /// Action results from every finished task, across all servers, in the order the tasks
        /// finished.
        /// </summary>
        private List<TaskActionResult> m_results = new List<TaskActionResult>();
        /// <summary>
        /// Set by the cancel event and checked only once, at the start of FileReport, so a cancel
        /// that arrives after that check does not stop the filing.
        /// </summary>
        private bool m_bReportCancelled;
        private Tracing m_tracer = new Tracing("PowerSave", "Reports");

        #endregion

        #region Public Constructors

        public ServerBasedReportHandler(ICoreConsole console, ICoreConsoleMultiServer multiServerConsole, ReportGenerationArgs args,
            Dictionary<string, List<WorkstationId>> serverIdToWorkstations, List<string> groupNames)
        {
            m_console = console;
            m_multiServerConsole = multiServerConsole;
            m_args = args;
            m_serverIdToWorkstations = serverIdToWorkstations;
            m_groupNames = groupNames;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Enqueues the report tasks and returns; the report is filed from a task event thread.
        /// With no task to run the empty report is filed at once.
        /// </summary>
        public void StartReportGeneration()
        {
            // The subscription is made before any task starts so that a cancel during the task run
            // is seen; FileReport removes it again.
            m_console.ReportCancelledSubscribe(m_args.m_reportId, OnReportCancelled);
            List<KeyValuePair<ITaskProcessor, Task>> tasks = new List<KeyValuePair<ITaskProcessor, Task>>();
            foreach (KeyValuePair<string, List<WorkstationId>> server in m_serverIdToWorkstations)
            {
                ICoreConsole serverConsole = FindServerConsole(server.Key);
                // A server with no open connection, or with an empty workstation list, gets no
                // task and adds nothing to the report.
                if (serverConsole == null || server.Value.Count == 0)
                {
                    continue;
                }
                GenerateReportActionParams taskParams = new GenerateReportActionParams(ReportActionId);
                // Falls back to m_reportName when no ReportInfo is set.
                taskParams.TaskName = m_args.m_reportInfo != null ? m_args.m_reportInfo.DisplayName : m_args.m_reportName;
                taskParams.ReportGenerationArgumets = m_args;
                taskParams.SelectedWorkstations = server.Value;
                taskParams.ServerId = server.Key;

                // The savings task reads every selected workstation from the reporting database at
                // once, so it runs on one of them; the system activity task reads each
                // workstation's own events.
                List<WorkstationId> runOn = m_args.m_psReportType == PSReportType.systemActivity ? server.Value : server.Value.GetRange(0, 1);
                TaskWorkstations workstations = serverConsole.TaskProcessor.Factory.CreateTaskWorkstations(runOn);
                Task task = serverConsole.TaskProcessor.Factory.CreateTask(taskParams, workstations, ETaskTense.NOW);
                // A server whose factory returns no task is skipped, as if it had no workstations.
                if (task != null)
                {
                    tasks.Add(new KeyValuePair<ITaskProcessor, Task>(serverConsole.TaskProcessor, task));
                }
            }

            // All tasks are registered and subscribed before any is enqueued; otherwise the first
            // task could finish while it is the only entry in the map, empty it, and file the
            // report without the later servers' results.
            lock (m_pendingTasks)
            {
                foreach (KeyValuePair<ITaskProcessor, Task> task in tasks)
                {
                    m_pendingTasks.Add(task.Value.Id, task.Key);
                    task.Key.SubscribeToTaskEvents(task.Value.Id, ETaskEventType.taskFinished, this);
                }
            }
            foreach (KeyValuePair<ITaskProcessor, Task> task in tasks)
            {
                task.Key.EnqueueTask(task.Value);
            }
            // With no task, no taskFinished event would ever arrive, so filing is queued on the
            // thread pool and this method still returns before the report is filed.
            if (tasks.Count == 0)
            {
                ThreadPool.QueueUserWorkItem(delegate { FileReport(); });
            }
        }

        /// <summary>
        /// Runs on the task processor's event thread, once per finished task. The map lookup drops
        /// events for unknown or already handled ids, so each task is counted only once. With two
        /// servers, the first event leaves one entry and returns; the second empties the map and
        /// files the report.
        /// </summary>
        public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            bool bAllDone;
            lock (m_pendingTasks)
            {
                ITaskProcessor taskProcessor;
                if (!m_pendingTasks.TryGetValue(taskId, out taskProcessor))
                {
                    return;
                }
                m_pendingTasks.Remove(taskId);
                taskProcessor.UnsubscribeFromTaskEvents(taskId, this);
                // A null status adds no results for that task, but the task still counts as done.
                TaskWorkstations status = taskProcessor.GetTaskWorkstationsStatus(taskId);
                if (status != null)
                {
                    foreach (WorkstationTaskStatus wksStatus in status.All)
                    {
                        // Workstations without an action result contribute nothing to either XML
                        // document.
                        if (wksStatus.ActionResult != null)
                        {
                            m_results.Add(wksStatus.ActionResult);
                        }
                    }
                }
                // The count is read inside the lock, but FileReport is called after the lock is
                // released, so other task events are not blocked while the report is written.
                bAllDone = m_pendingTasks.Count == 0;
            }
            if (bAllDone)
            {
                FileReport();
            }
        }

        public void OnReportCancelled(object sender, ReportCancelledEventArgs args)
        {
            m_bReportCancelled = true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// systemActivity selects the system activity action, the four audit types select the
        /// audit-only action, and every other type selects the full savings action.
        /// </summary>
        private ActionId ReportActionId
        {
            get
            {
                switch (m_args.m_psReportType)
                {
                    case PSReportType.systemActivity:
                        return PowerSaveConstants.powerSaveSystemActivityReport;
                    case PSReportType.audit:
                    case PSReportType.auditOnly:
                    case PSReportType.summaryAudit:
                    case PSReportType.detailedAudit:
                        return PowerSaveConstants.powerSaveAuditOnlyReport;
                    default:
                        return PowerSaveConstants.powerSaveFullReport;
                }
            }
        }

        /// <summary>
        /// With a multi-server console, only its current connections are searched and null is
        /// returned when none matches; otherwise only m_console itself can match.
        /// </summary>
        private ICoreConsole FindServerConsole(string serverId)
        {
            if (m_multiServerConsole != null)
            {
                foreach (ICoreConsole serverConsole in m_multiServerConsole.CurrentServerConnections)
                {
                    if (serverConsole.ServerId.ToString().Equals(serverId))
                    {
                        return serverConsole;
                    }
                }
                return null;
            }
            return m_console.ServerId.ToString().Equals(serverId) ? m_console : null;
        }

        /// <summary>
        /// Writes the XML and HTML files into the report and finalizes it; a cancelled report is
        /// left as it is.
        /// </summary>
        private void FileReport()
        {
            // Unsubscribes before the check, so the handler is removed whether or not the report
            // was cancelled; a cancelled report returns before FinalizeReport.
            m_console.ReportCancelledUnsubscribe(m_args.m_reportId, OnReportCancelled);
            if (m_bReportCancelled)
            {
                return;
            }
            try
            {
                PowerSaveServerConfiguration configuration = (PowerSaveServerConfiguration)m_console.GetServerLoadinConfiguration(PowerSaveConstants.ProductId);
                if (configuration == null)
                {
                    // A missing server configuration is replaced by a default one, so XSLT paths
                    // come from its defaults.
                    configuration = new PowerSaveServerConfiguration();
                }
                string reportName = m_args.m_reportInfo.DisplayName;
                MemoryStream xmlStream = new MemoryStream();
                string xsltPath;
                if (m_args.m_psReportType == PSReportType.systemActivity)
                {
                    WriteSystemActivityXml(xmlStream, reportName);
                    xsltPath = configuration.GetSystemActivityReportXsltFilePath();
                }
                else
                {
                    WriteSavingsXml(xmlStream, reportName);
                    xsltPath = configuration.GetReportXsltFilePathFromReportType(m_args.m_psReportType);
                }
                // The writers leave xmlStream open (see WriterSettings), so it is still readable
                // here and below.
                MemoryStream htmlStream = new ReportGenerator(m_console, configuration, null).ParseXmlToHtml(xmlStream, xsltPath);

                string rawData;
                string html;
                // Rewinds to the start, because the stream position may be at the end after
                // writing or transforming; without this, ReadToEnd would return an empty string.
                xmlStream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(xmlStream))
                {
                    rawData = sr.ReadToEnd();
                }
                htmlStream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(htmlStream))
                {
                    html = sr.ReadToEnd();
                }

                // m_reportInfo is passed by ref, so the file names below are set on whatever
                // object the check-in leaves in m_args.
                m_console.ReportManager.CheckinReport(ref m_args.m_reportInfo, true);
                m_args.m_reportInfo.BaseHtmlFilename = reportName + ".htm";
                m_args.m_reportInfo.RawDataFilename = reportName + ".xml";
                // Both files take their names from the display name, so the XML and HTML share a
                // base name that matches the file names just set on the report info.
                m_console.ReportManager.AddFileContents(m_args.m_reportId, rawData, @"\" + reportName + ".xml");
                m_console.ReportManager.AddFileContents(m_args.m_reportId, html, @"\" + reportName + ".htm");
                m_console.ReportManager.UpdateReportInfo(m_args.m_reportInfo);
            }
            catch (Exception ex)
            {
                // Any failure in building or storing the files is only traced, and the report is
                // still finalized below.
                m_tracer.Error(ex);
            }
            m_console.FinalizeReport(m_args.m_reportId);
        }

        /// <summary>
        /// powersavereport: the report window, totals and equivalents of all workstations, the
        /// custom groups reported on, and one workstation element each.
        /// </summary>
        private void WriteSavingsXml(Stream stream, string reportName)
        {
            // OverallReportInfo derives every total, average, median and equivalent in the summary
            // element from the ReportData list assigned to it below.
            OverallReportInfo overall = new OverallReportInfo();
            overall.reportName = reportName;
            overall.creationDateTime = DateTime.Now;
            overall.timeWindowStart = m_args.m_dtFrom;
            overall.timeWindowEnd = m_args.m_dtTo;
            List<ReportData> reports = new List<ReportData>();
            foreach (TaskActionResult result in m_results)
            {
                // Only savings results are gathered; results of any other type are skipped.
                GenerateReportActionResult reportResult = result as GenerateReportActionResult;
                if (reportResult != null)
                {
                    reports.AddRange(reportResult.ReportDataItems);
                }
            }
            overall.Reports = reports;

            // Dates, numbers and currency follow the console's current culture, so 12.345 kWh is
            // written as "12.35" under an English culture and "12,35" under a culture that uses a
            // decimal comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            using (XmlWriter writer = XmlWriter.Create(stream, WriterSettings))
            {
                writer.WriteStartDocument(true);
                writer.WriteStartElement("powersavereport");
                writer.WriteAttributeString("title", reportName);
                writer.WriteAttributeString("type", m_args.m_psReportType.ToString());
                writer.WriteAttributeString("from", m_args.m_dtFrom.ToString(culture));
                writer.WriteAttributeString("to", m_args.m_dtTo.ToString(culture));
                writer.WriteAttributeString("created", overall.creationDateTime.ToString(culture));

                writer.WriteStartElement("summary");
                // Counts ReportData items, not the selected workstations, so workstations that
                // returned no data are left out of the count.
                writer.WriteAttributeString("workstations", reports.Count.ToString(culture));
                writer.WriteAttributeString("energySavedKWh", overall.GetTotalEnergySaved.ToString("F2", culture));
                writer.WriteAttributeString("savings", overall.GetTotalSavings.ToString("C", culture));
                writer.WriteAttributeString("averageSavings", overall.GetAverageSavings.ToString("C", culture));
                writer.WriteAttributeString("medianSavings", overall.GetMedianSavings.ToString("C", culture));
                writer.WriteAttributeString("projectedAnnualSavings", overall.GetProjectedAnnualSavings().ToString("C", culture));
                writer.WriteAttributeString("energyConsumedKWh", overall.GetTotalEnergyConsumed.ToString("F2", culture));
                writer.WriteAttributeString("consumptionCost", overall.GetTotalCostOfEnergyConsumed.ToString("C", culture));
                writer.WriteAttributeString("co2", overall.GetCO2EquivalentOfEnergySaved.ToString("F1", culture));
                writer.WriteAttributeString("plantings", overall.GetPlantingEquivalentOfEnergySaved.ToString("F1", culture));
                writer.WriteAttributeString("oilBarrels", overall.GetOilOfBarrelsEquivalentOfEnergySaved.ToString("F1", culture));
                writer.WriteAttributeString("carsOffTheRoad", overall.GetCarsOffTheRoadEquivalentOfEnergySaved.ToString("F1", culture));
                writer.WriteEndElement();

                // Group elements carry only the name; the workstations are not nested under them.
                foreach (string groupName in m_groupNames)
                {
                    writer.WriteStartElement("group");
                    writer.WriteAttributeString("name", groupName);
                    writer.WriteEndElement();
                }

                foreach (ReportData data in reports)
                {
                    writer.WriteStartElement("workstation");
                    writer.WriteAttributeString("name", data.wksName);
                    // IP and MAC attributes appear only when the report arguments ask for them,
                    // here and in the system activity XML.
                    if (m_args.m_bIncludeWksIpAddress)
                    {
                        writer.WriteAttributeString("ip", data.wksIpAddress);
                    }
                    if (m_args.m_bIncludeWksMACAddress)
                    {
                        writer.WriteAttributeString("mac", data.wksMacAddress);
                    }
                    writer.WriteAttributeString("server", data.wksReportingServerName);
                    writer.WriteAttributeString("installed", data.bPowerSaveInstalled ? "true" : "false");
                    writer.WriteAttributeString("policy", data.PolicyName);
                    writer.WriteAttributeString("profile", data.ECPName);
                    // Durations are written as hours:minutes (see FormatTime).
                    writer.WriteAttributeString("monitorStandbyAndOff", FormatTime(data.MonitorStandbyAndOff));
                    writer.WriteAttributeString("pcStandby", FormatTime(data.PcStandby));
                    writer.WriteAttributeString("pcOffAndHibernate", FormatTime(data.PcOffAndHibernate));
                    writer.WriteAttributeString("energySavedKWh", data.energySavedInKWHUnits.ToString("F2", culture));
                    writer.WriteAttributeString("savings", data.savingsInMoneyUnits.ToString("C", culture));
                    writer.WriteAttributeString("energyConsumedKWh", data.energyConsumedInKWHUnits.ToString("F2", culture));
                    writer.WriteAttributeString("consumptionCost", data.consumptionInMoneyUnits.ToString("C", culture));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// systemactivity: one workstation element each with its events in time order.
        /// </summary>
        private void WriteSystemActivityXml(Stream stream, string reportName)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            using (XmlWriter writer = XmlWriter.Create(stream, WriterSettings))
            {
                writer.WriteStartDocument(true);
                writer.WriteStartElement("systemactivity");
                writer.WriteAttributeString("title", reportName);
                writer.WriteAttributeString("from", m_args.m_dtFrom.ToString(culture));
                writer.WriteAttributeString("to", m_args.m_dtTo.ToString(culture));
                // One workstation element is written per system activity result; results of any
                // other type are skipped.
                foreach (TaskActionResult result in m_results)
                {
                    GenerateSystemActivityReportActionResult activity = result as GenerateSystemActivityReportActionResult;
                    if (activity == null)
                    {
                        continue;
                    }
                    writer.WriteStartElement("workstation");
                    writer.WriteAttributeString("name", activity.WorkstationName);
                    if (m_args.m_bIncludeWksIpAddress)
                    {
                        writer.WriteAttributeString("ip", activity.WorkstationIpAddress);
                    }
                    if (m_args.m_bIncludeWksMACAddress)
                    {
                        writer.WriteAttributeString("mac", activity.WorkstationMacAddress);
                    }
                    if (activity.ProductEventList != null)
                    {
                        // Sorts a copy so the result's own list is left unchanged; List.Sort is
                        // not stable, so events logged at the same time may appear in either
                        // order.
                        List<ProductEvent> events = new List<ProductEvent>(activity.ProductEventList);
                        events.Sort(delegate(ProductEvent a, ProductEvent b) { return a.LogTime.CompareTo(b.LogTime); });
                        foreach (ProductEvent productEvent in events)
                        {
                            writer.WriteStartElement("event");
                            writer.WriteAttributeString("time", productEvent.LogTime.ToString(culture));
                            writer.WriteAttributeString("code", productEvent.EventId.EventCode.ToString(culture));
                            // Events of the Power Save product are labelled "Power Save", and
                            // events of any other product are labelled "Core".
                            writer.WriteAttributeString("product", productEvent.EventId.ProductId.Equals(PowerSaveConstants.ProductId) ? "Power Save" : "Core");
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// A new settings object is built on each access, so the writers do not share state.
        /// </summary>
        private static XmlWriterSettings WriterSettings
        {
            get
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                // The stream is read back after the writer is done with it.
                settings.CloseOutput = false;
                return settings;
            }
        }

        /// <summary>
        /// Hours are counted in total, so they can exceed 24. For example, 1 day, 2 hours and 5
        /// minutes gives TotalHours 26.08 and is formatted as "26:05".
        /// </summary>
        private static string FormatTime(TimeSpan time)
        {
            return string.Format("{0}:{1:00}", (int)time.TotalHours, time.Minutes);
        }

        #endregion
    }
}
