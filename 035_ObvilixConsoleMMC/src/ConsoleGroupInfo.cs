/*
 * Pairs a console reference with a group identifier and that group's display name, all freely
 * settable.
 */
namespace Obvilix.Console.MMC
{
    using System;
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.Groups;

    public class ConsoleGroupInfo
    {
        public ICoreConsole Console { get; set; }

        public GroupId GroupId { get; set; }

        public string GroupName { get; set; }
    }
}
