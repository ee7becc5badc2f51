/*
 * Polls the core for published events and dispatches them to subscribers by event name. Initialize
 * reads the server's tip into LastEvent and starts an asynchronous GetRecentEvents request for up
 * to 50 event ids. When a request completes, each event is fetched by id and passed to every
 * subscriber whose selector matches its "__name__". The next request is then issued unless the
 * client has been disposed. The subscriber list is guarded by _Sync, and each batch is dispatched
 * from a copy of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Common.ServiceInfrastructure;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Interface to the core service's event retrieval system.
    /// </summary>
    public class EventServiceClient : WcfClientAsync<IEventService>, IEventClient, IDisposable
    {
        /// <summary>
        /// Guards Subscribers against changes from Subscribe and Unsubscribe while
        /// HandleRecentEvents takes its snapshot.
        /// </summary>
        private object _Sync;

        /// <summary>
        /// The event id passed to the next GetRecentEvents request. After each non-empty batch it
        /// becomes the last returned id plus one.
        /// </summary>
        private int    LastEvent   { get; set; }
        /// <summary>
        /// The maximum number of event ids asked for in one request.
        /// </summary>
        private int    BufferSize  { get; set; }
        private CoreServiceClient Core { get; set; }
        private bool   Disposed    { get; set; }

        // *************************************************************************
        // Private Data
        // *************************************************************************

        /// <summary>
        /// Subscriber notification data
        /// </summary>
        public class Subscriber
        {
            /// <summary>
            /// Decides whether an event goes to this subscriber. Subscribe builds it to compare the
            /// event's "__name__" with the subscribed name.
            /// </summary>
            public Func<ServerEventInfo, bool>              Selector;
            public Action<object, PublishedEventArgs>       Callback;
        }

        /// <summary>
        /// List of subscribers and event selector functions.
        /// </summary>
        private List<Subscriber> Subscribers { get; set; }

        // *************************************************************************
        // Constructors
        // *************************************************************************

        /// <summary>
        /// Initializes a new instances of the EventServiceClient class.
        /// </summary>
        public EventServiceClient(CoreServiceClient coreClient)
            : base(coreClient, "EventService.svc")
        {
            Core = coreClient;
            LastEvent   = 0;
            BufferSize  = 50;
            Subscribers = new List<Subscriber>();
            _Sync = new Object();
        }

        /// <summary>
        /// Initializes the client, including ready for event messages
        /// </summary>
        public void Initialize()
        {
            // Polling starts from the server's current tip, so no events flow until this method
            // has been called.
            LastEvent = RemoteCall(service => service.GetTip()).Execute();

            InitiateRequest();
        }

        #region Destructor

        protected override void Disposing()
        {
            // Setting this flag stops the polling loop once the request in progress completes. A
            // batch already being dispatched still uses its snapshot.
            Disposed = true;
            Subscribers.Clear();

            base.Disposing();
        }

        #endregion
        #region Public Interface

        /// <summary>
        /// Subscribes to an event to be notified when the event is detected
        /// </summary>
        /// <param name="name">Event name</param>
        /// <param name="callback">Callback function</param>
        public void Subscribe(string name, Action<object, PublishedEventArgs> callback)
        {
            lock (_Sync)
            {
                // The name is captured per subscription. One callback may be subscribed to several
                // names, and each name gets its own entry.
                Subscriber subscriber = new Subscriber
                {
                    Selector    = input => (input.Get<string>("__name__") == name),
                    Callback    = callback
                };

                Subscribers.Add(subscriber);
            }
        }

        /// <summary>
        /// Cancels a subscription to a events
        /// </summary>
        /// <param name="callback">Callback provided in Subscribe</param>
        public void Unsubscribe(Action<object, PublishedEventArgs> callback)
        {
            lock (_Sync)
            {
                // Removes every subscription that uses this callback, whatever name it was
                // registered for.
                Subscribers.RemoveAll(e => e.Callback == callback);
            }
        }

        #endregion
        #region Private Methods

        // -------------------------------------------------------------------------
        /// <summary>
        /// Notifies all subscribers given a list of retrieved event information
        /// </summary>
        private void Notify(IEnumerable<Subscriber> subscribers, ServerEventInfo info)
        {
            try
            {
                // The event name comes from the event's own "__name__" field, which is also what
                // the selectors compare.
                PublishedEventArgs args = new PublishedEventArgs(info.Get<string>("__name__"), info);

                Tracer.Trace(string.Format("Notifying event {0}", args.Name));

                // An exception from one callback skips the remaining callbacks for this event. It
                // is logged here and not rethrown, so the polling loop keeps running.
                foreach (var callback in subscribers.Where(e => e.Selector(info)).Select(e => e.Callback)) 
                {
                    callback(this, args);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                Tracer.Trace("Handled thread abort exception during event notification: process is probably shutting down");
            }
            catch (Exception e)
            {
                Tracer.Error("Unhandled exception during event notification", e);
            }
        }

        // -------------------------------------------------------------------------
        private void InitiateRequest()
        {
            AsyncRequestData<int> data = new AsyncRequestData<int>(HandleRecentEvents, null);
    
            // The request data is passed as the async state, so RecentEventsCompleted can find
            // HandleRecentEvents from the completed call.
            data.AsyncResult = RemoteBegin(service => service.BeginGetRecentEvents(LastEvent, BufferSize, RecentEventsCompleted, data)).Execute();
        }

        // -------------------------------------------------------------------------
        /// <summary>
        /// Gets a list of recent events
        /// </summary>
        private IEnumerable<ServerEventInfo> GetRecentEvents(IEnumerable<int> ids)
        {
            // The iterator is lazy: each event is fetched only when the loop in HandleRecentEvents
            // reaches it, so fetches and notifications alternate. Ids whose lookup returns null
            // are skipped.
            foreach (int id in ids)
            {
                ServerEventInfo info = RemoteCall(service => service.Get(id)).Execute();

                if (info != null)
                {
                    yield return info;
                }
            }
        }

        // -------------------------------------------------------------------------
        private void RecentEventsCompleted(IAsyncResult asyncResult) 
        {
            AsyncRequestData<int> data = (AsyncRequestData<int>)asyncResult.AsyncState;

            // RecentEventsCompleted wraps the completed call in an AsyncRequestResult, which
            // carries the request data HandleRecentEvents needs to end the call.
            if (data.Callback != null)
            {
                 var ar = new AsyncRequestResult<int>(asyncResult, data);
                 data.Callback(ar);
            }
        }

        // -------------------------------------------------------------------------
        private void HandleRecentEvents(IAsyncResult ar)
        {
            IEnumerable<Subscriber> snapshot;

            lock (_Sync)
            {
                // The subscribers are copied under the lock, so subscribing or unsubscribing
                // during dispatch does not change the list this batch uses.
                snapshot = Subscribers.ToArray();
            }

            AsyncRequestResult<int> asyncResult = (AsyncRequestResult<int>)ar;

            // An error ends the batch with an empty id list. A timeout is logged and ignored.
            List<int> ids = RemoteEnd(asyncResult.Data.AsyncResult,(service) => service.EndGetRecentEvents(asyncResult.AsyncResult)).OnError(() =>
            {
                return new List<int>();

            }).Catch<TimeoutException>(ex =>
            {
                Tracer.Trace("Ignoring timeout exception during handle recent events");
                    
            }).Execute();

            // Uses the last id in the list, so ids must arrive in ascending order. For example,
            // ids 7, 8, 9 set LastEvent to 10, and an empty list leaves it unchanged.
            LastEvent = ids.Any() ? ids.Last() + 1 : LastEvent;

            foreach (ServerEventInfo info in GetRecentEvents(ids))
            {
                Notify(snapshot, info);
            }

            // The next request is issued only here. If an exception escapes the steps above, or
            // the client is disposed, polling stops.
            if(!Disposed)
            {
                InitiateRequest();
            }            
        }

        // -------------------------------------------------------------------------
        #endregion
    }
}
