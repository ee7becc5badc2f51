/*
 * Describes a workstation found during discovery by its name, domain or workgroup, and an optional
 * network address, and derives a workstation id for it. The id is either a fresh random GUID or,
 * by default, a value computed from the server id, name and domain. The computed form means the
 * same machine seen by the same console always maps to the same id.
 */
#region Using Directives

using System;
using System.Text;
using System.Security.Cryptography;

#endregion

namespace Obvilix.Console.Common
{
    public class DiscoveredWorkstation
    {
        public DiscoveredWorkstation(string name, string domainOrWorkgroup, string networkAddress)
        {
            Name = name;
            DomainOrWorkgroup = domainOrWorkgroup;
            NetworkAddress = networkAddress;
            this.RandomizeWorkstationId = false;
        }

        /// <summary>
        /// Generates a Workstation ID out of the serverID, the workstation name and domain name.
        /// </summary>
        /// <param name="serverId">The server ID to be used in the ID generating. Must be unique for each console</param>
        /// <returns></returns>
        public WorkstationId GenerateId(string serverId)
        {
            // A random id differs on every call, so the workstation gets a new identity each time
            // this path runs.
            if (RandomizeWorkstationId)
            {
                return (new WorkstationId(Guid.NewGuid()));
            }

            // Lower-casing makes "PC01" and "pc01" produce the same id; a null part concatenates
            // as an empty string.
            string subId = (serverId + Name + DomainOrWorkgroup).ToLower();
            byte[] data = Encoding.UTF8.GetBytes(subId);
            SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
            byte[] hashValue = sha.ComputeHash(data);
            // SHA-1 yields 20 bytes; keeping the first 16 fits the Guid constructor, which
            // requires exactly 16.
            Array.Resize(ref hashValue, 16);

            return new WorkstationId(new Guid(hashValue));
        }

        #region Properties
        public bool RandomizeWorkstationId { get; set; }
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string DomainOrWorkgroup
        {
            get { return m_domainOrWorkgroup; }
            set { m_domainOrWorkgroup = value; }
        }

        public string NetworkAddress
        {
            get { return m_networkAddress; }
            set { m_networkAddress = value; }
        }

        /// <summary>
        /// Case-sensitive match on name and domain only; the network address is ignored, and other
        /// must not be null.
        /// </summary>
        public bool IsEqual(DiscoveredWorkstation other)
        {
            return (Name == other.Name && DomainOrWorkgroup == other.DomainOrWorkgroup);
        }

        /// <summary>
        /// True exactly when NetworkAddress is non-null and non-empty.
        /// </summary>
        public bool IsNovellLdapWorkstation
        {
            get { return (NetworkAddress != null && NetworkAddress.Length > 0) ? true : false; }
        }
        #endregion

        #region Local copies
        private string m_name;
        private string m_domainOrWorkgroup;
        private string m_networkAddress;
        #endregion
    }
}
