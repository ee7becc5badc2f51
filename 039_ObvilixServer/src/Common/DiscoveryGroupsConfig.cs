/*
 * Sets defaults for where the LDAP and neighbourhood group lists are stored and how often they are
 * saved.
 */
using System;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Files and persistence of the LDAP and network neighbourhood groups.
    /// </summary>
    public class DiscoveryGroupsConfig : ServerConfigXmlBase
    {
        public DiscoveryGroupsConfig()
        {
            // The folder and file name are joined by plain concatenation with no separator added,
            // so the folder constant must end with one.
            LDAPGroupsFile = ServerConstants.ServerConfigPath + ServerConstants.ldapGroupsFileName;
            NeighbourhoodGroupsFile = ServerConstants.ServerConfigPath + ServerConstants.neighbourhoodGroupsFileName;
            // TimeSpan(hours, minutes, seconds): one minute.
            PersistenceFrequency = new TimeSpan(0, 1, 0);
            UseNetExeAsBackupToWNetOpenEnum = ServerConstants.DefaultUseNetExeAsBackupToWNetOpenEnum;
        }

        public string LDAPGroupsFile { get; set; }
        public string NeighbourhoodGroupsFile { get; set; }
        public TimeSpan PersistenceFrequency { get; set; }
        public bool UseNetExeAsBackupToWNetOpenEnum { get; set; }
    }
}
