using System.Reflection;
using Obvilix.Console.Common;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// A base class for the server configuration types, built on XmlSerializerBase
    /// </summary>
    public abstract class ServerConfigXmlBase : XmlSerializerBase
    {
        /// <summary>
        /// Returns the machine ID
        /// </summary>
        protected override string EncryptionKey
        {
            // Reads the singleton's MachineId at the time of use, not this object's own. While a
            // file is being read, that is the value from the previous load or the default.
            get { return ServerConfig.Instance.MachineId; }
        }

        /// <summary>
        /// Reading ServerConfig.Tracer runs ServerConfig's static constructor first, and that
        /// constructor sets Tracer before it creates any instance.
        /// </summary>
        public ServerConfigXmlBase() : base(ServerConfig.Tracer)
        {
        }

        protected override bool EvaluateProperty(PropertyInfo property)
        {
            return true;
        }
    }
}
