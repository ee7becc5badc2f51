/*
 * Represents one file known to FileManager and performs its disk operations. An owned file lives
 * under the manager's temporary or permanent folder at the relative InternalName; an external file
 * is fixed at InternalFullPath. The path is recomputed from the manager's folder for the current
 * Location on every access, so owned entries need m_Manager set, which FileManager restores after
 * deserializing. Owned files in their own subfolder are moved and deleted as that whole folder.
 * External files are never moved or deleted on disk, and renaming one throws.
 */
using System;
using System.Runtime.Serialization;
using System.IO;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.CoreCommon
{
    [Serializable]
    [DataContract]
    internal class ManagedFileInfo
    {
        /// <summary>
        /// Not serialized; the manager sets it again after loading the index, and until then
        /// FilePath cannot be computed for owned files.
        /// </summary>
        [NonSerialized] internal FileManager m_Manager;

        [DataMember] private string InternalName { get; set; }

        [DataMember] private string InternalFullPath { get; set; }

        /// <summary>
        /// Only the existing-file constructor sets InternalFullPath, so entries made from a
        /// location and a name are the owned ones.
        /// </summary>
        private bool FileOwner { get { return InternalFullPath == null; } }

        private FileManager Manager { get { return m_Manager; } }

        public string FileName { get { return Info.Name; } }

        public string FilePath
        {
            get
            {

                if (FileOwner)
                {
                    // For example, "C:\repo\tmp\" plus "{guid}\a.txt" gives
                    // "C:\repo\tmp\{guid}\a.txt"; this also creates the location root if it is
                    // missing.
                    return GetLocationPath(Location) + InternalName;
                }

                return InternalFullPath;
            }
        }

        public FileInfo Info
        {
            // A new FileInfo on each access, so Exists and Length reflect the disk at that moment.
            get { return new FileInfo(FilePath); }
        }

        [DataMember] public EFileManagerLocation Location { get; private set; }

        /// <summary>
        /// Copy buffer of 1048576 bytes used by SaveFile.
        /// </summary>
        private static int SaveFileChunkSize = 1024 * 1024;

        public ManagedFileInfo(FileManager manager, EFileManagerLocation location, string fileName)
        {
            m_Manager = manager;
            Location = location;
            InternalName = fileName;
        }

        public ManagedFileInfo(FileManager manager, FileInfo existingFile)
        {
            m_Manager = manager;
            InternalFullPath = existingFile.FullName;
            InternalName = existingFile.Name;
            Location = EFileManagerLocation.Permanent;
        }

        public Boolean Move(EFileManagerLocation location)
        {
            // Only owned files are relocated; external files keep their path, and only Location is
            // updated.
            if (location != Location && FileOwner)
            {
                String currentDirectory = Info.DirectoryName;

                // The target folder is resolved from the new location; Location changes only after the move.
                // Move the entire directory containing this file to new location
                String destinationDirectory = new FileInfo(GetLocationPath(location) + InternalName).DirectoryName;
                // Moves the file's whole containing folder, such as "{guid}", into the other
                // location root. For a file stored directly in a root, this folder is the root
                // itself.
                Directory.Move(currentDirectory, destinationDirectory);
            }

            Location = location;
            // Always reports success; failures of Directory.Move surface as exceptions instead.
            return true;
        }

        public Boolean Rename(string newName)
        {
            if (!FileOwner)
            {
                throw new InvalidOperationException("Cannot rename a file that the FileManager does not own");
            }

            FileInfo info = Info;
            String destination = info.DirectoryName + Path.DirectorySeparatorChar + newName;
            // Stops names such as "..\x" or rooted paths from moving the file out of its current
            // folder.
            if (!IsInsideDirectory(destination, info.DirectoryName))
            {
                throw new ArgumentException("Invalid file name: " + newName, "newName");
            }

            File.Move(info.FullName, destination);

            // Keeps the relative name in step with the disk: "{guid}\report.txt" renamed to
            // "final.txt" becomes "{guid}\final.txt".
            InternalName = InternalName.Replace(info.Name, newName);

            return true;
        }

        /// <summary>
        /// Returns a new FileId only after the whole stream is copied; an existing target or any
        /// I/O error gives null, with the error traced.
        /// </summary>
        public FileId SaveFile(Tracing tracer, Stream stream)
        {
            FileId ID = null;
            if (Info.Exists)
            {
                tracer.Error("FileManager.SaveFile: Error saving file, " + FilePath + " already exists");
            }
            else
            {
                try
                {
                    EnsureDirectoryExists(Info.DirectoryName);

                    byte[] buffer = new byte[SaveFileChunkSize];

                    using (Stream destination = new FileStream(FilePath, FileMode.Create))
                    {
                        // Starts at 1 so the loop runs at least once; the final Read returns 0 and
                        // writes nothing, ending the copy.
                        int size = 1;
                        while (size > 0)
                        {
                            size = stream.Read(buffer, 0, SaveFileChunkSize);
                            destination.Write(buffer, 0, size);
                        }
                    }

                    ID = new FileId();
                }
                catch (Exception ex)
                {
                    tracer.Error("In FileManager.SaveFile: error saving file", ex);
                }
            }

            return ID;
        }

        public Boolean Delete()
        {
            // Only delete the entire file directory if the file manager owns the file
            // Otherwise, just delete the file

            FileInfo info = Info;

            if (FileOwner)
            {
                DirectoryInfo directory = info.Directory;
                // A name without a folder part, as AddFile(Stream) makes, sits directly in the
                // location root, so only that file is removed, never the shared root.
                if (string.IsNullOrEmpty(Path.GetDirectoryName(InternalName)))
                {
                    // Files stored directly in the location root are deleted on their own.
                    info.Delete();
                    info.Refresh();
                }
                else if (directory.Exists)
                {
                    // Deletes the whole containing folder.
                    directory.Delete(true);
                    info.Refresh();
                }

                // Success is judged by the file no longer existing after Refresh, not by the
                // delete call itself.
                return !info.Exists;
            }

            // External files are left on disk, and deleting them always reports success.
            return true;
        }

        private static bool IsInsideDirectory(string path, string directory)
        {
            string basePath = Path.GetFullPath(directory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void EnsureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        private string GetLocationPath(EFileManagerLocation location)
        {
            switch (location)
            {
                case EFileManagerLocation.Temporary:
                    EnsureDirectoryExists(Manager.TemporaryDirectoryPath);
                    return Manager.TemporaryDirectoryPath;

                case EFileManagerLocation.Permanent:
                    EnsureDirectoryExists(Manager.PermanentDirectoryPath);
                    return Manager.PermanentDirectoryPath;
            }

            // Reached only for a Location value that neither case handles.
            throw new NotImplementedException("ManagedFileInfo.GetLocation: No path found for location: " + location);
        }
    }
}
