/*
 * Receives workstation events, status updates, installed-product lists and workstation-ID changes
 * as XML through a single-instance, multi-threaded service contract, and writes them straight to
 * the data store. Each batch method parses the XML with WorkstationMessageParser and borrows one
 * DataStoreAccessHelper from the shared pool. It writes each message while holding the shared lock
 * and returns the helper in a finally block. A data-store error on one message goes to
 * HandleEventException or HandleStatusException: duplicate-key, deadlock, schema and
 * unknown-product errors are ignored, and any other error is rethrown. An exception that escapes a
 * method is logged together with the XML and turned into a FaultException, and UnitTestControl
 * reads or resets the counters or signals shutdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.EventReceiver;

namespace Obvilix.Console.EventReceiverWebService
{
    /// <summary>
    /// One instance serves all calls and calls may run in parallel, so the counters and every
    /// data-store write are guarded by _lock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class EventReceiverDirectToDb : IEventReceiverContract
    {
        /// <summary>
        /// Bit 64 (0x40) of a product's StatusFlags value marks the product as installed;
        /// VerifyInstalledProducts sets or clears only this bit, e.g. flags 5 become 69 and 69
        /// become 5.
        /// </summary>
        private const int c_productInstalledFlag = 64;

        /// <summary>
        /// Supplied by the host; only UnitTestControl command 3 signals it.
        /// </summary>
        private AutoResetEvent _shutdownEvent;
        /// <summary>
        /// Counts every entry of every parsed event batch, including null entries and entries whose
        /// write error was ignored; read and reset only under _lock.
        /// </summary>
        private int _totalEventsReceived;
        /// <summary>
        /// Status counterpart of _totalEventsReceived, with the same counting and locking rules.
        /// </summary>
        private int _totalStatusesReceived;
        /// <summary>
        /// Shared pool of data-store helpers; each batch method takes one with WaitOne and must
        /// hand it back with Release.
        /// </summary>
        private DataStorePool _dataStorePool;
        private Obvilix.Console.Common.Tracing _tracer = new Obvilix.Console.Common.Tracing("CoreConsole", "SoapReceiver");
        /// <summary>
        /// Serializes data-store writes and counter updates across concurrent service calls.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// A null pool makes every later batch call fail, and that failure reaches the caller as a
        /// fault.
        /// </summary>
        public EventReceiverDirectToDb(AutoResetEvent shutdownEvent, DataStorePool pool)
        {
            lock (_lock)
            {
                _shutdownEvent = shutdownEvent;
                _dataStorePool = pool;
            }
        }

        ~EventReceiverDirectToDb()
        {
        }

        /// <summary>
        /// Writes each parsed event through one pooled helper. If a DataStoreException is not
        /// ignored, the batch ends there: earlier events stay written, later ones are skipped, and
        /// the caller receives a fault.
        /// </summary>
        public void AddLogEvent(string eventInfoXml)
        {
            _tracer.Trace("AddLogEvent entered (DirectToDb)");
            try
            {
                WorkstationMessageParser parser = new WorkstationMessageParser();
                List<WorkstationMessage> messages = parser.ParseLogEvents(eventInfoXml);
                // WaitOne may block until a helper is free; a null result is treated as a failure
                // and reported to the caller as a fault.
                DataStoreAccessHelper dsah = _dataStorePool.WaitOne();
                if (dsah == null)
                {
                    throw new InvalidOperationException();
                }
                try
                {
                    foreach (WorkstationMessage message in messages)
                    {
                        // Locking per message means writes from concurrent calls run one at a
                        // time, while each batch still writes its own messages in order.
                        lock (_lock)
                        {
                            // Null entries are skipped, but they are still counted below.
                            if (message != null)
                            {
                                try
                                {
                                    dsah.LogProductEvent(message.WorkstationId, message.EventMessage);
                                }
                                catch (DataStoreException dsEx)
                                {
                                    // Returns normally for an ignorable error, so the loop
                                    // continues; any other error is thrown as a ConsoleException
                                    // to the outer catch.
                                    HandleEventException(message, dsEx);
                                }
                            }
                            _totalEventsReceived++;
                        }
                    }
                }
                finally
                {
                    // Runs even when a write throws, so the helper always goes back to the pool.
                    _dataStorePool.Release(dsah);
                }
            }
            catch (Exception ex)
            {
                _tracer.Warning(GetExceptionString(ex, eventInfoXml, "AddLogEvent"));
                // The caller's fault carries only the method name as reason and code; the details
                // appear only in the trace.
                throw GetFaultException(ex, "AddLogEvent");
            }
        }   // End of AddLogEvent()

        /// <summary>
        /// Same flow as AddLogEvent, but for status XML; returns true whenever no exception
        /// escapes, including for an empty batch.
        /// </summary>
        public bool AddStatusUpdate(string statusInfoXml)
        {
            _tracer.Trace("AddStatusUpdate entered (DirectToDb)");
            try
            {
                WorkstationMessageParser parser = new WorkstationMessageParser();
                List<WorkstationMessage> messages = parser.ParseStatusMessages(statusInfoXml);
                DataStoreAccessHelper dsah = _dataStorePool.WaitOne();
                if (dsah == null)
                {
                    throw new InvalidOperationException();
                }
                try
                {
                    foreach (WorkstationMessage message in messages)
                    {
                        lock (_lock)
                        {
                            if (message != null)
                            {
                                try
                                {
                                    dsah.UpdateStatus(message.StatusMessage);
                                }
                                catch (DataStoreException dsEx)
                                {
                                    // A status write error that is not ignored ends the batch here
                                    // and becomes a fault.
                                    HandleStatusException(message, dsEx);
                                }
                            }
                            _totalStatusesReceived++;
                        }
                    }
                }
                finally
                {
                    _dataStorePool.Release(dsah);
                }
            }
            catch (Exception ex)
            {
                _tracer.Warning(GetExceptionString(ex, statusInfoXml, "AddStatusUpdate"));
                throw GetFaultException(ex, "AddStatusUpdate");
            }
            return true;
        }   // End of AddStatusUpdate()

        /// <summary>
        /// Same write loop as AddLogEvent, but returns how many parsed entries were handled,
        /// counting null and ignored ones; e.g. a batch of three entries with one duplicate event
        /// returns 3.
        /// </summary>
        public int ReceiveEvents(string eventInfoXml)
        {
            int numOfEventsProcessed = 0;
            _tracer.Trace("ReceiveEvents entered (DirectToDb)");
            try
            {
                WorkstationMessageParser parser = new WorkstationMessageParser();
                List<WorkstationMessage> messages = parser.ParseLogEvents(eventInfoXml);
                DataStoreAccessHelper dsah = _dataStorePool.WaitOne();
                if (dsah == null)
                {
                    throw new InvalidOperationException();
                }
                try
                {
                    foreach (WorkstationMessage message in messages)
                    {
                        lock (_lock)
                        {
                            if (message != null)
                            {
                                try
                                {
                                    dsah.LogProductEvent(message.WorkstationId, message.EventMessage);
                                }
                                catch (DataStoreException dsEx)
                                {
                                    HandleEventException(message, dsEx);
                                }
                            }
                            _totalEventsReceived++;
                        }
                        // Counted outside the lock because this local count belongs to this call
                        // only.
                        numOfEventsProcessed++;
                    }
                }
                finally
                {
                    _dataStorePool.Release(dsah);
                }
            }
            catch (MessageQueueFullException queueFullEx)
            {
                // A MessageQueueFullException is only logged; the method then returns the count
                // reached so far instead of faulting.
                _tracer.Warning("In EventReceiverDirectToDb.ReceiveEvents. Message queue is full.", queueFullEx);
            }
            catch (Exception ex)
            {
                _tracer.Error("Got unexpected exception in ReceiveEvents: " + GetExceptionString(ex, eventInfoXml, "ReceiveEvents"));
                throw GetFaultException(ex, "ReceiveEvents");
            }
            return numOfEventsProcessed;
        }   // End of ReceiveEvents()

        /// <summary>
        /// Status counterpart of ReceiveEvents: it returns the number of parsed status entries
        /// handled, and a full message queue is logged rather than faulted.
        /// </summary>
        public int ReceiveStatus(string statusInfoXml)
        {
            int numOfStatusProcessed = 0;
            _tracer.Trace("ReceiveStatus entered (DirectToDb)");
            try
            {
                WorkstationMessageParser parser = new WorkstationMessageParser();
                List<WorkstationMessage> messages = parser.ParseStatusMessages(statusInfoXml);
                DataStoreAccessHelper dsah = _dataStorePool.WaitOne();
                if (dsah == null)
                {
                    throw new InvalidOperationException();
                }
                try
                {
                    foreach (WorkstationMessage message in messages)
                    {
                        lock (_lock)
                        {
                            if (message != null)
                            {
                                try
                                {
                                    dsah.UpdateStatus(message.StatusMessage);
                                }
                                catch (DataStoreException dsEx)
                                {
                                    HandleStatusException(message, dsEx);
                                }
                            }
                            _totalStatusesReceived++;
                        }
                        numOfStatusProcessed++;
                    }
                }
                finally
                {
                    _dataStorePool.Release(dsah);
                }
            }
            catch (MessageQueueFullException queueFullEx)
            {
                _tracer.Warning("In EventReceiverDirectToDb.ReceiveStatus. Message queue is full.", queueFullEx);
            }
            catch (Exception ex)
            {
                _tracer.Error("Unexpected exceptoin in ReceiveStatus(): " + GetExceptionString(ex, statusInfoXml, "ReceiveStatus"));
                throw GetFaultException(ex, "ReceiveStatus");
            }
            _tracer.Trace("Leaving AddStatusUpdate(), returning numOfStatusProcessed = " + numOfStatusProcessed.ToString());
            return numOfStatusProcessed;
        }   // End of ReceiveStatus()

        /// <summary>
        /// Brings the installed bit of each product's StatusFlags item in the stored status into
        /// line with the product list the workstation reports. Returns true once a workstation ID
        /// is parsed, even if the list is null, no helper is free or nothing is stored; returns
        /// false only when no ID is parsed. Other failures become faults.
        /// </summary>
        public bool VerifyInstalledProducts(string productsInfoXml)
        {
            bool retVal = false;
            try
            {
                _tracer.Trace("VerifyInstalledProducts entered ");
                _tracer.Trace(String.Format("Received productsInfoXml:\r\n{0}", productsInfoXml));
                WorkstationMessageParser parser = new WorkstationMessageParser();
                WorkstationId wksId = null;
                // Fills wksId from the same XML; the ID and the product list are checked
                // separately below.
                List<ProductId> installedProducts = parser.ParseProductsInfo(productsInfoXml, out wksId);
                if (wksId != null)
                {
                    if (installedProducts != null)
                    {
                        DataStoreAccessHelper dsah = _dataStorePool.WaitOne();
                        // With no helper available, reconciliation is skipped without a trace, and
                        // the method still returns true.
                        if (dsah != null)
                        {
                            try
                            {
                                // Reads the stored status for this single workstation; if none is
                                // stored, nothing is changed.
                                StatusDataResult statusData = dsah.GetStatusData(new List<WorkstationId>() { wksId });
                                if (statusData.Data.ContainsKey(wksId))
                                {
                                    WorkstationStatus status = statusData.Data[wksId];
                                    // Only products already present in the stored status are
                                    // examined; reported products with no stored items are not
                                    // added.
                                    Dictionary<ProductId, List<StatusItem>> itemsByProduct = status.GetStatusItemsByProduct();
                                    foreach (KeyValuePair<ProductId, List<StatusItem>> entry in itemsByProduct)
                                    {
                                        ProductId productId = entry.Key;
                                        List<StatusItem> productItems = itemsByProduct[productId];
                                        StatusItem flagsItem = null;
                                        bool productInstalled = false;
                                        if (productItems.Count > 0)
                                        {
                                            // Takes the first item whose ID contains StatusFlags;
                                            // with no such item, or a null value, the product
                                            // counts as not installed and is left unchanged.
                                            flagsItem = productItems.Where(item => item.StatusItemId.Id.Contains("StatusFlags")).FirstOrDefault();
                                            if (flagsItem != null && flagsItem.Value != null)
                                            {
                                                // Example: flags 70 & 64 = 64, so the product is
                                                // installed; flags 6 & 64 = 0, so it is not.
                                                productInstalled = ((int)(ObvilixStatusFlags)flagsItem.Value & c_productInstalledFlag) == c_productInstalledFlag;
                                                _tracer.Trace("***### Got StatusFlag for product : " + productId + ", flage: " + flagsItem.Value +
                                                    ", bProductInstalled: " + productInstalled.ToString());
                                            }
                                        }

                                        // Reported as installed: only a stored flag with the bit
                                        // clear is rewritten.
                                        if (installedProducts.Contains(productId))
                                        {
                                            _tracer.Trace("***### Found installed product : " + productId + ", bProductInstalled: " + productInstalled.ToString());
                                            if (flagsItem != null && flagsItem.Value != null && !productInstalled)
                                            {
                                                // The item is removed and rebuilt with the same ID
                                                // and type and the new value, rather than edited in
                                                // place.
                                                status.StatusItems.Remove(flagsItem);
                                                // Example: 6 | 64 = 70.
                                                int newFlags = (int)(ObvilixStatusFlags)flagsItem.Value | c_productInstalledFlag;
                                                flagsItem = new StatusItem(flagsItem.StatusItemId, flagsItem.ItemType, newFlags);
                                                status.StatusItems.Add(flagsItem);
                                                // The whole workstation status is written once for
                                                // each changed product, under the lock that guards
                                                // all other writes.
                                                lock (_lock)
                                                {
                                                    dsah.UpdateStatus(status);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            _tracer.Trace("***### Not found installed product : " + productId + ", bProductInstalled: " + productInstalled.ToString());
                                            // Stored as installed but no longer reported: the bit
                                            // is cleared, e.g. 70 & ~64 = 6.
                                            if (flagsItem != null && flagsItem.Value != null && productInstalled)
                                            {
                                                status.StatusItems.Remove(flagsItem);
                                                int newFlags = (int)(ObvilixStatusFlags)flagsItem.Value & ~c_productInstalledFlag;
                                                flagsItem = new StatusItem(flagsItem.StatusItemId, flagsItem.ItemType, newFlags);
                                                status.StatusItems.Add(flagsItem);
                                                lock (_lock)
                                                {
                                                    dsah.UpdateStatus(status);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                // Returned to the pool on every path, including exceptions from
                                // the read or the writes.
                                _dataStorePool.Release(dsah);
                            }
                        }
                    }
                    // Set once the workstation ID is known, whether or not anything was found or
                    // changed.
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                _tracer.Error("Unexpected exceptoin in VerifyInstalledProducts(): " + GetExceptionString(ex, productsInfoXml, "VerifyInstalledProducts"));
                throw GetFaultException(ex, "VerifyInstalledProducts");
            }
            return retVal;
        }   // End of VerifyInstalledProducts()

        /// <summary>
        /// Moves a workstation to a new ID by rewriting the MachineId item in the core product's
        /// stored status under the old ID. Returns true only when such an item was found and
        /// written. A parse failure, equal IDs, missing status or any exception all return false;
        /// exceptions are logged and do not become faults.
        /// </summary>
        public bool UpdateWorkstationId(string wksIdInfo)
        {
            bool retVal = false;
            try
            {
                _tracer.Trace("UpdateWorkstationId entered ");
                _tracer.Trace(String.Format("Received wksIdInfoXml:\r\n{0}", wksIdInfo));
                WorkstationId oldWksId = null;
                WorkstationId newWksId = null;
                WorkstationId extraWksId = null;
                WorkstationMessageParser parser = new WorkstationMessageParser();
                // Both IDs must be parsed, present and different; otherwise nothing is read or
                // written.
                if (parser.ParseWksIdInfo(wksIdInfo, out oldWksId, out newWksId, out extraWksId) &&
                    oldWksId != null && newWksId != null && !oldWksId.Equals(newWksId))
                {
                    // Uses its own data-store access, disposed at the end of the block, instead of
                    // a helper from the pool.
                    using (DataStoreAccessBase dataStore = ConsoleDataStoreAccess.CreateServerDataStoreAccess(false))
                    {
                        // If the created access is not a DataStoreAccessHelper, the cast throws;
                        // the catch below logs it and the method returns false.
                        DataStoreAccessHelper dsah = (DataStoreAccessHelper)dataStore;
                        // Only the core product's status items stored under the old ID are read.
                        StatusDataResult statusData = dsah.GetStatusData(ObvilixCoreConstants.CoreLoadinProductId, new List<WorkstationId>() { oldWksId });
                        if (statusData.Data.ContainsKey(oldWksId))
                        {
                            WorkstationStatus status = statusData.Data[oldWksId];
                            if (status != null)
                            {
                                // Matches item IDs that contain MachineId; only the first match is
                                // replaced.
                                IEnumerable<StatusItem> machineIdItems = status.StatusItems.Where(item => item.StatusItemId.Id.Contains("MachineId"));
                                if (machineIdItems != null)
                                {
                                    StatusItem machineIdItem = machineIdItems.FirstOrDefault();
                                    if (machineIdItem != null && machineIdItem.Value != null)
                                    {
                                        status.StatusItems.Remove(machineIdItem);
                                        // The new value is the new ID's string form; the item ID
                                        // and item type stay the same.
                                        StatusItem newMachineIdItem = new StatusItem(machineIdItem.StatusItemId, machineIdItem.ItemType, newWksId.ToString());
                                        status.StatusItems.Add(newMachineIdItem);
                                        lock (_lock)
                                        {
                                            // The status is written under the workstation ID it
                                            // was read with; only the MachineId value differs.
                                            dsah.UpdateStatus(status);
                                        }
                                        retVal = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _tracer.Error("Got an exceptoin in EventReceiverDirectToDb::UpdateWorkstationId " + GetExceptionString(ex, wksIdInfo, "UpdateWorkstationId"));
            }
            return retVal;
        }   // End of UpdateWorkstationId()

        /// <summary>
        /// Command 0 returns the status count and 1 the event count. Command 2 resets both counts,
        /// 3 signals the shutdown event and 4 does nothing; commands 2 to 4 return 0. Any other
        /// command throws NotImplementedException.
        /// </summary>
        public int UnitTestControl(int cmd, int param)
        {
            _tracer.Trace(String.Format("UnitTestControl (DirectToDb) got cmd code {0}", cmd));
            int retVal = 0;
            // Held so the counters are not read or reset while a batch is incrementing them.
            lock (_lock)
            {
                switch (cmd)
                {
                    case 0:
                        retVal = _totalStatusesReceived;
                        break;
                    case 1:
                        retVal = _totalEventsReceived;
                        break;
                    case 2:
                        ResetCounterOfStatusAndEventMsg();
                        break;
                    case 3:
                        _shutdownEvent.Set();
                        break;
                    case 4:
                        break;
                    default:
                        throw new NotImplementedException("bad command in UnitTestControl");
                }
            }
            return retVal;
        }   // End of UnitTestControl()

        /// <summary>
        /// Callers must hold _lock, as UnitTestControl does.
        /// </summary>
        private void ResetCounterOfStatusAndEventMsg()
        {
            _totalEventsReceived = 0;
            _totalStatusesReceived = 0;
        }

        /// <summary>
        /// Builds a fault whose reason and fault code are both the method name, with a null detail;
        /// nothing from the exception is put in it.
        /// </summary>
        private FaultException<ExceptionDetail> GetFaultException<T>(T ex, string methodName) where T : Exception
        {
            string reason = methodName;
            return new FaultException<ExceptionDetail>(null, reason, new FaultCode(methodName));
        }

        /// <summary>
        /// Puts the type, message, first inner message, stack trace and the full received XML on
        /// separate lines for the trace log, so the text grows with the size of the payload.
        /// </summary>
        private string GetExceptionString(Exception ex, string receivedXML, string methodName)
        {
            string retVal = "Exception in " + methodName + ". \r\n";
            retVal = retVal + "Exception type: " + ex.GetType().ToString() + "\r\n";
            retVal = retVal + "Exception message: " + ex.Message + "\r\n";
            if (ex.InnerException != null && ex.InnerException.Message != null)
            {
                retVal = retVal + "Inner Exception message: " + ex.InnerException.Message + "\r\n";
            }
            retVal = retVal + "Exception StackTrace: \r\n" + ex.StackTrace + "\r\n\r\n";
            retVal = retVal + "Offending statusInfoXml: " + receivedXML + "\r\n";
            return retVal;
        }   // End of GetExceptionString()

        /// <summary>
        /// Decides whether a failed event write can be dropped. Non-event messages return at once.
        /// Duplicate-key, deadlock and schema errors are checked in that order, traced and ignored;
        /// anything else is wrapped in a ConsoleException and thrown, which ends the batch with a
        /// fault.
        /// </summary>
        private void HandleEventException(WorkstationMessage msg, DataStoreException dsEx)
        {
            if (!msg.IsEventMessage())
            {
                return;
            }
            var msgInfo = String.Format("Event: MachineID = {0}, EventId = {1}, LogTime = {2}, SequenceNumber = {3}. ",
                msg.WorkstationId.ToString(), msg.EventMessage.EventId.ToString(true),
                msg.EventMessage.LogTime, msg.EventMessage.ProductSequenceNumber.ToString());
            // Checked first, so a description that matches both duplicate-key and deadlock is
            // traced as a duplicate.
            if (isDataStoreExDuplicateKeyEx(dsEx))
            {
                _tracer.Trace("Duplicate event from stale workstation cache will be ignored - no user action is required.  Details: " + msgInfo);
            }
            else if (isDataStoreExDeadlockEx(dsEx))
            {
                _tracer.Trace("Deadlock occurred while writing workstation event.  Message will be ignored - no user action is required.  Details: " + msgInfo + dsEx.ORIGINALDESCRIPTION);
            }
            else if (isDataStoreExSchemaEx(dsEx))
            {
                _tracer.Trace("Outdated message format detected while writing workstation event or status.  Message will be ignored - no user action is required.  Details:  " + msgInfo + dsEx.ORIGINALDESCRIPTION);
            }
            else
            {
                throw new Obvilix.Console.Common.ConsoleException(dsEx.Message, dsEx);
            }
        }   // End of HandleEventException()

        /// <summary>
        /// Status counterpart of HandleEventException: unknown-product, deadlock and schema errors
        /// are traced and ignored, and every other error is rethrown as a ConsoleException.
        /// </summary>
        private void HandleStatusException(WorkstationMessage msg, DataStoreException dsEx)
        {
            if (!msg.IsStatusMessage())
            {
                return;
            }
            var msgInfo = String.Format("Status: MachineID = {0}. ", msg.WorkstationId.ToString());
            // This check reads the exception's Message, while the deadlock and schema checks read
            // ORIGINALDESCRIPTION.
            if (isDataStoreExOldProductEx(dsEx))
            {
                _tracer.Trace("Status for product not known by the Core Server will be ignored - no user action is required.  Details:  " + msgInfo);
            }
            else if (isDataStoreExDeadlockEx(dsEx))
            {
                _tracer.Trace("Deadlock occurred while writing workstation event or status.  Message will be ignored - no user action is required.  Details:  " + msgInfo + dsEx.ORIGINALDESCRIPTION);
            }
            else if (isDataStoreExSchemaEx(dsEx))
            {
                _tracer.Trace("Outdated message format detected while writing workstation event or status.  Message will be ignored - no user action is required.  Details:  " + msgInfo + dsEx.ORIGINALDESCRIPTION);
            }
            else
            {
                throw new Obvilix.Console.Common.ConsoleException(dsEx.Message, dsEx);
            }
        }   // End of HandleStatusException()

        /// <summary>
        /// Matches a fixed phrase in the message, so different wording means the error is rethrown
        /// instead of ignored.
        /// </summary>
        private bool isDataStoreExOldProductEx(DataStoreException dsEx)
        {
            bool retVal = false;
            if (dsEx.Message.Contains("did not contain status for any valid products"))
            {
                retVal = true;
            }

            return retVal;
        }   // End of isDataStoreExOldProductEx()

        /// <summary>
        /// Recognizes the duplicate-key text for tbl_LogEvents in its English or French form; the
        /// French text has non-breaking spaces around the table name. Text in any other language
        /// does not match, and the error is rethrown.
        /// </summary>
        private bool isDataStoreExDuplicateKeyEx(DataStoreException dsEx)
        {
            bool retVal = false;
            if ((dsEx.ORIGINALDESCRIPTION.Contains("Cannot insert duplicate key row in object 'dbo.tbl_LogEvents' with unique index")) ||
                (dsEx.ORIGINALDESCRIPTION.Contains("Impossible d'insérer une ligne de clé en double dans l'objet «\u00A0dbo.tbl_LogEvents\u00A0»")))
            {
                retVal = true;
            }

            return retVal;
        }   // End of isDataStoreExDuplicateKeyEx()

        /// <summary>
        /// Case-sensitive match on the word deadlock in the original description; a null exception
        /// or an empty description gives false.
        /// </summary>
        private bool isDataStoreExDeadlockEx(DataStoreException dsEx)
        {
            bool retVal = false;
            if (dsEx != null && !String.IsNullOrEmpty(dsEx.ORIGINALDESCRIPTION) && dsEx.ORIGINALDESCRIPTION.Contains("deadlock"))
            {
                retVal = true;
            }

            return retVal;
        }   // End of isDataStoreExDeadlockEx()

        /// <summary>
        /// Case-sensitive match on Schema error in the original description, with entry and result
        /// written to the trace.
        /// </summary>
        private bool isDataStoreExSchemaEx(DataStoreException dsEx)
        {
            _tracer.Trace("isDataStoreExSchemaEx: Entered");
            bool retVal = false;
            if (dsEx != null && !String.IsNullOrEmpty(dsEx.ORIGINALDESCRIPTION) && dsEx.ORIGINALDESCRIPTION.Contains("Schema error"))
            {
                retVal = true;
            }
            _tracer.Trace("isDataStoreExSchemaEx: Finished with: " + retVal.ToString());
            return retVal;
        }   // End of isDataStoreExSchemaEx()
    }
}
