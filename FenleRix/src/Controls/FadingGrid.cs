/*
 * Fades a Grid in and out with one Storyboard on its Opacity, tracking its target state in
 * IsShowing and whether a storyboard runs in _isAnimating. Every FadeIn or FadeOut first cancels
 * any running storyboard, so the latest call always wins and repeated calls restart the fade. Show
 * and Hide set the end state at once. The Completed handlers call KillCurrentAnimation and then
 * set the final Opacity, and for a fade-out Visibility.Hidden, as plain values.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace FenleRix.Controls
{
    public class FadingGrid : Grid
    {
        /// <summary>
        /// Both default to 250 ms; Delay is applied only to fade-ins.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(FadingGrid), new PropertyMetadata(TimeSpan.FromMilliseconds(250)));
        public static readonly DependencyProperty DelayProperty = DependencyProperty.Register("Delay", typeof(TimeSpan), typeof(FadingGrid), new PropertyMetadata(TimeSpan.FromMilliseconds(250)));
        public static readonly DependencyProperty IsShowingProperty = DependencyProperty.Register("IsShowing", typeof(bool), typeof(FadingGrid), new PropertyMetadata(false));

        private bool _isAnimating;
        private Storyboard _currentStoryboard;


        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public TimeSpan Delay
        {
            get { return (TimeSpan)GetValue(DelayProperty); }
            set { SetValue(DelayProperty, value); }
        }

        public bool IsShowing
        {
            get { return (bool)GetValue(IsShowingProperty); }
            set { SetValue(IsShowingProperty, value); }
        }

        /// <summary>
        /// Sets no initial state, so IsShowing stays false while the grid keeps its default opacity
        /// and visibility.
        /// </summary>
        public FadingGrid()
        {
        }

        public void Show()
        {
            if (_isAnimating)
                KillCurrentAnimation();

            Opacity = 1;
            Visibility = Visibility.Visible;
            IsShowing = true;
        }

        public void Hide()
        {
            if (_isAnimating)
                KillCurrentAnimation();

            Opacity = 0;
            Visibility = Visibility.Hidden;
            IsShowing = false;
        }

        public void FadeIn()
        {
            // Unlike FadingBorder, there is no IsShowing check here, so calling this again
            // restarts the fade from the current opacity.
            if (_isAnimating)
                KillCurrentAnimation();

            // Visible at once, so the grid takes up layout and hit-testing during Delay while its
            // opacity does not change yet.
            Visibility = Visibility.Visible;

            _isAnimating = true;

            _currentStoryboard = new Storyboard();
            _currentStoryboard.Completed += FadeIn_Completed;

            //fade in
            var doubleAnimation = new DoubleAnimation(1, Duration);
            // With the defaults the opacity starts rising 250 ms after the call and reaches 1 at
            // 500 ms, starting from whatever opacity the grid has.
            doubleAnimation.BeginTime = Delay;
            Storyboard.SetTarget(doubleAnimation, this);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UIElement.OpacityProperty));
            _currentStoryboard.Children.Add(doubleAnimation);

            _currentStoryboard.Begin();
            IsShowing = true;
        }

        void FadeIn_Completed(object sender, EventArgs e)
        {
            // The storyboard is removed first, so Opacity is set again here to keep the value of
            // 1.
            KillCurrentAnimation();
            Opacity = 1;
        }

        public void FadeOut()
        {
            if (_isAnimating)
                KillCurrentAnimation();

            _isAnimating = true;

            _currentStoryboard = new Storyboard();
            _currentStoryboard.Completed += FadeOut_Completed;

            //fade out
            var doubleAnimation = new DoubleAnimation(0, Duration);
            // No BeginTime is set, so the fade-out starts at once and lasts Duration.
            Storyboard.SetTarget(doubleAnimation, this);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UIElement.OpacityProperty));
            _currentStoryboard.Children.Add(doubleAnimation);

            _currentStoryboard.Begin();
            IsShowing = false;
        }

        void FadeOut_Completed(object sender, EventArgs e)
        {
            // Hidden is applied only now, so the grid stays in view while its opacity falls.
            KillCurrentAnimation();
            Opacity = 0;
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Needs a non-null _currentStoryboard; it is called only while _isAnimating is true or
        /// from a Completed handler, and it removes both handlers because it does not know which
        /// fade is running.
        /// </summary>
        private void KillCurrentAnimation()
        {
            _currentStoryboard.Stop();

            _currentStoryboard.Completed -= FadeIn_Completed;
            _currentStoryboard.Completed -= FadeOut_Completed;

            _currentStoryboard.Remove();
            _currentStoryboard = null;
            _isAnimating = false;
        }
    }
}
