/*
 * Checks that a Mac OS string with major version 10 maps to MacOSX and one with major version 11
 * maps to MacOS.
 */
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests.ConsoleSDK
{
    public class OsInfoTests
    {
        [Fact]
        public void AMacWithMajorVersion10IsMacOSXAndALaterOneMacOS()
        {
            string error;
            Assert.Equal(OperatingSystem.MacOSX, OsInfo.GetOsInfo("v2-T-Mac-10-15-7-19", out error).OS);
            Assert.Equal(OperatingSystem.MacOS, OsInfo.GetOsInfo("v2-T-Mac-11-2-3-20", out error).OS);
        }
    }
}
