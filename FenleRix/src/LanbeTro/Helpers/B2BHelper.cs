using System;
using Microsoft.Win32;

namespace LanbeTro.Helpers
{
    /// <summary>
    /// Business deployments' machine policy, set by the administrator under HKEY_LOCAL_MACHINE.
    /// </summary>
    public static class B2BHelper
    {
        private const string B2B_POLICY_REGISTRY_PATH = @"SOFTWARE\Calbelia\FenleRix\B2B";
        private const string B2B_SSO_DISABLED_VALUE = "DisableSSO";

        /// <summary>
        /// True when the policy value DisableSSO is non-zero; a missing key or value, or a read
        /// failure, leaves sign-in enabled.
        /// </summary>
        public static bool IsSSODisabled()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(B2B_POLICY_REGISTRY_PATH))
                {
                    object value = key?.GetValue(B2B_SSO_DISABLED_VALUE, null);
                    if (value != null)
                    {
                        return Convert.ToInt32(value) != 0;
                    }
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("IsSSODisabled() - Exception : " + ex.Message);
            }

            return false;
        }
    }
}
