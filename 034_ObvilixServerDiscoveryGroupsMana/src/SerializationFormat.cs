/*
 * Enum of serialization formats; invalid is first, so it is the zero default.
 */
namespace Obvilix.Server.DiscoveryGroupsManager
{
    public enum SerializationFormat
    {
        invalid, XML, binary
    }
};
