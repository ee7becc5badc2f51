using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// What both hosts of a loadin (the core console and the core server) offer it.
    /// </summary>
    public interface ICoreBase
    {
    }

    /// <summary>
    /// The core console, host of a loadin on the console side.
    /// </summary>
    public interface ICoreConsole : ICoreBase
    {
    }

    /// <summary>
    /// The console that connects to several core servers at once.
    /// </summary>
    public interface ICoreConsoleMultiServer : ICoreConsole
    {
    }

    /// <summary>
    /// The core server, host of a loadin on the server side.
    /// </summary>
    public interface ICoreServer : ICoreBase
    {
    }
}
