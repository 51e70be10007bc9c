using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using FenleRix.Util;
using MgrToUiMessages = FenleRix.Util.MgrToUiMessages;
using FenleRix.Models;
using FenleRix.Models.Device;
using FenleRix.Models.Assignments;
using FenleRix.Models.Common.Description;
using FenleRix.Models.Device.Features;
using Microsoft.Win32;
using LanbeTro;
using LanbeTro.Models;
using LanbeTro.Helpers;
using GarlanixEmoji;
using GarlanixEmoji.AppSpecific;
using Newtonsoft.Json;
using FenleRix.Controls.EmojiPicker;

namespace FenleRix.Controls
{
    /// <summary>
    /// Interaction logic for PluginKeyHandlerOptionsControl.xaml
    /// </summary>
    public partial class PluginKeyHandlerOptionsControl : UserControl, INotifyPropertyChanged, ITaskHostInfoUpdate
    {
        private IDeviceUI _parentView;
        private FrameworkElement _source;
        private bool _isCleaningUp = false;

        private Feature _curFeature;
        private ControlId _curControl;
        private HandlerOption _lastSelOpt;
        private bool _isProgramLaunch;
        private bool _isWinPressed;
        private bool _isActivelyListening;
        private bool _isShowingCustomize;
        private string _lastConfigurableValue;
        private bool _isBeingKilled;
        private DispatcherTimer _configurableTimer;
        private string _profileGuid;
        private FenleRix.Models.Device.Device _model;
        private EventHandler _dpiMasterChanged, _dpiVal1Changed, _tiltLeftChanged, _tiltRightChanged;

        private ushort _controlFeatureId = 0x1B04;
        private Collection<HandlerOption> _extraOptions = new Collection<HandlerOption>();
        private List<int> _customTaskList = new List<int>();
        private List<int> _taskExcludeList = new List<int>();
        private bool _isInitializing = true;
        private bool _isFakeControl = true;
        private string _lastActionGroup = string.Empty;
        private List<int> _featureList = new List<int>();
        private int _sliderInitCount = 2; // For whatever reason the sliders want to send 2 val events
        private List<int> _panTaskList = new List<int> { 0x020002, 0x010087 };

        private int _miscCategorySupported = 0x6B01D;

        #region Attached Properties

        public static readonly DependencyProperty PositionStrategyProperty =
            DependencyProperty.RegisterAttached("PositionStrategy", typeof(PositioningStrategy), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(PositioningStrategy.RightTopInner));
        public static void SetPositionStrategy(DependencyObject obj, PositioningStrategy value) { obj.SetValue(PositionStrategyProperty, value); }
        public static PositioningStrategy GetPositionStrategy(DependencyObject obj) { return (PositioningStrategy)obj.GetValue(PositionStrategyProperty); }

        public static readonly DependencyProperty PositionDistanceProperty =
            DependencyProperty.RegisterAttached("PositionDistance", typeof(Thickness), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(new Thickness(20, -68, 0, 0)));
        public static void SetPositionDistance(DependencyObject obj, Thickness value) { obj.SetValue(PositionDistanceProperty, value); }
        public static Thickness GetPositionDistance(DependencyObject obj) { return (Thickness)obj.GetValue(PositionDistanceProperty); }

        public static readonly DependencyProperty CustomTaskListProperty =
            DependencyProperty.RegisterAttached("CustomTaskList", typeof(string), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(null));
        public static void SetCustomTaskList(DependencyObject obj, string value) { obj.SetValue(CustomTaskListProperty, value); }
        public static string GetCustomTaskList(DependencyObject obj) { return (string)obj.GetValue(CustomTaskListProperty); }

        public static readonly DependencyProperty TaskExclusionListProperty =
            DependencyProperty.RegisterAttached("TaskExclusionList", typeof(string), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(null));
        public static void SetTaskExclusionList(DependencyObject obj, string value) { obj.SetValue(TaskExclusionListProperty, value); }
        public static string GetTaskExclusionList(DependencyObject obj) { return (string)obj.GetValue(TaskExclusionListProperty); }

        public static readonly DependencyProperty MouseImageBrushProperty =
            DependencyProperty.RegisterAttached("MouseImageBrush", typeof(Brush), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(null));
        public static void SetMouseImageBrush(DependencyObject obj, Brush value) { obj.SetValue(MouseImageBrushProperty, value); }
        public static Brush GetMouseImageBrush(DependencyObject obj) { return (Brush)obj.GetValue(MouseImageBrushProperty); }

        public static readonly DependencyProperty ClickPlacementProperty =
            DependencyProperty.RegisterAttached("ClickPlacement", typeof(Thickness), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(default(Thickness)));
        public static void SetClickPlacement(DependencyObject obj, Thickness value) { obj.SetValue(ClickPlacementProperty, value); }
        public static Thickness GetClickPlacement(DependencyObject obj) { return (Thickness)obj.GetValue(ClickPlacementProperty); }

        #endregion

        #region Control Properties

        public static readonly DependencyProperty HandlerOptionsProperty =
            DependencyProperty.Register("HandlerOptions", typeof(ObservableCollection<HandlerOption>), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(null));
        public ObservableCollection<HandlerOption> HandlerOptions
        {
            get { return (ObservableCollection<HandlerOption>)GetValue(HandlerOptionsProperty); }
            set { SetValue(HandlerOptionsProperty, value); }
        }

        public static readonly DependencyProperty HandlerOptionsViewProperty =
            DependencyProperty.Register("HandlerOptionsView", typeof(CollectionViewSource), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(null));
        public CollectionViewSource HandlerOptionsView
        {
            get { return (CollectionViewSource)GetValue(HandlerOptionsViewProperty); }
            set { SetValue(HandlerOptionsViewProperty, value); }
        }

        public static readonly DependencyProperty HostInfoProperty =
            DependencyProperty.Register("HostInfo", typeof(ObservableCollection<HostInfoModel>), typeof(PluginKeyHandlerOptionsControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnHostInfoChanged)));
        public ObservableCollection<HostInfoModel> HostInfo
        {
            get { return (ObservableCollection<HostInfoModel>)GetValue(HostInfoProperty); }
            set { SetValue(HostInfoProperty, value); }
        }
        private static void OnHostInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PluginKeyHandlerOptionsControl ctrl = d as PluginKeyHandlerOptionsControl;
            ObservableCollection<HostInfoModel> hostInfo = e.NewValue as ObservableCollection<HostInfoModel>;
            if (null == ctrl || null == hostInfo)
            {
                return;
            }

