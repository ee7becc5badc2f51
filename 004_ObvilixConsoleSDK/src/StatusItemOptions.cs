using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Flags on a status item of a product's status schema.
    /// </summary>
    [Flags]
    [Serializable]
    public enum StatusItemOptions
    {
        NormalOptions                   = 0x00,
        /// <summary>The value is computed by the server, not reported by the agent.</summary>
        Computed                        = 0x01,
        Computed_Value                  = Computed,
        NoClientToServerTransfer        = 0x02,
        NoServerToClientTransfer        = 0x04,
        NoConsoleToServerTransfer       = 0x08,
        /// <summary>The loadin makes the item's display string itself.</summary>
        CanGenerateOwnDisplayString     = 0x10,
        /// <summary>The item anchors a workstation's identity.</summary>
        Anchor                          = 0x20
    }
}
