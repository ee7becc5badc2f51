/*
 * Keeps a map from FileId to ManagedFileInfo for files under a repository folder, with temporary
 * files in its tmp subfolder and permanent ones at the root. The permanent entries are saved to an
 * index file with BinaryFormatter. Construction empties tmp and reloads the index, reattaching
 * each entry to this manager and dropping entries whose file is gone; Shutdown empties tmp again
 * and writes the index. New files are written through ManagedFileInfo.SaveFile and only registered
 * once a FileId comes back, and adding, removing, renaming or moving a known file rewrites the
 * index. Map reads and writes take the lock on the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.CoreCommon
{
    public class FileManager : IFileManager
    {
        /// <summary>
        /// Location of the serialized index; only entries whose Location is Permanent are written
        /// there, so temporary entries never survive a restart.
        /// </summary>
        private readonly string m_FileIndexPath;

        private readonly string m_PermanentDirectoryPath;

        private readonly string m_TemporaryDirectoryPath;

        private Tracing Tracer { get; set; }

        //
        // FileLock
        // Access to the Files Dictionary must be synchronized with this object, as 
        // it is accessed from multiple threads.
        // 
        private object FileLock { get { return Files; } }

        /// <summary>
        /// Keyed by FileId; RestorePermanentFiles replaces the whole dictionary with the
        /// deserialized one.
        /// </summary>
        private Dictionary<FileId, ManagedFileInfo> Files { get; set; }

        internal string PermanentDirectoryPath { get { return m_PermanentDirectoryPath; } }

        internal string TemporaryDirectoryPath { get { return m_TemporaryDirectoryPath; } }
        //
        // Constructor and Shutdown
        //
        public FileManager(string indexFilePath, string repositoryPath)
        {
            Tracer = new Tracing("CoreCommon", "FileManager");
            Files = new Dictionary<FileId, ManagedFileInfo>();

            m_FileIndexPath = indexFilePath;
            // With repositoryPath "C:\repo" this gives "C:\repo\tmp\" and "C:\repo\"; both keep a
            // trailing separator because ManagedFileInfo appends its relative name directly.
            m_TemporaryDirectoryPath = repositoryPath + Path.DirectorySeparatorChar + "tmp" + Path.DirectorySeparatorChar;
            m_PermanentDirectoryPath = repositoryPath + Path.DirectorySeparatorChar;

            // Temporary files are cleared before the index is loaded; the index holds no temporary
            // entries, so nothing restored points into tmp.
            DeleteNonPermanentFiles();
            RestorePermanentFiles();
        }

        public void Shutdown()
        {
            // Deleting tmp first and then saving keeps the index limited to permanent files, which
            // stay on disk across restarts.
            DeleteNonPermanentFiles();
            SavePermanentFiles();
            Files.Clear();
        }

        //
        // IFileManager Interface
        //
        public Stream DownloadFile(FileId file)
        {
            if (file == null)
            {
                Tracer.Error("In FileManager.DownloadFile: argument is null");
                return null;
            }

            ManagedFileInfo files;
            // On a miss it returns null and traces the id; on a hit whose file has vanished from
            // disk, it traces the resolved path and also returns null. The caller owns and must
            // dispose the returned read stream.
            if (TryGetFile(file, out files))
            {
                FileInfo info = files.Info;
                if (info.Exists)
                {
                    return info.OpenRead();
                }

                Tracer.Error(String.Format("File '{0}' not found for id {1}", info.FullName, file));

                return null;
            }


            Tracer.Error("Invalid file id: " + file);
            return null;
        }

        /// <summary>
        /// Looks the file up under FileLock, like RemoveFile and UploadFile.
        /// </summary>
        private Boolean TryGetFile(FileId file, out ManagedFileInfo info)
        {
            lock (FileLock)
            {
                return Files.TryGetValue(file, out info);
            }
        }

        /// <summary>
        /// Unknown ids return 0, so a return of 0 does not tell an empty file from a missing id.
        /// </summary>
        public Int64 GetFileSize(FileId file)
        {
            ManagedFileInfo files;
            if (TryGetFile(file, out files))
            {
                FileInfo info = files.Info;
                Tracer.Trace("Returning " + info.Length + " as size of file: " + file);

                return info.Length;
            }

            Tracer.Trace("Cannot find file with id: " + file);
            return 0;
        }

        /// <summary>
        /// Returns the file name only, without its folder; an unknown id gives an empty string.
        /// </summary>
        public String GetFileName(FileId file)
        {
            ManagedFileInfo files;
            if (TryGetFile(file, out files))
            {
                FileInfo info = files.Info;
                Tracer.Trace("Returning " + info.Name + " as the name of the file: " + file);

                return info.Name;
            }

            Tracer.Trace("FileManager.GetFileName: Cannot find file with id: " + file);
            return String.Empty;
        }

        public Boolean FileExists(FileId file)
        {
            if (file == null)
            {
                Tracer.Error("In FileManager.FileExists: argument is null");
                return false;
            }

            ManagedFileInfo files;
            lock (FileLock)
            {
                // An id counts as existing only if it is registered and its file is still on disk
                // at the path recomputed from the current location.
                return (Files.TryGetValue(file, out files) && files.Info.Exists);
            }
        }

        /// <summary>
        /// Returns true only when the entry was found, its file or folder was deleted, and it left
        /// the map; for an unknown id nothing is deleted and false is returned.
        /// </summary>
        public Boolean RemoveFile(FileId file)
        {
            Boolean fileRemoved = false;
            Boolean physicalRemoved = false;

            if (file == null)
            {
                Tracer.Error("in FileManager.RemoveFile, file argument is null");
                return false;
            }

            lock (FileLock)
            {
                ManagedFileInfo managedFileInfo;
                if (Files.TryGetValue(file, out managedFileInfo))
                {
                    // The disk delete runs before the map removal and the index rewrite, all under
                    // the lock. If it throws, the entry stays registered.
                    physicalRemoved = managedFileInfo.Delete();
                    fileRemoved = Files.Remove(file);
                    SavePermanentFiles();
                }
            }

            return fileRemoved && physicalRemoved;
        }

        /// <summary>
        /// Writes the stream to {guid}\remoteName under the chosen location and returns the new id,
        /// or null if the name escapes its folder or the save fails.
        /// </summary>
        public FileId UploadFile(string remoteName, EFileManagerLocation location, Stream fileData)
        {
            //
            // When we save multiple files, it is common for them to have the
            // same name, so here, we use a subdirectory for each file, with
            // a Guid as the name of each directory
            //
            String directoryName = Guid.NewGuid().ToString("B");
            String fileName = directoryName + Path.DirectorySeparatorChar + remoteName;

            ManagedFileInfo info = new ManagedFileInfo(this, location, fileName);

            // For Permanent with repository "C:\repo", locationPath is "C:\repo\" and the allowed
            // folder is "C:\repo\{guid}".
            String locationPath = location == EFileManagerLocation.Temporary ? TemporaryDirectoryPath : PermanentDirectoryPath;
            // A remoteName such as "..\a.txt" resolves to "C:\repo\a.txt", which lies outside
            // "C:\repo\{guid}\", so the upload is refused before anything is written. Reading
            // info.FilePath also creates the location root if it is missing.
            if (!IsInsideDirectory(info.FilePath, locationPath + directoryName))
            {
                Tracer.Error("In FileManager.UploadFile: invalid file name: " + remoteName);
                return null;
            }

            // SaveFile creates the subfolder and returns null on any error; only a non-null id is
            // put into the map.
            FileId fileId = info.SaveFile(Tracer, fileData);

            if (fileId != null)
            {
                lock (FileLock)
                {
                    Files[fileId] = info;
                    SavePermanentFiles();
                }
            }

            return fileId;
        }

        public Boolean Rename(FileId file, string newName)
        {
            Boolean success = false;

            ManagedFileInfo managedFileInfo;
            if (TryGetFile(file, out managedFileInfo))
            {
                Tracer.Trace("Renaming " + managedFileInfo.FileName + " to " + Convert.ToString(newName) + " (file id:" + file + ")");
                // ManagedFileInfo.Rename throws for files it does not own or for names leaving the
                // folder, so those exceptions reach the caller and the index is not rewritten.
                success = managedFileInfo.Rename(newName);
                SavePermanentFiles();
            }
            else
            {
                Tracer.Trace("Cannot find file with id: " + file);
                success = false;
            }

            return success;
        }

        public Boolean Move(FileId file, EFileManagerLocation location)
        {
            Boolean success = false;

            ManagedFileInfo managedFileInfo;
            if (TryGetFile(file, out managedFileInfo))
            {
                Tracer.Trace("Moving " + managedFileInfo.FileName + " to " + location + " (file id:" + file + ")");
                // For an owned file, the whole containing folder is moved; for an external file,
                // only the recorded Location changes. The index is rewritten so a move into or out
                // of Permanent is persisted.
                success = managedFileInfo.Move(location);
                SavePermanentFiles();
            }
            else
            {
                Tracer.Trace("Cannot find file with id: " + file);
                success = false;
            }

            return success;
        }

        public List<FileId> GetFiles()
        {
            lock (FileLock)
            {
                // Returns a copy taken under the lock, so callers can enumerate it while other
                // threads change the map.
                return new List<FileId>(Files.Keys);
            }
        }

        public FileId AddFile(string filePath)
        {
            FileInfo info = new FileInfo(filePath);
            // Registers a file already on disk by its path; it is referenced in place, not copied.
            return AddFile(EFileManagerLocation.Temporary, info);
        }

        public FileId AddFile(EFileManagerLocation location, FileInfo fileInfo)
        {
            if (fileInfo.Exists)
            {
                FileId ID = new FileId();
                lock (FileLock)
                {
                    // The ManagedFileInfo constructor for an existing file marks the entry
                    // Permanent and not owned, so it is written to the index. Removing it later
                    // deletes nothing on disk, and Move never relocates it.
                    Files[ID] = new ManagedFileInfo(this, fileInfo);
                    SavePermanentFiles();
                }

                return ID;
            }

            Tracer.Error("File does not exist: " + fileInfo.FullName);
            return null;
        }

        public FileId AddFile(Stream fileContents)
        {
            // The name is just the braced Guid with no subfolder, so the file lands directly in
            // the tmp root. ManagedFileInfo.Delete removes such a file on its own instead of
            // deleting its folder.
            ManagedFileInfo info = new ManagedFileInfo(this, EFileManagerLocation.Temporary, Guid.NewGuid().ToString("B"));
            FileId fileId = info.SaveFile(Tracer, fileContents);

            if (fileId != null)
            {
                lock (FileLock)
                {
                    Files[fileId] = info;

                    SavePermanentFiles();
                }
            }

            return fileId;
        }

        /// <summary>
        /// Returns the entry's folder, or an empty string for a null or unknown id.
        /// </summary>
        public string GetFileDirectoryPath(FileId fileId)
        {
            string path = string.Empty;

            lock (FileLock)
            {
                if (null == fileId)
                {
                    Tracer.Error("In FileManagerServer.GetFilePath(): fileId parameter is null");
                    return path;
                }

                ManagedFileInfo managedFileInfo;
                if (Files.TryGetValue(fileId, out managedFileInfo))
                {
                    path = managedFileInfo.Info.DirectoryName;
                }
            }
            return path;
        }

        /// <summary>
        /// Same lookup as GetFileDirectoryPath, but returns the full file path.
        /// </summary>
        public string GetFilePath(FileId fileId)
        {
            string path = string.Empty;

            lock (FileLock)
            {
                if (null == fileId)
                {
                    Tracer.Error("In FileManagerServer.GetFilePath(): fileId parameter is null");
                    return path;
                }

                ManagedFileInfo managedFileInfo;
                if (Files.TryGetValue(fileId, out managedFileInfo))
                {
                    path = managedFileInfo.Info.FullName;
                }
            }
            return path;
        }

        /// <summary>
        /// Both paths are made absolute first, so ".." segments are resolved before comparing.
        /// </summary>
        private static bool IsInsideDirectory(string path, string directory)
        {
            string basePath = Path.GetFullPath(directory);
            // The trailing separator keeps "C:\repo\ab\x" from passing as inside "C:\repo\a".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // The comparison ignores case, so paths that differ only in letter case count as the
            // same folder.
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void DeleteNonPermanentFiles()
        {
            if (Directory.Exists(TemporaryDirectoryPath))
            {
                // Deletes the tmp folder recursively, including every temporary file and
                // subfolder.
                Directory.Delete(TemporaryDirectoryPath, true);
            }
        }

        /// <summary>
        /// Failures are traced but not thrown, so a failed save leaves the in-memory map unchanged
        /// and the previous index may be truncated or stale.
        /// </summary>
        private void SavePermanentFiles()
        {
            Dictionary<FileId, ManagedFileInfo> permanentFiles;

            lock (FileLock)
            {
                // The snapshot is taken under the lock; serializing it afterwards keeps file I/O
                // outside the lock held by other threads.
                permanentFiles =
                    Files.Where(pair => pair.Value.Location == EFileManagerLocation.Permanent)
                        .ToDictionary(item => item.Key, item => item.Value);
            }

            try
            {
                FileInfo fileInfo = new FileInfo(m_FileIndexPath);
                if (!fileInfo.Directory.Exists)
                {
                    fileInfo.Directory.Create();
                }

                // Create truncates any existing index, so each save fully replaces the previous
                // list.
                using (Stream fStream = fileInfo.Create())
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Serialize(fStream, permanentFiles);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error("Error saving file manager file list.", ex);
            }
        }

        private void RestorePermanentFiles()
        {
            FileInfo fileInfo = new FileInfo(m_FileIndexPath);
            // A missing or zero-length index is skipped, leaving the empty dictionary from the
            // constructor.
            if (fileInfo.Exists && fileInfo.Length > 0)
            {
                lock (FileLock)
                {
                    try
                    {
                        using (Stream fStream = fileInfo.OpenRead())
                        {
                            BinaryFormatter binaryFormatter = new BinaryFormatter();
                            // The binder resolves ManagedFileInfo when the stream names it under
                            // the type and assembly given in TypeBinder.
                            binaryFormatter.Binder = new TypeBinder();
                            // If deserializing throws, Files keeps its earlier empty dictionary
                            // and the error is only traced.
                            Files = (Dictionary<FileId, ManagedFileInfo>)binaryFormatter.Deserialize(fStream);
                        }

                        // Reattaching the manager must come before EnsureFilesExist, because
                        // checking an owned entry's path reads the manager's folders.
                        RestoreFileManager();
                        EnsureFilesExist();
                    }
                    catch (Exception ex)
                    {
                        Tracer.Error("Error restoring file manager file list.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// m_Manager is NonSerialized, so every deserialized entry arrives without it and cannot
        /// compute its path until this runs.
        /// </summary>
        private void RestoreFileManager()
        {
            lock (FileLock)
            {
                foreach (ManagedFileInfo managedFileInfo in Files.Values)
                {
                    managedFileInfo.m_Manager = this;
                }
            }
        }

        private void EnsureFilesExist()
        {
            lock (FileLock)
            {
                // Iterates a copy of the keys because RemoveFile removes from Files during the
                // loop.
                foreach (FileId fileId in new List<FileId>(Files.Keys))
                {
                    if (!FileExists(fileId))
                    {
                        Tracer.Warning("Removing non-existent file with id: " + fileId + " and path: " + Files[fileId].FilePath);
                        // Each removal also rewrites the index, so after startup the saved list
                        // matches what still exists on disk.
                        RemoveFile(fileId);
                    }
                }
            }
        }


        private class TypeBinder : SerializationBinder
        {
            #region SerializationBinder Members

            /// <summary>
            /// The first check matches an entry whose type name plus simple assembly name equals
            /// currentAssemblyType, and maps it to ManagedFileInfo.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                string currentAssemblyType = "Obvilix.Server.Core.FileManagerServer+ManagedFileInfo, CoreServiceHost";

                // Entries themselves carry the old type name and assembly as separate arguments.
                if (typeName + ", " + new AssemblyName(assemblyName).Name == currentAssemblyType)
                {
                    return typeof(ManagedFileInfo);
                }

                // Generic names, such as the Dictionary's type arguments, embed the matched name
                // inside brackets. The substitution swaps in ManagedFileInfo's current full name
                // and assembly, and the rest is resolved with Type.GetType.
                if (typeName.Contains(currentAssemblyType))
                {
                    Type currentType = typeof(ManagedFileInfo);
                    AssemblyName currentAssemblyName = currentType.Assembly.GetName();

                    typeName = typeName.Replace(currentAssemblyType, currentType.FullName + ", " + currentAssemblyName.Name);
                }
                return Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            }
            #endregion
        }
    }
}
