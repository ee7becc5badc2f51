using System;
using System.Threading;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A base class for passing parameters into the WorkstationStatusChanged and
    /// WorkstationStatusRefresh functions.
    /// </summary>
    /// <remarks>
    ///
    /// This class contains parameters indicate how often the background thread should refresh.
    /// it also defines expiration time and maximum exception allowed.
    /// </remarks>
    public abstract class WatchParameters
    {
        /// <summary>
        /// Gets or sets the period that defines how often Core will refresh the
        /// workstations.
        /// </summary>
        public TimeSpan RefreshPeriod { get; set; }

        /// <summary>
        /// Gets or sets the time that defines when Core will stop attempting
        /// to refresh the workstations.
        /// </summary>
        public TimeSpan Expiry { get; set; }

        /// <summary>
        /// Only stored here. Neither Wait nor IsExpired reads it.
        /// </summary>
        public int MaxConsecutiveHandledErrors { get; set; }

        protected WatchParameters()
        {
        }

        /// <summary>
        /// Waits for the refresh period.
        /// </summary>
        /// <remarks>This method is virtual and may be overridden in a subclass.
        /// </remarks>
        public virtual void Wait()
        {
            // Blocks the calling thread for the whole period, so call it only from a background
            // thread.
            Thread.Sleep(RefreshPeriod);
        }

        /// <summary>
        /// Gets a value indicating whether the refresh period has expired.
        /// </summary>
        /// <returns>True if the status will no longer be updated from the Agent.</returns>
        /// <remarks>This method is virtual and may be overridden in a subclass.
        /// </remarks>
        public virtual bool IsExpired(DateTime startTime)
        {
            // Uses local time, so startTime must be local too. A clock change can end the watch
            // early or late.
            return DateTime.Now > startTime + Expiry;
        }

        /// <summary>
        /// Derived classes decide whether an error ends the watch.
        /// </summary>
        public abstract void HandleError(Exception ex);
    }
}
