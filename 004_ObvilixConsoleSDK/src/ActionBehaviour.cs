/*
 * Holds an action's behaviour settings as three integer bitmasks over a private flags enum:
 * current values, which values are editable, and which are visible. It also holds an active time,
 * a timeout and a workstation count. Public bool properties each map to one or more bits through
 * the Has/Set helper pairs. Several getters also require the UseActionBehaviour bit, so clearing
 * that bit makes them read false without erasing their stored bits. The constructors chain down to
 * the two-argument one, which sets the defaults. The copy constructor and CopySettingsFrom copy
 * every field.
 */
using System;

namespace Obvilix.Console.SDK
{
	/// <summary/>
	[Serializable]
	public sealed class ActionBehaviour
	{
		#region ActionBehaviourAttributes
		/// <summary />
		/// This attribute is used to not use the default values, retain custom values.
		[Flags]
		private enum EActionBehaviourAttributes
		{
			/// <summary />
			None = 0,

			/// <summary />
			UseActionBehaviour = 1,

			/// <summary />
			ActiveTime = 2,

			/// <summary />
			AlwaysShowBehaviourPrompt = 4,

			/// <summary />
			AutomaticWOL = 8,

			/// <summary />
			NotifyOnCompletion = 16,

			/// <summary />
			SoftActiveTime = 32,

			/// <summary />
			SkipWorkstationTaskQueue = 64,

			/// <summary />
			SkipOkToProcess = 128,

			/// <summary />
			ServerAction = SkipWorkstationTaskQueue | SkipOkToProcess,

			/// <summary />
			All = 0xFFFF
		};				
		#endregion

		#region member variables
		// Used for current values
		private int m_attributes;

		// Used for recording which current values are editable
		private int m_editableAttributes;

		// Used for recording which current values are visible
		private int m_visibleAttributes;

		/// <summary>
		/// Clamped to at least ObvilixCoreConstants.ActionBehaviour_MinMinutes by the ActiveTime
		/// setter, so it never holds a smaller span once set through the property.
		/// </summary>
		private TimeSpan m_activeTime;
		/// <summary>
		/// Not clamped; the one-argument constructor stores TimeSpan.MinValue here.
		/// </summary>
		private TimeSpan m_actionTimeoutTime;
		/// <summary>
		/// Set to -1 by the two-argument constructor; no range is enforced by the setter.
		/// </summary>
		private int m_parallelWorkstations;

		#endregion member variables

		#region properties

		#region backing properties
		/// <summary>
		/// Every read and write of the current-value mask goes through this cast, so the helper
		/// methods can use enum bit operators on the int field.
		/// </summary>
		private EActionBehaviourAttributes Attributes
		{
			get { return (EActionBehaviourAttributes)m_attributes; }
			set { m_attributes = (int)value; }
		}

		private EActionBehaviourAttributes EditableAttributes
		{
			get { return (EActionBehaviourAttributes)m_editableAttributes; }
			set { m_editableAttributes = (int)value; }
		}

		private EActionBehaviourAttributes VisibleAttributes
		{
			get { return (EActionBehaviourAttributes)m_visibleAttributes; }
			set { m_visibleAttributes = (int)value; }
		}
		#endregion

		public TimeSpan ActiveTime
		{
			get { return m_activeTime; }
			// Values under the minimum are replaced rather than rejected. When the minimum is
			// positive, the zero span passed by the default constructor is raised to that many
			// whole minutes.
			set
			{
				if (value.TotalMinutes < ObvilixCoreConstants.ActionBehaviour_MinMinutes)
				{
					m_activeTime = new TimeSpan(0, ObvilixCoreConstants.ActionBehaviour_MinMinutes, 0);
				}
				else
					m_activeTime = value;
			}
		}

		public TimeSpan ActionTimeoutTime
		{
			get { return m_actionTimeoutTime; }
			set { m_actionTimeoutTime = value;; }
		}

