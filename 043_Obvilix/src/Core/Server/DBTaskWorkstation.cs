/*
 * Pairs a workstation's details with its status for a task.
 */
using Obvilix.Console.SDK;

namespace Obvilix.Core.Server
{
    public class DBTaskWorkstation
    {
        public WorkstationInfo WorkstationInfo { get; set; }
        public WorkstationTaskStatus WorkstationTaskStatus { get; set; }
    }
}
