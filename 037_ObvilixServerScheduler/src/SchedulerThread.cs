using System.Threading;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// Runs Run() on its own background thread once Start() is called.
    /// </summary>
    internal abstract class SchedulerThread : IThreadRunnable
    {
        private readonly Thread m_Thread;

        protected SchedulerThread()
        {
            m_Thread = new Thread(Run);
            m_Thread.IsBackground = true;
            m_Thread.Name = GetType().Name;
        }

        public void Start()
        {
            m_Thread.Start();
        }

        public abstract void Run();
    }
}
