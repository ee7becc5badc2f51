using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

// New runtime assemblies and Namespaces
using Obvilix.Console.Common;


namespace Obvilix.Server.DiscoveryGroupsManager
{
    /// <summary>
    /// Maps type names from older group files to the Obvilix.Console.Common types in the
    /// CommonTypes assembly, and refuses any type outside the allow-list.
    /// </summary>
    internal class LdapSerializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (string serializableType in new string[] 
                             {  
                                "Obvilix.Console.MMC.LdapSerializedGroupData", 
                                "Obvilix.Console.MMC.SerializedWorkstationData", 
                                "Obvilix.Console.MMC.SerializedGroupData", 
                                "Obvilix.Console.MMC.LDAP_Discovery.LdapConnectionInfo+AuthenticationMode",
                                "Obvilix.Console.MMC.LDAP_Discovery.LdapConnectionInfo",
                             }
             )
            {
                // Substring match, so generic names such as List`1[[Obvilix.Console.MMC.X, ...]]
                // are found as well.
                if (typeName.Contains(serializableType))
                {
                    if (typeName.Contains("System.Collections.Generic.List"))
                    {
                        // For generic lists only the inner type and assembly names are rewritten
                        // inside the full type string; the outer List keeps its own assembly.
                        string nsNewCoreTypes = serializableType.Replace(serializableType.Contains("Obvilix.Console.MMC.LDAP_Discovery") ? "Obvilix.Console.MMC.LDAP_Discovery" : "Obvilix.Console.MMC", "Obvilix.Console.Common");
                        typeName = typeName.Replace(serializableType, nsNewCoreTypes).Replace("ObvilixConsoleSnapin", "CommonTypes");
                        break;
                    }
                    else
                    {
                        // The LDAP_Discovery types come from a deeper namespace, so that longer
                        // prefix is stripped for them instead of the shorter one.
                        var nsNameSpace = serializableType.Contains("Obvilix.Console.MMC.LDAP_Discovery") ? "Obvilix.Console.MMC.LDAP_Discovery" : "Obvilix.Console.MMC";
                        typeName = serializableType.Replace(nsNameSpace, "Obvilix.Console.Common");
                        assemblyName = "CommonTypes";
                        break;
                    }
                }
            }

            Type resolvedType = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            // An unresolvable type or one outside the allow-list stops deserialization with an
            // exception, which the loader catches and logs.
            if (resolvedType == null || !IsPermittedType(resolvedType))
            {
                throw new SerializationException(String.Format("Type {0}, {1} is not permitted in a group file.", typeName, assemblyName));
            }

            return resolvedType;
        }

        /// <summary>
        /// Permits primitives, enums, plain objects (a group's lock object), strings and a few value types, arrays and
        /// List&lt;&gt;/Nullable&lt;&gt; of permitted types, and anything in a namespace starting
        /// with "Obvilix.".
        /// </summary>
        private static bool IsPermittedType(Type type)
        {
            if (type.IsArray)
            {
                return IsPermittedType(type.GetElementType());
            }

            if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                if (definition != typeof(List<>) && definition != typeof(Nullable<>))
                {
                    return false;
                }
                return type.GetGenericArguments().All(IsPermittedType);
            }

            if (type.IsPrimitive || type.IsEnum || type == typeof(object) || type == typeof(string) || type == typeof(decimal) ||
                type == typeof(Guid) || type == typeof(DateTime) || type == typeof(TimeSpan))
            {
                return true;
            }

            return type.Namespace != null && type.Namespace.StartsWith("Obvilix.", StringComparison.Ordinal);
        }
    }

}
