/*
 * A toggle button that defines three attached properties (an image, a corner radius and a
 * highlight thickness), each with static get and set accessors that read or write the value on any
 * DependencyObject. Unset reads return the registered defaults: a uniform radius of 3, a thickness
 * of 2.0, and null for the image.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace FenleRix.Controls
{
    public class ZoomButton : ToggleButton
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.RegisterAttached("ImageSource", typeof(BitmapImage), typeof(ZoomButton));

        public static readonly DependencyProperty RadiusProperty = DependencyProperty.RegisterAttached("Radius", typeof(CornerRadius), typeof(ZoomButton), new PropertyMetadata(new CornerRadius(3)));

        /// <summary>
        /// The default is written 2.0 because the metadata default must match the registered double
        /// type; an int literal would fail at registration.
        /// </summary>
        public static readonly DependencyProperty HilightThicknessProperty = DependencyProperty.RegisterAttached("HilightThickness", typeof(double), typeof(ZoomButton), new PropertyMetadata(2.0));

        public static BitmapImage GetImageSource(DependencyObject obj)
        {
            return (BitmapImage)obj.GetValue(ImageSourceProperty);
        }

        public static void SetImageSource(DependencyObject obj, BitmapImage value)
        {
            obj.SetValue(ImageSourceProperty, value);
        }

        public static CornerRadius GetRadius(DependencyObject obj)
        {
            return (CornerRadius)obj.GetValue(RadiusProperty);
        }

        public static void SetRadius(DependencyObject obj, CornerRadius value)
        {
            obj.SetValue(RadiusProperty, value);
        }

        public static double GetHilightThickness(DependencyObject obj)
        {
            // The unboxing cast holds because WPF rejects stored values that are not double.
            return (double)obj.GetValue(HilightThicknessProperty);
        }

        public static void SetHilightThickness(DependencyObject obj, double value)
        {
            obj.SetValue(HilightThicknessProperty, value);
        }
    }
}
