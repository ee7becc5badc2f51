using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace Obvilix.Server.DBMaintenance
{
    /// <summary>
    /// Class to be used for DB upgrades.
    /// </summary>
    public class DBUpgradeBase
    {
        string m_dbVersion;
        const string m_NeedToFindOut = "Y";
        string m_FarCoreVersion;
        Obvilix.Console.Common.Tracing m_TracerUpgradeBase;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connStr">
        /// Connection string.
        /// userid and pwd do not work with windows authentication.
        /// ConnectionTimeout doesn't work with Microsoft.SqlServer.Management.Smo.dll.
        /// Multiple Active Result Sets (MARS hereinafter) is a feature that makes it possible for a SQL Server client (any version) to have multiple "open" (not necessarily concurrent) batches from a given client connection.
        /// The client apps seem to use MARS connections for bulk upgrade transactions.
        /// </param>
        public DBUpgradeBase(string connStr)
        {
            ConnString = connStr;
            // The "Y" marker tells the getters that the value has not been loaded yet. It is kept
            // apart from null (table has no row) and from "" (no table, or the read failed).
            m_dbVersion = m_NeedToFindOut;
            m_FarCoreVersion = m_NeedToFindOut;
            m_TracerUpgradeBase = new Obvilix.Console.Common.Tracing("DBMaintenance", "DBUpgradeBase");
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        private DBUpgradeBase()
        {
            throw new Exception("Not implemented.");
        }

        /// <summary>
        /// The getter gets ObvilixCoreDBVersion from tbl_DBVersion.
        /// <para>The setter inserts a new record to tbl_DBVersion.</para>
        /// </summary>
        public string FCDBversion
        {
            get
            {
                // The database is read only on first access, and later reads return the cached
                // value. A null or "" result is not "Y", so it is never fetched again.
                if (m_dbVersion == m_NeedToFindOut)
                {
                    m_dbVersion = GetFCDBVer();
                }
                return m_dbVersion;
            }
            set
            {
                // Setting the property writes to the database straight away through SetFCDBVer,
                // outside any upgrade transaction.
                m_dbVersion = value;
                SetFCDBVer();
            }
        }

        /// <summary>
        /// Get a DB connection String.
        /// </summary>
        public string ConnString { get; private set; }

        /// <summary>
        /// Get a Far Console Version specified in the assembly.
        /// </summary>
        public string FarCoreVersion
        {
            get
            {
                if (m_FarCoreVersion == m_NeedToFindOut)
                {
                    Version v = Assembly.GetExecutingAssembly().GetName().Version;
                    m_FarCoreVersion = (v.Major.ToString() + "." + v.Minor.ToString());
                }
                return m_FarCoreVersion;
            }
        }

        /// <summary>
        /// Check FCDBversion &lt; FarCoreVersion
        /// </summary>
        /// <returns>false if DB upgrade is not needed, true otherwise.</returns>
        public bool IsDBUpgradeNeeded()
        {
            // Null (a table with no row) and "" (no table, or the read failed) both count as
            // needing an upgrade.
            if (string.IsNullOrEmpty(FCDBversion))
            {
                return true; // an upgrade is required since the DB is not yet ready.
            }
            var res = CompareVersions(FCDBversion, FarCoreVersion, StringComparison.CurrentCulture);

            if (res < 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Compares two version texts numerically when both parse, so "4.9" sorts before "4.10";
        /// otherwise by text, with the given comparison.
        /// </summary>
        public static int CompareVersions(string a, string b, StringComparison textComparison)
        {
            Version va, vb;
            return (Version.TryParse(a, out va) && Version.TryParse(b, out vb)) ? va.CompareTo(vb) : string.Compare(a, b, textComparison);
        }

        /// <summary>
        /// Get ObvilixCoreDBVersion from DB.
        /// </summary>
        /// <returns>"x.x" or null.</returns>
        private string GetFCDBVer()
        {
            string dbVersion = m_NeedToFindOut;

            string query = "USE ObvilixCore;";
            query += " IF EXISTS";
            //http://msdn.microsoft.com/en-us/library/ms190324(v=sql.105).aspx
            query += " (";
            query += " select name from sys.tables where name = 'tbl_DBVersion'";
            query += " )";
            query += " BEGIN";
            query += " SELECT ObvilixCoreDBVersion FROM tbl_DBVersion";
            // RETURN stops the batch so that the ELSE branch never runs once the table exists.
            query += " return";
            query += " END";
            query += " ELSE";
            query += " BEGIN";
            // With the table absent, one row holding '' comes back. This keeps "no table" apart
            // from "table with no rows", which gives null below.
            query += " SELECT 'ObvilixCoreDBVersion' = ''";
            query += " END;";

            try
            {
                using (SqlConnection conn = new SqlConnection(ConnString))
                {
                    using (SqlCommand cmd = new SqlCommand(query, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        conn.Open();
                        SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                        if (idr.Read())
                        {
                            // Only the first row is read. Formatting turns a DBNull column into
                            // "".
                            dbVersion = string.Format("{0}", idr[0]);
                        }
                        else
                        {
                            dbVersion = null; // a DB is ready, but does not have any record.
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_TracerUpgradeBase.Error("Cannot obtain a DB version.", ex);
                // A SQL error is shown as "", which makes IsDBUpgradeNeeded report that an upgrade
                // is needed.
                dbVersion = string.Empty;
            }
            return dbVersion;
        }

        /// <summary>
        /// Insert a new record to tbl_DBVersion.
        /// </summary>
        private void SetFCDBVer()
        {
            string query = GetQueryToSetDBVersion();

            using (SqlConnection conn = new SqlConnection(ConnString))
            {
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@ver", m_dbVersion);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Query to set a new DB Version.
        /// </summary>
        public string GetQueryToSetDBVersion()
        {
            string query = "";
            query += "IF NOT EXISTS";
            query += "(";
            // The insert-or-update keeps tbl_DBVersion at one row. An update with no WHERE changes
            // every row if there are more than one.
            query += "SELECT ObvilixCoreDBVersion FROM tbl_DBVersion";
            query += ")";
            query += "BEGIN "; // if a version record does not exist, create one.
            query += "INSERT INTO tbl_DBVersion (ObvilixCoreDBVersion) ";
            // Callers must supply @ver, either as a SqlParameter or by replacing the text, since
            // the query declares no variable.
            query += "VALUES (@ver); ";
            query += "END ";
            query += "ELSE ";
            query += "BEGIN "; // if a version record exists, update it.
            query += "UPDATE tbl_DBVersion ";
            query += "SET ObvilixCoreDBVersion = @ver ";
            query += "END;";
            return query;
        }

        /// <summary>
        /// query to DBCC SHRINKDATABASE.
        /// </summary>
        /// <param name="freeSpacePerc">DB file free space</param>
        public string GetQueryShrinkDatabase(int freeSpacePerc)
        {
            // The second argument is the percent of free space left in each file after shrinking.
            // For example, 5 leaves 5%.
            string query = string.Format("DBCC SHRINKDATABASE({0},{1})", "ObvilixCore", freeSpacePerc);
            return query;
        }

        /// <summary>
        /// Query to rebuild All Indexes.
        /// </summary>
        public string GetQueryRebuildAllIndexes(string databaseName)
        {
            // The name is bracket-quoted with "]" doubled, so a name such as a]b becomes [a]]b].
            string query = string.Format("USE [{0}];", (databaseName ?? string.Empty).Replace("]", "]]"));
            // Table names are fitted into NVARCHAR(50) and the dbo schema. Tables in other
            // schemas, or with longer names, are not rebuilt as written.
            query += "DECLARE @tableName AS NVARCHAR(50); " +
            "DECLARE @sql AS NVARCHAR(300); " +
            "DECLARE alltables_cursor CURSOR FOR " +
            "SELECT TABLE_NAME " +
            "FROM INFORMATION_SCHEMA.TABLES " +
            "WHERE TABLE_TYPE = 'Base Table'; " +

            "OPEN alltables_cursor; " +
            "FETCH NEXT FROM alltables_cursor INTO @tableName " +
            "WHILE @@FETCH_STATUS = 0 " +
            "BEGIN " +
            "SET @sql = 'ALTER INDEX ALL ON [dbo].[' + @tableName + '] REBUILD;' " +
            "EXEC(@sql) " +
            "FETCH NEXT FROM alltables_cursor INTO @tableName; " +
            "END; " +
            "CLOSE alltables_cursor; " +
            "DEALLOCATE alltables_cursor; ";
            return query;
        }

    }//class
}
