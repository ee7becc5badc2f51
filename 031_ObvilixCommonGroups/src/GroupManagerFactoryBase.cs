/*
 * Builds the concrete group objects used by this library: groups, rules, filters and one clause
 * class per kind of comparison. Each Create method picks the class for its arguments and hands it
 * the collaborator it needs, all taken from the constructor. String and regular-expression clauses
 * get the display-string delegate, action and task clauses get the task processor, and log-event
 * clauses get the datastore helper. Product clauses are routed to a specialised class by product
 * identifier.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    public class GroupManagerFactoryBase : GroupManagerFactory
    {
        /// <summary>
        /// Product identifier that CreateProductClause routes to PowerSaveProductClause.
        /// </summary>
        private static ProductId PowerSaveProductId = new ProductId("{93b64489-596e-4822-9c53-c072becb3085}");
        
        #region Protected Properties

        /// <summary>
        /// Passed into every StringClause and RegExpClause so that, when it is set, they compare a
        /// display string instead of the raw status value.
        /// </summary>
        protected GetDisplayStringDelegate DisplayStringHandler { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Facade used to perform task and action based group rules.
        /// </summary>
        public ITaskProcessor TaskProcessor
        {
            get;
            private set;
        }

        /// <summary>
        /// Facade to access server datastore.
        /// </summary>
        internal DataStoreAccessHelper DataStore
        {
            get;
            private set;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the three collaborators as given, with no null checks. A null display-string
        /// handler makes string clauses compare raw status values.
        /// </summary>
        public GroupManagerFactoryBase (GetDisplayStringDelegate displayStringHandler, ITaskProcessor taskProcessor, DataStoreAccessHelper dataStore)
        {
            DisplayStringHandler = displayStringHandler;
            TaskProcessor = taskProcessor;
            DataStore = dataStore;
        }

        #endregion

        #region Public factory methods

        public GroupInfo CreateGroup(GroupId parent, string name, WorkstationFilter filter)
        {
            // Each call builds a new GroupId here; the internal overload lets callers supply an
            // existing one instead.
            GroupId groupId = new GroupId();
            return base.CreateGroup(groupId, parent, name, filter);
        }

        /// <summary>
        /// Useful in creating group with pre-existing group ID.
        /// </summary>
        /// <param name="groupId">Pre-existing or pre-defined group ID to be assigned for the new group.</param>
        /// <param name="parent">Parent group ID under which this new child group resides.</param>
        /// <param name="name">Name of the new group.</param>
        /// <param name="filter">Filter to be applied to this new group.</param>
        internal GroupInfo CreateGroup(GroupId groupId, GroupId parent, string name, WorkstationFilter filter)
        {
            return base.CreateGroup(groupId, parent, name, filter);
        }

        public override Clause CreateBoolClause(StatusItemId statusItem, EClauseOperations operation, bool comparisonValue)
        {
            return new BoolClause(statusItem, operation, comparisonValue);
        }

        public override Clause CreateStringClause(StatusItemId statusItem, EClauseOperations operation, string comparisonValue, EStringCompareOptions options)
        {
            // The handler is assigned after construction because the clause constructors do not
            // take it. It lives in a non-serialised field, so a deserialised clause no longer has
            // it.
            StringClause clause = new StringClause(statusItem, operation, comparisonValue, options);

            // pass in display string strategy to the clause for string comparison
            clause.DisplayStringHandler = DisplayStringHandler;

            return clause;
        }

        public override Clause CreateRegExpClause(StatusItemId statusItem, EClauseOperations operation, string comparisonValue, EStringCompareOptions options)
        {
            RegExpClause clause = new RegExpClause(statusItem, operation, comparisonValue, options);

            // pass in display string strategy to the clause for string comparison
            clause.DisplayStringHandler = DisplayStringHandler;

            return clause;
        }

        /// <summary>
        /// Absolute date clause. The relative overload below instead takes a TimeSpan offset from
        /// today, e.g. -30 days for the last thirty days.
        /// </summary>
        public override Clause CreateDateTimeClause(StatusItemId statusItem, EClauseOperations operation, DateTime comparisonValue)
        {
            return new DateTimeClause(statusItem, operation, comparisonValue);
        }

        public override Clause CreateDateTimeRelativeClause(StatusItemId statusItem, EClauseOperations operation, TimeSpan relativeRange)
        {
            return new DateTimeClause(statusItem, operation, relativeRange);
        }

        public override Clause CreateIntClause(StatusItemId statusItem, EClauseOperations operation, long comparisonValue)
        {
            return new IntClause(statusItem, operation, comparisonValue);
        }

        public override Clause CreateDecimalClause(StatusItemId statusItem, EClauseOperations operation, double comparisonValue)
        {
            return new DecimalClause(statusItem, operation, comparisonValue);
        }

        public override Clause CreateVersionClause(StatusItemId statusItem, EClauseOperations operation, VersionNumber comparisonValue)
        {
            return new VersionClause(statusItem, operation, comparisonValue);
        }

        public override Clause CreateProductClause(ProductId product, EClauseOperations operation)
        {
            // Every product clause reads the product's StatusFlags item, whichever class is chosen
            // below.
            StatusItemId statusItem = new StatusItemId(product, "StatusFlags", true);
            
            // The core product and the PowerSave identifier get subclasses that treat a missing
            // flags item or a zero flags value differently; any other product uses ProductClause.
            if (product == ObvilixCoreConstants.CoreLoadinProductId)
            {
                return new CoreProductClause(statusItem, operation);
            }
            else if (product == PowerSaveProductId)
            {
                return new PowerSaveProductClause(statusItem, operation);
            }
            else
            {
                return new ProductClause(statusItem, operation);
            }
        }

        /// <summary>
        /// The action clause is wrapped in a WorkstationTaskStateClause that also filters by
        /// workstation state. TaskProcessor is set on the wrapper; the inner ActionIdClause is
        /// built here without one.
        /// </summary>
        public override Clause CreateActionClause(ActionId action, TimeSpan timeRange, EWksState workstationState)
        {
            // turn on the state filter
            return new WorkstationTaskStateClause(new ActionIdClause(action, timeRange), workstationState) { TaskProcessor = TaskProcessor };
        }

        public override Clause CreateActionClause(ActionId action, TimeSpan timeRange)
        {
            return new ActionIdClause(action, timeRange) { TaskProcessor = TaskProcessor };
        }

        /// <summary>
        /// Uses the same wrapping as the action overload, with a TaskIdClause inside.
        /// </summary>
        public override Clause CreateTaskClause(TaskId task, EWksState workstationState)
        {
            // turn on the state filter
            return new WorkstationTaskStateClause(new TaskIdClause(task), workstationState) { TaskProcessor = TaskProcessor };
        }

        public override Clause CreateTaskClause(TaskId task)
        {
            return new TaskIdClause(task) { TaskProcessor = TaskProcessor };
        }

        /// <summary>
        /// Log-event clauses get the datastore helper rather than the task processor.
        /// </summary>
        public override Clause CreateLogEventClause(List<ProductEventId> logEvents, TimeSpan timeRange)
        {
            return new LogEventClause(logEvents, timeRange) { DataStore = DataStore };
        }

        public override Clause CreateNotClause(Clause clause)
        {
            return new NotClause(clause);
        }

        public override PublicRule CreatePublicRule()
        {
            return new PublicRuleBase();
        }

        /// <summary>
        /// RuleDefinition is true only when every clause added to it holds, and it stops at the
        /// first clause that fails.
        /// </summary>
        public override Rule CreateRule()
        {
           return new RuleDefinition();
        }

        public override WorkstationFilter CreateFilter()
        {
            return new WorkstationListFilter();
        }

        #endregion
    }
}
