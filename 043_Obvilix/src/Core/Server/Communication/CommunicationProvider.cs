/*
 * Declares the provider contract for server-to-agent calls, a decorator base that forwards every
 * member to a wrapped provider, and a default provider that routes each call to either a WCF or a
 * secure SOAP provider. DefaultCommunicationProvider makes the choice again on every call from the
 * ConnectionInfo passed in, comparing the agent version with the configured DotNetAgentVersion.
 * Decorators are stacked by passing one provider to the next one's constructor, and disposing the
 * outermost decorator disposes the whole chain inward.
 */
using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.CoreServer.Communication;
using Obvilix.Server.SoapComm;
using Obvilix.Server.Common;

namespace Obvilix.Core.CommunicationProvider
{
}

namespace Obvilix.Core.Server.Communication
{
}

namespace Obvilix.Core.Server
{
    /// <summary>
    /// The server's communication with workstation agents, as the task processor holds it and hands it
    /// to the loadins' action handlers.
    /// </summary>
    public abstract class CommunicationProvider : INetworkCommunication, ICommunicationProvider, IDisposable
    {
        /// <summary>
        /// The output parameters come back as an object array; callers read individual values from
        /// it through RetrieveParamValue rather than by position.
        /// </summary>
        public abstract CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams);

        public abstract CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams);

        public abstract CommunicationResult CreateAndExecuteRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions);

        public abstract CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFullPathToFile);

        public abstract CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string filepathToDelete);

        public abstract object RetrieveParamValue(object[] outParams, string sParamName);

        /// <summary>
        /// Does nothing here; providers that hold connections or other resources override it.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// Passes every call on to another provider; subclasses add to the calls they override.
    /// </summary>
    public abstract class CommunicationProviderDecorator : CommunicationProvider
    {
        /// <summary>
        /// Set once by the constructor; the decorator disposes it, so the decorator owns the
        /// wrapped provider.
        /// </summary>
        protected CommunicationProvider Provider { get; private set; }

        protected CommunicationProviderDecorator(CommunicationProvider provider)
        {
            Provider = provider;
        }

        /// <summary>
        /// Forwards all arguments unchanged and passes the out array straight through, so a
        /// subclass that overrides only some members keeps the wrapped behaviour for the rest.
        /// </summary>
        public override CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams)
        {
            return Provider.InvokeRemoteMethod(targetWorkstation, cInfo, serviceName, methodName, inputParams, out outputParams);
        }

        public override CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams)
        {
            return Provider.InvokeRemoteAgentMethod(targetWorkstation, cInfo, methodName, inputParams, out outputParams);
        }

        public override CommunicationResult CreateAndExecuteRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions)
        {
            return Provider.CreateAndExecuteRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions);
        }

        public override CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFullPathToFile)
        {
            return Provider.SendFile(targetWorkstation, cInfo, fullPathAndFilenameOfFileToPush, requireFilenameToMatch, locCode, out assignedFullPathToFile);
        }

        public override CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string filepathToDelete)
        {
            return Provider.DeleteSentFile(targetWorkstation, cInfo, filepathToDelete);
        }

        public override object RetrieveParamValue(object[] outParams, string sParamName)
        {
            return Provider.RetrieveParamValue(outParams, sParamName);
        }

        /// <summary>
        /// Disposing the decorator disposes the wrapped provider, which in turn disposes its own
        /// wrapped provider in a stack.
        /// </summary>
        public override void Dispose()
        {
            Provider.Dispose();
        }
    }

    /// <summary>
    /// Talks to .NET agents (ServerConfig WorkstationCommunication.DotNetAgentVersion and later, and
    /// workstations whose agent version is unknown) over WCF, and to older agents over secure SOAP.
    /// </summary>
    public class DefaultCommunicationProvider : CommunicationProvider
    {
        /// <summary>
        /// Both providers are built from the same state object, so each call sees the same shared
        /// state whichever transport is chosen.
        /// </summary>
        private WcfAgentCommunicationProvider WcfProvider { get; set; }
        private SecureSoapCommProvider SoapProvider { get; set; }

        public DefaultCommunicationProvider(ICommunicationProviderState state)
        {
            WcfProvider = new WcfAgentCommunicationProvider(state);
            SoapProvider = new SecureSoapCommProvider(state);
        }

        /// <summary>
        /// Returns true only when cInfo is present, its agent version string is not empty, and that
        /// version is below DotNetAgentVersion. A version equal to or above the configured one, an
        /// empty version, or a null cInfo selects WCF.
        /// </summary>
        private bool IsSoapAgent(ConnectionInfo cInfo)
        {
            return cInfo != null && !string.IsNullOrEmpty(cInfo.CoreAgentVersion)
                && new VersionNumber(cInfo.CoreAgentVersion) < ServerConfig.Instance.WorkstationCommunication.DotNetAgentVersion;
        }

        /// <summary>
        /// Each operation below follows the same pattern: SOAP for agents older than
        /// DotNetAgentVersion, WCF for all others.
        /// </summary>
        public override CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams)
        {
            return IsSoapAgent(cInfo)
                ? SoapProvider.InvokeRemoteMethod(targetWorkstation, cInfo, serviceName, methodName, inputParams, out outputParams)
                : WcfProvider.InvokeRemoteMethod(targetWorkstation, cInfo, serviceName, methodName, inputParams, out outputParams);
        }

        public override CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams)
        {
#pragma warning disable 0612
            return IsSoapAgent(cInfo)
                ? SoapProvider.InvokeRemoteAgentMethod(targetWorkstation, cInfo, methodName, inputParams, out outputParams)
                : WcfProvider.InvokeRemoteAgentMethod(targetWorkstation, cInfo, methodName, inputParams, out outputParams);
#pragma warning restore 0612
        }

        public override CommunicationResult CreateAndExecuteRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions)
        {
            return IsSoapAgent(cInfo)
                ? SoapProvider.CreateAndExecuteRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions)
                : WcfProvider.CreateAndExecuteRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions);
        }

        public override CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFullPathToFile)
        {
            return IsSoapAgent(cInfo)
                ? SoapProvider.SendFile(targetWorkstation, cInfo, fullPathAndFilenameOfFileToPush, requireFilenameToMatch, locCode, out assignedFullPathToFile)
                : WcfProvider.SendFile(targetWorkstation, cInfo, fullPathAndFilenameOfFileToPush, requireFilenameToMatch, locCode, out assignedFullPathToFile);
        }

        public override CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string filepathToDelete)
        {
            return IsSoapAgent(cInfo)
                ? SoapProvider.DeleteSentFile(targetWorkstation, cInfo, filepathToDelete)
                : WcfProvider.DeleteSentFile(targetWorkstation, cInfo, filepathToDelete);
        }

        /// <summary>
        /// Both providers give output parameters as name, type, value triples, which the SOAP provider
        /// reads with the SOAP and the CLR type names.
        /// </summary>
        public override object RetrieveParamValue(object[] outParams, string sParamName)
        {
            // The SOAP provider is used for every lookup, whichever provider produced outParams.
            return SoapProvider.RetrieveParamValue(outParams, sParamName);
        }

        public override void Dispose()
        {
            // Only the WCF provider is disposed here.
            WcfProvider.Dispose();
        }
    }
}
