using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Calls a handler with the product events that match a filter, polled within the given interval.
    /// </summary>
    public interface IEventFilterSubscriptionManager
    {
        void Subscribe(EventFilter eventFilter, EventFilterMatchHandler handler, TimeSpan withinInterval);

        void Unsubscribe(EventFilter eventFilter, EventFilterMatchHandler handler);
    }
}
