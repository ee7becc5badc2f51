using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

using Obvilix.Console.Common;

namespace Obvilix.CoreWorkstation.Hosting
{
    /// <summary>
    /// Defines allows the dispatch service to modify the XmlReader quotas
    /// from Whiskey's default.
    /// </summary>
    /// <remarks>
    /// The settings are needed to control how much of the message XmlSerializer will
    /// go through before throwing an exception stating it had reached a limit on the
    /// message. The boundary can be reached on some of the reporting services (inventory grab)
    /// </remarks>
    public class XmlQuotas : XmlSerializerBase
    {
        [DataMember]
        public int MaxArrayLength
        {
            get;
            set;
        }

        [DataMember]
        public int MaxBytesPerRead
        {
            get;
            set;
        }

        [DataMember]
        public int MaxDepth
        {
            get;
            set;
        }

        [DataMember]
        public int MaxNameTableCharCount
        {
            get;
            set;
        }

        [DataMember]
        public int MaxStringContentLength
        {
            get;
            set;
        }

        public XmlQuotas()
        {
            // Starts from the framework's default reader quotas so that only the string length
            // limit departs from them.
            XmlDictionaryReaderQuotas defaultQuotas = new XmlDictionaryReaderQuotas();
            this.MaxArrayLength = defaultQuotas.MaxArrayLength;
            this.MaxBytesPerRead = defaultQuotas.MaxBytesPerRead;
            this.MaxDepth = defaultQuotas.MaxDepth;
            this.MaxNameTableCharCount = defaultQuotas.MaxNameTableCharCount;
            // 52428800 is 50 * 1024 * 1024 bytes. Large reports can hit the default string content
            // limit, which is why this one is raised.
            this.MaxStringContentLength = 52428800; // 50 MB;
        }

        /// <summary>
        /// Returns a fresh quotas object each call, so changing the result does not alter these
        /// settings.
        /// </summary>
        public XmlDictionaryReaderQuotas ToDictionaryQuotas()
        {
            return new XmlDictionaryReaderQuotas()
            {
                MaxArrayLength = this.MaxArrayLength,
                MaxBytesPerRead = this.MaxBytesPerRead,
                MaxDepth = this.MaxDepth,
                MaxNameTableCharCount = this.MaxNameTableCharCount,
                MaxStringContentLength = this.MaxStringContentLength
            };
        }
    }
}
