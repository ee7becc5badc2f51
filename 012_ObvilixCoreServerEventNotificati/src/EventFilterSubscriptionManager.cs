using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;

namespace Obvilix.Core.Server.EventNotification
{

  /// <summary>
  /// Keeps one database filter per distinct EventFilter, with all handlers for it in a list, and
  /// polls the match queue on a single background thread at the smallest requested interval.
  /// </summary>
  public class EventFilterSubscriptionManager : Disposable, IEventFilterSubscriptionManager
  {

    /// <summary>
    /// Dictionary key; it has no Equals override, so keys compare by reference and lookups by
    /// filter go through EventFilter.Equals instead.
    /// </summary>
    private class FilterInfo
    {
      public FilterInfo(int filterId, EventFilter eventFilter, TimeSpan pollingInterval)
      {
        FilterId = filterId;
        EventFilter = eventFilter;
        PreferredPollingInterval = pollingInterval;
      }

      public int FilterId { get; set; }
      public EventFilter EventFilter { get; set; }
      public TimeSpan PreferredPollingInterval { get; set; }
    }

    /// <summary>
    /// Carries one handler and its match data to a thread pool work item.
    /// </summary>
    private class CallbackThreadParams
    {
      public EventFilterMatchHandler Callback { get; set; }
      public List<WorkstationProductEvent> Events { get; set; }
      public EventFilter Filter { get; set; }

      public CallbackThreadParams(EventFilterMatchHandler callback, List<WorkstationProductEvent> events, EventFilter filter)
      {
        Callback = callback;
        Events = events;
        Filter = filter;
      }
    }

    // This is the tracer used for logging.
    protected static Tracing m_tracer = new Tracing("CoreServer", "EventFilterNotificationManager");

    /// <summary>
    /// Creates an EventFilterSubscriptionManager using an initialized SqlConnection
    /// </summary>    
    public EventFilterSubscriptionManager(SqlConnection conn)
    {
      // All helpers share this one connection.
      m_connection = conn;

      m_notificationQueue = new EventFilterNotificationQueue(m_connection);
      m_filterManager = new EventFilterManager(m_connection);

      // Create the notification dictionary
      m_notificationDictionary = new Dictionary<FilterInfo, List<EventFilterMatchHandler>>();

      // Default poll interval of 2 minutes
      m_notificationQueuePollInterval = new TimeSpan(0, 2, 0);
    }

    /// <summary>
    /// Creates an EventFilterSubscriptionManager, a SqlConnection object will be created from the specified connection string
    /// </summary>    
    public EventFilterSubscriptionManager(string connString) : this(new SqlConnection(connString))
    {
      // Clear out any filter queue entries on startup.
      // If the server aborted, there might be some garbage there.
      m_notificationQueue.ClearAllMatches();
      // This constructor clears only when the manager owns the connection; Start clears again
      // regardless.
      m_filterManager.ClearAllFilters();
    }

    /// <summary>
    /// Releases the managed resources
    /// </summary>    
    override protected void ReleaseManagedResources()
    {
      // These events are created in Start, so they are null if Start has not run.
      m_filterManager.Dispose();

      if (m_shutdownEvent != null) m_shutdownEvent.Dispose();
      if (m_timerEvent != null) m_timerEvent.Dispose();
      if (m_pollingPeriodChangeEvent != null) m_pollingPeriodChangeEvent.Dispose();
    }

    override protected void ReleaseUnmanagedResources()
    {
      // Empty
    }

