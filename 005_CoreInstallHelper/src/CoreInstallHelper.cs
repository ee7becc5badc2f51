/*
 * Downloads and silently installs a SQL Server Express edition picked by OS version, showing
 * progress in a small always-on-top dialog. When the form loads it starts a background thread that
 * downloads the setup, runs it elevated, waits for it to finish and then, on success, opens a
 * console and deletes the setup files. The worker thread updates the UI only through Invoke
 * wrappers. It shows errors in modal message boxes and always closes the form when it ends.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Net;
using Obvilix.Console.Common;

namespace CoreInstallHelper
{
    public partial class CoreInstallHelper : Form
    {
        /// <summary>
        /// The resource manager is set up only once, guarded by its InitializeDone flag. It must be
        /// ready before the worker thread calls GetString for the status and error texts.
        /// </summary>
        public CoreInstallHelper()
        {
            InitializeComponent();

            if (false == ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
        }

        /// <summary>
        /// Control.Invoke is synchronous and the message box is modal, so the worker thread blocks
        /// here until the user dismisses the error.
        /// </summary>
        private void ShowErrorMessage(String errorMsg)
        {
            this.Invoke((MethodInvoker)(() =>
            {
                MessageBox.Show(this, errorMsg, "Core Setup Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }));
        }

        /// <summary>
        /// The label is updated through Invoke because the caller runs on the worker thread, not
        /// the UI thread.
        /// </summary>
        private void SetStatusText(string status)
        {
            lblStatus.Invoke((MethodInvoker)(() =>
            {
                lblStatus.Text = status;
            }));
        }

        /// <summary>
        /// Runs on the worker thread started in CoreInstallHelper_Load, which passes the form as
        /// the thread argument.
        /// </summary>
        private static void InstallSQLExpress(object obj)
        {
            CoreInstallHelper form = obj as CoreInstallHelper;
            // Without a form there is nowhere to report to and nothing to close, so the method
            // only traces and returns.
            if (null == form)
            {
                Trace.WriteLine("In InstallSqlExpress(). form == NULL");
                return;
            }

            // Declared outside the try so the catch block can name the server even if the failure
            // happens before a version is selected.
            String sqlServerName = "SQL Server";

            try
            {
                String sqlSetupDownloadURL;
                String sqlSetupCommandLine;                
                
                // The setup is told to extract into this folder through its /x: switch, and the
                // folder is deleted recursively after a successful install.
                String extractionFolder = Path.Combine(Path.GetTempPath(), "SQLExtractionFolder");                
                String sqlSetupDownloadLinkFor2008 = @"https://downloads.example/req/Redirector.aspx?id=400";
                String sqlSetupNameFor2008 = "SQL Server 2008 R2";
                String sqlSetupCommandLineFor2008 = String.Format("/x:\"{0}\" /q /ACTION=\"Install\" /ROLE=\"AllFeatures_WithDefaults\" /IACCEPTSQLSERVERLICENSETERMS=\"True\" /INSTANCENAME=\"SQLEXPRESS2K8\" /NPENABLED=\"1\" /SQLSVCACCOUNT=\"NT AUTHORITY\\NetworkService\" /SQLSVCSTARTUPTYPE=\"Automatic\" /TCPENABLED=\"1\" /INDICATEPROGRESS=\"True\"", extractionFolder);

                String sqlSetupDownloadLinkFor2016 = @"https://downloads.example/req/Redirector.aspx?id=403";
                String sqlSetupNameFor2016 = "SQL Server 2016";
                String sqlSetupCommandLineFor2016 = String.Format("/x:\"{0}\" /q /ACTION=\"INSTALL\" /FEATURES=\"SQL\" /INSTANCENAME=\"MSSQLSERVER2016\" /SQLSVCACCOUNT=\"NT AUTHORITY\\SYSTEM\" /IACCEPTSQLSERVERLICENSETERMS=\"True\" /NPENABLED=\"1\" /SQLSVCSTARTUPTYPE=\"Automatic\" /TCPENABLED=\"1\" /INDICATEPROGRESS=\"True\" /ADDCURRENTUSERASSQLADMIN=\"True\" /SQLSYSADMINACCOUNTS=\"NT AUTHORITY\\SYSTEM\"", extractionFolder);
                
                // Select the download URL and commandline required for the respective OS.
                Version osVersion = Environment.OSVersion.Version;
                // For example, OS version 6.3 compares as at least 6.2 and gets the 2016 setup,
                // while 6.1 gets the 2008 R2 setup.
                if (osVersion >= new Version(6, 2))
                {
                    sqlSetupDownloadURL = sqlSetupDownloadLinkFor2016;
                    sqlSetupCommandLine = sqlSetupCommandLineFor2016;
                    sqlServerName = sqlSetupNameFor2016;
                }
                else
                {
                    sqlSetupDownloadURL = sqlSetupDownloadLinkFor2008;
                    sqlSetupCommandLine = sqlSetupCommandLineFor2008;
                    sqlServerName = sqlSetupNameFor2008;
                }

                // The download always goes to this fixed name in the temp folder, whichever
                // version is chosen.
                String sqlSetupPath = Path.Combine(Path.GetTempPath(), "SQLEXPR_x64_ENU.exe");
                Trace.WriteLine("In InstallSqlExpress(). Going to download SQLExpress at" + sqlSetupPath);
                form.SetStatusText(String.Format(ConsoleResourceMgr.GetString("tag_Downloading"), sqlServerName));

                // Download file and perform Install.
                WebClient webClient = new WebClient();
                // DownloadFile blocks until the download ends and throws on failure, which lands
                // in the catch block.
                webClient.DownloadFile(sqlSetupDownloadURL, sqlSetupPath);

                if (false == File.Exists(sqlSetupPath))
                {
                    Trace.WriteLine("In InstallSqlExpress(). File not exists" + sqlSetupPath);
                    form.ShowErrorMessage(String.Format(ConsoleResourceMgr.GetString("tag_DownloadFailed"), sqlServerName));
                    return;
                }
                
                Process process = new Process();                
                process.StartInfo.FileName = sqlSetupPath;
                process.StartInfo.Arguments = sqlSetupCommandLine;
                // The runas verb takes effect only when shell execute is enabled; it asks Windows
                // to start the setup elevated.
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.Verb = "runas";
                // Stays -1 if the process does not start, so the failure message then reports -1
                // as the exit code.
                int retVal = -1;
                
                Trace.WriteLine("In InstallSqlExpress(). Going to Launch setup '" + sqlSetupPath + "' with comadline '" + sqlSetupCommandLine);

                if (true == process.Start())
                {
                    form.SetStatusText(String.Format(ConsoleResourceMgr.GetString("tag_Installing"), sqlServerName));
                    Trace.WriteLine("In InstallSqlExpress(). Launched setup '" + sqlSetupPath + "' with comadline '" + sqlSetupCommandLine + "' PID : " + process.Id.ToString());
                    // Blocks the worker thread for the whole install, while the marquee progress
                    // bar keeps animating on the UI thread.
                    process.WaitForExit();
                    retVal = process.ExitCode;
                    Trace.WriteLine(String.Format("In InstallSqlExpress(). Wait process done PID : {0} retVal = {1}", process.Id.ToString(), retVal));
                }
                else
                {
                    Trace.WriteLine("In InstallSqlExpress(). Failed to launch.");
                }

                // Only exit code 0 counts as success. Any other code, or -1 from a failed start,
                // shows the error with that code.
                if (0 == retVal)
                {
                    Trace.WriteLine("\nIn InstallSqlExpress(). Done Installation.");
                    form.SetStatusText(String.Format(ConsoleResourceMgr.GetString("tag_Installed"),sqlServerName));
                    // Launch FCC MMC
                    form.LaunchFCCMMC();
                    // Delete Setup files.
                    File.Delete(sqlSetupPath);
                    Directory.Delete(extractionFolder, true);
                }
                else
                {
                    Trace.WriteLine("\nFailed to Install setup.");
                    form.ShowErrorMessage(String.Format(ConsoleResourceMgr.GetString("tag_InstallFailedError"), sqlServerName, retVal));
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("In InstallSqlExpress(). Got Exception = " + e.Message);
                form.ShowErrorMessage(String.Format(ConsoleResourceMgr.GetString("tag_InstallFailedException"), sqlServerName, Environment.NewLine, e.Message));
            }
            finally
            {
                // Runs on every path after the download begins, including errors, so the dialog
                // never stays open once the worker is done.
                form.Close();
            }
        }

        /// <summary>
        /// Starts mmc.exe with the console .msc file and returns true if it started. Exceptions are
        /// only traced and give false.
        /// </summary>
        private bool LaunchFCCMMC()
        {
            bool bRetVal = false;
            try
            {
                Trace.WriteLine("In LaunchFCCMMC(). Going to launch MMC");
                String component = "mmc.exe";

                // The .msc file is found under the Program Files folder and quoted, because its
                // path contains spaces.
                String mscfileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Obvilix\Obvilix Core 3\Console\Obvilix Core Console.msc");
                String arguments = "\"" + mscfileName + "\"";
                
                Process process = new Process();
                process.StartInfo.FileName = component;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.UseShellExecute = false;

                Trace.WriteLine("In LaunchFCCMMC(). Going to Launch setup '" + component + "' with comadline '" + arguments);
                
                if (true == process.Start())
                {                    
                    Trace.WriteLine("In LaunchFCCMMC(). Launched setup '" + component + "' with comadline '" + arguments + "' PID : " + process.Id.ToString());
                    bRetVal = true;
                }
                else
                {
                    Trace.WriteLine("In LaunchFCCMMC(). Failed to Launch setup '" + component + "' with comadline '" + arguments);
                    ShowErrorMessage("\nFailed to launch FCC. Try to Launch manually.\n");
                }               
            }
            catch (Exception e)
            {
                Trace.WriteLine("In LaunchFCCMMC(). Got Exception = " + e.Message);
            }
            return bRetVal;
        }

        /// <summary>
        /// The install runs on a separate thread so the form stays responsive and can process the
        /// Invoke calls coming from the worker.
        /// </summary>
        private void CoreInstallHelper_Load(object sender, EventArgs e)
        {
            Thread worker = new Thread(InstallSQLExpress);
            // A background thread does not keep the process alive once the form has closed.
            worker.IsBackground = true;
            worker.Start(this);
        }
    }
}
