/*
 * Console exception for communication failures that can carry a numeric failure code, stored in
 * the inherited HResult.
 */
#region Using Directives

using System;
using Obvilix.Console.Common;

#endregion

namespace Obvilix.Console.Common
{
    [Serializable]
    public class ConsoleCommunicationException : ConsoleException
    {
        public ConsoleCommunicationException(string message) : base(message) { }
        public ConsoleCommunicationException(string message, Exception inner) : base(message, inner) { }
        public ConsoleCommunicationException(string message, int failureCode) : base(message)
        {
            HResult = failureCode;
        }

        /// <summary>
        /// Reads HResult, so when the failureCode constructor was not used it returns whatever
        /// HResult the base exception set.
        /// </summary>
        public int FailureCode
        {
            get { return HResult; }
        }
    }
}
