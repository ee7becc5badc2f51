// Stand-in for MMC 3.0's SnapIn base class (Microsoft.ManagementConsole.dll): MMC creates the
// snap-in class and then calls Initialize, which runs the snap-in's OnInitialize.
namespace Microsoft.ManagementConsole
{
    public abstract class SnapIn
    {
        protected virtual void OnInitialize()
        {
        }

        /// <summary>
        /// Called by the host (MMC or its stand-in) once it has created the snap-in.
        /// </summary>
        public void Initialize()
        {
            OnInitialize();
        }
    }
}
