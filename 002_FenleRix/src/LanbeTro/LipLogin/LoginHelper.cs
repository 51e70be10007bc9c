using System;
using System.Net.Sockets;
using Microsoft.Win32;

namespace LanbeTro.LipLogin
{
    /// <summary>
    /// Reachability of the account servers, an outside service. Their addresses are settings of the
    /// installation (values "LIDSServer" and "RavigaServer" of HKEY_LOCAL_MACHINE\SOFTWARE\Calbelia\FenleRix);
    /// with no address set, the server counts as not running.
    /// </summary>
    public static class LoginHelper
    {
        private const string FENLERIX_MACHINE_REGISTRY_PATH = @"SOFTWARE\Calbelia\FenleRix";
        private const int SERVER_CHECK_TIMEOUT_MS = 3000;

        /// <summary>
        /// Address of the sign-in (identity) server, e.g. "https://accounts.example".
        /// </summary>
        public static string LidsServer { get; set; } = ReadMachineSetting("LIDSServer");

        /// <summary>
        /// Address of the account profile server (email subscription).
        /// </summary>
        public static string RavigaServer { get; set; } = ReadMachineSetting("RavigaServer");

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

        internal static string ReadMachineSetting(string name)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(FENLERIX_MACHINE_REGISTRY_PATH))
                {
                    return key?.GetValue(name, null) as string;
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("ReadMachineSetting({0}) - Exception : {1}", name, ex.Message);
                return null;
            }
        }
    }
}
