// AgentConfig.cs names this namespace; the Wake-on-LAN types stand in Obvilix.Core.
namespace Obvilix.Core.WakeOnLan
{
}
