/*
 * Contracts for a fluent remote call. A call state names the service, holds its factory and
 * tracer, and opens and closes channels of contract I. A call of result T is set up by chaining
 * fallback, catch, rethrow, trace and finally handlers, each returning the builder, and is then
 * run by Execute.
 */
using Obvilix.Console.Common;
using System;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Obvilix.Common.ServiceInfrastructure
{
    public interface IRemoteCallState<I>
    {
        String ServiceName { get; }

        WcfObjectFactory ServiceFactory { get; }

        Tracing Tracer { get; }

        I GetChannel();

        void CloseChannel(ICommunicationObject co);
    }

    public interface IRemoteCall<T> 
    {
        IRemoteCall<T> OnError(Func<T> func);

        IRemoteCall<T> Finally(Action action);

        IRemoteCall<T> Throws<E>() where E : Exception;

        IRemoteCall<T> Catch<E>(Func<E, T> func) where E : Exception;

        IRemoteCall<T> Catch<E>(Action<E> func) where E : Exception;

        IRemoteCall<T> TraceException(Action<Exception> action);

        T Execute();
    }
}
