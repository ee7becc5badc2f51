// Namespaces that UninstallCleanup.cs imports but that hold no types.

namespace Obvilix.Server.CoreService
{
}

namespace Obvilix.Server.Common.Forms
{
}
