// Namespaces that files of this part name in using lines but that hold no types of their own.

namespace Obvilix.Console.SDK.Traceability
{
}

namespace Obvilix.Console.DataStore.Entities
{
}

namespace Obvilix.Console.DataStoreUpgrade
{
}

namespace Obvilix.Console.Common.Upgrade
{
}

namespace Obvilix.Server.Common.WorkstationGroups
{
}

namespace Obvilix.Common.Security
{
}

namespace Obvilix.Console.Common.Logging
{
}

namespace Obvilix.Console.SDK.TaskManagement
{
}

namespace Obvilix.Common.CommunicationServices
{
}

namespace Obvilix.Common.NetworkDiscovery
{
}

namespace Obvilix.Console.Common.Settings
{
}
