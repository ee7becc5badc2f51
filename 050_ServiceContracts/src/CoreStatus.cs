/*
 * Carries server state to consoles as a plain WCF data contract with no constructor, so each field
 * holds its type's default until the server fills it. Only the two computed properties hold logic.
 * They are not data members, so a receiver derives them from the transferred fields instead of
 * receiving them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.CoreWorkstation.Hosting;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// What a console needs to know about a server before it connects: whether it is configured
    /// and online, its databases, loadins and the WCF limits its clients must match. A new
    /// instance reports a server that is neither configured nor online.
    /// </summary>
    [DataContract]
    public class CoreStatus
    {
        [DataMember] public string HostName { get; set; }
        [DataMember] public bool IsServerConfigured { get; set; }
        [DataMember] public bool IsOnline { get; set; }
        [DataMember] public bool IsServerAvailable { get; set; }
        [DataMember] public ECurrentTaskStatus CurrentTaskStatus { get; set; }
        [DataMember] public ServerId ServerId { get; set; }
        [DataMember] public VersionNumber Version { get; set; }
        [DataMember] public VersionNumber MinimumConsoleVersion { get; set; }
        /// <summary>
        /// Defaults to SqlServerStatusNotCheckedYet, the enum's first value.
        /// </summary>
        [DataMember] public ESqlServerStatus SqlServerStatus { get; set; }
        [DataMember] public bool IsDatabaseConnectionConfigured { get; set; }
        [DataMember] public EDatabaseStatus EnterpriceDatabaseStatus { get; set; }
        [DataMember] public EDatabaseStatus ReportingDatabaseStatus { get; set; }
        [DataMember] public EDatabaseStatus MembershipDatabaseStatus { get; set; }
        /// <summary>
        /// Defaults to DatabaseVersion_UnInitialized, the enum's first value.
        /// </summary>
        [DataMember] public EDatabaseVersion CoreDatabaseVersion { get; set; }
        /// <summary>
        /// Null on a new instance; readers must allow for that until the server sets it.
        /// </summary>
        [DataMember] public List<LoadinDescription> Loadins { get; set; }
        [DataMember] public string CertificateName { get; set; }
        [DataMember] public string CertificateThumbprint { get; set; }
        [DataMember] public int ServicePortNo { get; set; }
        [DataMember] public int MaxBufferSize { get; set; }
        [DataMember] public int MaxBufferPoolSize { get; set; }
        [DataMember] public int MaxReceivedMessageSize { get; set; }
        [DataMember] public TimeSpan SendTimeout { get; set; }
        [DataMember] public TimeSpan ReceiveTimeout { get; set; }
        [DataMember] public bool IncludeExceptionDetailsInFaults { get; set; }
        [DataMember] public int MaxItemsInObjectGraph { get; set; }
        [DataMember] public XmlQuotas XmlQuotas { get; set; }

        public bool IsCertificateInitialized
        {
            // A null or empty thumbprint counts as no certificate, even when CertificateName is
            // set.
            get { return !string.IsNullOrEmpty(CertificateThumbprint); }
        }

        public bool IsSqlServerRunning
        {
            // Only SqlServerOK counts; SqlAlive (also named SqlServerStatusNotRunning) and a
            // status not yet checked both return false.
            get { return SqlServerStatus == ESqlServerStatus.SqlServerOK; }
        }
    }
}
