/*
 * Application exception for the console code; several exceptions here derive from it and pass
 * message and inner exception through.
 */
#region Using Directives

using System;

#endregion

namespace Obvilix.Console.Common
{
    [Serializable]
    public class ConsoleException : ApplicationException
    {
        public ConsoleException() { }
        public ConsoleException(string message) : base(message) { }
        public ConsoleException(string message, Exception inner) : base(message, inner) { }
        
    }
}
