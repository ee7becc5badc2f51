/*
 * Hosts a single-instance service whose contract interface extends the generic lock contract, and
 * checks that the host's only endpoint uses that derived contract rather than the base one.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Server.Core;
using Xunit;

namespace Obvilix.Tests.ObvilixServer
{
    public class ServiceContractTests
    {
        /// <summary>
        /// The contract adds Count to the Lock, IsLocked and Unlock operations it inherits.
        /// </summary>
        [ServiceContract]
        public interface IItemsContract : ILockableContract<Guid>
        {
            [OperationContract]
            int Count();
        }

        /// <summary>
        /// A single instance is needed because the host is given an existing object instead of a
        /// type.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        public class Items : IItemsContract
        {
            public int Count() { return 0; }
            public LockId Lock(Guid item) { return null; }
            public bool IsLocked(Guid item) { return false; }
            public bool Unlock(LockId key, Guid item) { return false; }
        }

        [Fact]
        public void ServiceWithALockContractIsHostedWithItsOwnContract()
        {
            ServiceHost host = new WcfServiceFactory().MakeUnsecureServiceHost("Items.svc", new Items());
            // Single throws unless exactly one endpoint was created.
            Assert.Equal(typeof(IItemsContract), host.Description.Endpoints.Single().Contract.ContractType);
        }
    }
}
