/*
 * Handles the messages that reach the main window as routed events: device enumeration start and
 * end, host switching and host info frames, DPI shifts, crosslink lists, core setting changes,
 * Flow multi-host messages and software update results. Each event has an add/remove wrapper over
 * AddHandler/RemoveHandler and a Raise method that builds its args and calls RaiseEvent. Most
 * handlers first call RespondToIpcAvailable when _isIpcAvailable is false, then update
 * window-level state (the host info dictionaries, the status collections, spinner and list
 * animations). Finally they pass the message to LoadedDevice when its device id matches. The
 * enumeration begin and end handlers share IsEnumerating, _firstEnumeration, _isDevListFading,
 * _bounceDeviceList and the heartbeat timer, so a begin is expected before its end.
 */
using Emoji;
using GarlanixEmoji;
using FenleRix.IPC.Message;
using FenleRix.IPC.Types;
using FenleRix.Models;
using FenleRix.Util;
using LanbeTro;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using FenleRix.Controls;
using Interactivity = System.Windows.Interactivity;
using MgrToUiMessages = FenleRix.Util.MgrToUiMessages;

namespace FenleRix
{
    public partial class MainWindow : Window, ICoreUI, INotifyPropertyChanged
    {
        #region LOAD/SAVE DEVICE INFO, EVENTS and more...

        /// <summary>
        /// Starts an enumeration pass unless one is already running. On the first enumeration it
        /// only sets IsEnumerating and asks for the receiver count. On later passes it starts the
        /// heartbeat and marks every receiver, device and shared status unavailable. It also fades
        /// out the device list when that list is on screen and tells the loaded page.
        /// EnumerateDeviceEnd then reads those flags to decide how to finish.
        /// </summary>
        private void MainWindow_EnumerateDeviceBegin(object sender, EnumerateDeviceBeginEventArgs e)
        {
            // Every handler in this file that begins with this check calls RespondToIpcAvailable
            // when the flag is false, before the message itself is handled.
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }

            if (IsEnumerating)
            {
                GarlanixTracer.TraceInformation("EnumerateDeviceBegin() - Already enumerating, returning!");
                return; // EnumerateDeviceEnd() will start us over...
            }

            // Set before any other work, so a second begin that arrives during this pass is
            // dropped by the check above.
            IsEnumerating = true;

            GarlanixTracer.TraceInformation(string.Format("EnumerateDeviceBegin() - FirstEnum: {0}, IsInDevSelView: {1}",
                _firstEnumeration, _isInDevSelView));

            if (!_firstEnumeration)
            {
                // Start the analytics heartbeat which watches for event that never trigger...
                _enumerationHeartbeat = new DispatcherTimer();
                // Ticks every 2 seconds until EnumerateDeviceEnd stops it, unhooks the tick and
                // nulls the field. A begin with no matching end leaves it ticking.
                _enumerationHeartbeat.Interval = TimeSpan.FromSeconds(2);
                _enumerationHeartbeat.Tick += _enumerationHeartbeat_Tick;
                _enumerationHeartbeat.Start();

                // Assume all devices and receivers disappeared
                foreach (ReceiverStatus receiverStatus in CoreReceiverStatusCollection)
                {
                    receiverStatus.IsAvailable = false;
                }
                foreach (UniqueDeviceStatus deviceStatus in CoreDeviceStatusCollection)
                {
                    // The chained assignment clears both IsAvailable and ConnectivityStatus.
                    // Battery state, charge level and level count are reset so the old readings
                    // are not shown while the pass runs.
                    deviceStatus.IsAvailable = deviceStatus.ConnectivityStatus = false;
                    deviceStatus.BatteryStatus = BatteryStatus.Unknown;
                    deviceStatus.ChargeLevel = 0;
                    deviceStatus.NumberofLevels = 0;
                }
                foreach (var deviceStatus in SharedDeviceStatusCollection)
                {
                    deviceStatus.IsAvailable = false;
                }

                // The fade only happens while the device selection view is visible.
                // _isDevListFading is set even when the storyboard resource is missing, and
                // EnumerateDeviceEnd reads it to choose a bounce or the spinner fade.
                if (_isInDevSelView)
                {
                    Storyboard fade =
                            DeviceListGrid.TryFindResource("FadeOutStoryboard") as Storyboard;
                    if (fade != null)
                    {
                        fade.Begin();
                    }
                    _isDevListFading = true;
                }


                // The loaded page is told of the begin only on later passes, not on the first
                // enumeration.
                if (LoadedDevice != null)
                    LoadedDevice.EnumerateDeviceBegin(e);
            }

            // Runs for every begin that was not dropped, including the first enumeration.
            GetUnifyingReceiverCount();
        }

        #region EnumerateDeviceBeginEvent


        /// <summary>
        /// Routed-event wrapper: subscribers are stored through AddHandler/RemoveHandler against
        /// EnumerateDeviceBeginEvent rather than in a delegate field.
        /// </summary>
        public event EnumerateDeviceBeginEventHandler EnumerateDeviceBegin
        {
            add { AddHandler(EnumerateDeviceBeginEvent, value); }
            remove { RemoveHandler(EnumerateDeviceBeginEvent, value); }
        }

