using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
	/// <summary>
	/// Values of the core status column that tells whether a workstation answers the server.
	/// 0 is a workstation that has no such status yet.
	/// </summary>
	public enum StatusColumnValues
	{
		Unknown = 0,
		Pending = 1,
		Online = 2,
		Offline = 3,

		statusInvalid = Unknown,
		statusOnline = Online,
		statusOffline = Offline,
	}

	/// <summary>
	/// The core status items the server keeps for each workstation, and safe reads of status values.
	/// </summary>
	public static class WorkstationStatusExtensions
	{
		public static class StatusItems
		{
			public static readonly StatusItemId onlineOfflineStatusItemId = Core("WorkstationStatus");
			public static readonly StatusItemId LastStatusChangeTime = Core("LastStatusChangeTime");
			public static readonly StatusItemId lastOnlineUpdatedTime = Core("LastOnlineUpdatedTime");
			public static readonly StatusItemId BestAddress = Core("BestAddress");
			public static readonly StatusItemId ServerId = Core("ServerId");
			public static readonly StatusItemId MachineName = Core("MachineName");

			static StatusItemId Core(string id)
			{
				return new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, id);
			}
		}

		/// <summary>
		/// The value of a status item of one workstation, or defaultValue when the workstation or
		/// the item has none.
		/// </summary>
		public static T SafeGet<T>(this IDictionary<WorkstationId, WorkstationStatus> status, WorkstationId workstation, StatusItemId id, T defaultValue)
		{
			WorkstationStatus workstationStatus;
			if (status == null || !status.TryGetValue(workstation, out workstationStatus) || workstationStatus == null)
			{
				return defaultValue;
			}
			return workstationStatus.SafeGetValue(id, defaultValue);
		}

		public static T SafeGetValue<T>(this WorkstationStatus status, StatusItemId id, T defaultValue)
		{
			object value = status.GetStatusItemValue(id);
			if (value == null || value is DBNull)
			{
				return defaultValue;
			}
			if (value is T)
			{
				return (T)value;
			}
			if (typeof(T).IsEnum)
			{
				return (T)Enum.ToObject(typeof(T), Convert.ToInt64(value));
			}
			return (T)Convert.ChangeType(value, typeof(T));
		}

		/// <summary>
		/// Whether the workstation is the machine the management server runs on.
		/// </summary>
		public static bool IsCoreServer(this WorkstationStatus status, Obvilix.Common.Services.CoreConfiguration core)
		{
			string name = status.SafeGetValue(StatusItems.MachineName, string.Empty);
			return name.Length > 0 && string.Equals(name, core.ServerHostName, StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>
	/// Keeps the address a workstation last answered on in its core status, so the next call tries it first.
	/// </summary>
	public class BestAddressColumnManager
	{
		ICoreBase Core { get; set; }

		public BestAddressColumnManager(ICoreBase core)
		{
			Core = core;
		}

		/// <summary>
		/// The best address of each workstation, in order; null for one that has none yet.
		/// </summary>
		public IEnumerable<string> Get(IEnumerable<WorkstationId> workstations)
		{
			var id = WorkstationStatusExtensions.StatusItems.BestAddress;
			var status = Core.AdvancedWorkstationStatus.GetStatus(workstations, new[] { id });
			return workstations.Select(workstation => status.SafeGet(workstation, id, (string)null)).ToList();
		}

		public void Update(WorkstationId workstation, string address)
		{
			var item = new StatusItem(WorkstationStatusExtensions.StatusItems.BestAddress, StatusItemType.String, address);
			Core.AdvancedWorkstationStatus.Update(new[] { new WorkstationStatus(workstation, new List<StatusItem>() { item }) });
		}
	}
}