    /// Subscribes to a notification from the EventManager. i.e. registers a notification request for this particular filter
    /// A filter with the same definitions can be registered only once.
    /// If an identical filter is found, the callback is only registered into the notification queue for that filter
    ///
    /// <param name="eventFilter">
    /// The filter object that should match a certain combination of events
    /// </param>
    /// <param name="handler">
    /// The delegate that should be called when this particular filter is matched
    /// </param>
    ///
    /// A filter with the same definitions can be registered only once.
    /// If an identical filter is found, the callback is only registered into the notification queue for that filter
    public void Subscribe(EventFilter eventFilter, EventFilterMatchHandler handler, TimeSpan withinInterval)
    {
      // WITHINTERVAL should be at least 1 second to allow for accurately comparing against currentTime-recordedTime
      if (withinInterval.TotalSeconds < 1)
      {
        // Intervals are compared as elapsed time against recorded time, so anything under one
        // second is rejected.
        throw new ArgumentException("withinInterval should be no less than " + 1.ToString() + " seconds.", "withinInterval");
      }

      if (handler == null)
      {
        throw new ArgumentException("Caller must supply valid delegate.", "handler");
      }

      // The poll thread reads the same dictionary and interval under this lock.
      lock (m_dictionaryLock)
      {
        // First find out if a similar filter already exists
        bool foundFilter = false;
        if (m_notificationDictionary.Count > 0)
        {
          foreach (FilterInfo filterInfo in m_notificationDictionary.Keys)
          {
            // Equality by filter definition, so two equal filters share one database row and one
            // FilterId.
            if (filterInfo.EventFilter.Equals(eventFilter))
            {
              // Similar filter found. Add delegate handler to it.
              m_notificationDictionary[filterInfo].Add(handler);

              foundFilter = true;
              break;
            }
          }
        }

        // If this filter is unique, then create the filter and add it to the dictionary
        if (foundFilter == false)
        {
          // Create a new entry in the filter table in the database.
          int filterId = m_filterManager.CreateFilterInDB(eventFilter);
          // Zero is treated as a failed insert; nothing is added to the dictionary in that case.
          if (filterId == 0)
          {
            Tracing tracer = new Tracing("CoreServer", "EventFilterSubscriptionManager");
            const string CONST_ERROR_MESSAGE = "Failed to create filter in EventFilterSubscriptionManager.Subscribe().";
            tracer.Error(CONST_ERROR_MESSAGE);
            throw new DataStoreException(CONST_ERROR_MESSAGE);
          }

          // Create a key for the new entry
          FilterInfo filterInfo = new FilterInfo(filterId, eventFilter, withinInterval);

          // Create a List for the delegates and add it the dictionary with the key
          List<EventFilterMatchHandler> handlerList = new List<EventFilterMatchHandler>() { handler };
          // The first subscriber's interval becomes the filter's preferred interval; later
          // subscribers to the same filter do not change it.
          m_notificationDictionary.Add(filterInfo, handlerList);
        }

        // If this subscription has a lower withinInterval, reduce the thread whose wait condition is
        // notificationQueuePoll. timeout, proportionately
        if (m_notificationQueuePollInterval > withinInterval)
        {
          // Only ever shortens the interval here; lengthening happens when a filter is removed in
          // Unsubscribe.
          m_notificationQueuePollInterval = withinInterval;

          // Wakes the poll thread so a shorter interval takes effect without waiting out the old
          // timer.
          if (m_pollingPeriodChangeEvent != null)
            m_pollingPeriodChangeEvent.Set();
        }
      } // End lock
    }

    /// Unsubscribes the querent from receiving further notifications for a particular filter
    ///
    /// <param name="eventFilter">
    /// Specifies a filter subscription to unsubscribe from
    /// </param>
    ///
    /// <param name="handler">
    /// Specifies a callback subscription to unsubscribe from
    /// </param>
    public void Unsubscribe(EventFilter eventFilter, EventFilterMatchHandler handler)
    {
      lock (m_dictionaryLock)
      {
        // First get the filter
        FilterInfo filterInfo = null;
        foreach (FilterInfo existingInfo in m_notificationDictionary.Keys)
        {
          if (existingInfo.EventFilter.Equals(eventFilter))
          {
            List<EventFilterMatchHandler> handlers = m_notificationDictionary[existingInfo];
            bool removed = handlers.Remove(handler);
            // The filter is kept while other handlers remain or when this handler was not
            // registered.
            if (removed == false || handlers.Count > 0)
            {
              // This the filter that we want to remove, but no filter was removed. Go to the end, and exit.
              break;
            }

            // Mark this filter for deletion from the dictionary.
            filterInfo = existingInfo;
            break;
          }
        }

        // Matching filter found
        if (filterInfo != null)
        {
          // Delete it from the DB
          // If the DB fails to remove that filter, just leave it in the dictionary. Clean up later.
          bool removedFilter = m_filterManager.RemoveFilter(filterInfo.FilterId);
          // On a database failure the filter stays in the dictionary with an empty handler list,
          // so matches for it start no callbacks.
          if (removedFilter == true)
          {
            // Remove filter from dictionary of callbacks
            bool removedCallback = m_notificationDictionary.Remove(filterInfo);
            if (removedCallback == true)
            {
              // Set the new watchdog thread period.
              // If there are no filter entries in the queue, then leave it at the default value.
              TimeSpan minimumPollInterval = GetMinimumPollingInterval();
              // MaxValue means no filters are left.
              if (minimumPollInterval != TimeSpan.MaxValue)
              {
                // Convert TimeSpan to whole number of seconds and back to a TimeSpan.
                m_notificationQueuePollInterval = new TimeSpan(0, 0, Convert.ToInt32(minimumPollInterval.TotalSeconds));

                // Set the event to notify the watchdog thread of change of preferred polling period
                m_pollingPeriodChangeEvent.Set();
              }
              else
              {
                // With no filters the interval returns to the two-minute default.
                m_notificationQueuePollInterval = new TimeSpan(0, 2, 0);
                m_pollingPeriodChangeEvent.Set();
              }
            }
          }
        }
      } // End lock
    }

