/*
 * Names a built-in account choice: none, LocalService or NetworkService.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obvilix.Server.DiscoveryGroupsManager
{
    public enum BuiltinUser
    {
        None,
        LocalService,
        NetworkService
    }
}
