/*
 * Defines an event filter as an id plus a list of clauses, each naming a product, an action event
 * id and the workstations it applies to. The list-taking constructors sort their lists, clauses by
 * ActionEventId and workstations by their own ordering. This lets Equals compare lists position by
 * position. Equality ignores FilterId and FilterClauseId and depends only on clause content.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    [Serializable]
    public class BasicEventFilter : EventFilter
    {
        public BasicEventFilter()
        {
            FilterId = 0;
            EventFilterClauseList = new List<EventFilterClause>();
        }

        public BasicEventFilter(int filterId, List<EventFilterClause> eventFilterClauseList)
        {
            FilterId = filterId;
            // The given list is used as is, not copied, so the sort below reorders the caller's
            // list too.
            EventFilterClauseList = eventFilterClauseList ?? new List<EventFilterClause>();

            // Sorting happens only here, so items added to the list later are compared in whatever
            // order they hold.
            EventFilterClauseList.Sort((e1, e2) => e1.ActionEventId.CompareTo(e2.ActionEventId));
        }

        internal int FilterId { get; private set; }
        public List<EventFilterClause> EventFilterClauseList { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            BasicEventFilter toBeCompared = obj as BasicEventFilter;
            if (toBeCompared == null)
                return false;
            bool returnValue = true;
            // Two null lists count as equal, and a null list against a non-null one as unequal.
            // Otherwise the lists must match in count and element by element in order.
            if (EventFilterClauseList != null && toBeCompared.EventFilterClauseList != null)
            {
                if (EventFilterClauseList.Count == toBeCompared.EventFilterClauseList.Count)
                {
                    for (int i = 0; i < EventFilterClauseList.Count; i++)
                    {
                        if (!EventFilterClauseList[i].Equals(toBeCompared.EventFilterClauseList[i]))
                        {
                            returnValue = false;
                            break;
                        }
                    }
                }
                else
                    returnValue = false;
            }
            else if (EventFilterClauseList == null && toBeCompared.EventFilterClauseList == null)
                returnValue = true;
            else
                returnValue = false;
            return returnValue;
        }


    }

    public class EventFilterClause
    {
        public int FilterClauseId { get; private set; }
        public ProductId ProductId { get; set; }
        public Int32 ActionEventId { get; set; }
        public List<WorkstationId> FilteredWorkstations { get; set; }

        /// <summary>
        /// This form leaves ProductId null and starts with an empty workstation list.
        /// </summary>
        public EventFilterClause()
        {
            FilteredWorkstations = new List<WorkstationId>();
        }

        public EventFilterClause(int filterClauseId, ProductId productId, int actionEventId, List<WorkstationId> filteredWorkstationsList)
        {
            FilterClauseId = filterClauseId;
            ProductId = productId;
            ActionEventId = actionEventId;
            // As with the filter, the caller's list is sorted in place rather than copied.
            FilteredWorkstations = filteredWorkstationsList ?? new List<WorkstationId>();

            FilteredWorkstations.Sort((w1, w2) => w1.CompareTo(w2));
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            EventFilterClause toBeCompared = obj as EventFilterClause;
            if (toBeCompared == null)
                return false;
            bool returnValue = false;

            // Workstation lists are compared only once ActionEventId and ProductId match, and the
            // filter's null and order rules apply to them.
            returnValue = ActionEventId == toBeCompared.ActionEventId && ProductId.Equals(toBeCompared.ProductId);

            if (returnValue)
            {
                if (FilteredWorkstations != null && toBeCompared.FilteredWorkstations != null)
                {
                    if (FilteredWorkstations.Count == toBeCompared.FilteredWorkstations.Count)
                    {
                        for (int i = 0; i < FilteredWorkstations.Count; i++)
                        {
                            if (!FilteredWorkstations[i].Equals(toBeCompared.FilteredWorkstations[i]))
                            {
                                returnValue = false;
                                break;
                            }
                        }
                    }
                    else
                        returnValue = false;
                }
                else if (FilteredWorkstations == null && toBeCompared.FilteredWorkstations == null)
                    returnValue = true;
                else
                    returnValue = false;
            }
            return returnValue;
        }
    }
}