        /// <summary>
        /// Builds default begin args and routes them through RaiseEvent to the handlers added with
        /// the wrapper above.
        /// </summary>
        public void RaiseEnumerateDeviceBeginEvent()
        {
            var eventArgs = new EnumerateDeviceBeginEventArgs();
            RaiseEvent(eventArgs);
        }

        #endregion
     
        /// <summary>
        /// Finishes an enumeration pass through one of three branches. On the first enumeration it
        /// clears both flags and checks the full load. In the device selection view during a pass,
        /// it refreshes missing devices and then bounces the list or fades the spinner, leaving
        /// IsEnumerating set. In any other case it fades a visible spinner, refreshes missing
        /// devices, clears IsEnumerating, removes unpaired devices and settles the view. All three
        /// branches then notify the loaded page and request Fn key data from the manager.
        /// </summary>
        private void MainWindow_EnumerateDeviceEnd(object sender, EnumerateDeviceEndEventArgs e)
        {
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }

            GarlanixTracer.TraceInformation(string.Format("EnumerateDeviceEnd() - firstEnum={0}, isEnumerating={1}, isInDevSelView={2}, devLoadCount={3}",
                _firstEnumeration, IsEnumerating, _isInDevSelView, _devLoadCount));

            // Marked completed on every end, whichever branch follows.
            PrimaryEnumerationStatus = PrimaryEnumerationStatus.Completed;

            // The timer exists only if a non-first begin created it. Unhooking the tick and
            // nulling the field lets the next begin start a fresh one.
            if (_enumerationHeartbeat != null)
            {
                _enumerationHeartbeat.Stop();
                _enumerationHeartbeat.Tick -= _enumerationHeartbeat_Tick;
                _enumerationHeartbeat = null;
            }

            // The first begin did not mark anything unavailable, so there is nothing to refresh.
            // IsEnumerating is cleared at once.
            if (_firstEnumeration)
            {
                IsEnumerating = false;
                _firstEnumeration = false;

                CheckFullLoadComplete(); // No spinner...
            }
            else if (IsEnumerating && _isInDevSelView)
            {
                // Any shared status still unavailable since the begin handler reset it has its
                // battery (with an empty string argument), connection and image refreshed.
                // Statuses marked available again are skipped.
                foreach (var deviceStatus in SharedDeviceStatusCollection)
                {
                    if (!deviceStatus.IsAvailable)
                    {
                        SmartUpdateBatteryStatus(deviceStatus.DeviceId, deviceStatus.ExtendedId, "");
                        SmartUpdateConnectionStatus(deviceStatus.DeviceId, deviceStatus.ExtendedId);
                        SmartUpdateDeviceImage(deviceStatus.DeviceId, deviceStatus.ExtendedId);
                    }
                }

                // If the list fade may still be running, the list is asked to bounce instead of
                // starting the spinner fade. IsEnumerating stays set until that fade completes
                // (EndEnumerationAfterFade), so a begin that arrives before then is dropped.
                _endEnumerationAfterFade = true;
                // Example: a begin in the selection view set _isDevListFading. If that flag is
                // still true here, it is cleared and _bounceDeviceList is set. Otherwise the
                // spinner's delayed fade is started.
                if (_isDevListFading)
                {
                    GarlanixTracer.TraceInformation("EnumerateDeviceEnd() - Still fading, changing to bounce instead"); 
                    _isDevListFading = false;
                    _bounceDeviceList = true;
                }
                else
                {
                    GarlanixTracer.TraceInformation("EnumerateDeviceEnd() - Already faded, starting DelayedFadeOutStoryboard on spinner");
                    // If the spinner has no DelayedFadeOutStoryboard resource, the device list
                    // view is shown directly.
                    Storyboard fade = SpinnerLayer.TryFindResource("DelayedFadeOutStoryboard") as Storyboard;
				    GarlanixTracer.TraceInformation("MainWindow_EnumerateDeviceEnd SpinnerLayer DelayedFadeOutStoryboard");
                    if (fade != null)
                    {
				    
                        fade.Begin();
                    }
                    else
                    {
                        ShowDeviceListView(false, true);
                    }
                }

            }
            else
            {
                // The quick fade is looked up every time but started only when the spinner is
                // visible. A hidden spinner is left alone.
                Storyboard fade = SpinnerLayer.TryFindResource("QuickFadeOutStoryboard") as Storyboard;
			    GarlanixTracer.TraceInformation("MainWindow_EnumerateDeviceEnd SpinnerLayer QuickFadeOutStoryboard");
                if (SpinnerLayer.Visibility == Visibility.Visible)
                {
                    if (fade != null)
                    {
				    
                        fade.Begin();
                    }
                }

                foreach (var deviceStatus in SharedDeviceStatusCollection)
                {
                    if (!deviceStatus.IsAvailable)
                    {
                        SmartUpdateBatteryStatus(deviceStatus.DeviceId, deviceStatus.ExtendedId, "");
                        SmartUpdateConnectionStatus(deviceStatus.DeviceId, deviceStatus.ExtendedId);
                        SmartUpdateDeviceImage(deviceStatus.DeviceId, deviceStatus.ExtendedId);
                    }
                }

                // In this branch the pass ends here, before unpaired devices are removed. This
                // differs from the selection view branch, which keeps IsEnumerating set until its
                // fade completes.
                IsEnumerating = false;
                RemoveUnpairedDevices();

                // Only a positive load count is reset to 0. A count of zero or below is left as it
                // is.
                if (_devLoadCount > 0)
                {
                    _devLoadCount = 0;
                }
                // This may have happened if the user was clicking and clicking and clicking too fast - loaded last one and
                // this one returned with stale data - which we want to ignore...

                if (!_isFullLoadComplete)
                {
                    // Before the full load has completed, the end of a pass rechecks it with
                    // false. After it has completed and no device page is loaded, the device list
                    // view is shown.
                    CheckFullLoadComplete(false);
                }
                else if (LoadedDevice == null)
                {
                    ShowDeviceListView(false, true);
                }
            }


