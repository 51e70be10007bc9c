/*
 * XAML markup extension that gives markup the underlying integer value of an enum member instead
 * of the enum itself.
 */
using System;
using System.Windows.Markup;

namespace FenleRix.Util
{
    public class EnumToIntExtension : MarkupExtension
    {
        public object EnumValue { get; set; }

        public EnumToIntExtension(object enumValue)
        {
            this.EnumValue = enumValue;
        }

        public override object ProvideValue(IServiceProvider provider)
        {
            if (this.EnumValue != null && this.EnumValue is Enum)
            {
                return Convert.ToInt32(this.EnumValue);
            }
            // Null or non-enum arguments give -1.
            return -1;
        }
    }
}
