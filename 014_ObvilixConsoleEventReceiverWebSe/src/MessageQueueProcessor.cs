/*
 * Drains a shared WorkstationMessageQueue on a background thread and writes each queued event or
 * status to the data store in queue order. StartProcessingMessages creates the thread, which waits
 * on the control event and the queue's not-empty event; StopProcessingMessages clears the run flag
 * and signals the control event. Each message is peeked while the queue is locked and removed only
 * after its write succeeds or its error is ignored. A failing message therefore stays at the head
 * and is retried, with waits that double from 30 seconds up to 10 minutes.
 */
using System;
using System.Threading;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;  // for ConsoleDataStoreAccess

namespace Obvilix.Console.EventReceiverWebService
{
    public class MessageQueueProcessor
    {
        private Obvilix.Console.Common.Tracing _tracer = new Obvilix.Console.Common.Tracing("EventReceiver", "MessageQueueProcessor");
        private WorkstationMessageQueue _centralMessageQueue;
        /// <summary>
        /// Checked by the drain loop before each message; clearing it makes the loop stop after the
        /// current message and any retry wait.
        /// </summary>
        private bool _doProcessMessages;
        /// <summary>
        /// Auto-reset event at index 0 of the wait set; a signal ends ThreadProc's outer loop.
        /// </summary>
        private AutoResetEvent _threadControlEvent;
        /// <summary>
        /// Null before StartProcessingMessages and again after StopProcessingMessages.
        /// </summary>
        private Thread _messageQueueProcessingThread;

        public MessageQueueProcessor(WorkstationMessageQueue centralMessageQueue)
        {
            _centralMessageQueue = centralMessageQueue;
            _doProcessMessages = false;

            _threadControlEvent = new AutoResetEvent(false);  // Must be non-signaled so threads will wait for signal
            _messageQueueProcessingThread = null;
        }

        /// <summary>
        /// Keeps outside code from creating a processor without a queue.
        /// </summary>
        private MessageQueueProcessor() { }

        /// <summary>
        /// Each call creates a new thread and overwrites the stored reference, so calls should
        /// alternate with StopProcessingMessages.
        /// </summary>
        public void StartProcessingMessages()
        {
            _tracer.Trace("StartProcessingMessages entered");

            _doProcessMessages = true;
            _threadControlEvent.Reset();  // Ensure control event is not signaled when thread is first created.
            _messageQueueProcessingThread = new Thread(new ThreadStart(ThreadProc));
            _messageQueueProcessingThread.Start();
        }   // End of StartProcessingMessages()

        /// <summary>
        /// Join waits at most 500 ms. A thread still inside a write or a retry sleep keeps running
        /// after this returns, and the reference is dropped either way.
        /// </summary>
        public void StopProcessingMessages()
        {
            _tracer.Trace("StopProcessingMessages entered");

            _doProcessMessages = false;
            // Also wakes a thread blocked in WaitAny.
            _threadControlEvent.Set();

            // Wait up to 1/2 second for the processing thread to terminate.
            _messageQueueProcessingThread.Join(500);

            _messageQueueProcessingThread = null;
        }   // End of StopProcessingMessages()

