using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Operating system of a workstation, as OsInfo parses it from the agent's report.
    /// </summary>
    [Serializable]
    public enum OperatingSystem
    {
        InvalidOS = 0,
        Windows2000,
        WindowsXP,
        WindowsXP64,
        Windows2003,
        WindowsVista,
        Windows2008,
        Windows7,
        Windows8,
        Windows2012,
        Windows8_1,
        Windows2012R2,
        Windows10,
        Windows11,
        WindowsServer2016,
        WindowsServer2019,
        WindowsServer2022,
        WindowsServer,
        MacOS,
        MacOSX
    }
}
