using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Identifies a core server; it is built from the machine id kept in ServerConfig.xml.
    /// </summary>
    [Serializable]
    public sealed class ServerId : UniqueId
    {
        public ServerId() : base() { }
        public ServerId(string guid) : base(guid) { }
        public ServerId(ServerId src) : base(src) { }
    }
}