		public int RecommendedParallelWorkstations
		{
			get { return m_parallelWorkstations; }
			set { m_parallelWorkstations = value; }
		}

		public bool EnableCustomActionBehaviour
		{
			get { return HasAttribute(EActionBehaviourAttributes.UseActionBehaviour); }
			set { SetAttribute(EActionBehaviourAttributes.UseActionBehaviour, value); }
		}

		public bool EnableActiveTime
		{
			// The setter changes only the ActiveTime bit, but the getter also needs
			// UseActionBehaviour. Setting this true while custom behaviour is off still reads
			// false until EnableCustomActionBehaviour is set.
			get { return HasAttribute(EActionBehaviourAttributes.ActiveTime) && EnableCustomActionBehaviour; }
			set { SetAttribute(EActionBehaviourAttributes.ActiveTime, value); }
		}

		public bool EnableSoftActiveTime
		{
			// Reads true only when three bits are all set: SoftActiveTime, ActiveTime and
			// UseActionBehaviour, through the EnableActiveTime chain.
			get { return HasAttribute(EActionBehaviourAttributes.SoftActiveTime) && EnableActiveTime; }
			set { SetAttribute(EActionBehaviourAttributes.SoftActiveTime, value); }
		}


		public bool AlwaysShowBehaviourPrompt
		{
			get { return HasAttribute(EActionBehaviourAttributes.AlwaysShowBehaviourPrompt) && EnableCustomActionBehaviour; }
			set { SetAttribute(EActionBehaviourAttributes.AlwaysShowBehaviourPrompt, value); }
		}

		public bool EnableAutomaticWOL
		{
			get { return HasAttribute(EActionBehaviourAttributes.AutomaticWOL) && EnableCustomActionBehaviour; }
			set { SetAttribute(EActionBehaviourAttributes.AutomaticWOL, value); }
		}

		public bool NotifyOnCompletion
		{
			get { return HasAttribute(EActionBehaviourAttributes.NotifyOnCompletion) && EnableCustomActionBehaviour; }
			set { SetAttribute(EActionBehaviourAttributes.NotifyOnCompletion, value); }
		}

		public bool EnableBehaviourConfiguration
		{
			// True if any visible bit is set. Setting it overwrites the whole visible mask with
			// All (0xFFFF) or None, discarding earlier per-item Show* choices.
			get { return VisibleAttributes != 0; }
			set { VisibleAttributes = value ? EActionBehaviourAttributes.All : EActionBehaviourAttributes.None; }
		}

		public bool RequireLoadinPermission
		{
			// Read-only inverse of SkipOkToProcess. That bit only changes through IsServerAction,
			// which sets or clears it together with SkipWorkstationTaskQueue.
			get { return !HasAttribute(EActionBehaviourAttributes.SkipOkToProcess); }
		}

		public bool SkipWorkstationQueue
		{
			get { return HasAttribute(EActionBehaviourAttributes.SkipWorkstationTaskQueue); }
		}

		public bool IsServerAction
		{
			// ServerAction is two bits (64 | 128 = 192), and HasAttribute needs both. If only 64
			// is set, this reads false, and setting it false leaves 64 in place, because
			// SetAttribute clears only when every bit is present.
			get { return HasAttribute(EActionBehaviourAttributes.ServerAction); }
			set { SetAttribute(EActionBehaviourAttributes.ServerAction, value); }
		}
		#endregion properties

		#region visibility and editable properties
		/// <summary>
		/// The Show* properties touch only the visible mask, and the Is*Editable properties touch
		/// only the editable mask. Neither changes the Enable* values.
		/// </summary>
		public bool ShowActiveTime
		{
			get { return HasVisibleAttribute(EActionBehaviourAttributes.ActiveTime); }
			set { SetVisibleAttribute(EActionBehaviourAttributes.ActiveTime, value); }
		}

