namespace Obvilix.Common.Groups.ContentManager
{
    using Obvilix.Console.Common;
    using System.Collections.Generic;

    /// <summary>
    /// Provides additional information about a change in the filter results.
    /// </summary>
    internal class FilterResultChangeEventArgs
    {
        private HashSet<WorkstationId> m_WorkstationsAdded;
        private HashSet<WorkstationId> m_WorkstationsRemoved;

        /// <summary>
        /// Gets the list of workstations that were added to the results.
        /// </summary>
        public IEnumerable<WorkstationId> WorkstationsAdded
        {
            get { return m_WorkstationsAdded; }
        }

        /// <summary>
        /// Gets the list of workstations that were removed from the results.
        /// </summary>
        public IEnumerable<WorkstationId> WorkstationRemoved
        {
            get { return m_WorkstationsRemoved; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterResultChangeEventArgs"/> class.
        /// </summary>
        /// <param name="added">The workstations that were added.</param>
        /// <param name="removed">The workstations that were removed.</param>
        public FilterResultChangeEventArgs(IEnumerable<WorkstationId> added, IEnumerable<WorkstationId> removed)
        {
            m_WorkstationsAdded = new HashSet<WorkstationId>(added);
            m_WorkstationsRemoved = new HashSet<WorkstationId>(removed);
        }
    }
}
