using Calbelia;
using FenleRix.Util;
using Microsoft.Win32;
using Xunit;

namespace FenleRix.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The new-software campaign is on only when its status is "active" and its name is one of
        /// the two known campaigns (each read under its own registry name).
        /// </summary>
        [Theory]
        [InlineData("active", "release", true)]
        [InlineData("active", "public beta", true)]
        [InlineData("inactive", "release", false)]
        [InlineData("active", "other", false)]
        public void KirosCampaignNeedsActiveStatusAndKnownName(string status, string campaign, bool expected)
        {
            string path = RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.KirosSettings);
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                {
                    key.SetValue("status", status);
                    key.SetValue("campaign", campaign);
                    key.SetValue("devices", "4_17_300");
                }

                Assert.Equal(expected, KirosNotificationHelper.Instance.ReadKirosConfigData());
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(path, false);
            }
        }
    }
}
