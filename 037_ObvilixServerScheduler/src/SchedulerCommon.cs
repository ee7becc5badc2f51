using System;
using System.IO;

namespace Obvilix.Server.Scheduler
{
    internal static class SchedulerCommon
    {
        /// <summary>
        /// Schedules are kept in "Obvilix Scheduler" under the product's folder in the common
        /// application data, the folder UninstallCleanup removes; it is created when missing.
        /// </summary>
        internal static string PersistedSchedulesFilePath(string fileName)
        {
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obvilix", "Obvilix Scheduler");
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            return Path.Combine(directory, fileName);
        }
    }
}
