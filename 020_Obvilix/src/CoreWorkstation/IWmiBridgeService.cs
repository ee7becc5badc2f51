using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// WMI Bridge Service Methods.
    /// </summary>
    [ServiceContract(Name = "WmiBridgeService", Namespace = "")]
    public interface IWmiBridgeService : IObvilixWorkstationService
    {
        /// <summary>
        /// Invokes the WMI method.
        /// </summary>
        /// <remarks> Use this method to call an WMI method on the Workstation.</remarks>
        /// <param name="wmiNamespace">Name of the WMI namespace to use.</param>
        /// <param name="wmiClassName">Name of the WMI class instance on which to invoke the method.</param>
        /// <param name="methodName">Name of the method to invoke.</param>
        /// <param name="methodInputParamsAsVectorOfWmiParams">Input parameters to the method.</param>
        /// <returns>WmiMethodInvokeResult Structure. declared as</returns>
        [OperationContract]
        WmiMethodInvokeResult InvokeWMIMethod(
            string wmiNamespace,
            string wmiClassName,
            string methodName,
            WmiParam[] methodInputParamsAsVectorOfWmiParams
        );
    }
}
