/*
 * Estimates a PC's electricity use and cost by summing watts times hours across four on, partial
 * and off states from a report.
 */
using System;

namespace Obvilix.Console.MMC
{
    class SavingsCalculator
    {
        public double GetPcConsumption(ReportData report, PowerData powerDataToUse, ref double pcConsumedInKWHUnits)
        {
            double totalCost = 0;
            TimeSpan timeSpanToUse = report.PcFullOn;
            // Assigns rather than adds, so the incoming ref value is discarded; e.g. 100 W plus 30
            // W for 2 hours gives 0.13 × 2 = 0.26 kWh.
            pcConsumedInKWHUnits = (powerDataToUse.ComputerOnPowerW + powerDataToUse.MonitorOnPowerW) / 1000f * timeSpanToUse.TotalHours;
            timeSpanToUse = report.PcPartialOnWithMonitorOff;
            pcConsumedInKWHUnits += (powerDataToUse.ComputerOnPowerW + powerDataToUse.MonitorStandbyPowerW) / 1000f * timeSpanToUse.TotalHours;
            timeSpanToUse = report.PcPartialOnWithPcStandby;
            pcConsumedInKWHUnits += (powerDataToUse.ComputerStandbyPowerW + powerDataToUse.MonitorStandbyPowerW) / 1000f * timeSpanToUse.TotalHours;
            timeSpanToUse = report.PcPartialOnWithPcHibernateOrOff;
            // In hibernate or off time only the monitor's standby draw is counted.
            pcConsumedInKWHUnits += powerDataToUse.MonitorStandbyPowerW / 1000f * timeSpanToUse.TotalHours;           
            totalCost = pcConsumedInKWHUnits * powerDataToUse.ElectrictyPriceMoneyUnitsPerKWh;
            return totalCost;
        }
       
    }
}
