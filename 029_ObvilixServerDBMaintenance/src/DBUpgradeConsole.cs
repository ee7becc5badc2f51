/*
 * Runs a command-line database upgrade or upgrade check and turns the outcome into a process exit
 * code. Main reads the first argument as the task keyword. It then builds a connection string from
 * one of three sources: the server configuration, a full string given as an argument, or a host
 * and instance pair. It passes that string to a new DBUpgradeConsole, which wraps a DBUpgrade
 * object and a tracer. DBUpgConsStaticHelper supplies the connection-string building and the
 * console output used along the way.
 */
using System;
using System.Reflection;
using System.IO;
using Obvilix.Server.DBMaintenance;

namespace Obvilix.Server.DBMaintenance
{
    using Console = System.Console;

    class DBUpgradeConsole
    {
        /// <summary>
        /// Upgrade is 0, Check is 1 and Unknown is 2 by implicit numbering; Main starts at Unknown
        /// and only moves off it after a keyword match.
        /// </summary>
        private enum EUpgradeConsoleTaskType
        {
            Upgrade = 0,
            Check, 
            Unknown
        }

        /// <summary>
        /// Assigned only in InitializeDBUpgrade, and left unassigned if the DBUpgrade constructor
        /// throws.
        /// </summary>
        private DBUpgrade m_dbUpgrade;
        private Obvilix.Console.Common.Tracing m_tracer;

        #region - Constructors
        public DBUpgradeConsole(string connectionString)
        {
            this.Initialize(connectionString);
        }
        #endregion

        #region - DB Upgrade
        /// <summary>
        /// Returns true only if HandleUpgrades returns without throwing. Any exception is traced
        /// and swallowed rather than rethrown, unlike CheckIfUpgradeDBNeeded, so callers see only
        /// the boolean.
        /// </summary>
        public bool UpgradeDB()
        {
            bool bRetVal = false;

            try
            {
                m_dbUpgrade.HandleUpgrades();
                bRetVal = true;
            }
            catch(Exception ex)
            {                
                const string strMethodName = "An exception was caught while executing UpgradeDB(). ";
                m_tracer.Trace(strMethodName, ex);
            }
            return bRetVal;
        }
        
        /// <summary>
        /// Returns false when no upgrade is needed. If the check throws, the exception is traced
        /// and passed on to the caller.
        /// </summary>
        public bool CheckIfUpgradeDBNeeded()
        {
            bool bRetVal = false;

            try
            {
                bRetVal = m_dbUpgrade.IsDBUpgradeNeeded();
            }
            catch(Exception ex)
            {
                const string strMethodName = "An exception was caught while executing IsDBUpgradeNeeded(). ";
                m_tracer.Trace(strMethodName, ex);
                throw;
            }
            return bRetVal;
        }
        #endregion


        #region - Private Methods
        /// <summary>
        /// The tracer must be created before InitializeDBUpgrade runs, because that method's catch
        /// block writes the constructor failure through m_tracer.
        /// </summary>
        private void Initialize(string connectionString)
        {
            this.m_tracer = new Obvilix.Console.Common.Tracing("DBUpgrade", "DBUpgradeConsole");
            this.InitializeDBUpgrade(connectionString);
        }

        private void InitializeDBUpgrade(string connectionString)
        {                    
            try
            {
                m_dbUpgrade = new DBUpgrade(connectionString);
            }
            catch (Exception ex)
            {                
                m_tracer.Error(ex);
            }
        }
        #endregion
    
