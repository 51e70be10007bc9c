/*
 * Shows a pop-up list of actions that can be assigned to one crown event of a device model, then
 * writes the chosen action and its settings back to that model. The constructor finds the model,
 * which is either the device itself or an application profile, and SetupTasks fills HandlerOptions
 * from the event's short and long task lists and preselects the current default task. Selecting an
 * option runs UpdateConfigurableAreas, which shows the matching settings area, resizes and places
 * the control, and commits the choice through SetControlTask; that method serializes the model and
 * posts the feature change. Keystroke boxes, text boxes and dialogs build a new Task and send it
 * through SetControlTask, while plugin option checkboxes save the plugin manifest instead. A
 * window-level key handler gives type-ahead selection and is detached while a box captures typing.
 * Kill starts the fade-out and ends in FadeOutStoryboard_Completed, which tells the parent view
 * and calls CleanUp.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using FenleRix.Models.Assignments;
using FenleRix.Models.Device;
using FenleRix.Util;

using Microsoft.Win32;

using GarlanixAnalytics;
using LanbeTro;
using LanbeTro.Models;
using LanbeTro.Helpers;

namespace FenleRix.Controls.Crown
{
    using FenleRix.Models.Device.Features;

    /// <summary>
    /// Interaction logic for CrownHandlerControl.xaml
    /// </summary>
    public partial class CrownHandlerControl : UserControl, INotifyPropertyChanged
    {
        //==========================================================================
        // Fields
        //==========================================================================

        private IDeviceUI _parentView = null;
        /// <summary>
        /// Element the pop-up was opened for. Its Tag names the crown event to edit, and its
        /// attached properties (exclusion list, position strategy, position distance) steer setup
        /// and placement. CleanUp sets it to null, so nothing may read it after cleanup.
        /// </summary>
        private FrameworkElement _source = null;
        /// <summary>
        /// Feature id looked up among the model's Features in SetupTasks and sent with every
        /// settings change in SetControlTask; only the feature with this id is edited.
        /// </summary>
        private ushort _featureId = 0x4600;
        /// <summary>
        /// Set true by the full constructor and cleared by the first SelectionChanged, which is
        /// swallowed. SetupTasks sets SelectedItem during construction, and this keeps that
        /// preselection from being treated as a user choice and written back.
        /// </summary>
        private bool _isInitializing = false;
        private Feature _curFeature = null;
        /// <summary>
        /// The crown event being edited. SetControlTask replaces its DefaultTask on every commit,
        /// and the keystroke, file and dialog paths return early while it is null.
        /// </summary>
        private EventId _curEventId = null;
        /// <summary>
        /// Guard that makes CleanUp run its body only once, even if it is called again from a later
        /// fade completion.
        /// </summary>
        private bool _isCleaningUp = false;
        /// <summary>
        /// True only when the FileLaunch case shows the file area because neither OpenFile nor
        /// OpenFolder is set; the file dialog then offers an executables filter.
        /// </summary>
        private bool _isProgramLaunch = false;
        /// <summary>
        /// Tracks the Windows key by hand, because the captured TaskParams take Shift, Alt and Ctrl
        /// from Keyboard.Modifiers but WinKey from this flag. The three capture boxes share it:
        /// PreviewKeyDown of LWin or RWin sets it and PreviewKeyUp clears it.
        /// </summary>
        private bool _isWinPressed = false;
        /// <summary>
        /// Text last seen by the configurable timer or on focus; the timer commits only when the
        /// box text differs from this value.
        /// </summary>
        private string _lastConfigurableValue = null;
        /// <summary>
        /// Holds the long-list options while the list is collapsed (LessMoreButton checked);
        /// HandlerOptionsExpanderClick moves them in and out of HandlerOptions, and SetupTasks
        /// sorts new long-list options into it when the list starts collapsed.
        /// </summary>
        private Collection<HandlerOption> _extraOptions = new Collection<HandlerOption>();
        /// <summary>
        /// Set by Kill. FadeOutStoryboard_Completed cleans up only when this is true, and
        /// SelectionChanged stops re-attaching the window key handler once it is set.
        /// </summary>
        private bool _isBeingKilled = false;
        /// <summary>
        /// Polls the focused folder, file or web box every 500 ms so typed text is committed
        /// without leaving the box; created on focus and dropped on lost focus or Kill.
        /// </summary>
        private DispatcherTimer _configurableTimer = null;
        /// <summary>
        /// Task names read from the source's TaskExclusionList attached property; SetupTasks seeds
        /// them into the used-names list so no option with such a name is offered.
        /// </summary>
        private List<string> _taskExcludeList = new List<string>();
        /// <summary>
        /// Width the current settings layout needs, set by UpdateConfigurableAreas: 390 for the
        /// plain list, 550 for most settings areas, 350 for plugin custom actions. PositionElement
        /// uses it to choose the left margin.
        /// </summary>
        private double _targetWidth = 0;
        /// <summary>
        /// Fixed width PositionElement compares against the free space on each side of the source
        /// to decide where the control goes, whatever the current _targetWidth is.
        /// </summary>
        private double _desiredWidth = 390;
        /// <summary>
        /// Final margin for the current placement; AnimateMargin animates toward it and the margin
        /// storyboard's completion writes it as the local value.
        /// </summary>
        private Thickness _targetMargin = new Thickness();
        /// <summary>
        /// True while a margin storyboard runs; a new placement freezes the running one at its
        /// current margin before starting another.
        /// </summary>
        private bool _isMarginAnimating = false;
        private Storyboard _marginStoryboard = null;
        /// <summary>
        /// Measured once on Loaded while each area is briefly shown, then used as the list height
        /// when that area is showing and the list is collapsed, so the list lines up with the area
        /// beside it.
        /// </summary>
        private double _customkeyHeight = 0;
        private double _keyHeight = 0;
        private double _fileHeight = 0;
        private double _folderHeight = 0;
        private double _webHeight = 0;
        private double _advClickHeight = 0;
        private double _modKeysHeight = 0;
        /// <summary>
        /// Measured on Loaded like the other area heights, but UpdateConfigurableAreas overwrites
        /// it with 420 whenever a configurable plugin tool is found.
        /// </summary>
        private double _customAreaHeight = 0;
        /// <summary>
        /// Height the list animates to; CalculateHeight sets it and HeightStoryboard_Completed
        /// writes it as the list's local Height.
        /// </summary>
        private double _targetHeight = 0;
        private Storyboard _heightStoryboard = null;
        /// <summary>
        /// True while a height storyboard runs; CalculateHeight freezes the running animation at
        /// its current height before starting another.
        /// </summary>
        private bool _isHeightAnimating = false;
        /// <summary>
        /// Number of modifier checkbox changes the code itself is about to make when loading a task
        /// into the checkboxes; ModKeyCheckbox_Changed uses up one count per event instead of
        /// writing a task. Example: stored Alt true, checkbox false, others equal gives a count of
        /// 1.
        /// </summary>
        private int _modKeyResetCount = 0;
        /// <summary>
        /// Set when code checks an advanced-click radio button for a stored key;
        /// AdvClkRadio_Changed clears it and ignores that one event.
        /// </summary>
        private bool _isAdvClkComboResetting = false;
        /// <summary>
        /// Null or empty means the device's own settings; otherwise the key into AppProfileDict and
        /// into the plugin dictionary. It is also passed to serialization, change messages and the
        /// analytics app lookup.
        /// </summary>
        private string _profileGuid = null;
        /// <summary>
        /// Settings model being edited: the device itself or the application profile chosen by
        /// _profileGuid. Stays null when the profile key is not found, which makes the constructor
        /// set IsError.
        /// </summary>
        private Device _model = null;
        /// <summary>
        /// Last configurable plugin tool met while building the custom action area.
        /// UpdateCustomActionTask copies its options into the manifest and Kill reports them to
        /// analytics.
        /// </summary>
        private PluginTool _selectedPluginTool;

        //==========================================================================
        // Dependency Properties
        //==========================================================================

        public static readonly DependencyProperty HandlerOptionsProperty = DependencyProperty.Register("HandlerOptions", typeof(ObservableCollection<HandlerOption>), typeof(CrownHandlerControl), new PropertyMetadata(null));

        /// <summary>
        /// Registered as a dependency property so XAML can bind to it; set true when a keystroke
        /// box starts waiting for a key and false once a key is captured.
        /// </summary>
        public static readonly DependencyProperty IsKeystrokeBoxFocusedProperty = DependencyProperty.Register("IsKeystrokeBoxFocused", typeof(bool), typeof(CrownHandlerControl), new PropertyMetadata(false));

        //==========================================================================
        // Dependency Property Accessors
        //==========================================================================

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

        public bool IsKeystrokeBoxFocused
        {
            get
            {
                return (bool)GetValue(IsKeystrokeBoxFocusedProperty);
            }
            set
            {
                SetValue(IsKeystrokeBoxFocusedProperty, value);
            }
        }

        /// <summary>
        /// Set by the full constructor when no model is found for the profile key or SetupTasks
        /// returns false. When the model is missing the constructor returns before attaching the
        /// window key handler.
        /// </summary>
        public bool IsError { get; set; }

        //==========================================================================
        // Constructors and Destructors
        //==========================================================================

        public CrownHandlerControl()
        {
            // Set before InitializeComponent so bindings created from XAML resolve against this
            // control's own properties such as HandlerOptions.
            DataContext = this;

            InitializeComponent();

            // Kept hidden until PositionElement sets Visible after the first placement, so the
            // control never shows at a default position.
            Visibility = Visibility.Hidden;

            // Removing before adding keeps exactly one Loaded subscription, since equal delegates
            // for the same method compare equal.
            RemoveHandler(CrownHandlerControl.LoadedEvent, new RoutedEventHandler(CrownHandlerControl_Loaded));
            AddHandler(CrownHandlerControl.LoadedEvent, new RoutedEventHandler(CrownHandlerControl_Loaded));

            // The full constructor chains to this one, so the collection exists before SetupTasks
            // fills it.
            HandlerOptions = new ObservableCollection<HandlerOption>();
        }

        public CrownHandlerControl(IDeviceUI parentView, FrameworkElement source, string guid)
            : this()
        {
            // Marks the coming preselection in SetupTasks so the first SelectionChanged is
            // ignored.
            _isInitializing = true;

            _parentView = parentView;
            _source = source;
            _profileGuid = guid;
            // An empty key edits the device itself; a non-empty key edits the matching application
            // profile, and an unknown key leaves _model null.
            if (string.IsNullOrEmpty(guid))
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

            if (_model == null)
            {
                IsError = true;
                return;
            }

            // Comma-separated names, split without trimming: "cut,paste" gives two names, while
            // "cut, paste" gives "cut" and " paste".
            string exList = CrownHandlerControl.GetTaskExclusionList(_source);
            if (!string.IsNullOrEmpty(exList))
            {
                string[] exTasks = exList.Split(',');
                foreach (string exTask in exTasks)
                {
                    _taskExcludeList.Add(exTask);
                }
            }

            // SetupTasks fills and preselects the list; a false result means no feature, event or
            // option could be found.
            IsError = !SetupTasks();

            // The window-level preview handler gives type-ahead selection in the list; it is
            // detached while a text or keystroke box takes input and re-attached afterwards.
            _parentView.CoreWindow.Actual.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
        }

        //==========================================================================
        // Private Methods
        //==========================================================================

        private void CrownHandlerControl_Loaded(
            object sender,
            RoutedEventArgs e)
        {
            // Forces a layout pass so each area's ActualHeight is real before it is recorded and
            // the area hidden; the recorded heights drive list sizing later.
            UpdateLayout();
            _customkeyHeight = LeftRightKeystrokeArea.ActualHeight;
            LeftRightKeystrokeArea.Hide();
            _keyHeight = KeystrokeArea.ActualHeight;
            KeystrokeArea.Hide();
            _folderHeight = FolderLaunchArea.ActualHeight;
            FolderLaunchArea.Hide();
            _fileHeight = FileLaunchArea.ActualHeight;
            FileLaunchArea.Hide();
            _webHeight = WebLaunchArea.ActualHeight;
            WebLaunchArea.Hide();
            _advClickHeight = AdvancedClickArea.ActualHeight;
            AdvancedClickArea.Hide();
            _modKeysHeight = ModifierKeysArea.ActualHeight;
            ModifierKeysArea.Hide();
            _customAreaHeight = CustomActionSelectionArea.ActualHeight;
            CustomActionSelectionArea.Hide();

            // Needed so the scroll-to will work
            HandlerOptionsList.Height = HandlerOptionsList.DesiredSize.Height + 1.0;

            // Initial placement: the area for the preselected option is shown at once, the list
            // takes that area's height, and the control is positioned without animation.
            UpdateConfigurableAreas(true);
            ScrollViewer sv = ScrollHelper.GetScrollViewer(HandlerOptionsList) as ScrollViewer;
            // Zero-based position of the preselected option in the visible list, or -1 if it is
            // not in HandlerOptions.
            int selectedIndex = HandlerOptions.IndexOf((HandlerOption)HandlerOptionsList.SelectedItem);
            const int defaultExtraOptionCount = 6;
            // Only when the full list is shown (LessMoreButton disabled) and the selection is past
            // the sixth entry. Example: index 10 gives a vertical offset of 10 - 6 = 4.
            if (!LessMoreButton.IsEnabled && sv != null && selectedIndex > defaultExtraOptionCount)
            {
                // Center the selected option
                sv.ScrollToVerticalOffset(selectedIndex - defaultExtraOptionCount);
            }

            // Show the fade in
            Storyboard fadeInStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
            // Without the fade storyboard resource the control is made fully opaque at once.
            if (fadeInStoryboard != null)
            {
                fadeInStoryboard.Begin();
            }
            else
            {
                Opacity = 1;
            }
        }

        /// <summary>
        /// Builds HandlerOptions for the event named by the source's Tag and selects the current
        /// default. Returns false when the feature, the event or every option is missing. The
        /// normal path offers the short list, then the long list sorted by display name, then one
        /// default task; a profile's press-and-rotate event offers only the device's own default.
        /// </summary>
        private bool SetupTasks()
        {
            // Current OS version as a number, compared with each task's MinimumOSVersion and
            // MaximumOSVersion below.
            double osVersion = OsVersionHelper.getDoubleOsVersion();

            _curFeature = null;
            // No break, so if several features share the id the last one wins.
            foreach (Feature feat in _model.Features)
            {
                if (feat.FeatureId == _featureId)
                {
                    _curFeature = feat;
                }
            }

            if (_curFeature == null)
            {
                return false;
            }

            foreach (EventId id in _curFeature.EventIds)
            {
                // Case-insensitive match against the source Tag, so "PressAndRotate" and
                // "pressandrotate" select the same event.
                if (id.Id.Equals(_source.Tag.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    _curEventId = id;
                    break;
                }
            }

            // For an application profile the press-and-rotate event is replaced by a bare EventId
            // carrying only the id, and the else branch below builds its single option.
            if ((_source.Tag.ToString() == "pressandrotate") && !string.IsNullOrEmpty(_profileGuid))
            {
                _curEventId = new EventId { Id = _source.Tag.ToString() };
            }

            if (_curEventId == null)
            {
                return false;
            }

            // Names already offered or excluded; "donothing" is always in it, so that task is
            // never listed. A name is added once its option is created, so a task appearing in
            // both lists is offered once.
            List<string> usedOptions = new List<string> { "donothing" };
            HashSet<string> usedOptionsExt = new HashSet<string> { "donothing" };
            HandlerOption newDefault = null;

            foreach (string exTask in _taskExcludeList)
            {
                usedOptions.Add(exTask);
            }

            // Normal path for every event except press-and-rotate on an application profile.
            if ((_curEventId.Id != "pressandrotate") || string.IsNullOrEmpty(_profileGuid))
            {
                Task newCrownDefault = new Task();

                Feature feature = _model.Features.FirstOrDefault(f => f.FeatureId == _featureId);
                if (feature != null)
                {
                    EventId newEventId = feature.EventIds.FirstOrDefault(e => e.Id == _curEventId.Id);
                    if (newEventId != null)
                    {
                        newCrownDefault.Name = newEventId.DefaultTask.Name;
                        newCrownDefault.TaskClass = newEventId.DefaultTask.TaskClass;
                    }
                }

                // The tooltip panel is only for the profile press-and-rotate case; here the
                // less/more toggle is shown instead.
                TooltipStackPanel.Visibility = Visibility.Collapsed;
                LessMoreButton.Visibility = Visibility.Visible;

                // Short list first, in its given order; these options are always in
                // HandlerOptions.
                foreach (Task eventTask in _curEventId.ShortTaskList)
                {
                    if (!usedOptions.Contains(eventTask.Name))
                    {
                        // The OS limits live on the matching entry in the global defaults; a task
                        // with no matching default entry skips the OS check. Example:
                        // MinimumOSVersion 10.0 with osVersion 6.1 skips the task.
                        Task useTask = _parentView.CoreWindow.CoreModel.Defaults.Tasks.FirstOrDefault(task => task.TaskId == eventTask.TaskId);
                        if (useTask != null)
                        {
                            if (useTask.MinimumOSVersion != null && osVersion < useTask.MinimumOSVersion)
                            {
                                continue;
                            }
                            if (useTask.MaximumOSVersion != null && osVersion > useTask.MaximumOSVersion)
                            {
                                continue;
                            }
                        }

                        // The option knows the plugin manifest scanner and the profile key so it
                        // can read plugin data for its display.
                        HandlerOption newOption = new HandlerOption(eventTask, _parentView.CoreWindow.Actual.PluginManifestScanner, _profileGuid);
                        HandlerOptions.Add(newOption);
                        if (eventTask.Name == _curEventId.DefaultTask.Name)
                        {
                            newDefault = newOption;
                        }

                        usedOptions.Add(eventTask.Name);
                        usedOptionsExt.Add(eventTask.Name);
                    }
                }

                // The list starts collapsed and the toggle enabled only if the current default was
                // found in the short list; otherwise the default may be a long-list option and the
                // full list must be shown.
                LessMoreButton.IsChecked = LessMoreButton.IsEnabled = (newDefault != null);

                if (newDefault == null)
                {
                    // A collapsed list hides its scrollbar; the full list scrolls as needed.
                    ScrollViewer.SetVerticalScrollBarVisibility(HandlerOptionsList, ScrollBarVisibility.Auto);
                }
                else
                {
                    ScrollViewer.SetVerticalScrollBarVisibility(HandlerOptionsList, ScrollBarVisibility.Hidden);
                }

                // Long list: skips names already used and tasks outside the OS limits, logging the
                // version skips.
                foreach (Task eventTask in _curEventId.LongTaskList)
                {
                    if (!usedOptions.Contains(eventTask.Name))
                    {
                        Task useTask = _parentView.CoreWindow.CoreModel.Defaults.Tasks.FirstOrDefault(task => task.TaskId == eventTask.TaskId);
                        if (useTask != null)
                        {
                            if (useTask.MinimumOSVersion != null && osVersion < useTask.MinimumOSVersion)
                            {
                                GarlanixTracer.TraceInformation(string.Format("Task ({0}) is not supported by the current OS version: {1}", useTask.Name, osVersion));
                                continue;
                            }
                            if (useTask.MaximumOSVersion != null && osVersion > useTask.MaximumOSVersion)
                            {
                                GarlanixTracer.TraceInformation(string.Format("Task ({0}) is not supported by the current OS version: {1}", useTask.Name, osVersion));
                                continue;
                            }
                        }

                        // The long-list copy of the default task takes the event default's
                        // parameters so the option shows the saved settings.
                        if (eventTask.Name == _curEventId.DefaultTask.Name)
                        {
                            // Make sure the parameters are updated here
                            eventTask.TaskParameters = _curEventId.DefaultTask.TaskParameters;
                        }

                        // Built with the extra argument set to true, unlike the short-list
                        // options.
                        HandlerOption newOption = new HandlerOption(eventTask, _parentView.CoreWindow.Actual.PluginManifestScanner, _profileGuid, true);
                        if (eventTask.Name == _curEventId.DefaultTask.Name)
                        {
                            newDefault = newOption;
                        }

                        usedOptions.Add(eventTask.Name);
                        usedOptionsExt.Add(eventTask.Name);

                        // Sort this in, too
                        int index = -1;
                        // When collapsed, the option goes into the hidden _extraOptions; when
                        // expanded, straight into HandlerOptions.
                        if (LessMoreButton.IsEnabled)
                        {
                            for (int i = 0; i < _extraOptions.Count; i++)
                            {
                                // Finds the first entry whose name sorts after the new one,
                                // case-insensitively, and inserts before it. Example: entries
                                // Copy, Paste and new Cut: Cut sorts after Copy but before Paste,
                                // so it lands at index 1.
                                if (String.Compare(newOption.DisplayName, _extraOptions[i].DisplayName, StringComparison.InvariantCultureIgnoreCase) < 0)
                                {
                                    index = i;
                                    break;
                                }
                            }
                            if (index > -1)
                            {
                                _extraOptions.Insert(index, newOption);
                            }
                            else
                            {
                                _extraOptions.Add(newOption);
                            }
                        }
                        else
                        {
                            // In the full list only entries flagged IsExtra are compared, so the
                            // new option never goes above the short-list entries; if none sorts
                            // after it, it is appended.
                            for (int i = 0; i < HandlerOptions.Count; i++)
                            {
                                if (HandlerOptions[i].IsExtra && String.Compare(newOption.DisplayName, HandlerOptions[i].DisplayName, StringComparison.InvariantCultureIgnoreCase) < 0)
                                {
                                    index = i;
                                    break;
                                }
                            }
                            if (index > -1)
                            {
                                HandlerOptions.Insert(index, newOption);
                            }
                            else
                            {
                                HandlerOptions.Add(newOption);
                            }
                        }
                    }
                }

                // Adds one more option from the global defaults: the first task with TaskId 0x52,
                // after which the loop breaks.
                foreach (Task eventTask in _parentView.CoreWindow.CoreModel.Defaults.Tasks)
                {
                    if (eventTask.TaskId == 0x52)
                    {
                        // If the event's default already is this task, the event's own copy is
                        // used so its saved parameters are kept.
                        Task useTask = (eventTask.TaskId == _curEventId.DefaultTask.TaskId) ? _curEventId.DefaultTask : eventTask;
                        if (string.IsNullOrWhiteSpace(useTask.Name))
                        {
                            // A blank name becomes "none", so the option has a non-empty name.
                            useTask.Name = "none";
                        }
                        // Display text comes from the task descriptions via GetTaskName rather
                        // than from the plugin scanner.
                        HandlerOption newOption = new HandlerOption(useTask, GetTaskName(useTask), true);
                        if (eventTask.TaskId == _curEventId.DefaultTask.TaskId)
                        {
                            // Makes this the preselected option when it is the event's current
                            // default, overriding any earlier match.
                            newDefault = newOption;
                        }

                        if (LessMoreButton.IsEnabled)
                        {
                            _extraOptions.Add(newOption);
                        }
                        else
                        {
                            HandlerOptions.Add(newOption);
                        }

                        break;
                    }
                }
            }
            else
            {
                // Profile press-and-rotate path: offers only the task set as default for this
                // event on the device itself, read from the device model rather than the profile.
                string taskName = "";
                Task newCrownDefault = new Task();

                // Overriden rotate/click tasks are grabbed here and used as the initial selection after setup.
                Feature feature = _parentView.DeviceModel.Device.Features.FirstOrDefault(f => f.FeatureId == _featureId);
                if (feature != null)
                {
                    EventId newEventId = feature.EventIds.FirstOrDefault(e => e.Id == _curEventId.Id);
                    if (newEventId != null)
                    {
                        newCrownDefault.Name = newEventId.DefaultTask.Name;
                        newCrownDefault.TaskClass = newEventId.DefaultTask.TaskClass;
                        taskName = newEventId.DefaultTask.Name;
                    }
                }

                // Adds the option only when the device-level default has a non-blank name;
                // otherwise HandlerOptions may stay empty and setup fails below.
                if (!string.IsNullOrWhiteSpace(taskName))
                {
                    HandlerOption newOption = new HandlerOption(newCrownDefault, _parentView.CoreWindow.Actual.PluginManifestScanner, _profileGuid);
                    HandlerOptions.Add(newOption);
                    if (newCrownDefault.Name == taskName)
                    {
                        newDefault = newOption;
                    }

                    usedOptions.Add(newCrownDefault.Name);
                    usedOptionsExt.Add(newCrownDefault.Name);
                }

                // This path shows the tooltip panel, hides the less/more toggle and keeps the list
                // collapsed with no scrollbar.
                TooltipStackPanel.Visibility = Visibility.Visible;
                LessMoreButton.IsEnabled = true;
                LessMoreButton.IsChecked = true;
                LessMoreButton.Visibility = Visibility.Collapsed;
                ScrollViewer.SetVerticalScrollBarVisibility(HandlerOptionsList, ScrollBarVisibility.Hidden);
            }

            // Counts only visible options; long-list options held in _extraOptions do not count.
            if (HandlerOptions.Count < 1)
            {
                return false;
            }

            // A preselected default that has a settings area starts marked as configured, so its
            // stored settings are treated as complete.
            if ((newDefault != null) && (newDefault.ConfigurableOption != 0))
            {
                newDefault.IsConfigurableOptionSet = true;
            }

            // Setting SelectedItem here triggers the SelectionChanged that _isInitializing
            // swallows. Without a default the first option is selected.
            HandlerOptionsList.SelectedItem = newDefault == null ? HandlerOptions[0] : newDefault;

            #region Enable Crown Actions Buttons
            // Refreshes the parent view's crown action button labels from the current feature
            // state.
            _parentView.Actual.SetCrownActionButtonsText(_curFeature);
            #endregion

            return true;
        }

        /// <summary>
        /// Looks up the display description for the task's TaskId among the core model's task
        /// descriptions; with no match returns "(Missing Description ...)" holding the task id in
        /// hex.
        /// </summary>
        private string GetTaskName(Task useTask)
        {
            foreach (Models.Common.Description.TaskDescription description in _parentView.CoreWindow.CoreModel.Descriptions.TaskDescriptions)
            {
                if (description.TaskId == useTask.TaskId)
                {
                    return description.Description;
                }
            }
            return string.Format("(Missing Description {0})", useTask.TaskIdAsHexString);
        }

        /// <summary>
        /// Shows the settings area for the selected option and commits it. With initialPositioning
        /// true (from Loaded), areas appear at once, the list takes the area's measured height and
        /// nothing is written. With false (user selection), areas fade in, the task is committed
        /// through SetControlTask or a helper, and the list height is animated.
        /// </summary>
        private void UpdateConfigurableAreas(bool initialPositioning)
        {
            HandlerOption selectedHandler = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedHandler == null)
            {
                return;
            }

            // Defaults for an option without settings: the plain 390 width and the thin
            // storyboard; cases with an area overwrite both.
            _targetWidth = 390;
            string wideStoryboard = initialPositioning ? "ImmediateToThinStoryboard" : "TransitionToThinStoryboard";

            // Every area fades out first, so only the area chosen below is left showing.
            LeftRightKeystrokeArea.FadeOut();
            KeystrokeArea.FadeOut();
            FolderLaunchArea.FadeOut();
            FileLaunchArea.FadeOut();
            WebLaunchArea.FadeOut();
            AdvancedClickArea.FadeOut();
            ModifierKeysArea.FadeOut();
            CustomActionSelectionArea.FadeOut();

            // Reset here because only one branch of the FileLaunch case sets it again.
            _isProgramLaunch = false;

            switch (selectedHandler.ConfigurableOption)
            {
                // Left/right keystroke pair: both boxes and the ratchet toggle are filled from the
                // stored parameters, and the option counts as configured only when both keystrokes
                // are non-blank.
                case ConfigurableOptions.LeftRightKeystroke:
                {
                    _targetWidth = 550;

                    // Converters render stored parameters as keystroke text, with an empty string
                    // as the blank value.
                    TaskParamKeystrokeToStringConverter keystrokeConverter = new TaskParamKeystrokeToStringConverter();

                    LeftKeystrokeTextbox.TextBoxText =
                        (string)keystrokeConverter.Convert(
                            selectedHandler.AssociatedTask.TaskParameters,
                            typeof(string),
                            string.Empty,
                            null);

                    RightTaskParamKeystrokeToStringConverter keystrokeRightConverter = new RightTaskParamKeystrokeToStringConverter();

                    RightKeystrokeTextbox.TextBoxText =
                        (string)keystrokeRightConverter.Convert(
                            selectedHandler.AssociatedTask.TaskParameters,
                            typeof(string),
                            string.Empty,
                            null);

                    RatchetToggleButton.IsChecked = selectedHandler.AssociatedTask.TaskParameters.Rachet;

                    // Whitespace-only text counts as unset: both boxes must hold a keystroke for
                    // the option to be configured.
                    if (!string.IsNullOrWhiteSpace(LeftKeystrokeTextbox.TextBoxText) && !string.IsNullOrWhiteSpace(RightKeystrokeTextbox.TextBoxText))
                    {
                        selectedHandler.IsConfigurableOptionSet = true;
                    }
                    else
                    {
                        selectedHandler.IsConfigurableOptionSet = false;
                    }

                    wideStoryboard = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning)
                    {
                        LeftRightKeystrokeArea.Show();
                    }
                    else
                    {
                        LeftRightKeystrokeArea.FadeIn();
                    }

                    // Only on initial placement with the list collapsed does the list take the
                    // area's measured height; later heights come from CalculateHeight.
                    if (initialPositioning && LessMoreButton.IsChecked.HasValue && LessMoreButton.IsChecked.Value)
                    {
                        HandlerOptionsList.Height = _customkeyHeight;
                    }

                    // On a user selection a fully configured pair is written to the model; a
                    // half-set pair is left alone until both keys are captured.
                    if (!initialPositioning && selectedHandler.IsConfigurableOptionSet)
                    {
                        SetControlTask(selectedHandler, selectedHandler.AssociatedTask);
                    }
                    break;
                }
                // Single keystroke: shows the capture area, then fills the box from the stored
                // keystroke and commits if it is non-blank.
                case ConfigurableOptions.KeySelect:
                {
                    _targetWidth = 550;

                    wideStoryboard = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning)
                    {
                        KeystrokeArea.Show();
                    }
                    else
                    {
                        KeystrokeArea.FadeIn();
                    }

                    if (initialPositioning && LessMoreButton.IsChecked.HasValue && LessMoreButton.IsChecked.Value)
                    {
                        HandlerOptionsList.Height = _keyHeight;
                    }

                    if (!initialPositioning && selectedHandler.IsConfigurableOptionSet)
                    {
                        SetControlTask(selectedHandler, selectedHandler.AssociatedTask);
                    }

                    TaskParamKeystrokeToStringConverter keystrokeConverter = new TaskParamKeystrokeToStringConverter();

                    KeystrokeTextbox.TextBoxText =
                        (string)keystrokeConverter.Convert(
                            selectedHandler.AssociatedTask.TaskParameters,
                            typeof(string),
                            string.Empty,
                            null);

                    // On a user selection any stored keystroke text marks the option configured
                    // and commits it again.
                    if (!initialPositioning && !string.IsNullOrWhiteSpace(KeystrokeTextbox.TextBoxText))
                    {
                        selectedHandler.IsConfigurableOptionSet = true;

                        SetControlTask(selectedHandler, selectedHandler.AssociatedTask);
                    }
                    break;
                }
                // Folder launch: the stored target goes to the folder box, and a non-blank target
                // marks the option configured and commits it.
                case ConfigurableOptions.FolderLaunch:
                {
                    _targetWidth = 550;

                    wideStoryboard = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning)
                    {
                        FolderLaunchArea.Show();
                    }
                    else
                    {
                        FolderLaunchArea.FadeIn();
                    }

                    if (initialPositioning && LessMoreButton.IsChecked.HasValue && LessMoreButton.IsChecked.Value)
                    {
                        HandlerOptionsList.Height = _folderHeight;
                    }

                    // An option already marked configured rewrites its stored target first through
                    // UpdateFileLauncherTask, which ignores blank values.
                    if (!initialPositioning && selectedHandler.IsConfigurableOptionSet)
                    {
                        UpdateFileLauncherTask(selectedHandler.AssociatedTask.TaskParameters.Executable);
                    }

                    FolderNameTextbox.TextBoxText = selectedHandler.AssociatedTask.TaskParameters.Executable;

                    if (!initialPositioning && !string.IsNullOrWhiteSpace(FolderNameTextbox.TextBoxText))
                    {
                        selectedHandler.IsConfigurableOptionSet = true;

                        SetControlTask(selectedHandler, selectedHandler.AssociatedTask);
                    }
                    break;
                }
                // File launch picks its area from the stored flags: OpenFile true shows the file
                // area, otherwise OpenFolder true shows the folder area, otherwise the file area
                // is shown as a program launch.
                case ConfigurableOptions.FileLaunch:
                {
                    _targetWidth = 550;

                    wideStoryboard = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    // OpenFile is nullable; only an explicit true selects this branch.
                    if (selectedHandler.AssociatedTask.TaskParameters.OpenFile.HasValue &&
                        selectedHandler.AssociatedTask.TaskParameters.OpenFile.Value)
                    {
                        if (initialPositioning)
                        {
                            FileLaunchArea.Show();
                        }
                        else
                        {
                            FileLaunchArea.FadeIn();
                        }

                        if (initialPositioning && LessMoreButton.IsChecked.HasValue && LessMoreButton.IsChecked.Value)
                        {
                            HandlerOptionsList.Height = _fileHeight;
                        }

                        if (!initialPositioning && selectedHandler.IsConfigurableOptionSet)
                        {
                            UpdateFileLauncherTask(selectedHandler.AssociatedTask.TaskParameters.Executable);
                        }

                        FileNameTextbox.TextBoxText = selectedHandler.AssociatedTask.TaskParameters.Executable;

                        if (!initialPositioning && !string.IsNullOrWhiteSpace(FileNameTextbox.TextBoxText))
                        {
                            selectedHandler.IsConfigurableOptionSet = true;

                            SetControlTask(selectedHandler, selectedHandler.AssociatedTask);
                        }
                    }
                    else if (selectedHandler.AssociatedTask.TaskParameters.OpenFolder.HasValue &&
                        selectedHandler.AssociatedTask.TaskParameters.OpenFolder.Value)
                    {
                        // Folder branch of a file-launch task; it fills the folder box instead of
                        // the file box.
                        if (initialPositioning)
                        {
                            FolderLaunchArea.Show();
                        }
                        else
                        {
                            FolderLaunchArea.FadeIn();
                        }

                        if (initialPositioning && LessMoreButton.IsChecked.HasValue && LessMoreButton.IsChecked.Value)
                        {
                            HandlerOptionsList.Height = _folderHeight;
                        }

                        if (!initialPositioning && selectedHandler.IsConfigurableOptionSet)
                        {
                            UpdateFileLauncherTask(selectedHandler.AssociatedTask.TaskParameters.Executable);
                        }

                        FolderNameTextbox.TextBoxText = selectedHandler.AssociatedTask.TaskParameters.Executable;

                        if (!initialPositioning && !string.IsNullOrWhiteSpace(FolderNameTextbox.TextBoxText))
                        {
                            selectedHandler.IsConfigurableOptionSet = true;

                            SetControlTask(selectedHandler, selectedHandler.AssociatedTask);
                        }
                    }
                    else
                    {
                        // Neither flag set: a program launch.
                        if (initialPositioning)
                        {
                            FileLaunchArea.Show();
                        }
                        else
                        {
                            FileLaunchArea.FadeIn();
                        }

                        if (initialPositioning && LessMoreButton.IsChecked.HasValue && LessMoreButton.IsChecked.Value)
                        {
                            HandlerOptionsList.Height = _fileHeight;
                        }

                        if (!initialPositioning && selectedHandler.IsConfigurableOptionSet)
                        {
                            UpdateFileLauncherTask(selectedHandler.AssociatedTask.TaskParameters.Executable);
                        }

                        FileNameTextbox.TextBoxText = selectedHandler.AssociatedTask.TaskParameters.Executable;

                        // Makes FileLaunchDialogButton_Click filter for executables.
                        _isProgramLaunch = true;

                        if (!initialPositioning && !string.IsNullOrWhiteSpace(FileNameTextbox.TextBoxText))
                        {
                            selectedHandler.IsConfigurableOptionSet = true;

                            SetControlTask(selectedHandler, selectedHandler.AssociatedTask);
                        }
                    }
                    break;
                }
                // Web launch: only an option already marked configured commits its stored address
                // here; later edits commit through the timer, lost focus or Save.
                case ConfigurableOptions.WebLaunch:
                {
                    _targetWidth = 550;

                    wideStoryboard = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning)
                    {
                        WebLaunchArea.Show();
                    }
                    else
                    {
                        WebLaunchArea.FadeIn();
                    }

                    if (initialPositioning && LessMoreButton.IsChecked.HasValue && LessMoreButton.IsChecked.Value)
                    {
                        HandlerOptionsList.Height = _webHeight;
                    }

                    if (!initialPositioning && selectedHandler.IsConfigurableOptionSet)
                    {
                        UpdateFileLauncherTask(selectedHandler.AssociatedTask.TaskParameters.WebUrl);
                    }

                    WebAddressTextbox.TextBoxText = selectedHandler.AssociatedTask.TaskParameters.WebUrl;
                    break;
                }
                // Advanced click: a set of radio buttons, one per key, plus four modifier
                // checkboxes, all loaded from the stored parameters.
                case ConfigurableOptions.AdvancedClick:
                {
                    _targetWidth = 550;

                    wideStoryboard = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning)
                    {
                        AdvancedClickArea.Show();
                    }
                    else
                    {
                        AdvancedClickArea.FadeIn();
                    }

                    if (initialPositioning && LessMoreButton.IsChecked.HasValue && LessMoreButton.IsChecked.Value)
                    {
                        HandlerOptionsList.Height = _advClickHeight;
                    }

                    // On a user selection the task is first rebuilt from the controls' current
                    // state; the controls are then loaded from the stored parameters below.
                    if (!initialPositioning)
                    {
                        UpdateModifierTask(selectedHandler);
                    }

                    // A VirtualKey of 0 or less leaves the radio buttons as they are.
                    if (selectedHandler.AssociatedTask.TaskParameters.VirtualKey > 0)
                    {
                        foreach (FrameworkElement childElement in AdvClkPanel.Children)
                        {
                            RadioButton btn = childElement as RadioButton;
                            if (btn == null)
                            {
                                continue;
                            }

                            int compareKey;
                            // Each radio's Tag holds a key number as text; non-numeric tags are
                            // skipped.
                            if (Int32.TryParse(childElement.Tag.ToString(), out compareKey) &&
                                selectedHandler.AssociatedTask.TaskParameters.VirtualKey == compareKey)
                            {
                                // Flags the Changed event this check raises so AdvClkRadio_Changed
                                // ignores it.
                                btn.IsChecked = _isAdvClkComboResetting = true;
                                break;
                            }
                        }
                    }
                    // Counts each checkbox whose value is about to change, so
                    // ModKeyCheckbox_Changed ignores exactly those changes and does not write a
                    // task mid-load.
                    if (AdvClkAltCheckbox.IsChecked != selectedHandler.AssociatedTask.TaskParameters.AltKey)
                    {
                        _modKeyResetCount++;
                    }
                    if (AdvClkCtlCheckbox.IsChecked != selectedHandler.AssociatedTask.TaskParameters.CtrlKey)
                    {
                        _modKeyResetCount++;
                    }
                    if (AdvClkShfCheckbox.IsChecked != selectedHandler.AssociatedTask.TaskParameters.ShiftKey)
                    {
                        _modKeyResetCount++;
                    }
                    if (AdvClkWinCheckbox.IsChecked != selectedHandler.AssociatedTask.TaskParameters.WinKey)
                    {
                        _modKeyResetCount++;
                    }

                    // Loaded only after counting, since the count compares the old checkbox states
                    // with the stored ones.
                    AdvClkAltCheckbox.IsChecked = selectedHandler.AssociatedTask.TaskParameters.AltKey;
                    AdvClkCtlCheckbox.IsChecked = selectedHandler.AssociatedTask.TaskParameters.CtrlKey;
                    AdvClkShfCheckbox.IsChecked = selectedHandler.AssociatedTask.TaskParameters.ShiftKey;
                    AdvClkWinCheckbox.IsChecked = selectedHandler.AssociatedTask.TaskParameters.WinKey;
                    break;
                }
                // Modifier keys only: same counting and loading as the advanced click case, with
                // the ModKeys checkboxes and no key radio.
                case ConfigurableOptions.ModifierKeys:
                {
                    _targetWidth = 550;

                    wideStoryboard = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                    if (initialPositioning)
                    {
                        ModifierKeysArea.Show();
                    }
                    else
                    {
                        ModifierKeysArea.FadeIn();
                    }

                    if (initialPositioning && LessMoreButton.IsChecked.HasValue && LessMoreButton.IsChecked.Value)
                    {
                        HandlerOptionsList.Height = _modKeysHeight;
                    }

                    if (!initialPositioning)
                    {
                        UpdateModifierTask(selectedHandler);
                    }

                    if (ModKeysAltCheckbox.IsChecked != selectedHandler.AssociatedTask.TaskParameters.AltKey)
                    {
                        _modKeyResetCount++;
                    }
                    if (ModKeysCtlCheckbox.IsChecked != selectedHandler.AssociatedTask.TaskParameters.CtrlKey)
                    {
                        _modKeyResetCount++;
                    }
                    if (ModKeysShfCheckbox.IsChecked != selectedHandler.AssociatedTask.TaskParameters.ShiftKey)
                    {
                        _modKeyResetCount++;
                    }
                    if (ModKeysWinCheckbox.IsChecked != selectedHandler.AssociatedTask.TaskParameters.WinKey)
                    {
                        _modKeyResetCount++;
                    }

                    ModKeysAltCheckbox.IsChecked = selectedHandler.AssociatedTask.TaskParameters.AltKey;
                    ModKeysCtlCheckbox.IsChecked = selectedHandler.AssociatedTask.TaskParameters.CtrlKey;
                    ModKeysShfCheckbox.IsChecked = selectedHandler.AssociatedTask.TaskParameters.ShiftKey;
                    ModKeysWinCheckbox.IsChecked = selectedHandler.AssociatedTask.TaskParameters.WinKey;
                    break;
                }
                // Plugin custom actions: rebuilds a checkbox per option of each configurable tool
                // of this profile's plugin for this device. The area and the 350 width are used
                // only when such a tool exists.
                case ConfigurableOptions.CrownCustomActions:
                {
                    bool hasConfigurableTool = false;

                    // Without tool data for this profile and device the method logs and returns,
                    // skipping the storyboard, placement and height update below.
                    if (!PluginHelper.ContainsToolsData(_parentView.CoreWindow.Actual.PluginManifestScanner.PluginDictionary, _profileGuid, _parentView.DeviceId))
                    {
                        GarlanixTracer.TraceError(String.Format("Plugin tool data not found for plugin: {0} and device: {1}", _profileGuid, _parentView.DeviceId));
                        return;
                    }

                    List<PluginTool> tools =
                        _parentView.CoreWindow.Actual.PluginManifestScanner.PluginDictionary[_profileGuid].Devices[_parentView.DeviceId].Tools.PluginTools;
                    PluginOptionsContainer.Children.Clear();
                    // Non-configurable tools are skipped; the last configurable tool becomes
                    // _selectedPluginTool, and checkboxes from every configurable tool go into the
                    // same container.
                    foreach (PluginTool tool in tools)
                    {
                        if (!tool.IsConfigurable)
                        {
                            continue;
                        }

                        _selectedPluginTool = tool;

                        hasConfigurableTool = true;
                        foreach (PluginToolOption toolOption in tool.ToolOptions)
                        {
                            // Tag is the tool option this checkbox edits;
                            // UpdateCustomActionTask writes the checked state to it.
                            CheckBox cb = new CheckBox
                            {
                                Tag = toolOption,
                                IsChecked = toolOption.IsEnabled,
                                Margin = new Thickness(0, 7, 0, 7),
                                FontWeight = FontWeights.Light,
                                Height = 30,
                            };
                            // Both directions go to one handler, which writes every checkbox state
                            // back to the plugin manifest.
                            cb.Unchecked += CustomActionCheckbox_Changed;
                            cb.Checked += CustomActionCheckbox_Changed;

                            StackPanel sp = new StackPanel { Orientation = Orientation.Horizontal };

                            // Looks for the white variant of the option's image: "rotate.png"
                            // becomes "rotate_white.png". The image is added only if that path
                            // exists.
                            string picPath =
                                 PluginHelper.GetLowResolutionImagePath(
                                     DirectoryHelper.GetPluginDirectory(),
                                     _profileGuid,
                                     toolOption.ImageFilePath.Replace(".png", "_white.png"));

                            if (!string.IsNullOrWhiteSpace(picPath) && File.Exists(picPath))
                            {
                                Image image = new Image
                                {
                                    Height = 24,
                                    Margin = new Thickness(0, 0, 12, 0),
                                    Source =
                                        new BitmapImage(new Uri(picPath))
                                };

                                Uri uri = new Uri(picPath);
                                BitmapImage bitmap = new BitmapImage();

                                bitmap.BeginInit();
                                bitmap.UriSource = uri;
                                // OnLoad reads the whole image into memory when EndInit runs, so
                                // the file is not held open afterwards; this bitmap replaces the
                                // one set in the initializer.
                                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                                bitmap.EndInit();

                                image.Source = bitmap;

                                sp.Children.Add(image);
                            }

                            // Label text comes from the plugin's translations for the option name;
                            // style and brush are looked up as resources and may be null if
                            // missing.
                            TextBlock tb = new TextBlock
                            {
                                Text = _parentView.CoreWindow.Actual.PluginManifestScanner.GetPluginTranslationString(_profileGuid, toolOption.Name),
                                Style = TryFindResource("GalvavoLessHeavyTextBlockStyle") as Style,
                                Foreground = TryFindResource("GalvavoDefaultFontBrush") as Brush,
                                VerticalAlignment = VerticalAlignment.Bottom,
                            };

                            sp.Children.Add(tb);

                            cb.Content = sp;

                            PluginOptionsContainer.Children.Add(cb);
                        }
                    }

                    if (hasConfigurableTool)
                    {
                        _targetWidth = 350;

                        // A fixed height replaces the one measured on Loaded, since the checkbox
                        // count varies with the plugin.
                        _customAreaHeight = 420;

                        wideStoryboard = initialPositioning ? "ImmediateToWideStoryboard" : "TransitionToWideStoryboard";

                        if (initialPositioning)
                        {
                            CustomActionSelectionArea.Show();
                        }
                        else
                        {
                            CustomActionSelectionArea.FadeIn();
                        }

                        if (initialPositioning && LessMoreButton.IsChecked.HasValue && LessMoreButton.IsChecked.Value)
                        {
                            HandlerOptionsList.Height = _customAreaHeight;
                        }

                        // A user selection saves the checkbox states and sends them; initial
                        // placement only locks the last checked box.
                        if (!initialPositioning)
                        {
                            UpdateCustomActionTask(selectedHandler);
                        }
                        else
                        {
                            UpdateCustomActionTaskCheckboxes();
                        }
                    }

                    // Commits the selection even when no configurable tool was found.
                    if (!initialPositioning)
                    {
                        SetControlTask(selectedHandler, selectedHandler.AssociatedTask);
                    }
                    break;
                }
                // Options without settings are committed as they are on a user selection.
                case ConfigurableOptions.None:
                {
                    if (!initialPositioning)
                    {
                        SetControlTask(selectedHandler, selectedHandler.AssociatedTask);
                    }
                    break;
                }
            }

            // Storyboard names pair the wide or thin layout with immediate or animated change; a
            // missing resource is skipped.
            Storyboard storyboard = TryFindResource(wideStoryboard) as Storyboard;
            if (storyboard != null)
            {
                storyboard.Begin();
            }

            // Placement depends on the _targetWidth set above, so it must run after the switch.
            PositionElement(initialPositioning);
            if (!initialPositioning)
            {
                // Only user selections animate the height; initial sizing was set by the cases
                // above and by Loaded.
                CalculateHeight();
            }
        }

        /// <summary>
        /// Places the control relative to the source. Absolute strategies align to the top-left or
        /// top-right corner with the distance as margin. Otherwise it goes right of the source if
        /// 390 fits there, else left, else centered, with the top at the source's top plus the
        /// distance's top.
        /// </summary>
        private void PositionElement(bool initialPositioning)
        {
            // The source's own strategy wins; Unknown falls back to this control's value, whose
            // default is RightTopInner.
            PositioningStrategy strategy = CrownHandlerControl.GetPositionStrategy(_source);
            if (strategy == PositioningStrategy.Unknown)
            {
                strategy = (PositioningStrategy)GetValue(PositionStrategyProperty);
            }
            Thickness distance = CrownHandlerControl.GetPositionDistance(_source);

            // Absolute strategies ignore the source position and use the distance as the whole
            // margin.
            if (strategy == PositioningStrategy.AbsoluteTopLeft)
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                VerticalAlignment = System.Windows.VerticalAlignment.Top;
                Margin = distance;
            }
            else if (strategy == PositioningStrategy.AbsoluteTopRight)
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                VerticalAlignment = System.Windows.VerticalAlignment.Top;
                Margin = distance;
            }
            else
            {
                // Free width right of the source and left of it, each reduced by the horizontal
                // distance. Example with the default distance (20, -68), a 1200-wide parent and a
                // 200-wide source at margin (300, 200): right space 680, left space 280, top
                // margin 132.
                double rightSpace =
                    _parentView.Actual.ActualWidth -
                        _source.Margin.Left - _source.ActualWidth -
                        distance.Left;
                double leftSpace = _source.Margin.Left - distance.Left;
                double topMargin = _source.Margin.Top + distance.Top;

                // Example above: 390 fits in 680; a 550 target also fits, so the left margin is
                // 300 + 200 + 20 = 520. A target wider than the space is pinned to the parent's
                // right edge (parent width minus target width).
                if (_desiredWidth <= rightSpace)
                {
                    // There's space on the right, so show it there
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    _targetMargin = _targetWidth <= rightSpace ?
                        new Thickness(
                            _source.Margin.Left + _source.ActualWidth + distance.Left,
                            topMargin,
                            0,
                            0) :
                        new Thickness(
                            _parentView.Actual.ActualWidth - _targetWidth,
                            topMargin,
                            0,
                            0);
                    AnimateMargin(initialPositioning);
                }
                else if (_desiredWidth <= leftSpace)
                {
                    // There's space on the left, so show it there
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    _targetMargin = _targetWidth <= leftSpace ?
                        new Thickness(
                            leftSpace - _targetWidth,
                            topMargin,
                            0,
                            0) :
                        new Thickness(
                            0,
                            topMargin,
                            0,
                            0);
                    AnimateMargin(initialPositioning);
                }
                else
                {
                    // There's space neither right nor left, so dead center it
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    // Example: a 700-wide parent with the source at left 300 leaves 180 and 280,
                    // both under 390, so the control is centered and set without animation.
                    Margin =
                        new Thickness(
                            0,
                            topMargin,
                            0,
                            0);
                }
            }

            // First placement makes the control visible after the constructor hid it.
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Works out the list's target height and starts the height animation. Collapsed: the
        /// larger of the showing area's measured height and the list's natural height plus 1.
        /// Expanded: the list's MaxHeight.
        /// </summary>
        private void CalculateHeight()
        {
            // Freezes a running animation at its current value, removes it and clears the animated
            // value, so the new animation starts from where the old one stopped.
            if (_isHeightAnimating)
            {
                double height = HandlerOptionsList.Height;
                _heightStoryboard.Stop();
                _heightStoryboard.Completed -= HeightStoryboard_Completed;
                _heightStoryboard.Remove();
                _heightStoryboard = null;
                HandlerOptionsList.Height = height;
                HandlerOptionsList.BeginAnimation(HeightProperty, null);
            }

            // Collapsed list, so its height follows its content and the showing area.
            if (LessMoreButton.IsChecked.HasValue && LessMoreButton.IsChecked.Value)
            {
                // Prelayout measure
                double oldHeight = HandlerOptionsList.Height;
                // NaN lets the list size to its content, so after UpdateLayout DesiredSize is its
                // natural height.
                HandlerOptionsList.Height = double.NaN;
                UpdateLayout();
                // The first showing area in this order supplies the height; none showing gives 0.
                double miscHeight =
                    (KeystrokeArea.IsShowing) ? _keyHeight :
                    (LeftRightKeystrokeArea.IsShowing) ? _customkeyHeight :
                    (FolderLaunchArea.IsShowing) ? _folderHeight :
                    (FileLaunchArea.IsShowing) ? _fileHeight :
                    (WebLaunchArea.IsShowing) ? _webHeight :
                    (AdvancedClickArea.IsShowing) ? _advClickHeight :
                    (ModifierKeysArea.IsShowing) ? _modKeysHeight :
                    (CustomActionSelectionArea.IsShowing) ? _customAreaHeight : 0;
                // Example: area 300, list 250 gives 300; area 300, list 400 gives 401.
                _targetHeight = (miscHeight > HandlerOptionsList.DesiredSize.Height) ? miscHeight :
                    HandlerOptionsList.DesiredSize.Height + 1;
                // The old height is put back so the animation starts from the current size.
                HandlerOptionsList.Height = oldHeight;
            }
            else
            {
                // Postlayout measure
                _targetHeight = HandlerOptionsList.MaxHeight;
            }

            // Runs in both cases after _targetHeight is set.
            AnimateHeight();
        }

        /// <summary>
        /// Animates the list height to _targetHeight over 350 ms with a cubic ease in and out;
        /// completion writes the final height as a local value.
        /// </summary>
        private void AnimateHeight()
        {
            _isHeightAnimating = true;

            _heightStoryboard = new Storyboard();
            DoubleAnimation heightAnimation =
                new DoubleAnimation(_targetHeight, TimeSpan.FromMilliseconds(350));
            Storyboard.SetTarget(heightAnimation, HandlerOptionsList);
            Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(HeightProperty));
            CubicEase ease = new CubicEase { EasingMode = EasingMode.EaseInOut };
            heightAnimation.EasingFunction = ease;
            _heightStoryboard.Completed += HeightStoryboard_Completed;
            _heightStoryboard.Children.Add(heightAnimation);
            _heightStoryboard.Begin();
        }

        /// <summary>
        /// Initial placement jumps to _targetMargin; later placements animate to it over 250 ms,
        /// freezing any running margin animation first.
        /// </summary>
        private void AnimateMargin(bool initialPositioning)
        {
            if (initialPositioning)
            {
                Margin = _targetMargin;
                return;
            }

            if (_isMarginAnimating)
            {
                Thickness currentMargin = Margin;
                _marginStoryboard.Stop();
                _marginStoryboard.Remove();
                _marginStoryboard = null;
                Margin = currentMargin;
            }

            _isMarginAnimating = true;

            // Built fresh each time so its Completed subscription belongs to this run alone.
            _marginStoryboard = new Storyboard();
            ThicknessAnimation marginAnimation =
                new ThicknessAnimation(_targetMargin, TimeSpan.FromMilliseconds(250));
            Storyboard.SetTarget(marginAnimation, this);
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(MarginProperty));
            _marginStoryboard.Children.Add(marginAnimation);
            _marginStoryboard.Completed += _marginStoryboard_Completed;
            _marginStoryboard.Begin();
        }

        /// <summary>
        /// Drops the finished storyboard and writes the final margin as a plain local value so
        /// later placements start from it.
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
        /// Commits a typed or chosen launch target to the selected option. Blank targets and calls
        /// with no selection or no event do nothing. The task class decides which fields get the
        /// target, and the left/right keystroke class only refreshes its ratchet setting.
        /// </summary>
        private void UpdateFileLauncherTask(string strLaunchTarget)
        {
            if (string.IsNullOrWhiteSpace(strLaunchTarget))
            {
                return;
            }

            HandlerOption selectedHandler = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedHandler == null || _curEventId == null)
            {
                return;
            }

            TaskParams newParams = new TaskParams();

            // Class names are compared exactly and case-sensitively.
            if (selectedHandler.AssociatedTask.TaskClass.Equals("openwebpage"))
            {
                newParams.WebUrl = strLaunchTarget;
            }
            else if (selectedHandler.AssociatedTask.TaskClass.Equals("folderlauncher") ||
                (selectedHandler.AssociatedTask.TaskClass.Equals("filelauncher")
                    && selectedHandler.AssociatedTask.TaskParameters.OpenFolder.HasValue
                    && selectedHandler.AssociatedTask.TaskParameters.OpenFolder.Value))
            {
                // Folder targets fill both FolderName and Executable; a file launcher counts as a
                // folder target only when OpenFolder is true.
                newParams.FolderName = newParams.Executable = strLaunchTarget;
            }
            else if (selectedHandler.AssociatedTask.TaskClass.Equals("crowncustomkeyleftright"))
            {
                UpdateCustomKeystrokeTask(selectedHandler);
                return;
            }
            else
            {
                // Any other class, including a file launcher, stores the target as the executable.
                newParams.Executable = strLaunchTarget;
            }

            // The launch flags and lookup path are carried over from the stored task so editing
            // the target keeps them.
            newParams.Configure = selectedHandler.AssociatedTask.TaskParameters.Configure;
            newParams.LookUpPath = selectedHandler.AssociatedTask.TaskParameters.LookUpPath;
            newParams.OpenFile = selectedHandler.AssociatedTask.TaskParameters.OpenFile;
            newParams.OpenFolder = selectedHandler.AssociatedTask.TaskParameters.OpenFolder;

            // A new Task with the old identity fields and the new parameters; SetControlTask then
            // makes it the event's default.
            Task newTask = new Task
            {
                Name = selectedHandler.AssociatedTask.Name,
                TaskId = selectedHandler.AssociatedTask.TaskId,
                TaskClass = selectedHandler.AssociatedTask.TaskClass,
                TaskHandler = selectedHandler.AssociatedTask.TaskHandler,
                TaskParameters = newParams,
            };
            SetControlTask(selectedHandler, newTask);
        }

        /// <summary>
        /// Builds and commits a task from the current checkbox and radio states, for the "modkeys"
        /// and "advancekey" classes only; any other class returns without writing.
        /// </summary>
        private void UpdateModifierTask(HandlerOption opt)
        {
            if (opt == null || _parentView == null)
            {
                return;
            }

            TaskParams newParams = new TaskParams();
            newParams.Configure = opt.AssociatedTask.TaskParameters.Configure;

            if (opt.AssociatedTask.TaskClass.Equals("modkeys"))
            {
                newParams.AltKey = ModKeysAltCheckbox.IsChecked;
                newParams.CtrlKey = ModKeysCtlCheckbox.IsChecked;
                newParams.ShiftKey = ModKeysShfCheckbox.IsChecked;
                newParams.WinKey = ModKeysWinCheckbox.IsChecked;
            }
            else if (opt.AssociatedTask.TaskClass.Equals("advancekey"))
            {
                // A key of 1 is stored when no radio is checked. A checked radio whose Tag is not
                // a number gives 0, because TryParse sets its output to 0 on failure.
                int vKey = 1;
                foreach (FrameworkElement childElement in AdvClkPanel.Children)
                {
                    RadioButton btn = childElement as RadioButton;
                    if (btn == null)
                    {
                        continue;
                    }

                    if (btn.IsChecked.HasValue && btn.IsChecked.Value)
                    {
                        Int32.TryParse(childElement.Tag.ToString(), out vKey);
                        break;
                    }
                }
                newParams.VirtualKey = vKey;
                newParams.AltKey = AdvClkAltCheckbox.IsChecked;
                newParams.CtrlKey = AdvClkCtlCheckbox.IsChecked;
                newParams.ShiftKey = AdvClkShfCheckbox.IsChecked;
                newParams.WinKey = AdvClkWinCheckbox.IsChecked;
            }
            else
            {
                return;
            }

            Task newTask = new Task
            {
                Name = opt.AssociatedTask.Name,
                TaskId = opt.AssociatedTask.TaskId,
                TaskClass = opt.AssociatedTask.TaskClass,
                TaskHandler = opt.AssociatedTask.TaskHandler,
                TaskParameters = newParams,
            };

            SetControlTask(opt, newTask);
        }

        /// <summary>
        /// When exactly one plugin option checkbox is checked it is disabled, so the last checked
        /// option cannot be cleared; any other count enables all checkboxes again.
        /// </summary>
        private void UpdateCustomActionTaskCheckboxes()
        {
            int checkedCount = 0;

            foreach (object child in PluginOptionsContainer.Children)
            {
                CheckBox cb = child as CheckBox;
                if (cb != null)
                {
                    if (cb.IsChecked.HasValue)
                    {
                        if (cb.IsChecked.Value)
                        {
                            ++checkedCount;
                        }
                    }
                }
            }

            // Example: three options with only the second checked disables the second; checking
            // another makes the count 2 and enables all.
            if (checkedCount == 1)
            {
                foreach (var child in PluginOptionsContainer.Children)
                {
                    CheckBox cb = child as CheckBox;
                    if (cb != null)
                    {
                        if (cb.IsChecked.HasValue)
                        {
                            if (cb.IsChecked.Value)
                            {
                                cb.IsEnabled = false;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var child in PluginOptionsContainer.Children)
                {
                    CheckBox cb = child as CheckBox;
                    if (cb != null)
                    {
                        cb.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the plugin option checkboxes into the plugin manifest and sends the change. It
        /// locks or unlocks checkboxes first, then returns after logging if this profile and device
        /// have no tool data.
        /// </summary>
        private void UpdateCustomActionTask(HandlerOption opt)
        {
            if (opt == null || _parentView == null)
            {
                return;
            }

            UpdateCustomActionTaskCheckboxes();

            if (!PluginHelper.ContainsToolsData(
                _parentView.CoreWindow.Actual.PluginManifestScanner.PluginDictionary, _profileGuid, _parentView.DeviceId))
            {
                GarlanixTracer.TraceError(String.Format("Plugin tool data not found for plugin: {0} and device: {1}", _profileGuid, _parentView.DeviceId));
                return;
            }

            PluginToolsManifest manifest =
            _parentView.CoreWindow.Actual.PluginManifestScanner.PluginDictionary[_profileGuid].Devices[_parentView.DeviceId].Tools;

            // Each checkbox Tag is the tool option it edits, an option of the manifest's own tool,
            // so the manifest saved below holds the new states and the change is sent.
            foreach (var child in PluginOptionsContainer.Children)
            {
                if (!(child is CheckBox))
                {
                    continue;
                }

                CheckBox cb = (CheckBox)child;

                PluginToolOption toolOption = cb.Tag as PluginToolOption;
                if (toolOption != null)
                {
                    toolOption.IsEnabled = cb.IsChecked.HasValue && cb.IsChecked.Value;
                }
            }

            // The manifest tool with the same name as _selectedPluginTool receives its option
            // list; tools are matched by name.
            foreach (PluginTool tool in manifest.PluginTools)
            {
                if (tool.Name == _selectedPluginTool.Name)
                {
                    tool.ToolOptions = _selectedPluginTool.ToolOptions;
                }
            }

            // Stores the updated manifest in user settings before the change message is sent.
            _parentView.CoreWindow.Actual.PluginManifestScanner.SavePluginManifestToUserSettings(manifest, 0x6B350u);

            // Send the change
            PostToMgr.SendPluginToolOptionsChange(_parentView.DeviceId, _profileGuid);
        }

        /// <summary>
        /// Single commit point for task changes: sets the option's task and configured flag, makes
        /// the task the event's default, refreshes the parent's crown buttons, serializes the model
        /// under the profile key and posts the change for _featureId. Null option, task or parent
        /// view does nothing.
        /// </summary>
        private void SetControlTask(HandlerOption opt, Task newTask)
        {
            if (opt == null || newTask == null || _parentView == null)
            {
                return;
            }

            opt.AssociatedTask = newTask;
            opt.IsConfigurableOptionSet = true;

            // The event's default is what gets serialized, so without this line the new choice
            // would not be saved.
            _curEventId.DefaultTask = newTask;

            #region Enable Crown Actions Buttons
            _parentView.Actual.SetCrownActionButtonsText(_curFeature);
            #endregion

            DeviceFactory.SerializeDevice(_model, _profileGuid);
            PostToMgr.SendFeatureSettingsChange(_parentView.DeviceId, _featureId, (ushort)(0), _profileGuid);
        }

        /// <summary>
        /// Moves logical focus in the window's focus scope to the window itself, so the box being
        /// edited loses focus and its lost-focus handling runs.
        /// </summary>
        private void BlurElement()
        {
            DependencyObject scope = FocusManager.GetFocusScope(_parentView.CoreWindow.Actual);
            IInputElement element = _parentView.CoreWindow.Actual as IInputElement;
            FocusManager.SetFocusedElement(scope, element);
        }

        //==========================================================================
        // INotifyPropertyChanged Implementation
        //==========================================================================

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when anyone is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        //==========================================================================
        // Public Methods
        //==========================================================================

        public GalvavoTextBox GetActiveTextBox()
        {
            // Folder, file and web areas supply their text box; keystroke areas return null
            // because keystrokes are committed by their key handlers, not from text.
            if (KeystrokeArea.Visibility == Visibility.Visible)
            {
                return null;
            }
            else if (LeftRightKeystrokeArea.Visibility == Visibility.Visible)
            {
                return null;
            }
            else if (FolderLaunchArea.Visibility == Visibility.Visible)
            {
                return FolderNameTextbox;
            }
            else if (FileLaunchArea.Visibility == Visibility.Visible)
            {
                return FileNameTextbox;
            }
            else if (WebLaunchArea.Visibility == Visibility.Visible)
            {
                return WebAddressTextbox;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Commits the text of the visible folder, file or web box, if any.
        /// </summary>
        public void Save()
        {
            Save(null);
        }

        /// <summary>
        /// Uses the given box, or the visible one when null; with neither, nothing is committed.
        /// </summary>
        internal void Save(GalvavoTextBox tb)
        {
            if (tb == null)
            {
                tb = GetActiveTextBox();
            }

            if (tb == null)
            {
                return;
            }

            UpdateFileLauncherTask(tb.TextBoxText);
        }

        /// <summary>
        /// Drops references to the parent view and source and empties both option collections, so
        /// the list binding shows nothing. Runs once; later calls return at the guard.
        /// </summary>
        public void CleanUp()
        {
            if (_isCleaningUp)
            {
                return;
            }

            _isCleaningUp = true;

            _parentView = null;
            _source = null;

            _extraOptions.Clear();

            HandlerOptions.Clear();

            DataContext = null;
        }

        /// <summary>
        /// Closes the pop-up: stops key capture and polling, starts the fade-out and reports plugin
        /// options to analytics. Cleanup happens in FadeOutStoryboard_Completed, which needs
        /// _parentView, so CleanUp must not run before it.
        /// </summary>
        public void Kill()
        {
            _isBeingKilled = true;

            // Detaches the window type-ahead handler and every capture handler so no key event
            // reaches the control while it closes.
            _parentView.CoreWindow.Actual.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));

            KeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));

            RightKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyDown));
            RightKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyUp));

            LeftKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyDown));
            LeftKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyUp));

            (System.Windows.Application.Current as App).KeyHookDisable();

            // Stops polling so no late tick commits text from a closing control.
            if (null != _configurableTimer)
            {
                _configurableTimer.Stop();
                _configurableTimer.Tick -= _configurableTimer_Tick;
                _configurableTimer = null;
            }

            // Task select area visibility animation

            Storyboard fadeOutStoryboard = TryFindResource("FadeOutStoryboard") as Storyboard;
            if (fadeOutStoryboard != null)
            {
                fadeOutStoryboard.Begin();
            }
            else
            {
                // Without the fade storyboard the control is hidden at once and the completion
                // handler is called directly, so cleanup still happens.
                Opacity = 0;
                FadeOutStoryboard_Completed(null, null);
            }

            // Analytics
            try
            {
                // Any failure in the analytics block, including a missing selection or tool, is
                // logged and does not stop Kill.
                HandlerOption handlerOption = HandlerOptionsList.SelectedItem as HandlerOption;

                // If a plugin selection was made, report the plugin tool options
                if (handlerOption.ConfigurableOption == FenleRix.Util.ConfigurableOptions.CrownCustomActions)
                {
                    string appName = String.Empty;
                    // The app name is the lower-cased executable of the app entry whose Id equals
                    // the profile key; device-level settings leave it empty.
                    if (_parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid) != null)
                        appName = _parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid).Executable.ToLower();

                    EvextraToolOptionClass sendObject = new EvextraToolOptionClass();

                    sendObject.Ext_id = _parentView.ExtendedId;

                    // One entry per option of _selectedPluginTool with its name and enabled state;
                    // the object is sent as JSON.
                    EvextraToolOption[] ett = new EvextraToolOption[_selectedPluginTool.ToolOptions.Count()];

                    int i = 0;

                    foreach (var option in _selectedPluginTool.ToolOptions)
                    {
                        ett[i] = new EvextraToolOption();
                        ett[i].Name = option.Name;
                        ett[i].Enabled = option.IsEnabled;

                        ++i;
                    }

                    sendObject.EvextraToolOptions = ett;

                    HandlerOption selectedHandler = HandlerOptionsList.SelectedItem as HandlerOption;

                    if (sendObject != null)
                    {
                        string appOptions = EvextraToolOptionClass.ToJson(sendObject);
                        UIToAnalytics.AddEvent(
                            "crown_lightroom_contextual",
                            _parentView.DeviceId.ToString("x"),
                            _source.Tag.ToString(),
                            string.Empty,
                            selectedHandler.AssociatedTask.TaskIdAsHexString,
                            appName,
                            appOptions);
                    }
                }
            }
            catch (Exception e)
            {
                GarlanixTracer.TraceError(String.Format("[Analytics] Error in adding event for SETTING_CROWN_LIGHTROOM_CONTEXTUAL. Error:{0}", e));
            }
        }

        /// <summary>
        /// Acts only after Kill: tells the parent view the task selection closed, then cleans up.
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

        /// <summary>
        /// Runs after the toggle changes. Checked now means collapse: IsExtra options move from
        /// HandlerOptions to _extraOptions. Unchecked means expand: the held options go back to the
        /// end of the list in held order. Either way the height is recomputed.
        /// </summary>
        private void HandlerOptionsExpanderClick(object sender, RoutedEventArgs e)
        {
            if (LessMoreButton.IsChecked.HasValue && LessMoreButton.IsChecked.Value)
            {
                // Shrink the list

                foreach (HandlerOption handler in HandlerOptions)
                {
                    if (handler.IsExtra)
                    {
                        _extraOptions.Add(handler);
                    }
                }

                // Removal runs in a second loop because HandlerOptions cannot change while it is
                // being enumerated.
                foreach (HandlerOption toRemove in _extraOptions)
                {
                    HandlerOptions.Remove(toRemove);
                }

                ScrollViewer.SetVerticalScrollBarVisibility(HandlerOptionsList, ScrollBarVisibility.Hidden);
            }
            else
            {
                // Expand the list

                foreach (HandlerOption toAdd in _extraOptions)
                {
                    HandlerOptions.Add(toAdd);
                }

                _extraOptions.Clear();

                ScrollViewer.SetVerticalScrollBarVisibility(HandlerOptionsList, ScrollBarVisibility.Auto);
            }

            CalculateHeight();
        }

        /// <summary>
        /// Drops the finished storyboard and writes the final height as a plain local value so
        /// later measures and animations start from it.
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
        /// Handles a user selection: ends any keystroke capture, re-attaches type-ahead unless
        /// closing, shows and commits the new option, then serializes and reports to analytics. The
        /// first event after construction is the setup preselection and is ignored.
        /// </summary>
        private void HandlerOptionsList_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            if (_isInitializing)
            {
                _isInitializing = false;
                return;
            }

            // A keystroke capture still waiting on the single box is cancelled when the selection
            // changes.
            KeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));

            (Application.Current as App).KeyHookDisable();

            if (!_isBeingKilled)
            {
                _parentView.CoreWindow.Actual.RemoveHandler(
                    UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
                _parentView.CoreWindow.Actual.AddHandler(
                    UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            }

            HandlerOption selectedHandler = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedHandler == null)
            {
                return;
            }

            UpdateConfigurableAreas(false);

            // Selecting a long-list option disables the toggle, so the list cannot collapse and
            // hide the selected entry.
            LessMoreButton.IsEnabled = !selectedHandler.IsExtra;

            // Saved here as well as in SetControlTask, since some options are shown without being
            // committed.
            DeviceFactory.SerializeDevice(_model, _profileGuid);

            // Analytics
            try
            {
                String appName = String.Empty;

                // Lookup failures and analytics errors are caught below and only logged.
                if (_parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid) != null)
                    appName = _parentView.CoreWindow.CoreModel.AppTable.AppEntries.Find(x => x.Id == _profileGuid).Executable.ToLower();

                UIToAnalytics.AddEvent(
                    "crown_remap",
                    _parentView.DeviceId.ToString("x"),
                    _source.Tag.ToString(),
                    string.Empty,
                    selectedHandler.AssociatedTask.TaskIdAsHexString,
                    appName,
                    new ExtIDDeviceExtraInfo(_parentView.ExtendedId));
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError(String.Format("[Analytics] Error in adding event for crown remap. Error:{0}", ex));
            }
        }

        /// <summary>
        /// Marks the event handled and writes the task from the current radio and checkbox states.
        /// </summary>
        private void AdvClkRadio_Changed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            // This one gets set twice (once when deselected, once when selected), so ignore clicks when reselecting
            if (_isAdvClkComboResetting)
            {
                _isAdvClkComboResetting = false;
                return;
            }

            HandlerOption selectedIHandlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedIHandlerOption == null)
            {
                return;
            }

            UpdateModifierTask(selectedIHandlerOption);
        }

        private void ModKeyCheckbox_Changed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            // Changes caused by loading stored values use up the count from
            // UpdateConfigurableAreas and write nothing.
            if (_modKeyResetCount > 0)
            {
                _modKeyResetCount--;
                return;
            }

            HandlerOption selectedIHandlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedIHandlerOption == null)
            {
                return;
            }

            UpdateModifierTask(selectedIHandlerOption);
        }

        /// <summary>
        /// Any plugin option checkbox change saves all checkbox states through
        /// UpdateCustomActionTask.
        /// </summary>
        private void CustomActionCheckbox_Changed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            HandlerOption selectedIHandlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedIHandlerOption == null)
            {
                return;
            }

            UpdateCustomActionTask(selectedIHandlerOption);
        }

        /// <summary>
        /// Window-level type-ahead: Home and End jump to the ends, a character key cycles through
        /// options whose display name starts with it, and the hit is selected, scrolled into view
        /// and focused.
        /// </summary>
        private void KeyHandlerOptionsControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // These keys pass through unhandled so buttons and focus movement keep working.
            if ((e.Key == Key.Return) || (e.Key == Key.Enter) ||
                (e.Key == Key.Space) || (e.Key == Key.Tab))
            {
                return;
            }

            // Home always goes to the first option; End goes to the last only when the list is
            // expanded.
            if ((e.Key == Key.Home) ||
                ((e.Key == Key.End) && (LessMoreButton.IsChecked.HasValue && !LessMoreButton.IsChecked.Value)))
            {
                HandlerOptionsList.SelectedIndex = e.Key == Key.Home ? 0 : HandlerOptions.Count - 1;
                HandlerOptionsList.ScrollIntoView(HandlerOptionsList.SelectedItem);
                // Generates the item containers after scrolling so ContainerFromItem can return
                // the selected item's container to focus.
                HandlerOptionsList.UpdateLayout();
                ListBoxItem selectedOption = (ListBoxItem)HandlerOptionsList.ItemContainerGenerator.ContainerFromItem(HandlerOptionsList.SelectedItem);
                if (null != selectedOption)
                {
                    selectedOption.Focus();
                }

                e.Handled = true;

                return;
            }

            // Lower-cased on both sides so matching ignores case; a key with no character comes
            // back as 0 and is left unhandled.
            Char keyTranslated = Char.ToLowerInvariant(KeyboardHelper.GetCharFromKey(e.Key));
            if (keyTranslated == (Char)0)
            {
                return;
            }

            int prevMatch = -1;
            List<HandlerOption> matches = new List<HandlerOption>();
            // When collapsed, IsExtra options are left out of the matches; prevMatch records where
            // the current selection sits among the matches.
            foreach (HandlerOption handler in HandlerOptions)
            {
                if (LessMoreButton.IsChecked.HasValue && LessMoreButton.IsChecked.Value)
                {
                    if (handler.IsExtra)
                    {
                        continue;
                    }
                }

                if (Char.ToLowerInvariant(handler.DisplayName[0]) == keyTranslated)
                {
                    if (handler.Equals(HandlerOptionsList.SelectedItem))
                    {
                        prevMatch = matches.Count;
                    }

                    matches.Add(handler);
                }
            }

            if (matches.Count < 1)
            {
                return;
            }

            bool reverse = e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift);
            // Cycles through matches, wrapping at both ends; Shift goes backward. Example: matches
            // A1, A2, A3 with A2 selected: a press selects A3, the next A1; with Shift from A2 it
            // selects A1. With no match selected, forward picks the first and backward the last.
            HandlerOption selectedOpt =
                (reverse) ?
                    ((prevMatch < 0) ?
                        matches[matches.Count - 1] : ((prevMatch - 1 < 0) ?
                            matches[matches.Count - 1] : matches[prevMatch - 1])) :
                    ((prevMatch < 0) ?
                        matches[0] : ((prevMatch + 1 >= matches.Count) ?
                            matches[0] : matches[prevMatch + 1]));

            HandlerOptionsList.SelectedItem = selectedOpt;
            HandlerOptionsList.ScrollIntoView(selectedOpt);
            HandlerOptionsList.UpdateLayout();
            ListBoxItem selectedOption1 = (ListBoxItem)HandlerOptionsList.ItemContainerGenerator.ContainerFromItem(HandlerOptionsList.SelectedItem);
            if (null != selectedOption1)
            {
                selectedOption1.Focus();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Starts keystroke capture on the single box: enables the key hook, shows the waiting
        /// text, detaches type-ahead so letters are not taken as list search, and attaches the
        /// capture handlers.
        /// </summary>
        private void KeystrokeTextbox_Focused(
            object sender,
            RoutedEventArgs e)
        {
            (Application.Current as App).KeyHookEnable();

            KeystrokeTextbox.TextBoxText = TryFindResource("TaskSelect:KeystrokeWaiting") as string;

            _parentView.CoreWindow.Actual.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.AddHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));
            KeystrokeTextbox.AddHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));

            IsKeystrokeBoxFocused = true;
        }

        /// <summary>
        /// Clears the Windows key flag when either Windows key is released.
        /// </summary>
        private void KeystrokeTextbox_PreviewKeyUp(
            object sender,
            KeyEventArgs e)
        {
            if (e.Key == Key.LWin || e.Key == Key.RWin) { _isWinPressed = false; }
        }

        /// <summary>
        /// Captures one keystroke with its modifiers from the single box, ends capture, shows the
        /// keystroke as text and commits it as the selected option's task.
        /// </summary>
        private void KeystrokeTextbox_PreviewKeyDown(
            object sender,
            KeyEventArgs e)
        {
            // F10 arrives as Key.System with the real key in SystemKey, so it is mapped back here;
            // other system-key presses stay Key.System and are ignored below.
            Key targetKey = e.Key;
            if (e.SystemKey == Key.F10)
            {
                targetKey = Key.F10;
            }

            // Modifier keys alone do not end capture; pressing a Windows key only sets the flag
            // used for WinKey.
            List<Key> noKeys = new List<Key>
            {
                Key.LeftAlt, Key.LeftCtrl, Key.LeftShift, Key.LWin,
                Key.RightAlt, Key.RightCtrl, Key.RightShift, Key.RWin,
                Key.System,
            };
            if (noKeys.Contains(targetKey))
            {
                if (targetKey == Key.LWin || targetKey == Key.RWin) { _isWinPressed = true; }
                return;
            }

            // Capture ends on the first non-modifier key: handlers come off, the hook is disabled,
            // focus leaves the box and type-ahead is re-attached.
            KeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));

            (Application.Current as App).KeyHookDisable();

            BlurElement();

            IsKeystrokeBoxFocused = false;

            _parentView.CoreWindow.Actual.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));

            // Flags extended keys: Insert, Delete, Home, End, Page Up, Page Down, the arrows and
            // Num Lock.
            bool ext =
                new List<Key>
                {
                    Key.Insert, Key.Delete, Key.Home, Key.End,
                    Key.Prior, Key.Next, Key.Left, Key.Right, Key.Up, Key.Down,
                    Key.NumLock
                }.Contains(targetKey);
            // The WPF key is turned into a Win32 virtual-key code; Shift, Alt and Ctrl come from
            // the modifiers held at this moment.
            TaskParams newParams = new TaskParams
            {
                VirtualKey = KeyInterop.VirtualKeyFromKey(targetKey),
                Configure = true,
                ExtKey = ext,
                ShiftKey = (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.None,
                AltKey = (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.None,
                CtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None,
                WinKey = _isWinPressed,
            };

            TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
            KeystrokeTextbox.TextBoxText =
                (string)converter.Convert(
                    newParams,
                    typeof(string),
                    TryFindResource("TaskSelect:KeystrokeBlank") as string,
                    null);

            // Text is updated even when nothing can be committed; with no selection or no event
            // the task is left unchanged.
            HandlerOption selectedIHandlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedIHandlerOption == null || _curEventId == null)
            {
                return;
            }

            Task newTask = new Task
            {
                Name = selectedIHandlerOption.AssociatedTask.Name,
                TaskId = selectedIHandlerOption.AssociatedTask.TaskId,
                TaskClass = selectedIHandlerOption.AssociatedTask.TaskClass,
                TaskHandler = selectedIHandlerOption.AssociatedTask.TaskHandler,
                TaskParameters = newParams,
            };
            SetControlTask(selectedIHandlerOption, newTask);

            e.Handled = true;
        }

        /// <summary>
        /// Takes a keystroke from outside the WPF key events, such as from the key hook. A focused
        /// right or left box gets it; otherwise it goes to the single keystroke box and is
        /// committed to the selected option's task.
        /// </summary>
        public void ExternalKeyFeeder(int vkCode, bool shift, bool control, bool alt, bool win, bool ext)
        {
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

            // Ends single-box capture the same way its PreviewKeyDown does, except that the window
            // type-ahead handler is not re-attached here.
            KeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyDown));
            KeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(KeystrokeTextbox_PreviewKeyUp));

            (Application.Current as App).KeyHookDisable();

            BlurElement();

            TaskParams newParams = new TaskParams
            {
                VirtualKey = vkCode,
                Configure = true,
                ExtKey = ext,
                ShiftKey = shift,
                AltKey = alt,
                CtrlKey = control,
                WinKey = win,
            };

            TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
            KeystrokeTextbox.TextBoxText =
                (string)converter.Convert(
                    newParams,
                    typeof(string),
                    TryFindResource("TaskSelect:KeystrokeBlank") as string,
                    null);

            HandlerOption selectedIHandlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedIHandlerOption == null || _curEventId == null)
            {
                return;
            }

            Task newTask = new Task
            {
                Name = selectedIHandlerOption.AssociatedTask.Name,
                TaskId = selectedIHandlerOption.AssociatedTask.TaskId,
                TaskClass = selectedIHandlerOption.AssociatedTask.TaskClass,
                TaskHandler = selectedIHandlerOption.AssociatedTask.TaskHandler,
                TaskParameters = newParams,
            };
            SetControlTask(selectedIHandlerOption, newTask);
        }

        /// <summary>
        /// Ends right-box capture and writes the given keystroke into the right-hand fields of the
        /// selected option's task; the box text shows only the right keystroke.
        /// </summary>
        private void SetRightKeystroke(int vkCode, bool shift, bool control, bool alt, bool win, bool ext)
        {
            RightKeystrokeTextbox.RemoveHandler(
                        UIElement.PreviewKeyDownEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyDown));
            RightKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyUp));

            (Application.Current as App).KeyHookDisable();

            BlurElement();

            TaskParams newParams = new TaskParams
            {
                RightVirtualKey = vkCode,
                Configure = true,
                RightExtKey = ext,
                RightShiftKey = shift,
                RightAltKey = alt,
                RightCtrlKey = control,
                RightWinKey = win,
            };

            RightTaskParamKeystrokeToStringConverter converter = new RightTaskParamKeystrokeToStringConverter();
            RightKeystrokeTextbox.TextBoxText =
                (string)converter.Convert(
                    newParams,
                    typeof(string),
                    TryFindResource("TaskSelect:KeystrokeBlank") as string,
                    null);

            HandlerOption selectedIHandlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedIHandlerOption == null || _curEventId == null)
            {
                return;
            }

            // Takes the selected task's parameters and overwrites only the right-hand fields, so
            // the left keystroke and ratchet setting in them stay.
            Task newTask = new Task
            {
                Name = selectedIHandlerOption.AssociatedTask.Name,
                TaskId = selectedIHandlerOption.AssociatedTask.TaskId,
                TaskClass = selectedIHandlerOption.AssociatedTask.TaskClass,
                TaskHandler = selectedIHandlerOption.AssociatedTask.TaskHandler,
                TaskParameters = selectedIHandlerOption.AssociatedTask.TaskParameters,
            };
            newTask.TaskParameters.RightVirtualKey = newParams.RightVirtualKey;
            newTask.TaskParameters.Configure = newParams.Configure = true;
            newTask.TaskParameters.RightExtKey = newParams.RightExtKey;
            newTask.TaskParameters.RightShiftKey = newParams.RightShiftKey;
            newTask.TaskParameters.RightAltKey = newParams.RightAltKey;
            newTask.TaskParameters.RightCtrlKey = newParams.RightCtrlKey;
            newTask.TaskParameters.RightWinKey = newParams.RightWinKey;
            SetControlTask(selectedIHandlerOption, newTask);
        }

        /// <summary>
        /// Starts capture on the right keystroke box: enables the hook, shows the waiting text,
        /// detaches type-ahead and attaches the right box's handlers.
        /// </summary>
        private void RightKeystrokeTextbox_Focused(
            object sender,
            RoutedEventArgs e)
        {
            (Application.Current as App).KeyHookEnable();

            RightKeystrokeTextbox.TextBoxText = TryFindResource("TaskSelect:KeystrokeWaiting") as string;

            _parentView.CoreWindow.Actual.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            RightKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyDown));
            RightKeystrokeTextbox.AddHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyDown));
            RightKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyUp));
            RightKeystrokeTextbox.AddHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyUp));

            IsKeystrokeBoxFocused = true;
        }

        private void RightKeystrokeTextbox_PreviewKeyUp(
            object sender,
            KeyEventArgs e)
        {
            if (e.Key == Key.LWin || e.Key == Key.RWin) { _isWinPressed = false; }
        }

        /// <summary>
        /// Captures the right keystroke the same way as the single box, then writes it with the
        /// current ratchet toggle state into the right-hand fields of the selected task and
        /// commits.
        /// </summary>
        private void RightKeystrokeTextbox_PreviewKeyDown(
            object sender,
            KeyEventArgs e)
        {
            Key targetKey = e.Key;
            if (e.SystemKey == Key.F10)
            {
                targetKey = Key.F10;
            }

            List<Key> noKeys = new List<Key>
            {
                Key.LeftAlt, Key.LeftCtrl, Key.LeftShift, Key.LWin,
                Key.RightAlt, Key.RightCtrl, Key.RightShift, Key.RWin,
                Key.System,
            };
            if (noKeys.Contains(targetKey))
            {
                if (targetKey == Key.LWin || targetKey == Key.RWin) { _isWinPressed = true; }
                return;
            }

            RightKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyDown));
            RightKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(RightKeystrokeTextbox_PreviewKeyUp));

            (Application.Current as App).KeyHookDisable();

            BlurElement();

            IsKeystrokeBoxFocused = false;

            _parentView.CoreWindow.Actual.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));

            HandlerOption selectedIHandlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedIHandlerOption == null || _curEventId == null)
            {
                return;
            }

            // Uses the selected task's parameters so the left keystroke stays; only right-hand
            // fields and the ratchet flag are written below.
            Task newTask = new Task
            {
                Name = selectedIHandlerOption.AssociatedTask.Name,
                TaskId = selectedIHandlerOption.AssociatedTask.TaskId,
                TaskClass = selectedIHandlerOption.AssociatedTask.TaskClass,
                TaskHandler = selectedIHandlerOption.AssociatedTask.TaskHandler,
                TaskParameters = selectedIHandlerOption.AssociatedTask.TaskParameters,
            };

            bool ext =
                new List<Key>
            {
                Key.Insert, Key.Delete, Key.Home, Key.End,
                Key.Prior, Key.Next, Key.Left, Key.Right, Key.Up, Key.Down,
                Key.NumLock
            }.Contains(targetKey);
            newTask.TaskParameters.RightVirtualKey = KeyInterop.VirtualKeyFromKey(targetKey);
            newTask.TaskParameters.Configure = true;
            newTask.TaskParameters.RightExtKey = ext;
            newTask.TaskParameters.RightShiftKey = (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.None;
            newTask.TaskParameters.RightAltKey = (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.None;
            newTask.TaskParameters.RightCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None;
            newTask.TaskParameters.RightWinKey = _isWinPressed;
            // The ratchet toggle is read at capture time, so the committed task also carries the
            // current toggle state.
            newTask.TaskParameters.Rachet = RatchetToggleButton.IsChecked;

            RightTaskParamKeystrokeToStringConverter converter = new RightTaskParamKeystrokeToStringConverter();
            RightKeystrokeTextbox.TextBoxText =
                (string)converter.Convert(
                    newTask.TaskParameters,
                    typeof(string),
                    TryFindResource("TaskSelect:KeystrokeBlank") as string,
                    null);

            SetControlTask(selectedIHandlerOption, newTask);

            e.Handled = true;
        }

        /// <summary>
        /// Ends left-box capture and writes the given keystroke into the left-hand fields of the
        /// selected task, keeping the right-hand fields and ratchet setting in the parameters.
        /// </summary>
        private void SetLeftKeystroke(int vkCode, bool shift, bool control, bool alt, bool win, bool ext)
        {
            LeftKeystrokeTextbox.RemoveHandler(
                        UIElement.PreviewKeyDownEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyDown));
            LeftKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyUp));

            (Application.Current as App).KeyHookDisable();

            BlurElement();

            HandlerOption selectedIHandlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedIHandlerOption == null || _curEventId == null)
            {
                return;
            }

            // Same parameters as the selected task; only the left fields are overwritten before
            // the text is refreshed and the task committed.
            Task newTask = new Task
            {
                Name = selectedIHandlerOption.AssociatedTask.Name,
                TaskId = selectedIHandlerOption.AssociatedTask.TaskId,
                TaskClass = selectedIHandlerOption.AssociatedTask.TaskClass,
                TaskHandler = selectedIHandlerOption.AssociatedTask.TaskHandler,
                TaskParameters = selectedIHandlerOption.AssociatedTask.TaskParameters,
            };
            newTask.TaskParameters.VirtualKey = vkCode;
            newTask.TaskParameters.Configure = true;
            newTask.TaskParameters.ExtKey = ext;
            newTask.TaskParameters.ShiftKey = shift;
            newTask.TaskParameters.AltKey = alt;
            newTask.TaskParameters.CtrlKey = control;
            newTask.TaskParameters.WinKey = win;

            TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
            LeftKeystrokeTextbox.TextBoxText =
                (string)converter.Convert(
                    newTask.TaskParameters,
                    typeof(string),
                    TryFindResource("TaskSelect:KeystrokeBlank") as string,
                    null);

            SetControlTask(selectedIHandlerOption, newTask);
        }

        /// <summary>
        /// Starts capture on the left keystroke box: enables the hook, shows the waiting text,
        /// detaches type-ahead and attaches the left box's handlers.
        /// </summary>
        private void LeftKeystrokeTextbox_Focused(
            object sender,
            RoutedEventArgs e)
        {
            (Application.Current as App).KeyHookEnable();

            LeftKeystrokeTextbox.TextBoxText = TryFindResource("TaskSelect:KeystrokeWaiting") as string;

            _parentView.CoreWindow.Actual.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            LeftKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyDown));
            LeftKeystrokeTextbox.AddHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyDown));
            LeftKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyUp));
            LeftKeystrokeTextbox.AddHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyUp));

            IsKeystrokeBoxFocused = true;
        }

        private void LeftKeystrokeTextbox_PreviewKeyUp(
            object sender,
            KeyEventArgs e)
        {
            if (e.Key == Key.LWin || e.Key == Key.RWin) { _isWinPressed = false; }
        }

        /// <summary>
        /// Captures the left keystroke the same way as the single box, then writes it with the
        /// current ratchet toggle state into the left-hand fields of the selected task and commits.
        /// </summary>
        private void LeftKeystrokeTextbox_PreviewKeyDown(
            object sender,
            KeyEventArgs e)
        {
            Key targetKey = e.Key;
            if (e.SystemKey == Key.F10)
            {
                targetKey = Key.F10;
            }

            List<Key> noKeys = new List<Key>
            {
                Key.LeftAlt, Key.LeftCtrl, Key.LeftShift, Key.LWin,
                Key.RightAlt, Key.RightCtrl, Key.RightShift, Key.RWin,
                Key.System,
            };
            if (noKeys.Contains(targetKey))
            {
                if (targetKey == Key.LWin || targetKey == Key.RWin) { _isWinPressed = true; }
                return;
            }

            LeftKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyDown));
            LeftKeystrokeTextbox.RemoveHandler(
                UIElement.PreviewKeyUpEvent, new KeyEventHandler(LeftKeystrokeTextbox_PreviewKeyUp));

            (Application.Current as App).KeyHookDisable();

            BlurElement();

            IsKeystrokeBoxFocused = false;

            _parentView.CoreWindow.Actual.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));

            bool ext =
                new List<Key>
                {
                    Key.Insert, Key.Delete, Key.Home, Key.End,
                    Key.Prior, Key.Next, Key.Left, Key.Right, Key.Up, Key.Down,
                    Key.NumLock
                }.Contains(targetKey);
            TaskParams newParams = new TaskParams
            {
                VirtualKey = KeyInterop.VirtualKeyFromKey(targetKey),
                Configure = true,
                ExtKey = ext,
                ShiftKey = (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.None,
                AltKey = (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.None,
                CtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None,
                WinKey = _isWinPressed,
            };

            TaskParamKeystrokeToStringConverter converter = new TaskParamKeystrokeToStringConverter();
            LeftKeystrokeTextbox.TextBoxText =
                (string)converter.Convert(
                    newParams,
                    typeof(string),
                    TryFindResource("TaskSelect:KeystrokeBlank") as string,
                    null);

            HandlerOption selectedIHandlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedIHandlerOption == null || _curEventId == null)
            {
                return;
            }

            // Parameters are set after the initializer from the selected task, so the right
            // keystroke in them stays and only the left fields and ratchet change.
            Task newTask = new Task
            {
                Name = selectedIHandlerOption.AssociatedTask.Name,
                TaskId = selectedIHandlerOption.AssociatedTask.TaskId,
                TaskClass = selectedIHandlerOption.AssociatedTask.TaskClass,
                TaskHandler = selectedIHandlerOption.AssociatedTask.TaskHandler,
            };
            newTask.TaskParameters = selectedIHandlerOption.AssociatedTask.TaskParameters;
            newTask.TaskParameters.VirtualKey = newParams.VirtualKey;
            newTask.TaskParameters.Configure = newParams.Configure = true;
            newTask.TaskParameters.ExtKey = newParams.ExtKey;
            newTask.TaskParameters.ShiftKey = newParams.ShiftKey;
            newTask.TaskParameters.AltKey = newParams.AltKey;
            newTask.TaskParameters.CtrlKey = newParams.CtrlKey;
            newTask.TaskParameters.WinKey = newParams.WinKey;
            newTask.TaskParameters.Rachet = RatchetToggleButton.IsChecked;
            SetControlTask(selectedIHandlerOption, newTask);

            e.Handled = true;
        }

        /// <summary>
        /// Commits the selected task again with the ratchet toggle's current state, keeping both
        /// keystrokes.
        /// </summary>
        private void UpdateCustomKeystrokeTask(HandlerOption selectedIHandlerOption)
        {
            if (selectedIHandlerOption == null || _curEventId == null)
            {
                return;
            }

            Task newTask = new Task
            {
                Name = selectedIHandlerOption.AssociatedTask.Name,
                TaskId = selectedIHandlerOption.AssociatedTask.TaskId,
                TaskClass = selectedIHandlerOption.AssociatedTask.TaskClass,
                TaskHandler = selectedIHandlerOption.AssociatedTask.TaskHandler,
                TaskParameters = selectedIHandlerOption.AssociatedTask.TaskParameters,
            };
            newTask.TaskParameters.Rachet = RatchetToggleButton.IsChecked;

            SetControlTask(selectedIHandlerOption, newTask);
        }

        /// <summary>
        /// Ratchet toggle changes are committed at once; with no selection or after cleanup nothing
        /// happens.
        /// </summary>
        private void RatchetCheckbox_Changed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            HandlerOption selectedIHandlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedIHandlerOption == null || _parentView == null)
            {
                return;
            }

            UpdateCustomKeystrokeTask(selectedIHandlerOption);
        }

        /// <summary>
        /// Runs every 500 ms while a folder, file or web box has focus. Example: baseline "abc",
        /// typed "abcd": the tick commits "abcd" and stores it, and the next tick with the same
        /// text does nothing. Blank text is never committed.
        /// </summary>
        private void _configurableTimer_Tick(object sender, EventArgs e)
        {
            GalvavoTextBox tb = GetActiveTextBox();

            if (tb == null)
            {
                return;
            }

            if (tb.TextBoxText != _lastConfigurableValue && !string.IsNullOrWhiteSpace(tb.TextBoxText))
            {
                GarlanixTracer.TraceInformation(string.Format("TASKSELECT TIMER TICK - Value changed: {0}", tb.TextBoxText));

                _lastConfigurableValue = tb.TextBoxText;

                UpdateFileLauncherTask(tb.TextBoxText);
            }
        }

        /// <summary>
        /// Starts editing a folder, file or web box: detaches type-ahead, attaches the Return
        /// handler, records the current text as baseline and starts the poll timer.
        /// </summary>
        private void OtherTextbox_Focused(
            object sender,
            RoutedEventArgs e)
        {
            GalvavoTextBox tb = sender as GalvavoTextBox;
            if (tb == null)
            {
                return;
            }

            _parentView.CoreWindow.Actual.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));

            tb.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));
            tb.AddHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));

            _lastConfigurableValue = tb.TextBoxText;

            // The timer is created once and reused while the box stays focused.
            if (null == _configurableTimer)
            {
                _configurableTimer = new DispatcherTimer();
                _configurableTimer.Tick += _configurableTimer_Tick;
                _configurableTimer.Interval = TimeSpan.FromMilliseconds(500);
            }
            _configurableTimer.Start();
        }

        /// <summary>
        /// Ends editing a folder, file or web box: detaches its Return handler, stops and drops the
        /// timer, re-attaches type-ahead and commits the final text, which is skipped when blank.
        /// </summary>
        private void OtherTextbox_LostFocus(
            object sender,
            RoutedEventArgs e)
        {
            GalvavoTextBox tb = sender as GalvavoTextBox;
            if (tb == null)
            {
                return;
            }

            tb.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(OtherTextbox_PreviewKeyDown));

            if (null != _configurableTimer)
            {
                _configurableTimer.Stop();
                _configurableTimer.Tick -= _configurableTimer_Tick;
                _configurableTimer = null;
            }

            _parentView.CoreWindow.Actual.RemoveHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));
            _parentView.CoreWindow.Actual.AddHandler(
                UIElement.PreviewKeyDownEvent, new KeyEventHandler(KeyHandlerOptionsControl_PreviewKeyDown));

            UpdateFileLauncherTask(tb.TextBoxText);
        }

        /// <summary>
        /// Return ends editing by moving focus away, which runs the lost-focus commit; other keys
        /// reach the box as usual.
        /// </summary>
        private void OtherTextbox_PreviewKeyDown(
            object sender,
            KeyEventArgs e)
        {
            GalvavoTextBox tb = sender as GalvavoTextBox;
            if (tb == null)
            {
                return;
            }

            if (Key.Return != e.Key)
            {
                return;
            }

            BlurElement();
        }

        /// <summary>
        /// Picks a file with the open dialog and commits its path; cancelling changes nothing. The
        /// dialog follows shortcuts to their targets and accepts only one existing file.
        /// </summary>
        private void FileLaunchDialogButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            HandlerOption selectedIHandlerOption = HandlerOptionsList.SelectedItem as HandlerOption;
            if (selectedIHandlerOption == null || _curEventId == null)
            {
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                DereferenceLinks = true,
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false,
                ValidateNames = true,
            };

            // The executables filter applies only when the area is a program launch; otherwise
            // every file type is shown.
            if (_isProgramLaunch)
            {
                openFileDialog.Filter = "Executable Files (*.exe, *.bat, etc)|*.exe;*.bat;*.cmd|All Files (*.*)|*.*";
            }

            // Owned by the parent's core window when it is a Window; only an explicit true result
            // counts.
            bool? result = openFileDialog.ShowDialog(_parentView.CoreWindow as Window);
            if (true == result)
            {
                FileNameTextbox.TextBoxText = openFileDialog.FileName;
                UpdateFileLauncherTask(FileNameTextbox.TextBoxText);
                BlurElement();
            }
        }

        /// <summary>
        /// Picks a folder with the folder browser and commits it. An empty result clears the box,
        /// and UpdateFileLauncherTask then ignores the blank value, so the stored target stays.
        /// </summary>
        private void FolderLaunchDialogButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            BrowseForFolder browseFolder = new BrowseForFolder();
            string useFolder = browseFolder.SelectFolder("Choose a folder:", "", ((MainWindow)Application.Current.MainWindow).WindowHandle);
            if (browseFolder.Result)
            {
                FolderNameTextbox.TextBoxText = ((string.IsNullOrEmpty(useFolder)) ? string.Empty : useFolder);
                UpdateFileLauncherTask(FolderNameTextbox.TextBoxText);
                BlurElement();
            }
        }
    }
}
