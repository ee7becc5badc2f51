namespace Obvilix.Common.Groups.Upgrade
{
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.Serialization.Formatters.Binary;
	using Obvilix.Console.Common;
	using Obvilix.Console.SDK.Groups;
	using Obvilix.Console.SDK;

	/// <summary>
	/// Creates objects that manage user-defined groups upgrade.
	/// </summary>
	internal class UserGroupsUpgrade
	{
		/// <summary>
		/// Gets groups collection.
		/// </summary>
		public List<Group> Groups { get; private set; }

		/// <summary>
		/// Gets the restored rules.
		/// </summary>
		public List<PublicRule> Rules { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the upgrade restored everything defined in the groups file.
		/// </summary>
		public bool DidRestoreAll { get; private set; }

		/// <summary>
		/// Gets tracer instance.
		/// </summary>
		protected Tracing Tracer { get; private set; }

		#region Public methods

		/// <summary>
		/// Initializes a new instance of the <see cref="UserGroupsUpgrade"/> class.
		/// </summary>
		/// <param name="groupFileStream">Stream holding the user defined group/rules.</param>
		/// <param name="factory">Workstation group manager.</param>
		/// <param name="existingRules">The rules known to the server follow a startup; null if this is not considered.</param>
		public UserGroupsUpgrade(Stream groupFileStream, GroupManagerFactoryBase factory, ICollection<PublicRule> existingRules)
		{
			Tracer = new Tracing("CoreServer", "WksGrpManServer");
			this.Groups = new List<Group>();
			Rules = new List<PublicRule>();
			DidRestoreAll = true;
			RestoreGroupsAndRules(groupFileStream, factory, existingRules);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Restores group data and defined rules.
		/// </summary>
		private void RestoreGroupsAndRules(Stream fileStream, GroupManagerFactoryBase factory, ICollection<PublicRule> existingRules)
		{
			GroupData groupData = (GroupData)new BinaryFormatter { Binder = new DeserializationBinder() }.Deserialize(fileStream);

			foreach (MoroccoRule moroccoRule in groupData.MasterRulesList)
			{
				if (null != moroccoRule)
				{
					try
					{
						PublicRule rule = (PublicRule)moroccoRule.ToRule(factory, null);
						Rules.Add(rule);
					}
					catch
					{
						Tracer.Warning("Could not migrate rule \"" + moroccoRule.Name + "\", skipping");
						DidRestoreAll = false;
					}
				}
			}

			// 245804: Avoid duplicate existing rules
			if (existingRules != null)
			{
				foreach (PublicRule r in existingRules)
				{
					PublicRule bla = MoroccoRule.FindRule(Rules, r);
					if (bla != r)
					{
						Rules.Remove(bla);
					}
				}
			}

			foreach (GroupData groupDataItem in groupData.Children)
			{
				if (null != groupDataItem)
				{
					AddAllGroups(null, groupDataItem, Rules, factory);
				}
			}
		}

		/// <summary>
		/// Populates a list of <see cref="Group"/>.
		/// </summary>
		private void AddAllGroups(GroupData parent, GroupData data, List<PublicRule> rules, GroupManagerFactoryBase factory)
		{
			try
			{
				Group group;
				if (parent == null)
				{
					group = data.ToGroup(factory, rules);
					this.Groups.Add(group);
				}
				else
				{
					group = data.ToGroup(parent.GroupId, factory, rules);
					this.Groups.Add(group);
				}
			}
			catch
			{
				Tracer.Warning("Could not migrate group \"" + data.GroupName + "\", skipping (and any children)");
				DidRestoreAll = false;
				return;
			}

			foreach (GroupData child in data.Children)
			{
				if (null != child)
				{
					AddAllGroups(data, child, rules, factory);
				}
			}
		}

		#endregion Private methods
	}
}
