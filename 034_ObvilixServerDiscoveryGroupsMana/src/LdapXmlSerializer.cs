/*
 * Persists LDAP discovery group trees to XML and restores them. Save writes an ldapRoots element
 * holding one root element per tree. Each root carries the group's attributes and its nested node
 * and workstation elements first, then a connection element whose password is protected with
 * machine-scoped DPAPI and Base64 encoded. Load streams the root elements from the reader and
 * rebuilds the connection first. It then builds the group tree recursively, passing that same
 * connection to every group. A root that fails to restore is traced and left out, so the result
 * can hold fewer roots than the file does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography;

using Obvilix.Common.Services;
using Obvilix.Console.Common;
using static Obvilix.Server.DiscoveryGroupsManager.LdapGroupsServer;

namespace Obvilix.Server.DiscoveryGroupsManager
{
    public class LdapXmlSerializer
    {
        /// <summary>
        /// Fixed additional entropy passed to both Protect and Unprotect. The two must match, so
        /// changing this value makes passwords saved earlier fail to decrypt, and they load as
        /// empty strings.
        /// </summary>
        private byte[] EncryptionEntropy { get { return Encoding.Unicode.GetBytes("Obvilix Core Server"); } }

        private Tracing Tracer { get; set; }

        public LdapXmlSerializer()
        {
            Tracer = new Tracing("CoreServer", "LdapXml");
        }

        /// <summary>
        /// Returns one Data for each root element that restored without throwing. An empty
        /// document, or one with no root elements, yields an empty list.
        /// </summary>
        public IEnumerable<Data> Load(XmlReader reader)
        {
            List<Data> roots = new List<Data>();

            foreach (XElement element in ReadElements(reader, "root"))
            {
                try
                {
                    // The connection is read before the groups because every group in the tree is
                    // constructed with it.
                    LdapConnectionInfo connection = ReadConnection(element);

                    Data rootGroup = ReadGroupData(connection, element, null);
                    roots.Add(rootGroup);
                }
                catch (Exception e)
                {
                    // This catch covers a missing connection element, an unknown connection field,
                    // a non-numeric Authentication value and a missing attribute on the root
                    // element itself.
                    Tracer.Trace("Unhandled exception restoring ldap root, skipping restore for this root", e);
                }
            }

            return roots;
        }

        /// <summary>
        /// The caller owns the writer and opens and closes the document around this call. Each
        /// root's Connection is dereferenced for every field.
        /// </summary>
        public void Save(XmlWriter writer, IEnumerable<Data> roots)
        {
            writer.WriteStartElement("ldapRoots");

            foreach (Data root in roots)
            {
                writer.WriteStartElement("root");

                // WriteGroup adds attributes to the root element just opened, so it must run
                // before any child element is started, because XmlWriter rejects attributes once
                // content has been written.
                WriteGroup(writer, root);

                writer.WriteStartElement("connection");
                WriteElementBool(writer, "HideEmpty", root.Connection.m_bOnlyGroupsWithComputers);
                WriteElementBool(writer, "IsWindows", root.Connection.m_bWindows);
                writer.WriteElementString("FullName", root.Connection.m_sDistinguishedName);
                writer.WriteElementString("Domain", root.Connection.m_sDomain);
                writer.WriteElementString("LdapDomain", root.Connection.m_sLdapDomain);
                // If encryption fails, an empty string is stored here instead of an exception
                // being thrown.
                writer.WriteElementString("Password", Encrypt(root.Connection.m_sPassword));
                writer.WriteElementString("Server", root.Connection.m_sServerName);
                writer.WriteElementString("TargetOU", root.Connection.m_sTargetOU);
                writer.WriteElementString("User", root.Connection.m_sUsername);
                // The enum is stored as its integer value and read back with int.Parse, so
                // renumbering AuthenticationMode would change the meaning of saved files.
                writer.WriteElementString("Authentication", ((int)root.Connection.m_userAuthentication).ToString());
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Recursive. It writes the current group's attributes onto whatever element is open, then
        /// one node element per child (recursing) and one workstation element per workstation. The
        /// refreshed flags are written as 1 or 0 and read back by comparing against 1.
        /// </summary>
        private void WriteGroup(XmlWriter writer, Data root)
        {
            writer.WriteAttributeString("id", root.Id.ToString());
            writer.WriteAttributeString("name", root.DisplayName);
            writer.WriteAttributeString("path", root.Path);
            writer.WriteAttributeString("workstations", (root.WorkstationsRefreshed ? "1" : "0"));
            writer.WriteAttributeString("children", (root.ChildrenRefreshed ? "1" : "0"));

            foreach (Data child in root.Children)
            {
                writer.WriteStartElement("node");
                WriteGroup(writer, child);
                writer.WriteEndElement();
            }

            foreach (SerializedWorkstationData workstation in root.Workstations)
            {
                writer.WriteStartElement("workstation");
                writer.WriteAttributeString("name", workstation.m_sName);
                writer.WriteAttributeString("address", workstation.m_sNetworkAddress);
                writer.WriteAttributeString("path", workstation.m_sText);
                writer.WriteEndElement();
            }
        }

        private void WriteElementBool(XmlWriter writer, string name, bool value)
        {
            writer.WriteElementString(name, value ? "true" : "false");
        }

        /// <summary>
        /// Rebuilds one group and its subtree, with parent being the Id of the enclosing group
        /// (null for a root). The attribute reads sit outside the try, so a missing id, name, path,
        /// workstations or children attribute throws to the caller: the parent's try for a nested
        /// node, or Load for a root.
        /// </summary>
        private Data ReadGroupData(LdapConnectionInfo connection, XElement root, LdapGroupId parent)
        {
            string id = root.Attribute(XName.Get("id")).Value;
            string name = root.Attribute(XName.Get("name")).Value;
            string path = root.Attribute(XName.Get("path")).Value;
            LdapGroupId identifier = new LdapGroupId(id);
            bool refreshedWorkstations = root.Attribute(XName.Get("workstations")).Value == "1";
            bool refreshedChildren = root.Attribute(XName.Get("children")).Value == "1";
            Data group = new Data(new LdapGroupData(connection, identifier, name, path, parent));

            try
            {
                List<Data> children = new List<Data>();
                foreach (XElement childgroup in root.Elements("node"))
                {
                    Data child = ReadGroupData(connection, childgroup, group.Id);                    
                    children.Add(child);
                }

                // Children are always parsed but only attached when the saved children flag is 1.
                // With children="0" and three node elements, all three are built and then dropped.
                if (refreshedChildren)
                {
                    group.UpdateChildren(children);
                }
            
                List<SerializedWorkstationData> workstations = new List<SerializedWorkstationData>();
                foreach (XElement workstation in root.Elements("workstation"))
                {
                    name = workstation.Attribute(XName.Get("name")).Value;
                    string address = workstation.Attribute(XName.Get("address")).Value;
                    path = workstation.Attribute(XName.Get("path")).Value;
                    SerializedWorkstationData data = new SerializedWorkstationData(name, path, address);
                    workstations.Add(data);
                }

                // Workstations follow the same rule: the list is only applied when the
                // workstations flag was 1.
                if (refreshedWorkstations)
                {
                    group.UpdateWorkstations(workstations);
                }
            }
            catch (Exception e)
            {
                // A failure while reading a child or a workstation leaves out the updates not yet
                // applied, but the group itself is still returned.
                Tracer.Trace(String.Format("Unhandled exception restoring data for ldap group: {0}, skipping restore for this group", path), e);
            }

            return group;
        }

        /// <summary>
        /// Takes the first connection element below the root. If there is none, element is null and
        /// the loop throws, which Load traces as a skipped root. Every descendant must be a known
        /// field name, or the whole root is rejected. Fields that are absent keep the defaults of a
        /// new LdapConnectionInfo.
        /// </summary>
        private LdapConnectionInfo ReadConnection(XElement root)
        {
            XElement element = root.Descendants("connection").FirstOrDefault();
            LdapConnectionInfo connection = new LdapConnectionInfo();
            foreach (XElement child in element.Descendants())
            {
                switch (child.Name.LocalName)
                {
                    case "HideEmpty":
                        // The comparison ignores case, so True and TRUE read as true; any other
                        // text reads as false.
                        connection.m_bOnlyGroupsWithComputers = (child.Value.ToLower() == "true");
                        break;

                    case "IsWindows":
                        connection.m_bWindows = (child.Value.ToLower() == "true");
                        break;

                    case "FullName":
                        connection.m_sDistinguishedName = child.Value;
                        break;

                    case "Domain":
                        connection.m_sDomain = child.Value;
                        break;

                    case "LdapDomain":
                        connection.m_sLdapDomain = child.Value;
                        break;

                    case "Password":
                        connection.m_sPassword = Decrypt(child.Value);
                        break;

                    case "Server":
                        connection.m_sServerName = child.Value;
                        break;

                    case "TargetOU":
                        connection.m_sTargetOU = child.Value;
                        break;

                    case "User":
                        connection.m_sUsername = child.Value;
                        break;

                    case "Authentication":
                        // A non-numeric value makes int.Parse throw and rejects the root. A number
                        // with no matching enum member is kept as it is.
                        connection.m_userAuthentication = (LdapConnectionInfo.AuthenticationMode)int.Parse(child.Value);
                        break;

                    default:
                        throw new InvalidOperationException("Unkown xml element: " + child.Name?.ToString());
                }
            }

            return connection;
        }

        /// <summary>
        /// Yields each element with the given name, wherever it appears, as a detached XElement.
        /// XElement.ReadFrom leaves the reader on the node after the element, so the inner loop
        /// re-checks that node. If it is another matching sibling, it is read at once instead of
        /// being skipped by the outer Read.
        /// </summary>
        private IEnumerable<XElement> ReadElements(XmlReader reader, string name)
        {
            reader.MoveToContent();

            while (reader.Read())
            {
                while (reader.NodeType == XmlNodeType.Element && reader.Name == name)
                {
                    XElement element = (XElement)XElement.ReadFrom(reader);

                    yield return element;
                }
            }
        }

        /// <summary>
        /// Returns Base64 of the DPAPI-protected UTF-16 bytes. LocalMachine scope ties the result
        /// to this computer rather than to one user, so a file copied to another machine loads with
        /// empty passwords.
        /// </summary>
        private string Encrypt(string data)
        {
            try
            {
                byte[] encryptedBytes = ProtectedData.Protect(Encoding.Unicode.GetBytes(data), EncryptionEntropy, DataProtectionScope.LocalMachine);
                return Convert.ToBase64String(encryptedBytes);
            }
            catch (Exception e)
            {
                Tracer.Warning("Unhandled exception encrypting ldap connection data", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Reverses Encrypt. Invalid Base64, data protected on another machine or data protected
        /// with different entropy all end in the catch and give an empty password rather than an
        /// exception.
        /// </summary>
        private string Decrypt(string data)
        {
            try
            {
                byte[] decryptedBytes = ProtectedData.Unprotect(Convert.FromBase64String(data), EncryptionEntropy, DataProtectionScope.LocalMachine);
                return Encoding.Unicode.GetString(decryptedBytes);
            }
            catch (Exception e)
            {
                Tracer.Warning("Unhandled exception decrypting ldap connection data", e);
                return string.Empty;
            }
        }
    }
}
