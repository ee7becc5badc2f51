using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Obvilix.Console.SDK
{
	/// <summary>
	/// Delegate to fire when any of the properties change on an action.
	/// </summary>
	/// <param name="sender"></param>
	public delegate void OnActionInfoPropertyChangeDelegate(ActionInfo sender);


	/// <summary>
	/// Metadata about an action bound by plugins.
	/// </summary>
	[Serializable]
	public sealed class ActionInfo
	{
		/// <summary />
        private ActionId m_actionId;

		/// <summary />
		private string m_displayStr;

		/// <summary />
		private string m_descStr;

		/// <summary />
		private ActionMenu m_actionMenu;

		/// <summary />
		private ActionMenuRegion m_actionMenuSuggestedLocation;

		/// <summary />
		private int m_actionAttrs;

		/// <summary />
		private List<ConsoleNode> m_affectedNodes;

		/// <summary />
		private int m_reportAttrs;

		/// <summary />
		private string m_IconTag;

		/// <summary />
		private string m_NormalizedIconTag;

        /// <summary/>
        private Obvilix.Console.Common.ProductId m_thisProductId;

		/// <summary/>
		private string m_SubMenuPath;

		/// <summary />
		private ActionBehaviour m_behaviour;

		/// <summary />
		private List<Privilege> m_requiredPrivileges;

		/// <summary />
		private bool m_Bulleted;

		/// <summary />
		private bool m_Checked;

		/// <summary />
		private bool m_Enabled;

		/// <summary />
		[NonSerialized]
		private OnActionInfoPropertyChangeDelegate m_OnEnableChanged;

		/// <summary />
		[NonSerialized]
		private OnActionInfoPropertyChangeDelegate m_OnCheckedChanged;

		/// <summary />
		[NonSerialized]
		private OnActionInfoPropertyChangeDelegate m_OnBulletedChanged;

        /// <summary/>
        public event OnActionInfoPropertyChangeDelegate OnEnableChanged
        {
            add
            {
                // Removing before adding keeps one subscription per handler, so subscribing twice
                // does not fire twice.
                m_OnEnableChanged -= value;
                m_OnEnableChanged += value;
            }
            remove
            {
                m_OnEnableChanged -= value;
            }
        }

        /// <summary/>
        public event OnActionInfoPropertyChangeDelegate OnCheckedChanged
        {
            add
            {
                m_OnCheckedChanged -= value;
                m_OnCheckedChanged += value;
            }
            remove
            {
                m_OnCheckedChanged -= value;
            }
        }

        /// <summary/>
        public event OnActionInfoPropertyChangeDelegate OnBulletedChanged
        {
            add
            {
                m_OnBulletedChanged -= value;
                m_OnBulletedChanged += value;
            }
            remove
            {
                m_OnBulletedChanged -= value;
            }
        }

        /// <summary/>
        public ActionBehaviour DefaultBehaviour
        {
            get { return m_behaviour; }
        }

		/// <summary>
		/// Unique action ID.
		/// </summary>
		public ActionId ActionId {
			get { return m_actionId; }
		}

		/// <summary>
		/// Type of action imteam
		/// </summary>
		public ActionMenu ActionMenu {
			get { return m_actionMenu; }
		}

		/// <summary>
		/// Submenu path under which the menu item is placed.
		/// </summary>
		public string SubmenuPath {
			get { return m_SubMenuPath; }
		}

		/// <summary>
		/// Boundary along which to dock the menu item in the context or task actions, when possible.
		/// </summary>
		public ActionMenuRegion ActionMenuRegion {
			get { return m_actionMenuSuggestedLocation; }
			set { m_actionMenuSuggestedLocation = value; }
		}

		/// <summary>
        /// Attributes to customize common action behaviors.
        /// </summary>
        public ActionAttributes Attributes
        {
            get { return (ActionAttributes)m_actionAttrs; }
			private set { m_actionAttrs = (int)value; }
        }												

		/// <summary>
		/// Workstation Nodes or Group affected by this action.
		/// </summary>
		public IEnumerable<ConsoleNode> AffectedNodes {
			get { return m_affectedNodes; }
		}

		/// <summary>
        /// Attributes to customize how reports generate rows and columns.
        /// </summary>
        public ReportAttributes ReportAttributes
        {
            get { return (ReportAttributes)m_reportAttrs; }
			private set { m_reportAttrs = (int)value; }
        }

		/// <summary>
		/// Display name of action (context menu text).
		/// </summary>
		public string DisplayName { 
			get { return m_displayStr; }
		}

		/// <summary>
		/// Description of action (status bar text).
		/// </summary>
		public string Description { 
			get { return m_descStr; }
		}

		/// <summary>
		/// Tag to an icon in this product's resources.
		/// </summary>
		public string IconTag { 
			get { return m_IconTag; }
		}

        /// <summary/>
        public Obvilix.Console.Common.ProductId ProductId
        {
            get { return m_thisProductId; }
        }

		/// <summary>
		/// Normalized product icon tag used in icon mapping.
		/// </summary>
		public string NormalizedIconTag {
			get { return m_NormalizedIconTag; }
		}

		/// <summary />
		public List<Privilege> RequiredPrivileges
		{
			get { return m_requiredPrivileges; }
		}

		/// <summary>
		/// Indicates if the action is to be rendered as bulleted
		/// </summary>
		public bool Bulleted
		{
			get { return m_Bulleted; }
			set
			{
				if (m_Bulleted != value)
				{
					m_Bulleted = value;
					FireChangEvent(m_OnBulletedChanged);
				}
			}
		}

		/// <summary>
		/// Indicates if the action is to be rendered as checked
		/// </summary>
		public bool Checked
		{
			get { return m_Checked; }
			set
			{
				if (m_Checked != value)
				{
					m_Checked = value;
					FireChangEvent(m_OnCheckedChanged);
				}
			}
		}


		/// <summary>
		/// Indicates if the action is to be rendered as enabled
		/// </summary>
		public bool Enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled != value)
				{
					m_Enabled = value;
					FireChangEvent(m_OnEnableChanged);
				}
			}
		}

		/// <summary />
		private ActionInfo(Obvilix.Console.Common.ProductId productId, ActionId id, string displayStr, string description,
							ActionMenu type, ActionAttributes actionAttrs, ActionBehaviour defaultBehaviour,
							List<ConsoleNode> nodes, ReportAttributes reportAttrs, string iconTag)
        {
			//Validate the attributes, we are attempting to
			//protect the plugin writer from incorrect value
			ValidateActionAttributes(actionAttrs, displayStr, id);

			// Copies the product id instead of keeping the caller's reference.
			m_thisProductId = new Obvilix.Console.Common.ProductId(productId);
            m_actionId = id;
			m_displayStr = displayStr;
			m_descStr = description;

			m_actionMenu = type;
			m_actionMenuSuggestedLocation = Obvilix.Console.SDK.ActionMenuRegion.Any;
			// Copies the node list, so later changes to the caller's list do not affect this
			// action; a null list throws.
			m_affectedNodes = new List<ConsoleNode>(nodes);

            ReportAttributes = reportAttrs;

			m_IconTag = iconTag;
			// A null iconTag throws here; an empty tag leaves the normalized tag empty instead of
			// "product:".
			if (iconTag.Length > 0)
			{
                // For example product "P" and tag "Run" give "P:Run", the key used in icon
                // mapping.
                m_NormalizedIconTag = productId + ":" + iconTag;
			}
			else
			{
				m_NormalizedIconTag = "";
			}

			m_SubMenuPath = "";

			// If no workstation particle was set, then default to managed workstation 
			if ((actionAttrs & (ActionAttributes.ManagedWorkstationAction | ActionAttributes.UnmanagedWorkstationAction)) == 0)
			{
				actionAttrs |= ActionAttributes.ManagedWorkstationAction;
			}
	
			Attributes = actionAttrs;

			// Copies the behaviour so later edits to the caller's object do not change this
			// action's default.
			m_behaviour = new ActionBehaviour(defaultBehaviour);

			m_requiredPrivileges = null;

			// No handler can be attached yet, so these assignments fire nothing; Enabled goes from
			// false to true only to set the field.
			Enabled = true;
			Checked = false;
			Bulleted = false;
		}

		/// <summary>
		/// Create a new actioninfo object.
		/// </summary>
		/// <param name="productId">Product owning the action.</param>
		/// <param name="id">Unique action ID.</param>
		/// <param name="displayStr">Display name of action (context menu text).</param>
		/// <param name="description">Description of action (status bar text).</param>
		/// <param name="type">Type of action.</param>
		/// <param name="actionAttrs">Attributes to customize common action behaviors.</param>
		/// <param name="defaultBehaviour">Default behaviour of the action.</param>
		/// <param name="nodes">Workstation Nodes or Group affected by this action.</param>
		/// <param name="reportAttrs">Attributes to customize how reports generate rows and columns.</param>
		/// <param name="iconTag">Tag to an icon in this product's resources.</param>
		/// <param name="requiredPrivileges">Privileges required to run the action.</param>
		public ActionInfo(Obvilix.Console.Common.ProductId productId, ActionId id, string displayStr, string description,
							ActionMenu type, ActionAttributes actionAttrs, ActionBehaviour defaultBehaviour,
							List<ConsoleNode> nodes, ReportAttributes reportAttrs, string iconTag, List<Privilege> requiredPrivileges)
			: this(productId, id, displayStr, description, type, actionAttrs, defaultBehaviour, nodes, reportAttrs, iconTag)
		{
			// A null list leaves RequiredPrivileges null rather than empty.
			if (requiredPrivileges != null)
			{
				if (m_requiredPrivileges == null)
					m_requiredPrivileges = new List<Privilege>();
				else
					m_requiredPrivileges.Clear();

				m_requiredPrivileges.AddRange(requiredPrivileges);
			}
		}

        /// <summary />
        public ActionInfo(Obvilix.Console.Common.ProductId productId, ActionId id, string displayStr, string description,
							ActionMenu type, ActionAttributes actionAttrs, ActionBehaviour defaultBehaviour,
							List<ConsoleNode> nodes, ReportAttributes reportAttrs, string iconTag, Privilege requiredPrivilege)
            : this(productId, id, displayStr, description, type, actionAttrs, defaultBehaviour, nodes, reportAttrs, iconTag, new List<Privilege>{requiredPrivilege})
			
        {
        }

		/// <summary />
		public void SetSubmenuPath(string submenuPath) {
			if (submenuPath == null) {
				throw new ArgumentNullException();
			}

			m_SubMenuPath = submenuPath;
		}

		/// <summary />
		public bool ActionMatchesFilter(
			 ConsoleNode nodeFilter,
			 ActionMenu actionType,
			 ActionAttributes attributeFilter) {
			 
			 // An action matches only if it covers the node, the menu type fits (Any matches all),
			 // and every filter bit is set.
			 bool result = false;

			//If this action contains the specified node, apply additional checks...
			if(m_affectedNodes.Contains(nodeFilter))
			{
				//If the action type is correct...
				if (actionType == Obvilix.Console.SDK.ActionMenu.Any || 
					actionType == m_actionMenu)
				{
					//If it modifies the content
					if ((Attributes & attributeFilter) == attributeFilter)
					{
						result = true;
					}
				}
			}

			return result;
		}

		/// <summary />
		public override bool Equals(object obj) {
			ActionInfo other = obj as ActionInfo;

			if (other == null)
				return false;

			// Identity is id, menu and submenu path only; display text, attributes and nodes are
			// ignored.
			return ActionId == other.ActionId &&
				ActionMenu == other.ActionMenu &&
				SubmenuPath == other.SubmenuPath;
		}

		/// <summary />
		public override int GetHashCode() {
			// Shift binds tighter than OR, so only the submenu hash is moved left by 8 bits.
			return ActionId.GetHashCode() | ActionMenu.GetHashCode() | SubmenuPath.GetHashCode() << 8;
		}

		/// <summary />
		public bool HasAttribute(ActionAttributes actionAttr) {
			return (((Attributes & actionAttr) == actionAttr));
		}	

		#region Private Methods

		/// <summary />
		private void FireChangEvent(OnActionInfoPropertyChangeDelegate delegateToFire)
		{
			OnActionInfoPropertyChangeDelegate onPropertyChangeChanged = delegateToFire;
			if (onPropertyChangeChanged != null)
				onPropertyChangeChanged(this);
		}

		/// <summary />
		private void ValidateActionAttributes(ActionAttributes actionAttrs, string displayName, ActionId actionId)
		{
			if ((actionAttrs & ActionAttributes.DoubleWorkstationAction) == ActionAttributes.DoubleWorkstationAction)
			{
				// Double may not be combined with either Single or Multi; any such pairing throws,
				// naming the action.
				if (((int)actionAttrs & (int)ActionAttributes.SingleWorkstationAction) > 0 ||
					((int)actionAttrs & (int)ActionAttributes.MultiWorkstationAction) > 0)
				{
					throw new ArgumentException("Invalid action attributes combination. You can not use attribute DoubleWorkstationAction along with SingleWorkstationAction or MultiWorkstationAction. \n" +
					" Details: \n" +
					" ActionName: '" + displayName + "'\n" +
					" ActionId: '" + actionId.ToString(true) +"'");
				}
			}
		}

		#endregion
	}
}
