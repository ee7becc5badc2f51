/*
 * Holds the list of triggers for one task and answers schedule questions by scanning them while
 * locked on the list itself. The static pair SerializeToFile and DeserializeFromFile saves and
 * restores a whole map of task ids to schedules with BinaryFormatter. Both log the failures they
 * catch through Tracing rather than passing them to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public class TaskSchedule : List<Trigger>
    {
        /// <summary>
        /// True if it is a recurrent task.
        /// </summary>
        public bool Recurrent
        {
            // True as soon as one trigger is recurrent; an empty schedule gives false.
            get
            {
                var recurrent = false;

                // Locking on the list instance keeps this scan from overlapping other code that
                // locks on the same object.
                lock (this)
                {
                    foreach (Trigger trigger in this)
                    {
                        if (trigger.Recurrent)
                        {
                            recurrent = true;
                            break;
                        }
                    }
                }
                return recurrent;
            }
        }

        /// <summary>
        /// Returns the minimum recurrence interval. This property returns TimeSpan.MaxValue if no trigger is recurrent.
        /// </summary>
        public virtual TimeSpan MinimumRecurrenceInterval
        {
            get
            {
                var minimumRecurrenceInterval = TimeSpan.MaxValue;

                lock (this)
                {
                    foreach (Trigger trigger in this)
                    {
                        // Only recurrent triggers count. With triggers whose minimum intervals are
                        // 2 days and 7 days, the result is 2 days.
                        if (trigger.Recurrent && trigger.MinimumRecurrenceInterval < minimumRecurrenceInterval)
                        {
                            minimumRecurrenceInterval = trigger.MinimumRecurrenceInterval;
                        }
                    }
                }

                return minimumRecurrenceInterval;
            }
        }

        /// <summary>
        /// Only derived types and code in this assembly can create a schedule.
        /// </summary>
        protected internal TaskSchedule()
        { }

        /// <summary>
        /// Returns the next run time of the enabled triggers.
        /// </summary>
        /// <param name="dateTime">Returns the next run time.</param>
        public virtual bool GetNextRunTime(out DateTime dateTime)
        {
            // Picks the earliest time among enabled triggers that report one; for next times of
            // 10:00 and 09:00 the result is 09:00 and true. Triggers that are disabled, return
            // false, or report exactly DateTime.MaxValue are skipped. With none left, the out
            // value stays DateTime.MaxValue and false is returned.
            bool triggerFound = false;
            dateTime = DateTime.MaxValue;

            lock (this)
            {
                foreach (Trigger trigger in this)
                {
                    if (trigger.Enabled && trigger.GetNextRunTime(out var nextRunTime) && nextRunTime < dateTime)
                    {
                        dateTime = nextRunTime;
                        triggerFound = true;
                    }
                }
            }

            return triggerFound;
        }

        /// <summary>
        /// Serializes the specified schedules map to a file. The file will be overwritten if it already exists.
        /// </summary>
        public static void SerializeToFile(Dictionary<TaskId, TaskSchedule> taskToSchedulesMap, string fileName)
        {
            bool lockAcquired = false;

            var trace = new Tracing("CoreConsole", nameof(TaskSchedule));

            try
            {
                // Waits up to 3000 ms for the map's monitor. If that times out, serialization
                // still goes ahead without the lock, and the finally block exits only when the
                // lock was taken, since exiting an unowned monitor throws.
                lockAcquired = Monitor.TryEnter(taskToSchedulesMap, 3000);

                // The map is serialized into memory first and the file is overwritten only when
                // that succeeds, so a failed serialization leaves an existing file untouched.
                using (var stream = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    try
                    {
                        formatter.Serialize(stream, taskToSchedulesMap);
                        // I/O errors from the write are not SerializationException, so they reach
                        // the outer handlers and are logged as errors instead of warnings.
                        File.WriteAllBytes(fileName, stream.ToArray());
                    }
                    catch (SerializationException sException)
                    {
                        trace.Warning($@"Can't write to persistent state file: '{fileName}'. SerializationException message: {sException.Message}");
                    }
                    finally
                    {
                        stream.Close();
                    }
                }
            }
            catch (UnauthorizedAccessException uaException)
            {
                trace.Error("Failed to save state.", uaException);
            }
            catch (Exception X)
            {
                trace.Error("Failed to save state.", X);
            }
            finally
            {
                if (lockAcquired)
                {
                    Monitor.Exit(taskToSchedulesMap);
                }
            }
        }

        /// <summary>
        /// Deserializes the specified schedules map from a file. The file is deleted if it is corrupted.
        /// </summary>
        public static Dictionary<TaskId, TaskSchedule> DeserializeFromFile(string fileName)
        {
            var trace = new Tracing("CoreConsole", nameof(TaskSchedule));

            // Stays null when the file is missing, unreadable or corrupt, so callers must handle a
            // null map.
            Dictionary<TaskId, TaskSchedule> taskToSchedulesMap = null;
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                using (Stream stream = File.Open(fileName, FileMode.Open))
                {
                    taskToSchedulesMap = (Dictionary<TaskId, TaskSchedule>)formatter.Deserialize(stream);
                    stream.Close();
                }
            }
            catch (FileNotFoundException fException)
            {
                trace.Warning($@"Error while loading data from the persistent storage. {fException.Message}");
            }
            catch (IOException iException)
            {
                trace.Warning($@"Error while loading data from the persistent storage. {iException.Message}");
            }
            catch (SerializationException sException)
            {
                trace.Warning($@"Deleting corrupted persistent state file: '{fileName}'. SerializationException message: {sException.Message}");
                // A file that fails to deserialize is removed so the next load starts empty. An
                // exception from File.Delete itself, or any uncaught one such as a failed cast,
                // reaches the caller.
                File.Delete(fileName);
            }

            return taskToSchedulesMap;
        }
    }
}
