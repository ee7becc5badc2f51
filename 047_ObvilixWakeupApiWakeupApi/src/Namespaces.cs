// The wakeup API's files name these namespaces in using lines; no type of this code stands in them.
namespace Obvilix.Common.Groups.Filter
{
}

namespace Obvilix.Console.Loadin
{
}

namespace Obvilix.Core.DataStore
{
}

namespace Obvilix.Core.DataStore.Service.Messages
{
}

namespace Obvilix.Core.Log
{
}

namespace Obvilix.Server.TaskProcessor.Actions
{
}

namespace Obvilix.Server.TaskProcessor.Tasks
{
}

namespace Obvilix.SharedClasses
{
}
