using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// How to log in to a SQL Server: a SQL login (UserId, Password) when UseSqlAuth is set,
    /// otherwise Windows authentication as UserName.
    /// </summary>
    [DataContract]
    public class AuthenticationInfo
    {
        [DataMember] public bool UseSqlAuth { get; set; }
        [DataMember] public string UserId { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public string UserName { get; set; }

        public AuthenticationInfo Clone()
        {
            return (AuthenticationInfo)MemberwiseClone();
        }
    }

    [DataContract]
    public enum InitializeDatabaseResult
    {
        [EnumMember] success,
        [EnumMember] failure,
        [EnumMember] userCannotConnect,
        [EnumMember] databaseServerIsDown,
        [EnumMember] deploymentFailed,
        [EnumMember] downgradeNotSupported,
        [EnumMember] upgradeStoredProceduresFailed,
        [EnumMember] couldNotFindDomainNetworkServicesUser,
        [EnumMember] networkServiceLoginAlreadyExists,
        [EnumMember] networkServiceLoginExistsButCouldNotAddRole,
        [EnumMember] passwordPolicyError,
        [EnumMember] serverAuthenticationIsWindow,
        [EnumMember] sqlServerRestartNeeded,

        Success = success,
    }

    /// <summary>
    /// The server's SQL Server connection settings as a console sees them.
    /// </summary>
    [DataContract]
    public class SqlConfiguration
    {
        [DataMember] public string HostName { get; set; }
        [DataMember] public string InstanceName { get; set; }
        [DataMember] public string ServerName { get; set; }
        [DataMember] public bool UseSqlAuthentication { get; set; }
        [DataMember] public string UserId { get; set; }
        [DataMember] public string Password { get; set; }

        /// <summary>
        /// A data store is configured once it names a SQL Server host.
        /// </summary>
        public bool Configured
        {
            get { return !string.IsNullOrEmpty(HostName); }
        }
    }
}
