/*
 * Holds the task processor's defaults: thread limits, CPU monitoring, retry delays, persistence
 * and expiry periods. The three-argument TimeSpan constructors read as hours, minutes, seconds,
 * while the four-argument one puts days first.
 */
using System;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Threads, timeouts and retries of the task processor.
    /// </summary>
    public class TaskProcessorConfig : ServerConfigXmlBase
    {
        public TaskProcessorConfig()
        {
            // Both thread limits start at 200, so the per-task limit is no lower than the overall
            // one.
            MaxThreads = 200;
            MaxThreadsPerTask = 200;
            MaxSimultWakeupTaskThreads = 50;
            EnableCpuMonitoring = false;
            // Only a percentage. Monitoring starts switched off, two lines above.
            MaxAllowedCpuUsagePercent = 90;
            CpuUpdateFrequency = new TimeSpan(0, 0, 5);
            // The initial delay is 30 seconds and the maximum is 30 minutes, sixty times longer.
            InitialNonResponseDelay = new TimeSpan(0, 0, 30);
            MaxNonResponseDelay = new TimeSpan(0, 30, 0);
            MaxRetriesForAgentNotFoundError = 3;
            PersistenceInterval = new TimeSpan(0, 1, 0);
            // Comes from a shared constant, not a literal like the other settings.
            ScheduledTaskActivationWindow = ServerConstants.DefaultScheduledTaskActivationTimeWindow;
            // TimeSpan(days, hours, minutes, seconds): 30 days. With three arguments the same
            // numbers would mean 30 hours.
            TaskHistoryExpiry = new TimeSpan(30, 0, 0, 0);
            TaskStatusUpdatePeriod = new TimeSpan(0, 0, 5);
            TaskThreadWaitTimeout = new TimeSpan(0, 0, 1);
            // Five minutes.
            UpdateWorkstationOnlineTimeout = new TimeSpan(0, 5, 0);
        }

        public int MaxThreads { get; set; }
        public int MaxThreadsPerTask { get; set; }
        public int MaxSimultWakeupTaskThreads { get; set; }
        public bool EnableCpuMonitoring { get; set; }
        public int MaxAllowedCpuUsagePercent { get; set; }
        public TimeSpan CpuUpdateFrequency { get; set; }
        public TimeSpan InitialNonResponseDelay { get; set; }
        public TimeSpan MaxNonResponseDelay { get; set; }
        public int MaxRetriesForAgentNotFoundError { get; set; }
        public TimeSpan PersistenceInterval { get; set; }
        public TimeSpan ScheduledTaskActivationWindow { get; set; }
        public TimeSpan TaskHistoryExpiry { get; set; }
        public TimeSpan TaskStatusUpdatePeriod { get; set; }
        public TimeSpan TaskThreadWaitTimeout { get; set; }
        public TimeSpan UpdateWorkstationOnlineTimeout { get; set; }
    }
}
