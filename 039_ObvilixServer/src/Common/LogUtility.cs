/*
 * Keeps a small XML record, stored as CoreLogEventInfo.bin in the server config folder, of when
 * each named log context was last logged and how many times it was logged that day. SetLastLogTime
 * loads or creates the document, finds or adds the context's LogContext element, stamps the
 * current local time, bumps or resets the daily count and saves. The GetLastLogTime overloads only
 * read the same file back. Each call loads the file afresh into its own XmlDocument, so the only
 * shared state is the file path. Every method traps its exceptions, traces them and returns
 * defaults instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Utility class for logging operation
    /// </summary>
    public class LogUtility
    {
        #region Private Members

        /// <summary>
        /// Full path of the backing file, set once in the constructor from
        /// ServerConstants.ServerConfigPath.
        /// </summary>
        private string m_EventLogFilePath;
        private const string m_AttributeName            = "Name";
        private const string m_AttributeLastLogTime     = "LastLogTime";
        private const string m_AttributeLogCountForTheDay = "LogCountForTheDay";
        private const string m_NodeEventLogInfo         = "EventLogInfo";
        private const string m_NodeLogContext           = "LogContext";
        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public LogUtility()
        {
            m_EventLogFilePath = Path.Combine(ServerConstants.ServerConfigPath, "CoreLogEventInfo.bin");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Method to set log time for a given context
        /// </summary>
        /// <param name="logContext">Log Context</param>
        public void SetLastLogTime(string logContext)
        {

            XmlDocument xmlDoc = new XmlDocument();

            try
            {
                XmlNode eventLogNode = null;
                // A missing file is started from scratch with an XML declaration and an empty
                // EventLogInfo root; nothing reaches disk until the final Save.
                if (!File.Exists(m_EventLogFilePath))
                {
                    xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "XML", "XML");
                    XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", Encoding.ASCII.EncodingName, null);
                    xmlDoc.AppendChild(xmldecl);
                    XmlNode rNode = xmlDoc.CreateNode(XmlNodeType.Element, m_NodeEventLogInfo, "");
                    eventLogNode = xmlDoc.AppendChild(rNode);
                }
                else
                {
                    xmlDoc.Load(m_EventLogFilePath);
                    // SelectSingleNode on the document returns the root only if it is named
                    // EventLogInfo; otherwise this is null, the lookup below throws into the
                    // catch, and the file is left as it was.
                    eventLogNode = xmlDoc.SelectSingleNode(m_NodeEventLogInfo);
                }

                // For context "Backup" this builds //LogContext[@Name='Backup']; the leading //
                // searches the whole document, not just the children of eventLogNode.
                string xpath = string.Format("//{0}[@{1}='{2}']", m_NodeLogContext, m_AttributeName, logContext);

                XmlNode logContextNode = eventLogNode.SelectSingleNode(xpath);
                if (logContextNode == null)
                {
                    XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, m_NodeLogContext, "");

                    XmlAttribute nameAttribute      = xmlDoc.CreateAttribute(m_AttributeName);
                    nameAttribute.Value = logContext;
                    newNode.Attributes.Append(nameAttribute);
                    
                    // LastLogTime starts empty, so the TryParse below fails for a new context and
                    // its count becomes 1 on the first call.
                    XmlAttribute lastLogTimeAttribute = xmlDoc.CreateAttribute(m_AttributeLastLogTime);
                    newNode.Attributes.Append(lastLogTimeAttribute);

                    XmlAttribute logCountAttribute = xmlDoc.CreateAttribute(m_AttributeLogCountForTheDay);
                    logCountAttribute.Value = "0";
                    newNode.Attributes.Append(logCountAttribute);

                    logContextNode = eventLogNode.AppendChild(newNode);
                }

                DateTime now = DateTime.Now;
                DateTime previousLogTime;
                // This comparison must run before LastLogTime is overwritten on the next line.
                // Both sides use local time and the current culture's format, as written by
                // now.ToString(). Example: a stored 23:50 yesterday and a now of 00:10 today have
                // different dates, so isSameDay is false.
                bool isSameDay = DateTime.TryParse(logContextNode.Attributes[m_AttributeLastLogTime].Value, out previousLogTime)
                                 && previousLogTime.Date == now.Date;
                logContextNode.Attributes[m_AttributeLastLogTime].Value = now.ToString();
                XmlAttribute logCountForTheDayAttribute = logContextNode.Attributes[m_AttributeLogCountForTheDay];

                // The count starts again from zero when the previous log time is not on today's
                // date.
                int logCountForTheDay = isSameDay ? int.Parse(logCountForTheDayAttribute.Value) : 0;

                // Example: a stored count of "3" on the same day becomes "4"; after a day change
                // it becomes "1". A non-numeric count makes int.Parse throw, and the save is
                // skipped.
                logCountForTheDayAttribute.Value = (logCountForTheDay + 1).ToString();

                // Reached only if every earlier step succeeded, so any failure leaves the file
                // untouched.
                xmlDoc.Save(m_EventLogFilePath);
            }
            catch (Exception exc)
            {
                // Failures are swallowed; callers get no signal beyond this trace line.
                Trace.WriteLine("Got exception in SetLogTime(). Details: " + exc.Message);
            }
        }

        /// <summary>
        /// Method to get the last log time for a given context
        /// </summary>
        /// <param name="logContext">Log Context</param>
        /// <returns>Last log time</returns>
        public DateTime GetLastLogTime(string logContext)
        {
            XmlDocument xmlDoc = new XmlDocument();

            // Returned unchanged when the file or the context element is absent.
            DateTime retValue = DateTime.MinValue;

            try
            {
                if (File.Exists(m_EventLogFilePath))
                {
                    xmlDoc.Load(m_EventLogFilePath);

                    XmlNode eventLogNode = xmlDoc.SelectSingleNode(m_NodeEventLogInfo);

                    string xpath = string.Format("//{0}[@{1}='{2}']", m_NodeLogContext, m_AttributeName, logContext);

                    XmlNode logContextNode = eventLogNode.SelectSingleNode(xpath);

                    if (logContextNode != null)
                    {
                        // Parses with the current culture, matching how SetLastLogTime wrote the
                        // value; a value that fails to parse lands in the catch and yields
                        // DateTime.MinValue.
                        retValue = DateTime.Parse(logContextNode.Attributes[m_AttributeLastLogTime].Value);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("Got exception in GetLogTime(). Details: " + exc.Message);
                retValue = DateTime.MinValue;
            }

            return retValue;
        }

        /// <summary>
        /// Method to get the last log time for a given context
        /// </summary>
        /// <param name="logContext">Log Context</param>
        /// <param name="logCountForTheDay">Logging count of log entries</param>
        /// <returns>Last log time</returns>
        public DateTime GetLastLogTime(string logContext, out int logCountForTheDay)
        {
            XmlDocument xmlDoc = new XmlDocument();

            // -1 marks the count as unknown; it stays -1 when the file is absent.
            logCountForTheDay = -1;

            DateTime retValue = DateTime.MinValue;

            try
            {
                if (File.Exists(m_EventLogFilePath))
                {
                    xmlDoc.Load(m_EventLogFilePath);

                    XmlNode eventLogNode = xmlDoc.SelectSingleNode(m_NodeEventLogInfo);

                    string xpath = string.Format("//{0}[@{1}='{2}']", m_NodeLogContext, m_AttributeName, logContext);

                    XmlNode logContextNode = eventLogNode.SelectSingleNode(xpath);

                    // A context not present in the file ends with DateTime.MinValue and a count of
                    // -1.
                    if (logContextNode != null)
                    {
                        retValue = DateTime.Parse(logContextNode.Attributes[m_AttributeLastLogTime].Value);
                    }

                    XmlAttribute logCountAttribute = logContextNode.Attributes[m_AttributeLogCountForTheDay];
                    if(logCountAttribute != null)
                    {
                        // This is the count as stored; it is not reset here when the stored time
                        // falls on an earlier day.
                        logCountForTheDay = int.Parse(logCountAttribute.Value);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("Got exception in GetLogTime(). Details: " + exc.Message);
                retValue        = DateTime.MinValue;
                logCountForTheDay = -1;
            }

            return retValue;
        }
        #endregion
    }
}
