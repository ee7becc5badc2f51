using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// How the server addresses workstations: by host name, or by IP address (IPv4 first).
    /// </summary>
    [DataContract]
    public enum EAddressMode
    {
        [EnumMember] Hostname,
        [EnumMember] IPv4ThenIPv6,
    }

    /// <summary>
    /// appSettings keys the server writes into the web console's web.config.
    /// </summary>
    public enum EWebAppFlags
    {
        WEBWOL_SHOW_ALL_USERS,
    }
}
