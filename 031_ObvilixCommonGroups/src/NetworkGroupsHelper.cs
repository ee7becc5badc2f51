/*
 * Builds a group on demand for a non-GUID id starting with "Network" or "LDAP". It walks the
 * discovered network neighbourhood or the LDAP tree, compares the id against path names built from
 * display names, and collects the workstations under the matching node. Each collected workstation
 * is looked up or created as a WorkstationId through WksManagement and added to a
 * DiscoveredWorkstationsClause. The clause is then wrapped in a factory-made rule and filter and
 * returned as a Group. When OperationContext.Current is set, FindNetworkGroup returns false before
 * any discovery runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.ServiceModel;
using System.Text.RegularExpressions;

using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.DataStore.Entities;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.DiscoveryGroupsManager;
using Obvilix.Server.Common;

namespace Obvilix.Common.Groups
{
    public class NetworkGroupsHelper
    {
        private GroupManagerFactoryBase Factory { get; set; }
        private DataStoreAccessHelper DataStore { get; set; }

        internal NetworkGroupsHelper(GroupManagerFactoryBase factory, DataStoreAccessHelper dataStore)
        {
            Factory = factory;
            DataStore = dataStore;
        }

        public bool FindNetworkGroup(GroupId group, out Group item)
        {
            item = null;

            if (!IsNetworkDiscoveryGroup(group))
            {
                return false;
            }

            // No discovery runs while inside a service operation: item stays null and the method
            // returns false.
            if (OperationContext.Current != null)
            {
                return false;
            }

            bool result = false;
            List<WorkstationId> workstations = new List<WorkstationId>();
            string name = string.Empty;

            if (IsNetNeighbourhoodGroup(group))
            {
                // Converts a three-part id to two parts, for example "Network/A/B" to "Network/B",
                // before matching.
                group = TryConvertOldGroupId(group);
                NetNeighbourhoodManager netManager = new NetNeighbourhoodManager();
                NetResource root = netManager.GetRootNetResource();
                // Only the direct children of the root resource are compared, so a deeper network
                // node never matches here.
                foreach (NetNeighbourhoodGroupData netGroup in netManager.DiscoverChildren(ref root).Groups)
                {
                    name = "Network/" + NetNeighbourhoodGroupData.RemoveLeadingBackslashes(netGroup.DisplayName);
                    if (new GroupId(name, false).Equals(group))
                    {
                        PopulateList(workstations, netManager, netGroup);
                        result = true;
                        break;
                    }
                }
            }

            if (IsLdapGroup(group))
            {
                LdapGroupsServer ldapManager = new LdapGroupsServer();
                ldapManager.LoadLdapGroups();

                // For each connection root, the method first compares "LDAP/" plus the node name,
                // then searches the root's subtree depth-first.
                foreach (LdapGroupId ldapGroupId in ldapManager.GetConnectionRoots())
                {
                    LdapGroupData ldapGroup = ldapManager.GetGroupData(ldapGroupId);                    
                    name = "LDAP/" + ldapGroup.Connection.GetNodeName();
                    if (new GroupId(name, false).Equals(group))
                    {
                        PopulateList(workstations, ldapManager, ldapGroup);
                        result = true;
                        break;
                    }

                    // name is passed by value as the parent path and also receives the out value,
                    // so after a match it holds the full matched path, which becomes the group's
                    // name at CreateGroup.
                    result = FindLdapGroup(ldapManager, group, name, ldapGroup, workstations, out name);
                    if (result)
                    {
                        break;
                    }
                }
            }

            if (result)
            {
                WorkstationFilter filter = Factory.CreateFilter();
                Rule rule = Factory.CreateRule();
                DiscoveredWorkstationsClause clause = new DiscoveredWorkstationsClause();
                foreach (WorkstationId workstationId in workstations)
                {
                    // Adding to the HashSet drops any workstation id that was collected twice.
                    clause.Workstations.Add(workstationId);
                }
                rule.Add(clause);
                filter.AddRule(rule);
                GroupInfo groupInfo = Factory.CreateGroup(group, null, name, filter);
                item = new Group(groupInfo);
            }

            return result;
        }

        private GroupId TryConvertOldGroupId(GroupId group)
        {
            GroupId retVal = group;
            string [] parts =  group.ToString().Split('/');
            if (parts.Length == 3)
            {
                retVal = new GroupId("Network/" + parts[2], false);
            }
            return retVal;
        }

        /// <summary>
        /// A GUID id is never treated as a network discovery group.
        /// </summary>
        internal static bool IsNetworkDiscoveryGroup(GroupId group)
        {
            if (group.isGuid)
            {
                return false;
            }

            return IsLdapGroup(group) || IsNetNeighbourhoodGroup(group); 
            
        }

        private static bool IsLdapGroup(GroupId group)
        {
            // The prefix test is case-insensitive and does not require a following slash, so both
            // "ldap/x" and "LDAPx" pass.
            return group.ToString().StartsWith("LDAP", StringComparison.CurrentCultureIgnoreCase);
        }

        private static bool IsNetNeighbourhoodGroup(GroupId group)
        {
            return group.ToString().StartsWith("Network", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Depth-first search that joins each level's DisplayName onto parent with "/".
        /// EndGetChildren waits for the children requested by BeginGetChildren, so each level is
        /// read synchronously. The search stops at the first match, and workstations are collected
        /// only for that node.
        /// </summary>
        private bool FindLdapGroup(LdapGroupsServer ldapManager, GroupId group, string parent, LdapGroupData ldapData, List<WorkstationId> workstations, out string groupName)
        {
            bool result = false;
            groupName = string.Empty;
            var asyncResult = ldapManager.BeginGetChildren(ldapData, null, null);

            foreach (LdapGroupData ldapGroup in ldapManager.EndGetChildren(asyncResult))
            {
                groupName = parent + "/" + ldapGroup.DisplayName;
                if (new GroupId(groupName, false).Equals(group))
                {
                    PopulateList(workstations, ldapManager, ldapGroup);
                    result = true;
                    break;
                }

                // A failed search of a subtree overwrites groupName, so groupName holds a usable
                // value only when result is true.
                result = FindLdapGroup(ldapManager, group, groupName, ldapGroup, workstations, out groupName);
                if (result)
                {
                    break;
                }
            }

            return result;
        }

        private void PopulateList(List<WorkstationId> workstations, NetNeighbourhoodManager netManager, NetNeighbourhoodGroupData netGroup)
        {
            // The method adds nothing inside a service operation and leaves the list unchanged.
            if (OperationContext.Current == null)
            {
                WksManagement dataStore = new WksManagement(ServerConfig.Instance.ServerId, this.DataStore);
                NetResource resource = netGroup.NetResource;
                foreach (var workstation in netManager.DiscoverChildren(ref resource).GetDiscoveredWorkstations())
                {
                    WorkstationId workstationId = dataStore.GetOrCreateWorkstationId(workstation);
                    workstations.Add(workstationId);
                }
            }
        }

        private void PopulateList(List<WorkstationId> workstations, LdapGroupsServer ldapManager, LdapGroupData groupData)
        {
            if (OperationContext.Current == null)
            {
                var dataStore = new WksManagement(ServerConfig.Instance.ServerId, this.DataStore);
                var asyncResult = ldapManager.BeginGetContents(groupData, null, null);
                // Each LDAP entry becomes a DiscoveredWorkstation built from its name, the
                // connection's LDAP domain and its network address.
                foreach (var workstation in ldapManager.EndGetContents(asyncResult).Select(w => new DiscoveredWorkstation(w.m_sName, groupData.Connection.m_sLdapDomain, w.m_sNetworkAddress)))
                {
                    WorkstationId workstationId = dataStore.GetOrCreateWorkstationId(workstation);
                    workstations.Add(workstationId);
                }
            }
        }
    }
}
