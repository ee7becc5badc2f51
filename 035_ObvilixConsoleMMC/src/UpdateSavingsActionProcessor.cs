/*
 * Sends one workstation an XML summary of its accumulated power savings. It reads the
 * workstation's policy id from status and loads that policy from the reporting database. It stops
 * early when there is no policy or when the policy's HideEcoFactsMessage setting is enabled.
 * Otherwise it totals the workstation's savings from reporting data since 1971, writes currency
 * and equivalence figures into a small XML document, pushes it through the remote
 * UpdateSavingsSummary method and records the send time. The result passed to Done is no_failure
 * whatever these steps find.
 */
using System;
using System.Xml;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using System.Collections.Generic;
using System.IO;

namespace Obvilix.Console.MMC
{
    class UpdateSavingsActionProcessor : ActionProcessor
    {
        #region Public Constructors
        private Tracing m_tracer = new Tracing("powersaveloadin", "powersaveloadin");

        /// <summary>
        /// The connection string is stored for every ReportingDatabaseHandler this processor
        /// creates.
        /// </summary>
        public UpdateSavingsActionProcessor(INetworkCommunication netComm,string rdbConnectionString)
            : base(netComm)
        {
            _RDBConnectionString = rdbConnectionString;
        }
        #endregion

        #region ActionProcessor Overrides
        public override ActionId ActionId
        {
            get { return PowerSaveConstants.powerSaveConfig; }
        }

        public override void ProcessActionThreadProc(object actionThreadProcInfoObj)
        {
            ActionThreadProcInfo threadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;
            // Never replaced, so the outcome of the savings update does not reach the task result.
            TaskActionResult result = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);

            UpdateSavingsSummary(threadProcInfo);

            threadProcInfo.Done(result);
        }
        #endregion



        private void UpdateSavingsSummary(ActionThreadProcInfo threadProcInfo)
        {
            WorkstationStatusItemHelper helper = new WorkstationStatusItemHelper(threadProcInfo.DataStoreAccessHelper);
            // A policy id of 0 means nothing is sent and no send time is recorded.
            int policyId = helper.GetWorkstationPolicyId(threadProcInfo.WorkstationId);
            if (policyId == 0)
            {
                return;
            }

            ReportingDatabaseHandler rdbHandler = new ReportingDatabaseHandler(_RDBConnectionString);
            Policy policy = rdbHandler.GetPolicySettings(policyId);
            if (policy == null)
            {
                return;
            }
            // do not continue if the hide eman message is set
            bool bStealthMessageSet = policy.ConfigurationSettings.UserExperience.StealthMode.HideEcoFactsMessage.Enabled;
            // Returning here also skips the send-time update below.
            if (bStealthMessageSet)
            {
                return;
            }

            string savingSummaryXml = GetWorkstationSavingsSummary(threadProcInfo);
            if (!string.IsNullOrEmpty(savingSummaryXml))
            {
                object[] outputParams;
                // The remote call's CommunicationResult and output parameters are not examined.
                base.NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId, (ConnectionInfo)threadProcInfo.ConnectionInfo,
                    "root\\Obvilix|PowerSave|",
                    "UpdateSavingsSummary",
                    new object[] { "SavingSummaryXml", "string", 
                    savingSummaryXml}, out outputParams);
            }

