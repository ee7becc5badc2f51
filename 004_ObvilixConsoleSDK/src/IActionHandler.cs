/*
 * Contract a product implements to serve its actions. It is initialized with a culture and a
 * network link, then maps result codes to text and action ids to processors.
 */
using System;
using System.Globalization;
using Obvilix.Console.Common;

using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.SDK
{
    public interface IActionHandler
    {
        ProductInfo ProductInfo { get; }
        void Initialize(CultureInfo localeInfo, INetworkCommunication netComm);
        String GetTaskResultMessage(int taskResultCode);

        ActionProcessor GetActionProcessor(ActionId actionId);
        
        /// <summary>
        /// Decides for one workstation, using its last known status, whether to process the action;
        /// the out parameter carries the result to use when it declines.
        /// </summary>
        Boolean OkToProcessAction (
            TaskActionParams taskActionParams, 
            WorkstationId workstationId, 
            WorkstationStatus workstationLKS,
            out TaskActionResult doNotProcessReason);
    }
}
