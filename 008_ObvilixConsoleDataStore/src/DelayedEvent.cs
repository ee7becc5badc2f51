/*
 * Coalesces repeated Fire calls into throttled runs of one action, spaced at least FireDelay
 * apart. With a zero delay, Fire runs the action at once on the caller's thread. Otherwise, Fire
 * starts a one-shot threading Timer only when none is pending. The timer callback records the next
 * allowed time, drops the timer and then runs the action. m_Sync guards the shared delay,
 * next-fire time and timer.
 */
using System;
using System.Threading;

using Obvilix.Console.Common;

namespace Obvilix.Console.DataStore
{
  public class DelayedEvent
  {
    #region Properties

    /// <summary>
    /// Lock object for FireDelay, NextFire and FireTimer, which both caller threads and timer
    /// threads touch.
    /// </summary>
    private object m_Sync;

    private Action Action { get; set; }
    private Timer FireTimer { get; set; }
    private DateTime NextFire { get; set; }
    private TimeSpan FireDelay { get; set; }

    #endregion

    #region Constructors

    public DelayedEvent(Action action)
    {
      if (action == null)
        throw new ArgumentNullException("action");

      m_Sync = new Object();
      Action = action;
      // MinValue puts the first due time in the past, so the first delayed Fire gets a
      // zero-millisecond timer.
      NextFire = DateTime.MinValue;
      FireTimer = null;
      FireDelay = TimeSpan.Zero;
    }

    #endregion

    #region Public Methods

    public void SetDelay(TimeSpan delay)
    {
      if (delay < TimeSpan.Zero)
        throw new ArgumentOutOfRangeException("delay");

      lock (m_Sync)
        FireDelay = delay;
    }

    public void Fire()
    {
      var now = DateTime.Now;

      // FireDelay is read here without taking m_Sync.
      if (FireDelay == TimeSpan.Zero)
        Notify(now);
      else
        DelayNotify(now);
    }

    #endregion

    #region Private Methods

    private void Notify(DateTime now)
    {
      // The next allowed time is recorded before the action runs, so a Fire from inside the action
      // already sees the new window.
      SetNextFireTime(now);
      Action.Invoke();
    }

    private void DelayNotify(DateTime now)
    {
      lock (m_Sync)
      {
        // A pending timer absorbs extra Fire calls. For example, with a 5s delay and a run at
        // t=10, NextFire is 15. A Fire at t=12 sets a 3000 ms timer, a Fire at t=13 is ignored,
        // and the action runs once at t=15.
        if (FireTimer == null)
        {
          var timerDuration = NextFire - now;
          var timerProperty = (long)timerDuration.TotalMilliseconds;
          // A negative wait, where the window has already passed, is clamped to 0 so the timer
          // fires immediately.
          timerProperty = (timerProperty > 0) ? timerProperty : 0;

          FireTimer = new Timer(HandleSendTimer, null, timerProperty, Timeout.Infinite);
        }
      }
    }

    private void SetNextFireTime(DateTime now)
    {
      lock (m_Sync)
        NextFire = now + FireDelay;
    }

    private void HandleSendTimer(object state)
    {
      try
      {
        SetNextFireTime(DateTime.Now);
        // The timer is cleared before the action runs, so a Fire made during the action schedules
        // a new run instead of being lost.
        DisposeTimer();
        Action.Invoke();
      }
      catch (Exception e)
      {
        new Tracing("Core", "DelayedEvent")
          .Error(
            "Unhandled exception while doing delayed event notification, data may be out of sync",
            e
          );
      }
    }

    private void DisposeTimer()
    {
      lock (m_Sync)
      {
        if (FireTimer != null)
        {
          FireTimer.Dispose();
          FireTimer = null;
        }
      }
    }
    #endregion
  }
}
