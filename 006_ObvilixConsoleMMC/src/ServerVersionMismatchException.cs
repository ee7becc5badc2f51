/*
 * Exception carrying the server and client versions; its message depends on which version is
 * newer.
 */
using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    public class ServerVersionMismatchException : Exception
    {
        public VersionNumber ServerVersion { get; private set; }
        public VersionNumber ClientVersion { get; private set; }

        public ServerVersionMismatchException(VersionNumber server, VersionNumber client)
        {
            ServerVersion = server;
            ClientVersion = client;
        }

        public override string Message
        {
            get
            {
                // A newer server selects the old-console text with the server version first.
                // Otherwise, including equal versions, the old-server text is used with the client
                // version first, so server 5 and client 4 gives OldConsole(5, 4).
                if (ServerVersion > ClientVersion)
                {
                    return string.Format(ConsoleResourceMgr.GetString("tag_csc_VersionMismatch_OldConsole"), ServerVersion, ClientVersion);
                }
                else
                {
                    return string.Format(ConsoleResourceMgr.GetString("tag_csc_VersionMismatch_OldServer"), ClientVersion, ServerVersion);
                }
            }
        }
    }
}
