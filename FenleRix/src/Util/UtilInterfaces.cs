/*
 * Declares the main UI surface that other code calls: window and model access, modal and
 * onboarding display, area enabling and device switching. Two narrower interfaces take custom
 * gesture updates and device host and Flow connection updates.
 */
using FenleRix.Models;

namespace FenleRix.Util
{
    public interface ICoreUI
    {
        MainWindow Actual { get; }
        CoreViewModel CoreModel { get; }
        bool IsEnumerating { get; }
        void LoadIchitaroShortcut();
        void ShowModal(ModalTypes type, string message, string title = "");
        /// <summary>
        /// A third string argument binds to the first overload's title, not to this parameter; pass
        /// a non-string or name the argument to reach parameter.
        /// </summary>
        void ShowModal(ModalTypes type, string message, object parameter, string title = "");
        void ShowDeviceListView();
        void ShowAddRemoveDeviceModal();
        void DisableAreas();
        void EnableAreas();
        bool MainWindow_ShowOnboarding(OnboardingTutorials tutorial, uint deviceId, uint extId, string path = null);
        void DeviceFullLoadComplete(uint devId);
        void HideDeviceView();
        void SwitchLoadedDevice(uint newDeviceId, int newTab = 0);
    }

    public interface ICustomGestureUpdates
    {
        void UpdateCustomGestureInfo(int gestureId, CustomGestureInfo info);
    }

    public interface IDeviceHostInfoUpdate
    {
        void DeviceConnectionFlowUpdate(uint deviceId, uint unitId, bool bIsActive);
        void DeviceHostInfoUpdate(uint deviceId, uint unitId, bool bIsActive);
        void DeviceHostFlowInfoUpdate(uint deviceId, uint unitId);
        void HostConnectionStatusUpdate(string flowId, uint host, bool status);
        void DeviceConnectionStatusUpdate(string flowId, bool status);
    }
}
