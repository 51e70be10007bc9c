using System.Windows;

namespace FenleRix.Util
{
    /// <summary>
    /// A class designed to represent an optional value attribute in the settingsUI
    /// eg:
    ///         <xs:element minOccurs="0" maxOccurs="unbounded" name="option">
    ///	            <xs:complexType>
    ///		            <xs:attribute name="name" type="xs:string" use="required" />
    ///		            <xs:attribute name="value" type="xs:int" use="required" />
    ///	            </xs:complexType>
    ///         </xs:element>
    /// </summary>
    public class ObservableAttributeOption : DependencyObject
    {
        /// <summary>
        /// Registered under "AttributeName", the CLR property name, so bindings and the wrapper
        /// point at the same property.
        /// </summary>
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("AttributeName", typeof(string), typeof(ObservableAttributeOption), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to 0 until a value is set.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("AttributeValue", typeof(int), typeof(ObservableAttributeOption), new PropertyMetadata(0));

        /// <summary>
        /// Nullable, so null means the enabled state was never given, which is different from
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("AttributeIsEnabled", typeof(bool?), typeof(ObservableAttributeOption), new PropertyMetadata(null));

        // Name of the option
        public string AttributeName
        {
            // The wrapper only calls GetValue and SetValue, so values set through bindings or
            // styles are also seen here.
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        // Value of the option
        public int AttributeValue
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        // Whether or not the respective attribute is enabled or disabled
        public bool? AttributeIsEnabled
        {
            get { return (bool?)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>
        /// Parameterless constructor allows the option to be created from XAML.
        /// </summary>
        public ObservableAttributeOption()
        {
        }

        /// <summary>
        /// Sets all three properties in order; passing null for enabled leaves the state
        /// unspecified.
        /// </summary>
        public ObservableAttributeOption(string name, int value, bool? enabled) : this()
        {
            this.AttributeName = name;
            this.AttributeValue = value;
            this.AttributeIsEnabled = enabled;
        }
    }
}
