/*
 * Runs the migration tool's command line. The constructor matches the arguments against the
 * export, import, combined export-and-import and transfer forms, then runs the chosen operation at
 * once, so building the object does the work. Export copies 2.x custom groups and report zips into
 * a scratch folder, zips it and adds a serialized ExportInfo.bin manifest listing the version and
 * every entry name. Import reads that manifest back through a type-restricting binder, checks the
 * entry list and version, rejects entries that resolve outside the 3.x Upgrade folder, extracts
 * there, writes the task owner file and converts reports. Every outcome, including the usage and
 * version text, ends up as a message in m_sError, which the caller prints.
 */
using Obvilix.Core.Console;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Ionic.Zip;

namespace DorvoMex
{
    class ParseCmdLine
    {
        /// <summary>
        /// Version written into every manifest on export; ValidateZipFile rejects any manifest
        /// whose Version differs, and ImportFromFile converts reports only for this value.
        /// </summary>
        const String m_sVersion3 = "3.0.0.0";

        static Tracing g_tracer = new Tracing("DorvoMex", "DorvoMex");

        /// <summary>
        /// Both data folders end with a backslash, which ExportReportsForVersion3 relies on when it
        /// appends "Reports" by plain concatenation. The 2.x folder is the export source and also
        /// hosts the report upgrade scratch folder; the 3.x folder receives the Upgrade folder on
        /// import.
        /// </summary>
        string m_FCC2x_AppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obvilix\Obvilix Core\Console\";
        string m_FC3_AppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obvilix\Obvilix Core 3\Server\";
        /// <summary>
        /// A switch must start with one of these leading characters and have one of the option
        /// letters as its second character; see IsCommand.
        /// </summary>
        String m_sLeadingChars = @"\/-";
        String m_sOptionChars = "tmupvie";
        /// <summary>
        /// Set only by a /u switch; while it stays empty, CreateTaskOwnerFile writes no owner file.
        /// </summary>
        String m_sUsername = "";

        /// <summary>
        /// Single output channel read by Main after construction: holds the usage text, the version
        /// text or the final success or failure message of the command run. Helper methods append
        /// partial errors to it before the final message is written.
        /// </summary>
        public String m_sError = ""; //Error message
        /// <summary>
        /// Bare name used both for the manifest entry inside the zip and for the scratch copy in
        /// the temp folder.
        /// </summary>
        String m_sExportFileName = "ExportInfo.bin";

