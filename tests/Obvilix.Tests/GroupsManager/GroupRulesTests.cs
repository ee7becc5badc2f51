/*
 * Tests group membership rules. One test starts a test core server with five workstations and
 * builds a group from two rules plus one workstation added by hand. It then waits for the content
 * manager's membership event and checks who joined and why. The other tests evaluate single
 * clauses against a status that holds one item or none, to pin down the string,
 * regular-expression, version, date and NOT rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obvilix.Common.Groups;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Xunit;

namespace Obvilix.Tests.GroupsManager
{
    public class GroupRulesTests : IDisposable
    {
        // The product's data folder, put back as this test found it.
        readonly DataFolder m_DataFolder = new DataFolder();

        public void Dispose()
        {
            m_DataFolder.Dispose();
        }

        static readonly StatusItemId Domain = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "DomainDns");
        static readonly StatusItemId Version = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "AgentVersion");
        static readonly StatusItemId Laptop = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "IsLaptop");
        static readonly StatusItemId LastSeen = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "LastSeen");

        /// <summary>
        /// The item's type is the runtime type of the value, so passing a bool, string or DateTime
        /// picks the type. Because GetType is called, the value must not be null.
        /// </summary>
        static StatusItem Item(StatusItemId id, object value)
        {
            return new StatusItem(id, value.GetType(), value);
        }

        [Fact]
        public void GroupContentsAreTheWorkstationsItsRulesMatchPlusThoseAddedByHand()
        {
            TestCoreServer core = TestCoreServer.Start();
            try
            {
                WorkstationId corpNew = core.AddWorkstation(Item(Domain, "Corp.Example"), Item(Version, "4.50.0.100"), Item(Laptop, true));
                WorkstationId corpOld = core.AddWorkstation(Item(Domain, "corp.example"), Item(Version, "4.10.0.100"), Item(Laptop, true));
                WorkstationId desktop = core.AddWorkstation(Item(Domain, "lab"), Item(Version, "4.10.0.100"), Item(Laptop, false));
                WorkstationId listed = core.AddWorkstation(Item(Domain, "lab"), Item(Version, "4.10.0.100"), Item(Laptop, true));
                // This lab laptop with a new version matches no rule and is not added by hand, so
                // it stays out.
                core.AddWorkstation(Item(Domain, "lab"), Item(Version, "4.50.0.100"), Item(Laptop, true));

                GroupManagerFactory factory = core.Server.Factory;
                WorkstationFilter filter = factory.CreateFilter();
                Rule corp = factory.CreateRule();
                // With no options, Equal is a case-insensitive substring match (see the string
                // test below), so CORP matches both corp domains. The version clause then keeps
                // corpNew at 4.50 and drops corpOld at 4.10.
                corp.Add(factory.CreateStringClause(Domain, EClauseOperations.Equal, "CORP", EStringCompareOptions.None));
                corp.Add(factory.CreateVersionClause(Version, EClauseOperations.GreaterOrEqual, new VersionNumber("4.20.0.0")));
                // Clauses inside one rule must all hold, while rules in a filter are alternatives.
                // corpNew is a laptop that fails the desktops rule yet joins through the corp
                // rule, and corpOld fails both rules.
                filter.AddRule(corp);
                Rule desktops = factory.CreateRule();
                // The NOT of "is a laptop" picks desktop, the only workstation that reports
                // IsLaptop as false.
                desktops.Add(factory.CreateNotClause(factory.CreateBoolClause(Laptop, EClauseOperations.Equal, true)));
                filter.AddRule(desktops);
                // listed, a lab laptop on 4.10, matches no rule and joins only because it is added
                // by hand.
                filter.AddWorkstation(listed);
                GroupInfo group = factory.CreateGroup(ObvilixCoreConstants.CoreLoadinProductId, "Corp", filter);
                Assert.True(core.Server.AddGroup(group));

                // The content manager evaluates the new group and tells who joined it.
                var joined = new List<WorkstationId>();
                var evaluated = new ManualResetEvent(false);
                // The subscription is made before the content manager starts, so the event from
                // its first evaluation is not missed; events for other groups are ignored.
                core.Server.SubscribeGroupEvents(EWorkstationGroupsEvents.MembershipChanged, (sender, args) =>
                {
                    if (args.AffectedGroup == group.Id)
                    {
                        joined.AddRange(args.WorkstationsJoining);
                        evaluated.Set();
                    }
                });
                core.Server.StartContentManager();
                Assert.True(evaluated.WaitOne(TimeSpan.FromSeconds(30)));

                // Both sides are sorted by string form, so the comparison does not depend on the
                // order in which workstations are reported.
                var expected = new[] { corpNew, desktop, listed }.OrderBy(w => w.ToString()).ToList();
                Assert.Equal(expected, joined.OrderBy(w => w.ToString()).ToList());
                GroupContents contents = core.Server.GetGroupContents(group.Id);
                Assert.Equal(expected, contents.Workstations.OrderBy(w => w.ToString()).ToList());
                Assert.Equal(FilterMatchReason.Rule, contents.GetMatchReason(corpNew));
                Assert.Equal(FilterMatchReason.Explicit, contents.GetMatchReason(listed));
                Assert.Equal(FilterMatchReason.None, contents.GetMatchReason(corpOld));
            }
            finally
            {
                // Shutting down in finally keeps the test server from outliving a failed assert.
                core.Server.Shutdown();
            }
        }

        static bool Matches(Clause clause, StatusItemId item, object value)
        {
            var status = new WorkstationStatus(new WorkstationId(Guid.NewGuid()), new List<StatusItem>());
            // A null value leaves the status with no items, which stands for a workstation that
            // does not report the item, not one that reports null.
            if (value != null)
            {
                status = new WorkstationStatus(status.WorkstationId, new List<StatusItem> { Item(item, value) });
            }
            return clause.Evaluate(status);
        }

        [Fact]
        public void StringClausesFollowTheirCompareOptions()
        {
            // The factory is built with null arguments; creating and evaluating clauses here needs
            // none of them.
            var factory = new GroupManagerFactoryBase(null, null, null);

            Assert.True(Matches(factory.CreateStringClause(Domain, EClauseOperations.Equal, "CORP", EStringCompareOptions.None), Domain, "corp.example"));
            Assert.False(Matches(factory.CreateStringClause(Domain, EClauseOperations.Equal, "CORP", EStringCompareOptions.MatchCase), Domain, "corp.example"));
            // WholeWord needs the whole value to match, so corp fails on corp.example but matches
            // CORP; case is still ignored without MatchCase.
            Assert.False(Matches(factory.CreateStringClause(Domain, EClauseOperations.Equal, "corp", EStringCompareOptions.WholeWord), Domain, "corp.example"));
            Assert.True(Matches(factory.CreateStringClause(Domain, EClauseOperations.Equal, "corp", EStringCompareOptions.WholeWord), Domain, "CORP"));
            Assert.True(Matches(factory.CreateStringClause(Domain, EClauseOperations.NotEqual, "corp", EStringCompareOptions.None), Domain, "lab"));
            // A missing item does not satisfy NotEqual.
            Assert.False(Matches(factory.CreateStringClause(Domain, EClauseOperations.NotEqual, "corp", EStringCompareOptions.None), Domain, null));
            // A wildcard that is no regular expression is read as one starting with a dot.
            Assert.True(Matches(factory.CreateRegExpClause(Domain, EClauseOperations.Equal, "*.EXAMPLE$", EStringCompareOptions.None), Domain, "corp.example"));
        }

        [Fact]
        public void VersionDateAndNotClausesCompareTheirValues()
        {
            var factory = new GroupManagerFactoryBase(null, null, null);

            Clause newer = factory.CreateVersionClause(Version, EClauseOperations.Greater, new VersionNumber("4.20.0.0"));
            Assert.True(Matches(newer, Version, "4.21.0.0"));
            // Greater is strict, so the bound 4.20 itself fails, while LessOrEqual accepts it.
            Assert.False(Matches(newer, Version, "4.20.0.0"));
            Assert.True(Matches(factory.CreateVersionClause(Version, EClauseOperations.LessOrEqual, new VersionNumber("4.20.0.0")), Version, "4.20.0.0"));

            Clause before = factory.CreateDateTimeClause(LastSeen, EClauseOperations.Less, new DateTime(2020, 5, 10));
            // Less compares full date and time against midnight at the start of the bound day:
            // 23:00 on the day before passes, and 08:00 on the bound day fails.
            Assert.True(Matches(before, LastSeen, new DateTime(2020, 5, 9, 23, 0, 0)));
            Assert.False(Matches(before, LastSeen, new DateTime(2020, 5, 10, 8, 0, 0)));

            // The last seven days, today left out.
            Clause lastWeek = factory.CreateDateTimeRelativeClause(LastSeen, EClauseOperations.Equal, TimeSpan.FromDays(-7));
            // Counted from DateTime.Today, 3 and 7 days back match while 8 days back and today do
            // not, so the window runs from Today minus 7 days up to, but not including, Today.
            Assert.True(Matches(lastWeek, LastSeen, DateTime.Today.AddDays(-3)));
            Assert.True(Matches(lastWeek, LastSeen, DateTime.Today.AddDays(-7)));
            Assert.False(Matches(lastWeek, LastSeen, DateTime.Today.AddDays(-8)));
            Assert.False(Matches(lastWeek, LastSeen, DateTime.Today));

            // A workstation that does not report the item is not a laptop.
            Clause notLaptop = factory.CreateNotClause(factory.CreateBoolClause(Laptop, EClauseOperations.Equal, true));
            Assert.True(Matches(notLaptop, Laptop, null));
            Assert.False(Matches(notLaptop, Laptop, true));
        }
    }
}