            // Runs after all three branches, so the loaded page sees every end, including the
            // first enumeration's.
            if (LoadedDevice != null)
                LoadedDevice.EnumerateDeviceEnd(e);

            // Each end of enumeration asks the manager for the Fn key supported devices and for
            // the compatible pair, with 0 as the argument.
            PostToMgr.SendGetFnKeySupportedDevices();
            PostToMgr.SendGetFnKeyCompatiblePair(0);
        }

        #region EnumerateDeviceEndEvent


        public event EnumerateDeviceEndEventHandler EnumerateDeviceEnd
        {
            add { AddHandler(EnumerateDeviceEndEvent, value); }
            remove { RemoveHandler(EnumerateDeviceEndEvent, value); }
        }

        public void RaiseEnumerateDeviceEndEvent()
        {
            var eventArgs = new EnumerateDeviceEndEventArgs();
            RaiseEvent(eventArgs);
        }

        #endregion

        #region Host Switch Status

        /// <summary>
        /// Keeps the latest HostInfo for each device id, replacing any earlier frame for the same
        /// id. It refreshes the loaded page only when that page implements IDeviceHostInfoUpdate
        /// and both the device id and the unit id match. Example: a frame for device 5 unit 2 while
        /// device 5 unit 3 is loaded is cached but not forwarded.
        /// </summary>
        private void MainWindow_HostSwitchUpdated(object sender, HostSwitchUpdatedEventArgs e)
        {
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }

            // Created on the first frame, so the dictionary stays null until a host switch message
            // has arrived.
            if (HostSwitchDict == null)
            {
                HostSwitchDict = new Dictionary<uint, MgrToUiMessages.HostInfo>();
            }

            if (HostSwitchDict.ContainsKey(e.Data.device_id))
            {
                HostSwitchDict[e.Data.device_id] = e.Data; // Update existing
            }
            else
            {
                HostSwitchDict.Add(e.Data.device_id, e.Data); // Add new
            }

            if (LoadedDevice != null
                && LoadedDevice is IDeviceHostInfoUpdate
                && e.Data.device_id == LoadedDevice.DeviceId
                && e.Data.unit_id == LoadedDevice.Actual.UnitId)
            {
                (LoadedDevice as IDeviceHostInfoUpdate).DeviceHostInfoUpdate(e.Data.device_id, e.Data.unit_id, true);
            }
        }

        #region HostSwitchUpdatedEvent


        /// <summary>
        /// Routed-event wrapper over HostSwitchUpdatedEvent.
        /// </summary>
        public event HostSwitchUpdatedEventHandler HostSwitchUpdated
        {
            add { AddHandler(HostSwitchUpdatedEvent, value); }
            remove { RemoveHandler(HostSwitchUpdatedEvent, value); }
        }

        public void RaiseHostSwitchUpdatedEvent(uint devId, bool stat)
        {
            var eventArgs = new HostSwitchUpdatedEventArgs();
            RaiseEvent(eventArgs);
        }

        #endregion


        #endregion

        #region DPI Shift Status events
        /// <summary>
        /// Runs UpdateDpiChannels for every DPI shift message. It then passes the args to the
        /// loaded page only when its device id matches and it implements IMouseUI. A matching
        /// device that is not a mouse page gets nothing.
        /// </summary>
        private void MainWindow_DpiShiftUpdated(object sender, DpiShiftUpdatedEventArgs e)
        {
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }

            GarlanixTracer.TraceInformation(string.Format("MainWindow_DpiShiftUpdated() - Dev: {0}, GUID: {1}, FromUser: {2}",
                e.DeviceId, e.ProfileGuid, e.FromUser));

            // Make sure we are on the dpi screen already...
            UpdateDpiChannels();

            if (LoadedDevice != null
              && LoadedDevice.DeviceId == e.DeviceId)
            {
                GarlanixTracer.TraceInformation("MainWindow_DpiShiftUpdated() - Loaded device is a mouse with matching ID");
                IMouseUI mouseModel = LoadedDevice as IMouseUI;
                if (mouseModel != null)
                {
                    mouseModel.DpiShiftUpdated(e);
                }
            }
        }

        #region DpiShiftUpdatedEvent
        /// <summary>
        /// Routed-event wrapper over DpiShiftUpdatedEvent.
        /// </summary>
        public event DpiShiftUpdatedEventHandler DpiShiftUpdated
        {
            add { AddHandler(DpiShiftUpdatedEvent, value); }
            remove { RemoveHandler(DpiShiftUpdatedEvent, value); }
        }
        public void RaiseDpiShiftUpdatedEvent(uint devId, bool stat)
        {
            var eventArgs = new DpiShiftUpdatedEventArgs();
            RaiseEvent(eventArgs);
        }
        #endregion

        #endregion

        #region Receiver Open Lock Error Changed


        /// <summary>
        /// Only the routed event and its raise method are shown here. The raise method carries the
        /// lock state, the error, the parent receiver id, the slot number, the device id and the
        /// device name into the args.
        /// </summary>
        public event ReceiverOpenLockErrorEventHandler ReceiverOpenLockError
        {
            add { AddHandler(ReceiverOpenLockErrorEvent, value); }
            remove { RemoveHandler(ReceiverOpenLockErrorEvent, value); }
        }

        public void RaiseReceiverOpenLockErrorEvent(OpenLockState state, OpenLockError error, string parentReceiverId, string slotNumber, uint deviceId, string deviceName)
        {
            var eventArgs = new ReceiverOpenLockErrorEventArgs(state, error, parentReceiverId, slotNumber, deviceId, deviceName);
            RaiseEvent(eventArgs);
        }

        #endregion

        #region Crosslink Changed
        /// <summary>
        /// Turns the crosslinked device names into one readable string for DeviceList, keeps the
        /// message in _xlinkDevices and opens the CrosslinkDevices modal. An empty device array
        /// returns early: no modal is shown and DeviceList keeps its old text.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void MainWindow_CrosslinkDevicesUpdated(object sender, CrosslinkDevicesUpdatedEventArgs e)
        {
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }

            if (e.Data.devices.Length < 1)
            {
                // NO DEVICES...
                return;
            }

            var sb = new StringBuilder();
            // Separators go before every name but the first. The last one is AndSeparator and the
            // others are CommaSeparator. Example: A, B, C gives A + comma + B + and + C. Two names
            // give A + and + B. One name gives only A. A missing resource yields null, which
            // Append adds as nothing.
            for (var i = 0; i < e.Data.devices.Length; i++)
            {
                if (i > 0)
                {
                    if (i < (e.Data.devices.Length - 1))
                    {
                        sb.Append(TryFindResource("CommaSeparator") as string);
                    }
                    else
                    {
                        sb.Append(TryFindResource("AndSeparator") as string);
                    }
                }
                sb.Append(e.Data.devices[i].device_name);
            }

            // The string is set before the modal opens, so the modal can show the current list.
            DeviceList = sb.ToString();
            _xlinkDevices = e.Data;
            ShowModal(ModalTypes.CrosslinkDevices, null, "");
        }


        #region CrosslinkDevicesUpdatedEvent


        /// <summary>
        /// Routed-event wrapper over CrosslinkDevicesUpdatedEvent.
        /// </summary>
        public event CrosslinkDevicesEventHandler CrosslinkDevicesUpdated
        {
            add { AddHandler(CrosslinkDevicesUpdatedEvent, value); }
            remove { RemoveHandler(CrosslinkDevicesUpdatedEvent, value); }
        }

        /// <summary>
        /// Wraps the manager's crosslink device list in the event args and routes it to the
        /// subscribers.
        /// </summary>
        public void RaiseCrosslinkDevicesUpdatedEvent(MgrToUiMessages.CrosslinkDevices devs)
        {
            var eventArgs = new CrosslinkDevicesUpdatedEventArgs(devs);
            RaiseEvent(eventArgs);
        }

        #endregion

        #endregion

        #region KirosCrosslink Changed
        /// <summary>
        /// Works like the crosslink handler, but the joined names go to KirosNPIDeviceList, the
        /// message goes to _xkirosLinkDevices, and the KirosNPICrosslinkDevices modal opens with
        /// null as its last argument. An empty device array shows nothing.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void MainWindow_KirosCrosslinkDevicesUpdated(object sender, KirosCrosslinkDevicesUpdatedEventArgs e)
        {
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }

            if (e.Data.devices.Length < 1)
            {
                // NO DEVICES...
                return;
            }

            var sb = new StringBuilder();
            // Same separator rule as the crosslink list: comma between names and the and separator
            // before the last one.
            for (var i = 0; i < e.Data.devices.Length; i++)
            {
                if (i > 0)
                {
                    if (i < (e.Data.devices.Length - 1))
                    {
                        sb.Append(TryFindResource("CommaSeparator") as string);
                    }
                    else
                    {
                        sb.Append(TryFindResource("AndSeparator") as string);
                    }
                }
                sb.Append(e.Data.devices[i].device_name);
            }

            KirosNPIDeviceList = sb.ToString();
            _xkirosLinkDevices = e.Data;
            ShowModal(ModalTypes.KirosNPICrosslinkDevices, null, null);
        }


        #region KirosCrosslinkDevicesUpdatedEvent


        /// <summary>
        /// Routed-event wrapper over KirosCrosslinkDevicesUpdatedEvent.
        /// </summary>
        public event KirosCrosslinkDevicesEventHandler KirosCrosslinkDevicesUpdated
        {
            add { AddHandler(KirosCrosslinkDevicesUpdatedEvent, value); }
            remove { RemoveHandler(KirosCrosslinkDevicesUpdatedEvent, value); }
        }

        public void RaiseKirosCrosslinkDevicesUpdatedEvent(MgrToUiMessages.KirosCrosslinkDevices devs)
        {
            var eventArgs = new KirosCrosslinkDevicesUpdatedEventArgs(devs);
            RaiseEvent(eventArgs);
        }

        #endregion

        #endregion

        #region CoreSettingsUpdated
        /// <summary>
        /// Global options are reloaded for every message. The device-specific reload runs only when
        /// a shared status has the message's device id.
        /// </summary>
        private void MainWindow_CoreSettingsUpdated(object sender, CoreSettingsUpdatedEventArgs e)
        {
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }
            // Core's global settings changed.
            //
            // If we're looking at that device now, 
            // re-load the settings for that device
            // and send the relevant messages to the device hardware.
            _coreModel.ReloadGlobalOptions();

            // Takes the first status with a matching device id. If none matches, only the global
            // reload above takes effect.
            var ss = SharedDeviceStatusCollection.FirstOrDefault(x => x.DeviceId == e.Device_id);
            if (ss != null)
            {
                // We're hoping that in the future the MouseModel will be free
                // of state. In that future, we won't have to reload, 
                // we'd just have to send messages.
                if (e.Profile_id == "")
                {
                    // An empty profile id reloads the whole device model. Any other id reloads
                    // only that application profile.
                    ss.DeviceInstance.DeviceModel.ReloadDevice();
                }
                else
                {
                    ss.DeviceInstance.DeviceModel.ReloadAppProfile(e.Profile_id);
                }
            }
        }

        #region CoreSettingsUpdatedEvent

        /// <summary>
        /// This is raised when core has changed global settings,
        /// including efficacies.
        /// </summary>

        public event CoreSettingsUpdatedEventHandler GlobalSettingsUpdated
        {
            // Exposed as GlobalSettingsUpdated, but it adds and removes handlers on
            // CoreSettingsUpdatedEvent.
            add { AddHandler(CoreSettingsUpdatedEvent, value); }
            remove { RemoveHandler(CoreSettingsUpdatedEvent, value); }
        }

        /// <summary>
        /// Carries the device id and profile id, which the handler above uses to choose between a
        /// device reload and a profile reload.
        /// </summary>
        public void RaisCoreSettingsUpdatedEvent(uint device_id, string profile_id)
        {
            var eventArgs = new CoreSettingsUpdatedEventArgs(device_id, profile_id);
            RaiseEvent(eventArgs);
        }

        #endregion

        #endregion

        #region Host Info 1815: The Awesome Host Info 1815

        /// <summary>
        /// Caches the latest 1815 frame per device id, as the host switch handler does. Forwarding
        /// is looser here: a loaded page whose UnitId is 0 accepts any frame for its device id.
        /// Example: with UnitId 0 loaded, a frame with unit 4 is forwarded. With UnitId 3 loaded,
        /// the same frame is only cached.
        /// </summary>
        private void MainWindow_HostInfo1815(object sender, HostInfo1815EventArgs e)
        {
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }

            if (HostInfo1815Dict == null)
            {
                HostInfo1815Dict = new Dictionary<uint, MgrToUiMessages.HostInfo1815Frame>();
            }

            if (HostInfo1815Dict.ContainsKey(e.Data.device_id))
            {
                HostInfo1815Dict[e.Data.device_id] = e.Data; // Update existing
            }
            else
            {
                HostInfo1815Dict.Add(e.Data.device_id, e.Data); // Add new
            }

            if (LoadedDevice != null
                && LoadedDevice is IDeviceHostInfoUpdate
                && e.Data.device_id == LoadedDevice.DeviceId)
            {
                if (e.Data.unit_id == LoadedDevice.Actual.UnitId || LoadedDevice.Actual.UnitId == 0)
                {
                    (LoadedDevice as IDeviceHostInfoUpdate).DeviceHostInfoUpdate(e.Data.device_id, e.Data.unit_id, true);
                }
            }
        }

        #region HostInfo1815UpdatedEvent


        /// <summary>
        /// Routed-event wrapper over HostInfo1815Event.
        /// </summary>
        public event HostInfo1815EventHandler HostInfo1815
        {
            add { AddHandler(HostInfo1815Event, value); }
            remove { RemoveHandler(HostInfo1815Event, value); }
        }

        public void RaiseHostInfo1815Event()
        {
            var eventArgs = new HostInfo1815EventArgs();
            RaiseEvent(eventArgs);
        }

        #endregion

        #endregion

        #region HostInfo4531

        /// <summary>
        /// Same cache-then-forward pattern for 4531 frames, kept in their own dictionary. The
        /// device id and the unit id must both match the loaded page before it is refreshed.
        /// </summary>
        private void MainWindow_HostInfo4531(object sender, HostInfo4531EventArgs e)
        {
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }

            if (HostInfo4531Dict == null)
            {
                HostInfo4531Dict = new Dictionary<uint, MgrToUiMessages.HostInfo4531Frame>();
            }

            if (HostInfo4531Dict.ContainsKey(e.Data.device_id))
            {
                HostInfo4531Dict[e.Data.device_id] = e.Data; // Update existing
            }
            else
            {
                HostInfo4531Dict.Add(e.Data.device_id, e.Data); // Add new
            }

            if (LoadedDevice != null
                && LoadedDevice is IDeviceHostInfoUpdate
                && e.Data.device_id == LoadedDevice.DeviceId
                && e.Data.unit_id == LoadedDevice.Actual.UnitId)
            {
                (LoadedDevice as IDeviceHostInfoUpdate).DeviceHostInfoUpdate(e.Data.device_id, e.Data.unit_id, true);
            }
        }

        #region HostInfo4531UpdatedEvent


        /// <summary>
        /// Routed-event wrapper over HostInfo4531Event.
        /// </summary>
        public event HostInfo4531EventHandler HostInfo4531
        {
            add { AddHandler(HostInfo4531Event, value); }
            remove { RemoveHandler(HostInfo4531Event, value); }
        }

        public void RaiseHostInfo4531Event()
        {
            var eventArgs = new HostInfo4531EventArgs();
            RaiseEvent(eventArgs);
        }

        #endregion

        #endregion

        #region Multi-Host Switching

        // Handles the incoming flow host information frame: stores it in the flow host info dict and notifies the loaded device of the event
        private void MainWindow_FlowHostInfo(object sender, FlowHostInfoEventArgs e)
        {
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }

            if (FlowHostInfoDict == null)
            {
                FlowHostInfoDict = new Dictionary<string, MgrToUiMessages.FlowHostInfoFrame>();
            }

            // Flow frames are keyed by the string GenerateFlowId returns for the device and unit
            // ids, not by device id alone. The test connection and connection status handlers use
            // the same key to find this frame.
            string flowId = GenerateFlowId(e.Data.device_id, e.Data.unit_id);

            if (FlowHostInfoDict.ContainsKey(flowId))
            {
                FlowHostInfoDict[flowId] = e.Data; // Update existing
            }
            else
            {
                FlowHostInfoDict.Add(flowId, e.Data); // Add new
            }

            GarlanixTracer.TraceInformation(string.Format("MainWindow_FlowHostInfo() - FlowHostInfoDict received for flow id : " + flowId));

            // Forwarding here checks only the device id and passes the frame's unit id on, so the
            // loaded page is refreshed for any unit of that device.
            if (LoadedDevice != null
                && LoadedDevice is IDeviceHostInfoUpdate
                && LoadedDevice.DeviceId == e.Data.device_id)
            {

                // When the loaded page's host search control is open, it verifies discovery before
                // the page refreshes its Flow host information.
                if ((LoadedDevice is DeviceBase) && ((DeviceBase)(LoadedDevice)).HostSearchCtl.IsHostSearchControlOpen)
                {
                    ((DeviceBase)(LoadedDevice)).HostSearchCtl.VerifyHostDiscovery();
                }

                (LoadedDevice as IDeviceHostInfoUpdate).DeviceHostFlowInfoUpdate(e.Data.device_id, e.Data.unit_id);
            }
        }

        /// <summary>
        /// Joins the Flow jobs to the window: the manager's Flow messages reach their handlers and
        /// the four screen edge highlights are created (hidden). Called once from the constructor.
        /// </summary>
        private void InitializeFlow()
        {
            GarlanixTracer.TraceInformation("MainWindow.InitializeFlow()");
            // The four Flow handlers are attached here. Flow messages raised before this method
            // runs reach no handler in this window.
            FlowHostInfo += MainWindow_FlowHostInfo;
            FlowTestConnection += MainWindow_FlowTestConnection;
            FlowDiscoveryStatus += MainWindow_FlowDiscoveryStatus;
            FlowHostConnectionStatus += MainWindow_FlowHostConnectionStatus;

            // Each edge highlight window is created for its screen side with the same
            // FlowScreenEdgeSize.
            bottomEdgeHighlight = new Controls.Flow.FlowScreenEdgeHighlightWindow(Side.Bottom, FlowScreenEdgeSize);
            topEdgeHighlight = new Controls.Flow.FlowScreenEdgeHighlightWindow(Side.Top, FlowScreenEdgeSize);
            leftEdgeHighlight = new Controls.Flow.FlowScreenEdgeHighlightWindow(Side.Left, FlowScreenEdgeSize);
            rightEdgeHighlight = new Controls.Flow.FlowScreenEdgeHighlightWindow(Side.Right, FlowScreenEdgeSize);
            // The highlights are windows of their own: they close with this window so they don't
            // keep the program running.
            Closed += (sender, e) =>
            {
                bottomEdgeHighlight.Close();
                topEdgeHighlight.Close();
                leftEdgeHighlight.Close();
                rightEdgeHighlight.Close();
            };
        }

        #region HostInfoFlowUpdatedEvent


        /// <summary>
        /// Routed-event wrapper over FlowHostInfoEvent.
        /// </summary>
        public event FlowHostInfoEventHandler FlowHostInfo
        {
            add { AddHandler(FlowHostInfoEvent, value); }
            remove { RemoveHandler(FlowHostInfoEvent, value); }
        }

        public void RaiseFlowHostInfoEvent()
        {
            var eventArgs = new FlowHostInfoEventArgs();
            RaiseEvent(eventArgs);
        }

        #endregion

        #region FlowStopped


        /// <summary>
        /// Exposed as FlowStopped and stored against FlowStoppedInfoEvent. No handler for it is
        /// attached in InitializeFlow.
        /// </summary>
        public event FlowStoppedEventHandler FlowStopped
        {
            add { AddHandler(FlowStoppedInfoEvent, value); }
            remove { RemoveHandler(FlowStoppedInfoEvent, value); }
        }

        public void RaiseFlowStoppedEvent()
        {
            var eventArgs = new FlowStoppedEventArgs();
            RaiseEvent(eventArgs);
        }

        #endregion

        // Method that handles the event arguments passed when Host testing is used, responding upon completion of testing
        private void MainWindow_FlowTestConnection(object sender, FlowTestConnectionStatusEventArgs e)
        {
            // Records a successful manual host test only when all of these hold: the loaded page
            // matches the device id, status is 1, the host name is not blank, a Flow frame is
            // cached for the flow id, and host_index is inside that frame's host list. Example:
            // with 3 hosts cached, index 2 is updated and index 3 is ignored.
            GarlanixTracer.TraceInformation(string.Format("MainWindow_FlowTestConnection() - method called for Device : {0:x} and unit : {1:x}", e.Data.device_id, e.Data.unit_id));
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }

            // Created here as well, so the ContainsKey check below can run before any Flow host
            // frame has arrived. In that case the lookup fails and nothing is updated.
            if (FlowHostInfoDict == null)
            {
                FlowHostInfoDict = new Dictionary<string, MgrToUiMessages.FlowHostInfoFrame>();
            }

            string flowId = GenerateFlowId(e.Data.device_id, e.Data.unit_id);

            if (LoadedDevice != null
                && LoadedDevice is IDeviceHostInfoUpdate
                && LoadedDevice.DeviceId == e.Data.device_id
                && e.Data.status == 1    
                && !(String.IsNullOrWhiteSpace(e.Data.host_name))
                && FlowHostInfoDict.ContainsKey(flowId)
                && FlowHostInfoDict[flowId].hostsinfos.Count() > e.Data.host_index)
            {

                // The tested host's name is written into the cached entry for its index before the
                // loaded page is told to refresh.
                FlowHostInfoDict[flowId].hostsinfos[(int)e.Data.host_index].host_name = e.Data.host_name;
                GarlanixTracer.TraceInformation(string.Format("MainWindow_FlowTestConnection() - successful manual connection to host : {0} and host name : {1}", e.Data.host_index, e.Data.host_name));
                (LoadedDevice as IDeviceHostInfoUpdate).DeviceHostFlowInfoUpdate(e.Data.device_id, e.Data.unit_id);
            }
        }

        #region FlowTestConnectionEvent


        /// <summary>
        /// Routed-event wrapper over FlowTestConnectionEvent.
        /// </summary>
        public event FlowTestConnectionEventHandler FlowTestConnection
        {
            add { AddHandler(FlowTestConnectionEvent, value); }
            remove { RemoveHandler(FlowTestConnectionEvent, value); }
        }

        public void RaiseFlowTestConnectionEvent()
        {
            var eventArgs = new FlowTestConnectionStatusEventArgs();
            RaiseEvent(eventArgs);
        }

        #endregion

        // Discovery status of a unit: the loaded page refreshes its Flow hosts
        private void MainWindow_FlowDiscoveryStatus(object sender, FlowDiscoveryStatusEventArgs e)
        {
            GarlanixTracer.TraceInformation(string.Format("MainWindow_FlowDiscoveryStatus() - method called for Device : {0:x} and unit : {1:x}", e.Data.device_id, e.Data.unitId));
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }

            // No cache is touched here. A matching device id is enough to refresh the loaded page,
            // using the message's unitId.
            if (LoadedDevice != null
                && LoadedDevice is IDeviceHostInfoUpdate
                && LoadedDevice.DeviceId == e.Data.device_id)
            {
                (LoadedDevice as IDeviceHostInfoUpdate).DeviceHostFlowInfoUpdate(e.Data.device_id, e.Data.unitId);
            }
        }

        #region FlowDiscoveryStatusUpdatedEvent


        /// <summary>
        /// Routed-event wrapper over FlowDiscoveryStatusEvent.
        /// </summary>
        public event FlowDiscoveryStatusEventHandler FlowDiscoveryStatus
        {
            add { AddHandler(FlowDiscoveryStatusEvent, value); }
            remove { RemoveHandler(FlowDiscoveryStatusEvent, value); }
        }

        public void RaiseFlowDiscoveryStatusEvent()
        {
            var eventArgs = new FlowDiscoveryStatusEventArgs();
            RaiseEvent(eventArgs);
        }

        #endregion


        // Event handler to parse incoming connection status updates
        private void MainWindow_FlowHostConnectionStatus(object sender, FlowHostConnectionStatusEventArgs e)
        {
            GarlanixTracer.TraceInformation(string.Format("MainWindow_FlowHostConnectionStatus() - method called for Device : {0:x} and unit : {1:x}", e.Data.device_id, e.Data.unit_id));
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }

            if (FlowHostInfoDict == null)
            {
                FlowHostInfoDict = new Dictionary<string, MgrToUiMessages.FlowHostInfoFrame>();
            }

            string flowId = GenerateFlowId(e.Data.device_id, e.Data.unit_id);

            // Connection updates are passed on only after a Flow host frame for this device and
            // unit has been cached by MainWindow_FlowHostInfo. Before that they are ignored.
            if (LoadedDevice != null
                && LoadedDevice is IDeviceHostInfoUpdate
                && LoadedDevice.DeviceId == e.Data.device_id
                && FlowHostInfoDict.ContainsKey(flowId))
            {
                (LoadedDevice as IDeviceHostInfoUpdate).DeviceConnectionStatusUpdate(flowId, e.Data.device_disabled);
                // After the device-wide disabled flag, each channel's status is sent separately.
                // Any nonzero status counts as connected: a status of 2 becomes true and 0 becomes
                // false.
                foreach (MgrToUiMessages.FlowHostConnectionStatusInfo status in e.Data.status_info)
                {
                    UInt32 channel = status.channel;
                    bool statusVal = (status.status != 0);
                    (LoadedDevice as IDeviceHostInfoUpdate).HostConnectionStatusUpdate(flowId, channel, statusVal);
                }
            }

        }

        #region FlowHostConnectionStatusEvent

        /// <summary>
        /// Routed-event wrapper over FlowHostConnectionStatusEvent.
        /// </summary>
        public event FlowHostConnectionStatusEventHandler FlowHostConnectionStatus
        {
            add { AddHandler(FlowHostConnectionStatusEvent, value); }
            remove { RemoveHandler(FlowHostConnectionStatusEvent, value); }
        }

        public void RaiseFlowHostConnectionStatusEvent()
        {
            var eventArgs = new FlowHostConnectionStatusEventArgs();
            RaiseEvent(eventArgs);
        }

        #endregion



        #endregion

        #region SoftwareUpdates

        /// <summary>
        /// Results for ExistingPackages are handled here and never reach the loaded page. Install
        /// complete clears the pending flag and checks the full load. ReadyForInstallation sets the
        /// flag and shows the pending update dialog after the spinner fades. Any other result
        /// clears the flag and checks the full load. Other update ids go straight to LoadedDevice.
        /// </summary>
        private void MainWindow_SoftwareUpdateResults(object sender, SoftwareUpdateResultsEventArgs e)
        {
            if (!_isIpcAvailable)
            {
                RespondToIpcAvailable();
            }

            if (e.SwId == SoftwareUpdateId.ExistingPackages)
            {
                if (SoftwareUpdateResult.PendingUpdatesInstallComplete == e.Result)
                {
                    _hasPendingUpdates = false;
                    CheckFullLoadComplete();
                    return; // No spinner...
                }

                // _hasPendingUpdates is a nullable bool. Here it becomes true only for
                // ReadyForInstallation and false for every other result.
                _hasPendingUpdates = (e.Result == SoftwareUpdateResult.ReadyForInstallation);

                if (_hasPendingUpdates.Value)
                {
                    // So rare - we need to show the dialog - but this all happens so fast that even tho
                    // the spinner starts, we don't see it...  So lets just immediately fade it out the spinner
                    // then show the pending update dialog in the animated completed event.
                    _postSpinnerCall = ShowPendingUpdateDialog;
                    // _postSpinnerCall is set before the fade starts, so it is ready when the fade
                    // finishes.
                    Storyboard fade = SpinnerLayer.TryFindResource("FadeOutStoryboard") as Storyboard;
				   GarlanixTracer.TraceInformation("MainWindow_SoftwareUpdateResults SpinnerLayer FadeOutStoryboard");
                    if (fade != null)
                    {
				   
                        fade.Begin();
                    }
                    else
                    {
                        // Without the fade resource, the spinner is hidden and the dialog call
                        // runs at once instead of after an animation.
                        SpinnerLayer.Visibility = Visibility.Hidden;
                        _postSpinnerCall();
                    }
                    return;
                }
                else
                {
                    CheckFullLoadComplete();
                    return; // No spinner...
                }
            }

            // Update results for any other id go to the loaded page, if one is loaded.
            if (LoadedDevice != null)
                LoadedDevice.SoftwareUpdates(e);
        }
        #endregion

        #endregion
    }
}
