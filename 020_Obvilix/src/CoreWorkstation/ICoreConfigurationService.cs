using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// Core Configuration Methods.
    /// </summary>
    [ServiceContract(Name = "CoreConfigurationService", Namespace = "")]
    public interface ICoreConfigurationService : IObvilixWorkstationService
    {
        /// <summary>
        /// Sets the Core port .
        /// </summary>
        /// <remarks> A Workstation spawns one instance of Obvilix Core for every HTTP port number specified  on Workstation. Use this method to set a port number.</remarks>
        /// <param name="port">Port number.</param>
        [OperationContract]
        void SetWorkstationPort(int port);

        /// <summary>
        /// Gets the Obvilix Core port used by the Workstation.
        /// </summary>
        /// <remarks> A Workstation spawns one instance of Obvilix Core for every HTTP port number specified  on Workstation. Use this method to retrieve the port number.</remarks>
        /// <returns>Port number.</returns>
        [OperationContract]
        int GetWorkstationPort();

        /// <summary>
        /// Sets the password.
        /// </summary>
        /// <remarks> Use this method to set the password on the Workstation.</remarks>
        /// <param name="password">Password.</param>
        [OperationContract]
        void SetWorkstationPassword(string password);

        /// <summary>
        /// Gets the password for Core on the Workstation.
        /// </summary>
        /// <remarks> Use this method to retrieve the password on the Workstation.</remarks>
        /// <returns>Password.</returns>
        [OperationContract]
        string GetWorkstationPassword();

        /// <summary>
        /// Sets whether password is protection is enabled on Core.
        /// </summary>
        /// <remarks> Use this method to enable password protection on the Workstation.</remarks>
        /// <param name="passwordEnabled">True if the password is to be enabled, or false if the password is to be disabled.</param>
        [OperationContract]
        void SetWorkstationPasswordEnabled(bool passwordEnabled);

        /// <summary>
        /// Gets whether password is enabled on the Workstation.
        /// </summary>
        /// <remarks> Use this method to determine whether password protection is enabled on the Workstation.</remarks>
        /// <returns>True if the password is enabled, or false if the password is disabled.</returns>
        [OperationContract]
        bool GetWorkstationPasswordEnabled();

        /// <summary>
        /// Sets the password signature.
        /// </summary>
        /// <remarks> Use this method to set the password signature on the Workstation. This is the value that will be expected when the console tries to generate a unique challenge key for the Workstation. Use this method only when the configuration of the password is being copied to another Workstation.</remarks>
        /// <param name="passwordSignature">PasswordSignature.</param>
        [OperationContract]
        void SetWorkstationPasswordSignature(string passwordSignature);

        /// <summary>
        /// Sets the reporting period on the Workstation.
        /// </summary>
        /// <remarks> Use this method to set the time (in minutes) between one periodic update and the next from the Workstation to the Console. Status updates are sent to the console after the specified period is elapsed, if no update is sent in the interval.</remarks>
        /// <param name="period">Time in minutes.</param>
        [OperationContract]
        void SetReportingPeriod(int period);

        /// <summary>
        /// Gets the reporting period on the Workstation.
        /// </summary>
        /// <remarks> Use this method to get the time (in minutes) between one periodic update and the next from the Workstation to the Console. Status updates are sent to Console after every interval.</remarks>
        /// <returns>Reporting period in minutes.</returns>
        [OperationContract]
        int GetReportingPeriod();

        /// <summary>
        /// Sets the heartbeat period on the Workstation.
        /// </summary>
        /// <remarks> Use this method to set the time (in seconds) between one heartbeat and the next from the Workstation. A heartbeat is a light update from the Workstation to the Console, covering only Workstation status and availability of Obvilix software on the Workstation.</remarks>
        /// <param name="period">Time in seconds.</param>
        [OperationContract]
        void SetHeartbeatPeriod(int period);

        /// <summary>
        /// Gets the heartbeat period from the Workstation.
        /// </summary>
        /// <remarks> Use this method to retrieve the time (in seconds) between one heartbeat package and the next. A heartbeat is a light update from the Workstation to the Console, covering only Workstation status and availability of Obvilix software on the Workstation.</remarks>
        /// <returns>Time in seconds.</returns>
        [OperationContract]
        int GetHeartbeatPeriod();

        /// <summary>
        /// Retrieves the Workstation name.
        /// </summary>
        /// <remarks> Use this method to get the hostname of the Workstation.</remarks>
        /// <returns>Name of the Workstation.</returns>
        [OperationContract]
        string GetWorkstationName();

        /// <summary>
        /// Sets the certificate thumbprint on the workstation.
        /// </summary>
        /// <remarks> Use this method to set the BASE64 encoded thumbprint of the X.509 certificate for the Core on the Workstation.</remarks>
        /// <param name="thumbprint">BASE64 encoded thumbprint of certificate</param>
        [OperationContract]
        void SetWorkstationCertificateThumbprint(string thumbprint);

        /// <summary>
        /// Retrieves the certificate thumbprint from the Workstation.
        /// </summary>
        /// <remarks> Use this method to get the BASE64 encoded thumbprint of the X.509 certificate for the Core on the Workstation.</remarks>
        /// <returns>BASE64 encoded thumbprint of certificate</returns>
        [OperationContract]
        string GetWorkstationCertificateThumbprint();

        /// <summary>
        /// Retrieves information about the machine.
        /// </summary>
        /// <remarks> Use this method to get details about the hardware of the Workstation.</remarks>
        /// <returns>Unit identifier of the Workstation.</returns>
        [OperationContract]
        string GetMachineId();

        /// <summary>
        /// Retrieves IP adapter information.
        /// </summary>
        /// <remarks> Use this method to get all the IP addresses of the Workstation and their corresponding MAC addresses.</remarks>
        /// <returns>IP adapter information.</returns>
        [OperationContract]
        string GetIpAdapters();

        /// <summary>
        /// Retrieves operating system information.
        /// </summary>
        /// <remarks> Use this method to get the operating system of the Workstation. The returned string provides the operating system name in English language, for example 'Windows 7 Professional'. The return value is not internationalized.</remarks>
        /// <returns>Updated OperatingSystem information.</returns>
        [OperationContract]
        string GetOsInfo();

        /// <summary>
        /// Retrieves .NET Framework version installed on the Workstation.
        /// </summary>
        /// <remarks> Use this method to get the .Net Framework version installed on the Workstation.</remarks>
        /// <returns>Version of the .NET framework installed on the Workstation.</returns>
        [OperationContract]
        string GetDotNetVersions();

        /// <summary>
        /// Retrieves domain to which the Workstation belongs to.
        /// </summary>
        /// <remarks> Use this method to get the domain to which the Workstation belongs. Returns an empty string, if the workstation is not part of any domain.</remarks>
        /// <returns>Domain name.</returns>
        [OperationContract]
        string GetDomain();

        /// <summary>
        /// Retrieves workgroup to which the Workstation belongs to.
        /// </summary>
        /// <remarks> Use this method to get the workgroup to which the Workstation belongs. Returns an empty string, if the workstation is not part of any workgroup.</remarks>
        /// <returns>Workgroup Name.</returns>
        [OperationContract]
        string GetWorkgroup();

        /// <summary>
        /// Detailed status word.
        /// </summary>
        /// <remarks> Use this method to get the detailed status word.</remarks>
        /// <returns>Status as an integer.</returns>
        [OperationContract]
        int GetStatusFlags();

        /// <summary>
        /// Sets whether admin mode is enabled or not.
        /// </summary>
        /// <remarks> Admin mode is valid for a limited duration. Once the duration has elapsed, admin mode is automatically disabled.</remarks>
        /// <param name="enable">True if admin mode is to be enabled.</param>
        /// <param name="durationSeconds">Duration in seconds for the admin mode.</param>
        [OperationContract]
        void SetAdminMode(bool enable, int durationSeconds);

        /// <summary>
        /// Retrieves whether admin mode is enabled or not.
        /// </summary>
        /// <remarks> Use this method to check the current state of admin mode on the Workstation.</remarks>
        /// <returns>State of the admin mode.</returns>
        [OperationContract]
        bool GetAdminMode();

    }
}
