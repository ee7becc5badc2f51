/*
 * Holds the settings pushed to an agent (server name, SOAP ports, reporting and heartbeat periods,
 * wake-on-LAN relay flag, server certificate data and password settings) and converts them to and
 * from an XML product-config document. ToXml writes one Feature element per group under a single
 * Product element, and FromXml reads the same paths back into the fields through GetTextValue.
 * Nullable fields mean "not set": ToXml leaves their element out, and FromXml decides per field
 * whether a missing element clears it, keeps the old value or becomes a default. The static
 * GetSaltedHashFromPlainTextPassword turns a password into the form chosen by
 * PasswordHashingAlgorithm.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using Obvilix.Console.SDK;
using Obvilix.Core.WakeOnLan;
using System.Security.Cryptography;


namespace Obvilix.Console.Common
{
    [Serializable]
    public class AgentConfig
    {
        /// <summary>
        /// Written by ToXml as the Product id attribute; FromXml does not read it back.
        /// </summary>
        private ProductId m_productId;
        /// <summary>
        /// Version text as a string; null means no Version element was read, which ProductVersion
        /// turns into 0.0.0.0.0.
        /// </summary>
        private string m_propProductVer;

        private string m_serverMachineName;
        /// <summary>
        /// Port numbers are kept as strings, so FromXml stores whatever text the element holds
        /// without checking that it is numeric.
        /// </summary>
        private string m_soapPortNo;
        private string m_soapWksPortNo;

        private string m_agentPassword;
        /// <summary>
        /// Only carried over by the copy constructor; neither ToXml nor FromXml writes or reads it.
        /// </summary>
        private string m_agentPasswordSignature;
        private bool? m_agentPasswordEnabled;

        /// <summary>
        /// A null value in these nullable fields means "not set", and ToXml then leaves the
        /// matching element out.
        /// </summary>
        private uint? m_HeartbeatPeriodMins;
        private uint? m_ReportingPeriodSec;

        private bool? m_bActAsWolRelay;

        private bool? m_bOverrideErrors;

        private string m_b64ServerPublicCertificate;
        private string m_ServerPublicCertificateName;
        private string m_ServerPublicCertificateThumbprint;

        public ProductId ProductId
        {
            get
            {
                return m_productId;
            }
            set
            {
                m_productId = value;
            }
        }

        /// <summary>
        /// Built fresh on each read from the stored text, so changes made by FromXml show up at
        /// once.
        /// </summary>
        public VersionNumber ProductVersion
        {
            get
            {
                if (null == m_propProductVer)
                {
                    return new VersionNumber( 0, 0, 0, 0, 0 );
                }
                else
                {
                    return new VersionNumber( m_propProductVer );
                }
            }
        }

        public string ServerMachineName
        {
            get
            {
                return m_serverMachineName;
            }
            set
            {
                m_serverMachineName = value;
            }
        }

        public string SoapPortNo
        {
            get
            {
                return m_soapPortNo;
            }
            set
            {
                m_soapPortNo = value;
            }
        }

        public string SoapWksPortNo
        {
            get
            {
                return m_soapWksPortNo;
            }
            set
            {
                m_soapWksPortNo = value;
            }
        }

        public uint? ReportingPeriodSeconds
        {
            get
            {
                return m_ReportingPeriodSec;
            }
            set
            {
                m_ReportingPeriodSec = value;
            }
        }

        public  uint? HeartbeatPeriodMins
        {
            get
            {
                return m_HeartbeatPeriodMins;
            }
            set
            {
                m_HeartbeatPeriodMins = value;
            }
        }

        public bool? ActAsWolRelay
        {
            get
            {
                return m_bActAsWolRelay;
            }
            set
            {
                m_bActAsWolRelay = value;
            }
        }

        public bool? OverrideErrors
        {
            get
            {
                return m_bOverrideErrors;
            }
            set
            {
                m_bOverrideErrors = value;
            }
        }

        /// <summary>
        /// Holds the certificate text as given; ToXml and FromXml pass it through unchanged.
        /// </summary>
        public string ServerPublicCertificateForTransport_Optional
        {
            get
            {
                return m_b64ServerPublicCertificate;
            }
            set
            {
                m_b64ServerPublicCertificate = value;
            }
        }

        public string ServerCertificateName
        {
            get
            {
                return m_ServerPublicCertificateName;
            }
            set
            {
                m_ServerPublicCertificateName = value;
            }
        }

        public string ServerCertificateThumbprint
        {
            get
            {
                return m_ServerPublicCertificateThumbprint;
            }
            set
            {
                m_ServerPublicCertificateThumbprint = value;
            }
        }

        public string AgentPassword
        {
            get
            {
                return m_agentPassword;
            }
            set
            {
                m_agentPassword = value;
            }
        }

        public string AgentPasswordSignature
        {
            get
            {
                return m_agentPasswordSignature;
            }
            set
            {
                m_agentPasswordSignature = value;
            }
        }

        public bool? AgentPasswordEnabled
        {
            get
            {
                return m_agentPasswordEnabled;
            }
            set
            {
                m_agentPasswordEnabled = value;
            }
        }

        /// <summary>
        /// Set by the field initializer on every construction path, including the copy constructor,
        /// which does not copy it.
        /// </summary>
        Tracing m_tracer = new Tracing( "CoreConsole", "ConsoleCommon" );

        /// <summary>
        /// Both ports are stored as decimal text, for example 8080 becomes "8080". The version
        /// comes from the assembly that holds this class, not from the agent.
        /// </summary>
        public AgentConfig( int workstationPort, int eventReceiverPort)
        {
            m_productId = null;

            m_propProductVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            m_serverMachineName = null;

            m_soapPortNo = eventReceiverPort.ToString();
            m_soapWksPortNo = workstationPort.ToString();

            // Empty rather than null, so ToXml still writes an empty Password element for a fresh
            // config.
            m_agentPassword = String.Empty;           
            m_agentPasswordEnabled = null;

            m_ReportingPeriodSec = null;
            m_HeartbeatPeriodMins = null;

            m_bActAsWolRelay = null;

            m_bOverrideErrors = null;
        }

        /// <summary>
        /// Copies every field except the tracer; the string fields are immutable, so sharing them
        /// with the source is harmless.
        /// </summary>
        public AgentConfig(AgentConfig src)
        {
            m_productId = src.m_productId;

            m_propProductVer = src.m_propProductVer;

            m_serverMachineName = src.m_serverMachineName;


            m_soapPortNo = src.m_soapPortNo;
            m_soapWksPortNo = src.m_soapWksPortNo;

            m_agentPassword = src.m_agentPassword;
            m_agentPasswordSignature = src.m_agentPasswordSignature;

            m_agentPasswordEnabled = src.m_agentPasswordEnabled;

            m_b64ServerPublicCertificate = src.m_b64ServerPublicCertificate;
            m_ServerPublicCertificateName = src.m_ServerPublicCertificateName;
            m_ServerPublicCertificateThumbprint = src.m_ServerPublicCertificateThumbprint;

            m_ReportingPeriodSec = src.m_ReportingPeriodSec;
            m_HeartbeatPeriodMins = src.m_HeartbeatPeriodMins;

            m_bActAsWolRelay = src.m_bActAsWolRelay;

            m_bOverrideErrors = src.m_bOverrideErrors;
        }

        /// <summary>
        /// Builds the document in memory and returns it as a string;
        /// bUseSpecialFirstInstallAttribute replaces the OverrideErrors value with
        /// forceSet="install" on the EventReporting feature.
        /// </summary>
        public string ToXml(bool bUseSpecialFirstInstallAttribute)
        {
            XmlWriterSettings xwSettings = new XmlWriterSettings();
            xwSettings.Encoding = Encoding.UTF8;
            xwSettings.Indent = true;
            xwSettings.IndentChars = "   ";

            // StringWriterWithEncoding is given UTF-8 to match the UTF-8 encoding set in
            // xwSettings above.
            StringWriterWithEncoding sw = new StringWriterWithEncoding(Encoding.UTF8);
            XmlWriter xw = XmlWriter.Create(sw, xwSettings);

            xw.WriteStartDocument();
            xw.WriteStartElement("ObvilixProductConfig");
            xw.WriteAttributeString("docVer", "1.0");

            xw.WriteStartElement("Product");
            // No null check is made here, so m_productId must be set before calling this method.
            xw.WriteAttributeString("id", m_productId.ToString());


            xw.WriteStartElement("Feature");
            xw.WriteAttributeString("id", "Properties");

            // A version that is only whitespace is treated like a missing one, so no Version
            // element is written.
            if (null != m_propProductVer && m_propProductVer.Trim() != string.Empty)
            {
                xw.WriteStartElement("Version");
                xw.WriteValue(m_propProductVer);
                xw.WriteEndElement(); // Version
            }

            xw.WriteEndElement(); // Feature (Properties)
            

            xw.WriteStartElement("Feature");
            xw.WriteAttributeString("id", "EventReporting");

            // On first install forceSet is always "install"; otherwise it is written only when
            // OverrideErrors has a value, giving "true" or "false".
            if (bUseSpecialFirstInstallAttribute)
            {
                xw.WriteAttributeString("forceSet", "install");
            }
            else
            {
                if (OverrideErrors.HasValue)
                {
                    xw.WriteAttributeString("forceSet", OverrideErrors.Value ? "true" : "false");
                }
            }

			if (m_ReportingPeriodSec.HasValue)
			{
				xw.WriteStartElement("ReportPeriodSeconds");
				// A nullable uint turns into plain decimal text, for example 30 becomes "30".
				xw.WriteValue(m_ReportingPeriodSec.ToString());

				xw.WriteEndElement(); // ReportPeriodSeconds
			}
	
			if (m_HeartbeatPeriodMins.HasValue)
			{
				xw.WriteStartElement("HeartbeatPeriodMinutes");
				xw.WriteValue(m_HeartbeatPeriodMins.ToString());

				xw.WriteEndElement(); // HeartbeatPeriodMinutes
			}

            xw.WriteEndElement(); // Feature (EventReporting)


            xw.WriteStartElement("Feature");
            xw.WriteAttributeString("id", "MiscConfig");

            if (m_bActAsWolRelay.HasValue)
            {
                xw.WriteStartElement("WolRelay");
                // Booleans are written as "1" or "0"; FromXml reads back anything other than "0"
                // as true.
                xw.WriteValue(m_bActAsWolRelay.Value ? "1" : "0");
                xw.WriteEndElement(); // WolRelay
            }

            xw.WriteEndElement(); // Feature (MiscConfig)


            xw.WriteStartElement("Feature");
            xw.WriteAttributeString("id", "SoapEventReporting");
            if (null != m_serverMachineName)
            {
                xw.WriteStartElement("SoapServerName");
                xw.WriteValue(m_serverMachineName);
                xw.WriteEndElement(); // SoapServerName
            }

            if (null != m_soapPortNo)
            {
                xw.WriteStartElement("SoapServerPortNo");
                xw.WriteValue(m_soapPortNo);
                xw.WriteEndElement(); // SoapServerPortNo
            }

            if (null != m_soapWksPortNo)
            {
                xw.WriteStartElement("SoapWksPortNo");
                xw.WriteValue(m_soapWksPortNo);
                xw.WriteEndElement(); // SoapWksPortNo
            }

            xw.WriteEndElement(); // Feature (SoapEventReporting)


           xw.WriteStartElement("Feature");
            xw.WriteAttributeString("id", "Encryption");

            if (null != m_b64ServerPublicCertificate)
            {
                xw.WriteStartElement("ServerPublicCertificate");
                xw.WriteValue(m_b64ServerPublicCertificate);
                xw.WriteEndElement(); // ServerPublicCertificate
            }

            if (null != m_ServerPublicCertificateName)
            {
                xw.WriteStartElement("ServerCertificateName");
                xw.WriteValue(m_ServerPublicCertificateName);
                xw.WriteEndElement(); // ServerCertificateName
            }

            if (null != m_ServerPublicCertificateThumbprint)
            {
                xw.WriteStartElement("ServerCertificateThumbprint");
                xw.WriteValue(m_ServerPublicCertificateThumbprint);
                xw.WriteEndElement(); // ServerCertificateThumbprint
            }

            xw.WriteEndElement(); // Feature (Encryption)


            xw.WriteStartElement("Feature");
            xw.WriteAttributeString("id", "Security");

            if (m_agentPasswordEnabled.HasValue)
            {
                xw.WriteStartElement("PasswordEnabled");
                xw.WriteValue(m_agentPasswordEnabled.Value ? "1" : "0");
                xw.WriteEndElement(); // PasswordEnabled
            }

            // Empty text still produces the element, so only a null password leaves it out.
            if (null != m_agentPassword) {
                xw.WriteStartElement("Password");
                xw.WriteValue(m_agentPassword);
                xw.WriteEndElement(); // Password
            };

            xw.WriteEndElement(); // Feature (Security)

            xw.WriteEndElement(); // Product
            xw.WriteEndElement(); // ObvilixProductConfig

            xw.WriteEndDocument();
            // Close flushes the writer's buffer into sw, so this call must come before
            // sw.ToString() or the result could be cut short.
            xw.Close();

            return sw.ToString();
        }

        /// <summary>
        /// Returns false, with a trace entry, if the text does not parse or a period value fails
        /// uint.Parse. Fields are set one by one, so any fields assigned before the failure keep
        /// their new values and the rest keep their old ones.
        /// </summary>
        public bool FromXml(string xmlConfigString)
        {
            bool bSuccess = true;

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlConfigString);

                // The Product id is taken from the constant in lower case, not from m_productId,
                // and XPath matching is case sensitive, so the document must use exactly that
                // lower-case id.
                string strProductId = ObvilixCoreConstants.CoreLoadinProductId.ToString().ToLower(); // handle "CoreAdvanced" vs "coreadvanced"
                string strXPath = string.Format("//ObvilixProductConfig[@docVer='1.0']/Product[@id='{0}']/", strProductId);


                string strXPathProperties = strXPath + "/Feature[@id='Properties']/";
                string strXPathEventReporting = strXPath + "/Feature[@id='EventReporting']/";
                string strXPathMisc = strXPath + "/Feature[@id='MiscConfig']/";
                string strXPathSoap = strXPath + "/Feature[@id='SoapEventReporting']/";
                string strXPathEncryption = strXPath + "/Feature[@id='Encryption']/";
                string strXPathSecurity = strXPath + "/Feature[@id='Security']/";


                // A missing Version element clears the stored version, so ProductVersion then
                // reports 0.0.0.0.0.
                XmlNode version = xmlDoc.SelectSingleNode(strXPathProperties + "Version");
                if (null != version)
                {
                    m_propProductVer = GetTextValue(version);
                }
                else
                {
                    m_propProductVer = null;
                }
                
                XmlNode reportPeriodSeconds = xmlDoc.SelectSingleNode(strXPathEventReporting + "ReportPeriodSeconds");
                string strReportPeriod = GetTextValue(reportPeriodSeconds);
                // Missing or empty text gives null; any other text must parse, or uint.Parse
                // throws and the method returns false.
                ReportingPeriodSeconds = string.IsNullOrEmpty(strReportPeriod) ? (uint?)null : uint.Parse(strReportPeriod);

                XmlNode heartbeatPeriodMinute = xmlDoc.SelectSingleNode(strXPathEventReporting + "HeartbeatPeriodMinutes");
                // Unlike the reporting period, a missing element keeps the previous value, and
                // text that does not parse becomes 0 instead of failing: "abc" sets
                // HeartbeatPeriodMins to 0.
                if (null != heartbeatPeriodMinute)
                {
                    string strNodeValue = GetTextValue(heartbeatPeriodMinute);
                    if (false == string.IsNullOrEmpty(strNodeValue))
                    {
                        uint heartBeatPeriodMinsParsed = 0;
                        uint.TryParse(strNodeValue, out heartBeatPeriodMinsParsed);
                        HeartbeatPeriodMins = heartBeatPeriodMinsParsed;
                    }
                }

                XmlNode wolRelay = xmlDoc.SelectSingleNode(strXPathMisc + "WolRelay");
                // Any value other than "0", including a missing element, sets the relay flag to
                // true.
                ActAsWolRelay = ("0" == GetTextValue(wolRelay)) ? false : true;

                XmlNode soapServerName = xmlDoc.SelectSingleNode(strXPathSoap + "SoapServerName");
                // These fields are always overwritten, so a missing element resets the value to
                // null.
                ServerMachineName = GetTextValue(soapServerName); // ok if the value is null, string will be updated

                XmlNode soapServerPortNo = xmlDoc.SelectSingleNode(strXPathSoap + "SoapServerPortNo");
                SoapPortNo = GetTextValue(soapServerPortNo);

                XmlNode soapWksPortNo = xmlDoc.SelectSingleNode(strXPathSoap + "SoapWksPortNo");
                SoapWksPortNo = GetTextValue(soapWksPortNo);

                XmlNode serverPublicCertificate = xmlDoc.SelectSingleNode(strXPathEncryption + "ServerPublicCertificate");
                if (null != serverPublicCertificate)
                {
                    ServerPublicCertificateForTransport_Optional = GetTextValue(serverPublicCertificate);
                }
                else
                {
                    ServerPublicCertificateForTransport_Optional = null;
                }

                XmlNode serverCertName = xmlDoc.SelectSingleNode(strXPathEncryption + "ServerCertificateName");
                ServerCertificateName = GetTextValue(serverCertName);

                XmlNode serverCertThumbprint = xmlDoc.SelectSingleNode(strXPathEncryption + "ServerCertificateThumbprint");
                ServerCertificateThumbprint = GetTextValue(serverCertThumbprint);

                XmlNode passwordEnabled = xmlDoc.SelectSingleNode(strXPathSecurity + "PasswordEnabled");
                // A missing or empty element keeps the previous setting; any text other than "0"
                // means enabled.
                if (null != passwordEnabled)
                {
                    string strNodeValue = GetTextValue(passwordEnabled);
                    if (false == string.IsNullOrEmpty(strNodeValue))
                    {
                        AgentPasswordEnabled = ("0" == strNodeValue) ? false : true;
                    }
                }

                XmlNode password = xmlDoc.SelectSingleNode(strXPathSecurity + "Password");
                // A missing element keeps the previous password, but an empty element makes
                // GetTextValue return null, so the password becomes null.
                if (null != password)
                {
                    AgentPassword = GetTextValue(password);
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error( "Got exception in AgentConfig.FromXml()", ex);
                bSuccess = false;
            }

            return bSuccess;
        }

       
        /// <summary>
        /// Returns text only when the node has exactly one child and it is text or CDATA. For
        /// example, &lt;A&gt;x&lt;/A&gt; gives "x", while &lt;A/&gt; or
        /// &lt;A&gt;x&lt;!--c--&gt;&lt;/A&gt; give null with a trace message. A null node gives
        /// null with no trace.
        /// </summary>
        private string GetTextValue(XmlNode node)
        {
            string textValue = null;
            if (null == node)
            {
                return textValue;
            }
            if (node.HasChildNodes && node.ChildNodes.Count == 1)
            {
                XmlNode childNode = node.FirstChild;
                if (childNode.NodeType == XmlNodeType.Text || childNode.NodeType == XmlNodeType.CDATA)
                {
                    textValue = childNode.Value;
                }
                else
                {
                    m_tracer.Trace(string.Format("Could not GetTextValue for node '{0}' because its child is not a valid type. Child is {1}, but must be text or CDATA.",node.Name,node.NodeType.ToString()));
                }
            }
            else
            {
                m_tracer.Trace(string.Format("Could not GetTextValue for node '{0}' because it does not have a single child node. (InnerText = {1})", node.Name, node.InnerText));
            }
            return textValue;
        }

        /// <summary>
        /// The numeric values pick the form used by GetSaltedHashFromPlainTextPassword; any other
        /// value makes it throw NotSupportedException.
        /// </summary>
        public enum PasswordHashingAlgorithm
        {
            PlainText       = 0,
            SHA1            = 1,
        }
                
        /// <summary>
        /// Put in front of the password only when SHA1 is chosen; the plain text form never
        /// includes it.
        /// </summary>
        public static readonly string g_PasswordSalt_1   = "PASSWORD_SALT_PLACEHOLDER";

        /// <summary>
        /// Given a plaintext password will return its salted SHA1 hash, or the password itself
        /// when the chosen algorithm is PlainText.
        /// </summary>
        /// <param name="plainTextPassword"></param>
        /// <returns>Hex string in US culture, lower case a-f</returns>
        public static string GetSaltedHashFromPlainTextPassword(string plainTextPassword, PasswordHashingAlgorithm hashToUse)
        {
            // The result is either the password unchanged or 40 lower-case hex characters: SHA1
            // gives 20 bytes, and each byte becomes two characters.
            string result;
            Tracing tlog = new Tracing("CoreConsole", "ConsoleCommon");

            tlog.Trace("GetSaltedGashFromPlainTextPassword called");

            // A null password is rejected before any algorithm check, so even PlainText throws
            // ArgumentNullException.
            if (null == plainTextPassword)
            {
                tlog.Trace("In GetSaltedGashFromPlainTextPassword(): 'plainTextPassword' is null but should not be" );
                throw new ArgumentNullException("GetHashFromPlainTextPassword(): argument 'plainTextPassword' cannot be null");
            }

            string result_concatenatedWithSalt;

            if (PasswordHashingAlgorithm.PlainText == hashToUse)
            {
                tlog.Trace("In GetSaltedGashFromPlainTextPassword(): Plaintext password chosen; no salt needed & salt needs to stay secret");
                result_concatenatedWithSalt = plainTextPassword; // No salt value needed in plain text
            }
            else
            {
                tlog.Trace("In GetSaltedGashFromPlainTextPassword(): adding salt value");
                // The salt goes before the password, and the combined string is hashed as UTF-8
                // bytes, so a different order or encoding gives a different hash.
                result_concatenatedWithSalt = AgentConfig.g_PasswordSalt_1 + plainTextPassword;
            }

            tlog.Trace("GetSaltedGashFromPlainTextPassword(): Creating the password hash");
            
            byte[] hashedPwdAsByteArr = null;

            // Numbers cast to the enum that are not defined, such as 2, reach the default branch
            // and throw before anything is returned.
            switch (hashToUse)

            {
                case AgentConfig.PasswordHashingAlgorithm.PlainText:
                    tlog.Trace("GetSaltedGashFromPlainTextPassword():  Chosen password hashing algorithm is 'PlainText'. No need to hash, so nothing to do.");
                    break;
                case AgentConfig.PasswordHashingAlgorithm.SHA1:
                    tlog.Trace("GetSaltedGashFromPlainTextPassword(): Chosen password hashing algorithm is 'SHA1'. Creating SHA1 hash.");
                    SHA1 sha1 = SHA1.Create();
                    hashedPwdAsByteArr = sha1.ComputeHash(Encoding.UTF8.GetBytes(result_concatenatedWithSalt));
                    break;
                default:
                    tlog.Trace("GetSaltedGashFromPlainTextPassword():  Error: Unhandled password hashing algorithm encountered. " );
                    string name_of_hash_algorithm = Enum.GetName(typeof(AgentConfig.PasswordHashingAlgorithm), hashToUse);
                    throw new System.NotSupportedException("the PasswordHashingAlgorithm '" + name_of_hash_algorithm + "'is not supported");
            }

            if (PasswordHashingAlgorithm.PlainText == hashToUse) // no need for conversion from byte array to string, we're done already
            {
                tlog.Trace("GetSaltedGashFromPlainTextPassword(): Using plaintext password: in == out");
                result = plainTextPassword;
            }
            else
            {
                // Only SHA1 reaches this branch, and it always fills the array, so this guard is
                // for any new enum value that is added to the switch without computing a hash.
                if (hashedPwdAsByteArr == null)
                {
                    throw new System.InvalidOperationException("'hashedPwdAsByteArr' should not be null after getting the hash when the hashing algorithm is not plain text. ");
                }

                tlog.Trace("GetSaltedGashFromPlainTextPassword(): Using Hashed password: Converting hash bytes to string");
                StringBuilder hex_chars = new StringBuilder();

                foreach (byte b in hashedPwdAsByteArr)
                {
                    // We must add each of these two-char strings, as turning the entire array into a
                    // string (by calling .ToString() directly on the array) results in different hashes:
                    // The result will be the fully qualified name of the class (which apparently is always the same, so we get the same hash always)
                    string current_two_hex_chars = b.ToString("x2");
                    // "x2" pads to two lower-case digits, for example byte 10 becomes "0a" and 255
                    // becomes "ff", so every byte adds exactly two characters.
                    hex_chars.Append(current_two_hex_chars);
                }

                result = hex_chars.ToString();
            }

            tlog.Trace("GetSaltedGashFromPlainTextPassword(): Done. Returning the password hash (or plaintext)");
            return result;

        }
    }
}