        static int Main(string[] args)
        {            
            // Stays -1 on every argument error: no arguments, an unrecognised keyword, a missing
            // config file or a wrong argument count.
            int retVal = -1;
            EUpgradeConsoleTaskType upgTaskType = EUpgradeConsoleTaskType.Unknown;
            bool bValidArgs = false;

            String connectionString = null;
            
            if (args.Length == 0)
            {
                DBUpgConsStaticHelper.ShowHelp();
                bValidArgs = false;
                return retVal;
            }
            else
            {
                // Both sides are lowercased and the argument is trimmed, so " UPGRADE " and
                // "Upgrade" both select the upgrade task.
                if (args[0].Trim().ToLowerInvariant() == g_UPGRADE_KEYWORD.ToLowerInvariant())
                {   
                    upgTaskType = EUpgradeConsoleTaskType.Upgrade;
                    bValidArgs = true;
                }
                else if (args[0].Trim().ToLowerInvariant() == g_CHECK_KEYWORD.ToLowerInvariant())
                {
                    upgTaskType = EUpgradeConsoleTaskType.Check;
                    bValidArgs = true;
                }
                else
                {
                    DBUpgConsStaticHelper.ShowHelp();
                    bValidArgs = false;
                }
            }

            if (bValidArgs)
            {                
                // The count includes the keyword. For example, "check" alone reads the server
                // config, "check <connstr>" uses the given string, and "check db1 SQLEXP" builds a
                // string from host db1 and instance SQLEXP.
                switch(args.Length)
                {
                    case 1:
                        {
                            try
                            {
                                connectionString = DBUpgConsStaticHelper.GetConnectionStringFromServerConfigFile();
                                bValidArgs = true;
                            }
                            catch (FileNotFoundException)
                            {
                                DBUpgConsStaticHelper.ShowErrorMessage("The Obvilix Core Server config file cannot be found. ");
                                bValidArgs = false;
                            }
                        }
                        break;
                    case 2:
                        {
                            // The argument is used verbatim, with no parsing or validation of its
                            // contents.
                            connectionString = args[1];  
                            bValidArgs = true;
                        }
                        break;
                    case 3:
                        {
                            String serverHostName = args[1];
                            String serverInstanceName = args[2];
                            connectionString = DBUpgConsStaticHelper.GetConnectionString(serverHostName, serverInstanceName);
                            bValidArgs = true;                            
                        }
                        break;
                    default:
                        {
                            // Reached with four or more arguments.
                            DBUpgConsStaticHelper.ShowErrorMessage("Invalid number of arguments");
                            bValidArgs = false;
                        }
                        break;
                }
            }

            if (bValidArgs)
            {
                // If the DBUpgrade constructor throws, the error is traced and m_dbUpgrade stays
                // null. The later call then throws inside the try blocks of UpgradeDB or
                // CheckIfUpgradeDBNeeded, and that is traced; UpgradeDB reports it as a false
                // result, while the check failure is reported below as g_RETVAL_UPGRADE_FAIL.
                DBUpgradeConsole upgrConsole = new DBUpgradeConsole(connectionString);
                switch(upgTaskType)
                {
                    case EUpgradeConsoleTaskType.Upgrade:
                        {
                            if (upgrConsole.UpgradeDB())
                            {
                                retVal = g_RETVAL_UPGRADE_SUCCESS;
                            }
                            else
                            {
                                retVal = g_RETVAL_UPGRADE_FAIL;
                            }
                        }
                        break;
                    case EUpgradeConsoleTaskType.Check:
                        {
                            try
                            {
                                if(upgrConsole.CheckIfUpgradeDBNeeded())
                                {
                                    DBUpgConsStaticHelper.ShowMessage("Database needs to be upgraded. ");      
                                    retVal = g_RETVAL_CHECK_UPGRADE_NEEDED;
                                }
                                else
                                {
                                    DBUpgConsStaticHelper.ShowMessage("Database does not need to be upgraded. ");
                                    retVal = g_RETVAL_CHECK_UPGRADE_NOT_NEEDED;
                                }
                            }
                            catch (Exception)
                            {
                                DBUpgConsStaticHelper.ShowErrorMessage("The database upgrade check could not be completed. ");
                                retVal = g_RETVAL_UPGRADE_FAIL;
                            }
                        }
                        break;
                    default:
                        {
                        }
                        break;
                }                
            }
            return retVal;
        }

        public static string g_UPGRADE_KEYWORD = "upgrade";
        public static string g_CHECK_KEYWORD = "check";

        /// <summary>
        /// Exit codes are public mutable statics: 100 means an upgrade is needed, 0 means none is
        /// needed, 1 means the upgrade succeeded, and -20 means the upgrade or check failed.
        /// Reassigning them changes what Main returns.
        /// </summary>
        public static int g_RETVAL_CHECK_UPGRADE_NEEDED = 100;
        public static int g_RETVAL_CHECK_UPGRADE_NOT_NEEDED = 0;
        public static int g_RETVAL_UPGRADE_SUCCESS = 1;
        public static int g_RETVAL_UPGRADE_FAIL = -20;
    }

