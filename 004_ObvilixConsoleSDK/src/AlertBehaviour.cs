using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Obvilix.Console.SDK
{
    ///<summary>
    ///
    /// Each AlertMOdel has an AlertBehaviour
    /// this defines what actions will be taken when that alert is received
    ///
    ///</summary>
    [Serializable]
    public class AlertBehaviour
    {
        /// <summary>
        /// Maps each enabled action to its destinations. A key's presence means the action is on,
        /// and actions that need no destination keep an empty list.
        /// </summary>
        private Dictionary<EActionType, List<string>> m_destinations;

        /// The following enum is archived in event log and used in data base.
        /// It cannot be changed.
        public enum EActionType
        {
            [Description("tag_asn_AlertBehaviour_AddToHistory")]
            addToHistory = 1,
            [Description("tag_asn_AlertBehaviour_ShowInConsole")]
            showInConsole = 2,
            [Description("tag_asn_AlertBehaviour_EmailAlerts")]
            emailAlerts = 3,

            // The alert history is the database log.
            LogToDb = addToHistory
        }

        /// <summary>
        /// Says which actions need a destination. AddAction looks up every action here by indexer,
        /// so an action missing from this table throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<EActionType, Boolean> g_actionNeedsDestinationDict =
            new Dictionary<EActionType, bool>{
                {EActionType.addToHistory, false},
                {EActionType.showInConsole, false},
                {EActionType.emailAlerts, true}};

        public AlertBehaviour()
        {
            m_destinations = new Dictionary<EActionType, List<string>>();
            // A new behaviour starts with history and console display on and e-mail off.
            ResetDefaultActions();
        }

        public AlertBehaviour(AlertBehaviour behaviour)
        {
            // Copies the dictionary, but the destination lists are shared with the source, so
            // adding an address to one behaviour's e-mail list also changes the other's.
            m_destinations = new Dictionary<EActionType, List<string>>(behaviour.m_destinations);
        }

        /// <summary>
        /// Return true indicates that alert will be handled according to the alert type of actionType.
        /// </summary>
        /// <param name="actionType">the alert type defined based on EActionType</param>
        /// <returns>true indicates alerts will be handled by the specific actionType</returns>
        public bool ContainsAction(EActionType actionType)
        {
            return m_destinations.ContainsKey(actionType);
        }

        /// <summary>
        /// Reset the default actions
        /// </summary>
        private void ResetDefaultActions()
        {
            RemoveAllActions();
            m_destinations.Add(EActionType.addToHistory, new List<string>());
            m_destinations.Add(EActionType.showInConsole, new List<string>());
        }

        /// <summary>
        /// Get destinations for actionType;  For predefined actions addToHistory & showInConsole, return emptyList as destination.
        /// For emailAlerts, return the list of email alert recepients.
        /// </summary>
        /// <param name="actionType">the alert type defined based on EActionType</param>
        /// <returns>The read-only list of corresponding destinations</returns>
        private IList<string> GetDestinations(EActionType actionType)
        {
            // Throws KeyNotFoundException if the action is not enabled. The returned wrapper
            // blocks edits through it, but it still reflects later changes to the list.
            return m_destinations[actionType].AsReadOnly();
        }

        // for generic use
        public bool TryGetDestinations(EActionType actionType, out IList<string> destinations)
        {
            List<string> dest = null;
            bool retVal = m_destinations.TryGetValue(actionType, out dest);
            // Null on failure, so callers must check the return value before using the list.
            destinations = null;
            if (retVal)
            {
                destinations = dest.AsReadOnly();
            }

            return retVal;
        }

        /// <summary>
        /// Generic function to add any action and destination to m_destinations.  
        /// For predefined action types that don't have specific destinations(or it doesn't make sense to specify the destination), 
        /// destination, actionType should be set to null.
        /// Return true is action is added successfully.
        /// </summary>
        /// <param name="actionType">the action type defined based on EActionType</param>
        /// <param name="destination">The destination based as required by the action type.  Should be null if no destination is required.</param>
        /// <returns>Return true if action type and destination identified</returns>
        public bool AddAction(EActionType actionType, string destination)
        {
            bool retVal = false;

            // Passing null for an action that needs a destination, or a destination for one that
            // does not, returns false and changes nothing.
            if (destination == null)
            {
                if (g_actionNeedsDestinationDict[actionType] == false)
                {
                    retVal = true;
                    // Adding an action that is already enabled still returns true. It is
                    // idempotent.
                    if (!m_destinations.ContainsKey(actionType))
                    {
                        m_destinations.Add(actionType, new List<string>());
                    }
                }
            }
            else
            {
                if (g_actionNeedsDestinationDict[actionType])
                {
                    retVal = true;
                    if (m_destinations.ContainsKey(actionType))
                    {
                        // Duplicate addresses are ignored, yet the call still returns true.
                        if (!m_destinations[actionType].Contains(destination))
                        {
                            m_destinations[actionType].Add(destination);
                        }
                    }
                    else
                    {
                        List<string> destStrs = new List<string> {destination};
                        m_destinations.Add(actionType, destStrs);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Generic function to remove an action - replaces all other remove functions.  
        /// Return true is action is removed successfully.
        /// </summary>
        /// <param name="actionType">the action type defined based on EActionType</param>
        public bool RemoveAction(EActionType actionType)
        {
            // Removing e-mail drops its whole recipient list. It returns false if the action was
            // not enabled.
            return m_destinations.Remove(actionType);
        }

        // Worker function to remove all actions - just clear the dictionary
        private void RemoveAllActions()
        {
            m_destinations.Clear();
        }

        /// <summary>
        /// Remove a destincation of certain action type. If the destination has been removed, return true.
        /// </summary>
        /// <param name="actionType">the action type defined based on EActionType</param>
        /// <param name="destination">the destination to be removed</param>
        /// <returns>Return true if destination has been removed</returns>
        private bool RemoveDestination(EActionType actionType, string destination)
        {
            bool retVal = false;
            if (m_destinations.ContainsKey(actionType))
            {
                // Removing the last address leaves the action enabled with an empty list.
                retVal = m_destinations[actionType].Remove(destination);
            }
            return retVal;
        }

        /// <summary>
        /// Remove all destiantions of certain action type.
        /// <param name="actionType">the action type defined based on EActionType</param>
        /// <returns>Return true if all destinations for the given action type have been removed</returns>
        /// </summary>
        private bool RemoveAllDestinations(EActionType actionType)
        {
            bool retVal = false;
            if (m_destinations.ContainsKey(actionType))
            {
                // The action stays enabled. Only its list is emptied.
                m_destinations[actionType].Clear();
                retVal = true;
            }
            return retVal;
        }
    }
}
