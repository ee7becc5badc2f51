/*
 * Wraps one LDAP query for the workstations inside a group as an asynchronous result, in the same
 * way as the child-group query. Execute asks LdapDiscovery for the contents of Parent, and
 * HandleError converts any exception into a FaultException<LdapConnectionResult> through
 * LdapDiscovery.HandleExceptions. LdapGroupsServer creates it in BeginGetContents and uses Parent
 * in EndGetContents to store the workstations in its cache.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;

namespace Obvilix.Server.DiscoveryGroupsManager
{
    public class LdapContentsAsyncResult : ServerAsyncResult<IEnumerable<SerializedWorkstationData>>
    {
        public LdapGroupData Parent { get; private set; }

        public LdapContentsAsyncResult(LdapGroupData parent, AsyncCallback callback, object state)
            : base(() => new List<SerializedWorkstationData>(), callback, state)
        {
            Parent = parent;

            OnError(HandleError);
            OnExecute(Execute);
        }

        private IEnumerable<SerializedWorkstationData> HandleError(Exception ex)
        {
            var discover = new LdapDiscovery();
            throw new FaultException<LdapConnectionResult>(discover.HandleExceptions(Parent, ex));
        }

        private IEnumerable<SerializedWorkstationData> Execute()
        {
            var discover = new LdapDiscovery();
            return discover.GetGroupContents(Parent);
        }
    }
}
