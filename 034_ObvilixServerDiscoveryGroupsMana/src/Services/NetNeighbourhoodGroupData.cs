using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// A container of the Windows network (a domain or workgroup) with the computers and the
    /// containers found in it.
    /// </summary>
    [DataContract]
    public class NetNeighbourhoodGroupData
    {
        [DataMember]
        private List<NetResource> m_Workstations = new List<NetResource>();

        [DataMember]
        private List<NetNeighbourhoodGroupData> m_Groups = new List<NetNeighbourhoodGroupData>();

        [DataMember]
        public NetResource NetResource { get; private set; }

        public string DisplayName
        {
            get { return NetResource.RemoteName; }
        }

        public IEnumerable<NetNeighbourhoodGroupData> Groups
        {
            get { return m_Groups; }
        }

        public NetNeighbourhoodGroupData(NetResource container)
        {
            NetResource = container;
        }

        /// <summary>
        /// A computer joins the workstations, a container the groups; anything else is left out.
        /// </summary>
        public void AddResourceChild(NetResource child, bool isComputer, bool isGroup)
        {
            if (isComputer)
            {
                m_Workstations.Add(child);
            }
            else if (isGroup)
            {
                m_Groups.Add(new NetNeighbourhoodGroupData(child));
            }
        }

        /// <summary>
        /// The computers found, each named without the leading backslashes and placed in this
        /// container's domain or workgroup.
        /// </summary>
        public IEnumerable<DiscoveredWorkstation> GetDiscoveredWorkstations()
        {
            string domain = RemoveLeadingBackslashes(DisplayName);
            return m_Workstations.Select(computer => new DiscoveredWorkstation(RemoveLeadingBackslashes(computer.RemoteName), domain, null)).ToList();
        }

        /// <summary>
        /// "\\PC01" gives "PC01".
        /// </summary>
        public static string RemoveLeadingBackslashes(string name)
        {
            return name == null ? null : name.TrimStart('\\');
        }
    }
}
