using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Builds event filters for loadins (ICoreServer.EventFilterManager); the server's
    /// EventFilterManager stores them in the database.
    /// </summary>
    public interface IEventFilterFactory
    {
        EventFilter CreateFilter(List<ProductEventId> ProductEventIdList);
    }
}
