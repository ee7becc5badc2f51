/*
 * Gives callers a client-side front for the scheduler service. Each method sends its arguments to
 * the remote IScheduler through the base class's RemoteCall builder and returns the result of
 * Execute. Some calls add an OnError fallback (Failed, or 0 for HasConflicts), while others have
 * none. The constructor subscribes to "Scheduler" service events, and each published event is
 * rebuilt as SchedulerEventArgs and raised through EventFired on a new thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Scheduler
{
    public class SchedulerClient : WcfClient<IScheduler>
    {
        public delegate void OnEventFired(SchedulerEventArgs eventArgs);

        public event OnEventFired EventFired;

        private static Tracing g_Tracer = new Tracing("CoreServer", "Scheduler");

        public SchedulerClient(WcfObjectFactory wcfServiceFactory)
            : base(wcfServiceFactory, @"SchedulerService.svc")
        {
            // Subscribing here means every client instance gets scheduler events from the moment
            // it is created.
            wcfServiceFactory.ServiceEvents.Subscribe("Scheduler", HandleEvent);
        }

        public SchedulerFactory GetSchedulerFactory()
        {
            return RemoteCall(service => service.GetSchedulerFactory()).Execute();
        }

        public EventDefinition GetEventDefinition(EventID eventId)
        {
            return RemoteCall(service => service.GetEventDefinition(eventId)).Execute();
        }
        public EventDefinition GetEventDefinition(TaskId taskId)
        {
            return RemoteCall(service => service.GetEventDefinition(taskId)).Execute();
        }
        /// <summary>
        /// A ref parameter cannot be used inside a lambda, so the count is copied to a local,
        /// passed by ref to the service, and copied back. On error the call returns Failed, and the
        /// count holds whatever the local held.
        /// </summary>
        public SchedulerErrorCodes ScheduleEvent(EventDefinition eventToSchedule, ref int numberOfConflicts,
            Calendar calendar = null, DateTime? conflictsDetectEndTime = null)
        {
            var temp = numberOfConflicts;
            var result = RemoteCall(service => service.ScheduleEvent(eventToSchedule, ref temp, calendar, conflictsDetectEndTime)).OnError(() => SchedulerErrorCodes.Failed).Execute();
            numberOfConflicts = temp;
            return result;
        }

        public SchedulerErrorCodes RemoveEvent(EventDefinition eventToDelete, Calendar calendar = null)
        {
            return RemoteCall(service => service.RemoveEvent(eventToDelete, calendar)).OnError(() => SchedulerErrorCodes.Failed).Execute();
        }

        public SchedulerErrorCodes ImportCalendar(Calendar calendarToImport)
        {
            return RemoteCall(service => service.ImportCalendar(calendarToImport)).OnError(() => SchedulerErrorCodes.Failed).Execute();
        }

        public IEnumerator<EventInstance> GetEventIterator(DateTime startTime, DateTime endTime,
            List<Calendar> calendars = null)
        {
            return RemoteCall(service => service.GetEventIterator(startTime, endTime, calendars)).Execute();
        }

        public IEnumerator<ActionInstance> GetActionIterator(DateTime startTime, DateTime endTime,
            List<Calendar> calendars = null)
        {
            return
                RemoteCall(service => service.GetActionIterator(startTime, endTime, calendars)).Execute();
        }

        public Calendar GetDefaultCalendar()
        {
            return RemoteCall(service => service.GetDefaultCalendar()).Execute();
        }

        public List<EventsConflictInfo> GetConflicts(DateTime startTime, DateTime endTime, List<Calendar> calendars = null)
        {
            return RemoteCall(service => service.GetConflicts(startTime, endTime, calendars)).Execute();
        }

        public List<EventsConflictInfo> GetConflicts(EventDefinition eventDefinition, DateTime? startTime = null, DateTime? endTime = null)
        {
            return RemoteCall(service => service.GetConflicts(eventDefinition, startTime, endTime)).Execute();
        }

        /// <summary>
        /// A failed remote call returns 0 conflicts instead of an exception.
        /// </summary>
        public int HasConflicts(EventDefinition eventDefinition, TimeSpan conflictDetectionPeriod)
        {
            return RemoteCall(service => service.HasConflicts(eventDefinition, conflictDetectionPeriod)).OnError(() => 0).Execute();
        }

        /// <summary>
        /// Sends exactly two calendars. MergeCalendarsList sends any number.
        /// </summary>
        public Calendar MergeCalendars(Calendar calendar1, Calendar calendar2, bool bRemoveAfterMerging = true)
        {
            return RemoteCall(service => service.MergeCalendars(calendar1, calendar2, bRemoveAfterMerging)).Execute();
        }

        public Calendar MergeCalendarsList(List<Calendar> calendars, bool bRemoveAfterMerging = true)
        {
            return RemoteCall(service => service.MergeCalendarsList(calendars, bRemoveAfterMerging)).Execute();
        }

        /// <summary>
        /// Reads the action definition and instance out of the published details and starts one new
        /// thread per event, so EventFired handlers run apart from the publisher's thread.
        /// </summary>
        private void HandleEvent(object sender, PublishedEventArgs args)
        {
            var thread = new Thread(OnEventOccured);
            var schedulerEventDefinition = args.Details.GetActionDefinition(@"definition");
            var schedulerEventInstance = args.Details.GetActionInstance(@"instance");
            var schedulerEventArgs = new SchedulerEventArgs(schedulerEventDefinition, schedulerEventInstance);
            thread.Start(schedulerEventArgs);
        }

        /// <summary>
        /// The argument is cast with as, so handlers get null if the thread argument is not
        /// SchedulerEventArgs.
        /// </summary>
        private void OnEventOccured(object eventArgs)
        {
            var schedulerEventArgs = eventArgs as SchedulerEventArgs;
            if (EventFired != null)
            {
                EventFired(schedulerEventArgs);
            }
        }
    }
}
