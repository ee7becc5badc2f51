/*
 * Checks the SQL connection factory's two entry points. With SQL authentication each one refuses a
 * null user, an empty password or a path with no backslash before an instance name, and a valid
 * call gives a connection string for the named instance with its own catalog per entry point.
 */
using System;
using System.Data.SqlClient;
using SqlClientFactory = Obvilix.Console.DataStore.SqlClientFactory;
using Xunit;

namespace Obvilix.Tests.DataStoreAccess
{
    public class SqlClientFactoryTests
    {
        [Theory]
        [InlineData(null, "pw", @"host\inst")]
        [InlineData("sa", "", @"host\inst")]
        [InlineData("sa", "pw", "host")]
        public void SqlAuthenticationNeedsUserPasswordAndHostBackslashInstance(string userId, string password, string path)
        {
            // Assert.Throws matches the exact type, so each entry point must throw a plain
            // Exception and not a subclass such as ArgumentException.
            Assert.Throws<Exception>(() => SqlClientFactory.CreateConnection(userId, password, path, true));
            Assert.Throws<Exception>(() => SqlClientFactory.CreateConnectionForFcc24DB(userId, password, path, true));
        }

        [Fact]
        public void SqlAuthenticationConnectsAsTheUserToTheDatabaseOnTheNamedInstance()
        {
            // Parsing the string back with SqlConnectionStringBuilder checks each keyword's value
            // whatever the string's order or spelling.
            var core = new SqlConnectionStringBuilder(SqlClientFactory.CreateConnection("sa", "pw", @"127.0.0.1\SQLEXPRESS", true).ConnectionString);
            Assert.Equal(@"127.0.0.1\SQLEXPRESS", core.DataSource);
            Assert.Equal("ObvilixCore", core.InitialCatalog);
            Assert.Equal("sa", core.UserID);
            Assert.False(core.IntegratedSecurity);
            Assert.Equal(20, core.ConnectTimeout);

            var fcc24 = new SqlConnectionStringBuilder(SqlClientFactory.CreateConnectionForFcc24DB("sa", "pw", @"127.0.0.1\SQLEXPRESS", true).ConnectionString);
            Assert.Equal("ObvilixEnterpriseDatabase", fcc24.InitialCatalog);
        }
    }
}
