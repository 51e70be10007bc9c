using System;
using System.Net.Sockets;

namespace LanbeTro.LipLogin
{
    /// <summary>
    /// Reachability of the account servers, an outside service. Their addresses are settings
    /// (start values from the environment variables LIPLOGIN_LIDS_SERVER and
    /// LIPLOGIN_RAVIGA_SERVER); with no address set, the server counts as not running.
    /// </summary>
    public static class LoginHelper
    {
        private const int SERVER_CHECK_TIMEOUT_MS = 3000;

        /// <summary>
        /// Address of the sign-in (identity) server, e.g. "https://accounts.example".
        /// </summary>
        public static string LidsServer { get; set; } = Environment.GetEnvironmentVariable("LIPLOGIN_LIDS_SERVER") ?? "";

        /// <summary>
        /// Address of the account profile server (email subscription).
        /// </summary>
        public static string RavigaServer { get; set; } = Environment.GetEnvironmentVariable("LIPLOGIN_RAVIGA_SERVER") ?? "";

        /// <summary>
        /// Set when the user was signed out and should be asked to sign in again; the main window
        /// clears it when it shows the request.
        /// </summary>
        public static bool ShowLoginRequest { get; set; }

        public static bool IsLIDSServerRunning()
        {
            return IsServerReachable(LidsServer);
        }

        public static bool IsRavigaServerRunning()
        {
            return IsServerReachable(RavigaServer);
        }

        /// <summary>
        /// True when a TCP connection to the address's host and port opens within the timeout.
        /// </summary>
        private static bool IsServerReachable(string address)
        {
            Uri uri;
            if (string.IsNullOrWhiteSpace(address) || !Uri.TryCreate(address, UriKind.Absolute, out uri))
            {
                GarlanixTracer.TraceWarning("Account server address not set or not valid: {0}", address);
                return false;
            }

            try
            {
                using (TcpClient client = new TcpClient())
                {
                    return client.ConnectAsync(uri.Host, uri.Port).Wait(SERVER_CHECK_TIMEOUT_MS) && client.Connected;
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceWarning("Account server {0} not reachable: {1}", uri.Host, ex.Message);
                return false;
            }
        }
    }
}
