/*
 * Tests how WksManagement reads agent state from an in-memory computed-status store. The Add
 * helper files a workstation with two status items, the discovered flag and the last core agent
 * event. The tests then check three results built from those items: the agent state of each
 * workstation, one management state for a whole selection, and the reported workstations, which
 * must come only from the list passed in.
 */
using System;
using System.Collections.Generic;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Server.SDK;
using Xunit;

namespace Obvilix.Tests.DataStoreAccess
{
    public class WksManagementTests
    {
        /// <summary>
        /// Each call makes a new random WorkstationId, so workstations never collide, and stores
        /// the event as the int value of the enum.
        /// </summary>
        static WorkstationId Add(ComputedStatusDataStoreAccess store, bool discovered, int lastCoreEvent)
        {
            var wks = new WorkstationId(Guid.NewGuid());
            store.UpdateStatus(new WorkstationStatus(wks, new List<StatusItem>
            {
                new StatusItem(StatusItemIdConstants.IsDiscovered, typeof(bool), discovered),
                new StatusItem(StatusItemIdConstants.WksAgentLastEvent, typeof(int), lastCoreEvent)
            }));
            return wks;
        }

        [Fact]
        public void AgentStateComesFromTheDiscoveredFlagAndTheLastCoreEvent()
        {
            var store = new ComputedStatusDataStoreAccess(false);
            // The discovered flag wins over the last event: this uninstalled workstation still
            // reads as DiscoveredAgent, while the undiscovered one with the same event reads as
            // UnManagedAgent.
            WorkstationId discovered = Add(store, true, (int)ECoreAgentEvent.AgentUninstalled);
            WorkstationId uninstalled = Add(store, false, (int)ECoreAgentEvent.AgentUninstalled);
            WorkstationId managed = Add(store, false, (int)ECoreAgentEvent.AgentInitialized);
            var unknown = new WorkstationId(Guid.NewGuid());
            var management = new WksManagement(new ServerId(Guid.NewGuid().ToString()), store);

            Dictionary<WorkstationId, AgentState> states = management.GetAgentState(new List<WorkstationId> { discovered, uninstalled, managed, unknown });

            Assert.Equal(AgentState.DiscoveredAgent, states[discovered]);
            Assert.Equal(AgentState.UnManagedAgent, states[uninstalled]);
            Assert.Equal(AgentState.ManagedAgent, states[managed]);
            // A workstation with no stored status gets no entry at all, not a default state.
            Assert.False(states.ContainsKey(unknown));
            // A selection that mixes states, here managed and discovered, gives AnyState; a lone
            // uninstalled workstation gives UnManagedState.
            Assert.Equal(ManagementState.AnyState, management.GetSelectionManagementStatus(new List<WorkstationId> { managed, discovered }));
            Assert.Equal(ManagementState.UnManagedState, management.GetSelectionManagementStatus(new List<WorkstationId> { uninstalled }));
        }

        [Fact]
        public void ReportedWorkstationsArePickedOnlyFromTheGivenList()
        {
            var store = new ComputedStatusDataStoreAccess(false);
            WorkstationId picked = Add(store, false, (int)ECoreAgentEvent.AgentInitialized);
            // A second managed workstation stays in the store to show that the result holds only
            // workstations named in the list.
            Add(store, false, (int)ECoreAgentEvent.AgentInitialized);
            var management = new WksManagement(new ServerId(Guid.NewGuid().ToString()), store);

            Assert.Equal(new[] { picked }, management.GetReportedWokstations(new List<WorkstationId> { picked }));
        }
    }
}
