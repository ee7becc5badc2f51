/*
 * Wraps one LDAP query for the direct child groups of a parent group as an asynchronous result.
 * The constructor registers Execute, which asks LdapDiscovery for the children of Parent, and
 * HandleError, which turns any failure into a FaultException<LdapConnectionResult>.
 * LdapGroupsServer starts it in BeginGetChildren and reads Parent again in EndGetChildren.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;


namespace Obvilix.Server.DiscoveryGroupsManager
{
    public class LdapChildrenAsyncResult : ServerAsyncResult<IEnumerable<LdapGroupData>>
    {
        public LdapGroupData Parent { get; private set; }

        public LdapChildrenAsyncResult(LdapGroupData parent, AsyncCallback callback, object state)
            : base(()=>new List<LdapGroupData>(), callback, state)
        {
            Parent = parent;

            OnExecute(Execute);
            OnError(HandleError);
        }

        private IEnumerable<LdapGroupData> HandleError(Exception ex)
        {
            var discover = new LdapDiscovery();
            throw new FaultException<LdapConnectionResult>(discover.HandleExceptions(Parent, ex));
        }

        private IEnumerable<LdapGroupData> Execute()
        {
            var discover = new LdapDiscovery();
            return discover.GetGroupChildren(Parent);
        }
    }
}
