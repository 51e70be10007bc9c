/*
 * Wraps a password box with a hint and a background and exposes its password through
 * PasswordBoxText and GetPassword. It also re-raises the box's password-changed and focus events
 * with this control as the sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenleRix.Controls
{
    /// <summary>
    /// Interaction logic for GalvavoPasswordBox.xaml
    /// </summary>
    public partial class GalvavoPasswordBox : UserControl
    {
        public static readonly DependencyProperty PasswordBoxHintProperty =
            DependencyProperty.Register(nameof(PasswordBoxHint), typeof(string), typeof(GalvavoPasswordBox));

        public string PasswordBoxHint
        {
            get { return (string)GetValue(PasswordBoxHintProperty); }
            set { SetValue(PasswordBoxHintProperty, value); }
        }
        public static readonly DependencyProperty PasswordBoxTextProperty =
          DependencyProperty.Register(nameof(PasswordBoxText), typeof(string), typeof(GalvavoPasswordBox));

        /// <summary>
        /// The getter reads the live password from the inner box, not the value stored by the
        /// setter, so reading returns what the user typed.
        /// </summary>
        public string PasswordBoxText
        {
            get { return GetPassword(); }
            set { SetValue(PasswordBoxTextProperty, value); }
        }    
            
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(GalvavoPasswordBox));

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public bool IsFocused { get { return this.txtUserEntry.IsFocused; } }

        public string GetPassword()
        {
            return txtUserEntry.Password;
        }

        public event EventHandler<RoutedEventArgs> PasswordChanged;
        public event EventHandler<RoutedEventArgs> LostFocus;
        public event EventHandler<RoutedEventArgs> GotFocus;

        public GalvavoPasswordBox()
        {
            InitializeComponent();
            // Only the root content gets this control as its DataContext, so the inner XAML binds
            // to the hint, text and background while the control itself keeps the context
            // inherited from its parent.
            if (this.Content is FrameworkElement root) root.DataContext = this;
        }

        private void txtUserEntry_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (PasswordChanged != null)
            {
                PasswordChanged(this, e);
            }
        }

        private void txtUserEntry_LostFocus(object sender, EventArgs e)
        {
            if (LostFocus != null)
            {
                // The arguments are cast with as, so an argument that is not routed reaches
                // listeners as null.
                LostFocus(this, e as RoutedEventArgs);
            }
        }

        private void txtUserEntry_GotFocus(object sender, RoutedEventArgs e)
        {
            if (GotFocus != null)
            {
                GotFocus(this, e);
            }
        }

        public void ClearPasswordText()
        {
            txtUserEntry.Password = "";
        }

        public void FocusRequest(int attemptCount = 0)
        {
            // Retries while Focus returns false, passing an incremented count; starting from the
            // default of 0, the box is asked at most six times, for counts 0 through 5.
            if (!txtUserEntry.Focus() && attemptCount < 5) FocusRequest(attemptCount = attemptCount + 1);
        }
    }
}
