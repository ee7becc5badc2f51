/*
 * Adapts a CommunicationResult to TaskActionResult by forwarding its code, message and success
 * flags, and can turn itself into a log entry. Clone copies the wrapped result.
 */
using System;

namespace Obvilix.Console.SDK
{
	#region TaskCommunicationResult

	[Serializable]
	[Product("")]
	public class TaskCommunicationResult : TaskActionResult, IActionResultConverter
	{
		#region Member Variables
		private readonly CommunicationResult m_ComResult;
		#endregion Member Variables

		#region Defaults

		/// <summary>
		/// A failure becomes an entry with the wrapped code and message; a success becomes code 0
		/// with no message, whatever code the wrapped result holds.
		/// </summary>
		public TaskActionLogEntry Convert() {
			if (!Succeeded)
				return new TaskActionLogEntry(ResultCode, FailureMessage);

		    return new TaskActionLogEntry(0);
		}
		#endregion Defaults

		#region TaskActionOperationResult

		public override Int32 ResultCode { get { return m_ComResult.ResultCode; } }

		public override String FailureMessage { get { return m_ComResult.FailureMessage; } }

		/// <summary>
		/// Asks the wrapped result directly instead of negating Succeeded.
		/// </summary>
		public override Boolean Failed { get { return m_ComResult.Failed; } }

		public override Boolean Succeeded { get { return m_ComResult.Succeeded; } }

		public CommunicationResult CommunicationResult { get { return m_ComResult; } }
		#endregion TaskActionOperationResult

		#region Methods

		internal TaskCommunicationResult( CommunicationResult comResult ) {
			m_ComResult = comResult;
		}

		private TaskCommunicationResult( TaskCommunicationResult src )
			: base( src ) {
			m_ComResult = src.CommunicationResult.Clone();
		}

		public override TaskActionResult Clone() {
			return new TaskCommunicationResult( this );
		}
		#endregion Methods
	}
	#endregion TaskCommunicationResult
}
