/*
 * Combines two per-workstation status maps into one, letting the second map's entries win wherever
 * both hold the same status item. Merge works on the outer dictionary and calls MergeStatus only
 * for workstations found in both maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    public class StatusMerger
    {
        public Dictionary<WorkstationId, WorkstationStatus> Merge(Dictionary<WorkstationId, WorkstationStatus> r1, Dictionary<WorkstationId, WorkstationStatus> r2)
        {
            if (r1 == null)
            {
                throw new ArgumentNullException("r1");
            }
            if (r2 == null)
            {
                throw new ArgumentNullException("r2");
            }
            Dictionary<WorkstationId, WorkstationStatus> returnValue;
            // When one side is empty, the other input instance itself is returned rather than a
            // copy, so the caller shares that dictionary with whoever passed it in.
            if (r2.Count == 0)
            {
                returnValue = r1;
            }
            else if (r1.Count == 0)
            {
                returnValue = r2;
            }
            else
            {
                // Copies r1 so neither input changes; e.g. r1 {A:[x1,y1]} and r2 {A:[y2,z2],
                // B:[q]} give A holding x1, y2 and z2, and B holding q.
                returnValue = new Dictionary<WorkstationId, WorkstationStatus>(r1);
                foreach (KeyValuePair<WorkstationId, WorkstationStatus> pair2 in r2)
                {
                    WorkstationStatus status2;
                    if (returnValue.TryGetValue(pair2.Key, out status2))
                    {
                        returnValue[pair2.Key] = MergeStatus(status2, pair2.Value);
                    }
                    else
                    {
                        returnValue[pair2.Key] = pair2.Value;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// s2 items are written last, so they replace s1 items with the same StatusItemId; the
        /// result keeps s1's WorkstationId.
        /// </summary>
        private WorkstationStatus MergeStatus(WorkstationStatus s1, WorkstationStatus s2)
        {
            var statusItems = new Dictionary<StatusItemId, StatusItem>();
            foreach (var status in s1.StatusItems)
            {
                statusItems[status.StatusItemId] = status;
            }
            foreach (var status in s2.StatusItems)
            {
                statusItems[status.StatusItemId] = status;
            }
            return new WorkstationStatus(s1.WorkstationId, statusItems.Values.ToList());
        }
    }
}
