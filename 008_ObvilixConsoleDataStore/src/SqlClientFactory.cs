using System;
using System.Data.SqlClient;
using System.Linq;
using Obvilix.Server.Common;

namespace Obvilix.Console.DataStore
{
    public class SqlClientFactory
    {
        /// <summary>
        /// Validatation If Connect Should be SQL Native if Sql Authentication is enableda and User ID & Password is not null.
        /// </summary>
        private static void ValidateInput(string userId, string password, string databaseServerPath)
        {
            if (String.IsNullOrEmpty(userId))
            {
                throw new Exception("Invalid or empty user id.");
            }
            if (String.IsNullOrEmpty(password))
            {
                throw new Exception("Invalid or empty password.");
            }
            if (String.IsNullOrEmpty(databaseServerPath) || !databaseServerPath.Contains("\\"))
            {
                throw new Exception("Invalid database server path");
            }
        }

        /// <summary>
        /// Creates SqlCommand for SQL Native Authentication.
        /// </summary>
        public static SqlCommand CreateCommand()
        {
            // Every command created here takes its timeout from the server configuration, so
            // callers do not need to set it themselves.
            return new SqlCommand { CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds };
        }

        /// <summary>
        /// Creates SqlCommand for SQL Native Authentication.
        /// </summary>
        public static SqlCommand CreateCommand(string command)
        {
            return new SqlCommand(command) { CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds };
        }

        /// <summary>
        /// Creates SqlCommand for SQL Native Authentication.
        /// </summary>
        public static SqlCommand CreateCommand(string command, SqlConnection connection)
        {
            return new SqlCommand(command, connection) { CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds };
        }

        /// <summary>
        /// Creates SqlConnection for SQL Native Authentication.
        /// </summary>
        public static SqlConnection CreateConnection()
        {
            return new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString);
        }

        /// <summary>
        /// Creates SqlConnection for SQL Native Authentication.
        /// </summary>
        public static SqlConnection CreateConnectionForFcc24DB()
        {
            return new SqlConnection(ServerConfig.Instance.DataStore.ConnectionStringFcc24);
        }

        /// <summary>
        /// Creates SqlConnection for SQL Authentication, if bUseSqlAuthentication is true.
        /// </summary>
        public static SqlConnection CreateConnection(String userId, String password, String databaseServerPath, Boolean bUseSqlAuthentication)
        {
            if (!bUseSqlAuthentication)
            {
                return CreateConnection();
            }

            ValidateInput(userId, password, databaseServerPath);

            // Splits at the first backslash. For example, "host\inst\x" gives the server "host"
            // and the instance "inst\x".
            var server = databaseServerPath.Substring(0, databaseServerPath.IndexOf('\\'));
            var instance = databaseServerPath.Substring(databaseServerPath.IndexOf('\\') + 1);

            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb.DataSource = server + "\\" + instance;
            sb.InitialCatalog = "ObvilixCore";
            sb.Pooling = true;
            sb.UserInstance = false;
            sb.IntegratedSecurity = false;
            sb.UserID = userId;
            sb.Password = password;
            // 20 seconds is used instead of a timeout of 0, which would make a connection attempt
            // wait indefinitely.
            sb.ConnectTimeout = 20; // To connect, just to replace value "0" (default time out will be 15s as we have found from testing. We will use 20 seconds to replace the default value 0)

            SqlConnection connection = new SqlConnection(sb.ToString());
            return connection;
        }

        /// <summary>
        /// Creates SqlConnection for SQL Authentication, if bUseSqlAuthentication is true.
        /// </summary>
        public static SqlConnection CreateConnectionForFcc24DB(String userId, String password, String databaseServerPath, Boolean bUseSqlAuthentication)
        {
            // When SQL authentication is off, the supplied credentials and path are ignored and
            // the configured connection string is used.
            if (!bUseSqlAuthentication)
            {
                return CreateConnectionForFcc24DB();
            }

            ValidateInput(userId, password, databaseServerPath);

            var server = databaseServerPath.Substring(0, databaseServerPath.IndexOf('\\'));
            var instance = databaseServerPath.Substring(databaseServerPath.IndexOf('\\') + 1);

            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb.DataSource = server + "\\" + instance;
            // This builds the same connection string as CreateConnection, but for the enterprise
            // database catalog.
            sb.InitialCatalog = "ObvilixEnterpriseDatabase";
            sb.Pooling = true;
            sb.UserInstance = false;
            sb.IntegratedSecurity = false;
            sb.UserID = userId;
            sb.Password = password;
            sb.ConnectTimeout = 20; // To connect, just to replace value "0" (default time out will be 15s as we have found from testing. We will use 20 seconds to replace the default value 0)

            SqlConnection connection = new SqlConnection(sb.ToString());
            return connection;
        }
    }
}
