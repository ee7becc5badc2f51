/*
 * Pairs an IAsyncResult from a client begin call with the LongLastingState that owns its channel,
 * and exposes both. Every IAsyncResult member forwards to Instance, so a null instance makes them
 * throw NullReferenceException.
 */
using System;
using System.ServiceModel;
using System.Threading;

namespace Obvilix.Common.ServiceInfrastructure {

   public class ClientAsyncResult<I> : IAsyncResult {

      public IAsyncResult Instance { get; private set; }
      public LongLastingState<I> State { get; private set; }

      public ClientAsyncResult(IAsyncResult instance, LongLastingState<I> state) {
         Instance = instance;
         State = state;
      }

      #region IAsyncResult Members
      public object AsyncState {
         get { return Instance.AsyncState; }
      }
      public WaitHandle AsyncWaitHandle {
         get { return Instance.AsyncWaitHandle; }
      }
      public bool CompletedSynchronously {
         get { return Instance.CompletedSynchronously; }
      }
      public bool IsCompleted {
         get { return Instance.IsCompleted; }
      }
      #endregion
   }
}
