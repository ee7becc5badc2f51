namespace Obvilix.Server.Core
{
    using Obvilix.Common.ServiceInfrastructure;
    using System;

    internal partial class WcfServiceHost
    {
        /// <summary>
        /// While the TCP services run, data store notifications and computed status changes are
        /// published as service events; only the TCP host hands its events to the event service,
        /// and the named-pipe host also runs when no database is configured.
        /// </summary>
        private void StartEventProvider()
        {
            if (HostType != WcfHostType.Tcp || m_EventProvider != null)
            {
                return;
            }

            try
            {
                m_EventProvider = new DatabaseEventService(CoreServer.CreateDataStoreAccessHelper(true), CoreServer.AdvancedWorkstationStatus);
                m_EventProvider.OnEvent += HandleServiceEvent;
                m_EventProvider.Subscribe();
            }
            catch (Exception ex)
            {
                Tracer.Error("Error starting the data store event provider", ex);
                ClearEventProvider();
            }
        }

        private void ClearEventProvider()
        {
            if (m_EventProvider != null)
            {
                m_EventProvider.OnEvent -= HandleServiceEvent;
                m_EventProvider.Dispose();
                m_EventProvider = null;
            }
        }
    }
}
