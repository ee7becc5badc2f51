using System.Runtime.Serialization;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// What a refresh of one network group found in its container.
    /// </summary>
    [DataContract]
    public class NetworkGroupRefreshResult
    {
        [DataMember]
        public GroupId Group { get; set; }

        [DataMember]
        public NetResource Resource { get; set; }

        [DataMember]
        public NetNeighbourhoodGroupData Data { get; set; }
    }
}
