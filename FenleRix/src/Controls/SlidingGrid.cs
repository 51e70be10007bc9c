/*
 * Animates a Grid into and out of view by fading its Opacity, sliding its Margin, or both, and can
 * also show or hide it at once. Each public call first cancels any running storyboard through
 * KillCurrentAnimation, then builds a new Storyboard that targets this grid and keeps it in
 * _currentStoryboard while _isAnimating is true. A matching Completed handler runs when the
 * storyboard finishes; it clears the storyboard and writes the final Opacity, Margin or Visibility
 * as plain values. IsShowing is updated when a call starts, not when its animation ends.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;

namespace FenleRix.Controls
{

    internal class SlidingGrid : Grid
    {

        #region Members

        /// <summary>
        /// True only while _currentStoryboard holds a running storyboard; every public method
        /// checks it before calling KillCurrentAnimation, which needs a non-null storyboard.
        /// </summary>
        private bool _isAnimating;
        private Storyboard _currentStoryboard;

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(SlidingGrid), new PropertyMetadata(TimeSpan.FromMilliseconds(250)));
        public static readonly DependencyProperty DelayProperty = DependencyProperty.Register("Delay", typeof(TimeSpan), typeof(SlidingGrid), new PropertyMetadata(TimeSpan.FromMilliseconds(250)));
        public static readonly DependencyProperty SlideInDirectionProperty = DependencyProperty.Register("SlideInDirection", typeof(SlideDirections), typeof(SlidingGrid), new PropertyMetadata(SlideDirections.Right));
        public static readonly DependencyProperty SlideOutDirectionProperty = DependencyProperty.Register("SlideOutDirection", typeof(SlideDirections), typeof(SlidingGrid), new PropertyMetadata(SlideDirections.Left));
        /// <summary>
        /// This default CubicEase is one instance held in the metadata, so every SlidingGrid that
        /// does not set its own EasingFunction shares the same object.
        /// </summary>
        public static readonly DependencyProperty EasingFunctionProperty = DependencyProperty.Register("EasingFunction", typeof(IEasingFunction), typeof(SlidingGrid), new PropertyMetadata(new CubicEase()));
        public static readonly DependencyProperty EasingModeProperty = DependencyProperty.Register("EasingMode", typeof(EasingMode), typeof(SlidingGrid), new PropertyMetadata(EasingMode.EaseInOut));
        public static readonly DependencyProperty FadeWithSlideProperty = DependencyProperty.Register("FadeWithSlide", typeof(bool), typeof(SlidingGrid), new PropertyMetadata(true));

        /// <summary>
        /// Set to true by Show, FadeIn and SlideIn and to false by Hide, FadeOut and SlideOut at
        /// the moment they are called, so it reports the target state even while an animation is
        /// still running.
        /// </summary>
        public static readonly DependencyProperty IsShowingProperty = DependencyProperty.Register("IsShowing", typeof(bool), typeof(SlidingGrid), new PropertyMetadata(false));

        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the animation duration for all animations. Default is 250 milliseconds.
        /// </summary>
        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(SlidingGrid.DurationProperty); }
            set { SetValue(SlidingGrid.DurationProperty, value); }
        }

        /// <summary>
        /// Gets/sets the amount of delay to use before playing animations.
        /// </summary>
        public TimeSpan Delay
        {
            get { return (TimeSpan)GetValue(SlidingGrid.DelayProperty); }
            set { SetValue(SlidingGrid.DelayProperty, value); }
        }

        /// <summary>
        /// Gets/sets the direction the control will slide into view when animating.
        /// </summary>
        public SlideDirections SlideInDirection
        {
            get { return (SlideDirections)GetValue(SlidingGrid.SlideInDirectionProperty); }
            set { SetValue(SlidingGrid.SlideInDirectionProperty, value); }
        }

        /// <summary>
        /// Gets/sets the direction the control will slide out of view when animating.
        /// </summary>
        public SlideDirections SlideOutDirection
        {
            get { return (SlideDirections)GetValue(SlidingGrid.SlideOutDirectionProperty); }
            set { SetValue(SlidingGrid.SlideOutDirectionProperty, value); }
        }

        public IEasingFunction EasingFunction
        {
            get { return (IEasingFunction)GetValue(SlidingGrid.EasingFunctionProperty); }
            set { SetValue(SlidingGrid.EasingFunctionProperty, value); }
        }

        public EasingMode EasingMode
        {
            get { return (EasingMode)GetValue(SlidingGrid.EasingModeProperty); }
            set { SetValue(SlidingGrid.EasingModeProperty, value); }
        }

        public bool FadeWithSlide
        {
            get { return (bool)GetValue(SlidingGrid.FadeWithSlideProperty); }
            set { SetValue(SlidingGrid.FadeWithSlideProperty, value); }
        }

        /// <summary>
        /// Gets whether the grid has been SlidIn or FadedIn 
        /// </summary>
        public bool IsShowing
        {
            get { return (bool)GetValue(SlidingGrid.IsShowingProperty); }
            set { SetValue(SlidingGrid.IsShowingProperty, value); }
        }
       

        #endregion

        #region Methods

        public void Show()
        {
            // Cancelling first keeps a running fade or slide from overwriting the Opacity and
            // Visibility set here.
            if (_isAnimating)
                KillCurrentAnimation();

            this.Opacity = 1;
            this.Visibility = Visibility.Visible;

            IsShowing = true;
        }

        public void Hide()
        {
            if (_isAnimating)
                KillCurrentAnimation();

            this.Opacity = 0;
            this.Visibility = Visibility.Collapsed;

            IsShowing = false;
        }

        public void FadeIn()
        {
            if (_isAnimating)
                KillCurrentAnimation();

            // The grid must be Visible before the fade starts or the Opacity change could not be
            // seen; the animation goes from the current Opacity to 1, so a grid already at 1 shows
            // no fade.
            this.Visibility = Visibility.Visible;

            _isAnimating = true;
            _currentStoryboard = new Storyboard();
            _currentStoryboard.Completed += FadeIn_Completed;

            DoubleAnimation opacityAni = new DoubleAnimation(1, Duration);
            // FadeIn waits Delay before changing Opacity, while FadeOut sets no BeginTime and
            // starts at once.
            opacityAni.BeginTime = Delay;

            Storyboard.SetTarget(opacityAni, this);
            Storyboard.SetTargetProperty(opacityAni, new PropertyPath(Grid.OpacityProperty));
            _currentStoryboard.Children.Add(opacityAni);

            _currentStoryboard.Begin();

            IsShowing = true;
        }

        /// <summary>
        /// KillCurrentAnimation stops and removes the storyboard, which drops the animated value,
        /// so Opacity is written again here to keep the faded-in result.
        /// </summary>
        private void FadeIn_Completed(object sender, EventArgs e)
        {
            KillCurrentAnimation();

            this.Opacity = 1;
        }

        public void FadeOut()
        {
            if (_isAnimating)
                KillCurrentAnimation();

            _isAnimating = true;
            _currentStoryboard = new Storyboard();
            _currentStoryboard.Completed += FadeOut_Completed;

            DoubleAnimation opacityAni = new DoubleAnimation(0, Duration);

            Storyboard.SetTarget(opacityAni, this);
            Storyboard.SetTargetProperty(opacityAni, new PropertyPath(Grid.OpacityProperty));
            _currentStoryboard.Children.Add(opacityAni);

            _currentStoryboard.Begin();

            IsShowing = false;
        }

        private void FadeOut_Completed(object sender, EventArgs e)
        {
            KillCurrentAnimation();

            this.Opacity = 0;
            // Collapsing after the fade, rather than before it, keeps the grid on screen until it
            // has reached Opacity 0.
            this.Visibility = Visibility.Collapsed;
        }

        public void SlideIn()
        {
            SlideIn(this.SlideInDirection);
        }

        public void SlideIn(SlideDirections dir)
        {
            if (_isAnimating)
                KillCurrentAnimation();

            // Visibility goes to Visible at once, even though Delay may hold back both animations.
            this.Visibility = Visibility.Visible;

            _isAnimating = true;
            _currentStoryboard = new Storyboard();
            _currentStoryboard.Completed += SlideIn_Completed;

            if (this.FadeWithSlide)
            {
                DoubleAnimation opacityAni = new DoubleAnimation(1, Duration);
                opacityAni.BeginTime = Delay;

                Storyboard.SetTarget(opacityAni, this);
                Storyboard.SetTargetProperty(opacityAni, new PropertyPath(Grid.OpacityProperty));
                _currentStoryboard.Children.Add(opacityAni);
            }

            // The start margin puts the grid one full Height or Width outside its place, on the
            // side it comes from: with Height 200 and Down, the margin starts at (0,-200,0,0) and
            // ends at 0, so the grid moves downward into place. Any other direction value gives a
            // zero margin and no movement.
            Thickness start = (dir == SlideDirections.Down)
                ? new Thickness(0, Height * -1, 0, 0)
                : (dir == SlideDirections.Up)
                    ? new Thickness(0, Height, 0, 0)
                    : (dir == SlideDirections.Left)
                        ? new Thickness(Width * -1, 0, 0, 0)
                        : (dir == SlideDirections.Right)
                            ? new Thickness(Width, 0, 0, 0)
                            : new Thickness(0);

            Thickness end = new Thickness(0);

            ThicknessAnimation slideInAni = new ThicknessAnimation(start, end, Duration);
            slideInAni.BeginTime = Delay;

            Storyboard.SetTarget(slideInAni, this);
            Storyboard.SetTargetProperty(slideInAni, new PropertyPath(Grid.MarginProperty));
            _currentStoryboard.Children.Add(slideInAni);

            _currentStoryboard.Begin();

            IsShowing = true;
        }

        /// <summary>
        /// Margin and Opacity are written again because removing the storyboard drops their
        /// animated values.
        /// </summary>
        private void SlideIn_Completed(object sender, EventArgs e)
        {
            KillCurrentAnimation();

            this.Opacity = 1;
            this.Margin = new Thickness(0);
        }

        public void SlideOut()
        {
            SlideOut(this.SlideOutDirection);
        }

        public void SlideOut(SlideDirections dir)
        {
            if (_isAnimating)
                KillCurrentAnimation();

            _isAnimating = true;
            _currentStoryboard = new Storyboard();
            _currentStoryboard.Completed += SlideOut_Completed;

            // The fade-out starts at the same moment as the slide; neither animation here has a
            // BeginTime, so Delay is not used when sliding out.
            if (this.FadeWithSlide)
            {
                DoubleAnimation opacityAni = new DoubleAnimation(0, Duration);

                Storyboard.SetTarget(opacityAni, this);
                Storyboard.SetTargetProperty(opacityAni, new PropertyPath(Grid.OpacityProperty));
                _currentStoryboard.Children.Add(opacityAni);
            }

            // Compared with SlideIn, Up and Down swap signs here because this is where the grid
            // ends up: Up moves it to a top margin of minus Height, above its place, and Down to
            // plus Height.
            Thickness end = (dir == SlideDirections.Up)
                ? new Thickness(0, Height * -1, 0, 0)
                : (dir == SlideDirections.Down)
                    ? new Thickness(0, Height, 0, 0)
                    : (dir == SlideDirections.Left)
                        ? new Thickness(Width * -1, 0, 0, 0)
                        : (dir == SlideDirections.Right)
                            ? new Thickness(Width, 0, 0, 0)
                            : new Thickness(0);

            // Only a target value is given, so the slide starts from whatever Margin the grid has
            // now, including a value partway through a slide that was just cancelled.
            ThicknessAnimation slideOutAni = new ThicknessAnimation(end, Duration);

            Storyboard.SetTarget(slideOutAni, this);
            Storyboard.SetTargetProperty(slideOutAni, new PropertyPath(Grid.MarginProperty));
            _currentStoryboard.Children.Add(slideOutAni);

            _currentStoryboard.Begin();

            IsShowing = false;
        }

        private void SlideOut_Completed(object sender, EventArgs e)
        {
            KillCurrentAnimation();

            this.Opacity = 0;
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stops and removes the storyboard and detaches all four Completed handlers, so a
        /// cancelled animation never runs its completion code later. It must only be called while
        /// _currentStoryboard is not null, which the _isAnimating checks in the callers ensure.
        /// </summary>
        private void KillCurrentAnimation()
        {
            _currentStoryboard.Stop();
            _currentStoryboard.Completed -= FadeIn_Completed;
            _currentStoryboard.Completed -= FadeOut_Completed;
            _currentStoryboard.Completed -= SlideIn_Completed;
            _currentStoryboard.Completed -= SlideOut_Completed;
            _currentStoryboard.Remove();
            _currentStoryboard = null;
            _isAnimating = false;
        }

        #endregion

    }

}
