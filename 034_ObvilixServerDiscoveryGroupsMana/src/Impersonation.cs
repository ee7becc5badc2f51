/*
 * Impersonates a Windows account on the current thread. A constructor logs on through
 * NetNeighbourhoodManager's LogonUser and impersonates the returned token; Dispose reverts and
 * closes the token, so a using block returns the thread to its own identity.
 */
using System;
using System.ComponentModel;
using System.Security.Principal;
using Obvilix.Server.DiscoveryGroupsManager;

namespace Obvilix.Console.Diagnostics.Utils
{
    /// <summary>
    /// Runs the calls made on this thread as another Windows account until disposed: a local or
    /// domain account logged on with its password, or one of the built-in service accounts.
    /// </summary>
    public class Impersonation : IDisposable
    {
        /// <summary>
        /// IntPtr.Zero means no logon handle is held, and Dispose skips closing in that case.
        /// </summary>
        private IntPtr m_Token = IntPtr.Zero;

        private WindowsImpersonationContext m_Context;

        public Impersonation(string userName, string domain, string password)
        {
            Impersonate(userName, domain, password, NetNeighbourhoodManager.LOGON32_LOGON_INTERACTIVE);
        }

        public Impersonation(BuiltinUser user)
        {
            // The two service accounts are named with a space; any other value is used by its enum
            // name.
            string userName = user == BuiltinUser.LocalService ? "LOCAL SERVICE" : user == BuiltinUser.NetworkService ? "NETWORK SERVICE" : user.ToString();
            // Built-in accounts log on in the NT AUTHORITY domain with no password, as a service
            // logon.
            Impersonate(userName, "NT AUTHORITY", null, NetNeighbourhoodManager.LOGON32_LOGON_SERVICE);
        }

        private void Impersonate(string userName, string domain, string password, int logonType)
        {
            if (!NetNeighbourhoodManager.LogonUser(userName, domain, password, logonType, (int)LogonProvider.Default, ref m_Token))
            {
                // The parameterless Win32Exception takes the thread's last Win32 error; no
                // impersonation has started at this point.
                throw new Win32Exception();
            }
            m_Context = WindowsIdentity.Impersonate(m_Token);
        }

        public void Dispose()
        {
            if (m_Context != null)
            {
                // Reverting comes before closing the token the impersonation rests on, and
                // clearing both fields lets Dispose run twice without harm.
                m_Context.Undo();
                m_Context = null;
            }
            if (m_Token != IntPtr.Zero)
            {
                NetNeighbourhoodManager.CloseHandle(m_Token);
                m_Token = IntPtr.Zero;
            }
        }
    }
}
