/*
 * Deploys, inspects and grants access to the core and reporting SQL Server databases through SMO.
 * An instance is bound to one SMO Server, built from a host, an instance and authentication info;
 * the parameterless constructor reads these from server configuration. Static helpers build a new,
 * unconnected Server object on each call through GetServerWithDatabase and use it for connection
 * tests, sysadmin checks and existence checks. InitializeDatabase runs the whole sequence:
 * connection test, sysadmin check, machine login, core deployment, db_owner grants, login check
 * and stored-procedure upgrade. During deployment, status fields record what this instance
 * changed, so RollBackInstallation can undo only those changes after a failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Diagnostics;
using System.Reflection;
using System.Management;
using System.Text;
using System.Net;

namespace Obvilix.Console.DataStore
{
	/// <summary>
	/// DatabaseManage manages installed databases
	/// </summary>
	public class DatabaseManager
	{
		private class parameter
		{
			public string prmName;
			public string prmType;
		};

		/// <summary>
		/// Marks whether this instance began a deployment step. RollBackInstallation reverts only
		/// steps marked startedOrInstalled. Fields of this type start at notInstalled, the enum's
		/// default value.
		/// </summary>
		private enum installStatus
		{
			notInstalled,
			startedOrInstalled
		};

		/// <summary>
		/// Seconds assigned to ConnectTimeout on every Server object built here, so an unreachable
		/// server fails after about this long instead of the library default.
		/// </summary>
		private const int kConnectionConfig_TimeoutInSec = 20;
		/// <summary>
		/// Static so the static helpers (TestConnection, GetServerWithDatabase, DetectSqlServer)
		/// and the instance methods write to the same trace category.
		/// </summary>
		protected static Console.Common.Tracing m_trace = new Console.Common.Tracing("CoreConsole", "DBDeployment");

		#region Sql Server Error Numbers of Interest


		/// <summary>
		/// These numbers are compared with SqlException.Number after walking an exception's inner
		/// chain. TestConnection maps the login and reachability numbers, AddDatabaseAccess maps
		/// the login-creation and password-policy numbers, and CreateAssembly maps the CLR number
		/// to a Restart result.
		/// </summary>
		private const int kSqlErrNo_LoginFailed = 18456;
		private const int kSqlErrNo_LoginFailed_PasswordChangeRequired = 18488;
		private const int kSqlErrNo_LoginFailed_AccountDisabled = 18470;
		private const int kSqlErrNo_LoginCreationFailed_ServerPrincipalExists = 15025;
		private const int kSqlErrNo_LoginCreationFailed_WindowsPrincipalNotFound = 15401;
		private const int kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedTooShort = 15116;
		private const int kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedTooLong = 15117;
		private const int kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedTooSimple = 15118;
		private const int kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedFilterError = 15119;
		private const int kSqlErrNo_LoginWindowsOnly = 18452;
		private const int kSqlErrNo_ClrNotEnabled = 5847;
		private const int kSqlErrNo_ServerNotReachable_ServerNotFoundOrNotAccessible = 10061;
		private const int kSqlErrNo_ServerNotReachable_ServerNotFound = 53;
		private const int kSqlErrNo_ServerNotReachable_WrongInstanceName = 2;
		private const int kSqlErrNo_ServerNotReachable_PortError = (-1);
		#endregion

		#region Data members
		/// <summary>
		/// Event log source that Initialize registers in the Application log when it does not exist
		/// yet.
		/// </summary>
		private const string m_farProductName = "Obvilix Core Console";

		// Server [sqlserver]
		private Microsoft.SqlServer.Management.Smo.Server m_Server;

		// AuthenticationInfo
		private Obvilix.Common.Services.AuthenticationInfo m_AuthInfo;

		// Track database deployment status
		private installStatus dbStatus;
		/// <summary>
		/// Set only after DeployEnterpriseDatabase itself turned on show advanced options, so
		/// rollback never turns off an option that was already on.
		/// </summary>
		private installStatus advOptionsStatus;
		/// <summary>
		/// Set only after DeployEnterpriseDatabase itself enabled SQLCLR with a dynamic change;
		/// rollback resets CLR only when this is set.
		/// </summary>
		private installStatus enableClrStatus;
		/// <summary>
		/// When true, RollBackInstallation leaves server configuration alone. Every path that
		/// returns Restart sets it first, so the configuration changes awaiting a restart are not
		/// reverted.
		/// </summary>
		private bool skipRollback_AdvOptEnableClr;
		/// <summary>
		/// The core database found or created during deployment. RollBackInstallation empties or
		/// drops it. It stays null until deployment reaches that point, and rollback then skips the
		/// database step.
		/// </summary>
		private Microsoft.SqlServer.Management.Smo.Database installedDatabase;
		#endregion

		#region Properties

		private Microsoft.SqlServer.Management.Smo.Server Server
		{
			get
			{
				return m_Server;
			}
			set
			{
				m_Server = value;
			}
		}

		/// <summary>
		/// Text before the first backslash of the bound server's name. "SRV\SQLEXPRESS" gives
		/// "SRV", and "SRV" gives "SRV". Each read is traced.
		/// </summary>
		public string HostName
		{
			get
			{
				char[] split = { '\\' };
				String hostName = Server.Name.Split(split)[0];
				m_trace.Trace("hostName is '" + hostName + "'.");
				
				return hostName;
			}
		}

		/// <summary>
		/// Text after the first backslash, or empty when the name has none. "SRV\SQLEXPRESS" gives
		/// "SQLEXPRESS". Together with HostName, this lets the instance methods rebuild a Server
		/// for the same target through the static helpers.
		/// </summary>
		public string InstanceName
		{
			get
			{
				String instanceName = string.Empty;
				char[] split = { '\\' };
				string[] splitStrings = Server.Name.Split(split);
				if (1 < splitStrings.Length)
				{
					instanceName = splitStrings[1];
				}

				return instanceName;
			}
		}

		/// <summary>
		/// The value stored by Initialize from authInfo.Clone(). Instance methods such as
		/// IsDatabaseInstalled and CanUserLoginToDatabase pass it to GetServerWithDatabase.
		/// </summary>
		public Obvilix.Common.Services.AuthenticationInfo AuthInfo
		{
			get
			{
				return m_AuthInfo;
			}
		}
		#endregion

		#region Constructors, Destructors
		/// <summary>
		/// Default constructor to obtain existing database server matching the serverconfig.
		/// </summary>
		/// <exception cref="Console::Common::ConsoleException">If database manager could not be created
		/// for any reason.</exception>
		public DatabaseManager()
		{
			// Extract the host name.
			string hostName = Obvilix.Server.Common.ServerConfig.Instance.DataStore.HostName;

			// Extract the instance name.
			string instanceName = Obvilix.Server.Common.ServerConfig.Instance.DataStore.InstanceName;

			// Initialize the servers.
			Obvilix.Common.Services.AuthenticationInfo authInfo = new Obvilix.Common.Services.AuthenticationInfo();

			// With SQL authentication, the login and password come from configuration. With
			// Windows authentication, only the machine's service account name is computed.
			authInfo.UseSqlAuth = Obvilix.Server.Common.ServerConfig.Instance.DataStore.UseSqlAuthentication;
			if (authInfo.UseSqlAuth)
			{
				// Extract SQL User name.
				authInfo.UserId = Obvilix.Server.Common.ServerConfig.Instance.DataStore.UserId;

				// Extract SQL password.
				authInfo.Password = Obvilix.Server.Common.ServerConfig.Instance.DataStore.Password;
			}
			else
			{
				// This Server object is replaced in Initialize by a new one for the same name, so
				// only GetSqlServerName's name rules matter here.
				String sqlServerName;
				sqlServerName = GetSqlServerName(hostName, instanceName);

				this.Server = new Microsoft.SqlServer.Management.Smo.Server(sqlServerName);

				// UserName receives the account returned by GetNtAuthorityUserName. It names a
				// login to create later through CreateLogin and is not used to open the
				// connection.
				authInfo.UserName = GetNtAuthorityUserName(hostName);
			}

			// Initialize this instance.
			Initialize(hostName, instanceName, authInfo);
		}

		/// <summary>
		/// Constructor that takes connection parameters as arguments, and initializes connection
		/// accordingly.
		/// </summary>
		/// <param name="hostName">The name of the machine hosting the database server.</param>
		/// <param name="instanceName">The name of the database server instance.</param>
		/// <param name="authInfo">The authentication information.</param>
		public DatabaseManager(string hostName, string instanceName, Obvilix.Common.Services.AuthenticationInfo authInfo)
		{
			// Host and instance may be null. Initialize substitutes the local machine name and the
			// default instance.
			Initialize(hostName, instanceName, authInfo);
		}

		/// <summary>
		/// Shared by both constructors. It registers the event source, requires the SMO assembly,
		/// applies null defaults, binds the Server with the connect timeout, chooses one of three
		/// credential modes, and stores the auth info. The modes are: a SQL login; a named Windows
		/// account impersonated through ConnectAsUser in user@domain form; or the current process
		/// identity.
		/// </summary>
		private void Initialize(string hostName, string instanceName, Obvilix.Common.Services.AuthenticationInfo authInfo)
		{
			// Create an event log source.
			if (!EventLog.SourceExists(m_farProductName))
			{
				// Registering a source is not caught here, so a failure leaves the constructor
				// with the exception and no instance is produced.
				EventLog.CreateEventSource(m_farProductName, "Application");
			}

			// Check if Microsoft SMO assembly is installed on the machine. Assume SMO dll have been
			// registered in the .config file.
			if (Assembly.GetAssembly(typeof(Microsoft.SqlServer.Management.Smo.SmoApplication)) == null)
			{
				throw new Common.ConsoleException("The SMO assembly is not installed.");
			}

			// Null becomes empty, so GetSqlServerName returns the bare host name for the default
			// instance.
			if (null == instanceName)
			{
				m_trace.Trace("The instance name wasn't specified. The default unnamed instance is assumed.");
				instanceName = string.Empty;
			}

			if (null == hostName)
			{
				m_trace.Trace("The host name wasn't specified. The local host is assumed.");
				hostName = Environment.MachineName;
			}

			// If the instance name is nonzero length, then add a seperating backslash.
			string sqlServerName = GetSqlServerName(hostName, instanceName);
			// Example: host "SRV" with instance "" gives "SRV"; host "SRV" with instance "DEV"
			// gives "SRV\DEV".
			this.Server = new Microsoft.SqlServer.Management.Smo.Server(sqlServerName);

			// Configure connection timeout when the server is not reachable
			Server.ConnectionContext.ConnectTimeout = kConnectionConfig_TimeoutInSec;

			if (authInfo.UseSqlAuth)
			{
				m_trace.Trace("Dbm: Will connect to database server '" + Server.Name + "' using SQL Authentication and user '" + authInfo.UserId + "'.");
				// Setting LoginSecure to false switches SMO from integrated security to the Login
				// and Password pair set next.
				Server.ConnectionContext.LoginSecure = false;
				Server.ConnectionContext.Login = authInfo.UserId;
				Server.ConnectionContext.Password = authInfo.Password;
			}
			else if (string.Empty != authInfo.UserId)
			{
				// Convert domain\name to name@domain
				String domainName = MakeNameAtDomain(authInfo.UserId);
				m_trace.Trace("Dbm: Will connect to database server '" + Server.Name + "' using Windows Authentication and user '" + authInfo.UserId + "' in the form '" + domainName + "'");
				Server.ConnectionContext.ConnectAsUserName = domainName;
				Server.ConnectionContext.ConnectAsUserPassword = authInfo.Password;
				// ConnectAsUser makes SMO open its connections under the given Windows account
				// instead of the process identity.
				Server.ConnectionContext.ConnectAsUser = true;
			}
			else
			{
				m_trace.Trace("Dbm: Will connect to database server '" + Server.Name + "' using Windows Authentication and current user");
			}

			m_AuthInfo = authInfo.Clone();
		}

		#endregion

		#region Delete operations with database
		/// <summary>
		///  This method detaches the database which has the name databaseName.
		///  This method deletes file when deleteFile is specified as true.
		/// </summary>
		/// <param name="databaseName">The name of the database that will be deleted.</param>
		/// <param name="deleteFiles">deleteFiles The flag whether to delete database files as well.</param>
		/// <returns><c>false</c> if the database is not attached.</returns>
		public bool DeleteDatabase(string databaseName, bool deleteFiles)
		{
			// Nothing happens unless deleteFiles is true. False returns false without contacting
			// the server.
			if (true == deleteFiles)
			{
				try
				{
					// The lookup uses the bound Server. A missing database returns false, and the
					// catch below is not involved.
					Microsoft.SqlServer.Management.Smo.Database database = this.Server.Databases[databaseName];

					if (null == database)
					{
						return (false);
					}
					else
					{
						// Single-user mode with immediate rollback ends other sessions'
						// transactions and disconnects them, so Drop does not fail on open
						// connections.
						database.DatabaseOptions.UserAccess = Microsoft.SqlServer.Management.Smo.DatabaseUserAccess.Single;
						database.Alter(Microsoft.SqlServer.Management.Smo.TerminationClause.RollbackTransactionsImmediately);
						database.Drop();
					}
					return true;
				}
				catch (Exception e)
				{
					// Collects every message along the inner chain and traces the number, class
					// and state of each SqlException. It then logs one warning and returns false
					// instead of throwing, so RollBackInstallation continues with the
					// configuration step.
					string message = string.Empty;
					Exception innerException = e;
					while (innerException != null)
					{
						if (innerException.Message != null)
						{
							message += "Exception: " + innerException.Message;
						}

						if (innerException is SqlException)
						{
							SqlException innerSqlEx = (SqlException)innerException;
							m_trace.Trace("SQL Server Error Number: '" + innerSqlEx.Number.ToString()
											+ "' Severity/Class: '" + innerSqlEx.Class.ToString()
											+ "' State: '" + innerSqlEx.State.ToString() + "'.");
						}

						innerException = innerException.InnerException;
					}

					m_trace.Warning("DeleteDatabase() can't detach database '" + databaseName + "'.  " + message, e);
					return (false);
				}
			}
			else
			{
				return (false);
			}
		}

		/// <summary>
		/// Used by RollBackInstallation when the core database already existed without tables
		/// before deployment. Every table is dropped and the database itself is kept. A missing
		/// database or any exception gives false.
		/// </summary>
		private bool DeleteAllTables(string dbName)
		{
			try
			{
				Microsoft.SqlServer.Management.Smo.Database database = this.Server.Databases[dbName];
				if (null == database)
				{
					return (false);
				}
				else
				{
					database.DatabaseOptions.UserAccess = Microsoft.SqlServer.Management.Smo.DatabaseUserAccess.Single;
					database.Alter(Microsoft.SqlServer.Management.Smo.TerminationClause.RollbackTransactionsImmediately);
					// Iterating a copy of the Tables collection keeps each Drop from changing the
					// collection being enumerated.
					foreach (Microsoft.SqlServer.Management.Smo.Table t in new ArrayList(database.Tables))
						t.Drop();
				}
				return true;
			}
			catch (Exception e)
			{
				m_trace.Warning("DeleteAllTables(...) can't delete the DB table(s). ", e);
				return (false);
			}
		}
		#endregion

		/// <summary>
		/// Returns an SMO database on a new Server for HostName, InstanceName and AuthInfo,
		/// creating it only when IsDatabaseInstalled reports none. IsDatabaseInstalled returns
		/// false on a connection failure; in that case Create is attempted, and its exception
		/// reaches the caller.
		/// </summary>
		internal Microsoft.SqlServer.Management.Smo.Database CreateDatabase(string dbName)
		{
			bool dbExists = IsDatabaseInstalled(dbName);
			Microsoft.SqlServer.Management.Smo.Server server = GetServer(HostName, InstanceName, AuthInfo);
			if (null == server)
			{
				m_trace.Trace("CreateDatabase: Failed to get a server, the server is null.");
				return null;
			}
			Microsoft.SqlServer.Management.Smo.Database db = new Microsoft.SqlServer.Management.Smo.Database(server, dbName);
			// The Database object built above is used only when creating. For an existing
			// database, the server's own collection entry replaces it so the returned object
			// reflects the database on the server.
			if (false == dbExists)
			{
				db.Create();
			}
			else
			{
				db = server.Databases[dbName];
			}

			return db;
		}

		/// <summary>
		/// Changes only the filegroup named "primary", compared case-insensitively. Each of its
		/// data files gets the given growth type and amount and is altered individually, and the
		/// loop returns after that filegroup. Example: DeployEnterpriseDatabase passes KB and
		/// 102400, so each primary data file grows by 100 MB per step.
		/// </summary>
		internal void SetDatabaseDataFileGrowthRate(Microsoft.SqlServer.Management.Smo.Database db, Microsoft.SqlServer.Management.Smo.FileGrowthType fileGrowthType, double fileGrowthAmount)
		{
			foreach (Microsoft.SqlServer.Management.Smo.FileGroup fileGroup in db.FileGroups)
			{
				if (String.Compare(fileGroup.Name, "primary", true) == 0)
				{
					foreach (Microsoft.SqlServer.Management.Smo.DataFile dataFile in fileGroup.Files)
					{
						dataFile.GrowthType = fileGrowthType;
						dataFile.Growth = fileGrowthAmount;
						dataFile.Alter();
					}

					return;
				}
			}
		}

		/// <summary>
		/// Returns null when the database does not exist or no Server object is produced; otherwise
		/// returns the entry from a newly built Server. The trace text below names CreateDatabase.
		/// </summary>
		internal Microsoft.SqlServer.Management.Smo.Database OpenExistingDatabase(string dbName)
		{
			bool dbExists = IsDatabaseInstalled(dbName);
			if (false == dbExists)
			{
				return null;
			}
			Microsoft.SqlServer.Management.Smo.Server server = GetServer(HostName, InstanceName, AuthInfo);
			if (null == server)
			{
				m_trace.Trace("CreateDatabase: Failed to get a server, the server is null.");
				return null;
			}

			Microsoft.SqlServer.Management.Smo.Database db = server.Databases[dbName];

			return db;
		}

		/// <summary>
		/// IsDatabaseInstalled returns a value indicating whether a database with the name database
		/// name exists on the connected database server.
		/// </summary>
		/// <param name="databaseName">The name of the database being tested for existence.</param>
		/// <returns>true If the database exists.</returns>
		public bool IsDatabaseInstalled(string databaseName)
		{
			// A ConnectionFailureException becomes false, so an unreachable server and a missing
			// database look the same to callers. Any other exception propagates.
			Microsoft.SqlServer.Management.Smo.Server server;
			bool result = false;

			try
			{
				server = GetServer(HostName, InstanceName, AuthInfo);
				if (null != server)
				{
					result = server.Databases.Contains(databaseName);
				}
			}
			catch (Microsoft.SqlServer.Management.Common.ConnectionFailureException)
			{
			}

			return result;
		}

		/// <summary>
		/// "Empty" means the database has no tables. A null targetServer falls back to the bound
		/// Server. A missing database, or an exception while reading tables, gives false, so a read
		/// failure is reported as "not empty".
		/// </summary>
		private bool IsEmpty(string databaseName, Microsoft.SqlServer.Management.Smo.Server targetServer)
		{
			try
			{
				if (null == targetServer)
					targetServer = this.Server;
				if ((null != targetServer) && (null != targetServer.Databases[databaseName]))
				{
					return ((targetServer.Databases[databaseName].Tables.Count > 0) ? false : true) ;
				}
			}
			catch (Exception)
			{
				m_trace.Error("Cannot obtain tables from the database " + targetServer.Name + "::" + databaseName);
			}
			return false;
		}

		/// <summary>
		/// Gets a value indicating the database version.
		/// </summary>
		/// <returns>the database version.</returns>
		public Obvilix.Common.Services.EDatabaseVersion GetCoreDatabaseVersion()
		{
			// Reads versions through the configured connection string instead of this instance's
			// Server. A null or empty database version means no core database, which is reported
			// as notInstalled.
			Obvilix.Server.DBMaintenance.DBUpgrade upgrade = new Obvilix.Server.DBMaintenance.DBUpgrade(Obvilix.Server.Common.ServerConfig.Instance.DataStore.ConnectionString);
			if (null == upgrade.FCDBversion || string.IsNullOrEmpty(upgrade.FCDBversion))
			{
				// No database
				return Obvilix.Common.Services.EDatabaseVersion.notInstalled;
			}
			// A positive result means the product's version is higher than the database's, which
			// is reported as an available upgrade. A negative result means the database is newer
			// than the product. Versions are compared numerically when both parse, so "4.9" sorts
			// before "4.10".
			int compareResult = Obvilix.Server.DBMaintenance.DBUpgradeBase.CompareVersions(upgrade.FarCoreVersion, upgrade.FCDBversion, StringComparison.CurrentCulture);

			if (compareResult > 0)
			{
				// upgrade is available
				return Obvilix.Common.Services.EDatabaseVersion.upgradeAvailable;
			}
			if (compareResult < 0)
			{
				// Access the newer database -- revert to package db version if possible.
				return Obvilix.Common.Services.EDatabaseVersion.accessingNewer;
			}
			return Obvilix.Common.Services.EDatabaseVersion.inSync;
		}

		/// <summary>
		/// Gets a value indicating the database status by using current connection settings.
		/// </summary>
		/// <param name="databaseName">The name of the database we are concerned with.</param>
		/// <returns>the database status.</returns>
		public Obvilix.Common.Services.EDatabaseStatus GetDatabaseStatus(string databaseName)
		{
			// Uses the bound server's host and instance and the stored AuthInfo.
			return GetDatabaseStatus(databaseName, HostName, InstanceName, AuthInfo);
		}

		/// <summary>
		/// Gets a value indicating the database status.
		/// </summary>
		/// <param name="databaseName">The name of the database we are concerned with.</param>
		/// <param name="host">The host or domain name.</param>
		/// <param name="instance">The server instance name.</param>
		/// <param name="ai">The authentication information.</param>
		/// <returns>the database status.</returns>
		public Obvilix.Common.Services.EDatabaseStatus GetDatabaseStatus(String databaseName, String host, string instance, Obvilix.Common.Services.AuthenticationInfo ai)
		{
			// Checks the database on a new Server and returns a status. A null server gives
			// generalDatabaseError, a missing database gives notExist, and zero tables gives
			// exists_Blank (except for the reporting database); otherwise exists. Any exception is
			// logged with the current Windows identity and gives generalDatabaseError.
			// DeployEnterpriseDatabase treats exists as already deployed and uses the other values
			// to choose its rollback.
			try
			{
				// This trace dereferences ai before GetServer does, so a null ai throws here and
				// is caught below as generalDatabaseError.
				m_trace.Trace("About to GetServer( host, instance, ai ). AuthInfo= " + ai.UserId + "," + ai.UserName + "," + ai.UseSqlAuth.ToString());
				Microsoft.SqlServer.Management.Smo.Server server = GetServer(host, instance, ai);

				if (null == server)
				{
					return Obvilix.Common.Services.EDatabaseStatus.generalDatabaseError;
				}
				if (null == server.Databases[databaseName])
				{
					return Obvilix.Common.Services.EDatabaseStatus.notExist;
				}

				// The reporting database is left out of the blank test, so it reports exists even
				// when it has no tables.
				if (IsEmpty(databaseName, server) && databaseName != "ObvilixCoreReporting")
					return Obvilix.Common.Services.EDatabaseStatus.exists_Blank;
				else if (server.Databases[databaseName] != null)
					return Obvilix.Common.Services.EDatabaseStatus.exists;
			}
			catch (Exception e)
			{
				String userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
				m_trace.Error("Cannot obtain database status for a user " + userName, e);
			}

			return Obvilix.Common.Services.EDatabaseStatus.generalDatabaseError;
		}
		#region Static methods
		/// <summary>
		/// Tests the connection.
		/// </summary>
		/// <param name="hostName">Host name to test connection to.</param>
		/// <param name="instanceName">Instance name to test connection to.</param>
		/// <param name="authInfo">The authentication info.</param>
		/// <returns>
		/// The result of testing the connection.
		/// </returns>
		public static Obvilix.Common.Services.TestConnectionResult TestConnection(string hostName, string instanceName, Obvilix.Common.Services.AuthenticationInfo authInfo)
		{
			// Opens and closes one connection and classifies the outcome. The result starts as
			// failure and stays so when no Server is built. A ConnectionFailureException first
			// sets connectionFailed. The loop then follows inner exceptions to the first
			// SqlException, and a known number can override that value. Example: a
			// ConnectionFailureException wrapping SqlException number 18456 ends as
			// userLoginFailed.
			Obvilix.Common.Services.TestConnectionResult result = Obvilix.Common.Services.TestConnectionResult.failure;

			// GetServer is outside the try block, so an exception while building the Server object
			// propagates to the caller.
			Microsoft.SqlServer.Management.Smo.Server server = GetServer(hostName, instanceName, authInfo);
			try
			{
				if (null != server)
				{
					server.ConnectionContext.Connect();
					server.ConnectionContext.Disconnect();
					result = Obvilix.Common.Services.TestConnectionResult.success;
				}
			}
			catch (Exception e)
			{
				m_trace.Trace(String.Format("Exception while connecting to SQL Server instance '{0}'.", server.Name));
				if (e is Microsoft.SqlServer.Management.Common.ConnectionFailureException)
				{
					m_trace.Trace(String.Format("Connection Failure Exception while connecting to SQL Server instance '{0}'.  This is may be due to an error in a Windows user name or password, or the use of a local Windows user with a remote database server, unless it is found to contain a SQL Exception.", server.Name));
					result = Obvilix.Common.Services.TestConnectionResult.connectionFailed;
				}
				// Each non-SQL exception is replaced by its inner exception. The loop ends at the
				// first SqlException, through the breaks, or at the end of the chain, which keeps
				// the result set so far.
				while (null != e)
				{
					m_trace.Trace("Exception Message: " + e.Message);
					if (e is SqlException)
					{
						SqlException sqlex = (SqlException)e;

						m_trace.Trace("SQL Exception while connecting to SQL Server instance '" + server.Name
							+ "'.  SQL Server Error Number: '" + sqlex.Number.ToString()
							+ "' Severity/Class: '" + sqlex.Class.ToString()
							+ "' State: '" + sqlex.State.ToString() + "'.");
						
						// Check whether it is a sql server error that we recognize.

						if (kSqlErrNo_LoginFailed == sqlex.Number)
						{
							m_trace.Trace("SQL Server was reachable but user could not login.");

							result = Obvilix.Common.Services.TestConnectionResult.userLoginFailed;
							break;
						}

						if (kSqlErrNo_LoginFailed_PasswordChangeRequired == sqlex.Number)
						{
							m_trace.Trace("SQL Server was reachable but user could not login.  Password policy required a password change.");

							result = Obvilix.Common.Services.TestConnectionResult.userMustChangePassword;
							break;
						}

						if (kSqlErrNo_LoginFailed_AccountDisabled == sqlex.Number)
						{
							m_trace.Trace("SQL Server was reachable but user could not login.  Account is disabled");

							result = Obvilix.Common.Services.TestConnectionResult.userAccountDisabled;
							break;
						}

						if (kSqlErrNo_LoginWindowsOnly == sqlex.Number)
						{
							m_trace.Trace("SQL Server was reachable but configured for Windows Authentication only (or hosts are not in same domain).");

							result = Obvilix.Common.Services.TestConnectionResult.usesWindowsAuthenticationOnly;
							break;
						}

						// Four transport-level numbers all map to notReachable, whatever instance
						// name or port detail caused them.
						if (kSqlErrNo_ServerNotReachable_ServerNotFoundOrNotAccessible == sqlex.Number
						 || kSqlErrNo_ServerNotReachable_ServerNotFound == sqlex.Number
						 || kSqlErrNo_ServerNotReachable_WrongInstanceName == sqlex.Number
						 || kSqlErrNo_ServerNotReachable_PortError == sqlex.Number)
						{
							m_trace.Trace("SQL Server was not reachable.");
							
							result = Obvilix.Common.Services.TestConnectionResult.notReachable;
							break;
						}

						// Not a sql server error that we recognize.
						m_trace.Trace("Unrecognized SQL Exception.");
						// An unknown SQL number is logged as a warning and gives failure, which
						// also overrides a connectionFailed set above.
						m_trace.Warning("SQL Exception while connecting to SQL Server instance '" + server.Name
							+ "'.  The error message from SQL Server was: " + sqlex.Message + "  SQL Server Error Number: '" + sqlex.Number.ToString()
							+ "' Severity/Class: '" + sqlex.Class.ToString()
							+ "' State: '" + sqlex.State.ToString() + "'.");

						result = Obvilix.Common.Services.TestConnectionResult.failure;
						break;
					}
					else // if not a sql exception, then try the inner exception, it might be one.
						e = e.InnerException;
				}
			}

			return result;
		}

		/// <summary>
		/// Initializes the database.
		/// </summary>
		/// <param name="hostName">Name of the host.</param>
		/// <param name="instanceName">Name of the instance.</param>
		/// <param name="authInfo">The authentication info.</param>
		/// <returns>the result of database initializing.</returns>
		public static Obvilix.Common.Services.InitializeDatabaseResult InitializeDatabase(string hostName, string instanceName, Obvilix.Common.Services.AuthenticationInfo authInfo, Obvilix.Common.Services.AuthenticationInfo dbAdminAuthInfo)
		{
			// The working instance is bound with the administrator credentials, so every
			// deployment and grant below runs as that administrator. authInfo describes the
			// account the service will use afterwards. The order matters: the connection test
			// comes first so that a failed login is reported as userCannotConnect rather than as a
			// down server.
			DatabaseManager databaseManagerInstance = new DatabaseManager(hostName, instanceName, dbAdminAuthInfo);

			// Test the connection
			Obvilix.Common.Services.TestConnectionResult testConnectionResult = TestConnection(hostName, instanceName, dbAdminAuthInfo);
			// Only success continues. userLoginFailed gives userCannotConnect, and every other
			// result gives databaseServerIsDown, including a password change, a disabled account
			// or Windows-only authentication.
			switch (testConnectionResult)
			{
				case Obvilix.Common.Services.TestConnectionResult.success:
					m_trace.Trace("Connection succeeded");
					break;
				case Obvilix.Common.Services.TestConnectionResult.userLoginFailed:
					return Obvilix.Common.Services.InitializeDatabaseResult.userCannotConnect;

				default:
					return Obvilix.Common.Services.InitializeDatabaseResult.databaseServerIsDown;
			}

			// Test if the user has sysadmin privileges
			if (IsUserSysAdmin(hostName, instanceName, dbAdminAuthInfo))
			{
				m_trace.Trace("IsUserSysAdmin succeeded");
			}
			else
			{
				return Obvilix.Common.Services.InitializeDatabaseResult.userCannotConnect;
			}

			// When the administrator connects with Windows authentication, the machine account
			// name for the host is computed. If it ends with "$", as
			// GetNtAuthorityUserNameForRemoteHost produces, a login is created before deployment.
			// A local host yields the local system account name, which has no "$", so nothing is
			// created.
			if (false == dbAdminAuthInfo.UseSqlAuth)
			{
				// Configure machine.  Create account that we will present for authenticating from this machine the local system account (NETWORK SERVICE by default).
				Obvilix.Common.Services.AuthenticationInfo ai = new Obvilix.Common.Services.AuthenticationInfo();
				ai.UserId = string.Empty;
				ai.Password = string.Empty;
				ai.UseSqlAuth = false;
				ai.UserName = databaseManagerInstance.GetNtAuthorityUserName(hostName);

				// Check if user is a computer account
				bool isComputerAccount = ai.UserName.EndsWith("$");

				// If a computer account, preemptively create a login for this and not die on primary key creation.
				Microsoft.SqlServer.Management.Smo.Login lg = null;
				try
				{
					// CreateLogin also puts the login into the sysadmin role. A false return or
					// any exception stops initialization with failure.
					if (isComputerAccount && !databaseManagerInstance.CreateLogin(ai, out lg))
					{
						return Obvilix.Common.Services.InitializeDatabaseResult.failure;
					}
				}
				catch (Exception e)
				{
					m_trace.Trace("Failed to create account for Local System on remote machine.", e);
					return Obvilix.Common.Services.InitializeDatabaseResult.failure;
				}
			}

			// Deploy the database
			switch (databaseManagerInstance.InstallDatabase())
			{
				case DeploymentResult.Ok:
					m_trace.Trace("InstallDatabase succeeded.");
					break;
				case DeploymentResult.Restart:
					return Obvilix.Common.Services.InitializeDatabaseResult.sqlServerRestartNeeded;
				case DeploymentResult.Failure:
					return Obvilix.Common.Services.InitializeDatabaseResult.deploymentFailed;
				default:
					return Obvilix.Common.Services.InitializeDatabaseResult.deploymentFailed;
			}

			Obvilix.Common.Services.AuthenticationInfo authInfoOfServiceAccount = null;
			// Under SQL authentication, the service account is the configured SQL login itself.
			// Otherwise it is the machine account computed for the host, with empty user id and
			// password.
			if (authInfo.UseSqlAuth)
			{
				authInfoOfServiceAccount = authInfo;
			}
			else
			{
				authInfoOfServiceAccount = new Obvilix.Common.Services.AuthenticationInfo();
				authInfoOfServiceAccount.UserId = string.Empty;
				authInfoOfServiceAccount.Password = string.Empty;
				authInfoOfServiceAccount.UseSqlAuth = false;
				authInfoOfServiceAccount.UserName = databaseManagerInstance.GetNtAuthorityUserName(hostName);
			}

			// grant access to the service account 
			if (false == authInfo.UseSqlAuth)
			{
				switch (databaseManagerInstance.AddDatabaseAccess("ObvilixCore", authInfoOfServiceAccount))
				{
					case AddDatabaseAccessResult.Ok:
						m_trace.Trace("AddDatabaseAccess succeeded for network services user.");
						break;
					case AddDatabaseAccessResult.UnrecognizedError:
						return Obvilix.Common.Services.InitializeDatabaseResult.failure;
					case AddDatabaseAccessResult.ServerPrincipalExistsError:
						return Obvilix.Common.Services.InitializeDatabaseResult.networkServiceLoginAlreadyExists;
					case AddDatabaseAccessResult.WindowsPrincipalNotFoundError:
						return Obvilix.Common.Services.InitializeDatabaseResult.couldNotFindDomainNetworkServicesUser;
					case AddDatabaseAccessResult.PasswordPolicyError:
						return Obvilix.Common.Services.InitializeDatabaseResult.passwordPolicyError;
					case AddDatabaseAccessResult.WindowsAuthOnlyError:
						return Obvilix.Common.Services.InitializeDatabaseResult.serverAuthenticationIsWindow;
					case AddDatabaseAccessResult.UserExistsButCouldNotAddRoleError:
						return Obvilix.Common.Services.InitializeDatabaseResult.networkServiceLoginExistsButCouldNotAddRole;
					default:
						return Obvilix.Common.Services.InitializeDatabaseResult.failure;
				}
			}

			// CanUserLoginToDatabase connects with the instance's stored AuthInfo, which holds the
			// administrator credentials, and names the core database as the initial database.
			if (false == databaseManagerInstance.CanUserLoginToDatabase("ObvilixCore"))
			{
				return Obvilix.Common.Services.InitializeDatabaseResult.userCannotConnect;
			}

			// grant access to the configured user
			switch (databaseManagerInstance.AddDatabaseAccess("ObvilixCore", authInfoOfServiceAccount))
			{
				case AddDatabaseAccessResult.Ok:
					m_trace.Trace("AddDatabaseAccess succeeded for configured user.");
					break;
				case AddDatabaseAccessResult.UnrecognizedError:
					return Obvilix.Common.Services.InitializeDatabaseResult.failure;
				case AddDatabaseAccessResult.ServerPrincipalExistsError:
					return Obvilix.Common.Services.InitializeDatabaseResult.networkServiceLoginAlreadyExists;
				case AddDatabaseAccessResult.WindowsPrincipalNotFoundError:
					return Obvilix.Common.Services.InitializeDatabaseResult.couldNotFindDomainNetworkServicesUser;
				case AddDatabaseAccessResult.PasswordPolicyError:
					return Obvilix.Common.Services.InitializeDatabaseResult.passwordPolicyError;
				case AddDatabaseAccessResult.WindowsAuthOnlyError:
					return Obvilix.Common.Services.InitializeDatabaseResult.serverAuthenticationIsWindow;
				case AddDatabaseAccessResult.UserExistsButCouldNotAddRoleError:
					return Obvilix.Common.Services.InitializeDatabaseResult.networkServiceLoginExistsButCouldNotAddRole;
				default:
					return Obvilix.Common.Services.InitializeDatabaseResult.failure;
			}

			// Upgrade Stored procedures
			switch (databaseManagerInstance.UpgradeStoredProcedures())
			{
				case UpgradeStoredProceduresResult.Ok:
					m_trace.Trace("UpgradeStoredProcedures succeeded.");
					break;
				case UpgradeStoredProceduresResult.DowngradeNotSupported:
					return Obvilix.Common.Services.InitializeDatabaseResult.downgradeNotSupported;
				case UpgradeStoredProceduresResult.UpgradeFailed:
					return Obvilix.Common.Services.InitializeDatabaseResult.upgradeStoredProceduresFailed;
				default:
					return Obvilix.Common.Services.InitializeDatabaseResult.upgradeStoredProceduresFailed;
			}

			return Obvilix.Common.Services.InitializeDatabaseResult.success;
		}

		/// <summary>
		/// Determines whether user is sys admin on the given host / instance.
		/// </summary>
		/// <param name="hostName">Name of the host, e.g. '(local)', 'Data', etc.</param>
		/// <param name="instanceName">Name of the instance, (e.g. 'SQLEXPRESS').</param>
		/// <param name="authInfo">The authentication info.</param>
		/// <returns>true if is the sys admin; otherwise, false.</returns>
		public static bool IsUserSysAdmin(string hostName, string instanceName, Obvilix.Common.Services.AuthenticationInfo authInfo)
		{
			// False when no Server object is built or when any exception occurs, so an unreachable
			// server or a failed login reads the same as missing sysadmin rights.
			bool isSysAdmin = false;

			Microsoft.SqlServer.Management.Smo.Server server = GetServer(hostName, instanceName, authInfo);

			try
			{
				if (null != server)
				{
					isSysAdmin = server.ConnectionContext.IsInFixedServerRole(Microsoft.SqlServer.Management.Common.FixedServerRoles.SysAdmin);
				}
			}
			catch (Exception e)
			{
				m_trace.Trace("Exception while accessing server: " + e.Message);
				if (null != e.InnerException)
				{
					m_trace.Trace(e.InnerException.Message);
				}
			}
			return isSysAdmin;
		}

		/// <summary>
		/// Gets the list of installed SQL server names.
		/// </summary>
		/// <returns>The list of installed SQL server names.</returns>
		public static List<string> GetInstalledServerNames()
		{
			// A null host makes the WMI step prefix instance names with the local machine name.
			return GetInstalledServerNames((String)null);
		}
		#endregion

		#region Methods for CreateReportingDatabase
		/// <summary>
		/// Host and instance for the sysadmin check come from configuration, but deployment runs on
		/// this instance's bound Server. A null dbAdminAuthInfo falls back to the stored AuthInfo.
		/// Whichever info is used is also the account granted db_owner on the reporting database.
		/// </summary>
		public Obvilix.Common.Services.InitializeDatabaseResult CreateReportingDatabase(Obvilix.Common.Services.AuthenticationInfo dbAdminAuthInfo)
		{
			// Extract the host name.
			string hostName = Obvilix.Server.Common.ServerConfig.Instance.DataStore.HostName;

			// Extract the instance name.
			string instanceName = Obvilix.Server.Common.ServerConfig.Instance.DataStore.InstanceName;

			// Get authentication info.
			Obvilix.Common.Services.AuthenticationInfo authInfo = (dbAdminAuthInfo == null ? AuthInfo : dbAdminAuthInfo);

			// Test if the user has sysadmin privileges
			if (IsUserSysAdmin(hostName, instanceName, authInfo))
			{
				m_trace.Trace("IsUserSysAdmin succeeded");
			}
			else
			{
				return Obvilix.Common.Services.InitializeDatabaseResult.userCannotConnect;
			}

			// Deploy database
			switch (DeployReportingDatabase(authInfo))
			{
				case DeploymentResult.Ok:
					m_trace.Trace("InstallDatabase succeeded.");
					return Obvilix.Common.Services.InitializeDatabaseResult.success;
				case DeploymentResult.Restart:
					return Obvilix.Common.Services.InitializeDatabaseResult.sqlServerRestartNeeded;
				case DeploymentResult.Failure:
					return Obvilix.Common.Services.InitializeDatabaseResult.deploymentFailed;
				default:
					return Obvilix.Common.Services.InitializeDatabaseResult.deploymentFailed;
			}
		}
		#endregion

		/// <summary>
		/// Gets the name of the Sql Server from the host and instance name.
		/// </summary>
		/// <param name="hostName">Name of the host.</param>
		/// <param name="instanceName">Name of the instance.</param>
		/// <returns>the string of the SQL server,</returns>
		protected static string GetSqlServerName(string hostName, string instanceName)
		{
			// Only the empty string counts as the default instance. Initialize turns null into
			// empty before calling, so from there ("SRV", "") gives "SRV" and ("SRV", "DEV") gives
			// "SRV\DEV".
			if (string.Empty == instanceName)
			{
				return hostName;
			}
			else
			{
				return hostName + @"\" + instanceName;
			}
		}

		#region Reporting DB Deployment
		/// <summary>
		/// Deploy reporting database
		/// </summary>
		/// <returns></returns>
		private DeploymentResult DeployReportingDatabase(Obvilix.Common.Services.AuthenticationInfo dbAdminAuthInfo)
		{
			// Creates the reporting database, grants dbAdminAuthInfo db_owner on it, turns
			// AutoClose off and installs the reporting stored-procedure DLL. Errors whose message
			// contains "restart the server" give Restart. Any other error is traced and gives
			// Failure. Unlike the core deployment, nothing is rolled back here.
			try
			{
				// Deploy Reporting Database
				Obvilix.Server.DBMaintenance.DBCreate creator = new Obvilix.Server.DBMaintenance.DBCreate(new System.Data.SqlClient.SqlConnectionStringBuilder(Server.ConnectionContext.ConnectionString.Replace("Multiple Active Result Sets=False", "MultipleActiveResultSets=False").Replace("Trust Server Certificate=False", "TrustServerCertificate=False")) { InitialCatalog = string.Empty }.ConnectionString, null);
				creator.HandleCreateReportingDatabase();

				// Create access for AuthInfo in Reporting DB
				AddDatabaseAccessResult result = AddDatabaseAccess("ObvilixCoreReporting", dbAdminAuthInfo);

				// A failed grant throws into the general catch, whose message does not contain the
				// restart text, so the result is Failure.
				if (result != AddDatabaseAccessResult.Ok)
				{
					throw new Exception("Failed to create a user for Reporting Database; AddDatabaseAccessResult=: " + result.ToString());
				}

				Microsoft.SqlServer.Management.Smo.Database db = Server.Databases["ObvilixCoreReporting"];

				if (db != null)
				{
					// AutoClose off keeps the reporting database open between connections.
					db.AutoClose = false;
					db.Alter();
					m_trace.Trace("Set up AutoClose to false.");
				}
				else
				{
					m_trace.Trace("Failed to set up AutoClose to false. ");
				}

				// The reporting procedures (alert history, PowerSave) come from RDBStoredProcedures.dll.
				InstallStoredProcAssembly("ObvilixCoreReporting", Obvilix.Console.Common.ConsoleConstants.SnapinDllExecutionDir() + "RDBStoredProcedures.dll");

				return DeploymentResult.Ok;
			}
			catch (Microsoft.SqlServer.Management.Common.ConnectionFailureException e)
			{
				m_trace.Error(e);
				return DeploymentResult.Failure;
			}
			catch (System.Data.SqlClient.SqlException e)
			{
				// Matches the ApplicationException text thrown by InstallStoredProcAssembly after
				// CreateAssembly recognizes the CLR error, and any SQL message with the same
				// words.
				if (e.Message.Contains("restart the server"))
				{
					return DeploymentResult.Restart;
				}

				m_trace.Error(e);
				return DeploymentResult.Failure;
			}
			catch (Exception e)
			{
				if (e.Message.Contains("restart the server"))
				{
					return DeploymentResult.Restart;
				}
				
				m_trace.Error(e);
				return DeploymentResult.Failure;
			}
		}
		#endregion

		#region Other methods

		/// <summary>
		/// Combines SMO's network enumeration (the false argument asks for more than local servers)
		/// with WMI service queries on this machine. GetFilteredSqlServers then keeps only names
		/// that contain a backslash, removing exact duplicates. Default instances listed as a bare
		/// host name are therefore dropped. Example: "SRV\DEV" from SMO and "SRV\DEV" from WMI
		/// appear once, and "SRV" does not appear.
		/// </summary>
		private static List<string> GetInstalledServerNames(string hostName)
		{
			List<string> serverNames = new List<string>();

			try
			{
				// A FailedOperationException from enumeration is traced and the WMI step still
				// runs, so the list may come from WMI alone.
				DataTable servers = Microsoft.SqlServer.Management.Smo.SmoApplication.EnumAvailableSqlServers(false);
				foreach (DataRow server in servers.Rows)
				{
					serverNames.Add((string)server["Name"]);
				}
			}
			catch (Microsoft.SqlServer.Management.Smo.FailedOperationException e)
			{
				m_trace.Trace("Warning: In DatabaseManager.GetInstalledServerNames(): SQL failed operation exception. Possibly a timeout occured on caller and terminated before SQL call completes. Exception message: " + e.Message);
			}

			if (null == hostName)
			{
				hostName = Environment.MachineName;
			}

			try
			{
				String sqlEdition = string.Empty;

				// Try the newest WMI namespace first, then fall back to the older ones.
				if (0 == DetectSqlServer("root\\Microsoft\\SqlServer\\ComputerManagement13", ref sqlEdition))
				{
					if (0 == DetectSqlServer("root\\Microsoft\\SqlServer\\ComputerManagement11", ref sqlEdition, hostName, serverNames))
					{
						if (0 == DetectSqlServer("root\\Microsoft\\SqlServer\\ComputerManagement10", ref sqlEdition, hostName, serverNames))
						{
							DetectSqlServer("root\\Microsoft\\SqlServer\\ComputerManagement", ref sqlEdition, hostName, serverNames);
						}
					}
				}
			}
			catch (ManagementException e)
			{
				m_trace.Trace("ManagementException during WMI query: " + e.Message);
			}
			catch (FileNotFoundException e) // in turn unmanaged COMException
			{
				m_trace.Trace("FileNotFoundException during WMI query: " + e.Message);
			}

			return GetFilteredSqlServers(serverNames);
		}

		#region SQL Server edition

		/// <summary>
		/// Runs a WMI query for SqlService entries with SQLServiceType 1 in the given namespace and
		/// returns how many were enumerated. A ManagementException during enumeration is traced and
		/// the count so far is returned, so a missing namespace gives 0. Names are added only when
		/// srvList is supplied. sqlEdition ends as the edition of the last service that reported
		/// both VERSION and SKUNAME.
		/// </summary>
		public static int DetectSqlServer(string wmiPath, ref string sqlEdition, string hostName = null, List<string> srvList = null)
		{
			var objSearcher = new ManagementObjectSearcher(wmiPath, "SELECT * FROM SqlService WHERE SQLServiceType='1'");

			int found = 0;

			try
			{
				foreach (ManagementObject sqlService in objSearcher.Get())
				{
					QuerySqlService(wmiPath, sqlService, ref sqlEdition, hostName, srvList);
					++found;
				}
			}
			catch (ManagementException e)
			{
				m_trace.Trace("Handled ManagementException in DetectSqlServer.", e);
			}

			return found;
		}

		/// <summary>
		/// Issues a second query for the VERSION, SKUNAME and SPLEVEL advanced properties of one
		/// service. Each property row sets one value. The SKUNAME row also adds the "host\instance"
		/// name to srvList. The edition text is written only when both version and SKU were found,
		/// so a service missing either leaves sqlEdition unchanged.
		/// </summary>
		private static void QuerySqlService(string wmiPath, ManagementBaseObject sqlService, ref string sqlEdition, string hostName, List<string> srvList)
		{
			String version = null;
			String skuName = null;
			UInt32 spLevel = 0;

            String wmiQuery = string.Empty;
            wmiQuery += @"SELECT * FROM SqlServiceAdvancedProperty ";
			// The null-conditional call turns a missing ServiceName into an empty value in the
			// query instead of a NullReferenceException.
			wmiQuery += @"WHERE ServiceName = '" + (sqlService["ServiceName"])?.ToString() + @"' ";
			wmiQuery += @"AND (PropertyName = 'VERSION' OR PropertyName = 'SKUNAME' OR PropertyName = 'SPLEVEL')";

			var queryDetails = new ManagementObjectSearcher(wmiPath, wmiQuery);

			foreach (ManagementObject detail in queryDetails.Get())
			{
				if ((string)detail["PropertyName"] == "VERSION")
				{
					version = detail["PropertyStrValue"].ToString();
				}
				else if ((string)detail["PropertyName"] == "SKUNAME")
				{
					skuName = detail["PropertyStrValue"].ToString();
					if (null != srvList)
					{
						// Though it is a local name such as "(local)\MYNAME" we intentionally have left it in the break-down so we can identify the instance name for verbose trace message.

						// Assign per 'http://msdn.microsoft.com/en-us/library/aa238507(v=sql.80).aspx'
						string serverInstance = GetServerInstance(detail["ServiceName"].ToString(), "MSSQLSERVER", "MSSQL$", hostName);

						if (false == string.IsNullOrEmpty(serverInstance))
							srvList.Add(serverInstance);
					}
				}
				else if ((string)detail["PropertyName"] == "SPLEVEL")
				{
					// The unboxing cast requires the WMI value to be a UInt32; any other boxed
					// type throws InvalidCastException.
					spLevel = (UInt32)detail["PropertyNumValue"];
				}
			}

			if (null != version && null != skuName)
			{
				FoundSqlEdition(version, skuName, spLevel, ref sqlEdition);
			}
		}

		/// <summary>
		/// Strips the instance prefix case-insensitively and maps the default service name to an
		/// empty instance, then joins the result with the host. Example: ("MSSQL$DEV",
		/// "MSSQLSERVER", "MSSQL$", "SRV") gives "SRV\DEV", and ("MSSQLSERVER", ...) gives "SRV".
		/// </summary>
		private static string GetServerInstance(String instanceName, String instanceUnnamedDefault, String instancePrefix, String hostName)
		{
			// Assign per 'http://msdn.microsoft.com/en-us/library/aa238507(v=sql.80).aspx'
			string serverInstance = string.Empty;

			if (instanceName.StartsWith(instancePrefix, StringComparison.CurrentCultureIgnoreCase))
				instanceName = instanceName.Remove(0, instancePrefix.Length);

			if (instanceName.Equals(instanceUnnamedDefault, StringComparison.CurrentCultureIgnoreCase))
				instanceName = string.Empty;

			if (string.Empty == instanceName)
				serverInstance = hostName;
			else
				serverInstance = hostName + @"\" + instanceName;

			return serverInstance;
		}

        /// <summary>
        /// Turns a version prefix into a release label followed by the SKU, with an SP suffix when
        /// spLevel is above zero. The "10.5" test must come before "10." because both prefixes
        /// match "10.50". Example: "10.50.1600.1", "Express Edition", 2 gives "SQL 2008 R2 Express
        /// Edition SP2". An unlisted version such as "15.0.2000.5" gives "SQL Server 15.0.2000.5
        /// Express Edition".
        /// </summary>
        private static void FoundSqlEdition(String version, String skuName, UInt32 spLevel, ref string sqlEdition)
		{
			// http://msdn.microsoft.com/en-us/library/ms143179.aspx
			// NOTE: VERSION alias changed in 2012
			string newEdition = string.Empty;
			if (version.StartsWith(@"9."))
			{
				newEdition = @"SQL 2005 " + skuName;
			}
			else if (version.StartsWith(@"10.5"))
			{
				newEdition = @"SQL 2008 R2 " + skuName;
			}
			else if (version.StartsWith(@"10."))
			{
				newEdition = @"SQL 2008 " + skuName;
			}
			else if (version.StartsWith(@"11."))
			{
				newEdition = @"SQL 2012 " + skuName;
			}
			else
			{
				newEdition = @"SQL Server " + version + " " + skuName;
			}

			if (0 < spLevel)
			{
				newEdition = newEdition + " SP" + spLevel;
			}

			sqlEdition = newEdition;
		}
		#endregion

		/// <summary>
		/// Adds the user with role to the database.
		/// </summary>
		/// <param name="db">The database to which the user and role are being added.</param>
		/// <param name="authInfo">The authentication info. This contains user information.</param>
		/// <param name="role">The role to be added.</param>
		/// <returns>The login object.</returns>
		private AddDatabaseAccessResult AddDatabaseAccess(Microsoft.SqlServer.Management.Smo.Database db, Obvilix.Common.Services.AuthenticationInfo authInfo, string role, string dbUserName, out Microsoft.SqlServer.Management.Smo.Login lg, out Microsoft.SqlServer.Management.Smo.User user)
		{
			// Two stages: make sure the server login exists via CreateLogin, then make sure the
			// database user exists with the role via CreateUser. Exceptions from the login stage
			// are followed to the first SqlException and mapped by number. An unknown number, or
			// no SqlException at all, gives UnrecognizedError. Because lg is an out parameter, a
			// login assigned inside CreateLogin before a later step throws stays visible here, and
			// the caller's cleanup then acts on it.
			string name = authInfo.UserName;

			lg = null;
			user = null;

			try
			{
				if (false == CreateLogin(authInfo, out lg))
				{
					return AddDatabaseAccessResult.UnrecognizedError;
				}
			}
			catch (Exception e)
			{
				Exception innerException = e;
				while (null != innerException)
				{
					m_trace.Warning("Exception while creating SQL Server Login: " + innerException.Message);
					if (innerException is SqlException)
					{
						SqlException innerSqlEx = (SqlException)innerException;

						m_trace.Trace("SQL Server Error Number: '" + innerSqlEx.Number.ToString()
							+ "' Severity/Class: '" + innerSqlEx.Class.ToString()
							+ "' State: '" + innerSqlEx.State.ToString() + "'.");

						if (kSqlErrNo_LoginCreationFailed_ServerPrincipalExists == innerSqlEx.Number)
						{
							m_trace.Error("There was an error creating the SQL Server Login '" + name
								+ "'.  This may be because your SQL Server installation contains Logins that reference Windows accounts that no longer exist.  Your database administrator may wish to check for outdated SQL Server Logins.  You may need to be added manually as a SQL Server Login and as a User of the database '" + db
								+ "'.  The error message from SQL Server was: " + innerSqlEx.Message, innerException);

							return AddDatabaseAccessResult.ServerPrincipalExistsError;
						}

						if (kSqlErrNo_LoginCreationFailed_WindowsPrincipalNotFound == innerSqlEx.Number)
						{
							m_trace.Error("There was an error creating the SQL Server Login '" + name
								+ "'.  The Windows user was not recognized by the host '" + Server.Name + "'.  This may be because you are attempting to access a remote database server using Windows Authentication, and have logged in using a local Windows account.  Check that you are currently logged in using a Domain account, and that the database server is a member of the appropriate domain, before using the Console.  The error message from SQL Server was: " + innerSqlEx.Message, innerException);

							return AddDatabaseAccessResult.WindowsPrincipalNotFoundError;
						}

						if ((kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedTooShort == innerSqlEx.Number)
							|| (kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedTooLong == innerSqlEx.Number)
							|| (kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedTooSimple == innerSqlEx.Number)
							|| (kSqlErrNo_LoginCreationFailed_PasswordPolicyFailedFilterError == innerSqlEx.Number))
						{
							m_trace.Error("There was an error creating the SQL Server Login '" + name
								+ "'.  The password did not conform to the configured password policy.  Your database administrator may wish to check your password policy settings.  The error message from SQL Server was: " + innerSqlEx.Message, innerException);

							return AddDatabaseAccessResult.PasswordPolicyError;
						}

						if (kSqlErrNo_LoginWindowsOnly == innerSqlEx.Number)
						{
							m_trace.Error("There was an error creating the SQL Server Login '" + name
								+ "'.  Your database server is configured to allow Windows Authentication only, but you have configured this application to use SQL Server Authentication.  Your database administrator may wish to check your server authentication settings.  The error message from SQL Server was: " + innerSqlEx.Message, innerException);

							return AddDatabaseAccessResult.WindowsAuthOnlyError;
						}

						// Not a sql server error that we recognize.
						m_trace.Trace("Unrecognized SQL Exception.");
						m_trace.Error("There was an error creating the SQL Server Login '" + name
							+ "'.  The error message from SQL Server was: " + innerSqlEx.Message + "  SQL Server Error Number: '" + innerSqlEx.Number.ToString()
							+ "' Severity/Class: '" + innerSqlEx.Class.ToString()
							+ "' State: '" + innerSqlEx.State.ToString() + "'.", innerException);

						return AddDatabaseAccessResult.UnrecognizedError;
					}
					else // if not a sql exception, then try the inner exception, it might be one.
						innerException = innerException.InnerException;
				}

				return AddDatabaseAccessResult.UnrecognizedError;
			}

			// A null dbUserName means the database user takes the login's name.
			string dbUserActual = name;
			if (null != dbUserName)
				dbUserActual = dbUserName;

			return CreateUser(db, name, role, dbUserActual, out user);
		}

		/// <summary>
		/// Adds the user with role (via login)  to the database.
		/// </summary>
		/// <param name="databaseName">Name of the database.</param>
		/// <param name="authInfo">The authentication info of the user.</param>
		/// <returns>The result of adding the access.</returns>
		private AddDatabaseAccessResult AddDatabaseAccess(String databaseName, Obvilix.Common.Services.AuthenticationInfo authInfo)
		{
			// Looks the database up on the bound Server and grants db_owner through the
			// six-argument overload. When the result is not Ok, it drops whatever user and login
			// were reported back. It is called for the core database during InitializeDatabase and
			// for the reporting database during DeployReportingDatabase.
			Microsoft.SqlServer.Management.Smo.Login addedLogin = null;
			Microsoft.SqlServer.Management.Smo.User addedUser = null;
			Microsoft.SqlServer.Management.Smo.Database db = this.Server.Databases[databaseName];

			if (null == db)
			{
				m_trace.Trace("The database '" + databaseName + "' does not exist on the server.");
				return AddDatabaseAccessResult.UnrecognizedError;
			}

			AddDatabaseAccessResult result = AddDatabaseAccess(db, authInfo, "db_owner", null, out addedLogin, out addedUser);
			if (AddDatabaseAccessResult.Ok != result)
			{
				// addedUser and addedLogin are cleanup handles for a partial failure. The user and
				// login are looked up again by name on this server and dropped.
				if (null != addedUser)
				{
					m_trace.Trace("Error adding database access, dropping user '" + addedUser.Name + "'.");
					db.Users[addedUser.Name].Drop();
				}
				if (null != addedLogin)
				{
					m_trace.Trace("Error adding database access, dropping login '" + addedLogin.Name + "'.");
					this.Server.Logins[addedLogin.Name].Drop();
				}
			}

			return result;
		}

		#region Core Database Deployment

		/// <summary>
		/// Deploys the enterprise database.
		/// </summary>
		/// <param name="storedProcDllFullFilePathName">Full pathname of stored procedure DLL file.</param>
		/// <returns></returns>
		private DeploymentResult DeployEnterpriseDatabase(string storedProcDllFullFilePathName)
		{
			// Brings the core database to a deployed state on the bound Server. An existing
			// populated database returns Ok at once, without touching the broker, CLR or the
			// assembly. Otherwise it creates the database, sets file growth, builds the schema,
			// then enables the broker, advanced options and CLR, turns AutoClose off, and installs
			// the assembly and version in one transaction. Every failure path calls
			// RollBackInstallation with the status read at the start; Restart paths set the skip
			// flag first.
			bool sqlServerRestartNeeded = false;
			Obvilix.Common.Services.EDatabaseStatus dbOriginalStatus = Obvilix.Common.Services.EDatabaseStatus.generalDatabaseError;
			try
			{
				if (null == this.Server)
				{
					dbOriginalStatus = Obvilix.Common.Services.EDatabaseStatus.generalDatabaseError;
					// Thrown before dbOriginalStatus is read, so rollback sees
					// generalDatabaseError and returns without changing anything.
					throw new ApplicationException("The new database hasn't been created.");
				}
				// This value drives rollback. exists and generalDatabaseError revert nothing,
				// exists_Blank drops only the tables, and notExist drops the database.
				dbOriginalStatus = GetDatabaseStatus("ObvilixCore");

				if (dbOriginalStatus == Obvilix.Common.Services.EDatabaseStatus.exists)
				{
					dbStatus = installStatus.startedOrInstalled;
					installedDatabase = this.Server.Databases["ObvilixCore"];
					return DeploymentResult.Ok;
				}


				// create Core database
				Microsoft.SqlServer.Management.Smo.Database db = CreateDatabase("ObvilixCore");

				// set datafile growth to 100Mb - to preallocate a fair value, because SQL Server auto shrink can affect reporting time
				SetDatabaseDataFileGrowthRate(db, Microsoft.SqlServer.Management.Smo.FileGrowthType.KB, 100 * 1024);
				// Schema creation uses the bound server's connection string, not the configured
				// one that the version step below uses.
				Obvilix.Server.DBMaintenance.DBCreate creator = new Obvilix.Server.DBMaintenance.DBCreate(Server.ConnectionContext.ConnectionString, null);
				creator.HandleCreate();

				dbStatus = installStatus.startedOrInstalled;
				// Recorded before the server options are changed, so a later failure rolls the
				// database back as well.
				Microsoft.SqlServer.Management.Smo.Database db1 = installedDatabase = this.Server.Databases["ObvilixCore"];

				// Enable Service Broker for target database
				EnableBroker(db1);

				// A ConfigValue of 0 means the option is off. When the option is not dynamic it
				// applies only after a restart; sqlServerRestartNeeded then turns the final result
				// into Restart after the commit.
				if (0 == this.Server.Configuration.ShowAdvancedOptions.ConfigValue)
				{
					m_trace.Trace("Show Advanced Options will be enabled on SQL Server '" + Server.Name + "'.");
					ShowAdvancedOptions();
					if (false == this.Server.Configuration.ShowAdvancedOptions.IsDynamic)
					{
						m_trace.Warning("Show Advanced Options will be enabled when SQL Server '" + Server.Name + "' is restarted.");
						sqlServerRestartNeeded = true;
					}
					advOptionsStatus = installStatus.startedOrInstalled;
				}
				else
				{
					m_trace.Trace("Show Advanced Options is already enabled on SQL Server '" + Server.Name + "'.");
				}

				// When the CLR change is not dynamic, the database built so far is rolled back
				// while the configuration is kept for the restart, and Restart is returned.
				// enableClrStatus is then not set, so no later rollback turns CLR off.
				if (1 != this.Server.Configuration.IsSqlClrEnabled.ConfigValue)
				{
					m_trace.Trace("SQLCLR will be enabled on SQL Server '" + Server.Name + "'.");
					EnableClr();
					if (false == this.Server.Configuration.IsSqlClrEnabled.IsDynamic)
					{
						m_trace.Warning("SQLCLR will be enabled when SQL Server '" + Server.Name + "' is restarted.");
						skipRollback_AdvOptEnableClr = true;
						RollBackInstallation(dbOriginalStatus);
						return DeploymentResult.Restart;
					}
					enableClrStatus = installStatus.startedOrInstalled;
				}
				else
				{
					m_trace.Trace("SQLCLR is already enabled on SQL Server '" + Server.Name + "'.");
				}

				// Need to set auto close to false for the database so the reporting db queries wont fail with a timeout error (when reporting db pings core db) when core db tries to shut down
				db1.AutoClose = false;
				db1.Alter();
				m_trace.Trace("Set up AutoClose to false.");

				// Begin transaction, install assembly, stored procedures and func, version
				this.Server.ConnectionContext.BeginTransaction();

				InstallStoredProcAssembly(db1, storedProcDllFullFilePathName, null);

				// change the version to the one from the dll manifest
				Obvilix.Server.DBMaintenance.DBUpgrade upgrade = new Obvilix.Server.DBMaintenance.DBUpgrade(Obvilix.Server.Common.ServerConfig.Instance.DataStore.ConnectionString);
				string sqlSetVersion = upgrade.GetQueryToSetDBVersion();
				// The query from GetQueryToSetDBVersion holds an "@ver" placeholder, which is
				// replaced with the product version as a quoted literal. Example: version 4.10
				// makes the text '4.10'.
				sqlSetVersion = sqlSetVersion.Replace("@ver", "'" + upgrade.FarCoreVersion + "'");
				this.Server.ConnectionContext.ExecuteNonQuery(sqlSetVersion);

				// Commit transaction
				this.Server.ConnectionContext.CommitTransaction();

				// All done
				if (sqlServerRestartNeeded)
				{
					return DeploymentResult.Restart;
				}
				else
				{
					return DeploymentResult.Ok;
				}
			}
			catch (Microsoft.SqlServer.Management.Common.ConnectionFailureException ex)
			{
				RollBackInstallation(dbOriginalStatus);
				m_trace.Error(ex);
				return DeploymentResult.Failure;
			}
			catch (ApplicationException ex)
			{
				// The open transaction is rolled back before anything else. The restart text comes
				// from InstallStoredProcAssembly when CreateAssembly recognized that CLR is not
				// enabled.
				this.Server.ConnectionContext.RollBackTransaction();
				if (ex.Message.Contains("restart the server"))
				{
					m_trace.Warning("SQLCLR will be enabled when SQL Server '" + Server.Name + "' is restarted.");
					skipRollback_AdvOptEnableClr = true;
					RollBackInstallation(dbOriginalStatus);
					return DeploymentResult.Restart;
				}
				else
				{
					RollBackInstallation(dbOriginalStatus);
					m_trace.Error(ex);
					return DeploymentResult.Failure;
				}
			}
			catch (Microsoft.SqlServer.Management.Smo.FailedOperationException ex)
			{
				RollBackInstallation(dbOriginalStatus);
				m_trace.Error(ex);
				return DeploymentResult.Failure;
			}
			catch (Microsoft.SqlServer.Management.Common.SqlServerManagementException ex)
			{
				RollBackInstallation(dbOriginalStatus);
				m_trace.Error(ex);
				return DeploymentResult.Failure;
			}

			catch (System.Data.SqlClient.SqlException ex)
			{
				if (ex.Message.Contains("restart the server"))
				{
					skipRollback_AdvOptEnableClr = true;
					RollBackInstallation(dbOriginalStatus);
					return DeploymentResult.Restart;
				}

				RollBackInstallation(dbOriginalStatus);
				m_trace.Error(ex);
				return DeploymentResult.Failure;
			}

			catch (Microsoft.SqlServer.Management.Common.ExecutionFailureException ex)
			{
				// TransactionDepth is checked so RollBackTransaction runs only while a transaction
				// is open.
				if (0 < this.Server.ConnectionContext.TransactionDepth)
				{
					this.Server.ConnectionContext.RollBackTransaction();
				}
				if (ex.Message.Contains("restart the server"))
				{
					skipRollback_AdvOptEnableClr = true;
					RollBackInstallation(dbOriginalStatus);
					return DeploymentResult.Restart;
				}

				RollBackInstallation(dbOriginalStatus);
				m_trace.Error(ex);
				return DeploymentResult.Failure;
			}

			catch (Exception ex)
			{
				if (ex.Message.Contains("restart the server"))
				{
					skipRollback_AdvOptEnableClr = true;
					RollBackInstallation(dbOriginalStatus);
					return DeploymentResult.Restart;
				}

				RollBackInstallation(dbOriginalStatus);
				m_trace.Error(ex);
				// Exception types not handled above are rethrown after rollback, so they reach the
				// caller of InstallDatabase.
				throw ex;
			}
		}
		#endregion

		/// <summary>
		/// Keeps names that end in non-space text, a backslash and non-space text, and removes
		/// exact duplicates with a case-sensitive IndexOf check. Example: ["SRV\A", "SRV", "SRV\A",
		/// "srv\a"] gives ["SRV\A", "srv\a"]. The regex options have no effect on a pattern without
		/// letters or groups.
		/// </summary>
		private static List<string> GetFilteredSqlServers(List<string> dirtyList)
		{
			List<string> cleanList = new List<string>();
			System.Text.RegularExpressions.Regex slashedOut = new System.Text.RegularExpressions.Regex(@"\S+\\\S+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.ExplicitCapture);
			foreach (String server in dirtyList)
			{
				if (slashedOut.IsMatch(server) && -1 == cleanList.IndexOf(server))
				{
					cleanList.Add(server);
				}
			}

			return cleanList;
		}
		/// <summary>
		/// True only when a connection opens with the stored AuthInfo and dbName as the initial
		/// database. Any exception is traced and gives false.
		/// </summary>
		private bool CanUserLoginToDatabase(string dbName)
		{
			bool result = false;

			Microsoft.SqlServer.Management.Smo.Server server = GetServerWithDatabase(HostName, InstanceName, dbName, AuthInfo);
			try
			{
				if (null != server)
				{
					server.ConnectionContext.Connect();
					server.ConnectionContext.Disconnect();
					result = true;
				}
			}
			catch (Exception e)
			{
				m_trace.Trace("Exception while connecting to SQL Server instance '" + server.Name + "': " + e.Message);
			}
			return result;
		}

		/// <summary>
		/// Wraps the three-argument overload in its own transaction on the bound Server. Any
		/// exception rolls back and is rethrown to the caller. UpgradeStoredProcedures and
		/// DeployReportingDatabase use this overload; DeployEnterpriseDatabase calls the
		/// three-argument one inside a transaction it already opened.
		/// </summary>
		private void InstallStoredProcAssembly(string dbName, string storedProcDllFullFilePathName)
		{
			try
			{
				this.Server.ConnectionContext.BeginTransaction();
				InstallStoredProcAssembly(null, storedProcDllFullFilePathName, dbName);
				this.Server.ConnectionContext.CommitTransaction();
			}
			catch (System.ApplicationException appEx)
			{
				this.Server.ConnectionContext.RollBackTransaction();
				throw appEx;
			}
			catch (Exception e)
			{
				this.Server.ConnectionContext.RollBackTransaction();
				throw e;
			}
		}

		/// <summary>
		/// Decides whether hostName names this machine. It checks the machine name
		/// (case-insensitive) or ".", then the DNS aliases, then the text of each resolved address
		/// against the machine name. A local host gives the local system account; any other host
		/// gives the DOMAIN\MACHINE$ account that a remote server sees. The result is upper-cased.
		/// </summary>
		public string GetNtAuthorityUserName(string hostName)
		{
			string result = string.Empty;
			bool localHost = (hostName.ToLower() == Environment.MachineName.ToLower() || hostName == ".");
			if (!localHost)
			{
				string[] aliases = GetAllAliases(hostName);
				foreach (string alias in aliases)
				{
					if (alias.ToLower() == Environment.MachineName.ToLower())
					{
						localHost = true;
						break;
					}
				}
			}
			if (!localHost)
			{
				IPAddress[] ipAddresses = GetAllIpAddresses(hostName);
				foreach (IPAddress ipAddress in ipAddresses)
				{
					if (ipAddress.ToString().ToLower() == Environment.MachineName.ToLower())
					{
						localHost = true;
						break;
					}
				}
			}
			if (localHost)
			{
				result = GetNtAuthorityUserNameForLocalHost();
			}
			else
			{
				result = GetNtAuthorityUserNameForRemoteHost();
			}

			m_trace.Trace("Network service login is '" + result + "'.");

			// Upper-casing leaves the trailing "$" that InitializeDatabase tests unchanged, and
			// later login and user lookups compare names case-insensitively.
			return result.ToUpper();
		}

		/// <summary>
		/// Reads the version SQL Server stores for the named assembly, using a database-scoped
		/// connection. Returns null when the Server object, the database or the assembly is
		/// missing, and UpgradeStoredProcedures treats null as "reinstall".
		/// </summary>
		private System.Version GetAssemblyVersion(string databaseName, string assemblyName)
		{
			Microsoft.SqlServer.Management.Smo.Server server = GetServerWithDatabase(HostName, InstanceName, databaseName, AuthInfo);
			if (null == server)
			{
				return null;
			}

			Microsoft.SqlServer.Management.Smo.Database db = server.Databases[databaseName];
			if (null == db)
			{
				return null;
			}

			Microsoft.SqlServer.Management.Smo.SqlAssembly assemblyObject = db.Assemblies[assemblyName];
			if (null == assemblyObject)
			{
				m_trace.Warning("Could not find assembly '" + assemblyName + "' in database '" + databaseName + "'");
				return null;
			}

			return assemblyObject.Version;
		}

		/// <summary>
		/// Uses the bound Server. The assembly must exist in the database:
		/// InstallStoredProcAssembly calls this only after IsAssemblyInstalled found it, and after
		/// that assembly's modules were dropped.
		/// </summary>
		private bool DeleteAssembly(string databaseName, string assemblyName)
		{
			// obtain database.
			Microsoft.SqlServer.Management.Smo.Database db = this.Server.Databases[databaseName];
			if (null == db)
			{
				m_trace.Assert(false, "The assembly can't be removed as the database '" + databaseName + "' does not exist on the server.");
				return false;
			}
			// drop
			db.Assemblies[assemblyName].Drop();
			return true;
		}

		/// <summary>
		/// Picks the stored-procedure DLL path for the bound server's version and deploys the core
		/// database with it.
		/// </summary>
		private DeploymentResult InstallDatabase()
		{
			m_trace.Trace("About to deploy database");
			if (null == this.Server)
			{
				throw new ApplicationException("The new database hasn't been created.");
			}

			string storedProcsFilepath = GetCoreDatabaseStoredProcFilePath(this.Server);

			return DeployEnterpriseDatabase(storedProcsFilepath);
		}

		/// <summary>
		/// Returns the legacy DLL path for servers IsOldSqlServer reports as old and the current
		/// path otherwise, so the server's major version alone selects the file.
		/// </summary>
		private string GetCoreDatabaseStoredProcFilePath(Microsoft.SqlServer.Management.Smo.Server sqlServer)
		{
			string coreDatabaseStoredProcFilename = Obvilix.Server.Common.ServerConstants.StoredProceduresFilepath;

			int majorVersion = sqlServer.Information.Version.Major;

			if (IsOldSqlServer(sqlServer))
			{
				// Legacy Stored Procedures for SQL Server 2016 or earlier
				coreDatabaseStoredProcFilename = Obvilix.Server.Common.ServerConstants.LegacyStoredProceduresFilepath;
			}
			else
			{
				// Stored Procedures for SQL Server 2017 or later
				coreDatabaseStoredProcFilename = Obvilix.Server.Common.ServerConstants.StoredProceduresFilepath;
			}

			return coreDatabaseStoredProcFilename;
		}

        private bool IsOldSqlServer(Microsoft.SqlServer.Management.Smo.Server sqlServer)
        {
			// If the SQL Server version is SQL2016 or earlier
			// Stored Procedures library is loaded from the legacy Stored Procedures path
			// This due to the Security Review result to restrict the clr working in SQL server >= 2017 as Safe mode only 
            bool isOldSqlServer = true;

			int majorVersion = sqlServer.Information.Version.Major;

			// Example: major version 13 gives true, and 14 or 15 gives false.
			if (majorVersion <= 13)
			{
				// Legacy Stored Procedures for SQL Server 2016 or earlier
				isOldSqlServer = true;
			}
			else if (majorVersion >= 14)
			{
				// Stored Procedures for SQL Server 2017 or later
				isOldSqlServer = false;
			}

			return isOldSqlServer;
		}

		internal UpgradeStoredProceduresResult UpgradeStoredProcedures()
		{
			UpgradeStoredProceduresResult result = UpgradeStoredProceduresResult.Ok;
			string coreDatabaseStoredProcFilename = GetCoreDatabaseStoredProcFilePath(this.Server);

			//Load new assembly.
			System.Version newAssemblyVersion = Assembly.LoadFrom(coreDatabaseStoredProcFilename).GetName().Version;
			String newAssemblyName = Path.GetFileNameWithoutExtension(coreDatabaseStoredProcFilename);

			//Check old assembly version.
			System.Version oldAssemblyVersion = GetAssemblyVersion("ObvilixCore", newAssemblyName);
			// On older servers the assembly may be registered under the current file's name. When
			// the file being installed is the legacy one, its version is looked up under that
			// other name as well, matching the same check in InstallStoredProcAssembly.
			if (null == oldAssemblyVersion && IsOldSqlServer(this.Server))
			{
				m_trace.Warning("***### DatabaseManager::UpgradeStoredProceduresResult, Now For old SqlServer, check assembly is exists or not with it's original name 'SqlServerStoredProcedures'");

				if (newAssemblyName.Equals(Path.GetFileNameWithoutExtension(Obvilix.Server.Common.ServerConstants.LegacyStoredProceduresFileName)))
				{
					oldAssemblyVersion = GetAssemblyVersion("ObvilixCore", Path.GetFileNameWithoutExtension(Obvilix.Server.Common.ServerConstants.StoredProceduresFileName));
				}
			}

			if (oldAssemblyVersion == null ||
				(oldAssemblyVersion.Major < newAssemblyVersion.Major ||
				(oldAssemblyVersion.Major == newAssemblyVersion.Major && oldAssemblyVersion.Minor < newAssemblyVersion.Minor)))
			{
				//Upgrade
				if (null == oldAssemblyVersion)
				{
					m_trace.Warning("Stored procedures were missing from database 'ObvilixCore'.  The stored procedures will be (re)installed, however the previous version cannot be confirmed.");
				}

				try
				{
					// Any exception, including the CLR restart case, ends as UpgradeFailed after
					// an assert; the transaction is already rolled back inside the call.
					InstallStoredProcAssembly("ObvilixCore", coreDatabaseStoredProcFilename);
					result = UpgradeStoredProceduresResult.Ok;
				}
				catch (ApplicationException appEx)
				{
					m_trace.Assert(false, "The stored procedures or assembly can't be deployed to the database. ApplicationException message: " + appEx.Message);
					result = UpgradeStoredProceduresResult.UpgradeFailed;
				}
				catch (Exception)
				{
					m_trace.Assert(false, "The stored procedures or assembly can't be deployed to the database.");
					result = UpgradeStoredProceduresResult.UpgradeFailed;
				}
			}
			else if (oldAssemblyVersion.Major == newAssemblyVersion.Major && oldAssemblyVersion.Minor == newAssemblyVersion.Minor)
			{
				// versions are same
				result = UpgradeStoredProceduresResult.Ok;
			}
			else
			{
				m_trace.Assert(false, "The database downgrade is not supported.");
				result = UpgradeStoredProceduresResult.DowngradeNotSupported;
			}

			return result;
		}
		#region Deploy procs and the functions

		/// <summary>
		/// Deploy procedures and functions.
		/// </summary>
		/// <param name="databaseName">Name of the db.</param>
		/// <param name="newAssemblyFullPathName">The full path name to the new assembly.</param>
		/// <returns>boolean value, true if success.</returns>
		private bool DeployStoredProcedures(string databaseName, string newAssemblyFullPathName)
		{
			// Loads the DLL and reflects over its exported types, turning each public static
			// method of a selected type into one CREATE statement. Existing procedures and
			// functions with the same names are dropped before the new script runs. Only the
			// listed exception types give false; others, such as SQL errors from execution, reach
			// InstallStoredProcAssembly's caller.
			ArrayList proceduresToDelete = new ArrayList();
			try
			{
				// compose new procedures
				String newAssemblyName = Path.GetFileNameWithoutExtension(newAssemblyFullPathName);
				Assembly lastCurrAsm = Assembly.LoadFrom(newAssemblyFullPathName);
				StringBuilder storedProcedureDeployString = new StringBuilder(200000);
				foreach (Type type in lastCurrAsm.GetExportedTypes())
				{
					// Only public static methods of the exported type named like the assembly
					// file, of a type named UserDefinedFunctions, or of the reporting procedures'
					// type FCC_ReportingSP, are deployed. Each method becomes a procedure or
					// function with the same name.
					if (type.Name.Equals(newAssemblyName) || type.Name.Equals("UserDefinedFunctions") || type.Name.Equals("FCC_ReportingSP"))
					{
						foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
						{
							string storedProcedureName = method.Name;

							proceduresToDelete.Add(storedProcedureName);

							ArrayList parameterList = new ArrayList();
							// compose a list of parameters for current procedure
							foreach (ParameterInfo parameter in method.GetParameters())
							{
								DatabaseManager.parameter prm = new DatabaseManager.parameter();
								prm.prmName = parameter.Name;
								prm.prmType = GetSqlServerParameterTypeFromNETParameterType(parameter.ParameterType);
								// A parameter type with no SQL mapping throws an
								// ArgumentException, which the catch below turns into false, and
								// InstallStoredProcAssembly then throws its deployment failure.
								if (string.IsNullOrEmpty(prm.prmType))
								{
									m_trace.Trace("Cannot parse CLR data type to the Sql Server data type: parameter= " + prm.prmName + ", CLR type= " + parameter.ParameterType.Name);
									throw new ArgumentException("Incorrect parameter type. Parameter name= ", prm.prmName);
								}

								// By-reference and out parameters become OUTPUT parameters.
								// GetSqlServerParameterTypeFromNETParameterType trims the "&" from
								// by-reference type names so that, for example, Int32& still maps
								// to [int].
								if ((parameter.Attributes == ParameterAttributes.Out) || parameter.ParameterType.IsByRef)
								{
									prm.prmType = prm.prmType + " OUTPUT";
								}

								parameterList.Add(prm);

							}
							storedProcedureDeployString.Append(GetStoredProceduresDeployString(newAssemblyName, storedProcedureName, parameterList, type.Name));
						}
					}
				}

				// When no matching type or method exists, nothing is executed and true is
				// returned.
				if (storedProcedureDeployString.Length > 0)
				{
					string deleteStringProcedures = GetStringDeleteProceduresFromDatabase(databaseName, proceduresToDelete);
					string deleteStringFunctions = GetStringDeleteFunctionsFromDatabase(databaseName, proceduresToDelete);

					string deleteString = deleteStringProcedures + deleteStringFunctions;
					if (null != deleteString)
					{
						// Drops run before the creates so the new CREATE statements do not collide
						// with objects of the same name. Both procedure and function drops are
						// sent because each name could exist as either.
						this.Server.ConnectionContext.ExecuteNonQuery(deleteString.ToString());
					}

					// New functions
					this.Server.ConnectionContext.ExecuteNonQuery(storedProcedureDeployString.ToString());
				}
			}
			catch (System.ArgumentNullException e)
			{
				m_trace.Error("The assembly name is missing.", e);
				return false;
			}
			catch (System.IO.FileNotFoundException e)
			{
				m_trace.Error("The assembly file is not found, or the module you are trying to load does not specify a filename extension.", e);
				return false;
			}
			catch (System.IO.FileLoadException e)
			{
				m_trace.Error("A file that was found could not be loaded.", e);
				return false;
			}
			catch (System.BadImageFormatException e)
			{
				m_trace.Error("The assembly file is not a valid assembly or Version 2.0 or later of the common language runtime is currently loaded and the assembly file was compiled with a later version.", e);
				return false;
			}
			catch (System.Security.SecurityException e)
			{
				m_trace.Error("A codebase that does not start with 'file://' was specified without the required WebPermission.", e);
				return false;
			}
			catch (System.ArgumentException e)
			{
				m_trace.Error("The assembly file parameter is the empty string. ", e);
				return false;
			}
			catch (System.IO.PathTooLongException e)
			{
				m_trace.Error("The assembly name is longer than MAX_PATH characters.", e);
				return false;
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Creates an login for user.
		/// </summary>
		/// <param name="authInfo">The authentication info holding the login name.</param>
		/// <param name="lg">The login object.</param>
		/// <returns>true if the login is available.</returns>
		private bool CreateLogin(Obvilix.Common.Services.AuthenticationInfo authInfo, out Microsoft.SqlServer.Management.Smo.Login lg)
		{
			// Returns a login for authInfo.UserName, creating it when no login with that name
			// exists (case-insensitive): a SQL login with the password, or a Windows login. Every
			// login passed here then ends in the sysadmin server role. False is returned only for
			// a null name; SMO failures propagate, and AddDatabaseAccess maps their SQL numbers.
			Microsoft.SqlServer.Management.Smo.Login login = null;

			string loginname = authInfo.UserName;

			lg = null;
			if (null == loginname)
			{
				m_trace.Error("Attempt to create login with null name.");
				return false;
			}
			login = new Microsoft.SqlServer.Management.Smo.Login(this.Server, loginname);

			if (authInfo.UseSqlAuth)
			{
				login.LoginType = Microsoft.SqlServer.Management.Smo.LoginType.SqlLogin;
			}
			else
			{
				login.LoginType = Microsoft.SqlServer.Management.Smo.LoginType.WindowsUser;
			}

			if (false == IsLoginCreated(loginname))
			{
				if (authInfo.UseSqlAuth)
				{
					login.Create(authInfo.Password, Microsoft.SqlServer.Management.Smo.LoginCreateOptions.None);
				}
				else
				{
					login.Create();
				}
				login.Alter();
			}

			// NOTE: do not check the account - DBA may need to turn off password flags.
			lg = login;

			// Membership is added only when missing, so a repeat call for the same login only
			// reads.
			if (false == lg.IsMember("sysadmin"))
			{
				lg.AddToRole("sysadmin");
				lg.Refresh();
				lg.Alter();
				this.Server.Alter();
				m_trace.Trace("User " + loginname + " added to sysadmin role.");
			}

			return true;
		}

		/// <summary>
		/// Enable the Service Broker
		/// </summary>
		/// <param name="db"></param>
		private void EnableBroker(Microsoft.SqlServer.Management.Smo.Database db)
		{
			// Alters the database only when the broker is off.
			if (false == db.DatabaseOptions.BrokerEnabled)
			{
				m_trace.Trace("The Service Broker will be enabled on SQL Server '" + Server.Name + "'.");
				db.DatabaseOptions.BrokerEnabled = true;
				db.Alter();
			}
			else
			{
				m_trace.Trace("The Service Broker is already enabled on SQL Server '" + Server.Name + "'.");
			}
		}

		/// <summary>
		/// Sets show advanced options to 1 and applies it through SMO. DeployEnterpriseDatabase
		/// calls this only when the option is off.
		/// </summary>
		private void ShowAdvancedOptions()
		{
			this.Server.Configuration.ShowAdvancedOptions.ConfigValue = 1;
			this.Server.Configuration.Alter();
		}

		/// <summary>
		/// Sets the CLR option through SMO and then runs sp_configure with RECONFIGURE directly.
		/// RECONFIGURE installs the configured value on the server. The final Alter sends the SMO
		/// configuration again after the direct change.
		/// </summary>
		private void EnableClr()
		{
			this.Server.Configuration.IsSqlClrEnabled.ConfigValue = 1;
			this.Server.Configuration.Alter();
			String sqlcommand = "EXEC sys.sp_configure  @configname='clr enabled', @configvalue=1; RECONFIGURE;";
			this.Server.ConnectionContext.ExecuteNonQuery(sqlcommand);
			this.Server.Configuration.Alter();
		}

		// Creates a user called name with role from login which already exists.
		private AddDatabaseAccessResult CreateUser(Microsoft.SqlServer.Management.Smo.Database db, string lgName, string role, string name, out Microsoft.SqlServer.Management.Smo.User user)
		{
			// name is the wanted database user and lgName the login. If the login is already
			// mapped to a user in db, that user's name becomes foundUserName. When no user by that
			// name exists, a new user named name is created, mapped and given the role. Otherwise
			// the role is added if missing and the mapping checked. Only SmoException is caught
			// here; other exceptions reach the caller.
			user = null;
			if (null == name)
			{
				m_trace.Error("Attempt to create user with null name.");
				return AddDatabaseAccessResult.UnrecognizedError;
			}

			if (null == role)
			{
				m_trace.Error("Attempt to create user with null role.");
				return AddDatabaseAccessResult.UnrecognizedError;
			}

			try
			{
				// Many SQL Servers already have an association between a given SQL server login, and a
				// specific database user.  If the SQL Server login is already associated with a database
				// user, we have to use the given database user regardless of the configured database user.
				// This is a one-to-one relationship.
				string foundUserName = name;

				string existingUser = null;
				if (IsLoginMappedToUserInDb(db, lgName, out existingUser))
				{
					// Example: login "DOM\WS1$" already mapped to user "svc" makes foundUserName
					// "svc", which exists, so only the role and mapping checks below run.
					m_trace.Trace("Login '" + lgName + "' already mapped to user '" + existingUser + "' for database '" + db + "'.");
					foundUserName = existingUser;
				}

				if (!IsUserCreated(db, foundUserName))
				{
					// Create the new database-specific user.
					m_trace.Trace("Creating a new user '" + foundUserName + "' mapped to login '" + lgName + "' for database '" + db + "'.");
					user = new Microsoft.SqlServer.Management.Smo.User(db, name);
					user.Login = lgName;
					user.Create();
					user.AddToRole(role);
					user.Alter();
				}
				else
				{
					m_trace.Trace("Not creating a new user '" + foundUserName + "' mapped to login '" + lgName + "' for database '" + db + "': user already exists.");
					// User exists, see if the user has the user in the database
					// If so, nothing to be done.
					// If not, then link the user.
					// If no login, then this is a problem.
					Microsoft.SqlServer.Management.Smo.User foundUser = FindUserByName(db, foundUserName);
					// FindUserByName is not null here because IsUserCreated just found the same
					// name.
					if (false == foundUser.IsMember(role))
					{
						m_trace.Trace("Adding role '" + role + "' to user '" + foundUserName + "' mapped to login '" + lgName + "' for database '" + db + "'.");
						foundUser.AddToRole(role);
						foundUser.Alter();
					}

					if (IsLoginMappedToUserInDb(db, lgName, out existingUser))
					{
						if (foundUserName.Equals(existingUser, StringComparison.OrdinalIgnoreCase))
						{
							m_trace.Trace("Login '" + lgName + "' already mapped to user '" + existingUser + "' for database '" + db + "'.  Leaving well enough alone.");
						}
						else
						{
							m_trace.Error("Login '" + lgName + "' already mapped to user '" + existingUser + "' for database '" + db + "'.  Not adding mapping to user '" + foundUserName + "'.");
							return AddDatabaseAccessResult.UnrecognizedError;
						}
					}
					else
					{
						// The user exists but no user maps to this login, so the existing user is
						// linked to it.
						m_trace.Trace("Mapping login '" + lgName + "' to user '" + foundUserName + "' for database '" + db + "'.");
						foundUser.Login = lgName;
						foundUser.Alter();
					}
				}
			}
			catch (Microsoft.SqlServer.Management.Smo.SmoException e)
			{
				// Each message and each SQL error number along the chain is traced. user is set to
				// null so the caller's cleanup does not drop a user this call did not finish.
				m_trace.Warning("Exception while creating user '" + name + "' for database '" + db + "': " + e.ToString());
				Exception innerException = e;
				while (null != innerException)
				{
					m_trace.Warning("Exception: " + innerException.Message);
					if (innerException is SqlException)
					{
						SqlException innerSqlEx = (SqlException)innerException;

						m_trace.Trace("SQL Server Error Number: '" + innerSqlEx.Number.ToString()
							+ "' Severity/Class: '" + innerSqlEx.Class.ToString()
							+ "' State: '" + innerSqlEx.State.ToString() + "'.");
					}

					innerException = innerException.InnerException;
				}

				user = null;
				return AddDatabaseAccessResult.UnrecognizedError;
			}
			return AddDatabaseAccessResult.Ok;
		}

		/// <summary>
		/// This function takes both the host name and the instance name as parameters.
		/// Examples of the host name values are: "(local)", "localhost", "Data", etc.
		/// Examples of Instance name values are "SQLEXPRESS" or NULL for the default instance.
		/// This method also requires the authentication and the user password, IMPORTANT, the user
		/// supplied should have system administrative previledges.
		/// </summary>
		/// <param name="hostName">Name of the host.</param>
		/// <param name="instanceName">Name of the instance.</param>
		/// <param name="authInfo">The authentication info.</param>
		/// <returns>The server.</returns>
		public Microsoft.SqlServer.Management.Smo.Server GetServerInstance(string hostName, string instanceName, Obvilix.Common.Services.AuthenticationInfo authInfo)
		{
			// No database context is set, so connections go to the login's default database.
			return GetServerWithDatabase(hostName, instanceName, null, authInfo);
		}

		/// <summary>
		/// Gets the server. This is the non-instance method to retrieve a Server object with less resource requirement.
		/// </summary>
		/// <param name="hostName">Name of the host.</param>
		/// <param name="instanceName">Name of the instance.</param>
		/// <param name="authInfo">The authentication info.</param>
		/// <returns>the server instance.</returns>
		private static Microsoft.SqlServer.Management.Smo.Server GetServer(string hostName, string instanceName, Obvilix.Common.Services.AuthenticationInfo authInfo)
		{
			// Returns a configured but unconnected Server object; nothing is opened here, so
			// connection errors appear on first use in the caller.
			return GetServerWithDatabase(hostName, instanceName, null, authInfo);
		}

		/// <summary>
		/// Configures the Host specified as the database server accessible via any of its protocols.
		/// </summary>
		/// <param name="hostName">Name of the host.</param>
		/// <param name="instanceName">Name of the instance.</param>
		/// <param name="dbName">Name of the db.</param>
		/// <param name="authInfo">The authentication info.</param>
		/// <returns>the server instance.</returns>
		private static Microsoft.SqlServer.Management.Smo.Server GetServerWithDatabase(string hostName, string instanceName, String dbName, Obvilix.Common.Services.AuthenticationInfo authInfo)
		{
			// Builds a new SMO Server with the connect timeout, an optional initial database and
			// credentials. A null host uses instanceName as the whole server name, so ("SRV\DEV"
			// passed as the instance) connects to "SRV\DEV". The credential modes match
			// Initialize, except that the current-user case sets LoginSecure to true explicitly.
			Microsoft.SqlServer.Management.Smo.Server server;

			string sqlServerName = null;
			if (null == hostName)
			{
				sqlServerName = instanceName;
			}
			else
			{
				sqlServerName = hostName + @"\" + instanceName;
			}
			server = new Microsoft.SqlServer.Management.Smo.Server(sqlServerName);

			// Configure connection timeout when the server is not reachable
			server.ConnectionContext.ConnectTimeout = kConnectionConfig_TimeoutInSec;
			// Both null and empty leave the database context at its default.
			if (null != dbName && string.Empty != dbName)
			{
				// Specify a database context to the server.
				server.ConnectionContext.DatabaseName = dbName;
			}

			// authInfo is dereferenced here, so a null authInfo throws NullReferenceException to
			// every static caller.
			if (authInfo.UseSqlAuth)
			{
				m_trace.Trace("GetServer: Will connect to database server '" + server.Name + "' using SQL Authentication and user '" + authInfo.UserId + "'.");
				server.ConnectionContext.LoginSecure = false;
				server.ConnectionContext.Login = authInfo.UserId;
				server.ConnectionContext.Password = authInfo.Password;

			}
			else if (string.Empty != authInfo.UserId)
			{
				// Convert domain\name to name@domain
				String domainName = MakeNameAtDomain(authInfo.UserId);
				m_trace.Trace("GetServer: Will connect to database server '" + server.Name + "' using Windows Authentication and user '" + authInfo.UserId + "' in the form '" + domainName + "'");
				server.ConnectionContext.ConnectAsUserName = domainName;
				server.ConnectionContext.ConnectAsUserPassword = authInfo.Password;
				server.ConnectionContext.ConnectAsUser = true;
			}
			else
			{
				server.ConnectionContext.LoginSecure = true;
				m_trace.Trace("GetServer: Will connect to database server '" + server.Name + "' using Windows Authentication and current user");
			}

			return server;
		}

		/// <summary>
		/// Creates the assembly based on the stored procedures stored in the assemblyFilePath
		/// on the server's side.
		/// Note: The database most be created by calling CreateDatabase() prior to the call to
		/// this method.
		/// </summary>
		private DeploymentResult CreateAssembly(string dbname, string assemblyName, string storedProcDllFullPathName)
		{
			// Embeds the DLL as a hex literal in CREATE ASSEMBLY after a USE of the target
			// database. GO separates batches, and the trace logs the full statement including the
			// hex. SQL error number 5847 anywhere in the chain gives Restart; any other exception
			// gives Failure.
			string assemblyBits =
				GetAssemblyBits(storedProcDllFullPathName);

			string sql =
				String.Format(
					" USE {2};\nGO\n CREATE ASSEMBLY {0} FROM {1} WITH permission_set = Safe;\nGO\n",
					assemblyName, assemblyBits, dbname
				);
			try
			{
				m_trace.Trace("Calling ExecuteNonQuery() with SQL = '" + sql.ToString() + "'");
				this.Server.ConnectionContext.ExecuteNonQuery(sql);
			}
			catch (System.Exception e)
			{
				m_trace.Trace("Exception while creating Assembly in database '" + dbname
					+ "' on SQL Server '" + Server.Name + "'.");
				while (null != e)
				{
					m_trace.Trace("Exception details: " + e.Message);
					if (e is SqlException)
					{
						SqlException sqlex = (SqlException)e;

						m_trace.Trace("SQL Server Error Number: '" + sqlex.Number.ToString()
							+ "' Severity/Class: '" + sqlex.Class.ToString()
							+ "' State: '" + sqlex.State.ToString() + "'.");

						// Recognize CLR not enabled
						if (kSqlErrNo_ClrNotEnabled == sqlex.Number)
						{
							m_trace.Trace("Recognized CLR not enabled, returning Restart.");
							return DeploymentResult.Restart;
						}
					}

					e = e.InnerException;
				}
				return DeploymentResult.Failure;
			}

			return DeploymentResult.Ok;
		}

		/// <summary>
		/// Installs or replaces one CLR assembly and its procedures. It resolves the database,
		/// finds an existing assembly by file name (older servers also check the alternate name),
		/// drops that assembly's modules and then the assembly, and on newer servers refreshes the
		/// trusted hash. It then creates the assembly and deploys the procedures. Every failure
		/// becomes an ApplicationException, and the restart text in one of them is recognized
		/// upstream.
		/// </summary>
		private void InstallStoredProcAssembly(Microsoft.SqlServer.Management.Smo.Database db, string storedProcDllFullFilePathName, string dbName)
		{
			if (null == db)
			{
				db = this.Server.Databases[dbName];
				if (null == db)
				{
					throw new ApplicationException("Create assembly on the server - FAILURE");
				}
			}

			bool isOldSqlServer = IsOldSqlServer(this.Server);

			// Delete Assembly procedures if an assembly is already installed.
			int assemblyID;

			string assemblyName = Path.GetFileNameWithoutExtension(storedProcDllFullFilePathName);
			// The assembly ID from IsAssemblyInstalled is meaningful only when it returns true,
			// and it is used only then.
			bool assemblyAlreadyInstalled = IsAssemblyInstalled(db.Name, assemblyName, out assemblyID);

			string assemblyNameOnSqlServer = assemblyName;
			if (!assemblyAlreadyInstalled && isOldSqlServer && assemblyName.Equals(Path.GetFileNameWithoutExtension(Obvilix.Server.Common.ServerConstants.LegacyStoredProceduresFileName)))
			{
				// The installed assembly might be installed by new name in previous version of the product
				string newAssemblyName = Path.GetFileNameWithoutExtension(Obvilix.Server.Common.ServerConstants.StoredProceduresFileName);
				assemblyAlreadyInstalled = IsAssemblyInstalled(db.Name, newAssemblyName, out assemblyID);

				if (assemblyAlreadyInstalled)
				{
					assemblyNameOnSqlServer = newAssemblyName;
				}
			}

			if (assemblyAlreadyInstalled)
			{
				// Get list of stored procedures belonging to an assembly.
				ArrayList proceduresToDelete = GetStoredProceduresFromServerAssembly(db.Name, assemblyID);
				// Delete old store procedures.
				string deleteStringProcedures = GetStringDeleteProceduresFromDatabase(db.Name, proceduresToDelete);
				string deleteStringFunctions = GetStringDeleteFunctionsFromDatabase(db.Name, proceduresToDelete);
				this.Server.ConnectionContext.ExecuteNonQuery(deleteStringProcedures.ToString() + deleteStringFunctions.ToString());

				// Delete assembly.
				DeleteAssembly(db.Name, assemblyNameOnSqlServer);
			}

			// Newer version of SQL Servers allow us to RESTRICT what code is allowed to run by means of
			// the trusted assemblies container.  We need to make ourselves trusted then.
            if (!isOldSqlServer)
			{
				// The drop is guarded by IF EXISTS, so a first install passes through it. Running
				// it first means the add always registers a hash absent from the trusted list.
				DeleteTrustedAssembly(storedProcDllFullFilePathName);
				AddTrustedAssembly(storedProcDllFullFilePathName);
			}

			// Create Assembly
			DeploymentResult newAssemblyDep = CreateAssembly(db.Name, assemblyName, storedProcDllFullFilePathName);
			// Failure and Restart become different ApplicationException messages; only the Restart
			// message contains the text the deployment catches test for.
			if (DeploymentResult.Failure == newAssemblyDep)
			{
				throw new ApplicationException("Create assembly on the server - FAILURE");
			}
			if (DeploymentResult.Restart == newAssemblyDep)
			{
				throw new ApplicationException("CLR not enabled while creating assembly on the server - restart the server");
			}

			// Install Stored Procedures
			if (!DeployStoredProcedures(db.Name, storedProcDllFullFilePathName))
			{
				throw new ApplicationException("Stored procedures deployment - FAILURE");
			}
		}

		/// <summary>
		/// Lets the server compute the SHA2_512 hash of the DLL bytes from the hex literal and
		/// register it with sp_add_trusted_assembly. varbinary(64) holds the 64-byte hash exactly.
		/// The SELECT's result set is discarded by ExecuteNonQuery. Exceptions are logged and
		/// rethrown to InstallStoredProcAssembly.
		/// </summary>
		private void AddTrustedAssembly(string storedProcDllFullFilePathName)
		{
			try
			{
				m_trace.Trace("***### AddTrustedAssembly(): Begin");
				StringBuilder sb = new StringBuilder();

				string assemblyBits = GetAssemblyBits(storedProcDllFullFilePathName);

				sb.AppendLine("DECLARE @hash varbinary(64);");
				sb.AppendLine(string.Format("SET @hash = HASHBYTES('SHA2_512', {0});", assemblyBits));
				sb.AppendLine("SELECT @hash;");
				sb.AppendLine("EXEC sys.sp_add_trusted_assembly @hash");

				this.Server.ConnectionContext.ExecuteNonQuery(sb.ToString());
				m_trace.Trace("***### AddTrustedAssembly(): End");
			}
			catch (System.Exception e)
			{
				m_trace.Error("***### Got an Exception in AddTrustedAssembly(): ", e);
				throw e;
			}
		}

		/// <summary>
		/// Computes the same hash as AddTrustedAssembly and removes it from sys.trusted_assemblies
		/// only if present, so a missing entry is not an error.
		/// </summary>
		private void DeleteTrustedAssembly(string storedProcDllFullFilePathName)
		{
			try
			{
				m_trace.Trace("***### DeleteTrustedAssembly(): Begin");
				StringBuilder sb = new StringBuilder();

				string assemblyBits = GetAssemblyBits(storedProcDllFullFilePathName);

				sb.AppendLine("DECLARE @hash varbinary(64);");
				sb.AppendLine(string.Format("SET @hash = HASHBYTES('SHA2_512', {0});", assemblyBits));
				sb.AppendLine("IF EXISTS (SELECT * from sys.trusted_assemblies where hash=@hash)");
				sb.AppendLine("BEGIN");
				sb.AppendLine("EXEC sys.sp_drop_trusted_assembly @hash;");
				sb.AppendLine("END");

				this.Server.ConnectionContext.ExecuteNonQuery(sb.ToString());
				m_trace.Trace("***### DeleteTrustedAssembly(): End");
			}
			catch (System.Exception e)
			{
				m_trace.Error("***### Got an Exception in DeleteTrustedAssembly(): ", e);
				throw e;
			}
		}

		/// <summary>
		/// Make name at domain.
		/// </summary>
		/// <param name="domainSlashName">Name of the domain slash.</param>
		/// <returns>String.</returns>
		private static string MakeNameAtDomain(string domainSlashName)
		{
			// Get name of network services accounts from computer and domain name
			string ret = string.Empty;
			char[] split = { '\\' };
			String[] domain_name = domainSlashName.Split(split);

			if ((1 == domain_name.Length) && (string.Empty != domain_name[0]))
				ret = domainSlashName + "@" + Environment.MachineName;
			else if (2 == domain_name.Length)
				ret = domain_name[1] + "@" + domain_name[0];

			return ret;
		}

		// Rolls back the database and server to their previous installation point.
		protected void RollBackInstallation(Obvilix.Common.Services.EDatabaseStatus dbOriginalStatus)
		{
			// Reverts the database first and the server configuration second. Original status
			// exists or generalDatabaseError reverts nothing. exists_Blank with the database
			// recorded as installed drops only its tables; otherwise the recorded database is
			// dropped. Unless skipRollback_AdvOptEnableClr is set, the options this instance
			// turned on are reset and applied in one Alter. Every exception is logged and
			// swallowed so the caller still returns its own result.
			try
			{
				m_trace.Assert((Server != null) && (Server.Configuration != null), "((Server != null) && (Server.Configuration != null))");
				if (dbOriginalStatus == Obvilix.Common.Services.EDatabaseStatus.exists ||
					dbOriginalStatus == Obvilix.Common.Services.EDatabaseStatus.generalDatabaseError)
				{
					return;
				}
				if (null != installedDatabase)
				{
					if (dbOriginalStatus == Obvilix.Common.Services.EDatabaseStatus.exists_Blank && dbStatus == installStatus.startedOrInstalled)
					{
						// Revert back to unpopulated database.
						DeleteAllTables(installedDatabase.Name);
					}
					else
					{
						DeleteDatabase(installedDatabase.Name, true);
					}
				}
				if (null != Server && !skipRollback_AdvOptEnableClr)
				{
					if (advOptionsStatus == installStatus.startedOrInstalled)
					{
						this.Server.Configuration.ShowAdvancedOptions.ConfigValue = 0;
					}
					if (enableClrStatus == installStatus.startedOrInstalled)
					{
						this.Server.Configuration.IsSqlClrEnabled.ConfigValue = 0;
					}
					this.Server.Configuration.Alter();
				}
			}
			catch (Exception e)
			{
				string message = string.Empty;
				if (null != installedDatabase)
				{
					message = string.Format("Rollback failed for a database {0}. Error= {1}", installedDatabase.Name, e.Message);
				}
				else
				{
					message = string.Format("Database deployment rollback failed: field 'installedDatabase' is null. Error = {0}", e.Message);
				}
				m_trace.Error(message, e);
			}
		}
		#region Stored procedure deployment related utility helpers
		protected StringBuilder GetStoredProceduresDeployString(string newAssemblyName, string procName, ArrayList prmList, string className)
		{
			StringBuilder dbDef = new StringBuilder(512);
			String assemblyName = Path.GetFileNameWithoutExtension(newAssemblyName);

			try
			{
				// generate the parameter list
				StringBuilder parameters = new StringBuilder();
				foreach (DatabaseManager.parameter parameter in prmList)
				{
					parameters.Append("@");
					parameters.Append(parameter.prmName);
					parameters.Append(" ");
					parameters.Append(parameter.prmType);
					parameters.Append(",");
				}

				// The trailing comma left by the loop is removed before the list goes into the
				// function's parentheses; an empty list stays empty.
				if (className.Equals("UserDefinedFunctions"))
				{
					// remove last comma
					if (parameters.Length > 0)
						parameters.Remove(parameters.Length - 1, 1);

					string paramString = parameters.ToString();

					dbDef.AppendFormat(
					"CREATE FUNCTION [dbo].[{0}] ({1}) " +
					"RETURNS INT " +
					"AS EXTERNAL NAME [{2}].[{3}].[{0}]\n" +
					"GO\n",
					procName, paramString, assemblyName, className);
				}
				else
				{
					// generate the complete stored procedure schema
					if (prmList.Count > 0)
					{
						// remove last comma
						parameters.Remove(parameters.Length - 1, 1);

						string paramString = parameters.ToString();

						dbDef.AppendFormat(
						"CREATE PROCEDURE [dbo].[{0}] {1} " +
							"WITH EXECUTE AS CALLER " +
							"AS EXTERNAL NAME [{2}].[{3}].[{0}]\n" +
							"GO\n",
						procName, paramString, assemblyName, className);
					}
					else
					{
						dbDef.AppendFormat(
						"CREATE PROCEDURE [dbo].[{0}] " +
							"WITH EXECUTE AS CALLER " +
							"AS EXTERNAL NAME [{1}].[{2}].[{0}]\n" +
							"GO\n",
						procName, assemblyName, className);
					}
					// Every procedure gets an AutoDeployed = yes extended property on its dbo
					// object; functions do not.
					dbDef.AppendFormat(
						"EXEC sys.sp_addextendedproperty @name=N'AutoDeployed', @value=N'yes', " +
						"@level0type=N'SCHEMA', @level0name=N'dbo', @level1type=N'PROCEDURE', @level1name=N'{0}'\n" +
						"GO\n",
						procName);
				}
				return dbDef;
			}
			catch (ArgumentNullException)
			{
				m_trace.Assert(false, "The argument for a store procedure is missing.");
				return new StringBuilder(1);
			}
			catch (ArgumentOutOfRangeException)
			{
				m_trace.Assert(false, "The argument for a store procedure is out of range.");
				return new StringBuilder(1);
			}
			catch (ArgumentException)
			{
				m_trace.Assert(false, "Wrong argument for a store procedure.");
				return new StringBuilder(1);
			}
			catch (FormatException)
			{
				m_trace.Assert(false, "Wrong string format for deploy string.");
				return new StringBuilder(1);
			}
		}

		/// <summary>
		/// Starts with a USE of the database, then adds one guarded DROP PROCEDURE per name for
		/// object types P and PC (T-SQL and CLR procedures). A name that does not exist as a
		/// procedure is skipped by its IF EXISTS.
		/// </summary>
		protected string GetStringDeleteProceduresFromDatabase(string databaseName, ArrayList proceduresToDelete)
		{
			StringBuilder deleteString = new StringBuilder(1024);

			deleteString.AppendFormat("USE [{0}]\nGO\n", databaseName);
			foreach (string storedProcedureName in proceduresToDelete)
			{
				deleteString.AppendFormat(
				"IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = " +
				"OBJECT_ID(N'[dbo].[{0}]') AND type in (N'P', N'PC')) " +
				"DROP PROCEDURE [dbo].[{0}]\n" +
				"GO\n",
				storedProcedureName);
			}
			return deleteString.ToString();
		}

		/// <summary>
		/// Same shape as the procedure script, but drops only CLR scalar functions (type FS), the
		/// kind CREATE FUNCTION ... EXTERNAL NAME produces.
		/// </summary>
		protected string GetStringDeleteFunctionsFromDatabase(string databaseName, ArrayList functionsToDelete)
		{
			StringBuilder deleteString = new StringBuilder(1024);

			deleteString.AppendFormat("USE [{0}]\nGO\n", databaseName);
			foreach (string storedProcedureName in functionsToDelete)
			{
				deleteString.AppendFormat(
				"IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = " +
				"OBJECT_ID(N'[dbo].[{0}]') AND type in (N'FS')) " +
				"DROP FUNCTION [dbo].[{0}]\n" +
				"GO\n",
				storedProcedureName);
			}
			return deleteString.ToString();
		}

		// returns null of error incoming .NET's parameter type is wrongly defined in configuration XML file
		protected string GetSqlServerParameterTypeFromNETParameterType(Type netPrm)
		{
			// Type.Name of a by-reference type ends with "&", which is trimmed before the lookup.
			// Example: Int32& becomes "Int32" and maps to [int]. An unlisted type asserts and
			// returns null, which makes DeployStoredProcedures fail.
			string parameterName = netPrm.Name.ToString().TrimEnd('&');
			switch (parameterName)
			{
				case "SqlBinary":
					return "[varbinary](8000)";
				case "SqlByte":
					return "[tinyint]";
				case "byte":
					return "[varbinary](1)";
				case "SqlChars":
					return "[nvarchar](max)";
				case "SqlString":
					return "[nvarchar](4000)";
				case "SqlBoolean":
					return "[bit]";
				case "SqlInt16":
				case "Int16":
					return "[smallint]";
				case "SqlInt32":
				case "Int32":
					return "[int]";
				case "SqlInt64":
				case "Int64":
					return "[bigint]";
				case "SqlDecimal":
					return "[decimal]";
				case "SqlSingle":
					return "[real]";
				case "SqlDouble":
					return "[float]";
				case "SqlDateTime":
					return "[datetime]";
				case "SqlXml":
					return "[xml]";
				case "SqlGuid":
					return "[uniqueidentifier]";
				default:
					m_trace.Assert(false, "The unknown data type in stored procedure: " + parameterName);
					return null;
			}
		}

		/// <summary>
		/// Matches the assembly name exactly and case-sensitively on the bound Server. assemblyId
		/// is -1 when the database is missing or has no assemblies. When no name matches it holds
		/// the ID of the last assembly seen, so callers rely on it only when the result is true.
		/// </summary>
		protected bool IsAssemblyInstalled(string databaseName, string assemblyName, out int assemblyId)
		{
			Microsoft.SqlServer.Management.Smo.Database db = this.Server.Databases[databaseName];
			if (null == db)
			{
				assemblyId = -1;
				return false;
			}

			assemblyId = -1;
			bool isInstalled = false;
			foreach (Microsoft.SqlServer.Management.Smo.SqlAssembly asmb in db.Assemblies)
			{
				assemblyId = asmb.ID;
				if (asmb.Name == assemblyName)
				{
					isInstalled = true;
					break;
				}
			}
			return isInstalled;
		}

		protected ArrayList GetStoredProceduresFromServerAssembly(string databaseName, int assemblyId)
		{
			Microsoft.SqlServer.Management.Smo.Database db = this.Server.Databases[databaseName];

			ArrayList procedures = new ArrayList();
			if (null != db)
			{
				// The ID is an int, so its text forms the query directly. Each assembly_method
				// value is added as the object returned by the row.
				DataSet ds = db.ExecuteWithResults("SELECT assembly_method FROM sys.assembly_modules WHERE assembly_id=" + assemblyId.ToString() + ";");
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					procedures.Add(dr["assembly_method"]);
				}
			}
			return procedures;
		}

		/// <summary>
		/// Linear, case-insensitive scan of every login on the bound Server.
		/// </summary>
		protected bool IsLoginCreated(string loginName)
		{
			foreach (Microsoft.SqlServer.Management.Smo.Login login in this.Server.Logins)
			{
				if (loginName.Equals(login.Name, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		// retrieved User should not be modified
		protected Microsoft.SqlServer.Management.Smo.User FindUserByName(Microsoft.SqlServer.Management.Smo.Database db, string userName)
		{
			m_trace.Trace("Searching for user '" + userName + "' in database '" + db + "'.");
			if (null != db)
			{
				foreach (Microsoft.SqlServer.Management.Smo.User user2 in db.Users)
				{
					m_trace.Trace("--- user '" + user2.Name + "'");
					if (user2.Name.Equals(userName, StringComparison.OrdinalIgnoreCase))
					{
						m_trace.Trace("--- FOUND - user '" + user2.Name + "'");
						return user2;
					}
				}
			}
			return null;
		}

		protected bool IsUserCreated(Microsoft.SqlServer.Management.Smo.Database db, string userName)
		{
			return (null != FindUserByName(db, userName));
		}

		/// <summary>
		/// Returns the first user whose Login matches lgName case-insensitively and reports that
		/// user's name. userName stays null when the method returns false.
		/// </summary>
		protected bool IsLoginMappedToUserInDb(Microsoft.SqlServer.Management.Smo.Database db, string lgName, out string userName)
		{
			m_trace.Trace("Searching for login '" + lgName + "' in database '" + db + "'.");
			userName = null;

			if (null != db)
			{
				foreach (Microsoft.SqlServer.Management.Smo.User user2 in db.Users)
				{
					m_trace.Trace("--- login '" + user2.Login + "'");
					if (user2.Login.Equals(lgName, StringComparison.OrdinalIgnoreCase))
					{
						m_trace.Trace("--- FOUND - login '" + user2.Login + "' - user '" + user2.Name + "'");
						userName = user2.Name;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Any DNS failure gives an empty array, so GetNtAuthorityUserName moves on to the address
		/// check.
		/// </summary>
		protected string[] GetAllAliases(string hostName)
		{
			try
			{
				IPHostEntry entry = Dns.GetHostEntry(hostName);
				return entry.Aliases;
			}
			catch
			{
				return new string[0];
			}
		}
		/// <summary>
		/// Any DNS failure gives an empty array; with both lookups empty, a non-matching host is
		/// treated as remote.
		/// </summary>
		protected IPAddress[] GetAllIpAddresses(string hostName)
		{
			try
			{
				IPHostEntry entry = Dns.GetHostEntry(hostName);
				return entry.AddressList;
			}
			catch
			{
				return new IPAddress[0];
			}
		}

		/// <summary>
		/// Translates the well-known local system SID to its account name; on an English system
		/// this is "NT AUTHORITY\SYSTEM".
		/// </summary>
		protected string GetNtAuthorityUserNameForLocalHost()
		{
			System.Security.Principal.SecurityIdentifier localSystemSid =
				new System.Security.Principal.SecurityIdentifier(
					System.Security.Principal.WellKnownSidType.LocalSystemSid,
					null);
			return (
				(System.Security.Principal.NTAccount)localSystemSid.Translate(
					typeof(System.Security.Principal.NTAccount))).Value;
		}

		/// <summary>
		/// Builds the account a remote SQL Server sees for this machine: a domain or workgroup
		/// name, a backslash, the machine name and "$". Outside a domain the WMI domain property,
		/// holding the workgroup name, is used whole. Inside a domain only its first dotted label
		/// is kept. Example: machine WS1 with domain property "A.B.C" gives "A\WS1$".
		/// </summary>
		protected string GetNtAuthorityUserNameForRemoteHost()
		{
			// NOTE: "." for remote connection gives NETWORK SERVICES account of the core console, not domain accunt name.
			string computerName = Environment.MachineName;
			string domain = string.Empty;

			using (ManagementObject computerSystem = new ManagementObject(@"Win32_ComputerSystem.Name='" + computerName + @"'"))
			{
				computerSystem.Get();
				if (!(bool)computerSystem[@"partofdomain"])
				{
					m_trace.Trace("The console host is not a member of a domain.");
					domain = computerSystem[@"domain"].ToString();
				}
				else
				{
					domain = computerSystem[@"domain"].ToString();
					char[] split = { '.' };
					domain = domain.Split(split)[0];
				}

				// Specific format to push existing Windows Authentication Login: 'Domain (or host) name + $' -- end with the "$" sign
				domain = domain + @"\" + computerName + @"$";
			}

			return domain;
		}

		/// <summary>
		/// A pointer size of 8 means a 64-bit process, which needs 64-bit Windows. Otherwise
		/// IsWow64Process reports whether this 32-bit process runs on 64-bit Windows, and a failed
		/// call counts as not 64-bit.
		/// </summary>
		protected bool Is64BitOS()
		{
			if (IntPtr.Size == 8)  // 64-bit programs run only on Win64
			{
				return true;
			}
			else  // 32-bit programs run on both 32-bit and 64-bit Windows
			{
				// Detect whether the current process is a 32-bit process running on a 64-bit system.
				bool flag = false;
				if (!IsWow64Process(System.Diagnostics.Process.GetCurrentProcess().Handle, ref flag))
				{
					return false;
				}
				return flag;
			}
		}

		/// <summary>
		/// Reads the file one byte at a time and writes each byte as two uppercase hex digits after
		/// "0x", producing a T-SQL binary literal. Example: bytes 10 and 255 give "0x0AFF". A file
		/// of n bytes yields 2 + 2n characters.
		/// </summary>
		private string GetAssemblyBits(string assemblyPath)
		{
			StringBuilder strb = new StringBuilder();
			strb.Append("0x");
			using (System.IO.FileStream fs = new System.IO.FileStream(assemblyPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
			{
				int data = fs.ReadByte();
				while (data > (-1))
				{
					strb.Append(data.ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
					data = fs.ReadByte();
				}
			}
			return (strb.ToString());
		}

		#endregion

		#endregion

		/// <summary>
		/// Win32 import used by Is64BitOS; MarshalAs Bool marshals the flag as a 4-byte Win32 BOOL.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "IsWow64Process")]
		public static extern bool IsWow64Process([System.Runtime.InteropServices.In] IntPtr handle, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)] ref bool wow64Process);

	}
}
