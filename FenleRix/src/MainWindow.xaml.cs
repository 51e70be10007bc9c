/*
 * Keeps the window's per-device UI state in SharedDeviceStatusCollection in step with the
 * connection entries in CoreDeviceStatusCollection and the receivers in
 * CoreReceiverStatusCollection. It turns battery and connectivity events into brush and tooltip
 * resources looked up by key, and hands finished model and video loads to each device's
 * DeviceInstance. DPI shift and precision mode choices are stored as colon-separated strings under
 * per-user registry keys. When the change comes from the user, they are also reported to the
 * manager through PostToMgr. The add/remove device panel runs as a chain of storyboards: expand
 * the window, open the modal and lock a Unifying receiver, then on close release the lock, animate
 * out and re-enable input. The other handlers cover window chrome such as dragging, minimizing,
 * closing, the drop shadow and closing on system suspend.
 */
using GarlanixAnalytics;
using FenleRix.IPC;
using FenleRix.IPC.Message;
using FenleRix.IPC.Types;
using FenleRix.Models;
using FenleRix.Models.Device.Features;
using FenleRix.Models.Device.VideoInfo;
using FenleRix.Util;
using LanbeTro;
using LanbeTro.Helpers;
using LanbeTro.Models;
using Calbelia;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace FenleRix
{
    /// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, ICoreUI, INotifyPropertyChanged
    {
        #region ICoreUI
        /// <summary>
        /// Reloads the image of every shared entry with this device ID, with no break after the
        /// first match, when its stored extended ID differs or its instance reports no image
        /// loaded. Example: ExtendedId 0 and extId 5 triggers a reload, and so does an unchanged
        /// extId whose image never loaded.
        /// </summary>
        public void SmartUpdateDeviceImage(uint devId, uint extId = 0)
        {
            foreach (SharedDeviceStatus shared in SharedDeviceStatusCollection)
            {
                if (devId == shared.DeviceId && (shared.ExtendedId != extId || (shared.DeviceInstance != null && !shared.DeviceInstance.isDeviceImageLoaded)))
                {
                    GarlanixTracer.TraceInformation(string.Format("Device {0:X} extended ID missmatch, we need to update it. Old={1}, New={2}", devId, shared.ExtendedId, extId));
                    // The new extended ID is stored before DeviceImageChanged runs. The images are
                    // copied only after that call, so they reflect the instance state that follows
                    // it.
                    shared.ExtendedId = extId;
                    if (shared.DeviceInstance != null)
                    {
                        shared.DeviceInstance.DeviceImageChanged(new DeviceImageChangedEventArgs(devId, extId));
                        shared.DeviceImage = shared.DeviceInstance.DeviceImage;
                        shared.DeviceSmallImage = shared.DeviceInstance.DeviceSmallImage;
                    }
                }
            }
        }

        /// <summary>
        /// Merges every core entry for one device into a single connection state and pushes it,
        /// with the derived brush, tooltip and battery visibility, onto the first matching shared
        /// entry.
        /// </summary>
        private void SmartUpdateConnectionStatus(uint devId, uint extId)
        {
            ConnectionType connectionType = ConnectionType.Unknown;
            // These defaults apply when no core entry matches. Unknown type with Unifying pairing
            // then gives Visible at the visibility check, because only Unknown with a non-Unifying
            // pairing collapses the battery icon.
            PairingMethodType pairingType = PairingMethodType.Unifying;
            bool isConnected = false;
            int isAvailableCoreDevCount = 0;

            foreach (UniqueDeviceStatus unique in CoreDeviceStatusCollection)
            {
                if (unique.DeviceId == devId)
                {
                    if (unique.IsAvailable && unique.ConnectivityStatus)
                    {
                        // We have one connected device
                        isConnected = true;
                    }

                    // While the recorded type is still Unknown, each matching entry overwrites it.
                    // Once a known type is held, only an available and connected entry replaces
                    // it, and the last such entry wins. Example: entries (BLE, disconnected) then
                    // (Unifying, connected) yield Unifying.
                    if ((unique.IsAvailable && unique.ConnectivityStatus) || ConnectionType.Unknown == connectionType)
                    {
                        connectionType = unique.ConnectivityType;
                        pairingType = unique.PairingType;
                    }
                    isAvailableCoreDevCount++;
                }
            }
            // One built event carries the merged result, so the same brush and tooltip helpers
            // used for device events serve here and DeviceInstance.ConnectivityChanged sees the
            // same values.
            ConnectivityStatusChangedEventArgs e = new ConnectivityStatusChangedEventArgs(null, isConnected, devId, extId, 0, connectionType, pairingType, false);
            Visibility visibility = (ConnectionType.Unknown == connectionType && PairingMethodType.Unifying != pairingType) ? Visibility.Collapsed : Visibility.Visible;
            Brush brush = GetConnectivityIconBrush(e);
            string toolTips = GetConnectivityIconTooltip(e);

            // Only the first shared entry with this ID is updated, because of the break below.
            foreach (SharedDeviceStatus shared in SharedDeviceStatusCollection)
            {
                if (e.DeviceId == shared.DeviceId)
                {
                    shared.IsConnected = e.Status;
                    shared.BatteryStatusVisibility = visibility;
                    shared.ConnectivityStatusBrush = brush;
                    shared.ConnectivityStatusTooltipString = toolTips;
                    if (shared.DeviceInstance != null)
                    {
                        shared.DeviceInstance.ConnectivityChanged(e);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same selection rule as SmartUpdateConnectionStatus without touching any UI
        /// state. It returns Unknown when no core entry has this ID.
        /// </summary>
        public ConnectionType GetDeviceCurrentConnectionTypeById(uint devId)
        {
            ConnectionType connectionType = ConnectionType.Unknown;
            foreach (UniqueDeviceStatus unique in CoreDeviceStatusCollection)
            {
                if (unique.DeviceId == devId)
                {
                    if ((unique.IsAvailable && unique.ConnectivityStatus) || ConnectionType.Unknown == connectionType)
                    {
                        connectionType = unique.ConnectivityType;
                    }
                }
            }
            return connectionType;
        }

        /// <summary>
        /// Only the first matching core entry decides. An unknown device ID falls through to
        /// Visible.
        /// </summary>
        public Visibility GetBatteryIconVisibility(uint devId)
        {
            foreach (UniqueDeviceStatus unique in CoreDeviceStatusCollection)
            {
                if (unique.DeviceId == devId)
                {
                    return (ConnectionType.Unknown == unique.ConnectivityType) ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            return Visibility.Visible;
        }

        /// <summary>
        /// Reads the brush cached on the shared entry and returns null when the ID is not in the
        /// collection.
        /// </summary>
        public Brush GetBatteryIconBrush(uint devId)
        {
            foreach (SharedDeviceStatus shared in SharedDeviceStatusCollection)
            {
                if (shared.DeviceId == devId)
                {
                    return shared.BatteryStatusBrush;
                }
            }
            return null;
        }

        // Convert battery status event to UI status color
        private Brush GetBatteryIconBrush(BatteryStatusChangedEventArgs e)
        {
            string brushKey = string.Empty;
            switch (e.Status)
            {
                case BatteryStatus.Discharging:
                    if (4 == e.NumberofLevels)
                    {
                        brushKey = e.ChargeLevel > 80 ? "Battery_Full" :
                                   e.ChargeLevel > 30 ? "Battery_Good" :
                                   e.ChargeLevel > 10 ? "Battery_Low" : "Battery_Empty";
                    }
                    else if (2 == e.NumberofLevels)
                    {
                        brushKey = e.ChargeLevel > 10 ? "Battery_Good" : "Battery_Empty";
                    }
                    break;
                case BatteryStatus.Recharging:
                case BatteryStatus.Charge:
                case BatteryStatus.RechargingBelowOptimalSpeed:
                    brushKey = "Battery_Charging";
                    break;
                // A completed charge shows the same charging brush; only the tooltip tells it
                // apart as BatteryComplete.
                case BatteryStatus.ChargeComplete:
                    brushKey = "Battery_Charging";
                    break;
                case BatteryStatus.InvalidBatteryType:
                case BatteryStatus.ThermalError:
                case BatteryStatus.OtherChargingError:
                case BatteryStatus.Invalid:
                    brushKey = "Battery_Error";
                    break;
                default:
                    // BatteryStatus.Unknown is covered in default
                    brushKey = "Battery_Unknown";
                    break;
            }
            return TryFindResource(brushKey) as Brush;
        }

        private Brush GetUnifiedBatteryIconBrush(BatteryStatusChangedEventArgs e)
        {
            string brushKey = string.Empty;
            // ChargeLevel is cast straight to the BatteryLevel enum, so here it holds a level code
            // rather than a percentage compared against thresholds.
            BatteryLevel batteryLevel = (BatteryLevel)e.ChargeLevel;
            switch (e.chargingStatus)
            {
                case ChargingStatus.Discharging:
                    // With zero levels while discharging, no key is set, and the blank-key check
                    // below turns that into Battery_Unknown. Any level value outside Full, Good,
                    // Low and Critical maps to Battery_Empty.
                    if (e.NumberofLevels != 0)
                    {
                        if (batteryLevel == BatteryLevel.Full)
                        {
                            brushKey = "Battery_Full";
                        }
                        else if (batteryLevel == BatteryLevel.Good)
                        {
                            brushKey = "Battery_Good";
                        }
                        else if (batteryLevel == BatteryLevel.Low)
                        {
                            brushKey = "Battery_Low";
                        }
                        else if (batteryLevel == BatteryLevel.Critical)
                        {
                            brushKey = "Battery_Empty";
                        }
                        else
                        {
                            brushKey = "Battery_Empty";
                        }
                    }
                    break;
                case ChargingStatus.Charging:
                case ChargingStatus.ChargingSlowRate:
                case ChargingStatus.WirelessCharging:
                    brushKey = "Battery_Charging";
                    break;
                case ChargingStatus.ChargeComplete:
                    brushKey = "Battery_Charging";
                    break;
                case ChargingStatus.ChargeError:
                    brushKey = "Battery_Error";
                    break;
                default:
                    // BatteryStatus.Unknown is covered in default
                    brushKey = "Battery_Unknown";
                    break;
            }
            // This catches the cases that leave the key blank, so the lookup always uses a named
            // battery brush.
            if (string.IsNullOrWhiteSpace(brushKey))
            {
                brushKey = "Battery_Unknown";
            }

            return TryFindResource(brushKey) as Brush;
        }

        /// <summary>
        /// Returns the tooltip cached on the first shared entry with this ID, or null when none
        /// exists.
        /// </summary>
        public string GetBatteryIconTooltip(uint devId)
        {
            foreach (SharedDeviceStatus shared in SharedDeviceStatusCollection)
            {
                if (shared.DeviceId == devId)
                {
                    return shared.BatteryStatusTooltipString;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same mapping as the brush, except the two-level cut here is 5 and not 10. For
        /// example, a level of 8 with 2 levels gives Tooltip:BatteryGood. ChargeComplete gets its
        /// own BatteryComplete text.
        /// </summary>
        private string GetBatteryIconTooltip(BatteryStatusChangedEventArgs e)
        {
            string toolTipKey = string.Empty;
            switch (e.Status)
            {
                case BatteryStatus.Discharging:
                    if (4 == e.NumberofLevels)
                    {
                        toolTipKey = e.ChargeLevel > 80 ? "Tooltip:BatteryFull" :
                                     e.ChargeLevel > 30 ? "Tooltip:BatteryGood" :
                                     e.ChargeLevel > 10 ? "Tooltip:BatteryLow" : "Tooltip:BatteryCritical";
                    }
                    else if (2 == e.NumberofLevels)
                    {
                        toolTipKey = e.ChargeLevel > 5 ? "Tooltip:BatteryGood" : "Tooltip:BatteryCritical";
                    }
                    break;
                case BatteryStatus.Recharging:
                case BatteryStatus.Charge:
                case BatteryStatus.RechargingBelowOptimalSpeed:
                    toolTipKey = "Tooltip:BatteryCharging";
                    break;
                case BatteryStatus.ChargeComplete:
                    toolTipKey = "Tooltip:BatteryComplete";
                    break;
                case BatteryStatus.InvalidBatteryType:
                case BatteryStatus.ThermalError:
                case BatteryStatus.OtherChargingError:
                case BatteryStatus.Invalid:
                    toolTipKey = "Tooltip:BatteryError";
                    break;
                default:
                    // BatteryStatus.Unknown is covered in default
                    toolTipKey = "Tooltip:BatteryUnknown";
                    break;
            }
            // The "as string" cast yields null when the resource is missing or is not a string.
            return TryFindResource(toolTipKey) as string;
        }

        /// <summary>
        /// Mirrors GetUnifiedBatteryIconBrush: it uses the enum level code, treats unrecognised
        /// levels as Critical, and falls back to BatteryUnknown when zero levels leave the key
        /// blank.
        /// </summary>
        private string GetUnifiedBatteryIconTooltip(BatteryStatusChangedEventArgs e)
        {
            string toolTipKey = string.Empty;
            BatteryLevel batteryLevel = (BatteryLevel)e.ChargeLevel;
            switch (e.chargingStatus)
            {
                case ChargingStatus.Discharging:
                    if (e.NumberofLevels != 0)
                    {
                        if (batteryLevel == BatteryLevel.Full)
                        {
                            toolTipKey = "Tooltip:BatteryFull";
                        }
                        else if (batteryLevel == BatteryLevel.Good)
                        {
                            toolTipKey = "Tooltip:BatteryGood";
                        }
                        else if (batteryLevel == BatteryLevel.Low)
                        {
                            toolTipKey = "Tooltip:BatteryLow";
                        }
                        else if (batteryLevel == BatteryLevel.Critical)
                        {
                            toolTipKey = "Tooltip:BatteryCritical";
                        }
                        else
                        {
                            toolTipKey = "Tooltip:BatteryCritical";
                        }
                    }
                    break;
                case ChargingStatus.Charging:
                case ChargingStatus.ChargingSlowRate:
                case ChargingStatus.WirelessCharging:
                    toolTipKey = "Tooltip:BatteryCharging";
                    break;
                case ChargingStatus.ChargeComplete:
                    toolTipKey = "Tooltip:BatteryComplete";
                    break;
                case ChargingStatus.ChargeError:
                    toolTipKey = "Tooltip:BatteryError";
                    break;
                default:
                    // BatteryStatus.Unknown is covered in default
                    toolTipKey = "Tooltip:BatteryUnknown";
                    break;
            }
            if (string.IsNullOrWhiteSpace(toolTipKey))
            {
                toolTipKey = "Tooltip:BatteryUnknown";
            }
            return TryFindResource(toolTipKey) as string;
        }

        /// <summary>
        /// Reports the cached IsConnected of the first shared entry with this ID and returns false
        /// for an unknown ID.
        /// </summary>
        public bool GetConnectivityStatus(uint devId)
        {
            foreach (SharedDeviceStatus shared in SharedDeviceStatusCollection)
            {
                if (shared.DeviceId == devId)
                {
                    return shared.IsConnected;
                }
            }
            return false;
        }

        public Brush GetConnectivityIconBrush(uint devId)
        {
            foreach (SharedDeviceStatus shared in SharedDeviceStatusCollection)
            {
                if (shared.DeviceId == devId)
                {
                    return shared.ConnectivityStatusBrush;
                }
            }
            return null;
        }

        /// <summary>
        /// The key is a prefix plus "IconConnectedBrush" or "IconDisconnectedBrush". Unifying with
        /// UnifyingReady pairing gives "Dagger", Unifying with BlePro gives "BlePro", BLE and
        /// BleOverHid give "Bluetooth", and any other type uses its enum name. Example: connected
        /// BLE gives "BluetoothIconConnectedBrush".
        /// </summary>
        public Brush GetConnectivityIconBrush(ConnectivityStatusChangedEventArgs e)
        {
            var brushKey = new StringBuilder();
            brushKey.Append((ConnectionType.Unifying == e.ConnectivityType && PairingMethodType.UnifyingReady == e.PairingType) ? "Dagger"
                                  : ((ConnectionType.Unifying == e.ConnectivityType && PairingMethodType.BlePro == e.PairingType) ? "BlePro"
                                        : ((ConnectionType.BLE == e.ConnectivityType || ConnectionType.BleOverHid == e.ConnectivityType) ? "Bluetooth" : e.ConnectivityType.ToString())));
            brushKey.Append(e.Status ? "IconConnectedBrush" : "IconDisconnectedBrush");
            GarlanixTracer.TraceInformation(String.Format("Set Connectivity Icon to {0} for device {1:x}", brushKey.ToString(), e.DeviceId));
            return TryFindResource(brushKey.ToString()) as Brush;
        }

        public string GetConnectivityIconTooltip(uint devId)
        {
            foreach (SharedDeviceStatus shared in SharedDeviceStatusCollection)
            {
                if (shared.DeviceId == devId)
                {
                    return shared.ConnectivityStatusTooltipString;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the connected flag matters; the type and pairing do not change the tooltip text.
        /// </summary>
        private string GetConnectivityIconTooltip(ConnectivityStatusChangedEventArgs e)
        {
            return TryFindResource(e.Status ? "Tooltip:Connected" : "Tooltip:NotConnected") as string;
        }

        /// <summary>
        /// Matches a finished model load to the first shared entry with this ID. A null model
        /// removes the entry. A model with a device copies the name and image data into the entry,
        /// and then the model is passed on to the instance.
        /// </summary>
        public void LoadDeviceModelCompleted(DeviceViewModel model, uint devId)
        {
            GarlanixTracer.TraceInformation("In LoadDeviceModelCompeted()");
                SharedDeviceStatus shared = null;
                foreach (SharedDeviceStatus s in SharedDeviceStatusCollection)
                {
                    if (s.DeviceId == devId)
                    {
                        shared = s;
                        break;
                    }
                }

                if (shared == null)
                {
                    return;
                }

                if (model == null)
                {
                    SharedDeviceStatusCollection.Remove(shared);
                    GarlanixTracer.TraceWarning(String.Format("[NoImageIssue] the model is null. Why is that? Device:{0:x}", devId));
                    return;
                }
                else 
                {
                    if (model.Device != null)
                    {
                        shared.DeviceName = model.Device.DeviceName;
                        // The image, brush and zoom factors come from DeviceInstance rather than
                        // from the model, so they reflect what the instance holds at this point,
                        // before SetDeviceModel runs.
                        shared.DeviceImage = shared.DeviceInstance.DeviceImage;
                        shared.DeviceImageBrush = shared.DeviceInstance.DeviceImageBrush;
                        shared.DeviceSmallImage = shared.DeviceInstance.DeviceSmallImage;
                        shared.ImageZoomFactorTwo = shared.DeviceInstance.ImageScaleTwo;
                        shared.ImageZoomFactorThree = shared.DeviceInstance.ImageScaleThree;
                        shared.ImageZoomFactorFour = shared.DeviceInstance.ImageScaleFour;
                        shared.ImageZoomFactorSeven = shared.DeviceInstance.ImageScaleSeven;
                    } else {
                        GarlanixTracer.TraceWarning(String.Format("[NoImageIssue] the model.device is null. Why is that? Device:{0:x}", devId));
                        SharedDeviceStatusCollection.Remove(shared);
                    }
                }
                shared.DeviceInstance.SetDeviceModel(model);
                // DeviceFullLoadComplete fires only when the instance reports its full load done
                // after receiving the model.
                if (shared.DeviceInstance.IsFullLoadComplete)
                {
                    DeviceFullLoadComplete(devId);
                }
        }

        /// <summary>
        /// Hands the video info to the first shared entry with this ID. If that entry has no
        /// instance, the info is dropped.
        /// </summary>
        public void LoadVideoCompleted(VideoInfo vInfo, uint devId)
        {
                foreach (SharedDeviceStatus shared in SharedDeviceStatusCollection)
                {
                    if (shared.DeviceId == devId)
                    {
                        if (shared.DeviceInstance != null)
                        {
                            shared.DeviceInstance.SetVideoInfo(vInfo);
                        }
                        break;
                    }
                }
        }

        /// <summary>
        /// Flips the local flag, sends the matching swap state, then asks the manager for the
        /// current state back.
        /// </summary>
        public void ToggleGlobalButtonSwapState()
        {
            IsGlobalButtonSwapEnabled = !IsGlobalButtonSwapEnabled;
            PostToMgr.SendSetGlobalButtonSwapState(IsGlobalButtonSwapEnabled ? GlobalButtonSwapState.Swapped : GlobalButtonSwapState.Original);
            PostToMgr.SendGetGlobalButtonSwapState();
        }

        /// <summary>
        /// Stores the active DPI channel in the registry, refreshes the DPI channels, and for user
        /// changes notifies the manager. Registry failures are logged and swallowed, so the refresh
        /// and notifications still run.
        /// </summary>
        public void SetActiveDpiChannel(string profileGuid, uint devId, uint extId, uint fetId, uint conId, string gesId, uint chnId, int val, bool fromUser, int isDuolink = 0)
        {
            GarlanixTracer.TraceInformation(String.Format("SetActiveDpiChannel() - Dev: {0}, GUID: {1}, Feat: {2:x}, Ctrl: {3:x}, Gest: {4}, Chn: {5}, Val: {6}, User: {7}, isDuolink: {8}",
                profileGuid, devId, fetId, conId, gesId, chnId, val, fromUser, isDuolink));
            try
            {
                RegistryKey key = Calbelia.RegistryUserKeys.GetRegistryKey(Calbelia.RegistryUserKeys.RegistryKeyId.DPIShift, true);
                if (key != null)
                {
                    // The value name is the device ID in hex, with "_" and the profile GUID
                    // appended when one is given. Example: devId 0x4082 with GUID "abc" gives
                    // "4082_abc".
                    string keyName = string.IsNullOrEmpty(profileGuid) ? String.Format("{0:x}", devId) : String.Format("{0:x}_{1}", devId, profileGuid);
                    if (chnId > 0)
                    {
                        // The feature and control IDs are hex, and the channel and value are
                        // decimal. Example: fetId 0x2201, conId 0x50, gesId "g", chnId 2, val
                        // 1600, isDuolink 0 gives "2201:50:g:2:1600:0".
                        key.SetValue(keyName, String.Format("{0:x}:{1:x}:{2}:{3}:{4}:{5}", fetId, conId, gesId, chnId, val, isDuolink), RegistryValueKind.String);
                    }
                    else
                    {
                        // With no channel, the control field is written as 0, the gesture is left
                        // empty and isDuolink is omitted. Example: fetId 0x2201, val 800 gives
                        // "2201:0::0:800".
                        key.SetValue(keyName, String.Format("{0:x}:0::{1}:{2}", fetId, chnId, val), RegistryValueKind.String);
                    }
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceWarning(String.Format("SetActiveDpiChannel() - DPI Shift Registry exception:" + ex.Message));
            }

            UpdateDpiChannels();

            if (fromUser)
            {
                // A settings change with control 0 is always sent first. The follow-up targets the
                // feature and control when there is no channel, and feature 0x1B04 with the
                // control when a channel is set.
                PostToMgr.SendFeatureSettingsChange(devId, (ushort)fetId, (ushort)0, profileGuid);
                if (chnId == 0)
                {
                    PostToMgr.SendFeatureSettingsChange(devId, (ushort)fetId, (ushort)conId, profileGuid);
                }
                else
                {
                    PostToMgr.SendFeatureSettingsChange(devId, (ushort)0x1B04, (ushort)conId, profileGuid);
                }
                PostToMgr.SendDpiShiftChanged(devId);
            }
        }
        /// <summary>
        /// Deletes the stored DPI entry for the device, or for the device and profile, using the
        /// same value name format as SetActiveDpiChannel.
        /// </summary>
        public void ClearDpiData(uint devId, AppProfileItem profile)
        {
            try
            {

                RegistryKey key = Calbelia.RegistryUserKeys.GetRegistryKey(Calbelia.RegistryUserKeys.RegistryKeyId.DPIShift, true);
                if (key == null)
                {
                    // Returning here also skips UpdateDpiChannels, which otherwise runs even after
                    // a logged exception.
                    return;
                }
                string keyName = profile != null && !string.IsNullOrEmpty(profile.UniqueId) ? String.Format("{0:x}_{1}", devId, profile.UniqueId) : String.Format("{0:x}", devId);
                // RegistryKey.DeleteValue(name) throws when the value does not exist; that lands
                // in the catch below and is only logged.
                key.DeleteValue(keyName);
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceWarning(String.Format("ClearDpiData() - DPI Shift Registry exception:" + ex.Message));
            }

            UpdateDpiChannels();
        }

        /// <summary>
        /// Same registry layout as SetActiveDpiChannel, but under the PrecisionMode key and without
        /// the isDuolink field. It does not call UpdateDpiChannels, and its settings-change
        /// messages carry no profile GUID.
        /// </summary>
        public void SetActivePrecisionMode(string profileGuid, uint devId, uint extId, uint fetId, uint conId, string gesId, uint chnId, int val, bool fromUser)
        {
            GarlanixTracer.TraceInformation(String.Format("SetActivePrecisionMode() - Dev: {0}, GUID: {1}, Feat: {2:x}, Ctrl: {3:x}, Gest: {4}, Chn: {5}, Val: {6}, User: {7}",
                profileGuid, devId, fetId, conId, gesId, chnId, val, fromUser));
            try
            {
                RegistryKey key = Calbelia.RegistryUserKeys.GetRegistryKey(Calbelia.RegistryUserKeys.RegistryKeyId.PrecisionMode, true);
                if (key != null)
                {
                    string keyName = (string.IsNullOrEmpty(profileGuid)) ? String.Format("{0:x}", devId) : String.Format("{0:x}_{1}", devId, profileGuid);
                    if (chnId > 0)
                    {
                        key.SetValue(keyName, String.Format("{0:x}:{1:x}:{2}:{3}:{4}", fetId, conId, gesId, chnId, val), RegistryValueKind.String);
                    }
                    else
                    {
                        key.SetValue(keyName, String.Format("{0:x}:0::{1}:{2}", fetId, chnId, val), RegistryValueKind.String);
                    }
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceWarning(String.Format("SetActivePrecisionMode() - Precision Mode Registry exception:" + ex.Message));
            }
            if (fromUser)
            {
                PostToMgr.SendFeatureSettingsChange(devId, (ushort)fetId, (ushort)0);
                if (chnId == 0)
                {
                    PostToMgr.SendFeatureSettingsChange(devId, (ushort)fetId, (ushort)conId);
                }
                else
                {
                    PostToMgr.SendFeatureSettingsChange(devId, (ushort)0x1B04, (ushort)conId);
                }
                // The DPI shift notification is sent for precision mode changes as well.
                PostToMgr.SendDpiShiftChanged(devId);
            }
        }

        public void OpenGenericHelpPage(string filename)
        {
            // A blank result sends no analytics event. Only the text after the last backslash is
            // logged; for example, a result of "C:\help\page.html" is logged as "file:page.html".
            string helpUrl = FileHelper.OpenGenericHelpPage(filename);
            if (!string.IsNullOrWhiteSpace(helpUrl))
            {
                UIToAnalytics.AddEvent("external_web_link_opened", "file:" + helpUrl.Split('\\').Last(), "", "", LoadedDevice.DeviceId.ToString("x"), "", new ExtIDDeviceExtraInfo(LoadedDevice.ExtendedId));
            }
        }

        /// <summary>
        /// Nothing happens when the FlowHelpPage resource is missing or is not a string. The
        /// analytics event records the base URL with the tag as a separate field, and then the tag
        /// is appended as "#tag" before the page is opened.
        /// </summary>
        public static void OpenFlowHelpPage(string filename, uint deviceId, uint extId, string helpTag = null)
        {
            if (Application.Current.TryFindResource("FlowHelpPage") is string url)
            {
                if (helpTag != null)
                {
                    UIToAnalytics.AddEvent("external_web_link_opened", url, helpTag, "", deviceId.ToString("x"), "", new ExtIDDeviceExtraInfo(extId));
                    url = url + "#" + helpTag;
                }
                else
                {
                    UIToAnalytics.AddEvent("external_web_link_opened", url, "", "", deviceId.ToString("x"), "", new ExtIDDeviceExtraInfo(extId));
                }
                System.Diagnostics.Process.Start(url);
            }
        }
        #endregion

        #region Handlers
        /// <summary>
        /// The first click animates the window open and only shows the modal once that animation
        /// completes. Later clicks open the modal straight away.
        /// </summary>
        public void AddRemoveDevice_Click(object sender, RoutedEventArgs e)
        {
            if (LoadedDevice != null)
            {
                UIToAnalytics.AddEvent("ui", "button_click", "add_devices", AnalyticsStrings.GetUDID(LoadedDevice.DeviceId), LoadedDevice.DeviceId.ToString("x"));
            }
            if (!_isWindowExpanded)
            {
                Storyboard beginStoryboard = PresentationGrid.TryFindResource("ExpandStoryboard") as Storyboard;

                if (null != beginStoryboard)
                {
                    // Cloning gives a modifiable copy whose first child can be retargeted to
                    // PresentationGrid and whose Completed handler can be detached afterwards.
                    _cloneStoryboard = beginStoryboard.Clone();
                    Storyboard.SetTarget(_cloneStoryboard.Children[0], PresentationGrid);

                    _cloneStoryboard.Completed += AddDevice_Expand_Completed;
                    _cloneStoryboard.Begin();
                    _isWindowExpanded = true;
                }
                else
                {
                    // Without the storyboard, the height is set but _isWindowExpanded stays false
                    // and no modal opens, so the next click takes this branch again.
                    PresentationGrid.Height = 680;
                }
            }
            else
            {
                ShowAddRemoveDeviceModal();
            }
        }

        /// <summary>
        /// Detaches the handler and removes the clone so its animated Height no longer overrides
        /// the local value. The height is then set to 680 explicitly to keep the expanded size.
        /// </summary>
        private void AddDevice_Expand_Completed(object sender, EventArgs e)
        {
            _cloneStoryboard.Completed -= AddDevice_Expand_Completed;
            _cloneStoryboard.Remove();
            _cloneStoryboard = null;
            PresentationGrid.Height = 680;

            ShowAddRemoveDeviceModal();
        }

        public void ShowAddRemoveDeviceModal()
        {
            // The flag is cleared only when the close animation completes, so clicks during the
            // out-animation are ignored as well.
            if (_isAddDeviceOpen)
            {
                return;
            }
            UIToAnalytics.AddEvent("ui", "modal", "add_devices", "", "open");
            _isAddDeviceOpen = true;

            // Disable all the mouse input for the rest of the window
            DisableAreas();
            if (LoadedDevice != null)
            {
                LoadedDevice.DisableAreas();
            }

            // While the panel is open the first available Unifying receiver is held open for
            // pairing; AddDeviceClose_Click closes the lock recorded here.
            ReceiverStatus unifyingReceiver = CoreReceiverStatusCollection.FirstOrDefault(r => ConnectionType.Unifying == r.ConnectivityType && r.IsAvailable);
            // At most one lock is held at a time. If no Unifying receiver is available, the panel
            // opens without a lock.
            if (_openedLock == null && unifyingReceiver != null)
            {
                _openedLock = unifyingReceiver.UniqueId;
                PostToMgr.SendReceiverOpenLock(_openedLock);
            }

            // Begin animation
            AddRemoveDeviceShade.Visibility = Visibility.Visible;
            AddRemoveDeviceLayer.Visibility = Visibility.Visible;
            Storyboard sb = AddRemoveDeviceGrid.TryFindResource("AddRemoveTransitionInStoryboard") as Storyboard;
            if (null != sb)
            {
                sb.Begin();
            }
        }

        /// <summary>
        /// Counts the available Unifying receivers and also updates IsUnifyingAvailable as a side
        /// effect.
        /// </summary>
        private int GetUnifyingReceiverCount()
        {
            int receiverCount = 0;
            foreach (var item in CoreReceiverStatusCollection)
            {
                if ((ConnectionType.Unifying == item.ConnectivityType) && item.IsAvailable)
                {
                    receiverCount++;
                }
            }
            IsUnifyingAvailable = receiverCount > 0;
            return receiverCount;
        }

        /// <summary>
        /// Releases the receiver lock at once. Hiding the panel and re-enabling input wait for the
        /// out-storyboard's completion handler.
        /// </summary>
        private void AddDeviceClose_Click(object sender, RoutedEventArgs e)
        {
            if (_openedLock != null)
            {
                PostToMgr.SendReceiverCloseLock(_openedLock);
                _openedLock = null;
            }

            Storyboard sb = AddRemoveDeviceGrid.TryFindResource("AddRemoveTransitionOutStoryboard") as Storyboard;
            if (null != sb)
            {
                sb.Begin();
            }
        }

        /// <summary>
        /// Undoes ShowAddRemoveDeviceModal in reverse order: it hides the layers, re-enables the
        /// device and window input, and clears the open flag. It then decides whether to leave the
        /// device detail view.
        /// </summary>
        private void AddRemoveDeviceTransitionOut_Completed(object sender, EventArgs e)
        {
            UIToAnalytics.AddEvent("ui", "modal", "add_devices", "", "close");
            AddRemoveDeviceShade.Visibility = Visibility.Hidden;
            AddRemoveDeviceLayer.Visibility = Visibility.Hidden;

            if (LoadedDevice != null)
            {
                LoadedDevice.EnableAreas();
            }
            EnableAreas();
            _isAddDeviceOpen = false;

            if (DeviceDetailLayer.Visibility == Visibility.Visible &&
                    SharedDeviceStatusCollection.Count > 1 &&
                    DisplayDeviceStatusCollection.Count < 2 &&
                    RegistryHelper.IsKirosInstalled() ) // Because plan C devices cant pair to core, we have to check GG
            {
                // The detail view is cleared and told it was removed before LoadedDevice is
                // dropped, so the device view still gets its notification.
                DeviceDetailLayer.Children.Clear();
                if (LoadedDevice != null)
                {
                    LoadedDevice.RemovedFromView();
                }
                LoadedDevice = null;
                ShowDeviceListView(true, handleLockRequest: false);
            }
            else if (SharedDeviceStatusCollection.Count == 1 && DisplayDeviceStatusCollection.Count == 1 && DisplayDeviceStatusCollection[0].IsKirosOwned)
            {
                // we are going back to the device list page, but got not other connected devices.
                string cfgKirosWarning = TryFindResource("Modal:ConfigureKirosWarningText") as string;
                // The warning text comes from a resource, with the device's name replacing
                // "==DeviceName==".
                cfgKirosWarning = cfgKirosWarning.Replace("==DeviceName==", DisplayDeviceStatusCollection[0].DeviceName);
                ShowModal(ModalTypes.KirosWarning, cfgKirosWarning, null);
            }
        }

        /// <summary>
        /// Opens a fixed support page through the shell. A failure to start it is logged and
        /// ignored.
        /// </summary>
        private void boltInfoLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start("https://support.example/hc/articles/4404726795543");
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceWarning(string.Format("boltInfoLink_MouseDown exception: {0}", ex.Message));
            }
        }
        #endregion

        /// <summary>
        /// The drop shadow is shown only while the window is active and is hidden again on
        /// deactivation.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowGrid.Visibility = Visibility.Visible;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            DropShadowGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// DragMove needs the primary button held down, so it is called only while the button is
        /// pressed.
        /// </summary>
        private void BeginDrag(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void OnMinimize(object sender, RoutedEventArgs e)
        {
            // Just to be safe, stop any video
            if (LoadedDevice != null)
            {
                LoadedDevice.StopVideo();
            }

            // Continue minimization
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Maximizing is undone by forcing Normal, which raises StateChanged again. Video playback
        /// is refreshed whenever the window ends up Normal with a device loaded.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState.Maximized == WindowState)
            {
                WindowState = WindowState.Normal;
            }

            if (WindowState == WindowState.Normal && LoadedDevice != null)
            {
                LoadedDevice.UpdateVideoPlayback();
            }
        }

        /// <summary>
        /// Video is stopped before closing, as it is on minimize.
        /// </summary>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            if (LoadedDevice != null)
            {
                LoadedDevice.StopVideo();
            }
            Close();
        }

        /// <summary>
        /// Only a suspend closes the window; resume and other power mode changes are ignored.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                Close();
            }
        }
    }
}
