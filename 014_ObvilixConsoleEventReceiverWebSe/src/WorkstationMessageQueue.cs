/*
 * Holds WorkstationMessages in a fixed-size circular buffer shared between threads, with every
 * operation guarded by one lock. _currPos is the next write slot and _lastPos the next read slot.
 * Equal indices mean empty, and one slot is always left unused so that a full buffer can be told
 * apart, leaving capacity minus one usable slots. Each enqueue signals an AutoResetEvent that a
 * consumer can wait on. The queue can be persisted as a version number followed by the queue
 * object, and Load rebuilds the lock and event that are not serialized.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

using Obvilix.Console.Common;

namespace Obvilix.Console.EventReceiverWebService
{
    [Serializable]
    public class WorkstationMessageQueue
    {
        //
        // Public methods and properties
        //
        public WorkstationMessageQueue(int capacity)
        {
            // A capacity of 1 leaves no usable slot, so every enqueue throws; a capacity of 0
            // makes NextPos divide by zero.
            _queue = new WorkstationMessage[capacity];
            _currPos = 0;
            _lastPos = 0;
            _capacity = capacity;
        }

        /// <summary>
        /// Empties the queue by making both indices equal. The array still holds the old
        /// references, and the not-empty event is left as it is.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _currPos = 0;
                _lastPos = 0;
            }
        }

        public void EnqueueMessage(WorkstationMessage message)
        {
            lock (_lock)
            {
                // The queue is full when writing would make the indices equal. With capacity 4,
                // lastPos 1 and currPos 0, NextPos(0) is 1, so the call throws and the fourth slot
                // stays free.
                if (NextPos(_currPos) == _lastPos)
                {
                    throw new MessageQueueFullException();
                }
                
                _queue[_currPos] = message;
                _currPos = NextPos(_currPos);

                // An AutoResetEvent releases one waiter and then resets itself. Several enqueues
                // made before a wait collapse into one signal, so one wake-up can stand for many
                // messages.
                _queueNotEmptyEvent.Set();
            }
        }

        public WorkstationMessage DequeueMessage()
        {
            WorkstationMessage message;

            lock (_lock)
            {
                if (_currPos == _lastPos)
                {
                    throw new MessageQueueEmptyException();
                }

                message = _queue[_lastPos];
                // The read slot is advanced but not cleared, so the array keeps the reference
                // until that slot is overwritten.
                _lastPos = NextPos(_lastPos);
            }

            return message;
        }

        public AutoResetEvent QueueNotEmptyEvent
        {
            get
            { 
                return _queueNotEmptyEvent;
            }
        }

        /// <summary>
        /// Returns the oldest message without advancing _lastPos, and throws like DequeueMessage
        /// when the queue is empty.
        /// </summary>
        public WorkstationMessage Peek()
        {
            WorkstationMessage message;

            lock (_lock)
            {
                if (_currPos == _lastPos)
                {
                    throw new MessageQueueEmptyException();
                }

                message = _queue[_lastPos];
            }

            return message;
        }

        /// <summary>
        /// Returns the number of free usable slots, not a percentage. Example: with capacity 10,
        /// lastPos 2 and currPos 5, three are used and 10 - 4 = 6 are free. In the wrapped case,
        /// lastPos 7 and currPos 3, six are used and 7 - 4 = 3 are free.
        /// </summary>
        public int GetCurrentLoadPercent()
        {
            lock (_lock)
            {
                if (_currPos >= _lastPos)
                {
                    return (_capacity - ((_currPos - _lastPos) + 1));
                }
                else
                {
                    return (_lastPos - (_currPos + 1));
                }
            }
        }

        public bool QueueEmpty()
        {
            lock (_lock)
            {
                return (_currPos == _lastPos);
            }
        }

        public bool QueueNotEmpty()
        {
            lock (_lock)
            {
                // Taking the lock again inside QueueEmpty is allowed because Monitor locks are
                // re-entrant on the same thread.
                return (QueueEmpty() == false);
            }
        }

        //
        // Private methods and properties
        //
        private int NextPos(int pos)
        {
            return (pos + 1) % _capacity;
        }

        /// <summary>
        /// Returns null when the file cannot be opened, the stored version differs from
        /// SERIALIZATION_VERSION, or deserialization fails. Every failure is traced rather than
        /// thrown.
        /// </summary>
        public static WorkstationMessageQueue Load(string filename)
        {
            Tracing tracer = new Tracing("EventReceiver", "WorkstationMessageQueue");

            tracer.Trace("WorkstationMessageQueue: Load entered.");
            Stream readStream = null;
            WorkstationMessageQueue msgQueue = null;

            try
            {
                IFormatter formatter = new BinaryFormatter();
                readStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None);

                if ((int)formatter.Deserialize(readStream) == SERIALIZATION_VERSION)
                {
                    msgQueue = (WorkstationMessageQueue)formatter.Deserialize(readStream);
                    tracer.Trace("WorkstationMessageQueue: Load finished deserializing.");

                    // BinaryFormatter does not run field initializers, so without these lines the
                    // lock and event would be null. The event starts signaled when restored
                    // messages remain, so a waiting consumer is woken.
                    msgQueue._lock = new object();
                    msgQueue._queueNotEmptyEvent = new AutoResetEvent(msgQueue.QueueNotEmpty());
                }
 
                tracer.Trace("WorkstationMessageQueue: Load complete.  Space available: " + msgQueue.GetCurrentLoadPercent().ToString());
            }
            catch (Exception e)
            {
                tracer.Trace("WorkstationMessageQueue: Load caught exception: ", e);
            }
            finally 
            {
                if (readStream != null)
                    readStream.Close();
            }

            return msgQueue;
        }

        /// <summary>
        /// Writes the version and then the queue, the order in which Load reads them.
        /// FileMode.Create overwrites an existing file, and errors are traced rather than thrown.
        /// </summary>
        public static void Save(WorkstationMessageQueue messageQueue, string filename)
        {
            Tracing tracer = new Tracing("EventReceiver", "WorkstationMessageQueue");

            tracer.Trace("WorkstationMessageQueue: Save entered.");
            Stream saveStream = null;

            try
            {
                IFormatter formatter = new BinaryFormatter();
                saveStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
                
                formatter.Serialize(saveStream, SERIALIZATION_VERSION);
                formatter.Serialize(saveStream, messageQueue);

                tracer.Trace("WorkstationMessageQueue: Save complete.");
            }
            catch (Exception e)
            {
                tracer.Trace("WorkstationMessageQueue: Save caught exception: ", e);
            }
            finally
            {
                if (saveStream != null)
                    saveStream.Close();
            }
        }

        //
        // Data Members
        //
        [NonSerialized]
        object _lock = new object();
        [NonSerialized]
        AutoResetEvent _queueNotEmptyEvent = new AutoResetEvent(false);

        /// <summary>
        /// Load accepts only files whose leading integer equals this value.
        /// </summary>
        const int SERIALIZATION_VERSION = 1;
        WorkstationMessage[] _queue;
        int _currPos;
        int _lastPos;
        int _capacity;
    }

    /// <summary>
    /// Thrown by EnqueueMessage when no usable slot remains.
    /// </summary>
    class MessageQueueFullException : ConsoleException
    { }

    /// <summary>
    /// Thrown by DequeueMessage and Peek when the queue is empty.
    /// </summary>
    class MessageQueueEmptyException : ConsoleException
    { }
}
