/*
 * Reads per-user settings from the 64-bit HKEY_CURRENT_USER registry view to decide whether a
 * software campaign notification applies, and records for each device whether its dialog was
 * viewed. A lazily created single instance runs the checks once when it is constructed. The
 * settings subkey must exist, its status must equal "active", its campaign name must be one of two
 * known names, and its device list must parse. The checks run in that order and stop at the first
 * failure, so later fields keep their defaults. Callers then query the cached name and device
 * list, while a static method reads and writes the viewed flag under a separate user settings
 * subkey.
 */
using Calbelia;
using LanbeTro;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenleRix.Util
{
    /// <summary>
    /// Accepted values for the campaign registry value; comparisons against them are exact and
    /// case-sensitive.
    /// </summary>
    public static class KirosAvailableCampaignName
    {
        public static readonly string BETA = "public beta";
        public static readonly string RELEASE = "release";
    }

    /// <summary>
    /// Only ACTIVE lets the campaign checks go on; any other status, INACTIVE included, fails them.
    /// </summary>
    public static class KirosAvailableCampaignStatus
    {
        public static readonly string ACTIVE = "active";
        public static readonly string INACTIVE = "inactive";
    }

    public sealed class KirosNotificationHelper
    {

        /// <summary>
        /// Lazy&lt;T&gt; initialises thread-safely by default, so concurrent first calls to
        /// Instance create one helper and read the registry once.
        /// </summary>
        private static readonly Lazy<KirosNotificationHelper> lazy =
        new Lazy<KirosNotificationHelper>(() => new KirosNotificationHelper());

        /// <summary>
        /// Prefixes of the per-device value names; the device ID is appended in hex, one name per
        /// campaign kind.
        /// </summary>
        private const string KIROS_AVAILABLE_DIALOG_VIEWED_REGISTRY_KEY = "NewSoftwareAvailableDialogViewed";
        private const string KIROS_RELEASED_DIALOG_VIEWED_REGISTRY_KEY  = "NewSoftwareReleasedDialogViewed";
        /// <summary>
        /// Value names read from the settings subkey.
        /// </summary>
        private const string KIROS_PUBLIC_DEVICES_LIST                  = "devices";
        private const string KIROS_PUBLIC_CAMPAIGN_STSTUS               = "status";
        private const string KIROS_PUBLIC_CAMPAIGN_NAME                 = "campaign";

        public static KirosNotificationHelper Instance { get { return lazy.Value; } }
        /// <summary>
        /// The boolean result is discarded; callers learn the outcome through the public fields and
        /// query methods.
        /// </summary>
        private KirosNotificationHelper() { ReadKirosConfigData(); }

        /// <summary>
        /// Set from the registry even when it is not "active"; stays empty if the subkey or value
        /// is missing.
        /// </summary>
        private string CampaignStatus      = string.Empty;
        /// <summary>
        /// Public and writable; assigned only after the status check has passed.
        /// </summary>
        public  string CampaignName        = string.Empty;
        /// <summary>
        /// Replaced, not appended to, when a device list is parsed.
        /// </summary>
        public List<uint> DevicesList      = new List<uint>();

        /// <summary>
        /// Public so the values can be read again later, and each check opens the registry afresh.
        /// The &amp;&amp; chain short-circuits, so order matters. For example, an inactive status
        /// means the campaign name and device list are never read, which leaves CampaignName empty
        /// and DevicesList unchanged.
        /// </summary>
        public bool ReadKirosConfigData()
        {
            if(IsKirosConfigPresent() && IsCampaignStatusActive() && IsCampaignNameRequirementsMet() && IsDevicesListAvailable())
            {
                return true;
            }

            return false;
        }

        private bool IsCampaignStatusActive()
        {
            try
            {
                using (RegistryKey settingsKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    using (RegistryKey subKey = settingsKey.OpenSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.KirosSettings), true))
                    {
                        if (subKey != null)
                        {
                            // Convert.ToString turns the stored value into text, whatever its
                            // registry type, before the exact comparison.
                            object value = subKey.GetValue(KIROS_PUBLIC_CAMPAIGN_STSTUS, null);
                            if (value != null)
                            {
                                CampaignStatus = Convert.ToString(value);
                                return IsNotificationStatusActive();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any registry error, such as denied access, is traced and treated as an inactive
                // campaign.
                GarlanixTracer.TraceError("IsCampaignStatusActive() - Exception : " + ex.Message);
                GarlanixTracer.TraceException(ex);
            }

            return false;
        }

        private bool IsCampaignNameRequirementsMet()
        {
            try
            {
                using (RegistryKey settingsKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    using (RegistryKey subKey = settingsKey.OpenSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.KirosSettings), true))
                    {
                        if (subKey != null)
                        {
                            object value = subKey.GetValue(KIROS_PUBLIC_CAMPAIGN_NAME, null);
                            if (value != null)
                            {
                                // Stored before validation, so an unknown name stays in
                                // CampaignName even though the check fails.
                                CampaignName = Convert.ToString(value);
                                return IsNotificationCampaignActive();
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                GarlanixTracer.TraceError("IsCampaignNameRequirementsMet() - Exception : " + ex.Message);
                GarlanixTracer.TraceException(ex);
            }

           return false;
        }

        private bool IsDevicesListAvailable()
        {
            try
            {
                using (RegistryKey settingsKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    using (RegistryKey subKey = settingsKey.OpenSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.KirosSettings), true))
                    {
                        if (subKey != null)
                        {
                            object value = subKey.GetValue(KIROS_PUBLIC_DEVICES_LIST, null);
                            if (value != null)
                            {
                                // Device IDs are decimal and separated by underscores, e.g.
                                // "3_17_42" gives [3, 17, 42]. A malformed or empty part makes
                                // uint.Parse throw before the assignment, so the catch returns
                                // false and the earlier list stays in place.
                                DevicesList = Convert.ToString(value).Split('_').Select(uint.Parse).ToList();
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("IsDevicesListAvailable() - Exception : " + ex.Message);
                GarlanixTracer.TraceException(ex);
            }

            return false;
        }

        /// <summary>
        /// Static because it touches no instance state; it only tests that the settings subkey can
        /// be opened.
        /// </summary>
        private static bool IsKirosConfigPresent()
        {
            try
            {
                using (RegistryKey settingsKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    using (RegistryKey subKey = settingsKey.OpenSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.KirosSettings), true))
                    {
                        if (subKey != null)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("IsKirosConfigPresent() - Exception : " + ex.Message);
                GarlanixTracer.TraceException(ex);
            }

            return false;
        }

        /// <summary>
        /// Compares the cached status string, so the result reflects the last registry read, not
        /// the registry's current contents.
        /// </summary>
        public bool IsNotificationStatusActive()
        {
            if(CampaignStatus != KirosAvailableCampaignStatus.ACTIVE)
                return false;

            return true;
        }

        /// <summary>
        /// Either the beta or the release name counts; "Release" with a capital letter does not
        /// match.
        /// </summary>
        public bool IsNotificationCampaignActive()
        {
            if(CampaignName != KirosAvailableCampaignName.BETA && CampaignName != KirosAvailableCampaignName.RELEASE)
                return false;

            return true;
        }

        /// <summary>
        /// Looks the ID up in the parsed list; every device gives false when no list was loaded.
        /// </summary>
        public bool IsDeviceSupportedByKiros(uint deviceID)
        {
            return DevicesList.Contains(deviceID);
        }

        public string CurrentCampaignName()
        {
            return CampaignName;
        }

        /// <summary>
        /// With hasSeen true, writes 1 and returns true. Otherwise returns the stored flag,
        /// creating it as 0 on the first query. Returns false when the user settings subkey is
        /// missing or access fails.
        /// </summary>
        public static bool HasSeenKirosAvailableDialog(uint deviceId, string campaignName, bool hasSeen = false)
        {
            bool seenDialog = false;

            string registryKey = string.Empty;

            if(campaignName == KirosAvailableCampaignName.RELEASE)
            {
                // Lowercase hex ID, e.g. device 255 with the release campaign gives
                // "NewSoftwareReleasedDialogViewed_ff".
                registryKey = string.Format("{0}_{1:x}", KIROS_RELEASED_DIALOG_VIEWED_REGISTRY_KEY, deviceId);
            }

            if(campaignName == KirosAvailableCampaignName.BETA)
            {
                registryKey = string.Format("{0}_{1:x}", KIROS_AVAILABLE_DIALOG_VIEWED_REGISTRY_KEY, deviceId);
            }

            try
            {
                using (RegistryKey settingsKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    using (RegistryKey subKey = settingsKey.OpenSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.UserSettings), true))
                    {
                        if (subKey != null)
                        {
                            if(hasSeen)
                            {
                                // An int is stored as a DWORD, the same kind written on the first
                                // query.
                                subKey.SetValue(registryKey, 1);
                                seenDialog = true;
                            }
                            else
                            {
                                object value = subKey.GetValue(registryKey, null);
                                if(value != null)
                                {
                                    // Any non-zero stored number reads as seen, and 0 reads as not
                                    // seen.
                                    seenDialog = Convert.ToBoolean(value);
                                }
                                else
                                {
                                    // Creates the flag so it exists explicitly as unseen; this
                                    // call still returns false.
                                    subKey.SetValue(registryKey, 0, RegistryValueKind.DWord);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("HasSeenKirosAvailableDialog() - Exception : " + ex.Message);
                GarlanixTracer.TraceException(ex);
            }

            return seenDialog;
        }
    }
}
