/*
 * Implements IAsyncResult for server operations that run a generator function on the thread pool.
 * The generator and an optional error handler are set, then Execute queues the work; the worker
 * stores the result or exception, marks completion under a lock, signals the wait handle if one
 * exists, and then invokes the callback. GetResult blocks until completion and rethrows a stored
 * error.
 */
using System;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Threading;
using Obvilix.Console.Common;

namespace Obvilix.Common.ServiceInfrastructure {
   public class ServerAsyncResult<T> : IAsyncResult {

      private object _sync;
      private ManualResetEvent _WaitHandle;
      private Exception _Error;
      private T _Result;
      private bool _Completed;

      private AsyncCallback Callback { get; set; }
      private Func<Exception, T> HandleError { get; set; }
      private Func<T> Generator { get; set; }

      public ServerAsyncResult(Func<T> generator, AsyncCallback callback, object state) {
         Generator = generator;
         AsyncState = state;
         Callback = callback;
         _sync = new object();
         HandleError = ex => default(T);
         // Stays true unless Execute queues the work; completing through Complete(T) without
         // Execute reports synchronous completion.
         CompletedSynchronously = true;
      }

      #region IAsyncResult Members
      public object AsyncState { get; private set; }
      public WaitHandle AsyncWaitHandle {
         get {
            lock (_sync) {
               if (_WaitHandle == null) {
                  // Created lazily in the signaled state when completion already happened, so a
                  // late waiter doesn't block; sharing the lock with Complete makes sure a handle
                  // created just before completion still gets Set.
                  _WaitHandle = new ManualResetEvent(_Completed);
               }
            }
            return _WaitHandle;
         }
      }
      public bool CompletedSynchronously { get; set; }
      public bool IsCompleted { get { lock (_sync) { return _Completed; } } }
      #endregion

      public T GetResult() {
         if (!_Completed && _Error == null) {
            AsyncWaitHandle.WaitOne();
         }
         if (_Error != null) {
            throw _Error;
         }
         return _Result;
      }

      public void Complete(T result) {
         _Result = result;
         Complete();
      }
      private void Complete() {
         lock (_sync) {
            _Completed = true;
            if (_WaitHandle != null) {
               _WaitHandle.Set();
            }
         }
         // The callback runs outside the lock and after waiters are released, so it can read
         // IsCompleted without deadlocking.
         if (Callback != null) {
            Callback(this);
         }
      }

      public ServerAsyncResult<T> OnError(Func<Exception, T> errorHandler) {
         HandleError = errorHandler;
         return this;
      }

      public ServerAsyncResult<T> OnExecute(Func<T> generator) {
         Generator = generator;
         return this;
      }

      public void Execute() {
         CompletedSynchronously = false;
         ThreadPool.QueueUserWorkItem(ThreadCallback);
      }
      private void ThreadCallback(object state) {
         try {
            T result = Generator();
            Complete(result);
         }
         catch (Exception ex) {
            // This catch also receives exceptions from the callback, since Complete invokes it
            // inside the try.
            Tracing tracer = new Tracing("CoreServer", "AsyncOperation");
            tracer.Error(
               string.Format(
                  "Unhandled exception while performing asynchronous operation {0}.{1}",
                  Generator.Target,
                  Generator.Method
               ),
               ex
            );
            // An exception thrown by the callback after completion leaves the result as it is.
            if (IsCompleted) {
               return;
            }
            _Error = ex;
            try {
               T result = HandleError(ex);
               Complete(result);
            }
            catch (Exception ex2) {
               _Error = ex2;
               Complete();
            }
         }
      }
   }
}
