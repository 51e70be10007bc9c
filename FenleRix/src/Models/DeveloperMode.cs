using System;
using Calbelia;
using LanbeTro;
using Microsoft.Win32;

namespace FenleRix.Models
{
    /// <summary>
    /// The plugin SDK's developer mode, kept in the user settings key (value "DeveloperMode").
    /// </summary>
    public static class DeveloperMode
    {
        private const string DEVELOPER_MODE_REGISTRY_VALUE = "DeveloperMode";

        /// <summary>
        /// True when the value is non-zero; a missing key or value, or a read failure, counts as
        /// off.
        /// </summary>
        public static bool GetDeveloperModeState()
        {
            try
            {
                using (RegistryKey key = RegistryUserKeys.GetRegistryKey(RegistryUserKeys.RegistryKeyId.UserSettings))
                {
                    object value = key?.GetValue(DEVELOPER_MODE_REGISTRY_VALUE, null);
                    if (value != null)
                    {
                        return Convert.ToInt32(value) != 0;
                    }
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("GetDeveloperModeState() - Exception : " + ex.Message);
            }

            return false;
        }
    }
}
