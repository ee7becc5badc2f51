/*
 * Declares the abstract factory for calendars, events and actions, plus an implementation that
 * builds each one directly from the given arguments.
 */
using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;
using SObvilix = Obvilix.Console.SDK;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// Lets DataContract serialization accept SchedulerFactoryImpl where a SchedulerFactory is
    /// declared.
    /// </summary>
    [KnownType (typeof(SchedulerFactoryImpl))]
    public abstract class SchedulerFactory
    {
        public abstract Calendar CreateCalendar(String calendarName);

        public abstract EventDefinition CreateEvent(String eventName, Calendar ownerCalendar,
                                                    TriggerInfo triggerInfo, String productId, SObvilix.TaskId taskId);

        public abstract ActionDefinition CreateAction(
            String actionName, EventDefinition ownerEvent, TimeSpan relativeTime, String callbackInfo,
            RelativeTimeType eelativeTimeType = RelativeTimeType.FromEventStart);
    }

    /**
     * A Factory for the Scheduler building blocks
     */
    public class SchedulerFactoryImpl : SchedulerFactory
    {
        public override Calendar CreateCalendar(String calendarName)
        {
            return new CalendarImpl(calendarName);
        }

        /// <summary>
        /// C# takes default arguments from the reference's declared type, so calls through
        /// SchedulerFactory use the abstract method's default.
        /// </summary>
        public override ActionDefinition CreateAction(String actionName, EventDefinition ownerEvent, TimeSpan relativeTime, String callbackInfo, RelativeTimeType relativeTimeType = RelativeTimeType.FromEventStart)
        {
            return new ActionDefinition(actionName, ownerEvent, relativeTime, callbackInfo, relativeTimeType);
        }

        public override EventDefinition CreateEvent(String eventName, Calendar ownerCalendar, 
            TriggerInfo triggerInfo, String productId, SObvilix.TaskId taskId)
        {
            return new EventDefinition(eventName, ownerCalendar, triggerInfo, productId, taskId);
        }
    }
}
