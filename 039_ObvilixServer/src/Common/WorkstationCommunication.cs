/*
 * Holds workstation communication settings on a ServerConfigXmlBase, with constructor defaults of
 * a two-hour async call expiry, a one-minute update period, three handled errors, six-hour
 * sessions, agent version 3.7.0.0.0 and 64 KiB (65536-byte) file chunks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Common
{
    public class WorkstationCommunication : ServerConfigXmlBase
    {
        public WorkstationCommunication()
        {
            DefaultAsyncCallExpiry = new TimeSpan(2, 0, 0);
            AsyncUpdatePeriod = new TimeSpan(0, 1, 0);
            DefaultConsecutiveHandledErrors = 3;
            DefaultSessionExpiry = new TimeSpan(6, 0, 0);
            DotNetAgentVersion = new VersionNumber(3, 7, 0, 0, 0);
            FileChunkSize = 64 * 1024;
        }

        public TimeSpan DefaultAsyncCallExpiry { get; set; }
        public TimeSpan AsyncUpdatePeriod { get; set; }
        public int DefaultConsecutiveHandledErrors { get; set; }
        public TimeSpan DefaultSessionExpiry { get; set; }
        public string DotNetAgentVersionString { get; set; }

        /// <summary>
        /// Not serialized itself; the version is stored in DotNetAgentVersionString, each read
        /// parses a new VersionNumber, and assigning null leaves the string unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public VersionNumber DotNetAgentVersion
        {
            get { return new VersionNumber(DotNetAgentVersionString); }
            set { if (value != null) { DotNetAgentVersionString = value.ToString(); } }
        }

        public int FileChunkSize { get; set; }
    }

}
