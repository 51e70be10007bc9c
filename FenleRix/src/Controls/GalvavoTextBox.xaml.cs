using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace FenleRix.Controls
{
    /// <summary>
    /// Interaction logic for GalvavoTextBox.xaml
    /// </summary>
    public partial class GalvavoTextBox : UserControl , INotifyPropertyChanged
    {
        public string TextBoxHint
        {
            get { return (string)GetValue(TextBoxHintProperty); }
            set { SetValue(TextBoxHintProperty, value); }
        }

        /// <summary>
        /// Shown by txtHint only while the inner TextBox's text is empty.
        /// </summary>
        public static readonly DependencyProperty TextBoxHintProperty = DependencyProperty.Register("TextBoxHint", typeof(string), typeof(GalvavoTextBox), new PropertyMetadata(null));

        public string TextBoxText
        {
            get { return (string)GetValue(TextBoxTextProperty); }
            set { SetValue(TextBoxTextProperty, value); }
        }

        /// <summary>
        /// Bound two-way with UpdateSourceTrigger=PropertyChanged, so it updates on every
        /// keystroke.
        /// </summary>
        public static readonly DependencyProperty TextBoxTextProperty = DependencyProperty.Register("TextBoxText", typeof(string), typeof(GalvavoTextBox), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for Background.  This enables animation, styling, binding, etc...
        public System.Windows.Media.Brush Background
        {
            get { return (System.Windows.Media.Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Declared here, hiding the inherited Background, and bound to the inner TextBox's
        /// Background.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(System.Windows.Media.Brush), typeof(GalvavoTextBox), new PropertyMetadata(null));


        // Using a DependencyProperty as the backing store for TextWrapping.  This enables animation, styling, binding, etc...
        public System.Windows.TextWrapping TextWrapping
        {
            get { return (System.Windows.TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(System.Windows.TextWrapping), typeof(GalvavoTextBox), new PropertyMetadata(System.Windows.TextWrapping.NoWrap));
       

        // Using a DependencyProperty as the backing store for MaxLength.  This enables animation, styling, binding, etc...
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(GalvavoTextBox), new PropertyMetadata(0));


        /// <summary>
        /// Reports the inner TextBox, since that element, not this control, receives keyboard
        /// focus.
        /// </summary>
        public bool IsFocused { get { return txtUserEntry.IsFocused; } }

        /// <summary>
        /// These hide the inherited events of the same names. Handlers receive this control as
        /// sender and the inner box's event args.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<RoutedEventArgs> LostFocus;
        public event EventHandler<RoutedEventArgs> GotFocus;

        private DispatcherTimer textBoxFocusTimer;

        public GalvavoTextBox()
        {
            InitializeComponent();
            // The XAML bindings name no Source, so they resolve against this control. A
            // DataContext set on it from outside would redirect them.
            this.DataContext = this;
        }

        private void txtUserEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextChanged != null)
            {
                TextChanged(this, e);
            }
        }

        private void txtUserEntry_LostFocus(object sender, EventArgs e)
        {
            if (LostFocus != null)
            {
                // The inner TextBox raises LostFocus with RoutedEventArgs, so the cast yields
                // those args.
                LostFocus(this, e as RoutedEventArgs);
            }
        }

        private void txtUserEntry_GotFocus(object sender, EventArgs e)
        {
            if (GotFocus != null)
            {
                GotFocus(this, e as RoutedEventArgs);
            }
        }
        /// <summary>
        /// Moves keyboard focus to the text box, retrying every 300 milliseconds until it succeeds.
        /// </summary>
        public void FocusRequest(int attemptCount = 0)
        {
            // There is no retry limit. Each call stops the previous timer and makes a new one, and
            // a retry is scheduled only when Focus() returns false.
            if (textBoxFocusTimer != null) textBoxFocusTimer.Stop();
            textBoxFocusTimer = new DispatcherTimer();
            if (!txtUserEntry.Focus())
            {
                    textBoxFocusTimer.Interval = TimeSpan.FromMilliseconds(300);
                    textBoxFocusTimer.Tick += new EventHandler(textBoxFocusTimer_Tick);
                    textBoxFocusTimer.Start();                
            }
        }

        void textBoxFocusTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so each timer fires once; a further retry runs on a fresh timer.
            textBoxFocusTimer.Stop();
            FocusRequest();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Thickness Property Methods...

        /// <summary> Holds the base thickness info for a textbox </summary>
        public static readonly DependencyProperty BaseTextBoxThicknessProperty = DependencyProperty.Register("BaseTextBoxThickness", typeof(Thickness), typeof(GalvavoTextBox), new FrameworkPropertyMetadata(new Thickness(11, 0, 11, 0)));
        /// <summary> Gets/Sets the text box's base thickness. </summary>
        public Thickness BaseTextBoxThickness
        {
            get { return (Thickness)GetValue(BaseTextBoxThicknessProperty); }
            set { SetValue(BaseTextBoxThicknessProperty, value); }
        }

        /// <summary> Holds the base thickness info for a text block </summary>
        public static readonly DependencyProperty BaseTextBlockThicknessProperty = DependencyProperty.Register("BaseTextBlockThickness", typeof(Thickness), typeof(GalvavoTextBox), new FrameworkPropertyMetadata(new Thickness(11, 0, 0, 0)));
        /// <summary> Gets/Sets the text blocks base thickness. </summary>
        public Thickness BaseTextBlockThickness
        {
            get { return (Thickness)GetValue(BaseTextBlockThicknessProperty); }
            set { SetValue(BaseTextBlockThicknessProperty, value); }
        }
        #endregion
    }
}
