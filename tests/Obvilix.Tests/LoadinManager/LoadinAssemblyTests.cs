/*
 * Loads the plug-in assembly from its built path, reads its loadin and action handler
 * descriptions, creates the loadin object, and checks that the extracted info agrees with the
 * created object.
 */
using System.Globalization;
using System.IO;
using Obvilix.Common.Loadins;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests.LoadinManager
{
    /// <summary>
    /// Needs the PowerSave plug-in built into Loadins\PowerSave beside the product.
    /// </summary>
    public class LoadinAssemblyTests
    {
        /// <summary>
        /// Resolved beside the assembly that holds LoadinInfo; LoadinManagerTests reuses this path.
        /// </summary>
        internal static readonly string PowerSaveDll = Path.Combine(
            Path.GetDirectoryName(typeof(LoadinInfo).Assembly.Location), "Loadins", "PowerSave", "PowerSaveLoadin.dll");

        [Fact]
        public void LoadinAssemblyIsLoadedByPathWithItsLoadinAndActionHandler()
        {
            // One dll serves as both the loadin and the action handler.
            var info = new LoadinInfo { LoadinDllPath = PowerSaveDll, ActionHandlerDllPath = PowerSaveDll };

            info.ExtractLoadinInfoFromDll();
            info.ExtractActionInfoFromDll();
            var loadin = info.CreateLoadinObject(CultureInfo.InvariantCulture, false);

            Assert.Equal("PowerSaveLoadin", loadin.GetType().Name);
            Assert.True(info.LoadinAlsoImplementsIActionHandler);
            Assert.Equal(loadin.ProductInfo.ProductId, info.ProductId);
            Assert.False(info.IsCoreLoadin);
            // The info's version is the assembly version of the loaded type.
            Assert.Equal(new VersionNumber(loadin.GetType().Assembly.GetName().Version), info.Version);
        }
    }
}
