/*
 * Reads and writes a Windows service's failure-recovery actions through the advapi32 service
 * configuration calls, using the handle of a ServiceController. GetRecoveryActions queries the
 * current failure-actions list and returns only each action's type. SetRecoveryActions packs
 * actions and one shared delay into unmanaged memory and applies them. SetCoreRecovery uses both:
 * it configures restart actions only when the service has none yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace Obvilix.Server.Common
{
    public static class NtServiceControlExtensions
    {
        private const Int32 SERVICE_ALL_ACCESS = 0xf01ff;
        private const Int32 SC_MANAGER_ALL_ACCESS = 0xf003f;
        private const Int32 SERVICE_CONFIG_DESCRIPTION = 1;
        private const int SERVICE_CONFIG_FAILURE_ACTIONS = 2;
        private const int SERVICE_NO_CHANGE = -1;
        private const Int32 ERROR_ACCESS_DENIED = 5;

        /// <summary>
        /// Sequential layout mirrors the native failure-actions structure, so the field order must
        /// not change or the native call reads the wrong fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SERVICE_FAILURE_ACTIONS
        {
            public int dwResetPeriod;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpRebootMsg;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpCommand;
            public int cActions;
            public IntPtr lpsaActions;
        }

        /// <summary>
        /// Bound to ChangeServiceConfig2W under another name; here it is always called with info
        /// level SERVICE_CONFIG_FAILURE_ACTIONS.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig2W")]
        static extern bool ChangeServiceFailureActions(IntPtr hService, int dwInfoLevel, [MarshalAs(UnmanagedType.Struct)] ref SERVICE_FAILURE_ACTIONS lpInfo);

        [DllImport("advapi32.dll", EntryPoint = "QueryServiceConfig2W", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool QueryServiceConfig2(
            IntPtr hService,
            uint dwInfoLevel,
            IntPtr buffer,
            uint cbBufSize,
            out uint pcbBytesNeeded);

        [DllImport("kernel32.dll")]
        private static extern int GetLastError();

        public static void SetCoreRecovery(this ServiceController controller, int restarts = 10)
        {
            // Existing recovery settings of any kind are left untouched, so repeated calls do not
            // overwrite them.
            if (controller.GetRecoveryActions().Any())
                return;
            var actions = new List<ServiceFailureAction>();
            for (int i = 0; i < restarts; i++)
            {
                actions.Add(ServiceFailureAction.SC_ACTION_RESTART);
            }

            // With the default of 10 restarts, this applies ten restart actions, each after 3000
            // ms, with a reset period of 0.
            controller.SetRecoveryActions(actions, TimeSpan.FromSeconds(3), 0);
        }

        public static void SetRecoveryActions(this ServiceController controller, IEnumerable<ServiceFailureAction> actions, TimeSpan delay, int daysBeforeFailureReset = 0)
        {
            var delayMilliseconds = (int)delay.TotalMilliseconds;

            var actionsList = new List<int>();

            // Each action becomes two 32-bit values, type then delay, so every action gets the
            // same delay.
            foreach (var action in actions)
            {
                actionsList.Add((int)action);
                actionsList.Add(delayMilliseconds);
            }

            int[] actionArray = actionsList.ToArray();
            // Four bytes per int; for 10 actions the array holds 20 ints, so 80 bytes are
            // allocated.
            IntPtr lpaActions = System.Runtime.InteropServices.Marshal.AllocHGlobal(actionArray.Length * 4);

            try
            {
                System.Runtime.InteropServices.Marshal.Copy(actionArray, 0, lpaActions, actionArray.Length);
                SERVICE_FAILURE_ACTIONS info;
                // Counts actions rather than ints, so cActions is half of actionArray.Length.
                info.cActions = actions.Count();
                info.dwResetPeriod = daysBeforeFailureReset;
                info.lpCommand = null;
                info.lpRebootMsg = null;
                info.lpsaActions = lpaActions;

                if (!ChangeServiceFailureActions(controller.ServiceHandle.DangerousGetHandle(), SERVICE_CONFIG_FAILURE_ACTIONS, ref info))
                {
                    int lastError = GetLastError();
                    if (lastError == ERROR_ACCESS_DENIED)
                        throw new System.Runtime.InteropServices.COMException("Access denied while setting failure actions.", lastError);
                    else
                        throw new System.Runtime.InteropServices.COMException("Unknown error while setting failure actions.", lastError);
                }
            }
            finally
            {
                // Runs whether or not the native call fails, so the unmanaged buffer is released
                // on every path.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(lpaActions);
                lpaActions = IntPtr.Zero;
            }
        }

        public static IEnumerable<ServiceFailureAction> GetRecoveryActions(this ServiceController controller)
        {
            IntPtr h = controller.ServiceHandle.DangerousGetHandle();
            uint bytesNeeded;
            // The first call passes no buffer only to learn the required size in bytesNeeded.
            QueryServiceConfig2(
                h,
                SERVICE_CONFIG_FAILURE_ACTIONS,
                IntPtr.Zero,
                0,
                out bytesNeeded);

            IntPtr ptr = Marshal.AllocHGlobal((int)bytesNeeded);

            QueryServiceConfig2(
                h,
                SERVICE_CONFIG_FAILURE_ACTIONS,
                ptr,
                bytesNeeded,
                out bytesNeeded);

            SERVICE_FAILURE_ACTIONS serviceConfig2 =
                (SERVICE_FAILURE_ACTIONS)Marshal.PtrToStructure(
                    ptr,
                    typeof(SERVICE_FAILURE_ACTIONS));

            List<ServiceFailureAction> actions = new List<ServiceFailureAction>();
            int offset = 0;
            // Entries are 8 bytes apart (type, then delay); only the type at the start of each
            // entry is read, so delays are dropped from the result.
            for (int i = 0; i < serviceConfig2.cActions; i++)
            {
                int action = Marshal.ReadInt32(serviceConfig2.lpsaActions, offset);
                actions.Add((ServiceFailureAction)action);
                offset = offset + 8;
            }

            Marshal.FreeHGlobal(ptr);
            return actions;
        }
    }
}
