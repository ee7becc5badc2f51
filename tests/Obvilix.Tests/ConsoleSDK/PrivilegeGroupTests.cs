/*
 * Round-trips a PrivilegeGroup through BinaryFormatter. The copy keeps its identifier and its one
 * privilege, and that privilege has to equal one made with the same product and name but an empty
 * description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests.ConsoleSDK
{
    public class PrivilegeGroupTests
    {
        [Fact]
        public void AGroupWithAPrivilegeIsSerializedAndReadBack()
        {
            var product = new ProductId(Guid.NewGuid());
            var group = new PrivilegeGroup("User", product.ToString(), "User", new List<Privilege> { new Privilege(product, "canGenerateReports", "Generate reports") });

            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, group);
            // The stream is rewound so that Deserialize reads from the start of what was just
            // written.
            stream.Position = 0;
            var copy = (PrivilegeGroup)new BinaryFormatter().Deserialize(stream);

            Assert.Equal(group.Identifier, copy.Identifier);
            Assert.Equal(new Privilege(product, "canGenerateReports", ""), copy.Privileges.Single());
        }
    }
}
