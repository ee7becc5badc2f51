/*
 * Data contract describing a membership user: name, email, password question, and approval and
 * lock-out flags. Private setters leave it read-only to other code once constructed, while the
 * data contract serializer still fills the DataMember properties when deserializing.
 */
using System.Runtime.Serialization;

namespace Obvilix.Common.ServiceInfrastructure {
   [DataContract]
   public class UserInfo {
      [DataMember]
      public string Email { get; private set; }
      [DataMember]
      public string PasswordQuestion { get; private set; }
      [DataMember]
      public string Name { get; private set; }
      [DataMember]
      public bool IsApproved { get; private set; }
      [DataMember]
      public bool IsLockedOut { get; private set; }

      public UserInfo(string name,
                           string email,
         string passwordQuestion,
         bool isApproved,
         bool isLockedOut) {
         Name = name;
         Email = email;
         PasswordQuestion = passwordQuestion;
         IsApproved = isApproved;
         IsLockedOut = isLockedOut;
      }
      private UserInfo() { }
   }
}
