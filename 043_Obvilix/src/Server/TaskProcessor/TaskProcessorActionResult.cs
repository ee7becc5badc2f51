/*
 * Wraps a task-processor failure code as a serializable TaskActionResult and turns that code into
 * display text. The text comes from the enum member's Description attribute, which is used as a
 * key into console resources. Clone goes through the copy constructor, so the base state is copied
 * along with the code.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.TaskProcessor
{
	[Serializable]
	[Product("{B6267655-C0DE-4057-B801-F9FF8612A9C9}")]
	internal class TaskProcessorActionResult : TaskActionResult
	{
		public override bool Succeeded
		{
			// Only code 1 counts as success, so the parameterless constructor's 0 is a failure.
			get { return (ResultCode == 1); }
		}

		public override int ResultCode
		{
			get { return m_resultCode; }
		}

		public override string FailureMessage
		{
			get { return GetResultString((ETaskProcessorActionFailureCode)ResultCode); }
		}

		private int m_resultCode;

		public TaskProcessorActionResult()
		{
			m_resultCode = 0;
		}

		public TaskProcessorActionResult( ETaskProcessorActionFailureCode resultCode )
		{
			m_resultCode = (int)resultCode;
		}

		public TaskProcessorActionResult( TaskProcessorActionResult src )
			: base( src )
		{
			m_resultCode = src.m_resultCode;
		}

		public override TaskActionResult Clone()
		{
			return new TaskProcessorActionResult( this );
		}

		public static string GetResultString(ETaskProcessorActionFailureCode eError)
		{
			string sErrorString = null;
			// A value with no named member, such as an undefined integer, finds no field here, so
			// its numeric text is returned.
			FieldInfo   iInfo = eError.GetType().GetField(eError.ToString());

			if (iInfo == null)
			{
				sErrorString = eError.ToString();
			}
			else
			{
				DescriptionAttribute[] cAttributes = (DescriptionAttribute[])iInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

				// The Description text is a resource key, not the message itself. A member without
				// the attribute falls back to its name.
				sErrorString = ((cAttributes.Length > 0) ? ConsoleResourceMgr.GetString(cAttributes[0].Description) : eError.ToString());
			}

			return sErrorString;
		}
	}
}
