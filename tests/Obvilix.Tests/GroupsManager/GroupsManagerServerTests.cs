/*
 * Exercises the groups manager server end to end through a TestCoreServer host. Each test starts a
 * server, drives it through its public group calls, and shuts it down in a finally block. Every
 * change goes through the lock protocol: Lock hands out a key for a group, SetGroupInfo and
 * RemoveGroup need that key, and edits are made on a serialized copy of the group rather than on
 * the server's own object. Persistence is checked by stopping one server and starting another over
 * the same groups file. The upgrade path is checked by writing a file in the older console's
 * format with the nested OldGroupsFile helper, which builds the upgrade types by reflection and
 * serializes them under their old type and member names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Common.Groups;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;
using Xunit;

namespace Obvilix.Tests.GroupsManager
{
    /// <summary>
    /// xUnit creates a new instance of this class for each test and calls Dispose after it, so each
    /// test gets its own DataFolder.
    /// </summary>
    public class GroupsManagerServerTests : IDisposable
    {
        // The product's data folder, put back as this test found it.
        readonly DataFolder m_DataFolder = new DataFolder();

        public void Dispose()
        {
            // Runs after every test, pass or fail, so a groups file written by one test does not
            // leak into the next.
            m_DataFolder.Dispose();
        }

        /// <summary>
        /// Status item used as the clause subject: the saved group's rule compares it, and the
        /// upgraded clause must come back pointing at it.
        /// </summary>
        static readonly StatusItemId Domain = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "DomainDns");
        /// <summary>
        /// Parent of user-made groups. AddGroup places new groups under it, and a loaded group's
        /// Parent must equal it.
        /// </summary>
        static readonly GroupId CustomGroups = new GroupId(ConsoleConstants.CustomWorkstationsGroupId);

        /// <summary>
        /// The copy of a group a console gets over the service boundary.
        /// </summary>
        static T Copy<T>(T value)
        {
            // Serializing and deserializing gives a separate object graph, so changing Name or
            // Parent on the result leaves the server's instance untouched until SetGroupInfo.
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, value);
            // Rewinds the stream; without this Deserialize would start reading at the end of the
            // written data.
            stream.Position = 0;
            return (T)new BinaryFormatter().Deserialize(stream);
        }

        [Fact]
        public void AddsRenamesAndRemovesALockedGroupRaisingAndPublishingEachChange()
        {
            TestCoreServer core = TestCoreServer.Start();
            try
            {
                var events = new List<GroupEventArgs>();
                var published = new List<PublishedEventArgs>();
                // One mask subscribes to all three kinds; the handler appends in arrival order,
                // which the final assertion relies on.
                core.Server.SubscribeGroupEvents(EWorkstationGroupsEvents.Added | EWorkstationGroupsEvents.Renamed | EWorkstationGroupsEvents.Deleted, (sender, args) => events.Add(args));
                // Collects published events separately, so their Name and Details can be checked
                // apart from the typed group events.
                core.Server.OnEvent += (sender, args) => published.Add(args);

                GroupInfo group = core.Server.Factory.CreateGroup(ObvilixCoreConstants.CoreLoadinProductId, "Lab", core.Server.Factory.CreateFilter());
                Assert.True(core.Server.AddGroup(group));
                // Adding a group whose id is already present returns false and raises no second
                // Added event.
                Assert.False(core.Server.AddGroup(group));
                Assert.Contains(group.Id, core.Server.GetGroupChildren(CustomGroups));

                // The returned key is the only one that may change or remove this group while it
                // is locked.
                LockId key = core.Server.Lock(group.Id);
                // A group that is already locked cannot be locked again; Lock returns null instead
                // of a second key.
                Assert.Null(core.Server.Lock(group.Id));
                GroupInfo renamed = Copy(core.Server.GetGroupInfo(group.Id));
                renamed.Name = "Lab 2";
                // A fresh LockId is not the holder's key, so the rename is refused and no Renamed
                // event is raised.
                Assert.False(core.Server.SetGroupInfo(new LockId(), group.Id, renamed));
                Assert.True(core.Server.SetGroupInfo(key, group.Id, renamed));
                Assert.Equal("Lab 2", core.Server.GetGroupInfo(group.Id).Name);

                // Removal is refused for the same reason, without the holder's key.
                Assert.False(core.Server.RemoveGroup(new LockId(), group.Id));
                Assert.True(core.Server.RemoveGroup(key, group.Id));
                // Once the group is removed, GetGroupInfo returns null.
                Assert.Null(core.Server.GetGroupInfo(group.Id));

                // Exactly Added, Renamed and Deleted in that order, which also shows that the
                // refused and duplicate calls raised nothing.
                Assert.Equal(new List<EWorkstationGroupsEvents> { EWorkstationGroupsEvents.Added, EWorkstationGroupsEvents.Renamed, EWorkstationGroupsEvents.Deleted }, events.Select(e => e.EventMask).ToList());
                Assert.All(events, e => Assert.Equal(group.Id, e.AffectedGroup));
                // The event kind is stored in Details under "type" as an int. Single also requires
                // exactly one published rename.
                PublishedEventArgs rename = published.Single(e => e.Details.Get<int>("type") == (int)EWorkstationGroupsEvents.Renamed);
                Assert.Equal("GroupManager/Group", rename.Name);
                // The group id is published in its string form.
                Assert.Equal(group.Id.ToString(), rename.Details.Get<string>("group"));
            }
            finally
            {
                // Runs even when an assertion fails, so the server stops before the next test
                // starts one.
                core.Server.Shutdown();
            }
        }

        [Fact]
        public void AGroupMovedUnderItsOwnChildIsLeftOutOfTheListWhichStillReturns()
        {
            TestCoreServer core = TestCoreServer.Start();
            try
            {
                GroupInfo parent = core.Server.Factory.CreateGroup(ObvilixCoreConstants.CoreLoadinProductId, "Parent", core.Server.Factory.CreateFilter());
                Assert.True(core.Server.AddGroup(parent));
                GroupInfo child = core.Server.Factory.CreateGroup(ObvilixCoreConstants.CoreLoadinProductId, "Child", core.Server.Factory.CreateFilter());
                Assert.True(core.Server.AddGroup(child));

                LockId childKey = core.Server.Lock(child.Id);
                GroupInfo movedChild = Copy(core.Server.GetGroupInfo(child.Id));
                // First, the child is moved under the parent, which is legal at this point.
                movedChild.Parent = parent.Id;
                Assert.True(core.Server.SetGroupInfo(childKey, child.Id, movedChild));
                LockId key = core.Server.Lock(parent.Id);
                GroupInfo moved = Copy(core.Server.GetGroupInfo(parent.Id));
                // Then the parent is moved under its own child, giving a two-group cycle. The
                // assertion below shows that SetGroupInfo accepts it.
                moved.Parent = child.Id;
                Assert.True(core.Server.SetGroupInfo(key, parent.Id, moved));

                // Runs the listing on a task with a ten-second wait, so a listing that loops
                // around the cycle fails the test instead of hanging it.
                var listing = System.Threading.Tasks.Task.Run(() => core.Server.GetAllGroups());
                Assert.True(listing.Wait(TimeSpan.FromSeconds(10)));
                // The root group is still listed, while both groups in the cycle are left out.
                Assert.Contains(CustomGroups, listing.Result);
                Assert.DoesNotContain(parent.Id, listing.Result);
                Assert.DoesNotContain(child.Id, listing.Result);
            }
            finally
            {
                core.Server.Shutdown();
            }
        }

        [Fact]
        public void GroupsAreSavedOnShutdownAndLoadedByTheNextServer()
        {
            TestCoreServer core = TestCoreServer.Start();
            var listed = new WorkstationId(Guid.NewGuid());
            WorkstationFilter filter = core.Server.Factory.CreateFilter();
            Rule rule = core.Server.Factory.CreateRule();
            // One rule holding a single string clause: Domain equal to "corp", with no compare
            // options.
            rule.Add(core.Server.Factory.CreateStringClause(Domain, EClauseOperations.Equal, "corp", EStringCompareOptions.None));
            filter.AddRule(rule);
            // The workstation is added to the filter by id, apart from the rule.
            filter.AddWorkstation(listed);
            GroupInfo group = core.Server.Factory.CreateGroup(ObvilixCoreConstants.CoreLoadinProductId, "Saved", filter);
            Assert.True(core.Server.AddGroup(group));
            // Shutdown writes the groups to the user groups file that the next server reads.
            core.Server.Shutdown();

            // keepFile: true stops Start from deleting that file, so the new server loads what the
            // first one saved.
            TestCoreServer next = TestCoreServer.Start(keepFile: true);
            try
            {
                GroupInfo loaded = next.Server.GetGroupInfo(group.Id);
                Assert.Equal("Saved", loaded.Name);
                Assert.Equal(CustomGroups, loaded.Parent);
                // The static workstation and the rule both survive the save and load.
                Assert.True(loaded.Filter.Contains(listed));
                Assert.True(loaded.Filter.ContainsRule(rule));
                // The clause keeps its concrete StringClause type, and is not turned into a base
                // or generic clause.
                Assert.IsType<StringClause>(loaded.Filter.Rules.Single(r => r.Id == rule.Id).Single());
                // The standard groups are made again, not loaded.
                Assert.Equal(1, next.Server.GetAllGroups().Count(g => g == CustomGroups));
            }
            finally
            {
                next.Server.Shutdown();
            }
        }

        [Fact]
        public void AnOldConsolesGroupsFileIsUpgradedOnceOnStart()
        {
            // Path of the older console's groups file under the configuration path's upgrade
            // folder, written with backslashes.
            string oldFile = ServerConstants.ServerConfigPath + ServerConstants.UpgradeDirName + "\\UserDefinedGroups.bin2";
            // Backslashes are swapped for the platform separator so the folder can be created on
            // any OS.
            Directory.CreateDirectory(Path.GetDirectoryName(oldFile.Replace('\\', Path.DirectorySeparatorChar)));
            var listed = new WorkstationId(Guid.NewGuid());
            OldGroupsFile.Write(oldFile, listed);

            // Start deletes only the current groups file, so the old file is still there when the
            // server initializes and upgrades it.
            TestCoreServer core = TestCoreServer.Start();
            try
            {
                // The upgrade removes the old file, so a later start does not import it again.
                Assert.False(File.Exists(oldFile));
                // Single fails if the upgraded group is missing or was imported twice.
                GroupInfo group = core.Server.GetGroupChildren(CustomGroups).Select(core.Server.GetGroupInfo).Single(g => g.Name == "Old corp");
                Assert.True(group.Filter.Contains(listed));
                // A rule from the old master rules list becomes a public rule under its old name.
                PublicRule rule = core.Server.GetAllPublicRules().Select(core.Server.GetPublicRule).Single(r => r.Name == "Corp rule");
                // The upgraded group's filter refers to that public rule, not to a private copy.
                Assert.True(group.Filter.ContainsRule(rule));
                // The old string clause definition becomes a StringClause that keeps both its
                // status item and its compare value.
                var clause = Assert.IsType<StringClause>(rule.Single());
                Assert.Equal(Domain, clause.StatusItem);
                Assert.Equal("corp", clause.CompareValue);
            }
            finally
            {
                core.Server.Shutdown();
            }
        }

        /// <summary>
        /// Writes a user groups file of the kind an older console kept: its rules and filters
        /// stored under their old type names.
        /// </summary>
        static class OldGroupsFile
        {
            /// <summary>
            /// The upgrade types sit in the same assembly as WorkstationGroupsManagerServer.
            /// </summary>
            static readonly Assembly Groups = typeof(WorkstationGroupsManagerServer).Assembly;

            static Type UpgradeType(string name)
            {
                // Passing true makes a missing upgrade type throw here, not surface later as a
                // null.
                return Groups.GetType("Obvilix.Common.Groups.Upgrade." + name, true);
            }

            static object Get(object target, string member)
            {
                // GetField without binding flags finds only public fields; when none matches, the
                // member is read as a property instead.
                FieldInfo field = target.GetType().GetField(member);
                return field != null ? field.GetValue(target) : target.GetType().GetProperty(member).GetValue(target);
            }

            static void Set(object target, string member, object value)
            {
                FieldInfo field = target.GetType().GetField(member);
                if (field != null)
                {
                    field.SetValue(target, value);
                }
                else
                {
                    target.GetType().GetProperty(member).SetValue(target, value);
                }
            }

            static IList List(Type element, object item)
            {
                // Builds a List of the exact element type, e.g. List<ClauseDefinition> holding one
                // clause, so the list can be assigned to the typed member.
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                list.Add(item);
                return list;
            }

            public static void Write(string path, WorkstationId listed)
            {
                // Creates the clause through its public constructor: comparison string, display
                // name, compare value, three boolean flags passed as false, product id text and
                // item name.
                object clause = Activator.CreateInstance(UpgradeType("StringClauseDef"), new object[] { ComparisonStrings.sStringMatch, "Domain", "corp", false, false, false, ObvilixCoreConstants.CoreLoadinProductId.ToString(), "DomainDns" });
                // GetUninitializedObject skips the constructor, so every member the file needs is
                // set explicitly below.
                object rule = FormatterServices.GetUninitializedObject(UpgradeType("MoroccoRule"));
                Set(rule, "Clauses", List(UpgradeType("ClauseDefinition"), clause));
                Set(rule, "Name", "Corp rule");
                Set(rule, "GenerateName", false);
                // The same list instance goes to the filter and to the root's master list.
                // BinaryFormatter keeps object identity, so both refer to one rule object in the
                // file.
                IList rules = List(UpgradeType("MoroccoRule"), rule);

                object filter = FormatterServices.GetUninitializedObject(UpgradeType("MoroccoWorkstationFilter"));
                Set(filter, "Rules", rules);
                Set(filter, "StaticWorkstations", new List<WorkstationId> { listed });

                // Passing true lets Activator use a non-public parameterless constructor.
                object group = Activator.CreateInstance(UpgradeType("GroupData"), true);
                Set(group, "GroupName", "Old corp");
                Set(group, "GroupId", new GroupId());
                Set(group, "Filter", filter);
                // The root GroupData holds the master rules list and a Children list; the group is
                // added to Children after the rules are set.
                object root = Activator.CreateInstance(UpgradeType("GroupData"), true);
                Set(root, "MasterRulesList", rules);
                ((IList)Get(root, "Children")).Add(group);

                var context = new StreamingContext(StreamingContextStates.All);
                var selector = new SurrogateSelector();
                // Surrogates write the rule and filter members under their old field names, with
                // each pair given as old name then current member.
                selector.AddSurrogate(UpgradeType("MoroccoRule"), context, new Members("m_ClauseDefList", "Clauses", "m_sName", "Name", "m_bGenerateName", "GenerateName"));
                selector.AddSurrogate(UpgradeType("MoroccoWorkstationFilter"), context, new Members("m_preConditions", "PreConditions", "m_rules", "Rules", "m_staticWorkstations", "StaticWorkstations"));
                using (var stream = File.Create(path.Replace('\\', Path.DirectorySeparatorChar)))
                {
                    // Serializing the root writes the whole graph. The binder then renames each
                    // upgrade type, list element types included, to its old type and assembly.
                    new BinaryFormatter { SurrogateSelector = selector, Context = context, Binder = new OldNames() }.Serialize(stream, root);
                }
            }

            /// <summary>
            /// Writes the listed members under their old names.
            /// </summary>
            class Members : ISerializationSurrogate
            {
                /// <summary>
                /// Flat pairs: an old field name at each even index and the member to read just
                /// after it.
                /// </summary>
                readonly string[] m_Members;

                public Members(params string[] members)
                {
                    m_Members = members;
                }

                public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
                {
                    // Steps by two. For example, "m_sName","Name" becomes info.AddValue("m_sName",
                    // rule.Name).
                    for (int i = 0; i < m_Members.Length; i += 2)
                    {
                        info.AddValue(m_Members[i], Get(obj, m_Members[i + 1]));
                    }
                }

                public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
                {
                    // Only serialization is needed here; nothing reads these objects back through
                    // this surrogate.
                    throw new NotSupportedException();
                }
            }

            /// <summary>
            /// Names the types as the older console's assemblies did, in lists too.
            /// </summary>
            class OldNames : SerializationBinder
            {
                /// <summary>
                /// Triples of current type name, old type name and old assembly name.
                /// </summary>
                static readonly string[] Names =
                {
                    "Obvilix.Common.Groups.Upgrade.MoroccoRule", "Obvilix.Console.DataStore.RuleDefinition", "DataStoreAccess",
                    "Obvilix.Common.Groups.Upgrade.MoroccoWorkstationFilter", "Obvilix.Console.DataStore.WorkstationStatusFilter", "DataStoreAccess",
                    "Obvilix.Common.Groups.Upgrade.StringClauseDef", "Obvilix.Console.DataStore.StringClauseDef", "DataStoreAccess",
                    "Obvilix.Common.Groups.Upgrade.ClauseDefinition", "Obvilix.Console.DataStore.ClauseDefinition", "DataStoreAccess",
                    "Obvilix.Common.Groups.Upgrade.GroupData", "Obvilix.Console.MMC.SerializableGroupData", "ObvilixConsoleSnapin",
                    "Obvilix.Console.SDK.Groups.GroupId", "Obvilix.Console.Common.GroupId", "CommonTypes",
                };

                public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
                {
                    // Types not in the table keep their real names.
                    assemblyName = serializedType.Assembly.FullName;
                    typeName = serializedType.FullName;
                    for (int i = 0; i < Names.Length; i += 3)
                    {
                        // GroupId is resolved from the ConsoleSDK assembly and every other type
                        // from GroupsManager; true makes a missing type throw.
                        Type type = Type.GetType(Names[i] + (Names[i].Contains("GroupId") ? ", ConsoleSDK" : ", GroupsManager"), true);
                        // An exact match replaces both the type name and the assembly name.
                        if (serializedType == type)
                        {
                            assemblyName = Names[i + 2];
                            typeName = Names[i + 1];
                        }
                        // Also rewrites the type's assembly-qualified name wherever it appears
                        // inside a generic name, so List<MoroccoRule> is written with the old
                        // element type and assembly.
                        typeName = typeName.Replace(type.AssemblyQualifiedName, Names[i + 1] + ", " + Names[i + 2]);
                    }
                }

                public override Type BindToType(string assemblyName, string typeName)
                {
                    // Binding back to types is only needed on deserialization, which this writer
                    // never does.
                    throw new NotSupportedException();
                }
            }
        }
    }
}
