using System;
using System.Collections;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// One action due at one time. Instances made again for the same action and time are equal,
    /// so the engine can recognise the one it is already handling.
    /// </summary>
    [Serializable]
    public class ActionInstance
    {
        public ActionDefinition ActionDefinition { get; private set; }
        public DateTime ExpectedFireTime { get; private set; }
        /// <summary>
        /// The expected time until the instance fires, then the time it fired.
        /// </summary>
        public DateTime ActualFireTime { get; set; }
        public InternalTriggerState CurrentState { get; set; }
        public bool IsMisfiredEvent { get; set; }

        public ActionInstance(ActionDefinition actionDefinition, DateTime expectedFireTime)
        {
            ActionDefinition = actionDefinition;
            ExpectedFireTime = expectedFireTime;
            ActualFireTime = expectedFireTime;
            CurrentState = InternalTriggerState.Pending;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ActionInstance;
            return other != null && ActionInstanceComparator.CompareInstances(this, other) == 0;
        }

        public override int GetHashCode()
        {
            return ActionDefinition.OwnerEvent.GetHashCode() ^ ExpectedFireTime.GetHashCode();
        }
    }

    /// <summary>
    /// Orders action instances by expected time, then by owner event and offset, so instances of
    /// different events due at the same time are all kept in a TreeSet.
    /// </summary>
    [Serializable]
    public class ActionInstanceComparator : IComparer
    {
        public int Compare(object x, object y)
        {
            return CompareInstances((ActionInstance)x, (ActionInstance)y);
        }

        internal static int CompareInstances(ActionInstance x, ActionInstance y)
        {
            var result = x.ExpectedFireTime.CompareTo(y.ExpectedFireTime);
            if (result == 0)
            {
                result = string.CompareOrdinal(x.ActionDefinition.OwnerEvent.ToString(), y.ActionDefinition.OwnerEvent.ToString());
            }
            if (result == 0)
            {
                result = x.ActionDefinition.RelativeTime.CompareTo(y.ActionDefinition.RelativeTime);
            }
            return result;
        }
    }
}
