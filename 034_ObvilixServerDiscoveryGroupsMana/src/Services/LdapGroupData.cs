using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// One group of a directory tree: the connection to its directory server, its distinguished
    /// name (Path) and its place in the tree. A connection root has no parent.
    /// </summary>
    [DataContract]
    public class LdapGroupData
    {
        [DataMember]
        public LdapConnectionInfo Connection { get; private set; }

        [DataMember]
        public LdapGroupId Id { get; private set; }

        [DataMember]
        public string DisplayName { get; private set; }

        [DataMember]
        public string Path { get; private set; }

        [DataMember]
        public LdapGroupId Parent { get; private set; }

        /// <summary>
        /// Whether the directory holds groups beneath this one.
        /// </summary>
        [DataMember]
        public bool HasChildren { get; set; }

        public LdapGroupData(LdapConnectionInfo connection, LdapGroupId id, string displayName, string path, LdapGroupId parent)
        {
            Connection = connection;
            Id = id;
            DisplayName = displayName;
            Path = path;
            Parent = parent;
        }
    }
}
