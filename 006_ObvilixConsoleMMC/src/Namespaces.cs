// The console's files name these namespaces in using lines; no type of this code stands in them.
namespace Obvilix.Common.Database
{
}

namespace Obvilix.Common.DataStore
{
}

namespace Obvilix.Configuration
{
}

namespace Obvilix.Console.Utilities
{
}

namespace Obvilix.Core.Loadin.LoadinManager
{
}
