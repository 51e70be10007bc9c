using System;
using Calbelia;
using Microsoft.Win32;

namespace LanbeTro.Helpers
{
    /// <summary>
    /// Texts of the Kiros configure dialog, kept with the Kiros campaign settings in the user's
    /// registry: subkey &lt;device id in lowercase hex&gt; of the Kiros settings key, values
    /// "&lt;key&gt;_&lt;culture&gt;" (e.g. "Link1_fr-CA") or, for every culture, "&lt;key&gt;".
    /// </summary>
    public static class ConfigDialogHelper
    {
        /// <summary>
        /// Returns an empty string when neither value exists or the registry cannot be read.
        /// </summary>
        public static string GetString(string key, string culture, uint deviceId)
        {
            string text = string.Empty;

            try
            {
                string path = string.Format("{0}\\{1:x}", RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.KirosSettings), deviceId);

                using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(path))
                {
                    if (subKey != null)
                    {
                        object value = subKey.GetValue(string.Format("{0}_{1}", key, culture), null) ?? subKey.GetValue(key, null);
                        if (value != null)
                        {
                            text = Convert.ToString(value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("ConfigDialogHelper.GetString() - Exception : " + ex.Message);
                GarlanixTracer.TraceException(ex);
            }

            return text;
        }
    }
}
