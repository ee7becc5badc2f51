/*
 * Decides whether another workstation thread may be started for a task, and tracks the threads
 * that are running or have finished. CanCreateThread refuses in three cases: the process CPU usage
 * sampled by the nested CpuMonitor is above the configured limit, the global or per-task thread
 * limit is reached, or the workstation already has a registered thread. RegisterThread and
 * UnregisterThread keep at most one entry per task and workstation pair across the active and
 * finished lists, both under the ActiveThreads lock. When monitoring is enabled in the
 * configuration, CpuMonitor runs its own thread that polls WMI raw performance data for this
 * process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using System.Management;

namespace Obvilix.Server.TaskProcessor
{
    internal class TaskProcessThreadManager
    {
        private Tracing Tracer { get; set; }
        private delegate void ThreadFreeDelegate();
        /// <summary>
        /// Holds the HandleThreadFree handlers of started task processes; TaskStarted attaches them
        /// and TaskFinished detaches them.
        /// </summary>
        private ThreadFreeDelegate OnThreadFree;
        private CpuMonitor m_CpuMonitor;

        private List<WorkstationTaskThread> ActiveThreads { get; set; }
        private List<WorkstationTaskThread> FinishedThreads { get; set; }

        public TaskProcessThreadManager()
        {
            Tracer = new Tracing("CoreServer", "ThreadManager");
            ActiveThreads = new List<WorkstationTaskThread>();
            FinishedThreads = new List<WorkstationTaskThread>();
            m_CpuMonitor = new CpuMonitor();
            // With monitoring disabled no sampling thread runs and CpuUsage stays at 0, so the CPU
            // check in CanCreateThread does not refuse for a non-negative limit.
            if (ServerConfig.Instance.TaskProcessor.EnableCpuMonitoring)
            {
                m_CpuMonitor.StartCpuMonitor();
            }
        }

        public void Shutdown()
        {
            m_CpuMonitor.StopCpuMonitor();
        }

        public void TaskStarted(TaskProcess process)
        {
            // Removing first keeps the handler attached once even if TaskStarted runs twice for
            // the same process; removing a handler that is not attached does nothing.
            OnThreadFree -= process.HandleThreadFree;
            OnThreadFree += process.HandleThreadFree;
        }

        public void TaskFinished(TaskProcess process)
        {
            OnThreadFree -= process.HandleThreadFree;
        }

        public bool CanCreateThread(TaskProcess process, WorkstationId workstation)
        {
            float usage = m_CpuMonitor.CpuUsage;
            int max = ServerConfig.Instance.TaskProcessor.MaxAllowedCpuUsagePercent;
            // Only usage strictly above the limit refuses: with a limit of 80, a usage of 80.0
            // passes and 80.5 fails.
            if (usage > max)
            {
                Tracer.Trace(string.Format("CanCreateThread: returned false due to: CPU Usage at {0}%.", usage));
                return false;
            }

            int taskSpecificCount = 0;
            lock (ActiveThreads)
            {
                TaskId task = process.Task.Id;
                taskSpecificCount = ActiveThreads.Where(t => t.TaskId == task).Count();
            }

            // Both limits must have room. For example, with MaxThreads 10 and process.MaxThreads
            // 2, nine active threads of which two belong to this task give false.
            bool result = ActiveThreads.Count < ServerConfig.Instance.TaskProcessor.MaxThreads &&
                taskSpecificCount < process.MaxThreads;

            // Check if a thread is already running on that computer
            bool alreadyExecuting = false;
            
            // This check runs only when the limits already allow a thread, and tasks whose
            // behaviour sets SkipWorkstationQueue skip it. GetTaskThread also looks at finished
            // threads, so a workstation counts as occupied until its entry is cleared by a new
            // registration or by UnregisterThread.
            if (result && (GetTaskThread(workstation)) != null && !process.Task.Behaviour.SkipWorkstationQueue)
            {
                alreadyExecuting = true;
                Tracer.Trace(string.Format("{0}: Already executing on workstation: {1}.", process.Task.Id, workstation));                
            }

            return (result && !alreadyExecuting);
        }

        public void UnregisterThread(WorkstationTaskThread processor)
        {
            lock (ActiveThreads)
            {
                ClearThreads(processor.TaskId, processor.ThreadProcInfo.WorkstationId);
            }
        }

        public void RegisterThread(WorkstationTaskThread processor)
        {
            lock (ActiveThreads)
            {
                // Clearing first replaces any earlier entry for the same task and workstation. A
                // thread that registers again after finishing therefore moves from the active list
                // to the finished list instead of appearing in both.
                ClearThreads(processor.TaskId, processor.ThreadProcInfo.WorkstationId);
                if (processor.Finished == true)
                {
                    FinishedThreads.Add(processor);
                }
                else
                {
                    ActiveThreads.Add(processor);
                }
            }
        }

        /// <summary>
        /// Callers hold the ActiveThreads lock, which also guards FinishedThreads.
        /// </summary>
        private void ClearThreads(TaskId task, WorkstationId workstation)
        {
            ActiveThreads.RemoveAll(e => e.TaskId == task && e.ThreadProcInfo.WorkstationId == workstation);
            FinishedThreads.RemoveAll(e => e.TaskId == task && e.ThreadProcInfo.WorkstationId == workstation);
        }

        private WorkstationTaskThread GetTaskThread(WorkstationId workstation)
        {
            lock (ActiveThreads)
            {
                IEnumerable<WorkstationTaskThread> threads =
                    ActiveThreads.Where(thread => thread.ThreadProcInfo.WorkstationId == workstation);

                IEnumerable<WorkstationTaskThread> finished =
                    FinishedThreads.Where(thread => thread.ThreadProcInfo.WorkstationId == workstation);

                // Union yields active matches before finished ones, so an active thread is
                // returned first; null means the workstation has no entry for any task.
                return threads.Union(finished).FirstOrDefault();
            }
        }

        internal class CpuMonitor
        {
            private Thread m_CpuUsageThread;
            public TimeSpan CpuUpdateFrequency
            {
                get;
                set;
            }

            public float CpuUsage
            {
                get; private set;
            }

            bool m_MonitorCpuUsage;
            object m_SyncLock = new object();

            public CpuMonitor()
            {
                CpuUpdateFrequency = ServerConfig.Instance.TaskProcessor.CpuUpdateFrequency;
            }

            public void StartCpuMonitor()
            {
                lock (m_SyncLock)
                {
                    m_MonitorCpuUsage = true;
                }
                m_CpuUsageThread = new Thread(CpuMonitorThread);
                m_CpuUsageThread.Start();

            }

            public void StopCpuMonitor()
            {
                lock (m_SyncLock)
                {
                    m_MonitorCpuUsage = false;
                }
            }

            /// <summary>
            /// Runs until StopCpuMonitor clears the flag. The core count turns the per-core figure
            /// into a share of the whole machine: with 4 cores the factor is 100 / 4 = 25.
            /// </summary>
            private void CpuMonitorThread()
            {
                float cpuCorrectionFactor = 100.0f;
                uint totalCores = 0;

                using (ManagementObjectSearcher numCoreSearch = new ManagementObjectSearcher(new ObjectQuery("SELECT NumberOfCores FROM Win32_Processor")))
                {
                    foreach (ManagementObject obj in numCoreSearch.Get())
                    {
                        // A missing core count is taken as one core; if no processor rows come
                        // back at all, the factor stays 100.
                        uint numCores = (uint)(obj["NumberOfCores"] ?? 1u);
                        totalCores += numCores;
                    }
                }
                if (totalCores > 0)
                {
                    cpuCorrectionFactor /= totalCores;
                }

                int processId = Process.GetCurrentProcess().Id;

                ObjectQuery query = new ObjectQuery("SELECT IDProcess,PercentProcessorTime,Timestamp_Sys100NS FROM Win32_PerfRawData_PerfProc_Process WHERE IDProcess= " + processId);

                ulong lastProcTime = 0;
                ulong lastTimeStamp = 0;

                // This first sample only sets the baseline; usage is computed from the differences
                // between later samples.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        lastProcTime = (ulong)(obj["PercentProcessorTime"] ?? 0UL);
                        lastTimeStamp = (ulong)(obj["Timestamp_Sys100NS"] ?? 0UL);
                    }
                }

                Tracing tracer = new Tracing("DeleteMe", "CpuMonitor");

                while (m_MonitorCpuUsage)
                {
                    lock (m_SyncLock)
                    {
                        // StopCpuMonitor takes this lock, so it returns only after the current
                        // sleep ends; the loop then takes one more sample before it sees the
                        // cleared flag.
                        Thread.Sleep(CpuUpdateFrequency);
                    }

                    ulong diffTime = 0;
                    ulong diffTimeStamp = 0;

                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                    {
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            ulong procTime = (ulong)(obj["PercentProcessorTime"] ?? 0UL);
                            ulong timeStamp = (ulong)(obj["Timestamp_Sys100NS"] ?? 0UL);
                            // PercentProcessorTime and Timestamp_Sys100NS are both raw counters in
                            // 100-nanosecond units, so their differences give processor time used
                            // per unit of elapsed time.
                            diffTime = procTime - lastProcTime;
                            diffTimeStamp = timeStamp - lastTimeStamp;
                            lastProcTime = procTime;
                            lastTimeStamp = timeStamp;
                        }
                    }

                    // With no row or no elapsed time, the previous CpuUsage is kept. Example on 4
                    // cores: 20,000,000 units of processor time over 10,000,000 elapsed units
                    // gives 25 * 2 = 50%.
                    if (diffTimeStamp > 0)
                    {
                        CpuUsage = cpuCorrectionFactor * ((float)diffTime / (diffTimeStamp));
                        tracer.Trace("::==>> Cpu usage: " + CpuUsage.ToString() + "%");
                    }
                }
            }
        }

    }
}
