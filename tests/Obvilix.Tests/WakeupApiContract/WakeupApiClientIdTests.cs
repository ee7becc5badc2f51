/*
 * Checks that WakeupApiClientId compares and hashes by its GUID, that ToString and Parse
 * round-trip, and that an empty string gives Guid.Empty through the constructor but an exception
 * through Parse.
 */
using System;
using Obvilix.WakeupApi.WakeupApiContract;
using Xunit;

namespace Obvilix.Tests.WakeupApiContract
{
    public class WakeupApiClientIdTests
    {
        [Fact]
        public void ClientIdsCompareByGuidAndRoundTripThroughText()
        {
            var id = new WakeupApiClientId(Guid.NewGuid());
            var parsed = WakeupApiClientId.Parse(id.ToString());
            Assert.True(id == parsed);
            Assert.Equal(id.GetHashCode(), parsed.GetHashCode());
            Assert.False(id == new WakeupApiClientId(Guid.NewGuid()));
            Assert.Equal(Guid.Empty, new WakeupApiClientId("").Guid);
            Assert.ThrowsAny<Exception>(() => WakeupApiClientId.Parse(""));
        }
    }
}
