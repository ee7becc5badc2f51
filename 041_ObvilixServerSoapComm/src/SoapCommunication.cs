/*
 * Defines three enums of numeric result codes, one each for secure communication, SOAP method
 * invocation and file transfer. Each enum has its own block of a thousand: file transfer uses
 * 10000, secure communication 11000 and SOAP 12000. A bare code therefore belongs to only one
 * enum. Every member carries a Description string tag, and all three None members share the same
 * tag.
 */
using System.ComponentModel;
using System.ServiceModel;

namespace Obvilix.Server.SoapComm
{
    /// <summary>
    /// Codes run from 11000 to 11009. None is 11000, not zero, so
    /// default(ESecureCommunicationError), which is 0, matches no named member.
    /// </summary>
    public enum ESecureCommunicationError
    {
        [Description("tag_tar_no_failure")]
        None = 11000,
        [Description("tag_securityCommRes_InvalidSession")]
        InvalidSession = 11001,
        [Description("tag_securityCommRes_InvalidSession_TimeExpired")]
        InvalidSession_TimeExpired = 11002,
        [Description("tag_securityCommRes_InvalidSession_ExceededNumUses")]
        InvalidSession_ExceededNumUses = 11003,
        [Description("tag_securityCommRes_UnknownPublicKey")]
        UnknownPublicKey = 11004,
        [Description("tag_securityCommRes_UnknownPrivateKey")]
        UnknownPrivateKey = 11005,
        [Description("tag_securityCommRes_InvalidSecurityProperties")]
        InvalidSecurityProperties = 11006,
        [Description("tag_securityCommRes_Error")]
        Error = 11007,
        [Description("tag_securityCommRes_PrivatePublicKeyMismatch")]
        PrivatePublicKeyMismatch = 11008,
        [Description("tag_securityCommRes_CannotRetrieveSymmetricKey")]
        SECURE_COMMUNICATION_CANNOT_RETRIEVE_SYMMETRIC_KEY = 11009,
    }

    /// <summary>
    /// Codes run from 12000 to 12005, and the last two cover unencrypted file transfer. Here too
    /// None is not zero.
    /// </summary>
    public enum ESoapCommunicationError
    {
        [Description("tag_tar_no_failure")]
        None = 12000,
        [Description("tag_scr_InvalidSession")]
        InvalidSession = 12001,
        [Description("tag_scr_InvokeMethodError")]
        InvokeMethodError = 12002,
        [Description("tag_scr_InvokedMethodFailed")]
        InvokedMethodFailed = 12003,

        [Description("tag_scr_InvokeUnencryptedFileTransferError")]
        InvokeUnencryptedFileTransferError = 12004,
        [Description("tag_scr_InvokedUnencryptedFileTransferCommandError")]
        UnencryptedFileTransferCommandError = 12005,
    }

    /// <summary>
    /// Codes run from 10000 to 10008. Error, Error_Send and Error_Delete have general, send and
    /// delete tags.
    /// </summary>
    public enum EFileTransferCommunicationError
    {
        [Description("tag_tar_no_failure")]
        None = 10000,
        [Description("tag_ftcr_FileNotFound")]
        FileNotFound = 10001,
        [Description("tag_ftcr_CannotCreateDestinationFile")]
        CannotCreateDestinationFile = 10002,
        [Description("tag_ftcr_CommunicationChannelError")]
        CommunicationChannelError = 10003,
        [Description("tag_ftcr_DestinationFileExists")]
        DestinationFileExists = 10004,
        [Description("tag_ftcr_SourceFileAccessError")]
        SourceFileAccessError = 10005,
        [Description("tag_ftcr_GeneralError")]
        Error = 10006,
        [Description("tag_ftcr_GeneralSendError")]
        Error_Send = 10007,
        [Description("tag_ftcr_GeneralDeleteError")]
        Error_Delete = 10008
    }
}
