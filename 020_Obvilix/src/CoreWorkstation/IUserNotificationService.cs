using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// User Notification Service Methods.
    /// </summary>
    [ServiceContract(Name = "UserNotificationService", Namespace = "")]
    public interface IUserNotificationService : IObvilixWorkstationService
    {
        /// <summary>
        /// Shows a message.
        /// </summary>
        /// <remarks> Use this method to display a message to the user. The message is displayed to the user by using the ESeat product.</remarks>
        /// <param name="message">Message that has to be displayed.</param>
        /// <returns><error-code href="CommonErrCode#E_SUCCESS">Success</error-code> if the message is displayed successfully; otherwise, the error code.</returns>
        [OperationContract]
        int ShowMessage(string message);
    }
}
