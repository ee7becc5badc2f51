/*
 * Event data naming the user a membership change concerns and the kind of change; both values stay
 * settable after construction.
 */
using System;
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure {

   public class MembershipManagerEventArgs : EventArgs {

      public string User { get; set; }
      public EMembershipEventType EventType { get; set; }

      public MembershipManagerEventArgs(string user, EMembershipEventType eventType) {
         User = user;
         EventType = eventType;
      }
   }
}
