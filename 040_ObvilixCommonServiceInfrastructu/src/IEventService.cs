/*
 * Contracts for server events: a publisher raises OnEvent, a client subscribes callbacks by name,
 * and the WCF service returns the newest event id, a paged list of recent ids and one event's
 * details.
 */
using CommonTypes.CommonEntities;
using Obvilix.Server.Common;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure
{
    public interface IEventPublisher
    {
        event Action<Object, PublishedEventArgs> OnEvent;
    }

    public interface IEventClient
    {
        void Subscribe(String name, Action<Object, PublishedEventArgs> callback);

        void Unsubscribe(Action<Object, PublishedEventArgs> callback);
    }

    [ServiceContract(Namespace="Obvilix.Services.Events", Name="Contract")]
    public interface IEventService
    {
        [OperationContract]
        int GetTip();

        /// <summary>
        /// Begin and End form one WCF operation under the async pattern; EndGetRecentEvents needs
        /// no attribute because WCF pairs it with its Begin method by name.
        /// </summary>
        [OperationContract(AsyncPattern=true)]
        IAsyncResult BeginGetRecentEvents(int start, int max, AsyncCallback callback, Object state);

        List<int> EndGetRecentEvents(IAsyncResult ar);

        [OperationContract]
        ServerEventInfo Get(int id);
    }
}
