/*
 * Backs the Flow settings page of one mouse device. It takes a DeviceMouseBase from its
 * DataContext and turns clicks, checkbox changes and list selections into calls on that device,
 * its GlobalFlowSettings, and its CoreWindow.Actual main window. Handlers that change a host or a
 * global Flow setting first update the settings object and then hand the value to a main-window
 * method that passes it on or saves it. The global-setting changes also raise GlobalRevision.
 * Several handlers queue main-window work on its Dispatcher instead of running it inline. Most
 * handlers dereference _mouseDevice without a null check, so they rely on the DataContext having
 * been a DeviceMouseBase first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using FenleRix;
using FenleRix.Models;

using LanbeTro;
using FenleRix.Util;



namespace FenleRix.Controls.Flow
{
    public partial class FlowConfigurationControl : UserControl
    {
        /// <summary>
        /// The device this page edits. It is set only in DataContextChanged, and a DataContext of
        /// another type leaves the previous device in place.
        /// </summary>
        DeviceMouseBase _mouseDevice;

        /// <summary>
        /// Counts DebugButton_Click presses and wraps back to 0 on the fifth one.
        /// </summary>
        int _debugCounter;

        public FlowConfigurationControl()
        {
            InitializeComponent();

            // Subscribed so the device is picked up whenever the DataContext is set or replaced
            // after construction, not only once.
            this.DataContextChanged += FlowConfigurationControl_DataContextChanged;
        }

        private void FlowConfigurationControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The page and its FlowTutorial tour control are both pointed at the same device, so
            // they stay in step on each DataContext change.
            DeviceMouseBase dmb = DataContext as DeviceMouseBase;
            if (dmb != null)
            {
                _mouseDevice = dmb;
                FlowTutorial.DeviceUI = dmb;
            }
        }

        private void FlowConfigurationControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The Flow tour plays when the page is shown until a discovery has succeeded once
            // (HostSearchControl.ConnectionSucceeded clears ShowFlowTutorial). It starts after
            // the tour control has loaded its storyboards.
            if (IsVisible && _mouseDevice != null && _mouseDevice.GlobalFlowSettings != null
                && _mouseDevice.GlobalFlowSettings.ShowFlowTutorial && !_mouseDevice.GlobalFlowSettings.IsFlowEnabled)
            {
                // Background priority ranks below layout and rendering on the dispatcher, so
                // StartTutorial runs after the visibility change has been processed rather than
                // inside it.
                Dispatcher.BeginInvoke(new Action(FlowTutorial.StartTutorial), DispatcherPriority.Background);
            }
        }

        private void FlowIntroduction_EnableFlow(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation($"FlowConfigurationControl.FlowIntroduction_EnableFlow() for device id {_mouseDevice.DeviceId:x} unit id {_mouseDevice.UnitId:x}");

            // Passes true without reading the current setting; unlike FlowStatusChanged, no
            // discovery is started here.
            _mouseDevice.IsFlowEnabledChange(true);
        }

        private void RestoreFlowDefaults_Click(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation($"FlowConfigurationControl.RestoreFlowDefaults_Click() for device id {_mouseDevice.DeviceId:x} unit id {_mouseDevice.UnitId:x}");

            // Continue in the modal reaches the page's RestoreFlowDefaults.
            _mouseDevice.CoreWindow.Actual.ShowModal(ModalTypes.RestoreFlowDefaults, TryFindResource("Flow:RestoreFlowDefaults") as string);
        }

        private void DebugButton_Click(object sender, RoutedEventArgs e)
        {
            // Only every fifth click checks ManualToggle. For example, clicks 1 to 4 each uncheck
            // it, click 5 checks it and resets the count, and click 6 unchecks it again.
            _debugCounter++;
            if (_debugCounter == 5)
            {
                _debugCounter = 0;
                ManualToggle.IsChecked = true;
            }
            else
            {
                ManualToggle.IsChecked = false;
            }
        }

        private void AddFlowHostButton_Clicked(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation($"FlowConfigurationControl.AddFlowHostButton_Clicked() for device id {_mouseDevice.DeviceId:x} unit id {_mouseDevice.UnitId:x}");

            GarlanixAnalytics.UIToAnalytics.AddEvent("ui", "button_click", "add_flow_host", Util.AnalyticsStrings.GetUDID(_mouseDevice.DeviceId, "0"), _mouseDevice.DeviceId.ToString("x"));

            // The search dialog opens only when at least one host is unconfigured and the device
            // has a search control. With three hosts where one is unconfigured, it opens; with all
            // three configured, the click only refreshes the button below.
            if (_mouseDevice.HostInfoCollection.Count(x => x.IsConfigured == false) > 0 && _mouseDevice.HostSearchCtl != null)
            {
                // Set to true before Open(), so the search control already has this value when it
                // opens.
                _mouseDevice.HostSearchCtl.PreviousFlowEnabledState = true;
                _mouseDevice.HostSearchCtl.Open();
            }

            // Runs whether or not the search opened, so the button state is refreshed after every
            // click.
            _mouseDevice.UpdateAddFlowHostButtonStatus();
        }

        private void DisableFlowHostButton_Clicked(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation($"FlowConfigurationControl.DisableFlowHostButton_Clicked() for device id {_mouseDevice.DeviceId:x} unit id {_mouseDevice.UnitId:x}");

            FrameworkElement senderButton = sender as FrameworkElement;

            if (senderButton != null)
            {
                // The clicked element's DataContext identifies the host. If it is not a
                // CustomHostInfoObject, nothing is logged or changed.
                CustomHostInfoObject foundHost = senderButton.DataContext as CustomHostInfoObject;

                if (foundHost != null)
                {
                    // The event name describes the state after the flip below. A host that is
                    // currently disabled (true) logs flow_host_enabled, because it is about to
                    // become false.
                    GarlanixAnalytics.UIToAnalytics.AddEvent("settings", foundHost.DisableFlowMultipleMonitors ?
                            "flow_host_enabled" :
                            "flow_host_disabled",
                            _mouseDevice.DeviceId.ToString("x"));

                    // The host's options menu is closed, then the per-host disable flag is
                    // inverted before the main window stores it.
                    foundHost.IsMoreOptionsOpen = false;
                    foundHost.DisableFlowMultipleMonitors = !foundHost.DisableFlowMultipleMonitors;

                    // mark this changed
                    _mouseDevice.CoreWindow.Actual.MainWindow_UpdateAndSaveHostInfoJsonObject(_mouseDevice, foundHost);
                }
            }
        }

        private void KeyboardLinkList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change in the list or in an option's ComboBox re-applies every option of the list
            // (the ListBox this handler is attached to), not just the newly selected one.
            if (e.Source is ListBox || e.Source is ComboBox)
            {
                ListBox lb = sender as ListBox;
                if (lb != null)
                {
                    // foreach casts every item to ParamOptionSelect, so the list must hold only
                    // that type; any other item throws InvalidCastException.
                    foreach (ParamOptionSelect selected in lb.Items)
                    {
                        SelectedOptionChanged(selected);
                    }

                }
            }
        }

        void FlowInformation_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.OpenFlowHelpPage("help-calbeliaflow", _mouseDevice.DeviceId, _mouseDevice.ExtendedId);
        }

        private void RemoveFlowHostButton_Clicked(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation($"FlowConfigurationControl.RemoveFlowHostButton_Clicked() for device id {_mouseDevice.DeviceId:x} unit id {_mouseDevice.UnitId:x}");

            FrameworkElement senderButton = sender as FrameworkElement;

            if (senderButton != null)
            {
                CustomHostInfoObject foundHost = senderButton.DataContext as CustomHostInfoObject;

                // Logged before the host check, so the click is counted even when the DataContext
                // is not a host.
                GarlanixAnalytics.UIToAnalytics.AddEvent("ui", "button_click", "remove_flow_host", Util.AnalyticsStrings.GetUDID(_mouseDevice.DeviceId, "0"), _mouseDevice.DeviceId.ToString("x"));

                // No host is removed here. The device and host are passed as a KeyValuePair to the
                // RemoveFlowHost modal, which does the removal.
                if (foundHost != null)
                    _mouseDevice.CoreWindow.Actual.ShowModal(ModalTypes.RemoveFlowHost, TryFindResource("Flow:RemoveFlowHost") as string, new KeyValuePair<DeviceBase, CustomHostInfoObject>(_mouseDevice, foundHost), string.Empty);
            }
        }

        private void ShowNotificationIcon_Changed(object sender, RoutedEventArgs e)
        {
            // Reads e.Source rather than sender, so a handler attached on a container still gets
            // the CheckBox that raised the event.
            CheckBox cb = e.Source as CheckBox;

            if (cb != null)
            {
                // A null (indeterminate) IsChecked sends nothing to the main window.
                if (cb.IsChecked.HasValue)
                    _mouseDevice.CoreWindow.Actual.MainWindow_FlowChangedNotificationIconSettings(_mouseDevice.DeviceId, (bool)cb.IsChecked);
            }
        }

        void FlowStatusChanged(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation($"FlowConfigurationControl.FlowStatusChanged() for device id {_mouseDevice.DeviceId:x} unit id {_mouseDevice.UnitId:x}");

            // The new state is read from GlobalFlowSettings.IsFlowEnabled, not from the event
            // args, so that setting must already hold the new value when this fires.
            _mouseDevice.IsFlowEnabledChange(_mouseDevice.GlobalFlowSettings.IsFlowEnabled);

            // Discovery starts only when Flow has just been turned on; turning it off makes no
            // further call here.
            if (_mouseDevice.GlobalFlowSettings.IsFlowEnabled)
            {
                _mouseDevice.StartFlowDiscovery();
            }
        }

        void BridgeReadyChangedHandler(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation($"FlowConfigurationControl.BridgeReadyChangedHandler() for device id {_mouseDevice.DeviceId:x} unit id {_mouseDevice.UnitId:x}");

            // Posted to the main window's dispatcher, so the screen edge is hidden after this
            // handler returns rather than during it.
            _mouseDevice.CoreWindow.Actual.Dispatcher.BeginInvoke(new Action(() =>
            {
                _mouseDevice.CoreWindow.Actual.MainWindow_HideScreenEdge();
            }));
        }

        void SaveBridgesEventHandler(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation($"FlowConfigurationControl.SaveBridgesEventHandler() for device id {_mouseDevice.DeviceId:x} unit id {_mouseDevice.UnitId:x}");

            _mouseDevice.CoreWindow.Actual.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Queued the same way, so all host settings are saved once the current event has
                // finished.
                _mouseDevice.CoreWindow.Actual.MainWindow_SaveAllHostSettings(_mouseDevice);
            }));
        }

        void HighlightScreenEdgeHandler(object sender, RoutedEventArgs e)
        {
            GarlanixTracer.TraceInformation($"FlowConfigurationControl.HighlightScreenEdgeHandler() for device id {_mouseDevice.DeviceId:x} unit id {_mouseDevice.UnitId:x}");

            _mouseDevice.CoreWindow.Actual.Dispatcher.BeginInvoke(new Action(() =>
            {
                _mouseDevice.CoreWindow.Actual.MainWindow_ShowScreenEdge(_mouseDevice, _mouseDevice.DeviceId);
            }));
        }

        /// <summary>
        /// Applies one option's selected value to GlobalFlowSettings. Each feature block compares
        /// the new value with the stored one and does nothing when they are equal, so re-applying
        /// every option from KeyboardLinkList_SelectionChanged only acts on options that really
        /// changed. A real change updates the setting, raises GlobalRevision by one, and forwards
        /// the value to the main window.
        /// </summary>
        public void SelectedOptionChanged(ParamOptionSelect option)
        {
            GarlanixTracer.TraceInformation($"FlowConfigurationControl.SelectedOptionChanged() for device id {_mouseDevice.DeviceId:x} unit id {_mouseDevice.UnitId:x}");

            // With no selection there is nothing to apply, and no setting is touched.
            if (option.SelectedOption == null) return;

            if (option.FeatureId == (int)FlowAdditionalFeatureId.KeyboardLink)
            {
                var selectedId = new KeyboardLinkObject();
                // The single option value carries both ids; SetDeviceAndUnitId splits it into the
                // DeviceId and UnitId read below.
                selectedId.SetDeviceAndUnitId(option.SelectedOption.Value);

                // A difference in either id counts as a change; only when both match is the update
                // skipped.
                if (_mouseDevice.GlobalFlowSettings.LinkedKeyboardDeviceId != selectedId.DeviceId ||
                    _mouseDevice.GlobalFlowSettings.LinkedKeyboardUnitId != selectedId.UnitId)
                {
                    _mouseDevice.GlobalFlowSettings.LinkedKeyboardDeviceId = selectedId.DeviceId;
                    _mouseDevice.GlobalFlowSettings.LinkedKeyboardUnitId = selectedId.UnitId;
                    _mouseDevice.GlobalFlowSettings.GlobalRevision++;
                    _mouseDevice.CoreWindow.Actual.MainWindow_FlowChangedKeyboardId(_mouseDevice.DeviceId, _mouseDevice.UnitId, _mouseDevice.GlobalFlowSettings.LinkedKeyboardDeviceId, _mouseDevice.GlobalFlowSettings.LinkedKeyboardUnitId);

                    // A device id of 0 is logged as keyboard_unlinked, with an empty keyboard id
                    // instead of a hex one.
                    GarlanixAnalytics.UIToAnalytics.AddEvent(
                            "settings",
                            selectedId.DeviceId == 0 ? "keyboard_unlinked" : "keyboard_linked",
                            selectedId.DeviceId != 0 ? selectedId.DeviceId.ToString("x") : "",
                            "",
                            _mouseDevice.DeviceId.ToString("x"),
                            "",
                            new ExtIDDeviceExtraInfo(_mouseDevice.ExtendedId)
                            );
                }
            }

            if (option.FeatureId == (int)FlowAdditionalFeatureId.CopyPaste)
            {
                // The value goes through ToUInt32 and then ToBoolean, so 0 gives false and any
                // non-zero value, such as 1 or 2, gives true.
                if (_mouseDevice.GlobalFlowSettings.IsClipboardSync != Convert.ToBoolean(Convert.ToUInt32(option.SelectedOption.Value)))
                {
                    GarlanixAnalytics.UIToAnalytics.AddEvent("settings", Convert.ToBoolean(Convert.ToUInt32(option.SelectedOption.Value)) ? "copy_paste_enabled" : "copy_paste_disabled", _mouseDevice.DeviceId.ToString("x"), "", "", "", new ExtIDDeviceExtraInfo(_mouseDevice.ExtendedId));

                    _mouseDevice.GlobalFlowSettings.IsClipboardSync = Convert.ToBoolean(Convert.ToUInt32(option.SelectedOption.Value));
                    // GlobalRevision rises once per changed feature, so a list change that alters
                    // both clipboard sync and hot corners raises it by two.
                    _mouseDevice.GlobalFlowSettings.GlobalRevision++;

                    _mouseDevice.CoreWindow.Actual.MainWindow_FlowChangedClipboardSync(_mouseDevice.DeviceId, _mouseDevice.UnitId, _mouseDevice.GlobalFlowSettings.IsClipboardSync);
                }
            }

            // Hot corners follow the same compare, log, set, bump and forward steps as clipboard
            // sync.
            if (option.FeatureId == (int)FlowAdditionalFeatureId.HotCorners)
            {
                if (_mouseDevice.GlobalFlowSettings.IsHotCornersEnabled != Convert.ToBoolean(Convert.ToUInt32(option.SelectedOption.Value)))
                {
                    GarlanixAnalytics.UIToAnalytics.AddEvent("settings", Convert.ToBoolean(Convert.ToUInt32(option.SelectedOption.Value)) ? "screen_corners_allowed" : "screen_corners_blocked", _mouseDevice.DeviceId.ToString("x"), "", "", "", new ExtIDDeviceExtraInfo(_mouseDevice.ExtendedId));

                    _mouseDevice.GlobalFlowSettings.IsHotCornersEnabled = Convert.ToBoolean(Convert.ToUInt32(option.SelectedOption.Value));
                    _mouseDevice.GlobalFlowSettings.GlobalRevision++;

                    _mouseDevice.CoreWindow.Actual.MainWindow_FlowChangedHotCorners(_mouseDevice.DeviceId, _mouseDevice.UnitId, _mouseDevice.GlobalFlowSettings.IsHotCornersEnabled);
                }
            }

            // The Ctrl-key option uses the same steps again, with its own analytics names and
            // main-window call.
            if (option.FeatureId == (int)FlowAdditionalFeatureId.CtrlKey)
            {
                if (_mouseDevice.GlobalFlowSettings.IsCtrlKeyEnabled != Convert.ToBoolean(Convert.ToUInt32(option.SelectedOption.Value)))
                {
                    GarlanixAnalytics.UIToAnalytics.AddEvent("settings", Convert.ToBoolean(Convert.ToUInt32(option.SelectedOption.Value)) ? "use_control_to_flow" : "use_control_to_flow_dont", _mouseDevice.DeviceId.ToString("x"), "", "", "", new ExtIDDeviceExtraInfo(_mouseDevice.ExtendedId));

                    _mouseDevice.GlobalFlowSettings.IsCtrlKeyEnabled = Convert.ToBoolean(Convert.ToUInt32(option.SelectedOption.Value));
                    _mouseDevice.GlobalFlowSettings.GlobalRevision++;

                    _mouseDevice.CoreWindow.Actual.MainWindow_FlowChangedCtrlKey(_mouseDevice.DeviceId, _mouseDevice.UnitId, _mouseDevice.GlobalFlowSettings.IsCtrlKeyEnabled);
                }
            }
        }

        private void ShowNoticationIcon_Clicked(object sender, RoutedEventArgs e)
        {
            CheckBox senderTxt = sender as CheckBox;

            if (senderTxt != null)
            {
                // Only logs which way the box was set; no setting is changed in this handler.
                GarlanixAnalytics.UIToAnalytics.AddEvent("settings", senderTxt.IsChecked.Value ? "show_flow_icon" : "show_flow_icon_dont", _mouseDevice.DeviceId.ToString("x"), "", "", "", new ExtIDDeviceExtraInfo(_mouseDevice.ExtendedId));
            }
        }
    }
}
