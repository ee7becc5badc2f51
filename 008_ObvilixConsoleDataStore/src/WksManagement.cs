/*
 * Sorts the workstations in the console data store into managed, unmanaged, discovered and
 * reported groups, and links workstations found by network discovery to the records of
 * workstations that report through an agent. Most lookups fetch a fixed set of core status items
 * as a DataTable and filter it with DataTable.Select expressions. Those expressions are built from
 * the IsDiscovered flag, the agent's last event, names, domain or workgroup, IP addresses and
 * server id. When a discovered workstation is resolved, a lazily built map from discovered-style
 * ids to managed ids is checked first, and the protected update and remove methods keep that map
 * current. Discovered workstations that match nothing are written to the store with IsDiscovered
 * set, and CullUnusedDiscoveredWks deletes discovered records the console no longer lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using Obvilix.Console.Common;
using Obvilix.Console.Framework;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Core;
using Obvilix.Server.Common;
using Obvilix.Server.SDK;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Every query goes through the data store helper given at construction. The map and the status
    /// item list are cached per instance once first used.
    /// </summary>
    public class WksManagement
    {
        /// <summary>
        /// Keys are ids generated the way a discovered workstation's id is generated, from a
        /// reported workstation's netbios name with its DNS domain or NetBIOS workgroup. Values are
        /// that reported workstation's id. Stays null until DiscoveredWorkstationMap is first read.
        /// </summary>
        private Dictionary<WorkstationId, WorkstationId> m_DiscoveredWorkstationMap;
        /// <summary>
        /// Cached list of the status items that ExecuteSelectQuery fetches; built once by
        /// CoreStatusItems.
        /// </summary>
        private List<StatusItemId> m_CoreStatusItems;

        /// <summary>
        /// The server id is kept in string form because that form is passed to GenerateId whenever
        /// ids are derived from discovered names.
        /// </summary>
        public WksManagement( ServerId serverId, DataStoreAccessHelper dsa )
        {
            ServerId = serverId.ToString();
            DataStoreAccess = dsa;
        }

        private Dictionary<WorkstationId, WorkstationId> DiscoveredWorkstationMap
        {
            get
            {
                if( m_DiscoveredWorkstationMap == null )
                {
                    m_DiscoveredWorkstationMap = new Dictionary<WorkstationId, WorkstationId>();

                    // The field is set before this call because UpdateDiscoveredIds locks on this
                    // same property; if the field were still null, reading the property there
                    // would start this build again and recurse. The first reader pays for two
                    // status queries: one for the reported list and one inside
                    // UpdateDiscoveredIds.
                    List<WorkstationId> workstations = GetAllReportedWorkstations();
                    UpdateDiscoveredIds( workstations );
                }

                return m_DiscoveredWorkstationMap;
            }
        }

        private String ServerId
        {
            get;
            set;
        }

        private DataStoreAccessHelper DataStoreAccess
        {
            get;
            set;
        }

        private List<StatusItemId> CoreStatusItems
        {
            get
            {
                if( m_CoreStatusItems == null )
                {
                    // Each item requested here becomes a column of the DataTable that
                    // ExecuteSelectQuery filters. DataTable.Select fails on a column name it
                    // cannot find, so a column used by a new filter expression has to be fetched
                    // through this list.
                    List<StatusItemId> statusItems = new List<StatusItemId>();
                    statusItems.Add( StatusItemIdConstants.CoreVersion );
                    statusItems.Add( StatusItemIdConstants.DomainDns );
                    statusItems.Add( StatusItemIdConstants.IpAdapters );
                    statusItems.Add( StatusItemIdConstants.Ips );
                    statusItems.Add( StatusItemIdConstants.IsDiscovered );
                    statusItems.Add( StatusItemIdConstants.Macs );
                    statusItems.Add( StatusItemIdConstants.Name );
                    statusItems.Add( StatusItemIdConstants.NetBiosName );
                    statusItems.Add( StatusItemIdConstants.StatusFlags );
                    statusItems.Add( StatusItemIdConstants.WksAgentLastEvent );
                    statusItems.Add( StatusItemIdConstants.WksPortNo );
                    statusItems.Add( StatusItemIdConstants.WorkgroupNetBios );
                    statusItems.Add( StatusItemIdConstants.ServerId );

                    m_CoreStatusItems = statusItems;
                }

                return m_CoreStatusItems;
            }
        }

        /// <summary>
        /// Managed means not flagged discovered and with a last agent event other than uninstall;
        /// GetWorkstationsByFilter lists every filter.
        /// </summary>
        public List<WorkstationId> GetAllManagedWorkstations()
        {
            return GetWorkstationsByFilter( AgentState.ManagedAgent );
        }

        /// <summary>
        /// AnyUnmanaged combines workstations whose agent was uninstalled with discovered entries.
        /// </summary>
        public List<WorkstationId> GetAllUnmanagedWorkstations()
        {
            return GetWorkstationsByFilter( AgentState.AnyUnmanaged );
        }

        public List<WorkstationId> GetAllDiscoveredWorkstations()
        {
            return GetWorkstationsByFilter( AgentState.DiscoveredAgent );
        }

        /// <summary>
        /// Keeps only the ids from listToPickFrom that are flagged discovered; an empty input
        /// yields an empty list without touching the data store.
        /// </summary>
        public List<WorkstationId> GetDiscoveredWokstations( List<WorkstationId> listToPickFrom )
        {
            AgentState requestedWksState = AgentState.DiscoveredAgent;
            return FilterFromExistingList( listToPickFrom, requestedWksState );
        }

        /// <summary>
        /// Reported means not flagged discovered, or with a last agent event of uninstall or
        /// initialize. This list seeds the discovered-to-managed map.
        /// </summary>
        public List<WorkstationId> GetAllReportedWorkstations()
        {
            return GetWorkstationsByFilter( AgentState.ReportedAgent );
        }

        /// <summary>
        /// Same restriction to listToPickFrom as GetDiscoveredWokstations, with the reported
        /// filter.
        /// </summary>
        public List<WorkstationId> GetReportedWokstations( List<WorkstationId> listToPickFrom )
        {
            AgentState requestedWksState = AgentState.ReportedAgent;
            return FilterFromExistingList( listToPickFrom, requestedWksState );
        }

        /// <summary>
        /// Returns the existing id when GetWorkstationId finds one, otherwise writes a new
        /// discovered record. A failure while writing is traced and leaves the result null, so
        /// callers must handle null.
        /// </summary>
        public WorkstationId GetOrCreateWorkstationId( DiscoveredWorkstation discWks )
        {
            WorkstationId id = GetWorkstationId( discWks );
            if( id == null )
            {
                try
                {
                    id = CreateNewDiscoveredEntry( discWks );
                }
                catch( Exception excep )
                {
                    m_tracer.Error( "Got exception in GetOrCreateWorkstationId()", excep );
                }
            }

            return id;
        }

        /// <summary>
        /// For ordinary workstations this resolves the id in three steps: the discovered-to-managed
        /// map, then the record stored under the generated id, then a name-and-group search of the
        /// data store. Workstations with IsNovellLdapWorkstation set skip the first two steps and
        /// are searched by name and network address. Null means nothing matched and nothing was
        /// written.
        /// </summary>
        public WorkstationId GetWorkstationId( DiscoveredWorkstation discWks )
        {
            // Built from the discovered data plus this instance's server id; this is the same key
            // form that UpdateDiscoveredIds stores in the map.
            WorkstationId id = discWks.GenerateId( ServerId );

            StatusDataResult status;

            if( !discWks.IsNovellLdapWorkstation )
            {
                String strNewName = discWks.Name;

                String strNewDomain = discWks.DomainOrWorkgroup;

                String strExistName = null;
                String strExistNetbios = null;
                String strExistDomainDns = null;
                String strExistWorkgroupNetbios = null;

                // Check the map first - it is a map of discover id to managed id.
                // We will only find a match in the map if the managed workstation generated an entry in the map that
                // matches what is being reported now.  This covers the false positive case where the reported / managed
                // workstation is (name, domainnetbios) but actually matches the discovered workstation
                // with (name, domaindns).
                WorkstationId managedId = FindManagedMatch( id );
                if( managedId != null )
                {
                    m_tracer.Trace( String.Format( "Found managed id {0} for discovered workstation {1}", managedId, id ) );
                    return managedId;
                }

                // Get the current status of the machine with that id and compare its names
                // with the discovered ones to detect a collision.
                List<WorkstationId> workstations = new List<WorkstationId>();
                workstations.Add( id );

                // Only the generated id is requested. An empty result means no record uses it yet,
                // and null is returned so GetOrCreateWorkstationId can create a record under that
                // id.
                status = DataStoreAccess.GetStatusData( workstations );
                if( status.Data.Count == 0 )
                {
                    return null;
                }

                WorkstationStatus existingStatus = status.Data[id];
                strExistName = (string)existingStatus.GetStatusItemValue( StatusItemIdConstants.Name );
                strExistNetbios = (string)existingStatus.GetStatusItemValue( StatusItemIdConstants.NetBiosName );
                strExistDomainDns = (string)existingStatus.GetStatusItemValue( StatusItemIdConstants.DomainDns );
                strExistWorkgroupNetbios = (string)existingStatus.GetStatusItemValue( StatusItemIdConstants.WorkgroupNetBios );

                // The name matches when the discovered name equals either the stored Name or
                // NetBiosName, ignoring case under the current culture; a null stored value simply
                // fails Equals. Example: discovered ("PC01", "CORP") against stored NetBiosName
                // "PC01" and WorkgroupNetBios "corp" matches on both tests.
                bool boolStrNameMatch = strNewName.Equals( strExistName, StringComparison.CurrentCultureIgnoreCase ) ||
                                        strNewName.Equals( strExistNetbios, StringComparison.CurrentCultureIgnoreCase );
                bool boolStrDomainMatch = strNewDomain.Equals( strExistDomainDns, StringComparison.CurrentCultureIgnoreCase ) ||
                                          strNewDomain.Equals( strExistWorkgroupNetbios, StringComparison.CurrentCultureIgnoreCase );
                // Both tests must hold. A record with the same name in another domain counts as a
                // collision and falls through to the search below.
                if( boolStrNameMatch && boolStrDomainMatch )
                {
                    // New WKS matching the existing WKS: Found existing discovered workstation - return existing WorkstationId
                    m_tracer.Trace( String.Format( "Found existing discovered workstation with no collision {0}", id ) );
                    return id;
                }
                else
                {
                    // We are dealing with a collision scenario : the original WorkstationId was generic (and likely based on IP address) but it
                    // collided with an existing machine.  Toggle naming strategy to randomized and fall through to generate a new WksID
                    string str = String.Format( "WorkstationId {0} ({1},{2}) collided with an existing workstation ({3},{4}).  Generating a random id", id, discWks.Name, discWks.DomainOrWorkgroup, strExistName, strExistDomainDns );
                    m_tracer.Trace( str );
                }
            }

            // Reached on a collision or for any workstation with IsNovellLdapWorkstation set. The
            // flag stays set on discWks, so a later GenerateId on the same object sees it, such as
            // the call in CreateNewDiscoveredEntry when this method returns null.
            discWks.RandomizeWorkstationId = true;

            // Create new id for non-novell ldap workstation
            String discoveryName = discWks.Name;

            if( !discWks.IsNovellLdapWorkstation )
            {
                string discoveryGroupName = discWks.DomainOrWorkgroup;
                // The single group name fills both the DNS domain and NetBIOS workgroup slots.
                // ReportedAndDiscoveredAgent adds no IsDiscovered condition, so reported and
                // discovered records are both candidates, and the first returned row wins.
                id = GetManagedDiscoveredMatch( discoveryName, discoveryName, discoveryGroupName, discoveryGroupName, DiscoveredState.ReportedAndDiscoveredAgent );
            }
            else
            {
                // This is how novell filters the match stratgegy - we can do the same here.
                String discoveryGroupName = discWks.NetworkAddress;
                // The network address string is split on commas into IP substring conditions, and
                // both Name and NetBiosName are compared with the discovered name.
                id = GetManagedDiscoveredMatch( discoveryName, discoveryName, discoveryGroupName, DiscoveredState.ReportedAndDiscoveredAgent );
            }

            return id;
        }

        /// <summary>
        /// Lists discovered records that look like the same machine as a non-discovered
        /// workstation. The first search matches its name or netbios name with its DNS domain or
        /// workgroup; the second matches its names with any of its IPs. An id found by both
        /// searches appears twice. An unknown or discovered input id gives an empty list.
        /// </summary>
        public List<WorkstationId> GetMatchingDiscoveredWkss( WorkstationId managedWksId )
        {
            List<WorkstationId> results = new List<WorkstationId>();

            List<WorkstationId> workstations = new List<WorkstationId>();
            workstations.Add( managedWksId );

            StatusDataResult status = DataStoreAccess.GetStatusData( ObvilixCoreConstants.CoreLoadinProductId, workstations );

            if( status.Data.ContainsKey( managedWksId ) )
            {
                // Traces a failed assertion when a discovered id is passed in; the following check
                // still returns an empty list for it.
                m_tracer.Assert( !IsDiscoveredStatus( status.Data[managedWksId] ), "GetMatchingDiscoveredWkss" );

                if( !IsDiscoveredStatus( status.Data[managedWksId] ) )
                {
                    WorkstationStatus curr = status.Data[managedWksId];

                    string strName = (string)curr.GetStatusItemValue( StatusItemIdConstants.Name );
                    string strNetBios = (string)curr.GetStatusItemValue( StatusItemIdConstants.NetBiosName );
                    string strDomainDNS = (string)curr.GetStatusItemValue( StatusItemIdConstants.DomainDns );
                    string strWorkGroupNetBios = (string)curr.GetStatusItemValue( StatusItemIdConstants.WorkgroupNetBios );

                    List<WorkstationId> domainNetBiosMatches = GetManagedDiscoveredMatchList( strName, strNetBios, strDomainDNS, strWorkGroupNetBios, DiscoveredState.DiscoveredAgent );
                    results.AddRange( domainNetBiosMatches );

                    string strIps = (string)curr.GetStatusItemValue( StatusItemIdConstants.Ips );
                    // The IP search runs only when all three values are present, because the IP
                    // string is split on commas and a null string would throw there.
                    if( strName != null && strNetBios != null && strIps != null )
                    {
                        List<WorkstationId> networkAddressMatches = GetManagedDiscoveredMatchList( strName, strNetBios, strIps, DiscoveredState.DiscoveredAgent );
                        results.AddRange( networkAddressMatches );
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Reported here means the record exists and has a non-empty CoreVersion, read from the
        /// core product's status items only.
        /// </summary>
        public bool IsReportedWks( WorkstationId wksId )
        {
            List<WorkstationId> workstations = new List<WorkstationId>();
            workstations.Add( wksId );

            StatusDataResult status = DataStoreAccess.GetStatusData( ObvilixCoreConstants.CoreLoadinProductId, workstations );

            bool workstationPresent = status.Data.ContainsKey( wksId );
            bool wksReported = false;
            if( workstationPresent )
            {
                wksReported = IsCoreVersionSet( status.Data[wksId] );
            }

            return workstationPresent && wksReported;
        }

        /// <summary>
        /// An id with no record in the data store counts as not discovered.
        /// </summary>
        public bool IsDiscoveredWks( WorkstationId wksId )
        {
            List<WorkstationId> workstations = new List<WorkstationId>();
            workstations.Add( wksId );

            Dictionary<WorkstationId, bool> wksDiscState = IsDiscoveredWks( workstations );
            bool discoveredWks = false;
            if( wksDiscState.ContainsKey( wksId ) )
            {
                discoveredWks = wksDiscState[wksId];
            }

            return discoveredWks;
        }

        /// <summary>
        /// Every input id gets an entry, false when the store has no record for it. An id listed
        /// twice makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<WorkstationId, bool> IsDiscoveredWks( List<WorkstationId> wksIdList )
        {
            StatusDataResult status = DataStoreAccess.GetStatusData( wksIdList );
            Dictionary<WorkstationId, bool> wksList = new Dictionary<WorkstationId, bool>();

            foreach( WorkstationId wksId in wksIdList )
            {
                bool discoveredWks = false;
                if( status.Data.ContainsKey( wksId ) )
                {
                    discoveredWks = IsDiscoveredStatus( status.Data[wksId] );
                }

                wksList.Add( wksId, discoveredWks );
            }

            return wksList;
        }

        /// <summary>
        /// Unlike IsDiscoveredWks, ids with no record are left out, so the result can hold fewer
        /// entries than the input. IsDiscovered true gives DiscoveredAgent; otherwise an uninstall
        /// as last agent event gives UnManagedAgent; otherwise ManagedAgent. Duplicate input ids
        /// make Add throw.
        /// </summary>
        public Dictionary<WorkstationId, AgentState> GetAgentState( List<WorkstationId> wksIdList )
        {
            Dictionary<WorkstationId, WorkstationStatus> status = DataStoreAccess.GetStatusData( wksIdList ).Data;

            Dictionary<WorkstationId, AgentState> stateList = new Dictionary<WorkstationId, AgentState>();

            foreach( WorkstationId curWksId in wksIdList )
            {
                // UnknownAgent is only a starting value; it never reaches the result because ids
                // without a record are skipped.
                AgentState currState = AgentState.UnknownAgent;

                if( status.ContainsKey( curWksId ) )
                {
                    WorkstationStatus curRow = status[curWksId];

                    if( IsDiscoveredStatus( curRow ) )
                    {
                        currState = AgentState.DiscoveredAgent;
                    }
                    else if( IsUninstalledStatus( curRow ) )
                    {
                        currState = AgentState.UnManagedAgent;
                    }
                    else
                    {
                        currState = AgentState.ManagedAgent;
                    }

                    stateList.Add( curWksId, currState );
                }
            }

            return stateList;
        }

        /// <summary>
        /// Same order of tests as the list overload, but on status that was already fetched, so no
        /// data store call is made.
        /// </summary>
        public Dictionary<WorkstationId, AgentState> GetAgentState( Dictionary<WorkstationId, WorkstationStatus> statusData )
        {
            Dictionary<WorkstationId, AgentState> stateList = new Dictionary<WorkstationId, AgentState>();

            foreach( KeyValuePair<WorkstationId, WorkstationStatus> wksState in statusData )
            {
                WorkstationStatus currRow = wksState.Value;
                if( IsDiscoveredStatus( currRow ) )
                {
                    stateList[wksState.Key] = AgentState.DiscoveredAgent;
                }
                else if( IsUninstalledStatus( currRow ) )
                {
                    stateList[wksState.Key] = AgentState.UnManagedAgent;
                }
                else
                {
                    stateList[wksState.Key] = AgentState.ManagedAgent;
                }
            }

            return stateList;
        }

        /// <summary>
        /// Collapses agent states onto two management states: ManagedAgent becomes ManagedState,
        /// while UnManagedAgent and DiscoveredAgent become UnManagedState. Only ids found in the
        /// store appear, because GetAgentState drops the rest.
        /// </summary>
        public Dictionary<WorkstationId, ManagementState> GetManagementState( List<WorkstationId> wksIdList )
        {
            Dictionary<WorkstationId, AgentState> agentStates = GetAgentState( wksIdList );
            Dictionary<WorkstationId, ManagementState> managementStates = new Dictionary<WorkstationId, ManagementState>();

            foreach( KeyValuePair<WorkstationId, AgentState> agentState in agentStates )
            {
                ManagementState currState = ManagementState.UnknownState;

                AgentState currentAgentState = agentState.Value;

                switch( currentAgentState )
                {
                    case AgentState.ManagedAgent:
                        currState = ManagementState.ManagedState;
                        break;
                    case AgentState.UnManagedAgent:
                    case AgentState.DiscoveredAgent:
                        // fall through
                        currState = ManagementState.UnManagedState;
                        break;
                    // GetAgentState produces only the three states handled above, so results from
                    // it never take this branch; such an entry would keep UnknownState.
                    default:
                        break;
                }

                WorkstationId key = agentState.Key;
                managementStates.Add( key, currState );
            }

            return managementStates;
        }

        /// <summary>
        /// Combines the states of a selection as flags. All managed gives ManagedState, all
        /// uninstalled or discovered gives UnManagedState, and a mix ORs both in. An empty
        /// selection, or one with no stored records, returns UnknownState unchanged.
        /// </summary>
        public ManagementState GetSelectionManagementStatus( List<WorkstationId> selectedWksIds )
        {
            ManagementState wssMgmtState = ManagementState.UnknownState;

            if( selectedWksIds.Count > 0 )
            {
                Dictionary<WorkstationId, AgentState> selectionState = GetAgentState( selectedWksIds );

                foreach( KeyValuePair<WorkstationId, AgentState> wksState in selectionState )
                {
                    switch( wksState.Value )
                    {
                        case AgentState.ManagedAgent:
                            wssMgmtState |= ManagementState.ManagedState;
                            break;
                        case AgentState.UnManagedAgent:
                        case AgentState.DiscoveredAgent:
                            wssMgmtState |= ManagementState.UnManagedState;
                            break;
                    }

                    // This break is outside the switch, so it ends the foreach as soon as the
                    // accumulated flags equal AnyState, and the remaining entries are not
                    // examined.
                    if( wssMgmtState == ManagementState.AnyState )
                    {
                        break;
                    }
                }
            }

            return wssMgmtState;
        }

        /// <summary>
        /// A missing value counts as not discovered; a present value is unboxed as bool.
        /// </summary>
        public static bool IsDiscoveredStatus( WorkstationStatus wksStatus )
        {
            return (bool)( wksStatus[StatusItemIdConstants.IsDiscovered].Value ?? false );
        }

        /// <summary>
        /// Removes from the store every discovered record whose id is absent from
        /// allConsoleDiscoveredWks. Console ids that are not discovered records in the store, and
        /// repeated console ids, have no effect. Non-discovered records are never removed here.
        /// </summary>
        public void CullUnusedDiscoveredWks( List<WorkstationId> allConsoleDiscoveredWks )
        {
            List<WorkstationId> allDbDiscoveredWks = GetAllDiscoveredWorkstations();

            m_tracer.Trace( String.Format( "CullUnusedDiscoveredWks: # Discovered workstations in DB: {0}", allDbDiscoveredWks.Count ) );

            // Create map of all find db performant access
            Dictionary<WorkstationId, bool> wksFound = new Dictionary<WorkstationId, bool>();

            // The dictionary gives constant-time lookups for the console list below; each store id
            // starts unmarked.
            foreach( WorkstationId wksId in allDbDiscoveredWks )
            {
                wksFound.Add( wksId, false );
            }

            m_tracer.Trace( String.Format( "CullUnusedDiscoveredWks: # Discovered workstations in conosle: {0} (note: that value can incluce double entries)", allConsoleDiscoveredWks.Count ) );

            // Go through all new discovered WKS and removed the ones that we found
            // from the "to remove" list
            foreach( WorkstationId consoleDiscWks in allConsoleDiscoveredWks )
            {
                if( wksFound.ContainsKey( consoleDiscWks ) )
                {
                    wksFound[consoleDiscWks] = true;
                }
            }

            List<WorkstationId> workstationsToRemove = new List<WorkstationId>();

            foreach( KeyValuePair<WorkstationId, bool> wksId in wksFound )
            {
                if( wksId.Value == false )
                {
                    WorkstationId wksToRemove = wksId.Key;
                    workstationsToRemove.Add( wksToRemove );
                }
            }

            m_tracer.Trace( String.Format( "CullUnusedDiscoveredWks: # DB Discovered workstations that need to be removed: {0}", workstationsToRemove.Count ) );

            // Now remove the all the entries that are discovered entries we didnt see
            if( workstationsToRemove.Count > 0 )
            {
                // All unmarked ids are removed in one call, which is skipped when there is nothing
                // to remove.
                DataStoreAccess.RemoveWorkstation( workstationsToRemove );
            }
        }

        /// <summary>
        /// Checks set of existing workstations in the datastore (constrained based on name/groupname)
        /// for workstations that match the passed name and group name.
        /// </summary>
        /// <param name="name">Name of the workstation discovered (netbios or whatever)</param>
        /// <param name="groupName">group name or domain of the discovered workstation</param>
        /// <param name="ipAddress">IP address of the discovered workstation</param>
        /// <param name="matchingWksId">The workstation id that this workstation data matches (out, may be null if no match found at all)</param>
        /// <returns>The state of the match</returns>
        public DiscoveredState MatchReportedAndDiscovered( string name, string groupName, string ipAddress, out WorkstationId matchingWksId )
        {
            // Up to four searches run, stopping at the first hit: reported then discovered by name
            // and group, then reported then discovered by name and IP. At each level a reported
            // record wins over a discovered one.
            DiscoveredState state = DiscoveredState.UnknownDiscovered;

            // Check reported "real" workstations first.
            // If we find a match, skip the discovered update logic
            matchingWksId = GetManagedDiscoveredMatch(
                name, name,
                groupName, groupName,
                DiscoveredState.ReportedAgent );
            if( matchingWksId != null )
            {
                state = DiscoveredState.ReportedAgent;
            }
            else
            {
                // No reported match found, check for a discovered one
                matchingWksId = GetManagedDiscoveredMatch(
                name, name,
                groupName, groupName,
                DiscoveredState.DiscoveredAgent );
                if( matchingWksId == null )
                {
                    state = DiscoveredState.UnknownDiscovered;
                }
                else
                {
                    state = DiscoveredState.DiscoveredAgent;
                }
            }

            if( state == DiscoveredState.UnknownDiscovered )
            {
                // No exact match found.  Check ip addresses next.
                matchingWksId = GetManagedDiscoveredMatch( name, name, ipAddress, DiscoveredState.ReportedAgent );
                if( matchingWksId != null )
                {
                    state = DiscoveredState.ReportedAgent;
                }
                else
                {
                    // No reported match found, check for a discovered one
                    matchingWksId = GetManagedDiscoveredMatch( name, name, ipAddress, DiscoveredState.DiscoveredAgent );
                    if( matchingWksId == null )
                    {
                        state = DiscoveredState.UnknownDiscovered;
                    }
                    else
                    {
                        state = DiscoveredState.DiscoveredAgent;
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// True unless the list carries an IsDiscovered item whose value is true; a list without
        /// that item counts as managed. The value is unboxed as bool.
        /// </summary>
        internal bool StatusIsForManagedWorkstation( List<StatusItem> newItemStatusList )
        {
            bool discoveredWks = false;
            StatusItem discoveredValue = newItemStatusList.Find( StatusIsDiscovered );
            if( discoveredValue != null )
            {
                discoveredWks = (bool)discoveredValue.Value;
            }

            return discoveredWks == false;
        }

        /// <summary>
        /// update the internal dictionary map of discovered id to managed id
        /// </summary>
        protected void UpdateDiscoveredIds( IEnumerable<WorkstationId> workstations )
        {
            // Fetches netbios name, workgroup and DNS domain in one call. For each given
            // workstation it then generates up to two discovered-style ids and maps both to that
            // workstation: (netbios, DNS domain) when the domain is non-empty, and (netbios,
            // workgroup) always. Existing keys are overwritten, so the last workstation to produce
            // an id owns it. A workstation missing from the result still gets an entry generated
            // from empty name and workgroup.
            lock( DiscoveredWorkstationMap )
            {
                List<StatusItemId> queryProperties = new List<StatusItemId>()
                {
                    StatusItemIdConstants.NetBiosName,
                    StatusItemIdConstants.WorkgroupNetBios,
                    StatusItemIdConstants.DomainDns
                };
                StatusDataResult statusData = DataStoreAccess.GetStatusData( queryProperties );
                foreach( WorkstationId wks in workstations )
                {
                    string netBiosName = string.Empty;
                    string workgroupNetBios = string.Empty;
                    string domainDns = string.Empty;
                    if( statusData.Data.ContainsKey( wks ) )
                    {
                        WorkstationStatus wksData = statusData.Data[wks];
                        netBiosName = (string)wksData.GetStatusItemValue( StatusItemIdConstants.NetBiosName );
                        workgroupNetBios = (string)wksData.GetStatusItemValue( StatusItemIdConstants.WorkgroupNetBios );
                        domainDns = (string)wksData.GetStatusItemValue( StatusItemIdConstants.DomainDns );
                    }
                    
                    if ( !string.IsNullOrEmpty( domainDns ) )
                    {
                        DiscoveredWorkstation discWks = new DiscoveredWorkstation( netBiosName, domainDns, null );
                        WorkstationId discId = discWks.GenerateId( ServerId );
                        m_tracer.Trace( String.Format( "Generated discovered workstation id {0} for managed workstation ({1}, {2}, {3})",
                            discId,
                            wks,
                            discWks.Name,
                            discWks.DomainOrWorkgroup ) );
                        m_DiscoveredWorkstationMap[discId] = wks;
                    }

                    DiscoveredWorkstation discWks2= new DiscoveredWorkstation( netBiosName, workgroupNetBios, null );
                    WorkstationId discId2 = discWks2.GenerateId( ServerId );
                    m_tracer.Trace( String.Format( "Generated discovered workstation id {0} for managed workstation ({1}, {2}, {3})",
                        discId2,
                        wks,
                        discWks2.Name,
                        discWks2.DomainOrWorkgroup ) );
                    m_DiscoveredWorkstationMap[discId2] = wks;
                }
            }
        }

        protected void UpdateDiscoveredIds( Dictionary<WorkstationId, List<WorkstationId>> switches )
        {
            // Each key is a managed id and each value lists discovered ids that should now resolve
            // to it; any earlier mapping for those discovered ids is replaced.
            lock( DiscoveredWorkstationMap )
            {
                foreach( KeyValuePair<WorkstationId, List<WorkstationId>> wksId in switches )
                {
                    foreach( WorkstationId discId in wksId.Value )
                    {
                        m_tracer.Trace( String.Format( "Mapping discovered id {0} to managed id {1}", discId, wksId.Key ) );
                        m_DiscoveredWorkstationMap[discId] = wksId.Key;
                    }
                }
            }
        }

        protected void RemoveDiscoveredIds( IEnumerable<WorkstationId> workstations )
        {
            // Map keys are discovered ids, so the ids passed here are removed as keys; ids that
            // are not present are ignored by Remove.
            lock( DiscoveredWorkstationMap )
            {
                foreach( WorkstationId wksId in workstations )
                {
                    m_DiscoveredWorkstationMap.Remove( wksId );
                }
            }
        }

        private WorkstationId FindManagedMatch( WorkstationId id )
        {
            // Reading the property builds the map on the first call. A hit means the discovered id
            // was derived from a reported workstation's names.
            lock( DiscoveredWorkstationMap )
            {
                WorkstationId managedEntry;
                if( DiscoveredWorkstationMap.TryGetValue( id, out managedEntry ) )
                {
                    return managedEntry;
                }

                return null;
            }
        }

        /// <summary>
        /// Writes a minimal status record for a discovered workstation. The name is stored as both
        /// machine name and netbios name, the domain or workgroup as both DNS domain and NetBIOS
        /// workgroup, and IsDiscovered as true. IP addresses are added for entries with
        /// IsNovellLdapWorkstation set. These are the columns the name, group and IP searches read.
        /// </summary>
        private WorkstationId CreateNewDiscoveredEntry( DiscoveredWorkstation newDiscWks )
        {
            // The id is generated again here, so if GetWorkstationId has set
            // RandomizeWorkstationId on the same object, this call sees that flag.
            WorkstationId id = newDiscWks.GenerateId( ServerId );

            List<StatusItem> nameStatusList = new List<StatusItem>();
            StatusItem statusItem = new StatusItem( ObvilixCoreConstants.CoreLoadinProductId, "MachineName", StatusItemType.String, newDiscWks.Name );
            nameStatusList.Add( statusItem );
            StatusItem statusItemNetBios = new StatusItem( ObvilixCoreConstants.CoreLoadinProductId, "MachineNetBiosName", StatusItemType.String, newDiscWks.Name );
            nameStatusList.Add( statusItemNetBios );
            StatusItem statusItemWgNbios = new StatusItem( ObvilixCoreConstants.CoreLoadinProductId, "WorkgroupNetBios", StatusItemType.String, newDiscWks.DomainOrWorkgroup );
            nameStatusList.Add( statusItemWgNbios );
            StatusItem statusItemDomainDns = new StatusItem( ObvilixCoreConstants.CoreLoadinProductId, "DomainDns", StatusItemType.String, newDiscWks.DomainOrWorkgroup );
            nameStatusList.Add( statusItemDomainDns );

            StatusItem statusItemDisc = new StatusItem( ObvilixCoreConstants.CoreLoadinProductId, "IsDiscovered", StatusItemType.Boolean, "true" );
            nameStatusList.Add( statusItemDisc );

            if( newDiscWks.IsNovellLdapWorkstation )
            {
                StatusItem statusItemIpAddresses = new StatusItem( ObvilixCoreConstants.CoreLoadinProductId, "IpAddresses", StatusItemType.String, newDiscWks.NetworkAddress );
                nameStatusList.Add( statusItemIpAddresses );
            }

            WorkstationStatus wksStatus = new WorkstationStatus( id, nameStatusList );

            DataStoreAccess.UpdateStatus( wksStatus );

            return id;
        }

        /// <summary>
        /// Predicate for List.Find in StatusIsForManagedWorkstation.
        /// </summary>
        private bool StatusIsDiscovered( StatusItem statusItem )
        {
            return StatusItemIdConstants.IsDiscovered.Equals( statusItem.StatusItemId );
        }

        private bool StatusItemIsNote( StatusItem item )
        {
            return StatusItemIdConstants.Note.Equals( item.StatusItemId );
        }

        /// <summary>
        /// Computes a match for the given name on the unmanaged workstations in Console.
        /// There will be three parts of this test.
        ///    1. Name match - the name and netbios names of the discover workstation must match the name of discovered in console
        ///    2. Domain match - the domain/workgroup of the discovery workstation must match the domain or workgroup of an agent
        ///    3. Workstation state - we can filter for discovered, discovered + reported or reported.
        /// </summary>
        private WorkstationId GetManagedDiscoveredMatch( string name, string netBiosName, string domainDns, string workgroupNetBios, DiscoveredState matchType )
        {
            // Returns the first matching row's id, or null. When several rows match, the count is
            // traced and only the first is kept, in the order DataTable.Select returned them.
            List<WorkstationId> machMatches = GetManagedDiscoveredMatchList( name, netBiosName, domainDns, workgroupNetBios, matchType );

            WorkstationId match = null;
            if( machMatches.Count >= 1 )
            {
                match = machMatches[0];
                if( machMatches.Count > 1 )
                {
                    m_tracer.Trace( "In GetManagedDiscoveredMatch(), " + machMatches.Count.ToString() + " managed workstation matched (should be 1 or 0)" );
                }
            }
            return match;
        }

        private WorkstationId GetManagedDiscoveredMatch( string name, string netBiosName, string networkAddresses, DiscoveredState matchType )
        {
            // IP variant: returns the first row's id or null, without a trace when several rows
            // match.
            List<WorkstationId> machMatches = GetManagedDiscoveredMatchList( name, netBiosName, networkAddresses, matchType );

            WorkstationId match = null;
            if( machMatches.Count >= 1 )
            {
                match = machMatches[0];
            }
            return match;
        }

        /// <summary>
        /// Doubles single quotes so a value placed inside '...' in a DataTable.Select expression
        /// stays one literal; O'Brien becomes O''Brien. Null passes through, and String.Format then
        /// writes it as an empty string.
        /// </summary>
        private string SafeEscapeQuotes( string data )
        {
            if( data == null )
            {
                return data;
            }

            return data.Replace( "\'", "''" );
        }

        private List<WorkstationId> GetManagedDiscoveredMatchList( string name, string netBiosName, string domainDns, string workgroupNetBios, DiscoveredState matchType )
        {
            // Example: domainDns "corp.local" and workgroupNetBios "CORP" give ({WorkgroupNetBios
            // column} = 'CORP' OR {DomainDns column} = 'corp.local'), so a stored record matches
            // on either its workgroup or its domain. Callers that pass one value for both compare
            // it against both columns.
            string discoveryWhereClauseStrategy = String.Format( "({0} = '{1}' OR {2} = '{3}')",
                SafeEscapeQuotes( StatusColumnName.WorkgroupNetBios ),
                SafeEscapeQuotes( workgroupNetBios ),
                SafeEscapeQuotes( StatusColumnName.DomainDns ),
                SafeEscapeQuotes( domainDns ) );

            string query = GetQueryForMatching( SafeEscapeQuotes( name ), SafeEscapeQuotes( netBiosName ), matchType, discoveryWhereClauseStrategy );
            DataTable matchesTable = ExecuteSelectQuery( query );
            return BuildWksIdListFromResult( matchesTable );
        }

        private List<WorkstationId> GetManagedDiscoveredMatchList( string name, string netBiosName, string networkAddresses, DiscoveredState matchType )
        {
            // Break apart ip address
            string discoveryWhereClauseStrategy = "(";

            List<string> ipAddressesLst = new List<string>( networkAddresses.Split( ',' ) );

            m_tracer.Assert( ipAddressesLst.Count > 0, "GetManagedDiscoveredMatchList(): ipAddresses.Count > 0" );

            int ipCount = 0;
            foreach( string ipAddr in ipAddressesLst )
            {
                string otherWhereClause = ( String.Format( " ({0} LIKE '%{1}%') ", StatusColumnName.IpAddresses, SafeEscapeQuotes( ipAddr ) ) );
                discoveryWhereClauseStrategy = discoveryWhereClauseStrategy + otherWhereClause;
                ipCount++;
                // " OR " goes only between terms, never after the last one.
                if( ipCount < ipAddressesLst.Count )
                {
                    discoveryWhereClauseStrategy += " OR ";
                }
            }

            discoveryWhereClauseStrategy = discoveryWhereClauseStrategy + ")";

            // Check to see if there are any matching managed machines with the exact same machine name (could be more than one- not likely to be precise but it should not make too much difference)
            string query = GetQueryForMatching( SafeEscapeQuotes( name ), SafeEscapeQuotes( netBiosName ), matchType, discoveryWhereClauseStrategy );
            DataTable matchesTable = ExecuteSelectQuery( query );
            return BuildWksIdListFromResult( matchesTable );
        }

        private List<WorkstationId> BuildWksIdListFromResult( DataTable matchesTable )
        {
            List<WorkstationId> matchingDiscovery = new List<WorkstationId>();

            // Each row's MachineId string becomes a WorkstationId, in row order.
            foreach( DataRow dr in matchesTable.Rows )
            {
                try
                {
                    string id = (string)dr["MachineId"];
                    matchingDiscovery.Add( new WorkstationId( id ) );
                }
                catch( KeyNotFoundException )
                {
                    m_tracer.Trace( "Row has no machine id column." );
                }
            }

            return matchingDiscovery;
        }

        private List<WorkstationId> FilterFromExistingList( List<WorkstationId> listToPickFrom, AgentState requestedWksState )
        {
            List<WorkstationId> filteredWksLst;
            // An empty list must not reach GetWorkstationsByFilter, because BuildInClause would
            // return an empty string, which means no restriction, and every workstation in the
            // requested state would come back.
            if( listToPickFrom.Count > 0 )
            {
                // Build in clause and request only workstations that are also in the list that we can pick from
                string inClause = BuildInClause( listToPickFrom );

                filteredWksLst = GetWorkstationsByFilter( requestedWksState, inClause );
            }
            else
            {
                filteredWksLst = new List<WorkstationId>();
            }
            return filteredWksLst;
        }

        private List<WorkstationId> GetWorkstationsByFilter( AgentState wksRequestFilter )
        {
            return GetWorkstationsByFilter( wksRequestFilter, "" );
        }

        /// <summary>
        /// Maps each AgentState to a DataTable.Select condition. ManagedAgent is not discovered and
        /// last event not uninstall; UnManagedAgent is last event uninstall; DiscoveredAgent is
        /// IsDiscovered 'true'; AnyUnmanaged is uninstall OR discovered; ReportedAgent is not
        /// discovered OR uninstall OR initialize. ReportedAndDiscoveredAgent is empty and selects
        /// every row. A non-empty inClause is ANDed on, and UnknownAgent throws ArgumentException.
        /// </summary>
        private List<WorkstationId> GetWorkstationsByFilter( AgentState wksRequestFilter, string inClause )
        {
            // IsDiscovered is compared as the text 'true', and a null value counts as not
            // discovered.
            string isDiscovered = String.Format( "({0} = 'true')", StatusColumnName.IsDiscovered );
            string isNotDiscovered = String.Format( "(({0} is null) OR ({0} <> 'true'))", StatusColumnName.IsDiscovered );
            // Agent events are compared as the enum's numeric value written as text.
            string wksHasUninstalledEvent = String.Format( "({0} = '{1}')", StatusColumnName.WksAgentLastEvent, (uint)ECoreAgentEvent.AgentUninstalled );
            string wksHasInstalledEvent = String.Format( "({0} = '{1}')", StatusColumnName.WksAgentLastEvent, (uint)ECoreAgentEvent.AgentInitialized );
            // This clause excludes only the uninstall event; a workstation with no event or with
            // any other event passes.
            string wksHasNeverInstalledEvent = "(NOT " + wksHasUninstalledEvent + ")";

            string query = null;

            if( wksRequestFilter == AgentState.UnknownAgent )
            {
                throw new ArgumentException( "Unknown not valid filter for retrieving workstations.", "wksRequestFilter" );
            }
            else if( wksRequestFilter == AgentState.ManagedAgent )
            {
                query = " " + isNotDiscovered + " AND " + wksHasNeverInstalledEvent;
            }
            else if( wksRequestFilter == AgentState.UnManagedAgent )
            {
                query = " " + wksHasUninstalledEvent;
            }
            else if( wksRequestFilter == AgentState.DiscoveredAgent )
            {
                query = " " + isDiscovered;
            }
            else if( wksRequestFilter == AgentState.AnyUnmanaged )
            {
                query = " " + wksHasUninstalledEvent + " OR " + isDiscovered;
            }
            else if( wksRequestFilter == AgentState.ReportedAgent )
            {
                // These clauses are joined by OR inside surrounding parentheses. An appended "
                // AND inClause" then applies to the whole condition.
                query = " (" + isNotDiscovered + " OR " + wksHasUninstalledEvent + " OR " + wksHasInstalledEvent + ")";
            }
            else if( wksRequestFilter == AgentState.ReportedAndDiscoveredAgent )
            {
                query = "";
            }

            // include additional clause if any
            if( ( inClause != null ) && ( inClause.Length > 0 ) )
            {
                // An empty query takes the in clause alone, because a leading AND would not parse.
                if( query.Length == 0 )
                {
                    query = inClause;
                }
                else
                {
                    query = query + " AND " + inClause;
                }
            }

            DataTable dataTable = ExecuteSelectQuery( query );
            List<WorkstationId> wksIdList = new List<WorkstationId>();

            foreach( DataRow row in dataTable.Rows )
            {
                WorkstationId id = new WorkstationId( (string)row["MachineId"] );
                wksIdList.Add( id );
            }
            return wksIdList;

        }

        /// <summary>
        /// Every call fetches the CoreStatusItems set from the data store again, so each query
        /// costs one data store request. Rows that pass the filter are imported into a table with
        /// only a MachineId column, the one column callers read. If the result carries no
        /// DataTable, the returned table is empty.
        /// </summary>
        private DataTable ExecuteSelectQuery( string query )
        {
            DataTable dateTable = new DataTable( "WorkstationsThatMatch" );
            dateTable.Columns.Add( "MachineId" );
            StatusDataResult status = DataStoreAccess.GetStatusData( CoreStatusItems );
            if( status.DataTable != null )
            {
                // An empty filter string makes Select return every row.
                DataRow[] rows = status.DataTable.Select( query );
                foreach( DataRow row in rows )
                {
                    dateTable.ImportRow( row );
                }
            }
            return dateTable;
        }

        /// <summary>
        /// A missing last-event value falls back to the enum's default value and is then compared
        /// with AgentUninstalled.
        /// </summary>
        private static bool IsUninstalledStatus( WorkstationStatus wksStatus )
        {
            return (ECoreAgentEvent)( wksStatus[StatusItemIdConstants.WksAgentLastEvent].Value ?? default( ECoreAgentEvent ) ) == ECoreAgentEvent.AgentUninstalled;
        }

        /// <summary>
        /// Only a non-empty string counts; a missing or non-string value gives false.
        /// </summary>
        private static bool IsCoreVersionSet( WorkstationStatus wksStatus )
        {
            string coreVersion = wksStatus[StatusItemIdConstants.CoreVersion].Value as String;

            return coreVersion != null && coreVersion.Length > 0;
        }

        /// <summary>
        /// Builds "(Name = 'n' OR NetBiosName = 'nb') AND &lt;strategy&gt; &lt;IsDiscovered
        /// clause&gt; AND (ServerId = '&lt;id&gt;')". ReportedAgent adds a not-'true'-or-null
        /// condition and DiscoveredAgent adds = 'true'. Any other matchType, such as
        /// ReportedAndDiscoveredAgent, leaves the clause null, which String.Format writes as empty.
        /// Callers escape name and netBiosName before passing them.
        /// </summary>
        private static string GetQueryForMatching( string name, string netBiosName, DiscoveredState matchType, string discoveryWhereClauseStrategy )
        {
            string matchingStrategy = String.Format( "({0} = '{1}' OR {2} = '{3}')", StatusColumnName.Name, name, StatusColumnName.NetBiosName, netBiosName ); // (name = 'bla' or netbios='bla')

            string isDiscoverdWhereClause = null;
            if( matchType == DiscoveredState.ReportedAgent )
            {
                isDiscoverdWhereClause = String.Format( " AND ({0} <> 'true' OR {0} is null)", StatusColumnName.IsDiscovered );
            }
            else if( matchType == DiscoveredState.DiscoveredAgent )
            {
                isDiscoverdWhereClause = String.Format( " AND ({0} = 'true')", StatusColumnName.IsDiscovered );
            }

            // The server id comes from ServerConfig.Instance, not from the ServerId given to the
            // constructor, so only records stored under the configured server match.
            string serverIdMatch = String.Format( "({0} = '{1}')", StatusColumnName.ServerId, ServerConfig.Instance.ServerId );

            string query = String.Format( "{0} AND {1} {2} AND {3}", matchingStrategy, discoveryWhereClauseStrategy, isDiscoverdWhereClause, serverIdMatch );

            return query;
        }

        /// <summary>
        /// Example: ids A and B give "{MachineId column} IN ('A', 'B')", with each id written
        /// through ToString. An empty list gives an empty string, which GetWorkstationsByFilter
        /// treats as no restriction.
        /// </summary>
        private static string BuildInClause( List<WorkstationId> listToPickFrom )
        {
            StringBuilder inQuery = new StringBuilder();
            if( listToPickFrom.Count > 0 )
            {
                inQuery.AppendFormat( "{0} IN (", StatusColumnName.MachineId );
                for( int i = 0; i < listToPickFrom.Count; i++ )
                {
                    if( i == 0 )
                    {
                        inQuery.AppendFormat( "'{0}'", listToPickFrom[i] );
                    }
                    else
                    {
                        inQuery.AppendFormat( ", '{0}'", listToPickFrom[i] );
                    }
                }
                inQuery.Append( ")" );
            }
            return inQuery.ToString();
        }

        /// <summary>
        /// One tracer is shared by all instances, including the static helpers.
        /// </summary>
        private static Tracing m_tracer = new Obvilix.Console.Common.Tracing( "CoreConsole", "DataStoreAccess" );
    }
}
