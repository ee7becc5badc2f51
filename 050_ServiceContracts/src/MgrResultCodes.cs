using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// Outcome of an IIS set-up step: the exit code of the tool it ran (or -1) and the manager's
    /// own code.
    /// </summary>
    [DataContract]
    public class MgrResultCodes
    {
        [DataMember]
        public int ExeErrCode { get; set; }

        [DataMember]
        public EPackageManagerErrorCodes MgrErrCode { get; set; }
    }

    [DataContract]
    public enum EPackageManagerErrorCodes
    {
        [EnumMember] Success,
        [EnumMember] GenericError,
        [EnumMember] ErrExeNotPresent,
        [EnumMember] ErrExeAccessDenied,
        [EnumMember] ErrExeExceededTimeout,
        [EnumMember] WS_UNINSTALLER_FAILED,

        SUCCESS = Success,
        ErrSuccess = Success,
        ErrGeneric = GenericError,
    }
}
