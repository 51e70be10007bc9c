using System;
using System.IO;
using Calbelia;
using Microsoft.Win32;

namespace LanbeTro.Helpers
{
    public static class RegistryHelper
    {
        private const string DEVICE_CONNECTED_BEFORE_REGISTRY_KEY = "DeviceConnectedBefore";

        /// <summary>
        /// True when the Kiros program is where FenleRix.IPC.Kiros.StartKiros starts it from.
        /// </summary>
        public static bool IsKirosInstalled()
        {
            string path = SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.AppDataFolder);
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        /// <summary>
        /// True while the device has not been recorded as connected before, in the user settings
        /// key (value "DeviceConnectedBefore_&lt;id in lowercase hex&gt;"). With setConnected true
        /// this records it and returns false. Registry failures are logged and count as not fresh.
        /// </summary>
        public static bool IsDeviceFreshlyConnected(uint deviceId, bool setConnected = false)
        {
            string valueName = string.Format("{0}_{1:x}", DEVICE_CONNECTED_BEFORE_REGISTRY_KEY, deviceId);
            bool isFresh = false;

            try
            {
                using (RegistryKey subKey = RegistryUserKeys.CreateRegistryKey(RegistryUserKeys.RegistryKeyId.UserSettings))
                {
                    if (setConnected)
                    {
                        subKey.SetValue(valueName, 1, RegistryValueKind.DWord);
                    }
                    else
                    {
                        isFresh = subKey.GetValue(valueName, null) == null;
                    }
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("IsDeviceFreshlyConnected() - Exception : " + ex.Message);
                GarlanixTracer.TraceException(ex);
            }

            return isFresh;
        }
    }
}
