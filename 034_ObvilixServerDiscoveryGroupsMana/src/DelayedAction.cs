using System;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.Common.Workstations;

namespace Obvilix.Server.DiscoveryGroupsManager
{
    /// <summary>
    ///     Thread safe delayed timer
    /// </summary>
    public class DelayedAction : IDisposable
    {
        /// <summary>
        /// Guards only Timer; LastRun is read and written without it.
        /// </summary>
        private object Sync { get; set; }

        private Timer Timer { get; set; }

        private Tracing Tracer { get; set; }

        private TimeSpan Delay { get; set; }

        private DateTime LastRun { get; set; }

        private Action Action { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DelayedAction" /> class.
        ///     If a call to run is made and the delay has already passed then the action will be executed immediatedly. If a run is requested after the last
        ///     execution but before the delay has passed then the action is rescheduled.
        ///     e.g. 5 second delay, runs at ticks: 0, 1, 2, 3, 10, 11, 12, 13, 14, 20, 21, 22, 23, 24 based on synchronous calls to run
        /// </summary>
        /// <param name="delay">The delay.</param>
        /// <param name="action">The action.</param>
        public DelayedAction(TimeSpan delay, Action action)
        {
            // Zero or negative delays make every Run fire at once, because the remaining wait is
            // already below zero.
            Delay = delay;
            Action = action;

            Sync = new object();
            Tracer = new Tracing("CoreServer", "LdapDelay");
        }

        ~DelayedAction()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Runs the action one last time on the disposing thread, so changes still waiting
                // on the timer are not lost. The finalizer path does nothing.
                TimerCallback(null);
            }
        }

        /// <summary>
        ///     Runs this instance or schedules an action to run later if the delay has not passed.
        /// </summary>
        public void Run()
        {
            // LastRun starts at DateTime.MinValue, so the first Run fires at once. Example: 5 s
            // delay, last run at 10:00:00, Run at 10:00:02 gives a 3 s timer.
            TimeSpan nextFire = LastRun + Delay - DateTime.Now;
            if (nextFire < TimeSpan.Zero)
            {
                SetTimer(TimeSpan.Zero);
                return;
            }

            SetTimer(nextFire);
        }

        private void TimerCallback(object state)
        {
            try
            {
                // LastRun is stamped and the timer cleared before the action runs. A Run made
                // during the action then schedules a fresh timer instead of being absorbed.
                LastRun = DateTime.Now;
                ClearTimer();

                Action.Invoke();
            }
            catch(Exception ex)
            {
                // Swallowed here because this runs on a thread pool thread, where an unhandled
                // exception would end the process.
                Tracer.Error("Unhandled exception during delayed timer notification", ex);
            }
        }

        private void SetTimer(TimeSpan nextFire)
        {
            lock (Sync)
            {
                // While a timer is pending, further Run calls are merged into it and do not move
                // its due time.
                if (Timer == null)
                {
                    // A period of -1 ms makes the timer fire once only.
                    Timer = new Timer(TimerCallback, null, nextFire, TimeSpan.FromMilliseconds(-1));
                }
            }
        }

        private void ClearTimer()
        {
            lock (Sync)
            {
                if (Timer != null)
                {
                    Timer.Dispose();
                    Timer = null;
                }
            }
        }
    }
}