            ctrl.HostSwitchNotAvail.Visibility = hostInfo.Count < 1 ? Visibility.Visible : Visibility.Collapsed;
            ctrl.HostSwitchAvailPanel.Visibility = hostInfo.Count < 1 ? Visibility.Collapsed : Visibility.Visible;
        }

        public static readonly DependencyProperty IsApplyTaskButtonVisibleProperty =
            DependencyProperty.Register("IsApplyTaskButtonVisible", typeof(bool), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(false));
        public bool IsApplyTaskButtonVisible
        {
            get { return (bool)GetValue(IsApplyTaskButtonVisibleProperty); }
            set { SetValue(IsApplyTaskButtonVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsApplyTaskButtonActiveProperty =
            DependencyProperty.Register("IsApplyTaskButtonActive", typeof(bool), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(false));
        public bool IsApplyTaskButtonActive
        {
            get { return (bool)GetValue(IsApplyTaskButtonActiveProperty); }
            set { SetValue(IsApplyTaskButtonActiveProperty, value); }
        }

        public static readonly DependencyProperty IsKeystrokeBoxFocusedProperty =
            DependencyProperty.Register("IsKeystrokeBoxFocused", typeof(bool), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(false));
        public bool IsKeystrokeBoxFocused
        {
            get { return (bool)GetValue(IsKeystrokeBoxFocusedProperty); }
            set { SetValue(IsKeystrokeBoxFocusedProperty, value); }
        }

        public static readonly DependencyProperty DpiMinProperty =
            DependencyProperty.Register("DpiMin", typeof(int), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(1));
        public int DpiMin
        {
            get { return (int)GetValue(DpiMinProperty); }
            set { SetValue(DpiMinProperty, value); }
        }

        public static readonly DependencyProperty DpiMaxProperty =
            DependencyProperty.Register("DpiMax", typeof(int), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(11));
        public int DpiMax
        {
            get { return (int)GetValue(DpiMaxProperty); }
            set { SetValue(DpiMaxProperty, value); }
        }

        public static readonly DependencyProperty DpiIntProperty =
            DependencyProperty.Register("DpiInt", typeof(int), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(1));
        public int DpiInt
        {
            get { return (int)GetValue(DpiIntProperty); }
            set { SetValue(DpiIntProperty, value); }
        }

        public static readonly DependencyProperty DpiValMasterProperty =
            DependencyProperty.Register("DpiValMaster", typeof(uint), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata((uint)6));
        public uint DpiValMaster
        {
            get { return (uint)GetValue(DpiValMasterProperty); }
            set { SetValue(DpiValMasterProperty, value); }
        }

        public static readonly DependencyProperty DpiVal1Property =
            DependencyProperty.Register("DpiVal1", typeof(uint), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata((uint)6));
        public uint DpiVal1
        {
            get { return (uint)GetValue(DpiVal1Property); }
            set { SetValue(DpiVal1Property, value); }
        }

        public static readonly DependencyProperty TiltLeftMinProperty =
            DependencyProperty.Register("TiltLeftMin", typeof(int), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(1));
        public int TiltLeftMin
        {
            get { return (int)GetValue(TiltLeftMinProperty); }
            set { SetValue(TiltLeftMinProperty, value); }
        }

        public static readonly DependencyProperty TiltLeftMaxProperty =
            DependencyProperty.Register("TiltLeftMax", typeof(int), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(11));
        public int TiltLeftMax
        {
            get { return (int)GetValue(TiltLeftMaxProperty); }
            set { SetValue(TiltLeftMaxProperty, value); }
        }

        public static readonly DependencyProperty TiltLeftIntProperty =
            DependencyProperty.Register("TiltLeftInt", typeof(int), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(1));
        public int TiltLeftInt
        {
            get { return (int)GetValue(TiltLeftIntProperty); }
            set { SetValue(TiltLeftIntProperty, value); }
        }

        public static readonly DependencyProperty TiltLeftValProperty =
            DependencyProperty.Register("TiltLeftVal", typeof(int), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(6));
        public int TiltLeftVal
        {
            get { return (int)GetValue(TiltLeftValProperty); }
            set { SetValue(TiltLeftValProperty, value); }
        }

        public static readonly DependencyProperty TiltRightMinProperty =
            DependencyProperty.Register("TiltRightMin", typeof(int), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(1));
        public int TiltRightMin
        {
            get { return (int)GetValue(TiltRightMinProperty); }
            set { SetValue(TiltRightMinProperty, value); }
        }

        public static readonly DependencyProperty TiltRightMaxProperty =
            DependencyProperty.Register("TiltRightMax", typeof(int), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(11));
        public int TiltRightMax
        {
            get { return (int)GetValue(TiltRightMaxProperty); }
            set { SetValue(TiltRightMaxProperty, value); }
        }

        public static readonly DependencyProperty TiltRightIntProperty =
            DependencyProperty.Register("TiltRightInt", typeof(int), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(1));
        public int TiltRightInt
        {
            get { return (int)GetValue(TiltRightIntProperty); }
            set { SetValue(TiltRightIntProperty, value); }
        }

        public static readonly DependencyProperty TiltRightValProperty =
            DependencyProperty.Register("TiltRightVal", typeof(int), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(6));
        public int TiltRightVal
        {
            get { return (int)GetValue(TiltRightValProperty); }
            set { SetValue(TiltRightValProperty, value); }
        }

        public bool IsError { get; set; }

        public static readonly DependencyProperty TargetMarginVertProperty = DependencyProperty
            .Register("TargetMarginVert", typeof(Thickness), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(new Thickness(0)));
        public Thickness TargetMarginVert
        {
            get { return (Thickness)GetValue(TargetMarginVertProperty); }
            set { SetValue(TargetMarginVertProperty, value); }
        }

        public static readonly DependencyProperty TargetMarginProperty = DependencyProperty
            .Register("TargetMargin", typeof(Thickness), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(new Thickness(0)));
        public Thickness TargetMargin
        {
            get { return (Thickness)GetValue(TargetMarginProperty); }
            set { SetValue(TargetMarginProperty, value); }
        }
        public static readonly DependencyProperty OutlineBrushProperty = DependencyProperty
            .Register("OutlineBrush", typeof(Brush), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(null));
        public Brush OutlineBrush
        {
            get { return (Brush)GetValue(OutlineBrushProperty); }
            set { SetValue(OutlineBrushProperty, value); }
        }

        public static readonly DependencyProperty ClickMarginProperty = DependencyProperty.Register("ClickMargin", typeof(Thickness), typeof(PluginKeyHandlerOptionsControl), new PropertyMetadata(default(Thickness)));
        public Thickness ClickMargin
        {
            get { return (Thickness)GetValue(ClickMarginProperty); }
            set { SetValue(ClickMarginProperty, value); }
        }
        #endregion

        #region Animation Properties
        private double _targetWidth;
        private Thickness _targetMargin;
        bool _isMarginAnimating;
        private Storyboard _marginStoryboard;

        private double _extraHeight;
        private double _keyHeight;
        private double _fileHeight;
        private double _folderHeight;
        private double _webHeight;
        private double _hostHeight;
        private double _dpiHeight;
        private double _tiltLeftHeight;
        private double _tiltRightHeight;
        private double _advClickHeight;
        private double _modKeysHeight;
        private double _emojiHeight;
        private double _targetHeight;
        private Storyboard _heightStoryboard;
        private bool _isHeightAnimating;
        #endregion

        public PluginKeyHandlerOptionsControl()
        {
            this.DataContext = this;
            InitializeComponent();

            this.RemoveHandler(Control.LoadedEvent, new RoutedEventHandler(PluginKeyHandlerOptionsControl_Loaded));
            this.AddHandler(Control.LoadedEvent, new RoutedEventHandler(PluginKeyHandlerOptionsControl_Loaded));

            HandlerOptions = new ObservableCollection<HandlerOption>();
            HandlerOptionsView = new CollectionViewSource();
            HandlerOptionsView.Source = HandlerOptions;
            HandlerOptionsView.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
        }

        public PluginKeyHandlerOptionsControl(IDeviceUI parentView, FrameworkElement source, ushort controlFeatureId, ushort gestureFeatureId, bool isFnGesture, string guid) : this()
        {
            _parentView = parentView;
            _source = source;
            _controlFeatureId = controlFeatureId;
            _profileGuid = guid;

            if (String.IsNullOrEmpty(guid))
            {
                _model = _parentView.DeviceModel.Device;
            }
            else
            {
                if (_parentView.DeviceModel.AppProfileDict.ContainsKey(guid))
                {
                    _model = _parentView.DeviceModel.AppProfileDict[guid];
                }
            }

            if (null == _model)
            {
                this.IsError = true;
                return;
            }

            if (_parentView.DeviceModel.AppProfileDict.Count > 0)
            {
                if (_parentView.DeviceModel.AppProfileDict.Any(app => app.Value != null) &&
                    _parentView.Actual.IsAppProfilesEnabled &&
                    string.IsNullOrEmpty(guid))
                {
                    this.IsApplyTaskButtonVisible = true;
                }
            }

            string tString = GetCustomTaskList(_source);
            if (!String.IsNullOrEmpty(tString))
            {
                string[] tAry = tString.Split(',');
                foreach (string s in tAry)
                {
                    _customTaskList.Add(s.TryParseGenericStringToInt32());
                }
            }

            tString = GetTaskExclusionList(_source);
            if (!String.IsNullOrEmpty(tString))
            {
                string[] tAry = tString.Split(',');
                foreach (string s in tAry)
                {
                    _taskExcludeList.Add(s.TryParseGenericStringToInt32());
                }
            }

            this.IsError = !SetupTasks();

            if (_featureList.Contains(0x1814))
            {
                PostToMgr.SendGetHostSwitchInfo(_parentView.DeviceId);
            }

            if ((_featureList.Contains(0x2201) ||
                _featureList.Contains(0x2205)))
            {
                DependencyPropertyDescriptor dpDescriptor = DependencyPropertyDescriptor
                    .FromProperty(PluginKeyHandlerOptionsControl.DpiValMasterProperty, typeof(PluginKeyHandlerOptionsControl));
                if (null != dpDescriptor)
                {
                    _dpiMasterChanged = (object b, EventArgs c) =>
                    {
                        ResetChangeTimer(0);
                    };
                    dpDescriptor.AddValueChanged(this, _dpiMasterChanged);
                }

                dpDescriptor = DependencyPropertyDescriptor
                    .FromProperty(PluginKeyHandlerOptionsControl.DpiVal1Property, typeof(PluginKeyHandlerOptionsControl));
                if (null != dpDescriptor)
                {
                    _dpiVal1Changed = (object b, EventArgs c) =>
                    {
                        ResetChangeTimer(1);
                    };
                    dpDescriptor.AddValueChanged(this, _dpiVal1Changed);
                }
            }

            DependencyPropertyDescriptor dpDescriptor2 = DependencyPropertyDescriptor
                .FromProperty(PluginKeyHandlerOptionsControl.TiltLeftValProperty, typeof(PluginKeyHandlerOptionsControl));
            if (null != dpDescriptor2)
            {
                _tiltLeftChanged = (object b, EventArgs c) =>
                {
                    ResetTiltSpeedTimer(true);
                };
                dpDescriptor2.AddValueChanged(this, _tiltLeftChanged);
            }

            dpDescriptor2 = DependencyPropertyDescriptor
                .FromProperty(PluginKeyHandlerOptionsControl.TiltRightValProperty, typeof(PluginKeyHandlerOptionsControl));
            if (null != dpDescriptor2)
            {
                _tiltRightChanged = (object b, EventArgs c) =>
                {
                    ResetTiltSpeedTimer(false);
                };
                dpDescriptor2.AddValueChanged(this, _tiltRightChanged);
            }

            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));

            if (_curControl != null)
                EmojiPicker.ControlID = EmojiPickerWeChat.ControlID = _curControl.IdAsHexString;
        }

        private void PluginKeyHandlerOptionsControl_Loaded(object sender, RoutedEventArgs e)
        {
            double _maxHeight = 0;

            this.UpdateLayout();

            _keyHeight = KeystrokeArea.ActualHeight;
            if (_keyHeight > _maxHeight)
            {
                _maxHeight = _keyHeight;
            }
            KeystrokeArea.Hide();

            _emojiHeight = EmojiArea.ActualHeight;
            if (_emojiHeight > _maxHeight)
            {
                _maxHeight = _emojiHeight;
            }
            EmojiArea.Hide();

            EmojiWeChatArea.Hide();

            _folderHeight = FolderLaunchArea.ActualHeight;
            if (_folderHeight > _maxHeight)
            {
                _maxHeight = _folderHeight;
            }
            FolderLaunchArea.Hide();

            _fileHeight = FileLaunchArea.ActualHeight;
            if (_fileHeight > _maxHeight)
            {
                _maxHeight = _fileHeight;
            }
            FileLaunchArea.Hide();

            _webHeight = WebLaunchArea.ActualHeight;
            if (_webHeight > _maxHeight)
            {
                _maxHeight = _webHeight;
            }
            WebLaunchArea.Hide();

            _hostHeight = HostSwitchArea.ActualHeight;
            if (_hostHeight > _maxHeight)
            {
                _maxHeight = _hostHeight;
            }
            HostSwitchArea.Hide();

            _tiltLeftHeight = TiltLeftScrollSpeedArea.ActualHeight;
            if (_tiltLeftHeight > _maxHeight)
            {
                _maxHeight = _tiltLeftHeight;
            }
            TiltLeftScrollSpeedArea.Hide();

            _tiltRightHeight = TiltRightScrollSpeedArea.ActualHeight;
            if (_tiltRightHeight > _maxHeight)
            {
                _maxHeight = _tiltRightHeight;
            }
            TiltRightScrollSpeedArea.Hide();

            _advClickHeight = AdvancedClickArea.ActualHeight;
            if (_advClickHeight > _maxHeight)
            {
                _maxHeight = _advClickHeight;
            }
            AdvancedClickArea.Hide();

            _modKeysHeight = ModifierKeysArea.ActualHeight;
            if (_modKeysHeight > _maxHeight)
            {
                _maxHeight = _modKeysHeight;
            }
            ModifierKeysArea.Hide();

            if (HandlerOptionsList.DesiredSize.Height > _maxHeight)
            {
                _maxHeight = HandlerOptionsList.DesiredSize.Height;
            }
            _extraHeight = ActualHeight - _maxHeight;
            HandlerOptionsList.Height = HandlerOptionsList.DesiredSize.Height + 1; // 1px is reserved for divider straddle

            UpdateConfigurableAreas(true, "");

            Brush mouseBrush = GetMouseImageBrush(_source);
            OutlineBrush = mouseBrush != null ? mouseBrush : this.TryFindResource("GenericMouseOutlineBrush") as Brush;
            Thickness clickPlace = GetClickPlacement(_source);
            ClickMargin = clickPlace.IsUnset() ? new Thickness(0, 50, 60, 0) : clickPlace;

            ScrollViewer sv = ScrollHelper.GetScrollViewer(HandlerOptionsList) as ScrollViewer;
            int selIdx = HandlerOptions.IndexOf((HandlerOption)HandlerOptionsList.SelectedItem);
            if (!LessMoreButton.IsEnabled && null != sv && selIdx > 6)
            {
                sv.ScrollToVerticalOffset(selIdx - 6);
            }

            Storyboard fadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            if (fadeInStoryboard != null)
            {
                fadeInStoryboard.Begin();
            }
            else
            {
                this.Opacity = 1;
                this.Visibility = Visibility.Visible;
            }
        }

        private bool SetupTasks()
        {
            double osVer = OsVersionHelper.getDoubleOsVersion();
            _featureList = new List<int>();
            _curFeature = null;
            foreach (Feature f in _model.Features)
            {
                _featureList.Add(f.FeatureId);
                if (f.FeatureId == _controlFeatureId)
                {
                    _curFeature = f;
                }

                // The current DPI is read as KeyHandlerOptionsControl reads it: "cur" as an
                // attribute of 0x2201's parameters or as a 0x2205 parameter. "Apply to all
                // profiles" hands it on.
                if (0x2201 == f.FeatureId || 0x2205 == f.FeatureId)
                {
                    foreach (Parameter p in f.Parameters)
                    {
                        int iCur;
                        if (0x2205 == f.FeatureId && p.Name == "cur" && Int32.TryParse(p.Value, out iCur)) { _curDpi = (uint)iCur; }
                        int? attributeCur = 0x2201 == f.FeatureId ? Models.Types.OptionalInt32.GetValue(p.OptionalAttributes, "cur") : null;
                        if (attributeCur != null) { _curDpi = (uint)attributeCur; }
                    }
                }
            }

            if (null == _curFeature)
            {
                return false;
            }

            _curControl = _curFeature.GetControlById(_source.Tag.ToString());
            if (null == _curControl)
            {
                return false;
            }

            // Exclude the do-nothing task initially; it is added at the end
            List<int> idList = new List<int> { 82 };
            HashSet<int> duplicatesSet = new HashSet<int> { 82 };
            HandlerOption selOpt = null;
            foreach (int i in _taskExcludeList)
            {
                idList.Add(i);
            }

            // Scan the default task list categories for any custom recommended tasks
            int defTaskId = -1;
            Tasklist custTaskList = null;
            foreach (Tasklist tl in _parentView.CoreWindow.CoreModel.Defaults.Tasklists)
            {
                if (tl.TaskName.Equals(_curControl.TaskIdList, StringComparison.InvariantCultureIgnoreCase))
                {
                    custTaskList = tl;
                    break;
                }
            }

            if (null == custTaskList)
            {
                return false;
            }

            bool doGenericRecommended = true;

            PluginDevice pd = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginDeviceByGuid(_parentView.DeviceId, _profileGuid);
            PluginControlId factoryTaskList = null;

            if (pd != null && pd.Defaults.ControlIds != null && 
                _parentView.CoreWindow.Actual.PluginManifestScanner.IsPluginSupportedApplicationForDevice(_parentView.DeviceId, _profileGuid))
            {
                factoryTaskList = pd.Defaults.ControlIds.FirstOrDefault(x => _curControl.Id == NumberHelper.ConvertHexStringToUint(x.IdAsString));

                if (factoryTaskList != null)
                {
                    if (factoryTaskList.TaskCategories.FirstOrDefault(tc => tc.CategoryId == "recommended") != null)
                    {
                        doGenericRecommended = false;
                    }
                }
            }

            if (doGenericRecommended)
            {
                foreach (Feature f in _parentView.DeviceModel.DefaultDevice.Features)
                {
                    if (f.FeatureId == _controlFeatureId)
                    {
                        foreach (ControlId cid in f.ControlIds)
                        {
                            if (cid.Id == _curControl.Id)
                            {
                                defTaskId = cid.Task.TaskId;
                            }
                        }
                    }
                }

                // Add the default recommended (if available)
                if (defTaskId > -1)
                {
                    foreach (Task t in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                    {
                        if (t.TaskId == defTaskId)
                        {
                            HandlerOption ho = new HandlerOption(t.TaskId == _curControl.Task.TaskId ? _curControl.Task : t, _parentView.CoreWindow.CoreModel.Descriptions, false, GetLocalisedCategory("recommended"));
                            HandlerOptions.Add(ho);
                            if (t.TaskId == _curControl.Task.TaskId)
                            {
                                selOpt = ho;
                            }
                            idList.Add(t.TaskId);
                            duplicatesSet.Add(t.TaskId);
                            if (t.Duplicate.HasValue)
                            {
                                duplicatesSet.Add(t.Duplicate.Value);
                            }
                            break;
                        }
                    }
                }

                selOpt = AddRecommendedTasksToList(osVer, idList, duplicatesSet, selOpt, custTaskList);
            }

            // Add plugin tasks
            if (factoryTaskList != null)
            {
                foreach (TaskCategory taskCategory in factoryTaskList.TaskCategories)
                {
                    foreach (string eventTask in taskCategory.Tasks)
                    {
                        PluginTask pluginTask = pd.Tools.PluginTasks.FirstOrDefault(t => t.Name == eventTask);

                        if (pluginTask != null)
                        {
                            Task task = _parentView.CoreWindow.Actual.PluginManifestScanner.GetTaskFromCoreDefaults(_parentView.CoreWindow.CoreModel.Defaults.Tasks, pluginTask);

                            if (task != null)
                            {
                                task = Task.ConvertFromPluginTask(task, pluginTask);

                                if (null != task)
                                {
                                    if (task.MinimumOSVersion.HasValue && osVer < task.MinimumOSVersion.Value) {
                                        continue;
                                    }

                                    if (task.MaximumOSVersion.HasValue && osVer > task.MaximumOSVersion.Value) {
                                        continue;
                                    }
                                }

                                HandlerOption option = new HandlerOption(task, _parentView.CoreWindow.Actual.PluginManifestScanner, _profileGuid, false, GetLocalisedCategory(taskCategory.CategoryId));
                                if (taskCategory.CategoryId == "recommended")
                                {
                                    HandlerOptions.Add(option);
                                }
                                else
                                {
                                    _extraOptions.Add(option);
                                }
                                
                                if ((task.TaskId == _curControl.Task.TaskId && _curControl.Task.Name == null)
                                    || (task.TaskId == _curControl.Task.TaskId && _curControl.Task.Name != null && task.Name.Equals(_curControl.Task.Name, StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    option.AssociatedTask.TaskParameters = _curControl.Task.TaskParameters.Copy();
                                    selOpt = option;
                                }

                                idList.Add(task.TaskId);
                                duplicatesSet.Add(task.TaskId);
                                if (task.Duplicate.HasValue)
                                {
                                    duplicatesSet.Add(task.Duplicate.Value);
                                }
                            }
                        }
                    }
                }
            }

            // Set the hidden or visual state of the expander based on the presence of custom tasks
            if (null == selOpt || !HandlerOptions.Contains(selOpt))
            {
                LessMoreButton.IsEnabled = false;
                LessMoreButton.IsChecked = false;
                ScrollViewer.SetVerticalScrollBarVisibility(HandlerOptionsList, ScrollBarVisibility.Auto);
                foreach (HandlerOption option in _extraOptions)
                {
                    HandlerOptions.Add(option);
                }
            }
            else
            {
                LessMoreButton.IsEnabled = true;
                LessMoreButton.IsChecked = true;
                ScrollViewer.SetVerticalScrollBarVisibility(HandlerOptionsList, ScrollBarVisibility.Hidden);
            }

            // Add the emoji options
            foreach (CategoryList cl in _parentView.CoreWindow.CoreModel.Defaults.CategoryLists)
            {
                if (cl.Name == "keyboard_emoji_officium")
                {
                    foreach (Category cat in cl.Categories)
                    {
                        foreach (Task catTask in cat.Tasks)
                        {
                            foreach (Task t in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                            {
                                if (t.TaskId == catTask.TaskId && !duplicatesSet.Contains(catTask.TaskId))
                                {
                                    if (t.Duplicate.HasValue)
                                    {
                                        if (duplicatesSet.Contains(t.Duplicate.Value))
                                        {
                                            continue;
                                        }
                                    }

                                    if (!idList.Contains(catTask.TaskId))
                                    {
                                        if (t.Duplicate.HasValue)
                                        {
                                            if (idList.Contains(t.Duplicate.Value))
                                            {
                                                continue;
                                            }
                                        }

                                        if (t.MinimumOSVersion.HasValue && osVer < t.MinimumOSVersion.Value)
                                        {
                                            continue;
                                        }

                                        if (t.MaximumOSVersion.HasValue && osVer > t.MaximumOSVersion.Value)
                                        {
                                            continue;
                                        }

                                        if (t.Feature.HasValue && !_featureList.Contains(t.Feature.Value))
                                        {
                                            continue;
                                        }

                                        if (t.DeviceType.HasValue && _parentView.DeviceType != t.DeviceType.GetValueOrDefault())
                                        {
                                            continue;
                                        }

                                        if (t.RawXY.HasValue && (0 != t.RawXY.GetValueOrDefault() && (!_curControl.RawXY.HasValue || ((int)_curControl.RawXY.GetValueOrDefault() != 1))))
                                        {
                                            continue;
                                        }

                                        Task task = t.TaskId == _curControl.Task.TaskId ? _curControl.Task : t;
                                        if (null == selOpt && task.TaskId == 0x022222)
                                        {
                                            if (_curControl.Task.TaskId == 0xD9 || _curControl.Task.TaskId == 0xDA || _curControl.Task.TaskId == 0xDB || _curControl.Task.TaskId == 0xDC)
                                            {
                                                // Reassign current emoji
                                                task.TaskParameters = _curControl.Task.TaskParameters;
                                            }
                                        }

                                        HandlerOption o = new HandlerOption(task, GetTaskName(task), true, GetLocalisedCategory(cat.CategoryId));
                                        if (t.TaskId == _curControl.Task.TaskId || (t.Duplicate == _curControl.Task.TaskId || t.TaskId == _curControl.Task.Duplicate))
                                        {
                                            selOpt = o;
                                        }
                                        else if (null == selOpt && task.TaskId == 0x022222)
                                        {
                                            if (_curControl.Task.TaskId == 0xD9 || _curControl.Task.TaskId == 0xDA || _curControl.Task.TaskId == 0xDB || _curControl.Task.TaskId == 0xDC)
                                            {
                                                // Prime the pump with the base emoji;
                                                selOpt = o;
                                            }
                                        }
                                        idList.Add(catTask.TaskId);
                                        duplicatesSet.Add(catTask.TaskId);
                                        if (t.Duplicate.HasValue)
                                        {
                                            duplicatesSet.Add(t.Duplicate.Value);
                                        }

                                        if (_miscCategorySupported != _parentView.DeviceId && cat.CategoryId == "misc")
                                        {
                                            break;
                                        }

                                        if (LessMoreButton.IsEnabled)
                                        {
                                            _extraOptions.Add(o);
                                        }
                                        else
                                        {
                                            HandlerOptions.Add(o);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    break;
                }
            }

            // Add relevant remappable ids
            foreach (RemappableId rid in _curControl.RemappableIdList)
            {
                foreach (Task t in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                {
                    if (t.TaskId == rid.TaskId && !duplicatesSet.Contains(t.TaskId))
                    {
                        if (t.Duplicate != null)
                        {
                            if (duplicatesSet.Contains((int)t.Duplicate))
                            {
                                continue;
                            }
                        }

                        if (!idList.Contains(rid.TaskId))
                        {
                            if (t.Duplicate != null)
                            {
                                if (idList.Contains((int)t.Duplicate))
                                {
                                    continue;
                                }
                            }

                            if (t.MinimumOSVersion.HasValue && osVer < t.MinimumOSVersion.Value)
                            {
                                continue;
                            }

                            if (t.MaximumOSVersion.HasValue && osVer > t.MaximumOSVersion.Value)
                            {
                                continue;
                            }

                            if (t.Feature.HasValue && !_featureList.Contains(t.Feature.Value))
                            {
                                continue;
                            }

                            if (t.DeviceType.HasValue && _parentView.DeviceType != t.DeviceType.GetValueOrDefault())
                            {
                                continue;
                            }

                            Task task = t.TaskId == _curControl.Task.TaskId ? _curControl.Task : t;
                            HandlerOption o = new HandlerOption(task, GetTaskName(task), true, GetLocalisedTaskCategory(task));
                            if (t.TaskId == _curControl.Task.TaskId)
                            {
                                selOpt = o;
                            }
                            idList.Add(rid.TaskId);
                            duplicatesSet.Add(rid.TaskId);
                            if (t.Duplicate.HasValue)
                            {
                                duplicatesSet.Add(t.Duplicate.Value);
                            }

                            if (LessMoreButton.IsEnabled)
                            {
                                _extraOptions.Add(o);
                            }
                            else
                            {
                                HandlerOptions.Add(o);
                            }
                            break;
                        }
                    }
                }
            }

            // Add Do nothing at the end
            foreach (Task t in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
            {
                if (t.TaskId == 82)
                {
                    Task task = t.TaskId == _curControl.Task.TaskId ? _curControl.Task : t;
                    HandlerOption o = new HandlerOption(task, GetTaskName(task), true, GetLocalisedTaskCategory(task));
                    if (t.TaskId == _curControl.Task.TaskId)
                    {
                        selOpt = o;
                    }
                    if (LessMoreButton.IsEnabled)
                    {
                        _extraOptions.Add(o);
                    }
                    else
                    {
                        HandlerOptions.Add(o);
                    }
                    break;
                }
            }

            if (HandlerOptions.Count < 1)
            {
                return false;
            }

            if (null != selOpt)
            {
                if (ConfigurableOptions.None != selOpt.ConfigurableOption)
                {
                    selOpt.IsConfigurableOptionSet = true;
                }
            }
            _lastSelOpt = null == selOpt ? HandlerOptions[0] : selOpt;
            HandlerOptionsList.SelectedItem = _lastSelOpt;

            return true;
        }

        private HandlerOption AddRecommendedTasksToList(double osVer, List<int> idList, HashSet<int> duplicatesSet, HandlerOption selOpt, Tasklist tl)
        {
            if (null != _customTaskList && _customTaskList.Count > 0)
            {
                foreach (int i in _customTaskList)
                {
                    foreach (Task t in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                    {
                        if (t.TaskId == i && !idList.Contains(i))
                        {
                            if (t.Duplicate.HasValue)
                            {
                                if (idList.Contains(t.Duplicate.Value))
                                {
                                    continue;
                                }
                            }

                            if (!duplicatesSet.Contains(t.TaskId))
                            {
                                if (t.Duplicate.HasValue)
                                {
                                    if (duplicatesSet.Contains(t.Duplicate.Value))
                                    {
                                        continue;
                                    }
                                }

                                if (t.MinimumOSVersion.HasValue && osVer < t.MinimumOSVersion.Value)
                                {
                                    continue;
                                }

                                if (t.MaximumOSVersion.HasValue && osVer > t.MaximumOSVersion.Value)
                                {
                                    continue;
                                }

                                if (t.Feature.HasValue && !_featureList.Contains(t.Feature.Value))
                                {
                                    continue;
                                }

                                if (t.DeviceType.HasValue && _parentView.DeviceType != t.DeviceType.GetValueOrDefault())
                                {
                                    continue;
                                }

                                if (t.RawXY.HasValue && (0 != t.RawXY.GetValueOrDefault() && (!_curControl.RawXY.HasValue || ((int)_curControl.RawXY.GetValueOrDefault() != 1))))
                                {
                                    continue;
                                }

                                HandlerOption o = new HandlerOption(t.TaskId == _curControl.Task.TaskId ? _curControl.Task : t, _parentView.CoreWindow.CoreModel.Descriptions, false, GetLocalisedCategory("recommended"));
                                HandlerOptions.Add(o);
                                if (t.TaskId == _curControl.Task.TaskId)
                                {
                                    selOpt = o;
                                }
                                idList.Add(i);
                                duplicatesSet.Add(i);
                                if (t.Duplicate.HasValue)
                                {
                                    duplicatesSet.Add(t.Duplicate.Value);
                                }
                                break;
                            }

                        }
                    }
                }
            }
            else
            {
                foreach (Task catTask in tl.Tasks)
                {
                    foreach (Task t in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                    {
                        if (t.TaskId == catTask.TaskId && !idList.Contains(catTask.TaskId))
                        {
                            if (t.Duplicate.HasValue)
                            {
                                if (idList.Contains(t.Duplicate.Value))
                                {
                                    continue;
                                }
                            }

                            if (!duplicatesSet.Contains(t.TaskId))
                            {
                                if (t.Duplicate.HasValue)
                                {
                                    if (duplicatesSet.Contains(t.Duplicate.Value))
                                    {
                                        continue;
                                    }
                                }

                                if (t.MinimumOSVersion.HasValue && osVer < t.MinimumOSVersion.Value)
                                {
                                    continue;
                                }

                                if (t.MaximumOSVersion.HasValue && osVer > t.MaximumOSVersion.Value)
                                {
                                    continue;
                                }

                                if (t.Feature.HasValue && !_featureList.Contains(t.Feature.Value))
                                {
                                    continue;
                                }

                                if (t.DeviceType.HasValue && _parentView.DeviceType != t.DeviceType.GetValueOrDefault())
                                {
                                    continue;
                                }

                                if (t.RawXY.HasValue && (0 != t.RawXY.GetValueOrDefault() && (!_curControl.RawXY.HasValue || ((int)_curControl.RawXY.GetValueOrDefault() != 1))))
                                {
                                    continue;
                                }

                                HandlerOption o = new HandlerOption(t.TaskId == _curControl.Task.TaskId ? _curControl.Task : t, _parentView.CoreWindow.CoreModel.Descriptions, false, GetLocalisedCategory("recommended"));
                                HandlerOptions.Add(o);
                                if (t.TaskId == _curControl.Task.TaskId)
                                {
                                    selOpt = o;
                                }
                                idList.Add(catTask.TaskId);
                                duplicatesSet.Add(catTask.TaskId);
                                if (t.Duplicate.HasValue)
                                {
                                    duplicatesSet.Add(t.Duplicate.Value);
                                }
                                break;
                            }

                        }
                    }
                }
            }
            return selOpt;
        }

        private string GetTaskName(Task useTask)
        {
            // Ensure that there's a valid name string
            foreach (TaskDescription td in _parentView.CoreWindow.CoreModel.Descriptions.TaskDescriptions)
            {
                if (td.TaskId == useTask.TaskId)
                {
                    return td.Description;
                }
            }

            string s = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginTranslationString(_profileGuid, useTask.Name, true);
            if (!string.IsNullOrEmpty(s))
            {
                return s;
            }

            return string.Format("(Missing Description {0})", useTask.TaskIdAsHexString);
        }

        private string GetLocalisedTaskCategory(Task useTask)
        {
            if (_parentView.CoreWindow.CoreModel.Defaults.CategoryLists != null && _parentView.CoreWindow.CoreModel.Defaults.CategoryLists.Count > 0)
            {
                foreach (Category c1 in _parentView.CoreWindow.CoreModel.Defaults.CategoryLists[0].Categories)
                {
                    if (c1.Tasks.Any(t => t.TaskId == useTask.TaskId))
                    {
                        return GetLocalisedCategory(c1.CategoryId);
                    }
                }
            }

            return "Missing category";
        }

        private string GetLocalisedCategory(string groupName)
        {
            if (!string.IsNullOrWhiteSpace(groupName))
            {
                foreach (CategoryDescription cd in _parentView.CoreWindow.CoreModel.Descriptions.CategoriDescriptions)
                {
                    if (cd.Id == groupName)
                    {
                        return cd.Description;
                    }
                }
            }

            return groupName;
        }

        private void UpdateConfigurableAreas(bool initialPositioning, string actionDisplayName = "")
        {
            HandlerOption selOpt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (null == selOpt)
            {
                HandlerOptionsList.SelectedItem = _lastSelOpt;
                selOpt = _lastSelOpt;
            }

            if (null == selOpt)
            {
                return;
            }

            _targetWidth = 390;
            Storyboard st;
            ConflictTasks conflictingTask = ConflictTasks.None;
            string storyboardName = initialPositioning ? "ImmediateToThinStoryboard" : "TransitionToThinStoryboard";

            KeystrokeArea.FadeOut();
            FolderLaunchArea.FadeOut();
            FileLaunchArea.FadeOut();
            WebLaunchArea.FadeOut();
            TiltLeftScrollSpeedArea.FadeOut();
            TiltRightScrollSpeedArea.FadeOut();
            HostSwitchArea.FadeOut();
            AdvancedClickArea.FadeOut();
            ModifierKeysArea.FadeOut();
            EmojiArea.FadeOut();
            EmojiWeChatArea.FadeOut();

            _isProgramLaunch = false;
            switch (selOpt.ConfigurableOption)
            {
                case ConfigurableOptions.Emoji:
                    conflictingTask = ConflictTasks.None;
                    _targetWidth = 630;
                    storyboardName = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                    if (initialPositioning)
                    {
                        EmojiArea.Show();
                    }
                    else
                    {
                        EmojiArea.FadeIn();
                    }

                    if (initialPositioning && (bool)LessMoreButton.IsChecked)
                    {
                        HandlerOptionsList.Height = _emojiHeight;
                    }
                    if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                    {
                        SetControlTask(selOpt, selOpt.AssociatedTask);
                    }
                    try
                    {
                        EmojiData.Emoji em = EmojiData.Lookup[selOpt.AssociatedTask.TaskParameters.Command];
                        if (null != em)
                        {
                            EmojiPicker.SelectedEmoji = em;
                        }
                    }
                    catch (Exception ex)
                    {
                        GarlanixTracer.TraceError(String.Format("PluginKeyHandlerOptionsControl.UpdateConfigurableAreas() - EmojiData.Lookup[selOpt.AssociatedTask.TaskParameters.Command]: {0}", ex.Message));
                    }

                    break;
                case ConfigurableOptions.EmojiWeChat:
                    conflictingTask = ConflictTasks.None;
                    _targetWidth = 630;
                    storyboardName = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                    if (initialPositioning)
                    {
                        EmojiWeChatArea.Show();
                    }
                    else
                    {
                        EmojiWeChatArea.FadeIn();
                    }

                    if (initialPositioning && (bool)LessMoreButton.IsChecked)
                    {
                        HandlerOptionsList.Height = _emojiHeight;
                    }
                    if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                    {
                        SetControlTask(selOpt, selOpt.AssociatedTask);
                    }
                    try
                    {
                        WeChatEmojiData em = WeChatEmoji.Lookup(selOpt.AssociatedTask.TaskParameters.Command);
                        if (null != em)
                        {
                            EmojiPickerWeChat.SelectedEmoji = em;
                        }
                    }
                    catch (Exception ex)
                    {
                        GarlanixTracer.TraceError(String.Format("PluginKeyHandlerOptionsControl.UpdateConfigurableAreas() - WeChatEmojiArea: {0}", ex.Message));
                    }
                    break;
                case ConfigurableOptions.KeySelect:
                    _targetWidth = 630;
                    storyboardName = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                    if (initialPositioning)
                    {
                        KeystrokeArea.Show();
                    }
                    else
                    {
                        KeystrokeArea.FadeIn();
                    }

                    if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                    {
                        SetControlTask(selOpt, selOpt.AssociatedTask);
                    }
                    TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
                    KeystrokeTextbox.TextBoxText = (string)converter.Convert(selOpt.AssociatedTask.TaskParameters, typeof(string), selOpt.AssociatedTask.TaskParameters.VirtualKey, null);
                    break;
                case ConfigurableOptions.FolderLaunch:
                    _targetWidth = 630;
                    storyboardName = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                    if (initialPositioning)
                    {
                        FolderLaunchArea.Show();
                    }
                    else
                    {
                        FolderLaunchArea.FadeIn();
                    }

                    if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                    {
                        UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.Executable);
                    }
                    FolderNameTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.Executable;
                    break;
                case ConfigurableOptions.FileLaunch:
                    _targetWidth = 630;
                    storyboardName = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                    if ((selOpt.AssociatedTask.TaskParameters.OpenFile.HasValue && selOpt.AssociatedTask.TaskParameters.OpenFile.Value)) {
                        if (initialPositioning)
                        {
                            FileLaunchArea.Show();
                        }
                        else
                        {
                            FileLaunchArea.FadeIn();
                        }

                        if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                        {
                            UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.Executable);
                        }
                        FileNameTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.Executable;
                    } else if ((selOpt.AssociatedTask.TaskParameters.OpenFolder.HasValue && selOpt.AssociatedTask.TaskParameters.OpenFolder.Value)) {
                        if (initialPositioning)
                        {
                            FolderLaunchArea.Show();
                        }
                        else
                        {
                            FolderLaunchArea.FadeIn();
                        }

                        if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                        {
                            UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.Executable);
                        }
                        FolderNameTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.Executable;
                    } else {
                        if (initialPositioning)
                        {
                            FileLaunchArea.Show();
                        }
                        else
                        {
                            FileLaunchArea.FadeIn();
                        }

                        if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                        {
                            UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.Executable);
                        }
                        FileNameTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.Executable;
                        _isProgramLaunch = true;
                    }
                    break;
                case ConfigurableOptions.WebLaunch:
                    _targetWidth = 630;
                    storyboardName = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                    if (initialPositioning)
                    {
                        WebLaunchArea.Show();
                    }
                    else
                    {
                        WebLaunchArea.FadeIn();
                    }

                    if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                    {
                        UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.WebUrl);
                    }
                    WebAddressTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.WebUrl;
                    break;
                case ConfigurableOptions.TiltLeftSpeed:
                    _targetWidth = 630;
                    storyboardName = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                    if (initialPositioning)
                    {
                        TiltLeftScrollSpeedArea.Show();
                    }
                    else
                    {
                        TiltLeftScrollSpeedArea.FadeIn();
                    }

                    if (initialPositioning && (bool)LessMoreButton.IsChecked)
                    {
                        HandlerOptionsList.Height = _tiltLeftHeight;
                    }

                    TiltLeftMin = (int)selOpt.AssociatedTask.TaskParameters.HorScrollMin.Value;
                    TiltLeftMax = (int)selOpt.AssociatedTask.TaskParameters.HorScrollMax.Value;
                    TiltLeftInt = (int)selOpt.AssociatedTask.TaskParameters.HorScrollInt.Value;
                    TiltLeftVal = (int)selOpt.AssociatedTask.TaskParameters.HorScrollVal.Value;
                    if (!initialPositioning)
                    {
                        SetControlTask(selOpt, selOpt.AssociatedTask);
                    }
                    break;
                case ConfigurableOptions.TiltRightSpeed:
                    _targetWidth = 630;
                    storyboardName = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                    if (initialPositioning)
                    {
                        TiltRightScrollSpeedArea.Show();
                    }
                    else
                    {
                        TiltRightScrollSpeedArea.FadeIn();
                    }

                    if (initialPositioning && (bool)LessMoreButton.IsChecked)
                    {
                        HandlerOptionsList.Height = _tiltRightHeight;
                    }

                    TiltRightMin = (int)selOpt.AssociatedTask.TaskParameters.HorScrollMin.Value;
                    TiltRightMax = (int)selOpt.AssociatedTask.TaskParameters.HorScrollMax.Value;
                    TiltRightInt = (int)selOpt.AssociatedTask.TaskParameters.HorScrollInt.Value;
                    TiltRightVal = (int)selOpt.AssociatedTask.TaskParameters.HorScrollVal.Value;
                    if (!initialPositioning)
                    {
                        SetControlTask(selOpt, selOpt.AssociatedTask);
                    }
                    break;
                case ConfigurableOptions.EasySwitch:
                    _targetWidth = 630;
                    storyboardName = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                    if (initialPositioning)
                    {
                        HostSwitchArea.Show();
                    }
                    else
                    {
                        HostSwitchArea.FadeIn();
                    }

                    if (initialPositioning && (bool)LessMoreButton.IsChecked)
                    {
                        HandlerOptionsList.Height = _hostHeight;
                    }

                    if (!initialPositioning)
                    {
                        SetControlTask(selOpt, selOpt.AssociatedTask);
                    }
                    break;
                case ConfigurableOptions.AdvancedClick:
                    _targetWidth = 630;
                    storyboardName = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                    if (initialPositioning)
                    {
                        AdvancedClickArea.Show();
                    }
                    else
                    {
                        AdvancedClickArea.FadeIn();
                    }

                    if (initialPositioning && (bool)LessMoreButton.IsChecked)
                    {
                        HandlerOptionsList.Height = _advClickHeight;
                    }

                    if (!initialPositioning)
                    {
                        UpdateModifierTask(selOpt);
                    }

                    // Init the AdvClickArea regardless if this is the first use
                    if (selOpt.AssociatedTask.TaskParameters.VirtualKey.GetValueOrDefault() > 0)
                    {
                        foreach (FrameworkElement fe in AdvClkPanel.Children)
                        {
                            RadioButton rb = fe as RadioButton;
                            if (null != rb)
                            {
                                int tagVal = 0;
                                int.TryParse(fe.Tag.ToString(), out tagVal);
                                if (selOpt.AssociatedTask.TaskParameters.VirtualKey.GetValueOrDefault() == tagVal)
                                {
                                    rb.IsChecked = _isAdvClkComboResetting = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (selOpt.AssociatedTask.TaskParameters.AltKey != AdvClkAltCheckbox.IsChecked)
                    {
                        _modKeyResetCount++;
                    }
                    if (AdvClkCtlCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.CtrlKey)
                    {
                        _modKeyResetCount++;
                    }
                    if (selOpt.AssociatedTask.TaskParameters.ShiftKey != AdvClkShfCheckbox.IsChecked)
                    {
                        _modKeyResetCount++;
                    }
                    if (AdvClkWinCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.WinKey)
                    {
                        _modKeyResetCount++;
                    }
                    AdvClkAltCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.AltKey;
                    AdvClkCtlCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.CtrlKey;
                    AdvClkShfCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.ShiftKey;
                    AdvClkWinCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.WinKey;
                    break;
                case ConfigurableOptions.ModifierKeys:
                    conflictingTask = ConflictTasks.ModifiersTask;
                    _targetWidth = 630;
                    storyboardName = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                    if (initialPositioning)
                    {
                        ModifierKeysArea.Show();
                    }
                    else
                    {
                        ModifierKeysArea.FadeIn();
                    }

                    if (initialPositioning && (bool)LessMoreButton.IsChecked)
                    {
                        HandlerOptionsList.Height = _modKeysHeight;
                    }

                    if (!initialPositioning)
                    {
                        UpdateModifierTask(selOpt);
                    }

                    if (selOpt.AssociatedTask.TaskParameters.AltKey != ModKeysAltCheckbox.IsChecked)
                    {
                        _modKeyResetCount++;
                    }
                    if (ModKeysCtlCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.CtrlKey)
                    {
                        _modKeyResetCount++;
                    }
                    if (selOpt.AssociatedTask.TaskParameters.ShiftKey != ModKeysShfCheckbox.IsChecked)
                    {
                        _modKeyResetCount++;
                    }
                    if (ModKeysWinCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.WinKey)
                    {
                        _modKeyResetCount++;
                    }
                    ModKeysAltCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.AltKey;
                    ModKeysCtlCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.CtrlKey;
                    ModKeysShfCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.ShiftKey;
                    ModKeysWinCheckbox.IsChecked = selOpt.AssociatedTask.TaskParameters.WinKey;
                    break;
                case ConfigurableOptions.None:
                    if (!initialPositioning)
                    {
                        SetControlTask(selOpt, selOpt.AssociatedTask);
                    }
                    if (_panTaskList.Contains(selOpt.AssociatedTask.TaskId) || 
                        selOpt.AssociatedTask.TaskParameters.TaskId == "0x3A")
                    {
                        conflictingTask = ConflictTasks.PluginPanTask;
                    }
                    break;
            }

            st = this.TryFindResource(storyboardName) as Storyboard;
            if (st != null)
            {
                st.Begin();
            }

            PositionElement(initialPositioning);
            CalculateHeight(initialPositioning);

            if (_curControl.RawWheel == 1)
            {
                DisplayWarningMessage(initialPositioning, conflictingTask, actionDisplayName);
            }
        }

        private void PositionElement(bool initialPositioning)
        {
            PositioningStrategy pStrat = PositioningStrategy.Unknown;
            pStrat = GetPositionStrategy(_source);
            if (pStrat == PositioningStrategy.Unknown)
            {
                pStrat = (PositioningStrategy)this.GetValue(PositionStrategyProperty);
            }

            Thickness pDist = GetPositionDistance(_source);

            // Quick fix.
            if (ApplyTaskToAllProfilesButton.Visibility == Visibility.Visible)
            {
                CloseButton.Margin = new Thickness(0, 0, 50, 0);
            }
            else
            {
                CloseButton.Margin = new Thickness(0, 0, 10, 0);
            }

            switch (pStrat)
            {
                case PositioningStrategy.RightTopInner:
                default:
                    double availWidthRight = _parentView.Actual.ActualWidth - _source.Margin.Left - _source.ActualWidth - pDist.Left;
                    double availWidthLeft = _source.Margin.Left - pDist.Left;
                    double tabTop = _source.Margin.Top + pDist.Top;

                    if (_targetWidth <= availWidthRight)
                    { // Show to right of disp orb
                        HorizontalAlignment = HorizontalAlignment.Left;
                        _targetMargin = _targetWidth > availWidthRight ? new Thickness(_parentView.Actual.ActualWidth - _targetWidth, tabTop, 0, 0) :
                            new Thickness(_source.Margin.Left + _source.ActualWidth + pDist.Left, tabTop, 0, 0);
                        AnimateMargin(initialPositioning);
                    }
                    else
                    {
                        if (_targetWidth <= availWidthLeft)
                        { // Show to left of disp orb
                            HorizontalAlignment = HorizontalAlignment.Left;
                            _targetMargin = _targetWidth > availWidthLeft ? new Thickness(0, tabTop, 0, 0) : new Thickness((availWidthLeft - _targetWidth), tabTop, 0, 0);
                            AnimateMargin(initialPositioning);
                        }
                        else
                        { // Center the ui on the page
                            HorizontalAlignment = HorizontalAlignment.Center;
                            this.Margin = new Thickness(0, tabTop, 0, 0);
                        }
                    }
                    break;
                case PositioningStrategy.AbsoluteTopRight:
                    HorizontalAlignment = HorizontalAlignment.Right;
                    VerticalAlignment = VerticalAlignment.Top;
                    this.Margin = pDist;
                    break;
                case PositioningStrategy.AbsoluteTopLeft:
                    HorizontalAlignment = HorizontalAlignment.Left;
                    VerticalAlignment = VerticalAlignment.Top;
                    this.Margin = pDist;
                    break;
            }

            TargetMargin = Margin;
            TargetMarginVert = new Thickness(TargetMargin.Left, 16, TargetMargin.Right, 16);

            Visibility = Visibility.Visible;
        }

        private void AnimateMargin(bool initialPositioning)
        {
            if (initialPositioning)
            {
                // Do not animate while we're still populating the screen as a whole so we earn a nice crisp area
                Margin = _targetMargin;
                return;
            }

            if (_isMarginAnimating)
            {
                Thickness t = Margin;
                _marginStoryboard.Stop();
                _marginStoryboard.Remove();
                _marginStoryboard = null;
                Margin = t;
            }

            _isMarginAnimating = true;
            _marginStoryboard = new Storyboard();

            ThicknessAnimation slideAnimation = new ThicknessAnimation(_targetMargin, TimeSpan.FromMilliseconds(250));
            Storyboard.SetTarget(slideAnimation, this);
            Storyboard.SetTargetProperty(slideAnimation, new PropertyPath(MarginProperty));
            _marginStoryboard.Children.Add(slideAnimation);
            _marginStoryboard.Completed += _marginStoryboard_Completed;
            _marginStoryboard.Begin();
        }

        private void _marginStoryboard_Completed(object sender, EventArgs e)
        {
            _isMarginAnimating = false;
            _marginStoryboard.Completed -= _marginStoryboard_Completed;
            _marginStoryboard.Remove();
            _marginStoryboard = null;
            Margin = _targetMargin;
        }

        private void UpdateFileLauncherTask(string tBoxStr)
        {
            if (String.IsNullOrWhiteSpace(tBoxStr))
            {
                return;
            }

            HandlerOption selOpt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (null == selOpt || null == _curControl)
            {
                return;
            }

            TaskParams tParams = new TaskParams();
            if (selOpt.AssociatedTask.TaskClass.Equals("openwebpage")) {
                // Assign properties for web browser
                tParams.WebUrl = tBoxStr;
            } else if (selOpt.AssociatedTask.TaskClass.Equals("folderlauncher") || (selOpt.AssociatedTask.TaskClass.Equals("filelauncher") && selOpt.AssociatedTask.TaskParameters.OpenFolder.HasValue && selOpt.AssociatedTask.TaskParameters.OpenFolder.Value)) {
                // Assign properties for folder viewer
                tParams.FolderName = tParams.Executable = tBoxStr;
            } else {
                // Assign properties for file / program launcher
                tParams.Executable = tBoxStr;
            }
            tParams.Configure = selOpt.AssociatedTask.TaskParameters.Configure;
            tParams.LookUpPath = selOpt.AssociatedTask.TaskParameters.LookUpPath;
            tParams.OpenFile = selOpt.AssociatedTask.TaskParameters.OpenFile;
            tParams.OpenFolder = selOpt.AssociatedTask.TaskParameters.OpenFolder;

            Task t = new Task();
            t.TaskId = selOpt.AssociatedTask.TaskId;
            t.TaskClass = selOpt.AssociatedTask.TaskClass;
            t.TaskHandler = selOpt.AssociatedTask.TaskHandler;
            t.TaskParameters = tParams;

            SetControlTask(selOpt, t);
        }

        private void UpdateModifierTask(HandlerOption opt)
        {
            if (null == opt || null == _parentView)
            {
                return;
            }

            TaskParams tParams = new TaskParams();
            tParams.Configure = opt.AssociatedTask.TaskParameters.Configure;
            if (opt.AssociatedTask.TaskClass.Equals("modkeys"))
            {
                tParams.AltKey = ModKeysAltCheckbox.IsChecked;
                tParams.CtrlKey = ModKeysCtlCheckbox.IsChecked;
                tParams.ShiftKey = ModKeysShfCheckbox.IsChecked;
                tParams.WinKey = ModKeysWinCheckbox.IsChecked;
            }
            else if (opt.AssociatedTask.TaskClass.Equals("advancekey"))
            {
                int virtualKey = 1; // Clicks
                foreach (FrameworkElement fe in AdvClkPanel.Children)
                {
                    RadioButton rb = fe as RadioButton;
                    if (null != rb)
                    {
                        if (rb.IsChecked.HasValue && rb.IsChecked.Value == true)
                        {
                            int.TryParse(fe.Tag.ToString(), out virtualKey);
                            break;
                        }
                    }
                }

                tParams.VirtualKey = virtualKey;
                tParams.AltKey = AdvClkAltCheckbox.IsChecked;
                tParams.CtrlKey = AdvClkCtlCheckbox.IsChecked;
                tParams.ShiftKey = AdvClkShfCheckbox.IsChecked;
                tParams.WinKey = AdvClkWinCheckbox.IsChecked;
            }
            else
            {
                return;
            }

            Task t = new Task();
            t.TaskId = opt.AssociatedTask.TaskId;
            t.TaskClass = opt.AssociatedTask.TaskClass;
            t.TaskHandler = opt.AssociatedTask.TaskHandler;
            t.TaskParameters = tParams;

            SetControlTask(opt, t);
        }

        private void SetControlTask(HandlerOption opt, Task newTask)
        {
            if (null == opt || null == newTask || null == _parentView)
            {
                return;
            }

            opt.AssociatedTask = newTask;
            opt.IsConfigurableOptionSet = true;
            _curControl.Task = newTask;
#if !TESTHARNESS
            GarlanixTracer.TraceInformation(String.Format("SetControlTask() - DevID: {0} - ProfileGUID: {1} - Task: {2}", 
                _parentView.DeviceId, _profileGuid, newTask.TaskIdAsHexString));
            
            DeviceFactory.SerializeDevice(_model, _profileGuid);
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, _controlFeatureId, (ushort)(_curControl != null ? _curControl.Id : 0), _profileGuid);
#endif
            IsApplyTaskButtonActive = true;
        }

        private void BlurElement(FrameworkElement fe)
        {
            FrameworkElement parent = fe.Parent as FrameworkElement;
            while (null != parent && null != parent && !parent.Focusable)
            {
                parent = parent.Parent as FrameworkElement;
            }
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(fe), parent);
        }

        public GalvavoTextBox GetActiveTextBox()
        {
            if (KeystrokeArea.Visibility == Visibility.Visible)
            {
                return null;
            }
            if (FolderLaunchArea.Visibility == Visibility.Visible)
            {
                return FolderNameTextbox;
            }
            if (FileLaunchArea.Visibility == Visibility.Visible)
            {
                return FileNameTextbox;
            }
            if (WebLaunchArea.Visibility == Visibility.Visible)
            {
                return WebAddressTextbox;
            }
            return null;
        }

        public void Save()
        {
            Save(GetActiveTextBox());
        }

        internal void Save(GalvavoTextBox tb)
        {
            if (null == tb)
            {
                tb = GetActiveTextBox();
            }

            if (null == tb)
            {
                return;
            }

            UpdateFileLauncherTask(tb.TextBoxText);
        }

        public void CleanUp()
        {
            if (_isCleaningUp)
            {
                return;
            }
            _isCleaningUp = true;
            if (null != _dpiMasterChanged)
            {
                DependencyPropertyDescriptor.FromProperty(DpiValMasterProperty, typeof(PluginKeyHandlerOptionsControl))?.RemoveValueChanged(this, _dpiMasterChanged);
            }
            if (null != _dpiVal1Changed)
            {
                DependencyPropertyDescriptor.FromProperty(DpiVal1Property, typeof(PluginKeyHandlerOptionsControl))?.RemoveValueChanged(this, _dpiVal1Changed);
            }
            if (null != _tiltLeftChanged)
            {
                DependencyPropertyDescriptor.FromProperty(TiltLeftValProperty, typeof(PluginKeyHandlerOptionsControl))?.RemoveValueChanged(this, _tiltLeftChanged);
            }
            if (null != _tiltRightChanged)
            {
                DependencyPropertyDescriptor.FromProperty(TiltRightValProperty, typeof(PluginKeyHandlerOptionsControl))?.RemoveValueChanged(this, _tiltRightChanged);
            }
            _dpiMasterChanged = _dpiVal1Changed = _tiltLeftChanged = _tiltRightChanged = null;
            _parentView = null;
            _source = null;
            _extraOptions.Clear();
            HandlerOptions.Clear();
            this.DataContext = null;
        }

        public void Kill()
        {
            _isBeingKilled = true;
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();

            if (null != _configurableTimer)
            {
                _configurableTimer.Stop();
                _configurableTimer.Tick -= _configurableTimer_Tick;
                _configurableTimer = null;
            }

            Storyboard fadeOutStoryboard = this.TryFindResource("FadeOutStoryboard") as Storyboard;
            if (fadeOutStoryboard != null)
            {
                fadeOutStoryboard.Begin();
            }
            else
            {
                this.Opacity = 0.0;
                this.Visibility = Visibility.Collapsed;
                FadeOutStoryboard_Completed(null, null);
            }
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            if (_isBeingKilled)
            {
                if (_parentView != null)
                {
                    _parentView.TaskSelectKilled();
                }
                CleanUp();
            }
        }

        private void CalculateHeight(bool initialPositioning)
        {
            if (_isHeightAnimating)
            {
                double t = HandlerOptionsList.Height;
                if (null != _heightStoryboard)
                {
                    _heightStoryboard.Stop();
                    _heightStoryboard.Completed -= HeightStoryboard_Completed;
                    _heightStoryboard.Remove();
                    _heightStoryboard = null;
                }
                HandlerOptionsList.Height = t;
                HandlerOptionsList.BeginAnimation(Control.HeightProperty, null);
            }

            if (LessMoreButton.IsChecked.Value)
            {
                double t = HandlerOptionsList.Height;
                HandlerOptionsList.Height = double.NaN;
                this.UpdateLayout();

                double mh = KeystrokeArea.IsShowing ? _keyHeight
                    : FolderLaunchArea.IsShowing ? _folderHeight
                    : FileLaunchArea.IsShowing ? _fileHeight
                    : WebLaunchArea.IsShowing ? _webHeight
                    : HostSwitchArea.IsShowing ? _hostHeight
                    : TiltLeftScrollSpeedArea.IsShowing ? _tiltLeftHeight
                    : TiltRightScrollSpeedArea.IsShowing ? _tiltRightHeight
                    : AdvancedClickArea.IsShowing ? _advClickHeight
                    : ModifierKeysArea.IsShowing ? _modKeysHeight
                    : EmojiArea.IsShowing ? _emojiHeight
                    : EmojiWeChatArea.IsShowing ? _emojiHeight
                    : 0;

                _targetHeight = mh > HandlerOptionsList.DesiredSize.Height ? mh : HandlerOptionsList.DesiredSize.Height + 1; // 1px is reserved for divider overlap
                HandlerOptionsList.Height = t;
            }
            else
            {
                _targetHeight = HandlerOptionsList.MaxHeight;
            }

            if (initialPositioning)
            {
                // Do not animate while we're still populating the screen as a whole so we earn a nice crisp area
                HandlerOptionsList.Height = _targetHeight;
            }
            else
            {
                AnimateHeight();
            }
        }

        private void AnimateHeight()
        {
            _isHeightAnimating = true;
            _heightStoryboard = new Storyboard();

            DoubleAnimation sizeAnimation = new DoubleAnimation(_targetHeight, TimeSpan.FromMilliseconds(300));
            Storyboard.SetTarget(sizeAnimation, HandlerOptionsList);
            Storyboard.SetTargetProperty(sizeAnimation, new PropertyPath(HeightProperty));
            CubicEase easingFunction = new CubicEase();
            easingFunction.EasingMode = EasingMode.EaseInOut;
            sizeAnimation.EasingFunction = easingFunction;
            _heightStoryboard.Completed += HeightStoryboard_Completed;
            _heightStoryboard.Children.Add(sizeAnimation);
            _heightStoryboard.Begin();
        }

        private void HeightStoryboard_Completed(object sender, EventArgs e)
        {
            _isHeightAnimating = false;
            _heightStoryboard.Stop();
            _heightStoryboard.Completed -= HeightStoryboard_Completed;
            _heightStoryboard.Remove();
            _heightStoryboard = null;
            HandlerOptionsList.Height = _targetHeight;
        }

        #region ITaskHostInfoUpdate
        public void TaskHostInfoUpdate()
        {
            ObservableCollection<HostInfoModel> hostInfo = new ObservableCollection<HostInfoModel>();
            if (null != _parentView.CoreWindow.Actual.HostSwitchDict && _parentView.CoreWindow.Actual.HostSwitchDict.ContainsKey(_parentView.DeviceId))
            {
                MgrToUiMessages.HostInfo hInfo = _parentView.CoreWindow.Actual.HostSwitchDict[_parentView.DeviceId];
                for (ushort i = 0; i < hInfo.number_of_hosts; i++)
                {
                    HostInfoHostTypes cookieVal = (HostInfoHostTypes)(int)hInfo.cookies[i];
                    string hostName = _parentView.Actual.TryFindResource("HostInfo:" + cookieVal.ToString()) as string;
                    if (null == hostName)
                    {
                        hostName = String.Format("{0}", i + 1);
                    }
                    hostInfo.Add(new HostInfoModel(_parentView.CoreWindow.Actual, _parentView.DeviceId, i, hostName, i == hInfo.current_host, i == hInfo.current_host || hInfo.cookies[i] != 0));
                }
            }

            this.HostInfo = hostInfo;
        }
        #endregion

        private void HandlerOptionsExpanderClick(object sender, RoutedEventArgs e)
        {
            if (LessMoreButton.IsChecked.Value)
            {
                foreach (HandlerOption opt in HandlerOptions)
                {
                    if (opt.IsExtra)
                    {
                        _extraOptions.Add(opt);
                    }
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
            CalculateHeight(false);
        }

        private void HandlerOptionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isInitializing || _isCleaningUp)
            {
                _isInitializing = false;
                return;
            }

            KeystrokeTextbox.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();

            if (!_isBeingKilled)
            {
                _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
                _parentView.CoreWindow.Actual.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            }

            HandlerOption option = HandlerOptionsList.SelectedItem as HandlerOption;
            if (null == option)
            {
                return;
            }

            UpdateConfigurableAreas(false, option.DisplayName);
            try
            {
                string myProfileApp = "";
                if (_parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid) != null)
                {
                    myProfileApp = _parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid).Executable.ToLower();
                }
                GarlanixAnalytics.UIToAnalytics.AddEvent("button_remap", _parentView.DeviceId.ToString("x"), _source.Tag.ToString(), "", option.AssociatedTask.TaskIdAsHexString, myProfileApp, new ExtIDDeviceExtraInfo(_parentView.ExtendedId));
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError(string.Format("[Analytics] Error in adding event for button remap. Error:{0}", ex.ToString()));
            }
            LessMoreButton.IsEnabled = !option.IsExtra;
        }

        private void TransitionToCustomStoryboard_Completed(object sender, EventArgs e)
        {
            _isShowingCustomize = true;
        }

        private void TransitionToMainStoryboard_Completed(object sender, EventArgs e)
        {
            _isShowingCustomize = false;
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
        }

        private uint _lastDpiChannel;
        private uint _defDpi;
        private uint _curDpi;
        protected void ResetChangeTimer(uint chan)
        {
            GarlanixTracer.TraceInformation(String.Format("PluginKeyHandlerOptionsControl.ResetChangeTimer() - Start"));
            _lastDpiChannel = chan;
            if (_sliderInitCount > 0)
            {
                _sliderInitCount--;
                return;
            }

            if (null == _timer)
            {
                _timer = new System.Windows.Threading.DispatcherTimer();
                _timer.Tick += new EventHandler(_timer_Tick);
                _timer.Interval = TimeSpan.FromMilliseconds(450);
            }

            if (_timer.IsEnabled)
            {
                _timer.Stop();
                _timer.Start();
            }
            else
            {
                _timer.Start();
            }
        }

        DispatcherTimer _timer;
        private void _timer_Tick(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation(String.Format("Start"));
            _timer.Stop();
            _timer.IsEnabled = false;

            HandlerOption selOpt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (null == selOpt)
            {
                return;
            }

            if ((ConfigurableOptions.DpiShift != selOpt.ConfigurableOption) && (ConfigurableOptions.DpiAdjustment != selOpt.ConfigurableOption))
            {
                return;
            }

            if (_lastDpiChannel > 0)
            {
                selOpt.AssociatedTask.TaskParameters.Dpi1 = DpiVal1;
                selOpt.AssociatedTask.TaskParameters.ControlId = (uint)_curControl.Id;
                SetControlTask(selOpt, selOpt.AssociatedTask);
            }
        }

        bool _isTiltLeftInitialized;
        bool _isTiltRightInitialized;
        protected void ResetTiltSpeedTimer(bool isLeftScroll)
        {
            if (isLeftScroll && !_isTiltLeftInitialized)
            {
                _isTiltLeftInitialized = true;
                return;
            }
            if (!isLeftScroll && !_isTiltRightInitialized)
            {
                _isTiltRightInitialized = true;
                return;
            }

            _isTiltLeftScroll = isLeftScroll;

            if (null == _tiltTimer)
            {
                _tiltTimer = new System.Windows.Threading.DispatcherTimer();
                _tiltTimer.Tick += new EventHandler(_tiltTimer_Tick);
                _tiltTimer.Interval = TimeSpan.FromMilliseconds(450);
            }

            if (_tiltTimer.IsEnabled)
            {
                _tiltTimer.Stop();
                _tiltTimer.Start();
            }
            else
            {
                _tiltTimer.Start();
            }
        }

        DispatcherTimer _tiltTimer;
        bool _isTiltLeftScroll;
        private void _tiltTimer_Tick(object sender, EventArgs e)
        {
            _tiltTimer.Stop();
            _tiltTimer.IsEnabled = false;

            HandlerOption selOpt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (null == selOpt)
            {
                return;
            }

            if (_isTiltLeftScroll && (ConfigurableOptions.TiltLeftSpeed != selOpt.ConfigurableOption))
            {
                return;
            }
            if (!_isTiltLeftScroll && (ConfigurableOptions.TiltRightSpeed != selOpt.ConfigurableOption))
            {
                return;
            }

            selOpt.AssociatedTask.TaskParameters.HorScrollVal = (uint)(_isTiltLeftScroll ? TiltLeftVal : TiltRightVal);
            SetControlTask(selOpt, selOpt.AssociatedTask);
        }

        private void LearnMoreEasySwitchButton_Click(object sender, RoutedEventArgs e)
        {
        }

        bool _isAdvClkComboResetting;
        private void AdvClkCombo_Changed(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (_isAdvClkComboResetting)
            {
                _isAdvClkComboResetting = false;
                return;
            }

            HandlerOption opt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (null == opt)
            {
                return;
            }

            UpdateModifierTask(opt);
        }

        private void AdvClkRadio_Changed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (_isAdvClkComboResetting)
            {
                _isAdvClkComboResetting = false;
                return;
            }

            HandlerOption opt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (null == opt)
            {
                return;
            }

            UpdateModifierTask(opt);
        }

        int _modKeyResetCount;
        private void ModKeyCheckbox_Changed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (_modKeyResetCount > 0)
            {
                _modKeyResetCount--;
                return;
            }

            HandlerOption opt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (null == opt)
            {
                return;
            }

            UpdateModifierTask(opt);
        }

        private void KeyHandlerOptionsControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space || e.Key == Key.Tab)
            {
                return;
            }

            if ((e.Key == Key.Home) || (e.Key == Key.End && !(bool)LessMoreButton.IsChecked))
            {
                HandlerOptionsList.SelectedIndex = e.Key == Key.Home ? 0 : HandlerOptions.Count - 1;
                HandlerOptionsList.ScrollIntoView(HandlerOptionsList.SelectedItem);
                HandlerOptionsList.UpdateLayout();
                ListBoxItem selListItem = (ListBoxItem)HandlerOptionsList.ItemContainerGenerator.ContainerFromItem(HandlerOptionsList.SelectedItem);
                if (null != selListItem)
                {
                    selListItem.Focus();
                }
                e.Handled = true;
                return;
            }

            char charKeyPress = Char.ToLowerInvariant(KeyboardHelper.GetCharFromKey(e.Key));
            if (0 == charKeyPress)
            {
                return;
            }

            int selOptNdx = -1;
            List<HandlerOption> selList = new List<HandlerOption>();
            foreach (HandlerOption ho in HandlerOptions)
            {
                if (LessMoreButton.IsChecked.Value && ho.IsExtra)
                {
                    continue;
                }
                if (Char.ToLowerInvariant(ho.DisplayName[0]) == charKeyPress)
                {
                    if (ho == HandlerOptionsList.SelectedItem)
                    {
                        selOptNdx = selList.Count;
                    }
                    selList.Add(ho);
                }
            }

            if (selList.Count < 1)
            {
                return;
            }

            HandlerOption jumpOpt = e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift)
                ? selOptNdx < 0 ? selList[selList.Count - 1] : (selOptNdx - 1 < 0 ? selList[selList.Count - 1] : selList[selOptNdx - 1])
                : selOptNdx < 0 ? selList[0] : (selOptNdx + 1 >= selList.Count ? selList[0] : selList[selOptNdx + 1]);
            HandlerOptionsList.SelectedItem = jumpOpt;
            HandlerOptionsList.ScrollIntoView(jumpOpt);
            HandlerOptionsList.UpdateLayout();
            ListBoxItem li = (ListBoxItem)HandlerOptionsList.ItemContainerGenerator.ContainerFromItem(HandlerOptionsList.SelectedItem);
            if (null != li)
            {
                li.Focus();
            }
            e.Handled = true;
        }

        private void KeystrokeTextbox_Focused(object sender, RoutedEventArgs e)
        {
            _isActivelyListening = true;

            ((App)Application.Current).KeyHookEnable();

            KeystrokeTextbox.TextBoxText = this.TryFindResource("TaskSelect:KeystrokeWaiting") as string;
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            KeystrokeTextbox.AddHandler(PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            IsKeystrokeBoxFocused = true;
        }

        private void KeystrokeTextbox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        private void KeystrokeTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key k = e.Key;
            if (e.SystemKey == Key.F10)
            {
                k = Key.F10;
            }

            if (new List<Key>(new Key[] { Key.LeftAlt, Key.LeftCtrl, Key.LeftShift, Key.LWin, Key.RightAlt, Key.RightCtrl, Key.RightShift, Key.RWin, Key.System })
                .Contains(k))
            {
                return;
            }

            KeystrokeTextbox.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();
            BlurElement(KeystrokeTextbox);
            IsKeystrokeBoxFocused = false;
            _isActivelyListening = false;
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));

            bool isExtended = new List<Key>(new Key[] { Key.Insert, Key.Delete, Key.Home, Key.End, Key.Prior, Key.Next, Key.Left, Key.Right, Key.Up, Key.Down, Key.NumLock }).Contains(k);
            TaskParams tParams = new TaskParams();
            tParams.VirtualKey = KeyInterop.VirtualKeyFromKey(k);
            tParams.Configure = true;
            tParams.ExtKey = isExtended;
            tParams.ShiftKey = ((Keyboard.Modifiers & ModifierKeys.Shift) > 0) ? true : false;
            tParams.AltKey = ((Keyboard.Modifiers & ModifierKeys.Alt) > 0) ? true : false;
            tParams.CtrlKey = ((Keyboard.Modifiers & ModifierKeys.Control) > 0) ? true : false;
            tParams.WinKey = _isWinPressed;
            TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
            KeystrokeTextbox.TextBoxText = (string)converter.Convert(tParams, typeof(string), this.TryFindResource("TaskSelect:KeystrokeBlank") as string, null);

            HandlerOption selOpt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (null == selOpt || null == _curControl)
            {
                return;
            }

            Task t = new Task();
            t = selOpt.AssociatedTask.Copy();
            t.Name = selOpt.AssociatedTask.Name;
            t.TaskId = selOpt.AssociatedTask.TaskId;
            t.TaskClass = selOpt.AssociatedTask.TaskClass;
            t.TaskHandler = selOpt.AssociatedTask.TaskHandler;
            t.TaskParameters = tParams.Copy();
            SetControlTask(selOpt, t);

            e.Handled = true;
        }

        public void ExternalKeyFeeder(int vkCode, bool shift, bool control, bool alt, bool win, bool ext)
        {
            KeystrokeTextbox.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();
            BlurElement(KeystrokeTextbox);
            _isActivelyListening = false;

            TaskParams tParams = new TaskParams();
            tParams.VirtualKey = vkCode;
            tParams.Configure = true;
            tParams.ExtKey = ext;
            tParams.ShiftKey = shift;
            tParams.AltKey = alt;
            tParams.CtrlKey = control;
            tParams.WinKey = win;
            TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
            KeystrokeTextbox.TextBoxText = (string)converter.Convert(tParams, typeof(string), this.TryFindResource("TaskSelect:KeystrokeBlank") as string, null);

            HandlerOption selOpt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (null == selOpt || null == _curControl)
            {
                return;
            }

            Task t = new Task();
            t.TaskId = selOpt.AssociatedTask.TaskId;
            t.TaskClass = selOpt.AssociatedTask.TaskClass;
            t.TaskHandler = selOpt.AssociatedTask.TaskHandler;
            t.TaskParameters = tParams;
            SetControlTask(selOpt, t);
        }

        private void _configurableTimer_Tick(object sender, EventArgs e)
        {
            GalvavoTextBox tb = GetActiveTextBox();
            if (null == tb)
            {
                return;
            }
            if (tb.TextBoxText != _lastConfigurableValue && !string.IsNullOrWhiteSpace(tb.TextBoxText))
            {
                _lastConfigurableValue = tb.TextBoxText;
                UpdateFileLauncherTask(tb.TextBoxText);
            }
        }

        private void OtherTextbox_Focused(object sender, RoutedEventArgs e)
        {
            GalvavoTextBox tb = sender as GalvavoTextBox;
            if (null == tb)
            {
                return;
            }
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            tb.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));
            tb.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));
            _lastConfigurableValue = tb.TextBoxText;
            if (null == _configurableTimer)
            {
                _configurableTimer = new System.Windows.Threading.DispatcherTimer();
                _configurableTimer.Tick += new EventHandler(_configurableTimer_Tick);
                _configurableTimer.Interval = TimeSpan.FromMilliseconds(500);
            }
            _configurableTimer.Start();
        }

        private void OtherTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            GalvavoTextBox tb = sender as GalvavoTextBox;
            if (null == tb)
            {
                return;
            }
            tb.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));
            if (null != _configurableTimer)
            {
                _configurableTimer.Stop();
                _configurableTimer.Tick -= _configurableTimer_Tick;
                _configurableTimer = null;
            }

            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));

            UpdateFileLauncherTask(tb.TextBoxText);
        }

        private void OtherTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            GalvavoTextBox tb = sender as GalvavoTextBox;
            if (null == tb || Key.Return != e.Key)
            {
                return;
            }
            BlurElement(tb);
        }

        private void FileLaunchDialogButton_Click(object sender, RoutedEventArgs e)
        {
            HandlerOption selOpt = HandlerOptionsList.SelectedItem as HandlerOption;
            if (null == selOpt || null == _curControl)
            {
                return;
            }

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.DereferenceLinks = true;
            fileDialog.CheckFileExists = true;
            fileDialog.CheckPathExists = true;
            fileDialog.Multiselect = false;
            fileDialog.ValidateNames = true;
            if (_isProgramLaunch)
            {
                fileDialog.Filter = "Executable Files (*.exe, *.bat, etc)|*.exe;*.bat;*.cmd|All Files (*.*)|*.*";
            }
            if (true == fileDialog.ShowDialog(_parentView.CoreWindow as Window))
            {
                FileNameTextbox.TextBoxText = fileDialog.FileName;
                UpdateFileLauncherTask(FileNameTextbox.TextBoxText);
                BlurElement(sender as FrameworkElement);
            }
        }

        private void FolderLaunchDialogButton_Click(object sender, RoutedEventArgs e)
        {
            BrowseForFolder browseFolder = new BrowseForFolder();
            string tabFolder = browseFolder.SelectFolder("Choose a folder:", "", ((MainWindow)Application.Current.MainWindow).WindowHandle);
            if (browseFolder.Result)
            {
                FolderNameTextbox.TextBoxText = string.IsNullOrEmpty(tabFolder) ? string.Empty : tabFolder;
                UpdateFileLauncherTask(FolderNameTextbox.TextBoxText);
                BlurElement(sender as FrameworkElement);
            }
        }

        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, -6 - popupSize.Height), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement1 };
        }

        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, targetSize.Height + 6), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement1 };
        }

        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(-2, targetSize.Height + 2), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement1 };
        }

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Implements the INotifyPropertyChanged interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise the PropertyChanged event;
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        private void ApplyTaskToAllButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyAllButtonParameters parameters = new ApplyAllButtonParameters(_parentView.DeviceId, _controlFeatureId, false, _curControl, _model, _curDpi);
            _parentView.CoreWindow.ShowModal(ModalTypes.ApplyTaskToAllProfiles, _parentView.CoreWindow.Actual.TryFindResource("Modal:ApplyTaskToAllProfiles") as string, parameters, _parentView.CoreWindow.Actual.TryFindResource("Modal:ApplyTaskToAllProfilesTitle") as string);
            Kill();
        }

        private void DisplayWarningMessage(bool initialPositioning, ConflictTasks conflictTask, string actionDisplayName)
        {
            if (!initialPositioning)
            {
                string modalHeader = "";
                string modalWarning = "";

                // Display a modal to notify the users the selected task conflicts with other tasks assigned to the device
                if (conflictTask == ConflictTasks.ModifiersTask
                    || conflictTask == ConflictTasks.PluginPanTask)
                {
                    modalHeader = _parentView.Actual.CoreWindow.Actual.TryFindResource("Modal:TasksConflictWarningTitle") as string;
                    Regex regexActionName = new Regex("==ActionName==");
                    modalWarning = _parentView.Actual.CoreWindow.Actual.TryFindResource("Modal:TasksConflictWarningText") as string;
                    modalWarning = regexActionName.Replace(modalWarning, actionDisplayName);

                    _parentView.Actual.CoreWindow.Actual.ShowModal(ModalTypes.HorizontalScrollWarning, modalWarning, modalHeader);
                }
            }
        }

        private void EmojiPicker_SelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_modKeyResetCount > 0)
            {
                _modKeyResetCount--;
                return;
            }

            HandlerOption option = HandlerOptionsList.SelectedItem as HandlerOption;
            if (null == option)
            {
                return;
            }

            if (null == option || null == _parentView)
            {
                return;
            }

            TaskParams tParams = new TaskParams();
            tParams.Configure = option.AssociatedTask.TaskParameters.Configure;
            if (option.AssociatedTask.TaskClass.Equals("emoji") && EmojiPicker.Visibility == Visibility.Visible)
            {
                tParams.Command = EmojiPicker.SelectedEmoji.Text;
                tParams.Command10 = EmojiPicker.SelectedEmoji.Name;
            }
            if (option.AssociatedTask.TaskClass.Equals("emojiwechat") && EmojiPickerWeChat.Visibility == Visibility.Visible)
            {
                tParams.Command = EmojiPickerWeChat.SelectedEmoji.Text;
                tParams.Command10 = EmojiPickerWeChat.SelectedEmoji.Title;
            }

            Task t = new Task();
            t.TaskId = option.AssociatedTask.TaskId;
            t.TaskClass = option.AssociatedTask.TaskClass;
            t.TaskHandler = option.AssociatedTask.TaskHandler;
            t.TaskParameters = tParams;

            SetControlTask(option, t);
        }

        private void EmojiPicker_DoubleCkickOnSelectedItem(object sender, RoutedEventArgs e)
        {
            Kill();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Kill();
        }

        private void EmojiPicker_SearchBoxFocused(object sender, RoutedEventArgs e)
        {
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
        }

        private void EmojiPicker_SearchBoxLostFocus(object sender, RoutedEventArgs e)
        {
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
        }
    }
}
