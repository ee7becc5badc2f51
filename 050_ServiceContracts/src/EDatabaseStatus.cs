using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// State of one database on the configured SQL Server. DatabaseManager reports the lower-case
    /// names; the other names are the spellings the other callers use for the same states.
    /// </summary>
    [DataContract]
    public enum EDatabaseStatus
    {
        [EnumMember] Unknown,
        [EnumMember] generalDatabaseError,
        [EnumMember] notExist,
        [EnumMember] exists_Blank,
        [EnumMember] exists,

        ServerNotAvailable = generalDatabaseError,
        NotInstalled = notExist,
        InstalledOffline = exists,
        Ok = exists,
        Successful = exists,
        EDatabaseConfigured = exists,
    }

    /// <summary>
    /// Core database schema version compared with the one this product expects.
    /// </summary>
    [DataContract]
    public enum EDatabaseVersion
    {
        [EnumMember] DatabaseVersion_UnInitialized,
        [EnumMember] notInstalled,
        [EnumMember] upgradeAvailable,
        [EnumMember] accessingNewer,
        [EnumMember] inSync,

        EDatabaseOlderThanRequired = upgradeAvailable,
        EDatabaseNewerThanRequired = accessingNewer,
        EDatabaseEqualsToRequired = inSync,
        Version4_17 = inSync,
    }

    /// <summary>
    /// Result of the last check of the SQL Server the data store points at.
    /// </summary>
    [DataContract]
    public enum ESqlServerStatus
    {
        [EnumMember] SqlServerStatusNotCheckedYet,
        [EnumMember] PingDidNotReceive,
        [EnumMember] SqlAlive,
        [EnumMember] SqlServerOK,

        SqlServerStatusNotRunning = SqlAlive,
    }

    [DataContract]
    public enum TestConnectionResult
    {
        [EnumMember] failure,
        [EnumMember] success,
        [EnumMember] connectionFailed,
        [EnumMember] notReachable,
        [EnumMember] userLoginFailed,
        [EnumMember] userMustChangePassword,
        [EnumMember] userAccountDisabled,
        [EnumMember] usesWindowsAuthenticationOnly,

        ConnectionFailed = connectionFailed,
        CantConnect = notReachable,
    }
}
