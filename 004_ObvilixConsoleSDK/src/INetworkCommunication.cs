using System;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The server's communication with workstation agents, handed to action processors.
    /// </summary>
    public interface INetworkCommunication
    {
        CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams);

        /// <summary>
        /// The value of the named output parameter of InvokeRemoteMethod.
        /// </summary>
        object RetrieveParamValue(object[] outParams, string sParamName);

        CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFullPathToFile);

        CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string filepathToDelete);
    }
}
