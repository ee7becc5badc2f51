// WOLSiteManager.cs imports this namespace; no type of it is used there.
namespace Obvilix.Console.Common.Core
{
}
