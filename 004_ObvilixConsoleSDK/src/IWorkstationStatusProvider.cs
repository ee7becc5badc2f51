using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Gives workstations' status and tells of changes to it.
    /// </summary>
    public interface IWorkstationStatusProvider
    {
    }

    /// <summary>
    /// Takes changes to workstations' status.
    /// </summary>
    public interface IWorkstationStatusUpdater
    {
    }
}
