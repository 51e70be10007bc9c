/*
 * Builds and runs a popup control for choosing what a device's thumbwheel does, either for the
 * global device model or for one application profile, and writes each choice back into that model.
 * A constructor picks the model, then SetupTaskLists finds the thumbwheel feature, fills
 * ProgressiveOptions from plugin defaults and the core action-group lists, and preselects the
 * option that matches the stored gesture. On Loaded the control measures its hidden sub-areas,
 * picks a storyboard and target width for the selected option, positions itself from the source
 * element's attached PositionDistance, and fades in. Selection changes, the debounced
 * horizontal-scroll slider, the launcher text boxes and the left/right keystroke captures can each
 * update the shared _actionGesture or _tapGesture, serialize the model and notify the manager
 * through PostToMgr. Kill fades the control out and, once the fade completes, CleanUp detaches
 * handlers, timers and references.
 */
using FenleRix.Models.Assignments;
using FenleRix.Models.Common;
using FenleRix.Models.Common.Description;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using FenleRix.Models.Device.Gestures;
using FenleRix.Util;
using LanbeTro;
using LanbeTro.Helpers;
using LanbeTro.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace FenleRix.Controls
{
    /// <summary>
    /// Interaction logic for ActionThumbwheelHandlerControl.xaml
    /// </summary>
    public partial class ActionThumbwheelHandlerControl : UserControl
    {
        /// <summary>
        /// Attached property read from another element rather than from this control; its default
        /// is RightTopInner.
        /// </summary>
        public static readonly DependencyProperty PositionStrategyProperty = DependencyProperty.RegisterAttached("PositionStrategy", typeof(PositioningStrategy), typeof(ActionThumbwheelHandlerControl), new PropertyMetadata(PositioningStrategy.RightTopInner));
        /// <summary>
        /// Attached gap between the source element and this popup, read from _source in
        /// PositionElement. The default of (0,16,16,0) gives a Left of 0 and a Top of 16, which
        /// PositionElement adds to the source's margin.
        /// </summary>
        public static readonly DependencyProperty PositionDistanceProperty = DependencyProperty.RegisterAttached("PositionDistance", typeof(Thickness), typeof(ActionThumbwheelHandlerControl), new PropertyMetadata(new Thickness(0, 16, 16, 0)));

        public static PositioningStrategy GetPositionStrategy(DependencyObject obj)
            => (PositioningStrategy)obj.GetValue(PositionStrategyProperty);

        public static void SetPositionStrategy(DependencyObject obj, PositioningStrategy value)
            => obj.SetValue(PositionStrategyProperty, value);

        /// <summary>
        /// Reads the gap from any element; PositionElement calls it on _source, not on this
        /// control.
        /// </summary>
        public static Thickness GetPositionDistance(DependencyObject obj)
            => (Thickness)obj.GetValue(PositionDistanceProperty);

        public static void SetPositionDistance(DependencyObject obj, Thickness value)
            => obj.SetValue(PositionDistanceProperty, value);

        #region Dependency Properties

        /// <summary>
        /// Options for the double-tap list bound to HandlerOptionsList; the constructor replaces
        /// the null default with an empty collection, so it is never null until CleanUp clears it.
        /// </summary>
        public static readonly DependencyProperty HandlerOptionsProperty =
            DependencyProperty.Register("HandlerOptions", typeof(ObservableCollection<HandlerOption>), typeof(ActionThumbwheelHandlerControl), new PropertyMetadata(null));
        /// <summary>
        /// Feature id searched for in _model.Features by SetupTaskLists and sent with tap-gesture
        /// change notifications in UpdateFileLauncherTask and HandlerOptionsList_SelectionChanged.
        /// </summary>
        private ushort _featureId = 0x2150;

        public ObservableCollection<HandlerOption> HandlerOptions
        {
            get => (ObservableCollection<HandlerOption>)GetValue(HandlerOptionsProperty);
            set => SetValue(HandlerOptionsProperty, value);
        }
        /// <summary>
        /// Thumbwheel options, plugin ones first and then core ones; SetupTaskLists fills it and
        /// ProgressiveOptionsView groups it for display.
        /// </summary>
        public static readonly DependencyProperty ProgressiveOptionsProperty =
            DependencyProperty.Register("ProgressiveOptions", typeof(ObservableCollection<GestureActionGroup>), typeof(ActionThumbwheelHandlerControl), new PropertyMetadata(null));

        public ObservableCollection<GestureActionGroup> ProgressiveOptions
        {
            get { return (ObservableCollection<GestureActionGroup>)GetValue(ProgressiveOptionsProperty); }
            set { SetValue(ProgressiveOptionsProperty, value); }
        }


        /// <summary>
        /// Grouping view over ProgressiveOptions; the constructor sets its Source and groups items
        /// by their GroupName property.
        /// </summary>
        public static readonly DependencyProperty ProgressiveOptionsViewProperty =
            DependencyProperty.Register("ProgressiveOptionsView", typeof(CollectionViewSource), typeof(ActionThumbwheelHandlerControl), new PropertyMetadata(null));

        public CollectionViewSource ProgressiveOptionsView
        {
            get { return (CollectionViewSource)GetValue(ProgressiveOptionsViewProperty); }
            set { SetValue(ProgressiveOptionsViewProperty, value); }
        }

        // Horizontal scroll slider options
        public static readonly DependencyProperty HssMinProperty =
            DependencyProperty.Register("HssMin", typeof(int), typeof(ActionThumbwheelHandlerControl), new PropertyMetadata(1));

        public static readonly DependencyProperty HssMaxProperty =
            DependencyProperty.Register("HssMax", typeof(int), typeof(ActionThumbwheelHandlerControl), new PropertyMetadata(11));

        /// <summary>
        /// Step size of the horizontal-scroll slider; the default range is 1 to 11 in steps of 1,
        /// starting at 6.
        /// </summary>
        public static readonly DependencyProperty HssIntProperty =
            DependencyProperty.Register("HssInt", typeof(int), typeof(ActionThumbwheelHandlerControl), new PropertyMetadata(1));

        /// <summary>
        /// Current horizontal-scroll value. Each change after the first restarts a 350 ms timer via
        /// ResetChangeTimer, and only the timer tick writes the value into the model.
        /// </summary>
        public static readonly DependencyProperty HssValProperty =
            DependencyProperty.Register("HssVal", typeof(int), typeof(ActionThumbwheelHandlerControl), new PropertyMetadata(6));

        public int HssMin
        {
            get { return (int)GetValue(HssMinProperty); }
            set { SetValue(HssMinProperty, value); }
        }

        public int HssMax
        {
            get { return (int)GetValue(HssMaxProperty); }
            set { SetValue(HssMaxProperty, value); }
        }

        public int HssInt
        {
            get { return (int)GetValue(HssIntProperty); }
            set { SetValue(HssIntProperty, value); }
        }

        public int HssVal
        {
            get { return (int)GetValue(HssValProperty); }
            set { SetValue(HssValProperty, value); }
        }

        /// <summary>
        /// Set by the constructors when no model, no thumbwheel feature, no action gesture or no
        /// options are found. It is a plain property, so setting it raises no change notification
        /// for bindings.
        /// </summary>
        public bool IsError { get; set; }

        public static readonly DependencyProperty IsInvertableProperty =
            DependencyProperty.Register("IsInvertable", typeof(bool), typeof(ActionThumbwheelHandlerControl), new PropertyMetadata(true));

        public bool IsInvertable
        {
            get { return (bool)GetValue(IsInvertableProperty); }
            set { SetValue(IsInvertableProperty, value); }
        }
        /// <summary>
        /// True while the left or right keystroke box is capturing a key; the focus handlers set it
        /// and the capture handlers clear it.
        /// </summary>
        public static readonly DependencyProperty IsKeystrokeBoxFocusedProperty =
           DependencyProperty.Register("IsKeystrokeBoxFocused", typeof(bool), typeof(ActionThumbwheelHandlerControl), new PropertyMetadata(false));

        public bool IsKeystrokeBoxFocused
        {
            get { return (bool)GetValue(IsKeystrokeBoxFocusedProperty); }
            set { SetValue(IsKeystrokeBoxFocusedProperty, value); }
        }

        /// <summary>
        /// Shown only for the global model (empty guid) when app profiles are enabled and at least
        /// one profile entry is non-null.
        /// </summary>
        public static readonly DependencyProperty IsApplyTaskButtonVisibleProperty =
          DependencyProperty.Register("IsApplyTaskButtonVisible", typeof(bool), typeof(ActionThumbwheelHandlerControl), new PropertyMetadata(false));
        public bool IsApplyTaskButtonVisible
        {
            get { return (bool)GetValue(IsApplyTaskButtonVisibleProperty); }
            set { SetValue(IsApplyTaskButtonVisibleProperty, value); }
        }

        /// <summary>
        /// Set to true after a selection or keystroke has been saved into the model.
        /// </summary>
        public static readonly DependencyProperty IsApplyTaskButtonActiveProperty =
        DependencyProperty.Register("IsApplyTaskButtonActive", typeof(bool), typeof(ActionThumbwheelHandlerControl), new PropertyMetadata(false));

        public bool IsApplyTaskButtonActive
        {
            get { return (bool)GetValue(IsApplyTaskButtonActiveProperty); }
            set { SetValue(IsApplyTaskButtonActiveProperty, value); }
        }

        #endregion


        #region Private Members
        /// <summary>
        /// Host view that gives access to the device model, core window, defaults and device id;
        /// CleanUp sets it to null.
        /// </summary>
        private IDeviceUI _parentView;
        private FrameworkElement _source;
        /// <summary>
        /// Tap gesture that the double-tap paths write into; when it is null those paths return
        /// before saving.
        /// </summary>
        private Gesture _tapGesture;
        /// <summary>
        /// Gesture action taken from the thumbwheel feature's Standard or Duolink configuration.
        /// Saves replace its Task and Id in place, so the change lands inside _model before it is
        /// serialized.
        /// </summary>
        private GestureAction _actionGesture;
        private Feature _curFeature;
        private GestureAction _taskAction;
        /// <summary>
        /// Set by UpdateConfigurableAreas when a file-launch option is neither a file nor a folder
        /// opener; FileLaunchDialogButton_Click then restricts the dialog to executable types.
        /// </summary>
        private bool _isProgramLaunch;
        /// <summary>
        /// Tracks whether a Windows key is held, set on its key-down and cleared on its key-up,
        /// because captures read it into WinKey or RightWinKey.
        /// </summary>
        private bool _isWinPressed;
        /// <summary>
        /// Text of the active launcher box at the last save; _configurableTimer_Tick saves only
        /// when the text differs and is not blank.
        /// </summary>
        private string _lastConfigurableValue;
        private bool _isBeingKilled;
        /// <summary>
        /// 500 ms polling timer created when a launcher text box gains focus and torn down when it
        /// loses focus or in CleanUp.
        /// </summary>
        private DispatcherTimer _configurableTimer;
        /// <summary>
        /// Kept so CleanUp can pass the same delegate to RemoveValueChanged; a new lambda would not
        /// match and the registration would stay.
        /// </summary>
        private EventHandler _hssValChanged;

        // For animated positioning
        private double _targetWidth;
        /// <summary>
        /// Margin that PositionElement computes and AnimateMargin animates toward; also written as
        /// the final local value when the animation completes.
        /// </summary>
        private Thickness _targetMargin;
        private bool _isMarginAnimating;
        private Storyboard _marginStoryboard;

        // For animated height
        private double _extraHeight;
        /// <summary>
        /// Heights of each configurable area measured once in the Loaded handler before the areas
        /// are hidden.
        /// </summary>
        private double _keyHeight;
        private double _fileHeight;
        private double _folderHeight;
        private double _webHeight;
        private double _hssHeight;
        private double _targetHeight;
        private Storyboard _heightStoryboard;
        private bool _isHeightAnimating;
        private bool _hasDoubleTap;
        bool _hasGlobalInvert;

        /// <summary>
        /// One-shot flags: the first call into the matching handler only clears its flag and
        /// returns, so the selection or value set during setup is not saved back as a user change.
        /// </summary>
        private bool _isInitializing = true;
        private bool _isProgInitializing = true;
        private bool _isInvertInitializing = true;
        private bool _isHorScrSliderInitializing = true;
        #endregion  //Private Members

        #region Public Methods

        /// <summary>
        /// Debounce timer for HssVal; created on first use by ResetChangeTimer.
        /// </summary>
        DispatcherTimer _timer;
        string _profileGuid;
        /// <summary>
        /// Either the global device model or an application profile model, chosen by the guid
        /// passed to the constructor; every save serializes this object.
        /// </summary>
        FenleRix.Models.Device.Device _model;
        bool _isDuoLink;
        /// <summary>
        /// Working copy of the custom-key parameters. The left and right capture paths both start
        /// from it, so setting one side keeps the other side's keys.
        /// </summary>
        TaskParams tempCustomKeyParams;

        /// <summary>
        /// Sets itself as DataContext so XAML bindings reach its dependency properties, then
        /// prepares the option collections and the HssVal change hook. Both other constructors
        /// chain to this one first.
        /// </summary>
        public ActionThumbwheelHandlerControl()
        {
            DataContext = this;

            InitializeComponent();
            // Hidden until PositionElement has placed it, so it never appears at its default
            // position first.
            Visibility = Visibility.Hidden;

            // Removing before adding means the Loaded handler is attached exactly once, even if
            // this code runs again for the same instance.
            RemoveHandler(Control.LoadedEvent, new RoutedEventHandler(ActionThumbwheelHandlerControl_Loaded));
            AddHandler(Control.LoadedEvent, new RoutedEventHandler(ActionThumbwheelHandlerControl_Loaded));

            HandlerOptions = new ObservableCollection<HandlerOption>();
            ProgressiveOptions = new ObservableCollection<GestureActionGroup>();
            ProgressiveOptionsView = new CollectionViewSource();
            ProgressiveOptionsView.Source = ProgressiveOptions;
            // Groups the list by each option's GroupName, which is the localized category passed
            // when the options are built.
            ProgressiveOptionsView.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));

            // Watches HssVal through a property descriptor because its registration has no change
            // callback; the handler is removed in CleanUp.
            DependencyPropertyDescriptor dpDesc = DependencyPropertyDescriptor.FromProperty(HssValProperty, typeof(ActionThumbwheelHandlerControl));
            if (dpDesc != null)
            {
                _hssValChanged = (b, c) =>
                {
                    ResetChangeTimer();
                };
                dpDesc.AddValueChanged(this, _hssValChanged);
            }
        }

        /// <summary>
        /// Builds the control for the global model when guid is empty, or for the app profile with
        /// that key. When the model cannot be found it sets IsError and returns without building
        /// any option lists.
        /// </summary>
        public ActionThumbwheelHandlerControl(IDeviceUI parentView, FrameworkElement source, bool isDuoLink, string guid) : this()
        {
            _parentView = parentView;
            _source = source;
            _profileGuid = guid;
            this._isDuoLink = isDuoLink;

            // Set the model
            if (string.IsNullOrEmpty(guid))
            {
                // An empty or null guid means the device-wide model; a non-empty guid that is not
                // in AppProfileDict leaves _model null.
                _model = _parentView.DeviceModel.Device;
            }
            else if (_parentView.DeviceModel.AppProfileDict.ContainsKey(guid))
            {
                _model = _parentView.DeviceModel.AppProfileDict[guid];
            }

            // Check if the model is null.
            if (_model == null)
            {
                // Returning here leaves ProgressiveOptions empty and _curFeature null, so callers
                // are expected to check IsError before showing the control.
                IsError = true;
                return;
            }

            // SetupTaskLists returns false when the feature, the action gesture or every option is
            // missing.
            IsError = !SetupTaskLists();

            // The apply-to-all button only makes sense on the global model and only when at least
            // one profile exists to receive the task.
            if (_parentView.DeviceModel.AppProfileDict.Count > 0)
            {
                if (_parentView.DeviceModel.AppProfileDict.Any(app => app.Value != null))
                {
                    if (_parentView.Actual.IsAppProfilesEnabled && string.IsNullOrEmpty(guid))
                    {
                        IsApplyTaskButtonVisible = true;
                    }
                }
            }
        }
        /// <summary>
        /// Same setup as the four-argument constructor, and also stores hasGlobalInvert.
        /// </summary>
        public ActionThumbwheelHandlerControl(IDeviceUI parentView, FrameworkElement source, bool isDuoLink, string guid, bool hasGlobalInvert) : this()
        {
            _parentView = parentView;
            _source = source;
            _hasGlobalInvert = hasGlobalInvert;
            _profileGuid = guid;
            this._isDuoLink = isDuoLink;

            // Set the model
            if (string.IsNullOrEmpty(guid))
            {
                _model = _parentView.DeviceModel.Device;
            }
            else if (_parentView.DeviceModel.AppProfileDict.ContainsKey(guid))
            {
                _model = _parentView.DeviceModel.AppProfileDict[guid];
            }

            // Check if the model is null.
            if (_model == null)
            {
                IsError = true;
                return;
            }

            IsError = !SetupTaskLists();

            if (_parentView.DeviceModel.AppProfileDict.Count > 0)
            {
                if (_parentView.DeviceModel.AppProfileDict.Any(app => app.Value != null))
                {
                    if (_parentView.Actual.IsAppProfilesEnabled && string.IsNullOrEmpty(guid))
                    {
                        IsApplyTaskButtonVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Fills ProgressiveOptions and selects the current option. Plugin tasks come first, only
        /// for a profile whose application the plugin supports; core action-group refs then follow,
        /// skipping ids already present and entries outside their OS version range. Returns false
        /// when the feature or gesture is missing or nothing was added; otherwise it sets
        /// ProgressiveOptionsList.SelectedItem.
        /// </summary>
        private bool SetupTaskLists()
        {
            // get OS version value once, pass around
            double osVersion = OsVersionHelper.getDoubleOsVersion();

            // Takes the first feature whose id equals _featureId; any later duplicates are
            // ignored.
            _curFeature = null;
            foreach (Feature feat in _model.Features)
            {
                if (feat.FeatureId == _featureId)
                {
                    _curFeature = feat;
                    break;
                }
            }

            //Check if feature is null
            if (_curFeature == null)
            {
                return false;
            }

            _actionGesture = null;
            // Duolink and standard modes keep separate configurations, and the same flag picks the
            // configuration again further down, so both choices stay consistent.
            if (_isDuoLink)
            {
                _actionGesture = _curFeature.Configuration.Duolink.ActionGroup;
            }
            else
            {
                _actionGesture = _curFeature.Configuration.Standard.ActionGroup;
            }

            //Check if there is no valid action gesture option.
            if (_actionGesture == null)
            {
                return false;
            }

            // Records ids of added core and horizontal-scroll options; entries are only appended
            // here.
            List<string> addedIds = new List<string>();
            GestureActionGroup selOption = null;

            // Add the core-defined defaults. Plugins can add more.
            bool isRecommendedChecked = true;

            // Add the plugin-defined defaults.
            PluginDevice pluginDevice = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginDeviceByGuid(_parentView.DeviceId, _profileGuid);
            // Set only when the plugin supplies thumbwheel rotate defaults and supports this
            // device's application for the profile; it decides whether core options are grouped as
            // recommended.
            LanbeTro.Models.Rotate thumbWheelRotateDefault = null;
            // If the plugin already has a "recommended" category, core options move to
            // "otherfunctions" so the two recommended sets do not mix.
            if (pluginDevice != null && pluginDevice.Defaults.Thumbwheel != null && pluginDevice.Defaults.Thumbwheel.Rotate != null && _parentView.CoreWindow.Actual.PluginManifestScanner.IsPluginSupportedApplicationForDevice(_parentView.DeviceId, _profileGuid))
            {
                thumbWheelRotateDefault = pluginDevice.Defaults.Thumbwheel.Rotate;
                if (thumbWheelRotateDefault.TaskCategories
                    .FirstOrDefault(tc => tc.CategoryId == "recommended") != null)
                { isRecommendedChecked = false; }
            }

            // Plugin tasks are added only for a non-empty profile guid, so the global model gets
            // core options only.
            if (!string.IsNullOrEmpty(_profileGuid) && _parentView.CoreWindow.Actual.PluginManifestScanner.IsPluginSupportedApplicationForDevice(_parentView.DeviceId, _profileGuid))
            {
                if (pluginDevice != null && thumbWheelRotateDefault != null)
                {
                    foreach (TaskCategory category in pluginDevice.Defaults.Thumbwheel.Rotate.TaskCategories)
                    {
                        foreach (string eventTask in category.Tasks)
                        {
                            // Matches each category entry to a plugin task by name; names with no
                            // plugin task are skipped.
                            PluginTask pt = pluginDevice.Tools.PluginTasks.FirstOrDefault(t => t.Name == eventTask);
                            if (pt != null)
                            {
                                // A plugin task is shown only when it maps onto a core default
                                // task; otherwise the entry is skipped.
                                Task opTask = _parentView.CoreWindow.Actual.PluginManifestScanner.GetTaskFromCoreDefaults(_parentView.CoreWindow.CoreModel.Defaults.Tasks, pt);

                                if (opTask == null)
                                { continue; }

                                if (opTask != null)
                                {
                                    // OS bounds are inclusive: with a minimum of 10.0, version
                                    // 10.0 passes and 6.3 is skipped.
                                    if (opTask.MinimumOSVersion.HasValue
                                        && osVersion < opTask.MinimumOSVersion.Value)
                                    { continue; }
                                    if (opTask.MaximumOSVersion.HasValue
                                        && osVersion > opTask.MaximumOSVersion.Value)
                                    { continue; }
                                }

                                // Plugin options always go under the localized "recommended"
                                // category, with the action group found by actionGroup below as
                                // the group id.
                                GestureActionGroup hOpt = new GestureActionGroup(actionGroup(opTask), pt.Name, _parentView.CoreWindow.Actual.PluginManifestScanner, _profileGuid, 
                                    false, false, GetLocalisedCategory("recommended"));
                                // The option's gesture Id is its plugin task name, which is what
                                // the Id comparison below and UpdateDeviceModelWithNewGesture use.
                                hOpt.GestureAction = new GestureAction() { Task = Task.ConvertFromPluginTask(opTask, pt), Id = hOpt.Name };

                                ProgressiveOptions.Add(hOpt);

                                // Set the selected task option.
                                if (hOpt.GestureAction.Id.Equals(_actionGesture.Id, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // A stored gesture with no task name matches by Id alone;
                                    // otherwise task names must also match, ignoring case.
                                    if ((_actionGesture.Task.Name == null || hOpt.GestureAction.Task.Name.Equals(_actionGesture.Task.Name, StringComparison.InvariantCultureIgnoreCase)))
                                    {
                                        selOption = hOpt;
                                    }
                                }

                                // Add extra configurable plugin tasks
                                if (pt.Name == "horizontalScroll")
                                {
                                    // A plugin horizontal-scroll task also loads the slider range
                                    // and value from the core thumbwheelhorzscroll action group.
                                    addedIds.Add("thumbwheelhorzscroll");
                                    ActionGroup ag = null;
                                    foreach (ActionGroup action in _parentView.CoreWindow.Actual.CoreModel.Defaults.ActionGroups)
                                    {
                                        if (action.Id.Equals("thumbwheelhorzscroll"))
                                        {
                                            ag = action;
                                            AddHorizontalScrollTask(selOption, ag, hOpt);
                                            break;
                                        }
                                    }
                                }
                                else if(hOpt.Name == "thumbwheelcustomkey")
                                {
                                    // A plugin option named thumbwheelcustomkey gets its gesture
                                    // action prefilled by AddCustomKeystrokeTask from the core
                                    // group of the same id.
                                    foreach (ActionGroup action in _parentView.CoreWindow.Actual.CoreModel.Defaults.ActionGroups)
                                    {
                                        if (action.Id.Equals("thumbwheelcustomkey"))
                                        {                                            
                                            AddCustomKeystrokeTask(selOption, action, hOpt);
                                            break;
                                        }
                                    }

                                }

                            }
                        }
                    }
                }
            }

            // Returns the id of the first core action group that contains an action for the task,
            // and falls back to the task's TaskClass when none does.
            string actionGroup(Task opTask)
            {
                foreach (ActionGroup item in _parentView.CoreWindow.CoreModel.Defaults.ActionGroups)
                {
                    if (item.Actions.FirstOrDefault(t => t.TaskId == opTask.TaskId) != null)
                    {
                        return item.Id;
                    }
                }
                return opTask.TaskClass;
            }


            // Set and create the core-defined tasks we need for thumbwheel
            string curGroup = "recommended";
            // Core options share one category: recommended normally, otherfunctions when the
            // plugin already owns recommended.
            if (!isRecommendedChecked)
            {
                curGroup = "otherfunctions";
            }

            // Same Standard/Duolink choice as for _actionGesture; its ActionGroupList names the
            // preferred sorted list to use.
            ConfigurationBase configuration = _isDuoLink ? _curFeature.Configuration.Duolink : _curFeature.Configuration.Standard;

            // Add known options - sorted lists
            foreach (ActionGroupList alist in _parentView.CoreWindow.Actual.CoreModel.Defaults.ActionGroupLists)
            {
                // The list named by the configuration is added with the category chosen above; the
                // thumbWheelList branch below always uses otherfunctions. A list matching both
                // names takes only this first branch.
                if (alist.Name.Equals(configuration.ActionGroupList, StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (ActionGroupRef agr in alist.ActionGroupRefs)
                    {
                        // Skips ids already added, so plugin options placed earlier keep their
                        // entry and are not duplicated.
                        if (ProgressiveOptions.FirstOrDefault(gag => gag.Name == agr.Id) != null)
                        {
                            continue; // Add options to the start of the list - these will not be overwritten
                        }

                        // Inclusive bounds: the ref is dropped when the OS version is below its
                        // minimum or above its maximum.
                        if (agr.MinimumOSVersion.HasValue
                            && osVersion < agr.MinimumOSVersion.Value)
                        { continue; }
                        if (agr.MaximumOSVersion.HasValue
                            && osVersion > agr.MaximumOSVersion.Value)
                        { continue; }

                        ActionGroup action = null;
                        foreach (ActionGroup item in _parentView.CoreWindow.Actual.CoreModel.Defaults.ActionGroups)
                        {
                            if (item.Id.Equals(agr.Id))
                            {
                                action = item;
                                break;
                            }
                        }
                        // Marks the option as configurable only when the matching core group
                        // exists and sets Configure to true; a missing group or a null Configure
                        // gives false.
                        bool add = action != null && action.Configure.HasValue ? action.Configure.Value : false;

                        // Core options take their text from the core descriptions instead of
                        // plugin data.
                        GestureActionGroup gag = new GestureActionGroup(agr.Id, _parentView.CoreWindow.CoreModel.Descriptions, false, add, GetLocalisedCategory(curGroup));
                        
                        // Set the selected task option - this is a fix for custom key requiring special handling
                        if (agr.Id.Equals(_actionGesture.Id, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // A later match overrides an earlier one, so the last matching option
                            // becomes the selection.
                            selOption = gag;
                        }

                        addedIds.Add(agr.Id);
                        ProgressiveOptions.Add(gag);
                        // Both helpers act only when the group id is thumbwheelhorzscroll or
                        // thumbwheelcustomkey respectively, loading slider values or a prefilled
                        // custom-key gesture.
                        AddHorizontalScrollTask(selOption, action, gag);
                        AddCustomKeystrokeTask(selOption, action, gag);
                    }
                }
                else if (alist.Name.Equals("thumbWheelList", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Fallback list: added under otherfunctions without the horizontal-scroll or
                    // custom-key setup of the branch above.
                    foreach (ActionGroupRef agr in alist.ActionGroupRefs)
                    {
                        if (ProgressiveOptions.FirstOrDefault(gag => gag.Name == agr.Id) != null)
                        {
                            continue; // Add options to the start of the list - these will not be overwritten
                        }

                        if (agr.MinimumOSVersion.HasValue
                            && osVersion < agr.MinimumOSVersion.Value)
                        { continue; }
                        if (agr.MaximumOSVersion.HasValue
                            && osVersion > agr.MaximumOSVersion.Value)
                        { continue; }

                        ActionGroup action = null;
                        foreach (ActionGroup item in _parentView.CoreWindow.Actual.CoreModel.Defaults.ActionGroups)
                        {
                            if (item.Id.Equals(agr.Id))
                            {
                                action = item;
                                break;
                            }
                        }
                        bool add = action != null && action.Configure.HasValue ? action.Configure.Value : false;
                        // Configure is derived the same way as in the branch above: true only when
                        // the core group sets it.
                        GestureActionGroup gag = new GestureActionGroup(agr.Id, _parentView.CoreWindow.CoreModel.Descriptions, false, add,
                            GetLocalisedCategory("otherfunctions"));
                        
                        // Set the selected task option
                        if (agr.Id.Equals(_actionGesture.Id, StringComparison.InvariantCultureIgnoreCase))
                        {
                            selOption = gag;
                        }

                        addedIds.Add(agr.Id);
                        // The last ref and every other ref are both appended to the end of
                        // ProgressiveOptions.
                        if (agr.Id.Equals(alist.ActionGroupRefs.Last().Id))
                        {
                            ProgressiveOptions.Add(gag);
                        }
                        else
                        {
                            ProgressiveOptions.Add(gag);
                        }
                    }
                }
            }

            // No options means nothing can be selected, so setup reports failure and the
            // constructor sets IsError.
            if (ProgressiveOptions.Count < 1)
            {
                return false;
            }
            // With no match to the stored gesture the first option is selected, which is a plugin
            // option whenever any were added.
            ProgressiveOptionsList.SelectedItem = selOption == null ? ProgressiveOptions[0] : selOption;
            return true;
        }
        #region Eg Horizontal Scroll
        /// <summary>
        /// Prefills a custom-key option's gesture action so the left and right keystroke boxes show
        /// the stored keys. It does nothing unless the group is thumbwheelcustomkey and the stored
        /// gesture has task parameters.
        /// </summary>
        private void AddCustomKeystrokeTask(GestureActionGroup agSelOpt, ActionGroup actGrp, GestureActionGroup gag)
        {
            // customkey behaves different than regular select tasks, it utilizes the _actionGesture instead of a list of possible task
            // this preloads the custom key bar with what was set instead of needing to you go specify

            if (actGrp.Id.Equals("thumbwheelcustomkey") && _actionGesture.Task.TaskParameters != null)
            {
                // The selected option shares the live _actionGesture object, so later edits to its
                // task go straight into the model.
                if (agSelOpt == gag)
                {
                    agSelOpt.GestureAction = _actionGesture;
                }
                else
                {
                    // An unselected option with no gesture gets one built from the core tasks of
                    // the group's actions; with several actions the last one wins.
                    if (gag.GestureAction == null && actGrp.Actions != null)
                    {
                        gag.GestureAction = new GestureAction();
                        // Each task is found by TaskId in the core defaults and copied, so editing
                        // it leaves the defaults unchanged.
                        foreach (TaskAction action in actGrp.Actions)
                        {
                            Task opTask = _parentView.CoreWindow.CoreModel.Defaults.Tasks.FirstOrDefault(t => t.TaskId == action.TaskId);
                            gag.GestureAction.Id = action.Id;
                            gag.GestureAction.Task = opTask.Copy();
                        }
                    }
                    else
                    {
                        gag.GestureAction = _actionGesture;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Loads HssMin, HssMax, HssInt and HssVal for the horizontal-scroll option, from the
        /// stored gesture when that option is selected and has parameters, otherwise from the core
        /// default task. Missing values become 0.
        /// </summary>
        private void AddHorizontalScrollTask(GestureActionGroup agSelOpt, ActionGroup actGrp, GestureActionGroup gag)
        {
            if (actGrp.Id.Equals("thumbwheelhorzscroll"))
            {
                // Example: stored parameters of min 1, max 11, int 1 and val 8 open the slider at
                // 8 instead of the default task's value.
                if (agSelOpt == gag && _actionGesture.Task.TaskParameters != null)
                {
                    HssMin = _actionGesture.Task.TaskParameters.HorScrollMin.HasValue ? (int)_actionGesture.Task.TaskParameters.HorScrollMin : 0;
                    HssMax = _actionGesture.Task.TaskParameters.HorScrollMax.HasValue ? (int)_actionGesture.Task.TaskParameters.HorScrollMax : 0;
                    HssInt = _actionGesture.Task.TaskParameters.HorScrollInt.HasValue ? (int)_actionGesture.Task.TaskParameters.HorScrollInt : 0;
                    HssVal = _actionGesture.Task.TaskParameters.HorScrollVal.HasValue ? (int)_actionGesture.Task.TaskParameters.HorScrollVal : 0;
                }
                else
                {
                    // Matches the core task to the group's first action only, and reads that
                    // task's parameters.
                    foreach (Task configurableOption in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                    {
                        if (configurableOption.TaskId == actGrp.Actions[0].TaskId)
                        {
                            HssMin = configurableOption.TaskParameters.HorScrollMin.HasValue ? (int)configurableOption.TaskParameters.HorScrollMin : 0;
                            HssMax = configurableOption.TaskParameters.HorScrollMax.HasValue ? (int)configurableOption.TaskParameters.HorScrollMax : 0;
                            HssInt = configurableOption.TaskParameters.HorScrollInt.HasValue ? (int)configurableOption.TaskParameters.HorScrollInt : 0;
                            HssVal = configurableOption.TaskParameters.HorScrollVal.HasValue ? (int)configurableOption.TaskParameters.HorScrollVal : 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the localized description of the category whose Id equals groupName, or
        /// groupName itself when it is blank or no category matches, so unknown groups still show
        /// their raw id.
        /// </summary>
        private string GetLocalisedCategory(string groupName)
        {
            if (!string.IsNullOrWhiteSpace(groupName))
            {
                foreach (CategoryDescription catDesc in _parentView.CoreWindow.CoreModel.Descriptions.CategoriDescriptions)
                {
                    if (catDesc.Id == groupName)
                    {
                        return catDesc.Description;
                    }
                }
            }
            return groupName;
        }

        /// <summary>
        /// Measures the configurable areas while they are still laid out, hides them, shows the one
        /// the current option needs, and only then starts the fade-in.
        /// </summary>
        private void ActionThumbwheelHandlerControl_Loaded(object sender, RoutedEventArgs e)
        {
            double mostRequiredHeight = 0;

            // Forces a layout pass so ActualHeight is valid for each area before it is read and
            // hidden.
            UpdateLayout();

            _keyHeight = KeystrokeArea.ActualHeight;
            if (_keyHeight > mostRequiredHeight)
            {
                mostRequiredHeight = _keyHeight;
            }
            // Each area is hidden right after its height is stored; hiding first would report no
            // size for it.
            KeystrokeArea.Hide();

            _folderHeight = FolderLaunchArea.ActualHeight;
            if (_folderHeight > mostRequiredHeight)
            {
                mostRequiredHeight = _folderHeight;
            }
            FolderLaunchArea.Hide();

            _fileHeight = FileLaunchArea.ActualHeight;
            if (_fileHeight > mostRequiredHeight)
            {
                mostRequiredHeight = _fileHeight;
            }
            FileLaunchArea.Hide();

            _webHeight = WebLaunchArea.ActualHeight;
            if (_webHeight > mostRequiredHeight)
            {
                mostRequiredHeight = _webHeight;
            }
            WebLaunchArea.Hide();

            _hssHeight = HorScrollSpeedArea.ActualHeight;
            if (_hssHeight > mostRequiredHeight)
            {
                mostRequiredHeight = _hssHeight;
            }
            HorScrollSpeedArea.Hide();

            // The double-tap list's desired height also counts toward the tallest required height.
            if (HandlerOptionsList.DesiredSize.Height > mostRequiredHeight)
            {
                mostRequiredHeight = HandlerOptionsList.DesiredSize.Height;
            }

            // Height left over after the tallest area; for example an ActualHeight of 500 with a
            // tallest area of 320 gives 180.
            _extraHeight = ActualHeight - mostRequiredHeight;
            // Fixes the list at its measured height plus one pixel.
            HandlerOptionsList.Height = HandlerOptionsList.DesiredSize.Height + 1;

            // Passing true picks the Immediate storyboards and places the margin without
            // animation.
            UpdateConfigurableAreas(true);

            ScrollViewer sv = ScrollHelper.GetScrollViewer(HandlerOptionsList) as ScrollViewer;
            // IndexOf returns -1 when nothing is selected, which fails the test below and skips
            // scrolling.
            int scrollIndex = HandlerOptions.IndexOf((HandlerOption)HandlerOptionsList.SelectedItem);
            // Keeps the selected option in view by scrolling six entries above it; for example
            // index 10 gives offset 4, while indexes up to 6 leave the list at the top.
            if (sv != null && scrollIndex > 6)
            {
                sv.ScrollToVerticalOffset(scrollIndex - 6);
            }

            // Only perform the fade animation now that we're done the opening logic
            Storyboard openStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
            // Without a FadeInStoryboard resource the control is shown at once at full opacity.
            if (openStoryboard != null)
            {
                openStoryboard.Begin();
            }
            else
            {
                Opacity = 1;
            }
        }

        /// <summary>
        /// Decides which configurable area to show, the width to aim for and the storyboard key,
        /// then starts that storyboard and repositions the control. With true it shows areas and
        /// jumps into place, with false it fades and animates.
        /// </summary>
        private void UpdateConfigurableAreas(bool initialPositioning)
        {
            // The default key depends on double-tap mode and on whether this is the first
            // placement; the branches below may replace it.
            string resourceKey = _hasDoubleTap ?
                (initialPositioning ? "ImmediateToThinStoryboard" : "TransitionToThinStoryboard") :
                (initialPositioning ? "ImmediateToProgressiveOnlyStoryboard" : "TransitionToProgressiveOnlyStoryboard");

            // 390 is the width of the plain option list; wider layouts override it below.
            _targetWidth = 390;

            // In double-tap mode the selected handler option decides which launcher or keystroke
            // area is shown.
            if (_hasDoubleTap)
            {
                // Get the currently selected option and display the necessary control to configure it
                HandlerOption handlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
                // Returns before any storyboard or positioning runs when no handler option is
                // selected.
                if (handlerOption == null) { return; }

                DoubleTapOptionsGrid.Visibility = Visibility.Visible;

                // Every area fades out first so only the one chosen by the switch stays visible.
                KeystrokeArea.FadeOut();
                FolderLaunchArea.FadeOut();
                FileLaunchArea.FadeOut();
                WebLaunchArea.FadeOut();


                // Cleared here and set again only for the plain program-launch case further down.
                _isProgramLaunch = false;
                switch (handlerOption.ConfigurableOption)
                {
                    case ConfigurableOptions.KeySelect:
                        // Options that need an input area widen the control to 890 with the Wide
                        // storyboard.
                        _targetWidth = 890;
                        resourceKey = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";
                        if (initialPositioning)
                        {
                            KeystrokeArea.Show();
                        }
                        else
                        {
                            KeystrokeArea.FadeIn();
                        }

                        // Shows the stored key combination as text; the hint stays visible only
                        // while that text is empty.
                        TaskParamKeystrokeToStringConverter keystrokeConverter = new TaskParamKeystrokeToStringConverter();
                        KeystrokeTextbox.TextBoxText = (string)keystrokeConverter.Convert(handlerOption.AssociatedTask.TaskParameters, typeof(string), string.Empty, null);
                        KeyStrokeHint.Visibility = string.IsNullOrEmpty(KeystrokeTextbox.TextBoxText) ? Visibility.Visible : Visibility.Hidden;
                        break;

                    case ConfigurableOptions.FolderLaunch:
                        _targetWidth = 890;
                        resourceKey = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";
                        if (initialPositioning)
                        {
                            FolderLaunchArea.Show();
                        }
                        else
                        {
                            FolderLaunchArea.FadeIn();
                        }

                        FolderNameTextbox.Text = handlerOption.AssociatedTask.TaskParameters.Executable;
                        break;

                    case ConfigurableOptions.FileLaunch:
                        _targetWidth = 890;
                        resourceKey = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                        // File-launch tasks may open a file, a folder or a program; OpenFile is
                        // tested first, then OpenFolder, and anything else is treated as a program
                        // launch.
                        if (handlerOption.AssociatedTask.TaskParameters.OpenFile.HasValue && handlerOption.AssociatedTask.TaskParameters.OpenFile.Value)
                        {
                            if (initialPositioning)
                            {
                                FileLaunchArea.Show();
                            }
                            else
                            {
                                FileLaunchArea.FadeIn();
                            }
                            FileNameTextbox.Text = handlerOption.AssociatedTask.TaskParameters.Executable;
                            FileNameHint.Visibility = string.IsNullOrEmpty(FileNameTextbox.Text) ? Visibility.Visible : Visibility.Hidden;
                        }
                        else if (handlerOption.AssociatedTask.TaskParameters.OpenFolder.HasValue && handlerOption.AssociatedTask.TaskParameters.OpenFolder.Value)
                        {
                            if (initialPositioning)
                            {
                                FolderLaunchArea.Show();
                            }
                            else
                            {
                                FolderLaunchArea.FadeIn();
                            }
                            FolderNameTextbox.Text = handlerOption.AssociatedTask.TaskParameters.Executable;
                        }
                        else
                        {
                            // The program case uses the file area but marks _isProgramLaunch so
                            // the browse dialog filters to executables.
                            if (initialPositioning)
                            {
                                FileLaunchArea.Show();
                            }
                            else
                            {
                                FileLaunchArea.FadeIn();
                            }
                            FileNameTextbox.Text = handlerOption.AssociatedTask.TaskParameters.Executable;
                            FileNameHint.Visibility = string.IsNullOrEmpty(FileNameTextbox.Text) ? Visibility.Visible : Visibility.Hidden;
                            _isProgramLaunch = true;
                        }
                        break;

                    case ConfigurableOptions.WebLaunch:
                        _targetWidth = 890;
                        resourceKey = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";
                        if (initialPositioning)
                        {
                            WebLaunchArea.Show();
                        }
                        else
                        {
                            WebLaunchArea.FadeIn();
                        }

                        WebAddressTextbox.Text = handlerOption.AssociatedTask.TaskParameters.WebUrl;
                        WebAddressHint.Visibility = string.IsNullOrEmpty(WebAddressTextbox.Text) ? Visibility.Visible : Visibility.Hidden;
                        break;
                }
            }
            else
            {
                // Thumbwheel mode: the double-tap grid is removed from layout and only the
                // progressive list and an optional custom-key area remain.
                DoubleTapOptionsGrid.Visibility = Visibility.Collapsed;

                GestureActionGroup g = ProgressiveOptionsList.SelectedItem as GestureActionGroup;

                // The left/right area fades out first and fades back in below only when the
                // custom-key option is selected.
                LeftRightKeystrokeArea.FadeOut();

                // The custom-key option uses a mid width of 645 for the left and right keystroke
                // boxes.
                if (g.Name.Equals("thumbwheelcustomkey"))
                {
                    _targetWidth = 645;
                    resourceKey = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";

                    if (g.Name.Equals("thumbwheelcustomkey") && g.GestureAction != null)
                    {
                        // The task is copied so reading its parameters does not touch the option's
                        // stored task.
                        Task t = g.GestureAction.Task.Copy();
                        tempCustomKeyParams = new TaskParams();

                        // On first placement the boxes start from the stored parameters; on later
                        // visits the working parameters start empty.
                        if (initialPositioning)
                        {
                            LeftRightKeystrokeArea.Show();
                            tempCustomKeyParams = t.TaskParameters.Copy();
                        }
                        else
                        {
                            LeftRightKeystrokeArea.FadeIn();

                            // Leaving with both boxes filled saves the model before the boxes are
                            // redrawn from the working parameters.
                            if(!string.IsNullOrWhiteSpace(RightKeystrokeTextbox.TextBoxText) && !string.IsNullOrWhiteSpace(LeftKeystrokeTextbox.TextBoxText))
                            {
                                DeviceFactory.SerializeDevice(_model, _profileGuid);
                            }
                        }

                        // Left keys come from the main key fields and right keys from the Right
                        // fields of the same TaskParams, through two different converters.
                        TaskParamKeystrokeToStringConverter keystrokeConverter = new TaskParamKeystrokeToStringConverter();
                        LeftKeystrokeTextbox.TextBoxText = (string)keystrokeConverter.Convert(tempCustomKeyParams, typeof(string), string.Empty, null);

                        RightTaskParamKeystrokeToStringConverter rightKeystrokeConverter = new RightTaskParamKeystrokeToStringConverter();
                        RightKeystrokeTextbox.TextBoxText = (string)rightKeystrokeConverter.Convert(tempCustomKeyParams, typeof(string), string.Empty, null);

                    }                    
                }
                else
                {
                    resourceKey = "TransitionToProgressiveOnlyStoryboard";
                }
            }

            // Once we know which storyboard to choose - start the animation
            Storyboard storyboard = TryFindResource(resourceKey) as Storyboard;
            // A missing storyboard resource skips the size animation, but positioning still runs.
            if (storyboard != null)
            {
                storyboard.Begin();
            }

            // Positioning runs last so it uses the _targetWidth chosen above.
            PositionElement(initialPositioning);
        }

        /// <summary>
        /// Places the control relative to _source. The strategy is fixed to AbsoluteTopRight here,
        /// so the control is aligned to the top right with the source's PositionDistance as margin;
        /// the RightTopInner branch fits _targetWidth beside the source instead. The control is
        /// made visible at the end.
        /// </summary>
        private void PositionElement(bool initialPositioning)
        {
            // Calculate and set the position of the control based on _source's position on the parent continer and the _targetWidth we're trying to fit into.
            PositioningStrategy strategy = PositioningStrategy.AbsoluteTopRight;
            // Only the distance is read from the attached properties; the strategy is set locally
            // just above.
            Thickness distance = GetPositionDistance(_source);

            // The Absolute branches set Margin directly without animation; the inner branch goes
            // through AnimateMargin.
            switch (strategy)
            {
                case PositioningStrategy.AbsoluteTopRight:
                    HorizontalAlignment = HorizontalAlignment.Right;
                    VerticalAlignment = VerticalAlignment.Top;
                    Margin = distance;
                    break;
                case PositioningStrategy.AbsoluteTopLeft:
                    HorizontalAlignment = HorizontalAlignment.Left;
                    VerticalAlignment = VerticalAlignment.Top;
                    Margin = distance;
                    break;
                case PositioningStrategy.RightTopInner:
                default:
                    // Space to the right of the source; for example a parent width of 1200, a
                    // source at left 300 and width 200, and a distance of 0 give 700.
                    double distanceFromRightOfParent = _parentView.Actual.ActualWidth - _source.Margin.Left - _source.ActualWidth - distance.Left;
                    double distanceFromLeftOfParent = _source.Margin.Left - distance.Left;
                    double newTop = _source.Margin.Top + distance.Top;
                    // Right side is tried first: with 700 free, a width of 390 fits and the left
                    // margin becomes 300 + 200 + 0 = 500.
                    if (_targetWidth <= distanceFromRightOfParent)
                    {
                        HorizontalAlignment = HorizontalAlignment.Left;
                        // Within this branch _targetWidth is at most the free space, so the second
                        // margin, directly to the right of the source, is the one used.
                        _targetMargin = _targetWidth > distanceFromRightOfParent
                            ? new Thickness(_parentView.Actual.ActualWidth - _targetWidth, newTop, 0, 0)
                            : new Thickness(_source.Margin.Left + _source.ActualWidth + distance.Left, newTop, 0, 0);
                        AnimateMargin(initialPositioning);
                    }
                    else if (_targetWidth <= distanceFromLeftOfParent)
                    {
                        // Left side next: the control ends at the source's left edge minus the
                        // distance; a source at left 900 with a width of 390 gives a left margin
                        // of 510.
                        HorizontalAlignment = HorizontalAlignment.Left;
                        _targetMargin = _targetWidth > distanceFromLeftOfParent
                            ? new Thickness(0, newTop, 0, 0)
                            : new Thickness(distanceFromLeftOfParent - _targetWidth, newTop, 0, 0);
                        AnimateMargin(initialPositioning);
                    }
                    else
                    {
                        // When neither side has room, for example 890 wide with 700 on the right
                        // and 300 on the left, the control is centered at the same top.
                        HorizontalAlignment = HorizontalAlignment.Center;
                        Margin = new Thickness(0, newTop, 0, 0);
                    }

                    break;
            }

            // The constructor hides the control, so this is the point at which it first appears.
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Moves the control to _targetMargin: instantly on first placement, otherwise over 250 ms.
        /// </summary>
        private void AnimateMargin(bool initialPositioning)
        {
            if (initialPositioning)
            {
                Margin = _targetMargin;
                return;
            }
            // A running animation is stopped and its current value stored as the local Margin, so
            // the new animation starts where the old one stopped.
            if (_isMarginAnimating)
            {
                Thickness currentMargin = Margin;
                _marginStoryboard.Stop();
                _marginStoryboard.Remove();
                _marginStoryboard = null;
                Margin = currentMargin;
            }
            // The flag lets the next call know a storyboard is active and must be stopped first.
            _isMarginAnimating = true;
            _marginStoryboard = new Storyboard();
            // With only a To value the animation starts from the current Margin.
            ThicknessAnimation marginAnimation = new ThicknessAnimation(_targetMargin, TimeSpan.FromMilliseconds(250));
            Storyboard.SetTarget(marginAnimation, this);
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(Control.MarginProperty));
            _marginStoryboard.Children.Add(marginAnimation);
            _marginStoryboard.Completed += _marginStoryboard_Completed;
            _marginStoryboard.Begin();
        }

        /// <summary>
        /// Once the animation ends, its storyboard is removed and the target is written as a local
        /// value, so the margin stays put after the animated value is released.
        /// </summary>
        private void _marginStoryboard_Completed(object sender, EventArgs e)
        {
            _isMarginAnimating = false;
            _marginStoryboard.Completed -= _marginStoryboard_Completed;
            _marginStoryboard.Remove();
            _marginStoryboard = null;
            Margin = _targetMargin;
        }

        /// <summary>
        /// Saves the launcher path or URL typed in tb into the tap gesture as a new Task built from
        /// the selected handler option, then serializes the model and notifies the manager. Blank
        /// text, a missing option or a null _tapGesture skip the save.
        /// </summary>
        private void UpdateFileLauncherTask(TextBox tb)
        {
            // Blank input is never saved, so clearing a box keeps the previous task.
            if (string.IsNullOrWhiteSpace(tb.Text))
            {
                return;
            }

            HandlerOption handlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            // Only the double-tap path has a handler option and tap gesture to write into.
            if (handlerOption == null || _tapGesture == null) { return; }

            TaskParams taskParams = new TaskParams();
            // Web tasks store a URL; folder launchers, and file launchers set to open a folder,
            // store the path as both FolderName and Executable; anything else stores only
            // Executable.
            if (handlerOption.AssociatedTask.TaskClass.Equals("openwebpage"))
            {
                taskParams.WebUrl = tb.Text;
            }
            else if (handlerOption.AssociatedTask.TaskClass.Equals("folderlauncher")
                || (handlerOption.AssociatedTask.TaskClass.Equals("filelauncher") && handlerOption.AssociatedTask.TaskParameters.OpenFolder.HasValue && handlerOption.AssociatedTask.TaskParameters.OpenFolder.Value))
            {
                taskParams.FolderName = taskParams.Executable = tb.Text;
            }
            else
            {
                taskParams.Executable = tb.Text;
            }
            // Flags are copied from the option's task so the new parameters keep its open-file,
            // open-folder, lookup and configure settings.
            taskParams.Configure = handlerOption.AssociatedTask.TaskParameters.Configure;
            taskParams.LookUpPath = handlerOption.AssociatedTask.TaskParameters.LookUpPath;
            taskParams.OpenFile = handlerOption.AssociatedTask.TaskParameters.OpenFile;
            taskParams.OpenFolder = handlerOption.AssociatedTask.TaskParameters.OpenFolder;
            
            // A fresh Task is built so the option's AssociatedTask is not changed by the edit.
            Task assigned = new Task();
            assigned.TaskId = handlerOption.AssociatedTask.TaskId;
            assigned.TaskClass = handlerOption.AssociatedTask.TaskClass;
            assigned.TaskHandler = handlerOption.AssociatedTask.TaskHandler;
            assigned.TaskParameters = taskParams;

            // The model is serialized before the manager is told, so the notification follows the
            // saved data.
            _tapGesture.Task = assigned;
            DeviceFactory.SerializeDevice(_model, _profileGuid);
            // The tap gesture id is sent as a ushort along with the feature id.
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, _featureId, (ushort)_tapGesture.Id, _profileGuid);
        }

        /// <summary>
        /// Moves keyboard focus off fe by walking up to its nearest focusable ancestor and making
        /// that the focused element of fe's focus scope; with no focusable ancestor, null is set,
        /// clearing the scope's focused element.
        /// </summary>
        private void BlurElement(FrameworkElement fe)
        {
            // The element has to be focusable
            FrameworkElement parent = fe.Parent as FrameworkElement;
            while (parent != null && parent != null && !parent.Focusable)
            { parent = parent.Parent as FrameworkElement; }
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(fe), parent);
        }


        /// <summary>
        /// Returns the launcher box of the visible area, checked in the order keystroke, folder,
        /// file, web. A visible keystroke area returns null because it holds no TextBox to save.
        /// </summary>
        public TextBox GetActiveTextBox()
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

        /// <summary>
        /// Saves the launcher text of the currently visible area, if any.
        /// </summary>
        public void Save()
        {
            Save(GetActiveTextBox());
        }

        /// <summary>
        /// A null tb falls back to the active box; when there is none nothing is saved.
        /// </summary>
        internal void Save(TextBox tb)
        {
            if (tb == null)
            {
                tb = GetActiveTextBox();
            }
            if (tb == null)
            {
                return;
            }

            UpdateFileLauncherTask(tb);
        }

        /// <summary>
        /// Releases what the control attached: key handlers, the key hook, both timers and the
        /// HssVal watcher, then drops references and clears both option lists. After this the
        /// control no longer reaches the model or host view.
        /// </summary>
        public void CleanUp()
        {
            // Removing handlers and disabling the hook stops any pending key capture from reaching
            // this control.
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();

            // Each timer is stopped and unhooked so no tick runs after the references below are
            // cleared.
            if (_configurableTimer != null)
            {
                _configurableTimer.Stop();
                _configurableTimer.Tick -= _configurableTimer_Tick;
                _configurableTimer = null;
            }
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= _timer_Tick;
                _timer = null;
            }
            // Uses the same delegate stored in the constructor so the descriptor registration is
            // actually removed.
            if (_hssValChanged != null)
            {
                DependencyPropertyDescriptor.FromProperty(HssValProperty, typeof(ActionThumbwheelHandlerControl))?.RemoveValueChanged(this, _hssValChanged);
                _hssValChanged = null;
            }
            // Cleared after the timers so no tick can use them, and before the lists are emptied.
            _parentView = null;
            _source = null;
            HandlerOptions.Clear();
            ProgressiveOptions.Clear();
            DataContext = null;
        }

        /// <summary>
        /// Closes the popup: marks it as being killed and plays FadeOutStoryboard; the completion
        /// handler then tells the host and runs CleanUp.
        /// </summary>
        public void Kill()
        {
            _isBeingKilled = true;
            Storyboard closeStoryboard = TryFindResource("FadeOutStoryboard") as Storyboard;
            if (closeStoryboard != null)
            {
                closeStoryboard.Begin();
            }
            else
            {
                // Without a storyboard the control is hidden at once and the completion handler is
                // called directly with null arguments.
                Opacity = 0;
                FadeOutStoryboard_Completed(null, null);
            }
        }

        /// <summary>
        /// Runs teardown only after Kill; a fade-out completing for any other reason does nothing.
        /// </summary>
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
        #endregion

        #region Height Animation

        /// <summary>
        /// Animates the options list to its MaxHeight. A running height animation is stopped first
        /// and its current height kept, so the new animation starts from there.
        /// </summary>
        private void CalculateHeight()
        {
            if (_isHeightAnimating)
            {
                // Read before stopping, since the animated value is lost once the storyboard is
                // removed.
                double height = ProgressiveOptionsList.Height;
                _heightStoryboard.Stop();
                _heightStoryboard.Completed -= new EventHandler(HeightStoryboard_Completed);
                _heightStoryboard.Remove();
                _heightStoryboard = null;
                ProgressiveOptionsList.Height = height;
                // Clearing the animation on Height lets the stored local value take effect.
                ProgressiveOptionsList.BeginAnimation(ListBox.HeightProperty, null);
            }

            // The target is always MaxHeight.
            _targetHeight = ProgressiveOptionsList.MaxHeight;
            AnimateHeight();
        }

        /// <summary>
        /// Starts a 350 ms cubic ease-in-out on the options list's Height toward _targetHeight; the
        /// completion handler finalizes it.
        /// </summary>
        private void AnimateHeight()
        {
            _isHeightAnimating = true;
            _heightStoryboard = new Storyboard();
            DoubleAnimation heightAnimation = new DoubleAnimation(_targetHeight, TimeSpan.FromMilliseconds(350));
            Storyboard.SetTarget(heightAnimation, ProgressiveOptionsList);
            Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(Control.HeightProperty));
            CubicEase ease = new CubicEase();
            ease.EasingMode = EasingMode.EaseInOut;
            heightAnimation.EasingFunction = ease;
            _heightStoryboard.Completed += new EventHandler(HeightStoryboard_Completed);
            _heightStoryboard.Children.Add(heightAnimation);
            _heightStoryboard.Begin();
        }

        /// <summary>
        /// Removes the finished storyboard and writes _targetHeight as a local value so the list
        /// keeps that height afterward.
        /// </summary>
        private void HeightStoryboard_Completed(object sender, EventArgs e)
        {
            _isHeightAnimating = false;
            _heightStoryboard.Stop();
            _heightStoryboard.Completed -= new EventHandler(HeightStoryboard_Completed);
            _heightStoryboard.Remove();
            _heightStoryboard = null;
            ProgressiveOptionsList.Height = _targetHeight;
        }


        #endregion

        #region Events

        /// <summary>
        /// Handles a double-tap option pick: redraws the configurable area, and for options that
        /// need no input saves the option's task into the tap gesture and notifies the manager.
        /// </summary>
        private void HandlerOptionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection change only clears _isInitializing, so the initial selection is
            // not saved.
            if (this._isInitializing)
            {
                this._isInitializing = false;
                return;
            }

            // Switching options ends any pending keystroke capture by removing its handlers and
            // disabling the key hook.
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();

            HandlerOption handlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            if (handlerOption == null)
            {
                return;
            }

            // The area is redrawn before the save checks, so it updates even when nothing is saved
            // below.
            UpdateConfigurableAreas(false);

            // Without the host, source, feature or tap gesture there is nothing to save into.
            if (_parentView == null || _source == null || _curFeature == null || _tapGesture == null)
            {
                return;
            }

            // Configurable options are saved later by their text box, timer or dialog, not by the
            // selection itself.
            if (handlerOption.ConfigurableOption != ConfigurableOptions.None)
            {
                return;
            }

            // The option's task object itself becomes the tap gesture's task, unlike the launcher
            // path which builds a new Task.
            _tapGesture.Task = handlerOption.AssociatedTask;

            DeviceFactory.SerializeDevice(_model, _profileGuid);
            // Analytics failures are caught and traced so they do not stop the notification below;
            // the model is already serialized before this point.
            try
            {
                string appName = "";

                if(_parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid) != null)
                {
                    appName = _parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid).Executable.ToLower();
                }

                GarlanixAnalytics.UIToAnalytics.AddEvent(
                 "button_remap",                               //eventname          :
                 _model.DeviceId.ToString("x"),                //DevicePID1         :
                 _source.Tag.ToString(),                       //ControlNameDetail1 :
                 "",                                           //ControlNameDetail2 : 
                 handlerOption.AssociatedTask.TaskIdAsHexString,   //ControlValueDetail1:
                 appName,                                      //ControlValueDetail2:
                 new ExtIDDeviceExtraInfo(_model.ExtendedId)   // extra information
                 );
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError(string.Format("[Analytics] Error in adding event for button remap. Error:{0}", ex.ToString()));
            }

            // Sent last, after the model is saved, with the tap gesture id as a ushort.
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, _featureId, (ushort)_tapGesture.Id, _profileGuid);
            IsApplyTaskButtonActive = true;
        }

        /// <summary>
        /// Handles a thumbwheel option pick: skips the first one, redraws the area, and saves the
        /// new gesture unless the option is the custom key.
        /// </summary>
        private void ProgressiveOptionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GestureActionGroup d = ProgressiveOptionsList.SelectedItem as GestureActionGroup;
            if (d == null) { return; }

            // The first non-null selection only clears _isProgInitializing; a null selection
            // returns before the flag is touched.
            if (_isProgInitializing)
            {
                _isProgInitializing = false;
                return;
            }

            UpdateConfigurableAreas(false);

            // Edge case for custom key: dont update model with custom key until we have 2 custom keys set
            if (d.Name.Equals("thumbwheelcustomkey"))
            {
                // The custom key is saved by the left/right capture handlers once both boxes are
                // filled, not here.
                return;
            }

            UpdateDeviceModelWithNewGesture();
            // Marked handled so the selection change does not bubble to ancestor handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Writes the selected thumbwheel option into _actionGesture: copies the matching core task
        /// (the last match wins), uses the working custom-key parameters for the custom key, and
        /// uses the option's own task for plugin options. Then saves and notifies with gesture id
        /// 0.
        /// </summary>
        private void UpdateDeviceModelWithNewGesture()
        {
            GestureActionGroup d = ProgressiveOptionsList.SelectedItem as GestureActionGroup;
            if (d == null) { return; }

            bool remapEventSent = false;
            // Action groups are matched to the option name ignoring case; tasks are matched by
            // TaskId.
            foreach (ActionGroup action in _parentView.CoreWindow.Actual.CoreModel.Defaults.ActionGroups)
            {
                if (action.Id.Equals(d.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (TaskAction taskAction in action.Actions)
                    {
                        foreach (Task opTask in _parentView.CoreWindow.Actual.CoreModel.Defaults.Tasks)
                        {
                            if (opTask.TaskId == taskAction.TaskId && !_isProgInitializing)
                            {
                                // Copying keeps the shared core default task from being changed
                                // through the gesture.
                                _actionGesture.Task = opTask.Copy();
                                if (d.Name.Equals("thumbwheelcustomkey"))
                                {
                                    // Custom key takes the keys captured in the boxes rather than
                                    // the default task's parameters.
                                    _actionGesture.Task.TaskParameters = tempCustomKeyParams.Copy();
                                }

                                // Sends only one remap event even when several tasks match.
                                if (!remapEventSent)
                                {
                                    string appName = "";

                                    if (_parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid) != null)
                                    {
                                        appName = _parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid).Executable.ToLower();
                                    }

                                    GarlanixAnalytics.UIToAnalytics.AddEvent(
                                        _isDuoLink ? "button_remap_duolink" : "button_remap",   //eventname          :
                                        _model.DeviceId.ToString("x"),          //DevicePID1         :
                                        _source.Tag.ToString(),                 //ControlNameDetail1 :
                                        "",                                     //ControlNameDetail2 : 
                                        _actionGesture.Task.TaskIdAsHexString,  //ControlValueDetail1:
                                        appName,                                //ControlValueDetail2:
                                        new ExtIDDeviceExtraInfo(_parentView.ExtendedId)   // extra information
                                        );
                                    remapEventSent = true;
                                }
                            }
                        }
                    }
                }
            }

            // Plugin tasks are not in the core tables, so their own task replaces whatever the
            // loop above set.
            if (d.IsPluginTask)
            {
                _actionGesture.Task = d.GestureAction.Task.Copy();
            }

            // The option name becomes the gesture Id, which is what SetupTaskLists compares when
            // the control is reopened.
            _actionGesture.Id = d.Name;

            // for edge case, for left and right keystroke
            if (d.Name.Equals("thumbwheelcustomkey") && RightKeystrokeTextbox.TextBoxText != "" && LeftKeystrokeTextbox.TextBoxText != "")
            {
                // The app name is the profile's executable in lower case, or "global" for the
                // device-wide model.
                string appName = "";

                if (_parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid) != null)
                {
                    appName = _parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid).Executable.ToLower();
                }
                else
                {
                    appName = "global";
                }

                GarlanixAnalytics.UIToAnalytics.AddEvent("ui",
                    "thumbwheel_keystroke_assignment",    //eventname          :
                    appName,                              //UITarget			:
                    AnalyticsStrings.GetUDID(_model.DeviceId, "0"),  //UISource			:
                    "",                                   //UIControl			:
                    "",                                   //AdditionalInfo		:
                    new ThumbWheelKeyStrokeAssignmentExtraInfo(RightKeystrokeTextbox.TextBoxText, LeftKeystrokeTextbox.TextBoxText));  // extra information

            }

            DeviceFactory.SerializeDevice(_model, _profileGuid);
            // The feature-level notification uses gesture id 0, unlike the tap-gesture path which
            // sends the tap gesture's id.
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, (ushort)_curFeature.FeatureId, (ushort)0, _profileGuid);
            IsApplyTaskButtonActive = true;
        }


        /// <summary>
        /// Debounces HssVal changes: the first change only clears _isHorScrSliderInitializing, and
        /// each later change restarts a 350 ms timer so only the last value is saved.
        /// </summary>
        protected void ResetChangeTimer()
        {
            // Skips the HssVal change made while AddHorizontalScrollTask loads the slider during
            // setup.
            if (_isHorScrSliderInitializing)
            {
                _isHorScrSliderInitializing = false;
                return;
            }

            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += new EventHandler(_timer_Tick);
                _timer.Interval = TimeSpan.FromMilliseconds(350);
            }

            // Stopping and restarting resets the countdown; dragging from 6 to 9 within 200 ms
            // gives one save 350 ms after the last change.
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

        /// <summary>
        /// Saves the slider value once: finds the selected option's core task, copies it with
        /// HorScrollVal set to HssVal, stores it in _actionGesture and serializes the model.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped at once so each burst of changes produces exactly one save.
            _timer.Stop();
            _timer.IsEnabled = false;

            GestureActionGroup d = ProgressiveOptionsList.SelectedItem as GestureActionGroup;
            if (d == null) { return; }

            // With several matching tasks the last copy is the one kept in _actionGesture.
            foreach (ActionGroup action in _parentView.CoreWindow.Actual.CoreModel.Defaults.ActionGroups)
            {
                if (action.Id.Equals(d.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (TaskAction taskAction in action.Actions)
                    {
                        foreach (Task opTask in _parentView.CoreWindow.Actual.CoreModel.Defaults.Tasks)
                        {
                            if (opTask.TaskId == taskAction.TaskId)
                            {
                                Task t = opTask.Copy();
                                // The int slider value is stored as a nullable uint; for example
                                // HssVal 9 becomes HorScrollVal 9.
                                t.TaskParameters.HorScrollVal = (uint?)HssVal;
                                _actionGesture.Task = t;
                            }
                        }
                    }
                }
            }
            _actionGesture.Id = d.Name;

            DeviceFactory.SerializeDevice(_model, _profileGuid);
            // Notifies the manager with the feature id and gesture id 0, the same as
            // UpdateDeviceModelWithNewGesture.
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, (ushort)_curFeature.FeatureId, (ushort)0, _profileGuid);
        }

        /// <summary>
        /// Opens the apply-to-all-profiles modal with the thumbwheel's current gesture action, then
        /// closes this popup.
        /// </summary>
        private void ApplyTaskToAllButton_Click(object sender, RoutedEventArgs e)
        {
            GestureAction action = new GestureAction();
            // Reads the gesture again from the model; if no feature matches, an empty
            // GestureAction is sent.
            foreach (Feature feature in _model.Features)
            {
                if (feature.FeatureId == _curFeature.FeatureId)
                {
                    if (_isDuoLink)
                    {
                        action = feature.Configuration.Duolink.ActionGroup;
                    }
                    else
                    {
                        action = feature.Configuration.Standard.ActionGroup;
                    }
                }
            }

            // The parameters carry the device, feature, mode and model so the modal can copy the
            // task to other profiles.
            ApplyAllButtonParameters parameters = new ApplyAllButtonParameters(_parentView.DeviceId, (ushort)_curFeature.FeatureId, _isDuoLink, action, _model);

            _parentView.CoreWindow.ShowModal(ModalTypes.ApplyTaskToAllProfiles, _parentView.CoreWindow.Actual.TryFindResource("Modal:ApplyTaskToAllProfiles") as string, parameters
                                            , _parentView.CoreWindow.Actual.TryFindResource("Modal:ApplyTaskToAllProfilesTitle") as string);
            // The popup closes right after the modal opens.
            Kill();
        }

        /// <summary>
        /// Starts keystroke capture for the double-tap keystroke box: enables the global key hook,
        /// shows the waiting text and attaches key handlers.
        /// </summary>
        private void KeystrokeTextbox_Focused(object sender, RoutedEventArgs e)
        {
            KeyStrokeHint.Visibility = Visibility.Hidden;
            ((App)Application.Current).KeyHookEnable();
            // The waiting text replaces the box text until a key is captured.
            KeystrokeTextbox.TextBoxText = TryFindResource("TaskSelect:KeystrokeWaiting") as string;
            // Remove-then-add keeps each handler attached only once when the box is focused again.
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            KeystrokeTextbox.AddHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
        }

        /// <summary>
        /// Clears the Windows flag on release so a later capture without Win does not record it.
        /// </summary>
        private void KeystrokeTextbox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LWin || e.Key == Key.RWin) { _isWinPressed = false; }
        }

        /// <summary>
        /// Captures one non-modifier key with the current Shift, Alt, Ctrl and Win state, ends the
        /// capture and shows the combination as text.
        /// </summary>
        private void KeystrokeTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Get the actual key
            Key key = e.Key;
            // WPF reports F10 as a system key, so it is read from SystemKey instead of Key.
            if (e.SystemKey == Key.F10)
            {
                key = Key.F10;
            }

            // Filter out single modifier keys -- they are irrelevant because no action can be taken
            List<Key> modKeys = new List<Key>()
                                {
                                    Key.LeftAlt,
                                    Key.LeftCtrl,
                                    Key.LeftShift,
                                    Key.LWin,
                                    Key.RightAlt,
                                    Key.RightCtrl,
                                    Key.RightShift,
                                    Key.RWin,
                                    Key.System
                                };
            // Modifier keys on their own keep capture going; only Win is recorded, because WPF's
            // Shift, Alt and Ctrl state is read when the final key arrives.
            if (modKeys.Contains(key)) { if (key == Key.LWin || key == Key.RWin) { _isWinPressed = true; } return; }

            // We are done capturing user input - continue the program logic
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            // Capture ends here, so later key presses do not overwrite the captured combination.
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();

            // Blur the textbox by setting the keyboard focus to something else
            BlurElement(KeystrokeTextbox);

            // Reset and set the task parameters
            TaskParams taskParam = new TaskParams();
            // The WPF key is converted to a Win32 virtual-key code for TaskParams.
            taskParam.VirtualKey = KeyInterop.VirtualKeyFromKey(key);
            taskParam.Configure = true;
            // Each modifier is tested with a bit mask; for example Ctrl+Shift gives 6, and 6 & 4 =
            // 4, so ShiftKey is true.
            taskParam.ShiftKey = (((int)Keyboard.Modifiers & (int)ModifierKeys.Shift) > 0);
            taskParam.AltKey = (((int)Keyboard.Modifiers & (int)ModifierKeys.Alt) > 0);
            taskParam.CtrlKey = (((int)Keyboard.Modifiers & (int)ModifierKeys.Control) > 0);
            // Win comes from the tracked flag rather than Keyboard.Modifiers.
            taskParam.WinKey = _isWinPressed;
            TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
            // Blank parameters show the TaskSelect:KeystrokeBlank resource text instead.
            KeystrokeTextbox.TextBoxText = (string)converter.Convert(taskParam, typeof(string), TryFindResource("TaskSelect:KeystrokeBlank") as string, null);
            e.Handled = true;
        }

        /// <summary>
        /// Takes a key already decoded outside WPF, from the key hook, and routes it to the focused
        /// right or left box; otherwise it fills the double-tap keystroke box.
        /// </summary>
        public void ExternalKeyFeeder(int vkCode, bool shift, bool control, bool alt, bool win, bool ext)
        {
            // Right is checked before left; whichever box has focus receives the key and the
            // method returns.
            if (RightKeystrokeTextbox.IsFocused)
            {
                SetRightKeystroke(vkCode, shift, control, alt, win, ext);
                return;
            }

            if (LeftKeystrokeTextbox.IsFocused)
            {
                SetLeftKeystroke(vkCode, shift, control, alt, win, ext);
                return;
            }

            // Same capture ending as KeystrokeTextbox_PreviewKeyDown, but with the modifier flags
            // and extended-key flag passed in.
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();

            // Blur the textbox by setting the keyboard focus to something else
            BlurElement(KeystrokeTextbox);

            // Reset and set the task parameters
            TaskParams taskParam = new TaskParams();
            // The virtual-key code is used as given, with no conversion.
            taskParam.VirtualKey = vkCode;
            taskParam.Configure = true;
            taskParam.ExtKey = ext;
            taskParam.ShiftKey = shift;
            taskParam.AltKey = alt;
            taskParam.CtrlKey = control;
            taskParam.WinKey = win;
            TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
            KeystrokeTextbox.TextBoxText = (string)converter.Convert(taskParam, typeof(string), TryFindResource("TaskSelect:KeystrokeBlank") as string, null);
        }

        #region Folder/File/Web Launcher
        /// <summary>
        /// Every 500 ms while a launcher box has focus, saves its text if it changed since the last
        /// save and is not blank.
        /// </summary>
        private void _configurableTimer_Tick(object sender, EventArgs e)
        {
            TextBox tb = GetActiveTextBox();
            if (tb == null) { return; }
            // Comparing with _lastConfigurableValue keeps unchanged text from saving again on each
            // tick.
            if (tb.Text != _lastConfigurableValue && !string.IsNullOrWhiteSpace(tb.Text))
            {
                GarlanixTracer.TraceWarning(string.Format("ActionThumbwheelHandlerControl._configurableTimer_Tick() - TASKSELECT TIMER TICK - Value changed: {0}", tb.Text));
                _lastConfigurableValue = tb.Text;
                UpdateFileLauncherTask(tb);
            }
        }

        /// <summary>
        /// Starts watching a launcher box: attaches the Enter handler, records the current text as
        /// the baseline, and starts or creates the 500 ms timer.
        /// </summary>
        private void OtherTextbox_Focused(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null) { return; }

            // Remove-then-add keeps the Enter handler single when the box is focused again.
            tb.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));
            tb.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));

            // The baseline is the text at focus time, so just focusing a box never triggers a
            // save.
            _lastConfigurableValue = tb.Text;
            // The timer is created once and reused until focus is lost or CleanUp runs.
            if (_configurableTimer == null)
            {
                _configurableTimer = new DispatcherTimer();
                _configurableTimer.Tick += new EventHandler(_configurableTimer_Tick);
                _configurableTimer.Interval = TimeSpan.FromMilliseconds(500);
            }
            _configurableTimer.Start();
        }

        /// <summary>
        /// Stops watching the box, removes its timer and saves its final text.
        /// </summary>
        private void OtherTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null) { return; }

            tb.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));

            // The timer is destroyed, not just stopped, so a new one is made on the next focus.
            if (_configurableTimer != null)
            {
                _configurableTimer.Stop();
                _configurableTimer.Tick -= _configurableTimer_Tick;
                _configurableTimer = null;
            }
            // Final save on leaving the box, so text typed after the last tick is still stored;
            // blank text is not saved.
            UpdateFileLauncherTask(tb);
        }

        /// <summary>
        /// Enter moves focus off the box, which triggers the lost-focus save.
        /// </summary>
        private void OtherTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null || Key.Return != e.Key) { return; }
            BlurElement(tb);
        }


        /// <summary>
        /// Picks a file with the standard open dialog, writes its path into the box and saves it at
        /// once.
        /// </summary>
        private void FileLaunchDialogButton_Click(object sender, RoutedEventArgs e)
        {
            HandlerOption handlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            // Without a selected handler option or tap gesture there is nowhere to save, so the
            // dialog is not opened.
            if (handlerOption == null || _tapGesture == null) { return; }
            FileNameHint.Visibility = Visibility.Hidden;

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DereferenceLinks = true;
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.Multiselect = false;
            dlg.ValidateNames = true;

            // Program-launch options filter to executables and scripts, with an all-files choice
            // kept.
            if (_isProgramLaunch)
            {
                dlg.Filter = "Executable Files (*.exe, *.bat, etc)|*.exe;*.bat;*.cmd|All Files (*.*)|*.*";
            }

            // Show open file dialog box
            bool? result = dlg.ShowDialog(_parentView.CoreWindow as Window);
            // ShowDialog returns a nullable bool, so only an explicit true (OK) saves; cancel or
            // null leaves the box as it was.
            if (true == result)
            {
                FileNameTextbox.Text = dlg.FileName;
                UpdateFileLauncherTask(FileNameTextbox);
                BlurElement(sender as FrameworkElement);
            }
        }

        /// <summary>
        /// Picks a folder through the browse dialog owned by the main window, then writes and saves
        /// the path.
        /// </summary>
        private void FolderLaunchDialogButton_Click(object sender, RoutedEventArgs e)
        {
            BrowseForFolder browser = new BrowseForFolder();
            string fileName = browser.SelectFolder("Choose a folder:", "", ((MainWindow)Application.Current.MainWindow).WindowHandle);
            // Saves only when the dialog reports a result; a null path is shown as empty text.
            if (browser.Result)
            {
                // An empty path is written to the box, but UpdateFileLauncherTask ignores blank
                // text and keeps the old task.
                FolderNameTextbox.Text = string.IsNullOrEmpty(fileName) ? string.Empty : fileName;
                UpdateFileLauncherTask(FolderNameTextbox);
                BlurElement(sender as FrameworkElement);
            }
        }
        #endregion

        #endregion // Events

        #region Keyboard textbox
        /// <summary>
        /// Keyboard navigation for the double-tap option list: Home and End jump to the ends, and a
        /// letter cycles through options whose display name starts with it.
        /// </summary>
        private void KeyHandlerOptionsControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // Don't intefere with other tab presses
            if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Space || e.Key == Key.Tab)
            {
                return;
            }

            // Home and end should go to the appropriate options
            if (e.Key == Key.Home || e.Key == Key.End)
            {
                // End selects the last option; on an empty list this sets index -1, which clears
                // the selection.
                HandlerOptionsList.SelectedIndex = e.Key == Key.Home ? 0 : HandlerOptions.Count - 1;
                HandlerOptionsList.ScrollIntoView(HandlerOptionsList.SelectedItem);
                HandlerOptionsList.UpdateLayout(); // Required since we're setting and focusing on the very next line.
                // The container exists only after the layout update above, so without it the
                // lookup could return null and focus would not move.
                ListBoxItem _listBoxItem = (ListBoxItem)HandlerOptionsList.ItemContainerGenerator.ContainerFromItem(HandlerOptionsList.SelectedItem);
                if (_listBoxItem != null)
                {
                    _listBoxItem.Focus();
                }
                e.Handled = true;
                return;
            }

            // Find the first character of all possible options
            char key = char.ToLowerInvariant(KeyboardHelper.GetCharFromKey(e.Key));
            // Keys with no character, such as function keys, return (char)0 and are ignored.
            if (key == (char)0) { return; }

            // Stays -1 when the current selection does not start with the typed letter.
            int heldIndex = -1;
            // Grab all elements that starts with that character
            List<HandlerOption> foundItems = new List<HandlerOption>();
            foreach (HandlerOption handler in HandlerOptions)
            {
                if (char.ToLowerInvariant(handler.DisplayName[0]) == key)
                {
                    // Track where the pre-selected index is
                    if (handler.Equals(HandlerOptionsList.SelectedItem))
                    {
                        // Records where the current option sits among the matches. With Copy, Cut
                        // and Paste and Copy selected, pressing C picks Cut, and Shift+C wraps
                        // back to Cut as the last match; with no matching selection C picks Copy.
                        heldIndex = foundItems.Count;
                    }
                    foundItems.Add(handler);
                }
            }

            // If none are found, return
            if (foundItems.Count < 1)
            {
                return;
            }

            // Get the next match, or the first if no next match is available
            HandlerOption selOpt = (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift))
                ? (heldIndex < 0
                    ? foundItems.Last()
                    : (heldIndex - 1 < 0 ? foundItems.Last() : foundItems[heldIndex - 1]))
                : (heldIndex < 0
                    ? foundItems[0]
                    : (heldIndex + 1 >= foundItems.Count ? foundItems[0] : foundItems[heldIndex + 1]));
            // Set the selected item to this
            HandlerOptionsList.SelectedItem = selOpt;
            HandlerOptionsList.ScrollIntoView(selOpt);
            HandlerOptionsList.UpdateLayout(); // Required since we're setting and focusing on the very next line.
            ListBoxItem selItem = (ListBoxItem)HandlerOptionsList.ItemContainerGenerator.ContainerFromItem(HandlerOptionsList.SelectedItem);
            if (selItem != null)
            {
                selItem.Focus();
            }
            e.Handled = true;
        }

        #endregion //Keyboard Textbox

        #region Event Handlers

        /// <summary>
        /// Starts capture for the right-turn keystroke box; it also detaches the window's
        /// letter-navigation handler so typed keys do not move the option selection.
        /// </summary>
        private void RightKeystrokeTextbox_Focused(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).KeyHookEnable();
            RightKeystrokeTextbox.TextBoxText = TryFindResource("TaskSelect:KeystrokeWaiting") as string;
            // The navigation handler is attached again when capture ends in
            // RightKeystrokeTextbox_PreviewKeyDown.
            _parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            RightKeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyDown));
            RightKeystrokeTextbox.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyDown));
            RightKeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyUp));
            RightKeystrokeTextbox.AddHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyUp));
            // Signals through the dependency property that a keystroke box is capturing.
            IsKeystrokeBoxFocused = true;
        }

        /// <summary>
        /// Stores a hook-supplied key as the right-turn keystroke: merges it into the working
        /// custom-key parameters, shows it, and saves once the left box is also filled.
        /// </summary>
        void SetRightKeystroke(int vkCode, bool shift, bool control, bool alt, bool win, bool ext)
        {
            // We are done capturing user input - continue the program logic
            RightKeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyDown));
            RightKeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();

            // Blur the textbox by setting the keyboard focus to something else
            BlurElement(RightKeystrokeTextbox);
            IsKeystrokeBoxFocused = false;

            // Reset and set the task parameters
            TaskParams taskParam = new TaskParams();

            // Starting from a copy of the working parameters keeps the left-turn keys already set.
            if (tempCustomKeyParams != null)
            {
                taskParam = tempCustomKeyParams.Copy();
            }

            taskParam.RightVirtualKey = vkCode;
            taskParam.Configure = true;
            taskParam.RightExtKey = ext;
            taskParam.RightShiftKey = shift;
            taskParam.RightAltKey = alt;
            taskParam.RightCtrlKey = control;
            taskParam.RightWinKey = win;
            // The working copy is replaced after each capture, so the next capture on either side
            // builds on it.
            tempCustomKeyParams = taskParam.Copy();

            RightTaskParamKeystrokeToStringConverter converter = new RightTaskParamKeystrokeToStringConverter();
            RightKeystrokeTextbox.TextBoxText = (string)converter.Convert(taskParam, typeof(string), TryFindResource("TaskSelect:KeystrokeBlank") as string, null);

            // The task is copied before its parameters are replaced so the shared task object is
            // not edited.
            _actionGesture.Task = _actionGesture.Task.Copy();
            _actionGesture.Task.TaskParameters = tempCustomKeyParams.Copy();

            // The custom key is saved only once both directions have text; otherwise it waits for
            // the other box.
            if (!string.IsNullOrWhiteSpace(LeftKeystrokeTextbox.TextBoxText))
            {
                GestureActionGroup d = ProgressiveOptionsList.SelectedItem as GestureActionGroup;
                if (d == null) { return; }

                // Updates the selected option's task so UpdateDeviceModelWithNewGesture copies
                // these keys into the model.
                d.GestureAction.Task.TaskParameters = tempCustomKeyParams.Copy();

                UpdateDeviceModelWithNewGesture();
            }
        }

        /// <summary>
        /// Clears the Windows flag on release, as in the other capture boxes.
        /// </summary>
        private void RightKeystrokeTextbox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LWin || e.Key == Key.RWin) { _isWinPressed = false; }
        }

        /// <summary>
        /// Captures the right-turn keystroke from a WPF key event, restores letter navigation on
        /// the window, and saves once the left box is also filled.
        /// </summary>
        private void RightKeystrokeTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Get the actual key
            Key key = e.Key;
            if (e.SystemKey == Key.F10)
            {
                key = Key.F10;
            }

            // Filter out single modifier keys -- they are irrelevant because no action can be taken
            List<Key> modKeys = new List<Key>()
                                {
                                    Key.LeftAlt,
                                    Key.LeftCtrl,
                                    Key.LeftShift,
                                    Key.LWin,
                                    Key.RightAlt,
                                    Key.RightCtrl,
                                    Key.RightShift,
                                    Key.RWin,
                                    Key.System
                                };
            if (modKeys.Contains(key)) { if (key == Key.LWin || key == Key.RWin) { _isWinPressed = true; } return; }

            // We are done capturing user input - continue the program logic
            RightKeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyDown));
            RightKeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();

            // Blur the textbox by setting the keyboard focus to something else
            BlurElement(RightKeystrokeTextbox);
            IsKeystrokeBoxFocused = false;
            // Remove-then-add restores the window's letter-navigation handler exactly once after
            // capture.
            _parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            // Determine whether we need to specify extended system key for Insert, Delete, Home, End, PageUp, PageDown, Arrows, NumLock
            List<Key> numKeys = new List<Key>()
            {
                                                Key.Insert,
                                                Key.Delete,
                                                Key.Home,
                                                Key.End,
                                                Key.Prior,
                                                Key.Next,
                                                Key.Left,
                                                Key.Right,
                                                Key.Up,
                                                Key.Down,
                                                Key.NumLock
            };
            // Insert, Delete, Home, End, Page Up, Page Down, the arrows and Num Lock are flagged
            // as extended keys; any other key clears the flag.
            bool isExtSysKey = numKeys.Contains(key);

            // Reset and set the task parameters
            TaskParams taskParam = new TaskParams();

            if (tempCustomKeyParams != null)
            {
                taskParam = tempCustomKeyParams.Copy();
            }

            // Right-turn keys go into the Right fields, leaving the left-turn fields from the
            // working copy unchanged.
            taskParam.RightVirtualKey = KeyInterop.VirtualKeyFromKey(key);
            taskParam.Configure = true;
            taskParam.RightExtKey = isExtSysKey;
            taskParam.RightShiftKey = (((int)Keyboard.Modifiers & (int)ModifierKeys.Shift) > 0);
            taskParam.RightAltKey = (((int)Keyboard.Modifiers & (int)ModifierKeys.Alt) > 0);
            taskParam.RightCtrlKey = (((int)Keyboard.Modifiers & (int)ModifierKeys.Control) > 0);
            taskParam.RightWinKey = _isWinPressed;
            tempCustomKeyParams = taskParam.Copy();

            RightTaskParamKeystrokeToStringConverter converter = new RightTaskParamKeystrokeToStringConverter();

            RightKeystrokeTextbox.TextBoxText = (string)converter.Convert(taskParam, typeof(string), TryFindResource("TaskSelect:KeystrokeBlank") as string, null);

            _actionGesture.Task = _actionGesture.Task.Copy();
            _actionGesture.Task.TaskParameters = tempCustomKeyParams.Copy();

            if (!string.IsNullOrWhiteSpace(LeftKeystrokeTextbox.TextBoxText))
            {
                GestureActionGroup d = ProgressiveOptionsList.SelectedItem as GestureActionGroup;
                if (d == null) { return; }

                d.GestureAction.Task.TaskParameters = tempCustomKeyParams.Copy();

                UpdateDeviceModelWithNewGesture();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Starts capture for the left-turn keystroke box, mirroring RightKeystrokeTextbox_Focused.
        /// </summary>
        private void LeftKeystrokeTextbox_Focused(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).KeyHookEnable();
            LeftKeystrokeTextbox.TextBoxText = TryFindResource("TaskSelect:KeystrokeWaiting") as string;
            _parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            LeftKeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyDown));
            LeftKeystrokeTextbox.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyDown));
            LeftKeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyUp));
            LeftKeystrokeTextbox.AddHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyUp));
            IsKeystrokeBoxFocused = true;
        }

        /// <summary>
        /// Stores a hook-supplied key as the left-turn keystroke in the main key fields, keeping
        /// the Right fields from the working copy, and saves once the right box is filled.
        /// </summary>
        void SetLeftKeystroke(int vkCode, bool shift, bool control, bool alt, bool win, bool ext)
        {
            // We are done capturing user input - continue the program logic
            LeftKeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyDown));
            LeftKeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();

            // Blur the textbox by setting the keyboard focus to something else
            BlurElement(LeftKeystrokeTextbox);
            IsKeystrokeBoxFocused = false;

            // Reset and set the task parameters
            TaskParams taskParam = new TaskParams();

            if (tempCustomKeyParams != null)
            {
                taskParam = tempCustomKeyParams.Copy();
            }

            taskParam.VirtualKey = vkCode;
            taskParam.Configure = true;
            taskParam.ExtKey = ext;
            taskParam.ShiftKey = shift;
            taskParam.AltKey = alt;
            taskParam.CtrlKey = control;
            taskParam.WinKey = win;
            tempCustomKeyParams = taskParam.Copy();

            TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
            LeftKeystrokeTextbox.TextBoxText = (string)converter.Convert(taskParam, typeof(string), TryFindResource("TaskSelect:KeystrokeBlank") as string, null);

            _actionGesture.Task = _actionGesture.Task.Copy();
            _actionGesture.Task.TaskParameters = tempCustomKeyParams.Copy();

            if (!string.IsNullOrWhiteSpace(RightKeystrokeTextbox.TextBoxText))
            {
                GestureActionGroup d = ProgressiveOptionsList.SelectedItem as GestureActionGroup;
                if (d == null) { return; }

                d.GestureAction.Task.TaskParameters = tempCustomKeyParams.Copy();

                UpdateDeviceModelWithNewGesture();
            }
        }


        /// <summary>
        /// Clears the Windows flag on release for the left box.
        /// </summary>
        private void LeftKeystrokeTextbox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LWin || e.Key == Key.RWin) { _isWinPressed = false; }
        }

        /// <summary>
        /// Captures the left-turn keystroke from a WPF key event into the main key fields and saves
        /// once the right box is filled.
        /// </summary>
        private void LeftKeystrokeTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Get the actual key
            Key key = e.Key;
            if (e.SystemKey == Key.F10)
            {
                key = Key.F10;
            }

            // Filter out single modifier keys -- they are irrelevant because no action can be taken
            List<Key> modKeys = new List<Key>()
                                {
                                    Key.LeftAlt,
                                    Key.LeftCtrl,
                                    Key.LeftShift,
                                    Key.LWin,
                                    Key.RightAlt,
                                    Key.RightCtrl,
                                    Key.RightShift,
                                    Key.RWin,
                                    Key.System
                                };
            if (modKeys.Contains(key)) { if (key == Key.LWin || key == Key.RWin) { _isWinPressed = true; } return; }

            // We are done capturing user input - continue the program logic
            LeftKeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyDown));
            LeftKeystrokeTextbox.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();

            // Blur the textbox by setting the keyboard focus to something else
            BlurElement(LeftKeystrokeTextbox);
            IsKeystrokeBoxFocused = false;
            // Restores the window's letter navigation once left capture ends.
            _parentView.CoreWindow.Actual.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.KeyHandlerOptionsControl_PreviewKeyDown));
            // Determine whether we need to specify extended system key for Insert, Delete, Home, End, PageUp, PageDown, Arrows, NumLock
            List<Key> numKeys = new List<Key>()
            {
                                                Key.Insert,
                                                Key.Delete,
                                                Key.Home,
                                                Key.End,
                                                Key.Prior,
                                                Key.Next,
                                                Key.Left,
                                                Key.Right,
                                                Key.Up,
                                                Key.Down,
                                                Key.NumLock
            };
            // Same extended-key set as the right box; for example the Left arrow sets ExtKey to
            // true.
            bool isExtSysKey = numKeys.Contains(key);

            // Reset and set the task parameters
            TaskParams taskParam = new TaskParams();

            if (tempCustomKeyParams != null)
            {
                taskParam = tempCustomKeyParams.Copy();
            }

            // Left-turn keys use the main VirtualKey and modifier fields, which the left box's
            // converter reads.
            taskParam.VirtualKey = KeyInterop.VirtualKeyFromKey(key);
            taskParam.Configure = true;
            taskParam.ExtKey = isExtSysKey;
            taskParam.ShiftKey = (((int)Keyboard.Modifiers & (int)ModifierKeys.Shift) > 0);
            taskParam.AltKey = (((int)Keyboard.Modifiers & (int)ModifierKeys.Alt) > 0);
            taskParam.CtrlKey = (((int)Keyboard.Modifiers & (int)ModifierKeys.Control) > 0);
            taskParam.WinKey = _isWinPressed;
            tempCustomKeyParams = taskParam.Copy();

            TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();

            LeftKeystrokeTextbox.TextBoxText = (string)converter.Convert(taskParam, typeof(string), TryFindResource("TaskSelect:KeystrokeBlank") as string, null);

            _actionGesture.Task = _actionGesture.Task.Copy();
            _actionGesture.Task.TaskParameters = tempCustomKeyParams.Copy();

            // Saving waits for the right box, so a half-set custom key is never written to the
            // model.
            if (!string.IsNullOrWhiteSpace(RightKeystrokeTextbox.TextBoxText))
            {
                GestureActionGroup d = ProgressiveOptionsList.SelectedItem as GestureActionGroup;
                if (d == null) { return; }

                d.GestureAction.Task.TaskParameters = tempCustomKeyParams.Copy();

                UpdateDeviceModelWithNewGesture();
            }
            e.Handled = true;
        }

        #endregion // Event Handlers

    }
}
