/*
 * Shows a message box on the active console session through the Terminal Services messaging API,
 * for a process that has no desktop of its own. Show looks up the console session and sends the
 * message. It then blocks until the user answers or 20 seconds pass, and maps the result onto
 * Response.
 */
using System;
using System.Runtime.InteropServices;

namespace Obvilix.Console.Common
{
    public class MessageBoxFromService
    {
        static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;

        [DllImport("WtsApi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool WTSSendMessage(
            IntPtr hServer,
            [MarshalAs(UnmanagedType.U4)] UInt32 SessionId,
            String pTitle,
            [MarshalAs(UnmanagedType.U4)] Int32 TitleLength,
            String pMessage,
            [MarshalAs(UnmanagedType.U4)] Int32 MessageLength,
            [MarshalAs(UnmanagedType.U4)] ButtonStyle Style,
            [MarshalAs(UnmanagedType.U4)] UInt32 Timeout,
            [MarshalAs(UnmanagedType.U4)] out int pResponse,
            bool bWait);

        [DllImport("kernel32.dll")]
        static extern UInt32 WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Values match the Win32 message-box button flags passed as the Style argument.
        /// </summary>
        public enum ButtonStyle
        {
            OK = 0x0,
            OKCancel = 0x00000001,
            AbortRetryIgnore = 0x00000002,
            YesNoCancel = 0x00000003,
            YesNo = 0x00000004,
            RetryCancel = 0x00000005,
        };

        public enum Response
        {
            CallFailed = 0,
            Ok = 1,
            Cancel = 2,
            Abort = 3,
            Retry = 4,
            Ignore = 5,
            Yes = 6,
            Timeout = 32000
        }

        public static Response Show(string message, string title, MessageBoxFromService.ButtonStyle buttons)
        {
            uint sessionID = WTSGetActiveConsoleSessionId();
            UInt32 messageTimeoutSeconds = 20;
            int pResponse;
            bool bWait = true;

            // Lengths are given in bytes, and with Unicode marshaling each character takes two
            // bytes, hence Length * 2; title and message must not be null.
            if (!WTSSendMessage(WTS_CURRENT_SERVER_HANDLE, sessionID, title, title.Length * 2, message, message.Length * 2, buttons, messageTimeoutSeconds, out pResponse, bWait))
            {
                return MessageBoxFromService.Response.CallFailed;//call failed
            }

            // The API's response code is cast directly, so a code without a named member still
            // comes back as a numeric Response.
            return (Response)pResponse;
        }
    }
}
