/*
 * Delegate type for membership manager events, passing the caller and the event arguments.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Security;

using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    public delegate void MembershipManagerEventHandler(object caller, MembershipManagerEventArgs args);
}
