using System;
using System.Collections.Generic;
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
            File.WriteAllText(path, "<?xml version=\"1.0\"?><ObvilixCoreConsoleLoadin filever=\"1\"><LoadinDll value=\"" + dllPath +
                                    "\" /><ActionHandlerDll value=\"" + dllPath + "\" /></ObvilixCoreConsoleLoadin>");
            m_Paths.Add(path);
            m_Paths.Add(Path.Combine(ConsoleConstants.LoadinXmlDir, name + "_xml"));
            return path;
        }

        [Fact]
        public void DescriptorsAreReadAfterTheCoreLoadinAndOneNamingAMissingDllIsSetAside()
        {
            var existingDll = typeof(LoadinInfo).Assembly.Location;
            WriteDescriptor("TestExisting", existingDll);
            var missing = WriteDescriptor("TestMissing", Path.Combine(Path.GetTempPath(), "NoSuchLoadin.dll"));

            var loadins = LoadinInfoManager.ParseLoadinXmlFiles(null);

            Assert.True(loadins[0].IsCoreLoadin);
            Assert.EndsWith("CoreLoadin.dll", loadins[0].LoadinDllPath);
            Assert.Single(loadins, info => info.LoadinDllPath == existingDll && info.ActionHandlerDllPath == existingDll);
            Assert.DoesNotContain(loadins, info => info.LoadinDllPath == null);
            Assert.False(File.Exists(missing));
            Assert.True(File.Exists(Path.Combine(ConsoleConstants.LoadinXmlDir, "TestMissing_xml")));
        }

        public class SampleConfiguration : ServerLoadinConfiguration
        {
            public int Interval { get; set; }
        }

        private class SampleDescription : LoadinDescription
        {
            public SampleDescription(ProductId product, string name)
            {
                ProductId = product;
                DisplayName = name;
            }

            public override bool IsCoreLoadin
            {
                get { return false; }
            }
        }

        [Fact]
        public void ConfigurationIsSavedBackedUpAndReadAgain()
        {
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
            Assert.True(File.Exists(directory + "SampleProduct.xml"));
            Assert.Equal(File.ReadAllText(directory + "SampleProduct.xml"), File.ReadAllText(directory + "LKSampleProduct.xml"));

            using (var repository = new LoadinConfigurationRepository<ServerLoadinConfiguration>(directory, manager))
            {
                var restored = (SampleConfiguration)repository.Retrieve(product);
                Assert.Equal(42, restored.Interval);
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
                Assert.True(repository.Commit(product, new SampleConfiguration { Interval = 42 }));
            }

            using (var repository = new LoadinConfigurationRepository<ServerLoadinConfiguration>(directory, manager))
            {
                var restored = Assert.IsType<SampleConfiguration>(repository.Retrieve(product));
                Assert.Equal(42, restored.Interval);
            }
        }
    }
}
