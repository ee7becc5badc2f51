using System;
using System.Collections.Generic;
using System.Linq;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.Common;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Base for clauses that decide membership from task status: subclasses pick a starting task
    /// list, then filter it.
    /// </summary>
    [Serializable]
    public abstract class TaskProcessorClause : Clause
    {
        /// <summary>
        /// The m_task processor
        /// </summary>
        [NonSerialized]
        private ITaskProcessor m_taskProcessor = null;

        /// <summary>
        /// Filters the tasks.
        /// </summary>
        /// <param name="workstation">The workstation.</param>
        /// <param name="input">The input.</param>
        public abstract IEnumerable<TaskStatus> FilterTasks(WorkstationId workstation, IEnumerable<TaskStatus> input);

        /// <summary>
        /// Gets or sets the task processor.
        /// </summary>
        /// <value>The task processor.</value>
        internal ITaskProcessor TaskProcessor
        {
            get { return m_taskProcessor; }
            set { m_taskProcessor = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskProcessorClause"/> class.
        /// </summary>
        /// <param name="compareValue">The compare value.</param>
        internal TaskProcessorClause(object compareValue)
            : base(NullStatusItem, EClauseOperations.Equal, compareValue)
        {
        }

        /// <summary>
        /// Evaluates the specified workstation status.
        /// </summary>
        /// <param name="status">The workstation status.</param>
        public override bool Evaluate(WorkstationStatus status)
        {
            // The order matters: the initial list comes first, then FilterTasks narrows it.
            IEnumerable<TaskStatus> first = InitialTaskList(status.WorkstationId);
            // Only the first surviving task is needed, so the filter stops early.
            return (FilterTasks(status.WorkstationId, first).FirstOrDefault()) != null;
        }

        /// <summary>
        /// Initials the task list.
        /// </summary>
        /// <param name="workstation">The workstation.</param>
        public virtual IEnumerable<TaskStatus> InitialTaskList(WorkstationId workstation)
        {
            // By default the starting list is the tasks of this one workstation.
            return TaskProcessor.GetTaskStatus(workstation);
        }
    }
}
