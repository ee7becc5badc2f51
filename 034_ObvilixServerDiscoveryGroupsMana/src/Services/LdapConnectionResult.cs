using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// Outcome of a call to a directory server.
    /// </summary>
    public enum ELdapFailureCode
    {
        SUCCESS = 0,
        NoError = SUCCESS,
        GROUP_EXISTS,
        LoginFailed,
        CouldNotBind,
        NoResponse,
        InvalidDNSyntax,
        OperationsError,
        UnhandledLDAPException,
        UnhandledDirectoryOperationExceptionError,
        UnableToContactLDAPServer,
        UnexpectedError,
        GenericError
    }

    /// <summary>
    /// Result of a directory call for one group; ErrorCode carries the directory's own code where
    /// the failure has no code of ours.
    /// </summary>
    [DataContract]
    public class LdapConnectionResult
    {
        [DataMember]
        public LdapGroupId GroupId { get; set; }

        [DataMember]
        public ELdapFailureCode Result { get; set; }

        [DataMember]
        public int ErrorCode { get; set; }

        /// <summary>
        /// A result for no group in particular carries the empty group id.
        /// </summary>
        public LdapConnectionResult()
            : this(new LdapGroupId(Guid.Empty.ToString()))
        {
        }

        public LdapConnectionResult(LdapGroupId groupId)
        {
            GroupId = groupId;
        }
    }
}
