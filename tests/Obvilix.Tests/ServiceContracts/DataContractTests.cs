/*
 * Tests what a console receives from the server by sending service contract objects through the
 * DataContractSerializer and reading them back. RoundTrip writes a value to memory and reads a new
 * object from it. The status test checks the enum states after the trip under more than one member
 * name, along with the status's derived flags. The product test checks that a received product
 * still finds its entry in a dictionary keyed by the sent one.
 */
using System.IO;
using System.Runtime.Serialization;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Xunit;

namespace Obvilix.Tests.ServiceContracts
{
    public class DataContractTests
    {
        static T RoundTrip<T>(T value)
        {
            // The serializer is built for the declared type T.
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // Rewinds the stream, since writing left it at the end and ReadObject reads from
                // the current position.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void StatusSentToAConsoleKeepsTheStatesUnderEverySpelling()
        {
            var status = new CoreStatus
            {
                ServerId = new ServerId("0b8f5a3c-0000-4000-8000-000000000001"),
                SqlServerStatus = ESqlServerStatus.SqlServerStatusNotRunning,
                EnterpriceDatabaseStatus = EDatabaseStatus.Successful,
                CoreDatabaseVersion = EDatabaseVersion.upgradeAvailable,
                CertificateThumbprint = "AB",
            };

            CoreStatus received = RoundTrip(status);

            Assert.Equal(status.ServerId, received.ServerId);
            // Assert.Equal compares enum values, so this holds whenever the received value equals
            // SqlAlive, whichever member name was sent.
            Assert.Equal(ESqlServerStatus.SqlAlive, received.SqlServerStatus);
            Assert.Equal(EDatabaseStatus.EDatabaseConfigured, received.EnterpriceDatabaseStatus);
            // Both asserts hold for the same received value, so EDatabaseConfigured and exists
            // share one underlying value.
            Assert.Equal(EDatabaseStatus.exists, received.EnterpriceDatabaseStatus);
            Assert.Equal(EDatabaseVersion.EDatabaseOlderThanRequired, received.CoreDatabaseVersion);
            // A thumbprint was sent, and the received status reports its certificate as
            // initialized.
            Assert.True(received.IsCertificateInitialized);
            Assert.False(received.IsSqlServerRunning);
        }

        [Fact]
        public void AProductSentBackByAConsoleFindsTheServersEntry()
        {
            var product = new UpdateManagerProduct { Name = "Agent", Version = "4.5", Filepath = "/auto/agent.msi" };
            var installs = new System.Collections.Generic.Dictionary<UpdateManagerProduct, InstallationStatus> { { product, InstallationStatus.Ready } };

            // The received product is a new object, so the lookup succeeds only if
            // UpdateManagerProduct compares equal and hashes alike by value, not by reference.
            Assert.Equal(InstallationStatus.Ready, installs[RoundTrip(product)]);
        }
    }
}
