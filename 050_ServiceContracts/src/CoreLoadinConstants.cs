using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The core loadin's own workstation actions, which the task processor, the console and the
    /// wake-up service treat specially. The action id strings are the names the task tables store
    /// (DatabaseStorage looks remote launch tasks up as 'remoteLaunchActionId').
    /// </summary>
    public static class CoreLoadinConstants
    {
        public static readonly ActionId wakeupActionId = Core("wakeupActionId");
        public static readonly ActionId shutdownActionId = Core("shutdownActionId");
        public static readonly ActionId restartActionId = Core("restartActionId");
        public static readonly ActionId remoteLaunchActionId = Core("remoteLaunchActionId");
        public static readonly ActionId pushAgentActionId = Core("pushAgentActionId");
        public static readonly ActionId uninstallCoreActionId = Core("uninstallCoreActionId");
        public static readonly ActionId upgradeCoreActionId = Core("upgradeCoreActionId");
        public static readonly ActionId checkWksOnlineStatusActionId = Core("checkWksOnlineStatusActionId");
        public static readonly ActionId getStatusActionId = Core("getStatusActionId");
        public static readonly ActionId takeOverWorkstationActionId = Core("takeOverWorkstationActionId");

        static ActionId Core(string id)
        {
            return new ActionId(ObvilixCoreConstants.CoreLoadinProductId, id);
        }
    }
}
