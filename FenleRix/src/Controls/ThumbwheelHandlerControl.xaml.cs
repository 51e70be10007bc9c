/*
 * Builds and runs a WPF popup that sets what a thumbwheel's tap gesture and its progressive
 * gesture do on one device or app profile. A constructor finds the device model and reads the
 * source element's attached values. SetupTaskLists then fills the progressive action-group list
 * and, when a tap gesture matched, the task list, all drawn from the core defaults and filtered by
 * OS version. On Loaded the control measures and hides each configurable area, picks a width
 * storyboard, and places itself next to the source element. Every later selection, checkbox,
 * slider, keystroke or text edit writes a new Task into the gesture, serializes the model under
 * the profile guid and posts a feature-settings change. Kill fades the control out, and CleanUp
 * then detaches its handlers and clears its collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using FenleRix.Util;
using FenleRix.Models.Device.Features;
using FenleRix.Models.Device.Gestures;
using FenleRix.Models.Assignments;
using FenleRix.Models.Device;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using FenleRix.Models.Common.Description;
using System.Windows.Input;
using LanbeTro.Models;

namespace FenleRix.Controls
{    
    public partial class ThumbwheelHandlerControl: UserControl
    {
        #region attached properties
        /// <summary>
        /// Attached comma-separated list of task ids that is read from the source element. When it
        /// is non-empty, it replaces the tap gesture's own tasklist as the source of the regular
        /// options, and the listed order is kept. Each piece is parsed on its own with
        /// TryParseGenericStringToInt32.
        /// </summary>
        public static readonly DependencyProperty CustomTaskListProperty =
                DependencyProperty.RegisterAttached("CustomTaskList",
                                                    typeof(string),
                                                    typeof(ThumbwheelHandlerControl),
                                                    new PropertyMetadata(null));

        public static string GetCustomTaskList(DependencyObject obj)
        {
            return (string)obj.GetValue(CustomTaskListProperty);
        }
        public static void SetCustomTaskList(DependencyObject obj, string value)
        {
            obj.SetValue(CustomTaskListProperty, value);
        }

        //positioning strategy
        public static readonly DependencyProperty PositionStrategyProperty =
                DependencyProperty.RegisterAttached("PositionStrategy",
                                                    typeof(PositioningStrategy),
                                                    typeof(ThumbwheelHandlerControl),
                                                    new PropertyMetadata(PositioningStrategy.RightTopInner));
        /// <summary>
        /// PositionElement reads this from the source element first. When the source says Unknown,
        /// the control's own value is used instead, and that value defaults to RightTopInner.
        /// </summary>
        public static PositioningStrategy GetPositionStrategy(DependencyObject obj)
        {
            return (PositioningStrategy)obj.GetValue(PositionStrategyProperty);
        }
        public static void SetPositionStrategy(DependencyObject obj, PositioningStrategy value)
        {
            obj.SetValue(PositionStrategyProperty, value);
        }

        //positioning distance
        public static readonly DependencyProperty PositionDistanceProperty =
                DependencyProperty.RegisterAttached("PositionDistance",
                                                    typeof(Thickness),
                                                    typeof(ThumbwheelHandlerControl),
                                                    new PropertyMetadata(new Thickness(20, -68, 0, 0)));
        /// <summary>
        /// Left is the horizontal gap between the control and the source element, and Top is added
        /// to the source's top margin. With the default (20, -68, 0, 0), the control sits 20 units
        /// beside the source and 68 units above the source's top margin.
        /// </summary>
        public static Thickness GetPositionDistance(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(PositionDistanceProperty);
        }
        public static void SetPositionDistance(DependencyObject obj, Thickness value)
        {
            obj.SetValue(PositionDistanceProperty, value);
        }
        #endregion

        /// <summary>
        /// Tap-gesture choices bound to HandlerOptionsList. SetupTaskLists puts the regular options
        /// first: the default-device task, then the tasklist or custom tasks. After them come the
        /// "extra" options, which are kept sorted by display name among themselves.
        /// </summary>
        public static readonly DependencyProperty HandlerOptionsProperty =
            DependencyProperty.Register("HandlerOptions", typeof(ObservableCollection<HandlerOption>),
                typeof(ThumbwheelHandlerControl), new PropertyMetadata(null));

        public ObservableCollection<HandlerOption> HandlerOptions {
            get { return (ObservableCollection<HandlerOption>)GetValue(HandlerOptionsProperty); }
            set { SetValue(HandlerOptionsProperty, value); }
        }

        /// <summary>
        /// Action groups for the progressive gesture, bound to ProgressiveOptionsList. The first
        /// usable group stays on top and the last one on the bottom, and the groups between them
        /// are sorted by display name.
        /// </summary>
        public static readonly DependencyProperty ProgressiveOptionsProperty =
            DependencyProperty.Register("ProgressiveOptions", typeof(ObservableCollection<GestureActionGroup>),
                typeof(ThumbwheelHandlerControl), new PropertyMetadata(null));

        public ObservableCollection<GestureActionGroup> ProgressiveOptions {
            get { return (ObservableCollection<GestureActionGroup>)GetValue(ProgressiveOptionsProperty); }
            set { SetValue(ProgressiveOptionsProperty, value); }
        }

        /// <summary>
        /// Minimum of the horizontal scroll speed slider. SetupTaskLists overwrites it, together
        /// with HssMax, HssInt and HssVal, from task parameters when the horizontal-scroll action
        /// group is present, and any null parameter becomes 0.
        /// </summary>
        public static readonly DependencyProperty HssMinProperty =
            DependencyProperty.Register("HssMin", typeof(int), 
            typeof(ThumbwheelHandlerControl), new PropertyMetadata(1));

        public int HssMin {
            get { return (int)GetValue(HssMinProperty); }
            set { SetValue(HssMinProperty, value); }
        }

        public static readonly DependencyProperty HssMaxProperty =
            DependencyProperty.Register("HssMax", typeof(int), 
            typeof(ThumbwheelHandlerControl), new PropertyMetadata(11));

        public int HssMax {
            get { return (int)GetValue(HssMaxProperty); }
            set { SetValue(HssMaxProperty, value); }
        }
        
        /// <summary>
        /// Step size of the horizontal scroll speed slider, taken from HorScrollInt under the same
        /// rule as HssMin.
        /// </summary>
        public static readonly DependencyProperty HssIntProperty =
            DependencyProperty.Register("HssInt", typeof(int), typeof(ThumbwheelHandlerControl), new PropertyMetadata(1));

        public int HssInt {
            get { return (int)GetValue(HssIntProperty);}
            set {SetValue(HssIntProperty, value);}
        }
        
        //Hor Scroll Speed Value should be equal to "HorScrollVal" of the task
        public static readonly DependencyProperty HssValProperty =
            DependencyProperty.Register("HssVal", typeof(int), typeof(ThumbwheelHandlerControl), new PropertyMetadata(6));

        /// <summary>
        /// Every change reaches ResetChangeTimer through the value-changed handler added in the
        /// constructor. There the write is debounced, and _timer_Tick later stores this value as
        /// HorScrollVal.
        /// </summary>
        public int HssVal {
            get { return (int)GetValue(HssValProperty); }
            set { SetValue(HssValProperty, value); }
        }
        
        /// <summary>
        /// Set by the constructors: true when no model matches the guid, or when SetupTaskLists
        /// returns false. The control itself never reads it.
        /// </summary>
        public bool IsError { get; set; }

        /// <summary>
        /// Recomputed on each progressive selection. It is true only when no global invert applies
        /// and the chosen default task has CanThumbwheelInvert set to true.
        /// </summary>
        public static readonly DependencyProperty IsInvertableProperty =
            DependencyProperty.Register("IsInvertable", typeof(bool),
                typeof(ThumbwheelHandlerControl), new PropertyMetadata(true));

        public bool IsInvertable {
            get { return (bool)GetValue(IsInvertableProperty); }
            set { SetValue(IsInvertableProperty, value); }
        }

        //interaction properties
        private IDeviceUI _parentView;
        /// <summary>
        /// The element that opened the control. Its Tag, as a string, is matched case-insensitively
        /// against gesture hex ids to find the tap gesture, and its attached properties drive the
        /// task list and positioning.
        /// </summary>
        private FrameworkElement _source;
        /// <summary>
        /// The feature in the model whose FeatureId equals _featureId, or null, in which case
        /// SetupTaskLists fails.
        /// </summary>
        private Feature _curFeature;
        /// <summary>
        /// The gesture whose hex id matches the source Tag. Its Task is what the tap options,
        /// keystroke capture and launch text boxes replace.
        /// </summary>
        private Gesture _tapGesture;
        /// <summary>
        /// The gesture whose hex id equals "0x2E". Its ActionGroup and its Actions' tasks are what
        /// the progressive list, the inversion checkbox and the scroll-speed slider edit.
        /// </summary>
        private Gesture _progGesture;
        private ushort _featureId = 0x6501; //the thumbwheel features are the only features we use, so hardcoding is convenient

        /// <summary>
        /// Ids parsed from the CustomTaskList attached value. It stays empty when the value is null
        /// or empty.
        /// </summary>
        private List<int> _customTaskList = new List<int>();
        /// <summary>
        /// Swallows the first HandlerOptionsList selection change, which is the one SetupTaskLists
        /// makes, so that construction does not save or post.
        /// </summary>
        private bool _isInitializing = true;
        /// <summary>
        /// Swallows the save part of the first ProgressiveOptionsList selection change, which is
        /// made by SetupTaskLists.
        /// </summary>
        private bool _isProgInitializing = true;
        /// <summary>
        /// Set just before the progressive handler changes the checkbox, so that the
        /// Inversion_Checked call it causes returns without saving.
        /// </summary>
        private bool _isInvertInitializing = true;
        /// <summary>
        /// Makes ResetChangeTimer ignore the first HssVal change it sees.
        /// </summary>
        private bool _isHorScrSliderInitializing = true;
        /// <summary>
        /// True only when the FileLaunch case falls through to a plain file launch. It adds the
        /// executable filter to the open-file dialog.
        /// </summary>
        private bool _isProgramLaunch = false;
        /// <summary>
        /// State of the Windows key, tracked from preview key down/up, and used as WinKey of a
        /// captured keystroke.
        /// </summary>
        private bool _isWinPressed = false;
        /// <summary>
        /// Text last seen or saved for the focused launch text box, so that timer ticks only save
        /// when the text changed.
        /// </summary>
        private string _lastConfigurableValue;
        /// <summary>
        /// Set by Kill so that FadeOutStoryboard_Completed tears the control down only when a kill
        /// is under way.
        /// </summary>
        private bool _isBeingKilled;
        /// <summary>
        /// Created on first focus of a launch text box. It polls every 500 ms while that box has
        /// focus and is discarded on LostFocus and in CleanUp.
        /// </summary>
        private DispatcherTimer _configurableTimer;

        //positioning properties
        private double _targetWidth;
        /// <summary>
        /// Margin computed by PositionElement. It is applied at once on initial placement, or
        /// animated to and re-applied when the animation completes.
        /// </summary>
        private Thickness _targetMargin;
        /// <summary>
        /// True while _marginStoryboard runs, so a new placement can stop it and start from the
        /// current animated margin.
        /// </summary>
        private bool _isMarginAnimating;
        /// <summary>
        /// The running margin storyboard, or null when no margin animation is active.
        /// </summary>
        private Storyboard _marginStoryboard;

        //height info
        private double _extraHeight;
        /// <summary>
        /// Heights of each configurable area, measured once in Loaded while every area is still
        /// visible, just before it is hidden.
        /// </summary>
        private double _keyHeight;
        private double _fileHeight;
        private double _folderHeight;
        private double _webHeight;
        private double _hssHeight;
        private double _targetHeight;

        //height handling
        private Storyboard _heightStoryboard;
        /// <summary>
        /// True while _heightStoryboard runs; CalculateHeight stops it before starting a new one.
        /// </summary>
        private bool _isHeightAnimating;

        //some other state
        private bool _hasDoubleTap;
        /// <summary>
        /// Passed by the second constructor. When true, IsInvertable is forced false and
        /// Inversion_Checked changes no action, though it still saves and posts.
        /// </summary>
        private bool _hasGlobalInvert = false;

        //timer
        private DispatcherTimer _timer;
        /// <summary>
        /// Null or empty selects the device model itself; otherwise it selects the app profile with
        /// this key. It is also passed to every serialize and post call.
        /// </summary>
        private string _profileGuid;
        /// <summary>
        /// Device or app-profile model being edited. It is null only when the guid is not found,
        /// and then IsError is set.
        /// </summary>
        private Device _model;
        /// <summary>
        /// Selects FnGestures instead of Gestures in both the model and the default device, and
        /// selects the duolink analytics event name for progressive changes.
        /// </summary>
        bool _isFnGesture;
        /// <summary>
        /// Kept so that CleanUp can pass the same delegate instance to RemoveValueChanged, which
        /// needs it to unhook the handler.
        /// </summary>
        private EventHandler _hssValChangedHandler;

        /// <summary>
        /// Base constructor shared by both parameterised constructors through this(). It creates
        /// the collections and hooks Loaded and the HssVal change before any list is filled.
        /// </summary>
        public ThumbwheelHandlerControl()
        {
            // Bindings in the XAML resolve against this control's own dependency properties and
            // collections.
            DataContext = this;
            InitializeComponent();

            Visibility = Visibility.Hidden; //Start hidden so position can be correctly calculated after the loaded event fires
            // Removing an equal delegate first keeps at most one Loaded handler attached.
            RemoveHandler(Button.LoadedEvent, new RoutedEventHandler(ThumbwheelHandlerControl_Loaded));
            AddHandler(Button.LoadedEvent, new RoutedEventHandler(ThumbwheelHandlerControl_Loaded));

            // Both collections must exist before SetupTaskLists inserts into them from the chained
            // constructors.
            HandlerOptions = new ObservableCollection<HandlerOption>();
            ProgressiveOptions = new ObservableCollection<GestureActionGroup>();

            // Watches HssVal, which is a plain dependency property with no change callback, so
            // that slider moves trigger the debounced save.
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(ThumbwheelHandlerControl.HssValProperty, typeof(ThumbwheelHandlerControl));
            if (dpd != null) {
                _hssValChangedHandler = delegate (object sender, EventArgs e) {
                    ResetChangeTimer();
                };
                dpd.AddValueChanged(this, _hssValChangedHandler);
            }
        }

        /// <summary>
        /// Finds the model: the device for a null or empty guid, or the app profile for a known
        /// guid. An unknown guid leaves _model null, which sets IsError and returns before any list
        /// is filled. Otherwise it parses the custom task list and builds the lists, with
        /// _hasGlobalInvert left false.
        /// </summary>
        public ThumbwheelHandlerControl(IDeviceUI parentView, FrameworkElement source, ushort featureId, bool isFnGesture, string guid): this()
        {
            _parentView = parentView;
            _source = source;
            _featureId = featureId;
            _profileGuid = guid;
            _isFnGesture = isFnGesture;

            // Device model used when no app profile guid is given.
            if (string.IsNullOrEmpty(guid))
            {
                _model = _parentView.DeviceModel.Device;
            }
            else if (_parentView.DeviceModel.AppProfileDict.ContainsKey(guid))
            {
                _model = _parentView.DeviceModel.AppProfileDict[guid];
            }

            // No matching model: the control stays empty and is marked as an error.
            if (_model == null) {
                IsError = true;
                return;
            }

            // Read from the source element, not from this control, so each source can restrict its
            // own tap options.
            string ctl = GetCustomTaskList(_source);            
            if(!string.IsNullOrEmpty(ctl)){                
                foreach(string v in ctl.Split(',')){
                    _customTaskList.Add(v.TryParseGenericStringToInt32());
                }
            }

            IsError = !SetupTaskLists();
        }

        /// <summary>
        /// Same flow as the constructor above, and it also records whether a global invert setting
        /// applies, which disables per-action inversion.
        /// </summary>
        public ThumbwheelHandlerControl(IDeviceUI parentView, FrameworkElement source, ushort featureId, bool isFnGesture, string guid, bool hasGlobalInvert) : this() {
            _parentView = parentView;
            _source = source;
            _featureId = featureId;
            _hasGlobalInvert = hasGlobalInvert;
            _profileGuid = guid;
            _isFnGesture = isFnGesture;

            if (string.IsNullOrEmpty(guid)) {
                _model = _parentView.DeviceModel.Device;
            } else if (_parentView.DeviceModel.AppProfileDict.ContainsKey(guid)) {
                _model = _parentView.DeviceModel.AppProfileDict[guid];
            }

            if (_model == null) {
                IsError = true;
                return;
            }

            string ctl = GetCustomTaskList(_source);
            if (!string.IsNullOrEmpty(ctl)) {
                foreach (string v in ctl.Split(',')) {
                    _customTaskList.Add(v.TryParseGenericStringToInt32());
                }
            }

            IsError = !SetupTaskLists();
        }

        /// <summary>
        /// Fills ProgressiveOptions and then, for a tap gesture, HandlerOptions, and selects the
        /// current entry in each. It returns false when the feature, the progressive gesture, any
        /// progressive option, the tasklist, the extended tasklist or any handler option is
        /// missing. The progressive list is filled before the tap checks, so a later false return
        /// can leave it populated.
        /// </summary>
        private bool SetupTaskLists() {

            // Compared against the minimum and maximum OS versions of action-group refs and tasks.
            // A null bound skips that check.
            double currentOsVersion = OsVersionHelper.getDoubleOsVersion();

            //retrieve the gesture we are setting up
            _curFeature = null;
            // The first feature with the matching id wins.
            foreach (Feature f in _model.Features)
            {
                if (f.FeatureId == _featureId)
                {
                    _curFeature = f;
                    break;
                }
            }

            if(_curFeature == null){
                return false;
            }

            // Reset so that a rerun cannot keep a gesture from an earlier lookup.
            _tapGesture = null;

            // When one gesture matches both the source Tag and "0x2E", the continue makes it the
            // tap gesture only.
            if (_isFnGesture) {
                foreach (FnGesture fnGesture in _curFeature.FnGestures) {
                    // Case-insensitive, so a Tag of "0xc3" matches an IdAsHexString of "0xC3".
                    if (fnGesture.IdAsHexString.Equals(_source.Tag.ToString(), StringComparison.InvariantCultureIgnoreCase)) {
                        _tapGesture = fnGesture;
                        _hasDoubleTap = true;
                        continue;
                    }
                    if (fnGesture.IdAsHexString.Equals("0x2E", StringComparison.InvariantCultureIgnoreCase)) {
                        _progGesture = fnGesture;
                        continue;
                    }
                }
            } else {
                foreach (Gesture gesture in _curFeature.Gestures) {
                    if (gesture.IdAsHexString.Equals(_source.Tag.ToString(), StringComparison.InvariantCultureIgnoreCase)) {
                        _tapGesture = gesture;
                        _hasDoubleTap = true;
                        continue;
                    }
                    if (gesture.IdAsHexString.Equals("0x2E", StringComparison.InvariantCultureIgnoreCase)) {
                        _progGesture = gesture;
                        continue;
                    }
                }
            }

            //no progressive options early exit
            if(_progGesture==null){
                // A thumbwheel without a progressive gesture has nothing to configure here.
                return false;
            }

            //go through the HSW corelist and crossreference with ActionGroups defined    
            List<string> existingActionGroups = new List<string>();
            // Option whose id matches the gesture's stored ActionGroup; it is selected at the end,
            // and the first option is selected when none matches.
            GestureActionGroup curActionGroup = null;
            // Counts refs that passed the OS filters, so cnt == 1 marks the first usable group,
            // not the first listed one.
            int cnt = 0;
            // Held back until the last ref is placed, so that sorting the middle entries cannot
            // move it off the top.
            GestureActionGroup firstActionGroup = null;
            // Only the list whose Name matches the gesture's ActionGroupListId contributes
            // options.
            foreach (ActionGroupList agl in _parentView.CoreWindow.Actual.CoreModel.Defaults.ActionGroupLists)
            {
                if(agl.Name.Equals(_progGesture.ActionGroupListId, StringComparison.InvariantCultureIgnoreCase)){
                    foreach(ActionGroupRef agr in agl.ActionGroupRefs){
                        // Duplicate ref ids contribute a single option.
                        if (!existingActionGroups.Contains(agr.Id)){

                            // Example: a ref with MinimumOSVersion 10.0 is skipped when the
                            // current version is 6.1.
                            if (agr.MinimumOSVersion != null && !(currentOsVersion >= agr.MinimumOSVersion)) {
                                continue;
                            }

                            if (agr.MaximumOSVersion != null && !(currentOsVersion <= agr.MaximumOSVersion)) {
                                continue;
                            }

                            cnt++;

                            // Exact, case-sensitive id lookup. A missing group still yields an
                            // option, but with the configure flag false and no speed-setting
                            // lookup.
                            ActionGroup curAg = null;
                            foreach(ActionGroup ag in _parentView.CoreWindow.Actual.CoreModel.Defaults.ActionGroups)
                            {
                                if(ag.Id.Equals(agr.Id))
                                {
                                    curAg = ag;
                                    break;
                                }
                            }

                            // The fourth argument is true only when the default action group
                            // exists and its Configure value is true.
                            GestureActionGroup loopActionGroup = new GestureActionGroup(agr.Id, _parentView.CoreWindow.CoreModel.Descriptions, false, curAg != null && curAg.Configure != null && curAg.Configure.Value, "");
                            // Case-insensitive match with the group the gesture currently uses.
                            if (agr.Id.Equals(_progGesture.ActionGroup, StringComparison.InvariantCultureIgnoreCase))
                            {
                                curActionGroup = loopActionGroup;
                            }
                            // Recorded only after the OS filters pass.
                            existingActionGroups.Add(agr.Id);

                            //keeps the first one at the top and the last one at the bottom
                            if (cnt == 1) {
                                firstActionGroup = loopActionGroup;
                            } else if(agr.Id.Equals(agl.ActionGroupRefs.Last().Id)) {
                                ProgressiveOptions.Insert(0, firstActionGroup);
                                ProgressiveOptions.Add(loopActionGroup);
                            } else {
                                //sort what is left while keeping the first & last items at top and bottom
                                int insertIndex = -1;
                                // Insertion sort over what is already placed. Example: refs A, C,
                                // B, D with D last in the list: A is held; C is added; B goes
                                // before C, giving [B, C]; D puts A at 0 and itself at the end,
                                // giving [A, B, C, D].
                                for(int i = 0; i < ProgressiveOptions.Count; i++) {
                                    if(string.Compare(loopActionGroup.DisplayName, ProgressiveOptions[i].DisplayName, StringComparison.InvariantCultureIgnoreCase) < 0) {
                                        insertIndex = i;
                                        break;
                                    }
                                }
                                // No larger display name found, so the option goes to the end.
                                if(insertIndex > -1) {
                                    ProgressiveOptions.Insert(insertIndex, loopActionGroup);
                                } else {
                                    ProgressiveOptions.Add(loopActionGroup);
                                }
                            }

                            //HSS Speed Setting
                            if (curAg != null && curAg.Id.Equals("thumbwheelhorzscroll")) {
                                // The current group with stored parameters gives the slider its
                                // saved values. Otherwise the values come from the default task of
                                // the group's first action. Either way a null parameter becomes 0.
                                if (curActionGroup == loopActionGroup && _progGesture.Actions[0].Task.TaskParameters!= null){
                                    HssMin = (int)(_progGesture.Actions[0].Task.TaskParameters.HorScrollMin != null ?_progGesture.Actions[0].Task.TaskParameters.HorScrollMin : 0);
                                    HssMax = (int)(_progGesture.Actions[0].Task.TaskParameters.HorScrollMax != null ? _progGesture.Actions[0].Task.TaskParameters.HorScrollMax : 0);
                                    HssInt = (int)(_progGesture.Actions[0].Task.TaskParameters.HorScrollInt != null ? _progGesture.Actions[0].Task.TaskParameters.HorScrollInt : 0);
                                    HssVal = (int)(_progGesture.Actions[0].Task.TaskParameters.HorScrollVal != null ? _progGesture.Actions[0].Task.TaskParameters.HorScrollVal : 0);
                                } else {
                                    // The loop does not break, so when task ids repeat, the last
                                    // matching default task sets the slider.
                                    foreach (Task t in _parentView.CoreWindow.CoreModel.Defaults.Tasks) {
                                        if (t.TaskId == curAg.Actions[0].TaskId) {
                                            HssMin = (int)(t.TaskParameters.HorScrollMin != null ? t.TaskParameters.HorScrollMin : 0);
                                            HssMax = (int)(t.TaskParameters.HorScrollMax != null ? t.TaskParameters.HorScrollMax : 0);
                                            HssInt = (int)(t.TaskParameters.HorScrollInt != null ? t.TaskParameters.HorScrollInt : 0);
                                            HssVal = (int)(t.TaskParameters.HorScrollVal != null ? t.TaskParameters.HorScrollVal : 0);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    continue;
                }
            }

            // The first group waits for the last one to be placed; when the last never comes
            // (a single group, or the last filtered out by OS version) it still goes on top.
            if (firstActionGroup != null && !ProgressiveOptions.Contains(firstActionGroup)) {
                ProgressiveOptions.Insert(0, firstActionGroup);
            }

            // Every ref was filtered out or none existed.
            if(ProgressiveOptions.Count < 1){
                return false;
            }
            // Setting SelectedItem raises ProgressiveOptionsList_SelectionChanged, which sees
            // _isProgInitializing and only syncs the inversion state.
            ProgressiveOptionsList.SelectedItem = (curActionGroup == null ? ProgressiveOptions[0] : curActionGroup);

            // The tap list is built only when the source Tag matched a gesture.
            if(_hasDoubleTap){
                // Ids already offered. It prevents repeats and also drops tasks whose Duplicate
                // points at an offered id.
                List<int> existingTaskIds = new List<int>();
                // Option wrapping the task the gesture currently uses. It is selected at the end,
                // and the first option is selected when there is none.
                HandlerOption curOption = null;
                // Task id that the default device assigns to this gesture, or -1 when it has none.
                // That task is offered first.
                int curTap = -1;
                // The loops do not break, so the last matching feature and gesture decide curTap.
                foreach (FenleRix.Models.Device.Features.Feature f in _parentView.DeviceModel.DefaultDevice.Features) {
                    if (f.FeatureId == _featureId) {
                        if (_isFnGesture) {
                            foreach (FnGesture fn in f.FnGestures) {
                                if (fn.Id == _tapGesture.Id) {
                                    if (fn.Task != null) {
                                        curTap = fn.Task.TaskId;
                                    }
                                }
                            }
                        } else {
                            foreach (Gesture g in f.Gestures) {
                                if (g.Id == _tapGesture.Id) {
                                    if (g.Task != null) {
                                        curTap = g.Task.TaskId;
                                    }
                                }
                            }
                        }
                    }
                }

                // When the gesture already uses the default task, the option wraps the gesture's
                // own Task, so that its stored parameters are shown; the same choice is made for
                // every option below.
                if (curTap > -1) {
                    foreach (Task t in _parentView.CoreWindow.CoreModel.Defaults.Tasks) {
                        if (t.TaskId == curTap) {
                            HandlerOption ho = new HandlerOption(
                                (t.TaskId == _tapGesture.Task.TaskId ? _tapGesture.Task : t),
                                _parentView.CoreWindow.CoreModel.Descriptions,
                                false, "");
                            HandlerOptions.Add(ho);
                            if (t.TaskId == _tapGesture.Task.TaskId) {
                                curOption = ho;
                            }
                            existingTaskIds.Add(t.TaskId);
                        }
                    }
                }

                // The tasklist named by the tap gesture's GestureIdList. It provides the regular
                // options and, through FullTaskIdList, the extended ones.
                Tasklist curTasklist = null;
                //task group
                foreach (Tasklist tl in _parentView.CoreWindow.CoreModel.Defaults.Tasklists) {
                    if (tl.TaskName.Equals(_tapGesture.GestureIdList, StringComparison.InvariantCultureIgnoreCase)) {
                        curTasklist = tl;
                        break;
                    }
                }
                // Without the tasklist no extended list can be found either, so setup fails.
                if (curTasklist == null) {
                    return false;
                }


                //custom task only
                if (_customTaskList != null && _customTaskList.Count > 0) {
                    // Custom ids take the place of the tasklist. Ids missing from the defaults are
                    // skipped, and the order of the custom list is kept.
                    foreach (int i in _customTaskList) {
                        foreach (Task t in _parentView.CoreWindow.CoreModel.Defaults.Tasks) {
                            if (t.TaskId == i && !existingTaskIds.Contains(i)) {
                                // Example: when task 5 is already offered, a task whose Duplicate
                                // is 5 is left out as an alternative of it.
                                if (t.Duplicate != null &&  existingTaskIds.Contains((int)t.Duplicate)) {
                                    continue;
                                }

                                if (t.MinimumOSVersion != null && !(currentOsVersion >= t.MinimumOSVersion)) {
                                    continue;
                                }

                                if (t.MaximumOSVersion != null && !(currentOsVersion <= t.MaximumOSVersion)) {
                                    continue;
                                }

                                HandlerOption ho = new HandlerOption(
                                    (t.TaskId == _tapGesture.Task.TaskId ? _tapGesture.Task : t),
                                    _parentView.CoreWindow.CoreModel.Descriptions,
                                    false, "");
                                HandlerOptions.Add(ho);
                                if (t.TaskId == _tapGesture.Task.TaskId)
                                {
                                    curOption = ho;
                                }
                                existingTaskIds.Add(i);
                            }
                        }
                    }

                //no custom task just dump the list
                } else {

                    // Tasks of the tasklist in their listed order, each checked against the
                    // defaults by id and filtered like the custom path.
                    foreach (Task tt in curTasklist.Tasks) {
                        foreach (Task t in _parentView.CoreWindow.CoreModel.Defaults.Tasks) {
                            if (t.TaskId == tt.TaskId && !existingTaskIds.Contains(tt.TaskId)) {
                                if (t.Duplicate != null && existingTaskIds.Contains((int)t.Duplicate)) {
                                    continue;
                                }

                                if (t.MinimumOSVersion != null && !(currentOsVersion >= t.MinimumOSVersion)) {
                                    continue;
                                }

                                if (t.MaximumOSVersion != null && !(currentOsVersion <= t.MaximumOSVersion)) {
                                    continue;
                                }

                                HandlerOption ho = new HandlerOption(
                                    (t.TaskId == _tapGesture.Task.TaskId ? _tapGesture.Task : t),
                                    _parentView.CoreWindow.CoreModel.Descriptions,
                                    false, "");
                                HandlerOptions.Add(ho);
                                if(t.TaskId == _tapGesture.Task.TaskId) {
                                    curOption = ho;
                                }
                                existingTaskIds.Add(tt.TaskId);
                            }
                        }
                    }

                }

                // Extended tasklist whose name equals the first tasklist's FullTaskIdList. It is
                // required: setup fails without it, even when regular options exist.
                Tasklist plusTasklist = null;
                //task group
                foreach (Tasklist tl in _parentView.CoreWindow.CoreModel.Defaults.Tasklists)
                {
                    if (tl.TaskName.Equals(curTasklist.FullTaskIdList, StringComparison.InvariantCultureIgnoreCase))
                    {
                        plusTasklist = tl;
                        break;
                    }
                }
                if (plusTasklist == null)
                {
                    return false;
                }

                // Extra options get their display text straight from TaskDescriptions and are
                // flagged as extras, so the sort below places them only among other extras.
                foreach (Task tt in plusTasklist.Tasks)
                {
                    foreach (Task t in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                    {
                        if (t.TaskId == tt.TaskId && !existingTaskIds.Contains(tt.TaskId))
                        {
                            if (t.Duplicate != null && existingTaskIds.Contains((int)t.Duplicate))
                            {
                                continue;
                            }

                            if (t.MinimumOSVersion != null && !(currentOsVersion >= t.MinimumOSVersion)) {
                                continue;
                            }

                            if (t.MaximumOSVersion != null && !(currentOsVersion <= t.MaximumOSVersion)) {
                                continue;
                            }
                            
                            // The gesture's own task for the selected one, and the default task
                            // otherwise.
                            Task t1 = (t.TaskId == _tapGesture.Task.TaskId ? _tapGesture.Task : t);
                            // The description found for the task id, or the fallback text built
                            // below.
                            string plusKey = string.Empty;
                            foreach(TaskDescription td in _parentView.CoreWindow.CoreModel.Descriptions.TaskDescriptions)
                            {
                                if(td.TaskId == t1.TaskId)
                                {
                                    plusKey = td.Description;
                                    break;
                                }
                            }
                            // A task without a description gets "(Missing Description <hex id>)"
                            // rather than an empty entry.
                            if(string.Empty == plusKey) {
                                plusKey = string.Format("(Missing Description {0})", t1.TaskIdAsHexString);
                            } 

                            HandlerOption ho = new HandlerOption(t1, plusKey, true, "");

                            if (t.TaskId == _tapGesture.Task.TaskId)
                            {
                                curOption = ho;
                            }
                            existingTaskIds.Add(tt.TaskId);

                            //sort the extra items among themselves
                            int insertIndex = -1;
                            // Regular options are skipped, so extras are sorted only among
                            // themselves. Example: with extras "Paste" and "Undo", a new "Copy" is
                            // inserted at the index of "Paste".
                            for (int i = 0; i < HandlerOptions.Count; i++)
                            {
                                if(!HandlerOptions[i].IsExtra){
                                    continue;
                                }

                                if (string.Compare(ho.DisplayName, HandlerOptions[i].DisplayName, StringComparison.InvariantCultureIgnoreCase) < 0)
                                {
                                    insertIndex = i;
                                    break;
                                }
                            }
                            // When no extra has a larger name, the option is appended to the end.
                            if (insertIndex > -1)
                            {
                                HandlerOptions.Insert(insertIndex, ho);
                            }
                            else
                            {
                                HandlerOptions.Add(ho);
                            }
                        }
                    }
                }


                // With no options at all there is nothing to select or show.
                if(HandlerOptions.Count<1){
                    return false;
                }
                // The programmatic selection raises HandlerOptionsList_SelectionChanged, which
                // _isInitializing swallows.
                HandlerOptionsList.SelectedItem = (curOption==null?HandlerOptions[0]:curOption);
            }

            return true;
        }

        /// <summary>
        /// Runs once the control is in the tree. It measures every configurable area while all are
        /// visible, hides them, sizes the handler list, then lays the control out at once and fades
        /// it in. The control stays Hidden until PositionElement runs.
        /// </summary>
        private void ThumbwheelHandlerControl_Loaded(object sender, RoutedEventArgs e)
        {
            double maxHeight = 0;

            // Forces a layout pass so that the ActualHeight and DesiredSize values read below are
            // current.
            UpdateLayout();
            
            _keyHeight = KeystrokeArea.ActualHeight;
            if (_keyHeight > maxHeight) maxHeight = _keyHeight;
            KeystrokeArea.Hide();
            
            _folderHeight = FolderLaunchArea.ActualHeight;
            if (_folderHeight > maxHeight) maxHeight = _folderHeight;
            FolderLaunchArea.Hide();
            
            _fileHeight = FileLaunchArea.ActualHeight;
            if (_fileHeight > maxHeight) maxHeight = _fileHeight;
            FileLaunchArea.Hide();
            
            _webHeight = WebLaunchArea.ActualHeight;
            if (_webHeight > maxHeight) maxHeight = _webHeight;
            WebLaunchArea.Hide();
            
            _hssHeight = HorScrollSpeedArea.ActualHeight;
            if (_hssHeight > maxHeight) maxHeight = _hssHeight;
            HorScrollSpeedArea.Hide();

            // The tallest of the five areas and the handler list's desired height becomes
            // maxHeight.
            if (HandlerOptionsList.DesiredSize.Height > maxHeight) maxHeight = HandlerOptionsList.DesiredSize.Height;
            // Height of everything around the tallest content, found as ActualHeight minus
            // maxHeight.
            _extraHeight = ActualHeight - maxHeight;
            //+1 fix a bug that cut off last item intermittently
            HandlerOptionsList.Height = HandlerOptionsList.DesiredSize.Height + 1;

            // Initial pass: areas and widths switch immediately instead of animating.
            UpdateConfigurableAreas(true);
            
            // The ScrollViewer found inside HandlerOptionsList, or null when none is found, in
            // which case no scrolling is done.
            ScrollViewer sv = ScrollHelper.GetScrollViewer(HandlerOptionsList) as ScrollViewer;
            if (sv != null) {
                // -1 when nothing is selected, and then no scrolling happens.
                int index = HandlerOptions.IndexOf((HandlerOption)HandlerOptionsList.SelectedItem);
                // Example: with the selected index 10, the list scrolls to offset 4. Indices up to
                // 6 leave the list at the top.
                if (index > 6) sv.ScrollToVerticalOffset(index - 6);
            }                        

            // Falls back to full opacity when the resource is missing.
            Storyboard sbd = this.TryFindResource("FadeInStoryboard") as Storyboard;
            if (sbd != null)
            {
                sbd.Begin();
            }
            else
            {
                this.Opacity = 1;
            }
        }

        /// <summary>
        /// Picks the width and storyboard for the current tap selection and shows the matching
        /// configurable area. It fills that area's text from the selected task, then starts the
        /// storyboard and places the control. With a tap gesture but no selected option it returns
        /// before PositionElement, so the control stays Hidden.
        /// </summary>
        private void UpdateConfigurableAreas(bool initialPositioning)
        {
            // The thin storyboard is used with a tap list and the progressive-only one without.
            // The "Immediate" storyboards are used on the initial pass and the "Transition" ones
            // later.
            string animation = _hasDoubleTap
                    ? (initialPositioning ? "ImmediateToThinStoryboard" : "TransitionToThinStoryboard")
                    : (initialPositioning ? "ImmediateToProgressiveOnlyStoryboard" : "TransitionToProgressiveOnlyStoryboard");
            // Width of 390 for thin layouts. Configurable options raise it to 890, and
            // PositionElement uses it to choose a side.
            _targetWidth = 390;

            Storyboard sbd;
            if (_hasDoubleTap)
            {
                // The tap gesture's selected option, or null, in which case the method returns
                // without laying anything out.
                HandlerOption ho = HandlerOptionsList.SelectedItem as HandlerOption;
                if(ho==null){
                    return;
                }

                // Every area is faded first, so only the one chosen below ends up visible.
                DoubleTapOptionsGrid.Visibility = Visibility.Visible;
                KeystrokeArea.FadeOut();
                FolderLaunchArea.FadeOut();
                FileLaunchArea.FadeOut();
                WebLaunchArea.FadeOut();
                _isProgramLaunch = false;
                // Options with no configurable area keep the thin width and show no area.
                switch (ho.ConfigurableOption)
                {
                    case ConfigurableOptions.KeySelect:
                        _targetWidth = 890;
                        animation = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";
                        if (initialPositioning)
                        {
                            KeystrokeArea.Show();
                        }
                        else
                        {
                            KeystrokeArea.FadeIn();
                        }
                        // Renders the stored keystroke parameters as text. An empty result shows
                        // the hint.
                        TaskParamKeystrokeToStringConverter c1 = new TaskParamKeystrokeToStringConverter();
                        KeystrokeTextbox.TextBoxText = (string)c1.Convert(ho.AssociatedTask.TaskParameters, typeof(string), string.Empty, null);
                        KeyStrokeHint.Visibility = string.IsNullOrEmpty(KeystrokeTextbox.TextBoxText) ? Visibility.Visible : Visibility.Hidden;
                        break;

                    case ConfigurableOptions.FolderLaunch:
                        _targetWidth = 890;
                        animation = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";
                        if (initialPositioning)
                        {
                            FolderLaunchArea.Show();
                        }
                        else
                        {
                            FolderLaunchArea.FadeIn();
                        }
                        FolderNameTextbox.Text = ho.AssociatedTask.TaskParameters.Executable;
                        break;

                    case ConfigurableOptions.FileLaunch:
                        _targetWidth = 890;
                        animation = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                        // these two are supposedly legacy, but some of the task data lingers, so going ahead and checking just to be safe
                        if (ho.AssociatedTask.TaskParameters.OpenFile != null) 
                        { 
                            // A stored OpenFile value of true shows the file area without the
                            // executable filter.
                            if ((bool)ho.AssociatedTask.TaskParameters.OpenFile)
                            {
                                if (initialPositioning)
                                {
                                    FileLaunchArea.Show();
                                }
                                else
                                {
                                    FileLaunchArea.FadeIn();
                                }
                                FileNameTextbox.Text = ho.AssociatedTask.TaskParameters.Executable;
                                FileNameHint.Visibility = string.IsNullOrEmpty(FileNameTextbox.Text) ? Visibility.Visible : Visibility.Hidden;
                                break;
                            }
                        }
                        // A stored OpenFolder value of true shows the folder area, even though the
                        // option is a file launch.
                        if (ho.AssociatedTask.TaskParameters.OpenFolder != null) 
                        { 
                            if ((bool)ho.AssociatedTask.TaskParameters.OpenFolder)
                            {
                                if (initialPositioning)
                                {
                                    FolderLaunchArea.Show();
                                }
                                else
                                {
                                    FolderLaunchArea.FadeIn();
                                }
                                FolderNameTextbox.Text = ho.AssociatedTask.TaskParameters.Executable;
                                break;
                            }
                        }

                        // Neither flag is set: plain program launch with an executable filter in
                        // the dialog.
                        if (initialPositioning)
                        {
                            FileLaunchArea.Show();
                        }
                        else
                        {
                            FileLaunchArea.FadeIn();
                        }
                        FileNameTextbox.Text = ho.AssociatedTask.TaskParameters.Executable;
                        FileNameHint.Visibility = string.IsNullOrEmpty(FileNameTextbox.Text) ? Visibility.Visible : Visibility.Hidden;
                        _isProgramLaunch = true;
                        break;

                    case ConfigurableOptions.WebLaunch:
                        _targetWidth = 890;
                        animation = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";
                        if (initialPositioning)
                        {
                            WebLaunchArea.Show();
                        }
                        else
                        {
                            WebLaunchArea.FadeIn();
                        }
                        WebAddressTextbox.Text = ho.AssociatedTask.TaskParameters.WebUrl;
                        WebAddressHint.Visibility = string.IsNullOrEmpty(WebAddressTextbox.Text) ? Visibility.Visible : Visibility.Hidden;
                        break;

                    default:
                        break;
                }
            }
            else
            {
                // Without a tap gesture only the progressive list is shown.
                DoubleTapOptionsGrid.Visibility = Visibility.Hidden;
                HorScrollSpeedArea.FadeOut();
            }
            
            // A missing storyboard resource only skips the size change; the control is still
            // placed.
            sbd = this.TryFindResource(animation) as Storyboard;
            if (sbd != null)
            {
                sbd.Begin();
            }

            // Placement uses the _targetWidth chosen above, so it must run after the switch.
            this.PositionElement(initialPositioning);
        }

        /// <summary>
        /// Places the control beside the source element with the chosen strategy, then makes it
        /// visible.
        /// </summary>
        private void PositionElement(bool initialPositioning)
        {
            // Unknown on the source element means the source has no preference of its own, so the
            // control's own attached value is used instead.
            PositioningStrategy positioningStrategy = GetPositionStrategy(_source);
            // Unknown on the source element means the control's own attached value is used.
            if (positioningStrategy == PositioningStrategy.Unknown)
            {
                positioningStrategy = (PositioningStrategy)GetValue(PositionStrategyProperty);
            }

            Thickness positionDistance;
            positionDistance = GetPositionDistance(_source);

            switch (positioningStrategy)
            {
                case PositioningStrategy.AbsoluteTopRight:
                    this.HorizontalAlignment = HorizontalAlignment.Right;
                    this.VerticalAlignment = VerticalAlignment.Top;
                    this.Margin = positionDistance;
                    break;
                case PositioningStrategy.AbsoluteTopLeft:
                    this.HorizontalAlignment = HorizontalAlignment.Left;
                    this.VerticalAlignment = VerticalAlignment.Top;
                    this.Margin = positionDistance;
                    break;
                case PositioningStrategy.RightTopInner:
                default:
                    // Example: with a parent 1200 wide, a source at Left 300 that is 100 wide, and
                    // a gap of 20, spaceRight is 780 and spaceLeft is 280.
                    double spaceRight = _parentView.Actual.ActualWidth - _source.Margin.Left - _source.ActualWidth - positionDistance.Left;
                    // Room left of the source after keeping the gap.
                    double spaceLeft = _source.Margin.Left - positionDistance.Left;
                    // Vertical position follows the source's top margin, shifted by the distance's
                    // Top (-68 by default).
                    double top = _source.Margin.Top + positionDistance.Top;

                    // if we have room to the right, align to the left and slide out to the right
                    if (_targetWidth <= spaceRight)
                    {
                        // In the example above a width of 390 fits on the right, giving a left
                        // margin of 300 + 100 + 20 = 420.
                        this.HorizontalAlignment = HorizontalAlignment.Left;
                        if (_targetWidth > spaceRight)
                        {
                            _targetMargin = new Thickness(_parentView.Actual.ActualWidth - _targetWidth, top, 0, 0);
                        }
                        else
                        {
                            _targetMargin = new Thickness(_source.Margin.Left + _source.ActualWidth + positionDistance.Left, top, 0, 0);
                        }
                        this.AnimateMargin(initialPositioning);
                    }
                    // no space to the right, but room to the left, slide out to the left
                    else if (_targetWidth <= spaceLeft)
                    {
                        // Example: a source at Left 1000 in a parent 1200 wide leaves spaceRight
                        // 80 and spaceLeft 980. A width of 390 gets a margin of 590, so the
                        // control ends at the gap before the source.
                        this.HorizontalAlignment = HorizontalAlignment.Left;
                        if (_targetWidth > spaceLeft)
                        {
                            _targetMargin = new Thickness(0, top, 0, 0);
                        }
                        else
                        {
                            _targetMargin = new Thickness(spaceLeft - _targetWidth, top, 0, 0);
                        }
                        this.AnimateMargin(initialPositioning);
                    }
                    // no space to the left nor right, center this boi
                    else
                    {
                        // Example: a width of 890 fits neither 780 nor 280 in the first example,
                        // so the control is centered.
                        this.HorizontalAlignment = HorizontalAlignment.Center;
                        this.Margin = new Thickness(0, top, 0, 0);
                    }
                    break;
            }

            // Pairs with the Hidden set in the constructor; the control is shown only once it has
            // a position.
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Moves the control to _targetMargin, either instantly or with a 250 ms animation that
        /// starts from wherever the control currently is.
        /// </summary>
        private void AnimateMargin(bool initialPositioning)
        {
            // Initial placement jumps straight to the target with no animation.
            if (initialPositioning)
            {
                this.Margin = _targetMargin;
                return;
            }

            // A placement made during a running animation stops it and keeps the current animated
            // margin as the starting point, instead of snapping back.
            if (_isMarginAnimating)
            {
                // Read before Remove, while the animated value is still in effect.
                Thickness currentMargin = (this.Margin);

                _marginStoryboard.Stop();
                _marginStoryboard.Remove();
                _marginStoryboard = null;

                // Stored as the local value so the next animation starts from the same spot.
                this.Margin = currentMargin;
            }

            // Cleared again in _marginStoryboard_Completed.
            _isMarginAnimating = true;

            _marginStoryboard = new Storyboard();

            // Only a To value is given, so the animation runs from the current Margin.
            ThicknessAnimation ta = new ThicknessAnimation(_targetMargin, TimeSpan.FromMilliseconds(250));
            Storyboard.SetTarget(ta, this);
            Storyboard.SetTargetProperty(ta, new PropertyPath(UserControl.MarginProperty));
            _marginStoryboard.Children.Add(ta);
            _marginStoryboard.Completed += _marginStoryboard_Completed;

            _marginStoryboard.Begin();
        }

        /// <summary>
        /// Ends a margin animation: it removes the storyboard and fixes the target as the local
        /// Margin.
        /// </summary>
        private void _marginStoryboard_Completed(object sender, EventArgs e)
        {
            _isMarginAnimating = false;

            // Unhooked before Remove, so a storyboard that has been removed never calls back.
            _marginStoryboard.Completed -= _marginStoryboard_Completed;
            _marginStoryboard.Remove();
            _marginStoryboard = null;

            // After Remove the animated value is gone, so the target is set as the local value to
            // keep the control in place.
            this.Margin = _targetMargin;
        }

        /// <summary>
        /// Saves the text of a launch text box into the tap gesture as a new Task that copies the
        /// selected option's id, class and handler. It returns without saving for blank text, no
        /// selection or no tap gesture.
        /// </summary>
        private void UpdateFileLauncherTask(TextBox tb)
        {
            // Blank or whitespace text never overwrites a stored path or URL.
            if (string.IsNullOrWhiteSpace(tb.Text)) return;

            HandlerOption ho = HandlerOptionsList.SelectedItem as HandlerOption;
            
            if (ho == null || _tapGesture == null) return;
            TaskParams tp = new TaskParams();
            // && binds tighter than ||: folderlauncher always stores a folder, but filelauncher
            // stores one only when OpenFolder is true. Every other class stores Executable.
            if (ho.AssociatedTask.TaskClass.Equals("openwebpage")) {
                tp.WebUrl = tb.Text;
            } else if (ho.AssociatedTask.TaskClass.Equals("folderlauncher")
                    || ho.AssociatedTask.TaskClass.Equals("filelauncher") && ho.AssociatedTask.TaskParameters.OpenFolder!=null && (bool)ho.AssociatedTask.TaskParameters.OpenFolder) {
                tp.FolderName = tp.Executable = tb.Text;
            } else {
                tp.Executable = tb.Text;
            }
            // The option's flags carry over so that the stored task keeps its file/folder mode on
            // the next open.
            tp.Configure = ho.AssociatedTask.TaskParameters.Configure;
            tp.LookUpPath = ho.AssociatedTask.TaskParameters.LookUpPath;
            tp.OpenFile = ho.AssociatedTask.TaskParameters.OpenFile;
            tp.OpenFolder = ho.AssociatedTask.TaskParameters.OpenFolder;
            // A new Task is used instead of editing the option's own task object.
            Task newTask = new Task();
            newTask.TaskId = ho.AssociatedTask.TaskId;
            newTask.TaskClass = ho.AssociatedTask.TaskClass;
            newTask.TaskHandler = ho.AssociatedTask.TaskHandler;
            newTask.TaskParameters = tp;
            _tapGesture.Task = newTask;
            // Serialize first, then post the change with the tap gesture's id.
            DeviceFactory.SerializeDevice(_model, _profileGuid);
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, _featureId, (ushort)_tapGesture.Id, _profileGuid);
        }

        /// <summary>
        /// Takes logical focus away from an element by moving it to the nearest focusable ancestor
        /// in the same focus scope. When no ancestor is focusable, the focused element becomes
        /// null.
        /// </summary>
        private void BlurElement(FrameworkElement fe)
        {
            // The walk follows logical parents only and stops at the first non-FrameworkElement.
            FrameworkElement parent = fe.Parent as FrameworkElement;
            while (parent != null)
            {
                if (parent.Focusable)
                {
                    break;
                }
                parent = parent.Parent as FrameworkElement;
            }
            // The focus scope comes from the element itself, not from the ancestor.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(fe), parent);
        }

        /// <summary>
        /// Text box of whichever launch area is visible, or null. The first visible area in this
        /// order wins.
        /// </summary>
        public TextBox GetActiveTextBox()
        {
            // A visible keystroke area yields null, because keystrokes are saved as they are
            // captured, not through a text box.
            if(KeystrokeArea.Visibility == Visibility.Visible)
            {
                return null;
            }
            if(FolderLaunchArea.Visibility == Visibility.Visible)
            {
                return FolderNameTextbox;
            }
            if(FileLaunchArea.Visibility == Visibility.Visible)
            {
                return FileNameTextbox;
            }
            if(WebLaunchArea.Visibility == Visibility.Visible)
            {
                return WebAddressTextbox;
            }
            return null;
        }

        /// <summary>
        /// Saves whatever launch text box is visible. Nothing happens when none is.
        /// </summary>
        public void Save()
        {
            Save(GetActiveTextBox());
        }

        /// <summary>
        /// A null argument falls back to the visible text box, and nothing is saved when none is
        /// visible.
        /// </summary>
        internal void Save(TextBox tb)
        {
            if(tb == null) {
                tb = GetActiveTextBox();
            }
            if (tb == null) {
                return;
            }
            UpdateFileLauncherTask(tb);
        }

        /// <summary>
        /// Stops keystroke capture, the text-box polling timer and the HssVal watch. It drops the
        /// parent and source, clears both lists and unbinds the DataContext.
        /// </summary>
        public void CleanUp()
        {
            KeystrokeTextbox.RemoveHandler(TextBox.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(TextBox.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));

            ((App)Application.Current).KeyHookDisable();

            // Stopped and unhooked so that a pending tick cannot save after teardown.
            if (_configurableTimer != null)
            {
                _configurableTimer.Stop();
                _configurableTimer.Tick -= _configurableTimer_Tick;
                _configurableTimer = null;
            }

            // The same descriptor and stored delegate as in the constructor are needed for removal
            // to take effect.
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(ThumbwheelHandlerControl.HssValProperty, typeof(ThumbwheelHandlerControl));
            if (dpd != null && _hssValChangedHandler != null) {
                dpd.RemoveValueChanged(this, _hssValChangedHandler);
                _hssValChangedHandler = null;
            }

            // Other handlers dereference _parentView without checks, so teardown must come last.
            _parentView = null;
            _source = null;
            HandlerOptions.Clear();
            ProgressiveOptions.Clear();
            
            this.DataContext = null;
        }

        /// <summary>
        /// Begins removing the control: it fades it out, and the fade's completion notifies the
        /// parent and cleans up.
        /// </summary>
        public void Kill()
        {
            _isBeingKilled = true;

            // The fade-out storyboard from resources, when present.
            Storyboard sbd = this.TryFindResource("FadeOutStoryboard") as Storyboard;
            if (sbd != null)
            {
                sbd.Begin();
            }
            else
            {
                // Without the storyboard, the completion step runs at once.
                this.Opacity = 0;
                FadeOutStoryboard_Completed(null, null);
            }
        }

        /// <summary>
        /// Acts only after Kill, so a fade-out started for another reason does not tear the control
        /// down.
        /// </summary>
        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            if (_isBeingKilled)
            {
                // The parent is told before CleanUp nulls _parentView.
                if (_parentView != null)
                {
                    _parentView.TaskSelectKilled();
                }

                CleanUp();
            }
        }

        #region height animation handlers
        /// <summary>
        /// Animates ProgressiveOptionsList to its MaxHeight. A running animation is stopped first,
        /// and the new one starts from the current height.
        /// </summary>
        private void CalculateHeight()
        {
            
            // The current animated height is kept as the local value before the old storyboard is
            // removed.
            if (_isHeightAnimating)
            {
                double currentHeight = ProgressiveOptionsList.Height;

                _heightStoryboard.Stop();
                _heightStoryboard.Completed -= HeightStoryboard_Completed;
                _heightStoryboard.Remove();
                _heightStoryboard = null;
               
                ProgressiveOptionsList.Height = currentHeight;
                // Clears any animation on Height so the local value takes effect.
                ProgressiveOptionsList.BeginAnimation(HeightProperty, null);
            }

            // The list is always animated to its MaxHeight.
            _targetHeight = ProgressiveOptionsList.MaxHeight;
            AnimateHeight();
        }

        /// <summary>
        /// Starts a 350 ms cubic ease-in-out animation of the list's Height toward _targetHeight.
        /// </summary>
        private void AnimateHeight()
        {
            _isHeightAnimating = true;

            _heightStoryboard = new Storyboard();

            // Only a To value is given, so the animation starts from the current Height.
            DoubleAnimation da = new DoubleAnimation(_targetHeight, TimeSpan.FromMilliseconds(350));
            Storyboard.SetTarget(da, ProgressiveOptionsList);
            Storyboard.SetTargetProperty(da, new PropertyPath(ListBox.HeightProperty));
            da.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
            _heightStoryboard.Completed += HeightStoryboard_Completed;
            _heightStoryboard.Children.Add(da);

            _heightStoryboard.Begin();
        }

        /// <summary>
        /// Ends a height animation: it removes the storyboard and keeps _targetHeight as the list's
        /// local Height.
        /// </summary>
        private void HeightStoryboard_Completed(object sender, EventArgs e)
        {
            _isHeightAnimating = false;

            _heightStoryboard.Stop();
            _heightStoryboard.Completed -= HeightStoryboard_Completed;
            _heightStoryboard.Remove();
            _heightStoryboard = null;

            // Set after Remove, since removing the storyboard drops the animated value.
            ProgressiveOptionsList.Height = _targetHeight;
        }
        #endregion
        
        // controls event handlers
        private void HandlerOptionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first change comes from SetupTaskLists selecting the current option. Later
            // changes leave keystroke capture and refresh the layout. An option with no
            // configurable area is saved at once; a configurable option only changes the layout
            // and is saved once a keystroke, path or URL is entered.
            if (_isInitializing)
            {
                _isInitializing = false;
                return;
            }

            // Leaving keystroke capture: the key handlers are detached and the app-level key hook
            // is turned off.
            KeystrokeTextbox.RemoveHandler(TextBox.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(TextBox.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));

            ((App)Application.Current).KeyHookDisable();

            // Null means the selection was cleared, and then nothing is changed.
            HandlerOption ho = HandlerOptionsList.SelectedItem as HandlerOption;
            if (ho == null)
            {
                return;
            }

            // Runs for any option, so the area for a configurable option appears before anything
            // is saved.
            UpdateConfigurableAreas(false);
            // Everything is required here, because handlers can still fire after CleanUp has
            // nulled _parentView and _source.
            if (_parentView != null && _source != null && _curFeature != null && _tapGesture != null)
            {
                // Only options without parameters are saved on selection.
                if (ho.ConfigurableOption == ConfigurableOptions.None)
                {
                    _tapGesture.Task = ho.AssociatedTask;
                    DeviceFactory.SerializeDevice(_model, _profileGuid);
                    // An analytics failure is only traced, so it never blocks the post below.
                    try {
                        // Stays empty for the device profile. For an app profile it holds the
                        // lower-cased executable of the matching app entry.
                        string app_profile_name = "";
                        if (_parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid) != null) {
                            app_profile_name = _parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid).Executable.ToLower();
                        }
                        GarlanixAnalytics.UIToAnalytics.AddEvent("button_remap", _model.DeviceId.ToString("x"), _source.Tag.ToString(), "", ho.AssociatedTask.TaskIdAsHexString, app_profile_name, new ExtIDDeviceExtraInfo(_model.ExtendedId));
                    } catch (Exception analyticsException) {
                        LanbeTro.GarlanixTracer.TraceError(string.Format("[Analytics] Error in adding event for button remap. Error:{0}", analyticsException.ToString()));
                    }

                    // The post carries the tap gesture's id.
                    PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, _featureId, (ushort)_tapGesture.Id, _profileGuid);
                }
            }
        }

        private void ProgressiveOptionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Matches the chosen group's actions to the progressive gesture's actions by id and
            // finds each one's default task. For every match it recomputes IsInvertable and syncs
            // the checkbox to the stored inversion. After the first pass it also replaces the
            // action's task with a copy of the default task and records one analytics event.
            GestureActionGroup progOption = ProgressiveOptionsList.SelectedItem as GestureActionGroup;
            if (progOption == null)
            {
                return;
            }

            // Limits analytics to one event per selection, however many actions match.
            bool setAppForAnalytics = false;
            // Group ids are matched case-insensitively to the option's Name.
            foreach (ActionGroup ag in _parentView.CoreWindow.Actual.CoreModel.Defaults.ActionGroups)
            {
                if (ag.Id.Equals(progOption.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (TaskAction ta in ag.Actions)
                    {
                        foreach (FenleRix.Models.Device.Gestures.GestureAction ga in _progGesture.Actions)
                        {
                            if (ga.Id.Equals(ta.Id, StringComparison.InvariantCultureIgnoreCase))
                            {
                                foreach(Task t1 in _parentView.CoreWindow.Actual.CoreModel.Defaults.Tasks)
                                {
                                    if (t1.TaskId == ta.TaskId)
                                    {
                                    // Example: with no global invert and CanThumbwheelInvert true,
                                    // IsInvertable is true. A null parameter set or a null flag
                                    // gives false.
                                    IsInvertable = (_hasGlobalInvert == false && t1.TaskParameters != null && t1.TaskParameters.CanThumbwheelInvert != null && (bool)t1.TaskParameters.CanThumbwheelInvert) ? true : false;
                                    
                                    // Read from the gesture's stored task before it may be
                                    // replaced below.
                                    bool isInv = (ga.Task.TaskParameters != null && ga.Task.TaskParameters.IsThumbwheelInverted != null && (bool)ga.Task.TaskParameters.IsThumbwheelInverted);
                                        // Armed only when the assignment below will change the
                                        // checkbox; an unchanged value raises no check event to
                                        // swallow.
                                        _isInvertInitializing = (InversionCheckbox.IsChecked != null && (bool)InversionCheckbox.IsChecked == isInv) ? false : true;
                                        InversionCheckbox.IsChecked = isInv;
                                        // Write-back is skipped on the first pass so that building
                                        // the list never changes the stored task.
                                        if (!_isProgInitializing)
                                        {
                                            // A copy, so that later parameter edits on the action
                                            // do not touch the shared default task.
                                            ga.Task = t1.Copy();
                                            if (!setAppForAnalytics) {
                                                string app_profile_name = "";
                                                if (_parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid) != null) {
                                                    app_profile_name = _parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid).Executable.ToLower();
                                                }
                                                GarlanixAnalytics.UIToAnalytics.AddEvent(
                                                (_isFnGesture ? "button_remap_duolink" : "button_remap"),
                                                    _model.DeviceId.ToString("x"),
                                                    _source.Tag.ToString(),
                                                    "",
                                                    ga.Task.TaskIdAsHexString,
                                                    app_profile_name,
                                                    new ExtIDDeviceExtraInfo(_parentView.ExtendedId)
                                                );
                                                setAppForAnalytics = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The first selection is made by SetupTaskLists during construction. The loop above
            // still runs for it, so the invert checkbox and IsInvertable reflect the stored
            // choice. The write-back (ga.Task = t1.Copy(), analytics) is gated on _isProgInitializing,
            // and the return below keeps that first pass from saving or posting.
            if (_isProgInitializing)
            {
                _isProgInitializing = false;
                return;
            }

            // Refreshes the configurable areas for the new selection.
            UpdateConfigurableAreas(false);
            _progGesture.ActionGroup = progOption.Name;
            DeviceFactory.SerializeDevice(_model, _profileGuid);
            // Passes 0 as the gesture id, as the inversion and scroll-speed saves also do.
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, (ushort)_curFeature.FeatureId, 0, _profileGuid);

            // Stops the SelectionChanged event from bubbling on to ancestors.
            e.Handled = true;
        }

        /// <summary>
        /// Writes the checkbox state into every progressive action whose task allows inversion,
        /// then saves and posts.
        /// </summary>
        private void Inversion_Checked(object sender, RoutedEventArgs e)
        {
            // Swallows the event caused by the progressive handler setting IsChecked.
            if (_isInvertInitializing)
            {
                _isInvertInitializing = false;
                return;
            }

            GestureActionGroup progOption = ProgressiveOptionsList.SelectedItem as GestureActionGroup;
            if (progOption == null)
            {
                return;
            }

            // Actions whose CanThumbwheelInvert is null or false keep their stored inversion.
            foreach (var action in _progGesture.Actions)
            {
                // With a global invert no action is changed, but the model is still serialized and
                // posted below.
                if (!_hasGlobalInvert) {
                    if (action.Task.TaskParameters.CanThumbwheelInvert == true) {
                        action.Task.TaskParameters.IsThumbwheelInverted = InversionCheckbox.IsChecked == true;
                    }
                }
            }
            
            // Saves and posts for the whole feature, with gesture id 0.
            DeviceFactory.SerializeDevice(_model, _profileGuid);
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, (ushort)_curFeature.FeatureId, 0, _profileGuid);
        }

        /// <summary>
        /// Debounces scroll-speed changes into a single save 350 ms after the last one. Example:
        /// three slider steps 100 ms apart produce one write, 350 ms after the third.
        /// </summary>
        protected void ResetChangeTimer()
        {
            // The first HssVal change after construction is ignored.
            if (_isHorScrSliderInitializing == true) {
                _isHorScrSliderInitializing = false;
                return;
            }
            // Created lazily and reused for later changes.
            if (_timer == null) {
                _timer = new DispatcherTimer();
                _timer.Tick += _timer_Tick;
                _timer.Interval = TimeSpan.FromMilliseconds(350);
            }

            // Stop followed by Start restarts the full 350 ms interval.
            if (_timer.IsEnabled) {
                _timer.Stop();
                _timer.Start();
            } else {
                _timer.Start();
            }
        }

        /// <summary>
        /// Runs once per burst of slider changes. It rebuilds each matching progressive action's
        /// task from its default with the current HssVal, then stores the group name, saves and
        /// posts.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e) {
            // Stopped so the tick acts as a one-shot until ResetChangeTimer starts it again.
            _timer.Stop();
            _timer.IsEnabled = false;

            GestureActionGroup progOption = ProgressiveOptionsList.SelectedItem as GestureActionGroup;
            if (progOption == null) {
                return;
            }

            foreach (ActionGroup ag in _parentView.CoreWindow.Actual.CoreModel.Defaults.ActionGroups) {
                if (ag.Id.Equals(progOption.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    foreach (TaskAction ta in ag.Actions) {
                        foreach (FenleRix.Models.Device.Gestures.GestureAction ga in _progGesture.Actions) {
                            if (ga.Id.Equals(ta.Id, StringComparison.InvariantCultureIgnoreCase)) {
                                foreach (Task t1 in _parentView.CoreWindow.Actual.CoreModel.Defaults.Tasks) {
                                    if (t1.TaskId == ta.TaskId) {
                                        // A copy, so the default task keeps its own HorScrollVal.
                                        Task setTask = t1.Copy();
                                        // Assumes that the default task has a TaskParameters
                                        // object.
                                        setTask.TaskParameters.HorScrollVal = (uint)HssVal;
                                        ga.Task = setTask;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Stored again so that the saved group matches the selection the speed was written
            // for.
            _progGesture.ActionGroup = progOption.Name;
            DeviceFactory.SerializeDevice(_model, _profileGuid);
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, (ushort)_curFeature.FeatureId, 0, _profileGuid);
        }

        /// <summary>
        /// Starts keystroke capture: it hides the hint, shows the waiting text and attaches the
        /// preview key handlers.
        /// </summary>
        private void KeystrokeTextbox_Focused(object sender, RoutedEventArgs e)
        {
            KeyStrokeHint.Visibility = Visibility.Hidden;
            // we don't want useless key up & key down events being sent to the app as these might trigger some unintended events.
            // the less hacky solution is to handle all the required key strokes (+ shortcuts) but difficult and not -secure
            ((App)Application.Current).KeyHookEnable();
            // Placeholder text comes from the "TaskSelect:KeystrokeWaiting" resource, and it is
            // null when the resource is missing.
            KeystrokeTextbox.TextBoxText = (this.TryFindResource("TaskSelect:KeystrokeWaiting") as string);
            // Removing before adding keeps exactly one handler of each kind when focus returns.
            KeystrokeTextbox.RemoveHandler(TextBox.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.AddHandler(TextBox.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(TextBox.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            KeystrokeTextbox.AddHandler(TextBox.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
        }

        /// <summary>
        /// Only Windows-key releases matter here; other keys are read from Keyboard.Modifiers.
        /// </summary>
        private void KeystrokeTextbox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.LWin || e.Key == Key.RWin) { _isWinPressed = false; }
        }

        /// <summary>
        /// Captures the first non-modifier key as the tap gesture's keystroke, together with the
        /// modifiers held at that moment. It then ends capture, shows the result and saves.
        /// Example: Ctrl+Shift+S ignores Ctrl and Shift, then stores S with CtrlKey and ShiftKey
        /// true.
        /// </summary>
        private void KeystrokeTextbox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Key k = e.Key;
            // WPF reports F10 as Key.System with the real key in SystemKey, so it is mapped back
            // to be capturable.
            if(e.SystemKey == Key.F10)
            {
                k = Key.F10;
            }
            // Pressing any of these alone keeps capture waiting. Key.System is included, so other
            // system-key presses such as those made with Alt held return here too.
            List<Key> listKeys = new List<Key>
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

            // A Windows-key press is remembered for WinKey before waiting continues.
            if (listKeys.Contains(k))
            {
                if (k == Key.LWin || k == Key.RWin) { _isWinPressed = true; }
                return;
            }

            // Capture ends after one key, so later key presses type normally again.
            KeystrokeTextbox.RemoveHandler(TextBox.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(TextBox.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));

            ((App)Application.Current).KeyHookDisable();
            BlurElement(KeystrokeTextbox);

            // Fresh parameters hold just the key and modifiers; Configure is set to true.
            TaskParams tp = new TaskParams();
            tp.VirtualKey = KeyInterop.VirtualKeyFromKey(k);
            tp.Configure = true;
            // Modifiers are read when the key goes down, so they must still be held at that
            // moment.
            tp.ShiftKey = (Keyboard.Modifiers & ModifierKeys.Shift) > 0;
            tp.AltKey = (Keyboard.Modifiers & ModifierKeys.Alt) > 0;
            tp.CtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) > 0;
            // Keyboard.Modifiers is not used for the Windows key; the state tracked by the preview
            // handlers is.
            tp.WinKey = _isWinPressed;

            TaskParamKeystrokeToStringConverter c = new TaskParamKeystrokeToStringConverter();
            KeystrokeTextbox.TextBoxText = (string)c.Convert(tp, typeof(string), this.TryFindResource("TaskSelect:KeystrokeBlank") as string, null);

            // With no selection or tap gesture the keystroke is shown but not saved.
            HandlerOption ho = HandlerOptionsList.SelectedItem as HandlerOption;
            if (ho == null || _tapGesture == null)
                return;
            // New Task carrying the selected option's id, class and handler with the captured
            // parameters.
            Task newTask = new Task();
            newTask.TaskId = ho.AssociatedTask.TaskId;
            newTask.TaskClass = ho.AssociatedTask.TaskClass;
            newTask.TaskHandler = ho.AssociatedTask.TaskHandler;
            newTask.TaskParameters = tp;
            _tapGesture.Task = newTask;

            // Serialize, then post with the tap gesture's id, as the text-box saves do.
            DeviceFactory.SerializeDevice(_model, _profileGuid);
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, _featureId, (ushort)_tapGesture.Id, _profileGuid);
            // Keeps the captured key from also reaching the text box as input.
            e.Handled = true;
        }

        /// <summary>
        /// Same capture-and-save flow as the preview key handler, but the key code and modifier
        /// flags come from the caller instead of WPF key events.
        /// </summary>
        public void ExternalKeyFeeder(int vkCode, bool shift, bool control, bool alt, bool win, bool ext) {
            KeystrokeTextbox.RemoveHandler(TextBox.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(TextBox.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));

            ((App)Application.Current).KeyHookDisable();
            BlurElement(KeystrokeTextbox);

            // Unlike the preview path, the extended-key flag is also stored.
            TaskParams tp = new TaskParams();
            tp.VirtualKey = vkCode;
            tp.Configure = true;
            // Only this entry point sets ExtKey.
            tp.ExtKey = ext;
            tp.ShiftKey = shift;
            tp.AltKey = alt;
            tp.CtrlKey = control;
            tp.WinKey = win;

            TaskParamKeystrokeToStringConverter c = new TaskParamKeystrokeToStringConverter();
            KeystrokeTextbox.TextBoxText = (string)c.Convert(tp, typeof(string), this.TryFindResource("TaskSelect:KeystrokeBlank") as string, null);

            // The keystroke is shown even when nothing is selected, but only saved when an option
            // and a tap gesture exist.
            HandlerOption ho = HandlerOptionsList.SelectedItem as HandlerOption;
            if (ho == null || _tapGesture == null)
                return;
            Task newTask = new Task();
            newTask.TaskId = ho.AssociatedTask.TaskId;
            newTask.TaskClass = ho.AssociatedTask.TaskClass;
            newTask.TaskHandler = ho.AssociatedTask.TaskHandler;
            newTask.TaskParameters = tp;
            _tapGesture.Task = newTask;

            DeviceFactory.SerializeDevice(_model, _profileGuid);
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, _featureId, (ushort)_tapGesture.Id, _profileGuid);
        }

        /// <summary>
        /// Periodic save while a launch text box has focus. It skips unchanged or blank text, so an
        /// unchanged box is never rewritten.
        /// </summary>
        private void _configurableTimer_Tick(object sender, EventArgs e)
        {
            TextBox tb = GetActiveTextBox();
            if (tb == null)
            {
                return;
            }

            // Example: text "C:\tools" saved once is not saved again until it changes.
            if (tb.Text != _lastConfigurableValue && !string.IsNullOrWhiteSpace(tb.Text))
            {
                LanbeTro.GarlanixTracer.TraceWarning(string.Format("ThumbwheelHandlerControl._configurableTimer_Tick() - TASKSELECT TIMER TICK - Value changed: {0}", tb.Text));
                _lastConfigurableValue = tb.Text;
                this.UpdateFileLauncherTask(tb);
            }
        }

        /// <summary>
        /// Starts editing a launch text box: Enter ends the edit, the current text is remembered,
        /// and polling starts every 500 ms.
        /// </summary>
        private void OtherTextbox_Focused(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            // Removing before adding keeps a single Enter handler across repeated focus.
            tb.RemoveHandler(TextBox.PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));
            tb.AddHandler(TextBox.PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));

            // The starting text counts as already saved.
            _lastConfigurableValue = tb.Text;
            // Reused when still present; LostFocus and CleanUp discard it.
            if (_configurableTimer == null)
            {
                _configurableTimer = new DispatcherTimer();
                _configurableTimer.Tick += _configurableTimer_Tick;
                _configurableTimer.Interval = TimeSpan.FromMilliseconds(500);
            }
            _configurableTimer.Start();
        }

        /// <summary>
        /// Ends editing a launch text box: it detaches the Enter handler, discards the polling
        /// timer and saves the final text.
        /// </summary>
        private void OtherTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            tb.RemoveHandler(TextBox.PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));

            // Discarded instead of stopped, so the next focus builds a fresh timer.
            if (_configurableTimer != null)
            {
                _configurableTimer.Stop();
                _configurableTimer.Tick -= _configurableTimer_Tick;
                _configurableTimer = null;
            }

            // A blank box is ignored by UpdateFileLauncherTask, so clearing the text keeps the
            // stored value.
            this.UpdateFileLauncherTask(tb);
        }

        /// <summary>
        /// Enter moves focus away from the text box, so the value is saved through the lost-focus
        /// path.
        /// </summary>
        private void OtherTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            // Other keys are left for normal typing.
            if (Key.Return == e.Key)
            {
                this.BlurElement(tb);
            }
        }

        /// <summary>
        /// Lets the user pick one existing file, puts its path into the file box and saves it.
        /// Nothing changes when the dialog is cancelled or when there is no selection or tap
        /// gesture.
        /// </summary>
        private void FileLaunchDialogButton_Click(object sender, RoutedEventArgs e)
        {
            HandlerOption ho = HandlerOptionsList.SelectedItem as HandlerOption;
            if (ho == null || _tapGesture == null)
                return;

            FileNameHint.Visibility = Visibility.Hidden;
            OpenFileDialog dlgOpenEXE = new OpenFileDialog();
            dlgOpenEXE.DereferenceLinks = true;
            dlgOpenEXE.CheckFileExists = true;
            dlgOpenEXE.CheckPathExists = true;
            dlgOpenEXE.Multiselect = false;
            dlgOpenEXE.ValidateNames = true;
            // The executable filter is added only for a plain program launch; other file launches
            // show every file.
            if (_isProgramLaunch)
            {
                dlgOpenEXE.Filter = "Executable Files (*.exe, *.bat, etc)|*.exe;*.bat;*.cmd|All Files (*.*)|*.*";
            }
            // The core window is passed as the dialog's owner window.
            bool? retVal = dlgOpenEXE.ShowDialog((object)_parentView.CoreWindow as Window);
            if (retVal == true)
            {
                FileNameTextbox.Text = dlgOpenEXE.FileName;
                UpdateFileLauncherTask(FileNameTextbox);
                this.BlurElement(sender as FrameworkElement);
            }
        }

        /// <summary>
        /// Lets the user pick a folder, puts it into the folder box and saves it when the picker
        /// reports success.
        /// </summary>
        private void FolderLaunchDialogButton_Click(object sender, RoutedEventArgs e)
        {
            BrowseForFolder myBrowseForFolder = new BrowseForFolder();

            // The main window's handle is passed to the folder picker.
            string path = myBrowseForFolder.SelectFolder("Choose a folder:", "", ((MainWindow)(Application.Current.MainWindow)).WindowHandle);

            // Cancelling leaves both the text box and the stored task unchanged.
            if (myBrowseForFolder.Result)
            {
                // A null or empty path becomes empty text, which UpdateFileLauncherTask treats as
                // blank and does not save.
                FolderNameTextbox.Text = (string.IsNullOrEmpty(path) ? string.Empty : path);
                UpdateFileLauncherTask(FolderNameTextbox);
                this.BlurElement(sender as FrameworkElement);
            }
        }

    }
}
