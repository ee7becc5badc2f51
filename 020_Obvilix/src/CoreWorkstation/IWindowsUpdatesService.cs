/*
 * WCF contract to start Windows updates with given settings, returning a string, and to fetch a
 * WindowsUpdatesResult for a token string.
 */
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Name = "WindowsUpdatesService", Namespace = "")]
    public interface IWindowsUpdatesService : IObvilixWorkstationService
    {
        [OperationContract]
        string StartWindowsUpdates(WindowsUpdatesSettings windowsUpdatesParams);

        [OperationContract]
        WindowsUpdatesResult GetWindowsUpdatesResult(string token);
    }
}
