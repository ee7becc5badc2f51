// The files of this part name these namespaces; no type of this code stands in them.
namespace Obvilix.Core.WorkstationCommunication
{
}

namespace Obvilix.Core.WorkstationCommunication.Abstraction
{
}

namespace Obvilix.Core.SDK.Workstation
{
}

namespace Obvilix.Server.CommonTypes
{
}
