/*
 * Receives workstation log events and status messages through one shared WCF service instance,
 * parses each XML payload into workstation messages, and hands the kept ones to a central message
 * queue supplied by the host. The constructor reads stabilizer switches and include and exclude
 * lists for workstations and products from app settings once. The Receive methods check those
 * filters per batch and per message, while the Add methods queue every parsed message unfiltered.
 * Two further operations read stored workstation status, correct a product-installed flag or a
 * machine id item, and write it back. Counters kept under one lock can be read, reset or steered
 * through a test-control operation.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Threading;

using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.EventReceiver;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

using WorkstationId = Obvilix.Console.Common.WorkstationId;

namespace Obvilix.Console.EventReceiverWebService
{
    /// <summary>
    /// One instance serves every call and calls run concurrently, so counters, queue access and
    /// store writes happen inside locks; the filter lists are filled in the constructor and
    /// afterwards only read.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class EventReceiver : IEventReceiverContract
    {
        /// <summary>
        /// Queue supplied by the host. Every enqueue here takes _lock first and then this object's
        /// own monitor, always in that order, so no two requests through this class enqueue at the
        /// same moment.
        /// </summary>
        private readonly WorkstationMessageQueue _centralMessageQueue;
        
        /// <summary>
        /// Event handed in by the host; only test command 3 sets it.
        /// </summary>
        private AutoResetEvent _shutdownEvent;
        /// <summary>
        /// Counts every parsed log event entry, including null entries and messages dropped by
        /// filters or the stabilizer, because the increment sits outside those checks; read and
        /// reset through UnitTestControl.
        /// </summary>
        private int _totalEventsReceived;
        /// <summary>
        /// Counts every parsed status entry in the same way, whether or not it was queued.
        /// </summary>
        private int _totalStatusesReceived;
        /// <summary>
        /// Seconds each Receive call sleeps before replying. 0 means no pause, and test command 4
        /// sets it; for example, 3 gives a 3000 ms pause.
        /// </summary>
        private int _responseDelaySeconds = 0;
        /// <summary>
        /// Guards the counters, the enqueue sequence, the delay setting and the data store updates.
        /// </summary>
        private object _lock = new object();
        private readonly Tracing _tracer = new Tracing("CoreConsole", "SoapReceiver");

        //In PRO 5.4, added for StabilizerEnabler.
        private bool m_bStabilizeEvents = false;
        /// <summary>
        /// When true (setting WriteStatusStabilizer), ReceiveStatus parses and counts statuses but
        /// queues none; the event flag above does the same for ReceiveEvents through the
        /// LogEventStabilizer setting.
        /// </summary>
        private bool m_bStabilizeStatus = false;
        /// <summary>
        /// Exclusion lists hold upper-cased entries split from comma-separated app settings; an
        /// empty list excludes nothing.
        /// </summary>
        private List<string> m_productsToExcludeEvent = null;
        private List<string> m_productsToExcludeStatus = null;
        private List<string> m_workstationsToExcludeStatus = null;
        private List<string> m_workstationsToExcludeEvent = null;

        //In PRO 6.4, added to support include specific workstation and product
        private List<string> m_productsToIncludeStatus = null;
        /// <summary>
        /// Inclusion lists work the other way: an empty list lets every id pass, and a non-empty
        /// list lets only listed upper-cased ids pass.
        /// </summary>
        private List<string> m_productsToIncludeEvent = null;
        private List<string> m_workstationsToIncludeStatus = null;
        private List<string> m_workstationsToIncludeEvent = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="centralMessageQueue"></param>
        /// <param name="shutdownEvent"></param>
        public EventReceiver(WorkstationMessageQueue centralMessageQueue, AutoResetEvent shutdownEvent)
        {
            // All filter settings are read once here, so changed app settings take effect only in
            // a new instance. Each getter returns an empty list or false rather than null when its
            // setting is missing.
            _centralMessageQueue = centralMessageQueue;
            _shutdownEvent = shutdownEvent;
            
            //In PRO 5.4, added for StabilizerEnabler.
            this.m_bStabilizeEvents = GetStabilizeEventSetting();
            this.m_bStabilizeStatus = GetStabilizeStatusSetting();
            this.m_productsToExcludeEvent = GetProductsToExcludeEvent();
            this.m_productsToExcludeStatus = GetProductsToExcludeStatus();
            this.m_workstationsToExcludeStatus = GetWorkstationsToExcludeStatus();
            this.m_workstationsToExcludeEvent = GetWorkstationsToExcludeEvent();

            //In PRO 6.4, added to support include specific workstation and product
            this.m_productsToIncludeStatus = GetProductsToIncludeStatus();
            this.m_productsToIncludeEvent = GetProductsToIncludeEvent();
            this.m_workstationsToIncludeStatus = GetWorkstationsToIncludeStatus();
            this.m_workstationsToIncludeEvent = GetWorkstationsToIncludeEvent();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~EventReceiver()
        {
        }

        #region IEventReceiverContract Members
        /// <summary>
        /// Add an event to the queue
        /// </summary>
        /// <param name="eventInfoXml"></param>
        public void AddLogEvent(string eventInfoXml)
        {
            // Queues every non-null parsed event with no stabilizer, workstation or product
            // filtering, unlike ReceiveEvents. Any failure, a full queue included, is traced with
            // the payload and rethrown as a fault, and messages queued before the failure stay
            // queued.
            try
            {
                _tracer.Trace("AddLogEvent entered (Queueing)");
                var workstationMessageParser = new WorkstationMessageParser();
                var workstationMessages = workstationMessageParser.ParseLogEvents(eventInfoXml);

                foreach (WorkstationMessage message in workstationMessages)
                {
                    lock (_lock)
                    {
                        // Null entries in the parsed list are skipped but still counted below, so
                        // the counter can exceed the number queued.
                        if (message != null)
                        {
                            lock (_centralMessageQueue)
                            {
                                _centralMessageQueue.EnqueueMessage(message);
                            }
                        }

                        _totalEventsReceived += 1;
                    }
                }
            }
            catch (Exception ex)
            {
                _tracer.Warning(GetExceptionString(ex, eventInfoXml, "AddLogEvent"));
                throw GetFaultException(ex, "AddLogEvent");
            }
        }
        /// <summary>
        /// Add a status update to the queue
        /// </summary>
        /// <param name="statusInfoXml"></param>
        /// <returns></returns>
        public bool AddStatusUpdate(string statusInfoXml)
        {
            // Same flow as AddLogEvent for status payloads. It returns true whenever no exception
            // escapes, so failure reaches the caller only as a fault.
            try
            {
                _tracer.Trace("AddStatusUpdate entered (Queueing)");
                var workstationMessageParser = new WorkstationMessageParser();
                var workstationMessages = workstationMessageParser.ParseStatusMessages(statusInfoXml);

                foreach (WorkstationMessage message in workstationMessages)
                {
                    lock (_lock)
                    {
                        if (message != null)
                        {
                            lock (_centralMessageQueue)
                            {
                                _centralMessageQueue.EnqueueMessage(message);
                            }
                        }

                        _totalStatusesReceived += 1;
                    }
                }
            }
            catch (Exception ex)
            {
                _tracer.Warning(GetExceptionString(ex, statusInfoXml, "AddStatusUpdate"));
                throw GetFaultException(ex, "AddStatusUpdate");
            }

            return true;
        }
        /// <summary>
        /// Receive an event
        /// </summary>
        /// <param name="eventInfoXml"></param>
        /// <returns></returns>
        public int ReceiveEvents(string eventInfoXml)
        {
            // Counts messages walked through the loop, queued or not, and is returned to the
            // sender. On a full queue the count reached so far is returned, and the reply is still
            // delayed by _responseDelaySeconds.
            int numOfEventProcessed = 0;

            try
            {
                _tracer.Trace("ReceiveEvents entered (Queueing)");
                // The whole payload is written to the trace before parsing.
                _tracer.Trace(string.Format("Received XML:{0}{1}", Environment.NewLine, eventInfoXml));
                var workstationMessageParser = new WorkstationMessageParser();
                var workstationMessages = workstationMessageParser.ParseLogEvents(eventInfoXml);

                //In PRO 5.4, added for StabilizerEnabler.
                if (workstationMessages != null && workstationMessages.Count > 0)
                {
                    // The batch is judged by its first message's workstation id, so all its
                    // messages are kept or dropped together. An excluded workstation returns 0 at
                    // once, with nothing counted and no reply delay.
                    if (IsWorkstationToExcludeEvent(workstationMessages[0].WorkstationId.ToString()))
                    {
                        return 0;
                    }

                    //In PRO 6.4, added
                    if(!IsWorkstationToIncludeEvent(workstationMessages[0].WorkstationId.ToString()))
                    {
                        // With an include list set, a workstation not on it also ends the call
                        // with 0. An empty workstation id always does, because the include check
                        // rejects empty ids while the exclude check ignores them.
                        return 0;
                    }
                }
                
                // An empty batch skips the checks above and returns 0 after the delay.
                foreach (WorkstationMessage workstationMessage in workstationMessages)
                {
                    lock (_lock)
                    {
                        if (workstationMessage != null)
                        {
                            // With the stabilizer on, each message is parsed, counted and reported
                            // as processed but never queued.
                            lock (_centralMessageQueue)
                            {
                                //In PRO 5.4 new feature, supports runtime configuration of events.
                                if (m_bStabilizeEvents)
                                {
                                    //Do not queue the event.

                                }
                                else
                                {
                                    // Exclusion wins over inclusion: an excluded product is
                                    // dropped even if it is also listed for inclusion. Ids compare
                                    // upper-cased, so a configured abc matches a product id whose
                                    // text is Abc.
                                    if (!IsProductToExcludeEvent(workstationMessage.EventMessage.EventId.ProductId.ToString()))
                                    {
                                        //In PRO 6.4, added
                                        //Only queue the messages that belong to specific products.
                                        if(IsProductToIncludeEvent(workstationMessage.EventMessage.EventId.ProductId.ToString()))
                                        {
                                            // EnqueueMessage can throw MessageQueueFullException,
                                            // which ends the loop. Messages queued earlier stay
                                            // queued, and neither the counter nor the returned
                                            // count includes the message that failed.
                                            _centralMessageQueue.EnqueueMessage(workstationMessage);
                                        }
                                    }
                                }
                            }
                        }

                        _totalEventsReceived += 1;
                    }

                    numOfEventProcessed++; //return the total number of events processed.
                }
            }
            catch (MessageQueueFullException mqfe)
            {
                // A full queue is traced as a warning only, so the sender receives the partial
                // count instead of a fault.
                _tracer.Warning("In EventReceiver.ReceiveEvents. Message queue is full.", mqfe);
            }
            catch (Exception ex)
            {
                _tracer.Error("Got unexpected exception in ReceiveEvents: " + GetExceptionString(ex, eventInfoXml, "ReceiveEvents"));

                // Any other failure becomes a fault carrying only the method name; the full detail
                // stays in the server trace.
                throw GetFaultException(ex, "ReceiveEvents");
            }

            //Delay response being returned to help load favor process other message on the server-side.
            Thread.Sleep(_responseDelaySeconds * 1000);

            return numOfEventProcessed;
        }
        /// <summary>
        /// Receive a status
        /// </summary>
        /// <param name="statusInfoXml"></param>
        /// <returns></returns>
        public int ReceiveStatus(string statusInfoXml)
        {
            // Mirrors ReceiveEvents for status payloads, with one extra batch-level product check
            // before the per-message loop.
            int numOfStatusProcessed = 0;

            try
            {
                _tracer.Trace("ReceiveStatus entered (Queueing)");
                _tracer.Trace(string.Format("Received XML:{0}{1}", Environment.NewLine, statusInfoXml));
                var workstationMessageParser = new WorkstationMessageParser();
                var workstationMessages = workstationMessageParser.ParseStatusMessages(statusInfoXml);

                //In PRO 5.4, added for StabilizerEnabler.
                if (workstationMessages != null && workstationMessages.Count > 0)
                {
                    // As in ReceiveEvents, the first message's workstation decides for the whole
                    // batch, and a rejected batch returns 0 at once without delay.
                    if (IsWorkstationToExcludeStatus(workstationMessages[0].WorkstationId.ToString()))
                    {
                        return 0;
                    }

                    //In PRO 6.4, added
                    if(!IsWorkstationToIncludeStatus(workstationMessages[0].WorkstationId.ToString()))
                    {
                        return 0;
                    }
                }

                // A batch of exactly two messages is checked as a whole. If any of its messages
                // belongs to an excluded product, nothing is queued or counted, and 2 is returned
                // without the delay. Other batch sizes go straight to the per-message checks.
                if (workstationMessages != null && workstationMessages.Count == 2)  //There is a "Machine ID" info
                {
                    foreach (var ws in workstationMessages)
                    {
                        if (IsProductToExcludeStatus(ws.StatusMessage.StatusItems))
                        {
                            return 2;  //Do not process this message.
                        }
                    }
                }
                
                foreach (WorkstationMessage workstationMessage in workstationMessages)
                {
                    lock (_lock)
                    {
                        if (workstationMessage != null)
                        {
                            // With the stabilizer on, statuses are counted and reported as
                            // processed but not queued.
                            lock (_centralMessageQueue)
                            {
                                //In PRO 5.4 new feature, supports runtime configuration of statuses.
                                if (m_bStabilizeStatus)
                                {
                                    //Do not queue the status.
                                }
                                else
                                {
                                    //In PRO 5.4, to exclude product statuses events, no queue the messages in this case.
                                    if (IsProductToExcludeStatus(workstationMessage.StatusMessage.StatusItems))
                                    {
                                        //Do not queue the messages
                                        
                                    }
                                    else
                                    {
                                        //In PRO 6.4, added 
                                        //Only queue the messages that belongs to the workstations and products
                                        if(IsProductToIncludeStatus(workstationMessage.StatusMessage.StatusItems))
                                        {
                                            // Reached only when the first status item's product is
                                            // not excluded and is either on the include list or no
                                            // include list is set. A message with no status items
                                            // fails the include check and is not queued.
                                            _centralMessageQueue.EnqueueMessage(workstationMessage);
                                        }
                                    }
                                }
                            }
                        }

                        _totalStatusesReceived += 1;
                    }
                    numOfStatusProcessed++; //return the total number of status processed.
                }
            }
            catch (MessageQueueFullException mqfe)
            {
                // As with events, a full queue returns the count reached so far rather than a
                // fault.
                _tracer.Warning("In EventReceiver.ReceiveStatus. Message queue is full.", mqfe);
            }
            catch (Exception ex)
            {
                _tracer.Error("Unexpected exceptoin in ReceiveStatus(): " + GetExceptionString(ex, statusInfoXml, "ReceiveStatus"));
                throw GetFaultException(ex, "ReceiveStatus");
            }

            //Delay response being returned to help load favor process other message on the server-side.
            Thread.Sleep(_responseDelaySeconds * 1000);
            _tracer.Trace("Leaving AddStatusUpdate(), returning numOfStatusProcessed = " + numOfStatusProcessed);
            return numOfStatusProcessed;
        }

        /// <summary>
        /// Receive a status to validate the installed product list
        /// It only supports the acknowledge core and frozne core flag
        /// </summary>
        /// <param name="productsInfoXml"></param>
        /// <returns></returns>
        public bool VerifyInstalledProducts(string productsInfoXml)
        {
            // Reconciles the stored product-installed bit with the product list a workstation
            // reports. For each product that has stored status, the bit is set if the product is
            // in the reported list and cleared if it is not. Returns true once a workstation id is
            // parsed, even if the list is null or nothing is stored.
            bool bRet = false;
            try
            {
                _tracer.Trace("VerifyInstalledProducts entered ");
                _tracer.Trace(string.Format("Received productsInfoXml:\r\n{0}", productsInfoXml));

                
                var workstationMessageParser = new WorkstationMessageParser();
                WorkstationId wId = null;
                // The parser fills wId from the same payload; a null wId skips all work and leaves
                // the result false.
                List<ProductId> listInstalledProductIds = workstationMessageParser.ParseProductsInfo(productsInfoXml, out wId);
                if(wId != null)
                {
                    if(listInstalledProductIds != null)
                    {
                        // The data store access is disposed when this block ends, including when
                        // an exception leaves it.
                        using (DataStoreAccessBase dataStoreAccess = ConsoleDataStoreAccess.CreateServerDataStoreAccess(false))
                        {
                            StatusDataResult result = dataStoreAccess.GetStatusData(new List<WorkstationId> { wId });
                            // A workstation with no stored status changes nothing.
                            if (result.Data.ContainsKey(wId))
                            {
                                WorkstationStatus workstationStatus = result.Data[wId];
                                // Products come from the stored status, not from the reported
                                // list, so a reported product with no stored status gains nothing
                                // here.
                                var StatusItemsByProduct = workstationStatus.GetStatusItemsByProduct();
                                foreach (KeyValuePair<ProductId, List<StatusItem>> kvp in StatusItemsByProduct)
                                {
                                    ProductId productId = kvp.Key;
                                    List<StatusItem> productStatusItems = StatusItemsByProduct[productId];
                                    
                                    StatusItem si = null;
                                    bool bProductInstalled = false;
                                    // A product with no items keeps si null and is left untouched
                                    // in both branches below.
                                    if(productStatusItems.Count > 0)
                                    {
                                        // Picks the first item whose id contains the text
                                        // StatusFlags. Without such an item, or when its value is
                                        // null, the product is left untouched below.
                                        si = productStatusItems.Where(P => P.StatusItemId.Id.Contains("StatusFlags")).FirstOrDefault();
                                        if(si != null && si.Value != null)
                                        {
                                            // The stored value is cast to the flags enum and
                                            // masked, so only the ProductInstalled bit decides the
                                            // result; other set bits do not matter.
                                            bProductInstalled = (((ObvilixStatusFlags)si.Value) & ObvilixStatusFlags.ProductInstalled) == ObvilixStatusFlags.ProductInstalled;
                                            _tracer.Trace("***### Got StatusFlag for product : " + productId + ", flage: " + si.Value + ", bProductInstalled: " + bProductInstalled);
                                        }
                                    }

                                    //Verify the installed products
                                    if (listInstalledProductIds.Contains(productId))
                                    {
                                        // The product is in the reported list, so its bit should
                                        // be set.
                                        _tracer.Trace("***### Found installed product : " + productId + ", bProductInstalled: " + bProductInstalled);
                                        // Writes only when the stored bit disagrees with the
                                        // report, so a product that is already correct causes no
                                        // store update.
                                        if(si != null && si.Value != null && bProductInstalled == false)
                                        {
                                            // The flags item is swapped for a new one with the
                                            // same id and type and the new value. Taking
                                            // ProductInstalled as 2 for illustration, a stored 5
                                            // becomes 7.
                                            workstationStatus.StatusItems.Remove(si);

                                            //Turn the flag on, becaue this product has been instalaled
                                            int val = (int)(((ObvilixStatusFlags)si.Value) | ObvilixStatusFlags.ProductInstalled);

                                            si = new StatusItem(si.StatusItemId, si.ItemType, val);
                                            workstationStatus.StatusItems.Add(si);
                                            lock (_lock)
                                            {
                                                // Each corrected product writes the whole
                                                // workstation status at once under the shared lock,
                                                // so one call can write several times; later writes
                                                // carry the earlier swaps because the same status
                                                // object is reused.
                                                dataStoreAccess.UpdateStatus(workstationStatus);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The product is absent from the report, so its bit should
                                        // be cleared.
                                        _tracer.Trace("***### Not found installed product : " + productId + ", bProductInstalled: " + bProductInstalled);
                                        if (si != null && si.Value != null && (bProductInstalled == true))
                                        {
                                            // Clearing uses AND with the complement of the bit.
                                            // Taking the bit as 2 again, a stored 7 becomes 5 and
                                            // the other bits survive.
                                            workstationStatus.StatusItems.Remove(si);

                                            //Turn the flag off, because this product not be instalaled
                                            int val = (int)(((ObvilixStatusFlags)si.Value) & ~ObvilixStatusFlags.ProductInstalled);

                                            si = new StatusItem(si.StatusItemId, si.ItemType, val);
                                            workstationStatus.StatusItems.Add(si);
                                            lock (_lock)
                                            {
                                                dataStoreAccess.UpdateStatus(workstationStatus);
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                    {
                        bRet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _tracer.Error("Unexpected exceptoin in VerifyInstalledProducts(): " + GetExceptionString(ex, productsInfoXml, "VerifyInstalledProducts"));
                throw GetFaultException(ex, "VerifyInstalledProducts");
            }
            return bRet;
        }


        /// <summary>
        /// Replaces the value of the stored machine id status item under the old workstation id
        /// with the new id's text. Returns true only after that write; a failed parse, a null id,
        /// equal ids, no stored status or no machine id item with a value all return false. Unlike
        /// the other contract methods, exceptions are traced and turned into false rather than a
        /// fault.
        /// </summary>
        public bool UpdateWorkstationId(string wksIdInfo)
        {
            bool bRet = false;
            try
            {
                _tracer.Trace("UpdateWorkstationId entered ");
                _tracer.Trace(string.Format("Received wksIdInfoXml:\r\n{0}", wksIdInfo));
                WorkstationId oldWksId = null;
                WorkstationId newWksId = null;
                WorkstationId machineWId = null;
                var workstationMessageParser = new WorkstationMessageParser();
                if ( workstationMessageParser.ParseWksIdInfo(wksIdInfo, out oldWksId, out newWksId, out machineWId) == true)
                {
                    if(oldWksId != null && newWksId != null)
                    {
                        if(oldWksId.Equals(newWksId) == false)
                        {
                            using (DataStoreAccessBase dataStoreAccess = ConsoleDataStoreAccess.CreateServerDataStoreAccess(false))
                            {
                                // Only status for the core product id constant is fetched, so the
                                // machine id item is looked for among that product's items.
                                StatusDataResult result = dataStoreAccess.GetStatusData(ObvilixCoreConstants.CoreLoadinProductId, new List<WorkstationId> { oldWksId});
                                if (result.Data.ContainsKey(oldWksId))
                                {
                                    var workstationStatus = result.Data[oldWksId];
                                    if (workstationStatus != null)
                                    {
                                        // Matches items whose id contains the text MachineId; only
                                        // the first match is replaced.
                                        var statusItems = from item in workstationStatus.StatusItems where item.StatusItemId.Id.Contains("MachineId") select item;
                                        if (statusItems != null)
                                        {
                                            var statusItem = statusItems.FirstOrDefault();
                                            if (statusItem != null && statusItem.Value != null)
                                            {
                                                workstationStatus.StatusItems.Remove(statusItem);

                                                // add item with new wks Id
                                                StatusItem newStatusItem = new StatusItem(statusItem.StatusItemId, statusItem.ItemType, (object)(newWksId.ToString()));
                                                // The new value is the string form of the new
                                                // workstation id, keeping the item's id and type.
                                                workstationStatus.StatusItems.Add(newStatusItem);

                                                lock (_lock)
                                                {
                                                    // Written under the shared lock, like the other
                                                    // store updates in this class.
                                                    dataStoreAccess.UpdateStatus(workstationStatus);
                                                }
                                                bRet = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged as an error and swallowed, so the caller sees false.
                _tracer.Error("Got an exceptoin in EventReceiver::UpdateWorkstationId " + GetExceptionString(ex, wksIdInfo, "UpdateWorkstationId"));
            }
            return bRet;
        }
        #endregion

        #region Private methods of EventReceiver
        
        /// <summary>
        /// PRO 5.4, Added for Stabilizer to exclude some products to be processed.
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        private bool IsProductToExcludeEvent(string productId)
        {
            // Case-insensitive membership test against the upper-cased exclusion list. An empty
            // list yields false, and so does any exception, such as a null id, so errors let the
            // event through.
            try
            {
                if (m_productsToExcludeEvent != null && m_productsToExcludeEvent.Count > 0)
                {
                    if (m_productsToExcludeEvent.Contains(productId.ToUpper()))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("In EventReceiver.IsProductToExcludeEvent", ex);
            }

            return false;
        }

        /// <summary>
        /// The product is taken from the first status item, so a message whose items span products
        /// is judged by that first one. No items means not excluded.
        /// </summary>
        private bool IsProductToExcludeStatus(List<StatusItem> statusItems)
        {
            if (statusItems == null || statusItems.Count <= 0)
            {
                return false;
            }

            try
            {
                if (m_productsToExcludeStatus != null && m_productsToExcludeStatus.Count > 0)
                {
                    string strProductId = statusItems[0].StatusItemId.ProductId.ToString().ToUpper();
                    if (m_productsToExcludeStatus.Contains(strProductId))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                this._tracer.Trace("In EventReceiver.IsProductToExcludeStatus", ex);
            }

            return false;
        }

        /// <summary>
        /// A null or empty id is never excluded. Otherwise the id is upper-cased to match the list;
        /// for example, ws01 matches a configured WS01 or ws01, since configured entries are
        /// upper-cased on load.
        /// </summary>
        private bool IsWorkstationToExcludeStatus(string workstationId)
        {
            if (string.IsNullOrEmpty(workstationId))
            {
                return false;
            }

            try
            {
                if (m_workstationsToExcludeStatus != null && m_workstationsToExcludeStatus.Count > 0)
                {
                    workstationId = workstationId.ToUpper();
                    if (m_workstationsToExcludeStatus.Contains(workstationId))
                        return true;
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("In EventReceiver.IsWorkstationToExcludeStatus", ex);
            }

            return false;
        }

        /// <summary>
        /// Event counterpart of IsWorkstationToExcludeStatus, reading the list loaded from
        /// WorkstationsToExcludeEvent.
        /// </summary>
        private bool IsWorkstationToExcludeEvent(string workstationId)
        {
            if (string.IsNullOrEmpty(workstationId))
            {
                return false;
            }

            try
            {
                if (m_workstationsToExcludeEvent != null && m_workstationsToExcludeEvent.Count > 0)
                {
                    workstationId = workstationId.ToUpper();
                    if (m_workstationsToExcludeEvent.Contains(workstationId))
                        return true;
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("In EventReceiver.IsWorkstationToExcludeEvent", ex);
            }

            return false;
        }
        
        /// <summary>
        /// Splits the comma-separated setting and upper-cases each entry, so abc,Def gives ABC and
        /// DEF. Spaces are kept, so " Def" gives " DEF". A missing or empty setting, or a read
        /// failure, leaves the empty list.
        /// </summary>
        private List<string> GetProductsToExcludeEvent()
        {
            List<string> productsToExcludeEvent = new List<string>();
            try
            {
                var eventProducts = ConfigurationManager.AppSettings.Get("ProductsToExcludeEvent");
                if (!string.IsNullOrEmpty(eventProducts))
                {
                    productsToExcludeEvent = eventProducts.Split(',').Select(s => s.ToUpper()).ToList();
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("Got excepetion in EventReceiver.GetProductsToExcludeEvent()", ex);
            }

            return productsToExcludeEvent;
        }

        /// <summary>
        /// Same parsing as GetProductsToExcludeEvent, applied to the ProductsToExcludeStatus
        /// setting.
        /// </summary>
        private List<string> GetProductsToExcludeStatus()
        {
            List<string> productsToExcludeStatus = new List<string>();
            try
            {
                var statusProducts = ConfigurationManager.AppSettings.Get("ProductsToExcludeStatus");

                if (!string.IsNullOrEmpty(statusProducts))
                {
                    productsToExcludeStatus = statusProducts.Split(',').Select(s => s.ToUpper()).ToList();
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("Got excepetion in EventReceiver.GetProductsToExcludeStatus()", ex);
            }

            return productsToExcludeStatus;
        }

        /// <summary>
        /// bool.TryParse accepts true or false in any letter case. A missing or other value leaves
        /// false, so the event stabilizer is off unless the setting says otherwise.
        /// </summary>
        private bool GetStabilizeEventSetting()
        {
            string settingVal = ConfigurationManager.AppSettings.Get("LogEventStabilizer"); 

            bool retVal = false;
            bool.TryParse(settingVal, out retVal);
            return retVal;
        }

        /// <summary>
        /// Same parsing for the WriteStatusStabilizer setting; anything but a parsable true leaves
        /// status queuing on.
        /// </summary>
        private bool GetStabilizeStatusSetting()
        {
            string settingVal = ConfigurationManager.AppSettings.Get("WriteStatusStabilizer"); 

            bool retVal = false;
            bool.TryParse(settingVal, out retVal);
            return retVal;
       }

        /// <summary>
        /// Same split-and-upper-case parsing for the WorkstationsToExcludeStatus setting.
        /// </summary>
        private List<string> GetWorkstationsToExcludeStatus()
        {
            List<string> wksToExcludeStatus = new List<string>();
            try
            {
                var eventWks = ConfigurationManager.AppSettings.Get("WorkstationsToExcludeStatus");
                if (!string.IsNullOrEmpty(eventWks))
                {
                    //modified in PRO 5.4.1, to convert to upper-case.
                    wksToExcludeStatus = eventWks.Split(',').Select(s => s.ToUpper()).ToList();
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("Got excepetion in EventReceiver.GetWorkstationsToExcludeStatus()", ex);
            }

            return wksToExcludeStatus;
        }

        /// <summary>
        /// Same split-and-upper-case parsing for the WorkstationsToExcludeEvent setting.
        /// </summary>
        private List<string> GetWorkstationsToExcludeEvent()
        {
            List<string> wksToExcludeEvent = new List<string>();
            try
            {
                var eventWks = ConfigurationManager.AppSettings.Get("WorkstationsToExcludeEvent");
                if (!string.IsNullOrEmpty(eventWks))
                {
                    //modified in PRO 5.4.1, to convert to upper-case.
                    wksToExcludeEvent = eventWks.Split(',').Select(s => s.ToUpper()).ToList();
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("Got excepetion in EventReceiver.GetWorkstationsToExcludeEvent()", ex);
            }

            return wksToExcludeEvent;
        }
        
        /// <summary>
        /// PRO 6.4, Added for Stabilizer to include some products and workstations to be processed.
        /// </summary>
        /// <returns></returns>
        private List<string> GetProductsToIncludeStatus()
        {
            // An empty result means every product's status is allowed; see
            // IsProductToIncludeStatus.
            List<string> productsToIncludeStatus = new List<string>();
            try
            {
                var statusProducts = ConfigurationManager.AppSettings.Get("ProductsToIncludeStatus");

                if (!string.IsNullOrEmpty(statusProducts))
                {
                    productsToIncludeStatus = statusProducts.Split(',').Select(s => s.ToUpper()).ToList();
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("Got excepetion in EventReceiver.GetProductsToIncludeStatus()", ex);
            }

            return productsToIncludeStatus;
        }

        /// <summary>
        /// Same parsing for ProductsToIncludeEvent; an empty result lets every event product
        /// through.
        /// </summary>
        private List<string> GetProductsToIncludeEvent()
        {
            List<string> productsToIncludeEvent = new List<string>();
            try
            {
                var eventProducts = ConfigurationManager.AppSettings.Get("ProductsToIncludeEvent");
                if (!string.IsNullOrEmpty(eventProducts))
                {
                    productsToIncludeEvent = eventProducts.Split(',').Select(s => s.ToUpper()).ToList();
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("Got excepetion in EventReceiver.GetProductsToIncludeEvent()", ex);
            }

            return productsToIncludeEvent;
        }

        /// <summary>
        /// Inclusion is the default: with no include list, or when the check throws, the result
        /// stays true. Only an empty status item list returns false, which keeps such messages out
        /// of the queue.
        /// </summary>
        private bool IsProductToIncludeStatus(List<StatusItem> statusItems)
        {
            if (statusItems == null || statusItems.Count <= 0)
            {
                return false;
            }

            bool bInclude = true; //Default is to include
            try
            {
                // In the case that no any products are configured to be included, default is to include all products.
                if (m_productsToIncludeStatus != null && m_productsToIncludeStatus.Count > 0)
                {
                    string strProductId = statusItems[0].StatusItemId.ProductId.ToString().ToUpper();
                    if (m_productsToIncludeStatus.Contains(strProductId))
                    {
                        bInclude = true;
                    }
                    else
                    {
                        bInclude = false;
                    }
                }
            }
            catch (Exception ex)
            {
                this._tracer.Trace("In EventReceiver.IsProductToIncludeStatus", ex);
            }

            return bInclude;
        }

        /// <summary>
        /// Unlike the status variant there is no empty-input guard; a null product id throws, is
        /// traced, and the default true stands.
        /// </summary>
        private bool IsProductToIncludeEvent(string productId)
        {
            bool bInclude = true; //Default is to include
            try
            {
                // In the case that no any product are configured to be included, default is to include all products.
                if (m_productsToIncludeEvent != null && m_productsToIncludeEvent.Count > 0)
                {
                    if (m_productsToIncludeEvent.Contains(productId.ToUpper()))
                    {
                        bInclude = true;
                    }
                    else
                    {
                        bInclude = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("In EventReceiver.IsProductToIncludeEvent", ex);
            }

            return bInclude;
        }

        /// <summary>
        /// Same split-and-upper-case parsing for the WorkstationsToIncludeStatus setting.
        /// </summary>
        private List<string> GetWorkstationsToIncludeStatus()
        {
            List<string> wksToIncludeStatus = new List<string>();
            try
            {
                var eventWks = ConfigurationManager.AppSettings.Get("WorkstationsToIncludeStatus");
                if (!string.IsNullOrEmpty(eventWks))
                {
                    //modified in PRO 5.4.1, to convert to upper-case.
                    wksToIncludeStatus = eventWks.Split(',').Select(s => s.ToUpper()).ToList();
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("Got excepetion in EventReceiver.GetWorkstationsToIncludeStatus()", ex);
            }

            return wksToIncludeStatus;
        }

        /// <summary>
        /// Same split-and-upper-case parsing for the WorkstationsToIncludeEvent setting.
        /// </summary>
        private List<string> GetWorkstationsToIncludeEvent()
        {
            List<string> wksToIncludeEvent = new List<string>();
            try
            {
                var eventWks = ConfigurationManager.AppSettings.Get("WorkstationsToIncludeEvent");
                if (!string.IsNullOrEmpty(eventWks))
                {
                    //modified in PRO 5.4.1, to convert to upper-case.
                    wksToIncludeEvent = eventWks.Split(',').Select(s => s.ToUpper()).ToList();
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("Got excepetion in EventReceiver.GetWorkstationsToExcludeEvent()", ex);
            }

            return wksToIncludeEvent;
        }

        /// <summary>
        /// An empty id returns false, so ReceiveStatus drops that batch even when no include list
        /// is configured. Otherwise an empty list lets every workstation pass, and a set list
        /// passes only upper-cased matches.
        /// </summary>
        private bool IsWorkstationToIncludeStatus(string workstationId)
        {
            if (string.IsNullOrEmpty(workstationId))
            {
                return false;
            }

            bool bInclude = true; //Default is to include
            try
            {
                // In the case that no workstation id are configured to be included, default is to include all workstations.
                if (m_workstationsToIncludeStatus != null && m_workstationsToIncludeStatus.Count > 0)
                {
                    workstationId = workstationId.ToUpper();
                    if (m_workstationsToIncludeStatus.Contains(workstationId))
                    {
                        bInclude = true;
                    }
                    else
                    {
                        bInclude = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("In EventReceiver.IsWorkstationToIncludeStatus", ex);
            }

            return bInclude;
        }

        /// <summary>
        /// Event counterpart of IsWorkstationToIncludeStatus with the same rules: an empty id is
        /// rejected and an empty list passes all.
        /// </summary>
        private bool IsWorkstationToIncludeEvent(string workstationId)
        {
            if (string.IsNullOrEmpty(workstationId))
            {
                return false;
            }

            bool bInclude = true; //Default is to include
            try
            {
                // In the case that no workstation id are configured to be included, default is to include all workstations.
                if (m_workstationsToIncludeEvent != null && m_workstationsToIncludeEvent.Count > 0)
                {
                    workstationId = workstationId.ToUpper();
                    if (m_workstationsToIncludeEvent.Contains(workstationId))
                    {
                        bInclude = true;
                    }
                    else
                    {
                        bInclude = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _tracer.Trace("In EventReceiver.IsWorkstationToIncludeEvent", ex);
            }

            return bInclude;
        }

        /// <summary>
        /// 0 return number of statuses received.</br> 
        /// 1 return number of events received. </br> 
        /// 2. reset both event and status counters to zero. </br> 
        /// 3. Force an immediate exist of the service. </br> 
        /// 4. prams == amount of time in seconds to cause artificial delay in returning to sender. used in testing to simulate blockage.</br> 
        /// </summary>
        /// <param name="cmd">0 to 4 as described above.</param>
        /// <param name="param">additional param used only when cmd = 4 </param>
        /// <returns></returns>
        public int UnitTestControl(int cmd, int param)
        {
            // Runs under the shared lock, so a count read here never interleaves with an
            // increment. Commands 2 to 4 return 0, and an unknown command throws
            // NotImplementedException to the caller.
            int res = 0;
            lock (_lock)
            {
                switch (cmd)
                {
                    case 0:
                        res = _totalStatusesReceived;
                        break;
                    case 1:
                        res = _totalEventsReceived;
                        break;
                    case 2:
                        // Both counters are cleared inside the same lock, so no increment lands
                        // between the two resets.
                        ResetCounterOfStatusAndEventMsg();
                        break;
                    case 3:
                        // Sets the host-supplied event; an AutoResetEvent releases a single waiter
                        // and then resets itself.
                        _shutdownEvent.Set();
                        break;
                    case 4:
                        // The new value applies from the next Receive call's reply onward.
                        _responseDelaySeconds = param;
                        break;
                    default:
                        throw new NotImplementedException("bad command in UnitTestControl");
                }
            }
            return res;
        }
        private void ResetCounterOfStatusAndEventMsg()
        {
            _totalEventsReceived = 0;
            _totalStatusesReceived = 0;
        }
        #endregion

        #region Back to Server. comunicate error to client

        /// <summary>
        /// Builds a fault whose reason and fault code are both the method name and whose detail is
        /// null. The exception is not placed in the fault, so callers trace it first.
        /// </summary>
        private FaultException<ExceptionDetail> GetFaultException<T>(T ex, string methodName) where T : Exception
        {
            string reason = methodName;
            var exceptionDetail = (ExceptionDetail)null;
            var exceptionDetailFault = new FaultException<ExceptionDetail>(exceptionDetail, reason, new FaultCode(methodName));

            return exceptionDetailFault;
        }

        /// <summary>
        /// Builds the multi-line trace text: method, exception type and message, the inner message
        /// when present, the stack trace and the received payload. The payload is labelled
        /// statusInfoXml for every caller.
        /// </summary>
        private string GetExceptionString(Exception ex, string receivedXML, string methodName)
        {
            string strException = "Exception in " + methodName + ". \r\n";
            strException += "Exception type: " + ex.GetType().ToString() + "\r\n";
            strException += "Exception message: " + ex.Message + "\r\n";
            if (ex.InnerException != null && ex.InnerException.Message != null)
            {
                strException += "Inner Exception message: " + ex.InnerException.Message + "\r\n";
            }
            strException += "Exception StackTrace: " + Environment.NewLine + ex.StackTrace + Environment.NewLine + Environment.NewLine;
            strException += "Offending statusInfoXml: " + receivedXML + "\r\n";

            return strException;
        }

        #endregion
    }
}
