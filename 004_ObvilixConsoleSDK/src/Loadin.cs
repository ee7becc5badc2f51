using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// CoreLoadins provides the interface by which products provide product-specific information
    /// </summary>
    public abstract class Loadin
    {
        private ServerLoadinConfiguration m_serverConfiguration;
        private ConsoleLoadinConfiguration m_consoleConfiguration;

        private CultureInfo m_localeToUse;

        /// <summary>
        /// This should be true if this instance can use user interface elements. If this is false, then this instance should supress all UI.
        /// </summary>
        private bool m_bAllowUI;

        private ICoreConsole m_ownerConsole;

        private ICoreServer m_ownerServer;

        private ICoreConsoleMultiServer m_multiServerOwnerConsole;

        /// <summary>
        /// Before program exits, this method will be called. You should clean up any objects accordingly.
        /// </summary>
        /// <param name="maxWaitMs">Max time (in ms) that you can take to shutdown. After this time, we'll close anyway (but we'll give you a chance to shut down first if you can do it quickly).</param>
        public abstract void Shutdown(int maxWaitMs);

        /// <summary>
        /// Provides CoreConsole/CoreServer product-specific info
        /// </summary>
        public abstract ProductInfo ProductInfo { get; }

        /// <summary>
        /// Provides you with the info you need to identify workstation status items as product-specific
        /// </summary>
        public abstract IList<StatusItemInfo> StatusInfo { get; }

        /// <summary>
        /// Access this properity to get the list of product-specific privileges that can be applied to product accounts.
        /// </summary>
        public abstract IList<Privilege> ProductPrivileges { get; }

        /// <summary>
        /// Access this property to get your product's default account privilege groups.
        /// </summary>
        public abstract IList<PrivilegeGroup> DefaultPrivilegeGroups { get; }

        /// <summary>
        /// Provides info about the actions that the console will be able to do. Suggested Index ranges: 0-99 for realtime and 100-199 for postparse
        /// </summary>
        public abstract ICollection<ActionInfo> Actions { get; }

        /// <summary>
        /// Gives access to this instances custom property pages
        /// </summary>
        protected abstract IList<CorePropertyPage> PropertyPages { get; }

        /// <summary>
        /// Access this property to get the collection of icons that can be accessed by keyname for the console toolbars, right-click context menus, and dialog boxes.
        /// </summary>
        public abstract IEnumerable<IconInfo> ActionIcons { get; }

        /// <summary>
        /// Access this property to get the collection of icons that you may request for product display (when we can't locate the product icon for you).
        /// </summary>
        public abstract IEnumerable<IconInfo> ProductIcons { get; }

        /// <summary>
        /// Access this property to obtain the help context IDs
        /// </summary>
        public abstract HelpContexts HelpContexts { get; }

        /// <summary>
        /// Access this property to obtain the help file content
        /// </summary>
        public abstract string HelpFilepath { get; }

        /// <summary>
        /// This method is called every time we encounter a workstationstatus item that we cannot interpret and that has a StatusItemId listed in the StatusColumnInfo
        /// </summary>
        /// <param name="columnInfo">The column info item that we couldn't match earlier.</param>
        /// <param name="workstationStatus">The workstation that the status item we received is from.</param>
        public abstract string GetStatusItemDisplayString(StatusItemInfo columnInfo, WorkstationStatus workstationStatus);

        public abstract string GetEventDescription(int eventId);

        public abstract void GenerateReport(ActionId reportType, List<WorkstationInfo> selectedWorkstations);

        public abstract void HandleReportAction(ActionId actionId, ReportInfo reportInfo);

        /// <summary>
        /// Inform loadin that action is begin handled.
        /// </summary>
        /// <param name="actionId"></param>
        [Obsolete("Please use HandleProductAction(ActionId, IConsoleScopeNode) instead")]
        public abstract void HandleProductAction(ActionId actionId);

        /// <summary>
        /// Informs the Loadin that console action is being handled. The Loadin may use output the results of the action to the provided IWorkstationTask.
        /// </summary>
        /// <param name="actionInfo">The action being handled.</param>
        /// <param name="selectedWorkstations"></param>
        /// <param name="tense"></param>
        public abstract void HandleWorkstationAction(ActionInfo actionInfo, TaskWorkstations selectedWorkstations, ETaskTense tense);

        /// <summary>
        /// Gets the LocaleToUse.
        /// </summary>
        protected CultureInfo LocaleToUse
        {
            get { return m_localeToUse; }
        }

        protected bool AllowUI
        {
            get
            {
                return m_bAllowUI;
            }
        }

        protected ICoreConsole OwnerConsole
        {
            get
            {
                return m_ownerConsole;
            }
        }

        protected ICoreConsoleMultiServer MultiServerOwnerConsole
        {
            get
            {
                return m_multiServerOwnerConsole;
            }
        }

        protected ICoreServer OwnerServer
        {
            get
            {
                return m_ownerServer;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="localeToUse">The language to use for internationalization.</param>
        /// <param name="allowUI">Should this instance provide any user interface elements (dialogs, message boxes, etc).</param>
        public Loadin(CultureInfo localeToUse, bool allowUI)
        {
            // LocaleToUse and AllowUI are fixed here and never change afterwards.
            m_localeToUse = localeToUse;
            m_bAllowUI = allowUI;
        }

        /// <summary>
        /// This is the main method that the runtime calls to initialize any data this class needs before calling.
        /// <para />This method cannot include UI components (because some implementations will not include any UI).
        /// </summary>
        /// <param name="ownerConsole">The ICoreConsole that is running this CoreLoadin</param>
        public virtual void Initialize(ICoreConsole ownerConsole)
        {
            // Only the owner matching the host is set; the other owner properties stay null, so
            // derived classes must check which one they have.
            m_ownerConsole = ownerConsole;
        }

        /// <summary>
        /// This method is called to initialize the Loadin instance when it is loaded on a CoreServer. 
        /// </summary>
        /// <param name="ownerServer">The ICoreServer that is loading the CoreLoadin</param>
        public virtual void Initialize(ICoreServer ownerServer)
        {
            m_ownerServer = ownerServer;
        }

        /// <summary>
        /// Initializes the Loadin when loaded by the MultiServer CoreConsole infrastructure
        /// </summary>
        /// <param name="multiServerOwnerConsole"></param>
        public virtual void Initialize(ICoreConsoleMultiServer multiServerOwnerConsole)
        {
            m_multiServerOwnerConsole = multiServerOwnerConsole;
            // The multi-server console is also stored as OwnerConsole, so code that only reads
            // OwnerConsole still works under this host.
            m_ownerConsole = multiServerOwnerConsole;
        }

        /// <summary>
        /// Returns the loadin configuration.
        /// </summary>
        public virtual ServerLoadinConfiguration ServerConfiguration
        {
            get
            {
                return m_serverConfiguration;
            }
            set
            {
                // The first assignment keeps the caller's instance; every later one copies into
                // it, so references handed out earlier keep seeing current values.
                if (m_serverConfiguration == null)
                    m_serverConfiguration = value;
                else
                    m_serverConfiguration.InternalCopyFrom(value);
            }
        }

        /// <summary>
        /// Returns the loadin configuration.
        /// </summary>
        public virtual ConsoleLoadinConfiguration ConsoleConfiguration
        {
            get
            {
                return m_consoleConfiguration;
            }
            set
            {
                // Same rule as ServerConfiguration: the first instance is kept and later values
                // are copied into it rather than replacing it.
                if (m_consoleConfiguration == null)
                    m_consoleConfiguration = value;
                else
                    m_consoleConfiguration.InternalCopyFrom(value);
            }
        }

        /// <summary>
        /// Provides all of the CoreConsolePropertyPage instances from the PropertyPages
        /// </summary>
        public IList<CoreConsolePropertyPage> ConsolePropertyPages
        {
            get
            {
                List<CoreConsolePropertyPage> consolePropertyPages = new List<CoreConsolePropertyPage>();
                // Built fresh on each access from PropertyPages; pages of other kinds are skipped,
                // and a page deriving from both page types would appear in both lists.
                foreach (var propPage in this.PropertyPages)
                {
                    if (propPage is CoreConsolePropertyPage)
                        consolePropertyPages.Add(propPage as CoreConsolePropertyPage);
                }
                return consolePropertyPages;
            }
        }

        /// <summary>
        /// Provides all of the CoreServerPropertyPage instances from the PropertyPages
        /// </summary>
        public IList<CoreServerPropertyPage> ServerPropertyPages
        {
            get
            {
                List<CoreServerPropertyPage> serverPropertyPages = new List<CoreServerPropertyPage>();
                foreach (var propPage in this.PropertyPages)
                {
                    if (propPage is CoreServerPropertyPage)
                        serverPropertyPages.Add(propPage as CoreServerPropertyPage);
                }
                return serverPropertyPages;
            }
        }

        public virtual IList<AlertModel> AlertModels
        {
            get
            {
                // Returns a new empty list on every call unless overridden.
                return new List<AlertModel>();
            }
        }

        public virtual ActionInfo GetActionInfo(ActionId actionId)
        {
            // Search through the provided list
            foreach (ActionInfo info in GetAllActionInfo())
            {
                if (info.ActionId == actionId)
                {
                    return info;
                }
            }

            return null;
        }

        public virtual ICollection<ActionInfo> GetAllActionInfo()
        {
            return Actions;
        }



        /// <summary>
        /// This method is called to query the Loadin for which actions it can support. The Loadin should return all of the actions it can support from the provided list.
        /// </summary>
        /// <returns>
        /// Actions that are supported on the requestedActions list.
        /// </returns>
        public virtual IList<ActionInfo> GetScopeNodeActions(ConsoleNode nodeType, IList<ActionId> requestedActions)
        {
            // Default null means no supported actions; callers must treat null as empty.
            return null;
        }

        /// <summary>
        /// This method is called to query the Loadin for which actions it can support. The Loadin should return all of the actions it can support from the provided list.
        /// </summary>
        /// <returns>
        /// Actions that are supported on the requestedActions list.
        /// </returns>
        public virtual IList<ActionInfo> GetScopeNodeActions(ConsoleNode nodeType, IList<ActionId> requestedActions, GroupId group)
        {
            // The group is ignored by default so existing overrides of the two-argument form keep
            // working.
            return GetScopeNodeActions(nodeType, requestedActions);
        }

        /// <summary>
        /// This method is called to query the Loadin for which workstation actions it can support. The Loadin should return all of the actions it can support from the provided list.
        /// </summary>
        /// <returns>
        /// Actions that are supported from the selected workstation action list.
        /// </returns>
        public virtual IList<ActionInfo> GetSelectedWorkstationActions(StatusDataResult workstationStatus, bool containsManaged, bool containsUnmanaged)
        {
            // Default null means no workstation actions are offered.
            return null;
        }

        /// <summary>
        /// Notifies the loadin when a task is started. This method will be called before the task is actually run.
        /// </summary>
        /// <param name="task">Task's information.</param>
        /// <param name="scheduleTrigger">The schedule trigger that fired this task, or null if the task couldn't be retreived.</param>
        public virtual void OnTaskFired(TaskId task, Trigger scheduleTrigger)
        {

        }

        public virtual string GetAlertModelShortNameDisplayString(AlertModelId alertModelId)
        {
            return null;
        }

        public virtual string GetAlertModelDescriptionDisplayString(AlertModelId alertModelId)
        {
            return null;
        }

        public virtual bool ConfigureAlertDetection(Dictionary<AlertModelId, bool> alertModelsToEnableDisable)
        {
            // The default reports success without changing any alert detection.
            return true;
        }

        /// <summary>
        /// Inform loadin that action is begin handled.
        /// </summary>
        public virtual void HandleProductAction(ActionInfo action, IConsoleScopeNode scopeNode)
        {
            // Routes to the obsolete single-argument overload so older loadins that only override
            // it still receive the action; the scope node is dropped.
            HandleProductAction(action.ActionId);
        }

        public virtual Capability[] Capabilities
        {
            // Null means the loadin declares no capabilities.
            get { return null; }
        }

    }
}
