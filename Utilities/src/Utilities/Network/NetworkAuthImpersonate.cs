/*
 * Logs on with the given credentials and impersonates the resulting token on the current thread.
 * Dispose then closes the token handle and undoes the impersonation, so the work belongs inside a
 * using block. A null or empty user skips both steps, which leaves the object inert and gives
 * Dispose nothing to release.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Utilities.Network
{
    public class NetworkAuthImpersonate : IDisposable
    {
        private WindowsImpersonationContext impersonationContext;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(string lpszUsername,
            string lpszDomain, string lpszPassword,
            int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        private IntPtr userHandle = IntPtr.Zero;

        public NetworkAuthImpersonate(string user, string domain, string password)
        {
            if (!string.IsNullOrEmpty(user))
            {
                // A new-credentials logon keeps the local identity and uses the given account only
                // for outgoing network access. A failed logon throws with the Windows error code.
                if (!LogonUser(user, domain, password, 9 /*LOGON32_LOGON_NEW_CREDENTIALS*/, 3 /*LOGON32_PROVIDER_WINNT50*/, out userHandle))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                impersonationContext = WindowsIdentity.Impersonate(userHandle);
            }
        }

        public void Dispose()
        {
            if (userHandle != IntPtr.Zero)
            {
                CloseHandle(userHandle);
            }

            if (impersonationContext != null)
            {
                impersonationContext.Undo();
            }
        }
    }
}
