using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A trigger tied to a fire time; two of them are equal when their FireTime values are equal.
    /// </summary>
    [Serializable]
    public abstract class TimeTrigger : Trigger
    {
        public DateTime FireTime
        {
            get;
            set;
        }

        protected internal TimeTrigger(DateTime fireTime)
        {
            FireTime = fireTime;
        }

        public override bool Equals(Object obj)
        {
            if (!(obj is TimeTrigger trigger))
            {
                return false;
            }
            return (trigger.FireTime.Equals(FireTime));
        }

        public override int GetHashCode()
        {
            // Hashing the fire time alone keeps the result consistent with Equals, because equal fire times
            // always give equal bits.
            return FireTime.GetHashCode();
        }
    }
}
