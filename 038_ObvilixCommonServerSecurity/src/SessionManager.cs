/*
 * Keeps session records in memory under randomly generated Guid handles, plus a separate map from
 * workstation ids to those handles, all reached through one shared instance. SetSessionState
 * copies a caller's state into a new record and returns its handle. GetSessionState hands back a
 * copy, SessionStateIsValid and TimeStampCallerAndCheckIfTimeExpired judge the key, remaining uses
 * and lifetime, and DecrementNumUses counts uses down. Session records and the workstation map are
 * guarded by two different lock objects, so a handle found through HandleLookup may already have
 * been removed; the session methods then return null or false, or throw. Every method that takes a
 * handle throws ArgumentException on Guid.Empty.
 */
using Obvilix.Console.Common;
using Obvilix.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Common.Server.Security
{
    using Tracing = Obvilix.Console.Common.Tracing;

    public class SessionManager
    {
        #region Data
        // This vairable is used to create session handles
        private static object CreateSessionHandleSyncObject = new object();
    
        // These variables sync access to data inside their respective lock blocks 
        private static object g_syncSessionState = new object();
        /// <summary>
        /// The two maps use different locks, so a session update and a lookup-table update can run
        /// at the same time. Because the instance is single, locking on these static objects covers
        /// all of its data.
        /// </summary>
        private static object g_syncLookupTable = new object();

        #region Session State
        /// <summary>
        /// Static field initializers run once during type initialization, so the one instance
        /// exists before any caller reaches Instance.
        /// </summary>
        private static readonly SessionManager g_instance = new SessionManager();
        /// <summary>
        /// Keyed by the handle returned from SetSessionState; each value is a struct, so reads get
        /// a copy and changes must be written back to the dictionary.
        /// </summary>
        private Dictionary<Guid, SessionStateData> m_sessionStateDictionary;
        #endregion

        #region Lookup Table
        /// <summary>
        /// Only HandleLookup and UpdateInsertHandleLookupEntry touch this map, and nothing here
        /// removes entries from it.
        /// </summary>
        private Dictionary<WorkstationId, Guid> m_workstationToSessionHandleDictionary;
        #endregion

        #endregion

        #region Constructors and Destructors
        // Private c'tor to prevent instantiation.
        private SessionManager()
        {
            m_workstationToSessionHandleDictionary = new Dictionary<WorkstationId, Guid>();
            m_sessionStateDictionary = new Dictionary<Guid, SessionStateData>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The constructor is private, so this is the only way to reach the maps.
        /// </summary>
        public static SessionManager Instance
        {
            get
            {
                return g_instance;
            }
        }
        #endregion

        #region Interface
        public void RemoveSessionState(Guid handle)
        {
            lock (g_syncSessionState)
            {
                if (handle == Guid.Empty)
                {
                    throw new ArgumentException("In SessionManager.RemoveSessionState(): " +
                        "handle to remove cannot have a value of zero");
                }

                // Dictionary.Remove returns false for an unknown handle and that result is
                // ignored, so removing a missing handle does nothing. Workstation entries that
                // point at the handle are left in place.
                m_sessionStateDictionary.Remove(handle);
            }
        } // RemoveSessionState
        
        public SessionState GetSessionState(Guid handle)
        {
            lock (g_syncSessionState)
            {
                SessionState sessStateToReturn;
                SessionStateData sessStateData;

                if (handle == Guid.Empty)
                {
                    throw new ArgumentException("In SessionManager.GetSessionState(): " +
                        "handle to Get SessionState from cannot have a value of zero");
                }

                // An unknown handle yields null rather than an exception, unlike DecrementNumUses.
                if (m_sessionStateDictionary.TryGetValue(handle, out sessStateData) == false)
                {
                    return null;
                }

                // The caller gets a new SessionState and a new SymmetricKey object, so reassigning
                // fields on the returned object does not change the stored record.
                sessStateToReturn = new SessionState();

                // Copy over SessionState data
                sessStateToReturn.VersionNumber = sessStateData.sessionState.VersionNumber;
                sessStateToReturn.SessionId = sessStateData.sessionState.SessionId;
                sessStateToReturn.SessionKey = new SymmetricKey(sessStateData.sessionState.SessionKey.KeyBytes);
                sessStateToReturn.SessionStartTime = sessStateData.sessionState.SessionStartTime;
                sessStateToReturn.SessionLifeTime = sessStateData.sessionState.SessionLifeTime;
                sessStateToReturn.RemainingUses = sessStateData.sessionState.RemainingUses;
                sessStateToReturn.LastCallerTime = sessStateData.sessionState.LastCallerTime;

                return sessStateToReturn;
            }            
        } // GetSessionState

        public Guid SetSessionState(SessionState sessionStateToSetStateFrom)
        {
            lock (g_syncSessionState)
            {
                Guid handle;
                SessionStateData sessStateData;
                SessionState newSessionState = new SessionState();

                if (sessionStateToSetStateFrom == null)
                {
                    throw new ArgumentNullException("In SessionManager.SetSessionState(): sessionStateToSetStateFrom cannot be null");
                }

                // A new Guid is made on every call, so each call adds a separate record instead of
                // updating an existing one; calling twice for one session leaves two handles.
                handle = GenerateSessionHandle();

                // Copy over SessionState data
                newSessionState.VersionNumber = sessionStateToSetStateFrom.VersionNumber;
                newSessionState.SessionId = sessionStateToSetStateFrom.SessionId;
                newSessionState.SessionKey = new SymmetricKey(sessionStateToSetStateFrom.SessionKey.KeyBytes);
                newSessionState.SessionStartTime = sessionStateToSetStateFrom.SessionStartTime;
                newSessionState.SessionLifeTime = sessionStateToSetStateFrom.SessionLifeTime;
                newSessionState.RemainingUses = sessionStateToSetStateFrom.RemainingUses;
                newSessionState.LastCallerTime = sessionStateToSetStateFrom.LastCallerTime;

                // Initialize the SessionStateData
                sessStateData = new SessionStateData();
                // New records start unexpired; the lifetime is first compared with the clock in
                // TimeStampCallerAndCheckIfTimeExpired.
                sessStateData.bSessionDataIsInitialized = true;
                sessStateData.bTimeExpired = false;
                sessStateData.hHandleOfSession = handle;
                sessStateData.sessionState = newSessionState;

                // Add or Update
                m_sessionStateDictionary.ContainsKey(handle);
                // The indexer inserts the record under the new handle.
                m_sessionStateDictionary[ handle] = sessStateData;

                return handle;
            } // Sync         
        } // SetSessionState
        
        /// <summary>
        /// This method will return false if the session state is
        /// 1) expired
        /// 2) remaining uses is zero
        /// 3) session key is null
        /// 4) SessionData is not initialized
        /// </summary>
        /// <returns></returns>
        public bool SessionStateIsValid(Guid handle)
        {
            lock (g_syncSessionState)
            {
                SessionStateData sessStateData;
                SessionState sessionState;
                bool sessStateTimeExpired;
                bool bSessStateIsValid = true;

                if (handle == Guid.Empty)
                {
                    throw new ArgumentException("In SessionManager.SessionStateIsValid(): " +
                        "handle to check for validity cannot have a value of zero");
                }

                if (m_sessionStateDictionary.TryGetValue(handle, out sessStateData) == false)
                {
                    return false;
                }

                // sessStateData is a struct copy, but sessionState is a reference to the stored
                // SessionState object.
                sessionState = sessStateData.sessionState;
                
                // Check data of the sessState
                if (sessionState.SessionKey == null)
                {
                    bSessStateIsValid = false;
                }
                if (sessionState.SessionKey.KeySizeInBytes <= 0)
                {
                    bSessStateIsValid = false;
                }
                // Zero uses left makes the session invalid; DecrementNumUses stops at zero, so
                // repeated decrements keep it invalid.
                if (sessionState.RemainingUses == 0)
                {
                    bSessStateIsValid = false;
                }

                // Compute sessStateTimeExpired: bSessStateIsValid and sessStateTimeExpired
                // can be combined in a variety of ways.
                if (sessStateData.bTimeExpired == false) 
                {
                    // This re-enters g_syncSessionState on the same thread, which Monitor-based
                    // lock allows. The call also stamps and stores the expiry flag, so checking
                    // validity changes stored state.
                    sessStateTimeExpired = TimeStampCallerAndCheckIfTimeExpired(handle);
                    if (sessStateTimeExpired == true)
                    {
                        bSessStateIsValid = false;
                    }
                }
                else
                {
                    // Once the stored flag is true, the session is reported invalid without
                    // comparing the clock again.
                    bSessStateIsValid = false;
                }

                return bSessStateIsValid;
            } 
        } // SessionStateIsValid

        /// <summary>
        /// This method sets sessStateData.bTimeExpired
        /// </summary>
        /// <returns></returns>
        public bool TimeStampCallerAndCheckIfTimeExpired(Guid handle)
        {
            lock (g_syncSessionState)
            {
                SessionStateData sessStateData;
                SessionState sessionState;
                DateTime currentTime;

                if (handle == Guid.Empty)
                {
                    throw new ArgumentException("In SessionManager.TimeStampCallerAndCheckIfTimeExpired(): " +
                        "handle to update timestamp with cannot have a value of zero");
                }

                if (m_sessionStateDictionary.TryGetValue(handle, out sessStateData) == false)
                {
                    // A missing handle is traced as a warning and reported as not expired.
                    new Tracing("CoreConsole", "SessionManager").Warning("SessionStateData for Handle '" +
                        handle.ToString() + "' cannot be not found. ");
                    return false;
                }

                sessionState = sessStateData.sessionState;
                // Before performing an action / using a session state we need to determine if
                // the session time has expired.
                currentTime = DateTime.Now.ToUniversalTime();

                // Example: with SessionStartTime 10:00 UTC and a 30-minute lifetime, a call at
                // 10:31 finds 10:31 > 10:30 and sets the flag. A call at exactly 10:30 does not
                // set it, because the comparison is strict. A zero lifetime clears the flag even
                // if it was set earlier. currentTime is UTC, so the comparison is only meaningful
                // if SessionStartTime is UTC too.
                if (sessionState.SessionLifeTime.Equals(TimeSpan.Zero))
                {
                    // A timespan of zero indicates that this session should never expire
                    sessStateData.bTimeExpired = false;
                }
                else if (sessStateData.bTimeExpired == false)
                {
                    // Do not update the session time stamp
                    sessStateData.bTimeExpired = (currentTime > (sessionState.SessionStartTime + sessionState.SessionLifeTime));
                }

                // LastCallerTime is written only on this branch, when the flag is true.
                if (sessStateData.bTimeExpired == true)
                {
                    // Update the caller timestamp
                    sessionState.LastCallerTime = currentTime;
                }

                // Stores a new object made by SessionState's copy constructor in place of the one
                // read from the dictionary.
                sessStateData.sessionState = new SessionState(sessionState);

                // The struct from TryGetValue is a copy, so without this write the new
                // bTimeExpired and the replaced sessionState would be lost.
                m_sessionStateDictionary[handle] = sessStateData;

                return sessStateData.bTimeExpired;
            } // sync 
        } // TimeStampCallerAndCheckIfTimeExpired

        /// <summary>
        /// This method decrements the session's allowed number of uses.
        /// </summary>
        /// <param name="handle"></param>
        public void DecrementNumUses(Guid handle)
        {
            lock (g_syncSessionState)
            {
                SessionStateData sessStateData;
                SessionState sessionState;
                if (handle == Guid.Empty)
                {
                    throw new ArgumentException("In SessionManager.DecrementNumUses(): " +
                        "handle to decrement num uses cannot have a value of zero");
                }

                if (m_sessionStateDictionary.TryGetValue(handle, out sessStateData) == false)
                {
                    // Unlike GetSessionState and SessionStateIsValid, an unknown handle here
                    // throws InvalidOperationException.
                    throw new System.InvalidOperationException("Cannot find SessionState given the handle. " +
                        "Cannot decrement number of uses for a non-existant SessionStateHandle");
                }

                sessionState = sessStateData.sessionState;

                // The count never goes below zero through this method; at zero the call changes
                // nothing.
                if (sessionState.RemainingUses > 0)
                {
                    // SessionState is a reference type, so this changes the object already held in
                    // the stored record.
                    sessionState.RemainingUses--;
                }

                sessStateData.sessionState = sessionState;

                // Writes the struct back, keeping the dictionary entry in step with the local
                // copy.
                m_sessionStateDictionary[ handle] = sessStateData;
            }
        } // DecrementNumUses
        #endregion

        #region Lookup Table Interface
        public Guid HandleLookup(WorkstationId wksId)
        {
            lock (g_syncLookupTable)
            {
                Guid handleToReturn = Guid.Empty;

                if (wksId == null)
                {
                    throw new ArgumentNullException("In SessionManager.HandleLookup(): 'wksId' parameter cannot be null");
                }

                // TryGetValue leaves Guid.Empty when the workstation has no entry, so callers get
                // Guid.Empty back. Passing that to the session methods throws ArgumentException.
                m_workstationToSessionHandleDictionary.TryGetValue(wksId, out handleToReturn);

                return handleToReturn;
            }
        } // HandleLookup

        /// <summary>
        /// Overwrites any existing mapping for the workstation. The handle is not checked against
        /// the session dictionary, so it may point to a removed or never-created record.
        /// </summary>
        public void UpdateInsertHandleLookupEntry(WorkstationId wksId, Guid handle)
        {
            lock (g_syncLookupTable)
            {
                if (wksId == null)
                {
                    throw new ArgumentNullException("In SessionManager.UpdateInsertHandleLookupEntry(): 'wksId' parameter cannot be null");
                }
                else if (handle == Guid.Empty)
                {
                    throw new ArgumentException("In SessionManager.UpdateInsertHandleLookupEntry(): 'handle' parameter cannot be zero");
                }

                // Add or Update
                m_workstationToSessionHandleDictionary[wksId] = handle;
            }
        } // UpdateInsertHandleLookupEntry
        #endregion

        #region Helpers
        private Guid GenerateSessionHandle()
        {

            // SetSessionState already holds g_syncSessionState when it calls this, so this inner
            // lock nests inside that one.
            lock (CreateSessionHandleSyncObject)
            {
                return Guid.NewGuid();
            }

        } // GenerateSessionHandle
        #endregion Helpers

    } // SessionManager

    /// <summary>
    /// This structure is used by the SessionManager singleton class. This
    /// serves the purpose of being able to keep track of sessions that time
    /// out.
    /// </summary>
    internal struct SessionStateData
    {
        public bool bSessionDataIsInitialized;
        /// <summary>
        /// Set to the same Guid that keys the record in the session dictionary.
        /// </summary>
        public Guid hHandleOfSession;
        /// <summary>
        /// Once set true while the lifetime is nonzero, this flag is not recomputed, so an expired
        /// session stays expired. SessionStateIsValid also stops consulting the clock once the flag
        /// is true.
        /// </summary>
        public bool bTimeExpired;
        /// <summary>
        /// Holds the copy made in SetSessionState, not the caller's object, so later changes to the
        /// caller's object do not reach the record.
        /// </summary>
        public SessionState sessionState;
    } // SessionStateData
}