        //For version3
        String m_tagExportVersionError = "Cannot upgrade files exported from version {0}";
        /// <summary>
        /// Messages ValidateZipFile reports; the version message receives the manifest's version
        /// through its format placeholder.
        /// </summary>
        String m_tagExportInfoNotFound = "ExportInfo file not found.";
        String m_tagFilesMismatch = "Current zip file doesn't have all files listed in Export Info.";
        String m_tagInvalidExportInfoFile = "Invalid ExportInfo file.";
        /// <summary>
        /// Parse command line flags and parameters.
        /// </summary>
        /// <param name="args">Array of comand line arguments.</param>
        public ParseCmdLine(string[] args)
        {
            g_tracer.Trace("In ParseCmdLine ctor, num args is: " + args.Length);

            int iNumArgs = args.Length;
            // With no arguments only the usage text is produced; nothing is exported or imported.
            if (iNumArgs == 0)
            {
                ShowUsage();
                return;
            }

            if ((iNumArgs == 1) && IsCommand(args[0], 'v'))
            {
                ShowVersion();
                return;
            }

            //Valid command options: migrationtool \\import <filename> \\u <username>
            if (((iNumArgs == 2) || ((iNumArgs == 4) && IsCommand(args[2], 'u'))) && IsCommand(args[0], 'i'))
            {
                if (iNumArgs == 4)
                {
                    m_sUsername = args[3];
                }

                // The extension is checked before the installation check, so a wrong name reports
                // the .zip message even when 3.x is absent.
                if (!IsFileNameValid(args[1]))
                {
                    return;
                }

                // Importing needs either the 3.x Console or the 3.x Server, as detected by Program
                // before this object is built.
                if (!Program.IsCoreConsole3Installed && !Program.IsCoreServer3Installed)
                {
                    m_sError = "Failed to import data. Reason: Obvilix Core Console or Server 3.X is not installed";
                    return;
                }

                ImportFromFile(args[1]);
                return;
            }

            // Valid comand options: migrationtool /e /i /u username
            if ((((iNumArgs == 4) && IsCommand(args[2], 'u')) || (iNumArgs == 2)) && IsCommand(args[0], 'e') && IsCommand(args[1], 'i'))
            {
                // Combined form: /e /i [/u <user>]. It is tested before the plain export form,
                // because /e /i also has two arguments and would otherwise be taken as an export
                // to a file named /i, which then fails the .zip check.
                if (iNumArgs == 4)
                {
                    m_sUsername = args[3];
                }

                // Both sides must be present: 2.x as the source and at least one 3.x product as
                // the target.
                if (!(Program.IsFCC2xInstalled) || (!Program.IsCoreConsole3Installed && !Program.IsCoreServer3Installed))
                {
                    m_sError = "Failed to migrate data. Obvilix Core Console 2.X and 3.X (at least Console or Server) both must have to be installed on this machine";
                    return;
                }

                // The round trip goes through a fixed temp zip; a leftover from an earlier run is
                // removed first so the export starts from a new archive.
                string exportFile = Path.Combine(Path.GetTempPath(), "tempUpgradeZip.zip");
                if (File.Exists(exportFile))
                {
                    File.Delete(exportFile);
                }

                // Import runs whatever the export result was, and its result message replaces the
                // export message because both are written to m_sError; the temp zip is deleted
                // afterwards.
                ExportToFile(exportFile);
                ImportFromFile(exportFile);
                File.Delete(exportFile);
                return;
            }

            // Valid comand options: migrationtool /export <filename>
            if ((iNumArgs == 2) && IsCommand(args[0], 'e'))
            {
                if (!Program.IsFCC2xInstalled)
                {
                    m_sError = "Failed to export data. Reason: Obvilix Core Console 2.X is not installed";
                    return;
                }

                // Only a .zip name is accepted; otherwise IsFileNameValid has already set the
                // error.
                if (IsFileNameValid(args[1]))
                {
                    ExportToFile(args[1]);
                }
                return;
            }

            // Valid comand options: migrationtool /transfer [/m] /u <sql username> /p <sql password> <path to database server>
            if ((iNumArgs > 0) && IsCommand(args[0], 't'))
            {
                // Transfer forms: /t and /t /m pass empty user, password and server strings; /t /m
                // /u <user> /p <pwd> <server> has seven arguments and /t /u <user> /p <pwd>
                // <server> has six. A two-argument form whose second argument is not /m still
                // transfers, unmanaged.
                if (iNumArgs <= 2)
                {
                    TransferLogEvents(((iNumArgs > 1) && IsCommand(args[1], 'm')), string.Empty, string.Empty, string.Empty);
                    return;
                }
                else if (iNumArgs == 7 && IsCommand(args[1], 'm') && IsCommand(args[2], 'u') && IsCommand(args[4], 'p'))
                {
                    TransferLogEvents(true, args[3], args[5], args[6]);
                    return;
                }
                else if (iNumArgs == 6 && IsCommand(args[1], 'u') && IsCommand(args[3], 'p'))
                {
                    TransferLogEvents(false, args[2], args[4], args[5]);
                    return;
                }
                else
                {
                    // Any other transfer argument count or switch order falls back to the usage
                    // text.
                    ShowUsage();
                    return;
                }
            }

            // Arguments matching none of the forms, such as /i with three arguments, produce the
            // usage text.
            ShowUsage();
        }


