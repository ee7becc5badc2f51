/*
 * Checks VersionNumber parsing and ordering. "4.50.3220.17" reads as major 4, minor 5, hotfix 0,
 * and comparisons go field by field. Two versions that differ only in the last field count as
 * equal unless LessThan is told to include the build.
 */
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests.ConsoleSDK
{
    public class VersionNumberTests
    {
        [Fact]
        public void VersionsCompareFieldByFieldAndTheBuildOnlyWhenAsked()
        {
            var v = new VersionNumber("4.50.3220.17");
            Assert.Equal(4, v.Major);
            Assert.Equal(5, v.Minor);
            Assert.Equal(0, v.Hotfix);

            Assert.True(new VersionNumber("4.45.3220.0") < v);
            Assert.True(new VersionNumber("5.0.0.0") > v);
            Assert.False(VersionNumber.LessThan(new VersionNumber("4.50.3220.1"), v, false));
            Assert.True(VersionNumber.LessThan(new VersionNumber("4.50.3220.1"), v, true));
        }
    }
}
