using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests.ConsoleSDK
{
    public class TriggerTests
    {
        // The triggers are made by a task processor's TaskFactory; only its trigger methods are used here.
        class Factory : TaskFactory
        {
            public override TaskWorkstations CreateTaskWorkstations(IEnumerable<WorkstationId> workstations) { throw new NotSupportedException(); }
            public override Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense, ActionBehaviour taskActionBehaviour) { throw new NotSupportedException(); }
        }

        [Fact]
        public void WeeklyTriggerRecursAfterTheShortestGapBetweenItsDays()
        {
            var factory = new Factory();
            DateTime fireTime = new DateTime(2030, 1, 7, 9, 0, 0);

            // Monday and Thursday: 3 days, or 4 across the weekend.
            Assert.Equal(TimeSpan.FromDays(3), factory.CreateWeeklyTrigger(fireTime, DaysOfTheWeek.Monday | DaysOfTheWeek.Thursday).MinimumRecurrenceInterval);
            // One day every second week: 14 days.
            Assert.Equal(TimeSpan.FromDays(14), factory.CreateWeeklyTrigger(fireTime, DaysOfTheWeek.Friday, 2).MinimumRecurrenceInterval);
        }
    }
}
