/*
 * Shows a device dropdown next to a clicked element and lets the user switch the loaded device.
 * The two-argument constructor stores the parent view and source element; on Loaded the control
 * copies the parent's FnMouseDeviceList into DeviceList, adding a placeholder with id 0 when it is
 * empty, places itself from the source's attached PositionStrategy and PositionDistance, and fades
 * in. Picking a device calls SwitchLoadedDevice and then Kill, which fades out and, once
 * _isBeingKilled is set, tells the parent through TaskSelectKilled and runs CleanUp. Margin and
 * list height changes run through storyboards that are stopped and removed before a new one
 * starts.
 */
namespace FenleRix.Controls
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using FenleRix.Models;
    using FenleRix.Util;
    using LanbeTro;

    public partial class FnKeyDeviceListControl : UserControl
    {
        #region DPs

        // DP for event strategy
        public static readonly DependencyProperty PositionStrategyProperty =
            DependencyProperty.RegisterAttached("PositionStrategy",
                typeof(PositioningStrategy),
                typeof(FnKeyDeviceListControl),
                new PropertyMetadata(PositioningStrategy.RightTopInner));

        /// <summary>
        /// Returns the strategy attached to an element, or ParentTopLeft when GetValue yields null;
        /// PositionElement treats ParentTopLeft as a cue to use this control's own value instead.
        /// </summary>
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        public static PositioningStrategy GetPositionStrategy(DependencyObject obj)
        {
            object value = obj.GetValue(FnKeyDeviceListControl.PositionStrategyProperty);
            return (value != null) ? (PositioningStrategy)value : PositioningStrategy.ParentTopLeft;
        }
        public static void SetPositionStrategy(DependencyObject obj, PositioningStrategy value)
        {
            obj.SetValue(FnKeyDeviceListControl.PositionStrategyProperty, value);
        }

        // DP for event distance
        public static readonly DependencyProperty PositionDistanceProperty =
            DependencyProperty.RegisterAttached(
                "PositionDistance",
                typeof(Thickness),
                typeof(FnKeyDeviceListControl),
                new PropertyMetadata(new Thickness(20.0, -68.0, 0.0, 0.0)));

        /// <summary>
        /// Returns the attached offset, or a zero Thickness when GetValue yields null; in the
        /// default strategy PositionElement uses Left as the gap beside the source and adds Top to
        /// the source's top margin, so the registered (20, -68) gives a 20 pixel gap and a top 68
        /// pixels higher.
        /// </summary>
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        public static Thickness GetPositionDistance(DependencyObject obj)
        {
            object value = obj.GetValue(FnKeyDeviceListControl.PositionDistanceProperty);
            return (value != null) ? (Thickness)value : new Thickness(0.0);
        }
        public static void SetPositionDistance(DependencyObject obj, Thickness value)
        {
            obj.SetValue(FnKeyDeviceListControl.PositionDistanceProperty, value);
        }
        
        // DP for device list
        public static readonly DependencyProperty DeviceListProperty =
            DependencyProperty.Register("DeviceList",
                typeof(ObservableCollection<DeviceInfoSimple>),
                typeof(FnKeyDeviceListControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Filled by the Loaded handler and ReloadDevices, each clearing it first; CleanUp empties
        /// it.
        /// </summary>
        public ObservableCollection<DeviceInfoSimple> DeviceList
        {
            get { return (ObservableCollection<DeviceInfoSimple>)GetValue(DeviceListProperty); }
            set { SetValue(DeviceListProperty, value); }
        }
        #endregion DPs
        /// <summary>
        /// Entry with DeviceId 0 shown when no device exists; selecting it opens the add/remove
        /// device modal instead of switching device. Only the two-argument constructor creates it.
        /// </summary>
        private DeviceInfoSimple DummyDeviceAddDevice { get; set; }
        public bool IsError { get; set; }

        private IDeviceUI _parentView;
        private FrameworkElement _source;
        private bool _isBeingKilled;
        /// <summary>
        /// Width the dropdown needs; PositionElement puts it right of the source if rightAvailable
        /// is at least this, else left if leftAvailable is, else centers it.
        /// </summary>
        private double _desiredWidth = 390.0;
        /// <summary>
        /// Set to 390 by UpdateConfigurableAreas and used to clamp the target margin so the
        /// dropdown stays inside the parent.
        /// </summary>
        private double _targetWidth;
        /// <summary>
        /// Margin the current or next margin animation ends at; the completion handler writes it as
        /// the local value.
        /// </summary>
        private Thickness _targetMargin;
        /// <summary>
        /// True while _marginStoryboard runs; AnimateMargin checks it to cancel a running
        /// storyboard before starting another.
        /// </summary>
        private bool _isMarginAnimating;
        /// <summary>
        /// When true, CalculateHeight stops and removes _heightStoryboard while keeping the height
        /// it had reached.
        /// </summary>
        private bool _isHeightAnimating;
        private Storyboard _marginStoryboard;
        private Storyboard _heightStoryboard;
        /// <summary>
        /// True from the end of the Loaded handler until CleanUp.
        /// </summary>
        public bool IsOpen = false;


        /// <summary>
        /// Default constructor
        /// </summary>
        public FnKeyDeviceListControl()
        {
            // Set data context to itself for bindings to the local DPs
            this.DataContext = this;

            // Boilerplate
            this.InitializeComponent();
            // Stays collapsed until PositionElement sets it visible, so it does not appear before
            // it has a position.
            this.Visibility = Visibility.Collapsed;

            // Register Loaded event handler
            this.RemoveHandler(UserControl.LoadedEvent, new RoutedEventHandler(FnKeyDeviceListControl_Loaded));
            // Removing before adding keeps at most one Loaded subscription.
            this.AddHandler(UserControl.LoadedEvent, new RoutedEventHandler(FnKeyDeviceListControl_Loaded));

            // This constructor sets no parent view, source or placeholder, which the Loaded
            // handler and positioning read.
            this.DeviceList = new ObservableCollection<DeviceInfoSimple>();
        }

        /// <summary>
        /// Constructor with params
        /// </summary>
        /// <param name="parentView">
        /// Parent UI
        /// </param>
        /// <param name="source">
        /// UI element being clicked on
        /// </param>
        public FnKeyDeviceListControl(IDeviceUI parentView, FrameworkElement source)
        {
            // Set data context to itself for bindings to the local DPs
            this.DataContext = this;

            // Boilerplate
            this.InitializeComponent();
            this.Visibility = Visibility.Collapsed;

            // Register Loaded event handler
            this.RemoveHandler(UserControl.LoadedEvent, new RoutedEventHandler(FnKeyDeviceListControl_Loaded));
            this.AddHandler(UserControl.LoadedEvent, new RoutedEventHandler(FnKeyDeviceListControl_Loaded));

            // Set members with parameters
            this._parentView = parentView;
            // Positioning reads the attached PositionStrategy and PositionDistance and the margin
            // and width of this element.
            this._source = source;
            this.DeviceList = new ObservableCollection<DeviceInfoSimple>();
            // The placeholder label comes from a resource on the parent's core window; the as cast
            // gives null if the resource is missing or not a string.
            DummyDeviceAddDevice = new DeviceInfoSimple(0, _parentView.CoreWindow.Actual.TryFindResource("Duolink:NoDevicesAddDevices") as String);
        }

        /// <summary>
        /// Force reload the device list and reposition the control
        /// </summary>
        public void ReloadDevices()
        {
            // Runs a layout pass first so the ActualWidth values PositionElement reads are
            // current.
            this.UpdateLayout();
            DeviceList.Clear();
            foreach (var device in _parentView.Actual.FnMouseDeviceList)
            {
                DeviceList.Add(device);
            }

            // With zero devices the list holds just the placeholder, one entry with DeviceId 0.
            if (DeviceList.Count == 0)
            {
                DeviceList.Add(DummyDeviceAddDevice);
            }

            // Passing true applies the immediate storyboard and sets the margin without animation.
            UpdateConfigurableAreas(true);
        }

        /// <summary>
        /// Handles Loaded event handler for this control
        /// </summary>
        /// <param name="sender">
        /// Not used
        /// </param>
        /// <param name="e">
        /// Not used
        /// </param>
        private void FnKeyDeviceListControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Set up current devices in the dropdown list
            this.UpdateLayout();
            // Like ReloadDevices, this clears first and adds the placeholder, so a second
            // Loaded, for example after re-parenting, does not add each device twice.
            DeviceList.Clear();
            foreach (var device in _parentView.Actual.FnMouseDeviceList)
            {
                DeviceList.Add(device);
            }

            if (DeviceList.Count == 0)
            {
                DeviceList.Add(DummyDeviceAddDevice);
            }

            this.UpdateConfigurableAreas(true);

            // Begin fade-in storyboard
            Storyboard fadeStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            // If the FadeInStoryboard resource is missing, opacity is set to 1 directly so the
            // dropdown still shows.
            if (fadeStoryboard != null)
            {
                fadeStoryboard.Begin();
            }
            else
            {
                Opacity = 1;
            }

            IsOpen = true;
        }

        /// <summary>
        /// Sets the dimensions and position of various UI elements upon startup
        /// and height of the dropdown menu when it changes
        /// </summary>
        /// <param name="initialPositioning"></param>
        private void UpdateConfigurableAreas(bool initialPositioning)
        {
            // Do not change this constant without a UX pm
            this._targetWidth = 390;

            // Initial placement uses the immediate storyboard, later ones the transition
            // storyboard; a missing resource just skips this step.
            string storyBoardString = initialPositioning ? "ImmediateToThinStoryboard" : "TransitionToThinStoryboard";
            Storyboard positionAndWidthStoryboard = this.TryFindResource(storyBoardString) as Storyboard;
            if (positionAndWidthStoryboard != null)
            {
                positionAndWidthStoryboard.Begin();
            }
            this.PositionElement(initialPositioning);
            // Only later updates deal with a running list height animation.
            if (!initialPositioning)
            {
                this.CalculateHeight();
            }
        }

        /// <summary>
        /// Calculate and set the position of the dropdown
        /// </summary>
        private void PositionElement(bool initialPositioning)
        {
            // ParentTopLeft on the source, which is also the getter's fallback, means no
            // preference there, so this control's own attached value is used if present.
            PositioningStrategy strategy = GetPositionStrategy(this._source);
            if (strategy == PositioningStrategy.ParentTopLeft)
            {
                object value = this.GetValue(PositionStrategyProperty);
                if (value != null)
                {
                    strategy = (PositioningStrategy)value;
                }
            }
            // The offset is read from the source, not from this control.
            Thickness distance = GetPositionDistance(this._source);

            switch (strategy)
            {
                // Absolute strategies pin the control to the top-left or top-right corner and use
                // the offset as the margin unchanged.
                case PositioningStrategy.AbsoluteTopLeft:
                    this.HorizontalAlignment = HorizontalAlignment.Left;
                    this.VerticalAlignment = VerticalAlignment.Top;
                    this.Margin = distance;
                    break;
                case PositioningStrategy.AbsoluteTopRight:
                    this.HorizontalAlignment = HorizontalAlignment.Right;
                    this.VerticalAlignment = VerticalAlignment.Top;
                    this.Margin = distance;
                    break;
                // Any other strategy places the dropdown beside the source within the parent's
                // width; Right and Bottom of the offset are not used here.
                default:
                    // Compute width availability
                    double rightAvailable = _parentView.Actual.ActualWidth
                                            - _source.Margin.Left
                                            - _source.ActualWidth
                                            - distance.Left;
                    double leftAvailable = _source.Margin.Left
                                           - distance.Left;
                    double targetTop = _source.Margin.Top
                                       + distance.Top;

                    // Example: parent ActualWidth 1200, source Margin.Left 300 and ActualWidth
                    // 100, distance.Left 20 give rightAvailable 1200 - 300 - 100 - 20 = 780, which
                    // fits 390, so the target left is 300 + 100 + 20 = 420; with source Margin.Top
                    // 100 and Top -68, targetTop is 32.
                    if (_desiredWidth <= rightAvailable)
                    {
                        this.HorizontalAlignment = HorizontalAlignment.Left;
                        if (_targetWidth > rightAvailable)
                        {
                            // If the target width overruns the room, the dropdown is pushed left
                            // so it ends at the parent's right edge.
                            _targetMargin = new Thickness(_parentView.Actual.ActualWidth - _targetWidth, targetTop, 0.0, 0.0);
                        }
                        else
                        {
                            _targetMargin = new Thickness(_source.Margin.Left + _source.ActualWidth + distance.Left, targetTop, 0.0, 0.0);
                        }
                        this.AnimateMargin(initialPositioning);
                    }
                    else if (_desiredWidth <= leftAvailable)
                    {
                        // Example: a source at Margin.Left 900 with width 100 in a 1200-wide
                        // parent leaves 180 on the right; leftAvailable is 900 - 20 = 880, so the
                        // target left is 880 - 390 = 490 and the dropdown ends 20 pixels left of
                        // the source.
                        this.HorizontalAlignment = HorizontalAlignment.Left;
                        if (_targetWidth > leftAvailable)
                        {
                            // If too wide for the left room, the dropdown is pinned to the
                            // parent's left edge.
                            _targetMargin = new Thickness(0.0, targetTop, 0.0, 0.0);
                        }
                        else
                        {
                            _targetMargin = new Thickness(leftAvailable - _targetWidth, targetTop, 0.0, 0.0);
                        }
                        this.AnimateMargin(initialPositioning);
                    }
                    else
                    {
                        // Neither side fits: the control is centered horizontally with only the
                        // top offset, set directly without animation.
                        this.HorizontalAlignment = HorizontalAlignment.Center;
                        this.Margin = new Thickness(0.0, targetTop, 0.0, 0.0);
                    }
                    break;
            }
            // Made visible only now, after a position has been chosen.
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handle device list box changing height
        /// </summary>
        private void CalculateHeight()
        {
            // Cancels a running height animation while keeping the height it has reached.
            if (_isHeightAnimating)
            {
                // Reading Height during the storyboard gives the animated value, which is written
                // back as a local value after removal so the list does not jump.
                double animatingWidth = this.DeviceListBox.Height;
                this._heightStoryboard.Stop();
                this._heightStoryboard.Completed -= this.HeightStoryboard_Completed;
                this._heightStoryboard.Remove();
                this._heightStoryboard = null;
                this.DeviceListBox.Height = animatingWidth;
                // Also clears any animation applied directly to Height rather than through a
                // storyboard.
                this.DeviceListBox.BeginAnimation(ListBox.HeightProperty, null);
            }
        }

        /// <summary>
        /// Actually animate the margin moving
        /// </summary>
        /// <param name="initialPositioning">
        /// Determines whether or not to skip the animation
        /// </param>
        private void AnimateMargin(bool initialPositioning)
        {
            // The first placement jumps straight to the target; only later moves animate.
            if (initialPositioning)
            {
                this.Margin = _targetMargin;
                return;
            }
            if (this._isMarginAnimating)
            {
                // Stopping a storyboard drops its animated value, so the current margin is
                // captured first and written back, letting the new animation start from where the
                // old one was.
                Thickness animatingMargin = this.Margin;
                this._marginStoryboard.Stop();
                this._marginStoryboard.Remove();
                this._marginStoryboard = null;
                this.Margin = animatingMargin;
            }
            this._isMarginAnimating = true;
            this._marginStoryboard = new Storyboard();
            // Animates from the current margin to _targetMargin over 250 ms.
            ThicknessAnimation animation = new ThicknessAnimation(_targetMargin, TimeSpan.FromMilliseconds(250));
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(MarginProperty));
            this._marginStoryboard.Children.Add(animation);
            this._marginStoryboard.Completed += this._marginStoryboard_Completed;
            this._marginStoryboard.Begin();
        }

        /// <summary>
        /// Handle the animation having completed
        /// </summary>
        /// <param name="sender">
        /// Not used
        /// </param>
        /// <param name="e">
        /// Not used
        /// </param>
        private void _marginStoryboard_Completed(object sender, EventArgs e)
        {
            this._isMarginAnimating = false;
            this._marginStoryboard.Completed -= this._marginStoryboard_Completed;
            // Removing the storyboard releases its hold on Margin; the target is then written as a
            // local value so the final position stays.
            this._marginStoryboard.Remove();
            this._marginStoryboard = null;
            this.Margin = _targetMargin;
        }

        /// <summary>
        ///  Handle some final cleanup
        /// </summary>
        public void CleanUp()
        {
            ((App)Application.Current).KeyHookDisable();
            // Unsubscribing needs the parent view, so it happens before the reference is dropped.
            if (this._parentView != null)
            {
                this._parentView.CoreWindow.Actual.OnboardingCtl.OnboardingCommand -= OnboardingCtl_OnboardingCommand;
            }
            this._parentView = null;
            this._source = null;
            this.DeviceList.Clear();
            this.DataContext = null;
            IsOpen = false;
        }

        /// <summary>
        /// Fade out the dropdown
        /// </summary>
        public void Kill()
        {
            // Set before the fade so FadeOutStoryboard_Completed acts and the selection handler
            // skips the placeholder case.
            this._isBeingKilled = true;
            Storyboard fadeStoryboard = this.TryFindResource("FadeOutStoryboard") as Storyboard;
            if (fadeStoryboard != null)
            {
                fadeStoryboard.Begin();
            }
            else
            {
                // With no FadeOutStoryboard resource the control is hidden at once and the
                // completion handler is called directly.
                this.Opacity = 0;
                this.FadeOutStoryboard_Completed(null, null);
            }
        }

        /// <summary>
        /// Event handler for finishing fade out storyboard
        /// </summary>
        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            // Only acts during a Kill; the parent is notified before CleanUp sets _parentView to
            // null.
            if (_isBeingKilled)
            {
                if (_parentView != null)
                {
                    _parentView.TaskSelectKilled();
                }
                this.CleanUp();
            }
        }

        /// <summary>
        /// Ends a height animation by releasing the storyboard and leaving the list box Height at a
        /// local value of 0.0.
        /// </summary>
        private void HeightStoryboard_Completed(object sender, EventArgs e)
        {
            this._isHeightAnimating = false;
            this._heightStoryboard.Stop();
            this._heightStoryboard.Completed -= this.HeightStoryboard_Completed;
            this._heightStoryboard.Remove();
            this._heightStoryboard = null;
            this.DeviceListBox.Height = 0.0;
        }

        /// <summary>
        /// Event handler for the device list box
        /// </summary>
        /// <param name="sender">
        /// Not used
        /// </param>
        /// <param name="e">
        /// Used to determine which device was selected
        /// </param>
        private void DeviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Special case for the add-device placeholder entry
            if (e.AddedItems != null && e.AddedItems.Count == 1 && !this._isBeingKilled)
            {
                // The placeholder (DeviceId 0) opens the add/remove device modal and refreshes the
                // list instead of switching device.
                if (e.AddedItems[0] is DeviceInfoSimple item && item.DeviceId == 0)
                {
                    _parentView.CoreWindow.ShowAddRemoveDeviceModal();
                    ReloadDevices();
                    return;
                }
            }

            // Nothing is selected, for example after the list is cleared, so there is nothing to
            // switch to.
            if (!(DeviceListBox.SelectedItem is DeviceInfoSimple device))
            {
                return;
            }

            // Non-initial update: the margin animates and any running height animation is
            // cancelled.
            this.UpdateConfigurableAreas(false);
            // Switches the core window to the chosen device, then fades this dropdown out.
            this._parentView.CoreWindow.SwitchLoadedDevice(device.DeviceId, 0);
            this.Kill();
        }

        /// <summary>
        /// Event handler for the flow information button
        /// </summary>
        /// <param name="sender">
        /// Not used
        /// </param>
        /// <param name="e">
        /// Not used
        /// </param>
        private void FlowInformation_Click(object sender, RoutedEventArgs e)
        {
            ShowDuolinkOnboarding();
        }

        private void ShowDuolinkOnboarding()
        {
            // Removing before adding keeps one subscription when the button is clicked repeatedly.
            _parentView.CoreWindow.Actual.OnboardingCtl.OnboardingCommand -= OnboardingCtl_OnboardingCommand;
            _parentView.CoreWindow.Actual.OnboardingCtl.OnboardingCommand += OnboardingCtl_OnboardingCommand;
            // Opens the DuoLink tutorial for the parent view's device and extended ids.
            _parentView.CoreWindow.MainWindow_ShowOnboarding(OnboardingTutorials.DuoLink, _parentView.DeviceId, _parentView.ExtendedId, null);
        }

        private void OnboardingCtl_OnboardingCommand(object sender, EventArgs e)
        {
            GarlanixTracer.TraceInformation("FnKeyDeviceListControl.OnboardingCtl_OnboardingCommand() - Start");

            // The direct cast expects OnboardingCommandEventArgs.
            var args = (Onboarding.OnboardingCommandEventArgs)e;
            var command = args.CommandArg;

            // Done, Settings and Back end the subscription; any other command leaves it in place.
            if (command == Onboarding.OnboardingCommandEnum.Done || command == Onboarding.OnboardingCommandEnum.Settings
                || command == Onboarding.OnboardingCommandEnum.Back)
            {
                _parentView.CoreWindow.Actual.OnboardingCtl.OnboardingCommand -= OnboardingCtl_OnboardingCommand;
                return;
            }
        }
    }
}
