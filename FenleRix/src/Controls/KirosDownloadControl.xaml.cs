/*
 * Shows a download link for the Kiros offer when the device in its DataContext is supported by the
 * current campaign, and handles clicks on that link and on an info icon. KirosNotificationHelper
 * supplies the campaign name and device support. The campaign, BETA or RELEASE, decides whether
 * the link opens a region-specific web page or posts a download request, and which modal the icon
 * opens. The icon handler reaches the main window through _deviceBase, which is set whenever a
 * DeviceBase DataContext arrives.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FenleRix.Util;
using LanbeTro;

namespace FenleRix.Controls
{
    /// <summary>
    /// Interaction logic for KirosDownloadControl.xaml
    /// </summary>
    public partial class KirosDownloadControl : UserControl
    {
        /// <summary>
        /// Last DataContext that was a DeviceBase; the info-icon handler needs it set before it
        /// runs.
        /// </summary>
        private DeviceBase _deviceBase;
        private KirosNotificationHelper _kirosNotificationHelper;

        public KirosDownloadControl()
        {
            InitializeComponent();
            this.DataContextChanged += KirosDownloadControl_DataContextChanged;
        }

        private void KirosDownloadControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a DeviceBase leaves the visibility and _deviceBase as they
            // were.
            var dataContext = this.DataContext as DeviceBase;
            if(dataContext != null)
            {
                _deviceBase = dataContext;

                // The link shows only while a campaign is on for this device; its dialog opens by
                // itself the first time the device is shown during that campaign.
                KirosNotificationHelper helper = KirosNotificationHelper.Instance;
                bool isOffered = helper.ReadKirosConfigData() && helper.IsDeviceSupportedByKiros(_deviceBase.DeviceId);
                Visibility = isOffered ? Visibility.Visible : Visibility.Collapsed;
                if (isOffered && !KirosNotificationHelper.HasSeenKirosAvailableDialog(_deviceBase.DeviceId, helper.CurrentCampaignName()))
                {
                    // The dialog is recorded as seen for this device and campaign before it opens,
                    // so later DataContext changes do not show it again.
                    KirosNotificationHelper.HasSeenKirosAvailableDialog(_deviceBase.DeviceId, helper.CurrentCampaignName(), true);
                    // Called directly with null event args, which the handler never reads.
                    InfoIconControl_MouseDown(this, null);
                }
            }
        }

        void KirosDownloadLinkTextBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string campaignName = KirosNotificationHelper.Instance.CurrentCampaignName();
            if (campaignName == KirosAvailableCampaignName.BETA)
            {
                // The URL comes from resources, with a separate entry for the Japan region; a
                // missing resource means nothing opens.
                string buttonKey = RegionHelper.IsJapanRegion() ? "Kiros:PublicBetaLearnMoreLink_Jp" : "Kiros:PublicBetaLearnMoreLink_All";
                string url = this.TryFindResource(buttonKey) as string;
                if (url != null)
                {
                    System.Diagnostics.Process.Start(url);
                }
            }
            else if (campaignName == KirosAvailableCampaignName.RELEASE)
            {
                // For the release campaign the download request goes through PostToMgr instead of
                // a web page; any other campaign name does nothing.
                PostToMgr.SendOptionsPlusDownloadRequest();
            }
        }

        private void InfoIconControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _kirosNotificationHelper = KirosNotificationHelper.Instance;
            string campaignName = _kirosNotificationHelper.CurrentCampaignName();
            // Each campaign takes its body and title strings from the main window's resources; a
            // campaign other than BETA or RELEASE opens no modal.
            if (campaignName == KirosAvailableCampaignName.BETA)
            {
                //open a modal
                _deviceBase.CoreWindow.Actual.ShowModal(ModalTypes.KirosAvailable, _deviceBase.CoreWindow.Actual.TryFindResource("Kiros:PublicBetaBody") as string, _deviceBase.CoreWindow.Actual.TryFindResource("Kiros:PublicBetaTitle") as string);
            }
            if (campaignName == KirosAvailableCampaignName.RELEASE)
            {
                //open a modal
                _deviceBase.CoreWindow.Actual.ShowModal(ModalTypes.KirosReleaseAvailable, _deviceBase.CoreWindow.Actual.TryFindResource("KirosRelease:Body") as string, _deviceBase.CoreWindow.Actual.TryFindResource("KirosRelease:Title") as string);
            }
        }

    }
}
