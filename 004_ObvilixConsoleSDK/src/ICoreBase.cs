using System;

using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// What both hosts of a loadin (the core console and the core server) offer it.
    /// </summary>
    public interface ICoreBase
    {
        VersionNumber ObvilixCoreVersion { get; }

        Capability[] ObvilixCoreCapabilities { get; }

        IWorkstationGroupsManager GroupsManager { get; }

        IAlertsManager AlertsManager { get; }

        IFileManager FileManager { get; }

        ITaskProcessor TaskProcessor { get; }

        IWorkstationStatusProvider WorkstationStatus { get; }

        IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus { get; }

        DataStoreAccessHelper CreateDataStoreAccessHelper();

        DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification);

        bool HasLoadin(ProductId id);

        /// <summary>
        /// Saves a loadin's configuration, taking and releasing its lock.
        /// </summary>
        bool SaveConfiguration(LoadinConfiguration configuration);

        /// <summary>
        /// Saves a loadin's configuration under a lock already taken with Lock.
        /// </summary>
        bool SaveConfiguration(LockId key, LoadinConfiguration configuration);

        LockId Lock(LoadinConfiguration configuration);

        bool IsLocked(LoadinConfiguration configuration);

        bool Unlock(LockId key, LoadinConfiguration configuration);
    }
}
