/*
 * Checks that a WorkstationId parsed from a Guid's string and one built from the same Guid are
 * equal under ==, hash alike and compare as 0, while a default-constructed id differs.
 */
using System;
using Obvilix.Console.Common;
using Xunit;

namespace Obvilix.Tests.CommonTypes
{
    public class WorkstationIdTests
    {
        [Fact]
        public void IdsParsedFromTheSameGuidAreEqualAndOrdered()
        {
            var guid = Guid.NewGuid();
            var a = new WorkstationId(guid.ToString());
            var b = new WorkstationId(guid);
            Assert.True(a == b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.Equal(0, a.CompareTo(b));
            Assert.False(a == new WorkstationId());
        }
    }
}
