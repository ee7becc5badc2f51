/*
 * Every kind of group and rule event gets its own bit, so kinds can be combined into one mask. A
 * rule event and the group event of the same kind share a bit, so a mask cannot tell them apart:
 * RuleAdded and GroupAdded are both 0x001.
 */
using System;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// Kinds of group and rule events, as a mask: one event may carry several. Callers name the
    /// same kind several ways; those names share its value.
    /// </summary>
    [Flags]
    [Serializable]
    public enum EWorkstationGroupsEvents
    {
        /// <summary>
        /// None is zero, so ANDing it with any mask yields zero.
        /// </summary>
        None                        = 0x000,

        Added                       = 0x001,
        GroupAdded                  = Added,
        GROUP_ADDED                 = Added,
        RuleAdded                   = Added,

        Deleted                     = 0x002,
        GroupDeleted                = Deleted,
        GroupRemoved                = Deleted,
        GROUP_DELETED               = Deleted,
        RuleRemoved                 = Deleted,

        Changed                     = 0x004,
        GroupFilterChanged          = Changed,
        GroupContentChanged         = Changed,
        GroupsEvents_GroupChanged   = Changed,
        GROUP_MODIFIED              = Changed,
        RuleChanged                 = Changed,

        Renamed                     = 0x008,
        GroupNameChanged            = Renamed,
        GroupRenamed                = Renamed,

        /// <summary>
        /// Locked and Unlocked are separate bits, so one mask can ask for both: Locked | Unlocked
        /// is 0x030.
        /// </summary>
        Locked                      = 0x010,
        Unlocked                    = 0x020,

        VisibilityChanged           = 0x040,
        GroupVisibilityChanged      = VisibilityChanged,

        MembershipChanged           = 0x080,
        GROUP_MEMBERSHIP            = MembershipChanged,
        WorkstationChanged          = MembershipChanged,

        /// <summary>
        /// GroupRefresh is the highest bit; all nine bits together make 0x1FF.
        /// </summary>
        GroupRefresh                = 0x100
    }
}
