using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calbelia;
using FenleRix.Controls.Crown;
using FenleRix.Controls.Flow;
using FenleRix.IPC.Message;
using FenleRix.IPC.Types;
using FenleRix.Models;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using FenleRix.Models.Device.VideoInfo;
using FenleRix.Util;
using LanbeTro;
using LanbeTro.Models;
using DeviceModelData = FenleRix.Models.Device.Device;

namespace FenleRix.Controls
{
    /// <summary>
    /// Base of every device page. A page (FenleRixViews' Device{id}View) builds its XAML and hands
    /// the elements the base drives to the Base* properties; the base does the device work: the
    /// model and its app profiles, the assignment panel of a clicked control, the option list,
    /// the status shown for the device and the Flow state of the device's unit.
    /// </summary>
    public class DeviceBase : UserControl, IDeviceUI, IDeviceHostInfoUpdate
    {
        /// <summary>
        /// Feature of the reprogrammable controls, the gesture feature, the crown feature and the
        /// thumbwheel feature.
        /// </summary>
        protected const ushort FEATURE_CONTROLS = 0x1B04;
        protected const ushort FEATURE_GESTURES = 0x6501;
        protected const ushort FEATURE_CROWN = 0x4600;
        protected const ushort FEATURE_THUMBWHEEL = 0x2150;

        private ICoreUI _coreWindow = null;
        private uint _deviceId = 0;
        private uint _extendedId = 0;
        private DeviceType _deviceType;
        private DeviceViewModel _deviceModel = null;
        private VideoInfo _videoInfo = null;
        private bool _isFullLoadComplete = false;

        // The assignment panel that is open on the page, with its close and key-feed entries.
        private FrameworkElement _activeTaskSelect = null;
        private ToggleButton _taskSelectSource = null;
        private Action _killActiveTask = null;
        private Action<int, bool, bool, bool, bool, bool> _feedActiveTask = null;

        // Labels on the device picture, one per control button.
        private readonly List<KeyFunctionPointerControl> _pointers = new List<KeyFunctionPointerControl>();

        // The profile waiting for the delete modal's answer.
        private AppProfileItem _pendingDeleteProfile = null;

        private Grid _basePresentationGrid = null;
        private Border _baseDeviceTabShade = null;
        private TabControl _baseDeviceTabControl = null;
        private CheckBox _baseGlobalButtonSwapCheckbox = null;

        #region Dependency properties

