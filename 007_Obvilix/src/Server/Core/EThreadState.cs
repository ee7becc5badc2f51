/*
 * Declares three named states, Started, Stopped and Aborted, with the default values 0, 1 and 2.
 */
namespace Obvilix.Server.Core
{
    internal enum EThreadState
    {
        Started,
        Stopped,
        Aborted
    }
}
