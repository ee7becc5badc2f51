using System;
using System.IO;
using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// One file of a loadin as the server lists it for download. FullName is the path relative to
    /// the loadin's folder, starting with a separator.
    /// </summary>
    [DataContract]
    public class LoadinFileInfo
    {
        [DataMember]
        public LoadinDescription Loadin { get; private set; }

        /// <summary>
        /// True for the loadin or action handler DLL itself.
        /// </summary>
        [DataMember]
        public bool IsKeyFile { get; private set; }

        [DataMember]
        private bool m_ActionHandlerFile;

        [DataMember]
        public string FullName { get; private set; }

        [DataMember]
        public long Length { get; private set; }

        [DataMember]
        public DateTime CreationTime { get; private set; }

        [DataMember]
        public DateTime LastAccessed { get; private set; }

        [DataMember]
        public DateTime LastWriteTime { get; private set; }

        public LoadinFileInfo(LoadinDescription loadin, bool isKeyFile, bool actionHandlerFile, string path, FileInfo file)
        {
            Loadin = loadin;
            IsKeyFile = isKeyFile;
            m_ActionHandlerFile = actionHandlerFile;
            FullName = path + file.Name;
            Length = file.Length;
            CreationTime = file.CreationTime;
            LastAccessed = file.LastAccessTime;
            LastWriteTime = file.LastWriteTime;
        }
    }
}
