using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Base for every schedule trigger: it starts out enabled and recurrent, and reports
    /// TimeSpan.MaxValue as its interval unless a subclass overrides that.
    /// </summary>
    [Serializable]
    public abstract class Trigger
    {
        /// <summary>
        /// Returns the next run time.
        /// </summary>
        /// <param name="dateTime">Returns the next run time.</param>
        public abstract bool GetNextRunTime(out DateTime dateTime);

        /// <summary>
        /// Stores some data associated with this trigger.
        /// </summary>
        public object Data
        {
            get;
            set;
        }

        /// <summary>
        /// Is trigger enabled (default is true).
        /// </summary>
        public virtual bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// True if it is a recurrent trigger.
        /// </summary>
        public virtual bool Recurrent
        {
            // Recurrent by default; subclasses that fire only once have to override this to return
            // false.
            get { return true; }
        }

        /// <summary>
        /// Returns the minimum recurrence interval. This property returns TimeSpan.MaxValue if this trigger is not recurrent.
        /// </summary>
        public virtual TimeSpan MinimumRecurrenceInterval
        {
            get { return TimeSpan.MaxValue; }
        }

        /// <summary>
        /// Protected constructor. Also initializes the Enabled property to true.
        /// </summary>
        protected Trigger()
        {
            // Triggers start enabled so TaskSchedule.GetNextRunTime takes them into account
            // without an explicit opt-in.
            Enabled = true;
            Data = null;
        }
    }
}
