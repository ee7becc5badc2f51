/*
 * Windows form that records the managed id of the thread that constructed it, so callers can use
 * FormCreationThreadIdMatches to check whether they run on that same thread.
 */
using System.Threading;
using System.Windows.Forms;

namespace Obvilix.Console.SDK
{
    public class CoreForm : Form
    {
        private int m_threadIdentifier;

        public CoreForm()
        {
            m_threadIdentifier = Thread.CurrentThread.ManagedThreadId;
        }

        public bool FormCreationThreadIdMatches(int managedThreadId)
        {
            bool retVal = false;
            if (m_threadIdentifier == managedThreadId)
            {
                retVal = true;
            }
            return retVal;
        }
    }
}
