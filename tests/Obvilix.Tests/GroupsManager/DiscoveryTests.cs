/*
 * Tests workstation-group discovery. It covers an LDAP root when no directory answers, the mapping
 * of directory errors to failure codes, and saving and loading LDAP trees as XML. It also covers
 * the fallback to the older groups file in the Upgrade folder, and a network refresh that finds
 * nothing. Root builds the top-level LDAP group that the LDAP tests share.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;
using Obvilix.Server.DiscoveryGroupsManager;
using Xunit;

namespace Obvilix.Tests.GroupsManager
{
    public class DiscoveryTests
    {
        static LdapGroupData Root()
        {
            var connection = new LdapConnectionInfo("localhost", "admin", "Secret-1", "", "", false, false,
                LdapConnectionInfo.AuthenticationMode.Authenticate, "dc=example,dc=com", "example");
            // The last argument is the parent id; null makes this a root, and the child built
            // later passes the root's id there.
            return new LdapGroupData(connection, new LdapGroupId(), "example", "dc=example,dc=com", null);
        }

        [Fact]
        public void LdapRootIsRefusedWithAFailureResultWhenNoDirectoryAnswers()
        {
            var server = new LdapGroupsServer();
            LdapGroupData root = Root();

            // TestConnection reports the failure as a result value, tagged with the root's id,
            // instead of throwing.
            LdapConnectionResult result = server.TestConnection(root);
            Assert.NotEqual(ELdapFailureCode.SUCCESS, result.Result);
            Assert.Equal(root.Id, result.GroupId);

            // AddConnectionRoot throws a FaultException that carries the same result code, and it
            // does not keep the root.
            var fault = Assert.Throws<FaultException<LdapConnectionResult>>(() => server.AddConnectionRoot(root));
            Assert.Equal(result.Result, fault.Detail.Result);
            Assert.Empty(server.GetConnectionRoots());

            // With the Begin/End pair the failure only surfaces when End is called, as a fault
            // that carries the root's id.
            fault = Assert.Throws<FaultException<LdapConnectionResult>>(() => server.EndGetChildren(server.BeginGetChildren(root, null, null)));
            Assert.Equal(root.Id, fault.Detail.GroupId);
        }

        [Fact]
        public void DirectoryErrorsMapToFailureCodes()
        {
            var discovery = new LdapDiscovery();
            LdapGroupData root = Root();

            // Codes 49 and 81 each map to their own failure code. Any other code, 32 here, maps to
            // UnhandledLDAPException and keeps the number in ErrorCode. A
            // DirectoryOperationException maps to NoResponse.
            Assert.Equal(ELdapFailureCode.LoginFailed, discovery.HandleExceptions(root, new LdapException(49)).Result);
            Assert.Equal(ELdapFailureCode.CouldNotBind, discovery.HandleExceptions(root, new LdapException(81)).Result);
            LdapConnectionResult other = discovery.HandleExceptions(root, new LdapException(32));
            Assert.Equal(ELdapFailureCode.UnhandledLDAPException, other.Result);
            Assert.Equal(32, other.ErrorCode);
            Assert.Equal(ELdapFailureCode.NoResponse, discovery.HandleExceptions(root, new DirectoryOperationException()).Result);
        }

        [Fact]
        public void LdapTreesAreSavedAndReadBackWithTheirCachesAndPassword()
        {
            // The tree has a root with one child, and the child holds one workstation, so the save
            // covers both the children and the workstation caches.
            var root = new LdapGroupsServer.Data(Root());
            var child = new LdapGroupsServer.Data(new LdapGroupData(root.Connection, new LdapGroupId(), "Lab", "ou=Lab,dc=example,dc=com", root.Id));
            child.UpdateWorkstations(new[] { new SerializedWorkstationData("PC01", "cn=PC01,ou=Lab,dc=example,dc=com", null) });
            root.UpdateChildren(new[] { child });

            var xml = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(xml))
            {
                new LdapXmlSerializer().Save(writer, new[] { root });
            }
            // The password text must not appear in the XML, yet Load restores it, so the saved
            // form hides it without losing it.
            Assert.DoesNotContain("Secret-1", xml.ToString());

            LdapGroupsServer.Data loaded = new LdapXmlSerializer().Load(XmlReader.Create(new StringReader(xml.ToString()))).Single();
            Assert.Equal(root.Id, loaded.Id);
            Assert.Equal("Secret-1", loaded.Connection.m_sPassword);
            Assert.Equal(LdapConnectionInfo.AuthenticationMode.Authenticate, loaded.Connection.m_userAuthentication);
            LdapGroupsServer.Data lab = loaded.Children.Single();
            Assert.Equal(root.Id, lab.Parent);
            // A loaded child counts as not refreshed even though its workstations came back with
            // it.
            Assert.False(lab.ChildrenRefreshed);
            Assert.Equal("PC01", lab.Workstations.Single().m_sName);
        }

        [Fact]
        public void OldLdapGroupsFileIsKeptWhenTheGroupsCannotBeSaved()
        {
            using (new DataFolder())
            {
                string old = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obvilix\\Obvilix Core 3\\Server\\Upgrade", "LDAPGroups.bin");
                Directory.CreateDirectory(Path.GetDirectoryName(old));
                // The older groups file is written in binary to the Upgrade folder, where an
                // import leaves it.
                using (Stream stream = File.Create(old))
                {
                    var oldGroups = new LdapSerializedGroupData();
                    oldGroups.AddGroup(new SerializedGroupData("Lab", "ou=Lab"));
                    new BinaryFormatter().Serialize(stream, oldGroups);
                }
                string groupsFile = ServerConfig.Instance.DiscoveryGroupsConfig.LDAPGroupsFile;
                // The current groups file's folder is missing, so the merged groups can't be written there.
                ServerConfig.Instance.DiscoveryGroupsConfig.LDAPGroupsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "LDAPGroups.bin");
                try
                {
                    // LoadGroup reads the old groups even though saving the merge fails, and that
                    // failure must leave the old file in place.
                    SerializedGroupData read = new WorkstationGroups<SerializedGroupData>(GroupCategory.LDAP).LoadGroup(null);
                    Assert.Equal("Lab", read.Groups.Single().DisplayName);
                    Assert.True(File.Exists(old));
                }
                finally
                {
                    // ServerConfig.Instance is shared by the whole process, so the path is put
                    // back even if an assert fails.
                    ServerConfig.Instance.DiscoveryGroupsConfig.LDAPGroupsFile = groupsFile;
                }
            }
        }

        [Fact]
        public void NetworkRefreshCompletesWithNothingFoundWhenTheWindowsNetworkCallsAreMissing()
        {
            // Without the Windows network calls the manager still answers: a root with an empty
            // name, and a refresh that completes through its callback with no groups and no
            // workstations.
            var manager = new NetNeighbourhoodManager();
            NetResource root = manager.GetRootNetResource();
            Assert.Equal(string.Empty, root.RemoteName);

            var done = new ManualResetEvent(false);
            IAsyncResult refresh = manager.BeginGroupRefresh(new GroupId("Network/WORKGROUP", false), root, ar => done.Set(), null);
            // Waiting for the callback before calling End keeps End from blocking and limits the
            // wait to 30 seconds.
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));

            NetworkGroupRefreshResult result = manager.EndGroupRefresh(refresh);
            Assert.Same(root, result.Resource);
            Assert.Empty(result.Data.Groups);
            Assert.Empty(result.Data.GetDiscoveredWorkstations());
        }
    }
}
