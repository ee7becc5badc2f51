/*
 * Round-trips settings classes derived from XmlSerializerBase through a plain XmlSerializer into a
 * string and back. It checks that public read/write properties of simple types, and a non-generic
 * ArrayList, keep their values.
 */
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using Obvilix.Console.Common;
using Xunit;

namespace Obvilix.Tests.CommonTypes
{
    public class XmlSerializerBaseTests
    {
        // A settings class as the product's configuration classes are: public read/write properties.
        public class Settings : XmlSerializerBase
        {
            public string Host { get; set; }
            public int Port { get; set; }
            public bool Enabled { get; set; }
        }

        [Fact]
        public void SavedSettingsLoadBackWithTheSameValues()
        {
            var serializer = new XmlSerializer(typeof(Settings));
            var writer = new StringWriter();
            serializer.Serialize(writer, new Settings { Host = "localhost", Port = 8085, Enabled = true });

            var loaded = (Settings)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal("localhost", loaded.Host);
            Assert.Equal(8085, loaded.Port);
            Assert.True(loaded.Enabled);
        }

        public class ListSettings : XmlSerializerBase
        {
            public ArrayList Hosts { get; set; }
        }

        [Fact]
        public void SavedNonGenericListLoadsBackWithItsItems()
        {
            // An ArrayList has no declared element type, so each item is written with its runtime
            // type and read back as a string, which lets the object-array comparison below match.
            var serializer = new XmlSerializer(typeof(ListSettings));
            var writer = new StringWriter();
            serializer.Serialize(writer, new ListSettings { Hosts = new ArrayList { "core", "relay" } });

            var loaded = (ListSettings)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(new object[] { "core", "relay" }, loaded.Hosts.ToArray());
        }
    }
}
