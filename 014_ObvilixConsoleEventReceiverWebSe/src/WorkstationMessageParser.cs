/*
 * Turns the XML fragments a workstation sends into domain objects: product event lists, product
 * status lists, core product lists and a workstation-id change record. Each public entry point
 * builds an XmlReader over the string with the same settings. It then calls helpers in a fixed
 * order on that one forward-only reader: a preamble check that requires docVer 1.0 on the root
 * element, a wksId lookup, and a body parser. Structural problems raise
 * WorkstationMessageParseException. An event or product status that cannot be understood is traced
 * and stored as a null entry, and the list goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;


namespace Obvilix.Console.EventReceiverWebService
{
    public class WorkstationMessageParser
    {
        /// <summary>
        /// Returns one WorkstationMessage per event element, in document order. An event that
        /// ProductEvent.FromXml rejects appears as null, so callers must expect null entries. The
        /// preamble, workstation id and events must be read in this order because the reader only
        /// moves forward.
        /// </summary>
        public List<WorkstationMessage> ParseLogEvents(string eventInfoXml)
        {
            List<WorkstationMessage> messages = null;
            StringReader strReader = new StringReader(eventInfoXml);
            
            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            // Fragment conformance lets the input hold more than one top-level node; the same
            // settings are repeated in every entry point.
            xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlSettings.IgnoreWhitespace = true;
            xmlSettings.IgnoreComments = true;

            using (XmlReader reader = XmlReader.Create(strReader, xmlSettings))
            {
                ParseEventListPreamble(reader);

                WorkstationId wksId = ParseWorkstationId(reader);

                messages = ParseEvents(wksId, reader);
            }

            return messages;
        }

        /// <summary>
        /// Follows the same sequence as ParseLogEvents, but for a ProductStatusInfo document. Each
        /// productId element becomes one WorkstationMessage wrapping a WorkstationStatus, and a
        /// product that fails to parse becomes a null entry.
        /// </summary>
        public List<WorkstationMessage> ParseStatusMessages(string statusInfoXml)
        {
            List<WorkstationMessage> messages = null;
            StringReader strReader = new StringReader(statusInfoXml);
            
            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlSettings.IgnoreWhitespace = true;
            xmlSettings.IgnoreComments = true;

            using (XmlReader reader = XmlReader.Create(strReader, xmlSettings))
            {
                ParseStatusListPreamble(reader);

                WorkstationId wksId = ParseWorkstationId(reader);
                
                messages = ParseStatuses(wksId, reader);
            }

            return messages;
        }

        /// <summary>
        /// Reads a CoreProductsInfo document. The workstation id is handed back through wksId, and
        /// the product ids parsed from the productsCodes value are returned.
        /// </summary>
        public List<ProductId> ParseProductsInfo(string productsInfoXml, out WorkstationId wksId)
        {
            // This empty list is replaced by the result of ParseProducts; if any step throws,
            // nothing is returned.
            List<ProductId> products = new List<ProductId>();

            StringReader strReader = new StringReader(productsInfoXml);

            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlSettings.IgnoreWhitespace = true;
            xmlSettings.IgnoreComments = true;

            using (XmlReader reader = XmlReader.Create(strReader, xmlSettings))
            {
                ParseProductInfoPreamble(reader);

                wksId = ParseWorkstationId(reader);

                products = ParseProducts(reader);
            }

            return products;
        }

        /// <summary>
        /// Advances to the first CoreProductsInfo element. If there is none, ReadToFollowing leaves
        /// the reader at end of input, Name is empty and the check fails. A missing docVer
        /// attribute leaves the reader on the element, whose Value is empty, so that case also
        /// throws.
        /// </summary>
        private void ParseProductInfoPreamble(XmlReader reader)
        {
            var bIsValid = false;

            reader.ReadToFollowing("CoreProductsInfo");
            if (reader.Name == "CoreProductsInfo")
            {
                reader.MoveToAttribute("docVer");
                if (reader.Value == "1.0")
                {
                    bIsValid = true;   // This is a valid document format version
                }
            }

            if (!bIsValid)
            {
                throw new WorkstationMessageParseException("Invalid core products info preamble");
            }
        }

        /// <summary>
        /// Expects a productsCodes element whose value attribute lists GUIDs separated by commas.
        /// Empty entries are dropped, so "A,,B" yields two ids, and an empty value gives an empty
        /// list. A missing attribute throws WorkstationMessageParseException, while a piece that is
        /// not a GUID lets the Guid constructor's FormatException propagate unwrapped.
        /// </summary>
        private List<ProductId> ParseProducts(XmlReader reader)
        {
            List<ProductId> products = new List<ProductId>();
            if (!reader.ReadToFollowing("productsCodes"))
            {
                throw new WorkstationMessageParseException("Did not get expected 'productsCodes' tag");
            }

            var csvProductIds = ReadStringAttribute("value", reader);
            if (!string.IsNullOrEmpty(csvProductIds))
            {
                var productIdArray = csvProductIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (productIdArray.Any())
                {
                    foreach (var productId in productIdArray)
                    {
                        var prodId = new ProductId(new Guid(productId));
                        products.Add(prodId);
                    }
                }    
            }

            return products;
        }

        /// <summary>
        /// Unlike the other entry points, this one has no preamble check; the reader goes straight
        /// to the WKSID element. The method either returns true or throws.
        /// </summary>
        public bool ParseWksIdInfo(string wksIdInfoXml, out WorkstationId oldWksId, out WorkstationId newWksId, out WorkstationId cachedWksId)
        {
            bool success = false;

            StringReader strReader = new StringReader(wksIdInfoXml);

            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlSettings.IgnoreWhitespace = true;
            xmlSettings.IgnoreComments = true;

            using (XmlReader reader = XmlReader.Create(strReader, xmlSettings))
            {
                success = ParseWorkstationIdInfo(reader, out oldWksId, out newWksId, out cachedWksId);
            }

            return success;
        }

        /// <summary>
        /// All three outs start null and stay null when their attribute is present but empty. A
        /// missing OLD, NEW or CACHED attribute makes ReadStringAttribute throw, so all three must
        /// appear. ArgumentNullException or FormatException raised while building an id is rethrown
        /// as WorkstationMessageParseException.
        /// </summary>
        private bool ParseWorkstationIdInfo(XmlReader reader, out WorkstationId oldWksId, out WorkstationId newWksId, out WorkstationId cachedWksId)
        {
            bool success = false;

            WorkstationId old = null;
            cachedWksId = null;
            oldWksId = newWksId = old;
            reader.ReadToFollowing("WKSID");
            if (reader.Name == "WKSID")
            {
                try
                {
                    string strOld = ReadStringAttribute("OLD", reader);
                    if (!string.IsNullOrEmpty(strOld))
                    {
                        oldWksId = new WorkstationId(strOld);
                    }

                    string strNew = ReadStringAttribute("NEW", reader);
                    if (!string.IsNullOrEmpty(strNew))
                    {
                        newWksId = new WorkstationId(strNew);
                    }

                    string wksIdInCache = ReadStringAttribute("CACHED", reader);
                    if (!string.IsNullOrEmpty(wksIdInCache))
                    {
                        cachedWksId = new WorkstationId(wksIdInCache);
                    }

                    success = true;
                }
                catch (ArgumentNullException)
                {
                    throw new WorkstationMessageParseException("Error reading WorkstationIdInfo, workstation Id was NULL.");
                }
                catch (FormatException)
                {
                    throw new WorkstationMessageParseException("Error reading WorkstationIdInfo, workstation Id was malformed.");
                }
            }
            else
            {
                throw new WorkstationMessageParseException("Error reading WorkstationIdInfo, node 'wksId' not found");
            }

            return success;
        }

        /// <summary>
        /// Scans node by node instead of using ReadToFollowing. A ProductEventInfo element with
        /// another docVer is passed over and the search continues to later ones; only reaching end
        /// of input without a 1.0 match throws.
        /// </summary>
        private void ParseEventListPreamble(XmlReader reader)
        {
            bool bIsValid = false;

            while (reader.Read())
            {
                if (reader.Name == "ProductEventInfo")
                {
                    reader.MoveToAttribute("docVer");
                    if (reader.Value == "1.0")
                    {
                        bIsValid = true;   // This is a valid document format version
                        break;
                    }
                }
            }

            if (!bIsValid)
            {
                throw new WorkstationMessageParseException("invalid event list preamble");
            }
        }

        /// <summary>
        /// Runs the same check as the products preamble, but for ProductStatusInfo; only the first
        /// such element is examined.
        /// </summary>
        private void ParseStatusListPreamble(XmlReader reader)
        {
            bool bIsValid = false;

            reader.ReadToFollowing("ProductStatusInfo");
            if (reader.Name == "ProductStatusInfo")
            {
                reader.MoveToAttribute("docVer");
                if (reader.Value == "1.0")
                {
                    bIsValid = true;   // This is a valid document format version
                }
            }

            if (!bIsValid)
            {
                throw new WorkstationMessageParseException("invalid status list preamble");
            }
        }

        /// <summary>
        /// Moves forward to the next wksId element and builds the id from its value attribute. A
        /// missing value attribute throws from ReadStringAttribute directly. ArgumentNullException
        /// or FormatException from the WorkstationId constructor is rewrapped with log-event
        /// wording, even when called for statuses or products.
        /// </summary>
        private WorkstationId ParseWorkstationId(XmlReader reader)
        {
            WorkstationId wksId = null;
            reader.ReadToFollowing("wksId");
            if (reader.Name == "wksId")
            {
                try
                {
                    wksId = new WorkstationId(ReadStringAttribute("value", reader));
                }
                catch (ArgumentNullException)
                {
                    throw new WorkstationMessageParseException("Error reading log event, workstation Id was NULL.");
                }
                catch (FormatException)
                {
                    throw new WorkstationMessageParseException("Error reading log event, workstation Id was malformed.");
                }
            }
            else
            {
                throw new WorkstationMessageParseException("Error reading log event, node 'wksId' not found");
            }

            return wksId;
        }

        /// <summary>
        /// Handles the first event and each sibling after it, skipping any other elements among
        /// them whole. The loop stops when the reader lands on an end tag, normally the list's
        /// closing tag after the last event.
        /// </summary>
        private List<WorkstationMessage> ParseEvents(WorkstationId wksId, XmlReader reader)
        {         
            List<WorkstationMessage> messages = new List<WorkstationMessage>();

            if (!reader.ReadToFollowing("event"))
            {
                throw new WorkstationMessageParseException("Did not get expected 'event' tag");
            }

            do
            {              
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.Name == "event")
                {
                    // The subtree reader confines FromXml to this one event. Once it is closed,
                    // the outer reader sits on the event's end tag, which ReadEndElement consumes
                    // to reach the next sibling.
                    XmlReader eventReader = reader.ReadSubtree();

                    ProductEvent productEvent = new ProductEvent();
                    bool success = productEvent.FromXml(eventReader);
                    eventReader.Close();
                    reader.ReadEndElement();

                    if (success)
                    {
                        messages.Add(new WorkstationMessage(wksId, productEvent));
                    }
                    else
                    {
                        m_tracer.Trace("WorkstationMessageParser: Failed to understand event for workstation: " + wksId.ToString() + ".  Dropping.");
                        // The null placeholder keeps the number of entries equal to the number of
                        // event elements.
                        messages.Add(null);
                    }
                }
                else
                {
                    reader.Skip();
                }
            }
            while (reader.NodeType != XmlNodeType.EndElement);    // end of list of logs
            
            return messages;
        }

        /// <summary>
        /// Walks the productId elements that follow wksId. Any exception while handling one product
        /// is traced and recorded as a null entry, and the reader jumps to the next productId
        /// sibling. The loop ends once the reader is no longer on a productId start tag.
        /// </summary>
        private List<WorkstationMessage> ParseStatuses(WorkstationId wksId, XmlReader reader)
        {
            List<WorkstationMessage> messages = new List<WorkstationMessage>();

            if (!reader.ReadToFollowing("productId"))
            {
                throw new WorkstationMessageParseException("Did not get expected 'productId' tag");
            }

            bool bReadMore = true;
            do
            {
                try
                {
                    ProductId productId = new ProductId(new Guid(ReadStringAttribute("value", reader)));

                    // ReadStringAttribute leaves the reader on the value attribute, where
                    // IsEmptyElement is always false, so it must return to the element first.
                    reader.MoveToElement();
                    // Captured before ParseProductStatusItems moves the reader. A self-closing
                    // productId has no end tag, so a plain Read is used below instead of
                    // ReadEndElement.
                    bool isEmptyProduct = reader.IsEmptyElement;
                    List<StatusItem> statusItems = ParseProductStatusItems(reader, productId);

                    WorkstationStatus wksStatus = new WorkstationStatus(wksId, statusItems);

                    messages.Add(new WorkstationMessage(wksStatus));

                    if (isEmptyProduct)
                    {
                        reader.Read();
                    }
                    else
                    {
                        reader.ReadEndElement();
                    }
                }
                catch (Exception)
                {
                    m_tracer.Trace("WorkstationMessageParser: Failed to understand status message for workstation: " + wksId.ToString() + ".  Dropping.");
                    messages.Add(null);
                    reader.ReadToNextSibling("productId");
                }
                // IsStartElement first moves to content, so this check also advances the reader
                // past any non-content nodes.
                bReadMore = (reader.IsStartElement() && reader.Name == "productId");
            } while (bReadMore);

            m_tracer.Trace(string.Format("Finished parsing statuses for workstation {0}", wksId));

            return messages;
        }

        /// <summary>
        /// Reads id, type and value from each statusItem child; a bad item is traced and dropped
        /// without affecting its siblings. When the product has no statusItem children,
        /// ReadToDescendant returns false and that is traced instead.
        /// </summary>
        private List<StatusItem> ParseProductStatusItems(XmlReader reader, ProductId productId)
        {
            bool bReadMore = true;
            List<StatusItem> statusItems = new List<StatusItem>();

            if (reader.ReadToDescendant("statusItem"))
            {
                do
                {
                    if (reader.Name == "statusItem")
                    {
                        try
                        {
                            string id = ReadStringAttribute("id", reader);

                            StatusItemType type = new StatusItemType();
                            type = StatusItemInfo.GetStatusItemTypeFromString(ReadStringAttribute("type", reader));

                            string statusValue = ReadStringAttribute("value", reader);

                            statusItems.Add(new StatusItem(productId, id, type, statusValue));
                        }
                        catch (Exception)
                        {
                            m_tracer.Trace("WorkstationMessageParser: Failed to understand status item for product: " + productId.ToString() + ".  Dropping.");
                        }
                        // For a non-empty product, the final false result leaves the reader on the
                        // productId end tag, which ParseStatuses then consumes.
                        bReadMore = reader.ReadToNextSibling("statusItem");
                    }
                }
                while (bReadMore);
            }
            else
            {
                m_tracer.Trace("WorkstationMessageParser: Failed to understand status item for product: " + productId.ToString() + ".  Dropping.");
            }            
            
            // Every returned list therefore holds an IsDiscovered item: one reported by the
            // workstation is kept, otherwise a false one is appended.
            if (!statusItems.Exists( x => x.StatusItemId.Equals(StatusItemIdConstants.IsDiscovered)))
            {
                // If service is not discovered, it won't even send status items
                var discoveredStatusItem = new StatusItem(StatusItemIdConstants.IsDiscovered, StatusItemType.BOOL, false);
                statusItems.Add(discoveredStatusItem);
            }

            return statusItems;
        }

        /// <summary>
        /// On success the reader is left on the attribute, not the element. Later MoveToAttribute
        /// calls still work from there, but callers that need element properties must call
        /// MoveToElement first.
        /// </summary>
        private string ReadStringAttribute(string attributeName, XmlReader reader)
        {
            if (reader.MoveToAttribute(attributeName))
            {
                return reader.Value;
            }
            else
            {
                throw new WorkstationMessageParseException("Attribute not found: " + attributeName);
            }
        }

        //
        // Data Members
        //
        private Tracing m_tracer = new Tracing("EventReceiver", "WorkstationMessageParser");
    }

    /// <summary>
    /// Raised for structural problems in any of the parsed documents; it derives from
    /// ConsoleException, so callers can catch either type.
    /// </summary>
    public class WorkstationMessageParseException : ConsoleException
    {
        public WorkstationMessageParseException(string message) : base(message)
        { }
    }
}
