using System;
using System.Data.SqlClient;
using Obvilix.Core.Server.EventNotification;
using Xunit;

namespace Obvilix.Tests.Core
{
    public class EventFilterSubscriptionTests
    {
        [Fact]
        public void SubscriptionIsRefusedBeforeTheDatabaseForAShortIntervalOrNoHandler()
        {
            var manager = new EventFilterSubscriptionManager(new SqlConnection());
            Assert.Throws<ArgumentException>(() => manager.Subscribe(null, (sender, filter, events) => { }, TimeSpan.FromMilliseconds(500)));
            Assert.Throws<ArgumentException>(() => manager.Subscribe(null, null, TimeSpan.FromSeconds(5)));
        }
    }
}
