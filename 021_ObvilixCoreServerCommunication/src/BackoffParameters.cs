/*
 * Doubling backoff schedule: each Wait call doubles the refresh period, capped at two minutes by
 * default. Errors go to the base handler only once the period is above the thirty-second
 * threshold, so early failures are silent.
 */
using System;
using Obvilix.Core.WorkstationCommunication.Abstraction;

namespace Obvilix.CoreServer.Communication
{
    internal class BackoffParameters : DefaultParameters
    {

        public TimeSpan MaxWait { get; set; }

        public TimeSpan HandleErrorTime { get; set; }

        public BackoffParameters(TimeSpan initialWait)
        {
            RefreshPeriod = initialWait;
            MaxWait = TimeSpan.FromMinutes(2);
            HandleErrorTime = TimeSpan.FromSeconds(30);
        }

        public override void HandleError(Exception ex)
        {
            if (RefreshPeriod > HandleErrorTime)
                base.HandleError(ex);
        }

        public override void Wait()
        {
            base.Wait();
            // Doubling happens after the base wait, so the current period is used first. For
            // example, 10 s grows to 20, 40 and 80 s, then 160 s is clipped to 120 s.
            RefreshPeriod = new TimeSpan(RefreshPeriod.Ticks * 2);
            if (RefreshPeriod > MaxWait)
                RefreshPeriod = MaxWait;
        }
    }
}
