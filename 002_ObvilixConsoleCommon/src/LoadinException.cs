/*
 * Console exception type that only takes a message.
 */
using System;
#region Using Directives

#endregion

namespace Obvilix.Console.Common
{
    [Serializable]
    public class LoadinException : ConsoleException
    {
        public LoadinException(string message) : base(message) { }
    }
}
