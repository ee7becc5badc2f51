/*
 * Sends a savings-summary task to one group's workstations about once a day, starting at a
 * configured time of day. StartSendingSavingsSummaryToWks starts a background thread that waits on
 * an auto-reset event. A one-shot timer sets that event first at the next occurrence of the sync
 * time and is then re-armed 24 hours after each wake-up. On each wake-up the thread enqueues an
 * immediate task for the group's non-Mac workstations when the schedule check passes.
 * StopSendingSavingsSummaryToWks clears the continue flag and sets the event so the waiting thread
 * leaves its loop.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Scaffold;
using Obvilix.Console.SDK.Groups;
using System.Threading;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Periodically sends the savings summary task to Workstations present in the group
    /// </summary>
    public class WorkstationSavingSummaryUpdater
    {
        /// <summary>
        /// Only the hours and minutes of the sync time are used; its seconds and days are ignored.
        /// </summary>
        public WorkstationSavingSummaryUpdater(ICoreServer ownerServer, GroupId groupId, TimeSpan wksSavingSummarySyncTime)
        {
            _OwnerServer = ownerServer;
            _GroupId = groupId;
            _WksSavingSummarySyncTime = wksSavingSummarySyncTime;
        }

        public void StartSendingSavingsSummaryToWks()
        {            
            try
            {
                // A background thread does not keep the process alive; any failure to create or
                // start it is swallowed.
                _UpdateSavingSummaryThread = new Thread(new ThreadStart(this.UpdateSavingSummaryThreadProc));
                _UpdateSavingSummaryThread.IsBackground = true;
                _UpdateSavingSummaryThread.Start();
            }
            catch (Exception)
            {
            }
        }

        public void StopSendingSavingsSummaryToWks()
        {
            if (null != _UpdateSavingSummaryThread)
            {
                // Stop the update thread
                try
                {
                    _ContinueUpdateSavingSummaryDetectionThread = false;

                    // since the thread is waiting on a wait handle, the waithandle has to be fired so that the thread unblocks and stops
                    if (null != _UpdateSavingSummaryAutoResetEvent)
                    {
                        _UpdateSavingSummaryAutoResetEvent.Set();
                    }
                }
                catch (Exception)
                {
                }
                // The stop path does not wait for the update thread to finish; it disposes the
                // timer and drops its references.
                if(null != _UpdateSavingSummaryTimer)
                {
                    _UpdateSavingSummaryTimer.Dispose(); 
                    _UpdateSavingSummaryTimer = null;
                }
                _UpdateSavingSummaryThread = null;
            }
        }

        private void UpdateSavingSummaryThreadProc()
        {
            // The auto-reset event used by the update thread and the timer. This is here so that even the timer function refers to them.
            _UpdateSavingSummaryAutoResetEvent = new AutoResetEvent(false);

            _ContinueUpdateSavingSummaryDetectionThread = true;
            
            // A period of -1 milliseconds disables periodic signalling, so the timer fires once
            // per due time given to it.
            TimeSpan timeInterval = new TimeSpan(0, 0, 0, 0, -1);

            // Initialize the next sync time
            DateTime currentTime = DateTime.Now;
            // The next sync is today at the configured hour and minute, moved to tomorrow once
            // that minute has started. For example, with a sync time of 02:30 and a current time
            // of 14:10, the first fire is tomorrow at 02:30, about 12 hours 20 minutes away.
            DateTime nextSyncTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, _WksSavingSummarySyncTime.Hours, _WksSavingSummarySyncTime.Minutes, 0);
            if ((currentTime.Hour > _WksSavingSummarySyncTime.Hours) || ((currentTime.Hour == _WksSavingSummarySyncTime.Hours) && (currentTime.Minute >= _WksSavingSummarySyncTime.Minutes)))
            {
                // if current time has already passed today's schedule start time, add one day
                nextSyncTime = nextSyncTime.AddDays(1);
            }
            TimeSpan firstDetectionTime = nextSyncTime - currentTime;

            // The timer receives the event as its state object and only sets it, which wakes the
            // loop below.
            _UpdateSavingSummaryTimer = new Timer(new TimerCallback((evt) => {((AutoResetEvent)(evt)).Set(); return; }), _UpdateSavingSummaryAutoResetEvent, firstDetectionTime, timeInterval);

            try
            {
                bool timeToDiscover = false;
                do
                {
                    // Waiting on a single handle with no timeout blocks until the timer or the
                    // stop method sets the event, so the result is true whenever the call returns.
                    timeToDiscover = WaitHandle.WaitAll(new WaitHandle[] { _UpdateSavingSummaryAutoResetEvent });

                    // A wake-up caused by stopping finds the flag cleared, so it neither sends a
                    // task nor re-arms the timer.
                    if (timeToDiscover && _ContinueUpdateSavingSummaryDetectionThread)
                    {
                        double totalHoursBetweenCurrentAndLastDiscoveryDate = 0.0;
                        double totalHoursToDiscover = 0.0;

                        // The task is sent when the hours since _UpdateSavingSummaryLastFireTime
                        // reach _UpdateSavingSummaryScheduleTime; with both fields at their
                        // defaults (DateTime.MinValue and zero) the check passes on every wake-up.
                        totalHoursBetweenCurrentAndLastDiscoveryDate = (DateTime.Now - _UpdateSavingSummaryLastFireTime).TotalHours;
                        totalHoursToDiscover = _UpdateSavingSummaryScheduleTime.TotalHours;

                        if (totalHoursToDiscover <= totalHoursBetweenCurrentAndLastDiscoveryDate)
                        {
                            try
                            {
                                EnqueueSendSavingsSummaryToWksTask();
                            }
                            catch (Exception ex)
                            {
                                _Tracer.Error(ex);
                            }
                        }
                        // Next call will not be before 24 hours
                        firstDetectionTime = new TimeSpan(24, 0, 0);

                        // Reset the timer
                        _UpdateSavingSummaryTimer.Change(firstDetectionTime, timeInterval);
                    }
                }
                while (_ContinueUpdateSavingSummaryDetectionThread);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the target list from the group's current contents and removes Mac workstations.
        /// It enqueues one immediate task only when workstations remain and the factory returns a
        /// task.
        /// </summary>
        private void EnqueueSendSavingsSummaryToWksTask()
        {
            List<WorkstationId> wksIDs = _OwnerServer.GroupsManager.GetGroupContents(_GroupId).Workstations;
            WorkstationStatusItemHelper wksItemHelper = new WorkstationStatusItemHelper(_OwnerServer.CreateDataStoreAccessHelper());
            wksIDs = wksItemHelper.RemoveMacWorkstations(wksIDs);
            TaskWorkstations taskDefaultWksList = _OwnerServer.TaskProcessor.Factory.CreateTaskWorkstations(wksIDs);

            if (taskDefaultWksList.Count > 0)
            {
                UpdateSavingsActionParams taskParams = new UpdateSavingsActionParams(PowerSaveConstants.sendSavingsSummaryToWorkstation);
                taskParams.TaskName = PowerSaveResourceMgr.GetString("tag_wlv_sendingWksSavingsPSClient");
                Obvilix.Console.SDK.Task task = _OwnerServer.TaskProcessor.Factory.CreateTask(taskParams, taskDefaultWksList, ETaskTense.immediate);

                if (task != null)
                {
                   _OwnerServer.TaskProcessor.EnqueueTask(task);
                }
            }
        }

        #region Private Members

        private Thread _UpdateSavingSummaryThread;
        private AutoResetEvent _UpdateSavingSummaryAutoResetEvent;
        private bool _ContinueUpdateSavingSummaryDetectionThread;
        private Timer _UpdateSavingSummaryTimer;

        private ICoreServer _OwnerServer;
        private GroupId _GroupId;
        #endregion Private Members

        #region Protected Members

        protected Tracing _Tracer = new Tracing("Power Save", "WorkstationSavingSummaryUpdater");
        protected TimeSpan _WksSavingSummarySyncTime;
        protected DateTime _UpdateSavingSummaryLastFireTime;
        protected TimeSpan _UpdateSavingSummaryScheduleTime;

        #endregion Protected Members
    }
}
