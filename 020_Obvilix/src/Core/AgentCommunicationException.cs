/*
 * Exception that carries a TaskActionResult as its Reason; the constructor rejects null, so Reason
 * is never null.
 */
using System;

using Obvilix.Console.SDK;

namespace Obvilix.Core
{
    public class AgentCommunicationException : Exception
    {
        public TaskActionResult Reason { get; private set; }

        public AgentCommunicationException( TaskActionResult reason )
        {
            if (reason == null)
            {
                throw new ArgumentNullException("reason");
            }

            Reason = reason;
        }
    }
}
