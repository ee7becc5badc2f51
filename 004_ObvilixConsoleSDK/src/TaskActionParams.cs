/*
 * Abstract base for task configuration: an action id, a task name, a details dictionary and a
 * non-serialized ActionInfo. Subclasses supply Clone.
 */
using System ;
using System.Collections.Generic ;

namespace Obvilix.Console.SDK
{
	#region TaskActionParams

	[Serializable]
	public abstract class TaskActionParams
	{
		#region Member Variables
		//if any changes made in the member varibales please an version ID to Task class
		[NonSerialized]
		private ActionInfo m_ActionInfo;

		/// <summary>
		/// Readonly, and both public constructors store a new ActionId built from the argument
		/// instead of the caller's instance.
		/// </summary>
		private readonly ActionId m_actionId;
		private String m_TaskName;

		#endregion Member Variables

		#region Defaults

		public abstract TaskActionParams Clone();

		#endregion Defaults

		#region Properties

		public String TaskName {
			get { return this.m_TaskName; }
			set { this.m_TaskName = value; }
		}

		public ActionId ActionId {
			get { return m_actionId; }
		}

		public ActionInfo ActionInfo {
			get { return m_ActionInfo; }
		}

		public Dictionary<string, DetailsInfo> Details { get; set; }

		#endregion Properties

		#region Methods

		public TaskActionParams(ActionId action) {
			m_actionId = new ActionId(action);
			Details = new Dictionary<string, DetailsInfo>();
		}

		public TaskActionParams(TaskActionParams src) {
			m_actionId = new ActionId(src.ActionId);
			m_TaskName = src.m_TaskName;
			// Both objects use the same Dictionary instance, so details added to a copy also
			// appear in the source.
			Details = src.Details;
		}

		protected void SetTaskName(String name)
		{
			this.m_TaskName = name;
		}

		private TaskActionParams()
		{
			this.m_TaskName = null;
		}

		#endregion Methods
	} // End Class

	#endregion TaskActionParams

}
