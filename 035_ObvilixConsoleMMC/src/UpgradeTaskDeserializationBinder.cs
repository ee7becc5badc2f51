/*
 * Resolves a serialized type by joining its type and assembly names into an assembly-qualified
 * name, and returns null whenever that resolution throws.
 */
namespace Obvilix.Console.MMC
{
    using System;
    using System.Runtime.Serialization;

    class UpgradeTaskDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            try
            {
                return System.Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
