using System;
using System.Collections.Generic;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// A scheduled event: its trigger says when it occurs, its actions what fires at each
    /// occurrence. ProductId and TaskId name the product and task that own it.
    /// </summary>
    [Serializable]
    public class EventDefinition
    {
        public EventID EventId { get; private set; }
        public string EventName { get; set; }
        public Calendar OwnerCalendar { get; private set; }
        public TriggerInfo TriggerInfo { get; private set; }
        public string ProductId { get; private set; }
        public TaskId TaskId { get; private set; }
        public List<ActionDefinition> Actions { get; private set; }

        public DateTime EventStart
        {
            get { return TriggerInfo.EventStartTime; }
        }

        public DateTime? EventEnd
        {
            get { return TriggerInfo.EventEndTime; }
        }

        public EventDefinition(string eventName, Calendar ownerCalendar, TriggerInfo triggerInfo, string productId, TaskId taskId)
        {
            EventId = new EventID();
            EventName = eventName;
            OwnerCalendar = ownerCalendar;
            TriggerInfo = triggerInfo;
            ProductId = productId;
            TaskId = taskId;
            Actions = new List<ActionDefinition>();
        }

        public void AddAction(ActionDefinition action)
        {
            Actions.Add(action);
        }

        /// <summary>
        /// Occurrences between startTime and endTime; null when the trigger cannot expand itself
        /// or gives none for the window.
        /// </summary>
        public List<EventInstance> CreateInstances(DateTime startTime, DateTime endTime)
        {
            var trigger = TriggerInfo as ScheduledTriggerInfo;
            return trigger == null ? null : trigger.CreateEventInstances(startTime, endTime, Actions);
        }

        /// <summary>
        /// The next occurrences from now, as many as the trigger makes by default.
        /// </summary>
        public List<EventInstance> CreateDeafultNumberOfInstances()
        {
            var trigger = TriggerInfo as ScheduledTriggerInfo;
            return trigger == null ? null : trigger.CreateDeafultNumberOfInstances(Actions);
        }

        /// <summary>
        /// The earliest action instance still to come, or null when the event has no more.
        /// </summary>
        public ActionInstance GetFirstActionToExecute()
        {
            ActionInstance first = null;
            var instances = CreateDeafultNumberOfInstances();
            if (instances != null)
            {
                foreach (var instance in instances)
                {
                    foreach (var action in instance.ActionInstances)
                    {
                        if (first == null || action.ExpectedFireTime < first.ExpectedFireTime)
                        {
                            first = action;
                        }
                    }
                }
            }
            return first;
        }
    }
}