        /// <summary>
        /// Check that the command character is in the command string.
        /// </summary>
        /// <param name="sCmd">Command string.</param>
        /// <param name="cChar">Command character.</param>
        /// <returns>True if command is found, otherwise false.</returns>
        private Boolean IsCommand(string sCmd, char cChar)
        {
            // Lowercasing makes /E and /e equivalent. A switch matches when it has at least two
            // characters, its first character is one of \, / or -, the first option letter
            // anywhere in it sits at index 1, and that letter is cChar. For example /export has
            // 'e' at index 1 and matches 'e'; only the second character decides, so /e, /export
            // and /exit are the same switch, while /x or data.zip does not match.
            String sCmdLower = sCmd.ToLower();
            if (true &&
                (sCmd.Length > 1) &&
                (sCmdLower.IndexOfAny(m_sLeadingChars.ToCharArray()) == 0) &&
                ((1) == sCmdLower.IndexOfAny(m_sOptionChars.ToCharArray())) &&
                (cChar == sCmdLower[1]))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Get the command from the command string.
        /// </summary>
        /// <remarks>
        /// This function assumes a valid command has bee given, you shoule check
        /// that there is a command in the string before calling this function.
        /// </remarks>
        /// <param name="sCmd">Command string.</param>
        /// <returns>Command character.</returns>
        private char GetCommand(string sCmd)
        {
            return sCmd.ToLower()[1];
        }


        /// <summary>
        /// Display application usage help.
        /// </summary>
        private void ShowUsage()
        {
            // The text is returned through m_sError, so Main prints it exactly like an error
            // message.
            String sUsage = Environment.NewLine;

            sUsage += @"usage: migrationtool command [command arguments]" + '\n' + '\r';
            sUsage += "\n\r";
            sUsage += @"available commands:" + '\n' + '\r';
            sUsage += "\n\r";
            sUsage += @"\v[ersion]                         Display current version" + '\n' + '\r';
            sUsage += "\n\r";
            sUsage += @"\e[xport] <filename>               Export Obvilix Core Console v2.x tasks,"+ '\n' + '\r';
            sUsage += @"                                   reports and groups to a ZIP file." + '\n' + '\r';
            sUsage += "\n\r";
            sUsage += @"\e[xport] \i[mport] [\u <UserId>]  Export FCC 2.4 data directly into FC 3.0" + '\n' + '\r';
            sUsage += @"                                   The optional \u switch can be used to" + '\n' + '\r';
            sUsage += @"                                   specify the Obvilix Core 3 User who will";
            sUsage += @"                                       become the owner of all imported tasks." + '\n' + '\r';
            sUsage += @"                                   Use this option when both versions" + '\n' + '\r';
            sUsage += @"                                   have been installed on the same machine" + '\n' + '\r';
            sUsage += "\n\r";
            sUsage += @"\i[mport] <filename> [\u <UserId>] Import tasks, reports, and" + '\n' + '\r';
            sUsage += @"                                   groups from a ZIP file." + '\n' + '\r';
            sUsage += @"                                   The optional \u switch can be used to" + '\n' + '\r';
            sUsage += @"                                   specify the Obvilix Core 3 User who will";
            sUsage += @"                                       become the owner of all imported tasks." + '\n' + '\r';
            sUsage += "\n\r";
            sUsage += @"\t[ransfer] [\m[anaged]] [\u <sql user> \p <sql user password> <path to database server>]" + '\n' + '\r';
            sUsage += @"                                   Transfer database data the Core Console v2.4";
            sUsage += @"                                    database to the Obvilix Core 3.0 database" + '\n' + '\r';
            sUsage += @"                                   where both database exist within the same" + '\n' + '\r';
            sUsage += @"                                   SQL Server instance" + '\n' + '\r';
            sUsage += @"                                   The optional /m switch will only transfer" + '\n' + '\r';
            sUsage += @"                                   data for workstations that are managed in the" + '\n' + '\r';
            sUsage += @"                                   Obvilix Core 3 console." + '\n' + '\r';
            sUsage += @"                                   If optional username, password & database" + '\n' + '\r';
            sUsage += @"                                   server path are supplied then these will be" + '\n' + '\r';
            sUsage += @"                                   assumed to for a SQL Account and the tool" + '\n' + '\r';
            sUsage += @"                                   will attempt to connect to the database" + '\n' + '\r';
            sUsage += @"                                   server using mixed-mode authentication." + '\n' + '\r';
            sUsage += @"                                   If no username and password are supplied" + '\n' + '\r';
            sUsage += @"                                   then this command will attempt to connect to" + '\n'+ '\r';
            sUsage += @"                                   the database server using Windows" + '\n' + '\r';
            sUsage += @"                                   Authentication.";

            m_sError = sUsage;
        }


        /// <summary>
        /// Display usage information.
        /// </summary>
        private void ShowVersion()
        {
            m_sError = "Version 3.0";
        }

        
        /// <summary>
        /// Validate the file name given on the command line.
        /// </summary>
        /// <param name="fileName">file name to validate.</param>
        /// <returns>True if file name is valid, otherwise false.</returns>
        private bool IsFileNameValid(string fileName)
        {
            // Only the extension is checked, compared case-insensitively, so DATA.ZIP passes;
            // whether the file exists or the path is writable is left to the export or import.
            string fileExtension = Path.GetExtension(fileName);
            if (!".zip".Equals(fileExtension, StringComparison.CurrentCultureIgnoreCase))
            {
                m_sError = "Import/export file name must have a '.zip' extension.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Transfers events from version 2.4 to 3.0. Note: the tool has to execute this command on the same physical machine.
        /// </summary>
        /// <param name="bManaged">True if transfer should be done only for managed.</param>
        private bool TransferLogEvents (bool bManaged, string userId, string password, string databaseServerPath)
        {
            bool bWasTransferSucceed = false;
            try
            {
                // The move itself happens in Move24LogHistory; the success flag is set only if it
                // returns without throwing, and the data store is disposed either way.
                using (ConsoleDataStoreAccess dsa = ConsoleDataStoreAccess.CreateSpecialDataStore())
                {
                    Console.Write("Started to transfer log events from version 2.4 to version 3.0.\n\nPlease wait...");
                    dsa.Move24LogHistory(bManaged, userId, password, databaseServerPath);
                    bWasTransferSucceed = true;
                }
            }
            catch (Exception ex)
            {
                // A DataStoreException supplies its ORIGINALDESCRIPTION as the error text; any
                // other exception supplies its Message.
                if (ex is DataStoreException)
                {
                    DataStoreException dataStoreEx = (DataStoreException) ex;
                    m_sError = dataStoreEx.ORIGINALDESCRIPTION;
                }
                else
                {
                    m_sError = ex.Message;
                }
            }
            // The error captured above is wrapped into the final failure message, or replaced by
            // the success text.
            m_sError = bWasTransferSucceed ? ("Successfully transfered log events.") : ("\n\nFailed to transfer log events. Error: " + m_sError);
            return bWasTransferSucceed;
        }


        /// <summary>
        /// Writes the manifest into an already saved zip and saves it again; any exception yields
        /// false, which ExportToFile takes as a failed export.
        /// </summary>
        private bool AddExportInfoToZipFile3(ZipFile zip)
        {
            try
            {
                string exportInfoFile = Path.Combine(Path.GetTempPath(), m_sExportFileName);

                // The entry is added before FilesList is taken so that the list names
                // ExportInfo.bin itself. ValidateZipFile compares the list against all zip
                // entries, the manifest included, and without this the counts would differ by one.
                if (!zip.EntryFileNames.Contains(m_sExportFileName))
                {
                    zip.AddFile(exportInfoFile, ".");
                }

                ExportInfo3 exportInfo = new ExportInfo3()
                {
                    Version = m_sVersion3,
                    FilesList =  new ReadOnlyCollection<string>(zip.EntryFileNames.ToList())
                };

                // FileMode.Create overwrites any manifest left in the temp folder; the entry added
                // above is then refreshed from this file by UpdateFile before Save.
                Stream stream = new FileStream(exportInfoFile, FileMode.Create);
                BinaryFormatter serializer = new BinaryFormatter();
                serializer.Serialize(stream, exportInfo);
                stream.Close();

                zip.UpdateFile(exportInfoFile, ".");
                zip.Save();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Exports FCC2.x custom groups and reports to a zip file
        /// </summary>
        /// <param name="exportZipfile">Name of ZIP file to create.</param>
        /// <returns>True if export succeeded, otherwise false.</returns>
        private bool ExportToFile(string exportZipfile)
        {
            // Success depends only on writing the manifest. Errors from copying groups or reports
            // are appended to m_sError but leave the flag unchanged, and the final success message
            // then replaces them.
            bool bWasExportSucceed = false;
            try
            {
                // Without the 2.x data folder nothing is created and the export fails with that
                // folder named in the message.
                if (Directory.Exists(m_FCC2x_AppDataDir))
                {
                    if (File.Exists(exportZipfile))
                    {
                        File.Delete(exportZipfile);
                    }

                    // The scratch Upgrade folder is deleted and recreated so the zip holds only
                    // files copied by this run.
                    string tempExportDir = Path.Combine(m_FCC2x_AppDataDir, "Upgrade");
                    if (Directory.Exists(tempExportDir))
                    {
                        Directory.Delete(tempExportDir, true);
                    }
                    Directory.CreateDirectory(tempExportDir);

                    CustomGroupsConvertToVersion3(tempExportDir);
                    ExportReportsForVersion3(tempExportDir);

                    // The folder contents are zipped and saved before AddExportInfoToZipFile3,
                    // which needs the entry names to build the manifest and saves the archive a
                    // second time.
                    using (ZipFile zip = new ZipFile(exportZipfile))
                    {
                        zip.AddDirectory(tempExportDir);
                        zip.Save();

                        bWasExportSucceed = AddExportInfoToZipFile3(zip);
                    }

                    // Removing the scratch folder is best effort; a failure here does not affect
                    // the result.
                    try
                    {
                        Directory.Delete(tempExportDir, true);
                    }
                    catch
                    { }
                }
                else
                {
                    m_sError = "Unable to find FCC 2.x application data directory: " + m_FCC2x_AppDataDir;
                    bWasExportSucceed = false;
                }
            }
            catch (Exception ex)
            {
                g_tracer.Error("Exception in Migration Tool", ex);
                // Appended, not assigned, so partial errors recorded by the copy helpers stay in
                // front of the exception message.
                m_sError += ex.Message;
            }
            m_sError = bWasExportSucceed ? ("Successfully exported to zip file.") : ("\n\nFailed to export to zip file. Error: " + m_sError);
            return bWasExportSucceed;
        }

        /// <summary>
        /// True when both lists are non-null, have the same count and every name in the first
        /// occurs in the second; any exception counts as a mismatch. For example, a manifest
        /// listing a.zip and ExportInfo.bin matches a zip holding exactly those two entries, but a
        /// zip with an extra entry fails on the count.
        /// </summary>
        private bool CompareFileList(ICollection<string> filesList1, ICollection<string> filesList2)
        {
            bool result = false;

            try
            {
                if ((filesList1 != null) && (filesList2 != null) && (filesList1.Count == filesList2.Count))
                {
                    foreach (var item in filesList1)
                    {
                        if (!filesList2.Contains(item))
                        {
                            return false;
                        }
                    }

                    result = true;
                }
            }
            catch (Exception)
            { }


            return result;
        }
        /// <summary>
        /// Validates the content of an exported zip file
        /// </summary>
        /// <param name="zip">Zip file to validate.</param>
        /// <param name="sError">Receives the error message.</param>
        /// <param name="exportInfo">Receives the export information read from the zip file.</param>
        /// <returns>True if the zip file is valid, otherwise false.</returns>
        private bool ValidateZipFile(ZipFile zip, ref string sError, ref ExportInfoBase exportInfo)
        {
            try
            {
                // The manifest entry is first extracted to a scratch file in the temp folder,
                // overwriting any earlier copy, then reopened for deserialization.
                string exportInfoFile = Path.Combine(Path.GetTempPath(), m_sExportFileName);

                Stream stream = new FileStream(exportInfoFile, FileMode.Create);
                // A zip without the manifest entry is rejected at once, before anything is
                // deserialized.
                if (zip.EntryFileNames.Contains(m_sExportFileName))
                {
                    zip[m_sExportFileName].Extract(stream);
                }
                else
                {
                    //Export info file doesn't exist
                    sError = m_tagExportInfoNotFound;
                    stream.Close();
                    return false;
                }
                stream.Close();
                
                stream = new FileStream(exportInfoFile, FileMode.Open);
                BinaryFormatter deserializer = new BinaryFormatter();
                // The binder limits which types the stream may name; any other type throws, and
                // the catch below turns that into the invalid ExportInfo message.
                deserializer.Binder = new ExportInfoBinder();
                exportInfo = deserializer.Deserialize(stream) as ExportInfoBase;
                stream.Close();

                if (exportInfo != null)
                {
                    //check to see that all files mentioned in exportInfo are there
                    if (!CompareFileList(exportInfo.FilesList, zip.EntryFileNames))
                    {
                        // The file list is checked first and the version only if the list matches,
                        // so a zip failing both reports just the mismatch.
                        sError = m_tagFilesMismatch;
                    }
                    //Check for export file version
                    else if (!(m_sVersion3.Equals(exportInfo.Version)))
                    {
                        // For example, a manifest with Version 2.4 yields "Cannot upgrade files
                        // exported from version 2.4"; a null version leaves the number blank.
                        sError += String.Format(m_tagExportVersionError, (exportInfo.Version != null) ? exportInfo.Version : "");
                    }
                }
            }
            catch (Exception)
            {
                sError =  m_tagInvalidExportInfoFile;
            }

            // Valid means no check wrote an error, which relies on the caller passing sError in
            // empty.
            return sError.Equals(String.Empty) ? true : false;
        }
        /// <summary>
        /// Imports the console data from a ZIP file.
        /// </summary>
        /// <param name="sFileName">Name of ZIP file.</param>
        private bool ImportFromFile(string sFileName)
        {
            String sError = "";

            try
            {
                // A missing file is reported as "No such file found." and nothing else is touched.
                if (File.Exists(sFileName))
                {
                    using (ZipFile zip = ZipFile.Read(sFileName))
                    {
                        //read the input file content and check contents and version
                        ExportInfoBase exportInfo = null;
                        // Validation must pass before anything is written to the 3.x folder.
                        if (ValidateZipFile (zip, ref sError, ref exportInfo))
                        {
                            string tempUpgradeDir = Path.Combine(m_FC3_AppDataDir, "Upgrade");
                            // Every entry is checked before extraction; the first one resolving
                            // outside the Upgrade folder stops the loop, and the import returns
                            // without extracting anything.
                            foreach (ZipEntry entry in zip.Entries)
                            {
                                if (!IsEntryInsideFolder(tempUpgradeDir, entry.FileName))
                                {
                                    sError = "Zip file contains an entry that points outside the upgrade folder: " + entry.FileName;
                                    break;
                                }
                            }
                            if (sError != "")
                            {
                                return ReportImportResult(sError);
                            }
                            // Existing files in the Upgrade folder are overwritten without
                            // prompting.
                            zip.ExtractAll(tempUpgradeDir, ExtractExistingFileAction.OverwriteSilently);
                            // The owner file is written after extraction, so a TasksOwner.txt
                            // inside the zip is replaced when /u was given.
                            CreateTaskOwnerFile(Path.Combine(m_FC3_AppDataDir, "Upgrade"));
                            // The manifest is removed from the extracted files so only data files
                            // remain in the Upgrade folder.
                            File.Delete(Path.Combine(tempUpgradeDir, m_sExportFileName));

                            if ((exportInfo.Version == m_sVersion3) && 
                                Program.IsCoreConsole3Installed)
                            {
                                ReportsConvertToVersion3(tempUpgradeDir);
                            }
                        }
                    }
                }
                else
                {
                    sError = "No such file found.";
                }
            }
            catch (Exception ex)
            {
                // Any exception, from reading the zip through extraction, becomes the import
                // error.
                sError = ex.Message;
            }

            return ReportImportResult(sError);
        }

        /// <summary>
        /// Turns an error string into the final m_sError message; an empty string means success and
        /// returns true.
        /// </summary>
        private bool ReportImportResult(string sError)
        {
            m_sError = sError == "" ? ("Successfully imported from zip file.") : ("\n\nFailed to import from zip file. Error: " + sError);
            return sError == "";
        }

        /// <summary>
        /// Resolves entryName against folder and accepts it only if the full path stays under that
        /// folder. The base always ends in one separator, so C:\Data\Upgrade2\x does not pass as
        /// inside C:\Data\Upgrade. For example, ..\x.txt resolves to C:\Data\x.txt and is rejected,
        /// while r.zip resolves to C:\Data\Upgrade\r.zip and is accepted. A rooted entry name
        /// replaces the base in Path.Combine and is rejected unless it already points inside. The
        /// comparison ignores case, as Windows paths do.
        /// </summary>
        private static bool IsEntryInsideFolder(string folder, string entryName)
        {
            string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(baseDir, entryName));
            return target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies  UserDefinedGroups.bin2 from the source path
        /// </summary>
        /// <param name="tempExportDir">destination folder path</param>
        private void CustomGroupsConvertToVersion3(string tempExportDir)
        {
            try
            {
                // A missing UserDefinedGroups.bin2 is not an error. The file is copied under the
                // same name with overwrite, and failures are appended to m_sError without stopping
                // the export.
                string CustomGroupFile2X = Path.Combine(m_FCC2x_AppDataDir, "UserDefinedGroups.bin2");
                
                if (File.Exists(CustomGroupFile2X))
                {
                    string CustomGroupFile3x = Path.Combine(tempExportDir, "UserDefinedGroups.bin2");
                    File.Copy(CustomGroupFile2X, CustomGroupFile3x, true);
                }
            }
            catch (Exception ex)
            {
                m_sError += "\n\nFailed to load old custom groups data. Error: " + ex.Message;
            }
        }
        
        /// <summary>
        /// Export Reports
        /// </summary>
        /// <param name="tempExportDir">File Path</param>
        private void ExportReportsForVersion3(string tempExportDir)
        {
            try
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
                // Collects report zips by the console's report suffix from the 2.x Reports folder.
                // The path is built by concatenation and relies on the trailing backslash of the
                // data folder; a missing Reports folder throws and is recorded as a failed reports
                // load.
                string[] reportFiles2x = Directory.GetFiles(m_FCC2x_AppDataDir + @"Reports", "*" + ConsoleConstants.ReportZipFileSuffix);

                foreach (string reportPath2x in reportFiles2x)
                {
                    string reportPath3x = Path.Combine(tempExportDir, Path.GetFileName(reportPath2x));
                    // Copied without overwrite into the freshly recreated scratch folder, keeping
                    // the file name.
                    File.Copy(reportPath2x, reportPath3x);
                }
            }
            catch (Exception ex)
            {
                m_sError += "\n\nFailed to load old reports data. Error: " + ex.Message;
            }
        }
       
        /// <summary>
        /// Convert reports to version 3
        /// </summary>
        private void ReportsConvertToVersion3(string oldReportsDir)
        {
            try
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
                string[] reportFiles2x = Directory.GetFiles(oldReportsDir, "*" + ConsoleConstants.ReportZipFileSuffix);

                // Each report zip in the extracted folder is passed to
                // ReportManager.UpgradeOldReport with a fresh ReportInfo. The zip is deleted only
                // when the upgrade returns true, so a report whose upgrade returns false stays in
                // the folder. The temporary folder lies under the 2.x data directory, and an
                // exception stops the remaining reports.
                foreach (string reportPath2x in reportFiles2x)
                {
                    ReportInfo reportInfo = new ReportInfo();
                    reportInfo.TempDir = Path.Combine(m_FCC2x_AppDataDir, @"Reports\Tmp");
                    reportInfo.RepositoryLocation = RepositoryLocation.eRepository;
                    ReportManager reportMgr = new ReportManager();
                    if (reportMgr.UpgradeOldReport(reportPath2x, ref reportInfo))
                    {
                        File.Delete(reportPath2x);
                    }
                }
            }
            catch (Exception ex)
            {
                m_sError += "\n\nFailed to load old reports data. Error: " + ex.Message;
            }
        }

        
        /// <summary>
        /// Writes the user who will own the imported tasks to TasksOwner.txt
        /// </summary>
        private void CreateTaskOwnerFile(string tempUpgradeDir)
        {
            // The owner file is written only when /u supplied a user; StreamWriter replaces any
            // existing TasksOwner.txt.
            if (!string.IsNullOrEmpty(m_sUsername))
            {
                TextWriter tw = new StreamWriter(Path.Combine(tempUpgradeDir, "TasksOwner.txt"));
                if (tw != null)
                {
                    tw.WriteLine(m_sUsername);
                    tw.Flush();
                    tw.Close();
                    tw = null;
                }
            }
        }

        /// <summary>
        /// Restricts deserialization of the export info file to the expected types.
        /// </summary>
        private sealed class ExportInfoBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the assembly-qualified name without throwing; an unresolved name gives
            /// null, which matches none of the allowed types and so also ends in
            /// SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                // Only the two manifest classes and the string collection types a serialized
                // FilesList may contain are let through.
                if (type == typeof(ExportInfo3) || type == typeof(ExportInfoBase) ||
                    type == typeof(ReadOnlyCollection<string>) || type == typeof(List<string>) || type == typeof(string[]))
                {
                    return type;
                }
                throw new SerializationException("Unexpected type in ExportInfo file.");
            }
        }
    }
}
