/*
 * Tests the scheduler service: firing a one-time event, working out occurrences of weekly, yearly
 * and monthly triggers, dropping pending actions, keeping events across a restart, and deleting
 * one product's events. Each test gets its service from NewService, which first waits for earlier
 * engine threads to end and then records the new service's engine thread through reflection.
 * Schedule puts one event with one action on the default calendar, and Occurrences lists the start
 * times the service's iterator returns for a time range. The constructor deletes the saved
 * schedules, and Dispose joins the recorded threads before putting back the data folder, so no
 * save from one test reaches the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.SDK;
using Obvilix.Server.Scheduler;
using Xunit;

namespace Obvilix.Tests.Scheduler
{
    /// <summary>
    /// xUnit creates an instance for each test and calls Dispose after it.
    /// </summary>
    public class SchedulerServiceTests : IDisposable
    {
        // SchedulerService keeps its calendars in Schedules.bin; each test starts without one.
        private static readonly string SchedulesFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obvilix", "Obvilix Scheduler", "Schedules.bin");

        // The product's data folder, put back as this test found it.
        private readonly DataFolder m_DataFolder = new DataFolder();

        // A scheduler's engine thread saves the schedules after it starts and may do so after Dispose returns:
        // a new scheduler, and the next test, start once the earlier schedulers' threads have ended.
        private readonly List<Thread> m_EngineThreads = new List<Thread>();

        public SchedulerServiceTests()
        {
            DeleteSchedules();
        }

        /// <summary>
        /// Threads are joined before the data folder is put back, so a late save cannot land after
        /// the folder is restored.
        /// </summary>
        public void Dispose()
        {
            EngineThreadsEnded();
            m_DataFolder.Dispose();
        }

        private SchedulerService NewService()
        {
            EngineThreadsEnded();
            var service = new SchedulerService();
            object engine = Engine(service);
            // The engine's m_Thread is declared on its base class, and GetField on the derived
            // type does not return a base class's private fields, so the lookup goes through
            // BaseType.
            m_EngineThreads.Add((Thread)engine.GetType().BaseType.GetField("m_Thread", Flags).GetValue(engine));
            return service;
        }

        /// <summary>
        /// Non-public instance members; every reflection lookup in this class uses these flags.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;

        private static object Engine(SchedulerService service)
        {
            object scheduler = typeof(SchedulerService).GetProperty("Scheduler", Flags).GetValue(service);
            return scheduler.GetType().GetField("m_SchedulerEngineThread", Flags).GetValue(scheduler);
        }

        private void EngineThreadsEnded()
        {
            // A thread that missed the shutdown signal waits for its next event, saving nothing until then.
            foreach (Thread thread in m_EngineThreads)
            {
                // The five-second wait is a limit: a thread still running after it is dropped from
                // the list without failing the test.
                thread.Join(TimeSpan.FromSeconds(5));
            }
            m_EngineThreads.Clear();
        }

        private void DeleteSchedules()
        {
            EngineThreadsEnded();
            if (File.Exists(SchedulesFile))
            {
                File.Delete(SchedulesFile);
            }
        }

        /// <summary>
        /// Builds an event named "task" with a new task id and adds one action with a zero offset.
        /// The conflict count returned by reference is not checked; only the result code must be
        /// Succeeded.
        /// </summary>
        private static EventDefinition Schedule(SchedulerService service, TriggerInfo trigger, string productId)
        {
            var factory = service.GetSchedulerFactory();
            var eventDefinition = factory.CreateEvent("task", service.GetDefaultCalendar(), trigger, productId, new TaskId());
            eventDefinition.AddAction(factory.CreateAction("task", eventDefinition, TimeSpan.Zero, string.Empty));
            var conflicts = 0;
            Assert.Equal(SchedulerErrorCodes.Succeeded, service.ScheduleEvent(eventDefinition, ref conflicts));
            return eventDefinition;
        }

        /// <summary>
        /// The expected arrays below compare in order, so the tests depend on the iterator
        /// returning instances in time order within the range.
        /// </summary>
        private static List<DateTime> Occurrences(SchedulerService service, DateTime from, DateTime to)
        {
            var result = new List<DateTime>();
            var iterator = service.GetEventIterator(from, to);
            while (iterator.MoveNext())
            {
                result.Add(iterator.Current.EventInstanceStartTime);
            }
            return result;
        }

        [Fact]
        public void OneTimeEventFiresItsActionOnceAndIsThenRemoved()
        {
            using (var service = NewService())
            {
                var fired = new List<PublishedEventArgs>();
                // The handler runs on the scheduler's thread, so the list is changed under a lock.
                service.OnEvent += (sender, args) => { lock (fired) fired.Add(args); };
                var eventDefinition = Schedule(service, new FixedTimeTriggerInfo(DateTime.Now.AddSeconds(2)), "{11111111-1111-1111-1111-111111111111}");

                // Polls up to 100 times at 100 ms, about 10 seconds, for the first firing. The
                // extra 2 seconds afterwards lets a second firing show up before Assert.Single.
                for (var i = 0; i < 100 && fired.Count == 0; i++)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(2000);

                Assert.Single(fired);
                Assert.Equal("Scheduler", fired[0].Name);
                // The published details carry the action definition under "definition", whose task
                // id links back to the scheduled event.
                Assert.Equal(eventDefinition.TaskId, fired[0].Details.GetActionDefinition("definition").TaskId);
                // After its single firing the one-time event is no longer known to the service.
                Assert.Null(service.GetEventDefinition(eventDefinition.TaskId));
            }
        }

        [Fact]
        public void WeeklyTriggerOccursOnItsDaysOfEveryIntervalWeek()
        {
            using (var service = NewService())
            {
                // From Wednesday 2 January 2030, Mondays and Thursdays of every second week.
                Schedule(service, new WeeklyTriggerInfo(DaysOfTheWeek.Monday | DaysOfTheWeek.Thursday, 2, new DateTime(2030, 1, 2, 10, 0, 0)), "p");

                // 1 January 2030 is a Tuesday. In the start week, Monday 31 December falls before
                // the start, so only Thursday the 3rd counts; the week of the 6th is skipped; the
                // week of the 13th gives Monday the 14th and Thursday the 17th.
                Assert.Equal(new[] { new DateTime(2030, 1, 3, 10, 0, 0), new DateTime(2030, 1, 14, 10, 0, 0), new DateTime(2030, 1, 17, 10, 0, 0) },
                             Occurrences(service, new DateTime(2030, 1, 1), new DateTime(2030, 1, 20)));
                // Seen from the Tuesday of the off week, the next one is the Monday after.
                Assert.Equal(new DateTime(2030, 1, 14, 10, 0, 0), Occurrences(service, new DateTime(2030, 1, 8, 12, 0, 0), new DateTime(2030, 2, 1)).First());
            }
        }

        [Fact]
        public void YearlyTriggerFromALeapDayOccursInTheYearAfter()
        {
            using (var service = NewService())
            {
                Schedule(service, new YearlyTriggerInfo(1, new DateTime(2028, 2, 29, 9, 0, 0)), "p");
                // 2029 has no 29 February, so its one occurrence falls on the 28th at the same
                // time.
                Assert.Equal(new DateTime(2029, 2, 28, 9, 0, 0), Occurrences(service, new DateTime(2029, 1, 1), new DateTime(2030, 1, 1)).Single());
            }
        }

        [Fact]
        public void MonthlyTriggersSkipMonthsWithoutTheDayAndPickTheWeekday()
        {
            using (var service = NewService())
            {
                Schedule(service, new MonthlyTriggerInfo(31, MonthsOfTheYear.January | MonthsOfTheYear.February | MonthsOfTheYear.March | MonthsOfTheYear.April,
                                                         new DateTime(2030, 1, 1, 8, 0, 0)), "p");
                // Of January to April, only January and March have a 31st. The range runs to July,
                // but no month after April is selected.
                Assert.Equal(new[] { new DateTime(2030, 1, 31, 8, 0, 0), new DateTime(2030, 3, 31, 8, 0, 0) },
                             Occurrences(service, new DateTime(2029, 12, 1), new DateTime(2030, 7, 1)));
            }
            // Clears what the first service saved; otherwise the second service would load the
            // day-31 event and its occurrences would mix in.
            DeleteSchedules();
            using (var service = NewService())
            {
                // Tuesday of the second Sunday-based week: 8 January, then 5 February (1 February is a Friday).
                Schedule(service, new MonthlyTriggerInfo(WhichWeek.Second, DaysOfTheWeek.Tuesday, MonthsOfTheYear.AllMonths, new DateTime(2030, 1, 1, 9, 0, 0)), "p");
                Assert.Equal(new[] { new DateTime(2030, 1, 8, 9, 0, 0), new DateTime(2030, 2, 5, 9, 0, 0) },
                             Occurrences(service, new DateTime(2030, 1, 1), new DateTime(2030, 3, 1)));
            }
        }

        [Fact]
        public void DayOfMonthTriggerOccursBetweenAMidMonthStartAndEnd()
        {
            using (var service = NewService())
            {
                // The 20th at 9:00, seen from the 10th at 15:00 up to 10 March.
                Schedule(service, new MonthlyTriggerInfo(20, MonthsOfTheYear.AllMonths, new DateTime(2030, 1, 1, 9, 0, 0)), "p");
                // 20 March falls after the range's end on 10 March, so only January and February
                // appear.
                Assert.Equal(new[] { new DateTime(2030, 1, 20, 9, 0, 0), new DateTime(2030, 2, 20, 9, 0, 0) },
                             Occurrences(service, new DateTime(2030, 1, 10, 15, 0, 0), new DateTime(2030, 3, 10)));
            }
        }

        [Fact]
        public void RemovingAnEventDropsItsPendingActions()
        {
            using (var service = NewService())
            {
                // A daily event starting tomorrow at midnight, so nothing fires during the test.
                var eventDefinition = Schedule(service, new DailyTriggerInfo(1, DateTime.Today.AddDays(1)), "p");
                // The engine has taken the first one and waits for it; the others are pending.
                Thread.Sleep(500);
                object engine = Engine(service);
                // Calls the engine's non-public RemoveActionInstances directly, then reads its
                // ActionInstances collection, which must be left empty.
                engine.GetType().GetMethod("RemoveActionInstances", Flags).Invoke(engine, new object[] { eventDefinition });
                Assert.Empty((System.Collections.ICollection)engine.GetType().GetField("ActionInstances", Flags).GetValue(engine));
            }
        }

        [Fact]
        public void ScheduledEventsAreSavedAndLoadedAgain()
        {
            EventDefinition saved;
            // Ten days ahead at 06:30, so the first run is still in the future after the reload
            // and NextRunTime stays equal to start.
            var start = DateTime.Today.AddDays(10).AddHours(6.5);
            using (var service = NewService())
            {
                saved = Schedule(service, new DailyTriggerInfo(3, start), "p");
            }

            // NewService waits for the first service's engine thread, so its save is done before
            // this service loads the file.
            using (var service = NewService())
            {
                var loaded = service.GetEventDefinition(saved.TaskId);
                Assert.NotNull(loaded);
                Assert.Equal(saved.EventId, loaded.EventId);
                Assert.Equal(3, ((DailyTriggerInfo)loaded.TriggerInfo).DaysInterval);
                Assert.Equal(start, loaded.TriggerInfo.NextRunTime);
            }
        }

        [Fact]
        public void EventsOfOneProductAreDeleted()
        {
            // As UninstallCleanup removes the scheduled tasks of one product.
            EventDefinition kept, deleted;
            using (var service = NewService())
            {
                kept = Schedule(service, new DailyTriggerInfo(1, new DateTime(2030, 1, 1)), "keep");
                deleted = Schedule(service, new DailyTriggerInfo(1, new DateTime(2030, 1, 1)), "remove");
                var calendar = service.GetDefaultCalendar();
                // ToList takes a snapshot of the matching events, so the calendar's collection is
                // not enumerated while events are deleted from it.
                foreach (var ev in calendar.Events.Where(ev => ev.ProductId == "remove").ToList())
                {
                    Assert.Equal(SchedulerErrorCodes.Succeeded, calendar.DeleteEvent(ev));
                }
            }

            using (var service = NewService())
            {
                Assert.NotNull(service.GetEventDefinition(kept.TaskId));
                Assert.Null(service.GetEventDefinition(deleted.TaskId));
            }
        }
    }
}
