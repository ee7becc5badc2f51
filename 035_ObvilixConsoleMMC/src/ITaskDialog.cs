using System;
using System.Security.Cryptography.X509Certificates;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Contract between a task dialog and its task processor, which toggles the Retrieve and Apply
    /// buttons and the status text.
    /// </summary>
    public interface ITaskDialog
    {
        // This virtual property updates the Retrieve Button
        bool RetrieveEnabled
        {
            get;
            set;
        }

        // This virtual property updates the Apply Button
        bool ApplyEnabled
        {
            get;
            set;
        }

        // This virtual property shows the Message To The User
        string StatusMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Inititalize Hte Task Processor
        /// </summary>
        void SetTaskProcessor(ITaskProcessor taskProcessor);

        /// <summary>
        /// Gets the selected workstations
        /// </summary>
        TaskWorkstations SelectedWorkstations
        {
            get;
            set;

        }
        bool Visible
        {
            get;
            set;
        }

        void BlankOutSettings();
    }
}
