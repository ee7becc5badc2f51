using System;
using System.Collections.Generic;
using System.Linq;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Traceability;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Abstraction for a hierarchy of Groups which represent workstations that contains a list
    /// of workstations, matching a specified group or rule.
    /// </summary>
    [Serializable]
    public class Group
    {
        #region Public Properties

        /// <summary>
        /// Id and Filter both go through Info, so Info must be set before either is read.
        /// </summary>
        public GroupId Id
        {
            get
            {
                return Info.Id;
            }
        }

        public GroupInfo Info { get; set; }

        public WorkstationFilter Filter
        {
            get
            {
                return Info.Filter;
            }
            set
            {
                Info.Filter = value;
            }
        }

        #endregion

        #region Constructor

        public Group(GroupInfo groupInfo)
        {
            Info = groupInfo;
        }

        #endregion

        #region Public Helper Functions

        /// <summary>
        /// Membership is checked against the given contents snapshot, not by evaluating Filter.
        /// </summary>
        public bool Contains(GroupContents contents, WorkstationStatus workstation)
        {
            return contents.Workstations.Contains(workstation.WorkstationId);
        }

        /// <summary>
        /// True only when every given workstation is in the contents. An empty list returns true.
        /// </summary>
        public bool Contains(GroupContents contents, List<WorkstationStatus> workstations)
        {
            // check if all workstations in the group
            return (workstations.Where(workstation =>                           // get all the workstations that are in the contents
                                           contents.Workstations.Contains(workstation.WorkstationId)).Count() == workstations.Count);
        }

        /// <summary>
        /// True when at least one workstation is in the contents; an empty sequence returns false.
        /// </summary>
        public bool ContainsSubset(GroupContents contents, IEnumerable<WorkstationStatus> workstations)
        {
            return (workstations.Where(workstation =>                           // check if any workstations in the group
                                           contents.Workstations.Contains(workstation.WorkstationId)).Any());
        }

        #endregion
    }
}
