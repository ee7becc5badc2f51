using System;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// The action that fired and the instance of it that fired.
    /// </summary>
    [Serializable]
    public class SchedulerEventArgs : EventArgs
    {
        public ActionDefinition ActionDefinition { get; private set; }
        public ActionInstance ActionInstance { get; private set; }

        public SchedulerEventArgs(ActionDefinition actionDefinition, ActionInstance actionInstance)
        {
            ActionDefinition = actionDefinition;
            ActionInstance = actionInstance;
        }
    }
}
