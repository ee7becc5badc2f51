/*
 * A serializable task result that stores an ETaskManagerActionFailureCode as an int. Succeeded
 * compares that int with no_failure, and FailureMessage looks up the code's Description resource
 * tag or falls back to the enum member's name. Clone goes through the copy constructor, which
 * copies the base state and the code.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.TaskProcessor
{
	/// <summary>
	/// A workstation result the task processor records itself (interrupted, too late, cancelled...),
	/// with the codes of ETaskManagerActionFailureCode; 1 is success.
	/// </summary>
	[Serializable]
	[Product("{B6267655-C0DE-4057-B801-F9FF8612A9C9}")]
	internal class TaskManagerActionResult : TaskActionResult
	{
		private int m_resultCode;

		public override bool Succeeded
		{
			get { return (ResultCode == (int)ETaskManagerActionFailureCode.no_failure); }
		}

		public override int ResultCode
		{
			get { return m_resultCode; }
		}

		public override string FailureMessage
		{
			get
			{
				ETaskManagerActionFailureCode code = (ETaskManagerActionFailureCode)ResultCode;
				FieldInfo info = code.GetType().GetField(code.ToString());
				// A code that names no enum member has no field, so no attributes are found; for
				// example, a stored 99 makes ToString return "99", which becomes the message.
				DescriptionAttribute[] attributes = (info == null) ? new DescriptionAttribute[0] : (DescriptionAttribute[])info.GetCustomAttributes(typeof(DescriptionAttribute), false);
				return (attributes.Length > 0) ? ConsoleResourceMgr.GetString(attributes[0].Description) : code.ToString();
			}
		}

		public TaskManagerActionResult(ETaskManagerActionFailureCode resultCode)
		{
			m_resultCode = (int)resultCode;
		}

		public TaskManagerActionResult(TaskManagerActionResult src)
			: base(src)
		{
			// Copies the code after base(src) has copied the inherited state, so Clone returns an
			// equal, independent result.
			m_resultCode = src.m_resultCode;
		}

		public override TaskActionResult Clone()
		{
			return new TaskManagerActionResult(this);
		}
	}

}