            // Runs even when the summary was empty and nothing was sent.
            rdbHandler.UpdateLastSavingSummarySentTime(threadProcInfo.WorkstationId);
        }

        /// <summary>
        /// Calculate Power Save Accumulated savings for given Workstation.
        /// </summary>
        protected string GetWorkstationSavingsSummary(ActionThreadProcInfo threadProcInfo)
        {
            string savingSummaryXmlStr = "";
            UpdateSavingsActionParams tParams = (UpdateSavingsActionParams)(threadProcInfo.TaskActionParams);

            // Setup report generation for Power Save
            ReportGenerationArgs reportArgs = new ReportGenerationArgs();

            WorkstationReportGenerator reportGenerator = new WorkstationReportGenerator();
            reportGenerator.PowerSaveReportMode = EPowerSaveMode.full;

            // Setup report parameters
            ReportingDatabaseHandler rdbHandler = new ReportingDatabaseHandler(_RDBConnectionString);

            // The flag is checked on freshly constructed args, so cost tiers are loaded only if
            // ReportGenerationArgs sets m_bReportOnEventsBetween by default.
            if (reportArgs.m_bReportOnEventsBetween)
            {
                // Set cost data
                Dictionary<Int32, float> tierIDCosts = rdbHandler.GetPowerCostInfo();
                reportGenerator.SetPowerCostInfo(tierIDCosts);
            }

            // The range runs from 1 January 1971 to now, so all recorded savings are totalled.
            reportArgs.m_dtFrom = new DateTime(1971, 01, 01);
            reportArgs.m_dtTo = DateTime.Now;

            reportArgs.m_psReportType = PSReportType.fullOperation;

            // Setup reporting
            reportGenerator.ReportGenerationArguments = reportArgs;

            // get list of workstations to report on
            List<WorkstationId> workstationList = new List<WorkstationId>();
            workstationList.Add(threadProcInfo.WorkstationId);

            // Collect info about the workstations
            Dictionary<Int32, PowerSaveWorkstationInfo> wksInfo =
                rdbHandler.GetInfoForAllWorkstations(workstationList, rdbHandler.GetServerID());

            // pass workstation info
            reportGenerator.SetWorkstationInfo(wksInfo);

            // No workstation info gives an empty string, which makes UpdateSavingsSummary skip the
            // remote call.
            if (wksInfo.Count == 0)
            {
                return savingSummaryXmlStr;
            }

            // Generate the report for the selected workstations
            rdbHandler.ProcessSavingsSummaries(wksInfo, reportArgs, reportGenerator.ProcessSavingsRecord);

            // The totals are filled in by the ProcessSavingsRecord callback during
            // ProcessSavingsSummaries, so they must be read after that call.
            Dictionary<Int32, WorkstationPowerValues> workstationTotals = reportGenerator.WorkstationTotals;

            // Get the XML string from report output
            foreach (WorkstationPowerValues wksPowerValues in workstationTotals.Values)
            {
                // Each pass overwrites the string, so with several entries only the last one
                // enumerated is returned, and with none it stays empty.
                savingSummaryXmlStr = CreateReportXml(wksPowerValues);
            }
            return savingSummaryXmlStr;
        }

        private string CreateReportXml(WorkstationPowerValues wksPowerValues)
        {
            string xmlString = "";
            MemoryStream memStream = new MemoryStream();
            XmlWriter writer = null;

            // Worked example: saved = 1000 gives co2 = 1000 × 0.00068956 × 1000 = 689.56, written
            // as "689.6", and carsOffRoads is about 0.135, written as "0.1".
            double saved = wksPowerValues.AccumulatedPowerSaved;
            double co2 = saved * 0.00068956 * 1000.0F;
            double plantings = saved * 0.00014702771855010658 * 43560.0F;  /* Each acre needs 43,560 sq. ft. of plants*/
            double barrels = saved * 0.0016036279069767442 * 159.0F; /* Barrels in gallons */
            double carsOffRoads = saved * 0.0001352078431372549;

            // Writer errors are swallowed, so whatever was written before the failure is flushed
            // and returned, possibly an empty string.
            try
            {
                writer = XmlWriter.Create(memStream);
                // Add the root node
                writer.WriteStartDocument(true);
                writer.WriteStartElement("SavingsSummary");
                // The "C" format uses the current culture's currency symbol and layout.
                writer.WriteElementString("TotalSavings", wksPowerValues.AccumulatedSavings.ToString("C"));
                writer.WriteElementString("CO2EquivalentOfEnergySaved", co2.ToString("F1"));
                writer.WriteElementString("PlantingEquivalentOfEnergySaved", plantings.ToString("F1"));
                writer.WriteElementString("OilOfBarrelsEquivalentOfEnergySaved", barrels.ToString("F1"));
                writer.WriteElementString("CarsOffTheRoadEquivalentOfEnergySaved", carsOffRoads.ToString("F1"));
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            catch (ArgumentException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (System.IO.IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }
            finally
            {
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
            }

            // With default XmlWriterSettings, closing the writer leaves the MemoryStream open, so
            // it can be rewound and read here.
            memStream.Seek(0, System.IO.SeekOrigin.Begin);
            using (StreamReader sr = new StreamReader(memStream))
            {
                xmlString = sr.ReadToEnd();
                //ConsoleServer has utf-8 encoding in the Xml header, so need convert it to utf-16
                xmlString = xmlString.Replace("utf-8", "utf-16");
            }
            return xmlString;
        }

        #region Private Members
        /// <summary>
        /// Reporting database connection string, set once in the constructor and used by
        /// UpdateSavingsSummary and GetWorkstationSavingsSummary.
        /// </summary>
        private string _RDBConnectionString;
        #endregion
    }
}
