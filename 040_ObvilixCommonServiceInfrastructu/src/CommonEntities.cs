// WcfObjectFactory.cs and IEventService.cs import this namespace; nothing of it is used, so it
// is declared empty here.
namespace CommonTypes.CommonEntities
{
}
