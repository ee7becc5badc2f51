/*
 * Delegate that builds display text for a workstation's status item.
 */
using Obvilix.Console.SDK;

namespace Obvilix.Common.Groups
{
    public delegate string GetDisplayStringDelegate( StatusItemId statusId, WorkstationStatus status );
}
