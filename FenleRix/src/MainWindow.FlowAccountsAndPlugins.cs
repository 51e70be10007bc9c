/*
 * Keeps the main window's view of each device's Flow setup (a stored frame per flow id, built by
 * GenerateFlowId from device and unit ids) in step with the per-host settings the UI edits, and
 * sends restore requests to the manager. It also opens the onboarding, sign-in, account and
 * restore panels, and relays the manager's replies to them. Flow edits go through VerifyAllBridges
 * to normalise the bridges, then MainWindow_UpdateHostInfoJsonObject and UpdateFlowSettings copy
 * them into FlowHostInfoDict with a revision bump. The remaining members pair a routed event with
 * a Raise method that wraps a manager message, and a handler that applies it to LoadedDevice or to
 * the login and logout panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Interactivity;
using System.ComponentModel;
using System.Windows.Threading;
using System.Collections.Concurrent;
using CefSharp;
using System.Web;
using LanbeTro;
using LanbeTro.LipLogin;
using FenleRix.Models;
using FenleRix.Controls;
using FenleRix.Controls.Login;
using FenleRix.Controls.BackupRestore;
using FenleRix.Controls.Onboarding;
using FenleRix.Util;
using GarlanixAnalytics;
using static FenleRix.Controls.Onboarding.OnboardingCtl;
using FenleRix.Util.MgrToUiMessages;
using FenleRix.IPC.Message;

namespace FenleRix
{
    public partial class MainWindow : Window, ICoreUI, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds a full Flow frame for a restore. Identity and firmware fields come from the frame
        /// already stored for this device and unit, while global settings and host entries come
        /// from the arguments. The frame is then sent to the manager.
        /// </summary>
        public void MainWindow_RestoreFlowSettings(uint deviceId, uint unitId, FlowGlobalSettings flowGlobalSettings, List<CustomHostInfoObject> hostInfoCollection)
        {
            GarlanixTracer.TraceInformation($"MainWindow_RestoreFlowSettings() for Device : {deviceId:x} and unit : {unitId:x}");
            // The flow id is the key into FlowHostInfoDict, so a stored entry must already exist
            // for this device and unit before a restore can be built.
            string flowId = GenerateFlowId(deviceId,unitId);
            // The frame always has three host slots whatever the collection holds; a slot whose
            // DisplayId is absent from hostInfoCollection is sent as null.
            FlowHostInfoFrame flowFrame = new FlowHostInfoFrame()
            {
                created = FlowHostInfoDict[flowId].created,
                current_host = FlowHostInfoDict[flowId].current_host,
                device_id = FlowHostInfoDict[flowId].device_id,
                fw_version = FlowHostInfoDict[flowId].fw_version,
                id = FlowHostInfoDict[flowId].id,
                parent_receiver_id = FlowHostInfoDict[flowId].parent_receiver_id,
                slot_number = FlowHostInfoDict[flowId].slot_number,
                unit_id = FlowHostInfoDict[flowId].unit_id,
                updated = FlowHostInfoDict[flowId].updated,
                version = FlowHostInfoDict[flowId].version,
                global_settings = flowGlobalSettings.ConvertToJsonObject(),
                hostsinfos = new FlowHostInfoObject[3]
            };
            // DisplayId is 1-based and picks the slot, so DisplayId 1, 2 and 3 fill slots 0, 1 and
            // 2. Two hosts with the same DisplayId leave only the last one in that slot, and a
            // DisplayId outside 1 to 3 indexes past the array and throws.
            foreach (CustomHostInfoObject hostInfo in hostInfoCollection)
            {
                flowFrame.hostsinfos[hostInfo.DisplayId - 1] = hostInfo.ConvertToJsonObject();
            }
            GarlanixTracer.TraceInformation($"MainWindow_RestoreFlowSettings() - Flow Settings restore request sent to mgr for Device : {deviceId:x} and unit : {unitId:x}");
            //send restore request to manager
            PostToMgr.SendFlowSettingsRestore(deviceId, unitId, flowFrame);
        }

        /// <summary>
        /// Normalises the bridges between configured hosts in place. With fewer than two configured
        /// hosts every bridge is removed. With exactly two, each gets exactly one bridge aimed at
        /// the other on facing edges. With three or more configured hosts neither branch runs and
        /// the bridges stay as they are.
        /// </summary>
        private void VerifyAllBridges(DeviceBase devBase)
        {
            GarlanixTracer.TraceInformation($"MainWindow.VerifyAllBridges() for device id {devBase.DeviceId:x} unit id {devBase.UnitId:x}");
            //remove all bridges from unconfigured hosts
            List<CustomHostInfoObject> configuredHostList = devBase.HostInfoCollection.Where(x => x.IsConfigured).ToList();
            //clear all bridges if fewer than two hosts are configured
            if (configuredHostList.Count < 2)
            {
                // Every host in the collection is cleared, not only the configured ones, so a
                // single remaining configured host is also left without bridges.
                foreach (CustomHostInfoObject hostInfo in devBase.HostInfoCollection)
                {
                    if (hostInfo.BridgeCollection.Count != 0)
                        hostInfo.BridgeCollection.Clear();
                }
            }
            //if only 2 hosts check by default your current edges
            else if (configuredHostList.Count == 2)
            {
                //if either bridge count is more or less than 1
                //make sure you geta bridge count of 1
                if (configuredHostList[0].BridgeCollection.Count != 1 || configuredHostList[1].BridgeCollection.Count != 1)
                {
                    // A configured host with no bridge gets a default one. The first host links on
                    // its right edge to the second, and the second (below) on its left edge to the
                    // first, so an empty pair becomes a side-by-side layout.
                    if (configuredHostList[0].BridgeCollection.Count == 0)
                    {
                        configuredHostList[0].BridgeCollection.Add(new BridgeObject()
                        {
                            Edge = Side.Right,
                            TargetHostIndex = configuredHostList[1].DisplayId - 1
                        });
                    }
                    // More than one bridge is cut down to the first one. A new
                    // ObservableCollection replaces the old one rather than clearing it, so
                    // anything holding the old collection instance keeps the old contents.
                    if (configuredHostList[0].BridgeCollection.Count > 1)
                    {
                        BridgeObject bridgeObj = configuredHostList[0].BridgeCollection.FirstOrDefault();
                        configuredHostList[0].BridgeCollection = new ObservableCollection<BridgeObject>();
                        configuredHostList[0].BridgeCollection.Add(bridgeObj);
                    }

                    // After this block both configured hosts hold exactly one bridge, which is
                    // what lets the checks below read BridgeCollection[0] on each.
                    if (configuredHostList[1].BridgeCollection.Count == 0)
                    {
                        configuredHostList[1].BridgeCollection.Add(new BridgeObject()
                        {
                            Edge = Side.Left,
                            TargetHostIndex = configuredHostList[0].DisplayId - 1
                        });
                    }
                    if (configuredHostList[1].BridgeCollection.Count > 1)
                    {
                        BridgeObject bridgeObj = configuredHostList[1].BridgeCollection.FirstOrDefault();
                        configuredHostList[1].BridgeCollection = new ObservableCollection<BridgeObject>();
                        configuredHostList[1].BridgeCollection.Add(bridgeObj);
                    }
                }
                //make sure the correct target host
                //will have a value of 0 or 1.
                //0-based array index of the target host the host is connected to
                if (configuredHostList[0].BridgeCollection[0].TargetHostIndex != (configuredHostList[1].DisplayId - 1)
                     || configuredHostList[1].BridgeCollection[0].TargetHostIndex != (configuredHostList[0].DisplayId - 1))
                {
                    // TargetHostIndex is 0-based while DisplayId is 1-based. For configured hosts
                    // with DisplayId 1 and 3, the first host's bridge targets 2 and the second's
                    // targets 0.
                    configuredHostList[0].BridgeCollection[0].TargetHostIndex = configuredHostList[1].DisplayId - 1;
                    configuredHostList[1].BridgeCollection[0].TargetHostIndex = configuredHostList[0].DisplayId - 1;
                }
                //unless the edges already match (A - Left, B - Right; A - Right, B - Left;
                //A - Top, B - Bottom; A - Bottom, B - Top),
                //switch B to the edge opposite of A
                if (configuredHostList[0].BridgeCollection[0].Edge != Side.Left || configuredHostList[1].BridgeCollection[0].Edge != Side.Right)
                {
                    // The four nested tests pass only when the pair is none of Left/Right,
                    // Right/Left, Top/Bottom or Bottom/Top, so an already opposite pair is left
                    // untouched.
                    if (configuredHostList[0].BridgeCollection[0].Edge != Side.Right || configuredHostList[1].BridgeCollection[0].Edge != Side.Left)
                    {
                        if (configuredHostList[0].BridgeCollection[0].Edge != Side.Top || configuredHostList[1].BridgeCollection[0].Edge != Side.Bottom)
                        {
                            if (configuredHostList[0].BridgeCollection[0].Edge != Side.Bottom || configuredHostList[1].BridgeCollection[0].Edge != Side.Top)
                            {
                                // The second host's SwitchEdge is set to the side opposite the
                                // first host's edge. For example, when both bridges say Right, the
                                // second gets SwitchEdge Left; the first host's bridge is never
                                // changed here.
                                if (configuredHostList[0].BridgeCollection[0].Edge == Side.Left)
                                {
                                    configuredHostList[1].BridgeCollection[0].SwitchEdge = Side.Right;
                                }
                                if (configuredHostList[0].BridgeCollection[0].Edge == Side.Right)
                                {
                                    configuredHostList[1].BridgeCollection[0].SwitchEdge = Side.Left;
                                }
                                if (configuredHostList[0].BridgeCollection[0].Edge == Side.Top)
                                {
                                    configuredHostList[1].BridgeCollection[0].SwitchEdge = Side.Bottom;
                                }
                                if (configuredHostList[0].BridgeCollection[0].Edge == Side.Bottom)
                                {
                                    configuredHostList[1].BridgeCollection[0].SwitchEdge = Side.Top;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies one edited host's settings into its slot of the stored Flow frame. It returns
        /// true only when the slot was rewritten; it returns false when the settings already match,
        /// the slot index is out of range, or there is no dictionary or flow id.
        /// </summary>
        private bool MainWindow_UpdateHostInfoJsonObject(uint deviceId, string flowId, CustomHostInfoObject customHostInfoObject)
        {
            GarlanixTracer.TraceInformation($"MainWindow_UpdateHostInfoJsonObject() for device id {deviceId:x} flow id {flowId}");
            bool result = false;

            if (FlowHostInfoDict != null && flowId.Length > 0)
            {
                 // DisplayId is unsigned, so DisplayId 0 wraps to 4294967295 here. The length
                 // check then rejects it and the out-of-range error is logged.
                 uint index = customHostInfoObject.DisplayId - 1;
                 if (index >= 0 && index < FlowHostInfoDict[flowId].hostsinfos.Length)
                 {
                     // Nothing is written, and the revision is not bumped, when Equals reports the
                     // UI object matches the stored slot. Repeated saves of unchanged settings
                     // therefore leave the revision as it is.
                     if (!customHostInfoObject.Equals (FlowHostInfoDict[flowId].hostsinfos[index]))
                     {

                         FlowHostInfoDict[flowId].hostsinfos[index].host_id = customHostInfoObject.HostId;
                         FlowHostInfoDict[flowId].hostsinfos[index].host_name = customHostInfoObject.DisplayHostName;
                         // The compound assignment increments the UI object's own Revision and
                         // stores the new value, so both stay equal. A host at revision 4 becomes
                         // 5 in both places.
                         FlowHostInfoDict[flowId].hostsinfos[index].revision = customHostInfoObject.Revision += 1;

                         GarlanixTracer.TraceInformation($"UI INCRESED REVISION TO [{FlowHostInfoDict[flowId].hostsinfos[index].revision}] for flow id : {flowId} and host id [0..2]: {index}");

                         FlowHostInfoDict[flowId].hostsinfos[index].bus_type = customHostInfoObject.BusType;
                         FlowHostInfoDict[flowId].hostsinfos[index].os_type = customHostInfoObject.OsType;
                         FlowHostInfoDict[flowId].hostsinfos[index].disable_flow_multiple_monitor = Convert.ToUInt32(customHostInfoObject.DisableFlowMultipleMonitors);

                         FlowHostInfoDict[flowId].hostsinfos[index].os_major_version = customHostInfoObject.OsMajorVersion;
                         FlowHostInfoDict[flowId].hostsinfos[index].os_minor_version = customHostInfoObject.OsMinorVersion;
                         FlowHostInfoDict[flowId].hostsinfos[index].os_patch_version = customHostInfoObject.OsPatchVersion;

                         FlowHostInfoDict[flowId].hostsinfos[index].status = Convert.ToUInt32(customHostInfoObject.IsPaired);
                         FlowHostInfoDict[flowId].hostsinfos[index].topleft_coordinate_x = customHostInfoObject.TopleftCoordinateX;
                         FlowHostInfoDict[flowId].hostsinfos[index].topleft_coordinate_y = customHostInfoObject.TopleftCoordinateY;
                         FlowHostInfoDict[flowId].hostsinfos[index].desktop_workarea_width = customHostInfoObject.DesktopWorkareaWidth;
                         FlowHostInfoDict[flowId].hostsinfos[index].desktop_workarea_height = customHostInfoObject.DesktopWorkareaHeight;
                         FlowHostInfoDict[flowId].hostsinfos[index].left_edge_threshold = customHostInfoObject.LeftEdgeTreshold;
                         FlowHostInfoDict[flowId].hostsinfos[index].top_edge_threshold = customHostInfoObject.TopEdgeTreshold;
                         FlowHostInfoDict[flowId].hostsinfos[index].right_edge_threshold = customHostInfoObject.RightEdgeTreshold;
                         FlowHostInfoDict[flowId].hostsinfos[index].bottom_edge_threshold = customHostInfoObject.BottomEdgeTreshold;
                         FlowHostInfoDict[flowId].hostsinfos[index].configured = customHostInfoObject.IsConfigured;

                         int count = 0;
                         // The bridge, monitor and keyboard arrays are rebuilt at the current
                         // collection sizes, so entries removed in the UI disappear from the
                         // stored frame instead of lingering.
                         FlowHostInfoDict[flowId].hostsinfos[index].bridges = new Bridge[customHostInfoObject.BridgeCollection.Count];
                         foreach (BridgeObject bridgeObject in customHostInfoObject.BridgeCollection)
                         {
                             // Each bridge takes the host's IsInterpolated value before
                             // conversion, which also overwrites the flag on the UI's own
                             // BridgeObject.
                             bridgeObject.IsInterpolated = customHostInfoObject.IsInterpolated;
                             Actual.FlowHostInfoDict[flowId].hostsinfos[index].bridges[count++] = bridgeObject.ToBridge();
                         }

                         count = 0;
                         // The monitors are converted in collection order into a fresh array,
                         // replacing whatever monitor list the slot held.
                         FlowHostInfoDict[flowId].hostsinfos[index].monitors = new FlowMonitor[customHostInfoObject.MonitorCollection.Count];
                         foreach (MonitorObject monitorObject in customHostInfoObject.MonitorCollection)
                         {
                             Actual.FlowHostInfoDict[flowId].hostsinfos[index].monitors[count++] = monitorObject.ToMonitor();
                         }

                         count = 0;
                         // The keyboard links are converted the same way; an empty collection
                         // leaves a zero-length array, not null.
                         FlowHostInfoDict[flowId].hostsinfos[index].keyboards_device_info = new KeyboardFlowDevice[customHostInfoObject.KeyboardDeviceCollection.Count];
                         foreach (KeyboardLinkObject keyboardObject in customHostInfoObject.KeyboardDeviceCollection)
                         {
                             Actual.FlowHostInfoDict[flowId].hostsinfos[index].keyboards_device_info[count++] = keyboardObject.ToKeyboard();
                         }
                         result = true;
                     }
                     else
                     {
                        GarlanixTracer.TraceInformation($"MainWindow_UpdateHostInfoJsonObject() - New host settings are equal to the saved ones for Flow id:{flowId}  and host index [0..2]: {index}");
                     }
                 }
                 else
                 {
                    GarlanixTracer.TraceError($"MainWindow_UpdateHostInfoJsonObject() - Index is out of range for flow id : {flowId} : {index}");
                 }

            }
            else
            {
                GarlanixTracer.TraceError($"MainWindow_UpdateHostInfoJsonObject() - FlowHostInfoDict is not available for for flow id : " + flowId);
            }

            return result;
        }

        /// <summary>
        /// Updates the stored global Flow settings from the device's current ones. It returns false
        /// without writing when they already equal the frame's global_settings, so a caller can
        /// skip sending when nothing changed.
        /// </summary>
        public bool UpdateFlowSettings(DeviceBase devBase, FlowHostInfoFrame flowFrame)
        {
            string flowId = GenerateFlowId(devBase.DeviceId, devBase.UnitId);
            if (devBase.GlobalFlowSettings.EqualsToJsonObject(flowFrame.global_settings))
            {
                GarlanixTracer.TraceInformation($"MainWindow.UpdateFlowSettings() - returns false - for device id {devBase.DeviceId:x} unit id {devBase.UnitId:x}");
                return false;
            }
            else
            {
                // The stored settings are replaced by a fresh conversion of the device's settings.
                // The revision is then raised by one on that new object, so the stored
                // global_revision is one above what the conversion produced.
                FlowHostInfoDict[flowId].global_settings = devBase.GlobalFlowSettings.ConvertToJsonObject();
                FlowHostInfoDict[flowId].global_settings.global_revision++;
                // The current host is stored at frame level as well as inside the global settings.
                FlowHostInfoDict[flowId].current_host = devBase.GlobalFlowSettings.CurrentHost;
                GarlanixTracer.TraceInformation($"MainWindow.UpdateFlowSettings() - returns true - for device id {devBase.DeviceId:x} unit id {devBase.UnitId:x}");
                return true;
            }
        }

        /// <summary>
        /// Loads a tutorial into the onboarding control and opens it. It returns the load result,
        /// and true when no reload was needed.
        /// </summary>
        public bool MainWindow_ShowOnboarding(OnboardingTutorials tutorial, uint deviceId, uint extId, string path)
        {
            GarlanixTracer.TraceInformation($"MainWindow_ShowOnboarding() for device id: {deviceId:x} - onboarding: {tutorial}");
            bool result = true;//launch onboarding okay
            // Reloading is skipped only when the same tutorial is already loaded for the same
            // device and the last load did not fail. The general plugin tutorial is reloaded on
            // every call.
            if (tutorial != OnboardingCtl.CurrentOnboardingTutorial || OnboardingCtl.LoadingFailedDontLaunch
                                                                    || tutorial == OnboardingTutorials.GeneralPlugin || deviceId != OnboardingCtl.CurrentDeviceId)
            {
                // An empty device name is passed when no device or model is loaded, or when the
                // model's name is blank.
                string DeviceName = "";
                if (LoadedDevice != null && LoadedDevice.DeviceModel != null && !string.IsNullOrWhiteSpace(LoadedDevice.DeviceModel.DeviceName))
                    DeviceName = LoadedDevice.DeviceModel.DeviceName;
                result = OnboardingCtl.LoadOnboardingTutorial(tutorial, deviceId, extId, false, false, path, ssoOnboardingCtl.IsOnboardingOpen, DeviceName);
            }

            // While the sign-in onboarding card is open the tutorial may be loaded, but it is not
            // opened over the card.
            if (ssoOnboardingCtl.IsOnboardingOpen)
                return result;
            
            if (result)
            {
                OnboardingCtl.Open();
                if (tutorial == OnboardingTutorials.DuoLink)
                {
                    // Only the Duo Link tutorial updates DuolinkTutorialViewed, and only after the
                    // control has opened.
                    DuolinkTutorialViewed = OnboardingCtl.HasSeenDuolinkTutorial(true);
                }
            }

            return result;
        }

        /// <summary>
        /// Advances the onboarding control to its next tutorial without checking which device is
        /// loaded.
        /// </summary>
        public void MainWindow_ShowNextOnboarding()
        {
            GarlanixTracer.TraceInformation("MainWindow_ShowNextOnboarding()");
            OnboardingCtl.LoadNextOnboarding();
        }

        public void ShowLoginRequestModalDialog()
        {
            if (LoginHelper.ShowLoginRequest)
            {
                // The flag is cleared before the modal is shown, so each pending request produces
                // the dialog once.
                LoginHelper.ShowLoginRequest = false;
                ShowModal(ModalTypes.Login, TryFindResource("SSO:UserLoggedOutDialog") as string, "");
            }
        }

        /// <summary>
        /// Shows the in-app login panel in the same way as ShowLogInScreen, differing only in the
        /// true flag passed to ShowLoginScreen.
        /// </summary>
        public void ShowCreateAccountView()
        {
            GarlanixTracer.TraceInformation("Start");
            ExpandWindow();
            UserLoginLayer.Visibility = Visibility.Visible;
            UserLoginLayer.ShowLoginScreen(true);
        }

        private void ShowLogInScreenFromFooter()
        {
            GarlanixTracer.TraceInformation("Start");
            // launch web sso for sign in
            WebSsoHelper.launchWebSSO_ForAuthentication();
            // The footer path opens the web sign-in instead of the in-app panel and hides the
            // login notification. The analytics event records the footer as the entry point.
            ShowLoginNotification = false;
            UIToAnalytics.AddEvent("ui", "sso_login_page_entry", "app_footer");
        }

        /// <summary>
        /// Expands the window before showing the login panel, so the panel has room to appear.
        /// </summary>
        public void ShowLogInScreen()
        {
            GarlanixTracer.TraceInformation("Start");
            ExpandWindow();
            UserLoginLayer.Visibility = Visibility.Visible;
            UserLoginLayer.ShowLoginScreen(false);
        }

        public void ShowRestoreScreen(uint deviceId, uint extendedId)
        {
            GarlanixTracer.TraceInformation("Start");
            // The manager's replies (backup list 4010, restore result 4011, plugin list) are
            // relayed to the restore layer; removing before adding keeps one subscription each.
            RemoveHandler(GetDeviceBackupListUpdateEvent, new GetDeviceBackupListUpdateEventHandler(MainWindow_GetDeviceBackupListUpdate));
            AddHandler(GetDeviceBackupListUpdateEvent, new GetDeviceBackupListUpdateEventHandler(MainWindow_GetDeviceBackupListUpdate));
            RemoveHandler(GetRestoreDeviceResponseUpdateEvent, new GetRestoreDeviceResponseUpdateEventHandler(MainWindow_GetRestoreDeviceResponseUpdate));
            AddHandler(GetRestoreDeviceResponseUpdateEvent, new GetRestoreDeviceResponseUpdateEventHandler(MainWindow_GetRestoreDeviceResponseUpdate));
            RemoveHandler(GetRestorePluginListResponseUpdateEvent, new GetRestorePluginListResponseUpdateEventHandler(MainWindow_GetRestorePluginListResponseUpdate));
            AddHandler(GetRestorePluginListResponseUpdateEvent, new GetRestorePluginListResponseUpdateEventHandler(MainWindow_GetRestorePluginListResponseUpdate));

            // The backup list is requested only after the three handlers above are subscribed, so
            // its reply has a handler when it arrives.
            PostToMgr.SendGetDeviceBackupList(deviceId);
            ExpandWindow();
            RestoreControlLayer.Visibility = Visibility.Visible;
            // The restore layer reports analytics for, and closes the More settings of, this page.
            RestoreControlLayer.DeviceUI = LoadedDevice;
            // The restore layer is given the loaded device before it is shown, since it reads that
            // device while the page is open.
            RestoreControlLayer.ShowRestoreScreen(deviceId, extendedId);
        }

        /// <summary>
        /// Relays the backup list (reply 4010) to the restore layer.
        /// </summary>
        private void MainWindow_GetDeviceBackupListUpdate(object sender, GetDeviceBackupListResponseEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            RestoreControlLayer.GetDeviceBackupListResponse(e.Data);
        }

        /// <summary>
        /// Relays the restore result (reply 4011) to the restore layer, which checks its token.
        /// </summary>
        private void MainWindow_GetRestoreDeviceResponseUpdate(object sender, GetRestoreDeviceResponseEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            RestoreControlLayer.DeviceBackupRestoredResponse(e.Data);
        }

        /// <summary>
        /// Relays the list of plugins being restored, which lengthens the restore spinner's timeout.
        /// </summary>
        private void MainWindow_GetRestorePluginListResponseUpdate(object sender, GetRestorePluginListResponseEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            RestoreControlLayer.GetRestorePluginListResponse(e.Data);
        }

        /// <summary>
        /// Opens the profile (logout) panel in the expanded window and, when a device is loaded,
        /// records the click with that device's id in hex.
        /// </summary>
        private void ShowUserDataCommand()
        {
            GarlanixTracer.TraceInformation("Start");
            ExpandWindow();
            UserLogoutLayer.Visibility = Visibility.Visible;
            UserLogoutLayer.ShowLogoutScreen();

            // Track that profile information was selected.
            if (LoadedDevice != null)
            {
                UIToAnalytics.AddEvent("ui", "button_click", "sso_profile_click", AnalyticsStrings.GetUDID(LoadedDevice.DeviceId), LoadedDevice.DeviceId.ToString("x"));
            }

         }

        #region FnKeyState Control
        //FnKeyStateUpdated
        #region routed event
        private void MainWindow_FnKeyStateUpdated(object sender, FnKeyStateChangeEventArgs e)
        {
            // Receiving any of these manager messages while IPC is still marked unavailable
            // triggers RespondToIpcAvailable first. The same check starts the backlight, device
            // list and compatibility handlers.
            if (!_isIpcAvailable)
                RespondToIpcAvailable();
            if (LoadedDevice != null)
            {
                // The state is applied only when it is for the loaded device, and it is inverted:
                // fn_state true sets UseFnAsStandardFunction to false.
                if (LoadedDevice.DeviceId.Equals(e.FnKeyState.device_id))
                    LoadedDevice.Actual.UseFnAsStandardFunction = !e.FnKeyState.fn_state;
            }
        }

        /// <summary>
        /// The add and remove accessors map this CLR event onto the routed event, so += and -=
        /// subscribe handlers to the window's routed-event handler list.
        /// </summary>
        public event FnKeyStateChangeEventHandler FnKeyStateChangeUpdated
        {
            add { AddHandler(FnKeyStateChangeUpdatedEvent, value); }
            remove { RemoveHandler(FnKeyStateChangeUpdatedEvent, value); }
        }

        /// <summary>
        ///   Raises the FnKeyStateChangeUpdated event on the main window.
        /// </summary>
        /// <param name="fnKeyState"></param>

        public void RaiseFnKeyStateChangeUpdatedEvent(FnKeyState fnKeyState)
        {
            // Wraps the manager's state in event args and raises them through this window, so the
            // handler above runs with the same data.
            FnKeyStateChangeEventArgs newEventArgs = new FnKeyStateChangeEventArgs(fnKeyState);
            RaiseEvent(newEventArgs);
        }
        #endregion
        #endregion

        #region BacklightState Control
        //BacklightStateUpdated
        #region routed event
        public event BacklightStateChangeEventHandler BacklightStateChangeUpdated
        {
            add { AddHandler(BacklightStateChangeUpdatedEvent, value); }
            remove { RemoveHandler(BacklightStateChangeUpdatedEvent, value); }
        }

        /// <summary>
        /// The backlight state also applies only to the loaded device and is inverted into
        /// IsBacklightingDisabled. The power-save state is copied as it is.
        /// </summary>
        private void MainWindow_BacklightStateUpdated(object sender, BacklightStateChangeEventArgs e)
        {
            if (!_isIpcAvailable)
                RespondToIpcAvailable();
            if (LoadedDevice != null)
            {
                if (LoadedDevice.DeviceId.Equals(e.BacklightState.device_id))
                {
                    LoadedDevice.Actual.IsBacklightingDisabled = !e.BacklightState.backlight_state;
                    LoadedDevice.Actual.IsBatterySavingMode = e.BacklightState.power_save_state;
                }
            }
        }

        public void RaiseBacklightStateChangeUpdatedEvent(BacklightState backlightState)
        {
            // Raised on this window for the manager's backlight message, which
            // MainWindow_BacklightStateUpdated then applies.
            BacklightStateChangeEventArgs newEventArgs = new BacklightStateChangeEventArgs(backlightState);
            RaiseEvent(newEventArgs);
        }
        #endregion
        #endregion

        #region PluginNotInstalledClicked Control
        ////////////Plugin not installed response

        //PluginNotInstalledClicked
        #region routed event
        public event PluginNotInstalledClickedEventHandler PluginNotInstalledClicked
        {
            add { AddHandler(PluginNotInstalledClickedEvent, value); }
            remove { RemoveHandler(PluginNotInstalledClickedEvent, value); }
        }
        #endregion

        /// <summary>
        /// Moves to one fixed device id, switching if another device is loaded or bouncing to it if
        /// none is, and then shows that device's plugin onboarding in its scanning state.
        /// </summary>
        private void MainWindow_PluginNotInstalledClickedUpdated(object sender, PluginNotInstalledClickedEventArgs e)
        {
            if (LoadedDevice != null)
            {
                if (LoadedDevice.DeviceId != 439120u)
                    SwitchLoadedDevice(439120u, 0);
            }
            else
            {
                BounceToDevice(439120u);
            }
            // This line runs after either branch and uses LoadedDevice as it stands after the
            // switch or bounce.
            LoadedDevice.Actual.ShowDeviceOnboardingControl(PluginOnboardingInstallerStates.SCANNING);
            
        }

        public void RaiseMainWindowPluginNotInstalledClickedEvent(DeviceNavDestinations navTo)
        {
            // The navigation destination travels in the event args to whichever handlers of the
            // routed event read it.
            PluginNotInstalledClickedEventArgs newEventArgs = new PluginNotInstalledClickedEventArgs(navTo);
            RaiseEvent(newEventArgs);
        }
        #endregion

        #region {FnDeviceList Control}
        //////////Fn Device List updated

        //FnDeviceListUpdated
        #region routed event
        private void MainWindow_FnDeviceListUpdated(object sender, FnDeviceListChangeEventArgs e)
        {
            if (!_isIpcAvailable)
                RespondToIpcAvailable();
            if (LoadedDevice != null)
            {
                List<DeviceInfoSimple> deviceInfoList = new List<DeviceInfoSimple>();

                // When the manager sends no device list, the loaded device still receives an
                // update, and that update is an empty list.
                if (e.FnDeviceList.device_infos == null)
                {
                    DeviceInfoSimple item = new DeviceInfoSimple();
                }
                else
                {
                    foreach (DeviceIdNamePair di in e.FnDeviceList.device_infos)
                    {
                        DeviceInfoSimple simpleDevice = new DeviceInfoSimple(di.device_id, di.device_name);
                        deviceInfoList.Add(simpleDevice);
                    }
                }
                // The list is handed over even when it is empty, so the device's Fn device list
                // mirrors the latest message.
                LoadedDevice.UpdateFnDeviceList(deviceInfoList);
            }
        }

        /// <summary>
        /// Another accessor pair that routes += and -= to the window's routed-event handler list.
        /// </summary>
        public event FnDeviceListChangeEventHandler FnDeviceListChangeUpdated
        {
            add { AddHandler(FnDeviceListChangeUpdatedEvent, value); }
            remove { RemoveHandler(FnDeviceListChangeUpdatedEvent, value); }
        }

        public void RaiseFnDeviceListChangeUpdatedEvent(FnDeviceList fnDeviceList)
        {
            FnDeviceListChangeEventArgs newEventArgs = new FnDeviceListChangeEventArgs(fnDeviceList);
            RaiseEvent(newEventArgs);
        }
        #endregion
        #endregion

        #region Fn Key Compatibility Control
        //FnKeyCompatibilityUpdated

        #region routed event
        private void MainWindow_FnKeyCompatibilityUpdated(object sender, FnKeyCompatibilityChangeEventArgs e)
        {
            if (!_isIpcAvailable)
                RespondToIpcAvailable();
            if (LoadedDevice != null)
            {
                // A device id of 0 applies the compatibility flag to whichever device is loaded; a
                // nonzero id applies it only when it matches the loaded device.
                if (e.FnKeyCompatibility.device_id != 0)
                {
                    if (LoadedDevice.DeviceId == e.FnKeyCompatibility.device_id)
                    {
                        // Only compatible_pair equal to 1 shows the Fn configuration; any other
                        // value hides it.
                        LoadedDevice.Actual.ShowFnConfiguration = (e.FnKeyCompatibility.compatible_pair == 1);
                    }
                }
                else // set on all devices, global 
                {
                    LoadedDevice.Actual.ShowFnConfiguration = (e.FnKeyCompatibility.compatible_pair == 1);
                 }
            }
        }

        public event FnKeyCompatibilityChangeEventHandler FnKeyCompatibilityChangeUpdated
        {
            add { AddHandler(FnKeyCompatibilityChangeUpdatedEvent, value); }
            remove { RemoveHandler(FnKeyCompatibilityChangeUpdatedEvent, value); }
        }

        public void RaiseFnKeyCompatibilityChangeUpdatedEvent(FnKeyCompatibility fnKeyCompatibility)
        {
            FnKeyCompatibilityChangeEventArgs newEventArgs = new FnKeyCompatibilityChangeEventArgs(fnKeyCompatibility);
            RaiseEvent(newEventArgs);
        }
        #endregion
        #endregion

        ////////////////On Bootloader Plugin Install Complete///////
        //PluginInstalationState

        #region routed event

        private void MainWindow_PluginInstalationStateChanged(object sender, PluginInstalationStateEventArgs e)
        {
            // Installation results are forwarded only to a loaded device; without one the state
            // change is dropped.
            if (LoadedDevice != null)
            {
                LoadedDevice.PluginInstallationStateResults(e);
            }

        }

        public event PluginInstalationStateEventHandler PluginInstalationState
        {
            add { AddHandler(PluginInstalationStateEvent, value); }
            remove { RemoveHandler(PluginInstalationStateEvent, value); }
        }

        public void RaisePluginInstalationStateEvent(string guid, PluginInstalationState state)
        {
            // Carries the plugin guid and its new state to the handler above.
            PluginInstalationStateEventArgs newEventArgs = new PluginInstalationStateEventArgs(guid, state);
            RaiseEvent(newEventArgs);
        }
        #endregion

        ////////////////Plugin list from the manager (2010)///////
        //PluginListChange

        #region routed event

        /// <summary>
        /// Keeps the manager's plugin list in the core model and scans the plugin manifests again,
        /// so the pages, which read them through PluginManifestScanner, see installed and removed plugins.
        /// </summary>
        private void MainWindow_PluginListChanged(object sender, PluginListChangeEventArgs e)
        {
            GarlanixTracer.TraceInformation("MainWindow_PluginListChanged()");
            // A null list keeps the previous CoreModel.PluginList, but the manifests are rescanned
            // either way.
            if (e.PluginList != null)
            {
                CoreModel.PluginList = e.PluginList;
            }
            // A new scanner replaces the old one on every message, so pages that read
            // PluginManifestScanner afterwards see the plugin directory as it is now.
            PluginManifestScanner = new LanbeTro.Models.PluginApplicationScanner(DirectoryHelper.GetPluginDirectory());
        }

        public event PluginListChangeEventHandler PluginListChange
        {
            add { AddHandler(PluginListChangeEvent, value); }
            remove { RemoveHandler(PluginListChangeEvent, value); }
        }
        #endregion

        #region Login Control
        //USER LOGIN WITH EMAIL
        #region routed event
        public event UserLoginWithEmailUpdateEventHandler UserLoginWithEmailUpdate
        {
            add { AddHandler(UserLoginWithEmailUpdateEvent, value); }
            remove { RemoveHandler(UserLoginWithEmailUpdateEvent, value); }
        }

        private void MainWindow_UserLoginWithEmailUpdateEvent(object sender, UserLoginWithEmailResponseEventArgs e)
        {
            // The analytics event records every result code, including failures, as a number
            // string; for example, a 403 result is logged as "403".
            int resultCode = Convert.ToInt32(e.Data.result);
            UIToAnalytics.AddEvent("ui", "sso_login_result", resultCode.ToString());
            // Only a successful sign-in triggers the user-info request, whose reply fills the
            // profile through MainWindow_GetUserInfoUpdateEvent.
            if (e.Data.result == Calbelia.HttpStatusCodes.OK)
            {
                // successfully logged in on backend, get user info
                PostToMgr.SendGetUserInfo();
            }

            // The open login panel shows every result itself (and ends its spinner); without it,
            // only 403 asks the user to sign in.
            if (UserLoginLayer.IsLoginControlOpen)
            {
                UserLoginLayer.UserLoginWithEmailStatusResponse(e.Data);
            }
            else if ((int)e.Data.result == 403)
            {
                // not authenticated to backend, ask user to sign in.
                ShowModal(ModalTypes.Login, TryFindResource("SSO:Error:LogIn") as string, TryFindResource("SSO:Login") as string);
            }
            return;
        }

        public void RaiseUserLoginWithEmailUpdateEvent(UserLoginResponseMessage userLoginResponseMessage)
        {
            // Wraps the manager's sign-in reply so MainWindow_UserLoginWithEmailUpdateEvent
            // receives it.
            UserLoginWithEmailResponseEventArgs newEventArgs = new UserLoginWithEmailResponseEventArgs(userLoginResponseMessage);
            RaiseEvent(newEventArgs);
        }
        #endregion
        #endregion

        #region Social Login Control
        //USER LOGIN WITH SOCIAL
        private void MainWindow_UserLoginWithSocialUpdateEvent(object sender, UserLoginWithSocialResponseEventArgs e)
        {
            // Social sign-in logs and follows up the same way as the email path, but when the
            // login panel is closed its result is dropped, and a 403 shows no modal here.
            int resultCode = Convert.ToInt32(e.Data.result);
            UIToAnalytics.AddEvent("ui", "sso_login_result", resultCode.ToString());
            if (e.Data.result == Calbelia.HttpStatusCodes.OK)
            {
                // successfully logged in on backend, get user info
                PostToMgr.SendGetUserInfo();
            }

            if (UserLoginLayer.IsLoginControlOpen)
            {
                UserLoginLayer.UserLoginWithSocialStatusResponse(e.Data);
            }
            return;
        }

        public event UserLoginWithSocialUpdateEventHandler UserLoginWithSocialUpdate
        {
            add { AddHandler(UserLoginWithSocialUpdateEvent, value); }
            remove { RemoveHandler(UserLoginWithSocialUpdateEvent, value); }
        }

        public void RaiseUserLoginWithSocialUpdateEvent(GenericHttpResponseMessage genericHttpResponseMessage)
        {
            // Wraps the manager's social sign-in reply for
            // MainWindow_UserLoginWithSocialUpdateEvent.
            UserLoginWithSocialResponseEventArgs newEventArgs = new UserLoginWithSocialResponseEventArgs(genericHttpResponseMessage);
            RaiseEvent(newEventArgs);
        }
        #endregion

        #region Account replies
        // The replies to the account requests (4003-4008, 4014) are routed events raised on this
        // window; these relays hand them to the login and logout panels.
        public event GetUserInfoUpdateEventHandler GetUserInfoUpdate
        {
            // Like the other event pairs, these accessors attach subscribers to the window's
            // routed events for the account replies.
            add { AddHandler(GetUserInfoUpdateEvent, value); }
            remove { RemoveHandler(GetUserInfoUpdateEvent, value); }
        }

        public event UserCreateAccountUpdateEventHandler UserCreateAccountUpdate
        {
            add { AddHandler(UserCreateAccountUpdateEvent, value); }
            remove { RemoveHandler(UserCreateAccountUpdateEvent, value); }
        }

        public event UserForgotPasswordUpdateEventHandler UserForgotPasswordUpdate
        {
            add { AddHandler(UserForgotPasswordUpdateEvent, value); }
            remove { RemoveHandler(UserForgotPasswordUpdateEvent, value); }
        }

        public event UserLogoutUpdateEventHandler UserLogoutUpdate
        {
            add { AddHandler(UserLogoutUpdateEvent, value); }
            remove { RemoveHandler(UserLogoutUpdateEvent, value); }
        }

        public event UserResendVerificationEmailUpdateEventHandler UserResendVerificationEmailUpdate
        {
            add { AddHandler(UserResendVerificationEmailUpdateEvent, value); }
            remove { RemoveHandler(UserResendVerificationEmailUpdateEvent, value); }
        }

        public event ValidateUserUpdateEventHandler ValidateUserUpdate
        {
            add { AddHandler(ValidateUserUpdateEvent, value); }
            remove { RemoveHandler(ValidateUserUpdateEvent, value); }
        }

        public event GetEmailSubscriptionStatusResponseUpdateEventHandler GetEmailSubscriptionStatusResponseUpdate
        {
            add { AddHandler(GetEmailSubscriptionStatusResponseUpdateEvent, value); }
            remove { RemoveHandler(GetEmailSubscriptionStatusResponseUpdateEvent, value); }
        }

        private void MainWindow_GetUserInfoUpdateEvent(object sender, GetUserInfoResponseEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            // A reply without data changes nothing and is not forwarded to the login panel.
            if (e.Data == null)
            {
                return;
            }

            // The signed-in user fills the profile panel before the panel's own handler of this
            // event refreshes its view.
            if (e.Data.result == Calbelia.HttpStatusCodes.OK && e.Data.UserInfo != null)
            {
                UserLogoutLayer.UserFirstName = e.Data.UserInfo.GivenName;
                UserLogoutLayer.UserEmail = e.Data.UserInfo.Email;
                UserLogoutLayer.IsUserLoggedIn = true;
                IsUserLoggedIn = true;
                // Initials are the first character of the trimmed given name, upper-cased, so "
                // user" gives "U"; a blank or missing given name gives an empty string. A failed
                // reply leaves the existing profile values in place.
                UserInitials = string.IsNullOrWhiteSpace(e.Data.UserInfo.GivenName) ? string.Empty : e.Data.UserInfo.GivenName.Trim().Substring(0, 1).ToUpper();
            }

            // The login panel receives the reply only while it is open, whether or not the lookup
            // succeeded.
            if (UserLoginLayer.IsLoginControlOpen)
            {
                UserLoginLayer.GetUserInfoStatusResponse(e.Data);
            }
        }

        private void MainWindow_UserCreateAccountUpdateEvent(object sender, UserCreateAccountResponseEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            if (e.Data == null)
            {
                return;
            }
            // A created account is signed in on the backend, so user info is requested just as
            // after a successful sign-in.
            if (e.Data.result == Calbelia.HttpStatusCodes.OK)
            {
                // account created and signed in on backend, get user info
                PostToMgr.SendGetUserInfo();
            }
            // The panel receives every create-account result while open; when it is closed the
            // result is dropped.
            if (UserLoginLayer.IsLoginControlOpen)
            {
                UserLoginLayer.UserCreateAccountStatusResponse(e.Data);
            }
        }

        private void MainWindow_UserForgotPasswordUpdateEvent(object sender, UserForgotPasswordResponseEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            // Forgot-password replies have no effect when the login panel is closed or the data is
            // missing.
            if (e.Data != null && UserLoginLayer.IsLoginControlOpen)
            {
                UserLoginLayer.ForgotPasswordStatusResponse(e.Data);
            }
        }

        private void MainWindow_UserLogoutUpdateEvent(object sender, UserLogoutResponseEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            // Only a successful logout clears the signed-in and verified flags and the profile
            // fields, on both the window and the logout panel.
            if (e.Data != null && e.Data.result == Calbelia.HttpStatusCodes.OK)
            {
                UserLogoutLayer.IsUserLoggedIn = false;
                UserLogoutLayer.IsUserVerified = false;
                IsUserLoggedIn = false;
                IsUserVerified = false;
                UserInitials = string.Empty;
                UserLogoutLayer.UserFirstName = string.Empty;
                UserLogoutLayer.UserEmail = string.Empty;
                // The browser session of a social sign-in ends with the account's.
                UserLoginLayer.LogoutEvent();
            }
            // The logout panel is told the request finished whatever the result, even for missing
            // data, so its wait always ends.
            UserLogoutLayer.UserLogoutStatusResponse();
        }

        private void MainWindow_ValidateUserUpdateEvent(object sender, ValidateUserResponseEventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            if (e.Data == null)
            {
                return;
            }
            // Any result other than OK marks the user unverified on the panel and on the window.
            UserLogoutLayer.IsUserVerified = (e.Data.result == Calbelia.HttpStatusCodes.OK);
            IsUserVerified = UserLogoutLayer.IsUserVerified;
            // The profile panel waits for the user info after the verify status (its spinner
            // ends when that arrives).
            PostToMgr.SendGetUserInfo();
        }

        private void SsoOnboardingCtl_OnboardingCommand(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("Start");
            // The card's sign-in button proceeds to the login panel; closing it only closes it.
            OnboardingCommandEventArgs args = e as OnboardingCommandEventArgs;
            // Arguments of any other type, and commands other than Proceed, are ignored.
            if (args != null && args.CommandArg == OnboardingCommandEnum.Proceed)
            {
                ShowLogInScreen();
            }
        }
        #endregion
    }
}
