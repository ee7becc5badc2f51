/*
 * Serializable event data naming a user, a role and the kind of role change; private setters mean
 * only the constructor and the data contract serializer assign them.
 */
using System;
using System.Runtime.Serialization;

namespace Obvilix.Common.ServiceInfrastructure {
   [DataContract]
   public class RoleManagerEventArgs : EventArgs {

      [DataMember]
      public string User { get; private set; }

      [DataMember]
      public string Role { get; private set; }

      [DataMember]
      public ERoleEventType EventType { get; private set; }

      public RoleManagerEventArgs(string user, string role, ERoleEventType eventType) {
         User = user;
         Role = role;
         EventType = eventType;
      }
   }
}
