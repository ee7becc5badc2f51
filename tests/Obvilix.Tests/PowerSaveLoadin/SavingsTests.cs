/*
 * Tests the Power Save arithmetic that turns time spent in each power state into kilowatt-hours,
 * money and savings. Three paths are covered: workstation events feeding savings and consumption
 * summaries, energy-cost events becoming per-day cost slots, and the report calculator pricing its
 * power-state durations. Watts supplies one fixed power profile that all the expected numbers are
 * worked from. Event stamps every event on the same day, so only the hour sets the durations
 * between them. xUnit builds a new instance for each test, so the constructor's resource setup
 * runs before each one.
 */
extern alias PowerSave;
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.SDK;
using PowerSave::Obvilix.Console.MMC;
using Xunit;

namespace Obvilix.Tests.PowerSave
{
    public class SavingsTests
    {
        public SavingsTests()
        {
            // Points the resource manager at the resources in the assembly that holds Policy,
            // before any code under test runs.
            PowerSaveResourceMgr.Initialize("Obvilix.Console.MMC.PowerSaveResources", typeof(Policy).Assembly);
        }

        private static PowerData Watts()
        {
            // With these figures, full power is 30 + 70 = 100 W and standby is 1 + 5 = 6 W; the
            // expected kWh values below come from these sums.
            PowerData power = new PowerData();
            power.MonitorOnPowerW = 30;
            power.MonitorStandbyPowerW = 1;
            power.ComputerOnPowerW = 70;
            power.ComputerStandbyPowerW = 5;
            // Price per kWh; the report test expects its cost to be the kWh times this 0.2.
            power.ElectrictyPriceMoneyUnitsPerKWh = 0.2f;
            return power;
        }

        private static ProductEvent Event(WorkstationPowerAction action, int hour)
        {
            ProductEvent e = new ProductEvent();
            // The event id pairs the Power Save product id with the action's integer value.
            e.EventId = new ProductEventId(PowerSaveConstants.ProductId, (int)action);
            e.LogTime = new DateTime(2026, 3, 4, hour, 0, 0);
            return e;
        }

        [Fact]
        public void WorkstationEventsAddConsumptionAndTheStandbySavingsOfTheirHalfHourSummaries()
        {
            WorkstationDetails details = new WorkstationDetails();
            details.Id = 5;
            // A single cost event starting at minute 0 with cost id 3, so every consumption
            // summary should carry id 3.
            details.DaysCostTimeSlots = ExtractCostTimeSlotsInfo.ExtractCostTimeSlotsInfoFromCostEvents(
                new List<EnergyCostEvent> { new EnergyCostEvent { Weekdays = 0x7f, StartTime = 0, PowerCostId = 3, Cost = 0.2f } });
            WksSavingsAndConsumptionSummaries summaries = new WksSavingsAndConsumptionSummaries(details,
                new List<PowerSavingsSummary>(), new List<PowerConsumptionSummary>());

            // On from 9 to 10, then in Power Save's standby until the user comes back at 11.
            summaries.ProcessEvent(new List<ProductEvent> {
                Event(WorkstationPowerAction.WORKSTATION_STARTED, 9),
                Event(WorkstationPowerAction.WORKSTATION_FULL_POWER_ACTION_STANDBY, 10),
                Event(WorkstationPowerAction.WORKSTATION_USER_ACTIVITY_DETECTED, 11) }, Watts());

            Assert.True(summaries.EventsProcessed);
            // 9 to 10 at 100 W gives 0.1 kWh and 10 to 11 in standby at 6 W gives 0.006 kWh; the
            // sums cover all summaries, however the two hours are split among them.
            Assert.Equal(0.1 + 0.006, summaries.PowerConsumptionSummaries.Sum(s => s.PowerConsumed), 6);
            // The saving is the standby hour's full-power draw minus what standby used: 0.1 -
            // 0.006 = 0.094 kWh.
            Assert.Equal(0.094, summaries.PowerSavingsSummaries.Sum(s => s.PowerSaved), 6);
            Assert.Equal(TimeSpan.FromHours(1), new TimeSpan(summaries.PowerSavingsSummaries.Sum(s => s.ComputerStandby.Ticks)));
            Assert.All(summaries.PowerConsumptionSummaries, s => Assert.Equal(3, s.PowerCostId));
        }

        [Fact]
        public void ADayWhoseFirstCostEventStartsAtMidnightKeepsThatCostUntilItsNextEvent()
        {
            // Every day: the night rate from midnight, the evening rate from 17:00.
            WeekdaysCostTimeSlots slots = ExtractCostTimeSlotsInfo.ExtractCostTimeSlotsInfoFromCostEvents(
                new List<EnergyCostEvent> {
                    new EnergyCostEvent { Weekdays = 0x7f, StartTime = 0, PowerCostId = 1, Cost = 0.1f },
                    new EnergyCostEvent { Weekdays = 0x7f, StartTime = 17 * 60, PowerCostId = 2, Cost = 0.3f } });

            foreach (DaysOfTheWeek day in new[] { DaysOfTheWeek.Sunday, DaysOfTheWeek.Monday })
            {
                // The first slot runs from minute 0 to 17 * 60 = 1020, where the second cost event
                // begins.
                CostTimeSlot first = slots.Data[day].CostTimeSlots[0];
                Assert.Equal(0, first.StartTimeInMinutes);
                Assert.Equal(17 * 60, first.EndTimeInMinutes);
                Assert.Equal(1, first.PowerCostId);
                Assert.Equal(0.1f, first.PowerCost);
            }
        }

        [Fact]
        public void ReportConsumptionPricesTheKilowattHoursOfEachPowerState()
        {
            ReportData report = new ReportData();
            report.PcFullOn = TimeSpan.FromHours(1);
            report.PcPartialOnWithPcStandby = TimeSpan.FromHours(2);
            report.PcPartialOnWithPcHibernateOrOff = TimeSpan.FromHours(10);
            double kwh = 0;

            double cost = new SavingsCalculator().GetPcConsumption(report, Watts(), ref kwh);

            // 1 h at 100 W is 0.1 kWh, 2 h at 6 W (monitor and computer standby) is 0.012 kWh, and
            // 10 h at 1 W (only the monitor's standby draw) is 0.01 kWh.
            Assert.Equal(0.1 + 0.012 + 0.01, kwh, 6);
            Assert.Equal(kwh * 0.2, cost, 6);
        }
    }
}
