using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// This class defines a static rule which holds a fixed list of workstations.
    /// </summary>
    [Serializable()]
    [DataContract]
    public class StaticRule : RuleBase
    {
        /// <summary>
        /// The set is the serialized state of the rule and also serves as the lock object for every
        /// change to it, so replacing it while another thread holds the lock leaves the two out of
        /// step.
        /// </summary>
        private HashSet<WorkstationId> m_staticWorkstations;
        [NonSerialized]
        private Clause m_HasCoreInstalled;

        private Clause HasCoreInstalled
        {
            get
            {
                // The clause is marked NonSerialized, so after deserialization this field is null
                // and is rebuilt here on first use instead of being restored.
                if(m_HasCoreInstalled == null)
                {
                    StatusItemId staticItem = new StatusItemId( ObvilixCoreConstants.CoreLoadinProductId, "StatusFlags", true );
                    m_HasCoreInstalled = new Obvilix.Common.Groups.ProductClause( staticItem, EClauseOperations.Or );
                }
                return m_HasCoreInstalled;
            }
        }

        [DataMember]
        private System.Collections.Generic.HashSet<WorkstationId> StaticWorkstations
        {
            get { return m_staticWorkstations; }
            set { m_staticWorkstations = value; }
        }

        /// <summary>
        /// Locking on the set itself ties synchronization to the set's identity, so a new set
        /// assigned through StaticWorkstations gets a new lock.
        /// </summary>
        private Object WorkstationsListSync
        {
            get { return StaticWorkstations; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        internal StaticRule()
        {
            m_HasCoreInstalled = null;
            StaticWorkstations = new System.Collections.Generic.HashSet<WorkstationId>();
        }

        /// <summary>
        /// This method returns true if the workstation is part of this rule.
        /// </summary>
        /// <param name="workstation"></param>
        public Boolean Contains(Obvilix.Console.Common.WorkstationId workstation)
        {
            return StaticWorkstations.Contains(workstation);
        }

        /// <summary>
        /// This method returns the number of workstations in the rule.
        /// </summary>
        public Int32 WorkstationCount
        {
            get { return StaticWorkstations.Count; }
        }

        /// <summary>
        /// This method returns an enumerator to the workstations in this rule.
        /// </summary>
        public IEnumerable<WorkstationId> Workstations
        {
            // Returns a copy, so callers can enumerate while others add or remove workstations;
            // later changes do not show up in the returned set.
            get
            {
                lock (WorkstationsListSync)
                {
                    return new HashSet<WorkstationId>(StaticWorkstations);
                }
            }
        }

        /// <summary>
        /// This method adds a workstation to the static list.
        /// </summary>
        /// <param name="workstation"></param>
        public void AddWorkstation(Obvilix.Console.Common.WorkstationId workstation)
        {
            lock (WorkstationsListSync)
            {
                StaticWorkstations.Add(workstation);
            }
        }

        /// <summary>
        /// This method adds a collection of workstations to the rule.
        /// </summary>
        /// <param name="workstations"></param>
        public void AddWorkstations(IEnumerable<WorkstationId> workstations)
        {
            lock (WorkstationsListSync)
            {
                foreach (WorkstationId workstation in workstations)
                {
                    StaticWorkstations.Add(workstation);
                }
            }
        }

        /// <summary>
        /// Remove a workstation from this rule.
        /// </summary>
        /// <param name="workstation"></param>
        /// <returns></returns>
        public Boolean RemoveWorkstation(Obvilix.Console.Common.WorkstationId workstation)
        {
            bool returnVal = false;

            lock (WorkstationsListSync)
            {
                returnVal = StaticWorkstations.Remove(workstation);
            }
            return returnVal;
        }

        /// <summary>
        /// This method removes a set of Workstations from this rule.
        /// </summary>
        /// <param name="workstations"></param>
        /// <returns> Returns true if all requested workstations were removed, else false</returns>
        public Boolean RemoveWorkstations(IEnumerable<WorkstationId> workstations)
        {
            Boolean ret_val = true;
            lock (WorkstationsListSync)
            {
                foreach (WorkstationId m in workstations)
                {
                    // A workstation that was never in the set makes the result false, but the loop
                    // still goes on removing the rest. Duplicates in the input also give false,
                    // because the second removal finds nothing. An empty input gives true.
                    ret_val &= StaticWorkstations.Remove(m);
                }
            }
            return ret_val;
        }

        /// <summary>
        /// This method evaluates the rule for an Enumerable of WorkstationStatus.
        /// </summary>
        /// <param name="workstationStatus"></param>
        /// <returns></returns>
        public override IEnumerable<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> workstationStatus)
        {
            // Filtering is lazy, so membership is checked when the result is enumerated, not when
            // this method returns.
            return workstationStatus.Where(status => Evaluate(status));
        }

        /// <summary>
        /// This method evaluates the rule for a single status.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public override bool Evaluate(WorkstationStatus status)
        {
            // A workstation listed in the rule still fails unless the core agent status clause
            // also holds, so a listed machine without the agent never matches.
            return StaticWorkstations.Contains(status.WorkstationId) && HasCoreInstalled.Evaluate(status);
        }
    }
}
