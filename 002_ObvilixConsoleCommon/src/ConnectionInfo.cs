/*
 * Holds the credentials and network identity used to reach a workstation: connection type, user,
 * password, domain, port, workstation name, agent version, and a list of adapters. Each adapter
 * pairs a MAC address with an IP address and a mask. Adapters are stored as one text field of
 * comma-separated "MAC/ip/mask" tuples. GetAllIpAdaptersString writes that text, and
 * ParseIpAdaptersString reads it back through SetAllIpAdaptersFromString. The MACs, IPs and
 * SubnetAddresses properties each build a fresh list without duplicates from the adapters on every
 * read. GetWmiUsername qualifies the stored user according to the connection type, and
 * FixupFieldsForDatabase replaces null strings with empty ones before the object is stored.
 */
#region Using Directives

using System;
using System.Net;
using System.Xml.Schema;
using System.Collections.Generic;

#endregion

namespace Obvilix.Console.Common
{
    /// <summary>
    /// One network adapter as read from the IpAdapters string; ParseIpAdaptersString fills the
    /// three public fields, and a default instance has them all null.
    /// </summary>
    [Serializable]
    public struct IpAdapter
    {
        public IPAddress SubnetAddress
        {
            get
            {
                if (m_SubnetAddress == null)
                {
                    byte[] ByteMask = this.IPMask.GetAddressBytes();
                    byte[] ByteIP = this.IPAddress.GetAddressBytes();
                    for (int i = 0; i < ByteMask.Length; ++i)
                        ByteIP[i] &= ByteMask[i];

                    m_SubnetAddress = new IPAddress(ByteIP);
                }
                return m_SubnetAddress;
            }
        }

        /// <summary>
        /// Cache for SubnetAddress; it stays null until the getter first runs.
        /// </summary>
        private IPAddress m_SubnetAddress;
        public MACAddress MACAddress;
        public IPAddress IPAddress;
        public IPAddress IPMask;
    }

    [Serializable]
    public sealed class ConnectionInfo
    {
        #region properties
        
        public ConnectionType ConnectionType
        {
            get { return m_connectionType; }
            set { m_connectionType = value; }
        }

        public string Username
        {
            get { return m_username; }
            set { m_username = value; }
        }

        public string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        public string Domain
        {
            get { return m_domain; }
            set { m_domain = value; }
        }

        public int WksPortNo
        {
            get { return m_soapWksPortNo; }
            set { m_soapWksPortNo = value; }
        }