    public class DBUpgConsStaticHelper
    {
        /// <summary>
        /// Either the config directory or the file inside it being absent raises a
        /// FileNotFoundException with no message. When both exist, the connection string comes from
        /// the ServerConfig singleton's DataStore, not from reading the checked path here.
        /// </summary>
        public static string GetConnectionStringFromServerConfigFile()
        {
            // Never returned as empty, because both failure branches throw before the return.
            string serverConfigConnectionString = String.Empty;

            if (Directory.Exists(Obvilix.Server.Common.ServerConstants.ServerConfigPath))
            {
                // The file path is joined with a literal backslash, so ServerConfigPath is
                // expected not to end with a separator.
                if (File.Exists(Obvilix.Server.Common.ServerConstants.ServerConfigPath + "\\ServerConfig.xml"))
                {
                    serverConfigConnectionString = Obvilix.Server.Common.ServerConfig.Instance.DataStore.ConnectionString;
                }
                else
                {
                    throw new FileNotFoundException();
                }
            }
            else
            {
                throw new FileNotFoundException();
            }
            return serverConfigConnectionString;
        }

        /// <summary>
        /// The host and instance are inserted unescaped, joined by a backslash. Example: host "db1"
        /// and instance "SQLEXP" give "Data Source=db1\SQLEXP; Initial Catalog=ObvilixCore;
        /// Integrated Security=true; Pooling=true; User Instance=false; Connect Timeout=20 ",
        /// ending with a trailing space. Windows authentication is always used, with a 20-second
        /// timeout.
        /// </summary>
        public static string GetConnectionString(string serverHostName, string serverInstanceName)
        {            
            System.Text.StringBuilder strConnection = new System.Text.StringBuilder();
            strConnection.AppendFormat("Data Source={0}\\{1};", serverHostName, serverInstanceName);
            strConnection.Append(" ");
            strConnection.Append("Initial Catalog=ObvilixCore;");
            strConnection.Append(" ");
            strConnection.Append("Integrated Security=true;");
            strConnection.Append(" ");
            strConnection.Append("Pooling=true;");
            strConnection.Append(" ");
            strConnection.Append("User Instance=false;");
            strConnection.Append(" ");
            strConnection.Append("Connect Timeout=20");
            strConnection.Append(" ");

            return strConnection.ToString();
        }

        public static void ShowHelp()
        {
        	Version myVersion = Assembly.GetExecutingAssembly().GetName().Version;

            String strVersion = myVersion.Major.ToString() + "." + myVersion.Minor.ToString();

            Console.WriteLine();
            Console.WriteLine("=====================================================");                       
            Console.WriteLine(string.Format("Obvilix Database Upgrade Console Utility (Version {0})", strVersion));
            Console.WriteLine("=====================================================");            
            Console.WriteLine();
            Console.WriteLine("This utility will upgrade the Obvilix Database to the latest version. ");
            Console.WriteLine();
            Console.WriteLine("   SYNTAX: ");
            Console.WriteLine("     DBUpgradeConsole Upgrade [ConnectionString]  | [DBHostName  DBInstanceName]");            
            Console.WriteLine();
            Console.WriteLine("   Where: ");
            Console.WriteLine("   [Connection string] is \"Data Source=<DBHostName>\\<DBInstanceName>; ");
            Console.WriteLine("                     Initial Catalog=ObvilixCore; Integrated Security=<bool>;");
            Console.WriteLine("                     Pooling=<bool>; User Instance=<bool>; ");
            Console.WriteLine("                     Connect Timeout=<secs>)\"");
            Console.WriteLine("   [DBHostName]      is the name of the Database server");
            Console.WriteLine("   [DBInstanceName]  is the name of the Database Instance on the Database Server");
            Console.WriteLine("                     hosting the Obvilix database");                        
            Console.WriteLine();
            Console.WriteLine("------------------------------------------------------");
            Console.WriteLine();
        }

        /// <summary>
        /// Writes to standard error rather than standard output, so the message stays separate from
        /// redirected normal output; for example, "Invalid number of arguments" becomes "Error:
        /// Invalid number of arguments".
        /// </summary>
        public static void ShowErrorMessage(string message)
        {
            string strError = string.Format("Error: {0}", message);
            Console.Error.WriteLine(strError);
        }

        /// <summary>
        /// Writes to standard output with the console-name prefix; for example, "Database needs to
        /// be upgraded. " prints as "DBUpgradeConsole: Database needs to be upgraded. ".
        /// </summary>
        public static void ShowMessage(string message)
        {
            Console.WriteLine(string.Format("{0}: {1}", DB_UPGRADE_CONSOLE_NAME, message));
        }

        private static string DB_UPGRADE_CONSOLE_NAME = "DBUpgradeConsole";
    }
}
