/*
 * Declares the handler delegate types, dependency properties and routed events through which the
 * window exposes device, host, account and update state to bindings and child controls. Each
 * routed event is registered with one of the handler delegate types declared here, and every one
 * of them uses tunneling, so a raised event travels from the tree root down to the element that
 * raised it. The dependency properties hold window-level state such as enumeration status, modal
 * and firmware-update text, device and receiver status collections and host dictionaries; WPF
 * pushes their changes to bound controls, and two of them also run change callbacks. A private
 * nested class carries one queued modal's type, text, title and parameter, and a static auto-reset
 * event is shared by every window instance.
 */
using FenleRix.Controls;
using FenleRix.Controls.Onboarding;
using FenleRix.Models;
using FenleRix.Models.Common;
using FenleRix.Models.Device.VideoInfo;
using FenleRix.Util;
using LanbeTro.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MgrToUiMessages = FenleRix.Util.MgrToUiMessages;

namespace FenleRix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, ICoreUI, INotifyPropertyChanged
    {
        /// <summary>
        /// A parameterless void delegate with the same shape as Action, but a distinct type. It
        /// cannot be used where an Action is expected, or the reverse, without wrapping.
        /// </summary>
        private delegate void AnimCompDelegate();

        /// <summary>
        /// These handler types share the (sender, args) shape but are separate delegate types. A
        /// routed event accepts only handlers of the exact type it was registered with, or a plain
        /// RoutedEventHandler. AddHandler with any other delegate type throws, even if the
        /// signature matches.
        /// </summary>
        public delegate void ConnectivityStatusEventHandler(object sender, ConnectivityStatusChangedEventArgs e);
        public delegate void BatteryStatusEventHandler(object sender, BatteryStatusChangedEventArgs e);
        public delegate void FirmwareVersionEventHandler(object sender, FirmwareVersionChangedEventArgs e);
        /// <summary>
        /// Pairs with FnDeviceArrivedEvent below, which is registered with this type.
        /// </summary>
        public delegate void FnDeviceArrivedEventHandler(object sender, DeviceArrivedEventArgs e);

        /// <summary>
        /// Takes the same DeviceArrivedEventArgs as FnDeviceArrivedEventHandler above, yet the two
        /// are not interchangeable. A handler built for FnDeviceArrivedEvent cannot be attached to
        /// DeviceArrivedEvent, and the reverse also fails.
        /// </summary>
        public delegate void DeviceArrivedEventHandler(object sender, DeviceArrivedEventArgs e);
        public delegate void DeviceDepartedEventHandler(object sender, DeviceDepartedEventArgs e);
        public delegate void EnumerateDeviceBeginEventHandler(object sender, EnumerateDeviceBeginEventArgs e);
        public delegate void EnumerateDeviceEndEventHandler(object sender, EnumerateDeviceEndEventArgs e);
        /// <summary>
        /// The host, DPI, receiver and crosslink handler types below each bind one routed event to
        /// its own argument class. A handler attached through them sees the typed args directly,
        /// with no cast from RoutedEventArgs.
        /// </summary>
        public delegate void HostSwitchUpdatedEventHandler(object sender, HostSwitchUpdatedEventArgs e);
        public delegate void DpiShiftUpdatedEventHandler(object sender, DpiShiftUpdatedEventArgs e);
        public delegate void ReceiverOpenLockErrorEventHandler(object sender, ReceiverOpenLockErrorEventArgs e);
        public delegate void CrosslinkDevicesEventHandler(object sender, CrosslinkDevicesUpdatedEventArgs e);
        public delegate void KirosCrosslinkDevicesEventHandler(object sender, KirosCrosslinkDevicesUpdatedEventArgs e);
        public delegate void CoreSettingsUpdatedEventHandler(object sender, CoreSettingsUpdatedEventArgs e);
        /// <summary>
        /// The two host-info handlers and the four Flow handlers follow the same pattern. Each
        /// argument class is paired with exactly one routed event in the region below.
        /// </summary>
        public delegate void HostInfo1815EventHandler(object sender, HostInfo1815EventArgs e);
        public delegate void HostInfo4531EventHandler(object sender, HostInfo4531EventArgs e);
        public delegate void FlowHostInfoEventHandler(object sender, FlowHostInfoEventArgs e);
        public delegate void FlowStoppedEventHandler(object sender, FlowStoppedEventArgs e);
        public delegate void FlowTestConnectionEventHandler(object sender, FlowTestConnectionStatusEventArgs e);
        public delegate void FlowDiscoveryStatusEventHandler(object sender, FlowDiscoveryStatusEventArgs e);
        public delegate void FlowHostConnectionStatusEventHandler(object sender, FlowHostConnectionStatusEventArgs e);
        public delegate void SoftwareUpdateResultsEventHandler(object sender, SoftwareUpdateResultsEventArgs e);
        public delegate void FirmwareUpdateStatusEventHandler(object sender, FirmwareUpdateStatusEventArgs e);
        public delegate void ButtonSwapStateEventHandler(object sender, ButtonSwapStateEventArgs e);
        public delegate void BluetoothRadioStatusEventHandler(object sender, BluetoothRadioStatusEventArgs e);
        public delegate void FnKeyStateChangeEventHandler(object sender, FnKeyStateChangeEventArgs e);
        public delegate void BacklightStateChangeEventHandler(object sender, BacklightStateChangeEventArgs e);
        public delegate void PluginNotInstalledClickedEventHandler(object sender, PluginNotInstalledClickedEventArgs e);
        public delegate void FnDeviceListChangeEventHandler(object sender, FnDeviceListChangeEventArgs e);
        public delegate void FnKeyCompatibilityChangeEventHandler(object sender, FnKeyCompatibilityChangeEventArgs e);
        public delegate void PluginInstalationStateEventHandler(object sender, PluginInstalationStateEventArgs e);
        /// <summary>
        /// Account handlers, from login through validation, each carry a distinct response argument
        /// type, so one handler method cannot serve two of these events unless it is wrapped.
        /// </summary>
        public delegate void UserLoginWithEmailUpdateEventHandler(object sender, UserLoginWithEmailResponseEventArgs e);
        public delegate void UserLoginWithSocialUpdateEventHandler(object sender, UserLoginWithSocialResponseEventArgs e);
        public delegate void GetUserInfoUpdateEventHandler(object sender, GetUserInfoResponseEventArgs e);
        public delegate void UserLogoutUpdateEventHandler(object sender, UserLogoutResponseEventArgs e);
        public delegate void UserCreateAccountUpdateEventHandler(object sender, UserCreateAccountResponseEventArgs e);
        public delegate void UserForgotPasswordUpdateEventHandler(object sender, UserForgotPasswordResponseEventArgs e);
        public delegate void UserResendVerificationEmailUpdateEventHandler(object sender, UserSendVerificationResponseEventArgs e);
        public delegate void ValidateUserUpdateEventHandler(object sender, ValidateUserResponseEventArgs e);
        public delegate void PluginListChangeEventHandler(object sender, PluginListChangeEventArgs e);
        /// <summary>
        /// Backup, restore, subscription and locale handlers complete the set of per-response
        /// delegate types used by the routed events below.
        /// </summary>
        public delegate void DeviceBackupUpdateEventHandler(object sender, DeviceBackupResponseEventArgs e);
        public delegate void GetDeviceBackupListUpdateEventHandler(object sender, GetDeviceBackupListResponseEventArgs e);
        public delegate void GetRestoreDeviceResponseUpdateEventHandler(object sender, GetRestoreDeviceResponseEventArgs e);
        public delegate void GetRestorePluginListResponseUpdateEventHandler(object sender, GetRestorePluginListResponseEventArgs e);
        public delegate void GetEmailSubscriptionStatusResponseUpdateEventHandler(object sender, GetEmailSubscriptionStatusResponseEventArgs e);
        public delegate void UserLocaleUpdateEventHandler(object sender, UserLocaleResponseEventArgs e);
        
        /// <summary>
        /// Each load delegate receives the window as an explicit parameter next to the numeric
        /// device id, so its target need not be a MainWindow instance method.
        /// </summary>
        private delegate void LoadDeviceDelegate(MainWindow parent, uint devId, IPC.Types.DeviceType devType);
        public delegate void LoadDeviceModelDelegate(MainWindow parent, uint devId, List<string> guids);
        public delegate void LoadVideoDelegate(MainWindow parent, uint devId);
        /// <summary>
        /// The completed delegates pass back the produced object together with a device id of the
        /// same uint type the load delegates take.
        /// </summary>
        public delegate void LoadDeviceModelCompletedDelegate(Models.DeviceViewModel model, uint devId);
        public delegate void LoadVideoCompletedDelegate(Models.Device.VideoInfo.VideoInfo model, uint devId);
        /// <summary>
        /// Receives a Type rather than an instance, so a target gets type information for a device
        /// library and must create any object itself.
        /// </summary>
        private delegate void LoadDeviceLibCompleteDelegate(Type tInfo, uint devId);
        /// <summary>
        /// Receives an already created IDeviceUI instance together with its device id.
        /// </summary>
        private delegate void LoadDeviceCompleteDelegate(Util.IDeviceUI devUI, uint devId);

        /// <summary>
        /// Takes a single bool and returns nothing; it fits any target with that shape.
        /// </summary>
        public delegate void SimpleBooleanDelegate(bool val);

        /// <summary>
        /// Bundles what one queued modal needs. Type, Message and Title are set by the constructor
        /// and Parameter afterwards. All four are public mutable fields, so any holder can change
        /// them after the object is queued.
        /// </summary>
        private class ModalQueueObject
        {
            public ModalTypes Type;
            public string Message;
            public string Title;
            /// <summary>
            /// The object a modal opened with a parameter hands back to its continue action.
            /// </summary>
            public object Parameter;
            /// <summary>
            /// Leaves Parameter null; callers that need one assign it after construction.
            /// </summary>
            public ModalQueueObject(ModalTypes type, string msg, string title) { this.Type = type; this.Message = msg; this.Title = title; }
            public override bool Equals(Object obj)
            {
                // The as-cast makes a null argument, or an object of any other type, compare
                // unequal instead of throwing.
                ModalQueueObject otherObj = obj as ModalQueueObject;
                if (otherObj == null) { return false; }
                // Equality compares only Type and Message; Title is ignored, so two queued modals
                // that differ only in title count as the same entry. A null message equals only
                // another null message.
                // GetHashCode is not overridden to match, so hash-based collections will not treat
                // equal objects as the same key.
                return otherObj.Type == this.Type && string.Equals(otherObj.Message, this.Message);
            }
        }

        /// <summary>
        /// Created unsignaled, so a thread waiting on it blocks until Set is called. Each Set
        /// releases one waiter and then resets automatically. Being static, one event is shared by
        /// every MainWindow instance.
        /// </summary>
        private static AutoResetEvent s_event = new AutoResetEvent(false);

        /// <summary>
        /// The None option adds no layout, render or binding flags, so a change does not itself
        /// trigger measure or arrange. OnIsEnumeratingChanged runs whenever the effective value
        /// changes, such as false to true. It does not run when the property is set to the value it
        /// already holds, nor for the initial default.
        /// </summary>
        public static readonly DependencyProperty IsEnumeratingProperty =
            DependencyProperty.Register("IsEnumerating", typeof(bool), typeof(MainWindow),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.None, OnIsEnumeratingChanged));
        /// <summary>
        /// Reads return NotRequested until a value is set. OnPrimaryEnumerationStatusChanged fires
        /// only on an actual change of value, for example NotRequested to another status, and never
        /// for the default itself.
        /// </summary>
        public static readonly DependencyProperty PrimaryEnumerationStatusProperty =
            DependencyProperty.Register("PrimaryEnumerationStatus", typeof(IPC.Message.PrimaryEnumerationStatus), typeof(MainWindow),
                new FrameworkPropertyMetadata(IPC.Message.PrimaryEnumerationStatus.NotRequested, FrameworkPropertyMetadataOptions.None, OnPrimaryEnumerationStatusChanged));
        /// <summary>
        /// Plain metadata with no callback, so a change is seen only by bindings and
        /// property-changed listeners.
        /// </summary>
        public static readonly DependencyProperty IsGlobalButtonSwapEnabledProperty =
            DependencyProperty.Register("IsGlobalButtonSwapEnabled", typeof(Boolean), typeof(MainWindow), new PropertyMetadata(false));

        /// <summary>
        /// Modal title and text start as empty strings rather than null, so bound text elements
        /// show nothing instead of falling back to a binding default.
        /// </summary>
        public static readonly DependencyProperty ModalTitleTextProperty =
            DependencyProperty.Register("ModalTitleText", typeof(string), typeof(MainWindow), new PropertyMetadata(System.String.Empty));
        public static readonly DependencyProperty ModalTextProperty =
            DependencyProperty.Register("ModalText", typeof(string), typeof(MainWindow), new PropertyMetadata(System.String.Empty));
        /// <summary>
        /// Like the modal text, this and the firmware-update text start empty.
        /// </summary>
        public static readonly DependencyProperty FadingMessageTextProperty =
            DependencyProperty.Register("FadingMessageText", typeof(string), typeof(MainWindow), new PropertyMetadata(System.String.Empty));
        public static readonly DependencyProperty FirmwareUpdateTextProperty =
            DependencyProperty.Register("FirmwareUpdateText", typeof(string), typeof(MainWindow), new PropertyMetadata(System.String.Empty));
        /// <summary>
        /// The default must match the registered type exactly. A bare 0 is an int and would make
        /// registration throw when the type initializes, so the value is cast to double.
        /// </summary>
        public static readonly DependencyProperty FirmwareUpdateProgressProperty =
            DependencyProperty.Register("FirmwareUpdateProgress", typeof(double), typeof(MainWindow), new PropertyMetadata((double)0));
        /// <summary>
        /// Both strings here start empty until a value is assigned.
        /// </summary>
        public static readonly DependencyProperty AdpUniTitleTextProperty =
            DependencyProperty.Register("AdpUniTitleText", typeof(string), typeof(MainWindow), new PropertyMetadata(System.String.Empty));
        public static readonly DependencyProperty AdpUniDescTextProperty =
            DependencyProperty.Register("AdpUniDescText", typeof(string), typeof(MainWindow), new PropertyMetadata(System.String.Empty));
        /// <summary>
        /// These three visibility flags default to true, so the matching buttons count as showing
        /// until each flag is set to false.
        /// </summary>
        public static readonly DependencyProperty IsAdpUniButtonShowingProperty =
            DependencyProperty.Register("IsAdpUniButtonShowing", typeof(bool), typeof(MainWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty IsAdpWrlsButtonShowingProperty =
            DependencyProperty.Register("IsAdpWrlsButtonShowing", typeof(bool), typeof(MainWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty IsAdpAdvButtonShowingProperty =
            DependencyProperty.Register("IsAdpAdvButtonShowing", typeof(bool), typeof(MainWindow), new PropertyMetadata(true));
        /// <summary>
        /// Defaults to false, unlike the three showing flags above.
        /// </summary>
        public static readonly DependencyProperty IsUnifyingAvailableProperty =
            DependencyProperty.Register("IsUnifyingAvailable", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));
        /// <summary>
        /// A reference-type default in metadata would be one object shared by every MainWindow, so
        /// the default is null. Each window must assign its own collection; until then, bindings to
        /// it see null. Changes within the assigned collection reach bindings through
        /// ObservableCollection notifications.
        /// </summary>
        public static readonly DependencyProperty CoreDeviceStatusCollectionProperty =
            DependencyProperty.Register("CoreDeviceStatusCollection", typeof(ObservableCollection<UniqueDeviceStatus>), typeof(MainWindow),
                new PropertyMetadata(null));
        /// <summary>
        /// SharedDeviceStatusCollection and DisplayDeviceStatusCollection hold the same element
        /// type but are separate properties. They refer to one object only if both are assigned the
        /// same instance.
        /// </summary>
        public static readonly DependencyProperty SharedDeviceStatusCollectionProperty =
            DependencyProperty.Register("SharedDeviceStatusCollection", typeof(ObservableCollection<SharedDeviceStatus>), typeof(MainWindow),
                new PropertyMetadata(null));
        /// <summary>
        /// Receiver statuses follow the same pattern: null until an instance is assigned.
        /// </summary>
        public static readonly DependencyProperty CoreReceiverStatusCollectionProperty =
            DependencyProperty.Register("CoreReceiverStatusCollection", typeof(ObservableCollection<ReceiverStatus>), typeof(MainWindow),
                new PropertyMetadata(null));
        public static readonly DependencyProperty DisplayDeviceStatusCollectionProperty =
            DependencyProperty.Register("DisplayDeviceStatusCollection", typeof(ObservableCollection<SharedDeviceStatus>), typeof(MainWindow),
                new PropertyMetadata(null));
        /// <summary>
        /// Holds a single status object rather than a collection, and is null whenever none has
        /// been assigned.
        /// </summary>
        public static readonly DependencyProperty MouseOverDeviceProperty =
            DependencyProperty.Register("MouseOverDevice", typeof(SharedDeviceStatus), typeof(MainWindow),
                new PropertyMetadata(null));
        /// <summary>
        /// The two device lists have the same element type and each starts null.
        /// </summary>
        public static readonly DependencyProperty UnifyingDeviceListProperty =
            DependencyProperty.Register("UnifyingDeviceList", typeof(ObservableCollection<DeviceInfoSimple>), typeof(MainWindow),
                new PropertyMetadata(null));
        public static readonly DependencyProperty BluetoothDeviceListProperty =
            DependencyProperty.Register("BluetoothDeviceList", typeof(ObservableCollection<DeviceInfoSimple>), typeof(MainWindow),
                new PropertyMetadata(null));
        /// <summary>
        /// Dictionary raises no change notifications. Adding or removing entries in place leaves
        /// bindings unaware; only assigning a new dictionary to the property notifies them. This
        /// holds for each dictionary property below.
        /// </summary>
        public static readonly DependencyProperty DpiShiftDictProperty =
            DependencyProperty.Register("DpiShiftDict", typeof(Dictionary<string, DpiShiftTracking>), typeof(MainWindow),
                new PropertyMetadata(null));
        /// <summary>
        /// Keyed by UInt32, as are the two host-info frame dictionaries below. The Flow dictionary
        /// further down is keyed by String, so it cannot share lookup code that expects numeric
        /// keys.
        /// </summary>
        public static readonly DependencyProperty HostSwitchDictProperty =
            DependencyProperty.Register("HostSwitchDict", typeof(Dictionary<UInt32, MgrToUiMessages.HostInfo>), typeof(MainWindow),
                new PropertyMetadata(null));
        public static readonly DependencyProperty HostInfo1815DictProperty =
            DependencyProperty.Register("HostInfo1815Dict", typeof(Dictionary<UInt32, MgrToUiMessages.HostInfo1815Frame>), typeof(MainWindow),
                new PropertyMetadata(null));
        public static readonly DependencyProperty HostInfo4531DictProperty =
            DependencyProperty.Register("HostInfo4531Dict", typeof(Dictionary<UInt32, MgrToUiMessages.HostInfo4531Frame>), typeof(MainWindow),
                new PropertyMetadata(null));
        /// <summary>
        /// Keyed by String, unlike the three UInt32-keyed host dictionaries above.
        /// </summary>
        public static readonly DependencyProperty FlowHostInfoDictProperty =
            DependencyProperty.Register("FlowHostInfoDict", typeof(Dictionary<String, MgrToUiMessages.FlowHostInfoFrame>), typeof(MainWindow),
                new PropertyMetadata(null));
        /// <summary>
        /// Defaults to the literal text "Unknown Device", so bound text shows it until a name is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register("DeviceName", typeof(String), typeof(MainWindow), new PropertyMetadata("Unknown Device"));
        /// <summary>
        /// Declared as a String with the same default text as DeviceName, not as a collection.
        /// Binding it to an items source treats the string as a sequence of characters.
        /// </summary>
        public static readonly DependencyProperty DeviceListProperty =
            DependencyProperty.Register("DeviceList", typeof(String), typeof(MainWindow), new PropertyMetadata("Unknown Device"));

        /// <summary>
        /// Also a String with the same "Unknown Device" default.
        /// </summary>
        public static readonly DependencyProperty KirosNPIDeviceListProperty =
            DependencyProperty.Register("KirosNPIDeviceList", typeof(String), typeof(MainWindow), new PropertyMetadata("Unknown Device"));

        /// <summary>
        /// Starts null like the other collection properties; a collection must be assigned before
        /// shortcut items can appear in bindings.
        /// </summary>
        public static readonly DependencyProperty ShortcutCollectionProperty =
            DependencyProperty.Register("ShortcutCollection", typeof(ObservableCollection<ShortcutItem>), typeof(MainWindow),
                new PropertyMetadata(null));
        /// <summary>
        /// Holds a control instance. A WPF element can have only one parent at a time, so placing
        /// the same object in two containers at once throws.
        /// </summary>
        public static readonly DependencyProperty OnboardingCtlProperty =
            DependencyProperty.Register("OnboardingCtl", typeof(Controls.Onboarding.OnboardingCtl), typeof(MainWindow), new PropertyMetadata(null));
        /// <summary>
        /// Both logging flags default to false.
        /// </summary>
        public static readonly DependencyProperty LoggingEnabledProperty =
            DependencyProperty.Register("LoggingEnabled", typeof(bool), typeof(MainWindow),
                new PropertyMetadata(false ));

        public static readonly DependencyProperty ShowLoggingTabProperty =
            DependencyProperty.Register("ShowLoggingTab", typeof(bool), typeof(MainWindow),
                new PropertyMetadata(false));

        /// <summary>
        /// A string property defaulting to an empty string; it is a plain string, not an image
        /// object.
        /// </summary>
        public static readonly DependencyProperty KirosAvailableDialogImageProperty =
            DependencyProperty.Register("KirosAvailableDialogImage", typeof(string), typeof(MainWindow),
                new PropertyMetadata(""));

        #region Message Events
        /// <summary>
        /// Interface used to dispatch ConnectivityChanged events to user controls
        /// </summary>
        public static readonly RoutedEvent ConnectivityStatusChangedEvent = EventManager.RegisterRoutedEvent("ConnectivityStatusChanged",
            RoutingStrategy.Tunnel, typeof(ConnectivityStatusEventHandler), typeof(MainWindow));

        /// <summary>
        /// Registered names must be unique per owner type; registering a duplicate name for
        /// MainWindow throws when the type initializes. Tunneling routes run from the root down to
        /// the raising element, so a control receives the event only if it lies on that path. A
        /// handler that marks the event Handled stops later handlers unless they were attached with
        /// handledEventsToo.
        /// </summary>
        public static readonly RoutedEvent BatteryStatusChangedEvent = EventManager.RegisterRoutedEvent("BatteryStatusChanged",
            RoutingStrategy.Tunnel, typeof(BatteryStatusEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent FirmwareVersionChangedEvent = EventManager.RegisterRoutedEvent("FirmwareVersionChanged",
            RoutingStrategy.Tunnel, typeof(FirmwareVersionEventHandler), typeof(MainWindow));

        /// <summary>
        /// Registered with FnDeviceArrivedEventHandler while the next event uses
        /// DeviceArrivedEventHandler, so handlers for the two must be created as different delegate
        /// types.
        /// </summary>
        public static readonly RoutedEvent FnDeviceArrivedEvent = EventManager.RegisterRoutedEvent("FnDeviceArrived",
            RoutingStrategy.Tunnel, typeof(FnDeviceArrivedEventHandler), typeof(MainWindow));
        
        public static readonly RoutedEvent DeviceArrivedEvent = EventManager.RegisterRoutedEvent("DeviceArrived",
            RoutingStrategy.Tunnel, typeof(DeviceArrivedEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent DeviceDepartedEvent = EventManager.RegisterRoutedEvent("DeviceDeparted",
            RoutingStrategy.Tunnel, typeof(DeviceDepartedEventHandler), typeof(MainWindow));
        /// <summary>
        /// The begin and end enumeration events are separate registrations; listeners wanting both
        /// edges must attach to each.
        /// </summary>
        public static readonly RoutedEvent EnumerateDeviceBeginEvent = EventManager.RegisterRoutedEvent("EnumerateDeviceBegin",
            RoutingStrategy.Tunnel, typeof(EnumerateDeviceBeginEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent EnumerateDeviceEndEvent = EventManager.RegisterRoutedEvent("EnumerateDeviceEnd",
            RoutingStrategy.Tunnel, typeof(EnumerateDeviceEndEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent HostSwitchUpdatedEvent = EventManager.RegisterRoutedEvent("HostSwitchUpdated",
            RoutingStrategy.Tunnel, typeof(HostSwitchUpdatedEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent DpiShiftUpdatedEvent = EventManager.RegisterRoutedEvent("DpiShiftUpdated",
            RoutingStrategy.Tunnel, typeof(DpiShiftUpdatedEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent ReceiverOpenLockErrorEvent = EventManager.RegisterRoutedEvent("ReceiverOpenLockError",
            RoutingStrategy.Tunnel, typeof(ReceiverOpenLockErrorEventHandler), typeof(MainWindow));
        /// <summary>
        /// The crosslink and Kiros crosslink events carry different argument classes and handler
        /// types.
        /// </summary>
        public static readonly RoutedEvent CrosslinkDevicesUpdatedEvent = EventManager.RegisterRoutedEvent("CrosslinkDevicesUpdated",
            RoutingStrategy.Tunnel, typeof(CrosslinkDevicesEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent KirosCrosslinkDevicesUpdatedEvent = EventManager.RegisterRoutedEvent("KirosCrosslinkDevicesUpdated",
            RoutingStrategy.Tunnel, typeof(KirosCrosslinkDevicesEventHandler), typeof(MainWindow));
        /// <summary>
        /// The registered name is "GlobalSettingsUpdated", not the field name. XAML attributes and
        /// name-based lookups must use "GlobalSettingsUpdated".
        /// </summary>
        public static readonly RoutedEvent CoreSettingsUpdatedEvent = EventManager.RegisterRoutedEvent("GlobalSettingsUpdated",
            RoutingStrategy.Tunnel, typeof(CoreSettingsUpdatedEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent HostInfo1815Event = EventManager.RegisterRoutedEvent("HostInfo1815",
            RoutingStrategy.Tunnel, typeof(HostInfo1815EventHandler), typeof(MainWindow));
        public static readonly RoutedEvent HostInfo4531Event = EventManager.RegisterRoutedEvent("HostInfo4531",
            RoutingStrategy.Tunnel, typeof(HostInfo4531EventHandler), typeof(MainWindow));
        public static readonly RoutedEvent FlowHostInfoEvent = EventManager.RegisterRoutedEvent("FlowHostInfo",
            RoutingStrategy.Tunnel, typeof(FlowHostInfoEventHandler), typeof(MainWindow));
        /// <summary>
        /// The field ends in Info, but the event is registered under the name "FlowStopped".
        /// </summary>
        public static readonly RoutedEvent FlowStoppedInfoEvent = EventManager.RegisterRoutedEvent("FlowStopped",
            RoutingStrategy.Tunnel, typeof(FlowStoppedEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent FlowTestConnectionEvent = EventManager.RegisterRoutedEvent("FlowTestConnection",
            RoutingStrategy.Tunnel, typeof(FlowTestConnectionEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent FlowDiscoveryStatusEvent = EventManager.RegisterRoutedEvent("FlowDiscoveryStatus",
            RoutingStrategy.Tunnel, typeof(FlowDiscoveryStatusEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent FlowHostConnectionStatusEvent = EventManager.RegisterRoutedEvent("FlowHostConnectionStatus",
            RoutingStrategy.Tunnel, typeof(FlowHostConnectionStatusEventHandler), typeof(MainWindow));
        /// <summary>
        /// Software-update results and firmware-update status are separate events with separate
        /// argument types.
        /// </summary>
        public static readonly RoutedEvent SoftwareUpdateResultsEvent = EventManager.RegisterRoutedEvent("SoftwareUpdateResults",
            RoutingStrategy.Tunnel, typeof(SoftwareUpdateResultsEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent FirmwareUpdateStatusEvent = EventManager.RegisterRoutedEvent("FirmwareUpdateStatus",
            RoutingStrategy.Tunnel, typeof(FirmwareUpdateStatusEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent ButtonSwapStateEvent = EventManager.RegisterRoutedEvent("ButtonSwapState",
            RoutingStrategy.Tunnel, typeof(ButtonSwapStateEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent BluetoothRadioStatusEvent = EventManager.RegisterRoutedEvent("BluetoothRadioStatus",
            RoutingStrategy.Tunnel, typeof(BluetoothRadioStatusEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent FnKeyStateChangeUpdatedEvent = EventManager.RegisterRoutedEvent("FnKeyStateChangeUpdated",
            RoutingStrategy.Tunnel, typeof(FnKeyStateChangeEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent BacklightStateChangeUpdatedEvent = EventManager.RegisterRoutedEvent("BacklightStateChangeUpdated",
            RoutingStrategy.Tunnel, typeof(BacklightStateChangeEventHandler), typeof(MainWindow));
        /// <summary>
        /// Like every event here, it tunnels. An element raising it reaches handlers on MainWindow
        /// before those on the raising element itself.
        /// </summary>
        public static readonly RoutedEvent PluginNotInstalledClickedEvent = EventManager.RegisterRoutedEvent("PluginNotInstalledClicked",
            RoutingStrategy.Tunnel, typeof(PluginNotInstalledClickedEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent FnDeviceListChangeUpdatedEvent = EventManager.RegisterRoutedEvent("FnDeviceListChangeUpdated",
            RoutingStrategy.Tunnel, typeof(FnDeviceListChangeEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent FnKeyCompatibilityChangeUpdatedEvent = EventManager.RegisterRoutedEvent("FnKeyCompatibilityChangeUpdated",
            RoutingStrategy.Tunnel, typeof(FnKeyCompatibilityChangeEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent PluginInstalationStateEvent = EventManager.RegisterRoutedEvent("PluginInstalationState",
            RoutingStrategy.Tunnel, typeof(PluginInstalationStateEventHandler), typeof(MainWindow));
        /// <summary>
        /// The account events below each correspond one-to-one with the account handler delegate
        /// types declared above.
        /// </summary>
        public static readonly RoutedEvent UserLoginWithEmailUpdateEvent = EventManager.RegisterRoutedEvent("UserLoginWithEmailUpdate",
            RoutingStrategy.Tunnel, typeof(UserLoginWithEmailUpdateEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent UserLoginWithSocialUpdateEvent = EventManager.RegisterRoutedEvent("UserLoginWithSocialUpdate",
            RoutingStrategy.Tunnel, typeof(UserLoginWithSocialUpdateEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent GetUserInfoUpdateEvent = EventManager.RegisterRoutedEvent("GetUserInfoUpdate",
            RoutingStrategy.Tunnel, typeof(GetUserInfoUpdateEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent UserLogoutUpdateEvent = EventManager.RegisterRoutedEvent("UserLogoutUpdate",
            RoutingStrategy.Tunnel, typeof(UserLogoutUpdateEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent UserCreateAccountUpdateEvent = EventManager.RegisterRoutedEvent("UserCreateAccountUpdate",
            RoutingStrategy.Tunnel, typeof(UserCreateAccountUpdateEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent UserForgotPasswordUpdateEvent = EventManager.RegisterRoutedEvent("UserForgotPasswordUpdate",
            RoutingStrategy.Tunnel, typeof(UserForgotPasswordUpdateEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent UserResendVerificationEmailUpdateEvent = EventManager.RegisterRoutedEvent("UserResendVerificationEmailUpdate",
            RoutingStrategy.Tunnel, typeof(UserResendVerificationEmailUpdateEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent ValidateUserUpdateEvent = EventManager.RegisterRoutedEvent("ValidateUserUpdate",
            RoutingStrategy.Tunnel, typeof(ValidateUserUpdateEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent PluginListChangeEvent = EventManager.RegisterRoutedEvent("PluginListChange",
            RoutingStrategy.Tunnel, typeof(PluginListChangeEventHandler), typeof(MainWindow));
        /// <summary>
        /// Backup and restore responses use four distinct events, one per response kind.
        /// </summary>
        public static readonly RoutedEvent DeviceBackupUpdateEvent = EventManager.RegisterRoutedEvent("DeviceBackupUpdate",
            RoutingStrategy.Tunnel, typeof(DeviceBackupUpdateEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent GetDeviceBackupListUpdateEvent = EventManager.RegisterRoutedEvent("GetDeviceBackupListUpdate",
            RoutingStrategy.Tunnel, typeof(GetDeviceBackupListUpdateEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent GetRestoreDeviceResponseUpdateEvent = EventManager.RegisterRoutedEvent("GetRestoreDeviceResponseUpdate",
            RoutingStrategy.Tunnel, typeof(GetRestoreDeviceResponseUpdateEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent GetRestorePluginListResponseUpdateEvent = EventManager.RegisterRoutedEvent("GetRestorePluginListResponseUpdate",
            RoutingStrategy.Tunnel, typeof(GetRestorePluginListResponseUpdateEventHandler), typeof(MainWindow));
        /// <summary>
        /// Unlike the other events, this one is registered under a name that keeps the Event
        /// suffix. Name-based references must include that suffix.
        /// </summary>
        public static readonly RoutedEvent GetEmailSubscriptionStatusResponseUpdateEvent = EventManager.RegisterRoutedEvent("GetEmailSubscriptionStatusResponseUpdateEvent",
            RoutingStrategy.Tunnel, typeof(GetEmailSubscriptionStatusResponseUpdateEventHandler), typeof(MainWindow));
        /// <summary>
        /// Last of the routed events; each registration here runs once in the static initializer
        /// shared by all windows.
        /// </summary>
        public static readonly RoutedEvent UserLocaleUpdateEvent = EventManager.RegisterRoutedEvent("UserLocaleUpdate",
            RoutingStrategy.Tunnel, typeof(UserLocaleUpdateEventHandler), typeof(MainWindow));
        #endregion
    }

}
