/*
 * Keeps one channel open across several remote calls instead of opening one per call. It copies
 * another state's settings and lock, but builds its own channel factory on first use. The per-call
 * close is ignored, so the channel lives until CloseChannel() closes it gracefully or ForceClose
 * aborts it.
 */
using System.ServiceModel;
using Obvilix.Console.Common;

namespace Obvilix.Common.ServiceInfrastructure {
   public class LongLastingState<I> : RemoteCallState<I> {
      private I ActiveChannel { get; set; }

      public LongLastingState(RemoteCallState<I> state) : base(state) { }

      public override I GetChannel() {
         lock (_SyncObject) {
            // Created lazily under the shared lock so concurrent callers receive the same channel.
            if (ActiveChannel == null) {
               ActiveChannel = base.GetChannel();
            }
         }
         return ActiveChannel;
      }

      public override void CloseChannel(ICommunicationObject communicationObject) {
         //	do nothing
      }

      public void CloseChannel() {
         ICommunicationObject commObject = ActiveChannel as ICommunicationObject;
         base.CloseChannel(commObject);
         ActiveChannel = default(I);
      }

      /// <summary>
      /// Abort rather than Close, so this returns without waiting on the remote side.
      /// </summary>
      public void ForceClose() {
         lock (_SyncObject) {
            ICommunicationObject commObject = ActiveChannel as ICommunicationObject;
            if (commObject != null) {
               commObject.Abort();
               ActiveChannel = default(I);
            }
         }
      }
   }
}