        public static readonly DependencyProperty DeviceImageProperty =
            DependencyProperty.Register("DeviceImage", typeof(BitmapImage), typeof(DeviceBase), new PropertyMetadata(null));
        public static readonly DependencyProperty DeviceSmallImageProperty =
            DependencyProperty.Register("DeviceSmallImage", typeof(BitmapImage), typeof(DeviceBase), new PropertyMetadata(null));
        public static readonly DependencyProperty DeviceImageBrushProperty =
            DependencyProperty.Register("DeviceImageBrush", typeof(ImageBrush), typeof(DeviceBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ConnectStatusBrushProperty =
            DependencyProperty.Register("ConnectStatusBrush", typeof(Brush), typeof(DeviceBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ConnectStatusTooltipProperty =
            DependencyProperty.Register("ConnectStatusTooltip", typeof(string), typeof(DeviceBase), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty BatteryStatusVisibilityProperty =
            DependencyProperty.Register("BatteryStatusVisibility", typeof(Visibility), typeof(DeviceBase), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty BatteryStatusBrushProperty =
            DependencyProperty.Register("BatteryStatusBrush", typeof(Brush), typeof(DeviceBase), new PropertyMetadata(null));
        public static readonly DependencyProperty BatteryStatusTooltipProperty =
            DependencyProperty.Register("BatteryStatusTooltip", typeof(string), typeof(DeviceBase), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty SelectedAppProfileProperty =
            DependencyProperty.Register("SelectedAppProfile", typeof(AppProfileItem), typeof(DeviceBase), new PropertyMetadata(null));
        public static readonly DependencyProperty IsAppProfilePopupOpenProperty =
            DependencyProperty.Register("IsAppProfilePopupOpen", typeof(bool), typeof(DeviceBase), new PropertyMetadata(false));
        public static readonly DependencyProperty UnitIdProperty =
            DependencyProperty.Register("UnitId", typeof(uint), typeof(DeviceBase), new PropertyMetadata(0u));
        public static readonly DependencyProperty GlobalFlowSettingsProperty =
            DependencyProperty.Register("GlobalFlowSettings", typeof(FlowGlobalSettings), typeof(DeviceBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ShowFnConfigurationProperty =
            DependencyProperty.Register("ShowFnConfiguration", typeof(bool), typeof(DeviceBase), new PropertyMetadata(false));
        public static readonly DependencyProperty UseFnAsStandardFunctionProperty =
            DependencyProperty.Register("UseFnAsStandardFunction", typeof(bool), typeof(DeviceBase), new PropertyMetadata(false));
        public static readonly DependencyProperty IsBacklightingDisabledProperty =
            DependencyProperty.Register("IsBacklightingDisabled", typeof(bool), typeof(DeviceBase), new PropertyMetadata(false));
        public static readonly DependencyProperty IsBatterySavingModeProperty =
            DependencyProperty.Register("IsBatterySavingMode", typeof(bool), typeof(DeviceBase), new PropertyMetadata(false));
        public static readonly DependencyProperty DeviceOnboardingStateProperty =
            DependencyProperty.Register("DeviceOnboardingState", typeof(PluginOnboardingInstallerStates), typeof(DeviceBase), new PropertyMetadata(PluginOnboardingInstallerStates.CLOSED));
        public static readonly DependencyProperty CanAddFlowHostProperty =
            DependencyProperty.Register("CanAddFlowHost", typeof(bool), typeof(DeviceBase), new PropertyMetadata(false));

        #endregion Dependency properties

        #region Constructors

        public DeviceBase()
        {
            AppProfileCollection = new ObservableCollection<AppProfileItem>();
            AvailableApps = new ObservableCollection<ShortcutItem>();
            AdditionalOptions = new ObservableCollection<UserControl>();
            HostInfoCollection = new ObservableCollection<CustomHostInfoObject>();
            FlowOptions = new ObservableCollection<ParamOptionSelect>();
            FnMouseDeviceList = new List<DeviceInfoSimple>();
            BaseDictionaries = new List<ResourceDictionary>();
        }

        public DeviceBase(ICoreUI parent, uint devId, DeviceType devType, uint extId)
            : this()
        {
            GarlanixTracer.TraceInformation($"DeviceBase ctor - Device {devId:x} : {extId}");
            _coreWindow = parent;
            _deviceId = devId;
            _deviceType = devType;
            _extendedId = extId;

            BottomBarCtl = new DeviceBottomBarControl();
            AddYourDevicesBtn = new AddYourDevicesButton(parent, this) { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            HostSearchCtl = new HostSearchControl(parent, this);
            MoreSettingsCtl = new MoreSettingsControl(parent, this);
            MoreSettingsCtl.SetDeviceType(devType);
        }

        #endregion Constructors

        #region Page elements set by the device view

        /// <summary>
        /// Resource dictionaries every device page merges into its own resources.
        /// </summary>
        public List<ResourceDictionary> BaseDictionaries { get; private set; }

        /// <summary>
        /// The page's root grid; the bottom bar (More, Restore, new software), the add/your devices
        /// button and, over them, the More settings and Flow host search layers are placed on it.
        /// </summary>
        public Grid BasePresentationGrid
        {
            get { return _basePresentationGrid; }
            set
            {
                _basePresentationGrid = value;
                if (_basePresentationGrid == null)
                {
                    return;
                }
                foreach (UIElement layer in new UIElement[] { BottomBarCtl, AddYourDevicesBtn, MoreSettingsCtl, HostSearchCtl })
                {
                    if (layer != null && VisualTreeHelper.GetParent(layer) == null)
                    {
                        Grid.SetRowSpan(layer, Math.Max(1, _basePresentationGrid.RowDefinitions.Count));
                        Grid.SetColumnSpan(layer, Math.Max(1, _basePresentationGrid.ColumnDefinitions.Count));
                        _basePresentationGrid.Children.Add(layer);
                    }
                }
            }
        }

        public Image BaseProductImage { get; set; }

        /// <summary>
        /// Shade shown over the page while an assignment panel is open; a click on it closes the
        /// panel.
        /// </summary>
        public Border BaseDeviceTabShade
        {
            get { return _baseDeviceTabShade; }
            set
            {
                if (_baseDeviceTabShade != null)
                {
                    _baseDeviceTabShade.MouseDown -= BaseDeviceTabShade_MouseDown;
                }
                _baseDeviceTabShade = value;
                if (_baseDeviceTabShade != null)
                {
                    _baseDeviceTabShade.Visibility = Visibility.Collapsed;
                    _baseDeviceTabShade.MouseDown += BaseDeviceTabShade_MouseDown;
                }
            }
        }

        public TabControl BaseDeviceTabControl
        {
            get { return _baseDeviceTabControl; }
            set
            {
                if (_baseDeviceTabControl != null)
                {
                    _baseDeviceTabControl.SelectionChanged -= BaseDeviceTabControl_SelectionChanged;
                }
                _baseDeviceTabControl = value;
                if (_baseDeviceTabControl != null)
                {
                    _baseDeviceTabControl.SelectionChanged += BaseDeviceTabControl_SelectionChanged;
                }
            }
        }

        public TabItem BaseFirstTabItem { get; set; }
        public TabItem BaseSecondTabItem { get; set; }

        /// <summary>
        /// Content of the first tab: the device picture's control buttons (NonZoomButtons whose
        /// Tag holds a control id and whose Click is DeviceButton_Click); their labels are
        /// placed here.
        /// </summary>
        public Grid BaseFirstTabContent { get; set; }

        public Grid BaseSecondTabContent { get; set; }

        public CheckBox BaseGlobalButtonSwapCheckbox
        {
            get { return _baseGlobalButtonSwapCheckbox; }
            set
            {
                if (_baseGlobalButtonSwapCheckbox != null)
                {
                    _baseGlobalButtonSwapCheckbox.Click -= BaseGlobalButtonSwapCheckbox_Click;
                }
                _baseGlobalButtonSwapCheckbox = value;
                if (_baseGlobalButtonSwapCheckbox != null)
                {
                    _baseGlobalButtonSwapCheckbox.Click += BaseGlobalButtonSwapCheckbox_Click;
                }
            }
        }

        /// <summary>
        /// True when the tab contents stand outside the TabControl, so the base shows the one of
        /// the selected tab itself.
        /// </summary>
        public bool BaseIsTabContentSeparated { get; set; }

        public DeviceAppProfileControl BaseAppProfStripPanel { get; set; }

        #endregion Page elements set by the device view

        #region IDeviceUI properties

        public uint DeviceId { get { return _deviceId; } }
        public uint ExtendedId { get { return _extendedId; } }
        public DeviceType DeviceType { get { return _deviceType; } }

        /// <summary>
        /// Number of Easy-Switch hosts the manager reported for the device, 0 when unknown.
        /// </summary>
        public uint EasySwitchMaxNumHosts
        {
            get
            {
                if (CoreWindow != null && CoreWindow.Actual.HostSwitchDict != null && CoreWindow.Actual.HostSwitchDict.ContainsKey(DeviceId))
                {
                    return CoreWindow.Actual.HostSwitchDict[DeviceId].number_of_hosts;
                }
                return 0;
            }
        }

        public BitmapImage DeviceImage
        {
            get { return (BitmapImage)GetValue(DeviceImageProperty); }
            private set { SetValue(DeviceImageProperty, value); }
        }

        public ImageBrush DeviceImageBrush
        {
            get { return (ImageBrush)GetValue(DeviceImageBrushProperty); }
            private set { SetValue(DeviceImageBrushProperty, value); }
        }

        public BitmapImage DeviceSmallImage
        {
            get { return (BitmapImage)GetValue(DeviceSmallImageProperty); }
            private set { SetValue(DeviceSmallImageProperty, value); }
        }

        public Point DeviceImagePoint
        {
            get
            {
                if (BaseProductImage == null)
                {
                    return new Point(0.0d, 0.0d);
                }
                return BaseProductImage.TranslatePoint(new Point(0.0d, 0.0d), this);
            }
        }

        public Size DeviceImageSize
        {
            get { return BaseProductImage == null ? Size.Empty : new Size(BaseProductImage.ActualWidth, BaseProductImage.ActualHeight); }
        }

        public double ImageScaleTwo { get; protected set; } = 1.0d;
        public double ImageScaleThree { get; protected set; } = 1.0d;
        public double ImageScaleFour { get; protected set; } = 1.0d;
        public double ImageScaleSeven { get; protected set; } = 1.0d;

        public Brush ConnectStatusBrush
        {
            get { return (Brush)GetValue(ConnectStatusBrushProperty); }
            private set { SetValue(ConnectStatusBrushProperty, value); }
        }

        public string ConnectStatusTooltip
        {
            get { return (string)GetValue(ConnectStatusTooltipProperty); }
            private set { SetValue(ConnectStatusTooltipProperty, value); }
        }

        public Visibility BatteryStatusVisibility
        {
            get { return (Visibility)GetValue(BatteryStatusVisibilityProperty); }
            private set { SetValue(BatteryStatusVisibilityProperty, value); }
        }

        public Brush BatteryStatusBrush
        {
            get { return (Brush)GetValue(BatteryStatusBrushProperty); }
            private set { SetValue(BatteryStatusBrushProperty, value); }
        }

        public string BatteryStatusTooltip
        {
            get { return (string)GetValue(BatteryStatusTooltipProperty); }
            private set { SetValue(BatteryStatusTooltipProperty, value); }
        }

        /// <summary>
        /// The app profiles of the device: the default entry, one entry per application that has
        /// a profile, and the entry that adds an application.
        /// </summary>
        public ObservableCollection<AppProfileItem> AppProfileCollection { get; private set; }

        public DeviceBase Actual { get { return this; } }
        public DeviceViewModel DeviceModel { get { return _deviceModel; } }
        public ICoreUI CoreWindow { get { return _coreWindow; } }
        public bool IsFullLoadComplete { get { return _isFullLoadComplete; } }
        public bool isDeviceImageLoaded { get; set; }

        #endregion IDeviceUI properties

        #region Device page properties

        public HostSearchControl HostSearchCtl { get; private set; }
        public MoreSettingsControl MoreSettingsCtl { get; private set; }
        public DeviceBottomBarControl BottomBarCtl { get; private set; }
        public AddYourDevicesButton AddYourDevicesBtn { get; private set; }

        /// <summary>
        /// Applications that can be given a profile, offered by the add panel of the profile strip.
        /// </summary>
        public ObservableCollection<ShortcutItem> AvailableApps { get; private set; }

        /// <summary>
        /// Option rows of the point-and-scroll list (ParamOptionSelect, ParamOptionSlider,
        /// AttributeOptionSelect) for the selected profile.
        /// </summary>
        public ObservableCollection<UserControl> AdditionalOptions { get; private set; }

        /// <summary>
        /// Flow hosts of the device's unit, from the manager's Flow frame.
        /// </summary>
        public ObservableCollection<CustomHostInfoObject> HostInfoCollection { get; private set; }

        /// <summary>
        /// Option rows of the Flow page (FlowConfigurationControl reads each row's FeatureId and
        /// SelectedOption.Value): linked keyboard 616400, copy and paste 616401, screen corners
        /// 616402, Ctrl key 616403.
        /// </summary>
        public ObservableCollection<ParamOptionSelect> FlowOptions { get; private set; }

        public FlowGlobalSettings GlobalFlowSettings
        {
            get { return (FlowGlobalSettings)GetValue(GlobalFlowSettingsProperty); }
            set { SetValue(GlobalFlowSettingsProperty, value); }
        }

        public uint UnitId
        {
            get { return (uint)GetValue(UnitIdProperty); }
            set { SetValue(UnitIdProperty, value); }
        }

        /// <summary>
        /// Devices the Fn key can be paired with, as last reported by the manager.
        /// </summary>
        public List<DeviceInfoSimple> FnMouseDeviceList { get; private set; }

        public AppProfileItem SelectedAppProfile
        {
            get { return (AppProfileItem)GetValue(SelectedAppProfileProperty); }
            set { SetValue(SelectedAppProfileProperty, value); }
        }

        public bool IsAppProfilePopupOpen
        {
            get { return (bool)GetValue(IsAppProfilePopupOpenProperty); }
            set { SetValue(IsAppProfilePopupOpenProperty, value); }
        }

        /// <summary>
        /// True when the device's app setting "appProfilesEnabled" is "1".
        /// </summary>
        public bool IsAppProfilesEnabled
        {
            get { return GetAppSetting("appProfilesEnabled") == "1"; }
        }

        public bool ShowFnConfiguration
        {
            get { return (bool)GetValue(ShowFnConfigurationProperty); }
            set { SetValue(ShowFnConfigurationProperty, value); }
        }

        public bool UseFnAsStandardFunction
        {
            get { return (bool)GetValue(UseFnAsStandardFunctionProperty); }
            set { SetValue(UseFnAsStandardFunctionProperty, value); }
        }

        public bool IsBacklightingDisabled
        {
            get { return (bool)GetValue(IsBacklightingDisabledProperty); }
            set { SetValue(IsBacklightingDisabledProperty, value); }
        }

        public bool IsBatterySavingMode
        {
            get { return (bool)GetValue(IsBatterySavingModeProperty); }
            set { SetValue(IsBatterySavingModeProperty, value); }
        }

        public PluginOnboardingInstallerStates DeviceOnboardingState
        {
            get { return (PluginOnboardingInstallerStates)GetValue(DeviceOnboardingStateProperty); }
            set { SetValue(DeviceOnboardingStateProperty, value); }
        }

        public VideoInfo VideoInfo { get { return _videoInfo; } }

        #endregion Device page properties

        #region Model

        public virtual void SetDeviceModel(DeviceViewModel model)
        {
            GarlanixTracer.TraceInformation($"DeviceBase.SetDeviceModel() - Device {DeviceId:x}");
            _deviceModel = model;
            if (_deviceModel == null)
            {
                return;
            }
            _isFullLoadComplete = true;

            UpdateAppProfilesCollection();
            UpdateAvailableApps();
            EnableAppProfile();
            LoadAdditionalOptions();
            RefreshPointers();
            UpdateDeviceImage();
            UpdateFlowOptions();
            MoreSettingsCtl.Reset();
        }

        public virtual void SetVideoInfo(VideoInfo vInfo)
        {
            _videoInfo = vInfo;
        }

        /// <summary>
        /// The device data of a profile: the device itself for the default profile (empty guid),
        /// else the app profile's copy; null when the profile is not loaded.
        /// </summary>
        protected DeviceModelData GetProfileModel(string guid)
        {
            if (_deviceModel == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(guid))
            {
                return _deviceModel.Device;
            }
            return _deviceModel.AppProfileDict.ContainsKey(guid) ? _deviceModel.AppProfileDict[guid] : null;
        }

        /// <summary>
        /// Guid of the selected app profile; empty for the default profile.
        /// </summary>
        public string GetProfileGuid()
        {
            AppProfileItem ap = SelectedAppProfile;
            return (ap == null || ap.Type != AppProfileItemType.Custom) ? string.Empty : ap.UniqueId;
        }

        private string GetAppSetting(string name)
        {
            if (_deviceModel == null || _deviceModel.Device == null || _deviceModel.Device.AppSettings == null)
            {
                return null;
            }
            Parameter p = _deviceModel.Device.AppSettings.FirstOrDefault(x => x.Name.Equals(name));
            return p == null ? null : p.Value;
        }

        private void SetAppSetting(string name, string value)
        {
            if (_deviceModel == null || _deviceModel.Device == null)
            {
                return;
            }
            Parameter p = _deviceModel.Device.AppSettings.FirstOrDefault(x => x.Name.Equals(name));
            if (p == null)
            {
                _deviceModel.Device.AppSettings.Add(new Parameter(name, value));
            }
            else
            {
                p.Value = value;
            }
            DeviceFactory.SerializeDevice(_deviceModel.Device);
        }

        /// <summary>
        /// The wheel's fixed mode as set in the selected profile's "mode" parameter of the
        /// gesture feature; 0 when the device has none.
        /// </summary>
        public int GetWheelFixedMode()
        {
            DeviceModelData model = GetProfileModel(GetProfileGuid());
            if (model == null)
            {
                return 0;
            }
            foreach (Feature f in model.Features)
            {
                if (f.Parameters == null)
                {
                    continue;
                }
                Parameter p = f.Parameters.FirstOrDefault(x => x.Name.Equals("mode", StringComparison.InvariantCultureIgnoreCase));
                int mode;
                if (p != null && int.TryParse(p.Value, out mode))
                {
                    return mode;
                }
            }
            return 0;
        }

        #endregion Model

        #region View

        public virtual void AddedToView(bool fromDeviceSelector)
        {
            GarlanixTracer.TraceInformation($"DeviceBase.AddedToView() - Device {DeviceId:x}, from selector {fromDeviceSelector}");
            // The unit of the device that is present now is the one Flow works with.
            if (CoreWindow != null && CoreWindow.Actual.CoreDeviceStatusCollection != null)
            {
                UniqueDeviceStatus uds = CoreWindow.Actual.CoreDeviceStatusCollection.FirstOrDefault(x => x.DeviceId == DeviceId && x.IsAvailable);
                if (uds != null)
                {
                    UnitId = uds.UnitId;
                }
            }
            if (fromDeviceSelector)
            {
                NavigateToTab(0);
            }
            BaseGlobalButtonSwapCheckboxUpdate();
            UpdateDeviceImage();
            // The button measures its two faces once it is on screen.
            AddYourDevicesBtn.SetButtonState(true);
        }

        public void NavigateToTab(int tabIndex)
        {
            if (BaseDeviceTabControl != null && tabIndex >= 0 && tabIndex < BaseDeviceTabControl.Items.Count)
            {
                BaseDeviceTabControl.SelectedIndex = tabIndex;
            }
            ShowSelectedTabContent();
        }

        public virtual void RemovedFromView()
        {
            GarlanixTracer.TraceInformation($"DeviceBase.RemovedFromView() - Device {DeviceId:x}");
            if (_killActiveTask != null)
            {
                _killActiveTask();
            }
            StopVideo();
            IsAppProfilePopupOpen = false;
        }

        public void EnableAreas()
        {
            SetAreasHitTestVisible(true);
        }

        public void DisableAreas()
        {
            SetAreasHitTestVisible(false);
        }

        /// <summary>
        /// Switches the page's elements beneath an overlay; the More settings and host search
        /// layers, which open over them in the same grid, keep their clicks.
        /// </summary>
        private void SetAreasHitTestVisible(bool visible)
        {
            if (BasePresentationGrid == null)
            {
                return;
            }
            foreach (UIElement child in BasePresentationGrid.Children)
            {
                child.IsHitTestVisible = visible || child == MoreSettingsCtl || child == HostSearchCtl;
            }
        }

        public virtual void StopVideo()
        {
        }

        public virtual void UpdateVideoPlayback()
        {
        }

        public virtual void FadeAway()
        {
            if (_killActiveTask != null)
            {
                _killActiveTask();
            }
        }

        private void BaseDeviceTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the tab control's own change; a list inside a tab raises the same event.
            if (e.OriginalSource == BaseDeviceTabControl)
            {
                ShowSelectedTabContent();
            }
        }

        private void ShowSelectedTabContent()
        {
            if (!BaseIsTabContentSeparated || BaseDeviceTabControl == null)
            {
                return;
            }
            // A tab of the TabControl's own (the Flow page) shows neither.
            object selected = BaseDeviceTabControl.SelectedItem;
            if (BaseFirstTabContent != null)
            {
                BaseFirstTabContent.Visibility = (selected == BaseFirstTabItem) ? Visibility.Visible : Visibility.Collapsed;
            }
            if (BaseSecondTabContent != null)
            {
                BaseSecondTabContent.Visibility = (selected == BaseSecondTabItem) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads the product picture the view shows and the picture scales of the device's image
        /// data.
        /// </summary>
        protected void UpdateDeviceImage()
        {
            if (BaseProductImage == null)
            {
                return;
            }
            // A page without a picture of its own shows the image the device file names, from
            // the device's folder.
            if (BaseProductImage.Source == null && _deviceModel != null && _deviceModel.Device != null && !string.IsNullOrEmpty(_deviceModel.Device.DeviceImage))
            {
                string path = string.Format(@"{0}\{1:x}\{2}", SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.ProgramFilesCommon), DeviceId, _deviceModel.Device.DeviceImage);
                if (File.Exists(path))
                {
                    BaseProductImage.Source = new BitmapImage(new Uri(path, UriKind.Absolute));
                }
            }
            BitmapImage img = BaseProductImage.Source as BitmapImage;
            if (img == null)
            {
                return;
            }
            DeviceImage = img;
            DeviceSmallImage = img;
            DeviceImageBrush = new ImageBrush(img);
            isDeviceImageLoaded = true;
        }

        #endregion View

        #region Assignment panels

        /// <summary>
        /// Opens the assignment panel for the clicked control of the device picture, next to it.
        /// The button's Tag holds the padded control id (e.g. "0x0052").
        /// </summary>
        public void DeviceButton_Click(object sender, RoutedEventArgs e)
        {
            NonZoomButton source = sender as NonZoomButton;
            if (source == null || source.Tag == null)
            {
                return;
            }
            // The picture's buttons are toggles: a button stays checked while its panel is open.
            source.IsChecked = (source == _taskSelectSource);
            e.Handled = true;
            string controlId = source.Tag.ToString();
            GarlanixTracer.TraceInformation($"DeviceBase.DeviceButton_Click() - Device {DeviceId:x}, control {controlId}");

            if (_activeTaskSelect != null || _deviceModel == null)
            {
                return;
            }

            string guid = GetProfileGuid();
            DeviceModelData model = GetProfileModel(guid);
            if (model == null)
            {
                return;
            }

            Feature crown = model.Features.FirstOrDefault(x => x.FeatureId == FEATURE_CROWN);
            Feature controls = model.Features.FirstOrDefault(x => x.FeatureId == FEATURE_CONTROLS);
            Feature gestures = model.Features.FirstOrDefault(x => x.FeatureId == FEATURE_GESTURES);
            ControlId control = (controls == null || controls.ControlIds == null) ? null : controls.GetControlById(controlId);

            if (crown != null && crown.EventIds != null && crown.EventIds.Any(x => x.Id.Equals(controlId, StringComparison.InvariantCultureIgnoreCase)))
            {
                CrownHandlerControl panel = new CrownHandlerControl(this, source, guid);
                if (!panel.IsError)
                {
                    ShowTaskSelect(panel, source, panel.Kill, panel.ExternalKeyFeeder);
                }
            }
            else if (control != null && !string.IsNullOrEmpty(control.GestureIdList))
            {
                PluginGestureHandlerControl panel = new PluginGestureHandlerControl(this, source, FEATURE_CONTROLS, FEATURE_GESTURES, false, guid);
                if (!panel.IsError)
                {
                    ShowTaskSelect(panel, source, panel.Kill, panel.ExternalKeyFeeder);
                }
            }
            else if (control != null)
            {
                KeyHandlerOptionsControl panel = new KeyHandlerOptionsControl(this, source, FEATURE_CONTROLS, false, guid);
                if (!panel.IsError)
                {
                    ShowTaskSelect(panel, source, panel.Kill, panel.ExternalKeyFeeder);
                }
            }
            else if (gestures != null && gestures.Gestures != null && gestures.GetGestureById(controlId) != null)
            {
                ThumbwheelHandlerControl panel = new ThumbwheelHandlerControl(this, source, FEATURE_GESTURES, false, guid);
                if (!panel.IsError)
                {
                    ShowTaskSelect(panel, source, panel.Kill, panel.ExternalKeyFeeder);
                }
            }
        }

        /// <summary>
        /// Places an assignment panel on top of the page (over the shade; the panels place
        /// themselves beside their source from its margin in the page) and keeps its close and
        /// key-feed entries until the panel reports TaskSelectKilled.
        /// </summary>
        protected void ShowTaskSelect(FrameworkElement panel, FrameworkElement source, Action kill, Action<int, bool, bool, bool, bool, bool> feeder)
        {
            Panel host = (Panel)BasePresentationGrid ?? (source.Parent as Panel);
            if (host == null)
            {
                return;
            }
            _activeTaskSelect = panel;
            _taskSelectSource = source as ToggleButton;
            if (_taskSelectSource != null)
            {
                _taskSelectSource.IsChecked = true;
            }
            _killActiveTask = kill;
            _feedActiveTask = feeder;
            if (host is Grid)
            {
                Grid.SetRowSpan(panel, Math.Max(1, ((Grid)host).RowDefinitions.Count));
                Grid.SetColumnSpan(panel, Math.Max(1, ((Grid)host).ColumnDefinitions.Count));
            }
            if (BaseDeviceTabShade != null)
            {
                BaseDeviceTabShade.Visibility = Visibility.Visible;
            }
            // Below More settings and host search, which may open over it from the bottom bar.
            int layers = host.Children.IndexOf(MoreSettingsCtl);
            host.Children.Insert(layers < 0 ? host.Children.Count : layers, panel);
        }

        /// <summary>
        /// Called by the open panel once it has closed: the page is free again and the labels
        /// show the new assignments.
        /// </summary>
        public void TaskSelectKilled()
        {
            GarlanixTracer.TraceInformation($"DeviceBase.TaskSelectKilled() - Device {DeviceId:x}");
            if (_activeTaskSelect != null)
            {
                Panel host = _activeTaskSelect.Parent as Panel;
                if (host != null)
                {
                    host.Children.Remove(_activeTaskSelect);
                }
            }
            if (_taskSelectSource != null)
            {
                _taskSelectSource.IsChecked = false;
            }
            _activeTaskSelect = null;
            _taskSelectSource = null;
            _killActiveTask = null;
            _feedActiveTask = null;
            if (BaseDeviceTabShade != null)
            {
                BaseDeviceTabShade.Visibility = Visibility.Collapsed;
            }
            RefreshPointers();
        }

        private void BaseDeviceTabShade_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_killActiveTask != null)
            {
                _killActiveTask();
            }
        }

        public void ExternalKeyFeeder(int vkCode, bool shift, bool control, bool alt, bool win, bool ext)
        {
            if (_feedActiveTask != null)
            {
                _feedActiveTask(vkCode, shift, control, alt, win, ext);
            }
        }

        /// <summary>
        /// Escape closes the open panel; other keys are left to the window.
        /// </summary>
        public KeyEventArgs ExternalKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape && _killActiveTask != null)
            {
                _killActiveTask();
                e.Handled = true;
            }
            return e;
        }

        /// <summary>
        /// Rebuilds the labels of the picture's control buttons for the selected profile.
        /// </summary>
        protected void RefreshPointers()
        {
            foreach (KeyFunctionPointerControl pointer in _pointers)
            {
                Panel host = pointer.Parent as Panel;
                if (host != null)
                {
                    host.Children.Remove(pointer);
                }
                pointer.CleanUp();
            }
            _pointers.Clear();

            if (_deviceModel == null || BaseFirstTabContent == null)
            {
                return;
            }
            string guid = GetProfileGuid();
            foreach (NonZoomButton button in BaseFirstTabContent.Children.OfType<NonZoomButton>().ToList())
            {
                if (button.Tag == null)
                {
                    continue;
                }
                KeyFunctionPointerControl pointer = new KeyFunctionPointerControl(this, button, FEATURE_CONTROLS, guid, false);
                _pointers.Add(pointer);
                BaseFirstTabContent.Children.Add(pointer);
            }
        }

        /// <summary>
        /// The crown panel changed the crown's actions: the labels follow.
        /// </summary>
        public void SetCrownActionButtonsText(Feature crownFeature)
        {
            RefreshPointers();
        }

        public virtual void ShortcutKeyUpdated()
        {
            RefreshPointers();
        }

        #endregion Assignment panels

        #region Options

        /// <summary>
        /// Fills AdditionalOptions for the selected profile: a slider row for each feature whose
        /// parameters hold a "cur"/"min"/"max" range and the thumbwheel's scroll direction row. A
        /// page adds its select rows by overriding.
        /// </summary>
        protected virtual void LoadAdditionalOptions()
        {
            foreach (IGestureOption option in AdditionalOptions.OfType<IGestureOption>())
            {
                option.CleanUp();
            }
            AdditionalOptions.Clear();

            string guid = GetProfileGuid();
            DeviceModelData model = GetProfileModel(guid);
            if (model == null)
            {
                return;
            }
            foreach (Feature f in model.Features)
            {
                if (f.Parameters == null)
                {
                    continue;
                }
                string[] range = { "cur", "min", "max" };
                if (range.All(r => f.Parameters.Any(p => p.Name.Equals(r, StringComparison.InvariantCultureIgnoreCase))))
                {
                    string name = (TryFindResource("Option:" + f.FeatureIdAsHexString) as string) ?? f.FeatureIdAsHexString;
                    AdditionalOptions.Add(new ParamOptionSlider(this, f.FeatureId, name, guid, f.Parameters));
                }
            }
            // The thumbwheel's scroll direction is an attribute of its global configuration.
            Feature wheel = model.Features.FirstOrDefault(x => x.FeatureId == FEATURE_THUMBWHEEL && x.Configuration != null && x.Configuration.Global != null);
            if (wheel != null)
            {
                string name = (TryFindResource("Option:" + wheel.FeatureIdAsHexString) as string) ?? wheel.FeatureIdAsHexString;
                List<string> names = new List<string>() { TryFindResource("Option:Default") as string, TryFindResource("Option:Inverted") as string };
                AdditionalOptions.Add(new AttributeOptionSelect(this, wheel.FeatureId, wheel.Configuration.Global.InvDir, name, guid, names, new List<int>() { 0, 1 }));
            }
        }

        /// <summary>
        /// An option row saved a change: the labels and rows of the profile show it.
        /// </summary>
        public virtual void OptionChanged()
        {
            GarlanixTracer.TraceInformation($"DeviceBase.OptionChanged() - Device {DeviceId:x}");
            RefreshPointers();
        }

        public virtual void RestoreDefaults()
        {
            GarlanixTracer.TraceInformation($"DeviceBase.RestoreDefaults() - Device {DeviceId:x}");
            PostToMgr.SendRestoreDefaults(DeviceId);
            if (_deviceModel != null)
            {
                _deviceModel.ReloadDevice();
                LoadAdditionalOptions();
                RefreshPointers();
            }
        }

        #endregion Options

        #region Modal

        public void ShowModal(ModalTypes type, string message, string title = "")
        {
            CoreWindow.ShowModal(type, message, title);
        }

        /// <summary>
        /// The window hands back the answer of a modal the page opened.
        /// </summary>
        public virtual void ReturnFromModal(ModalTypes type, ButtonTypes button)
        {
            GarlanixTracer.TraceInformation($"DeviceBase.ReturnFromModal() - {type}, {button}");
            switch (type)
            {
                case ModalTypes.RestoreDefaults:
                    if (button == ButtonTypes.Continue) { RestoreDefaults(); }
                    break;
                case ModalTypes.RestoreFlowDefaults:
                    if (button == ButtonTypes.Continue) { RestoreFlowDefaults(); }
                    break;
                case ModalTypes.AppProfileDelete:
                    if (button == ButtonTypes.Continue && _pendingDeleteProfile != null) { DeleteAppProfile(_pendingDeleteProfile); }
                    _pendingDeleteProfile = null;
                    break;
            }
        }

        /// <summary>
        /// The answer Continue of the ApplyTaskToAllProfiles modal: the task of the panel's
        /// control (or the wheel's action) goes to the same control of the default profile and of
        /// every application profile, each is saved and the manager is told; the page then shows
        /// the new assignments.
        /// </summary>
        public void ApplyTaskToAllProfiles(ApplyAllButtonParameters parameters)
        {
            GarlanixTracer.TraceInformation($"DeviceBase.ApplyTaskToAllProfiles() - Device {parameters.DeviceId:x}, feature {parameters.FeatureId:x}");
            if (_deviceModel == null || parameters.DeviceId != DeviceId)
            {
                return;
            }
            Dictionary<string, DeviceModelData> profiles = new Dictionary<string, DeviceModelData>() { { string.Empty, _deviceModel.Device } };
            foreach (KeyValuePair<string, DeviceModelData> ap in _deviceModel.AppProfileDict)
            {
                profiles[ap.Key] = ap.Value;
            }
            foreach (KeyValuePair<string, DeviceModelData> profile in profiles)
            {
                Feature f = (profile.Value == null) ? null : profile.Value.Features.FirstOrDefault(x => x.FeatureId == parameters.FeatureId);
                if (f == null || profile.Value == parameters.DeviceModel)
                {
                    continue;
                }
                ushort controlId = 0;
                if (parameters.ControlId != null)
                {
                    ControlId target = parameters.IsFnGesture ? f.GetFnControlById(parameters.ControlId.IdAsHexString) : f.GetControlById(parameters.ControlId.IdAsHexString);
                    if (target == null || parameters.ControlId.Task == null)
                    {
                        continue;
                    }
                    target.Task = parameters.ControlId.Task.Copy();
                    controlId = (ushort)target.Id;
                }
                else if (parameters.ApplyGestureAction != null && f.Configuration != null)
                {
                    ConfigurationBase target = parameters.IsFnGesture ? f.Configuration.Duolink : f.Configuration.Standard;
                    if (target == null)
                    {
                        continue;
                    }
                    target.ActionGroup = parameters.ApplyGestureAction.Copy();
                }
                else
                {
                    continue;
                }
                DeviceFactory.SerializeDevice(profile.Value, profile.Key);
                PostToMgr.SendFeatureSettingsChange(DeviceId, parameters.FeatureId, controlId, profile.Key);
            }
            RefreshPointers();
        }

        public virtual void ManualUpdateStarted()
        {
            FadeAway();
        }

        #endregion Modal

        #region App profiles

        /// <summary>
        /// Selects a profile (null: the default one); panels and options then edit that
        /// profile's file.
        /// </summary>
        public void SetAppProfile(AppProfileItem ap)
        {
            GarlanixTracer.TraceInformation($"DeviceBase.SetAppProfile() - {(ap == null ? "default" : ap.UniqueId)}");
            SelectedAppProfile = (ap != null && ap.Type == AppProfileItemType.Custom) ? ap : AppProfileCollection.FirstOrDefault(x => x.Type == AppProfileItemType.Default);
            IsAppProfilePopupOpen = false;
            LoadAdditionalOptions();
            RefreshPointers();
        }

        public void SetAppProfileById(string profileId)
        {
            SetAppProfile(AppProfileCollection.FirstOrDefault(x => x.Type == AppProfileItemType.Custom && x.UniqueId == profileId));
        }

        /// <summary>
        /// An item of the profile list was clicked: the add entry opens the add panel, any other
        /// selects its profile.
        /// </summary>
        public void AppProfileItem(AppProfileItem ap)
        {
            if (ap.Type == AppProfileItemType.Add)
            {
                UpdateAvailableApps();
                if (BaseAppProfStripPanel != null) { BaseAppProfStripPanel.ShowAppAddPanel(false); }
                return;
            }
            SetAppProfile(ap);
        }

        public void AppProfilesButton_Clicked()
        {
            if (IsAppProfilePopupOpen)
            {
                IsAppProfilePopupOpen = false;
                return;
            }
            if (!IsAppProfilesEnabled && _deviceModel != null)
            {
                SetAppSetting("appProfilesEnabled", "1");
                PostToMgr.SendAppTableSettingsChange(string.Empty, DeviceId);
            }
            IsAppProfilePopupOpen = true;
            EnableAppProfile();
        }

        public void AppProfilePopupShade_MouseDown()
        {
            IsAppProfilePopupOpen = false;
        }

        /// <summary>
        /// Shows the strip's panel that fits the profile state: the select panel when app
        /// profiles are on, else the panel that offers to turn them on.
        /// </summary>
        public void EnableAppProfile()
        {
            if (BaseAppProfStripPanel == null)
            {
                return;
            }
            // The slide form keeps the strip's height automatic; the instant form would size it
            // from a panel that has not been measured yet while the strip is closed.
            if (IsAppProfilesEnabled)
            {
                BaseAppProfStripPanel.ShowAppSelectPanel(false);
            }
            else
            {
                BaseAppProfStripPanel.ShowAppDisabledPanel(false);
            }
        }

        /// <summary>
        /// Gives an application a profile: an app table entry, a copy of the device file under
        /// the new guid, and the manager is told.
        /// </summary>
        public void AppProfileAdd(ShortcutItem item, bool updateAvailableProfiles = true, bool createItchy = false)
        {
            GarlanixTracer.TraceInformation($"DeviceBase.AppProfileAdd() - {item.FullPath}");
            if (_deviceModel == null || CoreWindow.CoreModel.AppTable == null)
            {
                return;
            }
            string executable = Path.GetFileName(item.FullPath);
            AppTableEntry entry = CoreWindow.CoreModel.AppTable.AppEntries.Find(x => string.Equals(x.Executable, executable, StringComparison.InvariantCultureIgnoreCase));
            if (entry == null)
            {
                entry = new AppTableEntry() { Id = Guid.NewGuid().ToString(), Executable = executable, Name = item.Name, IconPath = item.FullPath };
                CoreWindow.CoreModel.AppTable.AppEntries.Add(entry);
                CoreWindow.CoreModel.SerializeApplicationTable();
            }

            // The model keeps a null entry for an application whose profile file could not be read.
            if (GetProfileModel(entry.Id) == null)
            {
                DeviceModelData profile = DeviceFactory.CreateDevice(DeviceId);
                if (profile == null)
                {
                    return;
                }
                DeviceFactory.SerializeDevice(profile, entry.Id);
                _deviceModel.ReloadAppProfile(entry.Id);
            }
            PostToMgr.SendAppTableSettingsChange(entry.Id, DeviceId);

            UpdateAppProfilesCollection();
            if (updateAvailableProfiles)
            {
                UpdateAvailableApps();
            }
            SetAppProfileById(entry.Id);
        }

        /// <summary>
        /// Asks before deleting an application's profile; the answer comes back through
        /// ReturnFromModal.
        /// </summary>
        public void AppProfileDelete(AppProfileItem ap)
        {
            _pendingDeleteProfile = ap;
            ShowModal(ModalTypes.AppProfileDelete, ap.Name);
        }

        private void DeleteAppProfile(AppProfileItem ap)
        {
            GarlanixTracer.TraceInformation($"DeviceBase.DeleteAppProfile() - {ap.UniqueId}");
            string path = string.Format(@"{0}\{1:x}\Profiles\{2}.xml", SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.CommonApplicationData), DeviceId, ap.UniqueId);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            _deviceModel.AppProfileDict.Remove(ap.UniqueId);
            PostToMgr.SendAppTableSettingsChange(ap.UniqueId, DeviceId);
            if (SelectedAppProfile == ap)
            {
                SetAppProfile(null);
            }
            UpdateAppProfilesCollection();
            UpdateAvailableApps();
        }

        /// <summary>
        /// Rebuilds the profile list: default, one entry per app table application that has a
        /// profile of this device, and the add entry.
        /// </summary>
        public void UpdateAppProfilesCollection()
        {
            string selected = GetProfileGuid();
            AppProfileCollection.Clear();
            AppProfileCollection.Add(new AppProfileItem() { Type = AppProfileItemType.Default, UniqueId = string.Empty, Name = TryFindResource("AppProfile:Default") as string });
            if (_deviceModel != null && CoreWindow.CoreModel.AppTable != null)
            {
                foreach (AppTableEntry entry in CoreWindow.CoreModel.AppTable.AppEntries)
                {
                    if (GetProfileModel(entry.Id) != null)
                    {
                        AppProfileCollection.Add(new AppProfileItem() { Type = AppProfileItemType.Custom, UniqueId = entry.Id, Name = entry.Name });
                    }
                }
            }
            AppProfileCollection.Add(new AppProfileItem() { Type = AppProfileItemType.Add, UniqueId = "addapp", Name = TryFindResource("AppProfile:Add") as string });

            AppProfileItem ap = AppProfileCollection.FirstOrDefault(x => x.Type == AppProfileItemType.Custom && x.UniqueId == selected);
            SelectedAppProfile = ap ?? AppProfileCollection[0];
        }

        /// <summary>
        /// The applications of the window's shortcut list that have no profile of this device.
        /// </summary>
        public void UpdateAvailableApps()
        {
            AvailableApps.Clear();
            if (CoreWindow == null || CoreWindow.Actual.ShortcutCollection == null)
            {
                return;
            }
            foreach (ShortcutItem item in CoreWindow.Actual.ShortcutCollection)
            {
                string executable = Path.GetFileName(item.FullPath);
                bool hasProfile = AppProfileCollection.Any(ap => ap.Type == AppProfileItemType.Custom &&
                    CoreWindow.CoreModel.AppTable.AppEntries.Any(x => x.Id == ap.UniqueId && string.Equals(x.Executable, executable, StringComparison.InvariantCultureIgnoreCase)));
                if (!hasProfile)
                {
                    AvailableApps.Add(item);
                }
            }
        }

        /// <summary>
        /// Starts the plugin onboarding of the device at the given state.
        /// </summary>
        public void ShowDeviceOnboardingControl(PluginOnboardingInstallerStates state)
        {
            GarlanixTracer.TraceInformation($"DeviceBase.ShowDeviceOnboardingControl() - {state}");
            DeviceOnboardingState = state;
            IsAppProfilePopupOpen = false;
            if (state != PluginOnboardingInstallerStates.CLOSED)
            {
                CoreWindow.MainWindow_ShowOnboarding(OnboardingTutorials.GeneralPlugin, DeviceId, ExtendedId);
            }
        }

        #endregion App profiles

        #region Devices and status

        public void YourDevicesButton_Click(object sender, RoutedEventArgs e)
        {
            CoreWindow.ShowDeviceListView();
        }

        public void AddRemoveDevice_Click(object sender, RoutedEventArgs e)
        {
            CoreWindow.Actual.AddRemoveDevice_Click(sender, e);
        }

        public void UpdateFnDeviceList(List<DeviceInfoSimple> devicList)
        {
            FnMouseDeviceList = devicList ?? new List<DeviceInfoSimple>();
        }

        public virtual void DeviceImageChanged(DeviceImageChangedEventArgs e)
        {
            if (e.DeviceId == DeviceId)
            {
                _extendedId = e.ExtendedId;
                UpdateDeviceImage();
            }
        }

        /// <summary>
        /// The window's entry of the device holds the brushes and texts it computed; the page
        /// shows the same.
        /// </summary>
        public virtual void ConnectivityChanged(ConnectivityStatusChangedEventArgs e)
        {
            SharedDeviceStatus shared = GetSharedStatus();
            if (shared != null)
            {
                ConnectStatusBrush = shared.ConnectivityStatusBrush;
                ConnectStatusTooltip = shared.ConnectivityStatusTooltipString;
                BatteryStatusVisibility = shared.BatteryStatusVisibility;
            }
            if (e.UnitId != 0)
            {
                UnitId = e.UnitId;
            }
        }

        public virtual void BatteryChanged(BatteryStatusChangedEventArgs e)
        {
            SharedDeviceStatus shared = GetSharedStatus();
            if (shared != null)
            {
                BatteryStatusBrush = shared.BatteryStatusBrush;
                BatteryStatusTooltip = shared.BatteryStatusTooltipString;
                BatteryStatusVisibility = shared.BatteryStatusVisibility;
                MoreSettingsCtl.SetBatteryAvailability(shared.BatteryStatusVisibility == Visibility.Visible);
            }
        }

        private SharedDeviceStatus GetSharedStatus()
        {
            if (CoreWindow == null || CoreWindow.Actual.SharedDeviceStatusCollection == null)
            {
                return null;
            }
            return CoreWindow.Actual.SharedDeviceStatusCollection.FirstOrDefault(x => x.DeviceId == DeviceId);
        }

        public virtual void FirmwareChanged(FirmwareVersionChangedEventArgs e)
        {
            // The answer to More settings' firmware query (SendDeviceFirmwareVersionQuery in Open).
            if (MoreSettingsCtl != null)
            {
                MoreSettingsCtl.setDeviceFirmwareVersion(e.Version);
                MoreSettingsCtl.SetDeviceSerialNumber(e.SerialNumber);
            }
        }

        public virtual void DeviceArrived(DeviceArrivedEventArgs e)
        {
            if (e.DeviceId == DeviceId)
            {
                EnableAreas();
            }
            AddYourDevicesBtn.CheckDeviceButtonState();
        }

        /// <summary>
        /// The device went away: an open panel would save to a device that is not there.
        /// </summary>
        public virtual void DeviceDeparted(DeviceDepartedEventArgs e)
        {
            if (e.DeviceId == DeviceId && _killActiveTask != null)
            {
                _killActiveTask();
            }
            AddYourDevicesBtn.CheckDeviceButtonState();
        }

        public virtual void EnumerateDeviceBegin(EnumerateDeviceBeginEventArgs e)
        {
        }

        public virtual void EnumerateDeviceEnd(EnumerateDeviceEndEventArgs e)
        {
            AddYourDevicesBtn.CheckDeviceButtonState();
        }

        /// <summary>
        /// The result of a software update check shows in More settings, failures in red.
        /// </summary>
        public virtual void SoftwareUpdates(SoftwareUpdateResultsEventArgs e)
        {
            if (e.SwId != SoftwareUpdateId.Software && e.SwId != SoftwareUpdateId.FullSoftware)
            {
                return;
            }
            // The text is the key of the result's string resource.
            string text;
            switch (e.Result)
            {
                case SoftwareUpdateResult.NoUpdateAvailable: text = "More:UpdateUpToDate"; break;
                case SoftwareUpdateResult.NoInternetConnection: text = "More:UpdateNoInternet"; break;
                case SoftwareUpdateResult.DownloadFailure:
                case SoftwareUpdateResult.InstallFailure: text = "More:UpdateFailed"; break;
                case SoftwareUpdateResult.DownloadInProgress:
                case SoftwareUpdateResult.InstallInProgress: text = "More:UpdateInProgress"; break;
                case SoftwareUpdateResult.ReadyForInstallation: text = "More:UpdateReady"; break;
                case SoftwareUpdateResult.InstallSuccess: text = "More:UpdateInstalled"; break;
                default: return;
            }
            bool failed = e.Result == SoftwareUpdateResult.NoInternetConnection || e.Result == SoftwareUpdateResult.DownloadFailure || e.Result == SoftwareUpdateResult.InstallFailure;
            MoreSettingsCtl.SetSoftwareUpdateText(TryFindResource(text) as string ?? string.Empty);
            MoreSettingsCtl.SetSoftwareUpdateBrush(failed ? Brushes.Red : (TryFindResource("GalvavoDefaultFontBrush") as SolidColorBrush));
        }

        public virtual void PluginInstallationStateResults(PluginInstalationStateEventArgs e)
        {
        }

        #endregion Devices and status

        #region Button swap

        private void BaseGlobalButtonSwapCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CoreWindow.Actual.ToggleGlobalButtonSwapState();
            BaseGlobalButtonSwapCheckboxUpdate();
        }

        protected void BaseGlobalButtonSwapCheckboxUpdate()
        {
            if (BaseGlobalButtonSwapCheckbox != null && CoreWindow != null)
            {
                BaseGlobalButtonSwapCheckbox.IsChecked = CoreWindow.Actual.IsGlobalButtonSwapEnabled;
            }
        }

        #endregion Button swap

        #region Flow

        /// <summary>
        /// Turns Flow on or off for the device's unit and tells the manager.
        /// </summary>
        public void IsFlowEnabledChange(bool isEnabled)
        {
            GarlanixTracer.TraceInformation($"DeviceBase.IsFlowEnabledChange() - Device {DeviceId:x} unit {UnitId:x} enabled {isEnabled}");
            if (GlobalFlowSettings != null)
            {
                GlobalFlowSettings.IsFlowEnabled = isEnabled;
            }
            CoreWindow.Actual.MainWindow_FlowChangedStatus(DeviceId, UnitId, isEnabled);
            UpdateAddFlowHostButtonStatus();
        }

        /// <summary>
        /// Opens the host search, which sends the discovery start.
        /// </summary>
        public void StartFlowDiscovery()
        {
            if (HostSearchCtl != null && !HostSearchCtl.IsHostSearchControlOpen)
            {
                HostSearchCtl.PreviousFlowEnabledState = GlobalFlowSettings != null && GlobalFlowSettings.IsFlowEnabled;
                HostSearchCtl.Open();
            }
        }

        public void SetShowFlowTutorialSettings(bool show)
        {
            SetAppSetting("showFlowTutorial", show ? "1" : "0");
        }

        /// <summary>
        /// The Flow page shows the screen arrangement once the hosts are known.
        /// </summary>
        public virtual void ShowScreenArrangementControl()
        {
            NavigateToTab(BaseDeviceTabControl == null ? 0 : BaseDeviceTabControl.Items.Count - 1);
        }

        public virtual void FadeInScreenArrangementControl()
        {
            ShowScreenArrangementControl();
        }

        /// <summary>
        /// A computer can be added while a host slot is free.
        /// </summary>
        public bool CanAddFlowHost
        {
            get { return (bool)GetValue(CanAddFlowHostProperty); }
            private set { SetValue(CanAddFlowHostProperty, value); }
        }

        public void UpdateAddFlowHostButtonStatus()
        {
            CanAddFlowHost = HostInfoCollection.Any(x => !x.IsConfigured);
        }

        public void RestoreFlowDefaults()
        {
            GarlanixTracer.TraceInformation($"DeviceBase.RestoreFlowDefaults() - Device {DeviceId:x} unit {UnitId:x}");
            if (GlobalFlowSettings == null)
            {
                return;
            }
            CoreWindow.Actual.MainWindow_RestoreFlowSettings(DeviceId, UnitId, GlobalFlowSettings, HostInfoCollection.ToList());
        }

        /// <summary>
        /// The device's unit connected or went away; once connected the manager is asked for its
        /// Flow host information.
        /// </summary>
        public void DeviceConnectionFlowUpdate(uint deviceId, uint unitId, bool bIsActive)
        {
            if (deviceId == DeviceId && bIsActive)
            {
                UnitId = unitId;
                PostToMgr.SendGetFlowHostInfo(deviceId);
            }
        }

        /// <summary>
        /// The manager sent Flow host information of the unit: the hosts and the settings are
        /// rebuilt from the frame the window keeps.
        /// </summary>
        public void DeviceHostFlowInfoUpdate(uint deviceId, uint unitId)
        {
            if (deviceId != DeviceId || CoreWindow.Actual.FlowHostInfoDict == null)
            {
                return;
            }
            string flowId = CoreWindow.Actual.GenerateFlowId(deviceId, unitId);
            if (!CoreWindow.Actual.FlowHostInfoDict.ContainsKey(flowId))
            {
                return;
            }
            UnitId = unitId;
            Util.MgrToUiMessages.FlowHostInfoFrame frame = CoreWindow.Actual.FlowHostInfoDict[flowId];
            GlobalFlowSettings = new FlowGlobalSettings(frame.global_settings, frame.current_host) { ShowFlowTutorial = GetAppSetting("showFlowTutorial") != "0" };
            HostInfoCollection.Clear();
            if (frame.hostsinfos != null)
            {
                foreach (Util.MgrToUiMessages.FlowHostInfoObject host in frame.hostsinfos)
                {
                    if (host != null)
                    {
                        HostInfoCollection.Add(new CustomHostInfoObject(host));
                    }
                }
            }
            UpdateAddFlowHostButtonStatus();
            UpdateFlowOptions();
            ShowFlowPage();
        }

        /// <summary>
        /// The manager reports Flow for the device's unit: a page that has a Flow page shows it.
        /// </summary>
        protected virtual void ShowFlowPage()
        {
        }

        /// <summary>
        /// Rebuilds FlowOptions from the Flow settings. The keyboard-link value is one decimal
        /// number, device id << 32 | unit id; "0" links no keyboard. The keyboards offered are
        /// those the hosts report, and the linked one. The old rows go as they are: clearing their
        /// selections would raise SelectionChanged, on which FlowConfigurationControl sends every
        /// row's value, the old ones included.
        /// </summary>
        private void UpdateFlowOptions()
        {
            FlowOptions.Clear();
            if (_deviceModel == null || GlobalFlowSettings == null)
            {
                return;
            }
            FlowGlobalSettings settings = GlobalFlowSettings;
            KeyboardLinkObject linked = new KeyboardLinkObject() { DeviceId = settings.LinkedKeyboardDeviceId, UnitId = settings.LinkedKeyboardUnitId };
            List<string> names = new List<string>() { TryFindResource("Flow:OptionNone") as string };
            List<string> values = new List<string>() { "0" };
            foreach (KeyboardLinkObject keyboard in HostInfoCollection.SelectMany(x => x.KeyboardDeviceCollection).Concat(new[] { linked }))
            {
                string value = keyboard.GetDeviceAndUnitId();
                if (keyboard.DeviceId == 0 || values.Contains(value))
                {
                    continue;
                }
                SharedDeviceStatus shared = CoreWindow.Actual.SharedDeviceStatusCollection == null ? null : CoreWindow.Actual.SharedDeviceStatusCollection.FirstOrDefault(x => x.DeviceId == keyboard.DeviceId);
                names.Add((shared == null || string.IsNullOrEmpty(shared.DeviceName)) ? keyboard.DeviceId.ToString("x") : shared.DeviceName);
                values.Add(value);
            }
            string linkedValue = linked.DeviceId == 0 ? "0" : linked.GetDeviceAndUnitId();
            AddFlowOption((int)FlowAdditionalFeatureId.KeyboardLink, TryFindResource("Flow:LinkKeyboard") as string, linkedValue, names, values);
            AddFlowOption((int)FlowAdditionalFeatureId.CopyPaste, TryFindResource("Flow:CopyAndPaste") as string, settings.IsClipboardSync ? "1" : "0", null, null);
            AddFlowOption((int)FlowAdditionalFeatureId.HotCorners, TryFindResource("Flow:ScreenCorners") as string, settings.IsHotCornersEnabled ? "1" : "0", null, null);
            AddFlowOption((int)FlowAdditionalFeatureId.CtrlKey, TryFindResource("Flow:CtrlKey") as string, settings.IsCtrlKeyEnabled ? "1" : "0", null, null);
        }

        private void AddFlowOption(int featureId, string name, string value, List<string> names, List<string> values)
        {
            FlowOptions.Add(new ParamOptionSelect(this, featureId, new Parameter(featureId.ToString(), value), name, string.Empty,
                names ?? new List<string>() { TryFindResource("Flow:OptionOff") as string, TryFindResource("Flow:OptionOn") as string }, values ?? new List<string>() { "0", "1" }));
        }

        /// <summary>
        /// Host (Easy-Switch) information of the device changed: an open panel that lists the
        /// hosts reloads them.
        /// </summary>
        public void DeviceHostInfoUpdate(uint deviceId, uint unitId, bool bIsActive)
        {
            if (deviceId == DeviceId && _activeTaskSelect is ITaskHostInfoUpdate)
            {
                ((ITaskHostInfoUpdate)_activeTaskSelect).TaskHostInfoUpdate();
            }
        }

        /// <summary>
        /// Channel status of one host of the unit.
        /// </summary>
        public void HostConnectionStatusUpdate(string flowId, uint host, bool status)
        {
            if (CoreWindow.Actual.GenerateFlowId(DeviceId, UnitId) != flowId)
            {
                return;
            }
            CustomHostInfoObject hostInfo = HostInfoCollection.FirstOrDefault(x => x.DisplayId - 1u == host);
            if (hostInfo != null)
            {
                hostInfo.IsPaired = status;
            }
        }

        /// <summary>
        /// The manager reports Flow disabled on a unit; nothing on the page shows it.
        /// </summary>
        public void DeviceConnectionStatusUpdate(string flowId, bool status)
        {
        }

        #endregion Flow
    }
}
