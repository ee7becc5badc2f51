/*
 * Runs a background loop that fires scheduled calendar actions through the OnFireEvent handler
 * when each one's expected time arrives. It builds a sorted set of action instances from every
 * calendar event, then repeatedly takes the first entry and waits on signalLock until that time or
 * until SignalSchedulingChange pulses the monitor. Run does nothing until the first
 * ToggleScheduleEngineState call sets m_signalSuccess. At that point it replays actions missed
 * since the last shutdown and persists scheduler state. Pause, shutdown and signal flags are
 * changed after construction under signalLock, which is also the monitor for every wait in Run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Obvilix.Console.Common;

namespace Obvilix.Server.Scheduler
{
    class SchedulerEngineThread : SchedulerThread
    {
        #region Members

        /// <summary>
        /// Monitor for all waits in Run; pulsing it wakes the loop early so it can re-check pause,
        /// shutdown and signal state.
        /// </summary>
        private readonly object signalLock = new object();
        /// <summary>
        /// Run waits on this before doing anything, and only ToggleScheduleEngineState sets it, so
        /// the loop starts at the first toggle (direct, or via SignalSchedulingChange or a
        /// non-paused Shutdown).
        /// </summary>
        private readonly AutoResetEvent m_signalSuccess = new AutoResetEvent(false); 
        /// <summary>
        /// Set by SignalSchedulingChange and cleared at the top of each loop pass, so a woken wait
        /// can tell a schedule change from a timeout.
        /// </summary>
        private bool Signaled { get; set; }
        private bool ShuttingDown { get; set; }
        /// <summary>
        /// Candidate time passed with the last signal; null is treated as earlier than any pending
        /// time and forces a reload.
        /// </summary>
        private DateTime? SignaledNextFireTime { get; set; }

        /// <summary>
        /// Seeded from the tick count truncated to int; used only to add jitter to the idle wait.
        /// </summary>
        private readonly Random random = new Random((int) DateTime.Now.Ticks);

        private static readonly TimeSpan DefaultIdleWaitTime = TimeSpan.FromSeconds(30);
        private TimeSpan idleWaitTime = DefaultIdleWaitTime;
        /// <summary>
        /// Jitter range in milliseconds; with the 30 s default, idle waits run from 30 s up to just
        /// under 37 s.
        /// </summary>
        private int idleWaitVariablness = 7000;

        private Tracing m_Tracer;

        /// <summary>
        /// The jitter range follows the new value at 20%: setting 10 s gives 2000 ms, so idle waits
        /// fall between 10 s and just under 12 s.
        /// </summary>
        internal virtual TimeSpan IdleWaitTime
        {
            set
            {
                idleWaitTime = value;
                idleWaitVariablness = (int) (value.TotalMilliseconds*0.2);
            }
        }

        /// <summary>
        /// Pending action instances ordered by ActionInstanceComparator; the loop always treats
        /// First() as the next action to handle.
        /// </summary>
        private TreeSet ActionInstances = new TreeSet(new ActionInstanceComparator());
        /// <summary>
        /// Actions whose firing failed or came too late; they can come from persisted info and are
        /// removed once FireTrigger succeeds for them.
        /// </summary>
        public TreeSet MisfiredActions { get; private set; }
        /// <summary>
        /// Last acquired action; the reload, acquire and wait-time paths drop any set entry equal
        /// to it, so it is not handled twice.
        /// </summary>
        private ActionInstance m_CurrentActionInstance { get; set; }

        private Scheduler m_Scheduler;
        /// <summary>
        /// An action counts as misfired only when its expected time is at least 500 ms in the past.
        /// </summary>
        private TimeSpan MisfireThreshold = new TimeSpan(0, 0, 0, 0, 500);
        private bool Paused { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Uses the persisted misfire set when one is supplied, otherwise an empty one, and starts
        /// the thread only after every field is assigned.
        /// </summary>
        internal SchedulerEngineThread(Scheduler scheduler, PersistentSchedulerInfo persistentSchedulerInfo,
                                       Tracing tracer)
        {
            ShuttingDown = false;
            Signaled = false;
            SignaledNextFireTime = null;
            m_Scheduler = scheduler;
            m_Tracer = tracer;
            if (persistentSchedulerInfo != null)
            {
                MisfiredActions = persistentSchedulerInfo.MisfiredActions;
            }
            if (MisfiredActions == null)
            {
                MisfiredActions = new TreeSet(new ActionInstanceComparator());
            }

            Start();
        }
        #endregion
        /// <summary>
        /// Marks the action as misfired and queues it for a later retry, unless the set already
        /// contains it.
        /// </summary>
        private void OnFireEventFailure(ActionInstance actionInstance)
        {
            m_Tracer.Trace("OnFireEventFailre: " + actionInstance.ActionDefinition.TaskId);
            lock (MisfiredActions)
            {
                if (!MisfiredActions.Contains(actionInstance))
                {
                    actionInstance.IsMisfiredEvent = true;
                    MisfiredActions.Add(actionInstance);
                }
            }
        }


        #region Methods

        /// <summary>
        /// Rebuilds the pending set from each event's default instances. It takes the set lock,
        /// then the calendars lock, then each event list's lock, so other code that takes these
        /// locks should keep the same order. Afterwards it drops the first entry if it equals the
        /// action already acquired, which keeps a reload from refiring it.
        /// </summary>
        private void ReloadActionInstanceList()
        {
            m_Tracer.Trace("ReloadActionInstanceList");
            lock (ActionInstances.SyncRoot)
            {
                ActionInstances.Clear();
                lock (((ICollection)m_Scheduler.Calendars).SyncRoot)
                {
                    foreach (Calendar calendar in m_Scheduler.Calendars)
                    {
                        lock (((ICollection)calendar.Events).SyncRoot)
                        {
                            foreach (EventDefinition eventDef in calendar.Events)
                            {
                                // A null or empty result adds nothing for that event.
                                List<EventInstance> eventInstances = eventDef.CreateDeafultNumberOfInstances();
                                if (eventInstances != null && eventInstances.Count > 0)
                                {
                                    foreach (EventInstance evInstace in eventInstances)
                                    {
                                        List<ActionInstance> Actions = evInstace.ActionInstances;
                                        m_Tracer.Trace("ReloadActionInstanceList: adding action instances " + Actions.Count.ToString() +
                                                       " for event " + eventDef.TaskId);
                                        ActionInstances.AddAll(Actions);
                                    }
                                }
                            }
                        }
                    }
                }
                
                if (ActionInstances.Count > 0)
                {
                    // The set lock is already held here; C# lock is re-entrant on the same thread,
                    // so this nested lock does not block.
                    lock (ActionInstances.SyncRoot)
                    {
                        ActionInstance actionInstance = (ActionInstance) ActionInstances.First();
                        if (m_CurrentActionInstance != null && actionInstance != null &&
                            m_CurrentActionInstance.Equals(actionInstance))
                        {
                            m_Tracer.Trace("ReloadActionInstanceList: removing action instance " + actionInstance.ActionDefinition.TaskId + " because it is the same as current");
                            ActionInstances.Remove(actionInstance);
                        }
                    }

                }

            }
            
        }

        /// <summary>
        /// Called once when Run starts. It gathers the instances each event would have produced
        /// between the recorded scheduler shutdown time and now, adds the persisted misfires, and
        /// fires each one flagged as misfired. A failure puts the action back into MisfiredActions;
        /// a success removes it.
        /// </summary>
        private void NotifyMisfiredEvents()
        {
            m_Tracer.Trace("NotifyMisfiredEvents");
            TreeSet automaticMisfireActions = new TreeSet(new ActionInstanceComparator());

            lock (((ICollection)m_Scheduler.Calendars).SyncRoot)
            {
                foreach (Calendar calendar in m_Scheduler.Calendars)
                {
                    lock (((ICollection)calendar.Events).SyncRoot)
                    {
                        foreach (EventDefinition eventDef in calendar.Events)
                        {
                            List<EventInstance> events = eventDef.CreateInstances(m_Scheduler.SchedulerShutdownTime,
                                                                                    DateTime.Now);
                            if (events == null)
                            {
                                // An invalid event is only traced here; it stays in the calendar.
                                m_Tracer.Trace("NotifyMisfiredEvents: event not valid, should be removed");
                            }
                            else if (events.Count > 0)
                            {
                                foreach (EventInstance evInstance in events)
                                {
                                    List<ActionInstance> actions = evInstance.ActionInstances;
                                    m_Tracer.Trace("NotifyMisfiredEvents: found " + actions.Count + " missed actions");
                                    automaticMisfireActions.AddAll(actions);
                                }
                            }
                        }
                    }
                }
            }


            // Persisted misfires are merged in so both kinds are retried in one pass.
            automaticMisfireActions.AddAll(MisfiredActions);
            foreach (ActionInstance action in automaticMisfireActions)
            {
                action.IsMisfiredEvent = true;
                if (!FireTrigger(action))
                {
                    m_Tracer.Trace("NotifyMisfiredEvents: firing missed action " +
                                   action.ActionDefinition.ActionName + ": " + action.ActionDefinition.TaskId);
                    OnFireEventFailure(action);
                }
                else
                {
                    lock (MisfiredActions.SyncRoot)
                    {
                        MisfiredActions.Remove(action);
                    }
                }
            }
        }

        /// <summary>
        /// The base wait plus a random 0..idleWaitVariablness-1 ms, e.g. 30 s + 4123 ms = 34.123 s.
        /// </summary>
        private TimeSpan GetRandomizedIdleWaitTime()
        {
            TimeSpan idleWaitTime1 =
                idleWaitTime.Add(TimeSpan.FromMilliseconds(random.Next(idleWaitVariablness)));
            m_Tracer.Trace("GetRandomizedIdleWaitTime: result " + idleWaitTime1.ToString());
            return idleWaitTime1;
        }

        private bool IsScheduleChanged()
        {
            bool result;
            lock (signalLock)
            {
                m_Tracer.Trace("IsScheduleChanged: " + Signaled.ToString());
                result = Signaled;
            }
            return result;
        }

        private DateTime? GetSignaledNextFireTime()
        {
            lock (signalLock)
            {
                return SignaledNextFireTime;
            }
        }

        private object m_SyncObject = new object();
        /// <summary>
        /// Repeatedly takes the first entry and removes it from the set. It returns null when the
        /// set is empty and discards the entry if it equals the current action. An entry already
        /// past the misfire threshold is fired as misfired (or queued on failure) and skipped.
        /// Otherwise the entry is marked Acquired, recorded as current and returned. Firing here
        /// calls SetNextFireTime, which re-locks ActionInstances; that works only because the lock
        /// is re-entrant on this thread.
        /// </summary>
        private ActionInstance AcquireNextActionToFire()
        {
            m_Tracer.Trace("AcquireNextActionToFire");
            ActionInstance actionToFire = null;
            lock (ActionInstances.SyncRoot)
            {
                while (actionToFire == null)
                {
                    if (ActionInstances.Count > 0)
                    {
                        actionToFire = ActionInstances.First() as ActionInstance;
                    }
                    if (actionToFire == null)
                    {
                        m_Tracer.Trace("AcquireNextActionToFire: action instance is null");
                        return null;
                    }
                    if (m_CurrentActionInstance != null && m_CurrentActionInstance.Equals(actionToFire))
                    {
                        m_Tracer.Trace("AcquireNextActionToFire: currnt action instace is this");
                        ActionInstances.Remove(actionToFire);
                        actionToFire = null;
                    }
                    else
                    {
                        ActionInstances.Remove(actionToFire);
                        // True means the action was already handled as a misfire, so the loop
                        // moves on to the next entry.
                        if (CheckAndNotifyMisfireIfRequired(actionToFire))
                        {
                            m_Tracer.Trace("AcquireNextActionToFire: CheckAndNotifyMisfireIfRequired is false");
                            actionToFire = null;
                            continue;
                        }
                        actionToFire.CurrentState = InternalTriggerState.Acquired;
                        m_CurrentActionInstance = actionToFire;
                        m_Tracer.Trace("AcquireNextActionToFire: found action instance: " +
                                       actionToFire.ExpectedFireTime.ToString());
                        return actionToFire;
                    }

                }
                
            }
            
            m_Tracer.Trace("AcquireNextActionToFire: should not get here eh?");
            return null;
        }

        /// <summary>
        /// Example: at 12:00:00.000 the cutoff is 11:59:59.500; an action expected at 11:59:59.600
        /// is not misfired, while one at 11:59:59.500 or earlier is.
        /// </summary>
        private bool IsMisfiredAction(ActionInstance actionInstance)
        {
            DateTime now = DateTime.Now;
            if (MisfireThreshold > TimeSpan.Zero)
            {
                now = now.AddMilliseconds(-1*MisfireThreshold.TotalMilliseconds);
            }
            if (actionInstance.ExpectedFireTime > now)
            {
                m_Tracer.Trace("IsMisfiredAction( " + actionInstance.ActionDefinition.TaskId + " ) is false");
                return false;
            }
            m_Tracer.Trace("IsMisfiredAction( " + actionInstance.ActionDefinition.TaskId + " ) is true");
            return true;
        }


        /// <summary>
        /// Returns false when the action is still due (in the future or within the threshold).
        /// Returns true when it was too late and has been fired or queued, telling the caller to
        /// skip it.
        /// </summary>
        private bool CheckAndNotifyMisfireIfRequired(ActionInstance actionInstance)
        {
            if (!IsMisfiredAction(actionInstance))
            {
                return false;
            }
            actionInstance.IsMisfiredEvent = true;
            if (!FireTrigger(actionInstance))
            {
                OnFireEventFailure(actionInstance);
            }
            return true;
        }

        /// <summary>
        /// Returns the time until the next pending action or until the randomized idle wait ends,
        /// whichever is sooner. Example: an idle wait of 33 s and a next ActualFireTime 5 s away
        /// give 5 s. If that ActualFireTime is already past, the result is negative and Run skips
        /// the wait. First entries equal to the current action are removed from the set as a side
        /// effect.
        /// </summary>
        private TimeSpan GetTimeUntilToContinue()
        {
            m_Tracer.Trace("GetTimeUntilToContinue");

            DateTime now = DateTime.Now.Add(GetRandomizedIdleWaitTime());
            ActionInstance minActionInstace = null;
            lock (ActionInstances.SyncRoot)
            {
                while (ActionInstances.Count > 0)
                {
                    minActionInstace = ActionInstances.First() as ActionInstance;
                    if (minActionInstace.Equals(m_CurrentActionInstance))
                    {
                        ActionInstances.Remove(minActionInstace);
                        continue;
                    }
                    break;
                }
            }

            TimeSpan result = new TimeSpan(0, 0, 0);
            if (minActionInstace != null)
            {
                DateTime minFire = DateTime.Now.Add(minActionInstace.ActualFireTime - DateTime.Now);
                result = now > minFire ? minFire - DateTime.Now : now - DateTime.Now;
            }
            else
            {
                result = now - DateTime.Now;
            }
            m_Tracer.Trace("GetTimeUntilToContinue: " + result.ToString());
            return result;
        }

        /// <summary>
        /// Under m_SyncObject, the method stamps the actual fire time, sets the misfire flag if it
        /// is not already set, and updates the owner event's NextRunTime before calling the
        /// handler. That update therefore happens even when the handler then reports failure. The
        /// result is the handler's return value, which is the last subscriber's result when several
        /// are attached, or false when none is.
        /// </summary>
        private bool FireTrigger(ActionInstance actionInstance)
        {
            m_Tracer.Trace("FireTrigger( " + actionInstance.ActionDefinition.TaskId + " )");
            lock (m_SyncObject)
            {
                if (OnFireEvent != null)
                {
                    actionInstance.ActualFireTime = DateTime.Now;
                    if (!actionInstance.IsMisfiredEvent)
                    {
                        actionInstance.IsMisfiredEvent = IsMisfiredAction(actionInstance);
                    }
                    SchedulerEventArgs args = new SchedulerEventArgs(actionInstance.ActionDefinition, actionInstance);
                    SetNextFireTime(actionInstance.ActionDefinition.OwnerEvent);
                    return OnFireEvent(actionInstance.ActionDefinition.ProductId, args);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the owner event's NextRunTime is set (not MinValue) and later than
        /// now; Run then does not fire the action. A missing event definition or trigger info gives
        /// false.
        /// </summary>
        private bool IsActionInstanceAlreadyFired(ActionInstance actionInstance)
        {
            m_Tracer.Trace("IsActionInstanceAlreadyFired: " + actionInstance.ActionDefinition.TaskId);
            EventDefinition evDef = m_Scheduler.GetEventDefinition(actionInstance.ActionDefinition.OwnerEvent);
            bool alreadyFired = false;
            if (evDef != null && evDef.TriggerInfo != null)
            {
                if (evDef.TriggerInfo.NextRunTime != DateTime.MinValue && 
                    evDef.TriggerInfo.NextRunTime > System.DateTime.Now)
                {
                    alreadyFired = true;
                }

            }
            if (alreadyFired)
            {
                string str = string.Format(
                    "(IsActionInstanceAlreadyFired == True):: EventName: {0}, ActionName: {1}, IsMisfiredEvent: {2}, " +
                        "ActualFireTime: {3}, ExpectedFireTime: {4}", 
                        evDef.EventName, actionInstance.ActionDefinition.ActionName, actionInstance.IsMisfiredEvent,
                        actionInstance.ActualFireTime, actionInstance.ExpectedFireTime);
                m_Tracer.Trace(str);
            }
            return alreadyFired;
        }


        /// <summary>
        /// Looks for another pending instance of the same event (only possible while a current
        /// action exists), else asks the event for its first action. It stores that action's
        /// expected time as NextRunTime, or MinValue when there is none, which
        /// IsActionInstanceAlreadyFired reads as unset.
        /// </summary>
        private void SetNextFireTime(EventID eventId)
        {
            m_Tracer.Trace("SetNextFireTime: " + eventId);
            ActionInstance possibleNext = null;

            lock (ActionInstances.SyncRoot)
            {
                foreach (ActionInstance item in ActionInstances)
                {
                    if (item.ActionDefinition.OwnerEvent.Equals(eventId) && m_CurrentActionInstance != null && !m_CurrentActionInstance.Equals(item))
                    {
                        possibleNext = item;
                        break;
                    }
                }
            }
            EventDefinition eventDef = m_Scheduler.GetEventDefinition(eventId);
            if (eventDef != null)
            {
                m_Tracer.Trace("SetNextFireTime: got event def: " + eventDef.TaskId);
                if (possibleNext == null)
                {
                    possibleNext = eventDef.GetFirstActionToExecute();
                }
                eventDef.TriggerInfo.NextRunTime = possibleNext != null ? possibleNext.ExpectedFireTime : DateTime.MinValue;
                m_Tracer.Trace("SetNextFireTime: next fire time is: " + eventDef.TriggerInfo.NextRunTime.ToString());
            }
        }

        /// <summary>
        /// Returns true when the signal carried no time, or a time earlier than oldTime. Example:
        /// while waiting for 10:00, a signal for 09:55 gives true and a reload, and a signal for
        /// 10:05 gives false and the wait continues. The signal is cleared in every case; the
        /// nested signalLock calls are re-entrant.
        /// </summary>
        private bool IsCandidateNewTimeEarlierWithinReason(DateTime oldTime)
        {
            m_Tracer.Trace("IsCandidateNewTimeEarlierWithinReason( " + oldTime.ToString() + " ) and " + GetSignaledNextFireTime());
            bool result;
            lock (signalLock)
            {
                if (!GetSignaledNextFireTime().HasValue)
                {
                    result = true;
                }
                else
                {
                    result = false;
                    if (GetSignaledNextFireTime().Value < oldTime)
                    {
                        result = true;
                    }
                }
                ClearSignaledSchedulingChange();
                m_Tracer.Trace("IsCandidateNewTimeEarlierWithinReason is " + result.ToString());
                return result;
            }
        }

        /// <summary>
        /// True when the pending set holds an instance of the event other than the given one; an
        /// empty set gives false.
        /// </summary>
        internal bool HasActionInstancesToFire(EventID eventId, ActionInstance actionInstance)
        {
            bool hasOtherAction=false;
            lock(ActionInstances.SyncRoot)
            {
                foreach (ActionInstance item in ActionInstances)
                {
                    if (item.ActionDefinition.OwnerEvent.Equals(eventId) && !item.Equals(actionInstance))
                    {
                        hasOtherAction=true;
                        break;
                    }
                }
            }
            return hasOtherAction;
        }

        /// <summary>
        /// Sets the pause flag, reloads the pending set unless shutting down, and releases Run's
        /// start-up wait. It pulses the monitor only when unpausing, so a pause takes effect once
        /// Run returns to the top of its loop.
        /// </summary>
        internal virtual void ToggleScheduleEngineState(bool pause)
        {
            lock (signalLock)
            {
                Paused = pause;
                if (!ShuttingDown)
                {
                    ReloadActionInstanceList();
                }
                
                m_signalSuccess.Set();
                if (Paused)
                {
                    return;
                }
                Monitor.PulseAll(signalLock);
            }
        }

        /// <summary>
        /// When paused, the pulse ends Run's one-second pause wait. Otherwise
        /// SignalSchedulingChange(null) sets the signal and pulses, so a timed wait wakes, sees an
        /// untimed change and breaks out. The reload inside the toggle is skipped because
        /// ShuttingDown is already true.
        /// </summary>
        internal virtual void Shutdown()
        {
            lock (signalLock)
            {
                ShuttingDown = true;
                if (Paused)
                {
                    Monitor.PulseAll(signalLock);
                }
                else
                {
                    SignalSchedulingChange(null);
                }
            }
        }


        /// <summary>
        /// Removes every pending instance owned by the event; a null event changes nothing, and the
        /// result is always Succeeded.
        /// </summary>
        internal SchedulerErrorCodes RemoveActionInstances(EventDefinition removedEvent)
        {
            SchedulerErrorCodes result = SchedulerErrorCodes.Succeeded;
            if (removedEvent != null)
            {
                lock (ActionInstances.SyncRoot)
                {
                    for (int i = 0; i < ActionInstances.Count; i++)
                    {
                        if (
                            (ActionInstances[i] as ActionInstance).ActionDefinition.OwnerEvent.Equals(
                                removedEvent.EventId))
                        {
                            // Stepping i back re-checks the element that shifted into the freed
                            // slot. Example: with [A(e1), B(e2), C(e2)], removing e2 at i=1 moves
                            // C to index 1, which the next pass then removes.
                            ActionInstances.RemoveAt(i--);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Besides recording the signal, this unpauses the engine, reloads the set (unless shutting
        /// down) and wakes any wait through ToggleScheduleEngineState.
        /// </summary>
        internal void SignalSchedulingChange(DateTime? candidateNewNextFireTime)
        {
            m_Tracer.Trace("SignalSchedulingChange( " + candidateNewNextFireTime.ToString() + " )");
            lock (signalLock)
            {
                Signaled = true;
                SignaledNextFireTime = candidateNewNextFireTime;
                ToggleScheduleEngineState(false);
            }
        }

        internal void ClearSignaledSchedulingChange()
        {
            m_Tracer.Trace("ClearSignaledSchedulingChange");
            lock (signalLock)
            {
                Signaled = false;
                SignaledNextFireTime = null;
            }
        }

        /// <summary>
        /// Fires a snapshot of the misfire set so the live set can be changed inside the loop.
        /// Successes are removed, and failures stay in place without being re-added. It returns
        /// true when nothing is left. If the clone is not an ArrayList, the cast gives null and the
        /// method returns true as for an empty set.
        /// </summary>
        internal bool HandleMisfiredEvents()
        {
            m_Tracer.Trace("HandleMisfiredEvents");

            ArrayList misfiredActionInstances = null;

            lock (MisfiredActions.SyncRoot)
            {
                misfiredActionInstances = MisfiredActions.Clone() as ArrayList;
            }
            if (misfiredActionInstances == null || misfiredActionInstances.Count == 0)
            {
                m_Tracer.Trace("HandleMisfiredEvents: misfiredActions is 0 or null");
                return true;
            }
            foreach (ActionInstance ai in misfiredActionInstances)
            {
                if (!FireTrigger(ai)) continue;

                lock (MisfiredActions.SyncRoot)
                {
                    m_Tracer.Trace("HandleMisfiredEvents: removing misfired action: " + ai.ActionDefinition.TaskId);
                    MisfiredActions.Remove(ai);
                }
            }

            return MisfiredActions.Count == 0;
        }



        #endregion

        /// <summary>
        /// Receives the product id and event arguments and returns whether firing succeeded; with
        /// no subscriber every firing attempt fails and the action is queued as misfired.
        /// </summary>
        public event DelegateFireEvent OnFireEvent;

        /// <summary>
        /// Each pass waits out any pause, acquires the next action, waits for its time (or an
        /// earlier schedule change), fires it, then waits until the next action or the idle
        /// timeout. Any exception in a pass is logged and the loop continues until ShuttingDown is
        /// set.
        /// </summary>
        public override void Run()
        {
            m_Tracer.Trace("Main thread");

            m_signalSuccess.WaitOne();

            // Missed actions are replayed and retried before the normal loop, and the state is
            // saved once afterwards.
            NotifyMisfiredEvents();
            HandleMisfiredEvents();
            m_Scheduler.SaveSchdulerInfoInPersistentStore();

            // Logs acquisition errors only once in a row; a successful acquisition resets it.
            bool mErrorAppeared = false;

            while (!ShuttingDown)
            {
                try
                {
                    m_Tracer.Trace("Loop 1");
                    lock (signalLock)
                    {
                        // Polls every second, so a pause ends either on a pulse or at the next
                        // timeout.
                        while (Paused && !ShuttingDown)
                        {
                            try
                            {
                                Monitor.Wait(signalLock, 1000); //1000 milliseconds wait
                            }
                            catch (ThreadInterruptedException e)
                            {
                                m_Tracer.Error("In SchedulerEngineThread.cs ", e);
                            }
                        }
                        if (ShuttingDown)
                        {
                            break;
                        }
                    }

                    m_Tracer.Trace("Loop 2");
                    ActionInstance actionInstance = null;
                    DateTime now = DateTime.Now;

                    // Clears old signals before acquiring, so any signal seen during the following
                    // waits is new.
                    ClearSignaledSchedulingChange();
                    try
                    {
                        actionInstance = AcquireNextActionToFire();
                        mErrorAppeared = false;
                    }
                    catch (Exception e)
                    {
                        if (!mErrorAppeared)
                        {
                            m_Tracer.Error("In SchedulerEngineThread.cs ", e);
                        }
                        mErrorAppeared = true;
                    }

                    m_Tracer.Trace("Loop 3");
                    bool scheduledChanged = false;
                    if (actionInstance != null)
                    {
                        m_Tracer.Trace("Got ActionInstance: " + actionInstance.ActionDefinition.TaskId + " expected to be fired at " + actionInstance.ExpectedFireTime.ToString());
                        now = DateTime.Now;
                        DateTime expectedRunTime = actionInstance.ExpectedFireTime;
                        TimeSpan expectedRunMilliseconds1 = expectedRunTime - now;
                        // Wait can wake early on a pulse, so the remaining time is recomputed each
                        // pass; the millisecond count is capped at int.MaxValue (about 24.8 days).
                        while(expectedRunMilliseconds1 > TimeSpan.Zero)
                        {
                            m_Tracer.Trace("loop 3.a");
                            lock (signalLock)
                            {
                                try
                                {
                                    now = DateTime.Now;
                                    expectedRunMilliseconds1 = expectedRunTime - now;
                                    if (expectedRunMilliseconds1.TotalMilliseconds >= 1)
                                    {
                                        int waitTimeBeforeFirePulse = (expectedRunMilliseconds1.TotalMilliseconds > 2147483647) ? 2147483647 : (int)expectedRunMilliseconds1.TotalMilliseconds;
                                        Monitor.Wait(signalLock, waitTimeBeforeFirePulse);
                                    }
                                }
                                catch (ThreadInterruptedException e)
                                {
                                    m_Tracer.Error("In SchedulerEngineThread.cs ", e);
                                }
                            }

                            m_Tracer.Trace("loop 3.b");
                            scheduledChanged = IsScheduleChanged();
                            // An earlier or untimed change abandons this action. Clearing the
                            // current action first means the rebuilt set keeps its instance, so
                            // the action can be acquired again later.
                            if (scheduledChanged && IsCandidateNewTimeEarlierWithinReason(expectedRunTime))
                            {
                                try
                                {
                                    m_CurrentActionInstance = null;
                                    ReloadActionInstanceList();
                                }
                                catch (Exception e)
                                {
                                    m_Tracer.Error("In SchedulerEngineThread.cs ", e);
                                    //Ignore, when popping back due to an early schedule change we 
                                    //just check for any other possible schedule change when we return the
                                    //top of the loop.
                                }
                                actionInstance = null;
                                break;
                            }
                            
                            now = DateTime.Now;
                            expectedRunMilliseconds1 = expectedRunTime - now;
                        }

                        if (actionInstance == null)
                        {
                            m_Tracer.Trace("after loop 3, actionInstace is null?");
                            continue;
                        }
                        // This local is true while ShuttingDown is false, so the firing block runs
                        // only when no shutdown has been requested.
                        bool shuttingDown = true;
                        bool fired = false;
                        lock (signalLock)
                        {
                            shuttingDown = !ShuttingDown;
                        }
                        if (shuttingDown)
                        {
                            try
                            {
                                if (!IsActionInstanceAlreadyFired(actionInstance))
                                {
                                    m_Tracer.Trace("after loop 3, action is not already fired, we should fire it");
                                    fired = FireTrigger(actionInstance);
                                    if (!fired)
                                    {
                                        OnFireEventFailure(actionInstance);
                                    }
                                    // State is saved after each firing attempt, whether it
                                    // succeeds or fails, but not when the action counts as already
                                    // fired.
                                    m_Scheduler.SaveSchdulerInfoInPersistentStore();
                                }
                            }
                            catch (Exception e)
                            {
                                m_Tracer.Error("In SchedulerEngineThread.cs ", e);
                            }
                        }
                        // When nothing was fired (failure, already fired, shutdown or exception),
                        // the loop goes straight back to acquire the next action without the idle
                        // wait.
                        if (!fired) continue;
                    }

                    m_Tracer.Trace("Loop 3");
                    // This is reached with scheduledChanged set only when the last change pointed
                    // to a later time; the set is rebuilt so that change is still applied.
                    if (scheduledChanged)
                    {
                        ReloadActionInstanceList();
                    }

                    TimeSpan timeUntilNextTask = GetTimeUntilToContinue();
                    lock (signalLock)
                    {
                        try
                        {
                            // Results under 1 ms, including negative ones, skip the wait.
                            if (timeUntilNextTask.TotalMilliseconds >= 1)
                            {
                                Monitor.Wait(signalLock, timeUntilNextTask);
                            }
                        }
                        catch (ThreadInterruptedException e)
                        {
                            m_Tracer.Error("In SchedulerEngineThread.cs ", e);
                        }
                    }

                    m_Tracer.Trace("Loop 4");
                }
                catch (Exception e)
                {
                    m_Tracer.Error("In SchedulerEngineThread.cs ", e);
                }
            }
        }
    }
}
