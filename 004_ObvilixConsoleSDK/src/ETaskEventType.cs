using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Flags may combine in one event.
    /// </summary>
    [Flags]
    public enum ETaskEventType : int
    {
        invalid                         = 0x00,
        newTask                         = 0x01,
        statusChange                    = 0x02,
        tenseChange                     = 0x04,
        taskStarted                     = 0x08,
        taskInProgress                  = 0x10,
        taskFinished                    = 0x20,
        taskDeleted                     = 0x40,
        taskCancelled                   = 0x80,
        taskRenamed                     = 0x100,
        taskExpired                     = 0x200,
        taskScheduleChanged             = 0x400,
        taskWorkstationListChanged      = 0x800,
        completedAvailableWorkstations  = 0x1000,
        allOnlineWorkstationsCompleted  = 0x2000,
        noAvailableWorkstations         = 0x4000,
        /// <summary>
        /// All is 0xFFFF, covering the named bits 0x1 to 0x4000 plus unnamed spare bits.
        /// </summary>
        all                             = 0xFFFF
    }
}
