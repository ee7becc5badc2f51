namespace Obvilix.Console.SDK.LdapGroups
{
    /// <summary>
    /// Changes to the directory connection roots that the LDAP groups manager publishes.
    /// </summary>
    public enum ELdapGroupsEvents
    {
        Invalid = 0,
        ADDED,
        UPDATED,
        DELETED
    }
}
