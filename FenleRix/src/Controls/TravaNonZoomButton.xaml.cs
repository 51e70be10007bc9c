/*
 * Declares a ToggleButton subclass whose only addition is an attached CornerRadius property,
 * Radius, defaulting to 0.5 on each corner, which any element can carry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace FenleRix.Controls
{
    /// <summary>
    /// Toggle button with an attachable corner radius
    /// </summary>
    public class TravaNonZoomButton : ToggleButton
    {
        #region Radius
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.RegisterAttached(
                "Radius",
                typeof(CornerRadius),
                typeof(TravaNonZoomButton),
                new PropertyMetadata(new CornerRadius(0.5))
                );

        /// <summary>
        /// Gets the corner radius
        /// </summary>
        public static CornerRadius GetRadius(DependencyObject obj)
        {
            // Returns the registered default of 0.5 on each corner when no value has been set on
            // the element.
            return (CornerRadius)obj.GetValue(RadiusProperty);
        }

        public static void SetRadius(DependencyObject obj, CornerRadius value)
        {
            obj.SetValue(RadiusProperty, value);
        }
        #endregion Radius
    }
}
