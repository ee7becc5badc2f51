/*
 * Carries Windows Update options and results as WCF data contracts: the settings hold two reboot
 * flags and a WSUS server with its target group, and the result holds a token, XML text and an
 * integer HResult.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [DataContract(Namespace = "")]
    public class WindowsUpdatesSettings
    {
        [DataMember()]
        public Boolean PreReboot { get; set; }

        [DataMember()]
        public Boolean PostReboot { get; set; }

        [DataMember()]
        public string WsusServer { get; set; }
 
        [DataMember()]
        public string WsusTargetGroup { get; set; }
    }

    [DataContract(Namespace = "")]
    public class WindowsUpdatesResult
    {
        [DataMember()]
        public string Token { get; set; }

        [DataMember()]
        public String XmlData { get; set; }

        /// <summary>
        /// Holds an HRESULT-style status code.
        /// </summary>
        [DataMember()]
        public Int32 HResult { get; set; }
    }
}
