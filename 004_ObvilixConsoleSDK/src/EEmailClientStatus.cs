using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Invalid is the default 0.
    /// </summary>
    public enum EEmailClientStatus
    {
        invalid,
        setupAndReadyToGo,
        notInstalled,
        uninstalled,

        // The e-mail manager's name for a configured client.
        Available = setupAndReadyToGo
    }
}
