/*
 * Base for one test on a workstation status item. A clause holds the item, an operation and a
 * comparison value, and each subclass supplies Evaluate for a single status. The collection
 * overload filters many statuses through that test, and Rule chains clauses in the same way.
 * Equality and hashing use all three fields, so equal clauses match in collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Console.SDK.Groups
{
    [Serializable]
    public abstract class Clause
    {
        #region Implementation

        public StatusItemId StatusItem { get; private set; }
        public EClauseOperations Operation { get; private set; }
        /// <summary>
        /// The protected setter lets a subclass replace the value after the base constructor has
        /// stored it.
        /// </summary>
        public object CompareValue { get; protected set; }

        protected static StatusItemId NullStatusItem { get; private set; }

        protected static Common.Tracing Tracer { get; private set; }

        public abstract bool Evaluate(WorkstationStatus status);

        /// <summary>
        /// Runs once before the first use of Clause, so Tracer and NullStatusItem are ready for
        /// every constructor and subclass.
        /// </summary>
        static Clause()
        {
            Tracer = new Common.Tracing("CoreSDK", "Clause");
            NullStatusItem = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, string.Empty, true);
        }

        protected Clause(StatusItemId statusItem, EClauseOperations operation, object value)
        {
            if (statusItem == null)
            {
                throw new ArgumentException("Cannot create Clause with a null status item");
            }
            if (operation == EClauseOperations.Invalid)
            {
                throw new ArgumentException("Operation cannot be invalid");
            }
            // A null value is only passed to Tracer.Assert here, while the two checks above throw
            // ArgumentException.
            Tracer.Assert(value != null, "Comparison value cannot be null");
            StatusItem = statusItem;
            Operation = operation;
            CompareValue = value;
        }

        public override bool Equals(object obj)
        {
            // Clauses of different subclasses never compare equal, even when item, operation and
            // value match.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            Clause clause = (Clause)obj;
            return StatusItem.Equals(clause.StatusItem) && Operation == clause.Operation && CompareValue.Equals(clause.CompareValue);
        }

        /// <summary>
        /// Hash is built from item, operation and value, so equal clauses share a hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return StatusItem.GetHashCode() ^ Operation.GetHashCode() ^ (CompareValue == null ? 0 : CompareValue.GetHashCode());
        }

        public virtual IEnumerable<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> workstationStatus)
        {
            // Where is deferred: no status is tested until the result is enumerated, and each new
            // enumeration tests every status again.
            return workstationStatus.Where(delegate(WorkstationStatus status)
            {
                return this.Evaluate(status);
            });
        }

        protected object GetValue(WorkstationStatus status)
        {
            StatusItem statusItem = status[this.StatusItem];
            // Gives null when the status holds no entry for this item, so subclasses must handle a
            // missing value.
            return (statusItem == null) ? null : statusItem.Value;
        }

        protected bool PerformOperation(EClauseOperations flag)
        {
            // True only when every bit of flag is set in Operation. For example, with Operation
            // 0x5, flag 0x4 passes but 0x6 fails.
            return (Operation & flag) == flag;
        }

        #endregion
    }
}
