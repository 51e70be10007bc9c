using GarlanixEmoji;

using FenleRix.Controls;
using FenleRix.IPC.Message;
using FenleRix.IPC.Types.DFU;
using FenleRix.Models;
using FenleRix.Models.Common.Options;
using FenleRix.Util;

using GarlanixAnalytics;
using LanbeTro;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Pipes;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Security.Permissions;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Interop;

namespace FenleRix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, ICoreUI, INotifyPropertyChanged
    {
        #region Events
        /// <summary>
        /// Defines our event handler signature for the Software Update Results events, called
        /// by the UI Manager when an software update function has completed, passing results to the caller.
        /// </summary>
        /// <param name="sender">Object calling this event</param>
        /// <param name="e">Event arguments</param>

        /// <summary>
        /// Implements the custom event SoftwareUpdateResults
        /// </summary>
        public event SoftwareUpdateResultsEventHandler SoftwareUpdateResults
        {
            add { AddHandler(SoftwareUpdateResultsEvent, value); }
            remove { RemoveHandler(SoftwareUpdateResultsEvent, value); }
        }

        /// <summary>
        /// Raises the SoftwareUpdateResultsEvent routed event when called by UI Manager.
        /// </summary>
        /// <param name="devId">DeviceId Passed Along for Context</param>
        /// <param name="swId">SoftwareUpdateId Passed Along for Context</param>
        /// <param name="res">SoftwareUpdateResult passed Along for Context</param>
        public void RaiseSoftwareUpdateResultsEvent(
                            uint devId,
                            SoftwareUpdateId swId,
                            bool automaticCheck,
                            SoftwareUpdateResult res)
        {
            // The event is raised on this window itself, so handlers attached through the
            // SoftwareUpdateResults accessor receive it.
            SoftwareUpdateResultsEventArgs softwareUpdateResultsEventArgs =
                new SoftwareUpdateResultsEventArgs(
                        devId,
                        swId,
                        automaticCheck,
                        res);

            // Raise the event, which will bubble up through the element tree.
            RaiseEvent(softwareUpdateResultsEventArgs);
        }

        /// <summary>
        /// Defines our event handler signature for the Firmware Update Status events, called
        /// by the Firmware Updater when the device has advanced to a new step or entered
        /// into a new state
        /// </summary>
        /// <param name="sender">Object calling this event</param>
        /// <param name="e">Event arguments</param>

        /// <summary>
        /// Implements the custom event FirmwareUpdateStatus
        /// </summary>
        public event FirmwareUpdateStatusEventHandler FirmwareUpdateStatus
        {
            add { AddHandler(FirmwareUpdateStatusEvent, value); }
            remove { RemoveHandler(FirmwareUpdateStatusEvent, value); }
        }

        /// <summary>
        /// Raises the FirmwareUpdateStatusEvent routed event when called by UI Manager.
        /// </summary>
        /// <param name="devId">DeviceId Passed Along for Context</param>
        /// <param name="state">DFUState passed Along for Context</param>
        public void RaiseFirmwareUpdateStatusEvent(
                            uint devId,
                            DFUState state,
                            int max,
                            int cur)
        {
            // The max and cur counts are passed through unchanged. The handler keeps max only from
            // the first-packet state.
            FirmwareUpdateStatusEventArgs firmwareUpdateStatusEventArgs =
                new FirmwareUpdateStatusEventArgs(
                        devId,
                        state,
                        max,
                        cur);

            // Raise the event, which will bubble up through the element tree.
            RaiseEvent(firmwareUpdateStatusEventArgs);
        }

        /// <summary>
        /// Handles every firmware update status change. It updates the modal text, the progress bar
        /// and which buttons are visible. Any state change also counts as proof that the manager
        /// process is reachable.
        /// </summary>
        private void MainWindow_FirmwareUpdateStatus(object sender, FirmwareUpdateStatusEventArgs e)
        {
            // If this is the first IPC call we've received, we now know that IPC is available!
            if (!_isIpcAvailable)
            {
                // The first firmware or Bluetooth event received from the manager marks IPC as
                // available. Later calls skip this step.
                RespondToIpcAvailable();
            }

            // The first firmware event hides the loading spinner. The fade-out storyboard is used
            // when the resource exists; otherwise the layer is collapsed at once.
            if(SpinnerLayer.Visibility == Visibility.Visible)
            {
                Storyboard hideiSpinnerStoryboard = SpinnerLayer.TryFindResource("FadeOutStoryboard") as Storyboard;
                GarlanixTracer.TraceInformation("MainWindow_FirmwareUpdateStatus SpinnerLayer FadeOutStoryboard");
                if (null != hideiSpinnerStoryboard)
                {
                    hideiSpinnerStoryboard.Begin();
                }
                else
                {
                    SpinnerLayer.Visibility = Visibility.Collapsed;
                }
            }

            // A firmware event for device id 0x4041 looks up its name under device id 0x6B012.
            // Every other id is looked up as it came in. Only the name lookup below uses this
            // mapped id; _curDfuDeviceId keeps the raw id.
            uint otherDeviceId = 0x4041u == e.DeviceId ? 0x6B012u : e.DeviceId;

            // Only the welcome step records which device the current update belongs to. Later
            // states keep the id recorded here.
            if (DFUState.DFU_WELCOME_PAGE_STEP0 == e.State)
            {
                _curDfuDeviceId = e.DeviceId;
            }

            // Get the device product name from the device status collection
            SharedDeviceStatus deviceGet = null;
            foreach (var devStat in SharedDeviceStatusCollection)
            {
                if (devStat.DeviceId == otherDeviceId)
                {
                    deviceGet = devStat;
                    break;
                }
            }

            // The state is stored before the modal is opened and before the text lookup, because
            // both the resource key below and the switch read _curDfuState rather than e.State.
            _curDfuState = e.State;
            // The modal is opened on whichever event arrives first, not only on the welcome step,
            // so a status received mid-update still becomes visible.
            if (!IsDfuOpen)
            {
                ShowDfuModal();
            }
            // All three button groups are collapsed first, so each state in the switch below only
            // has to turn on the ones it wants. A state that sets nothing ends up with no buttons
            // shown.
            FirmwareContinueCancelButtons.Visibility = FirmwareContinueButton.Visibility = FirmwareCancelButton.Visibility = Visibility.Collapsed;

            GarlanixTracer.TraceInformation($"DFU Event - DevId {e.DeviceId:x} - State {e.State.ToString()} - MaxPkt {_dfuMaxPackets} - CurPkt {e.CurPacketCount}");

            // Define default update text based on current _curDfuState 
            const string stateStr = "DFUState:";
            // The resource key is "DFUState:" followed by the enum name. A state that has no
            // matching string resource falls back to the generic unknown text followed by the raw
            // state name, so a newly added enum value still shows something.
            FirmwareUpdateText = this.TryFindResource(stateStr + _curDfuState.ToString()) as string;
            if (FirmwareUpdateText == null)
            {
                FirmwareUpdateText = string.Format("{0} {1}", this.TryFindResource("DFUState:Unknown") as string, _curDfuState.ToString());
            }

            // Replace "==DeviceName==" with a real device name where needed in the firmware update text
            Regex rx = new Regex("==DeviceName==");
            // Every "==DeviceName==" token is replaced. When no matching device is found in
            // SharedDeviceStatusCollection, the generic device word from the resources is used
            // instead of a name.
            FirmwareUpdateText = rx.Replace(FirmwareUpdateText,
                (null == deviceGet) ? this.TryFindResource("StringFragments:Device") as string : deviceGet.DeviceName);

            // Change button visibility and updatetext based on state of DFU
            switch (_curDfuState)
            {
                case DFUState.DFU_WELCOME_PAGE_STEP0:
                    // This is the beginning of DFU - show only continue/cancel
                    FirmwareContinueCancelButtons.Visibility = Visibility.Visible;
                    break;

                case DFUState.DFU_PREREQ_IS_DEVICE_PAIRED_STEP1:
                case DFUState.DFU_PREREQ_IS_DEVICE_ACTIVE_STEP2:
                case DFUState.DFU_PREREQ_IS_DEVICE_BATTERY_OK_STEP3:
                case DFUState.DFU_PREREQ_FW_VERSION_CHECK_STEP3_PLUS:
                    // Prerequisite checks in progress - no buttons shown
                    break;

                case DFUState.DFU_PREREQ_IS_DEVICE_PAIRED_STEP1_WAITING:
                case DFUState.DFU_PREREQ_IS_DEVICE_ACTIVE_STEP2_WAITING:
                case DFUState.DFU_ENTER_DFU_MODE_STEP4_WAITING:
                    // Show cancel button while waiting
                    FirmwareCancelButton.Visibility = Visibility.Visible;
                    break;

                case DFUState.DFU_ENTER_DFU_MODE_STEP4:
                    // Device is rebooting - no buttons shown
                    break;

                case DFUState.DFU_SEND_FIRST_DFU_PACKET_STEP5:
                    // Have received number of DFU packets necessary in this transmission
                    _dfuMaxPackets = e.MaxPacketCount;
                    break;

                case DFUState.DFU_PACKET_STEP5_RESPONSE_WAITING:
                    // Show a progress bar - this happens after every packet is transmitted
                    FirmwareProgressBar.Visibility = Visibility.Visible;
                    // Progress is a percentage of packets sent against the count stored at the
                    // first-packet step. For example, 30 of 120 packets gives 25.0. If no positive
                    // maximum was recorded, a fixed 50.0 is shown so the division never runs with
                    // a zero divisor.
                    FirmwareUpdateProgress = _dfuMaxPackets > 0 ? ((double)e.CurPacketCount / (double)_dfuMaxPackets) * 100.0 : 50.0;
                    break;

                case DFUState.DFU_ABORT:
                case DFUState.DFU_SUCCESS:
                case DFUState.DFU_ABORT_INTERNAL_ERROR:
                case DFUState.DFU_ABORT_LOW_BATTERY_ERROR:
                case DFUState.DFU_ABORT_START_FAILED_ERROR:
                case DFUState.DFU_ABORT_FW_VERSION_UPTO_DATE:
                case DFUState.DFU_BLE_MODE_NOT_SUPPORTED:
                case DFUState.DFU_DONE:
                    // Show only close button, no cancel anymore, hide the progress bar if it is shown
                    FirmwareContinueButton.Visibility = Visibility.Visible;
                    // Terminal states hide the progress bar and leave only the continue button as
                    // the way to close.
                    if (FirmwareProgressBar.Visibility == Visibility.Visible)
                    {
                        FirmwareProgressBar.Visibility = Visibility.Collapsed;
                    }
                    break;

                // Any state not listed above falls through to here and shows only the cancel
                // button.
                default:
                    // Something happened - show cancel button
                    FirmwareCancelButton.Visibility = Visibility.Visible;
                    break;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Defines our event handler signature for the Button Swap State Event, called
        /// by the UI Manager when the button swap state has changed.
        /// </summary>
        /// <param name="sender">Object calling this event</param>
        /// <param name="e">Event arguments</param>

        /// <summary>
        /// Implements the custom event ButtonSwapState
        /// </summary>
        public event ButtonSwapStateEventHandler ButtonSwapState
        {
            add { AddHandler(ButtonSwapStateEvent, value); }
            remove { RemoveHandler(ButtonSwapStateEvent, value); }
        }

        /// <summary>
        /// Raises the ButtonSwapStateEvent routed event when called by UI Manager.
        /// </summary>
        /// <param name="state">new GlobalButtonSwapState</param>
        public void RaiseButtonSwapStateEvent(GlobalButtonSwapState state)
        {
            ButtonSwapStateEventArgs buttonSwapStateEventArgs =
                        new ButtonSwapStateEventArgs(state);

            // Raise the event, which will bubble up through the element tree.
            RaiseEvent(buttonSwapStateEventArgs);
        }

        private void MainWindow_ButtonSwapStateChanged(object sender, ButtonSwapStateEventArgs e)
        {
            // Any state other than Swapped counts as not swapped.
            this.IsGlobalButtonSwapEnabled = (e.State == GlobalButtonSwapState.Swapped);

            // Alert a MouseUI if it is not null!
            if (LoadedDevice != null &&
                LoadedDevice is IMouseUI)
            {
                IMouseUI curMouseUI = LoadedDevice as IMouseUI;
                curMouseUI.ButtonSwapState(e);
            }
        }

        /// <summary>
        /// Defines our event handler signature for the Bluetooth Radio Status Event, called
        /// by the UI Manager when the Bluetooth Receiver Availability has changed.
        /// </summary>
        /// <param name="sender">Object calling this event</param>
        /// <param name="e">Event arguments</param>

        /// <summary>
        /// Implements the custom event BluetoothRadioStatus
        /// </summary>
        public event BluetoothRadioStatusEventHandler BluetoothRadioStatus
        {
            add { AddHandler(BluetoothRadioStatusEvent, value); }
            remove { RemoveHandler(BluetoothRadioStatusEvent, value); }
        }

        /// <summary>
        /// Raises the BluetoothRadioStatusEvent routed event when called by UI Manager.
        /// </summary>
        /// <param name="available">bool should be true if Bluetooth Receiver is Available</param>
        /// <param name="isBLESupported">bool should be true if BLE is supported</param>
        public void RaiseBluetoothRadioStatusEvent(bool available, bool isBLESupported)
        {
            BluetoothRadioStatusEventArgs bluetoothRadioStatusEventArgs =
                        new BluetoothRadioStatusEventArgs(
                                available,
                                isBLESupported);

            // Raise the event, which will bubble up through the element tree.
            RaiseEvent(bluetoothRadioStatusEventArgs);
        }

        private void MainWindow_BluetoothRadioStatus(object sender, BluetoothRadioStatusEventArgs e)
        {
            // If this is the first IPC call we've received, we now know that IPC is available!
            if (!_isIpcAvailable)
            {
                // Same first-contact check as the firmware handler, so whichever event arrives
                // first marks IPC as available.
                RespondToIpcAvailable();
            }

            // Simple gate 
            _hasBluetoothReceiver = e.Available;
            _isBLESupported = e.BLE_Supported;
        }

        /// <summary>
        /// Adjusts all Host settings for the given device - called by Settings tab when UI needs to coalesce out the HostInfo/Flow setttings into the JSON blob on the MGR side.
        /// </summary>
        /// <param name="devBase">Device whose host settings are saved</param>
        public void MainWindow_SaveAllHostSettings( DeviceBase devBase)
        {
            // Flow settings are keyed by a string built from the device id and the unit id. A
            // device with no entry under that key is skipped and nothing is sent.
            string flow_id = GenerateFlowId(devBase.DeviceId, devBase.UnitId);
            bool settingsChanged = false;

            if (FlowHostInfoDict == null || !FlowHostInfoDict.Keys.Contains(flow_id))
            {
                GarlanixTracer.TraceInformation($"MainWindow_SaveAllHostSettings() - FlowHostInfoDict is not available for Device : {devBase.DeviceId:x} and unit : {devBase.UnitId:x}");
                return;
            }

            // Alert the gobal flow settings.
            if (UpdateFlowSettings(devBase, FlowHostInfoDict[flow_id]))
            {
                GarlanixTracer.TraceInformation($"MainWindow_SaveAllHostSettings() - Global flow settings had changed, sending the save IPC for Device : {devBase.DeviceId:x} and unit : {devBase.UnitId:x}");
                settingsChanged = true;
            }

            if (_uIDebugRegistry)
            {
                // For verification purposes
                VerifyAllBridges(devBase);
            }

            // Alert the host JSON, once inside for each host
            foreach (var hostInfoObject in devBase.HostInfoCollection)
            {
                // Update the FlowHostInfoDict with custom host info object changes (relies on binding to UI elements)
                if (MainWindow_UpdateHostInfoJsonObject(devBase.DeviceId, flow_id, hostInfoObject))
                {
                    // DisplayId is one-based, so subtracting 1 gives the zero-based host index
                    // used in the log. For example, DisplayId 3 becomes host 2.
                    GarlanixTracer.TraceInformation($"MainWindow_SaveAllHostSettings() - Host settings had changed, sending the save IPC for Device : {devBase.DeviceId:x} and unit : {devBase.UnitId:x}, host [0..2] {(hostInfoObject.DisplayId - 1)}");
                    settingsChanged = true;
                }
            }

            if (settingsChanged)
            {
                // Send the FlowHostInfoDict to the MGR if needed.
                MainWindow_SaveFlowSettings(devBase.DeviceId, devBase.UnitId);
            }
        }

        /// <summary>
        /// Remove a Flow Host from the active host list - clears the host in the UI and saves it to the Mgr
        /// </summary>
        /// <param name="isContinue">Whether or not to execute this command</param>
        /// <param name="deviceHostObject">DeviceBase object paired with an CustomHostInfoObject to affect</param>
        public void MainWindow_RemoveFlowHost(bool isContinue, object deviceHostObject)
        {
            if (isContinue)
            {
                if (LoadedDevice != null)
                {
                    UIToAnalytics.AddEvent("ui",
                                           "button_click",
                                           "remove_flow_host_continue", AnalyticsStrings.GetUDID(LoadedDevice.DeviceId),
                                           LoadedDevice.DeviceId.ToString("x"),
                                           "");
                }

                GarlanixTracer.TraceInformation("MainWindow_RemoveFlowHost() - Continue");

                // The confirmation modal passes the device and its host together as a boxed pair.
                // Any other payload is only logged as an error.
                if (deviceHostObject is KeyValuePair<DeviceBase, CustomHostInfoObject>)
                {
                    var deviceHostData = (KeyValuePair<DeviceBase, CustomHostInfoObject>)deviceHostObject;
                    var devBase = deviceHostData.Key;
                    var hostInfo = deviceHostData.Value;
                    
                    if (LoadedDevice != null)
                    {
                        UIToAnalytics.AddEvent("settings",
                                               "flow_host_removed",
                                                devBase.DeviceId.ToString("x"), AnalyticsStrings.GetUDID(LoadedDevice.DeviceId),
                                                LoadedDevice.DeviceId.ToString("x"),
                                                "");
                    }

                    if (hostInfo != null)
                    {
                        // CurrentHost is zero-based and DisplayId is one-based. Removing the host
                        // that is currently active is flagged so it can be handled separately.
                        if ( devBase.GlobalFlowSettings.CurrentHost == (hostInfo.DisplayId - 1) )
                        {
                            devBase.GlobalFlowSettings.IsCurrentHostRemoved = true;
                        }

                        // Removing a host resets its UI flags to unconfigured. The entry itself
                        // stays in the collection; the save below sends it to the manager.
                        hostInfo.IsMoreOptionsOpen = false;
                        hostInfo.DisableFlowMultipleMonitors = false;
                        hostInfo.IsConfigured = false;
                    }

                    //Update the status of the Add New Host button.
                    devBase.UpdateAddFlowHostButtonStatus();

                    // The page's Flow save sends the unconfigured host (1002).
                    MainWindow_SaveAllHostSettings(devBase);
                }
                else
                {
                    GarlanixTracer.TraceError("MainWindow_RemoveFlowHost() - deiceHostObject is not available");
                }
            }
            else
            {
                if (LoadedDevice != null)
                {
                    UIToAnalytics.AddEvent("ui",
                                           "button_click",
                                           "remove_flow_host_cancel", AnalyticsStrings.GetUDID(LoadedDevice.DeviceId),
                                           LoadedDevice.DeviceId.ToString("x"),
                                           "");
                }
            }

            // The modal-close analytics event is recorded on both the continue path and the cancel
            // path.
            UIToAnalytics.AddEvent("ui",
                                   "modal",
                                   "remove_flow_host",
                                    "",
                                   "close",
                                   "");
        }

        /// <summary>
        /// Handler to update ShowFlowNotificationIcon in UserOptions. This change is absolutely global so disregard passed device.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        public void MainWindow_FlowChangedNotificationIconSettings(uint deviceId, bool ShowIcon)
        {
            GarlanixTracer.TraceInformation($"MainWindow_FlowChangedStatus() for device id {deviceId:x} set to: {ShowIcon}");
            bool settingsChanged = false;
            // This option is global, so deviceId is used only for logging. The value is stored as
            // the string "1" or "0".
            var o = CoreModel.Options.UserOptions.FirstOrDefault(opt => opt.Name.Equals("showFlowNotificationIcon"));
            if (o == null)
            {
                o = new UserOption()
                {
                    Name = "showFlowNotificationIcon",
                    Value = Convert.ToUInt16(ShowIcon).ToString()
                };
                CoreModel.Options.UserOptions.Add(o);
                settingsChanged = true;
            }
            else if (o.Value != Convert.ToUInt16(ShowIcon).ToString())
            {
                o.Value = Convert.ToUInt16(ShowIcon).ToString();
                settingsChanged = true;
            }
            // The options file is written and the manager is notified only when the stored value
            // was actually added or changed.
            if (settingsChanged)
            {
                // update our json file
                CoreModel.SerializeGlobalOptions();
                PostToMgr.SendGlobalSettingsChange();
                GarlanixTracer.TraceInformation($"MainWindow_FlowChangedNotificationIconSettings() - Changed showFlowNotificationIcon in device : {deviceId:x} to : {ShowIcon}");
            }
        }

        /// <summary>
        /// Handler to update IsFlowEnabled in the JSON blob on the Mgr side.
        /// </summary>
        /// <param name="deviceId">DeviceId to look for within the Mgr side pool</param>
        /// <param name="unitId">UnitId to find a specific device of deviceId</param>
        /// <param name="IsFlowEnabled">Boolean of flow enabled setting</param>
        public void MainWindow_FlowChangedStatus(uint deviceId, uint unitId, bool IsFlowEnabled)
        {
            GarlanixTracer.TraceInformation($"MainWindow_FlowChangedStatus() for device id {deviceId:x} unit id {unitId:x} set to: {IsFlowEnabled}");
            // Analytics failures are swallowed so that they never block the settings update that
            // follows.
            try
            {
                if (LoadedDevice != null)
                {
                    UIToAnalytics.AddEvent("settings",
                                           IsFlowEnabled ? "flow_enabled" : "flow_disabled",
                                           deviceId.ToString("x"),
                                           "",
                                           "",
                                           "",
                                           new FenleRix.Util.ExtIDDeviceExtraInfo(LoadedDevice.ExtendedId));
                }
            }
            catch { }

            string flow_id = GenerateFlowId(deviceId, unitId);
            if (FlowHostInfoDict != null && flow_id.Length > 0 && FlowHostInfoDict.ContainsKey(flow_id))
            {
                // The flag is stored as 1 or 0. The revision is bumped and a save is sent only
                // when the value differs from what is already stored, so repeating the same
                // setting sends nothing.
                if (FlowHostInfoDict[flow_id].global_settings.enabled != Convert.ToUInt32(IsFlowEnabled))
                {
                    FlowHostInfoDict[flow_id].global_settings.enabled = Convert.ToUInt32(IsFlowEnabled);
                    // Every change to a global setting increments global_revision before the save
                    // is sent.
                    ++FlowHostInfoDict[flow_id].global_settings.global_revision;
                    // update our json file in the Mgr
                    MainWindow_SaveFlowSettings(deviceId, unitId);
                }
            }
            else
            {
                GarlanixTracer.TraceError($"MainWindow_FlowChangedStatus() - FlowHostInfoDict is not available for Device : {deviceId:x} and unit : {unitId:x}");
            }
        }

        /// <summary>
        /// Handler to update linked_keyboard_device_id and linked_keyboard_unit_id in the JSON blob on the Mgr side.
        /// </summary>
        /// <param name="deviceId">DeviceId to look for within the Mgr side pool</param>
        /// <param name="unitId">UnitId to find a specific device of deviceId</param>
        /// <param name="keyboardDeviceId">The device id of the selected keyboard</param>
        /// <param name="keyboardUnitId">The unit id of the selected keyboard</param> 
        public void MainWindow_FlowChangedKeyboardId(uint deviceId, uint unitId, uint keyboardDeviceId, uint keyboardUnitId)
        {
            GarlanixTracer.TraceInformation($"MainWindow_FlowChangedKeyboardId() for device id {deviceId:x} unit id {unitId:x} set to keyboard Id: {keyboardDeviceId} and keyboard unit Id: {keyboardUnitId}");
            string flow_id = GenerateFlowId(deviceId, unitId);
            if (FlowHostInfoDict != null && flow_id.Length > 0 && FlowHostInfoDict.ContainsKey(flow_id))
            {
                // Both linked keyboard ids are compared. A change to either one bumps the revision
                // once and sends a single save.
                if (FlowHostInfoDict[flow_id].global_settings.linked_keyboard_device_id != keyboardDeviceId ||
                    FlowHostInfoDict[flow_id].global_settings.linked_keyboard_unit_id != keyboardUnitId)
                {
                    FlowHostInfoDict[flow_id].global_settings.linked_keyboard_device_id = keyboardDeviceId;
                    FlowHostInfoDict[flow_id].global_settings.linked_keyboard_unit_id = keyboardUnitId;
                    ++FlowHostInfoDict[flow_id].global_settings.global_revision;

                    // update our json file in the Mgr
                    MainWindow_SaveFlowSettings(deviceId, unitId);
                }
            }
            else
            {
                GarlanixTracer.TraceError($"MainWindow_FlowChangedKeyboardId() - FlowHostInfoDict is not available for Device : {deviceId:x} and unit : {unitId:x}");
            }
        }

        /// <summary>
        /// Handler to update clipboard_sync in the JSON blob on the Mgr side.
        /// </summary>
        /// <param name="deviceId">DeviceId to look for within the Mgr side pool</param>
        /// <param name="unitId">UnitId to find a specific device of deviceId</param>
        /// <param name="clipboardSync">Boolean of clipboard sync setting</param>
        public void MainWindow_FlowChangedClipboardSync(uint deviceId, uint unitId, bool clipboardSync)
        {
            GarlanixTracer.TraceInformation($"MainWindow_FlowChangedClipboardSync() for device id {deviceId:x} unit id {unitId:x} set to: {clipboardSync}");
            string flow_id = GenerateFlowId(deviceId, unitId);
            if (FlowHostInfoDict != null && flow_id.Length > 0 && FlowHostInfoDict.ContainsKey(flow_id))
            {
                // Same rule as the other flow flags: the value is stored as 1 or 0, and only a
                // real change bumps the revision and sends a save.
                if (FlowHostInfoDict[flow_id].global_settings.clipboard_sync != Convert.ToUInt32(clipboardSync))
                {
                    FlowHostInfoDict[flow_id].global_settings.clipboard_sync = Convert.ToUInt32(clipboardSync);
                    ++FlowHostInfoDict[flow_id].global_settings.global_revision;

                    // update our json file in the Mgr
                    MainWindow_SaveFlowSettings(deviceId, unitId);
                }
            }
            else
            {
                GarlanixTracer.TraceError($"MainWindow_FlowChangedClipboardSync() - FlowHostInfoDict is not available for Device : {deviceId:x} and unit : {unitId:x}");
            }
        }

        /// <summary>
        /// Handler to update hot_corners_enabled in the JSON blob on the Mgr side.
        /// </summary>
        /// <param name="deviceId">DeviceId to look for within the Mgr side pool</param>
        /// <param name="unitId">UnitId to find a specific device of deviceId</param>
        /// <param name="isHotCornersEnabled">Boolean of hot corners settings</param>
        public void MainWindow_FlowChangedHotCorners(uint deviceId, uint unitId, bool isHotCornersEnabled)
        {
            GarlanixTracer.TraceInformation($"MainWindow_FlowChangedHotCorners() for device id {deviceId:x} unit id {unitId:x} set to: {isHotCornersEnabled}");
            string flow_id = GenerateFlowId(deviceId, unitId);
            if (FlowHostInfoDict != null && flow_id.Length > 0 && FlowHostInfoDict.ContainsKey(flow_id))
            {
                // Same rule as the other flow flags: the value is stored as 1 or 0, and only a
                // real change bumps the revision and sends a save.
                if (FlowHostInfoDict[flow_id].global_settings.hot_corner_enabled != Convert.ToUInt32(isHotCornersEnabled))
                {
                    FlowHostInfoDict[flow_id].global_settings.hot_corner_enabled = Convert.ToUInt32(isHotCornersEnabled);
                    ++FlowHostInfoDict[flow_id].global_settings.global_revision;

                    // update our json file in the Mgr
                    MainWindow_SaveFlowSettings(deviceId, unitId);
                }
            }
            else
            {
                GarlanixTracer.TraceError($"MainWindow_FlowChangedHotCorners() - FlowHostInfoDict is not available for Device : {deviceId:x} and unit : {unitId:x}");
            }
        }

        /// <summary>
        /// Handler to update ctrl_key_enabled in the JSON blob on the Mgr side.
        /// </summary>
        /// <param name="deviceId">DeviceId to look for within the Mgr side pool</param>
        /// <param name="unitId">UnitId to find a specific device of deviceId</param>
        /// <param name="isCtrlKeyEnabled">Boolean of ctrl key settings</param>
        public void MainWindow_FlowChangedCtrlKey(uint deviceId, uint unitId, bool isCtrlKeyEnabled)
        {
            GarlanixTracer.TraceInformation($"MainWindow_FlowChangedCtrlKey() for device id {deviceId:x} unit id {unitId:x} set to: {isCtrlKeyEnabled}");
            string flow_id = GenerateFlowId(deviceId, unitId);
            if (FlowHostInfoDict != null && flow_id.Length > 0 && FlowHostInfoDict.ContainsKey(flow_id))
            {
                // Same rule as the other flow flags: the value is stored as 1 or 0, and only a
                // real change bumps the revision and sends a save.
                if (FlowHostInfoDict[flow_id].global_settings.ctrl_key_enabled != Convert.ToUInt32(isCtrlKeyEnabled))
                {
                    FlowHostInfoDict[flow_id].global_settings.ctrl_key_enabled = Convert.ToUInt32(isCtrlKeyEnabled);
                    ++FlowHostInfoDict[flow_id].global_settings.global_revision;

                    // update our json file in the Mgr
                    MainWindow_SaveFlowSettings(deviceId, unitId);
                }
            }
            else
            {
                GarlanixTracer.TraceError($"MainWindow_FlowChangedCtrlKey() - FlowHostInfoDict is not available for Device : {deviceId:x} and unit : {unitId:x}");
            }
        }
        
        /// <summary>
        /// Handler to update all mouse settings in the JSON blob on the Mgr side.
        /// </summary>
        /// <param name="devBase">Device whose host settings are updated</param>
        /// <param name="customHostInfoObject">CustomHostInfoObject</param>
        public void MainWindow_UpdateAndSaveHostInfoJsonObject(DeviceBase devBase, CustomHostInfoObject customHostInfoObject)
        {
            GarlanixTracer.TraceInformation($"MainWindow_UpdateAndSaveHostInfoJsonObject() for device id {devBase.DeviceId:x} unit id {devBase.UnitId:x}");
            string flow_id = GenerateFlowId(devBase.DeviceId, devBase.UnitId);
            bool settingsChanged = false;

            if (FlowHostInfoDict == null || !FlowHostInfoDict.ContainsKey(flow_id))
            {
                GarlanixTracer.TraceError($"MainWindow_UpdateAndSaveHostInfoJsonObject() - FlowHostInfoDict is not available for Device : {devBase.DeviceId:x} and unit : {devBase.UnitId:x}");
                return;
            }

            // An empty or whitespace flow id stops the update here, before the dictionary is
            // indexed with it.
            if (string.IsNullOrWhiteSpace(flow_id))
            {
                GarlanixTracer.TraceError($"MainWindow_UpdateAndSaveHostInfoJsonObject() - flow_id is not set available for Device : {devBase.DeviceId:x} and unit : {devBase.UnitId:x}");
                return;
            }

            // Alert the gobal flow settings.
            if (UpdateFlowSettings(devBase, FlowHostInfoDict[flow_id]))
            {
                GarlanixTracer.TraceInformation($"MainWindow_UpdateAndSaveHostInfoJsonObject() - Global flow settings had changed, sending the save IPC for Device : {devBase.DeviceId:x} and unit : {devBase.UnitId:x}");
                settingsChanged = true;
            }

            // Alert the host JSON.
            if (MainWindow_UpdateHostInfoJsonObject(devBase.DeviceId, flow_id, customHostInfoObject))
            {
                GarlanixTracer.TraceInformation($"MainWindow_UpdateAndSaveHostInfoJsonObject() - Host settings had changed, sending the save IPC for Device : {devBase.DeviceId:x} and unit : {devBase.UnitId:x}, host [0..2] {(customHostInfoObject.DisplayId - 1)}");
                settingsChanged = true;
            }

            if (settingsChanged)
            {
                // Send the FlowHostInfoDict to the MGR if needed.
                MainWindow_SaveFlowSettings(devBase.DeviceId, devBase.UnitId);
            }
        }

        /// <summary>
        /// Packages up FlowHostInfoDict and sends it to the MGR side
        /// </summary>
        /// <param name="deviceId">DeviceId View is currently watching</param>
        /// <param name="unitId">UnitId View is currently watching</param>
        public void MainWindow_SaveFlowSettings(uint deviceId, uint unitId)
        {
            string flow_id = GenerateFlowId(deviceId, unitId);
            // The whole dictionary entry for this device and unit is sent to the manager, not just
            // the field that changed.
            if (FlowHostInfoDict != null && flow_id.Length > 0 && FlowHostInfoDict.ContainsKey(flow_id))
            {
                GarlanixTracer.TraceInformation($"MainWindow_SaveFlowSettings() - Settings change request sent to mgr for Device : {deviceId:x} and unit : {unitId:x}");
                PostToMgr.SendFlowSettingsChange(deviceId, unitId, FlowHostInfoDict[flow_id]);
            }
            else
            {
                GarlanixTracer.TraceError($"MainWindow_SaveFlowSettings() - FlowHostInfoDict is not available for Device : {deviceId:x} and unit : {unitId:x}");
            }
        }
        #endregion
    } // End class MainWindow


} // End namespace FenleRix
