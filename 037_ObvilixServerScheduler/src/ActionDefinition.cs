using System;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// What fires at each occurrence of its event: RelativeTime after the start (or the end) of
    /// the occurrence. The owner's product, task and duration are copied so a fired action can be
    /// handled without its event.
    /// </summary>
    [Serializable]
    public class ActionDefinition
    {
        public string ActionName { get; set; }
        public EventID OwnerEvent { get; private set; }
        public TimeSpan RelativeTime { get; private set; }
        public RelativeTimeType RelativeTimeType { get; private set; }
        public string CallbackInfo { get; private set; }
        public string ProductId { get; private set; }
        public TaskId TaskId { get; private set; }
        public int EventDuration { get; private set; }

        public ActionDefinition(string actionName, EventDefinition ownerEvent, TimeSpan relativeTime, string callbackInfo, RelativeTimeType relativeTimeType)
            : this(actionName, ownerEvent.EventId, relativeTime, callbackInfo, relativeTimeType, ownerEvent.ProductId, ownerEvent.TaskId,
                   ownerEvent.TriggerInfo != null ? ownerEvent.TriggerInfo.EventDuration : 0)
        {
        }

        internal ActionDefinition(string actionName, EventID ownerEvent, TimeSpan relativeTime, string callbackInfo, RelativeTimeType relativeTimeType,
                                  string productId, TaskId taskId, int eventDuration)
        {
            ActionName = actionName;
            OwnerEvent = ownerEvent;
            RelativeTime = relativeTime;
            CallbackInfo = callbackInfo;
            RelativeTimeType = relativeTimeType;
            ProductId = productId;
            TaskId = taskId;
            EventDuration = eventDuration;
        }
    }
}
