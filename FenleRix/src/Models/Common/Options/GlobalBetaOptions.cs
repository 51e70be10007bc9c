/*
 * XML-serializable set of beta options: XmlSerializer maps a betaoptions root to
 * GlobalBetaOptions, each repeated betaoption element to a BetaOption in BetaOptionList, and the
 * name and value attributes to strings. All values live in dependency properties, so the objects
 * can be bound in WPF, and like any DependencyObject they must be used on the thread that created
 * them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace FenleRix.Models.Common.Options
{
    [XmlRoot("betaoptions", IsNullable = false)]
    public class GlobalBetaOptions : DependencyObject
    {
        /// <summary>
        /// The default is null, so readers must handle a missing list.
        /// </summary>
        public static readonly DependencyProperty BetaOptionsProperty =
            DependencyProperty.Register("BetaOptionList", typeof(List<BetaOption>), typeof(GlobalBetaOptions), new PropertyMetadata(null));

        [XmlElement("betaoption")]
        public List<BetaOption> BetaOptionList
        {
            get { return (List<BetaOption>)GetValue(BetaOptionsProperty); }
            set { SetValue(BetaOptionsProperty, value); }
        }
    }

    public class BetaOption : DependencyObject
    {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(BetaOption), new PropertyMetadata(null));

        /// <summary>
        /// An absent attribute leaves Name at its registered default, null.
        /// </summary>
        [XmlAttribute("name")]
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(BetaOption), new PropertyMetadata(null));

        [XmlAttribute("value")]
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
