/*
 * Checks AgentConfig's password hashing and its XML round trip. The SHA1 result is recomputed
 * independently as the lowercase two-digit hex of SHA1 over the salt constant followed by the
 * password in UTF-8, and the PlainText algorithm has to return the password unchanged. A
 * configuration written by ToXml is read by FromXml into a fresh instance, showing that the ports
 * come back as strings and that ReportingPeriodSeconds stays null when it was never set.
 */
using System.Security.Cryptography;
using System.Text;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests.ConsoleCommon
{
    public class AgentConfigTests
    {
        [Fact]
        public void AgentConfigXmlCarriesTheSettingsAndTheSaltedPasswordHash()
        {
            string hash = AgentConfig.GetSaltedHashFromPlainTextPassword("pw", AgentConfig.PasswordHashingAlgorithm.SHA1);
            var expected = new StringBuilder();
            foreach (byte b in SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(AgentConfig.g_PasswordSalt_1 + "pw")))
                expected.Append(b.ToString("x2"));
            Assert.Equal(expected.ToString(), hash);
            Assert.Equal("pw", AgentConfig.GetSaltedHashFromPlainTextPassword("pw", AgentConfig.PasswordHashingAlgorithm.PlainText));

            // The first constructor argument, 4444, comes back as SoapWksPortNo and the second,
            // 5555, as SoapPortNo, as the asserts below show.
            var config = new AgentConfig(4444, 5555)
            {
                ProductId = ObvilixCoreConstants.CoreLoadinProductId,
                ServerMachineName = "core",
                ReportingPeriodSeconds = 60,
                ActAsWolRelay = true,
                ServerCertificateName = "core",
                ServerCertificateThumbprint = "AB12",
                AgentPasswordEnabled = true,
                AgentPassword = hash,
            };
            // Constructed with zero ports, so the port values read afterwards can only have come
            // from the XML.
            var read = new AgentConfig(0, 0);
            Assert.True(read.FromXml(config.ToXml(false)));
            Assert.Equal("core", read.ServerMachineName);
            Assert.Equal("5555", read.SoapPortNo);
            Assert.Equal("4444", read.SoapWksPortNo);
            Assert.Equal(60u, read.ReportingPeriodSeconds);
            Assert.True(read.ActAsWolRelay);
            Assert.True(read.AgentPasswordEnabled);
            Assert.Equal("AB12", read.ServerCertificateThumbprint);
            Assert.Equal(hash, read.AgentPassword);
        }

        [Fact]
        public void AgentConfigXmlWithoutTheOptionalSettingsReadsBack()
        {
            var config = new AgentConfig(4444, 5555)
            {
                ProductId = ObvilixCoreConstants.CoreLoadinProductId,
                ServerMachineName = "core",
            };
            var read = new AgentConfig(0, 0);
            Assert.True(read.FromXml(config.ToXml(false)));
            Assert.Null(read.ReportingPeriodSeconds);
            Assert.Equal("core", read.ServerMachineName);
            Assert.Equal("5555", read.SoapPortNo);
        }
    }
}
