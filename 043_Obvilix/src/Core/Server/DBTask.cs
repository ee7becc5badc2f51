/*
 * Rebuilds a legacy Task from one stored task row: the column properties hold the raw values, and
 * ConvertToLegacyTask turns them into an ActionBehaviour, an owner User and, for scheduled rows, a
 * TaskSchedule taken from the core scheduler. Three attribute columns are written into non-public
 * fields of ActionBehaviour through reflection. TaskActionParams and TaskWorkstations must be
 * filled in by the caller before conversion, since they are passed straight to the task factory.
 * Any failure during conversion is traced and turns into a null result instead of an exception.
 */
using Obvilix.Server.TaskProcessor;
using System;
using System.Reflection;
using Obvilix.Common.Loadins;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System.Diagnostics.CodeAnalysis;

namespace Obvilix.Core.Server
{
    public class DBTask
    {
        #region Table Columns
        /// <summary>
        /// The trailing numbers are column positions in the row this object maps; they skip some
        /// values, so new columns must not assume a dense sequence.
        /// </summary>
        public int Id { get; set; }                             // 0
        public TaskId TaskGuid { get; set; }                    // 1
        public int TaskActionInfoId { get; set; }               // 2
        public string Owner { get; set; }                       // 3
        public ETaskTense Tense { get; set; }                   // 4
        public DateTime TaskCreationTime { get; set; }          // 5
        public DateTime TaskProcessStartTime { get; set; }      // 6
        public DateTime TaskProcessFinishTime { get; set; }     // 8
        public EDisplayOptions DisplayOptions { get; set; }     // 9
        public string TaskActionData { get; set; }              // 10
        public string Name { get; set; }                        // 13
        public string GroupName { get; set; }                   // 14
        public int BehaviourRetryTime { get; set; }             // 15
        public int BehaviourTimeLimit { get; set; }             // 16
        public int BehaviourParallelWorkstations { get; set; }  // 17
        public int BehaviourAttributes { get; set; }            // 18
        public int ProcessingAttributes { get; set; }           // 19
        public bool IsScheduled { get; set; }                   // 20
        public string ActionId { get; set; }                    // 21
        public string ProductId { get; set; }                   // 22
        public int EditableAttributes { get; set; }             // 23
        public int VisibleAttributes { get; set; }              // 24
        #endregion

        #region Task Internal Data
        public TaskActionParams TaskActionParams { get; set; }
        public TaskWorkstations TaskWorkstations { get; set; }
        private ActionBehaviour TaskActionBehaviour { get; set; }
        #endregion

        #region Private Helper Methods
        /// <summary>
        /// Extract the user-task owner.  Need to find the loadin, requiring the loadin manager.
        /// </summary>
        private User GetUser(LoadinManagerServer loadinManager)
        {
            User owner = null;
            try
            {
                // Owner is first read as a GUID product id; a null or non-GUID value throws here
                // and lands in the fallback below.
                var productId = new ProductId(new Guid(this.Owner));
                Loadin loadin = loadinManager.FindLoadin(productId);

                // Reaching this line means the owner resolved to a loadin, so the task is owned by
                // that product and not by a named user.
                owner = new LoadinUser(loadin.ProductInfo);
            }
            catch (Exception)
            {
            }
            finally
            {
                // The fallback runs in finally, so the method returns a plain User wrapping the
                // raw Owner string whenever the GUID parse, the lookup or the LoadinUser
                // construction fails.
                if( owner == null)
                {
                    owner = new User(this.Owner);
                }
            }

            return owner;
        }
        #endregion

        #region Convert to Legacy Task

