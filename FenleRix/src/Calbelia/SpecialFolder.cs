/*
 * Maps folder ids to file-system paths and per-user setting ids to registry subkey paths, and
 * shortens the host name. GetFolderPath builds most paths by adding a fixed subfolder to a Windows
 * special folder and reads three of them from HKEY_LOCAL_MACHINE. The static path properties are
 * set from their own expressions, and the ProgramFilesCommon and CommonApplicationData ids read
 * SystemPath and UserDevicePath back, so those two ids follow any later assignment to the
 * properties. RegistryUserKeys turns an id into a subkey path and passes it to an open, create or
 * delete call on HKEY_CURRENT_USER.
 */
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
        /// <summary>
        /// AppDataFolder and LocalAppData give the same path. CommonApplicationData returns
        /// UserDevicePath, not the bare machine-wide folder; CommonAppData gives that folder.
        /// </summary>
        public enum SpecialFolderId
        {
            AppUserSettings,
            CurrentAppLocation,
            MainAppLocation,
            InstallLocation,
            DevicesLocation,
            UserDevicesLocation,
            ProgramFiles,
            ProgramFilesLegacy,
            ProgramFilesCommon,
            CommonApplicationData,
            CommonAppData,
            CommonLocalApplicationData,
            AppDataFolder,
            LocalAppData,
            LogiWebConnect,
            apps,
            devices,
            AppPlugins,
            CALBELIA_UNIFYING_UNINSTALL_PATH
        }

        /// <summary>
        /// Folder of the data files shipped with the program (defaults, options, strings, devices).
        /// </summary>
        public static string SystemPath { get; set; } = String.Format("{0}\\Data", GetFolderPath(SpecialFolderId.CurrentAppLocation));

        /// <summary>
        /// Folder of the user's own copies of the settings files.
        /// </summary>
        public static string UserPath { get; set; } = GetFolderPath(SpecialFolderId.AppUserSettings);

        /// <summary>
        /// Folder of the user's device files, the changed copies of the factory device files
        /// (SpecialFolderId.CommonApplicationData).
        /// </summary>
        public static string UserDevicePath { get; set; } = String.Format("{0}\\LorviNo\\FenleRix\\Devices",
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

        /// <summary>
        /// Stands for the plugin folder at the start of a stored path, so the path survives a move
        /// of that folder.
        /// </summary>
        public const string PluginsKeyword = "%PLUGINS%\\";

        public static string GetFolderPath(SpecialFolderId folder)
        {
            // Stays null for any id that no case matches.
            string path = null;
            RegistryKey lRegistryKey;

            switch (folder)
            {
                case SpecialFolderId.AppUserSettings:
                    path = String.Format("{0}\\LorviNo\\FenleRix",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                    break;
                case SpecialFolderId.CurrentAppLocation:
                    // This is the folder of the assembly holding this code, and SystemPath is
                    // built from it.
                    path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    break;
                case SpecialFolderId.MainAppLocation:
                    // Read from the machine-wide hive, so the values come from installation, not
                    // from the user.
                    lRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Calbelia\FenleRix");

                    // The cast below throws when the value is not a string, such as a DWORD. The
                    // empty catch then leaves path null, the same result as a missing value.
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
                    // Same key as MainAppLocation, read for its InstallLocation value.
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
                    // Same key again, read for its DevicesFilePath value.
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
                // This is the per-user roaming counterpart of UserDevicePath, which lives under
                // the machine-wide data folder.
                case SpecialFolderId.UserDevicesLocation:
                    path = String.Format("{0}\\LorviNo\\FenleRix\\Devices",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                    break;
                case SpecialFolderId.ProgramFiles:
                    path = String.Format("{0}\\LorviNo\\FenleRix",
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                    break;
                // In a 32-bit process, ProgramFiles and ProgramFilesX86 can resolve to the same
                // folder, so this id and ProgramFiles may match.
                case SpecialFolderId.ProgramFilesLegacy:
                    path = String.Format("{0}\\LorviNo\\FenleRix",
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
                    break;
                case SpecialFolderId.ProgramFilesCommon:
                    // Reads SystemPath at call time, so an assignment to SystemPath changes this
                    // result. For example, a SystemPath of C:\App\Data gives C:\App\Data\Devices.
                    path = String.Format("{0}\\Devices", SystemPath);
                    break;
                case SpecialFolderId.CommonApplicationData:
                    path = UserDevicePath;
                    break;
                case SpecialFolderId.CommonAppData:
                    // The bare machine-wide application data folder, with no LorviNo subfolder
                    // added.
                    path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    break;
                case SpecialFolderId.CommonLocalApplicationData:
                    path = String.Format("{0}\\LorviNo\\FenleRix",
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                    break;
                case SpecialFolderId.AppDataFolder:
                // Both ids share this local, non-roaming folder.
                case SpecialFolderId.LocalAppData:
                    path = String.Format("{0}\\LorviNo\\FenleRix",
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                    break;
                case SpecialFolderId.LogiWebConnect:
                    // Returned as a relative path; no base folder is joined to it here.
                    path = "LorviNo\\WebConnect\\WebConnect.exe";
                    break;
                case SpecialFolderId.apps:
                    path = String.Format("{0}\\LorviNo\\FenleRix\\apps",
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                    break;
                case SpecialFolderId.devices:
                    path = String.Format("{0}\\LorviNo\\FenleRix\\devices",
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                    break;
                case SpecialFolderId.AppPlugins:
                    path = String.Format("{0}\\LorviNo\\FenleRix\\plugins",
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                    break;
                // Sits directly under Program Files\Calbelia, outside the LorviNo subfolder that
                // the other Program Files ids use.
                case SpecialFolderId.CALBELIA_UNIFYING_UNINSTALL_PATH:
                    path = String.Format("{0}\\Calbelia",
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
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
        /// <summary>
        /// Every member has a case in GetRegistryKeyPath. path_to_calbelia_usr maps to the parent
        /// key of all the other paths.
        /// </summary>
        public enum RegistryKeyId
        {
            UIDebug,
            DPIShift,
            PASSEnabledOnce,
            AutodiscoveryTimeout,
            PrecisionMode,
            KirosSettings,
            UserSettings,
            AnalyticsKey,
            REGKEY_ROOT_SPINNERLAYER,
            path_to_general_device_onboarding_has_seen_usr,
            path_to_calbelia_usr
        }

        /// <summary>
        /// Returns a path relative to a hive, since the strings name none. The methods below always
        /// apply it to HKEY_CURRENT_USER.
        /// </summary>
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
                    // Nested below FenleRix. CreateRegistryKey creates the PASS key too when it is
                    // missing.
                    path = @"SOFTWARE\Calbelia\FenleRix\PASS\EnabledOnce";
                    break;
                case RegistryKeyId.AutodiscoveryTimeout:
                    path = @"SOFTWARE\Calbelia\FenleRix\AutodiscoveryTimeout";
                    break;
                case RegistryKeyId.PrecisionMode:
                    path = @"SOFTWARE\Calbelia\FenleRix\PrecisionMode";
                    break;
                case RegistryKeyId.KirosSettings:
                    path = @"SOFTWARE\Calbelia\FenleRix\Kiros";
                    break;
                case RegistryKeyId.UserSettings:
                    path = @"SOFTWARE\Calbelia\FenleRix\UserSettings";
                    break;
                case RegistryKeyId.AnalyticsKey:
                    path = @"SOFTWARE\Calbelia\FenleRix\Analytics";
                    break;
                case RegistryKeyId.REGKEY_ROOT_SPINNERLAYER:
                    path = @"SOFTWARE\Calbelia\FenleRix\SpinnerLayer";
                    break;
                case RegistryKeyId.path_to_general_device_onboarding_has_seen_usr:
                    path = @"SOFTWARE\Calbelia\FenleRix\Onboarding\HasSeen";
                    break;
                case RegistryKeyId.path_to_calbelia_usr:
                    path = @"SOFTWARE\Calbelia";
                    break;
            }

            return (path);
        }

        public static void DeleteRegistryKey(RegistryKeyId keyPath)
        {
            // For example, deleting path_to_calbelia_usr fails while its FenleRix subkey exists,
            // because only a single key is deleted.
            string path = GetRegistryKeyPath(keyPath);
            // Throws when the key does not exist or has subkeys.
            Registry.CurrentUser.DeleteSubKey(path);
        }

        public static RegistryKey GetRegistryKey(RegistryKeyId keyPath)
        {
            string path = GetRegistryKeyPath(keyPath);
            // Opens read-only and returns null when the key is missing. The returned key is the
            // caller's to dispose.
            return Registry.CurrentUser.OpenSubKey(path);
        }

        public static RegistryKey GetRegistryKey(RegistryKeyId keyPath, bool writable)
        {
            string path = GetRegistryKeyPath(keyPath);
            // Pass true to set or delete values through the key. This still returns null for a
            // missing key, unlike CreateRegistryKey.
            return Registry.CurrentUser.OpenSubKey(path, writable);
        }

        public static RegistryKey CreateRegistryKey(RegistryKeyId keyPath)
        {
            string path = GetRegistryKeyPath(keyPath);
            // Opens the key for writing, first creating it and any missing parent keys. It
            // therefore returns a key whether or not the key existed.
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
            // May return a fully qualified name, which the dot step below shortens.
            var hostName = System.Net.Dns.GetHostName();
            if (string.IsNullOrWhiteSpace(hostName))
            {
                hostName = Environment.MachineName;
            }

            if (hostName.Contains("."))
            {
                // Cuts at the first dot only; a name starting with a dot gives an empty string.
                hostName = hostName.Substring(0, hostName.IndexOf('.'));
            }

            return hostName;
        }
    }
}
