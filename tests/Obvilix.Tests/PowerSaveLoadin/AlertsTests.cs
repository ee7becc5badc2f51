/*
 * Checks the PowerSave loadin's alert path with no real server. PsHost proxies answer as the core
 * server and as its filter, notification and alert managers. The test puts the server into the
 * loadin and runs the two alert set-up steps. It then takes the match handler passed to Subscribe,
 * feeds it a batch of events and inspects the single alert given to AddAlert.
 */
extern alias PowerSave;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using PowerSave::Obvilix.Console.MMC;
using Xunit;

namespace Obvilix.Tests.PowerSave
{
    public class AlertsTests
    {
        private class AnyEventFilter : EventFilter { }

        /// <summary>
        /// Every event gets record id 1, the current time twice and an empty XML body, so the
        /// test's events differ only in workstation and event code.
        /// </summary>
        private static WorkstationProductEvent Event(WorkstationId wks, EPowerSaveEvent code)
        {
            return new WorkstationProductEvent(1, wks, new ProductEventId(PowerSaveConstants.ProductId, (int)code),
                DateTime.Now, DateTime.Now, new XmlDocument());
        }

        [Fact]
        public void PolicyAdjustmentRequestsRaiseTheLoadinsPolicyAdjustmentAlertForTheirWorkstation()
        {
            PowerSaveLoadin loadin = new PowerSaveLoadin(CultureInfo.InvariantCulture, false);
            PsHost server, filters, notifications, alerts;
            ICoreServer owner = PsHost.Of<ICoreServer>(out server);
            // Each manager is stored under the server's property name, so PsHost answers that
            // getter, with its get_ prefix stripped, with the manager's proxy.
            server.Values["EventFilterManager"] = PsHost.Of<IEventFilterFactory>(out filters);
            server.Values["EventNotificationManager"] = PsHost.Of<IEventFilterSubscriptionManager>(out notifications);
            server.Values["AlertsManager"] = PsHost.Of<IAlertsManager>(out alerts);
            filters.Values["CreateFilter"] = new AnyEventFilter();
            // The owner server is held in a private field of the Loadin base class, so reflection
            // must look it up on that type, not on PowerSaveLoadin.
            typeof(Loadin).GetField("m_ownerServer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loadin, owner);

            // As the server's Initialize joins them.
            foreach (string step in new[] { "InitializeAlertModels", "InitializeAlertModelManager" })
            {
                typeof(PowerSaveLoadin).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loadin, null);
            }
            // Single also asserts that set-up subscribed exactly once; the handler is that call's
            // second argument.
            EventFilterMatchHandler handler = (EventFilterMatchHandler)notifications.CallsTo("Subscribe").Single().Args[1];
            WorkstationId wks = new WorkstationId(Guid.NewGuid());
            // A MonitorOff event and a policy-sensitivity request from one workstation arrive in
            // one batch.
            handler(this, new AnyEventFilter(), new List<WorkstationProductEvent> {
                Event(wks, EPowerSaveEvent.MonitorOff),
                Event(wks, EPowerSaveEvent.DecreasePolicySensitivityRequest) });

            // Single also checks that the batch yields exactly one alert, so the MonitorOff event
            // must raise none.
            AlertInfo alert = (AlertInfo)alerts.CallsTo("AddAlert").Single().Args[0];
            Assert.Equal(new[] { wks }, alert.WorkstationIds);
            Assert.Equal(PowerSaveResourceMgr.GetString("tag_ahi_DecreasePolicySensitivityRequest"), alert.Description);
            // The alert's ModelId must match one of the models the loadin registered during
            // set-up.
            AlertModel model = loadin.AlertModels.Single(m => m.AlertModelId.Equals(alert.ModelId));
            Assert.Equal(PowerSaveResourceMgr.GetString("tag_am_UserRequestedPolicyAdjustment"), model.ShortName);
        }
    }
}
