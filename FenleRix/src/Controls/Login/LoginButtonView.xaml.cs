/*
 * A WPF user control that exposes login state, user initials and two commands as dependency
 * properties, so a parent view can bind them. The control sets itself as its data context, so
 * bindings in its own XAML read these properties directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenleRix.Controls.Login
{
    /// <summary>
    /// Interaction logic for LoginButtonView.xaml
    /// </summary>
    public partial class LoginButtonView : UserControl
    {
        public LoginButtonView()
        {
            // Makes bindings declared in this control's XAML resolve against this instance's
            // dependency properties instead of an inherited data context.
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// The wrappers only call GetValue and SetValue, because bindings and styles set the value
        /// through the dependency property and skip these setters. Any logic added to a setter
        /// would not run in that case.
        /// </summary>
        public ICommand LogInButtonCommand
        {
            get { return (ICommand)GetValue(LogInButtonCommandProperty); }
            set { SetValue(LogInButtonCommandProperty, value); }
        }

        public ICommand ShowUserDataButtonCommand
        {
            get { return (ICommand)GetValue(ShowUserDataButtonCommandProperty); }
            set { SetValue(ShowUserDataButtonCommandProperty, value); }
        }

        public bool IsUserLoggedIn
        {
            get { return (bool)GetValue(IsUserLoggedInProperty); }
            set { SetValue(IsUserLoggedInProperty, value); }
        }

        public bool IsUserVerified
        {
            get { return (bool)GetValue(IsUserVerifiedProperty); }
            set { SetValue(IsUserVerifiedProperty, value); }
        }

        public bool ShowLoginNotification
        {
            get { return (bool)GetValue(ShowLoginNotificationProperty); }
            set { SetValue(ShowLoginNotificationProperty, value); }
        }

        public string UserInitials
        {
            get { return (string)GetValue(UserInitialsProperty); }
            set { SetValue(UserInitialsProperty, value); }
        }

        /// <summary>
        /// The registered name must match the property name for XAML bindings to find it. Both
        /// commands default to null, so their buttons have no action until a parent supplies one.
        /// </summary>
        public static readonly DependencyProperty LogInButtonCommandProperty =
            DependencyProperty.Register("LogInButtonCommand", typeof(ICommand), typeof(LoginButtonView), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowUserDataButtonCommandProperty =
           DependencyProperty.Register("ShowUserDataButtonCommand", typeof(ICommand), typeof(LoginButtonView), new PropertyMetadata(null));

        /// <summary>
        /// The three flags default to false until the parent binds them.
        /// </summary>
        public static readonly DependencyProperty IsUserLoggedInProperty =
           DependencyProperty.Register("IsUserLoggedIn", typeof(bool), typeof(LoginButtonView), new PropertyMetadata(false));

        public static readonly DependencyProperty IsUserVerifiedProperty =
           DependencyProperty.Register("IsUserVerified", typeof(bool), typeof(LoginButtonView), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowLoginNotificationProperty =
           DependencyProperty.Register("ShowLoginNotification", typeof(bool), typeof(LoginButtonView), new PropertyMetadata(false));

        /// <summary>
        /// The default is an empty string rather than null, so an unbound control gets a string and
        /// not null.
        /// </summary>
        public static readonly DependencyProperty UserInitialsProperty =
           DependencyProperty.Register("UserInitials", typeof(string), typeof(LoginButtonView), new PropertyMetadata(string.Empty));
    }
}
