// Namespaces that files of this part name in using lines but that hold no types of their own.

namespace Obvilix.Console.Common.Workstations
{
}

namespace Obvilix.Common.Util
{
}
