/*
 * Serializable tree of groups and workstations used to carry discovered directory containers.
 * SerializedGroupData holds a display name, a group name, child groups and
 * SerializedWorkstationData entries. LdapSerializedGroupData adds the LDAP connection info, an id,
 * and a flag that blocks child groups when the container is itself an LDAP group.
 * GetWorkstationsList turns the workstation entries into DiscoveredWorkstation objects, each
 * taking the connection's LDAP domain. Only Empty and ResetLists take the shared lock; the add
 * methods and the list properties do not.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Console.Common
{
    #region serialized data

    /// <summary>
    /// One workstation entry; fields the chosen constructor does not set stay null.
    /// </summary>
    [Serializable()]
    public class SerializedWorkstationData
    {
        #region members
        public string m_sName;
        public string m_sText;
        public string m_sNetworkAddress;
        #endregion

        #region constructors
        public SerializedWorkstationData(string sName, string sText, string sNetworkAddress)
        {
            m_sName = sName;
            m_sText = sText;
            m_sNetworkAddress = sNetworkAddress;
        }

        public SerializedWorkstationData(string sName, string sText)
        {
            m_sName = sName;
            m_sText = sText;
        }

        public SerializedWorkstationData(string sName)
        {
            m_sName = sName;
        }
        #endregion
    }

    [Serializable()]
    public class SerializedGroupData : IComparable
    {
        #region members
        /// <summary>
        /// Guards the list resets in Empty and ResetLists; the Add methods and the Groups and
        /// Workstations setters do not use it.
        /// </summary>
        protected object m_syncObj = new object();
        public string m_sGroupName;
        /// <summary>
        /// Kept when the parameterless constructor is used, so an unnamed group shows this text and
        /// sorts by it.
        /// </summary>
        public string m_sDisplayName = "UNINITIALIZED (Error)";
        public List<SerializedWorkstationData> m_WorkstationsList = new List<SerializedWorkstationData>();
        public List<SerializedGroupData> m_GroupsList = new List<SerializedGroupData>();
        #endregion

        #region constructor
        public SerializedGroupData(string sDisplay, string sName)
        {
            m_sGroupName = sName;
            m_sDisplayName = sDisplay;
        }

        public SerializedGroupData()
        {
            m_sGroupName = "";
        }
        #endregion

        #region virtual methods
        /// <summary>
        /// Virtual so LdapSerializedGroupData can refuse child groups; AddWorkstation cannot be
        /// overridden.
        /// </summary>
        public virtual void AddGroup(SerializedGroupData group)
        {
            m_GroupsList.Add(group);
        }
        #endregion

        #region public methods
        public void AddWorkstation(SerializedWorkstationData wks)
        {
            m_WorkstationsList.Add(wks);
        }
        #endregion

        /// <summary>
        /// Clears both lists and the group name under the lock; the display name is kept.
        /// </summary>
        public void Empty()
        {
            lock (m_syncObj)
            {
                m_GroupsList.Clear();
                m_WorkstationsList.Clear();
                m_sGroupName = "";
            }
        }

        #region properties
        public string DisplayName
        {
            get { return m_sDisplayName; }
            set { m_sDisplayName = value; }
        }

        #region IComparable Members

        /// <summary>
        /// Orders by display name using string.CompareTo, which is culture-sensitive; other must be
        /// a non-null SerializedGroupData, or the cast or field access throws.
        /// </summary>
        public int CompareTo(object other)
        {
            SerializedGroupData otherGroup = (SerializedGroupData)other;
            return m_sDisplayName.CompareTo(otherGroup.m_sDisplayName);
        }
        #endregion

        /// <summary>
        /// The setter stores the given list itself, so later changes the caller makes to it show up
        /// here.
        /// </summary>
        public List<SerializedGroupData> Groups
        {
            get { return m_GroupsList; }
            set { m_GroupsList = value; }
        }

        public List<SerializedWorkstationData> Workstations
        {
            get { return m_WorkstationsList; }
            set { m_WorkstationsList = value; }
        }
        #endregion
    }

    /// <summary>
    /// For LDAP groups, this is used as a base class for holding single OUs...
    /// </summary>
    [Serializable]
    public sealed class LdapGroupId : UniqueId
    {
        /// <summary>
        /// The default constructor leaves value creation to UniqueId; the string overload passes
        /// the text on to UniqueId.
        /// </summary>
        public LdapGroupId() : base() { }
        public LdapGroupId(string guid) : base(guid) { }
    }

    [Serializable()]
    public class LdapSerializedGroupData : SerializedGroupData
    {
        #region properties

        /// <summary>
        /// Only the four-argument constructor assigns it, so it is null after the parameterless one
        /// unless set.
        /// </summary>
        public LdapGroupId Id { get; set; }

        #endregion

        #region members
        /// <summary>
        /// The four-argument constructor sets it to true; the parameterless one leaves it false.
        /// </summary>
        public bool m_bServer;
        public LdapConnectionInfo m_LdapConnInfo;
        public bool m_bContainerIsLdapGroup;
        #endregion

        #region constructor
        public LdapSerializedGroupData()
            : base()
        {
        }

        public LdapSerializedGroupData(string sDisplay, string sName, LdapConnectionInfo connInfo, bool bContainerIsLdapGroup)
        {
            m_bServer = true;
            m_sGroupName = sName;
            m_sDisplayName = sDisplay;
            m_LdapConnInfo = connInfo;
            this.m_bContainerIsLdapGroup = bContainerIsLdapGroup;
            // Each instance built this way gets its own new LdapGroupId.
            Id = new LdapGroupId();
        }
        #endregion

        #region permissable methods

        /// <summary>
        /// Replaces this group's children with those of groupData under this object's lock only;
        /// groupData's lists are read without its lock, and the items are shared, not copied.
        /// Passing this object itself leaves both lists empty, because they are cleared before
        /// being copied.
        /// </summary>
        public void ResetLists(LdapSerializedGroupData groupData)
        {
            lock (m_syncObj)
            {
                this.m_GroupsList.Clear();
                this.m_WorkstationsList.Clear();

                this.m_GroupsList.AddRange(groupData.m_GroupsList);
                this.m_WorkstationsList.AddRange(groupData.m_WorkstationsList);
            }
        }

        /// <summary>
        /// Comparator method. Returns true if both objects equal, false otherwise.
        /// All fields are taken into account.
        /// </summary>
        /// <param name="other">The object to comare to</param>
        public override bool Equals(object other)
        {
            if (other == null || !(other is LdapSerializedGroupData))
            {
                return false;
            }
            LdapSerializedGroupData otherData = (LdapSerializedGroupData)other;
            // Names are compared case-sensitively and child lists by count only; connection info
            // goes through LdapConnectionInfo.Equals, which ignores case, and m_LdapConnInfo must
            // be set.
            return m_sDisplayName.Equals(otherData.m_sDisplayName)
                && m_sGroupName.Equals(otherData.m_sGroupName)
                && m_GroupsList.Count == otherData.m_GroupsList.Count
                && m_WorkstationsList.Count == otherData.m_WorkstationsList.Count
                && m_LdapConnInfo.Equals(otherData.m_LdapConnInfo);
        }
        #endregion

        #region properties

        /// <summary>
        /// Whether the container is a LDAP group
        /// </summary>
        public bool ContainerIsLdapGroup
        {
            get { return m_bContainerIsLdapGroup; }
        }
        #endregion

        #region overrides

        /// <summary>
        /// Adds the group only if the container is not a LDAP group
        /// </summary>
        public override void AddGroup(SerializedGroupData group)
        {
            // Child groups added to an LDAP-group container are dropped without any error.
            if (!m_bContainerIsLdapGroup)
            {
                base.AddGroup(group);
            }
        }
        #endregion

        #region converter

        /// <summary>
        /// Translates the serialized data workstation list into a list of DiscoveredWorkstation items
        /// </summary>
        /// <returns>A list of DiscoveredWorkstation items representing the LDAP group</returns>
        public List<DiscoveredWorkstation> GetWorkstationsList()
        {
            // Every workstation takes its domain from the connection's m_sLdapDomain, not from its
            // own data, so the ids generated later depend on that domain. m_LdapConnInfo must be
            // set whenever the list is non-empty.
            List<DiscoveredWorkstation> discoveredWorkstations = new List<DiscoveredWorkstation>();
            foreach (SerializedWorkstationData wksData in m_WorkstationsList)
            {
                string name = wksData.m_sName;
                string domainOrWorkgroup = m_LdapConnInfo.m_sLdapDomain;
                string networkAddress = wksData.m_sNetworkAddress;

                DiscoveredWorkstation newDisc = new DiscoveredWorkstation(name, domainOrWorkgroup, networkAddress);
                discoveredWorkstations.Add(newDisc);
            }
            return discoveredWorkstations;
        }

        #endregion
    }
    #endregion
}
