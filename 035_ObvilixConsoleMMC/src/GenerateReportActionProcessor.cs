/*
 * Runs power-save report actions on a worker thread and produces one of two results. The first is
 * an activity log for one workstation: its logged events, kept only inside installed periods and
 * inside an optional weekday and time-of-day window. The second is a savings report with one
 * ReportData per workstation taken from the reporting database. For the savings report,
 * CalculateSavings loads totals and profiles, may split the time since the last event into cost
 * slots, and calls UpdateWksPowerValuesAsPerLastEvent for each slice. That method expands the last
 * event into a timed sequence, clips each gap to the window, and adds the result to time, kWh and
 * money counters. The owner server supplies the database connection string and the group lookups,
 * and each workstation's PowerSaveWorkstationInfo.LastEventTime is moved forward as slices are
 * processed.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Messages;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using System.Xml;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Action processor for power-save reports; the base class only receives the network
    /// communication object, and everything report-specific hangs off the owner server kept below.
    /// </summary>
    internal class GenerateReportActionProcessor : ActionProcessor
    {
        /// <summary>
        /// Stores the owner server, whose RDBConnectionString and GroupsManager are read during
        /// savings reports, and the power-save loadin; both are held for the processor's lifetime.
        /// </summary>
        public GenerateReportActionProcessor(INetworkCommunication netComm, PowerSaveLoadin powerSaveLoadin, ICoreServer ownerServer)
            : base(netComm)
        {
            m_OwnerServer = ownerServer;
            m_powerSaveLoadin = powerSaveLoadin;
        }

        /// <summary>
        /// Reports the id this processor is registered under; the work method still branches on the
        /// id carried by the incoming action params, not on this value.
        /// </summary>
        public override Obvilix.Console.SDK.ActionId ActionId
        {
            get
            {
                return PowerSaveConstants.powerSaveConfig;
            }
        }

        /// <summary>
        /// Main worker thread
        /// </summary>		
        public override void ProcessActionThreadProc(object actionThreadProcInfoObj)
        {

            // The thread entry point receives an object, so this cast throws InvalidCastException
            // if anything other than an ActionThreadProcInfo is passed in.
            ActionThreadProcInfo threadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;

            // An activity-report request returns its own result type and must stop here, since the
            // savings path below expects the params and produces a different result class.
            if (threadProcInfo.TaskActionParams.ActionId == PowerSaveConstants.powerSaveSystemActivityReport)
            {
                GenerateSystemActivityReportActionResult taskActivityResult = RetrieveProductEventData(threadProcInfo);
                threadProcInfo.Done(taskActivityResult);

                return;
            }

            // Nothing later in this method changes the failure code, so a report with an empty
            // data list is still returned as no_failure.
            GenerateReportActionResult ActionResult = new GenerateReportActionResult(PowerSaveActionFailureCode.no_failure);

            // Throws InvalidCastException before any database work if the params are not
            // GenerateReportActionParams.
            GenerateReportActionParams genRepParams = (GenerateReportActionParams)threadProcInfo.TaskActionParams;

            // All database access and per-workstation computation happens inside CalculateSavings;
            // the returned list may be empty but is never null.
            ActionResult.ReportDataItems = CalculateSavings(threadProcInfo);

            // Done hands the finished result back through the thread-proc info; it is called
            // exactly once on each path through this method.
            threadProcInfo.Done(ActionResult);

        }

        /// <summary>
        /// Predicate used by FilterEvents when no installed period exists. It matches any event of
        /// the power-save product, plus codes 1206 and 1300 from any product, so those are stripped
        /// while other core events stay.
        /// </summary>
        private static bool PowerSaveEvent(ProductEvent e)
        {
            if (e.EventId.ProductId.Equals(PowerSaveConstants.ProductId) || e.EventId.EventCode.Equals(1206) || e.EventId.EventCode.Equals(1300))
                return true;
            return false;
        }

        /// <summary>
        /// Builds the activity result for the single workstation named in threadProcInfo. On empty
        /// history or missing status data it returns the result with a null ProductEventList, and
        /// otherwise it fills name, address and the filtered event list.
        /// </summary>
        private GenerateSystemActivityReportActionResult RetrieveProductEventData(ActionThreadProcInfo threadProcInfo)
        {
            GenerateSystemActivityReportActionResult taskActivityResult = new GenerateSystemActivityReportActionResult(PowerSaveActionFailureCode.no_failure);
            GenerateReportActionParams genRepParams = (GenerateReportActionParams)threadProcInfo.TaskActionParams;
            ReportGenerationArgs reportGenArgs = genRepParams.ReportGenerationArgumets;

            // The data store helper comes from the thread-proc info; both the log history and the
            // status queries below go through it.
            DataStoreAccessHelper dsHelper = threadProcInfo.DataStoreAccessHelper;
            // The data store calls take a list of workstations, so the one target workstation is
            // wrapped in a one-element list.
            List<WorkstationId> selectedWorkstations = new List<WorkstationId>();
            selectedWorkstations.Add(threadProcInfo.WorkstationId);
            // This allocation is immediately replaced by the DataMap returned from the log history
            // query.
            Dictionary<WorkstationId, List<ProductEvent>> ProductEventMap = new Dictionary<WorkstationId, List<ProductEvent>>();
            // Both id lists request codes 1206 and 1300 under the same product, so the combined
            // list passed to GetLogHistory names those two ids twice.
            List<ProductEventId> productIds = GetPowerSaveEvents();
            List<ProductEventId> coreEvents = GetCoreConsoleEvents();
                        
            // AddRange appends the core-console ids after the power-save ids, so the query covers
            // both sets in one call.
            productIds.AddRange(coreEvents);
            // The history query is bounded by the report's m_dtFrom and m_dtTo, before any
            // install-period or time-of-day filtering is applied.
            LogHistoryResult res = dsHelper.GetLogHistory(selectedWorkstations, productIds, reportGenArgs.m_dtFrom, reportGenArgs.m_dtTo);
            ProductEventMap = res.DataMap;

            // No history at all yields a null event list, not an empty one, and the status query
            // below is skipped.
            if (ProductEventMap == null || ProductEventMap.Count == 0)
            {
                taskActivityResult.ProductEventList = null;
                return taskActivityResult;
            }

            // Indexing throws KeyNotFoundException if the map is non-empty but keyed by other
            // workstations; this list instance is the one later filtered in place.
            List<ProductEvent> allEvents = ProductEventMap[selectedWorkstations[0]];

            // Get the wks name and IP address to be part of the report
            StatusDataResult sdRes = dsHelper.GetStatusData(selectedWorkstations);
            // Status data supplies the machine name, IP and MAC shown on the report.
            Dictionary<WorkstationId, WorkstationStatus> retMap = sdRes.Data;
            // A workstation without status data gets a null event list, even though its event
            // history was found.
            if (!retMap.ContainsKey(threadProcInfo.WorkstationId))
            {
                taskActivityResult.ProductEventList = null;
                return taskActivityResult;
            }
            // Only the status items are examined; each is matched by the string form of its
            // StatusItemId.
            List<StatusItem> res2 = retMap[threadProcInfo.WorkstationId].StatusItems;

            foreach (StatusItem stat in res2)
            {
                // A null Value leaves the corresponding report field at whatever the result
                // constructor set.
                if (stat.StatusItemId.ToString().Equals("MachineName") && stat.Value != null)
                {
                    taskActivityResult.WorkstationName = stat.Value.ToString();
                }
                else if (stat.StatusItemId.ToString().Equals("IpAddresses") && stat.Value != null)
                {
                    string[] allIpAddress = stat.Value.ToString().Split(',');
                    for (int i = 0; i < allIpAddress.Length; i++)
                    {
                        if (!allIpAddress[i].Equals("0.0.0.0"))
                        {
                            taskActivityResult.WorkstationIpAddress = allIpAddress[i];
                            break;
                        }
                    }
                }
                else if (stat.StatusItemId.ToString().Equals("MacAddresses") && stat.Value != null)
                {
                    // Split always returns at least one element, so index 0 exists even for an
                    // empty string; only the first MAC is reported.
                    string[] allMacAddress = stat.Value.ToString().Split(',');
                    taskActivityResult.WorkstationMacAddress = allMacAddress[0];
                }
            }
            
            // This is the same list object held in the history map, not a copy.
            List<ProductEvent> wksPowerSaveEvents = allEvents;
            
            // The copy is the unchanging source FilterEvents uses to find install periods, while
            // the original list has events removed from it during that pass.
            List<ProductEvent> wksPowerSaveEvents1 = new List<ProductEvent>();
            wksPowerSaveEvents1.AddRange(wksPowerSaveEvents);
            // Filter out events outside the periods in which power saving was installed
            FilterEvents(wksPowerSaveEvents1, ref wksPowerSaveEvents);

            // Filter out events as per user time window selected
            FilterEventsByTimeSpan(reportGenArgs, ref wksPowerSaveEvents);



            // Events are appended in log-history order after both filters into the result's
            // existing list.
            foreach (ProductEvent eventSel in wksPowerSaveEvents)
            {
                 taskActivityResult.ProductEventList.Add(eventSel);
            }
            
            // On this path the workstation name, address and MAC fields are whatever the status
            // loop found; unmatched status items leave them unset.
            return taskActivityResult;
            
        }

        /// <summary>
        /// Applies the report's weekday and time-of-day window to event timestamps when
        /// m_bReportOnEventsBetween is set, and otherwise leaves the list untouched.
        /// </summary>
        private void FilterEventsByTimeSpan(ReportGenerationArgs reportGenArgs, ref List<ProductEvent> wksPowerSaveEvents)
        {
            if (reportGenArgs.m_bReportOnEventsBetween)
            {
                // A new list is built and swapped in through the ref parameter, so the list passed
                // in is not modified.
                List<ProductEvent> newList = new List<ProductEvent>();
                foreach (ProductEvent productEvent in wksPowerSaveEvents)
                {
                    // The weekday set is a string of digits tested with Contains, using DayOfWeek
                    // as an int where Sunday is 0. With "12345" a Tuesday event checks "2" and
                    // passes, while a Sunday event checks "0" and is dropped.
                    if (reportGenArgs.m_csReportWeekDays.Contains(((int)productEvent.LogTime.DayOfWeek).ToString()))
                    {
                        // Comparisons use raw ticks, so the full sub-second precision of the log
                        // time counts.
                        long dtEvent = productEvent.LogTime.Ticks;
                        // Start and end are first placed on the event's own calendar day, to the
                        // second.
                        DateTime dtStart = new DateTime(productEvent.LogTime.Year,
                            productEvent.LogTime.Month,
                            productEvent.LogTime.Day,
                            reportGenArgs.m_startTime.Hours,
                            reportGenArgs.m_startTime.Minutes,
                            reportGenArgs.m_startTime.Seconds);

                        DateTime dtEnd = new DateTime(productEvent.LogTime.Year,
                            productEvent.LogTime.Month,
                            productEvent.LogTime.Day,
                            reportGenArgs.m_endTime.Hours,
                            reportGenArgs.m_endTime.Minutes,
                            reportGenArgs.m_endTime.Seconds);

                        // A start later than the end means an overnight window such as 22:00 to
                        // 06:00, which belongs to two calendar days.
                        if (reportGenArgs.m_startTime.Ticks > reportGenArgs.m_endTime.Ticks)
                        {
                            // An event before the start time, such as 03:00, belongs to the window
                            // that opened the previous evening, so the start moves back one day.
                            if ((reportGenArgs.m_startTime.Ticks > productEvent.LogTime.TimeOfDay.Ticks))
                            {
                                dtStart = dtStart.Subtract(new TimeSpan(1, 0, 0, 0));
                                // If the previous day is not selected, the window is clipped to
                                // begin at the event day's midnight. For example, a Tuesday 03:00
                                // event with Monday unselected is tested against 00:00 to 06:00
                                // Tuesday.
                                if (!reportGenArgs.m_csReportWeekDays.Contains(((int)dtStart.DayOfWeek).ToString()))
                                    dtStart = new DateTime(productEvent.LogTime.Year,
                            productEvent.LogTime.Month,
                            productEvent.LogTime.Day,
                            0,
                            0,
                            0);
                            }
                            else
                            {
                                // An event at or after the start time, such as 23:00, belongs to
                                // the window that closes the next morning, so the end moves
                                // forward one day.
                                dtEnd = dtEnd.AddDays(1);
                                // If the next day is not selected, the window ends at the
                                // following midnight instead of the next morning's end time.
                                if (!reportGenArgs.m_csReportWeekDays.Contains(((int)dtEnd.DayOfWeek).ToString()))
                                {
                                    dtEnd = new DateTime(productEvent.LogTime.Year,
                            productEvent.LogTime.Month,
                            productEvent.LogTime.Day,
                            0,
                            0,
                            0);
                                    // The midnight is built on the event day and then advanced one
                                    // day, so it is the midnight that closes the event day.
                                    dtEnd = dtEnd.AddDays(1);
                                }
                            }
                        }

                        // Both bounds are strict, so an event logged exactly at the start or end
                        // instant is excluded.
                        if (dtEvent > dtStart.Ticks && dtEvent < dtEnd.Ticks)
                        {
                            newList.Add(productEvent);
                        }
                    }
                }
                // Replaces the caller's reference only when the window filter is active.
                wksPowerSaveEvents = newList;
            }
        }

		/// <summary>
		/// Calculate time of different power save states
		/// </summary>
        protected List<ReportData> CalculateSavings(ActionThreadProcInfo threadProcInfo)
		{
			// Builds one ReportData per workstation. The reporting database supplies totals and
			// profiles, the generator supplies prior accumulated values, and
			// UpdateWksPowerValuesAsPerLastEvent adds the time since each workstation's last
			// recorded event. Workstations outside a selected custom group are removed at the end.
			GenerateReportActionParams genRepParams = (GenerateReportActionParams)threadProcInfo.TaskActionParams;
            ReportGenerationArgs reportGenArgs = genRepParams.ReportGenerationArgumets;
            // The report end time doubles as the default first-event time for workstations treated
            // as not installed.
            DateTime reportDuration = reportGenArgs.m_dtTo;

            WorkstationReportGenerator wksReportGen = new WorkstationReportGenerator();
            // Any report type other than fullOperation puts the generator into audit mode.
            wksReportGen.PowerSaveReportMode = reportGenArgs.m_psReportType == PSReportType.fullOperation ? EPowerSaveMode.full : EPowerSaveMode.audit;

            // Every query in this method goes through this handler, opened with the owner server's
            // reporting connection string.
            ReportingDatabaseHandler dbHandler = new ReportingDatabaseHandler(m_OwnerServer.RDBConnectionString);
            
            // Power cost info is loaded only for time-window reports.
            if(reportGenArgs.m_bReportOnEventsBetween)
            {
                Dictionary<int, float> powerCostInfo = dbHandler.GetPowerCostInfo();
                wksReportGen.SetPowerCostInfo(powerCostInfo);
            }
            // The generator must hold the report arguments and workstation info before the summary
            // passes below call back into it.
            wksReportGen.ReportGenerationArguments = reportGenArgs;

            // Totals are keyed by an int id and cover only the selected workstations on the given
            // server.
            Dictionary<int, PowerSaveWorkstationInfo> wksTotals = dbHandler.GetInfoForAllWorkstations(genRepParams.SelectedWorkstations, genRepParams.ServerId);

            wksReportGen.SetWorkstationInfo(wksTotals);



            List<ReportData> wksReportingData = new List<ReportData>();

            // With no workstations, an empty list is returned without running either summary pass.
            if ((wksTotals == null || wksTotals.Count == 0))
                return wksReportingData;


            // Process entries from Common_PowerSaving_Savings first
            dbHandler.ProcessSavingsSummaries(wksTotals, reportGenArgs, wksReportGen.ProcessSavingsRecord);

            // Then process entries from Common_PowerSaving_Consumption
            dbHandler.ProcessConsumptionSummaries(wksTotals, reportGenArgs, wksReportGen.ProcessConsumptionRecord);

            // Values found here after both summary passes seed each workstation's running totals;
            // a workstation missing from this dictionary starts from a new WorkstationPowerValues.
            Dictionary<int, WorkstationPowerValues> wksTotalsBefore = wksReportGen.WorkstationTotals;

            // Fill out the data structure for the UI report to display
            ConsumptionProfile defaultConsumptionProfile = dbHandler.GetConsumptionProfile("Default Consumption Profile");

            // Each workstation gets one ReportData, filled from its database totals and the report
            // window before any power figures are computed.
            foreach (KeyValuePair<int, PowerSaveWorkstationInfo> wksInfo in wksTotals)
            {
                ReportData wksPowerData = new ReportData();
                wksPowerData.timeWindowStart = reportGenArgs.m_dtFrom;
                wksPowerData.timeWindowEnd = reportGenArgs.m_dtTo;
                wksPowerData.bIncludeWinPowerPlan = reportGenArgs.m_bIncludeWinPowerPlan;
                // Stays at the report end only for workstations judged not installed; installed
                // ones have it replaced by their first event time.
                wksPowerData.firstEventDateTime = reportDuration;
                wksPowerData.wksGuid = wksInfo.Value.WorkstationGuid.ToString();
                wksPowerData.wksIpAddress = wksInfo.Value.IpAddress;
                wksPowerData.wksMacAddress = wksInfo.Value.MacAddress;

                // The entry is added before it is fully filled, so the group filter at the end can
                // remove this same instance by reference.
                wksReportingData.Add(wksPowerData);
                wksPowerData.wksName = wksInfo.Value.WorkstationName;
                wksPowerData.ServerId = wksInfo.Value.ServerId;

                // Installed is the default, cleared only by the test below.
                wksPowerData.bPowerSaveInstalled = true;
                // A workstation counts as not installed if its first event is at or after the
                // report end, or if its last event is code 1022 and falls at or before the report
                // start. For a report of 1 to 31 March, a first event on 2 April clears the flag.
                if ((wksInfo.Value.FirstEventTime >= reportGenArgs.m_dtTo) || ((wksInfo.Value.LastEvent == 1022) && (reportGenArgs.m_dtFrom >= wksInfo.Value.LastEventTime)))
                {
                    //Here we have a workstation which has no records or its LastEvent record is uninstalled
                    //So mark this wks as not having powersave as till the report duration 
                    wksPowerData.bPowerSaveInstalled = false;
                }
                else
                {
                    // Fields from here on are set only for installed workstations; not-installed
                    // entries keep their defaults.
                    wksPowerData.ECPName = wksInfo.Value.EcpName;

                    // The four wattages are copied from a profile into a fresh PowerData, which is
                    // then shared by every update call for this workstation.
                    PowerData powerDataToUse = new PowerData();
                    ConsumptionProfile consumptionProfileFound = null;
                    // The default profile was fetched once before the loop, so workstations using
                    // it avoid another query.
                    if (wksInfo.Value.EcpName.Equals("Default Consumption Profile"))
                    {
                        consumptionProfileFound = defaultConsumptionProfile;
                    }
                    else
                    {
                        consumptionProfileFound = dbHandler.GetConsumptionProfile(wksInfo.Value.EcpName);
                    }

                    //consumption profile is found successfully
                    if (consumptionProfileFound != null)
                    {
                        // The profile found is stored on the report entry, and its wattages drive
                        // every kWh figure below.
                        wksPowerData.consumptionProfile = consumptionProfileFound;

                        powerDataToUse.MonitorOnPowerW = consumptionProfileFound.MonitorOnPowerW;
                        powerDataToUse.MonitorStandbyPowerW = consumptionProfileFound.MonitorStandbyPowerW;
                        powerDataToUse.ComputerOnPowerW = consumptionProfileFound.ComputerOnPowerW;
                        powerDataToUse.ComputerStandbyPowerW = consumptionProfileFound.ComputerStandbyPowerW;
                    }
                    else
                    {
                        // When the named profile cannot be found, the default profile is used.
                        // This requires the default lookup above to have returned a profile,
                        // because its wattages are read directly.
                        wksPowerData.consumptionProfile = defaultConsumptionProfile;

                        powerDataToUse.MonitorOnPowerW = defaultConsumptionProfile.MonitorOnPowerW;
                        powerDataToUse.MonitorStandbyPowerW = defaultConsumptionProfile.MonitorStandbyPowerW;
                        powerDataToUse.ComputerOnPowerW = defaultConsumptionProfile.ComputerOnPowerW;
                        powerDataToUse.ComputerStandbyPowerW = defaultConsumptionProfile.ComputerStandbyPowerW;
                    }

                    wksPowerData.PolicyName = wksInfo.Value.PolicyName;

                    //Now set the first event time
                    wksPowerData.firstEventDateTime = wksInfo.Value.FirstEventTime;
                    WorkstationPowerValues data;
                    // Missing generator totals start from zero through a new instance rather than
                    // failing.
                    if (!wksTotalsBefore.TryGetValue(wksInfo.Key, out data))
                    {
                        data = new WorkstationPowerValues();
                    }

                    // Cost events are looked up through the policy id resolved from the
                    // workstation's policy name.
                    int policyId = dbHandler.GetPolicyIdFromName(wksInfo.Value.PolicyName);
                    // The number of cost events decides between a per-slot price split and a
                    // single flat price.
                    List<EnergyCostEvent> coatEvents = dbHandler.GetEnergyCostEvents(policyId);
                    // Two or more cost events mean time-of-use pricing, so the elapsed time is cut
                    // into priced slices.
                    if (coatEvents != null && coatEvents.Count > 1)
                    {
                        // The cost events are turned into per-weekday slot tables that
                        // SplitCostEventTime reads by day flag.
                        WeekdaysCostTimeSlots weekdaysCostTimeSlots = ExtractCostTimeSlotsInfo.ExtractCostTimeSlotsInfoFromCostEvents(coatEvents);

                        List<DateTime> currentEventSplitToPerDayEvents;
                        // Splitting runs from the last event up to the current clock time, not the
                        // report end, with one boundary per midnight in between.
                        SplitCurrentEventIntoPerDayEvents(wksInfo.Value.LastEventTime, DateTime.Now, out currentEventSplitToPerDayEvents);

                        for (int i = 0; i < currentEventSplitToPerDayEvents.Count; i++)
                        {
                            DateTime currEventTime = currentEventSplitToPerDayEvents[i];
                            
                            // Each day boundary is split further at the cost-slot ends that fall
                            // between the running last event time and that boundary.
                            List<CostTimeSplit> costTimeSplits = SplitCostEventTime(currEventTime, wksInfo.Value.LastEventTime, weekdaysCostTimeSlots);

                            foreach (CostTimeSplit costTimeSplit in costTimeSplits)
                            {
                                // Each slice is priced at its slot's cost, so the money figures
                                // use that slot's rate.
                                powerDataToUse.ElectrictyPriceMoneyUnitsPerKWh = costTimeSplit.PowerCost;
                                currEventTime = costTimeSplit.EventTime;
                                // Each slice ends at the slot end time, so one update call covers
                                // exactly one priced stretch.
                                UpdateWksPowerValuesAsPerLastEvent(wksInfo.Value, wksPowerData, reportGenArgs, powerDataToUse, data, currEventTime);
                                // Advancing LastEventTime makes the next slice start where this
                                // one ended; it also changes the shared workstation info object.
                                wksInfo.Value.LastEventTime = currEventTime;
                            }
                            
                        }
                    }
                    else //if there is only one or none cost event
                    {
                        // A single cost event sets one flat price; with none, the price stays at
                        // PowerData's default.
                        if(coatEvents!=null && coatEvents.Count == 1)
                            powerDataToUse.ElectrictyPriceMoneyUnitsPerKWh = coatEvents[0].Cost;

                        // Without a split, one update covers the time from the last event to the
                        // report window end.
                        UpdateWksPowerValuesAsPerLastEvent(wksInfo.Value, wksPowerData, reportGenArgs, powerDataToUse, data, wksPowerData.timeWindowEnd);
                    }
                    // Report fields take the accumulated totals rather than the per-call values
                    // the update wrote, so multi-slice results are summed.
                    wksPowerData.MonitorStandbyAndOff = data.MonitorStandbyTime;
                    wksPowerData.PcStandby = data.ComputerStandbyTime;
                    wksPowerData.PcOffAndHibernate = data.ComputerOff;

                    wksPowerData.energySavedInKWHUnits = data.AccumulatedPowerSaved;
                    wksPowerData.savingsInMoneyUnits = data.AccumulatedSavings;

                        // Consumption figures likewise come from the running totals across all
                        // update calls.
                        wksPowerData.energyConsumedInKWHUnits = data.AccumulatedPowerConsumed;
                        wksPowerData.consumptionInMoneyUnits = data.AccumulatedConsumptions;

                    // The reporting server name is this process's own machine name.
                    wksPowerData.wksReportingServerName = System.Environment.MachineName;

                    // The Windows-plan buckets are copied separately so the report can show them
                    // apart from product savings.
                    wksPowerData.WindowsMonitorStandbyAndOff = data.WindowsMonitorStandBy;
                    wksPowerData.WindowsPcStandby = data.WindowsComputerStandby;
                    wksPowerData.WindowsPcOffAndHibernate = data.WindowsComputerOff;

                    // Custom workstation group reports attach per-group figures and drop
                    // workstations that fall outside the selected group tree.
                    if (reportGenArgs.m_ePSCustomReportType == PSCustomReportType.customWorkstationGroup)
                    {
                        // The flag stays true until at least one qualifying group is found for
                        // this workstation.
                        bool workstationGroupEmpty = true;
                        // Group membership is looked up by the workstation GUID through the owner
                        // server's groups manager.
                        List<GroupId> groupIds = this.m_OwnerServer.GroupsManager.GetAllGroups(wksInfo.Value.WorkstationGuid);
                    
                        // Each kept workstation gets its own map keyed by group id string,
                        // starting with a count of one, so the figures can be summed per group
                        // elsewhere.
                        wksPowerData.CustomGroupNameToData = new Dictionary<string, CustomGroupData>();
                        foreach (GroupId groupId in groupIds)
                        {
                            // Groups whose info cannot be read are skipped, as are groups not
                            // below the fixed parent in the walk.
                            GroupInfo  groupInfo = this.m_OwnerServer.GroupsManager.GetGroupInfo(groupId);
                            if (groupInfo != null && IsGroupSubGroupOfCustomWorkstationGroup(groupId))
                            {
                                CustomGroupData customGroupData = new CustomGroupData();
                                customGroupData.CustomGroupName = groupInfo.Name;
                                customGroupData.wksCount = 1;
                                // Energy and money values are rounded to two decimals by
                                // formatting with "F2" and parsing back, both in the current
                                // culture.
                                customGroupData.totalEnergyConsumed = double.Parse(wksPowerData.energyConsumedInKWHUnits.ToString("F2"));
                                customGroupData.totalEnergySaved = double.Parse(wksPowerData.energySavedInKWHUnits.ToString("F2"));
                                customGroupData.totalSavings = double.Parse(wksPowerData.savingsInMoneyUnits.ToString("F2"));
                                // Add throws ArgumentException if the same group id string appears
                                // twice for one workstation.
                                wksPowerData.CustomGroupNameToData.Add(groupInfo.Id.ToString(), customGroupData);
                                workstationGroupEmpty = false;
                            }
                        }
                        // A workstation with no qualifying group is removed from the report.
                        if (workstationGroupEmpty) //remove this wks.. since it is not SUB-subbgroup of selected CustomWKSGroup
                        {
                            // Removal works by reference because the entry was added to the list
                            // earlier in this iteration.
                            wksReportingData.Remove(wksPowerData);
                        }
                    }
                }
            }

            // The list holds installed and not-installed entries alike, minus any removed by the
            // group filter.
            return wksReportingData;
		}

        /// <summary>
        /// Walks parent links upward from the given group and returns true as soon as a parent's
        /// string form equals the fixed group id. The group itself is never compared, only its
        /// ancestors. It returns false at a group with no parent or when group info is missing.
        /// </summary>
        private bool IsGroupSubGroupOfCustomWorkstationGroup(GroupId groupId)
        {
            bool found = false;
            GroupId parentGroupId = groupId;
            while (true)
            {
                GroupInfo groupDetails = this.m_OwnerServer.GroupsManager.GetGroupInfo(parentGroupId);
                if (groupDetails != null && groupDetails.Parent != null)
                {
                    if (groupDetails.Parent.ToString().Equals("{ccb9643a-4afb-457a-b463-9eb2a2e85f73}"))
                    {
                        found = true;
                        break;
                    }
                    // Climbing continues from the parent; the loop ends only on a match, a missing
                    // group or a null parent.
                    parentGroupId = groupDetails.Parent;
                }
                else
                    break;
            }
            return found;
        }

        /// <summary>
        /// Produces the slice end points from a last event to a current time: each midnight after
        /// the last event's date, up to and including the current date, then the current time
        /// itself. Last 10 March 22:00 and now 12 March 09:00 give 11 March 00:00, 12 March 00:00
        /// and 12 March 09:00. On the same day the list holds only the current time.
        /// </summary>
        private void SplitCurrentEventIntoPerDayEvents(DateTime lastEventTime, DateTime currEventTime, out List<DateTime> currEventTimeParts)
        {
            currEventTimeParts = new List<DateTime>();

            DateTime startTime = lastEventTime.Date;

            while (startTime < currEventTime.Date)
            {
                startTime = startTime.AddDays(1);
                currEventTimeParts.Add(startTime);
            }
            // The exact current time is always the final entry, so the last slice ends there.
            currEventTimeParts.Add(currEventTime);
        }

        /// <summary>
        /// Splits the costs as per the cost time slots is received as argument.
        /// </summary>
        private List<CostTimeSplit> SplitCostEventTime(DateTime currEventTime, DateTime lastEventTime, WeekdaysCostTimeSlots weekdaysCostTimeSlots)
        {
            // Returns the priced slice end points between lastEventTime and currEventTime, both
            // measured in minutes from the midnight of lastEventTime's day, in the order the day's
            // slots are listed.
            List<CostTimeSplit> splitedTimes = new List<CostTimeSplit>();

            DateTime startTime = new DateTime(lastEventTime.Year, lastEventTime.Month, lastEventTime.Day, 0,0,0);

            // Both offsets are in minutes from that midnight; for the next midnight the current
            // offset is 1440.
            double timeSpanAsPreviousState = (lastEventTime - startTime).TotalMinutes;
            double timeSpanAsCurrentState = (currEventTime - startTime).TotalMinutes;

            // Converts DayOfWeek into a single-bit flag: Sunday 0 becomes 1, Monday 1 becomes 2,
            // and Saturday 6 becomes 64. The dictionary lookup throws KeyNotFoundException if that
            // day has no slot table.
            DaysOfTheWeek currentDay = (DaysOfTheWeek)(short)(Math.Pow(2,(int)startTime.DayOfWeek));
            DayCostTimeSlots weekDayCostTimeSlots = weekdaysCostTimeSlots.Data[currentDay];
            bool firstTimeSplitAdded = false;
            foreach (CostTimeSlot costTimeSlot in weekDayCostTimeSlots.CostTimeSlots)
            {
                // A slot is used when it overlaps the span. The >= test also takes a slot that
                // ends exactly at the previous offset, which gives a zero-length first slice.
                if (costTimeSlot.EndTimeInMinutes >=timeSpanAsPreviousState && costTimeSlot.StartTimeInMinutes <= timeSpanAsCurrentState)
                {
                        CostTimeSplit costTimeSplit = new CostTimeSplit();
                            if (!firstTimeSplitAdded)
                            {
                                // The first overlapping slot ends at its own end or at the current
                                // offset, whichever is earlier. With slots 0 to 420, 420 to 1320
                                // and 1320 to 1440, a last event at 06:00 (360) and current time
                                // 1440, the result is 07:00, 22:00 and 24:00, each carrying its
                                // slot's cost.
                                double endTimeInMins = costTimeSlot.EndTimeInMinutes > timeSpanAsCurrentState ? timeSpanAsCurrentState : costTimeSlot.EndTimeInMinutes;
                                costTimeSplit.EventTime = startTime.AddMinutes(endTimeInMins);
                                costTimeSplit.PowerCostId = costTimeSlot.PowerCostId;
                                costTimeSplit.PowerCost = costTimeSlot.PowerCost;
                                splitedTimes.Add(costTimeSplit);
                                firstTimeSplitAdded = true;

                            }
                            else if (costTimeSlot.EndTimeInMinutes <= timeSpanAsCurrentState)
                            {
                                // Later slots that finish by the current offset end at their own
                                // slot end.
                                costTimeSplit.EventTime = startTime.AddMinutes(costTimeSlot.EndTimeInMinutes);
                                costTimeSplit.PowerCostId = costTimeSlot.PowerCostId;
                                costTimeSplit.PowerCost = costTimeSlot.PowerCost;
                                splitedTimes.Add(costTimeSplit);
                            }
                            else if (costTimeSlot.EndTimeInMinutes > timeSpanAsCurrentState)
                            {
                                // The first later slot that runs past the current offset is cut
                                // there, and the loop stops.
                                costTimeSplit.EventTime = startTime.AddMinutes(timeSpanAsCurrentState);
                                costTimeSplit.PowerCostId = costTimeSlot.PowerCostId;
                                costTimeSplit.PowerCost = costTimeSlot.PowerCost;
                                splitedTimes.Add(costTimeSplit);
                                break;
                            }

                 
                }
            }
            return splitedTimes;
        }

		private void UpdateWksPowerValuesAsPerLastEvent(PowerSaveWorkstationInfo powerSaveWorkstationInfo, ReportData report, ReportGenerationArgs reportGenArgs, PowerData powerDataToUse, WorkstationPowerValues data, DateTime endTime)
		{
            // Adds to the report and the running totals the power-state time between the
            // workstation's last event and endTime, clipped to the report window. The state is
            // taken from the last event, or from the sequence built from its XML, and is then
            // converted to kWh and money.
            if (powerSaveWorkstationInfo.LastEventTime < report.timeWindowStart)
            {
                // A last event older than the report start is moved up to the start, so time
                // before the window is never counted; this changes the shared workstation info
                // object.
                powerSaveWorkstationInfo.LastEventTime = report.timeWindowStart;
            }

			// If the last event lies after endTime, nothing is added and the report and totals
			// stay as they were.
			if (powerSaveWorkstationInfo.LastEventTime <= endTime )
			{
				// The energy figure is captured first because GetPowerSavedPerKWHours adds
				// straight into the report; the difference later gives this call's saving alone.
				double energySavedBefore = report.energySavedInKWHUnits;
				 MonitorPowerMode psMode_Monitor                     = MonitorPowerMode.notPowerSaving;
				 WorkstationPowerMode psMode_Pc                              = WorkstationPowerMode.notPowerSaving;
				ProductEvent productEvent;
                
                // Codes 1206 and 1212 are rebuilt under the core loadin product id, and every
                // other code under the power-save product id.
                if (powerSaveWorkstationInfo.LastEvent == 1206 || powerSaveWorkstationInfo.LastEvent == 1212)
                {
                    productEvent = new ProductEvent(new ProductEventId(PowerSaveConstants.CoreLoadinProductId, (int)powerSaveWorkstationInfo.LastEvent), powerSaveWorkstationInfo.LastEventTime);
                }
                else
                {
                    productEvent = new ProductEvent(new ProductEventId(PowerSaveConstants.ProductId, (int)powerSaveWorkstationInfo.LastEvent), powerSaveWorkstationInfo.LastEventTime);
                }

                // Code 1036 leaves both modes at notPowerSaving, so its time counts only as PC
                // full on.
                if (powerSaveWorkstationInfo.LastEvent != 1036)
                {
                    // With no previous state passed, a code the PC mapping does not know yields
                    // notPowerSaving.
                    psMode_Monitor  = GetMonitorStateFromAction(productEvent);
                    psMode_Pc = GetPcStateFromAction(productEvent);
                }
				TimeSpan sMonitorStandbyAndOff				= TimeSpan.Zero;
				TimeSpan sPcStandby                    = TimeSpan.Zero;
				TimeSpan sPcOffAndHibernate            = TimeSpan.Zero;
                TimeSpan sPcFullOn                     = TimeSpan.Zero;
                TimeSpan sPcPartialOnWithMonitorOff    = TimeSpan.Zero;
                TimeSpan sPcPartialOnWithPcStandby     = TimeSpan.Zero;
                TimeSpan sPcPartialOnWithPcHibernateOrOff = TimeSpan.Zero;
                TimeSpan wksMonitorStandbyAndOff       = TimeSpan.Zero;
                TimeSpan wksPcStandby                  = TimeSpan.Zero;
                TimeSpan wksPcOffAndHibernate          = TimeSpan.Zero;

                

				PowerSaveState psState                                = PowerSaveState.notInstalled;
                // Code 1022 marks the state uninstalled, which stops AddPcOnTimeIfApplicable from
                // counting any on-time; every other code counts as installed.
                psState = productEvent.EventId.EventCode.Equals(1022) ? PowerSaveState.uninstalled : PowerSaveState.installed;
				
                List<ProductEvent> tempList = new List<ProductEvent>();

                bool updatedTime = false;

                // Only a last event that maps to full monitor standby-and-off is expanded from its
                // extra XML data. Its log time is first set to endTime so that the expanded
                // sequence closes at the slice end.
                if (psMode_Monitor == MonitorPowerMode.full_standbyAndOff)
                {
                    productEvent.LogTime = endTime;
                    tempList = ParseLastEventExtraDataXml(productEvent, powerSaveWorkstationInfo);
                }

                // In every other case the list stays empty, which sends control to the single-span
                // branch.
                List<ProductEvent> wksPowerSaveEvents = tempList;
				int psCount              = wksPowerSaveEvents.Count;
				DateTime psEventTime     = powerSaveWorkstationInfo.LastEventTime;
				// The stored native action from the database sets which Windows-plan bucket, if
				// any, the first span falls into.
				PowerAction psNativeAction = (PowerAction)powerSaveWorkstationInfo.LastNativePowerAction;

                // With no expanded events, a single span from the last event to endTime is split
                // by the report window and counted in the last event's state.
                if (psCount == 0)
                {
                    List<TimeSpan> timesToAdd = new List<TimeSpan>();
                    DateTime tempObj = endTime;
                    //Fill a list of time spans between the specified time span to add. This list when non-empty is returned by this method.
                    if (GetTimeSpansToAddIfApplicable(reportGenArgs, tempObj, psEventTime, ref timesToAdd))
                    {
                        foreach (TimeSpan timeToAdd in timesToAdd)
                        {
                            AddSavingsTimeIfApplicable(psNativeAction, psMode_Monitor, psMode_Pc, timeToAdd, report, reportGenArgs.m_psReportType, powerDataToUse, ref sMonitorStandbyAndOff, ref wksMonitorStandbyAndOff, ref sPcStandby, ref wksPcStandby, ref sPcOffAndHibernate, ref wksPcOffAndHibernate);
                            AddPcOnTimeIfApplicable(psMode_Pc, psMode_Monitor, psState, timeToAdd, ref sPcFullOn, ref sPcPartialOnWithMonitorOff, ref sPcPartialOnWithPcStandby, ref sPcPartialOnWithPcHibernateOrOff);
                            updatedTime = true;
                        }
                    }
                }
                else
                {
				        
				// Each event closes the interval since the previous one. That interval is counted
				// in the state in force before the event, and only then is the state updated from
				// the event.
				foreach (ProductEvent wksAction in wksPowerSaveEvents)
				{
                    List<TimeSpan> timesToAdd = new List<TimeSpan>();
                    //Fill a list of time spans between the specified time span to add. This list when non-empty is returned by this method.
                    if (GetTimeSpansToAddIfApplicable(reportGenArgs, wksAction.LogTime, psEventTime, ref timesToAdd))
                    {
                        foreach (TimeSpan timeToAdd in timesToAdd)
                        {
                            //Add monitor timeToAdd before pc timeToAdd only when we need to add some time
                            if (timeToAdd != TimeSpan.Zero)
                            {
                                AddSavingsTimeIfApplicable(psNativeAction, psMode_Monitor, psMode_Pc, timeToAdd, report, reportGenArgs.m_psReportType, powerDataToUse, ref sMonitorStandbyAndOff, ref wksMonitorStandbyAndOff, ref sPcStandby, ref wksPcStandby, ref sPcOffAndHibernate, ref wksPcOffAndHibernate);
                                AddPcOnTimeIfApplicable(psMode_Pc, psMode_Monitor, psState, timeToAdd, ref sPcFullOn, ref sPcPartialOnWithMonitorOff, ref sPcPartialOnWithPcStandby, ref sPcPartialOnWithPcHibernateOrOff);
                            }
                            updatedTime = true;
                        }
                    }

					// The monitor mode is rebuilt from each event alone, so an unmapped code
					// resets it to notPowerSaving.
					psMode_Monitor					 = GetMonitorStateFromAction(wksAction);
					// The PC mode passes in the current mode, so an unmapped code keeps the PC in
					// its previous state.
					psMode_Pc                            = GetPcStateFromAction(wksAction, psMode_Pc);
                    
                    PowerAction tempNativePowerAction;
                    // The native action changes only for codes that GetNativeActionFromEvent
                    // recognizes.
                    if(GetNativeActionFromEvent(wksAction.EventId.EventCode, out tempNativePowerAction))
                    {
                        psNativeAction = tempNativePowerAction;
                    }
                    // The next interval starts at this event's time.
                    psEventTime = wksAction.LogTime;
                    
				}

                }

                // If no span was produced, neither the report nor the totals change.
                if (updatedTime)
                {
                    // Report time fields are overwritten with this call's spans while the totals
                    // below add them, so across several slices the report keeps only the last
                    // slice's times.
                    report.MonitorStandbyAndOff          = sMonitorStandbyAndOff;
                    report.PcStandby                     = sPcStandby;
                    report.PcOffAndHibernate             = sPcOffAndHibernate;
                    report.WindowsMonitorStandbyAndOff   = wksMonitorStandbyAndOff;
                    report.WindowsPcStandby              = wksPcStandby;
                    report.WindowsPcOffAndHibernate      = wksPcOffAndHibernate;

                    report.PcFullOn = sPcFullOn;
                    report.PcPartialOnWithMonitorOff = sPcPartialOnWithMonitorOff;
                    report.PcPartialOnWithPcStandby = sPcPartialOnWithPcStandby;
                    report.PcPartialOnWithPcHibernateOrOff = sPcPartialOnWithPcHibernateOrOff;

                    data.MonitorStandbyTime              += sMonitorStandbyAndOff;
                    data.ComputerStandbyTime             += sPcStandby;
                    data.ComputerOff                     += sPcOffAndHibernate;

                    data.WindowsMonitorStandBy           += wksMonitorStandbyAndOff;
                    data.WindowsComputerStandby          += wksPcStandby;
                    data.WindowsComputerOff              += wksPcOffAndHibernate;

                    // Consumption money and kWh come from SavingsCalculator using the report
                    // values just set and the profile wattages; kWh is returned through the ref
                    // argument.
                    SavingsCalculator savingsCalc = new SavingsCalculator();
                    double powerConsumed = 0;
                    report.consumptionInMoneyUnits = savingsCalc.GetPcConsumption(report, powerDataToUse, ref powerConsumed);
                    report.energyConsumedInKWHUnits = powerConsumed;

                    // Each call's consumption is added to the workstation's running totals.
                    data.AccumulatedPowerConsumed += report.energyConsumedInKWHUnits;
                    data.AccumulatedConsumptions  += report.consumptionInMoneyUnits;

                    // Money saved is this call's kWh times the current price; for example, 0.5 kWh
                    // at 0.2 per kWh adds 0.1.
                    double energySavedInSpan = report.energySavedInKWHUnits - energySavedBefore;
                    data.AccumulatedPowerSaved           += energySavedInSpan;
                    report.savingsInMoneyUnits            = energySavedInSpan * powerDataToUse.ElectrictyPriceMoneyUnitsPerKWh;
                    data.AccumulatedSavings              += report.savingsInMoneyUnits;

                }
			}
		}

        /// <summary>
        /// Checks whether the product event code maps to a native power action.
        /// </summary>
        private bool GetNativeActionFromEvent(int eventId, out PowerAction nativeAction)
        {
            // Maps an event code to a native power action and returns false only for codes it does
            // not list. Codes 1007, 1008, 1009, 1020 and 1021 return true with notPowerSaving,
            // which clears any earlier native action. Code 1212 maps to native_pcOff, like 1035.
            nativeAction = PowerAction.unknown;
            if (eventId == 1032)
            {
                nativeAction = PowerAction.native_monitorStandbyAndOff;
            }
            else if (eventId == 1033)
            {
                nativeAction = PowerAction.native_pcHibernate;
            }
            else if (eventId == 1034)
            {
                nativeAction = PowerAction.native_pcStandby;
            }
            else if (eventId == 1035 || eventId == 1212)
            {
                nativeAction = PowerAction.native_pcOff;
            }
            else if (eventId == 1007 || eventId == 1008
                || eventId == 1009 || eventId == 1020
                || eventId == 1021)
            {
                nativeAction = PowerAction.notPowerSaving;
            }

            return nativeAction == PowerAction.unknown ? false : true;
        }

        private List<ProductEvent> ParseLastEventExtraDataXml(ProductEvent productEvent, PowerSaveWorkstationInfo powerSaveWorkstationInfo)
        {
            // Builds a timed event list from the last event's XML attributes M, S, H and O, where
            // M, S and H are offsets in seconds. The list holds the true event, native events at
            // their offsets, and the closing event at the slice end. A missing attribute throws on
            // Value, and the catch returns whatever was built so far.
            List<ProductEvent> productEvents = new List<ProductEvent>();
            try
            {
                XmlDocument colXmlData_LastEvent = powerSaveWorkstationInfo.LastExtraDataXmlDoc;
                SortedDictionary<int, EPowerSaveEvent> nativeEvents = new SortedDictionary<int, EPowerSaveEvent>();
                // O equal to 1 allows native events to be replaced by the deepest matching state
                // through IsNativeEventGreaterOrEqual.
                int nativeOffOnly = 0;
                if ((colXmlData_LastEvent != null) && (colXmlData_LastEvent.DocumentElement != null))
                {
                    if (colXmlData_LastEvent.DocumentElement.Attributes != null)
                    {
                        int nativeMonitorOffTime = 0;
                        int nativeStandbyTime = 0;
                        int nativeHibernateTime = 0;
                        // An unparsable attribute leaves its offset at 0, which places that native
                        // event at the last event's own time.
                        int.TryParse(colXmlData_LastEvent.DocumentElement.Attributes["M"].Value, out nativeMonitorOffTime);
                        int.TryParse(colXmlData_LastEvent.DocumentElement.Attributes["S"].Value, out nativeStandbyTime);
                        int.TryParse(colXmlData_LastEvent.DocumentElement.Attributes["H"].Value, out nativeHibernateTime);
                        int.TryParse(colXmlData_LastEvent.DocumentElement.Attributes["O"].Value, out nativeOffOnly);
                        // The sorted dictionary orders native events by offset. M is added first
                        // and S and H use the indexer, so equal offsets overwrite: if M and S are
                        // both 120, key 120 ends up as Native_Standby.
                        nativeEvents.Add(nativeMonitorOffTime, EPowerSaveEvent.Native_MonitorOff);
                        nativeEvents[nativeStandbyTime] = EPowerSaveEvent.Native_Standby;
                        nativeEvents[nativeHibernateTime] = EPowerSaveEvent.Native_Hibernate;
                    }
                }
                // Native offsets at or beyond this many seconds fall after the slice end and are
                // dropped.
                double totalSecondsElapsed = (productEvent.LogTime - powerSaveWorkstationInfo.LastEventTime).TotalSeconds;


                bool addedTruePowerSave = false;
                if (nativeEvents != null && nativeEvents.Count > 0)
                {
                    foreach (KeyValuePair<int, EPowerSaveEvent> kvp in nativeEvents)
                    {
                        /*If delta time < 0 is around when the event 1022 or  1013 occurs when 2xxx event also occurs then give it 
                         * the same time as the uninstall event given the different tick precision when the 2xxx would have been 
                         * created and 1022 or 1013 event.*/
                        if (kvp.Key >= 0)
                        {

                            //If the offset from the power save action is more than the number of seconds then discard these native events
                            if (kvp.Key < totalSecondsElapsed)
                            {

                                // The native event code is taken from the enum value and may be
                                // replaced by the mapped event just below.
                                int psEvent = (int)kvp.Value;
                                EPowerSaveEvent eTrackAsNativeEvent = EPowerSaveEvent.Unknown;
                                bool nativeEventApplicable = nativeOffOnly == 1 && IsNativeEventGreaterOrEqual(powerSaveWorkstationInfo.LastEvent, psEvent, out eTrackAsNativeEvent);
                                if (nativeEventApplicable)
                                {
                                    // With O equal to 1 and a native event at least as deep as the
                                    // last event, the mapped native event is recorded instead of
                                    // the raw one.
                                    psEvent = (int)eTrackAsNativeEvent;
                                }
                                // A native event at offset 0 shares the last event's time. It is
                                // placed first, and the true event is suppressed only if the
                                // mapping applied.
                                if (kvp.Key == 0)
                                {
                                    ProductEvent eventNative = new ProductEvent();
                                    eventNative.EventId = new ProductEventId(productEvent.EventId.ProductId, psEvent);
                                    eventNative.LogTime = powerSaveWorkstationInfo.LastEventTime;
                                    productEvents.Add(eventNative);

                                    if (!addedTruePowerSave)
                                    {
                                        if (nativeEventApplicable)
                                        {
                                            addedTruePowerSave = true;
                                        }
                                    }
                                }
                                else
                                {
                                    //Create and add the true power save event to the list if it has not bee added already.
                                    if (!addedTruePowerSave)
                                    {
                                        ProductEvent eventPower = new ProductEvent();
                                        // The true power-save event is inserted once, before the
                                        // first positive-offset native event, so the interval up
                                        // to that native event is counted in the product's state.
                                        eventPower.EventId = new ProductEventId(productEvent.EventId.ProductId, (int)powerSaveWorkstationInfo.LastEvent);
                                        eventPower.LogTime = powerSaveWorkstationInfo.LastEventTime;
                                        eventPower.XmlData = powerSaveWorkstationInfo.LastExtraDataXmlDoc;
                                        productEvents.Add(eventPower);
                                        addedTruePowerSave = true;
                                    }
                                    ProductEvent eventNative = new ProductEvent();
                                    eventNative.EventId = new ProductEventId(productEvent.EventId.ProductId, psEvent);
                                    // For example, M equal to 60 and S equal to 300 with 3600
                                    // seconds elapsed and O equal to 0 give the true event at T,
                                    // native monitor-off at T+60, native standby at T+300, then
                                    // the closing event.
                                    eventNative.LogTime = powerSaveWorkstationInfo.LastEventTime + new TimeSpan(0, 0, kvp.Key);
                                    productEvents.Add(eventNative);
                                }
                            }
                        }
                    }
                }
                // Ensures the true event is present whenever any native event was added.
                if (!addedTruePowerSave && productEvents.Count > 0)
                {

                    //Create and add the true power save event to the list. Irrespective of whether we handled native event or not, this event has to be there. Only before we had this condition dependent.

                    ProductEvent eventPower = new ProductEvent();
                    eventPower.EventId = new ProductEventId(productEvent.EventId.ProductId, (int)powerSaveWorkstationInfo.LastEvent);
                    eventPower.LogTime = powerSaveWorkstationInfo.LastEventTime;
                    eventPower.XmlData = powerSaveWorkstationInfo.LastExtraDataXmlDoc;
                    productEvents.Add(eventPower);
                }
                // The caller's event, already set to the slice end, closes the final interval.
                // When no native event applies it is the only entry, and the walk then counts one
                // span in the last event's state.
                productEvents.Add(productEvent);

            }
            catch (Exception)
            {
            }
            return productEvents;
        }

        private bool IsNativeEventGreaterOrEqual(int psEvent, int nativeEvent, out EPowerSaveEvent eNativeEventToAdd)
        {
            // Decides whether a native event is as deep as the product event and, if so, which
            // native state to track. A MonitorOff product event with any native event maps to
            // Native_MonitorOff, AboutToStandby with standby or hibernate maps to Native_Standby,
            // and AboutToHibernate or AboutToShutdown with hibernate maps to Native_Hibernate.
            // Anything else returns false.
            bool bStatus = false;
            eNativeEventToAdd = EPowerSaveEvent.Unknown;
            try
            {
                // Native event can be either greater or equal to PS event      
                EPowerSaveEvent ePsEvent = (EPowerSaveEvent)psEvent;
                EPowerSaveEvent eNativeEvent = (EPowerSaveEvent)nativeEvent;
                if (ePsEvent == EPowerSaveEvent.MonitorOff)
                {
                    switch (eNativeEvent)
                    {
                        case EPowerSaveEvent.Native_MonitorOff:
                        case EPowerSaveEvent.Native_Standby:
                        case EPowerSaveEvent.Native_Hibernate:
                            {
                                eNativeEventToAdd = EPowerSaveEvent.Native_MonitorOff;
                                bStatus = true;
                                break;
                            }
                        default:
                            break;
                    }
                }
                if (ePsEvent == EPowerSaveEvent.AboutToStandby)
                {
                    if (eNativeEvent == EPowerSaveEvent.Native_Standby || eNativeEvent == EPowerSaveEvent.Native_Hibernate)
                    {
                        eNativeEventToAdd = EPowerSaveEvent.Native_Standby;
                        bStatus = true;
                    }
                }
                if (ePsEvent == EPowerSaveEvent.AboutToHibernate || ePsEvent == EPowerSaveEvent.AboutToShutdown)
                {
                    if (eNativeEvent == EPowerSaveEvent.Native_Hibernate)
                    {
                        eNativeEventToAdd = EPowerSaveEvent.Native_Hibernate;
                        bStatus = true;
                    }
                }

            }
            catch (Exception)
            {
            }
            return bStatus;
        }

        private void FilterEvents(List<ProductEvent> allEvents, ref List<ProductEvent> wksEvents)
        {
            // Finds install periods in the full copy and then removes from wksEvents every event
            // outside them. A period opens at the first event of the power-save product and closes
            // at the next code 1022 event.
            List<PowerSaveInstalledPeriod> periods = new List<PowerSaveInstalledPeriod>();
            // This 1753-01-01 value marks a start or end as not yet set, and as an end it marks an
            // open period that runs on indefinitely.
            DateTime temp = new DateTime(1753, 1, 1);
            DateTime startOfPowerSavePeriodTime, endOfPowerSavePeriodTime;
            endOfPowerSavePeriodTime = startOfPowerSavePeriodTime = temp;

            foreach (ProductEvent ev in allEvents)
            {
                if (startOfPowerSavePeriodTime == temp)
                {
                    if (ev.EventId.ProductId.Equals(PowerSaveConstants.ProductId))
                    {
                        startOfPowerSavePeriodTime = ev.LogTime;
                    }
                }

                // The same event can open and close a period when it is a power-save event with
                // code 1022, which gives a zero-length period.
                if (startOfPowerSavePeriodTime != temp && endOfPowerSavePeriodTime == temp)
                {
                    if (ev.EventId.EventCode.Equals(1022))
                    {
                        endOfPowerSavePeriodTime = ev.LogTime;
                    }
                }

                if (startOfPowerSavePeriodTime != temp && endOfPowerSavePeriodTime != temp)
                {
                    PowerSaveInstalledPeriod p = new PowerSaveInstalledPeriod(startOfPowerSavePeriodTime, endOfPowerSavePeriodTime);
                    periods.Add(p);
                    // Both markers reset, so the next power-save event opens a new period.
                    startOfPowerSavePeriodTime = endOfPowerSavePeriodTime = temp;
                }
            }

            // A period still open at the end of the list is kept with the unset end, meaning it
            // has no end.
            if (startOfPowerSavePeriodTime != temp)
            {
                PowerSaveInstalledPeriod p = new PowerSaveInstalledPeriod(startOfPowerSavePeriodTime, endOfPowerSavePeriodTime);
                periods.Add(p);
            }

            if (periods.Count == 0)
            {
                // With no period at all, power-save events and codes 1206 and 1300 are removed,
                // while other events stay.
                wksEvents.RemoveAll(PowerSaveEvent);
                return;
            }

            // The loop runs over a copy because removing from a list while enumerating it throws.
            List<ProductEvent> allEventsCopy = new List<ProductEvent>(wksEvents);
            foreach (ProductEvent ev in allEventsCopy)
            {
                bool presentInRange = false;
                foreach (PowerSaveInstalledPeriod p in periods)
                {
                    // An event is kept if it falls at or after any period's start and, unless that
                    // period is open, at or before its end. Events before every period start are
                    // removed whatever their product.
                    if (ev.LogTime >= p.StartTime)
                    {
                        if (p.EndTime != temp)
                        {
                            if (ev.LogTime > p.EndTime)
                                continue;
                        }
                        presentInRange = true;
                        break;
                    }
                }

                if (presentInRange == false)
                {
                    wksEvents.Remove(ev);
                }
            }

        }

        /// <summary>
        /// Adds a span to at most one on-time bucket, and only while installed. The four bucket
        /// conditions use disjoint state combinations, and combinations such as full monitor-off
        /// with an audit PC state land in none.
        /// </summary>
        private static void AddPcOnTimeIfApplicable(WorkstationPowerMode previousState_Pc, MonitorPowerMode previousState_Monitor, PowerSaveState previousState_Ps, TimeSpan timeSincePreviousAction
            , ref TimeSpan timeInPcFullOn, ref TimeSpan timeInPcPartialOnWithMonitorOff, ref TimeSpan timeInPcPartialOnWithPcStandby, ref TimeSpan timeInPcPartialOnWithPcHibernateOrOff)
        {
            if (previousState_Ps == PowerSaveState.installed)
            {
                // Full on needs the monitor not saving or only audited, and the PC not saving or
                // in any audit state.
                if ((MonitorPowerMode.notPowerSaving == previousState_Monitor) || (MonitorPowerMode.audit_standbyAndOff == previousState_Monitor))
                {
                    if ((WorkstationPowerMode.notPowerSaving == previousState_Pc) || (WorkstationPowerMode.audit_standby == previousState_Pc) || (WorkstationPowerMode.audit_hibernate == previousState_Pc) || (WorkstationPowerMode.audit_off == previousState_Pc))
                    {
                        timeInPcFullOn = timeInPcFullOn + timeSincePreviousAction;
                    }
                }

                // Partial on with monitor off needs a real full or native monitor-off while the PC
                // itself is not saving.
                if ((MonitorPowerMode.full_standbyAndOff == previousState_Monitor) || (MonitorPowerMode.native_standbyAndOff == previousState_Monitor))
                {
                    if (WorkstationPowerMode.notPowerSaving == previousState_Pc)
                    {
                        timeInPcPartialOnWithMonitorOff = timeInPcPartialOnWithMonitorOff + timeSincePreviousAction;
                    }
                }

                // Partial standby time counts for full or native PC standby regardless of the
                // monitor state.
                if ((WorkstationPowerMode.full_standby == previousState_Pc) || (WorkstationPowerMode.native_standby == previousState_Pc))
                {
                    timeInPcPartialOnWithPcStandby = timeInPcPartialOnWithPcStandby + timeSincePreviousAction;
                }

                if ((WorkstationPowerMode.full_hibernate == previousState_Pc) || (WorkstationPowerMode.native_hibernate == previousState_Pc) || (WorkstationPowerMode.full_off == previousState_Pc) || (WorkstationPowerMode.native_off == previousState_Pc))
                {
                    timeInPcPartialOnWithPcHibernateOrOff = timeInPcPartialOnWithPcHibernateOrOff + timeSincePreviousAction;
                }
            }
        }

        /// <summary>
        /// Returns the parts of the span from prevActionTime to currActionTime that fall inside the
        /// report's daily window, and whether there are any. Without a window it returns the whole
        /// difference unchanged, which can be zero or negative.
        /// </summary>
        private bool GetTimeSpansToAddIfApplicable(ReportGenerationArgs reportGenArgs, DateTime currActionTime, DateTime prevActionTime, ref List<TimeSpan> timesToAdd)
        {
            if (reportGenArgs.m_bReportOnEventsBetween == false)
            {
                timesToAdd.Add(currActionTime - prevActionTime);
                return true;
            }

            // The scan starts one day before the previous event's date, so an overnight window
            // that opened the evening before is also checked, and it runs through each midnight up
            // to currActionTime.
            for (DateTime date = new DateTime(prevActionTime.Year, prevActionTime.Month, prevActionTime.Day, 0, 0, 0).AddDays(-1); date <= currActionTime; date = date.AddDays(1))
            {
                if (reportGenArgs.m_csReportWeekDays.Contains(((int)date.DayOfWeek).ToString()))
                {
                    DateTime dtEnd;
                    DateTime dtStart;
                    // The window counts as overnight when the start hour and minute come after the
                    // end; seconds are ignored and both times are truncated to the minute.
                    if (reportGenArgs.m_startTime.Hours > reportGenArgs.m_endTime.Hours || (reportGenArgs.m_startTime.Hours == reportGenArgs.m_endTime.Hours && reportGenArgs.m_startTime.Minutes > reportGenArgs.m_endTime.Minutes))
                    {
                        dtEnd = new DateTime(date.Year, date.Month, date.Day, reportGenArgs.m_endTime.Hours, reportGenArgs.m_endTime.Minutes, 0);
                        // Overnight windows close on the next day, or at the next midnight if the
                        // next day is not selected.
                        dtEnd = dtEnd.AddDays(1);
                        if (!reportGenArgs.m_csReportWeekDays.Contains(((int)dtEnd.DayOfWeek).ToString()))
                        {
                            dtEnd = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                            dtEnd = dtEnd.AddDays(1);
                        }
                    }
                    else
                    {
                        dtEnd = new DateTime(date.Year, date.Month, date.Day, reportGenArgs.m_endTime.Hours, reportGenArgs.m_endTime.Minutes, 0);
                    }
                    dtStart = new DateTime(date.Year, date.Month, date.Day, reportGenArgs.m_startTime.Hours, reportGenArgs.m_startTime.Minutes, 0);


                    // If the span starts inside this day's window, the part up to the earlier of
                    // the current time and the window end is counted.
                    if (prevActionTime >= dtStart && prevActionTime < dtEnd)
                    {
                        if (currActionTime <= dtEnd)
                        {
                            timesToAdd.Add(currActionTime - prevActionTime);
                        }
                        else
                        {
                            timesToAdd.Add(dtEnd - prevActionTime);
                        }
                    }
                    else if (prevActionTime < dtStart)
                    {
                        if (currActionTime >= dtStart && currActionTime < dtEnd)
                        {
                            timesToAdd.Add(currActionTime - dtStart);
                        }
                        else if (currActionTime >= dtEnd)
                        {
                            timesToAdd.Add(dtEnd - dtStart);
                        }
                    }
                }

            }
            // A span that starts after a day's window has ended adds nothing for that day.
            return timesToAdd.Count > 0;
        }

        private void UpdatePsStateFromActionIfApplicable(ProductEvent wksAction, ref PowerSaveState psSate)
        {
            // Updates an install state from an event: notInstalled becomes installed for any
            // event, and otherwise 1021 gives installed and 1022 gives uninstalled.
            if (psSate == PowerSaveState.notInstalled)
            {
                psSate = PowerSaveState.installed;
            }
            else if (wksAction.EventId.EventCode.Equals(1021))
            {
                psSate = PowerSaveState.installed;
            }
            else if (wksAction.EventId.EventCode.Equals(1022))
            {
                psSate = PowerSaveState.uninstalled;
            }
        }

        private WorkstationPowerMode GetPcStateFromAction(ProductEvent wksAction, WorkstationPowerMode previousState_Pc = WorkstationPowerMode.notPowerSaving)
        {
            // Starts from the caller's previous PC mode, so codes not listed keep the PC in that
            // state.
            WorkstationPowerMode psMode_Pc = previousState_Pc;

            if (wksAction.EventId.EventCode == 1014)
            {
                psMode_Pc = WorkstationPowerMode.full_standby;
            }
            else if (wksAction.EventId.EventCode == 1012)
            {
                psMode_Pc = WorkstationPowerMode.full_hibernate;
            }
            else if (wksAction.EventId.EventCode == 1016 || wksAction.EventId.EventCode == 1206 || wksAction.EventId.EventCode == 1023)
            {
                psMode_Pc = WorkstationPowerMode.full_off;
            }
            else if (wksAction.EventId.EventCode == 1030)
            {
                psMode_Pc = WorkstationPowerMode.audit_standby;
            }
            else if (wksAction.EventId.EventCode == 1029)
            {
                psMode_Pc = WorkstationPowerMode.audit_hibernate;
            }
            else if (wksAction.EventId.EventCode == 1031 || wksAction.EventId.EventCode == 1023)
            {
                psMode_Pc = WorkstationPowerMode.audit_off;
            }



            return psMode_Pc;
        }

        private MonitorPowerMode GetMonitorStateFromAction(ProductEvent wksAction)
        {
            // Starts from notPowerSaving on every call, so codes not listed reset the monitor
            // state.
            MonitorPowerMode psMode_Monitor = MonitorPowerMode.notPowerSaving;

            // Full-mode codes that also put the PC into standby, hibernate or off still report the
            // monitor as full standby-and-off.
            if (wksAction.EventId.EventCode == 1011 || wksAction.EventId.EventCode == 1014 || wksAction.EventId.EventCode == 1012
                || wksAction.EventId.EventCode == 1016 || wksAction.EventId.EventCode == 1206 || wksAction.EventId.EventCode == 1023)
            {
                psMode_Monitor = MonitorPowerMode.full_standbyAndOff;
            }
            else if (wksAction.EventId.EventCode == 1018 || wksAction.EventId.EventCode == 1028 || wksAction.EventId.EventCode == 1030
                || wksAction.EventId.EventCode == 1029 || wksAction.EventId.EventCode == 1031 || wksAction.EventId.EventCode == 1023)
            {
                psMode_Monitor = MonitorPowerMode.audit_standbyAndOff;
            }
            else if (wksAction.EventId.EventCode == 1032 || wksAction.EventId.EventCode == 1034 || wksAction.EventId.EventCode == 1033
                || wksAction.EventId.EventCode == 1035 || wksAction.EventId.EventCode == 1212)
            {
                psMode_Monitor = MonitorPowerMode.native_standbyAndOff;
            }


            return psMode_Monitor;
        }

        private static void AddSavingsTimeIfApplicable(PowerAction prevNativePowerAction, MonitorPowerMode previousState_Monitor, WorkstationPowerMode previousState_Pc, TimeSpan timeSincePreviousAction, ReportData reportData, PSReportType psReportType, PowerData powerDataToUse, ref TimeSpan timeInMonitorStandby, ref TimeSpan windowsTimeInMonitorStandby,
            ref TimeSpan timeInPcStandby, ref TimeSpan windowsTimeInPcStandby, ref TimeSpan timeInPcOffAndHibernate, ref TimeSpan windowsTimeInPcOffAndHibernate)
        {
            // In full operation, time is split between Windows-plan buckets, when a native action
            // is active, and product buckets; audit reports fill only the product buckets from
            // audit states. Energy is added after the buckets in both cases.
            if( psReportType == PSReportType.fullOperation )
            { 
                // Any of the four native actions counts the span as Windows monitor time and keeps
                // it out of the product monitor bucket.
                switch (prevNativePowerAction)
                {
                    case PowerAction.native_monitorStandbyAndOff:
                    case PowerAction.native_pcStandby:
                    case PowerAction.native_pcHibernate:
                    case PowerAction.native_pcOff:
                    windowsTimeInMonitorStandby = windowsTimeInMonitorStandby + timeSincePreviousAction;
                        break;
                default:
                    if (previousState_Monitor == MonitorPowerMode.full_standbyAndOff)
                    {
                        timeInMonitorStandby = timeInMonitorStandby + timeSincePreviousAction;
                    }
            
                    break;
            }
                
                
                
                // Windows PC standby takes priority over the product's full standby for the same
                // span.
                if (prevNativePowerAction == PowerAction.native_pcStandby)
                {
                    windowsTimeInPcStandby = windowsTimeInPcStandby + timeSincePreviousAction;
                }
                else if (previousState_Pc == WorkstationPowerMode.full_standby)
                {
                    timeInPcStandby = timeInPcStandby + timeSincePreviousAction;
                }

                // Only native_pcHibernate feeds the Windows off-and-hibernate bucket; otherwise
                // full off or full hibernate feeds the product bucket.
                if (prevNativePowerAction == PowerAction.native_pcHibernate)
                {
                    windowsTimeInPcOffAndHibernate = windowsTimeInPcOffAndHibernate + timeSincePreviousAction;
                }
                else if (previousState_Pc == WorkstationPowerMode.full_off || previousState_Pc == WorkstationPowerMode.full_hibernate)
                {
                    timeInPcOffAndHibernate = timeInPcOffAndHibernate + timeSincePreviousAction;
                }
             
            }
            else      // remove hardware state = star
            {
                // In audit mode the Windows buckets are untouched, and only audit states add time.
                if (previousState_Monitor == MonitorPowerMode.audit_standbyAndOff)
                {
                    timeInMonitorStandby = timeInMonitorStandby + timeSincePreviousAction;
                }

               //Remove the hardware star after auditmode
                switch (previousState_Pc)
                {
                    case WorkstationPowerMode.audit_standby: //These are hardware stars
                        timeInPcStandby = timeInPcStandby + timeSincePreviousAction;
                        break;

                    case WorkstationPowerMode.audit_hibernate:
                        timeInPcOffAndHibernate = timeInPcOffAndHibernate + timeSincePreviousAction;
                        break;

                    case WorkstationPowerMode.audit_off:
                        timeInPcOffAndHibernate = timeInPcOffAndHibernate + timeSincePreviousAction;
                        break;
                }
            }

            // Energy is added for every span, using the same states that chose the time buckets
            // above.
            GetPowerSavedPerKWHours(prevNativePowerAction, previousState_Monitor, previousState_Pc, reportData, psReportType, powerDataToUse, timeSincePreviousAction);
        }

        private static void GetPowerSavedPerKWHours(PowerAction prevNativePowerAction, MonitorPowerMode previousState_Monitor, WorkstationPowerMode previousState_Pc, ReportData reportData, PSReportType psReportType, PowerData powerData, TimeSpan savedTime)
        {
            // Converts a span into kWh as hours times the watt difference divided by 1000. For
            // example, a 30 W monitor with 1 W standby over 2 hours saves 2 × 29 / 1000 = 0.058
            // kWh. Product savings always go into the report, while native savings are added only
            // when the Windows power plan is included.
            double powerSaved = 0;
             if (psReportType == PSReportType.fullOperation)
            {
                double powerSavedPCs = 0;

                if (prevNativePowerAction == PowerAction.native_monitorStandbyAndOff)
                {
                    // Savings from a native action are kept apart in powerSavedPCs so they can be
                    // left out of the report.
                    powerSavedPCs = savedTime.TotalHours * ((powerData.MonitorOnPowerW) - (powerData.MonitorStandbyPowerW)) / 1000;
                }
                else if (previousState_Monitor == MonitorPowerMode.full_standbyAndOff && prevNativePowerAction == PowerAction.notPowerSaving)
                {
                    // Product monitor savings apply only while no native action is in force, which
                    // notPowerSaving signals.
                    powerSaved = savedTime.TotalHours * ((powerData.MonitorOnPowerW) - (powerData.MonitorStandbyPowerW)) / 1000;
                }


                if (prevNativePowerAction == PowerAction.native_pcStandby)
                {
                    powerSavedPCs = savedTime.TotalHours * ((powerData.ComputerOnPowerW + powerData.MonitorOnPowerW) - (powerData.ComputerStandbyPowerW + powerData.MonitorStandbyPowerW)) / 1000;
                }
                else if (previousState_Pc == WorkstationPowerMode.full_standby)
                {
                    // PC standby saving is the combined computer and monitor drop, less any native
                    // monitor saving already computed in this call.
                    powerSaved = savedTime.TotalHours * ((powerData.ComputerOnPowerW + powerData.MonitorOnPowerW) - (powerData.ComputerStandbyPowerW + powerData.MonitorStandbyPowerW)) / 1000;
                    powerSaved -= powerSavedPCs;
                }

                if (prevNativePowerAction == PowerAction.native_pcHibernate || prevNativePowerAction == PowerAction.native_pcOff)
                {
                    // Hibernate and off subtract only monitor standby power, so the computer is
                    // counted as drawing nothing.
                    powerSavedPCs = savedTime.TotalHours * ((powerData.ComputerOnPowerW + powerData.MonitorOnPowerW) - (powerData.MonitorStandbyPowerW)) / 1000;
                }
                else if (previousState_Pc == WorkstationPowerMode.full_off || previousState_Pc == WorkstationPowerMode.full_hibernate)
                {
                    // Later branches assign rather than add, so a PC state saving replaces the
                    // monitor-only figure for the same span.
                    powerSaved = savedTime.TotalHours * ((powerData.ComputerOnPowerW + powerData.MonitorOnPowerW) - (powerData.MonitorStandbyPowerW)) / 1000;
                    powerSaved -= powerSavedPCs;
                }
             
                reportData.energySavedInKWHUnits += powerSaved;

                if (reportData.bIncludeWinPowerPlan)
                    reportData.energySavedInKWHUnits += powerSavedPCs;
            }
            else       // remove hardware state = star
            {

                // Audit figures use the same formulas on audit states, and the last matching
                // branch wins.
                if (previousState_Monitor == MonitorPowerMode.audit_standbyAndOff)
                {
                    powerSaved = savedTime.TotalHours * ((powerData.MonitorOnPowerW) - (powerData.MonitorStandbyPowerW)) / 1000;
                }


                if (previousState_Pc == WorkstationPowerMode.audit_standby)
                {
                    powerSaved = savedTime.TotalHours * ((powerData.ComputerOnPowerW + powerData.MonitorOnPowerW) - (powerData.ComputerStandbyPowerW + powerData.MonitorStandbyPowerW)) / 1000;
                }

                if (previousState_Pc == WorkstationPowerMode.audit_hibernate || previousState_Pc == WorkstationPowerMode.audit_off)
                {
                    powerSaved = savedTime.TotalHours * ((powerData.ComputerOnPowerW + powerData.MonitorOnPowerW) - (powerData.MonitorStandbyPowerW)) / 1000;
                }

                reportData.energySavedInKWHUnits += powerSaved;
            }
        }

        private List<ProductEventId> GetPowerSaveEvents()
        {
            // Lists power-save product codes 1002 through 1036, then two codes under a fixed
            // product GUID; the history query fetches exactly these plus the core list.
            List<ProductEventId> eventIds = new List<ProductEventId>();
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1002));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1003));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1004));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1005));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1006));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1007));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1008));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1009));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1010));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1011));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1012));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1013));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1014));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1015));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1016));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1017));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1018));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1019));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1020));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1021));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1022));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1023));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1024));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1025));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1026));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1027));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1028));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1029));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1030));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1031));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1032));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1033));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1034));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1035));
            eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, 1036));

            //eventIds Load-In.
             
            ProductId product = new ProductId(new Guid("{B6267655-C0DE-4057-B801-F9FF8612A9C9}"));
            eventIds.Add(new ProductEventId(product, 1206));                                         //Shutdown Event
            eventIds.Add(new ProductEventId(product, 1300));
            return eventIds;
        }
        private List<ProductEventId> GetCoreConsoleEvents()
        {
            // Uses the same fixed product GUID as above, with codes 1202 through 1212 and 1300
            // through 1305.
            ProductId product = new ProductId(new Guid("{B6267655-C0DE-4057-B801-F9FF8612A9C9}"));
            return new List<ProductEventId>() {  new ProductEventId(product,1202),
              
                 new ProductEventId(product,1203),
               
                 new ProductEventId(product,1204),
                 new ProductEventId(product,1205),
              
                 new ProductEventId(product,1206),
              
                 new ProductEventId(product,1207),
                 new ProductEventId(product,1208),
             
                 new ProductEventId(product,1209),
                 new ProductEventId(product,1210),
             
                 new ProductEventId(product,1211),
                 new ProductEventId(product,1212),
               
                 new ProductEventId(product,1300),
                 new ProductEventId(product,1301),
              
                 new ProductEventId(product,1302),
                 new ProductEventId(product,1303),
                 new ProductEventId(product,1304),
                 new ProductEventId(product,1305) };
        }
        /// <summary>
        /// Set once in the constructor; it supplies the reporting connection string and the groups
        /// manager.
        /// </summary>
        private ICoreServer m_OwnerServer;
        /// <summary>
        /// Set once in the constructor alongside the owner server and kept for the processor's
        /// lifetime.
        /// </summary>
        private PowerSaveLoadin m_powerSaveLoadin;
        /// <summary>
        /// A tracing instance is created with each processor, using the same name for both
        /// constructor arguments.
        /// </summary>
        private Obvilix.Console.Common.Tracing m_tracer = new Obvilix.Console.Common.Tracing("powersaveloadin",
				   "powersaveloadin");


	}
}
