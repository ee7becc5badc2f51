using System;
using System.Collections.Generic;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Runs a task's action on one workstation: the action processor of the task's action works on its
    /// own thread with the workstation's connection info, and when it is done (or the behaviour's action
    /// time-out passes first) the entry is Finished and the task's wait handle is set. Built with a
    /// precondition result, it runs nothing and is finished at once with that result.
    /// </summary>
    internal class WorkstationTaskThread : IDisposable
    {
        /// <summary>
        /// The result of a workstation whose action threw.
        /// </summary>
        [Serializable]
        internal class ExceptionResult : TaskManagerActionResult
        {
            public ExceptionResult()
                : base(ETaskManagerActionFailureCode.internalError)
            {
            }
        }

        // The core status items the server keeps of how to reach a workstation.
        static readonly StatusItemId MachineName = CoreItem("MachineName");
        static readonly StatusItemId IpAdapters = CoreItem("IpAdapters");
        static readonly StatusItemId WksPortNo = CoreItem("WksPortNo");
        static readonly StatusItemId AgentVersion = CoreItem("Version");

        private static Tracing Tracer = new Tracing("CoreServer", "WorkstationTaskThread");

        private AutoResetEvent m_taskWaitHandle;
        private TaskProcessorBase m_taskProcessor;
        private RegisteredWaitHandle m_doneWait;
        private Thread m_thread;
        private bool m_disposed;

        public TaskId TaskId { get; private set; }
        public ActionThreadState ThreadProcInfo { get; private set; }
        public bool Finished { get; private set; }
        public bool ThreadExpiredError { get; private set; }
        public TimeSpan TaskExpiryTime { get; private set; }

        public WorkstationTaskThread(AutoResetEvent waitHandle, TaskProcessorBase taskProcessor, Task task, WorkstationId workstation)
            : this(waitHandle, taskProcessor, task, workstation, null)
        {
        }

        public WorkstationTaskThread(AutoResetEvent waitHandle, TaskProcessorBase taskProcessor, Task task, WorkstationId workstation, TaskActionResult preconditionResult)
        {
            m_taskWaitHandle = waitHandle;
            m_taskProcessor = taskProcessor;
            TaskId = task.Id;
            TaskExpiryTime = task.Behaviour.ActionTimeoutTime > TimeSpan.Zero ? task.Behaviour.ActionTimeoutTime : Timeout.InfiniteTimeSpan;

            if (preconditionResult != null)
            {
                ThreadProcInfo = new ActionThreadState(workstation, task.Configuration, null, new AutoResetEvent(false));
                ThreadProcInfo.ThreadProcResult = preconditionResult;
                Finished = true;
                taskProcessor.ThreadManager.RegisterThread(this);
                waitHandle.Set();
                return;
            }

            ThreadProcInfo = new ActionThreadState(workstation, task.Configuration, taskProcessor.CreateDataStoreAccessHelper(false), new AutoResetEvent(false));
            taskProcessor.ThreadManager.RegisterThread(this);
            m_doneWait = ThreadPool.RegisterWaitForSingleObject(ThreadProcInfo.ThreadDoneEvent, OnActionDone, null, TaskExpiryTime, true);
            m_thread = new Thread(Run);
            m_thread.IsBackground = true;
            m_thread.Start(task);
        }

        private void Run(object taskObject)
        {
            Task task = (Task)taskObject;
            WorkstationId workstation = ThreadProcInfo.WorkstationId;
            try
            {
                ThreadProcInfo.ConnectionInfo = GetConnectionInfo(workstation);
                ActionProcessor processor = m_taskProcessor.GetActionProcessor(task.Configuration.ActionId);
                Tracer.Trace(string.Format("{0}: running {1} on workstation {2}", TaskId, task.Configuration.ActionId, workstation));
                processor.ProcessActionThreadProc(ThreadProcInfo);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Tracer.Error(e, string.Format("{0}: the action failed on workstation {1}", TaskId, workstation));
                ThreadProcInfo.Done(new ExceptionResult());
            }
        }

        /// <summary>
        /// The connection info of a workstation, from its core status.
        /// </summary>
        private ConnectionInfo GetConnectionInfo(WorkstationId workstation)
        {
            var status = m_taskProcessor.StatusProvider.GetStatus(new List<WorkstationId>() { workstation }, new List<StatusItemId>() { MachineName, IpAdapters, WksPortNo, AgentVersion });
            ConnectionInfo info = new ConnectionInfo();
            info.WorkstationName = status.SafeGet(workstation, MachineName, (string)null);
            info.SetAllIpAdaptersFromString(status.SafeGet(workstation, IpAdapters, (string)null));
            info.WksPortNo = status.SafeGet(workstation, WksPortNo, 0);
            info.CoreAgentVersion = status.SafeGet(workstation, AgentVersion, (string)null);
            return info;
        }

        private void OnActionDone(object state, bool timedOut)
        {
            if (timedOut)
            {
                ThreadProcInfo.abortFlag = true;
                ThreadProcInfo.ThreadProcResult = new TaskManagerActionResult(ETaskManagerActionFailureCode.wksThreadNotResponding);
                ThreadExpiredError = true;
            }
            // Under the lock, so that a Dispose (which the task may start as soon as it sees Finished)
            // unregisters the thread after it is registered as finished.
            lock (this)
            {
                if (m_disposed)
                {
                    return;
                }
                Finished = true;
                m_taskProcessor.ThreadManager.RegisterThread(this);
            }
            m_taskWaitHandle.Set();
        }

        /// <summary>
        /// Asks the action processor to stop (it watches abortFlag).
        /// </summary>
        public void Cancel()
        {
            ThreadProcInfo.abortFlag = true;
        }

        public void Dispose()
        {
            lock (this)
            {
                if (m_disposed)
                {
                    return;
                }
                m_disposed = true;
            }
            if (m_doneWait != null)
            {
                m_doneWait.Unregister(null);
            }
            m_taskProcessor.ThreadManager.UnregisterThread(this);
            if (ThreadProcInfo.DataStoreAccessHelper != null)
            {
                ThreadProcInfo.DataStoreAccessHelper.Dispose();
            }
        }

        static StatusItemId CoreItem(string id)
        {
            return new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, id, true);
        }
    }
}
