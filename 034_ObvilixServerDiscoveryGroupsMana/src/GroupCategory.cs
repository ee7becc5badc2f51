namespace Obvilix.Server.DiscoveryGroupsManager
{
    public enum GroupCategory//just to identify the type
    {
        /// <summary>
        /// None is 0, the default for any unassigned category.
        /// </summary>
        None,
        UserGroups,
        LDAP,
        Neighbourhood
    }
}
