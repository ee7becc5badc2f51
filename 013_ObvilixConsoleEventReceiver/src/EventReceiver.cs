/*
 * Receives log events and status updates from workstations as XML text, parses them with
 * forward-only XmlReader passes, and writes the results through one datastore accessor shared by
 * every instance. Both public entry points call Initialize first, under a static lock, which fills
 * the list of accepted core items and reads two configuration switches that can make the receiver
 * drop all input. Log events are written one at a time, and known database failures such as
 * duplicates, deadlocks and schema errors are logged and then ignored. Status items from all
 * products in one message are gathered into a single list and written in one UpdateStatus call.
 * AddStatusUpdate reports success as a bool, while AddLogEvent swallows unreadable XML and
 * rethrows other failures.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Configuration;
using System.Runtime.InteropServices;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.EventReceiver
{
    /// <summary>
    /// COM-visible contract with a fixed interface GUID, so its two methods keep the same identity
    /// for COM callers.
    /// </summary>
    [Guid("B294E5A0-CB52-4c69-A671-1A7F896E86EA")]
    public interface IEventReceiver
    {
        /// <summary>
        /// Takes one serialized ProductEventInfo document and returns nothing; unreadable XML is
        /// only logged, but database failures can still reach the caller as exceptions.
        /// </summary>
        void AddLogEvent(string eventInfoXml);

        /// <summary>
        /// Takes one serialized ProductStatusInfo document and returns true when the update was
        /// stored or deliberately ignored, and false otherwise.
        /// </summary>
        bool AddStatusUpdate(String statusInfoXml);
    }

    /// <summary>
    /// Fixed class GUID for COM activation; each public method does its own Initialize, so no setup
    /// call is needed after construction.
    /// </summary>
    [Guid("B5C03784-A1A9-4e4c-BC23-0AB8D59FEA2A")]
    public class EventReceiver : IEventReceiver
    {
        #region variables

        /// <summary>
        /// Set only after ConsoleConfig.Initialize and both configuration reads succeed; until then
        /// every call retries the initialization.
        /// </summary>
        private bool m_bInitDone = false;
        /// <summary>
        /// When true, AddLogEventRaw returns before parsing, so incoming log events are dropped.
        /// </summary>
        private bool m_StabilizeEvents = false;
        private bool m_StabilizeStatus = false;
        private Tracing m_tracer = new Tracing("CoreConsole", "EventReceiver");

        // Dictionary of Accepted status items for the core load-in
        private Dictionary<string, bool> m_acceptedCoreItems = new Dictionary<string, bool>();

        /// <summary>
        /// Static, so one lock guards initialization and the stabilizer flags for every instance
        /// and also guards the shared accessor's lazy creation.
        /// </summary>
        private static object syncObj = new object();
        /// <summary>
        /// Created at most once per process by the DataStoreAccessHelper property and reused by
        /// every instance afterwards.
        /// </summary>
        private static DataStoreAccessHelper g_dataStoreAccess = null;

        /// <summary>
        /// Lazy getter: the first caller creates the server datastore accessor inside the lock, and
        /// later callers reuse it.
        /// </summary>
        protected DataStoreAccessHelper DataStoreAccessHelper
        {
            get
            {
                lock (syncObj)
                {
                    if (g_dataStoreAccess == null)
                    {
                        g_dataStoreAccess = Obvilix.Console.DataStore.ConsoleDataStoreAccess.CreateServerDataStoreAccess(false);
                    }
                }

                return g_dataStoreAccess;
            }
        }

        #endregion variables

        #region methods

        /// <summary>
        /// Runs at the start of every add call; the lock and m_bInitDone make the body run until it
        /// succeeds once, and exceptions are logged rather than thrown.
        /// </summary>
        private void Initialize()
        {
            lock (syncObj)
            {
                m_tracer.Trace("Entered EventReceiver.Initialize()");
                if (false == m_bInitDone)
                {
                    try
                    {
                        // this dictionary here registers which status items from the core load-in we have implemented,
                        //  and therefore should accept from a workstation with core load-in. 
                        // Items we accept but currently do not process go in as false, and we do nothing with them when we hear them.
                        m_acceptedCoreItems.Add("Version", true);
                        m_acceptedCoreItems.Add("MachineName", true);
                        m_acceptedCoreItems.Add("MacAddresses", true);
                        m_acceptedCoreItems.Add("IpAddresses", true);
                        m_acceptedCoreItems.Add("IpAdapters", true);
                        m_acceptedCoreItems.Add("OsInfo", true);
                        m_acceptedCoreItems.Add("DotNetVersions", true);
                        m_acceptedCoreItems.Add("StatusFlags", true);
                        m_acceptedCoreItems.Add("LastCoreEvent", true);
                        m_acceptedCoreItems.Add("MachineNetBiosName", true);
                        m_acceptedCoreItems.Add("WorkgroupNetBios", true);
                        m_acceptedCoreItems.Add("DomainDns", true);
                        m_acceptedCoreItems.Add("WorkstationPort", true);
                        m_acceptedCoreItems.Add("CoreEventDateTime", true);
                        m_acceptedCoreItems.Add("ServerCertificateThumbprint", true);
                        m_acceptedCoreItems.Add("Note", true);
                        m_acceptedCoreItems.Add("MachineType", true);
                        m_acceptedCoreItems.Add("CurrentUser", true);
                        m_acceptedCoreItems.Add("LastLogoffTime", true);
                        m_acceptedCoreItems.Add("CloudAgentVersion", true);
                        m_acceptedCoreItems.Add("CloudProductsInfo", true);

                        // m_bInitDone stays false if ConsoleConfig.Initialize or a configuration
                        // read throws, so the next call enters this block again.
                        try
                        {
                            // ensures that the datastore is created.
                            Obvilix.Console.Common.ConsoleConfig.Initialize();

                            // This allows disabling the addition of log events or status item updates for testing
                            m_StabilizeEvents = this.StabilizeEvents();
                            m_StabilizeStatus = this.StabilizeStatus();

                            m_bInitDone = true;
                        }
                        catch (Exception ex)
                        {
                            m_tracer.Error("Exception in Initialize calling ConsoleConfig.Initialize()", ex);
                        }
                        // This trace runs whether or not the inner block threw, because the inner
                        // catch does not rethrow.
                        m_tracer.Trace("in EventReceiver.Initialize(), back from calling ConsoleConfig.Initialize()");
                    }
                    catch (Exception ex)
                    {
                        // Failures are only logged, so callers go on with whatever stabilizer
                        // values are already set, which are false by default.
                        m_tracer.Warning("Exception in Initialize: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the LogEventStabilizer app setting; a missing key or a value bool.TryParse rejects
        /// gives false. For example "True" gives true, while "yes" or an absent key gives false.
        /// </summary>
        private bool StabilizeEvents()
        {
            // This allows disabling the addition of log events for testing
            bool bEventstabiliser = false;
            string strEventstabiliser = System.Configuration.ConfigurationManager.AppSettings.Get("LogEventStabilizer");
            if (bool.TryParse(strEventstabiliser, out bEventstabiliser))
            {
                m_tracer.Trace("LogEventStabilizer setting is: " + bEventstabiliser.ToString());
                return bEventstabiliser;
            }

            return false;
        }

        /// <summary>
        /// Reads the WriteStatusStabilizer app setting the same way as StabilizeEvents, without
        /// tracing the result.
        /// </summary>
        private bool StabilizeStatus()
        {
            // This allows disabling the addition of status item updates for testing
            String strStatusstabiliser = System.Configuration.ConfigurationManager.AppSettings.Get("WriteStatusStabilizer");
            bool bStatusstabiliser = false;

            if (bool.TryParse(strStatusstabiliser, out bStatusstabiliser))
            {
                return bStatusstabiliser;
            }

            return false;
        }

        /// <summary>
        /// Log a product event generated on a workstation by adding it to our current database.
        /// </summary>
        /// <param name="eventInfoXml"> This is a string written by our ProductEventInfo.ToXml method which
        /// contains, among other information, a ProductEvent.  We use this to generate a ProductEvent object, and write
        /// it to the current database. </param>
        public void AddLogEvent(string eventInfoXml)
        {
            // Wrapper that decides which failures reach the caller: XML errors stop here, and
            // everything else is traced and rethrown.
            try
            {
                AddLogEventRaw(eventInfoXml);
            }
            catch (XmlException e)
            {
                // Malformed input and missing wksId nodes end here, so the workstation sees no
                // error for unreadable events.
                m_tracer.Warning("Failed to understand event sent by workstation: " + e.Message);
            }
            catch (ConsoleException e)
            {
                string exMsg = "Console exception while adding log event: ";
                // A ConsoleException from WriteProductEventToDB wraps the DataStoreException that
                // caused it, which is why the inner exception is read as a DataStoreException
                // here.
                string errorString = ((DataStoreException)e.InnerException).ORIGINALDESCRIPTION;
                if ((!String.IsNullOrEmpty(errorString)) && (errorString.Contains("deadlock")))
                {
                    m_tracer.Trace(exMsg, e);
                }
                else
                {
                    m_tracer.Trace(exMsg, e);
                }
                throw e;
            }
            catch (DataStoreException e)
            {
                // Handles datastore exceptions that reach this wrapper without being wrapped in a
                // ConsoleException.
                string exMsg = "Datastore exception while adding log event: ";
                string errorString = e.ORIGINALDESCRIPTION;
                if ((!String.IsNullOrEmpty(errorString)) && (errorString.Contains("deadlock")))
                {
                    m_tracer.Trace(exMsg, e);
                }
                else
                {
                    m_tracer.Trace(exMsg, e);
                }
                throw e;
            }
            catch (Exception e)
            {
                // Any other exception type is traced and passed on to the caller.
                m_tracer.Trace("Exception while adding log event: ", e);
                throw e;
            }
        }

        /// <summary>
        /// Expects ProductEventInfo with docVer "1.0", then a wksId element right after it, then
        /// event elements. Input without such a header is ignored without error.
        /// </summary>
        public void AddLogEventRaw(string eventInfoXml)
        {
            WorkstationId wksId = null;

            m_tracer.Trace("in AddLogEvent");
            m_tracer.Trace(String.Format("Received XML:\r\n{0}", eventInfoXml));

            Initialize();

            // The flag is read under the same lock that Initialize uses to set it.
            lock (syncObj)
            {
                if (m_StabilizeEvents)
                {
                    return;
                }
            }

            StringReader stringReader = new StringReader(eventInfoXml);
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            // Fragment conformance lets the text be parsed without requiring it to be a complete
            // single-root document.
            xmlReaderSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlReaderSettings.IgnoreWhitespace = true;
            xmlReaderSettings.IgnoreComments = true;
            using (XmlReader reader = XmlReader.Create(stringReader, xmlReaderSettings))
            {
                bool isCorrectVersion = false;
                // Scans forward to the first ProductEventInfo node whose docVer is "1.0"; nodes
                // before it and ProductEventInfo nodes with other versions are passed over.
                while (reader.Read())
                {
                    if (reader.Name == "ProductEventInfo")
                    {
                        // If docVer is absent the reader stays on the element, whose Value is
                        // empty, so the version check fails and the scan goes on.
                        reader.MoveToAttribute("docVer");
                        if (reader.Value == "1.0")
                        {
                            isCorrectVersion = true;
                            break;
                        }
                    }
                }

                if (isCorrectVersion)
                {
                    // Read moves from the docVer attribute to the next node after the
                    // ProductEventInfo start tag, so wksId must come directly after it with
                    // nothing in between.
                    if ((!reader.Read()) || (reader.Name != "wksId"))
                    {
                        throw new XmlException("Error reading log event, node 'wksId' not found");
                    }
                    try
                    {
                        // ReadStringAttribute returns null when the value attribute is missing; an
                        // ArgumentNullException from building the WorkstationId is turned into an
                        // XmlException so AddLogEvent treats it as unreadable input.
                        wksId = new WorkstationId(ReadStringAttribute("value", reader));
                    }
                    catch (ArgumentNullException)
                    {
                        throw new XmlException("Error reading log event, workstation Id was NULL.");
                    }

                    // The reader is still on wksId's value attribute, so Read moves to the node
                    // after the wksId element.
                    reader.Read(); // now read the first node after wksId, should be "event"

                    // Loops until an end element is reached; nodes that are not "event" elements
                    // are skipped, and the loop stops if the input ends.
                    do
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "event")
                        {
                            // The subtree reader limits FromXml to this one event; closing it
                            // leaves the outer reader on the event's end tag, which ReadEndElement
                            // then consumes.
                            XmlReader eventReader = reader.ReadSubtree();
                            ProductEvent currEvent = new ProductEvent();
                            bool isValidEvent = currEvent.FromXml(eventReader);
                            eventReader.Close();
                            reader.ReadEndElement();   // should move reader to the next "event" node, or to the "EventSet" end element, if this is the last event.

                            // Events that FromXml rejects are skipped one by one, and later events
                            // in the same message are still processed.
                            if ((isValidEvent) && (!String.IsNullOrEmpty(wksId.ToString())))
                            {
                                try
                                {
                                    WriteProductEventToDB(wksId, currEvent);
                                }
                                catch (Exception)
                                {
                                    // A write failure aborts the rest of the message, so events
                                    // after the failing one are not written.
                                    reader.Close();
                                    throw;
                                }
                            }
                            else
                            {
                                m_tracer.Warning("Failed to understand event sent by workstation.  Skipping event.");
                            }
                        }
                        else
                        {
                            // Skip passes over a whole non-event node, including its children, so
                            // unknown elements inside the event list do not stop parsing.
                            reader.Skip();
                            if (reader.EOF)
                            {
                                break;
                            }
                        }
                    } while (reader.NodeType != XmlNodeType.EndElement);

                    // After the last event the loop stops on an end element; the two reads then
                    // expect two more closing tags in a row, and an XmlException is thrown
                    // otherwise.
                    reader.ReadEndElement(); // should get out of wksEvent
                    reader.ReadEndElement(); // should get out of EventSet
                }

                reader.Close();
            }
        }

        /// <summary>
        /// Writes one event. A result of 0 rows and the known duplicate, deadlock and schema
        /// failures are logged and the event is dropped; any other DataStoreException is wrapped in
        /// a ConsoleException.
        /// </summary>
        private void WriteProductEventToDB(WorkstationId wksId, ProductEvent currEvent)
        {
            try
            {
                int rowsAdded = DataStoreAccessHelper.LogProductEvent(wksId, currEvent);
                // Zero rows means the datastore did not take the event; this is only traced and
                // not treated as an error.
                if (0 == rowsAdded)
                {
                    m_tracer.Trace(String.Format("Product event for ProductId {0} for workstation {1} was not accepted in the database.  Ignoring event.", currEvent.EventId.ProductId.ToString(), wksId.ToString()));
                }
            }
            catch (DataStoreException e)
            {
                // Built before the checks below so that every logged failure carries the machine,
                // event code, product, log time and sequence number.
                string infoString = String.Format(
                    "Incoming event - MachineID = {0}, ActionEventId = {1}, ProductID = {2}, LogTime = {3}, SequenceNumber = {4}. ",
                    wksId.guid, currEvent.EventId.EventCode, currEvent.EventId.ProductId.ToString(), currEvent.LogTime, currEvent.ProductSequenceNumber.ToString());

                // Checks the database's duplicate-key message for the log events table in its
                // English and French forms, then deadlock, then schema error; each of these
                // returns without throwing, so that event is lost but the rest of the message
                // still gets processed.
                if (e.ORIGINALDESCRIPTION.Contains("Cannot insert duplicate key row in object 'dbo.tbl_LogEvents' with unique index") ||
                    e.ORIGINALDESCRIPTION.Contains("Impossible d'insérer une ligne de clé en double dans l'objet «\u00A0dbo.tbl_LogEvents\u00A0»"))
                {
                    m_tracer.Trace("Incoming duplicate event as result of a stale workstation cache will be ignored - no user action is required. Details:  " +
                                     infoString + e.ORIGINALDESCRIPTION);
                    return;
                }
                else if (e.ORIGINALDESCRIPTION.Contains("deadlock"))
                {
                    m_tracer.Trace("In EventReceiver.WriteProductEventToDB(), Deadlock occurred, workstation cache will be ignored - no user action is required. Details:  " +
                    infoString + e.ORIGINALDESCRIPTION);
                    return;
                }
                else if (e.ORIGINALDESCRIPTION.Contains("Schema error"))
                {
                    m_tracer.Trace("In EventReceiver.WriteProductEventToDB(), Schema mismatch occurred, workstation cache will be ignored - no user action is required. Details:  " +
                    infoString + e.ORIGINALDESCRIPTION);
                    return;
                }

                m_tracer.Trace(infoString + e.Message, e);
                // The wrapper becomes the ConsoleException that AddLogEvent catches and unwraps.
                throw new ConsoleException(e.Message, e);
            }
        }

        /// <summary>
        /// Add a status update for a workstation into our database.  This method is exposed to COM as 
        /// "AddStatusUpdate"
        /// </summary>
        /// <param name="statusInfoXml">This is a string written by our StatusItemInfo.ToXml method which
        /// contains, among other information, a StatusItemPairList.  We use this to update
        /// the database.</param>        
        public bool AddStatusUpdate(String statusInfoXml)
        {
            // Public entry point that never throws: any exception from the raw method becomes a
            // false result.
            bool bSuccess;
            try
            {
                bSuccess = AddStatusUpdateRaw(statusInfoXml);
            }
            catch (Exception e)
            {
                // The log text includes the exception type, the message, any inner message, the
                // stack trace and the full input XML, so a failed update can be reproduced from
                // the log.
                string errorMsg = "Exception in AddStatusUpdate(). \r\n";
                errorMsg += "Exception type: " + e.GetType().ToString() + "\r\n";
                errorMsg += "Exception message: " + e.Message + "\r\n";
                if (e.InnerException != null && e.InnerException.Message != null)
                {
                    errorMsg += "Inner Exception message: " + e.InnerException.Message + "\r\n";
                }

                errorMsg += "Exception StackTrace: \r\n" + e.StackTrace + "\r\n\r\n";
                errorMsg += "Offending statusInfoXml: " + statusInfoXml + "\r\n";

                m_tracer.Warning(errorMsg);
                bSuccess = false;
            }
            m_tracer.Trace("Leaving AddStatusUpdate(), returning bSuccess = " + bSuccess.ToString());
            return bSuccess;
        }

        /// <summary>
        /// Returns false when no ProductStatusInfo with docVer "1.0" is found, true when there is
        /// no productId or no valid item, and otherwise a result that depends on the database
        /// write.
        /// </summary>
        public bool AddStatusUpdateRaw(string statusInfoXml)
        {
            bool bSuccess = false;
            WorkstationId wksId = null;
            m_tracer.Trace("Entered AddStatusUpdate");
            m_tracer.Trace(String.Format("Received XML:\r\n{0}", statusInfoXml));
            Initialize();
            lock (syncObj)
            {
                // When the status stabilizer is on, the update is reported as successful without
                // being parsed or written.
                if (m_StabilizeStatus)
                {
                    return true;
                }
            }

            m_tracer.Trace("In AddStatusUpdate, about to parse xml");
            StringReader stringReader = new StringReader(statusInfoXml);
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlReaderSettings.IgnoreWhitespace = true;
            xmlReaderSettings.IgnoreComments = true;

            using (XmlReader reader = XmlReader.Create(stringReader, xmlReaderSettings))
            {

                bool isCorrectVersion = false;

                // If the element is missing the reader ends at EOF with an empty Name, so the
                // version check below fails and false is returned.
                reader.ReadToFollowing("ProductStatusInfo");

                if (reader.Name == "ProductStatusInfo")
                {
                    reader.MoveToAttribute("docVer");
                    if (reader.Value == "1.0")
                    {
                        isCorrectVersion = true;
                    }
                }

                // Unlike AddLogEventRaw, ReadToFollowing lets other nodes sit between the header,
                // wksId and productId elements.
                if (isCorrectVersion)
                {
                    bSuccess = true; // lets assume it works for now. if it doesn't we'll change it later.

                    // If no wksId is found, wksId stays null.
                    reader.ReadToFollowing("wksId");
                    if (reader.Name == "wksId")
                    {
                        wksId = new WorkstationId(ReadStringAttribute("value", reader));
                    }

                    // A message with no products counts as success, so the workstation is not
                    // asked to send it again.
                    if (!reader.ReadToFollowing("productId"))
                    {
                        m_tracer.Trace("In event receiver, calling AddStatusUpdate(): There is no productId tag found in the status update. ");
                        bSuccess = true;
                        return bSuccess;
                    }
                    // ReadToFollowing returned true, so the reader is on a productId element and
                    // the product loop runs at least once.
                    Boolean atFirstProductId = (reader.Name == "productId");

                    List<StatusItem> statusItems = new List<StatusItem>();

                    while (atFirstProductId)
                    {
                        // A missing or badly formed value attribute makes the Guid constructor
                        // throw, and AddStatusUpdate turns that into a false result.
                        ProductId currProductId = new ProductId(new Guid(ReadStringAttribute("value", reader)));

                        // ReadStringAttribute leaves the reader on the attribute, and the
                        // element-level checks below need it back on the element.
                        reader.MoveToElement(); // return back to productId element

                        // Read before ReadToDescendant, because for an empty element that call
                        // leaves the reader on the element itself rather than on an end tag, which
                        // decides how the product is left below.
                        bool isEmptyProduct = reader.IsEmptyElement;
                        bool hasMoreStatusItemsInProduct = reader.ReadToDescendant("statusItem");

                        while (hasMoreStatusItemsInProduct)
                        {
                            StatusItemType itemType = 0;

                            if (reader.Name == "statusItem")
                            {
                                // A missing id gives a null key, which the ContainsKey or Equals
                                // call below would throw on, ending the whole update through
                                // AddStatusUpdate.
                                string strKey = ReadStringAttribute("id", reader);

                                try
                                {
                                    itemType = StatusItemInfo.GetStatusItemTypeFromString(ReadStringAttribute("type", reader));
                                    string strValue = ReadStringAttribute("value", reader);

                                    // Items from the core load-in product are kept only if their
                                    // id is in m_acceptedCoreItems; the dictionary's true or false
                                    // value is not checked here.
                                    if (currProductId.Equals(ObvilixCoreConstants.CoreLoadinProductId))
                                    {
                                        // reject status updates that contain items that have not been accepted.
                                        if (m_acceptedCoreItems.ContainsKey(strKey))
                                        {
                                            statusItems.Add(new StatusItem(currProductId, strKey, itemType, strValue));
                                        }
                                        else
                                        {
                                            m_tracer.Trace("DID NOT ADD STATUS ITEM: " + strKey);
                                        }
                                    }
                                    else
                                    {
                                        // For every other product the item with id "ProductId" is
                                        // dropped and every other item is kept.
                                        if (!strKey.Equals("ProductId"))
                                        {
                                            statusItems.Add(new StatusItem(currProductId, strKey, itemType, strValue));
                                        }
                                    }
                                }
                                catch (ConsoleException e)
                                {
                                    // An unknown type string drops only this item; the other items
                                    // and products are still read.
                                    m_tracer.Warning("Invalid status item type received from workstation " + wksId.ToString() + ": " + e.Message);
                                }
                            }

                            // When no sibling is left, the reader rests on the productId end tag.
                            hasMoreStatusItemsInProduct = reader.ReadToNextSibling("statusItem");
                        }//while (hasMoreStatusItemsInProduct)

                        // An empty productId has no end tag, so Read moves past it; otherwise
                        // ReadEndElement consumes the end tag the sibling search stopped on.
                        if (isEmptyProduct)
                        {
                            reader.Read();
                        }
                        else
                        {
                            reader.ReadEndElement(); // should move us out of productId                            
                        }

                        // Products must follow one another directly; the first node that is not a
                        // productId start tag ends the loop.
                        atFirstProductId = (reader.IsStartElement() && reader.Name == "productId");
                    } // while (atFirstProductId)

                    // If every item was filtered out, nothing is written and the result stays
                    // true.
                    if (statusItems.Count == 0)
                    {
                        m_tracer.Warning("Status message received from workstation " + wksId.ToString() + " but contained no valid status items.");
                    }
                    else
                    {
                        m_tracer.Trace("in AddStatusUpdate, about to call m_dataStoreAccess.UpdateStatus()");

                        // we always add IsDiscovered = false, because this is a status update from an online workstation, so we know that
                        //  it is online and being managed.

                        StatusItem IsDisoveredStatusItem = new StatusItem(StatusItemIdConstants.IsDiscovered, StatusItemType.Bool, false);
                        // Added after filtering, so a message whose items were all rejected does
                        // not mark the workstation as discovered.
                        statusItems.Add(IsDisoveredStatusItem);

                        int numRows = 0;

                        try
                        {
                            // All products' items go to the datastore in one call for this
                            // workstation.
                            numRows = DataStoreAccessHelper.UpdateStatus(new WorkstationStatus(wksId, statusItems));
                        }
                        catch (DataStoreException Dex)
                        {
                            // Deadlock makes the call report false and schema mismatch reports
                            // true; any other DataStoreException is traced, one that BlackHole
                            // recognises keeps true, and the rest propagate and AddStatusUpdate
                            // turns them into false.
                            if (Dex.ORIGINALDESCRIPTION.Contains("deadlock"))
                            {
                                m_tracer.Trace("In EventReceiver.AddStatusUpdateRaw(), Deadlock occurred, workstation cache will be ignored - no user action is required. Details:  " + Dex.ORIGINALDESCRIPTION);
                                bSuccess = false;
                            }
                            else if (Dex.ORIGINALDESCRIPTION.Contains("Schema error"))
                            {
                                m_tracer.Trace("In EventReceiver.AddStatusUpdateRaw(), Schema mismatch occurred, workstation cache will be ignored - no user action is required. Details:  " + Dex.ORIGINALDESCRIPTION);
                                bSuccess = true;
                            }
                            else if (!BlackHole(Dex, statusInfoXml, "AddStatusUpdateRaw"))
                            {
                                reader.Close();
                                throw;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (!BlackHole(ex, statusInfoXml, "AddStatusUpdateRaw"))
                            {
                                reader.Close();
                                throw;
                            }
                        }

                        // numRows is still 0 after an exception handled above, so those cases log
                        // this warning as well.
                        if (numRows == 0)
                        {
                            m_tracer.Warning("Updating status in database for workstation " + wksId.ToString() + " did not update any database rows.");
                        }
                        m_tracer.Trace("in AddStatusUpdate, m_dataStoreAccess.UpdateStatus() returned: " + numRows.ToString());
                    }
                    // These two reads expect the closing tags right after the last product; an
                    // XmlException here reaches AddStatusUpdate and becomes false even after a
                    // successful write.
                    reader.ReadEndElement(); // should get the StatusItemInfo end element
                    reader.ReadEndElement(); // should get the ProductStatusInfo end element
                }
                reader.Close();
            }

            m_tracer.Trace("Leaving AddStatusUpdate(), returning bSuccess = " + bSuccess.ToString());
            return bSuccess;
        }

        /// <summary>
        /// Returns the named attribute's value, or null when it is absent; on success the reader is
        /// left positioned on that attribute.
        /// </summary>
        private String ReadStringAttribute(String attributeName, XmlReader reader)
        {
            String returnVal = null;
            if (reader.MoveToAttribute(attributeName))
            {
                returnVal = reader.Value;
            }

            return returnVal;
        }
        #endregion methods

        /// <summary>
        /// Traces the failed input and returns true when the exception message, or its inner
        /// exception message, contains one of three known database texts; true tells the caller to
        /// treat the failure as handled.
        /// </summary>
        private bool BlackHole(Exception ex, string statusInfoXml, string methodName)
        {
            m_tracer.Trace(methodName + " update failed: " + statusInfoXml, ex);
            if (!String.IsNullOrEmpty(ex.Message))
            {
                if ((ex.Message.Contains("Invalid column name")) || (ex.Message.Contains("Conversion failed")) || (ex.Message.Contains("did not contain status for any valid products")))
                {
                    return true;
                }
            }
            // Only one level of inner exception is checked, so these texts deeper down are not
            // recognised.
            if (ex.InnerException != null)
            {
                if ((ex.InnerException.Message.Contains("Invalid column name")) || (ex.InnerException.Message.Contains("Conversion failed")) || (ex.InnerException.Message.Contains("did not contain status for any valid products")))
                {
                    return true;
                }
            }

            // False makes the caller close the reader and rethrow the exception.
            return false;
        }
    }
}
