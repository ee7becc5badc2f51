using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Used to flag additional properties of an email message, e.g. if it's been read
    /// </summary>
    [Flags]
    public enum EEmailMessageStatus
    {
        Unread              = 0x01,
        ReceiptRequested    = 0x02,
        Sent                = 0x04
    }
}
