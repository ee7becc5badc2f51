/*
 * Console exception that carries a Win32 error code alongside the usual message and inner
 * exception.
 */
#region Using Directives

using System;

#endregion

namespace Obvilix.Console.Common
{
    [Serializable]
    public class ConsoleExceptionWin32Error : ConsoleException
    {
        public ConsoleExceptionWin32Error() : base() {}
        /// <summary>
        /// Without a message, the base supplies its default message text.
        /// </summary>
        public ConsoleExceptionWin32Error(int win32ErrorCode) : base()
        {
            this.m_win32ErrorCode = win32ErrorCode;
        }
        public ConsoleExceptionWin32Error(string message, int win32ErrorCode) : base(message)
        {
            this.m_win32ErrorCode = win32ErrorCode;
        }
        public ConsoleExceptionWin32Error(string message, int win32ErrorCode, Exception inner) : base(message, inner)
        {
            this.m_win32ErrorCode = win32ErrorCode;
        }

        /// <summary>
        /// Returns 0 when the parameterless constructor was used, since the field is then never
        /// assigned.
        /// </summary>
        public int Win32ErrorCode
        {
            get { return m_win32ErrorCode; }
        }

        private int m_win32ErrorCode;
    }
}
