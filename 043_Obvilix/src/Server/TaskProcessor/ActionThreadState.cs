/*
 * Holds the per-workstation state handed to an action thread: its parameters, channels, connection
 * info, abort flag and final result. The workstation id and data-store helper are fixed at
 * construction. Done stores the result and then signals the shared AutoResetEvent, so a waiting
 * thread reads ThreadProcResult only after it has been set.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Threading;

namespace Obvilix.Server.TaskProcessor
{
    public class ActionThreadState : ActionThreadProcInfo
    {
        private WorkstationId m_Id;
        private AutoResetEvent m_threadDoneEvent;
        private DataStoreAccessHelper m_dataStoreAccess;

        public override WorkstationId WorkstationId
        {
            get
            {
                return m_Id;
            }

            set
            {
                // The workstation id is fixed by the constructor; any attempt to change it throws.
                throw new InvalidOperationException();
            }
        }

        public override TaskActionParams TaskActionParams { get; set; }

        public override TaskActionResult ThreadProcResult { get; set; }

        public override ConnectionInfo ConnectionInfo { get; set; }

        public override IWorkstationChannel SecureChannel { get; set; }

        public override IWorkstationChannel UnsecureChannel { get; set; }

        public override bool abortFlag { get; set; }

        public override AutoResetEvent ThreadDoneEvent
        {
            get
            {
                return m_threadDoneEvent;
            }
        }

        public override DataStoreAccessHelper DataStoreAccessHelper
        {
            get
            {
                return m_dataStoreAccess;
            }
        }

        public override bool IsManagedWks { get; set; }

        public ActionThreadState(WorkstationId wksId, TaskActionParams taskActionParams, DataStoreAccessHelper dataStoreAccess, AutoResetEvent are)
        {
            m_Id = wksId;
            TaskActionParams = taskActionParams;
            m_dataStoreAccess = dataStoreAccess;
            m_threadDoneEvent = are;
            ConnectionInfo = null;
            ThreadProcResult = null;
            abortFlag = false;
            IsManagedWks = false;
        }

        /// <summary>
        /// Progress entries are discarded; this state object keeps only the final result.
        /// </summary>
        public override void ReportProgress(TaskActionLogEntry entry)
        {
        }

        public override void Done(TaskActionResult result)
        {
            // The result is stored before the event is set so the woken waiter never sees a stale
            // value.
            ThreadProcResult = result;
            try
            {
                m_threadDoneEvent.Set();
            }
            catch (ObjectDisposedException) { }
        }
    };
}
