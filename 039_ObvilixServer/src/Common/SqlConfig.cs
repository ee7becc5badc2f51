using System;
using System.Data.SqlClient;
using System.Xml.Serialization;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Where the core databases are and how to log in to them, with the status the server last
    /// found them in.
    /// </summary>
    public class SqlConfig : ServerConfigXmlBase
    {
        public SqlConfig() : this(ServerConstants.DefaultDataStoreSqlServerMasterKeyPw, ServerConstants.DefaultSqlCommandTimeoutSeconds)
        {
        }

        public SqlConfig(string masterKeyPassword, int commandTimeoutSeconds)
        {
            HostName = ServerConstants.DefaultDataStoreSqlServerHostName;
            InstanceName = ServerConstants.DefaultDataStoreSqlServerInstanceName;
            UseSqlAuthentication = ServerConstants.DefaultDataStoreUseSqlAuthentication;
            UserId = ServerConstants.DefaultDataStoreSqlServerLoginUserId;
            Password = ServerConstants.DefaultDataStoreSqlServerLoginPassword;
            MasterKeyPassword = masterKeyPassword;
            CommandTimeoutSeconds = commandTimeoutSeconds;
        }

        public string HostName { get; set; }
        public string InstanceName { get; set; }
        public bool UseSqlAuthentication { get; set; }
        public string UserId { get; set; }
        public int CommandTimeoutSeconds { get; set; }

        /// <summary>
        /// The passwords are kept encrypted with the server id (see ServerConfigXmlBase) and are
        /// decrypted on each read, so a file loaded before the server id is known still decrypts
        /// once it is.
        /// </summary>
        [NoEvaluate]
        public string EncryptedPassword { get; set; }

        [NoEvaluate]
        public string EncryptedMasterKeyPassword { get; set; }

        [XmlIgnore]
        public string Password
        {
            get { return Unprotect(EncryptedPassword); }
            set { EncryptedPassword = Protect(value); }
        }

        [XmlIgnore]
        public string MasterKeyPassword
        {
            get { return Unprotect(EncryptedMasterKeyPassword); }
            set { EncryptedMasterKeyPassword = Protect(value); }
        }

        // What the server found at its last check; it sets these itself, so they raise no change
        // notifications.
        [NoEvaluate]
        public ESqlServerStatus ServerStatus { get; set; }
        [NoEvaluate]
        public EDatabaseStatus EnterpriseDatabaseStatus { get; set; }
        [NoEvaluate]
        public EDatabaseStatus MembershipDatabaseStatus { get; set; }
        [NoEvaluate]
        public EDatabaseStatus ReportingDatabaseStatus { get; set; }
        [NoEvaluate]
        public EDatabaseVersion CoreDatabaseVersion { get; set; }

        /// <summary>
        /// A data store is configured once it names a SQL Server host.
        /// </summary>
        public bool Configured
        {
            get { return !string.IsNullOrEmpty(HostName); }
        }

        /// <summary>
        /// host or host\instance
        /// </summary>
        public string ServerName
        {
            get { return string.IsNullOrEmpty(InstanceName) ? HostName : HostName + @"\" + InstanceName; }
        }

        public string ConnectionString
        {
            get { return GetConnectionString(ServerConstants.CoreDatabaseName); }
        }

        public string ConnectionStringFcc24
        {
            get { return GetConnectionString(ServerConstants.Fcc24DatabaseName); }
        }

        public string RDBConnectionString
        {
            get { return GetConnectionString(ServerConstants.ReportingDatabaseName); }
        }

        public string SecurityDbConnString
        {
            get { return GetConnectionString(ServerConstants.SecurityDatabaseName); }
        }

        private string GetConnectionString(string database)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = ServerName;
            builder.InitialCatalog = database;
            builder.IntegratedSecurity = !UseSqlAuthentication;
            if (UseSqlAuthentication)
            {
                builder.UserID = UserId;
                builder.Password = Password;
            }
            return builder.ConnectionString;
        }

        private string Protect(string value)
        {
            return Convert.ToBase64String(Encrypt(value ?? string.Empty));
        }

        private string Unprotect(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            return Decrypt(Convert.FromBase64String(value));
        }
    }
}
