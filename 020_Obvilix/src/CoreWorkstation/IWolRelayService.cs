using System.Collections.Generic;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// Wake-On-LAN (WOL) Relay Service Methods.
    /// </summary>
    [ServiceContract(Name = "WolRelayService", Namespace = "")]
    public interface IWolRelayService : IObvilixWorkstationService
    {
        /// <summary>
        /// Sends/Relays WOL packets on the Workstation.
        /// </summary>
        /// <remarks> Use this method to trigger a WOL sequence on the Workstation.</remarks>
        /// <param name="TargetMachinesInfoXml">List of Workstations to wake up, in a specific XML format.</param>
        /// <returns>WOL packet sent on the Workstation.</returns>
        [OperationContract]
        int RelayWol(string TargetMachinesInfoXml);

        /// <summary>
        /// Checks whether WOL relay functionality is enabled on the Workstation.
        /// </summary>
        /// <remarks> Use this method to verify whether the WOL functionality is enabled on the Workstation.</remarks>
        /// <returns>Whether the WOL functionality is enabled on the Workstation.</returns>
        [OperationContract]
        int IsEnabled();

        /// <summary>
        /// Enables WOL functionality on the Workstation.
        /// </summary>
        /// <remarks> Use this method to enable the WOL functionality of the Workstation.</remarks>
        [OperationContract]
        void Enable();

        /// <summary>
        /// Disables WOL functionality on the Workstation.
        /// </summary>
        /// <remarks> Use this method to disable the WOL functionality of the Workstation.</remarks>
        [OperationContract]
        void Disable();
    }
}
