/*
 * Carries report settings and per-workstation results, and rolls the results up into report-wide
 * totals. ReportGenerationArgs and ReportConfigSettingsGenerationArgs are plain parameter bags.
 * ReportData holds one workstation's power-state times and its energy and money figures for a time
 * window. ECPReportData, PolicyData and CustomGroupData hold aggregates kept under string keys.
 * OverallReportInfo owns the ReportData list and those dictionaries, and computes sums, average,
 * median and an annual projection from the list on demand. Savings total, average and median are
 * cached until Reports is assigned again, while energy and cost totals are recomputed on every
 * read.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;

using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Every field is public and set directly by callers. Only the workstation name is included by
    /// default; every other include flag starts false.
    /// </summary>
    [Serializable]
    public class ReportGenerationArgs
    {
        public DateTime m_dtFrom;
        public DateTime m_dtTo;
        public String m_reportName;
        public ReportId m_reportId;
        public PSReportType m_psReportType;
        public bool m_bIncludeWksName = true;
        public bool m_bIncludeDetailedReport;
        public bool m_bIncludeWksIpAddress;
        public bool m_bIncludeWksMACAddress;
        public bool m_bOpenInDefaultBrowser;
        public bool m_bReportOnEventsBetween;
        public bool m_bIncludeWinPowerPlan;

        public TimeSpan m_startTime;
        public TimeSpan m_endTime;
        public string m_csReportWeekDays;
        public string m_csReportTimespanAndWeekdays;
        public PSCustomReportType m_ePSCustomReportType;
        public ReportInfo m_reportInfo;
    }

    /// <summary>
    /// Groups the inputs for a report configuration step; the internal constructor stores the given
    /// references as they are, without null checks.
    /// </summary>
    public class ReportConfigSettingsGenerationArgs
    {
        public List<WorkstationInfo> m_wksList;
        public String m_reportName;
        public ReportId m_reportId;
        public ReportInfo m_reportInfo;
        public ICoreConsoleMultiServer m_consoleMultiServer;

        internal ReportConfigSettingsGenerationArgs(List<WorkstationInfo> wksList, string reportName, ReportId reportId, ReportInfo reportInfo, ICoreConsoleMultiServer consoleMultiServer)
        {
            m_wksList = wksList;
            m_reportName = reportName;
            m_reportId = reportId;
            m_reportInfo = reportInfo;
            m_consoleMultiServer = consoleMultiServer;
        }
    }


    class OverallReportInfo
    {
        internal string reportName = "";
        internal DateTime creationDateTime = DateTime.MinValue;

        /// <summary>
        /// Shared window defaults, also used by ReportData, so a window that is never set spans the
        /// whole DateTime range.
        /// </summary>
        internal static readonly DateTime timeWindowStart_Default = DateTime.MinValue;
        internal static readonly DateTime timeWindowEnd_Default = DateTime.MaxValue;

        internal DateTime timeWindowStart = timeWindowStart_Default;
        internal DateTime timeWindowEnd = timeWindowEnd_Default;


        public string commentToGoInXml;
        

        /// <summary>
        /// Backing list for Reports; every calculation below locks on the list object held here at
        /// the time of the call.
        /// </summary>
        List<ReportData> m_allReports = new List<ReportData>();
        Dictionary<string, ECPReportData> m_allECPReports = new Dictionary<string, ECPReportData>();
        Dictionary<string, PolicyData> m_allPolicyReports = new Dictionary<string, PolicyData>();
        Dictionary<string, CustomGroupData> m_allCustomGroupReports = new Dictionary<string, CustomGroupData>();
        
        double m_totalSavingsMoneyUnits;
        double m_averageSavingsMoneyUnits;
        double m_medianSavingsMoneyUnits;
        /// <summary>
        /// True when the savings total, average and median must be rebuilt. It starts true and is
        /// set again only by the Reports setter, so changes made in place to the list returned by
        /// the getter leave the cached values unchanged.
        /// </summary>
        bool m_needToCalculateSavingsAndMedian = true;


        double m_totalEnergySaved;
        double m_totalEnergyConsumed;
        double m_totalCostOfEnergyConsumed;


        public List<ReportData> Reports
        {
            get
            {
                return m_allReports;
            }
            // Locks the outgoing list, marks the savings cache as stale and stores the new list
            // reference; its contents are not copied.
            set
            {
                lock (m_allReports)
                {
                    m_needToCalculateSavingsAndMedian = true;
                    m_allReports = value;
                }
            }
        }

        public Dictionary<string, ECPReportData> ECPReports
        {
            get
            {
                return m_allECPReports;
            }
            set
            {
                lock (m_allECPReports)
                {
                    m_allECPReports = value;
                }
            }
        }

        public Dictionary<string, PolicyData> PolicyReports
        {
            get
            {
                return m_allPolicyReports;
            }
            set
            {
                lock (m_allPolicyReports)
                {
                    m_allPolicyReports = value;
                }
            }
        }

        public Dictionary<string, CustomGroupData> CustomGroupReports
        {
            get
            {
                return m_allCustomGroupReports;
            }
            set
            {
                lock (m_allCustomGroupReports)
                {
                    m_allCustomGroupReports = value;
                }
            }
        }
        

        /// <summary>
        /// Each read rebuilds the cached savings figures if they are stale, then returns the total.
        /// </summary>
        internal double GetTotalSavings
        {
            get
            {
                CalculateSavingsAndMedian();
                return m_totalSavingsMoneyUnits;
            }
        }

        internal double GetTotalEnergySaved
        {
            get
            {
                CalculateEnergySaved();
                return m_totalEnergySaved;
            }
        }

        /// <summary>
        /// Scales the stored m_totalEnergySaved by a fixed factor without recomputing it, so
        /// GetTotalEnergySaved must be read first. Before that it returns 0; afterwards it reflects
        /// the list as it was at that read. The three properties below follow the same rule.
        /// </summary>
        internal double GetCO2EquivalentOfEnergySaved
        {
            get
            {
                return m_totalEnergySaved * 0.00068956;
            }
        }

        internal double GetPlantingEquivalentOfEnergySaved
        {
            get
            {
                return m_totalEnergySaved * 0.00014702771855010658;
            }
        }

        internal double GetOilOfBarrelsEquivalentOfEnergySaved
        {
            get
            {
                return m_totalEnergySaved * 0.0016036279069767442;
            }
        }

        internal double GetCarsOffTheRoadEquivalentOfEnergySaved
        {
            get
            {
                return m_totalEnergySaved * 0.0001352078431372549;
            }
        }



        /// <summary>
        /// Recomputed from the list on every read; nothing is cached.
        /// </summary>
        internal double GetTotalEnergyConsumed
        {
            get
            {
                CalculateEnergyConsumed();
                return m_totalEnergyConsumed;
            }
        }


        internal double GetTotalCostOfEnergyConsumed
        {
            get
            {
                CalculateCostOfEnergyConsumed();
                return m_totalCostOfEnergyConsumed;
            }
        }
      

        internal double GetAverageSavings
        {
            get
            {
                CalculateSavingsAndMedian();
                return m_averageSavingsMoneyUnits;
            }
        }



        internal double GetMedianSavings
        {
            get
            {
                CalculateSavingsAndMedian();
                return m_medianSavingsMoneyUnits;
            }
        }
        

        /// <summary>
        /// Rounds each report's value to two decimals by formatting it with F2 and parsing it back,
        /// then sums the results, so 1.004 and 1.004 add to 2.00, not 2.008. Formatting and parsing
        /// both use the current culture, so the decimal separator matches across the round trip.
        /// </summary>
        void CalculateEnergySaved()
        {
            lock (m_allReports)
            {
                double totKWH = 0.0;

                foreach (ReportData report in m_allReports)
                {
                    totKWH += double.Parse(report.energySavedInKWHUnits.ToString("F2"));
                }

                m_totalEnergySaved = totKWH;
            }
        }


        /// <summary>
        /// Unlike the saved total, consumed energy is summed without rounding.
        /// </summary>
        void CalculateEnergyConsumed()
        {
            lock (m_allReports)
            {
                double energyConsumedKWH = 0.0;

                foreach (ReportData report in m_allReports)
                {
                    energyConsumedKWH += (report.energyConsumedInKWHUnits);
                }

                m_totalEnergyConsumed = energyConsumedKWH;
            }
        }

        public double GetProjectedAnnualSavings()
        {
            // calculate total savings in money units over reporting time window and then
            // calculate annual savings
            lock (m_allReports)
            {
                double savingsInMoneyUnits = 0.0;

                foreach (ReportData report in m_allReports)
                {
                    savingsInMoneyUnits += double.Parse(report.savingsInMoneyUnits.ToString("F2"));
                }

                // An empty list returns 0 after the loop. The window length comes from the first
                // report only, and a zero or negative length returns 0 rather than dividing by it.
                if (m_allReports.Count == 0)
                    return 0.0;

                TimeSpan timeWindowLength = m_allReports[0].timeWindowEnd - m_allReports[0].timeWindowStart;
                if (timeWindowLength.TotalDays <= 0.0)
                    return 0.0;


                // Example: savings that sum to 300 over a 30-day window give 365 × 300 / 30 =
                // 3650. With the default window bounds, the length is close to the full DateTime
                // range, so the result is near zero.
                double annualSavingsInMoneyUnits = (365.0 * savingsInMoneyUnits) / timeWindowLength.TotalDays;

                return annualSavingsInMoneyUnits;
            }
        }

        /// <summary>
        /// Rebuilds the total, average and median only when the flag is set, and clears the flag
        /// first. Savings are summed here without rounding, unlike in GetProjectedAnnualSavings.
        /// </summary>
        void CalculateSavingsAndMedian()
        {
            lock (m_allReports)
            {
                if (m_needToCalculateSavingsAndMedian)
                {
                    m_needToCalculateSavingsAndMedian = false;

                    List<double> allMoneySavings = new List<double>(m_allReports.Count);

                    double totSavings = 0.0;
                    foreach (ReportData report in m_allReports)
                    {
                        totSavings += report.savingsInMoneyUnits;
                        allMoneySavings.Add(report.savingsInMoneyUnits);
                    }
                    m_totalSavingsMoneyUnits = totSavings;


                    // An empty list gives an average of 0 instead of dividing by zero.
                    if (m_allReports.Count != 0)
                        m_averageSavingsMoneyUnits = m_totalSavingsMoneyUnits / m_allReports.Count;
                    else
                        m_averageSavingsMoneyUnits = 0.0;


                    allMoneySavings.Sort();
                    // The flag is true for an odd count, which has a single middle value: with 5
                    // sorted items, lastIndex is 4 and the median is the element at index 2.
                    bool isEven = (allMoneySavings.Count % 2) == 1;
                    if (isEven)
                    {
                        int lastIndex = allMoneySavings.Count - 1;
                        int middleIndex = lastIndex / 2;
                        m_medianSavingsMoneyUnits = allMoneySavings[middleIndex];
                    }
                    else
                    {
                        // An even count averages the two middle values; with 4 items these are
                        // indices 1 and 2, so [1, 2, 4, 9] gives (2 + 4) / 2 = 3. An empty list
                        // gives 0.
                        if (allMoneySavings.Count == 0)
                            m_medianSavingsMoneyUnits = 0.0;
                        else
                        {
                            int middleIndex1 = allMoneySavings.Count / 2 - 1;
                            int middleIndex2 = allMoneySavings.Count / 2;
                            m_medianSavingsMoneyUnits = (allMoneySavings[middleIndex1] + allMoneySavings[middleIndex2]) / 2.0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums each report's consumption cost without rounding on every read; the result is not
        /// cached.
        /// </summary>
        void CalculateCostOfEnergyConsumed()
        {
            lock (m_allReports)
            {
                double totConsumedInMoneyUnits = 0.0;
                foreach (ReportData report in m_allReports)
                {
                    totConsumedInMoneyUnits += report.consumptionInMoneyUnits;
                }
                m_totalCostOfEnergyConsumed = totConsumedInMoneyUnits;
            }
        }
    }



    /// <summary>
    /// One workstation's results for a single reporting window, with window defaults taken from
    /// OverallReportInfo; it is serializable so it can be stored or passed as a whole.
    /// </summary>
    [Serializable]
    public class ReportData
    {
        internal DateTime timeWindowStart = OverallReportInfo.timeWindowStart_Default;
        internal DateTime timeWindowEnd = OverallReportInfo.timeWindowEnd_Default;

        internal string wksName = "";
        internal string wksIpAddress = "";
        internal string wksMacAddress = "";
        internal string wksGuid = "";

        /// <summary>
        /// Durations spent in each power state over the window; each one stays zero until it is
        /// filled in.
        /// </summary>
        internal TimeSpan MonitorStandbyAndOff = TimeSpan.Zero;
        internal TimeSpan PcStandby = TimeSpan.Zero;
        internal TimeSpan PcOffAndHibernate = TimeSpan.Zero;
        internal TimeSpan PcFullOn = TimeSpan.Zero;
        internal TimeSpan PcPartialOnWithMonitorOff = TimeSpan.Zero;
        internal TimeSpan PcPartialOnWithPcStandby = TimeSpan.Zero;
        internal TimeSpan PcPartialOnWithPcHibernateOrOff = TimeSpan.Zero;

        internal double savingsInMoneyUnits;
        internal double energySavedInKWHUnits;
        internal double energyConsumedInKWHUnits;
        internal double consumptionInMoneyUnits;

        internal string ECPName = "";

        internal string PolicyName = "";

        internal string CustomGroupName = "";

        /// <summary>
        /// Holds a dictionary reference; the copy constructor shares this same instance rather than
        /// duplicating it.
        /// </summary>
        internal Dictionary<string, CustomGroupData> CustomGroupNameToData;

        internal string wksReportingServerName = "";
        internal string ServerId = "";

        internal DateTime firstEventDateTime;
        /// <summary>
        /// A new instance starts as installed unless a caller clears this flag.
        /// </summary>
        internal bool bPowerSaveInstalled = true;

        internal ConsumptionProfile consumptionProfile;

        internal TimeSpan WindowsMonitorStandbyAndOff = TimeSpan.Zero;
        internal TimeSpan WindowsPcStandby = TimeSpan.Zero;
        internal TimeSpan WindowsPcOffAndHibernate = TimeSpan.Zero;

        internal bool bIncludeWinPowerPlan;

        public ReportData()
        {
        }

        /// <summary>
        /// Copies every field one by one. Strings and TimeSpans behave as values, but
        /// CustomGroupNameToData ends up as the same dictionary instance in both objects, so
        /// changes made through one are seen through the other.
        /// </summary>
        public ReportData(ReportData obj)
        {
            timeWindowStart = obj.timeWindowStart;
            timeWindowEnd = obj.timeWindowEnd;
            wksName = obj.wksName;
            wksIpAddress = obj.wksIpAddress;
            wksMacAddress = obj.wksMacAddress;
            wksGuid = obj.wksGuid;
            MonitorStandbyAndOff = obj.MonitorStandbyAndOff;
            PcStandby = obj.PcStandby;
            PcOffAndHibernate = obj.PcOffAndHibernate;
            PcFullOn = obj.PcFullOn;
            PcPartialOnWithMonitorOff = obj.PcPartialOnWithMonitorOff;
            PcPartialOnWithPcStandby = obj.PcPartialOnWithPcStandby;
            PcPartialOnWithPcHibernateOrOff = obj.PcPartialOnWithPcHibernateOrOff;
            savingsInMoneyUnits = obj.savingsInMoneyUnits;
            energySavedInKWHUnits = obj.energySavedInKWHUnits;
            energyConsumedInKWHUnits = obj.energyConsumedInKWHUnits;
            consumptionInMoneyUnits = obj.consumptionInMoneyUnits;
            ECPName = obj.ECPName;
            PolicyName = obj.PolicyName;
            CustomGroupName = obj.CustomGroupName;
            CustomGroupNameToData = obj.CustomGroupNameToData;
            wksReportingServerName = obj.wksReportingServerName;
            ServerId = obj.ServerId;
            firstEventDateTime = obj.firstEventDateTime;
            bPowerSaveInstalled = obj.bPowerSaveInstalled;
            consumptionProfile = obj.consumptionProfile;
            WindowsMonitorStandbyAndOff = obj.WindowsMonitorStandbyAndOff;
            WindowsPcStandby = obj.WindowsPcStandby;
            WindowsPcOffAndHibernate = obj.WindowsPcOffAndHibernate;
            bIncludeWinPowerPlan = obj.bIncludeWinPowerPlan;
        }
    }


    /// <summary>
    /// Data-only aggregate stored in OverallReportInfo.ECPReports under a string key; it has no
    /// logic of its own.
    /// </summary>
    class ECPReportData
    {
        internal string ECPName = "";

        internal float MonitorOn;
        internal float MonitorStandby;
        internal float PcStandby;
        internal float PcOn;
        internal float EnergyCost;

        internal int wksCount;
        internal double totalEnergySaved;
        internal double totalSavings;
    }


    /// <summary>
    /// Data-only aggregate stored in OverallReportInfo.PolicyReports; unlike ECPReportData, it also
    /// carries total energy consumed.
    /// </summary>
    class PolicyData
    {
        internal string PolicyName = "";

        internal int wksCount;
        internal double totalEnergySaved;
        internal double totalEnergyConsumed;
        internal double totalSavings;
    }

    

    /// <summary>
    /// Serializable, like ReportData, which can refer to these objects through
    /// CustomGroupNameToData; the same type fills OverallReportInfo.CustomGroupReports.
    /// </summary>
    [Serializable]
    class CustomGroupData
    {
        internal string CustomGroupName = "";
        internal int wksCount;
        internal double totalEnergySaved;
        internal double totalEnergyConsumed;
        internal double totalSavings;
    }

   
}
