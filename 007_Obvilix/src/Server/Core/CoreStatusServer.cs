/*
 * Serves the core server's status over WCF, both as a CoreStatus object and as an HTML page.
 * Retrieve builds a fresh snapshot on every call. It reads host, database, certificate and service
 * settings from the ServerConfig singleton, and takes loadin entries from the delegate passed to
 * the constructor. WebStatus calls GetHtmlStatus, which takes that same snapshot, serializes it to
 * XML, indents and escapes it, and wraps it in a minimal HTML page. Online and CurrentTaskStatus
 * are the only state kept here; they are public settable properties copied into each snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using System.Runtime.Serialization;
using System.ServiceModel.Web;
using System.ServiceModel;

namespace Obvilix.Server.Core
{
    /// <summary>
    /// A single instance handles every request and calls may run in parallel, so nothing in this
    /// class can assume one caller at a time.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CoreStatusServer : ICoreStatusContract
    {
        /// <summary>
        /// Supplies the loadin list; it is invoked on each Retrieve call rather than read once, so
        /// each snapshot shows the list as it is at call time.
        /// </summary>
        private Func<IEnumerable<LoadinInfo>> GetLoadinInfo { get; set; }
        private Tracing m_tracer { get; set; }
        public bool Online { get; set; }
        public ECurrentTaskStatus CurrentTaskStatus { get; set; }

        public CoreStatusServer(Func<IEnumerable<LoadinInfo>> getLoadinInfo)
        {
            m_tracer = new Tracing("CoreServer", "CoreStatusServer");
            GetLoadinInfo = getLoadinInfo;
            // Starts offline and idle; until Online is set true, Retrieve reports IsOnline false
            // even when the server is configured.
            Online = false;
            CurrentTaskStatus = ECurrentTaskStatus.Idle;
        }

        public Stream WebStatus()
        {
            // Encoding.ASCII turns any non-ASCII character in the page into a question mark.
            var byteArray = Encoding.ASCII.GetBytes(GetHtmlStatus());
            // Sets the content type on the current web response so a browser renders the returned
            // stream as a page.
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
            return new MemoryStream(byteArray);
        }

        public CoreStatus Retrieve()
        {
            var info = new CoreStatus();
            info.HostName = ServerConfig.Instance.DataStore.HostName;
            info.IsServerConfigured = ServerConfig.Instance.Configured;
            // The server counts as online only when it is both configured and Online is true.
            info.IsOnline = ServerConfig.Instance.Configured && Online;
            info.CurrentTaskStatus = CurrentTaskStatus;
            info.ServerId = ServerConfig.Instance.ServerId;
            // The version comes from the assembly that declares the runtime type of this instance.
            info.Version = new VersionNumber(GetType().Assembly.GetName().Version);
            info.MinimumConsoleVersion =
                new VersionNumber(ServerConstants.MinimumConsoleVersion);
            info.SqlServerStatus = ServerConfig.Instance.DataStore.ServerStatus;
            info.IsDatabaseConnectionConfigured = ServerConfig.Instance.DataStore.Configured;
            info.EnterpriceDatabaseStatus =
                ServerConfig.Instance.DataStore.EnterpriseDatabaseStatus;
            info.ReportingDatabaseStatus = ServerConfig.Instance.DataStore.ReportingDatabaseStatus;
            info.MembershipDatabaseStatus =
                ServerConfig.Instance.DataStore.MembershipDatabaseStatus;
            info.CoreDatabaseVersion = ServerConfig.Instance.DataStore.CoreDatabaseVersion;

            info.Loadins = new List<LoadinDescription>();
            // The delegate runs once per call, and each entry it yields is added to Loadins as a
            // LoadinDescription.
            var loadins = GetLoadinInfo();
            foreach (LoadinInfo loadin in loadins)
            {
                info.Loadins.Add(loadin);
            }

            info.CertificateName = ServerConfig.Instance.DefaultCertificate.CertificateName;
            info.CertificateThumbprint =
                ServerConfig.Instance.DefaultCertificate.CertificateThumbprint;
            info.ServicePortNo = ServerConfig.Instance.ServicePortNumber;
            // True unless the connected user count exactly equals the configured session maximum;
            // with a maximum of 10, 10 connected users give false and 9 give true.
            info.IsServerAvailable =
                ServerConfig.Instance.ServiceConfig.MaxConcurrentSessions !=
                ServerConfig.Instance.ConnectedUsers.Count();
            info.MaxBufferSize = ServerConfig.Instance.ServiceConfig.MaxBufferSize;
            info.MaxBufferPoolSize = ServerConfig.Instance.ServiceConfig.MaxBufferPoolSize;
            info.MaxReceivedMessageSize = ServerConfig.Instance.ServiceConfig.MaxReceivedMessageSize;
            info.SendTimeout = ServerConfig.Instance.ServiceConfig.SendTimeout;
            info.ReceiveTimeout = ServerConfig.Instance.ServiceConfig.ReceiveTimeout;
            info.IncludeExceptionDetailsInFaults =
                ServerConfig.Instance.ServiceConfig.IncludeExceptionDetailsInFaults;
            info.MaxItemsInObjectGraph = ServerConfig.Instance.ServiceConfig.MaxItemsInObjectGraph;
            info.XmlQuotas = ServerConfig.Instance.ServiceConfig.ReaderQuotas;
            return info;
        }

        private string GetHtmlStatus()
        {
            var coreInfo = Retrieve();
            // LoadinInfo is passed as a known type so the serializer can write entries of that
            // type held in the Loadins list.
            var serializer = new DataContractSerializer(typeof(CoreStatus),
                new List<Type> {typeof(LoadinInfo)});
            string xml = "";
            using (var memoryStream = new MemoryStream())
            using (var writer = XmlDictionaryWriter.CreateTextWriter(memoryStream))
            {
                serializer.WriteObject(writer, coreInfo);
                // Flushing pushes the buffered XML into the memory stream, and resetting Position
                // to zero makes the reader start at the beginning; without both steps the string
                // would come out empty or cut short.
                writer.Flush();
                memoryStream.Flush();
                memoryStream.Position = 0;
                using (var streamReader = new StreamReader(memoryStream))
                {
                    xml = streamReader.ReadToEnd();
                }
            }

            var xmlString = "";
            using (var stringWriter = new StringWriter())
            {
                // The compact serializer output is loaded into an XmlDocument so that
                // XmlTextWriter can write it again indented, one tab per nesting level.
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml);
                var xmlReader = new XmlNodeReader(xmlDoc);
                var xmlTextWriter = new XmlTextWriter(stringWriter)
                {
                    Formatting = Formatting.Indented,
                    Indentation = 1,
                    IndentChar = '\t'
                };
                xmlTextWriter.WriteNode(xmlReader, true);
                xmlString = stringWriter.ToString();
            }

            // Escaping turns markup characters into entities so the XML shows as text; line breaks
            // and tabs are then replaced so the indentation survives in HTML, where whitespace
            // would otherwise collapse.
            var encodedXml =
                SecurityElement.Escape(xmlString).Replace("\r\n", "<br>").Replace("\t",
                    "&nbsp&nbsp&nbsp&nbsp&nbsp&nbsp");

            var text = String.Format(
                "" + "<html>" + "<head><title>Core Server Status</title></head>" + "<body>" +
                "<h1>Obvilix Core Server</h1>" + "{0}" + "</body>" + "</html>", encodedXml);
            return text;
        }

        /// <summary>
        /// Builds one table row per loadin holding its display name and version, each row on its
        /// own line.
        /// </summary>
        private string GenerateLoadinString(List<LoadinDescription> loadins)
        {
            var sb = new StringBuilder();
            foreach (var loadin in loadins)
            {
                sb.AppendLine(String.Format("<tr><td>{0}</td><td>{1}</td></tr>", loadin.DisplayName,
                    loadin.Version));
            }
            return sb.ToString();
        }
    }
}
