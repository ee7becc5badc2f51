/*
 * Represents one task aimed at a set of workstations: an action configuration, a tense,
 * timestamps, a cancel flag, an owner, a behaviour and, for future-tense tasks, a schedule. The
 * internal constructor builds a fresh task with a new id, while Clone goes through the copy
 * constructor and then swaps in another new id. Status turns the current state into a separate
 * TaskStatus snapshot for callers. Persistence runs through ISerializable: Serialize writes format
 * 30, and the serialization constructor switches on the stored version, where each newer reader
 * adds its own fields and then calls the previous one.
 */
using Obvilix.Console.Common;
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
	#region Task

	[Serializable]
	public sealed class Task : ISerializable
	{
		#region Interface & inner class implementations
#pragma warning disable 1591

		#endregion Interface & inner class-interface implementations
		#region Member variables

		/// <summary>
		/// Key under which Serialize stores the format number that the serialization constructor
		/// switches on.
		/// </summary>
		[NonSerialized]
		private static readonly string SerializationVersionID = "FCC_TASK_VERSION_ID"; // Serialization Variation ID

		//if any changes made in the member varibales please increment the Version ID
		private TaskId m_taskId;
		/// <summary>
		/// Both constructors store a clone of the params they are given, but the Configuration
		/// setter stores the reference as is.
		/// </summary>
		private TaskActionParams m_taskConfiguration;
		/// <summary>
		/// Stored by reference in the internal constructor and copied in the copy constructor;
		/// there is no setter, so only the obsolete add and remove methods change its contents
		/// here.
		/// </summary>
		private TaskWorkstations m_TaskWorkstations;

		private ETaskTense m_eTaskTense;
		private DateTime m_TaskCreationTime;
		private DateTime m_TaskProcessStartTime;
		private DateTime m_TaskProcessFinishTime;
		private DateTime m_TaskTriggerTime;
		private DateTime m_TaskActivationTime;
		private bool m_bTaskCancelled;
		private EDisplayOptions m_eDisplayOptions;
		private string m_creatorConsole;
		/// <summary>
		/// Replaced after construction only by deserialization; the Behaviour setter copies
		/// settings into this instance instead.
		/// </summary>
		private ActionBehaviour m_behaviour;
		/// <summary>
		/// Non-null when the task was created in future tense, set through Schedule, or restored
		/// from format 30; the copy constructor shares the same instance.
		/// </summary>
		private TaskSchedule m_schedule;
		private User m_taskOwner;

		#endregion Member variables

		#region Properties

		public TaskId Id {
			get { return m_taskId; }
			set { m_taskId = value; }
		}

		public User Owner {
			get { return m_taskOwner; }
			set { m_taskOwner = value; }
		}

		public ETaskTense Tense {
			get { return m_eTaskTense; }
			set { m_eTaskTense = value; }
		}

		public Boolean TaskCancelled {
			get { return m_bTaskCancelled; }
		}

		public DateTime TaskCreationTime {
			get { return m_TaskCreationTime; }
			set { m_TaskCreationTime = value; }
		}

		public DateTime TaskProcessStartTime {
			get { return m_TaskProcessStartTime; }
			set { m_TaskProcessStartTime = value; }
		}

		public DateTime TaskProcessFinishTime {
			get { return m_TaskProcessFinishTime; }
			set { m_TaskProcessFinishTime = value; }
		}

		/// <summary>
		/// Even if a task is scheduled, the workstation needs to run it at a specific time. This time is trigger time
		/// </summary>
		[Obsolete]
		public DateTime TaskTriggerTime {
			get { return m_TaskTriggerTime; }
			set { m_TaskTriggerTime = value; }
		}

		/// <summary>
		/// The time when the task is activated on the workstation.
		/// </summary>
		[Obsolete]
		public DateTime TaskActivationTime {
			get { return m_TaskActivationTime; }
			set { m_TaskActivationTime = value; }
		}

		public EDisplayOptions DisplayOptions {
			get { return m_eDisplayOptions; }
			set { m_eDisplayOptions = value; }
		}

		public TaskWorkstations Workstations {
			get { return m_TaskWorkstations; }
		}

		public TaskActionParams Configuration {
			get { return m_taskConfiguration; }
			set { m_taskConfiguration = value; }
		}

		/// <summary>
		/// Reads through to the configuration, so it needs Configuration to be non-null.
		/// </summary>
		public String Name {
			get { return m_taskConfiguration.TaskName; }
		}

		public TaskStatus Status {
			get
			{
				// A new snapshot is built on every read; the TaskStatus constructor copies the
				// workstations and computes a summary from them. ExpiryTime is the start time plus
				// the behaviour's active time, so a start of 10:00 with an ActiveTime of two hours
				// gives 12:00. Configuration and schedule are passed as references, and TaskStatus
				// copies the behaviour settings into its own instance.
				var status = new TaskStatus ( Tense, Workstations ){
					Id = Id,
					Name = Name,
					CreationTime = TaskCreationTime,
					ProcessStartTime = TaskProcessStartTime,
					ProcessFinishTime = TaskProcessFinishTime,
					DisplayOptions = DisplayOptions,
					TaskActionParams = Configuration,

					ExpiryTime = TaskProcessStartTime + Behaviour.ActiveTime,
					Behaviour = Behaviour,
					Schedule = this.m_schedule
				};
				// Owner can be null, as the internal constructor leaves it, and the snapshot then
				// keeps no owner.
				if ( m_taskOwner != null) {
					status.Owner = m_taskOwner.Clone ();
				}
				return status;
			}

		}

		public String CreatorConsole {
			get { return m_creatorConsole; }
		}

		public ActionBehaviour Behaviour {
			get { return m_behaviour; }
			// Copies settings into the existing instance instead of replacing it, so references
			// taken earlier from the getter see the new values.
			set { m_behaviour.CopySettingsFrom(value); }
		}

		public TaskSchedule Schedule {
			get { return m_schedule; }
			set
			{
				// A schedule is accepted only while Tense is future; changing Tense later does not
				// clear a schedule already set.
				if ( Tense != ETaskTense.future )
					throw new InvalidOperationException("Cannot set schedule for a task unless it is in the future tense");

				m_schedule = value;
			}
		}

		public Boolean IsScheduled {
			// An allocated but empty schedule, as the future-tense constructor creates, still
			// counts as not scheduled.
			get { return ( m_schedule != null && m_schedule.Count > 0 ); }
		}
		#endregion Properties

		#region Methods

		/// <summary>
		/// Gives the task a fresh id and stamps the creation time from the local clock; the start
		/// and finish times begin at tick zero, which is DateTime.MinValue.
		/// </summary>
		internal Task(TaskActionParams taskConfiguration, TaskWorkstations selectedWorkstations, ETaskTense tense)
		{
			m_taskId = new TaskId();
			m_taskConfiguration = taskConfiguration.Clone();
			m_eTaskTense = tense;
			m_TaskWorkstations = selectedWorkstations;
			m_TaskCreationTime = DateTime.Now;
			m_TaskProcessStartTime = new DateTime(0);
			m_TaskProcessFinishTime = new DateTime(0);
			m_bTaskCancelled = false;
			m_eDisplayOptions = EDisplayOptions.none;
			m_creatorConsole = null;
			Owner = null;
			m_behaviour = new ActionBehaviour();
			// Only future-tense tasks get an empty schedule up front, which the Schedule setter
			// can later replace.
			m_schedule = ( tense == ETaskTense.future ) ? ( new TaskSchedule() ) : null;
		}

		/// <summary>
		/// Copies plain fields and makes new id, configuration, workstations and behaviour objects;
		/// Owner and the schedule are shared with the source, so changes to them show in both.
		/// </summary>
		internal Task(Task src)
		{
			m_taskId = new TaskId(src.m_taskId);
			m_taskConfiguration = src.m_taskConfiguration.Clone();
			m_eTaskTense = src.m_eTaskTense;
			m_TaskWorkstations = new TaskWorkstations(src.m_TaskWorkstations);
			m_TaskCreationTime = src.m_TaskCreationTime;
			m_TaskProcessStartTime = src.m_TaskProcessStartTime;
			m_TaskProcessFinishTime = src.m_TaskProcessFinishTime;
			m_bTaskCancelled = src.m_bTaskCancelled;
			m_eDisplayOptions = src.m_eDisplayOptions;
			m_creatorConsole = src.m_creatorConsole;
			Owner = src.Owner;
			m_behaviour = new ActionBehaviour(src.m_behaviour);
			m_schedule = src.m_schedule;
		}

		public Task Clone()
		{
			// The object initializer runs after the copy constructor, so the clone ends with a new
			// id instead of the source's GUID.
			return new Task(this) {Id = new TaskId()};
		}

		public void CancelTask()
		{
			// No member of this class sets the flag back to false.
			m_bTaskCancelled = true;
		}
		[Obsolete]
		public void addWorkstations(List<WorkstationInfo> wksInfoList)
		{
			m_TaskWorkstations.addWorkstations(wksInfoList);
		}

		[Obsolete]
		public void RemoveWorkstation(List<WorkstationInfo> wksInfoList)
		{
			// Removal works by workstation id, so each info is reduced to its Id first.
			List<WorkstationId> wkIdList = new List<WorkstationId>();
			foreach(var wksInfo in wksInfoList) {
				wkIdList.Add(wksInfo.Id);
			}

			m_TaskWorkstations.removeWorkstations(wkIdList);
		}

		private Task() { }

		#endregion Methods


		// Required for task persistance
		private Task (SerializationInfo info, StreamingContext context)
		{
			// The key prefix comes from the runtime type name and is computed the same way in
			// Serialize, so reading and writing use the same keys.
			String strpureType = GetType().Name == "Task" ? "" : "Task+";
			// These defaults stay in place when the stored format predates behaviour data, i.e.
			// whatever Deserialize23 reads alone.
			m_behaviour = new ActionBehaviour(new TimeSpan(0));
			m_schedule = null;
#pragma warning restore 672

			try
			{
				int version = info.GetInt32(strpureType + SerializationVersionID);
				// Readers chain from newest to oldest: 30 reads the schedule, 24 reads the
				// behaviour, and 23 reads the base fields. Any other number, 23 included, goes
				// straight to Deserialize23.
				switch(version) {
				case 24:
					Deserialize24 (strpureType, info); // Change here if Version ID
					break;
				case 30:
					Deserialize30 (strpureType, info); // Change here if Version ID
					break;
				default:
					Deserialize23 (strpureType, info); // Change here if Version ID
					break;
				}
			}
			catch (Exception)
			{
				// Defaulting to the old one
				Deserialize23(strpureType, info);
				// A missing version key or any failed read lands here; the base fields are read
				// again and the default behaviour has custom behaviour turned off.
				m_behaviour.EnableCustomActionBehaviour = false;
			}
		}

		/// <summary>
		/// Called by the formatter when writing; all the work is in Serialize.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			
			Serialize (info);
		}

		private void Deserialize23 ( string type, SerializationInfo info )
		{
			m_taskId = (TaskId) info.GetValue (type + "m_taskId", typeof(TaskId));
			m_taskConfiguration = (TaskActionParams) info.GetValue (type + "m_taskConfiguration", typeof(TaskActionParams));
			m_TaskWorkstations = (TaskWorkstations) info.GetValue(type + "m_TaskWorkstations", typeof(TaskWorkstations));
			m_eTaskTense = (ETaskTense) info.GetValue(type + "m_eTaskTense",typeof(ETaskTense));
			m_TaskCreationTime = (DateTime) info.GetValue(type + "m_TaskCreationTime", typeof(DateTime));
			m_TaskProcessStartTime = (DateTime) info.GetValue(type + "m_TaskProcessStartTime", typeof(DateTime));
			m_TaskProcessFinishTime = (DateTime) info.GetValue(type + "m_TaskProcessFinishTime", typeof(DateTime));
			m_TaskTriggerTime = (DateTime) info.GetValue(type + "m_TaskTriggerTime", typeof(DateTime));
			m_TaskActivationTime = (DateTime) info.GetValue(type + "m_TaskActivationTime", typeof(DateTime));
			m_bTaskCancelled = (Boolean) info.GetBoolean (type + "m_bTaskCancelled");
			m_eDisplayOptions = (EDisplayOptions) info.GetValue(type + "m_eDisplayOptions", typeof(EDisplayOptions));
			m_creatorConsole = (String) info.GetString (type + "m_creatorConsole");
			// The stored creator name is read as a string and wrapped in a new User.
			Owner =  new User(info.GetString(type + "m_creatorUsername"));
		}

		private void Deserialize24 ( string type, SerializationInfo info )
		{
			m_behaviour = (ActionBehaviour) info.GetValue(type + "m_behaviour", typeof(ActionBehaviour));
			Deserialize23 (type, info);
		}

		private void Deserialize30 ( string type, SerializationInfo info )
		{
			m_schedule = (TaskSchedule) info.GetValue(type + "m_schedule", typeof(TaskSchedule));
			Deserialize24 (type, info);
		}

		private void Serialize ( SerializationInfo info )
		{
			String strpureType = GetType ().Name == "Task" ? "" : "Task+";

			// The number written here needs a matching case in the serialization constructor's
			// switch, and every key text below must stay the same for stored data to keep loading.
			info.AddValue (strpureType + SerializationVersionID, 30); // change this if you made any changes in the Serialize - DO NOT TOUCH THE FORMAT
			info.AddValue (strpureType + "m_taskId", this.m_taskId);
			info.AddValue (strpureType + "m_taskConfiguration", this.m_taskConfiguration);
			info.AddValue (strpureType + "m_TaskWorkstations", this.m_TaskWorkstations);
			info.AddValue (strpureType + "m_eTaskTense", this.m_eTaskTense);
			info.AddValue (strpureType + "m_TaskCreationTime", this.m_TaskCreationTime);
			info.AddValue (strpureType + "m_TaskProcessStartTime", this.m_TaskProcessStartTime);
			info.AddValue (strpureType + "m_TaskProcessFinishTime", this.m_TaskProcessFinishTime);
			info.AddValue (strpureType + "m_TaskTriggerTime", this.m_TaskTriggerTime);
			info.AddValue (strpureType + "m_TaskActivationTime", this.m_TaskActivationTime);
			info.AddValue (strpureType + "m_bTaskCancelled", this.m_bTaskCancelled);
			info.AddValue (strpureType + "m_eDisplayOptions", this.m_eDisplayOptions);
			info.AddValue (strpureType + "m_creatorConsole", this.m_creatorConsole);
			info.AddValue (strpureType + "m_creatorUsername", this.Owner);
			info.AddValue (strpureType + "m_behaviour", this.m_behaviour);
			info.AddValue (strpureType + "m_schedule", m_schedule);
		}

#pragma warning restore 1591
	} // End of class

	#endregion Task
}
