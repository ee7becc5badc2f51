using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obvilix.Server.DBMaintenance
{
    using DBCommon = global::DBCommon.DBCommon;

    /// <summary>
    /// Class to be used for DB upgrades.
    /// </summary>
    public class DBUpgrade : DBUpgradeBase
    {
        private Obvilix.Console.Common.Tracing m_TracerUpgrade;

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
        public DBUpgrade(string connStr)
            : base(connStr)
        {
            m_TracerUpgrade = new Obvilix.Console.Common.Tracing("DBMaintenance", "DBUpgrade");
        }

        /// <summary>
        /// Check and potentially run DB upgrade on connecting to database.
        /// <para>The method should be called immediately after a connection is created.</para>
        /// </summary>
        public void HandleUpgrades()
        {
            if (IsDBUpgradeNeeded())
            {
                // A null version means tbl_DBVersion exists but holds no row. The current version
                // is written to it and no scripts run.
                if (base.FCDBversion == null)
                {
                    // tbl_DBVersion is created during the latest upgrade,
                    // so it should exist but currently does not have any records.
                    m_TracerUpgrade.Trace("DBVersion table exists, but has no record.");
                    base.FCDBversion = base.FarCoreVersion;
                    return;
                }

                // An empty version, meaning the table is missing or the read failed, reaches this
                // call with "" as fromVersion. Every script folder up to toVersion is then
                // selected.
                DoUpgrade(base.FCDBversion, base.FarCoreVersion);

            }
        }

        /// <summary>
        /// Upgrade RDB.
        /// </summary>
        /// <param name="srv">server</param>
        /// <param name="fromVersion">fromVersion</param>
        /// <param name="toVersion">toVersion</param>
        public void DoUpgradeRDB(Microsoft.SqlServer.Management.Smo.Server srv, string fromVersion, string toVersion)
        {
            string upgrScriptsPath = DBCommon.UpgradeRDBScriptsPath;
            List<string> scriptFiles = GetUpgradeScriptFiles(upgrScriptsPath, fromVersion, toVersion);
            // These scripts run without a transaction, so a failure leaves the earlier scripts
            // applied.
            try
            {
                foreach (string scriptFilePath in scriptFiles)
                {
                    FileInfo file = new FileInfo(scriptFilePath);
                    //Read the contents of the file.
                    using (StreamReader streamReader = file.OpenText())
                    {
                        string value = streamReader.ReadToEnd();
                        srv.ConnectionContext.ExecuteNonQuery(value);
                        file.OpenText().Close();
                    }
                }
            }
            catch (ExecutionFailureException ex)
            {
                m_TracerUpgrade.Error("Failed RDB upgrade.", ex);
                throw;
            }
            catch (ConnectionFailureException ex)
            {
                m_TracerUpgrade.Error("Failed RDB upgrade; cannot connect to the server.", ex);
                throw;
            }
            catch (Exception ex)
            {
                m_TracerUpgrade.Error("Failed RDB upgrade.", ex);
                throw;
            }
        }

        /// <summary>
        /// Upgrade DB.
        /// </summary>
        /// <param name="fromVersion">vx.x</param>
        /// <param name="toVersion">vx.x</param>
        protected virtual void DoUpgrade(string fromVersion, string toVersion)
        {
            string upgrScriptsPath = DBCommon.UpgradeScriptsPath;
            List<string> scriptFiles = GetUpgradeScriptFiles(upgrScriptsPath, fromVersion, toVersion);

            // StatementTimeout is in seconds, so 21600 gives each script and maintenance query up
            // to six hours.
            ServerConnection serverConn = new ServerConnection() { ConnectionString = this.ConnString, StatementTimeout = 21600 };
            Microsoft.SqlServer.Management.Smo.Server server = new Microsoft.SqlServer.Management.Smo.Server(serverConn);
            try
            {
                // Change the autogrowth to 100 MB.
                FileGrowthType GrowthType = FileGrowthType.KB;
                // The growth is given in KB to match GrowthType, so 100 * 1024 = 102400 KB, which
                // is 100 MB.
                double newValue = 100 * 1024; // 100 MB
                DBCommon.TestOrChangeDBFileGrowth(server, "ObvilixCore", newValue, GrowthType);

                // Start a transaction.
                server.ConnectionContext.BeginTransaction();

                foreach (string scriptFilePath in scriptFiles)
                {
                    FileInfo file = new FileInfo(scriptFilePath);
                    //Read the contents of the file.
                    using (StreamReader streamReader = file.OpenText())
                    {
                        string value = streamReader.ReadToEnd();
                        server.ConnectionContext.ExecuteNonQuery(value);
                        file.OpenText().Close();
                    }
                }
                SPUpgrade upgrSrvProgram = new SPUpgrade();
                upgrSrvProgram.UpgradeSP(server);

                // Keep this query in the transaction.
                string queryDBversion = GetQueryToSetDBVersion();
                // The version goes in as a quoted literal with single quotes doubled, because
                // ExecuteNonQuery in SMO takes no parameters. A null version becomes an empty
                // string.
                queryDBversion = queryDBversion.Replace("@ver", "'" + (toVersion ?? string.Empty).Replace("'", "''") + "'");
                server.ConnectionContext.ExecuteNonQuery(queryDBversion);

                server.ConnectionContext.CommitTransaction();

                // The shrink and the index rebuild run on a new connection after the commit. DBCC
                // SHRINKDATABASE is not allowed inside a user transaction, and a failure here no
                // longer rolls back the committed upgrade.
                ServerConnection serverConn1 = new ServerConnection() { ConnectionString = this.ConnString, StatementTimeout = 21600 };
                Microsoft.SqlServer.Management.Smo.Server server1 = new Microsoft.SqlServer.Management.Smo.Server(serverConn1);

                int freeSpacePerc = 5;
                string queryShrink = GetQueryShrinkDatabase(freeSpacePerc);
                server1.ConnectionContext.ExecuteNonQuery(queryShrink);

                string queryRebuildAllIndexes = GetQueryRebuildAllIndexes("ObvilixCore");
                server1.ConnectionContext.ExecuteNonQuery(queryRebuildAllIndexes);
            }
            catch (ExecutionFailureException ex)
            {
                // Any failure before the commit undoes every script, the stored-procedure upgrade
                // and the version record together.
                server.ConnectionContext.RollBackTransaction();
                m_TracerUpgrade.Error("Failed DB upgrade.", ex);
                throw;
            }
            catch (ConnectionFailureException ex)
            {
                // This path does no rollback, because no transaction can have been opened when the
                // connection itself fails.
                m_TracerUpgrade.Error("Failed DB upgrade; cannot connect to the server.", ex);
                throw;
            }
            catch (Exception ex)
            {
                server.ConnectionContext.RollBackTransaction();
                m_TracerUpgrade.Error("Failed DB upgrade.", ex);
                throw;
            }
        }

        /// <summary>
        /// Geta a List of scripts for DB upgrade.
        /// </summary>
        /// <param name="scriptDirPath">D:\Admin_Project\v4.5\8_Upgrade\Upgrade_DB\</param>
        /// <param name="fromVersion">DB version installed on customer's site.</param>
        /// <param name="toVersion">this FAR console version.</param>
        /// <returns>List<string> scriptFiles</returns>
        protected List<string> GetUpgradeScriptFiles(string scriptDirPath, string fromVersion, string toVersion)
        {
            // The upgrade stops here if the script folder is missing, before any connection is
            // made.
            if (!Directory.Exists(scriptDirPath)) throw new ArgumentException("Path doesn't exists.", scriptDirPath);

            // A folder is chosen when its name sorts after fromVersion and not after toVersion.
            // With fromVersion "4.3" and toVersion "4.5", folders "4.4" and "4.5" are picked and
            // "4.3" is not. Names are compared as versions when both parse, so "4.9" sorts before
            // "4.10"; otherwise ordinally and ignoring case.
            Func<string, string, int> compare = (a, b) => CompareVersions(a, b, StringComparison.OrdinalIgnoreCase);
            Func<string, bool> match = (p) => (compare(Path.GetFileName(p), fromVersion) > 0
                && !(compare(Path.GetFileName(p), toVersion) > 0));

            var topDirs = Directory.GetDirectories(scriptDirPath).Where(match).ToList();
            // Sorting keeps the scripts running in version order, because Directory.GetDirectories
            // gives no guaranteed order.
            topDirs.Sort((a, b) => compare(Path.GetFileName(a), Path.GetFileName(b))); // https://stackoverflow.com/questions/9439077/directory-getdirectories-order-of-elements-in-array

            List<string> scriptFiles = new List<string>(20);
            // Files are added folder by folder, so every script of an older version runs before
            // any script of a newer one.
            topDirs.ForEach(x => scriptFiles.AddRange(DBCommon.GetScriptFiles(x)));
            return scriptFiles;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        private DBUpgrade()
            : base(string.Empty)
        {
            // Forbids construction without a connection string.
            throw new Exception("Not implemented.");
        }

    }
}
