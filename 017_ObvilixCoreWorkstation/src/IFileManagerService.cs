using System;
using System.ServiceModel;
using System.IO;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// Utilizes file id to circumvent the overhead of finding a file's id - this also allows for easier uploading from files
    /// </summary>
    [ServiceContract(Namespace = "http://www.obvilix.com", Name="FileManager")]
    public interface IFileManagerService : IObvilixWorkstationService
    {
        [OperationContract]
        String GetFullPath(FileId file);

        /// <summary>
        /// The file contents arrive as a stream, and the caller gets back the new id.
        /// </summary>
        [OperationContract]
        FileId AddFile(Stream fileContents);

        /// <summary>
        /// These operations declare filesystem and permission faults so that callers can handle
        /// them by type.
        /// </summary>
        [FaultContract(typeof(UnauthorizedAccessException))]
        [FaultContract(typeof(IOException))]
        [OperationContract]
        void RenameFile(FileId file, string name);

        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        [FaultContract(typeof(IOException))]
        void MoveFile(FileId file, EFileManagerLocation location);

        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        [FaultContract(typeof(IOException))]
        void DeleteFile(FileId fileId);
    }
}
