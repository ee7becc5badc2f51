/*
 * Exposes one scheduler instance as a WCF service and republishes its fire notifications as
 * published events. The constructor creates a Tracing and a Scheduler and subscribes to the
 * scheduler's fire event. Each IScheduler method forwards to that scheduler, logs any exception
 * through the tracer and returns a fallback (null, zero or SchedulerErrorCodes.Failed) instead of
 * throwing. When an action fires, the extension methods flatten its definition and instance into
 * nested ServerEventInfo entries, which are raised through OnEvent under the source "Scheduler".
 * After Dispose the scheduler field is null, so later IScheduler calls fail inside their try
 * blocks and return their fallbacks.
 */
using Obvilix.Console.Common;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.SDK;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Obvilix.Server.Scheduler
{
    public static partial class EventInfoExtensions
    {
        /// <summary>
        /// Builds a child ServerEventInfo from the definition's fields and stores it under name.
        /// The owner event becomes a Guid by parsing its ToString text, so a text that is not in
        /// Guid form throws FormatException to the caller. The relative time type is stored as its
        /// int value.
        /// </summary>
        public static void Put(this ServerEventInfo info, string name, ActionDefinition definition)
        {
            var defInfo = new ServerEventInfo();
            defInfo["name"] = definition.ActionName;
            defInfo["callback"] = definition.CallbackInfo;
            defInfo["duration"] = definition.EventDuration;
            defInfo["id"] = new Guid(definition.OwnerEvent.ToString());
            defInfo["product"] = definition.ProductId;
            defInfo["relativeTime"] = definition.RelativeTime;
            defInfo["relativeTimeType"] = (int)definition.RelativeTimeType;
            defInfo["taskId"] = definition.TaskId.guid;

            info[name] = defInfo;
        }

        /// <summary>
        /// Nests the instance's definition under "def" inside the child entry, using the overload
        /// above. The instance's current state is stored as an int under the key "callback".
        /// </summary>
        public static void Put(this ServerEventInfo info, string name, ActionInstance instance)
        {
            var defInfo = new ServerEventInfo();
            defInfo.Put("def", instance.ActionDefinition);
            defInfo["actual"] = instance.ActualFireTime;
            defInfo["callback"] = (int)instance.CurrentState;
            defInfo["expected"] = instance.ExpectedFireTime;
            defInfo["missed"] = instance.IsMisfiredEvent;

            info[name] = defInfo;
        }
    }

    /// <summary>
    /// With Single and Multiple, one service object serves every client, and its calls can run at
    /// the same time against the same m_Scheduler.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class SchedulerService : IScheduler, IDisposable, IEventPublisher
    {
        #region Members

        private Scheduler m_Scheduler;
        private Tracing m_Tracer = null;

        internal Scheduler Scheduler { get { return m_Scheduler; } }
        public SchedulerService()
        {
            m_Tracer = new Tracing("CoreServer", "Scheduler");
            m_Scheduler = new Scheduler(m_Tracer);
            // This subscription is the only path by which fired actions reach OnEvent.
            m_Scheduler.OnFireEvent += scheduler_OnFireEvent;
        }

        /// <summary>
        /// Nulling the field makes a second Dispose or Shutdown do nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_Scheduler != null)
            {
                m_Scheduler.Dispose();
                m_Scheduler = null;
            }
        }

        public void Shutdown()
        {
            Dispose();    
        }

        #endregion

        public event Action<object, PublishedEventArgs> OnEvent;

        /// <summary>
        /// The handler is copied to a local so that a subscriber removed between the null check and
        /// the call cannot cause a NullReferenceException. It returns true only when subscribers
        /// exist. Only then is DeleteThisEventIfPossible called, after every subscriber has run. An
        /// exception from a subscriber propagates to the scheduler and skips that deletion.
        /// </summary>
        bool scheduler_OnFireEvent(string productId, SchedulerEventArgs eventArgs)
        {
            var evnt = OnEvent;
            if (evnt != null)
            {
                ServerEventInfo info = new ServerEventInfo();
                info.Put("definition", eventArgs.ActionDefinition);
                info.Put("instance", eventArgs.ActionInstance);

                var data = new PublishedEventArgs("Scheduler", info);
                evnt(this, data);

                m_Scheduler.DeleteThisEventIfPossible(eventArgs.ActionInstance, eventArgs.ActionDefinition.OwnerEvent);
            }
            
            return evnt != null;
        }

        #region IScheduler Members

        /// <summary>
        /// Returns the scheduler's definition, or null after logging if the lookup throws.
        /// </summary>
        public EventDefinition GetEventDefinition(EventID eventId)
        {
            EventDefinition ed = null;
            try
            {
                return m_Scheduler.GetEventDefinition(eventId);
            }
            catch (Exception ex)
            {
                m_Tracer.Error("In SchedulerService.GetEventDefinition() ", ex);
            }
            return ed;
        }

        public EventDefinition GetEventDefinition(Obvilix.Console.SDK.TaskId taskId)
        {
            EventDefinition ed = null;
            try
            {
                return m_Scheduler.GetEventDefinition(taskId);
            }
            catch (Exception ex)
            {
                m_Tracer.Error("In SchedulerService.GetEventDefinition(TaskId taskId) ", ex);
            }
            return ed;
        }

        public SchedulerFactory GetSchedulerFactory()
        {
            SchedulerFactory schedulerFactory = null;
            try
            {
                schedulerFactory = m_Scheduler.GetSchedulerFactory();
            }
            catch (Exception ex)
            {
                m_Tracer.Error("In SchedulerService.GetSchedulerFactory() ", ex);
            }
            return schedulerFactory;
        }
        /// <summary>
        /// numberOfConflicts is passed by ref straight through, so it holds whatever the scheduler
        /// wrote before any exception. On failure the result is Failed.
        /// </summary>
        public SchedulerErrorCodes ScheduleEvent(EventDefinition eventToSchedule, ref int numberOfConflicts, Calendar calendar = null, DateTime? conflictDetectEndTime = null)
        {
            try
            {
                return m_Scheduler.ScheduleEvent(eventToSchedule, ref numberOfConflicts, calendar, conflictDetectEndTime);
            }
            catch (Exception ex)
            {
                m_Tracer.Error("In SchedulerService.ScheduleEvent() ", ex);
            }
            return SchedulerErrorCodes.Failed;
        }

        public SchedulerErrorCodes RemoveEvent(EventDefinition eventToDelete, Calendar calendar = null)
        {
            try
            {
                return m_Scheduler.RemoveEvent(eventToDelete, calendar);
            }
            catch (Exception ex)
            {
                m_Tracer.Error("In SchedulerService.RemoveEvent() ", ex);
            }
            return SchedulerErrorCodes.Failed;
        }

        public SchedulerErrorCodes ImportCalendar(Calendar calendarToImport)
        {
            try
            {
                return m_Scheduler.ImportCalendar(calendarToImport);
            }
            catch (Exception ex)
            {
                m_Tracer.Error("In SchedulerService.ImportCalendar() ", ex);
            }
            return SchedulerErrorCodes.Failed;
        }

        /// <summary>
        /// Only exceptions thrown while obtaining the enumerator are caught here. Exceptions raised
        /// later during MoveNext reach the caller.
        /// </summary>
        public IEnumerator<EventInstance> GetEventIterator(DateTime startTime, DateTime endTime, List<Calendar> calendars = null)
        {
            try
            {
                return m_Scheduler.GetEventIterator(startTime, endTime, calendars);
            }
            catch (Exception ex)
            {
                m_Tracer.Error("In SchedulerService.GetEventIterator() ", ex);
            }
            return null;
        }

        public IEnumerator<ActionInstance> GetActionIterator(DateTime startTime, DateTime endTime, List<Calendar> calendars = null)
        {
            try
            {
                return m_Scheduler.GetActionIterator(startTime, endTime, calendars);
            }
            catch (Exception ex)
            {
                m_Tracer.Error("In SchedulerService.GetActionIterator() ", ex);
            }
            return null;
        }

        public List<EventsConflictInfo> GetConflicts(DateTime startTime, DateTime endTime, List<Calendar> calendars = null)
        {
            try
            {
                return m_Scheduler.GetConflicts(startTime, endTime, calendars);
            }
            catch (Exception ex)
            {
                m_Tracer.Error("In SchedulerService.GetConflicts() ", ex);
            }
            return null;
        }

        /// <summary>
        /// Checks the window from EventStart to EventStart plus the period. For example, a start of
        /// 10:00 on the 1st with a period of 7 days checks up to 10:00 on the 8th. If GetConflicts
        /// returns null after an error, .Count throws, the exception is logged, and the result is
        /// 0.
        /// </summary>
        public int HasConflicts(EventDefinition eventDefinition, TimeSpan conflictDetectionPeriod)
        {
            try
            {
                return GetConflicts(eventDefinition, eventDefinition.EventStart, eventDefinition.EventStart.Add(conflictDetectionPeriod)).Count;   
            }
            catch (Exception ex)
            {
                m_Tracer.Error("In SchedulerService.HasConflicts() ", ex);
            }
            return 0;
        }

        public List<EventsConflictInfo> GetConflicts(EventDefinition eventDefinition, DateTime? startTime = null, DateTime? endTime = null)
        {
            try
            {
                // A missing start defaults to now, and a missing end defaults to one year from
                // now. For example, passing neither at 09:00 on 1 March checks until 09:00 on 1
                // March of the next year.
                startTime = startTime == null ? DateTime.Now : startTime;
                endTime = endTime == null ? DateTime.Now.AddYears(1) : endTime;
                return m_Scheduler.GetConflicts(eventDefinition, startTime.Value, endTime.Value);   
            }
            catch(Exception ex)
            {
                m_Tracer.Error("In SchedulerService.GetConflicts() ", ex);
            }
            return null;
        }

        public Calendar GetDefaultCalendar()
        {
            try
            {
                return m_Scheduler.GetDefaultCalendar();   
            }
            catch (Exception ex)
            {
                m_Tracer.Error("In SchedulerService.GetDefaultCalendar() ", ex);
            }
            return null;
        }
        
        public Calendar MergeCalendars(Calendar calendar1, Calendar calendar2, bool bRemoveAfterMerging = true)
        {
            // Wraps the two calendars in a list so the same list-based merge serves both
            // overloads. bRemoveAfterMerging is passed through unchanged.
            List<Calendar> calendars = new List<Calendar>() { calendar1, calendar2 };
            Calendar mergedCalendar = null;
            try
            {
                mergedCalendar = m_Scheduler.MergeCalendars(calendars, bRemoveAfterMerging);
            }
            catch (Exception ex)
            {
                m_Tracer.Error("In SchedulerService.MergeCalendars() ", ex);
            }
            return mergedCalendar;
        }

        /// <summary>
        /// Returns null when the merge throws.
        /// </summary>
        public Calendar MergeCalendarsList(List<Calendar> calendars, bool bRemoveAfterMerging = true)
        {
            Calendar calendar = null;
            try
            {
                calendar = m_Scheduler.MergeCalendars(calendars, bRemoveAfterMerging);
            }
            catch (Exception ex)
            {
                m_Tracer.Error("In SchedulerService.MergeCalendarsList() ", ex);
            }
            return calendar;
        }

        #endregion
    }
}
