using System.Runtime.Serialization;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// What the server tells a console about one installed loadin: product, name, version and the
    /// console versions it works with. Subclasses say whether it is the core loadin.
    /// </summary>
    [DataContract]
    public abstract class LoadinDescription
    {
        [DataMember]
        public ProductId ProductId { get; protected set; }

        [DataMember]
        public string DisplayName { get; protected set; }

        [DataMember]
        public VersionNumber Version { get; protected set; }

        [DataMember]
        public VersionNumber MinimumConsoleVersion { get; protected set; }

        [DataMember]
        public VersionNumber MaximumConsoleVersion { get; protected set; }

        public abstract bool IsCoreLoadin { get; }
    }
}