		public bool ShowSoftActiveTime
		{
			get { return HasVisibleAttribute(EActionBehaviourAttributes.SoftActiveTime); }
			set { SetVisibleAttribute(EActionBehaviourAttributes.SoftActiveTime, value); }
		}

		public bool ShowAutomaticWOL
		{
			get { return HasVisibleAttribute(EActionBehaviourAttributes.AutomaticWOL); }
			set { SetVisibleAttribute(EActionBehaviourAttributes.AutomaticWOL, value); }
		}

		public bool ShowAlwaysPrompt
		{
			get { return HasVisibleAttribute(EActionBehaviourAttributes.AlwaysShowBehaviourPrompt); }
			set { SetVisibleAttribute(EActionBehaviourAttributes.AlwaysShowBehaviourPrompt, value); }
		}

		public bool ShowNotifyOnCompletion
		{
			get { return HasVisibleAttribute(EActionBehaviourAttributes.NotifyOnCompletion); }
			set { SetVisibleAttribute(EActionBehaviourAttributes.NotifyOnCompletion, value); }
		}

		/// <summary>
		/// Reads and writes the editable mask, independently of ShowActiveTime.
		/// </summary>
		public bool IsActiveTimeEditable
		{
			get { return HasEditableAttribute(EActionBehaviourAttributes.ActiveTime); }
			set { SetEditableAttribute(EActionBehaviourAttributes.ActiveTime, value); }
		}

		public bool IsSoftActiveTimeEditable
		{
			get { return HasEditableAttribute(EActionBehaviourAttributes.SoftActiveTime); }
			set { SetEditableAttribute(EActionBehaviourAttributes.SoftActiveTime, value); }
		}

		public bool IsAutomaticWOLEditable
		{
			get { return HasEditableAttribute(EActionBehaviourAttributes.AutomaticWOL); }
			set { SetEditableAttribute(EActionBehaviourAttributes.AutomaticWOL, value); }
		}

		public bool IsAlwaysPromptEditable
		{
			get { return HasEditableAttribute(EActionBehaviourAttributes.AlwaysShowBehaviourPrompt); }
			set { SetEditableAttribute(EActionBehaviourAttributes.AlwaysShowBehaviourPrompt, value); }
		}

		public bool IsNotifyOnCompletionEditable
		{
			get { return HasEditableAttribute(EActionBehaviourAttributes.NotifyOnCompletion); }
			set { SetEditableAttribute(EActionBehaviourAttributes.NotifyOnCompletion, value); }
		}
		#endregion visibility and editable properties

		#region static methods
		/// <summary>
		/// Creates common report action behaviour.
		/// </summary>
		/// <returns>New ActionBehaviour set up for server-side report actions.</returns>
		public static ActionBehaviour CreateReportActionBehaviour()
		{
			// Trace: the default constructor leaves 1|8 = 9. IsServerAction adds 192, giving 201.
			// Clearing AutomaticWOL gives 193. EnableActiveTime=false finds bit 2 already clear,
			// so the result is UseActionBehaviour plus both server bits.
			return new ActionBehaviour
			{
				IsServerAction = true,
				EnableAutomaticWOL = false,
				EnableActiveTime = false
			};
		}
		#endregion

		#region constructor region

		/// <summary>
		/// Default constructor, with active time disabled
		/// </summary>
		public ActionBehaviour()
			: this(new TimeSpan(0))
		{
			// Runs after the chained constructors have set 1|2|8 = 11, so a default-constructed
			// instance ends with 9.
			EnableActiveTime = false;
		}

		/// <summary>
		/// Constructor with expicit state
		/// </summary>
		/// <param name="activeTime">Active time</param>
		public ActionBehaviour(TimeSpan activeTime)
			: this(activeTime, TimeSpan.MinValue)
		{ }

