using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;
using System ;
using System.Runtime.Serialization ;

namespace Obvilix.Console.SDK
{
	#region TaskStatus

	/// <summary>
	/// Snapshot of a task for display and transfer; copies share referenced objects with their
	/// source.
	/// </summary>
	[Serializable]
	[DataContract]
	public class TaskStatus
	{
		#region Member variables
		//if any changes made in the member varibales please increment the Version ID

		[DataMember]
		private TaskId m_taskId;

		[DataMember]
		private String m_taskName;

		[DataMember]
		private ETaskTense m_taskTense;

		[DataMember]
		private TaskWorkstationsSummary m_workstationsSummary;

		[DataMember]
		private TaskWorkstations m_taskWorkstations;

		[DataMember]
		private DateTime m_TaskCreationTime = new DateTime( 0 );

		[DataMember]
		private DateTime m_TaskProcessStartTime = new DateTime( 0 );

		[DataMember]
		private DateTime m_TaskProcessFinishTime = new DateTime( 0 );

		[DataMember]
		private Int32 m_eDisplayOptions;

		[DataMember]
		private TaskActionParams m_taskActionParams;

		[DataMember]
		private DateTime m_TaskExpiryTime = new DateTime( 0 );

		[DataMember]
		private ETaskProcessStatus m_processStatus;

		[DataMember]
		private ActionBehaviour m_behaviour;

		[DataMember]
		private TaskSchedule m_schedule;

		[DataMember]
		private User m_taskOwner;
		#endregion Member variables

		#region Constructors

		private TaskStatus()
		{
			m_taskTense = ETaskTense.invalid;
			m_taskWorkstations = null;
			m_workstationsSummary = null;
			m_eDisplayOptions = 0;
			m_behaviour = new ActionBehaviour();
			m_schedule = null;
		}

		protected internal TaskStatus(ETaskTense tt, TaskWorkstations tw)
		{
			m_taskTense = tt;
			m_eDisplayOptions = 0;
			m_behaviour = new ActionBehaviour();
			m_schedule = null;
			// Skipped for null workstations, which leaves both list and summary null.
			UpdateTaskWorkstations(tw);
		}

		protected TaskStatus( TaskStatus status )
		{
			m_taskId = status.m_taskId;
			m_taskName = status.m_taskName;
			m_taskTense = status.m_taskTense;
			// Shallow copy: workstations, summary, params, behaviour, schedule and owner are
			// shared with the source.
			m_workstationsSummary = status.m_workstationsSummary;
			m_taskWorkstations = status.m_taskWorkstations;
			m_TaskCreationTime = status.m_TaskCreationTime;
			m_TaskProcessStartTime = status.m_TaskProcessStartTime;
			m_TaskProcessFinishTime = status.m_TaskProcessFinishTime;
			m_eDisplayOptions = status.m_eDisplayOptions;
			m_taskActionParams = status.m_taskActionParams;
			m_TaskExpiryTime = status.m_TaskExpiryTime;
			m_processStatus = status.m_processStatus;
			m_behaviour = status.m_behaviour;
			m_schedule = status.m_schedule;
			m_taskOwner = status.m_taskOwner;
		}

		protected void UpdateTaskWorkstations(TaskWorkstations workstations)
		{
			if (workstations != null)
			{
				m_taskWorkstations = new TaskWorkstations ( workstations );
				// Summary and list are built from the same input so their counts agree at
				// construction time.
				m_workstationsSummary =  new TaskWorkstationsSummary (workstations );
			}
		}
		#endregion Constructors

		#region Properties

		public TaskId Id
		{
			get { return m_taskId; }
			set { m_taskId = value; }
		}

		/// <summary>
		/// A readable name of the task 
		/// </summary>
		public String Name
		{
			get { return m_taskName; }
			set { m_taskName = value; }
		}

		public ETaskTense Tense
		{
			get { return m_taskTense; }
			set { m_taskTense = value; }
		}

		/// <summary>
		/// The workstation completion status info for this task. Contains arrays of worksation statuses.
		/// Each workstation is in one of the following status categories: Total, Pending, Active, Succeeded, Failed or CannotRun.
		/// This is almost a complete clone of TaskWorkstations
		/// </summary>
		public virtual TaskWorkstations Workstations
		{
			get { return m_taskWorkstations; }
			set
			{
				if (value == null)
				{
					m_taskWorkstations = null;
					return;
				}

				// Setting the list does not rebuild the summary, so the two can disagree
				// afterwards.
				this.m_taskWorkstations = new TaskWorkstations(value);
			}
		}

		public TaskWorkstationsSummary WorkstationsSummary
		{
			get { return m_workstationsSummary; }
			// Throws for a null value.
			set { m_workstationsSummary = new TaskWorkstationsSummary(value); }
		}
		/// <summary>
		/// The date and time this task is created
		/// </summary>
		public DateTime CreationTime
		{
			get { return m_TaskCreationTime; }
			set { m_TaskCreationTime = value; }
		}
		/// <summary>
		/// The date and time the task starts execution
		/// </summary>
		public DateTime ProcessStartTime
		{
			get { return m_TaskProcessStartTime; }
			set { m_TaskProcessStartTime = value; }
		}
		/// <summary>
		/// The date and time the task stops execution. Individual workstations may be stopped ahead of others.
		/// </summary>
		public DateTime ProcessFinishTime
		{
			get { return m_TaskProcessFinishTime; }
			set { m_TaskProcessFinishTime = value; }
		}

		public EDisplayOptions DisplayOptions
		{
			get { return (EDisplayOptions)m_eDisplayOptions; }
			set { m_eDisplayOptions = (Int32)value; }
		}

		public DateTime ExpiryTime
		{
			get { return m_TaskExpiryTime; }
			internal set { m_TaskExpiryTime = value; }
		}

		/// <summary>
		/// The inprogress/complete/expired status of current task 
		/// </summary>
		public ETaskProcessStatus ProcessStatus
		{
			get { return m_processStatus; }
			set { m_processStatus = value; }
		}

		public TaskActionParams TaskActionParams
		{
			get { return m_taskActionParams; }
			set { m_taskActionParams = value; }
		}

		public ActionBehaviour Behaviour
		{
			get { return m_behaviour; }
			internal set { m_behaviour.CopySettingsFrom(value); }
		}

		public TaskSchedule Schedule
		{
			get { return m_schedule; }
			internal set { m_schedule = value; }
		}

		public Boolean IsScheduled
		{
			// Unlike Task.IsScheduled, an empty schedule counts as scheduled here.
			get { return ( m_taskTense == ETaskTense.future && m_schedule != null ); }
		}

		public User Owner
		{
			get { return m_taskOwner; }
			internal set { m_taskOwner = value; }
		}
		#endregion Properties

	}
	#endregion TaskStatus
}
