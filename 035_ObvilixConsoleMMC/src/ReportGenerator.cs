/*
 * Builds a configuration-settings report for a list of workstations on a background thread. It
 * reads each workstation's policy id from datastore status, counts workstations per policy, writes
 * an XML document describing every such policy's schedules and power events, and turns it into
 * HTML through a compiled XSLT that is cached per path. Both files, plus a folder of images, are
 * checked into the console's report manager before the report is finalized and selected in the
 * scope tree. OnReportCancelled sets a flag that the worker checks before saving anything. The
 * class also holds time-in-state helpers over event lists sorted by LogTime: TimeComparer,
 * UpdateLogTimeOfSystemShutdownEvents and FilterEvents prepare the list, and CalculateTimeInStates
 * walks it while carrying the previous monitor, PC and install states, optionally clipped to daily
 * windows by GetTimeSpansToAddIfApplicable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.Common.LoadinService;
using Obvilix.Console.LoadinServices;
using Obvilix.Console.SDK.Datastore;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Instances keep the console, server configuration and policy manager passed to the
    /// constructor, and every method reads them from there. The cancellation flag is per instance,
    /// while the XSLT cache is shared by all instances.
    /// </summary>
    class ReportGenerator
    {        
        /// <summary>
        /// Raw event codes compared against EventId.EventCode. PowerSaveEvent treats this code and
        /// coreAgentServiceStarted as belonging to the product whatever their product id is.
        /// </summary>
        const int consoleShutdownWks = 1206;
        const int coreAgentServiceStarted = 1300;
        /// <summary>
        /// Events with this code still split time gaps in CalculateTimeInStates, but they do not
        /// replace the carried monitor and PC states.
        /// </summary>
        const int powerPlanStateChange = 1036;

        /// <summary>
        /// Orders events ascending by LogTime. UpdateLogTimeOfSystemShutdownEvents sorts with it.
        /// Equal times compare as 0, and List.Sort is not stable, so events sharing a LogTime may
        /// come out in any order.
        /// </summary>
        public class TimeComparer : IComparer<ProductEvent>
        {
            public int Compare(ProductEvent event1, ProductEvent event2)
            {
                // Example: event1 at 10:00 and event2 at 11:00 gives -1, so event1 sorts first.
                if (event2.LogTime > event1.LogTime)
                    return -1;
                else if (event2.LogTime < event1.LogTime)
                    return 1;
                else
                    return 0;
            }
        }

        /// <summary>
        /// The cache is keyed by XSLT path and shared by every instance. Access locks the cache
        /// itself, because reports are built on background threads.
        /// </summary>
        static Dictionary<string, XslCompiledTransform> s_xslTransformsCache = new Dictionary<string, XslCompiledTransform>();
        /// <summary>
        /// Set by the cancel callback, which can run on a thread other than the worker. The worker
        /// reads it once, after the XML is built, and saves nothing when it is true.
        /// </summary>
        bool m_bReportHasBeenCancelled;
        /// <summary>
        /// Console the report is checked into, and the source of datastore helpers and message
        /// boxes.
        /// </summary>
        ICoreConsole m_console;
        private Tracing m_tracer = new Tracing("PowerSave", "Reports");

        /// <summary>
        /// Supplies XslTransformsDir and serves as the current server's entry in the
        /// server-id-to-configuration map.
        /// </summary>
        private PowerSaveServerConfiguration m_PowerSaveSettings;
        /// <summary>
        /// Turns the policy ids read from workstation status into Policy objects.
        /// </summary>
        private PolicyManager m_policyManager;

        public ReportGenerator(ICoreConsole console, PowerSaveServerConfiguration configuration, PolicyManager policyManager)
        {
            m_console = console;
            m_PowerSaveSettings = configuration;
            m_policyManager = policyManager;
        }

        /// <summary>
        /// Handler registered through ReportCancelledSubscribe. It only sets the flag, so work
        /// already under way continues until the worker checks it.
        /// </summary>
        public void OnReportCancelled(object sender, ReportCancelledEventArgs args)
        {
            m_bReportHasBeenCancelled = true;
        }

        /// <summary>
        /// Returns at once after starting the worker thread. Results reach the user only through
        /// the console's report manager and scope tree, not through a return value.
        /// </summary>
        public void StartConfigSettingsReportGenerationAsync(List<WorkstationInfo> wksGuidList, string reportName, ReportId reportId, ReportInfo reportInfo, ICoreConsoleMultiServer consoleMultiServer)
        {
            ReportConfigSettingsGenerationArgs args = new ReportConfigSettingsGenerationArgs(
                wksGuidList, reportName, reportId, reportInfo, consoleMultiServer);

            // Subscribing before the thread starts means a cancel raised at any point during
            // generation reaches the flag.
            m_console.ReportCancelledSubscribe(reportId, OnReportCancelled);

            Thread t = new Thread(new ParameterizedThreadStart(GenerateConfigSettingsReportThreadProc));
            // A background thread does not keep the process alive, so closing the console ends
            // generation without waiting.
            t.IsBackground = true;
            t.Start(args);                       
        }

        /// <summary>
        /// Worker thread entry point. It counts workstations per policy, builds the XML, then,
        /// unless the XML is empty or the report was cancelled, transforms it to HTML, checks in
        /// both files and the images, finalizes the report and selects its scope node. Exceptions
        /// thrown outside the XML writer's own catch blocks are not handled here.
        /// </summary>
        private void GenerateConfigSettingsReportThreadProc(object obj)
        {
            ReportConfigSettingsGenerationArgs reportGenArgs = (ReportConfigSettingsGenerationArgs)obj;

            Dictionary<string, PowerSaveServerConfiguration> serverIdToServerConfig = new Dictionary<string, PowerSaveServerConfiguration>();

            // Only the current server's configuration is added, keyed by its ServerId string.
            serverIdToServerConfig.Add(m_console.ServerId.ToString(), m_PowerSaveSettings);

            Dictionary<string, List<int>> serverIdToPlanIdList = new Dictionary<string, List<int>>();

            // Workstations whose policy id is missing or unknown to the policy manager are not
            // counted anywhere in the report.
            Dictionary<Policy, int> policyToWksCount = GetPoliciesAssoWithWks(reportGenArgs.m_wksList);

            // The returned stream is positioned at its end. An empty stream means nothing was
            // written; in that case, or after a cancel, the report is neither saved nor finalized.
            MemoryStream outstream = CreateConfigSettingsReportXml(serverIdToServerConfig, reportGenArgs.m_reportName, policyToWksCount);
            if (outstream.Length > 0 && !m_bReportHasBeenCancelled)
            {
                string rawDataUnicodeString;
                string htmlUnicodeString;

                // The file name is appended directly, so XslTransformsDir must already end with a
                // path separator.
                string xslFilePath = m_PowerSaveSettings.XslTransformsDir + "ConfigurationSettings.xslt";
                // ParseXmlToHtml rewinds the XML itself and swallows transform errors, so the HTML
                // stream may be empty or partial.
                MemoryStream outstreamHtml = ParseXmlToHtml(outstream, xslFilePath);

                // The transform read the XML stream to its end, so it must be rewound before being
                // read again as text.
                outstream.Seek(0, SeekOrigin.Begin);
                // Disposing the reader also closes the memory stream, so the stream is not touched
                // again after this block.
                using (var sr = new StreamReader(outstream))
                {
                    rawDataUnicodeString = sr.ReadToEnd();
                }

                outstreamHtml.Seek(0, SeekOrigin.Begin);
                using (var sr = new StreamReader(outstreamHtml))
                {
                    htmlUnicodeString = sr.ReadToEnd();
                }

                // Check-in happens before the file names are set. The ref argument lets the call
                // replace the ReportInfo the later steps update.
                m_console.ReportManager.CheckinReport(ref reportGenArgs.m_reportInfo, true);

                reportGenArgs.m_reportInfo.BaseHtmlFilename = reportGenArgs.m_reportName + ".htm";
                reportGenArgs.m_reportInfo.RawDataFilename = reportGenArgs.m_reportName + ".xml";

                // Strips the 4-character ".htm" suffix to get the root name shared by both files.
                // Example: report name "Weekly" gives "Weekly.htm", then root "Weekly", then files
                // "\Weekly.xml" and "\Weekly.htm".
                string sRootName = String.Empty;
                if (reportGenArgs.m_reportInfo.BaseHtmlFilename.Length > 0)
                {
                    sRootName = reportGenArgs.m_reportInfo.BaseHtmlFilename;
                    sRootName = sRootName.Substring(0, sRootName.Length - 4);
                }
                else
                    sRootName = reportGenArgs.m_reportName;

                m_console.ReportManager.AddFileContents(reportGenArgs.m_reportId, rawDataUnicodeString, @"\" + sRootName + ".xml");
                m_console.ReportManager.AddFileContents(reportGenArgs.m_reportId, htmlUnicodeString, @"\" + sRootName + ".htm");
                // Runs after both files are added, so the stored info names files that already
                // exist in the report.
                m_console.ReportManager.UpdateReportInfo(reportGenArgs.m_reportInfo);

                // Images go into the report's Images folder, where the generated HTML can refer to
                // them.
                AddImagesForReports(reportGenArgs.m_reportId);

                // Finalizing comes last, after the files, the info and the images are all in
                // place.
                m_console.FinalizeReport(reportGenArgs.m_reportId);

                //Expand Report node to reflect the newly added report
                IConsoleScopeNode reportNode = m_console.GetConsoleScopeNode(ConsoleNode.Reports);
                // Selects the first child whose DisplayName equals the report name exactly,
                // case-sensitively. If none matches, nothing is selected.
                foreach (IConsoleScopeNode node in reportNode.ScopeNodeChildren)
                {
                    if (node.DisplayName.Equals(reportGenArgs.m_reportName))
                    {
                        m_console.SelectScopeNode(node);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the document: a root configurationsettings element with title and docVersion
        /// attributes, a script element, one powerScheduleConfigSettings block per policy, a
        /// no-install marker when there are no policies, and an info block of totals. On any of the
        /// listed exceptions a message box is shown and the partly written stream is still
        /// returned. Other exception types propagate to the caller.
        /// </summary>
        private MemoryStream CreateConfigSettingsReportXml(Dictionary<string, PowerSaveServerConfiguration> serverIdToServerConfig, string reportName, Dictionary<Policy, int> policyToWksCount)
        {
            MemoryStream outstream = new MemoryStream();

            string sVersion = "1.0";

            XmlWriter writer = null;
            try
            {               
                // With default settings CloseOutput is false, so closing the writer in finally
                // leaves the memory stream open for the caller.
                writer = XmlWriter.Create(outstream);

                // Passing true writes standalone="yes" in the XML declaration.
                writer.WriteStartDocument(true);
                writer.WriteStartElement("configurationsettings");
                writer.WriteAttributeString("title", reportName);
                writer.WriteAttributeString("docVersion", sVersion);
                // Stores a print function as element text for the stylesheet to use.
                writer.WriteElementString("script", "function showPrintDalog(){ window.print(); }");

                // Running totals for the info block. The first sums the per-policy workstation
                // counts, the second sums the schedule events across all policies.
                int iTotalPOlicyAssocWithWks = 0;
                int iTotalNumberOfPowerEvents = 0;
                if (policyToWksCount.Count > 0)
                {
                    foreach (KeyValuePair<Policy, int> kvp in policyToWksCount)
                    {
                        // One block per policy, in dictionary enumeration order.
                        writer.WriteStartElement("powerScheduleConfigSettings");
                        // Collects the policy's schedules so the same events can be written a
                        // second time below as detailed powerevent entries.
                        List<PowerEvent> listOfEvents = new List<PowerEvent>();
                        string policyName = string.Empty;
                        Policy currentPolicy = kvp.Key;
                        int numberOfWksAssocWithPolicy = kvp.Value;
                        iTotalPOlicyAssocWithWks += numberOfWksAssocWithPolicy;

                        //write power schedule

                        writer.WriteStartElement("powerschedules");
                        writer.WriteStartElement("powerschedule");

                        policyName = currentPolicy.Name;

                        writer.WriteElementString("name", currentPolicy.Name);
                        writer.WriteElementString("numberofwks", numberOfWksAssocWithPolicy.ToString());

                        writer.WriteStartElement("scheduleevents");
                        foreach (PowerEvent sch in currentPolicy.PowerSchedules)
                        {
                            listOfEvents.Add(sch);
                            // StartTime is read as minutes since midnight. Example: 1110 gives
                            // 18:30, formatted "18:30", then converted by ChangeTimeFormat to
                            // "06:30 PM".
                            TimeSpan ts = TimeSpan.FromMinutes(sch.StartTime);
                            writer.WriteStartElement("scheduleevent");
                            writer.WriteElementString("policyname", sch.Note);
                            writer.WriteElementString("starttime", ChangeTimeFormat(string.Format("{0:D2}:{1:D2}", ts.Hours, ts.Minutes)));
                            // Weekday flags become indexes joined by colons, for example "1:5".
                            writer.WriteElementString("weekdays", GetWeekDayString(sch.Weekdays));
                            writer.WriteElementString("wakeUp", (sch.Wakeup) ? "T" : "F");
                            writer.WriteEndElement();
                        }
                        // The three closes end scheduleevents, powerschedule and powerschedules,
                        // in that order, so powerevents becomes a sibling of powerschedules.
                        writer.WriteEndElement();

                        writer.WriteEndElement();
                        writer.WriteEndElement();

                        // A policy with no schedules gets no powerevents element, and its count
                        // adds nothing to the power-event total.
                        if (listOfEvents.Count > 0)
                        {
                            iTotalNumberOfPowerEvents += listOfEvents.Count;
                            writer.WriteStartElement("powerevents");

                            foreach (PowerEvent evn in listOfEvents)
                            {
                                // Only Event_Advanced events are cast; for any other event
                                // advanceEvent stays null and every timeout and inactivity item is
                                // written as "notused". An Event_Advanced event must be an
                                // AdvancePowerEvent, or the cast throws InvalidCastException,
                                // which none of the catch blocks below handle.
                                AdvancePowerEvent advanceEvent = null;
                                if (evn.EventType == PowerEventType.Event_Advanced)
                                    advanceEvent = (AdvancePowerEvent)evn;

                                // Each powerevent holds seven item elements identified by id:
                                // monitor, harddisk, pc, disk, cpu, network and apps.
                                writer.WriteStartElement("powerevent");

                                writer.WriteElementString("policyName", policyName);
                                writer.WriteElementString("name", evn.Note);

                                writer.WriteStartElement("item");
                                writer.WriteElementString("id", "monitor");
                                // When a setting is enabled, plugged-in and battery values are
                                // written with unit "m". Otherwise only the two unit elements are
                                // written, both "notused", and no value elements appear.
                                if (advanceEvent != null && advanceEvent.TimeoutActions.MonitorOffSetting.Enabled)
                                {
                                    writer.WriteElementString("pluggedinTimeoutVal", advanceEvent.TimeoutActions.MonitorOffSetting.PluggedTimeout.ToString());
                                    writer.WriteElementString("pluggedinTimeoutUnit", "m");
                                    writer.WriteElementString("batteryTimeoutVal", advanceEvent.TimeoutActions.MonitorOffSetting.BatteryTimeout.ToString());
                                    writer.WriteElementString("batteryTimeoutUnit", "m");
                                }
                                else
                                {
                                    writer.WriteElementString("pluggedinTimeoutUnit", "notused");
                                    writer.WriteElementString("batteryTimeoutUnit", "notused");
                                }
                                writer.WriteEndElement();

                                writer.WriteStartElement("item");
                                writer.WriteElementString("id", "harddisk");
                                if (advanceEvent != null && advanceEvent.TimeoutActions.DiskOffSetting.Enabled)
                                {
                                    writer.WriteElementString("pluggedinTimeoutVal", advanceEvent.TimeoutActions.DiskOffSetting.PluggedTimeout.ToString());
                                    writer.WriteElementString("pluggedinTimeoutUnit", "m");
                                    writer.WriteElementString("batteryTimeoutVal", advanceEvent.TimeoutActions.DiskOffSetting.BatteryTimeout.ToString());
                                    writer.WriteElementString("batteryTimeoutUnit", "m");
                                }
                                else
                                {
                                    writer.WriteElementString("pluggedinTimeoutUnit", "notused");
                                    writer.WriteElementString("batteryTimeoutUnit", "notused");
                                }
                                writer.WriteEndElement();

                                writer.WriteStartElement("item");
                                writer.WriteElementString("id", "pc");
                                // The pc item also writes the configured power-off action, but
                                // only when the setting is enabled.
                                if (advanceEvent != null && advanceEvent.TimeoutActions.PowerOffSetting.Enabled)
                                {
                                    writer.WriteElementString("action", advanceEvent.TimeoutActions.PowerOffSetting.PowerOffAction.ToString());
                                    writer.WriteElementString("pluggedinTimeoutVal", advanceEvent.TimeoutActions.PowerOffSetting.PluggedTimeout.ToString());
                                    writer.WriteElementString("pluggedinTimeoutUnit", "m");
                                    writer.WriteElementString("batteryTimeoutVal", advanceEvent.TimeoutActions.PowerOffSetting.BatteryTimeout.ToString());
                                    writer.WriteElementString("batteryTimeoutUnit", "m"); 
                                }
                                else
                                {
                                    writer.WriteElementString("pluggedinTimeoutUnit", "notused");
                                    writer.WriteElementString("batteryTimeoutUnit", "notused");
                                }
                                writer.WriteEndElement();

                                writer.WriteStartElement("item");
                                writer.WriteElementString("id", "disk");
                                // The inactivity items carry percentages, so their unit is "p"
                                // rather than "m".
                                if (advanceEvent != null && advanceEvent.InactivityDefinitions.DiskUsageSetting.Enabled)
                                {
                                    writer.WriteElementString("pluggedinTimeoutVal", advanceEvent.InactivityDefinitions.DiskUsageSetting.PluggedPercentage.ToString());
                                    writer.WriteElementString("pluggedinTimeoutUnit", "p");
                                    writer.WriteElementString("batteryTimeoutVal", advanceEvent.InactivityDefinitions.DiskUsageSetting.BatteryPercentage.ToString());
                                    writer.WriteElementString("batteryTimeoutUnit", "p");
                                }
                                else
                                {
                                    writer.WriteElementString("pluggedinTimeoutUnit", "notused");
                                    writer.WriteElementString("batteryTimeoutUnit", "notused");
                                }
                                writer.WriteEndElement();

                                writer.WriteStartElement("item");
                                writer.WriteElementString("id", "cpu");
                                if (advanceEvent != null && advanceEvent.InactivityDefinitions.CpuUsageSetting.Enabled)
                                {
                                    writer.WriteElementString("pluggedinTimeoutVal", advanceEvent.InactivityDefinitions.CpuUsageSetting.PluggedPercentage.ToString());
                                    writer.WriteElementString("pluggedinTimeoutUnit", "p");
                                    writer.WriteElementString("batteryTimeoutVal", advanceEvent.InactivityDefinitions.CpuUsageSetting.BatteryPercentage.ToString());
                                    writer.WriteElementString("batteryTimeoutUnit", "p");
                                }
                                else
                                {
                                    writer.WriteElementString("pluggedinTimeoutUnit", "notused");
                                    writer.WriteElementString("batteryTimeoutUnit", "notused");
                                }
                                writer.WriteEndElement();

                                writer.WriteStartElement("item");
                                writer.WriteElementString("id", "network");
                                if (advanceEvent != null && advanceEvent.InactivityDefinitions.NetworkUsageSetting.Enabled)
                                {
                                    writer.WriteElementString("pluggedinTimeoutVal", advanceEvent.InactivityDefinitions.NetworkUsageSetting.PluggedPercentage.ToString());
                                    writer.WriteElementString("pluggedinTimeoutUnit", "p");
                                    writer.WriteElementString("batteryTimeoutVal", advanceEvent.InactivityDefinitions.NetworkUsageSetting.BatteryPercentage.ToString());
                                    writer.WriteElementString("batteryTimeoutUnit", "p");
                                }
                                else
                                {
                                    writer.WriteElementString("pluggedinTimeoutUnit", "notused");
                                    writer.WriteElementString("batteryTimeoutUnit", "notused");
                                }
                                writer.WriteEndElement();

                                writer.WriteStartElement("item");
                                writer.WriteElementString("id", "apps");
                                // The application list comes from the policy, not the event, so
                                // every event of a policy gets the same appnames.
                                string appnames = "";
                                if (currentPolicy.ConfigurationSettings.ApplicationControl.CriticalProgramsEnabled)
                                {
                                    foreach (CriticalProgram critProg in currentPolicy.ConfigurationSettings.ApplicationControl.CriticalPrograms)
                                    {
                                        if (critProg.Enabled)
                                            appnames += critProg.Name + ", ";                                        
                                    }
                                }
                                // The loop leaves a trailing ", ". Removing the single character
                                // at Length-2 drops only the comma. Example: "A, B, " becomes "A,
                                // B ". With no enabled programs the text is "notused".
                                if (appnames.Length > 0)
                                    appnames = appnames.Remove(appnames.Length - 2, 1);
                                else
                                    appnames = "notused";

                                writer.WriteElementString("appnames", appnames);
                                writer.WriteEndElement();

                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                }

                // The marker is written only when no workstation resolved to a known policy. A
                // null map would already have thrown at the Count check above.
                if (policyToWksCount == null || policyToWksCount.Count <= 0)
                {
                    writer.WriteStartElement("wksWithoutPSInstalled");
                    writer.WriteStartElement("noPowerSaveInstalled");
                    writer.WriteEndElement(); writer.WriteEndElement();
                }                

                writer.WriteStartElement("info");
                // Uses the abbreviated long date followed by the short time.
                writer.WriteElementString("creationDateTime", ReportGenerator.GetCustomDateTimeString(DateTime.Now));
                // Counts only the workstations that resolved to a known policy.
                writer.WriteElementString("totalNumberOfWorkstations", iTotalPOlicyAssocWithWks.ToString());
                // This holds the number of distinct policies, not the number of schedule events.
                writer.WriteElementString("numberOfPowerSchedules", policyToWksCount.Count.ToString());
                writer.WriteElementString("numberOfPowerEvents", iTotalNumberOfPowerEvents.ToString());
                writer.WriteEndElement();
            }
            catch (ArgumentException)
            {
                // Every handler shows its message box from the worker thread, then falls through
                // to the finally block and the return.
                m_console.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_rn_CommonErrorMsg"),
                                         PowerSaveResourceMgr.GetString("tag_rn_DlgCaption"),
                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (InvalidOperationException)
            {
                m_console.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_rn_CommonErrorMsg"),
                                         PowerSaveResourceMgr.GetString("tag_rn_DlgCaption"),
                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (IOException)
            {
                m_console.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_rn_PathOrNameTooLong"),
                                         PowerSaveResourceMgr.GetString("tag_rn_DlgCaption"),
                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (UnauthorizedAccessException)
            {
                m_console.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_rn_AccessDenied"),
                                         PowerSaveResourceMgr.GetString("tag_rn_DlgCaption"),
                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (System.Security.SecurityException)
            {
                m_console.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_rn_AccessDenied"),
                                         PowerSaveResourceMgr.GetString("tag_rn_DlgCaption"),
                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The writer is null only if XmlWriter.Create itself threw. Flushing pushes the
                // buffered output into the memory stream before it is returned.
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
            }
            // Callers must rewind the stream before reading it.
            return outstream;
        }

        /// <summary>
        /// Turns the weekday bit flags into day indexes, 0 for Sunday through 6 for Saturday,
        /// joined by ":". These indexes match the integer DayOfWeek values. Example: Monday and
        /// Friday set gives "1:5". No flags gives an empty string.
        /// </summary>
        private string GetWeekDayString(int weekDays)
        {
            string sWeekdays = string.Empty;
            List<string> weekdays = new List<string>();

            if ((weekDays & (int)PSScheduleWeekday.sunday) != 0)
                weekdays.Add("0");
            if ((weekDays & (int)PSScheduleWeekday.monday) != 0)
                weekdays.Add("1");
            if ((weekDays & (int)PSScheduleWeekday.tuesday) != 0)
                weekdays.Add("2");
            if ((weekDays & (int)PSScheduleWeekday.wednesday) != 0)
                weekdays.Add("3");
            if ((weekDays & (int)PSScheduleWeekday.thursday) != 0)
                weekdays.Add("4");
            if ((weekDays & (int)PSScheduleWeekday.friday) != 0)
                weekdays.Add("5");
            if ((weekDays & (int)PSScheduleWeekday.saturday) != 0)
                weekdays.Add("6");

            if (weekdays.Count > 0)
                sWeekdays = String.Join(":", weekdays.ToArray()); 

            return sWeekdays;
        }

        /// <summary>
        /// Assigns wks to Policy and calculates the count for each policy
        /// </summary>
        /// <param name="wksGuidList"></param>
        /// <returns></returns>
        private Dictionary<Policy, int> GetPoliciesAssoWithWks(List<WorkstationInfo> wksGuidList)
        {
            // Only the workstation ids are needed for the status query.
            List<WorkstationId> wksGuidListForPowerSaveSnaps = new List<WorkstationId>();

            foreach (WorkstationInfo wks in wksGuidList)
            {
                wksGuidListForPowerSaveSnaps.Add(wks.Id);
            }

            DataStoreAccessHelper helper = m_console.CreateDataStoreAccessHelper();
            // Status is requested only for PowerSaveConstants.ProductId. Workstations absent from
            // result.Data are simply not counted.
            StatusDataResult result = helper.GetStatusData(PowerSaveConstants.ProductId, wksGuidListForPowerSaveSnaps);

            Dictionary<WorkstationId, WorkstationStatus> wksIdStatus = result.Data;

            Dictionary<int, int> policyIdToWksCount = new Dictionary<int, int>();

            foreach (WorkstationStatus wksStatus in wksIdStatus.Values)
            {
                int policyId = -1;
                // Takes the first status item whose id prints as "PolicyId" and whose value is not
                // null.
                string policyIdStr = (from statusItem in wksStatus.StatusItems
                           where ((statusItem.StatusItemId).ToString().Equals("PolicyId") && statusItem.Value != null)
                           select statusItem.Value.ToString()).FirstOrDefault();

                if (!String.IsNullOrEmpty(policyIdStr))
                {
                    // A value that is not an integer makes int.Parse throw FormatException, which
                    // is not caught in this method.
                    policyId = int.Parse(policyIdStr.ToString());
                }

                // -1 marks a workstation with no policy id. A stored id of -1 is therefore skipped
                // as well.
                if (policyId != -1)
                {
                    // First sighting of a policy id starts its count at 1, and later sightings
                    // increment it. Example: ids 4, 4, 7 give {4: 2, 7: 1}.
                    if (!policyIdToWksCount.ContainsKey(policyId))
                        policyIdToWksCount.Add(policyId, 1);
                    else
                        ++policyIdToWksCount[policyId];
                }
            }

            Dictionary<Policy, int> policyIdToWksCount2 = new Dictionary<Policy, int>();
            foreach (KeyValuePair<int, int> kvp in policyIdToWksCount)
            {
                // Ids the policy manager returns null for are dropped along with their counts.
                Policy policy = m_policyManager.GetPolicy(kvp.Key);
                if (policy != null)
                    policyIdToWksCount2.Add(policy, kvp.Value);
            }
            return policyIdToWksCount2;
        }

        /// <summary>
        /// Merges workstation status from every connected server, or from this console alone when
        /// consoleMultiServer is null. It then counts workstations per server and per power plan
        /// id, and fills serverIdToPlanIdList with each server's distinct plan ids. Example: on
        /// server "A", two workstations on plan 3 and one on an unknown plan 9 give {A: {3: 2, 0:
        /// 1}} and list [3, 0].
        /// </summary>
        private Dictionary<string, Dictionary<int, int>> GetPowerPlanIdsAssoWithWks(ICoreConsoleMultiServer consoleMultiServer, Dictionary<string, PowerSaveServerConfiguration> serverIdToServerConfig, List<WorkstationInfo> wksGuidList, ref Dictionary<string, List<int>> serverIdToPlanIdList)
        {
            List<WorkstationId> wksGuidListForPowerSaveSnaps = new List<WorkstationId>();

            foreach (WorkstationInfo wks in wksGuidList)
            {
                wksGuidListForPowerSaveSnaps.Add(wks.Id);
            }

            Dictionary<WorkstationId, WorkstationStatus> wksIdStatus = new Dictionary<WorkstationId, WorkstationStatus>();

            if (consoleMultiServer != null)
            {
                foreach (ICoreConsole console in consoleMultiServer.CurrentServerConnections)
                {
                    DataStoreAccessHelper helper = console.CreateDataStoreAccessHelper();
                    // Unlike GetPoliciesAssoWithWks, status is fetched here without a product id
                    // filter.
                    StatusDataResult result = helper.GetStatusData(wksGuidListForPowerSaveSnaps);

                    foreach (WorkstationId wksId in result.Data.Keys)
                    {
                        // When more than one connection reports the same workstation, the first
                        // connection in enumeration order wins.
                        if (!wksIdStatus.ContainsKey(wksId))
                            wksIdStatus.Add(wksId, result.Data[wksId]);
                    }
                }
            }
            else
            {
                DataStoreAccessHelper helper = m_console.CreateDataStoreAccessHelper();
                StatusDataResult result = helper.GetStatusData(wksGuidListForPowerSaveSnaps);

                wksIdStatus = result.Data;
            }

            //get the power plan ids associated with wks

            Dictionary<string, Dictionary<int, int>> serverIdToPlansWithCount = new Dictionary<string, Dictionary<int, int>>();

            foreach (WorkstationStatus wksStatus in wksIdStatus.Values)
            {
                string serverId = "";
                int powerId = -1;

                // If several items share an id, the last one in the list sets the value.
                foreach (StatusItem item in wksStatus.StatusItems)
                {
                    //Find the server id of the status
                    if ((item.StatusItemId).ToString().Equals("ServerId") && item.Value != null)
                        serverId = item.Value.ToString();

                    if (item != null && (item.StatusItemId).ToString().Equals("PowerPlanId") && item.Value != null)
                        powerId = int.Parse(item.Value.ToString());
                }

                // Workstations lacking either a server id or a plan id are left out of both
                // outputs.
                if (!String.IsNullOrEmpty(serverId) && powerId != -1)
                {
                    string powerName = null;

                    // The indexer throws KeyNotFoundException unless serverIdToServerConfig has an
                    // entry for every server id found in status.
                    if (serverIdToServerConfig[serverId].TryGetPowerPlanNameFormId(powerId, out powerName) == false)
                    {
                        // Plan ids the server configuration cannot name are all counted together
                        // under 0.
                        powerId = 0;
                    }

                    if (serverIdToPlansWithCount.ContainsKey(serverId))
                    {
                        if (serverIdToPlansWithCount[serverId].ContainsKey(powerId))
                            ++serverIdToPlansWithCount[serverId][powerId];
                        else
                            serverIdToPlansWithCount[serverId].Add(powerId, 1);
                    }
                    else
                    {
                        Dictionary<int, int> powerDictToCount = new Dictionary<int, int>();

                        powerDictToCount.Add(powerId, 1);

                        serverIdToPlansWithCount.Add(serverId, powerDictToCount);
                    }

                    //get the list of distinct plan ids

                    if (!String.IsNullOrEmpty(serverId))
                    {
                        if (serverIdToPlanIdList.ContainsKey(serverId))
                        {
                            if (!serverIdToPlanIdList[serverId].Contains(powerId))
                                serverIdToPlanIdList[serverId].Add(powerId);
                        }
                        else
                        {
                            List<int> listOfPlanIds = new List<int>();
                            listOfPlanIds.Add(powerId);
                            serverIdToPlanIdList.Add(serverId, listOfPlanIds);
                        }
                    }
                }
            }

            return serverIdToPlansWithCount;
        }

        /// <summary>
        /// Converts "HH:mm" to 12-hour text with an AM or PM suffix. Text containing a, A, p or P
        /// is returned unchanged. The input must have digits at positions 0-1 and 3-4. Examples:
        /// "18:30" gives "06:30 PM", "12:05" gives "12:05 PM", and "00:15" gives "00:15 AM",
        /// because hour 0 is not converted.
        /// </summary>
        private string ChangeTimeFormat(string time)
        {
            string changedTimeFormat = time;
            if(time.Contains("a") || time.Contains("A") || time.Contains("p") || time.Contains("P"))
                return changedTimeFormat;
            int hours = int.Parse(time.Substring(0, 2));
            int minutes = int.Parse(time.Substring(3, 2));
            string tt = "AM";
            if (hours > 12)
            {
                hours -= 12;
                tt = "PM";
            }
            else if (hours == 12)
                tt = "PM";
            changedTimeFormat = hours.ToString().PadLeft(2,'0') + ':' + minutes.ToString().PadLeft(2, '0') + " " + tt;
            

            return changedTimeFormat;
        }               

        /// <summary>
        /// Applies the XSLT at xsltFileName to the XML stream and returns the output in a new
        /// memory stream. Each of the listed exceptions is swallowed, so the result may be empty or
        /// partial, and callers should rewind it before reading.
        /// </summary>
        internal MemoryStream ParseXmlToHtml(Stream xmlReport, string xsltFileName)
        {
            XslCompiledTransform xsltTransform = null;
            MemoryStream memStream = new MemoryStream();

            XmlWriter writer =
                XmlWriter.Create(memStream);

            try
            {
                // The lock covers both lookup and load, so concurrent callers load each path at
                // most once. The transform runs outside the lock on the shared compiled instance.
                lock (s_xslTransformsCache)
                {
                    if (s_xslTransformsCache.ContainsKey(xsltFileName))
                    {
                        xsltTransform = s_xslTransformsCache[xsltFileName];
                    }
                    else
                    {
                        xsltTransform = new XslCompiledTransform();
                        // If Load throws, the Add is skipped, so a path that failed to load is
                        // tried again on the next call.
                        xsltTransform.Load(xsltFileName);
                        s_xslTransformsCache.Add(xsltFileName, xsltTransform);
                    }
                }

                // Rewinds the input because the caller may hand over a stream positioned at its
                // end, as CreateConfigSettingsReportXml does.
                xmlReport.Seek(0, SeekOrigin.Begin);
                XmlReader reader =
                      XmlReader.Create(xmlReport);
                xsltTransform.Transform(reader, writer);    
            }
            catch (System.ArgumentNullException)
            {
            }
            catch (System.Xml.Xsl.XsltException)
            {
            }
            catch (System.IO.FileNotFoundException)
            {
            }
            catch (System.IO.DirectoryNotFoundException)
            {
            }
            catch (System.Net.WebException)
            {
            }
            catch (System.UriFormatException)
            {
            }
            catch (System.Xml.XmlException)
            {
            }

            return memStream;

        }

        /// <summary>
        /// Adds the report image files to the report
        /// </summary>
        private void AddImagesForReports(ReportId reportId)
        {
            // Adds every file in a fixed report-images subfolder of the common application data
            // folder. If the folder is missing, GetFiles throws DirectoryNotFoundException, which
            // is not caught here.
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

            string directory = folder + @"\Obvilix\Obvilix Core 3\Loadins\Power Save\Report Images";                                   

            DirectoryInfo di = new DirectoryInfo(directory);            

            foreach (FileInfo file in di.GetFiles())
            {
                // Each file keeps its name and goes under the report's Images subfolder.
                m_console.ReportManager.AddFile(reportId, file.FullName, @".\Images\");
            }
        }

        private static string GetCustomDateTimeString(DateTime time)
        {
            // Joins the abbreviated date and the short time with one space.
            string sDate = GetAbbreviatedLongDateString(time);
            string sTime = time.ToShortTimeString();
            string sDateTime = string.Format("{0} {1}", sDate, sTime);
            return sDateTime;
        }

        /// <summary>
        /// Shortens the long date pattern of PowerSaveResourceMgr.CurrCulture by turning "dddd"
        /// into "ddd" and "MMMM" into "MMMM" minus one letter, which gives abbreviated day and
        /// month names. Example: "dddd, MMMM d, yyyy" becomes "ddd, MMM d, yyyy".
        /// </summary>
        private static string GetAbbreviatedLongDateString(DateTime time)
        {
            System.Globalization.DateTimeFormatInfo dateTimeFormat = PowerSaveResourceMgr.CurrCulture.DateTimeFormat;
            string pattern = dateTimeFormat.LongDatePattern;
            pattern = RemoveFirstLetterOfPattern(pattern, "dddd");
            pattern = RemoveFirstLetterOfPattern(pattern, "MMMM");
            // The pattern comes from CurrCulture, but ToString(string) fills in day and month
            // names from the thread's current culture.
            string sDate = time.ToString(pattern);
            return sDate;
        }

        /// <summary>
        /// Deletes only the first character of the first occurrence. If the pattern is absent, the
        /// string comes back unchanged.
        /// </summary>
        private static string RemoveFirstLetterOfPattern(string stringToSearch, string pattern)
        {
            int index = stringToSearch.IndexOf(pattern);
            if (index > -1)
                stringToSearch = stringToSearch.Remove(index, 1);
            return stringToSearch;
        }

        /// <summary>
        /// Predicate for RemoveAll. It matches events of the product id and also the
        /// console-shutdown and agent-started codes, whatever their product.
        /// </summary>
        private static bool PowerSaveEvent(ProductEvent evt)
        {
            return evt.EventId.ProductId.Equals(PowerSaveConstants.ProductId) ||
                   evt.EventId.EventCode.Equals(consoleShutdownWks) ||
                   evt.EventId.EventCode.Equals(coreAgentServiceStarted);
        }

        /// <summary>
        /// Modifies the list in place. First it resets LogTime on native shutdown events from their
        /// XML EventTime attribute, then it sorts by time, then it removes each native shutdown
        /// event that immediately follows a console-shutdown event in the sorted order.
        /// </summary>
        private void UpdateLogTimeOfSystemShutdownEvents(ref List<ProductEvent> wksEvents)
        {
            //Console Shutdown WKS Event has the time at which console logged in and hence can have wrong timestamp
            //Power Save log systemshutdown even whenever it acquires user rights and these events are replicated by comsole server whenever it logs in to the server
            //Because of this device shutdown events can become stale and the LogTime we get in the events has to be changed to get the correct system shutdown time
            //get this time from the xml data
            foreach (ProductEvent evt in wksEvents)
            {
                if (evt.EventId.EventCode == (int)ReportEvent.native_suspend_shutdown && evt.XmlData != null)
                {
                    foreach (XmlAttribute attrib in evt.XmlData.DocumentElement.Attributes)
                    {
                        if (attrib.Name == "EventTime")
                        {
                            // EventTime is read as a Windows file time, and FromFileTimeUtc yields
                            // a UTC DateTime. A non-numeric value makes long.Parse throw.
                            evt.LogTime = DateTime.FromFileTimeUtc(long.Parse(attrib.Value));
                        }
                    }
                }
            }

            // Sorting must follow the LogTime rewrite, because the adjacency check below depends
            // on the corrected order.
            wksEvents.Sort(new TimeComparer());

            int previousEvent = 0;
            // The loop runs over a copy because removing from a list while enumerating it throws.
            List<ProductEvent> tempList = new List<ProductEvent>(wksEvents);

            foreach (ProductEvent evt in tempList)
            {
                // previousEvent follows the copy, so removed events still count as previous.
                // Example: console-shutdown, native-shutdown, native-shutdown removes only the
                // first native event, since the second one follows a native event.
                if (evt.EventId.EventCode == (int)ReportEvent.native_suspend_shutdown && previousEvent == consoleShutdownWks)
                {
                    wksEvents.Remove(evt);
                }
                previousEvent = evt.EventId.EventCode;
            }
        }

        //removes the events that fall outside the periods in which power save was installed
        private void FilterEvents(List<ProductEvent> allEvents, ref List<ProductEvent> wksEvents)
        {
            List<PowerSaveInstalledPeriod> psInstalledPeriodsForWks = new List<PowerSaveInstalledPeriod>();

            // tmpStart serves as the "unset" marker for both ends of a period, and as the open-end
            // marker on stored periods.
            DateTime tmpStart = new DateTime(1753, 1, 1);
            DateTime startDateTime = tmpStart;
            DateTime endDateTime = tmpStart;

            //find power save install duration periods
            foreach (ProductEvent evt in allEvents)
            {
                if (startDateTime == tmpStart)
                {
                    if (evt.EventId.ProductId.Equals(PowerSaveConstants.ProductId))
                    {
                        startDateTime = evt.LogTime;
                    }
                }

                // This test runs in the same pass as the start test, so one event that has the
                // product id and the removal code opens and closes a zero-length period.
                if (startDateTime != tmpStart && endDateTime == tmpStart)
                {
                    if (evt.EventId.EventCode.Equals((int)ReportEvent.core_service_removed))
                    {
                        endDateTime = evt.LogTime;
                    }
                }

                if (startDateTime != tmpStart && endDateTime != tmpStart)
                {
                    PowerSaveInstalledPeriod psPeriod = new PowerSaveInstalledPeriod(startDateTime, endDateTime);
                    psInstalledPeriodsForWks.Add(psPeriod);
                    startDateTime = endDateTime = tmpStart;
                }
            }

            // A period still open after the loop is stored with its end left at tmpStart, which
            // the check below treats as having no end.
            if (startDateTime != tmpStart)
            {
                PowerSaveInstalledPeriod psPeriod = new PowerSaveInstalledPeriod(startDateTime, endDateTime);
                psInstalledPeriodsForWks.Add(psPeriod);                
            }

            // With no period at all, only events matched by PowerSaveEvent are removed, and every
            // other event stays.
            if (psInstalledPeriodsForWks.Count == 0)
            {
                //remove all the power save events
                wksEvents.RemoveAll(PowerSaveEvent);
                return;
            }

            //find and remove the events that are not in valid periods
            List<ProductEvent> tempList = new List<ProductEvent>(wksEvents);

            foreach (ProductEvent evt in tempList)
            {
                //Determine if this event falls into validPeriod for this power save
                bool bEventIsValid = false;
                // An event is kept if it falls inside any period, both bounds included.
                foreach (PowerSaveInstalledPeriod period in psInstalledPeriodsForWks)
                {
                    if (evt.LogTime >= period.StartTime)
                    {
                        if (period.EndTime == tmpStart || evt.LogTime <= period.EndTime)
                        {
                            bEventIsValid = true;
                            break;
                        }
                    }
                }

                if (bEventIsValid == false)
                {
                    wksEvents.Remove(evt);
                }
            }
        }

        /// <summary>
        /// Events must be sorted by LogTime. Each gap between consecutive events is credited to the
        /// monitor, PC and install states left by the earlier event. Events before the window only
        /// update those states. The first event at or past the window end closes the final
        /// in-window gap and stops the walk. Example with a full-operation report: a suspend event
        /// at 10:00 and the next event at 12:00 add 2 hours each to monitor standby, PC standby and
        /// partial-on-with-standby.
        /// </summary>
        private void CalculateTimeInStates(List<ProductEvent> allActionsForWks, ReportGenerationArgs reportGenArgs, ref ReportData wksReport)
        {
            TimeSpan timeInMonitorStandby = new TimeSpan(0);

            TimeSpan timeInPcStandby = new TimeSpan(0);
            TimeSpan timeInPcOffAndHibernate = new TimeSpan(0);

            TimeSpan timeInPcFullOn = new TimeSpan(0);
            TimeSpan timeInPcPartialOnWithMonitorOff = new TimeSpan(0);
            TimeSpan timeInPcPartialOnWithPcStandby = new TimeSpan(0);
            TimeSpan timeInPcPartialOnWithPcHibernateOrOff = new TimeSpan(0);

            // Starting at the window start with not-saving and not-installed states means the gap
            // before the first event inside the window adds nothing, since none of the Add methods
            // credits those states.
            DateTime prevActionTime = wksReport.timeWindowStart;

            MonitorPowerMode prevActionMonitorState = MonitorPowerMode.notPowerSaving;
            WorkstationPowerMode prevActionPcState = WorkstationPowerMode.notPowerSaving;
            PowerSaveState powerSaveState = PowerSaveState.notInstalled;
            
            foreach (ProductEvent evt in allActionsForWks)
            {
                DateTime evtLogTime = evt.LogTime;

                if (evtLogTime >= wksReport.timeWindowStart)
                {
                    if (evtLogTime < wksReport.timeWindowEnd)
                    {
                        List<TimeSpan> ts = new List<TimeSpan>();
                        // In between-times mode a single gap can yield several spans, one for each
                        // day window it crosses.
                        if (GetTimeSpansToAddIfApplicable(reportGenArgs, evtLogTime, prevActionTime, ref ts) == true)
                        {                        
                            foreach (TimeSpan temp in ts)
                            {
                                AddMonitorTimeIfApplicable(prevActionMonitorState, temp, reportGenArgs.m_psReportType, ref timeInMonitorStandby);

                                AddPcTimeIfApplicable(prevActionPcState, temp, reportGenArgs.m_psReportType, ref timeInPcStandby, ref timeInPcOffAndHibernate);

                                AddPcOnTimeIfApplicable(prevActionPcState, prevActionMonitorState, powerSaveState, temp, ref timeInPcFullOn, ref timeInPcPartialOnWithMonitorOff, ref timeInPcPartialOnWithPcStandby, ref timeInPcPartialOnWithPcHibernateOrOff);
                            }
                        }

                        // Advances only for events inside the window, so events before it leave
                        // prevActionTime at the window start.
                        prevActionTime = evtLogTime;
                    }
                    else
                    {
                        //once we have reached the end of the ReportWindow, break
                        //there will be nothing left to calc in timeInStates
                        List<TimeSpan> ts = new List<TimeSpan>();
                        if (GetTimeSpansToAddIfApplicable(reportGenArgs, wksReport.timeWindowEnd, prevActionTime, ref ts) == false)
                        {
                            break;
                        }

                        foreach (TimeSpan temp in ts)
                        {
                            AddMonitorTimeIfApplicable(prevActionMonitorState, temp, reportGenArgs.m_psReportType, ref timeInMonitorStandby);

                            AddPcTimeIfApplicable(prevActionPcState, temp, reportGenArgs.m_psReportType, ref timeInPcStandby, ref timeInPcOffAndHibernate);

                            AddPcOnTimeIfApplicable(prevActionPcState, prevActionMonitorState, powerSaveState, temp, ref timeInPcFullOn, ref timeInPcPartialOnWithMonitorOff, ref timeInPcPartialOnWithPcStandby, ref timeInPcPartialOnWithPcHibernateOrOff);
                        }

                        // Setting prevActionTime to the window end stops the check after the loop
                        // from adding this same span twice.
                        prevActionTime = wksReport.timeWindowEnd;
                        break;                    
                    }
                }

                //calculate the MonitorStates and PcStates to be carried into next Action
                //Note: event count may change in the below code
                if (evt.EventId.EventCode != powerPlanStateChange)
                {
                    prevActionMonitorState = GetMonitorStateFromAction(evt);
                    prevActionPcState = GetPcStateFromAction(evt);
                }
               
                //update powersave state
                UpdatePsStateFromActionIfApplicable(evt, ref powerSaveState);
            }

            //if the last action was prior to report window then the calculations till now would be wrong
            if (prevActionTime >= wksReport.timeWindowStart && prevActionTime < wksReport.timeWindowEnd)
            {
                List<TimeSpan> ts = new List<TimeSpan>();
                if (GetTimeSpansToAddIfApplicable(reportGenArgs, wksReport.timeWindowEnd, prevActionTime, ref ts) == true)
                {
                    foreach (TimeSpan temp in ts)
                    {
                        AddMonitorTimeIfApplicable(prevActionMonitorState, temp, reportGenArgs.m_psReportType, ref timeInMonitorStandby);

                        AddPcTimeIfApplicable(prevActionPcState, temp, reportGenArgs.m_psReportType, ref timeInPcStandby, ref timeInPcOffAndHibernate);

                        AddPcOnTimeIfApplicable(prevActionPcState, prevActionMonitorState, powerSaveState, temp, ref timeInPcFullOn, ref timeInPcPartialOnWithMonitorOff, ref timeInPcPartialOnWithPcStandby, ref timeInPcPartialOnWithPcHibernateOrOff);
                    }
                }
            }

            wksReport.MonitorStandbyAndOff = timeInMonitorStandby;
            wksReport.PcStandby = timeInPcStandby;
            wksReport.PcOffAndHibernate = timeInPcOffAndHibernate ;
            wksReport.PcFullOn = timeInPcFullOn;
            wksReport.PcPartialOnWithMonitorOff = timeInPcPartialOnWithMonitorOff;
            wksReport.PcPartialOnWithPcStandby = timeInPcPartialOnWithPcStandby;
            wksReport.PcPartialOnWithPcHibernateOrOff = timeInPcPartialOnWithPcHibernateOrOff;
        }

        /// <summary>
        /// Full-operation reports count only full_standbyAndOff; every other report type counts
        /// only audit_standbyAndOff. Native monitor states add nothing here.
        /// </summary>
        private static void AddMonitorTimeIfApplicable(MonitorPowerMode previousState_Monitor, TimeSpan timeSincePreviousAction, PSReportType psReportType, ref TimeSpan timeInMonitorStandby)
        {
            //if PSReport is of type Full
            if (psReportType == PSReportType.fullOperation)
            {
                if (MonitorPowerMode.full_standbyAndOff == previousState_Monitor)
                {
                    timeInMonitorStandby += timeSincePreviousAction;
                }
            }
            else 
            {
                if (MonitorPowerMode.audit_standbyAndOff == previousState_Monitor)
                {
                    timeInMonitorStandby += timeSincePreviousAction;
                }
            }                     
        }

        /// <summary>
        /// The report type chooses full or audit PC states. Hibernate and off go into the same
        /// total, and native states add nothing here.
        /// </summary>
        private static void AddPcTimeIfApplicable(WorkstationPowerMode previousState_Pc, TimeSpan timeSincePreviousAction, PSReportType psReportType, ref TimeSpan timeInPcStandby, ref TimeSpan timeInPcOffAndHibernate)
        {
            if (psReportType == PSReportType.fullOperation)
            {
                switch (previousState_Pc)
                {
                    case WorkstationPowerMode.full_standby:
                        timeInPcStandby += timeSincePreviousAction;
                        break;
                    case WorkstationPowerMode.full_hibernate:
                      timeInPcOffAndHibernate += timeSincePreviousAction;
                        break;
                    case WorkstationPowerMode.full_off:
                        timeInPcOffAndHibernate += timeSincePreviousAction;
                        break;

                }            
            }
            else
            {
                switch (previousState_Pc)
                {
                    case WorkstationPowerMode.audit_standby:
                        timeInPcStandby += timeSincePreviousAction;
                        break;
                    case WorkstationPowerMode.audit_hibernate:
                        timeInPcOffAndHibernate += timeSincePreviousAction;
                        break;
                    case WorkstationPowerMode.audit_off:
                        timeInPcOffAndHibernate += timeSincePreviousAction;
                        break;
                }            
            }            
        }

        /// <summary>
        /// Adds time only while the install state is installed. Each gap lands in at most one of
        /// the four totals. Full-on needs both monitor and PC to be not saving or audit only.
        /// Monitor-off needs the monitor full or native off with the PC not saving. Standby and
        /// hibernate-or-off follow the PC's full or native state, whatever the monitor is doing.
        /// </summary>
        private static void AddPcOnTimeIfApplicable(WorkstationPowerMode previousState_Pc, MonitorPowerMode previousState_Monitor, PowerSaveState previousState_Ps, TimeSpan timeSincePreviousAction,
                                                    ref TimeSpan timeInPcFullOn, ref TimeSpan timeInPcPartialOnWithMonitorOff,
                                                    ref TimeSpan timeInPcPartialOnWithPcStandby, ref TimeSpan timeInPcPartialOnWithPcHibernateOrOff)
        {
            if (previousState_Ps == PowerSaveState.installed)
            {
                if (MonitorPowerMode.notPowerSaving == previousState_Monitor ||
                    MonitorPowerMode.audit_standbyAndOff == previousState_Monitor)
                {
                    if (WorkstationPowerMode.notPowerSaving == previousState_Pc ||
                        WorkstationPowerMode.audit_standby == previousState_Pc ||
                        WorkstationPowerMode.audit_hibernate == previousState_Pc ||
                        WorkstationPowerMode.audit_off == previousState_Pc)
                    {
                        timeInPcFullOn += timeSincePreviousAction;
                    }
                }
                else if (MonitorPowerMode.full_standbyAndOff == previousState_Monitor ||
                    MonitorPowerMode.native_standbyAndOff == previousState_Monitor)
                {
                    if (WorkstationPowerMode.notPowerSaving == previousState_Pc)
                    {
                        timeInPcPartialOnWithMonitorOff += timeSincePreviousAction;
                    }
                }

                if (WorkstationPowerMode.full_standby == previousState_Pc || WorkstationPowerMode.native_standby == previousState_Pc)
                {
                    timeInPcPartialOnWithPcStandby += timeSincePreviousAction;
                }
                else if (WorkstationPowerMode.full_hibernate == previousState_Pc ||
                    WorkstationPowerMode.native_hibernate == previousState_Pc ||
                    WorkstationPowerMode.full_off == previousState_Pc ||
                    WorkstationPowerMode.native_off == previousState_Pc) //when the state comparison is explicit use (==) instead of Equals method as Equals might be overidden     
                {
                    timeInPcPartialOnWithPcHibernateOrOff += timeSincePreviousAction;
                }
            }
        }

        /// <summary>
        /// Maps an event code to the monitor state it leaves behind, defaulting to notPowerSaving.
        /// core_power_key_button_pressed appears in both of the first two lists; the first match
        /// wins, so it yields full_standbyAndOff.
        /// </summary>
        private MonitorPowerMode GetMonitorStateFromAction(ProductEvent wksAction)
        {
            MonitorPowerMode newState = MonitorPowerMode.notPowerSaving;

            if (wksAction.EventId.EventCode == (int)ReportEvent.power_save_display_off_ac ||
                wksAction.EventId.EventCode == (int)ReportEvent.core_system_suspending ||
                wksAction.EventId.EventCode == (int)ReportEvent.core_hibernate_suspending ||
                wksAction.EventId.EventCode == (int)ReportEvent.core_shutdown_service_received ||
                wksAction.EventId.EventCode == consoleShutdownWks ||
                wksAction.EventId.EventCode == (int)ReportEvent.core_power_key_button_pressed)
            {
                     newState = MonitorPowerMode.full_standbyAndOff;
            }
            else if (wksAction.EventId.EventCode == (int)ReportEvent.power_save_display_off_ac_audit ||
                wksAction.EventId.EventCode == (int)ReportEvent.power_save_display_off_dc_audit ||
                wksAction.EventId.EventCode == (int)ReportEvent.core_agent_system_standby_sleep_audit ||
                wksAction.EventId.EventCode == (int)ReportEvent.core_agent_system_hibernate_audit ||
                wksAction.EventId.EventCode == (int)ReportEvent.core_agent_shutdown_audit ||
                wksAction.EventId.EventCode == (int)ReportEvent.core_power_key_button_pressed)
            {
                newState = MonitorPowerMode.audit_standbyAndOff;
            }
            else if (wksAction.EventId.EventCode == (int)ReportEvent.native_power_save_monitor_power_off_idle ||
                wksAction.EventId.EventCode == (int)ReportEvent.native_suspend_sleep ||
                wksAction.EventId.EventCode == (int)ReportEvent.native_suspend_hibernate ||
                wksAction.EventId.EventCode == (int)ReportEvent.native_suspend_shutdown)
            {
                newState = MonitorPowerMode.native_standbyAndOff;
            }            

            return newState;
        }

        /// <summary>
        /// Maps an event code to the PC state it leaves behind, defaulting to notPowerSaving.
        /// core_power_key_button_pressed is tested in the full_off branch first, so it yields
        /// full_off, not audit_off.
        /// </summary>
        private WorkstationPowerMode GetPcStateFromAction(ProductEvent wksAction)
        {
            WorkstationPowerMode newState = WorkstationPowerMode.notPowerSaving;

            if (wksAction.EventId.EventCode == (int)ReportEvent.core_system_suspending)
            {
                newState = WorkstationPowerMode.full_standby;
            }
            else if (wksAction.EventId.EventCode == (int)ReportEvent.core_hibernate_suspending)  
            {
                    newState = WorkstationPowerMode.full_hibernate;
            }
            else if (wksAction.EventId.EventCode == (int)ReportEvent.core_shutdown_service_received ||
                wksAction.EventId.EventCode == consoleShutdownWks ||
                wksAction.EventId.EventCode == (int)ReportEvent.core_power_key_button_pressed)
            {
                newState = WorkstationPowerMode.full_off;
            }

            else if (wksAction.EventId.EventCode == (int)ReportEvent.core_agent_system_standby_sleep_audit)
            {
                newState = WorkstationPowerMode.audit_standby;
            }
            else if (wksAction.EventId.EventCode == (int)ReportEvent.core_agent_system_hibernate_audit)
            {
                newState = WorkstationPowerMode.audit_hibernate;
            }
            else if (wksAction.EventId.EventCode == (int)ReportEvent.core_agent_shutdown_audit ||
                     wksAction.EventId.EventCode == (int)ReportEvent.core_power_key_button_pressed)
            {
                newState = WorkstationPowerMode.audit_off;
            }

            else if (wksAction.EventId.EventCode == (int)ReportEvent.native_suspend_sleep)
            {
                newState = WorkstationPowerMode.native_standby;
            }
            else if (wksAction.EventId.EventCode == (int)ReportEvent.native_suspend_hibernate)
            {
                newState = WorkstationPowerMode.native_hibernate;
            }
            else if (wksAction.EventId.EventCode == (int)ReportEvent.native_suspend_shutdown)
            {
                newState = WorkstationPowerMode.native_off;
            }           

            return newState;            
        }

        /// <summary>
        /// BinarySearch uses ProductEvent's default comparison, so the list must be sorted by the
        /// same ordering that LogTime equality follows here. On a miss, the complement gives the
        /// first later element. On a hit, it walks back to the first equal LogTime. Example: times
        /// [1,2,2,2,5] with 2 may hit index 2 and return 1, and 3 returns 4. The result equals
        /// Count when every element is earlier.
        /// </summary>
        private int GetIndexOfEarliestMatchOrNextActionAfter(List<ProductEvent> allActions, DateTime dtFrom)
        {
            ProductEvent searchStart = new ProductEvent();
            searchStart.LogTime = dtFrom;

            int indexOfMatchOrNextActionAfter = -1;
            int indexOfmatch = allActions.BinarySearch(searchStart);

            if (indexOfmatch < 0)
            {
                int indexOfNearestMatch = ~(indexOfmatch);                
                indexOfMatchOrNextActionAfter = indexOfNearestMatch;
            }
            else
            {
                int iModifiedIndex = indexOfmatch;

                while (iModifiedIndex >= 1)
                {
                    if (allActions[iModifiedIndex - 1].LogTime == dtFrom)
                        iModifiedIndex--;
                    else
                        break;
                }                
                indexOfMatchOrNextActionAfter = iModifiedIndex;
            }
            return indexOfMatchOrNextActionAfter;
        }

        /// <summary>
        /// Mirror image of the search above: on a hit it walks forward to the last equal LogTime,
        /// and on a miss it returns the element just before the insertion point. Example: times
        /// [1,2,2,2,5] with 3 returns 3, and 0 returns -1.
        /// </summary>
        private int GetIndexOfLastMatchOrPreviousActionBefore(List<ProductEvent> allActions, DateTime dtTo)
        {
            ProductEvent searchStart = new ProductEvent();
            searchStart.LogTime = dtTo;

            int indexOfLastMatchOrPreviousActionBefore = -1;
            int indexOfmatch = allActions.BinarySearch(searchStart);

            if (indexOfmatch < 0)
            {
                int indexOfNearestMatch = ~(indexOfmatch);
                indexOfLastMatchOrPreviousActionBefore = indexOfNearestMatch - 1;
            }
            else
            {
                int iModifiedIndex = indexOfmatch;
                
                while (iModifiedIndex < allActions.Count-1)
                {
                    if (allActions[iModifiedIndex+1].LogTime == dtTo)
                        iModifiedIndex++;
                    else
                        break;
                }                
                indexOfLastMatchOrPreviousActionBefore = iModifiedIndex;
            }

            return indexOfLastMatchOrPreviousActionBefore;
        }

        /// <summary>
        /// Writes both views of one span. Days is total hours divided by 24, fraction included, to
        /// one decimal. Hours is the remainder after whole days, to two decimals. Example: 50 hours
        /// gives days "2.1" and hours "2.00". Both values use the current culture's decimal
        /// separator.
        /// </summary>
        private static void WriteDaysHoursTags(XmlWriter writer, string tagName, TimeSpan timeSpan)
        {
            writer.WriteStartElement(tagName);
            double totalHours = timeSpan.TotalHours % 24;
            double totalDays = timeSpan.TotalHours / 24;

            writer.WriteElementString("days", totalDays.ToString("F1"));
            writer.WriteElementString("hours", totalHours.ToString("F2"));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Builds "N Day(s), H.HH Hrs" from localized words. Minutes and seconds are turned into a
        /// fraction of an hour and floored to two decimals, never rounded up. Example: 1 day
        /// 3:20:30 gives 20.5 minutes, 0.3416 hours, floored 0.34, so "1 &lt;Day&gt;, 3.34
        /// &lt;Hrs&gt;". Only exactly 1 day takes the singular word, so 0 days uses the plural.
        /// </summary>
        protected string GetString(TimeSpan ts)
        {
            string sDisplayString = null;
            string sDaysString = null;

            if (ts.Days == 1)
            {
                sDaysString = ts.Days.ToString() + " " + PowerSaveResourceMgr.GetString("tag_rep_Day") + ", ";
            }
            else
            {
                sDaysString = ts.Days.ToString() + " " + PowerSaveResourceMgr.GetString("tag_rep_Days") + ", ";
            }

            double hours = ts.Hours;
            double minutes = ts.Minutes + ts.Seconds / 60.0;
            double hoursResult = minutes / 60.0;
            double hoursRoundedTo2Decimals = Math.Floor(hoursResult * 100) / 100;
            double totalHours = hours + hoursRoundedTo2Decimals;

            string totalHoursString = totalHours.ToString("F2");

            sDisplayString = sDaysString + totalHoursString + " " + PowerSaveResourceMgr.GetString("tag_rep_Hrs");

            return sDisplayString;
        }

        /// <summary>
        /// The first event passed in always sets installed, whatever its code, even
        /// core_service_removed. After that, install and removal codes switch the state back and
        /// forth.
        /// </summary>
        private void UpdatePsStateFromActionIfApplicable(ProductEvent wksAction, ref PowerSaveState psSate)
        {
            if (psSate == PowerSaveState.notInstalled)
            {
                psSate = PowerSaveState.installed;              
            }
            else if (wksAction.EventId.EventCode.Equals((int)ReportEvent.core_service_installed))
            {
                psSate = PowerSaveState.installed;                
            }
            else if (wksAction.EventId.EventCode.Equals((int)ReportEvent.core_service_removed))
            {
                psSate = PowerSaveState.uninstalled;
            }
        }

        /// <summary>
        /// Needs the current culture name to have a region part after a hyphen. A name with no
        /// hyphen leaves one element, and index 1 throws IndexOutOfRangeException. Returns true
        /// only for the US, CA and SG regions.
        /// </summary>
        private bool IsCostUsesCents()
        {
            string sCulture = System.Globalization.CultureInfo.CurrentCulture.Name;
            string[] sCultureInfo = sCulture.Split('-');
            string sCountryCode = sCultureInfo[1];
            if (sCountryCode == "US" || sCountryCode == "CA" ||
                sCountryCode == "SG")
                return true;
            else
                return false;
        }
                
        /// <summary>
        /// Fills timesToAdd with the parts of the gap from prevActionTime to currActionTime that
        /// count, and returns true only if at least one span was added. Without between-times mode
        /// the whole gap is added, and the result is true even for a zero gap.
        /// </summary>
        bool GetTimeSpansToAddIfApplicable(ReportGenerationArgs reportGenArgs, DateTime currActionTime, DateTime prevActionTime, ref List<TimeSpan> timesToAdd)
        {             
            if (!reportGenArgs.m_bReportOnEventsBetween)
            {
                timesToAdd.Add(currActionTime - prevActionTime);
                return true;
            }
            else
            {
                // When only events between set times count, each calendar day from the day before the
                // previous action up to the current action is walked and only the part of the gap
                // inside that day's window is added. Example: window 09:00 to 17:00, previous
                // action at 08:00 and current at 18:00 on one chosen weekday gives one span of 8
                // hours. Days whose day-of-week number is not in m_csReportWeekDays add nothing.
                for (DateTime currDay= new DateTime(prevActionTime.Year, prevActionTime.Month, prevActionTime.Day, 0, 0, 0).AddDays(-1) ; currDay <= currActionTime; currDay = currDay.AddDays(1))
                {
                    DateTime endTime;
                    DateTime startTime;
                    
                    if (reportGenArgs.m_csReportWeekDays.Contains(((int)currDay.DayOfWeek).ToString()))
                    {
                        // A start time later than the end time means the window crosses midnight,
                        // so it ends at the end time on the following day. If that following
                        // weekday is not chosen, the window is cut at midnight. Example: 22:00 to
                        // 06:00 on a chosen Friday, with Saturday not chosen, covers Friday 22:00
                        // to 24:00 only.
                        if ((reportGenArgs.m_startTime.Hours > reportGenArgs.m_endTime.Hours) ||(reportGenArgs.m_startTime.Hours == reportGenArgs.m_endTime.Hours &&reportGenArgs.m_startTime.Minutes > reportGenArgs.m_endTime.Minutes))
                        {
                            endTime = new DateTime(currDay.Year, currDay.Month, currDay.Day, reportGenArgs.m_endTime.Hours, reportGenArgs.m_endTime.Minutes, 0);
                            endTime = endTime.AddDays(1);
                            if (!(reportGenArgs.m_csReportWeekDays.Contains(((int)endTime.DayOfWeek).ToString())))
                            {
                                endTime = new DateTime(currDay.Year, currDay.Month, currDay.Day, 0, 0, 0);
                                endTime = endTime.AddDays(1);
                            }
                        }
                        else
                            endTime = new DateTime(currDay.Year, currDay.Month, currDay.Day, reportGenArgs.m_endTime.Hours, reportGenArgs.m_endTime.Minutes, 0);

                        startTime = new DateTime(currDay.Year, currDay.Month, currDay.Day, reportGenArgs.m_startTime.Hours, reportGenArgs.m_startTime.Minutes, 0);
                        // Three cases: the gap starts inside the window and is cut at the window
                        // end; the gap starts before the window and is cut at the window start; or
                        // the gap starts after the window and adds nothing for that day.
                        if (prevActionTime >= startTime && prevActionTime < endTime)
                        {
                            if (currActionTime <= endTime)
                            {
                                 timesToAdd.Add(currActionTime - prevActionTime);
                            }
                            else
                            {
                                timesToAdd.Add(endTime - prevActionTime);
                            }
                            
                        }
                        else if (prevActionTime < startTime)
                        {
                            if(currActionTime >= startTime && currActionTime < endTime)
                            {
                                timesToAdd.Add(currActionTime - startTime);
                            }
                            else if (currActionTime >= endTime)
                            {
                                timesToAdd.Add(endTime - startTime);
                            }
                        }
                    }
                }
            }

            if (timesToAdd.Count > 0)
                return true;
            else
                return false;            
        }

        /// <summary>
        /// Carries the start call's arguments to the worker thread as one object. The fields are
        /// public so the worker can pass m_reportInfo by ref to CheckinReport and update it in
        /// place.
        /// </summary>
        class ReportConfigSettingsGenerationArgs
        {
            public List<WorkstationInfo> m_wksList; 
            public string m_reportName;
            public ReportId m_reportId;
            public ReportInfo m_reportInfo;
            public ICoreConsoleMultiServer m_consoleMultiServer;

            public ReportConfigSettingsGenerationArgs(List<WorkstationInfo> wksList, string reportName, ReportId reportId, ReportInfo reportInfo, ICoreConsoleMultiServer consoleMultiServer)
            {
                m_wksList = wksList;         
                m_reportName = reportName;
                m_reportId = reportId;
                m_reportInfo = reportInfo;
                m_consoleMultiServer = consoleMultiServer;
            }
        }
    }
}
