/*
 * Browses an LDAP directory for discovery groups. It opens and binds a connection from a group's
 * connection settings, lists the container-like entries one level under a group as child groups,
 * and lists computers under a group, whether they sit directly under it or are named in its member
 * attribute. GetGroupChildren and GetGroupContents each open their own connection and drain a lazy
 * chain of iterators (RetrieveSubGroups or RetrieveWorkstations, then PerformSearch) into a list
 * before the connection is disposed. Windows directories are read in pages and other directories
 * in a single request, and only non-Windows entries carry a network address. HandleExceptions
 * turns the exceptions these calls raise into a failure code for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Server.DiscoveryGroupsManager
{
    using SearchResult = System.DirectoryServices.Protocols.SearchResultEntry;

    public class LdapDiscovery
    {

        /// <summary>
        /// Matches the entries treated as groups: organizations, organizational units, groups and
        /// containers. It is used both to list child groups one level down and for the base lookup
        /// of a group's own entry before its members are followed.
        /// </summary>
        private readonly string FilterSubtree = "(|(objectClass=Organization)(objectClass=organizationalUnit)(objectClass=group)(objectClass=container))";
        /// <summary>
        /// Matches computer objects, with the negated clause dropping those whose
        /// userAccountControl passes a bitwise matching-rule test against 2. Every workstation
        /// listing and every member lookup goes through this filter.
        /// </summary>
        private readonly string FilterComputer = "(&(objectClass=computer)(!(userAccountControl:1.2.840.113556.1.4.803:=2)))";
        /// <summary>
        /// Attribute holding the distinguished names of a group's members; PerformMemberSearch
        /// follows each of its values.
        /// </summary>
        private readonly string MemberAttribute = "member";

        public LdapDiscovery()
        {
            m_tracer = new Tracing("CoreConsole", "LDAP Discovery");
        }

        protected Tracing m_tracer;
        /// <summary>
        /// Entries requested per page when paging a Windows directory. For example, a result of
        /// 1200 entries comes back as three pages of 500, 500 and 200.
        /// </summary>
        private readonly int m_directoryPageSize = 500;

        public IEnumerable<SerializedWorkstationData> GetGroupContents(LdapGroupData group)
        {
            // The ToList inside the using block is needed because the retrieve methods are lazy
            // iterators. Returning them unmaterialized would run the searches after the connection
            // has been disposed.
            using (var connection = InitializeConnection(group))
            {
                return RetrieveWorkstations(group, connection).ToList();
            }
        }

        public IEnumerable<LdapGroupData> GetGroupChildren(LdapGroupData parent)
        {
            // Same pattern as GetGroupContents. Listing children also probes each child's own
            // children (see RetrieveSubGroups), so one call can send many searches over this
            // connection.
            using (var connection = InitializeConnection(parent))
            {
                return RetrieveSubGroups(parent, connection).ToList();
            }
        }

        private System.DirectoryServices.Protocols.LdapConnection InitializeConnection(LdapGroupData node)
        {
            var connectionInfo = node.Connection;
            var connection = new System.DirectoryServices.Protocols.LdapConnection(connectionInfo.m_sServerName);

            // Non-Windows directories use a Basic (simple) bind; Windows directories keep the
            // connection's default authentication type.
            if (!connectionInfo.m_bWindows)
            {
                connection.AuthType = System.DirectoryServices.Protocols.AuthType.Basic;
            }

            switch (connectionInfo.m_userAuthentication)
            {
                case LdapConnectionInfo.AuthenticationMode.Anonymous:
                    {
                        // Binds at once without credentials and then marks the connection
                        // anonymous, which makes the final Bind call below skip this connection.
                        connection.Bind(null);
                        connection.AuthType = System.DirectoryServices.Protocols.AuthType.Anonymous;
                    }
                    break;
                case LdapConnectionInfo.AuthenticationMode.Authenticate:
                    {
                        string userName = connectionInfo.m_sUsername;
                        string password = connectionInfo.m_sPassword;

                        if (!connectionInfo.m_bWindows)
                        {
                            // Non-Windows directories are given a distinguished name rather than
                            // an account name. For example, user "admin" with LDAP domain "corp"
                            // becomes "cn=admin,o=corp", and an empty LDAP domain leaves just
                            // "cn=admin".
                            userName = "cn=" + userName;

                            if (connectionInfo.m_sLdapDomain.Length > 0)
                            {
                                userName += ",o=" + connectionInfo.m_sLdapDomain;
                            }
                        }

                        // A non-empty domain is passed as the credential's domain; an empty one
                        // gives a credential with only the user name and password.
                        if (connectionInfo.m_sDomain.Length > 0)
                        {
                            connection.Credential = new System.Net.NetworkCredential(userName, password, connectionInfo.m_sDomain);
                        }
                        else
                        {
                            connection.Credential = new System.Net.NetworkCredential(userName, password);
                        }

                    }
                    break;
            }

            // Binds with the credential set above in authenticated mode. For any mode other than
            // the two handled cases no credential is set, so this bind uses the connection's
            // defaults.
            if (connection.AuthType != System.DirectoryServices.Protocols.AuthType.Anonymous)
                connection.Bind();

            return connection;
        }

        private IEnumerable<LdapGroupData> RetrieveSubGroups(LdapGroupData parent, System.DirectoryServices.Protocols.LdapConnection connection)
        {
            m_tracer.Trace("RetrieveSubGroups: Searching with root " + parent.Path);
            // OneLevel scope lists only the direct children of the group. The empty attribute list
            // asks the server for all user attributes, which is how name and
            // showInAdvancedViewOnly reach the helpers below.
            var search = new System.DirectoryServices.Protocols.SearchRequest(parent.Path,
                                                                              FilterSubtree,
                                                                              System.DirectoryServices.Protocols.SearchScope.OneLevel,
                                                                              Array.Empty<string>());
            var subSearch = PerformSearch(parent, search, connection);
            foreach (SearchResult entry in subSearch)
            {
                var adsPath = entry.DistinguishedName;

                // A hidden entry is dropped together with everything beneath it, because it is
                // never searched further.
                if (!ShouldHideGroup(entry))
                {
                    // Escaped spaces are turned back into plain ones, so Sales\ Team becomes Sales
                    // Team.
                    string name = GetADNodeName(entry).Replace("\\ ", " "); // Hmm. This is a LDAP quirk
                    // Each child gets a fresh LdapGroupId, records the parent's id and shares the
                    // parent's connection settings.
                    var node = new LdapGroupData(parent.Connection, new LdapGroupId(), name, adsPath, parent.Id);
                    // This is a recursive probe. Any stops at the first child yielded, but
                    // producing that child runs this same method on it, so the probe walks down
                    // the first qualifying branch at each level and sends one search per node it
                    // visits.
                    node.HasChildren = RetrieveSubGroups(node, connection).Any();

                    // When only groups with computers are wanted, a child is kept only if
                    // HasWorkstations finds child groups or computers under it.
                    if (!parent.Connection.m_bOnlyGroupsWithComputers || HasWorkstations(node, connection))
                    {
                        yield return node;
                    }
                }
            }
            // Runs only when the caller enumerates to the end; an early stop such as Any leaves
            // this trace unwritten.
            m_tracer.Trace("RetrieveSubGroups: Finished root " + parent.Path);
        }

        private IEnumerable<SerializedWorkstationData> RetrieveWorkstations(LdapGroupData group, System.DirectoryServices.Protocols.LdapConnection connection)
        {
            m_tracer.Trace("RetrieveWorkstations: Searching with root " + group.Path);
            // First pass: computers that sit directly under the group's entry.
            var search = new System.DirectoryServices.Protocols.SearchRequest(group.Path,
                                                                             FilterComputer,
                                                                             System.DirectoryServices.Protocols.SearchScope.OneLevel,
                                                                             Array.Empty<string>());
            var ouSearch = PerformSearch(group, search, connection);
            foreach (SearchResult entry in ouSearch)
            {
                var wks = MakeWorkstation(group, entry);
                yield return wks;
            }

            // Second pass: a base search on the group's own entry, which matches only if that
            // entry itself passes the group filter. Its member values are then resolved to
            // computers.
            search = new System.DirectoryServices.Protocols.SearchRequest(group.Path,
                                                                          FilterSubtree,
                                                                          System.DirectoryServices.Protocols.SearchScope.Base,
                                                                          Array.Empty<string>());
            ouSearch = PerformMemberSearch(group, search, connection);
            foreach (SearchResult entry in ouSearch)
            {
                var wks = MakeWorkstation(group, entry);
                yield return wks;
            }
            m_tracer.Trace("RetrieveWorkstations: Finished root " + group.Path);
        }

        private bool HasWorkstations(LdapGroupData parent, System.DirectoryServices.Protocols.LdapConnection connection)
        {
            // Short-circuits, so a node already known to have child groups counts as having
            // workstations without any search. Otherwise Any stops after the first computer found.
            return parent.HasChildren || RetrieveWorkstations(parent, connection).Any();
        }

        private SerializedWorkstationData MakeWorkstation(LdapGroupData group, SearchResult entry)
        {
            var cn = entry.DistinguishedName;

            var name = GetADNodeName(entry);
            m_tracer.Trace(string.Format("Adding workstation {0}, {1}", name, cn));

            // Null for Windows directories and for entries without the address attribute.
            var networkAddress = GetNovellComputerNetworkAddress(entry, group.Connection);

            return new SerializedWorkstationData(name, cn, networkAddress);
        }

        private IEnumerable<SearchResult> PerformMemberSearch(LdapGroupData group, System.DirectoryServices.Protocols.SearchRequest search, System.DirectoryServices.Protocols.LdapConnection connection)
        {
            var searchResult = PerformSearch(group, search, connection);
            foreach (SearchResult entry in searchResult)
            {
                // Entries without a member attribute contribute nothing.
                if (entry.Attributes.Contains(MemberAttribute))
                {
                    var memberSearch = entry.Attributes[MemberAttribute];
                    for (int i = 0; i < memberSearch.Count; i++)
                    {
                        // Each member DN gets its own base search with the computer filter, so
                        // members that don't match that filter yield no entry.
                        var subSearch = new System.DirectoryServices.Protocols.SearchRequest((string)memberSearch[i],
                                                                                             FilterComputer,
                                                                                             System.DirectoryServices.Protocols.SearchScope.Base,
                                                                                             Array.Empty<string>());
                        var subEntries = PerformSearch(group, subSearch, connection);
                        foreach (SearchResult subEntry in subEntries)
                        {
                            yield return subEntry;
                        }
                    }
                }
            }
        }

        private IEnumerable<SearchResult> PerformSearch(LdapGroupData group, System.DirectoryServices.Protocols.SearchRequest search, System.DirectoryServices.Protocols.LdapConnection connection)
        {
            // Windows directories are searched with the paged-results control; other directories
            // get one request and whatever the server returns in it.
            if (group.Connection.m_bWindows)
            {
                var pageRequest = new System.DirectoryServices.Protocols.PageResultRequestControl(m_directoryPageSize);
                // The control is added to the caller's request object. Every caller in this class
                // builds a fresh request for each call.
                search.Controls.Add(pageRequest);

                var pageCount = 0;
                for (; ; )
                {
                    var response = (System.DirectoryServices.Protocols.SearchResponse)connection.SendRequest(search);
                    pageCount++;

                    // A reply must carry exactly one control, the paging response; anything else
                    // is treated as a server without paging support. This check runs before the
                    // result code is looked at.
                    if (response.Controls.Length != 1 ||
                        !(response.Controls[0] is System.DirectoryServices.Protocols.PageResultResponseControl))
                    {
                        m_tracer.Error("The LDAP server does not support paging the result set");
                        // Because this is an iterator, the exception is raised while the caller
                        // enumerates. HandleExceptions sends code 100 through its default branch,
                        // reporting UnhandledLDAPException with ErrorCode 100.
                        throw new System.DirectoryServices.Protocols.LdapException(100);
                    }

                    // A non-success result also ends the search with the same exception, after the
                    // DN, result code and server message are logged.
                    if (response.ResultCode != System.DirectoryServices.Protocols.ResultCode.Success)
                    {
                        m_tracer.Warning("LDAP Request for distinguished name \"" + search.DistinguishedName + "\" failed with result code \"" + response.ResultCode.ToString() + "\" and error message \"" + response.ErrorMessage + "\".");
                        // Something has gone wrong so just bail.
                        throw new System.DirectoryServices.Protocols.LdapException(100);
                    }

                    var pageResponse = (System.DirectoryServices.Protocols.PageResultResponseControl)response.Controls[0];
                    m_tracer.Trace("Page: " + pageCount.ToString() + " contains " + response.Entries.Count.ToString() + " response entries");

                    // A page's entries are yielded before the next page is requested, so a
                    // consumer that stops early never fetches the later pages.
                    foreach (SearchResult entry in response.Entries)
                    {
                        yield return entry;
                    }

                    // An empty cookie marks the last page. Otherwise the server's cookie is sent
                    // back to fetch the next page of the same search.
                    if (pageResponse.Cookie.Length == 0)
                        break;

                    pageRequest.Cookie = pageResponse.Cookie;
                }
            }
            else
            {
                var response = (System.DirectoryServices.Protocols.SearchResponse)connection.SendRequest(search);
                foreach (SearchResult entry in response.Entries)
                {
                    yield return entry;
                }
            }
        }

        private string ParseCNString(string sCNString)
        {
            // Takes the value of the first attribute in a DN, meaning the text between the first
            // '=' and the first comma. For "CN=PC01,OU=Sales", '=' is at 2 (so the start is 3) and
            // the comma at 7, giving Substring(3, 4) = "PC01"; "CN=PC01" with no comma also gives
            // "PC01".
            string sCNName = "";
            int nFirstCommaLocation = sCNString.IndexOf(',');
            // Adding 1 turns a missing '=' (-1) into 0, so the check below rejects it and the
            // result stays empty.
            int nFirstEqualLocation = sCNString.IndexOf('=') + 1;

            if (nFirstEqualLocation > 0)
            {
                // A comma before or right after the first '=' falls into neither branch and the
                // result stays empty. For example, "a,b=c" has its comma at 1 and start 4.
                if (nFirstCommaLocation > nFirstEqualLocation)
                {
                    sCNName = sCNString.Substring(nFirstEqualLocation, (nFirstCommaLocation - nFirstEqualLocation));
                }
                else if (nFirstCommaLocation < 0)
                {
                    sCNName = sCNString.Substring(nFirstEqualLocation);
                }
            }

            return sCNName;
        }

        /// <summary>
        /// Get the pretty name for the object, if possible.
        /// </summary>
        private string GetADNodeName(System.DirectoryServices.Protocols.SearchResultEntry sre)
        {
            // Returns the first value of the name attribute decoded as UTF-8, with the decoder
            // built to throw on invalid bytes rather than substitute characters. If the attribute
            // has no values, the code falls through to parsing the DN.
            if (sre.Attributes.Contains("name"))
            {
                var utf8 = new System.Text.UTF8Encoding(false, true);
                foreach (byte[] value in sre.Attributes["name"])
                {
                    return utf8.GetString(value);
                }
            }

            // Otherwise, parse the DN into a more friendly name than the path
            return ParseCNString(sre.DistinguishedName);
        }

        private bool ShouldHideGroup(System.DirectoryServices.Protocols.SearchResultEntry sre)
        {
            bool bShouldHideGroup = false;
            // Only a value equal to the exact text TRUE hides the group. Other values, other
            // casing or a missing attribute leave it visible.
            if (sre.Attributes.Contains("showInAdvancedViewOnly"))
            {
                var utf8 = new System.Text.UTF8Encoding(false, true);
                foreach (byte[] value in sre.Attributes["showInAdvancedViewOnly"])
                {
                    if (utf8.GetString(value) == "TRUE")
                    {
                        bShouldHideGroup = true;
                    }
                }
            }

            return bShouldHideGroup;
        }

        public LdapConnectionResult HandleExceptions(LdapGroupData group, Exception ex)
        {
            // The initial UnexpectedError is overwritten on every path below.
            var result = new LdapConnectionResult(group.Id);
            var errorType = ELdapFailureCode.UnexpectedError;
            if (ex is System.DirectoryServices.Protocols.LdapException)
            {
                var ldapException = (System.DirectoryServices.Protocols.LdapException)ex;

                m_tracer.Trace("Caught LdapException with error code " + ldapException.ErrorCode.ToString(), ldapException);
                if (!string.IsNullOrEmpty(ldapException.ServerErrorMessage))
                {
                    m_tracer.Trace("Server error message for LdapException was \"" + ldapException.ServerErrorMessage + "\"", ldapException);
                }

                // Only codes 49 and 81 have their own failure codes. Any other code, including 100
                // from PerformSearch, is copied into result.ErrorCode.
                switch (ldapException.ErrorCode)
                {
                    case 49: // Login failed
                        errorType = ELdapFailureCode.LoginFailed;
                        break;
                    case 81: // Could not bind to server. Server is down?
                        errorType = ELdapFailureCode.CouldNotBind;
                        break;
                    default:
                        result.ErrorCode = ldapException.ErrorCode;
                        errorType = ELdapFailureCode.UnhandledLDAPException;
                        break;
                }
            }
            else if (ex is System.DirectoryServices.Protocols.DirectoryOperationException)
            {
                var operationException = (System.DirectoryServices.Protocols.DirectoryOperationException)ex;

                if (operationException.Response == null)
                {
                    m_tracer.Trace("Caught DirectoryOperationException with null response", operationException);
                }
                else
                {
                    m_tracer.Trace("Caught DirectoryOperationException with result code " + operationException.Response.ResultCode.ToString(), operationException);
                }

                // A missing response and the two recognised result codes get specific failure
                // codes; every other result code is reported as
                // UnhandledDirectoryOperationExceptionError.
                if (operationException.Response == null)
                {
                    errorType = ELdapFailureCode.NoResponse;
                }
                else if (operationException.Response.ResultCode == System.DirectoryServices.Protocols.ResultCode.InvalidDNSyntax)
                {
                    errorType = ELdapFailureCode.InvalidDNSyntax;
                }
                else if (operationException.Response.ResultCode == System.DirectoryServices.Protocols.ResultCode.OperationsError)
                {
                    errorType = ELdapFailureCode.OperationsError;
                }
                else
                {
                    errorType = ELdapFailureCode.UnhandledDirectoryOperationExceptionError;
                }
            }
            else
            {
                m_tracer.Trace("Caught Exception", ex);
                // Exceptions of any other type are reported with the same code as an unrecognised
                // directory operation error.
                errorType = ELdapFailureCode.UnhandledDirectoryOperationExceptionError;
            }


            m_tracer.Trace("returning sc: " + errorType.ToString());
            result.Result = errorType;
            return result;
        }

        private string GetNovellComputerNetworkAddress(SearchResult sre, LdapConnectionInfo ldapConnectionInfo)
        {
            string wmNetworkAddress = null;
            if (!ldapConnectionInfo.m_bWindows)
            {
                if (sre.Attributes.Contains("wMNetworkAddress"))
                {
                    // Only the first value is used, cast to a string.
                    wmNetworkAddress = (string)sre.Attributes["wMNetworkAddress"][0];
                }
            }
            return wmNetworkAddress;
        }
    }
}
