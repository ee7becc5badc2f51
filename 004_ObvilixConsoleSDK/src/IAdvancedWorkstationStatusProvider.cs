using System;

namespace Obvilix.Console.SDK
{
    public interface IAdvancedWorkstationStatusProvider : IWorkstationStatusProvider, IWorkstationStatusUpdater
    {
        /// <summary>
        /// PersistedStatusChanged will only be triggered on an initial subscribtion. 
        /// Computed status changes will not trigger this event after the subscription
        /// </summary>
        event Action<IAdvancedWorkstationStatusProvider, StatusChangedArgs> PersistedStatusChanged;

        /// <summary>
        /// Both the snapshot as well as any changes to the status will cause ComputedStatusChanged to be triggered
        /// </summary>
        event Action<IAdvancedWorkstationStatusProvider, StatusChangedArgs> ComputedStatusChanged;
    }
}