        /// <summary>
        /// Convert in-memory DBTask to legacy Task.  Returns null if the conversion fails.
        /// </summary>
        public Task ConvertToLegacyTask(TaskProcessorBase taskProcessorBase)
        {
            Task newTask = null;
            try
            {
                ActionBehaviour taskActionBehaviour = new ActionBehaviour();
                // The behaviour columns hold whole seconds; for example, BehaviourRetryTime 90
                // becomes a TimeSpan of 1 minute 30 seconds.
                taskActionBehaviour.ActiveTime = new TimeSpan(0, 0, this.BehaviourRetryTime);
                taskActionBehaviour.ActionTimeoutTime = new TimeSpan(0, 0, this.BehaviourTimeLimit);
                taskActionBehaviour.RecommendedParallelWorkstations = this.BehaviourParallelWorkstations;

                // Use Reflection to set the values of the internal variables
                ReflectionSetPrivateField<ActionBehaviour>(taskActionBehaviour, "m_attributes", this.BehaviourAttributes);
                // Each of these calls throws InvalidOperationException if ActionBehaviour has no
                // such field, which the catch below turns into a null task.
                ReflectionSetPrivateField<ActionBehaviour>(taskActionBehaviour, "m_editableAttributes", this.EditableAttributes);
                ReflectionSetPrivateField<ActionBehaviour>(taskActionBehaviour, "m_visibleAttributes", this.VisibleAttributes);

                TaskFactoryBase factory = new TaskFactoryBase();
                // GetUser runs as an argument here, so the loadin lookup happens inside the try
                // and its own errors are already absorbed into the User fallback.
                newTask = factory.CreateTask(this.TaskActionParams, this.TaskWorkstations, this.Tense,
                   taskActionBehaviour, this.GetUser(taskProcessorBase.LoadinManager));

                // Id and the timestamps are copied after creation, overwriting whatever the
                // factory assigned, so the legacy task keeps the stored identity and history.
                newTask.Id = this.TaskGuid;
                newTask.DisplayOptions = this.DisplayOptions;

                newTask.TaskCreationTime = this.TaskCreationTime;
                newTask.TaskProcessStartTime = this.TaskProcessStartTime;
                newTask.TaskProcessFinishTime = this.TaskProcessFinishTime;

                // Check for a defined schedule
                if (this.IsScheduled)
                {
                    // Schedule starts cleared; if the scheduler has no event definition for this
                    // task id, the task stays unscheduled even though IsScheduled is true.
                    newTask.Schedule = null;
                    Obvilix.Server.Scheduler.EventDefinition evnDef = taskProcessorBase.CoreScheduler.GetEventDefinition(newTask.Id);
                    if (evnDef != null)
                    {
                        taskProcessorBase.Factory.CreateTaskSchedule();
                        // ConvertSchedule throws on an unknown trigger type, which ends the whole
                        // conversion in the catch below.
                        newTask.Schedule = this.ConvertSchedule(taskProcessorBase, evnDef);
                    }
                }

            }
            catch (Exception ex)
            {
                taskProcessorBase.Tracer.Error("Got exception in DBTask.ConvertToLegacyTask().", ex);
                // Callers must check for null, because every exception, including a missing
                // reflected field, is reported only through the tracer.
                newTask = null;
            }

            return newTask;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods")]
        private TaskSchedule ConvertSchedule(TaskProcessorBase taskProcessorBase, Obvilix.Server.Scheduler.EventDefinition definition)
        {
            Trigger t;
            // Trigger types are tested in a fixed order and the first match wins; the result
            // always holds exactly one trigger.
            Obvilix.Server.Scheduler.TriggerInfo ti = definition.TriggerInfo;
            if (ti is Obvilix.Server.Scheduler.MonthlyTriggerInfo)
            {
                var ft = (Obvilix.Server.Scheduler.MonthlyTriggerInfo)ti;
                // DayOfMonth 0 selects a weekday-in-week trigger (for example, a given weekday in
                // a given week of the chosen months); any other value, such as 15, becomes a
                // one-element day list {15}.
                if (ft.DayOfMonth == 0)
                {
                    t = taskProcessorBase.Factory.CreateMonthlyDayOfTheWeekTrigger(ft.NextRunTime, ft.Day, ft.WeekOfTheMonth, ft.Months);
                }
                else
                {
                    t = taskProcessorBase.Factory.CreateMonthlyTrigger(ft.NextRunTime, ft.Months, new int[] { ft.DayOfMonth });
                }
            }
            else if (ti is Obvilix.Server.Scheduler.WeeklyTriggerInfo)
            {
                var ft = (Obvilix.Server.Scheduler.WeeklyTriggerInfo)ti;
                // WeeksInterval, and DaysInterval below, are cast to ushort because the factory
                // takes that width.
                t = taskProcessorBase.Factory.CreateWeeklyTrigger(ft.NextRunTime, ft.Days, (ushort)ft.WeeksInterval);
            }
            else if (ti is Obvilix.Server.Scheduler.DailyTriggerInfo)
            {
                var ft = (Obvilix.Server.Scheduler.DailyTriggerInfo)ti;
                t = taskProcessorBase.Factory.CreateDailyTrigger(ft.NextRunTime, (ushort)ft.DaysInterval);
            }
            else if (ti is Obvilix.Server.Scheduler.FixedTimeTriggerInfo)
            {
                var ft = (Obvilix.Server.Scheduler.FixedTimeTriggerInfo)ti;
                t = taskProcessorBase.Factory.CreateOneTimeTrigger(ft.NextRunTime);
            }
            else
            {
                throw new InvalidOperationException("Unkown trigger type");
            }

            var ts = taskProcessorBase.Factory.CreateTaskSchedule();
            ts.Add(t);
            return ts;
        }
        #endregion

        #region Reflection Helper methods

        private static void ReflectionSetPrivateField<T>(T instance, string fieldName, object value)
        {
            // The lookup uses typeof(T) and not the runtime type of instance, so the field must be
            // declared on T itself; private fields of base classes are not found with these flags.
            FieldInfo field = GetField<T>(fieldName);

            if (field == null)
                throw new InvalidOperationException(String.Format("Cannot set field {0} in {1}: the field does not exist!", fieldName, typeof(T)));

            // The value is boxed; SetValue throws if the field's type cannot take it.
            field.SetValue(instance, value);
        }

        private static FieldInfo GetField<T>(string fieldName)
        {
            Type instance = typeof(T);

            // Search all non-public fields
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            return instance.GetField(fieldName, flags);
        }

        #endregion
    }
}
