using System;
using System.Collections.Generic;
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
    [KnownType("GetKnownTypes")]
    public abstract class LoadinDescription
    {
        /// <summary>
        /// LoadinManager.svc sends LoadinInfo objects as descriptions; LoadinInfo lives in
        /// LoadinManager.dll above this assembly, so it is named here rather than referenced.
        /// </summary>
        private static IEnumerable<Type> GetKnownTypes()
        {
            var loadinInfo = Type.GetType("Obvilix.Common.Loadins.LoadinInfo, LoadinManager");
            return loadinInfo == null ? new Type[0] : new[] { loadinInfo };
        }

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
