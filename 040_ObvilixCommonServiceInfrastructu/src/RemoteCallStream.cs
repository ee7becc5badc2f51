/*
 * Runs a remote call whose result is a stream and keeps the channel open until the caller disposes
 * that stream. OnFinally is made a no-op, so Execute's finally block leaves the channel alone.
 * Instead the stream is wrapped in a decorator whose disposal runs the base cleanup, which closes
 * the channel and runs the finally action.
 */
using System;
using System.IO;
using System.ServiceModel;
using Obvilix.Console.Common;

namespace Obvilix.Common.ServiceInfrastructure {
   public class RemoteCallStream<I> : RemoteCall<I, Stream> {

      public RemoteCallStream(IRemoteCallState<I> state, Func<I, Stream> main) : base(state, main) {}

      protected override Stream OnExecute(I serviceChannel) {
         Stream stream;
         try {
            stream = base.OnExecute(serviceChannel);
         } catch {
            base.OnFinally(serviceChannel);
            throw;
         }
         if (stream == null) {
            return null;
         }
         return new StreamDecorator(stream, () => base.OnFinally(serviceChannel));
      }
      protected override void OnFinally(I serviceChannel) {}

      private class StreamDecorator : Stream {
         private Stream Instance { get; set; }
         private Action Cleanup { get; set; }
         public StreamDecorator(Stream instance, Action cleanup) {
            Cleanup = cleanup;
            Instance = instance;
         }
         /// <summary>
         /// Cleanup runs only when disposing is true, as through Dispose or Close.
         /// </summary>
         protected override void Dispose(bool disposing) {
            if (disposing) {
               Cleanup();
            }
            base.Dispose(disposing);
         }

         #region Stream Members
         /// <summary>
         /// Every member forwards to the wrapped stream unchanged.
         /// </summary>
         public override bool CanRead {
            get { return Instance.CanRead; }
         }
         public override bool CanSeek {
            get { return Instance.CanSeek; }
         }
         public override bool CanWrite {
            get { return Instance.CanWrite; }
         }
         public override void Flush() {
            Instance.Flush();
         }
         public override long Length {
            get { return Instance.Length; }
         }
         public override long Position {
            get {
               return Instance.Position;
            }
            set {
               Instance.Position = value;
            }
         }
         public override int Read(byte[] buffer, int offset, int count) {
            return Instance.Read(buffer, offset, count);
         }
         public override long Seek(long offset, SeekOrigin origin) {
            return Instance.Seek(offset, origin);
         }
         public override void SetLength(long value) {
            Instance.SetLength(value);
         }
         public override void Write(byte[] buffer, int offset, int count) {
            Instance.Write(buffer, offset, count);
         }
         #endregion
      }
   }
}
