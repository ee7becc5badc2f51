/*
 * Hosts a set of WCF ServiceHost objects over TCP or named pipes, using the inherited factory
 * settings. StartServices asks the supplied populator to build the hosts, starts the event
 * provider, opens each host asynchronously and waits for all the opens. Any failure clears Started
 * and leads to StopServices, which closes the hosts the same way, aborts those that throw, and
 * empties the list. Shutdown stops the services and then drops the base factory's config
 * subscription.
 */
namespace Obvilix.Server.Core
{
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;
    using Obvilix.Common.ServiceInfrastructure;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Linq;

    internal partial class WcfServiceHost : WcfServiceFactory
    {
        private DatabaseEventService m_EventProvider;

        private ICoreServer CoreServer { get; set; }

        private WcfHostType HostType { get; set; }

        private List<ServiceHost> Services { get; set; }

        /// <summary>
        /// Called with this object as the factory, so the hosts it builds pick up the current
        /// binding settings; its result replaces Services on each start.
        /// </summary>
        private Func<WcfObjectFactory, IEnumerable<ServiceHost>> PopulateServices { get; set; }

        private string Name { get; set; }

        public event Action<object, PublishedEventArgs> OnServiceEvent;

        private Tracing Tracer { get; set; }

        /// <summary>
        /// Set true at the start of StartServices; a failed open, including one reported in the
        /// async open callback, clears it, and so does StopServices.
        /// </summary>
        public bool Started { get; private set; }

        // ctor
        private WcfServiceHost(WcfHostType type, ICoreServer coreServer, Tracing tracer, Func<WcfObjectFactory, IEnumerable<ServiceHost>> populator)
        {
            Tracer = tracer;
            CoreServer = coreServer;
            PopulateServices = populator;
            Services = new List<ServiceHost>();
            HostType = type;
            Name = HostType.ToString();
            Started = false;
        }

        // ctor
        public WcfServiceHost(string hostingAddress, ICoreServer coreServer, Tracing tracer, Func<WcfObjectFactory, IEnumerable<ServiceHost>> populator)
            : this(WcfHostType.Tcp, coreServer, tracer, populator)
        {
            // TCP hosting turns off the named-pipe binding and keeps the given address as
            // RemoteHost.
            EnableNamedPipeBinding = false;
            RemoteHost = hostingAddress;
        }

        // ctor
        public WcfServiceHost(ICoreServer coreServer, Tracing tracer, Func<WcfObjectFactory, IEnumerable<ServiceHost>> populator)
            : this(WcfHostType.NetNamedPipe, coreServer, tracer, populator)
        {
        }

        public void StartServices()
        {
            // A second call while started does nothing. Started is set before opening so that the
            // failure paths can clear it.
            if (!Started)
            {
                Started = true;

                PopulateServiceSet();

                StartEventProvider();

                // The one-second timeout is set as each host's CloseTimeout, so it bounds later
                // closes, not the open.
                TimeSpan timeout = new TimeSpan(0, 0, 1);
                List<IAsyncResult> results = new List<IAsyncResult>();
                foreach (var service in Services)
                {
                    try
                    {
                        Tracer.Trace(string.Format("Starting {0} Service: {1} with close timeout {2}", Name, service.Description.Name, timeout));
                        service.CloseTimeout = timeout;
                        IAsyncResult res = service.BeginOpen(OnServiceOpened, service);
                        results.Add(res);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Error("Error starting service", ex);
                        Started = false;
                        // Stops opening further hosts; those already begun are still waited on,
                        // and then all of them are closed below.
                        break;
                    }
                }
                WaitForFinish(results);
            }

            // Reached after a synchronous throw or a failed open callback; in either case every
            // host is closed and the list is emptied.
            if (!Started)
            {
                StopServices();
            }
        }

        public void StopServices()
        {
            ClearEventProvider();
            Started = false;
            List<IAsyncResult> results = new List<IAsyncResult>();
            foreach (var service in Services)
            {
                Tracer.Trace(string.Format("Closing {0} service: {1}", Name, service.Description.Name));
                try
                {
                    // A host whose BeginClose throws is aborted instead and is not waited on.
                    IAsyncResult closeResult = service.BeginClose(OnServiceClosed, service);
                    results.Add(closeResult);
                }
                catch (Exception ex)
                {
                    Tracer.Error(string.Format("Error shutting down {0} service {1}", Name, service.Description.Name), ex);
                    service.Abort();
                }
            }
            WaitForFinish(results);
            Services.Clear();
        }

        public override void Shutdown()
        {
            StopServices();
            // base
            base.Shutdown();
        }

        public void AddNamedPipeBinding<T>(ServiceHost host, string objectName)
        {
            AddNetNamedPipeBinding<T>(host, objectName);
        }

        protected override void HandleServiceEvent(object sender, PublishedEventArgs args)
        {
            // Copies the delegate first so an unsubscribe between the null check and the call
            // cannot leave a null handler; subscribers see the event before the base handling
            // does.
            var handler = OnServiceEvent;
            if (handler != null)
            {
                handler(sender, args);
            }
            // base
            base.HandleServiceEvent(sender, args);
        }

        /// <summary>
        /// Runs when an open completes. EndOpen raises the open's exception, which is logged and
        /// clears Started so that StartServices stops all hosts.
        /// </summary>
        private void OnServiceOpened(IAsyncResult ar)
        {
            ServiceHost service = (ServiceHost)ar.AsyncState;
            try
            {
                service.EndOpen(ar);
            }
            catch (Exception ex)
            {
                Tracer.Error("Error starting service", ex);
                Started = false;
                return;
            }
            Tracer.Trace("Started: " + service.Description.Name);
        }

        private void OnServiceClosed(IAsyncResult ar)
        {
            ServiceHost service = (ServiceHost)ar.AsyncState;
            Tracer.Trace("Closed: " + service.Description.Name);
        }

        private void PopulateServiceSet()
        {
            Services = PopulateServices(this).ToList();
        }

        /// <summary>
        /// Polls in a tight loop with no delay or timeout until every result reports IsCompleted;
        /// an empty list returns at once.
        /// </summary>
        private void WaitForFinish(IEnumerable<IAsyncResult> asyncResults)
        {
            bool stillWaiting = false;
            while (stillWaiting == false)
            {
                stillWaiting = true;
                foreach (IAsyncResult ar in asyncResults)
                {
                    stillWaiting &= ar.IsCompleted;
                }
            }
        }

        private enum WcfHostType
        {
            NetNamedPipe,
            Tcp
        }
    }
}
