/*
 * Declares a toggle button type and registers a corner-radius attached property on it that any
 * element can get or set, defaulting to 3 on every corner.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace FenleRix.Controls
{
    public class NonZoomButton : ToggleButton
    {
        /// <summary>
        /// Because this is attached, any DependencyObject can carry Radius through GetRadius and
        /// SetRadius, not only NonZoomButton.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.RegisterAttached("Radius", typeof(CornerRadius), typeof(NonZoomButton), new PropertyMetadata(new CornerRadius(3.0)));

        public static CornerRadius GetRadius(DependencyObject obj)
        {
            return (CornerRadius)obj.GetValue(RadiusProperty);
        }

        public static void SetRadius(DependencyObject obj, CornerRadius value)
        {
            obj.SetValue(RadiusProperty, value);
        }
    }
}
