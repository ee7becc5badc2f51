/*
 * Lists logon providers; Default is its only member.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obvilix.Server.DiscoveryGroupsManager
{
    public enum LogonProvider
    {
        Default
    }
}
