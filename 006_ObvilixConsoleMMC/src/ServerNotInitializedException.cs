/*
 * Exception whose message names the host and the server's current task, built once from CoreStatus
 * in the constructor.
 */
using System;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    public class ServerNotInitializedException : Exception
    {
        private string m_message;
        public ServerNotInitializedException(string remoteHost, CoreStatus coreStatus)
        {
            // coreStatus is dereferenced directly, so it must not be null.
            m_message = GetCurrentTaskStatusDisplayString(remoteHost, coreStatus.CurrentTaskStatus);
        }

        public override string Message
        {
            get
            {
                return m_message;
            }
        }

        private string GetCurrentTaskStatusDisplayString(string remoteHost, ECurrentTaskStatus currentTaskStatus)
        {
            // The task status enum value becomes display text through GetDescription before
            // formatting.
            string currentTaskStatusString = currentTaskStatus.GetDescription(string.Empty);
            return string.Format(ConsoleResourceMgr.GetString("tag_sniex_ServerNotInitialized"), remoteHost, currentTaskStatusString);
        }
    }
}
