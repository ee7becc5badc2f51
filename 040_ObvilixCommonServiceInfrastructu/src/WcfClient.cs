namespace Obvilix.Common.ServiceInfrastructure
{
    using System;
    using System.IO;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;
    using Obvilix.Console.Common;

    /// <summary>
    /// Provide methods for WCF client
    /// </summary>
    public class WcfClient<I> : IDisposable
    {
        /// <summary>
        /// Shared by every call this client builds; subclasses also pass it, or states built from
        /// it, to their own call objects.
        /// </summary>
        protected RemoteCallState<I> RCState { get; set; }

        protected Tracing Tracer
        {
            get { return this.RCState.Tracer; }
        }

        public WcfClient(WcfObjectFactory wcfServiceFactory, string serviceName)
        {
            this.RCState = new RemoteCallState<I>(wcfServiceFactory, serviceName);
        }

        ~WcfClient()
        {
            this.Dispose(false);
        }

        /// <route id="WcfClient.Dispose" />
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing runs only from Dispose and releases RCState. The finalizer reaches GCDisposing
        /// instead, because the managed objects RCState refers to may already have been finalized
        /// by then.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                this.Disposing();
            }
            else
            {
                this.GCDisposing();
            }
        }

        protected virtual void Disposing()
        {
            if (this.RCState != null)
            {
                this.RCState.Dispose();
            }
        }

        protected virtual void GCDisposing()
        {
        }

        public IRemoteCall<object> RemoteCall(Action<I> action)
        {
            // Adapts a void action to the generic overload by returning null, so the action gets
            // the same error handling and yields an IRemoteCall of object.
            return this.RemoteCall<object>(service =>
            {
                action(service);
                return null;
            });
        }

        public IRemoteCall<T> RemoteCall<T>(Func<I, T> func)
        {
            var rc = new RemoteCall<I, T>(this.RCState, func);
            this.AddDefaultErrorHandling(rc);
            return rc;
        }

        /// <summary>
        /// For a lambda returning Stream, this overload is chosen over the generic one because C#
        /// prefers the non-generic candidate, so the result is handled by RemoteCallStream.
        /// </summary>
        public IRemoteCall<Stream> RemoteCall(Func<I, Stream> func)
        {
            var rc = new RemoteCallStream<I>(this.RCState, func);
            this.AddDefaultErrorHandling(rc);
            return rc;
        }

        protected virtual void AddDefaultErrorHandling<T>(IRemoteCall<T> remoteCall)
        {
            // TraceException is registered as the call's exception tracer. Each listed exception
            // type is routed to OnServerError, and ThreadAbortException gets an empty handler.
            remoteCall.TraceException(this.TraceException)
                      .Catch<EndpointNotFoundException>(ex =>
                      {
                          this.OnServerError(ex);
                      })
                      .Catch<CommunicationException>(ex =>
                      {
                          this.OnServerError(ex);
                      })
                      .Catch<TimeoutException>(ex =>
                      {
                          this.OnServerError(ex);
                      })
                      .Catch<ConsoleCommunicationException>(ex =>
                      {
                          this.OnServerError(ex);
                      })
                      .Catch<ObjectDisposedException>(ex =>
                      {
                          this.OnServerError(ex);
                      })
                      // Mono's net.tcp channel connects when it is created and throws this where
                      // .NET throws EndpointNotFoundException.
                      .Catch<System.Net.Sockets.SocketException>(ex =>
                      {
                          this.OnServerError(ex);
                      })
                .Catch<ThreadAbortException>(e => { });
        }

        /// <summary>
        /// Every routed failure, whether a timeout, a missing endpoint or a disposed object, is
        /// reported to the factory as EConnectionError.ContractFault after tracing. Overriding this
        /// method changes the reaction for all of them at once.
        /// </summary>
        protected virtual void OnServerError(Exception exception)
        {
            this.TraceException(exception);
            this.RCState.ServiceFactory.GenerateFaultedEvent(EConnectionError.ContractFault, exception);
        }

        private string GenerateTraceMessage(Exception ex)
        {
            var sb = new StringBuilder();
            // A FaultException carrying ExceptionDetail holds the server-side exception, so its
            // type, message and stack trace are reported instead of the local fault's. The loop
            // then walks the detail's own inner chain.
            if (ex is FaultException<ExceptionDetail>)
            {
                var exceptionDetail = ((FaultException<ExceptionDetail>)ex).Detail;
                sb.AppendLine(string.Format("Server error ({0}): {1}", exceptionDetail.Type, exceptionDetail.Message));
                sb.AppendLine(exceptionDetail.StackTrace);

                while (exceptionDetail.InnerException != null)
                {
                    exceptionDetail = exceptionDetail.InnerException;
                    sb.AppendLine(string.Format("Inner exception ({0}): {1}", exceptionDetail.Type, exceptionDetail.Message));
                    sb.AppendLine(exceptionDetail.StackTrace);
                }
            }
            else
            {
                // For example, a TimeoutException with one inner exception produces an Error line
                // and its stack trace, followed by one Inner exception line and its stack trace.
                sb.AppendLine(string.Format("Error ({0}): {1}", ex.GetType().ToString(), ex.Message));
                sb.AppendLine(ex.StackTrace);

                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    sb.AppendLine(string.Format("Inner exception ({0}): {1}", ex.GetType().ToString(), ex.Message));
                    sb.AppendLine(ex.StackTrace);
                }
            }

            return sb.ToString();
        }

        private void TraceException(Exception ex)
        {
            // The factory's Connected flag decides whether the same message goes to the tracer's
            // TraceLogInfo or to plain Trace.
            if (this.RCState.ServiceFactory.Connected)
            {
                this.Tracer.TraceLogInfo(this.GenerateTraceMessage(ex), true);
            }
            else
            {
                this.Tracer.Trace(this.GenerateTraceMessage(ex));
            }
        }
    }
}