        public string WorkstationName
        {
            get { return m_workstationName; }
            set { m_workstationName = value; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers that add to it change this object. It is
        /// null until SetAllIpAdaptersFromString or the copy constructor assigns it.
        /// </summary>
        public List<IpAdapter> IpAdapters
        {
            get { return m_IpAdapters; }
        }

        private List<IpAdapter> m_IpAdapters;

        /// <summary>
        /// Builds a new list on each read, keeping the first occurrence of each MAC in adapter
        /// order; with no adapters it returns an empty list, never null.
        /// </summary>
        public List<MACAddress> MACs
        {
            get
            {
                List<MACAddress> retLst = new List<MACAddress>();
                if (m_IpAdapters != null && m_IpAdapters.Count > 0)
                {
                    foreach (IpAdapter ipAdapter in m_IpAdapters)
                    {
                        if (!retLst.Contains(ipAdapter.MACAddress))
                        {
                            retLst.Add(ipAdapter.MACAddress);
                        }
                    }
                }
                return retLst;
            }
        }

        /// <summary>
        /// Same walk as MACs, over the IP addresses; IPAddress equality compares address values, so
        /// two adapters sharing one IP give a single entry.
        /// </summary>
        public List<IPAddress> IPs
        {
            get
            {
                List<IPAddress> retLst = new List<IPAddress>();
                if (m_IpAdapters != null && m_IpAdapters.Count > 0)
                {
                    foreach (IpAdapter ipAdapter in m_IpAdapters)
                    {
                        if (!retLst.Contains(ipAdapter.IPAddress))
                        {
                            retLst.Add(ipAdapter.IPAddress);
                        }
                    }
                }
                return retLst;
            }
        }

        public List<IPAddress> SubnetAddresses
        {
            get
            {
                List<IPAddress> retLst = new List<IPAddress>();
                if (m_IpAdapters != null && m_IpAdapters.Count > 0)
                {
                    foreach (IpAdapter ipAdapter in m_IpAdapters)
                    {
                        byte[] ByteIP = ipAdapter.IPAddress.GetAddressBytes();
                        byte[] ByteMask = ipAdapter.IPMask.GetAddressBytes();
                        byte[] newIP = new byte[ByteIP.Length];
                        for (int i = 0; i < ByteIP.Length; ++i)
                            newIP[i] = (byte)(ByteIP[i] & ByteMask[i]);

                        IPAddress newIPAddress = new IPAddress(newIP);

                        if (!retLst.Contains(newIPAddress))
                        {
                            retLst.Add(newIPAddress);
                        }
                    }
                }
                return retLst;
            }
        }

        public string CoreAgentVersion
        {
            get { return m_WorkstationVersion; }
            set { m_WorkstationVersion = value; }
        }
        #endregion

        #region constructor, clone

        public ConnectionInfo()
        {
        }

        public ConnectionInfo(ConnectionType connType)
        {
            m_connectionType = connType;
        }
        
        /// <summary>
        /// Copies the fields and builds a new adapter list, so adding or removing adapters on the
        /// copy leaves the source list untouched. The IpAdapter values are structs and are copied,
        /// but the IPAddress objects inside them are shared.
        /// </summary>
        public ConnectionInfo(ConnectionInfo src)
        {
            m_connectionType = src.m_connectionType;
            m_username = src.m_username;
            m_password = src.m_password;
            m_domain = src.m_domain;
            m_workstationName = src.m_workstationName;
            m_WorkstationVersion = src.m_WorkstationVersion;
            
            // A null source list stays null rather than becoming empty, so the copy keeps the same
            // unset state.
            if (src.m_IpAdapters == null)
            {
                this.m_IpAdapters = null;
            }
            else
            {
                this.m_IpAdapters = new List<IpAdapter>();
                foreach( IpAdapter ipAdapter in src.m_IpAdapters )
                {
                    this.m_IpAdapters.Add(ipAdapter);
                }
            }
        }

        /// <summary>
        /// Delegates to the copy constructor, so the same sharing rules apply.
        /// </summary>
        public ConnectionInfo Clone()
        {
            return new ConnectionInfo(this);
        }

        #endregion

        #region methods

        /// <summary>
        /// Turns a null user, password, domain or workstation name into an empty string; fields
        /// that are already set are left as they are.
        /// </summary>
        public void FixupFieldsForDatabase()
        {
            if (m_username == null)
            {
                m_username = "";
            }
            if (m_password == null)
            {
                m_password = "";
            }
            if (m_domain == null)
            {
                m_domain = "";
            }
            if (m_workstationName == null)
            {
                m_workstationName = "";
            }
        }

        public string GetWmiUsername(string destMachine)
        {
            string tempUsername = m_username;
            if (m_connectionType == ConnectionType.useLocalWorkstationAccount)
            {
                if (destMachine != null && destMachine.Length > 0)
                {
                    tempUsername = destMachine + @"\" + m_username;
                }
                else
                {
                    // A local account cannot be qualified without the target machine, so a null or
                    // empty destMachine is rejected.
                    throw new ConsoleException("invalid destMachine in GetWmiUsername(): " + destMachine);
                }
            }
            else if (m_connectionType == ConnectionType.useDomainAccount)
            {
                if (m_domain != null && m_domain.Length > 0)
                {
                    tempUsername = m_domain + @"\" + m_username;
                }
            }
            else
            {
                throw new ConsoleException("invalid connection type in GetWmiUsername(): " + destMachine);
            }
            return tempUsername;
        }

        /// <summary>
        /// Map the input string to this objecte's IpAdapters list
        /// </summary>
        /// <param name="ipAdapersString">A well formatted IpAdapters string ("MAC1/ip1/mask1, MAC2/ip2/mask2...")</param>
        public void SetAllIpAdaptersFromString(string ipAdapersString)
        {
            // Replaces the whole list; the parser never returns null, so after this call
            // IpAdapters is a list, possibly empty.
            m_IpAdapters = ParseIpAdaptersString(ipAdapersString);
        }

        /// <summary>
        /// Format the instance's IpAdapters list to a string
        /// </summary>
        /// <returns>A valid IpAdapters string ("MAC1/ip1/mask1, MAC2/ip2/mask2...") or and empty string if no Ipadapters are found.</returns>
        public string GetAllIpAdaptersString()
        {
            string retStr = "";
            bool bFirst = true;
            if (m_IpAdapters != null && m_IpAdapters.Count > 0)
            {
                foreach (IpAdapter ipAdapter in m_IpAdapters)
                {
                    if (!bFirst) { retStr += ","; }
                    bFirst = false;

                    retStr += ipAdapter.MACAddress.ToString() + "/";
                    retStr += ipAdapter.IPAddress.ToString() + "/";
                    retStr += ipAdapter.IPMask.ToString();
                }
            }
            return retStr;
        }

        /// <summary>
        /// Format an IpAdapters string to a list of IpAdapter
        /// </summary>
        /// <param name="ipAdapersString">A well formatted IpAdapters string ("MAC1/ip1/mask1, MAC2/ip2/mask2...")</param>
        /// <returns>List of ipAdapters if the string is valid or an empty list otherwise.</returns>
        public static List<IpAdapter> ParseIpAdaptersString(string ipAdapersString)
        {
            List<IpAdapter> retList = new List<IpAdapter>();

            // Null or empty input yields an empty list, not null.
            if (! string.IsNullOrEmpty(ipAdapersString))
            {
                string[] tuples = ipAdapersString.Split(',');

                // get MAC, IP, mask
                foreach (string currTuple in tuples)
                {
                    // Each tuple is parsed in its own try block, so a bad tuple is traced and
                    // skipped while the others are still added; the ConsoleException thrown for a
                    // wrong field count is caught here as well.
                    try
                    {
                        IpAdapter ipAdapterObj = new IpAdapter();
                        string[] tmpSplit = currTuple.Split('/');
                        if (tmpSplit.Length != 3)
                        {
                            throw new ConsoleException("Invalid IpAdapters string: " + ipAdapersString);
                        }
                        ipAdapterObj.MACAddress = new MACAddress(tmpSplit[0]);
                        ipAdapterObj.IPAddress = IPAddress.Parse(tmpSplit[1]);
                        ipAdapterObj.IPMask = IPAddress.Parse(tmpSplit[2]);

                        retList.Add(ipAdapterObj);
                    }
                    catch (Exception ex)
                    {
                        m_tracer.Trace("ERROR: Got exception in ConnectionInfo.ParseIpAdaptersString() for IpAdapters string:" + ipAdapersString + " and currTuple: " + currTuple, ex);
                    }
                }
            }
            return retList;
        }

        #endregion

        #region locals

        /// <summary>
        /// Shared by all instances; the static parser uses it to report skipped tuples.
        /// </summary>
        private static Tracing m_tracer = new Tracing("CoreConsole", "ConnectionInfo");

        private ConnectionType m_connectionType;
        private string m_username;
        /// <summary>
        /// Excluded from serialization, so a deserialized instance has a null password until one is
        /// set again.
        /// </summary>
        [NonSerialized]
        private string m_password;
        private string m_domain;
        private int m_soapWksPortNo;
        private string m_workstationName;
        private string m_WorkstationVersion;

        #endregion
    }
}
