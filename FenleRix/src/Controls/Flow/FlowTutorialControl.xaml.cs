/*
 * Drives a four-slide tutorial overlay in which each slide is a grid holding a video, a fallback
 * image and caption text. StartTutorial builds the slide list from named XAML elements, points
 * each video at a per-device file when one exists, parks every slide off to the right, slides the
 * first one in and fades the overlay in. The Previous and Next buttons move the currentSlide
 * index. SetCurrentSlide then retargets the shared margin storyboards so the old slide leaves one
 * way while the new one enters from the other side. Closing plays the fade-out and transition-out
 * storyboards and empties the list, and the open flag is cleared only in TransitionOut_Completed.
 */
namespace FenleRix.Controls.Flow
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using FenleRix.Util;

    /// <summary>
    /// Groups the elements of one tutorial page; Container is the grid whose Margin is animated to
    /// move the page on and off screen.
    /// </summary>
    public class Slide
    {
        public System.Windows.Controls.Grid Container;
        public string text;
        public WPFMediaKit.DirectShow.Controls.MediaUriElement animation;
        public Image staticImage;
        /// <summary>
        /// Filled in by VideoSlide_MediaOpened once the video's length is known; it stays zero for
        /// a slide whose video never opens.
        /// </summary>
        public TimeSpan mediaDuration;
    }

	public partial class FlowTutorialControl : System.Windows.Controls.UserControl, INotifyPropertyChanged
	{
        public static readonly DependencyProperty DeviceUIProperty = DependencyProperty.Register("DeviceUI", typeof(IDeviceUI), typeof(FlowTutorialControl), new PropertyMetadata(null));

        public IDeviceUI DeviceUI
        {
            get
            {
                return (IDeviceUI)GetValue(DeviceUIProperty);
            }

            // PropertyChanged is raised only through this CLR setter, so a value set straight
            // through SetValue or a binding does not fire it.
            set
            {
                SetValue(DeviceUIProperty, value);
                OnPropertyChanged("DeviceUI");
            }
        }

        /// <summary>
        /// Set by StartTutorial and cleared by TransitionOut_Completed, and used by both
        /// StartTutorial and CloseWindow to ignore repeated calls.
        /// </summary>
        public static readonly DependencyProperty IsFlowTutorialOpenProperty = DependencyProperty.Register("IsFlowTutorialOpen", typeof(bool), typeof(FlowTutorialControl), new PropertyMetadata(false));
        public bool IsFlowTutorialOpen
        {
            get
            {
                return (bool)GetValue(IsFlowTutorialOpenProperty);
            }

            set
            {
                SetValue(IsFlowTutorialOpenProperty, value);
            }
        }

        /// <summary>
        /// Distance in pixels that slides travel; a slide parked off screen has Margin (1020, 0,
        /// -1020, 0) to the right or (-1020, 0, 1020, 0) to the left.
        /// </summary>
        private int _controlWidth = 1020;
        /// <summary>
        /// Converted to a media position each time a slide starts playing, so every video starts
        /// from this offset.
        /// </summary>
        private TimeSpan _lastMediaPosition = TimeSpan.Zero;
        /// <summary>
        /// previousSlide and currentSlide are indexes into slideList, and their order decides which
        /// way SetCurrentSlide animates.
        /// </summary>
        private int previousSlide = 0;
        private int currentSlide = 0;
        private List<Slide> slideList = new List<Slide>();
        private DispatcherTimer _videoPlaybackTimer;

        // Storyboard to display tutorial
        private Storyboard _slideFromRight;
        private Storyboard _slideToRight;
        private Storyboard _slideFromLeft;
        private Storyboard _slideToLeft;
        private Storyboard _showFlowButton;
        private Storyboard _hideFlowButton;

        // Tutorial transitions
        private Storyboard _tutorialTransitionIn;
        private Storyboard _tutorialTransitionOut;

        /// <summary>
        /// The Loaded handler is attached before InitializeComponent, and the control stays hidden
        /// until StartTutorial shows it.
        /// </summary>
        public FlowTutorialControl()
        {
            this.DataContext = this;
            this.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(FlowTutorialControl_Loaded));
            InitializeComponent();
            this.Visibility = Visibility.Hidden;            
        }

        /// <summary>
        /// DeviceUI must be set, here or through the property, before StartTutorial, because
        /// InitializeSlides reads DeviceUI.DeviceId to build the video paths.
        /// </summary>
        public FlowTutorialControl(IDeviceUI dev)
        {
            this.DataContext = this;
            this.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(FlowTutorialControl_Loaded));
            this.DeviceUI = dev;
            InitializeComponent();
            this.Visibility = Visibility.Hidden;
        }

        #region Video storyboard functions

        /// <summary>
        /// Builds the two opacity storyboards for EndGrid and the four margin storyboards; the
        /// margin animations have no target yet and are retargeted to a slide container before each
        /// Begin.
        /// </summary>
        private void InitializeStoryboards()
        {
            CubicEase easingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut };
            TimeSpan transitionDuration = TimeSpan.FromMilliseconds(600);


            _showFlowButton = new Storyboard();

            // Zero-length jump to full opacity delayed by 600 ms, which matches the slide
            // transition, so EndGrid appears after the last slide has finished moving in.
            DoubleAnimation doubleAnimation2 = new DoubleAnimation(0d, 1d, TimeSpan.FromMilliseconds(0d));
            doubleAnimation2.BeginTime = TimeSpan.FromMilliseconds(600d);
            Storyboard.SetTargetProperty(doubleAnimation2, new PropertyPath(Control.OpacityProperty));
            Storyboard.SetTarget(doubleAnimation2, EndGrid);
            _showFlowButton.Children.Add(doubleAnimation2);

            _hideFlowButton = new Storyboard();

            // Immediate fade to zero; its Completed handler then collapses EndGrid so it no longer
            // takes input.
            doubleAnimation2 = new DoubleAnimation(1d, 0d, TimeSpan.FromMilliseconds(0d));
            doubleAnimation2.BeginTime = TimeSpan.FromMilliseconds(0d);
            Storyboard.SetTargetProperty(doubleAnimation2, new PropertyPath(Control.OpacityProperty));
            Storyboard.SetTarget(doubleAnimation2, EndGrid);
            doubleAnimation2.Completed += HideEnableFlowButton_Completed;
            _hideFlowButton.Children.Add(doubleAnimation2);

            _slideFromRight = new Storyboard();
            
            // Moves a slide from one control width to the right to its resting position, with
            // cubic easing over 600 ms.
            ThicknessAnimation thicknessAnimation = new ThicknessAnimation(new Thickness(_controlWidth, 0, -_controlWidth, 0), 
                new Thickness(0, 0, 0, 0), transitionDuration);
            thicknessAnimation.BeginTime = TimeSpan.FromMilliseconds(0);
            thicknessAnimation.EasingFunction = easingFunction;
            Storyboard.SetTargetProperty(thicknessAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            _slideFromRight.Children.Add(thicknessAnimation);

            _slideToRight = new Storyboard();

            thicknessAnimation = new ThicknessAnimation(new Thickness(0, 0, 0, 0), new Thickness(_controlWidth, 0, -_controlWidth, 0),
                transitionDuration);
            thicknessAnimation.BeginTime = TimeSpan.FromMilliseconds(0);
            thicknessAnimation.EasingFunction = easingFunction;
            Storyboard.SetTargetProperty(thicknessAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            _slideToRight.Children.Add(thicknessAnimation);

            _slideFromLeft = new Storyboard();

            thicknessAnimation = new ThicknessAnimation(new Thickness(-_controlWidth, 0, _controlWidth, 0), new Thickness(0, 0, 0, 0),
                transitionDuration);
            thicknessAnimation.BeginTime = TimeSpan.FromMilliseconds(0);
            thicknessAnimation.EasingFunction = easingFunction;
            Storyboard.SetTargetProperty(thicknessAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            _slideFromLeft.Children.Add(thicknessAnimation);

            _slideToLeft = new Storyboard();

            thicknessAnimation = new ThicknessAnimation(new Thickness(0, 0, 0, 0), new Thickness(-_controlWidth, 0, _controlWidth, 0),
                transitionDuration);
            thicknessAnimation.BeginTime = TimeSpan.FromMilliseconds(0);
            thicknessAnimation.EasingFunction = easingFunction;
            Storyboard.SetTargetProperty(thicknessAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            _slideToLeft.Children.Add(thicknessAnimation);
        }

        private void HideEnableFlowButton_Completed(object sender, EventArgs e)
        {
            EndGrid.Visibility = Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// Replaces the list rather than emptying it, so the ItemsSource previously given to
        /// BubbleProgress keeps the old list object.
        /// </summary>
        private void ClearSlides()
        {
            slideList = new List<Slide>();
        }

        /// <summary>
        /// The order of the Add calls below fixes each slide's index, the number in its video file
        /// name and its place in BubbleProgress.
        /// </summary>
        private void InitializeSlides()
        {
            slideList = new List<Slide>();

            Slide slide1 = new Slide() {
                text = TryFindResource("Flow:TutorialSlide3") as string,
                animation = VideoSlide1,
                staticImage = MediaSlideImage1,
                Container = MediaSlideGrid1
            };

            Slide slide2 = new Slide() {
                text = TryFindResource("Flow:TutorialSlide1") as string,
                animation = VideoSlide2,
                staticImage = MediaSlideImage2,
                Container = MediaSlideGrid2
            };

            Slide slide3 = new Slide() {
                text = TryFindResource("Flow:TutorialSlide2") as string,
                animation = VideoSlide3,
                staticImage = MediaSlideImage3,
                Container = MediaSlideGrid3
            };

            Slide slide4 = new Slide()
            {
                text = TryFindResource("Flow:TutorialSlide4") as string,
                animation = VideoSlide4,
                staticImage = MediaSlideImage4,
                Container = MediaSlideGrid4
            };

            slideList.Add(slide1);
            slideList.Add(slide2);
            slideList.Add(slide3);
            slideList.Add(slide4);

            StringBuilder sb = new StringBuilder();
            // Builds a per-device prefix: the id is written in lowercase hex twice, so an id of
            // 255 gives a prefix ending in \ff\ff_.
            sb.Append(Calbelia.SpecialFolder.GetFolderPath(Calbelia.SpecialFolder.SpecialFolderId.DevicesLocation));
            sb.Append(String.Format("\\{0:x}\\{0:x}_", DeviceUI.DeviceId));

            int i = 1;
            foreach (Slide slide in slideList)
            {                
                // With the counter starting at 1, the first slide looks for
                // ...flow_introduction_1.wmv and the fourth for ...flow_introduction_4.wmv.
                string filename = String.Format("{0}flow_introduction_{1}.wmv", sb, i++);
                
                if (System.IO.File.Exists(filename))
                {
                    slide.animation.Source = new Uri(filename);
                    slide.animation.Visibility = Visibility.Visible;
                }
                else
                {
                    // Without a video file the slide shows its static image instead and the video
                    // element is collapsed.
                    slide.animation.Visibility = Visibility.Collapsed;
                    slide.staticImage.Visibility = Visibility.Visible;
                }
                
            }
            // Selecting index 0 and showing the first caption assumes currentSlide was reset to 0
            // beforehand, as StartTutorial does.
            BubbleProgress.ItemsSource = slideList;
            BubbleProgress.SelectedIndex = 0;
            SlideText.Text = slideList[currentSlide].text;
        }

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


        /// <summary>
        /// Storyboards are created here rather than in the constructor because the XAML resources
        /// and EndGrid must exist; until this runs all storyboard fields are null.
        /// </summary>
        private void FlowTutorialControl_Loaded(object sender, RoutedEventArgs e)
        {            
            _tutorialTransitionIn = TutorialGrid.TryFindResource("TutorialTransitionInStoryboard") as Storyboard;
            _tutorialTransitionOut = TutorialGrid.TryFindResource("TutorialTransitionOutStoryboard") as Storyboard;
            InitializeStoryboards();
        }

        /// <summary>
        /// Hides Previous on the first slide and Next on the last; on the last slide EndGrid is
        /// made visible and faded in, and on any other slide it is hidden again.
        /// </summary>
        private void UpdateButtons()
        {
            if (currentSlide == 0)
            {
                PreviousButton.Visibility = Visibility.Hidden;                
            }
            else
            {
                PreviousButton.Visibility = Visibility.Visible;
            }

            if (currentSlide == (slideList.Count - 1))
            {
                NextButton.Visibility = Visibility.Hidden;

                // The null checks let this run before the Loaded handler has built the EndGrid
                // storyboards.
                if (_showFlowButton != null)
                {
                    EndGrid.Visibility = Visibility.Visible;
                    _showFlowButton.Begin();
                }
            }
            else
            {
                NextButton.Visibility = Visibility.Visible;

                if (_hideFlowButton != null)
                {
                    _hideFlowButton.Begin();
                }
            }
        }

        /// <summary>
        /// Updates caption, buttons and bubble selection for currentSlide, animates the move from
        /// previousSlide, then restarts the current slide's video.
        /// </summary>
        private void SetCurrentSlide()
        {
            // An empty list, as left by ClearSlides after closing, makes this do nothing.
            if (slideList.Count == 0)
                return;

            UpdateButtons();
            SlideText.Text = slideList[currentSlide].text;
            Grid previousContainer = slideList[previousSlide].Container;
            Grid currentContainer = slideList[currentSlide].Container;
            WPFMediaKit.DirectShow.Controls.MediaUriElement currMedia = slideList[currentSlide].animation;

            // Moving forward: the old slide exits to the left and the new one enters from the
            // right, for example going from index 1 to 2.
            if (previousSlide < currentSlide)
            {
                foreach (AnimationTimeline animationTimeline in _slideToLeft.Children)
                {
                    Storyboard.SetTarget(animationTimeline, previousContainer);
                }
                _slideToLeft.Begin();

                foreach(AnimationTimeline animationTimeline in _slideFromRight.Children)
                {
                    Storyboard.SetTarget(animationTimeline, currentContainer);
                }
                _slideFromRight.Begin();
            }
            else if(previousSlide == currentSlide)
            {
                // With equal indexes there is no old slide to move out, so only the current slide
                // enters from the left.
                foreach (AnimationTimeline animationTimeline in _slideFromLeft.Children)
                {
                    Storyboard.SetTarget(animationTimeline, currentContainer);
                }
                _slideFromLeft.Begin();
            }
            else
            {
                // Moving back: the old slide exits to the right and the new one enters from the
                // left.
                foreach (AnimationTimeline animationTimeline in _slideToRight.Children)
                {
                    Storyboard.SetTarget(animationTimeline, previousContainer);
                }
                _slideToRight.Begin();

                foreach (AnimationTimeline animationTimeline in _slideFromLeft.Children)
                {
                    Storyboard.SetTarget(animationTimeline, currentContainer);
                }
                _slideFromLeft.Begin();
            }
            
            // TotalSeconds is truncated to whole seconds before being scaled to 100-nanosecond
            // units, so 2.7 s becomes 2 and then 20,000,000.
            currMedia.MediaPosition = (Int64)_lastMediaPosition.TotalSeconds * 10000000;
            currMedia.Play();

            BubbleProgress.SelectedIndex = currentSlide;
        }

        /// <summary>
        /// Neither this nor NextAnimation checks the range; they depend on UpdateButtons hiding the
        /// button at each end of the list.
        /// </summary>
        private void PreviousAnimation()
        {
            previousSlide = currentSlide;
            --currentSlide;
            SetCurrentSlide();
        }

        private void NextAnimation()
        {
            previousSlide = currentSlide;
            ++currentSlide;
            SetCurrentSlide();
        }

        /// <summary>
        /// Does nothing unless the tutorial is open; the Visibility change comes later, in
        /// FadeOutStoryboard_Completed.
        /// </summary>
        private void CloseWindow()
        {
            if (!IsFlowTutorialOpen)
                return;

            if (_tutorialTransitionOut != null)
            {
                _tutorialTransitionOut.Begin();

            }
            Storyboard fadeOutStoryboard = TutorialContainerGrid.TryFindResource("FadeOutStoryboard") as Storyboard;
            fadeOutStoryboard.Begin();
            // Emptying the list here makes any later SetCurrentSlide a no-op until StartTutorial
            // builds the slides again.
            ClearSlides();            
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {            
            PreviousAnimation();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {            
            NextAnimation();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {                        
            CloseWindow();
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Closes the tutorial first, then turns Flow on in the device's settings, reports the
        /// change and starts discovery.
        /// </summary>
        private void EnableFlowSwitch_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
            DeviceUI.Actual.GlobalFlowSettings.IsFlowEnabled = true;
            DeviceUI.Actual.IsFlowEnabledChange(true);
            DeviceUI.Actual.StartFlowDiscovery();
        }

        /// <summary>
        /// Parks every slide container off screen to the right, then slides the current one in from
        /// the right.
        /// </summary>
        private void ResetSlides()
        {
            // Gives only a target Margin with zero duration, so the jump starts from whatever
            // margin a slide currently has.
            Storyboard moveRightStoryboard = new Storyboard();
            ThicknessAnimation thicknessAnimation = new ThicknessAnimation(new Thickness(_controlWidth, 0, -_controlWidth, 0),
                TimeSpan.FromMilliseconds(0));
            thicknessAnimation.BeginTime = TimeSpan.FromMilliseconds(0);
            Storyboard.SetTargetProperty(thicknessAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            moveRightStoryboard.Children.Add(thicknessAnimation);

            foreach (Slide slide in slideList)
            {
                foreach (AnimationTimeline animationTimeline in moveRightStoryboard.Children)
                {
                    Storyboard.SetTarget(animationTimeline, slide.Container);
                }
                // Begin is called once per slide, after retargeting, so each container gets its
                // own copy of the jump.
                moveRightStoryboard.Begin();
            }

            foreach (AnimationTimeline animationTimeline in _slideFromRight.Children)
            {
                Storyboard.SetTarget(animationTimeline, slideList[currentSlide].Container);
            }
            _slideFromRight.Begin();
        }

        /// <summary>
        /// Order matters: the slides must be built before ResetSlides and UpdateButtons use
        /// slideList, and ResetSlides needs the storyboards created by the Loaded handler.
        /// </summary>
        public void StartTutorial()
        {
            // A second call while the tutorial is open, including during the transition out, is
            // ignored.
            if (IsFlowTutorialOpen)
                return;

            IsFlowTutorialOpen = true;
            previousSlide = 0;
            currentSlide = 0;
            InitializeSlides();            
            ResetSlides();            
            UpdateButtons();

            Storyboard fadeInStoryboard = TutorialContainerGrid.TryFindResource("FadeInStoryboard") as Storyboard;
            fadeInStoryboard.Begin();
            this.Visibility = Visibility.Visible;
            
            // Starts the first video here because ResetSlides only moves containers and does not
            // call SetCurrentSlide.
            WPFMediaKit.DirectShow.Controls.MediaUriElement currMedia = slideList[currentSlide].animation;
            currMedia.MediaPosition = (Int64)_lastMediaPosition.TotalSeconds * 10000000;
            currMedia.Play();

            TutorialShade.Visibility = Visibility.Visible;
            TutorialLayer.Visibility = Visibility.Visible;
                        
            if(_tutorialTransitionIn != null)
            {
                _tutorialTransitionIn.Begin();

            }
        }
        
        /// <summary>
        /// Hides the shade and layer and clears the open flag, after which StartTutorial can run
        /// again.
        /// </summary>
        private void TransitionOut_Completed(object sender, EventArgs e)
        {
            TutorialShade.Visibility = Visibility.Hidden;
            TutorialLayer.Visibility = Visibility.Hidden;
            IsFlowTutorialOpen = false;
        }

        /// <summary>
        /// Finds the slide that owns the sender video and stores its duration; a sender found in no
        /// slide, for example after ClearSlides, is ignored.
        /// </summary>
        private void VideoSlide_MediaOpened(object sender, RoutedEventArgs e)
        {            
            Slide item = slideList.FirstOrDefault(x => x.animation.Equals((WPFMediaKit.DirectShow.Controls.MediaUriElement)sender));
            if (item != null)
            {
                // MediaDuration is passed to the TimeSpan tick constructor, so it is read as a
                // count of 100-nanosecond units.
                item.mediaDuration = new TimeSpan(item.animation.MediaDuration);
            }
        }
    }
}
