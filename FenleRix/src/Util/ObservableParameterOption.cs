using System;
using System.Windows;

namespace FenleRix.Util
{
    /// <summary>
    /// A class designed to represent an optional value attribute in the settingsUI
    /// eg:
    ///       <xs:element minOccurs="0" maxOccurs="unbounded" name="option">
    ///	        <xs:complexType>
    ///		        <xs:attribute name="name" type="xs:string" use="required" />
    ///		        <xs:attribute name="value" type="xs:string" use="required" />
    ///	        </xs:complexType>
    ///       </xs:element>
    /// </summary>
    public class ObservableParameterOption : DependencyObject
    {
        /// <summary>
        /// Registered as "Name", the CLR property name; renaming one without the other breaks
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty NameProperty =
             DependencyProperty.Register("Name", typeof(string), typeof(ObservableParameterOption), new PropertyMetadata(String.Empty));

        /// <summary>
        /// Value is kept as a string, unlike the int value used by ObservableAttributeOption.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(ObservableParameterOption), new PropertyMetadata(String.Empty));

        /// <summary>
        /// Null keeps the enabled state unspecified, which differs from an explicit false.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool?), typeof(ObservableParameterOption), new PropertyMetadata(null));

        // Name of the option
        public string Name
        {
            // Reads go through the dependency property store, so values from bindings are returned
            // here too.
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        // Value of the option
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        // Whether or not the respective attribute is enabled or disabled
        public bool? IsEnabled
        {
            get { return (bool?)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>
        /// Parameterless constructor kept for XAML and for the chained constructor below.
        /// </summary>
        public ObservableParameterOption()
        {

        }

        /// <summary>
        /// Chains to the parameterless constructor, then sets name, value and enabled state.
        /// </summary>
        public ObservableParameterOption(string name, string value, bool? enabled) : this()
        {
            this.Name = name;
            this.Value = value;
            this.IsEnabled = enabled;
        }
    }
}
