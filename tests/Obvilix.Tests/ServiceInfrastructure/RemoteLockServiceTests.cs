/*
 * Runs the remote locking classes end to end over WCF. LockService wraps a RemoteLockManager, and
 * LockClient calls it through a duplex client while a RemoteLockClient keeps its keys alive;
 * TestFactory builds both ends and records published events. Each test class instance opens an
 * unsecured TCP host on a free loopback port in the constructor and closes it in Dispose, together
 * with the lock manager. The tests cover refusing a held lock to a second client, expiry of locks
 * nobody refreshes, fault reporting when no server listens, and callbacks posted to the creating
 * thread's SynchronizationContext.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Xunit;

namespace Obvilix.Tests.ServiceInfrastructure
{
    [ServiceContract(Namespace = "Obvilix.Tests")]
    public interface ILockService : ILockableContract<string>, IRemoteLock
    {
    }

    // Server side as the product's lockable servers are written (LdapGroupsServer, TaskProcessorServer).
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LockService : ILockService
    {
        /// <summary>
        /// Built with the keep-alive span given to LockService; the expiry test relies on a lock
        /// that nobody refreshes being gone after that span.
        /// </summary>
        public RemoteLockManager<string> Locks;
        public LockService(TimeSpan keepAlive) { Locks = new RemoteLockManager<string>(keepAlive); }
        public LockId Lock(string item) { return Locks.Lock(item); }
        /// <summary>
        /// Maps to IsAnyPartLocked, so it takes no key and reports a lock held by anyone.
        /// </summary>
        public bool IsLocked(string item) { return Locks.IsAnyPartLocked(item); }
        public bool Unlock(LockId key, string item) { return Locks.Unlock(key, item); }
        /// <summary>
        /// Any result of Locks.RefreshLock is not used; the contract's bool is true whenever the
        /// call returns.
        /// </summary>
        public bool RefreshLock(LockId key) { Locks.RefreshLock(key); return true; }
    }

    // A server/client factory set up as the core server's WcfServiceHost sets up its own: named pipes
    // for the local host, TCP for a given address.
    public class TestFactory : WcfNamedPipeObjectFactory
    {
        public readonly List<PublishedEventArgs> Received = new List<PublishedEventArgs>();

        public TestFactory(string tcpHost) : base(tcpHost ?? "localhost")
        {
            EnableNamedPipeBinding = tcpHost == null;
            // Limits of 16 concurrent calls, instances and sessions, and 1 << 20 = 1,048,576 bytes
            // for buffers and messages; MaxItemsInObjectGraph is left unbounded.
            MaxConcurrentCalls = MaxConcurrentInstances = MaxConcurrentSessions = 16;
            MaxBufferSize = MaxBufferPoolSize = MaxReceivedMessageSize = 1 << 20;
            SendTimeout = ReceiveTimeout = TimeSpan.FromMinutes(1);
            MaxItemsInObjectGraph = int.MaxValue;
        }

        /// <summary>
        /// Raises the factory's closed event, so a test can simulate a lost connection; the
        /// callback test uses it to stop a queued callback from running.
        /// </summary>
        public void Disconnect() { GenerateClosedEvent(); }

        /// <summary>
        /// Appends every event that a service hosted by this factory publishes to Received, which
        /// EventPublishingTests inspects.
        /// </summary>
        protected override void HandleServiceEvent(object sender, PublishedEventArgs args) { Received.Add(args); }
    }

    // Console side as the product's proxies are written (TaskProcessorProxyClient, CoreStatusProxyClient).
    public class LockClient : WcfDuplexClient<ILockService>, IRemoteLock
    {
        public RemoteLockClient LockKeeper;
        public LockClient(WcfObjectFactory factory, TimeSpan keepAlive) : base(factory, "Locks.svc")
        {
            // Calls go through a non-secure call state for the same address, to match the host
            // made with MakeUnsecureServiceHost.
            RCState = new NonSecureRemoteCallState<ILockService>(factory, "Locks.svc");
            // The keeper is given this client as its IRemoteLock; keys passed to MonitorKey are
            // the ones the expiry test expects to stay locked.
            LockKeeper = new RemoteLockClient(keepAlive, this);
        }
        public LockId Lock(string item)
        {
            // The key is handed to the keeper as soon as the remote Lock returns, inside the same
            // remote call.
            return RemoteCall(service => { LockId key = service.Lock(item); LockKeeper.MonitorKey(key); return key; }).Execute();
        }
        public bool IsLocked(string item) { return RemoteCall(service => service.IsLocked(item)).Execute(); }
        public bool Unlock(LockId key, string item)
        {
            // The key stops being kept alive before the remote unlock. A failed call yields false
            // instead of throwing, which the unreachable-server test depends on.
            LockKeeper.RemoveMonitor(key);
            return RemoteCall(service => service.Unlock(key, item)).OnError(() => false).Execute();
        }
        public bool RefreshLock(LockId key) { return RemoteCall(service => service.RefreshLock(key)).Execute(); }
        /// <summary>
        /// SynchronizedInvoke posts the action to the SynchronizationContext that was current when
        /// the client was created, as the last test checks.
        /// </summary>
        public void Callback(Action action) { SynchronizedInvoke(action); }
    }

    public class RemoteLockServiceTests : IDisposable
    {
        readonly TestFactory m_Factory;
        readonly LockService m_Service;
        readonly ServiceHost m_Host;

        public RemoteLockServiceTests()
        {
            // xUnit creates a new class instance for each test, so each test gets its own port and
            // host.
            m_Factory = new TestFactory("127.0.0.1:" + FreePort());
            // Server locks last 600 ms without a refresh; the expiry test waits 2000 ms, more than
            // three such spans.
            m_Service = new LockService(TimeSpan.FromMilliseconds(600));
            m_Host = m_Factory.MakeUnsecureServiceHost<ILockService>("Locks.svc", m_Service);
            m_Host.Open();
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test, so the host and the manager the service holds
            // are released per test.
            m_Host.Close();
            m_Service.Locks.Dispose();
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused port; the number is read and the listener
        /// stopped so the host can bind that port.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void LockTakenOverTcpIsRefusedToSecondOwnerUntilReleased()
        {
            using (var first = new LockClient(m_Factory, TimeSpan.FromMinutes(1)))
            using (var second = new LockClient(m_Factory, TimeSpan.FromMinutes(1)))
            {
                // first holds "task". second is refused with a null key, sees the item locked, and
                // cannot unlock it with a new LockId.
                LockId key = first.Lock("task");
                Assert.NotNull(key);
                Assert.Null(second.Lock("task"));
                Assert.True(second.IsLocked("task"));
                Assert.False(second.Unlock(new LockId(), "task"));

                // Once the owner unlocks with its key, the second client can take the lock.
                Assert.True(first.Unlock(key, "task"));
                Assert.NotNull(second.Lock("task"));
            }
        }

        [Fact]
        public void LockKeptAliveByClientOutlivesOneNobodyRefreshes()
        {
            // The client's keep-alive span is 100 ms, shorter than the server's 600 ms.
            using (var client = new LockClient(m_Factory, TimeSpan.FromMilliseconds(100)))
            {
                Assert.NotNull(client.Lock("kept"));
                // Calling the service directly through RemoteCall skips MonitorKey, so "forgotten"
                // is locked but never handed to the keeper.
                Assert.NotNull(client.RemoteCall(service => service.Lock("forgotten")).Execute());

                // 2000 ms is more than three times the server's 600 ms span, so an unrefreshed
                // lock is expected to have lapsed.
                Thread.Sleep(2000);

                Assert.True(client.IsLocked("kept"));
                Assert.False(client.IsLocked("forgotten"));
            }
        }

        [Fact]
        public void UnreachableServerRaisesFaultInsteadOfThrowing()
        {
            // A separate factory on a free port where no host listens, so every call fails.
            var factory = new TestFactory("127.0.0.1:" + FreePort());
            var faults = new List<ConnectionEventArgs>();
            factory.Faulted += (sender, args) => faults.Add(args);
            using (var client = new LockClient(factory, TimeSpan.FromMinutes(1)))
            {
                // OnError turns the failed Unlock into false. The failure must still be reported
                // once on Faulted with ContractFault, and the factory must report itself
                // disconnected.
                Assert.False(client.Unlock(new LockId(), "task"));
            }
            Assert.Equal(EConnectionError.ContractFault, Assert.Single(faults).ErrorCode);
            Assert.False(factory.Connected);
        }

        /// <summary>
        /// Queues posted callbacks instead of running them, so the test decides when each one runs.
        /// </summary>
        class QueueContext : SynchronizationContext
        {
            public readonly Queue<Action> Posted = new Queue<Action>();
            public override void Post(SendOrPostCallback d, object state) { Posted.Enqueue(() => d(state)); }
        }

        [Fact]
        public void DuplexCallbackRunsOnCreatorsContextOnlyWhileConnected()
        {
            var context = new QueueContext();
            var previous = SynchronizationContext.Current;
            // The client is created while QueueContext is current, so its callbacks are posted
            // there; the previous context is restored at once for the rest of the test.
            SynchronizationContext.SetSynchronizationContext(context);
            LockClient client;
            try { client = new LockClient(m_Factory, TimeSpan.FromMinutes(1)); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }

            var seen = new List<bool>();
            using (client)
            {
                // Calling Callback runs neither action; both are queued and run only when
                // dequeued.
                client.Callback(() => seen.Add(client.IsLocked("task")));
                client.Callback(() => seen.Add(true));
                Assert.Empty(seen);

                // The first callback runs while still connected and calls IsLocked over TCP,
                // recording false because nothing holds "task".
                context.Posted.Dequeue()();
                Assert.Equal(new[] { false }, seen);

                // After Disconnect, the second queued callback is run but must not reach its
                // action, so seen keeps one entry.
                m_Factory.Disconnect();
                context.Posted.Dequeue()();
                Assert.Equal(new[] { false }, seen);
            }
        }
    }
}

namespace Obvilix.Tests.ServiceInfrastructure
{
    public class LockManagerTests
    {
        // The alert managers lock lists of ids this way.
        [Fact]
        public void ListLocksCollideOnAnySharedIdAndCoverOnlyTheirOwnIds()
        {
            // Two list strategies are combined: one decides when two locked lists collide, the
            // other when a key's list covers a given list.
            var locks = new LockManager<List<int>>(LockManager<List<int>>.ListCollisionDetectorStrategy<int>, LockManager<List<int>>.ListSubsetDetectorStrategy<int>);
            LockId key = locks.Lock(new List<int> { 1, 2 });

            // With {1,2} held, {2,3} shares 2 and is refused, while {3} is disjoint and granted
            // under its own key.
            Assert.Null(locks.Lock(new List<int> { 2, 3 }));
            Assert.NotNull(locks.Lock(new List<int> { 3 }));
            // The key covers {2} because 2 is in {1,2}, but not {2,3}, because 3 is outside {1,2}.
            Assert.True(locks.IsEveryPartLocked(key, new List<int> { 2 }));
            Assert.False(locks.IsEveryPartLocked(key, new List<int> { 2, 3 }));
            // Unlocking {3} with this key fails because 3 is not in {1,2}. Unlocking {1,2}
            // succeeds, after which 1 is free.
            Assert.False(locks.Unlock(key, new List<int> { 3 }));
            Assert.True(locks.Unlock(key, new List<int> { 1, 2 }));
            Assert.False(locks.IsAnyPartLocked(new List<int> { 1 }));
        }
    }
}
