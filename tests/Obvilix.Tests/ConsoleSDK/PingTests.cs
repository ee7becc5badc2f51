using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests.ConsoleSDK
{
    public class PingTests
    {
        [Fact]
        public void PingOfThisMachineEndsInSuccessOrFailureNeverInvalid()
        {
            // The ping goes through WMI, which Mono lacks: the code's own failure path answers.
            PingResp resp = new Ping().PingHost("127.0.0.1");

            Assert.NotEqual(PingResp.PingError.invalid, resp.eError);
        }
    }
}
