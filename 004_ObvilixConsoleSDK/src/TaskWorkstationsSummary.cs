using System ;
using System.Linq;
using System.Collections.Generic ;
using System.Runtime.Serialization ;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.SDK
{
	[DataContract]
	public sealed class TaskWorkstationsSummary
	{
		/// <summary>
		/// Total number of workstations with this task
		/// </summary>
		public Int32 TotalWorkstations {
			get { return m_Total; }
		}

		/// <summary>
		/// Total number of workstations with this task in Pending status
		/// </summary>
		public Int32 PendingWorkstations {
			get { return m_Pending; }
		}

		/// <summary>
		/// Total number of workstations with this task in Active status
		/// </summary>
		public Int32 ActiveWorkstations {
			get { return m_Active; }
		}

		/// <summary>
		/// Total number of workstations with this task in Succeeded status
		/// </summary>
		public Int32 SucceededWorkstations {
			get { return m_Succeeded; }
		}

		/// <summary>
		/// Total number of workstations with this task in Failed status
		/// </summary>
		public Int32 FailedWorkstations
		{
			get { return m_Failed; }
	}

		/// <summary>
		/// Total number of workstations with this task in Cannot Run status
		/// </summary>
		public Int32 CannotRunWorkstations {
			get { return m_CannotRun; }
		}

		public GroupId GroupId
		{
			get { return m_GroupId; }
		}

		/// <summary>
		/// Most common reason for failure for the majority of the workstations
		/// </summary>
		public TaskActionResult MostCommonFailureReason
		{
			get { return m_MostCommonFailure; }
		}

		/// <summary>
		/// Shortcut function to check if all workstations have succeeded
		/// </summary>
		public Boolean AllWorkstationsSucceeded
		{
			// True for an empty task, since zero succeeded equals zero total.
			get { return m_Succeeded == m_Total; }
		}

		/// <summary>
		/// Shortcut function to check if no workstation has succeeded
		/// </summary>
		public Boolean AllWorkstationsFailed
		{
			// Also true for an empty task and for a task still pending, not only when failures
			// occurred.
			get { return m_Succeeded == 0; }
		}

		#region Methods
		[DataMember]
		Int32 m_Total;
		[DataMember]
		Int32 m_Pending;
		[DataMember]
		Int32 m_Active;
		[DataMember]
		Int32 m_Succeeded;
		[DataMember]
		Int32 m_Failed;
		[DataMember]
		Int32 m_CannotRun;
		[DataMember]
		GroupId m_GroupId;
		[DataMember]
		TaskActionResult m_MostCommonFailure;

		internal TaskWorkstationsSummary(TaskWorkstations taskWorkstations)
		{
			m_Total = m_Pending = m_Active = m_Succeeded = m_Failed = m_CannotRun = 0;
			// Counts start at zero before GetSummary fills them by reference.
			taskWorkstations.GetSummary(out m_Total,out m_Pending,out m_Active,out m_Succeeded,out m_Failed,out m_CannotRun);
			DetermineMostCommonFailure ( taskWorkstations );
			m_GroupId = taskWorkstations.GroupId;
		}

		internal TaskWorkstationsSummary(TaskWorkstationsSummary taskWorkstationsSummary)
		{
			m_Total = taskWorkstationsSummary.m_Total;
			m_Pending = taskWorkstationsSummary.m_Pending;
			m_Active = taskWorkstationsSummary.m_Active;
			m_Succeeded = taskWorkstationsSummary.m_Succeeded;
			m_Failed = taskWorkstationsSummary.m_Failed;
			m_CannotRun = taskWorkstationsSummary.m_CannotRun;
			m_GroupId = taskWorkstationsSummary.m_GroupId;
			// The failure result is shared with the source, not cloned.
			m_MostCommonFailure = taskWorkstationsSummary.m_MostCommonFailure;
		}

		void DetermineMostCommonFailure(TaskWorkstations workstations)
		{
			// No failures leaves the reason null, which also keeps First() below from running on
			// an empty set.
			if (workstations.Failed.Length == 0) {
				m_MostCommonFailure = null;
				return;
			}
			var resultCodesFrequency = new Dictionary<int, int>();
			var resultsByException = new Dictionary<int, TaskActionResult>();
		foreach ( WorkstationTaskStatus wksta in workstations.Failed)
			{
				Int32 resultCode = wksta.ActionResult.ResultCode;
				if (!resultCodesFrequency.ContainsKey(resultCode))
				{
					resultCodesFrequency[resultCode] = 0;
					// The first failing result seen for each code represents that code.
					resultsByException[resultCode] = wksta.ActionResult;
				}

				resultCodesFrequency[resultCode]++;

			}
			// Ties in frequency are broken by the order the sort yields; e.g. codes 5,5,7 give 5
			// with count 2.
			var maxResultCode = resultCodesFrequency.OrderByDescending(p => p.Value).First().Key;
			m_MostCommonFailure = resultsByException[maxResultCode];
		}

#pragma warning disable 1591

	} //end of class
#pragma warning restore 1591

	#endregion Methods
}
