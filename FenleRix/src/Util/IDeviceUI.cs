/*
 * Contract that a device page implements so a host can drive it without knowing its concrete type.
 * It exposes device identity, images with their placement and scale, connection and battery status
 * as brushes and tooltips, and the app profile list. Its methods cover model and video setup,
 * showing and hiding, navigation, modals, keys, profiles and device notifications.
 */
using FenleRix.IPC.Types;
using FenleRix.Models;
using FenleRix.Controls;
using System.Collections.ObjectModel;
using FenleRix.Models.Device.VideoInfo;
using FenleRix.Util;
using System.Collections.Generic;
using LanbeTro.Models;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;


namespace FenleRix.Util
{
    /// <summary>
    /// provide a interface to support device UI's 
    /// reflected by PluginUI
    /// </summary>
    public interface IDeviceUI
    {
        uint DeviceId { get; }
        uint ExtendedId { get; }
        DeviceType DeviceType { get; }
        uint EasySwitchMaxNumHosts { get; }
        BitmapImage DeviceImage { get; }
        ImageBrush DeviceImageBrush { get; }
        BitmapImage DeviceSmallImage { get; }
        Point DeviceImagePoint { get; }
        Size DeviceImageSize { get; }
        /// <summary>
        /// These are four independent scale factors, and the interface fixes no relation between
        /// them, so each implementer supplies all four.
        /// </summary>
        double ImageScaleTwo { get; }
        double ImageScaleThree { get; }
        double ImageScaleFour { get; }
        double ImageScaleSeven { get; }
        Brush ConnectStatusBrush { get; }
        string ConnectStatusTooltip { get; }
        Visibility BatteryStatusVisibility { get; }
        Brush BatteryStatusBrush { get; }
        string BatteryStatusTooltip { get; }
        ObservableCollection<AppProfileItem> AppProfileCollection { get; }
        
        DeviceBase Actual { get; }
        DeviceViewModel DeviceModel { get; }
        ICoreUI CoreWindow { get; }
        bool IsFullLoadComplete { get; }
        /// <summary>
        /// This is the only property here with a setter, so code outside the implementer can change
        /// the image-loaded flag.
        /// </summary>
        bool isDeviceImageLoaded { get; set; }

        void SetDeviceModel(DeviceViewModel model);
        void SetVideoInfo(VideoInfo vInfo);
        void AddedToView(bool fromDeviceSelector);
        void NavigateToTab(int tabIndex);
        void RemovedFromView();

        void EnableAreas();
        void DisableAreas();
        void RestoreFlowDefaults();
        void RestoreDefaults();
        void ExternalKeyFeeder(int vkCode, bool shift, bool control, bool alt, bool win, bool ext);
        void StopVideo();
        void UpdateVideoPlayback();
        /// <summary>
        /// Unlike ExternalKeyFeeder, this returns a KeyEventArgs, so the implementer can hand the
        /// event or a replacement back to the caller.
        /// </summary>
        KeyEventArgs ExternalKeyDown(KeyEventArgs e);
        void TaskSelectKilled();
        /// <summary>
        /// The title is optional and defaults to an empty string; ReturnFromModal takes the same
        /// ModalTypes value plus the chosen ButtonTypes.
        /// </summary>
        void ShowModal(ModalTypes type, string message, string title = "");
        void ReturnFromModal(ModalTypes type, ButtonTypes button);
        void ManualUpdateStarted();
        void OptionChanged();
        void ShortcutKeyUpdated();
        void UpdateFnDeviceList(List<DeviceInfoSimple> devicList);
        /// <summary>
        /// A call that passes only the item sets updateAvailableProfiles to true and createItchy to
        /// false.
        /// </summary>
        void AppProfileAdd(ShortcutItem item, bool updateAvailableProfiles = true, bool createItchy = false);
        void EnableAppProfile();
        void SetAppProfileById(string profileId);
        void UpdateAvailableApps();
        void UpdateAppProfilesCollection();
        /// <summary>
        /// These use the WPF routed-event handler signature, so an implementation can be attached
        /// directly to a button's Click event.
        /// </summary>
        void YourDevicesButton_Click(object sender, RoutedEventArgs e);
        void AddRemoveDevice_Click(object sender, RoutedEventArgs e);
        void FadeAway();

        // subscribbed events from PluginUI
        void DeviceImageChanged(DeviceImageChangedEventArgs e);
        void ConnectivityChanged(ConnectivityStatusChangedEventArgs e);
        void BatteryChanged(BatteryStatusChangedEventArgs e);
        void FirmwareChanged(FirmwareVersionChangedEventArgs e);
        void DeviceArrived(DeviceArrivedEventArgs e);
        void DeviceDeparted(DeviceDepartedEventArgs e);
        void EnumerateDeviceBegin(EnumerateDeviceBeginEventArgs e);
        void EnumerateDeviceEnd(EnumerateDeviceEndEventArgs e);
        void SoftwareUpdates(SoftwareUpdateResultsEventArgs e);
        void PluginInstallationStateResults(PluginInstalationStateEventArgs e);
        /// <summary>
        /// Unlike the notification handlers above, these two return values to the caller.
        /// </summary>
        int GetWheelFixedMode();
        string GetProfileGuid();
    }
}
