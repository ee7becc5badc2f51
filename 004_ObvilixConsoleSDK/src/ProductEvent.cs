using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Management;
using System.Runtime.Serialization;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Descriptor for the event object.
    /// </summary>
    [Serializable]
    public class ProductEvent
    {
        /// <summary>
        /// Initialize the Tracer property with the appropriate ModuleName and ClassName.
        /// </summary>
        [field: NonSerialized]
        private Tracing Tracer
        {
            get;
            set;
        }

        /// <summary>
        /// Product event Id. 
        /// </summary>
        protected ProductEventId        m_eventId;

        /// <summary>
        /// Event timestamp. 
        /// </summary>
        protected DateTime              m_logTime;

        /// <summary>
        /// Event sequence number of a product relative to the product's last request.
        /// </summary>
        protected int                   m_productSequenceNumber;

        /// <summary>
        /// Event XML_data. 
        /// </summary>
        [NonSerialized]
        protected XmlDocument           m_xmlData;

        public ProductEventId EventId    
        {
            get
            {
                return m_eventId;
            }
            set
            {
                m_eventId = value;
            }
        } // public ProductEventId EventId    

        public DateTime LogTime          
        {
            get
            {
                return m_logTime;
            }
            set
            {
                m_logTime = value;
            }
        } // public DateTime LogTime

        public int ProductSequenceNumber          
        {
            get
            {
                return m_productSequenceNumber;
            }
            set
            {
                m_productSequenceNumber = value;
            }
        } // public int ProductSequenceNumber

        /// <summary>
        ///  Holds pointer to the XML data (if any) sent in an event. 
        ///  Can be NULL if there is no associated XML_data with the event.
        /// </summary>
        private string m_xmlString;
        /// <summary>
        /// The first read after construction from a string parses it once and drops the string, so
        /// later reads return the cached document; an unparseable string is traced and yields an
        /// empty document rather than null.
        /// </summary>
        public XmlDocument XmlData           
        {
            get
            {
                if (m_xmlString != null)
                {
                    SetXmlData(m_xmlString);
                    m_xmlString = null;
                }
                return m_xmlData;
            }
            set
            {
                m_xmlData = value;
            }
        } // public XmlDocument XmlData

        #region Constructors/Destructors
        /// <summary>
        /// Default constructor. 
        /// </summary>
        public ProductEvent()
        { }

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="eventId"></param>
        /// <param name="timestampDmtfStr"></param>
        public ProductEvent( ProductId productId, 
                             int eventId,
                             string timestampDmtfStr
                           )
        {
            m_eventId = new ProductEventId(productId, eventId);
            // The timestamp must be a DMTF date-time string; a malformed one throws from the
            // converter and no event is built.
            m_logTime = ManagementDateTimeConverter.ToDateTime(timestampDmtfStr);
            m_xmlData = null;
        } // public ProductEvent( ProductId productId,
          //                       int eventId,
          //                       string timestampDmtfStr
          //                     )

        public ProductEvent( ProductId productId, 
            int eventId,
            string timestampDmtfStr, 
            string xmlDataString
            )
        {
            m_eventId = new ProductEventId(productId, eventId);
            m_logTime = ManagementDateTimeConverter.ToDateTime(timestampDmtfStr);

            // Null and empty strings both leave the event without XML, so XmlData stays null.
            if (xmlDataString != null && xmlDataString.Length > 0)
            {
                m_xmlString = xmlDataString;
            }
        } // public ProductEvent( ProductId productId,
          //                       int eventId,
          //                       string timestampDmtfStr,
          //                       string xmlDataString
          //                     )

        public ProductEvent( ProductId productId,
                             int eventId,
                             string timestampDmtfStr,
                             XmlDocument xmlDocument
                           )
        {
            m_eventId = new ProductEventId(productId, eventId);
            m_logTime = ManagementDateTimeConverter.ToDateTime(timestampDmtfStr);
            // Assigning through the property stores the document as given, with no copy.
            XmlData = xmlDocument;
        } // public ProductEvent( ProductId productId,
          //                       int eventId,
          //                       string timestampDmtfStr,
          //                       XmlDocument xmlDocument
          //                     )

        /// <summary>
        /// Optimized constructor for heavy-loaded events.
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="timeStamp"></param>
        public ProductEvent(ProductEventId eventId,
                            DateTime timeStamp
                           )
        {
            m_eventId = eventId;
            m_logTime = timeStamp;
        } // public ProductEvent( ProductEventId eventId,
          //                       DateTime timeStamp
          //                     )

        /// <summary>
        /// Optimized constructor for heavy-loaded events.
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="timeStamp"></param>
        /// <param name="productSequenceNumber"></param>
        public ProductEvent(ProductEventId eventId,
                            DateTime timeStamp,
                            int productSequenceNumber
                           )
        {
            m_eventId = eventId;
            m_logTime = timeStamp;
            m_productSequenceNumber = productSequenceNumber;
        } // public ProductEvent( ProductEventId eventId,
          //                       DateTime timeStamp,
          //                       int productSequenceNumber
          //                     )

        /// <summary>
        /// Optimized constructor for heavy-loaded events.
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="timeStamp"></param>
        /// <param name="xmlDataString"></param>
        public ProductEvent(ProductEventId eventId,
                            DateTime timeStamp,
                            string xmlDataString
                           )
        {
            m_eventId = eventId;
            m_logTime = timeStamp;

            if (xmlDataString != null && xmlDataString.Length > 0)
            {
                m_xmlString = xmlDataString;
            }
        } // public ProductEvent( ProductEventId eventId,
          //                       DateTime timeStamp,
          //                       string xmlDataString
          //                     )


        /// <summary>
        /// Optimized constructor for heavy-loaded events.
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="timeStamp"></param>
        /// <param name="productSequenceNumber"></param>
        /// <param name="xmlDataString"></param>
        public ProductEvent(ProductEventId eventId,
                            DateTime timeStamp,
                            int productSequenceNumber,
                            string xmlDataString
                           )
        {
            m_eventId = eventId;
            m_logTime = timeStamp;
            m_productSequenceNumber = productSequenceNumber;

            if (xmlDataString != null && xmlDataString.Length > 0)
            {
                m_xmlString = xmlDataString;
            }
        } // public ProductEvent( ProductEventId eventId,
          //                       DateTime timeStamp,
          //                       int productSequenceNumber,
          //                       string xmlDataString
          //                     )
        #endregion

        /// <summary>
        ///  Helper method to set the value of the internal XML string
        ///  after sanity checking that the argument is valid XML 
        ///  and representable as a string.
        /// </summary>
        /// <param name="xmlString"></param>
        public void SetXmlData(string xmlString)
        {
            if (xmlString == null)
            {
                m_xmlData = null;
                return;
            }

            if (m_xmlData == null)
            {
                m_xmlData = new XmlDocument();
            }
            // Clearing the resolver stops the parser from fetching external entities or DTDs while
            // loading event XML.
            m_xmlData.XmlResolver = null;

            try
            {
                m_xmlData.LoadXml(xmlString);
            }
            catch (Exception ex)
            {
                // The tracer is created lazily on first failure, since the default constructor
                // leaves it unset.
                if (null == Tracer)
                {
                    Tracer = new Tracing("ProductEvent", "ProductEvent");
                }
                Tracer.Trace("An exception occured while trying to load optional xml for product event message. Product event id is " + m_eventId.ToString() + " and Xml string is : " + xmlString, ex);
            }
        } // public void SetXmlData(string xmlString)

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            XmlDocument doc = XmlData;
            if (doc != null)
            {
                m_xmlString = doc.OuterXml;
            }
        }

        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            m_xmlString = null;
        }

        /// <summary>
        /// Produces ProductEventInfo/wksId/event with productId, eventId, timestamp, sequence and
        /// an optional xmlInfo child; FromXml reads the same element names back.
        /// </summary>
        public string ToXml(WorkstationId wksId)
        {
            // The timestamp is written in DMTF form so FromXml can read it with
            // ManagementDateTimeConverter.ToDateTime.
            string  dateTime    = ManagementDateTimeConverter.ToDmtfDateTime(LogTime);

            XmlWriterSettings   writerSettings  = new XmlWriterSettings();
            writerSettings.Encoding             = Encoding.Unicode;
            writerSettings.Indent               = true;
            writerSettings.IndentChars          = "\t";

            StringBuilder       xmlBuf          = new StringBuilder();
            XmlWriter           writer          = XmlWriter.Create(xmlBuf, writerSettings);

            writer.WriteStartDocument();

            writer.WriteStartElement("ProductEventInfo");
            writer.WriteAttributeString("docVer", "1.0");  // VERSION NUMBER FOR THIS XML DOCUMENT

            writer.WriteStartElement("wksId");
            writer.WriteAttributeString("value", wksId.ToString());

            writer.WriteStartElement("event");

            writer.WriteStartElement("productId");
            writer.WriteAttributeString("value", EventId.ProductId.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("eventId");
            // ProductEventId.ToString() without normalising gives only the numeric event code,
            // which FromXml parses with Int32.Parse.
            writer.WriteAttributeString("value", EventId.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("timestamp");
            writer.WriteAttributeString("value", dateTime);
            writer.WriteEndElement();

            writer.WriteStartElement("sequence");
            writer.WriteAttributeString("value", ProductSequenceNumber.ToString());
            writer.WriteEndElement();

            // Reading XmlData here also parses any pending XML string, so a deferred payload is
            // still exported.
            if (null != XmlData)
            {
                writer.WriteStartElement("xmlInfo");
                XmlData.WriteTo(writer);
                writer.WriteEndElement();
            }

            // These three closes end event, wksId and ProductEventInfo, innermost first, matching
            // the three open elements.
            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.WriteEndDocument();

            // Closing flushes the writer into the buffer; reading the buffer before this could
            // return partial XML.
            writer.Close();

            return xmlBuf.ToString();
        } // public string ToXml(WorkstationId wksId)

        /// <summary>
        /// Reads event data from an XML document using XmlReader
        /// </summary>
        /// <param name="subReader"></param>
        /// <returns></returns>
        public bool FromXml(XmlReader subReader)
        {
            bool result;

            ProductId   productId   = null;
            string      sEventId    = null;
            string      timestamp   = null;
            XmlDocument xmlInfo     = null;
            int         sequence    = 0;

            try
            {
                while (subReader.Read())
                {
                    // Elements are matched by name alone, so end tags with a known name pass
                    // through their case again; the attribute lookup then returns null.
                    switch (subReader.Name)
                    {
                        case "productId":
                            {
                                // A productId end tag has no value attribute, so the null reaches
                                // the Guid constructor and throws, which the outer catch turns
                                // into a false result.
                                productId = new ProductId(new Guid(ReadStringAttribute("value", subReader)));
                            }
                            break;

                        case "eventId":
                            {
                                sEventId = ReadStringAttribute("value", subReader);
                            }
                            break;

                        case "timestamp":
                            {
                                timestamp = ReadStringAttribute("value", subReader);
                            }
                            break;

                        case "sequence":
                            {
                                sequence = Int32.Parse(ReadStringAttribute("value", subReader));
                            }
                            break;

                        case "xmlInfo":
                            {
                                // Skip over the start element
                                subReader.Read();

                                // If not at the end of the element, we have an XML element to read
                                if (subReader.NodeType != XmlNodeType.EndElement)
                                {
                                    // Trim the section out of the document and parse subtree in memory
                                    XmlReader xmlReader = subReader.ReadSubtree();

                                    // Moves the subtree reader onto its first node before loading
                                    // it into the document.
                                    xmlReader.Read();

                                    xmlInfo = new XmlDocument();
                                    xmlInfo.Load(xmlReader);

                                    xmlReader.Close();

                                    // Advances the outer reader past the consumed payload so
                                    // ReadEndElement sees the xmlInfo end tag.
                                    subReader.Read();

                                }
                                subReader.ReadEndElement();
                            }
                            break;

                        // The event wrapper carries no data and is passed over without a trace.
                        case "event":
                            break;

                        default:
                            {
                                if (null == Tracer)
                                {
                                    Tracer                  = new Tracing("ProductEvent", "ProductEvent");
                                }
                                Tracer.Trace("Ignoring unrecognized element in product event: " + subReader.Name);
                            }
                            break;
                    }
                }

                if (   null                 != productId
                    && null                  != sEventId
                    && null                  != timestamp
                   )
                {
                    // A non-numeric eventId or malformed timestamp throws here and is handled by
                    // the catch as a failed read.
                    m_eventId               = new ProductEventId(productId, Int32.Parse(sEventId));
                    m_logTime               = ManagementDateTimeConverter.ToDateTime(timestamp);
                    m_productSequenceNumber = sequence;
                    if (null                != xmlInfo)
                    {
                        XmlData                 = xmlInfo;
                    }
                    result                  = true;
                }
                else
                {
                    if (null                    == Tracer)
                    {
                        Tracer                  = new Tracing("ProductEvent", "ProductEvent");
                    }

                    Tracer.Trace("Successfully read product event from XML, but one of product id, event id, or timestamp was null.");
                    result                  = false;
                }
            }
            catch (Exception ex)
            {
                if (null                        == Tracer)
                {
                    Tracer = new Tracing("ProductEvent", "ProductEvent");
                }
                Tracer.Trace("Exception while reading product event from XML: ", ex);
                result                          = false;
            }

            return result;
        } // public bool FromXml(XmlReader subReader)

        /// <summary>
        /// Returns null when the attribute is absent; on success the reader is left positioned on
        /// the attribute.
        /// </summary>
        private string ReadStringAttribute(string attributeName, XmlReader reader)
        {
            if (reader.MoveToAttribute(attributeName))
            {
                return reader.Value;
            }
            else
            {
                return null;
            }
        } // private string ReadStringAttribute(string attributeName, XmlReader reader)

    } // public class ProductEvent
} // namespace Obvilix.Console.SDK
