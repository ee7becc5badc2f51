/*
 * Turns a batch of operational events into updated savings and consumption rows in the reporting
 * database. ProcessOperationalDatabaseEvent runs three steps in order. Initialize loads each
 * workstation's details and latest summaries into _WksSavingsAndConsumptionSummaries, ProcessEvent
 * feeds each workstation's event list to its entry, and DumpRecordsIntoReportingDatabase writes
 * back only entries that report processed events. Workstations unknown to the reporting database
 * get no entry at Initialize and are never processed. Each step that touches the database opens
 * its own ReportingDatabaseHandler from the stored connection string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Data.SqlClient;
using EPowerSaveMode = Obvilix.Console.MMC.EPowerSaveMode;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Processes workstation events and updates the savings and consumption summaries in the reporting database
    /// </summary>
    class WorkstationEventProcessor
    {
        

        /// <summary>
        /// The default ECP power data is passed to every workstation entry when its events are
        /// processed.
        /// </summary>
        public WorkstationEventProcessor(string rdbConnectionString, PowerData defaultECPPowerData)
        {
            _defaultECPPowerData = defaultECPPowerData;
            _RDBConnectionString = rdbConnectionString;
        }

        private void Initialize(List<WorkstationId> allWorkstations)
        {
            ReportingDatabaseHandler rdbHandler = new ReportingDatabaseHandler(_RDBConnectionString);
            // Details come back keyed by workstation GUID string, which is why the loop below
            // converts each WorkstationId's guid with ToString before looking it up.
            Dictionary<string, WorkstationDetails> wksGuidToRecords = rdbHandler.GetAllWorkstationDetails(allWorkstations);

            List<int> allWksIds = new List<int>();
            foreach (WorkstationDetails details in wksGuidToRecords.Values)
            {
                allWksIds.Add(details.Id);
            }
            // Returning here skips building the summary map; the null checks in the later steps
            // cover a map that was never built.
            if (allWksIds.Count == 0)
            {
                //Nothing to process. All Workstations were missing from the reporting database. May be because they never logged into Power Save.
                return;
            }

            // Both summary queries are batched over all known numeric ids at once rather than
            // issued per workstation.
            Dictionary<int, List<PowerSavingsSummary>> wksIdToSummaries =
                rdbHandler.GetAllWorkstationLatestPowerSavingsSummary(allWksIds);
            Dictionary<int, List<PowerConsumptionSummary>> wksIdToConsumptions =
                rdbHandler.GetAllWorkstationLatestPowerConsumptionSummary(allWksIds);

            _WksSavingsAndConsumptionSummaries = new Dictionary<WorkstationId, WksSavingsAndConsumptionSummaries>();
            foreach (WorkstationId wksIdCode in allWorkstations)
            {
                string wksGuid = wksIdCode.guid.ToString();
                // Workstations with no reporting record get no entry, so both the processing and
                // the save steps ignore them.
                if (wksGuidToRecords.ContainsKey(wksGuid))
                {
                    WorkstationDetails wksDetails = wksGuidToRecords[wksGuid];
                    List<PowerSavingsSummary> savingsSummaries;
                    // A workstation with no stored summaries still gets an entry, starting from an
                    // empty list.
                    if (wksIdToSummaries.ContainsKey(wksDetails.Id))
                        savingsSummaries = wksIdToSummaries[wksDetails.Id];
                    else savingsSummaries = new List<PowerSavingsSummary>();

                    List<PowerConsumptionSummary> consumptionSummaries;
                    if (wksIdToConsumptions.ContainsKey(wksDetails.Id))
                        consumptionSummaries = wksIdToConsumptions[wksDetails.Id];
                    else consumptionSummaries = new List<PowerConsumptionSummary>();

                    WksSavingsAndConsumptionSummaries wksSaveAndCons =
                        new WksSavingsAndConsumptionSummaries(wksDetails, savingsSummaries, consumptionSummaries);
                    _WksSavingsAndConsumptionSummaries.Add(wksIdCode, wksSaveAndCons);
                }
            }
        }

        public void ProcessOperationalDatabaseEvent(Dictionary<WorkstationId, List<ProductEvent>> wksIdToProductEvents)
        {
            Stopwatch initSw = new Stopwatch();
            initSw.Start();
            // The dictionary's keys decide which workstations Initialize looks up.
            List<WorkstationId> allWorkstations = new List<WorkstationId>(wksIdToProductEvents.Keys);

            Initialize(allWorkstations);

            ProcessEvent(wksIdToProductEvents);

            initSw.Stop();
            Stopwatch saveSw = new Stopwatch();
            saveSw.Start();
            DumpRecordsIntoReportingDatabase();
            saveSw.Stop();
        }

        private void ProcessEvent(Dictionary<WorkstationId, List<ProductEvent>> wksIdToProductEvents)
        {
            if (_WksSavingsAndConsumptionSummaries == null)
                return;
            foreach (WorkstationId wksId in _WksSavingsAndConsumptionSummaries.Keys)
            {
                if (wksIdToProductEvents.ContainsKey(wksId))
                {
                    List<ProductEvent> productEventList = wksIdToProductEvents[wksId];

                    // An empty event list is skipped without calling the entry.
                    if (productEventList.Count == 0)
                        continue; //Something is written wrong if this situation occurs. Lets just handle it silently

                    WksSavingsAndConsumptionSummaries wksInfo = _WksSavingsAndConsumptionSummaries[wksId];
                    // Each entry updates its own summaries from its event list, with the default
                    // ECP data passed through for it to use.
                    wksInfo.ProcessEvent(productEventList, _defaultECPPowerData);
                }
            }
        }

        private void DumpRecordsIntoReportingDatabase()
        {
            if (_WksSavingsAndConsumptionSummaries == null)
                return;
            ReportingDatabaseHandler rdbHandler = new ReportingDatabaseHandler(_RDBConnectionString);
            foreach (WksSavingsAndConsumptionSummaries wksInfo in _WksSavingsAndConsumptionSummaries.Values)
            {
                // Only entries whose EventsProcessed is true are written to the database.
                if (!wksInfo.EventsProcessed)
                    continue;
                rdbHandler.InsertOrUpdateWorkstationSavingsAndConsumption(wksInfo);
            }
        }

        /// <summary>
        /// Built by Initialize and keyed by the caller's WorkstationId; read by both the processing
        /// and the save steps.
        /// </summary>
        private Dictionary<WorkstationId, WksSavingsAndConsumptionSummaries> _WksSavingsAndConsumptionSummaries;

        private string _RDBConnectionString;
        private PowerData _defaultECPPowerData;
        private Tracing m_tracer = new Tracing("Power Save", "Power Save Loadin");
    }
}