		/// <summary>
		/// Constructor with expicit state
		/// </summary>
		/// <param name="activeTime">Active time</param>
		/// <param name="taskTimeoutTime">Task timeout</param>
		public ActionBehaviour(TimeSpan activeTime, TimeSpan taskTimeoutTime)
		{
			// Assigned through the property so the minimum-minutes clamp applies to constructor
			// input too.
			ActiveTime = activeTime;
			ActionTimeoutTime = taskTimeoutTime;
			// Replaces any earlier bits wholesale with 1|2|8 = 11, so custom behaviour, active
			// time and automatic WOL start enabled.
			Attributes = EActionBehaviourAttributes.UseActionBehaviour | EActionBehaviourAttributes.ActiveTime
				| EActionBehaviourAttributes.AutomaticWOL;
			// Both masks start at All, so every item begins editable and visible.
			EditableAttributes = EActionBehaviourAttributes.All;
			VisibleAttributes = EActionBehaviourAttributes.All;
			RecommendedParallelWorkstations = -1;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="behaviour"></param>
		public ActionBehaviour(ActionBehaviour behaviour)
		{
			// The masks, times and count are all taken from the argument. A null argument fails
			// with a NullReferenceException on the first read.
			CopySettingsFrom(behaviour);
		}

		/// <summary>
		/// Copies in the settings of the argument ActionBehaviour.
		/// </summary>
		/// <param name="behaviour"></param>
		public void CopySettingsFrom(ActionBehaviour behaviour)
		{
			// The masks are enum values and are copied as such, so later flag changes on either
			// object do not affect the other.
			this.Attributes = behaviour.Attributes;
			this.VisibleAttributes = behaviour.VisibleAttributes;
			this.EditableAttributes = behaviour.EditableAttributes;
			// Goes through the clamping setter again. A value that was set through the property is
			// already at or above the minimum, so it is unchanged.
			this.ActiveTime = behaviour.ActiveTime;
			this.ActionTimeoutTime = behaviour.ActionTimeoutTime;
			this.RecommendedParallelWorkstations = behaviour.RecommendedParallelWorkstations;
		}
		#endregion constructor region

		#region private method region
		private bool HasVisibleAttribute(EActionBehaviourAttributes attribute)
		{
			return (((VisibleAttributes & attribute) == attribute));
		}

		/// <summary>
		/// Clearing uses a full-match test and then XOR. A multi-bit flag is removed only when all
		/// its bits are set, and is otherwise left as is.
		/// </summary>
		private void SetVisibleAttribute(EActionBehaviourAttributes attribute, bool value)
		{
			if (value)
			{
				VisibleAttributes |= attribute;
			}
			else
			{
				// Remove attribute if it's set
				if ((VisibleAttributes & attribute) == attribute)
				{
					VisibleAttributes ^= attribute;
				}
			}
		}

		private bool HasEditableAttribute(EActionBehaviourAttributes attribute)
		{
			return (((EditableAttributes & attribute) == attribute));
		}

		private void SetEditableAttribute(EActionBehaviourAttributes attribute, bool value)
		{
			if (value)
			{
				EditableAttributes |= attribute;
			}
			else
			{
				// Remove attribute if it's set
				if ((EditableAttributes & attribute) == attribute)
				{
					EditableAttributes ^= attribute;
				}
			}
		}

		/// <summary>
		/// True only when every bit of the argument is set. For a combined flag such as
		/// ServerAction, both bits must be present.
		/// </summary>
		private bool HasAttribute(EActionBehaviourAttributes attribute)
		{
			return (((Attributes & attribute) == attribute));
		}

		private void SetAttribute(EActionBehaviourAttributes attribute, bool value)
		{
			if (value)
			{
				Attributes |= attribute;
			}
			else
			{
				// Remove attribute if it's set
				if ((Attributes & attribute) == attribute)
				{
					// XOR toggles, so it clears only because the check above guarantees every bit
					// is currently set. Without the check, an unset flag would be turned on.
					Attributes ^= attribute;
				}
			}
		}
		#endregion
	}
}
