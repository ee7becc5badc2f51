/*
 * Serves a tree of LDAP connection roots whose Data nodes cache each group's child groups and
 * workstations, and saves that tree to an XML file. LoadLdapGroups fills the tree at startup,
 * first converting a legacy .bin file if configured. Edits and the End halves of the Begin/End
 * queries change the tree under m_sync, then call LdapPersistence.Run, which batches writes so
 * SaveLdapGroups runs at most once per persistence period. Updates and deletes need a key from the
 * RemoteLockManager, and adds, updates and deletes raise OnEvent. Shutdown disposes the delayed
 * action, which runs one last save synchronously.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Util;
using Obvilix.Console.Common;
using Obvilix.Console.Common.Workstations;
using Obvilix.Server.Common;
using Obvilix.Console.SDK.LdapGroups;

namespace Obvilix.Server.DiscoveryGroupsManager
{
    /// <summary>
    /// A single instance with ConcurrencyMode.Multiple serves all calls in parallel on one object,
    /// which is why every access to Roots and the file goes through m_sync or m_fileLock.
    /// </summary>
    [ServiceBehavior(UseSynchronizationContext = false, InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LdapGroupsServer : CoreErrorWrapper, ILdapGroupsManagerContract, ILockableContract<LdapGroupId>, IRemoteLock, IEventPublisher
    {
        /// <summary>
        /// Main root object
        /// </summary>
        private List<Data> Roots { get; set; }

        /// <summary>
        /// Manages keeping the lock on groups in use
        /// </summary>
        private RemoteLockManager<LdapGroupId> GroupLockManager { get; set; }

        /// <summary>
        /// Ensures old ldap groups data gets save intermittently and not on every update
        /// </summary>
        private DelayedAction LdapPersistence { get; set; }

        /// <summary>
        /// For locking the tree contents for saving but not during updates so user action is not blocked
        /// </summary>
        private object m_sync = new object();

        /// <summary>
        /// For locking the serialization so that 2 threads never try to save/read the file at the same time
        /// </summary>
        static readonly object m_fileLock;

        /// <summary>
        /// Generic tracer
        /// </summary>
        protected Tracing m_tracer;

        /// <summary>
        /// Creates the lock used for file access
        /// </summary>
        static LdapGroupsServer()
        {
            m_fileLock = new object();
        }

        public LdapGroupsServer()
        {
            m_tracer = new Tracing("CoreServer", "LDAPDiscovery"); // This class is deliberately placed on the module tracer for easy readingof the debug log.
            Roots = new List<Data>();
            GroupLockManager = new RemoteLockManager<LdapGroupId>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
            // Run saves at once if the period since the last save has passed, and otherwise
            // schedules one save at last save plus period. Calls made while a save is pending are
            // ignored. With a 5 s period and a save at t=0, changes at t=1, 2 and 3 produce one
            // save at t=5.
            LdapPersistence = new DelayedAction(ServerConfig.Instance.DiscoveryGroupsConfig.PersistenceFrequency, SaveLdapGroups);
        }

        public void Shutdown()
        {
            // Disposing calls the timer callback directly, so pending changes are written before
            // shutdown, whether or not a save was scheduled.
            LdapPersistence.Dispose();
        }

        public void LoadLdapGroups()
        {
            // A .bin path marks the legacy format. Its tree is converted, and the configured path
            // is switched to ldap.xml and saved, so later loads read XML.
            if (ServerConfig.Instance.DiscoveryGroupsConfig.LDAPGroupsFile.ToLower().EndsWith(".bin"))
            {
                IEnumerable<Data> groups = LoadOldData();
                Roots = groups.ToList();

                // Force the groups file to be set to the next version for the next load from file
                ServerConfig.Instance.DiscoveryGroupsConfig.LDAPGroupsFile =
                    ServerConstants.ServerConfigPath + "ldap.xml";
                ServerConfig.Save();
            }

            lock (m_fileLock)
            {
                try
                {
                    var serializer = new LdapXmlSerializer();
                    using (XmlReader reader = XmlReader.Create(ServerConfig.Instance.DiscoveryGroupsConfig.LDAPGroupsFile))
                    {
                        IEnumerable<Data> groups = serializer.Load(reader);
                        Roots = groups.ToList();
                    }
                }
                catch (System.IO.FileNotFoundException)
                {
                    // A missing XML file, as on first start or right after a .bin conversion,
                    // leaves Roots as it was, either the converted tree or the empty list from the
                    // constructor. Other load errors are traced and Roots is left unchanged too.
                    m_tracer.Trace("Ignoring file not found during Ldap group restore");
                }
                catch (Exception ex)
                {
                    m_tracer.Trace("Failed to load ldap group data", ex);
                }
            }
        }

        /// <summary>
        /// Saves the ldap groups.
        /// </summary>
        private void SaveLdapGroups()
        {
            List<Data> plain = null;
            lock (m_sync)
            {
                // Only the root list is copied under m_sync, so the slow file write happens
                // without blocking tree users. The Data nodes themselves stay shared with the live
                // tree.
                plain = Roots.ToList();
            }

            // This runs on the DelayedAction timer thread, where any exception thrown here is
            // caught and traced by the timer callback.
            lock (m_fileLock)
            {
                var serializer = new LdapXmlSerializer();
                // XmlWriter.Create replaces any existing file with the full current tree.
                using (XmlWriter writer = XmlWriter.Create(ServerConfig.Instance.DiscoveryGroupsConfig.LDAPGroupsFile))
                {
                    serializer.Save(writer, plain);
                }
            }
        }

        /// <summary>
        /// Loads old data
        /// </summary>
        private IEnumerable<Data> LoadOldData()
        {
            try
            {
                var groupLoader = new WorkstationGroups<SerializedGroupData>(GroupCategory.LDAP);
                // The legacy loader returns the whole stored tree from LoadGroup(null). Its
                // top-level groups are converted below.
                var root = (LdapSerializedGroupData)groupLoader.LoadGroup(null);
                // The .bin file is deleted before conversion, so a failure after this point
                // returns an empty list and leaves the file removed.
                System.IO.File.Delete(ServerConfig.Instance.DiscoveryGroupsConfig.LDAPGroupsFile);
                return GetChildren(null, root).ToList();
            }
            catch (Exception e)
            {
                m_tracer.Trace("Error restoring or deleteing old LDAP group data", e);
                return new List<Data>();
            }
        }

        /// <summary>
        /// Converts the data.
        /// </summary>
        private IEnumerable<Data> GetChildren(LdapGroupData parent, LdapSerializedGroupData data)
        {
            // Top-level groups get a null parent id and take the connection stored with them.
            // Nested groups inherit the connection of their converted parent.
            LdapGroupId parentGroup = parent == null ? null : parent.Id;

            var groups = new List<Data>();
            foreach (LdapSerializedGroupData group in data.Groups)
            {
                // Warning: This will dump the LDAP password property from the old LDAP groups
                var d = new Data(new LdapGroupData((parent == null) ? group.m_LdapConnInfo : parent.Connection, group.Id, group.DisplayName, group.m_sGroupName, parentGroup));

                IEnumerable<Data> children = GetChildren(d, group);
                // Setting both lists marks every converted node as refreshed, even when a list is
                // empty, so later Begin calls are answered from this cache.
                d.UpdateChildren(children);
                d.UpdateWorkstations(group.Workstations);
                groups.Add(d);
            }

            return groups;
        }

        /// <summary>
        /// Finds the group.
        /// </summary>
        private Data FindGroup(LdapGroupId id)
        {
            // Searches the whole tree, not only the roots, and returns null when no node's Id
            // matches under the == operator of LdapGroupId.
            return GetDepthFirst().Where(data => data.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// Gets the depth first.
        /// </summary>
        private IEnumerable<Data> GetDepthFirst()
        {
            IEnumerable<Data> roots;
            lock (m_sync)
            {
                // The lock covers only the snapshot of the root list. Because this is a lazy
                // iterator, the walk below runs unlocked unless the caller holds m_sync. The lock
                // is reentrant, so callers that already hold it do not deadlock.
                roots = Roots.ToList();
            }

            foreach (Data root in roots)
            {
                foreach (Data child in GetDepthFirst(root))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Gets the depth first.
        /// </summary>
        /// <param name="group">The group.</param>
        private IEnumerable<Data> GetDepthFirst(Data group)
        {
            // Post-order walk: a node's descendants come before the node itself, so a root R with
            // child A and grandchild B yields B, A, R. Nodes whose children were never loaded have
            // an empty Children list and act as leaves.
            foreach (Data child in group.Children)
            {
                foreach (Data subChild in GetDepthFirst(child))
                {
                    yield return subChild;
                }
            }
            yield return group;
        }

        /// <summary>
        /// Gets the connection roots.
        /// </summary>
        public List<LdapGroupId> GetConnectionRoots()
        {
            lock (m_sync)
            {
                // Returns the ids of top-level connection roots only, not of nested groups.
                return Roots.Select(e => e.Id).ToList();
            }
        }

        /// <summary>
        /// Gets the group data.
        /// </summary>
        /// <param name="id">The id.</param>
        public LdapGroupData GetGroupData(LdapGroupId id)
        {
            lock (m_sync)
            {
                Data group = FindGroup(id);
                if (group == null)
                {
                    return null;
                }

                // Returns a plain LdapGroupData copy, so the cached children and workstations of
                // the node are not handed out.
                return group.ToGroupData();
            }
        }

        /// <summary>
        /// Tests the connection.
        /// </summary>
        /// <param name="group">The group.</param>
        public LdapConnectionResult TestConnection(LdapGroupData group)
        {
            try
            {
                // The check performs a real child-group query. Any failure inside it arrives as a
                // FaultException whose detail is returned as the result.
                CheckConnection(group);
                return new LdapConnectionResult { Result = ELdapFailureCode.SUCCESS };
            }
            catch (FaultException<LdapConnectionResult> ex)
            {
                return ex.Detail;
            }
        }

        /// <summary>
        /// Adds the connection root.
        /// </summary>
        /// <param name="root">The root.</param>
        public void AddConnectionRoot(LdapGroupData root)
        {
            lock (m_sync)
            {
                // Duplicates are detected by comparing connections, not ids, and are rejected with
                // a GROUP_EXISTS fault.
                if (Roots.Where(data => data.Connection.Equals(root.Connection)).FirstOrDefault() != null)
                {
                    m_tracer.Trace("Add LDAP group - group already exists, not adding");
                    throw new FaultException<LdapConnectionResult>(new LdapConnectionResult { Result = ELdapFailureCode.GROUP_EXISTS });
                }

                // The LDAP round trip happens while m_sync is held. If it fails, the fault
                // propagates and nothing is added.
                CheckConnection(root);
                

                m_tracer.Trace(String.Format("Add LDAP group: {0}", root.Id));
                // The new node has no cached lists, so the first BeginGetChildren or
                // BeginGetContents for it queries LDAP.
                var d = new Data(root);
                Roots.Add(d);

                LdapPersistence.Run();

                LdapConnectionResult ldapConnectionResult = new LdapConnectionResult{Result = ELdapFailureCode.SUCCESS};
                // Subscribers are notified while m_sync is still held, so their handlers run
                // inside that lock.
                NotifySubscriber(root.Id, ELdapGroupsEvents.ADDED, ldapConnectionResult);
            }

            LdapPersistence.Run();
        }

        /// <summary>
        /// Updates the connection root.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="root">The root.</param>
        public void UpdateConnectionRoot(LockId key, LdapGroupData root)
        {
            // Without the matching lock key the update is only traced and the method returns
            // without a fault, so the caller gets no sign that it failed.
            if (!IsLocked(root.Id, key))
            {
                m_tracer.Error(String.Format("Cannot update Ldap group {0} because the key {1} does not match the lock", root.Id, key));
                return;
            }

            // Unlike add, the connection is checked before taking m_sync. A failed check throws,
            // and the tree is left unchanged.
            CheckConnection(root);

            lock (m_sync)
            {
                m_tracer.Trace("Updating Ldap group: " + root.Id);
                // The root is replaced, not edited: its cached children and workstations are
                // dropped and the new node is appended at the end of Roots.
                Roots.RemoveAll(e => e.Id == root.Id);
                var d = new Data(root);
                Roots.Add(d);

                LdapConnectionResult ldapConnectionResult = new LdapConnectionResult{Result = ELdapFailureCode.SUCCESS};
                NotifySubscriber(root.Id, ELdapGroupsEvents.UPDATED, ldapConnectionResult);
            }

            LdapPersistence.Run();
        }

        /// <summary>
        /// Deletes the connection root.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="root">The root.</param>
        public void DeleteConnectionRoot(LockId key, LdapGroupData root)
        {
            if (!IsLocked(root.Id, key))
            {
                m_tracer.Error(String.Format("Cannot remove Ldap group {0} because the key {1} does not match the lock", root.Id, key));
                return;
            }

            lock (m_sync)
            {
                m_tracer.Trace("Removing Ldap group: " + root.Id);
                // Only top-level entries are compared, so the id of a nested group removes
                // nothing.
                Roots.RemoveAll(e => e.Id == root.Id);

                // This result is built with the group id, so the nested result in the event names
                // the removed group.
                LdapConnectionResult ldapConnectionResult = new LdapConnectionResult(root.Id);
                ldapConnectionResult.Result = ELdapFailureCode.SUCCESS;
                NotifySubscriber(root.Id, ELdapGroupsEvents.DELETED, ldapConnectionResult);
            }

            LdapPersistence.Run();
        }

        /// <summary>
        /// Clears the cached data.
        /// </summary>
        /// <param name="id">The id.</param>
        public void ClearCachedData(LdapGroupId id)
        {
            Data data = FindGroup(id);
            if (data == null)
            {
                m_tracer.Trace(String.Format("Could not clear data for group {0} because it does not exist", id));
                return;
            }
            lock (m_sync)
            {
                // Setting both caches back to null makes the next Begin call for this group query
                // LDAP again. No save is scheduled here.
                data.Clear();
            }
        }

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <param name="group">The group.</param>
        public IAsyncResult BeginGetChildren(LdapGroupData group, AsyncCallback callback, object state)
        {
            var result = new LdapChildrenAsyncResult(group, callback, state);

            Data refreshGroup = FindGroup(group.Id);
            // An unknown group or one whose children were never loaded is queried through LDAP.
            // Otherwise the call completes at once from the cache.
            if (refreshGroup == null || !refreshGroup.ChildrenRefreshed)
            {
                result.Execute();
            }
            else
            {
                // The cached items are the Data nodes themselves, viewed as LdapGroupData.
                IEnumerable<LdapGroupData> cached = refreshGroup.Children.Select(e => (LdapGroupData)e);
                result.Complete(cached);
            }
            return result;
        }

        public List<LdapGroupData> EndGetChildren(IAsyncResult asyncResult)
        {
            var result = (LdapChildrenAsyncResult)asyncResult;
            List<LdapGroupData> children = result.GetResult().ToList();
            lock (m_sync)
            {
                Data toUpdate = FindGroup(result.Parent.Id);

                if (toUpdate != null)
                {
                    // For cached items, e is a Data node, so the Data constructor keeps its cached
                    // lists. Fresh LDAP results are plain groups and produce nodes with nothing
                    // cached.
                    IEnumerable<Data> data = result.GetResult().Select(e => new Data(e));

                    // The caller receives plain copies without cached lists. If the parent is no
                    // longer in the tree, the raw result is returned and nothing is cached.
                    children = data.Select(e => e.ToGroupData()).ToList();
                    // This replaces the parent's whole child list and recomputes HasChildren from
                    // it.
                    toUpdate.UpdateChildren(data);
                }
            }

            LdapPersistence.Run();
            return children;
        }

        /// <summary>
        /// Gets the contents.
        /// </summary>
        /// <param name="group">The group.</param>
        public IAsyncResult BeginGetContents(LdapGroupData group, AsyncCallback callback, object state)
        {
            var result = new LdapContentsAsyncResult(group, callback, state);

            Data refreshGroup = FindGroup(group.Id);

            // Same choice as for children: query LDAP unless this group's workstation list has
            // already been fetched.
            if (refreshGroup == null || !refreshGroup.WorkstationsRefreshed)
            {
                result.Execute();
            }
            else
            {
                result.Complete(refreshGroup.Workstations);
            }
            return result;
        }

        public List<SerializedWorkstationData> EndGetContents(IAsyncResult asyncResult)
        {
            var result = (LdapContentsAsyncResult)asyncResult;
            List<SerializedWorkstationData> contents = result.GetResult().ToList();
            lock (m_sync)
            {
                Data toUpdate = FindGroup(result.Parent.Id);
                if (toUpdate != null)
                {
                    // The list is copied into the node, so the caller's returned list and the
                    // cache are separate objects.
                    toUpdate.UpdateWorkstations(contents);
                }
            }

            LdapPersistence.Run();
            return contents;
        }

        /// <summary>
        /// Locks the specified group.
        /// </summary>
        /// <param name="group">The group.</param>
        public LockId Lock(LdapGroupId group)
        {
            return GroupLockManager.Lock(group);
        }

        public bool IsLocked(LdapGroupId group)
        {
            // True if any part of the group is locked by anyone. The protected overload below
            // instead checks that a given key holds the lock.
            return GroupLockManager.IsAnyPartLocked(group);
        }

        protected bool IsLocked(LdapGroupId group, LockId key)
        {
            return GroupLockManager.IsLocked(key, group);
        }

        public bool RefreshLock(LockId key)
        {
            // Always reports success, whatever RefreshLock did with the key.
            GroupLockManager.RefreshLock(key);
            return true;
        }

        public bool Unlock(LockId key, LdapGroupId group)
        {
            return GroupLockManager.Unlock(key, group);
        }

        private void CheckConnection(LdapGroupData group)
        {
            var discover = new LdapDiscovery();

            try
            {
                // The child-group query only serves as a connection probe, and its result is
                // discarded. Every exception becomes a typed fault with the detail built by
                // HandleExceptions.
                discover.GetGroupChildren(group);
            }
            catch (Exception ex)
            {
                throw new FaultException<LdapConnectionResult>(discover.HandleExceptions(group, ex));
            }
        }

        #region IEventPublisher Members

        /// <summary>
        /// Occurs when [on event].
        /// </summary>
        public event Action<object, PublishedEventArgs> OnEvent;

        #endregion
        /// <summary>
        /// Notifies the subscriber.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="ldapConnectionResult">The connection result.</param>
        private void NotifySubscriber(LdapGroupId group, ELdapGroupsEvents eventType, LdapConnectionResult ldapConnectionResult)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null handler to invoke.
            Action<object, PublishedEventArgs> handler = OnEvent;
            if (handler != null)
            {
                // The nested record carries the result's own group id, error code and numeric
                // result code. The outer record adds the event group and event type, and
                // everything is published under the name "LdapManager".
                var result = new ServerEventInfo();
                result["group"] = ldapConnectionResult.GroupId.ToString();
                result["errorCode"] = ldapConnectionResult.ErrorCode;
                result["result"] = (int)ldapConnectionResult.Result;
                var info = new ServerEventInfo();

                info["group"] = group.ToString();
                info["type"] = (int)eventType;
                info["result"] = result;

                var args = new PublishedEventArgs("LdapManager", info);
                handler(this, args);
            }
        }

        /// <summary>
        /// A cached tree node. A null list means never fetched, while an empty list means fetched
        /// and empty. The getters return a new empty list instead of null.
        /// </summary>
        public class Data : LdapGroupData
        {
            private List<SerializedWorkstationData> _Workstations;
            public IEnumerable<SerializedWorkstationData> Workstations
            {
                get { return _Workstations ?? new List<SerializedWorkstationData>(); }
            }

            private List<Data> _Children;
            public IEnumerable<Data> Children
            {
                get { return _Children ?? new List<Data>(); }
            }

            public bool ChildrenRefreshed { get { return _Children != null; } }

            public bool WorkstationsRefreshed { get { return _Workstations != null; } }

            public Data(LdapGroupData data)
                : base(data.Connection, data.Id, data.DisplayName, data.Path, data.Parent)
            {
                // When copying another Data node, the same list objects are reused, not copied, so
                // both nodes share one cache.
                if (data is Data)
                {
                    var other = (Data)data;
                    _Children = other._Children;
                    _Workstations = other._Workstations;
                }

                // HasChildren is not a base constructor argument, so it is copied separately.
                HasChildren = data.HasChildren;
            }

            public void Clear()
            {
                _Workstations = null;
                _Children = null;
            }

            public void UpdateWorkstations(IEnumerable<SerializedWorkstationData> workstations)
            {
                _Workstations = workstations.ToList();
            }

            public void UpdateChildren(IEnumerable<Data> children)
            {
                _Children = children.ToList();
                // HasChildren always follows the stored list, so an empty child list sets it to
                // false.
                HasChildren = _Children.Any();
            }

            public LdapGroupData ToGroupData()
            {
                // Strips the cached lists and returns the base type, which is what callers outside
                // the tree receive.
                return new LdapGroupData(Connection, Id, DisplayName, Path, Parent) { HasChildren = HasChildren };
            }
        }
    }
}
