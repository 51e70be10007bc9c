namespace FenleRix.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// A panel that fades its child in and out on <see cref="FadingStackPanel.FadeIn"/> and <see cref="FadingStackPanel.FadeOut"/> calls respectively
    /// </summary>
    internal class FadingStackPanel : StackPanel
    {
        /// <summary>
        /// Length of both fade animations; defaults to 250 ms when not set.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
            "Duration", typeof(TimeSpan), typeof(FadingStackPanel), new PropertyMetadata(TimeSpan.FromMilliseconds(250)));

        /// <summary>
        /// Only the fade-in waits this long before starting; the fade-out never applies it.
        /// </summary>
        public static readonly DependencyProperty DelayProperty = DependencyProperty.Register(
            "Delay", typeof(TimeSpan), typeof(FadingStackPanel), new PropertyMetadata(TimeSpan.FromMilliseconds(250)));

        /// <summary>
        /// Flips as soon as a fade starts, so a binding sees the target state before the animation
        /// finishes.
        /// </summary>
        public static readonly DependencyProperty IsShowingProperty =
            DependencyProperty.Register("IsShowing", typeof(bool), typeof(FadingStackPanel), new PropertyMetadata(false));

        private bool _isAnimating;

        private Storyboard _currentStoryboard;

        public TimeSpan Duration
        {
            get { return (TimeSpan)this.GetValue(DurationProperty); }
            set { this.SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Specifies animation delay
        /// </summary>
        public TimeSpan Delay
        {
            get { return (TimeSpan)this.GetValue(DelayProperty); }
            set { this.SetValue(DelayProperty, value); }
        }

        /// <summary>
        /// Proxy for visibility to help with MVVM bindings
        /// </summary>
        public bool IsShowing
        {
            get { return (bool)this.GetValue(IsShowingProperty); }
            set { this.SetValue(IsShowingProperty, value); }
        }
        
        /// <summary>
        /// Opacity go to max
        /// Visibility go to visible
        /// Don't animate
        /// </summary>
        public void Show()
        {
            // Stopping a running fade first keeps its Completed handler from later overriding the
            // opacity and visibility set here.
            if (_isAnimating)
            {
                this.KillCurrentAnimation();
            }

            this.Opacity = 1;
            this.Visibility = Visibility.Visible;
            this.IsShowing = true;
        }

        /// <summary>
        /// Opacity go to min
        /// Visibility go to collapsed
        /// Don't animate
        /// </summary>
        public void Hide()
        {
            if (_isAnimating)
            {
                this.KillCurrentAnimation();
            }

            this.Opacity = 0;
            this.Visibility = Visibility.Collapsed;
            this.IsShowing = false;
        }

        /// <summary>
        /// Opacity go to max
        /// Visibility go to visible
        /// Animate fade-in and past delay
        /// </summary>
        public void FadeIn()
        {
            if (_isAnimating)
            {
                this.KillCurrentAnimation();
            }

            // it has to be visible to see the fade-in
            this.Visibility = Visibility.Visible;

            _isAnimating = true;
            _currentStoryboard = new Storyboard();
            _currentStoryboard.Completed += this.FadeIn_Completed;
                        
            // Animates from the current opacity to 1, so an interrupted fade-out resumes from
            // wherever it was.
            DoubleAnimation animation = new DoubleAnimation(1, this.Duration);
            animation.BeginTime = this.Delay;
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
            _currentStoryboard.Children.Add(animation);
            _currentStoryboard.Begin();

            this.IsShowing = true;
        }

        /// <summary>
        /// Handles setting opacity
        /// </summary>
        private void FadeIn_Completed(object sender, EventArgs e)
        {
            // Removing the storyboard clears its hold on Opacity; the local value set next is then
            // the one that sticks.
            this.KillCurrentAnimation();
            this.Opacity = 1;
        }

        /// <summary>
        /// Opacity go to min
        /// Visibility stays unchanged
        /// Animate fade-out and wait for confirmation
        /// </summary>
        public void FadeOut()
        {
            // Visibility stays as is until the fade finishes; a panel collapsed from the start
            // just animates unseen.
            if (_isAnimating)
            {
                this.KillCurrentAnimation();
            }

            _isAnimating = true;
            _currentStoryboard = new Storyboard();
            _currentStoryboard.Completed += this.FadeOut_Completed;
            
            DoubleAnimation animation = new DoubleAnimation(0, this.Duration);
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
            _currentStoryboard.Children.Add(animation);
            _currentStoryboard.Begin();

            this.IsShowing = false;
        }

        /// <summary>
        /// Handles setting visibility
        /// </summary>
        private void FadeOut_Completed(object sender, EventArgs e)
        {
            // Collapsing only after the fade lets the fade-out be seen, and then frees the layout
            // space.
            this.KillCurrentAnimation();
            this.Opacity = 0;
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Cleanup current storyboard and flags
        /// </summary>
        private void KillCurrentAnimation()
        {
            // Only called while _isAnimating is set, so the storyboard is never null here. Both
            // handlers are detached because the caller may not know which fade is running.
            _currentStoryboard.Stop();
            _currentStoryboard.Completed -= this.FadeIn_Completed;
            _currentStoryboard.Completed -= this.FadeOut_Completed;
            _currentStoryboard.Remove();
            _currentStoryboard = null;
            _isAnimating = false;
        }
    }
}
