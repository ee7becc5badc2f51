/*
 * Two operations on a target workstation reached through its ConnectionInfo, each answering with a
 * CommunicationResult: start a process image with a command line, or call a named agent method.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Core
{
	/// <summary>
	/// What a workstation communication provider offers beyond INetworkCommunication.
	/// </summary>
	public interface ICommunicationProvider
	{
		CommunicationResult CreateAndExecuteRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions);

		CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams);
	}
}
