/*
 * Shows one of two stacked buttons through a clipping grid: the add-device button when no device
 * is active or the only active device is this control's own, and otherwise the your-devices
 * button. The choice comes from comparing CoreUI's active device list with DeviceUI.DeviceId.
 * SetButtonState(true) measures both buttons and pins their widths, and SetupAnimations, run on
 * Loaded, builds four storyboards from those widths. CheckDeviceButtonState later plays an
 * animated storyboard when the choice flips. A switch slides DeviceButtonPanel up or down by 40
 * units while ClippingGrid's width moves to the visible button's width, and the tab stops follow
 * the visible button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using FenleRix.Util;
using LanbeTro;

namespace FenleRix.Controls
{
    /// <summary>
    /// Interaction logic for AddYourDevicesButton.xaml
    /// </summary>
    public partial class AddYourDevicesButton
    {
        /// <summary>
        /// Measured widths of the add-device and your-devices buttons. They are filled only by
        /// SetButtonState(true) and stay 0 until then, and SetupAnimations copies whatever values
        /// they hold when it runs.
        /// </summary>
        double _desiredWidthTop = 0;
        double _desiredWidthBottom = 0;

        /// <summary>
        /// Animated (anim…) and zero-duration (imm…) transitions to each button. All four stay null
        /// until the first Loaded, and SetButtonState and CheckDeviceButtonState set properties
        /// directly while they are null.
        /// </summary>
        Storyboard _animToInitialButton = null;
        Storyboard _animToSecondButton = null;
        Storyboard _immToInitialButton = null;
        Storyboard _immToSecondButton = null;

        /// <summary>
        /// Both dependency properties are registered without a change callback, so PropertyChanged
        /// is raised only when the CLR setter is used, not when a binding or SetValue writes the
        /// value directly.
        /// </summary>
        public static readonly DependencyProperty CoreUIProperty = DependencyProperty.Register("CoreUI", typeof(ICoreUI), typeof(AddYourDevicesButton), new PropertyMetadata(null, null));

        public ICoreUI CoreUI
        {
            get
            {
                return (ICoreUI)GetValue(CoreUIProperty);
            }
            set
            {
                SetValue(CoreUIProperty, value);
                OnPropertyChanged("CoreUI");
            }
        }

        public static readonly DependencyProperty DeviceUIProperty = DependencyProperty.Register("DeviceUI", typeof(IDeviceUI), typeof(AddYourDevicesButton), new PropertyMetadata(null, null));

        public IDeviceUI DeviceUI
        {
            get
            {
                return (IDeviceUI)GetValue(DeviceUIProperty);
            }
            set
            {
                SetValue(DeviceUIProperty, value);
                OnPropertyChanged("DeviceUI");
            }
        }

        /// <summary>
        /// True while the add-device button is the chosen one. CheckDeviceButtonState compares each
        /// new choice against it, so a storyboard plays only when the choice flips.
        /// </summary>
        bool _isShowingTopButton = true;

        public AddYourDevicesButton()
        {
            // DataContext is set before InitializeComponent so that bindings in the XAML resolve
            // against this control's own properties.
            DataContext = this;
            AddHandler(LoadedEvent, new RoutedEventHandler(AddYourDevicesButton_Loaded));
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the XAML is loaded before CoreUI and
        /// DeviceUI are assigned.
        /// </summary>
        public AddYourDevicesButton(ICoreUI core, IDeviceUI dev) : this()
        {
            CoreUI = core;
            DeviceUI = dev;
        }

        /// <summary>
        /// Loaded can fire again when the control is re-added to the visual tree, and each time the
        /// storyboards are rebuilt from the current measured widths.
        /// </summary>
        void AddYourDevicesButton_Loaded(object sender, RoutedEventArgs e)
        {
            SetupAnimations();
        }

        private void SetupAnimations()
        {
            // Runs while the storyboards from any earlier Loaded are still in place. On the first
            // load they are null, so this call sets ClippingGrid.Width and the panel margin
            // directly.
            SetButtonState();

            EasingFunctionBase theEase = new CubicEase() { EasingMode = EasingMode.EaseInOut };
            // Decides the timing order from the widths. A width change toward a wider button
            // starts at 0 ms, and one toward a narrower button starts at 450 ms, late in the 600
            // ms slide. Example: top 120 and bottom 80 give true, so going to the bottom slides
            // from 150 to 750 ms and narrows from 450 to 750 ms.
            bool topToBottom = _desiredWidthTop > _desiredWidthBottom;

            _animToInitialButton = new Storyboard();

            // Must stay the first child of the storyboard, because CheckDeviceButtonState casts
            // Children[0] to DoubleAnimation to log its target width.
            DoubleAnimation animToInitialWidth = new DoubleAnimation(_desiredWidthTop, TimeSpan.FromMilliseconds(300));
            animToInitialWidth.BeginTime = TimeSpan.FromMilliseconds(topToBottom ? 0 : 450);
            animToInitialWidth.EasingFunction = theEase;
            Storyboard.SetTarget(animToInitialWidth, ClippingGrid);
            Storyboard.SetTargetProperty(animToInitialWidth, new PropertyPath(FrameworkElement.WidthProperty));
            _animToInitialButton.Children.Add(animToInitialWidth);

            // Zero margin puts the add-device button inside the clipped area. The slide lasts 600
            // ms and starts at 0 or 150 ms, so it ends at 600 or 750 ms.
            ThicknessAnimation animToInitialMargin = new ThicknessAnimation(new Thickness(0, 0, 0, 0), TimeSpan.FromMilliseconds(600));
            animToInitialMargin.BeginTime = TimeSpan.FromMilliseconds(topToBottom ? 0 : 150);
            animToInitialMargin.EasingFunction = theEase;
            Storyboard.SetTarget(animToInitialMargin, DeviceButtonPanel);
            Storyboard.SetTargetProperty(animToInitialMargin, new PropertyPath(FrameworkElement.MarginProperty));
            _animToInitialButton.Children.Add(animToInitialMargin);

            // Tab stops switch at 0 ms, so from the first frame Tab reaches the incoming button
            // and skips the outgoing one.
            BooleanAnimationUsingKeyFrames animToInitialTabStopTop = new BooleanAnimationUsingKeyFrames();
            DiscreteBooleanKeyFrame keyFrameTabStopTop = new DiscreteBooleanKeyFrame(true, TimeSpan.FromMilliseconds(0));
            animToInitialTabStopTop.KeyFrames.Add(keyFrameTabStopTop);
            Storyboard.SetTarget(animToInitialTabStopTop, AddDeviceButton);
            Storyboard.SetTargetProperty(animToInitialTabStopTop, new PropertyPath(Control.IsTabStopProperty));
            _animToInitialButton.Children.Add(animToInitialTabStopTop);

            BooleanAnimationUsingKeyFrames animToInitialTabStopBottom = new BooleanAnimationUsingKeyFrames();
            DiscreteBooleanKeyFrame keyFrameTabStopBottom = new DiscreteBooleanKeyFrame(false, TimeSpan.FromMilliseconds(0));
            animToInitialTabStopBottom.KeyFrames.Add(keyFrameTabStopBottom);
            Storyboard.SetTarget(animToInitialTabStopBottom, YourDevicesButton);
            Storyboard.SetTargetProperty(animToInitialTabStopBottom, new PropertyPath(Control.IsTabStopProperty));
            _animToInitialButton.Children.Add(animToInitialTabStopBottom);

            // Disables the whole control from 0 ms and re-enables it at 750 ms, the latest end
            // time of the width animation (450+300) and the margin animation (150+600), so neither
            // button can be clicked mid-transition.
            BooleanAnimationUsingKeyFrames animToInitialIsEnabled = new BooleanAnimationUsingKeyFrames();
            DiscreteBooleanKeyFrame keyFrameIsEnabled1 = new DiscreteBooleanKeyFrame(false, TimeSpan.FromMilliseconds(0));
            animToInitialIsEnabled.KeyFrames.Add(keyFrameIsEnabled1);
            DiscreteBooleanKeyFrame keyFrameIsEnabled2 = new DiscreteBooleanKeyFrame(true, TimeSpan.FromMilliseconds(750));
            animToInitialIsEnabled.KeyFrames.Add(keyFrameIsEnabled2);
            Storyboard.SetTarget(animToInitialIsEnabled, this);
            Storyboard.SetTargetProperty(animToInitialIsEnabled, new PropertyPath(IsEnabledProperty));
            _animToInitialButton.Children.Add(animToInitialIsEnabled);


            // Mirror of the storyboard above: width goes to the bottom button's width, the margin
            // slides the panel up, the tab stops are reversed, and the 750 ms disable window is
            // the same.
            _animToSecondButton = new Storyboard();

            DoubleAnimation animToSecondWidth = new DoubleAnimation(_desiredWidthBottom, TimeSpan.FromMilliseconds(300));
            animToSecondWidth.BeginTime = TimeSpan.FromMilliseconds(topToBottom ? 450 : 0);
            animToSecondWidth.EasingFunction = theEase;
            Storyboard.SetTarget(animToSecondWidth, ClippingGrid);
            Storyboard.SetTargetProperty(animToSecondWidth, new PropertyPath(FrameworkElement.WidthProperty));
            _animToSecondButton.Children.Add(animToSecondWidth);

            // A top margin of -40 shifts the panel up by 40 units and brings the lower button into
            // the clipped area. The same value appears in the immediate storyboard and in
            // SetButtonState, and all three must match.
            ThicknessAnimation animToSecondMargin = new ThicknessAnimation(new Thickness(0, -40, 0, 0), TimeSpan.FromMilliseconds(600));
            animToSecondMargin.BeginTime = TimeSpan.FromMilliseconds(topToBottom ? 150 : 0);
            animToSecondMargin.EasingFunction = theEase;
            Storyboard.SetTarget(animToSecondMargin, DeviceButtonPanel);
            Storyboard.SetTargetProperty(animToSecondMargin, new PropertyPath(FrameworkElement.MarginProperty));
            _animToSecondButton.Children.Add(animToSecondMargin);

            animToInitialTabStopTop = new BooleanAnimationUsingKeyFrames();
            keyFrameTabStopTop = new DiscreteBooleanKeyFrame(false, TimeSpan.FromMilliseconds(0));
            animToInitialTabStopTop.KeyFrames.Add(keyFrameTabStopTop);
            Storyboard.SetTarget(animToInitialTabStopTop, AddDeviceButton);
            Storyboard.SetTargetProperty(animToInitialTabStopTop, new PropertyPath(Control.IsTabStopProperty));
            _animToSecondButton.Children.Add(animToInitialTabStopTop);

            animToInitialTabStopBottom = new BooleanAnimationUsingKeyFrames();
            keyFrameTabStopBottom = new DiscreteBooleanKeyFrame(true, TimeSpan.FromMilliseconds(0));
            animToInitialTabStopBottom.KeyFrames.Add(keyFrameTabStopBottom);
            Storyboard.SetTarget(animToInitialTabStopBottom, YourDevicesButton);
            Storyboard.SetTargetProperty(animToInitialTabStopBottom, new PropertyPath(Control.IsTabStopProperty));
            _animToSecondButton.Children.Add(animToInitialTabStopBottom);

            animToInitialIsEnabled = new BooleanAnimationUsingKeyFrames();
            keyFrameIsEnabled1 = new DiscreteBooleanKeyFrame(false, TimeSpan.FromMilliseconds(0));
            animToInitialIsEnabled.KeyFrames.Add(keyFrameIsEnabled1);
            keyFrameIsEnabled2 = new DiscreteBooleanKeyFrame(true, TimeSpan.FromMilliseconds(750));
            animToInitialIsEnabled.KeyFrames.Add(keyFrameIsEnabled2);
            Storyboard.SetTarget(animToInitialIsEnabled, this);
            Storyboard.SetTargetProperty(animToInitialIsEnabled, new PropertyPath(IsEnabledProperty));
            _animToSecondButton.Children.Add(animToInitialIsEnabled);


            // Zero-duration versions with no IsEnabled track, used by SetButtonState to jump to a
            // state without motion. At zero duration the easing and begin times have no visible
            // effect.
            _immToInitialButton = new Storyboard();

            animToInitialWidth = new DoubleAnimation(_desiredWidthTop, TimeSpan.FromMilliseconds(0));
            animToInitialWidth.BeginTime = TimeSpan.FromMilliseconds(0);
            animToInitialWidth.EasingFunction = theEase;
            Storyboard.SetTarget(animToInitialWidth, ClippingGrid);
            Storyboard.SetTargetProperty(animToInitialWidth, new PropertyPath(FrameworkElement.WidthProperty));
            _immToInitialButton.Children.Add(animToInitialWidth);

            animToInitialMargin = new ThicknessAnimation(new Thickness(0, 0, 0, 0), TimeSpan.FromMilliseconds(0));
            animToInitialMargin.BeginTime = TimeSpan.FromMilliseconds(0);
            animToInitialMargin.EasingFunction = theEase;
            Storyboard.SetTarget(animToInitialMargin, DeviceButtonPanel);
            Storyboard.SetTargetProperty(animToInitialMargin, new PropertyPath(FrameworkElement.MarginProperty));
            _immToInitialButton.Children.Add(animToInitialMargin);

            animToInitialTabStopTop = new BooleanAnimationUsingKeyFrames();
            keyFrameTabStopTop = new DiscreteBooleanKeyFrame(true, TimeSpan.FromMilliseconds(0));
            animToInitialTabStopTop.KeyFrames.Add(keyFrameTabStopTop);
            Storyboard.SetTarget(animToInitialTabStopTop, AddDeviceButton);
            Storyboard.SetTargetProperty(animToInitialTabStopTop, new PropertyPath(Control.IsTabStopProperty));
            _immToInitialButton.Children.Add(animToInitialTabStopTop);

            animToInitialTabStopBottom = new BooleanAnimationUsingKeyFrames();
            keyFrameTabStopBottom = new DiscreteBooleanKeyFrame(false, TimeSpan.FromMilliseconds(0));
            animToInitialTabStopBottom.KeyFrames.Add(keyFrameTabStopBottom);
            Storyboard.SetTarget(animToInitialTabStopBottom, YourDevicesButton);
            Storyboard.SetTargetProperty(animToInitialTabStopBottom, new PropertyPath(Control.IsTabStopProperty));
            _immToInitialButton.Children.Add(animToInitialTabStopBottom);


            _immToSecondButton = new Storyboard();

            animToSecondWidth = new DoubleAnimation(_desiredWidthBottom, TimeSpan.FromMilliseconds(0));
            animToSecondWidth.BeginTime = TimeSpan.FromMilliseconds(0);
            animToSecondWidth.EasingFunction = theEase;
            Storyboard.SetTarget(animToSecondWidth, ClippingGrid);
            Storyboard.SetTargetProperty(animToSecondWidth, new PropertyPath(FrameworkElement.WidthProperty));
            _immToSecondButton.Children.Add(animToSecondWidth);

            animToSecondMargin = new ThicknessAnimation(new Thickness(0, -40, 0, 0), TimeSpan.FromMilliseconds(0));
            animToSecondMargin.BeginTime = TimeSpan.FromMilliseconds(0);
            animToSecondMargin.EasingFunction = theEase;
            Storyboard.SetTarget(animToSecondMargin, DeviceButtonPanel);
            Storyboard.SetTargetProperty(animToSecondMargin, new PropertyPath(FrameworkElement.MarginProperty));
            _immToSecondButton.Children.Add(animToSecondMargin);

            animToInitialTabStopTop = new BooleanAnimationUsingKeyFrames();
            keyFrameTabStopTop = new DiscreteBooleanKeyFrame(false, TimeSpan.FromMilliseconds(0));
            animToInitialTabStopTop.KeyFrames.Add(keyFrameTabStopTop);
            Storyboard.SetTarget(animToInitialTabStopTop, AddDeviceButton);
            Storyboard.SetTargetProperty(animToInitialTabStopTop, new PropertyPath(Control.IsTabStopProperty));
            _immToSecondButton.Children.Add(animToInitialTabStopTop);

            animToInitialTabStopBottom = new BooleanAnimationUsingKeyFrames();
            keyFrameTabStopBottom = new DiscreteBooleanKeyFrame(true, TimeSpan.FromMilliseconds(0));
            animToInitialTabStopBottom.KeyFrames.Add(keyFrameTabStopBottom);
            Storyboard.SetTarget(animToInitialTabStopBottom, YourDevicesButton);
            Storyboard.SetTargetProperty(animToInitialTabStopBottom, new PropertyPath(Control.IsTabStopProperty));
            _immToSecondButton.Children.Add(animToInitialTabStopBottom);
        }

        /// <summary>
        /// Recomputes the choice from the active device list and sets the tab stops directly,
        /// without moving the panel. Does nothing while CoreUI or DeviceUI is null. Example: two
        /// active devices give false, so only the your-devices button is a tab stop.
        /// </summary>
        public void UpdateButtonTabState()
        {
            if (CoreUI == null || DeviceUI == null)
                return;

            var deviceStatuses = CoreUI.Actual.GetActiveDeviceList();
            _isShowingTopButton = deviceStatuses.Count == 0 || (deviceStatuses.Count == 1 && DeviceUI.DeviceId == deviceStatuses[0].DeviceId);

            AddDeviceButton.IsTabStop = _isShowingTopButton;
            YourDevicesButton.IsTabStop = !_isShowingTopButton;
        }

        public void SetButtonState()
        {
            SetButtonState(false);
        }

        /// <summary>
        /// With firstRender true, forces a layout pass so that ActualWidth is current, stores both
        /// measured widths, and pins each button's Width to its measured value, keeping the buttons
        /// at the widths the storyboards animate to.
        /// </summary>
        public void SetButtonState(bool firstRender)
        {
            if (firstRender)
            {
                DeviceButtonPanel.UpdateLayout();
                _desiredWidthTop = AddDeviceButton.ActualWidth;
                _desiredWidthBottom = YourDevicesButton.ActualWidth;
                AddDeviceButton.Width = _desiredWidthTop;
                YourDevicesButton.Width = _desiredWidthBottom;
            }

            // Measurement happens before this check, so widths are captured even when CoreUI or
            // DeviceUI is not yet set.
            if (CoreUI == null || DeviceUI == null)
            {
                return;
            }

            var deviceStatuses = CoreUI.Actual.GetActiveDeviceList();
            _isShowingTopButton = deviceStatuses.Count == 0 || (deviceStatuses.Count == 1 && DeviceUI.DeviceId == deviceStatuses[0].DeviceId);
            AddDeviceButton.IsTabStop = _isShowingTopButton;
            YourDevicesButton.IsTabStop = !_isShowingTopButton;

            // Before the first Loaded the storyboards are null and the state is applied directly.
            // Once they exist, the state goes through the immediate storyboards, because with the
            // default HoldEnd fill an animated value outranks a local one.
            if (_immToInitialButton == null || _immToSecondButton == null)
            {
                ClippingGrid.Width = _isShowingTopButton ? _desiredWidthTop : _desiredWidthBottom;
                DeviceButtonPanel.Margin = _isShowingTopButton ? new Thickness(0, 0, 0, 0) : new Thickness(0, -40, 0, 0);
            }
            else if (_isShowingTopButton)
            {
                _immToInitialButton.Begin();
            }
            else
            {
                _immToSecondButton.Begin();
            }
        }

        /// <summary>
        /// Plays the animated storyboard only when the computed choice differs from
        /// _isShowingTopButton. Before the storyboards exist, it calls SetButtonState instead.
        /// </summary>
        public void CheckDeviceButtonState()
        {
            if (CoreUI != null && CoreUI.IsEnumerating) return; // We shouldn't check while enumerating or the Add Devices button will be wrong.
            if (CoreUI == null || DeviceUI == null)
            {
                return;
            }

            var deviceStatuses = CoreUI.Actual.GetActiveDeviceList();
            // Same rule as SetButtonState. For example, one active device whose DeviceId equals
            // DeviceUI.DeviceId keeps the add-device button, while one different device, or any
            // two devices, switch to your-devices.
            if (deviceStatuses.Count == 0 || (deviceStatuses.Count == 1 && DeviceUI.DeviceId == deviceStatuses[0].DeviceId))
            {
                if (!_isShowingTopButton)
                {
                    if (_animToInitialButton != null)
                    {                        
                        // Logs DeviceId in hex and the target width read from Children[0], the
                        // width animation added first in SetupAnimations.
                        GarlanixTracer.TraceInformation(string.Format("{0:x} - Animating to Add Device button width {1}", this.DeviceUI.DeviceId, ((DoubleAnimation)_animToInitialButton.Children[0]).To));
                        _animToInitialButton.Begin();
                        // The flag is set right after Begin rather than on completion, so a call
                        // made during the 750 ms transition already sees the new state.
                        _isShowingTopButton = true;
                    }
                    else
                    {
                        // Without storyboards, SetButtonState recomputes the choice, updates
                        // _isShowingTopButton itself and applies the state directly.
                        SetButtonState();
                    }
                }
            }
            else if (_isShowingTopButton)
            {
                if (_animToSecondButton != null)
                {
                    GarlanixTracer.TraceInformation(string.Format("{0:x} - Animating to Your Devices button width {1}", this.DeviceUI.DeviceId, ((DoubleAnimation)_animToSecondButton.Children[0]).To));
                    _animToSecondButton.Begin();
                    _isShowingTopButton = false;
                    // Re-reads the device list and also sets the tab stops as local values.
                    UpdateButtonTabState();
                }
                else
                {
                    SetButtonState();
                }
            }
        }

        /// <summary>
        /// Both click handlers forward the original sender and args to DeviceUI, and do nothing
        /// while DeviceUI is null.
        /// </summary>
        void AddDevice_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceUI == null)
                return;
            DeviceUI.AddRemoveDevice_Click(sender, e);
        }

        void YourDevicesButton_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceUI == null)
                return;
            DeviceUI.YourDevicesButton_Click(sender, e);
        }
        #region PropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only from the CoreUI and DeviceUI setters.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
