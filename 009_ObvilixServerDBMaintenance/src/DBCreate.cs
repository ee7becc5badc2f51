/*
 * Builds the Obvilix SQL Server databases by running script folders through SMO. HandleCreate runs
 * the operational scripts inside one SMO transaction, checks that a marker table exists, then adds
 * a database master key with a random password before committing. HandleCreateReportingDatabase
 * runs only the first reporting script without a transaction and then sets the reporting file's
 * growth. Both paths open their own ServerConnection from the normalized ConnectionString, and
 * every failure is logged and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using DBCommon;
using Obvilix.Console.Common;

namespace Obvilix.Server.DBMaintenance
{
    public class DBCreate
    {
        /// <summary>
        /// Each log line and assertion from this class is tagged with the DBMaintenance/DBCreate
        /// category pair.
        /// </summary>
        Tracing m_TracerDBCreate = new Tracing("DBMaintenance", "DBCreate");

        /// <summary>
        /// Regex for one or more digits, such as "007" in a script name, exposed read-only through
        /// ScriptNumberFilter.
        /// </summary>
        private const string m_ScriptNumberFilter = @"\d+";

        public DBCreate(string connStr, string odbVersion)
        {
            // Asserts that the caller passes null, since no version-specific behaviour exists
            // here.
            m_TracerDBCreate.Assert(odbVersion == null, "dbVersion parameter is not implemented in the DBCreate.");
            ConnectionString = connStr;
            // The spaced keyword forms are rewritten to their compact spellings; the replacements
            // are case-sensitive and match only when the value is exactly "False".
            ConnectionString = ConnectionString.Replace("Multiple Active Result Sets=False", "MultipleActiveResultSets=False"); //MARS 
            ConnectionString = ConnectionString.Replace("Trust Server Certificate=False", "TrustServerCertificate=False");

            ODBVersion = odbVersion;
        }

        public string ConnectionString { get; private set; }

        public string ScriptNumberFilter
		{
			get { return m_ScriptNumberFilter; }
		}
		

        public string ODBVersion { get; private set; }

        public void HandleCreate()
        {
            m_TracerDBCreate.Trace("Started HandleCreate()");
            // The folder name is appended directly to the base scripts path, and the resulting
            // list is run in the order returned.
            List<string> scripts = DBCommon.DBCommon.GetScriptFiles(DBCommon.DBCommon.DBCreateScriptsPath + "OperationalDatabase");
            DoCreateDatabase(scripts);
        }

        public void HandleCreateReportingDatabase()
        {
            m_TracerDBCreate.Trace("Started HandleCreateReportingDatabase()");
            List<string> scripts = DBCommon.DBCommon.GetScriptFiles(DBCommon.DBCommon.DBCreateScriptsPath + "ReportingDatabase");
            // Keeps only the first script in the list: with 5 files, RemoveRange(1, 4) leaves one.
            // An empty list gives a count of -1, so RemoveRange throws
            // ArgumentOutOfRangeException.
            scripts.RemoveRange(1, scripts.Count - 1);
            ExecuteReportingDatabaseScripts(scripts);
        }

        private void ExecuteReportingDatabaseScripts(List<string> scripts)
        {
            // No transaction is opened here, so a failure partway through leaves whatever the
            // executed scripts already created.
            ServerConnection sConn = new ServerConnection();
            sConn.ConnectionString = ConnectionString;
            Microsoft.SqlServer.Management.Smo.Server srv = new Microsoft.SqlServer.Management.Smo.Server(sConn);
            try
            {
                m_TracerDBCreate.Trace("About to create tables in ExecuteReportingDatabaseScripts().");
                DBCommon.DBCommon.ReadAndExecuteScripts(srv, scripts);
                m_TracerDBCreate.Trace("About to set the RDB file size growth.");
                // The growth unit must match the 102400 value passed below, because that number is
                // read as kilobytes.
                Microsoft.SqlServer.Management.Smo.FileGrowthType growthType = FileGrowthType.KB;
                // Growth of the ObvilixCoreReporting file is set to 102400 KB, that is 100 MB per
                // increment, after the scripts have created the database.
                DBCommon.DBCommon.TestOrChangeDBFileGrowth(srv, "ObvilixCoreReporting", 102400, growthType);
                m_TracerDBCreate.Trace("ExecuteReportingDatabaseScripts finished successfully.");
            }
            catch (ExecutionFailureException)
            {
                // Each catch only logs a different message and rethrows, so callers still see the
                // original exception type.
                m_TracerDBCreate.Error("Create RDB failed: failed execution");
                throw;
            }
            catch (ConnectionFailureException)
            {
                m_TracerDBCreate.Error("Create RDB failed:  connection failure");
                throw;
            }
            catch (SqlException)
            {
                m_TracerDBCreate.Error("Create RDB failed: SQl exception");
                throw;
            }
            catch (Exception)
            {
                m_TracerDBCreate.Error("Create RDB failed.srv");
                throw;
            }

        }

        protected virtual void DoCreateDatabase(List<string> scripts)
        {
            ServerConnection sConn = new ServerConnection();
            sConn.ConnectionString = ConnectionString;
            Microsoft.SqlServer.Management.Smo.Server srv = new Microsoft.SqlServer.Management.Smo.Server(sConn);
            // Records how far the work got for the error log: 1 while the scripts run and the
            // marker is checked, 2 while the master key is created.
            int step = 0;
            try
            {
                // The scripts, the marker check and the master-key step all fall between this
                // begin and the commit.
                srv.ConnectionContext.BeginTransaction();
                step++;
                //Create tables and procedures
                m_TracerDBCreate.Trace("About to create tables in DoCreateDatabase().");
                DBCommon.DBCommon.ReadAndExecuteScripts(srv, scripts);
                // Script execution alone does not prove the schema exists; tbl_Alerts in
                // ObvilixCore is checked as a marker, and its absence is turned into an exception
                // so the catch below rolls back.
                if (srv.Databases["ObvilixCore"].Tables["tbl_Alerts"] == null)
                    throw new Exception("Database script failed.");
                step++;
                // Create a master key
                m_TracerDBCreate.Trace("About to create a master key.");
                CreateMasterKey(srv, GenerateMasterKeyPassword());

                m_TracerDBCreate.Trace("About to commit changes in DoCreateDatabase.");
                srv.ConnectionContext.CommitTransaction();
                m_TracerDBCreate.Trace("Create database finished successfully.");
            }
            catch (ExecutionFailureException e)
            {
                // Rolls back before logging, so the transaction is released even if logging fails.
                srv.ConnectionContext.RollBackTransaction();
                m_TracerDBCreate.Error("Create DB failed in the step: " + step.ToString(), e);
                throw;
            }
            catch (ConnectionFailureException e)
            {
                m_TracerDBCreate.Error("Failed DB upgrade; cannot connect to the server." + step.ToString(), e);
                throw;
            }
            catch (SqlException sqlEx)
            {
                m_TracerDBCreate.Error("Create DB failed in the step: " + step.ToString(), sqlEx);
                //if SQL Exception occurs lets stop the transaction and rollback the changes made during the execution of this script
                srv.ConnectionContext.RollBackTransaction();
                throw;
            }
            catch (Exception e1)
            {
                srv.ConnectionContext.RollBackTransaction();
                m_TracerDBCreate.Error("Create DB failed in the step: " + step.ToString(), e1);
                throw;
            }
        }

        private void CreateMasterKey(Microsoft.SqlServer.Management.Smo.Server srv, string masterKeyPsw)
        {
            // Single quotes are doubled so the password stays inside the T-SQL string literal; a
            // null password becomes an empty one.
            string masterKeyStatement = string.Format("USE ObvilixCore;" + "CREATE MASTER KEY ENCRYPTION BY PASSWORD = '{0}';", (masterKeyPsw ?? string.Empty).Replace("'", "''"));
            SqlConnection sqlConnection = null;
            try
            {
                // Runs on a separate SqlConnection built from ConnectionString, not on the SMO
                // connection in srv.
                using (sqlConnection = new SqlConnection(ConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand(masterKeyStatement, sqlConnection))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        sqlConnection.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException e)
            {
                m_TracerDBCreate.Error("Cannot create master key.", e);
                throw;
            }
            finally
            {
                // Closes the connection if it is still open, which guards the case where the using
                // block exits early.
                if (sqlConnection != null)
                    if (sqlConnection.State == System.Data.ConnectionState.Open)
                        sqlConnection.Close();
            }
        }

        private static string GenerateMasterKeyPassword()
        {
            // 32 random bytes encode to 44 Base64 characters, so with the suffix the password is
            // 48 characters, none of which is a quote.
            byte[] bytes = new byte[32];
            RandomNumberGenerator.Create().GetBytes(bytes);
            // The suffix keeps the password within the server's complexity policy.
            return Convert.ToBase64String(bytes) + "aA1!";
        }

        /// <summary>
        /// Always throws, so it writes no version to the database.
        /// </summary>
        private void WriteDBVersion(Microsoft.SqlServer.Management.Smo.Server srv)
        {
            throw new Exception("Write DB version is not implemented.");
        }
    }
}
