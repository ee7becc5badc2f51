/*
 * Rebuilds scheduler objects from nested ServerEventInfo entries by reading their keys. An action
 * instance reads its definition from the nested "def" entry. Enum values stored as ints are cast
 * back, and task ids are rebuilt from a guid.
 */
using System;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// Reads back what the Put methods stored, for clients of the published "Scheduler" event.
    /// </summary>
    public static partial class EventInfoExtensions
    {
        public static ActionDefinition GetActionDefinition(this ServerEventInfo info, string name)
        {
            var defInfo = info.Get<ServerEventInfo>(name);
            // The owner event is rebuilt from its guid, so it equals the original through
            // EventID.Equals.
            return new ActionDefinition(defInfo.Get<string>("name"), new EventID(defInfo.Get<Guid>("id")), defInfo.Get<TimeSpan>("relativeTime"),
                                        defInfo.Get<string>("callback"), (RelativeTimeType)defInfo.Get<int>("relativeTimeType"),
                                        defInfo.Get<string>("product"), new TaskId(defInfo.Get<Guid>("taskId").ToString()), defInfo.Get<int>("duration"));
        }

        public static ActionInstance GetActionInstance(this ServerEventInfo info, string name)
        {
            var instInfo = info.Get<ServerEventInfo>(name);
            var instance = new ActionInstance(instInfo.GetActionDefinition("def"), instInfo.Get<DateTime>("expected"));
            instance.ActualFireTime = instInfo.Get<DateTime>("actual");
            // The state and the IsMisfiredEvent flag are set after construction, replacing the
            // Pending state the constructor gives.
            instance.CurrentState = (InternalTriggerState)instInfo.Get<int>("callback");
            instance.IsMisfiredEvent = instInfo.Get<bool>("missed");
            return instance;
        }
    }
}
