/*
 * The constructor builds the product description, a help map that points at one help file, and a
 * CoreLoadinConsoleConfiguration. The Loadin members hand back new empty lists for actions, icons,
 * pages and status items, and a single privilege with one default group holding it. Every report,
 * product and workstation handler throws ArgumentException naming the requested id. As its own
 * action handler, the loadin approves every action and supplies no processor. Status values and
 * event ids are shown as their plain ToString text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The console's own core loadin, loaded from CoreLoadin.dll as the last Loadin subclass there.
    /// It names the core product, gives the help contexts the task processor client uses and is
    /// its own action handler. The core workstation actions are run by the server's task
    /// processor, so this loadin declares no actions, status items or pages of its own.
    /// </summary>
    public class ObvilixCoreLoadin : Loadin, IActionHandler
    {
        #region Private variables...

        private ProductInfo m_ProductInfo;
        private HelpContexts m_HelpContexts;
        private string m_HelpFilepath;
        /// <summary>
        /// Stored by Initialize.
        /// </summary>
        private INetworkCommunication m_NetworkCommunication;

        #endregion Private variables

        #region Constructors...

        public ObvilixCoreLoadin(CultureInfo localeToUse, bool allowUI)
            : base(localeToUse, allowUI)
        {
            // The date passed is default(DateTime), that is DateTime.MinValue. The version comes
            // from the console assembly's version constant.
            m_ProductInfo = new ProductInfo(ObvilixCoreConstants.CoreLoadinProductId, "Obvilix Core", EReleaseType.Shipping, new DateTime(),
                new VersionNumber(ConsoleConstants.AssemblyVersion), null, null, string.Empty, "Obvilix Core", string.Empty, "Obvilix Core Agent");

            // The path is joined by plain concatenation, so the directory string must end in a
            // separator.
            m_HelpFilepath = ConsoleConstants.SnapinDllExecutionDir() + "ObvilixCore.chm";
            m_HelpContexts = new HelpContexts();
            // The default node and the console root node both open the same help file.
            m_HelpContexts.ContextMap[ConsoleNode.DefaultNode] = m_HelpFilepath;
            m_HelpContexts.ContextMap[ConsoleNode.ConsoleRootScopeNode] = m_HelpFilepath;

            // The task processor client reads DisplayLoadinOwnedTasks from this configuration. It
            // starts out false.
            ConsoleConfiguration = new CoreLoadinConsoleConfiguration();
        }

        #endregion Constructors

        #region Loadin members...

        public override void Shutdown(int maxWaitMs)
        {
        }

        public override ProductInfo ProductInfo => m_ProductInfo;

        /// <summary>
        /// Each of these empty lists is built anew on every access, so a caller that adds to one
        /// changes nothing here.
        /// </summary>
        public override IList<StatusItemInfo> StatusInfo => new List<StatusItemInfo>();

        /// <summary>
        /// The only core privilege. DefaultPrivilegeGroups copies this list into the Administrator
        /// group.
        /// </summary>
        public override IList<Privilege> ProductPrivileges => new List<Privilege> { new Privilege(ObvilixCoreConstants.CoreLoadinProductId, "canEditPropertiesServer", "Edit server properties") };

        /// <summary>
        /// The core administrators' role, "{core product id}:Administrator", holds the core privilege.
        /// </summary>
        public override IList<PrivilegeGroup> DefaultPrivilegeGroups => new List<PrivilegeGroup> {
            new PrivilegeGroup("Administrator", "{" + ObvilixCoreConstants.CoreLoadinProductId + "}", "Administrator", new List<Privilege>(ProductPrivileges)) };

        public override ICollection<ActionInfo> Actions => new List<ActionInfo>();

        protected override IList<CorePropertyPage> PropertyPages => new List<CorePropertyPage>();

        public override IEnumerable<IconInfo> ActionIcons => new List<IconInfo>();

        public override IEnumerable<IconInfo> ProductIcons => new List<IconInfo>();

        public override HelpContexts HelpContexts => m_HelpContexts;

        public override string HelpFilepath => m_HelpFilepath;

        public override string GetStatusItemDisplayString(StatusItemInfo columnInfo, WorkstationStatus workstationStatus)
        {
            // A missing item or a null value shows the column's NoValueDisplayString. Otherwise
            // the value's ToString is used, so an Int32 of 5 shows as "5".
            var item = workstationStatus[columnInfo.StatusItemId];
            return item == null || item.Value == null ? columnInfo.NoValueDisplayString : item.Value.ToString();
        }

        public override string GetEventDescription(int eventId)
        {
            // Event ids have no text here. Id 42 becomes "42" in invariant digits.
            return eventId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The loadin declares no actions, so any id that reaches one of these handlers is rejected
        /// with an exception.
        /// </summary>
        public override void GenerateReport(ActionId reportType, List<WorkstationInfo> selectedWorkstations)
        {
            throw new ArgumentException("The core loadin has no report " + reportType);
        }

        public override void HandleReportAction(ActionId actionId, ReportInfo reportInfo)
        {
            throw new ArgumentException("The core loadin has no report action " + actionId);
        }

        [Obsolete("Please use HandleProductAction(ActionId, IConsoleScopeNode) instead")]
        public override void HandleProductAction(ActionId actionId)
        {
            throw new ArgumentException("The core loadin has no product action " + actionId);
        }

        public override void HandleWorkstationAction(ActionInfo actionInfo, TaskWorkstations selectedWorkstations, ETaskTense tense)
        {
            throw new ArgumentException("The core loadin has no workstation action " + actionInfo.ActionId);
        }

        #endregion Loadin members

        #region IActionHandler members...

        public void Initialize(CultureInfo localeInfo, INetworkCommunication netComm)
        {
            // The locale is ignored. Only the network channel is kept.
            m_NetworkCommunication = netComm;
        }

        public string GetTaskResultMessage(int taskResultCode)
        {
            // Result codes are shown as invariant digits, for example 3 becomes "3".
            return taskResultCode.ToString(CultureInfo.InvariantCulture);
        }

        public ActionProcessor GetActionProcessor(ActionId actionId)
        {
            // The core actions are processed by the server's task processor itself.
            return null;
        }

        public bool OkToProcessAction(TaskActionParams taskActionParams, WorkstationId workstationId, WorkstationStatus workstationLKS, out TaskActionResult doNotProcessReason)
        {
            // Every action is allowed on every workstation, and no reason is ever returned.
            doNotProcessReason = null;
            return true;
        }

        #endregion IActionHandler members
    }
}
