using FenleRix.Controls;
using FenleRix.IPC;
using FenleRix.IPC.Message;
using FenleRix.IPC.Types;
using FenleRix.IPC.Types.DFU;
using FenleRix.Models;
using FenleRix.Models.Common.Options;
using FenleRix.Models.Device.VideoInfo;
using FenleRix.Util;
using Calbelia;
using LanbeTro;
using LanbeTro.Helpers;
using LanbeTro.Models;
using Microsoft.Win32;
using MgrToUiMessages = FenleRix.Util.MgrToUiMessages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace FenleRix
{
    /// <summary>
    /// The window's start and close, its state and the CLR wrappers of its dependency properties,
    /// the device list and the loading of device pages, and the modal layer's return path.
    /// </summary>
    public partial class MainWindow : Window, ICoreUI, INotifyPropertyChanged
    {
        /// <summary>
        /// The pipe the device manager writes its messages for this UI to. Like PostToMgr's pipe
        /// (the manager's own) it carries the Windows session id, so each session's UI gets its
        /// own messages.
        /// </summary>
        private static readonly string UiPipeName = "FenleRix{7d1c5a2e-39b4-4f0a-8e6d-2b51c0f4a9d3-" + Process.GetCurrentProcess().SessionId + "}";

        /// <summary>
        /// The device page library beside the exe and the name of a device's page in it (device id in
        /// lower-case hex).
        /// </summary>
        private const string DEVICE_LIBRARY = "FenleRixViews.dll";
        private const string DEVICE_VIEW_TYPE_FORMAT = "FenleRix.Views.Device{0:x}View";

        #region Fields

        private HwndSource _hwndSource;
        private CoreViewModel _coreModel;
        private Queue<ModalQueueObject> ModalQueue;

        private ModalTypes _curModalType = ModalTypes.None;
        private ButtonTypes _lastModalButton = ButtonTypes.None;
        private object _modalDialogParameter;
        private Storyboard _modalTransitionIn;
        private Storyboard _modalTransitionOut;
        private Storyboard _modalAdditionalIn;
        private Storyboard _modalAdditionalWideIn;

        private bool IsDfuOpen;
        private uint _curDfuDeviceId;
        private DFUState _curDfuState;
        private int _dfuMaxPackets;

        private bool _isIpcAvailable;
        private bool _firstEnumeration = true;
        private bool _isInDevSelView = true;
        private bool _isDevListFading;
        private bool _bounceDeviceList;
        private bool _endEnumerationAfterFade;
        private bool _isFullLoadComplete;
        private bool _isWindowExpanded;
        private bool _isAddDeviceOpen;
        private bool _hasBluetoothReceiver;
        private bool _isBLESupported;
        private bool _uIDebugRegistry;
        private bool? _hasPendingUpdates;
        private int _devLoadCount;
        private DispatcherTimer _enumerationHeartbeat;
        private AnimCompDelegate _postSpinnerCall;
        private List<uint> _freshDevices = new List<uint>();
        private HostInfoModel _lastHostInfoModel;
        private Storyboard _cloneStoryboard;
        private string _openedLock;
        private MgrToUiMessages.CrosslinkDevices _xlinkDevices;
        private MgrToUiMessages.KirosCrosslinkDevices _xkirosLinkDevices;

        #endregion

        #region Start and close

        public MainWindow()
        {
            GarlanixTracer.TraceInformation("MainWindow() - starting");

            ReadLoggingRegistry();

            CoreDeviceStatusCollection = new ObservableCollection<UniqueDeviceStatus>();
            SharedDeviceStatusCollection = new ObservableCollection<SharedDeviceStatus>();
            CoreReceiverStatusCollection = new ObservableCollection<ReceiverStatus>();
            DisplayDeviceStatusCollection = new ObservableCollection<SharedDeviceStatus>();
            UnifyingDeviceList = new ObservableCollection<DeviceInfoSimple>();
            BluetoothDeviceList = new ObservableCollection<DeviceInfoSimple>();
            ShortcutCollection = new ObservableCollection<ShortcutItem>();
            DpiShiftDict = new Dictionary<string, DpiShiftTracking>();
            HostSwitchDict = new Dictionary<UInt32, MgrToUiMessages.HostInfo>();
            HostInfo1815Dict = new Dictionary<UInt32, MgrToUiMessages.HostInfo1815Frame>();
            HostInfo4531Dict = new Dictionary<UInt32, MgrToUiMessages.HostInfo4531Frame>();
            FlowHostInfoDict = new Dictionary<String, MgrToUiMessages.FlowHostInfoFrame>();
            ModalQueue = new Queue<ModalQueueObject>();

            // Descriptions in the UI language, English behind them for what is not translated.
            _coreModel = new CoreViewModel(CultureHelper.Instance.CultureObject.LanguageCode, "en");
            PluginManifestScanner = new PluginApplicationScanner(DirectoryHelper.GetPluginDirectory());
            GlobalBetaSettings = new BetaGlobalSettings();
            LoadIchitaroShortcut();

            InitializeComponent();

            // The storyboards' Completed handlers are set in the XAML.
            _modalTransitionIn = ModalLayer.TryFindResource("ModalTransitionInStoryboard") as Storyboard;
            _modalTransitionOut = ModalLayer.TryFindResource("ModalTransitionOutStoryboard") as Storyboard;
            _modalAdditionalIn = ModalLayer.TryFindResource("ModalAdditionalInStoryboard") as Storyboard;
            _modalAdditionalWideIn = ModalLayer.TryFindResource("ModalAdditionalWideInStoryboard") as Storyboard;

            AttachMessageHandlers();
            InitializeFlow();

            // The device pages' footer (LoginButtonView) signs in and opens the account data through these.
            CommandBindings.Add(new System.Windows.Input.CommandBinding(LogInFromFooterCommand, (s, e) => ShowLogInScreenFromFooter()));
            CommandBindings.Add(new System.Windows.Input.CommandBinding(ShowUserDataFromFooterCommand, (s, e) => ShowUserDataCommand()));

            SourceInitialized += MainWindow_SourceInitialized;
            Closing += MainWindow_Closing;
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            // The loading spinner stays up until the first enumeration has ended (CheckFullLoadComplete).
            SpinnerLayer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Every manager message reaches the window as a routed event; each handler of the partial
        /// files is attached to the event it handles (the Flow ones by InitializeFlow, the restore
        /// replies by ShowRestoreScreen).
        /// </summary>
        private void AttachMessageHandlers()
        {
            AddHandler(ConnectivityStatusChangedEvent, new ConnectivityStatusEventHandler(MainWindow_ConnectivityStatusChanged));
            AddHandler(BatteryStatusChangedEvent, new BatteryStatusEventHandler(MainWindow_BatteryStatusChanged));
            AddHandler(FirmwareVersionChangedEvent, new FirmwareVersionEventHandler(MainWindow_FirmwareVersionChanged));
            AddHandler(DeviceArrivedEvent, new DeviceArrivedEventHandler(MainWindow_DeviceArrived));
            AddHandler(DeviceDepartedEvent, new DeviceDepartedEventHandler(MainWindow_DeviceDeparted));
            AddHandler(EnumerateDeviceBeginEvent, new EnumerateDeviceBeginEventHandler(MainWindow_EnumerateDeviceBegin));
            AddHandler(EnumerateDeviceEndEvent, new EnumerateDeviceEndEventHandler(MainWindow_EnumerateDeviceEnd));
            AddHandler(HostSwitchUpdatedEvent, new HostSwitchUpdatedEventHandler(MainWindow_HostSwitchUpdated));
            AddHandler(DpiShiftUpdatedEvent, new DpiShiftUpdatedEventHandler(MainWindow_DpiShiftUpdated));
            AddHandler(CrosslinkDevicesUpdatedEvent, new CrosslinkDevicesEventHandler(MainWindow_CrosslinkDevicesUpdated));
            AddHandler(KirosCrosslinkDevicesUpdatedEvent, new KirosCrosslinkDevicesEventHandler(MainWindow_KirosCrosslinkDevicesUpdated));
            AddHandler(CoreSettingsUpdatedEvent, new CoreSettingsUpdatedEventHandler(MainWindow_CoreSettingsUpdated));
            AddHandler(HostInfo1815Event, new HostInfo1815EventHandler(MainWindow_HostInfo1815));
            AddHandler(HostInfo4531Event, new HostInfo4531EventHandler(MainWindow_HostInfo4531));
            AddHandler(SoftwareUpdateResultsEvent, new SoftwareUpdateResultsEventHandler(MainWindow_SoftwareUpdateResults));
            AddHandler(FirmwareUpdateStatusEvent, new FirmwareUpdateStatusEventHandler(MainWindow_FirmwareUpdateStatus));
            AddHandler(ButtonSwapStateEvent, new ButtonSwapStateEventHandler(MainWindow_ButtonSwapStateChanged));
            AddHandler(BluetoothRadioStatusEvent, new BluetoothRadioStatusEventHandler(MainWindow_BluetoothRadioStatus));
            AddHandler(FnKeyStateChangeUpdatedEvent, new FnKeyStateChangeEventHandler(MainWindow_FnKeyStateUpdated));
            AddHandler(BacklightStateChangeUpdatedEvent, new BacklightStateChangeEventHandler(MainWindow_BacklightStateUpdated));
            AddHandler(PluginNotInstalledClickedEvent, new PluginNotInstalledClickedEventHandler(MainWindow_PluginNotInstalledClickedUpdated));
            AddHandler(FnDeviceListChangeUpdatedEvent, new FnDeviceListChangeEventHandler(MainWindow_FnDeviceListUpdated));
            AddHandler(FnKeyCompatibilityChangeUpdatedEvent, new FnKeyCompatibilityChangeEventHandler(MainWindow_FnKeyCompatibilityUpdated));
            AddHandler(PluginInstalationStateEvent, new PluginInstalationStateEventHandler(MainWindow_PluginInstalationStateChanged));
            AddHandler(UserLoginWithEmailUpdateEvent, new UserLoginWithEmailUpdateEventHandler(MainWindow_UserLoginWithEmailUpdateEvent));
            AddHandler(UserLoginWithSocialUpdateEvent, new UserLoginWithSocialUpdateEventHandler(MainWindow_UserLoginWithSocialUpdateEvent));
            AddHandler(GetUserInfoUpdateEvent, new GetUserInfoUpdateEventHandler(MainWindow_GetUserInfoUpdateEvent));
            AddHandler(UserCreateAccountUpdateEvent, new UserCreateAccountUpdateEventHandler(MainWindow_UserCreateAccountUpdateEvent));
            AddHandler(UserForgotPasswordUpdateEvent, new UserForgotPasswordUpdateEventHandler(MainWindow_UserForgotPasswordUpdateEvent));
            AddHandler(UserLogoutUpdateEvent, new UserLogoutUpdateEventHandler(MainWindow_UserLogoutUpdateEvent));
            AddHandler(ValidateUserUpdateEvent, new ValidateUserUpdateEventHandler(MainWindow_ValidateUserUpdateEvent));
            AddHandler(PluginListChangeEvent, new PluginListChangeEventHandler(MainWindow_PluginListChanged));
            ssoOnboardingCtl.OnboardingCommand += SsoOnboardingCtl_OnboardingCommand;
        }

        /// <summary>
        /// Once the window has its handle: its messages go to GalvavoCore.WindowProc, the pipe server
        /// for the manager's messages starts, and the UI registers with the manager (starting it when
        /// no manager window exists) and asks it to enumerate the devices; its first answer makes
        /// RespondToIpcAvailable ask for the plugins.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("MainWindow_SourceInitialized()");
            _hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            _hwndSource.AddHook(WndProc);

            NamedPipeMgrToUiService.CreatePipeServer(UiPipeName);

            GalvavoCore.SendUiWindowHandle(WindowHandle);
            PrimaryEnumerationStatus = PrimaryEnumerationStatus.Requested;
            PostToMgr.SendEnumerateDevices();
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return GalvavoCore.WindowProc(hwnd, msg, wParam, lParam);
        }

        /// <summary>
        /// The manager is told the UI is closing and the pipe server stops.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            GarlanixTracer.TraceInformation("MainWindow_Closing()");
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            ((App)Application.Current).KeyHookDisable();

            PostToMgr.SendUiClosing();
            NamedPipeMgrToUiService.StopPipeServer(UiPipeName);

            if (_hwndSource != null)
            {
                _hwndSource.RemoveHook(WndProc);
            }
        }

        /// <summary>
        /// The window's handle, as the manager is given it.
        /// </summary>
        public IntPtr WindowHandle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }

        /// <summary>
        /// The manager acknowledged the UI's window handle: the connection is live.
        /// </summary>
        public void MainWindow_AckResponse()
        {
            GarlanixTracer.TraceInformation("MainWindow_AckResponse()");
            Dispatcher.BeginInvoke(new AnimCompDelegate(() =>
            {
                if (!_isIpcAvailable) RespondToIpcAvailable();
            }));
        }

        #endregion

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public MainWindow Actual
        {
            get { return this; }
        }

        public CoreViewModel CoreModel
        {
            get { return _coreModel; }
        }

        public PluginApplicationScanner PluginManifestScanner { get; private set; }

        public BetaRegistrationCore.Beta Beta { get; set; }

        public BetaGlobalSettings GlobalBetaSettings { get; private set; }

        /// <summary>
        /// Sets one beta option (email, name, registered) and saves the options.
        /// </summary>
        public void UpdateBetaOption(string name, string value)
        {
            GarlanixTracer.TraceInformation($"UpdateBetaOption({name})");
            BetaOption option = CoreModel.BetaOptions.BetaOptionList.FirstOrDefault(x => x.Name == name);
            if (option == null)
            {
                option = new BetaOption() { Name = name };
                CoreModel.BetaOptions.BetaOptionList.Add(option);
            }
            option.Value = value;
            CoreModel.SerializeBetaOptions();
        }

        public bool IsEnumerating
        {
            get { return (bool)GetValue(IsEnumeratingProperty); }
            set { SetValue(IsEnumeratingProperty, value); }
        }

        public PrimaryEnumerationStatus PrimaryEnumerationStatus
        {
            get { return (PrimaryEnumerationStatus)GetValue(PrimaryEnumerationStatusProperty); }
            set { SetValue(PrimaryEnumerationStatusProperty, value); }
        }

        private static void OnIsEnumeratingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GarlanixTracer.TraceInformation($"MainWindow.IsEnumerating - {e.NewValue}");
            ((MainWindow)d).OnPropertyChanged("IsEnumerating");
        }

        /// <summary>
        /// The manager asks the UI how far its first enumeration is; every change is told to it.
        /// </summary>
        private static void OnPrimaryEnumerationStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GarlanixTracer.TraceInformation($"MainWindow.PrimaryEnumerationStatus - {e.NewValue}");
            PostToMgr.SendPrimaryEnumerationStatus((PrimaryEnumerationStatus)e.NewValue, ((MainWindow)d).IsEnumerating);
        }

        public bool IsGlobalButtonSwapEnabled
        {
            get { return (bool)GetValue(IsGlobalButtonSwapEnabledProperty); }
            set { SetValue(IsGlobalButtonSwapEnabledProperty, value); }
        }

        public string ModalTitleText
        {
            get { return (string)GetValue(ModalTitleTextProperty); }
            set { SetValue(ModalTitleTextProperty, value); }
        }

        public string ModalText
        {
            get { return (string)GetValue(ModalTextProperty); }
            set { SetValue(ModalTextProperty, value); }
        }

        public string FadingMessageText
        {
            get { return (string)GetValue(FadingMessageTextProperty); }
            set { SetValue(FadingMessageTextProperty, value); }
        }

        public string FirmwareUpdateText
        {
            get { return (string)GetValue(FirmwareUpdateTextProperty); }
            set { SetValue(FirmwareUpdateTextProperty, value); }
        }

        public double FirmwareUpdateProgress
        {
            get { return (double)GetValue(FirmwareUpdateProgressProperty); }
            set { SetValue(FirmwareUpdateProgressProperty, value); }
        }

        public string AdpUniTitleText
        {
            get { return (string)GetValue(AdpUniTitleTextProperty); }
            set { SetValue(AdpUniTitleTextProperty, value); }
        }

        public string AdpUniDescText
        {
            get { return (string)GetValue(AdpUniDescTextProperty); }
            set { SetValue(AdpUniDescTextProperty, value); }
        }

        public bool IsAdpUniButtonShowing
        {
            get { return (bool)GetValue(IsAdpUniButtonShowingProperty); }
            set { SetValue(IsAdpUniButtonShowingProperty, value); }
        }

        public bool IsAdpWrlsButtonShowing
        {
            get { return (bool)GetValue(IsAdpWrlsButtonShowingProperty); }
            set { SetValue(IsAdpWrlsButtonShowingProperty, value); }
        }

        public bool IsAdpAdvButtonShowing
        {
            get { return (bool)GetValue(IsAdpAdvButtonShowingProperty); }
            set { SetValue(IsAdpAdvButtonShowingProperty, value); }
        }

        public bool IsUnifyingAvailable
        {
            get { return (bool)GetValue(IsUnifyingAvailableProperty); }
            set { SetValue(IsUnifyingAvailableProperty, value); }
        }

        public ObservableCollection<UniqueDeviceStatus> CoreDeviceStatusCollection
        {
            get { return (ObservableCollection<UniqueDeviceStatus>)GetValue(CoreDeviceStatusCollectionProperty); }
            set { SetValue(CoreDeviceStatusCollectionProperty, value); }
        }

        public ObservableCollection<SharedDeviceStatus> SharedDeviceStatusCollection
        {
            get { return (ObservableCollection<SharedDeviceStatus>)GetValue(SharedDeviceStatusCollectionProperty); }
            set { SetValue(SharedDeviceStatusCollectionProperty, value); }
        }

        public ObservableCollection<ReceiverStatus> CoreReceiverStatusCollection
        {
            get { return (ObservableCollection<ReceiverStatus>)GetValue(CoreReceiverStatusCollectionProperty); }
            set { SetValue(CoreReceiverStatusCollectionProperty, value); }
        }

        public ObservableCollection<SharedDeviceStatus> DisplayDeviceStatusCollection
        {
            get { return (ObservableCollection<SharedDeviceStatus>)GetValue(DisplayDeviceStatusCollectionProperty); }
            set { SetValue(DisplayDeviceStatusCollectionProperty, value); }
        }

        public SharedDeviceStatus MouseOverDevice
        {
            get { return (SharedDeviceStatus)GetValue(MouseOverDeviceProperty); }
            set { SetValue(MouseOverDeviceProperty, value); }
        }

        public ObservableCollection<DeviceInfoSimple> UnifyingDeviceList
        {
            get { return (ObservableCollection<DeviceInfoSimple>)GetValue(UnifyingDeviceListProperty); }
            set { SetValue(UnifyingDeviceListProperty, value); }
        }

        public ObservableCollection<DeviceInfoSimple> BluetoothDeviceList
        {
            get { return (ObservableCollection<DeviceInfoSimple>)GetValue(BluetoothDeviceListProperty); }
            set { SetValue(BluetoothDeviceListProperty, value); }
        }

        public Dictionary<string, DpiShiftTracking> DpiShiftDict
        {
            get { return (Dictionary<string, DpiShiftTracking>)GetValue(DpiShiftDictProperty); }
            set { SetValue(DpiShiftDictProperty, value); }
        }

        public Dictionary<UInt32, MgrToUiMessages.HostInfo> HostSwitchDict
        {
            get { return (Dictionary<UInt32, MgrToUiMessages.HostInfo>)GetValue(HostSwitchDictProperty); }
            set { SetValue(HostSwitchDictProperty, value); }
        }

        public Dictionary<UInt32, MgrToUiMessages.HostInfo1815Frame> HostInfo1815Dict
        {
            get { return (Dictionary<UInt32, MgrToUiMessages.HostInfo1815Frame>)GetValue(HostInfo1815DictProperty); }
            set { SetValue(HostInfo1815DictProperty, value); }
        }

        public Dictionary<UInt32, MgrToUiMessages.HostInfo4531Frame> HostInfo4531Dict
        {
            get { return (Dictionary<UInt32, MgrToUiMessages.HostInfo4531Frame>)GetValue(HostInfo4531DictProperty); }
            set { SetValue(HostInfo4531DictProperty, value); }
        }

        public Dictionary<String, MgrToUiMessages.FlowHostInfoFrame> FlowHostInfoDict
        {
            get { return (Dictionary<String, MgrToUiMessages.FlowHostInfoFrame>)GetValue(FlowHostInfoDictProperty); }
            set { SetValue(FlowHostInfoDictProperty, value); }
        }

        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        public string DeviceList
        {
            get { return (string)GetValue(DeviceListProperty); }
            set { SetValue(DeviceListProperty, value); }
        }

        public string KirosNPIDeviceList
        {
            get { return (string)GetValue(KirosNPIDeviceListProperty); }
            set { SetValue(KirosNPIDeviceListProperty, value); }
        }

        public ObservableCollection<ShortcutItem> ShortcutCollection
        {
            get { return (ObservableCollection<ShortcutItem>)GetValue(ShortcutCollectionProperty); }
            set { SetValue(ShortcutCollectionProperty, value); }
        }

        public bool LoggingEnabled
        {
            get { return (bool)GetValue(LoggingEnabledProperty); }
            set { SetValue(LoggingEnabledProperty, value); }
        }

        public bool ShowLoggingTab
        {
            get { return (bool)GetValue(ShowLoggingTabProperty); }
            set { SetValue(ShowLoggingTabProperty, value); }
        }

        public string KirosAvailableDialogImage
        {
            get { return (string)GetValue(KirosAvailableDialogImageProperty); }
            set { SetValue(KirosAvailableDialogImageProperty, value); }
        }

        /// <summary>
        /// The firmware-update modal is open: the window is in DFU mode and asks the manager for no
        /// software updates.
        /// </summary>
        private bool IsDfuMode
        {
            get { return IsDfuOpen; }
        }

        /// <summary>
        /// Whether the sign-in button shows its notification mark.
        /// </summary>
        public bool ShowLoginNotification
        {
            get { return _showLoginNotification; }
            set { _showLoginNotification = value; OnPropertyChanged("ShowLoginNotification"); }
        }
        private bool _showLoginNotification;

        /// <summary>
        /// The footer's sign-in button and its signed-in initials button (LoginButtonView).
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand LogInFromFooterCommand = new System.Windows.Input.RoutedCommand();
        public static readonly System.Windows.Input.RoutedCommand ShowUserDataFromFooterCommand = new System.Windows.Input.RoutedCommand();

        /// <summary>
        /// The signed-in state the footer shows; set with the profile panel's (UserLogoutLayer).
        /// </summary>
        public bool IsUserLoggedIn
        {
            get { return _isUserLoggedIn; }
            set { _isUserLoggedIn = value; OnPropertyChanged("IsUserLoggedIn"); }
        }
        private bool _isUserLoggedIn;

        public bool IsUserVerified
        {
            get { return _isUserVerified; }
            set { _isUserVerified = value; OnPropertyChanged("IsUserVerified"); }
        }
        private bool _isUserVerified;

        /// <summary>
        /// The first letter of the user's given name (the only name the account info carries).
        /// </summary>
        public string UserInitials
        {
            get { return _userInitials; }
            set { _userInitials = value; OnPropertyChanged("UserInitials"); }
        }
        private string _userInitials = string.Empty;

        /// <summary>
        /// Whether the Duolink tutorial was seen, as the onboarding control keeps it.
        /// </summary>
        public bool DuolinkTutorialViewed { get; set; }

        #endregion

        #region Logging

        /// <summary>
        /// Logging stays on across starts until the time kept in the UIDebug key.
        /// </summary>
        private void ReadLoggingRegistry()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.UIDebug)))
                {
                    if (key == null) return;
                    _uIDebugRegistry = true;
                    string until = key.GetValue("LoggingEnabledUntil") as string;
                    DateTime time;
                    if (DateTime.TryParse(until, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time))
                    {
                        GarlanixTracer.LoggingEnabledUntil = time;
                        LoggingEnabled = GarlanixTracer.IsLoggingEnabled;
                    }
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("ReadLoggingRegistry() - " + ex.Message);
            }
        }

        /// <summary>
        /// Switches logging on for the given time (or off), keeps the end time in the UIDebug key and
        /// returns it as text (empty when it could not be kept).
        /// </summary>
        public string LoggingRegistrySet(bool enable, TimeSpan duration)
        {
            GarlanixTracer.TraceInformation($"LoggingRegistrySet({enable}, {duration})");
            DateTime until = enable ? DateTime.Now + duration : DateTime.MinValue;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryUserKeys.GetRegistryKeyPath(RegistryUserKeys.RegistryKeyId.UIDebug)))
                {
                    key.SetValue("LoggingEnabledUntil", until.ToString("o", CultureInfo.InvariantCulture));
                }
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError("LoggingRegistrySet() - " + ex.Message);
                return string.Empty;
            }
            GarlanixTracer.LoggingEnabledUntil = until;
            LoggingEnabled = enable;
            return enable ? until.ToString("g", CultureInfo.CurrentCulture) : string.Empty;
        }

        #endregion

        #region Device list

        /// <summary>
        /// The supported devices that are present now.
        /// </summary>
        public List<SharedDeviceStatus> GetActiveDeviceList()
        {
            return SharedDeviceStatusCollection.Where(x => x.IsAvailable).ToList();
        }

        /// <summary>
        /// The add-device lists: the present devices connected through a Unifying receiver and those
        /// connected by Bluetooth.
        /// </summary>
        private void UpdateAddDeviceLists()
        {
            UnifyingDeviceList.Clear();
            BluetoothDeviceList.Clear();
            foreach (UniqueDeviceStatus uds in CoreDeviceStatusCollection)
            {
                if (!uds.IsAvailable) continue;
                if (uds.ConnectivityType == ConnectionType.Unifying)
                {
                    UnifyingDeviceList.Add(new DeviceInfoSimple(uds.DeviceId, uds.DeviceName));
                }
                else if (uds.ConnectivityType == ConnectionType.Bluetooth || uds.ConnectivityType == ConnectionType.BLE || uds.ConnectivityType == ConnectionType.BleOverHid)
                {
                    BluetoothDeviceList.Add(new DeviceInfoSimple(uds.DeviceId, uds.DeviceName));
                }
            }
        }

        /// <summary>
        /// The battery icon of a device from the status of its core entry (the slot given, else its
        /// first entry).
        /// </summary>
        private void SmartUpdateBatteryStatus(uint devId, uint extId, string uniqueId)
        {
            UniqueDeviceStatus uds = CoreDeviceStatusCollection.FirstOrDefault(x => x.DeviceId == devId && (string.IsNullOrEmpty(uniqueId) || x.UniqueId == uniqueId))
                ?? CoreDeviceStatusCollection.FirstOrDefault(x => x.DeviceId == devId);
            SharedDeviceStatus shared = SharedDeviceStatusCollection.FirstOrDefault(x => x.DeviceId == devId);
            if (uds == null || shared == null) return;

            BatteryStatusChangedEventArgs e = uds.IsUnifiedBattery
                ? new BatteryStatusChangedEventArgs(uds.UniqueId, devId, extId, uds.ChargingStatus, uds.ChargeLevel, uds.NumberofLevels, uds.StateOfCharge, false)
                : new BatteryStatusChangedEventArgs(uds.UniqueId, devId, extId, uds.BatteryStatus, uds.ChargeLevel, uds.NumberofLevels, false);
            shared.IsUnifiedBattery = uds.IsUnifiedBattery;
            shared.BatteryStatusBrush = uds.IsUnifiedBattery ? GetUnifiedBatteryIconBrush(e) : GetBatteryIconBrush(e);
            shared.BatteryStatusTooltipString = uds.IsUnifiedBattery ? GetUnifiedBatteryIconTooltip(e) : GetBatteryIconTooltip(e);
            shared.BatteryStatusVisibility = GetBatteryIconVisibility(devId);
            if (shared.DeviceInstance != null)
            {
                shared.DeviceInstance.BatteryChanged(e);
            }
        }

        /// <summary>
        /// After a new enumeration, the devices that did not come back leave the lists; a loaded
        /// page of such a device closes.
        /// </summary>
        private void RemoveUnpairedDevices()
        {
            GarlanixTracer.TraceInformation("RemoveUnpairedDevices()");
            foreach (UniqueDeviceStatus uds in CoreDeviceStatusCollection.Where(x => !x.IsAvailable).ToList())
            {
                CoreDeviceStatusCollection.Remove(uds);
            }
            foreach (ReceiverStatus recv in CoreReceiverStatusCollection.Where(x => !x.IsAvailable).ToList())
            {
                CoreReceiverStatusCollection.Remove(recv);
            }
            foreach (SharedDeviceStatus sds in SharedDeviceStatusCollection.Where(x => !x.IsAvailable).ToList())
            {
                if (LoadedDevice != null && LoadedDevice.DeviceId == sds.DeviceId)
                {
                    DeviceDetailLayer.Children.Clear();
                    LoadedDevice.RemovedFromView();
                    LoadedDevice = null;
                }
                SharedDeviceStatusCollection.Remove(sds);
                DisplayDeviceStatusCollection.Remove(sds);
            }
            UpdateAddDeviceLists();
        }

        /// <summary>
        /// The DPI shift state is read again from what is stored, and the loaded page follows it.
        /// </summary>
        private void UpdateDpiChannels()
        {
            DpiShiftDict = DpiShiftTracking.ReadStored();
            if (LoadedDevice != null)
            {
                LoadedDevice.OptionChanged();
            }
        }

        /// <summary>
        /// Flow keys a device's hosts by device and unit, e.g. device 0xb023 unit 0x1a2b3c4d gives
        /// "b023_1a2b3c4d".
        /// </summary>
        public string GenerateFlowId(uint deviceId, uint unitId)
        {
            return string.Format("{0:x}_{1:x}", deviceId, unitId);
        }

        /// <summary>
        /// The window grows to its full size once devices are shown.
        /// </summary>
        private void ExpandWindow()
        {
            if (_isWindowExpanded) return;
            Storyboard expand = PresentationGrid.TryFindResource("ExpandStoryboard") as Storyboard;
            if (expand != null)
            {
                expand.Begin(PresentationGrid);
            }
            _isWindowExpanded = true;
        }

        /// <summary>
        /// The end of the first enumeration ends the loading: the spinner goes and the device list
        /// (or the only device) shows.
        /// </summary>
        private void CheckFullLoadComplete(bool fadeSpinner = true)
        {
            GarlanixTracer.TraceInformation($"CheckFullLoadComplete() - complete {_isFullLoadComplete}, enumerating {IsEnumerating}, first {_firstEnumeration}");
            if (_isFullLoadComplete || IsEnumerating || _firstEnumeration) return;

            _isFullLoadComplete = true;
            Storyboard fade = fadeSpinner ? SpinnerLayer.TryFindResource("FadeOutStoryboard") as Storyboard : null;
            if (fade != null)
            {
                fade.Begin();
            }
            else
            {
                SpinnerLayer.Visibility = Visibility.Collapsed;
            }
            ShowDeviceListView(false, true);
        }

        /// <summary>
        /// Runs while a later enumeration lasts; an enumeration whose end never comes is ended here
        /// after the manager stays silent for the heartbeat's time.
        /// </summary>
        private void _enumerationHeartbeat_Tick(object sender, EventArgs e)
        {
            GarlanixTracer.TraceWarning("EnumerationHeartbeat - enumeration end not received, ending it");
            RaiseEvent(new EnumerateDeviceEndEventArgs());
        }

        public void ShowDeviceListView()
        {
            ShowDeviceListView(true, false);
        }

        /// <summary>
        /// Shows the list of the present devices. With handleLockRequest a single device with a page
        /// is opened straight away; an empty list shows the no-devices panel.
        /// </summary>
        public void ShowDeviceListView(bool animate, bool handleLockRequest = true)
        {
            GarlanixTracer.TraceInformation($"ShowDeviceListView({animate}, {handleLockRequest})");
            DisplayDeviceStatusCollection.Clear();
            foreach (SharedDeviceStatus sds in SharedDeviceStatusCollection.Where(x => x.IsAvailable))
            {
                DisplayDeviceStatusCollection.Add(sds);
            }

            if (handleLockRequest && DisplayDeviceStatusCollection.Count == 1 && DisplayDeviceStatusCollection[0].DeviceInstance != null)
            {
                ShowDevice(DisplayDeviceStatusCollection[0].DeviceId, false);
                return;
            }

            if (LoadedDevice != null)
            {
                LoadedDevice.RemovedFromView();
                LoadedDevice = null;
            }
            DeviceDetailLayer.Children.Clear();
            DeviceDetailLayer.Visibility = Visibility.Collapsed;
            DeviceListGrid.Visibility = Visibility.Visible;
            // A fade left on the list is taken off, so it shows at full opacity.
            DeviceListGrid.BeginAnimation(OpacityProperty, null);
            DeviceListGrid.Opacity = 1;
            NoDevicesPanel.Visibility = DisplayDeviceStatusCollection.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            _isInDevSelView = true;
            if (DisplayDeviceStatusCollection.Count > 0) ExpandWindow();

            if (animate)
            {
                Storyboard fadeIn = DeviceListGrid.TryFindResource("FadeInStoryboard") as Storyboard;
                if (fadeIn != null) fadeIn.Begin();
            }
        }

        /// <summary>
        /// The list has faded out: when devices changed meanwhile (bounce) it is rebuilt and fades in.
        /// </summary>
        private void DeviceListFadeOut_Completed(object sender, EventArgs e)
        {
            _isDevListFading = false;
            EndEnumerationAfterFade();
            if (_bounceDeviceList)
            {
                _bounceDeviceList = false;
                ShowDeviceListView(true, false);
            }
        }

        /// <summary>
        /// The spinner has faded: the layer goes, then the call waiting for it runs (the pending
        /// update dialog), or else the device list shows again.
        /// </summary>
        private void SpinnerFadeOut_Completed(object sender, EventArgs e)
        {
            SpinnerLayer.Visibility = Visibility.Collapsed;
            EndEnumerationAfterFade();
            if (_postSpinnerCall != null)
            {
                AnimCompDelegate call = _postSpinnerCall;
                _postSpinnerCall = null;
                call();
            }
            else if (_isFullLoadComplete && _isInDevSelView)
            {
                ShowDeviceListView(true, true);
            }
        }

        /// <summary>
        /// A later enumeration that ended while the list was shown ends when the fade it waits for
        /// (the list's bounce or the spinner's) completes, as EnumerateDeviceEnd's other path ends
        /// it: IsEnumerating is cleared and the devices that did not come back leave the lists.
        /// </summary>
        private void EndEnumerationAfterFade()
        {
            GarlanixTracer.TraceInformation($"EndEnumerationAfterFade() - pending {_endEnumerationAfterFade}");
            if (!_endEnumerationAfterFade) return;

            _endEnumerationAfterFade = false;
            IsEnumerating = false;
            RemoveUnpairedDevices();
            _devLoadCount = 0;
        }

        /// <summary>
        /// Opens a device's page in the detail layer. A device whose page is not (yet) there stays
        /// in the list.
        /// </summary>
        private void ShowDevice(uint devId, bool fromDeviceSelector)
        {
            GarlanixTracer.TraceInformation($"ShowDevice({devId:x}, {fromDeviceSelector})");
            SharedDeviceStatus shared = SharedDeviceStatusCollection.FirstOrDefault(x => x.DeviceId == devId);
            if (shared == null || shared.DeviceInstance == null)
            {
                GarlanixTracer.TraceWarning($"ShowDevice() - no page for device {devId:x}, staying in the list");
                DeviceListGrid.Visibility = Visibility.Visible;
                DeviceListGrid.BeginAnimation(OpacityProperty, null);
                DeviceListGrid.Opacity = 1;
                return;
            }

            if (LoadedDevice == shared.DeviceInstance && !_isInDevSelView && DeviceDetailLayer.Visibility == Visibility.Visible)
            {
                return;
            }
            if (LoadedDevice != null && LoadedDevice != shared.DeviceInstance)
            {
                LoadedDevice.RemovedFromView();
            }
            DeviceDetailLayer.Children.Clear();
            DeviceDetailLayer.Children.Add(shared.DeviceInstance.Actual);
            LoadedDevice = shared.DeviceInstance;

            _isInDevSelView = false;
            DeviceListGrid.Visibility = Visibility.Collapsed;
            NoDevicesPanel.Visibility = Visibility.Collapsed;
            DeviceDetailLayer.Visibility = Visibility.Visible;
            ExpandWindow();

            LoadedDevice.AddedToView(fromDeviceSelector);
            PostToMgr.SendGetFlowHostInfo(devId);
        }

        /// <summary>
        /// Opens a device's page from wherever the window is.
        /// </summary>
        private void BounceToDevice(uint devId)
        {
            ShowDevice(devId, false);
        }

        public void SwitchLoadedDevice(uint newDeviceId, int newTab = 0)
        {
            GarlanixTracer.TraceInformation($"SwitchLoadedDevice({newDeviceId:x}, {newTab})");
            ShowDevice(newDeviceId, false);
            if (LoadedDevice != null && LoadedDevice.DeviceId == newDeviceId)
            {
                LoadedDevice.NavigateToTab(newTab);
            }
        }

        public void HideDeviceView()
        {
            GarlanixTracer.TraceInformation("HideDeviceView()");
            DeviceDetailLayer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A device page has its model (the window calls it when the model has loaded).
        /// </summary>
        public void DeviceFullLoadComplete(uint devId)
        {
            GarlanixTracer.TraceInformation($"DeviceFullLoadComplete({devId:x})");
            SharedDeviceStatus shared = SharedDeviceStatusCollection.FirstOrDefault(x => x.DeviceId == devId);
            if (shared != null)
            {
                shared.IsFullyLoaded = true;
                shared.IsLoading = false;
            }
            if (_devLoadCount > 0) _devLoadCount--;

            // The list is shown again once the page is there, so a single device opens.
            if (_isFullLoadComplete && _isInDevSelView && !IsEnumerating && DisplayDeviceStatusCollection.Count <= 1)
            {
                ShowDeviceListView(false, true);
            }
        }

        /// <summary>
        /// Switches the window's own areas, the title bar and the device list, off beneath an
        /// overlay. The overlays are their siblings in PresentationGrid, and the device page
        /// switches its own areas, so the overlay that opens keeps its clicks.
        /// </summary>
        public void DisableAreas()
        {
            TitleBar.IsHitTestVisible = false;
            DeviceListGrid.IsHitTestVisible = false;
            NoDevicesPanel.IsHitTestVisible = false;
        }

        public void EnableAreas()
        {
            TitleBar.IsHitTestVisible = true;
            DeviceListGrid.IsHitTestVisible = true;
            NoDevicesPanel.IsHitTestVisible = true;
        }

        /// <summary>
        /// The Ichitaro device's applications: the application table's programs that are installed
        /// join the shortcut list.
        /// </summary>
        public void LoadIchitaroShortcut()
        {
            GarlanixTracer.TraceInformation("LoadIchitaroShortcut()");
            if (CoreModel.AppTable == null) return;
            foreach (AppTableEntry entry in CoreModel.AppTable.AppEntries)
            {
                if (string.IsNullOrEmpty(entry.Executable) || !File.Exists(entry.Executable)) continue;
                if (ShortcutCollection.Any(x => string.Equals(x.FullPath, entry.Executable, StringComparison.OrdinalIgnoreCase))) continue;
                ShortcutCollection.Add(new ShortcutItem(entry.Executable));
            }
        }

        #endregion

        #region Device pages

        /// <summary>
        /// Loads a device's page: the page type is looked up in the device library on a worker, the
        /// page is created on the UI thread, then its model and video info are loaded on workers.
        /// </summary>
        private void LoadDevice(uint devId)
        {
            GarlanixTracer.TraceInformation($"LoadDevice({devId:x})");
            SharedDeviceStatus shared = SharedDeviceStatusCollection.FirstOrDefault(x => x.DeviceId == devId);
            if (shared != null) shared.IsLoading = true;
            _devLoadCount++;

            UniqueDeviceStatus uds = CoreDeviceStatusCollection.FirstOrDefault(x => x.DeviceId == devId);
            DeviceType devType = uds != null ? uds.DeviceType : DeviceType.Unknown;

            LoadDeviceDelegate loader = LoadDeviceLibrary;
            loader.BeginInvoke(this, devId, devType, null, null);
        }

        /// <summary>
        /// Finds FenleRix.Views.Device{devId:x}View in FenleRixViews.dll beside the exe; null when the
        /// library or the page is missing.
        /// </summary>
        private static void LoadDeviceLibrary(MainWindow parent, uint devId, DeviceType devType)
        {
            Type tInfo = null;
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEVICE_LIBRARY);
                Assembly library = Assembly.LoadFrom(path);
                tInfo = library.GetType(string.Format(DEVICE_VIEW_TYPE_FORMAT, devId));
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError($"LoadDeviceLibrary({devId:x}) - {ex.Message}");
            }
            GarlanixTracer.TraceInformation($"LoadDeviceLibrary({devId:x}, {devType}) - page {(tInfo == null ? "not found" : tInfo.FullName)}");
            parent.Dispatcher.BeginInvoke(new LoadDeviceLibCompleteDelegate(parent.LoadDeviceLibComplete), tInfo, devId);
        }

        private void LoadDeviceLibComplete(Type tInfo, uint devId)
        {
            // A device with no page stays in the list without one (LoadDeviceComplete with no page).
            SharedDeviceStatus shared = SharedDeviceStatusCollection.FirstOrDefault(x => x.DeviceId == devId);
            IDeviceUI devUI = null;
            if (tInfo != null && shared != null)
            {
                try
                {
                    devUI = (IDeviceUI)Activator.CreateInstance(tInfo, new object[] { this, devId, shared.ExtendedId });
                }
                catch (Exception ex)
                {
                    GarlanixTracer.TraceError($"LoadDeviceLibComplete({devId:x}) - {ex}");
                }
            }
            LoadDeviceComplete(devUI, devId);
        }

        private void LoadDeviceComplete(IDeviceUI devUI, uint devId)
        {
            SharedDeviceStatus shared = SharedDeviceStatusCollection.FirstOrDefault(x => x.DeviceId == devId);
            if (devUI == null || shared == null)
            {
                if (shared != null) shared.IsLoading = false;
                if (_devLoadCount > 0) _devLoadCount--;
                return;
            }
            shared.DeviceInstance = devUI;

            LoadDeviceModelDelegate modelLoader = LoadDeviceModel;
            modelLoader.BeginInvoke(this, devId, GetAppProfileGuids(devId), null, null);
            LoadVideoDelegate videoLoader = LoadVideo;
            videoLoader.BeginInvoke(this, devId, null, null);
        }

        /// <summary>
        /// The guids of the application profiles saved for the device (its Profiles folder).
        /// </summary>
        private static List<string> GetAppProfileGuids(uint devId)
        {
            string folder = devId == 441275 ? "6b018_3" : string.Format("{0:x}", devId);
            string path = Path.Combine(SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.CommonApplicationData), folder, "Profiles");
            if (!Directory.Exists(path)) return new List<string>();
            return Directory.GetFiles(path, "*.xml").Select(Path.GetFileNameWithoutExtension).ToList();
        }

        public static void LoadDeviceModel(MainWindow parent, uint devId, List<string> guids)
        {
            DeviceViewModel model = null;
            try
            {
                model = new DeviceViewModel(devId, guids);
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError($"LoadDeviceModel({devId:x}) - {ex}");
            }
            parent.Dispatcher.BeginInvoke(new LoadDeviceModelCompletedDelegate(parent.LoadDeviceModelCompleted), model, devId);
        }

        /// <summary>
        /// The device's video info ({devId:x}\video.xml beside its device file), when it has one.
        /// </summary>
        public static void LoadVideo(MainWindow parent, uint devId)
        {
            VideoInfo vInfo = null;
            try
            {
                vInfo = ModelFactory<VideoInfo>.CreateModel(string.Format("{0:x}\\video", devId),
                    SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.CommonApplicationData),
                    SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.ProgramFilesCommon));
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError($"LoadVideo({devId:x}) - {ex.Message}");
            }
            if (vInfo != null)
            {
                parent.Dispatcher.BeginInvoke(new LoadVideoCompletedDelegate(parent.LoadVideoCompleted), vInfo, devId);
            }
        }

        #endregion

        #region Modal

        /// <summary>
        /// A modal whose continue action needs an object (the flow host to remove, the task to apply
        /// to all profiles, the logo to show). Queued like any modal, with its object.
        /// </summary>
        public void ShowModal(ModalTypes type, string message, object parameter, string title = "")
        {
            if (_curModalType != ModalTypes.None && type != ModalTypes.KirosWarning)
            {
                ModalQueueObject newModal = new ModalQueueObject(type, message, title) { Parameter = parameter };
                if (!newModal.Equals(new ModalQueueObject(_curModalType, ModalText, ModalTitleText)))
                {
                    if (!ModalQueue.Contains(newModal)) ModalQueue.Enqueue(newModal);
                    return;
                }
            }
            _modalDialogParameter = parameter;
            ShowModal(type, message, title);
        }

        /// <summary>
        /// After the modal's out transition: the answer goes to what opened the modal, then the next
        /// queued modal opens.
        /// </summary>
        private void ReturnFromModal()
        {
            ModalTypes type = _curModalType;
            ButtonTypes button = _lastModalButton;
            object parameter = _modalDialogParameter;
            GarlanixTracer.TraceInformation($"ReturnFromModal() - {type}, {button}, dfu {IsDfuOpen}");

            _curModalType = ModalTypes.None;
            _lastModalButton = ButtonTypes.None;
            _modalDialogParameter = null;
            ModalShade.Visibility = Visibility.Hidden;
            ModalShadeLight.Visibility = Visibility.Hidden;
            ModalLayer.Visibility = Visibility.Hidden;
            EnableAreas();
            if (LoadedDevice != null) LoadedDevice.EnableAreas();

            if (IsDfuOpen)
            {
                IsDfuOpen = false;
                FirmwareProgressBar.Visibility = Visibility.Collapsed;
                FirmwareUpdateText = string.Empty;
                PostToMgr.SendSetDFUState(_curDfuState, _curDfuDeviceId,
                    button == ButtonTypes.Continue ? ButtonClickEvent.DFU_UI_BUTTON_EVENT_OK : ButtonClickEvent.DFU_UI_BUTTON_EVENT_ABORT);
            }
            else
            {
                bool isContinue = button == ButtonTypes.Continue;
                switch (type)
                {
                    case ModalTypes.RemoveFlowHost:
                        MainWindow_RemoveFlowHost(isContinue, parameter);
                        break;
                    case ModalTypes.ClearHostChannel:
                        if (isContinue && _lastHostInfoModel != null)
                        {
                            PostToMgr.SendClearHostSwitchCookie(_lastHostInfoModel.DeviceId, (ushort)_lastHostInfoModel.HostIndex);
                        }
                        _lastHostInfoModel = null;
                        break;
                    case ModalTypes.ApplyTaskToAllProfiles:
                        if (isContinue && LoadedDevice != null && parameter is ApplyAllButtonParameters)
                        {
                            LoadedDevice.Actual.ApplyTaskToAllProfiles((ApplyAllButtonParameters)parameter);
                        }
                        break;
                    case ModalTypes.InstallUpdates:
                    case ModalTypes.InteractiveUpdates:
                        if (isContinue) PostToMgr.SendInstallPendingUpdates();
                        break;
                    case ModalTypes.LaterInstallUpdates:
                        if (isContinue) PostToMgr.SendInstallPendingUpdates();
                        else if (button == ButtonTypes.Skip) PostToMgr.SendSkipAvailablePendingUpdates();
                        break;
                    case ModalTypes.EnableDeveloperMode:
                    case ModalTypes.DisableDeveloperMode:
                        if (isContinue) PostToMgr.SendDeveloperModeState(type == ModalTypes.EnableDeveloperMode);
                        break;
                    case ModalTypes.RelaunchUI:
                        Process.Start(Process.GetCurrentProcess().MainModule.FileName);
                        Close();
                        break;
                    case ModalTypes.Login:
                        if (isContinue) ShowLogInScreen();
                        break;
                    case ModalTypes.KirosWarning:
                        if (button == ButtonTypes.AddDvice) ShowAddRemoveDeviceModal();
                        break;
                    case ModalTypes.DownloadBolt:
                        if (button == ButtonTypes.Download)
                        {
                            string urlBase = TryFindResource("UrlBase") as string;
                            if (urlBase != null) Process.Start(urlBase + "bolt");
                        }
                        break;
                    case ModalTypes.KirosAvailable:
                    case ModalTypes.KirosReleaseAvailable:
                        if (button == ButtonTypes.Download) PostToMgr.SendOptionsPlusDownloadRequest();
                        break;
                    case ModalTypes.KirosNPICrosslinkDevices:
                        if (button == ButtonTypes.LaunchOptionsPlus) PostToMgr.SendOptionsPlusDownloadRequest();
                        break;
                    default:
                        // The page's own modals (restore defaults, profile delete, ...) go back to it.
                        if (LoadedDevice != null && type != ModalTypes.None)
                        {
                            LoadedDevice.ReturnFromModal(type, button);
                        }
                        break;
                }
            }

            if (ModalQueue.Count > 0)
            {
                ModalQueueObject next = ModalQueue.Dequeue();
                if (next.Parameter != null)
                {
                    ShowModal(next.Type, next.Message, next.Parameter, next.Title);
                }
                else
                {
                    ShowModal(next.Type, next.Message, next.Title);
                }
            }
        }

        /// <summary>
        /// The firmware-update modal: MainWindow_FirmwareUpdateStatus fills its text, progress and
        /// buttons by state.
        /// </summary>
        private void ShowDfuModal()
        {
            GarlanixTracer.TraceInformation($"ShowDfuModal() - device {_curDfuDeviceId:x}");
            IsDfuOpen = true;
            DisableAreas();
            if (LoadedDevice != null) LoadedDevice.DisableAreas();

            ModalText = null;
            ModalTitleText = TryFindResource("DFUState:Title") as string ?? string.Empty;
            ModalTitleTextblock.Visibility = string.IsNullOrWhiteSpace(ModalTitleText) ? Visibility.Collapsed : Visibility.Visible;
            ModalTextblock.Visibility = Visibility.Collapsed;
            HideModalButtonsAndImages();

            ModalShade.Visibility = Visibility.Visible;
            ModalLayer.Visibility = Visibility.Visible;
            if (_modalTransitionIn != null)
            {
                _modalTransitionIn.Begin();
            }
        }

        /// <summary>
        /// The pending-update dialog, once the spinner has gone.
        /// </summary>
        private void ShowPendingUpdateDialog()
        {
            ShowModal(ModalTypes.LaterInstallUpdates, TryFindResource("Modal:PendingUpdates") as string, TryFindResource("Modal:PendingUpdatesTitle") as string);
        }

        /// <summary>
        /// A receiver arrived after the start: without the Bolt app the user is offered its download.
        /// </summary>
        private void ShowLogiWebConnectModal()
        {
            if (isBoltAppInstalled()) return;
            ShowModal(ModalTypes.DownloadBolt, TryFindResource("Modal:DownloadBolt") as string, DownloadBoltIcons.GarlanixBolt,
                TryFindResource("Modal:DownloadBoltTitle") as string ?? string.Empty);
        }

        /// <summary>
        /// The Bolt app starts when it is installed, else its download is offered.
        /// </summary>
        private void LaunchLogiWebConnect()
        {
            if (isBoltAppInstalled())
            {
                Process.Start(SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.CommonAppData) + "\\" +
                    SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.LogiWebConnect));
                return;
            }
            ShowLogiWebConnectModal();
        }

        /// <summary>
        /// The release campaign's links: each empty run of the link text takes its text from the
        /// strings (Kiros:Link1..Link5); a run without text stays out of the line.
        /// </summary>
        private void UpdateModalDialogLinks()
        {
            System.Windows.Documents.Run[] runs = { Link1, Link2, Link3, Link4, Link5 };
            for (int i = 0; i < runs.Length; i++)
            {
                if (string.IsNullOrEmpty(runs[i].Text))
                {
                    runs[i].Text = TryFindResource("Kiros:Link" + (i + 1)) as string ?? string.Empty;
                }
            }
        }

        #endregion
    }
}
