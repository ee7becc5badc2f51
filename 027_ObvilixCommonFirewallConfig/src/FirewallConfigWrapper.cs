/*
 * Exposes functions of a native firewall library as static C# methods through P/Invoke. They are
 * grouped by target (Console, Wks, ConsoleWCF) and by kind: whole-firewall open or restore, a
 * single port by number, or a single application by path. Each call goes straight to the native
 * export named in its attribute and hands back the uint result unchanged, so callers must
 * interpret that status themselves. The library is located by a relative path, so the process's
 * current directory decides whether it loads; GetCurrentDir reports that directory.
 */
using System.Runtime.InteropServices;
using System.IO;

namespace Obvilix.Common.FirewallConfig
{
    public class FirewallConfigWrapper
    {
        /// <summary>
        /// The library is loaded on the first call to any of these methods, so a missing file shows
        /// up then as a DllNotFoundException rather than at startup.
        /// </summary>
        [DllImport(dllLocation, EntryPoint = "RestoreFirewall_Console")]
        extern public static uint RestoreFirewall_Console();

        [DllImport(dllLocation, EntryPoint = "OpenFirewall_Console")]
        extern public static uint OpenFirewall_Console();

        [DllImport(dllLocation, EntryPoint = "RestoreFirewall_Wks")]
        extern public static uint RestoreFirewall_Wks();

        [DllImport(dllLocation, EntryPoint = "OpenFirewall_Wks")]
        extern public static uint OpenFirewall_Wks();

        /// <summary>
        /// The port number goes to the native side as a 32-bit int with no range check here.
        /// </summary>
        [DllImport(dllLocation, EntryPoint = "CloseFirewallPort_Console")]
        extern public static uint CloseFirewallPort_Console(int portNumToClose);

        [DllImport(dllLocation, EntryPoint = "OpenFirewallPort_Console")]
        extern public static uint OpenFirewallPort_Console(int portNumToOpen);

        [DllImport(dllLocation, EntryPoint = "CloseFirewallPort_Wks")]
        extern public static uint CloseFirewallPort_Wks(int portNumToClose);

        [DllImport(dllLocation, EntryPoint = "OpenFirewallPort_Wks")]
        extern public static uint OpenFirewallPort_Wks(int portNumToOpen);

        [DllImport(dllLocation, EntryPoint = "CloseFirewallPort_ConsoleWCF")]
        extern public static uint CloseFirewallPort_ConsoleWCF(int portNumToClose);

        [DllImport(dllLocation, EntryPoint = "OpenFirewallPort_ConsoleWCF")]
        extern public static uint OpenFirewallPort_ConsoleWCF(int portNumToOpen);

        /// <summary>
        /// CharSet.Auto marshals the path as a UTF-16 string on Windows.
        /// </summary>
        [DllImport(dllLocation, EntryPoint = "CloseFirewallApp_Console", CharSet = CharSet.Auto)]
        extern public static uint CloseFirewallApp_Console(string applicationPath);

        [DllImport(dllLocation, EntryPoint = "OpenFirewallApp_Console", CharSet = CharSet.Auto)]
        extern public static uint OpenFirewallApp_Console(string applicationPath);

        [DllImport(dllLocation, EntryPoint = "CloseFirewallApp_Wks", CharSet = CharSet.Auto)]
        extern public static uint CloseFirewallApp_Wks(string applicationPath);

        [DllImport(dllLocation, EntryPoint = "OpenFirewallApp_Wks", CharSet = CharSet.Auto)]
        extern public static uint OpenFirewallApp_Wks(string applicationPath);

        /// <summary>
        /// This relative path has a directory part, so it resolves against the current working
        /// directory, not the folder the assembly is in.
        /// </summary>
        const string dllLocation = ".\\FirewallConfigDll.dll";

        public static string GetCurrentDir()
        {
            // Returns the absolute current directory with a trailing separator, for example
            // C:\App\ when the process runs in C:\App.
            return Path.GetFullPath(".\\");
        }
    }
}
