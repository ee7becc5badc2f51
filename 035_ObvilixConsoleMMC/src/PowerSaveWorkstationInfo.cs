/*
 * Holds one workstation's identity, placement and last-event details as plain get/set properties
 * with no checks. The only logic is in SetExtraDataXml, which parses a string into one XmlDocument
 * that is kept and reused between calls. That document can be read through LastExtraDataXmlDoc but
 * not assigned from outside. It stays null until SetExtraDataXml is called with a non-null string.
 */
using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System.Xml;

namespace Obvilix.Console.MMC
{
    class PowerSaveWorkstationInfo
    {
        string _WorkstationName;
        /// <summary>
        /// Two separate identifiers are kept: this one of type WorkstationId, and the int
        /// _WorkstationId below; setting one does not change the other.
        /// </summary>
        WorkstationId _WorkstationGuid;
        string _IpAddress;
        string _MacAddress;
        string _EcpName;
        string _Servername;
        int _WorkstationId;
        string _PolicyName;
        string _ServerId;
        short _LastEvent;
        DateTime _FirstEventTime;
        DateTime _LastEventTime;
        /// <summary>
        /// Assigned only inside SetExtraDataXml, because its property has a getter and no setter.
        /// </summary>
        XmlDocument m_lastExtraDataXmlDoc;
        short m_lastNativePowerAction;

        public string WorkstationName
        {
            get { return _WorkstationName; }
            set { _WorkstationName = value; }
        }
        public WorkstationId WorkstationGuid
        {
            get { return _WorkstationGuid; }
            set { _WorkstationGuid = value; }
        }
        public string IpAddress
        {
            get { return _IpAddress; }
            set { _IpAddress = value; }
        }
        public string MacAddress
        {
            get { return _MacAddress; }
            set { _MacAddress = value; }
        }
        public string EcpName
        {
            get { return _EcpName; }
            set { _EcpName = value; }
        }
        public string Servername
        {
            get { return _Servername; }
            set { _Servername = value; }
        }
        public int WorkstationId
        {
            get { return _WorkstationId; }
            set { _WorkstationId = value; }
        }
        public string PolicyName
        {
            get { return _PolicyName; }
            set { _PolicyName = value; }
        }
        public string ServerId
        {
            get { return _ServerId; }
            set { _ServerId = value; }
        }
        public short LastEvent
        {
            get { return _LastEvent; }
            set { _LastEvent = value; }
        }
        public DateTime FirstEventTime
        {
            get { return _FirstEventTime; }
            set { _FirstEventTime = value; }
        }
        public DateTime LastEventTime
        {
            get { return _LastEventTime; }
            set { _LastEventTime = value; }
        }

        public short LastNativePowerAction
        {
            get { return m_lastNativePowerAction; }
            set { m_lastNativePowerAction = value; }
        }

        /// <summary>
        /// Null until SetExtraDataXml receives a non-null string, and set back to null when it
        /// receives null.
        /// </summary>
        public XmlDocument LastExtraDataXmlDoc
        {
            get { return m_lastExtraDataXmlDoc; }
        }

        /// <summary>
        /// A null argument drops the document; any other string is loaded into the existing
        /// document object. A caller still holding the old reference therefore sees the new content
        /// and not a fresh copy.
        /// </summary>
        public void SetExtraDataXml(string xmlString)
        {
            if (xmlString == null)
            {
                m_lastExtraDataXmlDoc = null;
                return;
            }
            if (m_lastExtraDataXmlDoc == null)
            {
                m_lastExtraDataXmlDoc = new XmlDocument();
                // With no resolver, XmlDocument does not fetch external resources such as DTDs or
                // entities named in the loaded text.
                m_lastExtraDataXmlDoc.XmlResolver = null;
            }
            // Any exception from LoadXml is caught and ignored, so this method returns normally
            // whatever string it is given.
            try
            {
                m_lastExtraDataXmlDoc.LoadXml(xmlString);
            }
            catch (Exception)
            {
            }
        }
    }
}
