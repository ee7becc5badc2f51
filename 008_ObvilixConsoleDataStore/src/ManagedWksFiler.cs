namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Selects how WebWakeupDataStoreAccess.GetManagedWorkstations and the wake-up API pick the
    /// managed workstations.
    /// </summary>
    public enum ManagedWksFiler
    {
        AllWorkstations,
        WksList,
        WksName,
        WksGroupName,
        InGroup,
        IPRange,
        MACAddress
    }
}
