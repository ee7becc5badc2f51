using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The core loadin's console side settings; the task processor client reads
    /// DisplayLoadinOwnedTasks to decide whether tasks owned by a loadin are shown.
    /// </summary>
    public class CoreLoadinConsoleConfiguration : ConsoleLoadinConfiguration
    {
        public bool DisplayLoadinOwnedTasks { get; set; }

        public CoreLoadinConsoleConfiguration()
        {
            Product = ObvilixCoreConstants.CoreLoadinProductId;
        }
    }
}
