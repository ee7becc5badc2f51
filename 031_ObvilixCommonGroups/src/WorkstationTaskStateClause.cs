using System;
using System.Collections.Generic;
using System.Linq;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Wraps another task clause and also requires this workstation's state on the matched task to
    /// equal WorkstationState.
    /// </summary>
    [Serializable]
    public class WorkstationTaskStateClause : TaskProcessorClause
    {
        /// <summary>
        /// Gets the task clause.
        /// </summary>
        /// <value>The task clause.</value>
        private TaskProcessorClause TaskClause
        {
            get { return (TaskProcessorClause)CompareValue; }
        }

        /// <summary>
        /// Gets or sets the state of the workstation.
        /// </summary>
        /// <value>The state of the workstation.</value>
        private EWksState WorkstationState
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkstationTaskStateClause"/> class.
        /// </summary>
        /// <param name="clause">The clause.</param>
        /// <param name="state">The state.</param>
        internal WorkstationTaskStateClause(TaskProcessorClause clause, EWksState state) : base(clause)
        {
            WorkstationState = state;
        }

        #region TaskProcessorClause Members

        /// <summary>
        /// Initials the task list.
        /// </summary>
        /// <param name="workstation">The workstation.</param>
        public override IEnumerable<TaskStatus> InitialTaskList(WorkstationId workstation)
        {
            // Delegates so that the wrapped clause's starting list, such as the per-action list,
            // is kept.
            return TaskClause.InitialTaskList(workstation);
        }

        /// <summary>
        /// Filters the tasks.
        /// </summary>
        /// <param name="workstation">The workstation.</param>
        /// <param name="input">The input.</param>
        public override IEnumerable<TaskStatus> FilterTasks(WorkstationId workstation, IEnumerable<TaskStatus> input)
        {
            // The indexer assumes every task the inner filter returns lists this workstation.
            return TaskClause.FilterTasks(workstation, input).Where(taskStatus => taskStatus.Workstations[workstation].WksState == WorkstationState);
        }

        #endregion
    }
}
