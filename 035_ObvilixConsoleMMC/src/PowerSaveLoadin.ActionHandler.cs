/*
 * Supplies the console-side action and status logic for the power saving loadin. It turns
 * workstation status items into localized cell text and decides, per workstation, whether an
 * install, uninstall or reassign action should run. It maps action ids to processor objects, each
 * built with the stored network link and timeouts read from PowerSaveServerConfiguration. It also
 * walks the group tree recursively and edits the configuration's in-use policy map, saving it
 * through a lock, save and unlock cycle with retries. InitializeMembers builds the status item ids
 * that the display and action checks compare against, and Initialize stores the network link that
 * GetActionProcessor hands to every processor it builds except the savings one.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Globalization;
using System.ServiceModel;
using System.Linq;

using Obvilix.Core.LoadinServiceExtensions;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Location;
using static Obvilix.Console.SDK.Alert;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Settings;

using Microsoft.ManagementConsole;

using Obvilix.Console.MMC.Properties;
using System.Drawing;
using Microsoft.Win32;

namespace Obvilix.Console.MMC
{
	public partial class PowerSaveLoadin : Loadin, IActionHandler
	{
		/// <summary>
		/// Finds the root group by matching each group's text form against a fixed id string, then
		/// returns every visible group below it. The root itself is never part of the result.
		/// </summary>
		List<ConsoleGroupInfo> GetConsoleGroupsInfo(ICoreConsole console)
		{
			List<ConsoleGroupInfo> consoleGroupInfos = new List<ConsoleGroupInfo>();

			List<GroupId> allgroups = console.GroupsManager.GetAllGroups();
			GroupId UnassignedGroupId = null;
			foreach (GroupId g in allgroups)
			{
				// The comparison is on the GroupId's string form, so it is exact and
				// case-sensitive; the first match wins and the loop stops.
				if (g.ToString().Equals("{ccb9643a-4afb-457a-b463-9eb2a2e85f73}"))
				{
					UnassignedGroupId = g;
					break;
				}
			}
			// When no group matches, the method returns an empty list rather than null.
			if (UnassignedGroupId != null)
			{
				consoleGroupInfos.AddRange(GetAllChildGroupInfo(UnassignedGroupId, console));
			}

			return consoleGroupInfos;
		}

		/// <summary>
		/// Depth-first walk in post-order: for each visible child, all of its descendants are added
		/// first and the child itself last. For a child A with children B and C, the result is B,
		/// C, A.
		/// </summary>
		List<ConsoleGroupInfo> GetAllChildGroupInfo(GroupId currGroupId, ICoreConsole console)
		{
			List<ConsoleGroupInfo> consoleGroupInfos = new List<ConsoleGroupInfo>();

			List<GroupId> childGroupIds = console.GroupsManager.GetGroupChildren(currGroupId);
			foreach (GroupId id in childGroupIds)
			{
				GroupInfo gInfo = console.GroupsManager.GetGroupInfo(id);
				// A group that is missing or not visible is skipped together with its whole
				// subtree, because the recursion only happens inside this branch.
				if (gInfo != null && gInfo.Visible)
				{
					List<GroupId> existingchiids = console.GroupsManager.GetGroupChildren(gInfo.Id);
					// The children are fetched a second time here only to skip the recursive call
					// for leaves; the recursive call would return an empty list for them anyway.
					if (existingchiids.Count != 0)
					{
						consoleGroupInfos.AddRange(GetAllChildGroupInfo(gInfo.Id, console));
					}
					ConsoleGroupInfo childGroupInfo = new ConsoleGroupInfo();
					// Each entry carries the console it came from, so callers can act on the group
					// without needing the console passed separately.
					childGroupInfo.Console = console;
					childGroupInfo.GroupId = id;
					childGroupInfo.GroupName = gInfo.Name;
					consoleGroupInfos.Add(childGroupInfo);
				}
			}
			return consoleGroupInfos;
		}
		/// <summary>
		/// Saves the configuration under the lock and releases the lock even when the save throws.
		/// </summary>
		static void SaveAndUnlock(ICoreBase core, LockId lockId, LoadinConfiguration configuration)
		{
			try
			{
				core.SaveConfiguration(lockId, configuration);
			}
			finally
			{
				core.Unlock(lockId, configuration);
			}
		}

		/// <summary>
		/// Tries up to five times to take the server lock on PowerSaveServerConfiguration. On
		/// success it saves a configuration built from the current one and unlocks. After each
		/// failed attempt it waits five seconds, so a caller can block for about 25 seconds before
		/// getting false.
		/// </summary>
		bool SaveConfiguration(ICoreServer coreServer)
		{
			int totalNumberoftimeToTry = 5;
			int CurrentTry = 0;
			bool success = false;

			while (CurrentTry < totalNumberoftimeToTry)
			{
				LockId lockId = coreServer.Lock(PowerSaveServerConfiguration);
				// A null LockId means the lock was not granted, for example because another holder
				// has it, so this attempt counts as a failure.
				if (lockId != null)
				{
					// The save receives a new object built by the copy constructor, not the live
					// field itself.
					PowerSaveServerConfiguration deepCopyPSConfig = new PowerSaveServerConfiguration(PowerSaveServerConfiguration);
					SaveAndUnlock(coreServer, lockId, deepCopyPSConfig);
					success = true;
					break;
				}
				CurrentTry++;
				Thread.Sleep(new TimeSpan(0, 0, 0, 5));
			}
			return success;
		}
		/// <summary>
		/// Same retry loop as the server overload: five attempts with a five second wait after each
		/// failure. It locks and saves through the console interface instead, and is used by
		/// UnlockAllPoliciesLockByConsole.
		/// </summary>
		bool SaveConfiguration(ICoreConsole coreConsole)
		{
			int totalNumberoftimeToTry = 5;
			int CurrentTry = 0;
			bool success = false;

			while (CurrentTry < totalNumberoftimeToTry)
			{
				LockId lockId = coreConsole.Lock(PowerSaveServerConfiguration);
				if (lockId != null)
				{
					PowerSaveServerConfiguration deepCopyPSConfig = new PowerSaveServerConfiguration(PowerSaveServerConfiguration);
					SaveAndUnlock(coreConsole, lockId, deepCopyPSConfig);
					success = true;
					break;
				}
				CurrentTry++;
				Thread.Sleep(new TimeSpan(0, 0, 0, 5));
			}
			return success;
		}

		/// <summary>
		/// Returns the names of all groups below currGroupId in post-order, children before their
		/// parent. Unlike GetAllChildGroupInfo it does not filter on visibility. Equal names are
		/// not merged, so the list can hold duplicates.
		/// </summary>
		List<String> GetAllChildNodeNames(GroupId currGroupId, ICoreConsole console)
		{
			List<String> childGroupNames = new List<string>();

			List<GroupId> childGroupIds = console.GroupsManager.GetGroupChildren(currGroupId);
			foreach (GroupId id in childGroupIds)
			{
				GroupInfo gInfo = console.GroupsManager.GetGroupInfo(id);
				if (gInfo != null)
				{
					// first add the kids of this group ..
					List<GroupId> existingchiids = console.GroupsManager.GetGroupChildren(gInfo.Id);
					if (existingchiids.Count != 0)
					{
						childGroupNames.AddRange(GetAllChildNodeNames(gInfo.Id, console));
					}
					// next add the current group to the list.
					childGroupNames.Add(gInfo.Name);
				}
			}
			return childGroupNames;
		}

		/// <summary>
		/// Core Service will request a localized string to display for a status item to be shown
		/// in a cell in the list view.
		/// 
		/// Parameters:
		/// StatusItemInfo : The StatusItemInfo that your loadin is responsible for.
		/// LastKnownStatus : The LastKnownStatus of the workstation.
		/// 
		/// Return Type : String : The string that should be displayed in the cell in the list view.
		/// 
		/// When the last event says the client was uninstalled, the Version column shows the
		/// uninstalled text and every other column shows the no-value text.
		/// </summary>
		public override string GetStatusItemDisplayString(StatusItemInfo columnInfo, WorkstationStatus wksStatus)
		{
			// The last event item is read for every column, because an uninstalled client
			// overrides what the other columns show.
			StatusItem psLastEvent = wksStatus[m_sidPsLastEvent];
			StatusItem reqStatusItem = wksStatus[columnInfo.StatusItemId];

			if (psLastEvent != null && psLastEvent.Value != null && !(psLastEvent.Value is DBNull))
			{
				// int.Parse throws FormatException if the stored value's text is not an integer.
				int intPSLastEvent = int.Parse(psLastEvent.Value.ToString());
				// Only codes strictly between 1000 and 1039, that is 1001 to 1038, are treated as
				// events; anything outside falls through to the per-column handling below.
				if (intPSLastEvent > 1000 && intPSLastEvent < 1039)
				{
					if (intPSLastEvent == (int)EPowerSaveEvent.Uninstalled)
					{
						if (reqStatusItem.StatusItemId.Equals(m_sidPsVersion))
						{
							// this case of -1 & uninstalled is to deal with the subitem of Version. cos it should be uninstalled, not N/A.
							return GetPowerSaveEventDisplayString(EPowerSaveEvent.Uninstalled);
						}
						else
						{
							return (columnInfo.NoValueDisplayString);
						}
					}
				}
			}
			// By this point an uninstalled last event has already returned, so this branch only
			// has to show text for the other events in range.
			if (reqStatusItem.StatusItemId.Equals(m_sidPsLastEvent))
			{
				// fetch Localized string for event..
				if (reqStatusItem.Value != null && !(reqStatusItem.Value is DBNull))
				{
					int intPSLastEvent = int.Parse(reqStatusItem.Value.ToString());
					// An out-of-range code, such as 1000 or 1039, shows the column's no-value
					// text.
					if (intPSLastEvent > 1000 && intPSLastEvent < 1039)
					{
						if (intPSLastEvent != (int)EPowerSaveEvent.Uninstalled)
						{
							return GetPowerSaveEventDisplayString((EPowerSaveEvent)intPSLastEvent);
						}
					}
				}
				return (columnInfo.NoValueDisplayString);
			}
			else if (reqStatusItem.StatusItemId.Equals(m_sidPsMode))
			{
				// A value of -1 is handled as "no value" for this column, just as null and DBNull
				// are.
				if (reqStatusItem.Value == null || reqStatusItem.Value is DBNull || reqStatusItem.Value.ToString() == "-1")
					return (columnInfo.NoValueDisplayString);

				int intPSMode = int.Parse(reqStatusItem.Value.ToString());
				string DisplayString = "";
				// A mode that matches none of the four enum cases returns an empty string, not the
				// no-value text.
				switch (intPSMode)
				{
					case (int)EPowerSaveMode.audit:
						{
							DisplayString = PowerSaveResourceMgr.GetString("tag_wlv_PSMode_Audit");
						}
						break;
					case (int)EPowerSaveMode.full:
						{
							DisplayString = PowerSaveResourceMgr.GetString("tag_wlv_PSMode_Full");
						}
						break;
					case (int)EPowerSaveMode.deferredMode:
						{
							DisplayString = PowerSaveResourceMgr.GetString("tag_wlv_PSMode_DeferredMode");
						}
						break;
					case (int)EPowerSaveMode.restartRequired:
						{
							DisplayString = PowerSaveResourceMgr.GetString("tag_wlv_PSMode_RestartRequired");
						}
						break;
					default:
						break;
				}
				return DisplayString;
			}
			else if (reqStatusItem.StatusItemId.Equals(m_sidPsWindowsPowerOptions))
			{
				if (reqStatusItem.Value == null || reqStatusItem.Value is DBNull || reqStatusItem.Value.ToString() == "-1")
					return (columnInfo.NoValueDisplayString);

				// Object.Equals matches only if both the type and the value agree. Only a boxed
				// Int32 equal to Override shows the override text, and every other value shows the
				// allow text.
				if (!Object.Equals(reqStatusItem.Value, (Int32)EWindowsPowerOptions.Override))
				{
					return PowerSaveResourceMgr.GetString("tag_wlv_WindowsPowerOptions_Allow");
				}
				else
				{
					return PowerSaveResourceMgr.GetString("tag_wlv_WindowsPowerOptions_Override");
				}
			}
			else if (reqStatusItem.StatusItemId.Equals(m_sidPsLastConfig))
			{
				DateTime time1971 = new DateTime(1971, 2, 1, 0, 0, 0);
				// The ternary substitutes the sentinel DateTime for null or DBNull so the year
				// test below always has a value. A non-null value must be a boxed DateTime, or the
				// cast throws.
				DateTime reqTime = ((reqStatusItem.Value == null || reqStatusItem.Value is DBNull) ? new DateTime(1971, 2, 1, 0, 0, 0) : (DateTime)reqStatusItem.Value);
				// Only the year is compared, so any timestamp in the sentinel's year counts as
				// "never configured" and shows the no-value text.
				if (reqStatusItem.Value == null || reqStatusItem.Value is DBNull || time1971.Year == reqTime.Year)  //to determine if the value is 1971/02/01 8:00:00
				{
					return columnInfo.NoValueDisplayString;
				}
				else
				{
					return reqStatusItem.Value.ToString();
				}
			}
			else if (reqStatusItem.StatusItemId.Equals(m_sidPsVersion))
			{
				if (reqStatusItem.Value == null || reqStatusItem.Value is DBNull)
					return (columnInfo.NoValueDisplayString);

				// For the Version column, -1 shows the uninstalled text rather than the no-value
				// text, so an uninstalled client reads the same here as in the early return above.
				if (reqStatusItem.Value.ToString() == "-1")
				{
					return (GetPowerSaveEventDisplayString(EPowerSaveEvent.Uninstalled));
				}

				return reqStatusItem.Value.ToString();
			}
			else if (reqStatusItem.StatusItemId.Equals(m_sidPsConsumptionProfile))
			{

				if (reqStatusItem.Value == null || reqStatusItem.Value is DBNull || reqStatusItem.Value.ToString() == "-1")
					return (columnInfo.NoValueDisplayString);

				// The integer profile id is turned into text by
				// GetConsumptionProfileDisplayString.
				return GetConsumptionProfileDisplayString(int.Parse(reqStatusItem.Value.ToString()));

			}
			else if (reqStatusItem.StatusItemId.Equals(m_sidPsMonitorModel) || reqStatusItem.StatusItemId.Equals(m_sidPsComputerModel))
			{
				if (reqStatusItem.Value == null || reqStatusItem.Value is DBNull || reqStatusItem.Value.ToString() == "-1")
					return (columnInfo.NoValueDisplayString);

				return reqStatusItem.Value.ToString();
			}
			else if (reqStatusItem.StatusItemId.Equals(m_sidPsPolicyId))
			{
				if (reqStatusItem.Value == null || reqStatusItem.Value is DBNull || reqStatusItem.Value.ToString() == "-1")
					return (columnInfo.NoValueDisplayString);

				// The integer policy id is turned into text by GetPolicyDisplayString.
				return GetPolicyDisplayString(int.Parse(reqStatusItem.Value.ToString()));
			}
			else
			{
				// Any status item not listed above is shown as its raw text.
				return reqStatusItem.Value.ToString();
			}
		}

		// Releases every policy that this machine holds in use and saves the configuration.
		public void UnlockAllPoliciesLockByConsole()
		{
			// InUsePolicyNames maps a policy name to the host name that holds it; this machine's
			// name is the key used to find its own entries.
			string myHostName = System.Environment.MachineName;
			// Returns without saving when the map is empty or no entry belongs to this host.
			if (PowerSaveServerConfiguration.InUsePolicyNames.Count == 0 || !PowerSaveServerConfiguration.InUsePolicyNames.Values.Contains(myHostName))
				return;

			// The matching keys are copied into a list first, so that removing entries does not
			// change the dictionary while it is being enumerated.
			List<string> lstPolicyNames = PowerSaveServerConfiguration.InUsePolicyNames.Keys.Where(lockedPolicyName => PowerSaveServerConfiguration.InUsePolicyNames[lockedPolicyName].Equals(myHostName)).ToList();
			foreach (var policyName in lstPolicyNames)
			{
				if (PowerSaveServerConfiguration.InUsePolicyNames.ContainsKey(policyName))
				{
					PowerSaveServerConfiguration.InUsePolicyNames.Remove(policyName);
				}
			}
			// The save goes through the console and may retry for several seconds; its result is
			// not checked here.
			SaveConfiguration(OwnerConsole);
		}
		/// <summary>
		/// Clears every in-use entry, whatever host holds it, and saves through the server. When
		/// the map is already empty, nothing is saved.
		/// </summary>
		public void UnlockAllPolicies()
		{
			if (PowerSaveServerConfiguration.InUsePolicyNames.Count > 0)
			{
				PowerSaveServerConfiguration.InUsePolicyNames.Clear();
				SaveConfiguration(OwnerServer);
			}
		}

		/// <summary>
		/// Returns the group lock, or null after showing a stop-icon message box saying the policy
		/// is in use; callers must check for null before editing the policy.
		/// </summary>
		public LockId LockPolicy(GroupId groupId)
		{
			LockId lockPolicyID = OwnerConsole.GroupsManager.Lock(groupId);
			if (lockPolicyID == null)
			{
				OwnerConsole.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_Message_PolicyInUse"),
												   PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"),
												   MessageBoxButtons.OK,
												   MessageBoxIcon.Stop);
			}
			return lockPolicyID;
		}
		/// <summary>
		/// Creates a policy by copying the policy named "Default", registers it in
		/// _PolicyNameToSettings under the new policy's name, and makes sure a matching group
		/// exists.
		/// </summary>
		private void AddNewPolicy(String i_strPolicyName)
		{
			//copy from Default Policy to be this new policy.
			if (i_strPolicyName.Contains(" "))
			{
				// Spaces become underscores before the copy, so "Night Shift" is created as
				// "Night_Shift".
				i_strPolicyName = i_strPolicyName.Replace(' ', '_');
			}
			Policy newPolicy = _PolicyManager.CopyPolicy("Default", i_strPolicyName);
			// When CopyPolicy returns null, nothing is registered and no group is created.
			if (newPolicy != null)
			{
				_PolicyNameToSettings.Add(newPolicy.Name, newPolicy);
				PolicyGroupManager.CreatePolicyGroupIfRequired(OwnerConsole.GroupsManager, newPolicy);
			}
		}

		public override string GetEventDescription(int eventId)
		{
			return null;
		}
		/// <summary>
		/// Only the network link is kept; localeInfo is not used here.
		/// </summary>
		public void Initialize(CultureInfo localeInfo, INetworkCommunication netComm)
		{
			m_netComm = netComm;
		}

		public string GetTaskResultMessage(int taskResultCode)
		{
			return "No message";
		}

		/// <summary>
		/// Picks the processor class for an action id; an id that matches none of the branches
		/// returns null. Timeouts are whole minutes cut down by the int cast, so a 90-second
		/// timeout becomes 1.
		/// </summary>
		public ActionProcessor GetActionProcessor(ActionId actionId)
		{
			ActionProcessor actionProcessor = null;

			if (actionId.Equals(PowerSaveConstants.getPowerSaveConfig) ||
				actionId.Equals(PowerSaveConstants.setPowerSaveConfig) ||
				actionId.Equals(PowerSaveConstants.setEnergyConsumptionProfile) ||
				actionId.Equals(PowerSaveConstants.getEnergyConsumptionProfile) ||
				actionId.Equals(PowerSaveConstants.setPowerPlan) ||
				actionId.Equals(PowerSaveConstants.getPowerPlan) ||
				actionId.Equals(PowerSaveConstants.autoSetPowerPlan) ||
				actionId.Equals(PowerSaveConstants.setAdministerPowerSave) ||
				actionId.Equals(PowerSaveConstants.powerSaveConfigUpdate))
			{
				// This processor is the only one besides the report processor that also receives
				// this loadin instance.
				actionProcessor = new ConfigPowerSaveActionProcessor(m_netComm, this, OwnerServer, (int)PowerSaveServerConfiguration.GeneralTaskTimeOutValue.TotalMinutes);
			}
			else if (actionId.Equals(PowerSaveConstants.uninstallPowerSaveClient))
			{
				// Install and uninstall use their own timeout setting, separate from the general
				// task timeout used by the other processors.
				actionProcessor = new UninstallPowerSaveActionProcessor(m_netComm, OwnerServer, (int)PowerSaveServerConfiguration.InstallUnInstallTaskTimeOutValue.TotalMinutes);
			}
			else if (actionId.Equals(PowerSaveConstants.installPowerSaveClient))
			{
				actionProcessor = new InstallPowerSaveActionProcessor(m_netComm, OwnerServer, (int)PowerSaveServerConfiguration.InstallUnInstallTaskTimeOutValue.TotalMinutes);
			}
			else if (actionId.Equals(PowerSaveConstants.setPowerSaveLicenseInfo) ||
						  actionId.Equals(PowerSaveConstants.getPowerSaveLicenseInfo))
			{
				actionProcessor = new ConfigPSLicenseInfoActionProcessor(m_netComm, OwnerServer, (int)PowerSaveServerConfiguration.GeneralTaskTimeOutValue.TotalMinutes);
			}
			else if (actionId.Equals(PowerSaveConstants.powerSaveEnable) ||
				actionId.Equals(PowerSaveConstants.powerSaveDisable) ||
				actionId.Equals(PowerSaveConstants.schedulePowerSaveEnable) ||
				actionId.Equals(PowerSaveConstants.schedulePowerSaveDisable) ||
				actionId.Equals(PowerSaveConstants.overrideWindowsPowerOptions) ||
				actionId.Equals(PowerSaveConstants.allowWindowsPowerOptions) ||
				actionId.Equals(PowerSaveConstants.passwordProtectionEnable) ||
				actionId.Equals(PowerSaveConstants.passwordProtectionDisable) ||
				actionId.Equals(PowerSaveConstants.enableStealthMode) ||
				actionId.Equals(PowerSaveConstants.disableStealthMode))
			{
				actionProcessor = new GenericPowerSaveActionProcessor(actionId, m_netComm, OwnerServer, (int)PowerSaveServerConfiguration.GeneralTaskTimeOutValue.TotalMinutes);
			}
			else if (actionId.Equals(PowerSaveConstants.powerSaveFullReport) || actionId.Equals(PowerSaveConstants.powerSaveAuditOnlyReport) || actionId.Equals(PowerSaveConstants.powerSaveSystemActivityReport))
			{
				// Report processors receive no timeout value.
				actionProcessor = new GenerateReportActionProcessor(m_netComm, this, OwnerServer);
			}
			else if (actionId.Equals(PowerSaveConstants.reassignPolicy) || actionId.Equals(PowerSaveConstants.systemReassignPolicy))
			{
				actionProcessor = new ReassignPolicyActionProcessor(actionId, m_netComm, OwnerServer, (int)PowerSaveServerConfiguration.GeneralTaskTimeOutValue.TotalMinutes);
			}
			else if (actionId.Equals(PowerSaveConstants.initializePS))
			{
				actionProcessor = new InitializePowerSaveProcessor(actionId, m_netComm, PowerSaveServerConfiguration, OwnerServer, (int)PowerSaveServerConfiguration.GeneralTaskTimeOutValue.TotalMinutes);
			}
			else if (actionId.Equals(PowerSaveConstants.sendSavingsSummaryToWorkstation))
			{
				// The savings processor gets the database connection string instead of the network
				// link and a timeout.
				actionProcessor = new UpdateSavingsActionProcessor(m_netComm, OwnerServer.RDBConnectionString);
			}

			return actionProcessor;
		}

		/// <summary>
		/// Runs only for this product's actions; all others return true. Returning false with a
		/// no_failure result tells the caller to skip the workstation without reporting an error,
		/// while wksNeedToUpgrade reports a reason.
		/// </summary>
		public bool OkToProcessAction(TaskActionParams taskActionParams, WorkstationId workstationId, WorkstationStatus workstationLKS, out TaskActionResult failureResult)
		{
			failureResult = null;
			if (taskActionParams.ActionId.ProductId.Equals(PowerSaveConstants.ProductId))
			{
				// Both values come from the workstation's last known status. The (int) casts below
				// require the last event to be stored as a boxed int.
				object objPSLastEvent = workstationLKS.GetStatusItemValue(m_sidPsLastEvent);
				object objPSVersion = workstationLKS.GetStatusItemValue(m_sidPsVersion);

				if (taskActionParams.ActionId.Equals(PowerSaveConstants.installPowerSaveClient))
				{
					//Get Condition: if the client is installed, and Version is equal to Server..
					//then no need to reinstall the client.
					if (objPSLastEvent != null && !string.IsNullOrEmpty(objPSLastEvent.ToString()) && objPSVersion != null && !string.IsNullOrEmpty(objPSVersion.ToString()))
					{
						int PowerSaveLastEvent = (int)objPSLastEvent;

						// An install is skipped when the client is not uninstalled and its version
						// text equals this assembly's version text. A client with an older or
						// newer version is reinstalled.
						if (PowerSaveLastEvent != (int)EPowerSaveEvent.Uninstalled && objPSVersion.Equals(PowerSaveConstants.AssemblyVersion.ToString()))
						{
							failureResult = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
							return false;
						}
					}
				}
				else if (taskActionParams.ActionId.Equals(PowerSaveConstants.uninstallPowerSaveClient))
				{
					// With no last event recorded, the client is treated as never installed, so
					// the uninstall is skipped.
					if (objPSLastEvent == null || string.IsNullOrEmpty(objPSLastEvent.ToString()))
					{
						failureResult = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
						return false;
					}
					//Get Condition: if the client is already uninstalled, DO NOT allow its next round of Uninstallation.
					else if (objPSLastEvent != null && !string.IsNullOrEmpty(objPSLastEvent.ToString()))
					{
						int PowerSaveLastEvent = (int)objPSLastEvent;

						if (PowerSaveLastEvent == (int)EPowerSaveEvent.Uninstalled)
						{
							failureResult = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
							return false;
						}
					}
				}
				else if (taskActionParams.ActionId.Equals(PowerSaveConstants.reassignPolicy))
				{
					// The upgrade check only runs when both the last event and the version are
					// present; otherwise the reassign is allowed.
					if (objPSLastEvent != null && !string.IsNullOrEmpty(objPSLastEvent.ToString()) && objPSVersion != null && !string.IsNullOrEmpty(objPSVersion.ToString()))
					{
						int PowerSaveLastEvent = (int)objPSLastEvent;
						VersionNumber PowerSaveVersion = new VersionNumber(objPSVersion.ToString());
						if (PowerSaveLastEvent != (int)EPowerSaveEvent.Uninstalled)
						{
							// clients older than version 4.5 have to be upgraded before a policy can be reassigned.
							if (PowerSaveVersion.Major < 4 || (PowerSaveVersion.Major == 4 && PowerSaveVersion.Minor < 5))
							{
								failureResult = new PowerSaveActionResult(PowerSaveActionFailureCode.wksNeedToUpgrade);
								return false;
							}
						}
					}
				}
				return true;
			}
			else
				return true;
		}

        /// <summary>
        /// Builds the status item ids, the product description and the list of status columns, then
        /// the icons, actions and help map. The ids must be set before GetStatusItemDisplayString
        /// or OkToProcessAction compare against them.
        /// </summary>
        void InitializeMembers()
        {
            m_sidPsMode = new StatusItemId(PowerSaveConstants.ProductId, "Mode");
            m_sidPsLicenseExpiryDate = new StatusItemId(PowerSaveConstants.ProductId, "LicenseExpiryDate");
            m_sidPsStatusFlags = new StatusItemId(PowerSaveConstants.ProductId, "StatusFlags");
            m_sidPsLastConfig = new StatusItemId(PowerSaveConstants.ProductId, "LastConfigUpdate");
            m_sidPsVersion = new StatusItemId(PowerSaveConstants.ProductId, "Version");
            m_sidPsLastEvent = new StatusItemId(PowerSaveConstants.ProductId, "LastEvent");
            m_sidPsWindowsPowerOptions = new StatusItemId(PowerSaveConstants.ProductId, "WindowsPowerOptions");
            m_sidPsConsumptionProfile = new StatusItemId(PowerSaveConstants.ProductId, "ConsumptionProfileId");
            m_sidPsMonitorModel = new StatusItemId(PowerSaveConstants.ProductId, "MonitorModel");
            m_sidPsComputerModel = new StatusItemId(PowerSaveConstants.ProductId, "ComputerModel");
            m_sidPsPolicyId = new StatusItemId(PowerSaveConstants.ProductId, "PolicyId");
            m_sidPsPowerPlan = new StatusItemId(PowerSaveConstants.ProductId, "PowerPlanId");
            m_sidPsNotificationImage = new StatusItemId(PowerSaveConstants.ProductId, "NotificationImage");
            m_sidPsLicense = new StatusItemId(PowerSaveConstants.ProductId, "License"); 
            m_sidPsPolicyTimeStamp = new StatusItemId(PowerSaveConstants.ProductId, "PolicyTimeStamp"); 

            string productName = PowerSaveResourceMgr.GetString("tag_PowerSave");
            string productDescription = PowerSaveResourceMgr.GetString("tag_ps_ProductDesctription");

            VersionNumber productVersion = new VersionNumber(PowerSaveConstants.AssemblyVersion);

            // The image path is made by plain string joining, so ImagesDir must end with a path
            // separator. new DateTime() passes DateTime.MinValue.
            m_powerSaveLoadinInfo = new ProductInfo(PowerSaveConstants.ProductId, productName, PowerSaveConstants.ReleaseType, new DateTime(), productVersion, null, null, PowerSaveConstants.GarteLixId, productDescription, PowerSaveServerConfiguration.ImagesDir + "PowerSaveLogo.jpg", "Obvilix Power Save Workstation");
            m_powerSaveLoadinInfo.SetMotto(PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"));

            m_powerSaveStateVariables = new List<StatusItemInfo>();

            // Each entry pairs an id with transfer options, a localized column title, a value type
            // and a maximum string length. Entries with an empty title are given no column name
            // here.
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsMode, StatusItemOptions.NoClientToServerTransfer, PowerSaveResourceMgr.GetString("tag_wlv_ColumnMode"), "", "", StatusItemType.Integer, PowerSaveConstants.enabledMaxStringLen));
            // The last event item has its own options: it is not sent from server to client or
            // from console to server, and its maximum length is 0.
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsLastEvent, (StatusItemOptions.NoServerToClientTransfer | StatusItemOptions.NoConsoleToServerTransfer), PowerSaveResourceMgr.GetString("tag_wlv_ColumnLastEvent"), "", "", StatusItemType.Integer, 0));
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsLastConfig, StatusItemOptions.NoClientToServerTransfer, PowerSaveResourceMgr.GetString("tag_wlv_ColumnLastConfig"), "", "", StatusItemType.DateTime, PowerSaveConstants.enabledMaxStringLen));
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsVersion, StatusItemOptions.NoClientToServerTransfer, PowerSaveResourceMgr.GetString("tag_wlv_ColumnVersion"), "", "", StatusItemType.String, PowerSaveConstants.versionMaxStringLength));
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsLicenseExpiryDate, StatusItemOptions.NormalOptions, "", "", "", StatusItemType.DateTime, PowerSaveConstants.enabledMaxStringLen));
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsStatusFlags, StatusItemOptions.NormalOptions, "", "", "", StatusItemType.Integer, PowerSaveConstants.enabledMaxStringLen));
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsWindowsPowerOptions, StatusItemOptions.NoClientToServerTransfer, PowerSaveResourceMgr.GetString("tag_wlv_ColumnWindowsPowerOptions"), "", "", StatusItemType.Integer, PowerSaveConstants.enabledMaxStringLen));
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsConsumptionProfile, StatusItemOptions.NoClientToServerTransfer, PowerSaveResourceMgr.GetString("tag_wlv_ColumnConsumptionProfile"), "", "", StatusItemType.Integer, PowerSaveConstants.enabledMaxStringLen));
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsMonitorModel, StatusItemOptions.NoClientToServerTransfer, PowerSaveResourceMgr.GetString("tag_wlv_ColumnMonitorModel"), "", "", StatusItemType.String, PowerSaveConstants.modelNameMaxStringLen));
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsComputerModel, StatusItemOptions.NoClientToServerTransfer, PowerSaveResourceMgr.GetString("tag_wlv_ColumnComputerModel"), "", "", StatusItemType.String, PowerSaveConstants.modelNameMaxStringLen));
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsPolicyId, StatusItemOptions.NoClientToServerTransfer, PowerSaveResourceMgr.GetString("tag_wlv_ColumnPolicy"), "", "", StatusItemType.Integer, PowerSaveConstants.enabledMaxStringLen));

            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsPowerPlan, StatusItemOptions.NormalOptions, PowerSaveResourceMgr.GetString("tag_wlv_ColumnPowerPlan"), "", "", StatusItemType.Integer, PowerSaveConstants.enabledMaxStringLen));
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsNotificationImage, StatusItemOptions.NormalOptions, "", "", "", StatusItemType.String, PowerSaveConstants.enabledMaxStringLen));
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsLicense, StatusItemOptions.NormalOptions, "", "", "", StatusItemType.String, PowerSaveConstants.licenseMaxStringLen));
            m_powerSaveStateVariables.Add(new StatusItemInfo(m_sidPsPolicyTimeStamp, StatusItemOptions.NormalOptions, "", "", "", StatusItemType.String, PowerSaveConstants.licenseMaxStringLen)); 

            // Icons are built before the actions are added.
            AddPSIcons();
            AddActions();
            AddHelpFiles();
        }

        void AddHelpFiles()
        {
            // The help file name starts with the upper-cased two-letter language name, so the
            // language "de" gives "DE_PowerSaveHelp.chm" under HelpfileRootDir.
            m_helpFilepath = PowerSaveConstants.HelpfileRootDir + PowerSaveResourceMgr.TwoLetterLanguageName.ToUpper() + "_PowerSaveHelp.chm";

            m_powerSaveHelpContexts = new HelpContexts();
            // currently only console level(1) is used
            m_powerSaveHelpContexts.ContextMap[ConsoleNode.ConsoleLevel] = m_helpFilepath;
        }

        /// <summary>
        /// Loads one action icon per resource name and tags it with that name. It then makes four
        /// product icons from one source icon, tagged "48x48" down to "16x16".
        /// </summary>
        void AddPSIcons()
        {
            m_powerSaveActionIcons = new List<IconInfo>();

            string tag;
            IconInfo ii;
            string[] actionImgs = { "AdministerPS", "Configure", "EnergyProfile", "Password", "StealthMode", "WinPowerOptions", "PowerSaveIcon", "PSAuditMode", "Policy", "PowerPlan", "Install", "Uninstall" };
            foreach (string imgName in actionImgs)
            {
                tag = imgName;
                ii = new IconInfo();
                ii.tag = tag;
                ii.icon = PowerSaveResourceMgr.GetIcon(tag);
                m_powerSaveActionIcons.Add(ii);
            }

            m_powerSaveProductIcons = new List<IconInfo>();
            IconInfo iconInfo;
            Icon sourceIcon = PowerSaveResourceMgr.GetIcon("PS_Icon48322416");
            iconInfo = new IconInfo();
            // The Icon(Icon, width, height) constructor picks the image in the source icon that is
            // closest to the size asked for.
            iconInfo.icon = new Icon(sourceIcon, 48, 48);
            iconInfo.tag = "48x48";
            m_powerSaveProductIcons.Add(iconInfo);
            iconInfo = new IconInfo();
            iconInfo.icon = new Icon(sourceIcon, 32, 32);
            iconInfo.tag = "32x32";
            m_powerSaveProductIcons.Add(iconInfo);
            iconInfo = new IconInfo();
            iconInfo.icon = new Icon(sourceIcon, 24, 24);
            iconInfo.tag = "24x24";
            m_powerSaveProductIcons.Add(iconInfo);
            iconInfo = new IconInfo();
            iconInfo.icon = new Icon(sourceIcon, 16, 16);
            iconInfo.tag = "16x16";
            m_powerSaveProductIcons.Add(iconInfo);
        }

        /// <summary>
        /// Copies the report and replaces any file that already exists at the output path.
        /// </summary>
        void CopyReportFile(string XmlReportInputPath, string OutputFilePath)
        {
            FileInfo fileInfo = new FileInfo(XmlReportInputPath);
            fileInfo.CopyTo(OutputFilePath, true);
        }

        /// <summary>
        /// Copies with overwrite and then deletes the source. Unlike FileInfo.MoveTo, this replaces
        /// an existing destination, and if the copy throws, the source is kept.
        /// </summary>
        void MoveReportFile(string XmlReportInputPath, string OutputFilePath)
        {
            FileInfo fileInfo = new FileInfo(XmlReportInputPath);
            fileInfo.CopyTo(OutputFilePath, true);
            fileInfo.Delete();
        }
	}
}
