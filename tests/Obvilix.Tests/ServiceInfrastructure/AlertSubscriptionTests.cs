/*
 * Checks the alert and alert-model subscription managers, and the round trip of an alert model
 * through server event data. Each subscription test registers string subscribers under an id, or
 * null for any id, and an event type, or `all`, then asks GetSubscribers which subscribers an
 * event reaches and compares the result in order. The third test stores a model in a
 * ServerEventInfo, reads it back and checks that owner, severity, description and behaviour
 * actions carry over.
 */
using System.Collections.Generic;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core.Common.Alerts;
using Xunit;
using AlertType = Obvilix.Console.SDK.AlertEvent.EAlertEventType;
using ModelType = Obvilix.Console.SDK.AlertModelEvent.EAlertModelEventType;

namespace Obvilix.Tests.ServiceInfrastructure
{
    public class AlertSubscriptionTests
    {
        /// <summary>
        /// Builds an AlertEvent of the given type with one AlertId per number in ids; the last two
        /// constructor arguments are passed as null.
        /// </summary>
        static AlertEvent Event(AlertType type, params long[] ids)
        {
            var alertIds = new List<AlertId>();
            foreach (long id in ids)
            {
                alertIds.Add(new AlertId(id));
            }
            return new AlertEvent(type, alertIds, null, null);
        }

        [Fact]
        public void AlertSubscribersGetOnlyEventsOfTheirAlertAndType()
        {
            // "one" holds two entries on alert 1, one per event type, and "any" uses a null id
            // with AlertType.all so that it matches every alert and every type.
            var subscriptions = new AlertSubscriptionManager<string>();
            subscriptions.SubscribeToAlertEvents(new AlertId(1), AlertType.alertAdded, "one");
            subscriptions.SubscribeToAlertEvents(new AlertId(1), AlertType.alertDeleted, "one");
            subscriptions.SubscribeToAlertEvents(new AlertId(2), AlertType.alertAdded, "two");
            subscriptions.SubscribeToAlertEvents(null, AlertType.all, "any");

            // An added event for alerts 1 and 3 reaches "one" through alert 1 and "any" through
            // the wildcard; "two" is on alert 2 and is left out. The expected array also fixes the
            // order: "one" comes before "any".
            Assert.Equal(new[] { "one", "any" }, subscriptions.GetSubscribers(Event(AlertType.alertAdded, 1, 3)));
            // A status-updated event for alerts 1 and 2 matches no id-specific entry, since none
            // was registered for that type, so only the wildcard subscriber comes back.
            Assert.Equal(new[] { "any" }, subscriptions.GetSubscribers(Event(AlertType.alertStatusUpdated, 1, 2)));

            // Only the alertAdded entry of "one" is removed; its alertDeleted entry on the same
            // alert still matches two lines below.
            subscriptions.UnsubscribeFromAlertEvents(new AlertId(1), AlertType.alertAdded, "one");
            Assert.Equal(new[] { "any" }, subscriptions.GetSubscribers(Event(AlertType.alertAdded, 1)));
            Assert.Equal(new[] { "one", "any" }, subscriptions.GetSubscribers(Event(AlertType.alertDeleted, 1)));

            subscriptions.UnsubscribeFromAlertEvents(new AlertId(1), AlertType.alertDeleted, "one");
            // With both entries of "one" on alert 1 gone, IsSubscribed for that id and type is
            // expected to be false, even though the null-id "any" subscription is still
            // registered.
            Assert.False(subscriptions.IsSubscribed(new AlertId(1), AlertType.alertDeleted));
        }

        [Fact]
        public void AlertModelSubscribersGetOnlyEventsOfTheirModelAndType()
        {
            var product = new ProductId("Product");
            // Same scheme for alert models: an id combines a ProductId and a number, and
            // ModelType.all subscribes one model to every event type.
            var subscriptions = new AlertModelSubscriptionManager<string>();
            subscriptions.SubscribeToEvents(new AlertModelId(product, 1), ModelType.alertModelUpdated, "one");
            subscriptions.SubscribeToEvents(new AlertModelId(product, 2), ModelType.all, "two");
            subscriptions.SubscribeToEvents(null, ModelType.alertModelAdded, "added");

            var updated = new AlertModelEvent(ModelType.alertModelUpdated, new AlertModelId(product, 1), null, null);
            var added = new AlertModelEvent(ModelType.alertModelAdded, new AlertModelId(product, 1), null, null);
            // The updated event on model 1 reaches only "one". "added" has a null model id but is
            // registered only for alertModelAdded, so its type keeps it out here; it alone
            // receives the added event on the next line.
            Assert.Equal(new[] { "one" }, subscriptions.GetSubscribers(updated));
            Assert.Equal(new[] { "added" }, subscriptions.GetSubscribers(added));
            // Model 2's `all` entry makes IsSubscribed true for alertModelDeleted, a type that was
            // never registered by name.
            Assert.True(subscriptions.IsSubscribed(new AlertModelId(product, 2), ModelType.alertModelDeleted));
        }

        [Fact]
        public void AlertModelSurvivesConversionToEventData()
        {
            var product = new ProductId("Product");
            // The behaviour is changed from its default by removing one action and adding an email
            // action with one destination. The asserts below check that destination, and also that
            // addToHistory, which is not touched here, comes back.
            var behaviour = new AlertBehaviour();
            behaviour.RemoveAction(AlertBehaviour.EActionType.showInConsole);
            behaviour.AddAction(AlertBehaviour.EActionType.emailAlerts, "admin@localhost");
            var model = new AlertModel(product, 7, new User("admin"), AlertModel.ESeverity.Medium, "Short", "Long", behaviour);

            var info = new ServerEventInfo();
            info.Put("new", model);
            // Reads the model back under the same key it was stored with, passing an empty
            // ProductInfo array as the product list.
            AlertModel copy = info.GetAlertModel("new", new ProductInfo[0]);

            Assert.Equal(model.AlertModelId, copy.AlertModelId);
            Assert.Equal("admin", copy.Owner.Name);
            Assert.Equal(AlertModel.ESeverity.Medium, copy.Severity);
            Assert.Equal("Long", copy.LongDescription);
            IList<string> emails;
            Assert.True(copy.AlertBehaviour.TryGetDestinations(AlertBehaviour.EActionType.emailAlerts, out emails));
            Assert.Equal(new[] { "admin@localhost" }, emails);
            Assert.True(copy.AlertBehaviour.ContainsAction(AlertBehaviour.EActionType.addToHistory));
        }
    }
}
