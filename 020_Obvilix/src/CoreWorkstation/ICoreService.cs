using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// Core Service Methods.
    /// </summary>
    [ServiceContract(Name = "CoreService", Namespace = "")]
    public interface ICoreService : IObvilixWorkstationService
    {

        /// <summary>
        /// Restarts the Core Service.
        /// </summary>
        /// <remarks>The call succeeds irrespective of whether the Core Service is running or not.</remarks>
        /// <param name="forceAction">Forceful action is taken if set to true. In the event that the service fails to restart, Wmi Agent starts it in its default mode.</param>
        /// <returns><macro>true</macro> if the Core is restarted; otherwise, <macro>false</macro>.</returns>
        [OperationContract]
        bool Restart(bool forceAction); // true if success, false otherwise

        /// <summary>
        /// Shuts down the Core.
        /// </summary>
        /// <remarks> Use this method to shutdown the Core Service. The call succeeds irrespective of whether the Core Service is running or not.</remarks>
        /// <param name="forceAction">Forceful action is taken if set to true. The Core Service is not shutdown if the Core Service is in admin mode.</param>
        /// <returns><macro>true</macro> if the Core is shutdown; otherwise, <macro>false</macro>.</returns>
        [OperationContract]
        bool Shutdown(bool forceAction); // true if success, false otherwise

        /// <summary>
        /// Retrieves an XML formatted status of the Core.
        /// </summary>
        /// <remarks> Use this method to get status information about the Core and different products managed and controlled by the Core on the Workstation.</remarks>
        /// <returns>XML formatted status of the Core.</returns>
        [OperationContract]
        string CoreStatus(); // XML-formatted status of Core

        /// <summary>
        /// Immediately sends the Core status to the Console.
        /// </summary>
        /// <remarks> Use this method to immediately send status information about the Core and different products managed and controlled by the Core on the Workstation.</remarks>
        [OperationContract]
        void SendCoreStatus();

        /// <summary>
        /// Retrieves the status of all products.
        /// </summary>
        /// <remarks> Use this method to get the status of all the products managed by the Core on the Workstation.</remarks>
        /// <returns>Detailed status of the products.</returns>
        [OperationContract]
        int AllProductsStatus();

        /// <summary>
        /// Changes ownership of the Workstation to a different Console.
        /// </summary>
        /// <remarks> Use this method to change the ownership of the Workstation to a Console specified by the IP address. The current ownership information is encrypted using an internal key, and the new console has to use the encrypted data to reclaim ownership. </remarks>
        /// <param name="server">IP address of the console.</param>
        /// <param name="port">Port number of the console.</param>
        /// <returns>0 if ownership is successfully changed; otherwise, an error code.</returns>
        [OperationContract]
        int ChangeOwnership(string server, int port);

        /// <summary>
        /// Retrieves settings (Password, Role, Certificate information) for the Workstation.
        /// </summary>
        /// <remarks> Use this method to get detailed settings such as Core product managed by the Core Service, password, Role, and certificates. Password and Challenge information is present only i the password is set on the Core Agent.</remarks>
        /// <returns>XML formatted output of the Core settings.</returns>
        [OperationContract]
        string Settings(); // XML-formatted output of Core settings

        /// <summary>
        /// Stops all background operations and shuts down the Core Service. A restart is required to use the Core Service.
        /// </summary>
        /// <remarks> Use this method to shutdown all the background operations on the Workstation. If any product (for which the Workstation is licensed) is installed, the Core Service is also shutdown. Note that a restart is required to restart the Core Service.</remarks>
        /// <returns>0 if the Core is shutdown; otherwise, an error code.</returns>
        [OperationContract]
        int ShutdownAgent();

    }
}
