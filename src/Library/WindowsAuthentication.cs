using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// Impersonates a Windows user through the Windows logon and impersonation API. Where that API
    /// is absent (not on Windows) the call throws.
    /// </summary>
    internal static class WindowsAuthentication
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string username, string domain, string password, int logon_type, int logon_provider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Logs the user on and impersonates them on this thread until the result is disposed.
        /// </summary>
        /// <param name="logger">A logger instance.</param>
        /// <param name="username">The user name.</param>
        /// <param name="domain">The domain; empty for the local machine.</param>
        /// <param name="password">The password.</param>
        /// <returns>The impersonation context.</returns>
        public static IDisposable ImpersonateUser(ILogger logger, string username, string domain, string password)
        {
            logger.LogDebugMessage(LogLevel.Minor, $"Impersonating user '{domain}\\{username}'");

            if (!LogonUser(username, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out var token))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            try
            {
                return WindowsIdentity.Impersonate(token);
            }
            finally
            {
                CloseHandle(token);
            }
        }
    }
}
