using System;
using System.Security.Cryptography;
using System.Xml.Serialization;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System.Runtime.Serialization.Json;

namespace Obvilix.Server.SoapComm
{
    /// <summary>
    /// Packet of information that will get encrypted and passed around to the clients
    /// </summary>
    class FileTransferParams
    {
        public WorkstationId TargetWks { get; set; }
        public ConnectionInfo ConnInfo { get; set; }
        public string FilePath { get; set; }
        public bool RequireFilenameToMatch { get; set; }
        public EObvilixDataLocation DataLocation { get; set; }
        public bool EncryptData { get; set; }

        /// <summary>
        /// By default the filename must match, the path is not a product data location, and the
        /// data is encrypted.
        /// </summary>
        public FileTransferParams(WorkstationId targetWks, ConnectionInfo cInfo, string filePathToSend)
        {
            TargetWks = targetWks;
            ConnInfo = cInfo;
            FilePath = filePathToSend;
            RequireFilenameToMatch = true;
            DataLocation = EObvilixDataLocation.eNotAObvilixPath;
            EncryptData = true;
        }

        /// <summary>
        /// This is a field-by-field copy. A property added to the class but not copied here gets
        /// its type's default value in copies, not the value from the first constructor.
        /// </summary>
        public FileTransferParams(FileTransferParams other)
        {
            TargetWks = other.TargetWks;
            ConnInfo = other.ConnInfo;
            FilePath = other.FilePath;
            RequireFilenameToMatch = other.RequireFilenameToMatch;
            DataLocation = other.DataLocation;
            EncryptData = other.EncryptData;
        }
    }

    #region Exceptions

    /// <summary>
    /// This exception is thrown when a communication error happens when sending file to
    /// a client over SOAP communication
    /// </summary>
    public class SendFileOverSOAPCommunicationException : Exception
    {
        /// <summary>
        /// This is stored as the base CommunicationResult so one exception type can carry either a
        /// SOAP result or a file-transfer result. Each constructor set takes one of the two.
        /// </summary>
        private CommunicationResult m_communicationResult;

        public CommunicationResult CommunicationResult
        {
            get
            {
                return m_communicationResult;
            }
            set
            {
                m_communicationResult = value;
            }
        }

        public SendFileOverSOAPCommunicationException(SoapCommunicationResult soapCommunicationResult)
            : base()
        {
            m_communicationResult = soapCommunicationResult;
        }
        public SendFileOverSOAPCommunicationException(string message, SoapCommunicationResult soapCommunicationResult)
            : base(message)
        {
            m_communicationResult = soapCommunicationResult;
        }
        public SendFileOverSOAPCommunicationException(string message, Exception innerException, SoapCommunicationResult soapCommunicationResult)
            : base(message, innerException)
        {
            m_communicationResult = soapCommunicationResult;
        }
        public SendFileOverSOAPCommunicationException(FileTransferCommunicationResult fileTransferCommunicationResult)
            : base()
        {
            m_communicationResult = fileTransferCommunicationResult;
        }
        public SendFileOverSOAPCommunicationException(string message, FileTransferCommunicationResult fileTransferCommunicationResult)
            : base(message)
        {
            m_communicationResult = fileTransferCommunicationResult;
        }
        public SendFileOverSOAPCommunicationException(string message, Exception innerException, FileTransferCommunicationResult fileTransferCommunicationResult)
            : base(message, innerException)
        {
            m_communicationResult = fileTransferCommunicationResult;
        }
    }

    #endregion
    /// <summary>
    /// Represents the result of an FileTransfer communication.
    /// </summary>
    [Serializable]
    public class FileTransferCommunicationResult : CommunicationResult
    {
        /// <summary>
        /// The HRESULT is stored unchanged as the result code, so it is checked against None
        /// like any enum value.
        /// </summary>
        public FileTransferCommunicationResult(int wmiHResult)
            : base(wmiHResult)
        {
        }
        public FileTransferCommunicationResult(EFileTransferCommunicationError resultCode)
            : base((int)resultCode)
        {
        }
        /// <summary>
        /// Clone this instance - for internal use.
        /// </summary>
        /// <returns>Cloned CommunicationResult.</returns>
        public override CommunicationResult Clone()
        {
            // The cast keeps the numeric value even when it is not a named enum member, so the
            // clone has the same ResultCode.
            return new FileTransferCommunicationResult((EFileTransferCommunicationError)this.ResultCode);
        }

        /// <summary>
        /// Whether the file transfer operation was successful.
        /// </summary>
        public override bool Succeeded
        {
            get
            {
                // Only None counts as success, and Failed is always its opposite. Any other
                // code, including a raw HRESULT, is a failure.
                return ResultCode == (int)EFileTransferCommunicationError.None;
            }
        }

        /// <summary>
        /// Whether the file transfer operation failed.
        /// </summary>
        public override bool Failed
        {
            get
            {
                return ResultCode != (int)EFileTransferCommunicationError.None;
            }
        }

        public override string FailureMessage
        {
            get
            {
                return ((EFileTransferCommunicationError)this.ResultCode).GetDescription();
            }
        }

    }
}
