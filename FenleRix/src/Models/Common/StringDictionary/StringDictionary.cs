/*
 * A serializable key-to-text table whose entries are dependency objects, so they can be bound in
 * WPF. The lookup methods walk Strings in order, compare keys case-sensitively and return the
 * first match. A null Strings list, or an entry with a null Key met before a match, makes any
 * lookup throw NullReferenceException.
 */
namespace FenleRix.Models.Common.StringDictionary
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Xml.Serialization;

    [XmlRoot("StringDictionary")]
    public class StringDictionary : DependencyObject
    {
        public static readonly DependencyProperty StringsProperty =
            DependencyProperty.Register("Strings", typeof(List<StringDictionaryElement>), typeof(StringDictionary), new PropertyMetadata(null));

        /// <summary>
        /// A plain field rather than a dependency property, written as the root's version
        /// attribute.
        /// </summary>
        [XmlAttribute("version")]
        public string Version;

        [XmlArray("Strings")]
        public List<StringDictionaryElement> Strings
        {
            get
            {
                return (List<StringDictionaryElement>)GetValue(StringsProperty);
            }
            set
            {
                SetValue(StringsProperty, value);
            }
        }

        /// <summary>
        /// Unlike GetText, this tells a missing key apart from a key whose Text is null.
        /// </summary>
        public bool Contains(string key)
        {
            foreach (StringDictionaryElement currentText in Strings)
            {
                if (currentText.Key.Equals(key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null both when the key is absent and when the matching entry's Text is null.
        /// </summary>
        public string GetText(string key)
        {
            foreach (StringDictionaryElement currentText in Strings)
            {
                if (currentText.Key.Equals(key))
                {
                    return currentText.Text;
                }
            }
            return null;
        }

        /// <summary>
        /// The default is used only when no key matches; a matching entry with null Text still
        /// returns null.
        /// </summary>
        public string GetText(string key, string def)
        {
            foreach (StringDictionaryElement currentText in Strings)
            {
                if (currentText.Key.Equals(key))
                {
                    return currentText.Text;
                }
            }
            return def; // could not find -> return def
        }
    }

    [XmlType("String")]
    public class StringDictionaryElement : DependencyObject
    {
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register("Key", typeof(string), typeof(StringDictionaryElement), new PropertyMetadata(null));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(StringDictionaryElement), new PropertyMetadata(null));

        /// <summary>
        /// Only the first entry with a given key is reachable through the lookups; later duplicates
        /// are ignored.
        /// </summary>
        [XmlAttribute("key")]
        public string Key
        {
            get
            {
                return (string)GetValue(KeyProperty);
            }
            set
            {
                SetValue(KeyProperty, value);
            }
        }

        /// <summary>
        /// Maps to the inner text of each &lt;String&gt;, so &lt;String
        /// key="a"&gt;Hi&lt;/String&gt; gives Key "a" and Text "Hi".
        /// </summary>
        [XmlText]
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }
    }
}
