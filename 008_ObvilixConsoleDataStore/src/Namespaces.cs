// Namespaces that files of the data store layer import but that hold no types.

namespace Obvilix.Common.console
{
}

namespace Obvilix.Console.ClientCommon
{
}

namespace Obvilix.Console.Deploy.DAL
{
}

namespace Obvilix.Console.Framework
{
}

namespace Obvilix.Console.Internals
{
}

namespace Obvilix.Console.Policy.Engine
{
}

namespace Obvilix.Common.ServiceInfrastructure.IO
{
}

namespace Obvilix.Common.ServiceInfrastructure.Logging
{
}
