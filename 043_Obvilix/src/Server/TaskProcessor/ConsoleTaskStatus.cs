using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.MMC;
using Obvilix.Console.Common;

namespace Obvilix.Server.TaskProcessor
{
    [DataContract]
    public sealed class ConsoleTaskStatus : TaskStatus
    {
        ITaskProcessor m_taskProcessor;

        public override TaskWorkstations Workstations
        {
            get
            {
                // Workstations are fetched from the task processor on first read and cached;
                // setting null forces another fetch on the next read.
                if (base.Workstations == null)
                    base.Workstations = m_taskProcessor.GetTaskWorkstationsStatus(Id);
                return base.Workstations;
            }

            set
            {
                base.Workstations = value;
            }
        }

        internal ConsoleTaskStatus(TaskStatus taskStatus, ITaskProcessor taskProcessor)
            : base(taskStatus)
        {
            m_taskProcessor = taskProcessor;
        }
    }
}
