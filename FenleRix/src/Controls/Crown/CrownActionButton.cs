/*
 * Extends ToggleButton with attached properties, each with a static getter and setter, for
 * selected text, an animation object, the animation's offset and whether the animation is shown.
 * The button sets its own DataContext to itself, so bindings without an explicit source resolve
 * against the button.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace FenleRix.Controls.Crown
{
    public class CrownActionButton : ToggleButton
    {
        /// <summary>
        /// Registered as attached, so it can be set on any DependencyObject, not only this button;
        /// the default is an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty SelectedTextProperty =
            DependencyProperty.RegisterAttached("SelectedText", typeof(string), typeof(CrownActionButton), new PropertyMetadata(""));

        public static string GetSelectedText(DependencyObject obj) { return (string)obj.GetValue(SelectedTextProperty); }
        public static void SetSelectedText(DependencyObject obj, string value) { obj.SetValue(SelectedTextProperty, value); }

        /// <summary>
        /// Typed as object with no change callback, so any value is stored and nothing in this
        /// class reacts when it changes.
        /// </summary>
        public static readonly DependencyProperty CrownAnimationProperty =
            DependencyProperty.RegisterAttached("CrownAnimation", typeof(object), typeof(CrownActionButton), new PropertyMetadata((PropertyChangedCallback)null));

        public static object GetCrownAnimation(DependencyObject obj) { return obj.GetValue(CrownAnimationProperty); }
        public static void SetCrownAnimation(DependencyObject obj, object value) { obj.SetValue(CrownAnimationProperty, value); }

        /// <summary>
        /// Defaults to Thickness(20, -68, 0, 0): 20 units from the left and 68 units upward, with
        /// no right or bottom margin.
        /// </summary>
        public static readonly DependencyProperty AnimationPositionDistanceProperty =
            DependencyProperty.RegisterAttached("AnimationPositionDistance", typeof(Thickness), typeof(CrownActionButton), new PropertyMetadata(new Thickness(20, -68, 0, 0)));

        public static Thickness GetAnimationPositionDistance(DependencyObject obj) { return (Thickness)obj.GetValue(AnimationPositionDistanceProperty); }
        public static void SetAnimationPositionDistance(DependencyObject obj, Thickness value) { obj.SetValue(AnimationPositionDistanceProperty, value); }

        /// <summary>
        /// Defaults to false, so the animation counts as hidden until set.
        /// </summary>
        public static readonly DependencyProperty IsAnimationVisibleProperty =
           DependencyProperty.RegisterAttached("IsAnimationVisible", typeof(bool), typeof(CrownActionButton), new PropertyMetadata(false));

        public static bool GetIsAnimationVisible(DependencyObject obj) { return (bool)obj.GetValue(IsAnimationVisibleProperty); }
        public static void SetIsAnimationVisible(DependencyObject obj, bool value) { obj.SetValue(IsAnimationVisibleProperty, value); }

        public CrownActionButton()
        {
            // Replaces any inherited DataContext; a DataContext assigned later by the consumer
            // overrides this one.
            DataContext = this;
        }
    }
}
