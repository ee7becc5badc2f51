/*
 * Selects the workstations that logged any of a list of product events within a time window ending
 * now. The event list is the clause's compare value, and the window length is stored as a
 * non-negative TimeRange. The data store helper is not serialized, so it is null until it is set
 * through DataStore. While it is null, both Evaluate overloads write a warning and match nothing.
 * Each evaluation queries log history from DateTime.Now minus TimeRange up to DateTime.Now.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public class LogEventClause : Clause
    {
        /// <summary>
        /// The m_data store
        /// </summary>
        [NonSerialized]
        private DataStoreAccessHelper m_dataStore = null;

        /// <summary>
        /// Gets the log events.
        /// </summary>
        /// <value>The log events.</value>
        protected List<ProductEventId> LogEvents
        {
            get { return (List<ProductEventId>)CompareValue; }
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
        /// Gets or sets the data store.
        /// </summary>
        /// <value>The data store.</value>
        internal DataStoreAccessHelper DataStore
        {
            get { return m_dataStore; }
            set { m_dataStore = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogEventClause"/> class.
        /// </summary>
        /// <param name="logEvents">The log events.</param>
        /// <param name="timeRange">The time range.</param>
        internal LogEventClause(List<ProductEventId> logEvents, TimeSpan timeRange)
            : base(NullStatusItem, EClauseOperations.Equal, logEvents)
        {
            // A negative range is negated, so -2h and 2h give the same window; at 14:00, either
            // one queries from 12:00 to 14:00.
            if (timeRange < TimeSpan.Zero)
            {
                TimeRange = -timeRange;
            }
            else
            {
                TimeRange = timeRange;
            }
        }

        #region Clause Members

        /// <summary>
        /// Evaluates the specified workstation status.
        /// </summary>
        /// <param name="workstationStatus">The workstation status.</param>
        public override IEnumerable<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> workstationStatus)
        {
            // The batch overload sends every id in a single query. It then keeps the input
            // statuses whose id has a non-empty entry in DataMap, so the result follows input
            // order and repeats any duplicate statuses. The input is enumerated twice, here and at
            // the later Where, so it must be safe to enumerate again.
            List<WorkstationId> workstations = workstationStatus.Select(status => status.WorkstationId).ToList();
            List<ProductEventId> logEvents = LogEvents;

            var log = (LogHistoryResult)null;
            List<WorkstationStatus> retVal = new List<WorkstationStatus>();

            if (m_dataStore == null)
            {
                Tracer.Warning("LogEventClause: DataStore was null during Evaluate");
            }
            else
            {
                log = m_dataStore.GetLogHistory(workstations, logEvents, DateTime.Now - TimeRange, DateTime.Now);
                if (log != null && log.DataMap != null)
                {
                    // Contains on this list is a linear search, so the filter below costs about
                    // statuses times matched ids.
                    List<WorkstationId> matches =
                        (from pair in log.DataMap
                         where pair.Value.Count > 0
                         select pair.Key).ToList();
                
                     IEnumerable<WorkstationStatus> matches2 = workstationStatus.Where(status => matches.Contains(status.WorkstationId));
                     retVal.AddRange(matches2);
                }
            }
            // The result is empty when the helper is missing or when the query gives no result or
            // no map.
            return retVal;
        }

        public override bool Evaluate(WorkstationStatus status)
        {
            // The single-status overload queries for a one-element list. It returns true as soon
            // as any map entry holds at least one event, without comparing that entry's key to the
            // id.
            List<WorkstationId> workstations = new List<WorkstationId>() { status.WorkstationId };
            List<ProductEventId> logEvents = LogEvents;

            var log = (LogHistoryResult)null;
            bool retVal = false;

            if (m_dataStore == null)
            {
                Tracer.Warning("LogEventClause: DataStore was null during Evaluate");
            }
            else
            {
                log = m_dataStore.GetLogHistory(workstations, logEvents, DateTime.Now - TimeRange, DateTime.Now);
                if (log != null && log.DataMap != null)
                {
                    foreach (var pair in log.DataMap)
                    {
                        if (pair.Value.Count > 0)
                        {
                            retVal = true;
                            break;
                        }
                    }
                }
            }
            return retVal;
        }

        #endregion
    }
}
