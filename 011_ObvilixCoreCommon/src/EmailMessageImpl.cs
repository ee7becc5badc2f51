/*
 * Concrete message type from CreateEmailMessage; reading DateReceiver always throws
 * NotImplementedException.
 */
using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Core.Common
{
    class EmailMessageImpl : EmailMessage
    {
        public override DateTime DateReceiver
        {
            get
            {
                throw new NotImplementedException();
            }
        }
    }
}
