using Obvilix.Console.MMC;
using Obvilix.Console.SDK;

namespace Obvilix.WakeupApi.WakeupApi
{
    /// <summary>
    /// Builds the parameters of the core loadin's wake-up action from the core configuration.
    /// </summary>
    public static class WakeupActionProcessor
    {
        public static TaskActionParams GetActionParams(int maxWaitTimeForWorkstationWakeup, bool waitsForPing)
        {
            return new WakeupActionParams
            {
                MaxWaitTimeForWorkstationWakeup = maxWaitTimeForWorkstationWakeup,
                WaitsForPing = waitsForPing
            };
        }
    }
}
