using System.Windows;
using System.Windows.Controls;

namespace FenleRix.Controls
{
    /// <summary>
    /// A button that shows the resource whose key is Icon. A string resource is shown as text, in
    /// the emoji font when IsEmojiStyled is true; any other resource is shown as the content itself.
    /// A key that finds no resource leaves the button empty.
    /// </summary>
    public class IconResourceButton : Button
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(string), typeof(IconResourceButton), new PropertyMetadata(null, OnIconChanged));

        public static readonly DependencyProperty IsEmojiStyledProperty = DependencyProperty.Register("IsEmojiStyled", typeof(bool), typeof(IconResourceButton), new PropertyMetadata(false, OnIconChanged));

        /// <summary>
        /// Resource key of the icon, e.g. "EmojiIconSmileysEmotion".
        /// </summary>
        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool IsEmojiStyled
        {
            get { return (bool)GetValue(IsEmojiStyledProperty); }
            set { SetValue(IsEmojiStyledProperty, value); }
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IconResourceButton button = (IconResourceButton)d;
            object icon = string.IsNullOrEmpty(button.Icon) ? null : button.TryFindResource(button.Icon);
            string text = icon as string;
            if (text == null)
            {
                button.Content = icon;
            }
            else if (button.IsEmojiStyled)
            {
                button.Content = new global::Emoji.Wpf.TextBlock { Text = text };
            }
            else
            {
                button.Content = new TextBlock { Text = text };
            }
        }
    }
}
