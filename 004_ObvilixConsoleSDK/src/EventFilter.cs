/*
 * Abstract base with no members; only subclasses can be created.
 */
namespace Obvilix.Console.SDK
{
    public abstract class EventFilter
    {
        protected EventFilter()
        {
        }
    }
}
