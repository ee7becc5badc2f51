/*
 * Recipient roles Addressee, Cc, Bcc and Originator, numbered 0 to 3.
 */
using System;

namespace Obvilix.Console.SDK
{
    public enum ERecipientType
    {
        Addressee,
        Cc,
        Bcc,
        Originator
    }
}
