/*
 * Declares the WCF operations a console uses on the server's file store. Each file is named by a
 * FileId, and its contents travel as a Stream in both directions, while the other operations
 * rename, move, query or remove it.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// FileManager.svc: the server's file store, which consoles upload to and download from.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.FileManager")]
    public interface IFileManagerContract
    {
        [OperationContract]
        Stream DownloadFile(FileId file);

        /// <summary>
        /// The call takes only the contents, so the FileId returned is the caller's one handle for
        /// naming this file in every later call.
        /// </summary>
        [OperationContract]
        FileId UploadFile(Stream fileContents);

        [OperationContract]
        bool Rename(FileId file, string newName);

        [OperationContract]
        bool Move(FileId file, EFileManagerLocation location);

        [OperationContract]
        string GetFileName(FileId file);

        [OperationContract]
        string GetFilePath(FileId file);

        [OperationContract]
        long GetFileSize(FileId file);

        [OperationContract]
        bool FileExists(FileId file);

        [OperationContract]
        bool RemoveFile(FileId file, bool actuallyDeleteFile);

        [OperationContract]
        List<FileId> GetFiles();
    }
}
