/*
 * Holds a list of workstation statuses copied at construction, so later changes to the source do
 * not show; a null input throws. Workstations maps that list to ids anew on each enumeration, in
 * the same order.
 */
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    [System.Serializable]
    public class StatusChangedArgs
    {
        private List<WorkstationStatus> m_Status;

        public IEnumerable<WorkstationId> Workstations
        {
            get { return m_Status.Select(w => w.WorkstationId); }
        }

        public IEnumerable<WorkstationStatus> Status
        {
            get { return m_Status; }
        }

        public StatusChangedArgs(IEnumerable<WorkstationStatus> status)
        {
            m_Status = status.ToList();
        }
    }
}
