/*
 * Fades a Border in and out by running a Storyboard on its Opacity, and on fade-in also on its
 * Visibility, while IsShowing records the state the element is heading to. FadeIn and FadeOut
 * start animations; their Completed handlers call KillCurrentAnimation and then fix the final
 * Opacity and Visibility as plain values. Show and Hide jump straight to the end state and cancel
 * any running animation. _isAnimating and _type record what is running, so a call can cancel an
 * animation going the other way, and visibility changes can wait until an animation has ended.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace FenleRix.Controls
{
    class FadingBorder : Border
    {
        /// <summary>
        /// Each timing defaults to 250 ms, so with the defaults a fade-in waits 250 ms, then goes
        /// from opacity 0 to 1 by 500 ms after the call.
        /// </summary>
        public static readonly DependencyProperty InDurationProperty = DependencyProperty.Register("InDuration", typeof(TimeSpan), typeof(FadingBorder), new PropertyMetadata(TimeSpan.FromMilliseconds(250)));
        public static readonly DependencyProperty InDelayProperty = DependencyProperty.Register("InDelay", typeof(TimeSpan), typeof(FadingBorder), new PropertyMetadata(TimeSpan.FromMilliseconds(250)));
        public static readonly DependencyProperty OutDurationProperty = DependencyProperty.Register("OutDuration", typeof(TimeSpan), typeof(FadingBorder), new PropertyMetadata(TimeSpan.FromMilliseconds(250)));
        public static readonly DependencyProperty OutDelayProperty = DependencyProperty.Register("OutDelay", typeof(TimeSpan), typeof(FadingBorder), new PropertyMetadata(TimeSpan.FromMilliseconds(250)));
        /// <summary>
        /// Set at the start of a fade, not at its end, so it is true during the whole of a fade-in.
        /// </summary>
        public static readonly DependencyProperty IsShowingProperty = DependencyProperty.Register("IsShowing", typeof(bool), typeof(FadingBorder), new PropertyMetadata(false));
        public static readonly DependencyProperty HideVisibilityTypeProperty = DependencyProperty.Register("HideVisibilityType", typeof(Visibility), typeof(FadingBorder), new PropertyMetadata(Visibility.Hidden, OnHideVisibilityTypeChanged));

        /// <summary>
        /// True from the start of a fade until KillCurrentAnimation runs; while true,
        /// _currentStoryboard is non-null.
        /// </summary>
        private bool _isAnimating;
        private Storyboard _currentStoryboard;
        /// <summary>
        /// Which fade is running (In or Out), or None once KillCurrentAnimation has run.
        /// </summary>
        private FadingBorderAnimationTypes _type;

        public TimeSpan InDuration
        {
            get { return (TimeSpan)GetValue(InDurationProperty); }
            set { SetValue(InDurationProperty, value); }
        }

        public TimeSpan InDelay
        {
            get { return (TimeSpan)GetValue(InDelayProperty); }
            set { SetValue(InDelayProperty, value); }
        }

        public TimeSpan OutDuration
        {
            get { return (TimeSpan)GetValue(OutDurationProperty); }
            set { SetValue(OutDurationProperty, value); }
        }

        public TimeSpan OutDelay
        {
            get { return (TimeSpan)GetValue(OutDelayProperty); }
            set { SetValue(OutDelayProperty, value); }
        }

        public bool IsShowing
        {
            get { return (bool)GetValue(IsShowingProperty); }
            set { SetValue(IsShowingProperty, value); }
        }

        /// <summary>
        /// The visibility value this visual element should take when it is faded out.
        /// </summary>
        public Visibility HideVisibilityType
        {
            get { return (Visibility)GetValue(HideVisibilityTypeProperty); }
            set
            {
                // Visibility is applied only when the element is at rest and hidden; otherwise
                // FadeOut_Completed or Hide applies the new value later.
                SetValue(HideVisibilityTypeProperty, value);
                //sufficieintly delayed, but don't fuss with the visibility type of this element until the animation is finished...otherwise we break it. 
                if (!_isAnimating && !IsShowing)
                    Visibility = value;
            }
        }

        /// <summary>
        /// Runs for every change of the value, including those from XAML, bindings or SetValue that
        /// skip the CLR setter above.
        /// </summary>
        private static void OnHideVisibilityTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var border = (FadingBorder)d;
            //don't fuss with the visibility type of this element until the animation is finished
            if (!border._isAnimating && !border.IsShowing)
                border.Visibility = (Visibility)e.NewValue;
        }

        public FadingBorder()
        {
            // Starts hidden: opacity 0, Visibility set to HideVisibilityType, IsShowing false.
            Hide();
        }

        public void Show()
        {
            // Cancelling first keeps a running storyboard's Completed handler from later
            // overwriting the values set here.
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
            Visibility = HideVisibilityType;
            IsShowing = false;
        }

        public void FadeIn()
        {
            //if we are in the middle of an animation and it's not the type we need to do, we need to kill it...gonna be better this way and ensure tis ok to fuss w/ visibility type
            if (_isAnimating && FadingBorderAnimationTypes.In != _type)
                KillCurrentAnimation();
            // A fade-out has already set IsShowing to false, so after it is cancelled the fade-in
            // goes on; a fade-in already running keeps IsShowing true and is left alone.
            if (IsShowing)
                return;
            _isAnimating = true;
            _type = FadingBorderAnimationTypes.In;

            _currentStoryboard = new Storyboard();
            _currentStoryboard.Completed += FadeIn_Completed;

            //fade in
            var doubleAnimation = new DoubleAnimation(1, InDuration);
            // The opacity animation has only a target value, so it starts from the current opacity
            // and holds it until InDelay has passed.
            doubleAnimation.BeginTime = InDelay;
            Storyboard.SetTarget(doubleAnimation, this);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UIElement.OpacityProperty));
            _currentStoryboard.Children.Add(doubleAnimation);

            //set visibility...we have to use the delay to make this make sense
            var visibilityAnimation = new ObjectAnimationUsingKeyFrames();
            visibilityAnimation.KeyFrames = new ObjectKeyFrameCollection();
            // Visibility switches to Visible exactly when the opacity animation starts, so the
            // element stays hidden during the delay.
            visibilityAnimation.KeyFrames.Add(new DiscreteObjectKeyFrame(Visibility.Visible, InDelay));
            Storyboard.SetTarget(visibilityAnimation, this);
            Storyboard.SetTargetProperty(visibilityAnimation, new PropertyPath(UIElement.VisibilityProperty));
            _currentStoryboard.Children.Add(visibilityAnimation);

            _currentStoryboard.Begin();
            IsShowing = true;
        }

        void FadeIn_Completed(object sender, EventArgs e)
        {
            // Removing the storyboard drops its animated values, so the final Visibility and
            // Opacity are set again here as plain values.
            KillCurrentAnimation();
            Visibility = Visibility.Visible;
            Opacity = 1;
        }

        public void FadeOut()
        {
            // Cancels a fade-in before going the other way; the IsShowing check below then sees
            // false and goes on, since a fade-in sets it to true.
            if (_isAnimating && FadingBorderAnimationTypes.Out != _type)
                KillCurrentAnimation();

            if (!IsShowing)
            {
                // Also reached by a second FadeOut while one is running: Hide cancels it and hides
                // at once.
                Hide();
                return;
            }

            _isAnimating = true;
            _type = FadingBorderAnimationTypes.Out;

            _currentStoryboard = new Storyboard();
            _currentStoryboard.Completed += FadeOut_Completed;

            //fade out
            var doubleAnimation = new DoubleAnimation(0, OutDuration);
            // No visibility animation is used; the element stays visible until FadeOut_Completed
            // applies HideVisibilityType.
            doubleAnimation.BeginTime = OutDelay;
            Storyboard.SetTarget(doubleAnimation, this);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UIElement.OpacityProperty));
            _currentStoryboard.Children.Add(doubleAnimation);
          
            _currentStoryboard.Begin();
            IsShowing = false;
        }

        void FadeOut_Completed(object sender, EventArgs e)
        {
            // Setting Visibility only after the fade ends keeps the element on screen while its
            // opacity falls.
            KillCurrentAnimation();
            Opacity = 0;
            Visibility = HideVisibilityType;
        }

        /// <summary>
        /// Needs a non-null _currentStoryboard, so callers call it only while _isAnimating is true
        /// or from a Completed handler.
        /// </summary>
        private void KillCurrentAnimation()
        {
            _currentStoryboard.Stop();

            // Both handlers are removed because this method does not know which fade it is
            // stopping.
            _currentStoryboard.Completed -= FadeIn_Completed;
            _currentStoryboard.Completed -= FadeOut_Completed;

            _currentStoryboard.Remove();
            _currentStoryboard = null;
            // Passing null clears any opacity animation on the element, so its local Opacity value
            // shows again.
            this.BeginAnimation(UIElement.OpacityProperty, null);
            _isAnimating = false;

            _type = FadingBorderAnimationTypes.None;
        }

    }
}
