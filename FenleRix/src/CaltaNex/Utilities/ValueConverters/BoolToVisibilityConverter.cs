using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace CaltaNex.Utilities.ValueConverters
{
    /// <summary>
    /// Turns true into Visible and anything else into Collapsed. ProvideValue returns the instance
    /// itself, so the converter can be written inline as a markup extension in a binding.
    /// </summary>
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public class BoolToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