    /// Starts the subscription manager.
    /// A notification may not be issued if the subscription manager is not running.
    public void Start()
    {
      // Repeated Start calls while running do nothing.
      if (running == true)
        return;

      // Clear out any filter queue entries on startup.
      // If the server aborted, there might be some garbage there.
      lock (m_queueLock)
      {
        m_notificationQueue.ClearAllMatches();
      }
      m_filterManager.ClearAllFilters();

      // Create shutdown event.
      m_shutdownEvent = new AutoResetEvent(false);

      // Create a timer event.
      m_timerEvent = new AutoResetEvent(false);

      // Create the event that is used to indicate a change in preferred polling interval
      m_pollingPeriodChangeEvent = new AutoResetEvent(false);

      // Start the watch dog thread.
      notificationQueuePollThread = new Thread(NotificationQueuePollingThreadFunc);
      // Set before the thread starts so a Stop issued right away sees it running.
      running = true;
      stopped = false;
      notificationQueuePollThread.Start();
    }

    /// Stop the subscription manager.
    /// Shuts down the event notification queue monitor and cleans up subscription manager resources
    public void Stop()
    {
      if (running == false) return;

      running = false;
      m_shutdownEvent.Set();

      // Stop blocks until the poll thread sets stopped as its last action.
      while (stopped == false)
      {
        Thread.Sleep(500);
      }
    }

    private TimeSpan GetMinimumPollingInterval()
    {
      // Stays MaxValue when the dictionary is empty; callers check for that.
      TimeSpan minimumPollInterval = TimeSpan.MaxValue;
      // The lock is reentrant, so calls from inside Unsubscribe's lock do not deadlock.
      lock (m_dictionaryLock)
      {
        foreach (FilterInfo filterInfo in m_notificationDictionary.Keys)
        {
          if (filterInfo.PreferredPollingInterval < minimumPollInterval)
          {
            minimumPollInterval = filterInfo.PreferredPollingInterval;
          }
        }
      }
      return minimumPollInterval;
    }

    private void CallbackThreadFunction(Object o)
    {
      try
      {
        CallbackThreadParams callbackParams = o as CallbackThreadParams;
        // The sender is always null for these callbacks.
        callbackParams.Callback(null, callbackParams.Filter, callbackParams.Events);
      }
      catch (Exception e)
      {
        // Exceptions are logged here so a failing handler cannot end the pool thread's process.
        m_tracer.Error("Unhandled exception in event filter notification manager", e);
      }
    }

