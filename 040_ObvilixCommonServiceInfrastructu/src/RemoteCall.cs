/*
 * Runs one operation against a service channel with configurable error handling, set up fluently:
 * the constructor takes the state and main function, then OnError, Catch, Throws, TraceException
 * and Finally adjust behavior before Execute. Execute gets a channel from the state, runs the
 * function, routes any exception through the registered rules, and in OnFinally hands the channel
 * back to the state and runs the finally action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure {

   public class RemoteCall<I, T> : IRemoteCall<T> {

      private Action<Exception> HandleExceptionTrace { get; set; }
      private Func<T> ErrorFunc { get; set; }
      private Action FinallyAction { get; set; }
      private Func<I, T> MainFunc { get; set; }
      private List<Type> ExceptionsThrown { get; set; }
      private List<IExceptionHandler<T>> ExceptionsCaught { get; set; }

      protected IRemoteCallState<I> State { get; set; }

      public RemoteCall(IRemoteCallState<I> state, Func<I, T> main) {
         State = state;
         MainFunc = main;
         ExceptionsThrown = new List<Type>();
         ExceptionsCaught = new List<IExceptionHandler<T>>();
         FinallyAction = () => { };
         ErrorFunc = () => default(T);
         HandleExceptionTrace = ex => { };
      }

      public virtual IRemoteCall<T> OnError(Func<T> func) {
         ErrorFunc = func;
         return this;
      }

      public virtual IRemoteCall<T> Finally(Action action) {
         FinallyAction = action;
         return this;
      }

      public virtual IRemoteCall<T> Throws<E>() where E : Exception {
         Type eType = typeof(E);
         ExceptionsThrown.Add(eType);
         return this;
      }

      public virtual IRemoteCall<T> Catch<E>(Func<E, T> func) where E : Exception {
         ExceptionHandler<E> handler = new ExceptionHandler<E>(typeof(E), func);
         ExceptionsCaught.Add(handler);
         return this;
      }

      public virtual IRemoteCall<T> Catch<E>(Action<E> action) where E : Exception {
         return Catch<E>(e => {
            action(e);
            // ErrorFunc is read when the handler runs, not when it is registered, so a later
            // OnError still applies; this overload is the only place ErrorFunc is used.
            return ErrorFunc();
         });
      }

      public virtual IRemoteCall<T> TraceException(Action<Exception> action) {
         HandleExceptionTrace = action;
         return this;
      }

      public virtual T Execute() {
         I serviceChannel = default(I);
         try {
            serviceChannel = State.GetChannel();
            return OnExecute(serviceChannel);
         }
         catch (Exception ex) {
            Type eType = ex.GetType();
            // Throws rules are checked first and take precedence over any Catch: a listed type or
            // a subclass of one is traced and rethrown unchanged.
            if (ExceptionsThrown.FirstOrDefault(x => x == eType || eType.IsSubclassOf(x)) != null) {
               HandleExceptionTrace(ex);
               throw;
            }
            // Among Catch handlers the last registered match wins. Example: Catch<Exception> then
            // Catch<TimeoutException>; a TimeoutException picks the second, but with the order
            // reversed the Exception handler takes it. A caught exception is not passed to the
            // trace action.
            IExceptionHandler<T> last = ExceptionsCaught.LastOrDefault(x => x.ExceptionType == eType || eType.IsSubclassOf(x.ExceptionType));
            if (last != null) {
               return last.Invoke(ex);
            }
            else {
               HandleExceptionTrace(ex);
               throw;
            }
         }
         finally {
            // Runs after both a normal return and a rethrow; if GetChannel failed, serviceChannel
            // is still default and reaches the state as null.
            OnFinally(serviceChannel);
         }
      }

      protected virtual T OnExecute(I serviceChannel) {
         return MainFunc(serviceChannel);
      }

      protected virtual void OnFinally(I serviceChannel) {
         ICommunicationObject comm = serviceChannel as ICommunicationObject;
         State.CloseChannel(comm);
         FinallyAction();
      }

      #region IExceptionHandler Interface
      interface IExceptionHandler<T2> {
         Type ExceptionType { get; }
         T2 Invoke(Exception ex);
      }
      #endregion

      #region ExceptionsCaught Handler
      class ExceptionHandler<E> : IExceptionHandler<T> where E : Exception {
         public Type ExceptionType { get; private set; }
         public Func<E, T> ErrorHandler { get; private set; }
         public ExceptionHandler(Type type, Func<E, T> func) {
            ExceptionType = type;
            ErrorHandler = func;
         }
         public T Invoke(Exception ex) {
            return ErrorHandler((E)ex);
         }
      }
      #endregion
   }
}
