/*
 * Keeps an in-memory log of published server events that clients can poll by id. Publish stamps
 * each event with the next sequence number and stores a new event built from it. GetRecentEvents
 * and Get query the log under the same lock. A timer started in the constructor keeps dropping
 * events older than one cleanup period. Ids keep increasing after cleanup, so GetTip gives the id
 * the next event will receive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;


namespace Obvilix.Server.Core
{
    public class EventServer : IDisposable
    {
        private Tracing Tracer { get; set; }

        private object _sync;
        /// <summary>
        /// Next id to assign; it never decreases, even when old events are removed.
        /// </summary>
        private int _Count;
        private List<ServerEventInfo> Events { get; set; }
        private TimeSpan CleanupFrequency { get; set; }
        private System.Threading.Timer CleanupThread { get; set; }

        public EventServer(TimeSpan cleanupFrequency)
        {
            Tracer = new Tracing("CoreServer", "EventServer");
            _sync = new object();
            _Count = 0;
            Events = new List<ServerEventInfo>();
            CleanupFrequency = cleanupFrequency;
            // Runs first after one period and then every period, on a thread-pool thread.
            CleanupThread = new System.Threading.Timer(CleanupEventHandler, null, CleanupFrequency,
                CleanupFrequency);
        }

        ~EventServer()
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
                if (CleanupThread != null)
                {
                    CleanupThread.Dispose();
                    CleanupThread = null;
                }

                Events.Clear();
            }
        }

        public int GetTip()
        {
            return _Count;
        }

        public List<int> GetRecentEvents(int start, int max)
        {
            lock (_sync)
            {
                // Events are appended in id order, so this returns ascending ids; with ids 3 to 7
                // held, start 5 and max 2 give 5 and 6.
                return
                    Events.Where(e => e.Id >= start)
                        .Select(e => e.Id)
                        .Take(max)
                        .ToList();
            }
        }

        public ServerEventInfo Get(int id)
        {
            lock (_sync)
            {
                return Events.Where(e => e.Id == id).FirstOrDefault();
            }
        }

        public virtual void Publish(string name, ServerEventInfo ev)
        {
            lock (_sync)
            {
                // The id and name are written to the caller's object before a new ServerEventInfo
                // is built from it for storage.
                ev.Id = _Count;
                ev["__name__"] = name;
                var nevent = new ServerEventInfo(ev);
                Events.Add(nevent);
                _Count++;
            }
        }

        protected virtual void CleanupState()
        {
            // An event is removed once its Time is more than one cleanup period before now.
            var cutoff = DateTime.Now - CleanupFrequency;

            lock (_sync)
            {
                Events.RemoveAll(e => e.Time < cutoff);
            }
        }

        private void CleanupEventHandler(object state)
        {
            // Exceptions are caught and traced so a failed cleanup does not escape the timer
            // callback.
            try
            {
                CleanupState();
            }
            catch (Exception ex)
            {
                Tracer.Error("Error while cleaning up events", ex);
            }
        }
    }
}