    private void NotificationQueuePollingThreadFunc()
    {
      var shouldExit = false;

      // Create the events that the thread will wait for
      WaitHandle[] waitEvents = new WaitHandle[] { m_timerEvent, m_shutdownEvent, m_pollingPeriodChangeEvent };

      // Create the timer that is used to wake the thread up every certain number of milliseconds

      // Use the initial value (milliseconds) to create the timer
      int pollInterval = Convert.ToInt32(m_notificationQueuePollInterval.TotalMilliseconds);
      // A one-shot timer (period -1); each branch below rearms it with Change.
      Timer timer = new Timer(evt => { ((AutoResetEvent)evt).Set(); }, (Object)m_timerEvent, pollInterval, -1);

      // Record the last polling time
      DateTime lastPollTime = DateTime.Now;
      while (shouldExit == false)
      {
        // Wait and check which event causes the loop to end.
        int eventIndex = WaitHandle.WaitAny(waitEvents);
        TimeSpan elapsedTimeSinceLastPoll = DateTime.Now - lastPollTime;
        // Index 1 is the shutdown event, matching its position in waitEvents.
        if (eventIndex == 1)
        {
          // Shutdown
          shouldExit = true;
          timer.Dispose();
          timer = null;
        }
        else if (eventIndex == 2 && elapsedTimeSinceLastPoll < m_notificationQueuePollInterval)
        {
          // This is the case where the polling interval decreases, but only wake up the thread if
          // the time elapsed since the last poll is greater than the new polling interval.
          // Calculate the remaining period and wait that amount of time
          pollInterval = Convert.ToInt32(m_notificationQueuePollInterval.TotalMilliseconds) - Convert.ToInt32(elapsedTimeSinceLastPoll.TotalMilliseconds);
          timer.Change(pollInterval, -1);
          // Resetting here means the next period-change wake measures from now, not from the last
          // real poll.
          lastPollTime = DateTime.Now;
        }
        else
        {
          // The whole dictionary keeping a registry of all the event filters is locked
          lock (m_dictionaryLock)
          {
            // Now lock the table so that the notification queue writer cannot write
            lock (m_queueLock)
            {
              Dictionary<int, List<WorkstationProductEvent>> recentMatches = null;
              try
              {
                recentMatches = m_notificationQueue.PopRecentEventFilterMatches();
              }
              catch (Exception e)
              {
                m_tracer.Error("Failed to read event filter matches in event filter notification manager", e);
              }

              // Process the recent match queue just read from the database and call the delegates asynchronously
              if (recentMatches != null && recentMatches.Count > 0)
              {
                foreach (int filterId in recentMatches.Keys)
                {
                  List<WorkstationProductEvent> events = recentMatches[filterId]; // Get the events for this filter
                  EventFilter eventFilter = null;
                  List<EventFilterMatchHandler> callbacks = null;

                  // Matches for filters no longer in the dictionary are dropped.
                  GetFilterCallbackValuesOfFilter(filterId, out eventFilter, out callbacks);
                  if (eventFilter != null && callbacks != null && callbacks.Count > 0)
                  {
                    // Ready to call the callback asynchronously.
                    foreach (var callback in callbacks)
                    {
                      // Assemble thread thread parameter
                      CallbackThreadParams callbackParams = new CallbackThreadParams(callback, events, eventFilter);

                      // Call the callback thread asynchronously
                      // Worker threads are a scarce resource especially on low-end servers so we are using the thread pool instead of creating new threads as they are faster to execute and have less footprint
                      ThreadPool.QueueUserWorkItem(
                                new WaitCallback(CallbackThreadFunction),
                                callbackParams);
                    }
                  }
                } // for each
              } // if recentMatches.Count > 0
            }

            // Set the time for the next poll.
            pollInterval = Convert.ToInt32(m_notificationQueuePollInterval.TotalMilliseconds);
            timer.Change(pollInterval, -1);
            lastPollTime = DateTime.Now;
          }

        } // else

      } // while (shouldExit == false)

      // Signals Stop that the thread has finished.
      stopped = true;
    }

    /// Gets the filter definition and callback delegates owned by the filter with the given id.
    /// Both output parameters are set only when exactly one filter with that id is found;
    /// otherwise they are left null.
    private void GetFilterCallbackValuesOfFilter(int filterId, out EventFilter eventFilter, out List<EventFilterMatchHandler> callbacks)
    {
      eventFilter = null;
      callbacks = null;

      lock (m_dictionaryLock)
      {
        // Only one filter should match. If more than one matches, none is used.
        var query = from dictRow in m_notificationDictionary
                    where dictRow.Key.FilterId == filterId
                    select dictRow;

        // Materialises the matches so the count can confirm the id is unique.
        Dictionary<FilterInfo, List<EventFilterMatchHandler>> notifyList = query.ToDictionary(s => s.Key, s => s.Value);

        if (notifyList != null && notifyList.Count == 1)
        {
          foreach (var i in notifyList)
          {
            eventFilter = i.Key.EventFilter;
            callbacks = i.Value;
          } // for
        }
      } // lock
    }

    // This is a dictionary of filter definitions and the delegates that were subscribed to this type of filter
    private Dictionary<FilterInfo, List<EventFilterMatchHandler>> m_notificationDictionary;

    // Prevent the watchdog thread or the subscription manager from modifying the dictionary at the same time
    private object m_dictionaryLock = new object();

    // Used to lock all the entries in the queue.
    private object m_queueLock = new object();

    /// <summary>
    /// Written and read across threads without a lock or volatile.
    /// </summary>
    private bool running;
    private bool stopped;

    private TimeSpan m_notificationQueuePollInterval;
    private EventFilterNotificationQueue m_notificationQueue;
    private EventFilterManager m_filterManager;
    private Thread notificationQueuePollThread;

    // Shutdown handle to let the watchdog thread that the server is shutting down.
    private AutoResetEvent m_shutdownEvent;

    // Timer handle to wakeup watchdog thread periodically.
    private AutoResetEvent m_timerEvent;

    // Notification to change the network watchdog thread polling frequency.
    private AutoResetEvent m_pollingPeriodChangeEvent;

    private SqlConnection m_connection;
  } // EventFilterSubscriptionManager()
} // namespace Obvilix.Core.Server.EventNotification
