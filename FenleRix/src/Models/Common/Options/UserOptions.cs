/*
 * Serializable user options: a root <useroptions> holding a repeated <useroption name=… value=…>
 * list. Values live in WPF dependency properties, so they can be data-bound and must be used on
 * the thread that created the object, while XmlSerializer reads and writes them through the CLR
 * property wrappers.
 */
namespace FenleRix.Models.Common.Options
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Xml.Serialization;

    [XmlRoot("useroptions", IsNullable = false)]
    public class GlobalOptions : DependencyObject
    {
        /// <summary>
        /// The default is null, so UserOptions stays null until it is assigned or deserialized; no
        /// empty list is created.
        /// </summary>
        public static readonly DependencyProperty UserOptionsProperty =
            DependencyProperty.Register("UserOptions", typeof(List<UserOption>), typeof(GlobalOptions), new PropertyMetadata(null));

        /// <summary>
        /// Using XmlElement on a list places each &lt;useroption&gt; directly under the root, with
        /// no wrapper element.
        /// </summary>
        [XmlElement("useroption")]
        public List<UserOption> UserOptions
        {
            get
            {
                return (List<UserOption>)GetValue(UserOptionsProperty);
            }
            set
            {
                SetValue(UserOptionsProperty, value);
            }
        }
    }

    public class UserOption : DependencyObject
    {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(UserOption), new PropertyMetadata(null));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(UserOption), new PropertyMetadata(null));

        [XmlAttribute("name")]
        public string Name
        {
            get
            {
                return (string)GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }

        [XmlAttribute("value")]
        public string Value
        {
            get
            {
                return (string)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
    }
}
