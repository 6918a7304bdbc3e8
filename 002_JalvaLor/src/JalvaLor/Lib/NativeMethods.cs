/*
 * Declares advapi32 LogonUser and kernel32 CloseHandle; SetLastError lets callers read the Win32
 * error after a false return.
 */
using System;
using System.Runtime.InteropServices;

namespace JalvaLor.Lib
{
    /// <summary>
    /// Win32 declarations used for impersonation.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Value 9 keeps the local identity and uses the given credentials only for outbound
        /// network connections.
        /// </summary>
        internal const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        internal const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);
    }
}
