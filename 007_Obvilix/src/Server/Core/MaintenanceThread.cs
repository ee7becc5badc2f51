/*
 * Runs periodic housekeeping on a dedicated background thread: pruning old event history, task
 * history, future tasks and workstation transitions, and sending daily core analytics. One-shot
 * timers, plus one periodic timer, only signal AutoResetEvents, and MaintenanceThreadProc waits on
 * all of them, so every clean-up runs on the maintenance thread itself. Start and Stop talk to
 * that thread by writing maintThreadCmd and setting newCmdEvent; the thread copies the command and
 * sets cmdAcceptedEvent. Most handlers rearm their own timer for the same time tomorrow before
 * doing any work, so one failed run does not stop later runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;
using Obvilix.Server.TaskProcessor;
using DisplayOption = Obvilix.Console.SDK.EDisplayOptions;

namespace Obvilix.Server.Core
{
	/// <summary>Maintenance thread encapsulation</summary>
	internal class MaintenanceThread
	{
		private Tracing m_tracer;

		//--------------------------------------------------

		private TaskProcessorBase TaskProcessor => (TaskProcessorBase)Host.TaskProcessor;

		//--------------------------------------------------

		private TimeSpan noRepeat;

		//--------------------------------------------------

		private bool m_bMaintenanceThreadAborted;

		/// <summary>
		/// Created as a background thread, so it does not keep the process alive on its own.
		/// </summary>
		private Thread m_maintenanceThread;
		/// <summary>
		/// Set by the maintenance thread once it has handled Start and created its timers; Start
		/// blocks on it.
		/// </summary>
		private AutoResetEvent threadStartedEvent;

		//--------------------------------------------------

		private AutoResetEvent newCmdEvent;
		/// <summary>
		/// Set by the maintenance thread right after it copies maintThreadCmd, which lets
		/// SendCommand return.
		/// </summary>
		private AutoResetEvent cmdAcceptedEvent;

		//--------------------------------------------------

		private AutoResetEvent logCleanupEvent;

		private AutoResetEvent tasksCleanupEvent;

		private AutoResetEvent winSchedulerResyncEvent;

		private AutoResetEvent m_coreServerAnalyticsEvent;

		/// <summary>
		/// Each timer callback only sets its event, so the clean-up work runs on the maintenance
		/// thread and not on a thread-pool thread.
		/// </summary>
		private Timer logCleanupTimer;

		private Timer tasksCleanupTimer;

		private Timer winScheduleResyncTimer;

		private Timer m_coreServerAnalyticsTimer;

		//--------------------------------------------------

		private enum EThreadCommand
		{
			/// <summary>
			/// Invalid is the initial value; if it is ever read as a command, the default branch
			/// ends the thread loop.
			/// </summary>
			Invalid,
			Start,
			Stop
		}

		//--------------------------------------------------

		private EThreadCommand maintThreadCmd;

		//--------------------------------------------------

		/// <summary>Critical section to synchronize access to SendCommand()</summary>
		private object m_maintThreadSendCmdSynchObject = new object();

		//--------------------------------------------------

		private Timer clearWorkstationTableTimer;

		private AutoResetEvent clearWorkstationTableEvent;

		//---------------------------------------------------------

		private CoreServiceHost Host { get; set; }

		//-------------------------------

		public EThreadState State { get; private set; }

		//--------------------------------------------------

		public MaintenanceThread(Tracing tracer, CoreServiceHost coreHost)
		{
			this.m_tracer = tracer;
			this.Host = coreHost;

			threadStartedEvent = new AutoResetEvent(false);

			//--------------------

			newCmdEvent = new AutoResetEvent(false);
			cmdAcceptedEvent = new AutoResetEvent(false);

			//--------------------

			logCleanupEvent = new AutoResetEvent(false);

			tasksCleanupEvent = new AutoResetEvent(false);

			winSchedulerResyncEvent = new AutoResetEvent(false);

			clearWorkstationTableEvent = new AutoResetEvent(false);

			m_coreServerAnalyticsEvent = new AutoResetEvent(false);

			// -1 ms is the infinite period, so timers created or changed with it fire once and
			// must be rearmed by hand.
			noRepeat = new TimeSpan(0, 0, 0, 0, -1);

			//--------------------

			maintThreadCmd = EThreadCommand.Invalid;
			State = EThreadState.Stopped;
		}

		public void Start()
		{
			// Start may only be called while the thread is not already running.
			this.m_tracer.Assert(this.State != EThreadState.Started, "Thread is not started");

			//--------------------

			m_maintenanceThread = new Thread(this.MaintenanceThreadProc)
			{
				Name = "Maintenance",
				IsBackground = true
			};

			this.m_bMaintenanceThreadAborted = false; // do this before the thread is started!

			m_maintenanceThread.Start();

			//--------------------

			this.m_tracer.Trace("Starting maintenance thread");
			// On a first start State is still Stopped, so SendCommand returns without doing
			// anything; the next lines write the command and signal the thread directly.
			SendCommand(EThreadCommand.Start);
			this.maintThreadCmd = EThreadCommand.Start;

			//--------------------
			//// send first cmd, then wait for thread to create timers etc

			newCmdEvent.Set();

			// Waits with no timeout, so Start returns only after the thread has processed Start
			// and set threadStartedEvent.
			threadStartedEvent.WaitOne();
		}

		//-------------------------------

		public void Stop()
		{
			// Returns once the command is accepted or after one second; it does not wait for the
			// thread to exit.
			SendCommand(EThreadCommand.Stop);
		}

		//--------------------------------------------------

		private void CleanupTaskLog()
		{
			// For example, at 15:00 with a time of day of 03:00, the next run is tomorrow at
			// 03:00, a due time of 12 hours.
			var nextCleanupTime = DateTime.Now.Date.AddDays(1).Add(ConsoleConstants.TasksCleanupTimeOfDay);
			// Rearmed first, so the next run lands at TasksCleanupTimeOfDay tomorrow even if the
			// deletes below throw.
			tasksCleanupTimer.Change(nextCleanupTime.Subtract(DateTime.Now), this.noRepeat);

			var expiryTimeSpan = ServerConfig.Instance.TaskProcessor.TaskHistoryExpiry;
			// With expiry 7 days on the 10th, the cutoff is the 3rd at 00:00, and tasks that
			// finished on the 3rd or earlier match.
			var oldestAllowedTaskTime = DateTime.Today - expiryTimeSpan;
			var tasksToDelete = this.Host.TaskProcessor.GetTaskStatus()
										 .Where(status => status.Tense == ETaskTense.PAST
														  && status.ProcessFinishTime.Date <= oldestAllowedTaskTime)
										 .Select(status => status.Id);

			// The query is deferred, so GetTaskStatus is enumerated once for the count and again
			// by ToList.
			this.m_tracer.Trace($"Deleting {tasksToDelete.Count()} tasks because they are older than {oldestAllowedTaskTime}");
			DeleteTasks(tasksToDelete.ToList());

			//------------------------------------------
			// on a daily basis delete all tasks from calling aggent for previous day.
			//...........................

			DateTime nowDateTime = DateTime.Now;
			// This is a rolling 24-hour window, not a calendar day: at 10:00 only tasks that
			// finished before 10:00 yesterday qualify.
			DateTime previousDayDateTime = nowDateTime.AddDays(-1);
			List<TaskId> lstTasksToDelete = new List<TaskId>();

			foreach (TaskStatus taskstatus in this.Host.TaskProcessor.GetTaskStatus())
			{
				// Only past tasks count, and then only those flagged for the calling agent or
				// owned by a LoadinUser.
				if (taskstatus.Tense == ETaskTense.PAST && (((taskstatus.DisplayOptions & DisplayOption.CALLING_AGENT) == DisplayOption.CALLING_AGENT) || taskstatus.Owner is LoadinUser))
				{
					if (taskstatus.ProcessFinishTime < previousDayDateTime)
					{
						lstTasksToDelete.Add(taskstatus.Id);
					}
				}
			}
			DeleteTasks(lstTasksToDelete);
			//...........................
		}

		private void CleanupFutureTasks()
		{

			// Selects every task in the FUTURE tense; each one is still checked with
			// CanDeleteThisTask before deletion.
			var tasksToDelete = this.Host.TaskProcessor.GetTaskStatus()
											.Where(status => status.Tense == ETaskTense.FUTURE)
											.Select(status => status.Id);

			if (tasksToDelete.Any())
			{
				DeleteFutureTasks(tasksToDelete);
			}
		}

		private void DeleteFutureTasks(IEnumerable<TaskId> lstTasks)
		{
			// If the task processor is not a TaskProcessorBase, no future task is deleted.
			if (this.Host.TaskProcessor is TaskProcessorBase)
			{
				TaskProcessorBase objTaskProcessor = (this.Host.TaskProcessor as TaskProcessorBase);
				foreach (TaskId taskId in lstTasks)
				{
					if (objTaskProcessor.CanDeleteThisTask(taskId))
					{
						objTaskProcessor.DeleteTask(taskId);
					}
				}
			}
		}

		private void DeleteTasks(IEnumerable<TaskId> taskIds)
		{
			// Deletes without a CanDeleteThisTask check; an exception from one deletion skips the
			// rest of the list.
			foreach (var taskId in taskIds)
			{
				this.Host.TaskProcessor.DeleteTask(taskId);
			}
		}

		//--------------------------------------------------

		private void SendCommand(EThreadCommand command)
		{
			// accessing m_bMaintenanceThreadAborted out of SynchSect,
			// because thread may already have stopped

			if (!this.m_bMaintenanceThreadAborted
			 && (State == EThreadState.Started))
			{
				// The lock lets only one command at a time sit in maintThreadCmd until the thread
				// takes it.
				lock (m_maintThreadSendCmdSynchObject)
				{
					this.maintThreadCmd = command;

					newCmdEvent.Set();
					// Waits at most one second for the handshake and returns either way.
					cmdAcceptedEvent.WaitOne(1000, false);
				}
			}

		}

		//--------------------------------------------------

		private void OnTransitionTableExpired()
		{
			try
			{
				// A separate data store is opened and disposed on each call; the thread's own cdsa
				// is not used here.
				using (var consoleDataStoreAccess = ConsoleDataStoreAccess.CreateSpecialDataStore())
				{
					// Run at 00:00 on the 10th, this deletes transitions older than the 9th at
					// 00:00.
					DateTime transitionsDateCutoffTime = DateTime.Now.Date.AddDays(-1);

					this.m_tracer.Trace("Clearing workstation transitions older than " + transitionsDateCutoffTime);

					consoleDataStoreAccess.DeleteOldWorkstationTransitions(transitionsDateCutoffTime);
				}
			}
			catch (DataStoreException ex)
			{
				// Only database errors are caught; any other exception reaches the thread loop's
				// catch and is logged there.
				this.m_tracer.Warning("Database error while trying to clear workstation transitions table: " + ex.ORIGINALDESCRIPTION);
			}
		}

		//-------------------------------

		private DataStoreAccessHelper GetCDSA(DataStoreAccessHelper cdsa)
		{
			var returnCdsa = cdsa;

			// An existing helper is reused. A new one is created only when none exists, and a
			// DataStoreException yields null so that callers can retry later.
			if (returnCdsa == null)
			{
				try
				{
					m_tracer.Trace("about to create ConsoleDataStoreAccess()");

					returnCdsa = Host.CreateDataStoreAccessHelper(false);

					m_tracer.Trace("done creating ConsoleDataStoreAccess()");
				}
				catch (DataStoreException ex)
				{
					returnCdsa = null;
					m_tracer.Error("error in MaintenanceThreadProc(), creating new ConsoleDataStoreAccess threw exception", ex);
				}
			}
			return returnCdsa;
		}

		//--------------------------------------------------

		// PROBLEM
		// ConsoleDataStoreAccess is a COM object and can not be shared between threads.
		// When it gets execption it reset itself
		// when creating a new instance - we must make sure it is instantiated in the
		// same thread.

		private void MaintenanceThreadProc()
		{
			bool bThreadStarted = false;

			// is a started mode

			bool bContinue = true;

			//--------------------

			EThreadCommand thisCmd = EThreadCommand.Invalid;

			//--------------------

			DataStoreAccessHelper cdsa = null;


			m_tracer.Trace("MaintenanceThreadProc() started");

			try
			{
				TimeSpan firstTimeForEvents;

				//--------------------

				clearWorkstationTableTimer = new Timer((evt) => ((AutoResetEvent)evt).Set(), this.clearWorkstationTableEvent, TimeSpan.Zero, noRepeat);
				// The clearWorkstationTableTimer created just above has a due time of zero, so the
				// transitions clean-up runs as soon as the thread enters the loop, before Start is
				// handled.
				do
				{
					// The order of the array passed to WaitAny below sets the case numbers 0 to 5
					// of the switch.
					this.m_tracer.Trace("in MaintenanceThreadProc(), about to wait for an event");

					// wait for the event that caused us to wake up (cleanup alert, expiry log or new cmd to process)

					int I = WaitHandle.WaitAny(new WaitHandle[]{
						this.newCmdEvent,
						this.logCleanupEvent,
						this.tasksCleanupEvent,
						this.winSchedulerResyncEvent,
						this.clearWorkstationTableEvent,
						this.m_coreServerAnalyticsEvent,
					});

					try
					{
					// With no timeout given, WaitAny returns only the index of a signalled event.
					switch (I)
					{
						#region //---------------

						case 0:

							this.m_tracer.Trace("Got newCmdEvent in MaintenanceThreadProc()");

							//--------------------
							// read s parameter + report back to obj that wanted to proces s. he must
							// be waiting for my response.
							// note that SendCommand sends only 1 cmd at a time thanks to SynchSect

							thisCmd = maintThreadCmd;
							// The command is copied before cmdAcceptedEvent is set, so a later
							// SendCommand cannot overwrite it before it is handled.
							cmdAcceptedEvent.Set();

							//--------------------

							switch (thisCmd)
							{
								case EThreadCommand.Start:

									this.m_tracer.Assert(bThreadStarted == false, "!bThreadStarted");

									if (bThreadStarted == false)
									{
										// The data store helper is created on this thread, where
										// it is later used and disposed.
										cdsa = GetCDSA(cdsa);
										//...........................

										// start timer for cleaning up tasks and event logs
										firstTimeForEvents =
											new TimeSpan(0, 0, 60 - DateTime.Now.Second);

										//...........................

										this.m_tracer.Trace("about to create timers()");

										// The first run is aligned to the next whole minute: at
										// 12:00:45 the due time is 15 seconds, and at second 0 it
										// is 60 seconds.
										this.logCleanupTimer = new Timer((evt) => ((AutoResetEvent)evt).Set(),
																		 this.logCleanupEvent, firstTimeForEvents, noRepeat);

										this.tasksCleanupTimer = new Timer((evt) => ((AutoResetEvent)evt).Set(),
																		 this.tasksCleanupEvent, firstTimeForEvents, noRepeat);

										// Unlike the other timers, this one repeats on its own
										// with ResyncWinSchedulerPeriod and is never rearmed.
										this.winScheduleResyncTimer = new Timer((evt) => ((AutoResetEvent)evt).Set(),
																		 this.winSchedulerResyncEvent, firstTimeForEvents, ConsoleConstants.ResyncWinSchedulerPeriod);

										this.m_coreServerAnalyticsTimer = new Timer((evt) => ((AutoResetEvent)evt).Set(),
																		 this.m_coreServerAnalyticsEvent, firstTimeForEvents, noRepeat);
										//...........................
										// tell caller we are up

										this.threadStartedEvent.Set();

										//...........................
										// now - we are in the started mode

										this.m_bMaintenanceThreadAborted = false;

										// Marks the thread as started, which the timer cases check
										// before doing any work.
										bThreadStarted = true;

										//...........................

										State = EThreadState.Started;
									}

									break;

								case EThreadCommand.Stop:

									this.m_tracer.Trace("Got shutdown cmd in MaintenanceThreadProc(), stopping");

									this.m_tracer.Assert(bThreadStarted == true, "bThreadStarted");

									// Clearing bContinue ends the loop after this pass, and the
									// finally block then disposes cdsa.
									bContinue = false;

									//...........................

									State = EThreadState.Stopped;

									break;

								default:

									this.m_tracer.Error("got invalid cmd in MaintenanceThreadProc(), aborting");

									// Any command other than Start or Stop also ends the loop, the
									// same as Stop.
									bContinue = false;

									break;
							}

							break;

						#endregion

						//--------------------

						#region //---------------

						case 1:
							// Created lazily here too so a failed creation at Start is retried;
							// cdsa can still be null after this, and the deletion is then skipped
							// until the next event.
							cdsa = GetCDSA(cdsa);
							this.m_tracer.Trace("Got logCleanupEvent in MaintenanceThreadProc()");

							this.m_tracer.Assert(bThreadStarted == true, "bThreadStarted");

							this.m_tracer.Assert(cdsa != null, "null != consoleDataStoreAccess [1]");

							if (bThreadStarted == true)
							{
								var oldestAllowedDateTime =
										DateTime.Now.Date
										- ServerConfig.Instance.LogEventsExpiry;

								// Rearmed first, so a failed deletion is retried the next day.
								var nextCleanupTime = DateTime.Now.Date.AddDays(1).Add(ConsoleConstants.LogCleanupTimeOfDay);
								logCleanupTimer.Change(nextCleanupTime.Subtract(DateTime.Now), this.noRepeat);

								if (cdsa != null)
								{
									// DeleteOldHistory removes entries older than today's midnight
									// minus LogEventsExpiry.
									var numberOfItemsDeleted = cdsa.DeleteOldHistory(oldestAllowedDateTime);
									this.m_tracer.Trace(string.Format("Deleted {0} entries older than: {1}", numberOfItemsDeleted, oldestAllowedDateTime.ToString()));
								}
								//...........................
							}

							break;

						#endregion

						//--------------------

						#region //---------------

						case 2:

							this.m_tracer.Trace("Got tasksCleanupEvent in MaintenanceThreadProc()");

							this.m_tracer.Assert(bThreadStarted == true, "bThreadStarted");

							if (bThreadStarted == true)
							{
								CleanupTaskLog();
							}
							break;

						case 3:

							this.m_tracer.Trace("Got winSchedulerResyncEvent in MaintenanceThreadProc()");

							this.m_tracer.Assert(bThreadStarted == true, "bThreadStarted");

							if (bThreadStarted == true)
							{
								CleanupFutureTasks();
							}

							break;

						#endregion

						//--------------------
						case 4:
							// Rearms for the next midnight: at 22:30 the due time is 1 hour 30
							// minutes.
							var cleanupTransTime = DateTime.Now.Date.AddDays(1) - DateTime.Now;
							clearWorkstationTableTimer.Change(cleanupTransTime, noRepeat);
							// Unlike the other timer cases, this one does not check
							// bThreadStarted.
							OnTransitionTableExpired();
							break;

						#region //---------------

						case 5:

							this.m_tracer.Trace("Got m_coreServerAnalyticsEvent in MaintenanceThreadProc()");

							this.m_tracer.Assert(bThreadStarted == true, "bThreadStarted");

							if (bThreadStarted == true)
							{
								// Rearmed first, whether or not a send happens or fails, so the
								// check runs once a day.
								var nextCleanupTime = DateTime.Now.Date.AddDays(1).Add(ConsoleConstants.SendCoreAnalyticsTimeOfDay);
								this.m_coreServerAnalyticsTimer.Change(nextCleanupTime.Subtract(DateTime.Now), this.noRepeat);

								// only send if the difference is more than defined days i.e. on next day
								if ((DateTime.Now.Date - ServerConfig.Instance.LogCoreAnalytics.Date).TotalDays > ServerConfig.Instance.MaxNoOfDaysToSendCoreAnalytics)
								{
									// If the last send was on the 1st, today is the 4th and the
									// maximum is 2 days, the difference is 3, which is more than
									// 2, so a send is tried.
									var coreServerAnalyticsObject = new CoreServerAnalytics(m_tracer, Host);
									if (coreServerAnalyticsObject.SendCoreAnalytics() == true)
									{
										// Only a successful send stores today's date and saves the
										// configuration, so a failed send is tried again on the
										// next daily check.
										m_tracer.Trace("***### In MaintenanceThread, Successfully sent core server analytics.");

										// set config value 
										ServerConfig.Instance.LogCoreAnalytics = DateTime.Now.Date;

										// save config
										ServerConfig.Save();
									}
									else
									{
										m_tracer.Trace("***### In MaintenanceThread, failed to send core server analytics.");
									}
								}
							}
							break;

						#endregion

						//--------------------

						#region //---------------

						case WaitHandle.WaitTimeout:

							// will actually never get here, useful to set breakpoint here
							// for debugging

							this.m_tracer.Trace("Got WaitHandle.WaitTimeout in MaintenanceThreadProc()");

							// WaitAny is called with no timeout, so this case is not reached.
							this.m_tracer.Error("in MaintenanceThreadProc: timer died");

							break;

						#endregion

						//--------------------

						#region //---------------

						default:

							this.m_tracer.Trace($"Got unexpected event in MaintenanceThreadProc(). Event code: {I}");

							break;

							#endregion
					}
					}
					catch (Exception ex) when (!(ex is ThreadAbortException))
					{
						// Errors from a single event are logged and the loop keeps waiting.
						// ThreadAbortException is let through to the outer handler.
						this.m_tracer.Error("got exception in MaintenanceThreadProc(), continuing", ex);
					}
				} while (bContinue);
			}
			catch (ThreadAbortException)
			{
				// Setting this flag makes SendCommand return at once instead of waiting for a
				// thread that has gone.
				this.m_bMaintenanceThreadAborted = true;
			}
			catch (Exception ex)
			{
				this.m_tracer.Error("got exception in MaintenanceThreadProc(), aborting", ex);
			}
			finally
			{
				// Disposed on the same thread that created it, whether the loop ends by Stop, by
				// abort or by an error.
				cdsa?.Dispose();
			}
		}

		//--------------------------------------------------
	}
}
