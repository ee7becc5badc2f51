// The loadin's files name these namespaces in using lines; no type of this code stands in them.
namespace CommonTypes
{
}

namespace ConsoleSDK
{
}

namespace WinAuditSDK
{
}

namespace Microsoft.ManagementConsole.MessageBox
{
}

namespace Microsoft.SqlServer.Management.Common
{
}

namespace Obvilix.Console.Common.Controls
{
}

namespace Obvilix.Console.Common.Exceptions
{
}

namespace Obvilix.Console.Common.LoadinService
{
}

namespace Obvilix.Console.Common.Logging
{
}

namespace Obvilix.Console.Common.Messages
{
}

namespace Obvilix.Console.Common.WCFSessionTypes
{
}

namespace Obvilix.Console.Core.Helpers
{
}

namespace Obvilix.Console.Data.Concrete
{
}

namespace Obvilix.Console.DomainClient
{
}

namespace Obvilix.Console.LoadinServiceExt
{
}

namespace Obvilix.Console.LoadinServiceExtensions
{
}

namespace Obvilix.Console.LoadinServices
{
}

namespace Obvilix.Console.MMC.CoreConsoleMessageBoxService
{
}

namespace Obvilix.Console.MMC.DataBroker
{
}

namespace Obvilix.Console.MMC.Properties
{
}

namespace Obvilix.Console.MMC.WCF
{
}

namespace Obvilix.Console.PowerSave.Shared
{
}

namespace Obvilix.Console.Protocol
{
}

namespace Obvilix.Console.SDK.ClientLoadin
{
}

namespace Obvilix.Console.SDK.Lib
{
}

namespace Obvilix.Console.SDK.Location
{
}

namespace Obvilix.Console.SDK.Messages
{
}

namespace Obvilix.Console.SDK.Scaffold
{
}

namespace Obvilix.Console.SDK.ServerLoadin
{
}

namespace Obvilix.Console.SDK.Settings
{
}

namespace Obvilix.Console.Software.Library.Library
{
}

namespace Obvilix.Console.Software.Library.Library.Common
{
}

namespace Obvilix.Console.Utilities
{
}

namespace Obvilix.Core
{
}

namespace Obvilix.Core.Extensions
{
}

namespace Obvilix.Core.LoadIn.Extensions.Common
{
}

namespace Obvilix.Core.LoadinService
{
}

namespace Obvilix.Core.LoadinServiceExtensions
{
}

namespace Obvilix.Core.LoadinServiceExtensions.Configuration
{
}

namespace Obvilix.Core.Logging
{
}

namespace Obvilix.Database.SDK
{
}

namespace Obvilix.SDK.Common
{
}

namespace Obvilix.SDK.Logger
{
}

namespace Obvilix.SDKSynchronous
{
}
