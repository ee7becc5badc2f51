using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// File Transfer Methods.
    /// </summary>
    [ServiceContract(Name = "FileTransferService", Namespace = "")]
    public interface IFileTransferService : IObvilixWorkstationService
    {
        /// <summary>
        /// Instructs Core to initializes file transfer operation.
        /// </summary>
        /// <remarks> Use this method to initialize file transfer on the Workstation.</remarks>
        /// <param name="filename">Name of the file to upload.</param>
        /// <returns>If the string is empty, there is an error . If the string is non-zero in length, it contains a URI used by CreateCompressAndUploadOperation, DeleteFileOperation or SetFileAttributeOperation.</returns>
        [OperationContract]
        string BeginFileUpload(string filename);

        /// <summary>
        /// Finalises file trasfer operations.
        /// </summary>
        /// <remarks> Use this method to finish the file transfer operations on the Workstation.</remarks>
        /// <param name="uri">URI returned by BeginFileUploadOperation.</param>
        /// <param name="checksum">Hexadecimal representation of MD5 checksum.</param>
        /// <returns>Path of the file on the Workstation.</returns>
        [OperationContract]
        string EndFileUpload(string uri, string checksum);

        /// <summary>
        /// Delete specified file on Workstation.
        /// </summary>
        /// <remarks> Use this method to delete a file on the Workstation.</remarks>
        /// <param name="uri">URI returned by Core Service.</param>
        /// <param name="filename">Name of the file to delete.</param>
        /// <returns>Whether the file is deleted or not.</returns>
        [OperationContract]
        bool DeleteFile(string uri, string filename);

        /// <summary>
        /// Sets attribute to specified file on Workstation.
        /// </summary>
        /// <remarks> Use this method to set the file attribute on a file on the Workstation.</remarks>
        /// <param name="uri">URI returned by Core Service.</param>
        /// <param name="filename">Name of the file to set the attribute on.</param>
        /// <param name="attribute">Attribute to set.</param>
        /// <returns>Whether attribute is set or not.</returns>
        [OperationContract]
        bool SetFileAttribute(string uri, string filename, int attribute);
    }
}
