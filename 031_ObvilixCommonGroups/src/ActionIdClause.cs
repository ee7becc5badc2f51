using System;
using System.Collections.Generic;
using System.Linq;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Time-windowed task clause: a workstation matches when a task for this action started within
    /// TimeRange of now and lists that workstation.
    /// </summary>
    [Serializable]
    public class ActionIdClause : TaskProcessorClause
    {
        /// <summary>
        /// Gets the action.
        /// </summary>
        /// <value>The action.</value>
        protected ActionId Action
        {
            get { return (ActionId)CompareValue; }
        }

        /// <summary>
        /// Gets or sets the time range.
        /// </summary>
        /// <value>The time range.</value>
        protected TimeSpan TimeRange
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionIdClause"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="timeRange">The time range.</param>
        internal ActionIdClause(ActionId action, TimeSpan timeRange)
            : base(action)
        {
            // A negative range is stored as its magnitude, so -2h and 2h both mean the last two
            // hours.
            if (timeRange < TimeSpan.Zero)
            {
                TimeRange = -timeRange;
            }
            else
            {
                TimeRange = timeRange;
            }
        }

        #region TaskProcessorClause Members

        /// <summary>
        /// Initials the task list.
        /// </summary>
        /// <param name="workstation">The workstation.</param>
        public override IEnumerable<TaskStatus> InitialTaskList(WorkstationId workstation)
        {
            // Starts from every task for the action rather than the workstation's tasks;
            // FilterTasks narrows by workstation afterwards.
            return TaskProcessor.GetTaskStatus(Action);
        }

        /// <summary>
        /// Filters the tasks.
        /// </summary>
        /// <param name="workstation">The workstation.</param>
        /// <param name="input">The input.</param>
        public override IEnumerable<TaskStatus> FilterTasks(WorkstationId workstation, IEnumerable<TaskStatus> input)
        {
            // Example: with TimeRange 1h at 14:00 the cutoff is 13:00, and only tasks started
            // strictly after 13:00 pass.
            DateTime evaluationTime = DateTime.Now - TimeRange;
            return input.Where(taskStatus => evaluationTime < taskStatus.ProcessStartTime && taskStatus.Workstations.ContainsWorkstation(workstation));
        }

        #endregion
    }
}
