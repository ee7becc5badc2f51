using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Management.Smo;

namespace DBCommon
{
    /// <summary>
    /// Locations of the database scripts shipped beside the program (DBScripts\Create\&lt;database&gt;,
    /// DBScripts\Upgrade\&lt;version&gt;, DBScripts\UpgradeRDB\&lt;version&gt;) and the SMO steps that run
    /// them.
    /// </summary>
    public static class DBCommon
    {
        private static string ScriptsRoot
        {
            get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DBScripts"); }
        }

        public static string DBCreateScriptsPath
        {
            get { return Path.Combine(ScriptsRoot, "Create") + Path.DirectorySeparatorChar; }
        }

        public static string UpgradeScriptsPath
        {
            get { return Path.Combine(ScriptsRoot, "Upgrade") + Path.DirectorySeparatorChar; }
        }

        public static string UpgradeRDBScriptsPath
        {
            get { return Path.Combine(ScriptsRoot, "UpgradeRDB") + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// The .sql files of a folder in the order of the number their names start with.
        /// </summary>
        public static List<string> GetScriptFiles(string scriptDirPath)
        {
            return Directory.GetFiles(scriptDirPath, "*.sql")
                .OrderBy(file => int.Parse("0" + Regex.Match(Path.GetFileName(file), @"^\d+").Value))
                .ThenBy(file => file, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Runs each script on the server connection; SMO splits the batches at GO.
        /// </summary>
        public static void ReadAndExecuteScripts(Server srv, List<string> scripts)
        {
            foreach (string script in scripts)
            {
                srv.ConnectionContext.ExecuteNonQuery(File.ReadAllText(script));
            }
        }

        /// <summary>
        /// Sets the growth of every data file of the database when it differs from the one given.
        /// </summary>
        public static void TestOrChangeDBFileGrowth(Server srv, string databaseName, double growth, FileGrowthType growthType)
        {
            Database db = srv.Databases[databaseName];
            if (db == null)
                return;

            foreach (FileGroup fileGroup in db.FileGroups)
            {
                foreach (DataFile file in fileGroup.Files)
                {
                    if (file.GrowthType != growthType || file.Growth != growth)
                    {
                        file.GrowthType = growthType;
                        file.Growth = growth;
                        file.Alter();
                    }
                }
            }
        }
    }
}
