/*
 * Negates a boolean for WPF bindings, so a true source value shows as false on the target; only
 * the forward direction is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FenleRix.Util
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding to a non-boolean target property throws instead of converting.
            if (targetType != typeof(Boolean))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
