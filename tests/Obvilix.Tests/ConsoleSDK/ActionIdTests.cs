/*
 * Checks that the normalized string form of an action id, ToString(true), parses back to the same
 * product id, while plain ToString gives only the action name.
 */
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests.ConsoleSDK
{
    public class ActionIdTests
    {
        [Fact]
        public void NormalizedActionIdParsesBackToTheSameProductAndAction()
        {
            ActionId id = ObvilixCoreConstants.printReportActionId;

            ActionId parsed = ActionId.Parse(id.ToString(true));

            Assert.Equal(ObvilixCoreConstants.CoreLoadinProductId, parsed.ProductId);
            Assert.Equal("printReport", parsed.ToString());
        }
    }
}
