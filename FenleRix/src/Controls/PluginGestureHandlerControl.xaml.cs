/*
 * Shows a popup panel for reassigning one device control: it lists the tasks the control may take,
 * shows a configuration area for the chosen task (keystroke, file/folder/web launch, DPI, tilt
 * speed, host switch, modifier keys, emoji or gestures) and writes every choice back into the
 * device model. The constructor resolves the model for the profile GUID, then SetupTasks builds
 * HandlerOptions and SetupGestures builds the gesture groups; the Loaded handler measures each
 * area and calls UpdateConfigurableAreas for the first, unanimated layout. Later selections go
 * through UpdateConfigurableAreas and end in SetControlTask, which stores the task, serializes the
 * model and notifies the manager. Slider and text edits are debounced by DispatcherTimers, and the
 * window-level type-to-select handler is removed and re-added around every focus change so it
 * stays attached at most once. Kill fades the panel out, and CleanUp runs from the fade-out
 * completion to detach watchers and children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using FenleRix.Models;
using FenleRix.Models.Assignments;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using FenleRix.Models.Device.Gestures;
using FenleRix.Models.Common.Description;
using FenleRix.Util;
using MgrToUiMessages = FenleRix.Util.MgrToUiMessages;
using LanbeTro;
using LanbeTro.Helpers;
using LanbeTro.Models;
using CefSharp;
using System.Text.RegularExpressions;
using GarlanixAnalytics;
using GarlanixAnalytics.AnalyticsMessages;
using FenleRix.Controls.EmojiPicker;
using FenleRix.IPC.Types;
using GarlanixEmoji;
using GarlanixEmoji.AppSpecific;

namespace FenleRix.Controls
{
   public partial class PluginGestureHandlerControl : UserControl, INotifyPropertyChanged, IShortcutTaskInterimUpdate, ITaskHostInfoUpdate // INotifyPropertyChanged needed ONLY for the ApplyTaskToAllProfilesButton activation state
	{
		#region Attached Properties
		/// <summary>
		/// Read from the source element by PositionElement; default RightTopInner. When the source
		/// reports Unknown, PositionElement uses this control's own value of the same property
		/// instead.
		/// </summary>
		public static readonly DependencyProperty PositionStrategyProperty = DependencyProperty.RegisterAttached("PositionStrategy", typeof(PositioningStrategy), typeof(PluginGestureHandlerControl), new PropertyMetadata(PositioningStrategy.RightTopInner));

		public static PositioningStrategy GetPositionStrategy(DependencyObject obj)
		{
			return (PositioningStrategy)obj.GetValue(PositionStrategyProperty);
		}

		public static void SetPositionStrategy(DependencyObject obj, PositioningStrategy value)
		{
			obj.SetValue(PositionStrategyProperty, value);
		}

		/// <summary>
		/// Offset from the source used by PositionElement. In the default strategy Left is the
		/// horizontal gap beside the source and Top is added to the source's top margin; in the
		/// absolute strategies the whole Thickness becomes Margin. The default (20, -68, 0, 0) puts
		/// the panel 20 px beside the source and 68 px above its top edge.
		/// </summary>
		public static readonly DependencyProperty PositionDistanceProperty = DependencyProperty.RegisterAttached("PositionDistance", typeof(Thickness), typeof(PluginGestureHandlerControl), new PropertyMetadata(new Thickness(20, -68, 0, 0)));

		public static Thickness GetPositionDistance(DependencyObject obj)
		{
			return (Thickness)obj.GetValue(PositionDistanceProperty);
		}

		public static void SetPositionDistance(DependencyObject obj, Thickness value)
		{
			obj.SetValue(PositionDistanceProperty, value);
		}

		/// <summary>
		/// Comma-separated task IDs read from the source in the constructor. When any are given,
		/// AddRecommendedTasksToList takes the recommended section from them, in this order,
		/// instead of the control's tasklist. Each entry goes through TryParseGenericStringToInt32
		/// and its result is added as is.
		/// </summary>
		public static readonly DependencyProperty CustomTaskListProperty = DependencyProperty.RegisterAttached("CustomTaskList", typeof(string), typeof(PluginGestureHandlerControl), new PropertyMetadata(null));

		public static string GetCustomTaskList(DependencyObject obj)
		{
			return (string)obj.GetValue(CustomTaskListProperty);
		}

		public static void SetCustomTaskList(DependencyObject obj, string value)
		{
			obj.SetValue(CustomTaskListProperty, value);
		}

		/// <summary>
		/// Comma-separated task IDs that SetupTasks seeds into coreTaskIdList, so the recommended,
		/// category and remap sections skip them. The control's own default task and the plugin
		/// categories are not filtered by this list.
		/// </summary>
		public static readonly DependencyProperty TaskExclusionListProperty = DependencyProperty.RegisterAttached("TaskExclusionList", typeof(string), typeof(PluginGestureHandlerControl), new PropertyMetadata(null));

		public static string GetTaskExclusionList(DependencyObject obj)
		{
			return (string)obj.GetValue(TaskExclusionListProperty);
		}

		public static void SetTaskExclusionList(DependencyObject obj, string value)
		{
			obj.SetValue(TaskExclusionListProperty, value);
		}

		/// <summary>
		/// Read from the source in the Loaded handler; a null value makes OutlineBrush fall back to
		/// the GenericMouseOutlineBrush resource.
		/// </summary>
		public static readonly DependencyProperty MouseImageBrushProperty = DependencyProperty.RegisterAttached("MouseImageBrush", typeof(Brush), typeof(PluginGestureHandlerControl), new PropertyMetadata(null));

		public static Brush GetMouseImageBrush(DependencyObject obj)
		{
			return (Brush)obj.GetValue(MouseImageBrushProperty);
		}

		public static void SetMouseImageBrush(DependencyObject obj, Brush value)
		{
			obj.SetValue(MouseImageBrushProperty, value);
		}

		/// <summary>
		/// Read from the source in the Loaded handler; when IsUnset reports true, ClickMargin falls
		/// back to (0, 50, 60, 0).
		/// </summary>
		public static readonly DependencyProperty ClickPlacementProperty = DependencyProperty.RegisterAttached("ClickPlacement", typeof(Thickness), typeof(PluginGestureHandlerControl), new PropertyMetadata(default(Thickness)));

		public static Thickness GetClickPlacement(DependencyObject obj)
		{
			return (Thickness)obj.GetValue(ClickPlacementProperty);
		}

		public static void SetClickPlacement(DependencyObject obj, Thickness value)
		{
			obj.SetValue(ClickPlacementProperty, value);
		}

		/// <summary>
		/// Chooses which category list SetupTasks draws its normal categories from: true picks the
		/// list named mouse_emoji_aware, false the list named default.
		/// </summary>
		public static readonly DependencyProperty IsUnicodeEmojiAwareProperty = DependencyProperty.RegisterAttached("IsUnicodeEmojiAware", typeof(bool), typeof(PluginGestureHandlerControl), new PropertyMetadata(false));

		public static bool GetIsUnicodeEmojiAware(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsUnicodeEmojiAwareProperty);
		}

		public static void SetIsUnicodeEmojiAware(DependencyObject obj, bool value)
		{
			obj.SetValue(IsUnicodeEmojiAwareProperty, value);
		}
		#endregion // Attached Properties

		#region Dependency Properties
		/// <summary>
		/// Items shown in HandlerOptionsList. While the expander is checked, options flagged as
		/// extra are parked in _extraOptions instead of here; unchecking moves them in.
		/// </summary>
		public static readonly DependencyProperty HandlerOptionsProperty = DependencyProperty.Register("HandlerOptions", typeof(ObservableCollection<HandlerOption>), typeof(PluginGestureHandlerControl), new PropertyMetadata(null));
		public ObservableCollection<HandlerOption> HandlerOptions
		{
			get
			{
				return (ObservableCollection<HandlerOption>)GetValue(HandlerOptionsProperty);
			}
			set
			{
				SetValue(HandlerOptionsProperty, value);
			}
		}

		/// <summary>
		/// Wraps HandlerOptions so the list is grouped by each option's GroupName; its source and
		/// group description are set once in the default constructor.
		/// </summary>
		public static readonly DependencyProperty HandlerOptionsViewProperty = DependencyProperty.Register("HandlerOptionsView", typeof(CollectionViewSource), typeof(PluginGestureHandlerControl), new PropertyMetadata(null));
		public CollectionViewSource HandlerOptionsView
		{
			get
			{
				return (CollectionViewSource)GetValue(HandlerOptionsViewProperty);
			}
			set
			{
				SetValue(HandlerOptionsViewProperty, value);
			}
		}

		/// <summary>
		/// Gesture action groups offered for gesture tasks, filled by SetupGestures from every
		/// action group list with the matching name, minus entries outside the OS version range.
		/// </summary>
		public static readonly DependencyProperty GestureGroupsProperty = DependencyProperty.Register("GestureGroups", typeof(ObservableCollection<GestureActionGroup>), typeof(PluginGestureHandlerControl), new PropertyMetadata(null));
		public ObservableCollection<GestureActionGroup> GestureGroups
		{
			get
			{
				return (ObservableCollection<GestureActionGroup>)GetValue(GestureGroupsProperty);
			}
			set
			{
				SetValue(GestureGroupsProperty, value);
			}
		}

		/// <summary>
		/// Rows of the custom gesture editor, one per action present on the gesture owner, rebuilt
		/// by RebuildCustomGesturesList in the order click, up, down, left, right.
		/// </summary>
		public static readonly DependencyProperty CustomGestureCollectionProperty = DependencyProperty.Register("CustomGestureCollection", typeof(ObservableCollection<GestureActionTask>), typeof(PluginGestureHandlerControl), new PropertyMetadata(null));
		public ObservableCollection<GestureActionTask> CustomGestureCollection
		{
			get
			{
				return (ObservableCollection<GestureActionTask>)GetValue(CustomGestureCollectionProperty);
			}
			set
			{
				SetValue(CustomGestureCollectionProperty, value);
			}
		}

		/// <summary>
		/// Host list for the host-switch area. TaskHostInfoUpdate replaces it with a new collection
		/// each time, and only that replacement raises OnHostInfoChanged; adding items to the
		/// existing collection does not.
		/// </summary>
		public static readonly DependencyProperty HostInfoProperty = DependencyProperty.Register("HostInfo", typeof(ObservableCollection<HostInfoModel>), typeof(PluginGestureHandlerControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnHostInfoChanged));
		public ObservableCollection<HostInfoModel> HostInfo
		{
			get
			{
				return (ObservableCollection<HostInfoModel>)GetValue(HostInfoProperty);
			}
			set
			{
				SetValue(HostInfoProperty, value);
			}
		}
		/// <summary>
		/// Toggles the two host panels from the new collection's count: zero hosts show
		/// HostSwitchNotAvail and one or more show HostSwitchAvailPanel. A null new value or a
		/// different owner type leaves both panels as they are.
		/// </summary>
		private static void OnHostInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PluginGestureHandlerControl control = d as PluginGestureHandlerControl;
			ObservableCollection<HostInfoModel> newValue = e.NewValue as ObservableCollection<HostInfoModel>;
			if (control == null || newValue == null)
				return;

			control.HostSwitchNotAvail.Visibility = (newValue.Count < 1) ? Visibility.Visible : Visibility.Collapsed;
			control.HostSwitchAvailPanel.Visibility = (newValue.Count < 1) ? Visibility.Collapsed : Visibility.Visible;
		}

		/// <summary>
		/// Set true in the constructor only for the device-wide panel (empty GUID) when app
		/// profiles are enabled and at least one app profile holds a non-null model.
		/// </summary>
		public static readonly DependencyProperty IsApplyTaskButtonVisibleProperty = DependencyProperty.Register("IsApplyTaskButtonVisible", typeof(bool), typeof(PluginGestureHandlerControl), new PropertyMetadata(false));
		public bool IsApplyTaskButtonVisible
		{
			get
			{
				return (bool)GetValue(IsApplyTaskButtonVisibleProperty);
			}
			set
			{
				SetValue(IsApplyTaskButtonVisibleProperty, value);
			}
		}

		/// <summary>
		/// Becomes true whenever this control writes an assignment (SetControlTask, a gesture group
		/// change, a custom gesture interim update); nothing here sets it back to false.
		/// </summary>
		public static readonly DependencyProperty IsApplyTaskButtonActiveProperty = DependencyProperty.Register("IsApplyTaskButtonActive", typeof(bool), typeof(PluginGestureHandlerControl), new PropertyMetadata(false));
		public bool IsApplyTaskButtonActive
		{
			get
			{
				return (bool)GetValue(IsApplyTaskButtonActiveProperty);
			}
			set
			{
				SetValue(IsApplyTaskButtonActiveProperty, value);
			}
		}

		/// <summary>
		/// Focus flag for the keystroke box label, set true on focus and false once a key is
		/// captured.
		/// </summary>
		public static readonly DependencyProperty IsKeystrokeBoxFocusedProperty = DependencyProperty.Register("IsKeystrokeBoxFocused", typeof(bool), typeof(PluginGestureHandlerControl), new PropertyMetadata(false));
		public bool IsKeystrokeBoxFocused
		{
			get
			{
				// While this control is not capturing keys and a nested ShortcutTaskSelectControl
				// is shown, the nested control's focus state is returned instead. Bindings read
				// the dependency property directly and bypass this getter, so the delegation only
				// applies to code that reads the CLR property.
				if (!_isActivelyListening && GestureTaskSelectContainer.Child != null && GestureTaskSelectContainer.Child is ShortcutTaskSelectControl)
					return ((ShortcutTaskSelectControl)GestureTaskSelectContainer.Child).IsKeystrokeBoxFocused;
				return (bool)GetValue(IsKeystrokeBoxFocusedProperty);
			}
			set
			{
				SetValue(IsKeystrokeBoxFocusedProperty, value);
			}
		}

		/// <summary>
		/// DPI slider minimum, maximum and step. The defaults 1, 11 and 1 are overwritten by
		/// ReadModelDPIValues from the model's 0x2201 or 0x2205 feature parameters.
		/// </summary>
		public static readonly DependencyProperty DpiMinProperty = DependencyProperty.Register("DpiMin", typeof(int), typeof(PluginGestureHandlerControl), new PropertyMetadata(1));
		public int DpiMin
		{
			get
			{
				return (int)GetValue(DpiMinProperty);
			}
			set
			{
				SetValue(DpiMinProperty, value);
			}
		}

		public static readonly DependencyProperty DpiMaxProperty = DependencyProperty.Register("DpiMax", typeof(int), typeof(PluginGestureHandlerControl), new PropertyMetadata(11));
		public int DpiMax
		{
			get
			{
				return (int)GetValue(DpiMaxProperty);
			}
			set
			{
				SetValue(DpiMaxProperty, value);
			}
		}

		public static readonly DependencyProperty DpiIntProperty = DependencyProperty.Register("DpiInt", typeof(int), typeof(PluginGestureHandlerControl), new PropertyMetadata(1));
		public int DpiInt
		{
			get
			{
				return (int)GetValue(DpiIntProperty);
			}
			set
			{
				SetValue(DpiIntProperty, value);
			}
		}

		/// <summary>
		/// Channel-0 DPI slider value. When the model has feature 0x2201 or 0x2205 the constructor
		/// attaches a watcher that calls ResetChangeTimer(0) on every change; ReadModelDPIValues
		/// writes it from the model's cur value.
		/// </summary>
		public static readonly DependencyProperty DpiValMasterProperty = DependencyProperty.Register("DpiValMaster", typeof(uint), typeof(PluginGestureHandlerControl), new PropertyMetadata((uint)6));
		public uint DpiValMaster
		{
			get
			{
				return (uint)GetValue(DpiValMasterProperty);
			}
			set
			{
				SetValue(DpiValMasterProperty, value);
			}
		}

		/// <summary>
		/// Channel-1 DPI slider value, watched like DpiValMaster but reported as channel 1.
		/// SetupDPIConfigurationArea fills it from the task's Dpi1 or, when that is 0 or null, from
		/// the tracked shift value or _curDpi.
		/// </summary>
		public static readonly DependencyProperty DpiVal1Property = DependencyProperty.Register("DpiVal1", typeof(uint), typeof(PluginGestureHandlerControl), new PropertyMetadata((uint)6));
		public uint DpiVal1
		{
			get
			{
				return (uint)GetValue(DpiVal1Property);
			}
			set
			{
				SetValue(DpiVal1Property, value);
			}
		}

		/// <summary>
		/// Tilt-left slider minimum, maximum and step, copied from the selected task's
		/// HorScrollMin, HorScrollMax and HorScrollInt when the TiltLeftSpeed area is shown.
		/// </summary>
		public static readonly DependencyProperty TiltLeftMinProperty = DependencyProperty.Register("TiltLeftMin", typeof(int), typeof(PluginGestureHandlerControl), new PropertyMetadata(1));
		public int TiltLeftMin
		{
			get
			{
				return (int)GetValue(TiltLeftMinProperty);
			}
			set
			{
				SetValue(TiltLeftMinProperty, value);
			}
		}

		public static readonly DependencyProperty TiltLeftMaxProperty = DependencyProperty.Register("TiltLeftMax", typeof(int), typeof(PluginGestureHandlerControl), new PropertyMetadata(11));
		public int TiltLeftMax
		{
			get
			{
				return (int)GetValue(TiltLeftMaxProperty);
			}
			set
			{
				SetValue(TiltLeftMaxProperty, value);
			}
		}

		public static readonly DependencyProperty TiltLeftIntProperty = DependencyProperty.Register("TiltLeftInt", typeof(int), typeof(PluginGestureHandlerControl), new PropertyMetadata(1));
		public int TiltLeftInt
		{
			get
			{
				return (int)GetValue(TiltLeftIntProperty);
			}
			set
			{
				SetValue(TiltLeftIntProperty, value);
			}
		}

		/// <summary>
		/// Tilt-left slider value. A watcher sends every change to ResetTiltSpeedTimer(true), which
		/// drops the first change and debounces later ones into the task's HorScrollVal.
		/// </summary>
		public static readonly DependencyProperty TiltLeftValProperty = DependencyProperty.Register("TiltLeftVal", typeof(int), typeof(PluginGestureHandlerControl), new PropertyMetadata(6));
		public int TiltLeftVal
		{
			get
			{
				return (int)GetValue(TiltLeftValProperty);
			}
			set
			{
				SetValue(TiltLeftValProperty, value);
			}
		}

		/// <summary>
		/// Tilt-right slider range and step, filled from the task's HorScroll parameters like the
		/// left-side set.
		/// </summary>
		public static readonly DependencyProperty TiltRightMinProperty = DependencyProperty.Register("TiltRightMin", typeof(int), typeof(PluginGestureHandlerControl), new PropertyMetadata(1));
		public int TiltRightMin
		{
			get
			{
				return (int)GetValue(TiltRightMinProperty);
			}
			set
			{
				SetValue(TiltRightMinProperty, value);
			}
		}

		public static readonly DependencyProperty TiltRightMaxProperty = DependencyProperty.Register("TiltRightMax", typeof(int), typeof(PluginGestureHandlerControl), new PropertyMetadata(11));
		public int TiltRightMax
		{
			get
			{
				return (int)GetValue(TiltRightMaxProperty);
			}
			set
			{
				SetValue(TiltRightMaxProperty, value);
			}
		}

		public static readonly DependencyProperty TiltRightIntProperty = DependencyProperty.Register("TiltRightInt", typeof(int), typeof(PluginGestureHandlerControl), new PropertyMetadata(1));
		public int TiltRightInt
		{
			get
			{
				return (int)GetValue(TiltRightIntProperty);
			}
			set
			{
				SetValue(TiltRightIntProperty, value);
			}
		}

		/// <summary>
		/// Tilt-right slider value; watched through ResetTiltSpeedTimer(false) with the same
		/// first-change rule as the left side.
		/// </summary>
		public static readonly DependencyProperty TiltRightValProperty = DependencyProperty.Register("TiltRightVal", typeof(int), typeof(PluginGestureHandlerControl), new PropertyMetadata(6));
		public int TiltRightVal
		{
			get
			{
				return (int)GetValue(TiltRightValProperty);
			}
			set
			{
				SetValue(TiltRightValProperty, value);
			}
		}

		/// <summary>
		/// True when the constructor could not resolve the model or when SetupTasks or
		/// SetupGestures returned false; the control object still exists in that state.
		/// </summary>
		public bool IsError { get; set; }

		/// <summary>
		/// Per-direction display text and task for the gesture diagram, refreshed by
		/// UpdateGestureTaskNames from the gesture owner's actions.
		/// </summary>
		public static readonly DependencyProperty GestureInfoProperty = DependencyProperty.Register("GestureInfo", typeof(CustomGestureInfo), typeof(PluginGestureHandlerControl), new PropertyMetadata(null));
		public CustomGestureInfo GestureInfo
		{
			get
			{
				return (CustomGestureInfo)GetValue(GestureInfoProperty);
			}
			set
			{
				SetValue(GestureInfoProperty, value);
			}
		}

		/// <summary>
		/// Copy of TargetMargin with top and bottom forced to 16, set at the end of
		/// PositionElement.
		/// </summary>
		public static readonly DependencyProperty TargetMarginVertProperty = DependencyProperty.Register("TargetMarginVert", typeof(Thickness), typeof(PluginGestureHandlerControl), new PropertyMetadata(new Thickness(0)));
		public Thickness TargetMarginVert
		{
			get
			{
				return (Thickness)GetValue(TargetMarginVertProperty);
			}
			set
			{
				SetValue(TargetMarginVertProperty, value);
			}
		}

		/// <summary>
		/// Copied from Margin at the end of PositionElement, so during an animated move it receives
		/// the margin at the moment the animation is started rather than _targetMargin.
		/// </summary>
		public static readonly DependencyProperty TargetMarginProperty = DependencyProperty.Register("TargetMargin", typeof(Thickness), typeof(PluginGestureHandlerControl), new PropertyMetadata(new Thickness(0)));
		public Thickness TargetMargin
		{
			get
			{
				return (Thickness)GetValue(TargetMarginProperty);
			}
			set
			{
				SetValue(TargetMarginProperty, value);
			}
		}

		public static readonly DependencyProperty OutlineBrushProperty = DependencyProperty.Register("OutlineBrush", typeof(Brush), typeof(PluginGestureHandlerControl), new PropertyMetadata(null));
		public Brush OutlineBrush
		{
			get
			{
				return (Brush)GetValue(OutlineBrushProperty);
			}
			set
			{
				SetValue(OutlineBrushProperty, value);
			}
		}

		public static readonly DependencyProperty ClickMarginProperty = DependencyProperty.Register("ClickMargin", typeof(Thickness), typeof(PluginGestureHandlerControl), new PropertyMetadata(default(Thickness)));
		public Thickness ClickMargin
		{
			get
			{
				return (Thickness)GetValue(ClickMarginProperty);
			}

			set
			{
				SetValue(ClickMarginProperty, value);
			}
		}
		#endregion // Dependency Properties

		#region Local Variables
		/// <summary>
		/// Owning device view, the route to the device model, the core window, the defaults and the
		/// descriptions. CleanUp sets it to null.
		/// </summary>
		private IDeviceUI _parentView;
		/// <summary>
		/// Element the panel was opened for; its Tag holds the control ID string, and its attached
		/// properties configure the task list and the placement.
		/// </summary>
		private FrameworkElement _source;

		// constant private values
		private ushort _controlFeatureId = 0x1B04;
		/// <summary>
		/// Both feature IDs are replaced by the constructor arguments. When the gesture feature ID
		/// is 0x6501, SetupGestures works on a separate gesture entry rather than on the control
		/// itself.
		/// </summary>
		private ushort _gestureFeatureId = 0x6501;
        /// <summary>
        /// Parking area for options kept out of the visible list while it is collapsed;
        /// HandlerOptionsExpanderClick and SetupTasks move options between it and HandlerOptions.
        /// </summary>
        private Collection<HandlerOption> _extraOptions = new Collection<HandlerOption>();
        /// <summary>
        /// Parsed CustomTaskList IDs, filled once in the constructor.
        /// </summary>
        private List<int> _customTaskList = new List<int>();
        /// <summary>
        /// Parsed TaskExclusionList IDs, filled once in the constructor and copied into
        /// coreTaskIdList by SetupTasks.
        /// </summary>
        private List<int> _taskExcludeList = new List<int>();
        /// <summary>
        /// The first HandlerOptionsList selection change after construction is ignored and clears
        /// this flag, so the selection set during setup is not treated as a user choice.
        /// </summary>
        private bool _isInitializing = true;
        /// <summary>
        /// Same one-shot suppression for the first GestureActionsList selection change.
        /// </summary>
        private bool _isGesturesInitializing = true;
        /// <summary>
        /// True when the gesture feature ID is 0x6501; every gesture action read or write then goes
        /// to _fakeGestureControl instead of _curControl.
        /// </summary>
        private bool _isFakeControl = true;
        /// <summary>
        /// Name of the group that was selected before the current change; used to detect leaving or
        /// entering the custom group.
        /// </summary>
        private string _lastActionGroup = string.Empty;
        private bool _isCleaningUp = false;
        /// <summary>
        /// Last known custom gesture tasks per direction; restored into the actions when the user
        /// returns to the custom group.
        /// </summary>
        private CustomGestureInfo _gestureBackupInfo = new CustomGestureInfo();
        /// <summary>
        /// True once _gestureBackupInfo holds real tasks; entering the custom group restores the
        /// backup only when this is set.
        /// </summary>
        private bool _isGestureBackupRecorded = false;
        /// <summary>
        /// Model being edited: the app-profile copy for a non-empty GUID, otherwise the device-wide
        /// model.
        /// </summary>
        private Device _model = null;
        private Feature _curFeature = null;
        private ControlId _curControl = null;
        private Feature _gestureFeature = null;
        /// <summary>
        /// Selects the Fn collections for controls and gestures, and is passed along as a flag to
        /// the DPI channel calls, the nested selector and the analytics event names.
        /// </summary>
        private bool _isFnGesture = false;
        /// <summary>
        /// Kept so CleanUp can hand the same delegate instances to RemoveValueChanged; a new lambda
        /// would not match the subscription.
        /// </summary>
        private EventHandler _dpiMasterChanged, _dpi1Changed, _tiltLeftChanged, _tiltRightChanged;
        private Gesture _fakeGestureControl = null;
        /// <summary>
        /// Option that UpdateConfigurableAreas restores when the list reports no selection.
        /// </summary>
        private HandlerOption _lastSelOpt = null;
        /// <summary>
        /// IDs of every feature on the model, gathered in SetupTasks; tasks requiring a feature are
        /// offered only when it is here, and the DPI calls use it to pick a feature ID.
        /// </summary>
        private List<int> _featureList = new List<int>();
        /// <summary>
        /// Number of DPI value changes ResetChangeTimer ignores before it starts debouncing. The
        /// first two changes after construction are ignored unless a slider gains focus first,
        /// which sets this to 0.
        /// </summary>
        private int _sliderInitCount = 2;

        // functional private values
        private bool _isProgramLaunch = false;
        private bool _isWinPressed = false;
        /// <summary>
        /// True while this control's own keystroke box is capturing; while false, external keys and
        /// the focus query go to a nested ShortcutTaskSelectControl when one is shown.
        /// </summary>
        private bool _isActivelyListening = false;
        private bool _isShowingCustomize = false;
        /// <summary>
        /// Last launch-box text committed by the poll timer, so a tick writes only when the text
        /// changed.
        /// </summary>
        private string _lastConfigurableValue = string.Empty;
        /// <summary>
        /// Set by Kill; makes FadeOutStoryboard_Completed run CleanUp and stops the selection
        /// handler from re-attaching keyboard handlers.
        /// </summary>
        private bool _isBeingKilled = false;
        /// <summary>
        /// 500 ms poll that commits launch-box text while the box has focus; created on focus and
        /// dropped on lost focus or Kill.
        /// </summary>
        private DispatcherTimer _configurableTimer = null;
        
        // animation values
        private double _targetWidth = 390;
        /// <summary>
        /// Margin the panel is moving to; AnimateMargin animates toward it and its completion
        /// handler writes it as the final value.
        /// </summary>
        private Thickness _targetMargin = new Thickness(0);
        private bool _isMarginAnimating = false;
        private Storyboard _marginStoryboard = null;
        /// <summary>
        /// Difference between the control's height and the tallest measured area or list, computed
        /// once on load.
        /// </summary>
        private double _extraHeight = 0;
        /// <summary>
        /// Natural heights of each configuration area, measured once in the Loaded handler before
        /// the areas are hidden; CalculateHeight picks the one for the visible area.
        /// </summary>
        private double _keyHeight = 0;
        private double _fileHeight = 0;
        private double _folderHeight = 0;
        private double _webHeight = 0;
        private double _hostHeight = 0;
        private double _dpiHeight = 0;
        private double _tiltLeftHeight = 0;
        private double _tiltRightHeight = 0;
        private double _advClickHeight = 0;
        private double _modKeysHeight = 0;
        private double _emojiHeight = 0;
        /// <summary>
        /// Height the option list is moving to, set by CalculateHeight and written as the final
        /// value when the height animation completes.
        /// </summary>
        private double _targetHeight = 0;
        private Storyboard _heightStoryboard = null;
        private bool _isHeightAnimating = false;
        /// <summary>
        /// Task IDs that open the gesture area instead of a normal configuration area; a control
        /// already holding one starts with the full list shown and the expander disabled.
        /// </summary>
        private List<int> _gestureTaskList = new List<int> { 156, 65580, 168, 169, 173 };
        /// <summary>
        /// Task IDs treated as pan tasks: with no configuration area they raise the pan conflict
        /// warning on controls with RawWheel 1.
        /// </summary>
        private List<int> _panTaskList = new List<int> { 131074, 65671 };

        // Slider values
        private DispatcherTimer _timer = null;
        /// <summary>
        /// DPI channel (0 or 1) last recorded as active; DpiShiftRadioButton_Checked does nothing
        /// when the checked channel already equals it.
        /// </summary>
        private uint _lastDpiChannel = 0;
        private uint _defDpi = 0;
        /// <summary>
        /// Current DPI read from the model's cur value; fallback for channel 1 and the DPI passed
        /// to the apply-to-all dialog.
        /// </summary>
        private uint _curDpi = 0;
        private DispatcherTimer _tiltTimer = null;
        /// <summary>
        /// Each side's first value change is dropped by ResetTiltSpeedTimer, which sets the
        /// matching flag; _isTiltLeftScroll records which side the pending tick belongs to.
        /// </summary>
        private bool _isTiltLeftInitialized = false;
        private bool _isTiltRightInitialized = false;
        private bool _isTiltLeftScroll = false;

        // advanced click combo anti-looping values
        private int _modKeyResetCount = 0;
        /// <summary>
        /// Together with the counter above, this suppresses change events raised by programmatic
        /// updates: each modifier checkbox UpdateConfigurableAreas is about to flip adds one to the
        /// counter and each resulting change event consumes one, while this flag absorbs one radio
        /// or combo change after a radio is checked in code.
        /// </summary>
        private bool _isAdvClkComboResetting = false;

        // apply to all profiles button
        private string _profileGuid = "";

        // inactive elements removed feature
        private int _miscCategorySupported = 0x6B01D;
        #endregion // Local Variables

        #region Constructor
        /// <summary>
        /// Sets DataContext to the control itself so the XAML bindings resolve against its own
        /// dependency properties, then creates the empty collections the setup methods fill.
        /// </summary>
        public PluginGestureHandlerControl()
		{
            DataContext = this;
            InitializeComponent();
			// We just need our LOADED handler to run in our composition hook, so remove it first to avoid running it twice just in case the event came and went before we subscribed
			RemoveHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(PluginGestureHandlerControl_Loaded));
			AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(PluginGestureHandlerControl_Loaded));

            HandlerOptions = new ObservableCollection<HandlerOption>();
            GestureGroups = new ObservableCollection<GestureActionGroup>();
            CustomGestureCollection = new ObservableCollection<GestureActionTask>();
            GestureInfo = new CustomGestureInfo();
            // The view source wraps the same HandlerOptions instance, so later additions and
            // removals show up grouped without rebuilding the view.
            HandlerOptionsView = new CollectionViewSource();
            HandlerOptionsView.Source = HandlerOptions;
            HandlerOptionsView.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
        }

		/// <summary>
		/// Order matters: the model must be resolved before SetupTasks and SetupGestures,
		/// SetupTasks fills _featureList, which the host-switch and DPI checks below read, and
		/// _curControl must exist before the emoji pickers get its ID.
		/// </summary>
		public PluginGestureHandlerControl(IDeviceUI parentView, FrameworkElement source, UInt16 controlFeatureId, UInt16 gestureFeatureId, bool isFnGesture, string guid) : this()
		{
			_parentView = parentView;
			_source = source;
			_controlFeatureId = controlFeatureId;
			_gestureFeatureId = gestureFeatureId;
            _profileGuid = guid;
            _isFnGesture = isFnGesture;

            // Multi-Profiles
            if (!String.IsNullOrEmpty(guid))
            {
                if (_parentView.DeviceModel.AppProfileDict.ContainsKey(guid))
                {
                    _model = _parentView.DeviceModel.AppProfileDict[guid];
                }
            }
            else
                _model = _parentView.DeviceModel.Device;

            // A GUID missing from AppProfileDict leaves _model null; the constructor then stops
            // with IsError set, before tasks, watchers or the key handler exist.
            if (_model == null)
            {
                IsError = true;
                return;
            }

            if (_parentView.DeviceModel.AppProfileDict.Count > 0)
            {
                if (_parentView.DeviceModel.AppProfileDict.Any(app => app.Value != null) && _parentView.Actual.IsAppProfilesEnabled && String.IsNullOrEmpty(guid))
                {
                    IsApplyTaskButtonVisible = true;
                }
            }

            // Device types 3 and 5 get their own gesture motion text; other types keep the text
            // set in XAML.
            if (3 == _model.DeviceType)
            {
                GestureMotionDetailText.Text = _parentView.Actual.TryFindResource("GestureMotionDetail") as string;
            }
            else if (5 == _model.DeviceType)
            {
                GestureMotionDetailText.Text = _parentView.Actual.TryFindResource("GestureMotionDetail_Trackball") as string;
            }
            // End Multi-Profiles

            string taskList = GetCustomTaskList(_source);
			// Each comma-separated entry is parsed on its own, and whatever
			// TryParseGenericStringToInt32 returns is added, including the value it yields for an
			// entry it cannot parse.
			if (!string.IsNullOrEmpty(taskList))
			{
				foreach (string taskIdStr in taskList.Split(','))
				{
					_customTaskList.Add(taskIdStr.TryParseGenericStringToInt32());
				}
			}

            string excludeList = GetTaskExclusionList(_source);
            if (!string.IsNullOrEmpty(excludeList))
            {
                foreach (string taskIdStr in excludeList.Split(','))
                {
                    _taskExcludeList.Add(taskIdStr.TryParseGenericStringToInt32());
                }
            }

            // The || short-circuits: when SetupTasks returns false, SetupGestures is not called at
            // all, so GestureGroups stays empty.
            IsError = (!SetupTasks() || !SetupGestures());
            // Host switch information is requested only when feature 0x1814 is present.
            if (_featureList.Contains(0x1814))
            {
                PostToMgr.SendGetHostSwitchInfo(_parentView.DeviceId);
            }

            // DPI watchers are attached only when the model has feature 0x2201 or 0x2205, while
            // the tilt watchers below are always attached.
            // DependencyPropertyDescriptor.AddValueChanged keeps a strong reference to the
            // handler, which is why CleanUp removes each one.
            if (_featureList.Contains(0x2201) || _featureList.Contains(0x2205))
            {
                DependencyPropertyDescriptor dpdMaster = DependencyPropertyDescriptor.FromProperty(DpiValMasterProperty, typeof(PluginGestureHandlerControl));
                if (dpdMaster != null)
                {
                    _dpiMasterChanged = (object sender, EventArgs e) => {
                        ResetChangeTimer(0);
                    };
                    dpdMaster.AddValueChanged(this, _dpiMasterChanged);
                }

                DependencyPropertyDescriptor dpd1 = DependencyPropertyDescriptor.FromProperty(DpiVal1Property, typeof(PluginGestureHandlerControl));
                if (dpd1 != null)
                {
                    _dpi1Changed = (object sender, EventArgs e) => {
                        ResetChangeTimer(1);
                    };
                    dpd1.AddValueChanged(this, _dpi1Changed);
                }
            }

            DependencyPropertyDescriptor dpdTiltLeft = DependencyPropertyDescriptor.FromProperty(TiltLeftValProperty, typeof(PluginGestureHandlerControl));
            if (dpdTiltLeft != null)
            {
                _tiltLeftChanged = (object sender, EventArgs e) => {
                    ResetTiltSpeedTimer(true);
                };
                dpdTiltLeft.AddValueChanged(this, _tiltLeftChanged);
            }
            DependencyPropertyDescriptor dpdTiltRight = DependencyPropertyDescriptor.FromProperty(TiltRightValProperty, typeof(PluginGestureHandlerControl));
            if (dpdTiltRight != null)
            {
                _tiltRightChanged = (object sender, EventArgs e) => {
                    ResetTiltSpeedTimer(false);
                };
                dpdTiltRight.AddValueChanged(this, _tiltRightChanged);
            }

            // Remove before add so the type-to-select handler on the core window is attached once,
            // even if another instance path already added it.
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));

            // Emoji Setup
            if (_curControl != null)
                EmojiPicker.ControlID = EmojiPickerWeChat.ControlID = _curControl.IdAsHexString;
        }

        /// <summary>
        /// Keeps the caller's gesture info as the custom backup unless SetupGestures already read
        /// the actions because the current group is custom; in that case the backup taken from the
        /// model wins.
        /// </summary>
        public PluginGestureHandlerControl(IDeviceUI parentView, FrameworkElement source, UInt16 controlFeatureId, UInt16 gestureFeatureId, bool isFnGesture, string guid, CustomGestureInfo info) : this(parentView, source, controlFeatureId, gestureFeatureId, isFnGesture, guid)
        {
            if (info != null && !_lastActionGroup.Equals("custom"))
            {
                _gestureBackupInfo = info;
                _isGestureBackupRecorded = true;
            }
        }
		#endregion // Constructor

		#region Private Methods
		/// <summary>
		/// Measures each configuration area at its natural size and then hides it, so
		/// CalculateHeight can later size the list to whichever area is shown. UpdateLayout runs
		/// first so ActualHeight values are valid. After measuring, it lays out the current
		/// selection without animation, applies the outline brush and click margin from the source,
		/// scrolls a preselected item into view and fades the panel in.
		/// </summary>
		private void PluginGestureHandlerControl_Loaded(object sender, RoutedEventArgs e)
		{
			double storedHeight = 0;
			
			// Get our area heights
			UpdateLayout();
			_keyHeight = KeystrokeArea.ActualHeight;
			if (_keyHeight > storedHeight)
				storedHeight = _keyHeight;
			KeystrokeArea.Hide();

            _emojiHeight = EmojiArea.ActualHeight;
            if (_emojiHeight > storedHeight)
                storedHeight = _emojiHeight;
            EmojiArea.Hide();

            // The second emoji area is hidden without being measured; CalculateHeight uses
            // _emojiHeight for it as well.
            EmojiWeChatArea.Hide();

            _folderHeight = FolderLaunchArea.ActualHeight;
			if (_folderHeight > storedHeight)
				storedHeight = _folderHeight;
			FolderLaunchArea.Hide();

			_fileHeight = FileLaunchArea.ActualHeight;
			if (_fileHeight > storedHeight)
				storedHeight = _fileHeight;
			FileLaunchArea.Hide();

			_webHeight = WebLaunchArea.ActualHeight;
			if (_webHeight > storedHeight)
				storedHeight = _webHeight;
			WebLaunchArea.Hide();

			_hostHeight = HostSwitchArea.ActualHeight;
			if (_hostHeight > storedHeight)
				storedHeight = _hostHeight;
			HostSwitchArea.Hide();

			_dpiHeight = DpiShiftArea.ActualHeight;
			if (_dpiHeight > storedHeight)
				storedHeight = _dpiHeight;
			DpiShiftArea.Hide();

			_tiltLeftHeight = TiltLeftScrollSpeedArea.ActualHeight;
			if (_tiltLeftHeight > storedHeight)
				storedHeight = _tiltLeftHeight;
			TiltLeftScrollSpeedArea.Hide();

			_tiltRightHeight = TiltRightScrollSpeedArea.ActualHeight;
			if (_tiltRightHeight > storedHeight)
				storedHeight = _tiltRightHeight;
			TiltRightScrollSpeedArea.Hide();

			_advClickHeight = AdvancedClickArea.ActualHeight;
			if (_advClickHeight > storedHeight)
				storedHeight = _advClickHeight;
			AdvancedClickArea.Hide();

			_modKeysHeight = ModifierKeysArea.ActualHeight;
			if (_modKeysHeight > storedHeight)
				storedHeight = _modKeysHeight;
			ModifierKeysArea.Hide();

			// The list's desired height also counts toward the tallest value; the extra height is
			// ActualHeight minus that maximum, e.g. 600 with a tallest area of 420 gives 180.
			if (HandlerOptionsList.DesiredSize.Height > storedHeight)
				storedHeight = HandlerOptionsList.DesiredSize.Height;

			//Now calculate our actual extra height that the UI requires beyond the listbox - for use later
            _extraHeight = ActualHeight - storedHeight;

			HandlerOptionsList.Height = HandlerOptionsList.DesiredSize.Height + 1; //Height on expand to.

            // First layout: areas appear without fading, sizes are set without animation and no
            // task is sent.
            UpdateConfigurableAreas(true);

			var mouseBrush = GetMouseImageBrush(_source);
			OutlineBrush = mouseBrush != null ? mouseBrush : TryFindResource("GenericMouseOutlineBrush") as Brush;

			var passedClickPlacement = GetClickPlacement(_source);
			ClickMargin = passedClickPlacement.IsUnset() ? new Thickness(0, 50, 60, 0) : passedClickPlacement;

			// When the full list is already shown and the selection is beyond the seventh item, it
			// scrolls down: selection index 10 gives offset 4.
			ScrollViewer scrViewer = ScrollHelper.GetScrollViewer(HandlerOptionsList) as ScrollViewer;
			int selIdx = HandlerOptions.IndexOf((HandlerOption)HandlerOptionsList.SelectedItem);
			if (!LessMoreButton.IsEnabled && scrViewer != null && selIdx > 6)
				scrViewer.ScrollToVerticalOffset(selIdx - 6);

			// Without a FadeInStoryboard resource the panel becomes visible at once.
			Storyboard fadeInStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
			if (fadeInStoryboard != null)
				fadeInStoryboard.Begin();
			else
			{
				Opacity = 1;
				Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Builds HandlerOptions in sections: the control's default and recommended tasks (unless a
		/// supported plugin supplies its own recommended category), the plugin categories, the
		/// normal category list, the control's remappable IDs and finally task 82. coreTaskIdList
		/// and duplicateIdSet collect every placed ID plus each task's Duplicate partner, so later
		/// sections skip them. The selection is the option matching the control's current task, and
		/// the expander state decides whether later sections go into the list or into
		/// _extraOptions. Returns false when the control feature, the control, its tasklist or
		/// every option is missing.
		/// </summary>
		private bool SetupTasks()
		{
            // OS version as a double, compared inclusively against each task's MinimumOSVersion
            // and MaximumOSVersion.
            double osVer = OsVersionHelper.getDoubleOsVersion();
            // Setup our _curFeature/_curControl/etc...
            _featureList = new List<int>();
			_curFeature = null;
			foreach (Feature feat in _model.Features)
            {
                _featureList.Add(feat.FeatureId);

                if (feat.FeatureId == _controlFeatureId)
					_curFeature = feat;
            }
            // Read Model DPI settings
            ReadModelDPIValues();
            // DPI limits are read before the control lookup, so they are set even when the method
            // then returns false.
            if (_curFeature == null)
				return false;

			// The source's Tag is the control ID string; Fn controls are looked up in a separate
			// collection of the feature.
			if (_isFnGesture)
			{
                _curControl = _curFeature.GetFnControlById(this._source.Tag.ToString());
			}
			else
			{
                _curControl = _curFeature.GetControlById(this._source.Tag.ToString());
			}
            if (_curControl == null)
                return false;

            // Task 82 is put in both ID sets up front so the recommended, category and remap
            // sections skip it; the last section adds it on its own terms.
            List<int> coreTaskIdList = new List<int> { 82 };
			HashSet<int> duplicateIdSet = new HashSet<int> { 82 }; // force "No Action" into the set
			HandlerOption selOpt = null;
			// Exclude below Defaults by setting control task
			foreach (int excludeTaskId in _taskExcludeList)
			{
				coreTaskIdList.Add(excludeTaskId);
			}
            int defTaskId = -1;
			Tasklist tasklist = null;
			// Picks the tasklist whose name equals the control's TaskIdList, ignoring case;
			// without one there is no recommended source and setup fails.
			foreach (Tasklist tl in _parentView.CoreWindow.CoreModel.Defaults.Tasklists)
            {
				if (tl.TaskName.Equals(_curControl.TaskIdList, StringComparison.InvariantCultureIgnoreCase))
                {
					tasklist = tl;
					break;
				}
            }
			if (tasklist == null)
				return false;
            // Recommended Section (Default)
			bool isRecommended = true;
			// A plugin device for this device and profile that is a supported application and
			// defines a recommended category for this control replaces the built-in default and
			// recommended sections; its tasks are added below instead.
			LanbeTro.Models.PluginDevice pluginDevice = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginDeviceByGuid(_parentView.DeviceId, _profileGuid);

			LanbeTro.Models.PluginControlId currentControl = null;
			if (pluginDevice != null && pluginDevice.Defaults.ControlIds != null
                && _parentView.CoreWindow.Actual.PluginManifestScanner.IsPluginSupportedApplicationForDevice(_parentView.DeviceId, _profileGuid))
			{
				// Plugin control IDs are hex strings and are converted before comparing with the
				// numeric control ID.
				currentControl = pluginDevice.Defaults.ControlIds.FirstOrDefault(x => _curControl.Id == NumberHelper.ConvertHexStringToUint(x.IdAsString));
				if (currentControl != null)
				{
					if (currentControl.TaskCategories.FirstOrDefault(tc => tc.CategoryId == "recommended") != null)
					{
						isRecommended = false;
					}
				}
			}

            // The default task comes from the same control on DefaultDevice; the loops do not
            // break on a match, so when several entries match, the last one sets defTaskId.
            if (isRecommended)
            { 
                foreach (Feature feat in _parentView.DeviceModel.DefaultDevice.Features)
                {
                    if (feat.FeatureId == _controlFeatureId)
                    {
                        if (_isFnGesture)
                        {
                            foreach (FnControlId curCtrl in feat.FnControlIds)
                            {
                                if (curCtrl.Id == _curControl.Id)
                                {
                                    defTaskId = curCtrl.Task.TaskId;
                                }
                            }
                        }
                        else
                        {
                            foreach (ControlId curCtrl in feat.ControlIds)
                            {
                                if (curCtrl.Id == _curControl.Id)
                                {
                                    defTaskId = curCtrl.Task.TaskId;
                                }
                            }
                        }
                    }
                }
                // Add the default task of this control if any to the top of the list
                if (defTaskId > -1)
                {
                    foreach (Task task in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                    {
                        if (task.TaskId == defTaskId)
                        {
                            // When the default task is the control's current task, the control's
                            // own Task object is used so the option carries the current
                            // parameters.
                            HandlerOption option = new HandlerOption(task.TaskId == _curControl.Task.TaskId ? _curControl.Task : task, _parentView.CoreWindow.CoreModel.Descriptions, false, GetLocalisedCategory("recommended"));
                            HandlerOptions.Add(option);
                            if (task.TaskId == _curControl.Task.TaskId)
                            {
                                selOpt = option;
                            }
                            // Adding the Duplicate partner too means a task that stands for the
                            // same action is treated as already present by later sections.
                            coreTaskIdList.Add(task.TaskId);
                            duplicateIdSet.Add(task.TaskId);
                            if (task.Duplicate != null)
                                duplicateIdSet.Add((int)task.Duplicate);
                            break;
                        }
                    }
                }

                // Add the recommended task(s)
                selOpt = AddRecommendedTasksToList(osVer, coreTaskIdList, duplicateIdSet, selOpt, tasklist);
            }

            // Each plugin category task is resolved to a core task and converted with the plugin's
            // data; names with no plugin task or no core task are skipped, as are tasks outside
            // the OS range. Recommended-category tasks go straight into the list, all others are
            // parked in _extraOptions for now.
            if (currentControl != null)
            {
                foreach (LanbeTro.Models.TaskCategory taskCategory in currentControl.TaskCategories)
                {
                    foreach (string eventTask in taskCategory.Tasks)
                    {
                        var pluginTask = pluginDevice.Tools.PluginTasks.FirstOrDefault(t => t.Name == eventTask);

                        if (pluginTask == null)
                        {
                            continue;
                        }

                        Task coreTask = _parentView.CoreWindow.Actual.PluginManifestScanner.GetTaskFromCoreDefaults(_parentView.CoreWindow.CoreModel.Defaults.Tasks, pluginTask);

                        if (coreTask == null)
                        {
                            continue;
                        }
                        coreTask = Task.ConvertFromPluginTask(coreTask, pluginTask);

                        if (coreTask != null)
                        {
                            if (coreTask.MinimumOSVersion != null &&
                                osVer < coreTask.MinimumOSVersion)
                            {
                                continue;
                            }
                            if (coreTask.MaximumOSVersion != null &&
                                osVer > coreTask.MaximumOSVersion)
                            {
                                continue;
                            }
                        }

                        HandlerOption option = new HandlerOption(coreTask, _parentView.CoreWindow.Actual.PluginManifestScanner, _profileGuid, false, GetLocalisedCategory(taskCategory.CategoryId));

                        if (taskCategory.CategoryId == "recommended")
                        {
                            HandlerOptions.Add(option);
                        }
                        else
                        {
                            _extraOptions.Add(option);
                        }

                        // Matches the control's current task by ID alone when the control's task
                        // has no name, otherwise by ID and case-insensitive name; the current
                        // parameters are then copied onto the matched option.
                        if ((coreTask.TaskId == _curControl.Task.TaskId && _curControl.Task.Name == null) || (coreTask.TaskId == _curControl.Task.TaskId && _curControl.Task.Name != null && coreTask.Name.Equals(_curControl.Task.Name, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            option.AssociatedTask.TaskParameters = _curControl.Task.TaskParameters.Copy();
                            selOpt = option;
                        }
                        coreTaskIdList.Add(coreTask.TaskId);
                        duplicateIdSet.Add(coreTask.TaskId);
                        if (coreTask.Duplicate != null)
                        {
                            duplicateIdSet.Add((int)coreTask.Duplicate);
                        }
                    }
                }
            }

			// If there wasn't a custom selection or our control task isn't in our list... activate the UP ARROW
			if (selOpt == null || !HandlerOptions.Contains(selOpt) || _gestureTaskList.Contains(_curControl.Task.TaskId))
			{
				// Full-list mode is used when nothing matched, the match was parked in
				// _extraOptions, or the current task opens the gesture area; the parked options
				// join the list now and later sections add straight to it.
				LessMoreButton.IsEnabled = false;
				LessMoreButton.IsChecked = false;
				ScrollViewer.SetVerticalScrollBarVisibility(HandlerOptionsList, ScrollBarVisibility.Auto);
				foreach (HandlerOption extraOpt in _extraOptions)
				{
					HandlerOptions.Add(extraOpt);
				}
			}
			else
			{
				// Otherwise the list starts collapsed, and the remaining sections park their
				// options in _extraOptions because the expander is enabled.
				LessMoreButton.IsEnabled = true;
				LessMoreButton.IsChecked = true;
				ScrollViewer.SetVerticalScrollBarVisibility(HandlerOptionsList, ScrollBarVisibility.Hidden);
			}

			// Setup our task list
            string categoryType = GetIsUnicodeEmojiAware(_source) ? "mouse_emoji_aware" : "default";
            // Only the first category list with the wanted name is used. A category task is
            // offered only when it is not already present by ID or Duplicate, lies in the OS
            // range, has its required feature on the model, matches the device type, and, for
            // RawXY tasks, the control has RawXY 1.
            foreach (CategoryList categoryList in _parentView.CoreWindow.CoreModel.Defaults.CategoryLists)
            {
                if (categoryList.Name == categoryType)
                {
                    foreach (Category category in categoryList.Categories)
                    {
                        foreach (Task task in category.Tasks)
                        {
                            foreach (Task possTask in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                            {
                                if (possTask.TaskId == task.TaskId && !duplicateIdSet.Contains(task.TaskId) && (possTask.Duplicate == null || !duplicateIdSet.Contains((int)possTask.Duplicate)) && !coreTaskIdList.Contains(task.TaskId) && (possTask.Duplicate == null || !coreTaskIdList.Contains((int)possTask.Duplicate)) && (!possTask.MinimumOSVersion.HasValue || osVer >= possTask.MinimumOSVersion) && (!possTask.MaximumOSVersion.HasValue || osVer <= possTask.MaximumOSVersion) && (possTask.Feature == null || _featureList.Contains((int)possTask.Feature)) && (possTask.DeviceType == null || _parentView.DeviceType == possTask.DeviceType) && (possTask.RawXY == null || 0 == possTask.RawXY || 1 == _curControl.RawXY))
                                {
                                    // The control's own Task object is used when the IDs match so
                                    // existing parameters survive.
                                    Task useTask = possTask.TaskId == _curControl.Task.TaskId ? _curControl.Task : possTask;
                                    HandlerOption option = new HandlerOption(useTask, GetTaskName(useTask), true, GetLocalisedCategory(category.CategoryId));
                                    // Selection also matches through Duplicate in both directions:
                                    // if this task's Duplicate equals the current task ID, or the
                                    // current task's Duplicate equals this task's ID, the option
                                    // is selected.
                                    if (possTask.TaskId == _curControl.Task.TaskId || (possTask.Duplicate != null && possTask.Duplicate == _curControl.Task.TaskId) || (_curControl.Task.Duplicate != null && possTask.TaskId == _curControl.Task.Duplicate))
                                    {
                                        selOpt = option;
                                    }
                                    coreTaskIdList.Add(task.TaskId);
                                    duplicateIdSet.Add(task.TaskId);
                                    if (possTask.Duplicate != null)
                                    {
                                        duplicateIdSet.Add((int)possTask.Duplicate);
                                    }

                                    // Misc category deactivation for subsequent mice
                                    if ((long)this._parentView.DeviceId != _miscCategorySupported && category.CategoryId == "misc")
                                    {
                                        // For devices whose ID differs from
                                        // _miscCategorySupported, a misc-category task ends here
                                        // after its IDs were recorded, so it is dropped and the
                                        // remap section cannot add it either.
                                        break;
                                    }

                                    // Add the normal category task(s)
                                    if (LessMoreButton.IsEnabled)
                                    {
                                        _extraOptions.Add(option);
                                    }
                                    else
                                    {
                                        HandlerOptions.Add(option);
                                    }
                                }
                            }
                        }
                    }

                    break;
                }
            }

			// Setup our supported task list
			foreach (RemappableId remapTask in _curControl.RemappableIdList)
			{
				// Remappable IDs declared on the control add any tasks still missing; the filter
				// equals the category one except that RawXY is not checked, and the group label
				// comes from the first category list that contains the task.
				foreach (Task possTask in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
				{
					if (possTask.TaskId == remapTask.TaskId && !duplicateIdSet.Contains(possTask.TaskId) && (possTask.Duplicate == null || !duplicateIdSet.Contains((int)possTask.Duplicate)) && !coreTaskIdList.Contains(remapTask.TaskId) && (possTask.Duplicate == null || !coreTaskIdList.Contains((int)possTask.Duplicate)) && (!possTask.MinimumOSVersion.HasValue || osVer >= possTask.MinimumOSVersion) && (!possTask.MaximumOSVersion.HasValue || osVer <= possTask.MaximumOSVersion) && (possTask.Feature == null || _featureList.Contains((int)possTask.Feature)) && (possTask.DeviceType == null || _parentView.DeviceType == possTask.DeviceType))
					{
						Task useTask = possTask.TaskId == _curControl.Task.TaskId ? _curControl.Task : possTask;
						HandlerOption option = new HandlerOption(useTask, GetTaskName(useTask), true, GetLocalisedTaskCategory(useTask));
						if (possTask.TaskId == _curControl.Task.TaskId)
						{
							selOpt = option;
						}
						coreTaskIdList.Add(remapTask.TaskId);
						duplicateIdSet.Add(remapTask.TaskId);
						if (possTask.Duplicate != null)
						{
							duplicateIdSet.Add((int)possTask.Duplicate);
						}

						// Add the normal remap task(s)
						if (LessMoreButton.IsEnabled)
						{
							_extraOptions.Add(option);
						}
						else
						{
							HandlerOptions.Add(option);
						}
					}
				}
			}

			// Add task 82 unless task 1317 is already in the list
			bool panLeftRightFound = false;
			// Task 82 is added last unless task 1317 is already in HandlerOptions; parked options
			// are not searched, and the ID sets are not consulted for 82.
			foreach (HandlerOption ho in HandlerOptions)
			{
				if (ho.AssociatedTask.TaskId == 1317)
				{
					panLeftRightFound = true;
					break;
				}
			}
			foreach (Task possTask in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
			{
				if (possTask.TaskId == 82 && !panLeftRightFound)
				{
					Task useTask = possTask.TaskId == _curControl.Task.TaskId ? _curControl.Task : possTask;
					HandlerOption option = new HandlerOption(useTask, GetTaskName(useTask), true, GetLocalisedTaskCategory(useTask));
					if (possTask.TaskId == _curControl.Task.TaskId)
					{
						selOpt = option;
					}
					if (LessMoreButton.IsEnabled)
					{
						_extraOptions.Add(option);
					}
					else
					{
						HandlerOptions.Add(option);
					}
					break;
				}
			}

			// Verify we have at least one item
			if (HandlerOptions.Count < 1)
				return false;

			// Now setup our startup launch stuff
			if (selOpt != null && selOpt.ConfigurableOption != ConfigurableOptions.None)
				selOpt.IsConfigurableOptionSet = true;
			// Falls back to the first option when nothing matched the current task. A configurable
			// option that matched was flagged as set just above, which makes
			// UpdateConfigurableAreas write it again when it is reselected.
			_lastSelOpt = (selOpt == null) ? HandlerOptions[0] : selOpt;
			HandlerOptionsList.SelectedItem = _lastSelOpt;
            // Profile panels that open on a DPI option sync the channel radios from the tracked
            // DPI state right away.
            if ((ConfigurableOptions.DpiShift == _lastSelOpt.ConfigurableOption || ConfigurableOptions.DpiAdjustment == _lastSelOpt.ConfigurableOption) && !String.IsNullOrEmpty(_profileGuid))
            {
                UpdateSelectedDpiChannel(_profileGuid);
            }

            return true;
		}

        /// <summary>
        /// Adds the recommended section from the custom task list when one was given, otherwise
        /// from the tasklist, keeping that list's order. A candidate must pass the shared filters
        /// and be absent from idList and duplicatesSet by ID and by Duplicate; accepted IDs are
        /// added to both collections, which belong to the caller. Returns the option matching the
        /// control's current task, or the selOpt passed in when none matched.
        /// </summary>
        private HandlerOption AddRecommendedTasksToList(double osVer, List<int> idList, HashSet<int> duplicatesSet,
            HandlerOption selOpt, Tasklist tl)
        {
            if (_customTaskList != null && _customTaskList.Count > 0)
            {
                foreach (int taskId in _customTaskList)
                {
                    foreach (Task task in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                    {
                        if (task.TaskId == taskId && !idList.Contains(taskId) && (task.Duplicate == null || !idList.Contains((int)task.Duplicate)) && !duplicatesSet.Contains(task.TaskId) && (task.Duplicate == null || !duplicatesSet.Contains((int)task.Duplicate)) && (!task.MinimumOSVersion.HasValue || osVer >= task.MinimumOSVersion) && (!task.MaximumOSVersion.HasValue || osVer <= task.MaximumOSVersion) && (task.Feature == null || _featureList.Contains((int)task.Feature)) && (task.DeviceType == null || _parentView.DeviceType == task.DeviceType) && (task.RawXY == null || 0 == task.RawXY || 1 == _curControl.RawXY))
                        {
                            // This section hands HandlerOption the descriptions model rather than
                            // a resolved name, unlike the category and remap sections, which pass
                            // GetTaskName.
                            HandlerOption option = new HandlerOption(task.TaskId == _curControl.Task.TaskId ? _curControl.Task : task, _parentView.CoreWindow.CoreModel.Descriptions, false, GetLocalisedCategory("recommended"));
                            HandlerOptions.Add(option);
                            if (task.TaskId == _curControl.Task.TaskId)
                            {
                                selOpt = option;
                            }
                            idList.Add(taskId);
                            duplicatesSet.Add(taskId);
                            if (task.Duplicate != null)
                            {
                                duplicatesSet.Add((int)task.Duplicate);
                            }
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (Task catTask in tl.Tasks)
                {
                    foreach (Task task in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                    {
                        if (task.TaskId == catTask.TaskId && !idList.Contains(catTask.TaskId) && (task.Duplicate == null || !idList.Contains((int)task.Duplicate)) && !duplicatesSet.Contains(task.TaskId) && (task.Duplicate == null || !duplicatesSet.Contains((int)task.Duplicate)) && (!task.MinimumOSVersion.HasValue || osVer >= task.MinimumOSVersion) && (!task.MaximumOSVersion.HasValue || osVer <= task.MaximumOSVersion) && (task.Feature == null || _featureList.Contains((int)task.Feature)) && (task.DeviceType == null || _parentView.DeviceType == task.DeviceType) && (task.RawXY == null || 0 == task.RawXY || 1 == _curControl.RawXY))
                        {
                            HandlerOption option = new HandlerOption(task.TaskId == _curControl.Task.TaskId ? _curControl.Task : task, _parentView.CoreWindow.CoreModel.Descriptions, false, GetLocalisedCategory("recommended"));
                            HandlerOptions.Add(option);
                            if (task.TaskId == _curControl.Task.TaskId)
                            {
                                selOpt = option;
                            }
                            idList.Add(catTask.TaskId);
                            duplicatesSet.Add(catTask.TaskId);
                            if (task.Duplicate != null)
                            {
                                duplicatesSet.Add((int)task.Duplicate);
                            }
                            break;
                        }
                    }
                }
            }
            return selOpt;
        }

        /// <summary>
        /// Resolves a display name: the core description for the task ID, then the plugin
        /// translation of the task's Name for this profile, then a placeholder holding the hex ID.
        /// </summary>
        private string GetTaskName(Task useTask)
        {
            // Try native tasks first from description
            foreach (TaskDescription desc in _parentView.CoreWindow.CoreModel.Descriptions.TaskDescriptions)
            {
                if (desc.TaskId == useTask.TaskId)
                {
                    return desc.Description;
                }
            }
            string result = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginTranslationString(_profileGuid, useTask.Name, true);
            if (!String.IsNullOrEmpty(result))
            {
                return result;
            }
            // Worst case scenario, missing translation
            return string.Format("(Missing Description {0})", useTask.TaskIdAsHexString);
        }

        /// <summary>
        /// Searches only the first category list, whatever its name, and localises the first
        /// category containing the task ID; returns the literal text Missing category when the list
        /// is absent or no category holds the task.
        /// </summary>
        private string GetLocalisedTaskCategory(Task useTask)
        {
            if (_parentView.CoreWindow.CoreModel.Defaults.CategoryLists != null && _parentView.CoreWindow.CoreModel.Defaults.CategoryLists.Count > 0)
            {
                foreach (Category cat in _parentView.CoreWindow.CoreModel.Defaults.CategoryLists[0].Categories)
                {
                    if (cat.Tasks.Any(t => t.TaskId == useTask.TaskId))
                    {
                        return GetLocalisedCategory(cat.CategoryId);
                    }
                }
            }
            return "Missing category";
        }

        /// <summary>
        /// Maps a category ID to its description; an unknown, blank or null ID is returned
        /// unchanged, so null in gives null out.
        /// </summary>
        private string GetLocalisedCategory(string groupName)
        {
            if (!string.IsNullOrWhiteSpace(groupName))
            {
                foreach (CategoryDescription desc in _parentView.CoreWindow.CoreModel.Descriptions.CategoriDescriptions)
                {
                    if (desc.Id == groupName)
                    {
                        return desc.Description;
                    }
                }
            }
            return groupName;
        }

		/// <summary>
		/// Finds the gesture feature and the gesture owner, fills GestureGroups from the named
		/// action group lists and selects the owner's current group, falling back to the first.
		/// When the current group is custom, the present actions are recorded as the backup.
		/// Returns false if the feature, the gesture entry, any option or any group is missing; it
		/// reads _curControl, so it must run after a successful SetupTasks.
		/// </summary>
		private bool SetupGestures()
		{
            double osVer = OsVersionHelper.getDoubleOsVersion();
            // Setup our _gestureFeature/_fakeGestureControl/etc...
            foreach (Feature feat in _model.Features)
			{
				if (this._gestureFeatureId == feat.FeatureId)
				{
					_gestureFeature = feat;
					break;
				}
            }
			if (_gestureFeature == null)
				return false;

			// Feature 0x6501 keeps gestures as separate entries whose ID is the control ID plus
			// 10000: control 195 maps to gesture entry 10195.
			_isFakeControl = (_gestureFeature.FeatureId == 0x6501);
			if (_isFakeControl)
			{
                if (_isFnGesture)
                {
                    foreach (FnGesture gest in _gestureFeature.FnGestures)
                    {
                        if (gest.Id == (_curControl.Id + 10000))
                        {
                            _fakeGestureControl = gest;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (Gesture gest in _gestureFeature.Gestures)
                    {
                        if (gest.Id == (_curControl.Id + 10000))
                        {
                            _fakeGestureControl = gest;
                            break;
                        }
                    }
                }

                if (_fakeGestureControl == null)
					return false;
			}

			// Setup our gestures
			List<string> idList = new List<string>();
			GestureActionGroup selGesture = null;
            string actionGroupListId = _isFakeControl ? _fakeGestureControl.ActionGroupListId : _curControl.ActionGroupListId;
            string actionGroupId = _isFakeControl ? _fakeGestureControl.ActionGroup : _curControl.ActionGroup;
            // Every action group list with a matching name contributes, not only the first.
            foreach (ActionGroupList agl in _parentView.CoreWindow.Actual.CoreModel.Defaults.ActionGroupLists)
            {
                if (agl.Name.Equals(actionGroupListId, StringComparison.InvariantCultureIgnoreCase))
                { 
                    foreach (ActionGroupRef agRef in agl.ActionGroupRefs)
                    {
                        if ((agRef.MinimumOSVersion != null && osVer < agRef.MinimumOSVersion)
                            || (agRef.MaximumOSVersion != null && osVer > agRef.MaximumOSVersion))
                        {
                            continue;
                        }

                        GestureActionGroup option = new GestureActionGroup(agRef.Id, _parentView.CoreWindow.CoreModel.Descriptions, false, false, "");
                        GestureGroups.Add(option);
                        if (agRef.Id.Equals(actionGroupId, StringComparison.InvariantCultureIgnoreCase))
                            selGesture = option;
                        idList.Add(agRef.Id);
                    }
                }
            }

            // The task list is checked again so gesture setup also fails when no task options
            // exist.
            if (HandlerOptions.Count < 1) 
				return false;
			if (GestureGroups.Count < 1) 
				return false;

			GestureActionsList.SelectedItem = selGesture == null ? GestureGroups[0] : selGesture;
			_lastActionGroup = ((GestureActionGroup)GestureActionsList.SelectedItem).Name;

			if (_lastActionGroup.Equals("custom"))
			{
                // Only the up, down, left, right and click action IDs are recorded; other IDs are
                // ignored.
                foreach (GestureAction curAction in _isFakeControl ? _fakeGestureControl.Actions : _curControl.Actions)
				{
					switch (curAction.Id)
					{
						case "up": { _gestureBackupInfo.GestureUpId = curAction.Task; break; }
						case "down": { _gestureBackupInfo.GestureDownId = curAction.Task; break; }
						case "left": { _gestureBackupInfo.GestureLeftId = curAction.Task; break; }
						case "right": { _gestureBackupInfo.GestureRightId = curAction.Task; break; }
						case "click": { _gestureBackupInfo.GestureClickId = curAction.Task; break; }
					}
				}
				_isGestureBackupRecorded = true;
			}

			RebuildCustomGesturesList();
			return true;
		}

		/// <summary>
		/// Builds one editor row per matching action in the fixed order click, up, down, left,
		/// right, comparing IDs case-insensitively; directions the owner lacks get no row. The
		/// first row is selected when any exist.
		/// </summary>
		private void RebuildCustomGesturesList()
		{
			List<string> idList = new List<string>();
			idList.Add("click");
			idList.Add("up");
			idList.Add("down");
			idList.Add("left");
			idList.Add("right");

			CustomGestureCollection.Clear();
			foreach (string id in idList)
			{
                foreach (GestureAction curAction in _isFakeControl ? _fakeGestureControl.Actions : _curControl.Actions)
				{
					if (curAction.Id.Equals(id, StringComparison.InvariantCultureIgnoreCase))
					{
                        CustomGestureCollection.Add(new GestureActionTask(curAction.Id, curAction.Task.TaskId, GetTaskName(curAction.Task), null));
					}
				}
			}

			if (CustomGestureCollection.Count > 0)
			{
				CustomizeGesturesListView.SelectedIndex = 0;
			}
		}

        /// <summary>
        /// Copies the current action tasks into the backup and, when the parent view implements
        /// ICustomGestureUpdates, pushes it with the owner's ID. Called when leaving the custom
        /// group and after each custom action edit.
        /// </summary>
        private void BackupGestureInfo()
        {
            foreach (GestureAction curAction in _isFakeControl ? _fakeGestureControl.Actions : _curControl.Actions)
            {
                switch (curAction.Id)
                {
                    case "up": { _gestureBackupInfo.GestureUpId = curAction.Task; break; }
                    case "down": { _gestureBackupInfo.GestureDownId = curAction.Task; break; }
                    case "left": { _gestureBackupInfo.GestureLeftId = curAction.Task; break; }
                    case "right": { _gestureBackupInfo.GestureRightId = curAction.Task; break; }
                    case "click": { _gestureBackupInfo.GestureClickId = curAction.Task; break; }
                }
            }
            _isGestureBackupRecorded = true;
            // The owner ID is the gesture entry ID for feature 0x6501, otherwise the control ID.
            int ctrlID = _isFakeControl ? _fakeGestureControl.Id : _curControl.Id;
            if (_parentView is ICustomGestureUpdates)
            {
                ((ICustomGestureUpdates)_parentView).UpdateCustomGestureInfo(ctrlID, _gestureBackupInfo);
            }
        }

		/// <summary>
		/// Layout switch for the selected option: fades every area out, then picks one area, a
		/// target width (390 plain, 550 or 625 mid, 968 gesture) and a transition storyboard, and
		/// for non-initial calls writes the option's task. It then repositions and resizes the
		/// panel and, on controls with RawWheel 1, may show the conflict warning. With
		/// initialPositioning true, areas appear without fading, sizes are set without animation
		/// and nothing is sent.
		/// </summary>
		private void UpdateConfigurableAreas(bool initialPositioning, string actionDisplayName = "")
		{
            HandlerOption selOpt = HandlerOptionsList.SelectedItem as HandlerOption;
			// Falls back to the remembered option when the list has no selection, and gives up if
			// there is none.
			if (selOpt == null)
			{
				HandlerOptionsList.SelectedItem = _lastSelOpt;
				selOpt = _lastSelOpt;
			}
			if (selOpt == null)
				return;

			_targetWidth = 390;
			ConflictTasks conflictTask = ConflictTasks.None;
			// Default storyboard for options without an area; each branch below replaces it with
			// its own wide or mid variant.
			string transitionStoryboardTarget = initialPositioning ? "ImmediateToThinStoryboard" : "TransitionToThinStoryboard";

			// Hide our areas
			KeystrokeArea.FadeOut();
			FolderLaunchArea.FadeOut();
			FileLaunchArea.FadeOut();
			WebLaunchArea.FadeOut();
			TiltLeftScrollSpeedArea.FadeOut();
			TiltRightScrollSpeedArea.FadeOut();
			HostSwitchArea.FadeOut();
			DpiShiftArea.FadeOut();
			GestureBorder.FadeOut();
			AdvancedClickArea.FadeOut();
			ModifierKeysArea.FadeOut();
            EmojiArea.FadeOut();
            EmojiWeChatArea.FadeOut();

			Storyboard transStoryboard;

            // Gesture tasks need a selected action group; without one the method returns before
            // any layout, leaving every area faded out.
            if (_gestureTaskList.Contains(selOpt.AssociatedTask.TaskId))
            {
                conflictTask = ConflictTasks.GestureTask;
				GestureActionGroup selAction = GestureActionsList.SelectedItem as GestureActionGroup;
				if (selAction == null)
					return;

                _targetWidth = 968;
				transitionStoryboardTarget = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

				if (initialPositioning)
					GestureBorder.Show();
				else
					GestureBorder.FadeIn();
				GestureCustomizeButton.Visibility = selAction.Name.Equals("custom") ? Visibility.Visible : Visibility.Hidden;
                // Gesture tasks always use the full list: a collapsed list is unchecked and its
                // handler moves the extras in and recomputes height; the expander stays disabled
                // either way.
                if (LessMoreButton.IsChecked.Value)
                {
                    LessMoreButton.IsEnabled = false;
                    LessMoreButton.IsChecked = false;
                    HandlerOptionsExpanderClick(this, null);
                }
                else
                {
                    LessMoreButton.IsEnabled = false;
                    LessMoreButton.IsChecked = false;
                }
				UpdateGestureTaskNames();
                // The gesture task is written on every non-initial selection, with no
                // IsConfigurableOptionSet check.
                if (!initialPositioning)
                    SetControlTask(selOpt, selOpt.AssociatedTask);
            }
            else
            {
                // Cleared for every non-gesture option and set again only in the program-launch
                // case below, where it limits the file dialog to executable types.
                _isProgramLaunch = false;
                switch (selOpt.ConfigurableOption)
                {
                    // Both emoji options use the 625 width. An option already set is written again
                    // at once, then the picker is pointed at the emoji whose text is stored in
                    // Command.
                    case ConfigurableOptions.Emoji:
                        _targetWidth = 625;
                        transitionStoryboardTarget = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                        if (initialPositioning)
                            EmojiArea.Show();
                        else
                            EmojiArea.FadeIn();
                        if (initialPositioning)
                        {
                            if (LessMoreButton.IsChecked.Value)
                                HandlerOptionsList.Height = _emojiHeight;
                        }
                        if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                            SetControlTask(selOpt, selOpt.AssociatedTask);
                        //Guess Emoji
                        try
                        {
                            string unicode = selOpt.AssociatedTask.TaskParameters.Command;
                            // A failed lookup is logged and the picker keeps its previous
                            // selection.
                            EmojiData.Emoji currentEmojiSelected = EmojiData.Lookup[unicode];
                            if (currentEmojiSelected != null)
                            {
                                EmojiPicker.SelectedEmoji = currentEmojiSelected;
                            }
                        }
                        catch (Exception ex)
                        {
                            GarlanixTracer.TraceError($"PluginGestureHandlerControl.UpdateConfigurableAreas() - EmojiData.Lookup[selOpt.AssociatedTask.TaskParameters.Command]: {ex.Message}");
                        }
                        break;
                    case ConfigurableOptions.EmojiWeChat:
                        _targetWidth = 625;
                        transitionStoryboardTarget = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                        if (initialPositioning)
                            EmojiWeChatArea.Show();
                        else
                            EmojiWeChatArea.FadeIn();
                        if (initialPositioning)
                        {
                            if (LessMoreButton.IsChecked.Value)
                                HandlerOptionsList.Height = _emojiHeight;
                        }
                        if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                            SetControlTask(selOpt, selOpt.AssociatedTask);
                        //Guess Emoji
                        try
                        {
                            WeChatEmojiData currentEmojiSelected = WeChatEmoji.Lookup(selOpt.AssociatedTask.TaskParameters.Command);
                            if (currentEmojiSelected != null)
                            {
                                EmojiPickerWeChat.SelectedEmoji = currentEmojiSelected;
                            }
                        }
                        catch (Exception ex)
                        {
                            GarlanixTracer.TraceError($"PluginGestureHandlerControl.UpdateConfigurableAreas() - WeChatEmojiArea: {ex.Message}");
                        }
                        break;
                    // The box shows the stored keystroke as text until a new one is captured;
                    // VirtualKey is passed as the converter parameter.
                    case ConfigurableOptions.KeySelect:
                        _targetWidth = 550;
                        transitionStoryboardTarget = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                        if (initialPositioning)
                            KeystrokeArea.Show();
                        else
                            KeystrokeArea.FadeIn();
                        if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                            SetControlTask(selOpt, selOpt.AssociatedTask);
                        TaskParamKeystrokeToStringConverter keystrokeConv = new TaskParamKeystrokeToStringConverter();
                        KeystrokeTextbox.TextBoxText = (string)keystrokeConv.Convert(selOpt.AssociatedTask.TaskParameters, typeof(string), selOpt.AssociatedTask.TaskParameters.VirtualKey, null);
                        break;
                    case ConfigurableOptions.FolderLaunch:
                        _targetWidth = 550;
                        transitionStoryboardTarget = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                        if (initialPositioning)
                            FolderLaunchArea.Show();
                        else
                            FolderLaunchArea.FadeIn();
                        // An option that is already set is saved again with its own path, then the
                        // box is refilled from the option. A blank path writes
                        // nothing.
                        if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                            UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.Executable);
                        // The box is always refilled from the option, so text typed earlier but
                        // never committed is replaced.
                        FolderNameTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.Executable;
                        break;
                    // The file option is routed by its parameters: OpenFile true shows the file
                    // area, otherwise OpenFolder true shows the folder area, and neither shows the
                    // file area in program-launch mode.
                    case ConfigurableOptions.FileLaunch:
                        _targetWidth = 550;
                        transitionStoryboardTarget = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                        // Added for when you map an old "filelauncher/programlauncher" task to a new UI
                        if (selOpt.AssociatedTask.TaskParameters.OpenFile.HasValue && selOpt.AssociatedTask.TaskParameters.OpenFile.Value)
                        {
                            if (initialPositioning)
                                FileLaunchArea.Show();
                            else
                                FileLaunchArea.FadeIn();
                            if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                                UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.Executable);
                            FileNameTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.Executable;
                        }
                        else if (selOpt.AssociatedTask.TaskParameters.OpenFolder.HasValue && selOpt.AssociatedTask.TaskParameters.OpenFolder.Value)
                        {
                            if (initialPositioning)
                                FolderLaunchArea.Show();
                            else
                                FolderLaunchArea.FadeIn();
                            if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                                UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.Executable);
                            FolderNameTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.Executable;
                        }
                        else
                        {
                            if (initialPositioning)
                                FileLaunchArea.Show();
                            else
                                FileLaunchArea.FadeIn();
                            if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                                UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.Executable);
                            FileNameTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.Executable;
                            _isProgramLaunch = true;
                        }
                        break;
                    case ConfigurableOptions.WebLaunch:
                        _targetWidth = 550;
                        transitionStoryboardTarget = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                        if (initialPositioning)
                            WebLaunchArea.Show();
                        else
                            WebLaunchArea.FadeIn();
                        if (!initialPositioning && selOpt.IsConfigurableOptionSet)
                            UpdateFileLauncherTask(selOpt.AssociatedTask.TaskParameters.WebUrl);
                        WebAddressTextbox.TextBoxText = selOpt.AssociatedTask.TaskParameters.WebUrl;
                        break;
                    // Range, step and value come from the task. A change of TiltLeftVal here
                    // reaches the tilt watcher like a user change, except the very first change,
                    // which ResetTiltSpeedTimer drops.
                    case ConfigurableOptions.TiltLeftSpeed:
                        _targetWidth = 550;
                        transitionStoryboardTarget = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                        if (initialPositioning)
                            TiltLeftScrollSpeedArea.Show();
                        else
                            TiltLeftScrollSpeedArea.FadeIn();
                        if (initialPositioning)
                        {
                            if (LessMoreButton.IsChecked.Value)
                                HandlerOptionsList.Height = _tiltLeftHeight;
                        }
                        TiltLeftMin = (int)selOpt.AssociatedTask.TaskParameters.HorScrollMin;
                        TiltLeftMax = (int)selOpt.AssociatedTask.TaskParameters.HorScrollMax;
                        TiltLeftInt = (int)selOpt.AssociatedTask.TaskParameters.HorScrollInt;
                        TiltLeftVal = (int)selOpt.AssociatedTask.TaskParameters.HorScrollVal;
                        if (!initialPositioning)
                            SetControlTask(selOpt, selOpt.AssociatedTask);
                        break;
                    case ConfigurableOptions.TiltRightSpeed:
                        _targetWidth = 550;
                        transitionStoryboardTarget = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                        if (initialPositioning)
                            TiltRightScrollSpeedArea.Show();
                        else
                            TiltRightScrollSpeedArea.FadeIn();
                        if (initialPositioning)
                        {
                            if (LessMoreButton.IsChecked.Value)
                                HandlerOptionsList.Height = _tiltRightHeight;
                        }
                        TiltRightMin = (int)selOpt.AssociatedTask.TaskParameters.HorScrollMin;
                        TiltRightMax = (int)selOpt.AssociatedTask.TaskParameters.HorScrollMax;
                        TiltRightInt = (int)selOpt.AssociatedTask.TaskParameters.HorScrollInt;
                        TiltRightVal = (int)selOpt.AssociatedTask.TaskParameters.HorScrollVal;
                        if (!initialPositioning)
                            SetControlTask(selOpt, selOpt.AssociatedTask);
                        break;
                    // The host-switch area only affects layout here; its content comes from
                    // HostInfo.
                    case ConfigurableOptions.EasySwitch:
                        _targetWidth = 550;
                        transitionStoryboardTarget = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                        if (initialPositioning)
                            HostSwitchArea.Show();
                        else
                            HostSwitchArea.FadeIn();
                        if (initialPositioning)
                        {
                            if (LessMoreButton.IsChecked.Value)
                                HandlerOptionsList.Height = _hostHeight;
                        }
                        if (!initialPositioning)
                            SetControlTask(selOpt, selOpt.AssociatedTask);
                        break;
                    // Both DPI options share one area and mark a DPI conflict; the last argument
                    // only toggles the advanced description text.
                    case ConfigurableOptions.DpiAdjustment:
                        conflictTask = ConflictTasks.DPISwitchTask;
                        transitionStoryboardTarget = SetupDPIConfigurationArea(initialPositioning, selOpt, true);
                        break;
                    case ConfigurableOptions.DpiShift:
                        conflictTask = ConflictTasks.DPISwitchTask;
                        transitionStoryboardTarget = SetupDPIConfigurationArea(initialPositioning, selOpt, false);
                        break;
                    // Non-initial calls first rebuild and write the task from the current radio
                    // and checkbox state, then the controls are set from the option's parameters.
                    // A radio checked in code sets _isAdvClkComboResetting, and each checkbox
                    // whose value will change adds one to _modKeyResetCount, so the change events
                    // these assignments raise are ignored.
                    case ConfigurableOptions.AdvancedClick:
                        _targetWidth = 550;
                        transitionStoryboardTarget = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                        if (initialPositioning)
                            AdvancedClickArea.Show();
                        else
                            AdvancedClickArea.FadeIn();
                        if (initialPositioning)
                        {
                            if (LessMoreButton.IsChecked.Value)
                                HandlerOptionsList.Height = _advClickHeight;
                        }
                        if (!initialPositioning)
                            UpdateModifierTask(selOpt);
                        // VirtualKey 0 leaves the radios untouched. Radio Tags hold the
                        // virtual-key number as text, and a Tag that fails to parse compares as 0.
                        if (selOpt.AssociatedTask.TaskParameters.VirtualKey > 0)
                        {
                            foreach (var child in AdvClkPanel.Children)
                            {
                                var radio = child as RadioButton;
                                if (radio != null)
                                {
                                    int vKeyInt = 0;
                                    int.TryParse(((FrameworkElement)child).Tag.ToString(), out vKeyInt);
                                    if (selOpt.AssociatedTask.TaskParameters.VirtualKey == vKeyInt)
                                    {
                                        radio.IsChecked = _isAdvClkComboResetting = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // Each comparison adds one only for a checkbox whose IsChecked differs
                        // from the parameter, since only those assignments raise a change event.
                        if (AdvClkAltCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.AltKey)
                        {
                            _modKeyResetCount++;
                        }
                        if (AdvClkCtlCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.CtrlKey)
                        {
                            _modKeyResetCount++;
                        }
                        if (AdvClkShfCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.ShiftKey)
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
                    // Same counter scheme as the advanced-click case, for the modifier-only
                    // checkboxes.
                    case ConfigurableOptions.ModifierKeys:
                        conflictTask = ConflictTasks.ModifiersTask;
                        _targetWidth = 550;
                        transitionStoryboardTarget = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
                        if (initialPositioning)
                            ModifierKeysArea.Show();
                        else
                            ModifierKeysArea.FadeIn();
                        if (initialPositioning)
                        {
                            if (LessMoreButton.IsChecked.Value)
                                HandlerOptionsList.Height = _modKeysHeight;
                        }
                        if (!initialPositioning)
                            UpdateModifierTask(selOpt);
                        if (ModKeysAltCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.AltKey)
                        {
                            _modKeyResetCount++;
                        }
                        if (ModKeysCtlCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.CtrlKey)
                        {
                            _modKeyResetCount++;
                        }
                        if (ModKeysShfCheckbox.IsChecked != selOpt.AssociatedTask.TaskParameters.ShiftKey)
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
                    // Plain tasks are written on every non-initial selection, with no
                    // configuration area.
                    case ConfigurableOptions.None:
                        if (!initialPositioning)
                            SetControlTask(selOpt, selOpt.AssociatedTask);
                        // Tasks in _panTaskList, or whose parameter TaskId string is 0x3A, mark a
                        // pan conflict.
                        if (_panTaskList.Contains(selOpt.AssociatedTask.TaskId) || selOpt.AssociatedTask.TaskParameters.TaskId == "0x3A")
                            conflictTask = ConflictTasks.PluginPanTask;
                        break;
                    default:
                        break;
                }
            }

			// The chosen storyboard name is looked up as a resource; a missing one only skips the
			// width transition.
			transStoryboard = TryFindResource(transitionStoryboardTarget) as Storyboard;
			if (transStoryboard != null)
				transStoryboard.Begin();

			PositionElement(initialPositioning);
			CalculateHeight(initialPositioning);
			// Only controls with RawWheel 1 consider the conflict warning.
			if (_curControl.RawWheel == 1)
				DisplayWarningMessage(initialPositioning, conflictTask, actionDisplayName);
		}

		/// <summary>
		/// Shows the DPI area and seeds channel 1: a zero or null Dpi1 is replaced by the tracked
		/// shift value when the tracker belongs to this control, otherwise by _curDpi. Example: no
		/// tracker entry, Dpi1 0 and _curDpi 1600 give Dpi1 and DpiVal1 both 1600. Returns the
		/// storyboard name for the caller.
		/// </summary>
		private string SetupDPIConfigurationArea(bool initialPositioning, HandlerOption selOpt, bool isAdvanced)
		{
			GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.SetupDPIConfigurationArea() - Start - isAdvanced: {isAdvanced}");
			if (isAdvanced)
				AdvancedDpiShiftDescriptionText.Visibility = Visibility.Visible;
			else
				AdvancedDpiShiftDescriptionText.Visibility = Visibility.Collapsed;
			_targetWidth = 550;
			string transitionStoryboardTarget = initialPositioning ? "ImmediateToMidStoryboard" : "TransitionToMidStoryboard";
			if (initialPositioning)
				DpiShiftArea.Show();
			else
				DpiShiftArea.FadeIn();
			if (initialPositioning)
			{
				if (LessMoreButton.IsChecked.Value)
					HandlerOptionsList.Height = _dpiHeight;
			}
			// Tracker key is the device ID in hex, with _GUID appended on profile panels: device
			// 4660 gives 1234, or 1234_ followed by the GUID.
			string key = string.IsNullOrEmpty(_profileGuid) ? string.Format("{0:x}", _parentView.DeviceId) : string.Format("{0:x}_{1}", _parentView.DeviceId, _profileGuid);
			DpiShiftTracking dpiShift = _parentView.CoreWindow.Actual.DpiShiftDict.ContainsKey(key) ? _parentView.CoreWindow.Actual.DpiShiftDict[key] : null;
			uint dpiShiftUpdateVal = (dpiShift != null && (uint)dpiShift.ControlId == _curControl.Id) ? (uint)dpiShift.Value : _curDpi;
			GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.SetupDPIConfigurationArea() - Setting fallback value: {dpiShiftUpdateVal}");
			// The fallback value is written into the task parameters even on the initial layout,
			// though it is only sent when initialPositioning is false.
			if (0 == selOpt.AssociatedTask.TaskParameters.Dpi1 || null == selOpt.AssociatedTask.TaskParameters.Dpi1)
			{
				selOpt.AssociatedTask.TaskParameters.Dpi1 = DpiVal1 = dpiShiftUpdateVal;
			}
			else
			{
				DpiVal1 = (uint)selOpt.AssociatedTask.TaskParameters.Dpi1;
			}
			GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.SetupDPIConfigurationArea() - Setting DpiVal1 for channel 1: {DpiVal1}");
			// Always ensure that the Feature CAN LOAD a control ID
			selOpt.AssociatedTask.TaskParameters.ControlId = (uint)_curControl.Id;
			if (!initialPositioning)
				SetControlTask(selOpt, selOpt.AssociatedTask);
			// Slider 1 is the High Resolution Image
			UpdateSelectedDpiChannel(_profileGuid);
            // Device types 3 and 5 get their own DPI text and other types keep the XAML text; both
            // paths return the same storyboard name.
            if (3 == _model.DeviceType)
            {
                DpiShiftText.Text = _parentView.Actual.TryFindResource("TaskSelect:DpiShift") as string;
                return transitionStoryboardTarget;
            }
			else if(5 == _model.DeviceType)
            {
                DpiShiftText.Text = _parentView.Actual.TryFindResource("TaskSelect:DpiShiftTrackball") as string;
            }
            return transitionStoryboardTarget;
		}

		/// <summary>
		/// Places the panel beside _source. The default strategy tries the space right of the
		/// source, then left of it, and centres the panel when neither fits; only the side
		/// placements animate. Example: parent width 1200, source left 300 and width 200,
		/// distance.Left 20 give remainingWidth 680, so a 550-wide panel sits at left 520, while a
		/// 968-wide one fails both sides (left space 280) and is centred.
		/// </summary>
		private void PositionElement(bool initialPositioning)
		{
			PositioningStrategy strategy = GetPositionStrategy(_source);
			if (strategy == PositioningStrategy.Unknown)
				strategy = (PositioningStrategy)GetValue(PositionStrategyProperty);
			Thickness distance = GetPositionDistance(_source);

            // The close button moves further in when the apply-to-all button is visible beside it.
            if (ApplyTaskToAllProfilesButton.Visibility == Visibility.Visible)
            {
                CloseButton.Margin = new Thickness(0, 0, 50, 0);
            }
            else
            {
                CloseButton.Margin = new Thickness(0, 0, 10, 0);
            }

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
				case PositioningStrategy.RightTopInner: // SAME AS DEFAULT
				default: // Positions the control to attempt to fit on the RIGHT side of the MOUSE, if not, left side, if not attempt to fit across BOTH
					double remainingWidth = _parentView.Actual.ActualWidth - _source.Margin.Left - _source.ActualWidth - distance.Left;
					double remainingLeftWidth = _source.Margin.Left - distance.Left;
					double yMargin = _source.Margin.Top + distance.Top;
					if (_targetWidth <= remainingWidth)
					{
						HorizontalAlignment = HorizontalAlignment.Left; // Same horizontal alignment mode we will use to a-to-b slide on open/close
						_targetMargin = _targetWidth > remainingWidth ? new Thickness(_parentView.Actual.ActualWidth - _targetWidth, yMargin, 0, 0) : new Thickness(_source.Margin.Left + _source.ActualWidth + distance.Left, yMargin, 0, 0);
						AnimateMargin(initialPositioning);
					}
					else if (_targetWidth <= remainingLeftWidth)
					{
						HorizontalAlignment = HorizontalAlignment.Left; // Same horizontal alignment mode we will use to a-to-b slide on open/close
						// Left placement ends distance.Left short of the source: source left 700,
						// distance 20 and width 550 give left 130.
						_targetMargin = _targetWidth > remainingLeftWidth ? new Thickness(0, yMargin, 0, 0) : new Thickness((remainingLeftWidth - _targetWidth), yMargin, 0, 0);
						AnimateMargin(initialPositioning);
					}
					else
					{
						// Centring keeps only the vertical offset and sets Margin directly,
						// without animation.
						HorizontalAlignment = HorizontalAlignment.Center; // Doesn't fit either side
						Margin = new Thickness(0, yMargin, 0, 0);
					}
					break;
			}

			// These margins are taken after any animation was started, before it finishes.
			TargetMargin = Margin;
			TargetMarginVert = new Thickness(TargetMargin.Left, 16, TargetMargin.Right, 16); // Keep close button in line
			Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Initial layout jumps straight to _targetMargin. Otherwise a running animation is stopped
		/// and its current margin kept as a local value, so the new 250 ms animation starts from
		/// where the panel is instead of jumping back to the base value.
		/// </summary>
		private void AnimateMargin(bool initialPositioning)
		{
			if (initialPositioning)
			{ // No animation
				Margin = _targetMargin;
			}
			else
			{ // With animation
				if (_isMarginAnimating)
				{ // Animation is in progress
					Thickness lastMargin = Margin;
					_marginStoryboard.Stop();
					_marginStoryboard.Remove();
					_marginStoryboard = null;
					// To avoid popping
					Margin = lastMargin;
				}
				_isMarginAnimating = true;
				_marginStoryboard = new Storyboard();
				ThicknessAnimation marginAnimation = new ThicknessAnimation(_targetMargin, new Duration(TimeSpan.FromMilliseconds(250)));
				Storyboard.SetTarget(marginAnimation, this);
				Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(MarginProperty));
				_marginStoryboard.Children.Add(marginAnimation);
				_marginStoryboard.Completed += _marginStoryboard_Completed;
				_marginStoryboard.Begin();
			}
		}

		/// <summary>
		/// Removing the storyboard drops the animated value, so the final margin is written as a
		/// local value right after.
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
		/// Rebuilds the selected option's task around a new path or URL and writes it. The task
		/// class decides the target: openwebpage sets WebUrl, folderlauncher or a filelauncher with
		/// OpenFolder sets FolderName and Executable, anything else sets Executable. Configure,
		/// LookUpPath and the open flags carry over and all other parameters are dropped. Blank
		/// text, no selection or no control writes nothing.
		/// </summary>
		private void UpdateFileLauncherTask(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
				return;

			// Recreate our associated task using the TaskParams we were provided
			HandlerOption selOpt = HandlerOptionsList.SelectedItem as HandlerOption;
			if (selOpt == null || _curControl == null)
				return;

			TaskParams taskParams = new TaskParams();
			if (selOpt.AssociatedTask.TaskClass.Equals("openwebpage"))
			{
				taskParams.WebUrl = name;
			}
			else if (selOpt.AssociatedTask.TaskClass.Equals("folderlauncher") ||
					(selOpt.AssociatedTask.TaskClass.Equals("filelauncher") && selOpt.AssociatedTask.TaskParameters.OpenFolder.HasValue && selOpt.AssociatedTask.TaskParameters.OpenFolder.Value))
			{
				taskParams.FolderName = taskParams.Executable = name;
			}
			else
			{ // FileLauncher/ProgramLauncher
				taskParams.Executable = name;
			}

			// These four values are copied from the old parameters so the rebuilt task keeps its
			// launch mode.
			taskParams.Configure = selOpt.AssociatedTask.TaskParameters.Configure;
			taskParams.LookUpPath = selOpt.AssociatedTask.TaskParameters.LookUpPath;
			taskParams.OpenFile = selOpt.AssociatedTask.TaskParameters.OpenFile;
			taskParams.OpenFolder = selOpt.AssociatedTask.TaskParameters.OpenFolder;

			Task newTask = new Task();
			newTask.TaskId = selOpt.AssociatedTask.TaskId;
			newTask.TaskClass = selOpt.AssociatedTask.TaskClass;
			newTask.TaskHandler = selOpt.AssociatedTask.TaskHandler;
			newTask.TaskParameters = taskParams;

			SetControlTask(selOpt, newTask);
		}

		/// <summary>
		/// Builds fresh parameters from the checkbox UI for modkeys or advancekey tasks and writes
		/// them; any other task class returns without writing. Configure carries over from the old
		/// parameters.
		/// </summary>
		private void UpdateModifierTask(HandlerOption opt)
		{
			if (opt == null || _parentView == null)
				return;

			TaskParams recreateParams = new TaskParams();
			recreateParams.Configure = opt.AssociatedTask.TaskParameters.Configure;
            if (opt.AssociatedTask.TaskClass.Equals("modkeys"))
			{
				recreateParams.AltKey = ModKeysAltCheckbox.IsChecked;
				recreateParams.CtrlKey = ModKeysCtlCheckbox.IsChecked;
				recreateParams.ShiftKey = ModKeysShfCheckbox.IsChecked;
				recreateParams.WinKey = ModKeysWinCheckbox.IsChecked;
			}
            else if (opt.AssociatedTask.TaskClass.Equals("advancekey"))
			{
				// The virtual key comes from the first checked radio's Tag; with none checked it
				// stays 0x01, and a checked radio whose Tag fails to parse gives 0.
				int vKey = 0x01;
				foreach (var child in AdvClkPanel.Children)
				{
					RadioButton radio = child as RadioButton;
					if (radio != null)
					{
                        
                        if (radio.IsChecked.HasValue)
                        {
                            if (radio.IsChecked.Value)
                            {
                                int.TryParse(((FrameworkElement)child).Tag.ToString(), out vKey);
                                break;
                            }

                        }
					}
				}
				recreateParams.VirtualKey = vKey;
				recreateParams.AltKey = AdvClkAltCheckbox.IsChecked;
				recreateParams.CtrlKey = AdvClkCtlCheckbox.IsChecked;
				recreateParams.ShiftKey = AdvClkShfCheckbox.IsChecked;
				recreateParams.WinKey = AdvClkWinCheckbox.IsChecked;
			}
			else
			{ // This shouldn't happen but waste no more time computing after setting our new values
				return;
			}

			Task newTask = new Task();
			newTask.TaskId = opt.AssociatedTask.TaskId;
			newTask.TaskClass = opt.AssociatedTask.TaskClass;
			newTask.TaskHandler = opt.AssociatedTask.TaskHandler;
			newTask.TaskParameters = recreateParams;

			SetControlTask(opt, newTask);
		}

		/// <summary>
		/// Single write path for control assignments: the option and _curControl take the new task,
		/// the model is serialized for the profile, the manager is told this control's settings
		/// changed, and the apply-to-all button activates. Returns early when the option, task or
		/// parent view is null, as after CleanUp.
		/// </summary>
		private void SetControlTask(HandlerOption opt, Task newTask)
		{
			if (opt == null || newTask == null || _parentView == null)
				return;

			// Update UI
			opt.AssociatedTask = newTask;
			opt.IsConfigurableOptionSet = true;

			// Send the updated assignment value
			// Device data model structure replacement: remove profileId to make all settings shared between non-profile device and pc/mac profile.
			GarlanixTracer.TraceInformation($"SetControlTask() - DevID: {_parentView.DeviceId} - ProfileGUID: {_profileGuid} - Task: {newTask.TaskIdAsHexString}");
            _curControl.Task = newTask;

			// Serialize updated model
            DeviceFactory.SerializeDevice(_model, _profileGuid);

			// Then set actual
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, _controlFeatureId, _curControl == null ? (ushort)0 : (ushort)_curControl.Id, _profileGuid);

            // Change apply task button state 
            IsApplyTaskButtonActive = true;
        }

		/// <summary>
		/// Syncs the DPI channel radios and slider values from the DpiShiftDict entry for this
		/// device and profile. Calls for another profile are ignored: an empty guid applies only to
		/// the device-wide panel, and a non-empty one must equal _profileGuid. A nested shortcut
		/// selector is updated first.
		/// </summary>
		public void UpdateSelectedDpiChannel(string guid)
		{
			GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.UpdateSelectedDpiChannel() - GUID: {guid}");
            // Backstopped Apply Task All feature
            if (String.IsNullOrEmpty(guid) && (!String.IsNullOrEmpty(_profileGuid)))
            {
                return;
            }

            // Backstopped Application Profiles feature
            if (!String.IsNullOrEmpty(guid) && !guid.Equals(_profileGuid))
            {
                return;
            }

            // The nested selector applies its own profile checks to the same guid.
            if (GestureTaskSelectContainer.Child != null && GestureTaskSelectContainer.Child is ShortcutTaskSelectControl)
            {
                ((ShortcutTaskSelectControl)GestureTaskSelectContainer.Child).UpdateSelectedDpiChannel(guid);
            }

            string key = string.IsNullOrEmpty(_profileGuid) ? string.Format("{0:x}", _parentView.DeviceId) : string.Format("{0:x}_{1}", _parentView.DeviceId, _profileGuid);
            if (_parentView.CoreWindow.Actual.DpiShiftDict.ContainsKey(key))
            {
                GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.UpdateSelectedDpiChannel() - Found DPI dictionary entry: {key}");
                DpiShiftTracking dpiShift = _parentView.CoreWindow.Actual.DpiShiftDict[key]; 
				// An entry for this control whose IsDuolink equals _isFnGesture shows its own
				// channel and value and records that channel.
				if ((uint)dpiShift.ControlId == _curControl.Id && dpiShift.IsDuolink == _isFnGesture)
				{
					GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.UpdateSelectedDpiChannel() - Control ID matches: {dpiShift.ControlId}");
					if (1u == dpiShift.ChannelId)
					{
						GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.UpdateSelectedDpiChannel() - Setting DPI for channel 1: {dpiShift.Value}");
						DpiShiftVisualMaster.IsChecked = false;
						DpiShiftVisual1.IsChecked = true;
						DpiVal1 = (uint)dpiShift.Value;
						_lastDpiChannel = 1u;
					}
					else
					{
						GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.UpdateSelectedDpiChannel() - Setting DPI for channel 0: {dpiShift.Value}");
						DpiShiftVisual1.IsChecked = false;
						DpiShiftVisualMaster.IsChecked = true;
						DpiValMaster = (uint)dpiShift.Value;
						_lastDpiChannel = 0u;
					}
				}
				else if (0x2201 == dpiShift.FeatureId || 0x2205 == dpiShift.FeatureId || 0 == dpiShift.FeatureId)
				{ // ****** TEMPORARY FIX BEGIN ****** //
					// An entry for another control on feature 0x2201, 0x2205 or 0 selects channel
					// 0 and takes its value only when its control ID is 0; entries on other
					// features change nothing.
					GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.UpdateSelectedDpiChannel() - Setting DPI for channel 0: {dpiShift.Value}");
					DpiShiftVisual1.IsChecked = false;
					DpiShiftVisualMaster.IsChecked = true;
					_lastDpiChannel = 0u;
					if (dpiShift.ControlId == 0)
					{
						DpiValMaster = (uint)dpiShift.Value;
					}
				} // ****** TEMPORARY FIX END ****** //
			}
			else
			{
				// With no tracker entry, channel 0 is selected and the slider values are left as
				// they are.
				GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.UpdateSelectedDpiChannel() - Setting DPI for channel 0 without value");
				DpiShiftVisual1.IsChecked = false;
				DpiShiftVisualMaster.IsChecked = true;
				_lastDpiChannel = 0u;
			}
        }
		#endregion // Private Methods

		#region Public Methods
		/// <summary>
		/// Moves logical focus in the element's focus scope to the nearest focusable ancestor, or
		/// clears it when none is found; either way the element loses focus, which commits its text
		/// through its LostFocus handler.
		/// </summary>
		private void BlurElement(FrameworkElement fe)
		{
			var parent = fe.Parent as FrameworkElement;
			while (parent != null && parent is UIElement && !(parent as UIElement).Focusable)
				parent = parent.Parent as FrameworkElement;

			FocusManager.SetFocusedElement(FocusManager.GetFocusScope(fe), parent as IInputElement);
		}

        /// <summary>
        /// Returns the text box of the visible launch area, checked in the order folder, file, web;
        /// returns null when the keystroke area is visible or no launch area is.
        /// </summary>
        public GalvavoTextBox GetActiveTextBox()
        {
            GalvavoTextBox result = null;

            if (KeystrokeArea.Visibility == Visibility.Visible)
            { 
                result = null; // Fix for safety
            }
            else if (FolderLaunchArea.Visibility == Visibility.Visible)
			    result = FolderNameTextbox;
			else if (FileLaunchArea.Visibility == Visibility.Visible)
				result = FileNameTextbox;
			else if (WebLaunchArea.Visibility == Visibility.Visible)
				result = WebAddressTextbox;

            return result;
        }

        /// <summary>
        /// Commits the visible launch box's text as the task.
        /// </summary>
        public void Save()
		{
			var arg = GetActiveTextBox();
			Save(arg);
		}

		/// <summary>
		/// Uses the given box, or the visible one when null; without a box or with blank text
		/// nothing is written.
		/// </summary>
		internal void Save(GalvavoTextBox tb)
		{
			if (tb == null)
				tb = GetActiveTextBox();
			if (tb == null)
				return;

			UpdateFileLauncherTask(tb.TextBoxText);
		}

		/// <summary>
		/// Runs once, guarded by _isCleaningUp: disposes the nested selector, detaches the four
		/// value watchers so their descriptors stop holding this control, drops the parent and
		/// source, and empties both option collections. Setting the flag first also makes the
		/// selection handlers ignore changes that clearing HandlerOptions raises.
		/// </summary>
		public void CleanUp()
		{
			if (_isCleaningUp)
				return;
            _isCleaningUp = true;

			if (GestureTaskSelectContainer.Child != null && GestureTaskSelectContainer.Child is ShortcutTaskSelectControl)
			{
				((ShortcutTaskSelectControl)GestureTaskSelectContainer.Child).CleanUp();
                GestureTaskSelectContainer.Child = null;
			}

			// Each watcher is removed with the delegate instance that was added, which is the only
			// way RemoveValueChanged finds it.
			if (_dpiMasterChanged != null)
				DependencyPropertyDescriptor.FromProperty(DpiValMasterProperty, typeof(PluginGestureHandlerControl))?.RemoveValueChanged(this, _dpiMasterChanged);
			if (_dpi1Changed != null)
				DependencyPropertyDescriptor.FromProperty(DpiVal1Property, typeof(PluginGestureHandlerControl))?.RemoveValueChanged(this, _dpi1Changed);
			if (_tiltLeftChanged != null)
				DependencyPropertyDescriptor.FromProperty(TiltLeftValProperty, typeof(PluginGestureHandlerControl))?.RemoveValueChanged(this, _tiltLeftChanged);
			if (_tiltRightChanged != null)
				DependencyPropertyDescriptor.FromProperty(TiltRightValProperty, typeof(PluginGestureHandlerControl))?.RemoveValueChanged(this, _tiltRightChanged);
			_dpiMasterChanged = _dpi1Changed = _tiltLeftChanged = _tiltRightChanged = null;

			_parentView = null;
			_source = null;
            _extraOptions.Clear();
            HandlerOptions.Clear();
			this.DataContext = null;
		}

		/// <summary>
		/// Starts closing: detaches keyboard handlers and the global key hook, stops the launch-box
		/// timer and plays FadeOutStoryboard, whose completion runs CleanUp. Without that
		/// storyboard the panel hides at once and the completion handler is called directly.
		/// </summary>
		public void Kill()
		{
			_isBeingKilled = true;
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();
			if(_configurableTimer != null)
			{
				_configurableTimer.Stop();
				_configurableTimer.Tick -= _configurableTimer_Tick;
				_configurableTimer = null;
			}
			Storyboard fadeOutStoryboard = TryFindResource("FadeOutStoryboard") as Storyboard;
			if (fadeOutStoryboard != null)
				fadeOutStoryboard.Begin();
			else
			{
				this.Opacity = 0;
				this.Visibility = Visibility.Hidden;
				FadeOutStoryboard_Completed(null, null);
			}
		}

		/// <summary>
		/// Acts only when Kill started the close; the parent is notified before this control cleans
		/// up.
		/// </summary>
		private void FadeOutStoryboard_Completed(object sender, EventArgs e)
		{
			if (_isBeingKilled)
			{
				if (_parentView != null)
					_parentView.TaskSelectKilled();
				CleanUp();
			}
		}

		/// <summary>
		/// Refreshes GestureInfo text and task for each direction. The name is the core
		/// description, with the keystroke text appended after a colon for configured virtualkey
		/// tasks and the modifier text for advancekey or modkeys tasks. Because that suffix is
		/// appended even to an empty description, those tasks never reach the fallbacks below.
		/// </summary>
		public void UpdateGestureTaskNames()
		{
            foreach (GestureAction curAction in _isFakeControl ? _fakeGestureControl.Actions : _curControl.Actions)
			{
				string actionDescription = string.Empty;

				// Try setup task from description or use task value
				foreach (TaskDescription desc in _parentView.CoreWindow.CoreModel.Descriptions.TaskDescriptions)
				{
					if (desc.TaskId == curAction.Task.TaskId)
					{
						actionDescription = desc.Description;
						break;
					}
				}

				// Add keystrokes if there are any
				if (curAction.Task.TaskClass.Equals("virtualkey") && 
						curAction.Task.TaskParameters.Configure != null && (bool)curAction.Task.TaskParameters.Configure)
				{
					TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
					actionDescription = actionDescription + " : " + converter.Convert(curAction.Task.TaskParameters, typeof(string), curAction.Task.TaskParameters.VirtualKey, null);
				}
                else if (curAction.Task.TaskClass.Equals("advancekey") || curAction.Task.TaskClass.Equals("modkeys"))
				{
					ModKeyParamsToStringConverter converter = new ModKeyParamsToStringConverter();
					actionDescription = (actionDescription + " : " + converter.Convert(curAction.Task.TaskParameters, typeof(string), null, null));
				}
                
                //if we are from the native defaults.json file and have no description, try to load it from the plugin file and set the description offline, use empty task for native defaults
                if (string.IsNullOrEmpty(actionDescription))
                {
                    // An empty name falls back to the plugin translation of the task's Name, then
                    // to a placeholder with the hex ID.
                    actionDescription = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginTranslationString(_profileGuid, curAction.Task.Name, true);
                }
                //ok, we were in the plugin defaults.json file and were not able to find a translation, set a default missing translation
                if (string.IsNullOrEmpty(actionDescription))
                {
                    actionDescription = string.Format("(Missing Description {0})", curAction.Task.TaskIdAsHexString);
                }

                switch (curAction.Id)
				{
					case "up": { GestureInfo.GestureUpText = actionDescription; GestureInfo.GestureUpId = curAction.Task; break; }
					case "down": { GestureInfo.GestureDownText = actionDescription; GestureInfo.GestureDownId = curAction.Task; break; }
					case "left": { GestureInfo.GestureLeftText = actionDescription; GestureInfo.GestureLeftId = curAction.Task; break; }
					case "right": { GestureInfo.GestureRightText = actionDescription; GestureInfo.GestureRightId = curAction.Task; break; }
					case "click": { GestureInfo.GestureClickText = actionDescription; GestureInfo.GestureClickId = curAction.Task; break; }
				}
			}
		}

		/// <summary>
		/// Sets the list height for the shown area. A running height animation is first frozen at
		/// its current value and removed so the new one starts there. Collapsed mode measures the
		/// list's natural height and targets the larger of the area's stored height and that height
		/// plus one, with the gesture area using MaxHeight; expanded mode always targets MaxHeight.
		/// Example: area 300 with natural list 240 gives 300; natural list 320 gives 321.
		/// </summary>
		private void CalculateHeight(bool initialPositioning)
		{
            // Stop any existing height animation because we need to base a new animation property on the actual value of the animated property and we need to control the animation handling - otherwise fighting with the animation
			if (_isHeightAnimating)
			{
				// BeginAnimation with null clears any animation still attached to Height, leaving
				// the frozen local value.
				double lastHeight = HandlerOptionsList.Height;
				if(_heightStoryboard != null)
                {
					_heightStoryboard.Stop();
					_heightStoryboard.Completed -= HeightStoryboard_Completed;
					_heightStoryboard.Remove();
					_heightStoryboard = null;
				}
				HandlerOptionsList.Height = lastHeight;
                HandlerOptionsList.BeginAnimation(FrameworkElement.HeightProperty, null);
			}

			// Setup our height... Be sure to add FIXED heights on added panels here
            if (LessMoreButton.IsChecked.Value == true)
            {
                // Height is set to NaN and laid out so DesiredSize reflects the list's natural
                // size, then the previous height is restored so the list does not jump before the
                // animation.
                double passedHeight = HandlerOptionsList.Height;
                HandlerOptionsList.Height = double.NaN; // Setting height here is important to Layout
                UpdateLayout(); // Setting height of HandlerOptionsList here is important to Layout

                double specHeight = GestureBorder.IsShowing ? HandlerOptionsList.MaxHeight :
					(KeystrokeArea.IsShowing ? _keyHeight :
					(FolderLaunchArea.IsShowing ? _folderHeight :
					(FileLaunchArea.IsShowing ? _fileHeight :
					(WebLaunchArea.IsShowing ? _webHeight :
					(HostSwitchArea.IsShowing ? _hostHeight :
					(DpiShiftArea.IsShowing ? _dpiHeight :
					(TiltLeftScrollSpeedArea.IsShowing ? _tiltLeftHeight :
					(TiltRightScrollSpeedArea.IsShowing ? _tiltRightHeight :
					(AdvancedClickArea.IsShowing ? _advClickHeight :
					(ModifierKeysArea.IsShowing ? _modKeysHeight :
                    (EmojiArea.IsShowing ? _emojiHeight :
                    (EmojiWeChatArea.IsShowing ? _emojiHeight 
					: 0))))))))))));

                _targetHeight = specHeight > HandlerOptionsList.DesiredSize.Height ? specHeight : HandlerOptionsList.DesiredSize.Height + 1; // Setting height here is important to Layout
                HandlerOptionsList.Height = passedHeight; // Setting height here is important to Layout
            }
            else
            {
                _targetHeight = HandlerOptionsList.MaxHeight; // MaxHeight already includes all additional heights
            }
            if (initialPositioning)
            {
                HandlerOptionsList.Height = _targetHeight; // Setting height here is important to Layout
            }
			else
				AnimateHeight();
        }

		/// <summary>
		/// Animates the list height to _targetHeight over 300 ms with a cubic ease-in-out, starting
		/// from the current height.
		/// </summary>
		private void AnimateHeight()
		{
			_isHeightAnimating = true;
			_heightStoryboard = new Storyboard();
			DoubleAnimation heightAnimation = new DoubleAnimation(_targetHeight, new Duration(TimeSpan.FromMilliseconds(300)));
			Storyboard.SetTarget(heightAnimation, HandlerOptionsList);
			Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(HeightProperty));
			var easing = new CubicEase();
			easing.EasingMode = EasingMode.EaseInOut;
			heightAnimation.EasingFunction = easing;
			_heightStoryboard.Completed += HeightStoryboard_Completed;
			_heightStoryboard.Children.Add(heightAnimation);
			_heightStoryboard.Begin();
		}

		/// <summary>
		/// Removing the storyboard drops the animated value, so the final height is written as a
		/// local value.
		/// </summary>
		private void HeightStoryboard_Completed(object sender, EventArgs e)
		{
			_isHeightAnimating = false;
			_heightStoryboard.Stop();
			_heightStoryboard.Completed -= HeightStoryboard_Completed;
			_heightStoryboard.Remove();
			_heightStoryboard = null;
			HandlerOptionsList.Height = _targetHeight;
		}

		/// <summary>
		/// Interface callback with a task name for the selected custom row: sets the row's
		/// Description, then writes the text straight into the row's PART_Text TextBlock. Any
		/// missing link (row, container, presenter, template or text block) returns silently, and
		/// only a completed update activates the apply button.
		/// </summary>
		public void ShortcutTaskInterimUpdate(string taskName)
		{
			GestureActionTask gestureAction = CustomizeGesturesListView.SelectedItem as GestureActionTask;
			if (gestureAction != null)
			{
				gestureAction.Description = taskName;
			}
            else
            {
                return;
            }
			ListBoxItem container = CustomizeGesturesListView.ItemContainerGenerator.ContainerFromItem(gestureAction) as ListBoxItem;
			if (container == null)
			{
				return;
			}

			ContentPresenter presenter = container.FindFirstChildOfType<ContentPresenter>();
			if (presenter == null)
			{
				return;
			}

			// The row template is fetched by resource name from the core window, and PART_Text is
			// found inside the row's ContentPresenter through it.
			DataTemplate template = _parentView.CoreWindow.Actual.TryFindResource("CustomGestureListViewItemDataTemplate") as DataTemplate;
			if (template == null)
			{
				return;
			}

			TextBlock tb = template.FindName("PART_Text", presenter) as TextBlock;
			if (tb == null)
			{
				return;
			}

			tb.Text = taskName;
			IsApplyTaskButtonActive = true;
		}

		/// <summary>
		/// Rebuilds the host list from the core window's HostSwitchDict entry for this device and
		/// assigns a new collection, which raises OnHostInfoChanged. Without an entry the list is
		/// empty, so the not-available panel shows.
		/// </summary>
		public void TaskHostInfoUpdate()
		{
			ObservableCollection<HostInfoModel> hostInfo = new ObservableCollection<HostInfoModel>();
			if (_parentView.CoreWindow.Actual.HostSwitchDict != null && _parentView.CoreWindow.Actual.HostSwitchDict.ContainsKey(_parentView.DeviceId))
			{
				MgrToUiMessages.HostInfo curInfo = _parentView.CoreWindow.Actual.HostSwitchDict[_parentView.DeviceId];
				for (UInt16 i = 0; i < curInfo.number_of_hosts; i++)
				{
					// Each host's cookie is cast to HostInfoHostTypes to pick a label resource
					// named after the type.
					HostInfoHostTypes hostType = (HostInfoHostTypes)curInfo.cookies[i];
					string hostTypeRcString = _parentView.Actual.TryFindResource("HostInfo:" + hostType.ToString()) as string;
					// The label falls back to the 1-based host number when no resource exists. The
					// last two arguments are whether this is the current host and whether it is
					// current or has a non-zero cookie; e.g. current host 1 with cookies 0, 5, 0
					// gives false/false, true/true, false/false.
					hostInfo.Add(new HostInfoModel(_parentView.CoreWindow.Actual, _parentView.DeviceId, i, hostTypeRcString ?? string.Format("{0}", (i + 1)), i == curInfo.current_host, (i == curInfo.current_host || curInfo.cookies[i] != 0)));
				}
			}
			HostInfo = hostInfo;
		}

		/// <summary>
		/// Checked (collapsed): every option flagged IsExtra moves from the list into
		/// _extraOptions, which is cleared first. Unchecked (expanded): parked options are appended
		/// to the end of the list. Either way the height animates to the new layout, and after a
		/// round trip extras sit after the other options wherever they were before.
		/// </summary>
		private void HandlerOptionsExpanderClick(object sender, RoutedEventArgs e)
		{
			if (LessMoreButton.IsChecked.Value)
			{
				_extraOptions.Clear();
				// ToList takes a snapshot so options can be removed from HandlerOptions during the
				// loop.
				foreach (HandlerOption opt in HandlerOptions.ToList())
				{
					if (opt.IsExtra)
					{
						HandlerOptions.Remove(opt);
						_extraOptions.Add(opt);
					}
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

		/// <summary>
		/// Handles a change of task: ends keystroke capture, re-attaches type-to-select, restores
		/// channel 0 when leaving a DPI or precisionmode option, then lays out and writes the new
		/// option through UpdateConfigurableAreas, logs an analytics event, and enables the
		/// expander only for options that are neither extra nor gesture tasks.
		/// </summary>
		private void HandlerOptionsList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (_isInitializing || _isCleaningUp)
			{
			    _isInitializing = false;
			    return;
			}

            HandlerOption option = null;

            // Switching tasks always ends keystroke capture, even when the new option is also a
            // keystroke task.
            KeystrokeTextbox.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();

            // Reset either unfocus OR listener behavior
            if (!_isBeingKilled)
            {
                _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
                _parentView.CoreWindow.Actual.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            }


            // Leaving a DPI option sends channel 0 with DpiValMaster, and leaving a precisionmode
            // task resets precision mode the same way; the feature ID prefers 0x2201, then 0x2205,
            // else the control feature.
            if (e.RemovedItems != null && e.RemovedItems.Count == 1 && !_isBeingKilled)
            {
                HandlerOption prevOpt = e.RemovedItems[0] as HandlerOption;
				bool isOldDpiShift = ConfigurableOptions.DpiShift == prevOpt.ConfigurableOption || ConfigurableOptions.DpiAdjustment == prevOpt.ConfigurableOption;
				if (prevOpt != null && isOldDpiShift)
				{
					uint featureId = (uint)_curFeature.FeatureId;
					if (_featureList.Contains(0x2201))
					{
						featureId = 0x2201;
					}
					else if (_featureList.Contains(0x2205))
					{
						featureId = 0x2205;
					}
					_parentView.CoreWindow.Actual.SetActiveDpiChannel(_profileGuid, _parentView.DeviceId, _parentView.ExtendedId, featureId, (uint)_curControl.Id, null, 0, (int)DpiValMaster, true, _isFnGesture ? 1 : 0);
				}
                if (prevOpt != null && prevOpt.AssociatedTask.TaskClass.Equals("precisionmode"))
				{
					uint featureId = (uint)_curFeature.FeatureId;
					if (_featureList.Contains(0x2201))
					{
						featureId = 0x2201;
					}
					else if (_featureList.Contains(0x2205))
					{
						featureId = 0x2205;
					}
					_parentView.CoreWindow.Actual.SetActivePrecisionMode(_profileGuid, _parentView.DeviceId, _parentView.ExtendedId, featureId, (uint)_curControl.Id, null, 0, (int)DpiValMaster, true);
				}
			}

			option = HandlerOptionsList.SelectedItem as HandlerOption;
            if (option == null)
                return;

			// The display name is passed so a conflict warning can name the chosen action.
			UpdateConfigurableAreas(false, option.DisplayName);

            // Analytics Event
            try
            {
                string DeviceProfile = "";

                // The profile label is the lowercased executable of the app entry whose ID equals
                // this profile's GUID, and stays empty when none matches.
                if (_parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => (x.Id == _profileGuid)) != null)
                {
                    DeviceProfile = _parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => (x.Id == _profileGuid)).Executable.ToLower();
                }

                // The assignment was already written above, so an exception here is only logged.
                UIToAnalytics.AddEvent(_isFnGesture ? "button_remap_duolink" : "button_remap", _parentView.DeviceId.ToString("x"), _source.Tag.ToString(), "", option.AssociatedTask.TaskIdAsHexString, DeviceProfile, new ExtIDDeviceExtraInfo(_parentView.ExtendedId));
            }
            catch (Exception ex)
            { // This shouldn't normally happen
                GarlanixTracer.TraceError($"[Analytics] Error in adding event for button remap. Error:{ex.ToString()}");
            }

            LessMoreButton.IsEnabled = !option.IsExtra && !_gestureTaskList.Contains(option.AssociatedTask.TaskId);
		}

		/// <summary>
		/// Applies a new gesture group. Leaving custom saves the current actions as the backup;
		/// entering custom with a recorded backup restores those tasks, and any other group copies
		/// each action's task from the defaults. The group name is then stored on the gesture
		/// owner, the model is serialized, the manager is notified for the gesture feature with
		/// control 0, and names, analytics and the apply button are updated.
		/// </summary>
		private void GestureActionsList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (_isGesturesInitializing || _isCleaningUp)
			{
			    _isGesturesInitializing = false;
			    return;
			}

			GestureActionGroup option = GestureActionsList.SelectedItem as GestureActionGroup;
			if (option == null)
				return;
			if (_lastActionGroup.Equals("custom") && !option.Name.Equals("custom"))
				BackupGestureInfo();

			GestureCustomizeButton.Visibility = option.Name.Equals("custom") ? Visibility.Visible : Visibility.Hidden;

			// Device data model structure replacement: remove profileId to make all settings shared between non-profile device and pc/mac profile.
			if (!_lastActionGroup.Equals("custom") && option.Name.Equals("custom") && _isGestureBackupRecorded)
			{
				// Action IDs other than up, down, left, right and click receive null here.
				foreach (GestureAction curAction in _isFakeControl ? _fakeGestureControl.Actions : _curControl.Actions)
				{
					curAction.Task = curAction.Id.Equals("up") ? _gestureBackupInfo.GestureUpId :
										(curAction.Id.Equals("down") ? _gestureBackupInfo.GestureDownId :
										(curAction.Id.Equals("left") ? _gestureBackupInfo.GestureLeftId :
										(curAction.Id.Equals("right") ? _gestureBackupInfo.GestureRightId :
										(curAction.Id.Equals("click") ? _gestureBackupInfo.GestureClickId :
										null))));
				}
			}
			else
			{ // profile: default
				// Default tasks are matched by action ID and task ID; when several default tasks
				// share an ID the last one wins, and an action with no matching entry keeps its
				// old task.
				foreach (ActionGroup ag in _parentView.CoreWindow.Actual.CoreModel.Defaults.ActionGroups)
				{
					if (ag.Id.Equals(option.Name, StringComparison.InvariantCultureIgnoreCase))
					{
						foreach (TaskAction ta in ag.Actions)
                        {
                            foreach (GestureAction curAction in _isFakeControl ? _fakeGestureControl.Actions : _curControl.Actions)
							{
								if (curAction.Id.Equals(ta.Id, StringComparison.InvariantCultureIgnoreCase))
								{
									foreach (Task devTask in _parentView.CoreWindow.Actual.CoreModel.Defaults.Tasks)
									{
										if (devTask.TaskId == ta.TaskId)
											curAction.Task = devTask;
									}
								}
							}
						}
					}
				}
			}
			// Recorded before the write, so the next change compares against this group.
			_lastActionGroup = option.Name;
			// Device data model structure replacement: the task parameter in feature and control are same.
			if (_isFakeControl)
                _fakeGestureControl.ActionGroup = option.Name;
            else
				_curControl.ActionGroup = option.Name;

			// Serialize updated model
			DeviceFactory.SerializeDevice(_model, _profileGuid);

			// Then set settings change callback
			PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, (ushort)_gestureFeature.FeatureId, (ushort)0, _profileGuid);
			// Names are refreshed after the model write so the diagram shows the group's tasks.
			UpdateGestureTaskNames();

            // Analytics Event
            try
            {
                string DeviceProfile = "";

                if (_parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => (x.Id == _profileGuid)) != null)
                {
                    DeviceProfile = _parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => (x.Id == _profileGuid)).Executable.ToLower();
                }
                    
                UIToAnalytics.AddEvent(_isFnGesture ? "button_remap_duolink" : "button_remap", _model.DeviceId.ToString("x"), _source.Tag.ToString(), "", option.Name, DeviceProfile, new ExtIDDeviceExtraInfo(_model.ExtendedId));

            }
            catch (Exception ex)
            {
                // This shouldn't normally happen
                GarlanixTracer.TraceError($"[Analytics] Error reporting the remapping on the gesture button. Error: {ex.ToString()}");
            }

            // Activates the apply button even though the analytics step may have failed.
            IsApplyTaskButtonActive = true;
        }

		/// <summary>
		/// Switches to the custom editor: detaches type-to-select so list key navigation stops
		/// while the editor is open, rebuilds the rows and plays the transition; the key jump
		/// listener is enabled when the transition completes.
		/// </summary>
		private void GestureCustomizeButton_Click(object sender, RoutedEventArgs e) // MAIN SCREEN <-> CUSTOM SCREEN
		{
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
			RebuildCustomGesturesList();
			Storyboard transStoryboard = ClippingGrid.TryFindResource("TransitionToCustomStoryboard") as Storyboard;
			if (transStoryboard != null)
				transStoryboard.Begin();
		}

		/// <summary>
		/// Runs when the transition ends, so the nested selector starts listening only once the
		/// editor is on screen.
		/// </summary>
		private void TransitionToCustomStoryboard_Completed(object sender, EventArgs e)
		{
			_isShowingCustomize = true;
			if (GestureTaskSelectContainer.Child != null && GestureTaskSelectContainer.Child is ShortcutTaskSelectControl)
			{
				((ShortcutTaskSelectControl)GestureTaskSelectContainer.Child).EnableKeyJumpListener();
			}
		}

		/// <summary>
		/// Closing refreshes the diagram names at once and stops the nested selector listening; the
		/// selector itself is disposed when the return transition completes.
		/// </summary>
		private void CustomGestureClose_Click(object sender, RoutedEventArgs e)
		{
			Storyboard transStoryboard = ClippingGrid.TryFindResource("TransitionToMainStoryboard") as Storyboard;
			if (transStoryboard != null)
				transStoryboard.Begin();
			UpdateGestureTaskNames();
            if (GestureTaskSelectContainer.Child != null && GestureTaskSelectContainer.Child is ShortcutTaskSelectControl)
			{
				((ShortcutTaskSelectControl)GestureTaskSelectContainer.Child).DisableKeyJumpListener();
			}
		}

		/// <summary>
		/// Disposes the nested selector and re-attaches type-to-select, remove first so it is
		/// attached once.
		/// </summary>
		private void TransitionToMainStoryboard_Completed(object sender, EventArgs e)
		{
			_isShowingCustomize = false;
			if (GestureTaskSelectContainer.Child != null && GestureTaskSelectContainer.Child is ShortcutTaskSelectControl)
			{
				((ShortcutTaskSelectControl)GestureTaskSelectContainer.Child).CleanUp();
				GestureTaskSelectContainer.Child = null;
			}
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
        }

		/// <summary>
		/// Serves two sources. A change coming from the nested ShortcutTaskSelectControl, as event
		/// source or sender, means an action's task changed: row names are refreshed and the backup
		/// is pushed again. A change of the row list itself replaces the nested selector with one
		/// for the selected row's action. Both paths mark the event handled so outer selectors do
		/// not react.
		/// </summary>
		public void CustomizeGesturesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            // Don't do this if we are disposed/disposing as [EditorWindow DevMenu Tool] has a graveyard spiral crash fixed by this
            if (_isCleaningUp)
                return;

			// Parses as (e not null and source is the selector) or sender is the selector, so a
			// direct call with the selector as sender works with a null e.
			if (e != null && e.Source is ShortcutTaskSelectControl || sender is ShortcutTaskSelectControl)
			{
				//
				// override the current Description value based on the current Task that was selected in the currenlty active ShortcutTaskSelectControl
				//
				UpdateShortCutTaskNames();
                BackupGestureInfo();
                if (e != null)
                {
                    e.Handled = true;
                }
            }
			else if (e != null && e.Source == CustomizeGesturesListView)
			{
				if (GestureTaskSelectContainer.Child != null && GestureTaskSelectContainer.Child is ShortcutTaskSelectControl)
				{
					((ShortcutTaskSelectControl)GestureTaskSelectContainer.Child).CleanUp();
					GestureTaskSelectContainer.Child = null;
				}
                string targetID = _isFakeControl ? _fakeGestureControl.IdAsHexString : _curControl.IdAsHexString;
				TaskSelectType gestureType = _isFakeControl ? TaskSelectType.DirectedGesture : TaskSelectType.Gesture;
				if (CustomizeGesturesListView.SelectedItem != null)
				{
					// The nested selector gets DirectedGesture for 0x6501 gesture entries and
					// Gesture otherwise, together with the owner's hex ID and the selected row's
					// action ID.
					GestureTaskSelectContainer.Child = new ShortcutTaskSelectControl(_parentView, gestureType, targetID, (ushort)_gestureFeature.FeatureId, ((GestureActionTask)CustomizeGesturesListView.SelectedItem).ActionId, _isFnGesture, _profileGuid, false, true);
				}
				if (_isShowingCustomize)
				{
					var stsc = GestureTaskSelectContainer.Child as ShortcutTaskSelectControl;
					if (stsc != null)
					{
						stsc.EnableKeyJumpListener();
					}
				}
				e.Handled = true;
            }
		}

		/// <summary>
		/// Re-reads each row's task from the actions and sets its Description from the core
		/// descriptions only; tasks without one show the hex placeholder, with no plugin fallback.
		/// </summary>
		private void UpdateShortCutTaskNames()
		{
			foreach (GestureActionTask gesAction in this.CustomGestureCollection)
			{
                foreach (GestureAction curAction in _isFakeControl ? _fakeGestureControl.Actions : _curControl.Actions)
				{
					if (curAction.Id.Equals(gesAction.ActionId, StringComparison.InvariantCultureIgnoreCase))
					{
						string actionDescription = string.Empty;
						foreach (TaskDescription desc in _parentView.CoreWindow.CoreModel.Descriptions.TaskDescriptions)
						{
							if (desc.TaskId == curAction.Task.TaskId)
							{
								actionDescription = desc.Description;
								break;
							}
						}
						// Only an exact empty string triggers the placeholder.
						if (string.Empty == actionDescription)
						{
							actionDescription = string.Format("(Missing Description {0})", curAction.Task.TaskIdAsHexString);
						}
						gesAction.Description = actionDescription;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Checking a channel radio sends that channel's slider value to the device, unless that
		/// channel is already recorded as active. Unchecked states return early.
		/// </summary>
		private void DpiShiftRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			RadioButton radioButton = sender as RadioButton;
			if (radioButton == null)
				return;

			GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.DpiShiftRadioButton_Checked() - radio button name: {radioButton.Name}");

			if (radioButton.IsChecked.HasValue)
			{
				if (!radioButton.IsChecked.Value)
				{
					return;
				}
			}
			
            // The channel comes from the radio's name: DpiShiftVisual1 is channel 1, any other
            // name channel 0.
            uint channel = (uint)(radioButton.Name.Equals("DpiShiftVisual1") ? 1 : 0);
			if (_lastDpiChannel == channel)
			{
				return;
			}

            int value = (int)(channel == 1 ? DpiShiftSlider1.Value : DpiShiftSliderMaster.Value);
            UpdateDpiShiftValue(channel, value);
        }

		// NOTE: Slider fires GotFocus a lot when a drag is in progress and OnValueChanged is too noisy, as such, OnGotFocus it is
		private void DpiShiftSlider_GotFocus(object sender, RoutedEventArgs e)
		{
			GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.DpiShiftSlider_GotFocus() - Start");
			// Focusing a slider clears the start-up suppression in ResetChangeTimer so a drag is
			// debounced from its first change, and activates the slider's channel with its current
			// value at once.
			_sliderInitCount = 0;
			Slider slider = sender as Slider;
            if (slider == null || _curFeature == null)
                return;

			GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.DpiShiftSlider_GotFocus() - slider name: {slider.Name}");
            // If this is the master slider, channel should be 0, else 1.
            uint channel = (uint)(slider.Name.Equals("DpiShiftSlider1") ? 1 : 0);
            UpdateDpiShiftValue(channel, (int)slider.Value);
        }

        /// <summary>
        /// Sends the channel and value to the core window, then resyncs the radios from the tracker
        /// and, on views implementing IMouseUI, refreshes pointer speed.
        /// </summary>
        private void UpdateDpiShiftValue(uint channel, int value)
        {
			GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.UpdateDpiShiftValue() - Start");
			// The feature ID prefers 0x2201, then 0x2205, and falls back to the control feature.
			uint featureId = (uint)_curFeature.FeatureId;
			if (_featureList.Contains(0x2201))
			{
				featureId = 0x2201;
			}
			else if (_featureList.Contains(0x2205))
			{
				featureId = 0x2205;
			}
            _parentView.CoreWindow.Actual.SetActiveDpiChannel(_profileGuid, _parentView.DeviceId, _parentView.ExtendedId, featureId, (uint)_curControl.Id, null, channel, value, true, _isFnGesture ? 1 : 0);
            UpdateSelectedDpiChannel(_profileGuid);
			// move pointer for both high-res and in channel
            IMouseUI mui = _parentView as IMouseUI;
            if (mui != null)
                mui.UpdatePointerSpeed(_parentView.DeviceId, _profileGuid);
			return;
		}

		/// <summary>
		/// Debounces DPI slider changes: each change records its channel and restarts a 450 ms
		/// timer, so only the value 450 ms after the last change is sent. While _sliderInitCount is
		/// above zero a change only records the channel and decrements the count.
		/// </summary>
		protected void ResetChangeTimer(uint chan)
		{
			GarlanixTracer.TraceInformation($"PluginGestureHandlerControl.ResetChangeTimer() - Start");
			_lastDpiChannel = chan;
			if (_sliderInitCount > 0)
			{
				_sliderInitCount--;
				return;
			}
			if (_timer == null)
			{
				_timer = new DispatcherTimer();
				_timer.Tick += _timer_Tick;
				_timer.Interval = TimeSpan.FromMilliseconds(450);
			}
			// Stop then Start restarts the full interval from this change.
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
		/// Sends the debounced DPI value when a DPI option is still selected. Channel 1 also stores
		/// Dpi1 and the control ID in the task and writes it; channel 0 is only sent to the device
		/// and not stored in the task. The radios are set to the channel before sending, then the
		/// change is logged.
		/// </summary>
		private void _timer_Tick(object sender, EventArgs e)
		{
			GarlanixTracer.TraceInformation($"Start");
			_timer.Stop();
			_timer.IsEnabled = false;
			HandlerOption option = HandlerOptionsList.SelectedItem as HandlerOption;
			if (option == null)
				return;
			if (ConfigurableOptions.DpiShift != option.ConfigurableOption && ConfigurableOptions.DpiAdjustment != option.ConfigurableOption)
			{ // Don't update if user selects a different task-based option
				return;
			}

			uint valToSubmit = DpiValMaster;
			// Channel 1 writes the task so Dpi1 persists with the assignment; example: DpiVal1 800
			// sets Dpi1 800 and sends 800 on channel 1.
			if (_lastDpiChannel > 0)
			{
				valToSubmit = DpiVal1;
				option.AssociatedTask.TaskParameters.Dpi1 = DpiVal1;
				// Always ensure that the Feature CAN LOAD a control ID
				option.AssociatedTask.TaskParameters.ControlId = (uint)_curControl.Id;
				SetControlTask(option, option.AssociatedTask);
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

			UpdateDpiShiftValue(_lastDpiChannel, (int)valToSubmit);
			LogDPIChangeToAnaliticsEvent();
		}

		/// <summary>
		/// Logs a mouse_sensitivity event: the previous value and label belong to _lastDpiChannel
		/// and the new value and label to the other channel. With feature 0x2201 raw values are
		/// logged, otherwise AnalyticsStrings.GetDPIValue converts them for the device; the profile
		/// type passed to GetUDID is this control's Uid.
		/// </summary>
		private void LogDPIChangeToAnaliticsEvent()
		{
			GarlanixTracer.TraceInformation($"Start");
			uint devID = _model.DeviceId;
			string curProfType = this.Uid;
			uint previousValue = (_lastDpiChannel == 1) ? DpiVal1 : DpiValMaster;
			uint previousAnalyticsValue;
			if (_featureList.Contains(0x2201))
			{
				previousAnalyticsValue = previousValue;
			}
			else
				previousAnalyticsValue = AnalyticsStrings.GetDPIValue(devID, previousValue);
			string oldProfData = _lastDpiChannel == 1 ? "pointer speed 2" : "pointer speed 1";
			string newProfData = _lastDpiChannel == 0 ? "pointer speed 2" : "pointer speed 1";
			uint newValue = _lastDpiChannel == 0 ? DpiVal1 : DpiValMaster;
			uint newAnalyticsValue;
			if (_featureList.Contains(0x2201))
			{
				newAnalyticsValue = newValue;
			}
			else
				newAnalyticsValue = AnalyticsStrings.GetDPIValue(devID, newValue);

			UIToAnalytics.AddEvent("ui", "mouse_sensitivity", previousAnalyticsValue.ToString(), AnalyticsStrings.GetUDID(devID, curProfType), oldProfData, "", new MouseSensitivityInfo(newProfData, newAnalyticsValue.ToString()));
		}

        /// <summary>
        /// Debounces tilt slider changes with a 450 ms timer like ResetChangeTimer. Each side's
        /// first change only marks that side initialised and is dropped. The timer is shared, so
        /// changes on both sides within 450 ms submit only the later side.
        /// </summary>
        protected void ResetTiltSpeedTimer(bool isLeftScroll)
		{
			if (isLeftScroll && !_isTiltLeftInitialized)
			{
				_isTiltLeftInitialized = true;
				return;
			}
			else if (!isLeftScroll && !_isTiltRightInitialized)
			{
				_isTiltRightInitialized = true;
				return;
			}
			// Remembers which side the pending tick should write.
			_isTiltLeftScroll = isLeftScroll;
			if (_tiltTimer == null)
			{
				_tiltTimer = new DispatcherTimer();
				_tiltTimer.Tick += _tiltTimer_Tick;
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

		/// <summary>
		/// Writes the pending value into HorScrollVal only when the selected option is the tilt
		/// option for the recorded side; e.g. a left-side tick while TiltRightSpeed is selected
		/// writes nothing.
		/// </summary>
		private void _tiltTimer_Tick(object sender, EventArgs e)
		{
			_tiltTimer.Stop();
			_tiltTimer.IsEnabled = false;
			HandlerOption option = HandlerOptionsList.SelectedItem as HandlerOption;
			if (option == null || (_isTiltLeftScroll && ConfigurableOptions.TiltLeftSpeed != option.ConfigurableOption))
				return;
			if (option == null || (!_isTiltLeftScroll && ConfigurableOptions.TiltRightSpeed != option.ConfigurableOption))
				return;
			option.AssociatedTask.TaskParameters.HorScrollVal = (uint)(_isTiltLeftScroll ? TiltLeftVal : TiltRightVal);
			SetControlTask(option, option.AssociatedTask);
		}

		/// <summary>
		/// Logs a button_click event, then opens the gesture help URL resource; for two device IDs
		/// the URL is built from the UrlBase resource plus a support path. When no URL results,
		/// device 438290 opens the gestures help page and every other device the
		/// generic-help-gestures page.
		/// </summary>
		private void LearnMoreGestureButton_Click(object sender, RoutedEventArgs e)
		{
			UIToAnalytics.AddEvent("ui", "button_click", "gestures_learn_more", AnalyticsStrings.GetUDID(_parentView.DeviceId, "0"), _parentView.DeviceId.ToString("x"), "", null);
			string url = TryFindResource("URL:DeviceGestureHelpPage") as string;

            // For MX Master 3 + MX Master 3 for Mac temp fix
            if (_parentView.DeviceId == 438307 || _parentView.DeviceId == 176168)
                url = _parentView.CoreWindow.Actual.TryFindResource("UrlBase") as string + "support/MxMaster3";

            if (!string.IsNullOrWhiteSpace(url))
				System.Diagnostics.Process.Start(url);
            else if (_parentView.DeviceId == 438290)
				_parentView.CoreWindow.Actual.OpenGenericHelpPage("gestures");
			else
				_parentView.CoreWindow.Actual.OpenGenericHelpPage("generic-help-gestures");
		}

		private void LearnMoreEasySwitchButton_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Marks the event handled so it stops here. One change after a radio was checked in code
		/// is skipped through _isAdvClkComboResetting; otherwise the advanced-click task is rebuilt
		/// from the UI and written.
		/// </summary>
		private void AdvClkCombo_Changed(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true; // single shot
			if (_isAdvClkComboResetting)
			{
				_isAdvClkComboResetting = false;
				return;
			}
			HandlerOption option = HandlerOptionsList.SelectedItem as HandlerOption;
			if (option == null)
				return;
			UpdateModifierTask(option);
		}

		/// <summary>
		/// Same as the combo handler, for radio changes; both consume the same flag.
		/// </summary>
		private void AdvClkRadio_Changed(object sender, RoutedEventArgs e)
		{
			e.Handled = true; // single shot
			if (_isAdvClkComboResetting)
			{
				_isAdvClkComboResetting = false;
				return;
			}
			HandlerOption option = HandlerOptionsList.SelectedItem as HandlerOption;
			if (option == null)
				return;
			UpdateModifierTask(option);
		}

		/// <summary>
		/// Each pending programmatic checkbox change consumes one count and is skipped; e.g.
		/// switching options flips Alt and Ctrl, the count reaches 2, both events are skipped and
		/// the next user click writes.
		/// </summary>
		private void ModKeyCheckbox_Changed(object sender, RoutedEventArgs e)
		{
			e.Handled = true; // single shot
			if (_modKeyResetCount > (0))
			{
				_modKeyResetCount--;
                return;
			}
			HandlerOption option = HandlerOptionsList.SelectedItem as HandlerOption;
			if (option == null)
				return;
            UpdateModifierTask(option);
        }

		/// <summary>
		/// Window-level type-to-select for the task list. Home selects the first item and End the
		/// last, but End only in expanded mode. A letter key cycles through options whose display
		/// name starts with it, ignoring case and skipping extras while collapsed; Shift cycles
		/// backward. Example: matches A1, A2, A3 with A2 selected: the key selects A3 and Shift
		/// selects A1; with no match selected they pick A1 and A3.
		/// </summary>
		private void KeyHandlerOptionsControl_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			HandlerOption opt = (HandlerOption)HandlerOptionsList.SelectedItem;

			// Return, Space and Tab are left to the focused element.
			if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Space || e.Key == Key.Tab)
			{ // ENTER, SPACE, TAB
				return;
			}
			else if (e.Key == Key.Home || (e.Key == Key.End && LessMoreButton.IsChecked == false))
			{
				// ScrollIntoView plus UpdateLayout makes the item's container exist so it can take
				// focus.
				HandlerOptionsList.SelectedIndex = (e.Key == Key.Home) ? 0 : HandlerOptions.Count - 1;
				HandlerOptionsList.ScrollIntoView(HandlerOptionsList.SelectedItem);
				HandlerOptionsList.UpdateLayout();
				ListBoxItem curLbi = (ListBoxItem)HandlerOptionsList.ItemContainerGenerator.ContainerFromItem(HandlerOptionsList.SelectedItem);
				if (curLbi != null)
				{
					curLbi.Focus();
				}
				e.Handled = true;
				return; // command chars - got ya
			}
			// KeyboardHelper maps the key to a character; keys without one give the null character
			// and pass through unhandled.
			char lowKey = char.ToLowerInvariant(KeyboardHelper.GetCharFromKey(e.Key));
			if (lowKey == '\0')
			{ // Not found
				return;
			}
			int optSel = -1;
			List<HandlerOption> foundOpts = new List<HandlerOption>();
			foreach (HandlerOption curOption in HandlerOptions)
			{
				if (LessMoreButton.IsChecked == true && curOption.IsExtra)
					continue;
				if (char.ToLowerInvariant(curOption.DisplayName[0]) == lowKey)
				{ // Matching key first char
					if (curOption == HandlerOptionsList.SelectedItem)
					{
						optSel = foundOpts.Count;
					}
					foundOpts.Add(curOption);
				}
			}
			if (foundOpts.Count < 1)
			{
				return;
			}

			// optSel is the position of the current selection among the matches, or -1 when it is
			// not one of them; both directions wrap around.
			bool isShiftPressed = e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift);
			// Handle Shift+KeyCode loop
			HandlerOption option = isShiftPressed ?
				(optSel < 0 ? foundOpts[foundOpts.Count - 1] : ((optSel - 1) < 0 ? foundOpts[foundOpts.Count - 1] : foundOpts[optSel - 1])) :
				(optSel < 0 ? foundOpts[0] : ((optSel + 1) >= foundOpts.Count ? foundOpts[0] : foundOpts[optSel + 1]));

			HandlerOptionsList.SelectedItem = option;
			HandlerOptionsList.ScrollIntoView(option);
			HandlerOptionsList.UpdateLayout();
			ListBoxItem lbi = (ListBoxItem)HandlerOptionsList.ItemContainerGenerator.ContainerFromItem(HandlerOptionsList.SelectedItem);
			if (lbi != null)
			{
				lbi.Focus();
			}
			e.Handled = true;
            return;
		}

		/// <summary>
		/// Starts keystroke capture: enables the global key hook, shows the waiting text, detaches
		/// type-to-select and attaches the capture handlers, each removed first so it is attached
		/// once.
		/// </summary>
		private void KeystrokeTextbox_Focused(object sender, RoutedEventArgs e)
		{
            _isActivelyListening = true;
            ((App)Application.Current).KeyHookEnable();
            KeystrokeTextbox.TextBoxText = TryFindResource("TaskSelect:KeystrokeWaiting") as string;
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
			KeystrokeTextbox.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            KeystrokeTextbox.AddHandler(PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            IsKeystrokeBoxFocused = true;//label focus
		}

		private void KeystrokeTextbox_PreviewKeyUp(object sender, KeyEventArgs e)
		{
            return;
		}

		/// <summary>
		/// Captures one keystroke. A modifier press alone returns and waits for the main key. On a
		/// main key, capture ends (handlers and hook off, focus moved away, type-to-select back),
		/// and parameters are built from the key, the current Shift, Alt and Ctrl state and the
		/// extended-key flag, shown as text and written as a copy of the selected task. Example:
		/// Ctrl+Delete gives Delete's virtual key with CtrlKey and ExtKey true.
		/// </summary>
		private void KeystrokeTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			Key key = e.Key;
			// F10 arrives as a system key with Key.System; it is unwrapped so it can be captured.
			if (e.SystemKey == Key.F10)
			{
				key = Key.F10;
			}
			//keyup is not fired for modifier keys being pressed (since they are always down)
			List<Key> modifierKeys = new List<Key>() { Key.LeftAlt, Key.LeftCtrl, Key.LeftShift, Key.LWin,
				Key.RightAlt, Key.RightCtrl, Key.RightShift, Key.RWin, Key.System };
			// Other Alt combinations also arrive as Key.System, which is in this list, so they end
			// here without being captured.
			if (modifierKeys.Contains(key))
			{
				return;
            }
            KeystrokeTextbox.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();
			BlurElement(KeystrokeTextbox);
            IsKeystrokeBoxFocused = false;//label unfocus
			_isActivelyListening = false;
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            List<Key> extKeysList = new List<Key>(){ Key.Insert, Key.Delete, Key.Home, Key.End, Key.Prior, Key.Next, Key.Left, Key.Right, Key.Up, Key.Down, Key.NumLock };
			bool isExt = extKeysList.Contains(key);
			TaskParams taskParams = new TaskParams();
			taskParams.VirtualKey = KeyInterop.VirtualKeyFromKey(key);
			taskParams.Configure = true;
			taskParams.ExtKey = isExt;
			taskParams.ShiftKey = ((Keyboard.Modifiers & ModifierKeys.Shift) > 0);
			taskParams.AltKey = ((Keyboard.Modifiers & ModifierKeys.Alt) > 0);
			taskParams.CtrlKey = ((Keyboard.Modifiers & ModifierKeys.Control) > 0);
			taskParams.WinKey = _isWinPressed;
			TaskParamKeystrokeToStringConverter keystrokeConv = new TaskParamKeystrokeToStringConverter();
			KeystrokeTextbox.TextBoxText = (string)keystrokeConv.Convert(taskParams, typeof(string), this.TryFindResource("TaskSelect:KeystrokeBlank") as string, null);
			HandlerOption option = HandlerOptionsList.SelectedItem as HandlerOption;
			if (option == null || _curControl == null)
				return;
			// Starts from a copy of the selected task; name, ID, class and handler are set from
			// the original explicitly and the parameters are replaced with a copy of the new set.
			Task creationTask = new Task();
			creationTask = option.AssociatedTask.Copy();
			creationTask.Name = option.AssociatedTask.Name;
			creationTask.TaskId = option.AssociatedTask.TaskId;
			creationTask.TaskClass = option.AssociatedTask.TaskClass;
			creationTask.TaskHandler = option.AssociatedTask.TaskHandler;
			creationTask.TaskParameters = taskParams.Copy();
			SetControlTask(option, creationTask);
			e.Handled = true;
		}

		/// <summary>
		/// Receives a keystroke as a virtual-key code plus modifier and extended flags. When this
		/// control is not capturing and a nested selector exists, the key goes to the nested
		/// selector. Otherwise capture ends and a new task is written from the given values,
		/// keeping only ID, class and handler of the selected task.
		/// </summary>
		public void ExternalKeyFeeder(int vkCode, bool shift, bool control, bool alt, bool win, bool ext)
		{
			if (!_isActivelyListening && GestureTaskSelectContainer.Child != null && GestureTaskSelectContainer.Child is ShortcutTaskSelectControl)
			{
				((ShortcutTaskSelectControl)GestureTaskSelectContainer.Child).ExternalKeyFeeder(vkCode, shift, control, alt, win, ext);
				return;
			}
            KeystrokeTextbox.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            ((App)Application.Current).KeyHookDisable();
			BlurElement(KeystrokeTextbox);
            _isActivelyListening = false;
            TaskParams taskParams = new TaskParams();
            taskParams.VirtualKey = vkCode;
			taskParams.Configure = true;
			taskParams.ExtKey = ext;
			taskParams.ShiftKey = shift;
			taskParams.AltKey = alt;
			taskParams.CtrlKey = control;
			taskParams.WinKey = win;
			TaskParamKeystrokeToStringConverter keystrokeConv = new TaskParamKeystrokeToStringConverter();
            KeystrokeTextbox.TextBoxText = (string)keystrokeConv.Convert(taskParams, typeof(string), this.TryFindResource("TaskSelect:KeystrokeBlank") as string, null);
			HandlerOption option = HandlerOptionsList.SelectedItem as HandlerOption;
			if (option == null || _curControl == null)
				return;
			Task creationTask = new Task();
			creationTask.TaskId = option.AssociatedTask.TaskId;
			creationTask.TaskClass = option.AssociatedTask.TaskClass;
			creationTask.TaskHandler = option.AssociatedTask.TaskHandler;
			creationTask.TaskParameters = taskParams;
			SetControlTask(option, creationTask);
		}

		/// <summary>
		/// Writes the active launch box's text when it differs from the last committed text and is
		/// not blank.
		/// </summary>
		private void _configurableTimer_Tick(object sender, EventArgs e)
		{
			var activeTb = GetActiveTextBox();
			if (activeTb == null)
				return;

			if (activeTb.TextBoxText != _lastConfigurableValue && !string.IsNullOrWhiteSpace(activeTb.TextBoxText))
			{
				_lastConfigurableValue = activeTb.TextBoxText;
				UpdateFileLauncherTask(activeTb.TextBoxText);
			}
		}

		/// <summary>
		/// Starts editing a launch box: detaches type-to-select so typed letters stay in the box,
		/// hooks Return to blur, records the starting text so unchanged text is not sent, and
		/// starts the 500 ms poll timer, created on first use.
		/// </summary>
		private void OtherTextbox_Focused(object sender, RoutedEventArgs e)
		{
			GalvavoTextBox tb = sender as GalvavoTextBox;
			if (tb == null)
				return;

            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            // Scrub events to make sure they don't fire twice
            tb.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));
			tb.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));
			_lastConfigurableValue = tb.TextBoxText;
			// then the regular timer
			if (_configurableTimer == null)
			{
				_configurableTimer = new DispatcherTimer();
				_configurableTimer.Tick += _configurableTimer_Tick;
				_configurableTimer.Interval = TimeSpan.FromMilliseconds(500);
			}
			_configurableTimer.Start();
		}

		/// <summary>
		/// Ends editing: stops and drops the timer, re-attaches type-to-select and commits the
		/// final text once more even if unchanged; blank text commits nothing.
		/// </summary>
		private void OtherTextbox_LostFocus(object sender, RoutedEventArgs e)
		{
			GalvavoTextBox tb = sender as GalvavoTextBox;
			if (tb == null)
				return;

			tb.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));
			if (_configurableTimer != null)
			{
				_configurableTimer.Stop();
				_configurableTimer.Tick -= _configurableTimer_Tick;
				_configurableTimer = null;
			}
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            UpdateFileLauncherTask(tb.TextBoxText);
		}

		/// <summary>
		/// Return moves focus away, which raises LostFocus and so commits the text.
		/// </summary>
		private void OtherTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			GalvavoTextBox tb = sender as GalvavoTextBox;
			if (tb == null)
			{
				return;
			}

			if (Key.Return == e.Key)
			{ // Focus away from us on RETURN
				BlurElement(tb);
            }
		}

		/// <summary>
		/// Picks one existing file and writes it as the launch target; program-launch mode limits
		/// the filter to .exe, .bat and .cmd plus All Files. A cancelled dialog writes nothing.
		/// </summary>
		private void FileLaunchDialogButton_Click(object sender, RoutedEventArgs e)
		{
			HandlerOption option = HandlerOptionsList.SelectedItem as HandlerOption;
			if (option == null || _curControl == null)
				return;

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.DereferenceLinks = true;
			openFileDialog.CheckFileExists = true;
			openFileDialog.CheckPathExists = true;
			openFileDialog.Multiselect = false;
			openFileDialog.ValidateNames = true;
			if (_isProgramLaunch)
			{
				openFileDialog.Filter = "Executable Files (*.exe, *.bat, etc)|*.exe;*.bat;*.cmd|All Files (*.*)|*.*";
			}
			if ((true) == openFileDialog.ShowDialog(_parentView.CoreWindow as System.Windows.Window))
			{
				FileNameTextbox.TextBoxText = openFileDialog.FileName;
				UpdateFileLauncherTask(FileNameTextbox.TextBoxText);
				BlurElement(sender as FrameworkElement);
			}
		}

		/// <summary>
		/// The folder browser is owned by the main window handle; on success the path, or empty
		/// text when null, is written, and empty text writes nothing.
		/// </summary>
		private void FolderLaunchDialogButton_Click(object sender, RoutedEventArgs e)
		{
			BrowseForFolder bff = new BrowseForFolder();
			string selectedPath = bff.SelectFolder("Choose a folder:", "", ((MainWindow)Application.Current.MainWindow).WindowHandle);
			if (bff.Result)
			{
				FolderNameTextbox.TextBoxText = string.IsNullOrEmpty(selectedPath) ? string.Empty : selectedPath;
				UpdateFileLauncherTask(FolderNameTextbox.TextBoxText);
				BlurElement(sender as FrameworkElement);
			}
		}

        /// <summary>
        /// Popup placement callback: aligns the popup's right edge with the target's right edge, 6
        /// px above the target. Example: target width 200 and popup 120 by 40 give offset (80,
        /// -46).
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement placementAbove = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, -6 - popupSize.Height), PopupPrimaryAxis.Vertical);

            CustomPopupPlacement[] ttPlaces = new CustomPopupPlacement[] 
            { 
                placementAbove 
            }; 
            return ttPlaces;
        }

        /// <summary>
        /// Right edges aligned, 6 px below the target: target 200 by 30 and popup width 120 give
        /// (80, 36).
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement placementAbove = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, targetSize.Height + 6), PopupPrimaryAxis.Vertical);

            CustomPopupPlacement[] ttPlaces = new CustomPopupPlacement[] 
            { 
                placementAbove 
            }; 
            return ttPlaces;
        }
        /// <summary>
        /// Popup 2 px left of the target's left edge and 2 px below it: target height 30 gives (-2,
        /// 32).
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement placementAbove = new CustomPopupPlacement(new Point(-2, targetSize.Height + 2), PopupPrimaryAxis.Vertical);

            CustomPopupPlacement[] ttPlaces = new CustomPopupPlacement[]
            {
                placementAbove
            };
            return ttPlaces;
        }
        #endregion // Public Methods

        #region Notification Properties (for MVVM Data Binding)
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Re-reads DPI from the model so _curDpi is current, opens the apply-to-all modal with
        /// this control's IDs, model and DPI, then closes the panel.
        /// </summary>
        private void ApplyTaskToAllButton_Click(object sender, RoutedEventArgs e)
        {
            ReadModelDPIValues();
            ApplyAllButtonParameters parameters = new ApplyAllButtonParameters(_parentView.DeviceId, _controlFeatureId, _isFnGesture, _curControl, _model, _curDpi);
            _parentView.CoreWindow.ShowModal(ModalTypes.ApplyTaskToAllProfiles, _parentView.CoreWindow.Actual.TryFindResource("Modal:ApplyTaskToAllProfiles") as string, parameters, _parentView.CoreWindow.Actual.TryFindResource("Modal:ApplyTaskToAllProfilesTitle") as string);
            Kill();
        }

        /// <summary>
        /// Reads DPI slider limits and the current DPI from the model. Feature 0x2201 keeps them in
        /// optional XML attributes of its parameters (minDPI, maxDPI, stepDPI, defaultDPI, cur) and
        /// 0x2205 in parameters named min, max and cur. A value that fails to parse becomes 0, and
        /// when both features exist, the one later in Features overwrites the shared values.
        /// </summary>
        private void ReadModelDPIValues()
        {
            foreach (Feature feat in _model.Features)
            {
                if (0x2201 == feat.FeatureId) // Depreciated DPI Shift support
                {
                    foreach (Parameter param in feat.Parameters)
                    {
                        if (null != param.OptionalAttributes)
                        {
                            // Attributes are matched by name; unknown ones are skipped, and a
                            // later parameter with the same attribute overwrites an earlier one.
                            foreach (System.Xml.XmlAttribute optAttr in param.OptionalAttributes)
                            {
                                int val;
                                switch (optAttr.Name)
                                {
                                    case "minDPI":
                                        val = 0;
                                        int.TryParse(optAttr.Value, out val);
                                        DpiMin = val;
                                        continue;
                                    case "maxDPI":
                                        val = 0;
                                        int.TryParse(optAttr.Value, out val);
                                        DpiMax = val;
                                        continue;
                                    case "stepDPI":
                                        val = 0;
                                        int.TryParse(optAttr.Value, out val);
                                        DpiInt = val;
                                        continue;
                                    case "defaultDPI":
                                        val = 0;
                                        int.TryParse(optAttr.Value, out val);
                                        _defDpi = (uint)val;
                                        continue;
                                    case "cur":
                                        val = 0;
                                        int.TryParse(optAttr.Value, out val);
                                        _curDpi = (uint)val;
                                        DpiValMaster = (uint)val;
                                        continue;
                                    default:
                                        continue;
                                }
                            }
                        }
                    }
                }
                // This feature has no step value, so DpiInt keeps its previous value.
                if (0x2205 == feat.FeatureId) // DPI Shift v2 support
                {
                    foreach (Parameter param in feat.Parameters)
                    {
                        int val;
                        switch (param.Name)
                        {
                            case "min":
                                val = 0;
                                int.TryParse(param.Value, out val);
                                DpiMin = val;
                                continue;
                            case "max":
                                val = 0;
                                int.TryParse(param.Value, out val);
                                DpiMax = val;
                                continue;
                            case "cur":
                                val = 0;
                                int.TryParse(param.Value, out val);
                                _curDpi = (uint)val;
                                DpiValMaster = (uint)val;
                                continue;
                            default:
                                continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the conflict modal only for user changes, not the initial layout, and only for the
        /// four conflict kinds; the ==ActionName== token in the text resource is replaced with the
        /// chosen option's display name.
        /// </summary>
        private void DisplayWarningMessage(bool initialPositioning, ConflictTasks conflictTask, string actionDisplayName)
		{
			if (!initialPositioning)
			{ // Passes the test if done after initial positioning
				string title = string.Empty;
				string inMsg = string.Empty;
				switch (conflictTask)
				{
					case ConflictTasks.GestureTask:
					case ConflictTasks.DPISwitchTask:
					case ConflictTasks.ModifiersTask:
                    case ConflictTasks.PluginPanTask:
						title = _parentView.Actual.CoreWindow.Actual.TryFindResource("Modal:TasksConflictWarningTitle") as string;
                        Regex regActionName = new Regex("==ActionName==");
						inMsg = _parentView.Actual.CoreWindow.Actual.TryFindResource("Modal:TasksConflictWarningText") as string;
                        inMsg = regActionName.Replace(inMsg, actionDisplayName);
                        _parentView.Actual.CoreWindow.Actual.ShowModal(ModalTypes.HorizontalScrollWarning, inMsg, title);
                        break;
                    default:
						break;
				}
			}
		}

        // emoji wechat - occurs when user select a different emoji
        private void EmojiPicker_SelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            // Shared by both emoji pickers. A pending count in _modKeyResetCount absorbs this
            // event the same way it absorbs a checkbox change.
            if (_modKeyResetCount > 0)
            {
                _modKeyResetCount--;
                return;
            }
            HandlerOption option = HandlerOptionsList.SelectedItem as HandlerOption;
            if (option == null)
                return;
            if (option == null || _parentView == null)
                return;

            // Configure carries over. Command and Command10 are set from the picker that matches
            // the task class and is visible; when neither matches they stay unset and the task is
            // still written.
            TaskParams taskParams = new TaskParams();
            taskParams.Configure = option.AssociatedTask.TaskParameters.Configure;
            if (option.AssociatedTask.TaskClass.Equals("emoji") && EmojiPicker.Visibility == Visibility.Visible)
            {
                taskParams.Command = EmojiPicker.SelectedEmoji.Text;
                taskParams.Command10 = EmojiPicker.SelectedEmoji.Name;
            }
            if (option.AssociatedTask.TaskClass.Equals("emojiwechat") && EmojiPickerWeChat.Visibility == Visibility.Visible)
            {
                taskParams.Command = EmojiPickerWeChat.SelectedEmoji.Text;
                taskParams.Command10 = EmojiPickerWeChat.SelectedEmoji.Title; 
            }

            Task newTask = new Task();
            newTask.TaskId = option.AssociatedTask.TaskId;
            newTask.TaskClass = option.AssociatedTask.TaskClass;
            newTask.TaskHandler = option.AssociatedTask.TaskHandler;
            newTask.TaskParameters = taskParams;

            SetControlTask(option, newTask);
        }

        // emoji wechat - occurs when user double clicks on an emoji to close window
        private void EmojiPicker_DoubleCkickOnSelectedItem(object sender, RoutedEventArgs e)
        {
            // Double-clicking an emoji closes the panel through Kill.
            Kill();
        }

        #endregion // INotifyPropertyChanged

        /// <summary>
        /// Closes the panel through Kill.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Kill();
        }

        // emoji search bar - disable popup work space key listeners
        private void EmojiPicker_SearchBoxFocused(object sender, RoutedEventArgs e)
        {
            // Letter keys would otherwise be taken by the list's type-to-select handler and marked
            // handled before reaching the search box.
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
        }

        // emoji search bar - enable popup work space key listeners
        private void EmojiPicker_SearchBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Remove then add restores a single subscription of type-to-select.
            _parentView.CoreWindow.Actual.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
        }
    }
}
