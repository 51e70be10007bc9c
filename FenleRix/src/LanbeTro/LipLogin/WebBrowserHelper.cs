using System;
using System.Runtime.InteropServices;

namespace LanbeTro.LipLogin
{
    /// <summary>
    /// Session settings of the embedded browser's internet layer (WinINet), for the sign-in pages.
    /// </summary>
    public static class WebBrowserHelper
    {
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        private const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
        private const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        /// <summary>
        /// Keeps this process's browser cookies in memory only, so no sign-in cookie is written to
        /// disk.
        /// </summary>
        public static void SupressCookiePersist()
        {
            IntPtr option = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                Marshal.WriteInt32(option, INTERNET_SUPPRESS_COOKIE_PERSIST);
                if (!InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, option, sizeof(int)))
                {
                    GarlanixTracer.TraceWarning("SupressCookiePersist failed, error {0}", Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                Marshal.FreeHGlobal(option);
            }
        }

        /// <summary>
        /// Ends the browser session: session cookies are dropped.
        /// </summary>
        public static void EndBrowserSession()
        {
            if (!InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0))
            {
                GarlanixTracer.TraceWarning("EndBrowserSession failed, error {0}", Marshal.GetLastWin32Error());
            }
        }
    }
}
