/*
 * Deploys the membership database on a SQL Server instance in stages. It checks the database
 * status, runs aspnet_regsql against the instance, fills the database with roles and an
 * administrator account through the ASP.NET Roles and Membership APIs, and turns AutoClose off.
 * The status read before creation is kept in a field, so the catch block can decide whether to
 * delete the database on rollback. CreateDB and SetUpDB report failure as false, and
 * DeploySecurityDB turns that into an exception. Credentials come either from the caller or from a
 * default DatabaseManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Web.Security;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Server.Common;
using System.IO;
using System.Data.SqlClient;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// The class is used to deploy security database.
    /// During the membership DB creation DeploySecurityDB will:
    /// - check the memebership DB status, if:
    ///   - exists, OK - return;
    ///   - not found, continue;
    ///   - not able to communicate with SQL server, return with error. 
    /// - call CreateDB() to create membership DB first;
    ///   - execute aspnet_regsql.exe and check the exit code;
    /// - if aspnet_regsql.exe executed and returned success, call SetUpDB(),
    ///   to setup up security databse with the privilege group roles 
    ///   and an Admin user associated with the top level admin role 
    ///   in terme of Microsoft MemebershipProvider data model.
    /// </summary>
    public class SecurityDBDeployment
    {
        private Tracing m_tracer = new Tracing("DBDeployment", "SecurityDBDeployment");
        /// <summary>
        /// Overwritten on each call before any creation; the catch block reads it to decide on
        /// rollback.
        /// </summary>
        private EDatabaseStatus m_DBStatusBeforeCreate;

        public void DeploySecurityDB(List<string> privGroupsNames, string topLevelAdminGroupName, string coreAdminName, string coreAdminPassword, string coreAdminEmail, AuthenticationInfo adminAuthInfo = null)
        {
            var fSucceeded = false;
            string hostName;
            string instanceName;
            DatabaseManager db = null;
            try
            {
                // Caller credentials target the host and instance from server configuration.
                // Otherwise the default manager supplies the host, instance and credentials.
                if (adminAuthInfo != null)
                {
                    hostName = ServerConfig.Instance.DataStore.HostName;
                    instanceName = ServerConfig.Instance.DataStore.InstanceName;
                    db = new DatabaseManager(hostName, instanceName, adminAuthInfo);
                }
                else
                {
                    db = new DatabaseManager();
                    hostName = db.HostName;
                    instanceName = db.InstanceName;

                }
                m_tracer.Trace("About to DeploySecurityDB::GetDatabaseStatus");
                m_DBStatusBeforeCreate = db.GetDatabaseStatus("FCCMembership");

                // This throw leaves fSucceeded false, so the catch rethrows without an inner
                // exception and skips rollback.
                if (m_DBStatusBeforeCreate == EDatabaseStatus.ServerNotAvailable)
                {
                    m_tracer.Error("The SQL Server service is not responding.");
                    fSucceeded = false;
                    throw new Exception("The SQL Server service is not responding.");
                }
                else if (m_DBStatusBeforeCreate != EDatabaseStatus.InstalledOffline)
                {
                    // Only InstalledOffline skips creation; any other status besides
                    // ServerNotAvailable runs aspnet_regsql and set-up. fSucceeded becomes true
                    // here once creation works, which lets later failures reach the rollback
                    // branch.
                    fSucceeded = CreateDB(db);

                    if (!fSucceeded)
                    {
                        m_tracer.Error("The security database can not be installed. Status m_DBStatusBeforeCreate= " + m_DBStatusBeforeCreate.ToString());
                        throw new Exception("Can't create a membership database.");
                    }

                    // SetUpDB returns false instead of throwing, so its failure is turned into an
                    // exception here.
                    if (!SetUpDB(privGroupsNames, topLevelAdminGroupName, coreAdminName, coreAdminPassword, coreAdminEmail))
                    {
                        m_tracer.Error("Membership database configuration failed. SetUpDB = FALSE");
                        throw new Exception("Membership database configuration failed.");
                    }

                    // The database is looked up again through SMO with the same credentials. If it
                    // is not found, AutoClose is left unchanged and the failure is only traced.
                    var securityDb = db.GetServerInstance(hostName, instanceName, db.AuthInfo).Databases["FCCMembership"];
                    if (securityDb != null)
                    {
                        // Alter sends the changed AutoClose property to the server; setting the
                        // property alone changes only the local object.
                        securityDb.AutoClose = false;
                        securityDb.Alter();
                        m_tracer.Trace("Set up AutoClose to false.");
                    }
                    else
                    {
                        m_tracer.Trace("Failed to set up AutoClose to false. ");
                    }
                }

                fSucceeded = true;
            }
            catch (Exception ex)
            {
                // A false flag means the server was unreachable or creation failed, so there is
                // nothing to roll back. The message is traced and the original exception is not
                // passed on.
                if (fSucceeded == false)
                {
                    m_tracer.Trace("Security DB deployment failed: " + ex.Message);
                    throw new Exception("Security database installation failed.");
                }

                // Example: the status is NotInstalled, CreateDB succeeds and SetUpDB returns
                // false. The throw lands here with fSucceeded true, FCCMembership is deleted, and
                // a new exception wraps the original. A database that existed in any other state
                // before the call is kept.
                if (m_DBStatusBeforeCreate == EDatabaseStatus.NotInstalled) // If the database created during this function call, remove it.
                {
                    m_tracer.Trace("About to Delete Security Database");
                    if (db != null)
                    {
                        db.DeleteDatabase("FCCMembership", true);
                        m_tracer.Trace("Database FCCMembership deleted during rollback.");
                    }
                }
                m_tracer.Error("The security database can not be installed.", ex);
                throw new Exception("Security database installation failed.", ex);
            }
        }

        private bool CreateDB(DatabaseManager db)
        {
            Process process = null;
            var tracer = new Tracing("CoreServer", "SecurityDatabasePropertiesControl");
            try
            {
                // GetExe returns an empty string when the tool is missing. Process.Start then
                // throws, and the general catch returns false.
                var aspRegSqlExe = GetExe();

                tracer.Trace("About to prepare command a line string to create membership database.");
                String cmd;
                String logCmd;
                var hostName = db.HostName;
                var instanceName = db.InstanceName;
                tracer.Trace("Membership database HostName/InstanceName = " + hostName + "/" + instanceName);

                if (db.AuthInfo.UseSqlAuth)
                {
                    m_tracer.Trace("Creating membership DB, Sql authentication: hostname,instancename,user: " + hostName + "," + instanceName + "," + db.AuthInfo.UserId);

                    // The builder formats the password as a connection-string value, adding
                    // quoting where needed. Removing the Password= prefix leaves that value text.
                    var builder = new SqlConnectionStringBuilder {Password = db.AuthInfo.Password};
                    var cs = builder.ToString();
                    cs = cs.Remove(0, "Password=".Length);

                    // Backslashes are doubled only when the password contains a backslash followed
                    // by a quote. After that, every double quote becomes backslash-quote for the
                    // command line; for example, the text ab"c becomes ab\"c.
                    if (db.AuthInfo.Password.Contains("\\\""))
                        cs = cs.Replace("\\", "\\\\");
                    cs = cs.Replace("\"", "\\\"");

                    // The aspnet_regsql options are: -S names the server as host\instance, -U and
                    // -P give the SQL login, -A mr adds the membership and role-manager features,
                    // -Q runs without prompts, and -d names the database.
                    cmd = String.Format("-S {0}\\{1} -U {2} -P {3} -A mr -Q -d {4}",
                                        hostName, instanceName,
                                        db.AuthInfo.UserId, cs, "FCCMembership");
                    // The logged copy masks the password with asterisks. The
                    // Windows-authentication command carries no secret, so it is logged unchanged.
                    logCmd = String.Format("-S {0}\\{1} -U {2} -P {3} -A mr -Q -d {4}",
                                        hostName, instanceName,
                                        db.AuthInfo.UserId, "********", "FCCMembership");
                }
                else
                {
                    m_tracer.Trace("Creating membership DB, Windows authentication: hostname,instancename: " + hostName + "," + instanceName);
                    cmd = String.Format("-E -S {0}\\{1} -A mr -Q -d {2}", hostName, instanceName, "FCCMembership");
                    logCmd = cmd;
                }

                tracer.Trace("Command line for a membership database creation: " + logCmd);
                process = Process.Start(new ProcessStartInfo(aspRegSqlExe, cmd) { CreateNoWindow = true, UseShellExecute = false, Verb = "runas" });

                // Waits at most 60000 ms. A process still running after that is killed, and the
                // variable is cleared so the finally block does not close it.
                process.WaitForExit(60000);
                if (!process.HasExited)
                {
                    process.Kill();
                    process = null;
                    m_tracer.Error("Security database creation exceeded one minute. The process has been terminated.");
                    return false;
                }

                // Only exit code 0 counts as success.
                var rc = process.ExitCode == 0 ? true : false;
                tracer.Trace("Security database creation exit code = " + process.ExitCode);
                return rc;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Win32Exception is thrown when the executable cannot be started; the innermost
                // exception is logged as well.
                if (process != null) process.Kill();
                tracer.Error(ex.Message, ex);
                var innerException = ex.GetBaseException();
                if (innerException != null)
                {
                    tracer.Error(innerException.Message, innerException);
                }
                return false;
            }
            catch (Exception ex)
            {
                if (process != null) process.Kill();
                tracer.Error(ex.Message, ex);
                return false;
            }
            finally
            {
                if (process != null)
                {
                    // Close releases the process handle on every path where the variable is still
                    // set.
                    process.Close();
                    process = null;
                }
            }
        }

        private string GetExe()
        {
            // GetRuntimeDirectory returns the folder of the running CLR, ending with a separator,
            // so the file name is appended directly.
            var exeName = RuntimeEnvironment.GetRuntimeDirectory() + "aspnet_regsql.exe";

            m_tracer.Trace("Path for aspnet_regsql.exe = " + exeName);

            if (!File.Exists(exeName))
            {
                return String.Empty;
            }
            return exeName;
        }

        private bool SetUpDB(List<string> privGroupsNames, string topLevelAdminGroupName, string coreAdminName, string psw, string email)
        {
            // The host is disposed when the method exits, whatever the outcome.
            using (var tmpHost = new ServiceHost("TmpNonSecure"))
            {
                try
                {
                    // An empty list throws here and a null list fails on Count; both are caught
                    // below and give false.
                    if (privGroupsNames.Count == 0)
                    {
                        m_tracer.Trace("Missing privilege group name. Cannot set any privileges.");
                        throw new Exception("Missing privilege group name.");
                    }

                    var behavior = new SecurityBehavior(tmpHost, false); // To disable the try catch clause in host service model
                    tmpHost.Description.Behaviors.Add(behavior);

                    // Create Privilege Group Roles
                    foreach (var groupName in privGroupsNames)
                    {
                        m_tracer.Trace("About to create a role = " + groupName);
                        // Roles and Membership use the configured default providers. CreateRole
                        // throws for a name that already exists, so a duplicate in the list ends
                        // set-up with false.
                        System.Web.Security.Roles.CreateRole(groupName);
                        m_tracer.Trace("Role created - OK");
                    }

                    if (String.IsNullOrEmpty(email))
                        email = null;    // Empty in MailAddress is not allowed

                    // Create Administrator User
                    var membershipCreateStatus = System.Web.Security.MembershipCreateStatus.Success;
                    // The question and answer are fixed placeholders, and the account is created
                    // approved. The outcome comes back through the out status rather than an
                    // exception.
                    Membership.CreateUser(coreAdminName, psw, email, "Reserved", "Reserved", true, out membershipCreateStatus);
                    if(membershipCreateStatus == MembershipCreateStatus.Success)
                    {
                        // Add the newly created admin User to the AdministratorGroup
                        m_tracer.Trace("About to add admin to a role: " + coreAdminName + "/" + topLevelAdminGroupName);
                        // AddUserToRole throws if topLevelAdminGroupName is not an existing role,
                        // and the catch below handles it. Roles created earlier are not removed in
                        // this method.
                        System.Web.Security.Roles.AddUserToRole(coreAdminName, topLevelAdminGroupName);
                        m_tracer.Trace("Admin added to the role.");
                    }
                    else
                    {
                        m_tracer.Error("Failed to create a user. Reason = " + membershipCreateStatus.ToString());
                        return false;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    var errorWrapper = new CoreErrorWrapper();
                    // Every exception is logged and turned into false. DeploySecurityDB then
                    // raises its own exception and may delete the database.
                    m_tracer.Error("In SetUpDB()", ex);
                    return false;
                }
            }
        }
    }
}
