/*
 * Abstract result of a task action, with a factory that wraps a communication result.
 */
using System;

namespace Obvilix.Console.SDK
{
	[Serializable]
	public abstract class TaskActionResult
	{
		public abstract Int32 ResultCode { get; }
		public abstract String FailureMessage { get; }
		public abstract Boolean Succeeded { get; }
		public abstract TaskActionResult Clone();

		/// <summary>
		/// Derived from Succeeded unless a subclass overrides it.
		/// </summary>
		public virtual Boolean Failed { get { return !Succeeded; } }

		public static TaskActionResult CreateTaskCommunicationResult( CommunicationResult result )
		{
			return new TaskCommunicationResult( result );
		}

		protected TaskActionResult() { }
		protected TaskActionResult( TaskActionResult src ) { }
	}
}
