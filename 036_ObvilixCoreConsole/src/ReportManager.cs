/*
 * Keeps a saved catalogue of reports and lets callers create, check in, inspect, edit, move,
 * extract, delete and upgrade them. Each report is one zip archive in the console's reports
 * directory. A new report starts as a checked-out working directory under a temp folder.
 * CheckinReport zips that directory together with a serialized Meta-Info.bin and writes the whole
 * Reports dictionary to ReportsList.dat under the common application data folder; later edits open
 * the archive directly with Ionic.Zip. Some file names are stored under a SHA-1 based name, and a
 * FileNamesMap.bin entry in the archive maps those names back to the originals on extraction and
 * listing. Each public method that changes the catalogue or an archive raises ReportNodeUpdated,
 * RepositoryUpdated or both.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System.Threading;
using System.Xml;

namespace Obvilix.Core.Console
{
	/// <summary>
	/// Implements both the report operations and the change events, sharing the Reports dictionary
	/// and one event lock.
	/// </summary>
	public sealed class ReportManager : IReportManager, IReportManagerEvents
	{
        #region Variables

        /// <summary>
        /// Error texts carried by the ConsoleException instances this class throws.
        /// </summary>
        private const string ERR_INVALID_REPORT_ID      = "Invalid report id. Report Manager cannot find report for given report id.";
        private const string ERR_INVALID_REPORT_INFO    = "Invalid ReportInfo object. This object is not avaiable in Report Manager's list.";
        private const string ERR_INVALID_REPORT_PATH    = "Unable to find report in it's repository location";
        private const string ERR_FILE_NOT_FOUND         = "File not found";
        private const string ERR_CANNOT_CHECKIN_SAME_REPORT = "The same report id can only ever be checked in once";
        private const string ERR_INVALID_OLD_REPORT_PATH = "Invalid report path. Make sure that Old report path is not null or empty and file also exists on the specified location.";

        /// <summary>
        /// File names used inside each report archive and for the catalogue file; the relative
        /// directory sits under the common application data folder.
        /// </summary>
        private const string META_INFO_FILE_NAME        = "Meta-Info.bin";
        private const string FILE_NAMES_MAP_FILE_NAME   = "FileNamesMap.bin";
        private const string REPORTS_LIST_FILE_NAME     = "ReportsList.dat";
        private const string REPORTS_LIST_RELATIVE_DIR  = @"Obvilix\Obvilix Core 3\Console\Reports";


        //Keys specific to old report meta info xml file
        private const string OLD_META_INFO_FILE_NAME = "MetaInfo.xml";
        /// <summary>
        /// XPath locations read from the metadata XML of a pre-upgrade report archive; each node's
        /// data is read from its "value" attribute.
        /// </summary>
        private const string NODE_REPORTNAME = @"ObvilixEnterpriseConsole_ReportMetaInformation/ReportName";
        private const string NODE_PRODUCTID = @"ObvilixEnterpriseConsole_ReportMetaInformation/Productid";
        private const string NODE_REPORTID = @"ObvilixEnterpriseConsole_ReportMetaInformation/ReportId";
        private const string NODE_ACTIONID = @"ObvilixEnterpriseConsole_ReportMetaInformation/ActionId";
        private const string NODE_XMLFILENAME = @"ObvilixEnterpriseConsole_ReportMetaInformation/XmlFilename";
        private const string NODE_HTMLFILENAME = @"ObvilixEnterpriseConsole_ReportMetaInformation/HtmlFilename";

        private Tracing m_Tracer;

        /// <summary>
        /// The in-memory catalogue keyed by report id. It is replaced wholesale when
        /// ReportsList.dat is loaded, and it is written back to disk only by SaveReportInfoList.
        /// </summary>
        public Dictionary<ReportId, ReportInfo> Reports { get; private set; }

        #endregion Variables

		#region Constructor

        /// <summary>
        /// Builds the catalogue from disk at construction time.
        /// </summary>
        public ReportManager()
        {
            Reports = new Dictionary<ReportId, ReportInfo>();
            m_Tracer = new Tracing("CoreConsole", "ReportManager");
            // Runs before loading because validating the loaded list builds archive paths from
            // ConsoleConfig.ReportsDir.
            ConsoleConfig.Initialize();
            LoadReportInfoList();
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Explicit interface events whose add and remove take m_ObjectLock, so subscriptions from
        /// several threads do not lose handlers.
        /// </summary>
        event EventHandler IReportManagerEvents.ReportNodeUpdated
        {
            add { lock (m_ObjectLock) { ReportNodeUpdatedEvent += value; } }
            remove { lock (m_ObjectLock) { ReportNodeUpdatedEvent -= value; } }
        }

        event EventHandler IReportManagerEvents.RepositoryUpdated
        {
            add { lock (m_ObjectLock) { RepositoryUpdatedEvent += value; } }
            remove { lock (m_ObjectLock) { RepositoryUpdatedEvent -= value; } }
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a null invocation.
        /// </summary>
        void RaiseReportNodeUpdatedEvent(ReportInfo reportInfo)
        {
            EventHandler eventHandler = ReportNodeUpdatedEvent;
            if (eventHandler != null)
            {
                ReportManagerEventArgs eventArgs = new ReportManagerEventArgs();
                if (reportInfo != null)
                {
                    // Handlers receive a clone rather than the instance held in Reports.
                    eventArgs.ReportInfo = reportInfo.Clone() as ReportInfo;
                }
                else
                {
                    eventArgs.ReportInfo = null;
                }
                eventHandler(this, eventArgs);
            }
        }

        /// <summary>
        /// Signals a change to the repository as a whole, so no ReportInfo is attached.
        /// </summary>
        void RaiseRepositoryUpdatedEvent()
        {
            EventHandler eventHandler = RepositoryUpdatedEvent;
            if (eventHandler != null)
            {
                ReportManagerEventArgs eventArgs = new ReportManagerEventArgs();
                eventArgs.ReportInfo = null;
                eventHandler(this, eventArgs);
            }
        }

        event EventHandler ReportNodeUpdatedEvent;
        event EventHandler RepositoryUpdatedEvent;
 
        /// <summary>
        /// Initialized as a field, so it exists before the constructor runs and before any
        /// subscription.
        /// </summary>
        private object m_ObjectLock = new object();

        #endregion Events

        #region Helper Methods

        /// <summary>
        /// Get the Directory to store the report
        /// </summary>
        private string GetLocalDirectoryFromRepositoryLocation(RepositoryLocation repoLocation)
        {
            // Only RepositoryLocation.ConsoleMachine is supported. It maps to
            // ConsoleConfig.ReportsDir, which is created if missing, and any other value throws a
            // ConsoleException.
            string dirPath = "";

            if (repoLocation == RepositoryLocation.ConsoleMachine)
            {
				dirPath = ConsoleConfig.ReportsDir;
				if (!Directory.Exists(dirPath))
					Directory.CreateDirectory(dirPath);
            }
            else
            {
                throw new ConsoleException("in GetDirectoryFromRepositoryLocation, invalid/unknown repoLocation");
            }

            return dirPath;
        }

        /// <summary>
        /// gets reportPath given reportInfo
        /// </summary>
        private bool GetReportPath(ReportInfo reportInfo, ref string reportPath)
        {
            // The archive path is <reports dir>\<report id><zip suffix>. It is assigned even when
            // the file does not exist, and the return value only says whether it does, so callers
            // may use the path to create a new archive.
            reportPath = GetLocalDirectoryFromRepositoryLocation(reportInfo.RepositoryLocation);
            reportPath = Path.Combine(reportPath, reportInfo.ReportId.ToString() + ConsoleConstants.ReportZipFileSuffix); 

            return File.Exists(reportPath);
        }

        /// <summary>
        /// gets reportPath given reportId
        /// </summary>
        private bool GetReportPath(ReportId reportId, ref string reportPath)
        {
            // Indexes Reports directly, so an unknown id throws KeyNotFoundException; public
            // callers check ContainsKey first.
            return GetReportPath(Reports[reportId], ref reportPath);
        }

        /// <summary>
        /// gets report directory given reportInfo
        /// </summary>
        private bool GetReportDir(ReportInfo reportInfo, ref string reportDir)
        {
            // All reports in one repository location share one directory, so this does not depend
            // on the report id.
            reportDir = GetLocalDirectoryFromRepositoryLocation(reportInfo.RepositoryLocation);

            return Directory.Exists(reportDir);
        }

        /// <summary>
        /// gets report directory given reportId
        /// </summary>
        private bool GetReportDir(ReportId reportId, ref string reportDir)
        {
            return GetReportDir(Reports[reportId], ref reportDir);
        }

        private string GetReportManagerMetaInfoPath()
        {
            // Creates the catalogue directory on demand so the first save does not fail; the
            // returned path is <CommonApplicationData>\<relative dir>\ReportsList.dat.
            string metaInfoFileDir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), REPORTS_LIST_RELATIVE_DIR);
            if (!Directory.Exists(metaInfoFileDir))
                Directory.CreateDirectory(metaInfoFileDir);
            
            return Path.Combine(metaInfoFileDir, REPORTS_LIST_FILE_NAME);
        }

        string TemporaryReportDirectory
        {
            get
            {
                // A "temp" folder beside ReportsList.dat. This getter does not create it.
                return Path.Combine(Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), 
                    REPORTS_LIST_RELATIVE_DIR), "temp");
            }
        }

        private string GetTempPathForReport(ReportId reportId)
        {
            // Per-report working directory, e.g. <temp>\<report id>; used for new reports,
            // extraction and upgrades.
            return Path.Combine(TemporaryReportDirectory, reportId.ToString());
        }

        public string GetReportPathForAttachment(ReportId reportId)
        {
            string reportPath = string.Empty;

            // Returns an empty string for an unknown id. For a known id it returns the archive
            // path even when the file is missing, since the existence result is ignored.
            if (Reports.ContainsKey(reportId))
            {
                GetReportPath(Reports[reportId], ref reportPath);
            }

            return reportPath;
        }

		private void LoadReportInfoList()
		{
			string metaInfoListPath = GetReportManagerMetaInfoPath();
            // No catalogue file yet, as on a first run, leaves Reports as the empty dictionary
            // created in the constructor.
            if (!File.Exists(metaInfoListPath))
            {
                m_Tracer.Trace("ReportManager is not able to find meta-info list");
                return;
            }

			Stream fs = new FileStream(metaInfoListPath, FileMode.Open);
			BinaryFormatter formatter = new BinaryFormatter();
			// Replaces the whole dictionary with the saved one; whatever was in Reports before is
			// dropped.
			Reports = formatter.Deserialize(fs) as Dictionary<ReportId, ReportInfo>;
			fs.Close();

			// Drops entries whose archive no longer exists, so the rest of the class can assume
			// that a listed checked-in report has a file.
			ValidateReportsList();
		}

        /// <summary>
        /// Removes the entries in the list which are not found in the Repository
        /// </summary>
        private void ValidateReportsList()
        {
            // Ids are collected first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws.
            ArrayList indicesToRemove = new ArrayList();
            string reportPath = string.Empty;

            foreach (ReportInfo ri in Reports.Values)
            {
                // Checked-out reports have no archive yet, so they are also removed here when the
                // catalogue is loaded.
                if (!GetReportPath(ri, ref reportPath))
                {
                    indicesToRemove.Add(ri.ReportId);
                }
            }

            foreach (ReportId index in indicesToRemove)
            {
                Reports.Remove(index);
            }
        }

        private void SaveReportInfoList()
        {
            // FileMode.Create truncates, so each save rewrites the full catalogue from the current
            // Reports contents.
            Stream fs = new FileStream(GetReportManagerMetaInfoPath(), FileMode.Create);
            BinaryFormatter formatter = new BinaryFormatter();            

            formatter.Serialize(fs, Reports);
            fs.Close();
        }

        /// <summary>
        /// Reads a report's Meta-Info.bin from an extracted directory and points TempDir at that
        /// directory, since its files now live there.
        /// </summary>
        private ReportInfo LoadReportInfo(string reportDir)
        {
            Stream fs = new FileStream(Path.Combine(reportDir, META_INFO_FILE_NAME), FileMode.Open);
            BinaryFormatter formatter = new BinaryFormatter();
            ReportInfo res = formatter.Deserialize(fs) as ReportInfo;
            fs.Close();

            res.TempDir = reportDir;

            return res;
        }

        private bool SaveReportInfo(ReportInfo reportInfo, string reportDir)
        {
            // Overwrites any Meta-Info.bin already in the directory; the result is always true
            // when no exception is thrown.
            Stream fs = new FileStream(Path.Combine(reportDir, META_INFO_FILE_NAME), FileMode.Create);
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(fs, reportInfo);
            fs.Close();

            return true;
        }

        /// <summary>
        /// Adds one hashed-name to original-name pair to the map stored inside an open archive,
        /// working through a file in tempPath. It returns false, after tracing, on any exception,
        /// including a duplicate key from Dictionary.Add when that hashed name is already mapped.
        /// </summary>
        private bool UpdateFileNamesMap(string fileNameHash, string fileName, Ionic.Zip.ZipFile zip, string tempPath)
        {
            string filePath = Path.Combine(tempPath, FILE_NAMES_MAP_FILE_NAME);            

            try
            {
                // Extracts the archive's current map into filePath, or gives null when the archive
                // has none.
                Dictionary<string, string> fileNamesMap = GetFileNamesMap(filePath, zip);
                if (fileNamesMap == null)
                    fileNamesMap = new Dictionary<string, string>();

                fileNamesMap.Add(fileNameHash, fileName);

                // Writes the map file into tempPath. When the extraction above left a map there,
                // its entries are merged in as well.
                SaveFileNamesMap(fileNamesMap, tempPath);

                // The old map entry is removed before the fresh file is added, so the archive
                // keeps one map entry. The caller must save the archive for the change to persist.
                if (zip.EntryFileNames.Contains(FILE_NAMES_MAP_FILE_NAME))
                    zip.RemoveEntry(FILE_NAMES_MAP_FILE_NAME);

                zip.UpdateFile(filePath, ".");
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Exception handled during ReportManager.UpdatefileNamesMap, returning false", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the map from an archive through a scratch file under the temp folder and deletes
        /// that file afterwards, so nothing is left on disk.
        /// </summary>
        private Dictionary<string, string> GetFileNamesMap(Ionic.Zip.ZipFile zip)
        {
            string storagePath = Path.Combine(TemporaryReportDirectory, FILE_NAMES_MAP_FILE_NAME);

            Dictionary<string, string> fileNamesMap = GetFileNamesMap(storagePath, zip);

            if (File.Exists(storagePath))
                File.Delete(storagePath);

            return fileNamesMap;
        }

        /// <summary>
        /// Extracts the map entry to fileNamesMapPath, rewinds the same stream and deserializes
        /// from it. Returns null when the archive has no map entry or when any step throws; the
        /// exception is only traced as a warning.
        /// </summary>
        private Dictionary<string, string> GetFileNamesMap(string fileNamesMapPath, Ionic.Zip.ZipFile zip)
        {
            Dictionary<string, string> fileNamesMap = null;

            try
            {
                if (zip.EntryFileNames.Contains(FILE_NAMES_MAP_FILE_NAME))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    Stream fs = new FileStream(fileNamesMapPath, FileMode.Create);
                    if (zip.ContainsEntry(FILE_NAMES_MAP_FILE_NAME))
                    {
                        zip[FILE_NAMES_MAP_FILE_NAME].Extract(fs);
                        fs.Seek(0, SeekOrigin.Begin);

                        fileNamesMap = formatter.Deserialize(fs) as Dictionary<string, string>;
                        fs.Close();
                        fs = null;
                    }
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Warning("Exception during ReportManager.GetFileNamesMap()", ex);
            }

            return fileNamesMap;
        }

        /// <summary>
        /// An empty or null map writes nothing and returns false, so a report with no renamed files
        /// gets no map file, unless one is already in the directory.
        /// </summary>
        private bool SaveFileNamesMap(Dictionary<string, string> fileNamesMap, string reportDir)
        {
            if (fileNamesMap == null || fileNamesMap.Count == 0)
                return false;

            string filePath = Path.Combine(reportDir, FILE_NAMES_MAP_FILE_NAME);
            Stream fsRead = null;
            Stream fs = null;
            Dictionary<string, string> oldFileNamesMap = null;

            BinaryFormatter formatter = new BinaryFormatter();

            try
            {
                // Loads the map already on disk so it can be merged. A read failure is ignored,
                // and the new map is then saved on its own.
                if (File.Exists(filePath))
                {
                    fsRead = new FileStream(filePath, FileMode.Open);

                    if (fsRead != null && fsRead.Length > 0)
                    {
                        oldFileNamesMap = formatter.Deserialize(fsRead) as Dictionary<string, string>;
                    }

                    if (fsRead != null)
                        fsRead.Close();

                    fsRead = null;
                }
            }
            catch (Exception) { }

            try
            {
                if (oldFileNamesMap != null)
                {
                    string key = string.Empty;

                    // Merge rule: entries in the new map win. An old entry is added only when its
                    // hashed name is not already a key. For example, old {A:x, B:y} and new {B:z}
                    // give {B:z, A:x}.
                    foreach (string name in oldFileNamesMap.Keys)
                    {
                        key = name.Clone() as string;
                        if (!fileNamesMap.ContainsKey(key))
                            fileNamesMap.Add(key, oldFileNamesMap[name].Clone() as string);
                    }
                }

                // Overwrites the map file with the merged result; a failure here returns false.
                fs = new FileStream(filePath, FileMode.Create);
                formatter.Serialize(fs, fileNamesMap);
                fs.Close();
                fs = null;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {                
                if (fsRead != null)
                    fsRead.Close();

                if (fs != null)
                    fs.Close();
           }

            return true;
        }

        /// <summary>
        /// Reads FileNamesMap.bin from an extracted report directory. Returns null when the file is
        /// absent or cannot be deserialized, and callers treat null as meaning no renames.
        /// </summary>
        private Dictionary<string, string> GetFileNamesMap(string reportDir)
        {
            string filePath = Path.Combine(reportDir, FILE_NAMES_MAP_FILE_NAME);
            Stream fs = null;
            Dictionary<string, string> fileNamesMap = null;

            try
            {
                if (File.Exists(filePath))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    fs = new FileStream(filePath, FileMode.Open);
                    fileNamesMap = formatter.Deserialize(fs) as Dictionary<string, string>;
                    fs.Close();
                    fs = null;
                }
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }

            return fileNamesMap;
        }

        private void AddToReportsList(ReportInfo reportInfo)
        {
            // Dictionary.Add throws when the id is already listed. Unlike the delete and update
            // helpers, this does not save the catalogue; the entry reaches disk at the next
            // SaveReportInfoList call.
            Reports.Add(reportInfo.ReportId, reportInfo);        
            return;
        }

        private void DeleteFromReportsList(ReportId reportId)
        {
            // Removes the entry and persists the catalogue at once.
            Reports.Remove(reportId);           
            SaveReportInfoList();
            return;
        }

        private void UpdateReportsList(ReportInfo reportInfo)
        {
            // Replaces or adds the entry by id and persists the catalogue at once.
            Reports[reportInfo.ReportId] = reportInfo;
            SaveReportInfoList();
            return;
        }

        /// <summary>
        /// Returns path in archive by trimming drive volume name (e.g. 'C:') and swapping slashes
        /// </summary>
        private string TrimVolumeAndSwapSlashes(string pathName)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(pathName))
                return pathName;

            // A one-character path only has its slash swapped, e.g. "\" becomes "/".
            if (pathName.Length < 2)
                return pathName.Replace('\\', '/');
            
            string result = pathName;

            //Check for volume character (':') - 'Xyz:\DummyReportPath\Filename.ext'
            if (pathName.Length > 2 && pathName[1] == ':' && pathName[2] == '\\')
            {
                result = pathName.Substring(3);
            }

            // Archive entry names use forward slashes, so this makes the result match zip entry
            // names.
            result = result.Replace('\\', '/');

            return result;
        }

        #endregion Helper Methods

        #region IReportManager Members

        /// <summary>
        /// Add the reportInfo to the list of reports and set state to check In
        /// </summary>
        /// <param name="initialReportInfo"></param>
        public void CreateReport(ref ReportInfo initialReportInfo)
        {
            // Uses the default per-report temp directory.
            CreateReport(ref initialReportInfo, null);
        }

        /// <summary>
        /// Create temp directory to store files until current report instance is checked in.
        /// </summary>
        public void CreateReport(ref ReportInfo initialReportInfo, string tempDir)
        {
            // The assert only traces; the next line still dereferences initialReportInfo.
            m_Tracer.Assert(initialReportInfo != null, "CreateReport");

            if (string.IsNullOrEmpty(tempDir))
            {
                // An empty or null tempDir falls back to <temp>\<report id>.
                tempDir = GetTempPathForReport(initialReportInfo.ReportId);
            }

            initialReportInfo.TempDir = tempDir;

            if (!Directory.Exists(initialReportInfo.TempDir))
            {
                Directory.CreateDirectory(initialReportInfo.TempDir);
            }

            // A new report is checked out. It has no archive until CheckinReport zips its working
            // directory.
            initialReportInfo.ReportState = EReportState.ReportStateCheckOut;
            AddToReportsList(initialReportInfo);

            // The catalogue file is not written here, so a report that is never checked in is not
            // kept across a reload: validation drops entries without an archive.
            RaiseReportNodeUpdatedEvent(initialReportInfo);
        }

        /// <summary>
        /// Compress the temporary directory making the report available to the users
        /// </summary>
        public void CheckinReport(ref ReportInfo reportInfo, bool deleteTempDir)
        {
            // Check-in is one-way. The report must already be listed from CreateReport, and a
            // report whose passed object is already in the checked-in state is refused.
            m_Tracer.Assert(reportInfo != null, "CheckinReport");

            if (!Reports.ContainsKey(reportInfo.ReportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_INFO);
            }

            if (reportInfo.ReportState == EReportState.ReportStateCheckIn)
            {
                throw new ConsoleException(ERR_CANNOT_CHECKIN_SAME_REPORT);
            }

            // Both the caller's object and the stored entry are marked, because they need not be
            // the same instance.
            reportInfo.ReportState = EReportState.ReportStateCheckIn;
            Reports[reportInfo.ReportId].ReportState = EReportState.ReportStateCheckIn;

            // Meta-Info.bin is written into the working directory before the file scan, so it is
            // zipped with the report.
            SaveReportInfo(reportInfo, reportInfo.TempDir);

            string reportPath = string.Empty;
            // Only the path is wanted here; the archive does not exist yet and the existence
            // result is ignored.
            GetReportPath(reportInfo, ref reportPath);

            // Every file in the working tree, including subdirectories, is checked for a name that
            // needs renaming.
            string[] allFilePathsInReport = Directory.GetFiles(reportInfo.TempDir, "*.*", SearchOption.AllDirectories);

            Dictionary<string, string> fileNamesMap = new Dictionary<string, string>();
            
            foreach (string filePathInReport in allFilePathsInReport)
            {
                // The map is keyed by bare file name, so files with the same name in different
                // subfolders share one entry. This works because the hashed name is derived from
                // the original name alone.
                string fileNameHash = EscapeFileName(Path.GetFileName(filePathInReport));
                string storagePath = Path.Combine(Path.GetDirectoryName(filePathInReport), fileNameHash);

                // The names are compared: under Mono, GetDirectoryName turns the backslashes of the directory into slashes.
                if (!fileNameHash.Equals(Path.GetFileName(filePathInReport), StringComparison.CurrentCultureIgnoreCase))
                {
                    // The file is moved to its hashed name by copy and delete, and the map records
                    // hash to original name so extraction and listing can restore it.
                    File.Copy(filePathInReport, storagePath, true);
                    fileNamesMap[fileNameHash] = Path.GetFileName(filePathInReport);

                    if (File.Exists(filePathInReport))
                        File.Delete(filePathInReport);
                }
            }

            // Merges with any map already in the working directory, such as one from an earlier
            // extraction, so older renames stay mapped.
            SaveFileNamesMap(fileNamesMap, reportInfo.TempDir);

            // Zips the whole working directory, including Meta-Info.bin and any map, into the
            // archive path, replacing a file already there.
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                zip.AddDirectory(reportInfo.TempDir);
                zip.Save(reportPath);
            }

            // The catalogue is persisted only after the archive exists, so a reload keeps the
            // entry through validation.
            SaveReportInfoList();

            RaiseReportNodeUpdatedEvent(reportInfo);

            // When the caller keeps the working directory, it still holds the renamed files, not
            // the original names.
            if (deleteTempDir)
            {
                Directory.Delete(reportInfo.TempDir, true);
            }
        }

        /// <summary>
        /// Get ReportInfo from ReportId
        /// </summary>
        public ReportInfo GetReportInfo(ReportId reportId)
        {
            // Returns the stored instance, not a copy, so a caller's changes to it alter the
            // in-memory catalogue.
            m_Tracer.Assert(reportId != null, "GetReportInfo");

            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            return Reports[reportId];
        }

        /// <summary>
        /// Replaces Meta-Info.bin inside an existing archive and updates the catalogue. A
        /// checked-out report has no archive, so it fails with ERR_INVALID_REPORT_PATH.
        /// </summary>
        public void UpdateReportInfo(ReportInfo reportInfo)
        {
            m_Tracer.Assert(reportInfo != null, "UpdateReportInfo");

            string reportPath = string.Empty;

            if (!Reports.ContainsKey(reportInfo.ReportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_INFO);
            }

            // The archive is located through the stored entry, so its RepositoryLocation, not the
            // passed object's, decides where the file is looked for.
            if (!GetReportPath(reportInfo.ReportId, ref reportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }

            // The new metadata is written to a scratch file in the temp folder, put into the
            // archive, and the scratch file is deleted afterwards.
            string fullTmpPath = Path.Combine(TemporaryReportDirectory, META_INFO_FILE_NAME);

            Stream fs = new FileStream(fullTmpPath, FileMode.Create);
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(fs, reportInfo);
            fs.Close();

            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(reportPath))
            {
                zip.RemoveEntry(META_INFO_FILE_NAME);

                zip.UpdateFile(fullTmpPath, ".");
                zip.Save();
            }

            File.Delete(fullTmpPath);

            // The passed object becomes the stored entry, and the catalogue file is rewritten.
            UpdateReportsList(reportInfo);

            RaiseReportNodeUpdatedEvent(reportInfo);
        }

        /// <summary>
        /// Deletes the report identified by its id from the repository
        /// </summary>
        public void DeleteReport(ReportId reportId)
        {
            m_Tracer.Assert(reportId != null, "DeleteReport");

            ReportInfo reportInfo;
            // TryGetValue keeps the object for the events raised after removal.
            if (!Reports.TryGetValue(reportId, out reportInfo))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            // Only checked-in reports have an archive to delete. A checked-out report loses just
            // its catalogue entry, and its working directory is left in place.
            if (reportInfo.ReportState == EReportState.ReportStateCheckIn)
            {
                string reportPath = string.Empty;

                if (!GetReportPath(reportId, ref reportPath))
                {
                    throw new ConsoleException(ERR_INVALID_REPORT_PATH);
                }              

                bool fileDeleted = false;
                int deleteTries = 0;

                // Up to 5 attempts with a 500 ms pause after each failure, at most about 2.5
                // seconds of waiting. If every attempt fails, no exception is raised and the entry
                // is still removed.
                do
                {
                   try
                   {
                       File.Delete(reportPath);
                       fileDeleted = true;
                   }
                   catch (Exception ex)
                   {
                       // delete fails with unhandled exception because file has been swapped to the server at some point and is still in use. A re-try will solve the issue
                       // in case file has been opened by a user report will not be deleted
                       m_Tracer.Trace("\r\n#####******Error deleting report file.#####******",ex);

                       Thread.Sleep(500);
                   }

                   deleteTries++;
                } while (!fileDeleted && deleteTries < 5);
            }

            // Both events fire while the id is still present in Reports; removal and the catalogue
            // save happen only afterwards.
            RaiseReportNodeUpdatedEvent(reportInfo);
            RaiseRepositoryUpdatedEvent();
            DeleteFromReportsList(reportId);
        }

        /// <summary>
        /// Extracts the contents of the report to the specified directory.
        /// Undoes any modification to the ReportInfo, like change in it's repository location.
        /// </summary>
        public ReportInfo ExtractReport(ReportId reportId)
        {
            m_Tracer.Assert(reportId != null, "ExtractReport 1");
            // Extracts into the default <temp>\<report id> directory.
            return ExtractReport(reportId, GetTempPathForReport(reportId));
        }

        /// <summary>
        /// Extracts the contents of the report to the specified directory.
        /// Undoes any modification to the ReportInfo.
        /// </summary>
        public ReportInfo ExtractReport(ReportId reportId, string tempDir)
        {
            m_Tracer.Assert(reportId != null, "ExtractReport 2");

            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            // A null or empty tempDir falls back to the default per-report directory.
            if (string.IsNullOrEmpty(tempDir))
            {
                tempDir = GetTempPathForReport(reportId);                
            }

            // The target is emptied first, so leftover files from an earlier extraction cannot mix
            // with this one.
            if (Directory.Exists(tempDir))
            {
                Directory.Delete(tempDir, true);
            }

            Directory.CreateDirectory(tempDir);

            ReportInfo reportInfo = Reports[reportId];            

            string reportPath = string.Empty;

            if (!GetReportPath(reportInfo, ref reportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }

            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(reportPath))
            {
                // Entries are written out with their stored, possibly hashed, names; the map is
                // applied below.
                zip.ExtractAll(tempDir, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
            }

            // Reads the map that was just extracted; null means no file was renamed at check-in.
            Dictionary<string, string> fileNamesMap = GetFileNamesMap(tempDir);

            if (fileNamesMap != null)
            {                
                foreach (string filePathInReport in Directory.GetFiles(tempDir, "*.*", SearchOption.AllDirectories))
                {
                    string fileNameHash = Path.GetFileName(filePathInReport);

                    // Each hashed file is copied back to its original name in the same folder.
                    // File.Copy without overwrite throws when a file with the original name
                    // already exists.
                    if (fileNamesMap.ContainsKey(fileNameHash))
                    {
                        string destName = Path.Combine(Path.GetDirectoryName(filePathInReport), fileNamesMap[fileNameHash]);
                        System.IO.File.Copy(filePathInReport, destName);

                        if (File.Exists(filePathInReport))
                        {
                            // The hashed copy is removed unless its name equals BaseHtmlFilename,
                            // in which case both names remain.
                            if (!fileNameHash.Equals(reportInfo.BaseHtmlFilename)) //Cannot delete default report html throws an exception if we try to delete this files
                            {
                                File.Delete(filePathInReport);
                            }
                        }
                    }
                }
            }

            // Returns the ReportInfo read from the archive's Meta-Info.bin with TempDir set to the
            // extraction directory, not the instance in Reports.
            reportInfo = LoadReportInfo(tempDir);
            return reportInfo;
        }

        /// <summary>
        /// Moves a report from one port to another within the repository
        /// </summary>
        public void MoveReportWithinRepository(ReportId reportId, RepositoryLocation newLocation)
        {
            m_Tracer.Assert(reportId != null, "MoveReportWithinRepository 1");

            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            // The stored instance itself is changed, so the new location is in the catalogue
            // before UpdateReportInfo runs.
            ReportInfo reportInfo = Reports[reportId];            

            string reportPath = string.Empty;
            if (!GetReportPath(reportId, ref reportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }

            // The order matters: UpdateReportInfo finds the archive through the stored entry's
            // location, so the location must be changed and the file moved before it is called, or
            // its path check would throw.
            reportInfo.RepositoryLocation = newLocation;
            string newReportDir = GetLocalDirectoryFromRepositoryLocation(newLocation);
            // The archive keeps its file name and only changes directory.
            newReportDir = Path.Combine(newReportDir, Path.GetFileName(reportPath));
            File.Move(reportPath, newReportDir);
            UpdateReportInfo(reportInfo);
            RaiseRepositoryUpdatedEvent();
        }

        /// <summary>
        /// Lists the archive's file entries with hashed names translated back to original names.
        /// The map entry itself and directory entries, which end in "/", are skipped.
        /// </summary>
        public IEnumerable<string> GetReportFiles(ReportId reportId)
        {
            m_Tracer.Assert(reportId != null, "GetReportFiles");

            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            List<string> returnValue = new List<string>();
            ReportInfo reportInfo = Reports[reportId];

            string reportPath = string.Empty;
            if (!GetReportPath(reportInfo, ref reportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }

            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(reportPath))
            {
                // Null when the archive has no map, and then all names are returned as stored.
                Dictionary<string, string> fileNamesMap = GetFileNamesMap(zip);

                foreach (string fileName in zip.EntryFileNames)
                {
                    if (fileName.Equals(FILE_NAMES_MAP_FILE_NAME) || fileName.EndsWith("/"))
                        continue;
                    
                    if (fileNamesMap != null)
                    {
                        string fileNameHash = Path.GetFileName(fileName);
                        
                        if (fileNamesMap.ContainsKey(fileNameHash))
                        {
                            // The original name is joined to the entry's directory part with
                            // Path.Combine, so on Windows "Data/<hash>.xml" comes back with a
                            // backslash separator.
                            fileNameHash = Path.Combine(Path.GetDirectoryName(fileName), fileNamesMap[fileNameHash]);
                            returnValue.Add(fileNameHash);
                            continue;
                        }   
                    }
                    
                    returnValue.Add(fileName);                    
               }
            }

            return returnValue;
        }

        /// <summary>
        /// Writes text to a scratch file named after the target and adds it with AddFile, passing
        /// only the target's directory. For example, "Data\notes.txt" is written as
        /// &lt;temp&gt;\&lt;id&gt;\t\notes.txt and added under "Data\".
        /// </summary>
        public void AddFileContents(ReportId reportId, string fileContents, string destFilepathInReport)
        {
            string tempPath = Path.Combine(GetTempPathForReport(reportId), "t"); //the "t" is to make sure that we don't delete the report by accident later on if GetTempPathForReport ever returns a directory named "data"
            Directory.CreateDirectory(tempPath);
            // Backslashes in the caller's path are turned into the platform separator so
            // Path.GetFileName and GetDirectoryName split it on any OS.
            destFilepathInReport = destFilepathInReport.Replace('\\', Path.DirectorySeparatorChar);

            string destName = Path.GetFileName(destFilepathInReport);
            string destDir = Path.GetDirectoryName(destFilepathInReport);
            string tempFileName = Path.Combine(tempPath, destName);

            File.WriteAllText(tempFileName, fileContents);
            // A target with no directory gives an empty destDir, so AddFile receives just the
            // separator, which becomes "/" in the archive root.
            AddFile(reportId, tempFileName, destDir + Path.DirectorySeparatorChar);

            // Both scratch items are removed once the file is in the archive.
            File.Delete(tempFileName);
            Directory.Delete(tempPath);
        }

        /// <summary>
        /// Adds one file to an existing archive under a directory path. A checked-out report has no
        /// archive and fails with ERR_INVALID_REPORT_PATH.
        /// </summary>
        public void AddFile(ReportId reportId, string sourceFilePath, string destPathInReport)
        {
            m_Tracer.Assert(reportId != null, "AddFile1");
            m_Tracer.Assert(!string.IsNullOrEmpty(sourceFilePath), "AddFile2");
            m_Tracer.Assert(destPathInReport != null, "AddFile3");

            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            // The destination must name a directory: after volume trimming and slash swapping it
            // has to end with "/", e.g. "C:\Data\" becomes "Data/". "Data\a.xml" is rejected.
            string atr = TrimVolumeAndSwapSlashes(destPathInReport);
           
            if (!atr.EndsWith("/"))
            {
                throw new ConsoleException("You cannot specify file name in 'destFilePathInReport' parameter. Only support for directories is available.");
            }
            
            string reportPath = string.Empty;
            if (!GetReportPath(reportId, ref reportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }

            // Names that need no escaping are added as they are; others are copied next to the
            // source under the hashed name, mapped, and then added.
            string fileName = EscapeFileName(Path.GetFileName(sourceFilePath));

            string sourceEscapedName = Path.Combine(Path.GetDirectoryName(sourceFilePath), fileName);

            // The names are compared: under Mono, GetDirectoryName turns the backslashes of the directory into slashes.
            if (fileName.Equals(Path.GetFileName(sourceFilePath), StringComparison.CurrentCultureIgnoreCase))
            //Check for preventing duplicate entry for html file present in multiple actions
            {
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(reportPath))
                {
                    zip.AddFile(sourceFilePath, atr);
                    zip.Save();
                }
            }
            else
            {
                File.Copy(sourceFilePath, sourceEscapedName, true);
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(reportPath))
                {
                    // The suffix is concatenated with no separator, so this directory is a sibling
                    // of the temp folder named with that suffix, not a folder inside it.
                    string tempPath = TemporaryReportDirectory + Guid.Empty.ToString("B"); //making sure that if we ever use 'tempPath' during this method call, we don't remove files by accident
                    if (Directory.Exists(tempPath))
                        Directory.Delete(tempPath);
                    Directory.CreateDirectory(tempPath);

                    // The map result is not checked. A hashed name that is already mapped makes
                    // the map update fail, and the file is still added below.
                    UpdateFileNamesMap(fileName, Path.GetFileName(sourceFilePath), zip, tempPath);

                    // Adds the renamed copy, then saves, which writes the map update and the new
                    // file in one save.
                    zip.AddFile(sourceEscapedName, atr);
                    zip.Save();

                    if (Directory.Exists(tempPath))
                        Directory.Delete(tempPath, true);
                }
                if (File.Exists(sourceEscapedName))
                    File.Delete(sourceEscapedName); //cleanup
            }

            RaiseReportNodeUpdatedEvent(Reports[reportId]);
            RaiseRepositoryUpdatedEvent();
        }
        
        /// <summary>
        /// Returns the name unchanged when, with spaces turned into underscores, it is a
        /// well-formed URI string. Otherwise it returns the SHA-1 of the name's UTF-16 bytes as 40
        /// uppercase hex characters plus the original extension, e.g. 40 hex digits followed by
        /// ".xml". The same input always gives the same result, which lets check-in, listing and
        /// deletion agree on entry names.
        /// </summary>
        private static string EscapeFileName(string unescapedName)
        {
            if (string.IsNullOrEmpty(unescapedName))
                return unescapedName;

            // The space replacement is only for this test; the returned name still contains its
            // spaces.
            if (Uri.IsWellFormedUriString(unescapedName.Replace(" ", "_"), UriKind.RelativeOrAbsolute))
                return unescapedName;

            string theExtension = string.Empty;

            // The extension is kept so a hashed file still has its type; only the base name is
            // replaced.
            theExtension = Path.GetExtension(unescapedName);            

            byte[] nameData = new System.Text.UnicodeEncoding().GetBytes(unescapedName);
            System.Security.Cryptography.SHA1CryptoServiceProvider hasher = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            return BitConverter.ToString(hasher.ComputeHash(nameData)).Replace("-", string.Empty) + theExtension;
        }
        
        /// <summary>
        /// Deletes a file from the given location in the report.
        /// </summary>
        public void DeleteFile(ReportId reportId, string filePathInReport)
        {
            m_Tracer.Assert(reportId != null, "DeleteFile 1");
            m_Tracer.Assert(filePathInReport != null, "DeleteFile 2");

            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            string reportPath = string.Empty;

            if (!GetReportPath(reportId, ref reportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }

            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(reportPath))
            {
                string fileName = Path.GetFileName(filePathInReport);
                string directoryName = Path.GetDirectoryName(filePathInReport);
                string path = TrimVolumeAndSwapSlashes(Path.Combine(directoryName, EscapeFileName(fileName)));

                // Matching against EntryFileNames is exact, so the given path must reproduce the
                // stored directory and name.
                if (!zip.EntryFileNames.Contains(path))
                {
                    throw new ConsoleException(ERR_FILE_NOT_FOUND);
                }

                // Only the file entry is removed; any map entry for a hashed name stays in the
                // archive.
                zip.RemoveEntry(path);
                zip.Save();
            }

            RaiseReportNodeUpdatedEvent(Reports[reportId]);
            RaiseRepositoryUpdatedEvent();
        }

        /// <summary>
        /// Extracts a file from within the report to the given location.
        /// </summary>
        public void ExtractFile(ReportId reportId, string filePathInReport, string targetDirectory)
        {
            m_Tracer.Assert(reportId != null, "ExtractFile 1");
            m_Tracer.Assert(!string.IsNullOrEmpty(filePathInReport), "ExtractFile 2");
            m_Tracer.Assert(!string.IsNullOrEmpty(targetDirectory), "ExtractFile 3");

            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            // The target directory is created if needed, so callers may pass a new folder.
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            string reportPath = string.Empty;

            if ( !GetReportPath(reportId, ref reportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }

            // The output file is created or truncated before the entry is looked up, so a missing
            // entry still leaves an empty file behind.
            Stream fs = new FileStream(Path.Combine(targetDirectory, 
                Path.GetFileName(filePathInReport)), FileMode.Create);

            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(reportPath))
            {
                string pathInZip = TrimVolumeAndSwapSlashes(Path.Combine(Path.GetDirectoryName(filePathInReport), EscapeFileName(Path.GetFileName(filePathInReport))));

                if (!zip.EntryFileNames.Contains(pathInZip))
                {
                    throw new ConsoleException(ERR_FILE_NOT_FOUND);
                }

                zip[pathInZip].Extract(fs);
            }

            fs.Close();
        }

        /// <summary>
        /// Converts an older report archive, whose metadata is XML, into the current format. It
        /// reuses the id stored in that XML, replacing any report with the same id, and produces a
        /// checked-in archive, returning true when it completes.
        /// </summary>
        public bool UpgradeOldReport(string oldReportZipPath, ref ReportInfo initialReportInfo)
        {
            m_Tracer.Assert(!string.IsNullOrEmpty(oldReportZipPath), "UpgradeOldReport1");
            m_Tracer.Assert(initialReportInfo != null, "UpgradeOldReport2");

            if (string.IsNullOrEmpty(oldReportZipPath) || !File.Exists(oldReportZipPath))
            {
                throw new ConsoleException(ERR_INVALID_OLD_REPORT_PATH + " Path: " + oldReportZipPath);
            }

            // The old archive's base name selects its metadata file, e.g. "Weekly.zip" means
            // "Weekly.MetaInfo.xml" inside the archive.
            string oldmetaInfoFileName = Path.GetFileNameWithoutExtension(oldReportZipPath);

            // A caller-supplied TempDir is honoured. The directory is wiped and recreated either
            // way, so it must not hold anything worth keeping.
            if (string.IsNullOrEmpty(initialReportInfo.TempDir))
            {
                initialReportInfo.TempDir = GetTempPathForReport(initialReportInfo.ReportId);
            }
            
            string reportTempDir = initialReportInfo.TempDir;

            if (Directory.Exists(reportTempDir))
            {
                Directory.Delete(reportTempDir, true);
            }

            Directory.CreateDirectory(reportTempDir);

            //Extracting Old Report Files.
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(oldReportZipPath))
            {
                zip.ExtractAll(reportTempDir, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
            }

            //Old reports carry no file names map; do not keep one from the archive.
            string extractedMapPath = Path.Combine(reportTempDir, FILE_NAMES_MAP_FILE_NAME);
            // Stops a stray map file from being zipped into the upgraded report, where extraction
            // and listing would treat it as real renames.
            if (File.Exists(extractedMapPath))
                File.Delete(extractedMapPath);

            //Reading XML file.
            string oldMetaInfoFileName = oldmetaInfoFileName + ".MetaInfo.xml";
            string metaInfoFile = Path.Combine(reportTempDir, oldMetaInfoFileName);
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs referenced
            // by the XML.
            doc.XmlResolver = null;
            doc.Load(metaInfoFile);
            XmlNode reportNameNode = doc.SelectSingleNode(NODE_REPORTNAME);
            XmlNode productIdNode = doc.SelectSingleNode(NODE_PRODUCTID);
            XmlNodeList actionList = doc.SelectNodes(NODE_ACTIONID);
            XmlNode xmlNode = doc.SelectSingleNode(NODE_XMLFILENAME);
            XmlNode htmlNode = doc.SelectSingleNode(NODE_HTMLFILENAME);
            XmlNode reportIdProperty = doc.SelectSingleNode(NODE_REPORTID);

            //Updating Old Meta info to New report Object
            initialReportInfo.DisplayName = reportNameNode.Attributes["value"].Value;
            initialReportInfo.Creator = new ProductId(productIdNode.Attributes["value"].Value);
            ReportId reportId = new ReportId(reportIdProperty.Attributes["value"].Value);

            // An existing report with the same id is deleted first, archive included when checked
            // in, so the Add below does not hit a duplicate key.
            if (Reports.ContainsKey(reportId))
            {
                DeleteReport(reportId);
            }
            initialReportInfo.ReportId = reportId;
            

            if (actionList != null && actionList.Count > 0)
            {
                foreach (XmlNode actionNode in actionList)
                {
                    if (actionNode.Attributes != null && actionNode.Attributes.Count > 0)
                    {
                        // Action values are split at the first colon into product and action, e.g.
                        // "Prod:Export" gives product "Prod" and action "Export". A value without
                        // a colon makes IndexOf return -1, so Substring throws.
                        string actionVal = actionNode.Attributes["value"].Value;
                        string productString = actionVal.Substring(0, actionVal.IndexOf(":"));
                        string actionIdString = actionVal.Substring(actionVal.IndexOf(":") + 1);
                        ActionId actionId = new ActionId(new ProductId(productString), actionIdString);
                        initialReportInfo.Actions.Add(actionId);
                    }
                }
            }

            // Every upgraded report also gets email, print and the creator's standard export
            // action, after any actions read from the XML.
            initialReportInfo.Actions.Add(ObvilixCoreConstants.emailReportActionId);
            initialReportInfo.Actions.Add(ObvilixCoreConstants.printReportActionId);

            ActionId exportActionId = new ActionId(initialReportInfo.Creator, ObvilixCoreConstants.standardExportReportActionName);
            initialReportInfo.Actions.Add(exportActionId);
            
            
            initialReportInfo.RawDataFilename = xmlNode.Attributes["value"].Value;
            initialReportInfo.BaseHtmlFilename = htmlNode.Attributes["value"].Value;
            initialReportInfo.IsUpgraded = true;

            // Meta-Info.bin is written into the temp directory so it is zipped below, while the
            // XML metadata is removed and is not carried over.
            SaveReportInfo(initialReportInfo, initialReportInfo.TempDir);

            //Delete downloaded meta info file
            File.Delete(metaInfoFile);
                        
            // The report goes straight to checked in, skipping the checked-out stage that
            // CreateReport uses.
            initialReportInfo.ReportState = EReportState.ReportStateCheckIn;
            AddToReportsList(initialReportInfo);
            string reportPath = string.Empty;
            // Only the path is needed; the new archive is created at it by the zip save that
            // follows.
            GetReportPath(initialReportInfo, ref reportPath);
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                zip.AddDirectory(initialReportInfo.TempDir);
                zip.Save(reportPath);
            }

            // The catalogue is saved after the archive exists, so the entry survives validation on
            // the next load.
            SaveReportInfoList();

            RaiseReportNodeUpdatedEvent(initialReportInfo);

            // The working directory is always removed here, unlike CheckinReport where the caller
            // decides.
            Directory.Delete(initialReportInfo.TempDir, true);

            return true;
        }

        #endregion IReportManager Members

    }
}
