/*
 * Runs the "more settings" overlay for one device page. It holds the window (CoreUI) and the
 * device page (DeviceUI) as dependency properties, and each time either one is set, Reset passes
 * both to the hosted child controls, builds the product and support links, and reads the device
 * model's features to choose which key-disable, keyboard-layout, backlight, battery-saving and
 * smooth-scroll options appear and what state they show. Open shows the shade and layer, disables
 * both pages' areas, queries the firmware version and plays the in storyboard;
 * SetDeviceSerialNumber and setDeviceFirmwareVersion later fill in the answers. Close only plays
 * the out storyboard, and TransitionOut_Completed undoes what Open did. Each checkbox handler
 * writes one parameter into the device model, serializes the model, records an analytics event and
 * sends a feature change to the manager.
 */
using GarlanixAnalytics;
using FenleRix.IPC.Types;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using FenleRix.Models.Device.Gestures;
using FenleRix.Util;
using LanbeTro;
using LanbeTro.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace FenleRix.Controls
{
    /// <summary>
    /// Interaction logic for MoreSettingsControl.xaml
    /// </summary>
    public partial class MoreSettingsControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raw serial, without the label prefix, that SerialNumberCopy_Click puts on the clipboard.
        /// It is set only when SetDeviceSerialNumber accepts a serial, and a rejected serial leaves
        /// the previous value in place.
        /// </summary>
        private string _deviceSerialNumber;
        /// <summary>
        /// Both storyboards are looked up in MoreGrid's resources on Loaded. Until then, or if a
        /// lookup fails, they stay null and Open and Close skip the animation.
        /// </summary>
        private Storyboard _moreTransitionIn;
        private Storyboard _moreTransitionOut;

        /// <summary>
        /// The metadata has no change callback. The parameterless constructor watches this property
        /// through DependencyPropertyDescriptor instead, because values set from XAML or bindings
        /// go straight to SetValue and skip the CLR setter and its PropertyChanged call.
        /// </summary>
        public static readonly DependencyProperty CoreUIProperty = DependencyProperty.Register("CoreUI", typeof(ICoreUI), typeof(MoreSettingsControl), new PropertyMetadata(null));

        public ICoreUI CoreUI
        {
            get { return (ICoreUI)GetValue(CoreUIProperty); }
            set { SetValue(CoreUIProperty, value); OnPropertyChanged("CoreUI"); }
        }

        public static readonly DependencyProperty DeviceUIProperty = DependencyProperty.Register("DeviceUI", typeof(IDeviceUI), typeof(MoreSettingsControl), new PropertyMetadata(null));

        public IDeviceUI DeviceUI
        {
            get { return (IDeviceUI)GetValue(DeviceUIProperty); }
            set { SetValue(DeviceUIProperty, value); OnPropertyChanged("DeviceUI"); }
        }

        /// <summary>
        /// Guards Open and Close. It turns true in Open and turns false only in
        /// TransitionOut_Completed, so it stays true while the out animation is still running.
        /// </summary>
        public static readonly DependencyProperty IsMoreSettingsOpenProperty = DependencyProperty.Register("IsMoreSettingsOpen", typeof(bool), typeof(MoreSettingsControl), new PropertyMetadata(false));

        public bool IsMoreSettingsOpen
        {
            get { return (bool)GetValue(IsMoreSettingsOpenProperty); }
            set { SetValue(IsMoreSettingsOpenProperty, value); }
        }

        /// <summary>
        /// Filled from DeviceModel.DeviceName by ResetFeatures, and again by GestureFeatures for
        /// its one device id.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(string), typeof(MoreSettingsControl), new PropertyMetadata(string.Empty));

        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        /// <summary>
        /// Only GestureFeatures sets this, and only for device 439123u.
        /// </summary>
        public static readonly DependencyProperty SerialNumberProperty = DependencyProperty.Register("SerialNumber", typeof(string), typeof(MoreSettingsControl), new PropertyMetadata(string.Empty));

        public string SerialNumber
        {
            get { return (string)GetValue(SerialNumberProperty); }
            set { SetValue(SerialNumberProperty, value); }
        }

        /// <summary>
        /// Label text built from the "More:FirmwareVersion" resource plus the version. Loaded sets
        /// it to "Querying...", and setDeviceFirmwareVersion replaces that once an answer arrives.
        /// </summary>
        public static readonly DependencyProperty FirmwareVersionProperty = DependencyProperty.Register("FirmwareVersion", typeof(string), typeof(MoreSettingsControl), new PropertyMetadata(string.Empty));  

        public string FirmwareVersion
        {
            get { return (string)GetValue(FirmwareVersionProperty); }
            set { SetValue(FirmwareVersionProperty, value); }
        }

        /// <summary>
        /// Display string: the "More:SerialNumber" resource, a space, then the accepted serial.
        /// </summary>
        public static readonly DependencyProperty DeviceSerialNumberProperty = DependencyProperty.Register("DeviceSerialNumber", typeof(string), typeof(MoreSettingsControl), new PropertyMetadata(string.Empty));

        public string DeviceSerialNumber
        {
            get { return (string)GetValue(DeviceSerialNumberProperty); }
            set { SetValue(DeviceSerialNumberProperty, value); }
        }

        public static readonly DependencyProperty IsDeviceSerialNumberVisibleProperty = DependencyProperty.Register("IsDeviceSerialNumberVisible", typeof(bool), typeof(MoreSettingsControl), new PropertyMetadata(false));

        public bool IsDeviceSerialNumberVisible
        {
            get { return (bool)GetValue(IsDeviceSerialNumberVisibleProperty); }
            set { SetValue(IsDeviceSerialNumberVisibleProperty, value); OnPropertyChanged("IsDeviceSerialNumberVisible"); }
        }

        /// <summary>
        /// Each of the five key flags is true when the matching parameter of feature 0x4521 equals
        /// "1". ResetFeatures loads them, and DisableKey_Changed writes user changes back to the
        /// model.
        /// </summary>
        public static readonly DependencyProperty IsKeyCapsDisabledProperty = DependencyProperty.Register("IsKeyCapsDisabled", typeof(bool), typeof(MoreSettingsControl), new PropertyMetadata(false));

        public bool IsKeyCapsDisabled
        {
            get { return (bool)GetValue(IsKeyCapsDisabledProperty); }
            set { SetValue(IsKeyCapsDisabledProperty, value); OnPropertyChanged("IsKeyCapsDisabled"); }
        }

        public static readonly DependencyProperty IsKeyScrollDisabledProperty = DependencyProperty.Register("IsKeyScrollDisabled", typeof(bool), typeof(MoreSettingsControl), new PropertyMetadata(false));

        public bool IsKeyScrollDisabled
        {
            get { return (bool)GetValue(IsKeyScrollDisabledProperty); }
            set { SetValue(IsKeyScrollDisabledProperty, value); OnPropertyChanged("IsKeyScrollDisabled"); }
        }

        public static readonly DependencyProperty IsKeyInsertDisabledProperty = DependencyProperty.Register("IsKeyInsertDisabled", typeof(bool), typeof(MoreSettingsControl), new PropertyMetadata(false));

        public bool IsKeyInsertDisabled
        {
            get { return (bool)GetValue(IsKeyInsertDisabledProperty); }
            set { SetValue(IsKeyInsertDisabledProperty, value); OnPropertyChanged("IsKeyInsertDisabled"); }
        }

        public static readonly DependencyProperty IsKeyWinDisabledProperty = DependencyProperty.Register("IsKeyWinDisabled", typeof(bool), typeof(MoreSettingsControl), new PropertyMetadata(false));

        public bool IsKeyWinDisabled
        {
            get { return (bool)GetValue(IsKeyWinDisabledProperty); }
            set { SetValue(IsKeyWinDisabledProperty, value); OnPropertyChanged("IsKeyWinDisabled"); }
        }

        public static readonly DependencyProperty IsKeyNumDisabledProperty = DependencyProperty.Register("IsKeyNumDisabled", typeof(bool), typeof(MoreSettingsControl), new PropertyMetadata(false));

        public bool IsKeyNumDisabled
        {
            get { return (bool)GetValue(IsKeyNumDisabledProperty); }
            set { SetValue(IsKeyNumDisabledProperty, value); OnPropertyChanged("IsKeyNumDisabled"); }
        }

        /// <summary>
        /// Mirrors the autoHostSwitch parameter of feature 0x4531, where "1" means true.
        /// </summary>
        public static readonly DependencyProperty IsKeyboardWinModeProperty = DependencyProperty.Register("IsKeyboardWinMode", typeof(bool), typeof(MoreSettingsControl), new PropertyMetadata(false));

        public bool IsKeyboardWinMode
        {
            get { return (bool)GetValue(IsKeyboardWinModeProperty); }
            set { SetValue(IsKeyboardWinModeProperty, value); OnPropertyChanged("IsKeyboardWinMode"); }
        }

        /// <summary>
        /// Mirrors the Enabled state of gesture 44's task in feature 0x6501, for the device
        /// GestureFeatures handles.
        /// </summary>
        public static readonly DependencyProperty IsSmoothScrollEnabledProperty = DependencyProperty.Register("IsSmoothScrollEnabled", typeof(bool), typeof(MoreSettingsControl), new PropertyMetadata(false));

        public bool IsSmoothScrollEnabled
        {
            get { return (bool)GetValue(IsSmoothScrollEnabledProperty); }
            set { SetValue(IsSmoothScrollEnabledProperty, value); OnPropertyChanged("IsSmoothScrollEnabled"); }
        }

        /// <summary>
        /// ResetFeatures sets this to true when feature 0x4531 has autoHostSwitch or when feature
        /// 0x1982 is present. No code here sets it back to false.
        /// </summary>
        public static readonly DependencyProperty ShowExtraKeyboardFeaturesProperty = DependencyProperty.Register("ShowExtraKeyboardFeatures", typeof(bool), typeof(MoreSettingsControl), new PropertyMetadata(false));

        public bool ShowExtraKeyboardFeatures
        {
            get { return (bool)GetValue(ShowExtraKeyboardFeaturesProperty); }
            set { SetValue(ShowExtraKeyboardFeaturesProperty, value); OnPropertyChanged("ShowExtraKeyboardFeatures"); }
        }

        /// <summary>
        /// Set to true only when feature 0x1982 carries a powerSave parameter.
        /// </summary>
        public static readonly DependencyProperty ShowBatterySavingFeatureProperty = DependencyProperty.Register("ShowBatterySavingFeature", typeof(bool), typeof(MoreSettingsControl), new PropertyMetadata(false));

        public bool ShowBatterySavingFeature
        {
            get { return (bool)GetValue(ShowBatterySavingFeatureProperty); }
            set { SetValue(ShowBatterySavingFeatureProperty, value); OnPropertyChanged("ShowBatterySavingFeature"); }
        }

        /// <summary>
        /// Switched between the "InfoEnabledImage" and "InfoDisabledImage" resources as the mouse
        /// enters and leaves InfoIconControl.
        /// </summary>
        public static readonly DependencyProperty InfoIconProperty = DependencyProperty.Register("InfoIcon", typeof(BitmapSource), typeof(MoreSettingsControl), new PropertyMetadata(null));

        public BitmapSource InfoIcon
        {
            get { return (BitmapSource)GetValue(InfoIconProperty); }
            set { SetValue(InfoIconProperty, value); }
        }

        /// <summary>
        /// Defaults to true. Reset clears it, together with the Bluetooth flag, for specific device
        /// ids, and this control never sets either flag back to true.
        /// </summary>
        public static readonly DependencyProperty IsBatteryFeatureSupportedProperty = DependencyProperty.Register("IsBatteryFeatureSupported", typeof(bool), typeof(MoreSettingsControl), new PropertyMetadata(true));
        public bool IsBatteryFeatureSupported
        {
            get { return (bool)GetValue(IsBatteryFeatureSupportedProperty); }
            set { SetValue(IsBatteryFeatureSupportedProperty, value); OnPropertyChanged("IsBatteryFeatureSupported"); }
        }
        public static readonly DependencyProperty IsBluetoothFeatureSupportedProperty = DependencyProperty.Register("IsBluetoothFeatureSupported", typeof(bool), typeof(MoreSettingsControl), new PropertyMetadata(true));
        public bool IsBluetoothFeatureSupported
        {
            get { return (bool)GetValue(IsBluetoothFeatureSupportedProperty); }
            set { SetValue(IsBluetoothFeatureSupportedProperty, value); OnPropertyChanged("IsBluetoothFeatureSupported"); }
        }

        /// <summary>
        /// Device ids for which the key-disable section stays hidden even when feature 0x4521 is
        /// present. They are checked against DeviceModel.DeviceId.
        /// </summary>
        List<uint> Blacklisted_0x4521_Devices = new List<uint> {
                                                                439137u,
                                                                111458u,
                                                                177002u,
                                                               };


        /// <summary>
        /// For these device ids, ResetFeatures still reads autoHostSwitch and still shows the extra
        /// keyboard area, but leaves KeyboardWinModeCheckBox hidden.
        /// </summary>
        List<uint> Blacklisted_Default_Windows_Keyboard_Layout_Devices = new List<uint> {
                                                                439137u,
                                                                177002u, };

        /// <summary>
        /// Extended ids that, together with device id 438307u or 176168u, make Reset point the
        /// device link at the "URL:MacDevice" resource.
        /// </summary>
        List<uint> Herzog_Mac_ExtendedID = new List<uint> { 3 /*mac IDs*/ };

        // constructors
        public MoreSettingsControl()
        {
            // Binds the XAML to this control's own properties.
            DataContext = this;

            // subscribe to (key) ui event
            AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(MoreSettingsControl_Loaded));

            // subscribe to dependency events
            DependencyPropertyDescriptor
                .FromProperty(MoreSettingsControl.CoreUIProperty, typeof(MoreSettingsControl))
                .AddValueChanged(this, CoreUIChanged);

            // Any new CoreUI or DeviceUI value, whether set in code, XAML or a binding, reruns
            // Reset through these subscriptions.
            DependencyPropertyDescriptor
                .FromProperty(MoreSettingsControl.DeviceUIProperty, typeof(MoreSettingsControl))
                .AddValueChanged(this, DeviceUIChanged);

            // Read before InitializeComponent so the icon binding has an image at once. If the
            // resource is missing, the value is null.
            InfoIcon = TryFindResource("InfoDisabledImage") as BitmapSource;
            InitializeComponent();
        }

        /// <summary>
        /// Sets both dependencies directly and adds no descriptor subscriptions, so assigning
        /// CoreUI or DeviceUI later does not rerun Reset. Reset runs once at the end because it
        /// writes to named children such as DeviceGlobalsCtl, which exist only after
        /// InitializeComponent.
        /// </summary>
        public MoreSettingsControl(ICoreUI core, IDeviceUI dev)
        {
            DataContext = this;

            // subscribe to (key) ui event
            AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(MoreSettingsControl_Loaded));

            // set dependency
            CoreUI = core;
            DeviceUI = dev;

            InfoIcon = TryFindResource("InfoDisabledImage") as BitmapSource;
            InitializeComponent();

            // reset all visuals
            Reset();
        }

        // INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event to a local first so a handler that unsubscribes between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Runs each time the control is loaded. It fetches the storyboards, shows the firmware
        /// placeholder and resets DeviceGlobalsCtl, then uses CoreUI to decide whether to hide the
        /// analytics and backup tabs.
        /// </summary>
        private void MoreSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            _moreTransitionIn = MoreGrid.TryFindResource("MoreTransitionInStoryboard") as Storyboard;
            _moreTransitionOut = MoreGrid.TryFindResource("MoreTransitionOutStoryboard") as Storyboard;

            // If the resource is missing, the null string concatenates as empty and only "
            // Querying..." is shown.
            FirmwareVersion = (string)TryFindResource("More:FirmwareVersion") + " Querying...";
            DeviceGlobalsCtl.Reset();

            var core = GetValue(MoreSettingsControl.CoreUIProperty) as ICoreUI;

            // Without a CoreUI, both tab checks are skipped and the tabs keep their XAML
            // visibility.
            if (core == null)
            {
                return;
            }

            // The value "1" of the HideAnalytics option hides the analytics tab; without the
            // option the tab stays shown.
            if (core.CoreModel.Options.UserOptions.FirstOrDefault(x => x.Name.Equals("HideAnalytics"))?.Value == "1")
            {
                tab_analytics.Visibility = Visibility.Collapsed;
            }

            // When IsSSODisabled returns true, the backup tab is collapsed. The trace line records
            // the result either way.
            bool isB2BDisabled = B2BHelper.IsSSODisabled();
            GarlanixTracer.TraceInformation(String.Format("B2b stuff:  Automatic/Manual check for updates, install status, updateDisabled={0}", isB2BDisabled ? "true" : "false"));
            if (isB2BDisabled)
                BackupTab.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Handles smooth scrolling for device 439123u only. It scans every feature for 0x6501 and
        /// every gesture in that feature for id 44; a match shows ScrollStack and copies the task's
        /// Enabled state.
        /// </summary>
        private void GestureFeatures()
        {
            if (DeviceUI == null || DeviceUI.DeviceModel == null || DeviceUI.DeviceModel.Device == null)
                return;

            // Compares DeviceUI.DeviceId, while ResetFeatures compares DeviceModel.DeviceId.
            if (DeviceUI.DeviceId.Equals(439123u))
            {
                DeviceName = DeviceUI.DeviceModel.DeviceName;
                SerialNumber = DeviceUI.DeviceModel.SerialNumber;

                // load device data; propagate it to UI
                foreach (Feature f in DeviceUI.DeviceModel.Device.Features)
                {
                    if (0x6501 == f.FeatureId)
                    {
                        foreach (Gesture g in f.Gestures)
                        {
                            if (g.Id.Equals(44))
                            {
                                ScrollStack.Visibility = Visibility.Visible;
                                // With no GestureTask, ScrollStack is still shown but
                                // IsSmoothScrollEnabled keeps its previous value.
                                if (g.GestureTask != null)
                                {
                                    IsSmoothScrollEnabled = (bool)g.GestureTask.Enabled;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A change to either dependency reruns the whole Reset, including the child controls and
        /// the feature scan.
        /// </summary>
        private void CoreUIChanged(object sender, EventArgs e)
        {
            Reset();
        }

        private void DeviceUIChanged(object sender, EventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Order matters here. Child controls get their references first, then the link content and
        /// support flags are built from the current ids, then the features are read, and
        /// DeviceGlobalsCtl and SoftwareInfoCtl are reset last. Any null CoreUI or DeviceUI skips
        /// the steps that need it.
        /// </summary>
        public void Reset()
        {
            // The hosted controls work from the same window and device page as this one.
            DeviceGlobalsCtl.CoreUI = CoreUI;
            BluetoothGlobalsCtl.DeviceUI = DeviceUI;
            AnalyticsInfoCtl.DeviceUI = DeviceUI;
            AnalyticsInfoCtl.CoreUI = CoreUI;
            LoggingInfoCtl.CoreUI = CoreUI;
            LoggingInfoCtl.DeviceUI = DeviceUI;
            BackupInfoCtl.CoreUI = CoreUI;
            BackupInfoCtl.DeviceUI = DeviceUI;
            // DeviceUI first: setting CoreUI runs the connection check, which needs both.
            ConnectivityCtl.DeviceUI = DeviceUI;
            ConnectivityCtl.CoreUI = CoreUI;

            // determine hyperlink rules
            var baseUrl = CoreUI == null ? null : CoreUI.Actual.TryFindResource("UrlBase") as string;

            if (baseUrl != null && DeviceUI != null)
            {
                // Example: device 438299u with extended id 4 is in the list and gets baseUrl plus
                // "URL:AltDevice". Extended id 7 gets baseUrl plus "URL:Device".
                if (DeviceUI.DeviceId == 438299u)
                {
                    List<uint> AmeliaDevices = new List<uint>(); // Contains extended IDs of devices with unique URLs
                    AmeliaDevices.Add(3u);
                    AmeliaDevices.Add(4u);
                    AmeliaDevices.Add(5u);
                    if (AmeliaDevices.Contains(DeviceUI.ExtendedId))
                        DeviceBrowserButton.Content = baseUrl + DeviceUI.Actual.TryFindResource("URL:AltDevice");
                    else
                        DeviceBrowserButton.Content = baseUrl + DeviceUI.Actual.TryFindResource("URL:Device");
                }
                else
                    DeviceBrowserButton.Content = baseUrl + DeviceUI.Actual.TryFindResource("URL:Device");

                // The support link is set only along with the device link, so it needs both
                // baseUrl and DeviceUI.
                SoftwareInfoCtl.SetSupportUrl(baseUrl + DeviceUI.Actual.TryFindResource("URL:Support"));
            }

            // Device 573587u loses both the Bluetooth and the battery sections; device 278676u
            // below loses only Bluetooth.
            if (DeviceUI != null && DeviceUI.DeviceId == 573587u)
            {
                IsBluetoothFeatureSupported = false;
                IsBatteryFeatureSupported = false;
            }

            if (DeviceUI != null && DeviceUI.DeviceId == 278676u)
            {
                IsBluetoothFeatureSupported = false;
            }

            // Runs after the general link, so for these id pairs it replaces whatever content was
            // set above. If baseUrl is null, the content is the resource alone.
            if (DeviceUI != null && ((DeviceUI.DeviceId == 438307u && Herzog_Mac_ExtendedID.Contains(DeviceUI.ExtendedId))
                || (DeviceUI.DeviceId == 176168u && Herzog_Mac_ExtendedID.Contains(DeviceUI.ExtendedId))))
                DeviceBrowserButton.Content = baseUrl + DeviceUI.Actual.TryFindResource("URL:MacDevice");

            // for a default, do not show the content
            ResetFeatures();
            GestureFeatures();
            DeviceGlobalsCtl.Reset();
            SoftwareInfoCtl.Reset();
        }

        /// <summary>
        /// Walks every feature of the current device once and handles feature ids 0x4521, 0x4531
        /// and 0x1982, each in its own branch. It does nothing without a DeviceUI, model and
        /// device.
        /// </summary>
        private void ResetFeatures()
        {
            if (DeviceUI == null || DeviceUI.DeviceModel == null || DeviceUI.DeviceModel.Device == null)
            {
                return;
            }

            DeviceName = DeviceUI.DeviceModel.DeviceName;
            // This id, taken from the model rather than DeviceUI, is the one both id lists are
            // checked against.
            uint id = DeviceUI.DeviceModel.DeviceId;

            // load device data; propagate it to UI
            foreach (Feature f in DeviceUI.DeviceModel.Device.Features)
            {
                // disable keys, if supported
                if (0x4521 == f.FeatureId && !Blacklisted_0x4521_Devices.Contains(id))
                {
                    // The section appears as soon as the feature qualifies, but each key row
                    // appears only if its parameter exists. Example: winKey="1" and
                    // capsLockKey="0" show the Win row checked and the Caps row unchecked, and
                    // hide the other three rows.
                    DisableKeysStack.Visibility = Visibility.Visible;

                    foreach (Parameter p in f.Parameters)
                    {
                        if (p.Name.Equals("winKey"))
                        {
                            // Any value other than exactly "1" reads as not disabled.
                            IsKeyWinDisabled = p.Value.Equals("1");
                            KeyWinDisableStack.Visibility = Visibility.Visible;
                        }
                        else if (p.Name.Equals("insertKey"))
                        {
                            IsKeyInsertDisabled = p.Value.Equals("1");
                            KeyInsertDisableStack.Visibility = Visibility.Visible;
                        }
                        else if (p.Name.Equals("scrollLockKey"))
                        {
                            IsKeyScrollDisabled = p.Value.Equals("1");
                            KeyScrollDisableStack.Visibility = Visibility.Visible;
                        }
                        else if (p.Name.Equals("capsLockKey"))
                        {
                            IsKeyCapsDisabled = p.Value.Equals("1");
                            KeyCapsDisableStack.Visibility = Visibility.Visible;
                        }
                        else if (p.Name.Equals("numLockKey"))
                        {
                            IsKeyNumDisabled = p.Value.Equals("1");
                            KeyNumDisableStack.Visibility = Visibility.Visible;
                        }
                    }
                }

                // Only a present autoHostSwitch parameter affects the UI. Without it, this feature
                // changes nothing.
                if (0x4531 == f.FeatureId)
                {
                    Parameter p = f.Parameters.FirstOrDefault(x => x.Name.Equals("autoHostSwitch"));
                    if (p != null)
                    {
                        IsKeyboardWinMode = p.Value.Equals("1");
                        if (!Blacklisted_Default_Windows_Keyboard_Layout_Devices.Contains(id))
                            KeyboardWinModeCheckBox.Visibility = Visibility.Visible;
                        // The extra keyboard area is shown even when the id list hides the
                        // checkbox.
                        ShowExtraKeyboardFeatures = true;
                    }
                }

                // backlighting
                if (0x1982 == f.FeatureId)
                {
                    // Presence of feature 0x1982 alone shows the backlight checkbox and the extra
                    // keyboard area.
                    BacklightingCheckBox.Visibility = Visibility.Visible;
                    ShowExtraKeyboardFeatures = true;

                    // The backlight box is checked while the backlight is off ("0"), as its
                    // handler writes it.
                    Parameter backlight = f.Parameters.FirstOrDefault(x => x.Name.Equals("enableBacklight"));
                    if (backlight != null)
                    {
                        BacklightingCheckBox.IsChecked = backlight.Value.Equals("0");
                    }

                    // Unlike backlighting, battery saving is not inverted: "1" checks the box.
                    Parameter p = f.Parameters.FirstOrDefault(x => x.Name.Equals("powerSave"));
                    if (p != null)
                    {
                        ShowBatterySavingFeature = true;
                        BatterySavingModeCheckBox.IsChecked = p.Value.Equals("1");
                    }

                    // also add low light adjustments for certain devices
                    if (DeviceUI.DeviceModel.DeviceId == 439131u ||
                        DeviceUI.DeviceModel.DeviceId == 439137u ||
                        DeviceUI.DeviceModel.DeviceId == 176995u ||
                        DeviceUI.DeviceModel.DeviceId == 177002u ||
                        DeviceUI.DeviceModel.DeviceId == 177001u ||
                        DeviceUI.DeviceModel.DeviceId == 177006u)
                    {
                        DeviceGlobalsCtl.SetBlAdjustmentsAvailability(true);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when already open. Both CoreUI and DeviceUI must be set, because they are
        /// dereferenced without checks.
        /// </summary>
        public void Open()
        {
            if (IsMoreSettingsOpen)
            {
                return;
            }

            IsMoreSettingsOpen = true;

            // DeviceGlobalsCtl is reset on every open.
            DeviceGlobalsCtl.Reset();

            // Only sends the query. The result appears when setDeviceFirmwareVersion is called.
            PostToMgr.SendDeviceFirmwareVersionQuery(DeviceUI.DeviceId, DeviceUI.ExtendedId);

            MoreShade.Visibility = Visibility.Visible;
            MoreLayer.Visibility = Visibility.Visible;
            // Both pages stay disabled while the overlay is up. TransitionOut_Completed re-enables
            // them.
            CoreUI.DisableAreas();
            DeviceUI.DisableAreas();

            // Without the in storyboard, the shade and layer are already visible and simply appear
            // without animation.
            if (_moreTransitionIn != null)
            {
                _moreTransitionIn.Begin();
            }
        }

        /// <summary>
        /// Hides any leftover "copied" notice first. An empty or whitespace argument falls back to
        /// the model's serial. A value is accepted only if it has exactly 12 characters and is not
        /// twelve zeros: "ABC123456789" is shown as the label plus " ABC123456789", while "12345"
        /// hides the serial and its copy button.
        /// </summary>
        public void SetDeviceSerialNumber(string serialNumber)
        {
            txtSerialNumberCopied.Visibility = Visibility.Collapsed;
            serialNumber = String.IsNullOrWhiteSpace(serialNumber) ? DeviceUI.DeviceModel.SerialNumber : serialNumber;
            if (String.IsNullOrWhiteSpace(serialNumber) || serialNumber.Length != 12 || serialNumber == "000000000000")
            {
                IsDeviceSerialNumberVisible = false;
                DeviceSerialNumberButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                DeviceSerialNumber = (string)TryFindResource("More:SerialNumber") + " " + serialNumber;
                _deviceSerialNumber = serialNumber;
                IsDeviceSerialNumberVisible = true;
                DeviceSerialNumberButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// An empty value or "000.000.00000" falls back to the model's FirmwareVersion. If that is
        /// also empty, the text is collapsed and FirmwareVersion keeps its previous string. Any
        /// "copied" notice is hidden as well.
        /// </summary>
        public void setDeviceFirmwareVersion(string fwVersion)
        {
            txtSerialNumberCopied.Visibility = Visibility.Collapsed;
            fwVersion = String.IsNullOrWhiteSpace(fwVersion) || fwVersion == "000.000.00000" ? DeviceUI.DeviceModel.FirmwareVersion : fwVersion;
            if (String.IsNullOrWhiteSpace(fwVersion))
            {
                txtFwVersion.Visibility = Visibility.Collapsed;
            }
            else
            {
                FirmwareVersion = (string)TryFindResource("More:FirmwareVersion") + " " + fwVersion;
                txtFwVersion.Visibility = Visibility.Visible;
            }
        }

        private void MoreLayerClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only starts the out animation. The layer is hidden and the open flag cleared in
        /// TransitionOut_Completed once the storyboard finishes.
        /// </summary>
        public void Close()
        {
            if (!IsMoreSettingsOpen)
            {
                return;
            }

            if (_moreTransitionOut != null)
            {
                _moreTransitionOut.Begin();
            }
        }

        /// <summary>
        /// Passes the text to SoftwareInfoCtl, which displays it.
        /// </summary>
        public void SetSoftwareUpdateText(string text)
        {
            SoftwareInfoCtl.UpdateStatusText = text;
        }

        public void SetSoftwareUpdateBrush(SolidColorBrush brush)
        {
            SoftwareInfoCtl.UpdateStatusForeground = brush;
        }

        #region Device type and attributes (i.e. mouse left/right handed) visibility control
        /// <summary>
        /// This call and the two below forward to DeviceGlobalsCtl, which owns those settings.
        /// </summary>
        public void SetDeviceType(DeviceType type)
        {
            DeviceGlobalsCtl.SetDeviceType(type);
        }

        public void SetBatteryAvailability(bool hasBattery)
        {
            DeviceGlobalsCtl.SetBatteryAvailability(hasBattery);
        }

        /// <summary>
        /// Always passes true, so this call can only turn the mic-mute notification on.
        /// </summary>
        public void SetMicMuteNotifyAvailablity()
        {
            DeviceGlobalsCtl.SetMicMuteNotifyAvailablity(true);
        }
        #endregion

        #region Hyperlink click through
        /// <summary>
        /// Handles both enter and leave. Hidden rather than Collapsed keeps the tooltip's layout
        /// space, so the surrounding layout does not jump.
        /// </summary>
        private void InfoIconControl_MouseEvent(object sender, System.Windows.Input.MouseEventArgs e)
        {
            InfoIcon = InfoIconControl.IsMouseOver ? TryFindResource("InfoEnabledImage") as BitmapSource : TryFindResource("InfoDisabledImage") as BitmapSource;
            InfoTooltip.Visibility = InfoIconControl.IsMouseOver ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Undoes Open: it re-enables both pages, hides the layer and returns to the first tab so
        /// the next Open starts there. The open flag is cleared last, which is what allows Open to
        /// run again.
        /// </summary>
        private void TransitionOut_Completed(object sender, EventArgs e)
        {
            DeviceUI.EnableAreas();
            CoreUI.EnableAreas();

            MoreShade.Visibility = Visibility.Hidden;
            MoreLayer.Visibility = Visibility.Hidden;
            MoreTabControl.SelectedIndex = 0;
            IsMoreSettingsOpen = false;
        }

        /// <summary>
        /// Hyperlink click through
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            // Logs the button's content, the link text built in Reset, together with the device id
            // in lowercase hex (255 would give "ff"), before the helper handles the click.
            UIToAnalytics.AddEvent("external_web_link_opened", ((Button)sender).Content.ToString(), "", "", DeviceUI.DeviceId.ToString("x"), "", new ExtIDDeviceExtraInfo(DeviceUI.ExtendedId));

            HyperlinkButtonClickHelper.ProcessClick(sender);
        }
        #endregion

        /// <summary>
        /// Copy Serial Number to clipboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SerialNumberCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(_deviceSerialNumber);
            txtSerialNumberCopied.Visibility = Visibility.Visible;
            await Task.Delay(2000);
            txtSerialNumberCopied.Visibility = Visibility.Collapsed;
        }

        #region Disable key handling

        /// <summary>
        /// Send checkbox selection through devapi to device
        /// </summary>
        private void DisableKey_Changed(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            if (chk != null)
            {
                if (chk.IsChecked != null)
                {
                    string paramName = chk.Tag.ToString();
                    string paramValue = chk.IsChecked.Value ? "1" : "0";

                    Feature f = DeviceUI.DeviceModel.Device.Features.FirstOrDefault(x => x.FeatureId == 0x4521);
                    if (f != null)
                    {
                        Parameter p = f.Parameters.FirstOrDefault(x => x.Name.Equals(paramName));
                        if (p != null && p.Value != paramValue)
                        {
                            p.Value = paramValue;
                            DeviceFactory.SerializeDevice(DeviceUI.DeviceModel.Device, false);
                            string value = chk.IsChecked.Value ? "key_disabled" : "key_enabled";
                            UIToAnalytics.AddEvent("settings", value, DeviceUI.DeviceId.ToString("x"), "", p.Name, "", new ExtIDDeviceExtraInfo(DeviceUI.ExtendedId));
                            // The message carries the feature id and the new 1 or 0, not the
                            // parameter name.
                            PostToMgr.SendFeatureSettingsChange(DeviceUI.DeviceId, (ushort)0x4521, (ushort)(chk.IsChecked.Value ? 1 : 0));
                        }
                    }
                }
            }
        }
        #endregion

        #region Keep Windows layout Handling
        /// <summary>
        /// Same flow as DisableKey_Changed, but for the fixed parameter autoHostSwitch of feature
        /// 0x4531. The value sent to the manager is always 0, and the new state is only in the
        /// serialized model.
        /// </summary>
        private void KeyMode_Checked(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            if (chk != null)
            {
                if (chk.IsChecked != null)
                {
                    string paramValue = chk.IsChecked.Value ? "1" : "0";
                    Feature f = DeviceUI.DeviceModel.Device.Features.FirstOrDefault(x => x.FeatureId == 0x4531);
                    if (f != null)
                    {
                        Parameter p = f.Parameters.FirstOrDefault(x => x.Name.Equals("autoHostSwitch"));
                        if (p != null && p.Value != paramValue)
                        {
                            p.Value = paramValue;
                            DeviceFactory.SerializeDevice(DeviceUI.DeviceModel.Device, false);
                            string value = chk.IsChecked.Value ? "keep_in_windows_layout" : "keep_in_windows_layout_dont";
                            UIToAnalytics.AddEvent("settings", value, DeviceUI.DeviceId.ToString("x"), "", "", "", new ExtIDDeviceExtraInfo(DeviceUI.ExtendedId));
                            PostToMgr.SendFeatureSettingsChange(DeviceUI.DeviceId, (ushort)0x4531, (ushort)0);
                        }
                    }
                }
            }
        }
        #endregion

        #region Backlighting Handling
        /// <summary>
        /// Inverted mapping: checked writes enableBacklight "0" and logs "backlight_disabled", and
        /// unchecked writes "1" and logs "backlight_enabled". The manager message always carries 0.
        /// </summary>
        private void BackLightingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            if (chk != null)
            {
                if (chk.IsChecked != null)
                {
                    string paramValue = chk.IsChecked.Value ? "0" : "1";
                    Feature f = DeviceUI.DeviceModel.Device.Features.FirstOrDefault(x => x.FeatureId == 0x1982);
                    if (f != null)
                    {
                        Parameter p = f.Parameters.FirstOrDefault(x => x.Name.Equals("enableBacklight"));
                        if (p != null && p.Value != paramValue)
                        {
                            p.Value = paramValue;
                            DeviceFactory.SerializeDevice(DeviceUI.DeviceModel.Device, false);
                            string value = chk.IsChecked.Value ? "backlight_disabled" : "backlight_enabled";
                            UIToAnalytics.AddEvent("settings", value, DeviceUI.DeviceId.ToString("x"), "", "", "", new ExtIDDeviceExtraInfo(DeviceUI.ExtendedId));
                            PostToMgr.SendFeatureSettingsChange(DeviceUI.DeviceId, (ushort)0x1982, (ushort)0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes powerSave in the same feature as backlighting, with checked meaning "1". The
        /// manager message again carries 0.
        /// </summary>
        private void BatterySavingModeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            if (chk != null)
            {
                if (chk.IsChecked != null)
                {
                    string paramValue = chk.IsChecked.Value ? "1" : "0";
                    Feature f = DeviceUI.DeviceModel.Device.Features.FirstOrDefault(x => x.FeatureId == 0x1982);
                    if (f != null)
                    {
                        Parameter p = f.Parameters.FirstOrDefault(x => x.Name.Equals("powerSave"));
                        if (p != null && p.Value != paramValue)
                        {
                            p.Value = paramValue;
                            DeviceFactory.SerializeDevice(DeviceUI.DeviceModel.Device, false);
                            string value = chk.IsChecked.Value ? "battery_saving_enabled" : "battery_saving_disabled"; ;
                            UIToAnalytics.AddEvent("settings", value, DeviceUI.DeviceId.ToString("x"), "", "", "", new ExtIDDeviceExtraInfo(DeviceUI.ExtendedId));
                            PostToMgr.SendFeatureSettingsChange(DeviceUI.DeviceId, (ushort)0x1982, (ushort)0);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Unlike the other handlers, this one serializes the model under the current profile GUID
        /// and then calls DeviceUI.OptionChanged. The analytics key is built from the gesture id,
        /// and its value field carries the new Enabled state as text.
        /// </summary>
        private void SmoothScroll_Changed(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            if ((chk == null) || (chk.IsChecked == null))
                return;

            Feature f = DeviceUI.DeviceModel.Device.Features.FirstOrDefault(x => x.FeatureId == 0x6501);
            if (f != null)
            {
                Gesture g = f.Gestures.FirstOrDefault(x => x.Id == 44);
                if (g.GestureTask != null)
                {
                    string profileGuid = DeviceUI.GetProfileGuid();
                    g.GestureTask.Enabled = (chk.IsChecked == null) ? false : (bool)chk.IsChecked;

                    DeviceFactory.SerializeDevice(DeviceUI.DeviceModel.Device, profileGuid);

                    string value = AnalyticsStrings.BuildGestureStringFromKey(g.Id);
                    string secondary = "";
                    UIToAnalytics.AddEvent("settings", value, DeviceUI.DeviceId.ToString("x"), "", g.GestureTask.Enabled.ToString(), secondary, new ExtIDDeviceExtraInfo(DeviceUI.ExtendedId));
                    PostToMgr.SendFeatureSettingsChange(DeviceUI.DeviceId, (ushort)0x6501, (ushort)0);

                    DeviceUI.OptionChanged();
                }
            }
        }

        /// <summary>
        /// Offsets are relative to the target's top-left corner. Example: a target 100 wide with a
        /// 40 by 30 popup gives (60, -36), so the right edges line up and the popup's bottom sits 6
        /// above the target. The Vertical axis tells WPF to shift the popup vertically if a screen
        /// edge is in the way.
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement popupPosition = new CustomPopupPlacement(
                new Point(targetSize.Width - popupSize.Width, -6.0 - popupSize.Height),
                PopupPrimaryAxis.Vertical);
            CustomPopupPlacement[] posList = new CustomPopupPlacement[1];
            posList[0] = popupPosition;
            return posList;
        }
        /// <summary>
        /// With the same sizes and a target 20 high, this gives (60, 26): right edges aligned and
        /// the popup 6 below the target.
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement popupPosition = new CustomPopupPlacement(
                new Point(targetSize.Width - popupSize.Width, targetSize.Height + 6.0),
                PopupPrimaryAxis.Vertical);
            CustomPopupPlacement[] posList = new CustomPopupPlacement[1];
            posList[0] = popupPosition;
            return posList;
        }
        /// <summary>
        /// Fixed offset (-2, height + 2), so the popup starts slightly left of the target's left
        /// edge and just below it, whatever its size.
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement popupPosition = new CustomPopupPlacement(
                new Point(-2.0, targetSize.Height + 2.0),
                PopupPrimaryAxis.Vertical);
            CustomPopupPlacement[] posList = new CustomPopupPlacement[1];
            posList[0] = popupPosition;
            return posList;
        }
    }
}
