using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Where a report is kept. The report repository is on the console machine; callers also name
    /// it Reporting and eRepository.
    /// </summary>
    [Serializable]
    public enum RepositoryLocation
    {
        Invalid = 0,
        ConsoleMachine,
        Reporting = ConsoleMachine,
        eRepository = ConsoleMachine
    }
}
