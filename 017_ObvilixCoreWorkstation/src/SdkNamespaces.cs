// server.cs names these namespaces; no type of this code stands in them.
namespace Obvilix.ConsoleSDK
{
}

namespace Obvilix.Core.SDK.Server
{
}
