/*
 * Console-side task processor that prepares tasks before handing them to the base queue and
 * filters which task statuses are shown. EnqueueTask prefixes loadin task names and attaches the
 * loadin's ActionInfo through reflection. When the core configuration allows server actions on all
 * workstation types, EnqueueTask routes the task through EnqueueWithWarning, which may ask the
 * user to confirm before a task targets a core server. Task cache synchronization is moved onto
 * the thread pool, and its exceptions are logged rather than propagated. All lookups go through
 * the loadin manager and configuration of the CoreServiceClient stored at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Forms;

using Obvilix.Server.TaskProcessor;
using Obvilix.Console.SDK;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common;
using Obvilix.Common.Services;
using Obvilix.Console.DataStore;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    public class TaskProcessor : TaskProcessorHelper
    {
        //  Purpose: The constructor of class 
        internal TaskProcessor(CoreServiceClient coreClient, ICoreConsole console)
            : base(coreClient, console)
        {
            this.CoreClient = coreClient;
            // The factory gets delegates rather than values, so the logged-in user name, action
            // behaviour and data store helpers are fetched from the core client each time the
            // factory calls them.
            this.RealTaskFactory.SetMembershipManagerGetter(coreClient.MembershipManagerProxy.GetLoggedInServiceUserName);
            this.RealTaskFactory.SetTaskActionBehaviourGetter(this.GetTaskActionBehaviour);
            this.RealTaskFactory.SetDataStoreAccessCreator(coreClient.CreateDataStoreAccessHelper);

            Subscribe();
        }

        CoreServiceClient CoreClient { get; set; }

        public override void EnqueueTask(Obvilix.Console.SDK.Task task)
        {
            if (task.Tense == ETaskTense.Future)
            {
                // Only future tasks of non-core loadins are renamed, and only when the console
                // shows per-loadin submenus for the current loadin count. The StartsWith check
                // keeps a task that is enqueued again from getting a second prefix: with
                // ObvilixLabsId 42, 'Scan' becomes '[42] Scan' once and stays that way.
                if (ObvilixCoreConstants.CoreLoadinProductId != task.Configuration.ActionId.ProductId && ConsoleConfig.UseLoadinProductSubmenus(CoreClient.LoadinManager.Loadins.Count))
                {
                    Loadin loadin = CoreClient.LoadinManager.FindLoadin(task.Configuration.ActionId.ProductId);
                    String prefix = "[" + loadin.ProductInfo.ObvilixLabsId + "] ";
                    if (!task.Configuration.TaskName.StartsWith(prefix))
                    {
                        task.Configuration.TaskName = prefix + task.Configuration.TaskName;
                    }
                }
            }

            ActionInfo actionInfo = GetLoadinActionInfo(task.Configuration.ActionId);
            if (actionInfo != null)
            {
                // The ActionInfo is written into the configuration's private m_ActionInfo field;
                // when no loadin or action info is found, the field is left as it was.
                this.ReflectionSetPrivateField(task.Configuration, "m_ActionInfo", actionInfo);
            }

            // Tests whether the AllowOnAllWorkstationTypesFlag bit is set in AllowedServerActions.
            // Only then can the core-server confirmation path run; otherwise the task goes
            // straight to the base queue.
            if ((CoreClient.Configuration.Core.AllowedServerActions & Obvilix.Common.Services.ServerActionsFlags.AllowOnAllWorkstationTypesFlag) == Obvilix.Common.Services.ServerActionsFlags.AllowOnAllWorkstationTypesFlag)
            {
                EnqueueWithWarning(task);
            }
            else
            {
                base.EnqueueTask(task);                
            }
        }

        /// <summary>
        /// Looks the field up on the compile-time type T, not the runtime type, with
        /// NonPublic|Instance binding. A private field declared only on a base class is therefore
        /// not found, and an InvalidOperationException is thrown.
        /// </summary>
        void ReflectionSetPrivateField<T>(T instance, string fieldName, object value)
        {
            Type type = typeof(T);
            System.Reflection.BindingFlags bf = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            System.Reflection.FieldInfo field = type.GetField(fieldName, bf);
            if (field == null)
            {
                throw new InvalidOperationException(string.Format("Cannot set field {0} in {1}: the field does not exist!", fieldName, type));
            }
            field.SetValue(instance, value);
        }

        internal Obvilix.Console.SDK.ActionInfo GetLoadinActionInfo(Obvilix.Console.SDK.ActionId actionId)
        {
            ActionInfo actionInfo = null;

            // Returns null when the id or its product is missing, or when no loadin owns the
            // product; that last case is also logged as an error.
            if (actionId == null || actionId.ProductId == null) return actionInfo;
            Loadin loadin = CoreClient.LoadinManager.FindLoadin(actionId.ProductId);

            if (loadin == null)
            {
                Tracer.Error(String.Format("Cannot find Core Loadin for actionId {0}", actionId));
            }
            else
            {
                actionInfo = loadin.GetActionInfo(actionId);
            }

            return actionInfo;
        }

        // Purpose: for GUI to send notifications on tasks that fails to be fetched during shutdown
        public void SendFakeTaskEvents()
        {
            // Queues a cache synchronization on the thread pool with the configured delay between
            // notifications, so this call returns before any notification is sent.
            SynchronizeTaskCache(ConsoleConfig.DelayBetweenSynchronizeNotification);
        }

        // Purpose: This function is over-ridden to synchronize the task cache on a background thread
        protected override void SynchronizeTaskCache(int delayBetweenNotifications)
        {
            // Defers the base synchronization to a pool thread; the delay is boxed into the state
            // object and cast back to int in SyncListCallback.
            ThreadPool.QueueUserWorkItem(SyncListCallback, delayBetweenNotifications);
        }

        // Purpose: A delegate synchronization to handle threading exceptions
        private void SyncListCallback(object delay)
        {
            // Both handlers only log, so a failed synchronization leaves the task list possibly
            // out of date instead of ending the process through an unhandled pool-thread
            // exception.
            try
            {
                base.SynchronizeTaskCache((int)delay);
            }
            catch (ThreadAbortException)
            {
                Tracer.Trace("Task synchronization thread was aborted");
            }
            catch (Exception ex)
            {
                Tracer.Error("Unhandled exception while synchronizing tasks list, tasks may not be in sync.", ex);
            }
        }

        protected override bool ShouldNotifyTask(Obvilix.Console.SDK.TaskStatus status)
        {
            bool result = base.ShouldNotifyTask(status);

            if (result)
            {
                CoreLoadinConsoleConfiguration consoleConfig = (CoreLoadinConsoleConfiguration)this.CoreClient.LoadinManager.CoreLoadin.ConsoleConfiguration;
                // Tasks owned by a LoadinUser stay hidden unless the core loadin's console
                // configuration enables DisplayLoadinOwnedTasks.
                result = result && (consoleConfig.DisplayLoadinOwnedTasks || !(status.Owner is LoadinUser));
            }

            // Separately from the checks above, a status is also dropped when its action's product
            // has no loadin in this console.
            Loadin loadin = CoreClient.LoadinManager.FindLoadin(status.TaskActionParams.ActionId.ProductId);
            result = result && loadin != null;

            return result;
        }

        private void EnqueueWithWarning(Obvilix.Console.SDK.Task task)
        {
            bool continueToEnqueue = true;

            ActionInfo actionInfo = CoreClient.LoadinManager.FindLoadin(task.Configuration.ActionId.ProductId).GetActionInfo(task.Configuration.ActionId);
            bool isCoreAction = actionInfo.ActionId.ProductId == ObvilixCoreConstants.CoreLoadinProductId;
            // Core-loadin actions are never flagged. For other actions, NoServerInstall and
            // NoServerExecution mark them as blocked on a server, and WarnIfTargetCoreServer asks
            // for a prompt only when neither block applies.
            bool disallowServerInstall = (!isCoreAction) && ((actionInfo.Attributes & ActionAttributes.NoServerInstall) == ActionAttributes.NoServerInstall);
            bool disallowServerExecution = (!isCoreAction) && ((actionInfo.Attributes & ActionAttributes.NoServerExecution) == ActionAttributes.NoServerExecution);
            bool promptOnServerExecution = (!disallowServerInstall) && (!disallowServerExecution) && ((actionInfo.Attributes & ActionAttributes.WarnIfTargetCoreServer) == ActionAttributes.WarnIfTargetCoreServer);

            // Because the flag is OR-ed in before comparing, this is true only when
            // AllowedServerActions has no bits besides AllowOnAllWorkstationTypesFlag. It is never
            // true for the workstation online-status check action.
            bool forAnyServerAttributes = !Equals(task.Configuration.ActionId, CoreLoadinConstants.checkWksOnlineStatusActionId) &&
                ((CoreClient.Configuration.Core.AllowedServerActions | Obvilix.Common.Services.ServerActionsFlags.AllowOnAllWorkstationTypesFlag) == Obvilix.Common.Services.ServerActionsFlags.AllowOnAllWorkstationTypesFlag);

            if (disallowServerInstall || disallowServerExecution || promptOnServerExecution || forAnyServerAttributes)
            {
                // Status is fetched only when one of the conditions holds. The first workstation
                // recognised as a core server decides the outcome and the loop stops there, so at
                // most one dialog is shown. With no core server among the targets, the task is
                // enqueued without a prompt.
                Dictionary<WorkstationId, WorkstationStatus> WorkstationStatus = this.CoreClient.WorkstationStatus.GetStatus(task.Workstations.WorkstationIds);
                foreach (Obvilix.Console.SDK.WorkstationStatus status in WorkstationStatus.Values)
                {
                    if (WorkstationStatusExtensions.IsCoreServer(status, CoreClient.Configuration.Core))
                    {
                        if (!CoreClient.Configuration.Core.AllowOnCoreServer(actionInfo, Tracer))
                        {
                            continueToEnqueue = WarnAboutImnentFailure(task);
                        }
                        else
                        {
                            continueToEnqueue = PromptAboutCoreServer(task);
                        }

                        break;
                    }
                }
            }

            // Cancel in either dialog sets this to false, and the task is then dropped without
            // being enqueued.
            if (continueToEnqueue)
            {
                base.EnqueueTask(task);
            }
        }

        private bool WarnAboutImnentFailure(Obvilix.Console.SDK.Task task)
        {
            String taskWarning;
            // A null GroupId selects the definite wording; a group target gets the 'MayExecute'
            // wording. The method returns true only when the user presses OK.
            if (task.Workstations.GroupId == null)
            {
                taskWarning = ConsoleResourceMgr.GetString("tag_tp_ExecuteDoomedTaskOnCoreServer");
            }
            else
            {
                taskWarning = ConsoleResourceMgr.GetString("tag_tp_MayExecuteDoomedTaskOnCoreServer");
            }

            string caption = this.CoreClient.LoadinManager.CoreLoadin.ProductInfo.DisplayName;

            return this.CoreClient.ShowMessageBox(taskWarning, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK;
        }

        /// <summary>
        /// Same dialog pattern as WarnAboutImnentFailure, used when the action is allowed on the
        /// core server but the user should still confirm.
        /// </summary>
        private bool PromptAboutCoreServer(Obvilix.Console.SDK.Task task)
        {
            String taskWarning;
            if (task.Workstations.GroupId == null)
            {
                taskWarning = ConsoleResourceMgr.GetString("tag_tp_ExecutingTaskOnCoreServer");
            }
            else
            {
                taskWarning = ConsoleResourceMgr.GetString("tag_tp_MayExecuteTaskOnCoreServer");
            }

            string caption = this.CoreClient.LoadinManager.CoreLoadin.ProductInfo.DisplayName;

            return this.CoreClient.ShowMessageBox(taskWarning, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK;
        }

    }

}
