using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    public enum ELaunchProcessResult
    {
        InvalidError = -1,
        Success = 0,
        LogonFailure = 1, // The credentials entered in the UI were incorrect
        CreateProcessError = 2, // Something unrecoverable happened while creating the process
        Insufficientprivileges = 3,
        OtherError = 99
    }

    /// <summary>
    /// Process Launcher Service Methods.
    /// </summary>
    [ServiceContract(Name = "ProcessLauncherService", Namespace = "")]
    public interface IProcessLauncherService : IObvilixWorkstationService
    {
        /// <summary>
        /// Launches a file.
        /// </summary>
        /// <remarks> Use this method to launch a file asynchronously on the Workstation using provided user credentials.</remarks>
        /// <param name="userName">Name of the user.</param>
        /// <param name="userPassword">Password of the user.</param>
        /// <param name="filePath">Path of the file.</param>
        /// <param name="commandLineOptions">Command-line options.</param>
        /// <returns><error-code href="CommonErrCode#E_SUCCESS">Success</error-code> if the file is launched successfully; otherwise, the error code.</returns>
        [OperationContract]
        int CreateProcessAsync(string userName, string userPassword, string filePath, string commandLineOptions);

        /// <summary>
        /// Launches the file synchronously.
        /// </summary>
        /// <remarks> Use this method to launch a file synchronously on the Workstation using provided user credentials.</remarks>
        /// <param name="userName">Name of the user.</param>
        /// <param name="userPassword">Password of the user.</param>
        /// <param name="filePath">Path of the file.</param>
        /// <param name="commandLineOptions">Command-line options.</param>
        /// <returns><error-code href="CommonErrCode#E_SUCCESS">Success</error-code> if the file is launched successfully; otherwise, the error code.</returns>
        [OperationContract]
        int CreateProcessSync(string userName, string userPassword, string filePath, string commandLineOptions);
    }
}
