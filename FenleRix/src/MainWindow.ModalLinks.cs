/*
 * Handles clicks on links in a modal by choosing a web address and opening it through
 * Process.Start. The learn-more handler picks the address from the current notification campaign.
 * In the beta campaign it reads a region-specific string resource. In the release campaign it
 * looks up a per-link address from configuration, keyed by the clicked Run's name, the culture
 * code and the loaded device's ID, and falls back to fixed support pages. The pending-features
 * handler always opens one fixed page.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Security;
using System.Diagnostics;
using FenleRix.Controls;
using LanbeTro;
using LanbeTro.Helpers;
using Emoji.Wpf;
using FenleRix.Util;
using FenleRix.Controls.Login;
using GarlanixAnalytics;
using FenleRix.Controls.BackupRestore;
using FenleRix.Controls.Onboarding;
using System.Net.NetworkInformation;

namespace FenleRix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, Util.ICoreUI, INotifyPropertyChanged
    {
		

		/// <summary>
		/// Its DeviceId keys the configured link lookup, so it must be set before a
		/// release-campaign link is clicked.
		/// </summary>
		public Util.IDeviceUI LoadedDevice { get; set; }

        private void ModalLinkLearnMore_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string url = string.Empty;
            bool isJapanRegion = RegionHelper.IsJapanRegion();
            CultureObject cultureObject = CultureHelper.Instance.CultureObject;

            // A campaign other than beta or release leaves url empty, so the final check opens
            // nothing.
            string campaignName = KirosNotificationHelper.Instance.CurrentCampaignName();
            if(campaignName == KirosAvailableCampaignName.BETA)
            {
                string resourceName = isJapanRegion
                      ? "Kiros:PublicBetaLearnMoreLink_Jp"
                      : "Kiros:PublicBetaLearnMoreLink_All";
                // TryFindResource gives null for a missing key, and the as-cast gives null for a
                // non-string resource; the final empty check then skips the launch.
                url = TryFindResource(resourceName) as string ;
            }
            else if (campaignName == KirosAvailableCampaignName.RELEASE)
            {
                // The Run's Name (Link1 to Link5) selects the configuration key; any other sender
                // or name leaves url empty at this point.
                Run run = sender as Run;
                if (run != null)
                {
                    switch (run.Name)
                    {
                        case "Link1":
                            url = ConfigDialogHelper.GetString("Link1", cultureObject.FullNameCode, LoadedDevice.DeviceId);
                            break;

                        case "Link2":
                            url = ConfigDialogHelper.GetString("Link2", cultureObject.FullNameCode, LoadedDevice.DeviceId);
                            break;

                        case "Link3":
                            url = ConfigDialogHelper.GetString("Link3", cultureObject.FullNameCode, LoadedDevice.DeviceId);
                            break;

                        case "Link4":
                            url = ConfigDialogHelper.GetString("Link4", cultureObject.FullNameCode, LoadedDevice.DeviceId);
                            break;

                        case "Link5":
                            url = ConfigDialogHelper.GetString("Link5", cultureObject.FullNameCode, LoadedDevice.DeviceId);
                            break;
                    }
                }
                // Only Link1 and Link2 have hard-coded fallbacks when configuration returns
                // nothing.
                if (string.IsNullOrEmpty(url) && run != null && !string.IsNullOrEmpty(run.Name))
                {
                    if (run.Name == "Link1")
                    {
                        url = "https://www.vendor.example/products/lighting.html";
                    }
                    if (run.Name == "Link2")
                    {
                        url = "https://support.vendor.example/hc/articles/14609412228119";
                    }
                }
                if (!url.StartsWith("http://") && !url.StartsWith("https://")) {
                  url = "https://support.vendor.example/hc/articles/14609412228119";
                }
            }

            if (!string.IsNullOrEmpty(url)) {
                Process.Start(url);
            }
        }

        /// <summary>
        /// Ignores the sender and opens one fixed support article.
        /// </summary>
        private void ModalLinkPendingFeatures_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://support.vendor.example/hc/articles/1500012459082");
        }
    }
}
