/*
 * Decorates another communication provider so that each remote call also keeps the target
 * workstation's online/offline status current. Every overridden operation runs its base call
 * through CheckForOfflineWorkstation: a successful call may mark the workstation online, while an
 * EndpointNotFoundException marks it offline at once and is then rethrown. Online writes are
 * throttled by comparing the stored last-update time with the task processor's configured timeout,
 * and both kinds of write are skipped for workstations whose current status reads as invalid. The
 * status provider is read from the core on each access.
 */
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Core.Server.Communication;
using Obvilix.CoreServer.Communication;
using Obvilix.Server.Common;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Obvilix.Core.Server
{
    public class TaskCommunicationProvider : CommunicationProviderDecorator
    {
        ICoreBase Core { get; set; }
        /// <summary>
        /// Evaluated on every use, so it always reflects the core's current status provider.
        /// </summary>
        IAdvancedWorkstationStatusProvider StatusProvider { get { return Core.AdvancedWorkstationStatus; } }

        /// <summary>
        /// Convenience constructor that wraps the default provider built from the same state.
        /// </summary>
        public TaskCommunicationProvider(ICommunicationProviderState state)
            : this(state, new DefaultCommunicationProvider(state))
        {
        }

        /// <summary>
        /// The Task Communication Provider wraps another provider and keeps the
        /// online/offline status of the targeted workstations up to date.
        /// </summary>
        public TaskCommunicationProvider(ICommunicationProviderState state, CommunicationProvider provider)
            : base(provider)
        {
            // Ensure the state isn't null
            if (state == null) throw new ArgumentNullException("state");

            // Ensure we can actually connect to the core
            if (state.Core == null) throw new ArgumentNullException("core");

            // Ensure provider isn't null
            if (provider == null) throw new ArgumentNullException("provider");

            // Store the reference to the core
            Core = state.Core;
        }


        public override CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams)
        {
            // Lambdas cannot capture out parameters, so the base call writes into this local and
            // the value is copied out afterwards.
            object[] output = null;

            CommunicationResult result = CheckForOfflineWorkstation(targetWorkstation, () => base.InvokeRemoteAgentMethod(targetWorkstation, cInfo, methodName, inputParams, out output));

            // If the call throws, this line is never reached and the exception leaves the method
            // with outputParams unassigned by the caller's view.
            outputParams = output;
            return result;
        }

        public override CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams)
        {
            object[] output = null;

            CommunicationResult result = CheckForOfflineWorkstation(targetWorkstation, () => base.InvokeRemoteMethod(targetWorkstation, cInfo, serviceName, methodName, inputParams, out output));

            outputParams = output;
            return result;
        }

        public override CommunicationResult CreateAndExecuteRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions)
        {
            return CheckForOfflineWorkstation(targetWorkstation, () => base.CreateAndExecuteRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions));
        }

        public override CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFullPathToFile)
        {
            // HACK: Cannot pass out parameters in anonymous delegates
            string filename = null;

            CommunicationResult result = CheckForOfflineWorkstation(targetWorkstation, () => base.SendFile(targetWorkstation, cInfo, fullPathAndFilenameOfFileToPush, requireFilenameToMatch, locCode, out filename));
            
            assignedFullPathToFile = filename;
            return result;
        }

        public override CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fileNameOfFileToDelete)
        {
            return CheckForOfflineWorkstation(targetWorkstation, () => base.DeleteSentFile(targetWorkstation, cInfo, fileNameOfFileToDelete));
        }

        /// <summary>
        /// Only EndpointNotFoundException changes the status to offline; any other exception passes
        /// through with no status update, and a successful result is returned unchanged after the
        /// online check.
        /// </summary>
        private T CheckForOfflineWorkstation<T>(WorkstationId workstation, Func<T> func)
        {
            try
            {
                var result = func();
                TryUpdateWorkstation(workstation, StatusColumnValues.statusOnline);
                return result;
            }
            catch (EndpointNotFoundException)
            {
                // Offline is written immediately, with no throttling, and the original exception
                // is then rethrown to the caller.
                UpdateWorkstation(workstation, StatusColumnValues.statusOffline);
                throw;
            }
        }


        private void TryUpdateWorkstation(WorkstationId workstation, StatusColumnValues value)
        {
            var item = WorkstationStatusExtensions.StatusItems.lastOnlineUpdatedTime;

            // A workstation with no recorded update time falls back to DateTime.MinValue, so the
            // timeout is exceeded and the update runs.
            var time = StatusProvider.GetStatus(new List<WorkstationId>() { workstation }, new List<StatusItemId>() { item })
                                     .SafeGet<DateTime>(workstation, item, DateTime.MinValue);

            var now = DateTime.Now;
            var duration = ServerConfig.Instance.TaskProcessor.UpdateWorkstationOnlineTimeout;

            // For example, with a 5-minute timeout, a last update at 10:00 and now at 10:07, the
            // 7-minute gap exceeds the timeout and the online status is written; at 10:03 it is
            // skipped.
            if (now - time > duration)
            {
                  UpdateWorkstation(workstation, value);
            }
        }

        private void UpdateWorkstation(WorkstationId workstation, StatusColumnValues value)
        {
            var status = WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId;

            // A workstation with no status entry gets statusInvalid from SafeGet and so is never
            // written.
            var currentValue = StatusProvider.GetStatus(new List<WorkstationId>() { workstation }, new List<StatusItemId>() { status })
                                        .SafeGet<StatusColumnValues>(workstation, status, StatusColumnValues.statusInvalid);

            // This involves a database hit! Only update workstations that have a valid status.
            if (currentValue != StatusColumnValues.statusInvalid)
            {
                var workstationStatus = new StatusItem(WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId, StatusItemType.Int, (int)value);
                // The timestamp is written together with every status change, offline included,
                // which restarts the throttle window used by TryUpdateWorkstation.
                var updateTimeStatus = new StatusItem(WorkstationStatusExtensions.StatusItems.lastOnlineUpdatedTime, StatusItemType.DateTime, DateTime.Now);
                var update = new WorkstationStatus(workstation, new List<StatusItem>() { workstationStatus, updateTimeStatus });
                StatusProvider.Update(new List<WorkstationStatus>() { update });
            }
        }
    }
}
