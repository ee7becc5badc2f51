/*
 * Checks that the console resource manager, set up once per process by InitResources, serves
 * strings, bitmaps and icons. It also checks that OsInfo reports a malformed OS string through its
 * error text.
 */
using System.Drawing;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests.ConsoleCommon
{
    public class CoreResourcesTests
    {
        internal static void InitResources()
        {
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
        }

        [Fact]
        public void LookupsReturnTheDesignerTextAndImages()
        {
            InitResources();
            Assert.Equal("Severity", ConsoleResourceMgr.GetString("tag_asn_ColumName_Severity"));
            Assert.IsType<Bitmap>(ConsoleResourceMgr.GetObject("consoleLogo"));
            Assert.NotNull(ConsoleResourceMgr.GetIcon("ObvilixCoreConsole16"));

            // OsInfo finds the same resources through Assembly.Load("ConsoleCommon").
            string error;
            // An empty string is not a valid OS description, so null is returned and the error
            // text is set.
            Assert.Null(OsInfo.GetOsInfo("", out error));
            Assert.Equal("The OS information is not in the expected form.", error);
        }
    }
}
