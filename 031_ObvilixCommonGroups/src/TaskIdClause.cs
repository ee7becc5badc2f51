using System;
using System.Collections.Generic;
using System.Linq;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Matches when a task with this id appears among the workstation's tasks.
    /// </summary>
    [Serializable]
    public class TaskIdClause : TaskProcessorClause
    {
        /// <summary>
        /// Gets the task.
        /// </summary>
        /// <value>The task.</value>
        protected TaskId Task
        {
            get { return (TaskId)CompareValue; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskIdClause"/> class.
        /// </summary>
        /// <param name="task">The task.</param>
        internal TaskIdClause(TaskId task)
            : base(task)
        {
        }

        #region TaskProcessorClause Members

        /// <summary>
        /// Filters the tasks.
        /// </summary>
        /// <param name="workstation">The workstation.</param>
        /// <param name="input">The input.</param>
        public override IEnumerable<TaskStatus> FilterTasks(WorkstationId workstation, IEnumerable<TaskStatus> input)
        {
            // Uses the base InitialTaskList, so the input is already limited to this workstation's
            // tasks.
            return input.Where(taskStatus => Task.Equals(taskStatus.Id));
        }

        #endregion
    }
}
