/*
 * Two flag enums for membership and role change events; the membership values are distinct bits,
 * so several can combine in one value.
 */
using System;

namespace Obvilix.Common.ServiceInfrastructure
{
    [Flags]
    public enum EMembershipEventType
    {
        UserCreated         = 0x1,
        UserDeleted         = 0x2,
        UserActivated       = 0x4,
        UserDeactivated     = 0x8,
        UserRolesChanged    = 0x10
    }

    [Flags]
    public enum ERoleEventType
    {
        UserAddedToRole     = 0x0,
        UserRemovedFromRole = 0x1
    }
}
