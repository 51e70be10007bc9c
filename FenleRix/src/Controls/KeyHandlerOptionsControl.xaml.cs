namespace FenleRix.Controls
{
    using GarlanixAnalytics;
    using GarlanixAnalytics.AnalyticsMessages;
    using GarlanixEmoji;
    using GarlanixEmoji.AppSpecific;
    using FenleRix.IPC.Types;
    using FenleRix.Models;
    using FenleRix.Models.Assignments;
    using FenleRix.Models.Common.Description;
    using FenleRix.Models.Device;
    using FenleRix.Models.Device.Features;
    using FenleRix.Util;
    using MgrToUiMessages = FenleRix.Util.MgrToUiMessages;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Xml;

    /// <summary>
    /// Interaction logic for KeyHandlerOptionsControl.xaml
    /// </summary>
    public partial class KeyHandlerOptionsControl : UserControl, ITaskHostInfoUpdate
    {
        #region Dependency Properties

        /// <summary>
        /// Attached property read from the source element as a comma-separated list of task ids.
        /// When it is non-empty, the constructor parses it into _customTaskList, and SetupTasks
        /// then builds the main options from these ids in this order instead of from the control's
        /// default task list.
        /// </summary>
        public static readonly DependencyProperty CustomTaskListProperty =
            DependencyProperty.RegisterAttached("CustomTaskList", typeof(String), typeof(KeyHandlerOptionsControl), new PropertyMetadata(null));
        public static string GetCustomTaskList(DependencyObject obj)
        {
            return (string)obj.GetValue(CustomTaskListProperty);
        }
        public static void SetCustomTaskList(DependencyObject obj, string value)
        {
            obj.SetValue(CustomTaskListProperty, value);
        }

        /// <summary>
        /// Attached flag read from the source element. While it is false, SetupTasks skips every id
        /// in _officiumTasks when it adds the extra options from the full task list.
        /// </summary>
        public static readonly DependencyProperty IsOfficiumSupportedProperty =
            DependencyProperty.RegisterAttached("IsOfficiumSupported", typeof(Boolean), typeof(KeyHandlerOptionsControl), new PropertyMetadata(false));
        public static bool GetIsOfficiumSupported(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsOfficiumSupportedProperty);
        }
        public static void SetIsOfficiumSupported(DependencyObject obj, bool value)
        {
            obj.SetValue(IsOfficiumSupportedProperty, value);
        }

        /// <summary>
        /// Attached flag read from the source element. When it is true, SetupTasks does not append
        /// task 0x52 at the end of the option list.
        /// </summary>
        public static readonly DependencyProperty IsExculdeDoNothingProperty =
            DependencyProperty.RegisterAttached("IsExculdeDoNothing", typeof(Boolean), typeof(KeyHandlerOptionsControl), new PropertyMetadata(false));
        public static bool GetIsExculdeDoNothing(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsExculdeDoNothingProperty);
        }
        public static void SetIsExculdeDoNothing(DependencyObject obj, bool value)
        {
            obj.SetValue(IsExculdeDoNothingProperty, value);
        }

        /// <summary>
        /// Attached comma-separated list of task ids. They are put into addedTaskIds before any
        /// option is built, so the custom, default-list, remappable and full-list passes treat them
        /// as already added and skip them. The factory default task of the control is added before
        /// those passes and does not check this list.
        /// </summary>
        public static readonly DependencyProperty TaskExclusionListProperty =
            DependencyProperty.RegisterAttached("TaskExclusionList", typeof(String), typeof(KeyHandlerOptionsControl), new PropertyMetadata(null));
        public static string GetTaskExclusionList(DependencyObject obj)
        {
            return (string)obj.GetValue(TaskExclusionListProperty);
        }
        public static void SetTaskExclusionList(DependencyObject obj, string value)
        {
            obj.SetValue(TaskExclusionListProperty, value);
        }

        /// <summary>
        /// Attached placement rule for the popup. PositionElement reads it from the source element
        /// first, and it falls back to this control's own value (default RightTopInner) only when
        /// the source's value is Unknown.
        /// </summary>
        public static readonly DependencyProperty PositionStrategyProperty =
            DependencyProperty.RegisterAttached("PositionStrategy", typeof(PositioningStrategy), typeof(KeyHandlerOptionsControl), new PropertyMetadata(PositioningStrategy.RightTopInner));
        public static PositioningStrategy GetPositionStrategy(DependencyObject obj)
        {
            return (PositioningStrategy)obj.GetValue(PositionStrategyProperty);
        }
        public static void SetPositionStrategy(DependencyObject obj, PositioningStrategy value)
        {
            obj.SetValue(PositionStrategyProperty, value);
        }

        /// <summary>
        /// Attached offset read from the source element in PositionElement. For the AbsoluteTop
        /// strategies it becomes the margin as is. For RightTopInner, Left is the horizontal gap
        /// next to the source and Top is added to the source's top margin, so the default -68
        /// raises the popup 68 units above the source's top edge.
        /// </summary>
        public static readonly DependencyProperty PositionDistanceProperty =
            DependencyProperty.RegisterAttached("PositionDistance", typeof(Thickness), typeof(KeyHandlerOptionsControl), new PropertyMetadata(new Thickness(20, -68, 0, 0)));
        public static Thickness GetPositionDistance(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(PositionDistanceProperty);
        }
        public static void SetPositionDistance(DependencyObject obj, Thickness value)
        {
            obj.SetValue(PositionDistanceProperty, value);
        }

        /// <summary>
        /// Items shown in HandlerOptionsList. While the list is collapsed (LessMoreButton checked)
        /// it holds only the main options, and the extra options wait in _extraOptions until the
        /// list is expanded again.
        /// </summary>
        public static readonly DependencyProperty HandlerOptionsProperty =
            DependencyProperty.Register("HandlerOptions", typeof(ObservableCollection<HandlerOption>), typeof(KeyHandlerOptionsControl), new PropertyMetadata(null));
        public ObservableCollection<HandlerOption> HandlerOptions
        {
            get { return (ObservableCollection<HandlerOption>)GetValue(HandlerOptionsProperty); }
            set { SetValue(HandlerOptionsProperty, value); }
        }

        /// <summary>
        /// Hosts offered by the host-switch area. TaskHostInfoUpdate always assigns a new
        /// collection, so OnHostInfoChanged runs on each update even though it does not watch for
        /// items being added to an existing collection.
        /// </summary>
        public static readonly DependencyProperty HostInfoProperty =
            DependencyProperty.Register("HostInfo", typeof(ObservableCollection<HostInfoModel>), typeof(KeyHandlerOptionsControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnHostInfoChanged));
        public ObservableCollection<HostInfoModel> HostInfo
        {
            get { return (ObservableCollection<HostInfoModel>)GetValue(HostInfoProperty); }
            set { SetValue(HostInfoProperty, value); }
        }
        /// <summary>
        /// Shows the "not available" element when the new collection is empty and the host panel
        /// otherwise. A null value, or a sender of another type, leaves both visibilities as they
        /// were.
        /// </summary>
        private static void OnHostInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            KeyHandlerOptionsControl selectionControl = d as KeyHandlerOptionsControl;
            ObservableCollection<HostInfoModel> hostInfo = e.NewValue as ObservableCollection<HostInfoModel>;
            if (selectionControl == null || hostInfo == null) { return; }

            selectionControl.HostSwitchNotAvail.Visibility = hostInfo.Count < 1 ? Visibility.Visible : Visibility.Collapsed;
            selectionControl.HostSwitchAvailPanel.Visibility = hostInfo.Count < 1 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Set to true when the keystroke box gets focus and starts waiting for a key, and back to
        /// false once KeystrokeTextbox_PreviewKeyDown has captured a non-modifier key.
        /// </summary>
        public static readonly DependencyProperty IsKeystrokeBoxFocusedProperty =
            DependencyProperty.Register("IsKeystrokeBoxFocused", typeof(bool), typeof(KeyHandlerOptionsControl), new PropertyMetadata(false));
        public bool IsKeystrokeBoxFocused
        {
            get { return (bool)GetValue(IsKeystrokeBoxFocusedProperty); }
            set { SetValue(IsKeystrokeBoxFocusedProperty, value); }
        }

        /// <summary>
        /// The slider range defaults (1 to 11, step 1) are placeholders. SetupTasks replaces them
        /// from the optional XML attributes of feature 0x2201 or from the parameters of feature
        /// 0x2205 when the model has them.
        /// </summary>
        public static readonly DependencyProperty DpiMinProperty =
            DependencyProperty.Register("DpiMin", typeof(int), typeof(KeyHandlerOptionsControl), new PropertyMetadata(1));
        public int DpiMin
        {
            get { return (int)GetValue(DpiMinProperty); }
            set { SetValue(DpiMinProperty, value); }
        }

        public static readonly DependencyProperty DpiMaxProperty =
            DependencyProperty.Register("DpiMax", typeof(int), typeof(KeyHandlerOptionsControl), new PropertyMetadata(11));
        public int DpiMax
        {
            get { return (int)GetValue(DpiMaxProperty); }
            set { SetValue(DpiMaxProperty, value); }
        }

        public static readonly DependencyProperty DpiIntProperty =
            DependencyProperty.Register("DpiInt", typeof(int), typeof(KeyHandlerOptionsControl), new PropertyMetadata(1));
        public int DpiInt
        {
            get { return (int)GetValue(DpiIntProperty); }
            set { SetValue(DpiIntProperty, value); }
        }

        /// <summary>
        /// Value of DPI channel 0, shown as the master slider. When feature 0x2201 or 0x2205 is
        /// present, the constructor hooks changes to it into ResetChangeTimer(0), which sends the
        /// change after a short pause.
        /// </summary>
        public static readonly DependencyProperty DpiValMasterProperty =
            DependencyProperty.Register("DpiValMaster", typeof(uint), typeof(KeyHandlerOptionsControl), new PropertyMetadata((uint)6));
        public uint DpiValMaster
        {
            get { return (uint)GetValue(DpiValMasterProperty); }
            set { SetValue(DpiValMasterProperty, value); }
        }

        /// <summary>
        /// Value of DPI channel 1. Its change hook calls ResetChangeTimer(1), and _timer_Tick also
        /// copies it into the task's Dpi1 parameter and saves the task.
        /// </summary>
        public static readonly DependencyProperty DpiVal1Property =
            DependencyProperty.Register("DpiVal1", typeof(uint), typeof(KeyHandlerOptionsControl), new PropertyMetadata((uint)6));
        public uint DpiVal1
        {
            get { return (uint)GetValue(DpiVal1Property); }
            set { SetValue(DpiVal1Property, value); }
        }

        /// <summary>
        /// The tilt-left slider settings are copied from the selected task's HorScroll parameters
        /// in UpdateConfigurableAreas. Only a change to TiltLeftVal is hooked, and it goes through
        /// ResetTiltSpeedTimer(true).
        /// </summary>
        public static readonly DependencyProperty TiltLeftMinProperty =
            DependencyProperty.Register("TiltLeftMin", typeof(int), typeof(KeyHandlerOptionsControl), new PropertyMetadata(1));
        public int TiltLeftMin
        {
            get { return (int)GetValue(TiltLeftMinProperty); }
            set { SetValue(TiltLeftMinProperty, value); }
        }

        public static readonly DependencyProperty TiltLeftMaxProperty =
            DependencyProperty.Register("TiltLeftMax", typeof(int), typeof(KeyHandlerOptionsControl), new PropertyMetadata(11));
        public int TiltLeftMax
        {
            get { return (int)GetValue(TiltLeftMaxProperty); }
            set { SetValue(TiltLeftMaxProperty, value); }
        }

        public static readonly DependencyProperty TiltLeftIntProperty =
            DependencyProperty.Register("TiltLeftInt", typeof(int), typeof(KeyHandlerOptionsControl), new PropertyMetadata(1));
        public int TiltLeftInt
        {
            get { return (int)GetValue(TiltLeftIntProperty); }
            set { SetValue(TiltLeftIntProperty, value); }
        }

        public static readonly DependencyProperty TiltLeftValProperty =
            DependencyProperty.Register("TiltLeftVal", typeof(int), typeof(KeyHandlerOptionsControl), new PropertyMetadata(6));
        public int TiltLeftVal
        {
            get { return (int)GetValue(TiltLeftValProperty); }
            set { SetValue(TiltLeftValProperty, value); }
        }

        /// <summary>
        /// These mirror the tilt-left properties for the right tilt direction. Changes to
        /// TiltRightVal go through ResetTiltSpeedTimer(false).
        /// </summary>
        public static readonly DependencyProperty TiltRightMinProperty =
            DependencyProperty.Register("TiltRightMin", typeof(int), typeof(KeyHandlerOptionsControl), new PropertyMetadata(1));
        public int TiltRightMin
        {
            get { return (int)GetValue(TiltRightMinProperty); }
            set { SetValue(TiltRightMinProperty, value); }
        }

        public static readonly DependencyProperty TiltRightMaxProperty =
            DependencyProperty.Register("TiltRightMax", typeof(int), typeof(KeyHandlerOptionsControl), new PropertyMetadata(11));
        public int TiltRightMax
        {
            get { return (int)GetValue(TiltRightMaxProperty); }
            set { SetValue(TiltRightMaxProperty, value); }
        }

        public static readonly DependencyProperty TiltRightIntProperty =
            DependencyProperty.Register("TiltRightInt", typeof(int), typeof(KeyHandlerOptionsControl), new PropertyMetadata(1));
        public int TiltRightInt
        {
            get { return (int)GetValue(TiltRightIntProperty); }
            set { SetValue(TiltRightIntProperty, value); }
        }

        public static readonly DependencyProperty TiltRightValProperty =
            DependencyProperty.Register("TiltRightVal", typeof(int), typeof(KeyHandlerOptionsControl), new PropertyMetadata(6));
        public int TiltRightVal
        {
            get { return (int)GetValue(TiltRightValProperty); }
            set { SetValue(TiltRightValProperty, value); }
        }

        #endregion
        /// <summary>
        /// Set when the constructor cannot resolve the model from the guid, or when SetupTasks
        /// returns false. The control object exists either way, so callers have to check this flag
        /// to know whether it is usable.
        /// </summary>
        public bool IsError { get; set; }

        IDeviceUI _parentView = null;
        FrameworkElement _source = null;
        /// <summary>
        /// Id of the feature whose control is being edited. The main constructor overwrites this
        /// default, and SetControlTask sends it to the manager.
        /// </summary>
        private ushort _featureId = (ushort)0x1b04;
        /// <summary>
        /// Holds the extra options (IsExtra) while the list is collapsed. SetupTasks inserts into
        /// it in case-insensitive DisplayName order, and HandlerOptionsExpanderClick moves items
        /// between it and HandlerOptions.
        /// </summary>
        private Collection<HandlerOption> _extraOptions = new Collection<HandlerOption>();
        private bool _isOfficiumSupported = false;
        private bool _excludeDoNothing = false;
        List<int> _customTaskList = new List<int>();
        List<int> _taskExcludeList = new List<int>();
        /// <summary>
        /// Set in the constructor so that HandlerOptionsList_SelectionChanged ignores its first
        /// call. That first call comes from SetupTasks selecting the current option, and without
        /// the flag it would write the unchanged task back to the device.
        /// </summary>
        private bool _isInitializing = false;
        /// <summary>
        /// Width used only to choose which side of the source has room. _targetWidth is the width
        /// of the selected area (390, 550 or 625) and decides where the margin lands on that side.
        /// </summary>
        private double _desiredWidth = 390.0d;
        private Feature _curFeature = null;
        private ControlId _curControl = null;
        List<int> _featureList = new List<int>();
        private bool _isProgramLaunch = false;
        private bool _isWinPressed = false;
        /// <summary>
        /// ResetChangeTimer ignores this many DPI value-change notifications, so the values set
        /// while the DPI area is filled in are not sent back. DpiShiftSlider_GotFocus sets it to 0,
        /// and from then on every change is sent.
        /// </summary>
        int _sliderInitCount = 2;
        /// <summary>
        /// Text of the active path or URL box when it was last committed. _configurableTimer_Tick
        /// compares against it so that an unchanged value is not saved again.
        /// </summary>
        string _lastConfigurableValue;
        bool _isBeingKilled = false;
        /// <summary>
        /// Polls the focused file, folder or web box every 500 ms while it has focus. It is created
        /// in OtherTextbox_Focused and set to null on LostFocus and in CleanUp.
        /// </summary>
        DispatcherTimer _configurableTimer = null;
        /// <summary>
        /// Task ids that SetupTasks skips in the full-list pass unless IsOfficiumSupported is set
        /// on the source element.
        /// </summary>
        List<int> _officiumTasks = new List<int> { 221, 216, 241, 223 }; // use hierarchy to ignore officium tasks if not supported

        /// <summary>
        /// Target of the margin animation and the storyboard currently running it. AnimateMargin
        /// stops a running storyboard before it starts a new one, so only one margin animation runs
        /// at a time.
        /// </summary>
        double _targetWidth;
        Thickness _targetMargin;
        bool _isMarginAnimating = false;
        Storyboard _marginStoryboard;

        /// <summary>
        /// Heights of each configuration area, measured once in Loaded while every area is still
        /// visible. UpdateConfigurableAreas and CalculateHeight use them as the list height, so the
        /// list lines up with whichever area is shown.
        /// </summary>
        double _extraHeight = 0.0d;
        double _keyHeight = 0.0d;
        double _fileHeight = 0.0d;
        double _folderHeight = 0.0d;
        double _webHeight = 0.0d;
        double _hostHeight = 0.0d;
        double _dpiHeight = 0.0d;
        double _tiltLeftHeight = 0.0d;
        double _tiltRightHeight = 0.0d;
        double _advClickHeight = 0.0d;
        double _modKeysHeight = 0.0d;
        double _targetHeight = 0.0d;
        double _emojiHeight = 0.0d;
        Storyboard _heightStoryboard;
        bool _isHeightAnimating = false;

        DispatcherTimer _timer = null;

        /// <summary>
        /// DPI channel currently treated as active: 0 is the master slider and 1 is the second
        /// slider. UpdateSelectedDpiChannel, ResetChangeTimer and _timer_Tick all change it.
        /// </summary>
        uint _lastDpiChannel = 0;
        uint _defDpi;

        /// <summary>
        /// Current DPI read from the "cur" attribute or parameter in SetupTasks.
        /// SetupDPIConfigurationArea uses it as the fallback channel-1 value when nothing has been
        /// tracked for this control.
        /// </summary>
        uint _curDpi;

        DispatcherTimer _tiltTimer = null;

        /// <summary>
        /// Each tilt side ignores its first value change, which is the one caused by
        /// UpdateConfigurableAreas copying the task's HorScrollVal into the property.
        /// </summary>
        bool _isTiltLeftInitialized = false;
        bool _isTiltRightInitialized = false;
        bool _isTiltLeftScroll = false;

        /// <summary>
        /// Number of checkbox change events still to ignore. UpdateConfigurableAreas adds one for
        /// each modifier checkbox it is about to flip, so those flips do not rebuild the task.
        /// EmojiPicker_SelectionChanged also consumes this counter.
        /// </summary>
        int _modKeyResetCount = 0;
        /// <summary>
        /// Set when UpdateConfigurableAreas checks the advanced-click radio button. The next radio
        /// or combo change event then only clears the flag and does not write a task.
        /// </summary>
        bool _isAdvClkComboResetting = false;
        string _profileGuid;
        FenleRix.Models.Device.Device _model = null;
        bool _isFnGesture = false;
        /// <summary>
        /// The value-changed delegates are kept so that CleanUp can pass the same instances to
        /// RemoveValueChanged. A new lambda would not match, and the descriptor would keep this
        /// control alive.
        /// </summary>
        EventHandler _dpiMasterChanged, _dpiVal1Changed, _tiltLeftChanged, _tiltRightChanged;

        /// <summary>
        /// The control binds its XAML to its own dependency properties and stays hidden until
        /// PositionElement has placed it. The Loaded handler is removed before it is added, so at
        /// most one copy of it is attached.
        /// </summary>
        public KeyHandlerOptionsControl()
        {
            this.DataContext = this;
            InitializeComponent();
            this.Visibility = Visibility.Hidden;

            // Workaround: There is an inexplicable bug with Window.RemoveHandler/AddHandlter in some instances.
            // These specific calls somehow fail to remove KHOC.Loaded if not using the Window.(Add|Remove)Handler methods
            // explicitly. AddClassHandler appears to obey the directive and remove KHOC.Loaded while the growth animations
            // are still running.
            this.RemoveHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(KeyHandlerOptionsControl_Loaded));
            this.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(KeyHandlerOptionsControl_Loaded));

            // The collection has to exist before the main constructor calls SetupTasks, because
            // SetupTasks adds to it directly.
            HandlerOptions = new ObservableCollection<HandlerOption>();

        }

        /// <summary>
        /// Order matters in this constructor. The attached values are read from the source before
        /// SetupTasks, because SetupTasks filters with them. The host-switch request and the DPI
        /// hooks come after SetupTasks, because they depend on _featureList, which SetupTasks
        /// fills.
        /// </summary>
        public KeyHandlerOptionsControl(IDeviceUI parentView, FrameworkElement source, ushort featureId, bool isFnGesture, string guid) : this()
        {
            _isInitializing = true;
            _parentView = parentView;
            _source = source;
            _featureId = featureId;
            _profileGuid = guid;
            _isFnGesture = isFnGesture;
            // An empty guid edits the device itself, and a known guid edits that app profile. An
            // unknown guid leaves _model null, so the constructor flags the error and returns
            // before any options, hooks or key handlers are set up.
            if (string.IsNullOrEmpty(guid)) { _model = _parentView.DeviceModel.Device; }
            else if (_parentView.DeviceModel.AppProfileDict.ContainsKey(guid)) { _model = _parentView.DeviceModel.AppProfileDict[guid]; }
            if (_model == null) { IsError = true; return; }

            string customList = KeyHandlerOptionsControl.GetCustomTaskList(_source);
            _isOfficiumSupported = KeyHandlerOptionsControl.GetIsOfficiumSupported(_source);
            _excludeDoNothing = KeyHandlerOptionsControl.GetIsExculdeDoNothing(_source);
            if (!string.IsNullOrEmpty(customList))
            {
                // Example: "16, 0x20" produces two entries. Each entry is converted by
                // TryParseGenericStringToInt32, and an empty string is never split here because of
                // the check above.
                foreach (string t in customList.Split(new char[] { ',' }))
                {
                    _customTaskList.Add(t.TryParseGenericStringToInt32());
                }
            }
            string taskExcludeList = KeyHandlerOptionsControl.GetTaskExclusionList(_source);
            if (!string.IsNullOrEmpty(taskExcludeList))
            {
                foreach (string t in taskExcludeList.Split(new char[] { ',' }))
                {
                    _taskExcludeList.Add(t.TryParseGenericStringToInt32());
                }
            }

            // A false result from SetupTasks marks the error but does not stop construction. The
            // remaining hooks are still attached, and _curControl may be null.
            IsError = !SetupTasks();
            // Host switch information is requested only from devices that have feature 0x1814. The
            // reply arrives through TaskHostInfoUpdate.
            if (_featureList.Contains(0x1814)) { PostToMgr.SendGetHostSwitchInfo(_parentView.DeviceId); }

            // The DPI value hooks are attached only for devices with feature 0x2201 or 0x2205,
            // which are the only features SetupTasks reads DPI limits from.
            if (_featureList.Contains(0x2201) || _featureList.Contains(0x2205))
            {
                DependencyPropertyDescriptor dpdDpi = DependencyPropertyDescriptor.FromProperty(DpiValMasterProperty, typeof(KeyHandlerOptionsControl));
                if (dpdDpi != null) { _dpiMasterChanged = (a, b) => { ResetChangeTimer(0); }; dpdDpi.AddValueChanged(this, _dpiMasterChanged); }
                dpdDpi = DependencyPropertyDescriptor.FromProperty(DpiVal1Property, typeof(KeyHandlerOptionsControl));
                if (dpdDpi != null) { _dpiVal1Changed = (a, b) => { ResetChangeTimer(1); }; dpdDpi.AddValueChanged(this, _dpiVal1Changed); }
            }
            // The tilt hooks are always attached. Their first notification per side is absorbed by
            // ResetTiltSpeedTimer.
            DependencyPropertyDescriptor dpdTilt = DependencyPropertyDescriptor.FromProperty(TiltLeftValProperty, typeof(KeyHandlerOptionsControl));
            if (dpdTilt != null) { _tiltLeftChanged = (a, b) => { ResetTiltSpeedTimer(true); }; dpdTilt.AddValueChanged(this, _tiltLeftChanged); }
            dpdTilt = DependencyPropertyDescriptor.FromProperty(TiltRightValProperty, typeof(KeyHandlerOptionsControl));
            if (dpdTilt != null) { _tiltRightChanged = (a, b) => { ResetTiltSpeedTimer(false); }; dpdTilt.AddValueChanged(this, _tiltRightChanged); }

            // AVOID REMOVEHANDLER: BUG, CAN RESULT IN MULTITUDE OF HANDLERS BEING ATTACHED
            _parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            // This window-level preview handler provides Home, End and first-letter navigation in
            // the option list. The text boxes detach it while they have focus and attach it again
            // afterwards.
            _parentView.CoreWindow.Actual.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));

            // Both emoji pickers are tagged with the hex id of the control being edited; skipped
            // when SetupTasks did not find the control.
            if (_curControl != null)
                EmojiPicker.ControlID = EmojiPickerWeChat.ControlID = _curControl.IdAsHexString;
        }

        /// <summary>
        /// Runs once the control has its first layout. Each area is still visible at this point, so
        /// its ActualHeight is its natural height. The height is recorded before the area is
        /// hidden, and maxHeight keeps the tallest area, or the list's desired height if that is
        /// taller.
        /// </summary>
        private void KeyHandlerOptionsControl_Loaded(object sender, RoutedEventArgs e)
        {
            double maxHeight = 0.0d;
            this.UpdateLayout();

            _emojiHeight = EmojiArea.ActualHeight;
            if (_emojiHeight > maxHeight) { maxHeight = _emojiHeight; }
            // Both emoji areas share one recorded height, taken from EmojiArea, so the WeChat area
            // is assumed to use the same height.
            EmojiArea.Hide();
            EmojiWeChatArea.Hide();

            _keyHeight = KeystrokeArea.ActualHeight;
            if (_keyHeight > maxHeight) { maxHeight = _keyHeight; }
            KeystrokeArea.Hide();

            _folderHeight = FolderLaunchArea.ActualHeight;
            if (_folderHeight > maxHeight) { maxHeight = _folderHeight; }
            FolderLaunchArea.Hide();

            _fileHeight = FileLaunchArea.ActualHeight;
            if (_fileHeight > maxHeight) { maxHeight = _fileHeight; }
            FileLaunchArea.Hide();

            _webHeight = WebLaunchArea.ActualHeight;
            if (_webHeight > maxHeight) { maxHeight = _webHeight; }
            WebLaunchArea.Hide();

            _hostHeight = HostSwitchArea.ActualHeight;
            if (_hostHeight > maxHeight) { maxHeight = _hostHeight; }
            HostSwitchArea.Hide();

            _dpiHeight = DpiShiftArea.ActualHeight;
            if (_dpiHeight > maxHeight) { maxHeight = _dpiHeight; }
            DpiShiftArea.Hide();

            _tiltLeftHeight = TiltLeftScrollSpeedArea.ActualHeight;
            if (_tiltLeftHeight > maxHeight) { maxHeight = _tiltLeftHeight; }
            TiltLeftScrollSpeedArea.Hide();

            _tiltRightHeight = TiltRightScrollSpeedArea.ActualHeight;
            if (_tiltRightHeight > maxHeight) { maxHeight = _tiltRightHeight; }
            TiltRightScrollSpeedArea.Hide();

            _advClickHeight = AdvancedClickArea.ActualHeight;
            if (_advClickHeight > maxHeight) { maxHeight = _advClickHeight; }
            AdvancedClickArea.Hide();

            _modKeysHeight = ModifierKeysArea.ActualHeight;
            if (_modKeysHeight > maxHeight) { maxHeight = _modKeysHeight; }
            ModifierKeysArea.Hide();

            if (HandlerOptionsList.DesiredSize.Height > maxHeight) { maxHeight = HandlerOptionsList.DesiredSize.Height; }

            // Records how much of the control lies outside the tallest area or list. Example: a
            // control 520 high whose tallest part is 430 gives 90.
            _extraHeight = this.ActualHeight - maxHeight;
            // The extra 1.0 keeps the list just taller than its content, matching the +1 that
            // CalculateHeight adds to the desired height.
            HandlerOptionsList.Height = HandlerOptionsList.DesiredSize.Height + 1.0d;

            // Shows the area for the current selection at once, with no fade and no task write,
            // and sets the initial margin.
            this.UpdateConfigurableAreas(true);

            // When the button is disabled, every option is in one scrolling list, so a selection
            // far down is scrolled to. Example: selected index 10 scrolls to offset 4, so the
            // selection sits near the bottom of the first seven rows.
            ScrollViewer scrollView = ScrollHelper.GetScrollViewer(HandlerOptionsList) as ScrollViewer;
            int selIndex = HandlerOptions.IndexOf((HandlerOption)HandlerOptionsList.SelectedItem);
            if (!LessMoreButton.IsEnabled && scrollView != null && selIndex > 6)
            {
                scrollView.ScrollToVerticalOffset(selIndex - 6);
            }

            // Without the storyboard resource the control appears at full opacity at once.
            Storyboard fadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            if (fadeInStoryboard != null) { fadeInStoryboard.Begin(); }
            else { this.Opacity = 1.0; }
        }

        /// <summary>
        /// Builds the option list in passes. The control's factory default task comes first. Next
        /// come the custom list or the default task list, and these form the main options. The
        /// remappable tasks and the full task list follow as extras sorted by name, and task 0x52
        /// comes last. Returns false when the feature, the control, either task list or every
        /// option is missing, and options added before that point stay in the list.
        /// </summary>
        private bool SetupTasks()
        {
            // The OS version is used to compare against each task's MinimumOSVersion and
            // MaximumOSVersion in every filtered pass below.
            double osVer = OsVersionHelper.getDoubleOsVersion();

            // _featureList is rebuilt from all of the model's features. The constructor and the
            // DPI handlers use it to test for features 0x1814, 0x2201 and 0x2205.
            _featureList = new List<int>();
            _curFeature = null;
            foreach (Feature tmpFeature in _model.Features)
            {
                _featureList.Add(tmpFeature.FeatureId);
                if (tmpFeature.FeatureId == _featureId) { _curFeature = tmpFeature; }

                // Feature 0x2201 keeps its DPI limits in the optional XML attributes of its
                // parameters. A value that does not parse leaves the out variable at 0, so that
                // property becomes 0.
                if (0x2201 == tmpFeature.FeatureId)
                {
                    foreach (Parameter p in tmpFeature.Parameters)
                    {
                        if (p.OptionalAttributes != null)
                        {
                            foreach (XmlAttribute att in p.OptionalAttributes)
                            {
                                switch (att.Name)
                                {
                                    case "minDPI":
                                        int iMinDpi = 0;
                                        Int32.TryParse(att.Value, out iMinDpi);
                                        this.DpiMin = iMinDpi;
                                        break;
                                    case "maxDPI":
                                        int iMaxDpi = 0;
                                        Int32.TryParse(att.Value, out iMaxDpi);
                                        this.DpiMax = iMaxDpi;
                                        break;
                                    case "stepDPI":
                                        int iStepDpi = 0;
                                        Int32.TryParse(att.Value, out iStepDpi);
                                        this.DpiInt = iStepDpi;
                                        break;
                                    // The defaultDPI value is only stored in _defDpi.
                                    case "defaultDPI": int iDefDpi = 0; Int32.TryParse(att.Value, out iDefDpi); _defDpi = (uint)iDefDpi; break;
                                    // "cur" sets both the master slider value and _curDpi. _curDpi
                                    // is the value SetupDPIConfigurationArea falls back on for
                                    // channel 1.
                                    case "cur":
                                        int iCur = 0;
                                        Int32.TryParse(att.Value, out iCur);
                                        uint value = (uint)iCur;
                                        this.DpiValMaster = (uint)iCur;
                                        this._curDpi = value;
                                        break;
                                    default: break;
                                }
                            }
                        }
                    }
                }

                // Feature 0x2205 uses plain parameter names and has no step entry, so DpiInt keeps
                // its previous value. If both features are present, the feature read later in the
                // list overwrites the limits it also defines.
                if (0x2205 == tmpFeature.FeatureId)
                {
                    foreach (Parameter p in tmpFeature.Parameters)
                    {
                        switch (p.Name)
                        {
                            case "min":
                                int iMin = 0;
                                Int32.TryParse(p.Value, out iMin);
                                this.DpiMin = iMin;
                                break;
                            case "max":
                                int iMax = 0;
                                Int32.TryParse(p.Value, out iMax);
                                this.DpiMax = iMax;
                                break;
                            case "cur":
                                int iCur = 0;
                                Int32.TryParse(p.Value, out iCur);
                                uint value = (uint)iCur;
                                this.DpiValMaster = (uint)iCur;
                                this._curDpi = value;
                                break;
                        }
                    }
                }
            }
            if (_curFeature == null) { return false; }

            _curControl = null;
            if (_isFnGesture)
            {
                // The source element's Tag is the control id. A control that takes part in an Fn
                // gesture is looked up in the feature's Fn control set instead of its normal set.
                _curControl = _curFeature.GetFnControlById(_source.Tag.ToString());
            }
            else
            {
                _curControl = _curFeature.GetControlById(_source.Tag.ToString());
            }
            if (_curControl == null) { return false; }
            // Task 0x52 counts as already added from the start, so no pass picks it up and it can
            // only appear through the final step. addedUniqueTaskIds also collects each added
            // task's Duplicate id, and only the two extras passes check it.
            List<int> addedTaskIds = new List<int> { 0x52 };
            HashSet<int> addedUniqueTaskIds = new HashSet<int> { 0x52 };
            HandlerOption currentOption = null;
            foreach (int excludeTaskId in _taskExcludeList)
            {
                addedTaskIds.Add(excludeTaskId);
            }
           
            // The factory default task of this control is found by matching the feature id and the
            // control id in the default device. If several entries match, the last one wins, and
            // -1 means there is none.
            int defTaskId = -1;
            foreach (FenleRix.Models.Device.Features.Feature tmpFeature in _parentView.DeviceModel.DefaultDevice.Features)
            {
                if (tmpFeature.FeatureId == _featureId)
                {
                    foreach (FenleRix.Models.Device.Features.ControlId tmpCId in tmpFeature.ControlIds)
                    {
                        if (tmpCId.Id == _curControl.Id) { defTaskId = tmpCId.Task.TaskId; }
                    }
                }
            }
            // The factory default option is added with no OS, feature, device type or exclusion
            // checks. It is always the first option when it exists.
            if (defTaskId > -1)
            {
                foreach (Task tmpTask in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                {
                    if (tmpTask.TaskId == defTaskId)
                    {
                        // When the option is the control's current task, the control's own task
                        // object is used, so its configured parameters (keystroke, path, DPI
                        // values) appear in the areas. Any other option starts from the catalogue
                        // template.
                        var finalTask = tmpTask.TaskId == _curControl.Task.TaskId ? _curControl.Task : tmpTask;
                        HandlerOption option = new HandlerOption(finalTask, _parentView.CoreWindow.CoreModel.Descriptions, false, "");
                        HandlerOptions.Add(option);
                        if (tmpTask.TaskId == _curControl.Task.TaskId) { currentOption = option; }
                        addedTaskIds.Add(tmpTask.TaskId);
                        addedUniqueTaskIds.Add(tmpTask.TaskId);
                        if (tmpTask.Duplicate.HasValue) { addedUniqueTaskIds.Add((int)tmpTask.Duplicate); }
                        break;
                    }
                }
            }

            // The control's default task list is matched by name, ignoring case, against
            // _curControl.TaskIdList. It is needed even when a custom list is used, because its
            // FullTaskIdList names the full list used later.
            Tasklist defTasklist = null;
            foreach (Tasklist tmpTasklist in _parentView.CoreWindow.CoreModel.Defaults.Tasklists)
            {
                if (tmpTasklist.TaskName.Equals(_curControl.TaskIdList, StringComparison.InvariantCultureIgnoreCase)) { defTasklist = tmpTasklist; break; }
            }
            if (defTasklist == null) { return false; }

            // A custom list replaces the default task list for the main options, and the options
            // follow the custom list's order.
            if (_customTaskList != null && _customTaskList.Count > 0)
            {
                foreach (int tmpCustomTaskId in _customTaskList)
                {
                    foreach (Task tmpTask in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                    {
                        // The inner loop only finds the catalogue entry for the id. A candidate is
                        // skipped when it or its Duplicate is already added, the OS is out of
                        // range, its required feature is missing, the device type differs, or it
                        // needs raw XY and the control's RawXY is not 1. Example: a task with
                        // RawXY 1 on a control with RawXY 0 is skipped, while RawXY null or 0
                        // skips that check.
                        if (tmpTask.TaskId != tmpCustomTaskId) continue;
                        if (addedTaskIds.Contains(tmpCustomTaskId)) continue;
                        if (tmpTask.Duplicate.HasValue == true && addedTaskIds.Contains((int)tmpTask.Duplicate) == true) continue;
                        if (tmpTask.MinimumOSVersion != null && osVer < tmpTask.MinimumOSVersion) continue;
                        if (tmpTask.MaximumOSVersion != null && osVer > tmpTask.MaximumOSVersion) continue;
                        if (tmpTask.Feature != null && !_featureList.Contains((int)tmpTask.Feature)) continue;
                        if (tmpTask.DeviceType != null && _parentView.DeviceType != tmpTask.DeviceType) continue;
                        if (tmpTask.RawXY != null && tmpTask.RawXY != 0 && _curControl.RawXY != 1)
                            continue;

                        var finalTask = tmpTask.TaskId == _curControl.Task.TaskId ? _curControl.Task : tmpTask;
                        HandlerOption option = new HandlerOption(finalTask, _parentView.CoreWindow.CoreModel.Descriptions, false, "");
                        HandlerOptions.Add(option);
                        if (tmpTask.TaskId == _curControl.Task.TaskId) { currentOption = option; }
                        addedTaskIds.Add(tmpCustomTaskId);
                        addedUniqueTaskIds.Add(tmpCustomTaskId);
                        if (tmpTask.Duplicate.HasValue) { addedUniqueTaskIds.Add((int)tmpTask.Duplicate); }
                        // Only the first catalogue entry with this id is used.
                        break;
                    }
                }
            }
            else
            {
                // This is the same filtered pass as above, driven by the control's default task
                // list instead of the custom list.
                foreach (Task tmpDefTask in defTasklist.Tasks)
                {
                    foreach (Task tmpTask in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                    {
                        if (tmpTask.TaskId != tmpDefTask.TaskId) continue;
                        if (addedTaskIds.Contains(tmpDefTask.TaskId)) continue;
                        if (tmpTask.Duplicate.HasValue == true && addedTaskIds.Contains((int)tmpTask.Duplicate) == true) continue;
                        if (tmpTask.MinimumOSVersion != null && osVer < tmpTask.MinimumOSVersion) continue;
                        if (tmpTask.MaximumOSVersion != null && osVer > tmpTask.MaximumOSVersion) continue;
                        if (tmpTask.Feature != null && !_featureList.Contains((int)tmpTask.Feature)) continue;
                        if (tmpTask.DeviceType != null && _parentView.DeviceType != tmpTask.DeviceType) continue;
                        if (tmpTask.RawXY != null && tmpTask.RawXY != 0 && _curControl.RawXY != 1)
                            continue;

                        var finalTask = tmpTask.TaskId == _curControl.Task.TaskId ? _curControl.Task : tmpTask;
                        HandlerOption option = new HandlerOption(finalTask, _parentView.CoreWindow.CoreModel.Descriptions, false, "");
                        HandlerOptions.Add(option);
                        if (tmpTask.TaskId == _curControl.Task.TaskId) { currentOption = option; }
                        addedTaskIds.Add(tmpDefTask.TaskId);
                        addedUniqueTaskIds.Add(tmpDefTask.TaskId);
                        if (tmpTask.Duplicate.HasValue) { addedUniqueTaskIds.Add((int)tmpTask.Duplicate); }
                        break;
                    }
                }
            }

            // The collapsed view is possible only when the current task is one of the main
            // options. Otherwise the button is disabled and unchecked, the extras below go
            // straight into HandlerOptions, and the list scrolls so the current extra can be
            // reached.
            if (currentOption != null)
            {
                LessMoreButton.IsChecked = LessMoreButton.IsEnabled = true;
            }
            else
            {
                LessMoreButton.IsChecked = LessMoreButton.IsEnabled = false;
            }
            if (currentOption == null) { ScrollViewer.SetVerticalScrollBarVisibility(HandlerOptionsList, ScrollBarVisibility.Auto); }
            else { ScrollViewer.SetVerticalScrollBarVisibility(HandlerOptionsList, ScrollBarVisibility.Hidden); }

            // This pass adds the tasks the control may be remapped to, as extras. Each one is
            // named through GetTaskName and also rejected when it or its Duplicate is in
            // addedUniqueTaskIds.
            foreach (RemappableId tmpRemappableId in _curControl.RemappableIdList)
            {
                foreach (Task tmpTask in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                {
                    if (tmpTask.TaskId != tmpRemappableId.TaskId) continue;
                    if (addedUniqueTaskIds.Contains(tmpTask.TaskId)) continue;
                    if (tmpTask.Duplicate.HasValue == true && addedUniqueTaskIds.Contains((int)tmpTask.Duplicate) == true) continue;
                    if (addedTaskIds.Contains(tmpRemappableId.TaskId)) continue;
                    if (tmpTask.Duplicate.HasValue == true && addedTaskIds.Contains((int)tmpTask.Duplicate) == true) continue;
                    if (tmpTask.MinimumOSVersion != null && osVer < tmpTask.MinimumOSVersion) continue;
                    if (tmpTask.MaximumOSVersion != null && osVer > tmpTask.MaximumOSVersion) continue;
                    if (tmpTask.Feature != null && !_featureList.Contains((int)tmpTask.Feature)) continue;
                    if (tmpTask.DeviceType != null && _parentView.DeviceType != tmpTask.DeviceType) continue;

                    Task taskToUse = tmpTask.TaskId == _curControl.Task.TaskId ? _curControl.Task : tmpTask;
                    HandlerOption option = new HandlerOption(taskToUse, GetTaskName(taskToUse), true, "");
                    if (tmpTask.TaskId == _curControl.Task.TaskId) { currentOption = option; }
                    addedTaskIds.Add(tmpRemappableId.TaskId);
                    addedUniqueTaskIds.Add(tmpRemappableId.TaskId);
                    if (tmpTask.Duplicate.HasValue) { addedUniqueTaskIds.Add((int)tmpTask.Duplicate); }
                    // This is an insertion sort by DisplayName, ignoring case. When collapsed, the
                    // option goes into _extraOptions before the first larger name. When expanded,
                    // it goes before the first larger extra in HandlerOptions, passing over the
                    // main options. Example: with extras "Back" and "Forward", "Copy" is inserted
                    // at Forward's index. When no name is larger, the option is appended.
                    int insertIndex = -1;
                    if (LessMoreButton.IsEnabled)
                    {
                        for (int i = 0; i < _extraOptions.Count; i++)
                        {
                            if (string.Compare(option.DisplayName, _extraOptions[i].DisplayName, StringComparison.InvariantCultureIgnoreCase) < 0)
                            {
                                insertIndex = i;
                                break;
                            }
                        }
                        if (insertIndex > -1) { _extraOptions.Insert(insertIndex, option); }
                        else { _extraOptions.Add(option); }
                    }
                    else
                    {
                        for (int i = 0; i < HandlerOptions.Count; i++)
                        {
                            if (!HandlerOptions[i].IsExtra) continue;
                            if (string.Compare(option.DisplayName, HandlerOptions[i].DisplayName, StringComparison.InvariantCultureIgnoreCase) < 0)
                            {
                                insertIndex = i;
                                break;
                            }
                        }
                        if (insertIndex > -1) { HandlerOptions.Insert(insertIndex, option); }
                        else { HandlerOptions.Add(option); }
                    }
                    break;      // JUST ADD THE FIRST INSTANCE OF THE TASKID
                }
            }

            // The full task list is named by the default list's FullTaskIdList. If it is missing,
            // the method returns false after the main and remappable options are already in the
            // list.
            Tasklist fullTasklist = null;
            foreach (Tasklist tmpTasklist in _parentView.CoreWindow.CoreModel.Defaults.Tasklists)
            {
                if (tmpTasklist.TaskName.Equals(defTasklist.FullTaskIdList, StringComparison.InvariantCultureIgnoreCase)) { fullTasklist = tmpTasklist; break; }
            }
            if (fullTasklist == null) { return false; }

            foreach (Task tmpDefTask in fullTasklist.Tasks)
            {
                foreach (Task tmpTask in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                {
                    if (tmpTask.TaskId != tmpDefTask.TaskId) continue;
                    if (addedUniqueTaskIds.Contains(tmpDefTask.TaskId)) continue;
                    if (tmpTask.Duplicate.HasValue == true && addedUniqueTaskIds.Contains((int)tmpTask.Duplicate) == true) continue;
                    if (addedTaskIds.Contains(tmpDefTask.TaskId)) continue;
                    if (tmpTask.Duplicate.HasValue == true && addedTaskIds.Contains((int)tmpTask.Duplicate) == true) continue;
                    if (tmpTask.MinimumOSVersion != null && osVer < tmpTask.MinimumOSVersion) continue;
                    if (tmpTask.MaximumOSVersion != null && osVer > tmpTask.MaximumOSVersion) continue;
                    if (tmpTask.Feature != null && !_featureList.Contains((int)tmpTask.Feature)) continue;
                    if (tmpTask.DeviceType != null && _parentView.DeviceType != tmpTask.DeviceType) continue;
                    if (tmpTask.RawXY != null && tmpTask.RawXY != 0 && _curControl.RawXY != 1)
                        continue;

                    Task taskToUse = tmpTask.TaskId == _curControl.Task.TaskId ? _curControl.Task : tmpTask;
                    HandlerOption option = new HandlerOption(taskToUse, GetTaskName(taskToUse), true, "");
                    // The officium check runs after the option is built but before it is recorded,
                    // so a skipped task does not count as added and a later entry with the same id
                    // is also skipped.
                    if (_officiumTasks.Contains(tmpDefTask.TaskId) && !_isOfficiumSupported) { continue; }
                    if (tmpTask.TaskId == _curControl.Task.TaskId) { currentOption = option; }
                    addedTaskIds.Add(tmpDefTask.TaskId);
                    addedUniqueTaskIds.Add(tmpDefTask.TaskId);
                    if (tmpTask.Duplicate.HasValue) { addedUniqueTaskIds.Add((int)tmpTask.Duplicate); }
                    int insertIndex = -1;
                    if (LessMoreButton.IsEnabled)
                    {
                        for (int i = 0; i < _extraOptions.Count; i++)
                        {
                            if (string.Compare(option.DisplayName, _extraOptions[i].DisplayName, StringComparison.InvariantCultureIgnoreCase) < 0)
                            {
                                insertIndex = i;
                                break;
                            }
                        }
                        if (insertIndex > -1) { _extraOptions.Insert(insertIndex, option); }
                        else { _extraOptions.Add(option); }
                    }
                    else
                    {
                        for (int i = 0; i < HandlerOptions.Count; i++)
                        {
                            if (!HandlerOptions[i].IsExtra) continue;
                            if (string.Compare(option.DisplayName, HandlerOptions[i].DisplayName, StringComparison.InvariantCultureIgnoreCase) < 0)
                            {
                                insertIndex = i;
                                break;
                            }
                        }
                        if (insertIndex > -1) { HandlerOptions.Insert(insertIndex, option); }
                        else { HandlerOptions.Add(option); }
                    }
                    break;      // JUST ADD THE FIRST INSTANCE OF THE TASKID
                }
            }

            // Task 0x52 is appended after every sorted extra without filters, so it always sits at
            // the end of whichever list holds the extras.
            if (!_excludeDoNothing)
            {
                foreach (Task tmpTask in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                {
                    if (tmpTask.TaskId == 0x52)
                    {
                        Task taskToUse = tmpTask.TaskId == _curControl.Task.TaskId ? _curControl.Task : tmpTask;
                        HandlerOption option = new HandlerOption(taskToUse, GetTaskName(taskToUse), true, "");
                        if (tmpTask.TaskId == _curControl.Task.TaskId) { currentOption = option; }

                        if (LessMoreButton.IsEnabled) { _extraOptions.Add(option); }
                        else { HandlerOptions.Add(option); }

                        break;
                    }
                }
            }
            if (HandlerOptions.Count < 1) { return false; }

            // Marking the current option as set means that when the user selects it again,
            // UpdateConfigurableAreas saves its stored parameters back instead of waiting for a
            // new edit.
            if (currentOption != null && currentOption.ConfigurableOption != ConfigurableOptions.None) { currentOption.IsConfigurableOptionSet = true; }

            // With no current match, the first option is selected.
            // HandlerOptionsList_SelectionChanged swallows the first selection change while
            // _isInitializing is set, so this selection does not write a task.
            HandlerOptionsList.SelectedItem = currentOption == null ? HandlerOptions[0] : currentOption;
            return true;
        }

        /// <summary>
        /// Looks up the task's description by id, with a linear search of the descriptions. If
        /// there is no description, it returns a placeholder that contains the task's hex id, so
        /// the option still has a name to sort and type-ahead by.
        /// </summary>
        private string GetTaskName(Task useTask)
        {
            foreach (TaskDescription tmpTaskDesc in _parentView.CoreWindow.CoreModel.Descriptions.TaskDescriptions)
            {
                if (tmpTaskDesc.TaskId == useTask.TaskId) { return tmpTaskDesc.Description; }
            }
            return String.Format("(Missing Description {0})", useTask.TaskIdAsHexString);
        }

        /// <summary>
        /// Fades out every area and then shows the one that matches the selected option's
        /// ConfigurableOption. When initialPositioning is true (from Loaded), areas appear at once
        /// and, when collapsed, the list takes the area's measured height. When it is false (after
        /// a selection), areas fade in, the chosen task is written through SetControlTask or one of
        /// its wrappers, and the height is recalculated at the end.
        /// </summary>
        private void UpdateConfigurableAreas(bool initialPositioning)
        {
            HandlerOption selOpt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selOpt == null) { return; }

            // The default width and the thin storyboard apply to options with no area. Each case
            // that shows an area replaces both: 550 for wide areas and 625 for the emoji areas.
            _targetWidth = 390d;
            string storyBoardId = initialPositioning ? "ImmediateToThinStoryboard" : "TransitionToThinStoryboard";

            KeystrokeArea.FadeOut();
            FolderLaunchArea.FadeOut();
            FileLaunchArea.FadeOut();
            WebLaunchArea.FadeOut();
            TiltLeftScrollSpeedArea.FadeOut();
            TiltRightScrollSpeedArea.FadeOut();
            HostSwitchArea.FadeOut();
            DpiShiftArea.FadeOut();
            AdvancedClickArea.FadeOut();
            ModifierKeysArea.FadeOut();
            EmojiArea.FadeOut();
            EmojiWeChatArea.FadeOut();

            // Only the third FileLaunch branch sets this again. FileLaunchDialogButton_Click reads
            // it to decide whether to add the executable file filter.
            _isProgramLaunch = false;

            switch (selOpt.ConfigurableOption)
            {
                case ConfigurableOptions.Emoji:
                    _targetWidth = 625d;
                    storyBoardId = initialPositioning ? "ImmediateToExtendedWideStoryboard" : "TransitionToExtendedWideStoryboard";

                    if (initialPositioning)
                    {
                        EmojiArea.Show();
                    }
                    else
                    {
                        EmojiArea.FadeIn();
                    }

                    if (initialPositioning)
                    {
                        if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _emojiHeight; }
                    }

                    // An emoji option that has never been configured is not written on selection.
                    // It is written only when the user picks an emoji.
                    if (!initialPositioning && selOpt.IsConfigurableOptionSet) { SetControlTask(selOpt, selOpt.AssociatedTask); }

                    try
                    {
                        // Any exception from looking up the stored command is traced, and the
                        // picker keeps its previous selection.
                        var match = EmojiData.Lookup[selOpt.AssociatedTask.TaskParameters.Command];
                        if (match != null)
                        {
                            EmojiPicker.SelectedEmoji = match;
                        }
                    }
                    catch (Exception ex)
                    {
                        LanbeTro.GarlanixTracer.TraceError($"KeyHandlerOptionsControl.UpdateConfigurableAreas() - EmojiData.Lookup[selOpt.AssociatedTask.TaskParameters.Command]: {ex.Message}");
                    }

                    break;

                case ConfigurableOptions.EmojiWeChat:
                    _targetWidth = 625d;
                    storyBoardId = initialPositioning ? "ImmediateToExtendedWideStoryboard" : "TransitionToExtendedWideStoryboard";

                    if (initialPositioning)
                    {
                        EmojiWeChatArea.Show();
                    }
                    else
                    {
                        EmojiWeChatArea.FadeIn();
                    }

                    if (initialPositioning)
                    {
                        if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _emojiHeight; }
                    }

                    if (!initialPositioning && selOpt.IsConfigurableOptionSet) { SetControlTask(selOpt, selOpt.AssociatedTask); }

                    try
                    {
                        // A null match leaves the WeChat picker's current selection unchanged, and
                        // any exception is only traced.
                        WeChatEmojiData match = WeChatEmoji.Lookup(selOpt.AssociatedTask.TaskParameters.Command);
                        
                        if (match != null)
                        {
                            EmojiPickerWeChat.SelectedEmoji = match;
                        }
                    }
                    catch(Exception ex)
                    {
                        LanbeTro.GarlanixTracer.TraceError($"KeyHandlerControl.UpdateConfigurableAreas() - WeChatEmojiArea: {ex.Message}");
                    }
                    break;

                case ConfigurableOptions.KeySelect:
                    _targetWidth = 550d;
                    storyBoardId = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning) { KeystrokeArea.Show(); }
                    else { KeystrokeArea.FadeIn(); }

                    if (initialPositioning)
                    {
                        if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _keyHeight; }
                    }

                    if (!initialPositioning && selOpt.IsConfigurableOptionSet) { SetControlTask(selOpt, selOpt.AssociatedTask); }

                    // Shows the stored keystroke as text. The converter is given an empty fallback
                    // string.
                    TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
                    this.KeystrokeTextbox.TextBoxText = (string)converter.Convert(selOpt.AssociatedTask.TaskParameters, typeof(string), string.Empty, null);

                    break;

                case ConfigurableOptions.FolderLaunch:
                    _targetWidth = 550d;
                    storyBoardId = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning) { FolderLaunchArea.Show(); }
                    else { FolderLaunchArea.FadeIn(); }

                    if (initialPositioning)
                    {
                        if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _folderHeight; }
                    }

                    // A folder or file option that is already set is saved again with its own path,
                    // and the text box then shows that path. A blank path is ignored by
                    // UpdateFileLauncherTask.
                    if (!initialPositioning && selOpt.IsConfigurableOptionSet) { UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.Executable); }

                    this.FolderNameTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.Executable;

                    break;

                case ConfigurableOptions.FileLaunch:
                    _targetWidth = 550d;
                    storyBoardId = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    // ASSUMPTION: Assignment contains exactly one of OpenFile or OpenFolder, and neither are the default state
                    if (selOpt.AssociatedTask.TaskParameters.OpenFile.HasValue && selOpt.AssociatedTask.TaskParameters.OpenFile.Value)
                    {
                        if (initialPositioning) { FileLaunchArea.Show(); }
                        else { FileLaunchArea.FadeIn(); }

                        if (initialPositioning)
                        {
                            if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _fileHeight; }
                        }

                        if (!initialPositioning && selOpt.IsConfigurableOptionSet) { UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.Executable); }

                        this.FileNameTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.Executable;
                    }
                    else if (selOpt.AssociatedTask.TaskParameters.OpenFolder.HasValue && selOpt.AssociatedTask.TaskParameters.OpenFolder.Value)
                    {
                        if (initialPositioning) { FolderLaunchArea.Show(); }
                        else { FolderLaunchArea.FadeIn(); }

                        if (initialPositioning)
                        {
                            if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _folderHeight; }
                        }

                        if (!initialPositioning && selOpt.IsConfigurableOptionSet) { UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.Executable); }

                        this.FolderNameTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.Executable;
                    }
                    else
                    {
                        if (initialPositioning) { FileLaunchArea.Show(); }
                        else { FileLaunchArea.FadeIn(); }

                        if (initialPositioning)
                        {
                            if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _fileHeight; }
                        }

                        if (!initialPositioning && selOpt.IsConfigurableOptionSet) { UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.Executable); }

                        this.FileNameTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.Executable;
                        _isProgramLaunch = true;
                    }

                    break;

                case ConfigurableOptions.WebLaunch:
                    _targetWidth = 550d;
                    storyBoardId = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning) { WebLaunchArea.Show(); }
                    else { WebLaunchArea.FadeIn(); }

                    if (initialPositioning)
                    {
                        if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _webHeight; }
                    }

                    // A web address also goes through UpdateFileLauncherTask. That method puts it
                    // into WebUrl only when the task class is "openwebpage".
                    if (!initialPositioning && selOpt.IsConfigurableOptionSet) { UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.WebUrl); }

                    this.WebAddressTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.WebUrl;

                    break;

                case ConfigurableOptions.TiltLeftSpeed:
                    _targetWidth = 550d;
                    storyBoardId = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning) { TiltLeftScrollSpeedArea.Show(); }
                    else { TiltLeftScrollSpeedArea.FadeIn(); }

                    if (initialPositioning)
                    {
                        if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _tiltLeftHeight; }
                    }

                    // The task's HorScroll parameters are cast to int for the sliders. Setting
                    // TiltLeftVal here causes the value-change notification that
                    // ResetTiltSpeedTimer absorbs the first time.
                    this.TiltLeftMin = (int)selOpt.AssociatedTask.TaskParameters.HorScrollMin;
                    this.TiltLeftMax = (int)selOpt.AssociatedTask.TaskParameters.HorScrollMax;
                    this.TiltLeftInt = (int)selOpt.AssociatedTask.TaskParameters.HorScrollInt;
                    this.TiltLeftVal = (int)selOpt.AssociatedTask.TaskParameters.HorScrollVal;

                    // A tilt option is written as soon as it is selected, even if it was never
                    // configured, so choosing it assigns it with its current speed.
                    if (!initialPositioning) { SetControlTask(selOpt, selOpt.AssociatedTask); }

                    break;

                case ConfigurableOptions.TiltRightSpeed:
                    _targetWidth = 550d;
                    storyBoardId = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning) { TiltRightScrollSpeedArea.Show(); }
                    else { TiltRightScrollSpeedArea.FadeIn(); }

                    if (initialPositioning)
                    {
                        if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _tiltRightHeight; }
                    }

                    this.TiltRightMin = (int)selOpt.AssociatedTask.TaskParameters.HorScrollMin;
                    this.TiltRightMax = (int)selOpt.AssociatedTask.TaskParameters.HorScrollMax;
                    this.TiltRightInt = (int)selOpt.AssociatedTask.TaskParameters.HorScrollInt;
                    this.TiltRightVal = (int)selOpt.AssociatedTask.TaskParameters.HorScrollVal;

                    if (!initialPositioning) { SetControlTask(selOpt, selOpt.AssociatedTask); }

                    break;

                case ConfigurableOptions.EasySwitch:
                    _targetWidth = 550d;
                    storyBoardId = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning) { HostSwitchArea.Show(); }
                    else { HostSwitchArea.FadeIn(); }

                    if (initialPositioning)
                    {
                        if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _hostHeight; }
                    }

                    // A host-switch option is likewise written as soon as it is selected. The host
                    // list itself comes from TaskHostInfoUpdate.
                    if (!initialPositioning) { SetControlTask(selOpt, selOpt.AssociatedTask); }

                    break;

                case ConfigurableOptions.DpiAdjustment:
                    // Both DPI options share one area. The helper also returns the storyboard id,
                    // and the flag only shows or hides the advanced description text.
                    storyBoardId = SetupDPIConfigurationArea(initialPositioning, selOpt, true);
                    break;

                case ConfigurableOptions.DpiShift:
                    storyBoardId = SetupDPIConfigurationArea(initialPositioning, selOpt, false);
                    break;

                case ConfigurableOptions.AdvancedClick:
                    _targetWidth = 550d;
                    storyBoardId = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning) { AdvancedClickArea.Show(); }
                    else { AdvancedClickArea.FadeIn(); }

                    if (initialPositioning)
                    {
                        if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _advClickHeight; }
                    }

                    // The task is rebuilt from the radio and checkbox states before they are
                    // synchronised below.
                    if (!initialPositioning) { UpdateModifierTask(selOpt); }

                    // Checks the radio button whose Tag parses to the stored virtual key. The flag
                    // makes the handler that follows ignore this programmatic check. A stored key
                    // of 0 or less leaves the radios untouched.
                    if (selOpt.AssociatedTask.TaskParameters.VirtualKey > 0)
                    {
                        foreach (FrameworkElement child in AdvClkPanel.Children)
                        {
                            RadioButton radio = child as RadioButton;
                            if (radio == null) { continue; }

                            int intTag = 0;
                            Int32.TryParse(child.Tag.ToString(), out intTag);
                            if (selOpt.AssociatedTask.TaskParameters.VirtualKey == intTag)
                            {
                                radio.IsChecked = _isAdvClkComboResetting = true;
                                break;
                            }
                        }
                    }

                    // Counts only the checkboxes whose state is about to change, because only
                    // those raise a change event for ModKeyCheckbox_Changed to ignore. Example: if
                    // just Alt differs, the count rises by 1 and one handler call is swallowed.
                    if (AdvClkAltCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.AltKey) { _modKeyResetCount++; }
                    if (AdvClkCtlCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.CtrlKey) { _modKeyResetCount++; }
                    if (AdvClkShfCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.ShiftKey) { _modKeyResetCount++; }
                    if (AdvClkWinCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.WinKey) { _modKeyResetCount++; }

                    AdvClkAltCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.AltKey;
                    AdvClkCtlCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.CtrlKey;
                    AdvClkShfCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.ShiftKey;
                    AdvClkWinCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.WinKey;

                    break;

                case ConfigurableOptions.ModifierKeys:
                    _targetWidth = 550d;
                    storyBoardId = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning) { ModifierKeysArea.Show(); }
                    else { ModifierKeysArea.FadeIn(); }

                    if (initialPositioning)
                    {
                        if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _modKeysHeight; }
                    }

                    if (!initialPositioning) { UpdateModifierTask(selOpt); }

                    // The same counting is done for the modifier-key area's own four checkboxes.
                    if (ModKeysAltCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.AltKey) { _modKeyResetCount++; }
                    if (ModKeysCtlCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.CtrlKey) { _modKeyResetCount++; }
                    if (ModKeysShfCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.ShiftKey) { _modKeyResetCount++; }
                    if (ModKeysWinCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.WinKey) { _modKeyResetCount++; }

                    ModKeysAltCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.AltKey;
                    ModKeysCtlCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.CtrlKey;
                    ModKeysShfCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.ShiftKey;
                    ModKeysWinCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.WinKey;

                    break;

                case ConfigurableOptions.None:
                    // Options with no settings area are written to the control as soon as they are
                    // selected.
                    if (!initialPositioning) { SetControlTask(selOpt, selOpt.AssociatedTask); }
                    break;
            }

            // The storyboard resource animates the width to suit the chosen area. If the resource
            // is missing, the width stays as it is.
            Storyboard anim = (Storyboard)this.TryFindResource(storyBoardId);
            if (anim != null) { anim.Begin(); }

            PositionElement(initialPositioning);
            // On the initial layout the list height was already set directly, so only later
            // changes animate the height.
            if (!initialPositioning) { CalculateHeight(); }
        }

        /// <summary>
        /// Fills the DPI area for the selected DPI option and returns the storyboard id. Channel 1
        /// takes its value from the task's Dpi1, or from a fallback when Dpi1 is unset or 0. The
        /// channel radios are then synchronised with the DPI shift tracking kept by the window.
        /// </summary>
        private string SetupDPIConfigurationArea(bool initialPositioning, HandlerOption selOpt, bool isAdvanced)
        {
            LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.SetupDPIConfigurationArea() - Start - isAdvanced: {isAdvanced}");
            if (isAdvanced)
            {
                AdvancedDpiShiftDescriptionText.Visibility = Visibility.Visible;
            }
            else
            {
                AdvancedDpiShiftDescriptionText.Visibility = Visibility.Collapsed;
            }
            _targetWidth = 550d;
            string storyBoardId = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

            if (initialPositioning) { DpiShiftArea.Show(); }
            else { DpiShiftArea.FadeIn(); }

            if (initialPositioning)
            {
                if (LessMoreButton.IsChecked.Value) { this.HandlerOptionsList.Height = _dpiHeight; }
            }

            // The tracking key is the device id in lowercase hex, with "_" and the profile guid
            // added for app profiles. Example: device 0x4082 gives "4082" or "4082_<guid>".
            // UpdateSelectedDpiChannel builds the same key.
            string guid = string.IsNullOrEmpty(_profileGuid) ? string.Format("{0:x}", _parentView.DeviceId) : string.Format("{0:x}_{1}", _parentView.DeviceId, _profileGuid);
            DpiShiftTracking lastTracking = _parentView.CoreWindow.Actual.DpiShiftDict.ContainsKey(guid) ? _parentView.CoreWindow.Actual.DpiShiftDict[guid] : null;
            // The value last tracked is used only if it was tracked for this same control.
            // Otherwise the current DPI from SetupTasks is used. Example: Dpi1 is 0, the tracking
            // belongs to another control and _curDpi is 1000, so Dpi1 and DpiVal1 both become
            // 1000.
            uint fallbackValue = lastTracking != null && (long)lastTracking.ControlId == (long)_curControl.Id ? (uint)lastTracking.Value : _curDpi;
            LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.SetupDPIConfigurationArea() - Setting fallback value: {fallbackValue}");

            DpiVal1 = selOpt.AssociatedTask.TaskParameters.Dpi1 == null || 0 == (int)selOpt.AssociatedTask.TaskParameters.Dpi1 ?
                        (uint)(selOpt.AssociatedTask.TaskParameters.Dpi1 = fallbackValue) :
                        (uint)selOpt.AssociatedTask.TaskParameters.Dpi1;
            LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.SetupDPIConfigurationArea() - Setting DpiVal1 for channel 1: {DpiVal1}");
            // The control id is stored in the task parameters, so the saved DPI task records which
            // control it belongs to.
            selOpt.AssociatedTask.TaskParameters.ControlId = (uint)_curControl.Id;

            if (!initialPositioning) { SetControlTask(selOpt, selOpt.AssociatedTask); }

            // Passing this control's own guid makes both guid checks in UpdateSelectedDpiChannel
            // pass.
            UpdateSelectedDpiChannel(_profileGuid);

            // The label text is chosen by device type, mouse or trackball. Any other type keeps
            // the label's existing text.
            if (DeviceType.Mouse == (DeviceType)_model.DeviceType)
            {
                DpiShiftText.Text = _parentView.Actual.TryFindResource("TaskSelect:DpiShift") as string;
            }
            else if (DeviceType.Trackball == (DeviceType)_model.DeviceType)
            {
                DpiShiftText.Text = _parentView.Actual.TryFindResource("TaskSelect:DpiShiftTrackball") as string;
            }
            return storyBoardId;
        }

        /// <summary>
        /// Places the control next to its source element and makes it visible. The side is chosen
        /// by whether _desiredWidth fits, and the exact margin by whether _targetWidth fits. If
        /// neither side has room, the control is centred with no animation.
        /// </summary>
        private void PositionElement(bool initialPositioning)
        {
            // The source element's attached strategy wins unless it is Unknown (unset), in which case
            // this control's own value is used (default RightTopInner).
            PositioningStrategy strategy = KeyHandlerOptionsControl.GetPositionStrategy(_source);
            if (strategy == PositioningStrategy.Unknown)
            {
                strategy = (PositioningStrategy)this.GetValue(KeyHandlerOptionsControl.PositionStrategyProperty);
            }

            Thickness distance = KeyHandlerOptionsControl.GetPositionDistance(_source);
            switch (strategy)
            {
                case PositioningStrategy.AbsoluteTopRight:
                    this.HorizontalAlignment = HorizontalAlignment.Right;
                    this.VerticalAlignment = VerticalAlignment.Top;
                    this.Margin = distance;
                    break;
                case PositioningStrategy.AbsoluteTopLeft:
                    this.HorizontalAlignment = HorizontalAlignment.Left;
                    this.VerticalAlignment = VerticalAlignment.Top;
                    this.Margin = distance;
                    break;
                case PositioningStrategy.RightTopInner:
                default:
                    // Example: the parent is 1200 wide, the source sits at left 500 and is 100
                    // wide, and the gap is 20. That leaves 580 on the right. A 550 area lands at
                    // left 620; a 625 area does not fit, so it is pulled back to 1200 - 625 = 575
                    // against the right edge.
                    double spaceAvailOnRight = _parentView.Actual.ActualWidth - _source.Margin.Left - _source.ActualWidth - distance.Left;
                    double spaceAvailOnLeft = _source.Margin.Left - distance.Left;
                    double spaceXOffsetY = _source.Margin.Top + distance.Top;
                    if (_desiredWidth <= spaceAvailOnRight)
                    {
                        this.HorizontalAlignment = HorizontalAlignment.Left;
                        _targetMargin = _targetWidth > spaceAvailOnRight ? new Thickness(_parentView.Actual.ActualWidth - _targetWidth, spaceXOffsetY, 0.0d, 0.0d) :
                                            new Thickness(_source.Margin.Left + _source.ActualWidth + distance.Left, spaceXOffsetY, 0.0d, 0.0d);
                        AnimateMargin(initialPositioning);
                    }
                    else if (_desiredWidth <= spaceAvailOnLeft)
                    {
                        this.HorizontalAlignment = HorizontalAlignment.Left;
                        // On the left side, the control ends at the gap before the source. An area
                        // wider than the space is pinned to the left edge at 0.
                        _targetMargin = _targetWidth > spaceAvailOnLeft ? new Thickness(0.0d, spaceXOffsetY, 0.0d, 0.0d) :
                                            new Thickness(spaceAvailOnLeft - _targetWidth, spaceXOffsetY, 0.0d, 0.0d);
                        AnimateMargin(initialPositioning);
                    }
                    else
                    {
                        this.HorizontalAlignment = HorizontalAlignment.Center;
                        this.Margin = new Thickness(0.0d, spaceXOffsetY, 0.0d, 0.0d);
                    }
                    break;
            }
            // The constructor hid the control, so it first becomes visible here, already placed.
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets the list's height target and animates to it. A running height animation is first
        /// stopped while its current value is kept as the local height. Clearing the animation lets
        /// the kept local value take effect, so the next animation starts from where the last one
        /// stopped.
        /// </summary>
        private void CalculateHeight()
        {
            if (_isHeightAnimating)
            {
                double initialHeight = HandlerOptionsList.Height;
                _heightStoryboard.Stop();
                _heightStoryboard.Completed -= new EventHandler(HeightStoryboard_Completed);
                _heightStoryboard.Remove();
                _heightStoryboard = null;
                HandlerOptionsList.Height = initialHeight;
                HandlerOptionsList.BeginAnimation(ListBox.HeightProperty, null);
            }

            if (LessMoreButton.IsChecked.Value)
            {
                // ASYMMETRIC MAXHEIGHT AND HEIGHT BEHAVIOR, MUST REMAIN CONSTRAINED TO DesiredSize.HEIGHT UNTIL LOGIC IN THIS BLOCK IS REVISED
                double initialHeight = HandlerOptionsList.Height;
                HandlerOptionsList.Height = double.NaN;  // RIPPLE CAUSED BY HEIGHT SET TO MaxHeight BEFORE LAYOUT COMPLETES
                this.UpdateLayout();
                // Example: with the keystroke area showing at 300 and a list whose natural height
                // is 220, the target is 300. With a natural height of 340 the target is 341.
                double expandAreaHeight = KeystrokeArea.IsShowing ? _keyHeight :
                                            FolderLaunchArea.IsShowing ? _folderHeight :
                                            FileLaunchArea.IsShowing ? _fileHeight :
                                            WebLaunchArea.IsShowing ? _webHeight :
                                            HostSwitchArea.IsShowing ? _hostHeight :
                                            DpiShiftArea.IsShowing ? _dpiHeight :
                                            TiltLeftScrollSpeedArea.IsShowing ? _tiltLeftHeight :
                                            TiltRightScrollSpeedArea.IsShowing ? _tiltRightHeight :
                                            AdvancedClickArea.IsShowing ? _advClickHeight :
                                            ModifierKeysArea.IsShowing ? _modKeysHeight :
                                            EmojiArea.IsShowing ? _emojiHeight:
                                            EmojiWeChatArea.IsShowing?  _emojiHeight: (double)0.0f;
                _targetHeight = expandAreaHeight > HandlerOptionsList.DesiredSize.Height ? expandAreaHeight : HandlerOptionsList.DesiredSize.Height + 1.0;

                // The old height is restored after measuring, so the animation starts from the
                // visible height rather than from the measured one.
                HandlerOptionsList.Height = initialHeight;
            }
            else
            {
                // In the expanded view the list grows to its MaxHeight and scrolls from there.
                _targetHeight = HandlerOptionsList.MaxHeight;
            }

            AnimateHeight();
        }

        /// <summary>
        /// Runs a 350 ms eased animation of the list height to _targetHeight.
        /// HeightStoryboard_Completed then turns the end value into a local value.
        /// </summary>
        private void AnimateHeight()
        {
            _isHeightAnimating = true;
            _heightStoryboard = new Storyboard();
            DoubleAnimation selfHeightAnimation = new DoubleAnimation(_targetHeight, TimeSpan.FromMilliseconds(350.0d));
            Storyboard.SetTarget(selfHeightAnimation, HandlerOptionsList);
            Storyboard.SetTargetProperty(selfHeightAnimation, new PropertyPath(ListBox.HeightProperty));

            CubicEase selfEasing = new CubicEase();
            selfEasing.EasingMode = EasingMode.EaseInOut;
            selfHeightAnimation.EasingFunction = selfEasing;

            _heightStoryboard.Completed += new EventHandler(HeightStoryboard_Completed);
            _heightStoryboard.Children.Add(selfHeightAnimation);
            _heightStoryboard.Begin();
        }

        /// <summary>
        /// The initial layout sets the margin directly. Later moves run a 250 ms margin animation,
        /// and any animation still running is first stopped at its current margin, so the new one
        /// continues from there without a jump.
        /// </summary>
        private void AnimateMargin(bool initialPositioning)
        {
            if (initialPositioning)
            {
                this.Margin = _targetMargin;
                return;
            }

            if (_isMarginAnimating)
            {
                Thickness curMargin = this.Margin;
                _marginStoryboard.Stop();
                _marginStoryboard.Remove();
                _marginStoryboard = null;
                this.Margin = curMargin;
            }
            _isMarginAnimating = true;
            _marginStoryboard = new Storyboard();

            ThicknessAnimation marginAnimation = new ThicknessAnimation(_targetMargin, TimeSpan.FromMilliseconds(250.0d));
            Storyboard.SetTarget(marginAnimation, this);
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            _marginStoryboard.Children.Add(marginAnimation);

            _marginStoryboard.Completed += new EventHandler(_marginStoryboard_Completed);
            _marginStoryboard.Begin();
        }

        /// <summary>
        /// Removing the finished storyboard releases the animated Margin. The target is then set as
        /// a plain local value, so later direct margin changes take effect.
        /// </summary>
        private void _marginStoryboard_Completed(object sender, EventArgs e)
        {
            _isMarginAnimating = false;
            _marginStoryboard.Completed -= new EventHandler(_marginStoryboard_Completed);
            _marginStoryboard.Remove();
            _marginStoryboard = null;

            // horz alignment & width affords a slack change to margin animation while causing no visual surprise
            this.Margin = _targetMargin;
        }

        /// <summary>
        /// Saves a path or URL as a new task with the same id, class and handler. The text goes to
        /// WebUrl for "openwebpage", to both FolderName and Executable for folder launches, and to
        /// Executable otherwise. Only Configure, LookUpPath, OpenFile and OpenFolder are carried
        /// over from the old parameters. A blank value is ignored, so clearing a box keeps the
        /// previous path.
        /// </summary>
        private void UpdateFileLauncherTask(string tb)
        {
            if (string.IsNullOrWhiteSpace(tb)) return;

            HandlerOption selOpt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selOpt == null || _curControl == null) { return; }

            TaskParams parms = new TaskParams();
            if (selOpt.AssociatedTask.TaskClass.Equals("openwebpage"))
            {
                parms.WebUrl = tb;
            }
            else if (selOpt.AssociatedTask.TaskClass.Equals("folderlauncher") || (selOpt.AssociatedTask.TaskClass.Equals("filelauncher") &&
                selOpt.AssociatedTask.TaskParameters.OpenFolder.HasValue && selOpt.AssociatedTask.TaskParameters.OpenFolder.Value))
            {
                parms.FolderName = parms.Executable = tb;
            }
            else
            {
                parms.Executable = tb;
            }

            // NOTE: CANNOT SET DpiVal1 HERE ELSE IT GETS COPIED TO THE CUSTOM 0x0021 COMMAND OF AN EXCLUSIVE FILELAUCHERTASK, 
            // WHICH IS INCORRECT SINCE THE DPI DIALOG WILL CORRECT STEAL A TASK FROM THE SAME FAMILY AND WE CANNOT RISK A DPI 
            // EDIT CHANGING SETTING OF VIRTUAL TASK.  SO KEEP AS IT IS AND DPI SETTINGS CAN STEAL FROM THE EXTANT EXCLUSIVE TASK

            parms.Configure = selOpt.AssociatedTask.TaskParameters.Configure;
            parms.LookUpPath = selOpt.AssociatedTask.TaskParameters.LookUpPath;
            parms.OpenFile = selOpt.AssociatedTask.TaskParameters.OpenFile;
            parms.OpenFolder = selOpt.AssociatedTask.TaskParameters.OpenFolder;

            Task task = new Task();
            task.TaskId = selOpt.AssociatedTask.TaskId;
            task.TaskClass = selOpt.AssociatedTask.TaskClass;
            task.TaskHandler = selOpt.AssociatedTask.TaskHandler;
            task.TaskParameters = parms;

            SetControlTask(selOpt, task);
        }

        /// <summary>
        /// Rebuilds a modifier task from the checkboxes. The "modkeys" class takes the four
        /// modifier-area checkboxes. The "advancekey" class also takes the virtual key from the Tag
        /// of the checked radio: 1 when no radio is checked, 0 when a checked Tag does not parse.
        /// Any other task class returns without writing.
        /// </summary>
        private void UpdateModifierTask(HandlerOption opt)
        {
            if (opt == null || _parentView == null) { return; }

            TaskParams ret = new TaskParams();
            ret.Configure = opt.AssociatedTask.TaskParameters.Configure;
            if (opt.AssociatedTask.TaskClass.Equals("modkeys"))
            {
                ret.AltKey = this.ModKeysAltCheckbox.IsChecked;
                ret.CtrlKey = this.ModKeysCtlCheckbox.IsChecked;
                ret.ShiftKey = this.ModKeysShfCheckbox.IsChecked;
                ret.WinKey = this.ModKeysWinCheckbox.IsChecked;
            }
            else if (opt.AssociatedTask.TaskClass.Equals("advancekey"))
            {
                int vk = 1;
                foreach (FrameworkElement child in AdvClkPanel.Children)
                {
                    var radio = child as RadioButton;
                    if (radio == null) continue;
                    if (radio.IsChecked == true)
                    {
                        Int32.TryParse(child.Tag.ToString(), out vk);
                        break;
                    }
                }
                ret.VirtualKey = vk;
                ret.AltKey = this.AdvClkAltCheckbox.IsChecked;
                ret.CtrlKey = this.AdvClkCtlCheckbox.IsChecked;
                ret.ShiftKey = this.AdvClkShfCheckbox.IsChecked;
                ret.WinKey = this.AdvClkWinCheckbox.IsChecked;
            }
            else { return; }

            Task task = new Task();
            task.TaskId = opt.AssociatedTask.TaskId;
            task.TaskClass = opt.AssociatedTask.TaskClass;
            task.TaskHandler = opt.AssociatedTask.TaskHandler;
            task.TaskParameters = ret;

            SetControlTask(opt, task);
        }

        /// <summary>
        /// Every task change goes through here. The option and _curControl both get the new task,
        /// the model or profile is serialized, and the manager is told that this feature's control
        /// changed. _curControl must be set by this point, because its Task is assigned before
        /// anything else uses it.
        /// </summary>
        private void SetControlTask(HandlerOption opt, Task newTask)
        {
            if (opt == null || newTask == null || _parentView == null) { return; }

            opt.AssociatedTask = newTask;
            opt.IsConfigurableOptionSet = true;
            _curControl.Task = newTask;

            LanbeTro.GarlanixTracer.TraceInformation($"SetControlTask() - DevID: {_parentView.DeviceId} - ProfileGUID: {_profileGuid} - Task: {newTask.TaskIdAsHexString}");
            DeviceFactory.SerializeDevice(_model, _profileGuid);
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, _featureId, (UInt16)((null != _curControl) ? _curControl.Id : 0), _profileGuid);
        }

        /// <summary>
        /// Synchronises the channel radios and slider value with the window's DPI tracking. A call
        /// for another profile is ignored: an empty guid is ignored while this control edits a
        /// profile, and a non-empty guid must equal _profileGuid.
        /// </summary>
        public void UpdateSelectedDpiChannel(string guid)
        {
            LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.UpdateSelectedDpiChannel() - GUID: {guid}");
            if (String.IsNullOrEmpty(guid) && !String.IsNullOrEmpty(_profileGuid)) { return; }
            if (!string.IsNullOrEmpty(guid) && !guid.Equals(_profileGuid)) { return; }

            string devKey = string.IsNullOrEmpty(_profileGuid) ? string.Format("{0:x}", _parentView.DeviceId) : string.Format("{0:x}_{1}", _parentView.DeviceId, _profileGuid);
            if (_parentView.CoreWindow.Actual.DpiShiftDict.ContainsKey(devKey))
            {
                LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.UpdateSelectedDpiChannel() - Found DPI dictionary entry: {devKey}");
                DpiShiftTracking lastTracking = _parentView.CoreWindow.Actual.DpiShiftDict[devKey];
                // Tracking for this control restores both the channel and its value. Example:
                // ChannelId 1 with Value 1600 checks the second radio and sets DpiVal1 to 1600.
                if ((long)lastTracking.ControlId == (long)_curControl.Id)
                {
                    LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.UpdateSelectedDpiChannel() - Control ID matches: {lastTracking.ControlId}");
                    if (1 == lastTracking.ChannelId)
                    {
                        LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.UpdateSelectedDpiChannel() - Setting DPI for channel 1: {lastTracking.Value}");
                        DpiShiftVisualMaster.IsChecked = false;
                        DpiShiftVisual1.IsChecked = true;
                        DpiVal1 = (uint)lastTracking.Value;
                        _lastDpiChannel = 1;
                    }
                    else
                    {
                        LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.UpdateSelectedDpiChannel() - Setting DPI for channel 0: {lastTracking.Value}");
                        DpiShiftVisual1.IsChecked = false;
                        DpiShiftVisualMaster.IsChecked = true;
                        DpiValMaster = (uint)lastTracking.Value;
                        _lastDpiChannel = 0;
                    }
                }
                else if (0x2201 == lastTracking.FeatureId || 0x2205 == lastTracking.FeatureId || (0x0000 == lastTracking.FeatureId))
                {
                    LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.UpdateSelectedDpiChannel() - Setting DPI for channel 0: {lastTracking.Value}");
                    DpiShiftVisual1.IsChecked = false;
                    DpiShiftVisualMaster.IsChecked = true;
                    _lastDpiChannel = 0;
                    if (0 == lastTracking.ControlId)
                    {
                        DpiValMaster = (uint)lastTracking.Value;
                    }
                }
            }
            else
            {
                LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.UpdateSelectedDpiChannel() - Setting DPI for channel 0 without value");
                DpiShiftVisual1.IsChecked = false;
                DpiShiftVisualMaster.IsChecked = true;
                _lastDpiChannel = 0;
            }
        }

        /// <summary>
        /// Moves logical focus within the window's focus scope to the window itself, so whichever
        /// element had focus loses it and its LostFocus logic runs.
        /// </summary>
        private void BlurElement(FrameworkElement fe)
        {
            var scope = FocusManager.GetFocusScope(_parentView.CoreWindow.Actual);
            var elem = _parentView.CoreWindow.Actual as IInputElement;
            FocusManager.SetFocusedElement(scope, elem);
        }

        /// <summary>
        /// Returns the path or URL box of the visible area, checking the folder, file and web areas
        /// in that order. When the keystroke area is visible it returns null, because keystrokes
        /// are saved on capture and not through Save.
        /// </summary>
        public GalvavoTextBox GetActiveTextBox()
        {
            if (KeystrokeArea.Visibility == System.Windows.Visibility.Visible) { return null; }
            else if (FolderLaunchArea.Visibility == System.Windows.Visibility.Visible) { return FolderNameTextbox; }
            else if (FileLaunchArea.Visibility == System.Windows.Visibility.Visible) { return FileNameTextbox; }
            else if (WebLaunchArea.Visibility == System.Windows.Visibility.Visible) { return WebAddressTextbox; }

            return null;
        }

        /// <summary>
        /// Commits the text of the active box through UpdateFileLauncherTask. A null box or a blank
        /// text does nothing.
        /// </summary>
        public void Save() { Save(GetActiveTextBox()); }

        internal void Save(GalvavoTextBox tb)
        {
            if (tb == null) { tb = GetActiveTextBox(); }
            if (tb == null) { return; }

            UpdateFileLauncherTask(tb.TextBoxText);
        }

        /// <summary>
        /// Detaches the window and keystroke key handlers, turns off the key hook, stops the path
        /// timer and removes the four property-change hooks. It then drops the parent and source
        /// references and empties both option lists. After this, anything that uses _parentView or
        /// _source must not run.
        /// </summary>
        public void CleanUp()
        {
            if (_parentView != null)
            {
                _parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            }
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(this.KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();
            if (_configurableTimer != null)
            {
                _configurableTimer.Stop();
                _configurableTimer.Tick -= new EventHandler(_configurableTimer_Tick);
                _configurableTimer = null;
            }
            if (_dpiMasterChanged != null) { DependencyPropertyDescriptor.FromProperty(DpiValMasterProperty, typeof(KeyHandlerOptionsControl))?.RemoveValueChanged(this, _dpiMasterChanged); _dpiMasterChanged = null; }
            if (_dpiVal1Changed != null) { DependencyPropertyDescriptor.FromProperty(DpiVal1Property, typeof(KeyHandlerOptionsControl))?.RemoveValueChanged(this, _dpiVal1Changed); _dpiVal1Changed = null; }
            if (_tiltLeftChanged != null) { DependencyPropertyDescriptor.FromProperty(TiltLeftValProperty, typeof(KeyHandlerOptionsControl))?.RemoveValueChanged(this, _tiltLeftChanged); _tiltLeftChanged = null; }
            if (_tiltRightChanged != null) { DependencyPropertyDescriptor.FromProperty(TiltRightValProperty, typeof(KeyHandlerOptionsControl))?.RemoveValueChanged(this, _tiltRightChanged); _tiltRightChanged = null; }
            _parentView = null;
            _source = null;
            _extraOptions.Clear();
            HandlerOptions.Clear();
            this.DataContext = null;
        }

        /// <summary>
        /// Marks the control as closing and starts the fade-out. Without the storyboard resource it
        /// hides the control and runs the completion logic at once.
        /// </summary>
        public void Kill()
        {
            _isBeingKilled = true;
            Storyboard anim = this.TryFindResource("FadeOutStoryboard") as Storyboard;
            if (anim != null) { anim.Begin(); }
            else { this.Opacity = 0.0d; FadeOutStoryboard_Completed(null, null); }
        }

        /// <summary>
        /// Does nothing unless Kill started the fade. It then tells the parent view that the
        /// selection popup is gone before it runs CleanUp, because CleanUp sets _parentView to
        /// null.
        /// </summary>
        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            if (_isBeingKilled)
            {
                if (_parentView != null) { _parentView.TaskSelectKilled(); }
                CleanUp();
            }
        }

        #region Task Host Info Callbacks
        /// <summary>
        /// Rebuilds the host list from the window's host-switch data for this device. When there is
        /// no entry, an empty collection is assigned, which shows the "not available" element.
        /// </summary>
        public void TaskHostInfoUpdate()
        {
            ObservableCollection<HostInfoModel> tmpInfo = new ObservableCollection<HostInfoModel>();
            if (_parentView.CoreWindow.Actual.HostSwitchDict != null && _parentView.CoreWindow.Actual.HostSwitchDict.ContainsKey(_parentView.DeviceId))
            {
                MgrToUiMessages.HostInfo info = _parentView.CoreWindow.Actual.HostSwitchDict[_parentView.DeviceId];
                for (ushort i = 0; i < info.number_of_hosts; i++)
                {
                    HostInfoHostTypes acOsType = (HostInfoHostTypes)info.cookies[i];
                    // Each host is labelled with the resource named "HostInfo:" plus the host-type
                    // name. Without that resource the label is the 1-based host number, so host 0
                    // becomes "1".
                    string resource = _parentView.Actual.TryFindResource("HostInfo:" + acOsType.ToString()) as string;
                    if (resource == null)
                    {
                        resource = string.Format("{0}", i + 1);
                    }
                    // The current host is marked selected. A host counts as enabled when it is the
                    // current one or has a non-zero cookie.
                    tmpInfo.Add(new HostInfoModel(_parentView.CoreWindow.Actual, _parentView.DeviceId, i, resource, (i == info.current_host), (i == info.current_host || info.cookies[i] != 0)));
                }
            }
            HostInfo = tmpInfo;
        }
        #endregion Task Host Info Callbacks

        #region Event Handler Methods

        /// <summary>
        /// The button toggles the extras. Checked moves every IsExtra option into _extraOptions;
        /// unchecked appends them back in their sorted order after the main options. The move uses
        /// a separate loop because removing items while enumerating HandlerOptions would throw. The
        /// list height is then recalculated for the new view.
        /// </summary>
        private void HandlerOptionsExpanderClick(object sender, RoutedEventArgs e)
        {
            if (LessMoreButton.IsChecked.Value)
            {
                foreach (HandlerOption opt in HandlerOptions)
                {
                    if (opt.IsExtra) { _extraOptions.Add(opt); }
                }
                foreach (HandlerOption opt in _extraOptions)
                {
                    HandlerOptions.Remove(opt);
                }

                ScrollViewer.SetVerticalScrollBarVisibility(HandlerOptionsList, ScrollBarVisibility.Hidden);
            }
            else
            {
                foreach (HandlerOption opt in _extraOptions)
                {
                    HandlerOptions.Add(opt);
                }
                _extraOptions.Clear();

                ScrollViewer.SetVerticalScrollBarVisibility(HandlerOptionsList, ScrollBarVisibility.Auto);
            }

            CalculateHeight();
        }

        /// <summary>
        /// Stops and removes the finished storyboard so the list height is no longer held by the
        /// animation, then keeps the target as the local height.
        /// </summary>
        private void HeightStoryboard_Completed(object sender, EventArgs e)
        {
            _isHeightAnimating = false;
            _heightStoryboard.Stop();
            _heightStoryboard.Completed -= new EventHandler(HeightStoryboard_Completed);
            _heightStoryboard.Remove();
            _heightStoryboard = null;

            HandlerOptionsList.Height = _targetHeight;
        }

        /// <summary>
        /// Handles every selection after the first. It ends any keystroke capture and restores the
        /// window navigation handler unless the control is closing. It resets DPI or precision mode
        /// when the deselected option used them, shows and writes the new option, and logs an
        /// analytics event.
        /// </summary>
        private void HandlerOptionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isInitializing)
            {
                _isInitializing = false;
                return;
            }

            ((App)Application.Current).KeyHookDisable();
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(this.KeystrokeTextbox_PreviewKeyUp));

            if (!_isBeingKilled)
            {
                _parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
                _parentView.CoreWindow.Actual.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            }

            if (e.RemovedItems != null && e.RemovedItems.Count == 1 && !_isBeingKilled)
            {
                HandlerOption removedOpt = e.RemovedItems[0] as HandlerOption;
                // Leaving a DPI option sends the device back to channel 0 at the master value. The
                // feature id used is 0x2201, else 0x2205, else the edited feature's id.
                if (ConfigurableOptions.DpiShift == removedOpt.ConfigurableOption || ConfigurableOptions.DpiAdjustment == removedOpt.ConfigurableOption)
                {
                    uint featId = (uint)_curFeature.FeatureId;
                    if (_featureList.Contains(0x2201)) { featId = 0x2201; }
                    else if (_featureList.Contains(0x2205)) { featId = 0x2205; }
                    _parentView.CoreWindow.Actual.SetActiveDpiChannel(_profileGuid, _parentView.DeviceId, _parentView.ExtendedId, featId,
                                                            (uint)_curControl.Id, null, 0, (int)DpiValMaster, true, 0);
                }
                if (removedOpt != null && removedOpt.AssociatedTask.TaskClass.Equals("precisionmode"))
                {
                    uint featId = (uint)_curFeature.FeatureId;
                    if (_featureList.Contains(0x2201)) { featId = 0x2201; }
                    else if (_featureList.Contains(0x2205)) { featId = 0x2205; }
                    _parentView.CoreWindow.Actual.SetActivePrecisionMode(_profileGuid, _parentView.DeviceId, _parentView.ExtendedId, featId,
                                                            (uint)_curControl.Id, null, 0, (int)DpiValMaster, true);
                }
            }

            HandlerOption selectedOpt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedOpt == null) { return; }
            UpdateConfigurableAreas(false);
            // The Less/More button works only while a main option is selected. With an extra
            // selected, collapsing the list would remove the selected item.
            LessMoreButton.IsEnabled = !selectedOpt.IsExtra;

            try
            {
                string matching = "";
                // For an app profile, the event records the profile's executable in lowercase. For
                // the device itself it records an empty string. Analytics errors are traced and
                // never stop the selection change.
                if (_parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid) != null)
                {
                    matching = _parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid).Executable.ToLower();
                }

                UIToAnalytics.AddEvent("button_remap", _model.DeviceId.ToString("x"),
                _source.Tag.ToString(), "", selectedOpt.AssociatedTask.TaskIdAsHexString, matching, new ExtIDDeviceExtraInfo( _parentView.ExtendedId ));
            }
            catch(Exception ex)
            {
                LanbeTro.GarlanixTracer.TraceError($"[Analytics] Error in adding event for button remap. Error:{ex.ToString()}");
            }
        }

        /// <summary>
        /// Activates the channel of the radio button that was checked, using its slider's value.
        /// The name "DpiShiftVisual1" means channel 1 and any other name means channel 0. The call
        /// is skipped when that channel is already active, which stops UpdateSelectedDpiChannel's
        /// own checks from resending it.
        /// </summary>
        private void DpiShiftRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton selButton = sender as RadioButton;
            if (selButton == null) { return; }
            LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.DpiShiftRadioButton_Checked() - radio button name: {selButton.Name}");
            if (selButton.IsChecked.HasValue) { if (!selButton.IsChecked.Value) { return; } }

            uint newChannel = (uint)(selButton.Name.Equals("DpiShiftVisual1") ? 1 : 0);
            if (_lastDpiChannel == newChannel) { return; }

            int dpiShiftValue = (int)(newChannel == 1 ? DpiShiftSlider1.Value : DpiShiftSliderMaster.Value);
            UpdateDpiShiftValue(newChannel, dpiShiftValue);
        }

        /// <summary>
        /// Clears the startup ignore count, so every later slider change is sent, and activates the
        /// focused slider's channel at once with its current value.
        /// </summary>
        private void DpiShiftSlider_GotFocus(object sender, RoutedEventArgs e)
        {
            LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.DpiShiftSlider_GotFocus() - Start");
            _sliderInitCount = 0;
            Slider coreSlider = sender as Slider;
            if (coreSlider == null || _curFeature == null) { return; }

            LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.DpiShiftSlider_GotFocus() - slider name: {coreSlider.Name}");
            uint channel = (uint)(coreSlider.Name.Equals("DpiShiftSlider1") ? 1 : 0);
            UpdateDpiShiftValue(channel, (int)coreSlider.Value);
        }

        /// <summary>
        /// Asks the window to activate a DPI channel with a value, using the same feature-id
        /// preference as the selection handler. The radios are then refreshed from the new
        /// tracking, and mouse views refresh their pointer speed.
        /// </summary>
        private void UpdateDpiShiftValue(uint channel, int value)
        {
            LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.UpdateDpiShiftValue() - Start");
            uint featureID = (uint)_curFeature.FeatureId;
            if (_featureList.Contains(0x2201)) { featureID = 0x2201; }
            else if (_featureList.Contains(0x2205)) { featureID = 0x2205; }
            _parentView.CoreWindow.Actual.SetActiveDpiChannel(_profileGuid, _parentView.DeviceId, _parentView.ExtendedId, featureID, (uint)_curControl.Id, null, channel, value, true, 0);

            UpdateSelectedDpiChannel(_profileGuid);

            IMouseUI mouseView = _parentView as IMouseUI;
            if (mouseView != null) { mouseView.UpdatePointerSpeed(_parentView.DeviceId, _profileGuid); }
        }

        /// <summary>
        /// Debounces DPI slider changes. Each change restarts a 450 ms timer and remembers its
        /// channel, so a drag sends only the last value. Example: five changes 100 ms apart produce
        /// one tick 450 ms after the last. While the startup ignore count is above zero, changes
        /// are dropped instead.
        /// </summary>
        protected void ResetChangeTimer(uint chan)
        {
            LanbeTro.GarlanixTracer.TraceInformation($"KeyHandlerOptionsControl.ResetChangeTimer() - Start");
            if (_sliderInitCount > 0) { _sliderInitCount--; return; }
            _lastDpiChannel = chan;
            if (_timer == null) { _timer = new DispatcherTimer(); _timer.Tick += new EventHandler(_timer_Tick); _timer.Interval = TimeSpan.FromMilliseconds(450);}

            if (_timer.IsEnabled) { _timer.Stop(); _timer.Start(); }
            else { _timer.Start(); }
        }

        /// <summary>
        /// Sends the debounced DPI value, but only while a DPI option is selected. A channel-1
        /// value is also stored in the task's Dpi1 and saved through SetControlTask. A master value
        /// is only sent as the active channel and is not stored in the task.
        /// </summary>
        void _timer_Tick(object sender, EventArgs e)
        {
            LanbeTro.GarlanixTracer.TraceInformation($"Start");
            _timer.Stop();
            _timer.IsEnabled = false;

            HandlerOption opt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (opt == null) { return; }
            if (ConfigurableOptions.DpiShift != opt.ConfigurableOption && ConfigurableOptions.DpiAdjustment != opt.ConfigurableOption) { return; }

            uint sendVal = DpiValMaster;
            if (_lastDpiChannel > 0)
            {
                sendVal = DpiVal1;
                opt.AssociatedTask.TaskParameters.Dpi1 = DpiVal1;
                opt.AssociatedTask.TaskParameters.ControlId = (uint)_curControl.Id;
                SetControlTask(opt, opt.AssociatedTask);
            }

            if (_lastDpiChannel == 0)
            {
                DpiShiftVisual1.IsChecked = false;
                DpiShiftVisualMaster.IsChecked = true;
            }
            else
            {
                DpiShiftVisual1.IsChecked = true;
                DpiShiftVisualMaster.IsChecked = false;
            }

            UpdateDpiShiftValue(_lastDpiChannel, (int)sendVal);

            LogDPIChangeToAnaliticsEvent();
        }

        /// <summary>
        /// Logs the new sensitivity and the other channel's value. With feature 0x2201 the values
        /// are logged as they are; otherwise AnalyticsStrings.GetDPIValue maps them per device.
        /// Channel 1 is labelled "pointer speed 2" and channel 0 "pointer speed 1".
        /// </summary>
        private void LogDPIChangeToAnaliticsEvent()
        {
            LanbeTro.GarlanixTracer.TraceInformation($"Start");
            uint deviceId = _model.DeviceId;
            string _udId = this.Uid;
            uint value = _lastDpiChannel == 1 ? DpiVal1 : DpiValMaster;
            uint dpiValue;
            if (_featureList.Contains(0x2201)) { dpiValue = value; }
            else { dpiValue = AnalyticsStrings.GetDPIValue(deviceId, value); }

            string activeChannelValue = _lastDpiChannel == 1 ? "pointer speed 2" : "pointer speed 1";
            string prevChannelCategory = _lastDpiChannel == 0 ? "pointer speed 2" : "pointer speed 1";
            uint prevValue = _lastDpiChannel == 0 ? DpiVal1 : DpiValMaster;
            uint prevDpiValue;
            if (_featureList.Contains(0x2201)) { prevDpiValue = prevValue; }
            else { prevDpiValue = AnalyticsStrings.GetDPIValue(deviceId, prevValue); }

            UIToAnalytics.AddEvent("ui", "mouse_sensitivity", dpiValue.ToString(),
                AnalyticsStrings.GetUDID(deviceId, _udId), activeChannelValue, "", new MouseSensitivityInfo(prevChannelCategory, prevDpiValue.ToString()));
        }

        /// <summary>
        /// Debounces tilt speed changes with a 450 ms timer that restarts on each change. The first
        /// change for each side is only recorded as initialised, because it comes from
        /// UpdateConfigurableAreas filling the slider. The most recent side wins if both change
        /// within one interval.
        /// </summary>
        protected void ResetTiltSpeedTimer(bool isLeftScroll)
        {
            if (isLeftScroll && !_isTiltLeftInitialized) { _isTiltLeftInitialized = true; return; }
            if (!isLeftScroll && !_isTiltRightInitialized) { _isTiltRightInitialized = true; return; }

            _isTiltLeftScroll = isLeftScroll;
            if (_tiltTimer == null) { _tiltTimer = new DispatcherTimer(); _tiltTimer.Tick += new EventHandler(_tiltTimer_Tick); _tiltTimer.Interval = TimeSpan.FromMilliseconds(450); }

            if (_tiltTimer.IsEnabled) { _tiltTimer.Stop(); _tiltTimer.Start(); }
            else { _tiltTimer.Start(); }
        }

        /// <summary>
        /// Saves the debounced speed into HorScrollVal only when the selected option is the tilt
        /// option for the side that changed.
        /// </summary>
        private void _tiltTimer_Tick(object sender, EventArgs e)
        {
            _tiltTimer.Stop();
            _tiltTimer.IsEnabled = false;

            HandlerOption opt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (opt == null || (_isTiltLeftScroll && ConfigurableOptions.TiltLeftSpeed != opt.ConfigurableOption)) { return; }
            if (opt == null || (!_isTiltLeftScroll && ConfigurableOptions.TiltRightSpeed != opt.ConfigurableOption)) { return; }

            opt.AssociatedTask.TaskParameters.HorScrollVal = (uint)(_isTiltLeftScroll ? TiltLeftVal : TiltRightVal);
            SetControlTask(opt, opt.AssociatedTask);
        }

        private void LearnMoreEasySwitchButton_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Marking the event handled keeps it from bubbling further. The first event after a
        /// programmatic radio check only clears the reset flag. Any other change rebuilds the
        /// modifier task.
        /// </summary>
        private void AdvClkCombo_Changed(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (_isAdvClkComboResetting) { _isAdvClkComboResetting = false; return; }

            HandlerOption opt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (opt == null) { return; }
            UpdateModifierTask(opt);
        }

        private void AdvClkRadio_Changed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (_isAdvClkComboResetting) { _isAdvClkComboResetting = false; return; }

            HandlerOption opt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (opt == null) { return; }
            UpdateModifierTask(opt);
        }

        /// <summary>
        /// Each programmatic checkbox flip counted in UpdateConfigurableAreas consumes one call
        /// here. Only a change made by the user rebuilds the task.
        /// </summary>
        private void ModKeyCheckbox_Changed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (_modKeyResetCount > 0) { _modKeyResetCount--; return; }

            HandlerOption opt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (opt == null) { return; }
            UpdateModifierTask(opt);
        }

        /// <summary>
        /// Keyboard navigation for the option list while no text box has focus. Enter, Return,
        /// Space and Tab pass through untouched. Home selects the first option. End selects the
        /// last option only in the expanded view.
        /// </summary>
        private void KeyHandlerOptionsControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Space || e.Key == Key.Tab) { return; }

            if (e.Key == Key.Home || (e.Key == Key.End && !LessMoreButton.IsChecked.Value))
            {
                HandlerOptionsList.SelectedIndex = e.Key == Key.Home ? 0 : HandlerOptions.Count - 1;
                HandlerOptionsList.ScrollIntoView(HandlerOptionsList.SelectedItem);
                HandlerOptionsList.UpdateLayout();
                ListBoxItem focusItem = (ListBoxItem)HandlerOptionsList.ItemContainerGenerator.ContainerFromItem(HandlerOptionsList.SelectedItem);
                if (focusItem != null) { focusItem.Focus(); }

                e.Handled = true;
                return;
            }

            // A key with no character (0) is ignored. Letter keys are matched against the first
            // character of each name, ignoring case.
            char keyTranslated = char.ToLowerInvariant(FenleRix.Util.KeyboardHelper.GetCharFromKey(e.Key));
            if (keyTranslated == 0 ) { return; }

            int foundIndex = -1;
            List<HandlerOption> matchingOptions = new List<HandlerOption>();
            foreach(HandlerOption ho in HandlerOptions)
            {
                // In the collapsed view, extras are skipped so that the typed letter reaches only
                // visible options.
                if (LessMoreButton.IsChecked.Value == true && ho.IsExtra == true) { continue; }
                else if (char.ToLowerInvariant(ho.DisplayName[0]) != keyTranslated) { continue; }

                if (ho == HandlerOptionsList.SelectedItem) { foundIndex = matchingOptions.Count; }
                matchingOptions.Add(ho);
            }

            if (matchingOptions.Count < 1) { return; }

            // Repeated letters cycle through the matches, and Shift cycles backwards, wrapping at
            // both ends. Example: with matches Back, Bold and Browser and Bold selected, B selects
            // Browser and Shift+B selects Back. With no match selected, B picks the first match
            // and Shift+B the last.
            HandlerOption foundOption = e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift) ?
                                        foundIndex < 0 ? matchingOptions[matchingOptions.Count - 1] :
                                        (foundIndex - 1 < 0 ? matchingOptions[matchingOptions.Count - 1] : matchingOptions[foundIndex - 1]) :
                                        foundIndex < 0 ? matchingOptions[0] :
                                        (foundIndex + 1 >= matchingOptions.Count ? matchingOptions[0] : matchingOptions[foundIndex + 1]);

            HandlerOptionsList.SelectedItem = foundOption;
            HandlerOptionsList.ScrollIntoView(foundOption);
            HandlerOptionsList.UpdateLayout();
            ListBoxItem focusedOption = (ListBoxItem)HandlerOptionsList.ItemContainerGenerator.ContainerFromItem(HandlerOptionsList.SelectedItem);
            if (focusedOption != null) { focusedOption.Focus(); }

            e.Handled = true;
        }

        /// <summary>
        /// Starts capturing a keystroke. It enables the application key hook, shows the waiting
        /// text, detaches window navigation so letters are not taken by type-ahead, and attaches
        /// the key handlers after removing them first so each is attached once.
        /// </summary>
        private void KeystrokeTextbox_Focused(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).KeyHookEnable();
            KeystrokeTextbox.TextBoxText = this.TryFindResource("TaskSelect:KeystrokeWaiting") as string;
            _parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(this.KeystrokeTextbox_PreviewKeyUp));
            KeystrokeTextbox.AddHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(this.KeystrokeTextbox_PreviewKeyUp));
            IsKeystrokeBoxFocused = true;
        }

        /// <summary>
        /// The Windows key state is tracked by hand between key down and key up, and the capture
        /// reads it as the WinKey flag.
        /// </summary>
        private void KeystrokeTextbox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LWin || e.Key == Key.RWin) { _isWinPressed = false; }
        }

        /// <summary>
        /// Captures the first non-modifier key pressed in the keystroke box as the task. Pressing
        /// only a modifier waits for the next key. The real key then ends the capture, restores
        /// normal key handling and saves the key with the modifiers held at that moment.
        /// </summary>
        private void KeystrokeTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key realKey = e.Key;
            // WPF reports F10 as Key.System with the real key in SystemKey, so F10 is recovered
            // here before the modifier check.
            if (e.SystemKey == Key.F10)
            { realKey = Key.F10; }

            List<Key> ignoreModKeys = new List<Key> { Key.LeftAlt, Key.LeftCtrl, Key.LeftShift, Key.LWin, Key.RightAlt,
                                                        Key.RightCtrl, Key.RightShift, Key.RWin, Key.System };
            if (ignoreModKeys.Contains(realKey))
            {
                if (realKey == Key.LWin || realKey == Key.RWin) { _isWinPressed = true; }
                return;
            }

            // AVOID REMOVEHANDLER: BUG, CAN RESULT IN MULTITUDE OF HANDLERS BEING ATTACHED
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(this.KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();

            BlurElement(KeystrokeTextbox);
            IsKeystrokeBoxFocused = false;
            
            // AVOID REMOVEHANDLE: BUG, SEE KeyHandlerOptionsControl CONSTRUCTOR
            _parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));

            // These keys are marked as extended in the saved task.
            List<Key> extKeys = new List<Key> { Key.Insert, Key.Delete, Key.Home, Key.End, Key.PageUp, Key.PageDown,
                                                Key.Left, Key.Right, Key.Up, Key.Down, Key.NumLock };
            bool isExtendedKey = extKeys.Contains(realKey);

            TaskParams parms = new TaskParams();
            parms.VirtualKey = KeyInterop.VirtualKeyFromKey(realKey);
            parms.Configure = true;
            parms.ExtKey = isExtendedKey;
            parms.ShiftKey = (Keyboard.Modifiers & ModifierKeys.Shift) > 0;
            parms.AltKey = (Keyboard.Modifiers & ModifierKeys.Alt) > 0;
            parms.CtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) > 0;
            parms.WinKey = _isWinPressed;
            TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
            // The keystroke box shows the captured key as text, using the blank-keystroke resource
            // as the converter's fallback.
            this.KeystrokeTextbox.TextBoxText = (string)converter.Convert(parms, typeof(string), this.TryFindResource("TaskSelect:KeystrokeBlank") as string, null);

            HandlerOption opt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (opt == null || _curControl == null) { return; }

            Task task = new Task();
            task.TaskId = opt.AssociatedTask.TaskId;
            task.TaskClass = opt.AssociatedTask.TaskClass;
            task.TaskHandler = opt.AssociatedTask.TaskHandler;
            task.TaskParameters = parms;

            SetControlTask(opt, task);
            e.Handled = true;
        }

        #region External specials handler methods

        /// <summary>
        /// Saves a keystroke given as a virtual key code and modifier flags instead of a WPF key
        /// event. Like the text box path, it ends the capture, shows the keystroke and writes it
        /// through SetControlTask when an option and control exist.
        /// </summary>
        public void ExternalKeyFeeder(int vkCode, bool shift, bool control, bool alt, bool win, bool ext)
        {
            // AVOID REMOVEHANDLER: BUG, CAN RESULT IN MULTITUDE OF HANDLERS BEING ATTACHED
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(this.KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();
            BlurElement(KeystrokeTextbox);
            TaskParams parms = new TaskParams();
            parms.VirtualKey = vkCode;
            parms.Configure = true;
            parms.ExtKey = ext;
            parms.ShiftKey = shift;
            parms.AltKey = alt;
            parms.CtrlKey = control;
            parms.WinKey = win;
            TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
            this.KeystrokeTextbox.TextBoxText = (string)converter.Convert(parms, typeof(string), this.TryFindResource("TaskSelect:KeystrokeBlank") as string, null);

            HandlerOption opt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (opt == null || _curControl == null) { return; }

            Task task = new Task();
            task.TaskId = opt.AssociatedTask.TaskId;
            task.TaskClass = opt.AssociatedTask.TaskClass;
            task.TaskHandler = opt.AssociatedTask.TaskHandler;
            task.TaskParameters = parms;

            SetControlTask(opt, task);
        }

        #endregion External special key handler methods

        #region Other textbox handler methods

        /// <summary>
        /// Commits the active box's text when it differs from the last value and is not blank.
        /// Example: typing "C:\a" and pausing for a tick saves it once, and later ticks with the
        /// same text do nothing.
        /// </summary>
        private void _configurableTimer_Tick(object sender, EventArgs e)
        {
            GalvavoTextBox fileNameTxtBox = GetActiveTextBox();
            if (fileNameTxtBox == null) { return; }

            if (fileNameTxtBox.TextBoxText != _lastConfigurableValue && !string.IsNullOrWhiteSpace(fileNameTxtBox.TextBoxText))
            {
                LanbeTro.GarlanixTracer.TraceWarning($"KeyHandlerOptionsControl._configurableTimer_Tick() - TASKSELECT TIMER TICK - Value changed: {fileNameTxtBox.TextBoxText}");
                _lastConfigurableValue = fileNameTxtBox.TextBoxText;
                UpdateFileLauncherTask(fileNameTxtBox.TextBoxText);
            }
        }

        /// <summary>
        /// While a path or URL box has focus, window type-ahead is detached so typing stays in the
        /// box. An Enter handler is attached, the current text becomes the baseline, and the 500 ms
        /// polling timer starts; the timer is created once and reused.
        /// </summary>
        private void OtherTextbox_Focused(object sender, RoutedEventArgs e)
        {
            GalvavoTextBox fileNameTxtBox = sender as GalvavoTextBox;
            if (fileNameTxtBox == null) { return; }
            _parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            fileNameTxtBox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.OtherTextbox_PreviewKeyDown));
            fileNameTxtBox.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.OtherTextbox_PreviewKeyDown));
            _lastConfigurableValue = fileNameTxtBox.TextBoxText;
            if (_configurableTimer == null)
            {
                _configurableTimer = new DispatcherTimer();
                _configurableTimer.Tick += new EventHandler(_configurableTimer_Tick);
                _configurableTimer.Interval = TimeSpan.FromMilliseconds(500);
            }
            _configurableTimer.Start();
        }

        /// <summary>
        /// Stops polling, restores window navigation and commits the final text. A blank value is
        /// ignored by UpdateFileLauncherTask.
        /// </summary>
        private void OtherTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            GalvavoTextBox fileNameTxtBox = sender as GalvavoTextBox;
            if (fileNameTxtBox == null) { return; }
            fileNameTxtBox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.OtherTextbox_PreviewKeyDown));
            if (_configurableTimer != null)
            {
                _configurableTimer.Stop();
                _configurableTimer.Tick -= new EventHandler(_configurableTimer_Tick);
                _configurableTimer = null;
            }
            _parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            UpdateFileLauncherTask(fileNameTxtBox.TextBoxText);
        }

        /// <summary>
        /// Enter moves focus away from the box, which commits its text through the LostFocus
        /// handler.
        /// </summary>
        private void OtherTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            GalvavoTextBox fileNameTxtBox = sender as GalvavoTextBox;
            if (fileNameTxtBox == null || Key.Return != e.Key) { return; }

            BlurElement(fileNameTxtBox);
        }

        #endregion Other textbox handler methods

        /// <summary>
        /// Picks one existing file, following links. Program launches get an executable filter
        /// first, with "All Files" as a second choice. A confirmed choice is shown, saved and the
        /// button loses focus; a cancelled dialog changes nothing.
        /// </summary>
        private void FileLaunchDialogButton_Click(object sender, RoutedEventArgs e)
        {
            HandlerOption opt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (opt == null || _curControl == null) { return; }

            var newDialog = new OpenFileDialog();
            newDialog.DereferenceLinks = true;
            newDialog.CheckFileExists = true;
            newDialog.CheckPathExists = true;
            newDialog.Multiselect = false;
            newDialog.ValidateNames = true;
            if (_isProgramLaunch) { newDialog.Filter = "Executable Files (*.exe, *.bat, etc)|*.exe;*.bat;*.cmd|All Files (*.*)|*.*"; }

            bool? result = newDialog.ShowDialog(_parentView.CoreWindow as Window);
            if (true == result)
            {
                this.FileNameTextbox.TextBoxText = newDialog.FileName;
                UpdateFileLauncherTask(FileNameTextbox.TextBoxText);
                BlurElement(sender as FrameworkElement);
            }
        }

        /// <summary>
        /// Opens a folder browser owned by the main window. When it reports success, the chosen
        /// folder is shown and saved. A null result becomes an empty string, which
        /// UpdateFileLauncherTask ignores.
        /// </summary>
        private void FolderLaunchDialogButton_Click(object sender, RoutedEventArgs e)
        {
            BrowseForFolder newDialog = new BrowseForFolder();
            string result = newDialog.SelectFolder("Choose a folder:", "", ((MainWindow)Application.Current.MainWindow).WindowHandle);

            if (newDialog.Result)
            {
                this.FolderNameTextbox.TextBoxText = string.IsNullOrEmpty(result) ? string.Empty : result;
                UpdateFileLauncherTask(FolderNameTextbox.TextBoxText);
                BlurElement(sender as FrameworkElement);
            }
        }

        #region Emoji handler

        /// <summary>
        /// Saves the emoji chosen in whichever picker is visible and matches the task class. The
        /// "emoji" class stores the emoji's Text and Name, and "emojiwechat" stores Text and Title,
        /// in Command and Command10. The modifier reset counter is also consumed here, so a pending
        /// count absorbs one picker change.
        /// </summary>
        private void EmojiPicker_SelectionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_modKeyResetCount > 0) { _modKeyResetCount--; return; }

            HandlerOption opt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (opt == null) { return; }

            if (opt == null || _parentView == null) { return; }

            TaskParams ret = new TaskParams();
            ret.Configure = opt.AssociatedTask.TaskParameters.Configure;
            if (opt.AssociatedTask.TaskClass.Equals("emoji") && this.EmojiPicker.Visibility == Visibility.Visible)
            {
                ret.Command = this.EmojiPicker.SelectedEmoji.Text;
                ret.Command10 = this.EmojiPicker.SelectedEmoji.Name;
            }
            if (opt.AssociatedTask.TaskClass.Equals("emojiwechat") && this.EmojiPickerWeChat.Visibility == Visibility.Visible)
            {
                ret.Command = this.EmojiPickerWeChat.SelectedEmoji.Text;
                ret.Command10 = this.EmojiPickerWeChat.SelectedEmoji.Title;
            }

            Task task = new Task();
            task.TaskId = opt.AssociatedTask.TaskId;
            task.TaskClass = opt.AssociatedTask.TaskClass;
            task.TaskHandler = opt.AssociatedTask.TaskHandler;
            task.TaskParameters = ret;

            SetControlTask(opt, task);
        }

        /// <summary>
        /// Double-clicking an emoji closes the control through the same fade-out as the close
        /// button. The pick itself was already saved by the selection handler.
        /// </summary>
        private void EmojiPicker_DoubleCkickOnSelectedItem(object sender, RoutedEventArgs e)
        {
            this.Kill();
        }

        #endregion handler

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Kill();
        }

        /// <summary>
        /// The emoji search box needs plain typing, so window navigation is detached while it has
        /// focus.
        /// </summary>
        private void EmojiPicker_SearchBoxFocused(object sender, RoutedEventArgs e)
        {
            this._parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single copy attached when the search box
        /// loses focus.
        /// </summary>
        private void EmojiPicker_SearchBoxLostFocus(object sender, RoutedEventArgs e)
        {
            this._parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            this._parentView.CoreWindow.Actual.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
        }
        #endregion Event Handler Methods
    }
}
