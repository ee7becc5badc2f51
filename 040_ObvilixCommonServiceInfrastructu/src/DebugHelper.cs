/*
 * Compile-time constant, set to false, for exception detail in faults.
 */
using System;

namespace Obvilix.Common.ServiceInfrastructure
{
    public static class DebugHelper
    {
        public const Boolean IncludeExceptionDetailInFaults = false;
    }
}