        private void ThreadProc()
        {
            #region ThreadProc()
            // wait on these 2 events  
            WaitHandle[] handles = new WaitHandle[2];
            handles[0] = this._threadControlEvent;
            // Index 1: when both events are set, WaitAny returns the lowest index, so a stop
            // request takes precedence over pending messages.
            handles[1] = this._centralMessageQueue.QueueNotEmptyEvent;


            //initialize the DB connection
            DataStoreAccessHelper dsah = ConsoleDataStoreAccess.CreateServerDataStoreAccess(false);

            //Initialize the exponential backoff variables (milliseconds).
            //  Sleep sequence (seconds): 30, 60, 120, 240, 480, 600, 600, ...
            int c_initialErrRetryWaitInMs = 30000;   // 30 seconds
            // The wait currently in force; reset to the initial value after any message is
            // dequeued.
            int errRetryWaitInMs = c_initialErrRetryWaitInMs;
            int c_maxErrRetryWaitInMs = 600000;     // 10 minutes
            int c_multiplier = 2;   // Values >=2 are recommended.
            bool warningIsDisplayed = false;
            // The last error logged as a warning; a later error with the same message text is only
            // traced.
            Exception lastErr = null;

            _tracer.Trace("Message queue processing started.");

            // Two events are handled:
            //      1. ThreadControlEvent -> stop processing.
            //      2. QueueNotEmptyEvent -> process the queued messages.
            while (true)
            {
                // Blocks with no timeout until a stop is requested or the queue reports messages.
                int eventTriggered = WaitHandle.WaitAny(handles);
                if (0 == eventTriggered)
                {
                    _tracer.Trace("ThreadControlEvent detected");
                    break;  // stop processing
                }
                else if ( 1 == eventTriggered)
                {
                    _tracer.Trace("QueueNotEmptyEvent detected");
                    // while queue is not empty and process should continue
                    while (_centralMessageQueue.QueueNotEmpty() && _doProcessMessages)
                    {
                        // Here we lock _centralMessageQueue to ensure data order when process and dequeue message...
                        Monitor.Enter(_centralMessageQueue);
                        // The queue stays locked for peek, write and dequeue, so the head message
                        // cannot change between being read and being removed.
                        try
                        {
                            // Peek, not dequeue: the message stays at the head until it has been
                            // handled.
                            WorkstationMessage message = _centralMessageQueue.Peek();

                            if (message.IsEventMessage())
                            {
                                try
                                {
                                    dsah.LogProductEvent(message.WorkstationId, message.EventMessage);
                                }
                                catch (DataStoreException dsEx)
                                {
                                    // Ignorable errors return here and the message is dequeued;
                                    // other errors throw to the catch below, and the same message
                                    // is retried.
                                    HandleEventException(message, dsEx);
                                }
                            }
                            else if (message.IsStatusMessage())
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
                            else
                            {
                                // A message with neither part trips the assert, but is still
                                // dequeued below.
                                _tracer.Assert(false, "Workstation message must be event or status.");
                            }

                            // Reached only when the write succeeded or its error was ignored.
                            _centralMessageQueue.DequeueMessage();

                            //Reset the exponential backoff variables.
                            if (warningIsDisplayed)
                            {
                                _tracer.TraceLogInfo("Previous error condition cleared.  Resuming normal workstation message processing.", true);
                            }
                            // Any success ends the error state and restores the 30-second initial
                            // wait.
                            warningIsDisplayed = false;
                            errRetryWaitInMs = c_initialErrRetryWaitInMs;
                            lastErr = null;
                        }
                        catch (Exception ex)
                        {
                            string warningMsg = "";
                            //Repetitions of the exception will be logged at trace level, only.
                            if (warningIsDisplayed  &&  lastErr != null  &&  lastErr.Message.Equals(ex.Message))
                            {
                                // Reports the next wait in whole seconds, e.g. 120000 ms shows as
                                // 120.
                                warningMsg = "Repeat exception while processing workstation message.  Processing will be retried in " +
                                    (errRetryWaitInMs / 1000).ToString() + " seconds.  Details:";
                                _tracer.Trace(warningMsg, ex);
                            }
                            else
                            {
                                warningMsg = "Exception while processing workstation message.  Processing will be retried.";
                                _tracer.Warning(warningMsg, ex);
                                lastErr = ex;
                            }
                            // Puts the loop into the error state, which triggers the wait below.
                            warningIsDisplayed = true;
                        }
                        finally
                        {
                            // unlock queue
                            Monitor.Exit(_centralMessageQueue);
                        }


                        // At this point, an error was encountered during processing: wait before retrying.
                        if (warningIsDisplayed)
                        {
                            // Sleeps after the queue lock is released; the stop flag is checked
                            // only after waking.
                            Thread.Sleep(errRetryWaitInMs);
                            // Example: 30000 becomes 60000, 120000, 240000 and 480000, then 960000
                            // is capped to 600000 and stays there.
                            errRetryWaitInMs = (errRetryWaitInMs * c_multiplier) < c_maxErrRetryWaitInMs ? 
                                (errRetryWaitInMs * c_multiplier) : c_maxErrRetryWaitInMs;
                        }
                    }   // End of while queue not empty
                }   // end of if or else if
                else
                {
                    // WaitAny on two handles with no timeout returns 0 or 1, so this branch only
                    // logs and keeps looping.
                    _tracer.Warning("WaitAny returned on unexpected index: " + eventTriggered.ToString() +  "  Processing will continue.");
                }
            }   // End of while(true) to loop forever

            _tracer.Trace("Message queue processing completed.");   // _doProcessMessages = false
            #endregion
        }   // End of ThreadProc()

        /// <summary>
        /// Same ignore rules as in EventReceiverDirectToDb; an error thrown here sends the message
        /// to the retry path rather than ending a batch.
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
                _tracer.Trace("Outdated message format detected while writing workstation event.  Message will be ignored - no user action is required.  Details:  " + msgInfo + dsEx.ORIGINALDESCRIPTION);
            }
            else
            {
                throw new Obvilix.Console.Common.ConsoleException(dsEx.Message, dsEx);
            }
        }   // End of HandleEventException()
        /// <summary>
        /// A rethrown error keeps the status message at the head of the queue, where it is retried.
        /// </summary>
        private void HandleStatusException(WorkstationMessage msg, DataStoreException dsEx)
        {
            if (!msg.IsStatusMessage())
            {
                return;
            }
            var msgInfo = String.Format("Status: MachineID = {0}. ", msg.WorkstationId.ToString());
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
                _tracer.Trace("Outdated message format detected while writing workstation status.  Message will be ignored - no user action is required.  Details:  " + msgInfo + dsEx.ORIGINALDESCRIPTION);
            }
            else
            {
                throw new Obvilix.Console.Common.ConsoleException(dsEx.Message, dsEx);
            }
        }

        /// <summary>
        /// Matches a fixed phrase in the exception message rather than in the original description.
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
        /// Matches the tbl_LogEvents duplicate-key text in its English or French form only.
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

        private bool isDataStoreExDeadlockEx(DataStoreException dsEx)
        {
            bool retVal = false;
            //while saving/handling huge loads of data there is a strong chance of occuring a deadlock exception within datastore layer
            //while doing an update or insert on a table
            if (dsEx != null && !String.IsNullOrEmpty(dsEx.ORIGINALDESCRIPTION) && dsEx.ORIGINALDESCRIPTION.Contains("deadlock"))
            {
                retVal = true;
            }

            return retVal;
        }   // End of isDataStoreExDeadlockEx()
        
        /// <summary>
        /// Case-sensitive match on Schema error, with entry and result written to the trace.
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
