/*
 * Covers descriptor parsing by LoadinInfoManager, version filtering in
 * LoadinManagerBase.CreateLoadins, and saving and restoring configuration through
 * LoadinConfigurationRepository. Tests write descriptor files into the real loadin XML folder, or
 * configuration into a unique temporary folder, and record each path in m_Paths. Dispose deletes
 * those paths after every test. Two subclasses let the loadin-manager tests control what is
 * loaded: SampleDescription supplies a product id, name and minimum console version, and
 * OneLoadinManager returns a given loadin instead of creating one from a dll.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests.LoadinManager
{
    public class LoadinManagerTests : IDisposable
    {
        private readonly List<string> m_Paths = new List<string>();

        public void Dispose()
        {
            // A recorded path may be a file or a folder, so both are checked; folders are deleted
            // recursively.
            foreach (var path in m_Paths)
            {
                if (File.Exists(path)) File.Delete(path);
                if (Directory.Exists(path)) Directory.Delete(path, true);
            }
        }

        private string WriteDescriptor(string name, string dllPath)
        {
            Directory.CreateDirectory(ConsoleConstants.LoadinXmlDir);
            var path = Path.Combine(ConsoleConstants.LoadinXmlDir, name + ".xml");
            // The same dll path is written for both the loadin and the action handler.
            File.WriteAllText(path, "<?xml version=\"1.0\"?><ObvilixCoreConsoleLoadin filever=\"1\"><LoadinDll value=\"" + dllPath +
                                    "\" /><ActionHandlerDll value=\"" + dllPath + "\" /></ObvilixCoreConsoleLoadin>");
            m_Paths.Add(path);
            // Also records the "_xml" name that a set-aside descriptor is renamed to, so it is
            // cleaned up as well.
            m_Paths.Add(Path.Combine(ConsoleConstants.LoadinXmlDir, name + "_xml"));
            return path;
        }

        [Fact]
        public void DescriptorsAreReadAfterTheCoreLoadinAndOneNamingAMissingDllIsSetAside()
        {
            var existingDll = typeof(LoadinInfo).Assembly.Location;
            WriteDescriptor("TestExisting", existingDll);
            var missing = WriteDescriptor("TestMissing", Path.Combine(Path.GetTempPath(), "NoSuchLoadin.dll"));

            // Parses every descriptor in the folder, including any left there by other installs.
            var loadins = LoadinInfoManager.ParseLoadinXmlFiles(null);

            // The core loadin comes first, ahead of any descriptor-based loadin.
            Assert.True(loadins[0].IsCoreLoadin);
            Assert.EndsWith("CoreLoadin.dll", loadins[0].LoadinDllPath);
            // The descriptor that names an existing dll is parsed exactly once, with both paths
            // kept.
            Assert.Single(loadins, info => info.LoadinDllPath == existingDll && info.ActionHandlerDllPath == existingDll);
            Assert.DoesNotContain(loadins, info => info.LoadinDllPath == null);
            // The descriptor naming a missing dll is not listed, and its file is renamed to the
            // "_xml" name.
            Assert.False(File.Exists(missing));
            Assert.True(File.Exists(Path.Combine(ConsoleConstants.LoadinXmlDir, "TestMissing_xml")));
        }

        public class SampleConfiguration : ServerLoadinConfiguration
        {
            public int Interval { get; set; }
        }

        private class SampleDescription : LoadinDescription
        {
            public SampleDescription(ProductId product, string name, VersionNumber minimumConsoleVersion = null)
            {
                ProductId = product;
                DisplayName = name;
                MinimumConsoleVersion = minimumConsoleVersion;
            }

            /// <summary>
            /// Reports false so the manager treats the entry as an ordinary loadin and applies its
            /// checks.
            /// </summary>
            public override bool IsCoreLoadin
            {
                get { return false; }
            }
        }

        /// <summary>
        /// Adds the given loadin where CreateAndAddLoadin adds the one it creates from the loadin's dll.
        /// </summary>
        private class OneLoadinManager : LoadinManagerBase
        {
            private readonly Loadin m_Loadin;

            public OneLoadinManager(Loadin loadin) : base((ICoreServer)null)
            {
                m_Loadin = loadin;
            }

            /// <summary>
            /// Adds the fixed loadin to Loadins, as the real method does with the loadin it
            /// creates.
            /// </summary>
            protected override Loadin CreateAndAddLoadin(LoadinInfo loadin, CultureInfo culture, bool allowUI)
            {
                Loadins.Add(m_Loadin);
                return m_Loadin;
            }
        }

        [Fact]
        public void ALoadinThatNeedsANewerConsoleIsNeitherListedNorKept()
        {
            var powerSave = new LoadinInfo { LoadinDllPath = LoadinAssemblyTests.PowerSaveDll };
            powerSave.ExtractLoadinInfoFromDll();
            var loadin = powerSave.CreateLoadinObject(CultureInfo.InvariantCulture, false);
            var manager = new OneLoadinManager(loadin);
            // The listed entry requires console 9.0.0.0.0 and carries the real loadin's product
            // id.
            manager.LoadinInfo.Add(new LoadinInfo(new SampleDescription(loadin.ProductInfo.ProductId, "Power Save", new VersionNumber(9, 0, 0, 0, 0))));

            // The console version 4.50 is below that minimum, so the entry is dropped and no
            // loadin is created.
            manager.CreateLoadins(CultureInfo.InvariantCulture, new VersionNumber(4, 50, 0, 0, 0), false, false);

            Assert.Empty(manager.LoadinInfo);
            Assert.Empty(manager.Loadins);
        }

        [Fact]
        public void ConfigurationIsSavedBackedUpAndReadAgain()
        {
            // A unique temporary folder ending in a separator, because file names below are
            // appended directly.
            var directory = Path.Combine(Path.GetTempPath(), "LoadinConfig" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            m_Paths.Add(directory);
            var product = new ProductId(Guid.NewGuid());
            var manager = new LoadinManagerBase((ICoreServer)null);
            manager.LoadinInfo.Add(new LoadinInfo(new SampleDescription(product, "Sample Product")));

            using (var repository = new LoadinConfigurationRepository<ServerLoadinConfiguration>(directory, manager))
            {
                Assert.True(repository.Commit(product, new SampleConfiguration { Interval = 42 }));
                // Commit() writes the map of configuration types that a restart reads first.
                Assert.True(repository.Commit());
            }
            // The file name is the display name without its space: "Sample Product" gives
            // "SampleProduct.xml".
            Assert.True(File.Exists(directory + "SampleProduct.xml"));
            // The LK-prefixed file holds an identical copy of the configuration.
            Assert.Equal(File.ReadAllText(directory + "SampleProduct.xml"), File.ReadAllText(directory + "LKSampleProduct.xml"));

            // A new repository over the same folder reads what the first one wrote.
            using (var repository = new LoadinConfigurationRepository<ServerLoadinConfiguration>(directory, manager))
            {
                var restored = (SampleConfiguration)repository.Retrieve(product);
                Assert.Equal(42, restored.Interval);
                // The restored configuration carries the product id it was committed under.
                Assert.Equal(product, restored.Product);
            }
        }

        [Fact]
        public void ConfigurationOfANewProductIsReadAgainAfterItsOwnCommit()
        {
            var directory = Path.Combine(Path.GetTempPath(), "LoadinConfig" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            m_Paths.Add(directory);
            var product = new ProductId(Guid.NewGuid());
            var manager = new LoadinManagerBase((ICoreServer)null);
            manager.LoadinInfo.Add(new LoadinInfo(new SampleDescription(product, "Sample Product")));

            using (var repository = new LoadinConfigurationRepository<ServerLoadinConfiguration>(directory, manager))
            {
                // Only the per-product commit runs here, without the later Commit() call, and the
                // next repository still restores the configuration.
                Assert.True(repository.Commit(product, new SampleConfiguration { Interval = 42 }));
            }

            using (var repository = new LoadinConfigurationRepository<ServerLoadinConfiguration>(directory, manager))
            {
                var restored = Assert.IsType<SampleConfiguration>(repository.Retrieve(product));
                Assert.Equal(42, restored.Interval);
            }
        }

        [Fact]
        public void ConfigurationOfALoadinThatJoinsAfterTheRestoreIsReadFromItsFile()
        {
            var directory = Path.Combine(Path.GetTempPath(), "LoadinConfig" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            m_Paths.Add(directory);
            var powerSave = new LoadinInfo { LoadinDllPath = LoadinAssemblyTests.PowerSaveDll };
            powerSave.ExtractLoadinInfoFromDll();
            var loadin = powerSave.CreateLoadinObject(CultureInfo.InvariantCulture, false);
            var manager = new LoadinManagerBase((ICoreServer)null);
            manager.LoadinInfo.Add(powerSave);
            manager.Loadins.Add(loadin);
            using (var repository = new LoadinConfigurationRepository<ServerLoadinConfiguration>(directory, manager))
            {
                // Saves the loadin's own configuration type from the plug-in.
                Assert.True(repository.Commit(powerSave.ProductId, loadin.ServerConfiguration));
            }

            // Restored while the loadin is not there yet, as the console's repository is before a server's loadins join.
            var later = new LoadinManagerBase((ICoreServer)null);
            using (var repository = new LoadinConfigurationRepository<ServerLoadinConfiguration>(directory, later))
            {
                // The loadin is added only after the repository exists, so the repository must
                // find the configuration type when it is asked for it.
                later.LoadinInfo.Add(powerSave);
                later.Loadins.Add(loadin);
                var restored = repository.Retrieve(powerSave.ProductId);
                Assert.IsType(loadin.ServerConfiguration.GetType(), restored);
                // A different object of the same type shows the configuration was read back from
                // its file.
                Assert.NotSame(loadin.ServerConfiguration, restored);
            }
        }
    }
}
