using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Calbelia
{
    /// <summary>
    /// Resolves the app's folders; registry-based entries return null when the key or value is
    /// missing.
    /// </summary>
    public class SpecialFolder
    {
        public enum SpecialFolderId
        {
            AppUserSettings,
            CurrentAppLocation,
            MainAppLocation,
            InstallLocation,
            DevicesLocation,
            UserDevicesLocation
        }

        public static string GetFolderPath(SpecialFolderId folder)
        {
            string path = null;
            RegistryKey lRegistryKey;

            switch (folder)
            {
                case SpecialFolderId.AppUserSettings:
                    path = String.Format("{0}\\LorviNo\\FenleRix",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                    break;
                case SpecialFolderId.CurrentAppLocation:
                    path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    break;
                case SpecialFolderId.MainAppLocation:
                    // Read from the machine-wide hive, so the values come from installation, not
                    // from the user.
                    lRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Calbelia\FenleRix");

                    if (lRegistryKey != null)
                    {
                        try
                        {
                            path = (string)lRegistryKey.GetValue("MainAppPath");
                        }
                        catch { }
                    }

                    break;
                case SpecialFolderId.InstallLocation:
                    lRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Calbelia\FenleRix");

                    if (lRegistryKey != null)
                    {
                        try
                        {
                            path = (string)lRegistryKey.GetValue("InstallLocation");
                        }
                        catch { }
                    }

                    break;
                case SpecialFolderId.DevicesLocation:
                    lRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Calbelia\FenleRix");

                    if (lRegistryKey != null)
                    {
                        try
                        {
                            path = (string)lRegistryKey.GetValue("DevicesFilePath");
                        }
                        catch { }
                    }
                    break;
                case SpecialFolderId.UserDevicesLocation:
                    path = String.Format("{0}\\LorviNo\\FenleRix\\Devices",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                    break;
            }

            return path;
        }
    }

    /// <summary>
    /// Per-user registry keys under HKEY_CURRENT_USER.
    /// </summary>
    public class RegistryUserKeys
    {
        public enum RegistryKeyId
        {
            UIDebug,
            DPIShift,
            PASSEnabledOnce,
            AutodiscoveryTimeout
        }

        public static string GetRegistryKeyPath(RegistryKeyId keyPath)
        {
            // An unlisted id yields an empty path, which would address the hive root in the calls
            // below.
            string path = "";

            switch (keyPath)
            {
                case RegistryKeyId.DPIShift:
                    path = @"SOFTWARE\Calbelia\FenleRix\DPIShift";
                    break;
                case RegistryKeyId.UIDebug:
                    path = @"SOFTWARE\Calbelia\FenleRix\UIDebug";
                    break;
                case RegistryKeyId.PASSEnabledOnce:
                    path = @"SOFTWARE\Calbelia\FenleRix\PASS\EnabledOnce";
                    break;
                case RegistryKeyId.AutodiscoveryTimeout:
                    path = @"SOFTWARE\Calbelia\FenleRix\AutodiscoveryTimeout";
                    break;
            }

            return (path);
        }

        public static void DeleteRegistryKey(RegistryKeyId keyPath)
        {
            string path = GetRegistryKeyPath(keyPath);
            // Throws when the key does not exist or has subkeys.
            Registry.CurrentUser.DeleteSubKey(path);
        }

        public static RegistryKey GetRegistryKey(RegistryKeyId keyPath)
        {
            string path = GetRegistryKeyPath(keyPath);
            return Registry.CurrentUser.OpenSubKey(path);
        }

        public static RegistryKey GetRegistryKey(RegistryKeyId keyPath, bool writable)
        {
            string path = GetRegistryKeyPath(keyPath);
            return Registry.CurrentUser.OpenSubKey(path, writable);
        }

        public static RegistryKey CreateRegistryKey(RegistryKeyId keyPath)
        {
            string path = GetRegistryKeyPath(keyPath);
            return Registry.CurrentUser.CreateSubKey(path);
        }
    }

    public static class NetworkHelper
    {
        /// <summary>
        /// Falls back to the NetBIOS machine name and keeps only the first label, e.g.
        /// "pc1.corp.local" gives "pc1".
        /// </summary>
        public static string GetHostName()
        {
            var hostName = System.Net.Dns.GetHostName();
            if (string.IsNullOrWhiteSpace(hostName))
            {
                hostName = Environment.MachineName;
            }

            if (hostName.Contains("."))
            {
                hostName = hostName.Substring(0, hostName.IndexOf('.'));
            }

            return hostName;
        }
    }
}
