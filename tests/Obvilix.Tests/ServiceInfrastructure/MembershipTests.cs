/*
 * FaultCode runs a call, requires it to throw FaultException<ExceptionDetail> and returns the
 * fault code's name. Each test subscribes a list to OnEvent and checks that the list is still
 * empty after every call has faulted.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;
using Xunit;

namespace Obvilix.Tests.ServiceInfrastructure
{
    // No SQL Server here: the providers fail, and the managers must turn that into faults naming
    // only the method, and publish nothing.
    public class MembershipTests
    {
        /// <summary>
        /// Assert.Throws matches the exact exception type, so throwing nothing, another exception,
        /// or a FaultException with a different detail type fails the test.
        /// </summary>
        static string FaultCode(System.Action call)
        {
            return Assert.Throws<FaultException<ExceptionDetail>>(call).Code.Name;
        }

        [Fact]
        public void MembershipWithoutDatabaseFailsAsFaultAndPublishesNothing()
        {
            var manager = new MembershipManager();
            var events = new List<PublishedEventArgs>();
            manager.OnEvent += (sender, args) => events.Add(args);

            // Both an empty user name and a full set of arguments are expected to fault with the
            // same code, CreateUser.
            Assert.Equal("CreateUser", FaultCode(() => manager.CreateUser("", "secret12!", null)));
            Assert.Equal("CreateUser", FaultCode(() => manager.CreateUser("admin", "secret12!", "admin@localhost")));
            Assert.Equal("UserExists", FaultCode(() => manager.UserExists("admin")));
            Assert.Empty(events);
        }

        [Fact]
        public void RolesWithoutDatabaseFailAsFaultsAndPublishNothing()
        {
            var manager = new RoleManager();
            var events = new List<PublishedEventArgs>();
            manager.OnEvent += (sender, args) => events.Add(args);

            // As with CreateUser, an empty role name and a real one are expected to give the same
            // fault code.
            Assert.Equal("AddUserToRole", FaultCode(() => manager.AddUserToRole("admin", "")));
            Assert.Equal("AddUserToRole", FaultCode(() => manager.AddUserToRole("admin", "Administrators")));
            Assert.Equal("IsUserInRole", FaultCode(() => manager.IsUserInRole("admin", "Administrators")));
            Assert.Empty(events);
        }
    }
}
